/*
 * Reads and saves Denomi records, each keyed by DenomiId and tied to a date and location (Dt,
 * LocId). post checks new and undeleted records for duplicates, then has the shared DataBase
 * helper prepare, track, save and copy the DataSet for the DataForHo sync, all inside one
 * ReadCommitted transaction. The read methods build SQL text with values escaped by escapeSqlValue
 * and return DataSets filled over fresh connections.
 */
using System;

namespace DataAccess
{
    using System.Data;
    using System.Data.SqlClient;
    using Common;
    using Common.Model;
    using DataAccess;

    /// <summary>
    /// Summary description for Denomi
    /// </summary>
    public class DenomiDB
    {
        private LoginModel _loginModel { get; set; }

        public DenomiDB(LoginModel loginModel)
        {
            this._loginModel = loginModel;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted SQL literal, e.g. O'Hara
        /// becomes O''Hara. A null value stays null, and concatenation renders it as nothing,
        /// giving ''.
        /// </summary>
        private static string escapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public bool post(DataSet denomiDS, EntryEnum entry)
        {
            DataBase dataBase = new DataBase(_loginModel);

            IDbTransaction tran = null;

            try
            {
                using (IDbConnection myconnection = dataBase.GetConnection())
                {
                    // The duplicate check below runs its query through this transaction, so it
                    // uses the same connection as the writes that follow.
                    tran = myconnection.BeginTransaction(IsolationLevel.ReadCommitted);

                    //validate Before updation
                    if (entry == EntryEnum.New || entry == EntryEnum.UnDelete)
                    {
                        // Only the first Denomi row is checked. An empty table throws here, and
                        // the error surfaces as the DALException below.
                        if (!this.validateDate(denomiDS.Tables["Denomi"].Rows[0], entry, tran, dataBase))
                        {
                            throw new Exception("DUPLICATE ENTRY");
                        }
                    }

                    //Prepare the Dataset.
                    dataBase.prepareDsForUpdation(denomiDS, "Denomi", entry);

                    // These helper calls run in a fixed order on one transaction. If any of them
                    // throws, Commit is skipped and the catch wraps the error.
                    dataBase.TrackUpdate(denomiDS, entry, tran, "Denomi", "DenomiId");

                    //updation Dataset
                    dataBase.UpdateDataset(denomiDS, entry, tran, "Denomi", "DenomiId");
                    dataBase.UpdateDataForHO(denomiDS, entry, tran, "Denomi", "DenomiId");

                    //actual updataion complted
                    tran.Commit();
                    return true;

                }//using
            }//try

            catch (Exception ex)
            {
                // Every failure, including the DUPLICATE ENTRY exception, reaches the caller as a
                // DALException that carries the original exception and the DataSet.
                throw new DALException("Updataion failure", ex, denomiDS);
            }
            finally
            {
                // tran stays null if getting the connection or BeginTransaction fails, hence the
                // check.
                if (tran != null)
                    tran.Dispose();
            }
        }

        public void fillByID(DataSet denomiDS, string denomiId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                dataBase.FillDatasetByID(denomiDS, myconnection, "DenomiId", denomiId);
            }
        }

        private bool validateDate(DataRow myDenomiRow, EntryEnum entry, IDbTransaction tran, DataBase dataBase)
        {
            bool validationResult = true;

            // Looks up an existing live record with the same location and the cleaned date.
            string denomiId = getDenomiIdDByDate(Utility.CleanDate(myDenomiRow["Dt"].ToString()), myDenomiRow["LocId"].ToString(), tran, dataBase);

            // A new entry fails on any match. An undelete fails only when the match is a different
            // record: a row with DenomiId D5 fails against a found D7 but passes against a found
            // D5.
            if (!string.IsNullOrEmpty(denomiId))
            {
                if (entry == EntryEnum.New)
                {
                    validationResult = false;
                }
                else if (denomiId != myDenomiRow["DenomiId"].ToString())
                {
                    validationResult = false;
                }
            }

            return validationResult;
        }

        public DataSet getentityproperty(string denomiId)
        {
            // Filters only on R, so a record with T set is still returned.
            string strSql = "SELECT Denomi.* FROM Denomi " + Settings.dbNoLockString + " WHERE (Denomi.R = 0) AND Denomi.DenomiId='" + escapeSqlValue(denomiId) + "'";
            DataSet resultDS;

            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                resultDS = dataBase.ExecuteDataset(myconnection, System.Data.CommandType.Text, strSql);
            }

            return resultDS;
        }

        public DataSet getDenominationList(string filterCondition)
        {
            // filterCondition is pasted into the WHERE clause as raw SQL after an AND, so it must
            // be a complete predicate such as LocId = 'L1'. Results come newest TNO first.
            string strSql = "SELECT DenomiID, Dt, OpCash, OpDenomiCash, ClCash, ClDenomiCash,T " +
                " FROM Denomi " + Settings.dbNoLockString + " WHERE R = 0 AND T = 0 AND " + filterCondition +
                " ORDER BY TNO desc";

            DataSet resultDS;

            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                resultDS = dataBase.ExecuteDataset(myconnection, System.Data.CommandType.Text, strSql);
            }
            return resultDS;
        }

        private string getDenomiIdDByDate(string strDt, string strLocId, IDbTransaction tran, DataBase dataBase)
        {
            string strSql = "SELECT DenomiId from Denomi "
                    + Settings.dbNoLockString + " where R= 0 AND T = 0 "
                    + " AND LocId ='" + escapeSqlValue(strLocId) + "' AND Dt ='" + escapeSqlValue(strDt) + "'";

            // Runs inside the caller's transaction. The scalar is cast to string, and validateDate
            // treats a null or empty result as no match.
            string denomiId = (string)dataBase.ExecuteScalar(tran
                                , System.Data.CommandType.Text, strSql);

            return denomiId;
        }

        public DataSet getDenomination(string dt, string locId)
        {
            // Returns all live rows for the date and location exactly as given, without the
            // CleanDate step that the duplicate check applies.
            string strSql = "SELECT Denomi.* FROM Denomi " + Settings.dbNoLockString + 
                    " WHERE R = 0 AND T = 0 " +
                    " AND Dt = '" + escapeSqlValue(dt) + "' AND LocId ='" + escapeSqlValue(locId) + "'";

            DataSet resultDS;

            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                resultDS = dataBase.ExecuteDataset(myconnection, System.Data.CommandType.Text, strSql);
            }

            return resultDS;
        }
    }
}
