/*
 * Builds one large SQL query for the day book report, runs it, and hands back the rows as a
 * DataSet. The filters come first: the date range and the location and section ids are escaped and
 * turned into WHERE text. Three lookups then shape the query: a configuration number picks extra
 * grouping and sort columns, the location's core flag picks the view to read, and the company's
 * customer id picks the voucher column. Each non-aggregate column in the SELECT list is repeated
 * in the GROUP BY. Those paired blocks must be kept in step whenever either one is edited.
 */
using System;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using System.Data;
namespace DataAccess
{
    public partial class AccountDB
    {

        /// <summary>
        /// Returns one result table. Each row is a group of day book rows that share a date, a day
        /// book date, an account and the detail columns still shown after the shrink rules blank
        /// some of them. The cash and non-cash debits and credits of the group are summed into
        /// separate columns. Dates are passed into the SQL as text and compared inclusively at both
        /// ends. Passing "#ALL" for locId or secId turns that filter off. The only result is the
        /// returned DataSet; the method writes nothing back to the database.
        /// </summary>
        public DataSet getDayBook(string fromDate,string toDate, string locId,string secId,string condiString,string strUserID)
        {
            // A null date becomes an empty literal. Each single quote is doubled so it stays part
            // of the literal and cannot close it; for example A'B is sent as A''B. The value is
            // still sent as text, and the server decides how it compares with Dt and DayBookDt.
            string safeFromDate = (fromDate ?? "").Replace("'", "''");
            // Escaped the same way as the start date. The range is inclusive at both ends, because
            // the WHERE uses >= and <= against these two literals.
            string safeToDate = (toDate ?? "").Replace("'", "''");

            // "1=1" is a filter that is always true. It lets the section test below be appended
            // with " AND " even when no location filter was set.
            string WhereClause = "1=1";
            // The test against "#ALL" is an exact, case-sensitive match. A null locId is not equal
            // to "#ALL", so it gets the filter LocId = '' rather than no filter at all.
            if (locId != "#ALL")
            {
                // Replaces the "1=1" placeholder instead of adding to it, so a location filter
                // always comes first in the clause.
                WhereClause = "LocId ='" + (locId ?? "").Replace("'", "''") + "'";
            }

            // Checked on its own, apart from locId. With locId "#ALL" and secId "S1", the clause
            // becomes "1=1 AND SecId ='S1'". With both ids set, it becomes "LocId ='L1' AND SecId
            // ='S1'".
            if (secId != "#ALL")
            {
                // Quotes are doubled here too. A null secId becomes SecId = '', as with locId.
                WhereClause = WhereClause + " AND SecId ='" + (secId ?? "").Replace("'", "''") + "'";
            }
            // Whatever text this setting holds is pasted right after the view name in the FROM
            // clause, before WHERE. It must therefore be text the server accepts in that spot.
            string nolock = Common.Settings.dbNoLockString;

            // The configuration and location lookups are built with the same login model as this
            // instance, so they work in the same context as the final query.
            ConfigMastDB _conMastDB = new ConfigMastDB(_loginModel);
            // The value of configuration "#CM547", cast to int, picks the extra column and sort
            // keys. Values 2, 3, 4 and 5 each add one grouped column: slno, vctypeid, or
            // BILLTYPEPNAME for both 4 and 5. Values 1 to 5 each get their own ORDER BY keys, and
            // any other value gets a default set. The same value is tested four separate times
            // below, so a new mode needs matching branches in the SELECT, GROUP BY and ORDER BY
            // sections.
            int voucherType = (int)_conMastDB.getConfigNByID("#CM547", strUserID);

            // Used only to read the core flag that chooses between the two views below.
            LocDB _LocDb = new LocDB(_loginModel);

            // Starts at 0, so any result other than 1 from getIsCore leads to the plain
            // DayBookView.
            int isCore = 0;
            // Uses the same "#ALL" test as the filter above, so the core flag always comes from
            // the location actually being filtered on.
            if (locId != "#ALL")
            {
                // Asks for the core flag of the one location the report is filtered to.
                isCore = _LocDb.getIsCore(locId);
            }
            else
            {
                // When every location is requested, the flag for location "#H" decides which view
                // the whole query reads.
                isCore = _LocDb.getIsCore("#H");
            }


            // Opens the SELECT list. DayType is 0 when DayBookDt is null and 1 otherwise. The same
            // long condition recurs in many columns: the row is collapsed when AcShrinkType is
            // non-zero, when VouchShrinkType is 1, when it is 2 on a debit row, or 3 on a credit
            // row, or when BillShrinkType is 1 or 3 on a '#ACACTCASH' row, or is 2 or 4 on any
            // row. A collapsed row shows '' for UC, UN and AP, and AcMastId in place of AcHeadId.
            // For ACSUBID, for example: AcShrinkType 1 gives AcMastId, AcShrinkType 2 gives
            // AcHeadId, and all three types at 0 gives AcSubId.
            string Qry = " SELECT DT,DayBookDt, ACMASTID,CASE WHEN DayBookDT is null then 0 else 1 End as DayType, "+
                                " CASE WHEN AcShrinkType<>0 OR VouchShrinkType =1 or ( VouchShrinkType = 2 and Dr <> 0) "+
                                " or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE UC END As UC, " +
                                " CASE WHEN AcShrinkType<>0 OR VouchShrinkType =1 or ( VouchShrinkType = 2 and Dr <> 0) " +
                                " or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE UN END As UN, " +
                                " CASE WHEN AcShrinkType<>0 OR VouchShrinkType =1 or ( VouchShrinkType = 2 and Dr <> 0) " +
                                " or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE AP END As AP, " +
                                " CASE WHEN AcShrinkType<>0 OR VouchShrinkType =1 or ( VouchShrinkType = 2 and Dr <> 0) " +
                                " or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN ACMASTID ELSE ACHEADID END As ACHEADID, " +
                                " CASE WHEN AcShrinkType=1  OR VouchShrinkType = 1 " +
                                " or (AcShrinkType=0 AND VouchShrinkType = 2 and Dr <> 0) " +
                                " or (AcShrinkType=0 AND VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN AcMastId ELSE " +
                                "  CASE WHEN AcShrinkType=2 OR " +
                                " (AcShrinkType=0 AND VouchShrinkType = 2 and Dr <> 0) " +
                                " or (AcShrinkType=0 AND VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN AcHeadId ELSE AcSubId END END As ACSUBID,";

            // The exact string "406" in the company's customer id swaps the voucher column. For
            // that id, the list shows BillMastID, blanked under the full collapse condition. For
            // every other id it shows VOUCHERID. The matching choice in the GROUP BY sits further
            // down and must use the same test.
            if (Common.Settings.companyInfo.aiscustomerID == "406")
            {
                // The output is named BillmastID. The shared block below also outputs BILLMASTID
                // with its own shorter condition. Column lookups by name in a DataTable ignore
                // case by default, so whoever reads the result has two columns with near-equal
                // names to tell apart.
                Qry = Qry + " CASE WHEN AcShrinkType<>0 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0) " +
                " or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE BillMastID  end AS BillmastID,";
            }
            else
            {
                // Under the full collapse condition, including the VouchShrinkType debit and
                // credit cases, the voucher id is blanked, so every voucher of a collapsed account
                // falls into one group.
                Qry = Qry + " CASE WHEN AcShrinkType<>0 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0) " +
                " or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE VOUCHERID  end AS VOUCHERID,";
            }

            // Only one of these three branches adds a column. voucherType 1, or any value outside
            // 2 to 5, adds none. Each SELECT branch has a twin in the GROUP BY below, and the two
            // must match exactly or the server rejects the query.
            if (voucherType == 2)
            {
                // slno falls back to the number 0, not '', when collapsed. This keeps the column
                // numeric, which matters because it is also a sort key when voucherType is 2.
                Qry = Qry + " CASE WHEN AcShrinkType<>0 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0) " +
                " or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN 0 ELSE slno  end  as slno ,";
            }
            else if (voucherType == 3)
            {
                // The vctypeid condition leaves out every VouchShrinkType test. A row collapsed
                // only through VouchShrinkType keeps its vctypeid, so its groups stay split by
                // that value.
                Qry = Qry + " CASE WHEN AcShrinkType<>0 " +
                      " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                      " OR (BillShrinkType = 2) " +
                      " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                      " OR (BillShrinkType = 4) " +
                      " THEN  '' ELSE vctypeid end AS VCTYPEID,";
            }
            else if (voucherType == 4 || voucherType == 5)
            {
                // voucherType 4 and 5 share this column. They differ only in the ORDER BY keys
                // added at the end.
                Qry = Qry + " CASE WHEN AcShrinkType<>0 " +
                        " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                        " OR (BillShrinkType = 2) " +
                        " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                        " OR (BillShrinkType = 4) " +
                        " THEN '' ELSE BILLTYPEPNAME END AS BILLTYPEPNAME,";
            }

            // Shared column list for every mode. Row amounts are split by DescAcActId:
            // '#ACACTCASH' rows feed DR and CR, all other rows feed AJDR and AJCR. For example, a
            // group with one cash debit of 100 and one other debit of 40 gives DR 100 and AJDR 40.
            // ACHEADPFIX shows the literal ' As per details ' when collapsed, but AcShrinkType 2
            // is not in its condition, so the prefix stays. Bill columns are blanked only by
            // AcShrinkType or BillShrinkType. Narration, unlike its neighbours, is not blanked by
            // BillShrinkType 4 alone. MINBILLVCNO and MAXBILLVCNO give the range of bill numbers
            // behind the bill-collapsed rows, with every other row counting as 0.
            Qry = Qry + " CASE WHEN AcShrinkType<>0 " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE ABRIVATION  END AS ABRIVATION, " +
                                " CASE WHEN AcShrinkType<>0 " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH')  " +
                                " THEN '' ELSE Narration END AS NARRATION, " +
                                " CASE WHEN AcShrinkType<>0 " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE BillmastId END AS BILLMASTID, ACCOUNT,ACCOUNTK,PrintOrder,Pname, " +
                                " CASE WHEN AcShrinkType=1  OR VouchShrinkType =1  " +
                                " OR (VouchShrinkType = 2 and Dr <> 0) or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN ' As per details '  ELSE ACHEADPFIX END AS ACHEADPFIX, " +
                                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE ACNO END AS ACNO, " +
                                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE ShortAc END AS ShortAc, " +
                                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0)" +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE AcSubPfix END AS AcSubPfix, " +
                                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE AcSubPzero END AS AcSubPzero, " +
                                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN 0 ELSE ISNULL(AcSubVcNo,0) END AS AcSubVcNo, " +
                                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE AcSubSfix END AS AcSubSfix, " +
                                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE Name END AS NAME , " +
                                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE NameK END AS NAMEK , " +
                                " CASE WHEN AcShrinkType<>0 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE REMARKS END AS REMARKS, " +
                                " CASE WHEN AcShrinkType<>0 " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN  '' ELSE BillNo end AS BILLNO, " +
                                " CASE WHEN AcShrinkType<>0 " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN  '' ELSE BILLPFIX end AS BILLPFIX, " +
                                " CASE WHEN AcShrinkType<>0 " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN  0 ELSE BILLVCNO end AS BILLVCNO, " +
                                " CASE WHEN AcShrinkType<>0 OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN  '' ELSE BILLSFIX end AS BILLSFIX, " +
                                " CASE WHEN AcShrinkType<>0 OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE MId end As MID, " +
                                " CASE WHEN AcShrinkType<>0 " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE SecId end As SecID, " +
                                " CASE WHEN AcShrinkType<>0 " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE LocId end As LocID, " +
                                " CASE WHEN AcShrinkType<>0 " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE PhId end As PhId, " +
                                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE PartyNoPfix  end As PartyNoPfix, " +
                                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN 0 ELSE PartyNoVcno  end As PartyNoVcno, " +
                                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE PartyNoSfix  end As PartyNoSfix, " +
                                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE PartyNo  end As PartyNo, " +
                                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE MemHdPfix  end As MemHdPfix, " +
                                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN 0 ELSE MemNoVcNo  end As MemNoVcNo, " +
                                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE MemberNo  end As MemberNo, " +
                                " CASE WHEN AcShrinkType<>0 OR VouchShrinkType = 1 " +
                                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN '' ELSE CqLeafNo END AS CqLeafNo, " +
                                " CASE WHEN (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN Secname ELSE '' END AS SecName, " +
                                " CASE WHEN (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " THEN SecnameK ELSE '' END AS SecNameK, " +
                                " SUM(CASE DescAcActId WHEN  '#ACACTCASH' THEN DR ELSE "+
                                " 0.00 END ) AS DR, "+
                                " SUM(CASE DescAcActId WHEN  '#ACACTCASH' THEN 0.00 ELSE DR END "+
                                " ) AS AJDR, "+
                                " SUM(CASE DescAcActId WHEN  '#ACACTCASH' THEN CR ELSE "+
                                " 0.00 END ) AS CR, "+
                                " SUM(CASE DescAcActId WHEN  '#ACACTCASH' THEN 0.00 ELSE CR END "+
                                " ) AS AJCR,  MIN(CASE "+
                                " WHEN (BillShrinkType = 1 and DescAcActId = '#ACACTCASH') or  "+
                                " (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " then BILLVCNO else 0 "+
                                " END ) AS MINBILLVCNO, MAX(CASE"+
                                " WHEN (BillShrinkType = 1 and DescAcActId = '#ACACTCASH') or "+
                                " (BillShrinkType = 2) " +
                                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                                " OR (BillShrinkType = 4) " +
                                " then BILLVCNO else 0 END "+
                                " ) AS MAXBILLVCNO ";

            // Only a core flag of exactly 1 selects DayBookViewCore. Both views must expose every
            // column named in this query.
            if (isCore == 1)
            {
                // The no-lock text follows the view name, and the WHERE clause is appended right
                // after it.
                Qry = Qry + " FROM DayBookViewCore " + nolock;
            }
            else
            {
                // Default source for a core flag of 0 or any other value.
                Qry = Qry + " FROM DayBookView " + nolock;
            }

            // A row comes in through one of two routes. If DayBookDt is null, Dt must fall in the
            // range. If DayBookDt is set, only DayBookDt is tested. For example, a row whose Dt is
            // before the range but whose DayBookDt is inside it is included, and a row whose Dt is
            // inside but whose DayBookDt lies outside is left out. The GROUP BY starts with Dt,
            // DayBookDt, AcMastId and the exact ACHEADID and ACSUBID expressions from the SELECT,
            // so the blanked values merge rows.
            Qry = Qry +" WHERE ((Dt >= '" + safeFromDate + "' AND Dt<='"+safeToDate+"' and daybookDT is null) "+
                " or (DayBookDt >= '" + safeFromDate + "' AND DayBookDt<='" + safeToDate + "' )) "+
                " AND " + WhereClause + " GROUP BY Dt,DayBookDt,AcMastId, "+
                " CASE WHEN AcShrinkType<>0 OR VouchShrinkType =1 or (VouchShrinkType = 2 and Dr <> 0) "+
                " or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN ACMASTID ELSE ACHEADID END , "+
                " CASE WHEN AcShrinkType=1  OR VouchShrinkType = 1 " +
                " OR (AcShrinkType=0 AND VouchShrinkType = 2 and Dr <> 0) "+
                " or (AcShrinkType=0 AND VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN AcMastId ELSE " +
                "  CASE WHEN AcShrinkType=2 OR " +
                " (AcShrinkType=0 and VouchShrinkType = 2 and Dr <> 0) "+
                " or (AcShrinkType=0 and VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN AcHeadId ELSE AcSubId END END ,";

            // Twin of the customer-id branch in the SELECT list. The two tests must stay
            // identical, or the grouped column no longer matches the selected one.
            if (Common.Settings.companyInfo.aiscustomerID == "406")
            {
                // The expression must match the BillmastID select expression character for
                // character in its logic. Otherwise the server treats the selected column as
                // neither grouped nor aggregated.
                Qry = Qry + " CASE WHEN AcShrinkType<>0 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0) " +
                " or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE BillmastID  end  , ";
            }
            else
            {
                // Grouping by the blanked VOUCHERID is what merges every voucher of a collapsed
                // account into a single output row.
                Qry = Qry + " CASE WHEN AcShrinkType<>0 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0) " +
                " or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE VOUCHERID  end  , ";
            }

            // Twin of the voucherType branch in the SELECT list. Any change to one branch must be
            // made to the other.
            if (voucherType == 2)
            {
                // Same expression as the slno select column. Grouping on it keeps uncollapsed rows
                // with different slno values in separate output rows.
                Qry = Qry + " CASE WHEN AcShrinkType<>0 OR VouchShrinkType = 1 "+
                " OR (VouchShrinkType = 2 and Dr <> 0) "+
                " or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN 0 ELSE slno  end  , "; 
            }
            else if (voucherType == 3)
            {
                // Same shorter condition as the vctypeid select column, with no VouchShrinkType
                // tests.
                Qry = Qry + " CASE WHEN AcShrinkType<>0 " +
                      " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                      " OR (BillShrinkType = 2) " +
                      " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                      " OR (BillShrinkType = 4) " +
                      " THEN  '' ELSE vctypeid end,"; 
            }
            else if (voucherType == 4 || voucherType == 5)
            {
                // Shared by voucherType 4 and 5, like the BILLTYPEPNAME select column.
                Qry = Qry + " CASE WHEN AcShrinkType<>0 " +
                        " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                        " OR (BillShrinkType = 2) " +
                        " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                        " OR (BillShrinkType = 4) " +
                        " THEN '' ELSE BILLTYPEPNAME END ,"; 
            }
            // Groups by the rest of the non-aggregate select list, in the same logical order: UC,
            // UN, AP, ABRIVATION, Narration, BillmastId, the plain Account, AccountK, PrintOrder
            // and Pname, then the account prefix, number and name columns, REMARKS, BillNo and
            // BILLPFIX. Because these are the blanked forms, two collapsed rows that differ only
            // in a blanked column land in the same group. Their amounts are then added together.
            Qry = Qry + " CASE WHEN AcShrinkType<>0 OR VouchShrinkType =1 or ( VouchShrinkType = 2 and Dr <> 0) " +
                " OR (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE UC END , CASE WHEN AcShrinkType<>0 OR VouchShrinkType =1 or ( VouchShrinkType = 2 and Dr <> 0) " +
                " or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE UN END , CASE WHEN AcShrinkType<>0 OR VouchShrinkType =1 or ( VouchShrinkType = 2 and Dr <> 0) " +
                " or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE AP END , " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE ABRIVATION  END , " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH')  " +
                " THEN '' ELSE Narration END , " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE BillmastId END , " +
                " Account,AccountK,PrintOrder,Pname, " +
                " CASE WHEN AcShrinkType=1  OR VouchShrinkType =1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0) or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN ' As per details '  ELSE ACHEADPFIX END , " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE ACNO END , " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE ShortAc END , " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE AcSubPfix END , " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN 0 ELSE ISNULL(AcSubVcNo,0) END , " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE AcSubSfix END , " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE Name END  , " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE NameK END  , " +
                " CASE WHEN AcShrinkType<>0 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE REMARKS END , " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  '' ELSE BillNo end , " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  '' ELSE BILLPFIX end , "; 

            // AcSubPzero, BILLVCNO and BILLSFIX are grouped here, in a different order from the
            // SELECT list. GROUP BY order does not affect the result, but each expression must
            // still match its select twin.
            Qry = Qry + " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE AcSubPzero END , " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  0 ELSE BILLVCNO end , " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  '' ELSE BILLSFIX end , ";

            // The last grouped columns cover the party and member numbers, cheque leaf, section
            // names and the MId, SecId, LocId and PhId ids. SecName and SecNameK are the reverse
            // of the rest: they show a value only under BillShrinkType 3 on cash rows or
            // BillShrinkType 4, and are '' otherwise. This string ends the GROUP BY with no
            // trailing comma, so the HAVING that follows can be appended directly.
            Qry = Qry + "CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE PartyNoPfix  end , " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN 0 ELSE PartyNoVcno  end , " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE PartyNoSfix  end , " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE PartyNo end , " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE MemHdPfix  end , " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN 0 ELSE MemNoVcNo  end , " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE MemberNo  end , " +
                " CASE WHEN AcShrinkType<>0 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE CqLeafNo END , " +
                " CASE WHEN (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN Secname ELSE '' END , " +
                " CASE WHEN (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN SecnameK ELSE '' END, " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE MId end, " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE SecId End, " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE LocId end, " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE PhId end "; 
			
			// Drops any group whose four totals add up to zero, since DR + AJDR + CR + AJCR equals
			// the sum of all raw debits and credits in the group. A group with a cash debit of 100
			// and nothing else is kept. A group whose rows all carry 0 in both Dr and Cr is
			// dropped. ORDER BY Pname is always the first sort key, and the branches below add
			// more keys after it.
			Qry = Qry +" HAVING SUM(CASE DescAcActId WHEN '#ACACTCASH' THEN DR ELSE " +
                " 0.00 END ) + "+
                " SUM(CASE DescAcActId WHEN '#ACACTCASH' THEN 0.00 ELSE DR END " +
                " ) + "+
                " SUM(CASE DescAcActId WHEN '#ACACTCASH' THEN CR ELSE " +
                " 0.00 END ) +"+ 
                " SUM(CASE DescAcActId WHEN '#ACACTCASH' THEN 0.00 ELSE CR END " +
                " ) <> 0 ORDER BY Pname";

            // Each branch adds sort keys after Pname. Every key must be a grouped expression or an
            // aggregate, or the server rejects the query. For voucherType 1 the keys are the
            // account sub number parts followed by the bill number parts.
            if (voucherType == 1)
            {
                // The leading ", " continues the ORDER BY after Pname. The account sub number is
                // sorted as prefix, number and suffix, with a null AcSubVcNo sorted as 0, and then
                // the bill prefix, number and suffix.
                Qry = Qry + ", " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE AcSubPfix END, " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN 0 ELSE ISNULL(AcSubVcNo,0) END, " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE AcSubSfix END, " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  '' ELSE BILLPFIX end, " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  0 ELSE BILLVCNO end , " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  '' ELSE BILLSFIX end";
            }
            else if (voucherType == 2)
            {
                // voucherType 2 sorts by the bill number parts and then by slno. slno is valid
                // here only because the GROUP BY branch for voucherType 2 grouped it.
                Qry = Qry + ", CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  '' ELSE BILLPFIX end, " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  0 ELSE BILLVCNO end , " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  '' ELSE BILLSFIX end, " +
                " CASE WHEN AcShrinkType<>0 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0) " +
                " or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN 0 ELSE slno  end";
            }
            else if (voucherType == 3)
            {
                // voucherType 3 sorts by vctypeid first, which the matching GROUP BY branch
                // grouped. The account sub number and the bill number parts come next.
                Qry = Qry + ", CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  '' ELSE vctypeid end, " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE AcSubPfix END, " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN 0 ELSE ISNULL(AcSubVcNo,0) END, " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE AcSubSfix END, " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  '' ELSE BILLPFIX end, " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  0 ELSE BILLVCNO end , " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  '' ELSE BILLSFIX end";
            }
            else if (voucherType == 4)
            {
                // voucherType 4 sorts by BILLTYPEPNAME and then the bill number parts. The
                // voucherType 4 and 5 GROUP BY branch grouped BILLTYPEPNAME.
                Qry = Qry + ", CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE BILLTYPEPNAME END, " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  '' ELSE BILLPFIX end, " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  0 ELSE BILLVCNO end , " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  '' ELSE BILLSFIX end";
            }
            else if (voucherType == 5)
            {
                // voucherType 5 sorts by BILLTYPEPNAME and then by SUM(CR) and SUM(DR). These two
                // are aggregates over every row in the group, cash and non-cash together, so they
                // are not the same as the split CR and DR output columns.
                Qry = Qry + ", CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE BILLTYPEPNAME END,SUM(CR),SUM(DR)"; 
            }
            else
            {
                // Default for voucherType 1 to 5 missing, which includes 0 and negative values.
                // The bill number parts are sorted before the account sub number parts, the
                // reverse of the voucherType 1 order.
                Qry = Qry + ", CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  '' ELSE BILLPFIX end, " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  0 ELSE BILLVCNO end , " +
                " CASE WHEN AcShrinkType<>0 " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN  '' ELSE BILLSFIX end";

                // The account sub number parts use the same collapse condition as their select
                // columns, so all collapsed groups sort together, with '' and 0 in these keys.
                Qry = Qry + ", CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE AcSubPfix END, " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN 0 ELSE ISNULL(AcSubVcNo,0) END, " +
                " CASE WHEN AcShrinkType = 1 OR AcShrinkType=2 OR VouchShrinkType = 1 " +
                " OR (VouchShrinkType = 2 and Dr <> 0)  or (VouchShrinkType = 3 and Cr <> 0) " +
                " OR (BillShrinkType = 1 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 2) " +
                " OR (BillShrinkType = 3 AND DescAcActId = '#ACACTCASH') " +
                " OR (BillShrinkType = 4) " +
                " THEN '' ELSE AcSubSfix END";
            }

            // A database helper built from the same login model runs the finished query string as
            // plain text.
            DataBase _db = new DataBase(_loginModel);

            // Assigned only inside the using block below, and returned once the connection has
            // been disposed.
            DataSet _dataSet;

            // The using block disposes the connection on both normal exit and exception, so an
            // error inside ExecuteDataset never leaves it open.
            using (IDbConnection conn = _db.GetConnection())
            {
                // Runs the whole query in one call. A SQL error is not caught here, so it
                // propagates to the caller, and no partial DataSet is returned.
                _dataSet = _db.ExecuteDataset(conn, CommandType.Text, Qry);
            }

            // Returns the DataSet produced by ExecuteDataset. The result holds the grouped,
            // filtered and ordered day book rows.
            return _dataSet;
        }
    }
}
