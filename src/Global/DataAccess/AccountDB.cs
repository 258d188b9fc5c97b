/*
 * Builds and runs T-SQL report queries over vouchers and accounts, returning DataSets for day
 * books, cash chitta listings, monthly ledgers and balance lists, and decimals for single opening
 * or closing balances. Most methods share one pattern: they pass the date, location and section
 * arguments through EscapeSql, build a filter that starts as "1=1" and skips a part when its value
 * is "#ALL", and splice it into SQL joining Billmast and voucher. That SQL keeps rows with R = 0,
 * T = 0 and a voucher date inside the inclusive range. It runs on a connection from a DataBase
 * built from _loginModel and disposed by a using block. Balance methods call the server functions
 * AcOpBal or AcClBal, named with the Settings.dbFuncPfix prefix, and the overloads without a
 * year-start argument read it from _loginModel.LocModel.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using Common.Model;
using Common;
 
namespace DataAccess
{
   public partial class AccountDB
    {
       /// <summary>
       /// LoginModel to assimilate all data of the user who is logged in currently      
       /// </summary>
       private Common.Model.LoginModel _loginModel { get; set; }

       /// <summary>
       /// Get the MultiColumnDayBook for the specified date range
       /// </summary>
       /// <param name="fromDate"></param>
       /// <param name="toDate"></param>
       /// <param name="locId"></param>
       /// <param name="secId"></param>
       /// <param name="condiString"></param>
       /// <param name="orderString"></param>
       /// <returns></returns>
       public DataSet getMultiColumnDayBook(string fromDate, string toDate, string locId, string secId, string condiString, string orderString)
       {
           // The four filter values go through EscapeSql before being placed inside quoted SQL
           // literals below; condiString and orderString are not spliced in by this method.
           fromDate = EscapeSql(fromDate);
           toDate = EscapeSql(toDate);
           locId = EscapeSql(locId);
           secId = EscapeSql(secId);

           // Starting from "1=1" keeps the WHERE valid when both values are "#ALL". Here the
           // location branch replaces the text while the section branch appends: locId "L1" and
           // secId "#ALL" give "Billmast.LocId ='L1'", and locId "#ALL" with secId "S1" gives "1=1
           // AND Billmast.SecId ='S1'".
           string lckLocStr = "1=1";
           if (locId != "#ALL")
           {
               lckLocStr = "Billmast.LocId ='" + locId + "'";
           }

           if (secId != "#ALL")
           {
               lckLocStr = lckLocStr + " AND Billmast.SecId ='" + secId + "'";
           }


           // Inserted after each table name in the FROM and JOIN clauses, so every joined table
           // gets the same setting.
           string noLockString = Settings.dbNoLockString;

           DataBase db = new DataBase(_loginModel);



           // Returns one row per date, TNo, voucher serial number and account. When ShrinkType is
           // nonzero the per-bill columns (voucher id, prefix, narration, bill id, sub-account
           // details, remark, bill number) become '' so that lines which differ only in those
           // merge into one group. ShrinkType 1 reports AcMastId as ACSUBID and ' As per details '
           // as ACHEADPFIX, and ShrinkType 2 reports AcHeadId as ACSUBID. Amounts are split by
           // Account.ACACTID into cash (CDR/CCR), bank (BDR/BCR) and all other (ODR/OCR) columns;
           // for example, a cash-account line with DR 100 adds 100 to CDR only.
           string str = @"SELECT Billmast.DT,Billmast.UN,Billmast.UC,Billmast.TNo,
                            BillAdd.PartyBillNo,
                                    voucher.slno,voucher.ACMASTID, CASE WHEN Billmast.ShrinkType <>0 THEN voucher.ACMASTID ELSE voucher.ACHEADID END As ACHEADID, 
                                    CASE WHEN Billmast.ShrinkType = 1 THEN voucher.AcMastId ELSE 
                                     CASE WHEN BillMast.ShrinkType= 2 THEN voucher.AcHeadId ELSE voucher.AcSubId END
                                     END As ACSUBID, 
									CASE WHEN Billmast.ShrinkType <>0 THEN '' ELSE VOUCHER.VOUCHERID  end AS VOUCHERID , 
                                    CASE WHEN Billmast.ShrinkType <>0 THEN '' ELSE VoucherBillType.pfix  END AS ABRIVATION, 
									CASE WHEN Billmast.ShrinkType <>0 THEN '' ELSE Narration.Narration END AS NARRATION, 
									CASE WHEN Billmast.ShrinkType <>0 THEN '' ELSE Billmast.BillmastId END AS BILLMASTID, 
                                    Account.ACCOUNT,Account.AccountK, 
                                    CASE WHEN Billmast.ShrinkType =1 THEN ' As per details '  ELSE achead.pfix END AS ACHEADPFIX, 
                                    CASE WHEN Billmast.ShrinkType <> 0 THEN '' ELSE AcSub.Account END AS ACNO,
                                    CASE WHEN Billmast.ShrinkType <> 0 THEN '' ELSE AcSub.ShortAc END AS ShortAc,
									CASE WHEN Billmast.ShrinkType <> 0 THEN '' ELSE AcSub.Name END AS NAME ,
                                    CASE WHEN Billmast.ShrinkType <> 0 THEN '' ELSE AcMastK.NameK END AS NAMEK ,
									CASE WHEN Billmast.ShrinkType <> 0 THEN '' ELSE voucher.Remark END AS REMARKS, 
                          CASE WHEN Billmast.ShrinkType <> 0 THEN  '' ELSE Billmast.BillNo end AS BILLNO,
						  VoucherPreFix.Name As VcPfixName, 
                            SUM(CASE ACCOUNT.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.DR ELSE 0.00 END ) AS CDR, 
                            SUM(CASE ACCOUNT.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.CR ELSE 0.00 END ) AS CCR,
                            SUM(CASE ACCOUNT.ACACTID WHEN  '#ACACTBANK' THEN VOUCHER.DR ELSE 0.00 END ) AS BDR, 
                            SUM(CASE ACCOUNT.ACACTID WHEN  '#ACACTBANK' THEN VOUCHER.CR ELSE 0.00 END ) AS BCR, 
                            SUM(CASE WHEN ACCOUNT.ACACTID <> '#ACACTCASH' AND  
									  ACCOUNT.ACACTID <> '#ACACTBANK' THEN VOUCHER.DR ELSE 0.00 END) AS ODR,
                            SUM(CASE WHEN ACCOUNT.ACACTID <> '#ACACTCASH' AND  
								      ACCOUNT.ACACTID <> '#ACACTBANK' THEN VOUCHER.CR ELSE 0.00 END) AS OCR
                            FROM Billmast " + noLockString + @" INNER JOIN voucher ON Billmast.BillmastId = voucher.BillMastId AND Voucher.R = 0 
                            LEFT OUTER JOIN BillAdd " + noLockString + @" ON Billmast.BillmastId = BillAdd.BillmastId AND BillAdd.R = 0 
                            LEFT OUTER JOIN Narration " + noLockString + @" ON Billmast.BillmastId = Narration.BillMastId AND Narration.R = 0 
                            LEFT OUTER JOIN VoucherBillType " + noLockString + @" ON Billmast.VcTypeSubId = VoucherBillType.VoucherbilltypeId AND VoucherBillType.R = 0 
                            LEFT OUTER JOIN AcSub " + noLockString + @" ON voucher.AcSubId = AcSub.AcMastId AND AcSub.R = 0 
                            LEFT OUTER JOIN AcmastK  " + noLockString + @" ON Acsub.AcmastId = AcmastK.AcmastId AND AcMastK.R = 0 AND AcmastK.Lang ='" + Settings.generalSetting.lang + @"'
                            LEFT OUTER JOIN AcHead " + noLockString + @" ON voucher.AcHeadId = AcHead.AcMastId AND AcHead.R = 0 
                            LEFT OUTER JOIN Account " + noLockString + @" ON voucher.AcMastId = Account.AcMastId AND Account.R = 0 
                            LEFT OUTER JOIN VoucherPreFix " + noLockString + @" ON Voucher.PrefixId =  VoucherPreFix.VoucherPreFixid AND VoucherPreFix.R = 0 
                            WHERE Billmast.R = 0 AND Billmast.T = 0 
                            AND Voucher.Dt >= '" + fromDate + "' AND Voucher.Dt<='" + toDate + "' AND " + lckLocStr + @" GROUP BY Billmast.Dt,Billmast.TNo,voucher.slno,BillAdd.PartyBillNo,voucher.AcMastId, 
                            CASE WHEN Billmast.ShrinkType <>0 THEN voucher.AcMastId ELSE voucher.AcHeadId END , 
                            CASE WHEN Billmast.ShrinkType = 1 THEN voucher.AcMastId ELSE 
                            CASE WHEN BillMast.ShrinkType= 2 THEN voucher.AcHeadId ELSE voucher.AcSubId END
                            END , 
                            CASE WHEN Billmast.ShrinkType <>0 THEN '' ELSE VOUCHER.VOUCHERID  end  , 
                            Billmast.UN,Billmast.UC,
                            CASE WHEN Billmast.ShrinkType <>0 THEN '' ELSE VoucherBillType.pfix  END , 
                            CASE WHEN Billmast.ShrinkType <>0 THEN '' ELSE Narration.Narration END , 
							CASE WHEN Billmast.ShrinkType <>0 THEN '' ELSE Billmast.BillmastId END , 
							Account.Account,Account.AccountK, 
							CASE WHEN Billmast.ShrinkType =1 THEN ' as per details '  ELSE achead.pfix END , 
							CASE WHEN Billmast.ShrinkType <> 0 THEN '' ELSE AcSub.Account END , 
							CASE WHEN Billmast.ShrinkType <> 0 THEN '' ELSE AcSub.ShortAc END , 
							CASE WHEN Billmast.ShrinkType <> 0 THEN '' ELSE AcSub.Name END  , 
							CASE WHEN Billmast.ShrinkType <> 0 THEN '' ELSE AcMastK.NameK END  , 
							CASE WHEN Billmast.ShrinkType <> 0 THEN '' ELSE voucher.Remark END , 
                            CASE WHEN Billmast.ShrinkType <> 0 THEN  '' ELSE Billmast.BillNo end,
                            VoucherPreFix.Name  ,billmast.shrinktype,achead.pfix
                            HAVING SUM(CASE ACCOUNT.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.DR ELSE 0.00 END ) + 
                            SUM(CASE ACCOUNT.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.CR ELSE 0.00 END ) +
                            SUM(CASE ACCOUNT.ACACTID WHEN  '#ACACTBANK' THEN VOUCHER.DR ELSE 0.00 END ) +
                            SUM(CASE ACCOUNT.ACACTID WHEN  '#ACACTBANK' THEN VOUCHER.CR ELSE 0.00 END ) + 
                            SUM(CASE WHEN ACCOUNT.ACACTID <> '#ACACTCASH' AND  
							  ACCOUNT.ACACTID <> '#ACACTBANK' THEN VOUCHER.DR ELSE 0.00 END) +
                            SUM(CASE WHEN ACCOUNT.ACACTID <> '#ACACTCASH' AND  
							  ACCOUNT.ACACTID <> '#ACACTBANK' THEN VOUCHER.CR ELSE 0.00 END) >0 " +
                            @" ORDER BY Billmast.Dt,Billmast.TNo,voucher.slno ";
          
           

           // The DataSet is filled inside the using block, so the connection is disposed once
           // ExecuteDataset returns, and the DataSet is handed back afterwards.
           DataSet ds;
           using (IDbConnection cnn = db.GetConnection())
           {
               ds = db.ExecuteDataset(cnn, CommandType.Text, str);
           }

           return ds;
       }

       /// <summary>
       /// Get DayBook Status with Condition Account Wise
       /// </summary>
       /// <param name="fromDate"></param>
       /// <param name="toDate"></param>
       /// <param name="locId"></param>
       /// <param name="secId"></param>
       /// <param name="condiString"></param>
       /// <param name="orderString"></param>
       /// <returns></returns>
       public DataSet getDayBookForGalsaZa(string fromDate, string toDate, string locId, string secId, string condiString, string orderString) 
       {
          // The same escaping step as in the other report methods; only these four values reach
          // the SQL text.
          fromDate = EscapeSql(fromDate);
          toDate = EscapeSql(toDate);
          locId = EscapeSql(locId);
          secId = EscapeSql(secId);

          // Same "1=1" location and section filter as getMultiColumnDayBook, with the location
          // part replacing and the section part appending.
          string lckLocStr = "1=1";
          if (locId != "#ALL")
          {
              lckLocStr = "Billmast.LocId ='" + locId + "'";
          }
         
          if (secId != "#ALL")
          {
              lckLocStr = lckLocStr + " AND Billmast.SecId ='" + secId + "'";
          }

          string noLockString = Settings.dbNoLockString;

          // Returns one row per non-cash account (voucher.AcMastId) and side, where DRCRTYPE is 1
          // for lines with Dr > 0 and 0 otherwise. TOTVCH counts distinct bills. Each line is
          // classed by its DescACMast account: a cash contra goes to DR/CR, and any other contra
          // goes to AJDR/AJCR. When no DescACMast row matches, ACACTID is NULL, the CASE falls to
          // ELSE, and the line counts as an adjustment. Because WHERE tests ACCOUNT.ACACTID, lines
          // with no live Account row are dropped despite the LEFT JOIN. ORDER BY DRCRTYPE lists
          // the 0 rows before the 1 rows, each sorted by Pname.
          string str = @"SELECT COUNT(DISTINCT BILLMAST.BILLMASTID) AS TOTVCH,
                     Account.ACCOUNT,Account.ACCOUNTK,Account.PrintOrder,Account.Pname,
                     SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.DR ELSE 0.00 END ) AS DR, 
                     SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 ELSE VOUCHER.DR END ) AS AJDR, 
                     SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.CR ELSE 0.00 END ) AS CR, 
                     SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 ELSE VOUCHER.CR END ) AS AJCR, 
                     CASE WHEN Voucher.Dr >0 THEN 1 ELSE 0 END AS DRCRTYPE 
                     FROM Billmast (NOLOCK) INNER JOIN voucher ON 
                     Billmast.BillmastId = voucher.BillMastId AND Voucher.R = 0 
                     LEFT OUTER JOIN Account " + noLockString + @" ON voucher.AcMastId = Account.AcMastId AND Account.R = 0 
                     LEFT OUTER JOIN DescACMast " + noLockString + @" ON VOUCHER.DescAcMastId = DescACMast.ACMASTID AND DescACMast.R = 0 WHERE Billmast.R = 0 AND Billmast.T = 0 
                     AND Voucher.Dt >='" + fromDate + "' AND Voucher.Dt<='" + toDate + "' AND ACCOUNT.ACACTID != '#ACACTCASH' AND " + lckLocStr + @" GROUP BY voucher.AcMastId, 
                     Account.Account,Account.AccountK,Account.PrintOrder,Account.Pname,
                     CASE WHEN Voucher.Dr >0 THEN 1 ELSE 0 END 
                     HAVING SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.DR ELSE 0.00 END ) + 
                     SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 ELSE VOUCHER.DR END ) +
                     SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.CR ELSE 0.00 END ) + 
                     SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 ELSE VOUCHER.CR END ) >0 
                     ORDER BY DRCRTYPE,Account.Pname"; 
       
           
           // Filled and returned the same way as in getMultiColumnDayBook: the connection only
           // lives for the one ExecuteDataset call.
           DataSet ds;

           DataBase db = new DataBase(_loginModel);
           using (IDbConnection cnn = db.GetConnection())
           {
               ds = db.ExecuteDataset(cnn, CommandType.Text, str);
           }
            
           return ds;
       }

       /// <summary>
       /// Get DayBook account wise without the debit/credit type grouping
       /// </summary>
       /// <param name="fromDate"></param>
       /// <param name="toDate"></param>
       /// <param name="locId"></param>
       /// <param name="secId"></param>
       /// <param name="condiString"></param>
       /// <param name="orderString"></param>
       /// <returns></returns>
       public DataSet getDayBookForGalsaZa1(string fromDate, string toDate, string locId, string secId, string condiString, string orderString)
       {
           // Escaping step shared with getDayBookForGalsaZa; condiString and orderString do not
           // reach the SQL here either.
           fromDate = EscapeSql(fromDate);
           toDate = EscapeSql(toDate);
           locId = EscapeSql(locId);
           secId = EscapeSql(secId);

           // Builds the same location and section filter as getDayBookForGalsaZa.
           string lckLocStr = "1=1";
           if (locId != "#ALL")
           {
               lckLocStr = "Billmast.LocId ='" + locId + "'";
           }

           if (secId != "#ALL")
           {
               lckLocStr = lckLocStr + " AND Billmast.SecId ='" + secId + "'";
           }

           string noLockString = Settings.dbNoLockString;

           // Same as getDayBookForGalsaZa but without DRCRTYPE, so debit and credit lines of one
           // account fall into a single row. For example, an account with a cash-contra Dr 40 line
           // and a cash-contra Cr 15 line gives one row with DR 40 and CR 15, not two rows. Rows
           // are sorted by Pname only.
           string str = @"SELECT COUNT(DISTINCT BILLMAST.BILLMASTID) AS TOTVCH,
                     Account.ACCOUNT,Account.ACCOUNTK,Account.PrintOrder,Account.Pname,
                     SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.DR ELSE 0.00 END ) AS DR, 
                     SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 ELSE VOUCHER.DR END ) AS AJDR, 
                     SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.CR ELSE 0.00 END ) AS CR, 
                     SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 ELSE VOUCHER.CR END ) AS AJCR 
                     FROM Billmast (NOLOCK) INNER JOIN voucher ON 
                     Billmast.BillmastId = voucher.BillMastId AND Voucher.R = 0 
                     LEFT OUTER JOIN Account " + noLockString + @" ON voucher.AcMastId = Account.AcMastId AND Account.R = 0 
                     LEFT OUTER JOIN DescACMast " + noLockString + @" ON VOUCHER.DescAcMastId = DescACMast.ACMASTID AND DescACMast.R = 0 WHERE Billmast.R = 0 AND Billmast.T = 0 
                     AND Voucher.Dt >='" + fromDate + "' AND Voucher.Dt<='" + toDate + "' AND ACCOUNT.ACACTID != '#ACACTCASH' AND " + lckLocStr + @" GROUP BY voucher.AcMastId, 
                     Account.Account,Account.AccountK,Account.PrintOrder,Account.Pname 
                     HAVING SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.DR ELSE 0.00 END ) + 
                     SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 ELSE VOUCHER.DR END ) +
                     SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.CR ELSE 0.00 END ) + 
                     SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 ELSE VOUCHER.CR END ) >0 
                     ORDER BY Account.Pname";


           // Runs the query on a short-lived connection and returns the filled DataSet.
           DataSet ds;

           DataBase db = new DataBase(_loginModel);
           using (IDbConnection cnn = db.GetConnection())
           {
               ds = db.ExecuteDataset(cnn, CommandType.Text, str);
           }

           return ds;
       }

       /// <summary>
       /// Get CashChitta Summerised
       /// </summary>
       /// <param name="fromDate"></param>
       /// <param name="toDate"></param>
       /// <param name="strLocation"></param>
       /// <param name="strSubLocation"></param>
       /// <param name="condiString"></param>
       /// <param name="orderString"></param>
       /// <param name="isBilltypewiseSum"> </param>
       /// <returns></returns>
       public DataSet getCashChittaSummerised(string fromDate, string toDate, string strLocation, string strSubLocation,
                                              string condiString, string orderString,int isBilltypewiseSum)
       {
           // Escaping step; condiString and orderString are spliced in as SQL text further down.
           fromDate = EscapeSql(fromDate);
           toDate = EscapeSql(toDate);
           strLocation = EscapeSql(strLocation);
           strSubLocation = EscapeSql(strSubLocation);

           string noLockString = Settings.dbNoLockString;
           // Unlike the day-book methods, both the location and section parts are appended to
           // "1=1", so either or both can be present.
           string lockCondi = "1=1";

           if (strLocation != "#ALL")
           {
               lockCondi = lockCondi + " AND BILLMAST.LOCID ='" + strLocation + "'";
           }

           if (strSubLocation != "#ALL")
           {
               lockCondi = lockCondi + " AND BILLMAST.SECID ='" + strSubLocation + "'";
           }

           // A non-null, non-empty condiString is appended as a raw predicate, so it can refer to
           // any table or alias joined in the query below.
           if ((condiString != null) && (condiString != string.Empty))
           {
               lockCondi = lockCondi + " AND " + condiString;
           }

           // Lists voucher lines posted to cash accounts, which is enforced by the INNER JOIN on
           // Account with AcActId '#ACACTCASH', together with bill, user, narration and
           // sub-account details. NAME uses the DescACMast account when Billmast.ACSUBID is NULL,
           // and otherwise uses AcSub.ACCOUNT for TYPE 2 or AcSub.NAME for other types, followed
           // by a space and the voucher remark. For example, a NULL ACSUBID with DescACMast
           // 'Sales' and remark 'x' gives 'Sales x'. PARITCULARS is the same value with leading
           // spaces trimmed. The K columns use ACPARENTNAMEK or ACMASTK.NAMEK, with AcmastK
           // limited to Settings.generalSetting.lang.
           string str = @"SELECT Billmast.TNO, 
                         Billmast.BILLMASTID, Billmast.DT, Billmast.BILLNO, Billmast.LOCID, Billmast.RefNo,Billmast.SECID, 
                         Billmast.VCTYPESUBID, Billmast.VCTYPEID,  Billmast.AP, 
                         Billmast.AID,Billmast.UID, Billmast.UN, Billmast.UC,Billmast.UCID, Billmast.MID,Billmast.Vcno, voucher.AcMastId, 
                         voucher.ACHEADID,  voucher.ACSUBID, voucher.DR, voucher.CR, voucher.REMARK, VoucherBillType.name as VCSUBNAME,VoucherBillType.pfix AS VCPFIX, 
                         AcSub.ACCOUNT AS ACNO,AcSub.Pfix AS SubNoPfix,AcSub.Pzero As SubPzero,AcSub.Vcno AS SubVcno, AcSub.Sfix As SubSfix,AcSub.ShortAc, 
                         CASE WHEN BILLMAST.ACSUBID IS NULL THEN ISNULL(DescACMast.ACCOUNT,'') ELSE ISNULL((CASE WHEN ACSUB.TYPE=2 
                         THEN ACSUB.ACCOUNT ELSE ACSUB.NAME END),'') END  + ' ' + VOUCHER.REMARK AS NAME , 
                         CASE WHEN BILLMAST.ACSUBID IS NULL THEN LTRIM(ISNULL(DescACMast.ACCOUNT,'')) ELSE LTRIM(ISNULL((CASE WHEN ACSUB.TYPE=2 
                         THEN ACSUB.ACCOUNT ELSE ACSUB.NAME END),'')) END + ' ' + VOUCHER.REMARK AS PARITCULARS, 
                         CASE WHEN BILLMAST.ACSUBID IS NULL THEN ISNULL(DescACMast.ACCOUNTK,'') ELSE ISNULL((CASE WHEN ACSUB.TYPE=2 THEN ACSUB.ACPARENTNAMEK ELSE ACMASTK.NAMEK END),'') 
                         END AS NAMEK , 
                         CASE WHEN BILLMAST.ACSUBID IS NULL THEN LTRIM(ISNULL(DescACMast.ACCOUNTK,'')) ELSE LTRIM(ISNULL((CASE WHEN ACSUB.TYPE=2 THEN ACSUB.ACPARENTNAMEK ELSE ACMASTK.NAMEK END),'')) END 
                         AS PARITCULARSK, 
                         Narration.NARRATION,AcParent.Pfix as ACPFIX,Nomast.Abrv,APPUSER.PrintOrder AS APPrintOrder,UCAppUser.PrintOrder AS UCPrintOrder 
                         FROM Billmast " + noLockString + @"  INNER JOIN voucher " + noLockString + @" ON Billmast.BillmastId = voucher.BillMastId AND voucher.R = 0  
                         INNER JOIN APPUSER " + noLockString + @" ON Billmast.AID = APPUSER.APPUSERid 
                         LEFT JOIN APPUSER AS UCAppUser " + noLockString + @" ON Billmast.UCID = UCAPPUSER.APPUSERID 
                         LEFT JOIN Narration " + noLockString + @" ON  Billmast.BillmastId = Narration.billmastid AND Narration.R = 0   
                         LEFT JOIN AcSub " + noLockString + @" ON Billmast.AcSubId = AcSub.Acmastid 
                         LEFT JOIN ACMASTK " + noLockString + @" ON AcSub.AcmastId = AcmastK.AcmastId AND AcmastK.R = 0 AND AcmastK.Lang ='" + Settings.generalSetting.lang + @"'
                         Left join DescACMast " + noLockString + @" On Voucher.DescAcMastId = DescACMast.acmastid 
                         LEFT JOIN AcParent " + noLockString + @" ON AcSub.AcParentId = Acparent.AcmastId 
                         INNER JOIN VoucherBillType " + noLockString + @" ON Billmast.VcTypeSubId = VoucherBillType.VoucherbilltypeId AND VoucherBillType.R = 0 
                         INNER JOIN Account " + noLockString + @" ON voucher.AcMastId = Account.AcMastId AND  Account.R = 0 AND Account.AcActId = '#ACACTCASH'   
                         INNER JOIN Nomast " + noLockString + @" ON Billmast.NomastId = Nomast.NomastId   
                         WHERE " + lockCondi + @" AND Billmast.R = 0 AND Billmast.T = 0 
                         AND  Voucher.Dt >='" + fromDate + "' AND Voucher.Dt<='" + toDate + "'";

           // With isBilltypewiseSum 1 the detail part keeps only bill types with issumchitta = 0
           // and gets no ORDER BY here, because one cannot sit inside the first member of a UNION
           // ALL. Any other value appends the caller's orderString directly, and the plain detail
           // query is what runs.
           if (isBilltypewiseSum == 1)
           {
               str = str + @" AND VoucherBillType.issumchitta = 0";
           }
           else
           {
               str = str + @" ORDER BY " + orderString;
           }

           if (isBilltypewiseSum == 1)
           {
               // Adds one summary row per date, bill subtype, location, section and Nomast.Abrv
               // for bill types with issumchitta = 1, with DR and CR summed, TNO 'XX' and
               // PARITCULARS 'AS PER DETAILS'. For example, three such bills of one subtype on one
               // date with DR 10, 20 and 30 give a single row with DR 60. UNION ALL pairs columns
               // by position, so this column list must match the first SELECT in count and order.
               str = str + @" UNION ALL  SELECT 'XX' as tno, '' AS BILLMASTID, Billmast.DT, '' AS BILLNO, Billmast.LOCID, '' AS RefNo,Billmast.SECID, 
                         Billmast.VCTYPESUBID,'' AS VCTYPEID,  '' AS AP, 
                         '' AS AID, '' AS UID, '' AS UN, '' AS UC,'' AS UCID, '' AS MID,0 as vcno, '' AS AcmastId, 
                         '' AS ACHEADID, '' AS ACSUBID, SUM(voucher.DR) AS DR, SUM(voucher.CR) AS CR, '' AS REMARK, '' AS VCSUBNAME,'' AS VCPFIX, 
                         '' AS ACNO,'' AS SubNoPfix,'' As SubPzero,0 SubVcno, '' As SubSfix,'' AS ShortAc, '' AS NAME , 
                         'AS PER DETAILS' AS PARITCULARS, '' AS NAMEK , '' AS PARITCULARSK, '' AS NARRATION,'' AS ACPFIX, Nomast.Abrv 
                         , '' AS APPrintOrder,'' AS UCPrintOrder 
                         FROM Billmast " + noLockString + @"  INNER JOIN voucher " + noLockString + @" ON Billmast.BillmastId = voucher.BillMastId AND voucher.R = 0  
                         INNER JOIN VoucherBillType " + noLockString + @" ON Billmast.VcTypeSubId = VoucherBillType.VoucherbilltypeId AND VoucherBillType.R = 0 
                         INNER JOIN Account " + noLockString + @" ON voucher.AcMastId = Account.AcMastId AND  Account.R = 0 AND Account.AcActId = '#ACACTCASH'   
                         INNER JOIN Nomast  WITH (NOLOCK) ON Billmast.NomastId = Nomast.NomastId  
                         WHERE " + lockCondi + @" AND Billmast.R = 0 AND Billmast.T = 0 
                         AND  Voucher.Dt >='" + fromDate + "' AND Voucher.Dt<='" + toDate + @"'
                         AND VoucherBillType.issumchitta = 1
                         GROUP BY Billmast.Dt, Billmast.VCTYPESUBID,Billmast.LOCID,Billmast.SECID,Nomast.Abrv";

               // Outside the derived table QryTbl only the output column names exist, so a
               // caller's table-qualified orderString is mapped onto them. "AppUser.PrintOrder"
               // upper-cases to contain ".PRINTORDER" and becomes APPrintOrder, anything
               // containing ".VCNO" becomes VCPFIX,VCNO, and everything else becomes TNO.
               // orderString must be non-null on this path because ToUpper is called on it.
               if (orderString.ToUpper().Contains(".PRINTORDER"))
               {
                   orderString = "APPrintOrder";
               }
               else
               {
                   if (orderString.ToUpper().Contains(".VCNO"))
                   {
                       orderString = "VCPFIX,VCNO";
                   }
                   else
                   {
                       orderString = "TNO";
                   }
                  
               }

               // Wrapping the union in a derived table lets a single ORDER BY sort the detail rows
               // and the summary rows together.
               str = "SELECT * FROM (" + str + ") AS QryTbl ORDER BY " + orderString;

           }

           DataBase db = new DataBase(_loginModel);

           DataSet ds;
           using (IDbConnection cnn = db.GetConnection())
           {
               ds = db.ExecuteDataset(cnn, CommandType.Text, str);
           }

           return ds;
       }

       /// <summary>
       /// Get cash chitta summerised without view abstract vouchers
       /// </summary>
       /// <param name="fromDate"></param>
       /// <param name="toDate"></param>
       /// <param name="strLocation"></param>
       /// <param name="strSubLocation"></param>
       /// <param name="condiString"></param>
       /// <param name="orderString"></param>
       /// <returns></returns>
       public DataSet getCashChittaSummerised(string fromDate, string toDate, string strLocation, string strSubLocation,
                                              string condiString, string orderString)
       {
           // Passing 0 means no summary rows are added, and the detail rows come back ordered by
           // the caller's orderString.
           return getCashChittaSummerised(fromDate, toDate, strLocation, strSubLocation, condiString, orderString, 0);
       }
       
       /// <summary>
       ///  used in Cash Chitta
       /// </summary>
       /// <param name="fromDate"></param>
       /// <param name="toDate"></param>
       /// <param name="strLocation"></param>
       /// <param name="strSubLocation"></param>
       /// <param name="condiString"></param>
       /// <param name="orderString"></param>
       /// <returns></returns>
       public DataSet getCashChittaDetail(string fromDate, string toDate, string strLocation, string strSubLocation, string condiString, string orderString)
       {
           // Escaping step; condiString and orderString are inserted as raw SQL further down.
           fromDate = EscapeSql(fromDate);
           toDate = EscapeSql(toDate);
           strLocation = EscapeSql(strLocation);
           strSubLocation = EscapeSql(strSubLocation);

           DataBase db = new DataBase(_loginModel);

           string noLockString = Settings.dbNoLockString;
           string lockCondi = "1=1";

           // Both filter parts are appended to "1=1", so either or both can be present, and a
           // non-empty condiString adds one more AND predicate.
           if (strLocation != "#ALL")
           {
               lockCondi = lockCondi + " AND BILLMAST.LOCID ='" + strLocation + "'";
           }

           if (strSubLocation != "#ALL")
           {
               lockCondi = lockCondi + " AND BILLMAST.SECID ='" + strSubLocation + "'";
           }

           if ((condiString != null) && (condiString != string.Empty))
           {
               lockCondi = lockCondi + " AND " + condiString;
           }

           // Returns the non-cash side of cash transactions. The INNER JOIN on DescACMast keeps
           // only lines whose contra account is cash. The Account join carries AcActId !=
           // '#ACACTCASH' in its ON clause, so a cash-account line stays in the result with NULL
           // Account columns. Rows are grouped per bill and voucher account with DR and CR summed.
           // ShrinkType 1 blanks the remark and sub-account columns so that such lines merge.
           // PrintOrder comes from the AppUser matched on Billmast.UID. orderString is appended
           // after ORDER BY as is, so it must be a non-empty, valid sort list.
           string str = @"SELECT Billmast.BillmastId, Billmast.Dt, Billmast.BILLNO,Billmast.ShrinkType,Billmast.MId, Billmast.TNo,Billmast.Pfix,Billmast.VcNo,Billmast.Sfix,Billmast.UID,Billmast.UN,Billmast.AP,Billmast.UC,AppUser.PrintOrder, 
       sum(voucher.Dr) as DR,sum(voucher.Cr) as CR, 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE voucher.Remark end AS REMARKS, 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE AcSub.ACCOUNT end AS ACNO, 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE AcSub.ShortAc end AS ShortAc, 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE AcSub.Pfix end AS SubPfix, 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE AcSub.Pzero end AS SubPzero, 
       CASE WHEN Billmast.ShrinkType=1 THEN 0 ELSE AcSub.Vcno end AS SubVcno, 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE AcSub.Sfix end AS SubSfix, 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE AcSub.NAME end AS NAME, 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE AcMastK.NAMEK end AS NAMEK, 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE Achead.Pfix end AS ACPFIX, 
       Voucher.AcmastId,VoucherBillType.pfix AS VCPFIX,Narration.NARRATION, Account.ACCOUNT,Account.AccountK,Account.ACCOUNT AS PARITCULARS,Account.AccountK AS PARITCULARSK, 
       Account.Pname , Nomast.Abrv 
       FROM Billmast " + noLockString + @" INNER JOIN voucher ON Billmast.BillmastId = voucher.BillMastId AND voucher.R = 0  
       INNER JOIN AppUser ON Billmast.UID = AppUser.AppUserId 
       LEFT JOIN Narration " + noLockString + @" ON Billmast.BillmastId = Narration.BillmastId AND Narration.R = 0 
       LEFT JOIN Account " + noLockString + @" ON Voucher.AcmastId = Account.AcmastId AND Account.R = 0 AND Account.AcActId != '#ACACTCASH'  
       LEFT JOIN AcHead " + noLockString + @" ON Voucher.AcheadId = Achead.acmastId AND Achead.R = 0 
       LEFT JOIN AcSub " + noLockString + @" ON Voucher.AcSubId = AcSub.AcmastId AND AcSub.R = 0 
       LEFT JOIN AcmastK " + noLockString + @" ON AcSub.AcmastId = AcmastK.AcmastId AND Acmastk.R = 0 AND Acmastk.Lang ='" + Settings.generalSetting.lang + @"'
       INNER JOIN DescACMast " + noLockString + @" ON Voucher.DescAcMastId = DescACMast.AcmastId AND DescACMast.R=0 AND DescACMast.AcActId = '#ACACTCASH'  
       INNER JOIN VoucherBillType " + noLockString + @" ON Billmast.VcTypeSubId = VoucherBillType.VoucherbilltypeId AND VoucherBillType.R = 0 
       INNER JOIN Nomast " + noLockString + @" ON Billmast.NomastId = Nomast.NomastId AND Nomast.R = 0 
       WHERE Billmast.R = 0 AND Billmast.T =  0 AND " + lockCondi + @" AND Voucher.Dt >='" + fromDate + "' AND Voucher.Dt<='" + toDate + @"' GROUP BY Billmast.BillmastId,Voucher.AcmastId,Billmast.ShrinkType, 
       Billmast.Dt,Billmast.BillNo,Billmast.MId, 
       Billmast.TNo,Billmast.Pfix,Billmast.VcNo,Billmast.Sfix,Billmast.UID,AppUser.PrintOrder, 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE voucher.Remark end, 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE AcSub.ACCOUNT end , 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE AcSub.ShortAc end , 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE AcSub.Pfix end , 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE AcSub.Pzero end , 
       CASE WHEN Billmast.ShrinkType=1 THEN 0 ELSE AcSub.Vcno end , 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE AcSub.Sfix end , 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE AcSub.NAME end  , 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE AcMastK.NAMEK end , 
       CASE WHEN Billmast.ShrinkType=1 THEN '' ELSE Achead.Pfix end , 
       VoucherBillType.pfix, Narration.NARRATION,Billmast.AP,Billmast.Un,Billmast.Uc,Account.Account,Account.AccountK,Account.Pname,Nomast.Abrv 
       ORDER BY " + orderString;



           // Executes on a connection that is disposed right after the call and returns the
           // DataSet.
           DataSet ds;
           using (IDbConnection cnn = db.GetConnection())
           {
               ds = db.ExecuteDataset(cnn, CommandType.Text, str);
           }
           return ds;
       }

       /// <summary>
       /// FOR Reports
       /// </summary>
       /// <param name="fromDate"></param>
       /// <param name="toDate"></param>
       /// <param name="location"></param>
       /// <param name="subLocation"></param>
       /// <param name="condiString"></param>
       /// <param name="orderString"></param>
       /// <returns></returns>
       public DataSet getLedgerMonth(string fromDate, string toDate, string location, string subLocation, string condiString, string orderString)
       {
           // The year start is read from the login model and escaped like the arguments; both it
           // and the location values are passed on to AcOpBal below.
           fromDate = EscapeSql(fromDate);
           toDate = EscapeSql(toDate);
           location = EscapeSql(location);
           subLocation = EscapeSql(subLocation);
           string yearStartDt = EscapeSql(_loginModel.LocModel.yearStartDt);

           // Unlike the bill-based reports, these filters test Voucher.LocId and Voucher.SecId,
           // because the inner query reads Voucher without Billmast.
           string lockCondi = "1=1";
           if (location != "#ALL")
           {
               lockCondi = lockCondi + " AND Voucher.LocId ='" + location + "'";
           }
           if (subLocation != "#ALL")
           {
               lockCondi = lockCondi + " AND Voucher.SecId ='" + subLocation + "'";
           }
           if ((condiString != null) && (condiString != string.Empty))
           {
               lockCondi = lockCondi + " AND " + condiString;
           }

           // per month: the opening (the balance before the from-date and the months before), the debits and credits, the closing; a balance is Cr - Dr
           string upToMonth = "LedgerMonth.OPBAL + SUM(LedgerMonth.CR - LedgerMonth.DR) OVER (PARTITION BY LedgerMonth.AcMastId ORDER BY LedgerMonth.YR, LedgerMonth.MN)";
           // The inner query sums Dr and Cr per account and calendar month and attaches the same
           // AcOpBal opening at fromDate to every month, passing location strings unchanged,
           // "#ALL" included. The window adds CR - DR month by month, so upToMonth is that month's
           // closing balance, and subtracting the month's own movement gives its opening. For
           // example, OPBAL 100, January CR 50 and DR 20, February DR 40: January opens at 100 and
           // closes at 130, and February closes at 90 and opens at 130. Months without vouchers
           // produce no row, and accounts with no vouchers in the range produce no rows at all.
           string str = "SELECT LedgerMonth.AcMastId, Account.Account, Account.AccountK, Account.Pname, LedgerMonth.YR, LedgerMonth.MN, "
                      + upToMonth + " - (LedgerMonth.CR - LedgerMonth.DR) AS OPBAL, LedgerMonth.DR, LedgerMonth.CR, " + upToMonth + " AS CLBAL "
                      + " FROM (SELECT Voucher.AcMastId, YEAR(Voucher.Dt) AS YR, MONTH(Voucher.Dt) AS MN, SUM(Voucher.Dr) AS DR, SUM(Voucher.Cr) AS CR, "
                      + " ISNULL(" + Settings.dbFuncPfix + "AcOpBal(Voucher.AcMastId,'" + fromDate + "','" + yearStartDt + "','" + location + "','" + subLocation + "'),0) AS OPBAL "
                      + " FROM Voucher " + Settings.dbNoLockString + " INNER JOIN Account " + Settings.dbNoLockString + " ON Voucher.AcMastId = Account.AcMastId "
                      + " WHERE Voucher.R = 0 AND Voucher.T = 0 AND Voucher.Dt >='" + fromDate + "' AND Voucher.Dt <='" + toDate + "' AND " + lockCondi
                      + " GROUP BY Voucher.AcMastId, YEAR(Voucher.Dt), MONTH(Voucher.Dt)) AS LedgerMonth "
                      + " INNER JOIN Account " + Settings.dbNoLockString + " ON LedgerMonth.AcMastId = Account.AcMastId "
                      + " ORDER BY " + orderString;

           // Executes the assembled query and returns its rows in the caller's orderString order.
           DataBase db = new DataBase(_loginModel);
           DataSet ds;
           using (IDbConnection cnn = db.GetConnection())
           {
               ds = db.ExecuteDataset(cnn, CommandType.Text, str);
           }
           return ds;
       }
    
       /// <summary>
       /// Uses the year start from the login model, so it depends on _loginModel.LocModel being
       /// set.
       /// </summary>
       public decimal getOpbal(string strAcmastId, string strOpDate, string strLocId, string strSecId)
       {
           return getOpbal(strAcmastId, strOpDate, strLocId, strSecId, _loginModel.LocModel.yearStartDt);
       }
       /// <summary>
       ///  method is get opening balance
       /// </summary>
       /// <param name="strAcmastId"></param>
       /// <param name="strOpDate"></param>
       /// <param name="strLocId"></param>
       /// <param name="strSecId"></param>
       /// <param name="strYearStartDt"></param>
       /// <returns></returns>
       public decimal getOpbal(string strAcmastId, string strOpDate, string strLocId, string strSecId, string strYearStartDt)
       {
           // Every argument, the account id included, goes through EscapeSql because each one is
           // spliced into quoted literals.
           strAcmastId = EscapeSql(strAcmastId);
           strOpDate = EscapeSql(strOpDate);
           strLocId = EscapeSql(strLocId);
           strSecId = EscapeSql(strSecId);
           strYearStartDt = EscapeSql(strYearStartDt);

           DataBase db = new DataBase(_loginModel);
           object val = null;
           // Reads from the ACCOUNT row with this id and T = 0, so the AcOpBal call runs once for
           // that account. ISNULL turns a NULL function result into 0.
           string str = "SELECT ISNULL(" + Settings.dbFuncPfix + @"AcOpBal('" + strAcmastId + "','" + strOpDate + "','" + strYearStartDt + @"','" + strLocId + @"','" + strSecId + @"'),0) AS OPBAL 
                          FROM ACCOUNT " + Settings.dbNoLockString + @" 
                          WHERE ACCOUNT.T = 0 AND ACCOUNT.ACMASTID ='" + strAcmastId + "'";

           // A null from ExecuteScalar gives zero; any other result is converted to a string and
           // then parsed as a decimal.
           using (IDbConnection cnn = db.GetConnection())
           {
               val = db.ExecuteScalar(cnn, CommandType.Text, str);
           }
           return val == null ? decimal.Zero : decimal.Parse(val.ToString());
       }

       /// <summary>
       /// Uses the year start from the login model, like the short getOpbal overload.
       /// </summary>
       public decimal getClbal(string strAcmastId, string strClDate, string strLocId, string strSecId)
       {
           return getClbal(strAcmastId, strClDate, strLocId, strSecId, _loginModel.LocModel.yearStartDt);
       }
       /// <summary>
       /// method is get closing balance
       /// </summary>
       /// <param name="strAcmastId"></param>
       /// <param name="strClDate"></param>
       /// <param name="strLocId"></param>
       /// <param name="strSecId"></param>
       /// <param name="strYrStartDt"> </param>
       /// <returns></returns>
       public decimal getClbal(string strAcmastId, string strClDate, string strLocId, string strSecId,string strYrStartDt)
       {
           // Each argument is escaped before being spliced into the quoted literals of the AcClBal
           // call and the WHERE.
           strAcmastId = EscapeSql(strAcmastId);
           strClDate = EscapeSql(strClDate);
           strLocId = EscapeSql(strLocId);
           strSecId = EscapeSql(strSecId);
           strYrStartDt = EscapeSql(strYrStartDt);

           DataBase db = new DataBase(_loginModel);

           object val = null;

            // Mirrors getOpbal but calls AcClBal at the closing date; ISNULL maps a NULL balance
            // to 0.
            string str = "SELECT ISNULL("+ Settings.dbFuncPfix +"AcClBal('" + strAcmastId + "','" + strClDate + "','" + strYrStartDt + @"','" + strLocId + @"','" + strSecId + @"'),0) AS CLBAL 
                          FROM ACCOUNT " + Settings.dbNoLockString + @" 
                          WHERE ACCOUNT.T = 0 AND ACCOUNT.ACMASTID ='" + strAcmastId + "'";

            
            // As in getOpbal, a null scalar becomes decimal.Zero, and any other value is parsed
            // from its string form.
            using (IDbConnection cnn = db.GetConnection())
            {
                val = db.ExecuteScalar(cnn, CommandType.Text, str);
            }

            return val == null ? decimal.Zero : decimal.Parse(val.ToString()); 
       }

         /// <summary>
       /// method is get get closing bal list from closing balance function in server database
       /// </summary>
       /// <param name="filterCondiString"></param>
       /// <param name="strClDate"></param>
       /// <param name="strLocId"></param>
       /// <param name="strSecId"></param>
       /// <returns></returns>
       public DataSet getClbalList(string filterCondiString, string strClDate, string strLocId, string strSecId)
       {
           // Takes the year start from _loginModel.LocModel and passes it to the full overload.
           return getClbalList(filterCondiString, strClDate, strLocId, strSecId, _loginModel.LocModel.yearStartDt);
       }

        /// <summary>
        /// Returns one row per live account (T = 0) matching filterCondiString, with its AcClBal
        /// closing balance at strClDate as AMOUNT, ordered by Pname. filterCondiString is inserted
        /// after "AND" as SQL text, so it must be a complete, non-empty predicate on Account
        /// columns. The unqualified column names all resolve to Account.
        /// </summary>
        public DataSet getClbalList(string filterCondiString, string strClDate, string strLocId, string strSecId, string strYrstartDt)
        {
            strClDate = EscapeSql(strClDate);
            strYrstartDt = EscapeSql(strYrstartDt);
            strLocId = EscapeSql(strLocId);
            strSecId = EscapeSql(strSecId);

            string str = @"SELECT  AcMastId, Account, AcParentId, Accountk, AcparentName, AcparentNameK, 
                            ISNULL(" + Settings.dbFuncPfix + "AcClBal(Account.AcmastId,'" + strClDate + "','" + strYrstartDt + @"','" + strLocId + @"','" + strSecId + @"'),0) AS AMOUNT 
                            FROM Account " + Settings.dbNoLockString + @" WHERE T= 0 AND " + filterCondiString + @" ORDER BY Pname";
            // Runs the list query on a short-lived connection and returns the DataSet.
            DataSet ds;

            DataBase db = new DataBase(_loginModel);
            using (IDbConnection cnn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cnn, CommandType.Text, str);
            }
            return ds;
        }
    }
}
