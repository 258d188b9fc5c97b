// Stand-in for Enterprise Library Data (not served by any registry): only the members the DataAccess code calls, over ADO.NET DbProviderFactories.
using System;
using System.Data;
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public abstract class Database
    {
        private readonly string connectionString;
        private readonly DbProviderFactory dbProviderFactory;

        protected Database(string connectionString, DbProviderFactory dbProviderFactory)
        {
            // Only the factory is checked; Enterprise Library also throws for a null or empty
            // connection string, which here fails only when a connection is opened.
            if (dbProviderFactory == null) throw new ArgumentNullException("dbProviderFactory");
            this.connectionString = connectionString;
            this.dbProviderFactory = dbProviderFactory;
        }

        public DbProviderFactory DbProviderFactory { get { return dbProviderFactory; } }

        public string ConnectionString { get { return connectionString; } }

        public virtual DbConnection CreateConnection()
        {
            DbConnection connection = dbProviderFactory.CreateConnection();
            connection.ConnectionString = connectionString;
            return connection;
        }

        public DbCommand GetSqlStringCommand(string query)
        {
            return CreateCommand(CommandType.Text, query);
        }

        public DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            return CreateCommand(CommandType.StoredProcedure, storedProcedureName);
        }

        // Positional values become parameters "@p0", "@p1", ... (no parameter discovery).
        public DbCommand GetStoredProcCommand(string storedProcedureName, params object[] parameterValues)
        {
            DbCommand command = GetStoredProcCommand(storedProcedureName);
            if (parameterValues != null)
            {
                for (int i = 0; i < parameterValues.Length; i++)
                {
                    DbParameter p = command.CreateParameter();
                    p.ParameterName = "@p" + i;
                    p.Direction = ParameterDirection.Input;
                    p.Value = parameterValues[i] ?? DBNull.Value;
                    command.Parameters.Add(p);
                }
            }
            return command;
        }

        /// <summary>
        /// Enterprise Library discovers the procedure's parameters from the database and sets the
        /// source columns on its input parameters in order; this stub instead adds one untyped "@"
        /// + column parameter per name.
        /// </summary>
        public DbCommand GetStoredProcCommandWithSourceColumns(string storedProcedureName, params string[] sourceColumns)
        {
            DbCommand command = GetStoredProcCommand(storedProcedureName);
            if (sourceColumns != null)
            {
                foreach (string column in sourceColumns)
                {
                    DbParameter p = command.CreateParameter();
                    p.ParameterName = "@" + column;
                    p.Direction = ParameterDirection.Input;
                    p.SourceColumn = column;
                    p.SourceVersion = DataRowVersion.Current;
                    command.Parameters.Add(p);
                }
            }
            return command;
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType)
        {
            AddParameter(command, name, dbType, ParameterDirection.Input, string.Empty, DataRowVersion.Default, null);
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            AddParameter(command, name, dbType, ParameterDirection.Input, string.Empty, DataRowVersion.Default, value);
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, string sourceColumn, DataRowVersion sourceVersion)
        {
            AddParameter(command, name, dbType, ParameterDirection.Input, sourceColumn, sourceVersion, null);
        }

        public void AddOutParameter(DbCommand command, string name, DbType dbType, int size)
        {
            AddParameter(command, name, dbType, size, ParameterDirection.Output, true, 0, 0, string.Empty, DataRowVersion.Default, DBNull.Value);
        }

        public void AddParameter(DbCommand command, string name, DbType dbType, ParameterDirection direction,
            string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            AddParameter(command, name, dbType, 0, direction, false, 0, 0, sourceColumn, sourceVersion, value);
        }

        public void AddParameter(DbCommand command, string name, DbType dbType, int size, ParameterDirection direction,
            bool nullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
        {
            DbParameter p = command.CreateParameter();
            p.ParameterName = name;
            p.DbType = dbType;
            p.Size = size;
            p.Direction = direction;
            p.IsNullable = nullable;
            if (precision != 0) p.Precision = precision;
            if (scale != 0) p.Scale = scale;
            p.SourceColumn = sourceColumn ?? string.Empty;
            p.SourceVersion = sourceVersion;
            p.Value = value ?? DBNull.Value;
            command.Parameters.Add(p);
        }

        public void SetParameterValue(DbCommand command, string parameterName, object value)
        {
            FindParameter(command, parameterName).Value = value ?? DBNull.Value;
        }

        public object GetParameterValue(DbCommand command, string name)
        {
            return FindParameter(command, name).Value;
        }

        public DbDataAdapter GetDataAdapter()
        {
            return dbProviderFactory.CreateDataAdapter();
        }

        public int ExecuteNonQuery(DbCommand command, DbTransaction transaction)
        {
            // With no transaction, a connection already set on the command is used when present;
            // Enterprise Library opens a connection of its own for the command.
            if (transaction == null)
                return WithConnection(command, () => command.ExecuteNonQuery());
            Enlist(command, transaction);
            return command.ExecuteNonQuery();
        }

        public IDataReader ExecuteReader(DbCommand command)
        {
            // Enterprise Library opens a new connection for the reader; here a connection already
            // on the command is reused, and when it is already open the reader does not close it.
            if (command.Connection != null)
            {
                if (command.Connection.State == ConnectionState.Open)
                    return command.ExecuteReader();
                command.Connection.Open();
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            DbConnection connection = CreateConnection();
            try
            {
                connection.Open();
                command.Connection = connection;
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch
            {
                connection.Dispose();
                throw;
            }
        }

        public IDataReader ExecuteReader(DbCommand command, DbTransaction transaction)
        {
            if (transaction == null) return ExecuteReader(command);
            Enlist(command, transaction);
            return command.ExecuteReader();
        }

        public object ExecuteScalar(DbCommand command, DbTransaction transaction)
        {
            if (transaction == null)
                return WithConnection(command, () => command.ExecuteScalar());
            Enlist(command, transaction);
            return command.ExecuteScalar();
        }

        public object ExecuteScalar(CommandType commandType, string commandText)
        {
            using (DbCommand command = CreateCommand(commandType, commandText))
            {
                return WithConnection(command, () => command.ExecuteScalar());
            }
        }

        public DataSet ExecuteDataSet(CommandType commandType, string commandText)
        {
            DataSet dataSet = new DataSet();
            dataSet.Locale = System.Globalization.CultureInfo.InvariantCulture;
            using (DbCommand command = CreateCommand(commandType, commandText))
            {
                LoadDataSet(command, dataSet, new[] { "Table" }, null);
            }
            return dataSet;
        }

        public void LoadDataSet(DbCommand command, DataSet dataSet, string tableName, DbTransaction transaction)
        {
            LoadDataSet(command, dataSet, new[] { tableName }, transaction);
        }

        public void LoadDataSet(DbCommand command, DataSet dataSet, string[] tableNames, DbTransaction transaction)
        {
            if (dataSet == null) throw new ArgumentNullException("dataSet");
            if (tableNames == null || tableNames.Length == 0) throw new ArgumentException("At least one table name is required.", "tableNames");

            using (DbDataAdapter adapter = GetDataAdapter())
            {
                adapter.SelectCommand = command;
                for (int i = 0; i < tableNames.Length; i++)
                {
                    string source = i == 0 ? "Table" : "Table" + i;
                    adapter.TableMappings.Add(source, tableNames[i]);
                }
                if (transaction != null)
                {
                    Enlist(command, transaction);
                    adapter.Fill(dataSet);
                }
                else
                {
                    WithConnection(command, () => adapter.Fill(dataSet));
                }
            }
        }

        private DbCommand CreateCommand(CommandType commandType, string commandText)
        {
            DbCommand command = dbProviderFactory.CreateCommand();
            command.CommandType = commandType;
            command.CommandText = commandText;
            return command;
        }

        private static void Enlist(DbCommand command, DbTransaction transaction)
        {
            command.Connection = transaction.Connection;
            command.Transaction = transaction;
        }

        // Runs the action on the command's connection, or on a new one; a connection opened here is closed after.
        private T WithConnection<T>(DbCommand command, Func<T> action)
        {
            DbConnection created = null;
            bool opened = false;
            if (command.Connection == null)
            {
                created = CreateConnection();
                command.Connection = created;
            }
            try
            {
                if (command.Connection.State != ConnectionState.Open)
                {
                    command.Connection.Open();
                    opened = true;
                }
                return action();
            }
            finally
            {
                if (opened) command.Connection.Close();
                if (created != null)
                {
                    command.Connection = null;
                    created.Dispose();
                }
            }
        }

        private static DbParameter FindParameter(DbCommand command, string name)
        {
            if (command.Parameters.Contains(name)) return command.Parameters[name];
            string prefixed = name.StartsWith("@") ? name : "@" + name;
            if (command.Parameters.Contains(prefixed)) return command.Parameters[prefixed];
            string bare = name.TrimStart('@');
            if (command.Parameters.Contains(bare)) return command.Parameters[bare];
            throw new ArgumentException("Parameter '" + name + "' not found in command.", "name");
        }
    }

    public class GenericDatabase : Database
    {
        public GenericDatabase(string connectionString, DbProviderFactory dbProviderFactory)
            : base(connectionString, dbProviderFactory)
        {
        }
    }
}
