/*
 * Saves and reads CommentMast rows; getCommentList selects them by FactTableId. post and
 * postEntryMode both push a typed dataset through DataBase inside one ReadCommitted transaction.
 * postEntryMode first runs Utility.fillEntryModeFlag on the dataset and leaves out TrackUpdate.
 * The readers build SQL text with escaped ids and return ExecuteDataset results from a connection
 * opened per call.
 */
using System;
using System.Data;
using Common.Model;
using Common;

namespace DataAccess
{
    public class CommentMastDB
    {
        private LoginModel _loginModel { get; set; }

        public CommentMastDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes so the id stays inside its quoted literal; null becomes an empty
        /// literal after concatenation.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Order matters: prepare, track, write, then UpdateDataForHO, committing only after all
        /// four succeed. Exceptions are rethrown and the transaction is disposed in finally.
        /// </summary>
        public bool post(Common.CommentMastDS commentMastDS, EntryEnum entry)
        {
            DataBase db = new DataBase(_loginModel);
            IDbTransaction tran = null;
            try
            {
                using (IDbConnection conn = db.GetConnection())
                {
                    tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                    db.prepareDsForUpdation((System.Data.DataSet)commentMastDS, "CommentMast", entry);
                    db.TrackUpdate((System.Data.DataSet)commentMastDS, entry, tran, "CommentMast", "CommentMastId");
                    db.UpdateDataset((System.Data.DataSet)commentMastDS, entry, tran, "CommentMast", "CommentMastId");
                    db.UpdateDataForHO(commentMastDS, entry, tran, "CommentMast", "CommentMastId");
                    tran.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (tran != null) tran.Dispose();
            }
        }
        public bool postEntryMode(Common.CommentMastDS commentMastDS, EntryEnum entry, int billTypeSecurity)
        {
            DataBase db = new DataBase(_loginModel);
            IDbTransaction tran = null;
            try
            {
                // This runs before the connection opens, so whatever it changes in the dataset is
                // in place before prepareDsForUpdation and the writes read it. billTypeSecurity is
                // passed straight through.
                Utility.fillEntryModeFlag((System.Data.DataSet)commentMastDS, billTypeSecurity, _loginModel);
                using (IDbConnection conn = db.GetConnection())
                {
                    tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                    db.prepareDsForUpdation((System.Data.DataSet)commentMastDS, "CommentMast", entry);
                    db.UpdateDataset((System.Data.DataSet)commentMastDS, entry, tran, "CommentMast", "CommentMastId");
                    db.UpdateDataForHO(commentMastDS, entry, tran, "CommentMast", "CommentMastId");
                    tran.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (tran != null) tran.Dispose();
            }
        }
        public void fillByID(CommentMastDS commentMastDS, string commentMastId)
        {
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                // Fills the caller's dataset in place, using CommentMastId as the key column;
                // nothing is returned.
                db.FillDatasetByID((System.Data.DataSet)commentMastDS, conn, "CommentMastId", commentMastId);
            }
        }
        public DataSet getentityproperty(string commentMastId)
        {
            // Returns all columns of the matching row with R at 0, or an empty table for an
            // unknown id.
            string strSQL = "SELECT CommentMast.* FROM CommentMast " + Settings.dbNoLockString + " WHERE CommentMast.R = 0 AND CommentMast.CommentMastId='" + escapeSql(commentMastId) + "'";
            DataSet ds;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                ds = db.ExecuteDataset(conn, CommandType.Text, strSQL);
            }
            return ds;
        }
        public DataSet getCommentList(string factTableId)
        {
            // Rows that share a DT are ordered by TNO, giving a stable sequence for rows with the
            // same date.
            string strSQL = "SELECT CommentMastId, Dt,Note,UN,FactTableId,LocId,Mid " +
                             "FROM CommentMast " + Settings.dbNoLockString + " WHERE R = 0 AND FactTableId ='" + escapeSql(factTableId) + "' ORDER BY DT,TNO";
            DataSet ds;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                ds = db.ExecuteDataset(conn, CommandType.Text, strSQL);
            }
            return ds;
        }
    }
}
