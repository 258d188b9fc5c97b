// Stand-in for Enterprise Library Data (not served by any registry): only the members the DataAccess code calls, over ADO.NET DbProviderFactories.
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data.Oracle
{
    public class OracleDatabase : Database
    {
        public OracleDatabase(string connectionString)
            : base(connectionString, DbProviderFactories.GetFactory("System.Data.OracleClient"))
        {
        }
    }
}
