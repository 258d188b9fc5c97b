/*
 * Turns a JSON registration form into one new AuthDevice row. The form is deserialized into
 * RegFormModel, a new key is drawn from the AUTHDEVICE sequence, and each value passes through Sql
 * before it is spliced into a literal INSERT. The caller gets the new device id on success or an
 * "ERR_"-prefixed message on any failure, so it must check that prefix instead of catching
 * exceptions.
 */
using System;
using Common;
using Common.Model;

namespace DataAccess
{
    public class RegFormDB
    {
        LoginModel _loginModel { get; set; }
        public RegFormDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles each single quote so a value fits inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null becomes an empty string.
        /// </summary>
        private static string Sql(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        public string updateReg(string regData, string strAppPath)
        {
            DALHelper dBHelper = new DALHelper(_loginModel);
            DataAccess.ControlDB db = new ControlDB(_loginModel);
            string authDeviceID = string.Empty;
            try
            {
                RegFormModel regForm = Newtonsoft.Json.JsonConvert.DeserializeObject<RegFormModel>(regData);
                // If deserialization throws, no id is drawn and the catch returns ERR_ plus the
                // message.
                authDeviceID = db.newSequenceID("AUTHDEVICE");
                // UId fills both UN and UID, and VersionDt fills both MajorVerSyncDt and
                // MinorVerSyncDt; AppPath comes from the caller, not from the form.
                String strSql = " INSERT AuthDevice (AuthDeviceId, AisCustID, BranchID, SysName, MACID, SoftwareID, AppPath, UN, UID, OSver, ActRequestId, Remarks, Name, MajorVerSyncDt, MinorVerSyncDt)  " +
                " VALUES ('" + Sql(authDeviceID) + "','" + Sql(regForm.AisCustID) + "','" + Sql(regForm.BranchId) + "','" + Sql(regForm.SysName) + "','" + Sql(regForm.MACID) + "','" + Sql(regForm.SoftwareId) + "','" + Sql(strAppPath) + "','" + Sql(regForm.UId) + "','" + Sql(regForm.UId) + "','" + Sql(regForm.OSVer) + "','" + Sql(regForm.ActRequestID) + "','" + Sql(regForm.Remarks) + "','" + Sql(regForm.Name) + "','" + Sql(regForm.VersionDt) + "','" + Sql(regForm.VersionDt) + "')";
                dBHelper.excuteAnyNonQuerySqlCommandString(strSql);
            }
            catch (Exception ex)
            {
                return "ERR_" + ex.Message;
            }

            return authDeviceID;
        }
    }//class


    /// <summary>
    /// Shape of the JSON read by updateReg; AuthDeviceID, BrName, OTP, DbBrName, ExpiryDt and Pwd
    /// are not used by that insert.
    /// </summary>
    public class RegFormModel
    {
        public string AuthDeviceID { get; set; }
        public string ActRequestID { get; set; }
        public string AisCustID { get; set; }
        public string BranchId { get; set; }
        public string SoftwareId { get; set; }
        public string OSVer { get; set; }
        public string MACID { get; set; }
        public string SysName { get; set; }
        public string Remarks { get; set; }
        public string BrName { get; set; }
        public string OTP { get; set; }
        public string DbBrName { get; set; }
        public string ExpiryDt { get; set; }
        public string Name { get; set; }
        public string UId { get; set; }
        public string Pwd { get; set; }
        public string VersionDt { get; set; }
    }
}
