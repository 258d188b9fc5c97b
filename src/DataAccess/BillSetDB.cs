/*
 * Reads and writes bill-type settings held in Allmast, AllList, BillTypeSet, Tradeconfig, TermMast
 * and related tables. post saves one Allmast record together with its AllList rows inside a single
 * ReadCommitted transaction, handing that transaction to AllmastDB and DataBase helpers. Each of
 * the other public methods builds one SQL text, runs it on a fresh connection from a new DataBase
 * and returns a scalar, a DataSet or a BillItem. Most of them filter on an id string quoted
 * through escapeSql. getLicenceValidationRequired is the only method that can run on a connection
 * the caller owns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Common;
using Common.Model;

namespace DataAccess
{
    public class BillSetDB
    {
        /// <summary>
        /// Login context passed to every DataBase, AllmastDB, ControlDB and TranDB created in this
        /// class; it is set once by the constructor.
        /// </summary>
        LoginModel _loginModel { get; set; }
        public BillSetDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles each single quote so the value fits inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil. A null input returns null, and string concatenation then renders it as
        /// nothing, giving ''.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Saves the bill-type master in ds for a New, Modify or Delete entry and returns true once
        /// the transaction commits. A duplicate name or any other failure leaves as an exception.
        /// Only row 0 of Allmast and LogMast is read, so ds carries one master record.
        /// </summary>
        public bool post(BillSetDS ds, EntryEnum entry)
        {
            DataBase dataBase = new DataBase(_loginModel);
            AllmastDB allMastDB = new AllmastDB(_loginModel);
            IDbTransaction trans = null;
            try
            {
                AllListDS allListDS = new AllListDS();
                // New entries get their TNo from TranDB before prepareDsForUpdation and the
                // tracking step run, so every later step sees the final number.
                if (entry == EntryEnum.New)
                {
                    replanceTranNo(ds);
                }
                dataBase.prepareDsForUpdation(ds, "Allmast", entry);
                using (IDbConnection conn = dataBase.GetConnection())
                {
                    // Everything from the duplicate check to both table writes shares this
                    // transaction. If any step throws before Commit, the finally block disposes it
                    // without committing.
                    trans = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                    // Runs inside the transaction against row 0 of Allmast, so the check and the
                    // writes see the same transactional view.
                    if (allMastDB.validateDuplicateName(ds.Tables["Allmast"].Rows[0], entry, trans, dataBase) == false)
                    {
                        throw new Exception("DUPLICATE NAME");
                    }

                    // Adding Track columns
                    dataBase.TrackUpdate(ds, entry, trans, "Allmast", "AllmastId");

                    // New builds AllList rows from the master. Modify loads the existing AllList
                    // rows for this AllmastId, passes them to deleteAllList's row deletion, and
                    // then appends freshly built rows to the same allListDS. Delete only loads and
                    // deletes. deleteAllList reads through its own connection, not through trans.
                    switch (entry)
                    {
                        case EntryEnum.New:
                            allMastDB.prepareAllList(ds.Tables["Allmast"], allListDS);
                            break;
                        case EntryEnum.Modify:
                            deleteAllList(ds.Tables["Allmast"].Rows[0]["AllmastId"].ToString(), allListDS);
                            allMastDB.prepareAllList(ds.Tables["Allmast"], allListDS);
                            break;
                        case EntryEnum.Delete:
                            deleteAllList(ds.Tables["Allmast"].Rows[0]["AllmastId"].ToString(), allListDS);
                            break;
                    }

                    // The log entry's description is the master's Name.
                    ds.Tables["LogMast"].Rows[0]["LogDesc"] = ds.Tables["Allmast"].Rows[0]["Name"];
                    // Unlike ds, allListDS never goes through prepareDsForUpdation. This extended
                    // property travels with it into UpdateDataset and UpdateDataForHO.
                    allListDS.ExtendedProperties.Add("PrepareDSForUpdation", true);

                    // AllList is written before AllMast. Both tables go through UpdateDataset and
                    // then UpdateDataForHO, with the same entry and transaction.
                    dataBase.UpdateDataset(allListDS, entry, trans, "AllList", "AllListId");
                    dataBase.UpdateDataForHO(allListDS, entry, trans, "AllList", "AllListId");

                    dataBase.UpdateDataset(ds, entry, trans, "AllMast", "AllMastId");
                    dataBase.UpdateDataForHO(ds, entry, trans, "AllMast", "AllMastId");

                    trans.Commit();
                    return true;
                }
            }
            catch (Exception ex1)
            {
                throw ex1;
            }
            finally
            {
                // trans is still null when a step before BeginTransaction throws, such as
                // replanceTranNo or prepareDsForUpdation.
                if (trans != null)
                {
                    trans.Dispose();
                }
            }
        }

        /// <summary>
        /// Fills ds with the records keyed by AllMastId through a connection that is disposed right
        /// after the fill.
        /// </summary>
        public void fillByID(BillSetDS ds, string allMastId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                dataBase.FillDatasetByID(ds, conn, "AllMastId", allMastId);
            }
        }

        /// <summary>
        /// Overwrites TNo on row 0 with a number from TranDB. The table is looked up as AllMast
        /// here and as Allmast elsewhere. DataTableCollection falls back to a case-insensitive
        /// match, so both names reach the same table.
        /// </summary>
        private void replanceTranNo(BillSetDS ds)
        {
            string strtrnno = TranDB.getTranNo(_loginModel);
            DataRow dr = ds.Tables["AllMast"].Rows[0];
            dr["TNo"] = strtrnno;
        }

        /// <summary>
        /// Builds one AllList row for the master's direct parent and one for each ancestor above
        /// it. For example, if master M has parent P1 and P1's parent is P2, the rows are (M, P1,
        /// Slno 1) and (M, P2, Slno 2). The walk stops when getParentById returns empty for P2.
        /// </summary>
        private void prepareAllList(BillSetDS ds, AllListDS allListDS)
        {
            int slno = 1;
            DataTable _allListTable = allListDS.Tables["AllList"];
            DataRow _myNewRow;

            _myNewRow = _allListTable.NewRow();
            // Edt is parsed from the string form of the master's value, and this one date is
            // stamped on every row built here.
            DateTime entryDate = DateTime.Parse(ds.Tables["Allmast"].Rows[0]["Edt"].ToString());

            ControlDB controlDB = new ControlDB(_loginModel);
            // Every row, including each one added in the loop, draws its own new primary id from
            // ControlDB.
            _myNewRow["AllListId"] = controlDB.NewPrimaryId("AllList");
            _myNewRow["AllParentId"] = ds.Tables["Allmast"].Rows[0]["AllParentId"];
            _myNewRow["AllMastId"] = ds.Tables["Allmast"].Rows[0]["AllmastId"];
            _myNewRow["Tno"] = ds.Tables["Allmast"].Rows[0]["Tno"];
            _myNewRow["Slno"] = slno;
            _myNewRow["T"] = 0;
            _myNewRow["R"] = 0;
            _myNewRow["LocId"] = ds.Tables["Allmast"].Rows[0]["LocId"];
            _myNewRow["Edt"] = entryDate;
            _allListTable.Rows.Add(_myNewRow);

            string parentId = getParentById(ds.Tables["Allmast"].Rows[0]["AllParentId"].ToString());
            string allmastId = ds.Tables["Allmast"].Rows[0]["AllmastId"].ToString();
            // getParentById returns empty both when no Allmast row with R=0 matches and when
            // AllParentId is null, because DBNull.ToString() is empty. Either case ends the walk.
            while (parentId != string.Empty)
            {
                slno += 1;
                _myNewRow = _allListTable.NewRow();
                _myNewRow["AllListId"] = controlDB.NewPrimaryId("AllList");
                _myNewRow["LocId"] = ds.Tables["Allmast"].Rows[0]["LocId"];
                _myNewRow["Tno"] = ds.Tables["AllMast"].Rows[0]["Tno"];
                _myNewRow["AllParentId"] = parentId;
                _myNewRow["AllMastId"] = allmastId;
                _myNewRow["Slno"] = slno;
                _myNewRow["R"] = 0;
                _myNewRow["T"] = 0;
                _myNewRow["Edt"] = entryDate;
                _allListTable.Rows.Add(_myNewRow);
                parentId = getParentById(parentId);
            }
        }

        /// <summary>
        /// Loads the master's current AllList rows into allListDS through a separate connection. It
        /// then hands the AllList table to SmUtils.TableHelper.deleteRows, so the rows stay in the
        /// dataset for the later update calls.
        /// </summary>
        private void deleteAllList(string allmastId, AllListDS allListDS)
        {
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                dataBase.FillDatasetByID(allListDS, conn, "AllMastId", allmastId);
            }
            SmUtils.TableHelper.deleteRows(allListDS.Tables["AllList"]);
        }

        /// <summary>
        /// Returns the AllParentId of the Allmast row with the given id and R=0. A null scalar
        /// becomes string.Empty, which prepareAllList uses as its stop signal.
        /// </summary>
        private string getParentById(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            
            string cmdText = "SELECT Allmast.AllParentId FROM Allmast "+ Settings.dbNoLockString +
                " where Allmast.R=0 AND Allmast.AllMastId='" + escapeSql(allmastID)+ "'";

            object returnValue;

            using (IDbConnection conn = dataBase.GetConnection())
            {
                returnValue = dataBase.ExecuteScalar(conn, CommandType.Text, cmdText);
            }
            return returnValue == null ? string.Empty : returnValue.ToString();
        }

        /// <summary>
        /// Looks up vatHead for a bill type and tax rate. taxRate is appended with double's default
        /// ToString rather than quoted. The `as String` cast returns null, not empty, when there is
        /// no row or the value is DBNull or a non-string.
        /// </summary>
        public string getVatHeadId(double taxRate, string billType)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string cmdText = " SELECT Tradeconfig.vatHead " +
                                " FROM Tradeconfig " + Settings.dbNoLockString +
                                " WHERE Tradeconfig.R = 0 AND Tradeconfig.T = 0 " +
                                " AND Tradeconfig.AllMastId = '" + escapeSql(billType) + "' " +
                                " AND Tradeconfig.TaxRate = " +taxRate+" ";

            string AcmastId;

            using (IDbConnection conn = dataBase.GetConnection())
            {
                AcmastId = dataBase.ExecuteScalar(conn, CommandType.Text, cmdText) as String;
            }
            return AcmastId;
        }

        /// <summary>
        /// Returns TradeHeadTypeId for the bill type, or string.Empty when the scalar is null.
        /// </summary>
        public string getTradeHeadTypeByBilltype(string allMastId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string cmdText = "SELECT BillTypeSet.TradeHeadTypeId FROM BillTypeSet "+Settings.dbNoLockString+" "+
                                                      " WHERE (BillTypeSet.T = 0) AND (BillTypeSet.R = 0)" +
                                                      " AND BillTypeSet.AllMastId = '" + escapeSql(allMastId) + "'";

            object returnValue;

            using (IDbConnection conn = dataBase.GetConnection())
            {
                returnValue = dataBase.ExecuteScalar(conn, CommandType.Text, cmdText);
            }
            return returnValue == null ? string.Empty : returnValue.ToString();
        }

        /// <summary>
        /// Same lookup shape as getTradeHeadTypeByBilltype, returning BillTypeSet.AcmastId, or
        /// string.Empty when the scalar is null.
        /// </summary>
        public string getAcmastIdByBilltype(string allmastId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string cmdText = "SELECT BillTypeSet.AcmastId FROM BillTypeSet "+Settings.dbNoLockString+" "+
                                                      " WHERE (BillTypeSet.T = 0) AND (BillTypeSet.R = 0) " +
                                                      " AND  BillTypeSet.AllMastId = '" + escapeSql(allmastId) + "'";

            object returnValue;

            using (IDbConnection conn = dataBase.GetConnection())
            {
                returnValue = dataBase.ExecuteScalar(conn, CommandType.Text, cmdText);
            }
            return returnValue == null ? string.Empty : returnValue.ToString();
        }

        /// <summary>
        /// Returns the party account columns, including IsFixedParty, in a DataSet. A bill type
        /// with no matching row yields an empty table, not null.
        /// </summary>
        public DataSet getPartyAccountByBilltype(string allmastId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string cmdText = "SELECT AcmastId, AcSubId, AcHeadId,IsFixedParty FROM BillTypeSet " + Settings.dbNoLockString + " " +
                                                      " WHERE BillTypeSet.T = 0 AND BillTypeSet.R = 0" +
                                                      " AND BillTypeSet.AllMastId = '" + escapeSql(allmastId) + "'";

            DataSet ds;

            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }
            return ds;
        }

        /// <summary>
        /// Fills a BillItem with the trade head, trade sub and VAT head ids from the first
        /// Tradeconfig row matching the bill type and tax rate. Any further matching rows are
        /// ignored.
        /// </summary>
        public BillItem getTradeConfigItAcmastId(string billType,double taxRate)
        {
            DataBase dataBase = new DataBase(_loginModel);
            BillItem result = new BillItem();
            string cmdText = " SELECT Tradeconfig.TradeHeadId,Tradeconfig.TradeSubId,Tradeconfig.VatHeadId " +
                                " FROM Tradeconfig " + Settings.dbNoLockString + " " +
                                                      " WHERE Tradeconfig.R = 0 AND Tradeconfig.T = 0 " +
                                                      " AND Tradeconfig.AllMastId = '" + escapeSql(billType) + "' " +
                                                      " AND Tradeconfig.TaxRate = " + taxRate + " ";

            DataSet ds;

            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }

            // Assumes a non-null result has at least one table. When there are zero rows, all
            // three ids are set to string.Empty.
            if (ds != null && ds.Tables[0].Rows.Count != 0)
            {
                result.acmastID = ds.Tables[0].Rows[0]["TradeHeadId"].ToString();
                // TradeSubId maps DBNull to empty explicitly. TradeHeadId and VatHeadId reach the
                // same empty result for DBNull through ToString.
                result.acsubID = ds.Tables[0].Rows[0]["TradeSubId"]==DBNull.Value?string.Empty: ds.Tables[0].Rows[0]["TradeSubId"].ToString();
                result.vatAcmastID = ds.Tables[0].Rows[0]["VatHeadId"].ToString();
            }
            else
            {
                result.acmastID = string.Empty;
                result.acsubID = string.Empty;
                result.vatAcmastID = string.Empty;                
            }
            return result;
        }

        /// <summary>
        /// Returns the bill type's term definitions in slno order, so callers get them in their
        /// configured sequence.
        /// </summary>
        public DataSet getTermConfigByAllmastId(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds;
            string cmdText = @" SELECT TermMast.Percentage, TermMast.Amount, TermMast.TermTypeId, " +
                              " TermMast.AcMastId, TermMast.AcheadId,TermMast.AcSubId, TermMast.VatClassId ,TermMast.RoundoffType " +
                              " FROM TermMast " + Settings.dbNoLockString + " " +
                              " WHERE (R = 0) AND (T = 0) " +
                              " AND allmastId = '" + escapeSql(allmastID) + "' ORDER BY slno ";

            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }
            return ds;
        }

        /// <summary>
        /// Inner join keeps only terms whose AcSubId matches an AcMast row with R=0 and T=0. Each
        /// term contributes its sub account's Account and Name.
        /// </summary>
        public DataSet getSubNoValuelistAllMastId(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string cmdText = "SELECT TermMast.AcSubId,TermMast.AcheadId,AcMast.Account,AcMast.Name FROM TermMast " + Settings.dbNoLockString + " "+
                                                      " INNER JOIN  AcMast "+Settings.dbNoLockString+" " +
                                                      " ON TermMast.AcSubId = AcMast.AcMastId " +
                                                      " WHERE TermMast.R = 0 AND TermMast.T = 0 " +
                                                      " AND AcMast.R = 0 AND AcMast.T = 0 " +
                                                      " AND  TermMast.allmastId = '" + escapeSql(allmastID) + "'";

            DataSet ds;

            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }
            return ds;
        }

        /// <summary>
        /// Tradeconfig's sub and head ids are aliased to AcSubId and AcHeadId. This gives the
        /// result the same column names as getSubNoValuelistAllMastId.
        /// </summary>
        public DataSet getTradeConfigSubNoListByAllMastId(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string cmdText = "SELECT Tradeconfig.TradeSubId AS AcSubId,Tradeconfig.TradeHeadId AS AcHeadId, AcMast.Account,AcMast.Name " +
                               " FROM Tradeconfig " + Settings.dbNoLockString + " " +
                               " INNER JOIN AcMast " + Settings.dbNoLockString + " " +
                               " ON Tradeconfig.TradeSubId = AcMast.AcMastId " +
                               " WHERE Tradeconfig.AllMastId ='" + escapeSql(allmastID) + "' AND (Tradeconfig.R = 0) AND (Tradeconfig.T = 0) " +
                               " AND (AcMast.R = 0) AND (AcMast.T = 0)";
            DataSet ds;
            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }
            return ds;
        }

        /// <summary>
        /// Returns RoundOfftype as a decimal. A null or DBNull scalar gives zero; otherwise the
        /// value's string form is parsed with decimal.Parse.
        /// </summary>
        public decimal getRoundOfftype(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            object returnValue;

            string cmdText = "SELECT BillTypeSet.RoundOfftype FROM BillTypeSet " + Settings.dbNoLockString + " " +
                               " WHERE BillTypeSet.R = 0 AND BillTypeSet.T = 0 " +
                               " AND BillTypeSet.AllMastId = '" + escapeSql(allmastID) + "'";

            using (IDbConnection conn = dataBase.GetConnection())
            {
                returnValue = dataBase.ExecuteScalar(conn, CommandType.Text, cmdText);
            }
            return (returnValue == null || returnValue == DBNull.Value) ? decimal.Zero : decimal.Parse(returnValue.ToString());

        }

        /// <summary>
        /// Returns every BillTypeSet column plus the owning Allmast's SecId. The inner join drops
        /// the row when the Allmast record does not match T=0 and R=0.
        /// </summary>
        public DataSet getBillFeaturesByID(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds;

            string cmdText = "SELECT BillTypeSet.*, AllMast.SecId FROM BillTypeSet " + Settings.dbNoLockString + " " +
                               " INNER JOIN Allmast " + Settings.dbNoLockString + " " +
                               " ON BillTypeSet.AllMastId = AllMast.AllMastId AND Allmast.T = 0 AND Allmast.R = 0 " +
                               " WHERE (BillTypeSet.T = 0) AND (BillTypeSet.R = 0)" +
                               " AND BillTypeSet.AllMastId = '" + escapeSql(allmastID) + "'";

            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }
            return ds;
        }
        /// <summary>
        /// Returns IsLineNar parsed as an int, or 0 when the scalar is null.
        /// </summary>
        public int getLineNarYN(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            object returnValue;

            string cmdText = "SELECT  BillTypeSet.IsLineNar FROM BillTypeSet " + Settings.dbNoLockString + " " +
                               " WHERE (BillTypeSet.T = 0) AND (BillTypeSet.R = 0) " +
                               " AND BillTypeSet.AllMastId = '" + escapeSql(allmastID) + "'";

            using (IDbConnection conn = dataBase.GetConnection())
            {
                returnValue = dataBase.ExecuteScalar(conn, CommandType.Text, cmdText);
            }
            return returnValue == null ? 0 : int.Parse(returnValue.ToString());

        }

        /// <summary>
        /// Returns both price list ids, PricelistId and GwnPriceLstId, for the bill type.
        /// </summary>
        public DataSet getPriceIdList(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds;

            string cmdText = "SELECT BillTypeSet.PricelistId,GwnPriceLstId FROM BillTypeSet " + Settings.dbNoLockString + " " +
                               " WHERE (BillTypeSet.T = 0) AND (BillTypeSet.R = 0)" +
                               " AND BillTypeSet.AllMastId = '" + escapeSql(allmastID) + "'";

            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }
            return ds;
        }

        /// <summary>
        /// Returns hierarchy and type columns of one Allmast row. Only R=0 is filtered, so rows
        /// with any T value are included.
        /// </summary>
        public DataSet getentityproperty(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds;

            string cmdText = "SELECT AllMast.AllParentId,AllMast.AllActId, AllMast.AllSuperId, AllMast.EntityId, AllMast.NoMastId,Allmast.Type,Allmast.mid " +
                               " FROM AllMast " + Settings.dbNoLockString + " " +
                               " WHERE (R = 0)  AND AllMast.AllMastId='" + escapeSql(allmastID) + "'";

            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }
            return ds;

        }

        /// <summary>
        /// Lists the FieldName entries configured in Billmeta for this bill type.
        /// </summary>
        public DataSet getFieldConfigartion(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds;
            string cmdText = "SELECT FieldName FROM Billmeta " + Settings.dbNoLockString + " " +
                             " WHERE (R = 0) AND (T = 0) AND "+                             
                             " AllmastId = '" + escapeSql(allmastID) + "'";
            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }
            return ds;
        }

        /// <summary>
        /// Returns BillTypeSet.TradeId for the bill type, or string.Empty when the scalar is null.
        /// </summary>
        public string getBillTypeAcmastId(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            object returnValue;
            string cmdText = "SELECT TradeId FROM BillTypeSet " + Settings.dbNoLockString + " " +
                               " WHERE (R = 0) AND (T = 0) " +
                               " AND AllmastId ='" + escapeSql(allmastID) + "'";

            using (IDbConnection conn = dataBase.GetConnection())
            {
                returnValue = dataBase.ExecuteScalar(conn, CommandType.Text, cmdText);
            }
            return returnValue == null ? string.Empty : returnValue.ToString();

        }

        /// <summary>
        /// Returns OverRide parsed as an int, or 0 when the scalar is null.
        /// </summary>
        public int getOverride(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            object returnValue;
            string cmdText = "Select OverRide FROM BillTypeSet " + Settings.dbNoLockString + " " +
                               " WHERE (R = 0) AND (T = 0) " +
                               " AND AllmastId ='" + escapeSql(allmastID) + "'";

            using (IDbConnection conn = dataBase.GetConnection())
            {
                returnValue = dataBase.ExecuteScalar(conn, CommandType.Text, cmdText);
            }
            return returnValue == null ? 0 : int.Parse(returnValue.ToString());
        }

        /// <summary>
        /// Resolves the report layout id in three steps. It takes BillTypeSet's own RepXLayoutId;
        /// if that is null, it takes the BillRepXLayout row for the login's location; if that is
        /// also null, it takes the row whose RepLocId is '#ALL'. For example, a null own id, no
        /// location row and an '#ALL' row with L5 gives L5. This query uses a literal WITH(NOLOCK)
        /// rather than Settings.dbNoLockString.
        /// </summary>
        public DataSet getById(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string cmdText = " select billtypeset.*, " +
                            " case when billtypeset.RepXLayoutId is null  " +
                                "    then case when LocRep.RepXLayoutId is null  " +
                                "     then AllRep.RepXLayoutId " +
                                 "    else LocRep.RepXLayoutId  End " +
                                " else billtypeset.RepXLayoutId end as RepXLayoutId1 from billtypeset " + " WITH(NOLOCK) " + " " +
                            " left join BillRepXLayout LocRep on BillTypeSet.AllMastId = LocRep.AllMastId and LocRep.R=0 and LocRep.RepLocId='" + _loginModel.LocModel.locationID + "' " +
                            " left join BillRepXLayout AllRep on BillTypeSet.AllMastId = AllRep.AllMastId and AllRep.R=0 and AllRep.RepLocId='#ALL' " +
                            " where billtypeset.R=0 and billtypeset.allmastid = '" + escapeSql(allmastID) + "'";

            DataSet ds;
            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }

            //For Setting Report Xml Id
            ds.Tables[0].Columns.Remove("RepXLayoutId");
            // The original column is removed first so the resolved value can take its name.
            // Callers then read RepXLayoutId as the resolved id.
            ds.Tables[0].Columns["RepXLayoutId1"].ColumnName = "RepXLayoutId";
            return ds;
        }

        /// <summary>
        /// Sets LayoutType to 1, Edt to the server's getdate() and RepName on the BillTypeSet row.
        /// The row is matched by BillTypeSetId, not AllMastId. Zero matching rows produce no error.
        /// </summary>
        public void updateLocalDevLayout(string strBillSetId, string strLayoutName)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string cmdText = " UPDATE BillTypeSet set LayoutType=1, Edt=getdate(), RepName='"+ escapeSql(strLayoutName) +"'" +
                            " WHERE R=0 and T=0 and BillTypeSetId = '" + escapeSql(strBillSetId) + "'";

            using (IDbConnection conn = dataBase.GetConnection())
            {
                dataBase.ExecuteNonQuery(conn, CommandType.Text, cmdText);
            }
        }
        /// <summary>
        /// Fills the caller's DataSet into the table named tblName instead of returning a new
        /// DataSet. It loads two layout column sets, unsuffixed and suffixed with 1, plus OverRide,
        /// isPrg and MethodName.
        /// </summary>
        public void fillDSByID(string allmastID, DataSet FillableDS, string tblName)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string cmdText = "SELECT Repname,reptitle " +
                             ",reportWidth,ReportHight,LMargin,RMargin, TMargin,BMargin" +
                             ",Repname1,reptitle1 " +
                             ",reportWidth1,ReportHight1,LMargin1,RMargin1, TMargin1,BMargin1,OverRide,isPrg,MethodName " +
                             " from billtypeset "+ Settings.dbNoLockString + " " +
                                " where  r=0 and allmastid = '" + escapeSql(allmastID) + "'";
            using (IDbConnection conn = dataBase.GetConnection())
            {
                dataBase.FillDataset(conn, CommandType.Text, cmdText, FillableDS, new string[] { tblName });
            }
        }

        /// <summary>
        /// Returns the Allmast Pfix for the id. Null and DBNull both become string.Empty.
        /// </summary>
        public string getVcPfix(string allmastId)
        {
            string cmdString = "SELECT Pfix FROM AllMast " + Settings.dbNoLockString + " " +
                               " WHERE R = 0 AND Allmastid ='" + escapeSql(allmastId) + "'";

            object returnValue;
            DataBase dataBase = new DataBase(_loginModel);

            using (IDbConnection conn = dataBase.GetConnection())
            {
                returnValue = dataBase.ExecuteScalar(conn, CommandType.Text, cmdString);
            }

            return (returnValue == null || returnValue == DBNull.Value) ? string.Empty : returnValue.ToString();
        }
        /// <summary>
        /// Returns the same columns as getBillFeaturesByID, but with the Allmast filters in WHERE
        /// and no lock hint on Allmast.
        /// </summary>
        public DataSet getBillSetProperties(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds;
            string cmdText = "SELECT BillTypeSet.*,Allmast.SecId " +
                               " FROM BillTypeSet " + Settings.dbNoLockString + " " +
                               " INNER JOIN Allmast ON BillTypeSet.ALLMASTID = ALLMAST.ALlmastid " +
                               " WHERE Allmast.R = 0 AND Allmast.T = 0 AND BillTypeSet.R = 0 AND BillTypeSet.T = 0 " +
                               " AND BillTypeSet.AllMastId ='" + escapeSql(allmastID) + "'";

            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }
            return ds;

        }

        /// <summary>
        /// No R or T filter is applied here. A null scalar becomes 0 through ??, and the result is
        /// unboxed as int. Only the value 1 gives true; for example, 0 or 2 gives false.
        /// </summary>
        public bool isLockAfterPrint(string allmastID)
        {
            string cmdString = "SELECT LockAfterPrint FROM BillTypeSet " + Settings.dbNoLockString + " " +
                               " WHERE AllmastID = '" + escapeSql(allmastID) + "'";

            int returnValue;
            DataBase dataBase = new DataBase(_loginModel);

            using (IDbConnection conn = dataBase.GetConnection())
            {
                returnValue = (int)(dataBase.ExecuteScalar(conn, CommandType.Text, cmdString) ?? 0);
            }

            return returnValue == 1 ? true : false;
        }

        /// <summary>
        /// Counts every BillTypeSet row with no filter at all. The scalar is unboxed directly to
        /// int.
        /// </summary>
        public int getTotBillTypeSetRecs()
        {
            string cmdString = "SELECT COUNT(*) AS TotRec FROM BillTypeSet " + Settings.dbNoLockString + " ";
            DataBase dataBase = new DataBase(_loginModel);
            int returnValue;
            using (IDbConnection conn = dataBase.GetConnection())
            {
                returnValue = (int)dataBase.ExecuteScalar(conn, CommandType.Text, cmdString);
            }
            return returnValue;
        }

        /// <summary>
        /// Uses the caller's connection when one is given and leaves it open. Otherwise it opens
        /// and disposes its own connection. Null, DBNull or an empty string all yield 0.
        /// </summary>
        public int getLicenceValidationRequired(string strAllmastId, IDbConnection myconnection)
        {
            string cmdString = "SELECT IsValidLicenece FROM BillTypeSet " + Settings.dbNoLockString + " " +
                                " where r = 0 and t = 0 and AllmastID = '" + escapeSql(strAllmastId) + "'";

            object returnValue;
            DataBase dataBase = new DataBase(_loginModel);

            if (myconnection == null)
            {
                using (IDbConnection conn = dataBase.GetConnection())
                {
                    returnValue = dataBase.ExecuteScalar(conn, CommandType.Text, cmdString);
                }
            }
            else
            {
                returnValue = dataBase.ExecuteScalar(myconnection, CommandType.Text, cmdString);
            }

            return (returnValue == null || returnValue == DBNull.Value || returnValue.ToString() == string.Empty) ? 0 : int.Parse(returnValue.ToString());

        }

        /// <summary>
        /// Joins each Allmast row to its BillTypeSet row with no R or T filter and no lock hint. An
        /// id without a BillTypeSet row returns an empty table.
        /// </summary>
        public DataSet getMTTypeProperty(string allmastID)
        {
            string cmdText = "select allmast.allmastid,allmast.name, allmast.allparentid,billtypeset.acmastid, billtypeset.amount," +
                " billtypeset.tradeid, billtypeset.totradeid,billtypeset.roundheadid,billtypeset.Cons2BillTypeId  from allmast " +
                " inner join billtypeset on allmast.allmastid = billtypeset.allmastid  " +
                               " WHERE Allmast.AllmastId ='" + escapeSql(allmastID) + "'";

            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }
            return ds;

        }

        /// <summary>
        /// Reads VoucherBillType, matching VoucherBillTypeId against the id passed in as allmastID.
        /// ISNULL turns a null SAVETYPE into 0, and a missing row also returns 0 through the null
        /// check.
        /// </summary>
        public int getSaveType(string allmastID)
        {
            string queryString = "SELECT ISNULL(SAVETYPE,0) AS SAVETYPE FROM VoucherBillType " +
                              " WHERE VoucherBillTypeId ='" + escapeSql(allmastID) + "'";

            object returnValue = 0;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                returnValue = dataBase.ExecuteScalar(conn, CommandType.Text, queryString);
            }
            return returnValue == null ? 0 : int.Parse(returnValue.ToString());
        }
    }
}
