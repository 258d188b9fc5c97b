/*
 * Saves and queries holiday ranges held in HoliDayMast with detail rows in HoliDayDet. post writes
 * inside a transaction and DataBase the caller supplies. postEntryMode first sets entry-mode
 * flags, then opens its own connection and transaction, and commits. The query methods check for
 * an exact duplicate range or an existing holiday date, list ranges, and ask a stored procedure
 * for the last working day.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Common;

namespace DataAccess
{
    public class HolidayMDB
    {
        private Common.Model.LoginModel _loginModel { get; set; }
        private DataBase _dataBase = null;        

        #region Constructor

        public HolidayMDB(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;
            _dataBase = new DataBase(loginModel);
        }

        #endregion Constructor

        /// <summary>
        /// Runs TrackUpdate first, then writes the master rows and their HO copy on tran. The
        /// HoliDayMast and LogMast tables must each hold at least one row. The caller commits, and
        /// any failure is rethrown as a DALException with " [Updatefailure]".
        /// </summary>
        public bool post(Common.HolidayMDS holidayMDS, Common.EntryEnum entry, IDbTransaction tran, DataBase dataBase)
        {
            NomastDB nomastDB = new NomastDB(_loginModel);
          
            try
            {                
                dataBase.TrackUpdate(holidayMDS, entry, tran, "HoliDayMast", "HoliDayMastId");
                
                // -eretrancheck is set to HoliDayMastId,so while log save record HoliDayMastId comes as purchseorderid instead of logdesc
                // to register logdesc we have to pass named column as logdesc
                holidayMDS.Tables["LogMast"].Rows[0]["LogDesc"] = holidayMDS.Tables["HoliDayMast"].Rows[0]["HoliDayMastId"]; 
                dataBase.UpdateDataset(holidayMDS, entry, tran, "HoliDayMast", "HoliDayMastId");
                dataBase.UpdateDataForHO(holidayMDS, entry, tran, "HoliDayMast", "HoliDayMastId");
                return true;
            }
            catch (Exception ex)
            {
                throw new Common.DALException(ex.Message + " [Updatefailure]", ex, holidayMDS);
            }
        }

        // Get all holidt information
        public DataSet getentityproperty(string holiDayMastID)
        {
            // Binds the id as a parameter, with null becoming an empty string, and filters only on
            // R=0.
            string strSql = @"SELECT HoliDayMast.* FROM HoliDayMast WHERE (HoliDayMast.R = 0) AND "
                +" HoliDayMast.HoliDayMastID=@holiDayMastID";

            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                DbCommand dbCommand = dataBase.getSqlStringCommand(strSql);
                dataBase.addInParameter(dbCommand, "@holiDayMastID", DbType.String, holiDayMastID ?? string.Empty);
                ds = dataBase.ExecuteDataset(dbConnection, dbCommand);
            }
            return ds;
        }

        public void FillByID(Common.HolidayMDS holidayMDS, string holidayMastId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                dataBase.FillDatasetByID(holidayMDS, dbConnection, "HoliDayMastID", holidayMastId);
            }
        }
       
        /// <summary>
        /// Returns true only when a non-removed range has exactly the same from and to dates. For
        /// example, a range that overlaps an existing one but has a different end date returns
        /// false. On a match, a line is appended to errorMessage; on failure, the exception is
        /// rethrown with a method prefix.
        /// </summary>
        public bool IsDateRangeExists(DateTime fromDate, DateTime toDate, ref string errorMessage)
        {
            try
            {
                string strSql =
                    "select * from HoliDayMast a " +
                    " where a.R = 0" +
                    " and a.Fromdt = '" + fromDate.ToString("MM-dd-yyyy") + "' " +
                    " and a.ToDt = '" + toDate.ToString("MM-dd-yyyy") + "'";                

                DataTable dtResult;
                DataBase dataBase = new DataBase(_loginModel);
                using (IDbConnection dbConnection = dataBase.GetConnection())
                {
                    dtResult = dataBase.ExecuteDatatable(dbConnection, CommandType.Text, strSql);                    
                }

                if (dtResult.Rows.Count > 0)
                   errorMessage = errorMessage + Environment.NewLine + " Date Range Already exist";

                return dtResult.Rows.Count > 0;
            }
            catch(Exception ex)
            {
                throw new Exception
                    ("IsDateRangeExists failed" + Environment.NewLine + ex.Message);
            }
        }

        public bool postEntryMode(Common.HolidayMDS holidayMDS, Common.EntryEnum entry, int Typesecurity)
        {
            DataBase dataBase = new DataBase(_loginModel);

            IDbTransaction tran = null;
            try
            {
                // Entry-mode flags are filled into the dataset before the transaction opens, so
                // they are included in the rows that get written.
                Common.Utility.fillEntryModeFlag(holidayMDS, Typesecurity, this._loginModel);

                using (IDbConnection dbConnection = dataBase.GetConnection())
                {

                    tran = dbConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                    dataBase.prepareDsForUpdation(holidayMDS, "HoliDayMast", entry);
                    dataBase.UpdateDataset(holidayMDS, entry, tran, "HoliDayMast", "HoliDayMastID");
                    dataBase.UpdateDataForHO(holidayMDS, entry, tran, "HoliDayMast", "HoliDayMastID");
                    tran.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new Common.DALException("Updataion failure", ex, holidayMDS);
            }
            finally
            {
                // The transaction is disposed whether the commit succeeded or an exception was
                // thrown.
                if (tran != null)
                    tran.Dispose();
            }
        }
        public DataSet GetHolidayRanges(string Filter)
        {
            //Display all except row is Removed
            DataSet ds = new DataSet();
            // The date columns are returned under the names From and To. A non-empty Filter is
            // appended after AND unchanged, and rows are ordered by FromDt.
            string strSql = @"SELECT HoliDayMastID, FromDt[From], ToDt[To], T FROM "
                    +" HoliDayMast " + Common.Settings.dbNoLockString
                    +" WHERE " +
                    " R = 0 ";
            if (!string.IsNullOrEmpty(Filter))
            {
                strSql = strSql + " AND " + Filter;
            }
            strSql += " ORDER BY HoliDayMast.FromDt";
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(dbConnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Check whether the holiday date already exists or not.
        /// </summary>
        /// <param name="holidayDate"></param>
        /// <returns></returns>
        public bool IsHolidayDateExistsInDB(DateTime holidayDate)
        {
            // The condition b.R = 0 in WHERE drops masters that have no detail row. As a result, a
            // match requires a non-removed detail row on that exact date under a non-removed
            // master.
            string strSql = "select a.FromDt,a.ToDt,b.Dt,b.IsGeneralHoliday,b.Remark, a.R,b.R from HoliDayMast a left join HoliDayDet b " +
                            "on a.HoliDayMastID = b.HoliDayMastId where a.R = 0 and b.R = 0 and b.dt = '" + holidayDate.ToString("MM-dd-yyyy") + "'";
            DataTable dt;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                dt = dataBase.ExecuteDatatable(dbConnection, CommandType.Text, strSql);
            }
            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// Get last working day date if currentDate falls on the holiday. otherwise returns the 
        /// currentdate. This method calls the GetLastWorkingDay stored procedure.
        /// </summary>
        /// <param name="asOn"></param>
        /// <param name="Location"></param>
        /// <returns></returns>
        public DateTime GetLastWorkingDay(DateTime asOn, string Location = "#H")
        {
            try
            {
                string strSql = "";    
                DateTime workingDate = asOn;
                DataBase dataBase = new DataBase(_loginModel);
                DbCommand dbCommand = dataBase.getStoredProcCommand("GetLastWorkingDay");
                dbCommand.CommandType = CommandType.StoredProcedure;
                dataBase.addInParameter(dbCommand, "@pCurrentDate", DbType.DateTime, Common.Utility.CleanDate(asOn.ToString()));
                dataBase.addInParameter(dbCommand, "@pLocId", DbType.String, Location);
                dataBase.addOutParameter(dbCommand, "@pLastWorkingDate", DbType.DateTime, 8);
                dataBase.ExecuteNonQuery(dbCommand);
                object workingDateValue = dataBase.getParameterValue(dbCommand, "@pLastWorkingDate");
                if (workingDateValue != null) workingDate = Convert.ToDateTime(workingDateValue);
                
                return workingDate;
            }
            catch(Exception e)
            {
                throw new Exception("GetLastWorkingDay method failed \n" + e.Message);
            }
        }
    }
}
