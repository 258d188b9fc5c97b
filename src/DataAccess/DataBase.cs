/*
 * Gives callers one data-access object whose constructors pick either a DataBaseAPI or a
 * DataBaseLocal backend, based on ApiUIHelper.IsAPICall, and forward almost every Execute, Fill,
 * Update, Track, parameter and connection call to it. Static helpers read connection strings from
 * the exe configuration and recognise data sources that start with "cloud" or "file". They obtain
 * a decrypted connection string from a local file or a remote service and cache it in the static
 * cloudConKey, which all instances share. Private helpers build adapter updates, MERGE statements
 * and fill-by-id queries, and stamp rows with phid, EDT, TNO and R values. Several of them use the
 * db field, which only the internal string-based ExecuteNonQuery assigns.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections.Generic;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common;
using SmUtils;
using System.Data;
using System.Configuration;
using System.IO;
using System.Reflection;
using Common.Model;
using System.Runtime.Remoting;
using System.Net;
using System.Web;
using Newtonsoft.Json;
using System.Text;
using System.Security.Cryptography;

namespace DataAccess
{
    /// <summary>
    /// Sealed facade over one backend. Most public members delegate to _ObjMyDb. The static members
    /// hold process-wide state (cloudConKey, isAppCustIdSet, the link-app setting) that outlives
    /// any instance and changes the result of later calls, even calls made on other instances.
    /// </summary>
    public sealed class DataBase
    {
        /// <summary>
        /// Backend chosen once by a constructor. Nothing in this class reassigns it, so an instance
        /// stays API or local for its whole life, even if the call context changes afterwards.
        /// </summary>
        private IDataBase _ObjMyDb = null;
        /// <summary>
        /// Captured at construction from ApiUIHelper.IsAPICall. It records which backend type
        /// _ObjMyDb holds.
        /// </summary>
        public bool IsAPI { get; private set; }
        /// <summary>
        /// Passed to the helper classes this type creates (CompanyDB, ConfigMastDB, TranDB).
        /// AddConnectionKey also uses it to derive a per-user configuration key name.
        /// </summary>
        private LoginModel _loginModel { get; set; }
        private void SetAPIFlag()
        {
            IsAPI = ApiUIHelper.IsAPICall();
        }
        public DataBase(LoginModel loginModel)
        {
            // The flag must be set before the branch below reads it. All three constructors keep
            // this order and then store the login model before building the backend.
            SetAPIFlag();
            _loginModel = loginModel;
            if (IsAPI)
                _ObjMyDb = new DataBaseAPI(loginModel);
            else
                _ObjMyDb = new DataBaseLocal(loginModel);
        }
        /// <summary>
        /// Same backend selection as the first constructor, except that the backend is given the
        /// name of the configured connection entry to use.
        /// </summary>
        public DataBase(string connectionKey, LoginModel loginModel)
        {
            SetAPIFlag();
            _loginModel = loginModel;
            if (IsAPI)
                _ObjMyDb = new DataBaseAPI(connectionKey, loginModel);
            else
                _ObjMyDb = new DataBaseLocal(connectionKey, loginModel);
        }
        /// <summary>
        /// Builds the backend from an explicit provider name and connection string rather than from
        /// a configured entry name.
        /// </summary>
        public DataBase(string provider, string connectionString, LoginModel loginModel)
        {
            SetAPIFlag();
            _loginModel = loginModel;
            if (IsAPI)
                _ObjMyDb = new DataBaseAPI(provider, connectionString, loginModel);
            else
                _ObjMyDb = new DataBaseLocal(provider, connectionString, loginModel);
        }

        /// <summary>
        /// Process-wide flag for the "database.windows" branch of isCloudClient. Once it is true,
        /// that branch is skipped for the rest of the process, so only the first such call returns
        /// true through it.
        /// </summary>
        static bool isAppCustIdSet = false;

        /// <summary>
        /// Enterprise Library database used by the private ExecuteReader, by the transaction branch
        /// of the private FillDataset and by CreateCommand. Within this class only the internal
        /// ExecuteNonQuery(string, CommandType, string) assigns it, so those helpers need that call
        /// to have run first on the same instance.
        /// </summary>
        private Database db;

        /// <summary>
        /// Shortcut that checks the "DefaultDB" connection entry.
        /// </summary>
        public static bool isCloudClient(out string cloudAppID, out string cloudPridalinCustID, LoginModel loginModel)
        {
            return isCloudClient(out cloudAppID, out cloudPridalinCustID, "DefaultDB", loginModel);
        }

        /// <summary>
        /// Decides whether the configured connection points at a cloud database by parsing its Data
        /// Source. Both out values start empty and are filled only on the paths described below.
        /// The call can also change shared settings: Settings.generalSetting.isLinkApp and
        /// isAppCustIdSet.
        /// </summary>
        public static bool isCloudClient(out string cloudAppID, out string cloudPridalinCustID, string connKey, LoginModel loginModel)
        {
            cloudAppID = string.Empty;
            cloudPridalinCustID = string.Empty;
            SqlConnection ot_Connection = new SqlConnection();
            // This overload does not check for a missing entry first. When connKey is not
            // configured, the indexer returns null and reading ConnectionString throws, whereas
            // isEncConStrFile returns false in that case.
            ot_Connection.ConnectionString = ConfigurationManager.ConnectionStrings[connKey].ConnectionString;
            
            // The match is case-insensitive because the Data Source is lower-cased first. For
            // example, "Cloud\App1\Cust9" and "CLOUD/App1/Cust9" both qualify.
            if (ot_Connection.DataSource.ToLower().StartsWith("cloud"))
            {
                // The split accepts both slash directions. "Cloud\App1\Cust9\LINK" gives four
                // parts, ["Cloud","App1","Cust9","LINK"], so the app id is "App1" and the customer
                // id is "Cust9".
                string[] dbStr = ot_Connection.DataSource.Split('\\', '/');
                // With fewer than three parts, for example "Cloud\App1", the method still returns
                // true but both ids stay empty.
                if (dbStr.Length >= 3)
                {
                    cloudAppID = dbStr[1];
                    cloudPridalinCustID = dbStr[2];
                }
                if (dbStr.Length >= 4)
                {
                    // An optional fourth part equal to "LINK", in any case, switches the
                    // process-wide link-app mode. getCloudConFromServer then fetches the
                    // connection through DALHelper.processLinkApp instead of an HTTP request.
                    if (dbStr[3].ToUpper() == "LINK")
                    {
                        Settings.generalSetting.isLinkApp = true;
                    }
                }
                return true;
            }
            else if ((ot_Connection.DataSource.ToLower().EndsWith("database.windows") && !isAppCustIdSet))
            {
                isAppCustIdSet = true;
                CompanyDB dbDummy = new CompanyDB(loginModel);
                // In this branch the ids are not parsed from the Data Source;
                // CompanyDB.setAppCustID supplies them.
                dbDummy.setAppCustID(out cloudAppID, out cloudPridalinCustID);
                return true;
            }
                return false;
        }

        /// <summary>
        /// Shortcut that checks the "DefaultDB" connection entry.
        /// </summary>
        public static bool isEncConStrFile(out string cloudAppID, out string cloudPridalinCustID)
        {
            return isEncConStrFile(out cloudAppID, out cloudPridalinCustID, "DefaultDB");
        }

        /// <summary>
        /// Same parsing as isCloudClient, but for a Data Source beginning with "file" in any case.
        /// A missing configuration entry returns false instead of throwing. Example:
        /// "File/App1/Cust9" returns true with the ids "App1" and "Cust9"; "File" alone returns
        /// true with empty ids.
        /// </summary>
        public static bool isEncConStrFile(out string cloudAppID, out string cloudPridalinCustID,string connKey)
        {
            cloudAppID = string.Empty;
            cloudPridalinCustID = string.Empty;
            SqlConnection ot_Connection = new SqlConnection();
            if (System.Configuration.ConfigurationManager.ConnectionStrings[connKey] == null)
            {
                return false;
            }
            ot_Connection.ConnectionString = ConfigurationManager.ConnectionStrings[connKey].ConnectionString;
            if (ot_Connection.DataSource.ToLower().StartsWith("file"))
            {
                string[] dbStr = ot_Connection.DataSource.Split('\\', '/');
                if (dbStr.Length >= 3)
                {
                    cloudAppID = dbStr[1];
                    cloudPridalinCustID = dbStr[2];
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Process-wide connection-string cache shared by getEncConStr, getCloudConFromServer and
        /// getCloudConDbPermit. Whichever of them fills it first decides what the others return,
        /// unless a caller asks for a fresh read.
        /// </summary>
        private static string cloudConKey;
        /// <summary>
        /// Cached read from the licensing service; see the four-argument overload.
        /// </summary>
        public static string getCloudConFromServer(string strSoftwareID, string strPridalinCustID, LoginModel loginModel)
        {
            return getCloudConFromServer(strSoftwareID, strPridalinCustID, false, loginModel);
        }

        /// <summary>
        /// Fixed salt that Decrypt combines with the shared secret to derive both key and IV.
        /// Changing these bytes makes every string encrypted with the old salt undecryptable.
        /// </summary>
        private static byte[] _salt = Encoding.ASCII.GetBytes("SALT_PLACEHOLDER");

        /// <summary>
        /// Returns the cached value when one exists, otherwise reads the encrypted file.
        /// </summary>
        public static string getEncConStr()
        {
            return getEncConStr(false);
        }

        public static string getEncConStr(bool isFreshRead)
        {
            // The encrypted connection string is expected in a file named FileLib.dll, next to the
            // assembly that contains this class rather than next to the entry executable.
            string appRunningPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string encFile = appRunningPath + "\\FileLib.dll";
            return getEncConStr(isFreshRead, encFile);
        }

        /// <summary>
        /// Reads and decrypts the connection string from encFile, or returns the cached value. An
        /// empty cache forces a read even when isFreshRead is false.
        /// </summary>
        public static string getEncConStr(bool isFreshRead, string encFile)
        {
            string retCloudConKey = string.Empty;
            if (string.IsNullOrEmpty(cloudConKey) || isFreshRead)
            {
                // If the file is missing, an empty string is both returned and cached. Because the
                // cache test uses IsNullOrEmpty, the next call tries the file again.
                if (File.Exists(encFile))
                {
                    StreamReader sr = new StreamReader(encFile);
                    retCloudConKey = sr.ReadToEnd();
                    sr.Close();
                    sr.Dispose();
                    // Double quotes are stripped before decryption, so a file that holds the
                    // Base64 text wrapped in quotes decodes the same as one without them.
                    retCloudConKey = retCloudConKey.Replace("\"", "");
                    // Content starting with "ERR", in any case, is treated as an error text. It is
                    // returned and cached as-is, without decryption, so later calls keep returning
                    // it until a fresh read.
                    if (!retCloudConKey.ToUpper().StartsWith("ERR"))
                    {
                        // The secret here must match the one used when the file was encrypted.
                        // getCloudConFromServer uses the same one.
                        retCloudConKey = Decrypt(retCloudConKey,"SHARED_SECRET_PLACEHOLDER");
                    }
                };
                cloudConKey = retCloudConKey;
            }
            else
            {
                retCloudConKey = cloudConKey;
            }
            
            return retCloudConKey;
        }

        /// <summary>
        /// Asks the licensing service for this customer's connection string, identifying the
        /// machine by host name, MAC address and an optional device id, and caches the result in
        /// cloudConKey. An empty reply or an "ERR" reply is returned without being cached, so the
        /// next call asks the server again.
        /// </summary>
        public static string getCloudConFromServer(string strSoftwareID, string strPridalinCustID, bool isFreshRead, LoginModel loginModel)
        {
            // "*" stands for the current company's customer id.
            if (strPridalinCustID == "*")
            {
                strPridalinCustID = Settings.companyInfo.aiscustomerID;
            }
            string retCloudConKey = string.Empty;
            if (string.IsNullOrEmpty(cloudConKey) || isFreshRead)
            {
                string hostName = Environment.MachineName;
                string appPath = Settings.generalSetting.appExePath;
                // When the app runs from a UNC path, the file server's name identifies the machine
                // instead of the local name. For "\\srv01\apps\x.exe", splitting on '\' gives ["",
                // "", "srv01", "apps", "x.exe"], so index 2 is "srv01".
                if (appPath != null && appPath.StartsWith("\\"))
                {
                    string[] unitCount = appPath.Split('\\');
                    hostName = unitCount[2].ToString();
                    // Resolves the short server name to its full DNS name. If lookup fails, the
                    // short name is kept and the request goes ahead.
                    try
                    { hostName = Dns.GetHostEntry(hostName).HostName.ToString(); }
                    catch (Exception)
                    {}
                    // The UNC path is escaped because it is appended to the query string below. A
                    // local path is appended unescaped.
                    appPath = Uri.EscapeUriString(appPath);
                }
                string macID = "NIL";
                try
                {
                    macID = DALHelper.GetMAC_AddressByHostName(hostName);
                }
                catch (Exception ex)
                {
                    // A MAC lookup failure aborts the request. The new exception wraps the inner
                    // exception of the caught one, not the caught exception itself.
                    throw new Exception("MAC-ID Error", ex.InnerException);
                }
                // May be null when the setting is absent. It is then sent as an empty value, and a
                // device id returned by the server is saved further down.
                string authDeviceId = ConfigurationManager.AppSettings["AuthDeviceId"];

                string path = baseURL + "GetConStrByCondi/?data=";
                // The request body is a JSON-like text with single-quoted names and values,
                // URL-escaped as a whole and passed in the "data" query parameter.
                string datajsonstr = "{'PridalinCustId':'" + strPridalinCustID + "','SoftwareId':'" + strSoftwareID + "','MacId':'" + macID + "','SysName':'" + hostName + "','AuthDeviceId':'" + authDeviceId + "'}";

                datajsonstr = Uri.EscapeDataString(datajsonstr);

                path = path + datajsonstr + "&AppPath=" + appPath;

                string respStr = string.Empty;
                // In link-app mode no HTTP call is made. DALHelper.processLinkApp is given
                // "/CLOUDCON ", an output file path in the temp folder and the escaped data with
                // AppPath appended, and the reply is read back from that file.
                if (Settings.generalSetting.isLinkApp)
                {
                    string exeOutLocation = Path.GetTempPath() + "cloudcon.txt";
                    datajsonstr = datajsonstr + "&AppPath=" + appPath;
                    DALHelper.processLinkApp("/CLOUDCON ",exeOutLocation, datajsonstr);
                    respStr = File.ReadAllText(exeOutLocation);
                }
                else
                {
                    WebRequest requestObjGet = WebRequest.Create(path);
                    // Timeout is in milliseconds: 180000 means the request waits up to three
                    // minutes.
                    requestObjGet.Timeout = 180000;
                    WebResponse responseObjGet = requestObjGet.GetResponse();
                    StreamReader sr = new StreamReader(responseObjGet.GetResponseStream());
                    respStr = sr.ReadToEnd();
                }

                if (!string.IsNullOrEmpty(respStr))
                {
                    // A reply beginning with "ERR", in any case, is an error text and is returned
                    // unchanged without touching the cache.
                    if (!respStr.ToUpper().StartsWith("ERR"))
                    {
                        respStr = respStr.ToString();
                        respStr = Decrypt(respStr,"SHARED_SECRET_PLACEHOLDER");
                        // The decrypted reply holds up to three parts separated by "{split}": the
                        // connection string, the cloud location id and a device id. For
                        // "cs{split}L01{split}D07", cloudConKey becomes "cs", cloudLocID "L01" and
                        // the device id "D07".
                        string[] result = respStr.Split(new string[] { "{split}" }, StringSplitOptions.None);

                        cloudConKey = result[0];
                        if (result.Length > 2)
                        {
                            loginModel.UserModel.cloudLocID = result[1];
                            // The device id is stored only when the local config has none and the
                            // server sent a non-empty one, so an id that is already configured is
                            // never replaced from here.
                            if (string.IsNullOrEmpty(authDeviceId) && !string.IsNullOrEmpty(result[2]))
                            {
                                try
                                {
                                    loginModel.UserModel.authDeviceId = result[2];
                                    Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                                    // Any existing entry is removed and saved before the new entry
                                    // is added and saved again. RefreshSection makes later reads
                                    // of ConfigurationManager.AppSettings see the new value
                                    // without restarting.
                                    configuration.AppSettings.Settings.Remove("AuthDeviceId");
                                    configuration.Save(ConfigurationSaveMode.Modified, true);
                                    configuration.AppSettings.Settings.Add("AuthDeviceId", result[2]);
                                    configuration.Save(ConfigurationSaveMode.Modified, true);
                                    ConfigurationManager.RefreshSection("appSettings");
                                }
                                catch (Exception)
                                { }
                            }
                        }
                        // Also covers a two-part reply such as "cs{split}L01", which the block
                        // above skips because it needs more than two parts.
                        if (result.Length > 1)
                        {
                            loginModel.UserModel.cloudLocID = result[1];
                        }
                        retCloudConKey = result[0];
                    }
                    else
                    {
                        retCloudConKey = respStr;
                    }
                }
            }
            else
            {
                // Cache hit: the service is not contacted and loginModel is left unchanged, so
                // cloudLocID is set only on the call that filled the cache.
                retCloudConKey = cloudConKey;
            }

            return retCloudConKey;
        }

        /// <summary>
        /// Decrypts Base64 AES (Rijndael) text with a key and IV derived from sharedSecret and
        /// _salt by Rfc2898DeriveBytes. The key bytes must be taken before the IV bytes from the
        /// same derivation. Swapping the two calls would change both values and break decryption of
        /// existing data.
        /// </summary>
        private static string Decrypt(string cipherText, string sharedSecret)
        {
            RijndaelManaged aesAlg = null;
            string plaintext = null;
            try
            {
                var key = new Rfc2898DeriveBytes(sharedSecret, _salt);
                aesAlg = new RijndaelManaged();
                // With RijndaelManaged's default 256-bit key and 128-bit block, this takes 32
                // bytes for the key and the next 16 bytes for the IV.
                aesAlg.Key = key.GetBytes(aesAlg.KeySize / 8);
                aesAlg.IV = key.GetBytes(aesAlg.BlockSize / 8);
                var decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                // Input that is not valid Base64 throws FormatException here, before any
                // decryption starts.
                byte[] cipherArray = Convert.FromBase64String(cipherText);

                using (MemoryStream msDecrypt = new MemoryStream(cipherArray))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // StreamReader decodes the decrypted bytes with its default UTF-8
                            // handling.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    } 
                }  
            }
            finally
            {
                // Clear releases the algorithm's key material even when decryption throws.
                if (aesAlg != null)
                    aesAlg.Clear();
            }
            return plaintext;
        }


        /// <summary>
        /// Refer Database.ExecuteNonQuery. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        internal int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText)
        {
            // An empty string is rejected with the same ArgumentNullException as null.
            if (connectionString == null || connectionString.Length == 0) throw new ArgumentNullException("connectionString");
            // Assigns the shared db field as a side effect. CreateDataBase(provider, cs) also
            // writes a per-user "Temp..." entry into the exe config. The SQL itself runs through
            // the backend via the connection overload below.
            db = CreateDataBase(getDefaultProviderName(), connectionString);
            using (IDbConnection conn = db.CreateConnection())
            {
                // The connection is opened here and disposed when the using block ends, so the
                // caller never sees it.
                conn.Open();
                return ExecuteNonQuery(conn, commandType, commandText);
            }
        }
        /// <summary>
        /// Refer Database.ExecuteNonQuery. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        internal int ExecuteNonQuery(string connectionString, string spName)
        {
            if (connectionString == null || connectionString.Length == 0) throw new ArgumentNullException("connectionString");
            if (spName == null || spName.Length == 0) throw new ArgumentNullException("spName");
            // Shortcut for running a stored procedure by name with no parameters.
            return ExecuteNonQuery(connectionString, CommandType.StoredProcedure, spName);
        }
        /// <summary>
        /// Refer Database.ExecuteNonQuery. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public int ExecuteNonQuery(IDbConnection connection, CommandType commandType, string commandText)
        {
            // Pure delegation: validation and execution are the backend's job.
            return _ObjMyDb.ExecuteNonQuery(connection, commandType, commandText);
        }
        /// <summary>
        /// Refer Database.ExecuteNonQuery. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        internal int ExecuteNonQuery(IDbConnection connection, string spName)
        {
            // The checks run here because the three-argument overload does none before delegating.
            if (connection == null) throw new ArgumentNullException("connection");
            if (spName == null || spName.Length == 0) throw new ArgumentNullException("spName");
            return ExecuteNonQuery(connection, CommandType.StoredProcedure, spName);
        }
        /// <summary>
        /// Refer Database.ExecuteNonQuery. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public int ExecuteNonQuery(IDbTransaction transaction, CommandType commandType, string commandText)
        {
            return _ObjMyDb.ExecuteNonQuery(transaction, commandType, commandText);
        }
        /// <summary>
        /// Refer Database.ExecuteNonQuery. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        internal int ExecuteNonQuery(IDbTransaction transaction, string spName)
        {
            if (transaction == null) throw new ArgumentNullException("transaction");
            // ADO.NET clears a transaction's Connection once it is committed or rolled back. A
            // null Connection therefore marks a finished transaction, which is rejected before any
            // SQL is sent.
            if (transaction != null && transaction.Connection == null) throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");
            if (spName == null || spName.Length == 0) throw new ArgumentNullException("spName");
            return ExecuteNonQuery(transaction, CommandType.StoredProcedure, spName);
        }
        /// <summary>
        /// Refer Database.ExecuteNonQuery. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public int ExecuteNonQuery(DbCommand command)
        {
            return _ObjMyDb.ExecuteNonQuery(command);
        }
        /// <summary>
        /// Refer Database.ExecuteNonQuery. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public int ExecuteNonQuery(IDbTransaction transaction, DbCommand command)
        {
            return _ObjMyDb.ExecuteNonQuery(transaction,command);
        }
        /// <summary>
        /// Refer Database.ExecuteNonQuery. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public int ExecuteNonQuery(IDbConnection connection, DbCommand command)
        {
            return _ObjMyDb.ExecuteNonQuery(connection, command);
        }
        /// <summary>
        /// Refer Database.ExecuteDataset. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText)
        {
            // Unlike the string-based ExecuteNonQuery, this goes straight to the backend and does
            // not assign the db field.
            return _ObjMyDb.ExecuteDataset(connectionString, commandType, commandText);
        }
        /// <summary>
        /// Refer Database.ExecuteDataset. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        internal DataSet ExecuteDataset(string connectionString, string spName)
        {
            if (connectionString == null || connectionString.Length == 0) throw new ArgumentNullException("connectionString");
            if (spName == null || spName.Length == 0) throw new ArgumentNullException("spName");
            // Empty and null names are both rejected before delegating as a stored-procedure call.
            return ExecuteDataset(connectionString, CommandType.StoredProcedure, spName);
        }
        /// <summary>
        ///  Refer Database.ExecuteDataset. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public DataSet ExecuteDataset(IDbConnection connection, CommandType commandType, string commandText)
        {
            return _ObjMyDb.ExecuteDataset(connection,commandType, commandText);
        }
        /// <summary>
        /// Refer Database.ExecuteDataset. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        internal DataSet ExecuteDataset(IDbConnection connection, string spName)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (spName == null || spName.Length == 0) throw new ArgumentNullException("spName");
            return ExecuteDataset(connection, CommandType.StoredProcedure, spName);
        }
        /// <summary>
        /// Refer Database.ExecuteDataset. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public DataSet ExecuteDataset(IDbTransaction transaction, CommandType commandType, string commandText)
        {
            return _ObjMyDb.ExecuteDataset(transaction, commandType, commandText);
        }
        /// <summary>
        /// Refer Database.ExecuteDataset. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        internal DataSet ExecuteDataset(IDbTransaction transaction, string spName)
        {
            if (transaction == null) throw new ArgumentNullException("transaction");
            // Same finished-transaction check as the ExecuteNonQuery overload above.
            if (transaction != null && transaction.Connection == null) throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");
            if (spName == null || spName.Length == 0) throw new ArgumentNullException("spName");
            return ExecuteDataset(transaction, CommandType.StoredProcedure, spName);
        }
        /// <summary>
        /// Refer Database.ExecuteDataset. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public DataSet ExecuteDataset(DbCommand command)
        {
             return _ObjMyDb.ExecuteDataset(command);
        }
        /// <summary>
        /// Refer Database.ExecuteDataset. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public DataSet ExecuteDataset(IDbConnection connection, DbCommand command)
        {
            return _ObjMyDb.ExecuteDataset(connection,command);
        }

        public void SqlBulkCopy(IDataReader sourceReader, IDbConnection destinationCon, string destiTableName)
        {
            // Streams rows from the reader into destiTableName through the backend.
            _ObjMyDb.SqlBulkCopy(sourceReader, destinationCon, destiTableName);
        }

        /// <summary>
        /// Writes a whole DataTable with SqlBulkCopy. destinationCon must be a SqlConnection, or
        /// the cast throws InvalidCastException before any row is sent. The catch rethrows with the
        /// original stack, and the using block disposes the bulk copy either way.
        /// </summary>
        private void SqlBulkCopy(DataTable sourceTbl, IDbConnection destinationCon, string destiTableName)
        {
            using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)destinationCon))
            {
                bulkCopy.DestinationTableName = destiTableName;
                try
                {
                    bulkCopy.WriteToServer(sourceTbl);
                }
                catch (Exception)
                {
                    throw;
                }
            }
        }

        public void SqlBulkCopy(DataSet sourceDS, IDbConnection destinationCon)
        {
            // Backend bulk copy of every table in sourceDS to the same connection.
            _ObjMyDb.SqlBulkCopy(sourceDS, destinationCon);
        }

        public DataSet ExecuteDataset(IDbTransaction transaction, DbCommand command)
        {
            return _ObjMyDb.ExecuteDataset(transaction, command);
        }
        
        public DataTable ExecuteDatatable(IDbConnection connection, CommandType commandType, string commandText)
        {
            return _ObjMyDb.ExecuteDatatable(connection, commandType, commandText);
        }

        public DataTable ExecuteDatatable(DbCommand command)
        {
            return _ObjMyDb.ExecuteDatatable(command);
        }

        public DataTable ExecuteDatatable(IDbConnection connection, DbCommand command)
        {
            return _ObjMyDb.ExecuteDatatable( connection, command);
        }

        public DataTable ExecuteDatatable(IDbTransaction transaction, DbCommand command)
        {
            return _ObjMyDb.ExecuteDatatable( transaction, command);
        }

        /// <summary>
        /// Builds a command from db, a stored procedure or a SQL string depending on commandType,
        /// and hands it with the transaction to the public ExecuteReader(IDbTransaction,
        /// IDbCommand), which delegates to the backend. connection is only checked for null. db
        /// must already be assigned, and null is returned only if db yields no command.
        /// </summary>
        private IDataReader ExecuteReader(IDbConnection connection, IDbTransaction transaction, CommandType commandType, string commandText)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            bool mustCloseConnection = false;
            try
            {
                DbCommand myCommand = null;
                if (commandType == CommandType.StoredProcedure)
                {
                    myCommand = db.GetStoredProcCommand(commandText);
                }
                else
                {
                    myCommand = db.GetSqlStringCommand(commandText);
                }
                if (myCommand != null)
                {
                    myCommand.CommandType = commandType;
                    return ExecuteReader(transaction, myCommand);
                }
                
            }
            catch
            {
                if (mustCloseConnection) connection.Close();
                throw;
            }
            return null;
        }

        /// <summary>
        /// Every public ExecuteReader overload returns the backend's reader. Closing it is the
        /// caller's job.
        /// </summary>
        public IDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText)
        {
            return _ObjMyDb.ExecuteReader(connectionString, commandType, commandText);
        }

        public IDataReader ExecuteReader(string connectionString, string spName)
        {
            return _ObjMyDb.ExecuteReader(connectionString, spName);
        }

        public IDataReader ExecuteReader(IDbConnection connection, CommandType commandType, string commandText)
        {
            return _ObjMyDb.ExecuteReader( connection, commandType, commandText);
        }

        public IDataReader ExecuteReader(IDbTransaction transaction, CommandType commandType, string commandText)
        {
            return _ObjMyDb.ExecuteReader( transaction, commandType, commandText);
        }

        /// <summary>
        /// Refer Database.ExecuteReader. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public IDataReader ExecuteReader(IDbTransaction transaction, string spName)
        {
            return _ObjMyDb.ExecuteReader(transaction, spName);
        }

        public IDataReader ExecuteReader(IDbCommand command)
        {
            return _ObjMyDb.ExecuteReader(command);
        }

        public IDataReader ExecuteReader(IDbConnection connection, IDbCommand command)
        {
            return _ObjMyDb.ExecuteReader( connection, command);
        }

        public IDataReader ExecuteReader(IDbTransaction transaction, IDbCommand command)
        {
            return _ObjMyDb.ExecuteReader(transaction, command);
        }
        
        public void UpdateDataset(DataSet ds, EntryEnum entry, IDbConnection c, string factTableName, string factTableIdFieldName)
        {
            // Updates from a DataSet are done by the backend; the private UpdateDataset overloads
            // below are used only inside this class.
            _ObjMyDb.UpdateDataset(ds, entry, c, factTableName, factTableIdFieldName);
        }

        public void UpdateDataset(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName)
        {
            _ObjMyDb.UpdateDataset(ds, entry, t, factTableName, factTableIdFieldName);
        }

        public void UpdateDataset(DataSet ds, EntryEnum entry, IDbTransaction t, DataTable dataTable)
        {
            _ObjMyDb.UpdateDataset(ds, entry, t, dataTable);
        }

        /// <summary>
        /// Writes one table's changes through a provider-specific data adapter, chosen by the
        /// runtime class name of c. The builder reads schema on a cloned, separately opened
        /// connection, while the generated commands run on c within transaction t. Types other than
        /// SqlConnection, OracleConnection and OleDbConnection write nothing and raise no error.
        /// </summary>
        private void UpdateDataset(DataSet ds, EntryEnum entry, IDbConnection c, IDbTransaction t, DataTable tbl)
        {
            string updateFields = "";
            // Read-only columns and the "cdt" column are left out of the adapter's SELECT, so the
            // command builder never writes them. TrackUpdateBackId relies on this by making its
            // oldid column read-only.
            foreach (DataColumn col in tbl.Columns)
            {
                if (col.ReadOnly || col.ColumnName.ToLower() == "cdt")
                { continue; }
                else
                    updateFields += col.ColumnName.ToString() + ",";
            }
            // Drops the trailing comma. For columns Id, Name and cdt this gives "select Id,Name
            // from Tbl". A table whose every column is excluded leaves an empty string, and
            // Remove(-1, 1) throws.
            updateFields = updateFields.Remove(updateFields.Length - 1, 1);
            updateFields = "select " + updateFields + " from " + tbl.TableName.ToString();

            string myConnectionType = c.GetType().Name.ToLower();
            try
            {
                // The clone is opened and switched to c's current database. The builder's schema
                // query then runs outside the caller's pending transaction and needs no
                // Transaction set on it.
                SqlConnection sqlCon = (SqlConnection)((ICloneable)c).Clone();
                using (IDbConnection dummyCon = sqlCon)
                {

                    dummyCon.Open();
                    dummyCon.ChangeDatabase(c.Database);
                    if (myConnectionType == "sqlconnection")
                    {
                        SqlDataAdapter dataAdapter = new SqlDataAdapter();
                        // Merge mode, requested with the DataSet extended property "UseMerge" =
                        // true. Inserted and modified rows both run one MERGE statement generated
                        // by DALHelper.getMargeStatementUsingTable.
                        if (ds.ExtendedProperties.ContainsKey("UseMerge") && (bool)ds.ExtendedProperties["UseMerge"])
                        {
                            string mergeStat = DALHelper.getMargeStatementUsingTable(tbl);
                            // The table's extended properties are cleared first, so keys left from
                            // an earlier call, or any other keys set by the caller, are gone
                            // afterwards.
                            tbl.ExtendedProperties.Clear();
                            tbl.ExtendedProperties.Add("MergeStatment", mergeStat);
                            string columns = string.Empty;
                            foreach (DataColumn col in tbl.Columns)
                            {
                                // This column list skips only read-only columns, so unlike
                                // updateFields it keeps "cdt". The "where 1=2" makes the select
                                // return no rows; it serves only as the builder's schema source.
                                if (col.ReadOnly)
                                { continue; }
                                else
                                    columns += col.ColumnName.ToString() + ",";
                            }
                            columns = columns.Remove(columns.Length - 1, 1);
                            string selectStat = "select " + columns + " from " + tbl.TableName.ToString() + " where 1=2";
                            tbl.ExtendedProperties.Add("selectStat", selectStat);

                            SqlDataAdapter da = new SqlDataAdapter();
                            SqlCommandBuilder newbuilder = new SqlCommandBuilder(da);
                            da.SelectCommand = new SqlCommand((string)tbl.ExtendedProperties["selectStat"], (SqlConnection)c, (SqlTransaction)t);
                            // With useColumnsForParameterNames = true, the builder names its
                            // parameters after the columns. The MERGE text then replaces the
                            // command text and relies on those names.
                            SqlCommand icmd = newbuilder.GetInsertCommand(true);
                            icmd.CommandText = (string)tbl.ExtendedProperties["MergeStatment"];
                            // CommandTimeout is in seconds, so 600000 allows a very long-running
                            // MERGE.
                            icmd.CommandTimeout = 600000;
                            SqlCommand ucmd = newbuilder.GetUpdateCommand(true);
                            ucmd.CommandText = (string)tbl.ExtendedProperties["MergeStatment"];
                            ucmd.CommandTimeout = 600000;

                            // No DeleteCommand is set in this mode. A Deleted row reaching
                            // dataAdapter.Update would make the adapter throw, so this path
                            // expects a table of inserted and modified rows.
                            dataAdapter = new SqlDataAdapter();
                            dataAdapter.InsertCommand = icmd;
                            dataAdapter.UpdateCommand = ucmd;
                        }
                        else
                        {
                            dataAdapter = new SqlDataAdapter(updateFields, (SqlConnection)dummyCon);
                            dataAdapter.TableMappings.Clear();
                            SqlCommandBuilder builder = new SqlCommandBuilder(dataAdapter);
                            // Overwrite mode applies when the DataSet has "UpdateDatasetOverwrite"
                            // = true (see SetUpdateFlagAsItIs) or when entry is Add. Otherwise the
                            // builder's default conflict option keeps all searchable original
                            // values in the WHERE clause.
                            if ((ds.ExtendedProperties.ContainsKey("UpdateDatasetOverwrite") && (bool)ds.ExtendedProperties["UpdateDatasetOverwrite"]) || entry == EntryEnum.Add)
                            {
                                // OverwriteChanges makes UPDATE and DELETE match on the primary
                                // key only, and SetAllValues makes UPDATE assign every column
                                // rather than only the changed ones.
                                builder.ConflictOption = ConflictOption.OverwriteChanges;
                                builder.SetAllValues = true;
                            }
                            dataAdapter.InsertCommand = builder.GetInsertCommand();
                            dataAdapter.UpdateCommand = builder.GetUpdateCommand();
                            dataAdapter.DeleteCommand = builder.GetDeleteCommand();
                            // A batch size of 0 lets the adapter send the largest batches the
                            // server accepts. Batching requires UpdatedRowSource to be None, so it
                            // is set on all three commands below.
                            dataAdapter.UpdateBatchSize = 0; //ADD for fast update
                            dataAdapter.InsertCommand.UpdatedRowSource = UpdateRowSource.None;
                            dataAdapter.DeleteCommand.UpdatedRowSource = UpdateRowSource.None;
                            dataAdapter.UpdateCommand.UpdatedRowSource = UpdateRowSource.None;
                            // Timeout in seconds for each batch.
                            dataAdapter.InsertCommand.CommandTimeout = 100000;
                            dataAdapter.UpdateCommand.CommandTimeout = 100000;
                            dataAdapter.DeleteCommand.CommandTimeout = 100000;
                            // The generated commands are moved from the schema connection onto c
                            // and transaction t. The writes therefore belong to the caller's
                            // transaction, and the cloned connection is only used to build them.
                            dataAdapter.SelectCommand = null;
                            dataAdapter.InsertCommand.Connection = (SqlConnection)c;
                            dataAdapter.UpdateCommand.Connection = (SqlConnection)c;
                            dataAdapter.DeleteCommand.Connection = (SqlConnection)c;
                            dataAdapter.InsertCommand.Transaction = (SqlTransaction)t;
                            dataAdapter.UpdateCommand.Transaction = (SqlTransaction)t;
                            dataAdapter.DeleteCommand.Transaction = (SqlTransaction)t;
                        }
                        // Only the table named tbl.TableName in ds is written. A row whose UPDATE
                        // or DELETE affects no row raises DBConcurrencyException, which reaches
                        // the catch below.
                        dataAdapter.Update(ds, tbl.TableName);
                    }
                    else if (myConnectionType == "oracleconnection")
                    {
                        // Oracle path: builds the same three commands as the SQL path, without
                        // batching, timeout or overwrite settings.
                        System.Data.OracleClient.OracleDataAdapter dataAdapter = new System.Data.OracleClient.OracleDataAdapter(updateFields, (System.Data.OracleClient.OracleConnection)dummyCon);
                        dataAdapter.TableMappings.Clear();
                        System.Data.OracleClient.OracleCommandBuilder builder = new System.Data.OracleClient.OracleCommandBuilder(dataAdapter);
                        dataAdapter.InsertCommand = builder.GetInsertCommand();
                        dataAdapter.UpdateCommand = builder.GetUpdateCommand();
                        dataAdapter.DeleteCommand = builder.GetDeleteCommand();

                        dataAdapter.InsertCommand.Connection = (System.Data.OracleClient.OracleConnection)c;
                        dataAdapter.UpdateCommand.Connection = (System.Data.OracleClient.OracleConnection)c;
                        dataAdapter.DeleteCommand.Connection = (System.Data.OracleClient.OracleConnection)c;
                        dataAdapter.InsertCommand.Transaction = (System.Data.OracleClient.OracleTransaction)t;
                        dataAdapter.UpdateCommand.Transaction = (System.Data.OracleClient.OracleTransaction)t;
                        dataAdapter.DeleteCommand.Transaction = (System.Data.OracleClient.OracleTransaction)t;
                        dataAdapter.Update(ds, tbl.TableName);
                    }
                    else if (myConnectionType == "oledbconnection")
                    {
                        // OleDb path, configured the same way as the Oracle path.
                        System.Data.OleDb.OleDbDataAdapter dataAdapter = new System.Data.OleDb.OleDbDataAdapter(updateFields, (System.Data.OleDb.OleDbConnection)dummyCon);
                        dataAdapter.TableMappings.Clear();
                        System.Data.OleDb.OleDbCommandBuilder builder = new System.Data.OleDb.OleDbCommandBuilder(dataAdapter);
                        dataAdapter.InsertCommand = builder.GetInsertCommand();
                        dataAdapter.UpdateCommand = builder.GetUpdateCommand();
                        dataAdapter.DeleteCommand = builder.GetDeleteCommand();
                        dataAdapter.InsertCommand.Connection = (System.Data.OleDb.OleDbConnection)c;
                        dataAdapter.UpdateCommand.Connection = (System.Data.OleDb.OleDbConnection)c;
                        dataAdapter.DeleteCommand.Connection = (System.Data.OleDb.OleDbConnection)c;
                        dataAdapter.InsertCommand.Transaction = (System.Data.OleDb.OleDbTransaction)t;
                        dataAdapter.UpdateCommand.Transaction = (System.Data.OleDb.OleDbTransaction)t;
                        dataAdapter.DeleteCommand.Transaction = (System.Data.OleDb.OleDbTransaction)t;
                        dataAdapter.Update(ds, tbl.TableName);
                    }
                }
            }
            catch (Exception)
            {
                DataRow[] dr;
                // On any failure, rows with R = 5 (the value fillRstateForDeleted gives
                // deleted-row copies) are passed to TableHelper.deleteRows before the exception is
                // rethrown. The Select needs an R column in the table.
                dr = tbl.Select("R=5");
                if (dr.Length > 0)
                {
                    TableHelper.deleteRows(dr);
                }
                throw;
            }
        }

        /// <summary>
        /// Writes every changed table of dataDs inside the caller's connection and transaction, and
        /// accepts the changes on the source DataSet only if every table succeeds.
        /// </summary>
        private void UpdateDataset(DataSet dataDs, EntryEnum entry, IDbConnection c, IDbTransaction t, string factTableName, string factTableIdFieldName)
        {
            if (dataDs != null)
            {
                DataSet changes = dataDs.GetChanges();
                // No pending changes: returns without calling AcceptChanges and without touching
                // the database.
                if (changes == null)
                {
                    return;
                }
                try
                {
                    // A non-empty factTableName is written first. The loop below then skips it by
                    // a case-insensitive name match, so it is not written twice.
                    if (factTableName != string.Empty)
                    {
                        UpdateDataset(changes, entry, c, t, changes.Tables[factTableName]);
                    }
                    foreach (DataTable tbl in changes.Tables)
                    {
                        if (factTableName.ToLower() == tbl.TableName.ToLower())
                        { continue; }
                        else
                            UpdateDataset(changes, entry, c, t, tbl);
                    }
                }
                catch (Exception ex)
                {
                    // On failure the backend's rivertUpdateDs reverts the change set, and the
                    // error is rethrown as DALException carrying that change set. dataDs keeps its
                    // pending changes.
                    rivertUpdateDs(changes);
                    throw new Common.DALException(ex.Message, ex, changes);
                }
                // Marks the original rows Unchanged only after every table was written, so a later
                // call does not send them again.
                dataDs.AcceptChanges();
            }
        }

        public void UpdateDataset(IDbCommand insertCommand, IDbCommand deleteCommand, IDbCommand updateCommand, DataSet dataSet, string tableName)
        {
            _ObjMyDb.UpdateDataset(insertCommand, deleteCommand, updateCommand, dataSet, tableName);
        }

        /// <summary>
        /// Backend update that always overwrites on conflicts.
        /// </summary>
        public void UpdateDatasetOverwrite(DataSet ds, EntryEnum entry, IDbTransaction t)
        {
            _ObjMyDb.UpdateDatasetOverwrite(ds, entry, t);
        }

        public void UpdateDataset(DataSet ds, EntryEnum entry, IDbTransaction t)
        {
            _ObjMyDb.UpdateDataset(ds, entry, t);
        }

        private void UpdateDataset(DataSet ds, EntryEnum entry, IDbConnection c)
        {
            // Opens its own transaction on c and commits only if every table updated without an
            // exception.
            IDbTransaction t = c.BeginTransaction();
            UpdateDataset(ds, entry, c, t, string.Empty, string.Empty);
            t.Commit();
        }
        /// <summary>
        /// Table Alone updation using direct query building
        /// </summary>
        /// <param name="ds">Dataset to be update</param>
        /// <param name="tableName">Name of the Table</param>
        /// <param name="entry">Add or Modify entry</param>
        /// <param name="c">Connection object</param>
        private void UpdateLockDataset(DataSet ds, string tableName, EntryEnum entry, IDbConnection c)
        {
            // Runs UpdateLockDataset in a new transaction on c and commits only if every statement
            // succeeds.
            IDbTransaction t = c.BeginTransaction();
            UpdateLockDataset(ds, tableName, entry, c, t);
            t.Commit();
        }

        /// <summary>
        /// Table Alone updation using direct query building
        /// </summary>
        /// <param name="ds">Dataset to be update</param>
        /// <param name="tableName">Name of the Table</param>
        /// <param name="entry">Add or Modify entry</param>
        /// <param name="t">Transaction object</param>
        private void UpdateLockDataset(DataSet ds, string tableName, EntryEnum entry, IDbTransaction t)
        {
            // Uses the transaction's own connection.
            UpdateLockDataset(ds, tableName, entry, t.Connection, t);
        }
        /// <summary>
        /// Table Alone updation using direct query building
        /// </summary>
        /// <param name="ds">Dataset to be update</param>
        /// <param name="tableName">Name of the Table</param>
        /// <param name="entry">Add or Modify entry</param>
        /// <param name="c">Connection object</param>
        /// <param name="t">Transaction object</param>
        private void UpdateLockDataset(DataSet ds, string tableName, EntryEnum entry, IDbConnection c, IDbTransaction t)
        {
            // Writes each row of the table matching tableName (case-insensitive) as a literal
            // UPDATE statement keyed on the primary key, rather than through a data adapter. Every
            // column, including the key, appears in the SET list.
            foreach (DataTable tbl in ds.Tables)
            {
                if (tbl.TableName.ToLower() == tableName.ToLower())
                {
                    // The key column is the table's first primary-key column when one is declared,
                    // and tableName + "ID" otherwise. If that column is missing, the method throws
                    // before writing anything.
                    string factTablePKname = tbl.TableName + "ID";
                    if (tbl.PrimaryKey.Length > 0)
                    {
                        factTablePKname = tbl.PrimaryKey[0].ColumnName;
                    }
                    if (!tbl.Columns.Contains(factTablePKname))
                    {
                        throw new Exception("Error While updating: '" + tbl.TableName + "' table does'nt contain PrimaryKey.");
                    }
                    foreach (DataRow dr in tbl.Rows)
                    {
                        if (dr.RowState == System.Data.DataRowState.Deleted)
                        { continue; }
                        // Deleted rows and rows with a null or empty key are skipped and produce
                        // no statement.
                        if (dr[factTablePKname] == System.DBNull.Value || dr[factTablePKname] == null || dr[factTablePKname].ToString() == string.Empty)
                        { continue; }
                        string factTablePKid = dr[factTablePKname].ToString();
                        String myDrString = string.Empty;
                        foreach (DataColumn drCol in tbl.Columns)
                        {
                            if (myDrString != string.Empty)
                            {
                                myDrString = myDrString + " , ";
                            }
                            if (dr[drCol] == System.DBNull.Value)
                            {
                                // Apart from spacing, a row with Id 7, Name "O'Neil" and an empty
                                // Dt produces: UPDATE Item SET Id='7', Name='O''Neil', Dt=null
                                // WHERE Id='7'.
                                myDrString = myDrString + " " + drCol.ColumnName + "= null ";
                            }
                            else if (drCol.DataType.ToString() == "System.DateTime")
                            {
                                DateTime dt = new DateTime();
                                // Dates go through a string round trip in the current culture and
                                // are then formatted by Utility.CleanDateTime before being quoted.
                                dt = DateTime.Parse(dr[drCol].ToString());
                                myDrString = myDrString + " " + drCol.ColumnName + "='" + Utility.CleanDateTime(dt.ToString()) + "' ";
                            }
                            else if (tbl.Columns[drCol.ColumnName].DataType.ToString() != "System.DateTime")
                            {
                                // Quotes inside a value are doubled so they stay inside the SQL
                                // literal.
                                var newstr = dr[drCol].ToString().Replace("'", "''") == null ? " null " : dr[drCol].ToString().Replace("'", "''");
                                string strVal = " '" + newstr + "' ";
                                myDrString = myDrString + " " + drCol.ColumnName + "=" + strVal;
                            }
                        }
                        if (myDrString != string.Empty)
                        {
                            myDrString = "UPDATE " + tbl.TableName + " SET " + myDrString + " WHERE " + factTablePKname + "='" + factTablePKid.Replace("'", "''") + "'";
                            // Each row runs as a separate statement in transaction t.
                            ExecuteNonQuery(t, CommandType.Text, myDrString);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Refer Database.ExecuteScalar. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public object ExecuteScalar(string connectionString, CommandType commandType, string commandText)
        {
            // All ExecuteScalar overloads return the backend's first-column, first-row value
            // unchanged.
            return _ObjMyDb.ExecuteScalar(connectionString, commandType, commandText);
        }
        /// <summary>
        /// Refer Database.ExecuteScalar. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public object ExecuteScalar(string connectionString, string spName)
        {
            return _ObjMyDb.ExecuteScalar( connectionString, spName);
        }
        /// <summary>
        /// Refer Database.ExecuteScalar. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public object ExecuteScalar(IDbConnection connection, CommandType commandType, string commandText)
        {
            return _ObjMyDb.ExecuteScalar( connection, commandType, commandText);
        }
        /// <summary>
        /// Refer Database.ExecuteScalar. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public object ExecuteScalar(IDbConnection connection, string spName)
        {
            return _ObjMyDb.ExecuteScalar(connection, spName);
        }
        /// <summary>
        /// Refer Database.ExecuteScalar. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public object ExecuteScalar(IDbTransaction transaction, CommandType commandType, string commandText)
        {
            return _ObjMyDb.ExecuteScalar( transaction, commandType, commandText);
        }
        /// <summary>
        /// Refer Database.ExecuteScalar. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public object ExecuteScalar(IDbTransaction transaction, string spName)
        {
            return _ObjMyDb.ExecuteScalar(transaction, spName);
        }
        /// <summary>
        /// Refer Database.ExecuteScalar. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public object ExecuteScalar(IDbCommand command)
        {
            return _ObjMyDb.ExecuteScalar( command);
        }
        /// <summary>
        /// Refer Database.ExecuteScalar. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public object ExecuteScalar(IDbConnection connection, IDbCommand command)
        {
            return _ObjMyDb.ExecuteScalar(connection, command);
        }
        /// <summary>
        /// Refer Database.ExecuteScalar. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public object ExecuteScalar(IDbTransaction transaction, IDbCommand command)
        {
            return _ObjMyDb.ExecuteScalar(transaction, command);
        }
        /// <summary>
        /// Refer Database.Filldataset. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public void FillDataset(string connectionString, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames)
        {
            // All public FillDataset overloads that take tableNames delegate to the backend.
            _ObjMyDb.FillDataset( connectionString, commandType, commandText, dataSet, tableNames);
        }
        /// <summary>
        /// Refer Database.Filldataset. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public void FillDataset(string connectionString, string spName, DataSet dataSet, string[] tableNames)
        {
            _ObjMyDb.FillDataset( connectionString, spName, dataSet, tableNames);
        }

        public void FillDataset(IDbConnection connection, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames)
        {
            _ObjMyDb.FillDataset( connection, commandType, commandText, dataSet, tableNames);
        }

        public void FillDataset(IDbConnection connection, string spName, DataSet dataSet, string[] tableNames)
        {
            _ObjMyDb.FillDataset( connection, spName, dataSet, tableNames);
        }
        
        public void FillDataset(IDbTransaction transaction, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames)
        {
            _ObjMyDb.FillDataset( transaction, commandType, commandText, dataSet, tableNames);
        }

        /// <summary>
        /// Refer Database.FillDataset. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public void FillDataset(IDbTransaction transaction, string spName, DataSet dataSet, string[] tableNames)
        {
            _ObjMyDb.FillDataset( transaction, spName, dataSet, tableNames);
        }

        public int FillDatasetUsingRange( IDbConnection connection, CommandType commandType, string commandText, DataSet dataSet, string tableName, int StartRecord, int MaxRecords)
        {
            // Delegates paging to the backend: at most MaxRecords rows from StartRecord go into
            // tableName, and the backend's count is returned.
            return _ObjMyDb.FillDatasetUsingRange( connection, commandType, commandText, dataSet, tableName, StartRecord, MaxRecords);
        }
        /// <summary>
        /// Refer Database.FillDataset. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        private void FillDataset(IDbConnection connection, IDbTransaction transaction, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (dataSet == null) throw new ArgumentNullException("dataSet");
            DbCommand command = null;
            if (commandType == CommandType.StoredProcedure)
            {
                // The command comes from the backend (getStoredProcCommand or
                // getSqlStringCommand), not from db.
                command = getStoredProcCommand(commandText);
            }
            else
            {
                command = getSqlStringCommand(commandText);
            }

            if (command != null)
            {
                // Timeout in seconds.
                command.CommandTimeout = 5000000;
                command.CommandType = commandType;
                if (transaction != null)
                {
                    db.LoadDataSet(command, dataSet, tableNames, (DbTransaction)transaction);
                }
                else
                {
                    command.Connection = (DbConnection)connection;
                    DbDataAdapter adapter = db.GetDataAdapter();
                    adapter.SelectCommand = command;
                    String tableBaseName = "Table";

                    // Adapters name result sets "Table", "Table1", "Table2", and so on. For
                    // tableNames {"Head","Line","Tax"} the mappings are Table→Head, Table1→Line
                    // and Table2→Tax.
                    for (int i = 0; i < tableNames.Length; i++)
                    {
                        String currentTableName = i == 0 ? tableBaseName : tableBaseName + i;
                        adapter.TableMappings.Add(currentTableName, tableNames[i]);
                    }
                    adapter.Fill(dataSet);
                }
            }
        }

        /// <summary>
        /// Single-table fills delegate to the backend.
        /// </summary>
        public void FillDataset(IDbCommand command, DataSet dataSet, string tableName)
        {
            _ObjMyDb.FillDataset( command, dataSet, tableName);
        }

        public void FillDataset(IDbConnection connection, IDbCommand command, DataSet dataSet, string tableName)
        {
            _ObjMyDb.FillDataset( connection, command, dataSet, tableName);
        }

        public void FillDataset(IDbTransaction transaction, IDbCommand command, DataSet dataSet, string tableName)
        {
            if (transaction == null) throw new ArgumentNullException("transaction");
            if (transaction != null && transaction.Connection == null) throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");
            // Checks the transaction and then loads through db with the transaction's own
            // connection.
            FillDataset(transaction, transaction.Connection, command, dataSet, tableName);
        }

        /// <summary>
        /// Refer Database.fillDataset. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        private void FillDataset(IDbTransaction transaction, IDbConnection connection, IDbCommand command, DataSet dataSet, string tableName)
        {
            if (transaction == null) throw new ArgumentNullException("transaction");
            if (transaction != null && transaction.Connection == null) throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");
            if (dataSet == null) throw new ArgumentNullException("dataSet");
            // Loads through db; see the note on the db field.
            db.LoadDataSet((DbCommand)command, dataSet, tableName, (DbTransaction)transaction);
        }

        public void FillDataSetByIDWithBlank(IDbCommand command, DataSet dataSet, string tableName, string factTableField, string factTableID)
        {
            // Backend fill that also adds a blank row when the id matches nothing.
            _ObjMyDb.FillDataSetByIDWithBlank( command, dataSet, tableName, factTableField, factTableID);
        }

        /// <summary>
        /// Refer Database.FillDatasetByID. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        private void FillDatasetByID(DataSet ds, IDbConnection cnn, IDbTransaction t, string factTableField, string factTableId, int includeExclude, string[] tableList)
        {
            if (cnn == null) throw new ArgumentNullException("connection");
            if (ds == null) throw new ArgumentNullException("dataSet");
            if (factTableId == null || factTableId == string.Empty)
            {
                ds.Clear();
            }
            else
            {
                // Remove Right most two character, those will Add While retrieving record.
                string subStringfactTableField = factTableField.Substring(0, factTableField.Length - 2);

                // Constraints are turned off so tables can be loaded one at a time without
                // relation checks failing midway. This method does not turn them back on.
                ds.EnforceConstraints = false;

                try
                {
                    string commandText;
                    int i = 0;
                    string tableRow;
                    foreach (DataTable tbl in ds.Tables)
                    {
                        i = i + 1;
                        tableRow = "Table" + i.ToString();

                        #region AddNewBlank or Filldataset which is to be Skipped

                        // With includeExclude = 1 only the listed tables are loaded; any other
                        // value loads every table except the listed ones. Names match
                        // case-insensitively, and a null list loads all tables.
                        if (tableList != null)
                        {
                            bool isfind = false;
                            //Fill only the tables in the tablelist
                            if (includeExclude == 1)
                            {
                                foreach (string strTableName in tableList)
                                {
                                    if (tbl.TableName.ToString().ToLower() == strTableName.ToLower())
                                    { isfind = true; }
                                }
                                if (!isfind)
                                { continue; }

                            }
                            //Fill all the tables excluding the tables in the tablelist
                            else
                            {
                                foreach (string strTableName in tableList)
                                {
                                    if (tbl.TableName.ToString().ToLower() == strTableName.ToLower())
                                    { isfind = true; }
                                }
                                if (isfind)
                                { continue; }
                            }
                        }
                        #endregion

                        // LogMast gets a single row. It prefers an entry whose facttblName matches
                        // the field stem; because SQL Server sorts NULL lowest, ordering by
                        // facttblname descending puts a matching name ahead of a NULL one.
                        if (tbl.TableName.ToLower() == "logmast")
                        {
                            commandText = string.Empty;
                            foreach (DataColumn col in tbl.Columns)
                            {
                                if (col.ColumnName.ToLower() == "cdt") { continue; }
                                else
                                    commandText += "," + col.ColumnName;
                            }
                            // Remove "," at the first position used to concat.
                            commandText = commandText.Substring(1);

                            commandText = "select top 1 " + commandText + " from logmast " + Settings.dbNoLockString + "  where facttableid=@FactTableId";
                            commandText = commandText + " and (facttblName='" + subStringfactTableField + "' or facttblName is null) order by facttblname desc";
                        }
                        else
                        {
                            #region MyRegion
                            // In VPN-update mode the query lists only writable, non-"cdt" columns.
                            // Otherwise it uses select *. Both forms need the table to have R and
                            // SlNo columns.
                            if (Settings.companyInfo.IsVPNUpdate)
                            {
                                commandText = string.Empty;
                                foreach (DataColumn col in tbl.Columns)
                                {
                                    if (col.ReadOnly) { continue; }
                                    if (col.ColumnName.ToLower() == "cdt")
                                    { continue; }
                                    else
                                        commandText += "," + col.ColumnName;
                                }
                                // Remove "," at the first position used to concat.
                                commandText = commandText.Substring(1);
                                // Rows with R = 5 are excluded, so copies marked by
                                // fillRstateForDeleted are not read back.
                                commandText = "select " + commandText + " from " + tbl.TableName.ToString() + Settings.dbNoLockString + "  where " + factTableField + "=@FactTableId and r<>5 order by SlNo ";
                            }
                            else
                            {
                                commandText = "select * from " + tbl.TableName.ToString() + Settings.dbNoLockString + "  where " + factTableField + "=@FactTableId and r<>5 order by SlNo ";
                            }
                            #endregion
                        }

                        DbCommand myCmd = getSqlStringCommand(commandText);
                        // The id is sent as a string parameter, never concatenated into the SQL.
                        addInParameter(myCmd, "@FactTableId", DbType.String, factTableId);
                        myCmd.CommandTimeout = 100000;
                        // Goes through the backend's FillDataset(connection, command, ...)
                        // overload.
                        FillDataset(cnn, myCmd, ds, tbl.TableName);
                        if (tbl.Rows.Count == 0)
                        {
                            DataRow dr = tbl.NewRow();
                            // The blank row for the log tables carries FactTableId and the
                            // upper-cased stem, for example "SALE". Any other table gets
                            // factTableField set to the id, unless its own name equals the field
                            // name.
                            if (tbl.TableName.ToLower() == "logmast" || tbl.TableName.ToLower() == "logdet")
                            {
                                dr["FactTableId"] = factTableId;
                                dr["FactTblname"] = subStringfactTableField.ToUpper();
                            }
                            else if (tbl.TableName.ToLower() != factTableField.ToLower())
                            {
                                dr[factTableField] = factTableId;
                            }
                            tbl.Rows.Add(dr);
                        }
                    }
                }
                catch (Exception e)
                {
                    /// Since data row binding strucked when creating the object of exception and exception is send
                    /// to client and logged in client. That is why exception object created after data row corretion.
                    throw new Common.DALException("Error Retriving Data", e, ds);
                }
            }
        }

        /// <summary>
        /// Refer Database.FillDatasetByID. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public void FillDatasetByID(DataSet ds, IDbTransaction t, string factTableField, string factTableId)
        {
            _ObjMyDb.FillDatasetByID(ds, t, factTableField, factTableId);
        }

        /// <summary>
        /// Refer Database.FillDatasetByID. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public void FillDatasetByID(DataSet ds, IDbConnection c, string factTableField, string factTableId)
        {
            _ObjMyDb.FillDatasetByID(ds, c, factTableField, factTableId);
        }

        /// <summary>
        /// Refer Database.FillDatasetByID. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public void FillDatasetByID(DataSet ds, IDbConnection c, string factTableField, string factTableId, int includeExclude, string[] tableList)
        {
            _ObjMyDb.FillDatasetByID(ds, c, factTableField, factTableId, includeExclude, tableList);
        }

        /// <summary>
        /// For Modify entries, keeps the pre-edit version of each row. Copies go into a parallel
        /// DataSet under new ids (R = 1 for edited rows, R = 4 for deleted ones), and the live
        /// rows' BID points at their copy. Add entries return at once.
        /// </summary>
        private void TrackUpdateBackId(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName, RelationData RelationDs)
        {
            if (entry != EntryEnum.Modify)
            { return; }
            // dummyDs is the same object as ds, so PerformLogData receives one table as both its
            // old and new argument.
            DataSet dummyDs = ds;
            DataSet trackIdDs = dummyDs.Clone();
            dummyDs.EnforceConstraints = false;
            foreach (DataTable tbl in dummyDs.Tables)
            {
                // The extra oldID column holds each copy's former key so child rows can be
                // re-pointed below.
                DataColumn dc = new DataColumn("oldID", typeof(string));
                trackIdDs.Tables[tbl.TableName].Columns.Add(dc);
                PerformLogData(tbl, ds.Tables[tbl.TableName], trackIdDs.Tables[tbl.TableName]);
                // Making oldid read-only keeps it out of the column list that the private
                // UpdateDataset sends to the database.
                trackIdDs.Tables[tbl.TableName].Columns["oldid"].ReadOnly = true;
            }

            if ((RelationData)RelationDs != null)
            {
                // Each relation row names a child table, a sub-child table and the sub-child's
                // foreign-key column. If child "Sale" has a copy with oldid "S1" and new key "S9",
                // every sub-child row whose foreign key is "S1" becomes "S9", read from column
                // "Sale" + "id".
                foreach (DataRow drRelation in RelationDs.Tables[0].Rows)
                {
                    string strChildTablename = drRelation["child"].ToString();
                    DataTable childDatatable = trackIdDs.Tables[strChildTablename];
                    DataTable subChildDataTable = trackIdDs.Tables[drRelation["subchild"].ToString()];
                    string subChildFKname = drRelation["SubChildForeignKey"].ToString();

                    foreach (DataRow SubChildDatarow in subChildDataTable.Rows)
                    {
                        DataRow[] selectRow = childDatatable.Select("oldid='" + SubChildDatarow[subChildFKname].ToString() + "'");
                        if (selectRow.Length != 0)
                        {
                            SubChildDatarow[subChildFKname] = selectRow[0][strChildTablename + "id"].ToString();
                        }
                    }
                }
            }
            // Writes the copies through the public UpdateDataset(DataSet, EntryEnum,
            // IDbTransaction, string, string), which delegates to the backend.
            UpdateDataset(trackIdDs, entry, t, factTableName, factTableIdFieldName);
        }

        /// <summary>
        /// Refer Database.TrackUpdateBackId. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        private void TrackUpdateBackId(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName)
        {
            // Does not call the six-argument TrackUpdateBackId. It delegates to the public
            // TrackUpdate with no relation data.
            TrackUpdate(ds, entry, t, factTableName, factTableIdFieldName, null);
        }

        /// <summary>
        /// Refer Database.TrackUpdate. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public void TrackUpdate(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName, RelationData RelationDs)
        {
            _ObjMyDb.TrackUpdate(ds, entry, t, factTableName, factTableIdFieldName, RelationDs);
        }

        /// <summary>
        /// Refer Database.TrackUpdate. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public void TrackUpdate(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName, RelationData RelationDs, string UserID)
        {
            _ObjMyDb.TrackUpdate(ds, entry, t, factTableName, factTableIdFieldName, RelationDs, UserID);
        }

        /// <summary>
        /// Refer Database.TrackUpdate. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public void TrackUpdate(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName)
        {
            _ObjMyDb.TrackUpdate(ds, entry, t, factTableName, factTableIdFieldName);
        }

        /// <summary>
        /// Refer Database.TrackUpdate. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public void TrackUpdate(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string strUserID, string strMID, string strLocID, string strPhID)
        {
            _ObjMyDb.TrackUpdate(ds, entry, t, factTableName, strUserID, strMID, strLocID, strPhID);
        }

        /// <summary>
        /// Copies rows of oldtbl into modifiedTbl under freshly generated keys. Each copy holds the
        /// row's Original values, R = 1 and the former key in oldID. The matching live row in
        /// newtbl gets BID set to the new key. The table must have a primary key, and the original
        /// Deleted rows are skipped here.
        /// </summary>
        private void PerformLogData(DataTable oldtbl, DataTable newtbl, DataTable modifiedTbl)
        {
            string factTablePk = oldtbl.PrimaryKey[0].ColumnName.ToString().ToLower();
            foreach (DataRow dr in oldtbl.Rows)
            {
                if (dr.RowState == System.Data.DataRowState.Deleted)
                { continue; }
                string oldFactTablePk = string.Empty;
                string newFactTablePk = Utility.GenerateId(oldtbl.TableName);

                DataRow newdr = modifiedTbl.NewRow();

                // Rows without an Original version, such as newly added rows, get no copy.
                if (!dr.HasVersion(DataRowVersion.Original))
                { continue; }
                foreach (DataColumn dc in oldtbl.Columns)
                {
                    if (dc.ToString().ToLower() == "oldid")
                    {
                        // A user column named oldId would clash with the tracking column added by
                        // TrackUpdateBackId, so it is rejected.
                        throw new Exception("Please don't give oldId field Name");
                    }
                    newdr[dc.ToString()] = dr[dc, DataRowVersion.Original];
                    if (dc.ToString().ToLower() == factTablePk)
                    {
                        oldFactTablePk = dr[dc].ToString();
                        newdr[dc.ToString()] = newFactTablePk;
                    }
                    // oldID is rewritten on every column pass and holds the old key once the key
                    // column has been visited.
                    newdr["oldID"] = oldFactTablePk;
                }
                newdr["R"] = 1;
                modifiedTbl.Rows.Add(newdr);

                // Find needs newtbl to have a primary key. A live row that is missing or deleted
                // gets no BID.
                DataRow newtblDr = newtbl.Rows.Find(oldFactTablePk);
                if (newtblDr != null)
                {
                    if (newtblDr.RowState == System.Data.DataRowState.Deleted)
                    { ; }
                    else
                        newtblDr["BID"] = newFactTablePk;
                }
            }
            // Deleted rows are read from a copy. RejectChanges turns them back into readable rows
            // in that copy only, and each one is copied with a new key and R = 4.
            DataTable deleteTable = oldtbl.GetChanges(DataRowState.Deleted);
            if (deleteTable != null)
            {
                deleteTable.RejectChanges();
                foreach (DataRow dr in deleteTable.Rows)
                {

                    DataRow newdr = modifiedTbl.NewRow();
                    string newFactTablePk = Utility.GenerateId(deleteTable.TableName);
                    foreach (DataColumn dc in deleteTable.Columns)
                    {
                        if (dc.ColumnName.ToString().ToLower() == deleteTable.PrimaryKey[0].ColumnName.ToString().ToLower())
                        {
                            newdr[dc.ColumnName] = newFactTablePk;
                        }
                        else
                        {
                            newdr[dc.ColumnName] = dr[dc.ColumnName];
                        }
                    }
                    newdr["R"] = 4;
                    modifiedTbl.Rows.Add(newdr);
                }
            }
        }

        public void UpdateDataForHO(DataSet dataForHoDS, EntryEnum entry, IDbTransaction t, string factTableName, string factTableNameId)
        {
            // Both HO update paths delegate to the backend.
            _ObjMyDb.UpdateDataForHO(dataForHoDS, entry, t, factTableName, factTableNameId);
        }

        /// <summary>
        /// Writes an XML snapshot of oldDS, with schema, to a log table. This happens only in
        /// VPN-update mode or when configuration value "#CM644" for the user equals 1. The first
        /// row of the fact table in newDS supplies the TNo, Mid, LocId and PhId values.
        /// </summary>
        private void UpdateBackLogForHO(DataSet oldDS, DataSet newDS, string logTblId, string logTblName, EntryEnum entry, IDbTransaction t, string strEdt, string strUserID, string factTableName, string logDesc)
        {
            ConfigMastDB cfgDB = new ConfigMastDB(_loginModel);
            double cloudantiTampering = cfgDB.getConfigNByID("#CM644", strUserID);
            if (Settings.companyInfo.IsVPNUpdate || cloudantiTampering == 1)
            {
                DataSet backLogDs = new DataSet();
                backLogDs.Tables.Add(logTblName);
                backLogDs.Tables[0].Columns.Add(logTblName + "id", typeof(string));
                backLogDs.Tables[0].Columns.Add("factid", typeof(string));
                backLogDs.Tables[0].Columns.Add("EDt", typeof(DateTime));
                backLogDs.Tables[0].Columns.Add("Mid", typeof(string));
                backLogDs.Tables[0].Columns.Add("xmlds", typeof(string));
                backLogDs.Tables[0].Columns.Add("LocId", typeof(string));
                backLogDs.Tables[0].Columns.Add("PhID", typeof(string));
                backLogDs.Tables[0].Columns.Add("FactTblName", typeof(string));
                backLogDs.Tables[0].Columns.Add("TNo", typeof(string));
                backLogDs.Tables[0].Columns.Add("uid", typeof(string));
                backLogDs.Tables[0].Columns.Add("LogDesc", typeof(string));

                // The fact row's id column is assumed to be factTableName + "id", and newDS must
                // contain at least one row in that table.
                string factTableIdFieldName = factTableName + "id";
                DataRow dr = newDS.Tables[factTableName].Rows[0];
                string id = dr[factTableIdFieldName].ToString();
                string tno = dr["TNo"].ToString();
                string mid = dr["mid"].ToString();
                string locid = dr["LocId"].ToString();
                string phid = dr["PhId"].ToString();
                // The snapshot goes through a temporary file so that WriteXml can include the
                // schema, and the text is then passed through Utility.CleanString.
                string myStreamFilename = System.IO.Path.GetTempFileName();
                oldDS.WriteXml(myStreamFilename, XmlWriteMode.WriteSchema);
                string xmlOldDSString = Utility.CleanString(System.IO.File.OpenText(myStreamFilename).ReadToEnd());

                backLogDs.Tables[0].Rows.Add(new object[] { logTblId, id, strEdt, mid, xmlOldDSString, locid, phid, factTableName, tno, strUserID, logDesc });
                // The one-row log DataSet is written through the backend, keyed on logTblName +
                // "Id".
                UpdateDataPForHO(backLogDs, entry, t, logTblName, logTblName + "Id");

            }
        }

        public void UpdatePhotoSignForHO(DataSet oldDS, DataSet newDS, string logTblId, string logTblName, EntryEnum entry, IDbTransaction t, string strEdt, string strUserID, string factTableName, string logDesc)
        {
            _ObjMyDb.UpdatePhotoSignForHO(oldDS, newDS, logTblId, logTblName, entry, t, strEdt, strUserID, factTableName, logDesc);
        }

        public void UpdateDataPForHO(DataSet dataPForHoDS, EntryEnum entry, IDbTransaction t, string factTableName, string factTableNameId)
        {
            _ObjMyDb.UpdateDataPForHO(dataPForHoDS, entry, t, factTableName, factTableNameId);
        }

        public void sendDataPForHO()
        {
            // Delegates the actual sending to the backend.
            _ObjMyDb.sendDataPForHO();
        }

        /// <summary>
        /// Refer Database.postanyway. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public void postanyway(DataSet ds, EntryEnum entry)
        {
            // Backend posting regardless of checks; the meaning of entry is defined there.
            _ObjMyDb.postanyway(ds, entry);
        }

        /// <summary>
        /// Refer Database.postanyway. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public void postanyway(DataSet ds, EntryEnum entry, string connectionString)
        {
            _ObjMyDb.postanyway(ds, entry, connectionString);
        }
        ///<summary>
        ///posting Entry Mode
        /// </summary>
        /// <param name="entryModeDS">entryMode Dataset</param>
        /// <param name="entry">Add/Modify</param>
        /// <param name="factTableName">Master Table Name Eg. smentryFlag</param>
        public bool postEntryMode(DataSet entryModeDS, string factTableName, EntryEnum entry)
        {
            // Delegates; returns the backend's result.
            return _ObjMyDb.postEntryMode(entryModeDS, factTableName, entry);
        }

        /// <summary>
        /// Function to set Suspect Record Approved Flag that help in filtering the suspect records
        /// </summary>
        /// <param name="ds">Updated ds</param>
        /// <param name="entry">entry mode "Add" or "Modify</param>
        private void fillSendApproveFlag(DataSet ds, EntryEnum entry)
        {
            foreach (DataTable dt in ds.Tables)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    if(entry== EntryEnum.Add)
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

        public void ProposedUpdate(DataSet ds, EntryEnum entry, IDbTransaction t)
        {
            // Proposal updates are done by the backend.
            _ObjMyDb.ProposedUpdate(ds, entry, t);
        }

        /// <summary>
        /// Copies every current row of oldtbl into modifiedTbl under a new generated key, and puts
        /// the former key in the copy's BID. This is the reverse of PerformLogData, where BID on
        /// the live row points to the copy. Deleted rows have no Current version and are skipped.
        /// </summary>
        private void PerformProposedData(DataTable oldtbl, DataTable newtbl, DataTable modifiedTbl)
        {
            string factTablePk = oldtbl.PrimaryKey[0].ColumnName.ToString().ToLower();
            foreach (DataRow dr in oldtbl.Rows)
            {
                string oldFactTablePk = string.Empty;
                string newFactTablePk = Utility.GenerateId(oldtbl.TableName);

                DataRow newdr = modifiedTbl.NewRow();

                if (!dr.HasVersion(DataRowVersion.Current))
                { continue; }
                foreach (DataColumn dc in oldtbl.Columns)
                {
                    newdr[dc.ToString()] = dr[dc, DataRowVersion.Current];
                    if (dc.ToString().ToLower() == factTablePk)
                    {
                        oldFactTablePk = dr[dc].ToString();
                        newdr[dc.ToString()] = newFactTablePk;
                    }
                }
                newdr["BID"] = oldFactTablePk;
                modifiedTbl.Rows.Add(newdr);
            }
        }

        /// <summary>
        /// Refer Database.CreateCommand. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        private IDbCommand CreateCommand(IDbConnection connection, string spName, params string[] sourceColumns)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (spName == null || spName.Length == 0) throw new ArgumentNullException("spName");
            return db.GetStoredProcCommandWithSourceColumns(spName, sourceColumns);
        }

        /// <summary>
        /// Refer Database.addInParameter. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public void addInParameter(DbCommand command, string name, DbType dbType)
        {
            // The parameter helpers delegate to the backend, which adds the parameters to the
            // given command.
            _ObjMyDb.addInParameter( command, name, dbType);
        }

        /// <summary>
        /// Refer Database.addInParameter. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public void addInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            _ObjMyDb.addInParameter( command, name, dbType, value);
        }

        /// <summary>
        /// Refer Database.addInParameter. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public void addInParameter(DbCommand command, string name, DbType dbType, string sourceColumn, DataRowVersion sourceVersion)
        {
            _ObjMyDb.addInParameter(command, name, dbType, sourceColumn, sourceVersion);
        }

        /// <summary>
        /// Refer Database.addOutParameter. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public void addOutParameter(DbCommand command, string name, DbType dbType, int size)
        {
            _ObjMyDb.addOutParameter( command, name, dbType, size);
        }

        /// <summary>
        /// Refer Database.addParameter. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public void addParameter(DbCommand command, string name, DbType dbType, ParameterDirection direction, string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            _ObjMyDb.addParameter( command, name, dbType, direction, sourceColumn, sourceVersion, value);
        }

        /// <summary>
        /// Refer Database.addParameter. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public void addParameter(DbCommand command, string name, DbType dbType, int size, ParameterDirection direction, bool nullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            _ObjMyDb.addParameter(command, name, dbType, size, direction, nullable, precision, scale, sourceColumn, sourceVersion, value);
        }

        public void setParameterValue(DbCommand command, string parameterName, object value)
        {
            _ObjMyDb.setParameterValue(command, parameterName, value);
        }

        /// <summary>
        /// Commands come from the backend, so they match its provider.
        /// </summary>
        public DbCommand getSqlStringCommand(string query)
        {
            return _ObjMyDb.getSqlStringCommand(query);
        }

        public object getParameterValue(DbCommand command, string name)
        {
            return _ObjMyDb.getParameterValue( command, name);
        }

        /// <summary>
        /// Refer Database.getStoredProcCommand. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public DbCommand getStoredProcCommand(string storedProcedureName)
        {
            return _ObjMyDb.getStoredProcCommand(storedProcedureName );
        }

        /// <summary>
        /// Refer Database.getStoredProcCommand. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public DbCommand getStoredProcCommand(string storedProcedureName, params object[] parameterValues)
        {
            return _ObjMyDb.getStoredProcCommand(storedProcedureName, parameterValues);
        }

        /// <summary>
        /// Refer Database.getStoredProcCommand. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public DbCommand getStoredProcCommandWithSourceColumns(string storedProcedureName, params string[] sourceColumns)
        {
            return _ObjMyDb.getStoredProcCommandWithSourceColumns(storedProcedureName, sourceColumns);
        }

        /// <summary>
        /// Enterprise Library lookup of the default database. Errors are rethrown with the original
        /// message and inner exception, but the caught exception itself is not kept.
        /// </summary>
        private Database CreateDataBase()
        {
            try
            {
                return DatabaseFactory.CreateDatabase();
            }
            catch (Exception e)
            {
                 throw new Exception(e.Message, e.InnerException);
            }
        }
        /// <summary>
        /// Same as the previous overload, for a named configuration entry.
        /// </summary>
        private Database CreateDataBase(string keyValue)
        {
            try
            {
                return DatabaseFactory.CreateDatabase(keyValue);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }
        /// <summary>
        /// Writes or overwrites the per-user "Temp..." entry in the exe config and then creates the
        /// database from that entry. Two users therefore never share a key, but repeated calls for
        /// one user replace the same entry.
        /// </summary>
        private Database CreateDataBase(string provider, string connectionString)
        {
            try
            {
                string keyName = AddConnectionKey(connectionString, provider, _loginModel);
                return DatabaseFactory.CreateDatabase(keyName);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e.InnerException);
            }
        }
        
        /// <summary>
        /// Refer Database.CreateConnection. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public IDbConnection CreateConnection()
        {
            // The connection, adapter and date helpers come from the backend.
            return _ObjMyDb.CreateConnection();
        }
        
        /// <summary>
        /// Refer Database.getDataAdapter. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public IDbDataAdapter GetDataAdapter()
        {
            return _ObjMyDb.GetDataAdapter();
        }

        /// <summary>
        /// Refer Database.GetConnection. For Internal Use. Use Access modifiers can be changed, if you perform with required Code.
        /// </summary>
        public IDbConnection GetConnection()
        {
            return _ObjMyDb.GetConnection();
        }
        /// <summary>
        /// To Get the Database Name From Connection pool
        /// </summary>
        public String getDataBaseName()
        {
            string myDatabaseName = String.Empty;
            // The connection is disposed after its Database name is read.
            using (DbConnection dummyCon = (DbConnection)GetConnection())
            {
                myDatabaseName = dummyCon.Database;
            }
            return myDatabaseName;
        }
        /// <summary>
        /// To Get the Database Source From Connection pool
        /// </summary>
        public String getDataSourceName()
        {
            string myDataSource = "";
            string cloudAppID, cloudPridalinCustID;
            // For a cloud entry this rebuilds "Cloud\app\customer" from the parsed ids, so a
            // trailing "LINK" part is dropped. This check may also set the link-app and
            // isAppCustIdSet flags.
            if (isCloudClient(out cloudAppID, out cloudPridalinCustID, _loginModel))
            {
                myDataSource = "Cloud\\" + cloudAppID + "\\" + cloudPridalinCustID;
            }
            else
            {
                using (DbConnection dummyCon = (DbConnection)GetConnection())
                {
                    myDataSource = dummyCon.DataSource;
                }
            }
            return myDataSource;
        }
        ///<summary> Getting Date Time </summary>
        public DateTime GetEntrydt()
        {
            return _ObjMyDb.GetEntrydt();
        }
        public DateTime GetEntrydt(IDbConnection myconnection)
        {
            return _ObjMyDb.GetEntrydt( myconnection);
        }

        /// <summary>
        /// Modify Connection String Time out
        /// </summary>
        /// <param name="connectionString">Connection String Want to pass</param>
        /// <param name="newTimeout">Time out seg Wants in Add</param>
        public String modifyTimeout(string connectionString, String newTimeout)
        {
            return _ObjMyDb.modifyTimeout(connectionString, newTimeout);
        }

        /// <summary>
        /// Validates a configured connection and records it as the active one in DBConnectionInfo,
        /// which getDefaultProviderName later reads. It throws when the key is missing or the
        /// connection cannot be opened, and returns true otherwise.
        /// </summary>
        public static bool setActiveConnection(string connectionKey, LoginModel loginModel)
        {
            string ConnSource = "";
            bool isCloudCon = false;
            bool isFileCon = false;

            if (ConfigurationManager.ConnectionStrings[connectionKey] == null)
            {
                throw new Exception(connectionKey + " Not found in app.config file");
            }

            Microsoft.Practices.EnterpriseLibrary.Data.Database ConDB = DatabaseFactory.CreateDatabase(connectionKey);
            DbConnection ConDBCon = ConDB.CreateConnection();
            // The raw configured source is inspected, without opening a connection, to see whether
            // it is a cloud or file entry.
            if (ConDBCon.DataSource.ToUpper().StartsWith("CLOUD"))
            {
                isCloudCon = true;
                ConnSource = ConDBCon.DataSource;
            }
            if (ConDBCon.DataSource.ToUpper().StartsWith("FILE"))
            {
                isFileCon = true;
                ConnSource = ConDBCon.DataSource;
            }

            DataBase myDb = new DataBase(connectionKey, loginModel);

            string ConString;
            string ConDataSource;
            string ConDataBase;
            string newConString;
            using (DbConnection dbCon = (DbConnection)myDb.CreateConnection())
            {
                ConString = dbCon.ConnectionString;
                ConDataSource = dbCon.DataSource;
                ConDataBase = dbCon.Database;

                // Cloud entries keep the configured "Cloud\..." text as their source. File and
                // plain entries take the backend connection's actual DataSource.
                if ((!isCloudCon) || isFileCon)
                {
                    ConnSource = ConDataSource;
                }

                // Only the test connection uses the 1200 timeout. The unmodified ConString is what
                // gets stored below.
                newConString = myDb.modifyTimeout(ConString, "1200");

                try
                {
                    dbCon.ConnectionString = newConString;
                    // Opening is only a connectivity test. The finally block closes the connection
                    // whether or not it succeeded.
                    dbCon.Open();
                }
                catch (Exception ex)
                {
                    throw new Exception("Please check  applicaion config file [exe.config] " + ex.Message);
                }
                finally { dbCon.Close(); }
            }
            DBConnectionInfo.setDBConnectionInfoInstance(connectionKey, ConString, ConnSource, ConDataBase);
            return true;
        }

        /// <summary>
        /// To Add Dynamic Connection in Application.
        /// </summary>
        /// <param name="connectionString">Connection string which is to be add as a new instance</param>
        /// <param name="strProviderName">Database type</param>
        public static string AddConnectionKey(string connectionString, string strProviderName, LoginModel loginModel)
        {
            // The key is "Temp" plus the user id with '#' replaced by 'S'. For user "#U12" it is
            // "TempSU12".
            String myKeyName = "Temp" + loginModel.UserId.Replace('#', 'S');
            return AddConnectionKey(myKeyName, connectionString, strProviderName);
        }
        /// <summary>
        /// Adds or overwrites a connection string in the entry executable's config file and
        /// refreshes the section, so ConfigurationManager sees it at once. An empty provider
        /// defaults to System.Data.SqlClient. The key name is returned.
        /// </summary>
        public static string AddConnectionKey(string keyName, string connectionString, string strProviderName)
        {
            string exePath = System.Reflection.Assembly.GetEntryAssembly().Location;
            var currentconfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(exePath);
            ////Write the new connection strings for temporay connection.
            var cs = (currentconfig.GetSection("connectionStrings")
                        as System.Configuration.ConnectionStringsSection);
            ////Add New Connection String
            if (string.IsNullOrEmpty(strProviderName))
            {
                strProviderName = "System.Data.SqlClient";
            }

            if (cs.ConnectionStrings[keyName] == null)
            {
                ConnectionStringSettings csettring = new ConnectionStringSettings(keyName, connectionString, strProviderName);
                cs.ConnectionStrings.Add(csettring);
                cs.SectionInformation.ForceSave = true;
            }
            else
            {
                cs.ConnectionStrings[keyName].ConnectionString = connectionString;
                cs.ConnectionStrings[keyName].ProviderName = strProviderName;
                cs.ConnectionStrings[keyName].Name = keyName;

            }
            // Saving changes the config file on disk, so the entry persists across runs until
            // overwritten.
            currentconfig.Save();
            ConfigurationManager.RefreshSection("connectionStrings");
            return keyName;
        }

        /// <summary>
        /// To get the provider Name default (SqlClient)
        /// </summary>
        public static string getDefaultProviderName()
        {
            // Uses the provider of the entry recorded by setActiveConnection. Before that call, or
            // when the entry has no provider, it falls back to System.Data.SqlClient.
            ConnectionStringSettings defaultDB = DBConnectionInfo.Instance == null ? null : ConfigurationManager.ConnectionStrings[DBConnectionInfo.Instance.KeyName];
            return defaultDB == null || string.IsNullOrEmpty(defaultDB.ProviderName) ? "System.Data.SqlClient" : defaultDB.ProviderName;
        }

        /// <summary>
        /// To get the provider Name
        /// </summary>
        public static string getProviderName(DatabaseTypeEnum providerEnum)
        {
            // Every value other than SqlServer maps to System.Data.OracleClient.
            string provider = String.Empty;
            if (providerEnum == DatabaseTypeEnum.SqlServer)
            {
                provider = "System.Data.SqlClient";
            }
            else
            {
                provider = "System.Data.OracleClient";
            }
            return provider;
        }

        /// <summary>
        /// Get the trancation No 
        /// </summary>
        /// <param name="ds">Main Dataset</param>
        /// <param name="entry">Entry type</param>
        /// <param name="eDt">ent date to be set</param>
        /// <param name="strTNo">tran NO to be set</param>
        private void fillEdtTNo(DataSet ds, EntryEnum entry, DateTime eDt, string strTNo)
        {
            fillEdtTNo(ds, entry, eDt, strTNo, null);
        }
        /// <summary>
        /// Stamps phid, EDT and TNO on every non-deleted row, except in HISTMAST, HISTDET and
        /// DIGITRAN. Each remaining table must have those three columns.
        /// </summary>
        private void fillEdtTNo(DataSet ds, EntryEnum entry, DateTime eDt, string strTNo, IDbConnection connection)
        {
            // For Add entries with a transaction number, a number that sorts before CompanyDB's
            // last-sent number is replaced by a new one from TranDB. For example, "00045" against
            // a last sent "00050" gets a new number, while an empty number is kept as-is.
            if (strTNo != string.Empty && entry == EntryEnum.Add)
            {
                CompanyDB dummyDB = new CompanyDB(_loginModel);
                String lTNo = connection == null ? dummyDB.getSendTno() : dummyDB.getSendTno(connection);
                if (strTNo.CompareTo(lTNo) < 0)
                {
                    strTNo = connection == null ? TranDB.getTranNo(_loginModel) : TranDB.getTranNoByCon(connection, _loginModel);
                }
            }
            foreach (DataTable dt in ds.Tables)
            {
                if (dt.TableName.ToUpper() == "HISTMAST" || dt.TableName.ToUpper() == "HISTDET" || dt.TableName.ToUpper() == "DIGITRAN")
                {
                    continue;
                }
                foreach (DataRow dr in dt.Rows)
                {
                    if ((dr.RowState == System.Data.DataRowState.Deleted))
                    { continue; }
                    dr["phid"] = Settings.companyInfo.ActivePHID;
                    dr["EDT"] = eDt;
                    dr["TNO"] = strTNo;
                }
            }
        }

        /// <summary>
        /// To Get the Deleted Dataset
        /// </summary>
        /// <param name="ds">Changed Dataset</param>
        //change in original row's R state to 5.
        private void fillRstateForDeleted(DataSet ds)
        {
            DataSet deletedDS = new DataSet();
            DataSet OriginDS = null;
            // No deleted rows leaves ds untouched.
            deletedDS = ds.GetChanges(DataRowState.Deleted);
            if (deletedDS != null)
            {
                OriginDS = deletedDS.Clone();
                foreach (DataTable dt in deletedDS.Tables)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        DataRow dummyDr = OriginDS.Tables[dt.TableName].NewRow();
                        foreach (DataColumn dc in dt.Columns)
                        {
                            if (dc.ColumnName.ToLower() != "r")
                            {
                                dummyDr[dc.ColumnName] = dr[dc.ColumnName, DataRowVersion.Original];
                            }
                            else if (dc.ColumnName.ToLower() == "r")
                            {
                                dummyDr[dc.ColumnName] = 5;
                            }
                        }
                        OriginDS.Tables[dt.TableName].Rows.Add(dummyDr);
                    }
                }
                ds.Merge(OriginDS, false);
            }
        }

        /// <summary>
        /// To Get the Entire Dataset
        /// </summary>
        /// <param name="entryds">Main Dataset</param>
        /// <param name="entry">Entry type</param>
        /// <param name="eDt">ent date to be set</param>
        /// <param name="strTNo">tran NO to be set</param>
        /// <param name="postEDT">if True it post the system date, else it doesnt post  the system date.</param>
        private void prepareDsForUpdation(DataSet entryds, EntryEnum entry, DateTime eDt, string strTNo, Boolean postEDT)
        {
            prepareDsForUpdation(entryds, entry, eDt, strTNo, postEDT, null);
        }
        /// <summary>
        /// Prepares an entry DataSet for posting. It checks the system date against
        /// Company.lastlogDt, marks copies of deleted rows with R = 5, stamps phid/EDT/TNO when
        /// postEDT is set, and merges those edits back into entryds for non-Add entries.
        /// </summary>
        private void prepareDsForUpdation(DataSet entryds, EntryEnum entry, DateTime eDt, string strTNo, Boolean postEDT, IDbConnection myconnection)
        {
            //Added for setting update flag(E and M) as it it is
            if (entryds.ExtendedProperties.Contains("UpdateFlagAsItIs"))
            {
                fillEdtTNo(entryds, entry, eDt, strTNo, myconnection);
                return;
            }
            // In designer mode, TestDataSet.ShowGrid inspects the DataSet, and posting stops when
            // it reports fields holding empty strings.
            if (ConfigurationManager.AppSettings["DesignerOrUser"] != null && ConfigurationManager.AppSettings["DesignerOrUser"].ToLower() == "designer")
            {
                Common.TestDataSet.canPost = true;
                Common.TestDataSet.errorColMsg = string.Empty;
                Common.TestDataSet.ShowGrid(entryds);
                if (!Common.TestDataSet.canPost)
                    throw new Exception("Cannot post empty string to " + Common.TestDataSet.errorColMsg + " fields.");
            }
            string lastLogCommand = "SELECT Company.lastlogDt FROM Company WHERE R = 0 AND T = 0";
            
            DataSet compLastDs = null;
            if (myconnection == null)
            {
                using (IDbConnection dummyCon = GetConnection())
                {
                    compLastDs = ExecuteDataset(dummyCon, CommandType.Text, lastLogCommand);
                }
            }
            else
            {
                compLastDs = ExecuteDataset(myconnection, CommandType.Text, lastLogCommand);
            }
            
            // Records that preparation has run. SetUpdateFlagAsItIs and setEntryDate set the same
            // marker.
            if (!entryds.ExtendedProperties.Contains("PrepareDSForUpdation"))
            {
                entryds.ExtendedProperties.Add("PrepareDSForUpdation", true);
            }
            //This line of code is becase in update command suppose if from the main form the datset is send it will update all records(old and new)
            //if old record is taken from it for modify mode it will update only the changed record in db. 

            // IN MAIN FORM ADD MODE (FULL DS WITH NEW RECORD), MODIFY MODE  (GETCHANGES OF FULL DS)
            // IN RECEPTION  ADD MODE (MIN DS WITH NEW RECORD), MODIFY MODE (FULL DS WITH 5 AS R STATE RECORD)
            DataSet changeds;
            // Add uses the DataSet itself, so edits land directly in entryds. Other entries work
            // on GetChanges, a copy, which is merged back at the end.
            if (entry == EntryEnum.Add)
            {
                changeds = entryds;
            }
            else
            {
            changeds = entryds.GetChanges();
            }
            if (changeds != null)
            {
                object currentSysDate = myconnection == null ? GetEntrydt() : GetEntrydt(myconnection);
                if (compLastDs != null)
                {
                    // Expects the Company query to return at least one row. If the backend clock
                    // is earlier than the last log date, posting is refused, which stops entries
                    // being saved with a backdated system date.
                    Object lastlogDate = compLastDs.Tables[0].Rows[0]["LastLogDt"];
                    if (lastlogDate != string.Empty && lastlogDate != System.DBNull.Value && lastlogDate != null)
                    {
                        if (DateTime.Parse(currentSysDate.ToString()) < DateTime.Parse(lastlogDate.ToString()))
                            throw new Exception("System Date should not be less than " + lastlogDate.ToString() + "..!Please Check the System Date.");
                    }
                }

                if (strTNo == null)
                {
                    strTNo = string.Empty;
                }

                //Broblem of first solution:  When iam doing Delete OP in recep, full DS is placed without a new record but 5 as R state and have to update so i have createda DS with this record
                fillRstateForDeleted(changeds);//change in original row's R state to 5.

                if (postEDT)
                { fillEdtTNo(changeds, entry, eDt, strTNo, myconnection); }
                if (entry != EntryEnum.Add)
                {
                    // The merge back needs a primary key on the first table to match rows. Without
                    // one, the stamped copy is not merged and entryds keeps its unstamped values.
                    if (entryds.Tables[0].PrimaryKey.Length != 0)
                    {
                        entryds.Merge(changeds);
                    }
                }
            }
        }

        /// <summary>
        /// Refer Database.ResetPhidtoOriginStateForModified. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public void ResetPhidtoOriginStateForModified(DataSet ds, string factTableName, EntryEnum entry)
        {
            _ObjMyDb.ResetPhidtoOriginStateForModified(ds, factTableName, entry);
        }

        public void prepareDsForUpdation(DataSet ds, EntryEnum entry, DateTime eDt, string strTNo)
        {
            _ObjMyDb.prepareDsForUpdation(ds, entry, eDt, strTNo);
        }

        public void prepareDsForUpdation(DataSet ds, EntryEnum entry, DateTime eDt, string strTNo, IDbConnection connection)
        {
            _ObjMyDb.prepareDsForUpdation(ds, entry, eDt, strTNo, connection);
        }
        public void prepareDsForUpdation(DataSet ds, string factTableName, EntryEnum entry)
        {
            _ObjMyDb.prepareDsForUpdation(ds, factTableName, entry);
        }

        public void prepareDsForUpdation(DataSet ds, string factTableName, EntryEnum entry, IDbConnection connection)
        {
            _ObjMyDb.prepareDsForUpdation(ds, factTableName, entry, connection);
        }

        /// <summary>
        /// Refer Database.prepareDsForUpdationWithoutEDT. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public void prepareDsForUpdationWithoutEDT(DataSet ds)
        {
            _ObjMyDb.prepareDsForUpdationWithoutEDT(ds);
        }

        /// <summary>
        /// Reverts a failed update through the backend. The private UpdateDataset calls it before
        /// wrapping the error.
        /// </summary>
        public void rivertUpdateDs(DataSet ds)
        {
            _ObjMyDb.rivertUpdateDs(ds);
        }

        /// <summary>
        /// To Lock some records in different table
        /// </summary>
        private void lockDataset(DataSet sourceDS, string sourceTblName, string sourceTblFieldName, DataSet lockDS, string lockTblName)
        {
            if (sourceDS != null)
            {
                if (lockDS == null)
                {
                    throw new Exception("You cannot pass null value to the lockDS parameter.Please see lockDataset method,pass the new dataset to the lockDS parameter");
                }

                if (!sourceDS.Tables.Contains(sourceTblName))
                {
                    throw new Exception("Invalid '" + sourceTblName + "' Table name.Please see that in lockDataset method,pass the correct sourceTblName value.");
                }

                // The source field name must end in "id", in any case, or the method throws before
                // any query runs.
                if (!sourceTblFieldName.ToLower().EndsWith("id"))
                {
                    throw new Exception("Invalid '" + sourceTblFieldName + "' field name.Please see that in lockDataset method,pass the correct sourceTblFieldName value which ends with 'ID'.");
                }

                if (!sourceDS.Tables[sourceTblName].Columns.Contains(sourceTblFieldName))
                {
                    throw new Exception("Invalid '" + sourceTblFieldName + "' field name in '" + sourceTblName + "' Table.Please see that in lockDataset method,pass the correct sourceTblFieldName value.");
                }

                DataTable lockTbl;
                // All active rows (R = 0, T = 0) of the lock table are read, to learn its key
                // column and that column's type.
                string lockCommand = "SELECT * FROM " + lockTblName + " WHERE R = 0 AND T = 0";
                using (IDbConnection dummyCon = GetConnection())
                {
                    lockTbl = ExecuteDatatable(dummyCon, CommandType.TableDirect, lockCommand);
                }
                string lockTablePKname = string.Empty;
                if (lockTbl != null)
                {
                    if (lockTbl.PrimaryKey.Length != 0)
                    {
                        lockTablePKname = lockTbl.PrimaryKey[0].ColumnName;
                    }
                }

                // Without a declared primary key, the key column is assumed to be lockTblName +
                // "ID".
                if (lockTablePKname == string.Empty) { lockTablePKname = lockTblName + "ID"; }
                if (lockTablePKname != string.Empty && lockTbl.Columns.Contains(lockTablePKname))
                {
                    DataTable lockFilterTbl = new DataTable(lockTblName);
                    lockFilterTbl.Columns.Add(lockTablePKname, lockTbl.Columns[lockTablePKname].DataType);

                    DataColumn[] dcTblPK = new DataColumn[1];

                    //setting the primary key for Lock Table
                    if (lockFilterTbl.Columns.Contains(lockTablePKname))
                    {
                        dcTblPK[0] = lockFilterTbl.Columns[lockTablePKname];
                    }
                    lockFilterTbl.PrimaryKey = dcTblPK;

                    foreach (DataRow dr in sourceDS.Tables[sourceTblName].Rows)
                    {
                        // Empty source values are skipped. A value that appears twice violates the
                        // new table's primary key and throws on Rows.Add.
                        if (dr[sourceTblFieldName] != null && dr[sourceTblFieldName] != System.DBNull.Value && dr[sourceTblFieldName] != string.Empty)
                        {
                            DataRow drLockFilter = lockFilterTbl.NewRow();
                            drLockFilter[lockTablePKname] = dr[sourceTblFieldName];
                            lockFilterTbl.Rows.Add(drLockFilter);
                            // Accept and Set Modified for Update is Mandatory
                            drLockFilter.AcceptChanges();
                            drLockFilter.SetModified();
                        }
                    }
                    // lockDS must not already contain a table with this name, or Tables.Add
                    // throws.
                    lockDS.Tables.Add(lockFilterTbl);// lockDS Made of Useful Data
                }
            }
        }
        
        /// <summary>
        /// Upserts every table of mergeMasterDS into the local database. Each table gets its MERGE
        /// text and an empty schema select stored in its extended properties, and mergeToLocalDB
        /// then runs them in one transaction. Returns true when the last table written affected at
        /// least one row.
        /// </summary>
        public bool MergeMasterData(DataSet mergeMasterDS)
        {
            bool isMerged=false;
            try
            {
                foreach (DataTable dt in mergeMasterDS.Tables)
                {
                    string mergeStat = getMargeStatementUsingTableMaster(dt);
                    // Existing keys are replaced, so the method can be called again on the same
                    // DataSet.
                    if (dt.ExtendedProperties.Contains("MergeStatment"))
                    {
                        dt.ExtendedProperties.Remove("MergeStatment");
                    }
                    dt.ExtendedProperties.Add("MergeStatment", mergeStat);
                    string columns = string.Empty;
                    foreach (DataColumn col in dt.Columns)
                    {
                        columns += col.ColumnName.ToString() + ",";
                    }
                    columns = columns.Remove(columns.Length - 1, 1);
                    string selectStat = "select " + columns + " from " + dt.TableName.ToString() + " where 1=2";
                    if (dt.ExtendedProperties.Contains("selectStat"))
                    {
                        dt.ExtendedProperties.Remove("selectStat");
                    }
                    dt.ExtendedProperties.Add("selectStat", selectStat);
                }

                if (mergeToLocalDB (mergeMasterDS)){ isMerged = true; };
            }
            catch (Exception ex)
            {
                // Any failure, including the DALException already raised by mergeToLocalDB, is
                // wrapped once more with the DataSet attached.
                throw new DALException("Merge Master data Failed !", ex, mergeMasterDS);
            }

            return isMerged;
        }

        /// <summary>
        /// Merge statement for the updated record .
        /// Updation is done for all the columns in the merge statment.
        /// </summary>
        /// <param name="table">Updated table</param>
        /// <returns>Merge Statemment String</returns>
        private string getMargeStatementUsingTableMaster(DataTable table)
        {
            // Builds a SQL Server MERGE keyed on TableName + "ID". For table Item with columns
            // ItemID and Name it produces, apart from spacing: MERGE Item as target USING (VALUES
            // (@ItemID,@Name)) as source (ItemID,Name) ON target.ItemID = source.ItemID WHEN
            // MATCHED THEN UPDATE SET target.ItemID=source.ItemID, target.Name=source.Name WHEN
            // NOT MATCHED THEN INSERT(ItemID,Name) VALUES (source.ItemID, source.Name);
            StringBuilder mergeStatment = new StringBuilder();
            string tablePKName = table.TableName + "ID";
            mergeStatment.Append("MERGE ");
            mergeStatment.Append(table.TableName + " ");
            mergeStatment.Append(" as target USING (VALUES (");
            foreach (DataColumn col in table.Columns)
            {
                // The "@column" names match the parameters that GetInsertCommand(true) creates in
                // mergeToLocalDB.
                mergeStatment.Append("@" + col.ColumnName + ",");
            }
            // Removes the trailing comma after each list. A table with no columns would make this
            // Remove throw.
            mergeStatment.Remove(mergeStatment.Length - 1, 1);
            mergeStatment.Append(")) as source (");
            foreach (DataColumn col in table.Columns)
            {
                mergeStatment.Append(col.ColumnName + ",");
            }
            mergeStatment.Remove(mergeStatment.Length - 1, 1);
            mergeStatment.Append(") ON target." + tablePKName + " = source." + tablePKName + "   WHEN MATCHED THEN UPDATE SET ");
            foreach (DataColumn col in table.Columns)
            {
                mergeStatment.Append(" target." + col.ColumnName + "= source." + col.ColumnName + ",");
            }
            mergeStatment.Remove(mergeStatment.Length - 1, 1);
            mergeStatment.Append(" WHEN NOT MATCHED THEN INSERT(");
            foreach (DataColumn col in table.Columns)
            {
                mergeStatment.Append(col.ColumnName + ",");
            }
            mergeStatment.Remove(mergeStatment.Length - 1, 1);
            mergeStatment.Append(") VALUES (");
            foreach (DataColumn col in table.Columns)
            {
                mergeStatment.Append(" source." + col.ColumnName + ",");
            }
            mergeStatment.Remove(mergeStatment.Length - 1, 1);
            mergeStatment.Append(");");
            return mergeStatment.ToString();
        }

        /// <summary>
        /// Runs each table's stored MERGE once per row through an adapter's InsertCommand, all
        /// inside one transaction on a backend connection. The transaction is committed only after
        /// every table succeeds.
        /// </summary>
        internal bool mergeToLocalDB(DataSet serverDS)
        {
            int effected = 0;
            try
            {
                using (DbConnection ot_SqlConnection = (DbConnection)GetConnection())
                {
                    DbTransaction ot_SqlTransaction = ot_SqlConnection.BeginTransaction();

                    // A second connection serves as the builder's schema source, so its select
                    // does not need the transaction.
                    IDbConnection ot_MyConnection = CreateConnection();

                    foreach (DataTable tbl in serverDS.Tables)
                    {
                        foreach (DataRow dr in tbl.Rows)
                        {
                            // Every row is forced to Added so the adapter sends each one through
                            // InsertCommand, which now runs the MERGE.
                            if (dr.RowState != DataRowState.Added) dr.SetAdded();
                        }

                        DbDataAdapter sqlDataAdapter = (DbDataAdapter)GetDataAdapter();
                        DbCommandBuilder builder = DbProviderFactories.GetFactory(ot_SqlConnection).CreateCommandBuilder(); builder.DataAdapter = sqlDataAdapter;
                        sqlDataAdapter.SelectCommand = (DbCommand)ot_MyConnection.CreateCommand(); sqlDataAdapter.SelectCommand.CommandText = (string)tbl.ExtendedProperties["selectStat"];

                        // Parameters are named after columns, matching the "@column" names in the
                        // MERGE text that replaces the insert text.
                        DbCommand cmd = builder.GetInsertCommand(true);
                        cmd.CommandText = (string)tbl.ExtendedProperties["MergeStatment"];
                        cmd.Connection = ot_SqlConnection;
                        cmd.Transaction = ot_SqlTransaction;
                        cmd.CommandTimeout = 100000;

                        // A fresh adapter holds only the MERGE command, so any row the adapter
                        // would send to UPDATE or DELETE is never present here.
                        DbDataAdapter dataAdapter = (DbDataAdapter)GetDataAdapter();
                        dataAdapter.InsertCommand = cmd;
                        // effected keeps only the count from the last table, so the return value
                        // reflects that table alone.
                        effected = dataAdapter.Update(tbl);
                    }
                    ot_MyConnection.Close();
                    ot_SqlTransaction.Commit();
                    return effected == 0 ? false : true;
                }
            }
            catch (Exception ex)
            {
                // On failure, Commit is never reached and the using block disposes the connection.
                throw new DALException("Merge to local DB Failed !", ex, serverDS);
            }
        }

        /// <summary>
        /// Refer Database.updateDataSetDirect. For Internal Use. Use Access modifiers can be changed, if you perform with required Code review.
        /// </summary>
        public void updateDataSetDirect(DataSet ds, EntryEnum entry, IDbTransaction tran)
        {
            // Direct dataset update done by the backend.
            _ObjMyDb.updateDataSetDirect(ds, entry, tran);
        }

        /// <summary>
        /// Sets the flags so that the update flags of a proposal entry are posted as they are
        /// </summary>
        public static void SetUpdateFlagAsItIs(DataSet ds)
        {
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

        /// <summary>
        /// Stamps the backend's current date into Edt on every non-deleted row of every table,
        /// which must each have an Edt column, and marks the DataSet as prepared.
        /// </summary>
        private void setEntryDate(DataSet ds)
        {
            DateTime entryDt = GetEntrydt();
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                foreach (DataRow dr in ds.Tables[i].Rows)
                {
                    if (dr.RowState == DataRowState.Deleted) { continue; }
                    dr["Edt"] = entryDt;
                }
            }
            if (!ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
            {
                ds.ExtendedProperties.Add("PrepareDSForUpdation", true);
            }
        }

        /// <summary>
        /// False only when a LogMast table holds more than one row. A null DataSet counts as valid.
        /// </summary>
        private bool validateUpdateFlagAsItIsSettings(DataSet ds)
        {
            bool valSettings = true;
            if (ds != null && ds.Tables.Contains("LogMast") && ds.Tables["LogMast"].Rows.Count > 1)
            {
                valSettings = false;
            }
            return valSettings;
        }

        /// <summary>
        /// Fills the shared cache through DataBaseLocal only when it is empty. A value cached
        /// earlier by getEncConStr or getCloudConFromServer is returned without using these
        /// arguments.
        /// </summary>
        public static string getCloudConDbPermit(string strPridalinCustID,string appKey,string userID,string pwd)
        {
            if (string.IsNullOrEmpty(cloudConKey))
            {
                cloudConKey = DataBaseLocal.getCloudConDbPermit(strPridalinCustID, appKey, userID, pwd);
            }
            return cloudConKey;
        }

        /// <summary>
        /// Service base address to which getCloudConFromServer appends "GetConStrByCondi/?data=".
        /// </summary>
        static string baseURL = "http://licensing.example/LicenseService/";

        /// <summary>
        /// Asks the service to check a directory user name and password sent in the query string.
        /// Any non-empty reply counts as valid, since its content is not inspected. Every
        /// exception, including a network failure, returns false.
        /// </summary>
        public static bool validateActiveDirUidPwd(string userID, string pwd)
        {
            bool retVal = false;
            string url = "http://licensing.example/LicenseService/validateADPCredential/?data=";
            try
            {
                string datajsonstr = "{'Username':'" + userID + "','Password':'" + pwd + "'}";
                datajsonstr = Uri.EscapeUriString(datajsonstr);

                url = url + datajsonstr;

                WebRequest requestObjGet = WebRequest.Create(url);
                WebResponse responseObjGet = requestObjGet.GetResponse();
                StreamReader sr = new StreamReader(responseObjGet.GetResponseStream());
                string respStr = sr.ReadToEnd();

                if (!string.IsNullOrEmpty(respStr))
                {
                    retVal = true;
                }
            }
            catch (Exception)
            {
            }
            return retVal;
        }

    }
}
