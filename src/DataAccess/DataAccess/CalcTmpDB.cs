/*
 * Reads and writes CalcTmpM master rows and their CalcTmpD detail rows through DataBase, opening a
 * fresh connection per call from the stored LoginModel. post pushes a typed dataset through
 * prepareDsForUpdation, TrackUpdate, UpdateDataset and UpdateDataForHO inside one ReadCommitted
 * transaction. The read methods build SQL text and return the ExecuteDataset result. Id values are
 * quoted through escapeSql, while getCalcTmpMList takes caller-written SQL.
 */
using System;
using System.Data;
using Common;
using Common.Model;

namespace DataAccess
{
    public class CalcTmpDB
    {
        private LoginModel _loginModel { get; set; }
        public CalcTmpDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example
        /// it's becomes it''s. Null stays null, which string concatenation then turns into an empty
        /// literal ''.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The steps run in a fixed order on one transaction: prepare, track, write, then
        /// UpdateDataForHO. Commit happens only after all of them succeed, so true is the only
        /// value returned. Any failure surfaces as a DALException that carries the dataset.
        /// </summary>
        public bool post(Common.CalcTmpDS calcTmpDS, EntryEnum entry)
        {
            IDbTransaction tran = null;
            DataBase db = new DataBase(_loginModel);
            try
            {
                using (IDbConnection conn = db.GetConnection())
                {
                    tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                    db.prepareDsForUpdation((System.Data.DataSet)calcTmpDS, "CalcTmpM", entry);

                    db.TrackUpdate((System.Data.DataSet)calcTmpDS, entry, tran, "CalcTmpM", "CalcTmpMId");
                    db.UpdateDataset((System.Data.DataSet)calcTmpDS, entry, tran, "CalcTmpM", "CalcTmpMId");

                    db.UpdateDataForHO(calcTmpDS, entry, tran, "CalcTmpM", "CalcTmpMId");
                    tran.Commit();
                    return true;
                }

            }
            catch (Exception ex)
            {
                throw new DALException("Updataion failure", ex, calcTmpDS);
            }
            finally
            {
                if (tran != null) tran.Dispose();
            }
        }
        public void fillByID(CalcTmpDS calcTmpDS, string calcTmpMId)
        {
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                // Fills the caller's dataset in place, using CalcTmpMId as the key column; nothing
                // is returned.
                db.FillDatasetByID((System.Data.DataSet)calcTmpDS, conn, "CalcTmpMId", calcTmpMId);
            }
        }
        public DataSet getentityproperty(string calcTmpMId)
        {
            // Unlike the list queries, this adds no table hint from Settings. It returns every
            // column of the one matching row with R at 0, or an empty table for an unknown id.
            string strSQL = "SELECT CalcTmpM.* FROM CalcTmpM WHERE (CalcTmpM.R = 0) AND  CalcTmpM.CalcTmpMId='" + escapeSql(calcTmpMId) + "'";
            DataSet ds;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                ds = db.ExecuteDataset(conn, CommandType.Text, strSQL);
            }
            return ds;
        }
        public DataSet getCalcTmpMList(string paraCondiString)
        {
            // paraCondiString is appended unescaped after AND, so callers must pass a complete SQL
            // predicate. Rows come back with the highest TNO first.
            string strSQL = "SELECT CalcTmpMId,Dt,TmpName,UN,T FROM CalcTmpM " + Common.Settings.dbNoLockString + " WHERE CalcTmpM.R = 0 AND " + paraCondiString + " ORDER BY CalcTmpM.TNO DESC";
            DataSet ds;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                ds = db.ExecuteDataset(conn, CommandType.Text, strSQL);
            }
            return ds;
        }
        public DataSet getCalcTmps()
        {
            // Lists only rows where both R and T are 0, sorted alphabetically by TmpName.
            string strSQL = "SELECT CalcTmpMId,TmpName FROM CalcTmpM " + Common.Settings.dbNoLockString + " WHERE CalcTmpM.R = 0 AND CalcTmpM.T = 0 ORDER BY CalcTmpM.TmpName";
            DataSet ds;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                ds = db.ExecuteDataset(conn, CommandType.Text, strSQL);
            }
            return ds;
        }

        public DataSet getCalcTmpByID(string calcTmpID)
        {
            // The inner join drops a master with no CalcTmpD rows, so such an id yields an empty
            // table. Only CalcTmpD.R is tested, not the master's. Master columns repeat on each
            // detail row, and rows are ordered by PrintOrder.
            string strSQL = "SELECT CalcTmpM.DT,CalcTmpM.CalcTmpMID, CalcTmpD.CalcTmpDID, CalcTmpD.Calctype, CalcTmpD.PrcntRate, CalcTmpD.Amount, " +
                                "  CalcTmpD.PrdSlabTrId, CalcTmpD.AmountType, CalcTmpD.AcmastId,CalcTmpD.PrintOrder " +
                                           "FROM CalcTmpM INNER JOIN " +
                                          "  CalcTmpD ON CalcTmpM.CalcTmpMID = CalcTmpD.CalcTmpMId " +
                                          "WHERE CalcTmpD.R = 0  AND CalcTmpM.CalcTmpMId ='" + escapeSql(calcTmpID) + "' ORDER BY CalcTmpD.PRINTORDER ";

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
