using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Configuration;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using MUtility = Common.Utility;
using System.Management;
using Newtonsoft.Json;
using System.Web;
using SmUtils;
using Common;
using Common.Model;


namespace DataAccess
{
    /// <summary>
    /// Every instance keeps the LoginModel it was built with. That model is passed to ApiUIHelper
    /// and to each helper DB class it creates (CompanyDB, LocDB, ControlDB, ConfigMastDB,
    /// VPN_HelperDB), so the same login context reaches both the remote calls and the local calls.
    /// </summary>
    internal sealed class DataBaseAPI : IDataBase
    {
        #region Declaration

        /// <summary>
        /// Enterprise Library Database used to create commands, add parameters, build adapters and
        /// run transaction-bound calls. It stays null when a cloud constructor receives an empty
        /// string from getCloudConFromServer, because neither CreateDataBase branch runs in that
        /// case.
        /// </summary>
        Microsoft.Practices.EnterpriseLibrary.Data.Database db = null;

        #endregion

        #region Constructor

        /// <summary>
        /// Static and process-wide. isCloudClient sets it to true the first time it meets a
        /// "database.windows" data source, so the CompanyDB.setAppCustID lookup on that path runs
        /// at most once per process; later checks of such a source return false.
        /// </summary>
        private static bool isAppCustIdSet = false;
        /// <summary>
        /// Salt for the Rfc2898DeriveBytes call in Decrypt. Both the AES key and the IV are derived
        /// from this salt plus the shared secret, so a different salt gives different key bytes and
        /// the server's cipher text will no longer decrypt.
        /// </summary>
        static byte[] _salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        /// <summary>
        /// Static cache shared by all instances. It holds the decrypted cloud connection string, or
        /// for a moment an "ERR" reply. While it is non-empty, getCloudConFromServer returns it
        /// without a network call, and CreateConnection puts it in place of the configured
        /// connection string.
        /// </summary>
        private static string cloudConKey;
        /// <summary>
        /// Created in every constructor from the login model. ExecuteMethod sends all remote calls
        /// through it.
        /// </summary>
        private ApiUIHelper ObjUIHelper;

        private LoginModel _loginModel { get; set; }

        /// <summary>
        ///Generic method to Execute the Method of DataAccess.Dll 
        ///Call the Method in WebServices
        ///Send back the Result
        ///Either will Return the Int/Dataset/Datatable/Datareader
        /// </summary>
        /// <param name="MethodName"></param>
        /// <param name="MethodParams"></param>
        /// <returns></returns>
        private object ExecuteMethod(string MethodName, object[] MethodParams)
        {

            // Sends the method name, this type's full name and the argument array to PostData and
            // returns the raw result. Callers cast that result to int, DataSet, DataTable,
            // IDataReader, bool or DateTime, so the remote side must return a matching type or the
            // cast throws.
            try
            {
                //To Call the WebServices
               return ObjUIHelper.PostData(MethodName, this.GetType().ToString(), MethodParams);

            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the method name in front of its message. Only the
                // message is kept; the caught exception is not attached as the inner exception.
                throw new Exception(MethodName + " execution failed\n" + ex.Message);

            }

        }


        /// <summary>
        /// Constructor
        /// To initialize UIHelper Object
        /// To Initialize Database Object
        /// </summary>
        /// <param name="loginModel"></param>
  
        public DataBaseAPI(LoginModel loginModel)
        {
            // The login model is stored before ObjUIHelper is built from it, because later steps
            // (isCloudClient on the "database.windows" path and ApiUIHelper) both depend on it.
            _loginModel = loginModel; 
            ObjUIHelper = new ApiUIHelper(_loginModel);

            string strAppCustId;
            string cloudPridalinCustId;
            // Checks the "DefaultDB" connection string. The out values carry the app id and
            // customer id that getCloudConFromServer sends to the server.
            if (isCloudClient(out strAppCustId, out cloudPridalinCustId, loginModel))
            {
                // When cloudConKey is already set by an earlier instance, this returns the cached
                // string without contacting the server, so normally only the first cloud
                // construction in the process makes the HTTP request.
                cloudConKey = getCloudConFromServer(strAppCustId, cloudPridalinCustId, _loginModel);
                if (!string.IsNullOrEmpty(cloudConKey))
                {
                    // A reply starting with "ERR" (in any case) is an error text from the server,
                    // not a connection string. The Database object itself is built from the
                    // "DefaultDb" entry; the cloud string is applied later by CreateConnection.
                    if (!cloudConKey.ToUpper().StartsWith("ERR"))
                    {
                        //Call createDataBase
                        db = this.CreateDataBase("DefaultDb");

                    }
                    else
                    {
                        // The static cache is cleared before throwing. Without this, the next
                        // construction would find the error text in cloudConKey and reuse it
                        // instead of asking the server again.
                        string cloudError = cloudConKey;
                        DataBaseAPI.cloudConKey = string.Empty;
                        throw new Exception(cloudError);
                    }
                }
            }
            else
            {
                // For a non-cloud source, the key name comes from the DBConnectionInfo singleton;
                // setActiveConnection fills it in through setDBConnectionInfoInstance.
                db = this.CreateDataBase(DBConnectionInfo.Instance.KeyName);
            }
        }

        public DataBaseAPI(string connectionKey, LoginModel loginModel)
        {
            _loginModel = loginModel; 
            ObjUIHelper = new ApiUIHelper(_loginModel);
            string strAppCustId2;
            string cloudPridalinCustId2;
            // Same flow as the login-only constructor, but the cloud check runs on the given
            // connectionKey. The cloud branch still builds the Database from "defaultDb"; only the
            // non-cloud branch uses connectionKey.
            if (isCloudClient(out strAppCustId2, out cloudPridalinCustId2, connectionKey, _loginModel))
            {

                // Returns the cached cloudConKey when one exists, so a second key that also points
                // at a cloud source receives the same cached string.
                cloudConKey = getCloudConFromServer(strAppCustId2, cloudPridalinCustId2, _loginModel);
                if (!string.IsNullOrEmpty(cloudConKey))
                {
                    if (!cloudConKey.ToUpper().StartsWith("ERR"))
                    {
                        //Call createDataBase
                        db = this.CreateDataBase("defaultDb");

                    }
                    else
                    {
                        // Clears the cache for the same reason as in the first constructor: so an
                        // "ERR" reply is not served again from cloudConKey.
                        string cloudError = cloudConKey;
                        DataBaseAPI.cloudConKey = string.Empty;
                        throw new Exception(cloudError);
                    }
                }
            }
            else
            {

                db = this.CreateDataBase(connectionKey);
            }

        }

        public DataBaseAPI(string provider, string connectionString, LoginModel loginModel)
        {
            _loginModel = loginModel; 
            ObjUIHelper = new ApiUIHelper(_loginModel);
            // Skips the cloud check entirely. AddConnectionKey writes the provider and connection
            // string into the exe config under a per-user key, and the Database is created from
            // that key. CreateConnection still puts in cloudConKey if another instance has cached
            // one.
            db = this.CreateDataBase(provider, connectionString);
        }

        #endregion

        #region Common
        public static bool isCloudClient(out string cloudAppID, out string cloudPridalinCustID, LoginModel loginModel)
        {
            // Shorthand that checks the "DefaultDB" connection string.
            return DataBaseAPI.isCloudClient(out cloudAppID, out cloudPridalinCustID, "DefaultDB",loginModel);
        }

        public static bool isCloudClient(out string cloudAppID, out string cloudPridalinCustID, string connKey, LoginModel loginModel)
        {
            //To check the config file has Cloud\\appkey or Normal DB 
            cloudAppID = string.Empty;
            cloudPridalinCustID = string.Empty;
            // The SqlConnection is used only to parse the configured string and read its Data
            // Source; it is never opened. If connKey is not in the config,
            // ConnectionStrings[connKey] is null and reading ConnectionString throws.
            System.Data.SqlClient.SqlConnection cloudChecker = new System.Data.SqlClient.SqlConnection();
            cloudChecker.ConnectionString = ConfigurationManager.ConnectionStrings[connKey].ConnectionString;
            // Cloud data sources take the form Cloud\appId\custId, with either slash. For example,
            // "cloud/A1/C9" splits into ["cloud","A1","C9"], giving cloudAppID "A1" and
            // cloudPridalinCustID "C9". With fewer than three parts the method still returns true,
            // but both out values stay empty.
            if (cloudChecker.DataSource.ToLower().StartsWith("cloud"))
            {
                string[] arrDataSource = cloudChecker.DataSource.Split('\\', '/');
                if (arrDataSource.Length >= 3)
                {
                    cloudAppID = arrDataSource[1];
                    cloudPridalinCustID = arrDataSource[2];
                }
                return true;
            }
            else
            {
                // A data source ending in "database.windows" counts as cloud only on the first
                // such call. isAppCustIdSet is set before CompanyDB.setAppCustID runs, so even if
                // that call throws, every later call returns false for this kind of source.
                if (cloudChecker.DataSource.ToLower().EndsWith("database.windows") && DataBaseAPI.isAppCustIdSet == false)
                {
                    isAppCustIdSet = true;
                    CompanyDB objCompDB = new CompanyDB(loginModel);
                    objCompDB.setAppCustID(out cloudAppID, out cloudPridalinCustID);
                    return true;
                }

                return false;
            }
        }

        public static string getCloudConFromServer(string strSoftwareID, string strPridalinCustID, LoginModel loginModel)
        {
            // Uses the cache when it can, since isFreshRead is false.
            return DataBaseAPI.getCloudConFromServer(strSoftwareID, strPridalinCustID, false,loginModel);
        }

        public static string getCloudConFromServer(string strSoftwareID, string strPridalinCustID, bool isFreshRead, LoginModel loginModel)
        {
            //To get connection string from Cloud Server by passing appcustID and softwareKEy
            string retConString = string.Empty;
            // The HTTP request happens only when nothing is cached or the caller forces a fresh
            // read; otherwise the cached string is returned unchanged.
            if (string.IsNullOrEmpty(cloudConKey) || isFreshRead)
            {
                // The client key sent to the server defaults to this machine's name.
                string strClientKey = Environment.MachineName;

                string appPath = Settings.generalSetting.appExePath;
                // When the app runs from a UNC path such as \\host\share\app.exe, splitting on '\'
                // gives ["", "", "host", "share", "app.exe"]. Index 2 is the host serving the
                // executable, and that name replaces the machine name.
                if (appPath.StartsWith("\\"))
                {
                    string[] dividepath = appPath.Split(new char[] { '\\' });
                    strClientKey = dividepath[2].ToString();
                }


                string MACID = "NIL";
                try
                {
                    // The MAC address is looked up for the chosen host name (the local machine or
                    // the UNC host).
                    MACID = DALHelper.GetMAC_AddressByHostName(strClientKey);
                }
                catch (Exception ex)
                {
                    // The wrapped exception carries only the original exception's InnerException,
                    // not the original exception itself.
                    throw new Exception("MAC-ID Error", ex.InnerException);
                }
                // Null when the setting is absent, in which case string.Format writes an empty
                // value. It is the one parameter that is not passed through Uri.EscapeUriString.
                string AuthDeviceId = ConfigurationManager.AppSettings["AuthDeviceId"];

                string URL = "https://auth-service.example/api/GetConStringByCondi/?";
                // Escaped values: customer id, software id, MAC id, client key and exe path, in
                // that order. They are appended straight after the "?" of the base URL.
                string URL_Parms = string.Format("PridalinCustId={0}&SoftwareId={1}&MacID={2}&SysName={3}&AppPath={4}&AuthDeviceId={5}",
                                                Uri.EscapeUriString(strPridalinCustID), Uri.EscapeUriString(strSoftwareID),
                                                Uri.EscapeUriString(MACID), Uri.EscapeUriString(strClientKey),
                                                Uri.EscapeUriString(Settings.generalSetting.appExePath), AuthDeviceId);

                URL += URL_Parms;
                // Synchronous GET. A non-success HTTP status makes GetResponse throw a
                // WebException, which propagates to the constructor.
                System.Net.WebRequest webRequest = System.Net.WebRequest.Create(URL);
                System.Net.WebResponse webResponse = webRequest.GetResponse();
                System.IO.StreamReader sr = new System.IO.StreamReader(webResponse.GetResponseStream());
                string s = sr.ReadToEnd();

                // An empty body leaves retConString empty and cloudConKey untouched, so the
                // constructor then creates no Database at all.
                if (!string.IsNullOrEmpty(s))
                {
                    // A reply that does not start with "ERR" is base64 cipher text. It is
                    // decrypted and split on "{split}": part 0 is the connection string, part 1
                    // the cloud location id, part 2 an auth device id.
                    if (!s.ToUpper().StartsWith("ERR"))
                    {
                        s = s.ToString();
                        s = Decrypt(s, "SHARED_SECRET_PLACEHOLDER");

                        string[] arrayConString = s.Split(new string[] { "{split}" }, StringSplitOptions.None);
                        // Caches the connection string, so that CreateConnection in every instance
                        // uses it from now on.
                        cloudConKey = arrayConString[0];
                        // With three or more parts, the location id is stored on the login model.
                        // If appSettings has no AuthDeviceId and part 2 is non-empty, part 2 is
                        // saved to the exe config. Example: "conn{split}L01{split}D77" gives
                        // cloudConKey "conn", cloudLocID "L01", and AuthDeviceId "D77" persisted.
                        if (arrayConString.Length > 2) //To assign LocID, only if have LocID and AuthDeviceId
                        {
                            loginModel.UserModel.cloudLocID = arrayConString[1];
                            if (string.IsNullOrEmpty(AuthDeviceId) && !string.IsNullOrEmpty(arrayConString[2]))
                            {
                                // Removes and saves, then adds and saves again. RefreshSection
                                // then makes the next ConfigurationManager.AppSettings read return
                                // the new value in this running process, so the next request sends
                                // AuthDeviceId.
                                Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                                config.AppSettings.Settings.Remove("AuthDeviceId");
                                config.Save(ConfigurationSaveMode.Modified, true);
                                config.AppSettings.Settings.Add("AuthDeviceId", arrayConString[2]);
                                config.Save(ConfigurationSaveMode.Modified, true);
                                ConfigurationManager.RefreshSection("appSettings");
                            }
                        }
                        // With exactly two parts, only the location id is stored. With three, the
                        // same value is assigned a second time here.
                        if (arrayConString.Length > 1)
                        {
                            loginModel.UserModel.cloudLocID = arrayConString[1];
                        }
                        retConString = arrayConString[0];
                    }
                    else
                    {
                        // An "ERR" reply is returned as it is and not cached, so the constructors
                        // can spot it by its prefix and throw it.
                        retConString = s;
                    }

                }

            }
            else
            {
                retConString = cloudConKey;
            }

            return retConString;
        }

        private static string Decrypt(string cipherText, string sharedSecret)
        {
            RijndaelManaged aesAlg = null;
            string plaintext = null;
            try
            {
                // PBKDF2 from the shared secret and the static salt. The same derived stream must
                // give the same bytes as on the server, so the key is read first and the IV
                // second.
                Rfc2898DeriveBytes key = new Rfc2898DeriveBytes(sharedSecret, _salt);
                // Create a RijndaelManaged object with the specified key and IV.
                aesAlg = new RijndaelManaged();
                // With RijndaelManaged defaults (256-bit key, 128-bit block), this reads 32 key
                // bytes and then the next 16 bytes as the IV. Swapping the two GetBytes calls
                // would change both values.
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);

                // Create a decryptor to perform the stream transform.
                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);
                // The input must be valid base64, or Convert throws FormatException. A wrong key
                // or salt usually fails later with a padding CryptographicException when the
                // stream is read.
                byte[] buffer = Convert.FromBase64String(cipherText);


                // Create the streams used for decryption.
                using (MemoryStream msDecrypt = new MemoryStream(buffer))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            finally
            {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            return plaintext;
        }

        #endregion

        #region Execute Non Query

        internal int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText)
        {

            // The connection string and command text go to the remote service; nothing runs on
            // this side.
            return (int)ExecuteMethod("ExecuteNonQuery", new object[] { connectionString, commandType, commandText });
        }

        internal int ExecuteNonQuery(string connectionString, string spName)
        {
            // An empty string is rejected in the same way as null, with ArgumentNullException.
            if ((connectionString == null) || (connectionString.Length == 0))
                throw new ArgumentNullException("connectionString");
            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            return ExecuteNonQuery(connectionString, CommandType.StoredProcedure, spName);
        }

        //To execute the insert,update scripts by passing the connection object
        public int ExecuteNonQuery(IDbConnection connection, CommandType commandType, string commandText)
        {
            // Runs locally. getStoredProcCommand and getSqlStringCommand set a 100000-second
            // timeout, which is raised to 5000000 here before the command goes to
            // ExecuteNonQuery(IDbConnection, DbCommand). That method opens the connection if it is
            // closed.
            if ((connection == null) || (connection.ConnectionString.Length == 0))
                throw new ArgumentNullException("connection");

            DbCommand dbCommand = null;

            if (commandType == CommandType.StoredProcedure)
            {
                dbCommand = getStoredProcCommand(commandText);
            }
            else
            {
                dbCommand = getSqlStringCommand(commandText);
            }

            // Returns 0 affected rows if no command could be created.
            if (dbCommand != null)
            {
                dbCommand.CommandType = commandType;
                dbCommand.CommandTimeout = 5000000;
                return this.ExecuteNonQuery(connection, dbCommand);
            }
            else
                return 0;
        }

        internal int ExecuteNonQuery(IDbConnection connection, string spName)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            // Shorthand that runs spName as a stored procedure on the given connection.
            return ExecuteNonQuery(connection, CommandType.StoredProcedure, spName);
        }



        public int ExecuteNonQuery(IDbTransaction transaction, CommandType commandType, string commandText)
        {
            // This check and the Connection check below appear in every transaction overload.
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            // After Commit or Rollback an ADO.NET transaction reports a null Connection. This is
            // how a finished transaction is detected here and in the other transaction overloads.
            if (transaction != null && transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");

            DbCommand dbCommand = null;

            if (commandType == CommandType.StoredProcedure)
            {
                dbCommand = getStoredProcCommand(commandText);
            }
            else
            {
                dbCommand = getSqlStringCommand(commandText);
            }

            if (dbCommand != null)
            {
                dbCommand.CommandType = commandType;
                dbCommand.CommandTimeout = 5000000;
                // Runs through db.ExecuteNonQuery with the transaction, so the statement joins the
                // caller's open transaction.
                return this.ExecuteNonQuery(transaction, dbCommand);
            }
            else
                return 0;
        }

        internal int ExecuteNonQuery(IDbTransaction transaction, string spName)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (transaction != null && transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");

            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            // Shorthand that runs spName as a stored procedure in the given transaction.
            return ExecuteNonQuery(transaction, CommandType.StoredProcedure, spName);
        }

       //The method is called where ever we require to Execute the shceme data by Passing the Command Object.
        public int ExecuteNonQuery(DbCommand command)
        {
           // The command object itself is passed to the remote service as an argument.
           return (int)ExecuteMethod("ExecuteNonQuery",new object[] { command });
        }

        public int ExecuteNonQuery(IDbTransaction transaction, DbCommand command)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            // Enterprise Library runs the command on the transaction's own connection. The caller
            // still owns commit or rollback.
            return db.ExecuteNonQuery(command, (System.Data.Common.DbTransaction)transaction);

        }

        //To Execute the Insert,Update Scheme Data and Command Object and connection property are AND
        public int ExecuteNonQuery(IDbConnection connection, DbCommand command)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            // Opens a closed connection and leaves it open afterwards; closing it is up to the
            // caller.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }
            try
            {
                // The cast requires a DbConnection-derived connection, such as the ones
                // CreateConnection returns.
                command.Connection = (System.Data.Common.DbConnection)connection;
                int result = command.ExecuteNonQuery();
                return result;

            }

            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Execute Dataset

        public DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText)
        {
            // Sent to the remote service as well, under the method name "ExecuteDataset".
            return (DataSet)ExecuteMethod("ExecuteDataset", new object[] { connectionString, commandType, commandText });
        }

        internal DataSet ExecuteDataset(string connectionString, string spName)
        {
            // Both arguments are required; the stored procedure then runs through the remote
            // overload above.
            if ((connectionString == null) || (connectionString.Length == 0))
                throw new ArgumentNullException("connectionString");
            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            return ExecuteDataset(connectionString, CommandType.StoredProcedure, spName);
        }

        public DataSet ExecuteDataset(IDbConnection connection, CommandType commandType, string commandText)
        {
            // Runs locally: builds the command with the long timeout and fills a DataSet through
            // ExecuteDataset(IDbConnection, DbCommand).
            if (connection == null)
                throw new ArgumentNullException("connection");

            bool doCloseConn = false;

            DataSet ds = new DataSet();

            DbCommand dbCommand = null;

            if (commandType == CommandType.StoredProcedure)
            {
                dbCommand = getStoredProcCommand(commandText);
            }
            else
            {
                dbCommand = getSqlStringCommand(commandText);
            }

            // When no command is built, an empty DataSet is returned rather than null.
            if (dbCommand != null)
            {
                dbCommand.CommandTimeout = 5000000;
                dbCommand.CommandType = commandType;
                ds = ExecuteDataset(connection, dbCommand);
            }

            if (doCloseConn)
                connection.Close();

            return ds;
        }

        internal DataSet ExecuteDataset(IDbConnection connection, string spName)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            // Shorthand that runs spName as a stored procedure on the given connection.
            return ExecuteDataset(connection, CommandType.StoredProcedure, spName);
        }

        public DataSet ExecuteDataset(IDbTransaction transaction, CommandType commandType, string commandText)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (transaction != null && transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");

            DataSet ds = new DataSet();

            DbCommand dbCommand = null;

            if (commandType == CommandType.StoredProcedure)
            {
                dbCommand = getStoredProcCommand(commandText);
            }
            else
            {
                dbCommand = getSqlStringCommand(commandText);
            }

            // The result comes from ExecuteDataset(IDbTransaction, DbCommand). That overload
            // forwards the transaction and the command to the remote service; it does not run them
            // on transaction.Connection here.
            if (dbCommand != null)
            {
                dbCommand.CommandType = commandType;
                dbCommand.CommandTimeout = 5000000;
                ds = ExecuteDataset(transaction, dbCommand);
            }

            return ds;

        }

        internal DataSet ExecuteDataset(IDbTransaction transaction, string spName)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (transaction != null && transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");

            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            // Shorthand that runs spName as a stored procedure in the given transaction.
            return ExecuteDataset(transaction, CommandType.StoredProcedure, spName);
        }

        //To Execute the Command Object and Return a Dataset
        public DataSet ExecuteDataset(DbCommand command)
        {
            // Remote; the command object is passed to the service.
            return (DataSet)ExecuteMethod("ExecuteDataset",new object[] { command});
        }

        //To Connection and Command Properties are AND. Execute the Command Object and Return a Dataset
        public DataSet ExecuteDataset(IDbConnection connection, DbCommand command)
        {
            if (connection == null)
                throw new ArgumentException("connection");

            // Opens a closed connection and leaves it open for the caller.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }

            command.Connection = (System.Data.Common.DbConnection)connection;

            DataSet ds = new DataSet();
            // The adapter comes from db, so it matches the configured provider. Fill puts each
            // result set into its own table, named Table, Table1 and so on.
            DbDataAdapter da = db.GetDataAdapter();
            da.SelectCommand = command;
            da.Fill(ds);
            return ds;
        }

        public void SqlBulkCopy(IDataReader sourceReader, IDbConnection destinationCon, string destiTableName)
        {
            // The cast means only SQL Server connections work here. The destination connection
            // must already be open.
            using (System.Data.SqlClient.SqlBulkCopy sbc = new System.Data.SqlClient.SqlBulkCopy((System.Data.SqlClient.SqlConnection)destinationCon))
            {
                // Set the database table name. 
                sbc.DestinationTableName = destiTableName;

                try
                {
                    // Copies all rows from the reader into destiTableName. With no ColumnMappings
                    // added, columns are matched by position.
                    sbc.WriteToServer(sourceReader);
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // The source reader is closed whether the copy succeeds or fails, so the
                    // caller must not reuse it afterwards.
                    sourceReader.Close();
                }
            }
        }

        private void SqlBulkCopy(DataTable sourceTbl, IDbConnection destinationCon, string destiTableName)
        {
            // Same bulk copy, but from a DataTable. With no ColumnMappings, the column order of
            // sourceTbl must match the destination table. The table is not closed or cleared.
            using (System.Data.SqlClient.SqlBulkCopy sbc = new System.Data.SqlClient.SqlBulkCopy((System.Data.SqlClient.SqlConnection)destinationCon))
            {
                // Set the database table name. 
                sbc.DestinationTableName = destiTableName;

                try
                {
                    sbc.WriteToServer(sourceTbl);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public void SqlBulkCopy(DataSet sourceDS, IDbConnection destinationCon)
        {
            // Each table is copied into a database table with the same name, in the order of
            // sourceDS.Tables. A failure stops the loop, and tables already copied stay written.
            foreach (DataTable dt in sourceDS.Tables)
            {
                SqlBulkCopy(dt, destinationCon, dt.TableName);
            }
        }
        //To Execute the Command Object With a Particular Transaction Objecft
        //And Return a DataSet
        public DataSet ExecuteDataset(IDbTransaction transaction, DbCommand command)
        {
            // Remote; the transaction and the command are passed as arguments instead of being run
            // here.
            return (DataSet)ExecuteMethod("ExecuteDataset", new object[] { transaction, command });
        }

        //To Execute the Insert,Update Script By Passing the Command Text
        //And Connection Object and Return a DataTable Object
        public DataTable ExecuteDatatable(IDbConnection connection, CommandType commandType, string commandText)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            DataSet ds = new DataSet();
            DataTable dataTable = new DataTable();

            DbCommand dbCommand = null;

            if (commandType == CommandType.StoredProcedure)
            {
                dbCommand = getStoredProcCommand(commandText);
            }
            else
            {
                dbCommand = getSqlStringCommand(commandText);
            }

            // The requested commandType is not copied onto the command. getStoredProcCommand and
            // getSqlStringCommand already set StoredProcedure or Text, so any other type, such as
            // the TableDirect that lockDataset passes, runs as Text.
            if (dbCommand != null)
            {
                dataTable = ExecuteDatatable(connection, dbCommand);
            }


            return dataTable;

        }

        public DataTable ExecuteDatatable(DbCommand command)
        {
            // Remote; returns whatever DataTable the service sends back.
            return (DataTable)ExecuteMethod("ExecuteDatatable", new object[] { command });
        }

        public DataTable ExecuteDatatable(IDbConnection connection, DbCommand command)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            DataSet ds = new DataSet();
            DataTable dataTable = new DataTable();
            // Opens the connection if needed and returns only the first result set. An empty
            // DataTable is returned when the query yields no result set.
            ds = ExecuteDataset(connection, command);
            if (ds != null && ds.Tables.Count > 0)
            {
                dataTable = ds.Tables[0];
            }

            return dataTable;
        }

        public DataTable ExecuteDatatable(IDbTransaction transaction, DbCommand command)
        {
            // Only a non-null transaction with a null Connection is rejected. A null transaction
            // goes on to the remote ExecuteDataset overload.
            if (transaction != null && transaction.Connection == null)
                throw new ArgumentNullException("transaction");

            DataSet ds = new DataSet();
            DataTable dataTable = new DataTable();
            ds = ExecuteDataset(transaction, command);
            if (ds != null && ds.Tables.Count > 0)
            {
                dataTable = ds.Tables[0];
            }

            return dataTable;
        }

        #endregion

        #region Execute Datareader




        private IDataReader ExecuteReader(IDbConnection connection, IDbTransaction transaction, CommandType commandType, string commandText)
        {

            // Only the connection is checked here; the command is bound to the transaction by
            // db.ExecuteReader.
            if (connection == null) throw new ArgumentNullException("connection");

            bool doCloseConn = false;

            try
            {
                DbCommand dbCommand = null;

                if (commandType == CommandType.StoredProcedure)
                {
                    // Built directly on db, so the 100000-second timeout set by
                    // getStoredProcCommand is not applied; the command keeps its default timeout.
                    dbCommand = db.GetStoredProcCommand(commandText);
                }
                else
                {
                    dbCommand = db.GetSqlStringCommand(commandText);
                }

                if (dbCommand != null)
                {
                    dbCommand.CommandType = commandType;
                    // ExecuteReader(IDbTransaction, IDbCommand) runs the command inside the
                    // transaction. The reader must be closed before the transaction's connection
                    // can run another command.
                    return ExecuteReader(transaction, dbCommand);
                }
            }
            catch
            {
                if (doCloseConn)
                    connection.Close();

                throw;
            }
            // Reached only when no command was created.
            return null;
        }



        public IDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText)
        {
            // Remote; the reader comes from whatever the service returns.
            return (IDataReader)ExecuteMethod("ExecuteReader", new object[] { connectionString, commandType, commandText });
        }

        public IDataReader ExecuteReader(string connectionString, string spName)
        {
            // Both arguments are required; the stored procedure then goes through the remote
            // overload above.
            if ((connectionString == null) || (connectionString.Length == 0))
                throw new ArgumentNullException("connectionString");
            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            return ExecuteReader(connectionString, CommandType.StoredProcedure, spName);
        }

        public IDataReader ExecuteReader(IDbConnection connection, CommandType commandType, string commandText)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            // Runs locally with the 100000-second timeout from the helper methods.
            DbCommand dbCommand = commandType == CommandType.StoredProcedure ? getStoredProcCommand(commandText) : getSqlStringCommand(commandText);
            dbCommand.CommandType = commandType;
            // The overload it calls opens the connection if closed. Closing the reader does not
            // close the connection, because no CloseConnection behavior is requested.
            return this.ExecuteReader(connection, dbCommand);
        }

        public IDataReader ExecuteReader(IDbTransaction transaction, CommandType commandType, string commandText)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (transaction != null && transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");

            // Reuses the transaction's own connection for the private overload, which attaches the
            // transaction through db.ExecuteReader.
            return ExecuteReader(transaction.Connection, transaction, commandType, commandText);
        }

        public IDataReader ExecuteReader(IDbTransaction transaction, string spName)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (transaction != null && transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");

            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            return ExecuteReader(transaction, CommandType.StoredProcedure, spName);
        }

        public IDataReader ExecuteReader(IDbCommand command)
        {
            // Remote; the command object is passed to the service.
            return (IDataReader)ExecuteMethod("ExecuteReader", new object[] { command });
        }

        public IDataReader ExecuteReader(IDbConnection connection, IDbCommand command)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            // Opens a closed connection; it stays open while and after the reader is used.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }

            command.Connection = connection;
            return command.ExecuteReader();
        }

        public IDataReader ExecuteReader(IDbTransaction transaction, IDbCommand command)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (transaction != null && transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");

            // Both casts require Common-provider types (DbCommand and DbTransaction).
            return db.ExecuteReader((System.Data.Common.DbCommand)command, (System.Data.Common.DbTransaction)transaction);

        }

        #endregion

        #region Update Dataset

        // **********  UpdateDataset With PrepareDSForUpdation and  **********

        public void UpdateDataset(DataSet ds, EntryEnum entry, IDbConnection c, string factTableName, string factTableIdFieldName)
        {
            // Each public transactional overload needs the "PrepareDSForUpdation" marker, which
            // prepareDsForUpdation, SetUpdateFlagAsItIs or setEntryDate adds. Removing it means
            // the same DataSet cannot be written a second time without preparing it again.
            if (ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
            {
                ds.ExtendedProperties.Remove("PrepareDSForUpdation");

                // Starts its own transaction on c, so c must already be open. Commit runs only if
                // the update returns normally; on an exception, disposing the uncommitted
                // transaction rolls it back.
                using (IDbTransaction t = c.BeginTransaction())
                {
                    UpdateDataset(ds, entry, c, t, factTableName, factTableIdFieldName);
                    t.Commit();
                }
            }
            else
            {
                throw new Exception("You never Call dataBase.prepareDsForUpdation method before updateDataSet.");
            }
        }

        public void UpdateDataset(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName)
        {
            if (ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
            {
                ds.ExtendedProperties.Remove("PrepareDSForUpdation");
                // Writes within the caller's transaction on its connection; the caller commits.
                UpdateDataset(ds, entry, t.Connection, t, factTableName, factTableIdFieldName);
            }
            else
            {
                throw new Exception("You never Call dataBase.prepareDsForUpdation method before updateDataSet.");
            }
        }

        public void UpdateDataset(DataSet ds, EntryEnum entry, IDbTransaction t, DataTable dataTable)
        {
            if (ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
            {
                ds.ExtendedProperties.Remove("PrepareDSForUpdation");
                // Writes only the given dataTable, from the DataSet as passed. GetChanges and
                // AcceptChanges are not applied on this path.
                UpdateDataset(ds, entry, t.Connection, t, dataTable);
            }
            else
            {
                throw new Exception("You never Call dataBase.prepareDsForUpdation method before updateDataSet.");
            }

        }

        private void UpdateDataset(DataSet ds, EntryEnum entry, IDbConnection c, IDbTransaction t, DataTable tbl)
        {
            // Builds the SELECT that the command builder reads schema from, leaving out read-only
            // columns and "cdt". Example: columns ItemId, Name, cdt and a read-only Total give
            // "select ItemId,Name from Item". If every column is excluded, cols is empty and
            // Remove(-1, 1) throws.
            String cols = "";
            foreach (DataColumn cl in tbl.Columns)
            {
                if (!(cl.ReadOnly || cl.ColumnName.ToLower() == "cdt"))
                    cols = cols + cl.ColumnName.ToString() + ",";
            }
            cols = cols.Remove(cols.Length - 1, 1);
            cols = "select " + cols + " from " + tbl.TableName.ToString();

            // The provider is chosen by the connection's runtime type name. For example,
            // SqlConnection becomes "sqlconnection", which takes the generic DbProviderFactory
            // branch below.
            string providerName = c.GetType().Name.ToLower();

            try
            {
                // A clone of c, which must implement ICloneable, is opened only so the command
                // builder can read schema outside t. ChangeDatabase puts the clone on whatever
                // database c uses at the moment, including the "_P" database that TrackUpdate may
                // have switched to.
                IDbConnection tsqlCon = (IDbConnection)(c as ICloneable).Clone();
                using (IDbConnection sc = tsqlCon)
                {
                    sc.Open();
                    sc.ChangeDatabase(c.Database);
                    if (providerName != "oracleconnection" && providerName != "oledbconnection")
                    {

                        // The select runs on the clone. The generated insert/update/delete
                        // commands are moved to c and t further down.
                        DbDataAdapter da = db.GetDataAdapter(); da.SelectCommand = (DbCommand)sc.CreateCommand(); da.SelectCommand.CommandText = cols;

                        // Clear any existing mapping
                        da.TableMappings.Clear();

                        //  Create command builder
                        DbCommandBuilder cb = db.DbProviderFactory.CreateCommandBuilder(); cb.DataAdapter = da;

                        // Overwrite mode applies when the DataSet's "UpdateDatasetOverwrite" is
                        // true or the entry is an Insert. With OverwriteChanges, the WHERE clauses
                        // match on the primary key only; with SetAllValues, every column is
                        // written in UPDATE. Otherwise the builder compares all original values,
                        // and a row changed in the database makes the update fail with a
                        // concurrency exception.
                        if ((ds.ExtendedProperties.ContainsKey("UpdateDatasetOverwrite") && (bool)ds.ExtendedProperties["UpdateDatasetOverwrite"] == true)
                            || entry == EntryEnum.Insert)
                        {
                            cb.ConflictOption = ConflictOption.OverwriteChanges;
                            cb.SetAllValues = true;
                        }

                        //Do not remove the Below Part.
                        da.InsertCommand = cb.GetInsertCommand();
                        // The builder generates these while SelectCommand is still set; it needs
                        // the select to derive them.
                        da.UpdateCommand = cb.GetUpdateCommand();
                        da.DeleteCommand = cb.GetDeleteCommand();
                        // A batch size of 0 lets the adapter send the largest batches the server
                        // accepts. Batching needs UpdatedRowSource set to None or
                        // OutputParameters, which is why all three commands get None.
                        da.UpdateBatchSize = 0;
                        da.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
                        da.DeleteCommand.UpdatedRowSource = UpdateRowSource.None;
                        da.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;

                        da.InsertCommand.CommandTimeout = 100000;
                        da.UpdateCommand.CommandTimeout = 100000;
                        da.DeleteCommand.CommandTimeout = 100000;
                        
                        // Once generated, the commands no longer need the select; Update uses only
                        // the insert, update and delete commands.
                        da.SelectCommand = null;




                        // Set the command object
                        da.InsertCommand.Connection = (DbConnection)c;

                        da.UpdateCommand.Connection = (DbConnection)c;

                        da.DeleteCommand.Connection = (DbConnection)c;

                        da.InsertCommand.Transaction = (DbTransaction)t;
                        da.UpdateCommand.Transaction = (DbTransaction)t;
                        da.DeleteCommand.Transaction = (DbTransaction)t;

                        //Update
                        da.Update(ds,tbl.TableName);
                    }

                    else if (providerName == "oracleconnection")
                    {
                        // The Oracle path uses its own builder with default conflict handling, no
                        // batching and default timeouts, and is likewise bound to c and t.
                        System.Data.OracleClient.OracleDataAdapter da = new System.Data.OracleClient.OracleDataAdapter(cols, (System.Data.OracleClient.OracleConnection)sc);

                        // Clear any existing mapping
                        da.TableMappings.Clear();

                        //  Create command builder
                        System.Data.OracleClient.OracleCommandBuilder cb = new System.Data.OracleClient.OracleCommandBuilder(da);

                        // Important line
                        da.InsertCommand = cb.GetInsertCommand();
                        da.UpdateCommand = cb.GetUpdateCommand();
                        da.DeleteCommand = cb.GetDeleteCommand();

                        // Set the command object
                        da.InsertCommand.Connection = (System.Data.OracleClient.OracleConnection)c;
                        da.UpdateCommand.Connection = (System.Data.OracleClient.OracleConnection)c;
                        da.DeleteCommand.Connection = (System.Data.OracleClient.OracleConnection)c;

                        da.InsertCommand.Transaction = (System.Data.OracleClient.OracleTransaction)t;
                        da.UpdateCommand.Transaction = (System.Data.OracleClient.OracleTransaction)t;
                        da.DeleteCommand.Transaction = (System.Data.OracleClient.OracleTransaction)t;
                        //Update
                        da.Update(ds,tbl.TableName);
                    }
                    else if (providerName == "oledbconnection")
                    {
                        // The OleDb path mirrors the Oracle path.
                        System.Data.OleDb.OleDbDataAdapter da = new System.Data.OleDb.OleDbDataAdapter(cols, (System.Data.OleDb.OleDbConnection)sc);

                        // Clear any existing mapping
                        da.TableMappings.Clear();

                        //  Create command builder
                        System.Data.OleDb.OleDbCommandBuilder cb = new System.Data.OleDb.OleDbCommandBuilder(da);

                        // Important line
                        da.InsertCommand = cb.GetInsertCommand();
                        da.UpdateCommand = cb.GetUpdateCommand();
                        da.DeleteCommand = cb.GetDeleteCommand();

                        // Set the command object
                        da.InsertCommand.Connection = (System.Data.OleDb.OleDbConnection)c;
                        da.UpdateCommand.Connection = (System.Data.OleDb.OleDbConnection)c;
                        da.DeleteCommand.Connection = (System.Data.OleDb.OleDbConnection)c;

                        da.InsertCommand.Transaction = (System.Data.OleDb.OleDbTransaction)t;
                        da.UpdateCommand.Transaction = (System.Data.OleDb.OleDbTransaction)t;
                        da.DeleteCommand.Transaction = (System.Data.OleDb.OleDbTransaction)t;
                        da.Update(ds,tbl.TableName);
                    }
                }

            }
            catch (Exception)
            {

                // On any failure, rows in this table with R = 5 (the copies fillRstateForDeleted
                // adds for deleted rows) are removed through TableHelper.deleteRows before the
                // exception is rethrown.
                DataRow[] rowsInsert = null;
                rowsInsert = tbl.Select("R=5");
                if (rowsInsert.Length > 0)
                {
                    TableHelper.deleteRows(rowsInsert);
                }
                throw;
            }
        }

        private void UpdateDataset(DataSet dataDs, EntryEnum entry, IDbConnection c, IDbTransaction t, string factTableName, string factTableIdFieldName)
        {
            if (dataDs != null)
            {
                // Only pending changes are written. When there are none, the method returns
                // without touching the database and without calling AcceptChanges.
                DataSet changedDataDs = dataDs.GetChanges();
                if (changedDataDs == null)
                {
                    return;
                }

                try
                {
                    // The fact table is written before every other table in the same transaction.
                    // An empty factTableName skips this step, and all tables are then written in
                    // DataSet order.
                    if (factTableName != string.Empty)
                    {
                        UpdateDataset(changedDataDs, entry, c, t, changedDataDs.Tables[factTableName]);
                    }

                    foreach (DataTable table in changedDataDs.Tables)
                    {
                        // The fact table was already written above, so it is skipped here; the
                        // name match ignores case.
                        if (factTableName.ToLower() == table.TableName.ToLower())
                        {
                            continue;
                        }
                        UpdateDataset(changedDataDs, entry, c, t, table);
                    }

                }
                catch (Exception ex)
                {
                    // rivertUpdateDs acts on changedDataDs, which is a copy, and that copy goes
                    // into DALException. dataDs keeps its pending changes because AcceptChanges
                    // below is not reached.
                    this.rivertUpdateDs(changedDataDs);
                    throw new DALException(ex.Message, ex, changedDataDs);
                }
                // Changes are accepted only after every table succeeded. The surrounding
                // transaction is still uncommitted at this point.
                dataDs.AcceptChanges();
            }
        }

        // **********  Update Dataset without PrepareDSForUpdation and  **********
        // **********  Non Transaction Method                           **********

        public void UpdateDataset(IDbCommand insertCommand, IDbCommand deleteCommand, IDbCommand updateCommand, DataSet dataSet, string tableName)
        {
            // Remote; the three command objects, the DataSet and the table name are passed to the
            // service.
            ExecuteMethod("UpdateDataset", new object[] { insertCommand, deleteCommand, updateCommand, dataSet, tableName });
        }

        public void UpdateDatasetOverwrite(DataSet ds, EntryEnum entry, IDbTransaction t)
        {
            // Sets the flag to true whether or not it was there before. UpdateDataset(ds, entry,
            // t) removes it again after a successful write.
            if (ds.ExtendedProperties.ContainsKey("UpdateDatasetOverwrite") == false)
            {
                ds.ExtendedProperties.Add("UpdateDatasetOverwrite", true);
            }
            else
            {
                ds.ExtendedProperties["UpdateDatasetOverwrite"] = true;
            }
            UpdateDataset(ds, entry, t);

        }

        public void UpdateDataset(DataSet ds, EntryEnum entry, IDbTransaction t)
        {
            // An Insert adds the overwrite flag only when it is absent. An existing false value is
            // left as it is, but the later Insert check turns on overwrite anyway.
            if (entry == EntryEnum.Insert)
            {
                if (ds.ExtendedProperties.ContainsKey("UpdateDatasetOverwrite") == false)
                {
                    ds.ExtendedProperties.Add("UpdateDatasetOverwrite", true);
                }
            }

            if (ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
            {
                ds.ExtendedProperties.Remove("PrepareDSForUpdation");
                // With empty fact-table arguments, every changed table is written in DataSet
                // order.
                UpdateDataset(ds, entry, t.Connection, t, string.Empty, string.Empty);
                // The overwrite flag is removed only after a successful update. If the update
                // throws, it stays on the DataSet.
                if (ds.ExtendedProperties.Contains("UpdateDatasetOverwrite"))
                {
                    ds.ExtendedProperties.Remove("UpdateDatasetOverwrite");
                }
            }
            else
            {
                throw new Exception("You never Called dataBase.prepareDsForUpdation method before updateDataSet.");
            }
        }

        private void UpdateDataset(DataSet ds, EntryEnum entry, IDbConnection c)
        {
            // Starts and commits its own transaction on c, which must be open. Commit runs only if
            // the update returns.
            IDbTransaction tran = c.BeginTransaction();
            UpdateDataset(ds, entry, c, tran, string.Empty, string.Empty);
            tran.Commit();
        }

        private void UpdateLockDataset(DataSet ds, string tableName, EntryEnum entry, IDbConnection c)
        {
            // Same pattern for the lock update: the transaction is begun and committed here around
            // the work.
            IDbTransaction tran = c.BeginTransaction();
            UpdateLockDataset(ds, tableName, entry, c, tran);
            tran.Commit();

        }

        private void UpdateLockDataset(DataSet ds, string tableName, EntryEnum entry, IDbTransaction t)
        {
            UpdateLockDataset(ds, tableName, entry, t.Connection, t);
        }
        private void UpdateLockDataset(DataSet ds, string tableName, EntryEnum entry, IDbConnection c, IDbTransaction t)
        {
            // Only the table whose name matches tableName (ignoring case) is processed.
            foreach (DataTable dt in ds.Tables)
            {
                if (dt.TableName.ToLower() == tableName.ToLower())
                {
                    // Uses TableName + "ID" when the table defines no primary key. If that column
                    // also does not exist, the method throws.
                    string dtPrimKey = dt.TableName + "ID";
                    if (dt.PrimaryKey.Length > 0)
                    {
                        dtPrimKey = dt.PrimaryKey[0].ColumnName;
                    }

                    if (!dt.Columns.Contains(dtPrimKey))
                    {
                        throw new Exception("Error While updating: '" + dt.TableName + "' table does'nt contain PrimaryKey.");
                    }

                    foreach (DataRow dr in dt.Rows)
                    {
                        if (dr.RowState == DataRowState.Deleted)
                        {
                            continue;
                        }

                        // Rows whose key is null, DBNull or empty are skipped; rows in Deleted
                        // state were skipped just before.
                        if (!(dr[dtPrimKey] != DBNull.Value && dr[dtPrimKey] != null) || dr[dtPrimKey].ToString() == string.Empty)
                        {
                            continue;
                        }

                        //Hardcoded value : following code are only for tables with primal key
                        string primalKeyValue = dr[dtPrimKey].ToString();
                        string lockSql = string.Empty;

                        foreach (DataColumn dc in dt.Columns)
                        {
                            if (lockSql != string.Empty)
                            {
                                lockSql += " , ";
                            }

                            if (dr[dc] == DBNull.Value)
                            {
                                // A DBNull value is written as the SQL keyword null, without
                                // quotes.
                                lockSql = lockSql + " " + dc.ColumnName + "= null ";
                            }
                            else if (dc.DataType.ToString() == "System.DateTime")
                            {
                                DateTime dateTimeValue = new DateTime();
                                dateTimeValue = DateTime.Parse(dr[dc].ToString());
                                // DateTime values are parsed from their string form and formatted
                                // by MUtility.CleanDateTime before quoting.
                                lockSql = lockSql + " " + dc.ColumnName + "='" + MUtility.CleanDateTime(dateTimeValue.ToString()) + "' ";
                            }
                            else if (dt.Columns[dc.ColumnName].DataType.ToString() != "System.DateTime")
                            {
                                // Other values are put in single quotes, with any quote inside
                                // doubled. For example, O'Neil becomes 'O''Neil'.
                                string value = " '" + (dr[dc].ToString().Replace("'", "''") == null ? " null " : dr[dc].ToString().Replace("'", "''")) + "' ";
                                lockSql = lockSql + " " + dc.ColumnName + "=" + value;
                            }
                        }

                        if (lockSql != string.Empty)
                        {
                            lockSql = "UPDATE " + dt.TableName + " SET " + lockSql + " WHERE " + dtPrimKey + "='" + dr[dtPrimKey].ToString().Replace("'", "''") + "'";
                            // Each row's statement runs in transaction t through the text-command
                            // overload, one round trip per row.
                            ExecuteNonQuery(t, CommandType.Text, lockSql);
                        }
                    }
                }
            }
        }

        #endregion

        #region ExecuteScalar

        public object ExecuteScalar(string connectionString, CommandType commandType, string commandText)
        {
            // Remote; the result is returned without conversion.
            return ExecuteMethod("ExecuteScalar", new object[] { connectionString, commandType, commandText });
        }

        public object ExecuteScalar(string connectionString, string spName)
        {
            // Remote. Unlike the other spName shorthands, there is no argument check here and no
            // CommandType is sent.
            return ExecuteMethod("ExecuteScalar", new object[] { connectionString, spName });
        }

        public object ExecuteScalar(IDbConnection connection, CommandType commandType, string commandText)
        {
            // Runs locally. The command keeps the 100000-second timeout from the helper methods.
            if (connection == null)
                throw new ArgumentNullException("connection");

            DbCommand dbCommand = null;

            if (commandType == CommandType.StoredProcedure)
            {
                dbCommand = getStoredProcCommand(commandText);
            }
            else
            {
                dbCommand = getSqlStringCommand(commandText);
            }

            if (dbCommand != null)
            {
                dbCommand.CommandType = commandType;
                return this.ExecuteScalar(connection, dbCommand);
            }
            else
                return System.DBNull.Value;
        }

        public object ExecuteScalar(IDbConnection connection, string spName)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            // Shorthand that runs spName as a stored procedure on the given connection.
            return ExecuteScalar(connection, CommandType.StoredProcedure, spName);
        }

        public object ExecuteScalar(IDbTransaction transaction, CommandType commandType, string commandText)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (transaction != null && transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");

            DbCommand dbCommand = null;

            if (commandType == CommandType.StoredProcedure)
            {
                dbCommand = getStoredProcCommand(commandText);
            }
            else
            {
                dbCommand = getSqlStringCommand(commandText);
            }

            if (dbCommand != null)
            {
                dbCommand.CommandType = commandType;
                // Runs in the caller's transaction through db.ExecuteScalar.
                return this.ExecuteScalar(transaction, dbCommand);
            }
            else
                return System.DBNull.Value;
        }

        public object ExecuteScalar(IDbTransaction transaction, string spName)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (transaction != null && transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");

            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            // Shorthand that runs spName as a stored procedure in the given transaction.
            return ExecuteScalar(transaction, CommandType.StoredProcedure, spName);
        }

        public object ExecuteScalar(IDbCommand command)
        {
            // Remote; the command object is passed to the service.
            return ExecuteMethod("ExecuteScalar", new object[] { command });
        }

        public object ExecuteScalar(IDbConnection connection, IDbCommand command)
        {

            if (connection == null)
                throw new ArgumentNullException("connection");

            // Opens a closed connection and leaves it open for the caller.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }

            command.Connection = connection as System.Data.Common.DbConnection;
            return command.ExecuteScalar();

        }

        public object ExecuteScalar(IDbTransaction transaction, IDbCommand command)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (transaction != null && transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");

            // Enterprise Library runs the command on the transaction's connection.
            return db.ExecuteScalar((System.Data.Common.DbCommand)command, (System.Data.Common.DbTransaction)transaction);
        }

        #endregion

        #region FillDataSet

        public void FillDataset(string connectionString, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames)
        {
            // Remote; the service receives the target DataSet and table names as arguments.
            ExecuteMethod("FillDataset", new object[] { connectionString, commandType, commandText, dataSet, tableNames });
        }

        public void FillDataset(string connectionString, string spName, DataSet dataSet, string[] tableNames)
        {
            // Remote as well, with the stored procedure name instead of a command type.
            ExecuteMethod("FillDataset", new object[] { connectionString, spName, dataSet, tableNames });
        }



        public void FillDataset(IDbConnection connection, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames)
        {
            // Runs locally on the connection, with no transaction.
            FillDataset(connection, null, commandType, commandText, dataSet, tableNames);
        }

        public void FillDataset(IDbConnection connection, string spName, DataSet dataSet, string[] tableNames)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            if (dataSet == null)
                throw new ArgumentNullException("dataSet");
            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            // Checks the arguments, then fills the named tables from the stored procedure on the
            // given connection.
            FillDataset(connection, null, CommandType.StoredProcedure, spName, dataSet, tableNames);
        }

        public void FillDataset(IDbTransaction transaction, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames)
        {
            // Reads transaction.Connection directly, so a null transaction fails here rather than
            // with an ArgumentNullException.
            FillDataset(transaction.Connection, transaction, commandType, commandText, dataSet, tableNames);
        }

        public void FillDataset(IDbTransaction transaction, string spName, DataSet dataSet, string[] tableNames)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (transaction != null && transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");

            if (dataSet == null)
                throw new ArgumentNullException("dataSet");
            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            // Fills from the stored procedure inside the given transaction, after the same checks
            // as the other transaction overloads.
            FillDataset(transaction.Connection, transaction, CommandType.StoredProcedure, spName, dataSet, tableNames);
        }

        public int FillDatasetUsingRange(IDbConnection connection, CommandType commandType, string commandText, DataSet dataSet, string tableName, int StartRecord, int MaxRecords)
        {
            DbCommand dbCommand = null;

            if (commandType == CommandType.StoredProcedure)
            {
                dbCommand = getStoredProcCommand(commandText);
            }
            else
            {
                dbCommand = getSqlStringCommand(commandText);
            }

            // Fill opens a closed connection for the call and closes it again, so the connection
            // may be passed either open or closed.
            dbCommand.Connection = (System.Data.Common.DbConnection)connection;
            DbDataAdapter da = db.GetDataAdapter();

            da.SelectCommand = dbCommand;
            string sourceTable = "Table";
            da.TableMappings.Add(sourceTable, tableName);
            int TotalRecords = 0;
            // When MaxRecords is 0, rows are loaded in pages of 1000, and each Fill runs the query
            // again while skipping StartRecord rows, until a page adds nothing. Example: 2500 rows
            // give pages of 1000, 1000, 500 and 0, so StartRecord ends at 2500 and the method
            // returns 2501.
            if (MaxRecords == 0)
            {
                StartRecord = 0;
                MaxRecords = 1000;
                int initRows = 0;
                do
                {
                    initRows = da.Fill(dataSet, StartRecord, MaxRecords, tableName);
                    StartRecord += initRows;
                }
                while (initRows != 0);
                TotalRecords = StartRecord + 1;
            }
            else
            {
                // Loads one page. The return value is the number of rows that page added, with no
                // + 1.
                TotalRecords = da.Fill(dataSet, StartRecord, MaxRecords, tableName);
            }

            return TotalRecords;
        }



        private void FillDataset(IDbConnection connection, IDbTransaction transaction, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (dataSet == null) throw new ArgumentNullException("dataSet");

            DbCommand dbCommand = null;

            if (commandType == CommandType.StoredProcedure)
            {
                dbCommand = getStoredProcCommand(commandText);
            }
            else
            {
                dbCommand = getSqlStringCommand(commandText);
            }

            if (dbCommand != null)
            {


                dbCommand.CommandTimeout = 5000000;
                dbCommand.CommandType = commandType;

                // With a transaction, Enterprise Library loads the result sets into tableNames in
                // order, running on the transaction's connection.
                if (transaction != null)
                {
                    db.LoadDataSet(dbCommand, dataSet, tableNames, (System.Data.Common.DbTransaction)transaction);
                }
                else
                {
                    dbCommand.Connection = (System.Data.Common.DbConnection)connection;
                    DbDataAdapter da = db.GetDataAdapter();
                    da.SelectCommand = dbCommand;

                    // Without a transaction, result sets are mapped by their default adapter
                    // names. For example, with tableNames {"Head","Lines"}, "Table" goes to Head
                    // and "Table1" to Lines.
                    string sourceTable = "Table";

                    for (int i = 0; i < tableNames.Length; i++)
                    {
                        string spName = (i == 0) ? sourceTable : sourceTable + i;
                        da.TableMappings.Add(spName, tableNames[i]);
                    }


                    // Fill opens and closes the connection itself if it was closed, leaving it as
                    // it was found.
                    da.Fill(dataSet);
                }
            }

        }

        public void FillDataset(IDbCommand command, DataSet dataSet, string tableName)
        {
            // Remote; the DataSet and the table name are passed to the service.
            ExecuteMethod("FillDataset", new object[] { command, dataSet, tableName });
        }

        public void FillDataset(IDbConnection connection, IDbCommand command, DataSet dataSet, string tableName)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            if (dataSet == null)
                throw new ArgumentNullException("dataSet");

            // Opens a closed connection; unlike the range fill, it stays open afterwards.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }

            command.Connection = connection as System.Data.Common.DbConnection;
            DbDataAdapter da = db.GetDataAdapter();
            da.SelectCommand = (DbCommand)command;
            //If DataType mismatch in dataReader and Datatable Schema, loading via Datareader fails,
            //so Implemented with Fill
            da.Fill(dataSet, tableName);

        }

        // **********  When factTableID = "" or null,clears all passed dataset tables  **********
        // **********  When factTableID != "",  id not exist, it create a new row and fill it with factTableID  **********

        public void FillDataset(IDbTransaction transaction, IDbCommand command, DataSet dataSet, string tableName)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (transaction != null && transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");


            // Forwards to the private overload with the transaction's own connection as the
            // connection argument.
            this.FillDataset(transaction, transaction.Connection, command, dataSet, tableName);
        }

        private void FillDataset(IDbTransaction transaction, IDbConnection connection, IDbCommand command, DataSet dataSet, string tableName)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            if (transaction != null && transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");


            if (dataSet == null)
                throw new ArgumentNullException("dataSet");

            // Enterprise Library attaches the transaction's connection and loads the result into
            // tableName.
            db.LoadDataSet((System.Data.Common.DbCommand)command, dataSet, tableName, (System.Data.Common.DbTransaction)transaction);
        }

        public void FillDataSetByIDWithBlank(IDbCommand command, DataSet dataSet, string tableName, string factTableField, string factTableID)
        {
            if (factTableID == null || factTableID == string.Empty)
            {
                // The table must already exist in the DataSet; clearing removes its rows without
                // recording deletions.
                dataSet.Tables[tableName].Clear();
            }
            else
            {
                // Loads through the remote FillDataset overload. If nothing comes back, one row in
                // Added state is appended with only factTableField set, so the caller always has a
                // row to edit.
                FillDataset(command, dataSet, tableName);
                if (dataSet.Tables[tableName].Rows.Count == 0)
                {
                    DataRow finalRow = dataSet.Tables[tableName].NewRow();
                    finalRow[factTableField] = factTableID;
                    dataSet.Tables[tableName].Rows.Add(finalRow);
                }
            }
        }


        private void FillDatasetByID(DataSet ds, IDbConnection cnn, IDbTransaction t, string factTableField, string factTableId, int includeExclude, string[] tableList)
        {

            if (cnn == null)
                throw new ArgumentNullException("connection");
            if (ds == null)
                throw new ArgumentNullException("dataSet");

            // An empty or null id clears every table in the DataSet instead of querying.
            if (factTableId == null || factTableId == string.Empty)
            {
                ds.Clear();
            }
            else
            {
                // Drops the last two characters of the field name to get the name stored in
                // logmast. For example, "SaleId" becomes "Sale". A field name shorter than two
                // characters throws.
                string factTbleNameWithoutId = factTableField.Substring(0, factTableField.Length - 2);
                // Constraints are turned off so tables loaded one at a time do not fail relation
                // or key checks. They are not turned back on here.
                ds.EnforceConstraints = false;
                try
                {
                    string sql;
                    int i = 0;
                    string sourceTable;
                    foreach (DataTable dataTable in ds.Tables)
                    {
                        i++;
                        sourceTable = "Table" + i.ToString();
                        // A null list loads every table. With includeExclude 1 only the listed
                        // tables load; any other value skips the listed ones. Names match ignoring
                        // case. Example: {"logmast"} with 0 loads everything except logmast.
                        if (tableList != null)
                        {
                            bool found = false;
                            if (includeExclude == 1)
                            {
                                foreach (string strVal in tableList)
                                {
                                    if (dataTable.TableName.ToString().ToLower() == strVal.ToLower())
                                    {
                                        found = true;
                                    }
                                }
                                if (!found)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                foreach (string strVal in tableList)
                                {
                                    if (dataTable.TableName.ToString().ToLower() == strVal.ToLower())
                                    {
                                        found = true;
                                    }
                                }
                                if (found)
                                {
                                    continue;
                                }

                            }
                        }
                        // For logmast, one row is selected (SQL Server TOP syntax), with every
                        // column except cdt. The row must match the fact id and have facttblName
                        // equal to the fact name or NULL; ordering facttblname descending puts a
                        // named match before a NULL one.
                        if (dataTable.TableName.ToLower() == "logmast")
                        {

                            sql = string.Empty;
                            foreach (DataColumn dc in dataTable.Columns)
                            {
                                if (dc.ColumnName.ToLower() == "cdt")
                                    continue;
                                sql = sql + "," + dc.ColumnName;
                            }
                            //Removal of 1st comma
                            sql = sql.Substring(1);
                            sql = "select top 1 " + sql + " from logmast " + Settings.dbNoLockString + "  where facttableid=@factTableId";
                            sql = sql + " and (facttblName=@factTblName or facttblName is null) order by facttblname desc";
                        }
                        else
                        {
                            // With IsVPNUpdate, read-only columns and cdt are left out of the
                            // select list; otherwise every column is read. Both forms filter out r
                            // = 5, sort by SlNo, and expect r, SlNo and the fact field to exist in
                            // each table.
                            if (Settings.companyInfo.IsVPNUpdate)
                            {
                                sql = string.Empty;
                                foreach (DataColumn dc in dataTable.Columns)
                                {
                                    if (dc.ReadOnly)
                                        continue;

                                    if (dc.ColumnName.ToLower() == "cdt")
                                        continue;
                                    sql = sql + "," + dc.ColumnName;
                                }
                                //Removal of 1st comma
                                sql = sql.Substring(1);
                                sql = "select " + sql + " from " + dataTable.TableName.ToString() + Settings.dbNoLockString + "  where " + factTableField + "=@factTableId and r<>5 order by SlNo ";
                            }
                            else
                            {
                                sql = "select * from " + dataTable.TableName.ToString() + Settings.dbNoLockString + "  where " + factTableField + "=@factTableId and r<>5 order by SlNo ";
                            }
                        }
                        DbCommand cmd = getSqlStringCommand(sql);
                        // The id is always passed as a String parameter; only the logmast query
                        // also takes the fact table name.
                        addInParameter(cmd, "@factTableId", DbType.String, factTableId);
                        if (dataTable.TableName.ToLower() == "logmast")
                        {
                            addInParameter(cmd, "@factTblName", DbType.String, factTbleNameWithoutId);
                        }

                        cmd.CommandTimeout = 100000;
                        // Runs on cnn through FillDataset(IDbConnection, IDbCommand, DataSet,
                        // string), which opens cnn if it is closed. The transaction argument is
                        // not attached to this command.
                        this.FillDataset(cnn, cmd, ds, dataTable.TableName);

                        // An empty table gets one blank row. In logmast and logdet it carries the
                        // fact id and the upper-cased fact name, for example "SALE". In other
                        // tables it carries the fact id in factTableField, except for a table
                        // whose name equals that field name.
                        if (dataTable.Rows.Count == 0)
                        {
                            DataRow finalRow = dataTable.NewRow();

                            if (dataTable.TableName.ToLower() == "logmast" || dataTable.TableName.ToLower() == "logdet")
                            {
                                finalRow["FactTableId"] = factTableId;
                                finalRow["FactTblname"] = factTbleNameWithoutId.ToUpper();
                            }
                            else if (dataTable.TableName.ToLower() != factTableField.ToLower())
                                finalRow[factTableField] = factTableId;
                            dataTable.Rows.Add(finalRow);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while loading is wrapped in DALException together with the
                    // partly filled DataSet.
                    throw new DALException("Error Retriving Data", ex, ds);
                }

            }
        }

        public void FillDatasetByID(DataSet ds, IDbTransaction t, string factTableField, string factTableId)
        {
            // Loads all tables, with no include or exclude list. The transaction's connection is
            // used.
            this.FillDatasetByID(ds, t.Connection, t, factTableField, factTableId, 0, null);


        }

        public void FillDatasetByID(DataSet ds, IDbConnection c, string factTableField, string factTableId)
        {
            // Loads all tables on the given connection.
            this.FillDatasetByID(ds, c, null, factTableField, factTableId, 0, null);
        }

        public void FillDatasetByID(DataSet ds, IDbConnection c, string factTableField, string factTableId, int includeExclude, string[] tableList)
        {
            // Passes the include/exclude choice and the table list through to the private loader.
            this.FillDatasetByID(ds, c, null, factTableField, factTableId, includeExclude, tableList);
        }

        #endregion



        #region TrackUpdate

        private void TrackUpdateBackId(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName, RelationData RelationDs)
        {
            // Does nothing unless the entry is a Modify.
            if (entry != EntryEnum.Modify)
                return;

            DataSet ds1 = ds;
            // trkDs receives the schema only and gets an extra oldID column in each table. ds1 is
            // the same object as ds, so switching constraints off also affects the caller's
            // DataSet.
            DataSet trkDs = ds1.Clone();
            ds1.EnforceConstraints = false;

            foreach (DataTable newdt in ds1.Tables)
            {
                DataColumn newdc = new DataColumn("oldID", typeof(string));
                trkDs.Tables[newdt.TableName].Columns.Add(newdc);

                // The table passed as old and the one passed as new are the same DataTable here.
                // PerformLogData therefore writes the snapshot id into BID of the caller's current
                // rows.
                PerformLogData(newdt, ds.Tables[newdt.TableName], trkDs.Tables[newdt.TableName]);
                // Making oldid read-only keeps it out of the column list built for the command
                // builder, so the column is never sent to the database.
                trkDs.Tables[newdt.TableName].Columns["oldid"].ReadOnly = true;
            }

            if (RelationDs != null)
            {
                // Each relation row names a child table, a subchild table and the subchild's
                // foreign-key column, so subchild rows can be repointed from old ids to the new
                // snapshot ids.
                foreach (DataRow dr in RelationDs.Tables[0].Rows)
                {
                    string strChild = dr["child"].ToString();
                    DataTable dtChild = trkDs.Tables[strChild];
                    DataTable dtSubChild = trkDs.Tables[dr["subchild"].ToString()];
                    string strForeignColSubChild = dr["SubChildForeignKey"].ToString();

                    foreach (DataRow drSubChild in dtSubChild.Rows)
                    {
                        // Finds the child snapshot whose oldid equals the subchild's foreign key
                        // and copies that child's new id (column child + "id"). Example: a foreign
                        // key "I1" becomes the id generated for the child row that used to be
                        // "I1".
                        DataRow[] drarr = dtChild.Select("oldid='" + drSubChild[strForeignColSubChild].ToString() + "'");
                        if (drarr.Length > 0)
                        {
                            drSubChild[strForeignColSubChild] = drarr[0][strChild + "id"].ToString();
                        }
                    }
                }
            }
            // Writes the snapshot rows through the prepared-update path. trkDs must carry the
            // "PrepareDSForUpdation" marker, or the call throws.
            UpdateDataset(trkDs, entry, t, factTableName, factTableIdFieldName);
        }

        private void TrackUpdateBackId(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName)
        {
            // Forwards to TrackUpdate, not TrackUpdateBackId, with no relation data.
            TrackUpdate(ds, entry, t, factTableName, factTableIdFieldName, null);
        }


        /// <summary>
        /// TrackUpdate
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="entry"></param>
        /// <param name="t"></param>
        /// <param name="factTableName"></param>
        /// <param name="factTableIdFieldName"></param>
        /// <param name="RelationDs"></param>
        public void TrackUpdate(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName, RelationData RelationDs)
        {
            // Records the login model's user id as the user.
            TrackUpdate(ds, entry, t, factTableName, factTableIdFieldName, RelationDs, _loginModel.UserId);
        }


        public void TrackUpdate(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName, RelationData RelationDs, string UserID)
        {
            String strOrglDS = string.Empty;
            // Only modifications and deletions are logged; inserts leave no backlog row.
            if (entry == EntryEnum.Modify || entry == EntryEnum.Delete)
            {
                int logFlag = 0;
                string logDesc = "";

                //To get the user id of the transaction
                string strUserID;
                strUserID = UserID;
                // The fact table's first row must exist and have a TNo column.
                string tno = ds.Tables[factTableName].Rows[0]["TNo"].ToString();

                // The copy is rolled back with RejectChanges, so the snapshot shows the data as it
                // was before the edit: added rows disappear, deleted and modified rows return to
                // their original values.
                DataSet cpyDS = ds.Copy();

                if (entry == EntryEnum.Delete)
                {
                    // A Delete is logged with LogFlag 1 and the description "Delete". A Modify
                    // uses LogFlag 0 and the first logmast row's logdesc from the rolled-back
                    // copy, when there is one.
                    logFlag = 1;
                    logDesc = "Delete";
                }

                cpyDS.RejectChanges();

                if (entry == EntryEnum.Modify)
                {
                    if (cpyDS.Tables.Contains("logmast"))
                    {
                        if (cpyDS.Tables["logmast"].Rows.Count > 0)
                        {
                            logDesc = MUtility.CleanString(cpyDS.Tables["logmast"].Rows[0]["logdesc"].ToString());
                        }
                    }
                }

                // To generate Back Log Id
                string backLogId = MUtility.GenerateId("BackLog");

                //Saving the ds as temp
                strOrglDS = Path.GetTempFileName();

                // To get the date-time stamp with the file name
                string entryDT = MUtility.CleanDate(ds.Tables[factTableName].Rows[0]["EDT"].ToString()) + " " + DateTime.Parse(ds.Tables[factTableName].Rows[0]["EDT"].ToString()).ToShortTimeString();
                // The snapshot is written as XML with its schema to a temp file, then read back
                // into the insert below as a cleaned literal.
                cpyDS.WriteXml(strOrglDS, System.Data.XmlWriteMode.WriteSchema);

                string OId = string.Empty;
                if (ds.Tables[factTableName].Columns.Contains("oid")) //OId is extra column, in case initial data is save with HOJID2 [Software ID]
                    OId = ds.Tables[factTableName].Rows[0]["oid"].ToString();
                else
                    OId = ds.Tables[factTableName].Rows[0]["uid"].ToString();

                //Save it in to the database(in BackLog table)
                string sql = "Insert into BackLog (BackLogId,FactId,EDT,mid,uid,xmlDs,LocId,PhId,FactTblName,TNo,logdesc,LogFlag,BID) values (@BackLogId,@FactId,@EDT,@mid,@uid,'" + MUtility.CleanString(File.OpenText(strOrglDS).ReadToEnd()) + "',@LocId,@PhId,@FactTblName,@TNo,'" + logDesc + "'," + logFlag + ",@BID)";
                // Values other than the XML, logdesc and LogFlag are passed as parameters. EDT is
                // the fact row's EDT formatted as a cleaned date plus a short time.
                DbCommand cmd = getSqlStringCommand(sql);
                cmd.CommandTimeout = 5000000;
                addInParameter(cmd, "@BackLogId", DbType.String, backLogId);
                addInParameter(cmd, "@FactId", DbType.String, ds.Tables[factTableName].Rows[0][factTableIdFieldName].ToString());
                addInParameter(cmd, "@EDT", DbType.String, entryDT);
                addInParameter(cmd, "@mid", DbType.String, ds.Tables[factTableName].Rows[0]["mid"].ToString());
                addInParameter(cmd, "@uid", DbType.String, OId);
                addInParameter(cmd, "@LocId", DbType.String, ds.Tables[factTableName].Rows[0]["LocId"].ToString());
                addInParameter(cmd, "@PhId", DbType.String, ds.Tables[factTableName].Rows[0]["PhId"].ToString());
                addInParameter(cmd, "@FactTblName", DbType.String, factTableName);
                addInParameter(cmd, "@TNo", DbType.String, tno);
                addInParameter(cmd, "@BID", DbType.String, strUserID);

                IDbConnection connection = t.Connection;
                string db_name = connection.Database;

                // When IsPDataInSameDB is 0, the backlog goes to a separate database named after
                // the current one with "_P" added (for example "Sales" becomes "Sales_P"). The
                // switch lasts until the ChangeDatabase call after UpdateBackLogForHO.
                if (Settings.softwareInfo.IsPDataInSameDB == 0)
                {
                    connection.ChangeDatabase(db_name + "_P");
                }

                // Runs in the caller's transaction, so the backlog row commits or rolls back
                // together with the data change.
                ExecuteNonQuery(t, cmd);

                #region For HO

                // Also queues the same pre-edit snapshot for HO, while the connection is still on
                // the backlog database.
                UpdateBackLogForHO(cpyDS,
                    ds, backLogId, "BackLog", entry, t, entryDT, OId, factTableName, logDesc);
                #endregion
                
                if (Settings.softwareInfo.IsPDataInSameDB == 0)
                {
                    connection.ChangeDatabase(db_name);
                }

            }
        }


        /// <summary>
        /// This function can be used to get one dataset as a back-up.This is actually adde to that requirement
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="entry"></param>
        /// <param name="t"></param>
        /// <param name="factTableName"></param>
        /// <param name="factTableIdFieldName"></param>
        public void TrackUpdate(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName)
        {
            // DataSets marked with "UpdateFlagAsItIs" skip the backlog entirely.
            if (ds.ExtendedProperties.Contains("UpdateFlagAsItIs"))
            {
                return;
            }

            TrackUpdate(ds, entry, t, factTableName, factTableIdFieldName, null);

        }


        /// <summary>
        /// This function can be used to get one dataset as a back-up.This is actually adde to that requirement
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="entry"></param>
        /// <param name="t"></param>
        /// <param name="factTableName"></param>
        /// <param name="strUserID">UserID - UserProfile.ACCESSNAME </param>
        /// <param name="strMID">Machine NAme - String</param>
        /// <param name="strLocID">UserProfile.LOCMAST.LOCCODE</param>
        /// <param name="strPhID">UserProfile.LOCMAST.LOCCODE</param>
        public void TrackUpdate(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string strUserID, string strMID, string strLocID, string strPhID)
        {
            if (ds.ExtendedProperties.Contains("UpdateFlagAsItIs"))
            {
                return;
            }

            // This overload logs only modifications. The ids are supplied by the caller, and EDT
            // is taken from the local clock.
            if (entry == EntryEnum.Modify)
            {
                string strOrglDS = string.Empty;

                DataSet cpyDS = ds.Copy();

                cpyDS.RejectChanges();


                string strLogDesc = "";
                if (cpyDS.Tables.Contains("logmast"))
                {
                    if (cpyDS.Tables["logmast"].Rows.Count > 0)
                    {
                        strLogDesc = MUtility.CleanString(cpyDS.Tables["logmast"].Rows[0]["logdesc"].ToString());
                    }
                }

                // To generate Back Log Id
                string strBackLogId = MUtility.GenerateId("BackLog");

                //Saving the ds as temp
                strOrglDS = Path.GetTempFileName();

                // To get the date-time stamp with the file name
                string entryDT = MUtility.CleanDate(DateTime.Now.ToString()) + " " + DateTime.Parse(DateTime.Now.ToString()).ToShortTimeString();
                cpyDS.WriteXml(strOrglDS, System.Data.XmlWriteMode.WriteSchema);

                //Save it in to the database(in BackLog table)

                string sql = "Insert into BackLog (BackLogId,FactId,EDT,mid,uid,xmlDs,LocId,PhId,FactTblName,logdesc) values (@BackLogId,@FactId,@EDT,@mid,@uid,'" + MUtility.CleanString(File.OpenText(strOrglDS).ReadToEnd()) + "',@LocId,@PhId,@FactTblName,'" + strLogDesc + "')";
                DbCommand cmd = getSqlStringCommand(sql);
                cmd.CommandTimeout = 5000000;
                addInParameter(cmd, "@BackLogId", DbType.String, strBackLogId);
                // FactId receives factTableName itself here, not the fact row's id value.
                addInParameter(cmd, "@FactId", DbType.String, factTableName);
                addInParameter(cmd, "@EDT", DbType.String, entryDT);
                addInParameter(cmd, "@mid", DbType.String, strMID);
                addInParameter(cmd, "@uid", DbType.String, strUserID);
                addInParameter(cmd, "@LocId", DbType.String, strLocID);
                addInParameter(cmd, "@PhId", DbType.String, strPhID);
                addInParameter(cmd, "@FactTblName", DbType.String, factTableName);

                IDbConnection connection = t.Connection;
                string db_name = connection.Database;

                if (Settings.softwareInfo.IsPDataInSameDB == 0)
                {
                    // Switches to the "_P" database under the same IsPDataInSameDB rule as the
                    // other overload.
                    connection.ChangeDatabase(db_name + "_P");
                }
                ExecuteNonQuery(t, cmd);

                UpdateBackLogForHO(cpyDS,
                               ds, strBackLogId, "BackLog", entry, t, entryDT, strUserID, factTableName, strLogDesc);
                // Switches back to db_name whether or not a switch was made; if none was, this is
                // a no-op.
                connection.ChangeDatabase(db_name);

            }
        }

        private void PerformLogData(DataTable oldtbl, DataTable newtbl, DataTable modifiedTbl)
        {
            // Every table passed in must define a primary key, or indexing PrimaryKey[0] throws.
            string tbl_prim_key = oldtbl.PrimaryKey[0].ColumnName.ToString().ToLower();
            foreach (DataRow oldrow in oldtbl.Rows)
            {
                if (oldrow.RowState == DataRowState.Deleted)
                {
                }
                else
                {
                    string oldID = "";
                    string newID = MUtility.GenerateId(oldtbl.TableName);
                    DataRow newRow = modifiedTbl.NewRow();
                    // Rows without an Original version (newly Added rows) are skipped, so only
                    // Unchanged and Modified rows are copied into the snapshot table.
                    if (!oldrow.HasVersion(DataRowVersion.Original))
                    {
                        continue;
                    }
                    foreach (DataColumn dc in oldtbl.Columns)
                    {
                        if (dc.ToString().ToLower() == "oldid")
                        {
                            // A source column named oldid would clash with the extra column added
                            // to the snapshot table.
                            throw new Exception("Please don't give oldId field Name");
                        }
                        // Copies each column's original value. The key column is then replaced by
                        // a new generated id, and its old value is kept in oldID. Example: ItemId
                        // "I1" becomes the new id, with oldID "I1".
                        newRow[dc.ToString()] = oldrow[dc, DataRowVersion.Original];

                        if (dc.ToString().ToLower() == tbl_prim_key)
                        {
                            oldID = oldrow[dc].ToString();
                            newRow[dc.ToString()] = newID;
                        }
                        newRow["oldID"] = oldID;
                    }

                    // Snapshot rows of live records get R = 1.
                    newRow["R"] = 1;
                    modifiedTbl.Rows.Add(newRow);

                    // Rows.Find needs a primary key on newtbl. The live row, unless deleted, gets
                    // BID = newID so it points at its snapshot.
                    DataRow newdt = newtbl.Rows.Find(oldID);
                    if ((newdt != null) && (!(newdt.RowState == DataRowState.Deleted)))
                    {
                        newdt["BID"] = newID;
                    }

                }


            }

            // Deleted rows are copied from a GetChanges copy whose RejectChanges brings their
            // values back. Each gets a new key and R = 4, and its oldID is not set.
            DataTable deletedtbl = oldtbl.GetChanges(DataRowState.Deleted);
            if (deletedtbl != null)
            {
                deletedtbl.RejectChanges();
                foreach (DataRow drDeleted in deletedtbl.Rows)
                {
                    DataRow newRow = modifiedTbl.NewRow();
                    string newID = MUtility.GenerateId(deletedtbl.TableName);
                    foreach (DataColumn dc in deletedtbl.Columns)
                    {
                        if (dc.ColumnName.ToString().ToLower() == deletedtbl.PrimaryKey[0].ColumnName.ToString().ToLower())
                        {
                            newRow[dc.ColumnName] = newID;

                        }
                        else
                        {
                            newRow[dc.ColumnName] = drDeleted[dc.ColumnName];
                        }
                    }
                    newRow["R"] = 4;
                    modifiedTbl.Rows.Add(newRow);
                }

            }

        }


        #endregion

       #region UpdatdeDataForHO
        public void UpdateDataForHO(DataSet dataForHoDS, EntryEnum entry, IDbTransaction t, string factTableName, string factTableNameId)
        {
            LocDB objLocDB= new LocDB(_loginModel);
            // Runs only for VPN updates from a location that LocDB does not report as head office
            // for the active PHID; otherwise nothing is written.
            if (Settings.companyInfo.IsVPNUpdate && !objLocDB.isHeadOffice(Settings.companyInfo.ActivePHID))
            {
                #region VPN update
                string strUpdateFlag = "1";
                // IsNewData is "1" for inserts and "0" for every other entry type.
                if (entry != EntryEnum.Insert)
                {
                    strUpdateFlag = "0";
                }
                ControlDB contr = new ControlDB(_loginModel);

                // The row id and the sequence number are requested before the DataSet is checked
                // for rows.
                string uniqueId = MUtility.GenerateId("DataForHO");
                string seqNo = contr.newSequenceID("DataForHO");

                if (dataForHoDS != null && dataForHoDS.Tables.Count > 0 && dataForHoDS.Tables[factTableName].Rows.Count > 0)
                {

                    // The fact table's first row supplies TNo, Edt, the id value, LocID and PhID.
                    // The fact table must exist in the DataSet.
                    DataRow dr = dataForHoDS.Tables[factTableName].Rows[0];
                    string tno = dr["TNo"].ToString();

                    #region Datetime Args
                    //Datetime Convertion
                    string strFactEdt = MUtility.CleanDate(dr["Edt"].ToString()) + " " + DateTime.Parse(dr["Edt"].ToString()).ToShortTimeString();
                    string strFactTableIdVal = dr[factTableNameId].ToString();
                    string strLocID = dr["LocID"].ToString();
                    string strPhID = dr["PhID"].ToString();
                    //Current date
                    string strEDt = MUtility.CleanDate(DateTime.Now.ToString()) + " " + DateTime.Parse(DateTime.Now.ToString()).ToShortTimeString();
                    #endregion

                    //Save OFForiginalDS into the Database(DataForH0)
                    string sql;
                    MemoryStream memoryStream = new MemoryStream();

                    // The whole DataSet is serialized as XML with its schema, and those bytes go
                    // into ByteData.
                    dataForHoDS.WriteXml(memoryStream, System.Data.XmlWriteMode.WriteSchema);
                    #region SQL code Sample
                    //Init
                    byte[] bytes = memoryStream.ToArray(); // Array to save the image data into the database
                    sql = "Insert into DataForHO (DataForHoId,FactTableId,EDT,LocId,PhId,FactTable,FactCode,IsNewData,TNo,FactEdt,ByteData,SeqNo) values (@DataForHoId, @strFactTableIdVal, @strEDt,  @strLocID, @strPhID, @factTableName, @strFactCode, @strIsNewData, @strTno, @strFactEdt, @bytes, @strSeqNo)";

                    System.Data.Common.DbCommand cmd = getSqlStringCommand(sql);
                    addInParameter(cmd, "@DataForHoId", System.Data.DbType.String, uniqueId);
                    addInParameter(cmd, "@strFactTableIdVal", System.Data.DbType.String, strFactTableIdVal);
                    // Both date values are formatted strings passed as DateTime parameters, so the
                    // provider converts them.
                    addInParameter(cmd, "@strEDt", System.Data.DbType.DateTime, strEDt);
                    addInParameter(cmd, "@strLocID", System.Data.DbType.String, strLocID);
                    addInParameter(cmd, "@strPhID", System.Data.DbType.String, strPhID);
                    addInParameter(cmd, "@factTableName", System.Data.DbType.String, factTableName);
                    addInParameter(cmd, "@strFactCode", System.Data.DbType.String, "NA");
                    addInParameter(cmd, "@strIsNewData", System.Data.DbType.String, strUpdateFlag);
                    addInParameter(cmd, "@strTno", System.Data.DbType.String, tno);
                    addInParameter(cmd, "@strFactEdt", System.Data.DbType.DateTime, strFactEdt);
                    addInParameter(cmd, "@bytes", System.Data.DbType.Binary, bytes);
                    addInParameter(cmd, "@strSeqNo", System.Data.DbType.String, seqNo);

                    //Commit
                    ExecuteNonQuery(t, cmd);
                    #endregion

                }
                #endregion
            }

        }
        #endregion


        private void UpdateBackLogForHO(DataSet oldDS, DataSet newDS,
string logTblId, string logTblName, EntryEnum entry, IDbTransaction t, string strEdt,
string strUserID, string factTableName, string logDesc)
        {
            ConfigMastDB configDB = new ConfigMastDB(_loginModel);
            // Reads the numeric config value for "#CM644" for this user. Work continues only when
            // IsVPNUpdate is on or that value is exactly 1.
            double showDataFlow = configDB.getConfigNByID("#CM644", strUserID);
            if (!Settings.companyInfo.IsVPNUpdate && showDataFlow != 1)
            {
                return;
            }
            // Builds a one-row DataSet named after the log table. Its first column is logTblName +
            // "id", followed by the backlog fields in a fixed order.
            DataSet logHODS = new DataSet();
            logHODS.Tables.Add(logTblName);
            logHODS.Tables[0].Columns.Add(logTblName + "id", System.Type.GetType("System.String"));
            logHODS.Tables[0].Columns.Add("factid", System.Type.GetType("System.String"));

            logHODS.Tables[0].Columns.Add("EDt", System.Type.GetType("System.DateTime"));
            logHODS.Tables[0].Columns.Add("Mid", System.Type.GetType("System.String"));
            logHODS.Tables[0].Columns.Add("xmlds", System.Type.GetType("System.String"));
            logHODS.Tables[0].Columns.Add("LocId", System.Type.GetType("System.String"));
            logHODS.Tables[0].Columns.Add("PhID", System.Type.GetType("System.String"));
            logHODS.Tables[0].Columns.Add("FactTblName", System.Type.GetType("System.String"));
            logHODS.Tables[0].Columns.Add("TNo", System.Type.GetType("System.String"));
            logHODS.Tables[0].Columns.Add("uid", System.Type.GetType("System.String"));
            logHODS.Tables[0].Columns.Add("LogDesc", System.Type.GetType("System.String"));

            string factTableIdFieldName = factTableName + "id";

          
            // The fact table's first row must have factTableName + "id", TNo, mid, LocId and PhId
            // columns.
            DataRow nwdr = newDS.Tables[factTableName].Rows[0];
            string factFldVal = nwdr[factTableIdFieldName].ToString();

            string tno = nwdr["TNo"].ToString();
            string mid = nwdr["mid"].ToString();
            string locId = nwdr["LocId"].ToString();
            string phId = nwdr["PhId"].ToString();


            string strTempFile = Path.GetTempFileName();
            oldDS.WriteXml(strTempFile, System.Data.XmlWriteMode.WriteSchema);
            string strXmldsBackLog = MUtility.CleanString(File.OpenText(strTempFile).ReadToEnd());
            // The eleven values follow the eleven columns in order. strEdt is a string parsed into
            // the DateTime column, and strUserID fills uid.
            logHODS.Tables[0].Rows.Add(new object[] { logTblId, factFldVal, strEdt, mid,strXmldsBackLog,
        locId, phId, factTableName, tno,strUserID,logDesc});

            //Post the back log data to the DataPForH0 Table
            UpdateDataPForHO(logHODS, entry, t, logTblName, logTblName + "Id");

        }


        public void UpdatePhotoSignForHO(DataSet oldDS, DataSet newDS, string logTblId, string logTblName, EntryEnum entry, IDbTransaction t, string strEdt, string strUserID, string factTableName, string logDesc)
        {
            LocDB objLocDB = new LocDB(_loginModel);
            // Continues only for VPN updates from a location that is not head office, the same
            // condition UpdateDataPForHO checks again.
            if (!(Settings.companyInfo.IsVPNUpdate && !objLocDB.isHeadOffice(Settings.companyInfo.ActivePHID)))
            {
                return;
            }

            // Same shape as the backlog version, but with nine columns: no uid and no LogDesc.
            DataSet logHODS = new DataSet();
            logHODS.Tables.Add(logTblName);
            logHODS.Tables[0].Columns.Add(logTblName + "id", System.Type.GetType("System.String"));
            logHODS.Tables[0].Columns.Add("factid", System.Type.GetType("System.String"));

            logHODS.Tables[0].Columns.Add("EDt", System.Type.GetType("System.DateTime"));
            logHODS.Tables[0].Columns.Add("Mid", System.Type.GetType("System.String"));
            logHODS.Tables[0].Columns.Add("xmlds", System.Type.GetType("System.String"));
            logHODS.Tables[0].Columns.Add("LocId", System.Type.GetType("System.String"));
            logHODS.Tables[0].Columns.Add("PhID", System.Type.GetType("System.String"));
            logHODS.Tables[0].Columns.Add("FactTblName", System.Type.GetType("System.String"));
            logHODS.Tables[0].Columns.Add("TNo", System.Type.GetType("System.String"));

            string factTableIdFieldName = factTableName + "id";

            DataRow nwdr = newDS.Tables[factTableName].Rows[0];
            string factFldVal = nwdr[factTableIdFieldName].ToString();
            string tno = nwdr["TNo"].ToString();
            string mid = nwdr["mid"].ToString();
            string locId = nwdr["LocId"].ToString();
            string phId = nwdr["PhId"].ToString();
            string strTempFile = Path.GetTempFileName();
            oldDS.WriteXml(strTempFile, System.Data.XmlWriteMode.WriteSchema);
            string strXmldsBackLog = MUtility.CleanString(File.OpenText(strTempFile).ReadToEnd());
            // The nine values follow the nine columns in order.
            logHODS.Tables[0].Rows.Add(new object[] { logTblId, factFldVal, strEdt, mid,
        strXmldsBackLog,locId, phId, factTableName, tno});

            //Post the data to the DataPForH0 Table
            UpdateDataPForHO(logHODS, entry, t, logTblName, logTblName + "Id");
        }


      #region UpdateDataForH0
        public void UpdateDataPForHO(DataSet dataPForHoDS, EntryEnum entry, IDbTransaction t, string factTableName, string factTableNameId)
        {
            LocDB objLocDB = new LocDB(_loginModel);
            // Same condition and insert as UpdateDataForHO, but it targets DataPForHO with its own
            // id prefix and sequence.
            if (Settings.companyInfo.IsVPNUpdate && !objLocDB.isHeadOffice(Settings.companyInfo.ActivePHID))
            {
                string strUpdateFlag = "1";
                if (entry != EntryEnum.Insert)
                {
                    strUpdateFlag = "0";
                }
                ControlDB contr = new ControlDB(_loginModel);
                string dataForHoID = MUtility.GenerateId("DataPForHO");
                string seqNo = contr.newSequenceID("DataPForHO");

                // Nothing is inserted when the DataSet is null, has no tables, or its fact table
                // has no rows.
                if (dataPForHoDS != null && dataPForHoDS.Tables.Count > 0 && dataPForHoDS.Tables[factTableName].Rows.Count > 0)
                {

                    DataRow dr = dataPForHoDS.Tables[factTableName].Rows[0];
                    string tno = dr["TNo"].ToString();

                    #region Datetime Args
                    //Date time Convertion
                    string strFactEdt = MUtility.CleanDate(dr["Edt"].ToString()) + " " + DateTime.Parse(dr["Edt"].ToString()).ToShortTimeString();
                    string strFactTableIdVal = dr[factTableNameId].ToString();
                    string strLocID = dr["LocID"].ToString();
                    string strPhID = dr["PhID"].ToString();
                    //Current Date
                    string strEDt = MUtility.CleanDate(DateTime.Now.ToString()) + " " + DateTime.Parse(DateTime.Now.ToString()).ToShortTimeString();
                    #endregion

                    string sql;

                    MemoryStream memoryStream = new MemoryStream();
                    // The DataSet, schema included, is stored as XML bytes in ByteData.
                    dataPForHoDS.WriteXml(memoryStream, System.Data.XmlWriteMode.WriteSchema);
                    //Save OFForiginalDS into the Database(DataForH0)
                    //Init
                    byte[] bytes = memoryStream.ToArray(); // Array to save the image data into the database
                    sql = "Insert into DataPForHO (DataPForHoId,FactTableId,EDT,LocId,PhId,FactTable,FactCode,IsNewData,TNo,FactEdt,ByteData,SeqNo) values (@DataPForHoId, @strFactTableIdVal, @strEDt,  @strLocID, @strPhID, @factTableName, @strFactCode, @strIsNewData, @strTno, @strFactEdt, @bytes, @SeqNo)";

                    System.Data.Common.DbCommand cmd = getSqlStringCommand(sql);
                    addInParameter(cmd, "@DataPForHoId", System.Data.DbType.String, dataForHoID);
                    addInParameter(cmd, "@strFactTableIdVal", System.Data.DbType.String, strFactTableIdVal);
                    addInParameter(cmd, "@strEDt", System.Data.DbType.DateTime, strEDt);
                    addInParameter(cmd, "@strLocID", System.Data.DbType.String, strLocID);
                    addInParameter(cmd, "@strPhID", System.Data.DbType.String, strPhID);
                    addInParameter(cmd, "@factTableName", System.Data.DbType.String, factTableName);
                    addInParameter(cmd, "@strFactCode", System.Data.DbType.String, "NA");
                    addInParameter(cmd, "@strIsNewData", System.Data.DbType.String, strUpdateFlag);
                    addInParameter(cmd, "@strTno", System.Data.DbType.String, tno);
                    addInParameter(cmd, "@strFactEdt", System.Data.DbType.DateTime, strFactEdt);
                    addInParameter(cmd, "@bytes", System.Data.DbType.Binary, bytes);
                    addInParameter(cmd, "@SeqNo", System.Data.DbType.String, seqNo);

                    //Commit
                    ExecuteNonQuery(t, cmd);
                }

            }
        }
        #endregion



        #region VPN ToHO - Sending Data to Head Office while the VPN Connection is Reconnected!

        public void sendDataPForHO()
        {
            // Monitor locks are re-entrant for the same thread, so the recursive call below takes
            // the lock again without blocking.
            lock (this)
            {
                LocDB objLocDB = new LocDB(_loginModel);
                if (Settings.companyInfo.IsVPNUpdate && !objLocDB.isHeadOffice(Settings.companyInfo.ActivePHID))
                {
                    try
                    {
                        VPN_HelperDB vpnDb = new VPN_HelperDB(_loginModel);
                        // Calls itself again for as long as getDataPForHOandUpdate returns true,
                        // which repeats the send until that method reports nothing more.
                        if (vpnDb.getDataPForHOandUpdate())
                        {
                            sendDataPForHO();
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }
        }

        #endregion

        #region Post Anyway

        public void postanyway(DataSet ds, EntryEnum entry)
        {
            try
            {
                // An empty connection string is passed on, and any failure is wrapped in
                // DALException together with the DataSet.
                postanyway(ds, entry, string.Empty);
            }
            catch (Exception ex)
            {
                throw new DALException("Updatefailure", ex, ds);
            }
        }


        public void postanyway(DataSet ds, EntryEnum entry, String connectionString)
        {
            // Remote; the DataSet, entry type and connection string are passed to the service.
            ExecuteMethod("postanyway", new object[] { ds, entry, connectionString });
        }


        #endregion

        #region method to post the modified data from EntryMode into HO for Approval.

        public bool postEntryMode(DataSet entryModeDS, string factTableName, EntryEnum entry)
        {
            // Remote; the result is cast to bool.
            return (bool)ExecuteMethod("postEntryMode", new object[] { entryModeDS, factTableName, entry });
        }

        private void fillSendApproveFlag(DataSet ds, EntryEnum entry)
        {
            foreach (DataTable dt in ds.Tables)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // Every row of every table gets R = 10 for an Insert or R = 11 for a Modify;
                    // other entry types leave R unchanged.
                    if (entry == EntryEnum.Insert)
                    {
                        dr["R"] = 10;
                    }
                    if (entry == EntryEnum.Modify)
                    {
                        dr["R"] = 11;
                    }
                }
            }
        }

        #endregion

        #region Propsal Entry

        /// <summary>
        /// This method is used during the case of NewEntry in EntryMode
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="entry"></param>
        /// <param name="t"></param>
        public void ProposedUpdate(DataSet ds, EntryEnum entry, IDbTransaction t)
        {
            DataSet ds1 = new DataSet();
            // ds1 refers to the same DataSet as ds, so turning constraints off applies to the
            // caller's DataSet. trkDs holds the schema only.
            ds1 = ds;
            DataSet trkDs = ds1.Clone();

            ds1.EnforceConstraints = false;

            foreach (DataTable newdt in ds1.Tables)
            {
                // Each table's current rows are copied into trkDs with new ids. The copies are
                // Added rows, so the update inserts them.
                PerformProposedData(newdt, ds.Tables[newdt.TableName], trkDs.Tables[newdt.TableName]);
            }

            fillSendApproveFlag(trkDs, entry);
            // trkDs goes through UpdateDataset(ds, entry, t), so it must carry the
            // "PrepareDSForUpdation" marker.
            UpdateDataset(trkDs, entry, t);
        }

        private void PerformProposedData(DataTable oldtbl, DataTable newtbl, DataTable modifiedTbl)
        {
            // Every table must define a primary key.
            string tbl_prim_key = oldtbl.PrimaryKey[0].ColumnName.ToString().ToLower();
            foreach (DataRow oldrow in oldtbl.Rows)
            {
                string oldID = "";
                string newID = MUtility.GenerateId(oldtbl.TableName);
                DataRow newRow = modifiedTbl.NewRow();
                // Rows without a Current version (deleted rows) are skipped.
                if (!oldrow.HasVersion(DataRowVersion.Current))
                {
                    continue;
                }
                foreach (DataColumn dc in oldtbl.Columns)
                {
                    // Current values are copied. The key column gets a new generated id, and the
                    // old key is stored in BID of the copy.
                    newRow[dc.ToString()] = oldrow[dc, DataRowVersion.Current];
                    if (dc.ToString().ToLower() == tbl_prim_key)
                    {
                        oldID = oldrow[dc].ToString();
                        newRow[dc.ToString()] = newID;
                    }
                }

                newRow["BID"] = oldID;
                modifiedTbl.Rows.Add(newRow);
            }
        }

        #endregion

        #region LockDataset

        private void lockDataset(DataSet sourceDS, string sourceTblName, string sourceTblFieldName, DataSet lockDS, string lockTblName)
        {
            if (sourceDS != null)
            {
                // When sourceDS is null, the method does nothing. Otherwise lockDS must exist, and
                // the source table and field must exist, the field name ending in "id".
                if (lockDS == null)
                {
                    throw new Exception("You cannot pass null value to the lockDS parameter.Please see lockDataset method,pass the new dataset to the lockDS parameter");
                }

                if (!sourceDS.Tables.Contains(sourceTblName))
                {
                    throw new Exception("Invalid '" + sourceTblName + "' Table name.Please see that in lockDataset method,pass the correct sourceTblName value.");
                }

                if (!sourceTblFieldName.ToLower().EndsWith("id"))
                {
                    throw new Exception("Invalid '" + sourceTblFieldName + "' field name.Please see that in lockDataset method,pass the correct sourceTblFieldName value which ends with 'ID'.");
                }

                if (!sourceDS.Tables[sourceTblName].Columns.Contains(sourceTblFieldName))
                {
                    throw new Exception("Invalid '" + sourceTblFieldName + "' field name in '" + sourceTblName + "' Table.Please see that in lockDataset method,pass the correct sourceTblFieldName value.");
                }


                DataTable lockTable;
                // The query reads the lock table only to learn its columns and primary key.
                // ExecuteDatatable runs it as Text on a connection opened and disposed here.
                string lockTableSql = "SELECT * FROM " + lockTblName + " WHERE R = 0 AND T = 0";

                using (IDbConnection c = this.GetConnection())
                {
                    lockTable = ExecuteDatatable(c, CommandType.TableDirect, lockTableSql);
                }

                string primaryKey = string.Empty;
                if (lockTable != null && lockTable.PrimaryKey.Length > 0)
                {
                    primaryKey = lockTable.PrimaryKey[0].ColumnName;
                }
                // Uses lockTblName + "ID" when the loaded table reports no primary key.
                if (primaryKey == string.Empty)
                {
                    primaryKey = lockTblName + "ID";
                }

                if (primaryKey != string.Empty && lockTable.Columns.Contains(primaryKey))
                {
                    // The new table has only the key column, typed like the lock table's key, and
                    // is set as its primary key.
                    DataTable table = new DataTable(lockTblName);
                    table.Columns.Add(primaryKey, lockTable.Columns[primaryKey].DataType);

                    DataColumn[] dc = new DataColumn[1];
                    if (table.Columns.Contains(primaryKey))
                    {
                        dc[0] = table.Columns[primaryKey];
                    }
                    table.PrimaryKey = dc;

                    foreach (DataRow sourceTblDR in sourceDS.Tables[sourceTblName].Rows)
                    {
                        // Each source row with a non-null, non-DBNull value becomes a key row.
                        if (sourceTblDR[sourceTblFieldName] != null && sourceTblDR[sourceTblFieldName] != DBNull.Value && sourceTblDR[sourceTblFieldName] != (object)string.Empty)
                        {
                            DataRow dr = table.NewRow();
                            dr[primaryKey] = sourceTblDR[sourceTblFieldName];
                            table.Rows.Add(dr);
                            // AcceptChanges followed by SetModified leaves each row Modified
                            // rather than Added, so an adapter update would send an UPDATE for it,
                            // not an INSERT.
                            dr.AcceptChanges();
                            dr.SetModified();
                        }
                    }
                    // If lockDS already has a table with this name, Add throws a
                    // DuplicateNameException.
                    lockDS.Tables.Add(table);
                }
            }
        }

        #endregion

        #region  MergeMasterData

        public bool MergeMasterData(DataSet mergeMasterDS)
        {
            bool returnValue = false;

            try
            {
                foreach (DataTable table in mergeMasterDS.Tables)
                {
                    // For each table, the MERGE statement and an empty-result SELECT are stored as
                    // table extended properties and replaced if already present. They travel with
                    // the DataSet to mergeToLocalDB.
                    string sql = getMargeStatementUsingTableMaster(table);
                    if (table.ExtendedProperties.Contains("MergeStatment"))
                    {
                        table.ExtendedProperties.Remove("MergeStatment");
                    }
                    table.ExtendedProperties.Add("MergeStatment", sql);

                    string cols = string.Empty;
                    foreach (DataColumn cl in table.Columns)
                    {
                        cols = cols + cl.ColumnName.ToString() + ",";
                    }
                    cols = cols.Remove(cols.Length - 1, 1);

                    // "where 1=2" returns the columns but never any rows.
                    string tSelect = "select " + cols + " from " + table.TableName.ToString() + " where 1=2";

                    if (table.ExtendedProperties.Contains("selectStat"))
                    {
                        table.ExtendedProperties.Remove("selectStat");
                    }
                    table.ExtendedProperties.Add("selectStat", tSelect);
                }

                // The return value is true only when the remote merge reports success. Any
                // exception is wrapped in DALException with the DataSet.
                if (mergeToLocalDB(mergeMasterDS))
                {
                    returnValue = true;
                }

            }
            catch (Exception ex)
            {
                throw new DALException("Merge Master data Failed !", ex, mergeMasterDS);
            }
            return returnValue;
        }

        private string getMargeStatementUsingTableMaster(DataTable table)
        {
            StringBuilder sb = new StringBuilder();

            // The key is assumed to be TableName + "ID".
            string primaryKeyName = table.TableName + "ID";

            // Produces a SQL Server MERGE that takes one row of @Column parameters. Example for
            // Item(ItemID, Name): MERGE Item as target USING (VALUES (@ItemID,@Name)) as source
            // (ItemID,Name) ON target.ItemID = source.ItemID WHEN MATCHED THEN UPDATE SET
            // target.ItemID= source.ItemID, target.Name= source.Name WHEN NOT MATCHED THEN
            // INSERT(ItemID,Name) VALUES ( source.ItemID, source.Name);
            sb.Append("MERGE ");
            sb.Append(table.TableName + " ");
            sb.Append(" as target USING (VALUES (");

            foreach (DataColumn d in table.Columns)
            {
                sb.Append("@" + d.ColumnName + ",");
            }

            // Each Remove after a loop deletes the trailing comma that the loop appended.
            sb.Remove(sb.Length - 1, 1);
            sb.Append(")) as source (");

            foreach (DataColumn d in table.Columns)
            {
                sb.Append(d.ColumnName + ",");
            }

            sb.Remove(sb.Length - 1, 1);
            sb.Append(") ON target." + primaryKeyName + " = source." + primaryKeyName + "   WHEN MATCHED THEN UPDATE SET ");

            foreach (DataColumn d in table.Columns)
            {
                sb.Append(" target." + d.ColumnName + "= source." + d.ColumnName + ",");
            }

            sb.Remove(sb.Length - 1, 1);
            sb.Append(" WHEN NOT MATCHED THEN INSERT(");

            foreach (DataColumn d in table.Columns)
            {
                sb.Append(d.ColumnName + ",");
            }

            sb.Remove(sb.Length - 1, 1);
            sb.Append(") VALUES (");

            foreach (DataColumn d in table.Columns)
            {
                sb.Append(" source." + d.ColumnName + ",");
            }

            sb.Remove(sb.Length - 1, 1);
            sb.Append(");");

            return sb.ToString();

        }

        internal bool mergeToLocalDB(DataSet serverDS)
        {
            // Remote; the result is cast to bool.
            return (bool)ExecuteMethod("mergeToLocalDB", new object[] { serverDS });
        }
        #endregion

        #region Command Factory Methods

        private IDbCommand CreateCommand(IDbConnection connection, string spName, params string[] sourceColumns)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            // The connection is only null-checked. The command comes from db with the given source
            // columns and carries no connection.
            return db.GetStoredProcCommandWithSourceColumns(spName, sourceColumns);
        }

        public void addInParameter(DbCommand command, string name, DbType dbType)
        {
            // The wrapper methods below pass straight through to the matching Enterprise Library
            // Database calls on db.
            db.AddInParameter(command, name, dbType);
        }

        public void addInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            db.AddInParameter(command, name, dbType, value);
        }

        public void addInParameter(DbCommand command, string name, DbType dbType, string sourceColumn, DataRowVersion sourceVersion)
        {
            db.AddInParameter(command, name, dbType, sourceColumn, sourceVersion);
        }

        public void addOutParameter(DbCommand command, string name, DbType dbType, int size)
        {
            //For Oracle
            if (dbType == DbType.Decimal)
            {
                // Example: an output parameter requested as DbType.Decimal with size 18 is
                // registered as DbType.Double with size 18.
                dbType = DbType.Double;
            }
            db.AddOutParameter(command, name, dbType, size);
        }

        public void addParameter(DbCommand command, string name, DbType dbType, ParameterDirection direction, string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            db.AddParameter(command, name, dbType, direction, sourceColumn, sourceVersion, value);
        }

        public void addParameter(DbCommand command, string name, DbType dbType, int size, ParameterDirection direction, bool nullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            db.AddParameter(command, name, dbType, size, direction, nullable, precision, scale, sourceColumn, sourceVersion, value);
        }

        public void setParameterValue(DbCommand command, string parameterName, object value)
        {
            db.SetParameterValue(command, parameterName, value);
        }

        public DbCommand getSqlStringCommand(string query)
        {
            DbCommand dbCmd = db.GetSqlStringCommand(query);
            // Every text command built here starts with a 100000-second timeout. Some callers
            // raise it to 5000000 afterwards.
            dbCmd.CommandTimeout = 100000;
            return dbCmd;
        }

        public object getParameterValue(DbCommand command, string name)
        {
            return db.GetParameterValue(command, name);
        }

        public DbCommand getStoredProcCommand(string storedProcedureName)
        {

            DbCommand dbCmd = db.GetStoredProcCommand(storedProcedureName);
            // Same 100000-second timeout for stored-procedure commands.
            dbCmd.CommandTimeout = 100000;
            return dbCmd;

        }

        public DbCommand getStoredProcCommand(string storedProcedureName, params object[] parameterValues)
        {
            // Enterprise Library discovers the procedure's parameters and assigns parameterValues
            // to them in order, so their count and order must match the procedure.
            DbCommand dbCmd = db.GetStoredProcCommand(storedProcedureName, parameterValues);
            dbCmd.CommandTimeout = 100000;
            return dbCmd;
        }

        public DbCommand getStoredProcCommandWithSourceColumns(string storedProcedureName, params string[] sourceColumns)
        {
            // No timeout is set here, so the command keeps its default.
            return db.GetStoredProcCommandWithSourceColumns(storedProcedureName, sourceColumns);
        }

        #endregion

        #region Connection Factory Methods

        private Microsoft.Practices.EnterpriseLibrary.Data.Database CreateDataBase()
        {
            try
            {
                // Creates the default database from configuration.
                return Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase();
            }
            catch (Exception ex)
            {
                // Rethrows keeping the message, with the caught exception's own InnerException
                // attached, not the caught exception itself.
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        private Microsoft.Practices.EnterpriseLibrary.Data.Database CreateDataBase(string keyValue)
        {
            try
            {
                // keyValue must name an entry in the connection strings configuration.
                return Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(keyValue);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        private Microsoft.Practices.EnterpriseLibrary.Data.Database CreateDataBase(string provider, string connectionString)
        {
            try
            {
                // The connection string is first written to the exe config under a per-user key,
                // so the factory can create the database by name.
                string name = AddConnectionKey(connectionString, provider, _loginModel);
                return Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(name);
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex.InnerException);
            }
        }

        public IDbConnection CreateConnection()
        {
            try
            {
                IDbConnection c = db.CreateConnection();
                // cloudConKey is static, so once any instance has cached a cloud string, every
                // connection created here uses it, whichever key built db.
                if (!string.IsNullOrEmpty(cloudConKey))
                {
                    c.ConnectionString = cloudConKey;
                }
                return c;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }

        public IDbDataAdapter GetDataAdapter()
        {
            // Returns an adapter of db's provider type.
            return db.GetDataAdapter();
        }

        public IDbConnection GetConnection()
        {
            // Returns an open connection that the caller must dispose.
            return GetConnection(0);
        }

        private IDbConnection GetConnection(int retry)
        {
            IDbConnection iDConn = null;
            try
            {
                iDConn = CreateConnection();
                // The connection is opened before it is returned, so callers can use it
                // immediately.
                iDConn.Open();
                return iDConn;
            }
            catch (Exception)
            {
                // Retrying only happens on cloud hosts. The count runs 0→1→2→3, so there are four
                // attempts before the last exception is rethrown.
                if (Settings.companyInfo.isCloudHost)
                {
                    if (retry < 3)
                    {
                        retry++;
                        // The new instance is not used afterwards. Only its constructor's effect
                        // on the static cloud state carries over, and that constructor reuses
                        // cloudConKey when it is non-empty.
                        DataBaseAPI dataB = new DataBaseAPI(_loginModel);
                        return GetConnection(retry);

                    }
                }
                throw;

            }
            return iDConn;
        }

        public string getDataBaseName()
        {
            string dbName;

            // Opens a connection just to read its database name, then disposes it.
            using (DbConnection conn = (DbConnection)GetConnection())
            {
                dbName = conn.Database;
            }
            return dbName;

        }

        public string getDataSourceName()
        {
            string dsName = "";

            string cloudAppID, cloudPridalinCustID;
            // For cloud sources, the name is rebuilt as Cloud\appId\custId from the parsed ids
            // instead of opening a connection. The first call for a "database.windows" source also
            // sets isAppCustIdSet.
            if (isCloudClient(out cloudAppID, out cloudPridalinCustID,_loginModel))
            {
                dsName = @"Cloud\" + cloudAppID + @"\" + cloudPridalinCustID;
            }
            else
            {
                using (DbConnection conn = (DbConnection)GetConnection())
                {
                    dsName = conn.DataSource;
                }
            }

            return dsName;

        }


        public DateTime GetEntrydt()
        {


           // Remote; the result is cast to DateTime.
           return (DateTime)ExecuteMethod("GetEntrydt",new object[]{});
           }

        public DateTime GetEntrydt(IDbConnection myconnection)
        {
            // Falls back to the current UTC time when the procedure returns null.
            DateTime edate = DateTime.Now.ToUniversalTime();


            object entry = ExecuteScalar(myconnection, System.Data.CommandType.StoredProcedure, "GetEntryDT");

            if (entry != null && entry != (object)string.Empty)
            {
                // The procedure's value is parsed from text and then treated as UTC by the
                // conversion below.
                edate = DateTime.Parse(entry.ToString());
            }

            // The result is in the time zone that DataBaseLocal.getIndiaTimeZone returns.
            edate = TimeZoneInfo.ConvertTimeFromUtc(edate, DataBaseLocal.getIndiaTimeZone());
            return edate;
        }

        public string modifyTimeout(string connectionString, string newTimeout)
        {
            string conStr = string.Empty;


            // Replaces the first part starting with "timeout" (any case) by "timeout=<new>;".
            // Example: "Data Source=s;Timeout=30;Initial Catalog=d" becomes "Data
            // Source=s;timeout=1200;;Initial Catalog=d". A "Connect Timeout" part does not match,
            // and without a match the string comes back unchanged.
            string[] newString = connectionString.Split(';');
            for (int i = 0; i < newString.Length; i++)
            {
                if (newString.GetValue(i).ToString().ToLower().StartsWith("timeout"))
                {
                    newString.SetValue("timeout=" + newTimeout + ";", i);
                    break;
                }
            }

            return string.Join(";", newString);
        }


        public static bool setActiveConnection(string connectionKey, LoginModel loginModel)
        {

            string cloudAppID = "";

            bool isCloudClient = false;

            // The key must exist in the config; otherwise a plain exception names it.
            if (ConfigurationManager.ConnectionStrings[connectionKey] == null)
            {
                throw new Exception(connectionKey + " Not found in app.config file");
            }

            Microsoft.Practices.EnterpriseLibrary.Data.Database dbCloudChecker = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(connectionKey);
            DbConnection conCloudChecker = (DbConnection)dbCloudChecker.CreateConnection();
            // The check ignores case. For a cloud source, the whole data source text is recorded
            // as the app id.
            if (conCloudChecker.DataSource.ToUpper().StartsWith("CLOUD"))
            {
                isCloudClient = true;
                cloudAppID = conCloudChecker.DataSource;
            }

            // Building this instance can fetch and cache the cloud connection string, which
            // CreateConnection below then uses.
            DataBaseAPI dbAPI = new DataBaseAPI(connectionKey, loginModel);

            string strClientCon;
            string strServer;

            string dbName;

            using (DbConnection con = (DbConnection)dbAPI.CreateConnection())
            {
                strClientCon = con.ConnectionString;
                strServer = con.DataSource;
                dbName = con.Database;

                if (!isCloudClient)
                {
                    cloudAppID = strServer;
                }
                // The connection is opened once with a 1200 timeout only to check the
                // configuration, then closed and disposed in finally.
                string tempString = dbAPI.modifyTimeout(strClientCon, "1200");

                try
                {
                    con.ConnectionString = tempString;
                    con.Open();
                }
                catch (Exception e)
                {
                    throw new Exception("Please check  applicaion config file [exe.config] " + e.Message);
                }
                finally
                {
                    con.Close();
                    con.Dispose();
                }
            }


            // Records the key, the connection string as it was before the timeout change, the app
            // id (or server name) and the database name. The method returns true or throws.
            DBConnectionInfo.setDBConnectionInfoInstance(connectionKey, strClientCon, cloudAppID, dbName);
            return true;
        }

        public static string AddConnectionKey(string connectionString, string strProviderName, LoginModel loginModel)
        {
            // Builds a per-user key name. For example, UserId "#U12" becomes "TempSU12".
            string keyName = "Temp" + loginModel.UserId.Replace('#', 'S');

            return AddConnectionKey(keyName, connectionString, strProviderName);
        }

        public static string AddConnectionKey(string keyName, string connectionString, string strProviderName)
        {
            ConnectionStringsSection connectionStrings = null;

            // Add a new connection string to application configuration file
            string psExecutablePath = System.Reflection.Assembly.GetEntryAssembly().Location;
            // Opens the entry assembly's exe config on disk. A missing entry assembly makes
            // GetEntryAssembly return null.
            Configuration config = ConfigurationManager.OpenExeConfiguration(psExecutablePath);
            connectionStrings = config.GetSection("connectionStrings") as ConnectionStringsSection;



            if (string.IsNullOrEmpty(strProviderName))
            {
                strProviderName = "System.Data.SqlClient";
            }


            // Adds the entry when it is missing, otherwise overwrites its string and provider. In
            // both cases the file is saved.
            if (connectionStrings.ConnectionStrings[keyName] == null)
            {

                //Insert
                ConnectionStringSettings st = new ConnectionStringSettings(keyName,
                    connectionString, strProviderName);

                connectionStrings.ConnectionStrings.Add(st);

                //Save and Exit
                connectionStrings.SectionInformation.ForceSave = true;
            }
            else
            {
                //update
                connectionStrings.ConnectionStrings[keyName].ConnectionString = connectionString;
                connectionStrings.ConnectionStrings[keyName].ProviderName = strProviderName;
                connectionStrings.ConnectionStrings[keyName].Name = keyName;
            }
            config.Save();
            // The refresh makes ConfigurationManager read the saved section again, so
            // DatabaseFactory finds the key right away in this process.
            ConfigurationManager.RefreshSection("connectionStrings");


            return keyName;
        }

        public static string getDefaultProviderName()
        {
            return "System.Data.SqlClient";
        }

        public static string getProviderName(DatabaseTypeEnum providerEnum)
        {
            string providerName = string.Empty;

            // Any value other than InSQLServer maps to the Oracle client provider.
            if (providerEnum == DatabaseTypeEnum.InSQLServer) //SQL SERVER
            {
                providerName = "System.Data.SqlClient";
            }
            else //ORACLE
            {
                providerName = "System.Data.OracleClient";
            }

            return providerName;
        }
        #endregion


        #region Post Anyway

        #region EntryDt and TNo are empty
        private void fillEdtTNo(DataSet ds, EntryEnum entry, DateTime eDt, string strTNo)
        {
            // Forwards with no connection, so the TNo lookups below use their connectionless
            // forms.
            fillEdtTNo(ds, entry, eDt, strTNo, null);
        }

        private void fillEdtTNo(DataSet ds, EntryEnum entry, DateTime eDt, string strTNo, IDbConnection connection)
        {
            // For an Insert with a TNo, a value that sorts before CompanyDB's send TNo is replaced
            // by a new one from TranDB. The comparison is on strings. Example: "000120" against
            // "000150" is replaced, but "99" against "100" is not, because "99" sorts after.
            if (strTNo != string.Empty && entry == EntryEnum.Insert)
            {
                CompanyDB companyDB = new CompanyDB(_loginModel);
                string sendTno = connection == null ? companyDB.getSendTno() : companyDB.getSendTno(connection);

                if (strTNo.CompareTo(sendTno) < 0)
                {
                    strTNo = connection == null ? TranDB.getTranNo(_loginModel) : TranDB.getTranNoByCon(connection, _loginModel);
                }
            }

            foreach (DataTable dt in ds.Tables)
            {
                // HISTMAST, HISTDET and DIGITRAN are left untouched.
                if (dt.TableName.ToUpper() == "HISTMAST" || dt.TableName.ToUpper() == "HISTDET" || dt.TableName.ToUpper() == "DIGITRAN")
                {
                    continue;
                }
                foreach (DataRow dr in dt.Rows)
                {
                    // Every other non-deleted row gets the active PHID, eDt and the TNo, so those
                    // tables must have phid, EDT and TNO columns.
                    if (dr.RowState == DataRowState.Deleted)
                    { }
                    else
                    {
                        dr["phid"] = Settings.companyInfo.ActivePHID;
                        dr["EDT"] = eDt;
                        dr["TNO"] = strTNo;
                    }
                }
            }
        }
        #endregion

        #region DataSet is empty
        private void fillRstateForDeleted(DataSet ds)
        {
            DataSet changedDataDs = new DataSet();
            // Only the deleted rows are collected; with none, nothing changes.
            changedDataDs = ds.GetChanges(DataRowState.Deleted);

            DataSet modifiedDeletedDs = null;
            if (changedDataDs != null)
            {
                modifiedDeletedDs = changedDataDs.Clone();
                foreach (DataTable dtDeletedRow in changedDataDs.Tables)
                {
                    foreach (DataRow drDeleted in dtDeletedRow.Rows)
                    {
                        DataRow newRow = modifiedDeletedDs.Tables[dtDeletedRow.TableName].NewRow();
                        foreach (DataColumn dc in dtDeletedRow.Columns)
                        {
                            // Each deleted row is rebuilt as a new row from its original values
                            // with R = 5. Example: a deleted line row comes back with the same
                            // values and R 5, and rivertUpdateDs later removes exactly those rows.
                            if (dc.ColumnName.ToLower() != "r")
                            {
                                newRow[dc.ColumnName] = drDeleted[dc.ColumnName, DataRowVersion.Original];
                            }
                            else if (dc.ColumnName.ToLower() == "r")
                            {
                                newRow[dc.ColumnName] = 5;
                            }
                        }
                        modifiedDeletedDs.Tables[dtDeletedRow.TableName].Rows.Add(newRow);
                    }
                }
                // The rebuilt rows are merged back into ds with preserveChanges false.
                ds.Merge(modifiedDeletedDs, false);
            }
        }
        #endregion

        #region 
        private void prepareDsForUpdation(DataSet entryds, EntryEnum entry, DateTime eDt, string strTNo, bool postEDT)
        {
            // Forwards with no connection, so the helpers below open their own.
            prepareDsForUpdation(entryds, entry, eDt, strTNo, postEDT, null);
        }

        private void prepareDsForUpdation(DataSet entryds, EntryEnum entry, DateTime eDt, string strTNo, bool postEDT, IDbConnection myconnection)
        {
            // "UpdateFlagAsItIs" DataSets only get EDT/TNO/phid stamped. No marker is added here;
            // SetUpdateFlagAsItIs adds it.
            if (entryds.ExtendedProperties.Contains("UpdateFlagAsItIs"))
            {
                fillEdtTNo(entryds, entry, eDt, strTNo, myconnection);
            }
            else
            {
                // When appSettings "DesignerOrUser" is "designer" (any case), TestDataSet.ShowGrid
                // runs first, and the update is refused if it clears canPost.
                if (System.Configuration.ConfigurationManager.AppSettings["DesignerOrUser"] != null && System.Configuration.ConfigurationManager.AppSettings["DesignerOrUser"].ToLower() == "designer")
                {
                    TestDataSet.canPost = true;
                    TestDataSet.errorColMsg = string.Empty;
                    TestDataSet.ShowGrid(entryds);
                    if (!TestDataSet.canPost)
                    {
                        throw new Exception("Cannot post empty string to " + TestDataSet.errorColMsg + " fields.");
                    }
                }
                // Reads the company's last log date, either on a connection opened and disposed
                // here or on the caller's connection.
                string sqlSelect = "SELECT Company.lastlogDt FROM Company WHERE R = 0 AND T = 0";

                DataSet dtCompany = null;

                if (myconnection == null)
                {
                    using (IDbConnection c = this.GetConnection())
                    {
                        dtCompany = this.ExecuteDataset(c, CommandType.Text, sqlSelect);

                    }
                }
                else
                {
                    dtCompany = this.ExecuteDataset(myconnection, CommandType.Text, sqlSelect);
                }

                // The marker is added even when there turn out to be no changes.
                if (!entryds.ExtendedProperties.Contains("PrepareDSForUpdation"))
                {
                    entryds.ExtendedProperties.Add("PrepareDSForUpdation", true);
                }

                DataSet changedDataDs = null;

                // An Insert works on the DataSet itself. Other entries work on a GetChanges copy,
                // which is merged back further down.
                if (entry == EntryEnum.Insert)
                {
                    changedDataDs = entryds;
                }
                else
                {
                    changedDataDs = entryds.GetChanges();
                }

                if (changedDataDs != null)
                {

                    // Server time comes from the remote GetEntrydt, or from the local procedure
                    // when a connection was given.
                    object entry1 = myconnection == null ? GetEntrydt() : GetEntrydt(myconnection);
                    if (dtCompany != null)
                    {
                        // There must be at least one Company row with R = 0 and T = 0. A server
                        // date earlier than its LastLogDt stops the update; for example, a server
                        // date one day before LastLogDt throws.
                        object val = dtCompany.Tables[0].Rows[0]["LastLogDt"];
                        if (val != (object)string.Empty && val != DBNull.Value && val != null)
                        {
                            if (DateTime.Parse(entry1.ToString()) < DateTime.Parse(val.ToString()))
                            {
                                throw new Exception("System Date should not be less than " + val.ToString() + "..!Please Check the System Date.");
                            }
                        }
                    }

                    if (strTNo == null)
                    {
                        strTNo = string.Empty;
                    }

                    // Deleted rows are re-added with R = 5 before stamping, so the stamping loop,
                    // which skips deleted rows, reaches them too.
                    fillRstateForDeleted(changedDataDs);

                    // When postEDT is false (prepareDsForUpdationWithoutEDT), EDT, TNO and phid
                    // are left as they are.
                    if (postEDT)
                    {
                        fillEdtTNo(changedDataDs, entry, eDt, strTNo, myconnection);
                    }

                    if (entry != EntryEnum.Insert)
                    {
                        // The stamped copy is merged back only when the first table has a primary
                        // key. Without one, the stamping stays on the copy.
                        if (entryds.Tables[0].PrimaryKey.Length > 0)
                        {
                            entryds.Merge(changedDataDs);
                        }
                    }
                }
            }
        }

        #endregion

        public void ResetPhidtoOriginStateForModified(DataSet ds, string factTableName, EntryEnum entry)
        {
            // Any row still in Deleted state makes this throw, with a message pointing to
            // prepareDsForUpdation.
            if (ds.GetChanges(DataRowState.Deleted) != null)
            {
                throw new Exception("You never Called dataBase.prepareDsForUpdation method before ResetPhidtoOriginState.");
            }

            // Only for a Modify whose fact row's original phid differs from the active PHID. Every
            // row with an original version then gets its original phid back. Example: original
            // "P2" with active "P1" sets each row back to "P2".
            if (entry == EntryEnum.Modify && ds.Tables[factTableName].Rows[0]["phid",
                DataRowVersion.Original].ToString() != Settings.companyInfo.ActivePHID)
            {
                foreach (DataTable dt in ds.Tables)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        if (dr.HasVersion(DataRowVersion.Original))
                        {
                            dr.BeginEdit();
                            dr["phid"] = dr["phid", DataRowVersion.Original];
                            dr.EndEdit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function assigns the given values to the 'EDT' and 'TNO' fields in all passed dataset tables.It also removes the 
        /// deleted rows and adds them as a row having the 'R' field value equalsto 5.
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="entry"></param>
        /// <param name="eDt"></param>
        /// <param name="strTNo"></param>
        public void prepareDsForUpdation(DataSet ds, EntryEnum entry, DateTime eDt, string strTNo)
        {
            // Forwards with no connection, so the preparation opens its own where needed.
            prepareDsForUpdation(ds, entry, eDt, strTNo, null);
        }

        public void prepareDsForUpdation(DataSet ds, EntryEnum entry, DateTime eDt, string strTNo, IDbConnection connection)
        {
            if (ds.ExtendedProperties.Contains("UpdateFlagAsItIs"))
            {
                // The as-is path refuses a LogMast table with more than one row, then only stamps
                // EDT, TNO and phid.
                if (!validateUpdateFlagAsItIsSettings(ds))
                {
                    throw new Exception("LogMast Table has multiple rows !");
                }
                fillEdtTNo(ds, entry, eDt, strTNo, connection);
            }
            else
                prepareDsForUpdation(ds, entry, eDt, strTNo, true, connection);
        }
        /// <summary>
        /// This function retrives the current date from the server machine through sql server and assigns that value to the 
        /// 'EDT' field in all passed dataset tables.It also removes the deleted rows and adds them as a row having the 'R' field value equals
        ///   to 5.
        /// It also will update 'TNO' field in all passed dataset tables.Here TNO will be generated by the system and that
        ///   should be stored in a field called the 'TNO' in FACTTABLE.
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="factTableName"></param>
        /// <param name="entry"></param>
        public void prepareDsForUpdation(DataSet ds, string factTableName, EntryEnum entry)
        {

            // Forwards with no connection, so the server time is read from the remote GetEntrydt.
            prepareDsForUpdation(ds, factTableName, entry, null);

        }

        /// <summary>
        /// This function retrives the current date from the server machine through sql server and assigns that value to the 
        /// 'EDT' field in all passed dataset tables.It also removes the deleted rows and adds them as a row having the 'R' field value equals
        ///   to 5.
        /// It also will update 'TNO' field in all passed dataset tables.Here TNO will be generated by the system and that
        ///   should be stored in a field called the 'TNO' in FACTTABLE.
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="factTableName"></param>
        /// <param name="entry"></param>
        public void prepareDsForUpdation(DataSet ds, string factTableName, EntryEnum entry, IDbConnection connection)
        {
            if (ds.ExtendedProperties.Contains("UpdateFlagAsItIs"))
            {
                if (!validateUpdateFlagAsItIsSettings(ds))
                {
                    throw new Exception("LogMast Table has multiple rows !");
                }
                // The as-is path reuses the fact row's own EDT, which must be a DateTime, and its
                // TNo.
                fillEdtTNo(ds, entry, (DateTime)ds.Tables[factTableName].Rows[0]["EDT"], ds.Tables[factTableName].Rows[0]["TNo"].ToString(), connection);
            }
            else if (ds != null)
            {
                if (factTableName == null || factTableName == string.Empty)
                {
                    throw new Exception("FactTable name is not defined.");
                }

                if (!ds.Tables.Contains(factTableName))
                {
                    throw new Exception("Invalid FactTable name.");
                }

                if (ds.Tables[factTableName].Rows.Count <= 0)
                {
                    throw new Exception("There is no rows in FactTable (" + factTableName + ").");
                }

                DataRow dr = ds.Tables[factTableName].Rows[0];

                // Non-Modify entries need a non-blank TNO on the fact row.
                if (entry != EntryEnum.Modify)
                {
                    if (dr["TNO"] == DBNull.Value || dr["TNO"] == null || dr["TNO"].ToString().Trim() == string.Empty)
                    {
                        throw new Exception("Transaction No.(TNO) is not filled to FactTable (" + factTableName + ").Please see that fill the TNO to FactTable Before calling the 'PrepareDSForUpdation' Method.");
                    }
                }
                else
                {
                    // A Modify needs an Original version on the fact row (an Added row throws
                    // here). Its TNO must equal the original, and R must not be 2.
                    if (!(dr["TNO"].Equals(dr["TNO", DataRowVersion.Original])))
                    {
                        throw new Exception("Alert to The Programmer    Do not Change TNO in EntryEnum.Modify");
                    }

                    if (dr["R"] != DBNull.Value && int.Parse(dr["R"].ToString()) == 2)
                    {
                        throw new Exception("Record is  deleted by other user " + factTableName);
                    }
                }

                // The EDT stamp is the server time, read remotely or on the given connection.
                object serverNow = connection == null ? GetEntrydt() : GetEntrydt(connection);
                object tnO = string.Empty;
                // A deleted fact row contributes an empty TNo.
                if (dr.RowState != DataRowState.Deleted)
                {
                    tnO = dr["TNO"];
                }
                // Goes through the public overload, which checks "UpdateFlagAsItIs" again (not set
                // on this path) and then prepares with postEDT true.
                prepareDsForUpdation(ds, entry, DateTime.Parse(serverNow.ToString()), tnO.ToString(), connection);
            }
        }

        /// <summary>
        /// Prepares the dataset for updation without changing the 'EDT' and 'TNO' fields.
        /// </summary>
        /// <param name="ds"></param>
        public void prepareDsForUpdationWithoutEDT(DataSet ds)
        {
            // Marks the DataSet as a Modify. The 1800 date and the null TNo are never written,
            // because postEDT is false.
            prepareDsForUpdation(ds, EntryEnum.Modify, DateTime.Parse("01/01/1800"), null, false);
        }

        /// <summary>
        /// This function deletes the rows having the 'R' field value equals to 5
        /// in all the passed dataset tables.
        /// </summary>
        /// <param name="ds"></param>
        public void rivertUpdateDs(DataSet ds)
        {
            // As-is DataSets are left alone.
            if (ds.ExtendedProperties.Contains("UpdateFlagAsItIs"))
                return;

            foreach (DataTable table in ds.Tables)
            {
                DataRow[] drarr;
                // The R column is required. Deleting an Added row removes it from the table
                // outright, so the R = 5 copies disappear without leaving Deleted rows.
                drarr = table.Select("R=5");
                if (drarr.Length > 0)
                {
                    for (int i = 0; i < drarr.Length; i++)
                    {
                        drarr[i].Delete();
                    }
                }
            }
        }

        #endregion

        public void updateDataSetDirect(DataSet ds, EntryEnum entry, IDbTransaction tran)
        {
            //To fill EDT
            setEntryDate(ds);

            this.UpdateDataset(ds, entry, tran);
        }

        public static void SetUpdateFlagAsItIs(DataSet ds)
        {
            // With these three flags, UpdateDataset accepts the DataSet without preparation and
            // uses overwrite mode. TrackUpdate's five- and eight-argument overloads and
            // rivertUpdateDs skip their work, and prepareDsForUpdation only stamps fields.
            if (!ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
            {
                ds.ExtendedProperties.Add("PrepareDSForUpdation", true);
            }

            if (!ds.ExtendedProperties.Contains("UpdateFlagAsItIs"))
            {
                ds.ExtendedProperties.Add("UpdateFlagAsItIs", true);
            }

            if (!ds.ExtendedProperties.Contains("UpdateDatasetOverwrite"))
            {
                ds.ExtendedProperties.Add("UpdateDatasetOverwrite", true);
            }
        }

        private void setEntryDate(DataSet ds)
        {
            // Uses the remote GetEntrydt for the server time.
            DateTime currentSerTime = GetEntrydt();

            for (int i = 0; i < ds.Tables.Count; i++)
            {
                // Every non-deleted row of every table gets the same timestamp, so each table must
                // have an Edt column.
                foreach (DataRow dr in ds.Tables[i].Rows)
                {
                    if (dr.RowState == DataRowState.Deleted)
                        continue;
                    dr["Edt"] = currentSerTime;
                }
            }

            if (!ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
            {
                ds.ExtendedProperties.Add("PrepareDSForUpdation", true);
            }
        }


        /// <summary>
        /// Checks that the LogMast table, if present, holds no more than one row
        /// </summary>
        /// <param name="ds">The DataSet to check</param>
        /// <returns>False if LogMast has multiple rows, otherwise True</returns>
        private bool validateUpdateFlagAsItIsSettings(DataSet ds)
        {
            bool rowValue = true;
            if (ds != null && ds.Tables.Contains("LogMast"))
            {
                // Table lookup by name ignores case. A missing LogMast, or a null DataSet, counts
                // as valid.
                if (ds.Tables["LogMast"].Rows.Count > 1)
                {
                    rowValue = false;
                }
            }
            return rowValue;
        }
    }
}
