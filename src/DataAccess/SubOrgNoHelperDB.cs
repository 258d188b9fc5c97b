/*
 * Finds records for lookup boxes by matching typed text against a number field first and falling
 * back to a name field. Callers pass the base SELECT and the field names. getIdAndNameByNoOrName
 * does exact matches and appends its own WHERE. getListByOrgNoOrName does prefix matches and
 * appends AND, so its command must already contain a WHERE clause. Each method runs its queries on
 * one connection.
 */
using System;
using System.Data;
using Common;
using Common.Model;

namespace DataAccess
{
    public class SubOrgNoHelperDB
    {
        private LoginModel _loginModel { get; set; }

        public SubOrgNoHelperDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// commandString must not already contain WHERE. An empty paraCondiString becomes "1=1" so
        /// the trailing AND stays valid. For example, typing 105 first searches for noField='105'
        /// and, if no row is found, searches for nameField='105'. The text is passed through
        /// Utility.CleanString before it is embedded.
        /// </summary>
        public DataSet getIdAndNameByNoOrName(string strTypedText, string commandString, string noFieldName, string nameFieldName, string paraCondiString)
        {
            strTypedText = Utility.CleanString(strTypedText);

            DataBase dbObj = new DataBase(_loginModel);
            DataSet dataSet;

            using (IDbConnection dbConn = dbObj.GetConnection())
            {
                if (string.IsNullOrEmpty(paraCondiString))
                {
                    paraCondiString = "1=1";
                }

                string condiString = noFieldName + "='" + strTypedText + "' AND " + paraCondiString;
                dataSet = dbObj.ExecuteDataset(dbConn, CommandType.Text, commandString + " WHERE " + condiString);

                //Check whether typedString has found, If record not found, execute the execute on the mastername field
                if (dataSet.Tables[0].Rows.Count == 0)
                {
                    condiString = nameFieldName + "='" + strTypedText + "' AND " + paraCondiString;
                    dataSet = dbObj.ExecuteDataset(dbConn, CommandType.Text, commandString + " WHERE " + condiString);
                }
            }

            return dataSet;
        }

        /// <summary>
        /// Runs the caller's SQL unchanged.
        /// </summary>
        public DataSet getOrgNoByID(string commandString)
        {
            DataBase dbObj = new DataBase(_loginModel);
            DataSet dataSet;

            using (IDbConnection dbConn = dbObj.GetConnection())
            {
                dataSet = dbObj.ExecuteDataset(dbConn, CommandType.Text, commandString);
            }

            return dataSet;
        }

        /// <summary>
        /// Get records by orgno / orgname
        /// </summary>
        /// <param name="typedString">The text typed in helper textbox</param>
        /// <param name="noOrName">Chk orgno / orgname</param>
        public DataSet getListByOrgNoOrName(string typedString, string commandString, string nofieldname, string namefieldname, out string noOrName)
        {
            DataBase dbObj = new DataBase(_loginModel);
            noOrName = string.Empty;
            DataSet dataSet = new DataSet();

            using (IDbConnection dbConn = dbObj.GetConnection())
            {
                // A null typedString also enters this branch and becomes an empty prefix, which
                // matches every row whose number field is not null.
                if (typedString != string.Empty)
                {
                    string safeTypedString = (typedString ?? string.Empty).Replace("'", "''");
                    noOrName = nofieldname;
                    // Prefix match on the number field. noOrName reports which field produced the
                    // rows, and it switches to the name field if the fallback below runs.
                    dataSet = dbObj.ExecuteDataset(dbConn, CommandType.Text, commandString + " AND " + nofieldname + " like '" + safeTypedString + "%'");

                    //Check whether typedString has found nofieldname
                    if (dataSet.Tables[0].Rows.Count == 0)
                    {
                        dataSet = dbObj.ExecuteDataset(dbConn, CommandType.Text, commandString + " AND " + namefieldname + " like '" + safeTypedString + "%'");
                        noOrName = namefieldname;
                    }
                }

                // Empty text, or no match on either field, returns the unfiltered command with
                // noOrName empty, so the caller can tell that no filter was applied.
                if (typedString == string.Empty || dataSet.Tables[0].Rows.Count == 0)
                {
                    dataSet = dbObj.ExecuteDataset(dbConn, CommandType.Text, commandString);
                    noOrName = string.Empty;
                }
            }

            return dataSet;
        }
    }
}
