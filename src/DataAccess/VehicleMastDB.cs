/*
 * Saves and reads vehicle master records held in VehicleMastDS. Both save paths prepare the
 * dataset, open a connection and run updates inside a read-committed transaction. They then
 * commit, and the finally block disposes the transaction whatever the outcome. post also tracks
 * the change and writes the vehicle name into the log row. postEntryMode first fills entry-mode
 * flags and skips tracking and logging. The read methods each open and dispose their own
 * connection and return either a DataSet or a vehicle name.
 */
using System;
using Common;
using System.Data;
using Common.Model;
namespace DataAccess
{
    public class VehicleMastDB
    {
        private LoginModel _loginModel { get; set; }

        public VehicleMastDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }
        /// <summary>
        /// Returns true after commit. Failures are wrapped in a DALException ending with "
        /// [Updatefailure]", and once the transaction has been started it is disposed in the
        /// finally block.
        /// </summary>
        public Boolean post(VehicleMastDS ds, EntryEnum entry)
        {
            DataBase db = new DataBase(_loginModel);
            IDbTransaction transaction = null;
            try
            {
                db.prepareDsForUpdation(ds, VehicleMastDS.VehicleMastDataTable.TableName, entry);
                using (IDbConnection con = db.GetConnection())
                {
                    transaction = con.BeginTransaction(IsolationLevel.ReadCommitted);
                    db.TrackUpdate(ds, entry, transaction, VehicleMastDS.VehicleMastDataTable.TableName, VehicleMastDS.VehicleMastDataTable.VehicleMastIdColumn.ColumnName);

                    // No row-count check precedes this copy, so both LogMast and VehicleMast need
                    // a first row; otherwise the indexer throws and the caller gets a
                    // DALException. Because it runs between TrackUpdate and UpdateDataset, the
                    // saved log row carries the vehicle name.
                    ds.Tables[VehicleMastDS.LogMastDataTable.TableName].Rows[0][VehicleMastDS.LogMastDataTable.LogDescColumn.ColumnName] = ds.Tables[VehicleMastDS.VehicleMastDataTable.TableName].Rows[0][VehicleMastDS.VehicleMastDataTable.VehicleNameColumn.ColumnName];
                    db.UpdateDataset(ds, entry, transaction, VehicleMastDS.VehicleMastDataTable.TableName, VehicleMastDS.VehicleMastDataTable.VehicleMastIdColumn.ColumnName);

                    db.UpdateDataForHO(ds, entry, transaction, VehicleMastDS.VehicleMastDataTable.TableName, VehicleMastDS.VehicleMastDataTable.VehicleMastIdColumn.ColumnName);

                    transaction.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new DALException(ex.Message + " [Updatefailure]", ex, ds);
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }

        /// <summary>
        /// fillEntryModeFlag receives billTypeSecurity and runs before prepareDsForUpdation, so
        /// whatever it sets on the dataset is included in the preparation and the update.
        /// </summary>
        public Boolean postEntryMode(VehicleMastDS ds, EntryEnum entry, int billTypeSecurity)
        {
            DataBase db = new DataBase(_loginModel);
            IDbTransaction transaction = null;
            try
            {
                Utility.fillEntryModeFlag(ds, billTypeSecurity, _loginModel);

                db.prepareDsForUpdation(ds, VehicleMastDS.VehicleMastDataTable.TableName, entry);
                using (IDbConnection con = db.GetConnection())
                {
                    transaction = con.BeginTransaction(IsolationLevel.ReadCommitted);
                    db.UpdateDataset(ds, entry, transaction, VehicleMastDS.VehicleMastDataTable.TableName, VehicleMastDS.VehicleMastDataTable.VehicleMastIdColumn.ColumnName);
                    db.UpdateDataForHO(ds, entry, transaction, VehicleMastDS.VehicleMastDataTable.TableName, VehicleMastDS.VehicleMastDataTable.VehicleMastIdColumn.ColumnName);
                    transaction.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new DALException(ex.Message + " [Updatefailure]", ex, ds);
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }

        /// <summary>
        /// Loads the rows whose VehicleMastId matches, disposing the connection right after the
        /// fill.
        /// </summary>
        public void fillByID(VehicleMastDS ds, string VehicleMastID)
        {
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection con = db.GetConnection())
            {
                db.FillDatasetByID(ds, con, VehicleMastDS.VehicleMastDataTable.VehicleMastIdColumn.ColumnName, VehicleMastID);
            }
        }
        /// <summary>
        /// Returns the id, number and name of rows with R and T at zero, in no set order.
        /// </summary>
        public DataSet getVehicleList()
        {
            DataBase db = new DataBase(_loginModel);
            string sqlCommand = "SELECT VehicleMastId, VehicleNo, VehicleName FROM VehicleMast WHERE (R = 0) AND T = 0";
            DataSet aDataset;
            using (IDbConnection currConn = db.GetConnection())
            {
                aDataset = db.ExecuteDataset(currConn, CommandType.Text, sqlCommand);
            }
            return aDataset;
        }
        /// <summary>
        /// condition is inserted as raw SQL after "(R = 0) AND", so it must be a valid predicate. T
        /// is not filtered here but is returned as a column, and results are sorted by VehicleName.
        /// </summary>
        public DataSet getVehicleListByCondi(string condition)
        {
            DataBase db = new DataBase(_loginModel);
            string sqlCommand = "SELECT VehicleMastId, VehicleNo, VehicleName ,T FROM VehicleMast WHERE (R = 0) AND " + condition + " ORDER BY VehicleName";
            DataSet aDataset;
            using (IDbConnection currConn = db.GetConnection())
            {
                aDataset = db.ExecuteDataset(currConn, CommandType.Text, sqlCommand);
            }
            return aDataset;
        }

        /// <summary>
        /// Filters on R only, so rows with any T value match; MenuItemId is included in the result.
        /// </summary>
        public DataSet getentityproperty(string VehicleMastID)
        {
            DataBase db = new DataBase(_loginModel);
            string aSqlString = "SELECT VehicleNo,VehicleMastId,VehicleName,MenuItemId FROM VehicleMast WHERE (R = 0) AND VehicleMastId ='" + (VehicleMastID ?? "").Replace("'", "''") + "'";
            DataSet aDataSet;
            using (IDbConnection currConn = db.GetConnection())
            {
                aDataSet = db.ExecuteDataset(currConn, CommandType.Text, aSqlString);
            }
            return aDataSet;
        }

        public string getVehicleNameByID(string vehicleMastId)
        {
            DataBase db = new DataBase(_loginModel);
            // Settings.dbNoLockString is inserted between the table name and WHERE, and the id is
            // quote-escaped. No R or T filter applies.
            string aSqlString = "SELECT VehicleName FROM VehicleMast " + Settings.dbNoLockString + " WHERE VehicleMastId ='" + (vehicleMastId ?? "").Replace("'", "''") + "'";
            object aVehicleName;
            using (IDbConnection currConn = db.GetConnection())
            {
                aVehicleName = db.ExecuteScalar(currConn, CommandType.Text, aSqlString);
            }
            // A missing result gives an empty string, and a database NULL also ends up empty
            // because DBNull.ToString returns an empty string.
            return aVehicleName == null ? string.Empty : aVehicleName.ToString();
        }
    }
}
