using System;
using System.Collections.Generic;


namespace DataAccess
{
   /// <summary>
   /// Describes a call made by name: the assembly and method, the constructor and method arguments
   /// as ParameterCarrier lists, and the UISettings to use.
   /// </summary>
   public class MyData
    {
        /// <summary>
        ///     String to specify the Assembly Name e.g. "Inventory".
        /// </summary>
        private string _AssemblyName;
        /// <summary>
        ///     String to specify the Method Name to invoke.
        /// </summary>
        private string _MethodName;
        /// <summary>
        ///     List of Parameters OF Methods.
        /// </summary>
        private List<ParameterCarrier> _MethodParameterArray;
        /// <summary>
        ///     List of Parameters OF Constructor.
        /// </summary>
        private List<ParameterCarrier> _ConstructorParameterArray;
         /// <summary>
        ///     UISetting Object.
        /// </summary>
        private UISettings _ObjUiSettings;

        /// <summary>
        ///     Constructor
        /// </summary>
        public MyData()
        {
            
        }
        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="AssemblyName">String to specify the Assembly Name e.g. "Inventory".</param>
        /// <param name="MethodName">String to specify the Method Name to invoke e.g. "PartyMast"</param>
        /// <param name="ConstructorParameterArray">Array of Parameters for Constructor.</param>
        /// <param name="MethodParameterArray">Array of Parameters for Methods.</param>
        public MyData(UISettings ObjUiSettings,string AssemblyName, string MethodName, List<ParameterCarrier> ConstructorParameterArray, List<ParameterCarrier> MethodParameterArray)
        {
            // The lists are stored as given, not copied, so later changes by the caller show
            // through here.
            this._AssemblyName = AssemblyName;
            this._MethodName = MethodName;
            this._MethodParameterArray = MethodParameterArray;
            this._ConstructorParameterArray = ConstructorParameterArray;
            this._ObjUiSettings = ObjUiSettings;
        }


        /// <summary>
        ///     String to specify the Assembly Name e.g. "Inventory".
        /// </summary>
        public string AssemblyName
        {
            get { return _AssemblyName; }
            set { _AssemblyName = value; }
        }
        /// <summary>
        ///     String to specify the Method Name to invoke.
        /// </summary>
        public string MethodName
        {
            get { return _MethodName; }
            set { _MethodName = value; }
        }
        /// <summary>
        ///     List of Parameters OF Methods.
        /// </summary>
        public List<ParameterCarrier> MethodParameters
        {
            // Returns the same list instance, so edits through it change this object.
            get { return this._MethodParameterArray; }
            set { _MethodParameterArray = value; }
        }
        /// <summary>
        ///     List of Parameters OF Constructor.
        /// </summary>
        public List<ParameterCarrier> ConstructorParameters
        {
            get { return this._ConstructorParameterArray; }
            set { _ConstructorParameterArray = value; }
        }
        /// <summary>
        ///     UISetting Object.
        /// </summary>
        public UISettings Settings
        {
            get { return _ObjUiSettings; }
            set { _ObjUiSettings = value; }
        }
    }
}
