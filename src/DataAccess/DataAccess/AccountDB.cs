/*
 * Builds SQL text for account balance and ledger reports, runs it and returns the rows, mostly as
 * a DataSet. Caller-supplied condition fragments are joined with location and section filters.
 * Most methods follow one pattern: seed a "1=1" predicate, extend it with LocId/SecId clauses,
 * concatenate one statement and run it with DataBase.ExecuteDataset inside a using block that
 * disposes the connection afterwards. Some methods rewrite table names inside the caller's
 * condition (voucher to acsubsum, account or mig_allvoucher and back) so one condition can target
 * a different table. Overloads without a year-start date forward to the full version using
 * _loginModel.LocModel.yearStartDt. Settings.dbNoLockString and Settings.dbFuncPfix are spliced
 * into every statement that uses them as table hints and a function-name prefix.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Common;
using Common.Model;

namespace DataAccess
{
    public partial class AccountDB
    {
        /// <summary>
        /// Returns one decimal by summing AcSubSum.bal twice: first in SQL per (AcMastId, AcHeadId,
        /// AcSubId) group, then across those group rows in memory. paraCondiString and
        /// paraDtCondiString are inserted verbatim and must be valid predicates over AcSubSum.
        /// </summary>
        public decimal getLinkedAcOpClBalance(string paraCondiString, string paraDtCondiString, string paraLocID, string paraSecID)
        {
            // Seeding with "1=1" keeps the predicate valid when neither filter is added, and lets
            // each filter be appended with a leading " AND ".
            string strLocId = "1=1";
            // A null id or the marker "#ALL" means no location filter. The section check below
            // follows the same rule.
            if (paraLocID != null && paraLocID != "#ALL")
            {
                strLocId = strLocId + " AND AcSubSum.LocId = '" + paraLocID + "'";
            }
            if (paraSecID != null && paraSecID != "#ALL")
            {
                strLocId = strLocId + " AND AcSubSum.SecId = '" + paraSecID + "'";
            }
            // GROUP BY yields one row per sub-account rather than a single total, so the final sum
            // is taken with DataTable.Compute below.
            String strSql = "SELECT SUM(AcSubSum.bal) As Bal FROM AcSubSum  " + Settings.dbNoLockString +
                            " WHERE " + paraCondiString + " AND " + paraDtCondiString + " AND " + strLocId +
                            " GROUP BY AcSubSum.AcMastId,AcSubSum.AcHeadId, AcSubSum.AcSubId ";
            DataSet ds;
            DataBase db = new DataBase(_loginModel);
            // The DataSet is filled while the connection is open and stays usable after the using
            // block disposes the connection.
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, strSql);
            }
            object objLBal;
            // The "1=1" filter makes Compute include every row. Example: group rows with Bal 100
            // and -40 give 60.
            objLBal = ds.Tables[0].Compute("SUM(Bal)", "1=1");
            // Compute returns DBNull when the table has no rows or every Bal is null, and that
            // case maps to decimal.Zero instead of a parse.
            return objLBal != null && objLBal != DBNull.Value ? decimal.Parse(objLBal.ToString()) : decimal.Zero;
        }

        /// <summary>
        /// Uses the logged-in location's year start date as the period start for the balance
        /// functions.
        /// </summary>
        public DataSet getLinkedAcBalance(string condiString, string strMastCondiString, string date, string locID, string secID, string orderString)
        {
            return getLinkedAcBalance(condiString, strMastCondiString, date, locID, secID, orderString, _loginModel.LocModel.yearStartDt);
        }

        /// <summary>
        /// The inner derived table LinkedLedgBalance groups AcSubSum per master/head/sub account
        /// with summed Dr and Cr. It takes the closing balance from the LinkedSubAcClBal function,
        /// called once per group. The outer query adds AcSubAll details, localized AcSubK names and
        /// a Depobal from dbo.SubAcClBal on the account's parent.
        /// </summary>
        public DataSet getLinkedAcBalance(string condiString, string strMastCondiString, string date, string locID, string secID, string orderString, string strYearStartDt)
        {
            DataBase db = new DataBase(_loginModel);
            string strLocId = "1=1";

            // Only the WHERE filter treats "#ALL" as no filter. The raw locID and secID, including
            // "#ALL", are also quoted as arguments to the SQL functions below, and a null becomes
            // an empty string there.
            if (locID != null && locID != "#ALL")
            {
                strLocId = strLocId + " AND AcSubSum.LocId = '" + locID + "'";
            }
            if (secID != null && secID != "#ALL")
            {
                strLocId = strLocId + " AND AcSubSum.SecId = '" + secID + "'";
            }
            // The whole condition, quoted values included, is lowercased first, so "Voucher",
            // "VOUCHER" and "voucher" are all rewritten. A condition written for the Voucher table
            // then runs against AcSubSum.
            condiString = condiString.ToLower();
            condiString = condiString.Replace("voucher", "acsubsum");
            // ISNULL turns a null function result into 0. The function receives the group's ids
            // plus the as-of date and the year start date as quoted strings.
            string strLinkedAcOp = "(SELECT AcSubSum.AcMastId, AcSubSum.AcHeadId, AcSubSum.AcSubId,  SUM(AcSubSum.Dr) As Dr,SUM(AcSubSum.Cr) As Cr, " +
                " ISNULL(" + Settings.dbFuncPfix + "LinkedSubAcClBal(AcSubSum.AcmastId, AcSubSum.AcHeadId,AcSubSum.AcSubId ,'" + date + "','" + strYearStartDt + "','" + locID + "','" + secID + "'),0) AS BAL  " +
                " FROM AcSubSum  " + Settings.dbNoLockString + "  WHERE " + condiString + " AND " + strLocId +
                " GROUP BY AcSubSum.AcMastId,AcSubSum.AcHeadId, AcSubSum.AcSubId) AS LinkedLedgBalance";

            // LEFT OUTER JOINs keep a balance row even when no AcSubAll or AcSubK row matches,
            // leaving those columns null, unless strMastCondiString filters on them. The AcSubK
            // row must match the configured language, and its PartyLang must be null or the same
            // language.
            string strSql = "SELECT LinkedLedgBalance.AcMastId,LinkedLedgBalance.AcHeadId, LinkedLedgBalance.AcSubId, " +
                            " ISNULL(LinkedLedgBalance.Dr,0) AS Dr,ISNULL(LinkedLedgBalance.Cr,0) As Cr, ISNULL(LinkedLedgBalance.Bal,0) AS Bal, " +
                            " AcSubAll.Account, AcSubAll.Pfix, AcSubAll.Pzero, AcSubAll.Vcno, AcSubAll.Sfix,AcSubAll.ShortAc,AcSubAll.PartyMastId, " +
                            " AcSubAll.salute, AcSubAll.Name, AcSubAll.Prelation, AcSubAll.Pname,AcSubAll.DoorNo, AcSubAll.Add1, AcSubAll.Add2, AcSubAll.Add3, AcSubAll.Post, " +
                            " AcSubAll.PinCode, AcSubAll.AcOpenDt,AcSubAll.TaxNo As RefNo,AcSubAll.LocId, AcSubAll.BrPfix,AcSubAll.BrName,AcSubAll.AcPfix,AcSubAll.AcParentName,AcSubAll.AcParentNameK,AcSubAll.EccNo , " +
                            "  AcSubAll.MemAcPfix,AcSubAll.MemShortAc,AcSubAll.MemberNo , " +
                            " AcSubK.SaluteK, AcSubK.NameK, AcSubK.PNameK, AcSubK.Add1K, AcSubK.Add2K, AcSubK.Add3K, AcSubK.PostK , " +
                            "  isnull(dbo.SubAcClBal(AcSubAll.Acmastid,AcSubAll.AcParentId,'" + date + "' ,'" + strYearStartDt + "' ,'" + locID + "','" + secID + "'),0) as Depobal  " +

                            " FROM " + strLinkedAcOp +
                            " LEFT OUTER JOIN AcSubAll  " + Settings.dbNoLockString + "  ON LinkedLedgBalance.AcSubId = AcSubAll.AcmastId " +
                            " LEFT OUTER JOIN  AcSubK " + Settings.dbNoLockString + " ON AcSubAll.AcMastId = AcSubK.AcMastId " +
                            "       AND AcSubK.Lang ='" + Settings.generalSetting.lang.Trim() + "'  " +
                            "       AND (AcSubK.PartyLang IS NULL OR AcSubK.PartyLang ='" + Settings.generalSetting.lang.Trim() + "')" +
                            " WHERE " + strMastCondiString + " ORDER BY AcSubAll.BrPfix,AcSubAll.Pfix,AcSubAll.Vcno,AcSubAll.Sfix";

            DataSet ds;
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns per-date movement rows plus one opening-balance row per sub-account, drawn from
        /// Voucher rows with R = 0 and T = 0 and joined to AcSubAll details. dtString bounds the
        /// movement rows, while the opening row covers everything before strFDt.
        /// </summary>
        public DataSet getLinkedAcBalanceDetail(string condiString, string dtString, string strMastCondiString, string strFDt, string strTdate, string locID, string secID, string orderString)
        {
            DataBase db = new DataBase(_loginModel);
            string strLocId = "1=1";
            if (locID != null && locID != "#ALL")
            {
                // Filters name the voucher table here because this query reads Voucher, not
                // AcSubSum.
                strLocId = strLocId + " AND voucher.LocId = '" + locID + "'";
            }
            if (secID != null && secID != "#ALL")
            {
                strLocId = strLocId + " AND voucher.SecId = '" + secID + "'";
            }
            // This is the reverse of the rewrite in getLinkedAcBalance: after lowercasing,
            // acsubsum references become voucher, so one caller condition can feed both methods.
            condiString = condiString.ToLower();
            condiString = condiString.Replace("acsubsum", "voucher");
            // Movement rows group by date, ids, remark and the Dr and Cr values themselves. Two
            // credits of 100 on the same day with the same remark merge into one row with Cr 200,
            // while credits of 100 and 50 stay as two rows. LastReceiptDt comes from
            // dbo.getLastCrVoucherDt for each row's sub-account and date.
            string strLinkedAcOp = "  SELECT LinkedLedgBalance.dt,LinkedLedgBalance.AcMastId,LinkedLedgBalance.AcHeadId, LinkedLedgBalance.AcSubId, " +
               " isnull(LinkedLedgBalance.remark,'') as Remark, LinkedLedgBalance.LastReceiptDt, "
               + " ISNULL(LinkedLedgBalance.opBAL,0) AS opBal, LinkedLedgBalance.cr, LinkedLedgBalance.Dr, "
               + " AcSubAll.Account, AcSubAll.Pfix, AcSubAll.Pzero, AcSubAll.Vcno, AcSubAll.Sfix,AcSubAll.ShortAc,AcSubAll.PartyMastId, AcSubAll.salute, AcSubAll.Name, AcSubAll.Prelation, "
               + " AcSubAll.Pname, AcSubAll.DoorNo, AcSubAll.Add1, AcSubAll.Add2, AcSubAll.Add3, AcSubAll.Post,AcSubAll.PinCode, AcSubAll.AcOpenDt,AcSubAll.TaxNo As RefNo, "
               + " AcSubAll.LocId, AcSubAll.BrPfix,AcSubAll.BrName,AcSubAll.AcPfix,AcSubAll.AcParentName,AcSubAll.AcParentNameK "
               + " FROM "
               + "   (  SELECT Voucher.AcMastId, Voucher.AcHeadId, Voucher.AcSubId,sum(Voucher.Cr) as Cr, sum(Voucher.Dr) as Dr , 0 as OpBal, dt,Voucher.Remark, "
               + "  ISNULL(dbo.getLastCrVoucherDt(Voucher.AcSubId ,voucher.dt,'" + locID + "','" + secID + "',''),'') AS LastReceiptDt "
               + "  FROM Voucher "
               + "  WHERE  voucher.r =0 and Voucher.T = 0 and " + condiString + " and " + dtString + " AND " + strLocId
               + "  GROUP BY  voucher.dt,Voucher.AcMastId,Voucher.AcHeadId, Voucher.AcSubId,Voucher.Remark,voucher.Dr, Voucher.Cr "
               + "  union "
               + "  SELECT Voucher.AcMastId, Voucher.AcHeadId, Voucher.AcSubId,0 as Cr, 0 as Dr ,sum(dr)- sum(cr) as OpBal,null as dt,'' as Remark, null AS LastReceiptDt "
               + "  FROM Voucher "
               + "  WHERE  voucher.r =0 and Voucher.T = 0 and " + condiString + "   and  voucher.dt <'" + strFDt + "' AND " + strLocId
               + "  GROUP BY Voucher.AcMastId,Voucher.AcHeadId, Voucher.AcSubId "
               + "  having sum(dr)- sum(cr) <> 0 ) as LinkedLedgBalance "
               + " LEFT JOIN AcSubAll  (NOLOCK)  ON LinkedLedgBalance.AcSubId = AcSubAll.AcmastId "
               + " WHERE " + strMastCondiString + " ORDER BY AcSubAll.BrPfix,AcSubAll.Pfix,AcSubAll.Vcno,AcSubAll.Sfix,LinkedLedgBalance.dt";

            DataSet ds;
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, strLinkedAcOp);
            }
            return ds;
        }

        /// <summary>
        /// Sums Trig_DayAc Dr and Cr per account head. The INNER JOIN on AcHeadId leaves out heads
        /// with no Trig_DayAc rows, and condiString may reference either table.
        /// </summary>
        public DataSet getLinkedAcHeadBalanceList(string condiString)
        {
            string strSql = "SELECT Account.AcMastId,Account.Pfix As AcPfix, Account.Account,Account.AccountK,SUM(Trig_DayAc.Dr) As Dr, SUM(Trig_DayAc.Cr) AS Cr " +
                            " FROM Account " + Settings.dbNoLockString +
                            " INNER JOIN  Trig_DayAc " + Settings.dbNoLockString + " ON Account.AcMastId = Trig_DayAc.AcHeadId " +
                            " WHERE " + condiString + " group by Account.AcMastId,Account.Pfix, Account.Account,Account.Accountk order by Account.Account";

            // The empty DataSet created here is replaced by the one ExecuteDataset returns.
            DataSet ds = new DataSet();
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Same shape as the head list, but sums Voucher rows joined on the voucher's own AcmastId,
        /// so the totals are per master account and accounts without vouchers are excluded.
        /// </summary>
        public DataSet getALLLinkedAcGroupBalanceList(string condiString)
        {
            string strSql = "SELECT Account.AcMastId,Account.Pfix As AcPfix, Account.Account,SUM(Voucher.Dr) As Dr, SUM(Voucher.Cr) AS Cr " +
                            " FROM Account " + Settings.dbNoLockString +
                            " INNER JOIN Voucher " + Settings.dbNoLockString + " ON Account.AcMastId = Voucher.AcmastId " +
                            " WHERE " + condiString + " group by Account.AcMastId,Account.Pfix, Account.Account order by Account.Account";

            DataSet ds = new DataSet();
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns one row per voucher line for bills with R = 0 and T = 0, ordered by account,
        /// date and TNo. Lookup tables are LEFT JOINed. VoucherBillType and Nomast are INNER
        /// JOINed, so a bill without either is left out. PARTICULARS concatenates the description
        /// account, bill-address name, remark and narration, each trimmed on the left with nulls
        /// treated as empty.
        /// </summary>
        public DataSet getAcLedger(string fromDate, string toDate, String strLocId, String strSecId, String condiString, String orderSting)
        {
            // The emptiness check on fromDate below runs on the cleaned value, not the raw
            // argument.
            fromDate = Utility.CleanDate(fromDate);
            toDate = Utility.CleanDate(toDate);
            DataBase db = new DataBase(_loginModel);
            string locCondiString = "1=1";
            if (strLocId != null && strLocId != "#ALL")
            {
                locCondiString = locCondiString + " AND voucher.LocId = '" + strLocId + "'";
            }
            if (strSecId != null && strSecId != "#ALL")
            {
                locCondiString = locCondiString + " AND Voucher.SecId = '" + strSecId + "'";
            }

            // Example: an empty fromDate with toDate T gives "Billmast.Dt <='T'", a ledger from
            // the earliest entry. With fromDate F it becomes "Billmast.Dt >='F' AND Billmast.Dt
            // <='T'".
            string dtCondiString = "Billmast.Dt <='" + toDate + "'";
            if (fromDate != null && fromDate != string.Empty)
            {
                dtCondiString = "Billmast.Dt >='" + fromDate + "' AND " + dtCondiString;
            }
            string dbNoLockString = Settings.dbNoLockString;
            // Each join carries its own R = 0 test in the ON clause. For the LEFT JOINs this only
            // blanks the lookup columns rather than dropping the voucher line.
            string strSql = "SELECT Billmast.BillNo,Billmast.RefNo,Billmast.Dt,Billmast.BillMastId,Billmast.MId, Billmast.TNO,voucher.Dr,voucher.Cr,Voucher.Remark, " +
                            " ISNULL(DescACMast.Account,'') as DescAccount,ISNULL(DescACMast.AccountK,'') as DescAccountK, Achead.account as Achead,Achead.accountK as AcheadK,AcSub.account as Acsubno, " +
                            " AcSub.ShortAc,AcSub.LocId AS AcSubLocId,AcHead.Pfix As AcHeadPfix,  VoucherBillType.Pfix as VcPfix, Narration.Narration,BillAdd.Name,  " +
                            " LTRIM(ISNULL(DescACMast.Account,''))+ LTRIM(ISNULL(BillAdd.Name,'')) + LTRIM(ISNULL(Voucher.Remark,''))+LTRIM(ISNULL(Narration.Narration,'')) AS PARTICULARS,  Nomast.Abrv AS NoAbrv," +
                            " AcSub.Name AS AcSubName, acsub.AaDharIDNO, acsub.VoterIdNo,acsub.RationCrdNo,acsub.DlNo  ,AcSub.EccNo " +
                            " FROM Billmast " + dbNoLockString +
                            "INNER JOIN Voucher " + dbNoLockString + " ON Billmast.BillmastId = voucher.BillMastId AND Voucher.R = 0 " +
                            " LEFT JOIN Narration " + dbNoLockString + "  ON Billmast.BillmastId = Narration.BillmastId AND Narration.R = 0 " +
                            " LEFT JOIN DescACMast " + dbNoLockString + "  ON voucher.DescAcMastId = DescACMast.acmastid AND DescACMast.R = 0 " +
                            " LEFT JOIN Achead " + dbNoLockString + "  ON Voucher.AcHeadId = Achead.AcmastId AND Achead.R = 0 " +
                            " LEFT JOIN AcSub " + dbNoLockString + "  ON Voucher.AcSubId = AcSub.AcmastId AND AcSub.R = 0 " +
                            " INNER JOIN VoucherBillType " + dbNoLockString + "  ON Billmast.VcTypeSubId = VoucherBillType.VoucherbilltypeId AND VoucherBillType.R = 0 " +
                            " LEFT JOIN BillAdd " + dbNoLockString + "  ON Billmast.BillmastId = BillAdd.BillmastId AND BillAdd.R = 0 " +
                            " INNER JOIN Nomast " + dbNoLockString + "  ON Billmast.NomastId = Nomast.NomastId AND Nomast.R = 0 " +
                            " WHERE Billmast.R = 0 AND Billmast.T = 0 AND " + dtCondiString + " AND " + locCondiString + " AND " + condiString +
                            " ORDER BY Voucher.AcmastId,Billmast.Dt,Billmast.TNo";
            DataSet ds;
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, strSql);
            }
            return ds;
        }
        /// <summary>
        /// Reads the same kind of ledger from mig_allvoucher, aliasing its columns to the names
        /// getAcLedger returns so both results can be consumed alike. lp fills BillNo, RefNo and
        /// BillMastId, and constants fill MId, TNO and DescAccountK.
        /// </summary>
        public DataSet getAcLedgerOldTransaction(string fromDate, string toDate, String strLocId, String strSecId, String condiString, String orderSting)
        {
            fromDate = Utility.CleanDate(fromDate);
            toDate = Utility.CleanDate(toDate);
            DataBase db = new DataBase(_loginModel);
            string locCondiString = "1=1";
            if (strLocId != null && strLocId != "#ALL")
            {
                locCondiString = locCondiString + " AND mig_allvoucher.LocId = '" + strLocId + "'";
            }
            if (strSecId != null && strSecId != "#ALL")
            {
                locCondiString = locCondiString + " AND mig_allvoucher.SecId = '" + strSecId + "'";
            }

            string dtCondiString = "mig_allvoucher.Dt <='" + toDate + "'";
            if (fromDate != null && fromDate != string.Empty)
            {
                dtCondiString = "mig_allvoucher.Dt >='" + fromDate + "' AND " + dtCondiString;
            }
            // The condition is uppercased before the rewrite, so quoted values in it become
            // uppercase too. Example: "Voucher.AcSubId = 5" becomes "mig_allvoucher.ACSUBID = 5".
            condiString = condiString.ToUpper().Replace("VOUCHER", "mig_allvoucher");
            string dbNoLockString = Settings.dbNoLockString;

            string strSql = "SELECT lp as BillNo,lp as RefNo,mig_allvoucher.Dt,mig_allvoucher.lp as BillMastId,'' as MId, 0 as TNO,mig_allvoucher.Dr,mig_allvoucher.Cr,mig_allvoucher.Remarks as Remark, " +
                            "mig_allvoucher.Remarks as Particulars,mig_allvoucher.vctype as vcPfix, " +
                            " '' as DescAccountK, Achead.account as Achead,Achead.accountK as AcheadK,AcSub.account as Acsubno, " +
                            " AcSub.ShortAc,AcSub.LocId AS AcSubLocId,AcHead.Pfix As AcHeadPfix,   AcSub.Name AS Name, acsub.AaDharIDNO, acsub.VoterIdNo,acsub.RationCrdNo,acsub.DlNo  ,AcSub.EccNo ,mig_allvoucher.LocID " +
                            ",mig_allvoucher.Dr,mig_allvoucher.Cr,mig_allvoucher.Remarks as Remark, " +
                            "mig_allvoucher.Remarks as Particulars,mig_allvoucher.vctype as vcPfix, " +
                            " '' as DescAccount,'' as Narration " +
                            " FROM mig_allvoucher " + dbNoLockString +

                            " LEFT JOIN Achead " + dbNoLockString + "  ON mig_allvoucher.AcHeadId = Achead.AcmastId AND Achead.R = 0 " +
                            " LEFT JOIN AcSub " + dbNoLockString + "  ON mig_allvoucher.AcSubId = AcSub.AcmastId AND AcSub.R = 0 " +
                            " where " + dtCondiString + " AND " + locCondiString + " AND " + condiString +
                            " ORDER BY mig_allvoucher.AcmastId,mig_allvoucher.Dt ";

            DataSet ds;
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, strSql);
            }
            return ds;
        }
        /// <summary>
        /// Fetches the rows of one mig_allvoucher entry by lp, with account, head and sub-account
        /// names from three separate joins. Every caller value passes through EscapeSql before
        /// being quoted.
        /// </summary>
        public DataSet getOldTransactionEntry(string lp, string strDT, string strLocID)
        {
            string dbFunc = Settings.dbNoLockString;
            string strSql = "select LP,DT,Remarks,Mig_AllVoucher.Name,Mig_AllVoucher.acmastid, Mig_AllVoucher.acheadid, Mig_AllVoucher.acsubid," +
                            "DR, Cr, " +
                            " account.account  as AcMastName, achead.account as AcHeadName,acmast.account as acno, vctype,vctypeName  from Mig_AllVoucher " + dbFunc +
                            " left join  account  " + dbFunc + " on Mig_AllVoucher.acmastid =  account.acmastid " +
                            " left join account as AcHead " + dbFunc + " on Mig_AllVoucher.AcHeadId  = achead.acmastid " +
                            " left join acmast " + dbFunc + "on Mig_AllVoucher.acsubid = acmast.acmastid Where mig_allvoucher.lp = '" + EscapeSql(lp) + "'";
            // Null and empty both skip the date filter: a null fails the second test. The location
            // filter below behaves the same way.
            if (strDT != string.Empty && strDT != null)
            {
                strSql = strSql + " and   dt = '" + EscapeSql(strDT) + "'";
            }
            if (strLocID != string.Empty && strLocID != null)
            {
                strSql = strSql + " and   Mig_AllVoucher.locid = '" + EscapeSql(strLocID) + "'";
            }
            DataSet ds = new DataSet();
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, strSql);
            }
            return ds;
        }
        /// <summary>
        /// Like getAcLedger, but groups by bill and voucher account so each account appears once
        /// per bill, with Dr and Cr summed and Remark blank. Example: a bill with two lines of Dr
        /// 100 and Dr 50 to one account yields a single row with DR 150. Dates are not passed
        /// through Utility.CleanDate here, and both bounds are always applied.
        /// </summary>
        public DataSet getAcLedgerEntrywiseSummerised(string fromDate, string toDate, String strLocId, String strSecId, String condiString, String orderSting)
        {
            DataBase db = new DataBase(_loginModel);
            string locCondiString = "1=1";
            if (strLocId != null && strLocId != "#ALL")
            {
                locCondiString = locCondiString + " AND Voucher.LocId = '" + strLocId + "'";
            }
            if (strSecId != null && strSecId != "#ALL")
            {
                locCondiString = locCondiString + " AND Voucher.SecId = '" + strSecId + "'";
            }

            string dbNoLockString = Settings.dbNoLockString;
            string strSql = "SELECT Billmast.BillNo,Billmast.RefNo,Billmast.Dt,Billmast.BillMastId,Billmast.MId, Billmast.TNO,Voucher.AcmastId,SUM(voucher.Dr) AS DR,SUM(voucher.Cr) AS CR,'' As Remark, " +
                            " ISNULL(DescACMast.Account,'') as DescAccount,ISNULL(DescACMast.AccountK,'') as DescAccountK, Achead.account as Achead,Achead.accountK as AcheadK,AcSub.account as Acsubno, " +
                            " AcSub.ShortAc,AcSub.LocId AS AcSubLocId,AcHead.Pfix As AcHeadPfix,  VoucherBillType.Pfix as VcPfix, Narration.Narration,BillAdd.Name,  " +
                            " LTRIM(ISNULL(DescACMast.Account,''))+ LTRIM(ISNULL(BillAdd.Name,'')) + LTRIM(ISNULL(Narration.Narration,'')) AS PARTICULARS,  Nomast.Abrv AS NoAbrv " +
                            " FROM Billmast " + dbNoLockString +
                            "INNER JOIN Voucher " + dbNoLockString + " ON Billmast.BillmastId = voucher.BillMastId AND Voucher.R = 0 " +
                            " LEFT JOIN Narration " + dbNoLockString + "  ON Billmast.BillmastId = Narration.BillmastId AND Narration.R = 0 " +
                            " LEFT JOIN DescACMast " + dbNoLockString + "  ON voucher.DescAcMastId = DescACMast.acmastid AND DescACMast.R = 0 " +
                            " LEFT JOIN Achead " + dbNoLockString + "  ON Voucher.AcHeadId = Achead.AcmastId AND Achead.R = 0 " +
                            " LEFT JOIN AcSub " + dbNoLockString + "  ON Voucher.AcSubId = AcSub.AcmastId AND AcSub.R = 0 " +
                            " INNER JOIN VoucherBillType " + dbNoLockString + "  ON Billmast.VcTypeSubId = VoucherBillType.VoucherbilltypeId AND VoucherBillType.R = 0 " +
                            " LEFT JOIN BillAdd " + dbNoLockString + "  ON Billmast.BillmastId = BillAdd.BillmastId AND BillAdd.R = 0 " +
                            " INNER JOIN Nomast " + dbNoLockString + "  ON Billmast.NomastId = Nomast.NomastId AND Nomast.R = 0 " +
                            " WHERE Billmast.R = 0 AND Billmast.T = 0 AND " + " Billmast.dt >= '" + fromDate + "' AND Billmast.dt <= '" + toDate + "'" + " AND " + locCondiString + " AND " + condiString +
                            " GROUP BY Billmast.BillMastId,Billmast.Dt,Billmast.TNO,Billmast.BillNo,Billmast.RefNo,Billmast.MId, Voucher.AcmastId, ISNULL(DescACMast.Account,'') ,ISNULL(DescACMast.AccountK,'') " +
                            ", Achead.account ,Achead.accountK ,AcSub.account , AcSub.ShortAc,AcSub.LocId ,AcHead.Pfix ,  VoucherBillType.Pfix , Narration.Narration,BillAdd.Name,  " +
                            " LTRIM(ISNULL(DescACMast.Account,''))+ LTRIM(ISNULL(BillAdd.Name,'')) + LTRIM(ISNULL(Narration.Narration,'')),  Nomast.Abrv " +
                            " ORDER BY Voucher.AcmastId,Billmast.Dt,Billmast.TNo";
            DataSet ds;
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, strSql);
            }
            return ds;
        }
        /// <summary>
        /// Supplies the logged-in location's year start date, which AcOpBal uses when computing
        /// opening balances.
        /// </summary>
        public DataSet getMultiAcLedger(string fromDate, string toDate, String strLocId, String strSecId, String condiString, String orderSting)
        {
            return getMultiAcLedger(fromDate, toDate, strLocId, strSecId, condiString, orderSting, _loginModel.LocModel.yearStartDt);
        }

        /// <summary>
        /// Joins two derived tables. TOTOPBAL has one row per matching account with its opening
        /// balance at fromDate. TOTDRCR has the bill/voucher lines in the date range. The LEFT
        /// OUTER JOIN keeps accounts with no movements, showing only their opening balance with
        /// null line columns.
        /// </summary>
        public DataSet getMultiAcLedger(string fromDate, string toDate, String strLocId, String strSecId, String condiString, String orderSting, string strYearStartDt)
        {
            DataBase db = new DataBase(_loginModel);
            // The case-sensitive Replace turns lowercase "voucher" into "account" so the condition
            // filters the Account table. Example: "voucher.AcMastId = 12" becomes
            // "account.AcMastId = 12".
            condiString = condiString.Replace("voucher", "account");
            string dbNoLockString = Settings.dbNoLockString;
            string strTotOpbal = "(SELECT Account.AcMastId,Account.Account,Account.Pname,ISNULL(" + Settings.dbFuncPfix + "AcOpBal(Account.AcmastId,'" + fromDate + "','" + strYearStartDt + "','" + strLocId + "','" + strSecId + "' ),0) AS OPBAL "
                            + " FROM Account  " + dbNoLockString + "  WHERE " + condiString + ") AS TOTOPBAL";

            string locCondiString = "1=1";
            // Only "#ALL" disables these filters here. A null id is concatenated as an empty
            // string, so it filters on LocId = ''.
            if (strLocId != "#ALL")
            {
                locCondiString = locCondiString + " AND Voucher.LocId = '" + strLocId + "'";
            }
            if (strSecId != "#ALL")
            {
                locCondiString = locCondiString + " AND voucher.SecId = '" + strSecId + "'";
            }
            // This turns every lowercase "account" back into "voucher", including any that were in
            // the caller's original text, before the condition is used for the movement lines.
            condiString = condiString.Replace("account", "voucher");
            string strTotDrCr = "(SELECT Billmast.BillNo,Billmast.RefNo,Billmast.Dt,Billmast.BillMastId,Billmast.TNO, Billmast.MId, Voucher.AcmastId,voucher.Dr,voucher.Cr,Voucher.Remark, "
                                + " ISNULL(DescACMast.Account,'') as DescAccount,AcSub.account as Acsubno,AcSub.ShortAc, AcSub.LocId AS AcSubLocId, VoucherBillType.Pfix as VcPfix,Narration.Narration,BillAdd.Name, Nomast.Abrv As NoAbrv " +
                                " FROM Billmast " + dbNoLockString + " INNER JOIN voucher " + dbNoLockString + "  ON Billmast.BillmastId = voucher.BillMastId AND Voucher.R = 0 "
                                + " LEFT JOIN Narration " + dbNoLockString + "  ON Billmast.BillmastId = Narration.BillmastId AND Narration.R = 0"
                                + " LEFT JOIN DescACMast " + dbNoLockString + "  ON voucher.DescAcMastId = DescACMast.acmastid AND DescACMast.R = 0"
                                + " LEFT JOIN AcSub " + dbNoLockString + "  ON Voucher.AcSubId = AcSub.AcmastId AND AcSub.R = 0"
                                + " INNER JOIN VoucherBillType " + dbNoLockString + "  ON Billmast.VcTypeSubId = VoucherBillType.VoucherbilltypeId AND VoucherBillType.R = 0"
                                + " LEFT JOIN BillAdd " + dbNoLockString + "  ON Billmast.BillmastId = BillAdd.BillmastId AND BillAdd.R = 0"
                                + " INNER JOIN Nomast " + dbNoLockString + "  ON Nomast.NomastId = Billmast.NomastId AND Nomast.R = 0"
                                + " WHERE Billmast.R = 0 AND Billmast.T = 0 AND " + " Billmast.dt >= '" + fromDate + "' AND Billmast.dt <= '" + toDate + "'" + " AND " + locCondiString + " AND " + condiString + " )AS TOTDRCR";
            // Ordering by Pname groups each account's lines together, sorted by date and TNO, with
            // the opening balance repeated on every row of the account.
            string strSql = "SELECT TOTOPBAL.AcmastId,TOTOPBAL.Account,TOTOPBAL.opbal, TOTDRCR.* FROM " + strTotOpbal + " LEFT OUTER JOIN " + strTotDrCr + " ON TOTOPBAL.AcmastId = TOTDRCR.AcmastId "
                            + " ORDER BY TOTOPBAL.Pname,TOTDRCR.Dt,TOTDRCR.TNO";
            DataSet ds;
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns one row per sub-account with its AcSubSum balance, AcSub details and localized
        /// AcSubK fields. The INNER JOIN drops balances without an AcSub row. balCondiString is
        /// applied after grouping, so a test on LedgBalance.Bal acts on the summed balance.
        /// </summary>
        public DataSet getAcLedgerbalance(String condiString, string balCondiString, string dtCondiString, String acsubViewCondiString, String orderString)
        {
            // An empty or "1=1" order string is replaced, because "ORDER BY 1=1" is not valid SQL.
            // The default sorts by branch prefix, print order, prefix, number and suffix.
            if (orderString == null || orderString == string.Empty || orderString == "" || orderString == "1=1")
            {
                orderString = "AcSub.BrPfix,AcSub.PrintOrder,AcSub.Pfix,AcSub.Vcno,AcSub.Sfix";
            }
            DataBase db = new DataBase(_loginModel);
            // Replace here is case-sensitive and not preceded by lowercasing, so only lowercase
            // "voucher" is rewritten to acsubsum.
            condiString = condiString.Replace("voucher", "acsubsum");
            string strLedgBal = "(SELECT AcSubSum.AcMastId, AcSubSum.AcHeadId, AcSubSum.AcSubId,  SUM(AcSubSum.bal) As Bal FROM AcSubSum  " + Settings.dbNoLockString + "  WHERE " + condiString + " AND " + dtCondiString + " GROUP BY AcSubSum.AcMastId,AcSubSum.AcHeadId, AcSubSum.AcSubId) AS LedgBalance";
            string strSql = "SELECT LedgBalance.AcMastId,LedgBalance.AcHeadId,LedgBalance.AcSubId, " +
                            "ISNULL(LedgBalance.Bal,0) AS Bal, AcSub.Account, AcSub.Pfix, AcSub.Pzero, AcSub.Vcno, AcSub.Sfix,AcSub.ShortAc, " +
                            " AcSub.PartyMastId,AcSub.PartyNo, AcSub.salute, AcSub.Name, AcSub.Prelation, AcSub.Pname, " +
                            " AcSub.DoorNo, AcSub.Add1, AcSub.Add2, AcSub.Add3, AcSub.Post, " +
                            " AcSub.PinCode, AcSub.AcOpenDt,AcSub.EccNo As RefNo, " +
                            " AcSub.BrPfix, AcSub.BrName, AcSub.LocId,AcSub.contactperson,AcSub.MobileNo, AcSubK.NameK, AcSubK.PNameK, AcSubK.Add1K, AcSubK.Add2K, AcSubK.Add3K, AcSubK.PostK, AcSubK.SaluteK,AcSub.AcSuperId,AcSub.AcParentName,AcSub.AcParentNameK,acsub.memshortac,acsub.memberno,AcSub.MemHdPfix " +
                            " FROM " + strLedgBal + " INNER JOIN AcSub  " + Settings.dbNoLockString + "  ON LedgBalance.AcSubId = AcSub.AcmastId" +
                            " LEFT OUTER JOIN AcSubK  " + Settings.dbNoLockString + "  ON AcSub.AcmastId = AcSubK.AcmastId" +
                            "  AND AcSubK.LANG ='" + Settings.generalSetting.lang.Trim() + "' AND (AcSubK.PartyLang IS NULL OR AcSubK.PartyLang ='" + Settings.generalSetting.lang.Trim() + "') " +
                            "      WHERE " + acsubViewCondiString + " AND " + balCondiString + " ORDER BY " + orderString;

            DataSet ds;
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, strSql);
            }
            return ds;
        }
        /// <summary>
        /// Same grouping, join and filters as getAcLedgerbalance, but selects a handful of AcSub
        /// columns and skips the AcSubK language join.
        /// </summary>
        public DataSet getAcLedgerbalanceMini(String condiString, string balCondiString, string dtCondiString, String acsubViewCondiString, String orderString)
        {
            if (orderString == null || orderString == string.Empty || orderString == "" || orderString == "1=1")
            {
                orderString = "AcSub.BrPfix,AcSub.PrintOrder,AcSub.Pfix,AcSub.Vcno,AcSub.Sfix";
            }
            DataBase db = new DataBase(_loginModel);
            condiString = condiString.Replace("voucher", "acsubsum");
            string strLedgBal = "(SELECT AcSubSum.AcMastId, AcSubSum.AcHeadId, AcSubSum.AcSubId,  SUM(AcSubSum.bal) As Bal FROM AcSubSum  " + Settings.dbNoLockString + "  WHERE " + condiString + " AND " + dtCondiString + " GROUP BY AcSubSum.AcMastId,AcSubSum.AcHeadId, AcSubSum.AcSubId) AS LedgBalance";
            string strSql = "SELECT LedgBalance.AcMastId,LedgBalance.AcHeadId,LedgBalance.AcSubId, " +
                            "ISNULL(LedgBalance.Bal,0) AS Bal, AcSub.Account, AcSub.Vcno,AcSub.ShortAc, " +
                            " AcSub.PartyMastId,AcSub.Name,AcSub.AcopenDt " +
                            " FROM " + strLedgBal + " INNER JOIN AcSub  " + Settings.dbNoLockString + "  ON LedgBalance.AcSubId = AcSub.AcmastId" +
                            " WHERE " + acsubViewCondiString + " AND " + balCondiString + " ORDER BY " + orderString;

            DataSet ds;
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, strSql);
            }
            return ds;
        }
        /// <summary>
        /// Forwards with the logged-in location's year start date as the final argument.
        /// </summary>
        public DataSet getAcGroupLedger(string toDate, string strLocation, string strSubLocation, string strParentId, String condiString, String orderSting)
        {
            return getAcGroupLedger(toDate, strLocation, strSubLocation, strParentId, condiString, orderSting, _loginModel.LocModel.yearStartDt);
        }
    }
}
