/*
 * Builds SQL text for stock balance, ledger, movement and rate queries over the item, bill,
 * reference and goods-tracking tables. Each query runs through a DataBase made from the stored
 * login model, and the method hands back a DataSet or a decimal rate. Conditions, field lists and
 * group or order clauses from the caller go into the SQL as raw text, while dates and ids pass
 * through SqlValue first. Each method opens and closes its own connection inside a using block or
 * try/finally, so nothing is shared between calls and the methods can be called in any order.
 * Several methods then rework the first result table in memory, recomputing pipe quantities or
 * filling one extra column per row from a scalar lookup.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common;

namespace DataAccess
{
    public class StockDB
    {
        /// <summary>
        /// Login context handed to every DataBase these methods create. The constructor sets it
        /// once and nothing changes it afterwards, so every query issued by one StockDB instance
        /// runs under the same login.
        /// </summary>
        private Common.Model.LoginModel _loginModel
        {
            get;
            set;
        }
        public StockDB(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal without
        /// ending it early; for example a'b becomes a''b. A null input returns null, and
        /// concatenating null into the query text adds nothing, so the literal becomes ''. Only
        /// values wrapped in this call are treated this way; condition, field-list and order
        /// strings are spliced into the SQL verbatim.
        /// </summary>
        private static string SqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns one row per item grouped with the caller's field list, giving net quantity, net
        /// M-quantity and net T-quantity from BillSum up to dtAsOn. strFieldlist and strGroupBy
        /// must name the same extra columns, because the first goes into SELECT and the second into
        /// GROUP BY. strCondi must be a complete SQL predicate, because it is ANDed with the fixed
        /// ItAll filters. strOrderBy must be a valid ORDER BY list.
        /// </summary>
        public DataSet GetAccountedQty(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn)
        {
            DataBase db = new DataBase(_loginModel);
            // The date test sits in the LEFT JOIN's ON clause, not in WHERE, so an item with no
            // BillSum rows up to dtAsOn still returns one row, with NULL sums. There is no HAVING
            // clause, so zero balances also appear. The T-quantity is scaled by 0.001, so
            // TPurchQty 7500 and TSalesQty 2500 give BalTQty 5.
            string qry = "SELECT ItAll.ITMASTID,itAll.ItparentID,itAll.ItGrpName,itAll.stockCount,itall.PipeMtr," + strFieldlist + " , sum( PurchQty- SalesQty) as BalQty , sum(MPurchQty-MSalesQty) as BalMQty , sum(TPurchQty-TSalesQty)* 0.001 as BalTQty  from ItAll  " + Common.Settings.dbNoLockString + "  LEFT JOIN BILLSUM  " + Common.Settings.dbNoLockString + "  ON ITALL.ITMASTID = BILLSUM.ITMASTID AND BILLSUM.DT <= '" + SqlValue(dtAsOn) + "' where " + strCondi + " AND ItAll.R=0 and ItAll.T=0 and ItAll.type=2  GROUP BY ItAll.ITMASTID,itAll.ItparentID,itAll.ItGrpName,itAll.stockCount,itall.PipeMtr," + strGroupBy + " ORDER BY " + strOrderBy;
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            return myDataset;
        }

        /// <summary>
        /// Location-wise balances from BillSum up to dtAsOn. An inner query sums per item and
        /// location, then the outer query joins ItAll again for all item columns and TranLoc for
        /// the location name. Only the first result table is post-processed. strGroupBy is not
        /// placed in this SQL, but strFieldlist and strOrderBy are.
        /// </summary>
        public DataSet GetAccountedQtyLocWise(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn)
        {
            DataBase db = new DataBase(_loginModel);
            // The BillSum tests sit in WHERE, so items with no qualifying BillSum row drop out
            // despite the LEFT JOIN. The HAVING clause keeps a non-T item only when BalQty is not
            // zero, and a T item only when the scaled T balance is not zero. For example, a T item
            // with purchases 5 and sales 3 but equal T purchases and sales is dropped.
            string qry = "SELECT itall.* ," + strFieldlist + " ,tranloc.tranlocname as Location ,SUMQTY.*  FROM (SELECT BILLSUM.LOCID,  BILLsum.ITMASTID,itall.stockcount, sum( PurchQty- SalesQty) as BalQty , sum(MPurchQty-MSalesQty) as BalMQty , sum(TPurchQty-TSalesQty)* 0.001 as BalTQty  FROM ITALL  " + Common.Settings.dbNoLockString + "  LEFT JOIN BILLSUM  " + Common.Settings.dbNoLockString + " ON ITALL.ITMASTID = BILLSUM.ITMASTID   where " + strCondi + " AND ItAll.R=0 and ItAll.T=0 and ItAll.type=2 AND BillSum.t=0 and  billsum.dt<= '" + SqlValue(dtAsOn) + "' GROUP BY   billsum.itmastid,BILLSUM.LOCID,ItAll.StockCount  HAVING (ItAll.StockCount <> 'T' AND sum( PurchQty- SalesQty) <> 0) OR (ItAll.StockCount = 'T' AND  sum(TPurchQty-TSalesQty)* 0.001 <> 0)) AS SUMQTY  LEFT JOIN ITALL " + Common.Settings.dbNoLockString + "  ON ITALL.ITMASTID = SUMQTY.ITMASTID left join  Tranloc on SUMQTY.locid = tranLoc.tranlocid ORDER BY " + strOrderBy;
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            // For rows whose StockCount is P, the SQL sums are replaced by values derived from
            // BalQty: BalQty 10 with pipemtr 6 and pipeTon 0.05 gives BalMQty 60 and BalTQty 0.5.
            // The values are read as text and then parsed, so a NULL pipemtr or pipeTon makes
            // decimal.Parse throw a FormatException, and the whole call fails.
            foreach (DataRow r in myDataset.Tables[0].Rows)
            {
                if (r["StockCount"].ToString() == "P")
                {
                    r["BalMQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipemtr"].ToString());
                    r["BalTQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipeTon"].ToString());
                }
            }
            return myDataset;
        }
        /// <summary>
        /// Same query and pipe recompute as the five-argument GetAccountedQtyLocWise, except that
        /// the inner query has no HAVING clause. Item and location pairs whose balances net to zero
        /// up to dtAsOn are therefore kept. Items with no BillSum row still drop out, because the
        /// BillSum tests sit in WHERE.
        /// </summary>
        public DataSet GetAccountedQtyLocWiseWithZeroStock(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn)
        {
            DataBase db = new DataBase(_loginModel);
            string qry = "SELECT itall.* ," + strFieldlist + " ,tranloc.tranlocname as Location ,SUMQTY.*  FROM (SELECT BILLSUM.LOCID,  BILLsum.ITMASTID,itall.stockcount, sum( PurchQty- SalesQty) as BalQty , sum(MPurchQty-MSalesQty) as BalMQty , sum(TPurchQty-TSalesQty)* 0.001 as BalTQty  FROM ITALL  " + Common.Settings.dbNoLockString + " LEFT JOIN BILLSUM  " + Common.Settings.dbNoLockString + " ON ITALL.ITMASTID = BILLSUM.ITMASTID   where " + strCondi + " AND ItAll.R=0 and ItAll.T=0 and ItAll.type=2 AND BillSum.t=0 and  billsum.dt<= '" + SqlValue(dtAsOn) + "' GROUP BY   billsum.itmastid,BILLSUM.LOCID,ItAll.StockCount ) AS SUMQTY  LEFT JOIN ITALL  " + Common.Settings.dbNoLockString + "  ON ITALL.ITMASTID = SUMQTY.ITMASTID left join  Tranloc " + Common.Settings.dbNoLockString + "  on SUMQTY.locid = tranLoc.tranlocid ORDER BY " + strOrderBy;
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            // Pipe items get BalMQty and BalTQty recomputed from BalQty, as in
            // GetAccountedQtyLocWise; here the zero-balance rows pass through this loop too,
            // giving 0 times the factor.
            foreach (DataRow r in myDataset.Tables[0].Rows)
            {
                if (r["StockCount"].ToString() == "P")
                {
                    r["BalMQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipemtr"].ToString());
                    r["BalTQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipeTon"].ToString());
                }
            }
            return myDataset;
        }

        /// <summary>
        /// Reference-stock balances grouped by supplier account, sub-account, item and location
        /// name, taken from ItRefMast headers dated up to strAsOnDate and their ItRefDet lines.
        /// strCondi is ANDed into the inner WHERE, so it can refer to itrefmast, itrefdet, ItAll or
        /// TranLoc columns. The account and sub-account names are joined afterwards, and the result
        /// is ordered by them.
        /// </summary>
        public DataSet GetSupplierWiseStock(string strCondi, string strAsOnDate)
        {
            DataBase db = new DataBase(_loginModel);
            // A NULL StockCount is reported as P in the output. The HAVING clause still tests the
            // raw ItAll.StockCount, though: a NULL there fails both comparisons, so such an item
            // is kept by neither branch. AcSub is joined on its AcMastId column, matched against
            // the inner AcSubId.
            string qry = "  SElect account.account ,acsub.name,INQUERY.* from (Select itrefMast.AcMastid ,itrefmast.AcSubId ,ItrefDet.ItMAstId,ItAll.ItName,isnull(ItAll.STockCount,'P') as StockCount,tranloc.tranlocname as Location, sum(purchQty - SalesQty) as balQty, sum(mpurchQty-mSalesQty) as balMQty,  sum(TPurchQty - TSalesQty) *0.001 as BalTQty  from itrefmast " + Common.Settings.dbNoLockString + "  inner join itrefdet " + Common.Settings.dbNoLockString + " on itrefmast.itrefmastid =  itrefdet.itrefmastid   Inner join ItAll  " + Common.Settings.dbNoLockString + " on Itrefdet.ItMastId = Itall.ItMastId  Left join TranLoc " + Common.Settings.dbNoLockString + "  on ItRefDet.LocId = TranLoc.Tranlocid  Where ItrefMast.r = 0 and ItRefMast.T = 0 and  ItRefDet.R = 0 and ItRefDet.T = 0 and   Itall.R = 0 and ItAll.T = 0 and itrefMast.Dt < = '" + SqlValue(strAsOnDate) + "' and " + strCondi + " group by itrefMast.AcMastid,itrefmast.AcSubId,ItrefDet.ItMAstId, ItAll.ItName, ItAll.StockCount,tranloc.tranlocname  HAVING (ItAll.StockCount <> 'T' AND sum( PurchQty- SalesQty) <> 0) OR (ItAll.StockCount = 'T' AND  sum(TPurchQty-TSalesQty)* 0.001 <> 0) ) as INQUERY  left Join Account " + Common.Settings.dbNoLockString + "  on INQUERY.AcMastId = account.acmastid  Left Join AcSub  " + Common.Settings.dbNoLockString + " on INQUERY.AcSubId = AcSub.AcMastId  order by account.account , acsub.name, INQUERY.AcMastid,INQUERY.AcSubId,INQUERY.ItMAstId, INQUERY.ItName,INQUERY.location ";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            return myDataset;
        }

        /// <summary>
        /// Overload without a field list. For each item with activity at a location, it returns all
        /// ItAll columns plus locid and the three balances from BillSum up to dtAsOn. The same
        /// HAVING rule as the other location-wise queries drops zero balances, and the same P-row
        /// recompute follows the fetch.
        /// </summary>
        public DataSet GetAccountedQtyLocWise(string strCondi, string strOrderBy, string dtAsOn)
        {
            DataBase db = new DataBase(_loginModel);
            // Because the outer query INNER JOINs the summed subquery, only items with at least
            // one kept location row appear. Each item appears once per such location.
            string qry = " SELECT ItAll.*,billsum.locid,billsum.BalQty,billsum.BalMQty,billsum.BalTQty from itall  " + Common.Settings.dbNoLockString + " inner join (SELECT ItAll.ITMASTID ,billsum.locid, sum( PurchQty- SalesQty) as BalQty  ,sum(MPurchQty-MSalesQty) as BalMQty , sum(TPurchQty-TSalesQty)*0.001 as BalTQty  from ItAll " + Common.Settings.dbNoLockString + "  LEFT JOIN BILLSUM  " + Common.Settings.dbNoLockString + " ON ITALL.ITMASTID = BILLSUM.ITMASTID  where " + strCondi + " AND ItAll.R=0 and ItAll.T=0 and ItAll.type=2 AND BillSum.t=0 and billsum.dt<= '" + SqlValue(dtAsOn) + "' GROUP BY billsum.locid ,ItAll.ITMASTID,ItAll.StockCount  HAVING (ItAll.StockCount <> 'T' AND sum( PurchQty- SalesQty) <> 0) OR (ItAll.StockCount = 'T' AND  sum(TPurchQty-TSalesQty)* 0.001 <> 0)) AS Billsum  on itall.itmastid = billsum.itmastid ORDER BY " + strOrderBy;
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            // Uses the ItAll pipemtr and pipeTon columns that ItAll.* brings in. A NULL in either
            // of them throws during parsing.
            foreach (DataRow r in myDataset.Tables[0].Rows)
            {
                if (r["StockCount"].ToString() == "P")
                {
                    r["BalMQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipemtr"].ToString());
                    r["BalTQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipeTon"].ToString());
                }
            }
            return myDataset;
        }

        /// <summary>
        /// Adds or reuses a double column named columnName on the first table of ds, then fills it
        /// row by row with LastPurchRate, evaluated for that row's itmastid, locid and StockCount
        /// as of AsonDt. The table must already hold locid, StockCount and itmastid columns. The
        /// same ds instance is modified in place and returned.
        /// </summary>
        public DataSet fillLastValue(DataSet ds, string columnName, string AsonDt)
        {
            DataBase db = new DataBase(_loginModel);
            if (!ds.Tables[0].Columns.Contains(columnName))
            {
                ds.Tables[0].Columns.Add(columnName, typeof(double));
            }
            object val;

            // One connection is opened for the whole loop and is given to every ExecuteScalar
            // call. The finally block disposes it even when a lookup throws part way, in which
            // case rows already filled keep their new values.
            IDbConnection connection = db.GetConnection();
            try
            {
                foreach (DataRow r in ds.Tables[0].Rows)
                {
                    string pfix = Common.Settings.dbFuncPfix;
                    string qry = "SELECT " + pfix + "LastPurchRate(itall.itmastid ,'" + SqlValue(AsonDt) + "','" + SqlValue(r["locid"].ToString()) + "','" + SqlValue(r["StockCount"].ToString()) + "') as rate from itall WHERE itAll.itmastid ='" + SqlValue(r["itmastid"].ToString()) + "'";
                    val = db.ExecuteScalar(connection, CommandType.Text, qry);
                    // When no ItAll row matches, ExecuteScalar yields null and the cell is set to
                    // 0. When the function itself returns NULL, DBNull comes back instead of null,
                    // and it is stored as is.
                    r[columnName] = (val == null) ? 0 : val;
                }
            }
            finally
            {
                if (connection != null)
                    connection.Dispose();
            }

            return ds;
        }

        /// <summary>
        /// Like fillLastValue, but each row's value is the PriceListRate for its itmastid in price
        /// list strPriceListId as of AsonDt. Only itmastid is read from the row. The column is
        /// created as double when missing.
        /// </summary>
        public DataSet fillPriceListValue(DataSet ds, string strPriceListId, string columnName, string AsonDt)
        {
            DataBase db = new DataBase(_loginModel);
            if (!ds.Tables[0].Columns.Contains(columnName))
            {
                ds.Tables[0].Columns.Add(columnName, typeof(double));
            }
            object val;

            IDbConnection connection = db.GetConnection();
            try
            {
                foreach (DataRow r in ds.Tables[0].Rows)
                {
                    string pfix = Common.Settings.dbFuncPfix;
                    // The SQL function receives its arguments in the order item, price list, date.
                    // Here the price list id and the date are the same for every row, and only the
                    // item changes.
                    string qry = "SELECT " + pfix + "PriceListRate(itAll.itmastid ,'" + SqlValue(strPriceListId) + "','" + SqlValue(AsonDt) + "') as rate from itall " + Common.Settings.dbNoLockString + "  WHERE itAll.itmastid ='" + SqlValue(r["itmastid"].ToString()) + "'";
                    val = db.ExecuteScalar(connection, CommandType.Text, qry);
                    r[columnName] = (val == null) ? 0.0 : val;
                }
            }
            finally
            {
                if (connection != null)
                    connection.Dispose();
            }

            return ds;
        }

        public decimal getActualCostByItMastID(string itMastID, string toDate, string locID)
        {
            DataBase db = new DataBase(_loginModel);
            object objCost;
            using (IDbConnection myCon = db.GetConnection())
            {
                DbCommand dbCmdRtChk = db.getStoredProcCommand("RateByItMastid");
                dbCmdRtChk.CommandType = CommandType.StoredProcedure;
                db.addInParameter(dbCmdRtChk, "@itmastid", DbType.String, itMastID);
                db.addInParameter(dbCmdRtChk, "@Dt", DbType.DateTime, toDate);
                db.addInParameter(dbCmdRtChk, "@LocId", DbType.String, locID);
                db.addOutParameter(dbCmdRtChk, "@Rate", DbType.Double, 18);
                db.ExecuteNonQuery(myCon, dbCmdRtChk);
                objCost = db.getParameterValue(dbCmdRtChk, "@Rate");
            }
            // A null, DBNull or empty-string output maps to zero. Any other value is parsed from
            // its string form, so a procedure that leaves @Rate unset returns 0 rather than
            // throwing.
            return objCost == null || objCost == DBNull.Value || objCost == (object)string.Empty ? decimal.Zero : decimal.Parse(objCost.ToString());
        }

        /// <summary>
        /// Open reference lots for one item. ItRefSum rows are summed per ItRefBaseId, rack id and
        /// rack name, then joined to the reference header, party, stock book, location,
        /// voucher-type prefix and item. Rows come back newest header date first, then by track
        /// number.
        /// </summary>
        public DataSet getRefQtyByItmastID(string itmastID, string asondate, string locID)
        {
            DataBase db = new DataBase(_loginModel);
            string condition = "ItRefSum.ItmastId ='" + SqlValue(itmastID) + "'";
            // A null locID or the literal #ALL leaves location unfiltered; any other value
            // restricts the query to that LocId.
            if (locID != null && locID != "#ALL") condition = condition + " AND ItRefSum.LocId ='" + SqlValue(locID) + "'";
            // A null or empty asondate leaves the sums unbounded by date. Otherwise rows dated up
            // to and including asondate are summed.
            if (asondate != null && asondate != string.Empty) condition = condition + " AND ItRefSum.DT <='" + SqlValue(asondate) + "'";
            // The HAVING clause keeps a lot when any of the three sums is not zero. Unlike
            // getRefJobQtyByItmastID, BalTqty here is not scaled by 0.001.
            string temp = "(SELECT ItRefBaseId,SUM(Balqty) AS Balqty, SUM(BalMqty) AS BalMqty, SUM(BalTqty) AS BalTqty,RackId,RackName FROM ItRefSum  " + Common.Settings.dbNoLockString + "WHERE " + condition + "GROUP BY ItRefBaseId,RackId,RackName HAVING ( SUM(Balqty) <> 0 OR  SUM(BalMqty)<> 0 OR SUM(BalTqty) <> 0 )) AS BaseWiseSum ";
            // The outer WHERE is stricter than the HAVING clause. A lot with Balqty 0, BalMqty 4
            // and BalTqty 0 passes the inner HAVING but is dropped here, while a T item with
            // Balqty 0 and BalTqty 1200 is kept.
            string query = "SELECT BaseWiseSum.ItRefBaseId,ITREFMAST.trackno,BaseWiseSum.RackName,BaseWiseSum.Balqty,BaseWiseSum.BalMqty ,BaseWiseSum.BalTqty,ITREFMAST.PartyBillNo,AcSub.Name,ITREFMAST.dt,BaseWiseSum.RackId, ITREFMAST.stockbookid,ItRefMast.acmastid,ItRefMast.Acsubid,StockBook.Name as stockbookName,TranLoc.TranLocName,VoucherBillTypeGrp.Pfix AS VcPfix, ItAll.StockCount,ItAll.pipeton FROM ITREFMAST  " + Common.Settings.dbNoLockString + "  INNER JOIN " + temp + "ON ITREFMAST.ITREFMASTID = BaseWiseSum.ITREFBASEID AND ITREFMAST.R = 0 LEFT OUTER JOIN AcSub " + Common.Settings.dbNoLockString + "  ON ITREFMAST.ACSUBID = AcSub.ACMASTID LEFT OUTER JOIN StockBook " + Common.Settings.dbNoLockString + "  ON ITREFMAST.stockbookid = StockBook.StockBookId AND StockBook.R = 0 LEFT OUTER JOIN TranLoc  " + Common.Settings.dbNoLockString + " ON ITREFMAST.LOCID = TranLoc.TranLocId LEFT OUTER JOIN VoucherBillTypeGrp " + Common.Settings.dbNoLockString + "  ON ITREFMAST.VcTypeId = VoucherBillTypeGrp.VoucherBillTypeId LEFT OUTER JOIN ItAll " + Common.Settings.dbNoLockString + "  ON ITREFMAST.ItmastId = ItAll.ItmastId WHERE BaseWiseSum.Balqty <> 0 or (ItAll.StockCount = 'T' AND BaseWiseSum.BalTqty<>0) ORDER BY ITREFMAST.DT DESC ,ITREFMAST.trackNo ";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return myDataset;
        }

        /// <summary>
        /// Open reference lots across items as of asondate, summed per ItRefBaseId and rack name.
        /// condistring is ANDed inside the inner query, where both ItRefSum and ItAll are joined,
        /// so it may refer to either table. Results are ordered by reference date ascending.
        /// BalTqty is scaled by 0.001.
        /// </summary>
        public DataSet getRefQty(string asondate, string condistring, string orderstring)
        {
            DataBase db = new DataBase(_loginModel);
            string temp = "(SELECT itrefsum.rackName,ItRefSum.ItRefBaseId,SUM(ItRefSum.Balqty) AS Balqty, SUM(ItRefSum.BalMqty) AS BalMqty, SUM(ItRefSum.BalTqty)*0.001 AS BalTqty FROM ItRefSum  " + Common.Settings.dbNoLockString + " INNER JOIN ItAll " + Common.Settings.dbNoLockString + "  ON ItRefSum.Itmastid = ItAll.ItMastID WHERE ItRefSum.DT <='" + SqlValue(asondate) + "' AND " + condistring + "GROUP BY ItRefSum.ItRefBaseId,itrefsum.rackName HAVING ( SUM(ItRefSum.Balqty) <> 0 OR  SUM(ItRefSum.BalMqty)<> 0 OR SUM(ItRefSum.BalTqty) <> 0 )) AS BaseWiseSum ";
            string query = "SELECT basewisesum.rackname,BaseWiseSum.ItRefBaseId,BaseWiseSum.Balqty,BaseWiseSum.BalMqty ,BaseWiseSum.BalTqty,ItRefMastAll.Agedt,ItRefMastAll.ItmastID,ItAll.* FROM ItRefMastAll  " + Common.Settings.dbNoLockString + "  INNER JOIN " + temp + " ON ItRefMastAll.ITREFMASTID = BaseWiseSum.ITREFBASEID INNER JOIN ItAll " + Common.Settings.dbNoLockString + "  ON ItRefMastAll.ItmastID = ItAll.ItmastId ORDER BY ItRefMastAll.dt";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return myDataset;
        }
        /// <summary>
        /// Reference balances per location and item as of asondate, with a long fixed list of ItAll
        /// descriptive columns that appears in both SELECT and GROUP BY. condistring is inserted
        /// directly before GROUP BY, so it must be a full predicate. Rows are sorted by item name.
        /// </summary>
        public DataSet getRefQtyGroupbyIt(string asondate, string condistring)
        {
            DataBase db = new DataBase(_loginModel);
            // The HAVING clause tests the unscaled BalTqty sum, which is zero exactly when the
            // scaled value is zero. Non-T items need a non-zero Balqty, and T items need a
            // non-zero T balance.
            string query = "SELECT ItRefSum.LocId,ItRefSum.Itmastid,SUM(ItRefSum.Balqty) AS Balqty,SUM(ItRefSum.BalMqty) AS BalMqty, SUM(ItRefSum.BalTqty )*0.001 AS BalTqty,ItAll.ItName,ItAll.CitCode,ItAll.StockCount,ItAll.pipetonpermtr,ItAll.pipeton, ItAll.pipeProductid, ItAll.PipeDimId, ItAll.PipeGaugeId, ItAll.pipeSizeId, ItAll.MakeMastId, ItAll.pipeproductParentId, ItAll.pipedimParentId,ItAll.pipesizeParentId, ItAll.pipegaugeParentId, ItAll.makeParentId, ItAll.ProductName, ItAll.DimName, ItAll.SizeName, ItAll.GaugeName, ItAll.MakeName, ItAll.pipemtr, ItAll.ItAliasName, ItAll.ConvQty, ItAll.UnitId, ItAll.BasicUnitId, ItAll.basicUnitName, ItAll.UnitName, ItAll.Mcolumn, ItAll.Tcolumn, ItAll.ItGrpName,ItAll.StockCount FROM ItRefSum  " + Common.Settings.dbNoLockString + " INNER JOIN ItAll " + Common.Settings.dbNoLockString + "  ON ItRefSum.Itmastid = ItAll.ItmastId WHERE DT <='" + SqlValue(asondate) + "' AND " + condistring + "GROUP BY ItRefSum.LocId,ItRefSum.Itmastid,ItAll.ItName,ItAll.CitCode,ItAll.StockCount,ItAll.pipetonpermtr,ItAll.pipeton, ItAll.pipeProductid, ItAll.PipeDimId, ItAll.PipeGaugeId, ItAll.pipeSizeId, ItAll.MakeMastId, ItAll.pipeproductParentId, ItAll.pipedimParentId,ItAll.pipesizeParentId, ItAll.pipegaugeParentId, ItAll.makeParentId, ItAll.ProductName, ItAll.DimName, ItAll.SizeName, ItAll.GaugeName, ItAll.MakeName, ItAll.pipemtr, ItAll.ItAliasName, ItAll.ConvQty, ItAll.UnitId, ItAll.BasicUnitId, ItAll.basicUnitName, ItAll.UnitName,ItAll.Mcolumn, ItAll.Tcolumn, ItAll.ItGrpName,ItAll.StockCount HAVING ( (ItAll.StockCount <> 'T' AND  SUM(ItRefSum.Balqty) <> 0) OR (ItAll.StockCount = 'T' AND SUM(ItRefSum.BalTqty) <> 0) )ORDER BY ItAll.ItName";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return myDataset;
        }
        /// <summary>
        /// Same shape and HAVING rule as getRefQtyGroupbyIt, but it reads ItRefCurSum and takes no
        /// date. Any date or location limit must therefore come through condistring, which is
        /// inserted directly before GROUP BY.
        /// </summary>
        public DataSet getCurRefQtyGroupbyIt(string condistring)
        {
            DataBase db = new DataBase(_loginModel);
            string query = "SELECT ItRefCurSum.LocId,ItRefCurSum.ItMastId,SUM(ItRefCurSum.balqty) AS balqty,SUM(ItRefCurSum.BalMqty) AS BalMqty, SUM(ItRefCurSum.BalTqty )* 0.001 AS BalTqty, ItAll.ItName,ItAll.CitCode,ItAll.StockCount,ItAll.pipetonpermtr,ItAll.pipeton, ItAll.pipeProductid, ItAll.PipeDimId, ItAll.PipeGaugeId, ItAll.pipeSizeId, ItAll.MakeMastId, ItAll.pipeproductParentId, ItAll.pipedimParentId,ItAll.pipesizeParentId, ItAll.pipegaugeParentId, ItAll.makeParentId, ItAll.ProductName, ItAll.DimName, ItAll.SizeName, ItAll.GaugeName, ItAll.MakeName, ItAll.pipemtr, ItAll.ItAliasName, ItAll.ConvQty, ItAll.UnitId, ItAll.BasicUnitId, ItAll.basicUnitName, ItAll.UnitName, ItAll.Mcolumn, ItAll.Tcolumn, ItAll.ItGrpName,ItAll.StockCount FROM ItRefCurSum  " + Common.Settings.dbNoLockString + " INNER JOIN ItAll " + Common.Settings.dbNoLockString + "  ON ItRefCurSum.ItMastId = ItAll.ItMastID WHERE " + condistring + "GROUP BY ItRefCurSum.LocId,ItRefCurSum.ItMastId,ItAll.ItName,ItAll.CitCode,ItAll.StockCount,ItAll.pipetonpermtr,ItAll.pipeton, ItAll.pipeProductid, ItAll.PipeDimId, ItAll.PipeGaugeId, ItAll.pipeSizeId, ItAll.MakeMastId, ItAll.pipeproductParentId, ItAll.pipedimParentId,ItAll.pipesizeParentId, ItAll.pipegaugeParentId, ItAll.makeParentId, ItAll.ProductName, ItAll.DimName, ItAll.SizeName, ItAll.GaugeName, ItAll.MakeName, ItAll.pipemtr, ItAll.ItAliasName, ItAll.ConvQty, ItAll.UnitId, ItAll.BasicUnitId, ItAll.basicUnitName, ItAll.UnitName, ItAll.Mcolumn, ItAll.Tcolumn, ItAll.ItGrpName,ItAll.StockCount HAVING ( (ItAll.StockCount <> 'T' AND SUM(ItRefCurSum.Balqty) <> 0) OR (ItAll.StockCount = 'T' AND SUM(ItRefCurSum.BalTqty) <> 0) ) ORDER BY ItAll.ItName ";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return myDataset;
        }

        /// <summary>
        /// Open job-work lots from ItRefJobSum dated up to asondate, summed per ItRefBaseId and
        /// kept when any sum is not zero. They are then joined to the reference header, the item
        /// and the party name. BalTqty is scaled by 0.001, and rows are ordered by reference date.
        /// condistring must be a predicate on ItRefJobSum columns.
        /// </summary>
        public DataSet getRefJobQty(string asondate, string condistring, string orderstring)
        {
            DataBase db = new DataBase(_loginModel);
            string temp = "(SELECT ItRefBaseId,SUM(Balqty) AS Balqty, SUM(BalMqty) AS BalMqty, SUM(BalTqty)*0.001 AS BalTqty FROM ItRefJobSum WHERE DT <='" + SqlValue(asondate) + "' AND " + condistring + "GROUP BY ItRefBaseId HAVING ( SUM(Balqty) <> 0 OR  SUM(BalMqty)<> 0 OR SUM(BalTqty) <> 0 )) AS BaseWiseSum ";
            string query = "SELECT BaseWiseSum.ItRefBaseId,BaseWiseSum.Balqty,BaseWiseSum.BalMqty ,BaseWiseSum.BalTqty,ItRefMastAll.dt,ItRefMastAll.ItmastID,ItAll.Itname,ItAll.CitCode,ItAll.Stockcount,AcSub.Name,ItRefMastAll.AcsubId,ItRefMastAll.AcmastId FROM ItRefMastAll  " + Common.Settings.dbNoLockString + "  INNER JOIN " + temp + " ON ItRefMastAll.ITREFMASTID = BaseWiseSum.ITREFBASEID INNER JOIN ItAll ON ItRefMastAll.ItmastID = ItAll.ItmastId LEFT OUTER JOIN AcSub  " + Common.Settings.dbNoLockString + " ON ItRefMastAll.AcsubId = AcSub.AcmastId ORDER BY ItRefMastAll.dt";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return myDataset;
        }
        /// <summary>
        /// Job-work counterpart of getRefQtyByItmastID. It applies the same #ALL and empty-date
        /// rules, but reads ItRefJobSum and scales BalTqty by 0.001. It has no outer WHERE filter
        /// and no ItAll join, so every lot passing the HAVING clause is returned.
        /// </summary>
        public DataSet getRefJobQtyByItmastID(string itmastID, string asondate, string locID)
        {
            DataBase db = new DataBase(_loginModel);
            string condition = "ItRefJobSum.ItmastId ='" + SqlValue(itmastID) + "'";
            if (locID != null && locID != "#ALL") condition = condition + " AND ItRefJobSum.LocID ='" + SqlValue(locID) + "'";
            if (asondate != null && asondate != string.Empty) condition = condition + " AND ItRefJobSum.DT <='" + SqlValue(asondate) + "'";
            string temp = "(SELECT ItRefBaseId,SUM(Balqty) AS Balqty, SUM(BalMqty) AS BalMqty, SUM(BalTqty)*0.001 AS BalTqty,RackId,RackName FROM ItRefJobSum  " + Common.Settings.dbNoLockString + "WHERE " + condition + "GROUP BY ItRefBaseId,RackId,RackName HAVING ( SUM(Balqty) <> 0 OR  SUM(BalMqty)<> 0 OR SUM(BalTqty) <> 0 )) AS BaseWiseSum ";
            string query = "SELECT BaseWiseSum.ItRefBaseId,ITREFMAST.trackno,BaseWiseSum.RackName,BaseWiseSum.Balqty,BaseWiseSum.BalMqty ,BaseWiseSum.BalTqty,ITREFMAST.PartyBillNo,AcSub.Name,ITREFMAST.dt,BaseWiseSum.RackId, ITREFMAST.stockbookid,ItRefMast.acmastid,ItRefMast.Acsubid,StockBook.Name as stockbookName,TranLoc.TranLocName,VoucherBillTypeGrp.Pfix AS VcPfix FROM ITREFMAST  " + Common.Settings.dbNoLockString + " INNER JOIN " + temp + "ON ITREFMAST.ITREFMASTID = BaseWiseSum.ITREFBASEID AND ITREFMAST.R = 0 LEFT OUTER JOIN AcSub  " + Common.Settings.dbNoLockString + " ON ITREFMAST.ACSUBID = AcSub.ACMASTID LEFT OUTER JOIN StockBook  " + Common.Settings.dbNoLockString + " ON ITREFMAST.stockbookid = StockBook.StockBookId AND StockBook.R = 0 LEFT OUTER JOIN TranLoc  " + Common.Settings.dbNoLockString + " ON ITREFMAST.LOCID = TranLoc.TranLocId LEFT OUTER JOIN VoucherBillTypeGrp  " + Common.Settings.dbNoLockString + " ON ITREFMAST.VcTypeId = VoucherBillTypeGrp.VoucherBillTypeId ORDER BY ITREFMAST.DT DESC ,ITREFMAST.trackNo";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return myDataset;
        }
        /// <summary>
        /// Runs cmdstring exactly as given, as command text on a fresh connection, and returns
        /// whatever result sets it produces.
        /// </summary>
        public DataSet cmdRun(string cmdstring)
        {
            DataBase db = new DataBase(_loginModel);
            DataSet myDataSet;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataSet = db.ExecuteDataset(myCon, CommandType.Text, cmdstring);
            }
            return myDataSet;
        }
        /// <summary>
        /// Runs cmdString and loads its result into the caller's DataSet under the table name
        /// tblName, so the caller's ds gains or refills that table rather than receiving a new
        /// DataSet.
        /// </summary>
        public void cmdFill(DataSet ds, string cmdString, string tblName)
        {
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection myCon = db.GetConnection())
            {
                db.FillDataset(myCon, CommandType.Text, cmdString, ds, new String[] { tblName });
            }
        }
        /// <summary>
        /// Totals the purchase, sales, M and T quantities in ItRefSum for one item between fromDt
        /// and toDt inclusive. The query has no GROUP BY, so it always returns exactly one row;
        /// when nothing matches, that row holds NULLs, not zeros.
        /// </summary>
        public DataSet getMonthwiseRefStock(string itmastID, string locID, string fromDt, string toDt)
        {
            DataBase db = new DataBase(_loginModel);
            string query = "SELECT SUM(PurchQty) AS PurchQty,  SUM(SalesQty) AS SalesQty, SUM(MPurchQty) AS MPurchQty,SUM(MSalesQty) AS MSalesQty, SUM(TpurchQty) AS TpurchQty, SUM(TsalesQty) AS TsalesQty FROM  ItRefSum  " + Common.Settings.dbNoLockString + "  WHERE ItmastId = '" + SqlValue(itmastID) + "' AND DT >='" + SqlValue(fromDt) + "' AND DT <='" + SqlValue(toDt) + "'";
            // A null locID or #ALL covers all locations.
            if (locID != null && locID != "#ALL")
            {
                query = query + " AND LocID ='" + SqlValue(locID) + "'";
            }
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return myDataset;
        }
        /// <summary>
        /// Physical balance of one item from ItRefSum, optionally per location (null or #ALL means
        /// all) and up to toDate (null or empty means no limit). BalTqty is scaled by 0.001.
        /// </summary>
        public DataSet getPhysicalStock(string itmastID, string locID, string toDate)
        {
            DataBase db = new DataBase(_loginModel);
            string query = "SELECT SUM(BalQty) AS BalQty, SUM(BalMqty) AS BalMqty , SUM(BalTqty)*0.001 AS BalTqty FROM ItRefSum  " + Common.Settings.dbNoLockString + " WHERE ItmastId ='" + SqlValue(itmastID) + "'";
            if (locID != null && locID != "#ALL") query = query + " AND LocId ='" + SqlValue(locID) + "' ";
            if (toDate != null && toDate != string.Empty) query = query + " AND ItRefSum.Dt <= '" + SqlValue(toDate) + "'";
            // Grouping by ItmastId means that an item with no matching rows returns an empty table
            // rather than a single NULL row, so callers must check the row count.
            query = query + " GROUP BY ItmastId";
            DataSet myDataSet;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataSet = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return myDataSet;
        }
        /// <summary>
        /// Reference ledger lines for one item between fromDt and toDt inclusive. It keeps ItRefDet
        /// rows with Flag, T and R at 0 and WorkId equal to #T. Voucher type, account, party
        /// address and bill number are joined in, with the bill number taken from BillMast when
        /// present and otherwise from GoodsMast.
        /// </summary>
        public DataSet getItRefLedger(string itmastID, string locID, string fromDt, string toDt, string strItRefBaseID)
        {
            DataBase db = new DataBase(_loginModel);
            string query = "SELECT ItRefMast.ItRefmastId,ItRefmast.TrackNo,ItRefMast.PartyBillNo,ItRefmast.TNO, ItRefDet.Dt,ItRefDet.BillmastId,ItRefDet.GoodsmastId,ItRefDet.MandiMastId,ItRefDet.LocId,ItRefDet.SecId,  ItRefDet.PurchQty,ItRefDet.SalesQty,ItRefDet.MpurchQty,ItRefDet.MSalesQty,ItRefDet.TPurchQty,ItRefDet.TsalesQty, ItRefdet.Qty, ItRefDet.Amount,ItRefDet.Rate,ItRefDet.MQty, ItRefDet.Tqty,ItRefDet.SLNO,  VoucherBillType.Name AS VctypeName,VoucherBillType.Pfix AS VcPfix,  Account.Account,Account.Pfix,AcSub.Account AS AcNo,AcSub.Name,Acsub.Add1,AcSub.Add2,AcSub.Add3, AcSub.Post,AcSub.Pincode ,isnull(BillMast.BillNo,goodsmast.BillNo) as Billno FROM ItRefDet  " + Common.Settings.dbNoLockString + " left JOIN  ItREfMast " + Common.Settings.dbNoLockString + "  ON ItRefDet.ItREfmastId = ItREfMAst.ItREfmastId AND ItREfDet.T = 0 AND ItREfDet.R = 0   LEFT OUTER JOIN VoucherBillType " + Common.Settings.dbNoLockString + "  ON ItRefDet.VcTypeSubId = VoucherBillType.VoucherBillTypeId  LEFT OUTER JOIN Account " + Common.Settings.dbNoLockString + "  ON ItRefDet.AcmastId = Account.acmastId  LEFT OUTER JOIN AcSub  " + Common.Settings.dbNoLockString + " ON ItRefDet.AcsubId = AcSub.AcmastId  LEFT OUTER join  BillMast " + Common.Settings.dbNoLockString + "  on  ItrefDet.BillMastId = BillMast.BillMastId  LEFT OUTER join  GoodsMast " + Common.Settings.dbNoLockString + "  on  ItrefDet.GoodsMastId = GoodsMast.GoodsMastId  WHERE Itrefdet.Flag = 0 AND ItREfDet.T = 0 AND ItREfDet.R = 0 AND  ItRefDet.WorkId = '#T' AND ItRefDet.ItmastId ='" + SqlValue(itmastID) + "' AND ItRefDet.Dt >='" + SqlValue(fromDt) + "' AND ItRefDet.Dt <='" + SqlValue(toDt) + "'";
            if (locID != null && locID != "#ALL")
            {
                query = query + " AND ItRefDet.locID='" + SqlValue(locID) + "'";
            }
            // An empty or null strItRefBaseID returns every lot; otherwise only lines of that one
            // lot are returned.
            if (strItRefBaseID != null && strItRefBaseID != string.Empty)
            {
                query = query + " AND ItRefDet.ItRefBaseId = '" + SqlValue(strItRefBaseID) + "'";
            }
            // Ordering by date, then transaction number, then serial number gives a stable
            // running-ledger sequence within a day.
            query = query + " ORDER BY ItRefDet.Dt,ItRefmast.TNO,ItRefDet.Slno ";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return myDataset;
        }

        /// <summary>
        /// Adds or reuses a double column strFieldName on the first table of ds. For each row, it
        /// stores the total stockqty in goodstracksum for that row's locid and itmastid, using one
        /// shared connection that is disposed in finally. The query groups by location and item, so
        /// no match returns no row, ExecuteScalar yields null, and the cell becomes 0.0.
        /// </summary>
        public DataSet FillUnRealizedStock(DataSet ds, string strFieldName)
        {
            DataBase db = new DataBase(_loginModel);
            if (!ds.Tables[0].Columns.Contains(strFieldName))
            {
                ds.Tables[0].Columns.Add(strFieldName, typeof(double));
            }
            object val;
            string str;
            IDbConnection connection = db.GetConnection();
            try
            {
                foreach (DataRow r in ds.Tables[0].Rows)
                {
                    str = "LocId = '" + SqlValue(r["locid"].ToString()) + "' And Itmastid = '" + SqlValue(r["itmastId"].ToString()) + "'";
                    string qry = "SELECT sum(stockqty) from goodstracksum  " + Common.Settings.dbNoLockString + " where " + str + "group by locid, ITMASTID ";
                    val = db.ExecuteScalar(connection, CommandType.Text, qry);
                    r[strFieldName] = (val == null) ? 0.0 : val;
                }
            }
            finally
            {
                if (connection != null)
                    connection.Dispose();
            }

            return ds;
        }
        /// <summary>
        /// Per item and location, it sums goodstracksum stock up to dtAsOn into UnReStock and
        /// returns BalQty, BalMQty and BalTQty as constant zeros, so the result can share column
        /// names with the balance queries. There is no HAVING clause, and the order is fixed to
        /// item name then code, regardless of strOrderBy.
        /// </summary>
        public DataSet getUnRealizedStockLocWise(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn)
        {
            DataBase db = new DataBase(_loginModel);
            string qry = "SELECT  ItAll.StockCount,itall.pipemtr,itall.pipeton,itall.PipeProductId,ITALL.PRODUCTNAME,itall.makeName,itall.dimname,itall.sizename,itall.gaugename," + strFieldlist + " ,tranloc.tranlocname as Location ,SUMQTY.*  FROM (SELECT goodstracksum.LOCID,  goodstracksum.ITMASTID, 0  as BalQty ,0 as BalMQty , 0 BalTQty ,sum(stockqty) as UnReStock   FROM ITALL  " + Common.Settings.dbNoLockString + " LEFT JOIN goodstracksum  " + Common.Settings.dbNoLockString + " ON ITALL.ITMASTID = goodstracksum.ITMASTID   where " + strCondi + " AND ItAll.R=0 and ItAll.T=0 and ItAll.type=2 AND goodstracksum.t=0 and  goodstracksum.dt<= '" + SqlValue(dtAsOn) + "' GROUP BY   goodstracksum.itmastid,goodstracksum.LOCID  )  AS SUMQTY  LEFT JOIN ITALL " + Common.Settings.dbNoLockString + "  ON ITALL.ITMASTID = SUMQTY.ITMASTID left join  Tranloc  " + Common.Settings.dbNoLockString + " on SUMQTY.locid = tranLoc.tranlocid ORDER BY  ItAll.itname,ItAll.Citcode";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            return myDataset;
        }
        /// <summary>
        /// Accounting balance of one item from BillSum, with the same optional location (#ALL) and
        /// date rules as getPhysicalStock. Unlike that method, BalTqty is returned unscaled.
        /// Grouping by ItmastId gives zero rows or one row.
        /// </summary>
        public DataSet getAccountingStock(string itmastID, string locID, string toDate)
        {
            DataBase db = new DataBase(_loginModel);
            string query = "SELECT SUM(BalQty) AS BalQty, SUM(BalMqty) AS BalMqty , SUM(BalTqty) AS BalTqty FROM BillSum  " + Common.Settings.dbNoLockString + " WHERE ItmastId ='" + SqlValue(itmastID) + "'";
            if (locID != null && locID != "#ALL")
            {
                query = query + " AND LocId ='" + SqlValue(locID) + "' ";
            }
            if (toDate != null && toDate != string.Empty)
            {
                query = query + " AND BillSum.Dt <= '" + SqlValue(toDate) + "'";
            }
            query = query + " GROUP BY ItmastId";
            DataSet myDataSet;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataSet = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return myDataSet;
        }
        /// <summary>
        /// Combines the accounting balance and the unrealised goods-tracking balance for the same
        /// item, location and date. It does not add them: each unrealised row is appended to the
        /// accounting table as an extra row. With both queries limited to one item, the result has
        /// zero to two rows. For example, accounting BalQty 40 and unrealised 5 come back as rows
        /// 40 and 5, which the caller sums.
        /// </summary>
        public DataSet getCurrentStock(string itmastID, string locID, string toDate)
        {
            DataSet ds = getAccountingStock(itmastID, locID, toDate);
            DataSet ds1 = getUnRealisedStock(itmastID, locID, toDate);
            if (ds1.Tables[0].Rows.Count != 0)
            {
                foreach (DataRow r1 in ds1.Tables[0].Rows)
                {
                    // The appended row sets only the three balance columns; with the accounting
                    // query these are the only columns in the table anyway. Both sources leave
                    // BalTqty unscaled, so the two rows use the same unit.
                    DataRow newRRow = ds.Tables[0].NewRow();
                    newRRow["Balqty"] = r1["BalQty"];
                    newRRow["BalMqty"] = r1["BalMqty"];
                    newRRow["BalTqty"] = r1["BalTqty"];
                    ds.Tables[0].Rows.Add(newRRow);
                }
            }
            return ds;
        }
        /// <summary>
        /// Unrealised stock of one item from goodsTrackSum, renamed to the BalQty, BalMqty and
        /// BalTqty column names so it lines up with getAccountingStock. It uses the same #ALL and
        /// optional-date rules and groups by item.
        /// </summary>
        public DataSet getUnRealisedStock(string itmastID, string locID, string toDate)
        {
            DataBase db = new DataBase(_loginModel);
            string query = "SELECT SUM(StockQty) AS BalQty, SUM(StockMqty) AS BalMqty,SUM(StockTqty) AS BalTqty FROM goodsTrackSum  " + Common.Settings.dbNoLockString + " WHERE ItmastId ='" + SqlValue(itmastID) + "'";
            if (locID != null && locID != "#ALL") query = query + " AND LocId ='" + SqlValue(locID) + "'";
            if (toDate != null && toDate != string.Empty) query = query + " AND DT <= '" + SqlValue(toDate) + "'";
            query = query + "GROUP BY ItmastId";
            DataSet myDataSet;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataSet = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return myDataSet;
        }
        /// <summary>
        /// BillSum counterpart of getMonthwiseRefStock. It returns one aggregate row over fromDt to
        /// toDt inclusive, with NULL sums when nothing matches.
        /// </summary>
        public DataSet getMonthwiseAcStock(string itmastID, string locID, string fromDt, string toDt)
        {
            DataBase db = new DataBase(_loginModel);
            string query = "SELECT SUM(PurchQty) AS PurchQty,  SUM(SalesQty) AS SalesQty, SUM(MPurchQty) AS MPurchQty,SUM(MSalesQty) AS MSalesQty, SUM(TpurchQty) AS TpurchQty, SUM(TsalesQty) AS TsalesQty FROM  BillSum " + Common.Settings.dbNoLockString + "  WHERE ItmastId = '" + SqlValue(itmastID) + "' AND DT >='" + SqlValue(fromDt) + "' AND DT <='" + SqlValue(toDt) + "'";
            if (locID != null && locID != "#ALL")
            {
                query = query + " AND LocId ='" + SqlValue(locID) + "'";
            }
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return myDataset;
        }
        /// <summary>
        /// One row per BillSum date between fromDt and toDt, ascending. locID is always applied as
        /// an exact match here; #ALL and null get no special handling, so #ALL matches only a
        /// location with that id.
        /// </summary>
        public DataSet getDayWiseAcStock(string itmastID, string locID, string fromDt, string toDt)
        {
            DataBase db = new DataBase(_loginModel);
            string query = "SELECT dt,SUM(PurchQty) AS PurchQty,  SUM(SalesQty) AS SalesQty, SUM(MPurchQty) AS MPurchQty,SUM(MSalesQty) AS MSalesQty, SUM(TpurchQty) AS TpurchQty, SUM(TsalesQty) AS TsalesQty FROM  BillSum  " + Common.Settings.dbNoLockString + "  WHERE ItmastId = '" + SqlValue(itmastID) + "' AND LocID ='" + SqlValue(locID) + "'AND DT >='" + SqlValue(fromDt) + "' AND DT <='" + SqlValue(toDt) + "'GROUP BY DT ORDER BY DT";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return myDataset;
        }
        /// <summary>
        /// Bill ledger lines for one item between fromDt and toDt inclusive. Only BillDet lines
        /// with T and R at 0 are joined in, and party address and voucher type are added through
        /// outer joins. Null or #ALL leaves location open, and rows are ordered by date,
        /// transaction number and line number.
        /// </summary>
        public DataSet getItLedger(string itmastID, string locID, string fromDt, String toDt)
        {
            DataBase db = new DataBase(_loginModel);
            string query = "SELECT Billmast.BillmastId, Billmast.TNO, Billmast.Dt, Billmast.BillNo, Billmast.LocId, Billmast.SecId,  Billmast.mid, BillDet.Qty, BillDet.Amount, BillDet.Rate, BillDet.MQty, BillDet.Tqty, BillDet.Remark, BillDet.SLNO,  BillDet.PurchQty,BillDet.SalesQty,BillDet.MpurchQty,BillDet.MSalesQty,BillDet.TpurchQty,BillDet.TSalesQty,  VoucherBillType.Name AS VctypeName,VoucherBillType.Pfix AS VcPfix, BillAdd.PartyBillNo, BillAdd.Name,BillAdd.Add1,BillAdd.Add2,BillAdd.Add3,BillAdd.Post,BillAdd.Pincode  FROM Billmast " + Common.Settings.dbNoLockString + "  INNER JOIN  BillDet " + Common.Settings.dbNoLockString + "  ON Billmast.BillmastId = BillDet.BillMastId AND BillDet.T = 0 AND BillDet.R = 0   LEFT OUTER JOIN BillAdd  " + Common.Settings.dbNoLockString + " ON Billmast.BillmastId = BillAdd.BillMastId   LEFT OUTER JOIN VoucherBillType " + Common.Settings.dbNoLockString + "  ON Billmast.VcTypeSubId = VoucherBillType.VoucherBillTypeId  WHERE BillDet.ItmastId ='" + SqlValue(itmastID) + "' AND BillDet.Dt >='" + SqlValue(fromDt) + "' AND BillDet.Dt <='" + SqlValue(toDt) + "'";
            if (locID != null && locID != "#ALL")
            {
                query = query + " AND BillDet.LocID ='" + SqlValue(locID) + "'";
            }
            query = query + " ORDER BY Billmast.Dt,Billmast.TNO,BillDet.Slno ";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return myDataset;
        }
        /// <summary>
        /// Opening, movement and closing data per item from BillDet. One subquery sums net
        /// quantities dated before strFromDate, and another sums purchases, sales, debit and credit
        /// from strFromDate to strToDate inclusive. locCondition, otherCondition and itemCondition
        /// go into both subqueries, joined by AND, so each must be valid there, where ItAll,
        /// BillDet and LocSec are in scope.
        /// </summary>
        public DataSet getAcStockRanddWithOpCl(string fieldList, string itemCondition, string locCondition, string otherCondition, string groupString, string havstring, string orderString, string strLocId, string strFromDate, string strToDate)
        {
            DataBase db = new DataBase(_loginModel);
            // Opening balances are net purchases minus sales for each of the three quantity kinds,
            // counted only at LocSec entries whose R is 0.
            string opTemp = "(SELECT ItAll.itmastId,SUM(BillDet.PurchQty-BillDet.SalesQty) AS OPQTY,SUM(BillDet.MPurchQty-BillDet.MSalesQty) AS OPMQTY,SUM(BillDet.TpurchQty-BillDet.TsalesQty) AS OPTQTY FROM ItAll  " + Common.Settings.dbNoLockString + "  INNER JOIN BillDet " + Common.Settings.dbNoLockString + "  ON ItAll.ItmastId = BillDet.ItMastId INNER JOIN LocSec " + Common.Settings.dbNoLockString + "  ON BillDet.LocId = LocSec.LocSecId AND LocSec.R = 0 WHERE Billdet.R = 0 AND BillDet.T = 0 AND BillDet.Dt <'" + SqlValue(strFromDate) + "' AND " + locCondition + " AND " + otherCondition + " AND " + itemCondition + " GROUP BY ItAll.ItmastId ) AS TOTOPBAL";
            string inOutTemp = "(SELECT ItAll.itmastId,SUM(BillDet.PurchQty) As PurchQty,SUM(BillDet.SalesQty) AS SalesQty,SUM(BillDet.MpurchQty) AS MpurchQty,SUM(BillDet.MSalesQty) AS MSalesQty,SUM(BillDet.TpurchQty) AS TpurchQty,SUM(BillDet.TSalesQTy) AS TSalesQty,SUM(BillDet.Dr) AS Dr,SUM(BillDet.Cr) AS Cr FROM ItAll " + Common.Settings.dbNoLockString + "  INNER JOIN BillDet  " + Common.Settings.dbNoLockString + "ON BillDet.ItmastId = ItAll.ItmastId INNER JOIN LocSec  " + Common.Settings.dbNoLockString + "  ON BillDet.LocId = LocSec.LocSecId AND LocSec.R = 0 WHERE BillDet.R = 0  AND BillDet.T = 0 AND BillDet.Dt >='" + SqlValue(strFromDate) + "' AND BillDet.Dt <= '" + SqlValue(strToDate) + "' AND " + locCondition + " AND " + otherCondition + " AND " + itemCondition + "GROUP BY ItAll.ItmastId ) AS TOTINOUT  ";
            // The FULL JOIN keeps items that appear on only one side, and ISNULL on the id takes
            // whichever side exists. For example, an item with an opening of 10 and no movements
            // in the period returns OPQTY 10 and zero PURCHQTY and SALESQTY. The WHERE tests the
            // raw nullable columns, so a row is kept when any quantity present is non-zero. Dr and
            // Cr alone never keep a row.
            string qry = "SELECT ITALL.*,ISNULL(OPINOUT.OPQTY,0) AS OPQTY,ISNULL(OPINOUT.OPMQTY,0) AS OPMQTY,ISNULL(OPINOUT.OPTQTY,0) AS OPTQTY,ISNULL(OPINOUT.PURCHQTY,0) AS PURCHQTY,ISNULL(OPINOUT.SALESQTY,0) AS SALESQTY,ISNULL(OPINOUT.MPURCHQTY,0) AS MPURCHQTY,ISNULL(OPINOUT.MSALESQTY,0) AS MSALESQTY,ISNULL(OPINOUT.TPURCHQTY,0) AS TPURCHQTY,ISNULL(OPINOUT.TSALESQTY,0) AS TSALESQTY,ISNULL(OPINOUT.CR,0) AS CR,ISNULL(OPINOUT.DR,0) AS DR FROM ITALL  " + Common.Settings.dbNoLockString + " INNER JOIN  (SELECT ISNULL(TOTOPBAL.ITMASTID,TOTINOUT.ITMASTID) AS ITMASTID,TOTOPBAL.OPQTY,TOTOPBAL.OPMQTY,TOTOPBAL.OPTQTY,TOTINOUT.PurchQty,TOTINOUT.SalesQty,TOTINOUT.MpurchQty,TOTINOUT.MSalesQty,TOTINOUT.TpurchQty,TOTINOUT.TSalesQty,TOTINOUT.Dr,TOTINOUT.Cr FROM " + opTemp + " FULL JOIN " + inOutTemp + " ON TOTOPBAL.ItmastId = TOTINOUT.ItmastId ) AS OPINOUT ON ItAll.Itmastid = OPINOUT.Itmastid WHERE (OPINOUT.OPQTY <> 0 OR OPINOUT.OPMQTY <> 0 OR OPINOUT.OPTQTY <> 0 OR OPINOUT.PURCHQTY <> 0 OR OPINOUT.SALESQTY <> 0 OR OPINOUT.MPURCHQTY <> 0 OR OPINOUT.MSALESQTY <> 0 OR OPINOUT.TPURCHQTY <> 0 OR  OPINOUT.TSALESQTY <> 0 ) ORDER BY ItAll.ItName ";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            return myDataset;
        }
        /// <summary>
        /// Period purchase, sales, debit and credit totals from BillDet, grouped by ItMastID plus
        /// fieldList. fieldList appears in both SELECT and GROUP BY, so it must be a plain column
        /// list. VcTypeId, Name and Pfix come back as constant blanks. The inner join to
        /// VoucherBillTypeGrp drops lines whose voucher type has no match there.
        /// </summary>
        public DataSet getItInAndOut(string fieldList, string itemCondition, string locCondition, string otherCondition, string groupString, string orderString, string strFromDate, string strToDate)
        {

            DataBase db = new DataBase(_loginModel);
            // String.Replace is case-sensitive, so only the exact lowercase text billmast in
            // otherCondition is rewritten to billdet; BillMast or BILLMAST stays as written.
            otherCondition = otherCondition.Replace("billmast", "billdet");
            string qry = "SELECT " + fieldList + ",ItAll.ItMastID, '' AS VcTypeId,' ' As Name,' ' As Pfix , SUM(BillDet.PurchQty) As PurchQty,SUM(BillDet.SalesQty) AS SalesQty, SUM(BillDet.MpurchQty) AS MpurchQty,SUM(BillDet.MSalesQty) AS MSalesQty, SUM(BillDet.TpurchQty) AS TpurchQty,SUM(BillDet.TSalesQTy) AS TSalesQty, SUM(BillDet.Dr) AS Dr,SUM(BillDet.Cr) AS Cr  FROM ItAll " + Common.Settings.dbNoLockString + "  INNER JOIN BillDet  " + Common.Settings.dbNoLockString + " ON BillDet.ItmastId = ItAll.ItmastId INNER JOIN LocSec  " + Common.Settings.dbNoLockString + "  ON BillDet.LocId = LocSec.LocSecId AND LocSec.R = 0  INNER JOIN VoucherBillTypeGrp " + Common.Settings.dbNoLockString + "  ON BillDet.VcTypeId = VoucherBillTypeGrp.VoucherbilltypeId  WHERE BillDet.R = 0  AND BillDet.T = 0 AND BillDet.Dt >='" + SqlValue(strFromDate) + "' AND  BillDet.Dt <= '" + SqlValue(strToDate) + "' AND " + locCondition + " AND " + otherCondition + " AND " + itemCondition + " GROUP BY ItAll.ItmastId," + fieldList;
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            return myDataset;

        }
        /// <summary>
        /// Physical-stock twin of getAcStockRanddWithOpCl, built from ItRefDet rows with WorkId #T
        /// instead of BillDet. It uses the same opening and period split, FULL JOIN merge, ISNULL
        /// defaults and any-non-zero filter.
        /// </summary>
        public DataSet getPhyStockRanddWithOpCl(string fieldList, string itemCondition, string locCondition, string otherCondition, string groupString, string havstring, string orderString, string strLocId, string strFromDate, string strToDate)
        {
            DataBase db = new DataBase(_loginModel);
            string opTemp = "(SELECT ItAll.itmastId,SUM(ItRefDet.PurchQty-ItRefDet.SalesQty) AS OPQTY,SUM(ItRefDet.MPurchQty-ItRefDet.MSalesQty) AS OPMQTY,SUM(ItRefDet.TpurchQty-ItRefDet.TsalesQty) AS OPTQTY FROM ItAll  " + Common.Settings.dbNoLockString + " INNER JOIN ItRefDet  " + Common.Settings.dbNoLockString + " ON ItAll.ItmastId = ItRefDet.ItMastId INNER JOIN LocSec " + Common.Settings.dbNoLockString + "  ON ItRefDet.LocId = LocSec.LocSecId AND LocSec.R = 0 WHERE ItRefDet.R = 0 AND ItRefDet.T = 0 AND ItRefDet.workid = '#T' AND ItRefDet.Dt <'" + SqlValue(strFromDate) + "' AND " + locCondition + " AND " + otherCondition + " AND " + itemCondition + " GROUP BY ItAll.ItmastId ) AS TOTOPBAL";
            string inOutTemp = "(SELECT ItAll.itmastId,SUM(ItRefDet.PurchQty) As PurchQty,SUM(ItRefDet.SalesQty) AS SalesQty,SUM(ItRefDet.MpurchQty) AS MpurchQty,SUM(ItRefDet.MSalesQty) AS MSalesQty,SUM(ItRefDet.TpurchQty) AS TpurchQty,SUM(ItRefDet.TSalesQTy) AS TSalesQty,SUM(ItRefDet.Dr) AS Dr,SUM(ItRefDet.Cr) AS Cr FROM ItAll  " + Common.Settings.dbNoLockString + "  INNER JOIN ItRefDet  " + Common.Settings.dbNoLockString + "ON ItRefDet.ItmastId = ItAll.ItmastId INNER JOIN LocSec  " + Common.Settings.dbNoLockString + " ON ItRefDet.LocId = LocSec.LocSecId AND LocSec.R = 0 WHERE ItRefDet.R = 0  AND ItRefDet.T = 0 AND ItRefDet.WORKID = '#T' AND ItRefDet.Dt >='" + SqlValue(strFromDate) + "' AND ItREfDet.Dt <= '" + SqlValue(strToDate) + "' AND " + locCondition + " AND " + otherCondition + " AND " + itemCondition + " GROUP BY ItAll.ItmastId ) AS TOTINOUT  ";
            string qry = "SELECT ITALL.*,ISNULL(OPINOUT.OPQTY,0) AS OPQTY,ISNULL(OPINOUT.OPMQTY,0) AS OPMQTY,ISNULL(OPINOUT.OPTQTY,0) AS OPTQTY,ISNULL(OPINOUT.PURCHQTY,0) AS PURCHQTY,ISNULL(OPINOUT.SALESQTY,0) AS SALESQTY,ISNULL(OPINOUT.MPURCHQTY,0) AS MPURCHQTY,ISNULL(OPINOUT.MSALESQTY,0) AS MSALESQTY,ISNULL(OPINOUT.TPURCHQTY,0) AS TPURCHQTY,ISNULL(OPINOUT.TSALESQTY,0) AS TSALESQTY,ISNULL(OPINOUT.CR,0) AS CR,ISNULL(OPINOUT.DR,0) AS DR FROM ITALL  " + Common.Settings.dbNoLockString + "  INNER JOIN  (SELECT ISNULL(TOTOPBAL.ITMASTID,TOTINOUT.ITMASTID) AS ITMASTID,TOTOPBAL.OPQTY,TOTOPBAL.OPMQTY,TOTOPBAL.OPTQTY,TOTINOUT.PurchQty,TOTINOUT.SalesQty,TOTINOUT.MpurchQty,TOTINOUT.MSalesQty,TOTINOUT.TpurchQty,TOTINOUT.TSalesQty,TOTINOUT.Dr,TOTINOUT.Cr FROM " + opTemp + " FULL JOIN " + inOutTemp + " ON TOTOPBAL.ItmastId = TOTINOUT.ItmastId ) AS OPINOUT ON ItAll.Itmastid = OPINOUT.Itmastid WHERE (OPINOUT.OPQTY<>0 OR OPINOUT.OPMQTY<>0 OR OPINOUT.OPTQTY<>0 OR OPINOUT.PURCHQTY<>0 OR OPINOUT.MPURCHQTY<>0 OR OPINOUT.TPURCHQTY <> 0 OR OPINOUT.SALESQTY<>0 OR OPINOUT.MSALESQTY <>0 OR OPINOUT.TSALESQTY<>0) ORDER BY ITALL.ITNAME ";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            return myDataset;
        }
        /// <summary>
        /// Physical balances per item and location from ItRefSum up to dtAsOn, with item columns,
        /// the caller's fields and the location name joined. The same P-row recompute of BalMQty
        /// and BalTQty follows the fetch.
        /// </summary>
        public DataSet GetPhisicalStockLocWise(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn)
        {
            DataBase db = new DataBase(_loginModel);
            // This HAVING clause keeps any row with a non-zero balqty, whatever the StockCount. It
            // additionally keeps T items whose only non-zero sum is the T balance.
            string qry = "SELECT itall.* ," + strFieldlist + " ,tranloc.tranlocname as Location ,SUMQTY.*  FROM (SELECT ItRefSum.LOCID,  ItRefSum.ITMASTID, SUM(BalQty) as BalQty , SUM(BalMqty)  as BalMQty , SUM(BalTqty)*0.001 as BalTQty  FROM ITALL  " + Common.Settings.dbNoLockString + " LEFT JOIN ItRefSum " + Common.Settings.dbNoLockString + "   ON ITALL.ITMASTID = ItRefSum.ITMASTID   where " + strCondi + " AND ItAll.R=0 and ItAll.T=0 and ItAll.type=2 AND ItRefSum.t=0 and  ItRefSum.dt<= '" + SqlValue(dtAsOn) + "' GROUP BY   ItRefSum.itmastid,ItRefSum.LOCID,ItAll.StockCount  HAVING sum( balqty) <> 0 OR (ItAll.StockCount = 'T' AND  sum(baltqty)*0.001 <> 0)) AS SUMQTY  LEFT JOIN ITALL  " + Common.Settings.dbNoLockString + " ON ITALL.ITMASTID = SUMQTY.ITMASTID left join  Tranloc  " + Common.Settings.dbNoLockString + " on SUMQTY.locid = tranLoc.tranlocid ORDER BY " + strOrderBy;
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            foreach (DataRow r in myDataset.Tables[0].Rows)
            {
                if (r["StockCount"].ToString() == "P")
                {
                    r["BalMQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipemtr"].ToString());
                    r["BalTQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipeTon"].ToString());
                }
            }
            return myDataset;
        }
        /// <summary>
        /// Returns, for each location, section and account, the single latest stocktrdet row dated
        /// up to dtAson, with its dr value as amount. The correlated subquery orders matching rows
        /// by date then tno, both descending, and takes the top one. For example, entries on an
        /// earlier day with tno 5 and a later day with tno 2 return the later entry.
        /// </summary>
        public DataSet manualStockValue(string strCondi, string dtAson)
        {
            DataBase db = new DataBase(_loginModel);
            DataSet ds;
            // strCondi is pasted into both the outer query and the subquery. Inside the subquery,
            // unqualified column names resolve to the inner stocktrdet, so the same condition
            // filters both levels independently.
            string query = "select cStTrDet.stocktrdetid,cStTrDet.r,cStTrDet.t,cStTrDet.locid,cStTrDet.secid, cStTrDet.acmastid,cStTrDet.dr as amount" +
             "  from stocktrdet as cStTrDet " + Common.Settings.dbNoLockString + " where cStTrDet.t=0 and cStTrDet.r=0 and cStTrDet.Dt <='" + SqlValue(dtAson) + "' " +
             "AND " + strCondi + " and cStTrDet.stocktrdetid in " +
             " ( select top 1 stocktrdetid from stocktrdet " + Common.Settings.dbNoLockString + " where stocktrdet.r=0 and stocktrdet.t=0 and stocktrdet.locid=cStTrDet.locid and " +
             " stocktrdet.secid=cStTrDet.secid and stocktrdet.acmastid=cStTrDet.acmastid  AND stocktrdet.DT <='" + SqlValue(dtAson) + "' AND " + strCondi + "" +
             " order by stocktrdet.locid,stocktrdet.secid,stocktrdet.acmastid,stocktrdet.dt DESC,stocktrdet.tno DESC)";
            using (IDbConnection myCon = db.GetConnection())
            {
                ds = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return ds;
        }

        /// <summary>
        /// Item-level, not location-level, BillSum balances up to dtAsOn, each with its price-list
        /// rate as of dtAsOn; a NULL rate becomes 0. This HAVING clause keeps any non-zero BalQty
        /// regardless of StockCount, plus T items with a non-zero T balance. P rows get the usual
        /// pipe recompute.
        /// </summary>
        public DataSet GetAccountedQtyPriceRate(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn, string strPriceListId)
        {
            DataBase db = new DataBase(_loginModel);
            string pfix = Common.Settings.dbFuncPfix;
            string qry = "SELECT itall.*,isnull(" + pfix + "PriceListRate(itAll.itmastid ,'" + SqlValue(strPriceListId) + "','" + SqlValue(dtAsOn) + "'),0) as rate ," + strFieldlist + " ,SUMQTY.*  FROM (SELECT  BILLsum.ITMASTID, itall.stockcount ,sum( PurchQty- SalesQty) as BalQty , sum(MPurchQty-MSalesQty) as BalMQty, sum(TPurchQty-TSalesQty)* 0.001 as BalTQty  FROM ITALL " + Common.Settings.dbNoLockString + "  LEFT JOIN BILLSUM  " + Common.Settings.dbNoLockString + " ON ITALL.ITMASTID = BILLSUM.ITMASTID   where " + strCondi + " AND ItAll.R=0 and ItAll.T=0 and ItAll.type=2 AND BillSum.t=0 and  billsum.dt<= '" + SqlValue(dtAsOn) + "' GROUP BY   billsum.itmastid,itall.stockcount  HAVING sum( PurchQty- SalesQty) <> 0 OR (ItAll.StockCount = 'T' AND  sum(TPurchQty-TSalesQty)* 0.001 <> 0)) AS SUMQTY  LEFT JOIN ITALL  " + Common.Settings.dbNoLockString + " ON ITALL.ITMASTID = SUMQTY.ITMASTID    ORDER BY " + strOrderBy;
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            foreach (DataRow r in myDataset.Tables[0].Rows)
            {
                if (r["StockCount"].ToString() == "P")
                {
                    r["BalMQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipemtr"].ToString());
                    r["BalTQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipeTon"].ToString());
                }
            }
            return myDataset;
        }
        /// <summary>
        /// Reads ItRefDet directly, grouping per item, reference header, rack and stock book, plus
        /// strFieldlist, which must appear in both SELECT and GROUP BY. It returns net and physical
        /// closing balances, the track number and a Rate from dbo.PriceListRate for the given price
        /// list and date. Only groups with a non-zero BalQty are kept.
        /// </summary>
        public DataSet GetAccountedQtyLocWiseWithPriceRate(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn, string strPriceListId)
        {
            DataBase db = new DataBase(_loginModel);
            string pfix = Common.Settings.dbFuncPfix;
            string qry = "SELECT ItRefDet.ITMASTID, ItParent.ItName as ItParentname,  sum (PurchQty) -Sum(SalesQty) as BalQty , sum (PhyPurchQty) -Sum(PhySalesQty) as PhyClBal, itMast.ItName, itMast.CItCode, itMast.itnamek ,itrefmast.TrackNo, dbo.PriceListRate(ItRefDet.ITMASTID ,'" + SqlValue(strPriceListId) + "','" + SqlValue(dtAsOn) + "') as Rate, " + strFieldlist + " FROM ItRefDet inner join itmast on ItRefDet.ItMastId = ItMast.ItmastId LEFT JOIN ITMAST as ItParent on itmast.itparentid = itParent.itmastid  LEFT JOIN RACK ON ItRefDet.RackId = Rack.Rackid LEFT JOIN ITRefMast ON itrefdet.ITrefMASTID = ITRefMast.ITrefMASTID  WHERE ItRefDet.r =0 and itrefdet.t = 0 and  " + strCondi + " and ItRefDet.Dt <='" + SqlValue(dtAsOn) + "' GROUP BY ItRefDet.ITMASTID,ItRefDet.ItrefMastId, ItRefDet.RackId, ItRefDet.StockBookId, ItParent.ItName,  itMast.ItName, itMast.CItCode, itMast.itnamek,itrefmast.TrackNo, " + strFieldlist + " having sum (PurchQty) -Sum(SalesQty)  <> 0 ";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            return myDataset;
        }

        /// <summary>
        /// Same grouping as GetAccountedQtyLocWiseWithPriceRate. Rate is taken straight from
        /// ItMast.PurchRate, which is why that column is also listed in GROUP BY.
        /// </summary>
        public DataSet GetAccountedQtyLocWiseWithMasterPurchRate(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn)
        {
            DataBase db = new DataBase(_loginModel);
            string pfix = Common.Settings.dbFuncPfix;
            string qry = "SELECT ItRefDet.ITMASTID, ItParent.ItName as ItParentname,  sum (PurchQty) -Sum(SalesQty) as BalQty , sum (PhyPurchQty) -Sum(PhySalesQty) as PhyClBal, itMast.ItName, itMast.CItCode, itMast.itnamek , ItMast.PurchRate as Rate,itrefmast.TrackNo, " + strFieldlist + " FROM ItRefDet inner join itmast on ItRefDet.ItMastId = ItMast.ItmastId LEFT JOIN ITMAST as ItParent on itmast.itparentid = itParent.itmastid  LEFT JOIN RACK ON ItRefDet.RackId = Rack.Rackid LEFT JOIN ITRefMast ON ItRefDet.itrefmastid = ITRefMast.itrefmastid  WHERE ItRefDet.r =0 and ItRefDet.t = 0 and " + strCondi + " and ItRefDet.Dt <='" + SqlValue(dtAsOn) + "' GROUP BY ItRefDet.ITMASTID, ItRefDet.itrefMastId,ItRefDet.RackId, ItRefDet.StockBookId, ItParent.ItName,  itMast.ItName, itMast.CItCode, itMast.itnamek, ItMast.PurchRate,itrefmast.TrackNo, " + strFieldlist + " having sum (PurchQty) -Sum(SalesQty)  <> 0 ";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            return myDataset;
        }
        /// <summary>
        /// Same ItRefDet grouping, with the item's price-list id and stock unit added. Rate is the
        /// constant 0.00 for every row, so any valuation has to be applied to the result
        /// afterwards.
        /// </summary>
        public DataSet GetAccountedQtyLocWiseWithMasterCostMethod(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn)
        {
            DataBase db = new DataBase(_loginModel);
            string pfix = Common.Settings.dbFuncPfix;
            string qry = "SELECT ItRefDet.ITMASTID, ItParent.ItName as ItParentname,itmast.Pricelistid,  sum (PurchQty) -Sum(SalesQty) as BalQty , sum (PhyPurchQty) -Sum(PhySalesQty) as PhyClBal, itMast.ItName, itMast.CItCode, itMast.itnamek , 0.00 as Rate,STOCKunit.UnitName as StockUnitName,ItMast.StockUnitID, " + strFieldlist + " FROM ItRefDet inner join itmast on ItRefDet.ItMastId = ItMast.ItmastId LEFT JOIN ITMAST as ItParent on itmast.itparentid = itParent.itmastid  LEFT JOIN RACK ON ItRefDet.RackId = Rack.Rackid LEFT JOIN UNIT AS STOCKUNIT ON ITMAST.STOCKUNITId = STOCKUNIT.UNITID  LEFT JOIN ITRefMast ON ItRefDet.itrefmastid = ITRefMast.ITMASTID  WHERE ItRefDet.r =0 and ItRefDet.t = 0 and  " + strCondi + " and ItRefDet.Dt <='" + SqlValue(dtAsOn) + "' GROUP BY ItRefDet.ITMASTID,ItRefDet.itrefmastid, ItRefDet.RackId, ItRefDet.StockBookId, ItParent.ItName,  itMast.ItName, itMast.CItCode, itMast.itnamek, ItMast.PurchRate,itmast.Pricelistid, STOCKunit.UnitName ,ItMast.StockUnitID," + strFieldlist + " having sum (PurchQty) -Sum(SalesQty)  <> 0 ";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            return myDataset;
        }
        /// <summary>
        /// Same ItRefDet grouping, with Rate read from ItMast.SaleRate and the track number
        /// included.
        /// </summary>
        public DataSet GetAccountedQtyLocWiseWithMasterSaleRate(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn)
        {
            DataBase db = new DataBase(_loginModel);
            string pfix = Common.Settings.dbFuncPfix;
            string qry = "SELECT ItRefDet.ITMASTID, ItParent.ItName as ItParentname,  sum (PurchQty) -Sum(SalesQty) as BalQty , sum (PhyPurchQty) -Sum(PhySalesQty) as PhyClBal, itMast.ItName, itMast.CItCode, itMast.itnamek , ItMast.SaleRate as Rate,itrefmast.Trackno, " + strFieldlist + " FROM ItRefDet inner join itmast on ItRefDet.ItMastId = ItMast.ItmastId LEFT JOIN ITMAST as ItParent on itmast.itparentid = itParent.itmastid  LEFT JOIN RACK ON ItRefDet.RackId = Rack.Rackid LEFT JOIN ITRefMast ON ItRefDet.itrefmastid = ITRefMast.ITrefmastID  WHERE itrefdet.r =0  and itrefdet.t =0 and  " + strCondi + " and ItRefDet.Dt <='" + SqlValue(dtAsOn) + "' GROUP BY ItRefDet.ITMASTID,ItRefDet.itrefmastid, ItRefDet.RackId, ItRefDet.StockBookId, ItParent.ItName,  itMast.ItName, itMast.CItCode, itMast.itnamek, ItMast.SaleRate,itrefmast.Trackno, " + strFieldlist + " having sum (PurchQty) -Sum(SalesQty)  <> 0 ";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            return myDataset;
        }
        /// <summary>
        /// Scalar last-purchase rate for one item at one location as of toDate, passing the item's
        /// own StockCount to the database function. ISNULL turns a NULL rate into 0, and an item
        /// with no ItAll row makes ExecuteScalar return null, which is also mapped to zero.
        /// </summary>
        public decimal getLastPurchaseCostByItMastID(string itmastID, string toDate, string locID)
        {
            DataBase db = new DataBase(_loginModel);
            string pfix = Common.Settings.dbFuncPfix;
            string query = "SELECT ISNULL(" + pfix + " LastPurchRate(itAll.itmastid,'" + SqlValue(toDate) + "','" + SqlValue(locID) + "', itAll.StockCount),0) as rate  FROM ItAll  " + Common.Settings.dbNoLockString + "  WHERE ItAll.ItmastId = '" + SqlValue(itmastID) + "'";
            object obj;
            using (IDbConnection myCon = db.GetConnection())
            {
                obj = db.ExecuteScalar(myCon, CommandType.Text, query);
            }
            return obj == null ? decimal.Zero : decimal.Parse(obj.ToString());
        }
        /// <summary>
        /// Balances from Trig_DayItem grouped per item, rack, stock book, location and section.
        /// Because location and section are grouping columns, each group's Rate is computed for its
        /// own LocId, SecId and batch flag, so one item can carry different rates at different
        /// locations. strCondi is the only WHERE filter besides the date.
        /// </summary>
        public DataSet GetAccountedQtyLocWiseWithLastPurchRate(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn)
        {
            DataBase db = new DataBase(_loginModel);
            string pfix = Common.Settings.dbFuncPfix;
            string qry = "SELECT Trig_DayItem.ITMASTID, ItParent.ItName as ItParentname,  sum (PurchQty) -Sum(SalesQty) as BALQty , sum (PhyPurchQty) -Sum(PhySalesQty) as PhyClBal, itMast.ItName,itMast.CItCode, itMast.itnamek , dbo.LastPurchaseRateBothItemwiseandRefWise(Trig_DayItem.ITMASTID,'" + SqlValue(dtAsOn) + "',Trig_DayItem.LocId, Trig_DayItem.SecId, itmast.isBatch) as Rate, " + strFieldlist + " FROM Trig_DayItem inner join itmast on Trig_DayItem.ItMastId = ItMast.ItmastId LEFT JOIN ITMAST as ItParent on itmast.itparentid = itParent.itmastid  LEFT JOIN RACK ON Trig_DayItem.RackId = Rack.Rackid WHERE " + strCondi + " and Trig_DayItem.Dt <='" + SqlValue(dtAsOn) + "' GROUP BY Trig_DayItem.ITMASTID, Trig_DayItem.RackId, Trig_DayItem.StockBookId, ItParent.ItName,Trig_DayItem.locid, Trig_DayItem.SecId,  itMast.ItName, itMast.CItCode,  itMast.isbatch ,itMast.itnamek, " + strFieldlist + " having sum (PurchQty) -Sum(SalesQty)  <> 0 ";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            return myDataset;
        }

        /// <summary>
        /// ItRefDet variant of the overload above. Here every row's Rate uses the one strLocId and
        /// strSecID passed in, even though the rows are still grouped per location.
        /// </summary>
        public DataSet GetAccountedQtyLocWiseWithLastPurchRate(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn, string strLocId, string strSecID)
        {
            DataBase db = new DataBase(_loginModel);
            string pfix = Common.Settings.dbFuncPfix;
            string qry = "SELECT ItRefDet.ITMASTID, ItParent.ItName as ItParentname,  sum (PurchQty) -Sum(SalesQty) as BALQty , sum (PhyPurchQty) -Sum(PhySalesQty) as PhyClBal, itMast.ItName,itMast.CItCode, itMast.itnamek ,ITRefMast.trackno, dbo.LastPurchaseRateBothItemwiseandRefWise(ItRefDet.ITMASTID,'" + SqlValue(dtAsOn) + "','" + SqlValue(strLocId) + "','" + SqlValue(strSecID) + "', itmast.isBatch) as Rate, " + strFieldlist + " FROM ItRefDet inner join itmast on ItRefDet.ItMastId = ItMast.ItmastId LEFT JOIN ITMAST as ItParent on itmast.itparentid = itParent.itmastid  LEFT JOIN RACK ON ItRefDet.RackId = Rack.Rackid LEFT JOIN ITRefMast ON ItRefDet.itRefMAstID = ITRefMast.ItRefMastId  WHERE  ItRefDet.r= 0 and ItRefDet.T =0 and  " + strCondi + " and ItRefDet.Dt <='" + SqlValue(dtAsOn) + "' GROUP BY ItRefDet.ITMASTID,ItRefDet.itrefmastid, ItRefDet.RackId, ItRefDet.StockBookId, ItParent.ItName,ItRefDet.locid,  itMast.ItName, itMast.CItCode,  itMast.isbatch ,itMast.itnamek,ITRefMast.trackno, " + strFieldlist + " having sum (PurchQty) -Sum(SalesQty)  <> 0 ";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            return myDataset;
        }
        /// <summary>
        /// ItRefDet balances with Rate from dbo.LandedItemRate, computed for the fixed strLocID and
        /// strSecID as of strToDt. It uses the same grouping and non-zero BalQty filter as the
        /// other ItRefDet valuation queries.
        /// </summary>
        public DataSet getStockSttLandedCost(string strCondistrig, string strFieldList, string strToDt, string strLocID, string strSecID)
        {
            string query = "SELECT ItRefDet.ITMASTID, ItParent.ItName as ItParentname,  sum (PurchQty) -Sum(SalesQty) as BalQty , sum (PhyPurchQty) -Sum(PhySalesQty) as PhyClBal, itMast.ItName, itMast.CItCode,itrefmast.trackno, itMast.itnamek , dbo.LandedItemRate(ItRefDet.ITMASTID ,'" + SqlValue(strToDt) + "','" + SqlValue(strLocID) + "','" + SqlValue(strSecID) + "') as Rate, " + strFieldList + " FROM ItRefDet inner join itmast on ItRefDet.ItMastId = ItMast.ItmastId LEFT JOIN ITMAST as ItParent on itmast.itparentid = itParent.itmastid  LEFT JOIN RACK ON ItRefDet.RackId = Rack.Rackid LEFT JOIN ITRefMast ON ItRefDet.itrefmastid = ITRefMast.itrefmastid  WHERE itrefdet.r = 0 and itrefdet.t = 0 and " + strCondistrig + " and ItRefDet.Dt <='" + SqlValue(strToDt) + "' GROUP BY ItRefDet.ITMASTID,ItRefDet.itrefmastid, ItRefDet.RackId, ItRefDet.StockBookId, ItParent.ItName,  itMast.ItName, itMast.CItCode, itMast.itnamek,ItRefDet.LocID,itrefmast.trackno, " + strFieldList + " having sum (PurchQty) -Sum(SalesQty)  <> 0 ";
            DataSet myDataset;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, query);
            }
            return myDataset;
        }

        /// <summary>
        /// Physical balances per item, not per location, from ItRefSum up to dtAsOn, each with a
        /// price-list rate that defaults to 0. The HAVING clause uses the StockCount split, and P
        /// rows get the pipe recompute.
        /// </summary>
        public DataSet GetPhysicalStockWithPriceValue(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn, string strPriceListId)
        {
            DataBase db = new DataBase(_loginModel);
            string pfix = Common.Settings.dbFuncPfix;
            string qry = "SELECT itall.*,isnull(" + pfix + "PriceListRate(itAll.itmastid ,'" + SqlValue(strPriceListId) + "','" + SqlValue(dtAsOn) + "'),0) as rate ," + strFieldlist + "  ,SUMQTY.*  FROM (SELECT   ItRefSum.ITMASTID,itall.stockcount, SUM(BalQty) as BalQty , SUM(BalMqty)  as BalMQty , SUM(BalTqty)*0.001 as BalTQty  FROM ITALL  " + Common.Settings.dbNoLockString + " LEFT JOIN ItRefSum  " + Common.Settings.dbNoLockString + " ON ITALL.ITMASTID = ItRefSum.ITMASTID   where " + strCondi + " AND ItAll.R=0 and ItAll.T=0 and ItAll.type=2 AND ItRefSum.t=0 and  ItRefSum.dt<= '" + SqlValue(dtAsOn) + "' GROUP BY   ItRefSum.itmastid,itall.stockcount  HAVING ( ItAll.StockCount <> 'T' and  sum( balqty) <> 0) OR (ItAll.StockCount = 'T' AND  SUM(BalTqty)*0.001 <> 0)) AS SUMQTY  LEFT JOIN ITALL  " + Common.Settings.dbNoLockString + "  ON ITALL.ITMASTID = SUMQTY.ITMASTID  ORDER BY " + strOrderBy;
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            foreach (DataRow r in myDataset.Tables[0].Rows)
            {
                if (r["StockCount"].ToString() == "P")
                {
                    r["BalMQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipemtr"].ToString());
                    r["BalTQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipeTon"].ToString());
                }
            }
            return myDataset;
        }
        /// <summary>
        /// Location-wise version of GetPhysicalStockWithPriceValue, adding the location name from
        /// TranLoc. It uses the same HAVING rule and P-row recompute.
        /// </summary>
        public DataSet GetPhysicalStockLocWiseWithPriceValue(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn, string strPriceListId)
        {
            DataBase db = new DataBase(_loginModel);
            string pfix = Common.Settings.dbFuncPfix;
            string qry = "SELECT itall.*,isnull(" + pfix + "PriceListRate(itAll.itmastid ,'" + SqlValue(strPriceListId) + "','" + SqlValue(dtAsOn) + "'),0) as rate ," + strFieldlist + " ,tranloc.tranlocname as Location ,SUMQTY.*  FROM (SELECT ItRefSum.LOCID,  ItRefSum.ITMASTID,itall.stockcount, SUM(BalQty) as BalQty , SUM(BalMqty)  as BalMQty , SUM(BalTqty)*0.001 as BalTQty  FROM ITALL  " + Common.Settings.dbNoLockString + " LEFT JOIN ItRefSum  " + Common.Settings.dbNoLockString + " ON ITALL.ITMASTID = ItRefSum.ITMASTID   where " + strCondi + " AND ItAll.R=0 and ItAll.T=0 and ItAll.type=2 AND ItRefSum.t=0 and  ItRefSum.dt<= '" + SqlValue(dtAsOn) + "' GROUP BY   ItRefSum.itmastid,ItRefSum.LOCID,itall.stockcount  HAVING ( ItAll.StockCount <> 'T' and  sum( balqty) <> 0) OR (ItAll.StockCount = 'T' AND  SUM(BalTqty)*0.001 <> 0)) AS SUMQTY  LEFT JOIN ITALL  " + Common.Settings.dbNoLockString + " ON ITALL.ITMASTID = SUMQTY.ITMASTID left join  Tranloc on SUMQTY.locid = tranLoc.tranlocid ORDER BY " + strOrderBy;
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            foreach (DataRow r in myDataset.Tables[0].Rows)
            {
                if (r["StockCount"].ToString() == "P")
                {
                    r["BalMQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipemtr"].ToString());
                    r["BalTQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipeTon"].ToString());
                }
            }
            return myDataset;
        }

        /// <summary>
        /// Job-work version of the location-wise price valuation, reading ItRefJobSum in place of
        /// ItRefSum. Otherwise it matches GetPhysicalStockLocWiseWithPriceValue.
        /// </summary>
        public DataSet GetJobWorkStockLocWiseWithPriceValue(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn, string strPriceListId)
        {
            DataBase db = new DataBase(_loginModel);
            string pfix = Common.Settings.dbFuncPfix;
            string qry = "SELECT itall.*,isnull(" + pfix + "PriceListRate(itAll.itmastid ,'" + SqlValue(strPriceListId) + "','" + SqlValue(dtAsOn) + "'),0) as rate ," + strFieldlist + " ,tranloc.tranlocname as Location ,SUMQTY.*  FROM (SELECT ItRefjobSum.LOCID,  ItRefJobSum.ITMASTID,itall.stockcount, SUM(BalQty) as BalQty , SUM(BalMqty)  as BalMQty , SUM(BalTqty)*0.001 as BalTQty  FROM ITALL  " + Common.Settings.dbNoLockString + "  LEFT JOIN ItRefjobSum  " + Common.Settings.dbNoLockString + " ON ITALL.ITMASTID = ItRefjobSum.ITMASTID   where " + strCondi + " AND ItAll.R=0 and ItAll.T=0 and ItAll.type=2 AND ItRefjobSum.t=0 and  ItRefjobSum.dt<= '" + SqlValue(dtAsOn) + "' GROUP BY   ItRefjobSum.itmastid,ItRefjobSum.LOCID,itall.stockcount  HAVING ( ItAll.StockCount <> 'T' and  sum( balqty) <> 0) OR (ItAll.StockCount = 'T' AND  SUM(BalTqty)*0.001 <> 0)) AS SUMQTY  LEFT JOIN ITALL  " + Common.Settings.dbNoLockString + " ON ITALL.ITMASTID = SUMQTY.ITMASTID left join  Tranloc  " + Common.Settings.dbNoLockString + " on SUMQTY.locid = tranLoc.tranlocid ORDER BY " + strOrderBy;
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            foreach (DataRow r in myDataset.Tables[0].Rows)
            {
                if (r["StockCount"].ToString() == "P")
                {
                    r["BalMQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipemtr"].ToString());
                    r["BalTQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipeTon"].ToString());
                }
            }
            return myDataset;
        }
        /// <summary>
        /// Location-wise BillSum balances carrying two rates from the same price list. lastrate is
        /// taken as of dtAsOn and Actrate as of oldPricelistDt, so a caller can compare the two
        /// valuations. Both default to 0 when NULL. The HAVING rule and P recompute match
        /// GetAccountedQtyPriceRate.
        /// </summary>
        public DataSet GetAppreciatedStock(string strCondi, string strFieldlist, string strGroupBy, string strOrderBy, string dtAsOn, string strPriceListId, string oldPricelistDt)
        {
            DataBase db = new DataBase(_loginModel);
            string pfix = Common.Settings.dbFuncPfix;
            string qry = "SELECT itall.*,isnull(" + pfix + "PriceListRate(itAll.itmastid ,'" + SqlValue(strPriceListId) + "','" + SqlValue(dtAsOn) + "'),0) as lastrate , isnull(" + pfix + "PriceListRate(itAll.itmastid ,'" + SqlValue(strPriceListId) + "','" + SqlValue(oldPricelistDt) + "'),0) as Actrate ," + strFieldlist + " ,tranloc.tranlocname as Location ,SUMQTY.*  FROM (SELECT BILLSUM.LOCID, BILLsum.ITMASTID, itall.stockcount ,sum( PurchQty- SalesQty) as BalQty , sum(MPurchQty-MSalesQty) as BalMQty, sum(TPurchQty-TSalesQty)* 0.001 as BalTQty  FROM ITALL  " + Common.Settings.dbNoLockString + " LEFT JOIN BILLSUM  " + Common.Settings.dbNoLockString + " ON ITALL.ITMASTID = BILLSUM.ITMASTID   where " + strCondi + " AND ItAll.R=0 and ItAll.T=0 and ItAll.type=2 AND BillSum.t=0 and  billsum.dt<= '" + SqlValue(dtAsOn) + "' GROUP BY   billsum.itmastid,BILLSUM.LOCID,itall.stockcount  HAVING sum( PurchQty- SalesQty) <> 0 OR (ItAll.StockCount = 'T' AND  sum(TPurchQty-TSalesQty)* 0.001 <> 0)) AS SUMQTY  LEFT JOIN ITALL  " + Common.Settings.dbNoLockString + "  ON ITALL.ITMASTID = SUMQTY.ITMASTID left join  Tranloc on SUMQTY.locid = tranLoc.tranlocid ORDER BY " + strOrderBy;
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            foreach (DataRow r in myDataset.Tables[0].Rows)
            {
                if (r["StockCount"].ToString() == "P")
                {
                    r["BalMQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipemtr"].ToString());
                    r["BalTQty"] = decimal.Parse(r["BalQty"].ToString()) * decimal.Parse(r["pipeTon"].ToString());
                }
            }
            return myDataset;
        }

        /// <summary>
        /// Period totals from BillDet lines tied to vouchers whose account has balsheet 2. Results
        /// are grouped by item plus groupString, and fieldList is selected, so every column in
        /// fieldList must also be covered by groupString.
        /// </summary>
        public DataSet getItInAndOutTrade(string fieldList, string itemCondition, string locCondition, string otherCondition, string groupString, string orderString, string strFromDate, string strToDate)
        {

            DataBase db = new DataBase(_loginModel);
            otherCondition = otherCondition.Replace("billmast", "billdet");
            // Both rewrites are case-sensitive. Only lowercase billmast becomes billdet, and only
            // lowercase locid becomes locSecid, which also rewrites locid wherever it appears
            // inside a longer lowercase name.
            locCondition = locCondition.Replace("locid", "locSecid");
            string qry = " select " + fieldList + ",ItAll.ItMastID,  SUM(billdet.PurchQty) As PurchQty,SUM(billdet.SalesQty) AS SalesQty, SUM(billdet.MpurchQty) AS MpurchQty,SUM(billdet.MSalesQty) AS MSalesQty, SUM(billdet.TpurchQty) AS TpurchQty,SUM(billdet.TSalesQTy) AS TSalesQty, SUM(billdet.Dr) AS Dr,SUM(billdet.Cr) AS Cr  from voucher  " + Common.Settings.dbNoLockString + "  inner join billdet  " + Common.Settings.dbNoLockString + " on voucher.voucherid= billdet.voucherid   and billdet.r=0 and billdet.t=0 inner join acmast  " + Common.Settings.dbNoLockString + " on voucher.acmastid=acmast.acmastid and balsheet=2 left join itall on billdet.itmastid = itall.itmastid left join locsec on billdet.locid = locsec.locid  where voucher.r=0 and voucher.t=0 and " + locCondition + " AND " + otherCondition + " AND " + itemCondition + " and billdet.Dt >='" + SqlValue(strFromDate) + "' AND  billdet.Dt <= '" + SqlValue(strToDate) + "' AND " + otherCondition + " GROUP BY ItAll.ItmastId," + groupString;
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            return myDataset;
        }

        /// <summary>
        /// Ungrouped ItRefDet lines for vouchers whose account has balsheet 2, between strFromDate
        /// and strToDate inclusive. Each line carries the item, voucher type, account and source
        /// document ids, and strCondi is the only extra filter.
        /// </summary>
        public DataSet getItInAndOutTradeDetail(string strCondi, string strFromDate, string strToDate)
        {

            DataBase db = new DataBase(_loginModel);
            string qry = " select ItAll.ItName,ItAll.CitCode ,ItRefDet.itacmastid,VoucherBillTypeGrp.name  as vcTypeName ,VoucherBillTypeGrp.Pfix,ItAll.ItMastID, acmast.account,itrefdet.PurchQty,itrefdet.SalesQty,itrefdet.MpurchQty,itrefdet.MSalesQty,itrefdet.TpurchQty,itrefdet.TSalesQty,itrefdet.Dr,itrefdet.Cr ,itrefdet.goodsmastid,itrefdet.billmastid,itrefdet.mandimastid  from voucher  " + Common.Settings.dbNoLockString + " inner join itrefdet  " + Common.Settings.dbNoLockString + " on voucher.voucherid= itrefdet.voucherid   and itrefdet.r=0 and itrefdet.t=0 inner join acmast  " + Common.Settings.dbNoLockString + "  on voucher.acmastid=acmast.acmastid and balsheet=2 left join itall " + Common.Settings.dbNoLockString + "  on itrefdet.itmastid = itall.itmastid left join locsec " + Common.Settings.dbNoLockString + "  on itrefdet.locid = locsec.locid  left JOIN VoucherBillTypeGrp  " + Common.Settings.dbNoLockString + "  ON itrefdet.VcTypeId = VoucherBillTypeGrp.VoucherbilltypeId where voucher.r=0 and voucher.t=0 and " + strCondi + " and ItRefDet.Dt >='" + SqlValue(strFromDate) + "' AND  ItRefDet.Dt <= '" + SqlValue(strToDate) + "'";
            DataSet myDataset;
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, qry);
            }
            return myDataset;

        }
        /// <summary>
        /// Builds two per-item, per-location tables from ItRefDet. The first holds balances, as
        /// RBal columns, from lines dated within the range whose VcTypeId is one of three fixed
        /// ids, and starts BalQty, BalMQty and BalTQty at 0. The second holds the full balances up
        /// to strToDt.
        /// </summary>
        public DataSet getStockVerification(string strCondi, string strFromDt, string strToDt)
        {

            DataBase db = new DataBase(_loginModel);
            DataSet myDataSet, myDataset;
            string pfix = Common.Settings.dbFuncPfix;
            string query = "SELECT itall.ItmastID,Itall.ItName,ITAll.ItGrpName, ITALL.StockCount,ITREFDET.LocId, sum( PurchQty- SalesQty) as RBalQty , sum(MPurchQty-MSalesQty) as RBalMQty, sum(TPurchQty-TSalesQty)* 0.001 as RBalTQty , 0 as BalQty,0 as BalMQty,0 as BalTQty FROM ITALL " + Common.Settings.dbNoLockString + "  LEFT JOIN ITREFDET " + Common.Settings.dbNoLockString + " ON ITALL.ITMASTID = ITREFDET.ITMASTID   where " + strCondi + " AND (ITREFDET.VCTYPEID ='#28'  OR ITREFDET.VCTYPEID = '#54' OR ITREFDET.VCTYPEID = '#120' )   AND ItAll.R=0 and ItAll.T=0 and ItAll.type=2 AND  ITREFDET.R = 0 AND ITREFDET.t=0 and  ITREFDET.dt> = '" + SqlValue(strFromDt) + "' AND ITREFDET.dt<= '" + SqlValue(strToDt) + "' GROUP BY   ITall.itmastid,Itall.ItName, ITAll.ItGrpName,ITALL.StockCount,ITREFDET.LOCID HAVING sum( PurchQty- SalesQty) <> 0 OR (ItAll.StockCount = 'T' AND  sum(TPurchQty-TSalesQty)* 0.001 <> 0) ";
            string query1 = "SELECT itall.ItmastID,Itall.ItName,ITAll.ItGrpName, ITALL.StockCount,ITREFDET.LocId, sum( PurchQty- SalesQty) as BalQty , sum(MPurchQty-MSalesQty) as BalMQty, sum(TPurchQty-TSalesQty)* 0.001 as BalTQty  FROM ITALL " + Common.Settings.dbNoLockString + "  LEFT JOIN ITREFDET  " + Common.Settings.dbNoLockString + " ON ITALL.ITMASTID = ITREFDET.ITMASTID   where " + strCondi + "    AND ItAll.R=0 and ItAll.T=0 and ItAll.type=2 AND ITREFDET.R = 0 AND ITREFDET.t=0 and   ITREFDET.dt<= '" + SqlValue(strToDt) + "' GROUP BY   ITall.itmastid,Itall.ItName,ITAll.ItGrpName, ITALL.StockCount,ITREFDET.LOCID  HAVING sum( PurchQty- SalesQty) <> 0 OR (ItAll.StockCount = 'T' AND  sum(TPurchQty-TSalesQty)* 0.001 <> 0) ";
            // Both queries run on one connection inside one using block, so the connection is
            // opened once for the pair.
            using (IDbConnection myCon = db.GetConnection())
            {
                myDataSet = db.ExecuteDataset(myCon, CommandType.Text, query);
                myDataset = db.ExecuteDataset(myCon, CommandType.Text, query1);
            }
            // Each call passes the ItMastId and LocId key pairs and one balance column name, so
            // the first DataSet's zero placeholders can be filled from the second. Only the first
            // DataSet is returned.
            Common.Utility.FillColumnFromDS(myDataSet, myDataset, new string[] { "ItMastId|ItmastId", "LocId|LocId" }, new string[] { "BalQty" }, new string[] { "BALQty" }, false);
            Common.Utility.FillColumnFromDS(myDataSet, myDataset, new string[] { "ItMastId|ItmastId", "LocId|LocId" }, new string[] { "BalMQty" }, new string[] { "BALMQty" }, false);
            Common.Utility.FillColumnFromDS(myDataSet, myDataset, new string[] { "ItMastId|ItmastId", "LocId|LocId" }, new string[] { "BalTQty" }, new string[] { "BALTQty" }, false);
            return myDataSet;

        }

        /// <summary>
        /// Scalar purchase rate for an item from its ItRefMast rows, limited to rows where R and T
        /// are 0 on both tables. A missing row gives null, and a NULL value gives DBNull, whose
        /// ToString is empty; both map to zero.
        /// </summary>
        public decimal GetItemMastPurchaseRate(string strItMastID)
        {
            DataBase db = new DataBase(_loginModel);
            string query = "SELECT ItRefMast.PurchRate " +
                           " FROM itmast inner JOIN ITRefMast ON ITMAST.ITMASTID = ITRefMast.ITMASTID  " +
                           " WHERE itmast.ItMastID ='" + SqlValue(strItMastID) + "' and ITRefMast.r = 0 and itrefmast.t = 0 and " +
                           "itmast.r = 0 and itmast.t = 0";
            object obj;
            using (IDbConnection myCon = db.GetConnection())
            {
                obj = db.ExecuteScalar(myCon, CommandType.Text, query);
            }
            return obj == null || obj.ToString() == string.Empty ? decimal.Zero : decimal.Parse(obj.ToString());
        }

        /// <summary>
        /// Sale-rate counterpart of GetItemMastPurchaseRate, with the same null and empty handling.
        /// </summary>
        public decimal GetItemMastSaleRate(string strItMastID)
        {
            DataBase db = new DataBase(_loginModel);
            string query = "SELECT ItRefMast.SaleRate " +
                           " FROM itmast inner JOIN ITRefMast ON ITMAST.ITMASTID = ITRefMast.ITMASTID  " +
                           " WHERE itmast.ItMastID ='" + SqlValue(strItMastID) + "' and ITRefMast.r = 0 and itrefmast.t = 0 and " +
                           "itmast.r = 0 and itmast.t = 0";
            object obj;
            using (IDbConnection myCon = db.GetConnection())
            {
                obj = db.ExecuteScalar(myCon, CommandType.Text, query);
            }
            return obj == null || obj.ToString() == string.Empty ? decimal.Zero : decimal.Parse(obj.ToString());
        }

        /// <summary>
        /// Calls dbo.LandedItemRate for one item, date, location and section, selected from that
        /// item's ItMast row. A missing item row or an empty result returns zero.
        /// </summary>
        public decimal GetLandedItemRate(string strItMastID, string strToDt, string strLocID, string strSecID)
        {
            DataBase db = new DataBase(_loginModel);
            string query = "Select dbo.LandedItemRate('" + SqlValue(strItMastID) + "','" + SqlValue(strToDt) + "','" + SqlValue(strLocID) + "','" + SqlValue(strSecID) + "') " +
                           "as Rate from ItMAst where Itmastid = '" + SqlValue(strItMastID) + "'";
            object obj;
            using (IDbConnection myCon = db.GetConnection())
            {
                obj = db.ExecuteScalar(myCon, CommandType.Text, query);
            }
            return obj == null || obj.ToString() == string.Empty ? decimal.Zero : decimal.Parse(obj.ToString());
        }

        /// <summary>
        /// Same pattern as GetLandedItemRate, using dbo.LastPurchaseRate.
        /// </summary>
        public decimal GetLastPurchaseRate(string strItMastID, string strToDt, string strLocID, string strSecID)
        {
            DataBase db = new DataBase(_loginModel);
            string query = "Select dbo.LastPurchaseRate('" + SqlValue(strItMastID) + "','" + SqlValue(strToDt) + "','" + SqlValue(strLocID) + "','" + SqlValue(strSecID) + "') " +
                           "as Rate from ItMAst where Itmastid = '" + SqlValue(strItMastID) + "'";
            object obj;
            using (IDbConnection myCon = db.GetConnection())
            {
                obj = db.ExecuteScalar(myCon, CommandType.Text, query);
            }
            return obj == null || obj.ToString() == string.Empty ? decimal.Zero : decimal.Parse(obj.ToString());
        }

        public decimal GetPriceListRate(string strItMastID, string strToDt, string strPriceListID)
        {
            DataBase db = new DataBase(_loginModel);
            // The method takes the date before the price list, but the SQL function receives item,
            // price list, date. The arguments are reordered here so the call matches the function.
            string query = "Select dbo.PriceListRate('" + SqlValue(strItMastID) + "','" + SqlValue(strPriceListID) + "','" + SqlValue(strToDt) + "') " +
                           "as Rate from ItMAst where Itmastid = '" + SqlValue(strItMastID) + "'";
            object obj;
            using (IDbConnection myCon = db.GetConnection())
            {
                obj = db.ExecuteScalar(myCon, CommandType.Text, query);
            }
            return obj == null || obj.ToString() == string.Empty ? decimal.Zero : decimal.Parse(obj.ToString());
        }
    }
}
