/*
 * Keeps local SoftReg registration rows in step with a remote registration service. update first
 * sends the record through postToServer, and only when the reply's status is OK does it take the
 * returned id and key and insert the row locally in a transaction. postToServer and postToTrialVer
 * build a single-quoted payload string and URL-escape it. They then either hand it to a link app
 * that writes its reply to a temp file, or send a GET to baseURL, and both strip the reply's first
 * and last characters. The readers return DataSets filtered by customer, location and trial state.
 * Write errors come back as ERR01_ strings.
 */
using System;
using System.Linq;
using Common.Model;
using System.Data;
using System.Net;
using System.IO;
using Common;

namespace DataAccess
{
    public class SoftRegDB
    {
        LoginModel _loginModel { get; set; }
        /// <summary>
        /// Base address of the registration service, from the RegistrationURL app setting with a
        /// built-in fallback when the setting is absent; an action name and ?data= are appended to
        /// it.
        /// </summary>
        string baseURL = System.Configuration.ConfigurationManager.AppSettings["RegistrationURL"] ?? "http://registration.example/api/SoftReg/";
        public SoftRegDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes so a value fits inside a quoted SQL literal; null becomes an empty
        /// string.
        /// </summary>
        private static string Sql(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        public string update(SoftReg softRegModel)
        {
            string statusMsg = postToServer(softRegModel);
            // The reply is read as status~id~key, e.g. "OK~123~abc" gives SoftRegId 123 and
            // EncKeyVal abc, while only "OK" is kept as the returned message.
            string[] strArr = statusMsg.Split('~');
            statusMsg = strArr[0];
            // Any other status, including ERR01_Server_ text from postToServer, is returned as its
            // first ~ part and nothing is written locally.
            if (strArr[0].ToUpper() == "OK")
            {
                softRegModel.SoftRegId = strArr[1];
                softRegModel.EncKeyVal = strArr[2];
                
                DataBase dbase = new DataBase(_loginModel);
                IDbConnection dBConn = null;
                IDbTransaction dbTrans = null;
                try
                {
                    using (dBConn = dbase.GetConnection())
                    {
                        // TrialStartDt comes from the database clock via getdate(), not from the
                        // model.
                        string strSql = "insert into SoftReg(SoftRegId,AisCustId,OrderId,RegDt,RegName,TrialStartDt,EncKeyFld,EncKeyVal,LocId) values ('" +
                        Sql(softRegModel.SoftRegId) + "','" + Sql(softRegModel.AisCustId) + "','" + Sql(softRegModel.OrderId) + "','" + Sql(softRegModel.RegDt) + "','" + Sql(softRegModel.RegName) + "',getdate(),'" + Sql(softRegModel.EncKeyFld) + "','" + Sql(softRegModel.EncKeyVal) + "','" + Sql(softRegModel.LocId) +"')";
                        
                        // The single insert runs inside this transaction, so it commits or is
                        // discarded as one unit; finally disposes the transaction even when Commit
                        // was never reached.
                        dbTrans = dBConn.BeginTransaction(IsolationLevel.ReadCommitted);
                        
                        dbase.ExecuteNonQuery(dbTrans, CommandType.Text, strSql);

                        dbTrans.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // The server has already accepted the record at this point, so the
                    // ERR01_LocalErr_ prefix lets the caller tell a local failure from an
                    // ERR01_Server_ one.
                    statusMsg = "ERR01_LocalErr_" + ex.Message;
                }
                finally
                {
                    if (dbTrans != null)
                        dbTrans.Dispose();
                }
            }

            return statusMsg;
        }

        /// <summary>
        /// Returns the purchased registration (OrderId set) for this customer and location whose
        /// RowVer matches Company.SoftRegBigInt; if the query throws, the exception is swallowed
        /// and null is returned.
        /// </summary>
        public DataSet getSoftRegData(string aisCustId, string activeLocId)
        {
            DataBase dbase = new DataBase(_loginModel);
            DataSet ds = null;

            // On a cloud host with an auth device, the location passed in is replaced by the
            // branch tied to that device.
            if (Settings.companyInfo.isCloudHost && !string.IsNullOrEmpty(_loginModel.UserModel.authDeviceId))
            {
                // for cloud hosting, take the active location from the user's auth device
                activeLocId = DALHelper.getBranchIdByAuthdeviceId(_loginModel.UserModel.authDeviceId, _loginModel);
            }

            // Settings.dbNoLockString is spliced in directly after the table name.
            string strSql = "select * from SoftReg  " + Settings.dbNoLockString + " where OrderId is not null and AisCustId='" + Sql(aisCustId) + "' and LocId='" + Sql(activeLocId) + "'  and RowVer = (select Company.SoftRegBigInt from Company)";

            try
            {
                using (IDbConnection dBConn = dbase.GetConnection())
                {
                    ds = dbase.ExecuteDataset(dBConn, CommandType.Text, strSql);
                }
            }
            catch (Exception ex)
            {
            }
            return ds;
        }

        /// <summary>
        /// Trial rows are those with a null OrderId, as written by updateTrialStartDt; there is no
        /// location filter, and errors yield null.
        /// </summary>
        public DataSet getTrialVerStatus(string aisCustId)
        {
            DataBase dbase = new DataBase(_loginModel);
            DataSet ds = null;

            string strSql = "select * from SoftReg  " + Settings.dbNoLockString + " where OrderId is null and AisCustId='" + Sql(aisCustId) + "' ";

            try
            {
                using (IDbConnection dBConn = dbase.GetConnection())
                {
                    ds = dbase.ExecuteDataset(dBConn, CommandType.Text, strSql);
                }
            }
            catch (Exception ex)
            {
            }
            return ds;
        }

        public string postToServer(SoftReg softRegModel)
        {
            // The "OK" value is overwritten at once, so an empty reply is returned as an empty
            // string, which update treats as a non-OK status.
            string statusMsg = "OK";
            statusMsg = string.Empty;
            string URLToGet = baseURL + "UpdateSoftReg/?data=";

            // The payload uses single quotes rather than strict JSON, and the values are
            // concatenated without Sql; TrialStartDt is sent from the model here.
            string information = "{'SoftRegId':'" + softRegModel.SoftRegId + "','AisCustId':'" + softRegModel.AisCustId +
            "','RegDt':'" + softRegModel.RegDt + "','OrderId':'" + softRegModel.OrderId + "','RegName':'" + softRegModel.RegName + "','EncKeyFld':'" + softRegModel.EncKeyFld + "','EncKeyVal':'" + softRegModel.EncKeyVal + "','TrialStartDt':'" + softRegModel.TrialStartDt + "','LocId':'" + softRegModel.LocId +"'}";

            try
            {
                // Escaping the whole payload lets it travel as one ?data= query value; the link
                // app receives the same escaped text.
                information = Uri.EscapeDataString(information);

                URLToGet += information;

                // With the link app enabled, an external process is asked to write its reply to
                // softreg.txt in the temp folder, which is then read back; otherwise a plain GET
                // goes to the service.
                if (Settings.generalSetting.isLinkApp)
                {
                    string filepath = System.IO.Path.GetTempPath() + "softreg.txt";
                    DALHelper.processLinkApp("/SOFTREG ", filepath, information);

                    statusMsg = File.ReadAllText(filepath);
                }
                else
                {
                    WebRequest linkGetRequest = WebRequest.Create(URLToGet);
                    WebResponse getResponse = linkGetRequest.GetResponse();
                    StreamReader sr = new StreamReader(getResponse.GetResponseStream());

                    statusMsg = sr.ReadToEnd();
                }

                if (!string.IsNullOrEmpty(statusMsg))
                {
                    statusMsg = statusMsg.ToString();
                    // Drops the first and last characters, e.g. a reply of "OK~1~k" wrapped in
                    // double quotes becomes OK~1~k; a one-character reply makes Substring throw,
                    // which the catch turns into ERR01_Server_.
                    statusMsg = statusMsg.Substring(1, statusMsg.Length - 2);
                }
            }
            catch (Exception ex)
            {
                statusMsg = "ERR01_Server_" + ex.Message;
            }

            return statusMsg;
        }

        /// <summary>
        /// Announces a trial to the service with OrderId fixed to NA and the location's mail name,
        /// mobile and phone. It uses the same transport and unwrapping as postToServer, but reports
        /// failures with ERR01_ and no Server tag.
        /// </summary>
        public string postToTrialVer(string aisCustId)
        {
            string statusMsg = string.Empty;
            string URLToGet = baseURL + "UpdateTrialVer/?data=";

            string information = "{'AisCustId':'" + aisCustId + "','OrderId':'NA','LocName':'" + _loginModel.LocModel.mailName + "','LocContactNo':'" + _loginModel.LocModel.mobileNo +
            "','ComContactNo':'" + _loginModel.LocModel.phoneNo + "'}";

            try
            {
                information = Uri.EscapeDataString(information);

                URLToGet += information;

                if (Settings.generalSetting.isLinkApp)
                {
                    string filepath = System.IO.Path.GetTempPath() + "softreg.txt";
                    DALHelper.processLinkApp("/SOFTREG ", filepath, information);

                    statusMsg = File.ReadAllText(filepath);
                }
                else
                {
                    WebRequest linkGetRequest = WebRequest.Create(URLToGet);
                    WebResponse getResponse = linkGetRequest.GetResponse();
                    StreamReader sr = new StreamReader(getResponse.GetResponseStream());

                    statusMsg = sr.ReadToEnd();
                }

                if (!string.IsNullOrEmpty(statusMsg))
                {
                    statusMsg = statusMsg.ToString();
                    statusMsg = statusMsg.Substring(1, statusMsg.Length - 2);
                }
            }
            catch (Exception ex)
            {
                statusMsg = "ERR01_" + ex.Message;
            }

            return statusMsg;
        }

        public DataSet getSoftRegIDByParams(object ds)
        {
            DataSet dSet = new DataSet();

            DataBase dbase = new DataBase(_loginModel);
            using (IDbConnection dBConn = dbase.GetConnection())
            {
            }
            return dSet;
        }

        /// <summary>
        /// Lists every SoftReg row; unlike the other readers it has no catch, so database errors
        /// reach the caller.
        /// </summary>
        public DataSet getSoftRegList()
        {
            DataBase dbase = new DataBase(_loginModel);
            DataSet dataSet;
            string strSql = "select * from SoftReg  " + Settings.dbNoLockString + "";

            using (IDbConnection dBConn = dbase.GetConnection())
            {
                dataSet = dbase.ExecuteDataset(dBConn, CommandType.Text, strSql);
            }

            return dataSet;
        }

        /// <summary>
        /// Writes a local trial marker row with a new GUID key, null OrderId so getTrialVerStatus
        /// finds it, NA in both key fields and no LocId; on success it returns "Updated
        /// successfully".
        /// </summary>
        public string updateTrialStartDt(string aisCustId)
        {
            string statusMsg = "Updated successfully";

            DataBase dbase = new DataBase(_loginModel);
            IDbTransaction dbTrans = null;
            try
            {
                using (IDbConnection dBConn = dbase.GetConnection())
                {
                    string strSql = "insert into SoftReg(SoftRegId,AisCustId,OrderId,RegName,TrialStartDt,EncKeyFld,EncKeyVal) values ('" + Guid.NewGuid() + "','" + Sql(aisCustId) + "',null,'TRIAL VERSION',getdate(),'NA','NA')";
                    
                    dbTrans = dBConn.BeginTransaction(IsolationLevel.ReadCommitted);
                    
                    dbase.ExecuteNonQuery(dbTrans, CommandType.Text, strSql);

                    dbTrans.Commit();
                }
            }
            catch (Exception ex)
            {
                statusMsg = "ERR01_" + ex.Message;
            }
            finally
            {
                if (dbTrans != null)
                    dbTrans.Dispose();
            }
            return statusMsg;
        }
    }
}
