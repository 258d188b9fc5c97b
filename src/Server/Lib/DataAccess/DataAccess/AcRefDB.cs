/*
 * Builds SQL text over the account reference tables (AcRefSum, AcRefMast, AcRefDet and their
 * joins), runs it through a new DataBase helper on a connection opened per call, and returns a
 * DataSet or a single number. Single values are wrapped in quotes after escapeQuote doubles their
 * single quotes, while arguments named strCondi, filterConditions or filterExpr are appended
 * verbatim after AND or WHERE, so they must already be valid SQL that names tables present in the
 * query. Balances are sums of Cr minus Dr, per reference or per account. Nothing is shared between
 * calls except the login model.
 */
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common.Model;

namespace DataAccess
{
    public class AcRefDB
    {
        /// <summary>
        /// Passed to each DataBase created per call; the class keeps no other state.
        /// </summary>
        private LoginModel _loginModel { get; set; }

        public AcRefDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside one SQL string literal, e.g. A'B becomes
        /// A''B; null passes through and concatenates as nothing, giving an empty literal.
        /// </summary>
        private static string escapeQuote(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        public DataSet getAcRefPendingListByParty(string acMastId, string acSubId)
        {
            DataBase dbOp = new DataBase(_loginModel);
            // A null acSubId drops the sub-account filter; any other value, even an empty string,
            // becomes an AND test, e.g. S1 gives And AcRefSum.AcSubId='S1', so an empty string
            // matches only blank ids.
            if (acSubId == null) { acSubId = string.Empty; } else { acSubId = " And AcRefSum.AcSubId='" + escapeQuote(acSubId) + "'"; }
            // Keeps summary rows that still carry a nonzero balance and point to a reference;
            // AcRefMast's R and T tests are in the ON clause, so a master failing them leaves
            // RefNo and BillDt null instead of dropping the row.
            string sqlStatement = "SELECT AcRefSum.AcRefMastId,AcRefMast.RefNo,AcRefMast.BillDt,AcRefSum.Bal  FROM AcRefSum  " + Common.Settings.dbNoLockString + " LEFT JOIN AcRefMast " + Common.Settings.dbNoLockString + "   ON AcRefSum.AcRefMastId=AcRefMast.AcRefMastId  and AcRefMast.R=0 and AcRefMast.T=0 " +
                                    " Where AcRefSum.AcMastId='" + escapeQuote(acMastId) + "' " + acSubId + " And AcRefSum.Bal<>0  And AcRefSum.AcRefMastId IS NOT NULL";

            // Each call opens its own connection and releases it on leaving the using block, so
            // nothing stays open between calls.
            using (IDbConnection conn = dbOp.GetConnection())
            {
                return dbOp.ExecuteDataset(conn, CommandType.Text, sqlStatement);
            }
        }

        public DataSet getAcRefBalancedListByParty(string acMastId, string acSubId)
        {
            DataBase dbOp = new DataBase(_loginModel);
            if (acSubId == null)
            { acSubId = string.Empty; }
            else
            { acSubId = " And AcRefSum.AcSubId='" + escapeQuote(acSubId) + "'"; }
            // Same shape as the pending list but keeps only zero balances, and without the IS NOT
            // NULL test, rows with no AcRefMastId appear with null RefNo and BillDt.
            string sqlStatement = "SELECT AcRefSum.AcRefMastId,AcRefMast.RefNo,AcRefMast.BillDt,AcRefSum.Bal  FROM AcRefSum  " + Common.Settings.dbNoLockString + " LEFT JOIN AcRefMast  " + Common.Settings.dbNoLockString + " ON AcRefSum.AcRefMastId=AcRefMast.AcRefMastId  AND AcRefMast.R=0 and AcRefMast.T=0 " +
                                  " Where AcRefSum.AcMastId='" + escapeQuote(acMastId) + "' " + acSubId + " And AcRefSum.Bal=0";

            using (IDbConnection conn = dbOp.GetConnection())
            {
                return dbOp.ExecuteDataset(conn, CommandType.Text, sqlStatement);
            }
        }

        public DataSet getOutStandingLedgerByPartyId(string strCondi)
        {
            DataBase dbOp = new DataBase(_loginModel);
            // Starts empty; the two fills below add their tables to it.
            DataSet dsReport = new DataSet();

            // Parent query: one row per reference and party holding the absolute value of Cr minus
            // Dr, so the sign is lost; e.g. Cr 100 and Dr 250 give -150 and Bal 150. The right
            // outer join keeps detail rows without a live master, which show RefNo as ON A/C.
            string sqlStatement = "SELECT  abs(SUM(AcRefDet.Cr - AcRefDet.Dr)) AS Bal, isnull(AcRefMast.RefNo,'ON A/C') as RefNo, AcRefMast.BillDt, AcRefMast.DueDt, AcRefDet.AcRefMastid,";
            sqlStatement += " AcRefDet.AcMastId, AcRefDet.AcSubId";
            sqlStatement += " FROM   AcRefMast " + Common.Settings.dbNoLockString + "   RIGHT OUTER JOIN";
            sqlStatement += " AcRefDet ON AcRefMast.AcRefMastId = AcRefDet.AcRefMastid AND AcRefMast.R = 0 AND AcRefMast.T = 0 AND ";
            sqlStatement += " AcRefDet.R = 0 AND AcRefDet.T = 0 ";
            sqlStatement += " WHERE     (AcRefDet.R = 0) AND (AcRefDet.T = 0) ";
            // strCondi is appended to both this query and the child query below, so it may only
            // name columns that exist in both, such as AcRefDet or AcRefMast columns.
            sqlStatement += " AND  " + strCondi;
            sqlStatement += " GROUP BY AcRefMast.AcRefMastId, AcRefMast.AcSubId, AcRefMast.AcMastId, AcRefMast.RefNo, AcRefMast.BillDt, AcRefMast.DueDt,";
            sqlStatement += " AcRefDet.AcRefMastid, AcRefDet.AcMastId, AcRefDet.AcSubId ORDER BY AcRefMast.RefNo Asc";


            // Child query: individual detail rows for the same condition; the inner join to
            // Voucher drops rows without a live voucher, and the left join to AllMast with Type=2
            // supplies VoucherSubType, null when unmatched.
            string childQry = "select AcRefMast.BillDt,AcRefMast.DueDt,isnull(AcRefMast.RefNo,'') as RefNo,AcRefDet.Dr,AcRefDet.AcMastid,AcRefDet.Cr,AllMast.Name as VoucherSubType,AcRefMast.AcRefMastId from AcRefDet  " + Common.Settings.dbNoLockString;
            childQry = childQry + " left join AcRefMast  " + Common.Settings.dbNoLockString + "  on AcRefDet.AcRefMastid=AcRefMast.AcRefMastId " +
                                  " and AcRefMast.R=0 and AcRefMast.T=0 and AcRefDet.R=0 and AcRefDet.T=0 ";
            childQry = childQry + " inner join Voucher  " + Common.Settings.dbNoLockString + "  ON AcRefDet.voucherid=Voucher.VoucherId " +
                                  "and Voucher.R=0 and voucher.T=0 ";
            childQry = childQry + " left join AllMast  " + Common.Settings.dbNoLockString + "  ON voucher.vcTypeSubId=AllMast.AllMastId " +
                                  "and AllMast.Type=2 and AllMast.R=0 and AllMast.T=0 where AcRefDet.R=0 and AcRefDet.T=0 ";
            childQry = childQry + " And  " + strCondi;

            using (IDbConnection conn = dbOp.GetConnection())
            {
                // Both fills reuse one open connection and land in the same DataSet as tables
                // AcRefParent and AcRefChild.
                dbOp.FillDataset(conn, CommandType.Text, sqlStatement, dsReport, new string[] { "AcRefParent" });
                dbOp.FillDataset(conn, CommandType.Text, childQry, dsReport, new string[] { "AcRefChild" });
            }
            return dsReport;
        }


        public DataSet getOutStandingGroup()
        {

            DataBase dbOp = new DataBase(_loginModel);
            DataSet dsReport = new DataSet();
            // Totals live detail rows per account and sub-account as the absolute value of Cr
            // minus Dr; the right outer join keeps details whose account is missing or not live,
            // with Account null, and the result is filled into a table named AcRefGroup.
            string sqlStatement = "SELECT  abs(SUM(AcRefDet.Cr - AcRefDet.Dr)) AS Bal, AcMast.Account,";
            sqlStatement = sqlStatement + " AcRefDet.AcMastId, AcRefDet.AcSubId FROM   AcMast  " + Common.Settings.dbNoLockString + "  RIGHT OUTER JOIN " +
                                          " AcRefDet " + Common.Settings.dbNoLockString + "  ON AcMast.AcMastId = AcRefDet.AcMastid AND AcMast.R = 0 AND AcMast.T = 0 AND " +
                                          " AcRefDet.R = 0 AND AcRefDet.T = 0 ";

            sqlStatement += " WHERE     (AcRefDet.R = 0) AND (AcRefDet.T = 0) GROUP BY AcMast.AcMastId, AcMast.Account,";
            sqlStatement += " AcRefDet.AcMastId, AcRefDet.AcSubId ORDER BY AcMast.Account Asc";



            using (IDbConnection conn = dbOp.GetConnection())
            {
                dbOp.FillDataset(conn, CommandType.Text, sqlStatement, dsReport, new string[] { "AcRefGroup" });
            }
            return dsReport;
        }



        public DataSet getAcRefPendingOnAcListByParty(string acMastId, string acSubId)
        {
            DataBase dbOp = new DataBase(_loginModel);
            // Same null or non-null acSubId handling as the other party lists.
            if (acSubId == null) { acSubId = string.Empty; } else { acSubId = " And AcRefSum.AcSubId='" + escapeQuote(acSubId) + "'"; }
            // Selects only nonzero balances that are not tied to any reference, i.e. AcRefMastid
            // IS NULL.
            string sqlStatement = "SELECT AcRefSum.AcMastId, AcRefSum.AcSubId, AcRefSum.AcRefMastid, AcRefSum.Bal FROM AcRefSum  " + Common.Settings.dbNoLockString +
                                  " Where AcRefSum.AcMastId='" + escapeQuote(acMastId) + "' " + acSubId + " And Bal<>0 and AcRefSum.AcRefMastid IS NULL";

            using (IDbConnection conn = dbOp.GetConnection())
            {
                return dbOp.ExecuteDataset(conn, CommandType.Text, sqlStatement);
            }
        }

        public decimal getBalOnAcByParty(string acMastId, string acSubId)
        {
            DataBase dbOp = new DataBase(_loginModel);
            decimal BalOnAc = 0;
            if (acSubId == null)
            { acSubId = string.Empty; }
            else
            { acSubId = " And AcSubId='" + escapeQuote(acSubId) + "'"; }
            // ISNULL turns the SUM of no rows into 0, so a party with no matching balances returns
            // 0; the Bal<>0 test only skips rows that would add nothing. The (decimal) unboxing
            // below needs the scalar to be a boxed decimal.
            string sqlStatement = "SELECT ISNULL(SUM(Bal),0) as Bal  FROM AcRefSum  " + Common.Settings.dbNoLockString +
                                            "  Where AcMastId='" + escapeQuote(acMastId) + "'" + acSubId + " And Bal<>0 AND AcRefMastId IS NULL";

            using (IDbConnection conn = dbOp.GetConnection())
            {
                BalOnAc = (decimal)dbOp.ExecuteScalar(conn, CommandType.Text, sqlStatement);
            }
            return BalOnAc;
        }

        public DataSet getPendingList(string dt, string strCondi)
        {
            DataBase dbOp = new DataBase(_loginModel);
            string sqlStatement = string.Empty;
            string sqlExtra = string.Empty;

            if (dt != null && dt != string.Empty)
            {
                sqlExtra = " ";
            }

            // An empty strCondi adds no filter; otherwise it gets a leading AND so it can follow
            // the fixed WHERE tests.
            if (strCondi != string.Empty)
            {
                strCondi = " AND " + strCondi;
            }

            // Lists distinct account and sub-account pairs seen in live detail rows: the GROUP BY
            // over every selected column removes duplicates, and the left joins add the account
            // name, its group via AcParentId, and the sub-account name as acno, each null when
            // unmatched.
            sqlStatement = "SELECT AcRefDet.AcMastId, Account.Account,AcRefDet.AcMastId, AcRefDet.AcSubId,  Account.AcParentId,  AccountGrp.Account AS AccountGrp," +
                           "\tAcMast.Account AS acno ";
            sqlStatement = sqlStatement + " FROM    AcRefDet  " + Common.Settings.dbNoLockString + "   " +
                                          " LEFT OUTER JOIN   Account  " + Common.Settings.dbNoLockString + "  ON  AcRefDet.AcMastId =  Account.AcMastId and Account.R=0 " +
                                          " LEFT OUTER JOIN   AccountGrp  " + Common.Settings.dbNoLockString + "  ON  Account.AcParentId =  AccountGrp.AcMastId  and AccountGrp.R=0 " +
                                          " LEFT OUTER JOIN   AcMast  " + Common.Settings.dbNoLockString + "  ON  AcRefDet.AcSubId =  AcMast.AcMastId and  AcMast.R=0 " +
                                          " LEFT OUTER JOIN   AcRefMast  " + Common.Settings.dbNoLockString + "  ON  AcRefDet.AcRefMastid =  AcRefMast.AcRefMastId  and acrefmast.R=0 " +
                                          " WHERE AcRefDet.R=0 and AcRefDet.T=0 " + strCondi + sqlExtra;
            sqlStatement += " GROUP BY AcRefDet.AcMastId,Account.Account,AcRefDet.AcMastId, AcRefDet.AcSubId,  Account.AcParentId,  AccountGrp.Account ,AcMast.Account";

            using (IDbConnection conn = dbOp.GetConnection())
            {
                return dbOp.ExecuteDataset(conn, CommandType.Text, sqlStatement);
            }
        }

        public DataSet getPendingList(string strCondi)
        {
            DataBase dbOp = new DataBase(_loginModel);
            string sqlStatement = string.Empty;
            string sqlExtra = string.Empty;

            // As above, a non-empty strCondi is prefixed with AND; WHERE 1=1 lets it be appended
            // whether or not it is empty.
            if (strCondi != string.Empty)
            {
                strCondi = " AND " + strCondi;
            }
            sqlStatement = "SELECT     AcRefSum.AcMastId, AcRefSum.AcSubId, AcRefSum.AcRefMastid, AcRefSum.Bal," +
            "  AcRefMast.RefNo, AcSub.Account AS SubAccount, Account.Account, AcRefMast.BillDt, AcRefMast.DueDt";
            // The nested joins bind innermost first: AccountGrp right join Account, then AcRefSum
            // left join that result on AcMastId, then AcSub on AcSubId, and finally AcRefMast
            // right join everything on AcRefMastid, so every AcRefSum row is kept even without a
            // reference, account or sub-account.
            sqlStatement = sqlStatement + " FROM   AcRefMast  " + Common.Settings.dbNoLockString + "  RIGHT OUTER JOIN";
            sqlStatement = sqlStatement + " AcRefSum  " + Common.Settings.dbNoLockString + "  LEFT OUTER JOIN";
            sqlStatement = sqlStatement + " AccountGrp  " + Common.Settings.dbNoLockString + "  RIGHT OUTER JOIN";
            sqlStatement = sqlStatement + " Account  " + Common.Settings.dbNoLockString + "  ON AccountGrp.AcMastId = Account.AcMastId ON AcRefSum.AcMastId = Account.AcMastId LEFT OUTER JOIN";
            sqlStatement = sqlStatement + " AcSub  " + Common.Settings.dbNoLockString + "  ON AcRefSum.AcSubId = AcSub.AcMastId ON AcRefMast.AcRefMastId = AcRefSum.AcRefMastid";
            sqlStatement = sqlStatement + " WHERE 1=1 " + strCondi + " " + sqlExtra;

            using (IDbConnection conn = dbOp.GetConnection())
            {
                return dbOp.ExecuteDataset(conn, CommandType.Text, sqlStatement);
            }
        }

        public int getReccountByAcRefMastId(string acRefMastId)
        {
            DataBase dbOp = new DataBase(_loginModel);
            // COUNT returns one row even when nothing matches, so the scalar is 0 in that case; it
            // is parsed from its string form to an int.
            string sqlStatement = "SELECT COUNT(AcRefDet.AcRefMastId) AS totcntRec " +
                                  " FROM AcRefDet  " + Common.Settings.dbNoLockString +
                                  "  WHERE AcRefDet.T = 0 AND AcRefDet.R = 0 AND " +
                                  " AcRefDet.AcRefMastId ='" + escapeQuote(acRefMastId) + "'";
            object objTotCntRec;

            using (IDbConnection conn = dbOp.GetConnection())
            {
                objTotCntRec = dbOp.ExecuteScalar(conn, CommandType.Text, sqlStatement);
            }
            return (objTotCntRec == null ? 0 : int.Parse(objTotCntRec.ToString()));
        }

        public DataSet getPendingAcRefList(string filterConditions)
        {
            // Derived table AcRefWiseSum: per reference, four sums (TDSCr minus TDSDr, SurChargeCr
            // minus SurChargeDr, CessCr minus CessDr, and Cr minus Dr); HAVING keeps references
            // whose Cr minus Dr is nonzero even if the other three are 0. filterConditions sits in
            // this inner WHERE, so it may only use AcRefMast and AcRefDet columns.
            string wherePartselectPart = "(SELECT AcRefMast.AcRefMastId, " +
                                         " SUM(AcRefDet.TDSCr - AcRefDet.TDSDr)" +
                                         " AS BalTds, SUM(AcRefDet.SurChargeCr - AcRefDet.SurChargeDr) AS BalSurcharge, SUM(AcRefDet.CessCr - AcRefDet.CessDr) AS BalCess, SUM(AcRefDet.Cr - AcRefDet.Dr) AS Bal" +
                                         "  FROM AcRefMast  " + Common.Settings.dbNoLockString + " INNER JOIN AcRefDet  " + Common.Settings.dbNoLockString + "  ON " +
                                         " AcRefMast.AcRefMastId = AcRefDet.AcRefMastId " +
                                         " WHERE AcRefMast.R = 0 AND AcRefMast.T = 0 AND AcRefDet.R = 0 AND " + filterConditions + " GROUP BY AcRefMast.AcRefMastId HAVING SUM(AcRefDet.Cr - AcRefDet.Dr) <> 0) AS AcRefWiseSum";

            // The outer query adds bill and voucher-type details; the inner joins to BILLMAST and
            // VoucherBillTypeGrp drop references without a live bill or a type, while AcSub is
            // left joined so a missing sub-account only nulls Account and Name. Rows come ordered
            // by BillDt then RefNo.
            string sqlStatement = "SELECT" +
                                  " AcRefWiseSum.AcRefmastId,AcREFMAST.RefNo,AcRefmast.BIllDt," +
                                  " AcRefMast.ConAcmastId,AcRefWiseSum.BalTds,AcRefWiseSum.BalSurcharge, AcRefWiseSum.BalCess,AcRefWiseSum.Bal,AcRefMast.AcMastId, AcRefMast.AcSubId, AcRefMast.AcHeadId,VoucherBillTypeGrp.Pfix AS VcPfix, " +
                                  " AcSub.Account,Acsub.Name " +
                                  " FROM ACREFMAST  " + Common.Settings.dbNoLockString + "  INNER JOIN " +
                                  wherePartselectPart + " ON ACREFMAST.ACREFMASTID = AcRefWiseSum.ACREFMASTID " +
                                  " INNER JOIN BILLMAST  " + Common.Settings.dbNoLockString + "  ON" +
                                  " ACREFMAST.BillMastId = Billmast.BIllmastId AND Billmast.R = 0 AND Billmast.T = 0 " +
                                  " INNER JOIN VoucherBillTypeGrp  " + Common.Settings.dbNoLockString +
                                  "  ON BILLMAST.VcTypeId = VoucherBillTypeGrp.VoucherbilltypeId " +
                                  " LEFT OUTER JOIN AcSub  " + Common.Settings.dbNoLockString +
                                  "  ON ACREFMAST.AcSubId = AcSub.AcmastId " +
                                  " AND ACREFMAST.R = 0 AND ACREFMAST.T = 0  ORDER BY ACREFMAST.BILLDT ,ACREFMAST.REFNO";
            DataSet dsSource;

            DataBase dbOp = new DataBase(_loginModel);
            using (IDbConnection conn = dbOp.GetConnection())
            {
                dsSource = dbOp.ExecuteDataset(conn, CommandType.Text, sqlStatement);
            }
            return dsSource;
        }

        public decimal getPendingAcRefBalance(string filterConditions)
        {
            // Grouping yields one Cr minus Dr sum per reference for the rows matching
            // filterConditions, and the value returned is the scalar read from this result; a null
            // scalar gives 0.
            string sqlStatement = "SELECT SUM(AcRefDet.Cr - AcRefDet.Dr) AS Bal " +
                                  " FROM AcRefMast  " + Common.Settings.dbNoLockString + " INNER JOIN AcRefDet " + Common.Settings.dbNoLockString + "  ON" +
                                  " AcRefMast.AcRefMastId = AcRefDet.AcRefMastId " +
                                  " WHERE AcRefMast.R = 0 AND AcRefMast.T = 0 AND AcRefDet.R = 0 " +
                                  " AND " + filterConditions + " GROUP BY AcRefMast.AcRefMastId";
            object objPendingAcRefBalance;

            DataBase dbOp = new DataBase(_loginModel);
            using (IDbConnection conn = dbOp.GetConnection())
            {
                objPendingAcRefBalance = dbOp.ExecuteScalar(conn, CommandType.Text, sqlStatement);
            }
            return objPendingAcRefBalance == null ? 0 : decimal.Parse(objPendingAcRefBalance.ToString());
        }

        public DataSet getPendingAcRefBalanceListByAcSubID(string acSubID, string date, string strAcRefDetFilterString)
        {
            // The derived table opens here and stays open until the GROUP BY below, so the
            // optional filters are added to its WHERE before grouping.
            string sqlStatement = " SELECT AcRefMast.BillDt,ACREFBAL.AcRefMastid,ACREFBAL.Bal " +
                                  " FROM AcRefMast " + Common.Settings.dbNoLockString + " INNER JOIN (SELECT AcRefDet.AcRefMastid,SUM(AcRefDet.Cr - AcRefDet.Dr) AS Bal" +
                                  " FROM AcRefDet " + Common.Settings.dbNoLockString + " WHERE AcRefDet.AcSubId = '" + escapeQuote(acSubID) + "' AND AcRefDet.R = 0 AND AcRefDet.T = 0 ";

            // A non-empty date adds an inclusive upper bound on AcRefDet.Dt, and a non-empty extra
            // filter is ANDed in; null or empty skips either.
            if (!string.IsNullOrEmpty(date))
            {
                sqlStatement = sqlStatement + " AND AcRefDet.Dt <='" + escapeQuote(date) + "'";
            }

            if (!string.IsNullOrEmpty(strAcRefDetFilterString))
            {
                sqlStatement = sqlStatement + " AND " + strAcRefDetFilterString;
            }
            // Closes the grouped subquery ACREFBAL: only references for this sub-account with a
            // nonzero Cr minus Dr balance are returned, oldest BillDt first.
            sqlStatement += " GROUP BY AcRefDet.AcRefMastid) AS ACREFBAL ON AcRefMast.AcRefMastId = ACREFBAL.AcRefMastid where ACREFBAL.Bal <> 0 " +
                            " ORDER BY AcRefMast.BillDt";
            DataSet dsSource;

            DataBase dbOp = new DataBase(_loginModel);
            using (IDbConnection conn = dbOp.GetConnection())
            {
                dsSource = dbOp.ExecuteDataset(conn, CommandType.Text, sqlStatement);
            }
            return dsSource;
        }

        public DataSet getAcReferenceListByBillMastID(string billMastID, string voMastID)
        {
            // Lists the references hit by detail rows of one BillMastId and VoMastId pair, with
            // the voucher type prefix as VcPfix; a detail whose bill is not live or has no type is
            // dropped by the inner joins.
            string sqlStatement = "SELECT AcRefDet.AcRefMastid,AcRefMast.RefNo,AcRefmast.BillDt, " +
                                 " VoucherBillTypeGrp.Pfix AS VcPfix " +
                                 " FROM AcRefDet  " + Common.Settings.dbNoLockString + "  INNER JOIN AcRefMast  " + Common.Settings.dbNoLockString +
                                 "  ON AcRefDet.AcRefMastid = AcRefMast.AcRefMastid INNER JOIN  BILLMAST  " + Common.Settings.dbNoLockString +
                                 "  ON AcRefMast.BillmastId = Billmast.BillmastId AND Billmast.R = 0 AND Billmast.T = 0 " +
                                 " INNER JOIN VoucherBillTypeGrp  " + Common.Settings.dbNoLockString +
                                 "  ON BILLMAST.VcTypeId = VoucherBillTypeGrp.VoucherbilltypeId " +
                                 " WHERE AcRefMast.R = 0 AND AcRefMast.T = 0 " +
                                 " AND AcRefDet.R = 0 AND AcRefDet.T = 0 " +
                                 " AND AcRefDet.BillMastId ='" + escapeQuote(billMastID) + "' AND" +
                                 " AcRefDet.VoMastId ='" + escapeQuote(voMastID) + "'";
            DataSet dsSource;

            DataBase dbOp = new DataBase(_loginModel);
            using (IDbConnection conn = dbOp.GetConnection())
            {
                dsSource = dbOp.ExecuteDataset(conn, CommandType.Text, sqlStatement);
            }
            return dsSource;
        }


        public DataSet getAcRefDetList(string filterConditions)
        {
            DataBase dbOp = new DataBase(_loginModel);
            // Returns only the ids of live detail rows; filterConditions follows a fixed AND and
            // must be non-empty SQL.
            string sqlStatement = "SELECT AcRefDetId,AcRefMastId " +
                                  " FROM AcRefDet  " + Common.Settings.dbNoLockString + "  WHERE AcRefDet.R = 0 AND " +
                                  " AcRefDet.T = 0 AND " + filterConditions;

            DataSet dsRecord;

            using (IDbConnection conn = dbOp.GetConnection())
            {
                dsRecord = dbOp.ExecuteDataset(conn, CommandType.Text, sqlStatement);
            }
            return dsRecord;
        }

        public DataSet getAcRefMastList(string filterConditions)
        {
            // Live references joined to their live bill and its voucher type prefix; references
            // without either are excluded, and filterConditions is ANDed after the fixed tests.
            string sqlStatement = "SELECT AcRefMast.AcRefMastId, AcRefMast.RefNo, AcRefMast.BillDt, VoucherBillTypeGrp.Pfix" +
                                  " AS VcPfix FROM AcRefMast  " + Common.Settings.dbNoLockString + " INNER JOIN Billmast  " + Common.Settings.dbNoLockString + " ON AcRefMast.Billmastid = " +
                                  "Billmast.BillmastId AND Billmast.R = 0 and Billmast.T = 0 " +
                                  " INNER JOIN VoucherBillTypeGrp  " + Common.Settings.dbNoLockString + "  ON" +
                                  " Billmast.vCtYPEiD = VoucherBillTypeGrp.VoucherbilltypeId " +
                                  " WHERE AcRefMast.R = 0 AND AcRefMast.T = 0 " +
                                  " AND " + filterConditions;

            DataSet dsSource;

            DataBase dbOp = new DataBase(_loginModel);
            using (IDbConnection conn = dbOp.GetConnection())
            {
                dsSource = dbOp.ExecuteDataset(conn, CommandType.Text, sqlStatement);
            }
            return dsSource;
        }
        public DataSet getAcRefFeatureByAcRefmastID(string acRefMastID)
        {
            // Returns the reference number, the head account's Pfix as AcPfix and the
            // sub-account's Account and Name; both joins are inner, so no row comes back if either
            // account is missing.
            string sqlStatement = "SELECT AcRefMast.RefNo, Account.Pfix As AcPfix, AcSub.Account,Acsub.Name " +
                                   " FROM AcRefMast  " + Common.Settings.dbNoLockString + "  INNER JOIN " +
                                   " Account  " + Common.Settings.dbNoLockString + "  ON AcRefMast.AcHeadId = Account.AcMastId INNER JOIN " +
                                   " AcSub  " + Common.Settings.dbNoLockString + "  ON AcRefMast.AcSubId = AcSub.AcMastId " +
                                   " WHERE Acrefmast.R = 0 AND AcRefmast.T = 0 AND AcRefMast.AcRefMastId ='" + escapeQuote(acRefMastID) + "'";
            
            DataSet dsSource;
            DataBase dbOp = new DataBase(_loginModel);
            using (IDbConnection conn = dbOp.GetConnection())
            {
                dsSource = dbOp.ExecuteDataset(conn, CommandType.Text, sqlStatement);
            }
            return dsSource;
        }

        public DataSet getAcRefSubLedger(string filterExpr, string orderString)
        {
            // nlock is only a shorter local name for the setting used after each table below.
            string nlock = Common.Settings.dbNoLockString;
            // One row per bill and detail pair for live bills, with detail R=0; Particulars joins
            // BillNo with the narration, ISNULL keeping it as BillNo alone when no narration
            // exists, and RepresentativeName comes from the AcMast row named by
            // billextra.CollectorsubId. More than one matching Narration or billextra row repeats
            // a detail row.
            string sqlStatement = "SELECT Billmast.BillmastId, Billmast.Dt, Billmast.BillNo,Billmast.MId,Billmast.TNO," +
                                    "AcRefMast.AcRefMastId, AcRefMast.RefNo, AcRefMast.BillDt, AcRefMast.BillAmt, " +
                                    "AcRefMast.PartyBillNo, AcRefDet.AcRefDetId,AcRefDet.Dr, AcRefDet.Cr, Narration.Narration," +
                                    "VoucherBillType.Pfix as Vcpfix,VoucherBillType.Name AS VcName, Billmast.BillNo + ISNULL(Narration.Narration,'') AS Particulars ," +
                                    " AcMast.Name as RepresentativeName" +
                                    " FROM Billmast " + nlock + " INNER JOIN AcRefDet " + nlock + " ON Billmast.BillmastId = AcRefDet.BillmastId AND AcRefDet.R = 0 " +
                                    "INNER JOIN AcRefMast " + nlock + " ON AcRefmast.AcRefMastId = AcRefDet.AcRefMastId AND AcRefMast.R = 0 " +
                                    "LEFT OUTER JOIN Narration " + nlock + " ON Billmast.BillmastId = Narration.BillMastId AND Narration.R = 0 " +
                                    "INNER JOIN  VoucherBillType  " + nlock + " ON Billmast.VcTypeSubId = VoucherBillType.VoucherbilltypeId " +
                                    " left join billextra on billmast.billmastid = billextra.BillMastId and billextra.R = 0 " + 
                                    " Left join AcMast on billExtra.CollectorsubId = acmast.acmastid" +
                                    " WHERE Billmast.R = 0 " +
                                    "AND Billmast.T = 0 AND " + filterExpr +
                                    " ORDER BY Billmast.Dt,Billmast.TNo,AcRefMast.AcRefMastId";
            DataSet dsSource;
            DataBase dbOp = new DataBase(_loginModel);

            using (IDbConnection conn = dbOp.GetConnection())
            {
                dsSource = dbOp.ExecuteDataset(conn, CommandType.Text, sqlStatement);
            }
            return dsSource;
        }

        public decimal getAcRefSubBal(string filterExpr)
        {
            // SUM over no matching rows gives NULL, which arrives as DBNull and is returned as 0
            // by the check below; otherwise the Cr minus Dr total of AcRefSubSum is parsed from
            // its string form.
            string sqlStatement = "SELECT   SUM(Cr-Dr) AS BAL FROM " +
                                "AcRefSubSum " + Common.Settings.dbNoLockString +
                                "WHERE " + filterExpr;
            object objAcRefSubBal;
            DataBase dbOp = new DataBase(_loginModel);
            using (IDbConnection conn = dbOp.GetConnection())
            {
                objAcRefSubBal = dbOp.ExecuteScalar(conn, CommandType.Text, sqlStatement);
            }
            return ((objAcRefSubBal == null || objAcRefSubBal == System.DBNull.Value) ? 0 : decimal.Parse(objAcRefSubBal.ToString()));
        }
        public DataSet getAcRefSubWiseClBalList(string filterExpr)
        {
            // Closing balance per live reference: Cr minus Dr of its R=0 detail rows, keeping only
            // nonzero balances, ordered by BillDt then TNO; filterExpr is ANDed into the WHERE
            // before grouping.
            string sqlStatement = "SELECT AcRefMast.AcRefMastId, " +
                                    "AcRefMast.RefNo, AcRefMast.BillDt,AcRefMast.PartyBillNo ,AcRefMast.PartyBilldt, " +
                                    " AcRefMast.BillAmt,AcRefMast.TNO,sum(AcRefDet.Cr-AcRefDet.Dr) as Bal" +
                                    " FROM AcRefMast " + Common.Settings.dbNoLockString + " INNER JOIN AcRefDet " + Common.Settings.dbNoLockString + " ON " +
                                    "AcRefMast.AcRefMastId = AcRefDet.AcRefMastId AND AcRefDet.R = 0 WHERE " +
                                    "acRefMast.R = 0 AND AcRefMast.T = 0 AND " + filterExpr +
                                    " GROUP BY AcRefMast.AcRefMastId, AcRefMast.RefNo, " +
                                    "AcRefMast.BillDt,AcRefMast.PartyBillNo ,AcRefMast.PartyBilldt, AcRefMast.BillAmt,AcRefMast.TNO " +
                                    "HAVING sum(AcRefDet.Cr-AcRefDet.Dr) <> 0" +
                                    " ORDER BY AcRefMast.BillDt,AcRefMast.TNO";
            DataSet dsSource;
            DataBase dbOp = new DataBase(_loginModel);

            using (IDbConnection conn = dbOp.GetConnection())
            {
                dsSource = dbOp.ExecuteDataset(conn, CommandType.Text, sqlStatement);
            }
            return dsSource;
        }

        public DataSet getAcRefWiseBalList(string filterExpr, string clDate)
        {
            // DiffDays counts days from BillDt to clDate, e.g. a bill dated 10 days before clDate
            // gives 10 and a later bill a negative number; ISNULL makes a missing BillDt give 0.
            // The inner join to AcSub drops references without a sub-account, and rows are ordered
            // by the sub-account's AcPfix, Pfix, Vcno and Sfix, then BillDt.
            string sqlStatement = "SELECT AcRefMast.AcRefMastId, " +
                                    "AcRefMast.RefNo, AcRefMast.BillDt,sum(AcRefDet.Cr-AcRefDet.Dr) as Bal," +
                                    "AcSub.AcActId, AcSub.AcPfix,AcSub.Pfix,AcSub.Vcno,AcSub.Sfix,AcSub.Account, " +
                                    "AcSub.AcMastId, AcSub.Name, AcSub.AcParentName, AcSub.AcPfix, ISNULL(datediff(d,AcRefMast.BillDt,'" + escapeQuote(clDate) + "'),0) as DiffDays " +
                                    "FROM AcRefMast " +
                                    "INNER JOIN AcRefDet ON " +
                                    "AcRefMast.AcRefMastId = AcRefDet.AcRefMastId AND AcRefDet.R = 0 INNER JOIN " +
                                    "AcSub ON " +
                                    "AcRefMast.AcSubId = AcSub.AcmastId " +
                                    "WHERE acRefMast.R = 0 AND AcRefMast.T = 0 AND " + filterExpr +
                                    " GROUP BY AcRefMast.AcRefMastId,AcSub.AcActId,AcSub.AcPfix,AcSub.Pfix," +
                                    "AcSub.Vcno,AcSub.Sfix,AcSub.Account, AcSub.AcMastId, AcSub.Name,AcSub.AcParentName,AcSub.AcPfix " +
                                    ",AcRefMast.RefNo, AcRefMast.BillDt " +
                                    "HAVING sum(AcRefDet.Cr-AcRefDet.Dr) <> 0" +
                                    " ORDER BY " +
                                    "AcSub.AcPfix,AcSub.Pfix,AcSub.Vcno,AcSub.Sfix,AcRefMast.BillDt";
            DataSet dsSource;
            DataBase dbOp = new DataBase(_loginModel);

            using (IDbConnection conn = dbOp.GetConnection())
            {
                dsSource = dbOp.ExecuteDataset(conn, CommandType.Text, sqlStatement);
            }
            return dsSource;
        }
    }
}
