using System;

namespace DataAccess
{
   /// <summary>
   /// Holds a returned value along with the type and assembly names given for it.
   /// </summary>
   public class APIResponse
    {
       public APIResponse() { }

       public object Value { get; set; }
       /// <summary>
       ///     String to specify the Type Info.
       /// </summary>
       public string TypeInfo { get; set; }
       /// <summary>
       ///     String to specify the Assembly Name.
       /// </summary>
       public string AssemblyName { get; set; }

      
    }
}
