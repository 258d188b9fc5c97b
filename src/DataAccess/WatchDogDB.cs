/*
 * Reads and updates WatchDog rows through DataBase. Each method creates DataBase from the stored
 * login context and runs its SQL on a connection that a using block disposes.
 */
using System;
using Common.Model;
using SmUtils;
using System.Data;
using Common.Messages;
using Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace DataAccess
{
    public class WatchDogDB
    {
        private LoginModel _loginModel { get; set; }

        public WatchDogDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }
 
        /// <summary>
        /// strCondi is inserted as-is after "and", so it must be a complete SQL condition. Rows are
        /// limited to r = 0 and t = 0, joined to locsec on phid, and sorted by Verified ascending,
        /// then newest Dt first.
        /// </summary>
        public DataSet getWatchDogEventByCondi(string strCondi)
        {
            DataBase dbase = new DataBase(_loginModel);
            DataSet ds;
            string strsql = "SELECT WatchDog.WatchDogID,FactId,watchdog.Mid,watchdog.FactTblName, LocSec.Name as locsecName,watchdog.Description,watchdog.Dt ,  watchdog.FactDt ,Verified ,CASE WHEN VERIFIED = " + 1 + " THEN 'OPEN' ELSE 'OPEN'  end as V from watchdog inner join locsec on watchdog.phid = locsec.locsecid  Where  WatchDog.r = 0 and WatchDog.t = 0  and " + strCondi + " order by Verified , watchdog.Dt  desc ";
            using (IDbConnection conn = dbase.GetConnection())
            {
                ds = dbase.ExecuteDataset(conn, CommandType.Text, strsql);
                return ds;
              
            }
        }

        /// <summary>
        /// Sets Verified to 1 for one id inside a read-committed transaction. Returns true after
        /// commit; otherwise the exception propagates, and the finally disposes the transaction
        /// either way.
        /// </summary>
        public bool updateVerified(string strWatchDogID)
        {
            DataBase dbase = new DataBase(_loginModel);

            string strSql = "Update WatchDog Set Verified = " + 1 + "   WHERE WatchDogID ='" + (strWatchDogID ?? "").Replace("'", "''") + "'";

            IDbTransaction tran = null;
            try
            {
                using (IDbConnection conn = dbase.GetConnection())
                {
                    tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);

                    dbase.ExecuteNonQuery(tran, CommandType.Text, strSql);


                    tran.Commit();
                    return true;
                }
            }
            catch { throw; } finally { if (tran != null) tran.Dispose(); }
        }

        /// <summary>
        /// Fetches every column of one WatchDog row by id, with single quotes doubled and a null id
        /// sent as an empty string.
        /// </summary>
        public DataSet getById(string strId)
        {
            DataBase dbase = new DataBase(_loginModel);
            DataSet ds;
            string strsql = " Select *  from WatchDog "+Settings.dbNoLockString+" where WatchDogId ='" + (strId ?? "").Replace("'", "''") + "'";
            using (IDbConnection conn = dbase.GetConnection())
            {
                ds = dbase.ExecuteDataset(conn, CommandType.Text, strsql);
                return ds;

            }
        }
    }
}
