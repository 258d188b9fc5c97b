using System;
using Common;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common.Model;

namespace DataAccess
{
    /// <summary>
    /// Data access for the permission grid and for name lookups on AllAct and AllMast. Every query
    /// skips rows where R or T is not 0.
    /// </summary>
    public class AllPermissionDB
    {
        private LoginModel _loginModel { get; set; }
        public AllPermissionDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        #region PermissionGrid

        /// <summary>
        /// To Get the entities or master records Based on Condition Provided
        /// </summary>
        /// <param name="fromTable">Table source used for the AllMast list</param>
        /// <param name="selectCondi">Strig condition to be added at where condition</param>
        /// <param name="recorSourceFor">Record source: allact or allmast</param>
        /// <returns>Dataset with the required vales</returns>
        public DataSet getAllPermissionAct(string fromTable, string selectCondi, string recorSourceFor)
        {
            DataBase db = new DataBase(_loginModel);
            DataSet ds;
            string commandText = string.Empty;
            // A null or empty condition becomes "1=1", so the WHERE clause stays valid.
            if (selectCondi == null || selectCondi == string.Empty)
                selectCondi = "1=1";
            else
            {
                // Each Replace lower-cases the output of the step before it, so the final
                // condition is all lower case. Matches are plain substrings anywhere in the text.
                // For example, "EntityId='E1'" becomes "allmast.entityid='e1'".
                selectCondi = selectCondi.ToLower().Replace("entityid", "AllMast.EntityId");
                selectCondi = selectCondi.ToLower().Replace("name", "Entity.Name");
                selectCondi = selectCondi.ToLower().Replace("softwareidlist", "Entity.SoftwareIdList");
            }

            // The comparison ignores case, and a null recorSourceFor throws here. Any value other
            // than allact or allmast leaves commandText empty when it is executed.
            if (recorSourceFor.ToLower() == "allact")
            {
                commandText = "Select AllMast.EntityId,Entity.Name From AllMast ";
                commandText += " Inner Join Entity  on AllMast.EntityID=Entity.EntityID ";
                // The GROUP BY returns one row per entity, however many AllMast rows point at it.
                commandText += "  where " + selectCondi + " And AllMast.T=0 and AllMast.R=0 group BY AllMast.EntityId,Entity.Name Order By Entity.Name";
            }
            else if (recorSourceFor.ToLower() == "allmast")
            {
                // fromTable is inserted as given. The selected columns and the ORDER BY use the
                // AllMast qualifier, so the source must expose that name. Only type 2 rows are
                // returned.
                commandText = "select AllMast.AllMastId,AllMast.Name from " + fromTable + " where R=0 and T=0 and type=2 and " + selectCondi + "  order by  AllMast.Name";
            }
            using (IDbConnection conn = db.GetConnection())
            {
                ds = db.ExecuteDataset(conn, CommandType.Text, commandText);
            }
            return ds;
        }

        #endregion

        #region Other Methods

        /// <summary>
        /// To Get the Name of the Specifed AllActId
        /// </summary>
        /// <param name="allActId">AllActId of the Particular AllAct</param>
        /// <returns>Name</returns>
        public string getNameByAllActId(string allActId)
        {
            DataBase db = new DataBase(_loginModel);
            // The cast on the result assumes Name is the first selected column.
            string commandText = "SELECT Name,AllActId FROM AllAct " + Common.Settings.dbNoLockString + "  " +
                                   " WHERE R=0 AND T=0 AND AllActId='" + escapeSql(allActId) + "' ";
            string name;
            using (IDbConnection conn = db.GetConnection())
            {
                name = (string)db.ExecuteScalar(conn, CommandType.Text, commandText);
            }
            return name;
        }

        /// <summary>
        /// To Get the Name of the Specifed AllMastId
        /// </summary>
        /// <param name="allMastId">AllMastId of the Particular AllMast</param>
        /// <returns>Name</returns>
        public string getNameByAllMastId(string allMastId)
        {
            DataBase db = new DataBase(_loginModel);
            string commandText = "SELECT Name,AllMastId FROM AllMast " + Common.Settings.dbNoLockString + " " +
                                   " WHERE R=0 AND T=0 AND AllMastId='" + escapeSql(allMastId) + "' ";
            string name;
            using (IDbConnection conn = db.GetConnection())
            {
                name = (string)db.ExecuteScalar(conn, CommandType.Text, commandText);
            }
            return name;
        }
        #endregion

        /// <summary>
        /// Doubles every single quote so the value stays inside a quoted literal. For example,
        /// "it's" becomes "it''s". Null stays null.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
