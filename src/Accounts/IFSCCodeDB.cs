/*
 * Looks up rows of the IFSCCodeList table through the shared DataBase helper, which each method
 * builds from the stored LoginModel. One method matches typed text exactly against four columns at
 * once. Another tries prefix matches one column at a time and reports which column produced rows.
 * A third runs a WHERE clause supplied by the caller. Each method opens its own connection,
 * disposes it before returning, and hands back the DataSet as the helper produced it.
 */
using System;
using System.Data;
using System.Management.Instrumentation;
using Common;
using Common.Model;


namespace DataAccess
{
    public class IFSCCodeDB
    {
        private LoginModel _loginModel { get; set; }

        public IFSCCodeDB(LoginModel loginModel)
            : base()
        {
            _loginModel = loginModel;
        }

        public DataSet getIFSCCodeByTypedText(string strTypedText)
        {
            DataBase db = new DataBase(_loginModel);
            // Single quotes are doubled so the text stays inside the SQL string literal. A null
            // argument becomes empty, which matches only rows that hold an empty value in one of
            // the four columns.
            string typedText = (strTypedText ?? string.Empty).Replace("'", "''");
            // Settings.dbNoLockString is placed directly after the table name, so it must be text
            // that is valid in that position; an empty value also works.
            string sql = "" + "SELECT IFSCCodeList.* " +
                     "FROM IFSCCodeList  " + Settings.dbNoLockString +
                     " WHERE " +
                     "ifscmastid ='" + typedText + "' OR " +
                     "BKName ='" + typedText + "' OR " +
                     "branchName ='" + typedText + "' OR " +
                     "micrcode ='" + typedText + "'";

            DataSet ds;
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, sql);
            }
            return ds;
        }
        public DataSet getIFSCCODELIST(string typedString, string filterString, out string seachedcolname)
        {
            DataBase db = new DataBase(_loginModel);
            // Assigned first because an out parameter must be set on every path, including the
            // empty-text path, which returns a new DataSet with no tables.
            seachedcolname = string.Empty;
            string sql = "" + "SELECT IFSCCodeList.* FROM IFSCCodeList " + Settings.dbNoLockString;
            DataSet ds = new DataSet();
            using (IDbConnection cn = db.GetConnection())
            {
                // A null typedString passes this check, and the ?? below turns it into an empty
                // prefix, so LIKE '%' matches every non-null IFSCMASTID.
                if (typedString != string.Empty)
                {
                    string typedText = (typedString ?? string.Empty).Replace("'", "''");
                    seachedcolname = "IFSCMASTID";
                    // filterString is joined with AND, so it must be a complete, non-empty
                    // condition.
                    ds = db.ExecuteDataset(cn, CommandType.Text, sql + " WHERE " + filterString + " AND IFSCCodeList.IFSCMASTID like '" + typedText + "%' ORDER BY IFSCMASTID");
                    // Each later column is tried only while the previous query returned no rows,
                    // so the reported column is the first of IFSCMASTID, BKNAME, BRANCHNAME and
                    // MICRCODE with a prefix match. For example, text that starts no code but
                    // starts a bank name stops at BKNAME.
                    if (ds.Tables[0].Rows.Count == 0)
                    {
                        ds = db.ExecuteDataset(cn, CommandType.Text, sql + " WHERE " + filterString + " AND IFSCCodeList.BKName like '" + typedText + "%' ORDER BY BKNAME");
                        seachedcolname = "BKNAME";
                    }
                    if (ds.Tables[0].Rows.Count == 0)
                    {
                        ds = db.ExecuteDataset(cn, CommandType.Text, sql + " WHERE " + filterString + " AND IFSCCodeList.BranchName like '" + typedText + "%' ORDER BY BranchName");
                        seachedcolname = "BRANCHNAME";
                    }
                    if (ds.Tables[0].Rows.Count == 0)
                    {
                        ds = db.ExecuteDataset(cn, CommandType.Text, sql + " WHERE " + filterString + " AND IFSCCodeList.MICRCODE like '" + typedText + "%' ORDER BY MICRCODE");
                        seachedcolname = "MICRCODE";
                    }
                    // When all four searches are empty, the column name is cleared and the caller
                    // receives the final empty MICRCODE result.
                    if (ds.Tables[0].Rows.Count == 0)
                    {
                        seachedcolname = string.Empty;
                    }
                }
            }
            return ds;
        }

        public DataSet getIFSCCODELISTByCondi(string filterString)
        {
            // filterString is inserted after WHERE exactly as given.
            string sql = "SELECT IFSCCodeList.* FROM IFSCCodeList " + Settings.dbNoLockString + " WHERE " + filterString;
            DataSet ds;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, sql);
            }
            return ds;
        }

    }
}
