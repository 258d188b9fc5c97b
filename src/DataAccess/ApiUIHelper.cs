/*
 * Sends a method call to a remote web API and returns the call's typed result. PostData puts the
 * assembly name, the method name, the parameters and the session settings into a MyData object.
 * Each parameter is wrapped with its type and assembly name, so the server can rebuild it. The
 * object is serialized to JSON and posted with an Authorization token. GetResponseValue then turns
 * the reply back into the type that the reply names. The base URI and the token are static, so
 * every instance shares them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Common.Model;

namespace DataAccess
{
    /// <summary>
    /// Packs one call into JSON, posts it, and converts the reply; see PostData for the order of
    /// steps.
    /// </summary>
    public class ApiUIHelper
    {

        private LoginModel _loginModel { get; set; }


        /// <summary>
        /// An empty or null value makes GetApiMethodName fall back to the default name.
        /// </summary>
        private string _API_Method_Name = "";
        private string _DEFAULT_API_METHOD_NAME = "PostGeneric";
        private string _DEFAULT_API_Controller_URI = "/Api/Db";
        private static readonly string _DEFAULT_API_URI = "DEFAULT";
        private static readonly string API_VERSION_CONFIG_KEY = "ApiURIVersion";

        public ApiUIHelper(string API_Method_Name, string BaseURI, LoginModel loginModel)
        {
            _loginModel = loginModel;
            _API_Method_Name = API_Method_Name;
            // _RuntimeBaseURI is static, so this base URI replaces the one used by every instance
            // and by IsAPICall.
            _RuntimeBaseURI = BaseURI;
        }

        public ApiUIHelper(string API_Method_Name, LoginModel loginModel)
        {
            _loginModel = loginModel;
            _API_Method_Name = API_Method_Name;
        }
        public ApiUIHelper(LoginModel loginModel)
        {
            _loginModel = loginModel;
            _API_Method_Name = string.Empty;
        }
        private String GetURI(string ApiMethodName)
        {

            return GetBaseURI() + _DEFAULT_API_Controller_URI + "/" + ApiMethodName;
        }
        private String GetURI()
        {
            return GetBaseURI() + "/" + GetApiMethodName();
        }
        private string GetApiMethodName()
        {
            if (_API_Method_Name == "" || _API_Method_Name == string.Empty || _API_Method_Name == null)
            {
                return _DEFAULT_API_METHOD_NAME;
            }
            else
            {
                return _API_Method_Name;
            }
        }
        /// <summary>
        /// Posts the JSON body to the URL and returns the raw reply. On any exception it returns
        /// the exception message instead, followed by a carriage return and the inner exception's
        /// message (empty when there is none).
        /// </summary>
        private string PostToApi(string JsonString, string URL,string Token)
        {
            try
            {
                WebClientEx wc = new WebClientEx();
                wc.BaseAddress = URL;
                // The timeout is in milliseconds, so 100000 means 100 seconds per request.
                wc.Timeout = 100000;
                wc.Headers.Add(System.Net.HttpRequestHeader.ContentType, "application/json; charset=utf-8");
                wc.Headers.Add(System.Net.HttpRequestHeader.Authorization, Token);
              
                var response = wc.UploadString(URL, "POST", JsonString);
                return response;
            }
            catch (Exception ex)
            {
                string ExceptionDetails = ex.Message + "\r" + (ex.InnerException != null ? ex.InnerException.Message : string.Empty);
                return ExceptionDetails;
            }
        }
        /// <summary>
        /// Removes every read-only column from each table of the DataSet it was given, then returns
        /// that same DataSet.
        /// </summary>
        private DataSet DropReadOnlyColumns(DataSet dataSet)
        {
            foreach (DataTable table in dataSet.Tables)
            {
                // Iterates over a copied list, because removing a column while enumerating
                // table.Columns itself would fail.
                foreach (DataColumn column in table.Columns.Cast<DataColumn>().ToList())
                {
                    if (column.ReadOnly)
                    {
                        table.Columns.Remove(column);
                    }
                }
            }
            return dataSet;
        }
        /// <summary>
        /// Takes the rows in the given state and builds one new row for each in a cloned schema.
        /// Each new row copies the original values, but its "r" column (matched case-insensitively)
        /// gets StateValue. The new rows are merged back into the DataSet that was passed in, which
        /// is changed and returned. When no rows are in that state, GetChanges returns null and the
        /// DataSet comes back unchanged.
        /// </summary>
        private DataSet UpdateRSValue(DataSet dataSet, DataRowState dataRowState, int StateValue)
        {
            DataSet GetCompleteSet = new DataSet();
            DataSet cloneExisting = null;
            GetCompleteSet = dataSet.GetChanges(dataRowState);
             
            if (GetCompleteSet != null)
            {
                cloneExisting = GetCompleteSet.Clone();
                foreach (DataTable table in GetCompleteSet.Tables)
                {
                    foreach (DataRow dr in table.Rows)
                    {
                        var newR = cloneExisting.Tables[table.TableName].NewRow();
                        foreach (DataColumn column in table.Columns)
                        {
                            if (column.ColumnName.ToLower() != "r")
                            {
                                // The Original version is read because deleted rows have no
                                // Current version.
                                newR[column.ColumnName] = dr[column.ColumnName, DataRowVersion.Original];
                            }
                            else
                            if (column.ColumnName.ToLower() == "r")
                            {
                                newR[column.ColumnName] = (Int32)(StateValue);
                            }


                        } cloneExisting.Tables[table.TableName].Rows.Add(newR);
                    }


                }
            dataSet.Merge(cloneExisting, false);

            }


            return dataSet;
        }

        private DataSet UpdateRSstatusForDeletedRows(DataSet ds)
        {
            // Marks each deleted row's "r" column with 5 before the DataSet is serialized.
            return UpdateRSValue(ds, DataRowState.Deleted, 5);
            
        }

        /// <summary>
        /// Wraps each argument with its type name, assembly name and 1-based position. For example,
        /// the arguments ("a", 7) give Order 1 and Order 2. An empty array gives an empty list. A
        /// null element throws, because GetType is called on it.
        /// </summary>
        private List<ParameterCarrier> ConvertTOCarrier(object[] ParamterArray)
        {
            List<ParameterCarrier> CarrierList = new List<ParameterCarrier>();
            int i = 1;
            foreach (object item in ParamterArray)
            {
                ParameterCarrier x = new ParameterCarrier();
                Console.WriteLine(item.GetType().ToString());
                //Extract Type info and assembly name

                if (item.GetType().ToString() == "System.String")
                {
                    // A string is sent as a StringBuilder with the same text, and its type info
                    // names StringBuilder rather than String.
                    x.TypeInfo = typeof(System.Text.StringBuilder).ToString();
                    x.AssemblyName = typeof(System.Text.StringBuilder).Assembly.FullName;
                    x.Value = new System.Text.StringBuilder(item.ToString());
                    x.Order = i;
                }
                else if (item is System.Data.DataSet)
                {
                    x.TypeInfo = item.GetType().ToString();
                    x.AssemblyName = item.GetType().Assembly.FullName;
                    // The DataSet is changed in place: deleted rows get their "r" value first,
                    // then the read-only columns are dropped.
                    x.Value = DropReadOnlyColumns(UpdateRSstatusForDeletedRows((System.Data.DataSet)item));
                    x.Order = i;
                }
                else
                {
                    x.TypeInfo = item.GetType().ToString();
                    x.AssemblyName = item.GetType().Assembly.FullName;
                    x.Value = item;
                    x.Order = i;
                }
                CarrierList.Add(x);
                i++;

            }
            return CarrierList;
        }

        private object[] GetTypedParmeterArray(List<ParameterCarrier> ParameterList)
        {
            List<object> MyList = new List<object>();

            // Sorts by Order and creates an instance from each type name alone, so the carried
            // values are not used.
            foreach (ParameterCarrier Pc in ParameterList.OrderBy(x => x.Order))
            {
                MyList.Add(Activator.CreateInstance(null, Pc.TypeInfo));
            }
            object[] OutPut = MyList.ToArray();
            return OutPut;
        }

        public static string MyToken { get; set; }

        /// <summary>
        /// Loads the token from the company settings only while MyToken is null or empty, then
        /// keeps it for all instances. If the setting is null as well, it throws.
        /// </summary>
        private string GetToken()
        {
            if (MyToken == string.Empty || MyToken == null)
                if (Common.Settings.companyInfo.APIToken != null)
                    MyToken = Common.Settings.companyInfo.APIToken;
                else
                    throw new Exception("Invalid Token");
            return MyToken;
        }

        public string GetCurrentMethod()
        {
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace();
            // Frame 0 is this method, so frame 1 is the method that called GetCurrentMethod.
            System.Diagnostics.StackFrame sf = st.GetFrame(1);

            return sf.GetMethod().Name;
        }
    
        public string CurrentAPIMethodName
        {
            get
            {
                return _API_Method_Name;
            }
            set
            {
                _API_Method_Name = value;
            }
        }
        public Object PostData(string MethodName, string AssemblyName, Object[] MethodParams)
        {
            return PostData(MethodName, AssemblyName, MethodParams, new Object[0]);
        }
        public Object PostData(string MethodName, string AssemblyName)
        {
            return PostData(MethodName, AssemblyName, new Object[0], new Object[0]);
        }
        /// <summary>
        /// The call order is: wrap the parameters, fill the settings, serialize, post, then convert
        /// the reply. _loginModel and its UserModel and LocModel must be non-null. The two shorter
        /// overloads pass empty arrays.
        /// </summary>
        public Object PostData(string MethodName, string AssemblyName, Object[] MethodParams, Object[] ConstructorParams)
        {
            

            MyData postData = new MyData();
            postData.AssemblyName = AssemblyName;
            postData.MethodName = MethodName;
            postData.MethodParameters = ConvertTOCarrier(MethodParams);
            postData.ConstructorParameters = ConvertTOCarrier(ConstructorParams);
            postData.Settings = new UISettings {
                ActivePhId = Common.Settings.companyInfo.ActivePHID, 
                PridalinCustId = Common.Settings.companyInfo.aiscustomerID, 
                Today = _loginModel.UserModel.today, 
                LocId = _loginModel.LocModel.locationID, 
                SecID = _loginModel.LocModel.SecID, 
                ApiVersion = GetApiVersion() };

            var serializedData = JsonConvert.SerializeObject(postData, Formatting.Indented);
            var response = PostToApi(serializedData, GetURI(GetApiMethodName()), GetToken());
            return GetResponseValue(response);
          }

        /// <summary>
        /// Reads TypeInfo and AssemblyName from the reply and resolves them into a Type. A Value
        /// that arrives as a JSON object or array (JToken) is converted with ToObject. A plain
        /// value goes through Convert.ChangeType; for example, a JSON integer read as Int64 becomes
        /// an Int32 when the reply names System.Int32.
        /// </summary>
        private Object GetResponseValue(string JSONResponse)
        {
            APIResponse returnResponse = (APIResponse)JsonConvert.DeserializeObject(JSONResponse, new APIResponse().GetType());
            Type T = Type.GetType((returnResponse.TypeInfo.ToString()) + "," + returnResponse.AssemblyName);
            object objConverted = returnResponse.Value is Newtonsoft.Json.Linq.JToken ? ((Newtonsoft.Json.Linq.JToken)returnResponse.Value).ToObject(T) : System.Convert.ChangeType(returnResponse.Value, T);
            return objConverted;
        }
        
        private static string _RuntimeBaseURI;
        public string ApiMethodName {
            get { return _API_Method_Name; }
            set { _API_Method_Name = value; } }
        public string BaseURI {
            get { return _RuntimeBaseURI; }
            set { _RuntimeBaseURI = value; } }
        

        /// <summary>
        /// Returns true when the base URI is longer than three characters after trimming.
        /// Whitespace alone or a missing setting returns false, and any exception also returns
        /// false.
        /// </summary>
        public static bool IsAPICall()
        {
            try
            {
                var baseUri = GetBaseURI();
                if (baseUri != null && baseUri.Trim().Length > 3)
                    return true;
                else
                    return false;
            }
            catch { return false; }
        }
        /// <summary>
        /// Returns the "ApiURIVersion" app setting. When the setting is missing, empty, or cannot
        /// be read, it returns "DEFAULT".
        /// </summary>
        private static string GetApiVersion()
        {
            try
            {
                if (System.Configuration.ConfigurationManager.AppSettings[API_VERSION_CONFIG_KEY] == "" || System.Configuration.ConfigurationManager.AppSettings[API_VERSION_CONFIG_KEY] == null)
                    return _DEFAULT_API_URI;
                else
                    return System.Configuration.ConfigurationManager.AppSettings[API_VERSION_CONFIG_KEY];
            }
            catch { return _DEFAULT_API_URI; }
        }
        /// <summary>
        /// Reads a token JSON and joins token_type and access_token with a space, for example
        /// "Bearer abc123".
        /// </summary>
        public static string GetAccessToken(string FullToken)
        {
            var myToken = (MyToken)JsonConvert.DeserializeObject(FullToken, new MyToken().GetType());
            return myToken.token_type + " " + myToken.access_token;
        }
        
        private static String GetBaseURI()
        {
            string Base = "";
           
            // A base URI set at runtime always takes precedence over the company setting.
            if (_RuntimeBaseURI == string.Empty || _RuntimeBaseURI == null)
            {
                // The version case and the default case read the same company URL, so the result
                // does not depend on the version.
                switch (GetApiVersion())
                {
                    case "1.0.0.0":
                        Base  = Common.Settings.companyInfo.APIURL ;
                        break;
                    default:
                        Base  = Common.Settings.companyInfo.APIURL;
                        break;
                }
            }

            else
            {
                Base = _RuntimeBaseURI;
            }

            return Base;
        }
    }
    /// <summary>
    /// WebClient that applies its Timeout property to each request it creates.
    /// </summary>
    public class WebClientEx : System.Net.WebClient
    {

        public int Timeout { get; set; }
        protected override System.Net.WebRequest GetWebRequest(System.Uri address)
        {
            System.Net.WebRequest Value = base.GetWebRequest(address);
            Value.Timeout = this.Timeout;
            return Value;
        }
    }
    
}
