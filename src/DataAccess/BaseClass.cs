/*
 * Declares a base data-access type whose virtual members wrap the ADO.NET interfaces for commands,
 * adapters and connections. Each body here does nothing or returns null, so a concrete provider
 * must override every member it relies on.
 */
using SmUtils;
using System.Data;
using Common;
using Common.Model;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace DataAccess.RDBMS
{
    public class BaseClassDB
    {
        public BaseClassDB(){ }
        public virtual object cmdExecuteScalar(IDbCommand cmd)
        {
            return null;
        }
        public virtual void builder(IDbDataAdapter dataAdapter, IDbConnection c, IDbTransaction t)
        {
        }
        public virtual void prepareCmd(IDbCommand command, IDbConnection connection, IDbTransaction transaction, CommandType commandType, string commandText, IDataParameter[] commandParameters)
        {
        }
        /// <summary>
        /// C# requires an out parameter to be assigned on every return path, so this default sets
        /// mustCloseConnection to false even though it does nothing else.
        /// </summary>
        public virtual void prepareCmd(IDbCommand command, IDbConnection connection, IDbTransaction transaction, CommandType commandType, string commandText, IDataParameter[] commandParameters, out bool mustCloseConnection)
        {
            mustCloseConnection = false;
        }
        public virtual void adapterFill(IDbDataAdapter adapter, DataTable tbl)
        {
        }
        public virtual void adapterFill(IDbDataAdapter adapter, DataSet ds)
        {
        }
        public virtual void adapterUpdate(IDbDataAdapter adapter, DataSet ds, string tableName)
        {
        }
        public virtual void adapterUpdate(IDbDataAdapter adapter, DataSet ds)
        {
        }
        public virtual void adapterUpdate(IDbDataAdapter adapter, DataTable datatable)
        {
        }
        public virtual IDbDataAdapter adapter()
        {
            return null;
        }
        public virtual IDbDataAdapter adapter(string sqlString,IDbConnection c)
        {
            return null;
        }
        public virtual IDbCommand commmand() 
        {
            return null;
        }
        public virtual void FillDataSet(DataSet dataSet, string[] tableNames, IDbCommand command)
        {
        }

        /// <summary>
        /// The base default returns null, so code that calls Connection on a plain BaseClassDB gets
        /// no connection object.
        /// </summary>
        public virtual IDbConnection Connection(string connectionString) 
        {
            return null;
        }
    }
}
