/*
 * Reads and saves configuration data: ConfigMast entries, the UserConfig values under them and
 * ConfigSub lines. The ConfigMast reads add a SoftwareIdList filter built from
 * Settings.softwareInfo.softwareId, so only entries that list the current software id, or have no
 * list, are read. Saves and the SMSMast stamp each run in their own ReadCommitted transaction on a
 * fresh connection, and failures are rethrown. getUserConfigByConfigMastID can join a caller's
 * connection or transaction instead.
 */
using System;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common;
using Common.Model;
namespace DataAccess
{
    public class UserConfigDB
    {
        private LoginModel _loginModel { get; set; }
        public UserConfigDB(LoginModel loginModel)
        {
            this._loginModel = loginModel;
        }
        public bool post(DataSet userConfigDS, EntryEnum entry, string strLocID, string strActivePHID, string strUserID)
        {
            try
            {
                DataBase dataBase = new DataBase(this._loginModel);
                // The DataSet is prepared with GetEntrydt's date and an empty string before any
                // connection opens.
                dataBase.prepareDsForUpdation(userConfigDS, entry, dataBase.GetEntrydt(), string.Empty);

                using (IDbConnection connection = dataBase.GetConnection())
                {
                    IDbTransaction tran = connection.BeginTransaction(IsolationLevel.ReadCommitted);


                     // TrackUpdate receives the table name, user, a fixed code, location and
                     // active PHID, in that order, and runs before UpdateDataset in the same
                     // transaction.
                     dataBase.TrackUpdate(userConfigDS, entry, tran, "ConfigMast",strUserID, "#B39", strLocID, strActivePHID);

                    dataBase.UpdateDataset(userConfigDS, entry, tran);
                    dataBase.UpdateDataForHO(userConfigDS, entry, tran, "ConfigMast", "ConfigMastId");
                    tran.Commit();
                    return true;
                }
            }
            catch (Exception exc)
            {
                throw new DALException("Updataion failure", exc, userConfigDS);
            }
        }

        public void fillConfigMast(DataSet ds,string parentID)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            string filterString = string.Empty;
          // LIKE '%id,%' requires each id in SoftwareIdList to be followed by a comma: with
          // software id 7, a list of 3,7, matches but 3,7 does not. A NULL list is read whatever
          // the software id is.
          filterString = " AND (SoftwareIdList LIKE '%" + Settings.softwareInfo.softwareId + ",%' OR SoftwareIdList IS NULL)" ;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                // Loads only the children of parentID, ordered by ConfigNo, into the ConfigMast
                // table of ds.
                dataBase.FillDataset(connection, CommandType.Text, "Select * from ConfigMast where R=0 and T=0 and ParentId='" + TranDB.escapeQuote(parentID) + "' "+ filterString + " Order By ConfigNo", ds, new string[] { "ConfigMast" });              
            }
        }

        public void fillConfigMastALL(DataSet ds, string filterString)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            string SoftwareFilter = " (SoftwareIdList LIKE '%" + Settings.softwareInfo.softwareId + ",%' OR SoftwareIdList IS NULL)" ;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                // filterString goes in raw between fixed ANDs, so it must be a full predicate; an
                // empty one leaves two ANDs in a row and the query fails.
                dataBase.FillDataset(connection
                                        , CommandType.Text
                                        , "Select * from ConfigMast where configmast.R=0 and configmast.T=0 and " + filterString + " AND " + SoftwareFilter + " Order By ConfigNo"
                                        , ds
                                        , new string[] { "ConfigMast" });
            }
        }
        public void fillUserConfigByID(DataSet ds, string configMastID)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            using (IDbConnection connection = dataBase.GetConnection())
            {
                // Loads the values of one ConfigMast entry into the UserConfig table, oldest edt
                // first.
                dataBase.FillDataset(connection, CommandType.Text, "Select * from UserConfig where R=0 and T=0 and ConfigMastID='" + TranDB.escapeQuote(configMastID) + "' Order By edt ", ds, new string[] { "UserConfig" });
           }
        }

        public void fillConfigMast(DataSet ds)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            string filterString = string.Empty;
            filterString = " AND (SoftwareIdList LIKE '%" + Settings.softwareInfo.softwareId + ",%' OR SoftwareIdList IS NULL)";
            using (IDbConnection connection = dataBase.GetConnection())
            {
                // Unlike the parent overload, this reads every TYPE = 2 entry, newest CDT first.
                dataBase.FillDataset(connection, CommandType.Text, "Select * from ConfigMast where R=0 and T=0 AND TYPE = 2 " + filterString + " Order By CDT DESC", ds, new string[] { "ConfigMast" });
            }
        }
  
        public DataSet getUserConfigByConfigMastID(string configMastID,IDbConnection myconnection,IDbTransaction mytran)
        {
            string cmdStr = "SELECT UserConfigId, AcMastID, NumValue,  CharValue, DtValue, AcActID, AcSuperID, ConfigKindFieldName, ConfigKindFieldValue, CharSubValue , ConfigLocId,ConfigSecId,ConfigDt FROM UserConfig   "
                + "WHERE R = 0 AND T = 0 AND ConfigMastId ='" + TranDB.escapeQuote(configMastID) + "'";
            DataSet ds;
           DataBase myDatabase = new DataBase(this._loginModel);
         
         
            // With neither a connection nor a transaction, the method opens and closes its own
            // connection. A transaction, when given, takes precedence over the connection, and a
            // caller's connection is not closed here.
            if (myconnection == null && mytran == null)
            {
                using (IDbConnection connection = myDatabase.GetConnection())
                {
                    ds =myDatabase.ExecuteDataset(connection, CommandType.Text, cmdStr);
                }
            }
            else
            {
                if (mytran != null)
                {
                    ds = myDatabase.ExecuteDataset(mytran, CommandType.Text, cmdStr);
                }
                else
                {
                    ds = myDatabase.ExecuteDataset(myconnection, CommandType.Text, cmdStr);
                }
            }
            return ds;
        }
        public void fillConfigSub(DataSet ds, string configMastID)
        {
            string cmdStr = "SELECT * FROM ConfigSub WHERE R = 0 AND T = 0 AND ConfigmastID = '" + TranDB.escapeQuote(configMastID) + "' ORDER BY PRINTORDER";
            DataBase myDatabase = new DataBase(this._loginModel);
            using (IDbConnection connection = myDatabase.GetConnection())
            {
                myDatabase.FillDataset(connection, CommandType.Text, cmdStr, ds, new string[] { "ConfigSub" });
            }
        }
        public bool postConfigSub(DataSet ds, EntryEnum entry)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            IDbTransaction tran = null;
            try
            {
                // The PrepareDSForUpdation extended property is set instead of calling
                // prepareDsForUpdation. The Contains check matters because ExtendedProperties is a
                // hashtable whose Add throws on a key that is already present.
                if (!ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
                {
                    ds.ExtendedProperties.Add("PrepareDSForUpdation", true);
                }
                using (IDbConnection connection = dataBase.GetConnection())
                {
                    tran = connection.BeginTransaction(IsolationLevel.ReadCommitted);
                    // Only the ConfigSub table is written, keyed by ConfigSubId; the finally block
                    // disposes the transaction whether or not Commit ran.
                    dataBase.UpdateDataset(ds, entry, tran, "ConfigSub", "ConfigSubId");
                    tran.Commit();
                    return true;
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            finally { if (tran != null) tran.Dispose(); }
        }
        public void setSMSMailLastEdtTNo(string strNewTNo, string strCondi)
        {
            try
            {
                DataBase dataBase = new DataBase(this._loginModel);
                // InnerLEDt takes the database server's getdate(). strCondi is appended raw after
                // "SMSMast.R=0 and", so it must be a full predicate selecting the rows to stamp.
                string strSql = "Update SMSMast Set InnerLEDt=getdate(), InnerLTNo='" + TranDB.escapeQuote(strNewTNo) + "' where SMSMast.R=0 and " + strCondi;
                using (IDbConnection connection = dataBase.GetConnection())
                {
                    IDbTransaction tran = connection.BeginTransaction(IsolationLevel.ReadCommitted);

                    dataBase.ExecuteNonQuery(tran, CommandType.Text, strSql);
                    tran.Commit();
                }
            }
            catch (Exception exc)
            {
                // There is no DataSet involved here, so the DALException carries null.
                throw new DALException("Updataion failure", exc, null);
            }
        }
     
    }
}
