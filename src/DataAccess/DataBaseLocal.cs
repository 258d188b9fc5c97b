/*
 * Implements IDataBase by going straight to a database, through one Enterprise Library Database
 * object and plain ADO.NET. A save runs in a fixed order. First a prepareDsForUpdation overload
 * stamps EDT, TNo and PhId, turns deleted rows into R=5 copies and sets the PrepareDSForUpdation
 * extended property. Then an UpdateDataset overload removes that property and writes the changed
 * rows table by table, fact table first, with a provider command builder on the caller's
 * connection and transaction. TrackUpdate stores the pre-edit rows as XML in BackLog, in the "_P"
 * database unless the P-data shares the main one, and on a VPN branch the data is also queued in
 * DataForHO or DataPForHO. Shared state is limited to the static time-zone cache and the
 * configuration read from Settings and DBConnectionInfo.Instance.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Configuration;
using System.IO;
using System.Net;
using Microsoft.Practices.EnterpriseLibrary.Data;
using MUtility = Common.Utility;
using SmUtils;
using Common;
using Common.Model;


namespace DataAccess
{
    /// <summary>
    /// Direct connection to the database of the configured provider (no web API).
    /// Everything goes through the Enterprise Library Database and plain ADO.NET, so any ADO.NET provider works:
    /// updates use the provider's DbDataAdapter and DbCommandBuilder on the caller's connection and transaction.
    /// </summary>
    internal sealed class DataBaseLocal : IDataBase
    {
        #region Declaration

        /// <summary>
        /// Every command, adapter, parameter and connection of this instance comes from this
        /// Database object, which the chosen constructor sets once; connections made with a
        /// connection string argument still use its provider factory.
        /// </summary>
        Microsoft.Practices.EnterpriseLibrary.Data.Database db = null;

        /// <summary>
        /// Filled by getIndiaTimeZone on its first call and then shared by all instances of the
        /// class.
        /// </summary>
        private static TimeZoneInfo indiaTimeZone;

        /// <summary>
        /// Used by getCloudConDbPermit only when the LicenseServiceURL app setting is missing or
        /// empty.
        /// </summary>
        private const string defaultLicenseServiceURL = "http://licensing.example/LicenseService/";

        /// <summary>
        /// The login given to the constructor; TrackUpdate takes its UserId, and the helper classes
        /// built here (LocDB, ControlDB, ConfigMastDB, CompanyDB, TranDB) receive it.
        /// </summary>
        private LoginModel _loginModel { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Database of the active connection (DataBase.setActiveConnection), else of "DefaultDB"
        /// </summary>
        public DataBaseLocal(LoginModel loginModel)
        {
            _loginModel = loginModel;
            // The key last stored by DataBase.setActiveConnection wins, so every instance built
            // after a switch talks to the switched database; before any switch the "DefaultDB"
            // entry of the configuration is used.
            db = DatabaseFactory.CreateDatabase(DBConnectionInfo.Instance != null ? DBConnectionInfo.Instance.KeyName : "DefaultDB");
        }

        public DataBaseLocal(string connectionKey, LoginModel loginModel)
        {
            _loginModel = loginModel;
            // The key names a connection entry that DatabaseFactory resolves from the application
            // configuration, independent of DBConnectionInfo.
            db = DatabaseFactory.CreateDatabase(connectionKey);
        }

        /// <summary>
        /// Database over the given provider and connection string (nothing is written into the config file)
        /// </summary>
        public DataBaseLocal(string provider, string connectionString, LoginModel loginModel)
        {
            _loginModel = loginModel;
            if (string.IsNullOrEmpty(provider))
            {
                // An empty provider name falls back to the SQL Server client, so a bare connection
                // string yields a SQL Server database.
                provider = "System.Data.SqlClient";
            }
            // DbProviderFactories.GetFactory looks the invariant name up among the registered
            // providers and throws when it is not registered, so a wrong provider fails here,
            // before any connection is made.
            db = new GenericDatabase(connectionString, DbProviderFactories.GetFactory(provider));
        }

        #endregion

        #region Common

        /// <summary>
        /// Asks the licensing server for the permit (connection) of a cloud database.
        /// Returns the server's answer, or "ERR:" + the reason when the server cannot be asked.
        /// </summary>
        public static string getCloudConDbPermit(string strPridalinCustID, string appKey, string userID, string pwd)
        {
            // Every failure, from reading the setting to reading the answer, is caught and turned
            // into an "ERR:" text, so callers test the prefix instead of catching exceptions.
            try
            {
                string baseURL = ConfigurationManager.AppSettings["LicenseServiceURL"];
                if (string.IsNullOrEmpty(baseURL))
                {
                    baseURL = defaultLicenseServiceURL;
                }
                // Without the slash the method name would be glued onto the last path segment; for
                // example a base ending in "Service" becomes "Service/GetCloudConDbPermit/" only
                // because of this step.
                if (!baseURL.EndsWith("/"))
                {
                    baseURL += "/";
                }

                // The four values form one single-quoted JSON-like text, and the whole text is
                // escaped below so that it travels as the single query-string value named data.
                string datajsonstr = "{'PridalinCustId':'" + strPridalinCustID + "','AppKey':'" + appKey + "','UserId':'" + userID + "','Password':'" + pwd + "'}";
                string url = baseURL + "GetCloudConDbPermit/?data=" + Uri.EscapeDataString(datajsonstr);

                WebRequest requestObjGet = WebRequest.Create(url);
                // WebRequest.Timeout is in milliseconds, so 180000 is three minutes; when it runs
                // out GetResponse throws a WebException, which the catch turns into an "ERR:"
                // answer.
                requestObjGet.Timeout = 180000;
                using (WebResponse responseObjGet = requestObjGet.GetResponse())
                using (StreamReader sr = new StreamReader(responseObjGet.GetResponseStream()))
                {
                    // The body is returned as text without looking at it; an error status from the
                    // server surfaces from GetResponse as a WebException and ends in the catch
                    // instead.
                    return sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // Only the message is kept; inner exceptions and the stack are dropped from the
                // answer.
                return "ERR:" + ex.Message;
            }
        }

        #endregion

        #region Execute Non Query

        //To execute the insert,update scripts by passing the connection object
        public int ExecuteNonQuery(IDbConnection connection, CommandType commandType, string commandText)
        {
            // A connection whose connection string is empty is refused as if it were null, before
            // any command is built.
            if ((connection == null) || (connection.ConnectionString.Length == 0))
                throw new ArgumentNullException("connection");

            DbCommand dbCommand = getCommand(commandType, commandText);
            // CommandTimeout is in seconds, so 5000000 is close to 58 days; getCommand's own
            // 100000 is replaced here.
            dbCommand.CommandTimeout = 5000000;
            return this.ExecuteNonQuery(connection, dbCommand);
        }

        public int ExecuteNonQuery(IDbTransaction transaction, CommandType commandType, string commandText)
        {
            // checkTransaction rejects a null transaction and one whose Connection is null, which
            // is how a committed or rolled-back transaction reports itself.
            checkTransaction(transaction);

            DbCommand dbCommand = getCommand(commandType, commandText);
            dbCommand.CommandTimeout = 5000000;
            return this.ExecuteNonQuery(transaction, dbCommand);
        }

        //The command runs on a connection of its own; its OUT parameters can be read afterwards.
        public int ExecuteNonQuery(DbCommand command)
        {
            // The connection opened here is disposed after the call; OUT parameter values stay on
            // the command, so they can be read after the connection is gone.
            using (IDbConnection connection = GetConnection())
            {
                return ExecuteNonQuery(connection, command);
            }
        }

        public int ExecuteNonQuery(IDbTransaction transaction, DbCommand command)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            // The Enterprise Library runs the command on the transaction's connection and within
            // it; the cast requires a DbTransaction of the same provider as db.
            return db.ExecuteNonQuery(command, (DbTransaction)transaction);
        }

        //To Execute the Insert,Update Scheme Data and Command Object and connection property are AND
        public int ExecuteNonQuery(IDbConnection connection, DbCommand command)
        {
            // attachConnection opens a closed connection and leaves it open, so the caller keeps
            // ownership of it; no transaction is attached to the command here.
            attachConnection(connection, command);
            return command.ExecuteNonQuery();
        }

        #endregion

        #region Execute Dataset

        /// <summary>
        /// Opens a connection of db's provider for the given string and disposes it afterwards, so
        /// the query can reach a database other than the configured one.
        /// </summary>
        public DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText)
        {
            using (IDbConnection connection = GetConnection(connectionString))
            {
                return ExecuteDataset(connection, commandType, commandText);
            }
        }

        public DataSet ExecuteDataset(IDbConnection connection, CommandType commandType, string commandText)
        {
            // Unlike the overload taking a transaction, the connection may be closed;
            // attachConnection further down opens it.
            if (connection == null)
                throw new ArgumentNullException("connection");

            DbCommand dbCommand = getCommand(commandType, commandText);
            dbCommand.CommandTimeout = 5000000;
            return ExecuteDataset(connection, dbCommand);
        }

        public DataSet ExecuteDataset(IDbTransaction transaction, CommandType commandType, string commandText)
        {
            checkTransaction(transaction);

            DbCommand dbCommand = getCommand(commandType, commandText);
            // Raised to 5000000 seconds here, while the overload taking a DbCommand keeps whatever
            // timeout the command already has.
            dbCommand.CommandTimeout = 5000000;
            return ExecuteDataset(transaction, dbCommand);
        }

        //To Execute the Command Object on a connection of its own and Return a Dataset
        public DataSet ExecuteDataset(DbCommand command)
        {
            // The connection lives only for this call; the DataSet is filled completely before it
            // is disposed.
            using (IDbConnection connection = GetConnection())
            {
                return ExecuteDataset(connection, command);
            }
        }

        //To Connection and Command Properties are AND. Execute the Command Object and Return a Dataset
        public DataSet ExecuteDataset(IDbConnection connection, DbCommand command)
        {
            // The connection is open by now, and a data adapter leaves an already open connection
            // open after Fill, so it stays with the caller.
            attachConnection(connection, command);
            return fillNewDataset(command);
        }

        //To Execute the Command Object With a Particular Transaction Object And Return a DataSet
        public DataSet ExecuteDataset(IDbTransaction transaction, DbCommand command)
        {
            checkTransaction(transaction);

            // Both must be set by hand: the adapter runs the command with whatever connection and
            // transaction the command carries.
            command.Connection = (DbConnection)transaction.Connection;
            command.Transaction = (DbTransaction)transaction;
            return fillNewDataset(command);
        }

        private DataSet fillNewDataset(DbCommand command)
        {
            // A new DataSet for each call; the adapter names the result sets Table, Table1, Table2
            // and so on.
            DataSet ds = new DataSet();
            using (DbDataAdapter da = db.GetDataAdapter())
            {
                da.SelectCommand = command;
                da.Fill(ds);
            }
            return ds;
        }

        public DataTable ExecuteDatatable(DbCommand command)
        {
            // firstTable turns a result with no table into an empty DataTable, so these overloads
            // never return null.
            return firstTable(ExecuteDataset(command));
        }

        public DataTable ExecuteDatatable(IDbConnection connection, CommandType commandType, string commandText)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            // The command keeps getCommand's 100000-second timeout; the ExecuteDataset overload
            // taking a CommandType raises it instead.
            return ExecuteDatatable(connection, getCommand(commandType, commandText));
        }

        public DataTable ExecuteDatatable(IDbConnection connection, DbCommand command)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            return firstTable(ExecuteDataset(connection, command));
        }

        public DataTable ExecuteDatatable(IDbTransaction transaction, DbCommand command)
        {
            checkTransaction(transaction);

            return firstTable(ExecuteDataset(transaction, command));
        }

        private static DataTable firstTable(DataSet ds)
        {
            // Only the first result set is returned; any further ones are filled and then dropped.
            if (ds != null && ds.Tables.Count > 0)
            {
                return ds.Tables[0];
            }
            return new DataTable();
        }

        #endregion

        #region Bulk Copy

        /// <summary>
        /// Inserts the rows of the reader into destiTableName (columns matched by name), through the provider's command builder
        /// </summary>
        public void SqlBulkCopy(IDataReader sourceReader, IDbConnection destinationCon, string destiTableName)
        {
            // The reader is closed even when loading or inserting fails, which also frees its
            // connection when the reader was opened with CloseConnection.
            try
            {
                DataTable sourceTbl = new DataTable(destiTableName);
                // Load reads the whole result into memory; loaded rows arrive as Unchanged, which
                // is why the copy further down marks them Added.
                sourceTbl.Load(sourceReader);
                SqlBulkCopy(sourceTbl, destinationCon, destiTableName);
            }
            finally
            {
                sourceReader.Close();
            }
        }

        public void SqlBulkCopy(DataSet sourceDS, IDbConnection destinationCon)
        {
            // Each table goes into the destination table of the same name, in DataSet order and
            // with no transaction, so a failure leaves the tables already copied in place.
            foreach (DataTable dt in sourceDS.Tables)
            {
                SqlBulkCopy(dt, destinationCon, dt.TableName);
            }
        }

        private void SqlBulkCopy(DataTable sourceTbl, IDbConnection destinationCon, string destiTableName)
        {
            // With no columns the column list would be empty and the SELECT invalid, so such a
            // table is skipped.
            if (sourceTbl.Columns.Count == 0)
            {
                return;
            }

            // A copy whose rows are all new, so that every (not deleted) row is inserted, the source keeps its row states
            DataTable copyTbl = sourceTbl.Copy();
            // Renamed so that the table name the adapter updates and the table in the builder's
            // SELECT agree.
            copyTbl.TableName = destiTableName;
            // AcceptChanges drops rows deleted in the copy and makes the rest Unchanged, because
            // SetAdded throws on any other state; afterwards every remaining row is Added.
            copyTbl.AcceptChanges();
            foreach (DataRow dr in copyTbl.Rows)
            {
                dr.SetAdded();
            }

            string cols = string.Empty;
            foreach (DataColumn cl in copyTbl.Columns)
            {
                cols = cols + cl.ColumnName + ",";
            }
            // Cuts the trailing comma; for example columns A, B and C give "A,B,C," and then
            // "A,B,C".
            cols = cols.Remove(cols.Length - 1, 1);

            // The builder runs its schema query on this connection, so it must be open; it is left
            // open for the caller.
            if (destinationCon.State == ConnectionState.Closed)
            {
                destinationCon.Open();
            }
            // A null DataSet makes updateTable call Update on the table itself; insertOnly builds
            // only an INSERT, so a row whose key already exists in the destination fails on that
            // key.
            updateTable(null, copyTbl, "select " + cols + " from " + destiTableName, destinationCon, null, false, true);
        }

        #endregion

        #region Execute Datareader

        /// <summary>
        /// A non-null transaction takes precedence: the reader then runs on the transaction's
        /// connection, and the connection argument is only checked for null.
        /// </summary>
        private IDataReader ExecuteReader(IDbConnection connection, IDbTransaction transaction, CommandType commandType, string commandText)
        {
            if (connection == null) throw new ArgumentNullException("connection");

            DbCommand dbCommand = getCommand(commandType, commandText);
            if (transaction != null)
            {
                return ExecuteReader(transaction, dbCommand);
            }
            return ExecuteReader(connection, dbCommand);
        }

        //The reader closes its own connection when it is closed
        public IDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText)
        {
            IDbConnection connection = GetConnection(connectionString);
            try
            {
                DbCommand dbCommand = getCommand(commandType, commandText);
                dbCommand.Connection = (DbConnection)connection;
                // CloseConnection ties the connection's life to the reader: closing or disposing
                // the reader closes the connection, so the caller must close the reader.
                return dbCommand.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                // When building or executing fails, no reader owns the connection yet, so it is
                // released here before the exception is rethrown.
                connection.Dispose();
                throw;
            }
        }

        public IDataReader ExecuteReader(string connectionString, string spName)
        {
            if ((connectionString == null) || (connectionString.Length == 0))
                throw new ArgumentNullException("connectionString");
            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            // The name is run as a stored procedure without parameters; procedures that need
            // parameters go through the DbCommand overloads.
            return ExecuteReader(connectionString, CommandType.StoredProcedure, spName);
        }

        public IDataReader ExecuteReader(IDbConnection connection, CommandType commandType, string commandText)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            return this.ExecuteReader(connection, null, commandType, commandText);
        }

        public IDataReader ExecuteReader(IDbTransaction transaction, CommandType commandType, string commandText)
        {
            checkTransaction(transaction);

            // The transaction's own connection is passed so that the reader runs inside that
            // transaction.
            return ExecuteReader(transaction.Connection, transaction, commandType, commandText);
        }

        public IDataReader ExecuteReader(IDbTransaction transaction, string spName)
        {
            checkTransaction(transaction);

            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            return ExecuteReader(transaction, CommandType.StoredProcedure, spName);
        }

        //Opens a connection of its own (or the command's), closed with the reader
        public IDataReader ExecuteReader(IDbCommand command)
        {
            return db.ExecuteReader((DbCommand)command);
        }

        public IDataReader ExecuteReader(IDbConnection connection, IDbCommand command)
        {
            attachConnection(connection, command);
            // No CommandBehavior is given, so closing the reader leaves the caller's connection
            // open.
            return command.ExecuteReader();
        }

        public IDataReader ExecuteReader(IDbTransaction transaction, IDbCommand command)
        {
            checkTransaction(transaction);

            // The Enterprise Library attaches the transaction and its connection to the command
            // before reading.
            return db.ExecuteReader((DbCommand)command, (DbTransaction)transaction);
        }

        #endregion

        #region Update Dataset

        // **********  UpdateDataset With PrepareDSForUpdation and  **********

        public void UpdateDataset(DataSet ds, EntryEnum entry, IDbConnection c, string factTableName, string factTableIdFieldName)
        {
            // The property set by prepareDsForUpdation is removed before the write starts, so each
            // preparation allows one update only; even a failed update uses it up.
            if (ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
            {
                ds.ExtendedProperties.Remove("PrepareDSForUpdation");

                // Dispose rolls back a transaction that was not committed, so an exception from
                // any table undoes the tables already written.
                using (IDbTransaction t = c.BeginTransaction())
                {
                    UpdateDataset(ds, entry, c, t, factTableName, factTableIdFieldName);
                    t.Commit();
                }
            }
            else
            {
                throw new Exception("You never Call dataBase.prepareDsForUpdation method before updateDataSet.");
            }
        }

        public void UpdateDataset(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName)
        {
            if (ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
            {
                ds.ExtendedProperties.Remove("PrepareDSForUpdation");
                // Runs on the transaction's connection; the caller decides whether to commit or
                // roll back.
                UpdateDataset(ds, entry, t.Connection, t, factTableName, factTableIdFieldName);
            }
            else
            {
                throw new Exception("You never Call dataBase.prepareDsForUpdation method before updateDataSet.");
            }
        }

        public void UpdateDataset(DataSet ds, EntryEnum entry, IDbTransaction t, DataTable dataTable)
        {
            if (ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
            {
                ds.ExtendedProperties.Remove("PrepareDSForUpdation");
                // Only the given table is written, yet the preparation property is removed for the
                // whole DataSet.
                UpdateDataset(ds, entry, t.Connection, t, dataTable);
            }
            else
            {
                throw new Exception("You never Call dataBase.prepareDsForUpdation method before updateDataSet.");
            }
        }

        public void UpdateDataset(DataSet ds, EntryEnum entry, IDbTransaction t)
        {
            // An Insert always writes with overwrite; the property is added here only when absent
            // and is removed after a successful write, so it does not carry over into a later
            // update of the same DataSet; after a failure it stays.
            if (entry == EntryEnum.Insert)
            {
                if (ds.ExtendedProperties.ContainsKey("UpdateDatasetOverwrite") == false)
                {
                    ds.ExtendedProperties.Add("UpdateDatasetOverwrite", true);
                }
            }

            if (ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
            {
                ds.ExtendedProperties.Remove("PrepareDSForUpdation");
                // With an empty fact table name no table is written first; the tables are written
                // in DataSet order.
                UpdateDataset(ds, entry, t.Connection, t, string.Empty, string.Empty);
                if (ds.ExtendedProperties.Contains("UpdateDatasetOverwrite"))
                {
                    ds.ExtendedProperties.Remove("UpdateDatasetOverwrite");
                }
            }
            else
            {
                throw new Exception("You never Called dataBase.prepareDsForUpdation method before updateDataSet.");
            }
        }

        public void UpdateDatasetOverwrite(DataSet ds, EntryEnum entry, IDbTransaction t)
        {
            // Sets or replaces the property, so that the update that follows builds key-only WHERE
            // clauses and sets every column.
            ds.ExtendedProperties["UpdateDatasetOverwrite"] = true;
            UpdateDataset(ds, entry, t);
        }

        public void updateDataSetDirect(DataSet ds, EntryEnum entry, IDbTransaction tran)
        {
            //To fill EDT
            setEntryDate(ds);

            // setEntryDate has already stamped every live row with the server time and set the
            // preparation property, so no prepareDsForUpdation call is needed; deleted rows are
            // not turned into R=5 copies on this path.
            this.UpdateDataset(ds, entry, tran);
        }

        // **********  Update Dataset without PrepareDSForUpdation: the caller's commands  **********
        // **********  Commands without a connection run on a connection of their own      **********

        public void UpdateDataset(IDbCommand insertCommand, IDbCommand deleteCommand, IDbCommand updateCommand, DataSet dataSet, string tableName)
        {
            // Null commands are allowed; the adapter throws only when a row needs a command that
            // is missing.
            IDbCommand[] commands = new IDbCommand[] { insertCommand, deleteCommand, updateCommand };
            IDbConnection ownConnection = null;
            try
            {
                foreach (IDbCommand cmd in commands)
                {
                    // Only commands without a connection get the shared connection, which is
                    // opened once for all of them; a command that already has a connection keeps
                    // it.
                    if (cmd != null && cmd.Connection == null)
                    {
                        if (ownConnection == null)
                        {
                            ownConnection = GetConnection();
                        }
                        cmd.Connection = ownConnection;
                    }
                }

                using (DbDataAdapter da = db.GetDataAdapter())
                {
                    da.InsertCommand = (DbCommand)insertCommand;
                    da.DeleteCommand = (DbCommand)deleteCommand;
                    da.UpdateCommand = (DbCommand)updateCommand;
                    // Update(dataSet, tableName) writes the table of that name only and accepts
                    // the changes of each row it writes.
                    da.Update(dataSet, tableName);
                }
            }
            finally
            {
                // Only the connection opened here is disposed; connections that the caller put on
                // the commands stay as they were.
                if (ownConnection != null)
                {
                    ownConnection.Dispose();
                }
            }
        }

        private void UpdateDataset(DataSet ds, EntryEnum entry, IDbConnection c, IDbTransaction t, DataTable tbl)
        {
            String cols = "";
            foreach (DataColumn cl in tbl.Columns)
            {
                // Read-only columns, such as expression columns, and CDT stay out of the SELECT,
                // so the builder never writes them; for example columns Id, R and CDT in table T
                // give "select Id,R from T".
                if (!(cl.ReadOnly || cl.ColumnName.ToLower() == "cdt"))
                    cols = cols + cl.ColumnName.ToString() + ",";
            }
            // Needs at least one writable column: with none, cols is empty and Remove throws.
            cols = cols.Remove(cols.Length - 1, 1);
            cols = "select " + cols + " from " + tbl.TableName.ToString();

            // Overwrite applies when the property is true or the entry is Insert; for example a
            // Modify without the property keeps the builder's default, where the WHERE clause
            // compares the original values.
            bool overwrite = (ds.ExtendedProperties.ContainsKey("UpdateDatasetOverwrite") && (bool)ds.ExtendedProperties["UpdateDatasetOverwrite"] == true)
                || entry == EntryEnum.Insert;

            try
            {
                updateTable(ds, tbl, cols, c, t, overwrite, false);
            }
            catch (Exception)
            {
                // On failure the R=5 copies made for deleted rows are removed from this table,
                // which belongs to the changes copy, and the exception is rethrown unchanged.
                if (tbl.Columns.Contains("R"))
                {
                    DataRow[] rowsInsert = tbl.Select("R=5");
                    if (rowsInsert.Length > 0)
                    {
                        TableHelper.deleteRows(rowsInsert);
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Writes the changed rows of tbl with the provider's data adapter and command builder.
        /// The select command (and so the builder's schema query) and the generated commands run on c and t.
        /// overwrite: the WHERE clause holds the key only and every column is set. insertOnly: no update/delete commands.
        /// </summary>
        private int updateTable(DataSet ds, DataTable tbl, string selectSql, IDbConnection c, IDbTransaction t, bool overwrite, bool insertOnly)
        {
            // nothing to write: no schema query for the table
            if (tbl.Rows.Count == 0)
            {
                // Update would write nothing, so no adapter, builder or schema round trip is
                // created, and 0 rows are reported.
                return 0;
            }

            using (DbDataAdapter da = db.GetDataAdapter())
            using (DbCommandBuilder cb = db.DbProviderFactory.CreateCommandBuilder())
            {
                // CreateCommandBuilder returns null for a provider that has no builder, and
                // without generated commands nothing can be written.
                if (cb == null)
                {
                    throw new NotSupportedException("The provider " + db.DbProviderFactory.GetType().FullName + " has no command builder.");
                }

                // The builder takes the table and key schema from this SELECT, so it must run on
                // the same connection and transaction as the writes that follow.
                DbCommand selectCommand = getSqlStringCommand(selectSql);
                selectCommand.Connection = (DbConnection)c;
                selectCommand.Transaction = (DbTransaction)t;
                da.SelectCommand = selectCommand;

                // Clear any existing mapping
                da.TableMappings.Clear();

                //  Attach the command builder
                cb.DataAdapter = da;

                // OverwriteChanges puts only the primary key in the WHERE clause of UPDATE and
                // DELETE, and SetAllValues makes UPDATE set every column; a table without key
                // information cannot get these commands, and GetUpdateCommand throws.
                if (overwrite)
                {
                    cb.ConflictOption = ConflictOption.OverwriteChanges;
                    cb.SetAllValues = true;
                }

                //Do not remove the Below Part.
                da.InsertCommand = cb.GetInsertCommand();
                if (!insertOnly)
                {
                    // Skipped for insertOnly, so an insert-only write builds no UPDATE or DELETE
                    // and needs no key for them.
                    da.UpdateCommand = cb.GetUpdateCommand();
                    da.DeleteCommand = cb.GetDeleteCommand();
                }

                try
                {
                    // 0 lets the adapter batch as many rows as the provider allows; an adapter
                    // without batching throws from the setter, and that is ignored.
                    da.UpdateBatchSize = 0;
                }
                catch (NotSupportedException)
                {
                    // the provider's adapter sends one row a round trip
                }

                foreach (DbCommand cmd in new DbCommand[] { da.InsertCommand, da.UpdateCommand, da.DeleteCommand })
                {
                    if (cmd == null)
                    {
                        continue;
                    }
                    // No row is refreshed from output parameters or a returned record after each
                    // write, which batched updates need.
                    cmd.UpdatedRowSource = UpdateRowSource.None;
                    cmd.CommandTimeout = 100000;
                    // Set the command object
                    cmd.Connection = (DbConnection)c;
                    cmd.Transaction = (DbTransaction)t;
                }

                //Update
                return ds == null ? da.Update(tbl) : da.Update(ds, tbl.TableName);
            }
        }

        private void UpdateDataset(DataSet dataDs, EntryEnum entry, IDbConnection c, IDbTransaction t, string factTableName, string factTableIdFieldName)
        {
            if (dataDs != null)
            {
                // GetChanges copies only the Added, Modified and Deleted rows, so the writes work
                // on a copy and the caller's DataSet is touched only by AcceptChanges at the end.
                DataSet changedDataDs = dataDs.GetChanges();
                // Nothing changed: no command is sent and the caller's row states stay as they
                // are.
                if (changedDataDs == null)
                {
                    return;
                }

                try
                {
                    if (factTableName != string.Empty)
                    {
                        // The fact table is written first, so rows of other tables that refer to
                        // it by key find its row already in the database.
                        UpdateDataset(changedDataDs, entry, c, t, changedDataDs.Tables[factTableName]);
                    }

                    foreach (DataTable table in changedDataDs.Tables)
                    {
                        // Names are compared without case, so the fact table is not written a
                        // second time.
                        if (factTableName.ToLower() == table.TableName.ToLower())
                        {
                            continue;
                        }
                        UpdateDataset(changedDataDs, entry, c, t, table);
                    }

                }
                catch (Exception ex)
                {
                    // The R=5 copies are removed from the changes copy, and the DALException
                    // carries that copy; the caller's DataSet keeps its pending changes, because
                    // AcceptChanges is not reached.
                    this.rivertUpdateDs(changedDataDs);
                    throw new DALException(ex.Message, ex, changedDataDs);
                }
                // Runs only after every table has been written; R=5 copies in the caller's DataSet
                // become Unchanged rows and its deleted rows are removed.
                dataDs.AcceptChanges();
            }
        }

        #endregion

        #region ExecuteScalar

        public object ExecuteScalar(string connectionString, CommandType commandType, string commandText)
        {
            using (IDbConnection connection = GetConnection(connectionString))
            {
                // The value is read before the connection opened for it is disposed.
                return ExecuteScalar(connection, commandType, commandText);
            }
        }

        public object ExecuteScalar(string connectionString, string spName)
        {
            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            return ExecuteScalar(connectionString, CommandType.StoredProcedure, spName);
        }

        public object ExecuteScalar(IDbConnection connection, CommandType commandType, string commandText)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            // Keeps getCommand's 100000-second timeout; the ExecuteNonQuery and ExecuteDataset
            // text overloads raise theirs.
            return this.ExecuteScalar(connection, getCommand(commandType, commandText));
        }

        public object ExecuteScalar(IDbConnection connection, string spName)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            return ExecuteScalar(connection, CommandType.StoredProcedure, spName);
        }

        public object ExecuteScalar(IDbTransaction transaction, CommandType commandType, string commandText)
        {
            checkTransaction(transaction);

            return this.ExecuteScalar(transaction, getCommand(commandType, commandText));
        }

        public object ExecuteScalar(IDbTransaction transaction, string spName)
        {
            checkTransaction(transaction);

            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            return ExecuteScalar(transaction, CommandType.StoredProcedure, spName);
        }

        public object ExecuteScalar(IDbCommand command)
        {
            using (IDbConnection connection = GetConnection())
            {
                return ExecuteScalar(connection, command);
            }
        }

        public object ExecuteScalar(IDbConnection connection, IDbCommand command)
        {
            attachConnection(connection, command);
            // ExecuteScalar returns the first column of the first row, or null when there is no
            // row, so callers test for both null and DBNull.
            return command.ExecuteScalar();
        }

        public object ExecuteScalar(IDbTransaction transaction, IDbCommand command)
        {
            checkTransaction(transaction);

            // The Enterprise Library attaches the transaction and its connection before running
            // the command.
            return db.ExecuteScalar((DbCommand)command, (DbTransaction)transaction);
        }

        #endregion

        #region FillDataSet

        public void FillDataset(string connectionString, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames)
        {
            using (IDbConnection connection = GetConnection(connectionString))
            {
                // With no transaction, the private overload fills through an adapter on this
                // connection.
                FillDataset(connection, null, commandType, commandText, dataSet, tableNames);
            }
        }

        public void FillDataset(string connectionString, string spName, DataSet dataSet, string[] tableNames)
        {
            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            FillDataset(connectionString, CommandType.StoredProcedure, spName, dataSet, tableNames);
        }

        public void FillDataset(IDbConnection connection, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames)
        {
            FillDataset(connection, null, commandType, commandText, dataSet, tableNames);
        }

        public void FillDataset(IDbConnection connection, string spName, DataSet dataSet, string[] tableNames)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");
            if (dataSet == null)
                throw new ArgumentNullException("dataSet");
            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            FillDataset(connection, null, CommandType.StoredProcedure, spName, dataSet, tableNames);
        }

        public void FillDataset(IDbTransaction transaction, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames)
        {
            checkTransaction(transaction);

            FillDataset(transaction.Connection, transaction, commandType, commandText, dataSet, tableNames);
        }

        public void FillDataset(IDbTransaction transaction, string spName, DataSet dataSet, string[] tableNames)
        {
            checkTransaction(transaction);

            if (dataSet == null)
                throw new ArgumentNullException("dataSet");
            if ((spName == null) || (spName.Length == 0))
                throw new ArgumentNullException("spName");

            FillDataset(transaction.Connection, transaction, CommandType.StoredProcedure, spName, dataSet, tableNames);
        }

        public int FillDatasetUsingRange(IDbConnection connection, CommandType commandType, string commandText, DataSet dataSet, string tableName, int StartRecord, int MaxRecords)
        {
            DbCommand dbCommand = getCommand(commandType, commandText);
            // The connection is not opened here; if it is closed, each Fill opens and closes it.
            dbCommand.Connection = (DbConnection)connection;

            using (DbDataAdapter da = db.GetDataAdapter())
            {
                da.SelectCommand = dbCommand;
                string sourceTable = "Table";
                da.TableMappings.Add(sourceTable, tableName);
                int TotalRecords = 0;
                // MaxRecords 0 reads the whole result in pages of 1000, running the query again
                // for each page and skipping the rows already read; for example 2500 rows give
                // fills of 1000, 1000, 500 and 0, so TotalRecords is 2500.
                if (MaxRecords == 0)
                {
                    // all the rows, in pages of 1000
                    StartRecord = 0;
                    MaxRecords = 1000;
                    int initRows = 0;
                    do
                    {
                        initRows = da.Fill(dataSet, StartRecord, MaxRecords, tableName);
                        StartRecord += initRows;
                    }
                    while (initRows != 0);
                    TotalRecords = StartRecord;
                }
                else
                {
                    // Otherwise one page is read, MaxRecords rows from StartRecord on, and the
                    // number of rows actually added is returned.
                    TotalRecords = da.Fill(dataSet, StartRecord, MaxRecords, tableName);
                }

                return TotalRecords;
            }
        }

        private void FillDataset(IDbConnection connection, IDbTransaction transaction, CommandType commandType, string commandText, DataSet dataSet, string[] tableNames)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            if (dataSet == null) throw new ArgumentNullException("dataSet");

            DbCommand dbCommand = getCommand(commandType, commandText);
            dbCommand.CommandTimeout = 5000000;

            if (transaction != null)
            {
                // Inside a transaction the Enterprise Library fills the tables named in tableNames
                // on the transaction's connection; the connection argument is then only checked
                // for null.
                db.LoadDataSet(dbCommand, dataSet, tableNames, (DbTransaction)transaction);
            }
            else
            {
                dbCommand.Connection = (DbConnection)connection;
                using (DbDataAdapter da = db.GetDataAdapter())
                {
                    da.SelectCommand = dbCommand;

                    string sourceTable = "Table";
                    // The adapter names its result sets Table, Table1 and so on; for example
                    // tableNames {"A","B"} maps Table to A and Table1 to B, and tableNames must
                    // not be null here.
                    for (int i = 0; i < tableNames.Length; i++)
                    {
                        string spName = (i == 0) ? sourceTable : sourceTable + i;
                        da.TableMappings.Add(spName, tableNames[i]);
                    }

                    // Result sets beyond the mapped names keep the adapter's default names and
                    // arrive as extra tables.
                    da.Fill(dataSet);
                }
            }
        }

        //Fills on a connection of its own
        public void FillDataset(IDbCommand command, DataSet dataSet, string tableName)
        {
            using (IDbConnection connection = GetConnection())
            {
                FillDataset(connection, command, dataSet, tableName);
            }
        }

        public void FillDataset(IDbConnection connection, IDbCommand command, DataSet dataSet, string tableName)
        {
            if (dataSet == null)
                throw new ArgumentNullException("dataSet");
            // Opens a closed connection and leaves it open afterwards.
            attachConnection(connection, command);
            using (DbDataAdapter da = db.GetDataAdapter())
            {
                da.SelectCommand = (DbCommand)command;
                //If DataType mismatch in dataReader and Datatable Schema, loading via Datareader fails,
                //so Implemented with Fill
                da.Fill(dataSet, tableName);
            }
        }

        public void FillDataset(IDbTransaction transaction, IDbCommand command, DataSet dataSet, string tableName)
        {
            checkTransaction(transaction);

            if (dataSet == null)
                throw new ArgumentNullException("dataSet");

            // The Enterprise Library fills tableName on the transaction's connection and within
            // the transaction.
            db.LoadDataSet((DbCommand)command, dataSet, tableName, (DbTransaction)transaction);
        }

        // **********  When factTableID = "" or null,clears all passed dataset tables  **********
        // **********  When factTableID != "",  id not exist, it create a new row and fill it with factTableID  **********

        public void FillDataSetByIDWithBlank(IDbCommand command, DataSet dataSet, string tableName, string factTableField, string factTableID)
        {
            if (factTableID == null || factTableID == string.Empty)
            {
                // Clear removes the rows but keeps the schema, so the form's table stays bindable.
                dataSet.Tables[tableName].Clear();
            }
            else
            {
                // Fill adds to what the table holds; when the table has a primary key, a row with
                // the same key is updated instead.
                FillDataset(command, dataSet, tableName);
                if (dataSet.Tables[tableName].Rows.Count == 0)
                {
                    // A non-empty id with no stored row yields one Added row that carries only the
                    // id, so after this call the table is not empty.
                    DataRow finalRow = dataSet.Tables[tableName].NewRow();
                    finalRow[factTableField] = factTableID;
                    dataSet.Tables[tableName].Rows.Add(finalRow);
                }
            }
        }

        private void FillDatasetByID(DataSet ds, IDbConnection cnn, IDbTransaction t, string factTableField, string factTableId, int includeExclude, string[] tableList)
        {
            if (cnn == null)
                throw new ArgumentNullException("connection");
            if (ds == null)
                throw new ArgumentNullException("dataSet");

            if (factTableId == null || factTableId == string.Empty)
            {
                // An empty id clears every table, whatever includeExclude and tableList say.
                ds.Clear();
                return;
            }

            // The id column name without its last two characters; for example "VoucherId" gives
            // "Voucher", the value matched against LogMast.FactTblName, and a name shorter than
            // two characters throws.
            string factTbleNameWithoutId = factTableField.Substring(0, factTableField.Length - 2);
            // Tables are filled one at a time, so a child may arrive before its parent;
            // constraints stay off after the call.
            ds.EnforceConstraints = false;
            try
            {
                string sql;
                foreach (DataTable dataTable in ds.Tables)
                {
                    if (tableList != null)
                    {
                        bool found = false;
                        foreach (string strVal in tableList)
                        {
                            if (dataTable.TableName.ToString().ToLower() == strVal.ToLower())
                            {
                                found = true;
                            }
                        }
                        // 1: only the listed tables, else: all but the listed tables
                        if ((includeExclude == 1) != found)
                        {
                            // For example includeExclude 1 with tableList {"LogMast"} fills only
                            // LogMast, and 0 with the same list fills every other table.
                            continue;
                        }
                    }

                    if (dataTable.TableName.ToLower() == "logmast")
                    {
                        sql = string.Empty;
                        foreach (DataColumn dc in dataTable.Columns)
                        {
                            // CDT is not read, so that column keeps its DataTable default.
                            if (dc.ColumnName.ToLower() == "cdt")
                                continue;
                            sql = sql + "," + dc.ColumnName;
                        }
                        //Removal of 1st comma
                        sql = sql.Substring(1);
                        // LogMast is matched by FactTableId, not by the id column; TOP 1 with
                        // FactTblName descending prefers a row with that name over one with a null
                        // name, because SQL Server sorts nulls lowest.
                        sql = "select top 1 " + sql + " from logmast " + Settings.dbNoLockString + "  where facttableid=@factTableId";
                        sql = sql + " and (facttblName=@factTblName or facttblName is null) order by facttblname desc";
                    }
                    else if (Settings.companyInfo.IsVPNUpdate)
                    {
                        sql = string.Empty;
                        foreach (DataColumn dc in dataTable.Columns)
                        {
                            // On a VPN branch only the DataTable's own writable columns are read,
                            // not every column the database table has.
                            if (dc.ReadOnly)
                                continue;

                            if (dc.ColumnName.ToLower() == "cdt")
                                continue;
                            sql = sql + "," + dc.ColumnName;
                        }
                        //Removal of 1st comma
                        sql = sql.Substring(1);
                        // r<>5 leaves out the rows kept for deleted entries, and every table
                        // filled this way must have an SlNo column for the ORDER BY.
                        sql = "select " + sql + " from " + dataTable.TableName.ToString() + Settings.dbNoLockString + "  where " + factTableField + "=@factTableId and r<>5 order by SlNo ";
                    }
                    else
                    {
                        // Without VPN every database column is read, and Fill adds to the
                        // DataTable any column it lacks.
                        sql = "select * from " + dataTable.TableName.ToString() + Settings.dbNoLockString + "  where " + factTableField + "=@factTableId and r<>5 order by SlNo ";
                    }

                    DbCommand cmd = getSqlStringCommand(sql);
                    // The id travels as a parameter; only table and column names are written into
                    // the SQL text.
                    addInParameter(cmd, "@factTableId", DbType.String, factTableId);
                    if (dataTable.TableName.ToLower() == "logmast")
                    {
                        addInParameter(cmd, "@factTblName", DbType.String, factTbleNameWithoutId);
                    }

                    cmd.CommandTimeout = 100000;
                    // a read inside the caller's transaction carries that transaction
                    cmd.Transaction = (DbTransaction)t;
                    // The table is filled on the given connection, which is opened if needed and
                    // left open.
                    this.FillDataset(cnn, cmd, ds, dataTable.TableName);

                    if (dataTable.Rows.Count == 0)
                    {
                        // A table with no stored rows gets one Added row: LogMast and LogDet get
                        // FactTableId and the upper-cased name, and any other table whose name
                        // differs from the id column name gets the id.
                        DataRow finalRow = dataTable.NewRow();

                        if (dataTable.TableName.ToLower() == "logmast" || dataTable.TableName.ToLower() == "logdet")
                        {
                            finalRow["FactTableId"] = factTableId;
                            finalRow["FactTblname"] = factTbleNameWithoutId.ToUpper();
                        }
                        else if (dataTable.TableName.ToLower() != factTableField.ToLower())
                            finalRow[factTableField] = factTableId;
                        dataTable.Rows.Add(finalRow);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing column in the blank row, is wrapped together
                // with the partly filled DataSet.
                throw new DALException("Error Retriving Data", ex, ds);
            }
        }

        public void FillDatasetByID(DataSet ds, IDbTransaction t, string factTableField, string factTableId)
        {
            checkTransaction(t);

            // includeExclude 0 with a null list fills every table of the DataSet.
            this.FillDatasetByID(ds, t.Connection, t, factTableField, factTableId, 0, null);
        }

        public void FillDatasetByID(DataSet ds, IDbConnection c, string factTableField, string factTableId)
        {
            this.FillDatasetByID(ds, c, null, factTableField, factTableId, 0, null);
        }

        public void FillDatasetByID(DataSet ds, IDbConnection c, string factTableField, string factTableId, int includeExclude, string[] tableList)
        {
            this.FillDatasetByID(ds, c, null, factTableField, factTableId, includeExclude, tableList);
        }

        #endregion

        #region TrackUpdate

        /// <summary>
        /// This function can be used to get one dataset as a back-up.This is actually adde to that requirement
        /// </summary>
        public void TrackUpdate(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName)
        {
            if (ds.ExtendedProperties.Contains("UpdateFlagAsItIs"))
            {
                // A DataSet flagged UpdateFlagAsItIs is saved without any back log.
                return;
            }

            TrackUpdate(ds, entry, t, factTableName, factTableIdFieldName, null);
        }

        public void TrackUpdate(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName, RelationData RelationDs)
        {
            // The login's user id becomes the BID of the back-log row.
            TrackUpdate(ds, entry, t, factTableName, factTableIdFieldName, RelationDs, _loginModel.UserId);
        }

        /// <summary>
        /// Modify/Delete: the original rows (as XML) go into BackLog, in database "db_P" unless the P-data is in the same database
        /// </summary>
        public void TrackUpdate(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string factTableIdFieldName, RelationData RelationDs, string UserID)
        {
            // Only Modify and Delete are logged; any other entry writes nothing.
            if (entry == EntryEnum.Modify || entry == EntryEnum.Delete)
            {
                int logFlag = 0;
                string logDesc = "";

                //To get the user id of the transaction
                string strUserID = UserID;
                // The first row of the fact table supplies TNo, EDT, mid, uid or oid, LocId and
                // PhId, so these columns must exist.
                DataRow factRow = ds.Tables[factTableName].Rows[0];
                string tno = factRow["TNo"].ToString();

                DataSet cpyDS = ds.Copy();

                if (entry == EntryEnum.Delete)
                {
                    logFlag = 1;
                    logDesc = "Delete";
                }

                // RejectChanges on the copy takes every row back to its last accepted values:
                // modified rows regain their originals, deleted rows return and added rows
                // disappear; so TrackUpdate must run before the update accepts the changes, or the
                // copy equals the new data.
                cpyDS.RejectChanges();

                if (entry == EntryEnum.Modify)
                {
                    if (cpyDS.Tables.Contains("logmast"))
                    {
                        if (cpyDS.Tables["logmast"].Rows.Count > 0)
                        {
                            // For Modify the description is LogMast's logdesc as it was before the
                            // edit, with quotes doubled because it goes into the SQL text; for
                            // Delete it stays "Delete".
                            logDesc = MUtility.CleanString(cpyDS.Tables["logmast"].Rows[0]["logdesc"].ToString());
                        }
                    }
                }

                // To generate Back Log Id
                string backLogId = MUtility.GenerateId("BackLog");

                // The date-time stamp of the entry, to the minute
                DateTime entryDT = toMinute(Convert.ToDateTime(factRow["EDT"]));
                // The pre-edit rows as XML with an inline schema, so they can be read back into a
                // DataSet of the same shape.
                string strXmlDs = getXmlWithSchema(cpyDS);

                string OId = string.Empty;
                if (ds.Tables[factTableName].Columns.Contains("oid")) //OId is extra column, in case initial data is save with HOJID2 [Software ID]
                    OId = factRow["oid"].ToString();
                else
                    OId = factRow["uid"].ToString();

                //Save it in to the database(in BackLog table)
                string sql = "Insert into BackLog (BackLogId,FactId,EDT,mid,uid,xmlDs,LocId,PhId,FactTblName,TNo,logdesc,LogFlag,BID) values (@BackLogId,@FactId,@EDT,@mid,@uid,'" + MUtility.CleanString(strXmlDs) + "',@LocId,@PhId,@FactTblName,@TNo,'" + logDesc + "'," + logFlag + ",@BID)";
                // xmlDs and logdesc are written into the SQL text with quotes doubled, and the
                // other values go as parameters; LogFlag is 1 for Delete and 0 for Modify.
                DbCommand cmd = getSqlStringCommand(sql);
                cmd.CommandTimeout = 5000000;
                addInParameter(cmd, "@BackLogId", DbType.String, backLogId);
                addInParameter(cmd, "@FactId", DbType.String, factRow[factTableIdFieldName].ToString());
                // The fact row's EDT truncated to the minute, for example 10:42:37 becomes
                // 10:42:00; the head-office copy gets the same value.
                addInParameter(cmd, "@EDT", DbType.DateTime, entryDT);
                addInParameter(cmd, "@mid", DbType.String, factRow["mid"].ToString());
                addInParameter(cmd, "@uid", DbType.String, OId);
                addInParameter(cmd, "@LocId", DbType.String, factRow["LocId"].ToString());
                addInParameter(cmd, "@PhId", DbType.String, factRow["PhId"].ToString());
                addInParameter(cmd, "@FactTblName", DbType.String, factTableName);
                addInParameter(cmd, "@TNo", DbType.String, tno);
                addInParameter(cmd, "@BID", DbType.String, strUserID);

                // The insert uses the transaction's own connection, so it commits or rolls back
                // with the entry.
                IDbConnection connection = t.Connection;
                string db_name = connection.Database;

                // Only 0 switches: the back log then lives in a database named like the current
                // one plus "_P", for example "Books" becomes "Books_P"; any other value keeps the
                // current database.
                if (Settings.softwareInfo.IsPDataInSameDB == 0)
                {
                    connection.ChangeDatabase(db_name + "_P");
                }
                try
                {
                    ExecuteNonQuery(t, cmd);

                    #region For HO
                    // Runs while the connection still points at the _P database, so the DataPForHO
                    // row is inserted there as well.
                    UpdateBackLogForHO(cpyDS, ds, backLogId, "BackLog", entry, t, entryDT, OId, factTableName, logDesc);
                    #endregion
                }
                finally
                {
                    // The finally block switches back even when the insert fails, so later
                    // commands of the transaction do not run against the _P database.
                    if (Settings.softwareInfo.IsPDataInSameDB == 0)
                    {
                        connection.ChangeDatabase(db_name);
                    }
                }
            }
        }

        /// <summary>
        /// This function can be used to get one dataset as a back-up.This is actually adde to that requirement
        /// </summary>
        /// <param name="strUserID">UserID - UserProfile.ACCESSNAME </param>
        /// <param name="strMID">Machine NAme - String</param>
        /// <param name="strLocID">UserProfile.LOCMAST.LOCCODE</param>
        /// <param name="strPhID">UserProfile.LOCMAST.LOCCODE</param>
        public void TrackUpdate(DataSet ds, EntryEnum entry, IDbTransaction t, string factTableName, string strUserID, string strMID, string strLocID, string strPhID)
        {
            if (ds.ExtendedProperties.Contains("UpdateFlagAsItIs"))
            {
                return;
            }

            // This overload logs Modify only; a Delete writes nothing.
            if (entry == EntryEnum.Modify)
            {
                DataSet cpyDS = ds.Copy();

                cpyDS.RejectChanges();

                string strLogDesc = "";
                if (cpyDS.Tables.Contains("logmast"))
                {
                    if (cpyDS.Tables["logmast"].Rows.Count > 0)
                    {
                        strLogDesc = MUtility.CleanString(cpyDS.Tables["logmast"].Rows[0]["logdesc"].ToString());
                    }
                }

                // To generate Back Log Id
                string strBackLogId = MUtility.GenerateId("BackLog");

                // The date-time stamp, to the minute
                DateTime entryDT = toMinute(DateTime.Now);
                string strXmlDs = getXmlWithSchema(cpyDS);

                //Save it in to the database(in BackLog table)
                string sql = "Insert into BackLog (BackLogId,FactId,EDT,mid,uid,xmlDs,LocId,PhId,FactTblName,logdesc) values (@BackLogId,@FactId,@EDT,@mid,@uid,'" + MUtility.CleanString(strXmlDs) + "',@LocId,@PhId,@FactTblName,'" + strLogDesc + "')";
                DbCommand cmd = getSqlStringCommand(sql);
                cmd.CommandTimeout = 5000000;
                addInParameter(cmd, "@BackLogId", DbType.String, strBackLogId);
                // FactId gets the table name, not a row id, and EDT is this machine's time to the
                // minute; no TNo, LogFlag or BID is written.
                addInParameter(cmd, "@FactId", DbType.String, factTableName);
                addInParameter(cmd, "@EDT", DbType.DateTime, entryDT);
                addInParameter(cmd, "@mid", DbType.String, strMID);
                addInParameter(cmd, "@uid", DbType.String, strUserID);
                addInParameter(cmd, "@LocId", DbType.String, strLocID);
                addInParameter(cmd, "@PhId", DbType.String, strPhID);
                addInParameter(cmd, "@FactTblName", DbType.String, factTableName);

                IDbConnection connection = t.Connection;
                string db_name = connection.Database;

                if (Settings.softwareInfo.IsPDataInSameDB == 0)
                {
                    connection.ChangeDatabase(db_name + "_P");
                }
                try
                {
                    ExecuteNonQuery(t, cmd);

                    // The user id goes where the other overload passes the fact row's oid or uid.
                    UpdateBackLogForHO(cpyDS, ds, strBackLogId, "BackLog", entry, t, entryDT, strUserID, factTableName, strLogDesc);
                }
                finally
                {
                    if (Settings.softwareInfo.IsPDataInSameDB == 0)
                    {
                        connection.ChangeDatabase(db_name);
                    }
                }
            }
        }

        private static DateTime toMinute(DateTime value)
        {
            // Seconds and smaller parts are dropped, and the result has Kind Unspecified whatever
            // the input had.
            return new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0);
        }

        //The DataSet as XML with its schema (as written to a file)
        private static string getXmlWithSchema(DataSet ds)
        {
            string strTempFile = Path.GetTempFileName();
            try
            {
                // WriteSchema puts the schema inline, and the temporary file is deleted in the
                // finally even when writing or reading fails.
                ds.WriteXml(strTempFile, System.Data.XmlWriteMode.WriteSchema);
                return File.ReadAllText(strTempFile);
            }
            finally
            {
                File.Delete(strTempFile);
            }
        }

        #endregion

        #region UpdatdeDataForHO

        public void UpdateDataForHO(DataSet dataForHoDS, EntryEnum entry, IDbTransaction t, string factTableName, string factTableNameId)
        {
            // DataForHO holds the main data, while UpdateDataPForHO queues into DataPForHO for the
            // P-data and logs.
            insertForHO("DataForHO", "DataForHoId", dataForHoDS, entry, t, factTableName, factTableNameId);
        }

        public void UpdateDataPForHO(DataSet dataPForHoDS, EntryEnum entry, IDbTransaction t, string factTableName, string factTableNameId)
        {
            insertForHO("DataPForHO", "DataPForHoId", dataPForHoDS, entry, t, factTableName, factTableNameId);
        }

        /// <summary>
        /// VPN branch only: the DataSet (XML with schema) goes into DataForHO / DataPForHO, to be sent to the head office
        /// </summary>
        private void insertForHO(string hoTableName, string hoTableIdField, DataSet hoDS, EntryEnum entry, IDbTransaction t, string factTableName, string factTableNameId)
        {
            LocDB objLocDB = new LocDB(_loginModel);
            // Only a VPN branch queues anything: with IsVPNUpdate off, or when LocDB.isHeadOffice
            // is true for the active PHID, nothing is written.
            if (!(Settings.companyInfo.IsVPNUpdate && !objLocDB.isHeadOffice(Settings.companyInfo.ActivePHID)))
            {
                return;
            }

            #region VPN update
            // IsNewData is "1" only for Insert and "0" for every other entry.
            string strUpdateFlag = "1";
            if (entry != EntryEnum.Insert)
            {
                strUpdateFlag = "0";
            }
            ControlDB contr = new ControlDB(_loginModel);

            // The id and ControlDB's sequence value are taken before the emptiness check, so they
            // are drawn even when nothing ends up inserted.
            string uniqueId = MUtility.GenerateId(hoTableName);
            string seqNo = contr.newSequenceID(hoTableName);

            // Nothing is written when the DataSet is null or has no tables, or when its fact table
            // has no rows.
            if (hoDS != null && hoDS.Tables.Count > 0 && hoDS.Tables[factTableName].Rows.Count > 0)
            {
                DataRow dr = hoDS.Tables[factTableName].Rows[0];
                string tno = dr["TNo"].ToString();

                #region Datetime Args
                // to the minute
                DateTime factEdt = toMinute(Convert.ToDateTime(dr["Edt"]));
                string strFactTableIdVal = dr[factTableNameId].ToString();
                string strLocID = dr["LocID"].ToString();
                string strPhID = dr["PhID"].ToString();
                //Current date
                DateTime eDt = toMinute(DateTime.Now);
                #endregion

                byte[] bytes; // Array to save the data into the database
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    // The whole DataSet, schema included, goes as XML bytes into ByteData, whereas
                    // BackLog stores its XML as text.
                    hoDS.WriteXml(memoryStream, System.Data.XmlWriteMode.WriteSchema);
                    bytes = memoryStream.ToArray();
                }

                // Every value travels as a parameter, FactCode always being "NA"; the insert runs
                // in the caller's transaction, so the queued row commits or rolls back with the
                // entry.
                string sql = "Insert into " + hoTableName + " (" + hoTableIdField + ",FactTableId,EDT,LocId,PhId,FactTable,FactCode,IsNewData,TNo,FactEdt,ByteData,SeqNo) values (@HoId, @strFactTableIdVal, @strEDt,  @strLocID, @strPhID, @factTableName, @strFactCode, @strIsNewData, @strTno, @strFactEdt, @bytes, @strSeqNo)";

                DbCommand cmd = getSqlStringCommand(sql);
                addInParameter(cmd, "@HoId", DbType.String, uniqueId);
                addInParameter(cmd, "@strFactTableIdVal", DbType.String, strFactTableIdVal);
                addInParameter(cmd, "@strEDt", DbType.DateTime, eDt);
                addInParameter(cmd, "@strLocID", DbType.String, strLocID);
                addInParameter(cmd, "@strPhID", DbType.String, strPhID);
                addInParameter(cmd, "@factTableName", DbType.String, factTableName);
                addInParameter(cmd, "@strFactCode", DbType.String, "NA");
                addInParameter(cmd, "@strIsNewData", DbType.String, strUpdateFlag);
                addInParameter(cmd, "@strTno", DbType.String, tno);
                addInParameter(cmd, "@strFactEdt", DbType.DateTime, factEdt);
                addInParameter(cmd, "@bytes", DbType.Binary, bytes);
                addInParameter(cmd, "@strSeqNo", DbType.String, seqNo);

                //Commit
                ExecuteNonQuery(t, cmd);
            }
            #endregion
        }

        private void UpdateBackLogForHO(DataSet oldDS, DataSet newDS, string logTblId, string logTblName, EntryEnum entry, IDbTransaction t, DateTime edt,
            string strUserID, string factTableName, string logDesc)
        {
            ConfigMastDB configDB = new ConfigMastDB(_loginModel);
            // Returns unless VPN update is on or #CM644 is 1 for the user; off VPN with #CM644 = 1
            // the log row is built, but insertForHO then queues nothing, since it requires a VPN
            // branch.
            double showDataFlow = configDB.getConfigNByID("#CM644", strUserID);
            if (!Settings.companyInfo.IsVPNUpdate && showDataFlow != 1)
            {
                return;
            }

            // A one-row table shaped like BackLog, including uid and LogDesc.
            DataSet logHODS = getLogHODS(logTblName, true);

            DataRow nwdr = newDS.Tables[factTableName].Rows[0];
            // The id column is the fact table name plus "id"; for example table Voucher needs a
            // column Voucherid, found without regard to case.
            string factFldVal = nwdr[factTableName + "id"].ToString();

            string strXmldsBackLog = MUtility.CleanString(getXmlWithSchema(oldDS));
            // The values follow getLogHODS's column order: id, factid, EDt, Mid, xmlds, LocId,
            // PhID, FactTblName, TNo, uid, LogDesc.
            logHODS.Tables[0].Rows.Add(new object[] { logTblId, factFldVal, edt, nwdr["mid"].ToString(), strXmldsBackLog,
                nwdr["LocId"].ToString(), nwdr["PhId"].ToString(), factTableName, nwdr["TNo"].ToString(), strUserID, logDesc });

            //Post the back log data to the DataPForH0 Table
            UpdateDataPForHO(logHODS, entry, t, logTblName, logTblName + "Id");
        }

        public void UpdatePhotoSignForHO(DataSet oldDS, DataSet newDS, string logTblId, string logTblName, EntryEnum entry, IDbTransaction t, string strEdt, string strUserID, string factTableName, string logDesc)
        {
            LocDB objLocDB = new LocDB(_loginModel);
            if (!(Settings.companyInfo.IsVPNUpdate && !objLocDB.isHeadOffice(Settings.companyInfo.ActivePHID)))
            {
                return;
            }

            // Nine columns without uid and LogDesc, matching the nine values added below; strEdt
            // goes into the DateTime column EDt, so it must convert to a date.
            DataSet logHODS = getLogHODS(logTblName, false);

            DataRow nwdr = newDS.Tables[factTableName].Rows[0];
            string factFldVal = nwdr[factTableName + "id"].ToString();

            string strXmldsBackLog = MUtility.CleanString(getXmlWithSchema(oldDS));
            logHODS.Tables[0].Rows.Add(new object[] { logTblId, factFldVal, strEdt, nwdr["mid"].ToString(),
                strXmldsBackLog, nwdr["LocId"].ToString(), nwdr["PhId"].ToString(), factTableName, nwdr["TNo"].ToString() });

            //Post the data to the DataPForH0 Table
            UpdateDataPForHO(logHODS, entry, t, logTblName, logTblName + "Id");
        }

        //The one-row log DataSet sent to the head office (with uid and LogDesc for a back log)
        private static DataSet getLogHODS(string logTblName, bool withUserAndDesc)
        {
            DataSet logHODS = new DataSet();
            // insertForHO looks this table up by the log table name as its fact table, and reads
            // the id column logTblName + "id" under the name logTblName + "Id", which matches
            // without regard to case.
            DataTable logTbl = logHODS.Tables.Add(logTblName);
            logTbl.Columns.Add(logTblName + "id", typeof(string));
            logTbl.Columns.Add("factid", typeof(string));
            logTbl.Columns.Add("EDt", typeof(DateTime));
            logTbl.Columns.Add("Mid", typeof(string));
            logTbl.Columns.Add("xmlds", typeof(string));
            logTbl.Columns.Add("LocId", typeof(string));
            logTbl.Columns.Add("PhID", typeof(string));
            logTbl.Columns.Add("FactTblName", typeof(string));
            logTbl.Columns.Add("TNo", typeof(string));
            if (withUserAndDesc)
            {
                logTbl.Columns.Add("uid", typeof(string));
                logTbl.Columns.Add("LogDesc", typeof(string));
            }
            return logHODS;
        }

        #endregion

        #region VPN ToHO - Sending Data to Head Office while the VPN Connection is Reconnected!

        public void sendDataPForHO()
        {
            LocDB objLocDB = new LocDB(_loginModel);
            // On a VPN branch only; the loop ends only when getDataPForHOandUpdate returns false.
            if (Settings.companyInfo.IsVPNUpdate && !objLocDB.isHeadOffice(Settings.companyInfo.ActivePHID))
            {
                VPN_HelperDB vpnDb = new VPN_HelperDB(_loginModel);
                // one pending row a call, until none is left
                while (vpnDb.getDataPForHOandUpdate())
                {
                }
            }
        }

        #endregion

        #region Post Anyway

        public void postanyway(DataSet ds, EntryEnum entry)
        {
            postanyway(ds, entry, string.Empty);
        }

        /// <summary>
        /// Prepares (when not yet done: server time as EDT, the TNo the rows carry) and updates the DataSet in a transaction of its own,
        /// on the given connection string, or on the default connection when it is empty
        /// </summary>
        public void postanyway(DataSet ds, EntryEnum entry, String connectionString)
        {
            try
            {
                // The connection opened here is disposed at the end, whatever the outcome.
                using (IDbConnection c = string.IsNullOrEmpty(connectionString) ? GetConnection() : GetConnection(connectionString))
                {
                    // A DataSet that is already prepared is written as it is; otherwise the TNo
                    // comes from the first live row of the first table, and an Insert without one
                    // takes a new number from TranDB on this connection.
                    if (!ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
                    {
                        string strTNo = getCarriedTNo(ds);
                        if (strTNo == string.Empty && entry == EntryEnum.Insert)
                        {
                            strTNo = TranDB.getTranNoByCon(c, _loginModel);
                        }
                        // GetEntrydt(c) supplies the server time that becomes EDT.
                        prepareDsForUpdation(ds, entry, GetEntrydt(c), strTNo, c);
                    }

                    using (IDbTransaction t = c.BeginTransaction())
                    {
                        // UpdateDataset removes the preparation property, and an Insert writes
                        // with overwrite.
                        UpdateDataset(ds, entry, t);
                        t.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from preparation to commit, is wrapped with the DataSet; a
                // transaction that was not committed is rolled back when it is disposed.
                throw new DALException("Updatefailure", ex, ds);
            }
        }

        //TNo of the first row of the first table
        private static string getCarriedTNo(DataSet ds)
        {
            if (ds.Tables.Count > 0 && ds.Tables[0].Columns.Contains("TNo"))
            {
                // Only the first table counts: a first table whose rows are all deleted gives an
                // empty TNo.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    if (dr.RowState != DataRowState.Deleted)
                    {
                        return dr["TNo"].ToString();
                    }
                }
            }
            return string.Empty;
        }

        #endregion

        #region method to post the modified data from EntryMode into HO for Approval.

        /// <summary>
        /// Posts the entry as a proposal (copies with new ids, BID = the original id, R = 10 new / 11 modified) in a transaction of its own
        /// </summary>
        public bool postEntryMode(DataSet entryModeDS, string factTableName, EntryEnum entry)
        {
            try
            {
                using (IDbConnection c = GetConnection())
                {
                    if (!entryModeDS.ExtendedProperties.Contains("PrepareDSForUpdation"))
                    {
                        // An unprepared DataSet goes through the fact-table overload, which checks
                        // TNo and reads the server time.
                        prepareDsForUpdation(entryModeDS, factTableName, entry, c);
                    }

                    using (IDbTransaction t = c.BeginTransaction(IsolationLevel.ReadCommitted))
                    {
                        // ProposedUpdate writes new copies of the rows, not the entry's own rows.
                        ProposedUpdate(entryModeDS, entry, t);
                        t.Commit();
                    }
                }

                // the entry itself is not saved: it loses the flag and the R=5 copies of the preparation
                entryModeDS.ExtendedProperties.Remove("PrepareDSForUpdation");
                // rivertUpdateDs deletes the R=5 rows, and being Added they leave their tables;
                // the entry's own changes stay pending.
                rivertUpdateDs(entryModeDS);
                // A success always returns true; a failure arrives as DALException.
                return true;
            }
            catch (Exception ex)
            {
                throw new DALException("Updataion failure", ex, entryModeDS);
            }
        }

        private void fillSendApproveFlag(DataSet ds, EntryEnum entry)
        {
            // Every row of every table gets R whatever its state, so each table needs an R column;
            // entries other than Insert and Modify leave R unchanged.
            foreach (DataTable dt in ds.Tables)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    if (entry == EntryEnum.Insert)
                    {
                        dr["R"] = 10;
                    }
                    if (entry == EntryEnum.Modify)
                    {
                        dr["R"] = 11;
                    }
                }
            }
        }

        #endregion

        #region Propsal Entry

        /// <summary>
        /// This method is used during the case of NewEntry in EntryMode
        /// </summary>
        public void ProposedUpdate(DataSet ds, EntryEnum entry, IDbTransaction t)
        {
            // Clone copies the schema and the extended properties, so trkDs carries the
            // preparation property that the UpdateDataset call below needs; ds must therefore be
            // prepared before this call.
            DataSet trkDs = ds.Clone();

            ds.EnforceConstraints = false;

            foreach (DataTable newdt in ds.Tables)
            {
                // Each table is copied under its own name; Clone created every table, so the
                // lookup finds one.
                PerformProposedData(newdt, trkDs.Tables[newdt.TableName]);
            }

            fillSendApproveFlag(trkDs, entry);
            // trkDs holds only Added rows, so every proposal row is inserted; an Insert entry
            // writes them with overwrite.
            UpdateDataset(trkDs, entry, t);
        }

        private void PerformProposedData(DataTable oldtbl, DataTable modifiedTbl)
        {
            // The table needs a primary key, and only its first key column is given a new value.
            string tbl_prim_key = oldtbl.PrimaryKey[0].ColumnName.ToString().ToLower();
            foreach (DataRow oldrow in oldtbl.Rows)
            {
                string oldID = "";
                string newID = MUtility.GenerateId(oldtbl.TableName);
                DataRow newRow = modifiedTbl.NewRow();
                // A deleted row has no Current version, so it is not proposed; the R=5 copies made
                // by the preparation are proposed like any other row.
                if (!oldrow.HasVersion(DataRowVersion.Current))
                {
                    continue;
                }
                foreach (DataColumn dc in oldtbl.Columns)
                {
                    // Current values are copied column by column, and the key column is then
                    // overwritten with the new id.
                    newRow[dc.ToString()] = oldrow[dc, DataRowVersion.Current];
                    if (dc.ToString().ToLower() == tbl_prim_key)
                    {
                        oldID = oldrow[dc].ToString();
                        newRow[dc.ToString()] = newID;
                    }
                }

                // BID links the proposal to the row it changes: a row with key K1 becomes a new
                // row with a fresh key and BID K1, so each table needs a BID column.
                newRow["BID"] = oldID;
                modifiedTbl.Rows.Add(newRow);
            }
        }

        #endregion

        #region  MergeMasterData

        /// <summary>
        /// Writes the master rows of the server: a row the local table has (same key) is overwritten, another one is inserted.
        /// All the tables in one transaction; true when a row was written.
        /// </summary>
        public bool MergeMasterData(DataSet mergeMasterDS)
        {
            int effected = 0;
            try
            {
                // One connection and one transaction for all tables; a failure rolls everything
                // back when the transaction is disposed.
                using (IDbConnection c = GetConnection())
                using (IDbTransaction t = c.BeginTransaction())
                {
                    foreach (DataTable tbl in mergeMasterDS.Tables)
                    {
                        if (tbl.Rows.Count == 0 || tbl.Columns.Count == 0)
                        {
                            continue;
                        }

                        // The first primary-key column is used, else the table name plus "ID"; for
                        // example table Item without a key uses column ItemID.
                        string primaryKeyName = tbl.PrimaryKey.Length > 0 ? tbl.PrimaryKey[0].ColumnName : tbl.TableName + "ID";

                        // MERGE: WHEN MATCHED -> update, WHEN NOT MATCHED -> insert
                        foreach (DataRow dr in tbl.Rows)
                        {
                            if (dr.RowState == DataRowState.Deleted)
                            {
                                continue;
                            }
                            DbCommand cmd = getSqlStringCommand("select count(*) from " + tbl.TableName + " where " + primaryKeyName + "=@primaryKey");
                            addInParameter(cmd, "@primaryKey", DbType.String, dr[primaryKeyName].ToString());
                            // One COUNT query per row, inside the transaction, decides between
                            // update and insert.
                            bool exists = Convert.ToInt32(ExecuteScalar(t, cmd)) > 0;

                            if (dr.RowState != DataRowState.Unchanged)
                            {
                                // SetModified and SetAdded accept only an Unchanged row; accepting
                                // first also makes the current values the originals, so the UPDATE
                                // finds the row by its current key.
                                dr.AcceptChanges();
                            }
                            if (exists)
                            {
                                dr.SetModified();
                            }
                            else
                            {
                                dr.SetAdded();
                            }
                        }

                        string cols = string.Empty;
                        foreach (DataColumn cl in tbl.Columns)
                        {
                            cols = cols + cl.ColumnName.ToString() + ",";
                        }
                        cols = cols.Remove(cols.Length - 1, 1);

                        // Overwrite: existing rows are updated by key with every column set, and
                        // new rows are inserted.
                        effected += updateTable(mergeMasterDS, tbl, "select " + cols + " from " + tbl.TableName, c, t, true, false);
                    }
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                throw new DALException("Merge Master data Failed !", ex, mergeMasterDS);
            }
            // True when at least one row was written.
            return effected > 0;
        }

        #endregion

        #region Command Factory Methods

        //Stored procedure or text command, with the CommandType given
        private DbCommand getCommand(CommandType commandType, string commandText)
        {
            DbCommand dbCommand = commandType == CommandType.StoredProcedure ? getStoredProcCommand(commandText) : getSqlStringCommand(commandText);
            // The CommandType is set again, so a type other than StoredProcedure or Text reaches
            // the command unchanged.
            dbCommand.CommandType = commandType;
            return dbCommand;
        }

        /// <summary>The command runs on the connection, opened if it is closed</summary>
        private static void attachConnection(IDbConnection connection, IDbCommand command)
        {
            if (connection == null)
                throw new ArgumentNullException("connection");

            // The connection is opened here but never closed; it remains the caller's to close.
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }

            // Only the connection is set: a command that must run inside a transaction needs its
            // Transaction set by the caller.
            command.Connection = connection;
        }

        private static void checkTransaction(IDbTransaction transaction)
        {
            if (transaction == null)
                throw new ArgumentNullException("transaction");

            // A committed or rolled-back transaction reports a null Connection, so this rejects a
            // finished transaction before any command is built on it.
            if (transaction.Connection == null)
                throw new ArgumentException("The transaction was rollbacked or commited, please provide an open transaction.", "transaction");
        }

        public void addInParameter(DbCommand command, string name, DbType dbType)
        {
            db.AddInParameter(command, name, dbType);
        }

        public void addInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            db.AddInParameter(command, name, dbType, value);
        }

        public void addInParameter(DbCommand command, string name, DbType dbType, string sourceColumn, DataRowVersion sourceVersion)
        {
            db.AddInParameter(command, name, dbType, sourceColumn, sourceVersion);
        }

        public void addOutParameter(DbCommand command, string name, DbType dbType, int size)
        {
            //For Oracle
            if (dbType == DbType.Decimal)
            {
                // Applies whatever the provider, so a Decimal output value comes back as a double.
                dbType = DbType.Double;
            }
            db.AddOutParameter(command, name, dbType, size);
        }

        public void addParameter(DbCommand command, string name, DbType dbType, ParameterDirection direction, string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            db.AddParameter(command, name, dbType, direction, sourceColumn, sourceVersion, value);
        }

        public void addParameter(DbCommand command, string name, DbType dbType, int size, ParameterDirection direction, bool nullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            db.AddParameter(command, name, dbType, size, direction, nullable, precision, scale, sourceColumn, sourceVersion, value);
        }

        public void setParameterValue(DbCommand command, string parameterName, object value)
        {
            db.SetParameterValue(command, parameterName, value);
        }

        public object getParameterValue(DbCommand command, string name)
        {
            return db.GetParameterValue(command, name);
        }

        public DbCommand getSqlStringCommand(string query)
        {
            DbCommand dbCmd = db.GetSqlStringCommand(query);
            // 100000 seconds is a little under 28 hours; the Execute overloads that set their own
            // timeout raise it to 5000000.
            dbCmd.CommandTimeout = 100000;
            return dbCmd;
        }

        public DbCommand getStoredProcCommand(string storedProcedureName)
        {
            DbCommand dbCmd = db.GetStoredProcCommand(storedProcedureName);
            dbCmd.CommandTimeout = 100000;
            return dbCmd;
        }

        public DbCommand getStoredProcCommand(string storedProcedureName, params object[] parameterValues)
        {
            DbCommand dbCmd = db.GetStoredProcCommand(storedProcedureName, parameterValues);
            dbCmd.CommandTimeout = 100000;
            return dbCmd;
        }

        public DbCommand getStoredProcCommandWithSourceColumns(string storedProcedureName, params string[] sourceColumns)
        {
            // No timeout is set here, so the command keeps the provider's default.
            return db.GetStoredProcCommandWithSourceColumns(storedProcedureName, sourceColumns);
        }

        #endregion

        #region Connection Factory Methods

        public IDbConnection CreateConnection()
        {
            // The connection comes back unopened; GetConnection opens it.
            return db.CreateConnection();
        }

        public IDbDataAdapter GetDataAdapter()
        {
            return db.GetDataAdapter();
        }

        //An open connection; a failure to open is thrown to the caller
        public IDbConnection GetConnection()
        {
            IDbConnection iDConn = CreateConnection();
            try
            {
                // Only an open connection leaves this method, and disposing it is the caller's
                // job.
                iDConn.Open();
                return iDConn;
            }
            catch
            {
                iDConn.Dispose();
                throw;
            }
        }

        //An open connection of the same provider with the given connection string
        private IDbConnection GetConnection(string connectionString)
        {
            if ((connectionString == null) || (connectionString.Length == 0))
                throw new ArgumentNullException("connectionString");

            // Same provider as db, with a different connection string.
            IDbConnection iDConn = db.DbProviderFactory.CreateConnection();
            try
            {
                iDConn.ConnectionString = connectionString;
                iDConn.Open();
                return iDConn;
            }
            catch
            {
                iDConn.Dispose();
                throw;
            }
        }

        public string getDataBaseName()
        {
            // A connection is opened just to read the database name of the configured connection.
            using (IDbConnection conn = GetConnection())
            {
                return conn.Database;
            }
        }

        public string getDataSourceName()
        {
            // DataSource is a member of DbConnection, not of IDbConnection, hence the cast.
            using (DbConnection conn = (DbConnection)GetConnection())
            {
                return conn.DataSource;
            }
        }

        public DateTime GetEntrydt()
        {
            using (IDbConnection c = GetConnection())
            {
                return GetEntrydt(c);
            }
        }

        /// <summary>
        /// The server's time (procedure GetEntryDT gives UTC) in India Standard Time
        /// </summary>
        public DateTime GetEntrydt(IDbConnection myconnection)
        {
            // When the procedure returns nothing, this machine's clock in UTC is used.
            DateTime edate = DateTime.Now.ToUniversalTime();

            object entry = ExecuteScalar(myconnection, System.Data.CommandType.StoredProcedure, "GetEntryDT");

            // A DateTime is taken as it is, and any other non-empty value is parsed as text.
            if (entry is DateTime)
            {
                edate = (DateTime)entry;
            }
            else if (entry != null && entry != DBNull.Value && entry.ToString() != string.Empty)
            {
                edate = DateTime.Parse(entry.ToString());
            }

            // ConvertTimeFromUtc rejects a Local value, so it is converted first; Utc and
            // Unspecified values are read as UTC, for example 06:00 becomes 11:30.
            if (edate.Kind == DateTimeKind.Local)
            {
                edate = edate.ToUniversalTime();
            }

            edate = TimeZoneInfo.ConvertTimeFromUtc(edate, getIndiaTimeZone());
            return edate;
        }

        internal static TimeZoneInfo getIndiaTimeZone()
        {
            // Looked up once and kept in the static field for later calls.
            if (indiaTimeZone == null)
            {
                TimeZoneInfo zone;
                try
                {
                    zone = TimeZoneInfo.FindSystemTimeZoneById("India Standard Time");
                }
                catch (TimeZoneNotFoundException)
                {
                    try
                    {
                        // Windows ids do not exist under Mono/Linux: the IANA id of the same zone
                        zone = TimeZoneInfo.FindSystemTimeZoneById("Asia/Kolkata");
                    }
                    catch (TimeZoneNotFoundException)
                    {
                        // no time zone data at all: the fixed offset of IST (no daylight saving)
                        zone = TimeZoneInfo.CreateCustomTimeZone("India Standard Time", new TimeSpan(5, 30, 0), "India Standard Time", "India Standard Time");
                    }
                }
                indiaTimeZone = zone;
            }
            return indiaTimeZone;
        }

        public string modifyTimeout(string connectionString, string newTimeout)
        {
            // Only the first part starting with "timeout", in any case, is replaced; for example
            // "Server=s;Timeout=30;Database=d" with "60" becomes "Server=s;timeout=60;Database=d".
            string[] newString = connectionString.Split(';');
            for (int i = 0; i < newString.Length; i++)
            {
                if (newString.GetValue(i).ToString().ToLower().StartsWith("timeout"))
                {
                    newString.SetValue("timeout=" + newTimeout, i);
                    break;
                }
            }

            // A string with no such part comes back unchanged; "Connection Timeout=..." does not
            // start with "timeout" and is left alone.
            return string.Join(";", newString);
        }

        #endregion

        #region Prepare For Updation

        #region EntryDt and TNo are empty
        private void fillEdtTNo(DataSet ds, EntryEnum entry, DateTime eDt, string strTNo, IDbConnection connection)
        {
            // For an Insert with a TNo, a TNo that sorts before CompanyDB's send TNo is replaced
            // by a new one; the comparison is between strings under the current culture, so "900"
            // sorts after "1000" and is kept.
            if (strTNo != string.Empty && entry == EntryEnum.Insert)
            {
                CompanyDB companyDB = new CompanyDB(_loginModel);
                string sendTno = connection == null ? companyDB.getSendTno() : companyDB.getSendTno(connection);

                if (strTNo.CompareTo(sendTno) < 0)
                {
                    strTNo = connection == null ? TranDB.getTranNo(_loginModel) : TranDB.getTranNoByCon(connection, _loginModel);
                }
            }

            foreach (DataTable dt in ds.Tables)
            {
                // History and DIGITRAN tables keep their own PhId, EDT and TNo.
                if (dt.TableName.ToUpper() == "HISTMAST" || dt.TableName.ToUpper() == "HISTDET" || dt.TableName.ToUpper() == "DIGITRAN")
                {
                    continue;
                }
                foreach (DataRow dr in dt.Rows)
                {
                    // Every other table needs phid, EDT and TNO columns; each live row, whatever
                    // its state, gets the active PHID, the time and the TNo.
                    if (dr.RowState != DataRowState.Deleted)
                    {
                        dr["phid"] = Settings.companyInfo.ActivePHID;
                        dr["EDT"] = eDt;
                        dr["TNO"] = strTNo;
                    }
                }
            }
        }
        #endregion

        #region DataSet is empty
        //The deleted rows come back as copies with R=5 (a row is never deleted from the database)
        private void fillRstateForDeleted(DataSet ds)
        {
            // Holds only the deleted rows, still Deleted, so their values have to be read from the
            // Original version.
            DataSet changedDataDs = ds.GetChanges(DataRowState.Deleted);

            if (changedDataDs != null)
            {
                // Clone gives empty tables with the same schema, in which the copies are built.
                DataSet modifiedDeletedDs = changedDataDs.Clone();
                foreach (DataTable dtDeletedRow in changedDataDs.Tables)
                {
                    foreach (DataRow drDeleted in dtDeletedRow.Rows)
                    {
                        DataRow newRow = modifiedDeletedDs.Tables[dtDeletedRow.TableName].NewRow();
                        foreach (DataColumn dc in dtDeletedRow.Columns)
                        {
                            // Every column comes from the original values except R, which is 5;
                            // for example a deleted row with Id X and R 0 becomes an Added row
                            // with Id X and R 5.
                            if (dc.ColumnName.ToLower() != "r")
                            {
                                newRow[dc.ColumnName] = drDeleted[dc.ColumnName, DataRowVersion.Original];
                            }
                            else
                            {
                                newRow[dc.ColumnName] = 5;
                            }
                        }
                        modifiedDeletedDs.Tables[dtDeletedRow.TableName].Rows.Add(newRow);
                    }
                }
                // The copies go into the DataSet passed in, which is the changes copy, or the
                // entry DataSet itself for an Insert.
                ds.Merge(modifiedDeletedDs, false);
            }
        }
        #endregion

        private void prepareDsForUpdation(DataSet entryds, EntryEnum entry, DateTime eDt, string strTNo, bool postEDT, IDbConnection myconnection)
        {
            // UpdateFlagAsItIs: only EDT, TNo and PhId are stamped; there is no designer check, no
            // clock check and no R=5 copy, and the preparation property is not set here.
            if (entryds.ExtendedProperties.Contains("UpdateFlagAsItIs"))
            {
                fillEdtTNo(entryds, entry, eDt, strTNo, myconnection);
                return;
            }

            // With DesignerOrUser set to designer, the changed rows are printed and an empty
            // string in a text column stops the save; the static flag and message are reset first.
            if (ConfigurationManager.AppSettings["DesignerOrUser"] != null && ConfigurationManager.AppSettings["DesignerOrUser"].ToLower() == "designer")
            {
                TestDataSet.canPost = true;
                TestDataSet.errorColMsg = string.Empty;
                TestDataSet.ShowGrid(entryds);
                if (!TestDataSet.canPost)
                {
                    throw new Exception("Cannot post empty string to " + TestDataSet.errorColMsg + " fields.");
                }
            }
            // LastLogDt is read on the given connection or on a connection of its own, even when
            // nothing has changed.
            string sqlSelect = "SELECT Company.lastlogDt FROM Company WHERE R = 0 AND T = 0";

            DataSet dtCompany = null;

            if (myconnection == null)
            {
                using (IDbConnection c = this.GetConnection())
                {
                    dtCompany = this.ExecuteDataset(c, CommandType.Text, sqlSelect);
                }
            }
            else
            {
                dtCompany = this.ExecuteDataset(myconnection, CommandType.Text, sqlSelect);
            }

            // The property is set before the checks below, so a DataSet that fails the clock check
            // is still marked as prepared.
            if (!entryds.ExtendedProperties.Contains("PrepareDSForUpdation"))
            {
                entryds.ExtendedProperties.Add("PrepareDSForUpdation", true);
            }

            DataSet changedDataDs = null;

            // Insert works on the DataSet itself, so the stamps and R=5 copies land in it
            // directly; other entries work on a GetChanges copy that is merged back further down.
            if (entry == EntryEnum.Insert)
            {
                changedDataDs = entryds;
            }
            else
            {
                changedDataDs = entryds.GetChanges();
            }

            if (changedDataDs != null)
            {
                // the clock guard: the server date cannot be before the last log date of the company
                DateTime entry1 = myconnection == null ? GetEntrydt() : GetEntrydt(myconnection);
                if (dtCompany != null)
                {
                    // The Company query must return a row, since Rows[0] is read without a count
                    // check.
                    object val = dtCompany.Tables[0].Rows[0]["LastLogDt"];
                    if (val != (object)string.Empty && val != DBNull.Value && val != null)
                    {
                        // A server time even one second before LastLogDt stops the save.
                        if (entry1 < Convert.ToDateTime(val))
                        {
                            throw new Exception("System Date should not be less than " + val.ToString() + "..!Please Check the System Date.");
                        }
                    }
                }

                // prepareDsForUpdationWithoutEDT passes null, and it becomes empty so that
                // fillEdtTNo can compare it.
                if (strTNo == null)
                {
                    strTNo = string.Empty;
                }

                fillRstateForDeleted(changedDataDs);

                // postEDT false, from prepareDsForUpdationWithoutEDT, leaves EDT, TNo and PhId as
                // they are.
                if (postEDT)
                {
                    fillEdtTNo(changedDataDs, entry, eDt, strTNo, myconnection);
                }

                if (entry != EntryEnum.Insert)
                {
                    // The stamps and R=5 copies reach the entry DataSet only when its first table
                    // has a primary key; without one it receives neither.
                    if (entryds.Tables[0].PrimaryKey.Length > 0)
                    {
                        entryds.Merge(changedDataDs);
                    }
                }
            }
        }

        public void ResetPhidtoOriginStateForModified(DataSet ds, string factTableName, EntryEnum entry)
        {
            // Any deleted row still present in ds stops the call with an exception.
            if (ds.GetChanges(DataRowState.Deleted) != null)
            {
                throw new Exception("You never Called dataBase.prepareDsForUpdation method before ResetPhidtoOriginState.");
            }

            // Acts only for Modify of an entry whose fact row was saved under a PHID other than
            // the active one.
            if (entry == EntryEnum.Modify && ds.Tables[factTableName].Rows[0]["phid",
                DataRowVersion.Original].ToString() != Settings.companyInfo.ActivePHID)
            {
                foreach (DataTable dt in ds.Tables)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Rows with an Original version, i.e. rows read from the database, get
                        // their saved PhId back; newly added rows keep the active PHID stamped by
                        // fillEdtTNo.
                        if (dr.HasVersion(DataRowVersion.Original))
                        {
                            dr.BeginEdit();
                            dr["phid"] = dr["phid", DataRowVersion.Original];
                            dr.EndEdit();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This function assigns the given values to the 'EDT' and 'TNO' fields in all passed dataset tables.It also removes the 
        /// deleted rows and adds them as a row having the 'R' field value equalsto 5.
        /// </summary>
        public void prepareDsForUpdation(DataSet ds, EntryEnum entry, DateTime eDt, string strTNo)
        {
            prepareDsForUpdation(ds, entry, eDt, strTNo, null);
        }

        public void prepareDsForUpdation(DataSet ds, EntryEnum entry, DateTime eDt, string strTNo, IDbConnection connection)
        {
            if (ds.ExtendedProperties.Contains("UpdateFlagAsItIs"))
            {
                // UpdateFlagAsItIs allows at most one LogMast row; then only the given time and
                // TNo are stamped.
                if (!validateUpdateFlagAsItIsSettings(ds))
                {
                    throw new Exception("LogMast Table has multiple rows !");
                }
                fillEdtTNo(ds, entry, eDt, strTNo, connection);
            }
            else
                prepareDsForUpdation(ds, entry, eDt, strTNo, true, connection);
        }

        /// <summary>
        /// This function retrives the current date from the server machine and assigns that value to the 
        /// 'EDT' field in all passed dataset tables.It also removes the deleted rows and adds them as a row having the 'R' field value equals
        ///   to 5.
        /// It also will update 'TNO' field in all passed dataset tables.Here TNO will be generated by the system and that
        ///   should be stored in a field called the 'TNO' in FACTTABLE.
        /// </summary>
        public void prepareDsForUpdation(DataSet ds, string factTableName, EntryEnum entry)
        {
            prepareDsForUpdation(ds, factTableName, entry, null);
        }

        public void prepareDsForUpdation(DataSet ds, string factTableName, EntryEnum entry, IDbConnection connection)
        {
            if (ds.ExtendedProperties.Contains("UpdateFlagAsItIs"))
            {
                if (!validateUpdateFlagAsItIsSettings(ds))
                {
                    throw new Exception("LogMast Table has multiple rows !");
                }
                // EDT and TNo come from the fact row itself, so the stored values are written
                // again; EDT must hold a DateTime for the cast.
                fillEdtTNo(ds, entry, (DateTime)ds.Tables[factTableName].Rows[0]["EDT"], ds.Tables[factTableName].Rows[0]["TNo"].ToString(), connection);
            }
            else if (ds != null)
            {
                if (factTableName == null || factTableName == string.Empty)
                {
                    throw new Exception("FactTable name is not defined.");
                }

                if (!ds.Tables.Contains(factTableName))
                {
                    throw new Exception("Invalid FactTable name.");
                }

                if (ds.Tables[factTableName].Rows.Count <= 0)
                {
                    throw new Exception("There is no rows in FactTable (" + factTableName + ").");
                }

                DataRow dr = ds.Tables[factTableName].Rows[0];

                if (entry != EntryEnum.Modify)
                {
                    // Any entry other than Modify needs a TNo in the first fact row.
                    if (dr["TNO"] == DBNull.Value || dr["TNO"] == null || dr["TNO"].ToString().Trim() == string.Empty)
                    {
                        throw new Exception("Transaction No.(TNO) is not filled to FactTable (" + factTableName + ").Please see that fill the TNO to FactTable Before calling the 'PrepareDSForUpdation' Method.");
                    }
                }
                else
                {
                    // For Modify the TNo must equal its original value; Equals compares boxed
                    // values by value, and a row with no Original version throws here.
                    if (!(dr["TNO"].Equals(dr["TNO", DataRowVersion.Original])))
                    {
                        throw new Exception("Alert to The Programmer    Do not Change TNO in EntryEnum.Modify");
                    }

                    // An R of 2 on the fact row stops the save; R must then be text that int.Parse
                    // accepts.
                    if (dr["R"] != DBNull.Value && int.Parse(dr["R"].ToString()) == 2)
                    {
                        throw new Exception("Record is  deleted by other user " + factTableName);
                    }
                }

                // The server time, from GetEntrydt, becomes EDT for every stamped row.
                DateTime serverNow = connection == null ? GetEntrydt() : GetEntrydt(connection);
                object tnO = string.Empty;
                if (dr.RowState != DataRowState.Deleted)
                {
                    tnO = dr["TNO"];
                }
                prepareDsForUpdation(ds, entry, serverNow, tnO.ToString(), connection);
            }
        }

        /// <summary>
        /// Prepares the dataset for updation without changing the 'EDT' and 'TNO' fields.
        /// </summary>
        public void prepareDsForUpdationWithoutEDT(DataSet ds)
        {
            // Modify sends the work through GetChanges; postEDT false leaves EDT and TNo
            // untouched, and a null connection means connections of its own.
            prepareDsForUpdation(ds, EntryEnum.Modify, new DateTime(1800, 1, 1), null, false, null);
        }

        /// <summary>
        /// This function deletes the rows having the 'R' field value equals to 5
        /// in all the passed dataset tables.
        /// </summary>
        public void rivertUpdateDs(DataSet ds)
        {
            if (ds.ExtendedProperties.Contains("UpdateFlagAsItIs"))
                return;

            foreach (DataTable table in ds.Tables)
            {
                if (!table.Columns.Contains("R"))
                {
                    continue;
                }
                // Select finds the rows whose current R is 5; Delete removes an Added copy from
                // its table outright, but only marks a loaded row as deleted.
                DataRow[] drarr = table.Select("R=5");
                for (int i = 0; i < drarr.Length; i++)
                {
                    drarr[i].Delete();
                }
            }
        }

        private void setEntryDate(DataSet ds)
        {
            // Every table needs an Edt column, because every live row of every table is stamped.
            DateTime currentSerTime = GetEntrydt();

            for (int i = 0; i < ds.Tables.Count; i++)
            {
                foreach (DataRow dr in ds.Tables[i].Rows)
                {
                    if (dr.RowState == DataRowState.Deleted)
                        continue;
                    dr["Edt"] = currentSerTime;
                }
            }

            if (!ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
            {
                ds.ExtendedProperties.Add("PrepareDSForUpdation", true);
            }
        }

        /// <summary>
        /// Checks that the LogMast table, if present, holds no more than one row
        /// </summary>
        private bool validateUpdateFlagAsItIsSettings(DataSet ds)
        {
            // True when there is no DataSet or no LogMast table; false only for more than one
            // LogMast row.
            bool rowValue = true;
            if (ds != null && ds.Tables.Contains("LogMast"))
            {
                if (ds.Tables["LogMast"].Rows.Count > 1)
                {
                    rowValue = false;
                }
            }
            return rowValue;
        }

        #endregion
    }
}
