/*
 * Reads and writes the opening balances of sub-accounts. getAcSubOpBalList lists each sub-account
 * with its live AcOp row and any deposit figures, for a filter and sort order that the caller
 * supplies. getAcopProperties reads the AcOp row for one account. updateOpBal takes rows edited
 * from such a list and sets missing figures to zero. It then reconciles each row's amount with its
 * credit/debit split according to the AcSuperId group, and writes every row back inside one
 * ReadCommitted transaction. Rows are changed in place, so after the call the caller's dataset
 * holds the normalised values.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using Common.Model;
using Common;

namespace DataAccess
{
    public class SubAccountOPBalDB
    {
        /// <summary>
        /// Login context handed to every DataBase helper that the methods create.
        /// </summary>
        private LoginModel _loginModel;

        public SubAccountOPBalDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Expects Tables[0] to have all the columns read below, including AcSuperId and AcmastId;
        /// a missing column throws. Returns true only after Commit. Any exception is rethrown, and
        /// the transaction is then disposed without being committed.
        /// </summary>
        public bool updateOpBal(DataSet tempOpBalDs)
        {
            DataBase db = new DataBase(_loginModel);
            IDbTransaction trans = null;

            string sqlStr = string.Empty;
            decimal txtNum;
            txtNum = 0;

            try
            {
                using (IDbConnection conn = db.GetConnection())
                {
                    trans = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                    // All rows written in one call carry the same EDT stamp, taken once from the
                    // database helper and formatted by Utility.CleanDateTime.
                    DateTime Entrydt = db.GetEntrydt();
                    string strEdt = Utility.CleanDateTime(Entrydt.ToString());

                    foreach (DataRow dr in tempOpBalDs.Tables[0].Rows)
                    {
                        // Null figures become 0 before the SQL text is built, because DBNull
                        // renders as empty text and would leave an assignment such as "OpCr ="
                        // with no value.
                        if (dr["OpAmt"] == null || dr["OpAmt"] == DBNull.Value)
                        {
                            dr["OpAmt"] = 0d;
                        }

                        if (dr["OpCr"] == null || dr["OpCr"] == DBNull.Value)
                        {
                            dr["OpCr"] = 0d;
                        }

                        if (dr["OpDr"] == null || dr["OpDr"] == DBNull.Value)
                        {
                            dr["OpDr"] = 0d;
                        }

                        if (dr["OpProduct"] == null || dr["OpProduct"] == DBNull.Value)
                        {
                            dr["OpProduct"] = 0d;
                        }

                        if (dr["OpActualInt"] == null || dr["OpActualInt"] == DBNull.Value)
                        {
                            dr["OpActualInt"] = 0d;
                        }

                        if (dr["OpPaidInt"] == null || dr["OpPaidInt"] == DBNull.Value)
                        {
                            dr["OpPaidInt"] = 0d;
                        }

                        if (dr["OpIntDiff"] == null || dr["OpIntDiff"] == DBNull.Value)
                        {
                            dr["OpIntDiff"] = 0d;
                        }

                        if (dr["DivDue"] == null || dr["DivDue"] == DBNull.Value)
                        {
                            dr["DivDue"] = 0d;
                        }

                        if (dr["OpInt"] == null || dr["OpInt"] == DBNull.Value)
                        {
                            dr["OpInt"] = 0d;
                        }

                        if (dr["OpPint"] == null || dr["OpPint"] == DBNull.Value)
                        {
                            dr["OpPint"] = 0d;
                        }

                        // The signed amount decides which side the split goes to in the two
                        // grouped cases below. In the default case it is recomputed.
                        txtNum = decimal.Parse(dr["OpAmt"].ToString());
                        dr.BeginEdit();

                        // For these two groups a positive amount goes to credit: OpAmt 500 gives
                        // OpCr 500 and OpDr 0, while OpAmt -200 gives OpCr 0 and OpDr 200. OpAmt
                        // itself keeps its sign.
                        switch (dr["AcSuperId"].ToString())
                        {
                            case "#ACMASSHARECAPITAL":
                            case "#ACMASDEPOSITLIABILITIES":
                                if (txtNum > 0)
                                {
                                    dr["OpCr"] = dr["OpAmt"];
                                    dr["OpDr"] = 0;
                                }
                                else
                                {
                                    dr["OpCr"] = 0;
                                    dr["OpDr"] = Math.Abs(txtNum);
                                }
                                break;
                            // For these groups the mapping is reversed: OpAmt 300 gives OpDr 300
                            // and OpCr 0, while OpAmt -300 gives OpDr 0 and OpCr 300.
                            case "#ACMASINVINSHARES":
                            case "#ACMASINVESTMENTS":
                            case "#ACMASINVINDEPOSITS":
                                if (txtNum > 0)
                                {
                                    dr["OpDr"] = dr["OpAmt"];
                                    dr["OpCr"] = 0;
                                }
                                else
                                {
                                    dr["OpDr"] = 0;
                                    dr["OpCr"] = Math.Abs(txtNum);
                                }
                                break;
                            // Other groups take the existing split as authoritative and derive
                            // OpAmt from it as an absolute difference, so the sign is dropped:
                            // OpDr 100 and OpCr 250 give -150, which is stored as OpAmt 150.
                            default:
                                if (dr["OpDr"] == null || dr["OpDr"] == DBNull.Value)
                                {
                                    dr["OpDr"] = 0;
                                }

                                if (dr["OpCr"] == null || dr["OpCr"] == DBNull.Value)
                                {
                                    dr["OpCr"] = 0;
                                }

                                txtNum = decimal.Parse(dr["OpDr"].ToString()) - decimal.Parse(dr["OpCr"].ToString());
                                dr["OpAmt"] = Math.Abs(txtNum);
                                break;
                        }

                        // Ends the row edit before the values are read into the statement below.
                        dr.EndEdit();

                        // Each value is embedded as the text its ToString produces. Only the date
                        // strings are quoted.
                        sqlStr = "Update AcOP Set OpAmt = " + dr["OpAmt"] + ", OpCr =" + dr["OpCr"] + ", OpDr =" + dr["OpDr"] + ", OpInt=" + dr["OpInt"] + ", OpProduct =" + dr["OpProduct"] + ", OpActualInt =" + dr["OpActualInt"] + ", OpPaidInt =" + dr["OpPaidInt"] + ", OpIntDiff =" + dr["OpIntDiff"] + ", DivDue =" + dr["DivDue"] + ", OpPInt = " + dr["OpPint"] + ", EDT ='" + strEdt + "'";

                        //check for null values
                        if (dr["OpIntDt"] != null && dr["OpIntDt"] != DBNull.Value)
                        {
                            // The optional dates are added only when present, so a null date
                            // leaves the stored column as it was.
                            sqlStr += ",OpIntDt = '" + Utility.CleanDate(dr["OpIntDt"].ToString()) + "'";
                        }

                        if (dr["LastTranDt"] != null && dr["LastTranDt"] != DBNull.Value)
                        {
                            sqlStr += ",LastTranDt = '" + Utility.CleanDate(dr["LastTranDt"].ToString()) + "'";
                        }

                        // Only the AcOp row with R = 0 and T = 0 for this account is updated.
                        // Single quotes in the id are doubled.
                        sqlStr += " WHERE R = 0 AND T = 0 AND AcmastId ='" + Convert.ToString(dr["AcmastId"]).Replace("'", "''") + "'";

                        db.ExecuteNonQuery(trans, CommandType.Text, sqlStr);

                        // Share-capital rows also update BMRNO (and BMRDT when given) in AcExtra,
                        // within the same transaction and with the same EDT.
                        if (dr["AcSuperId"].ToString() == "#ACMASSHARECAPITAL")
                        {
                            string sqlStr1 = "Update AcExtra Set  BMRNO ='" + Convert.ToString(dr["BMRNo"]).Replace("'", "''") + "' , EDT ='" + strEdt + "'";
                            //check for null values
                            if (dr["BMRDT"] != null && dr["BMRDT"] != DBNull.Value)
                            {
                                sqlStr1 += ",BMRDT = '" + Utility.CleanDate(dr["BMRDT"].ToString()) + "'";
                            }

                            sqlStr1 += " WHERE R = 0 AND T = 0 AND AcmastId ='" + Convert.ToString(dr["AcmastId"]).Replace("'", "''") + "'";
                            db.ExecuteNonQuery(trans, CommandType.Text, sqlStr1);
                        }
                    }

                    // Committed once, after the loop, so all rows are written together or the call
                    // fails as a whole.
                    trans.Commit();
                    return true;
                }
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                // trans is still null if the connection failed before BeginTransaction ran.
                if (trans != null)
                {
                    trans.Dispose();
                }
            }
        }

        /// <summary>
        /// condiString and orderString are inserted as they are after WHERE and ORDER BY, so both
        /// must be non-empty SQL fragments. The inner join keeps only accounts that have an AcOp
        /// row with R = 0. The left join to DepoSitView leaves IntToPr and DpAmt null for accounts
        /// with no deposit row.
        /// </summary>
        public DataSet getAcSubOpBalList(string condiString, string orderString)
        {
            string sqlstatement = "SELECT AcSub.AcMastId, AcSub.Account, AcSub.Name,  AcSub.AcOpenDt,"
                                + "AcOp.OpAmt, AcOp.OpCr, AcOp.OpDr, AcOp.OpInt, AcOp.OpProduct, AcOp.OpIntDt,"
                                + "AcOp.OpTDS,AcOp.OpTDSInt, AcOp.OpActualInt, AcOp.OpPaidInt, AcOp.OpIntDiff, AcOp.BookBeginDT, AcOp.DivDue, "
                                + "AcOp.LastTranDt, Acop.OpPInt,Acop.OpDmd,AcOp.AcOpId,AcSub.AcParentId,AcSub.AcSuperID,AcSub.AcActID, "
                                + " DepoSitView.IntToPr, DepoSitView.DpAmt ,AcSub.BmrNo,AcSub.BmrDt " +
                                " FROM AcSub " + Settings.dbNoLockString + " INNER JOIN AcOp " + Settings.dbNoLockString + " ON AcSub.AcMastId = AcOp.AcMastId " +
                                " AND AcOp.R = 0 " +
                                "LEFT OUTER JOIN " +
                                " DepoSitView ON AcSub.AcmastId = DepoSitView.AcmastID " +
                                " WHERE " + condiString + " ORDER BY " + orderString;



            DataSet dataset;

            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                dataset = db.ExecuteDataset(conn, CommandType.Text, sqlstatement);
            }
            return dataset;
        }

        /// <summary>
        /// A null id is treated as empty text, which matches no account that has a non-empty id.
        /// </summary>
        public DataSet getAcopProperties(string acmastid)
        {
            string sqlstr = "SELECT OpAmt, OpCr, OpDr, OpInt, OpProduct, OpIntDt, OpActualInt, OpPaidInt, OpIntDiff, BookBeginDT, " +
                            "DivDue, LastTranDt, OpPInt, OpDmd, OpTDSInt, OpTDS " +
                            "FROM AcOp " + Settings.dbNoLockString + " WHERE R = 0 AND T = 0 AND AcmastId ='" + (acmastid ?? string.Empty).Replace("'", "''") + "'";

            DataSet dataset;

            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                dataset = db.ExecuteDataset(conn, CommandType.Text, sqlstr);
            }
            return dataset;
        }
    }
}
