/*
 * Reads the AllowClosedAc value for one AcmastId and AcHeadId pair from AcLinkHasSub and returns
 * it as an int, counting only rows with R = 0 and T = 0. A caller can pass a connection to reuse;
 * otherwise the method opens its own and disposes it.
 */
using System;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common;
using Common.Model;
using VPN.Entity;
namespace DataAccess
{
    public class AcLinkHasSubDB
    {
        #region Declaration Part
        private LoginModel _loginModel { get; set; }
        #endregion

        public AcLinkHasSubDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal: O'Neil
        /// becomes O''Neil. A null stays null and adds nothing when concatenated.
        /// </summary>
        private static string sqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// To Check Allow Closed Ac
        /// </summary>
        /// <param name="acmastId"></param>
        /// <param name="acHeadId"></param>
        /// <param name="myconnection"></param>
        /// <returns></returns>
        public int getAllowClosedAc(string acmastId, string acHeadId, IDbConnection myconnection)
        {
            string strSql;                               // NoTag
            strSql = "SELECT AllowClosedAc FROM AcLinkHasSub  " + Common.Settings.dbNoLockString + "  WHERE R = 0 AND T = 0  AND AcmastId ='" + sqlValue(acmastId) + "' AND AcHeadId ='" + sqlValue(acHeadId) + "'";
            object result;
            DataBase dataBase = new DataBase(_loginModel);
            // A connection passed in by the caller is used and left open. Only a connection opened
            // here is disposed.
            if (myconnection == null)
            {
                using (IDbConnection myConnection = dataBase.GetConnection())
                {
                    result = dataBase.ExecuteScalar(myConnection, CommandType.Text, strSql);
                }
            }
            else
            {
                result = dataBase.ExecuteScalar(myconnection, CommandType.Text, strSql);
            }
            // A null result maps to 0. Any other result is turned into text that must parse as an
            // int, or int.Parse throws.
            return result == null ? 0 : int.Parse(result.ToString());
        }
    }
}
