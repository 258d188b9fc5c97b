/*
 * Reads stock quantities and item-location records for the login passed to the constructor. Each
 * public method builds one SQL statement, creates a DataBase from the stored login, opens a
 * connection inside a using block and runs the statement with ExecuteScalar or ExecuteDataset, so
 * no connection or state is kept between calls. The decimal methods sum quantity columns from
 * Trig_CurItem, Trig_DayItem or Itrefdet under a caller-supplied condition and turn a NULL sum
 * into zero. The two ItMastLoc lookups instead take an item key and a location key and escape them
 * before quoting them into the SQL.
 */
using System;
using System.Data;
using Common;

namespace DataAccess
{
    public class ITStockDB
    {
        /// <summary>
        /// Login handed to every DataBase this class creates; it is set once in the constructor and
        /// not changed afterwards.
        /// </summary>
        private Common.Model.LoginModel _loginModel { get; set; }

        public ITStockDB(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;
        }
        /// <summary>
        /// filterCondiString is placed verbatim after WHERE, so it must be a complete SQL
        /// predicate; an empty string leaves a bare WHERE and the statement fails.
        /// </summary>
        public decimal getCurrentItStock(string filterCondiString)
        {
            string sqlCommand = "SELECT SUM(PhyBalQty) AS PhyBalQty FROM Trig_CurItem " + Settings.dbNoLockString +
                                " WHERE " + filterCondiString;
            Object objAgencyID;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                objAgencyID = dataBase.ExecuteScalar(dbConnection, CommandType.Text, sqlCommand);
            }
            // SUM over no matching rows yields NULL, which arrives as DBNull and becomes zero;
            // otherwise the text of the sum is parsed back, e.g. rows of 5 and 7.5 give 12.5.
            return objAgencyID == DBNull.Value ? decimal.Zero : decimal.Parse(objAgencyID.ToString());
        }
        /// <summary>
        /// Returns one row per location with that location's summed PhyBalQty and its LocSec name;
        /// the inner join drops stock at any LocId that has no LocSec row with R = 0.
        /// </summary>
        public DataSet getCurrentItStockLocWise(string filterCondiString)
        {
            string sqlCommand = "SELECT Trig_CurItem.LocId, SUM(Trig_CurItem.PhyBalQty) AS PhyBalQty , LocSec.name AS LocName " +
                                " FROM Trig_CurItem " + Settings.dbNoLockString + 
                                " INNER JOIN  LocSec ON Trig_CurItem.LocId = LocSec.LocSecId AND LocSec.R = 0 " + 
                                " WHERE " + filterCondiString + " GROUP BY Trig_CurItem.LocId,LocSec.name";
            DataSet myDataSet;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                myDataSet = dataBase.ExecuteDataset(dbConnection, CommandType.Text, sqlCommand);
            }
            return myDataSet;
        }
        public decimal getItStock(string filterCondiString)
        {
            // ITREFDET rows are limited to R = 0 and T = 0 before the caller's predicate is ANDed
            // on; a row whose purchase or sales quantity is NULL makes its difference NULL, and
            // SUM skips it.
            string sqlCommand = "SELECT SUM(PHYPURCHQTY-PHYSALESQTY) AS PHYQTY FROM ITREFDET  " +
                                " WHERE R=0 AND T=0 AND " + filterCondiString;
            Object objAgencyID;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                objAgencyID = dataBase.ExecuteScalar(dbConnection, CommandType.Text, sqlCommand);
            }
            return objAgencyID == DBNull.Value ? decimal.Zero : decimal.Parse(objAgencyID.ToString());
        }
        public decimal getItAcStock(string filterString)
        {
            // Subtracts the two sums rather than summing row differences: purchases of 10 and 5
            // with one sale of 4 give 15 - 4 = 11. If either sum is NULL, as when no rows match,
            // the whole result is NULL and the method returns zero.
            string sqlCommand = "SELECT SUM(PurchQty)-SUM(SalesQty) As BalQty FROM Trig_DayItem " + Settings.dbNoLockString +
                                " WHERE " + filterString;
            Object objAgencyID;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                objAgencyID = dataBase.ExecuteScalar(dbConnection, CommandType.Text, sqlCommand);
            }
            return objAgencyID == DBNull.Value ? decimal.Zero : decimal.Parse(objAgencyID.ToString());
        }
        public decimal getItAcStockWithBatch(string filterString)
        {
            // Same balance as getItAcStock, but read from Itrefdet rows with R = 0 and T = 0
            // instead of Trig_DayItem.
            string sqlCommand = "SELECT SUM(PurchQty)-SUM(SalesQty) As BalQty FROM Itrefdet " + Settings.dbNoLockString +
                                " WHERE R=0 AND T=0 AND " + filterString;
            Object objAgencyID;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                objAgencyID = dataBase.ExecuteScalar(dbConnection, CommandType.Text, sqlCommand);
            }
            return objAgencyID == DBNull.Value ? decimal.Zero : decimal.Parse(objAgencyID.ToString());
        }
        public decimal getItPhStock(string filterString)
        {
            // Physical counterpart of getItAcStock: uses PhyPurchQty and PhySalesQty from
            // Trig_DayItem, with the same NULL-to-zero rule.
            string sqlCommand = "SELECT SUM(PhyPurchQty)-SUM(PhySalesQty) As BalQty FROM Trig_DayItem " + Settings.dbNoLockString +
                                " WHERE " + filterString;
            Object objAgencyID;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                objAgencyID = dataBase.ExecuteScalar(dbConnection, CommandType.Text, sqlCommand);
            }
            return objAgencyID == DBNull.Value ? decimal.Zero : decimal.Parse(objAgencyID.ToString());
        }
        public decimal getItPhStockWithBatch(string filterString)
        {
            // Physical balance from Itrefdet rows with R = 0 and T = 0; the caller's predicate is
            // ANDed after those two conditions.
            string sqlCommand = "SELECT SUM(phyPurchQty)-SUM(PhySalesQty) As BalQty FROM Itrefdet " + Settings.dbNoLockString +
                                " WHERE R=0 AND T=0 AND " + filterString;
            Object objAgencyID;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                objAgencyID = dataBase.ExecuteScalar(dbConnection, CommandType.Text, sqlCommand);
            }
            return objAgencyID == DBNull.Value ? decimal.Zero : decimal.Parse(objAgencyID.ToString());
        }
        public String getPgNoByItMastLocId(string itmastID, string locID)
        {
            Object objAgencyID = null;
            // Each key has null replaced by an empty string and every single quote doubled before
            // being quoted in, so a code containing an apostrophe still forms a valid SQL literal.
            string sqlCommand = "SELECT PgNo FROM ItMastLoc " + Settings.dbNoLockString +
                                " WHERE ItMastLoc.R=0 and ItMastLoc.T=0 and ItMastLoc.ItMastId='" + (itmastID ?? string.Empty).Replace("'", "''") +
                                "' and ItMastLoc.PgLocId ='" + (locID ?? string.Empty).Replace("'", "''") +"'";
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                objAgencyID = dataBase.ExecuteScalar(dbConnection, CommandType.Text, sqlCommand);
            }
            // No row (null) and a NULL PgNo (DBNull) both give an empty string.
            return objAgencyID == null || objAgencyID == DBNull.Value ? string.Empty : objAgencyID.ToString();
           
        }
        public DataSet getDataByItMastLocId(string itmastID, string locID)
        {
            DataSet myData = new DataSet();
            // Uses the same ItMastLoc filter as getPgNoByItMastLocId but returns every column; the
            // empty DataSet created above is replaced by the query result.
            string sqlCommand = "SELECT * FROM ItMastLoc " + Settings.dbNoLockString +
                                " WHERE ItMastLoc.R=0 and ItMastLoc.T=0 and ItMastLoc.ItMastId='" + (itmastID ?? string.Empty).Replace("'", "''") +
                                "' and ItMastLoc.PgLocId ='" + (locID ?? string.Empty).Replace("'", "''") +"'";
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                myData = dataBase.ExecuteDataset(dbConnection, CommandType.Text, sqlCommand);
            }
            return myData;
           
        }
    }
}
