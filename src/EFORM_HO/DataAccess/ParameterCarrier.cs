/*
 * Holds one untyped value with type and assembly name strings, plus an ordering number.
 */
namespace DataAccess
{
   public class ParameterCarrier
    {
        public object  Value { get; set; }
        public string TypeInfo { get; set; }
        public string AssemblyName { get; set; }
        public int Order { get; set; }
       
    }
}
