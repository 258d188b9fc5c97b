/*
 * Moves data between this program and a remote service over WCF net.tcp channels. One address is
 * used for pushing branch payloads and saves, and a derived address is used for pulling values
 * back. Each remote call builds a fresh channel with its own timeouts, makes one call, and closes
 * or aborts the channel in a finally block. Arguments travel as a ParameterTransfer: setVPN_Params
 * sorts an object array into typed arrays, and getVPN_Params later writes the service's results
 * back into the same array in the same order. Outbound rows carry an XML-serialized DataSet that
 * getBrDataSetToSend rebuilds.
 */
using System;
using System.Data;
using Common.Model;
using System.ServiceModel;
using Microsoft.SqlServer.Server;
using SmUtils;
using System.IO;
using System.Configuration;
using System.Management;
using Common;

namespace DataAccess
{
    public class VPN_ServerHelperDB
    {
        /// <summary>
        /// Login context passed with every remote call and used to build DataBase for the local
        /// query.
        /// </summary>
        private LoginModel _loginModel { get; set; }

        public VPN_ServerHelperDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        #region Sending Data From HO
        /// <summary>
        /// Pushes only the first row of the first table. The row's byteData payload is rebuilt into
        /// a DataSet, and its metadata columns go along as separate arguments to UpdateBranchData.
        /// Returns true only when the reply, upper-cased, equals "OK". A null, empty or rowless
        /// DataSet gives false without a remote call, though the channel is still created and
        /// closed.
        /// </summary>
        internal bool sendDataForHO(DataSet dataForHODS)
        {
            bool isSent = false;
            // Push channel: 120 seconds for open, send, receive and close, and 1200 seconds
            // (twenty minutes) for the call itself.
            VPNConnectionService.IConnectionService vpn = getVPNConnectionService(120, 1200);
            try
            {

                if (dataForHODS != null && dataForHODS.Tables.Count > 0 && dataForHODS.Tables[0].Rows.Count > 0)
                {
                    DataRow brDataRow = dataForHODS.Tables[0].Rows[0];
                    DataSet brDataSetToSend = getBrDataSetToSend(brDataRow);
                    string phId = brDataRow["PHId"].ToString();
                    string factTable = brDataRow["FactTable"].ToString();
                    // DateTime.Parse and int.Parse read the column text with the current culture
                    // and throw on an empty or malformed value; the catch below rewraps that
                    // exception.
                    DateTime factEdt = DateTime.Parse(brDataRow["FactEdt"].ToString());
                    DateTime cdt = DateTime.Parse(brDataRow["CDT"].ToString());
                    string tNo = brDataRow["TNo"].ToString();
                    string factCode = brDataRow["FactCode"].ToString();
                    string seqNo = brDataRow["SeqNo"].ToString();
                    int isNewData = int.Parse(brDataRow["IsNewData"].ToString());
                    if (vpn.UpdateBranchData(phId, brDataSetToSend, factTable, cdt, tNo, factEdt, factCode, isNewData, seqNo, loginModel: _loginModel).ToUpper() == "OK")
                    { isSent = true; }
                }
            }
            catch (Exception ex)
            {
                // Rewrapping keeps the full text, including the stack trace, but turns every
                // failure into a base Exception, so callers cannot catch by the specific type.
                throw new Exception(ex.ToString());
            }
            finally { closeChannel(vpn); }
            return isSent;
        }
        /// <summary>
        /// Same flow as sendDataForHO, but with 60-second binding timeouts and the
        /// UpdateBranchDataPDataBase operation.
        /// </summary>
        internal bool sendDataPForHO(DataSet dataPForHODS)
        {
            bool isSent = false;
            VPNConnectionService.IConnectionService vpn = getVPNConnectionService(60, 1200);
            try
            {

                if (dataPForHODS != null && dataPForHODS.Tables.Count > 0 && dataPForHODS.Tables[0].Rows.Count > 0)
                {
                    DataRow brDataRow = dataPForHODS.Tables[0].Rows[0];
                    DataSet brDataSetToSend = getBrDataSetToSend(brDataRow);
                    string phId = brDataRow["PHId"].ToString();
                    string factTable = brDataRow["FactTable"].ToString();
                    DateTime factEdt = DateTime.Parse(brDataRow["FactEdt"].ToString());
                    DateTime cdt = DateTime.Parse(brDataRow["CDT"].ToString());
                    string tNo = brDataRow["TNo"].ToString();
                    string factCode = brDataRow["FactCode"].ToString();
                    string seqNo = brDataRow["SeqNo"].ToString();
                    int isNewData = int.Parse(brDataRow["IsNewData"].ToString());
                    if (vpn.UpdateBranchDataPDataBase(phId, brDataSetToSend, factTable, cdt, tNo, factEdt, factCode, isNewData, seqNo, loginModel: _loginModel).ToUpper() == "OK")
                    { isSent = true; }
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            finally { closeChannel(vpn); }
            return isSent;
        }
        #endregion

        #region Getting Data
        /// <summary>
        /// Packs the arguments and asks the pull service for a DataSet, using 60-second binding
        /// timeouts. Unlike the ref-based helpers below, nothing is written back into
        /// objParameters.
        /// </summary>
        internal DataSet getDataSetFromHO(string classWithNamespace, string methodName, object[] objParameters)
        {
            VPNConnectionService.IConnectionService vpn = getVPN_PULLConnectionService(60, 1200);
            VPNConnectionService.ParameterTransfer vpnParam = setVPN_Params(objParameters);
            DataSet ds;
            try { ds = vpn.getDataSet(classWithNamespace, methodName, vpnParam, loginModel: _loginModel); }
            finally { closeChannel(vpn); }
            return ds;
        }
        /// <summary>
        /// Round trip for callers that only need output values: after getParameterTransfer returns,
        /// getVPN_Params copies the service's results into the same slots of objParameters.
        /// </summary>
        internal void fillServerData(string classWithNamespace, string methodName, ref object[] objParameters)
        {
            VPNConnectionService.ParameterTransfer vpnParam = getParameterTransfer(classWithNamespace, methodName, ref objParameters, _loginModel);
            getVPN_Params(objParameters, vpnParam);
        }
        /// <summary>
        /// Like fillServerData, and also returns the reply's returnBoolean field.
        /// </summary>
        internal bool fillServerDataWithStatus(string classWithNamespace, string methodName, ref object[] objParameters)
        {
            VPNConnectionService.ParameterTransfer vpnParam = getParameterTransfer(classWithNamespace, methodName, ref objParameters, _loginModel);
            getVPN_Params(objParameters, vpnParam);
            return vpnParam.returnBoolean;
        }
        internal bool getBranchDataSyncStatus(string classWithNamespace, string methodName, ref object[] objParameters)
        {
            VPNConnectionService.ParameterTransfer vpnParam = getParameterTransfer(classWithNamespace, methodName, ref objParameters, _loginModel);
            getVPN_Params(objParameters, vpnParam);
            return vpnParam.returnBoolean;
        }

        /// <summary>
        /// Writes results back into objParameters as fillServerData does, then returns the reply's
        /// returnDataSet.
        /// </summary>
        internal DataSet getServerDataByNotifyID(string classWithNamespace, string methodName, ref object[] objParameters)
        {
            VPNConnectionService.ParameterTransfer vpnParam = getParameterTransfer(classWithNamespace, methodName, ref objParameters, _loginModel);
            getVPN_Params(objParameters, vpnParam);
            return vpnParam.returnDataSet;
        }
        /// <summary>
        /// This getter and the other single-field getters below that take objParameters read one
        /// typed field of the reply. They do not call getVPN_Params, so objParameters keeps the
        /// values that were sent.
        /// </summary>
        internal int getServerIntValue(string classWithNamespace, string methodName, ref object[] objParameters)
        {
            VPNConnectionService.ParameterTransfer vpnParam = getParameterTransfer(classWithNamespace, methodName, ref objParameters, _loginModel);
            return vpnParam.returnInt;
        }
        internal string getServerStringValue(string classWithNamespace, string methodName, ref object[] objParameters)
        {
            VPNConnectionService.ParameterTransfer vpnParam = getParameterTransfer(classWithNamespace, methodName, ref objParameters, _loginModel);
            return vpnParam.returnString;
        }
        internal DataSet getServerDataSet(string classWithNamespace, string methodName, ref object[] objParameters)
        {
            VPNConnectionService.ParameterTransfer vpnParam = getParameterTransfer(classWithNamespace, methodName, ref objParameters, _loginModel);
            return vpnParam.returnDataSet;
        }
        /// <summary>
        /// Parameterless form: calls getDataSetWithoutParam, so no ParameterTransfer is built. It
        /// returns from inside the try, so the finally still closes the channel.
        /// </summary>
        internal DataSet getServerDataSet(string classWithNamespace, string methodName)
        {
            VPNConnectionService.IConnectionService vpn = getVPN_PULLConnectionService(120, 1200);
            try { return vpn.getDataSetWithoutParam(classWithNamespace, methodName, loginModel: _loginModel); }
            finally { closeChannel(vpn); }

        }
        internal DateTime getServerDateTime(string classWithNamespace, string methodName, ref object[] objParameters)
        {
            VPNConnectionService.ParameterTransfer vpnParam = getParameterTransfer(classWithNamespace, methodName, ref objParameters, _loginModel);
            return vpnParam.returnDateTime;
        }
        internal decimal getServerDecimalValue(string classWithNamespace, string methodName, ref object[] objParameters)
        {
            VPNConnectionService.ParameterTransfer vpnParam = getParameterTransfer(classWithNamespace, methodName, ref objParameters, _loginModel);
            return vpnParam.returnDecimal;
        }
        internal double getServerDoubleValue(string classWithNamespace, string methodName, ref object[] objParameters)
        {
            VPNConnectionService.ParameterTransfer vpnParam = getParameterTransfer(classWithNamespace, methodName, ref objParameters, _loginModel);
            return vpnParam.returnDouble;
        }
        internal bool getServerBoolValue(string classWithNamespace, string methodName, ref object[] objParameters)
        {
            VPNConnectionService.ParameterTransfer vpnParam = getParameterTransfer(classWithNamespace, methodName, ref objParameters, _loginModel);
            return vpnParam.returnBoolean;
        }
        /// <summary>
        /// Shared core of the ref-based getters. It opens a pull channel with 120-second binding
        /// timeouts and a 1200-second call limit, and packs the arguments with setVPN_Params. It
        /// calls getServerData with the transfer by ref, so the service's filled-in copy replaces
        /// the local one.
        /// </summary>
        private VPNConnectionService.ParameterTransfer getParameterTransfer(string classWithNamespace, string methodName, ref object[] objParameters, LoginModel loginModel)
        {
            VPNConnectionService.IConnectionService vpn = getVPN_PULLConnectionService(120, 1200);
            VPNConnectionService.ParameterTransfer vpnParam = setVPN_Params(objParameters);
            // If getVPN_PULLConnectionService returned null, this call throws
            // NullReferenceException; closeChannel then ignores the null.
            try { vpn.getServerData(classWithNamespace, methodName, ref vpnParam, loginModel: loginModel); }
            finally { closeChannel(vpn); }
            return vpnParam;
        }
        /// <summary>
        /// Splits the arguments by exact runtime type into one array per type; OrderString alone
        /// records their original sequence. For example, {"A", 5, "B"} gives stringArray ["A","B"]
        /// and intArray [5], and appends ",string,int32,string" to OrderString. Every element must
        /// be non-null, because GetType is called on each one. A value of any type not tested here,
        /// such as long, is dropped and leaves no entry in OrderString.
        /// </summary>
        private VPNConnectionService.ParameterTransfer setVPN_Params(object[] objParameters)
        {
            VPNConnectionService.ParameterTransfer vpnParam = new VPNConnectionService.ParameterTransfer();
            DataSet[] dataSets = null;
            int[] intArray = null;
            string[] stringArray = null;
            DateTime[] DateTimeArray = null;
            double[] doubleArray = null;
            bool[] boolArray = null;
            decimal[] decimalArray = null;
            object[] objectArray = null;

            int dataSetsLength = 0;
            int intArrayLength = 0;
            int stringArrayLength = 0;
            int DateTimeArrayLength = 0;
            int doubleArrayLength = 0;
            int boolArrayLength = 0;
            int decimalArrayLength = 0;
            int objectArrayLength = 0;

            foreach (object param in objParameters)
            {
                // The BaseType test admits a DataSet subclass one level down, such as a typed
                // DataSet deriving directly from DataSet; deeper subclasses match no branch.
                if ((param.GetType() == typeof(DataSet)) || (param.GetType().BaseType == typeof(DataSet)))
                {
                    dataSetsLength++;
                    // Array.Resize on a null array allocates one of the new length, so each typed
                    // array grows by one per matching value.
                    Array.Resize(ref dataSets, dataSetsLength);
                    // Copies the argument into a new plain DataSet with constraints off, so the
                    // merge does not throw on constraint violations. A subclass is therefore sent
                    // as a plain DataSet, and the caller's own object is never put into the
                    // transfer.
                    DataSet ds = new DataSet();
                    ds.EnforceConstraints = false;
                    ds.Merge((DataSet)param);
                    dataSets[dataSetsLength - 1] = ds;
                    vpnParam.OrderString += ",dataset";
                }
                else if (param.GetType() == typeof(string))
                {
                    stringArrayLength++;
                    Array.Resize(ref stringArray, stringArrayLength);
                    stringArray[stringArrayLength - 1] = (string)param;
                    vpnParam.OrderString += ",string";
                }
                else if (param.GetType() == typeof(int))
                {
                    intArrayLength++;
                    Array.Resize(ref intArray, intArrayLength);
                    intArray[intArrayLength - 1] = (int)param;
                    vpnParam.OrderString += ",int32";
                }
                else if (param.GetType() == typeof(DateTime))
                {
                    DateTimeArrayLength++;
                    Array.Resize(ref DateTimeArray, DateTimeArrayLength);
                    DateTimeArray[DateTimeArrayLength - 1] = (DateTime)param;
                    vpnParam.OrderString += ",datetime";
                }
                else if (param.GetType() == typeof(double))
                {
                    doubleArrayLength++;
                    Array.Resize(ref doubleArray, doubleArrayLength);
                    doubleArray[doubleArrayLength - 1] = (double)param;
                    vpnParam.OrderString += ",double";
                }
                else if (param.GetType() == typeof(Boolean))
                {
                    boolArrayLength++;
                    Array.Resize(ref boolArray, boolArrayLength);
                    boolArray[boolArrayLength - 1] = (Boolean)param;
                    vpnParam.OrderString += ",boolean";
                }
                else if (param.GetType() == typeof(decimal))
                {
                    decimalArrayLength++;
                    Array.Resize(ref decimalArray, decimalArrayLength);
                    decimalArray[decimalArrayLength - 1] = (decimal)param;
                    vpnParam.OrderString += ",decimal";
                }
                else if (param.GetType() == typeof(object))
                {
                    objectArrayLength++;
                    Array.Resize(ref objectArray, objectArrayLength);
                    objectArray[objectArrayLength - 1] = ((object)param);
                    vpnParam.OrderString += ",object";
                }
            }
            // Only types that actually occurred are assigned; absent ones keep whatever default
            // the transfer object has.
            if (dataSets != null) { vpnParam.DataSetArray = dataSets; }
            if (stringArray != null) { vpnParam.stringArray = stringArray; }
            if (intArray != null) { vpnParam.intArray = intArray; }
            if (doubleArray != null) { vpnParam.doubleArray = doubleArray; }
            if (decimalArray != null) { vpnParam.decimalArray = decimalArray; }
            if (boolArray != null) { vpnParam.boolArray = boolArray; }
            if (DateTimeArray != null) { vpnParam.DateTimeArray = DateTimeArray; }
            if (objectArray != null) { vpnParam.objectArray = objectArray; }
            // Drops the comma that was added before the first type name.
            vpnParam.OrderString = vpnParam.OrderString.Substring(1);
            return vpnParam;
        }

        /// <summary>
        /// Reverses setVPN_Params, using the caller's array as the map. It walks objParameters in
        /// the same order and takes the next value of the matching type from the reply, so the
        /// array's types must be unchanged since packing. A plain DataSet slot is replaced by the
        /// returned DataSet. A subclass is cleared and refilled in place, so the caller's typed
        /// object survives. Object-typed and unrecognised slots keep their old values.
        /// </summary>
        private void getVPN_Params(object[] objParameters, VPNConnectionService.ParameterTransfer parameterTransfer)
        {
            int dsCount = 0;
            int stringCount = 0;
            int intCount = 0;
            int DateTimeCount = 0;
            int doubleCount = 0;
            int boolCount = 0;
            int decimalCount = 0;
            int objCount = 0;
            foreach (Object param in objParameters)
            {
                if ((param.GetType() == typeof(System.Data.DataSet)) || (param.GetType().BaseType == typeof(DataSet)))
                {
                    if (param.GetType() == typeof(System.Data.DataSet)) objParameters[objCount] = (parameterTransfer.DataSetArray[dsCount]);
                    else { ((DataSet)param).Clear(); ((DataSet)param).Merge(parameterTransfer.DataSetArray[dsCount]); }
                    dsCount++;
                }
                else if (param.GetType() == typeof(string))
                {
                    objParameters[objCount] = (parameterTransfer.stringArray[stringCount]);
                    stringCount++;
                }
                else if (param.GetType() == typeof(int))
                {
                    objParameters[objCount] = (parameterTransfer.intArray[intCount]);
                    intCount++;
                }
                else if (param.GetType() == typeof(DateTime))
                {
                    objParameters[objCount] = (parameterTransfer.DateTimeArray[DateTimeCount]);
                    DateTimeCount++;
                }
                else if (param.GetType() == typeof(double))
                {
                    objParameters[objCount] = (parameterTransfer.doubleArray[doubleCount]);
                    doubleCount++;
                }
                else if (param.GetType() == typeof(Boolean))
                {
                    objParameters[objCount] = (parameterTransfer.boolArray[boolCount]);
                    boolCount++;
                }
                else if (param.GetType() == typeof(decimal))
                {
                    objParameters[objCount] = (parameterTransfer.decimalArray[decimalCount]);
                    decimalCount++;
                }
  
                // Advanced on every element, including skipped ones, so it always equals the
                // current index.
                objCount++;
            }
        }


        /// <summary>
        /// Pull call with a 600-second call limit; like getDataSetFromHO, it does not update
        /// objParameters.
        /// </summary>
        internal string getStringFromHO(string classWithNamespace, string methodName, object[] objParameters)
        {
            VPNConnectionService.IConnectionService vpn = getVPN_PULLConnectionService(120, 600);
            VPNConnectionService.ParameterTransfer vpnParam = setVPN_Params(objParameters);
            string aString;
            try { aString = vpn.getString(classWithNamespace, methodName, vpnParam, _loginModel); }
            finally { closeChannel(vpn); }
            return aString;
        }
        /// <summary>
        /// Pull call whose binding timeouts and call limit are both 120 seconds.
        /// </summary>
        internal int getIntegerFromHO(string classWithNamespace, string methodName, object[] objParameters)
        {
            VPNConnectionService.IConnectionService vpn = getVPN_PULLConnectionService(120, 120);
            VPNConnectionService.ParameterTransfer vpnParam = setVPN_Params(objParameters);
            int aInteger;
            try { aInteger = vpn.getInteger(classWithNamespace, methodName, vpnParam, _loginModel); }
            finally { closeChannel(vpn); }
            return aInteger;
        }
        #endregion

        #region util
        /// <summary>
        /// Rebuilds the payload stored in the row's byteData column. The bytes are read as XML with
        /// an inline schema, so tables, columns and types come from the payload itself. When the
        /// DesignerOrUser app setting is "designer" in any case, a copy is also written to
        /// DataForHO under My Documents as FactTable-FactTableId.xml. The folder is created first,
        /// and a file of the same name is overwritten. The cast throws if byteData is DBNull.
        /// </summary>
        private DataSet getBrDataSetToSend(DataRow brDataRow)
        {
            DataSet brDataSetToSend = new DataSet();
            try
            {
                Byte[] byteUnit = (Byte[])brDataRow["byteData"];
                MemoryStream memTile = new MemoryStream(byteUnit);
                brDataSetToSend.ReadXml(memTile, XmlReadMode.ReadSchema);
                if (ConfigurationManager.AppSettings["DesignerOrUser"] != null && ConfigurationManager.AppSettings["DesignerOrUser"].ToLower() == "designer")
                {

                    string saveToPersonalPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    saveToPersonalPath += @"\DataForHO";
                    if (!Directory.Exists(saveToPersonalPath))
                    {
                        Directory.CreateDirectory(saveToPersonalPath);
                    }
                    saveToPersonalPath += @"\" + brDataRow["FactTable"].ToString() + "-" + brDataRow["FactTableId"].ToString() + ".xml";
                    brDataSetToSend.WriteXml(saveToPersonalPath, XmlWriteMode.WriteSchema);
                }

            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            return brDataSetToSend;
        }
        /// <summary>
        /// Loads one DataForHO row by id, with single quotes doubled and a null id sent as an empty
        /// string. When a row is found, its decoded payload is returned. Otherwise the raw query
        /// result, possibly with empty tables, comes back instead.
        /// </summary>
        public DataSet getUpdateDSDataForHoByID(string strDataForHoId)
        {
            string strsql = " SELECT * FROM DataForHO" + Settings.dbNoLockString + " WHERE DataForHoId='" + (strDataForHoId ?? "").Replace("'", "''") + "'";
            DataSet ds = new DataSet();

            DataBase dbase = new DataBase(_loginModel);
            using (IDbConnection conn = dbase.GetConnection())
            {
                ds = dbase.ExecuteDataset(conn, CommandType.Text, strsql);
            }

            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                ds = getBrDataSetToSend(ds.Tables[0].Rows[0]);
            }

            return ds;
        }
        /// <summary>
        /// Sends the machine's standard time zone name, the entry date and the active PHID to
        /// CheckBranch, and returns the reply text. Uses short limits: 30 seconds for the binding
        /// and 60 seconds for the call.
        /// </summary>
        internal string checkBranch(DateTime dtEntryDt)
        {
            VPNConnectionService.IConnectionService vpn = getVPN_PULLConnectionService(30, 60);
            try { return vpn.CheckBranch(TimeZone.CurrentTimeZone.StandardName, dtEntryDt, Settings.companyInfo.ActivePHID, _loginModel); }
            finally { closeChannel(vpn); }
        }

        #endregion

        #region VPN Connections
        private VPNConnectionService.IConnectionService getVPNConnectionService()
        {
            return getVPNConnectionService(60, 60);
        }
        /// <summary>
        /// A faulted channel is aborted because Close on it would throw. If Close itself fails, the
        /// channel is aborted so its resources are still released. Anything that is not an
        /// ICommunicationObject, including null, is ignored.
        /// </summary>
        private static void closeChannel(object vpn)
        {
            ICommunicationObject channel = vpn as ICommunicationObject;
            if (channel == null) return;
            try
            {
                if (channel.State == CommunicationState.Faulted) channel.Abort();
                else channel.Close();
            }
            catch (Exception) { channel.Abort(); }
        }
        /// <summary>
        /// Push channel to Settings.companyInfo.VPN_URL over net.tcp with SecurityMode.None.
        /// seconds sets the open, send, receive and close timeouts, and operationSecs bounds each
        /// service call. For example, 120 and 1200 give two minutes per channel step and twenty
        /// minutes per call. Message and buffer sizes are raised to Int32.MaxValue so large
        /// DataSets are not rejected by the default limits.
        /// </summary>
        private VPNConnectionService.IConnectionService getVPNConnectionService(int seconds, int operationSecs)
        {
            VPNConnectionService.IConnectionService vpn = null;

            string endpoint = Settings.companyInfo.VPN_URL;
            EndpointAddress endPointAddress = new EndpointAddress(endpoint);

            var netTcpBinding = new NetTcpBinding(SecurityMode.None);
            netTcpBinding.OpenTimeout = new TimeSpan(0, 0, seconds);
            netTcpBinding.ReceiveTimeout = new TimeSpan(0, 0, seconds);
            netTcpBinding.SendTimeout = new TimeSpan(0, 0, seconds);
            netTcpBinding.CloseTimeout = new TimeSpan(0, 0, seconds);
            netTcpBinding.MaxReceivedMessageSize = Int32.MaxValue;
            netTcpBinding.MaxBufferSize = Int32.MaxValue;
            netTcpBinding.MaxBufferPoolSize = Int32.MaxValue;
            netTcpBinding.PortSharingEnabled = true;
            vpn = ChannelFactory<VPNConnectionService.IConnectionService>.CreateChannel(netTcpBinding, endPointAddress);
            ((IContextChannel)vpn).OperationTimeout = TimeSpan.FromSeconds(operationSecs);
            return vpn;
        }
        /// <summary>
        /// Same binding as the push channel, but the address is derived from VPN_URL by replacing
        /// the substrings "9020" and "9010" with "9050". Any failure while building the channel is
        /// written to a uniquely named VPNError file in the temp folder. The method then returns
        /// null, and callers fail on their first call.
        /// </summary>
        private VPNConnectionService.IConnectionService getVPN_PULLConnectionService(int seconds, int operationSecs)
        {
            VPNConnectionService.IConnectionService vpn = null;

            try
            {
                string endpoint = Settings.companyInfo.VPN_URL;
                endpoint = endpoint.Replace("9020", "9050");
                endpoint = endpoint.Replace("9010", "9050");
                EndpointAddress endPointAddress = new EndpointAddress(endpoint);

                var netTcpBinding = new NetTcpBinding(SecurityMode.None);
                netTcpBinding.OpenTimeout = new TimeSpan(0, 0, seconds);
                netTcpBinding.ReceiveTimeout = new TimeSpan(0, 0, seconds);
                netTcpBinding.SendTimeout = new TimeSpan(0, 0, seconds);
                netTcpBinding.CloseTimeout = new TimeSpan(0, 0, seconds);
                netTcpBinding.MaxReceivedMessageSize = Int32.MaxValue;
                netTcpBinding.MaxBufferSize = Int32.MaxValue;
                netTcpBinding.MaxBufferPoolSize = Int32.MaxValue;
                netTcpBinding.PortSharingEnabled = true;
                vpn = ChannelFactory<VPNConnectionService.IConnectionService>.CreateChannel(netTcpBinding, endPointAddress);
                ((IContextChannel)vpn).OperationTimeout = TimeSpan.FromSeconds(operationSecs);
            }
            catch (Exception ex)
            {
                try
                {
                    // Path.GetTempFileName creates an empty temp file, and its base name is reused
                    // so each error file name is unique.
                    string fileName = Path.GetTempPath() + "VPNError" + Path.GetFileNameWithoutExtension(Path.GetTempFileName()) + ".txt";
                    if (File.Exists(fileName))
                        File.Delete(fileName);
                    File.WriteAllText(fileName, "Error : ERR_getVPN_PULLConnectionService_" + ex.Message + ex.InnerException);
                }
                catch (Exception) { }
            }
            return vpn;
        }
        /// <summary>
        /// Checks the pull service with 20-second binding and 60-second call limits. Any exception,
        /// including the one from a null channel, is reported as false. It is also logged to a
        /// fixed VPNError.txt in the temp folder, replacing any earlier one.
        /// </summary>
        internal bool isVpnAvailable()
        {
            try
            {
                VPNConnectionService.IConnectionService vpn = getVPN_PULLConnectionService(20, 60);
                try { return vpn.isAvailable(); }
                finally { closeChannel(vpn); }
            }
            catch (Exception ex)
            {
                try
                {
                    string fileName = Path.GetTempPath() + "VPNError.txt";
                    if (File.Exists(fileName))
                        File.Delete(fileName);
                    File.WriteAllText(fileName, "Error : Err_IsVPNAvailable_" + ex.Message + ex.InnerException);
                }
                catch (Exception) { }

                return false;
            }
        }


        /// <summary>
        /// Push call that adds the active PHID and customer id from Settings, plus the user's
        /// current day and location id from _loginModel, so UserModel and LocModel must be
        /// non-null. The service's reply string is returned unchanged.
        /// </summary>
        internal string saveToBusiness(string classWithNamespace, string methodName, object[] objParameters)
        {
            try
            {
                VPNConnectionService.IConnectionService vpn = getVPNConnectionService(120, 1200);
                VPNConnectionService.ParameterTransfer vpnParam = setVPN_Params(objParameters);
                try { return vpn.saveToBusiness(classWithNamespace, methodName, vpnParam, Settings.companyInfo.ActivePHID, Settings.companyInfo.aiscustomerID, _loginModel.UserModel.today, _loginModel.LocModel.locationID, _loginModel); }
                finally { closeChannel(vpn); }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
        }
        /// <summary>
        /// Creates a VPNConnectionService.ConnectionService object directly rather than a channel
        /// from the factories above, so their timeouts and closeChannel are not used here.
        /// </summary>
        internal string getHOServerDt()
        {
            VPNConnectionService.ConnectionService vpn=new VPNConnectionService.ConnectionService();
            return vpn.getHOServerDt();
        }
        #endregion
    }
}
