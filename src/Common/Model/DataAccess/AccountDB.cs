/*
 * Builds SQL text for account balance, ledger and record-count queries and runs it through a
 * DataBase wrapper created from _loginModel, returning either a DataSet or a single decimal or
 * string. Caller values are placed inside quoted literals after EscapeSqlValue doubles their
 * apostrophes. Common.Settings supplies the function-name prefix, the table hint string written
 * after each table name, and the ledger language. The value "#ALL" for a location or section id
 * drops that filter. Each method opens its own connection in a using block and disposes it once
 * the command returns, except that getTaxActID can run on a connection the caller passes in.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.Linq;
using Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace DataAccess
{
    public partial class AccountDB
    {
        /// <summary>
        /// Doubles each apostrophe so the value cannot close the surrounding quoted literal: O'Neil
        /// becomes O''Neil. Null comes back as null, and concatenating null in C# adds nothing, so
        /// the literal ends up as ''.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Returns one row per LocSec with R = 0 and T = 0, ordered by BrPfix. Each row's clBAL is
        /// the AcClBal function evaluated for that row's LocSecId, and ISNULL turns a null result
        /// into 0.
        /// </summary>
        public DataSet getSecWiseBalance(string acmastID, string yearstartdt, string toDt, string locid, string secID)
        {
            // Only the closing date goes through CleanDate; yearstartdt is embedded exactly as the
            // caller passes it.
            toDt = Common.Utility.CleanDate(toDt);
            string sqlCmdTxt = " SELECT LocSec.LocSecId, LocSec.name AS LocName, LocSec.BrPfix, LocSecK.Namek AS LocNameK, " + " ISNULL(" + Common.Settings.dbFuncPfix + "AcClBal('" + EscapeSqlValue(acmastID) + "','" + EscapeSqlValue(toDt) + "','" + EscapeSqlValue(yearstartdt) + "','" + EscapeSqlValue(locid) + "', LocSec.LocSecId  ),0) AS clBAL " + " FROM LocSec " + Common.Settings.dbNoLockString + " " + " INNER JOIN LocSecK " + Common.Settings.dbNoLockString + " ON LocSec.LocSecId = LocSecK.LocSecID " + " WHERE LocSec.R =0 AND LocSec.T = 0 ORDER BY LocSec.BrPfix";
            DataSet myDataSet;
            var database = new DataBase(_loginModel);
            using (var conn = database.GetConnection())
            {
                myDataSet = database.ExecuteDataset(conn, CommandType.Text, sqlCmdTxt);
            }
            return myDataSet;
        }
        /// <summary>
        /// Uses the year start date of the logged-in location from _loginModel.
        /// </summary>
        public DataSet getLocWiseRandDWithOp(string acmastID, string fdate, string tDate, string secID)
        {
            return getLocWiseRandDWithOp(acmastID, fdate, tDate, secID, _loginModel.LocModel.yearStartDt);
        }
        /// <summary>
        /// Returns one row per location (IsLoc = 1) with the opening balance at fdate and the
        /// summed CR and DR from AcSum between fdate and tDate, both dates included. The LEFT OUTER
        /// JOIN keeps locations that have no AcSum rows in the range, and ISNULL reports 0 for
        /// them.
        /// </summary>
        public DataSet getLocWiseRandDWithOp(string acmastID, string fdate, string tDate, string secID, string strYrStartDt)
        {
            string sqlCmdTxt = " SELECT LocSec.LocSecId, LocSec.name AS LocName, LocSec.BrPfix, LocSecK.Namek AS LocNameK, " +
                  " ISNULL(" + Common.Settings.dbFuncPfix + "AcOpBal('" + EscapeSqlValue(acmastID) + "','" + EscapeSqlValue(fdate) + "','" + EscapeSqlValue(strYrStartDt) + "',LocSec.LocSecId ,'" + EscapeSqlValue(secID) + "'),0) AS OPBAL, " +
                  " ISNULL(TOTCRDR.CR,0) AS CR,ISNULL(TOTCRDR.DR,0) AS DR" +
                  " FROM LocSec " + Common.Settings.dbNoLockString + " " +
                  " INNER JOIN LocSecK " + Common.Settings.dbNoLockString + " ON LocSec.LocSecId = LocSecK.LocSecID " +
                  " LEFT OUTER JOIN " +
                  " (SELECT AcSum.LocId,SUM(AcSum.CR) AS CR,SUM(AcSum.DR) AS DR " +
                  " FROM AcSum " + Common.Settings.dbNoLockString + " WHERE AcSum.AcmastId ='" + EscapeSqlValue(acmastID) + "' AND AcSum.DT >='" + EscapeSqlValue(fdate) + "' AND AcSum.DT <='" + EscapeSqlValue(tDate) + "'";
            // With "#ALL" the totals cover every section. The opening-balance call above still
            // receives secID unchanged, "#ALL" included.
            if (secID != "#ALL")
            {
                sqlCmdTxt = sqlCmdTxt + " AND AcSum.SecId ='" + EscapeSqlValue(secID) + "'";
            }
            // Grouping by LocId gives one CR/DR pair per location, which the join matches to
            // LocSec.LocSecId.
            sqlCmdTxt = sqlCmdTxt + " GROUP BY acsum.LocId) AS TOTCRDR ON LocSec.LocSecId = TOTCRDR.LocID " +
             " WHERE LocSec.IsLoc = 1 AND LocSec.R =0 AND LocSec.T = 0 ORDER BY LocSec.BrPfix";
            DataSet myDataSet;
            var database = new DataBase(_loginModel);
            using (var conn = database.GetConnection())
            {
                myDataSet = database.ExecuteDataset(conn, CommandType.Text, sqlCmdTxt);
            }
            return myDataSet;
        }
        /// <summary>
        /// Section-wise version: the AcSum totals are grouped by SecId and joined to
        /// LocSec.LocSecId, so each LocSec row also stands for a section here. The IsLoc filter is
        /// absent, so every LocSec row with R = 0 and T = 0 is returned.
        /// </summary>
        public DataSet getSecWiseRandDWithOp(string acmastID, string yearstartdt, string fdate, string tDate, string locid, string secID)
        {
            string sqlCmdTxt = " SELECT LocSec.LocSecId, LocSec.name AS LocName, LocSec.BrPfix, LocSecK.Namek AS LocNameK, " +
                  " ISNULL(" + Common.Settings.dbFuncPfix + "AcOpBal('" + EscapeSqlValue(acmastID) + "','" + EscapeSqlValue(fdate) + "','" + EscapeSqlValue(yearstartdt) + "','" + EscapeSqlValue(locid) + "', LocSec.LocSecId  ),0) AS OPBAL, " +
                  " ISNULL(TOTCRDR.CR,0) AS CR,ISNULL(TOTCRDR.DR,0) AS DR" +
                  " FROM LocSec " + Common.Settings.dbNoLockString + " " +
                  " INNER JOIN LocSecK " + Common.Settings.dbNoLockString + " ON LocSec.LocSecId = LocSecK.LocSecID " +
                  " LEFT OUTER JOIN " +
                  " (SELECT AcSum.secid,SUM(AcSum.CR) AS CR,SUM(AcSum.DR) AS DR " +
                  " FROM AcSum " + Common.Settings.dbNoLockString + " WHERE AcSum.AcmastId ='" + EscapeSqlValue(acmastID) + "' AND AcSum.DT >='" + EscapeSqlValue(fdate) + "' AND AcSum.DT <='" + EscapeSqlValue(tDate) + "'";
            // Each "#ALL" check drops one filter on its own, so any mix of section and location
            // filtering is possible.
            if (secID != "#ALL")
            {
                sqlCmdTxt = sqlCmdTxt + " AND AcSum.SecId ='" + EscapeSqlValue(secID) + "'";
            }
            if (locid != "#ALL")
            {
                sqlCmdTxt = sqlCmdTxt + " AND AcSum.locId ='" + EscapeSqlValue(locid) + "'";
            }
            // For example, secID "#ALL" and locid "L1" sum every section of L1, giving one row per
            // section.
            sqlCmdTxt = sqlCmdTxt + " GROUP BY acsum.secId) AS TOTCRDR ON LocSec.LocSecId = TOTCRDR.secID " +
               " WHERE  LocSec.R =0 AND LocSec.T = 0 ORDER BY LocSec.BrPfix";
            DataSet myDataSet;
            var database = new DataBase(_loginModel);
            using (var conn = database.GetConnection())
            {
                myDataSet = database.ExecuteDataset(conn, CommandType.Text, sqlCmdTxt);
            }
            return myDataSet;
        }
        /// <summary>
        /// When myConnection is null, a connection is opened and disposed here. Otherwise the
        /// caller's connection is used and left open, so the caller still owns it and decides when
        /// it closes.
        /// </summary>
        public string getTaxActID(string acmastID, System.Data.IDbConnection myConnection)
        {
            string sqlCmdTxt = "SELECT TaxActId FROM Account " + Common.Settings.dbNoLockString + " WHERE AcmastId ='" + EscapeSqlValue(acmastID) + "'";
            object rslt;
            var database = new DataBase(_loginModel);
            if (myConnection == null)
            {
                using (var conn = database.GetConnection())
                {
                    rslt = database.ExecuteScalar(conn, CommandType.Text, sqlCmdTxt);
                }
            }
            else
            {
                rslt = database.ExecuteScalar(myConnection, CommandType.Text, sqlCmdTxt);
            }
            // Returns an empty string when no Account row matches (ExecuteScalar gives null). A
            // database NULL also gives an empty string, because DBNull.ToString() returns "".
            return rslt == null ? string.Empty : rslt.ToString();
        }
        /// <summary>
        /// Returns sum(cr) - sum(dr) from mig_allVoucher over the rows that match the filters that
        /// were supplied. For example, cr 500 and dr 200 return 300.
        /// </summary>
        public decimal getOldTranOPBal(string strAcmastid, string stracHeadId, string strAcSubId, string strFromDt, string strToDt, string strLocid, string strSecid)
        {
            // Starting from the always-true "1= 1" means every optional clause can simply be
            // appended with a leading " and".
            string strWhereString1 = "1= 1";
            // Only string.Empty skips a filter. A null account id still adds the clause, with an
            // empty literal.
            if (strAcmastid != string.Empty)
            {
                strWhereString1 = strWhereString1 + " and  Acmastid = '" + EscapeSqlValue(strAcmastid) + "'";
            }
            if (strFromDt != string.Empty)
            {
                strWhereString1 = strWhereString1 + " and  dt< '" + EscapeSqlValue(Common.Utility.CleanDate(strFromDt)) + "'";
            }
            if (strToDt != string.Empty)
            {
                strWhereString1 = strWhereString1 + " and  dt< '" + EscapeSqlValue(Common.Utility.CleanDate(strToDt)) + "'";
            }
            // A location or section filter is skipped for either an empty string or "#ALL".
            if (strLocid != string.Empty && strLocid != "#ALL")
            {
                strWhereString1 = strWhereString1 + " and  LocID= '" + EscapeSqlValue(strLocid) + "'";
            }
            if (strSecid != string.Empty && strSecid != "#ALL")
            {
                strWhereString1 = strWhereString1 + " and  secid =  '" + EscapeSqlValue(strSecid) + "'";
            }
            string sqlCmdTxt = "SELECT sum(cr) - Sum(dr) from mig_allVoucher " + Common.Settings.dbNoLockString + " WHERE " + strWhereString1 + ' ';
            object rslt;
            var database = new DataBase(_loginModel);
            using (var conn = database.GetConnection())
            {
                rslt = database.ExecuteScalar(conn, CommandType.Text, sqlCmdTxt);
            }
            // With no matching rows SUM yields NULL, which arrives as DBNull and is returned as 0.
            // Any other value is parsed from its text with decimal.Parse.
            return rslt != null && rslt != System.DBNull.Value ? decimal.Parse(rslt.ToString()) : 0;
        }
        /// <summary>
        /// Returns ledger balances for deposit accounts flagged IsFlexiSB. The condition, balance,
        /// date, view and order arguments are SQL fragments inserted verbatim, so each must be
        /// valid SQL for the table it is placed against.
        /// </summary>
        public DataSet getAcLedgerbalanceFlexiSB(string condiString, string balCondiString, string dtCondiString, string acsubViewCondiString, string orderString)
        {
            // Null, empty or "1=1" falls back to branch, print order and account-number ordering.
            if (orderString == null || orderString == string.Empty || orderString == "" || orderString == "1=1")
                orderString = "AcSub.BrPfix,AcSub.PrintOrder,AcSub.Pfix,AcSub.Vcno,AcSub.Sfix";
            var database = new DataBase(_loginModel);
            // Rewrites a condition written against the voucher table so it targets AcSubSum
            // instead. The Replace is case-sensitive, so "Voucher" is left unchanged, and a null
            // condiString throws here.
            condiString = condiString.Replace("voucher", "acsubsum");
            // Sums bal per AcMastId, AcHeadId and AcSubId, giving one balance row per sub-account
            // for the outer query.
            string subQuery = "(SELECT AcSubSum.AcMastId, AcSubSum.AcHeadId, AcSubSum.AcSubId, " +
                              " SUM(AcSubSum.bal) As Bal" +
                              " FROM AcSubSum " + Common.Settings.dbNoLockString + " " +
                              " WHERE " + condiString + " AND " + dtCondiString + " GROUP BY AcSubSum.AcMastId,AcSubSum.AcHeadId, AcSubSum.AcSubId) AS LedgBalance";
            // LedgBalance.AcSubId is matched against AcSub.AcmastId. The inner join to deposit
            // drops any sub-account that is not a flexi SB deposit. The left join to AcSubK keeps
            // rows without a translation in the configured language, leaving their K columns null.
            string sqlCmdTxt = "SELECT LedgBalance.AcMastId,LedgBalance.AcHeadId,LedgBalance.AcSubId, " + " ISNULL(LedgBalance.Bal,0) AS Bal, " +
                               " AcSub.Account, AcSub.Pfix, AcSub.Pzero, AcSub.Vcno, AcSub.Sfix,AcSub.ShortAc, " + " AcSub.PartyMastId,AcSub.PartyNo, AcSub.salute, AcSub.Name, AcSub.Prelation, " +
                               " AcSub.Pname, " + " AcSub.DoorNo, AcSub.Add1, AcSub.Add2, AcSub.Add3, AcSub.Post, " +
                               "  AcSub.PinCode, AcSub.AcOpenDt,AcSub.EccNo As RefNo,  AcSub.BrPfix, AcSub.BrName, AcSub.LocId,AcSub.contactperson,AcSub.MobileNo, " +
                               "  AcSub.SrCitiZen,AcSub.Staff,AcSub.Director,AcSub.IsWidow,AcSub.IsHandiCap,AcSub.IsExService,AcSub.sex,AcSub.IsInstitute,  AcSubK.NameK, " + "  AcSubK.PNameK, AcSubK.Add1K, AcSubK.Add2K, AcSubK.Add3K, AcSubK.PostK, AcSubK.SaluteK," +
                               "  AcSub.AcSuperId,AcSub.AcParentName,AcSub.AcParentNameK " +
                               " FROM " + subQuery + " INNER JOIN AcSub " + Common.Settings.dbNoLockString + " " +
                               " ON LedgBalance.AcSubId = AcSub.AcmastId " + " inner join deposit " + Common.Settings.dbNoLockString + " " +
                               " on  acsub.acmastid = deposit.acmastid and Deposit.IsFlexiSB = 1  " +
                               " LEFT OUTER JOIN " + " AcSubK " + Common.Settings.dbNoLockString + " " + "ON AcSub.AcmastId = AcSubK.AcmastId " +
                               " AND AcSubK.LANG ='" + Common.Settings.generalSetting.lang.Trim() + "' AND (AcSubK.PartyLang IS NULL OR AcSubK.PartyLang ='" + Common.Settings.generalSetting.lang.Trim() + "') " +
                               "WHERE " + acsubViewCondiString + " AND " + balCondiString + " ORDER BY " + orderString;
            DataSet myDataSet;
            using (var conn = database.GetConnection())
            {
                myDataSet = database.ExecuteDataset(conn, CommandType.Text, sqlCmdTxt);
            }
            return myDataSet;
        }
        /// <summary>
        /// Calls dbo.RecCount with a fixed "dbo." prefix instead of Settings.dbFuncPfix. A null or
        /// DB NULL result is returned as 0.
        /// </summary>
        public decimal ToRecordNo(string acParentID, string ClDt, string strLocId, string strSecID)
        {
            string sqlCmdTxt = "SELECT  ISNULL(dbo.RecCount('" + EscapeSqlValue(acParentID) + "','" + EscapeSqlValue(ClDt) + "','" + EscapeSqlValue(strLocId) + "','" + EscapeSqlValue(strSecID) + "' ),0) AS RecNo   ";
            object rslt;
            var database = new DataBase(_loginModel);
            using (var conn = database.GetConnection())
            {
                rslt = database.ExecuteScalar(conn, CommandType.Text, sqlCmdTxt);
            }
            return rslt != null && rslt != System.DBNull.Value ? decimal.Parse(rslt.ToString()) : 0;
        }
        /// <summary>
        /// Same pattern as ToRecordNo, but through dbo.DrRecCount over the range from strFromDt to
        /// ClDt.
        /// </summary>
        public decimal ToOUTRecordNo(string acParentID, string strFromDt, string ClDt, string strLocId, string strSecID)
        {
            string sqlCmdTxt = "SELECT  ISNULL(dbo.DrRecCount('" + EscapeSqlValue(acParentID) + "','" + EscapeSqlValue(strFromDt) + "','" + EscapeSqlValue(ClDt) + "','" + EscapeSqlValue(strLocId) + "','" + EscapeSqlValue(strSecID) + "' ),0) AS RecNo   ";
            object rslt;
            var database = new DataBase(_loginModel);
            using (var conn = database.GetConnection())
            {
                rslt = database.ExecuteScalar(conn, CommandType.Text, sqlCmdTxt);
            }
            return rslt != null && rslt != System.DBNull.Value ? decimal.Parse(rslt.ToString()) : 0;
        }
        /// <summary>
        /// Same pattern again, through dbo.CrRecCount with the same five arguments as
        /// ToOUTRecordNo.
        /// </summary>
        public decimal ToINRecordNo(string acParentID, string strFromDt, string ClDt, string strLocId, string strSecID)
        {
            string sqlCmdTxt = "SELECT  ISNULL(dbo.CrRecCount('" + EscapeSqlValue(acParentID) + "','" + EscapeSqlValue(strFromDt) + "','" + EscapeSqlValue(ClDt) + "','" + EscapeSqlValue(strLocId) + "','" + EscapeSqlValue(strSecID) + "' ),0) AS RecNo   ";
            object rslt;
            var database = new DataBase(_loginModel);
            using (var conn = database.GetConnection())
            {
                rslt = database.ExecuteScalar(conn, CommandType.Text, sqlCmdTxt);
            }
            return rslt != null && rslt != System.DBNull.Value ? decimal.Parse(rslt.ToString()) : 0;
        }
    }
}
