/*
 * Loads the data behind a query builder as DataSets: field lists via a stored procedure, operator
 * rows, the stored conditions and sort orders of a saved query, and results of SQL text supplied
 * by callers. Each method creates a fresh DataBase from the login model held since construction
 * and opens a connection in a using block, so the connection is disposed once its single command
 * has filled the DataSet. No other state is shared, so the methods can be called in any order.
 */
using System;
using System.Linq;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using System.Data.SqlClient;
namespace DataAccess
{
  public class DACommand
    {
        /// <summary>
        /// Passed to every DataBase created here; set once by the constructor and not changed
        /// afterwards.
        /// </summary>
        private  Common.Model.LoginModel _loginModel { get; set; }
        public DACommand(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. Null stays null, and string concatenation turns null into an empty
        /// string, so a null argument ends up as ''.
        /// </summary>
        private static string SqlLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        public DataSet DSField(string ReportId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds = new DataSet();
            using (IDbConnection connection = dataBase.GetConnection())
            {
                DbCommand cmd;
                // The report id is the procedure's only parameter, sent as a string.
                cmd = dataBase.getStoredProcCommand("GetGQField");
                cmd.CommandType = CommandType.StoredProcedure;
                dataBase.addInParameter(cmd, "@ReportId", DbType.String, ReportId);
                ds = dataBase.ExecuteDataset(connection, cmd);
            }
            return ds;
        }
        /// <summary>
        /// The text runs exactly as given, so the caller must build and quote the whole statement;
        /// DSReport behaves the same way.
        /// </summary>
        public DataSet DSType(string  QueryString)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds = new DataSet();
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, QueryString);
            }
            return ds;
        }
        public DataSet DSOperator()
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds = new DataSet();
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, "Select GQOperatorId,OperatorSymbol,OperatorName from GQOperator where GQOperator.R=0 and GQOperator.T=0");
            }
            return ds;
        }
        public DataSet DSOperatorForId()
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds = new DataSet();
            using (IDbConnection connection = dataBase.GetConnection())
            {
                // Same filter as DSOperator, further limited to the two operator ids written
                // literally in the query.
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, "Select GQOperatorId,OperatorSymbol,OperatorName from GQOperator where GQOperator.R=0 and GQOperator.T=0 and (GQOperatorID='#Opt1' or GQOperatorID='#Opt2')  ");
            }
            return ds;
        }
        public DataSet DSReport(string QueryString)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds = new DataSet();
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, QueryString);
            }
            return ds;
        }
        public DataSet DSQuery(string QueryFilename, string reportType)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds = new DataSet();
            using (IDbConnection connection = dataBase.GetConnection())
            {
                // Joins each condition row to its master row, matched on file name and report
                // type, and keeps only rows with R=0 and T=0 in both tables. Results are sorted
                // ascending by SlNo.
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, "Select GQDetID,QJoin,QOpenBracket,QFields,QOperator,Qvalue,QCloseBracket from GQDet INNER JOIN GQMast ON GQMast.GQMastID=GQDet.GQMastID and GQMast.T=0 and GQMast.R=0 where GQMast.Queryfilename='" + SqlLiteral(QueryFilename) + "' and GQMast.GQRptMastID='" + SqlLiteral(reportType) + "'  and GQDet.R=0 and GQDet.T=0 order by GQDet.SlNo ASC ");
            }
            return ds;
        }
        public DataSet DSOrder(string QueryFilename, string reportType)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds = new DataSet();
            using (IDbConnection connection = dataBase.GetConnection())
            {
                // Uses the same master lookup as DSQuery but returns sort fields and their
                // direction. There is no ORDER BY, so the row order is whatever the server
                // returns.
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, "Select GQOrderDetID,GQFields,GQOrderBy from GQOrderDet INNER JOIN GQMast ON GQMast.GQMastID=GQOrderDet.GQMastID and GQMast.T=0 and GQMast.R=0 where GQMast.Queryfilename='" + SqlLiteral(QueryFilename) + "' and GQMast.GQRptMastID='" + SqlLiteral(reportType) + "'  and GQOrderDet.R=0 and GQOrderDet.T=0");
            }
            return ds;
        }
    }
}
