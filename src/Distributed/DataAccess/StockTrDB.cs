/*
 * Reads and writes stock-transfer records for one login context. post saves a StockTrDS inside a
 * single read-committed transaction; the other methods load one record by ID or run SELECT queries
 * and return DataSets. post calls DataBase's prepare, track, update and head-office update steps
 * on StockTrMast, touches the trig_curac row for the year and location, and then commits. Each
 * method opens its own connection through DataBase and disposes it before returning.
 */
using System;
using System.Data;
using Common;
using Common.Model;

namespace DataAccess
{
    public class StockTrDB
    {
        private LoginModel _loginModel
        {
            get;
            set;
        }
        public StockTrDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles every apostrophe so the value can sit inside a '...' SQL literal, so O'Neil
        /// becomes O''Neil; null is returned as null.
        /// </summary>
        private static string sqlQuote(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Takes the year-start date from the login's location model.
        /// </summary>
        public bool post(StockTrDS ds, EntryEnum entry)
        {
            return post(ds, entry, this._loginModel.LocModel.yearStartDt);

        }
        public bool post(StockTrDS ds, EntryEnum entry, string strYrStartDt)
        {

            DataBase objSql = new DataBase(_loginModel);
            Boolean succesFlag = false;
            try
            {
                objSql.prepareDsForUpdation(ds, "StockTrMast", entry);
                using (IDbConnection cnn = objSql.GetConnection())
                {
                    IDbTransaction tr = cnn.BeginTransaction(IsolationLevel.ReadCommitted);
                    objSql.TrackUpdate(ds, entry, tr, "StockTrMast", "StockTrMastID");
                    // Builds the first LogMast row's LogDesc from the date and location of the
                    // first StockTrMast row, so both tables must have at least one row; this is
                    // set before UpdateDataset runs.
                    ds.Tables["LogMast"].Rows[0]["LogDesc"] = ds.Tables["StockTrMast"].Rows[0]["Dt"] + "-" + ds.Tables["StockTrMast"].Rows[0]["LocID"];
                    objSql.UpdateDataset(ds, entry, tr, "StockTrMast", "StockTrmastID");
                    objSql.UpdateDataForHO(ds, entry, tr, "StockTrMast", "StockTrmastID");

                    // strYrStartDt must parse as a date; only its year is kept and compared as
                    // text against YearStartYr.
                    string strYear = DateTime.Parse(strYrStartDt).Year.ToString();
                    string strSql = "UPDATE trig_curac  set lastEdt = getdate() where YearStartYr = '" + strYear + "'" +
                                    " and LocId = '" + sqlQuote(ds.Tables["StockTrMast"].Rows[0]["LocID"].ToString()) + "'";
                    objSql.ExecuteNonQuery(tr, CommandType.Text, strSql);


                    // Commit is reached only if every earlier step succeeds. Any exception skips
                    // it and is rethrown as a DALException with " [Updatefailure]" appended and
                    // the dataset attached.
                    tr.Commit();
                    succesFlag = true;

                }

                // Always true when reached; failures surface as exceptions, never as false.
                return succesFlag;

            }
            catch (Exception ex)
            {
                throw new DALException(ex.Message + " [Updatefailure]", ex, ds);
            }

        }


        public void fillByID(StockTrDS ds, string stockTrMastId)
        {
            DataBase objDB = new DataBase(_loginModel);

            using (IDbConnection cnn = objDB.GetConnection())
            {
                objDB.FillDatasetByID(ds, cnn, "StockTrMastID", stockTrMastId);
            }

        }
        /// <summary>
        /// CondiString is appended verbatim after "and", so it must be a complete SQL predicate;
        /// only rows with R=0 and the given T are returned.
        /// </summary>
        public DataSet getStockTranList(string CondiString, int T)
        {
            DataBase objDB = new DataBase(_loginModel);
            string sql = "SELECT StockTrMast.StockTrMastID, StockTrMast.Dt as Date,StockTrMast.LocId as Location"
                        + " FROM StockTrMast where StockTrMast.R=0 AND StockTrMast.T=" + T + " and " + CondiString;

            DataSet ds;
            using (IDbConnection cnn = objDB.GetConnection())
            {
                ds = objDB.ExecuteDataset(cnn, CommandType.Text, sql);
            }
            return ds;
        }
        public DataSet getentityproperty(string stockTrMastId)
        {
            DataBase objDB = new DataBase(_loginModel);
            // Returns the mid column for the given ID, limited to rows where T=0 and R=0.
            string sql = "SELECT StockTrMast.mid FROM StockTrMast WHERE (StockTrMast.T = 0) AND (StockTrMast.R = 0) AND StockTrMast.StockTrMastID='" + sqlQuote(stockTrMastId) + "'";

            DataSet ds;
            using (IDbConnection cnn = objDB.GetConnection())
            {
                ds = objDB.ExecuteDataset(cnn, CommandType.Text, sql);
            }
            return ds;
        }

        public DataSet getSubNoValuelistByStockTrMastId(string stockTrMastID)
        {
            DataBase objDB = new DataBase(_loginModel);
            // Matches each detail row's AcSubID against AcSub.AcMastId; only detail rows with R=0
            // are included.
            string sql = " SELECT  AcSub.Account,AcSub.Name,StockTrDet.AcMastID,StockTrDet.AcHeadID,StockTrDet.AcSubID "
                         + " FROM AcSub INNER JOIN "
                         + "StockTrDet ON AcSub.AcMastId = StockTrDet.AcSubID "
                         + " WHERE StockTrDet.R = 0 AND StockTrDet.StockTrMastID = '" + sqlQuote(stockTrMastID) + "'";

            DataSet ds;
            using (IDbConnection cnn = objDB.GetConnection())
            {
                ds = objDB.ExecuteDataset(cnn, CommandType.Text, sql);
            }
            return ds;
        }
    }
}
