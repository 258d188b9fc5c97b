/*
 * Reads Metacol rows with R=0 and T=0 through a DataBase helper built from the constructor's
 * LoginModel, either listing columns for one AllMastId or fetching one column's details by
 * MetaColId.
 */
using System;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common;
using Common.Model;

namespace DataAccess
{
    public class MetacolDB
    {
        private LoginModel _loginModel { get; set; }

        public MetacolDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes for quoted literals; null stays null.
        /// </summary>
        private static string escapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Lists MetaColId, FieldName and DisplayName of each active column registered under the
        /// given AllMastId.
        /// </summary>
        public DataSet getMetacolList(string allmastID)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;

            string condiString = "SELECT MetaColId, FieldName, DisplayName FROM Metacol WHERE (R = 0) AND (T = 0) AND AllMastId ='" + escapeSqlText(allmastID) + "'";

            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(conn, CommandType.Text, condiString);
            }
            return myDataSet;
        }

        /// <summary>
        /// Returns FieldName, DisplayName and the owning AllMastId for one MetaColId.
        /// </summary>
        public DataSet getByMetaColId(string metaColID)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;

            string condiString = "SELECT  FieldName, DisplayName, AllMastId FROM Metacol WHERE (R = 0) AND (T = 0) AND MetaColId = '" + escapeSqlText(metaColID) + "'";

            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(conn, CommandType.Text, condiString);
            }
            return myDataSet;
        }
    }
}
