/*
 * Reads and saves location-kind records in the locKind table. Each method builds its own DataBase
 * helper from the stored login model and opens a connection that is disposed when the method
 * returns. post carries out its steps in a fixed order: it prepares the KindDS, tracks changes,
 * copies the kind's Name into the log, writes the rows, runs the HO update and commits. The two
 * query methods return the rows that are not flagged by R, and getentityproperty also skips rows
 * flagged by T.
 */
using System.Data;
using System.Data.Common;
using Common;
using Common.Helpers;
using Common.Model;

namespace DataAccess
{
    public class LocKindDB
    {
        /// <summary>
        /// Login context, set once in the constructor; every DataBase helper and TranDB.getTranNo
        /// call in this class receives it.
        /// </summary>
        private LoginModel _loginModel { get; set; }
        public LocKindDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Loads the locKind record and its related tables into ds. The match is made on the
        /// locKindId key column against KindId.
        /// </summary>
        public void fillByID(KindDS ds, string KindId)
        {
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection cn = db.GetConnection())
            {
                db.FillDatasetByID(ds, cn, "locKindId", KindId);
            }
        }

        /// <summary>
        /// Asks TranDB for a new transaction number and writes it into TNo of the first LocKind
        /// row, so the dataset must already hold at least one LocKind row.
        /// </summary>
        private void replanceTranNo(Common.KindDS ds)
        {
            string TranNo = TranDB.getTranNo(_loginModel);
            DataRow dr = ds.Tables["LocKind"].Rows[0];
            dr["TNo"] = TranNo;
        }

        /// <summary>
        /// Prepares ds for the entry type before any connection opens, then runs TrackUpdate,
        /// UpdateDataset and UpdateDataForHO inside a single ReadCommitted transaction. Commit is
        /// called only after all three succeed, and true is returned only after the commit.
        /// </summary>
        public bool post(KindDS ds, EntryEnum entry)
        {
            try
            {
                DataBase db = new DataBase(_loginModel);
                //*********prepare dataset for Update
                db.prepareDsForUpdation(ds, "LocKind", entry);

                using (IDbConnection cn = db.GetConnection())
                {
                    IDbTransaction tn = cn.BeginTransaction(IsolationLevel.ReadCommitted);
                    db.TrackUpdate(ds, entry, tn, "LocKind", "locKindId");

                    // The log description takes the kind's Name. This indexes row 0 of LogMast
                    // directly, so a LogMast table with no rows throws here, and the catch block
                    // wraps that error.
                    ds.Tables["LogMast"].Rows[0]["LogDesc"] = ds.Tables["locKind"].Rows[0]["Name"];
                    //***************Update Dataset

                    db.UpdateDataset(ds, entry, tn, "locKind", "locKindId");
                    db.UpdateDataForHO(ds, entry, tn, "locKind", "locKindId");
                    tn.Commit();

                    return true;
                }
            }
            catch (System.Exception e)
            {
                // Any failure, including a failed commit, is rethrown as a DALException that
                // carries the original exception and the dataset, with " [Updatefailure]" added to
                // the message.
                throw new DALException(e.Message + " [Updatefailure]", e, ds);
            }
        }

        public DataSet getentityproperty(string kindId)
        {
            DataBase db = new DataBase(_loginModel);
            // kindId is escaped before it goes inside quotes. Settings.dbNoLockString is placed
            // right after the table name, ahead of the WHERE clause.
            string strQuery = "" +
              "SELECT locKind.locKindId,locKind.MId" +
              " FROM locKind  " +
               Settings.dbNoLockString +
              " WHERE (locKind.T = 0) AND (locKind.R = 0) AND locKind.locKindId='" + escapeSqlString(kindId) + "'";
            DataSet ds;
            using (IDbConnection cnn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cnn, CommandType.Text, strQuery);
            }
            return ds;
        }

        public DataSet getKindListByCondi(string condiString)
        {
            DataBase db = new DataBase(_loginModel);
            // condiString is added after "AND" without changes, so it must be a complete SQL
            // boolean expression over locKind columns. Results are sorted by Name.
            string strQuery = "" +
               "SELECT locKindId,Name,T" +
              " FROM locKind  " + Settings.dbNoLockString +
              "  WHERE  (R = 0)  AND " + condiString+" ORDER BY Name";

            DataSet ds;
            using (IDbConnection cnn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cnn, CommandType.Text, strQuery);
            }
            return ds;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example,
        /// it's becomes it''s. A null input returns null, and string concatenation then puts
        /// nothing between the quotes.
        /// </summary>
        private static string escapeSqlString(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
