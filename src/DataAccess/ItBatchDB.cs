/*
 * Reads ItSub batch rows and ItRefMast tracking-number rows through a DataBase built from the
 * login model stored at construction, opening a connection per call in a using block. The tracking
 * lookups join stock balances summed per ItRefmastId from Trig_CurItem, so each tracking row
 * carries PhyBalQty, with 0 where no balance exists. Both getItTrackNoList overloads try an exact
 * tracking number first, fall back to every tracking row of the item, and order rows with stock
 * ahead of rows without.
 */
using System;
using System.Data;

using Common;

namespace DataAccess
{
    public class ItBatchDB
    {
        private Common.Model.LoginModel _loginModel { get; set; }

        public ItBatchDB(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;

        }

        /// <summary>
        /// Doubles single quotes for embedding in '...' literals, matching the helper in
        /// InvDALHelperDB. Null passes through and becomes ''.
        /// </summary>
        private static string sqlSafe(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }


        public DataSet getItBacthList()
        {
            DataBase objDb = new DataBase(_loginModel);
            DataSet dataset;
            string strSql =
                "SELECT ItSub.ItSubId,ItSub.BatchNo,ItSub.ExpDt,ItSub.ManufactDt " +
                " FROM ItSub WHERE ItSub.R = 0 AND ItSub.T =0 ";
               

            using (IDbConnection myConnection = objDb.GetConnection())
            {
                dataset = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
            return dataset;
        }

        /// <summary>
        /// condition is appended after "ItSub.R = 0 AND", so T is not filtered unless condition
        /// includes it. T is returned as a column, and rows are ordered by TNO descending.
        /// </summary>
        public DataSet getItBacthListByCondi(string condition)
        {
            DataBase objDb = new DataBase(_loginModel);
            DataSet dataset;
            string strSql =
                "SELECT ItSub.ItSubId,ItSub.BatchNo,ItSub.ExpDt,ItSub.ManufactDt,T " +
                " FROM ItSub WHERE ItSub.R = 0 AND " + condition + " order BY TNO desc";
               
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                dataset = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return dataset;
        }

        public DataSet getItBatchNoList()
        {
            DataBase objDb = new DataBase(_loginModel);
            DataSet dataset;
            string strSql = 
                "SELECT ItSub.ItSubId,ItSub.BatchNo FROM ItSub WHERE ItSub.R = 0 AND ItSub.T = 0";
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                dataset = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
            return dataset;
        }

        /// <summary>
        /// Returns the first ItSubId with that BatchNo among rows with R 0, or string.Empty when
        /// the scalar is null. T is not tested.
        /// </summary>
        public string getByBatchNo(string batchno)
        {
            DataBase objDb = new DataBase(_loginModel);
            string strSql = "SELECT ItSub.ItSubId FROM ItSub WHERE ItSub.R = 0 AND ItSub.BatchNo ='" + sqlSafe(batchno) + "'";  
            object Itname;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                Itname = objDb.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
                       
            return  Itname == null ? string.Empty : Itname.ToString();
        }

        /// <summary>
        /// Lists live batches of one item.
        /// </summary>
        public DataSet getBatchListByItMastId(string itMastId)
        {
            DataBase objDb = new DataBase(_loginModel);
            DataSet dataset;
            string strSql = "SELECT ItSub.ItSubId, ItSub.BatchNo FROM ItSub WHERE ItSub.R = 0 AND ItSub.T =0 AND ItSub.ItMastID ='"+ sqlSafe(itMastId) +"'";
            
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                dataset = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return dataset;
        }

        /// <summary>
        /// Returns ItMastID, BatchNo and ExpDt for one ItSub id where R is 0.
        /// </summary>
        public DataSet getentityproperty(string itSubID)
        {
            DataBase objDb = new DataBase(_loginModel);
            string strSql = "SELECT ItSub.ItMastID, ItSub.BatchNo, ItSub.ExpDt FROM ItSub WHERE (ItSub.R = 0) AND ItSub.ItSubId='" + sqlSafe(itSubID) + "'";
            DataSet retdataset;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retdataset = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
           
            return retdataset;

        }

        /// <summary>
        /// BatchBalance sums PhyBalQty for this item at this location only. A non-empty trackNo is
        /// tried as an exact match first. If trackNo is empty, or that query returns no rows, the
        /// same query runs without it on the same connection. For example, an unknown trackNo "X9"
        /// yields every tracking row of the item rather than an empty set.
        /// </summary>
        public DataSet getItTrackNoList(string itmastId, string locId, string trackNo)
        {
            string strSql1 = "(SELECT ItRefmastId, SUM(Trig_CurItem.PhyBalQty) AS PhyBalQty " +
            " FROM Trig_CurItem WHERE ItmastId = '" + sqlSafe(itmastId) + "' AND LocId = '" + sqlSafe(locId) + "' GROUP BY ItRefmastId ) " +
            " AS BatchBalance";
            string strSql = "SELECT ItRefmast.ItRefmastId,ItRefmast.ItmastId, ItRefmast.TrackNo,ItRefmast.SaleRate,ItRefmast.ExpDt,ISNULL(BatchBalance.PhyBalQty,0) AS PhyBalQty" +
            ",ItRefMast.MRP ,itrefmast.PurchRate "+
            " FROM ItRefmast " +
            " LEFT OUTER JOIN " + strSql1 + " ON ItRefmast.ItRefmastId = BatchBalance.ItRefmastId" +
            " WHERE ItRefmast.ItmastId ='" + sqlSafe(itmastId) + "' AND ItRefMast.R = 0 AND ItRefMast.T = 0";
            strSql = strSql + " and  ItRefMast." + _loginModel.UserModel.sDIDMasterFilter;

            DataSet retDataSet = null;
            DataBase objDb = new DataBase(_loginModel);
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                if (!string.IsNullOrEmpty(trackNo))
                {
                    retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql + " AND ItRefmast.TrackNO ='" + sqlSafe(trackNo) 
                        + "' ORDER BY CASE WHEN isnull(BatchBalance.PhyBalQty,0) =0  THEN 1 ELSE 0 END ,ItRefmast.Dt");   
                }
                // retDataSet is still null when trackNo was empty, so this test covers both the
                // skipped exact match and the empty one.
                if (retDataSet == null || retDataSet.Tables[0].Rows.Count == 0)
                {
                    retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql 
                        +" ORDER BY CASE WHEN isnull(BatchBalance.PhyBalQty,0) =0  THEN 1 ELSE 0 END ,ItRefmast.Dt");
                }
            }

            return retDataSet;
        }

        /// <summary>
        /// Same as the three-argument overload, except the balance sum is also limited to secID.
        /// The ItRefmast rows themselves are not filtered by section, so rows with no stock in that
        /// section still appear with PhyBalQty 0.
        /// </summary>
        public DataSet getItTrackNoList(string itmastId, string locId, string trackNo,string secID)
        {
            string strSql1 = "(SELECT ItRefmastId, SUM(Trig_CurItem.PhyBalQty) AS PhyBalQty " +
            " FROM Trig_CurItem WHERE ItmastId = '" + sqlSafe(itmastId) + "' AND LocId = '" + sqlSafe(locId) + "'  And  SecID = '"+ sqlSafe(secID) +"'" +
            "GROUP BY ItRefmastId ) " +
            " AS BatchBalance";
            string strSql = "SELECT ItRefmast.ItRefmastId,ItRefmast.ItmastId, ItRefmast.TrackNo,ItRefmast.SaleRate,"+
            "ItRefmast.ExpDt,ISNULL(BatchBalance.PhyBalQty,0) AS PhyBalQty" +
            ",ItRefMast.MRP ,ItRefmast.PurchRate "+
            " FROM ItRefmast " +
            " LEFT OUTER JOIN " + strSql1 + " ON ItRefmast.ItRefmastId = BatchBalance.ItRefmastId" +
            " WHERE ItRefmast.ItmastId ='" + sqlSafe(itmastId) + "' AND ItRefMast.R = 0 AND ItRefMast.T = 0";
            strSql = strSql + " and   ItRefMast." + _loginModel.UserModel.sDIDMasterFilter;

            DataSet retDataSet = null;
            DataBase objDb = new DataBase(_loginModel);
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                if (!string.IsNullOrEmpty(trackNo))
                {
                    retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql + " AND ItRefmast.TrackNO ='" + sqlSafe(trackNo)
                        + "' ORDER BY CASE WHEN isnull(BatchBalance.PhyBalQty,0) =0  THEN 1 ELSE 0 END ,ItRefmast.Dt");
                }
                if (retDataSet == null || retDataSet.Tables[0].Rows.Count == 0)
                {
                    retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql
                        + " ORDER BY CASE WHEN isnull(BatchBalance.PhyBalQty,0) =0  THEN 1 ELSE 0 END ,ItRefmast.Dt");
                }
            }

            return retDataSet;
        }

        /// <summary>
        /// Exact match on tracking number, item and location over live ItRefMast rows, returning
        /// only the id and TrackNo. Unlike getItTrackNoList, there is no fallback and no balance.
        /// </summary>
        public DataSet getItTrackNoListByTrackNo(string itmastid,string locId,string trackno)
        {
            string strSql = "SELECT ITREFMASTID,TRACKNO FROM ITREFMAST " + Settings.dbNoLockString + " WHERE TRACKNO ='" + Utility.CleanString(trackno) + "' AND R= 0 " +
                "AND T=0 AND Itmastid ='" + sqlSafe(itmastid) + "' AND LocId ='"+ sqlSafe(locId) +"'";
            DataSet retDataSet;
            DataBase objDb = new DataBase(_loginModel);
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
            return retDataSet;
        }

    }
}
