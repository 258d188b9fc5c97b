/*
 * Reads and writes final-accounts data through a DataBase helper built from the stored login
 * model. It covers year-start profit, per-account closing balances and turnover from server-side
 * functions, the trial balance from a stored procedure, provision entries, report link tables and
 * rows of the ywise table. Most read methods create their own DataBase and connection in a using
 * block and return a DataSet or a scalar, while post and DeleteYwisebyLocid run inside a
 * transaction the caller supplies and commits. Location and section filters take "#ALL" for no
 * filter, and a comma-separated location list is expanded into an SQL IN list. getFinalAcDS builds
 * empty report tables over the account tree, with extra columns that depend on the report type.
 */
using System;
using System.Data;
using System.Data.Common;

namespace DataAccess
{
    public class FinalAcDB
    {
        /// <summary>
        /// Login context handed to every DataBase, LocDB and AccountDB this class creates, so all
        /// queries run against the same connection settings.
        /// </summary>
        private Common.Model.LoginModel _loginModel { get; set; }

        public FinalAcDB(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;
        }
        
        /// <summary>
        /// Stamps ds with the entry date from the database, then writes the ywise rows and their HO
        /// copy on tran. It does not commit; the caller owns the transaction. Any failure is
        /// rethrown as DALException with " [Updatefailure]" appended to the message and ds
        /// attached.
        /// </summary>
        public bool post(DataSet ds, Common.EntryEnum entry, IDbTransaction tran)
        {
            try
            {
                DataBase dataBase = new DataBase(this._loginModel);
                DateTime strTNo = dataBase.GetEntrydt();

                dataBase.prepareDsForUpdation(ds, entry, strTNo, "");

                // UpdateDataset runs before UpdateDataForHO, and both use the same transaction, so
                // a rollback by the caller undoes both writes together.
                dataBase.UpdateDataset(ds, entry, tran, "ywise", "ywiseId");
                dataBase.UpdateDataForHO(ds, entry, tran, "ywise", "ywiseId");
                return true;
            }
            catch (Exception ex)
            {
                throw new Common.DALException(ex.Message + " [Updatefailure]", ex, ds);
            }
        }

        /// <summary>
        /// Returns credits minus debits for account '#ACMASPANDLAC' up to the year start, with the
        /// location and section filters applied. It reads either voucher rows dated before the year
        /// start or the single ywise row dated the day before it; the case is chosen at the branch
        /// below. It returns zero when nothing matches.
        /// </summary>
        public decimal opNetProfitAtYearStart(string yearStartDate, string strLocID, string strSecID, string strBookBeginDt)
        {

            // Starts from a condition that is always true, so a later AND clause can be appended
            // whether or not a location filter was added.
            string strCond = "1=1";

            if (strLocID != "#ALL")
            {
                // A list "A,B" becomes LocId in ('A','B').
                strCond = "LocId in ('" + strLocID.Replace(",", "','") + "')";
            }

            if (strSecID != "#ALL")
            {
                // With "#ALL" locations this yields "1=1 AND SecId='...'".
                strCond = strCond + " AND SecId ='" + strSecID + "'";
            }

            // The caller's book begin date is used for "#ALL" and multi-location calls. A single
            // location replaces it with the date from getHoBookBeginDt, which is the earlier of
            // the HO and branch book begin dates.
            DateTime BookBeginDate = DateTime.Parse(strBookBeginDt);

            if (strLocID != "#ALL" && !strLocID.Contains(","))
            {
                LocDB locDb = new LocDB(_loginModel);
                string strHoBookBeginDt = getHoBookBeginDt(strLocID);
                BookBeginDate = DateTime.Parse(strHoBookBeginDt);
            }

            string strSql;
            // The voucher path is taken only for one location whose year start falls on or before
            // its book begin date. That year has no earlier ywise row, so the figure is summed
            // from vouchers. Every other case reads the stored ywise figure.
            if (strLocID != "#ALL" && !strLocID.Contains(",") && DateTime.Parse(yearStartDate) <= BookBeginDate)
            {
                strSql = " select sum(cr)-sum(dr) from voucher   " + Common.Settings.dbNoLockString + " where r=0 and t=0 and  acmastid='#ACMASPANDLAC' and dt<'" +
                Common.Utility.CleanDate(yearStartDate) + "' AND " + strCond;
            }
            else
            {
                string strSqlYwiseDt;
                // The date is cleaned before parsing and again after one day is subtracted. A year
                // start on the 1st of a month therefore reads the ywise row dated the last day of
                // the previous month.
                DateTime date = DateTime.Parse(Common.Utility.CleanDate(yearStartDate));
                date = date.AddDays(-1);
                strSqlYwiseDt = Common.Utility.CleanDate(date.ToString());
                strSql = " select sum(cr)-sum(dr) from ywise   " + Common.Settings.dbNoLockString + " where r=0 and t=0 and  acmastid='#ACMASPANDLAC' and dt='" +
                strSqlYwiseDt + "' AND " + strCond;
            }
            DataBase dataBase = new DataBase(_loginModel);
            object result;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                result = dataBase.ExecuteScalar(dbConnection, CommandType.Text, strSql).ToString();
            }
            // When no row matches, SUM returns NULL, whose string form is empty, so the method
            // returns zero instead of failing to parse.
            return ((result != null) && (result.ToString() != string.Empty) ? decimal.Parse(result.ToString()) : decimal.Zero);
        }

        /// <summary>
        /// Finds the financial period whose start and end dates enclose the given date and returns
        /// its start date through CleanDate. Single quotes in the date are doubled before it is
        /// placed in the SQL text.
        /// </summary>
        public string getYearstartDt(string date)
        {
            string strSql = " select yearstartdt from finperiod   " + Common.Settings.dbNoLockString + " where yearstartdt<='" + date.Replace("'", "''") + "' and yearenddt>='" + date.Replace("'", "''") + "'";

            DataBase dataBase = new DataBase(_loginModel);
            string strYearStartDt = string.Empty;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                object rowsaffected = dataBase.ExecuteScalar(dbConnection, CommandType.Text, strSql);
                strYearStartDt = rowsaffected == null ? string.Empty : rowsaffected.ToString();
            }
            return Common.Utility.CleanDate(strYearStartDt);
        }

        /// <summary>
        /// Looks up the financial year start that covers asonDate, then delegates to the
        /// five-argument overload.
        /// </summary>
        public DataSet acBalance(string condi, string asonDate, string strLocID, string strSecID)
        {
            String strYearStartDt = getYearstartDt(asonDate);
            return acBalance(condi, asonDate, strLocID, strSecID, strYearStartDt);
        }
        /// <summary>
        /// // For Trading Account we need to call acClBal function with fifth parameter for entire year period(01/01/current year and todt 31/12/current year)    
        /// </summary>
        /// <param name="condi"></param>
        /// <param name="asonDate"></param>
        /// <param name="strLocID"></param>
        /// <param name="strSecID"></param>
        /// <param name="finYearStart"></param>
        /// <returns></returns>
        public DataSet acBalance(string condi, string asonDate, string strLocID, string strSecID, string finYearStart)
        {
            // Builds one row per account that matches condi. The balance comes from the AcClBal
            // database function, named with the dbFuncPfix prefix. The left join on acmast adds
            // isclosed for the referenced account, which is null when no acmast row matches
            // refacmastid. condi is placed after WHERE unchanged, so it must be a complete SQL
            // condition.
            string strSql = "SELECT account.acmastid,"
                + Common.Settings.dbFuncPfix + "AcClBal(  account.acmastid ,'"
                + asonDate + "','" + finYearStart + "','" + strLocID + "','" + strSecID
                + "') AS Balance,  account.drcr,account.refacmastid,refStartNode.isclosed  FROM ACCOUNT  " + Common.Settings.dbNoLockString 
                + " left join acmast  refStartNode " + Common.Settings.dbNoLockString + " on account.refacmastid=refstartnode.acmastid WHERE " + condi;

            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                // The DataSet is returned from inside the using block; the connection is disposed
                // as the method exits.
                DataSet ds = dataBase.ExecuteDataset(dbConnection, CommandType.Text, strSql);
                return ds;
            }
        }

        /// <summary>
        /// Gives the profit-and-loss shape: an Income table and an Expense table, each with an
        /// Amount column.
        /// </summary>
        public DataSet getFinalAcDS()
        {
            return getFinalAcDS(0);
        }

        /// <summary>
        /// Loads the top of the account tree and keys its first table on acmastid. It adds six
        /// string and integer link columns, then branches on paraTblCount. Zero adds Amount and
        /// clones the table as Expense. Any other value adds opBal, Dr and Cr to the single table.
        /// </summary>
        private DataSet getFinalAcDS(int paraTblCount)
        {
            // callod by 2 methods
            // 1) with 0 param - for Profit and Loss
            // 2) with 1 param - for Trading Account that contain opening balance and current month balance

            AccountDB accountDB = new AccountDB(this._loginModel);
            DataSet ds = accountDB.getAcTopTree();

            // add fields to ds

            ds.Tables[0].PrimaryKey = new DataColumn[] { ds.Tables[0].Columns["acmastid"] };

            // Tag, LinkLocID and LinkAcSubID default to an empty string. RepAcLinkID and
            // LinkAcmastID are given null as their default.
            DataColumn dc = new DataColumn();
            dc.DataType = System.Type.GetType("System.String");
            dc.DefaultValue = "";
            dc.ColumnName = "Tag";
            ds.Tables[0].Columns.Add(dc);

            DataColumn dc1 = new DataColumn();
            dc1.DataType = System.Type.GetType("System.String");
            dc1.DefaultValue = null;
            dc1.ColumnName = "RepAcLinkID";
            ds.Tables[0].Columns.Add(dc1);

            DataColumn dc2 = new DataColumn();
            dc2.DataType = System.Type.GetType("System.String");
            dc2.DefaultValue = null;
            dc2.ColumnName = "LinkAcmastID";
            ds.Tables[0].Columns.Add(dc2);

            DataColumn dc3 = new DataColumn();
            // TotAchead is Int16 with a default of 0.
            dc3.DataType = System.Type.GetType("System.Int16");
            dc3.DefaultValue = 0;
            dc3.ColumnName = "TotAchead";
            ds.Tables[0].Columns.Add(dc3);

            DataColumn dc4 = new DataColumn();
            dc4.DataType = System.Type.GetType("System.String");
            dc4.DefaultValue = "";
            dc4.ColumnName = "LinkLocID";
            ds.Tables[0].Columns.Add(dc4);

            DataColumn dc5 = new DataColumn();
            dc5.DataType = System.Type.GetType("System.String");
            dc5.DefaultValue = "";
            dc5.ColumnName = "LinkAcSubID";
            ds.Tables[0].Columns.Add(dc5);

            if (paraTblCount == 0)
            {
                DataColumn dc6 = new DataColumn();
                dc6.DataType = System.Type.GetType("System.Decimal");
                dc6.DefaultValue = 0;
                dc6.ColumnName = "Amount";
                ds.Tables[0].Columns.Add(dc6);

                // rename table
                ds.Tables[0].TableName = "Income";
                // The copy is made after Amount is added, so Expense gets the same columns and the
                // same rows as Income.
                DataTable dtExpense = ds.Tables[0].Copy();
                dtExpense.TableName = "Expense";
                ds.Tables.Add(dtExpense);
            }
            else
            {
                // This branch runs for any nonzero paraTblCount; within this class only
                // getFinalAcRanddDS reaches it, passing 1.
                DataColumn dc7 = new DataColumn();
                dc7.DataType = System.Type.GetType("System.Decimal");
                dc7.DefaultValue = 0;
                dc7.ColumnName = "opBal";
                ds.Tables[0].Columns.Add(dc7);

                DataColumn dc8 = new DataColumn();
                dc8.DataType = System.Type.GetType("System.Decimal");
                dc8.DefaultValue = 0;
                dc8.ColumnName = "Dr";
                ds.Tables[0].Columns.Add(dc8);

                DataColumn dc9 = new DataColumn();
                dc9.DataType = System.Type.GetType("System.Decimal");
                dc9.DefaultValue = 0;
                dc9.ColumnName = "Cr";
                ds.Tables[0].Columns.Add(dc9);
            }

            return ds;
        }

        public DataSet turnOver(string condi, string fromDate, string toDate, string strLocID, string strSecID)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            // Calls AcTrade three times per account, with modes 0, 1 and 2, giving Balance,
            // RandD_Dr and RandD_Cr. Each result is wrapped in ISNULL so a missing value becomes
            // 0. Unlike acBalance, this query adds no dbNoLockString hint.
            string strSql = "SELECT account.AcMastId,  ISNULL("
                + Common.Settings.dbFuncPfix + "AcTrade(account.AcmastId,'" 
                + fromDate + "','" + toDate + "','" + strLocID + "','" + strSecID
                + "',0),0) AS Balance ,  ISNULL(" + Common.Settings.dbFuncPfix + "AcTrade(account.AcmastId,'"
                + fromDate + "','" + toDate + "','" + strLocID + "','" + strSecID
                + "',1),0) AS RandD_Dr ,  ISNULL(" + Common.Settings.dbFuncPfix + "AcTrade(account.AcmastId,'"
                + fromDate + "','" + toDate + "','" + strLocID + "','" + strSecID
                + "',2),0) AS RandD_Cr ,account.refAcmastid ,refStartNode.isclosed " 
                + " FROM Account  left join acmast refStartNode on account.refacmastid=refstartnode.acmastid " 
                + " WHERE " + condi;

            DataSet ds;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(dbConnection, CommandType.Text, strSql);
            }
            return ds;
        }

        public DataSet turnOver(int balsheet, string fromDate, string toDate, string strLocID, string strSecID)
        {
            // Turns the balsheet flag into the condition "account.balsheet=N" and reuses the
            // string overload. For example, 1 becomes account.balsheet=1.
            string strSqlCond = "account.balsheet=" + balsheet.ToString();
            return turnOver(strSqlCond, fromDate, toDate, strLocID, strSecID);
        }

        /// <summary>
        /// Returns the trimmed ywiseId for the given year-end date and location. It returns an
        /// empty string when the query yields no row or a database NULL.
        /// </summary>
        public string getProfitNextYearByDtLoc(string yearEndDt, string strLocID)
        {
            // get ywise primary key value for year end dt and loc id
            DataBase dataBase = new DataBase(this._loginModel);
            string strSql = @"SELECT ywiseId FROM Ywise WHERE Dt='" + yearEndDt + "' AND LocId='" + strLocID + "' AND R=0 AND T=0";

            string strYWiseId = string.Empty;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                object objYWiseId = dataBase.ExecuteScalar(dbConnection, CommandType.Text, strSql);
                if (objYWiseId != DBNull.Value && objYWiseId != null)  strYWiseId = objYWiseId.ToString().Trim();
            }
            return strYWiseId;
        }

        /// <summary>
        /// Execute Update Command for given update query
        /// </summary>
        /// <param name="strUpdateCommand">String which contains update statement</param>
        public void executeUpdateCmd(string strUpdateCommand)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                // Runs on its own connection with no transaction, and the affected-row count is
                // not passed back to the caller.
                int rowsAffected = dataBase.ExecuteNonQuery(dbConnection, CommandType.Text, strUpdateCommand);
            }
        }
        
        public DataSet getProfitNextYearList()
        {
            // The always-true condition "1=1" makes the overload below return every ywise row with
            // R=0 and T=0.
            return getProfitNextYearList("1=1");
        }
        public DataSet getProfitNextYearList(string condi)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            // condi is appended after AND unchanged, so it must be a complete SQL condition.
            string strSql = @"SELECT *  FROM ywise WHERE R=0 AND T=0 AND "+condi;
            DataSet ds;
            using(IDbConnection dbConnection=dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(dbConnection, CommandType.Text, strSql);
            }
            return ds;
        }

        public DataSet getTrialBalance(string toDate, string strLocId, string strSecID, string condiString, string orderSting)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            // A null location or section is turned into "#ALL" before it is passed to the stored
            // procedure.
            if (strLocId == null)
                strLocId = "#ALL";
            if (strSecID == null)
                strSecID = "#ALL";

            DataSet ds;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                DbCommand dbCommand = dataBase.getStoredProcCommand("getTrialBalance");
                dbCommand.CommandType = CommandType.StoredProcedure;
                dataBase.addInParameter(dbCommand, "@tDate", DbType.DateTime, toDate);
                // The year start comes from the login model's location, not from a parameter, so
                // the trial balance always uses the logged-in year.
                dataBase.addInParameter(dbCommand, "@yearStart", DbType.DateTime, _loginModel.LocModel.yearStartDt);
                dataBase.addInParameter(dbCommand, "@locId", DbType.String, strLocId);
                dataBase.addInParameter(dbCommand, "@secId", DbType.String, strSecID);
                ds = dataBase.ExecuteDataset(dbConnection, dbCommand);
            }
            return ds;

        }
        /// <summary>
        /// Returns Dr and Cr from AcTrade modes 1 and 2 for every account that matches condi. It
        /// adds an OpBal column from mode 0 only when calcOp is true, so callers must check whether
        /// that column exists.
        /// </summary>
        public DataSet turnOverRandD(string condi, string fromDate, string toDate, string strLocID, string strSecID, bool calcOp)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            string strSql = "SELECT AcMastId ";
            if (calcOp)
            {
                strSql = strSql + ", ISNULL(" + Common.Settings.dbFuncPfix + "AcTrade(AcmastId,'" + fromDate + "','" + toDate + "','" + strLocID+"','"+strSecID + "',0),0) AS OpBal ";
            }
            strSql = strSql + ", ISNULL(" + Common.Settings.dbFuncPfix + "AcTrade(AcmastId,'" + fromDate + "','" + toDate + "','" + strLocID + "','" + strSecID + "',1),0) AS Dr," +
                " ISNULL(" + Common.Settings.dbFuncPfix + "AcTrade(AcmastId,'" + fromDate + "','" + toDate + "','" + strLocID +"','" + strSecID + "',2),0) AS Cr " +
                " FROM Account WHERE " + condi;
            DataSet ds;
            using(IDbConnection dbConnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(dbConnection, CommandType.Text, strSql);
            }
            return ds;
        }
        /// <summary>
        /// Gives the trading-account shape: a single table with opBal, Dr and Cr columns.
        /// </summary>
        public DataSet getFinalAcRanddDS()
        {
            return getFinalAcDS(1);
        }

        public DataSet GetRepaclinkDS(string acmastid)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            DataSet ds = new DataSet();
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                // Both queries take acmastid as a bound parameter. They fill the tables REPACLINK,
                // ordered by printorder, and REPACLINKDet into one new DataSet.
                DbCommand dbCommand = dataBase.getSqlStringCommand("select repaclink.repaclinkid,dispname,dispnamek"
                    + " from repaclink where r=0 and t=0 and acmastid =@acmastid order by printorder");

                dataBase.addInParameter(dbCommand, "@acmastid", DbType.String, acmastid);

                DbCommand dbCommand1 = dataBase.getSqlStringCommand("select repaclinkid,acheadid"
                    + " from repaclinkdet where r=0 and t=0 and acmastid =@acmastid ");

                dataBase.addInParameter(dbCommand1, "@acmastid", DbType.String, acmastid);

                dataBase.FillDataset(dbCommand, ds, "REPACLINK");
                dataBase.FillDataset(dbCommand1, ds, "REPACLINKDet");
                return ds;
            }
        }

        /// <summary>
        /// Builds the provision query from templates that use the placeholders {field1}, {locID}
        /// and {secID}, choosing the template by provType and the location filter. It fills the
        /// result into a ProvTrDet table. isPL drops BalsheetAcMastID from the selected columns,
        /// and for provType 0 from the grouping too.
        /// </summary>
        public DataSet GetProvisionEntry(string fromDate, string toDate, string strLocID, string strSecID, int provType, bool isPL = false)
        {
            //ProvType: 0 - Final accounts, 1-Job costing entry, 2- all provision tran
            DataBase dataBase = new DataBase(this._loginModel);
            DataSet ds1 = new DataSet();
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                string strSql = " SELECT EffectCode, IncomeExpAcMastID, {field1}, sum(Dr) Dr, sum(Cr) Cr FROM ProvTrMast PTM " +
                " inner join ProvTrDet PTD on PTD.ProvTrMastId=PTM.ProvTrMastID and PTM.FromDt>=@fromDt AND PTM.ToDt<=@toDt " +
                " where PTD.R=0 and PTD.T=0 and VcTypeId=@vcTypeId ";
                // Type 1 keeps only the latest row, by todt, for each IncomeExpAcMastID through
                // row_number, where rn=1.
                if (provType == 1)
                    strSql = " select * from (select  EffectCode, IncomeExpAcMastID, {field1}, Dr, Cr, row_number() over(partition by ProvTrDet.IncomeExpAcMastID order by todt desc) as rn  "
                             + " from provtrmast PTM inner join ProvTrDet on ProvTrDet.ProvTrMastId = PTM.ProvTrMastID " +
                              " and PTM.FromDt>=@fromDt AND PTM.ToDt<=@toDt " +
                              " where ProvTrDet.R=0 and ProvTrDet.T=0 and VcTypeId=@vcTypeId {locID}, {secID}) as temp where rn = 1";
                // For type 1 with "#ALL" locations or a location list, the latest-row query is
                // replaced by a grouped sum. This check, like the others in this method, is
                // case-insensitive, unlike the exact "#ALL" match in opNetProfitAtYearStart.
                if((strLocID.ToLower()=="#all" || strLocID.Contains(",")) && provType == 1)
                    strSql = " select PTD.EffectCode, {field1}, PTD.IncomeExpAcMastID, sum(PTD.Dr) Dr, sum(PTD.Cr) Cr from ProvTrMast PTM "
                             + " inner join ProvTrDet PTD on PTD.ProvTrMastId = PTM.ProvTrMastID " +
                              " and PTM.FromDt >= @fromDt AND PTM.ToDt <= @toDt " +
                              " where PTD.R = 0 and PTD.T = 0 and PTM.VcTypeId = @vcTypeId {locID}, {secID} group by PTD.EffectCode, {field1}, PTD.IncomeExpAcMastID";
                // For type 2 this removes the voucher-type condition from the base query and
                // inserts the location and section placeholders, which the else branch below then
                // fills.
                if (provType == 2)
                    strSql = strSql.Replace("and VcTypeId=@vcTypeId ", "{locID}, {secID}");
                if (isPL)
                {
                    strSql = strSql.Replace("{field1},", "");
                }
                else
                {
                    strSql = strSql.Replace("{field1},", "BalsheetAcMastID,");
                }
                // The base query has no placeholders, so location and section conditions are
                // appended after its WHERE clause, followed by a GROUP BY that matches the
                // selected columns.
                if (provType == 0) //For Final Account
                {
                    if (strLocID.ToLower() != "#all")
                    {
                        strLocID = "'" + strLocID.Replace(",", "','") + "'";
                        strSql = strSql + " and PTM.LocId in(" + strLocID + ") ";
                    }
                    if (strSecID.ToLower() != "#all")
                    {
                        strSql += " and PTM.SecId=@secId ";
                    }
                    if (isPL)
                    {
                        strSql += " group by EffectCode, IncomeExpAcMastID";
                    }
                    else
                    {
                        strSql += " group by EffectCode, IncomeExpAcMastID, BalsheetAcMastID";
                    }
                }
                else //For job costing
                {
                    if (strLocID.ToLower() != "#all")
                    {
                        strLocID = "'" + strLocID.Replace(",", "','") + "'";
                        // Replacing "{locID}," leaves " {secID}" in place. For a single location
                        // L1 this gives " and PTM.LocId in ('L1') {secID}", and the next step then
                        // resolves {secID}.
                        strSql = strSql.Replace("{locID},", " and PTM.LocId in (" + strLocID + ")");
                    }
                    else
                        strSql = strSql.Replace("{locID},", "");
                    if (strSecID.ToLower() != "#all")
                    {
                        strSql = strSql.Replace("{secID}", " and PTM.SecId=@secId ");
                    }
                    else
                        strSql = strSql.Replace("{secID}", " ");
                    if (provType == 2)
                    {
                        strSql += " group by EffectCode, IncomeExpAcMastID, BalsheetAcMastID";
                    }
                }

                DbCommand dbCommand = dataBase.getSqlStringCommand(strSql);
                dataBase.addInParameter(dbCommand, "@fromDt", DbType.String, fromDate);
                dataBase.addInParameter(dbCommand, "@toDt", DbType.String, toDate);
                if (strSecID.ToLower() != "#all")
                {
                    dataBase.addInParameter(dbCommand, "@secId", DbType.String, strSecID);
                }
                // @vcTypeId is "#401" for type 1 and "#403" for type 0. For type 2 it is added
                // without a value; after the replacement above, the type 2 query text no longer
                // contains @vcTypeId.
                if (provType == 1)
                {
                    dataBase.addInParameter(dbCommand, "@vcTypeId", DbType.String, "#401");
                }
                else if (provType == 0)
                {
                    dataBase.addInParameter(dbCommand, "@vcTypeId", DbType.String, "#403");
                }
                else
                {
                    dataBase.addInParameter(dbCommand, "@vcTypeId", DbType.String);
                }

                
                dataBase.FillDataset(dbCommand, ds1, "ProvTrDet");
                return ds1;
            }
        }
        public DataSet getClStockAcList()
        {
            // Lists accounts whose AcActId is '#STOCKINHAND', with their tree and print-order
            // columns.
            string strSql = "SELECT AcMastId, Account, Type, AcParentId, Pname, PrintOrder, Accountk " +
                " FROM Account WHERE AcActId ='#STOCKINHAND'";
            DataSet ds;
            DataBase dataBase = new DataBase(this._loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(dbConnection, CommandType.Text, strSql);
            }
            return ds;
        }

        public string getTopFinYr()
        {
            // Returns the highest yearstartyr plus one, as text. It returns an empty string when
            // the table is empty, because MAX then gives NULL.
            string strSql = "select MAX(yearstartyr)+1 from Trig_CurAc " + Common.Settings.dbNoLockString;
            object objResult;
            DataBase dataBase = new DataBase(this._loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                objResult = dataBase.ExecuteScalar(dbConnection, CommandType.Text, strSql);
            }
            if (objResult == null || objResult == DBNull.Value)
            { return string.Empty; }
            else
            {
                return objResult.ToString();
            }
        }

        public DataSet getYwiseEmptyDS()
        {
            DataSet ds;
            DataBase dataBase = new DataBase(this._loginModel);
            // Despite the method's name, "where 1=1" loads every row in ywise.
            string strSql = "Select * from Ywise  where 1=1 ";
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(dbConnection, CommandType.Text, strSql);
            }
            // The table is renamed "ywise" and keyed on ywiseid, so rows can be found by key, for
            // example with Rows.Find.
            ds.Tables[0].TableName = "ywise";
            ds.Tables["ywise"].PrimaryKey = new DataColumn[] { ds.Tables["ywise"].Columns["ywiseid"] };

            return ds;
        }


        /// <summary>
        /// Deletes every ywise row for the location and year-end date inside the caller's
        /// transaction. Single quotes in both values are doubled before they are placed in the SQL
        /// text.
        /// </summary>
        public void DeleteYwisebyLocid(string strYrEndDt, string strLocID, IDbTransaction tran)
        {
            DataBase dataBase = new DataBase(this._loginModel);
            string strSql = " delete from ywise  where locid= '" + strLocID.Replace("'", "''") + "' and dt='" + strYrEndDt.Replace("'", "''") + "'";
            dataBase.ExecuteNonQuery(tran,CommandType.Text, strSql);
        }

        /// <summary>
        /// Get Ho Book Begin Date and local branch's Bookbegin date. 
        /// </summary>
        /// <param name="strLocID"></param>
        /// <returns></returns>
        public string getHoBookBeginDt(string strLocID)
        {
            //return hobookbegin date
            LocDB locDb = new LocDB(_loginModel);
            string strHoLocId = locDb.getHoLocID();
            string HoLocbegindt = string.Empty;
            string BrLocbegindt = string.Empty;
            DataSet locDs;
            if (strHoLocId != string.Empty)
            {
                locDs = locDb.getByID(strHoLocId, null);
                if (locDs.Tables[0].Rows.Count > 0 && locDs.Tables[0].Rows[0]["bookBeginDt"] != null)
                {
                    HoLocbegindt = Common.Utility.CleanDate(locDs.Tables[0].Rows[0]["bookBeginDt"].ToString());
                }
            }
            if (strHoLocId == strLocID) return HoLocbegindt;
            locDs = locDb.getByID(strLocID, null);
            if (strHoLocId == string.Empty)
            {

                return Common.Utility.CleanDate(locDs.Tables[0].Rows[0]["bookBeginDt"].ToString());
            }
            if (locDs.Tables[0].Rows.Count == 0) return HoLocbegindt;
            BrLocbegindt = Common.Utility.CleanDate(locDs.Tables[0].Rows[0]["bookBeginDt"].ToString());
            // For example, an HO date later than the branch date returns the branch date; equal
            // dates return the HO date.
            if (DateTime.Parse(HoLocbegindt) > DateTime.Parse(BrLocbegindt)) return BrLocbegindt;
            return HoLocbegindt;
        }
    }
}
