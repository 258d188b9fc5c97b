/*
 * Runs read queries, plus one update, against approval and unlock tables for one logged-in user
 * and returns DataSets or row counts. Every method builds a DataBase from the stored LoginModel,
 * opens a connection in a using block, runs one text command, and returns after the connection is
 * disposed. Most methods splice a caller-supplied SQL predicate into the WHERE clause after fixed
 * filters, so it must be valid SQL naming the tables joined in that query. Settings.dbNoLockString
 * is inserted after table names in many of the queries. No state is shared between calls beyond
 * the login model.
 */
using Common;
using Common.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace DataAccess
{
    public class AuthenticationLstDB
    {
        /// <summary>
        /// Set only by the constructor and passed to every DataBase this class creates, so all
        /// queries run under the same login.
        /// </summary>
        LoginModel _loginModel { get; set; }
        public AuthenticationLstDB(LoginModel loginModel)
        {
            this._loginModel = loginModel;
        }

        /// <summary>
        /// Returns AuthenMast rows with R and T both 0 that match strCondi, newest edt first.
        /// strCondi follows a literal "AND", so an empty string yields invalid SQL; pass "1=1" to
        /// take every such row.
        /// </summary>
        public DataSet getAuthenMastlst(string strCondi)
        {
            DataBase db = new DataBase(this._loginModel);
            DataSet dsAuthenMast;
            String strAuthenMast = "SELECT LogMastId,FactTableId,edt,un,mid,MenuName,LogDesc, parentID,FormId,AuthenticationModule FROM " +
                " AuthenMast  " + Settings.dbNoLockString + "  Where R=0 and T=0 AND " + strCondi + " ORDER BY edt DESC";
            // The filled DataSet stays usable after this block disposes the connection, because a
            // DataSet holds its own copy of the rows.
            using (IDbConnection oCon = db.GetConnection())
            {
                dsAuthenMast = db.ExecuteDataset(oCon, CommandType.Text, strAuthenMast);
            }
            return dsAuthenMast;
        }

        /// <summary>
        /// Lists AuthenBillMast bills with their menu and voucher-type details. The inner joins
        /// drop any bill whose MenuItem or VoucherBillType match is missing or has R or T not 0.
        /// AuthenBillMast itself gets no R/T filter here, so strCondi alone limits which bills are
        /// read.
        /// </summary>
        public DataSet getAcAuthenMastlst(string strCondi)
        {
            DataBase db = new DataBase(this._loginModel);
            DataSet dsAuthenMast;
            // UN shows AuthenBillMast.UN while AID is null and AP otherwise. AUTHSTATUS is
            // 'POST/VERIFY' when UID is null and 'VERIFY' otherwise. A null voucher-type name
            // comes back as a single space.
            String strAuthenMast = "SELECT AuthenBillMast.BillmastId,AuthenBillMast.Dt,AuthenBillMast.edt, AuthenBillMast.BillNo,AuthenBillMast.VcTypeSubId,ISNULL(VoucherBillType.Name,' ') AS VcTypeSubName, " +
                " AuthenBillMast.mid,AuthenBillMast.TotCr,AuthenBillMast.UCID,AuthenBillMast.UC, AuthenBillMast.LocId,MenuItem.MenuName,MenuItem.parentID,MenuItem.FormID, " +
                " MenuItem.AuthenticationModule,AuthenBillMast.uid,AuthenBillMast.aid,AuthenBillMast.ap, CASE WHEN AuthenBillMast.AID IS NULL THEN  AuthenBillMast.UN ELSE AuthenBillMast.AP END  AS UN , " +
                " CASE WHEN AuthenBillMast.UID IS NULL THEN  'POST/VERIFY' ELSE 'VERIFY' END  AS AUTHSTATUS  FROM " +
                " AuthenBillMast  " + Settings.dbNoLockString + "  INNER JOIN " +
                " MenuItem  " + Settings.dbNoLockString + "  ON AuthenBillMast.mid = MenuItem.MenuItemID AND MenuItem.T=0 AND MenuItem.R=0 " +
                " INNER JOIN  VoucherBillType  " + Settings.dbNoLockString + "  ON AuthenBillMast.VcTypeSubId = VoucherBillType.VoucherbilltypeId " +
                " AND VoucherBillType.R=0 AND VoucherBillType.T=0 " +
                " WHERE " + strCondi + " ORDER BY AuthenBillMast.edt DESC";
            using (IDbConnection oCon = db.GetConnection())
            {
                dsAuthenMast = db.ExecuteDataset(oCon, CommandType.Text, strAuthenMast);
            }
            return dsAuthenMast;
        }

        /// <summary>
        /// Returns the same columns as getAcAuthenApprovelst plus RequestDt (a copy of EDt) and the
        /// requester, verifier and reason from UndoRule. The inner join on UndoRule.FactId =
        /// BillmastId with UndoRule.T=0 keeps only bills that have an open UndoRule row. A bill
        /// with two such rows appears twice.
        /// </summary>
        public DataSet getAcUnAuthenApprovelst(string strCondi)
        {
            DataBase db = new DataBase(_loginModel);
            DataSet dsAuthenMast;
            String strAuthenMast = "SELECT AuthenBillMast.EDt as RequestDt, AuthenBillMast.BillmastId,AuthenBillMast.Dt,AuthenBillMast.edt, AuthenBillMast.BillNo,AuthenBillMast.VcTypeSubId,ISNULL(VoucherBillType.Name,' ') AS VcTypeSubName, " +
                " AuthenBillMast.mid,AuthenBillMast.TotCr,AuthenBillMast.UCID,AuthenBillMast.UC, AuthenBillMast.LocId,MenuItem.MenuName,MenuItem.parentID,MenuItem.FormID, " +
                " MenuItem.AuthenticationModule,AuthenBillMast.uid,AuthenBillMast.aid,AuthenBillMast.ap, CASE WHEN AuthenBillMast.AID IS NULL THEN  AuthenBillMast.UN ELSE AuthenBillMast.AP END  AS UN , " +
                " CASE WHEN AuthenBillMast.UID IS NULL THEN  'POST/VERIFY' ELSE 'VERIFY' END  AS AUTHSTATUS,  UndoRule.UN AS RequestName, UndoRule.UID AS RequestId, UndoRule.UCID AS VerifyId, UndoRule.UC AS VerifyName,UndoRule.Reason  FROM AuthenBillMast  " + Settings.dbNoLockString + "  INNER JOIN  MenuItem  " + Settings.dbNoLockString + "  ON AuthenBillMast.mid = MenuItem.MenuItemID AND MenuItem.T=0 AND MenuItem.R=0 INNER JOIN VoucherBillType  " + Settings.dbNoLockString + "  ON AuthenBillMast.VcTypeSubId = VoucherBillType.VoucherbilltypeId AND VoucherBillType.R=0 AND VoucherBillType.T=0  Inner Join UndoRule ON AuthenBillMast.BillmastId = UndoRule.FactId and UndoRule.T=0 WHERE " + strCondi + " ORDER BY AuthenBillMast.edt DESC";
            using (IDbConnection oCon = db.GetConnection())
            {
                dsAuthenMast = db.ExecuteDataset(oCon, CommandType.Text, strAuthenMast);
            }
            return dsAuthenMast;
        }

        /// <summary>
        /// Builds the same statement as getAcAuthenMastlst, so a change to the columns of one of
        /// these lists has to be repeated in the other.
        /// </summary>
        public DataSet getAcAuthenApprovelst(string strCondi)
        {
            DataBase db = new DataBase(this._loginModel);
            DataSet dsAuthenMast;
            String strAuthenMast = "SELECT AuthenBillMast.BillmastId,AuthenBillMast.Dt,AuthenBillMast.edt, AuthenBillMast.BillNo,AuthenBillMast.VcTypeSubId,ISNULL(VoucherBillType.Name,' ') AS VcTypeSubName, " +
                " AuthenBillMast.mid,AuthenBillMast.TotCr,AuthenBillMast.UCID,AuthenBillMast.UC, AuthenBillMast.LocId,MenuItem.MenuName,MenuItem.parentID,MenuItem.FormID, " +
                " MenuItem.AuthenticationModule,AuthenBillMast.uid,AuthenBillMast.aid,AuthenBillMast.ap, CASE WHEN AuthenBillMast.AID IS NULL THEN  AuthenBillMast.UN ELSE AuthenBillMast.AP END  AS UN , " +
                " CASE WHEN AuthenBillMast.UID IS NULL THEN  'POST/VERIFY' ELSE 'VERIFY' END  AS AUTHSTATUS  FROM " +
                " AuthenBillMast  " + Settings.dbNoLockString + "  INNER JOIN " +
                " MenuItem  " + Settings.dbNoLockString + "  ON AuthenBillMast.mid = MenuItem.MenuItemID AND MenuItem.T=0 AND MenuItem.R=0 " +
                " INNER JOIN  VoucherBillType  " + Settings.dbNoLockString + "  ON AuthenBillMast.VcTypeSubId = VoucherBillType.VoucherbilltypeId " +
                " AND VoucherBillType.R=0 AND VoucherBillType.T=0  WHERE " + strCondi + " ORDER BY AuthenBillMast.edt DESC";
            using (IDbConnection oCon = db.GetConnection())
            {
                dsAuthenMast = db.ExecuteDataset(oCon, CommandType.Text, strAuthenMast);
            }
            return dsAuthenMast;
        }

        /// <summary>
        /// Lists PostBillMast bills with menu and voucher-type details. Rows are sorted by BillNo
        /// ascending and then by edt newest first within each BillNo. un is returned as stored,
        /// with no AID/AP substitution and no AUTHSTATUS column.
        /// </summary>
        public DataSet getAcPostlist(string strCondi)
        {
            DataBase db = new DataBase(this._loginModel);
            DataSet dsPostMast;
            String strPostMast = "SELECT PostBillMast.BillmastId,PostBillMast.Dt,PostBillMast.edt, PostBillMast.BillNo,PostBillMast.VcTypeSubId,ISNULL(VoucherBillType.Name,' ') AS VcTypeSubName, " +
                " PostBillMast.un, PostBillMast.mid,PostBillMast.TotCr,PostBillMast.UCID,PostBillMast.uid, PostBillMast.LocId,MenuItem.MenuName,MenuItem.parentID,MenuItem.FormID, " +
                 " MenuItem.AuthenticationModule FROM PostBillMast  " + Settings.dbNoLockString + "  INNER JOIN " +
                " MenuItem  " + Settings.dbNoLockString + "  ON PostBillMast.mid = MenuItem.MenuItemID AND MenuItem.T=0 AND MenuItem.R=0 " +
                " INNER JOIN  VoucherBillType  " + Settings.dbNoLockString + "  ON PostBillMast.VcTypeSubId = VoucherBillType.VoucherbilltypeId " +
                " AND VoucherBillType.R=0 AND VoucherBillType.T=0 " +
                " WHERE " + strCondi + " ORDER BY PostBillMast.BillNo , PostBillMast.edt DESC";
            using (IDbConnection oCon = db.GetConnection())
            {
                dsPostMast = db.ExecuteDataset(oCon, CommandType.Text, strPostMast);
            }
            return dsPostMast;
        }
        /// <summary>
        /// Closes every open UndoRule row (T=0) whose FactId equals strUndoRuleId by setting T to
        /// 1, storing the reason with "-Request Rejected" appended and setting EDt to server time.
        /// Single quotes are doubled, so a reason of can't is written as 'can''t'. A null reason
        /// stores just "-Request Rejected".
        /// </summary>
        public bool rejectRequestunlock(string strUndoRuleId, String strReason)
        {
            DataBase db = new DataBase(_loginModel);
            String strQry = "Update UndoRule Set T=1, Reason='" + (strReason ?? "").Replace("'", "''") + "-Request Rejected', EDt=getdate() where FactId='" + (strUndoRuleId ?? "").Replace("'", "''") + "' and T=0";
            // Any failure to connect or execute is swallowed and reported only as false. A
            // statement that matches no rows still returns true, because the affected-row count is
            // not checked.
            try
            {
                using (IDbConnection oCon = db.GetConnection())
                {
                    db.ExecuteNonQuery(oCon, CommandType.Text, strQry);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        #region ------AuthenticationDet-------

        /// <summary>
        /// Returns every AuthenDet row with R and T both 0. It takes no caller filter and has no
        /// ORDER BY, so row order is whatever the server returns.
        /// </summary>
        public DataSet getAuthenDetlst()
        {
            DataBase db = new DataBase(this._loginModel);
            DataSet dsAuthenDet;
            String strAuthenDet = "SELECT LogDetId,LogMastId,FactTableId,ConfigMastId,Response, Remark,Name,ErrorMessage FROM AuthenDet  " + Settings.dbNoLockString + "  Where R=0 and T=0";
            using (IDbConnection oCon = db.GetConnection())
            {
                dsAuthenDet = db.ExecuteDataset(oCon, CommandType.Text, strAuthenDet);
            }
            return dsAuthenDet;
        }

        #endregion

        #region  -----Pending--------

        /// <summary>
        /// Counts AuthenBillMast rows that match paraCondition and whose UCID is null or an empty
        /// string. A COUNT without GROUP BY always yields one row.
        /// </summary>
        public int getTotAcAuthenMast(string paraCondition)
        {
            DataBase dbEsys = new DataBase(_loginModel);
            object Obj;
            String strQry = "Select Count(BillmastId) FROM AuthenBillMast  " + Settings.dbNoLockString + "  WHERE " + paraCondition + " AND (UCID IS NULL OR UCID ='')";
            using (IDbConnection oCon = dbEsys.GetConnection())
            {
                Obj = dbEsys.ExecuteScalar(oCon, CommandType.Text, strQry);
            }
            // The scalar is parsed through its string form, e.g. a count of 7 becomes "7" and then
            // 7. A null object from ExecuteScalar maps to 0.
            return Obj == null ? 0 : Int32.Parse(Obj.ToString());
        }

        #endregion

        /// <summary>
        /// paraCondition forms the entire WHERE clause here, with no R/T filter added, so an empty
        /// string produces invalid SQL.
        /// </summary>
        public int getTotAcAuthenAcMast(string paraCondition)
        {
            DataBase dbEsys = new DataBase(_loginModel);
            object Obj;
            String strQry = "Select Count(AcmastId) FROM AuthBalAcmast  " + Settings.dbNoLockString + "  WHERE " + paraCondition;
            using (IDbConnection oCon = dbEsys.GetConnection())
            {
                Obj = dbEsys.ExecuteScalar(oCon, CommandType.Text, strQry);
            }
            return Obj == null ? 0 : Int32.Parse(Obj.ToString());
        }

        /// <summary>
        /// Same pattern as getTotAcAuthenAcMast, counting AuthBalPartyMast rows instead.
        /// </summary>
        public int getTotAcAuthenPartyMast(string paraCondition)
        {
            DataBase dbEsys = new DataBase(_loginModel);
            object Obj;
            String strQry = "Select Count(PartyMastId) FROM AuthBalPartyMast  " + Settings.dbNoLockString + "  WHERE " + paraCondition;
            using (IDbConnection oCon = dbEsys.GetConnection())
            {
                Obj = dbEsys.ExecuteScalar(oCon, CommandType.Text, strQry);
            }
            return Obj == null ? 0 : Int32.Parse(Obj.ToString());
        }

        #region -------UndoRule --------
        /// <summary>
        /// joinCondi is inserted right after "FROM UndoRule" and before the MenuItem join, so
        /// callers can add joins there. The default empty string adds nothing. MenuItem is matched
        /// on FactMid, not mid. UndoRule gets no R/T filter, so strCondi decides which rows are
        /// included.
        /// </summary>
        public DataSet getUndoRulelst(string strCondi, String joinCondi = "")
        {
            DataBase db = new DataBase(_loginModel);
            DataSet dsUndoRuleMast;
            String strUndoRuleMast = "SELECT UndoRule.FactID,UndoRule.edt,UndoRule.mid,UndoRule.Reason, UndoRule.FactMid,UndoRule.UN,UndoRule.xmlDS, " +
                " MenuItem.MenuName,MenuItem.parentID,MenuItem.FormID,MenuItem.AuthenticationModule" +
                 " FROM UndoRule  " + joinCondi + "  INNER JOIN  MenuItem  " + Settings.dbNoLockString + "  ON UndoRule.FactMid = MenuItem.MenuItemID AND MenuItem.T=0 AND MenuItem.R=0 " +
                " WHERE " + strCondi + " ORDER BY UndoRule.edt DESC";
            using (IDbConnection oCon = db.GetConnection())
            {
                dsUndoRuleMast = db.ExecuteDataset(oCon, CommandType.Text, strUndoRuleMast);
            }
            return dsUndoRuleMast;

        }
        #endregion
        #region  Authentication Master List
        /// <summary>
        /// Joins AuthenMast to live AcSub rows on FactTableId = AcMastId and an equal TNo. Unlike
        /// the other AuthenMast lists, the result is sorted by AcSub.edt, not AuthenMast.edt.
        /// </summary>
        public DataSet getAuthenMastlstByAcSuperId(string strCondi)
        {
            DataBase db = new DataBase(this._loginModel);
            DataSet dsAuthenMast;
            String strAuthenMast = " select AuthenMast.LogMastId, AuthenMast.FactTableId, AuthenMast.MenuName, AcSub.AcParentId, AcSub.Account, "
                                 + " AcSUB.AcParentName, AcSub.Name, AcSub.Pname, AcSub.vcno as ShortNo, AuthenMast.edt, AuthenMast.un,AuthenMast.mid, "
                                 + " AuthenMast.MenuName, AuthenMast.LogDesc, AuthenMast.parentID, AuthenMast.FormId from AuthenMast "+Settings.dbNoLockString+
                                 " inner join AcSub on AcSub.AcMastId=AuthenMast.FactTableId and AuthenMast.TNo = AcSub.TNo "
                                 + " where AcSub.R=0 and AcSub.T=0 and AuthenMast.R=0 and AuthenMast.T=0 and " + strCondi + " ORDER BY AcSub.edt DESC";
            using (IDbConnection oCon = db.GetConnection())
            {
                dsAuthenMast = db.ExecuteDataset(oCon, CommandType.Text, strAuthenMast);
            }
            return dsAuthenMast;
        }

         /// <summary>
         /// Keeps live AuthenMast rows that match none of AcSub, PartyMast or AllMast on
         /// FactTableId and TNo. AcSub's R/T filter sits in the ON clause, so an AcSub match with R
         /// or T not 0 counts as no match and the row stays. PartyMast and AllMast have no such
         /// filter, so any match there excludes the row. The selected AcSub columns are therefore
         /// always null.
         /// </summary>
         public DataSet getAuthenMastlstForOtherMaster(string strCondi)
        {
            DataBase db = new DataBase(this._loginModel);
            DataSet dsAuthenMast;
            String strAuthenMast = " select AuthenMast.LogMastId, AuthenMast.FactTableId, AuthenMast.MenuName, AcSub.AcParentId, AcSub.Account, "
                                 + " AcSub.Name, AcSub.Pname,  AcSub.vcno as ShortNo, AuthenMast.edt,AuthenMast.un, AuthenMast.mid, AuthenMast.MenuName, AuthenMast.LogDesc, "
                                 + " AuthenMast.parentID, AuthenMast.FormId  from AuthenMast left join AcSub on AcSub.AcMastId=AuthenMast.FactTableId and AuthenMast.TNo = AcSub.TNo "
                                 + " and AcSub.R=0 and AcSub.T=0  left join PartyMast on PartyMast.PartyMastId=AuthenMast.FactTableId and AuthenMast.TNo = PartyMast.TNo  " +
                                  " left join AllMast on AllMast.AllMastId=AuthenMast.FactTableId and AuthenMast.TNo = AllMast.TNo  " +
                                 " where AuthenMast.R=0 and AuthenMast.T=0 and AcSub.AcMastId is null and PartyMast.PartyMastId is null " +
                                 " and allmastid is null and " + strCondi + " ORDER BY AuthenMast.edt DESC";
            using (IDbConnection oCon = db.GetConnection())
            {
                dsAuthenMast = db.ExecuteDataset(oCon, CommandType.Text, strAuthenMast);
            }
            return dsAuthenMast;
        }

         /// <summary>
         /// Live AuthenMast rows joined to live AllMast rows, sorted by AllMast.edt newest first.
         /// </summary>
         public DataSet getAuthenMastlstForAllMaster(string strCondi)
        {
            DataBase db = new DataBase(this._loginModel);
            DataSet dsAuthenMast;
            String strAuthenMast = " select AuthenMast.LogMastId, AuthenMast.FactTableId, AuthenMast.MenuName, AllMast.Name, AllMast.Pname, AuthenMast.edt,AuthenMast.un,AuthenMast.mid," +
                                 " AuthenMast.MenuName, AuthenMast.LogDesc, AuthenMast.parentID, AuthenMast.FormId from AuthenMast " +
                                 " inner join AllMast on AllMast.AllMastId=AuthenMast.FactTableId and AuthenMast.TNo = AllMast.TNo " +
                                 " where AllMast.R=0 and AllMast.T=0 and AuthenMast.R=0 and AuthenMast.T=0 and " + strCondi + " ORDER BY AllMast.edt DESC ";
            using (IDbConnection oCon = db.GetConnection())
            {
                dsAuthenMast = db.ExecuteDataset(oCon, CommandType.Text, strAuthenMast);
            }
            return dsAuthenMast;
        }

        /// <summary>
        /// PartyNo is returned twice, the second time as ShortNo. ShortNo is the column name the
        /// AcSub-based lists use for vcno.
        /// </summary>
        public DataSet getAuthenMastlstForPartyMaster(string strCondi)
        {
            DataBase db = new DataBase(this._loginModel);
            DataSet dsAuthenMast;
            String strAuthenMast = " select AuthenMast.LogMastId, AuthenMast.FactTableId, AuthenMast.MenuName, Partymast.PartyNo, Partymast.Name, " +
                                    " Partymast.PartyNo as ShortNo, AuthenMast.edt,AuthenMast.un,AuthenMast.mid, " +
                                 " AuthenMast.MenuName,AuthenMast.LogDesc,AuthenMast.parentID,AuthenMast.FormId" +
                                 " from AuthenMast inner join PartyMast on PartyMast.PartyMastId=AuthenMast.FactTableId and AuthenMast.TNo = PartyMast.TNo " +
                                 " where AuthenMast.R=0 and AuthenMast.T=0 and PartyMast.R=0 and PartyMast.T=0 and " + strCondi + " ORDER BY AuthenMast.edt DESC ";
            using (IDbConnection oCon = db.GetConnection())
            {
                dsAuthenMast = db.ExecuteDataset(oCon, CommandType.Text, strAuthenMast);
            }
            return dsAuthenMast;
        }



        /// <summary>
        /// Joins live AuthenMast rows to live QuotMast rows on FactTableId and TNo and adds the
        /// voucher type's Name. VoucherBillType has no R/T filter here, unlike the bill lists.
        /// </summary>
        public DataSet getAuthenMastlstForQuotation(string strCondi)
        {
            DataBase db = new DataBase(this._loginModel);
            DataSet dsAuthenMast;
            String strAuthenMast = "select AuthenMast.LogMastId, AuthenMast.FactTableId," +
                                 " AuthenMast.MenuName, AuthenMast.edt,AuthenMast.un,AuthenMast.mid," +
                                 " AuthenMast.MenuName,AuthenMast.LogDesc, AuthenMast.parentID,AuthenMast.FormId," +
                                 " QuotMast.Dt,QuotMast.BillNo, VoucherBillType.Name " +
                                 " from AuthenMast inner join QuotMast ON QuotMast.QuotMastId" +
                                 " =AuthenMast.FactTableId " +
                                 " and AuthenMast.TNo = QuotMast.TNo " +
                                 " INNER JOIN VoucherBillType ON QuotMast.VcTypeSubId = VoucherBillType.VoucherbilltypeId " +
                                 " where AuthenMast.R=0 and AuthenMast.T=0 and QuotMast.R=0 " +
                                 " and QuotMast.T=0 and " + strCondi + " ORDER BY AuthenMast.edt DESC ";
            using (IDbConnection oCon = db.GetConnection())
            {
                dsAuthenMast = db.ExecuteDataset(oCon, CommandType.Text, strAuthenMast);
            }
            return dsAuthenMast;
        }


        /// <summary>
        /// Same shape as getAuthenMastlstForQuotation, reading Goodsmast instead of QuotMast.
        /// </summary>
        public DataSet getAuthenMastlstForGrnDCEtc(string strCondi)
        {
            DataBase db = new DataBase(this._loginModel);
            DataSet dsAuthenMast;
            String strAuthenMast = "select AuthenMast.LogMastId, AuthenMast.FactTableId," +
                                 " AuthenMast.MenuName, AuthenMast.edt,AuthenMast.un,AuthenMast.mid," +
                                 " AuthenMast.MenuName,AuthenMast.LogDesc, AuthenMast.parentID,AuthenMast.FormId," +
                                 " Goodsmast.Dt,GoodsMast.BillNo, VoucherBillType.Name " +
                                 " from AuthenMast inner join Goodsmast ON Goodsmast.Goodsmastid" +
                                 " =AuthenMast.FactTableId " +
                                 " and AuthenMast.TNo = Goodsmast.TNo " +
                                 " INNER JOIN VoucherBillType ON GoodsMast.VcTypeSubId = VoucherBillType.VoucherbilltypeId " +
                                 " where AuthenMast.R=0 and AuthenMast.T=0 and Goodsmast.R=0 " +
                                 " and Goodsmast.T=0 and " + strCondi + " ORDER BY AuthenMast.edt DESC ";
            using (IDbConnection oCon = db.GetConnection())
            {
                dsAuthenMast = db.ExecuteDataset(oCon, CommandType.Text, strAuthenMast);
            }
            return dsAuthenMast;
        }


        /// <summary>
        /// Same shape as getAuthenMastlstForQuotation, reading ConsABillM instead of QuotMast.
        /// </summary>
        public DataSet getAuthenMastlstForConsignment(string strCondi)
        {
            DataBase db = new DataBase(this._loginModel);
            DataSet dsAuthenMast;
            String strAuthenMast = "select AuthenMast.LogMastId, AuthenMast.FactTableId," +
                                 " AuthenMast.MenuName, AuthenMast.edt,AuthenMast.un,AuthenMast.mid," +
                                 " AuthenMast.MenuName,AuthenMast.LogDesc, AuthenMast.parentID,AuthenMast.FormId," +
                                 " ConsABillM.Dt,ConsABillM.BillNo, VoucherBillType.Name " +
                                 " from AuthenMast inner join ConsABillM ON ConsABillM.ConsABillMID" +
                                 " =AuthenMast.FactTableId " +
                                 " and AuthenMast.TNo = ConsABillM.TNo " +
                                 " INNER JOIN VoucherBillType ON ConsABillM.VcTypeSubId = VoucherBillType.VoucherbilltypeId " +
                                 " where AuthenMast.R=0 and AuthenMast.T=0 and ConsABillM.R=0 " +
                                 " and ConsABillM.T=0 and " + strCondi + " ORDER BY AuthenMast.edt DESC ";
            using (IDbConnection oCon = db.GetConnection())
            {
                dsAuthenMast = db.ExecuteDataset(oCon, CommandType.Text, strAuthenMast);
            }
            return dsAuthenMast;
        }
        /// <summary>
        /// Same join and filters as getAuthenMastlstByAcSuperId, without AcParentName and without
        /// the dbNoLockString hint.
        /// </summary>
        public DataSet getAuthenMastlstForOtherSubMaster(string strCondi)
        {
            DataBase db = new DataBase(this._loginModel);
            DataSet dsAuthenMast;
            String strAuthenMast = " select AuthenMast.LogMastId, AuthenMast.FactTableId, AuthenMast.MenuName, AcSub.AcParentId, AcSub.Account, "
                                 + " AcSub.Name, AcSub.Pname, AcSub.vcno as ShortNo,  AuthenMast.edt,AuthenMast.un,AuthenMast.mid,AuthenMast.MenuName, AuthenMast.LogDesc, "
                                 + " AuthenMast.parentID, AuthenMast.FormId from AuthenMast  inner join AcSub on AcSub.AcMastId=AuthenMast.FactTableId and AuthenMast.TNo = AcSub.TNo "
                                 + " where AcSub.R=0 and AcSub.T=0 and AuthenMast.R=0 and AuthenMast.T=0 and " + strCondi + " ORDER BY AcSub.edt DESC ";
            using (IDbConnection oCon = db.GetConnection())
            {
                dsAuthenMast = db.ExecuteDataset(oCon, CommandType.Text, strAuthenMast);
            }
            return dsAuthenMast;
        }
        /// <summary>
        /// Keeps every live AuthenMast row matching strCondi. The left joins put each R/T filter in
        /// the ON clause, so a non-live match just leaves nulls. Name is taken from AcSub unless it
        /// is null or a single space, then from PartyMast: AcSub.Name ' ' with PartyMast.Name 'X'
        /// gives 'X'. AllMast adds no columns, but like the other joins it repeats a row once per
        /// matching record.
        /// </summary>
        public DataSet getAllAuthenMastlstForMaster(string strCondi)
        {
            DataBase db = new DataBase(this._loginModel);
            DataSet dsAuthenMast;
            String strAuthenMast = " select AuthenMast.LogMastId, AuthenMast.FactTableId, AuthenMast.MenuName, AcSub.AcParentId, AcSub.Account, "
                                 + " (CASE WHEN Acsub.name IS NULL OR AcSub.Name = ' ' THEN PartyMast.Name ELSE Acsub.name END) AS Name, AcSub.Pname,  AcSub.vcno as ShortNo,  AuthenMast.edt,"
                                 + " AuthenMast.un,AuthenMast.mid,AuthenMast.MenuName, AuthenMast.LogDesc, AuthenMast.parentID,  AuthenMast.FormId,PartyMast.PartyNo from AuthenMast "
                                 + " left join AcSub on AcSub.AcMastId=AuthenMast.FactTableId and AuthenMast.TNo = AcSub.TNo  and AcSub.R=0 and AcSub.T=0 "
                                 + " left join PartyMast on PartyMast.PartyMastId=AuthenMast.FactTableId and AuthenMast.TNo = PartyMast.TNo  and PartyMast.R=0 and PartyMast.T=0"
                                  + " left join AllMast on AllMast.AllMastId=AuthenMast.FactTableId and AuthenMast.TNo = AllMast.TNo  and AllMast.R=0 and AllMast.T=0"
                                 + " where AuthenMast.R=0 and AuthenMast.T=0 "
                                 + " and " + strCondi + " ORDER BY AuthenMast.edt DESC ";
            using (IDbConnection oCon = db.GetConnection())
            {
                dsAuthenMast = db.ExecuteDataset(oCon, CommandType.Text, strAuthenMast);
            }
            return dsAuthenMast;
        }

        #region Cashier Verify

        /// <summary>
        /// strEDtCondi opens the WHERE clause and is followed by fixed filters. A row is kept only
        /// when its VcTypeId and T form one of the two listed pairs; any other VcTypeId is
        /// excluded. AllMast is matched on VctypeId with only r=0 checked.
        /// </summary>
        public DataSet getCashierVeifyList(string strEDtCondi)
        {
            DataBase DB = new DataBase(this._loginModel);
            DataSet ds;
            String strQry = " select cashierverify.*, ISNULL(VoucherBillType.Name,' ') AS VcTypeSubName, MenuItem.MenuName, MenuItem.parentID, " +
                " MenuItem.FormID, allmast.name as VcTypeName from cashierverify "
                         + " INNER JOIN " +
                        " VoucherBillType " + Settings.dbNoLockString + " ON cashierverify.VcTypeSubId = VoucherBillType.VoucherbilltypeId "
                        + "INNER JOIN" +
                        " MenuItem  " + Settings.dbNoLockString + " ON cashierverify.mid = MenuItem.MenuItemID AND MenuItem.T=0 AND MenuItem.R=0 " +
                        " INNER JOIN AllMast on cashierverify.VctypeId = AllMast.AllMastId and allmast.r=0 " +
                        " where "
                          + strEDtCondi + " and VoucherBillType.R=0 AND VoucherBillType.T=0 and ((CashierVerify.VcTypeId='#1' and CashierVerify.T='-1') OR (CashierVerify.VcTypeId='#2' and CashierVerify.T=0))  ORDER BY cashierverify.edt DESC";



            using (IDbConnection oCon = DB.GetConnection())
            {
                ds = DB.ExecuteDataset(oCon, CommandType.Text, strQry);
            }
            return ds;
        }

        /// <summary>
        /// Uses the same VcTypeId/T filter as getCashierVeifyList but joins only VoucherBillType.
        /// Rows without a live MenuItem or an AllMast match are counted here but missing from the
        /// list, so the count can exceed the list length.
        /// </summary>
        public int getTotPendingCashierVerify(string filterString)
        {
            String strQry = "Select Count(cashierverify.BillmastId) FROM CashierVerify " + Settings.dbNoLockString + " INNER JOIN " +
                                                    " VoucherBillType " + Settings.dbNoLockString + " ON cashierverify.VcTypeSubId = VoucherBillType.VoucherbilltypeId " +
            " WHERE " + filterString + " AND VoucherBillType.R=0 AND VoucherBillType.T=0 and ((CashierVerify.VcTypeId='#1' and CashierVerify.T='-1') OR (CashierVerify.VcTypeId='#2' and CashierVerify.T=0))";
            DataBase DB = new DataBase(_loginModel);
            object Obj;
            using (IDbConnection oCon = DB.GetConnection())
            {
                Obj = DB.ExecuteScalar(oCon, CommandType.Text, strQry);
            }
            return Obj == null ? 0 : Int32.Parse(Obj.ToString());
        }

        #endregion

        #region -------Show Party Photo/Signature--------

        /// <summary>
        /// ImageType is 'PHOTO' when ImageCode is 'P' and 'SIGN' for any other value, including
        /// null. FormId is a constant string, so every row carries the same FormId.
        /// </summary>
        public DataSet getPhotoSignAuthList(string strCondi)
        {
            string strQry = "SELECT PhotoMastID, LocID, EDt, MID, UN, UCID, UC, PartyMastId, PartyNo, Name, (CASE WHEN ImageCode = 'P' THEN 'PHOTO' ELSE 'SIGN' END) AS ImageType," +
                            "'ShareUI.PhotoMastDetail' AS FormId  FROM PhotoMast " +
                            "WHERE PhotoMast.R = 0 AND PhotoMast.T = 0 AND " + strCondi + " ORDER BY PhotoMast.EDT DESC";

            DataSet ds;
            DataBase DB = new DataBase(_loginModel);

            using (IDbConnection oCn = DB.GetConnection())
            {
                // When IsPDataInSameDB is 0, PhotoMast is read from a companion database named
                // after the current one plus "_P", e.g. Books becomes Books_P. The switch applies
                // only to this connection, which is disposed at the end of the block.
                if (Settings.softwareInfo.IsPDataInSameDB == 0)
                {
                    oCn.ChangeDatabase(oCn.Database + "_P");
                }
                ds = DB.ExecuteDataset(oCn, CommandType.Text, strQry);
            }

            return ds;
        }


        #endregion
        #endregion
    }
}
