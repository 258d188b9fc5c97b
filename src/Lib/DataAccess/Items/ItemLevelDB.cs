/*
 * Loads, saves and queries item stock-level records kept in ItemLevelMast headers and ItemLevelDet
 * detail rows. The read methods each open their own connection through a DataBase built from the
 * stored login and return a DataSet. post passes the dataset through DataBase's prepare, track,
 * update and head-office update steps inside one ReadCommitted transaction. The min and max
 * lookups pick, for an item and location, the detail row with the latest date, either singly with
 * TOP 1 or for a list of locations through a string-key subquery.
 */
using System;
using Common;
using System.Data;
namespace DataAccess
{
    public class ItemLevelDB
    {


        private Common.Model.LoginModel _loginModel { get; set; }

        public ItemLevelDB(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;
        }
        /// <summary>
        /// Fills the typed dataset, passing ItemLevelMastID to FillDatasetByID as the key column.
        /// </summary>
        public void fillByID(ItemLevelDS ds, string strItemLevelMastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                dataBase.FillDatasetByID(ds, dbConnection, "ItemLevelMastID", strItemLevelMastID);
            }
        }
        private void replanceTranNo(ItemLevelDS ds)
        {
            // Overwrites TNo on the first ItemLevelMast row with the number from TranDB.getTranNo;
            // the table must already hold a row or Rows[0] throws.
            string tranNo = TranDB.getTranNo(_loginModel);
            DataRow row = ds.Tables["ItemLevelMast"].Rows[0];
            row["TNo"] = tranNo;
        }
        /// <summary>
        /// Every path either returns true after Commit or throws, so callers never see false. Any
        /// exception, including one from prepareDsForUpdation before the connection opens, is
        /// rethrown as a DALException carrying the original message plus " [Updatefailure]", the
        /// inner exception and the dataset.
        /// </summary>
        public bool post(ItemLevelDS ds, EntryEnum entry)
        {
            
                try
                {
                    DataBase dataBase = new DataBase(_loginModel);
                    dataBase.prepareDsForUpdation(ds, "ItemLevelMast", entry);
                    using (IDbConnection dbConnection = dataBase.GetConnection())
                    {
                        // TrackUpdate, UpdateDataset and UpdateDataForHO all run on this one
                        // transaction, and Commit is reached only after all three return.
                        IDbTransaction tran = dbConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                        dataBase.TrackUpdate(ds, entry, tran, "ItemLevelMast", "ItemLevelMastId");
                        // Runs after TrackUpdate, so LogDesc gets whatever ItemLevelMastId the
                        // header row holds at that point; both ItemLevelMast and LogMast need a
                        // first row.
                        ds.Tables["LogMast"].Rows[0]["LogDesc"] = ds.Tables["ItemLevelMast"].Rows[0]["ItemLevelMastId"];
                        dataBase.UpdateDataset(ds, entry, tran, "ItemLevelMast", "ItemLevelMastID");
                        dataBase.UpdateDataForHO(ds, entry, tran, "ItemLevelMast", "ItemLevelMastID");
                        tran.Commit();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    throw new Common.DALException(ex.Message + " [Updatefailure]", ex, ds);
                }

            }
        public DataSet getentityproperty(string ItemLevelMastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // The key is escaped; the id and MId come back only for a header with R = 0 and T = 0,
            // otherwise the table is empty.
            string queryString =
                    "SELECT ItemLevelMast.ItemLevelMastId,ItemLevelMast.MId " +
                    "FROM ItemLevelMast WHERE (ItemLevelMast.T = 0) AND (ItemLevelMast.R = 0) AND ItemLevelMast.ItemLevelMastid='" + (ItemLevelMastID ?? string.Empty).Replace("'", "''") + "'";
            DataSet myDataset;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                myDataset = dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
            }
            return myDataset;
        }
    

        public DataSet getItemLevelList()
        {
            DataBase dataBase = new DataBase(_loginModel);
            // Lists headers with R = 0 whatever their T value, newest Dt first.
            string queryString =
                    "SELECT ItemLevelMastId,locid,Dt,Refno,T " +
                    "FROM ItemLevelMast WHERE  (R = 0) order by Dt desc ";
            DataSet myDataset;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                myDataset = dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
            }
            return myDataset;
        }
        public DataSet getItemLevelListByCondi(string condiString)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // condiString is appended after AND without escaping, so it must be a full SQL
            // predicate; the R = 0 filter and Dt ordering stay as in getItemLevelList.
            string queryString =
                    "SELECT ItemLevelMastId,locid,Dt,Refno,T " +
                    "FROM ItemLevelMast  WHERE  (R = 0) AND " + condiString + " order by Dt desc ";
            DataSet myDataset;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                myDataset = dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
            }
            return myDataset;
        }
        public DataSet getItemnNoValueListByItemLevelMastId(string strItemLevelMastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // Although ItMast is LEFT JOINed, the ItMast R and T tests in WHERE reject rows with
            // no matching item, so only details whose item has R = 0 and T = 0 come back.
            string queryString =
                 " SELECT ItemLevelDet.ItmastId, ItMast.ItName, ItMast.CitCode " +
                 " FROM ItemLevelDet LEFT JOIN ItMast ON ItemLevelDet.ItmastId = ItMast.ItMastID " +
                 " WHERE ItemLevelDet.R = 0 AND ItemLevelDet.T = 0 AND Itmast.R = 0 AND Itmast.T = 0 " +
                 " AND ItemLevelDet.ItemLevelMastId = '" + (strItemLevelMastID ?? string.Empty).Replace("'", "''") + "'";


            DataSet myDataset;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                myDataset = dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
            }
            return myDataset;
        }
        public DataSet getCitListByItemLevelMastId(string strItemLevelMastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // Returns each detail's item id and citcode for the given header, joined only to
            // ItMast rows with T = 0 and R = 0.
            string queryString =
                " SELECT ItemLevelDet.Itmastid,Itmast.citcode " +
                " FROM ItemLevelDet INNER JOIN Itmast " +
                " ON ItemLevelDet.itmastid = Itmast.itmastid " +
                " WHERE Itmast.T = 0 AND Itmast.R = 0 AND ItemLevelDet.T = 0 " +
                " AND ItemLevelDet.ItemLevelMastId ='" + (strItemLevelMastID ?? string.Empty).Replace("'", "''") + "'";

            DataSet myDataset;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                myDataset = dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
            }
            return myDataset;
        }
        public DataSet getMinStockLevel(string itmastID, string locID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // TOP 1 with ORDER BY dt DESC returns the latest-dated detail row with R = 0 and T = 0
            // for this item and location; with no such row the table is empty.
            string queryString = "SELECT TOP 1 MinQty, MinRatePer FROM ItemLevelDet WHERE (R = 0) AND (T = 0) AND ItMastID = '" + (itmastID ?? string.Empty).Replace("'", "''") + "' AND locId ='" + (locID ?? string.Empty).Replace("'", "''") + "'ORDER BY dt DESC";

            DataSet myDataset;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                myDataset = dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
            }
            return myDataset;
        }

        public DataSet getMaxStockLevel(string itmastID, string locID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // Max counterpart of getMinStockLevel, with the same latest-date selection.
            string queryString = "SELECT TOP 1 MaxQty, MaxRatePer FROM ItemLevelDet WHERE (R = 0) AND (T = 0)  AND ItMastID = '" + (itmastID ?? string.Empty).Replace("'", "''") + "' AND LocId = '" + (locID ?? string.Empty).Replace("'", "''") + "' ORDER BY dt DESC";
            DataSet myDataset;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                myDataset = dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
            }
            return myDataset;
        }
        public DataSet getMinStockLevelList(string locIdList, string dt)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // locIdList goes verbatim into both IN lists, so it must already be a comma-separated
            // list of quoted ids such as 'L1','L2'; dt is escaped. The subquery groups rows dated
            // up to dt by location and item and builds per group the item id followed by the
            // maximum of dt and edt written in style 120 (yyyy-mm-dd hh:mi:ss) as CHAR(20). That
            // text sorts like the dates, so the maximum is the latest dt, ties going to the latest
            // edt. The outer query keeps rows whose own key equals one of these: of rows dated D1
            // < D2 ≤ dt, the D2 row.
            string queryString = "SELECT locId,itmastid,minqty,minrateper FROM itemleveldet where R=0 and t=0 " +
                                 " and locid IN(" + locIdList + ") AND dt<='" + (dt ?? string.Empty).Replace("'", "''") + "' AND " +
                                 " itmastid + CONVERT(CHAR(20),itemleveldet.dt,120) + CONVERT(CHAR(20),itemleveldet.edt,120) IN " +
                                 " (SELECT  ilMaxedt.itmastid + MAX(CONVERT(CHAR(20),ilMaxedt.dt,120) + CONVERT(CHAR(20),ilMaxedt.edt,120)) " +
                                 " FROM itemleveldet ilMaxedt " +
                                 " WHERE ilMaxedt.r = 0 AND ilMaxedt.t = 0  " +
                                 " AND ilMaxedt.locid IN (" + locIdList + ") AND ilMaxedt.dt <='" + (dt ?? string.Empty).Replace("'", "''") + "' " +
                                 " GROUP BY ilMaxedt.locId,ilMaxedt.itmastid )" ;
            DataSet myDataset;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                myDataset = dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
            }
            return myDataset;
        }

        public DataSet getMaxStockLevelList(string locIdList, string dt)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // Same latest-row selection as getMinStockLevelList, returning MaxQty and MaxRatePer
            // instead.
            string queryString = "SELECT locId,itmastid,MaxQty,MaxRatePer FROM itemleveldet where R=0 and t=0 " +
                               " and locid IN (" + locIdList + ") AND dt<='" + (dt ?? string.Empty).Replace("'", "''") + "' AND " +
                               " itmastid + CONVERT(CHAR(20),itemleveldet.dt,120) + CONVERT(CHAR(20),itemleveldet.edt,120) IN " +
                                 " (SELECT ilMaxedt.itmastid + MAX(CONVERT(CHAR(20),ilMaxedt.dt,120) + CONVERT(CHAR(20),ilMaxedt.edt,120)) " +
                                 " FROM itemleveldet ilMaxedt " +
                                 " WHERE ilMaxedt.r = 0 AND ilMaxedt.t = 0  " +
                                 " AND ilMaxedt.locid IN (" + locIdList + ") AND ilMaxedt.dt <='" + (dt ?? string.Empty).Replace("'", "''") + "' " +
                                 " GROUP BY ilMaxedt.locId,ilMaxedt.itmastid )" ;
            DataSet myDataset;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                myDataset = dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
            }
            return myDataset;
        }
        
    }
}
