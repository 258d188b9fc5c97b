/*
 * Builds SQL text for the day book reports, runs it on a connection from a DataBase made from
 * _loginModel, and returns a DataSet or, for the account lookup, a string. Most methods pass their
 * string arguments through EscapeSql before putting them into the query. The location and section
 * filters share one pattern in which the value "#ALL" drops that condition. A flag from
 * LocDB.getIsCore switches the view-based queries from DAYBOOKVIEW to DAYBOOKVIEWCORE. The two
 * inter-location methods work as a pair: one lists the '#IS' voucher lines that cross a location
 * on one date, the other returns every voucher line of the bills whose '#IS' line is posted at
 * that location.
 */
using Common;
using Common.Model;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Data;

namespace DataAccess
{
    public partial class AccountDB
    {
        /// <summary>
        /// Maps a parent id and sub id pair to an AcMastId through AcExtra, considering only rows
        /// with R = 0. The query has no ORDER BY, so if more than one row matches, the query itself
        /// does not decide which AcMastId comes back. When no row matches, the result is an empty
        /// string rather than null.
        /// </summary>
        public string getAcMastIDByDpAcMastId(string strDpAcParentId,string strDpAcSubId)
        {
            DataBase objDataBase = new DataBase(_loginModel);
            object objValue;
            string strSQL = "SELECT AcExtra.AcMastId " +
                            "FROM AcExtra  " + Settings.dbNoLockString + " WHERE AcExtra.R = 0 "+
                            "AND AcExtra.DpAcParentId = '" + EscapeSql(strDpAcParentId) + "' and AcExtra.DpAcMastId = '"+ EscapeSql(strDpAcSubId) +"'";
            using (IDbConnection cn = objDataBase.GetConnection())
            {
                // The connection is opened only for this one scalar call, and the using block
                // disposes it before the value is converted.
                objValue = (object)objDataBase.ExecuteScalar(cn, CommandType.Text, strSQL);
            }
            // A null from ExecuteScalar, meaning no matching row, becomes string.Empty. Callers
            // should therefore test for an empty string, not for null.
            return objValue == null ? string.Empty : objValue.ToString();
        }
        /// <summary>
        /// Returns the DAYBOOKVIEW rows whose Dt falls in the inclusive range fromDate to toDate,
        /// with optional location and section filters. The rows are sorted by bill type name and
        /// then by bill prefix, number and suffix.
        /// </summary>
        public DataSet getDayBookLORVEMEX(string fromDate,string toDate, string locId, string secId, string condiString,string strUserID)
        {
            // "1=1" is a neutral start, so the section clause can always be joined with " AND "
            // even when no location filter is set.
            string strWhere = "1=1";
            // "#ALL" leaves the location unfiltered. Example: locId "#ALL" with secId "S1" gives
            // the condition 1=1 AND SecId ='S1'.
            if (locId != "#ALL")
            {
                strWhere = "LocId ='" + EscapeSql(locId) + "'";
            }
            // The section test is independent of the location test. When both are "#ALL", the
            // condition stays "1=1" and every location and section in the date range is returned.
            if (secId != "#ALL")
            {
                strWhere = strWhere + " AND SecId ='" + EscapeSql(secId) + "'";
            }
            string strNoLock = Settings.dbNoLockString;
            LocDB objLocDB = new LocDB(_loginModel);
            // getIsCore is called with the raw locId, which may be "#ALL". The value it returns
            // decides which view the query reads.
            int isCore = objLocDB.getIsCore(locId);
            string strSQL =
                            " SELECT DAYBOOKVIEW.* FROM DAYBOOKVIEW " + strNoLock +
                            " WHERE Dt >= '" + EscapeSql(fromDate) + "' AND Dt<='" + EscapeSql(toDate) + "' AND " + strWhere +
                            " ORDER BY BILLTYPEPNAME,BILLPFIX,BILLVCNO,BILLSFIX";
            // Replace changes every occurrence of DAYBOOKVIEW, in both the FROM clause and the
            // DAYBOOKVIEW.* column list. The two therefore stay consistent, and the core view must
            // expose the same columns as the ordinary view.
            if(isCore==1)
            {
                strSQL = strSQL.Replace("DAYBOOKVIEW", "DAYBOOKVIEWCORE");
            }
            DataBase objDataBase = new DataBase(_loginModel);
            DataSet ds;
            using (IDbConnection cn = objDataBase.GetConnection())
            {
                // ExecuteDataset fills the DataSet while the connection is open. The DataSet stays
                // usable after the using block disposes the connection.
                ds = objDataBase.ExecuteDataset(cn, CommandType.Text, strSQL);
            }
            return ds;
        }

        /// <summary>
        /// Produces a day book in two parts from the same view, date range and filters. Credit rows
        /// are tagged '#C' and debit rows '#D' in RPTID. The amounts are split into cash and
        /// non-cash columns so that receipts and payments can be totalled separately.
        /// </summary>
        public DataSet getDayBookAARYAOLD(string fromDate,string toDate, string locId, string secId, string condiString,string strUserID)
        {
            string strWhere = "1=1";
            if (locId != "#ALL")
            {
                strWhere = "LocId ='" + EscapeSql(locId) + "'";
            }
            if (secId != "#ALL")
            {
                strWhere = strWhere + " AND SecId ='" + EscapeSql(secId) + "'";
            }
            string strNoLock = Settings.dbNoLockString;

            ConfigMastDB objConfigMastDB = new ConfigMastDB(_loginModel);
            // The config value "#CM547" is read here for strUserID. The SQL below does not refer
            // to it.
            int cm547 = (int)objConfigMastDB.getConfigNByID("#CM547", strUserID);

            LocDB objLocDB = new LocDB(_loginModel);
            int isCore = objLocDB.getIsCore(locId);

            // The credit part keeps only rows with CR > 0. The cash split follows DescAcActId.
            // Example: a row with DescAcActId '#ACACTCASH' and CR 500 gives RCR 500 and ACR 0.00,
            // while the same amount on any other DescAcActId gives RCR 0.00 and ACR 500. PDR and
            // ADR are fixed at 0.00, so both parts have the same column list.
            string strSQL =
            " SELECT '#C' AS RPTID, DAYBOOKVIEW.*," +
            "CASE DescAcActId WHEN '#ACACTCASH' THEN CR ELSE 0.00 END AS RCR, " +
            "CASE DescAcActId WHEN '#ACACTCASH' THEN 0.00 ELSE CR END AS ACR, " +
            " 0.00 AS PDR,0.00 AS ADR " +
            " FROM DAYBOOKVIEW " + strNoLock + " WHERE Dt >= '" + EscapeSql(fromDate) + "' AND Dt<='" + EscapeSql(toDate) + "' AND " + strWhere +
            " AND CR>0 " +
            " ORDER BY billno,Pname";
            // The debit part mirrors the credit part. It keeps only rows with DR > 0, puts cash DR
            // into PDR and other DR into ADR, and zeroes RCR and ACR. A row with both CR and DR
            // above zero appears once in each part. The columns must stay in the same order and
            // types as the credit query so the merge below lines up.
            string strSQL1 =
            " SELECT '#D' AS RPTID, DAYBOOKVIEW.*,0.00 AS RCR,0.00 AS ACR, " +
            "CASE DescAcActId WHEN '#ACACTCASH' THEN DR ELSE 0.00 END AS PDR, " +
            "CASE DescAcActId WHEN '#ACACTCASH' THEN 0.00 ELSE DR END AS ADR " +
            " FROM DAYBOOKVIEW " + strNoLock + " WHERE Dt >= '" + EscapeSql(fromDate) + "' AND Dt<='" + EscapeSql(toDate) + "' AND " + strWhere +
            " AND DR>0 " +
            " ORDER BY billno,Pname";
            // Both queries have to switch views together. Otherwise the credit and debit halves
            // would come from different sources.
            if (isCore == 1)
            {
                strSQL = strSQL.Replace("DAYBOOKVIEW", "DAYBOOKVIEWCORE");
                strSQL1 = strSQL1.Replace("DAYBOOKVIEW", "DAYBOOKVIEWCORE");
            }
            DataBase objDataBase = new DataBase(_loginModel);
            DataSet ds,ds1;
            // Both queries run on the same connection within one using block, one after the other.
            using (IDbConnection cn = objDataBase.GetConnection())
            {
                ds = objDataBase.ExecuteDataset(cn, CommandType.Text, strSQL);
                 ds1 = objDataBase.ExecuteDataset(cn, CommandType.Text, strSQL1);
            }
            // Merge folds the debit result into the credit DataSet, which is the one returned.
            // Each half is sorted only by its own ORDER BY on billno and Pname, so the combined
            // rows are not sorted as a whole.
            ds.Merge(ds1);
            return ds;
        }
        /// <summary>
        /// Lists, for one date, the '#IS' voucher lines that link locId with some other location.
        /// The first half takes bills raised at locId whose '#IS' line is posted elsewhere. The
        /// second half takes bills raised elsewhere whose '#IS' line is posted at locId. Each row
        /// carries both location names and branch prefixes plus the bill type name and prefix.
        /// </summary>
        public DataSet getInterSoleDayBook(string dt, string locId)
        {
            // The two halves use opposite location tests on BILLMAST.LOCID, so no row can appear
            // in both. UNION ALL therefore adds no duplicates. The inner joins to LocSec and
            // VoucherBillType drop any line whose location or bill type has no match. The left
            // join keeps bills with no Narration row, leaving their narration columns null. The
            // outer SELECT exists only so the combined set can be sorted by BILLNO.
            string strSQL =
                "SELECT ISLIST.* FROM " +

                "(SELECT Billmast.Dt, Billmast.BillNo,  " +
                "voucher.Dr, voucher.Cr, Billmast.LocId, " +
                "voucher.LocId AS ConLocId, " +
                "Narration.Narration, " +
                " Narration.NarrationK, Billmast.BillmastId, " +
                "LocSec.name, LocSec.BrPfix, " +
                "LocSec_1.name AS ConLocName, LocSec_1.BrPfix AS ConLocBrPfix, " +
                "VoucherBillType.Name AS VcTypeSubName , dbo.VoucherBillType.Pfix As VcTypeSubPfix  " +
                "FROM Billmast " +
                "INNER JOIN voucher ON Billmast.BillmastId = voucher.BillMastId " +
                "INNER JOIN LocSec ON Billmast.LocId = LocSec.LocSecId " +
                "INNER JOIN LocSec AS LocSec_1 ON voucher.LocId = LocSec_1.LocSecId " +
                "INNER JOIN VoucherBillType ON Billmast.VcTypeSubId = VoucherBillType.VoucherbilltypeId " +
                "LEFT OUTER JOIN Narration ON Billmast.BillmastId = Narration.BillMastId " +
                "WHERE BILLMAST.LOCID ='" + EscapeSql(locId) + "' AND VOUCHER.LOCID <>'" + EscapeSql(locId) + "' AND BILLMAST.DT ='" + EscapeSql(dt) + "' " +
                "AND VOUCHER.AcMastId ='#IS' " +
                "AND Billmast.R = 0 AND Voucher.R = 0 " +

                " UNION ALL " +

                "SELECT Billmast.Dt, Billmast.BillNo,  " +
                "voucher.Dr, voucher.Cr, Billmast.LocId, " +
                "voucher.LocId AS ConLocId, " +
                "Narration.Narration,  " +
                "Narration.NarrationK, Billmast.BillmastId, " +
                "LocSec.name, LocSec.BrPfix, " +
                "LocSec_1.name AS ConLocName, LocSec_1.BrPfix AS ConLocBrPfix , " +
                "VoucherBillType.Name AS VcTypeSubName , dbo.VoucherBillType.Pfix As VcTypeSubPfix  " +
                "FROM Billmast " +
                "INNER JOIN voucher ON Billmast.BillmastId = voucher.BillMastId " +
                "INNER JOIN LocSec ON Billmast.LocId = LocSec.LocSecId " +
                "INNER JOIN LocSec AS LocSec_1 ON voucher.LocId = LocSec_1.LocSecId " +
                "INNER JOIN VoucherBillType ON Billmast.VcTypeSubId = VoucherBillType.VoucherbilltypeId " +
                "LEFT OUTER JOIN Narration ON Billmast.BillmastId = Narration.BillMastId  " +
                "WHERE BILLMAST.LOCID <>'" + EscapeSql(locId) + "' AND VOUCHER.LOCID ='" + EscapeSql(locId) + "' AND BILLMAST.DT ='" + EscapeSql(dt) + "' " +
                "AND VOUCHER.AcMastId ='#IS' " +
                "AND Billmast.R = 0 AND Voucher.R = 0) AS ISLIST " +
                " ORDER BY ISLIST.BILLNO";

            DataSet ds;
            DataBase objDataBase = new DataBase(_loginModel);
            using (IDbConnection cn = objDataBase.GetConnection())
            {
                ds = objDataBase.ExecuteDataset(cn, CommandType.Text, strSQL);
            }
            return ds;
        }

        /// <summary>
        /// Returns every voucher line, with account, sub-account, party address and narration data,
        /// for each bill on date dt that has an '#IS' line posted at locId. ISFLAG is 1 on the
        /// '#IS' lines and 0 on all others, so a report can tell the inter-location leg apart from
        /// the ordinary entries of the same bill.
        /// </summary>
        public DataSet getInterSoleDayBookDetails(string dt, string locId)
        {
            // Narration is an inner join here, unlike the left join in getInterSoleDayBook, so
            // bills without a Narration row are left out of this result. The AcSubK language test
            // sits in the ON clause of a left join, so a sub-account with no matching language row
            // still appears, with NameK null. LocSec joins on Voucher.LocId, so BrPfix and
            // LocSecName describe the location of each line rather than the location of the bill.
            // Only lines with T equal to 0, -1 or -2 are kept.
            string strSQL =
            "SELECT Billmast.BillmastId, Billmast.Dt, Billmast.Tm, Billmast.BillNo, " +
            "Voucher.AcmastId,Voucher.AcHeadId,Voucher.AcSubId, voucher.Dr, voucher.Cr, voucher.remark, voucher.CqLeafNo,Voucher.SecId, " +
            "Account.Account,Account.Accountk,Account.Pfix, " +
            "AcSub.Account AS CtrlAccount , AcSub.Name, AcSub.AcPfix AS CtrlAcPfix, AcSub.AcParentName AS CtrlAcParentName, " +
            "AcSub.Prelation,AcSub.Pname,AcSub.DoorNo,AcSub.Add1,AcSub.Add2,AcSub.Add3, " +
            "AcSub.PinCode, AcSub.post ,AcSub.EccNo,AcSub.ShortAc, AcSub.MemberNo, AcSub.MemHdPfix,AcSub.MemShortAc,AcSub.GSTNo, " +
            "Narration.Narration,AcSubK.NameK,BillExtra.TotInt, " +
            " LocSec.BrPfix,LocSec.Name AS LocSecName, " +
            "CASE WHEN Voucher.AcmastId = '#IS' THEN 1 ELSE 0 END AS ISFLAG, " +
            " Allmast.Pfix As VcPfix " +
            " FROM Billmast " + Settings.dbNoLockString + " INNER JOIN " +
            " voucher " + Settings.dbNoLockString + " ON Billmast.BillmastId = voucher.BillMastId INNER JOIN " +
            " Account " + Settings.dbNoLockString + " ON voucher.AcMastId = Account.AcMastId INNER JOIN " +
            " BillExtra " + Settings.dbNoLockString + "ON Billmast.BillmastId = BillExtra.BillmastId LEFT OUTER JOIN " +
            " AcSub " + Settings.dbNoLockString + " ON voucher.AcSubId = AcSub.AcMastId INNER JOIN " +
            " Narration " + Settings.dbNoLockString + " ON Billmast.billmastid = Narration.Billmastid INNER JOIN " +
            " Allmast ON Billmast.vctypesubid = Allmast.allmastid LEFT OUTER JOIN " +
            " AcSubK " + Settings.dbNoLockString + " ON AcSub.AcmastId = AcSubK.AcmastId " +
            " AND AcSubK.Lang ='" + Settings.generalSetting.lang.Trim() + "' AND " +
            " (AcSubK.PartyLang IS NULL OR AcSubK.PartyLang ='" + Settings.generalSetting.lang.Trim() + "') " +
            " INNER JOIN LocSec ON Voucher.LocId = LocSec.LocSecID " +
            " WHERE BillExtra.R = 0 AND Voucher.R = 0 AND " +
            " (VOUCHER.T = 0 OR VOUCHER.T = -1 OR VOUCHER.T = -2) AND BILLMAST.DT ='" + EscapeSql(dt) + "'";
            // The subquery picks the bills, and the outer query returns all of their lines. A bill
            // qualifies when it has an '#IS' line with T in 0, -1 or -2, posted at locId and dated
            // dt. Its other lines are then included whatever their location.
            strSQL = strSQL + " AND BILLMAST.BILLMASTID IN(SELECT BILLMASTID FROM VOUCHER WHERE ACMASTID ='#IS' AND (T = 0 OR T = -1 OR T = -2) AND " +
                " VOUCHER.LOCID ='" + EscapeSql(locId) + "' AND VOUCHER.DT ='" + EscapeSql(dt) + "')";
            // Lines are grouped per bill through prefix, number and suffix, then put in slno
            // order. The ISFLAG expression comes last, so among lines with the same slno the '#IS'
            // line sorts after the others.
            strSQL += " ORDER BY BILLMAST.PFIX,BILLMAST.VCNO,BILLMAST.Sfix,Voucher.slno,CASE WHEN Voucher.AcmastId = '#IS' THEN 1 ELSE 0 END";


            DataSet ds;
            DataBase objDataBase = new DataBase(_loginModel);
            using (IDbConnection cn = objDataBase.GetConnection())
            {
                ds = objDataBase.ExecuteDataset(cn, CommandType.Text, strSQL);
            }
            return ds;
        }

        /// <summary>
        /// Builds the day book directly from Billmast and voucher rather than from a view. Voucher
        /// lines are grouped by date, account and a set of ShrinkType-dependent keys, and the
        /// debits and credits are summed into cash (DR, CR) and non-cash (AJDR, AJCR) totals
        /// according to DescACMast.ACACTID. Lines of bills with T = 0 and R = 0 are included. Lines
        /// posted to an account whose own ACACTID is '#ACACTCASH' are left out.
        /// </summary>
        private DataSet getDayBookOLd(string fromDate,string toDate, string locId, string secId, string condiString)
        {
            // Same "#ALL" pattern as the other methods, but here the columns are qualified with
            // Billmast. The filter therefore applies to the location and section of the bill, not
            // of the voucher line.
            string strWhere = "1=1";
            if (locId != "#ALL")
            {
                strWhere = "Billmast.LocId ='" + locId + "'";
            }
            if (secId != "#ALL")
            {
                strWhere = strWhere + " AND Billmast.SecId ='" + secId + "'";
            }
            string strNoLock = Settings.dbNoLockString;
            // ShrinkType decides how far lines collapse. A non-zero Account.ShrinkType blanks the
            // bill identity columns (BILLNO, BILLMASTID, MID and the others), so lines from
            // different bills on that account merge into one row per day. Billmast.ShrinkType 1,
            // or 2 on a debit line, or 3 on a credit line, keeps the bill but blanks the
            // sub-account columns. Example: a bill with ShrinkType 2 holding debits of 100 and 50
            // on one account under different sub-accounts gives both lines ACSUBID = AcMastId and
            // an empty VOUCHERID, so they sum to one DR or AJDR row of 150, while its credit lines
            // stay separate. ACSUBID falls back to AcHeadId when Account.ShrinkType is 2.
            string strSQL =
            "SELECT Billmast.DT,Billmast.UN,Billmast.UC,voucher.ACMASTID, " +
            "CASE WHEN Account.ShrinkType<>0 OR " +
            "Billmast.ShrinkType =1 or ( Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            " THEN voucher.ACMASTID ELSE voucher.ACHEADID END As ACHEADID, " +
            "CASE WHEN Account.ShrinkType=1 " +
            " OR Billmast.ShrinkType = 1 or (Account.ShrinkType=0 AND Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Account.ShrinkType=0 AND Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN voucher.AcMastId ELSE " +
            " CASE WHEN Account.ShrinkType=2 OR " +
            " (Account.ShrinkType=0 AND Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Account.ShrinkType=0 AND Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN voucher.AcHeadId ELSE voucher.AcSubId END END As ACSUBID, " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 " +
            " OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN '' ELSE VOUCHER.VOUCHERID  end AS VOUCHERID , " +
            "CASE WHEN Account.ShrinkType<>0 THEN '' ELSE VoucherBillType.pfix  END AS ABRIVATION, " +
            "CASE WHEN Account.ShrinkType<>0 THEN '' ELSE Narration.Narration END AS NARRATION, " +
            "CASE WHEN Account.ShrinkType<>0 THEN '' ELSE Billmast.BillmastId END AS BILLMASTID, " +
            "Account.ACCOUNT,Account.ACCOUNTK,Account.PrintOrder,Account.Pname, " +
            "CASE WHEN Account.ShrinkType=1 " +
            " OR Billmast.ShrinkType =1 " +
            " OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN ' As per details '  ELSE achead.pfix END AS ACHEADPFIX, " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 " +
            "OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            " THEN '' ELSE AcSub.Account END AS ACNO, " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN '' ELSE AcSub.ShortAc END AS ShortAc, " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN '' ELSE AcSub.Pfix END AS AcSubPfix, " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN '' ELSE AcSub.Pzero END AS AcSubPzero, " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN 0 ELSE ISNULL(AcSub.Vcno,0) END AS AcSubVcNo, " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN '' ELSE AcSub.Sfix END AS AcSubSfix, " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN '' ELSE AcSub.Name END AS NAME , " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN '' ELSE AcMastK.NameK END AS NAMEK , " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN '' ELSE voucher.Remark END AS REMARKS, " +
            "CASE WHEN Account.ShrinkType<>0 THEN  " +
            "'' ELSE Billmast.BillNo end AS BILLNO,  " +
            "CASE WHEN Account.ShrinkType<>0 THEN  " +
            "'' ELSE Billmast.pFIX end AS BILLPFIX,  " +
            "CASE WHEN Account.ShrinkType<>0 THEN  " +
            "0 ELSE Billmast.vCNO end AS BILLVCNO,  " +
            "CASE WHEN Account.ShrinkType<>0 THEN  " +
            "'' ELSE Billmast.SFIX end AS BILLSFIX, " +
            "CASE WHEN Account.ShrinkType<>0 THEN '' ELSE Billmast.MId end As MID, " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN '' ELSE PartyAll.Pfix  end As PartyNoPfix, " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN 0 ELSE PartyAll.Vcno  end As PartyNoVcno, " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN '' ELSE PartyAll.Sfix  end As PartyNoSfix, " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN '' ELSE PartyAll.PartyNo  end As PartyNo, " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN '' ELSE voucher.CqLeafNo END AS CqLeafNo, " +
            " SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.DR ELSE 0.00 END ) AS DR, " +
            " SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 ELSE VOUCHER.DR END ) AS AJDR, " +
            " SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.CR ELSE 0.00 END ) AS CR, " +
            " SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 ELSE VOUCHER.CR END ) AS AJCR " +
            " FROM Billmast " + strNoLock + " INNER JOIN voucher ON Billmast.BillmastId = voucher.BillMastId " +
            " LEFT OUTER JOIN Narration " + strNoLock + " ON Billmast.BillmastId = Narration.BillMastId AND Narration.R = 0 " +
            " LEFT OUTER JOIN VoucherBillType " + strNoLock + " ON Billmast.VcTypeSubId = VoucherBillType.VoucherbilltypeId AND VoucherBillType.R = 0 " +
            " LEFT OUTER JOIN AcSub " + strNoLock + " ON voucher.AcSubId = AcSub.AcMastId AND AcSub.R = 0 " +
            " LEFT OUTER JOIN AcMastK " + strNoLock + " ON Acsub.AcMastId = AcmastK.AcmastId AND AcmastK.R = 0 AND AcmastK.Lang = '" + Settings.generalSetting.lang + "'" +
            " LEFT OUTER JOIN AcHead " + strNoLock + " ON voucher.AcHeadId = AcHead.AcMastId AND AcHead.R = 0 " +
            " LEFT OUTER JOIN Account " + strNoLock + " ON voucher.AcMastId = Account.AcMastId AND Account.R = 0 " +
            " LEFT OUTER JOIN DescACMast " + strNoLock + " ON VOUCHER.DescAcMastId = DescACMast.ACMASTID AND DescACMast.R = 0 " +
            " LEFT OUTER JOIN PartyAll " + strNoLock + " ON AcSub.PartyMastId = PartyAll.PartyMastId " +
            " WHERE Billmast.R = 0 AND Billmast.T = 0 AND Voucher.R =0  " +
            " AND Voucher.Dt >= '" + fromDate + "' AND Voucher.Dt<='" + toDate + "' AND " +
            " ISNULL(ACCOUNT.ACACTID,'') != '#ACACTCASH' AND " + strWhere +
            " GROUP BY Billmast.Dt,voucher.AcMastId, " +
            " CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType =1 or (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            " THEN voucher.ACMASTID ELSE voucher.ACHEADID END , " +
            "CASE WHEN Account.ShrinkType=1 " +
            " OR Billmast.ShrinkType = 1 or (Account.ShrinkType=0 AND Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Account.ShrinkType=0 AND Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN voucher.AcMastId ELSE  " +
            " CASE WHEN Account.ShrinkType=2 OR " +
            " (Account.ShrinkType=0 and Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Account.ShrinkType=0 and Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN voucher.AcHeadId ELSE voucher.AcSubId END END , " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR " +
            "(Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or " +
            "(Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            " THEN '' ELSE VOUCHER.VOUCHERID  end  ,  " +
            "Billmast.UN,Billmast.UC, " +
            "CASE WHEN Account.ShrinkType<>0 THEN '' ELSE VoucherBillType.pfix  END , " +
            " CASE WHEN Account.ShrinkType<>0 THEN '' ELSE Narration.Narration END , " +
            " CASE WHEN Account.ShrinkType<>0 THEN '' ELSE Billmast.BillmastId END , " +
            " Account.Account,Account.AccountK,Account.PrintOrder,Account.Pname, " +
            " CASE WHEN Account.ShrinkType=1  OR Billmast.ShrinkType =1  " +
            "OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0) THEN ' As per details '  ELSE achead.pfix END, " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
            "THEN '' ELSE AcSub.Account END ,  CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
            "THEN '' ELSE AcSub.ShortAc END , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
            "THEN '' ELSE AcSub.Pfix END , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
            "THEN 0 ELSE ISNULL(AcSub.Vcno,0) END , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
            "THEN '' ELSE AcSub.Sfix END , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
            "THEN '' ELSE AcSub.Name END  ,  " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
            "THEN '' ELSE AcmastK.NameK END  ,  CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
            "THEN '' ELSE voucher.Remark END ,  CASE WHEN Account.ShrinkType<>0 THEN  " +
            "'' ELSE Billmast.BillNo end ,  " +
            "CASE WHEN Account.ShrinkType<>0 THEN  " +
            "'' ELSE Billmast.pFIX end , " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
            "THEN '' ELSE AcSub.Pzero END , CASE WHEN Account.ShrinkType<>0 THEN  " +
            "0 ELSE Billmast.vCNO end , " +
            "CASE WHEN Account.ShrinkType<>0 THEN  " +
            "'' ELSE Billmast.SFIX end , " +
            "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
            "THEN '' ELSE PartyAll.Pfix  end , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
            "THEN 0 ELSE PartyAll.Vcno  end , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
            "THEN '' ELSE PartyAll.Sfix  end, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
            "THEN '' ELSE PartyAll.PartyNo end , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
            "THEN '' ELSE voucher.CqLeafNo END , " +
            "CASE WHEN Account.ShrinkType<>0 THEN '' ELSE Billmast.MId end " +
            " HAVING SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' " +
            " THEN VOUCHER.DR ELSE 0.00 END ) +  SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 " +
            " ELSE VOUCHER.DR END ) +  SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.CR " +
            " ELSE 0.00 END ) +  SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 ELSE VOUCHER.CR END ) > 0 " +
            " ORDER BY Account.Pname";
            // The config value "#CM547" is read for the logged-in user and decides the order of
            // the sort keys appended after Account.Pname.
            ConfigMastDB objConfigMastDB = new ConfigMastDB(_loginModel);
            int cm547 = (int)objConfigMastDB.getConfigNByID("#CM547", _loginModel.UserId);
            // Each expression appended here also appears in the GROUP BY list. That is required,
            // because a grouped query can only sort on grouped expressions. When the value is 1,
            // rows for one account are ordered by sub-account prefix, number and suffix first, and
            // then by bill prefix, number and suffix.
            if (cm547 == 1)
            {
                strSQL +=
                    ",CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
                    "THEN '' ELSE AcSub.Pfix END, " +
                    " CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
                    "THEN 0 ELSE ISNULL(AcSub.Vcno,0) END, " +
                    "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
                    "THEN '' ELSE AcSub.Sfix END, " +
                     "CASE WHEN Account.ShrinkType<>0 THEN  " +
                    "'' ELSE Billmast.pFIX end, " +
                    "CASE WHEN Account.ShrinkType<>0 THEN  " +
                    "0 ELSE Billmast.vCNO end , " +
                    "CASE WHEN Account.ShrinkType<>0 THEN  " +
                    "'' ELSE Billmast.SFIX end";
            }
            else
            {
                // For any other config value, the same six keys are used in the opposite order,
                // bill number first and sub-account number second. Either way, the text begins
                // with a comma because it continues the ORDER BY Account.Pname clause that ends
                // the query.
                strSQL +=
                    ",CASE WHEN Account.ShrinkType<>0 THEN  " +
                    "'' ELSE Billmast.pFIX end, " +
                    "CASE WHEN Account.ShrinkType<>0 THEN  " +
                    "0 ELSE Billmast.vCNO end , " +
                    "CASE WHEN Account.ShrinkType<>0 THEN  " +
                    "'' ELSE Billmast.SFIX end, " +
                    "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
                    "THEN '' ELSE AcSub.Pfix END, " +
                    " CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0) " +
                    "THEN 0 ELSE ISNULL(AcSub.Vcno,0) END, " +
                    "CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType = 1 OR (Billmast.ShrinkType = 2 and Voucher.Dr <> 0) or (Billmast.ShrinkType = 3 and Voucher.Cr <> 0)  " +
                    "THEN '' ELSE AcSub.Sfix END";
            }
            // The query is sent only after the ORDER BY suffix has been added. Running strSQL
            // before that point would give a different sort order.
            DataBase objDataBase = new DataBase(_loginModel);
            DataSet ds;
            using (IDbConnection cn = objDataBase.GetConnection())
            {
                ds = objDataBase.ExecuteDataset(cn, CommandType.Text, strSQL);
            }
            return ds;
        }
    }
}
