/*
 * Runs report queries over bills and their detail lines and enriches a caller's result table. Each
 * query method opens a connection for the call. The two fill methods first add any missing double
 * columns to ds.Tables[0]. They then make one database round trip per row over a single connection
 * and write each answer back into that row. Condition strings are appended as raw SQL after fixed
 * R = 0 and T = 0 filters.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Linq;
using Common.Model;

namespace DataAccess
{
    public class TradeRepDB
    {
        private LoginModel _loginModel { get; set; }

        public TradeRepDB(LoginModel loginModel)
        {
            this._loginModel = loginModel;

        }
        public DataSet cmdRun(string cmdstring)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                // Runs cmdstring exactly as given, as command text, on a connection opened and
                // closed for this call.
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, cmdstring);
            }
            return ds;
        }
        public DataSet getBillDetByCondi(string condi)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            // Settings.dbNoLockString is spliced in right after the table name; condi must be a
            // full predicate because it follows AND directly.
            string STSPName_Phy = "SELECT BillDet.ItmastId,BillDet.LocId FROM BillDet " + Settings.dbNoLockString + "  WHERE (R = 0) AND (T = 0) AND " + condi;
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, STSPName_Phy);
            }
            return ds;
        }
        public DataSet getBillDetItemCountByCondi(string condi)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            // Grouping by location and item makes Trancount the number of detail lines per LocId
            // and ItmastId pair; for example, three lines of one item at one location give a
            // single row with Trancount 3.
            string STSPName_Phy = "SELECT LocId,ItmastId,COUNT(ItmastId) AS Trancount FROM BillDet  " + Settings.dbNoLockString + "WHERE (R = 0) AND (T = 0) AND " + condi + " GROUP BY LocId,ItmastId ";
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, STSPName_Phy);
            }
            return ds;
        }
        public DataSet fillCostValue(DataSet ds, string columnName)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            // An existing column is reused as it is, so earlier values stay until each row is
            // overwritten.
            if (ds.Tables[0].Columns.Contains(columnName))
            {

            }
            else
            {
                ds.Tables[0].Columns.Add(columnName, typeof(double));
            }
            using (IDbConnection connection = dataBase.GetConnection())
            {
                // One command object serves every row; clearing its parameters on each pass keeps
                // exactly one @Cost and one @BillMastId on the command per call.
                DbCommand cmd = dataBase.getStoredProcCommand("CostBySalesBillid");
                cmd.CommandType = CommandType.StoredProcedure;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    cmd.Parameters.Clear();
                    dataBase.addOutParameter(cmd, "@Cost", DbType.Double, 18);
                    // Every row must have a BillMastId column; a table of three bills runs the
                    // procedure three times.
                    dataBase.addInParameter(cmd, "@BillMastId", DbType.String, dr["BillMastId"]);
                    int dsStatus = dataBase.ExecuteNonQuery(connection, cmd);
                    object rCost = dataBase.getParameterValue(cmd, "@Cost");
                    // Writes the @Cost output into the row, or 0 when the helper returns null.
                    dr[columnName] = rCost == null ? 0 : rCost;
                }
            }
            return ds;

        }
        public DataSet fillDSAsonDtPartyWisePurchase(DataSet ds, string strToDate, string endDtQtyColumnName, string endDtAmtColumnName)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            if (ds.Tables[0].Columns.Contains(endDtQtyColumnName))
            {

            }
            else
            {
                ds.Tables[0].Columns.Add(endDtQtyColumnName, typeof(double));
            }
            if (ds.Tables[0].Columns.Contains(endDtAmtColumnName))
            {

            }
            else
            {
                ds.Tables[0].Columns.Add(endDtAmtColumnName, typeof(double));
            }
            DataSet dsresult;
            string pty;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                // An index loop lets the same row i be written after its query; the table must
                // have an acsubid column.
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    pty = ds.Tables[0].Rows[i]["acsubid"].ToString();
                    // sum(cr-dr)*-1 is the total of dr minus cr. Lines with dr 150, cr 100 and dr
                    // 20, cr 0 give (-50 + -20) * -1 = 70. Only bills dated exactly strToDate
                    // count, for this party, of the three listed vctypeid values, with R and T at
                    // 0 on both master and detail rows.
                    string cmdString2 = "SELECT  billmast.acsubid,sum(cr-dr)*-1 as crdr,sum(tqty) as tqty  from billmast  "
                                       + Settings.dbNoLockString + " inner join billdet  " + Settings.dbNoLockString + " "
                                       + " on billmast.bilLmastid = billdet.billmastid "
                                       + " where billmast.dt='" + TranDB.escapeQuote(strToDate) + "' and billmast.acsubid = '" + TranDB.escapeQuote(pty) + "'"
                                       + " and (billmast.vctypeid = '#4' or billmast.vctypeid = '#20' or billmast.vctypeid = '#124' )  and (billmast.R = 0) AND (billmast.T = 0) and (billdet.R= 0) and (billDet.T = 0) " +
                                       " GROUP BY billmast.acsubid ";
                    dsresult = dataBase.ExecuteDataset(connection, CommandType.Text, cmdString2);
                    // A party with no matching bills gets nothing written, so its two columns keep
                    // their previous values, which are DBNull if the columns were just added.
                    if (dsresult.Tables[0].Rows.Count != 0)
                    {

                        ds.Tables[0].Rows[i][endDtAmtColumnName] = dsresult.Tables[0].Rows[0]["crdr"];
                        ds.Tables[0].Rows[i][endDtQtyColumnName] = dsresult.Tables[0].Rows[0]["tqty"];
                    }
                }

            }

            return ds;

        }





    }
}
