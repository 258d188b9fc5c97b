/*
 * Reads and writes group records in the Allmast table (rows with type = 1) and bill groups from
 * VoucherBillTypeGrp, each method opening its own connection through DataBase built from the
 * stored LoginModel. Lookups build SQL text by concatenation, passing single values through
 * escapeSql and taking condition strings verbatim. post is the only write path: for a new entry it
 * stamps a transaction number, prepares the dataset, then runs tracking, the main update and the
 * head-office update inside one ReadCommitted transaction. Any failure in post is rethrown as
 * DALException carrying the dataset.
 */
using System;
using Common;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common.Model;

namespace DataAccess
{
    public class AllmastGroupDB
    {
        private LoginModel _loginModel { get; set; }
        public AllmastGroupDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Posting and  Updating of All Master Group
        /// </summary>
        /// <param name="ds">AllmastGroupDs</param>
        /// <param name="entry">Entry mode of the record</param>
        public bool post(AllmastDS ds, EntryEnum entry)
        {
            DataBase database = new DataBase(_loginModel);
            IDbTransaction trans = null;
            try
            {
                // Only new entries get a fresh TNo; edits keep the number already in the row.
                if (entry == EntryEnum.New)
                    replanceTranNo(ds);

                //prepare Dataset for updating (Timestamp,entering,authorisation)
                database.prepareDsForUpdation(ds, "Allmast", entry);

                using (IDbConnection conn = database.GetConnection())
                {
                    trans = conn.BeginTransaction(IsolationLevel.ReadCommitted);

                    // The LogMast description is copied from the group name after TrackUpdate and
                    // before UpdateDataset, so the saved log row holds the name being posted.
                    database.TrackUpdate(ds, entry, trans, "Allmast", "AllmastId");
                    //Update the Log master description
                    ds.Tables["LogMast"].Rows[0]["LogDesc"] = ds.Tables["Allmast"].Rows[0]["Name"];
                    database.UpdateDataset(ds, entry, trans, "AllMast", "AllMastId");
                    database.UpdateDataForHO(ds, entry, trans, "AllMast", "AllMastId");

                    trans.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception and the dataset is
                // attached so the caller can inspect what was being saved.
                throw new DALException(ex.Message + " [Updatefailure]", ex, ds);
            }
            finally
            {
                // Disposing an uncommitted transaction here covers the failure path; after Commit
                // the dispose has no further effect on the saved data.
                if (trans != null)
                    trans.Dispose();
            }
        }

        private void replanceTranNo(AllmastDS ds)
        {
            // Overwrites TNo in row 0 only; any further rows keep their values.
            ds.Tables["Allmast"].Rows[0]["TNo"] = TranDB.getTranNo(_loginModel);
        }

        public void fillByID(AllmastDS ds, string allmastId)
        {
            DataBase database = new DataBase(_loginModel);
            using (IDbConnection conn = database.GetConnection())
            {
                database.FillDatasetByID(ds, conn, "allmastId", allmastId);
            }
        }

        public DataSet getByEntityID(string entityID)
        {
            DataBase db = new DataBase(_loginModel);
            // Returns every live group (R = 0) of the entity regardless of T, unlike
            // getGroupNameByID, which also requires T = 0.
            string commandText = " SELECT Allmast.AllMastId,Allmast.Name from Allmast " + Common.Settings.dbNoLockString + " " +
                                   " WHERE Allmast.R = 0 And Allmast.type=1 and Allmast.EntityId ='" + escapeSql(entityID) + "'";
            DataSet ds;
            using (IDbConnection conn = db.GetConnection())
            {
                ds = db.ExecuteDataset(conn, CommandType.Text, commandText);
            }
            return ds;
        }

        public DataSet getByParentID(string parentID)
        {
            DataBase db = new DataBase(_loginModel);
            string commandText = " SELECT Allmast.AllMastId,Allmast.Name,ALLMAST.AllGrpCode,Allmast.T from Allmast " + Common.Settings.dbNoLockString + "  " +
                                 " WHERE Allmast.type = 1 AND Allmast.R=0   And Allmast.type=1 and Allmast.AllParentId ='" + escapeSql(parentID) + "'";

            DataSet ds;
            using (IDbConnection conn = db.GetConnection())
            {
                ds = db.ExecuteDataset(conn, CommandType.Text, commandText);
            }
            return ds;
        }
        /// <summary>
        /// T is an int, so it is appended without quoting; for example T = 0 yields "AND AllMast.T
        /// = 0".
        /// </summary>
        public DataSet getAllGroupList(int T)
        {
            DataBase db = new DataBase(_loginModel);
            string commandText = "SELECT AllMast.AllMastId, AllMast.Name FROM AllMast " + Common.Settings.dbNoLockString + "" +
                                    " WHERE AllMast.type =1 AND AllMast.R = 0 " +
                                    " AND AllMast.T = " + T + "";
            DataSet ds;
            using (IDbConnection conn = db.GetConnection())
            {
                ds = db.ExecuteDataset(conn, CommandType.Text, commandText);
            }
            return ds;
        }
        /// <summary>
        /// To get AllmastId by name
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="entityID">entityID</param>
        /// <returns>AllmastID if available</returns>
        public string getByName(string name, string entityID)
        {
            DataBase db = new DataBase(_loginModel);
            // ExecuteScalar returns the first column of the first row, which is AllMastId; with no
            // match the cast yields null.
            string commandText = "SELECT Allmast.AllMastId,Allmast.Name from Allmast " + Common.Settings.dbNoLockString + " where Allmast.type = 1 " +
                                 " AND Allmast.R=0 and Allmast.Name='" + escapeSql(name) + "'";
            // An empty entityID searches all entities. A null entityID does not equal
            // string.Empty, so the filter is still added and escapeSql(null) concatenates as
            // nothing, giving EntityId =''.
            if (entityID != string.Empty)
                commandText += " AND Allmast.EntityId ='" + escapeSql(entityID) + "'";
            string allmastID;
            using (IDbConnection conn = db.GetConnection())
            {
                allmastID = (string)db.ExecuteScalar(conn, CommandType.Text, commandText);
            }
            return allmastID;
        }

        private string getParentById(string allmastID)
        {
            DataBase db = new DataBase(_loginModel);
            string commandText = "SELECT Allmast.AllParentId FROM Allmast " + Common.Settings.dbNoLockString + "" +
                                 " where Allmast.type =1 AND " +
                                   " Allmast.R=0 AND Allmast.AllMastId='" + escapeSql(allmastID) + "'";
            object p;
            using (IDbConnection conn = db.GetConnection())
            {
                p = db.ExecuteScalar(conn, CommandType.Text, commandText);
            }
            // Yields an empty string when no row matches; a DBNull parent also becomes empty
            // through ToString.
            return (p == null ? string.Empty : p.ToString());
        }

        public DataSet getentityproperty(string allmastID)
        {
            DataBase db = new DataBase(_loginModel);
            // Unlike the other lookups this does not filter on type or T, so it returns the
            // parent, account, super, entity and NoMast links of any live row with that id.
            string commandText = "SELECT AllMast.AllParentId," +
                               "AllMast.AllActId, " +
                               "AllMast.AllSuperId, " +
                               "AllMast.EntityId, " +
                               "AllMast.NoMastId " +
                               "FROM AllMast " + Common.Settings.dbNoLockString + " " +
                               "WHERE (R = 0) " +
                               "AND AllMast.AllMastId='" + escapeSql(allmastID) + "' " +
                               "";
            DataSet ds;
            using (IDbConnection conn = db.GetConnection())
            {
                ds = db.ExecuteDataset(conn, CommandType.Text, commandText);
            }
            return ds;
        }

        #region other methods
        /// <summary>
        /// To Get the AllmastId's Based on Condition Provided
        /// </summary>
        /// <param name="dCondi">Strig condition to be added at where condition</param>
        /// <returns>Dataset with the required vales</returns>
        public DataSet getByCondi(string dCondi)
        {
            DataBase db = new DataBase(_loginModel);

            // dCondi is appended after AND exactly as given, so it must be a complete SQL
            // predicate over Allmast columns; an empty value leaves the text ending in AND before
            // ORDER BY.
            string commandText = "SELECT Allmast.AllMastId,Allmast.Name,Allmast.AllparentId,Allmast.AllActId, " +
                                   "Allmast.AllSuperId,Allmast.EntityId, " +
                                   "Allmast.T FROM  AllMast " + Common.Settings.dbNoLockString + " " +
                                   "WHERE  Allmast.R=0 and Allmast.type = 1 " +
                                   " AND " + dCondi +
                                   " ORDER BY Allmast.Name";
            DataSet ds;
            using (IDbConnection conn = db.GetConnection())
            {
                ds = db.ExecuteDataset(conn, CommandType.Text, commandText);
            }
            return ds;
        }

        public string getGroupNameByID(string allmastID)
        {
            string commandText = "SELECT Allmast.Name FROM ALLMAST " + Common.Settings.dbNoLockString + " WHERE ALLMAST.ALLMASTID ='" + escapeSql(allmastID) + "' AND R = 0 AND T = 0 ";
            object obj;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                obj = db.ExecuteScalar(conn, CommandType.Text, commandText);
            }
            string result;
            // Both a missing row (null) and a NULL name (DBNull) map to an empty string.
            if (obj != null && obj != DBNull.Value)
                result = obj.ToString();
            else
                result = string.Empty;
            return result;
        }

        #endregion
        #region Party Balance Parameters

        public DataSet getBillGroups(string filterCondiString)
        {
            // VoucherbilltypeId is aliased to AllMastId so the result uses the same id column name
            // as the Allmast group queries. filterCondiString becomes the entire WHERE clause and
            // must not be empty.
            string sqlCommand = "SELECT VoucherbilltypeId AS AllMastId,Allgrpcode, Name " +
                                " FROM VoucherBillTypeGrp " + Common.Settings.dbNoLockString +
                                " WHERE "
                                + filterCondiString + " ORDER BY Name";

            DataSet ds;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                ds = db.ExecuteDataset(conn, CommandType.Text, sqlCommand);
            }
            return ds;
        }
        #endregion

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted literal, for example
        /// O'Neil becomes O''Neil. Null is passed through and concatenates as an empty string.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
