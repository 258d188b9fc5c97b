/*
 * Writes cancellation data for a fact table named by the caller, and reads lists of cancelled and
 * deleted bills plus the cancel reasons stored for one fact id. post runs the dataset update, the
 * caller's SQL statement and, for voucher bills, an AcMast reset, all in one ReadCommitted
 * transaction on a single connection. They are committed together. postDeleteReason commits one
 * caller-built statement on its own. The list readers splice a caller predicate into fixed joins,
 * while getByFactID quotes its id through escapeSql.
 */
using System;
using System.Data;
using Common.Model;
using Common;

namespace DataAccess
{
    public class CancelRuleDB
    {
        private LoginModel _loginModel { get; set; }

        public CancelRuleDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside its quoted literal; null becomes an
        /// empty literal after concatenation.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The entry mode is always Update, whatever the dataset holds, and the table and key names
        /// come from the caller. updtString runs unmodified after the dataset write, inside the
        /// same transaction. ds starts empty and is filled only in the voucher branch.
        /// </summary>
        public bool post(DataSet baseTempDS, string baseTempFactTblName, string baseTempFactTblFieldName, string updtString)
        {
            DataSet ds = new DataSet();
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                db.prepareDsForUpdation(baseTempDS, baseTempDS.Tables[baseTempFactTblName].TableName, EntryEnum.Update);
                IDbTransaction tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                db.TrackUpdate(baseTempDS, EntryEnum.Update, tran, baseTempFactTblName, baseTempFactTblFieldName);
                db.UpdateDataset(baseTempDS, EntryEnum.Update, tran, baseTempFactTblName, baseTempFactTblFieldName);
                db.UpdateDataForHO(baseTempDS, EntryEnum.Update, tran, baseTempFactTblName, baseTempFactTblFieldName);
                db.ExecuteNonQuery(tran, CommandType.Text, updtString);

                //Corecording Last Edit date in acmast
                #region Voucher Closing
                if (baseTempDS.Tables.Contains("Billmast"))
                {
                    // Only the first Billmast row is read. That row must exist and VoFormType must
                    // parse as an integer; otherwise Rows[0] or Int32.Parse throws before anything
                    // is committed.
                    if (Int32.Parse(baseTempDS.Tables["Billmast"].Rows[0]["VoFormType"].ToString()) == (int)VoucherForms.Voucher)
                    {
                        // The cleaned EdT value is written to AcMast.Edt and also handed to
                        // fillDSForHO, so both steps use the same timestamp.
                        string strEdt = Common.Utility.CleanDateTime(baseTempDS.Tables["Billmast"].Rows[0]["EdT"].ToString());
                        // Detaches every AcMast row linked to this bill by setting BillMastId to
                        // null and IsClosed to 0.
                        updtString = "UPDATE AcMast SET BillMastId = null,IsClosed = 0,  Edt ='" + strEdt + "' WHERE AcMast.BillmastId = '" + baseTempDS.Tables["Billmast"].Rows[0]["BillmastId"] + "'";
                        db.ExecuteNonQuery(tran, CommandType.Text, updtString);
                        fillDSForHO(ds, "AcMast", strEdt, tran);
                        // ds now holds the AcMast table filled by the helper, which is why
                        // AcMastId is the key given here.
                        db.UpdateDataForHO(ds, EntryEnum.Update, tran, "AcMast", "AcMastId");

                    }
                }
                #endregion

                try
                {
                    // A failing Commit is rolled back and rethrown, and the finally block disposes
                    // the transaction on either path.
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    throw ex;
                }
                finally
                {
                    tran.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs one caller-written statement in its own transaction and returns true once it is
        /// committed; no dataset is involved.
        /// </summary>
        public bool postDeleteReason(string updtString)
        {
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                IDbTransaction tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                db.ExecuteNonQuery(tran, CommandType.Text, updtString);
                try
                {
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    tran.Rollback();
                    throw ex;
                }
                finally
                {
                    tran.Dispose();
                }
            }
        }

        /// <summary>
        /// Delegates to VPN_HelperDB and passes the open transaction, so the fill runs within
        /// post's uncommitted work.
        /// </summary>
        private void fillDSForHO(DataSet dataForHoDS, string strTable, string strEDt, IDbTransaction tran)
        {
            VPN_HelperDB helperDB = new VPN_HelperDB(_loginModel);
            helperDB.fillDSForHO(dataForHoDS, strTable, strEDt, tran);
        }

        public DataSet getCancelTranMastlst(string strCondi)
        {
            DataBase db = new DataBase(_loginModel);

            DataSet OrdDS;

            string strSQL;

            // The inner joins keep only bills whose mid and VcTypeSubId match MenuItem and
            // VoucherBillType rows with T and R at 0. ISNULL turns a missing type name into a
            // single space. strCondi follows WHERE unescaped, so its columns should carry table
            // prefixes wherever names could clash across the three joined tables. The newest edt
            // comes first.
            strSQL = "SELECT CanceledBillMast.BillmastId,CanceledBillMast.Dt,CanceledBillMast.edt, CanceledBillMast.BillNo,CanceledBillMast.VcTypeSubId,ISNULL(VoucherBillType.Name,' ') AS VcTypeSubName, CanceledBillMast.un,CanceledBillMast.uid, CanceledBillMast.mid,CanceledBillMast.TotCr,CanceledBillMast.UCID, CanceledBillMast.LocId,MenuItem.MenuName,MenuItem.parentID,MenuItem.FormID, " +
                        "MenuItem.AuthenticationModule FROM CanceledBillMast " + Settings.dbNoLockString + " " +
                        " INNER JOIN " +
                        " MenuItem " + Settings.dbNoLockString + " " +
                        " ON CanceledBillMast.mid = MenuItem.MenuItemID AND MenuItem.T=0 AND MenuItem.R=0" +
                        " INNER JOIN VoucherBillType " + Settings.dbNoLockString + " " +
                        " ON CanceledBillMast.VcTypeSubId = VoucherBillType.VoucherbilltypeId AND VoucherBillType.R=0 AND VoucherBillType.T=0 " +
                        " WHERE " + strCondi + " ORDER BY CanceledBillMast.edt DESC";

            using (IDbConnection conn = db.GetConnection())
            {
                OrdDS = db.ExecuteDataset(conn, CommandType.Text, strSQL);
                return OrdDS;
            }

        }
        public DataSet getDeletedTranMastlst(string strCondi)
        {
            DataBase db = new DataBase(_loginModel);

            DataSet OrdDS;

            string strSQL;

            // Uses the same joins, filter and ordering as getCancelTranMastlst, adding the
            // deletion approver, the full name, and the account and party columns.
            strSQL = "SELECT DeletedBillMast.BillmastId,DeletedBillMast.Dt,DeletedBillMast.edt, DeletedBillMast.BillNo,DeletedBillMast.VcTypeSubId,ISNULL(VoucherBillType.Name,' ') AS VcTypeSubName, DeletedBillMast.un,DeletedBillMast.uid, DeletedBillMast.mid,DeletedBillMast.TotCr,DeletedBillMast.UCID, DeletedBillMast.LocId,MenuItem.MenuName,MenuItem.parentID,MenuItem.FormID, " +
                        "MenuItem.AuthenticationModule,DeletedBillMast.DelAppUserName,DeletedBillMast.DelFullName,DeletedBillMast.AcMastId,DeletedBillMast.AcHeadId, DeletedBillMast.AcSubId,DeletedBillMast.PartyMastId,DeletedBillMast.Name  " +
                        " FROM DeletedBillMast " + Settings.dbNoLockString + " " +
                        " INNER JOIN " +
                        " MenuItem " + Settings.dbNoLockString + " " +
                        " ON DeletedBillMast.mid = MenuItem.MenuItemID AND MenuItem.T=0 AND MenuItem.R=0" +
                        " INNER JOIN VoucherBillType " + Settings.dbNoLockString + " " +
                        " ON DeletedBillMast.VcTypeSubId = VoucherBillType.VoucherbilltypeId AND VoucherBillType.R=0 AND VoucherBillType.T=0 " +
                        " WHERE " + strCondi + " ORDER BY DeletedBillMast.edt DESC";

            using (IDbConnection conn = db.GetConnection())
            {
                OrdDS = db.ExecuteDataset(conn, CommandType.Text, strSQL);
                return OrdDS;
            }

        }

        public DataSet getByFactID(string factID)
        {
            // The left join keeps rules whose ReasonId has no AllMast row; CancelRuleName is null
            // for those rules.
            string strSQL = "SELECT CancelRule.CancelRuleID, CancelRule.Reason, CancelRule.ReasonId, AllMast.Name AS CancelRuleName " +
                            " FROM CancelRule " + Settings.dbNoLockString + " LEFT OUTER JOIN AllMast " + Settings.dbNoLockString + " ON CancelRule.ReasonId = AllMast.AllMastId " +
                            " WHERE CancelRule.R = 0 AND CancelRule.T = 0 AND CancelRule.FactId ='" + escapeSql(factID) + "'";
            DataSet ds;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                ds = db.ExecuteDataset(conn, CommandType.Text, strSQL);
            }
            return ds;
        }
    }
}
