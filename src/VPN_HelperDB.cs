/*
 * Moves sync data between a branch database and head office. Two send paths each pick one unsynced
 * row from DataForHo or DataPForHo, with an update lock, inside a transaction. They push that row
 * through VPN_ServerHelperDB and mark it synced in the same transaction only when the send
 * succeeds. Many public methods just build a fresh VPN_ServerHelperDB and forward a class name, a
 * method name and a parameter array to it. The rest read and write the local DataForHO,
 * DataFromHO, DataForBR and DataForBRDet tables through DataBase, while prepareDsForDataForBR
 * packs a fact-table DataSet as XML bytes into a DataForBR row plus one DataForBRDet row per
 * distribution location.
 */
using System;
using System.Data;
using Common;
using System.IO;
using System.Xml;
using Common.Model;
 
namespace DataAccess
{
    public class VPN_HelperDB
    {

        /// <summary>
        /// Login context handed to every DataBase, VPN_ServerHelperDB, ControlDB and LocDB instance
        /// this class creates, so they all work against the same connection settings.
        /// </summary>
        private LoginModel _loginModel { get; set; }

        public VPN_HelperDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Sends the oldest pending DataForHo row to head office and, on success, flags it IsSync=1
        /// and stamps SyncMast, all in one ReadCommitted transaction. Returns the send result;
        /// exceptions are rethrown unchanged after the transaction is disposed.
        /// </summary>
        public bool getDataForHOandUpdate()
        {
            VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            DataBase dataBase = new DataBase(_loginModel);
            System.Data.IDbTransaction tran = null;
            bool strSuccess = false;
            DataSet dataForHoDS = null;
            try
            {
                using (IDbConnection con = dataBase.GetConnection())
                {
                    tran = con.BeginTransaction(IsolationLevel.ReadCommitted);
                    // UpdLock with Rowlock holds the selected row until commit, so a concurrent
                    // caller running the same query waits instead of sending the same row twice.
                    // The ordering by SeqNo then CDT makes the oldest queued entry go first.
                    string strSql = "SELECT Top 1 * from DataForHo  with (UpdLock, Rowlock) where r=0 and t=0 and isSync=0 order by SeqNo, CDT";
                    dataForHoDS = dataBase.ExecuteDataset(tran, CommandType.Text, strSql);
                    strSuccess = vpnHelper.sendDataForHO(dataForHoDS);

                    // Both updates run only after a successful send. When the send fails, the
                    // transaction is still committed with no changes, which releases the lock and
                    // leaves the row at IsSync=0 so the next call picks it up again.
                    if (strSuccess)
                    {
                        string dataForHOId = dataForHoDS.Tables[0].Rows[0]["DataForHOId"].ToString();
                        // The id is escaped and the R=0 and T=0 filter from the select is
                        // repeated, so only the row that was just sent is flagged.
                        strSql = "Update DataForHo Set IsSync=1 where DataForHoId='" + EscapeSqlValue(dataForHOId) +
                                 "' and R=0 and T=0 ";
                        dataBase.ExecuteNonQuery(tran, CommandType.Text, strSql);

                        // SyncMast's '#FORBRANCH' row records progress: TDt takes the sent row's
                        // EDt and EDt takes the current entry date from DataBase.GetEntrydt. Both
                        // pass through Utility.CleanDateTime before being quoted into the SQL.
                        string serDt = Utility.CleanDateTime(dataForHoDS.Tables[0].Rows[0]["EDt"].ToString());
                        DateTime EntryDt = dataBase.GetEntrydt();
                        string strEDT = Utility.CleanDateTime(EntryDt.ToString());
                        strSql = "Update SyncMast Set TDt='" + serDt + "', EDt='" + strEDT +
                                 "' where SyncMastId='#FORBRANCH'";
                        dataBase.ExecuteNonQuery(tran, CommandType.Text, strSql);
                    }
                    tran.Commit();
                }
            }
            catch (Exception)
            {
                // Bare throw keeps the original exception and stack; the finally block still
                // disposes the transaction.
                throw;
            }
            finally
            {
                if (tran != null)
                {
                    tran.Dispose();
                }
            }

            return strSuccess;
        }

        /// <summary>
        /// Same flow as getDataForHOandUpdate but for DataPForHo through sendDataPForHO, and
        /// without the SyncMast stamp. On success only IsSync is set to 1.
        /// </summary>
        public bool getDataPForHOandUpdate()
        {
            VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            DataBase dataBase = new DataBase(_loginModel);
            System.Data.IDbTransaction tran = null;
            bool strSuccess = false;
            DataSet dataForHoDS = null;
            try
            {
                using (IDbConnection con = dataBase.GetConnection())
                {
                    // When IsPDataInSameDB is 0, the P tables live in a sibling database named
                    // after the current one with "_P" appended, for example Branch01 becomes
                    // Branch01_P. The switch is made before BeginTransaction so every later
                    // statement runs there.
                    if (Settings.softwareInfo.IsPDataInSameDB == 0)
                    {
                        con.ChangeDatabase(con.Database + "_P");
                    }
                    tran = con.BeginTransaction(IsolationLevel.ReadCommitted);
                    string strSql = "SELECT Top 1 * from DataPForHo  with (UpdLock, Rowlock) where r=0 and t=0 and isSync=0 order by SeqNo, CDT";
                    dataForHoDS = dataBase.ExecuteDataset(tran, CommandType.Text, strSql);
                    strSuccess = vpnHelper.sendDataPForHO(dataForHoDS);

                    if (strSuccess)
                    {
                        string dataForPHOId = dataForHoDS.Tables[0].Rows[0]["DataPForHOId"].ToString();
                        strSql = "Update DataPForHo Set IsSync=1 where DataPForHoId='" + EscapeSqlValue(dataForPHOId) +
                                 "' and R=0 and T=0 ";
                        dataBase.ExecuteNonQuery(tran, CommandType.Text, strSql);
                    }
                    tran.Commit();
                }
            }
            catch (Exception ex)
            {
                // Re-raised as a plain Exception whose message is the full ToString of the
                // original, so callers see text and stack in the message but no inner exception or
                // original type.
                throw new Exception(ex.ToString());
            }
            finally
            {
                if (tran != null)
                {
                    tran.Dispose();
                }
            }

            return strSuccess;
        }

        /// <summary>
        /// This and the following thin wrappers each build a new VPN_ServerHelperDB from the stored
        /// login and pass the call through unchanged. The class name, method name and parameter
        /// array describe the head-office call to make.
        /// </summary>
        public DataSet getDataSetFromHO(String classWithNamespace, String methodName, Object[] objParameters)
        {
             VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
      
            DataSet ds = vpnHelper.getDataSetFromHO(classWithNamespace, methodName, objParameters);
          
            return ds;
        }
     
        /// <summary>
        /// The array is passed by ref so the helper can replace it, letting results come back to
        /// the caller in objParameters.
        /// </summary>
        public void fillServerData(String classWithNamespace, String methodName, ref Object[] objParameters)
        {
             VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            vpnHelper.fillServerData(classWithNamespace, methodName, ref objParameters);
        }

        public bool fillServerDataWithStatus(String classWithNamespace, String methodName, ref Object[] objParameters)
        {
             VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.fillServerDataWithStatus(classWithNamespace, methodName, ref objParameters);
        }
  
        public bool getBranchDataSyncStatus(String classWithNamespace, String methodName, ref Object[] objParameters)
        {
            VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.getBranchDataSyncStatus(classWithNamespace, methodName, ref objParameters);
        }

        public DataSet getServerDataByNotifyID(String classWithNamespace, String methodName, ref Object[] objParameters)
        {
            VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.getServerDataByNotifyID(classWithNamespace, methodName, ref objParameters);
        }
   
        public int getServerIntValue(String classWithNamespace, String methodName, ref Object[] objParameters)
        {
           VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.getServerIntValue(classWithNamespace, methodName, ref objParameters);
        }
    
        public String getServerStringValue(String classWithNamespace, String methodName, ref Object[] objParameters)
        {
            VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.getServerStringValue(classWithNamespace, methodName, ref objParameters);
        }
     
        public decimal getServerDecimalValue(String classWithNamespace, String methodName, ref Object[] objParameters)
        {
            VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.getServerDecimalValue(classWithNamespace, methodName, ref objParameters);
        }
     
        public double getServerDoubleValue(String classWithNamespace, String methodName, ref Object[] objParameters)
        {
            VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.getServerDoubleValue(classWithNamespace, methodName, ref objParameters);
        }
   
        public DateTime getServerDateTime(String classWithNamespace, String methodName, ref Object[] objParameters)
        {
            VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.getServerDateTime(classWithNamespace, methodName, ref objParameters);
        }
    
        public DataSet getServerDataSet(String classWithNamespace, String methodName, ref Object[] objParameters)
        {
            VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.getServerDataSet(classWithNamespace, methodName, ref objParameters);
        }
  
        /// <summary>
        /// Overload for server methods that take no parameters; nothing is passed by ref.
        /// </summary>
        public DataSet getServerDataSet(String classWithNamespace, String methodName)
        {
            VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.getServerDataSet(classWithNamespace, methodName);
        }
    
        public bool getServerBoolValue(String classWithNamespace, String methodName, ref Object[] objParameters)
        {
             VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.getServerBoolValue(classWithNamespace, methodName, ref objParameters);
        }
 
        public String saveToBusiness(String classWithNamespace, String methodName, Object[] objParameters)
        {
             VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.saveToBusiness(classWithNamespace, methodName, objParameters);
        }
  
        public String getStringFromHO(String classWithNamespace, String methodName, Object[] objParameters)
        {
             VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.getStringFromHO(classWithNamespace, methodName, objParameters);
        }
   
        public int getIntegerFromHO(String classWithNamespace, String methodName, Object[] objParameters)
        {
             VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.getIntegerFromHO(classWithNamespace, methodName, objParameters);
        }
        
        /// <summary>
        /// Reads the 'CURL' value from ConfigSub under config master '#CM644'. A missing row (null)
        /// or a NULL column (DBNull) yields an empty string rather than an exception.
        /// </summary>
        public String getVPN_URL()
        {
            Object objURL;
            try
            {
                DataBase DB = new DataBase(_loginModel);
                String sqlTag4URL = "Select AnyValue from ConfigSub where ConfigMastId='#CM644' and ConfigCode='CURL' and R=0 and T=0 ";
                using (IDbConnection con = DB.GetConnection())
                {
                    objURL = DB.ExecuteScalar(con, CommandType.Text, sqlTag4URL);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


            return ((objURL != DBNull.Value) && (objURL != null)) ? objURL.ToString() : String.Empty;
        }
        
        /// <summary>
        /// Same lookup as getVPN_URL but for config code 'NURL'. It also returns an empty string
        /// when nothing is set.
        /// </summary>
        public String getNotify_URL()
        {
            Object objURL;
            try
            {
                DataBase DB = new DataBase(_loginModel);
                String sqlTag4URL = "Select AnyValue from ConfigSub where ConfigMastId='#CM644' and ConfigCode='NURL' and R=0 and T=0 ";
                using (IDbConnection con = DB.GetConnection())
                {
                    objURL = DB.ExecuteScalar(con, CommandType.Text, sqlTag4URL);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


            return ((objURL != DBNull.Value) && (objURL != null)) ? objURL.ToString() : String.Empty;
        }

        /// <summary>
        /// Passes the entry date through to the helper's checkBranch and returns its string result
        /// as is.
        /// </summary>
        public string checkBranch(DateTime dtEntryDt)
        {
             VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.checkBranch(dtEntryDt);
        }

        /// <summary>
        /// Returns the helper's availability check directly; no local database access.
        /// </summary>
        public bool isVpnAvailable()
        {
            VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.isVpnAvailable();
        }
 
        /// <summary>
        /// Returns LastDt of one active DataFromHo row as text. No row gives null, which maps to an
        /// empty string, and a NULL LastDt gives DBNull, whose ToString is also empty.
        /// </summary>
        public string getLastDateById(string strDataFromHoId)
        {

            // Settings.dbNoLockString is inserted right after the table name, before WHERE.
            string query = "SELECT LastDt FROM DataFromHo " +
                                      Settings.dbNoLockString + " WHERE R = 0 AND T = 0 and DataFromHoId = '" + EscapeSqlValue(strDataFromHoId) + "'";
            Object scalar;
            var db = new DataBase(_loginModel);
            using (IDbConnection con = db.GetConnection())
            {
                scalar = db.ExecuteScalar(con, CommandType.Text, query);
            }
            return scalar == null ? string.Empty : scalar.ToString();
        }

        /// <summary>
        /// Overwrites LastDt for the given id. Unlike the read above, there is no R or T filter.
        /// ExecuteScalar is used only to run the statement; its result is discarded.
        /// </summary>
        public void updateLastDateById(string strDataFromHoId,string strDt)
        {
            string query = "update DataFromHo set LastDt  = '" + EscapeSqlValue(strDt) + "' WHERE  DataFromHoId = '" + EscapeSqlValue(strDataFromHoId) + "'";
            var db = new DataBase(_loginModel);
            using (IDbConnection con = db.GetConnection())
            {
                db.ExecuteScalar(con, CommandType.Text, query);
            }
        }
  
        /// <summary>
        /// Runs on the caller's transaction, so it sees that transaction's uncommitted changes and
        /// takes part in its commit or rollback. strTable is inserted as is and is also the key
        /// under which rows are merged into dataForHoDS.
        /// </summary>
        public void fillDSForHO(DataSet dataForHoDS, string strTable, string strEDt, IDbTransaction tran)
        {
            var db = new DataBase(_loginModel);
            // Matches EDt exactly after Utility.CleanDateTime, so only rows stamped with that same
            // entry time are collected.
            string query = " Select * from " + strTable + " WHERE T = 0 and EDt='" + Utility.CleanDateTime(strEDt) + "'";
            DataSet ds = db.ExecuteDataset(tran, CommandType.Text, query);
            // Calling fillDSForHO again with the same table adds rows to it. When the table is
            // new, an empty table is added first and Merge copies the columns in along with the
            // rows.
            if (dataForHoDS.Tables.Contains(strTable))
            {
                dataForHoDS.Tables[strTable].Merge(ds.Tables[0]);
            }
            else
            {
                dataForHoDS.Tables.Add(strTable);
                dataForHoDS.Tables[strTable].Merge(ds.Tables[0]);
            }
        }
  
        public string getHOServerDt()
        {
            VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.getHOServerDt();
        }

        /// <summary>
        /// strCondi is appended after AND as a raw SQL predicate, so the caller must pass a
        /// complete, valid condition. EntryType shows 'Edit' for IsNewData 0 and 'New' for any
        /// other value. Rows are ordered by EDt.
        /// </summary>
        public DataSet getDataForHo(string strCondi)
        {
            var strSql = " SELECT DataForHOId, " +
                         "FactTable, " +
                         "FactTableID, " +
                         "case IsNewData when 0 then 'Edit' else 'New' end as EntryType, " +
                         "CDt as Last_Update_Date " +
                         "FROM DataForHO " +
                         Settings.dbNoLockString + " WHERE R = 0 AND T = 0 and " + strCondi + " order by EDt";
            var dsDataForHo = new DataSet();
            var objDataBase = new DataBase(_loginModel);
            using (IDbConnection con = objDataBase.GetConnection())
            {
                dsDataForHo = objDataBase.ExecuteDataset(con, CommandType.Text, strSql);
            }
            return dsDataForHo;
        }
 
        /// <summary>
        /// Same pattern as getDataForHo over DataFromHO. dbNoLockString follows the table name with
        /// no space added here, so it must carry its own leading space.
        /// </summary>
        public DataSet getDataFromHo(string strCondi)
        {
            var strSql = " SELECT DataSetType as Particulars, " +
                         "lastDt as Last_Update_Date " +
                         "FROM DataFromHO" +
                         Settings.dbNoLockString + " WHERE R = 0 AND T = 0 and " + strCondi + " order by EDt";
            var dsDataFromHO = new DataSet();
            var objDataBase = new DataBase(_loginModel);
            using (IDbConnection con = objDataBase.GetConnection())
            {
                dsDataFromHO = objDataBase.ExecuteDataset(con, CommandType.Text, strSql);
            }
            return dsDataFromHO;
        }

        /// <summary>
        /// Saves the whole DataSet through DataBase.UpdateDataset in BranchToDist mode inside one
        /// transaction. It returns true once committed and never returns false; any failure is
        /// thrown as DALException with " [Updatefailure]" appended and the DataSet attached.
        /// </summary>
        public bool updateDataForBR(DataSet dataForBranchDS)
        {
            bool strSuccess = false;
            System.Data.IDbTransaction tran = null;
            var objDataBase = new DataBase(_loginModel);
            try
            {
                using (IDbConnection con = objDataBase.GetConnection())
                {
                    tran = con.BeginTransaction(IsolationLevel.ReadCommitted);

                    objDataBase.UpdateDataset(dataForBranchDS, EntryEnum.BranchToDist, tran);

                    tran.Commit();
                    strSuccess = true;
                }
            }
            catch (Exception ex)
            {
                throw new Common.DALException(ex.Message + " [Updatefailure]", ex, dataForBranchDS);
            }
            return strSuccess;
        }

        /// <summary>
        /// Passes the set to DataBase.prepareDsForUpdation with "DataForBR" as the table and
        /// BranchToDist mode. prepareDsForDataForBR calls it on the set it builds before returning.
        /// </summary>
        public void prepareDSForUpdation(DataSet distDS)
        {
            var objDataBase = new DataBase(_loginModel);
            objDataBase.prepareDsForUpdation(distDS, "DataForBR", EntryEnum.BranchToDist);
        }

        /// <summary>
        /// Returns one row per pending distribution entry for the given notify id and target
        /// location, joining DataForBR with DataForBRDet, oldest CDt first. Only active headers and
        /// detail rows with R=0 and IsSync=0 are included.
        /// </summary>
        public DataSet getDistDataForBR(string strNotifyId, string strDistLocId)
        {
            var distDs = new DataSet();
            try
            {
                string strQry = " select DataForBR.DataForBRID, " +
                                "DataForBR.ByteData, " +
                                "DataForBR.NotifyID, " +
                                "DataForBRDet.DataForBRDetID " +
                                " from DataForBR with (UpdLock, Rowlock) inner join dataforbrdet on dataforbr.dataforbrid=dataforbrdet.dataforbrid " +
                                " where DataForBR.R = 0 and DataForBR.T=0 and DataForBrDet.R=0 " +
                                "and DataForBRDet.IsSync=0  and DataForBR.NotifyId='" + EscapeSqlValue(strNotifyId) + "' " +
                                "and DataForBRDet.DistLocId='" + EscapeSqlValue(strDistLocId) + "' " +
                                "order by DataForBR.CDt ";
                var objDataBase = new DataBase(_loginModel);
                using (IDbConnection con = objDataBase.GetConnection())
                {
                    distDs = objDataBase.ExecuteDataset(con, CommandType.Text, strQry);
                }
                    
                    
            }
            catch (Exception ex)
            {
                // The attached DataSet is the one built so far; it is empty if the query itself
                // failed.
                throw new Common.DALException(ex.Message + " [Updatefailure]", ex, distDs);
            }
            return distDs;
        }
 
        /// <summary>
        /// Variant of getDistDataForBR in which a raw caller-supplied predicate replaces the
        /// notify-id filter. Unlike that method, it does not filter on DataForBRDet.R.
        /// </summary>
        public DataSet getDistDataForBRByCondi(string strCondi, string strDistLocID)
        {
            var distDs = new DataSet();
            try
            {
                string strQry = " select DataForBR.DataForBRID, " +
                               "DataForBR.ByteData, " +
                               "DataForBR.NotifyID, " +
                               "DataForBRDet.DataForBRDetID " +
                               " from DataForBR with (UpdLock, Rowlock) inner join dataforbrdet on dataforbr.dataforbrid=dataforbrdet.dataforbrid " +
                               " where DataForBR.R = 0 and DataForBR.T=0 and DataForBRDet.IsSync=0 and " + strCondi +
                               " and DataForBRDet.DistLocId='" + EscapeSqlValue(strDistLocID) + "' " +
                               "order by DataForBR.CDt";
                var objDataBase = new DataBase(_loginModel);
                using (IDbConnection con = objDataBase.GetConnection())
                {
                    distDs = objDataBase.ExecuteDataset(con, CommandType.Text, strQry);
                }
            }
            catch (Exception ex)
            {
                throw new Common.DALException(ex.Message + " [Updatefailure]", ex, distDs);
            }
            return distDs;
        }
 
        /// <summary>
        /// Hands the set to DataBase.MergeMasterData. Returns true when that call completes and
        /// otherwise throws DALException carrying the set.
        /// </summary>
        public bool MergeDistData(DataSet mergeDistDS)
        {
            bool strSuccess = false;
            try
            {
                var objDataBase = new DataBase(_loginModel);
                objDataBase.MergeMasterData(mergeDistDS);
                strSuccess = true;
            }
            catch (Exception ex)
            {
                throw new Common.DALException(ex.Message + " [Updatefailure]", ex, mergeDistDS);
            }
            return strSuccess;
        }
  
        /// <summary>
        /// Marks one DataForBRDet row as delivered: IsSync=1 and EDt set to the current entry date.
        /// Utility.CleanDate is used here, while the DataForHo paths use CleanDateTime. It returns
        /// true after the statement runs; errors are re-raised as a plain Exception with the
        /// original text.
        /// </summary>
        public bool setSyncStatusById(string strDataForBRDetId)
        {
            bool strSuccess = false;
            
            try
            {

                var objDataBase = new DataBase(_loginModel);
                DateTime EntryDate = objDataBase.GetEntrydt();
                string strEDT = Utility.CleanDate(EntryDate.ToString());

                string strQry = " update DataForBRDet set IsSync=1, EDt='" + strEDT + "' where DataForBRDet.DataForBRDetId='" + EscapeSqlValue(strDataForBRDetId) + "'";
                using (IDbConnection con = objDataBase.GetConnection())
                {
                    objDataBase.ExecuteNonQuery(con, CommandType.Text, strQry);
                    strSuccess = true;
                }
                
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            return strSuccess;
        }
  
        /// <summary>
        /// Lists every distribution entry for a notify id and fact row, with the location name and
        /// IsSync shown as 'No' for 0 and 'Yes' otherwise. The inner join on LocSec drops detail
        /// rows whose DistLocId has no LocSec row.
        /// </summary>
        public DataSet getDataForBRList(string strNotifyID, string factTableId)
        {
            DataSet ds = new DataSet();
            try
            {
                string strQry = " select DataForBR.DataForBRID, " +
                                "DataForBR.NotifyID, " +
                                "DataForBR.EDt as SyncDt, " +
                                " DataForBR.FactTable, " +
                                "DataForBRDet.DataForBRDetID, " +
                                "DataForBRDet.DistLocId, " +
                                "LocSec.Name, " +
                                " case DataForBRDet.IsSync when 0 then 'No' else 'Yes' end as IsSync" +
                                " from DataForBR " +
                                "inner join DataForBRDet on DataForBR.DataForBRId=DataForBRDet.DataForBRId " +
                                "inner join LocSec on LocSec.LocSecId = DataForBRDet.DistLocId " +
                                " where DataForBR.R = 0 and DataForBR.T=0 and " +
                                " DataForBR.NotifyId='" + EscapeSqlValue(strNotifyID) + "' and DataForBR.FactTableId='" + EscapeSqlValue(factTableId) + "'"; 
                var objDataBase = new DataBase(_loginModel);
                using (IDbConnection con = objDataBase.GetConnection())
                {
                    ds = objDataBase.ExecuteDataset(con, CommandType.Text, strQry);
                }
               
                    
            }
            catch (Exception ex)
            {
                throw new Common.DALException(ex.Message + " [Updatefailure]", ex, ds);
            }
            return ds;
        }

        /// <summary>
        /// True when ExecuteScalar finds at least one active DataForBR row for the notify id and
        /// fact id, since it returns null only when no row matches.
        /// </summary>
        public bool isDataSyncToHo(string strNotifyID, string factTableId)
        {
            object isPresentId = null;
            try
            {
                string strQry = " select DataForBRID from DataForBR where R=0 and T=0 and  NotifyId='" + EscapeSqlValue(strNotifyID) + "' and FactTableId='" + EscapeSqlValue(factTableId) + "'";
                var objDataBase = new DataBase(_loginModel);
                using (IDbConnection con = objDataBase.GetConnection())
                {
                    isPresentId = objDataBase.ExecuteScalar(con, CommandType.Text, strQry);
                }
               
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            return (isPresentId == null ? false : true);
        }

        /// <summary>
        /// Builds a new DataForBrDS with a single DataForBR row carrying the whole branchDS as XML
        /// bytes, plus one DataForBRDet row per location, then prepares it for update. If branchDS
        /// is null or has no tables or no rows in factTableName, the empty DataForBrDS is returned.
        /// </summary>
        public DataSet prepareDsForDataForBR(DataSet branchDS, string factTableName, string factTableNameId, string notifyID)
        {
            var dataForBrds = new DataForBrDS();
            
            try
            {
                // The factTableName table must exist in branchDS. If it does not,
                // Tables[factTableName] is null and the resulting exception is re-raised from the
                // catch below.
                if (branchDS != null && branchDS.Tables.Count > 0 && branchDS.Tables[factTableName].Rows.Count > 0)
                {

                    // Read-only columns are dropped from a copy, not from branchDS. The loops
                    // enumerate the original's columns, since removing from the collection being
                    // enumerated would throw.
                    DataSet tempDS = branchDS.Copy();
                    foreach (System.Data.DataTable dataTable in branchDS.Tables)
                    {
                        foreach (System.Data.DataColumn dataColumn in dataTable.Columns)
                        {
                            if (dataColumn.ReadOnly)
                            {
                                tempDS.Tables[dataTable.TableName].Columns.Remove(dataColumn.ColumnName);
                            }
                        }
                    }

                    var objControlDB = new ControlDB(_loginModel);
                    // Primary id and sequence number for the new DataForBR row both come from
                    // ControlDB. All values are read from the first row of the fact table.
                    string dataForBrId = objControlDB.newPrimaryIDSmall("DataForBR");
                    string seqNo = objControlDB.newSequenceID("DataForBR");
                    DataRow masterTableDataRow = tempDS.Tables[factTableName].Rows[0];
                    string tNo = masterTableDataRow["TNo"].ToString();
                    // A blank TNo on the fact row is replaced with a fresh transaction number from
                    // TranDB.getTranNo.
                    if (string.IsNullOrEmpty(tNo))
                    {
                        tNo = TranDB.getTranNo(_loginModel);
                    }
                    string entryDate = masterTableDataRow["Edt"].ToString();
                    string factTableID = masterTableDataRow[factTableNameId].ToString();
                    // For the table name 'ratemast', compared case-insensitively, the DataForBR id
                    // reuses the fact row's own id and the id generated above is not used.
                    if (factTableName.ToLower() == "ratemast")
                    {
                        dataForBrId = factTableID;
                    }
                    string locID = masterTableDataRow["LocID"].ToString();
                    string phID = masterTableDataRow["PhID"].ToString();

                    var objDataBase = new DataBase(_loginModel);
                    DateTime EntryDate = objDataBase.GetEntrydt();
                    var memoryStream = new MemoryStream();
                    // WriteSchema embeds the schema with the data, which lets
                    // getDistDSByFactIdAndSendForBr rebuild the tables with ReadSchema.
                    tempDS.WriteXml(memoryStream, System.Data.XmlWriteMode.WriteSchema);
                    byte[] byteData = memoryStream.ToArray();

                    System.Data.DataRow newDataWFRow = ((System.Data.DataSet)dataForBrds).Tables["DataForBR"].NewRow();
                    newDataWFRow["DataForBrId"] = dataForBrId;
                    newDataWFRow["FactTableId"] = factTableID;
                    // EDT gets the current entry date from DataBase, while FactEdt keeps the fact
                    // row's own Edt as text.
                    newDataWFRow["EDT"] = EntryDate;
                    newDataWFRow["LocId"] = locID;
                    newDataWFRow["PhId"] = phID;
                    newDataWFRow["FactTable"] = factTableName;
                    newDataWFRow["TNo"] = tNo;
                    newDataWFRow["FactEdt"] = entryDate;
                    newDataWFRow["ByteData"] = byteData;
                    newDataWFRow["SeqNo"] = seqNo;
                    newDataWFRow["NotifyID"] = notifyID;
                    ((System.Data.DataSet)dataForBrds).Tables["DataForBR"].Rows.Add(newDataWFRow);

                    var objLocDB = new LocDB(_loginModel);
                    var locSecDS = objLocDB.getLocationsIncludeExtentionCounter();
                    
                    if (locSecDS != null && locSecDS.Tables.Count > 0 && locSecDS.Tables[0].Rows.Count > 0)
                    {
                        // One base id is drawn for all detail rows; each row's id is that base
                        // plus "_" and a counter.
                        var dataForBrDetId = objControlDB.newPrimaryIDSmall("DataForBRDet");
                        int count = 1;
                       
                        foreach (System.Data.DataRow locSecRow in locSecDS.Tables[0].Rows)
                        {
                            // The active PH location is skipped, and the counter advances only for
                            // locations that get a row. For example, with locations A, active PH
                            // and B, A becomes base_1 and B becomes base_2.
                            if (locSecRow["LocSecID"].ToString() != Common.Settings.companyInfo.ActivePHID)
                            {
                                System.Data.DataRow newDataForBrDetRow = ((System.Data.DataSet)dataForBrds).Tables["DataForBRDet"].NewRow();
                                string Id = dataForBrDetId + "_" + count.ToString();
                                newDataForBrDetRow["DataForBrDetId"] = Id;
                                newDataForBrDetRow["EDT"] = EntryDate;
                                newDataForBrDetRow["LocId"] = locID;
                                newDataForBrDetRow["PhId"] = phID;
                                newDataForBrDetRow["TNo"] = tNo;
                                newDataForBrDetRow["DataForBrId"] = dataForBrId;
                                newDataForBrDetRow["DistLocId"] = locSecRow["LocSecId"].ToString();
                                newDataForBrDetRow["IsSync"] = 0;
                                ((System.Data.DataSet)dataForBrds).Tables["DataForBRDet"].Rows.Add(newDataForBrDetRow);
                                count++;
                            } 
                        }
                    }

                    // Prepares the finished set through prepareDSForUpdation; nothing is saved to
                    // the database here.
                    prepareDSForUpdation(dataForBrds);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            return dataForBrds;
        }

        /// <summary>
        /// Finds the unsynced DataForHO row for a given fact table and id, rebuilds the DataSet
        /// stored in its byteData, sends it to head office and marks the row IsSync=2. All of this
        /// happens in one transaction, and it returns true only when the send and the update both
        /// complete.
        /// </summary>
        public bool getDistDSByFactIdAndSendForBr(String factTableName, string strFactTableID)
        {
            var strSuccess = false;
            System.Data.IDbTransaction tran = null;
            var objDataBase = new DataBase(_loginModel);
            try
            {
                DataSet distDS;
                string strQry = " select * from DataForHO with (UpdLock, Rowlock) where FactTableId='" + EscapeSqlValue(strFactTableID) + "' and IsSync=0 and FactTable='" + EscapeSqlValue(factTableName) + "'";
                using (System.Data.IDbConnection conn = objDataBase.GetConnection())
                {

                    tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                    distDS = objDataBase.ExecuteDataset(tran, CommandType.Text, strQry);
                    // When several rows match, only the first is sent.
                    if (distDS != null && distDS.Tables.Count > 0 && distDS.Tables[0].Rows.Count > 0)
                    {
                        DataRow dataForHoRow = distDS.Tables[0].Rows[0];
                        DataSet branchDS = new DataSet();
                        string dataForHOId = dataForHoRow["DataForHOId"].ToString();
                        byte[] byteData = (byte[])(dataForHoRow["byteData"]);
                        var outstream = new MemoryStream(byteData);
                        // DTD processing is prohibited and no resolver is set, so the stored XML
                        // is parsed without fetching or expanding anything outside the bytes.
                        var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                        using (XmlReader xmlReader = XmlReader.Create(outstream, readerSettings))
                        {
                            branchDS.ReadXml(xmlReader, System.Data.XmlReadMode.ReadSchema);
                        }
                        // If no row was found or the send fails, Commit is never called and the
                        // finally block disposes the transaction uncommitted. The row stays at
                        // IsSync=0 in that case. A row marked 2 no longer matches the isSync=0
                        // filter in getDataForHOandUpdate either.
                        if (sendDataForBR(branchDS))
                        {
                            strQry = "Update DataForHo Set IsSync=2 where DataForHoId='" + EscapeSqlValue(dataForHOId) + "' and R=0 and T=0 ";
                            objDataBase.ExecuteNonQuery(tran, CommandType.Text, strQry);
                            tran.Commit();
                            strSuccess = true;
                        }
                    }
                }
                   
            }
            catch (Exception ex)
            {
                // The new exception keeps the original message and its inner exception; the
                // original exception object itself is not attached.
                throw new Exception(ex.Message, ex.InnerException);
            }
            finally
            {
                if (tran != null)
                {
                    tran.Dispose();
                }
            }
            return strSuccess;
        }
   
        /// <summary>
        /// Asks head office to run BusinessRules.VPN_Helper.updateDataForBR with the DataSet as its
        /// only parameter and returns the reported status. Any array the server writes back through
        /// the ref parameter is ignored.
        /// </summary>
        public bool sendDataForBR(DataSet distDS)
        {
            bool strSuccess = false;
            object[] objParameters = new object[] { distDS };
            strSuccess = fillServerDataWithStatus("BusinessRules.VPN_Helper", "updateDataForBR", ref objParameters);
            return strSuccess;
        }

        /// <summary>
        /// Passes the id to the helper and returns its DataSet unchanged.
        /// </summary>
        public DataSet getUpdateDSDataForHoByID(string strDataForHoId)
        {
            VPN_ServerHelperDB vpnHelper = new VPN_ServerHelperDB(_loginModel);
            return vpnHelper.getUpdateDSDataForHoByID(strDataForHoId);
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal; for example,
        /// a'b becomes a''b. Null is returned as null, which string concatenation turns into an
        /// empty string inside the quotes.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
