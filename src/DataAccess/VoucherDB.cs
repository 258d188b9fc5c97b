/*
 * Reads and writes voucher records, made of a Billmast header row plus its voucher lines,
 * reference rows and log rows. Writes go through post, which works inside a transaction the caller
 * owns, or postEntryMode, which opens its own connection and transaction. Both number the header
 * through NomastDB and then hand the DataSet to DataBase for saving and for the head-office
 * update. Each read builds SQL text, opens a fresh connection unless one is passed in, and returns
 * a DataSet or a scalar. Literal values pass through escapeSql, while condition and order
 * arguments are spliced in as given, so callers must supply ready SQL fragments.
 */
#region Using
using System;
using System.Data;
using Common;
using System.Data.SqlClient;
#endregion
namespace DataAccess
{
    public class VoucherDB
    {
        /// <summary>
        /// Login context handed to every DataBase and NomastDB instance this class creates, so all
        /// queries and updates run under the same login.
        /// </summary>
        Common.Model.LoginModel _loginModel { get; set; }
        public VoucherDB(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;
        }
        /// <summary>
        /// Saves a voucher inside the caller's transaction and never commits, so the caller must
        /// commit or roll back tran. The order matters: the new number is assigned before
        /// replaceRefNo copies BillNo into the reference rows, and TNO is copied to the child rows
        /// before the duplicate check and the save. Any failure is rethrown as DALException with "
        /// [Updatefailure]" appended and the DataSet attached.
        /// </summary>
        public bool post(VoucherDS ds, EntryEnum entry, IDbTransaction tran, DataBase dataBase)
        {

            NomastDB nomastDB = new NomastDB(_loginModel);
            try
            {
                dataBase.TrackUpdate(ds, entry, tran, "Billmast", "BillmastId");
                if (entry == EntryEnum.Add)
                {
                    // Only a new voucher gets a fresh BillNo; on edit the existing number is kept
                    // but is still checked for duplicates below.
                    nomastDB.createNewTransactionNumber(ds.Tables["Billmast"].Rows[0], "BillNo", "Dt", tran, dataBase);
                    // Must come after numbering, because it copies the just-assigned BillNo into
                    // the reference master rows.
                    replaceRefNo(ds, tran, dataBase);
                }
                // Runs for both add and edit, so the item-reference and log rows always carry the
                // header's current TNO.
                replanceTranNoToOthers(ds);
                // A false result aborts the save before anything is written; the exception is then
                // wrapped by the catch below.
                if (!nomastDB.validateDuplicateTransactionManualNumber(ds.Tables["Billmast"].Rows[0], ds.Tables["Billmast"], "BillNo", "Dt", tran, dataBase))
                {
                    throw new Exception("Duplicate Number");
                }
                // The first log row describes the action by the voucher's BillNo, so it is set
                // only after the number is final.
                ds.Tables["LogMast"].Rows[0]["LogDesc"] = ds.Tables["Billmast"].Rows[0]["BillNo"];
                dataBase.UpdateDataset(ds, entry, tran, "Billmast", "BillmastId");
                dataBase.UpdateDataForHO(ds, entry, tran, "Billmast", "BillmastId");
                return true;
            }
            catch (Exception ex)
            {
                throw new DALException(ex.Message + " [Updatefailure]", ex, ds);
            }
        }

        /// <summary>
        /// Saves a voucher in one self-contained ReadCommitted transaction. Unlike post, it always
        /// requests a new transaction number, whatever the entry mode, and calls UpdateDataset
        /// without a table name or key. The entry-mode flag and update preparation run before the
        /// connection opens.
        /// </summary>
        public bool postEntryMode(VoucherDS voucherDS, EntryEnum entry, int entrySecurity)
        {
            IDbTransaction tran = null;
            DataBase dataBase = new DataBase(_loginModel);
            try
            {

                Utility.fillEntryModeFlag(voucherDS, entrySecurity, _loginModel);
                dataBase.prepareDsForUpdation(voucherDS, "BillMast", entry);
                using (IDbConnection myconnection = dataBase.GetConnection())
                {
                    // If any step below throws, Commit is never reached. The finally block
                    // disposes the uncommitted transaction and the using block closes the
                    // connection.
                    tran = myconnection.BeginTransaction(IsolationLevel.ReadCommitted);
                    NomastDB nomastDB = new NomastDB(_loginModel);
                    nomastDB.createNewTransactionNumber(voucherDS.Tables["Billmast"].Rows[0], "BillNo", "Dt", tran, dataBase);
                    dataBase.UpdateDataset(voucherDS, entry, tran);
                    dataBase.UpdateDataForHO(voucherDS, entry, tran, "BillMast", "BillMastId");
                    tran.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new DALException(ex.Message + " [Updatefailure]", ex, voucherDS);
            }
            finally
            {
                // tran stays null when the connection or BeginTransaction fails, so this guard
                // avoids disposing nothing.
                if (tran != null)
                {
                    tran.Dispose();
                }
            }
        }



        /// <summary>
        /// Copies the header's TNO into every live ItRefMast and LogMast row. Deleted rows are
        /// skipped because reading or writing fields of a deleted DataRow throws.
        /// </summary>
        private void replanceTranNoToOthers(VoucherDS ds)
        {
            foreach (DataRow dr in ds.Tables["ItRefMast"].Rows)
            {
                if (dr.RowState == DataRowState.Deleted)
                { continue; }
                dr["TNO"] = ds.Tables["Billmast"].Rows[0]["TNO"];
            }
            foreach (DataRow dr in ds.Tables["LogMast"].Rows)
            {
                if (dr.RowState == DataRowState.Deleted)
                { continue; }
                dr["TNO"] = ds.Tables["Billmast"].Rows[0]["TNO"];
            }
        }


        /// <summary>
        /// Loads the voucher whose BillmastId matches into the given DataSet on its own short-lived
        /// connection.
        /// </summary>
        public void fillByID(VoucherDS ds, string billmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                dataBase.FillDatasetByID(ds, myconnection, "BillmastId", billmastID);
            }
        }

        /// <summary>
        /// For every live reference-detail row whose RefType is "4", sets RefNo on the linked
        /// AcRefMast row to the voucher's BillNo. Rows.Find needs a primary key on AcRefMast and
        /// returns null when the id is absent, and such rows are left alone.
        /// </summary>
        private void replaceRefNo(VoucherDS ds, IDbTransaction tran, DataBase dataBase)
        {
            if (ds.Tables["AcRefdet"].Rows.Count != 0)
            {
                for (int i = 0; i < ds.Tables["AcRefDet"].Rows.Count; i++)
                {
                    DataRow dr = ds.Tables["AcRefDet"].Rows[i];
                    if (dr.RowState == DataRowState.Deleted)
                    {
                        continue;
                    }
                    if (dr["RefType"].ToString() == "4")
                    {
                        DataRow drAcRefMast = ds.Tables["AcRefMast"].Rows.Find(dr["AcRefMastId"]);
                        if (drAcRefMast != null) drAcRefMast["RefNo"] = ds.Tables["Billmast"].Rows[0]["BillNo"];
                    }
                }
            }
        }

        /// <summary>
        /// Lists live vouchers (Billmast.R and BillExtra.R both 0) matching dCondi, newest date
        /// first and then highest TNO. The joins to AcSub and narration are outer joins, so
        /// vouchers without them still appear with nulls.
        /// </summary>
        public DataSet getByCondi(string dCondi)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = "SELECT Billmast.BillmastId, Billmast.BillNo,Billmast.VcNo, Billmast.Dt, Billmast.TotDr, Billmast.TotCr,Billmast.RefNo,BillMast.T, " +
            " BillExtra.DayBeginDt,AcSub.AcPfix, AcSub.Account, AcSub.Name ,AcSub.ContactPerson as MemName,  narration.narration,narration.narrationk,AcSub.BrPfix,AcSub.ShortAc ,Billmast.LocID " +
            " FROM Billmast  " + Settings.dbNoLockString + " INNER JOIN " +
            " BillExtra " + Settings.dbNoLockString + " ON Billmast.BillmastId = BillExtra.BillmastId " +
            " LEFT OUTER JOIN AcSub  ON Billmast.AcSubId = AcSub.Acmastid " +
            " LEFT OUTER JOIN narration  ON Billmast.BillmastId = Narration.BillmastId " +
            " WHERE Billmast.R = 0 AND BillExtra.R = 0 AND " + dCondi + " ORDER BY " +
            " billmast.Dt Desc , billmast.TNO DESC ";
            DataSet ds;
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Same shape as getByCondi without the narration columns, limited to the 10 rows with the
        /// highest TNO.
        /// </summary>
        public DataSet getLast10VoucherList(string dCondi)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = "SELECT TOP 10 Billmast.BillmastId, Billmast.BillNo,Billmast.VcNo, Billmast.Dt, Billmast.TotDr, Billmast.TotCr,Billmast.RefNo,BillMast.T, " +
            " BillExtra.DayBeginDt,AcSub.AcPfix, AcSub.Account, AcSub.Name,AcSub.ContactPerson as MemName,AcSub.BrPfix,AcSub.ShortAc  " +
            " FROM Billmast  " + Settings.dbNoLockString + " INNER JOIN " +
            " BillExtra " + Settings.dbNoLockString + " ON Billmast.BillmastId = BillExtra.BillmastId " +
            " LEFT OUTER JOIN AcSub  ON Billmast.AcSubId = AcSub.Acmastid " +
            " WHERE Billmast.R = 0 AND BillExtra.R = 0 AND " + dCondi + " ORDER BY " +
            " billmast.TNO DESC ";
            DataSet ds;
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns every Billmast column for one id, with no filter on R, so removed headers are
        /// returned too.
        /// </summary>
        public DataSet getentityproperty(string billmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = "SELECT Billmast.* FROM Billmast  " + Settings.dbNoLockString + " WHERE Billmast.BillmastId ='" + escapeSql(billmastID) + "'";
            DataSet ds;
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns the NoticeActId of one live notice row linked to the voucher, or an empty string
        /// when there is none or it is NULL.
        /// </summary>
        public string getNoticeActIdByBillMastId(string billmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = " SELECT top 1 NoticeTrMast.NoticeActId from NoticeTrMast  " + Settings.dbNoLockString + " WHERE NoticeTrMast.R = 0 and NoticeTrMast.BillmastId ='" + escapeSql(billmastID) + "'";
            object returnValue;
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                returnValue = dataBase.ExecuteScalar(myconnection, CommandType.Text, strSql);
            }
            return returnValue == null || returnValue == DBNull.Value ? string.Empty : returnValue.ToString();
        }

        /// <summary>
        /// Returns the fact-table id and form type for a header only if it is live with T = 0;
        /// otherwise the table is empty.
        /// </summary>
        public DataSet getFactTableID(string billmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = " SELECT BillmastId,FactTableId,Voformtype  FROM Billmast " + Settings.dbNoLockString + " WHERE (R = 0) AND (T = 0) AND " +
            " BillmastId = '" + escapeSql(billmastID) + "'";
            DataSet ds;
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Lists the voucher lines' sub-account details, joining AcMast on voucher.AcSubId and
        /// keeping only live AcMast rows.
        /// </summary>
        public DataSet getSubNoValuelistByBillmastId(string billmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = " SELECT  AcMast.Account,AcMast.Name,voucher.AcmastId,voucher.acheadid, voucher.AcSubId FROM AcMast " + Settings.dbNoLockString +
                            " INNER JOIN voucher " + Settings.dbNoLockString + " ON AcMast.AcMastId = voucher.AcSubId " +
            " WHERE Acmast.R = 0 AND voucher.BillMastId = '" + escapeSql(billmastID) + "'";
            DataSet ds;
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Finds a live, T = 0 header by bill number. A null scalar casts to a null string, so no
        /// match returns null.
        /// </summary>
        public string getByBillNo(string billNo)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string returnValue;
            string strSql = " SELECT Billmast.BillmastId FROM Billmast  " + Settings.dbNoLockString + " WHERE " +
            " Billmast.R = 0 AND Billmast.T = 0 AND Billmast.BillNo = '" + escapeSql(billNo) + "'";
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                returnValue = (string)dataBase.ExecuteScalar(myconnection, CommandType.Text, strSql);
            }
            return returnValue;
        }

        /// <summary>
        /// Convenience overload that lets the other overload open its own connection.
        /// </summary>
        public DateTime getVchDt(string billMastID)
        {
            return getVchDt(billMastID, null);
        }

        /// <summary>
        /// Reads the header date, reusing myconnection when one is given so the call can join the
        /// caller's open connection. The scalar is turned back into a DateTime by parsing its
        /// string form.
        /// </summary>
        public DateTime getVchDt(string billMastID, System.Data.IDbConnection myconnection)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string commanText = "SELECT Dt FROM  Billmast  " + Settings.dbNoLockString + "  WHERE R = 0 AND  Billmastid ='" + escapeSql(billMastID) + "'";
            object returnValue;
            if (myconnection == null)
            {
                using (IDbConnection myconnectionLocal = dataBase.GetConnection())
                {
                    returnValue = dataBase.ExecuteScalar(myconnectionLocal, CommandType.Text, commanText);
                }
            }
            else
            {
                returnValue = dataBase.ExecuteScalar(myconnection, CommandType.Text, commanText);
            }
            return DateTime.Parse(returnValue.ToString());
        }

        /// <summary>
        /// Returns the live reference-master rows tied to one header, account and voucher line; all
        /// three ids must match.
        /// </summary>
        public DataSet getRefNo(string acMastId, string billMastId, string voucherId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = " SELECT  AcRefMast.AcRefMastId,AcRefMast.RefNo " +
            " FROM AcRefMast  " + Settings.dbNoLockString + " WHERE AcRefMast.R=0 AND AcRefMast.t = 0 AND " +
            " AcRefMast.BillMastId = '" + escapeSql(billMastId) + "' AND AcRefMast.AcMastId = '" + escapeSql(acMastId) + "' AND AcRefMast.voucherid = '" + escapeSql(voucherId) + "'";

            DataSet ds;
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns the reference-type code list: PLCodeMast rows of type 2 under '#REFTYPE',
        /// ordered by IntCode.
        /// </summary>
        public DataSet getRefType()
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = " SELECT IntCode, PLCodeName FROM PLCodeMast  " + Settings.dbNoLockString + " WHERE (type = 2) AND (PLEntityId = '#REFTYPE') ORDER BY IntCode";

            DataSet ds;
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns the BillToBill value of a live type-2 account, or 0 when the account is not
        /// found or the value is NULL.
        /// </summary>
        public int getOutStandBySubAcId(string acMastId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = " SELECT BillToBill FROM AcMast  " + Settings.dbNoLockString + "  WHERE (Type = 2) AND AcMastId = '" + escapeSql(acMastId) + "'" +
            " AND R=0 AND T=0";
            int positionUsed = 0;

            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                object scalarValue = dataBase.ExecuteScalar(myconnection, CommandType.Text, strSql);
                positionUsed = scalarValue == null || scalarValue == DBNull.Value ? 0 : (int)scalarValue;
            }
            return positionUsed;
        }

        /// <summary>
        /// Sums Dr and Cr of the live voucher lines for one header and account, narrowed by head
        /// and sub-account only when those are non-empty. BALANCE is CR minus DR, for example Dr
        /// 500 and Cr 800 give 300. A transaction takes precedence over a connection, and only when
        /// both are null is a local connection opened.
        /// </summary>
        public DataSet getSummerisedCurVoucher(string billmastId, string acmastId, string acHeadId, string acSubId, System.Data.IDbConnection myconnection, System.Data.IDbTransaction mytran)
        {
            string filter = "BillmastId = '" + escapeSql(billmastId) + "' AND AcmastId ='" + escapeSql(acmastId) + "'";
            if (acHeadId != null && acHeadId != string.Empty)
            {
                filter += (" AND AcheadId ='" + escapeSql(acHeadId) + "'");
            }
            if (acSubId != null && acSubId != string.Empty)
            {
                filter += (" AND AcSubId ='" + escapeSql(acSubId) + "'");
            }
            string strSqlCur = "SELECT SUM(Dr) AS DR,SUM(Cr) AS CR,SUM(CR)-SUM(DR) AS BALANCE " +
                              " FROM voucher  " + Settings.dbNoLockString + " WHERE R = 0 AND t = 0 AND " + filter;
            DataBase dataBase = new DataBase(_loginModel);
            DataSet dsCur;
            if (myconnection == null && mytran == null)
            {
                using (IDbConnection myconnectionLocal = dataBase.GetConnection())
                {
                    dsCur = dataBase.ExecuteDataset(myconnectionLocal, CommandType.Text, strSqlCur);
                }
            }
            else
            {
                if (mytran != null)
                {
                    dsCur = dataBase.ExecuteDataset(mytran, CommandType.Text, strSqlCur);
                }
                else
                {
                    dsCur = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSqlCur);
                }
            }
            return dsCur;
        }



        /// <summary>
        /// Returns one voucher's lines for display, ordered by slno, with '#IS' lines left out.
        /// </summary>
        public DataSet getByBillID(string strBillMastID)
        {
            string nolockstring = Settings.dbNoLockString;
            DataBase dataBase = new DataBase(_loginModel);
            // acno joins the head's pfix, a space, then the party's pfix, pzero, vcno and sfix,
            // each trimmed. For example "SB", "A", "00", 12 and "" give "SB A0012".
            string strSql = "SELECT billmast.billno,billmast.dt, voucher.acmastid, voucher.dr, voucher.cr,voucher.remark,billmast.totcr, billmast.totdr," +
                            "billmast.locid,billmast.secid,billmast.VcTypeSubId,billmast.vctypeid, AcMast1.account as achead, rtrim(acHead.pfix)+ ' ' +ltrim(rtrim(party.pfix))+ltrim(rtrim(paRTY.pzero))+ltrim(rtrim(str(Party.vcno)))+ltrim(rtrim(party.sfix)) as acno," +
                            "Party.Account as AccNo, party.name as PartyName, narration.narration ,isnull(PartyMast.MemberNo,'') as Pmno,Billmast.RefNo  from billmast  " + nolockstring + " inner join voucher  " + nolockstring + "  on " +
                            "billmast.billmastid = voucher.billmastid  and voucher.r=0 and voucher.t = 0 left join acmast AcMast1  " + nolockstring + "  on voucher.acmastid = AcMast1.acmastid left join acmast achead  " + nolockstring + "  on voucher.acheadid = " +
                            "achead.acmastid left join acmast party  " + nolockstring + "  on voucher.acsubid = party.acmastid left join narration  " + nolockstring + "  on Billmast.billmastId = narration.BillmastId " +
                            " left join PartyMast " + nolockstring + "   on Party.Partymastid =PartyMast.PartyMastId  where billmast.billmastid = '" + escapeSql(strBillMastID) + "' AND Voucher.AcmastId NOT IN('#IS') order by voucher.slno";
            DataSet ds;
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns bill numbers matching the condition, ordered by date, prefix, number and suffix.
        /// Any paraOrderString adds further sort keys after those and does not replace them.
        /// </summary>
        public DataSet getBillNoListByCondi(string paraCondiString, string paraOrderString)
        {
            string strSql = "SELECT BillmastId, BillNo FROM Billmast  " + Settings.dbNoLockString + " WHERE R = 0 AND T = 0 " +
            " AND " + paraCondiString + " ORDER BY Dt,Pfix,Vcno,Sfix";
            if (paraOrderString != null)
            {
                strSql += ("," + paraOrderString);
            }
            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Counts live T = 0 headers with live BillExtra rows matching both condition fragments.
        /// The scalar is unboxed straight to int.
        /// </summary>
        public int getTotExceptionalTrans(string filterCondiString, string dtCondiString)
        {
            string strSql = "SELECT count(*) FROM BILLMAST " + Settings.dbNoLockString + " INNER JOIN BILLEXTRA " + Settings.dbNoLockString + " ON BILLMAST.BILLMASTID = BILLEXTRA.BILLMASTID AND BillExtra.R = 0 " +
            " WHERE Billmast.R = 0 AND Billmast.T = 0 AND Billmast.VoFormType = 5 " + // Exceptional Transation => VoFormType = 5
             " AND " + filterCondiString + " AND " + dtCondiString;
            int totTrans;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                totTrans = (int)dataBase.ExecuteScalar(myconnection, CommandType.Text, strSql);
            }
            return totTrans;
        }

        /// <summary>
        /// Returns print rows for the filtered vouchers, covering lines with T of 0, -1 or -2 and
        /// excluding '#IS' lines. Inner joins to Account and Narration drop lines lacking either.
        /// AcSubK names are matched to the configured language.
        /// </summary>
        public DataSet getVoucherTranPrintData(string filterCondiString, string orderString, bool showsubacbal, string strYrstartDt)
        {
            string strSql = "SELECT Billmast.BillmastId, Billmast.Dt, Billmast.Tm, Billmast.BillNo,Billmast.RefNo, Billmast.AID, Billmast.UID, Billmast.AP, Billmast.UN,  Voucher.AcmastId,Voucher.AcHeadId,Voucher.AcSubId, voucher.Dr, voucher.Cr, " +
            " (voucher.Dr-voucher.Cr) as VDRCR ,voucher.remark, voucher.CqLeafNo,Voucher.VoTrTypeID, Account.Account,Account.Accountk,Account.Pfix, AcSub.Account AS CtrlAccount , AcSub.Name, AcSub.AcPfix AS CtrlAcPfix, AcSub.AcParentName AS CtrlAcParentName, " +
            " AcSub.Prelation,AcSub.Pname,AcSub.DoorNo,AcSub.Add1,AcSub.Add2,AcSub.Add3, AcSub.PinCode, AcSub.post ,AcSub.EccNo,AcSub.ShortAc, AcSub.MemberNo, AcSub.MemHdPfix,AcSub.MemShortAc, AcSub.Partymastid,AcSub.PartyNo,AcSub.AcSuperId,AcSub.gstno, " +
            " Narration.Narration,AcSubK.NameK,BillExtra.TotInt,0 AS RebateInt ";

            // The balance is computed only for lines whose sub-account is set and whose account
            // equals its head. It is evaluated per row with the voucher date and the year-start
            // date, and NULL becomes 0; all other rows get 0.
            if (showsubacbal)
            {
                strSql += ",CASE WHEN Voucher.AcSubId IS NOT NULL AND VOUCHER.ACMASTID = VOUCHER.ACHEADID THEN ISNULL(" + Settings.dbFuncPfix + "SubAcClBal(VOUCHER.ACSUBID,VOUCHER.ACMASTID,BILLMAST.DT,'" + escapeSql(strYrstartDt) + "','#ALL','#ALL'),0) ELSE 0 END AS SUBACBAL";
            }
            else
            {
                strSql += ",0 AS SUBACBAL";
            }

            strSql += " FROM Billmast " + Settings.dbNoLockString + " INNER JOIN " +
            " voucher " + Settings.dbNoLockString + "  ON Billmast.BillmastId = voucher.BillMastId INNER JOIN " +
            " Account " + Settings.dbNoLockString + "  ON voucher.AcMastId = Account.AcMastId INNER JOIN " +
            " BillExtra " + Settings.dbNoLockString + "ON Billmast.BillmastId = BillExtra.BillmastId " +
            " LEFT OUTER JOIN " +
            " AcSub " + Settings.dbNoLockString + " ON voucher.AcSubId = AcSub.AcMastId INNER JOIN " +
            " Narration " + Settings.dbNoLockString + " ON Billmast.billmastid = Narration.Billmastid " +
            " LEFT OUTER JOIN " +
            " AcSubK " + Settings.dbNoLockString + " ON AcSub.AcmastId = AcSubK.AcmastId " +
            " AND AcSubK.Lang ='" + Settings.generalSetting.lang.Trim() + "' AND " +
            " (AcSubK.PartyLang IS NULL OR AcSubK.PartyLang ='" + Settings.generalSetting.lang.Trim() + "')" +
            " WHERE BillExtra.R = 0 AND Voucher.R = 0 AND " +
            " (VOUCHER.T = 0 OR VOUCHER.T = -1 OR VOUCHER.T = -2) AND Voucher.AcmastID NOT IN('#IS') AND " +
            filterCondiString;
            // Without orderString the lines come out in slno order; a given orderString replaces
            // that default entirely.
            if (orderString == null)
            {
                strSql += " ORDER BY Voucher.slno";
            }
            else
            {
                strSql += (" ORDER BY " + orderString);
            }
            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Counts live T = 0 voucher lines matching the filter, reusing the caller's connection
        /// when given, and returns 0 for a NULL result.
        /// </summary>
        public int getNumberOfAcTransactions(string filterString, System.Data.IDbConnection myconnection)
        {
            string strSql = "SELECT COUNT(VoucherId) AS TotTran " +
                        " FROM Voucher " + Settings.dbNoLockString + " WHERE R = 0 AND T= 0 AND " + filterString;
            object returnValue;
            DataBase dataBase = new DataBase(_loginModel);
            if (myconnection == null)
            {
                using (IDbConnection myconnectionLocal = dataBase.GetConnection())
                {
                    returnValue = dataBase.ExecuteScalar(myconnectionLocal, CommandType.Text, strSql);
                }
            }
            else
            {
                returnValue = dataBase.ExecuteScalar(myconnection, CommandType.Text, strSql);
            }
            return returnValue == null || returnValue == DBNull.Value ? 0 : int.Parse(returnValue.ToString());
        }

        /// <summary>
        /// Uses the company's active location as the LocId.
        /// </summary>
        public string getLastVoucherTranDt()
        {
            return getLastVoucherTranDt(Common.Settings.companyInfo.ActivePHID);
        }

        /// <summary>
        /// Returns the latest live T = 0 voucher date for the location as text, or an empty string
        /// when that location has no lines.
        /// </summary>
        public string getLastVoucherTranDt(string strActivePHID)
        {
            string strSql = "SELECT max(dt) as dt from voucher where r = 0 and t = 0 AND LocId ='" + escapeSql(strActivePHID) + "'";
            object returnValue;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                returnValue = dataBase.ExecuteScalar(myconnection, CommandType.Text, strSql);
            }
            return returnValue == null || returnValue == DBNull.Value ? string.Empty : returnValue.ToString();
        }

        /// <summary>
        /// Totals DR+CR of live lines whose acmastid is '#C' and that match the filter. ISNULL
        /// makes an empty match 0, and the sum is parsed from its string form.
        /// </summary>
        public decimal getVoucherTotCashAmount(string filterString, System.Data.IDbConnection myconnection)
        {
            string strSql = "SELECT ISNULL(sum(DR+CR),0) as TOTCASH " +
                              " FROM voucher " + Settings.dbNoLockString + " where r = 0 and acmastid ='#C' AND " + filterString;
            object returnValue;
            DataBase dataBase = new DataBase(_loginModel);
            if (myconnection == null)
            {
                using (IDbConnection myconnectionLocal = dataBase.GetConnection())
                {
                    returnValue = dataBase.ExecuteScalar(myconnectionLocal, CommandType.Text, strSql);
                }
            }
            else
            {
                returnValue = dataBase.ExecuteScalar(myconnection, CommandType.Text, strSql);
            }
            return returnValue == null ? 0 : decimal.Parse(returnValue.ToString());
        }
        /// <summary>
        /// Like getVoucherTranPrintData but keeps '#IS' lines, flags them in ISFLAG, and adds
        /// location and voucher-type prefix columns.
        /// </summary>
        public DataSet getVoucherTranPrintDataWithISO(string voucherfilterstring, string filterCondiString, string orderString)
        {
            string strSql = "SELECT Billmast.BillmastId, Billmast.Dt, Billmast.Tm, Billmast.BillNo, Voucher.AcmastId,Voucher.AcHeadId,Voucher.AcSubId, voucher.Dr, voucher.Cr, " +
            " voucher.remark, voucher.CqLeafNo,Voucher.SecId, Account.Account,Account.Accountk,Account.Pfix, AcSub.Account AS CtrlAccount , AcSub.Name, AcSub.AcPfix AS CtrlAcPfix, AcSub.AcParentName AS CtrlAcParentName, " +
            " AcSub.Prelation,AcSub.Pname,AcSub.DoorNo,AcSub.Add1,AcSub.Add2,AcSub.Add3, AcSub.PinCode, AcSub.post ,AcSub.EccNo,AcSub.ShortAc, AcSub.MemberNo, AcSub.MemHdPfix,AcSub.MemShortAc,AcSub.GSTNo, " +
            " Narration.Narration,AcSubK.NameK,BillExtra.TotInt, " +
            " LocSec.BrPfix,LocSec.Name AS LocSecName, CASE WHEN Voucher.AcmastId = '#IS' THEN 1 ELSE 0 END AS ISFLAG, " +
            " Allmast.Pfix As VcPfix " +
            "FROM Billmast " + Settings.dbNoLockString + " INNER JOIN " +
            " voucher " + Settings.dbNoLockString + " ON Billmast.BillmastId = voucher.BillMastId INNER JOIN " +
            " Account " + Settings.dbNoLockString + " ON voucher.AcMastId = Account.AcMastId INNER JOIN " +
            " BillExtra " + Settings.dbNoLockString + "ON Billmast.BillmastId = BillExtra.BillmastId " +
            " LEFT OUTER JOIN " +
            " AcSub " + Settings.dbNoLockString + " ON voucher.AcSubId = AcSub.AcMastId INNER JOIN " +
            " Narration " + Settings.dbNoLockString + " ON Billmast.billmastid = Narration.Billmastid INNER JOIN " +
            " Allmast ON Billmast.vctypesubid = Allmast.allmastid " +
            " LEFT OUTER JOIN " +
            " AcSubK " + Settings.dbNoLockString + " ON AcSub.AcmastId = AcSubK.AcmastId " +
            " AND AcSubK.Lang ='" + Settings.generalSetting.lang.Trim() + "' AND " +
            " (AcSubK.PartyLang IS NULL OR AcSubK.PartyLang ='" + Settings.generalSetting.lang.Trim() + "') " +
            " INNER JOIN LocSec ON Voucher.LocId = LocSec.LocSecID " +
            " WHERE BillExtra.R = 0 AND Voucher.R = 0 AND " +
            " (VOUCHER.T = 0 OR VOUCHER.T = -1 OR VOUCHER.T = -2) ";
            if (!string.IsNullOrEmpty(filterCondiString))
            {
                strSql += " AND " + filterCondiString;
            }
            if (!string.IsNullOrEmpty(voucherfilterstring))
            {
                // voucherfilterstring is applied twice: to the selected lines, and to require that
                // the bill has at least one '#IS' line matching the same filter.
                strSql += " AND " + voucherfilterstring + " AND BILLMAST.BillmastId IN " +
                " (SELECT BILLMASTID FROM VOUCHER WHERE ACMASTID ='#IS' AND (T = 0 OR T = -1 OR T = -2) AND " + voucherfilterstring + ")";
            }
            if (orderString == null)
            {
                // The ISFLAG expression is a sort key, so '#IS' lines sort after the other lines
                // that share the same slno or caller order.
                strSql += " ORDER BY CASE WHEN Voucher.AcmastId = '#IS' THEN 1 ELSE 0 END,Voucher.slno";
            }
            else
            {
                strSql += (" ORDER BY " + orderString + ",CASE WHEN Voucher.AcmastId = '#IS' THEN 1 ELSE 0 END");
            }
            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSql);
            }
            return ds;
        }


        /// <summary>
        /// Like getentityproperty, but without the no-lock hint.
        /// </summary>
        public DataSet getBillMastByBillMastID(string strBillmastID)
        {
            string strSql = " SELECT * from Billmast where BillMastId = '" + escapeSql(strBillmastID) + "'";
            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns all live T = 0 voucher lines of one header, in no stated order.
        /// </summary>
        public DataSet getVoucherByBillMastID(string strBillmastID)
        {
            string strSql = " SELECT * from Voucher  where r = 0 and t = 0 and  BillMastId = '" + escapeSql(strBillmastID) + "'";
            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns one row with the header count and debit and credit totals, where ISNULL turns
        /// empty sums into 0.
        /// </summary>
        public DataSet getTotVouchers(string filterString)
        {
            string strSql = "select count(billmastid) as totno, ISNULL(sum(totdr),0) as totdr,ISNULL(sum(totcr),0) as totcr " +
                            "FROM Billmast " + Settings.dbNoLockString + " WHERE R = 0 AND T= 0 AND " + filterString;
            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Stamps the user id and name on live T = 0 headers not yet stamped, so already-stamped
        /// headers keep their first stamp. Each date bound is inclusive and applies only when
        /// given. An empty locID or "#ALL" means every location.
        /// </summary>
        public void lockAllTransactions(string fromdate, string asondate, string locID, string strUserID, string strUserName)
        {
            string strSql = "Update Billmast SET UCID ='" + escapeSql(strUserID) + "',UC = '" + escapeSql(strUserName) + "' WHERE BILLMAST.UCID IS NULL AND BILLMAST.R = 0 AND BILLMAST.T=0 ";
            if (!string.IsNullOrEmpty(fromdate))
            {
                strSql += " AND BILLMAST.DT >='" + escapeSql(fromdate) + "'";
            }
            if (!string.IsNullOrEmpty(asondate))
            {
                strSql += " AND BILLMAST.DT <='" + escapeSql(asondate) + "'";
            }
            if (!string.IsNullOrEmpty(locID) && locID != "#ALL")
            {
                strSql += " AND Billmast.locid ='" + escapeSql(locID) + "'";
            }
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                dataBase.ExecuteNonQuery(myconnection, CommandType.Text, strSql);
            }
        }

        /// <summary>
        /// Counts headers per VcTypeId. COUNT(vcno) skips rows whose vcno is NULL.
        /// </summary>
        public DataSet getVoucherCounts(string filtersting)
        {
            string strSql = "select vctypeid, count(vcno) as tottrans from Billmast " + Settings.dbNoLockString + " WHERE R = 0  AND T = 0 AND " + filtersting + " group by VcTypeId";
            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myconnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Doubles each single quote so a value stays inside its quoted literal, for example it's
        /// becomes it''s. Null stays null, and C# concatenation then adds nothing, which turns the
        /// literal into ''.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

    }
}
