// Stand-in for SQL Server SMO (its NuGet package cannot be restored here): only the members the DataAccess code calls, over ADO.NET DbProviderFactories.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;

namespace Microsoft.SqlServer.Management.Smo
{
    public class Server
    {
        private List<Database> databases;

        public Server(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        // Listed on first use from sys.databases, through the first configured connection string naming this server.
        public IEnumerable<Database> Databases
        {
            get
            {
                if (databases == null) databases = LoadDatabases();
                return databases;
            }
        }

        private List<Database> LoadDatabases()
        {
            // Real SMO connects to the named instance itself, by default with Windows
            // authentication; here the server must appear in a configured connection string, or
            // listing throws.
            ConnectionStringSettings settings = FindConnection();
            if (settings == null)
                throw new InvalidOperationException("no connection configured for server '" + Name + "'");

            string providerName = string.IsNullOrEmpty(settings.ProviderName) ? "System.Data.SqlClient" : settings.ProviderName;
            DbProviderFactory factory = DbProviderFactories.GetFactory(providerName);
            List<Database> result = new List<Database>();
            using (DbConnection connection = factory.CreateConnection())
            {
                connection.ConnectionString = settings.ConnectionString;
                connection.Open();
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT name FROM sys.databases ORDER BY name";
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            result.Add(new Database(this, Convert.ToString(reader.GetValue(0))));
                    }
                }
            }
            return result;
        }

        private ConnectionStringSettings FindConnection()
        {
            foreach (ConnectionStringSettings entry in ConfigurationManager.ConnectionStrings)
            {
                if (string.IsNullOrEmpty(entry.ConnectionString)) continue;
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                try
                {
                    builder.ConnectionString = entry.ConnectionString;
                }
                catch (ArgumentException)
                {
                    continue;
                }
                foreach (string key in new[] { "Data Source", "Server", "Host" })
                {
                    object value;
                    if (builder.TryGetValue(key, out value)
                        && string.Equals(Convert.ToString(value).Trim(), (Name ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase))
                        return entry;
                }
            }
            return null;
        }
    }

    public class Database
    {
        public Database(Server parent, string name)
        {
            Parent = parent;
            Name = name;
        }

        public string Name { get; private set; }

        public Server Parent { get; private set; }
    }
}
