// Stand-in for Enterprise Library Data (not served by any registry): only the members the DataAccess code calls, over ADO.NET DbProviderFactories.
using System;
using System.Configuration;
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        public static Database CreateDatabase()
        {
            return CreateDatabase("DefaultDB");
        }

        // Reads the connection string entry on every call, name matched case-insensitively.
        public static Database CreateDatabase(string name)
        {
            ConnectionStringSettings settings = null;
            foreach (ConnectionStringSettings entry in ConfigurationManager.ConnectionStrings)
            {
                if (string.Equals(entry.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    settings = entry;
                    break;
                }
            }
            if (settings == null)
                throw new InvalidOperationException("No connection string named '" + name + "' is configured in <connectionStrings>.");

            string providerName = string.IsNullOrEmpty(settings.ProviderName) ? "System.Data.SqlClient" : settings.ProviderName;
            return new GenericDatabase(settings.ConnectionString, DbProviderFactories.GetFactory(providerName));
        }
    }
}
