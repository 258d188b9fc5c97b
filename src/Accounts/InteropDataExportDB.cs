/*
 * Saves and reads IntExportMast export definitions and their IntExportDet column rows. post runs
 * the tracked update, the dataset update and the UpdateDataForHO step in one ReadCommitted
 * transaction on a single connection. The read methods each open their own connection and filter
 * out rows whose R or T is non-zero, except fillByID, which passes its id straight to the helper.
 */
using System;
using System.Data;
using System.Management.Instrumentation;
using Common;
using Common.Model;

namespace DataAccess
{
    public class InteropDataExportDB
    {
        private LoginModel _loginModel { get; set; }

        public InteropDataExportDB(LoginModel loginModel)
            : base()
        {
            _loginModel = loginModel;
        }

        public bool post(DataSet ds, EntryEnum entry)
        {
            DataBase db = new DataBase(_loginModel);
            IDbTransaction tran = null;

            try
            {
                // Runs with the table name and entry mode before the connection is opened.
                db.prepareDsForUpdation(ds, "IntExportMast", entry);

                using (IDbConnection cn = db.GetConnection())
                {
                    tran = cn.BeginTransaction(IsolationLevel.ReadCommitted);

                    db.TrackUpdate(ds, entry, tran, "IntExportMast", "IntExportMastId");
                    // Requires ds to hold a LogMast table with at least one row by this point, and
                    // an IntExportMast table whose first row has a Name. That name is copied into
                    // the log description before the dataset is written.
                    ds.Tables["LogMast"].Rows[0]["LogDesc"] = ds.Tables["IntExportMast"].Rows[0]["Name"];
                    db.UpdateDataset(ds, entry, tran, "IntExportMast", "IntExportMastId");
                    db.UpdateDataForHO(ds, entry, tran, "IntExportMast", "IntExportMastId");
                    
                    tran.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Failures reach the caller without wrapping. Commit is skipped, and the finally
                // block only disposes the transaction.
                throw ex;
            }
            finally {
                if (tran != null)
                {
                    tran.Dispose();
                }
            }
        }

        public DataSet getExportMasterList()
        {
            DataBase db = new DataBase(_loginModel);
            string sql = " SELECT IntExportMastID, Name from IntExportMast where IntExportMast.R =0 and IntExportMast.T = 0 ";

            DataSet ds;
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, sql);
            }
            return ds;
        }

        public DataSet getExportMasterListByID(string exportMastID)
        {
            DataBase db = new DataBase(_loginModel);
            string sql = "SELECT * FROM IntExportMast WHERE R=0 AND T=0 AND IntExportMastID ='" + (exportMastID ?? string.Empty).Replace("'", "''") + "'";

            DataSet ds;
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, sql);
            }
            return ds;
        }

        public DataSet getExportMapDetList(string exportMapMastID)
        {
            DataBase db = new DataBase(_loginModel);
            // Detail rows are returned sorted by ColOrder.
            string sql = "SELECT * FROM IntExportDet WHERE R=0 AND T=0 and IntExportMastID='" + (exportMapMastID ?? string.Empty).Replace("'", "''") + "' order by ColOrder";

            DataSet ds;
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, sql);
            }
            return ds;
        }
        
        public void fillByID(DataSet ds, string exportMapMastID)
        {
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection cn = db.GetConnection())
            {
                // Fills the caller's dataset through the helper, matching on IntExportMastID;
                // unlike the other reads here, this one adds no R or T filter in this class.
                db.FillDatasetByID(ds, cn, "IntExportMastID", exportMapMastID);
            }
        }
        
    }
}
