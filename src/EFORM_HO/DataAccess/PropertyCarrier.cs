/*
 * Holds an object, a property name and a value, all untyped.
 */
namespace DataAccess
{
   public class PropertyCarrier
    {
        public object ObjectName { get; set; }
        public object PropertyName { get; set; }
        public object PropertyValue { get; set; }
    }
}
