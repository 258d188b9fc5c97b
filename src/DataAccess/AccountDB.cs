/*
 * Builds SQL text for account ledgers, balances and daily voucher summaries, runs it through
 * DataBase, and returns either a DataSet or a single decimal. Most query methods first pass their
 * quoted scalar arguments through EscapeSql. They then splice those values, plus any
 * caller-supplied predicate or ORDER BY text, into a SELECT, execute it on a connection held in a
 * using block, and return the DataSet after that connection is disposed. Overloads without a
 * year-start argument read it from the login's location model and forward to the full version.
 * Where a method tests for it, the literal "#ALL" for a location or section means that column is
 * not filtered. getAcMastType fills a DataSet the caller passes in, and postOrder writes a DataSet
 * back inside a transaction.
 */
namespace DataAccess
{
    using System;
    using System.Linq;
    using System.Data;
    using Common;
    using Microsoft.Practices.EnterpriseLibrary.Data;

    public partial class AccountDB
    {
        /// <summary>
        /// Doubles every single quote so the value can sit between single quotes in the SQL text
        /// without ending the literal, e.g. a'b becomes a''b. Null stays null, and a null
        /// concatenated into the query text adds nothing to it.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region query Calls
        /// <summary>
        /// Lists accounts whose parent is strParentId or whose parent's parent is strParentId, so
        /// exactly two levels are covered. For example, if group G has parent P and account X sits
        /// under G, then X is returned for P. Each row carries the parent group's names, the
        /// closing balance BAL and the record count RecNo from the database functions. Rows whose
        /// closing balance is zero are dropped, and the rest are ordered by Pname.
        /// </summary>
        public DataSet getAcGroupLedger(string toDate, string strLocation, string strSubLocation, string strParentId, string condiString, string orderSting, string strYearStartDt)
        {
            DataBase DB = new DataBase(this._loginModel);

            // Only these five values go through EscapeSql, because they are the ones placed inside
            // quoted literals below.
            toDate = EscapeSql(toDate);
            strLocation = EscapeSql(strLocation);
            strSubLocation = EscapeSql(strSubLocation);
            strParentId = EscapeSql(strParentId);
            strYearStartDt = EscapeSql(strYearStartDt);

            // AcClBal is called twice with the same arguments: once for the BAL column, and again
            // in the WHERE clause, because a SELECT alias cannot be referenced in WHERE.
            string strQuery = "SELECT" +
                                " AccountGrp.Account As AcParentName,Account.AcParentId," +
                                " Account.Pfix," +
                                " Account.Account,Account.AccountK,Account.AcMastId,Account.Type,Account.Pname," +
                                " AccountGrp.AccountK As AcParentNameK, " +
                                " ISNULL(" + Settings.dbFuncPfix + "AcClBal(Account.AcmastId,'" + toDate + "','" + strYearStartDt + "','" + strLocation + "','" + strSubLocation + "' ),0) AS BAL ,"+
                                " ISNULL(" + Settings.dbFuncPfix + "RecCount(Account.AcmastId,'" + toDate + "','" + strLocation + "','" + strSubLocation + "' ),0) AS RecNo "+
                              " from" +
                                " Account "+Settings.dbNoLockString+" inner join AccountGrp " + Settings.dbNoLockString + " on Account.AcParentId=AccountGrp.AcMastId" +
                              " where " +
                                " (Account.AcParentId='" + strParentId + "' or  account.Acparentid in( select  acmastid  from accountgrp where acparentid = '" + strParentId + "'))" +
                              " AND ISNULL(" + Settings.dbFuncPfix + "AcClBal(Account.AcmastId,'" + toDate + "','" + strYearStartDt + "','" + strLocation + "','" + strSubLocation + "' ),0) <> 0 " +
                              " Order By Account.Pname";

            string sql = strQuery;

            DataSet ds;
            using (IDbConnection cn = DB.GetConnection())
            {

                ds = DB.ExecuteDataset(cn, CommandType.Text, sql);
            }
            return ds;
        }
        /// <summary>
        /// Uses the year start of the logged-in location, then forwards to the full overload.
        /// </summary>
        public DataSet getMultiAcGroupLedger(string toDate, string strLocID, string strSecID, string condiString, string orderSting)
        {
            return getMultiAcGroupLedger(toDate, strLocID, strSecID, condiString, orderSting, _loginModel.LocModel.yearStartDt);
        }
        /// <summary>
        /// Same columns as getAcGroupLedger plus AcSuperId, but the account selection comes
        /// entirely from condiString. That string is inserted as written ahead of the non-zero
        /// balance test, so it must be a complete SQL boolean expression over the Account or
        /// AccountGrp columns.
        /// </summary>
        public DataSet getMultiAcGroupLedger(string toDate, string strLocID, string strSecID, string condiString, string orderSting, string strYearStartDt)
        {
            DataBase DB = new DataBase(this._loginModel);

            toDate = EscapeSql(toDate);
            strLocID = EscapeSql(strLocID);
            strSecID = EscapeSql(strSecID);
            strYearStartDt = EscapeSql(strYearStartDt);

            // The balance function receives strLocID and strSecID unchanged, including "#ALL";
            // this method does no "#ALL" check of its own.
            string strQuery = "SELECT" +
                                " AccountGrp.Account As AcParentName,AccountGrp.AccountK As AcParentNameK,Account.Pfix,Account.AcParentId,Account.AcSuperId, Account.Account,Account.AccountK,Account.AcMastId,Account.Type,Account.Pname," +
                                " ISNULL(" + Settings.dbFuncPfix + "AcClBal(Account.AcmastId,'" + toDate + "','" + strYearStartDt + "','" + strLocID + "','" + strSecID + "' ),0) AS BAL ," +
                                " ISNULL(" + Settings.dbFuncPfix + "RecCount(Account.AcmastId,'" + toDate + "','" + strLocID + "','" + strSecID + "' ),0) AS RecNo "+
                              " from" +
                                " Account " + Settings.dbNoLockString + " inner join AccountGrp " + Settings.dbNoLockString + " on Account.AcParentId=AccountGrp.AcMastId" +
                              " Where " +
                                " " + condiString + " AND ISNULL(" + Settings.dbFuncPfix + "AcClBal(Account.AcmastId,'" + toDate + "','" + strYearStartDt + "','" + strLocID + "','" + strSecID + "' ),0) <> 0 " +
                              " Order By Account.Pname";

            string sql = strQuery;

            DataSet ds;
            using (IDbConnection cn = DB.GetConnection())
            {

                ds = DB.ExecuteDataset(cn, CommandType.Text, sql);
            }
            return ds;
        }
        /// <summary>
        /// Returns one row per location and account for accounts directly under acparentID. Each
        /// row holds the balance up to todate, computed as credits minus debits from AcSum; for
        /// example, CR 500 and DR 200 give BAL 300.
        /// </summary>
        public DataSet getGroupLedgerLocWise(string todate, string acparentID)
        {
            todate = EscapeSql(todate);
            acparentID = EscapeSql(acparentID);

            // The derived table TOTCRDR totals AcSum per location and account, keeping only LocSec
            // rows with IsLoc = 1. The inner join back to Account drops accounts with no AcSum
            // rows, and the outer WHERE drops pairs whose net is zero. Rows are ordered by
            // location, then group, then account.
            string strQuery = "SELECT " +
                                " TOTCRDR.locsecid,TOTCRDR.LocSecName,TOTCRDR.BrPfix, AccountGrp.Pname As AcParentPname,AccountGrp.Account AS AcparentName, AccountGrp.Accountk AS AcparentNameK," +
                                " Account.AcParentId,Account.AcMastId , Account.Account ,Account.Accountk ,Account.Pname," +
                                " ISNULL(TOTCRDR.CR,0) - ISNULL(TOTCRDR.DR,0) As BAL " +
                                " FROM" +
                                " account " + Settings.dbNoLockString + " INNER JOIN AccountGrp "+Settings.dbNoLockString+" ON Account.AcParentId = AccountGrp.AcMastId" +
                                " INNER JOIN " +
                                        " ( SELECT locsec.locsecid,locsec.Name As LocSecName,locsec.BrPfix,AcSum.ACMASTID,SUM(AcSum.CR) AS CR,SUM(AcSum.DR) AS DR " +
                                      " FROM AcSum " + Settings.dbNoLockString + " inner join  locsec " + Settings.dbNoLockString + " on acsum.locid=locsec.locSECid " +
                                              " inner join account " + Settings.dbNoLockString + " on acsum.acmastid = account.acmastid " +
                                      " WHERE locsec.IsLoc = 1 AND AcSum.Dt <='" + todate + "' AND ACCOUNT.ACPARENTID ='" + acparentID + "' GROUP BY locsec.locsecid,locsec.Name,locsec.BrPfix,acsum.AcmastId " +
                                      ") AS TOTCRDR" +
                                " ON Account.AcMastId = TOTCRDR.AcMastId" +
                                " WHERE ISNULL(TOTCRDR.CR,0) - ISNULL(TOTCRDR.DR,0) <> 0 " +
                                " ORDER BY " +
                                " TOTCRDR.locsecid,AccountGrp.Pname,Account.Pname";

            DataSet ds;
            DataBase DB = new DataBase(this._loginModel);
            using (IDbConnection cn = DB.GetConnection())
            {

                ds = DB.ExecuteDataset(cn, CommandType.Text, strQuery);
            }
            return ds;
        }
        /// <summary>
        /// Forwards to the full overload with the logged-in location's year start.
        /// </summary>
        public DataSet getGeneralLedger(string fromDate, string toDate, string strLocID, string strSecID, string condiString,string orderString,bool includecash)
        {
            return getGeneralLedger( fromDate,  toDate, strLocID,  strSecID,  condiString, orderString, includecash,_loginModel.LocModel.yearStartDt );
        }

        /// <summary>
        /// Builds a general ledger with one row per account and transaction date. The row carries
        /// the account's opening figures and that day's credit and debit totals. condiString is
        /// used in both subqueries, so it must be a predicate that only names Account columns; in
        /// the movement subquery Account is joined to AcSum.
        /// </summary>
        public DataSet getGeneralLedger(string fromDate, string toDate, string strLocID, string strSecID, string condiString,string orderString,bool includecash,string strYrStartDt)
        {
            DataBase DB = new DataBase(this._loginModel);

            fromDate = EscapeSql(fromDate);
            toDate = EscapeSql(toDate);
            strLocID = EscapeSql(strLocID);
            strSecID = EscapeSql(strSecID);
            strYrStartDt = EscapeSql(strYrStartDt);

            // TOTOPBAL has one row per account matching condiString, with the opening balance,
            // opening credit and opening debit as of fromDate, taken from the database functions.
            string TotOpBalRow = "(SELECT Account.AcMastId , Account.Account,Account.AccountK,Account.AcParentPrintOrder, Account.PrintOrder,Account.Pname ," +
                                        " ISNULL(" + Settings.dbFuncPfix + "AcOpBal(Account.AcmastId,'" + fromDate + "','" + strYrStartDt + "','" + strLocID + "','" + strSecID + "' ),0) AS OPBAL, " +
                                        " ISNULL(" + Settings.dbFuncPfix + "AcOpCr(Account.AcmastId,'" + fromDate + "','" + strYrStartDt + "','" + strLocID + "','" + strSecID + "' ),0) AS OPCR, " +
                                        " ISNULL(" + Settings.dbFuncPfix + "AcOpDr(Account.AcmastId,'" + fromDate + "','" + strYrStartDt + "','" + strLocID + "','" + strSecID + "' ),0) AS OPDr " +
                                " FROM Account " +Settings.dbNoLockString+" WHERE " + condiString;
            // When includecash is false, accounts whose AcActId is the cash marker are left out of
            // TOTOPBAL. Because the outer query starts from TOTOPBAL, their movements vanish too.
            if (!includecash)
            {
                TotOpBalRow += " AND Account.AcActId != '#ACACTCASH'"; 
            }
            TotOpBalRow += " ) as TOTOPBAL ";

            // TOTDRCR totals AcSum credits and debits per account per day between fromDate and
            // toDate inclusive. The month is kept alongside the date so callers can subtotal by
            // month.
            string TOTDrCrRow = "(SELECT AcSum.ACMASTID,AcSum.Dt,MONTH(AcSum.Dt) as Dtm, isnull(SUM(AcSum.CR),0) AS CR, ISNULL(SUM(AcSum.DR),0) AS DR " +
                                    " FROM AcSum " + Settings.dbNoLockString + " INNER JOIN Account " + Settings.dbNoLockString + " ON AcSum.AcMastId = Account.AcMastId" +
                                    " WHERE " + condiString + " AND AcSum.DT >='" + fromDate + "' AND AcSum.DT <= '" + toDate + "'";
                                 // "#ALL" is compared after escaping. It contains no quote, so
                                 // escaping cannot change it. For example, strLocID "#ALL" with
                                 // strSecID "S1" appends only the SecId filter.
                                 if (strLocID != "#ALL")
                                {
                                    TOTDrCrRow += " AND acsum.locid ='" + strLocID + "'";
                                }
                                 if (strSecID != "#ALL")
                                {
                                    TOTDrCrRow += " AND acsum.SecId ='" + strSecID + "'";
                                }

                          TOTDrCrRow += " GROUP BY acsum.AcmastId,AcSum.Dt,MONTH(AcSum.Dt) ) AS TOTDRCR ";

            // The left outer join keeps accounts with an opening balance but no movement. Such an
            // account gives one row with dt set to fromDate, Dtm set to fromDate's month, and cr
            // and dr set to 0. An account with movement on three days gives three rows, each
            // repeating the same OPBAL, OPDR and OPCR. The WHERE clause drops accounts with a zero
            // opening balance and no movement.
            string sql = "SELECT TOTOPBAL.AcMastId,TOTOPBAL.Account,TOTOPBAL.AccountK, TOTOPBAL.OPBAL,TOTOPBAL.OPDR,TOTOPBAL.OPCR, "+
                                " isnull(TOTDRCR.Dt,'" + fromDate + "') AS dt, isnull(TOTDRCR.cr,0) as cr,isnull(TOTDRCR.dr,0) as dr, isnull(TOTDRCR.Dtm,MONTH('" + fromDate + "')) AS Dtm "+
                            " from " + TotOpBalRow +
                            " LEFT OUTER JOIN " + TOTDrCrRow +
                            " ON " +
                            " TOTOPBAL.AcMastId = TOTDRCR.AcMastId " +
                            " WHERE ((TOTOPBAL.OPBAL<>0 OR isnull(TOTDRCR.cr,0) <> 0 OR isnull(TOTDRCR.dr,0)<>0) )" + 
                            " ORDER BY TOTOPBAL.Pname,TOTDRCR.DT ";
            DataSet ds;

            using (IDbConnection cn = DB.GetConnection())
            {

                ds = DB.ExecuteDataset(cn, CommandType.Text, sql);
            }

            return ds;
        }
        /// <summary>
        /// Treats a set of accounts as one ledger. strAcmastIDInString is placed as written inside
        /// IN (...), so the caller supplies the comma-separated, already-quoted id list. The
        /// opening balance is summed across the whole set, and movements are grouped by the
        /// accounts' AcparentName and date.
        /// </summary>
        public DataSet getGeneralLedgerGroupAsLedger(string fromDate, string toDate, string strLocID, string strSecID, string strAcmastIDInString, string orderString, bool includecash, string strYrStartDt)
        {
            DataBase DB = new DataBase(this._loginModel);

            fromDate = EscapeSql(fromDate);
            toDate = EscapeSql(toDate);
            strLocID = EscapeSql(strLocID);
            strSecID = EscapeSql(strSecID);
            strYrStartDt = EscapeSql(strYrStartDt);

            // TOTOPBAL is a single row holding the combined opening balance of every listed
            // account.
            string TotOpBalRow = "(SELECT sum( ISNULL(" + Settings.dbFuncPfix + "AcOpBal(Account.AcmastId,'" + fromDate + "','" + strYrStartDt + "','" + strLocID + "','" + strSecID + "' ),0)) AS OPBAL  FROM Account " + Settings.dbNoLockString +" WHERE Account.acmastid in( " + strAcmastIDInString + ")";

            TotOpBalRow += " ) as TOTOPBAL ";


            string TOTDrCrRow = "(SELECT  Account.AcparentName,AcSum.Dt,MONTH(AcSum.Dt) as Dtm, isnull(SUM(AcSum.CR),0) AS CR, ISNULL(SUM(AcSum.DR),0) AS DR " +
                                    " FROM AcSum " + Settings.dbNoLockString + " INNER JOIN Account " + Settings.dbNoLockString + " ON AcSum.AcMastId = Account.AcMastId" +
                                    " WHERE Account.AcmastID In(" + strAcmastIDInString + ") AND AcSum.DT >='" + fromDate + "' AND AcSum.DT <= '" + toDate + "'";
            if (strLocID != "#ALL")
            {
                TOTDrCrRow += " AND acsum.locid ='" + strLocID + "'";
            }
            if (strSecID != "#ALL")
            {
                TOTDrCrRow += " AND acsum.SecId ='" + strSecID + "'";
            }

            // Grouping by AcparentName rather than AcMastId merges all listed accounts that share
            // a parent name into one movement line per day.
            TOTDrCrRow += " GROUP BY  Account.AcparentName,AcSum.Dt,MONTH(AcSum.Dt) ) AS TOTDRCR ";

            // Joining on 1 = 1 pairs the single TOTOPBAL row with every movement row, so each row
            // repeats the same OPBAL. If there are no movements, one row remains: AcparentName is
            // null, dt is fromDate, and cr and dr are 0.
            string sql = "SELECT TOTDRCR.AcparentName,TOTOPBAL.OPBAL , " +
                                " isnull(TOTDRCR.Dt,'" + fromDate + "') AS dt, isnull(TOTDRCR.cr,0) as cr,isnull(TOTDRCR.dr,0) as dr, isnull(TOTDRCR.Dtm,MONTH('" + fromDate + "')) AS Dtm " +
                            " from " + TotOpBalRow +
                            " LEFT OUTER JOIN " + TOTDrCrRow +
                            " ON " +
                            " 1 = 1 " +
                            " ORDER BY TOTDRCR.DT ";
            DataSet ds;

            using (IDbConnection cn = DB.GetConnection())
            {

                ds = DB.ExecuteDataset(cn, CommandType.Text, sql);
            }

            return ds;
        }
        /// <summary>
        /// Forwards to the full overload with the logged-in location's year start.
        /// </summary>
        public decimal getOpBalByActId(string strActId, string strDate, string strLocation, string strSubLocation)
        {
            return getOpBalByActId( strActId,  strDate,  strLocation,  strSubLocation, _loginModel.LocModel.yearStartDt);
        }

        /// <summary>
        /// Returns the opening balance as of strDate, summed over every active account (T = 0 and R
        /// = 0) whose ACACTID equals strActId. Escaped date, year start, location and section are
        /// packed into one argument string for the database function.
        /// </summary>
        public decimal getOpBalByActId(string strActId, string strDate, string strLocation, string strSubLocation,string strYrStartDt)
        {
            DataBase DB = new DataBase(this._loginModel);

            string parameters = "'" + EscapeSql(strDate) + "','" + EscapeSql(strYrStartDt) + "','" + EscapeSql(strLocation) + "','" + EscapeSql(strSubLocation) + "'";

            string sql = "SELECT isnull(" + Settings.dbFuncPfix + "AcOpBal(account.acmastid," + parameters + " ),0) as bal " +
                                " from Account " + Settings.dbNoLockString + " WHERE Account.ACACTID = '" + EscapeSql(strActId) + "' AND Account.T = 0 AND Account.R = 0 ";

            DataSet ds;

            using (IDbConnection cn = DB.GetConnection())
            {

                ds = DB.ExecuteDataset(cn, CommandType.Text, sql);
            }

            // Compute adds up only the non-zero bal rows. When no account matches, or all balances
            // are zero, it yields DBNull, and the method returns 0. With balances 150, 0 and -50
            // the result is 100.
            object sObj = ds.Tables[0].Compute("Sum(bal)", "bal <> 0");
            return (sObj == null || sObj == System.DBNull.Value ? 0 : decimal.Parse(sObj.ToString()));
        }
        /// <summary>
        /// Same as getOpBalByActId, but calls the AcOpBalold database function instead of AcOpBal.
        /// </summary>
        public decimal getOpBalByActIdOldData(string strActId, string strDate, string strLocation, string strSubLocation, string strYrStartDt)
        {
            DataBase DB = new DataBase(this._loginModel);

            string parameters = "'" + EscapeSql(strDate) + "','" + EscapeSql(strYrStartDt) + "','" + EscapeSql(strLocation) + "','" + EscapeSql(strSubLocation) + "'";

            string sql = "SELECT isnull(" + Settings.dbFuncPfix + "AcOpBalold(account.acmastid," + parameters + " ),0) as bal " +
                                " from Account " + Settings.dbNoLockString + " WHERE Account.ACACTID = '" + EscapeSql(strActId) + "' AND Account.T = 0 AND Account.R = 0 ";

            DataSet ds;

            using (IDbConnection cn = DB.GetConnection())
            {

                ds = DB.ExecuteDataset(cn, CommandType.Text, sql);
            }

            object sObj = ds.Tables[0].Compute("Sum(bal)", "bal <> 0");
            return (sObj == null || sObj == System.DBNull.Value ? 0 : decimal.Parse(sObj.ToString()));
        }

        /// <summary>
        /// Forwards to the full overload with the logged-in location's year start.
        /// </summary>
        public decimal getClBalByActId(string strActId, string strDate, string strLocation, string strSubLocation)
        {
            return getClBalByActId( strActId,  strDate,  strLocation,  strSubLocation, _loginModel.LocModel.yearStartDt);
        }

        /// <summary>
        /// Closing-balance counterpart of getOpBalByActId. It sums AcClBal over the active accounts
        /// with the given ACACTID and returns 0 when there is nothing non-zero to add.
        /// </summary>
        public decimal getClBalByActId(string strActId, string strDate, string strLocation, string strSubLocation, string strYrStartDt)
        {
            DataBase DB = new DataBase(this._loginModel);

            string parameters = "'" + EscapeSql(strDate) + "','" + EscapeSql(strYrStartDt) + "','" + EscapeSql(strLocation) + "','" + EscapeSql(strSubLocation) + "'";

            string sql = "SELECT isnull(" + Settings.dbFuncPfix + "AcClBal (account.acmastid," + parameters + " ),0) as bal " +
                                " from Account " + Settings.dbNoLockString + " WHERE Account.ACACTID = '" + EscapeSql(strActId) + "' AND Account.T = 0 AND Account.R = 0 ";

            DataSet ds;

            using (IDbConnection cn = DB.GetConnection())
            {

                ds = DB.ExecuteDataset(cn, CommandType.Text, sql);
            }

            object sObj = ds.Tables[0].Compute("Sum(bal)", "bal <> 0");
            return (sObj == null || sObj == System.DBNull.Value ? 0 : decimal.Parse(sObj.ToString()));
        }
        /// <summary>
        /// Produces one row per bill date between fromDate and toDate. Each row splits voucher
        /// amounts into cash and adjustment columns. A voucher line whose DescAcMast account has
        /// the cash ACACTID counts toward CR or DR. Any other line, including one with no
        /// DescACMast match, counts toward AJCR or AJDR.
        /// </summary>
        public DataSet getTranSactionSummary(string fromDate, string toDate, string strLocation, string strSubLocation, string condiString, string orderString)
        {
            DataBase DB = new DataBase(this._loginModel);
            fromDate = EscapeSql(fromDate);
            toDate = EscapeSql(toDate);
            // Starting from 1=1 lets each optional location or section filter be appended with
            // AND. The result is always a valid predicate even when both arguments are "#ALL".
            string condi = "1=1";
            if (strLocation != "#ALL")
            {
                condi += " AND voucher.LOCID ='" + EscapeSql(strLocation) + "'";
            }
            if (strSubLocation != "#ALL")
            {
                condi += " AND voucher.SECID ='" + EscapeSql(strSubLocation) + "'";
            }
            // The CASE compares DescACMast.ACACTID; when the left join finds no row, that value is
            // NULL and matches no WHEN, so the ELSE branch puts the amount into the adjustment
            // columns. Lines posted to the cash account itself are excluded by the ISNULL test in
            // WHERE.
            string strQuery = "SELECT Billmast.DT, " +
                      "SUM(CASE DescACMast.ACACTID WHEN '#ACACTCASH' THEN voucher.Cr ELSE 0.00 END) as CR,  " +
                      "SUM(CASE DescACMast.ACACTID WHEN '#ACACTCASH' THEN 0.00 ELSE voucher.Cr END) as AJCR, " +
                      "SUM(CASE DescACMast.ACACTID WHEN '#ACACTCASH' THEN voucher.Dr ELSE 0.00 END) as DR , " +
                      " SUM(CASE DescACMast.ACACTID WHEN '#ACACTCASH' THEN 0.00 ELSE voucher.Dr END) as AJDR " +
                      " from Billmast " + Settings.dbNoLockString + " INNER JOIN voucher " + Settings.dbNoLockString + " ON Billmast.BillmastId = Voucher.BillmastId" +
                      " INNER JOIN Account " + Settings.dbNoLockString + "  ON voucher.acmastid = Account.Acmastid and Account.R = 0 " +
                      " LEFT OUTER JOIN DescACMast " + Settings.dbNoLockString + " on VOUCHER.DescAcMastId = DescACMast.ACMASTID AND DescACMast.R = 0 " +
                      " WHERE ISNULL(ACCOUNT.ACACTID,'') != '#ACACTCASH' AND  Billmast.R = 0 AND Billmast.T = 0 AND voucher.R = 0 AND voucher.T = 0 AND " +
                      " Voucher.Dt >='" + fromDate + "' AND Voucher.Dt<='" + toDate + "' AND " + condi +
                      " GROUP BY Billmast.dt ORDER BY Billmast.Dt";

            DataSet ds;

            using (IDbConnection cn = DB.GetConnection())
            {

                ds = DB.ExecuteDataset(cn, CommandType.Text, strQuery);
            }
            return ds;
        }
        /// <summary>
        /// Same cash versus adjustment split as getTranSactionSummary, but totalled per account
        /// over the whole date range. Rows are ordered by the parent group's print order, then the
        /// account's print order. The left join to accountgrp keeps accounts that have no active
        /// group row.
        /// </summary>
        public DataSet getAcDailyTransaction(string fromDate, string toDate, string strLocation, string strSubLocation, string condiString, string orderString)
        {
            DataBase DB = new DataBase(this._loginModel);
            fromDate = EscapeSql(fromDate);
            toDate = EscapeSql(toDate);
            string condi = "1=1";
            if (strLocation != "#ALL")
            {
                condi += " AND voucher.LOCID ='" + EscapeSql(strLocation) + "'";
            }
            if (strSubLocation != "#ALL")
            {
                condi += " AND voucher.SECID ='" + EscapeSql(strSubLocation) + "'";
            }




            string strQuery = " SELECT voucher.ACMASTID,Account.ACCOUNT,Account.AccountK,Account.PRINTORDER,accountgrp.PRINTORDER, " +
                              " SUM(CASE DescACMast.ACACTID WHEN '#ACACTCASH' THEN voucher.Cr ELSE 0.00 END) as CR, " +
                              " SUM(CASE DescACMast.ACACTID WHEN '#ACACTCASH' THEN 0.00 ELSE voucher.Cr END) as AJCR, " +
                              " SUM(CASE DescACMast.ACACTID WHEN '#ACACTCASH' THEN voucher.Dr ELSE 0.00 END) as DR , " +
                              " SUM(CASE DescACMast.ACACTID WHEN '#ACACTCASH' THEN 0.00 ELSE voucher.Dr END) as AJDR " +
                              " from voucher " + Settings.dbNoLockString + " INNER JOIN Account " + Settings.dbNoLockString + "  ON voucher.acmastid = Account.Acmastid and Account.R = 0 " +
                              " LEFT OUTER JOIN DescACMast " + Settings.dbNoLockString + "  on VOUCHER.DescAcMastId = DescACMast.ACMASTID AND DescACMast.R = 0" +
                              " LEFT JOIN accountgrp " + Settings.dbNoLockString + "  on Account.AcparentId = accountgrp.acmastid AND accountgrp.R = 0 " +
                              " WHERE ISNULL(ACCOUNT.ACACTID,'') != '#ACACTCASH'  AND voucher.R = 0 AND voucher.T = 0 AND " +
                              " Voucher.Dt >='" + fromDate + "' AND Voucher.Dt<='" + toDate + "' AND " + condi +
                              " GROUP BY voucher.acmastId,Account.Account,Account.AccountK,accountgrp.printorder,Account.PrintOrder  ORDER BY accountgrp.printorder,Account.PrintOrder";

            DataSet ds;

            using (IDbConnection cn = DB.GetConnection())
            {

                ds = DB.ExecuteDataset(cn, CommandType.Text, strQuery);
            }

            return ds;
        }

        /// <summary>
        /// Returns one row per bill (Billmast) in the date range, with voucher totals and display
        /// names for its account, control head, sub-account, party, narration, voucher type,
        /// location and section. condiString is applied inside the derived table, so it may refer
        /// to BILLMAST and VOUCHER columns.
        /// </summary>
        public DataSet getVchWiseDailyTransaction(string fromDate, string toDate, string strLocation, string strSubLocation, string condiString, string orderString)
        {
            fromDate = EscapeSql(fromDate);
            toDate = EscapeSql(toDate);
            // The location and section filters test Billmast columns here, not voucher columns as
            // in the two summary methods above.
            string condi = "1=1";
            if (strLocation != "#ALL")
            {
                condi += " AND Billmast.LOCID ='" + EscapeSql(strLocation) + "'";
            }
            if (strSubLocation != "#ALL")
            {
                condi += " AND Billmast.SECID ='" + EscapeSql(strSubLocation) + "'";
            }

            // The outer query only sees the derived table under alias A. So a caller's ORDER BY is
            // upper-cased and BILLMAST is rewritten to A; for example "Billmast.Dt,Billmast.VcNo"
            // becomes "A.DT,A.VCNO". A null orderString falls back to type, date, prefix, number
            // and suffix.
            if (orderString == null)
            {
                orderString = "A.VCTYPESUBID,A.DT,A.PFIX,A.VCNO,A.SFIX ";
            }
            else
            {
                orderString = orderString.ToUpper();
                orderString = orderString.Replace("BILLMAST","A");
            }

            string nolock = Settings.dbNoLockString;
            // The inner query sums each bill's voucher debits and credits and takes the MAX
            // account, head and sub-account ids, so each bill is described by one account. Voucher
            // lines for account '#IS' are excluded before grouping. PARTICULARS joins the account
            // prefix with the bill address name, falling back to the sub-account name when no
            // BILLADD row exists.
            string strQuery = "SELECT A.LOCID,A.SECID,A.DT,A.BILLMASTID,A.SFIX,A.VCNO,A.PFIX,A.BILLNO,A.MID, " +
                              "A.DR,A.CR,A.REFNO, " +
                              " ISNULL(ACCOUNT.ACCOUNT,'') AS ACCOUNT, ISNULL(ACCOUNT.PFIX,'') AS ACPFIX, " +
                              " ISNULL(ACHEAD.PFIX,'') AS ACHEADPFIX,ISNULL(ACHEAD.ACCOUNT,'') AS CTRLACCOUNT, " +
                              " ISNULL(ACSUB.ACCOUNT,'') AS SUBNO,ISNULL(ACSUB.SHORTAC,'') AS SHORTAC, " +
                              " ISNULL(ACSUB.NAME,' ') AS NAME, ISNULL(BILLADD.NAME,' ') AS BILLPARTYNAME," +
                              " ISNULL(NARRATION.NARRATION,' ') AS NARRATION,NOMAST.ABRV ," +
                              " ISNULL(ACCOUNT.PFIX,'')+'-'+case when BILLADD.NAME IS null then ISNULL(ACSUB.NAME,'') else BILLADD.NAME END AS PARTICULARS, " +
                              " VoucherBillType.Name AS VcSubName,VoucherBillType.Pfix As VcSubPfix," +
                              " LOCSEC.NAME AS LOCNAME,LOCSEC_A.NAME AS SECNAME " +
                              " from (" +
                                " SELECT BILLMAST.LOCID,BILLMAST.SECID,BILLMAST.NOMASTID,BILLMAST.BILLMASTID,BILLMAST.DT,BILLMAST.PFIX,BILLMAST.VCNO,BILLMAST.SFIX,BILLMAST.BILLNO,BILLMAST.REFNO," +
                                " BILLMAST.VCTYPESUBID,BILLMAST.MID," +
                                " SUM(VOUCHER.CR) AS CR,SUM(VOUCHER.DR) AS DR, MAX(VOUCHER.ACMASTID) AS ACMASTID, MAX(VOUCHER.ACHEADID) AS ACHEADID,MAX(VOUCHER.ACSUBID) AS ACSUBID "+
                                " from Billmast " + nolock + " INNER JOIN VOUCHER " + nolock + " ON BILLMAST.BILLMASTID = VOUCHER.BILLMASTID AND VOUCHER.R = 0 " +
                                " WHERE BILLMAST.T = 0 AND BILLMAST.R = 0 AND " + condiString + " AND " + condi +
                                " AND  BILLMAST.DT >='" + fromDate + "' AND BILLMAST.DT <='" + toDate + "' " +
                                " AND VOUCHER.ACMASTID NOT IN('#IS') " +
                                " GROUP BY BILLMAST.BILLMASTID, BILLMAST.PFIX,BILLMAST.VCNO,BILLMAST.SFIX,BILLMAST.BILLNO,BILLMAST.VCTYPESUBID,BILLMAST.DT, BILLMAST.MID,BILLMAST.REFNO," +
                                " BILLMAST.NOMASTID,BILLMAST.LOCID,BILLMAST.SECID" +
                               " ) AS A " +
                              " LEFT JOIN BILLADD " + nolock + " ON A.BILLMASTID = BILLADD.BILLMASTID AND BILLADD.R = 0 " +
                              " LEFT JOIN NARRATION " + nolock + " ON A.BILLMASTID = NARRATION.BILLMASTID AND NARRATION.R = 0 " +
                              " INNER JOIN ACCOUNT " + nolock + " ON A.ACMASTID = ACCOUNT.ACMASTID  " +
                              " LEFT JOIN ACHEAD " + nolock + " ON A.ACHEADID = ACHEAD.ACMASTID " +
                              " LEFT JOIN ACSUB " + nolock + " ON A.ACSUBID = ACSUB.ACMASTID " +
                              " INNER JOIN NOMAST " + nolock + " ON A.NOMASTID = NOMAST.NOMASTID " +
                               " INNER JOIN VoucherBillType " + nolock + " ON A.VCTYPESUBID = VoucherBillType.VoucherBillTypeiD" +
                              " INNER JOIN LOCSEC "+nolock+" ON A.LOCID = LOCSEC.LOCSECID AND LOCSEC.R = 0 " +
                              " INNER JOIN LOCSEC LOCSEC_A " + nolock + " ON A.SECID = LOCSEC_A.LOCSECID AND LOCSEC_A.R = 0" +
                              " ORDER BY " + orderString;

            DataSet ds;
            DataBase DB = new DataBase(this._loginModel);
            using (IDbConnection cn = DB.GetConnection())
            {

                ds = DB.ExecuteDataset(cn, CommandType.Text, strQuery);
            }

            return ds;
        }


        /// <summary>
        /// Returns the AcSum bal total per account per day between the two dates, ordered by date.
        /// condiString is appended as a further AcSum predicate, and "#ALL" skips the location or
        /// section filter.
        /// </summary>
        public DataSet getDayWiseTranbalList(string fromDt, string toDt, string locID, string secID, string condiString)
        {
            fromDt = EscapeSql(fromDt);
            toDt = EscapeSql(toDt);

            string strQuery = "SELECT ISNULL(SUM(bal),0) AS AMOUNT, Acmastid, dt FROM  AcSum " + Settings.dbNoLockString + " WHERE T = 0 AND Dt >='" + fromDt + "' AND Dt <='" + toDt + "' AND " + condiString;

            if (locID != "#ALL")
            {
                strQuery += " AND LOCID = '" + EscapeSql(locID) + "'";
            }
            if (secID != "#ALL")
            {
                strQuery += " AND SECID = '" + EscapeSql(secID) + "'";
            }

            strQuery += " GROUP BY Acmastid,dt ORDER BY dt";

            DataSet ds;
            DataBase DB = new DataBase(this._loginModel);
            using (IDbConnection cn = DB.GetConnection())
            {

                ds = DB.ExecuteDataset(cn, CommandType.Text, strQuery);
            }
            return ds;
        }


        /// <summary>
        /// Returns journal lines (one row per active voucher line) for bills that pass both caller
        /// predicates. Because BillExtra, Narration, LocSec, VoucherBillType and Nomast are
        /// inner-joined, a bill missing any of those rows is not returned. The default order lists
        /// lines by date, voucher number and voucher serial.
        /// </summary>
        public DataSet getJournalList(string filterCondiString, string dtCondiString, string orderString)
        {

            DataBase DB = new DataBase(this._loginModel);

            if (string.IsNullOrEmpty(orderString))
            {
            orderString = "Billmast.Dt,Billmast.Pfix,Billmast.Vcno,Billmast.Sfix,Voucher.SlNo ";
            }

            // The language test for AcSubK sits in the join condition rather than WHERE. A
            // sub-account without a row for the current language therefore still appears, with
            // NameK null.
            string sql = "SELECT"+
                            " Billmast.BillmastId, Billmast.Dt, Billmast.BillNo, voucher.Dr, voucher.Cr, voucher.Remark, " +
                            " Account.Account,Account.AccountK,AcHead.Pfix As CtrlAcPfix, AcSub.Account AS CtrlNo, "+
                            " AcSub.ShortAc,AcSub.Name, AcSub.Partymastid,AcSub.PartyNo,AcSub.PartyVcno, Narration.Narration," +
                            " VoucherBillType.Name AS VcSubName,VoucherBillType.Pfix As VcSubPfix,Nomast.Abrv , "+
                            " LocSec.Name As BrName,LocSec.BrPfix," +
                            " AcSubK.NameK " +
                          " FROM " +
                          " Billmast " + Settings.dbNoLockString + " INNER JOIN voucher " + Settings.dbNoLockString + " ON Billmast.BillmastId = voucher.BillMastId AND voucher.R = 0 " +
                          " INNER JOIN Account " + Settings.dbNoLockString + " ON voucher.AcmastId = Account.AcmastId " +
                          " INNER JOIN BillExtra " + Settings.dbNoLockString + " ON Billmast.BillmastId = BillExtra.BillmastId AND BillExtra.R = 0 " +
                          " INNER JOIN LocSec " + Settings.dbNoLockString + " ON Billmast.LocId = LocSec.LocSecId AND LocSec.R = 0 " +
                          " LEFT JOIN AcHead " + Settings.dbNoLockString + " ON voucher.AcHeadId = AcHead.acmastId " +
                          " LEFT JOIN AcSub " + Settings.dbNoLockString + " ON voucher.AcSubId = AcSub.AcMastId " +
                          " INNER JOIN Narration " + Settings.dbNoLockString + " ON Billmast.BillmastId = Narration.BillMastId AND Narration.R = 0 " +
                          " INNER JOIN VoucherBillType " + Settings.dbNoLockString + " ON Billmast.VcTypeSubId = VoucherBillType.VoucherBillTypeId" +
                          " INNER JOIN Nomast " + Settings.dbNoLockString + " ON Billmast.NomastId = Nomast.NomastId" +
                          " LEFT OUTER JOIN AcSubK " + Settings.dbNoLockString + " on Voucher.AcSubId = AcSubK.AcMastId " +
                          " AND AcSubK.Lang ='" + Settings.generalSetting.lang.Trim() + "'" +
                       " WHERE Billmast.T = 0 AND Billmast.R = 0 AND " + filterCondiString +
                       " AND " + dtCondiString + " ORDER BY " + orderString;

            DataSet ds;
            using (IDbConnection cn = DB.GetConnection())
            {
                ds = DB.ExecuteDataset(cn, CommandType.Text, sql);
            }
            return ds;
        }

        /// <summary>
        /// Fills the table named AcMast in the caller's DataSet with active AcMast rows of Type 1
        /// or 2, ordered by pname then Account. A null or empty acmastID returns all such rows;
        /// otherwise only that id is returned.
        /// </summary>
        public void getAcMastType(DataSet ds, string acmastID)
        {
            DataBase DB = new DataBase(this._loginModel);
            string sql = "SELECT * from AcMast " + Settings.dbNoLockString + " where AcMast.R=0 and AcMast.T=0 and (AcMast.Type=1  or AcMast.Type=2) ";

            if (acmastID != null && acmastID != string.Empty)
            {
                sql += " AND Acmast.acmastId ='" + EscapeSql(acmastID) + "'";
            }
            sql += " Order By pname,Account";
            using (IDbConnection cn = DB.GetConnection())
            {

                DB.FillDataset(cn, CommandType.Text, sql, ds, new string[] { "AcMast" });
            }
        }
        /// <summary>
        /// Prepares the DataSet through DB, then opens a ReadCommitted transaction and commits it.
        /// Rows are written only when entry is EntryOnly; for any other value the transaction
        /// commits with no update and true is still returned. Any exception is wrapped in a
        /// DALException that carries the DataSet.
        /// </summary>
        public bool postOrder(DataSet ds, EntryEnum entry)
        {
            try
            {
                DataBase DB = new DataBase(this._loginModel);
                DB.prepareDsForUpdationWithoutEDT(ds);

                using (IDbConnection cn = DB.GetConnection())
                {
                    IDbTransaction objTransaction = cn.BeginTransaction(IsolationLevel.ReadCommitted);

                    if (entry == EntryEnum.EntryOnly)
                    {
                        DB.UpdateDataset(ds, entry, objTransaction);
                    }

                    objTransaction.Commit();
                    return true;
                }
            }
            catch (Exception e)
            {
                throw new DALException("Updataion failure", e, ds);
            }
        }

        /// <summary>
        /// Picks the number-series id for a control head, from the most specific AcNoSec row
        /// available. An exact NoLocId and SecId match wins. Next comes a NoLocId-only match, then
        /// a row with NoLocId "#ALL". If none of these match, the first row's value is kept, and
        /// with no rows the result is an empty string.
        /// </summary>
        public string getNomastid(string acheadId, string NolocId, string secId)
        {
            string result = string.Empty;

            acheadId = EscapeSql(acheadId);
            NolocId = EscapeSql(NolocId);
            secId = EscapeSql(secId);

            string strQuery = "SELECT isnull(NomastId,'') AS NomastId,NoLocId,SecId FROM AcNoSec "+Settings.dbNoLockString+" WHERE Acmastid='" + acheadId + "' AND R=0 AND T=0 ";

            DataBase DB = new DataBase(this._loginModel);
            DataSet resultDs;
            using (IDbConnection cn = DB.GetConnection())
            {

                resultDs = DB.ExecuteDataset(cn, CommandType.Text, strQuery);
            }
            // Seeds the result with the first row's NomastId. isnull in the query turns a NULL
            // NomastId into an empty string, so this value is the fallback when none of the three
            // lookups below match.
            if (resultDs.Tables[0].Rows.Count > 0 && resultDs.Tables[0].Rows[0]["NomastId"] != null)
            {
                result = resultDs.Tables[0].Rows[0]["NomastId"].ToString();
            }

            
            // DataTable.Select filter expressions also escape a quote by doubling it. The values
            // already escaped for SQL therefore work here too. For example, with rows (L1,S1,N1),
            // (L1,S2,N2) and (#ALL,*,N3), asking for L1 and S2 returns N2, and asking for L9
            // returns N3.
            DataRow[] drs = resultDs.Tables[0].Select("NoLocId ='" + NolocId + "' AND SecId ='" + secId + "'");
            if (drs.Length != 0)
            {
                result = drs[0]["NomastId"].ToString();
            }
            else
            {
                drs = resultDs.Tables[0].Select("NoLocId ='" + NolocId + "'");
                if (drs.Length != 0)
                {
                    result = drs[0]["NomastId"].ToString();
                }
                else
                {
                    drs = resultDs.Tables[0].Select("NoLocId ='#ALL'");
                    if (drs.Length != 0)
                    {
                        result = drs[0]["NoMastId"].ToString();
                    }
                }
                    
            }

            return result;
        }
        
        #endregion
        /// <summary>
        /// Returns the acmastId of every active aclist row whose parent is ParentID; an unknown
        /// parent gives an empty table.
        /// </summary>
        public DataSet getAclistByParentID(string ParentID)
        {
            DataBase DB = new DataBase(this._loginModel);
            DataSet resultDs;
            string strQuery = "SELECT acmastId from aclist "+Settings.dbNoLockString+" WHERE Acparentid ='" + EscapeSql(ParentID) + "' and R=0 and T =0";
            using (IDbConnection cn = DB.GetConnection())
            {

                resultDs = DB.ExecuteDataset(cn, CommandType.Text, strQuery);
            }
            return resultDs;
        }


    }
}
