/*
 * Reads Element data: plain element lists, per-account element lists with an exclusion flag, and
 * the voucher account an element maps to for a given account. getElementAccount resolves that
 * account in steps: by AcMastID, then by the account's AcActId, then by its AcSuperID, using
 * AccountDB for the last two lookups. Several methods take an optional IDbConnection; when one is
 * given it is used as is and left open, otherwise a new one is opened and disposed within the
 * call. Conditions and order clauses passed as strings go into the SQL raw, while single values
 * pass through escapeSqlValue.
 */
using System;
using System.Data;
using Common;
using Common.Model;
using DataAccess;

namespace DataAccess
{
    public class ElementDB
    {

        private LoginModel _loginModel { get; set; }
        public ElementDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes so an ID such as A'1 becomes the literal 'A''1'.
        /// </summary>
        private static string escapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The getElementList function takes a string parameter and uses it to filter the results of an SQL query
        /// </summary>
        /// <param name="condition">For what purpose the fuction is use pass the condition</param>
        /// <returns> unlimited result
        /// </returns>
        public DataSet getElementList(string condition)
        {
            // Delegates with a null order, which the overload below turns into ElementOrd DESC.
            return getElementList(condition, null);
        }

        /// <summary>
        /// The getElementList function takes a string parameter and uses it to filter the results of an SQL query
        /// </summary>
        /// <param name="condition">For what purpose the fuction is use pass the condition</param>
        /// <param name="orderString">Order by clause; ElementOrd DESC when empty</param>
        /// <returns>unlimited result</returns>
        public DataSet getElementList(string condition, string orderString)
        {
            // A null or empty order falls back to listing the highest ElementOrd first. condition
            // is required, because it follows a fixed AND.
            if (orderString == null || orderString == string.Empty)
            {
                orderString = "ElementOrd DESC";
            }
            string strSql = "SELECT ElementID,ElementName,ElementOrd FROM Element " + Settings.dbNoLockString +
                " WHERE R = 0 AND T = 0 AND " + condition + " Order by " + orderString;

            DataSet resultDS;

            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                resultDS = dataBase.ExecuteDataset(myconnection, System.Data.CommandType.Text, strSql);
            }
            return resultDS;
        }

        public DataSet getAcElementList(string acmastID, string elementID, string elementFilterString)
        {
            // Both shorter overloads pass null for the missing arguments, which gives all
            // elements, the default order and a new connection.
            return getAcElementList(acmastID, elementID, elementFilterString, null, null);
        }

        public DataSet getAcElementList(string acmastID, string elementID, string elementFilterString, string orderstring)
        {
            return getAcElementList(acmastID, elementID, elementFilterString, orderstring, null);
        }

        public DataSet getAcElementList(string acmastID, string elementID, string elementFilterString, string orderstring, IDbConnection myconnection)
        {
            // IsExclude is computed for each element by the database function named with the
            // Settings.dbFuncPfix prefix, given the escaped account ID and that ElementID.
            // elementFilterString comes right after WHERE, so it must be a complete predicate.
            string strSql = " SELECT ElementID,ElementType,ElementOrd, ElementName " +
                             " ," + Settings.dbFuncPfix + "getIsElementexclude('" + escapeSqlValue(acmastID) + "',ElementID)" +
                             " AS IsExclude " +
                                "  FROM Element " + Settings.dbNoLockString + " WHERE " + elementFilterString +
                                " AND R = 0 AND T = 0 ";

            // A null elementID lists every matching element, whereas an empty string would filter
            // on ElementID = ''.
            if (elementID != null)
            {
                strSql += " AND ElementID ='" + escapeSqlValue(elementID) + "'";
            }
            if (orderstring == null || orderstring == string.Empty)
            {
                orderstring = "ElementOrd DESC";
            }

            strSql += " Order by " + orderstring;

            DataSet resultDS;
            DataBase dataBase = new DataBase(_loginModel);

            // A caller's connection is used without being disposed here; only a connection created
            // here is wrapped in using.
            if (myconnection == null)
            {
                using (IDbConnection myconnection1 = dataBase.GetConnection())
                {
                    resultDS = dataBase.ExecuteDataset(myconnection1, System.Data.CommandType.Text, strSql);
                }
            }
            else
            {
                resultDS = dataBase.ExecuteDataset(myconnection, System.Data.CommandType.Text, strSql);
            }
            return resultDS;
        }

        public string getElementAccount(string acmastID, string elementID, IDbConnection myconnection)
        {
            string strSql = "SELECT VoAcmastID FROM ElementAc " + Settings.dbNoLockString +
                    " WHERE R = 0 AND T = 0 " +
                    " AND  ElementID ='" + escapeSqlValue(elementID) + "'";

            object obj;
            DataBase dataBase = new DataBase(_loginModel);

            if (myconnection == null)
            {
                using (IDbConnection myconnection1 = dataBase.GetConnection())
                {
                    // The first try looks for an ElementAc row tied directly to this account, and
                    // ExecuteScalar returns the first VoAcmastID found.
                    obj = dataBase.ExecuteScalar(myconnection1, CommandType.Text, strSql + " AND AcMastID ='" + escapeSqlValue(acmastID) + "'");

                    // If there is no direct mapping, the code tries the account's AcActId and then
                    // its AcSuperID, each only while nothing has been found. For example, with no
                    // row for account A and none for its AcActId, a row for its AcSuperID S gives
                    // that row's VoAcmastID.
                    if (obj == null)
                    {
                        AccountDB accountDB = new AccountDB(_loginModel);
                        string acActID = accountDB.getAcActIdByID(acmastID);

                        if (acActID != null && acActID != string.Empty)
                        {
                            obj = dataBase.ExecuteScalar(myconnection1, CommandType.Text, strSql + " AND AcActId ='" + escapeSqlValue(acActID) + "'");
                        }
                        if (obj == null)
                        {
                            string acSuperID = accountDB.getAcSuperIDByID(acmastID);
                            if (acSuperID != null && acSuperID != string.Empty)
                            {
                                obj = dataBase.ExecuteScalar(myconnection1, CommandType.Text, strSql + " AND AcSuperID ='" + escapeSqlValue(acSuperID) + "'");
                            }
                        }
                    }
                }
            }
            else
            {
                // Runs the same chain as above, and AccountDB also reads on the caller's
                // connection.
                obj = dataBase.ExecuteScalar(myconnection, CommandType.Text, strSql + " AND AcMastID ='" + escapeSqlValue(acmastID) + "'");
                if (obj == null)
                {
                    AccountDB accountDB = new AccountDB(_loginModel);
                    string acActID = accountDB.getAcActIdByID(acmastID, myconnection);

                    if (acActID != null && acActID != string.Empty)
                    {
                        obj = dataBase.ExecuteScalar(myconnection, CommandType.Text, strSql + " AND AcActId ='" + escapeSqlValue(acActID) + "'");
                    }
                    if (obj == null)
                    {
                        string acSuperID = accountDB.getAcSuperIDByID(acmastID, myconnection);
                        if (acSuperID != null && acSuperID != string.Empty)
                        {
                            obj = dataBase.ExecuteScalar(myconnection, CommandType.Text, strSql + " AND AcSuperID ='" + escapeSqlValue(acSuperID) + "'");
                        }
                    }
                }
            }

            // When all three lookups fail, the result is an empty string.
            return obj == null ? string.Empty : obj.ToString();
        }

        public DataSet getAcElementListByVoAcmastID(string acmastID)
        {
            string strSql = "SELECT Element.ElementID, Element.ElementName " +
                    " FROM Element " + Settings.dbNoLockString +
                    " INNER JOIN ElementAc " + Settings.dbNoLockString +
                    " ON Element.ElementID = ElementAc.ElementID " +
                    " WHERE Element.R = 0 AND Element.T = 0 " +
                    " AND ElementAc.R = 0 AND ElementAc.T = 0 ";

            DataSet resultDS;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                // Lists the elements whose ElementAc row names acmastID as VoAcMastID.
                resultDS = dataBase.ExecuteDataset(myconnection, System.Data.CommandType.Text, strSql + " AND ElementAc.VoAcMastID ='" + escapeSqlValue(acmastID) + "'");

                // When there is no mapping, the single element with ID #OTHER-CH is returned
                // instead, read on the same connection.
                if (resultDS.Tables[0].Rows.Count == 0)
                {
                    if (resultDS.Tables[0].Rows.Count == 0)
                    {
                        strSql = "SELECT ElementID, ElementName FROM Element WHERE R = 0 AND T = 0 " +
                            " AND ElementID = '#OTHER-CH'";
                        resultDS = dataBase.ExecuteDataset(myconnection, System.Data.CommandType.Text, strSql);
                    }
                }
            }

            return resultDS;
        }

        public string getElementType(string elementID)
        {
            string strSql = "SELECT ElementType FROM Element " + Settings.dbNoLockString +
                "  WHERE ElementID = '" + escapeSqlValue(elementID) + "' AND R = 0 AND T = 0";

            object obj;
            DataBase dataBase = new DataBase(_loginModel);
            using (System.Data.IDbConnection myconnection = dataBase.GetConnection())
            {
                obj = dataBase.ExecuteScalar(myconnection, System.Data.CommandType.Text, strSql);
            }

            // Returns an empty string when no live element has this ID.
            return obj == null ? string.Empty : obj.ToString();
        }

        public int getElementOrd(string elementID)
        {
            string strSql = "SELECT ElementOrd FROM Element " + Settings.dbNoLockString +
                "  WHERE ElementID = '" + escapeSqlValue(elementID) + "' AND R = 0 AND T = 0";

            object obj;
            DataBase dataBase = new DataBase(_loginModel);
            using (System.Data.IDbConnection myconnection = dataBase.GetConnection())
            {
                obj = dataBase.ExecuteScalar(myconnection, System.Data.CommandType.Text, strSql);
            }

            // Returns 0 when the element is not found. Otherwise the value is parsed from its
            // text, so a non-integer value throws FormatException.
            return obj == null ? 0 : int.Parse(obj.ToString());
        }
    }
}
