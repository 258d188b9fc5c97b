/*
 * Reads and writes rows of the AllMast table and keeps the AllList table in step with it, using
 * the DataBase helper for every query. Saving goes through post: for a new entry it stamps a fresh
 * TNo, checks that no other row in the same EntityID has the same name, rebuilds the AllList rows
 * that link the item to each ancestor in its AllParentId chain, and writes AllList and then
 * AllMast in one ReadCommitted transaction. The get methods each build a SELECT string, open a
 * connection for that call unless one is passed in, and return a DataSet or a single value. Where
 * a method takes strConn, a non-empty value is used with the default provider; otherwise DataBase
 * builds the connection from the login model.
 */
using System;
using Common;
using System.Data;
using Common.Model;

namespace DataAccess
{
    /// <summary>
    /// Holds no state except the login model, and each method creates its own DataBase object, so
    /// calls do not share connections or transactions unless a connection or transaction is passed
    /// in.
    /// </summary>
    public class AllmastDB
    {
        /// <summary>
        /// Passed to every DataBase, ControlDB and TranDB created here, so every default connection
        /// and every new id or transaction number comes from this login.
        /// </summary>
        private LoginModel _loginModel { get; set; }

        public AllmastDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal. For example,
        /// a'b becomes a''b. A null input returns null, and C# string concatenation turns that null
        /// into an empty string, so a null id is searched for as ''.
        /// </summary>
        private static string sqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Saves over the default connection. Any failure, including a duplicate name, is rethrown
        /// as a DALException that carries the dataset.
        /// </summary>
        public bool post(AllmastDS ds, EntryEnum entry)
        {
            try
            {
                return post(ds, entry, string.Empty);
            }
            catch (Exception ex)
            {
                // The original message gets " [Updatefailure]" appended, so a duplicate name
                // reaches the caller as "DUPLICATE NAME [Updatefailure]".
                throw new DALException(ex.Message + " [Updatefailure]", ex, ds);
            }
        }
        /// <summary>
        /// Saves one AllMast item, the first row of ds's Allmast table, together with its AllList
        /// rows. Returns true once the transaction commits and throws otherwise, so false is never
        /// returned. ds must also contain a LogMast table with at least one row, because its
        /// LogDesc is set from the item's Name.
        /// </summary>
        public bool post(AllmastDS ds, EntryEnum entry, string strConn)
        {
            // An empty or null strConn selects the connection built from the login model. The same
            // strConn is passed on to the helper steps so that they read from the same database.
            DataBase dataBase = strConn != null && strConn != string.Empty ? new DataBase(DataBase.getDefaultProviderName(), strConn, _loginModel) : new DataBase(_loginModel);
            IDbTransaction tran = null;

            using (IDbConnection connection = dataBase.GetConnection())
            {
                try
                {
                    // Collects the AllList rows to delete and to insert, so that one UpdateDataset
                    // call later writes both kinds of change.
                    AllListDS allListDS = new AllListDS();
                    // The transaction number is replaced before anything else reads the row,
                    // because prepareAllList copies TNO from the AllMast row into every AllList
                    // row it builds.
                    if (entry == EntryEnum.NewEntry)
                    {
                        replanceTranNo(ds, strConn);
                    }

                    // Runs before the transaction begins, so this preparation step is not part of
                    // the work that Commit or disposal settles.
                    dataBase.prepareDsForUpdation(ds, "AllMast", entry);

                    // From here until Commit, the duplicate check, change tracking and both
                    // dataset writes share this transaction.
                    tran = connection.BeginTransaction(IsolationLevel.ReadCommitted);

                    // The check runs inside the transaction, so it sees this transaction's own
                    // earlier work on the same connection. A clash aborts the save before any
                    // AllList or AllMast row is written.
                    if (!validateDuplicateName(ds.Tables["Allmast"].Rows[0], entry, tran, dataBase))
                    {
                        throw new Exception("DUPLICATE NAME");
                    }

                    // Called once per save with the AllMast table name and its key column, within
                    // the same transaction as the writes that follow.
                    dataBase.TrackUpdate(ds, entry, tran, "AllMast", "AllMastId");

                    //Prepare AllList for New and Edit entry
                    switch (entry)
                    {
                        //Prepare Data for Allist Updation for Newentry
                        case EntryEnum.NewEntry:
                            // A new item has no AllList rows yet, so only the ancestor rows are
                            // built.
                            prepareAllList(ds.Tables["Allmast"], allListDS, strConn);
                            break;
                        //Delete and Prepare AllList Data for Editentry
                        case EntryEnum.EditEntry:
                            // For an edit, the existing AllList rows are loaded and marked for
                            // deletion first. Rows are then rebuilt from the possibly changed
                            // AllParentId, so a move to a new parent replaces the whole ancestor
                            // chain rather than patching it.
                            deleteAllList(ds.Tables["Allmast"].Rows[0]["AllmastId"].ToString(), allListDS, strConn);
                            prepareAllList(ds.Tables["Allmast"], allListDS, strConn);
                            break;
                        //Delete AllList for Deleteentry
                        case EntryEnum.DeleteEntry:
                            // A deleted item keeps no AllList rows, so no new rows are built.
                            deleteAllList(ds.Tables["Allmast"].Rows[0]["AllmastId"].ToString(), allListDS, strConn);
                            break;
                    }
                    //Assign Value Available in AllMast for Logging
                    ds.Tables["LogMast"].Rows[0]["LogDesc"] = ds.Tables["Allmast"].Rows[0]["Name"];

                    //Update AllList Dataset
                    allListDS.ExtendedProperties.Add("PrepareDSForUpdation", true);
                    // Before this call, the LogMast row takes the item's Name, and allListDS is
                    // flagged with the PrepareDSForUpdation extended property. AllList is written
                    // before AllMast, but both writes fall under tran, so neither stays if a later
                    // step throws.
                    dataBase.UpdateDataset(allListDS, entry, tran, "AllList", "AllListId");
                    //Update AllMast Data
                    dataBase.UpdateDataset(ds, entry, tran, "AllMast", "AllMastId");
                    // Runs after the AllMast write, under the same transaction and with the same
                    // table name and key column.
                    dataBase.UpdateDataForHO(ds, entry, tran, "AllMast", "AllMastId");

                    // Commit is the only point where the work becomes durable. Any exception
                    // before it skips Commit and lands in the finally block.
                    tran.Commit();
                    return true;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // The transaction is null only when a failure happens before BeginTransaction.
                    // Otherwise it is disposed whether or not it was committed, so a failed save
                    // leaves no committed changes from this transaction.
                    if (tran != null)
                    {
                        tran.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Same as the three-argument overload, but uses the connection from the login model.
        /// </summary>
        public void fillByID(AllmastDS ds, string allMastId)
        {
            fillByID(ds, allMastId, string.Empty);
        }
        /// <summary>
        /// Loads the AllMast row whose Allmastid equals allMastId into ds, using strConn when it is
        /// non-empty.
        /// </summary>
        public void fillByID(AllmastDS ds, string allMastId, string strConn)
        {
            DataBase dataBase = null;
            if (strConn != null && strConn != string.Empty)
            {
                dataBase = new DataBase(DataBase.getDefaultProviderName(), strConn, _loginModel);
            }
            else
            {
                dataBase = new DataBase(_loginModel);
            }

            using (IDbConnection connection = dataBase.GetConnection())
            {
                // The dataset's schema decides what is filled, and the match is on the Allmastid
                // column.
                dataBase.FillDatasetByID(ds, connection, "Allmastid", allMastId);
            }
        }

        /// <summary>
        /// Builds AllList rows over the default connection. Each ancestor lookup then opens its own
        /// connection.
        /// </summary>
        public void prepareAllList(DataTable allmastTbl, AllListDS allListDS)
        {
            prepareAllList(allmastTbl, allListDS, string.Empty);
        }
        public void prepareAllList(DataTable allmastTbl, AllListDS allListDS, string strConn)
        {
            // With an empty strConn the connection is null, which a using statement accepts. Null
            // then tells the builder to let each lookup and each id request use its own default
            // connection.
            using (IDbConnection connection = strConn != null && strConn != string.Empty ? new DataBase(DataBase.getDefaultProviderName(), strConn, _loginModel).GetConnection() : null)
            {
                prepareAllList(allmastTbl, allListDS, connection);
            }
        }
        /// <summary>
        /// Adds one AllList row for each level of the item's parent chain. Example: item X has
        /// AllParentId P1, P1's parent is P2, and P2 has an empty parent. This gives row (P1, X,
        /// Slno 1), then (P2, X, Slno 2), and then the loop stops. Rows are only added to
        /// allListDS; writing them is left to the caller. Uses the first row of allmastTbl only.
        /// </summary>
        private void prepareAllList(DataTable allmastTbl, AllListDS allListDS, IDbConnection connection)
        {
            DataRow myAllListRow;
            string pAllParentId;
            string pAllMastId;
            int slno = 1;
            DateTime myDateTime;

            // allListDS must already contain an AllList table. On an edit it also still holds the
            // rows that deleteAllList marked, and the new rows are added beside them.
            DataTable allListTable = allListDS.Tables["AllList"];

            myAllListRow = allListTable.NewRow();

            // edt is read as text and parsed back to a DateTime, so it must be in a form
            // DateTime.Parse accepts under the current culture. Every row built here shares this
            // value.
            myDateTime = DateTime.Parse(allmastTbl.Rows[0]["edt"].ToString());

            ControlDB controlDB = new ControlDB(_loginModel);

            // Each AllList row gets a fresh id from ControlDB, on the given connection when there
            // is one.
            myAllListRow["AllListId"] = connection == null ? controlDB.NewPrimaryId("AllList") : controlDB.NewPrimaryId(connection, "AllList");
            myAllListRow["AllParentId"] = allmastTbl.Rows[0]["AllParentId"];
            myAllListRow["AllMastId"] = allmastTbl.Rows[0]["AllmastId"];
            // Slno counts levels from the nearest parent. The first row is always 1, and each step
            // up the chain adds 1.
            myAllListRow["Slno"] = slno;
            myAllListRow["T"] = 0;
            myAllListRow["R"] = 0;
            myAllListRow["Edt"] = myDateTime;
            myAllListRow["TNO"] = allmastTbl.Rows[0]["TNO"];
            myAllListRow["LocId"] = allmastTbl.Rows[0]["LocId"];
            allListTable.Rows.Add(myAllListRow);

            // The first parent comes straight from the in-memory row, so an unsaved new item
            // works. Its parent's parent is read from the database, counting only AllMast rows
            // with R=0.
            pAllParentId = getParentById(allmastTbl.Rows[0]["AllParentId"].ToString(), connection);
            pAllMastId = allmastTbl.Rows[0]["AllmastId"].ToString();
            // getParentById returns an empty string when no R=0 row is found or when the parent
            // column is null, because DBNull converts to an empty string. The loop ends only on
            // that value, so the parent chain must end.
            while (pAllParentId != string.Empty)
            {
                slno++;

                myAllListRow = allListTable.NewRow();
                // Later rows repeat the item's own AllMastId, LocId and TNO. Only AllParentId and
                // Slno change from level to level.
                myAllListRow["AllListId"] = connection == null ? controlDB.NewPrimaryId("AllList") : controlDB.NewPrimaryId(connection, "AllList");
                myAllListRow["AllParentId"] = pAllParentId;
                myAllListRow["AllMastId"] = pAllMastId;
                myAllListRow["Slno"] = slno;
                myAllListRow["R"] = 0;
                myAllListRow["T"] = 0;
                myAllListRow["Edt"] = myDateTime;
                myAllListRow["LocId"] = allmastTbl.Rows[0]["LocId"];
                myAllListRow["TNO"] = allmastTbl.Rows[0]["TNO"];
                allListTable.Rows.Add(myAllListRow);
                // Steps one level up. The lookup uses the same connection or null choice as the id
                // requests above.
                pAllParentId = getParentById(pAllParentId, connection);
            }
        }

        /// <summary>
        /// Same as the three-argument overload, but uses the connection from the login model.
        /// </summary>
        private void deleteAllList(string allmastId, AllListDS allListDS)
        {
            deleteAllList(allmastId, allListDS, string.Empty);
        }
        /// <summary>
        /// Loads every AllList row whose AllMastId equals allmastId into allListDS and marks them
        /// for removal. Nothing is written here; the caller's UpdateDataset applies the change.
        /// </summary>
        private void deleteAllList(string allmastId, AllListDS allListDS, string strConn)
        {
            DataBase dataBase = null;
            if (strConn != null && strConn != string.Empty)
            {
                dataBase = new DataBase(DataBase.getDefaultProviderName(), strConn, _loginModel);
            }
            else
            {
                dataBase = new DataBase(_loginModel);
            }

            using (IDbConnection connection = dataBase.GetConnection())
            {
                // Fills by the AllMastId column, so every ancestor row of the item is loaded, not
                // just one.
                dataBase.FillDatasetByID(allListDS, connection, "AllMastId", allmastId);

                // Acts on the whole AllList table of allListDS, so this must run before
                // prepareAllList adds the replacement rows.
                SmUtils.TableHelper.deleteRows(allListDS.Tables["AllList"]);
            }
        }

        /// <summary>
        /// Asks TranDB for a new transaction number, on strConn when it is non-empty, and writes it
        /// into TNo of the first AllMast row.
        /// </summary>
        private void replanceTranNo(AllmastDS ds, string strConn)
        {
            string strTranNo;
            strTranNo = strConn != null && strConn != string.Empty ? TranDB.getTranNo(DataBase.getDefaultProviderName(), strConn, _loginModel) : TranDB.getTranNo(_loginModel);
            DataRow myRow = ds.Tables["AllMast"].Rows[0];
            myRow["TNo"] = strTranNo;
        }

        /// <summary>
        /// Returns false when another AllMast row in the same EntityID already has this name.
        /// Example: on an edit of row A, a match on A itself is valid, but a match on B is not. On
        /// a new entry, any match is invalid. The else branch also covers entries other than new
        /// and edit, such as deletes, so they follow the edit rule. An empty name is never checked
        /// and always counts as valid.
        /// </summary>
        public bool validateDuplicateName(DataRow myAllMastRow, EntryEnum entry, IDbTransaction tran, DataBase dataBase)
        {
            bool _boolIsValid = true;

            if (myAllMastRow["Name"].ToString() != string.Empty)
            {
                // The name is passed through Utility.CleanString before the lookup. The lookup
                // runs on the caller's transaction and DataBase.
                string allmastId = getByName(Utility.CleanString(myAllMastRow["Name"].ToString()), myAllMastRow["EntityID"].ToString(), tran, dataBase);
                // The lookup yields null when no row matches, which leaves the result valid.
                if (allmastId != null && allmastId != string.Empty)
                {
                    if (entry == EntryEnum.NewEntry)
                    {
                        _boolIsValid = false;

                    }
                    else //if entry == edit 
                    {
                        // Ids are compared as strings, so they must be formatted the same way in
                        // the database and in the row.
                        if (allmastId != myAllMastRow["AllMastId"].ToString())
                        { _boolIsValid = false; }
                    }
                }

            }
            return (_boolIsValid);
        }
        /// <summary>
        /// Prepares ds with prepareDsForUpdationWithoutEDT. Only when entry is EditEntry does it
        /// write the dataset and then call UpdateDataForHO, both in one transaction. For any other
        /// entry it commits an empty transaction and still returns true. Every failure is rethrown
        /// as a DALException carrying ds.
        /// </summary>
        public bool postOrder(DataSet ds, EntryEnum entry)
        {
            try
            {
                DataBase myDataBase = new DataBase(_loginModel);
                myDataBase.prepareDsForUpdationWithoutEDT(ds);
                using (IDbConnection myConnection = myDataBase.GetConnection())
                {

                    IDbTransaction tran = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);

                    if (entry == EntryEnum.EditEntry)
                    {

                        myDataBase.UpdateDataset(ds, entry, tran);
                        // Passed an empty table name and a single space as the key column, unlike
                        // post, which names AllMast and AllMastId.
                        myDataBase.UpdateDataForHO(ds, entry, tran, string.Empty, " ");
                    }

                    tran.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new DALException("Updataion failure", ex, ds);
            }
        }

        /// <summary>
        /// Looks up the parent of an item over a connection opened just for this call.
        /// </summary>
        public string getParentById(string allmastID)
        {
            return getParentById(allmastID, null);
        }
        /// <summary>
        /// Returns AllParentId for the given id, counting only AllMast rows with R=0. Returns an
        /// empty string when there is no such row or when the parent is null. A non-null connection
        /// is used as is and left open for the caller.
        /// </summary>
        public string getParentById(string allmastID, IDbConnection myconnection)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = " SELECT Allmast.AllParentId" +
                          " FROM Allmast " + Settings.dbNoLockString +
                          " where Allmast.R=0 AND Allmast.AllMastId='"
                          + sqlValue(allmastID) + "'";

            object objResultParentId;
            if (myconnection == null)
            {
                using (IDbConnection connection = dataBase.GetConnection())
                {
                    objResultParentId = dataBase.ExecuteScalar(connection, CommandType.Text, dSql);
                }
            }
            else
            {
                objResultParentId = dataBase.ExecuteScalar(myconnection, CommandType.Text, dSql);
            }
            return objResultParentId == null ? string.Empty : objResultParentId.ToString();
        }

        /// <summary>
        /// Returns every column of the matching AllMast row without any R or T filter, so it also
        /// finds rows that the R=0 lookups skip.
        /// </summary>
        public DataSet getByID(string allMastID)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT Allmast.* from Allmast " + Settings.dbNoLockString +
                          " where Allmast.AllMastId ='"
                           + sqlValue(allMastID) + "'";
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;

        }

        /// <summary>
        /// Returns AllActId of a row with R=0, or an empty string when there is none.
        /// </summary>
        public string getActIdByID(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = " SELECT Allmast.AllActId" +
                          " FROM Allmast " + Settings.dbNoLockString +
                          " WHERE Allmast.R=0 and Allmast.AllMastId ='"
                          + sqlValue(allmastID) + "'";

            object objResultActId;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                objResultActId = dataBase.ExecuteScalar(connection, CommandType.Text, dSql);
            }
            return objResultActId == null ? string.Empty : objResultActId.ToString();
        }

        /// <summary>
        /// Returns the AllMastId of the first row with this exact Name and EntityID, or null when
        /// none matches. Rows with any value of R count. The name arrives already passed through
        /// Utility.CleanString and goes into the SQL text as given. The cast requires the AllMastId
        /// column to be read back as a string.
        /// </summary>
        private string getByName(string name, string entityID, IDbTransaction tran, DataBase dataBase)
        {

            string dSql = "SELECT Allmast.AllMastId from Allmast " + Settings.dbNoLockString +
                          " where Allmast.Name='" + name + "' AND Allmast.EntityID ='" + sqlValue(entityID) + "'";

            return (string)dataBase.ExecuteScalar(tran, CommandType.Text, dSql);

        }

        /// <summary>
        /// Returns the direct children of parentId with T=0 and R=0, sorted by name. Deeper
        /// descendants are not included.
        /// </summary>
        public DataSet getByParentID(string parentId)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT AllMast.AllMastId,AllMast.Name  " +
                          " FROM AllMast " + Settings.dbNoLockString + " " +
                          " WHERE Allmast.T=0 and Allmast.R=0 and  Allmast.AllParentId = '"
                          + sqlValue(parentId) + "' order by name";
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }
        /// <summary>
        /// Uses the AllList rows written by prepareAllList, which hold one row per ancestor. So
        /// this returns every item that has parentId anywhere in its parent chain, at any depth,
        /// not only the direct children. The rows are joined to AllMast for the names.
        /// </summary>
        public DataSet getAllListByParentID(string parentId)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT AllList.AllMastId,AllMast.Name " +
                          " FROM AllList " + Settings.dbNoLockString + " INNER JOIN AllMast "
                          + Settings.dbNoLockString + " ON AllList.AllMastId = AllMast.AllMastId" +
                          " WHERE AllList.R=0 and AllList.T=0 and dbo.AllList.AllParentId = '"
                          + sqlValue(parentId) + "'";
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns NoMastId of an R=0 row, or an empty string when there is none. A null connection
        /// makes the call open and close its own; a given connection stays open.
        /// </summary>
        public string getNoID(string allMastID, IDbConnection myconnection)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string dSql = " SELECT Allmast.NoMastId" +
                          " FROM allmast " + Settings.dbNoLockString +
                          " WHERE Allmast.R=0 AND Allmast.AllmastId='"
                          + sqlValue(allMastID) + "'";


            object objResult;
            if (myconnection == null)
            {
                using (IDbConnection connection = dataBase.GetConnection())
                {
                    objResult = dataBase.ExecuteScalar(connection, CommandType.Text, dSql);
                }
            }
            else
            {
                objResult = dataBase.ExecuteScalar(myconnection, CommandType.Text, dSql);
            }
            return objResult == null ? string.Empty : objResult.ToString();

        }

        /// <summary>
        /// Returns NoMastId and SecId in a DataSet, with the same connection rule as getNoID. The
        /// table is empty when no R=0 row matches.
        /// </summary>
        public DataSet getNoIDSecID(string allMastID, IDbConnection myConnection)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string dSql = " SELECT Allmast.NoMastId,Allmast.SecId" +
                          " FROM allmast " + Settings.dbNoLockString +
                          " WHERE Allmast.R=0 AND Allmast.AllmastId='"
                          + sqlValue(allMastID) + "'";


            DataSet ds;
            if (myConnection == null)
            {
                using (IDbConnection connection = dataBase.GetConnection())
                {
                    ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
                }
            }
            else
            {
                ds = dataBase.ExecuteDataset(myConnection, CommandType.Text, dSql);
            }
            return ds;

        }

        /// <summary>
        /// Returns the parent, AllAct, AllSuper, entity and NoMast ids of one row with R=0 in a
        /// single read.
        /// </summary>
        public DataSet getentityproperty(string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT AllMast.AllParentId,AllMast.AllActId, AllMast.AllSuperId,AllMast.EntityId, AllMast.NoMastId" +
                          " FROM AllMast " + Settings.dbNoLockString + " " +
                          " WHERE (R = 0) AND AllMast.AllMastId='"
                          + sqlValue(allmastID) + "'";
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns the Type 2 children of the given id with R=0 and T=0. Unlike getByParentID, the
        /// result is not sorted.
        /// </summary>
        public DataSet getGodCategory(string allMastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds;

            string dSql = " SELECT Allmast.Allmastid,Allmast.name" +
                                " FROM allmast " + Settings.dbNoLockString + " " +
                                " WHERE Allmast.R=0 and Allmast.T=0 and type=2 " +
                                " and Allmast.AllparentId='"
                                + sqlValue(allMastID) + "'";

            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }

            return ds;
        }

        /// <summary>
        /// Returns the Name of an R=0 row, or an empty string when there is none.
        /// </summary>
        public string getNameByID(string allMastID)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT Allmast.Name from Allmast " + Settings.dbNoLockString +
                          " where Allmast.R=0 and Allmast.AllMastId='"
                           + sqlValue(allMastID) + "'";
            object objResultAllMastName;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                objResultAllMastName = dataBase.ExecuteScalar(connection, CommandType.Text, dSql);
            }
            return objResultAllMastName == null ? string.Empty : objResultAllMastName.ToString();
        }

        /// <summary>
        /// Defaults to T=0 and the login model's connection.
        /// </summary>
        public DataSet getByEntityID(string entityID)
        {
            return getByEntityID(entityID, string.Empty);
        }
        public DataSet getByEntityID(string entityID, string strConn)
        {
            return getByEntityID(entityID, 0, strConn);
        }
        /// <summary>
        /// Returns the Type 2 rows of one entity with R=0 and the given T, sorted by name. T is
        /// written into the SQL as an integer literal, for example T=1, so it needs no quoting.
        /// </summary>
        public DataSet getByEntityID(string entityID, int T, string strConn)
        {
            DataBase dataBase = null;

            string dSql = "" +
                          " SELECT Allmast.AllMastId,Allmast.Name from Allmast " + Settings.dbNoLockString + " " +
                          " WHERE Allmast.R=0 and Allmast.T="+ T +" AND Allmast.Type = 2 AND Allmast.EntityId ='" + sqlValue(entityID) + "' Order By allmast.Name"
                ;
            if (strConn != null && strConn != string.Empty)
            {
                dataBase = new DataBase(DataBase.getDefaultProviderName(), strConn, _loginModel);
            }
            else
            {
                dataBase = new DataBase(_loginModel);
            }

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }
        /// <summary>
        /// Same query with one more predicate joined by "and". strCondi is inserted exactly as
        /// given, so it must be a complete SQL condition, for example Allmast.Pfix='X'.
        /// </summary>
        public DataSet getByEntityID(string entityID, int T, string strConn, string strCondi)
        {
            DataBase dataBase = null;

            string dSql = "" +
                          " SELECT Allmast.AllMastId,Allmast.Name from Allmast " + Settings.dbNoLockString + " " +
                          " WHERE Allmast.R=0 and Allmast.T=" + T + " AND Allmast.Type = 2 AND Allmast.EntityId ='" + sqlValue(entityID) + "' and " + strCondi + " Order By allmast.Name"
                ;
            if (strConn != null && strConn != string.Empty)
            {
                dataBase = new DataBase(DataBase.getDefaultProviderName(), strConn, _loginModel);
            }
            else
            {
                dataBase = new DataBase(_loginModel);
            }

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }
        /// <summary>
        /// The left outer join keeps items with no matching Locsec row, which then have a null
        /// brname. The join matches Allmast.phid to Locsec.locsecid.
        /// </summary>
        public DataSet getByEntityIDWithLoc(string entityID)
        {
            string dSql = "" +
                          " SELECT Allmast.AllMastId,Allmast.Name,locsec.name as brname" +
                          " from Allmast " + Settings.dbNoLockString + "  " +
                          " LEFT OUTER JOIN Locsec ON Allmast.phid = Locsec.locsecid " +
                          " WHERE Allmast.R=0 and Allmast.T= 0 AND Allmast.Type = 2 AND Allmast.EntityId ='" + sqlValue(entityID) + "' Order By allmast.Name"
                ;
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Type 2 rows with R=0 and T=0 that match strCondi, further limited to rows whose
        /// AllLinkID is null or one of the three literal values listed in the query. strCondi must
        /// be a complete SQL condition, because it sits between two ANDs.
        /// </summary>
        public DataSet getVcTypeByCondi(string strCondi)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = " SELECT Allmast.AllMastId,Allmast.Name,Allmast.Pfix,Allmast.AllparentId, allmast.NomastId,Allmast.AllActId, Allmast.AllSuperId,Allmast.EntityId" +
                          " from Allmast " + Settings.dbNoLockString + " " +
                          " WHERE Allmast.R=0 and Allmast.T= 0 AND Allmast.Type = 2 AND " + strCondi + " AND (AllMast.AllLinkID IS NULL OR AllMast.AllLinkID in('#G','#GT','#CT') ) Order By allmast.Name "
                ;

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;

        }
        /// <summary>
        /// Same as getVcTypeByCondi but without the AllLinkID limit, and AllLinkID is returned so
        /// the caller can filter on it.
        /// </summary>
        public DataSet getVcTypeListByCondi(string strCondi)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = " SELECT Allmast.AllMastId,Allmast.Name,Allmast.Pfix,Allmast.AllparentId, allmast.NomastId,Allmast.AllActId, Allmast.AllSuperId,Allmast.EntityId,AllMast.AllLinkID" +
                          " from Allmast " + Settings.dbNoLockString + " " +
                          " WHERE Allmast.R=0 and Allmast.T= 0 AND Allmast.Type = 2 AND " + strCondi + " Order By allmast.Name "
                ;

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;

        }

        /// <summary>
        /// The inner join keeps only items that have a billtypeset row. An item then qualifies when
        /// IsSelectedRight is 0, or when some BillRight row with r=0 matches both the location and
        /// the section, where each matches either '#ALL' or the given id. Example: a BillRight row
        /// with BillLocId '#ALL' and BillSecId S1 admits the item for any location when strSecID is
        /// S1.
        /// </summary>
        public DataSet getRightVcTypeListByCondi(string strCondi, string strLocID, string strSecID)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = " SELECT Allmast.AllMastId,Allmast.Name,Allmast.Pfix,Allmast.AllparentId, allmast.NomastId,Allmast.AllActId, Allmast.AllSuperId,Allmast.EntityId" +
                          " from Allmast " + Settings.dbNoLockString + " inner join billtypeset on allmast.allmastid = billtypeset.AllmastID " +
                          " where  (billtypeset.IsSelectedRight=0 or allmast.AllMastId in ( Select AllmastId from BillRight where (  BillRight.BillLocId = '#ALL' or Billright.BillLocId = '" + sqlValue(strLocID) + "') " +
                          " and (  BillRight.BillSecId = '#ALL' or Billright.BillSecId = '" + sqlValue(strSecID) + "') and BillRight .r =0)) " +
                          " and Allmast.R=0 and Allmast.T= 0 AND Allmast.Type = 2AND " + strCondi + " Order By allmast.Name "
                ;

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;

        }

        /// <summary>
        /// Returns the id and name of the Type 2 rows with R=0 and T=0 that match strCondi, sorted
        /// by name.
        /// </summary>
        public DataSet getPriceListAndStockValueMethod(string strCondi)
        {

            DataBase dataBase = new DataBase(_loginModel);

            string dSql = " SELECT Allmast.AllMastId,Allmast.Name " +
                          " from Allmast " + Settings.dbNoLockString + " " +
                          " WHERE Allmast.R=0 and Allmast.T= 0 AND Allmast.Type = 2 AND "
                           + strCondi + " Order By allmast.Name"
                ;

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Unlike most lookups here, there is no T filter, and T is returned so the caller can tell
        /// the rows apart.
        /// </summary>
        public DataSet getListByCondi(string condition)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = " SELECT Allmast.AllMastId,Allmast.Name ,Allmast.T" +
                          " from Allmast " + Settings.dbNoLockString + " " +
                          " WHERE Allmast.R=0 AND Allmast.Type = 2 AND " + condition +
                          " ORDER BY Allmast.Name";

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Both the type and the group code come from the caller. There is no T filter, and the
        /// result is not sorted.
        /// </summary>
        public DataSet getByAllGrpCode(string strAllGrpCode, int intType)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = " SELECT Allmast.AllMastId,Allmast.Name" +
                          " from Allmast " + Settings.dbNoLockString + " " +
                          " WHERE Allmast.R=0 AND Allmast.Type = " + intType + " AND AllGrpCode ='"
                          + sqlValue(strAllGrpCode)
                          + "'";

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns the Type 2 rows with R=0 that match dCondi, with T and no T filter, over a
        /// connection opened for this call.
        /// </summary>
        public DataSet getByCondi(string dCondi)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT Allmast.AllMastId,Allmast.Name,Allmast.Pfix,Allmast.AllparentId, allmast.NomastId,Allmast.AllActId, Allmast.AllSuperId,Allmast.EntityId,Allmast.T" +
                          " FROM  AllMast " + Settings.dbNoLockString + " " +
                          " WHERE  Allmast.R=0 and Allmast.type = 2  AND "
                          + dCondi + " Order By allmast.Name"
                ;
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }
        /// <summary>
        /// Same query plus AllLinkId, run on the caller's connection, which is neither opened nor
        /// closed here.
        /// </summary>
        public DataSet getByCondi(string dCondi, IDbConnection connection)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT Allmast.AllMastId,Allmast.Name,Allmast.Pfix,Allmast.AllparentId, allmast.NomastId,Allmast.AllActId, Allmast.AllSuperId,Allmast.EntityId,Allmast.T,Allmast.AllLinkId" +
                          " FROM  AllMast " + Settings.dbNoLockString + " " +
                          " WHERE  Allmast.R=0 and Allmast.type = 2  AND "
                          + dCondi + " Order By allmast.Name"
                ;
            return dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
        }

        /// <summary>
        /// Returns the hierarchy ids of every Type 2 row in the entity with R=0 and T=0, sorted by
        /// name.
        /// </summary>
        public DataSet getListByEntityID(string entityID)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT Allmast.AllMastId,Allmast.Name," +
                          " Allmast.AllparentId,Allmast.AllActId, Allmast.AllSuperId,Allmast.EntityId" +
                          " FROM  AllMast " + Settings.dbNoLockString + " " +
                          " WHERE  Allmast.R=0 and Allmast.T=0 and Allmast.type = 2" +
                          " AND Allmast.EntityId ='" + sqlValue(entityID) + "'  " +
                          " ORDER BY ALLMAST.NAME";
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }
        /// <summary>
        /// Same kind of entity filter as getListByEntityID, but for Type 1 rows, and not sorted.
        /// </summary>
        public DataSet getGrpListByEntityID(string entityID)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT Allmast.AllMastId, Allmast.Name" +
                          " FROM  AllMast " + Settings.dbNoLockString + "" +
                          "WHERE  Allmast.R=0 and Allmast.T=0 and Allmast.type = 1 AND Allmast.EntityId ='" + sqlValue(entityID) + "'";

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns the Entity rows of one EntityType that are visible to the current software. A
        /// row is visible when its SoftwareIdList is null or empty, or contains
        /// Settings.softwareInfo.softwareId followed by a comma. For example, softwareId 5 matches
        /// '3,5,', but not '3,5', which has no comma after the 5.
        /// </summary>
        public DataSet getEntityList(int genForm)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT Entity.* " +
                          " FROM Entity " + Settings.dbNoLockString + " Where Entity.EntityType =" + genForm;
            dSql += " AND (SoftwareIdList LIKE '%" + Settings.softwareInfo.softwareId + ",%' OR SoftwareIdList IS NULL OR SoftwareIdList = '') Order By Name ";

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Same visibility rule as getEntityList, with the caller's filterString in place of the
        /// EntityType test. The filter must be a complete SQL condition, because AND follows it
        /// directly.
        /// </summary>
        public DataSet getEntityListByCondi(string filterString)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT Entity.* " +
                          " FROM Entity " + Settings.dbNoLockString + " Where " + filterString;
            dSql += " AND (SoftwareIdList LIKE '%" + Settings.softwareInfo.softwareId + ",%' OR SoftwareIdList IS NULL OR SoftwareIdList = '') Order By Name ";
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }


        /// <summary>
        /// Returns every AllAct row with R=0 and T=0, with no sort.
        /// </summary>
        public DataSet getActList()
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = " SELECT AllAct.AllActId, AllAct.Name " +
                          " FROM AllAct " + Settings.dbNoLockString + " WHERE AllAct.R=0 and AllAct.T=0 ";

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }
        /// <summary>
        /// Returns the AllAct rows of one entity with R=0 and T=0.
        /// </summary>
        public DataSet getActListByEntityId(string EntityId)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = " SELECT AllAct.AllActId, AllAct.Name" +
                          " FROM AllAct " + Settings.dbNoLockString + "" +
                          " WHERE AllAct.R=0 and AllAct.T=0 and EntityId = '" + sqlValue(EntityId) + "'";

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns the AllMast items with R=0 and T=0 that belong to one AllActId.
        /// </summary>
        public DataSet getByActID(string allActID)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = " SELECT AllMast.AllMastId, AllMast.Name" +
                          " FROM AllMast  " + Settings.dbNoLockString + ""+
                          " WHERE AllMast.R=0 and AllMast.T=0 and AllMast.AllActId = '" + sqlValue(allActID) + "'";
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns the place, taluk, district and state names of one village with r=0 and t=0.
        /// </summary>
        public DataSet getByVillageID(string VillageID)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = " select villageid,PlaceName,talukname,districtname,statename from village  " + Settings.dbNoLockString + " " +
                          " where r=0 and t=0  and  villageid= '" + sqlValue(VillageID) + "'";

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }
        /// <summary>
        /// allmastId goes in as written, inside one pair of quotes, so a caller can pass several
        /// ids joined as a','b to fill the IN list. Only Type 2 rows with R=0 and T=0 are returned.
        /// </summary>
        public DataSet getByAllmastID(string allmastId)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = " SELECT Allmast.AllMastId,Allmast.Name from Allmast " + Settings.dbNoLockString + " " +
                          " WHERE Allmast.R=0 and Allmast.T= 0  AND Allmast.Type = 2 AND Allmast.allmastid in('" + allmastId + "')";
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Lists each NoMast series used by at least one AllMast row, once each, sorted by name.
        /// condi is added to the join's ON clause after the nomast t=0 and r=0 tests, so it can
        /// refer to allmast columns.
        /// </summary>
        public DataSet getDistinctNoSeriesBycondi(string condi)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT  distinct allmast.NOMASTID,nomast.name " +
                         " from nomast  " + Settings.dbNoLockString + " " +
                         " inner join allmast  " + Settings.dbNoLockString + " on " +
                         " nomast.nomastid = allmast.nomastid and " +
                         " nomast.t=0 and " +
                         "nomast.r=0 and " + condi + "order by nomast.name";

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Same IN list rule as the one-argument overload, with the Type chosen by the caller.
        /// </summary>
        public DataSet getByAllmastID(string allmastId, int type)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = " SELECT Allmast.AllMastId,Allmast.Name from Allmast " + Settings.dbNoLockString + " " +
                          " WHERE Allmast.R=0 and Allmast.T= 0  AND Allmast.Type = " + type + " AND Allmast.allmastid in('" + allmastId + "')";
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }
        /// <summary>
        /// Returns every VoucherBillType row, with no filter and no sort.
        /// </summary>
        public DataSet getVoucherBillType()
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT VoucherbilltypeId, Name" +
                          " FROM VoucherBillType " + Settings.dbNoLockString;
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns every Type 2 row of the entity with R=0, whatever its T, along with T. Uses
        /// strConn when it is non-empty.
        /// </summary>
        public DataSet getByEntityIDWithT(string entityID, string strConn)
        {
            DataBase dataBase = null;

            string dSql = " SELECT Allmast.AllMastId,Allmast.Name,Allmast.T from Allmast " + Settings.dbNoLockString + " " +
                          " WHERE Allmast.R=0 AND Allmast.Type = 2 AND Allmast.EntityId ='" + sqlValue(entityID) + "' Order By allmast.Name";
            if (strConn != null && strConn != string.Empty)
            {
                dataBase = new DataBase(DataBase.getDefaultProviderName(), strConn, _loginModel);
            }
            else
            {
                dataBase = new DataBase(_loginModel);
            }

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }
        /// <summary>
        /// Returns the Type 2 rows with R=0 under one AllSuperId, including every T value, sorted
        /// by name.
        /// </summary>
        public DataSet getByAllSuperID(string paraSuperID)
        {
            string dSql = " SELECT Allmast.AllMastId,Allmast.Name from Allmast " + Settings.dbNoLockString + " " +
                          " WHERE Allmast.R = 0 AND Allmast.Type = 2 AND Allmast.AllSuperId ='" + sqlValue(paraSuperID) + "' Order By allmast.Name";

            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection connection = dataBase.GetConnection())
            {

                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }
        /// <summary>
        /// superIDINLIst is placed between the IN parentheses unchanged, so the caller supplies
        /// quoted, comma-separated ids such as 'a','b'.
        /// </summary>
        public DataSet getByAllSuperIDINList(string superIDINLIst)
        {
            string dSql = " SELECT Allmast.AllMastId,Allmast.Name from Allmast " + Settings.dbNoLockString + " " +
            " WHERE Allmast.R = 0 AND Allmast.Type = 2 AND Allmast.AllSuperId IN (" + superIDINLIst + ") Order By allmast.Name";
            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection connection = dataBase.GetConnection())
            {

                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns NameK from the first Type 2 row with R=0 that matches the condition. Returns an
        /// empty string when no row matches or when NameK is null.
        /// </summary>
        public string getNameKByCondi(string paraCondiString)
        {
            string dSql = "SELECT Allmast.NameK from Allmast " + Settings.dbNoLockString + " " +
                          " where Allmast.Type = 2 AND Allmast.R=0 " +
                          " AND " + paraCondiString;
            object objNameK;
            string strNameK = string.Empty;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection connection = dataBase.GetConnection())
            {
                objNameK = dataBase.ExecuteScalar(connection, CommandType.Text, dSql);
            }

            if (objNameK == null || objNameK == DBNull.Value)
            {
                strNameK = string.Empty;
            }
            else
            {
                strNameK = objNameK.ToString();
            }

            return strNameK;
        }

        /// <summary>
        /// Returns the rows with r=0 and t=0 whose InheritID equals the given id.
        /// </summary>
        public DataSet getByInheritID(string strInheritId)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT allmastID, Name FROM allmast " + Settings.dbNoLockString + " " +
                          " where r= 0 and t = 0 and InheritID = '" + sqlValue(strInheritId) + "'";

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }


        /// <summary>
        /// Returns the rows with r=0 and t=0 whose AllLinkID equals the given value.
        /// </summary>
        public DataSet getByAllLinkID(string strAllLinkId)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT allmastID, Name FROM allmast " + Settings.dbNoLockString + " " +
                          " where r= 0 and t = 0 and AllLinkID = '" + sqlValue(strAllLinkId) + "'";

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns the AllLinkID of the given AllMast row with R=0, or an empty string when there
        /// is none.
        /// </summary>
        public string getReligionByCasteID(string strCasteID)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT Allmast.AllLinkID from Allmast " + Settings.dbNoLockString + " " +
                          " where Allmast.R=0 and Allmast.AllMastId='"
                           + sqlValue(strCasteID) + "'";
            object objResultReligionId;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                objResultReligionId = dataBase.ExecuteScalar(connection, CommandType.Text, dSql);
            }
            return objResultReligionId == null ? string.Empty : objResultReligionId.ToString();
        }

        /// <summary>
        /// Fills the caller's dataset into its Allmast table instead of returning a new one. The
        /// rows are Type 1 and Type 2 rows with R=0 and T=0.
        /// </summary>
        public void getAllMastType(DataSet ds, string allmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT * from AllMast " + Settings.dbNoLockString + " " +
                          " where AllMast.R=0 and AllMast.T=0 and (AllMast.Type=1  or AllMast.Type=2) ";
            // A null or empty id loads every such row. Otherwise only that one row is loaded.
            if (allmastID != null && allmastID != string.Empty)
            {
                dSql = dSql + " AND AllMast.allmastID ='" + sqlValue(allmastID) + "'";
            }
            // Sorting by PNAME first and then by PRINTORDER groups the rows by Pname in print
            // order.
            dSql += " Order By PNAME,PRINTORDER";

            using (IDbConnection connection = dataBase.GetConnection())
            {
                dataBase.FillDataset(connection, CommandType.Text, dSql, ds, new string[] { "Allmast" });
            }

        }
        /// <summary>
        /// Returns the trimmed Pname of the row, or an empty string. There is no R filter, so the
        /// row is found whatever its R value.
        /// </summary>
        public string getPrintOrdName(string allmastID)
        {
            string dSql = "SELECT Pname FROM AllMast " + Settings.dbNoLockString + " WHERE AllmastId ='" + sqlValue(allmastID) + "'";

            object objResultNameC;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection connection = dataBase.GetConnection())
            {
                objResultNameC = dataBase.ExecuteScalar(connection, CommandType.Text, dSql);
            }
            return objResultNameC == null ? string.Empty : objResultNameC.ToString().Trim();
        }
        /// <summary>
        /// Returns the items of one entity with R=0 and T=0 whose parent is the fixed '#VFG' id.
        /// </summary>
        public DataSet getVoucherFilterGroup(string strEntityID)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = " SELECT AllMast.AllMastId,AllMast.Name" +
                          " FROM AllMast  " + Settings.dbNoLockString + " " +
                          " WHERE AllMast.R=0 and AllMast.T=0 and dbo.AllMast.AllParentId = '#VFG' and EntityID='" + sqlValue(strEntityID) + "'";

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }
        /// <summary>
        /// Returns the Type 2 rows with R=0 and T=0 that match filterString, sorted by name.
        /// filterString must be a complete SQL condition.
        /// </summary>
        public DataSet getAllMastList(string filterString)
        {
            DataBase dataBase = new DataBase(_loginModel);

            string dSql = "SELECT Allmast.AllMastId,Allmast.Name" +
                          " from Allmast " + Settings.dbNoLockString + " " +
                          " WHERE Allmast.R=0 and Allmast.T= 0 AND Allmast.Type = 2 AND " + filterString + " Order By allmast.Name";

            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// The left joins keep circles that have no centre or no animator account, with null Center
        /// or Animator in those cases. Only circles with R=0 and T=0 are returned, ordered by Code.
        /// </summary>
        public DataSet getSHGCircles()
        {

            string NoLockString = Settings.dbNoLockString;
            string dSql = "SELECT ShgCircleID, Code,shgCentre.Name as Center,AcMast.Name as Animator " +
                          " FROM ShgCircle " + NoLockString + " left join " +
                          " shgCentre " + NoLockString + " on " +
                          " shgcircle.shgCentreId = shgCentre.shgCentreId left join " +
                          " AcMAst " + NoLockString + " on " +
                          " ShgCircle.AnimatorAcSubId = AcMast.acmastid  " +
                          " WHERE (ShgCirCle.R = 0) AND (shgCircle.T = 0) ORDER BY Code";

            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection connection = dataBase.GetConnection())
            {

                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns the bill types that match filterString, sorted by name. filterString forms the
        /// whole WHERE clause, so it must not be empty.
        /// </summary>
        public DataSet getAllBilltypes(string filterstring)
        {
            string dSql = "SELECT VoucherBilltypeId,Name FROM VoucherBillType " + Settings.dbNoLockString + " WHERE " + filterstring + " ORDER BY NAME";
            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }

        /// <summary>
        /// Same as getAllMastList, but for Type 1 rows.
        /// </summary>
        public DataSet getAllMastType1List(string filterstring)
        {
            string dSql = "SELECT Allmast.AllMastId,Allmast.Name from Allmast " + Settings.dbNoLockString + " WHERE Allmast.R=0 and Allmast.T= 0 AND Allmast.Type = 1 AND " + filterstring + " Order By allmast.Name";
            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, dSql);
            }
            return ds;
        }
    }


}
