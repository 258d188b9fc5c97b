/*
 * Reads account lists for one login and returns each result as a DataSet. Each method builds its
 * SQL text, creates a DataBase from the stored login, opens a connection and runs the query as
 * text. Three of the four queries read the AcAct table and sort by name. The fourth reads
 * AcHoBrAct.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using Common;
using Common.Model;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace DataAccess
{
    public class AcActDB
    {
        #region Global Variable
        /// <summary>
        /// Set once by the constructor and passed to a new DataBase on every call, so every query
        /// runs under this login.
        /// </summary>
        private LoginModel _loginModel { get; set; }
        #endregion

        #region Constructor
        public AcActDB(LoginModel loginModel)
        {
            this._loginModel = loginModel;
        }
        #endregion
        #region Methods
        public DataSet getAcActNameList()
        {

            DataBase dbase = new DataBase(_loginModel);
            string strMain = Settings.dbNoLockString;
            string strSql = "SELECT AcAct.acactid, AcAct.name " +
                            "FROM  AcAct " + Settings.dbNoLockString +
                            " WHERE  (T = 0) AND (R = 0) " +
                            "ORDER BY AcAct.name ";

            DataSet ds;
            // The using block disposes the connection after ExecuteDataset has filled the DataSet,
            // and the DataSet can still be read after the connection is closed.
            using (IDbConnection cnn = dbase.GetConnection())
            {
                ds = dbase.ExecuteDataset(cnn, CommandType.Text, strSql);
            }

            return ds;
        }

        /// <summary>
        /// Load Account by Condition
        /// </summary>
        /// <param name="strCondi">String condition</param>
        /// <returns></returns>
        public DataSet getAcActNameListByCondi(string strCondi)
        {

            DataBase dbase = new DataBase(_loginModel);
            string strMain = Settings.dbNoLockString;
            // strCondi is added after AND exactly as given, so it must be a complete SQL
            // predicate, such as Type = 'X'. An empty value leaves the WHERE clause ending in AND,
            // and the query fails.
            string strSql = "SELECT AcAct.acactid, AcAct.name,AcAct.Type " +
                            "FROM  AcAct" + Settings.dbNoLockString + 
                            " WHERE  (T = 0) AND (R = 0) and  " + strCondi+" "+
                            "ORDER BY AcAct.name ";

            DataSet ds;
            using (IDbConnection cnn = dbase.GetConnection())
            {
                ds = dbase.ExecuteDataset(cnn, CommandType.Text, strSql);
            }

            return ds;
        }

        /// <summary>
        /// Get head office and branch accounts
        /// </summary>
        public DataSet getHoBranchAct()
        {
            String strMain = Settings.dbNoLockString;

            // Unlike the AcAct queries, this has no T and R filter and returns every AcHoBrAct
            // row, sorted by Name.
            String strSql = "SELECT AcActId, Name FROM AcHoBrAct " + Settings.dbNoLockString + " ORDER BY Name";

            DataBase dbase = new DataBase(_loginModel);

            DataSet ds;
            using (IDbConnection cnn = dbase.GetConnection())
            {
                ds = dbase.ExecuteDataset(cnn, CommandType.Text, strSql);
            }

            return ds;
        }

        /// <summary>
        /// GetBy Super Id
        /// </summary>

        public DataSet getBySuperId(string strAcSuperID)
        {
            DataBase dbase = new DataBase(_loginModel);
            string strMain = Settings.dbNoLockString;
            // Single quotes in strAcSuperID are doubled so the value stays inside its literal: a'b
            // becomes a''b. A null id becomes an empty string. The fixed AcActId '#ACACTGENERAL'
            // is matched as well.
            string strSql = "SELECT AcAct.acactid, AcAct.name " +
                            "FROM  AcAct " + Settings.dbNoLockString +
                            " WHERE  (T = 0) AND (R = 0)  " +
                            "and  AcSuperId ='" + (strAcSuperID ?? string.Empty).Replace("'", "''") + "' OR AcActId ='#ACACTGENERAL' " +
                            "ORDER BY AcAct.name ";

            DataSet ds;
            using (IDbConnection cnn = dbase.GetConnection())
            {
                ds = dbase.ExecuteDataset(cnn, CommandType.Text, strSql);
            }

            return ds;
        }

        #endregion
    }
}
