/*
 * Stores NoMast setup rows and turns numbering rules into concrete numbers for transactions,
 * accounts, parties and other masters. A new number is reserved by the stored procedure
 * GetNewNoAddSequence inside the caller's transaction, which hands back prefix, sequence number
 * and suffix. The NoMaskDet rows of the chosen mask, walked in NoElementOrd order by
 * setNoAsPerNoMask, then lay those parts out into the final text. The createNew... methods choose
 * automatic or manual numbering from a row's NoEntryType and write the results back into that
 * DataRow. The validate... methods look for another row already carrying the same number.
 */
using System;
using System.Data.Common;
using System.Data;
using Common;
using Common.Model;
using System.Security.Cryptography;

namespace DataAccess
{
    public class NomastDB
    {
        /// <summary>
        /// Login context passed to the DataBase and the other data classes this class creates, so
        /// every helper built here works under the same login.
        /// </summary>
        private Common.Model.LoginModel _loginModel { get; set; }

        public NomastDB(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit between quotes in the SQL text built below,
        /// e.g. a'b becomes a''b; null stays null, which string concatenation then renders as
        /// nothing between the quotes.
        /// </summary>
        private static string sqlValue(string value)
        {
            return (value == null) ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Saves a NomastDS in one ReadCommitted transaction. The order matters: the TNO is
        /// replaced before prepareDsForUpdation marks the rows, TrackUpdate gets the transaction
        /// before UpdateDataset, and the LogMast description is set before the dataset is written.
        /// Commit is the last step, so an exception anywhere earlier never reaches it. Any failure
        /// is rethrown as DALException with " [Updatefailure]" appended and the dataset attached.
        /// </summary>
        public bool post(Common.NomastDS ds, EntryEnum entry)
        {
            DataBase dataBase = new DataBase(_loginModel);
            IDbTransaction myTrans = null;
            try
            {
                // Only new entries get a fresh transaction number; edits keep the TNO they already
                // hold.
                if (entry == EntryEnum.New)
                {
                    replanceTranNo(ds);
                }
                //1)Prepare the DataSet with Set Add, Set Modify, Set Delete
                dataBase.prepareDsForUpdation(ds, "Nomast", entry);
                //2)Reset the Current Phid To Original State For All Modified row
                dataBase.ResetPhidtoOriginStateForModified(ds, "nomast", entry);
                using (IDbConnection conn = dataBase.GetConnection())
                {
                    // TrackUpdate, UpdateDataset and UpdateDataForHO all share this transaction,
                    // so their writes commit together or not at all.
                    myTrans = conn.BeginTransaction(IsolationLevel.ReadCommitted);

                    // Needs a LogMast table with at least one row and a first Nomast row: the log
                    // description is copied from that row's Name just before the dataset is
                    // written.
                    dataBase.TrackUpdate(ds, entry, myTrans, "Nomast", "NomastId");

                    // log the user information
                    ds.Tables["LogMast"].Rows[0]["LogDesc"] = ds.Tables["Nomast"].Rows[0]["Name"];
                    //3)Post the DataSet To Database
                    dataBase.UpdateDataset(ds, entry, myTrans, "NoMast", "NoMastId");
                    dataBase.UpdateDataForHO(ds, entry, myTrans, "NoMast", "NoMastId");
                    myTrans.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The original exception travels as the inner exception, and ds goes along so the
                // caller can inspect the rows that were being saved.
                throw new DALException(ex.Message + " [Updatefailure]",ex, ds);
            }
            finally
            {
                // Only the transaction is disposed here; the connection is disposed by its own
                // using block.
                if (myTrans != null) myTrans.Dispose();
            }
        }

        /// <summary>
        /// Variant of post that sets entry-mode flags from billTypeSecurity through
        /// Utility.fillEntryModeFlag and then writes. Unlike post it skips
        /// ResetPhidtoOriginStateForModified, TrackUpdate and the LogMast description, so this
        /// method itself reads no LogMast row.
        /// </summary>
        public bool postEntryMode(Common.NomastDS ds, EntryEnum entry, int billTypeSecurity)
        {
            DataBase dataBase = new DataBase(_loginModel);
            IDbTransaction myTrans = null;
            try
            {
                if (entry == EntryEnum.New)
                {
                    replanceTranNo(ds);
                }
                // Flags are filled after the TNO swap and before prepareDsForUpdation, so the rows
                // it marks already carry them.
                Utility.fillEntryModeFlag(ds, billTypeSecurity, _loginModel);
                dataBase.prepareDsForUpdation(ds, "Nomast", entry);
                using (IDbConnection conn = dataBase.GetConnection())
                {
                    myTrans = conn.BeginTransaction(IsolationLevel.ReadCommitted);

                    dataBase.UpdateDataset(ds, entry, myTrans, "NoMast", "NoMastId");
                    dataBase.UpdateDataForHO(ds, entry, myTrans, "NoMast", "NoMastId");
                    myTrans.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new DALException(ex.Message + " [Updatefailure]", ex, ds);
            }
        }

        /// <summary>
        /// Writes a number from TranDB.getTranNo into TNO of the first Nomast row only; any further
        /// rows keep their values. Indexing Rows[0] directly means an empty Nomast table throws.
        /// </summary>
        private void replanceTranNo(NomastDS ds)
        {
            string tranNo = TranDB.getTranNo(_loginModel);
            DataRow myRow = ds.Tables["Nomast"].Rows[0];
            myRow["TNO"] = tranNo;
        }

        /// <summary>
        /// Loads the rows keyed by NoMastId into the typed dataset through FillDatasetByID; the
        /// connection lives only for this call.
        /// </summary>
        public void fillByID(NomastDS ds, string nomastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                dataBase.FillDatasetByID(ds, conn, "NoMastId", nomastID);
            }
        }

        /// <summary>
        /// Lists id, name and LocId for NoMast rows with R=0 and the given T, ordered by name. T is
        /// an int, so it goes into the SQL text unquoted.
        /// </summary>
        public DataSet getNoMastList(int T)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds;
            string strSql =
                "SELECT NoMast.nomastid,NoMast.name," +
                "Nomast.LocId FROM NoMast  " + Settings.dbNoLockString + "  WHERE NoMast.R=0 AND " +
                "NoMast.T=" + T + " order by NoMast.name";
            // Disposed in finally instead of a using block; the connection still closes on both
            // return and throw.
            IDbConnection Conn = dataBase.GetConnection();
            try
            {
                ds = dataBase.ExecuteDataset(Conn, CommandType.Text, strSql);
                return ds;
            }
            finally { if (Conn != null) Conn.Dispose(); }
        }

        /// <summary>
        /// strCondi is spliced in as a raw SQL predicate after AND, so it must be a complete
        /// condition such as NoMast.T=0. Because the plcodeMast filters sit in WHERE, only NoMast
        /// rows whose NoMastType matches a plcodeMast row with plEntityId '#NOMASTTYPE' and type 2
        /// come back, with that row's PlCodeName returned as NoMastType.
        /// </summary>
        public DataSet getNoMastListByCondi(string strCondi)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds;
            string strSql =
             "SELECT NoMast.nomastid,NoMast.name,NOMAST.NoGenCode," +
             " plcodeMast.PlCodeName as NoMastType,Nomast.LocId,NoMast.T FROM NoMast  " + Settings.dbNoLockString +
             " left join plcodeMast " + Settings.dbNoLockString + " on NoMast.NoMastType = plcodeMAst.intcode " +
             "  WHERE  plcodeMast.plEntityId ='#NOMASTTYPE' and plcodemast.type = 2 and NoMast.R=0 AND " +
             "" + strCondi + " order by NoMast.name";

            IDbConnection Conn = dataBase.GetConnection();
            try
            {
                ds = dataBase.ExecuteDataset(Conn, CommandType.Text, strSql);
                return ds;
            }
            finally { if (Conn != null) Conn.Dispose(); }
        }

        /// <summary>
        /// Only T=0 rows belonging to the given section are listed.
        /// </summary>
        public DataSet getNoMastListBySecId(string secId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = "SELECT NoMast.nomastid,NoMast.name FROM NoMast  " + Settings.dbNoLockString + "  WHERE NoMast.R=0 AND " +
                           "NoMast.T = 0 AND Nomast.SecId ='" + sqlValue(secId) + "'";
            DataSet ds;
            using (IDbConnection Conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(Conn, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns the NoMastId of an R=0 row with exactly this name. Only the first column of the
        /// result is used, and if the DataBase call gives null the cast hands null back to the
        /// caller.
        /// </summary>
        public string getByName(string name)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = "SELECT NoMast.NoMastId,NoMast.Name FROM NoMast  " + Settings.dbNoLockString + "  where NoMast.R=0  and Name='" + sqlValue(name) + "'";
            string nomastid;
            using (IDbConnection Conn = dataBase.GetConnection())
            {
                nomastid = (string)dataBase.ExecuteScalar(Conn, CommandType.Text, strSql);
            }
            return nomastid;
        }

        public DataSet getentityproperty(string nomastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = "SELECT NoMast.Name, NoMast.NoMastId,Nomast.Abrv, Nomast.NoGenCode FROM NoMast  " + Settings.dbNoLockString + "  WHERE (NoMast.R = 0)  AND NoMast.NoMastId='" + sqlValue(nomastID) + "'";
            DataSet ds;
            using (IDbConnection Conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(Conn, CommandType.Text, strSql);
            }
            return ds;
        }

        public DataSet getByID(string nomastID)
        {
            return getByID(nomastID, null);
        }

        /// <summary>
        /// Returns every column of the NoMast row, with no R filter. With a transaction the read
        /// runs on it, so it sees changes made earlier in that same transaction; without one a
        /// private connection is opened and disposed.
        /// </summary>
        public DataSet getByID(string nomastID, IDbTransaction mytran)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = "SELECT * FROM NoMast  " + Settings.dbNoLockString + " WHERE  NoMast.NoMastId='" + sqlValue(nomastID) + "'";
            DataSet ds;
            if (mytran == null)
            {
                using (IDbConnection Conn = dataBase.GetConnection())
                {
                    ds = dataBase.ExecuteDataset(Conn, CommandType.Text, strSql);
                }
            }
            else
            {
                ds = dataBase.ExecuteDataset(mytran, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// isnull maps a NULL column to 0, and Convert.ToInt32 turns a null scalar into 0 as well,
        /// so a missing row, or one failing the R and T checks, also yields 0.
        /// </summary>
        public int getBrPrefixTypeByNoMastId(string noMastId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            int brPrefixType = 0;
            string strSql = "Select isnull(BrPrefixType,0) as BrPrefixType from NoMast  " + Settings.dbNoLockString + "  Where NoMastId='" + sqlValue(noMastId) + "' and R=0 and T=0";

            using (IDbConnection Conn = dataBase.GetConnection())
            {
                brPrefixType = Convert.ToInt32(dataBase.ExecuteScalar(Conn, CommandType.Text, strSql));
            }
            return brPrefixType;
        }

        /// <summary>
        /// TOP 1 with ORDER BY edt DESC returns only the newest row's pfix, vcno and sfix from the
        /// named table.
        /// </summary>
        public DataSet getLastNo(string noMastId, string table, string condi)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds;
            string strSql;
            strSql = "SELECT top 1 pfix,vcno,sfix  from " + table + "  " + Settings.dbNoLockString + "  where " + condi + "' order by edt desc";
            using (IDbConnection Conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(Conn, CommandType.Text, strSql);
            }
            return ds;
        }

        public DataSet getNoTranIdByNoConfigId(string strNoConfigId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds;
            string strSql = "SELECT NoTraNID FROM NOTRAN   " + Settings.dbNoLockString + "  where NOTRAN.R=0 and NOTRAN.T=0 AND NOTRAN.NOCONFIGID = '" + sqlValue(strNoConfigId) + "'";

            IDbConnection Conn = dataBase.GetConnection();
            try
            {
                ds = dataBase.ExecuteDataset(Conn, CommandType.Text, strSql);
                return ds;
            }
            finally { if(Conn != null) Conn.Dispose(); }
        }

        public DataSet getNomaskDetByNomaskID(string nomaskID)
        {
            return getNomaskDetByNomaskID(nomaskID, null);
        }

        /// <summary>
        /// Returns a mask's element rows in NoElementOrd order, the layout setNoAsPerNoMask walks.
        /// The transaction overload lets number generation read masks on the same transaction that
        /// reserved the number.
        /// </summary>
        public DataSet getNomaskDetByNomaskID(string nomaskID, IDbTransaction mytran)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = "SELECT NoElementType, NoElementOrd, ElementWidth, PrefixChar ,SqFillType,saparator,SaparatorPosition " +
                            " FROM NoMaskDet  " + Settings.dbNoLockString + "  WHERE R = 0 AND T = 0 AND " +
                            "NomaskID ='" + sqlValue(nomaskID) + "' ORDER BY NoElementOrd";
            DataSet ds;
            if (mytran == null)
            {
                using (IDbConnection Conn = dataBase.GetConnection())
                {
                    ds = dataBase.ExecuteDataset(Conn, CommandType.Text, strSql);
                }

            }
            else
            {
                ds = dataBase.ExecuteDataset(mytran, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Same columns as the mask query, but selected by a single NomaskDetID instead of a whole
        /// mask.
        /// </summary>
        public DataSet getNomaskDetByNoMaskDetID(string nomaskDetID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = "SELECT NoElementType, NoElementOrd, ElementWidth, PrefixChar ,SqFillType,  " +
                "Saparator,SaparatorPosition " +
                " FROM NoMaskDet  " + Settings.dbNoLockString + "  WHERE R = 0 AND T = 0 AND " +
                            "NomaskDetID ='" + sqlValue(nomaskDetID) + "' ORDER BY NoElementOrd";
            DataSet ds;
            using (IDbConnection Conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(Conn, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Sums ElementWidth over element types 4, 5 and 6, the elements setNoAsPerNoMask fills
        /// from pPfix, vcNo and sPfix; e.g. widths 2, 5 and 1 give 8. With no matching rows SUM is
        /// NULL, whose text is empty, and int.Parse of that throws.
        /// </summary>
        public int getNoWidthByNoMaskID(string paraNomaskID)
        {
            string strsql = "SELECT sum(ElementWidth) as NoWidth" +
                               " FROM NoMaskDet  " + Settings.dbNoLockString + "  WHERE NoMaskId = '" + sqlValue(paraNomaskID) + "' and " +
                               " noelementType in (4,5,6) and r = 0 and t = 0 ";
            object objWidth;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                objWidth = dataBase.ExecuteScalar(conn, CommandType.Text, strsql);
            }
            return int.Parse(objWidth.ToString());
        }

        /// <summary>
        /// filterString is appended raw after the fixed R and T checks, so callers pass a full
        /// predicate; all NoMaskDet columns come back, ordered like the other mask queries.
        /// </summary>
        public DataSet getNomaskDetRows(string filterString)
        {
            string strsql = "select nomaskdet.* " +
                "FROM nomaskdet " +
                "WHERE R =0 AND T = 0 AND " + filterString + " ORDER BY NOELEMENTORD";
            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, strsql);
            }
            return ds;
        }

        /// <summary>
        /// Gives an empty string when the row is missing or its NoGenCode is NULL, so callers can
        /// test for string.Empty alone.
        /// </summary>
        public string getNoGenCode(string paraNoMastID)
        {
            string strSql = "SELECT NoGenCode FROM NoMast  " + Settings.dbNoLockString + "  WHERE R = 0 AND T = 0 AND " +
                            "NomastId = '" + sqlValue(paraNoMastID) + "'";
            object noGenCode;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                noGenCode = dataBase.ExecuteScalar(conn, CommandType.Text, strSql);
            }
            if ((noGenCode != null) && (noGenCode != DBNull.Value))
            {
                return noGenCode.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Builds a fixed in-memory code list in table tblnoGenCode with Code and Name columns,
        /// without any database call. The two variants below start from this list and add rows to
        /// it.
        /// </summary>
        public DataSet GetNoGenCode()
        {
            DataSet ds = new DataSet();
            DataTable aTable = new DataTable("tblnoGenCode");
            aTable.Columns.Add("Code", typeof(string));
            aTable.Columns.Add("Name", typeof(string));
            aTable.Rows.Add("S", "sec Wise");
            aTable.Rows.Add("LS", "Loc Sec Wise");
            aTable.Rows.Add("L", "Loc Wise");
            aTable.Rows.Add("LA", "Loc AcHead Wise");
            ds.Tables.Add(aTable);
            return ds;
        }

        /// <summary>
        /// Adds DT and SF to the base four, the codes setPartyNoAsPerNoMask and getIdForParty
        /// branch on. The lower-case column names still resolve, because DataRow lookup by name
        /// falls back to a case-insensitive match.
        /// </summary>
        public DataSet GetNoGenCodeForParty()
        {
            DataSet ds = GetNoGenCode();
            DataTable aTable = ds.Tables["tblnoGenCode"];
            DataRow aRow;
            aRow = aTable.NewRow();
            aRow["code"] = "DT";
            aRow["name"] = "District Taluk Wise";
            aTable.Rows.Add(aRow);
            aRow = aTable.NewRow();
            aRow["code"] = "SF";
            aRow["name"] = "SHG / FedarationWise";
            aTable.Rows.Add(aRow);
            return ds;
        }

        /// <summary>
        /// Adds N to the base four codes.
        /// </summary>
        public DataSet GetNoGenCodeForShareAndTran()
        {
            DataSet ds = GetNoGenCode();
            DataTable aTable = ds.Tables["tblnoGenCode"];
            DataRow aRow;
            aRow = aTable.NewRow();
            aRow["code"] = "N";
            aRow["name"] = "NoMast Wise";
            aTable.Rows.Add(aRow);
            return ds;
        }

        /// <summary>
        /// Uses 1 January 1900 as the date and an empty AddSq. With day and month both 1, the parse
        /// gives the same date whether the culture reads day first or month first.
        /// </summary>
        private Number newNo(string nomastID, string locId, string secID, string districtId, string talukId, string districtCode, string talukCode, string locPfix, string secPfix, string parentIdPfix, IDbTransaction tran, DataBase dataBase)
        {
            DateTime dt;
            dt = DateTime.Parse("1/1/1900");
            return newNo(nomastID, locId, secID, dt, districtId, talukId, districtCode, talukCode, locPfix, secPfix, parentIdPfix, tran, dataBase, string.Empty);
        }

        /// <summary>
        /// Chooses where to run: a transaction wins when given, else the caller's connection. Only
        /// when both are null is a connection opened here, and it is disposed once the result
        /// returns.
        /// </summary>
        public Number getNoConfig(string nomastID, DateTime dt, string strLocID, string strSecID, IDbConnection myconnection, IDbTransaction mytran)
        {
            DataBase dataBase = new DataBase(_loginModel);
            if ((myconnection == null) && (mytran == null))
            {
                using (IDbConnection connection = dataBase.GetConnection())
                {
                    return getNoConfigByParam(nomastID, dt, strLocID, strSecID, connection, null);
                }
            }
            else
            {
                if (mytran != null)
                {
                    return getNoConfigByParam(nomastID, dt, strLocID, strSecID, null, mytran);
                }
                else
                {
                    return getNoConfigByParam(nomastID, dt, strLocID, strSecID, myconnection, null);
                }
            }
        }

        /// <summary>
        /// Reads the numbering configuration for a NoMast at a date, location and section from the
        /// stored procedure GetNoConfigDetailByNomastid, then scans that NoMast's mask elements to
        /// set enablePfix and enableSfix. tran is used when not null, otherwise connection must be
        /// open and usable.
        /// </summary>
        private Number getNoConfigByParam(string nomastID, DateTime dt, string strLocID, string strSecID, IDbConnection connection, IDbTransaction tran)
        {
            DataBase dataBase = new DataBase(_loginModel);
            Number number = new Number();
            DbCommand dbCommand = dataBase.getStoredProcCommand("GetNoConfigDetailByNomastid");
            dbCommand.CommandType = CommandType.StoredProcedure;
            dataBase.addInParameter(dbCommand, "@NoMastId", DbType.String, nomastID);
            dataBase.addInParameter(dbCommand, "@date", DbType.DateTime, dt);
            dataBase.addInParameter(dbCommand, "@LocID", DbType.String, strLocID);
            dataBase.addInParameter(dbCommand, "@SecID", DbType.String, strSecID);
            DataSet ds = null;
            if (tran != null)
            {
                ds = dataBase.ExecuteDataset(tran, dbCommand);
            }
            else
            {
                ds = dataBase.ExecuteDataset(connection, dbCommand);
            }
            DataRow aRow;
            try
            {
                // An empty result becomes a DALException listing every parameter, so a missing
                // configuration shows which NoMast, date, location and section were asked for.
                aRow = ds.Tables[0].Rows[0];
            }
            catch (Exception ex)
            {
                throw new DALException(" Invalid NoId  \n\rParams-NoMastId : " + nomastID + ", Dt : " + dt.ToString() + "," +
                    "LocId : " + strLocID + ",SecId : " + strSecID + "\n\r", ex, ds);
            }
            number.prdTypeId = (aRow["prdTypeId"] == null) ? string.Empty : aRow["prdTypeId"].ToString();
            number.pPfix = (aRow["pfix"] == null) ? string.Empty : aRow["pfix"].ToString().Trim();
            number.sPfix = (aRow["sfix"] == null) ? string.Empty : aRow["sfix"].ToString().Trim();
            // noEntryType, chkDupli and SQFilltype must hold integer text; anything else,
            // including a NULL whose text is empty, makes int.Parse throw.
            number.noEntryType = (aRow["noEntryType"] == null) ? 0 : int.Parse(aRow["noEntryType"].ToString());
            number.chkDupli = (aRow["chkDupli"] == null) ? 0 : int.Parse(aRow["chkDupli"].ToString());

            number.noGenCode = (aRow["nogencode"] == null) ? string.Empty : aRow["nogencode"].ToString();
            number.sqFillType = (aRow["SQFilltype"] == null) ? 0 : int.Parse(aRow["SQFilltype"].ToString());
            // The mask is looked up through NoMaskDB on the same connection or transaction, so it
            // sees the same state as the configuration read.
            NoMaskDB nomaskdb = new NoMaskDB(_loginModel);
            string noMaskID = nomaskdb.getNoMaskIDByNoMastID(nomastID, connection, tran);
            DataSet dsMast = nomaskdb.GetNoMaskDetByNoMaskID(noMaskID, connection, tran);
            // Both flags start at 0 and are only raised by the element scan below.
            number.enablePfix = 0;
            number.enableSfix = 0;
            foreach (DataRow dr in dsMast.Tables[0].Rows)
            {
                if ((dr["NoElementType"] == null) || (dr["NoElementType"]) == DBNull.Value)
                { continue; }

                switch (dr["NoElementType"].ToString())
                {
                    // A type 4 element switches the prefix on and records its separator; if
                    // several type 4 rows exist, the last one's separator is kept.
                    case "4":
                        number.enablePfix = 1;
                        number.sqSaparator = (dr["Saparator"] != null) ? dr["Saparator"].ToString() : string.Empty;
                        break;
                    case "6":
                        number.enableSfix = 1;
                        break;
                }
            }
            return number;
        }

        private Number newAcNoByManual(string nomastId, string acHeadId, string locpfix, string secpfix, string pfix, int vcno, string sfix)
        {
            return newAcNoByManual(nomastId, acHeadId, locpfix, secpfix, pfix, vcno, sfix, Settings.companyInfo.ActivePHID);
        }

        /// <summary>
        /// Builds a Number from parts supplied by the caller instead of reserving one, so no stored
        /// procedure runs. acPfix comes from AccountDB for acHeadId. When nomastId is exactly empty
        /// the number is returned without its no text being built; otherwise it is laid out by the
        /// mask tied to that NoMast.
        /// </summary>
        private Number newAcNoByManual(string nomastId, string acHeadId, string locpfix, string secpfix, string pfix, int vcno, string sfix, string strActivePhid)
        {
            Number number;
            number = new Number();
            number.pPfix = pfix;
            number.sPfix = sfix;
            number.vcNo = vcno;

            number.locPfix = locpfix;
            number.secPfix = secpfix;
            number.sqSaparator = string.Empty;
            number.phId = strActivePhid;
            AccountDB acdb = new AccountDB(_loginModel);
            string acPfix = acdb.getAcPfix(acHeadId);
            number.acPfix = acPfix;
            if (nomastId != string.Empty)
            {
                return setAccountNoAsPerNoMask(number, nomastId);
            }
            return number;
        }

        /// <summary>
        /// Reserves a sequence through newNo with the account head's prefix as acPfix, then lays it
        /// out with the NoMast's mask. The mask lookup here takes no transaction, so it runs on its
        /// own connections.
        /// </summary>
        public Number newAcNo(string nomastId, string acheadId, string locId, string secId, string locpfix, string secpfix, IDbTransaction tran, DataBase dataBase)
        {
            AccountDB acDb = new AccountDB(_loginModel);
            string strAcPfix = acDb.getAcPfix(acheadId);
            Number number = newNo(nomastId, locId, secId, null, null, string.Empty, string.Empty, locpfix, secpfix, strAcPfix, tran, dataBase);
            return setAccountNoAsPerNoMask(number, nomastId);
        }

        public Number newOtherMasterNo(string nomastId, string acheadId, string locId, string secId, string locpfix, string secpfix, IDbTransaction tran, DataBase dataBase)
        {
            return newAcNo(nomastId, acheadId, locId, secId, locpfix, secpfix, tran, dataBase);
        }

        /// <summary>
        /// Always formats with mask #NOMASK1, whatever NoMast the number came from.
        /// </summary>
        public Number setAccountNoAsPerNoMask(Number number)
        {
            return setNoAsPerNoMask(number, getNomaskDetByNomaskID("#NOMASK1").Tables[0]);
        }

        public Number setAccountNoAsPerNoMask(Number number, string strNomastID)
        {
            return setAccountNoAsPerNoMask(number, strNomastID, null);
        }

        /// <summary>
        /// Resolves the NoMast's mask id, loads its element rows and applies them, all on mytran
        /// when one is given.
        /// </summary>
        public Number setAccountNoAsPerNoMask(Number number, string strNomastID, IDbTransaction mytran)
        {
            string noMaskid = getNoMaskIdByNoMastID(strNomastID, mytran);
            DataSet dsMask = getNomaskDetByNomaskID(noMaskid, mytran);
            return setNoAsPerNoMask(number, dsMask.Tables[0]);
        }

        public string getNoMaskIdByNoMastID(string strNoMastId)
        {
            return getNoMaskIdByNoMastID(strNoMastId, null);
        }

        /// <summary>
        /// Three-step fallback: a NoMastMask row for this NoMastId; else a NoMastMask row with NULL
        /// NoMastId and the NoMast's NoMastType, or any row with NULL NoMastId when that type is
        /// NULL; else the default #NOMASK1. A missing NoMast row throws, because Rows[0] is read
        /// directly.
        /// </summary>
        public string getNoMaskIdByNoMastID(string strNoMastId, IDbTransaction mytran)
        {
            string noMaskid;
            string strCondi = "NoMastId = '" + sqlValue(strNoMastId) + "'";
            noMaskid = GetNoMaskIDByCondi(strCondi, mytran);
            if (noMaskid == string.Empty)
            {
                //to get the no masks attched with nomastype
                DataSet ds = getByID(strNoMastId, mytran);
                strCondi = "NoMastId   is null ";
                if (ds.Tables[0].Rows[0]["NoMAstType"] != null && (ds.Tables[0].Rows[0]["NoMAstType"] != DBNull.Value))
                {
                    strCondi = strCondi + " and NoMastType = '" + sqlValue(ds.Tables[0].Rows[0]["NoMAstType"].ToString()) + "'";
                }
                noMaskid = GetNoMaskIDByCondi(strCondi, mytran);
            }
            if (noMaskid == string.Empty)
            {
                noMaskid = "#NOMASK1";
            }
            return noMaskid;
        }

        public Number newPartyNo(string nomastId, string locId, string secId,
            string districtId, string talukId, string locpfix, string secpfix,
            string districtCode, string talukCode, IDbTransaction tran, DataBase dataBase)
        {
            Number number = newNo(nomastId, locId, secId, districtId, talukId, districtCode, talukCode, locpfix, secpfix, string.Empty, tran, dataBase);
            return setPartyNoAsPerNoMask(number, nomastId);
        }

        public Number newPartyNoByMannual(string nomastId, string locpfix, string secPfix, string pfix, int vcno, string sfix, string districtCode, string talukCode, IDbTransaction tran, DataBase dataBase)
        {
            return newPartyNoByMannual(nomastId, locpfix, secPfix, pfix, vcno, sfix, districtCode, talukCode, tran, dataBase, Settings.companyInfo.ActivePHID);
        }

        /// <summary>
        /// Manual party number built from the caller's parts. noGenCode is set to DT for #PG (after
        /// trimming) and to LS for any other NoMast, and that code decides which mask
        /// setPartyNoAsPerNoMask applies.
        /// </summary>
        public Number newPartyNoByMannual(string nomastId, string locpfix, string secPfix, string pfix, int vcno, string sfix, string districtCode, string talukCode, IDbTransaction tran, DataBase dataBase, string strActivePhId)
        {
            Number number = new Number();
            number.locPfix = locpfix;
            number.secPfix = secPfix;
            number.pPfix = pfix;
            number.sPfix = sfix;
            number.vcNo = vcno;
            number.phId = strActivePhId;
            number.districtCode = districtCode;
            number.talukCode = talukCode;
            number.sqSaparator = string.Empty;
            switch (nomastId.Trim())
            {
                case "#PG":
                    number.noGenCode = "DT";
                    break;
                default:
                    number.noGenCode = "LS";
                    break;
            }
            return setPartyNoAsPerNoMask(number, nomastId);
        }

        /// <summary>
        /// DT uses mask #NOMASK4 and SF uses #PV; every other code asks NoMaskDB for the NoMast's
        /// own mask. These reads open their own connections rather than using the caller's
        /// transaction.
        /// </summary>
        public Number setPartyNoAsPerNoMask(Number number, string strNoMastID)
        {
            DataSet ds;
            switch (number.noGenCode)
            {
                case "DT":
                    ds = getNomaskDetByNomaskID("#NOMASK4");
                    return setNoAsPerNoMask(number, ds.Tables[0]);
                case "SF":
                    ds = getNomaskDetByNomaskID("#PV");
                    return setNoAsPerNoMask(number, ds.Tables[0]);
                default:
                    NoMaskDB nomaskDB = new NoMaskDB(_loginModel);
                    string strNoMaskID = nomaskDB.getNoMaskIdByNoMastID(strNoMastID);
                    ds = getNomaskDetByNomaskID(strNoMaskID);
                    return setNoAsPerNoMask(number, ds.Tables[0]);
            }
        }

        /// <summary>
        /// Reserves through newNo but always formats with #NOMASK1, not with the NoMast's own mask.
        /// </summary>
        public Number newPayOrgNo(string nomastId, string locId, string secId, string locpfix, string secpfix, IDbTransaction tran, DataBase dataBase)
        {
            Number number = newNo(nomastId, locId, secId, null, null, string.Empty, string.Empty, locpfix, secpfix, string.Empty, tran, dataBase);
            return setAccountNoAsPerNoMask(number);
        }

        /// <summary>
        /// Manual variant: nothing is reserved, and the given parts are formatted with #NOMASK1.
        /// </summary>
        public Number newPayOrgNoByMannual(string locpfix, string secPfix, string pfix, int vcno, string sfix, IDbTransaction tran, DataBase dataBase)
        {
            Number number = new Number();
            number.locPfix = locpfix;
            number.secPfix = secPfix;
            number.pPfix = pfix;
            number.sPfix = sfix;
            number.vcNo = vcno;
            number.sqSaparator = string.Empty;
            return setAccountNoAsPerNoMask(number);
        }

        private Number setPayOrgNoAsPerNoMask(Number number)
        {
            DataSet ds = getNomaskDetByNoMaskDetID("#NOMASK3");
            return setNoAsPerNoMask(number, ds.Tables[0]);
        }

        /// <summary>
        /// Reserves a number and lays it out with mask #NOMASKORGMAST.
        /// </summary>
        public Number newAcNoOrgMast(string nomastId, string locId, string secId, string locpfix, string secpfix, IDbTransaction tran, DataBase dataBase)
        {
            Number number = newNo(nomastId, locId, secId, null, null, string.Empty, string.Empty, locpfix, secpfix, string.Empty, tran, dataBase);
            return setOrgMastNoAsPerNoMask(number);
        }

        public Number newOrgMastAcNoByManual(string locpfix, string secpfix, string pfix, int vcno, string sfix)
        {
            return newOrgMastAcNoByManual(locpfix, secpfix, pfix, vcno, sfix, Settings.companyInfo.ActivePHID);
        }

        /// <summary>
        /// Manual parts with strActivePHID as phId, formatted with #NOMASKORGMAST; nothing is
        /// reserved.
        /// </summary>
        public Number newOrgMastAcNoByManual(string locpfix, string secpfix, string pfix, int vcno, string sfix, string strActivePHID)
        {
            Number number = new Number();
            number.pPfix = pfix;
            number.sPfix = sfix;
            number.vcNo = vcno;
            number.locPfix = locpfix;
            number.secPfix = secpfix;
            number.sqSaparator = string.Empty;
            number.phId = strActivePHID;
            return setOrgMastNoAsPerNoMask(number);
        }

        private Number setOrgMastNoAsPerNoMask(Number number)
        {
            return setNoAsPerNoMask(number, getNomaskDetByNomaskID("#NOMASKORGMAST").Tables[0]);
        }

        /// <summary>
        /// Reserves a dated number and, when the NoMast's BrPrefixType is 1, puts the location and
        /// section prefixes in front through filllocsecprefix. No mask is applied here, so no is
        /// the stored procedure's text, possibly prefixed.
        /// </summary>
        private Number newBillNo(string nomastId, string locId, string secId, string locpfix, string secpfix, DateTime date, IDbTransaction tran, DataBase dataBase)
        {
            Number number = newNo(nomastId, locId, secId, date, null, null, string.Empty, string.Empty, locpfix, secpfix, string.Empty, tran, dataBase, string.Empty);
            DataSet ds = getByID(nomastId, tran);
            if (ds.Tables[0].Rows[0]["BrPrefixType"].ToString().Trim() == "1")
            {
                number.no = filllocsecprefix(number.no, locpfix, secpfix);
            }
            return number;
        }

        /// <summary>
        /// Same reservation with AddSq passed to the stored procedure, followed by the NoMast's
        /// mask applied on the same transaction.
        /// </summary>
        private Number newBillNo(string nomastId, string locId, string secId, string locpfix, string secpfix, DateTime date, IDbTransaction tran, DataBase dataBase, string AddSq)
        {
            Number number = newNo(nomastId, locId, secId, date, null, null, string.Empty, string.Empty, locpfix, secpfix, string.Empty, tran, dataBase, AddSq);
            DataSet ds = getByID(nomastId, tran);
            if (ds.Tables[0].Rows[0]["BrPrefixType"].ToString().Trim() == "1")
            {
                number.no = filllocsecprefix(number.no, locpfix, secpfix);
            }
            return setAccountNoAsPerNoMask(number, nomastId, tran);
        }

        /// <summary>
        /// Reserves like the first newBillNo; the BrPrefixType read goes through getByID without
        /// the transaction, so it runs on a separate connection.
        /// </summary>
        public Number newRefNo(string nomastId, string locId, string secId, string locpfix, string secpfix, DateTime date, IDbTransaction tran, DataBase dataBase)
        {
            Number number = newNo(nomastId, locId, secId, date, null, null, string.Empty, string.Empty, locpfix, secpfix, string.Empty, tran, dataBase, string.Empty);
            DataSet ds = getByID(nomastId);
            if (ds.Tables[0].Rows[0]["BrPrefixType"].ToString().Trim() == "1")
            {
                number.no = filllocsecprefix(number.no, locpfix, secpfix);
            }
            return number;
        }

        /// <summary>
        /// Rebuilds number.no from scratch by walking the mask rows and appending one piece per
        /// element: 1 location prefix, 2 section prefix, 3 acPfix, 4 pPfix, 5 vcNo, 6 sPfix, 7
        /// districtCode, 8 talukCode. Only types 4, 5 and 6 also feed shortAc. A positive width
        /// left-pads the piece; width 0 appends it with an optional separator. Example: rows (type
        /// 1, width 2, '0') and (type 5, width 4, '0') with locPfix "7" and vcNo 42 give "07" plus
        /// "0042", so "070042".
        /// </summary>
        public Number setNoAsPerNoMask(Number number, DataTable curNoMaskDetTable)
        {
            number.no = string.Empty;
            number.pZero = string.Empty;
            int noType;
            int noWidth;
            int sqSaparatorPosition;
            char paddingChar;
            string padding = string.Empty;
            string shortAc = string.Empty;
            string sqSaparator;
            DataRow[] rows;
            // Select with "1=1" takes every row, sorted by NoElementOrd, so the table's own row
            // order does not matter.
            rows = curNoMaskDetTable.Select("1=1", "NoElementOrd");
            foreach (DataRow dr in rows)
            {
                // NoElementType and ElementWidth must be integer text; a NULL gives empty text and
                // int.Parse throws.
                noType = int.Parse(dr["NoElementType"].ToString());
                noWidth = int.Parse(dr["ElementWidth"].ToString());
                shortAc = string.Empty;
                sqSaparator = (dr["Saparator"] != null && dr["Saparator"] != DBNull.Value) ? dr["Saparator"].ToString() : string.Empty;
                sqSaparatorPosition = (dr["SaparatorPosition"] != null && dr["SaparatorPosition"] != DBNull.Value) ? int.Parse(dr["SaparatorPosition"].ToString()) : 0;
                // PrefixChar must trim to a single character for char.Parse; a blank value means
                // padding with spaces.
                if (dr["PrefixChar"].ToString().Trim() != "")
                {
                    paddingChar = char.Parse(dr["PrefixChar"].ToString().Trim());
                }
                else
                {
                    paddingChar = char.Parse(" ");
                }
                switch (noType)
                {
                    case 1:
                        padding = number.locPfix.Trim();
                        break;
                    case 2:
                        // When the location and section prefixes are equal, the section element
                        // becomes "0" padded with '0', e.g. width 3 gives "000", so the shared
                        // prefix is not written twice.
                        if (number.locPfix.Equals(number.secPfix))
                        {
                            padding = "0";
                            paddingChar = char.Parse("0");
                        }
                        else
                        {
                            padding = number.secPfix.Trim();
                        }
                        break;
                    case 3:
                        padding = number.acPfix.Trim();
                        break;
                    case 4:
                        padding = number.pPfix.Trim();
                        shortAc = padding;
                        break;
                    case 5:
                        padding = number.vcNo.ToString().Trim();
                        shortAc = padding;
                        break;
                    case 6:
                        padding = number.sPfix.Trim();
                        shortAc = padding;
                        break;
                    case 7:
                        padding = number.districtCode.Trim();
                        break;
                    case 8:
                        padding = number.talukCode.Trim();
                        break;
                }
                if (noWidth > 0)
                {
                    // PadLeft never truncates: vcNo 123456 in a width-4 element stays "123456", so
                    // the total length can exceed the sum of the mask's widths.
                    padding = padding.PadLeft(noWidth, paddingChar);
                    number.no = number.no + padding;
                    number.shortAc = number.shortAc + shortAc;
                }
                else
                {
                    // Separators only apply to width-0 elements: position 0 puts the separator
                    // before the piece, any other value puts it after. E.g. separator "/" at
                    // position 1 with pPfix "AB" appends "AB/".
                    if (sqSaparator != string.Empty)
                    {
                        if (sqSaparatorPosition == 0)
                        {
                            number.no = number.no + sqSaparator.ToString().Trim() + padding;
                            number.shortAc = number.shortAc + sqSaparator.ToString().Trim() + shortAc;
                        }
                        else
                        {
                            number.no = number.no + padding + sqSaparator.ToString().Trim();
                            number.shortAc = number.shortAc + shortAc + sqSaparator.ToString().Trim();
                        }
                    }
                    else
                    {
                        number.no = number.no + padding;
                        number.shortAc = number.shortAc + shortAc;
                    }
                }
            }
            return number;
        }

        /// <summary>
        /// The section prefix goes on first and the location prefix in front of it, giving location
        /// + section + number; e.g. "0005" with loc "AB" and sec "01" becomes "AB010005". Null or
        /// empty prefixes are skipped.
        /// </summary>
        private string filllocsecprefix(string strNo, string locpfix, string secpfix)
        {
            string no = strNo;
            if ((secpfix != null) && (secpfix != string.Empty))
            {
                no = secpfix.Trim() + no;
            }
            if ((locpfix != null) && (locpfix != string.Empty))
            {
                no = locpfix.Trim() + no;
            }
            return no;
        }

        /// <summary>
        /// Puts the NoMast's Abrv and a caret in front, e.g. Abrv "INV" and "AB010005" give
        /// "INV^AB010005".
        /// </summary>
        private string getIdforCode(string strNo, string nomastID)
        {
            DataSet ds = getByID(nomastID);
            string id = ds.Tables[0].Rows[0]["Abrv"].ToString().Trim() + "^" + strNo;
            return id;
        }

        /// <summary>
        /// Takes location, section and year bounds from the login's LocModel.
        /// </summary>
        public bool validateDuplicateTransactionManualNumber(DataRow myRow, DataTable myTable, string noFieldName,
                                                             string dtFieldName, IDbTransaction tran, DataBase dataBase)
        {
            return validateDuplicateTransactionManualNumber(myRow, myTable, noFieldName, dtFieldName, tran, dataBase,
                                                            _loginModel.LocModel.locationID,
                                                            _loginModel.LocModel.yearStartDt,
                                                            _loginModel.LocModel.yearEndDt, _loginModel.LocModel.SecID);
        }

        /// <summary>
        /// Returns false only when another row in the same table already holds this number within
        /// the scope the configuration sets. A null row, or NoEntryType "0", passes without checks.
        /// The scope always includes NomastId; noGenCode L, S or LS adds LocId, SecId or both, and
        /// when chkDupli is 1 the prdTypeId picks the date window. Any other prdTypeId or chkDupli
        /// value leaves id empty, so the row passes.
        /// </summary>
        public bool validateDuplicateTransactionManualNumber(DataRow myRow, DataTable myTable, string noFieldName,
                                                             string dtFieldName, IDbTransaction tran, DataBase dataBase,
                                                             string strlocInfoLocID, string strlocInfoyearStartDt,
                                                             string strlocInfoyearEndDt, string strlocInfoSecID)
        {
            bool isSave = true;
            if ((myRow != null) && (myRow["NoEntryType"].ToString() != "0"))
            {
                string id = string.Empty;
                Number number = getNoConfig(myRow["NoMastId"].ToString(), DateTime.Parse(myRow[dtFieldName].ToString()), strlocInfoLocID, strlocInfoSecID, null,tran);
                // myTable inside string concatenation yields the DataTable's name through
                // ToString, so the DataTable's name doubles as the SQL table name.
                string curCondi = myTable + ".NomastId ='" + sqlValue(myRow["NomastId"].ToString()) + "'";
                if ((number.noGenCode != null) && (number.noGenCode != string.Empty))
                {
                    switch (number.noGenCode)
                    {
                        case "L":
                            curCondi = curCondi + " AND " + myTable + ".LocId ='" + sqlValue(myRow["LocId"].ToString()) + "'";
                            break;
                        case "S":
                            curCondi = curCondi + " AND " + myTable + ".SecId ='" + sqlValue(myRow["SecId"].ToString()) + "'";
                            break;
                        case "LS":
                            curCondi = curCondi + " AND " + myTable + ".LocId ='" + sqlValue(myRow["LocId"].ToString()) + "'";
                            curCondi = curCondi + " AND " + myTable + ".SecId ='" + sqlValue(myRow["SecId"].ToString()) + "'";
                            break;
                    }
                }
                if ((number.chkDupli == 1))
                {
                    switch (number.prdTypeId)
                    {
                        // #NR searches with no date limit; the cases below add a range on
                        // dtFieldName before the same lookup.
                        case "#NR":
                            id = getMastID(myTable, noFieldName, myRow[noFieldName].ToString(), curCondi, tran, dataBase);
                            break;
                        case "#NY":
                            // Window from the year start Utility.getClYrStartDt gives for the
                            // row's date up to, but not including, one year later.
                            DateTime dt = Utility.getClYrStartDt(DateTime.Parse(myRow[dtFieldName].ToString()));
                            DateTime dt1 = dt.AddYears(1);
                            string strDt = Utility.CleanDate(dt.ToString());
                            string strDt1 = Utility.CleanDate(dt1.ToString());
                            curCondi = curCondi + " AND " + myTable + "." + dtFieldName + ">= '" + strDt + "'";
                            curCondi = curCondi + " AND " + myTable + "." + dtFieldName + "< '" + strDt1 + "'";
                            id = getMastID(myTable, noFieldName, myRow[noFieldName].ToString(), curCondi, tran, dataBase);
                            break;
                        case "#ND":
                            // Matches only rows with exactly the row's date value.
                            string strCurDt = Utility.CleanDate(myRow[dtFieldName].ToString());
                            curCondi = curCondi + " AND " + myTable + "." + dtFieldName + "='" + strCurDt + "'";
                            id = getMastID(myTable, noFieldName, myRow[noFieldName].ToString(), curCondi, tran, dataBase);
                            break;
                        case "#NF":
                            string strLocFrmDt;
                            string strLocToDt;
                            // Uses the location's year bounds, inclusive at both ends. The login's
                            // bounds are reused when the row belongs to the login's own location;
                            // otherwise LocDB is asked for that location's dates.
                            if (myRow["LocId"].ToString().Equals(strlocInfoLocID))
                            {
                                strLocFrmDt = Utility.CleanDate(strlocInfoyearStartDt);
                                strLocToDt = Utility.CleanDate(strlocInfoyearEndDt);
                            }
                            else
                            {
                                LocDB locdb = new LocDB(_loginModel);
                                strLocFrmDt = Utility.CleanDate(locdb.getYearStartDate(myRow["LocId"].ToString()));
                                strLocToDt = Utility.CleanDate(locdb.getYearEndDate(myRow["LocId"].ToString()));
                            }
                            curCondi = curCondi + " AND " + myTable + "." + dtFieldName + ">= '" + strLocFrmDt + "'";
                            curCondi = curCondi + " AND " + myTable + "." + dtFieldName + "<= '" + strLocToDt + "'";
                            id = getMastID(myTable, noFieldName, myRow[noFieldName].ToString(), curCondi, tran, dataBase);
                            break;
                        case "#NT":
                            // Window from the date Utility.getMonthStartDt gives for the row's
                            // date up to one month later, with the end excluded.
                            DateTime monthStartDt = Utility.getMonthStartDt(DateTime.Parse(myRow[dtFieldName].ToString()));
                            DateTime monthEndDt = monthStartDt.AddMonths(1);
                            string strMonthStartDt = Utility.CleanDate(monthStartDt.ToString());
                            string strMonthEndDt = Utility.CleanDate(monthEndDt.ToString());

                            curCondi = curCondi + " AND " + myTable + "." + dtFieldName + ">= '" + strMonthStartDt + "'";
                            curCondi = curCondi + " AND " + myTable + "." + dtFieldName + "< '" + strMonthEndDt + "'";
                            id = getMastID(myTable, noFieldName, myRow[noFieldName].ToString(), curCondi, tran, dataBase);
                            break;
                    }
                }
                // A hit on the row's own primary key is the same row being saved again and passes;
                // only a different key blocks the save. Just the first primary key column is
                // compared.
                if ((id != null) && (id != string.Empty))
                {
                    DataColumn[] dcol = myTable.PrimaryKey;
                    string curIdName = dcol[0].ColumnName;
                    if (id != myRow[curIdName].ToString())
                        isSave = false;
                }
            }
            return isSave;
        }

        /// <summary>
        /// Looks up the first primary key column of any R=0 row in the same table whose number
        /// field equals number, with the extra condition appended. Runs on tran, so rows written
        /// earlier in that transaction count. A null scalar comes back as an empty string.
        /// </summary>
        private string getMastID(DataTable myTable, string noFieldName, string number, string noconfigCondi, IDbTransaction tran, DataBase dataBase)
        {
            DataColumn[] dcol = myTable.PrimaryKey;
            string primaryKeyColname = dcol[0].ColumnName;
            string strSql = "Select " + myTable + "." + primaryKeyColname + " FROM " + myTable + "  " + Settings.dbNoLockString + "  WHERE " + myTable + "." + noFieldName +
                            "='" + sqlValue(number) + "' AND " + myTable + ".R = 0 ";
            if ((noconfigCondi != string.Empty) && (noconfigCondi != null))
            {
                strSql = strSql + " AND " + noconfigCondi;
            }
            object id;
            id = dataBase.ExecuteScalar(tran, CommandType.Text, strSql);
            if (id == null)
            {
                return string.Empty;
            }
            return id.ToString();
        }

        public string newId(string nomastId, string locId, string secId, string locpfix, string secpfix)
        {
            return newId(nomastId, locId, secId, locpfix, secpfix, Settings.companyInfo.aiscustomerID);
        }

        /// <summary>
        /// Reserves a number on its own short transaction, then composes customer id, underscore,
        /// Abrv, caret, location prefix, section prefix and number; e.g. "C1", "INV", "A", "B" and
        /// "0007" give "C1_INV^AB0007".
        /// </summary>
        public string newId(string nomastId, string locId, string secId, string locpfix, string secpfix,string strAisCustomerID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string tempId = string.Empty;
            Number number;
            using (IDbConnection conn = dataBase.GetConnection())
            {
                // The reservation is committed here, before the id text is built, so the number
                // stays taken whatever the caller later does with the id.
                IDbTransaction myTrans = conn.BeginTransaction();
                number = newNo(nomastId, locId, secId, null, null, string.Empty, string.Empty, locpfix, secpfix, string.Empty, myTrans, dataBase);
                myTrans.Commit();
            }
            tempId = filllocsecprefix(number.no, locpfix, secpfix);
            tempId = getIdforCode(tempId, nomastId);
            tempId = strAisCustomerID + "_" + tempId;
            return tempId;
        }

        public string getIdForSubAccount(Number number, string acParentID)
        {
            return getIdForSubAccount(number, acParentID, Settings.companyInfo.aiscustomerID);
        }

        /// <summary>
        /// Joins the parts with underscores; e.g. customer "C1", parent "P9", loc "A", sec "B",
        /// pPfix "X", vcNo 5 and empty sPfix give "C1_P9_A_B_X_5_". Empty parts still get their
        /// underscore, so each part keeps its position.
        /// </summary>
        public string getIdForSubAccount(Number number, string acParentID, string aisCustomerID)
        {
            string tempId = aisCustomerID.Trim();
            tempId = tempId + "_" + acParentID.Trim() + "_" + number.locPfix.Trim() + "_" +
                        number.secPfix.Trim() + "_" + number.pPfix.Trim() + "_" + number.vcNo.ToString().Trim() + "_" + number.sPfix.Trim();
            return tempId;
        }

        public string getIdForParty(Number number)
        {
            return getIdForParty(number, Settings.companyInfo.aiscustomerID);
        }

        /// <summary>
        /// DT numbers add district, taluk and vcNo after the location and section parts; any other
        /// noGenCode adds pPfix, vcNo and sPfix. E.g. DT with district "D1", taluk "T2" and vcNo 3
        /// appends "_D1_T2_3".
        /// </summary>
        public string getIdForParty(Number number, string strAisCustomerID)
        {
            string tempId = strAisCustomerID.Trim() + "_" + number.locPfix.Trim() + "_" + number.secPfix.Trim();
            switch (number.noGenCode)
            {
                case "DT":
                    tempId = tempId + "_" + number.districtCode.Trim() + "_" + number.talukCode.Trim() + "_" + number.vcNo.ToString().Trim();
                    break;
                default:
                    tempId = tempId + "_" + number.pPfix.Trim() + "_" + number.vcNo.ToString().Trim() + "_" + number.sPfix.Trim();
                    break;
            }
            return tempId;
        }

        public string getIdForPayOrgMast(Number number)
        {
            return getIdForPayOrgMast(number, Settings.companyInfo.aiscustomerID);
        }

        /// <summary>
        /// Same layout as the non-DT party id: customer, location, section, pPfix, vcNo and sPfix,
        /// each joined by an underscore.
        /// </summary>
        public string getIdForPayOrgMast(Number number, string strAiscustomerId)
        {
            string tempId = strAiscustomerId.Trim() + "_" + number.locPfix.Trim() + "_" + number.secPfix.Trim() + "_" +
                            number.pPfix.Trim() + "_" + number.vcNo.ToString().Trim() + "_" + number.sPfix.Trim();
            return tempId;
        }

        public string getIdForOrgMast(Number number)
        {
            return getIdForOrgMast(number, Settings.companyInfo.aiscustomerID);
        }

        /// <summary>
        /// Only the customer id is followed by an underscore; the rest run together, e.g. "C1",
        /// "A", "B", "X", 5 and "" give "C1_ABX5".
        /// </summary>
        public string getIdForOrgMast(Number number,string strAisCustomerID)
        {
            string tempId = strAisCustomerID.Trim() + "_" + number.locPfix.Trim() + number.secPfix.Trim() + number.pPfix.Trim() + number.vcNo.ToString().Trim() + number.sPfix.Trim();
            return tempId;
        }

        public string GetNoMaskIDByCondi(string strCondi)
        {
            return GetNoMaskIDByCondi(strCondi, null);
        }

        /// <summary>
        /// strCondi is appended raw after R=0. The first NoMaskId found is returned, or an empty
        /// string when there is no row or the value is NULL, which is what getNoMaskIdByNoMastID
        /// tests to move to its next fallback.
        /// </summary>
        public string GetNoMaskIDByCondi(string strCondi, IDbTransaction mytran)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = "SELECT NomastMask.NoMaskId" +
                            " FROM NoMastMask  " + Settings.dbNoLockString + " where NoMastMask.R=0 " +
                            " and " + strCondi;
            object noMaskID;
            if (mytran == null)
            {
                using (IDbConnection conn = dataBase.GetConnection())
                {
                    noMaskID = dataBase.ExecuteScalar(conn, CommandType.Text, strSql);
                }
            }
            else
            {
                noMaskID = dataBase.ExecuteScalar(mytran, CommandType.Text, strSql);
            }
            if ((noMaskID != null) && (noMaskID != DBNull.Value))
            {
                return noMaskID.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns one more than the highest LastNo behind nine zeros, e.g. a maximum of 41 gives
        /// "00000000042"; the length grows with the digits and is not fixed. With no rows the
        /// result is "000000001".
        /// </summary>
        public string getLastNoByNoMastID(string strNoMastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = "SELECT  Max(LastNo) from notran  " + Settings.dbNoLockString + " where NoTran.R=0 " +
                            " and NoMastId ='" + sqlValue(strNoMastID) + "'";
            object noLast;
            using (IDbConnection conn = dataBase.GetConnection())
            {
                noLast = dataBase.ExecuteScalar(conn, CommandType.Text, strSql);
            }
            if ((noLast != null) && (noLast != DBNull.Value))
            {
                return "000000000" + (int.Parse(noLast.ToString()) + 1).ToString();
            }
            else
            {
                return "000000001";
            }
        }

        public DataSet getNoMaskList()
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = " SELECT NoMaskId,Name,NoWidth FROM NOMASK  " + Settings.dbNoLockString + " where R=0 " +
                            " and  T = 0";
            DataSet ds;
            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, strSql);
            }
            return ds;
        }

        public DataSet getNoMaskListByNoGenCode(string strNoGencode)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = " SELECT NoMaskId,Name,NoWidth FROM NOMASK  " + Settings.dbNoLockString + " where R=0 " +
                            " and  T = 0 and NoGenCode ='" + sqlValue(strNoGencode) + "'";
            DataSet ds;
            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Reads EnablePfix from the NoConfig row with the latest Dt; true only when that value is
        /// present, non-empty and not "0".
        /// </summary>
        public bool isAdditionalSequenceFound(string strNoMastID)
        {
            object additionalSeqBy;
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = " SELECT top 1 EnablePfix FROM NoConfig  " + Settings.dbNoLockString + " where R=0 " +
                            " and  T = 0 and NoMastId = '" + sqlValue(strNoMastID) + "' order by Dt desc";
            using (IDbConnection conn = dataBase.GetConnection())
            {
                additionalSeqBy = dataBase.ExecuteScalar(conn, CommandType.Text, strSql);
            }
            return ((additionalSeqBy != null) && (additionalSeqBy != DBNull.Value) && (additionalSeqBy.ToString() != string.Empty) && (additionalSeqBy.ToString() != "0")) ? true : false;
        }

        /// <summary>
        /// Same 1 January 1900 default date as the other undated overload, but passes AddSq
        /// through.
        /// </summary>
        private Number newNo(string nomastID, string locId, string secID, string districtId, string talukId, string districtCode, string talukCode, string locPfix, string secPfix, string parentIdPfix, IDbTransaction tran, DataBase dataBase, string AddSq)
        {
            DateTime dt;
            dt = DateTime.Parse("1/1/1900");
            return newNo(nomastID, locId, secID, dt, districtId, talukId, districtCode, talukCode, locPfix, secPfix, parentIdPfix, tran, dataBase, AddSq);
        }

        /// <summary>
        /// Reserves the next number through GetNewNoAddSequence, run with ExecuteNonQuery on tran,
        /// so the reservation commits or rolls back with the caller's work. Inputs are the NoMast,
        /// date, location, section, the active phId from Settings.companyInfo, district, taluk and
        /// AddSq; outputs are copied into a new Number. The prefixes and codes the caller passes
        /// are not sent to the procedure, only stored on the Number for later mask layout.
        /// </summary>
        private Number newNo(string nomastID, string locID, string secID, DateTime dt, string districtId, string talukId,
                         string districtCode, string talukCode, string locPfix, string secPfix, string parentIdPfix,
                         IDbTransaction tran, DataBase dataBase, string AddSq)
        {

            Number number = new Number();
            //call the sp
            DbCommand dbCommand = dataBase.getStoredProcCommand("GetNewNoAddSequence");
            dbCommand.CommandType = CommandType.StoredProcedure;
            dataBase.addInParameter(dbCommand, "@NoMastId", DbType.String, nomastID);
            dataBase.addInParameter(dbCommand, "@date", DbType.DateTime, dt);
            dataBase.addInParameter(dbCommand, "@NoLocId", DbType.String, locID);
            dataBase.addInParameter(dbCommand, "@NoSecId", DbType.String, secID);
            dataBase.addInParameter(dbCommand, "@PhID", DbType.String, Settings.companyInfo.ActivePHID);
            dataBase.addInParameter(dbCommand, "@ShgDistrictID", DbType.String, districtId);
            dataBase.addInParameter(dbCommand, "@ShgTalukID", DbType.String, talukId);
            dataBase.addInParameter(dbCommand, "@AddSq", DbType.String, AddSq);
            //add output parameter
            dataBase.addOutParameter(dbCommand, "@mOutSFix", DbType.String, 15);
            dataBase.addOutParameter(dbCommand, "@mOutPFix", DbType.String, 15);
            dataBase.addOutParameter(dbCommand, "@mOutVcno", DbType.Int32, 4);
            dataBase.addOutParameter(dbCommand, "@mOutNo", DbType.String, 50);
            dataBase.addOutParameter(dbCommand, "@mNoGenCode", DbType.String, 10);
            dataBase.addOutParameter(dbCommand, "@mSQPosition", DbType.Int32, 4);
            dataBase.addOutParameter(dbCommand, "@mSQSaparator", DbType.String, 10);
            dataBase.addOutParameter(dbCommand, "@mEnableAddSq", DbType.Int32, 4);
            dataBase.ExecuteNonQuery(tran, dbCommand);
            //get the output parameter
            object sPfix = dataBase.getParameterValue(dbCommand, "@mOutSFix");
            object pPfix = dataBase.getParameterValue(dbCommand, "@mOutPFix");
            object vcNo = dataBase.getParameterValue(dbCommand, "@mOutVcno");
            object no = dataBase.getParameterValue(dbCommand, "@mOutNo");
            object noGenCode = dataBase.getParameterValue(dbCommand, "@mNoGenCode");
            object sqSaparator = dataBase.getParameterValue(dbCommand, "@mSQSaparator");
            //fill the number
            number.phId = Settings.companyInfo.ActivePHID;
            number.sPfix = sPfix.ToString().Trim();
            number.pPfix = pPfix.ToString().Trim();
            // A missing vcNo means the procedure produced no number, so the call fails with a
            // plain Exception instead of returning a Number without a sequence.
            if ((vcNo == null) || (vcNo == DBNull.Value))
            {
                throw new Exception("Invalid Number (Number is Empty)");
            }
            number.vcNo = int.Parse(vcNo.ToString().Trim());
            number.no = no.ToString().Trim();
            number.locPfix = locPfix;
            number.secPfix = secPfix;
            number.districtCode = districtCode;
            number.talukCode = talukCode;
            number.acPfix = parentIdPfix;
            number.noGenCode = noGenCode.ToString();
            number.sqSaparator = sqSaparator.ToString();
            return number;
        }

        /// <summary>
        /// The account head prefix is fetched only for a non-empty acheadId; otherwise acPfix stays
        /// empty. The mask is applied afterwards without the transaction.
        /// </summary>
        private Number newAcNo(string nomastId, string acheadId, string locId, string secId, string locpfix, string secpfix, IDbTransaction tran, DataBase dataBase, string AddSq)
        {
            AccountDB acDb = new AccountDB(_loginModel);
            string strAcPfix = string.Empty;
            if (acheadId != string.Empty)
            {
                strAcPfix = acDb.getAcPfix(acheadId);
            }
            Number number = newNo(nomastId, locId, secId, null, null, string.Empty, string.Empty, locpfix, secpfix, strAcPfix, tran, dataBase, AddSq);
            return setAccountNoAsPerNoMask(number, nomastId);
        }

        /// <summary>
        /// AddSq variant, formatted with #NOMASKORGMAST.
        /// </summary>
        public Number newAcNoOrgMast(string nomastId, string locId, string secId, string locpfix, string secpfix, IDbTransaction tran, DataBase dataBase, string AddSq)
        {
            Number number = newNo(nomastId, locId, secId, null, null, string.Empty, string.Empty, locpfix, secpfix, string.Empty, tran, dataBase, AddSq);
            return setOrgMastNoAsPerNoMask(number);
        }

        public Number newOtherMasterNo(string nomastId, string acheadId, string locId, string secId, string locpfix, string secpfix, IDbTransaction tran, DataBase dataBase, string AddSq)
        {
            return newAcNo(nomastId, acheadId, locId, secId, locpfix, secpfix, tran, dataBase, AddSq);
        }

        /// <summary>
        /// District and taluk ids go to the procedure, while the codes are kept on the Number for
        /// mask types 7 and 8 and for getIdForParty.
        /// </summary>
        public Number newPartyNo(string nomastId, string locId, string secId,
            string districtId, string talukId, string locpfix, string secpfix,
            string districtCode, string talukCode, IDbTransaction tran, DataBase dataBase, string AddSq)
        {
            Number number = newNo(nomastId, locId, secId, districtId, talukId, districtCode, talukCode, locpfix, secpfix, string.Empty, tran, dataBase, AddSq);
            return setPartyNoAsPerNoMask(number, nomastId);
        }

        public Number newPayOrgNo(string nomastId, string locId, string secId, string locpfix, string secpfix, IDbTransaction tran, DataBase dataBase, string AddSq)
        {
            Number number = newNo(nomastId, locId, secId, null, null, string.Empty, string.Empty, locpfix, secpfix, string.Empty, tran, dataBase, AddSq);
            return setAccountNoAsPerNoMask(number);
        }

        /// <summary>
        /// AddSq variant of newRefNo; the result is not run through a mask.
        /// </summary>
        public Number newRefNo(string nomastId, string locId, string secId, string locpfix, string secpfix, DateTime date, IDbTransaction tran, DataBase dataBase, string AddSq)
        {
            Number number = newNo(nomastId, locId, secId, date, null, null, string.Empty, string.Empty, locpfix, secpfix, string.Empty, tran, dataBase, AddSq);
            DataSet ds = getByID(nomastId);
            if (ds.Tables[0].Rows[0]["BrPrefixType"].ToString().Trim() == "1")
            {
                number.no = filllocsecprefix(number.no, locpfix, secpfix);
            }
            return number;
        }
        /// <summary>
        /// Lists NoMast ids and names used by allmast rows whose allsuperid equals the given id;
        /// DISTINCT drops repeats of the same pair.
        /// </summary>
        public DataSet GetNoMastByVcTypeID(string strVcTypeID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = " SELECT distinct allmast.nomastid,nomast.name" +
                            " from allmast " +
                            " Inner join nomast on allmast.nomastid = nomast.nomastid " +
                            " where  allmast.r =0 and allmast.t = 0 and " +
                            " allsuperid ='" + sqlValue(strVcTypeID) + "'";
            DataSet ds;
            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns the NoMast's Abrv, the same value getIdforCode puts before the caret, or an
        /// empty string when it is missing.
        /// </summary>
        public string getNoPfixByID(string strNoMastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = " SELECT abrv" +
                            " from Nomast " +
                            " where  Nomastid ='" + sqlValue(strNoMastID) + "'";
            object noPfix;
            using (IDbConnection conn = dataBase.GetConnection())
            {
                noPfix = dataBase.ExecuteScalar(conn, CommandType.Text, strSql);
            }
            if ((noPfix != null) && (noPfix != DBNull.Value))
            {
                return noPfix.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Fills a transaction row's number. With NoEntryType "0" a number is reserved only when
        /// Vcno is present and 0, passing the row's pfix as AddSq; a non-zero Vcno leaves the row
        /// as it is. Any other NoEntryType treats the row as manually numbered and joins Pfix, Vcno
        /// and Sfix, e.g. "A", 12 and "X" give "A12X".
        /// </summary>
        public void createNewTransactionNumber(DataRow sourceMastRow, string numFieldName, string dtFieldName, IDbTransaction tran, DataBase database)
        {
            LocDB locDB = new LocDB(_loginModel);
            // Both prefixes come from LocDB.getBrPfix on the transaction, the section one looked
            // up by SECID in the same way as the location one.
            string strlocPfix = locDB.getBrPfix(sourceMastRow["LOCID"].ToString(), tran);
            string strsecPfix = locDB.getBrPfix(sourceMastRow["SECID"].ToString(), tran);
            if (sourceMastRow["NoEntryType"].ToString() == "0")
            {
                if (!sourceMastRow.IsNull("Vcno") && int.Parse(sourceMastRow["Vcno"].ToString()) == 0)
                {
                    string strNomastID = sourceMastRow["NoMastId"].ToString();
                    string strLocId = sourceMastRow["LocId"].ToString();
                    string strSecId = sourceMastRow["SecId"].ToString();
                    string strpfix = sourceMastRow["pfix"].ToString();
                    DateTime dt = DateTime.Parse(sourceMastRow[dtFieldName].ToString());
                    NomastDB nomastdb = new NomastDB(_loginModel);
                    // newBillNo runs on a fresh NomastDB with the same login, using the AddSq
                    // overload, so the mask is applied on tran.
                    Number number = nomastdb.newBillNo(strNomastID, strLocId, strSecId, strlocPfix, strsecPfix, dt, tran, database, strpfix);
                    sourceMastRow[numFieldName] = number.no;
                    sourceMastRow["Pfix"] = number.pPfix;
                    sourceMastRow["Vcno"] = number.vcNo;
                    sourceMastRow["Sfix"] = number.sPfix;
                }
            }
            else
            {
                sourceMastRow[numFieldName] = sourceMastRow["Pfix"].ToString().Trim() +
                                              sourceMastRow["Vcno"].ToString().Trim() +
                                              sourceMastRow["Sfix"].ToString().Trim();
            }
        }

        /// <summary>
        /// Always reserves a number, whatever NoEntryType holds, and uses the caller's NoMast id
        /// instead of the row's. The prefix lookups here pass no transaction. Pfix, Vcno and Sfix
        /// are written back only when the row has a Vcno column, and then Pfix and Sfix columns are
        /// needed too.
        /// </summary>
        public void createNewTransactionAutoNumberOnly(DataRow sourceMastRow, string strNomastID, string numFieldName, string dtFieldName, IDbTransaction tran, DataBase database)
        {
            LocDB locDB = new LocDB(_loginModel);
            string locId = sourceMastRow["LOCID"].ToString();
            string secId = sourceMastRow["SECID"].ToString();
            string strlocPfix = locDB.getBrPfix(locId);
            string strsecPfix = locDB.getBrPfix(secId);
            DateTime dt = DateTime.Parse(sourceMastRow[dtFieldName].ToString());
            NomastDB nomastdb = new NomastDB(_loginModel);
            Number number = nomastdb.newBillNo(strNomastID, locId, secId, strlocPfix, strsecPfix, dt, tran, database);
            sourceMastRow[numFieldName] = number.no;
            if (sourceMastRow.Table.Columns.Contains("Vcno"))
            {
                sourceMastRow["Vcno"] = number.vcNo;
                sourceMastRow["Pfix"] = number.pPfix;
                sourceMastRow["Sfix"] = number.sPfix;
            }
        }

        /// <summary>
        /// Auto-numbers an account row when NoEntryType is 0 and IsfromCenter is 0 or NULL, but
        /// only while Vcno is present and 0; the row's Pfix goes to the procedure as AddSq.
        /// Otherwise the typed Pfix, Vcno and Sfix are formatted without reserving, with a NULL
        /// Vcno taken as 0. Returns null when the automatic path finds Vcno NULL or already set.
        /// </summary>
        public Number createNewAccountNumber(DataRow acMastRow, IDbTransaction tran, DataBase database)
        {
            LocDB locDB = new LocDB(_loginModel);
            string strlocPfix = string.Empty;
            string strsecPfix = locDB.getBrPfix(acMastRow["SECID"].ToString());
            string strNomastID = acMastRow["NomastId"].ToString();
            string strAcParentID = acMastRow["AcParentId"].ToString();
            string strPfix = acMastRow["Pfix"].ToString();
            int iNoEntryType = int.Parse(acMastRow["NoEntryType"].ToString());
            int iIsfromCenter = acMastRow.IsNull("IsfromCenter") ? 0 : int.Parse(acMastRow["IsfromCenter"].ToString());
            Number number = null;
            if (iNoEntryType == 0 && iIsfromCenter == 0)
            {
                if (!acMastRow.IsNull("Vcno") && int.Parse(acMastRow["Vcno"].ToString()) == 0)
                {
                    strlocPfix = locDB.getBrPfix(acMastRow["LOCID"].ToString());
                    number = newAcNo(strNomastID, strAcParentID, acMastRow["LOCID"].ToString(), acMastRow["SECID"].ToString(),
                                                  strlocPfix, strsecPfix, tran, database, strPfix);
                    acMastRow["pfix"] = number.pPfix;
                    acMastRow["vcno"] = number.vcNo;
                    acMastRow["sfix"] = number.sPfix;
                    acMastRow["Pzero"] = number.pZero;
                    acMastRow["Account"] = number.no;
                    acMastRow["AccountK"] = number.shortAc;
                }
            }
            else
            {
                if (iIsfromCenter == 1)
                {
                    // Rows with IsfromCenter 1 take their location prefix from NOLOCID instead of
                    // LOCID.
                    strlocPfix = locDB.getBrPfix(acMastRow["NOLOCID"].ToString());
                }
                else
                {
                    strlocPfix = locDB.getBrPfix(acMastRow["LOCID"].ToString());
                }
                string mPfix = (acMastRow["Pfix"] == DBNull.Value) ? string.Empty : acMastRow["Pfix"].ToString();
                int mVcno = (acMastRow["Vcno"] == DBNull.Value) ? 0 : int.Parse(acMastRow["Vcno"].ToString());
                string mSfix = (acMastRow["Sfix"] == DBNull.Value) ? string.Empty : acMastRow["Sfix"].ToString();
                number = newAcNoByManual(strNomastID, strAcParentID, strlocPfix, strsecPfix, mPfix.Trim(), mVcno, mSfix.Trim());
                acMastRow["Pzero"] = number.pZero;
                acMastRow["Account"] = number.no;
                acMastRow["AccountK"] = number.shortAc;
            }
            return number;
        }

        /// <summary>
        /// Same choice as createNewAccountNumber for any master row: numFieldName receives the
        /// formatted number, and parentIdFieldName, when given, names the column whose value
        /// selects the account head prefix. IsfromCenter is read only if that column exists. In the
        /// manual path a NULL Vcno becomes 1 here, not 0, and Pfix and Sfix are passed untrimmed.
        /// </summary>
        public Number createNewCommonAccountNumber(DataRow sourceMastRow, IDbTransaction tran, DataBase database, string numFieldName, string parentIdFieldName)
        {
            LocDB locDB = new LocDB(_loginModel);
            string locId = sourceMastRow["LOCID"].ToString();
            string secId = sourceMastRow["SECID"].ToString();
            string strlocPfix = string.Empty;
            string strsecPfix = locDB.getBrPfix(sourceMastRow["SECID"].ToString());
            string nomastId = sourceMastRow["NomastId"].ToString();
            string parentId = ((parentIdFieldName != null) && (parentIdFieldName != string.Empty)) ? sourceMastRow[parentIdFieldName].ToString() : string.Empty;
            int noEntryType = int.Parse(sourceMastRow["NoEntryType"].ToString());
            int iIsfromCenter = 0;
            if (sourceMastRow.Table.Columns.Contains("IsfromCenter"))
            {
                iIsfromCenter = sourceMastRow.IsNull("IsfromCenter") ? 0 : int.Parse(sourceMastRow["IsfromCenter"].ToString());
            }
            Number number = null;
            if (noEntryType == 0 && iIsfromCenter == 0)
            {
                if (!sourceMastRow.IsNull("Vcno") && int.Parse(sourceMastRow["Vcno"].ToString()) == 0)
                {
                    strlocPfix = locDB.getBrPfix(sourceMastRow["LOCID"].ToString());
                    number = newAcNo(nomastId, parentId, locId, secId,
                                                strlocPfix, strsecPfix, tran, database);
                    sourceMastRow["pfix"] = number.pPfix;
                    sourceMastRow["Pzero"] = number.pZero;
                    sourceMastRow["vcno"] = number.vcNo;
                    sourceMastRow["sfix"] = number.sPfix;
                    sourceMastRow[numFieldName] = number.no;
                }
            }
            else
            {
                if (iIsfromCenter == 1)
                {
                    strlocPfix = locDB.getBrPfix(sourceMastRow["NOLOCID"].ToString());
                }
                else
                {
                    strlocPfix = locDB.getBrPfix(sourceMastRow["LOCID"].ToString());
                }
                string mPfix = (sourceMastRow["Pfix"] == DBNull.Value) ? string.Empty : sourceMastRow["Pfix"].ToString();
                int mVcno = (sourceMastRow["Vcno"] == DBNull.Value) ? 1 : int.Parse(sourceMastRow["Vcno"].ToString());
                string mSfix = (sourceMastRow["Sfix"] == DBNull.Value) ? string.Empty : sourceMastRow["Sfix"].ToString();
                number = newAcNoByManual(nomastId, parentId, strlocPfix, strsecPfix, mPfix, mVcno, mSfix);
                sourceMastRow["Pzero"] = number.pZero;
                sourceMastRow[numFieldName] = number.no;
            }
            return number;
        }

        /// <summary>
        /// With a non-empty Account, fails when an AcMast row under the same AcParentId already has
        /// the cleaned account text: any hit blocks a new entry, while an edit is blocked only when
        /// the hit has a different AcmastId. A VcNo of 0 also fails. An empty Account passes with
        /// no checks.
        /// </summary>
        public bool validateDuplicateAccountNumber(DataRow acMastRow, EntryEnum entry, IDbTransaction tran, DataBase dataBase)
        {
            bool isSave = true;
            if (acMastRow["Account"].ToString() != string.Empty)
            {
                string id = getAcmastIDByAccountNumber(acMastRow["AcParentId"].ToString(), Utility.CleanString(acMastRow["Account"].ToString()), tran, dataBase);
                if ((id != null) && (id != string.Empty))
                {
                    if (entry == EntryEnum.New)
                    {
                        isSave = false;
                    }
                    else
                      if (id != acMastRow["AcmastId"].ToString())
                        isSave = false;
                }
                if (acMastRow["VcNo"] == null ||
                    int.Parse(acMastRow["VcNo"].ToString())==0)
                {
                    isSave = false;
                }
            }
            return isSave;
        }

        /// <summary>
        /// Runs on tran, so accounts added earlier in the same transaction are found.
        /// validateDuplicateAccountNumber passes accountNo through Utility.CleanString before
        /// calling.
        /// </summary>
        private string getAcmastIDByAccountNumber(string acParentId, string accountNo, IDbTransaction tran, DataBase dataBase)
        {
            string id;
            string strSql = "SELECT Acmast.AcMastId" +
                            " from AcMast " + Settings.dbNoLockString + " where AcMast.AcparentId" +
                                    " ='" + sqlValue(acParentId) + "' AND " +
                                     " AcMast.Account" + " ='" + accountNo + "'";
            id = (string)dataBase.ExecuteScalar(tran, CommandType.Text, strSql);
            return id;
        }

        /// <summary>
        /// The NoConfig row with the latest dt wins; if the call gives null, the cast returns null.
        /// </summary>
        public string getLatestConfigMastIdByNomastid(string strNoMastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strnoconfigid;
            string strSql = "select top 1  noconfigid from noconfig " + Settings.dbNoLockString + " where nomastid = '" + sqlValue(strNoMastID) + "' order by dt desc ";
            using (IDbConnection conn = dataBase.GetConnection())
            {
                strnoconfigid = (string)dataBase.ExecuteScalar(conn, CommandType.Text, strSql);
            }
            return strnoconfigid;
        }

        /// <summary>
        /// Returns "0" when there is no notran row or LastNo is NULL or empty, so the caller always
        /// gets text.
        /// </summary>
        public string getLatestNobyNoConfigID(string strNoConfigID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            object lastno;
            string strSql = "SELECT lastno from notran  " + Settings.dbNoLockString + " where   noconfigid = '" + sqlValue(strNoConfigID) + "'";
            using (IDbConnection conn = dataBase.GetConnection())
            {
                lastno = dataBase.ExecuteScalar(conn, CommandType.Text, strSql);
            }
            if ((lastno == null) || (lastno == DBNull.Value) || (lastno.ToString() == string.Empty))
            {
                return "0";
            }
            else
            {
                return lastno.ToString();
            }
        }

        /// <summary>
        /// Returns an empty string when there is no NoMast row or its NoMastType is NULL or empty.
        /// </summary>
        private string getnomasttypeByNoMastID(string strNoMAstID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            object lastno;
            string strSql = "SELECT nomasttype from Nomast  " + Settings.dbNoLockString + " where   nomastid = '" + sqlValue(strNoMAstID) + "'";
            using (IDbConnection conn = dataBase.GetConnection())
            {
                lastno = dataBase.ExecuteScalar(conn, CommandType.Text, strSql);
            }
            if ((lastno == null) || (lastno == DBNull.Value) || (lastno.ToString() == string.Empty))
            {
                return "";
            }
            else
            {
                return lastno.ToString();
            }
        }

        /// <summary>
        /// Reserves for the login's active location and section with no account head and empty
        /// location and section prefixes, so mask elements for those prefixes receive empty text.
        /// </summary>
        public Number newAcNo(string nomastId, string AddSq, IDbTransaction tran)
        {
            DataBase dataBase = new DataBase(_loginModel);
            return newAcNo(nomastId, "", _loginModel.ActiveLocId, _loginModel.ActiveSecId, "", "", tran, dataBase, AddSq);
        }
    }
}
