// SQL Server stand-in: an ADO.NET provider (invariant name "BackEnd.SqlServerStandIn") that runs the
// T-SQL text the data-access layer sends on PostgreSQL through Npgsql. TSqlTranslator adapts the text;
// everything else is handed on to Npgsql.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace SqlServerStandIn
{
    public sealed class TSqlProviderFactory : DbProviderFactory
    {
        public static readonly TSqlProviderFactory Instance = new TSqlProviderFactory();

        public override DbConnection CreateConnection() { return new TSqlConnection(); }
        public override DbCommand CreateCommand() { return new TSqlCommand(); }
        /// <summary>
        /// Gives an NpgsqlParameter, not the SqlParameter that SqlClientFactory gives, so
        /// parameters made here have no SqlDbType to set.
        /// </summary>
        public override DbParameter CreateParameter() { return new NpgsqlParameter(); }
        public override DbDataAdapter CreateDataAdapter() { return new TSqlDataAdapter(); }
        public override DbCommandBuilder CreateCommandBuilder() { return new TSqlCommandBuilder(); }
        /// <summary>
        /// A plain DbConnectionStringBuilder accepts any keyword, unlike
        /// SqlConnectionStringBuilder, which throws on a keyword it does not know.
        /// </summary>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() { return new DbConnectionStringBuilder(); }
    }

    /// <summary>A connection with a SQL Server style connection string (Server, Database, User ID ...).</summary>
    public sealed class TSqlConnection : DbConnection, ICloneable
    {
        private string connectionString = string.Empty;
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();

        public TSqlConnection() { }
        public TSqlConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set { connectionString = value ?? string.Empty; Inner.ConnectionString = toNpgsql(connectionString); }
        }

        private static string toNpgsql(string sqlServerConnectionString)
        {
            DbConnectionStringBuilder from = new DbConnectionStringBuilder { ConnectionString = sqlServerConnectionString };
            // no enlisting in an ambient System.Transactions transaction: the code never opens one, but Mono's WCF
            // leaves one on the thread after a net.tcp call (the head-office sync)
            NpgsqlConnectionStringBuilder to = new NpgsqlConnectionStringBuilder { Enlist = false };
            foreach (string key in from.Keys)
            {
                string value = from[key].ToString();
                // Keys outside these cases are dropped without error, whereas SqlConnection throws
                // an ArgumentException for a keyword it does not support.
                switch (key.ToLowerInvariant().Replace(" ", ""))
                {
                    case "server": case "datasource": case "host": to.Host = value; break;
                    case "database": case "initialcatalog": to.Database = value; break;
                    case "userid": case "uid": case "username": to.Username = value; break;
                    case "password": case "pwd": to.Password = value; break;
                    case "port": to.Port = int.Parse(value); break;
                    case "timeout": case "connecttimeout": case "connectiontimeout": to.Timeout = Math.Min(int.Parse(value), 1024); break;
                }
            }
            return to.ConnectionString;
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource
        {
            get
            {
                DbConnectionStringBuilder b = new DbConnectionStringBuilder { ConnectionString = connectionString };
                foreach (string key in new[] { "Data Source", "Server", "Host" })
                    if (b.ContainsKey(key)) return b[key].ToString();
                return Inner.Host;
            }
        }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Close() { Inner.Close(); }
        public override void Open() { Inner.Open(); }
        protected override DbProviderFactory DbProviderFactory { get { return TSqlProviderFactory.Instance; } }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new TSqlTransaction(this, Inner.BeginTransaction(isolationLevel == IsolationLevel.Unspecified ? IsolationLevel.ReadCommitted : isolationLevel));
        }

        protected override DbCommand CreateDbCommand() { return new TSqlCommand { Connection = this }; }

        /// <summary>SQL Server's parameter naming (@name, 128 characters): a command builder then names its parameters after the columns.</summary>
        public override DataTable GetSchema(string collectionName)
        {
            if (collectionName != DbMetaDataCollectionNames.DataSourceInformation)
                return base.GetSchema(collectionName);
            DataTable info = new DataTable(collectionName);
            info.Columns.Add(DbMetaDataColumnNames.ParameterMarkerFormat);
            info.Columns.Add(DbMetaDataColumnNames.ParameterNamePattern);
            info.Columns.Add(DbMetaDataColumnNames.ParameterNameMaxLength, typeof(int));
            info.Rows.Add("{0}", @"^[\p{L}_][\p{L}\p{Nd}_@#$]*$", 128);
            return info;
        }

        public object Clone() { return new TSqlConnection(connectionString); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class TSqlTransaction : DbTransaction
    {
        private readonly TSqlConnection connection;
        internal readonly NpgsqlTransaction Inner;

        internal TSqlTransaction(TSqlConnection connection, NpgsqlTransaction inner)
        {
            this.connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection { get { return Inner.IsCompleted ? null : connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>A command whose T-SQL text is translated when it runs; a stored procedure becomes a function call.</summary>
    public sealed class TSqlCommand : DbCommand
    {
        private readonly NpgsqlCommand inner = new NpgsqlCommand();
        private TSqlConnection connection;
        private TSqlTransaction transaction;

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get { return inner.CommandTimeout; } set { inner.CommandTimeout = Math.Min(value, 100000); } }
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return connection; }
            set { connection = (TSqlConnection)value; inner.Connection = connection == null ? null : connection.Inner; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return transaction; }
            set { transaction = (TSqlTransaction)value; inner.Transaction = transaction == null ? null : transaction.Inner; }
        }

        protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }
        protected override DbParameter CreateDbParameter() { return inner.CreateParameter(); }
        public override void Cancel() { inner.Cancel(); }
        /// <summary>
        /// Empty, so nothing is prepared on the server, unlike SqlCommand.Prepare, which creates a
        /// prepared version of the command there.
        /// </summary>
        public override void Prepare() { }

        private void translate()
        {
            // SQL Server converts a text value (or a null) to the type its place needs: send those untyped
            foreach (NpgsqlParameter p in inner.Parameters)
            {
                if (p.Value == null || p.Value is string || p.Value == DBNull.Value)
                    p.NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Unknown;
                else if (p.NpgsqlDbType == NpgsqlTypes.NpgsqlDbType.Unknown)
                    p.ResetDbType();
            }
            inner.CommandType = CommandType.Text;
            inner.CommandText = CommandType == CommandType.StoredProcedure
                ? TSqlTranslator.ProcedureCall(CommandText, inner.Parameters, argumentNames())
                : TSqlTranslator.Translate(CommandText, connection == null ? null : connection.Database);
        }

        /// <summary>The argument names (lower case) of the function a stored procedure call names; SQL Server binds by name.</summary>
        private ICollection<string> argumentNames()
        {
            if (inner.Connection == null || inner.Connection.State != ConnectionState.Open)
                return null;
            string name = TSqlTranslator.Translate(CommandText.Trim()).Trim('"').ToLowerInvariant();
            using (NpgsqlCommand cmd = new NpgsqlCommand("SELECT DISTINCT lower(unnest(proargnames)) FROM pg_proc WHERE lower(proname) = @name", inner.Connection, inner.Transaction))
            {
                cmd.Parameters.AddWithValue("name", name.Substring(name.LastIndexOf('.') + 1));
                HashSet<string> names = new HashSet<string>();
                using (DbDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                        names.Add(reader.GetString(0));
                return names;
            }
        }

        public override int ExecuteNonQuery()
        {
            translate();
            if (CommandType != CommandType.StoredProcedure)
                return inner.ExecuteNonQuery();
            using (DbDataReader reader = inner.ExecuteReader())
            {
                if (reader.Read())
                    readOutputs(reader);
            }
            return -1;
        }

        public override object ExecuteScalar()
        {
            translate();
            object value;
            using (DbDataReader reader = inner.ExecuteReader())
            {
                value = reader.Read() && reader.FieldCount > 0 ? reader.GetValue(0) : null;
                if (CommandType == CommandType.StoredProcedure && value != null)
                    readOutputs(reader);
            }
            // SQL Server counts are int, PostgreSQL's are bigint
            if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
                return (int)(long)value;
            return value;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            translate();
            return inner.ExecuteReader(behavior);
        }

        /// <summary>A function's OUT values come back as the columns of its row (the reader is on it).</summary>
        private void readOutputs(DbDataReader reader)
        {
            foreach (NpgsqlParameter p in inner.Parameters)
            {
                if (p.Direction == ParameterDirection.Input)
                    continue;
                string name = p.ParameterName.TrimStart('@').ToLowerInvariant();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    if (reader.GetName(i).ToLowerInvariant() == name || reader.FieldCount == 1)
                    {
                        p.Value = reader.GetValue(i);
                        break;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class TSqlDataAdapter : DbDataAdapter
    {
        // SqlDataAdapter takes any batch size (0: as large as the server allows); this one sends a row a round trip
        public override int UpdateBatchSize { get { return 1; } set { } }
    }

    /// <summary>Builds INSERT, UPDATE and DELETE commands for a table from its select command.</summary>
    public sealed class TSqlCommandBuilder : DbCommandBuilder
    {
        public TSqlCommandBuilder()
        {
            QuotePrefix = "\"";
            QuoteSuffix = "\"";
        }

        /// <summary>
        /// Empty here, so each built parameter keeps whatever type it already has;
        /// SqlCommandBuilder copies the column's type, precision and scale from the schema row onto
        /// each parameter it builds.
        /// </summary>
        protected override void ApplyParameterInfo(DbParameter parameter, DataRow row, System.Data.StatementType statementType, bool whereClause) { }
        protected override string GetParameterName(int parameterOrdinal) { return "@p" + parameterOrdinal; }
        protected override string GetParameterName(string parameterName) { return "@" + parameterName; }
        protected override string GetParameterPlaceholder(int parameterOrdinal) { return "@p" + parameterOrdinal; }
        /// <summary>
        /// Empty here, so the builder does not subscribe to the adapter's RowUpdating event as
        /// SqlCommandBuilder does at this point.
        /// </summary>
        protected override void SetRowUpdatingHandler(DbDataAdapter adapter) { }
    }
}
