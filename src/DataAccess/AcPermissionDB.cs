/*
 * Supplies lookup data for account-permission screens. It returns id and name lists from AcAct,
 * Account, Rolemast and AppUser for combo boxes, and single names looked up by id. It also returns
 * a filtered list built from a table the caller names, and AcPermission rows for a fact table id.
 * Each method builds its own DataBase from the constructor's login model, runs one text query that
 * keeps rows with R = 0 and T = 0, and disposes its connection before returning. Each query runs
 * on its own, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common;
using Common.Model;
using VPN.Entity;
namespace DataAccess
{
    public class AcPermissionDB
    {
        #region Declaration Part
        private LoginModel _loginModel { get; set; }
        #endregion

        public AcPermissionDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes so an id can sit inside a quoted SQL literal, for example A'1
        /// becomes A''1. Null stays null.
        /// </summary>
        private static string sqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// To Fill AcAct Ac-Combobox
        /// </summary>
        /// <returns></returns>
        public DataSet getAcAct()
        {
            // Returns AcActId and Name pairs sorted by Name, so the combo box lists actions in
            // alphabetical order.
            DataBase dataBase = new DataBase(_loginModel);
            DataSet dsAcPermission;
            string strSql = "SELECT AcActId,Name FROM AcAct  " + Common.Settings.dbNoLockString + "  WHERE R=0 AND T=0 ORDER BY Name Asc";                      // NoTag

            // The connection is opened outside the try and disposed in finally. It is released
            // after the result is returned or when ExecuteDataset throws.
            IDbConnection myConnection = dataBase.GetConnection();
            try
            {
                dsAcPermission = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
                return dsAcPermission;
            }
            finally
            {
                if (myConnection != null) myConnection.Dispose();
            }
        }

        /// <summary>
        /// To Fill Account Ac-Combobox
        /// </summary>
        /// <returns></returns>
        public DataSet getAccount()
        {
            // Returns AcMastId and Account pairs from Account, sorted by Account, in a new
            // DataSet.
            DataBase dataBase = new DataBase(_loginModel);
            DataSet dsAcPermission;
            string strSql = "SELECT AcMastId,Account FROM Account  " + Common.Settings.dbNoLockString + "  WHERE R=0 AND T=0 ORDER BY Account";                 // NoTag

            // The connection is disposed in finally whether the query succeeds or throws.
            IDbConnection myConnection = dataBase.GetConnection();
            try
            {
                dsAcPermission = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
                return dsAcPermission;
            }
            finally
            {
                if (myConnection != null) myConnection.Dispose();
            }
        }

        /// <summary>
        /// To Fill RoleMast Ac-Combo Box
        /// </summary>
        /// <returns></returns>
        public DataSet getRolemast()
        {
            // Returns RolemastID and RoleName pairs sorted by RoleName.
            DataBase dataBase = new DataBase(_loginModel);
            DataSet dsAcPermission;
            string strSql = "SELECT RolemastID,RoleName FROM Rolemast  " + Common.Settings.dbNoLockString + "  WHERE R=0 AND T=0 ORDER BY RoleName Asc";                 // NoTag

            // The connection is disposed in finally whether the query succeeds or throws.
            IDbConnection myConnection = dataBase.GetConnection();
            try
            {
                dsAcPermission = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
                return dsAcPermission;
            }
            finally
            {
                if (myConnection != null) myConnection.Dispose();
            }
        }

        /// <summary>
        /// To Fille AppUser Ac-Combo Box /// 
        /// </summary>
        /// <returns></returns>
        public DataSet getAppUser()
        {
            // Returns AppUserID and AppUserName pairs sorted by AppUserName.
            DataBase dataBase = new DataBase(_loginModel);
            DataSet dsAcPermission;
            string strSql = "SELECT AppUserID,AppUserName FROM AppUser  " + Common.Settings.dbNoLockString + "  WHERE R=0 AND T=0 ORDER BY AppUserName Asc";                // NoTag

            // The connection is disposed in finally whether the query succeeds or throws.
            IDbConnection myConnection = dataBase.GetConnection();
            try
            {
                dsAcPermission = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
                return dsAcPermission;
            }
            finally
            {
                if (myConnection != null) myConnection.Dispose();
            }
        }

        /// <summary>
        /// To Get Rolemast Name By RolemastId
        /// </summary>
        /// <param name="rolemastId"></param>
        /// <returns></returns>
        public string getNameByRolemastId(string rolemastId)
        {
            // RoleName is the first column in the select list, so it is the value the scalar read
            // returns. The id column after it is not read.
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;
            strSql = "SELECT RoleName,RolemastID FROM Rolemast  " + Common.Settings.dbNoLockString + "  WHERE R=0 AND T=0 AND RolemastID='" + sqlValue(rolemastId) + "' ";   // NoTag
            Object result;

            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                result = dataBase.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            // A null result passes through the cast, so the caller gets null when nothing is
            // returned.
            return (string)result;
        }

        /// <summary>
        /// To Get AppUser Name by AppUserId /// 
        /// </summary>
        /// <param name="appUserId"></param>
        /// <returns></returns>
        public string getNameByAppUserId(string appUserId)
        {
            // AppUserName is listed first so the scalar read returns the name rather than the id.
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;
            strSql = "SELECT AppUserName,AppUserID FROM AppUser  " + Common.Settings.dbNoLockString + "  WHERE R=0 AND T=0 AND AppUserID='" + sqlValue(appUserId) + "' ";       // NoTag
            Object result;

            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                result = dataBase.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            // The cast lets a null result through, so callers must handle a null name.
            return (string)result;
        }

        /// <summary>
        /// To Get Account Act List /// 
        /// </summary>
        /// <param name="fromTable"></param>
        /// <param name="selectCondi"></param>
        /// <returns></returns>
        public DataSet getAcPermissionAct(string fromTable, string selectCondi, string recorSourceFor)
        {
            // Builds one of two queries, chosen by recorSourceFor compared case-insensitively.
            // "acact" returns AcAct ids and names for the acactid values found in fromTable rows
            // with type=2 that match the filter. "acmast" reads AcMastId and Account directly from
            // fromTable. fromTable and selectCondi are spliced into the SQL as written, without
            // quoting.
            DataBase dataBase = new DataBase(_loginModel);
            DataSet dsAcPermission;

            string strSql = string.Empty;
            // A null or empty filter becomes 1=1 so the "and" before it still forms valid SQL.
            if (selectCondi == null || selectCondi == String.Empty) selectCondi = "1=1";

            // recorSourceFor must not be null, because ToLower is called on it before the
            // comparison.
            if (recorSourceFor.ToLower() == "acact")
            {
                strSql = "Select acact.acactId,acact.name From acact,";                             // NoTag
                // DISTINCT makes each acactid appear once in the subquery aliased ac. For example,
                // fromTable rows with acactid A, A, B give one output row for A and one for B,
                // joined to AcAct for their names and sorted by name.
                strSql = strSql + " (Select DISTINCT acactid  from " + fromTable + " where R=0 and T=0 and type=2 and " + selectCondi + " ) as ac";   // NoTag
                strSql += "  where acact.acactid=ac.acactId and acact.R=0 and acact.T=0 Order By acact.name";                  // NoTag
            }
            else if (recorSourceFor.ToLower() == "acmast")
            {
                // The select and ORDER BY use AcMast-qualified columns, so fromTable must supply
                // AcMast as a table name or alias.
                strSql = "select AcMast.AcMastId,AcMast.Account from " + fromTable + " where R=0 and T=0 and type=2 and " + selectCondi + "  order by  AcMast.Account";  // NoTag
            }

            // If recorSourceFor is neither value, strSql is still empty when it reaches
            // ExecuteDataset.
            IDbConnection myConnection = dataBase.GetConnection();
            try
            {
                dsAcPermission = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
                return dsAcPermission;
            }
            finally
            {
                if (myConnection != null) myConnection.Dispose();
            }

        }

        /// <summary>
        /// To Get AcAct Name ByAcActId
        /// </summary>
        /// <param name="acActId"></param>
        /// <returns></returns>
        public string getNameByAcActId(string acActId)
        {
            // Name comes first in the select list, so the scalar read returns the action name. A
            // null result passes through the cast.
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;
            strSql = "SELECT Name,AcActId FROM AcAct  " + Common.Settings.dbNoLockString + "  WHERE R=0 AND T=0 AND AcActId='" + sqlValue(acActId) + "' ";    // NoTag
            Object result;

            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                result = dataBase.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            return (string)result;
        }

        /// <summary>
        /// To Get Account Name by AcmastId
        /// </summary>
        /// <param name="acMastId"></param>
        /// <returns></returns>
        public string getNameByAcMastId(string acMastId)
        {
            // Account comes first in the select list, so the scalar read returns the account name.
            // A null result passes through the cast.
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;
            strSql = "SELECT Account,AcMastId FROM Account  " + Common.Settings.dbNoLockString + "  WHERE R=0 AND T=0 AND AcMastId='" + sqlValue(acMastId) + "' ";   // NoTag
            Object result;

            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                result = dataBase.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            return (string)result;
        }

        /// <summary>
        /// To Get AcPermissions By FactId ///
        /// </summary>
        /// <param name="factId"></param>
        /// <returns></returns>
        public DataSet getAcPermissionByFactId(string factId)
        {
            // Returns the AcPermission rows, including their R and T columns, whose FactTableId
            // matches, in a new DataSet.
            DataBase dataBase = new DataBase(_loginModel);
            DataSet dsAcPermission;
            string strSql = "SELECT AcPermissionId,UserMId,MenuItemId,FactTableId,R,T FROM AcPermission  " + Common.Settings.dbNoLockString + "  Where R=0 And T=0 And FactTableId='" + sqlValue(factId) + "'"; // NoTag

            // The connection is disposed in finally whether the query succeeds or throws.
            IDbConnection myConnection = dataBase.GetConnection();
            try
            {
                dsAcPermission = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
                return dsAcPermission;
            }
            finally
            {
                if (myConnection != null) myConnection.Dispose();
            }
        }
    }
}
