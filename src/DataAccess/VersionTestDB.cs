/*
 * Supports checks on the database schema. It offers a dry-run update that is never committed and
 * queries that list views and tables from the FieldList table or the SQL Server catalog. Other
 * queries find a table's primary key constraint, fetch result sets that carry a table's columns
 * but no rows, and list software modules for the current software. Every method builds its own
 * DataBase from the stored LoginModel and opens and disposes one connection per call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Common;
using Common.Model;

namespace DataAccess
{
    public class VersionTestDB
    {
        private LoginModel _loginModel { get; set; }

        public VersionTestDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }
        /// <summary>
        /// Runs the dataset's pending changes through UpdateDataset inside a transaction, then
        /// rolls back so nothing stays in the database. True means the update ran without error.
        /// Any exception becomes a DALException ending with " [Updatefailure]", and the transaction
        /// is disposed in finally.
        /// </summary>
        public Boolean insertAndTestDataSet(DataSet ds)
        {
            DataBase db = new DataBase(_loginModel);
            IDbTransaction transaction = null;

            try
            {
                // The PrepareDSForUpdation extended property is added only when absent, because
                // Add on an existing key would throw; prepareDsForUpdation itself is not called
                // here.
                if (!ds.ExtendedProperties.Contains(Settings.PrepareDSForUpdation))
                    ds.ExtendedProperties.Add(Settings.PrepareDSForUpdation, true);
                
                using (IDbConnection con = db.GetConnection())
                {
                    transaction = con.BeginTransaction(IsolationLevel.ReadCommitted);

                    db.UpdateDataset(ds, EntryEnum.BeforeSave, transaction);

                    //** test
                    transaction.Rollback();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new DALException(ex.Message + " [Updatefailure]", ex, ds);
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }

        /// <summary>
        /// DISTINCT lists each view name in FieldList once, sorted by name.
        /// </summary>
        public DataSet getAllViewList()
        {
            DataBase db = new DataBase(_loginModel);
            DataSet aDataset;
            string aSqlString = "SELECT distinct tblname FROM FieldList where tbltype = 'V' order by TBLNAME";

            using (IDbConnection currConn = db.GetConnection())
            {
                aDataset = db.ExecuteDataset(currConn, CommandType.Text, aSqlString);
            }
            return aDataset;

        }
        /// <summary>
        /// Lists FieldList tables of type 'U' whose EDT entry has a null or empty flddesc.
        /// </summary>
        public DataSet getInvalidEDTDescTableList()
        {
            string aSqlString = @"SELECT tblname FROM FieldList WHERE (name = 'EDT') AND (tbltype = 'U') "
                                + " AND (flddesc IS NULL or flddesc='') ORDER BY TBLNAME";

            DataBase db = new DataBase(_loginModel);
            DataSet aDataset;
            using (IDbConnection currConn = db.GetConnection())
            {
                aDataset = db.ExecuteDataset(currConn, CommandType.Text, aSqlString);
            }
            return aDataset;
        }

        /// <summary>
        /// Reads the SQL Server catalog directly: user tables (xtype 'U') that have a column named
        /// EDT, sorted by name.
        /// </summary>
        public DataSet getDBTableList()
        {
            string aSqlString = @"select sysobjects.NAME from sysobjects "
                                + " INNER JOIN syscolumns ON sysobjects.ID = syscolumns.ID "
                                + "where  sysobjects.xtype = 'U' AND SYSCOLUMNS.NAME ='EDT' ORDER BY sysobjects.NAME";

            DataSet aDataset;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection currConn = db.GetConnection())
            {
                aDataset = db.ExecuteDataset(currConn, CommandType.Text, aSqlString);
            }
            return aDataset;
        }
        public DataSet getTableList()
        {
            // DISTINCT collapses the many FieldList rows of each table to one name, with no
            // ordering applied.
            string aSqlString = "SELECT DISTINCT TBLNAME FROM FieldList WHERE tbltype = 'U'";
            DataSet aDataset;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection currConn = db.GetConnection())
            {
                aDataset = db.ExecuteDataset(currConn, CommandType.Text, aSqlString);
            }
            return aDataset;

        }

        /// <summary>
        /// Method to get the primary key constraint name of a table from SQL data tables
        /// </summary>
        /// <param name="tablename"></param>
        /// <returns></returns>
        public string getPrimaryKeyCONSTRAINT_NAME(string tablename)
        {
            // The schema comes from Settings.dbFuncPfix with trailing dots removed, e.g. a prefix
            // "x." is matched as schema "x". The table name is quote-escaped.
            string aSqlString = "SELECT CONSTRAINT_NAME FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS " +
 " WHERE CONSTRAINT_TYPE = 'PRIMARY KEY' AND TABLE_NAME = '" + (tablename ?? "").Replace("'", "''") + "' AND TABLE_SCHEMA ='" + Settings.dbFuncPfix.TrimEnd('.') + "'";

            DataBase db = new DataBase(_loginModel);
            object aCONSTRAINT_NAME;
            using (IDbConnection currConn = db.GetConnection())
            {
                aCONSTRAINT_NAME = db.ExecuteScalar(currConn, CommandType.Text, aSqlString);
            }
            // A missing or NULL result returns an empty string rather than null.
            return aCONSTRAINT_NAME == null || aCONSTRAINT_NAME == DBNull.Value ? string.Empty : aCONSTRAINT_NAME.ToString();
        }

        public DataSet getForBranchTableList()
        {
            // LIKE '%FORBRANCH' keeps only table names ending in FORBRANCH.
            var aSqlString = "select DISTINCT TBLNAME from fieldlist where tbltype ='U' AND TBLNAME LIKE '%FORBRANCH' ORDER BY TBLNAME";
            DataSet aDataset;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection currConn = db.GetConnection())
            {
                aDataset = db.ExecuteDataset(currConn, CommandType.Text, aSqlString);
            }
            return aDataset;
        }

        public DataSet getForBranchSourceTable(string strTblName)
        {
            // The predicate 1<>1 is never true, so the result holds the table's columns with zero
            // rows. strTblName is placed in the SQL unescaped and must name a table.
            var aSqlString = "SELECT * FROM " + strTblName + " WHERE 1<>1";
            DataSet aDataset;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection currConn = db.GetConnection())
            {
                aDataset = db.ExecuteDataset(currConn, CommandType.Text, aSqlString);
            }
            return aDataset;
        }

        public DataSet getForBranchTable(string strTblName)
        {
            // Same columns-only, zero-row read as getForBranchSourceTable.
            string aSqlString = "SELECT * FROM " + strTblName + " WHERE 1<>1";
            DataSet aDataset;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection currConn = db.GetConnection())
            {
                aDataset = db.ExecuteDataset(currConn, CommandType.Text, aSqlString);
            }
            return aDataset;
        }

        public DataSet getSoftDsModulesAsPerSoftwareID()
        {
            // Returns modules tied to Settings.softwareInfo.softwareId together with modules whose
            // SoftwareId is null, limited to rows with R and T at zero.
            string aSqlString = "SELECT SOFTWAREMODULEID, RefDsClassName "
                              + " FROM SOFTWAREMODULE WHERE R = 0 AND T = 0 AND (SoftwareId ='" + Settings.softwareInfo.softwareId + "' OR SoftwareId IS NULL)";
            DataSet aDataset;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection currConn = db.GetConnection())
            {
                aDataset = db.ExecuteDataset(currConn, CommandType.Text, aSqlString);
            }
            return aDataset;
        }
    }
}
