// Stand-in for Enterprise Library Data (not served by any registry): only the members the DataAccess code calls, over ADO.NET DbProviderFactories.
using System.Data.SqlClient;

namespace Microsoft.Practices.EnterpriseLibrary.Data.Sql
{
    public class SqlDatabase : Database
    {
        public SqlDatabase(string connectionString)
            : base(connectionString, SqlClientFactory.Instance)
        {
        }
    }
}
