/*
 * Reads and saves user roles (the Rolemast table of UserRoleDS) and answers related lookups: role
 * lists, menu items for rights 'M', assigned menus and account heads for a role. The post method
 * keeps a fixed order. It stamps a tno if needed and prepares the dataset. Then, inside one
 * read-committed transaction, it tracks the change, copies RoleName into the log, runs the main
 * and head-office updates, and commits. Each read method builds its own DataBase from the stored
 * LoginModel, opens one connection, runs a single query or stored procedure and disposes the
 * connection before returning. Text queries escape caller values by doubling single quotes, except
 * the condition and order strings of getRolemastListByCondi, which are inserted as written.
 */
using System;
using Common;
using System.Data;
using System.Data.Common;
using Common.Model;

namespace DataAccess
{
    public class UserRoleDB
    {
        private LoginModel _loginModel { get; set; }

        public UserRoleDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Returns true only after commit. Any exception is rethrown as a DALException with "
        /// [Updatefailure]" appended and the dataset attached.
        /// </summary>
        public Boolean post(UserRoleDS userRoleDS, EntryEnum entry)
        {
            DataBase db = new DataBase(_loginModel);
            try
            {
                // BeforeSave entries get a new tno on the first Rolemast row before
                // prepareDsForUpdation runs.
                if (entry == EntryEnum.BeforeSave)
                    replanceTranNo(userRoleDS);
                
                db.prepareDsForUpdation(userRoleDS, UserRoleDS.RolemastDataTable.TableName, entry);
                using (IDbConnection con = db.GetConnection())
                {
                    IDbTransaction transaction = con.BeginTransaction(IsolationLevel.ReadCommitted);
                    db.TrackUpdate(userRoleDS, entry, transaction, UserRoleDS.RolemastDataTable.TableName, UserRoleDS.RolemastDataTable.RolemastIDColumn.ColumnName);
                    
                    // RoleName is copied into the log description between TrackUpdate and
                    // UpdateDataset, so the saved log row names the role. The copy is skipped when
                    // there is no LogMast row.
                    if (userRoleDS.Tables[UserRoleDS.LogMastDataTable.TableName].Rows.Count > 0)
                        userRoleDS.Tables[UserRoleDS.LogMastDataTable.TableName].Rows[0][UserRoleDS.LogMastDataTable.LogDescColumn.ColumnName] = userRoleDS.Tables[UserRoleDS.RolemastDataTable.TableName].Rows[0][UserRoleDS.RolemastDataTable.RoleNameColumn.ColumnName];

                    db.UpdateDataset(userRoleDS, entry, transaction, UserRoleDS.RolemastDataTable.TableName, UserRoleDS.RolemastDataTable.RolemastIDColumn.ColumnName);
                    db.UpdateDataForHO(userRoleDS, entry, transaction, UserRoleDS.RolemastDataTable.TableName, UserRoleDS.RolemastDataTable.RolemastIDColumn.ColumnName);

                    transaction.Commit();

                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new DALException(ex.Message + " [Updatefailure]", ex, userRoleDS);
            }
        }

        /// <summary>
        /// Fills the dataset with the rows whose RolemastID matches rolemastId, using a connection
        /// that is disposed once the fill ends.
        /// </summary>
        public void fillByID(UserRoleDS userRoleDS, string rolemastId)
        {
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection con = db.GetConnection())
            {
                db.FillDatasetByID(userRoleDS, con, UserRoleDS.RolemastDataTable.RolemastIDColumn.ColumnName, rolemastId);
            }
        }

        /// <summary>
        /// Both arguments are raw SQL fragments. commonCondiString follows an AND, so it must be a
        /// valid predicate, and commonOrderString must be a valid ORDER BY list. For example,
        /// "RoleName LIKE 'A%'" with "RoleName" returns roles whose names start with A, sorted by
        /// name.
        /// </summary>
        public DataSet getRolemastListByCondi(string commonCondiString, string commonOrderString)
        {
            DataBase db = new DataBase(_loginModel);
            DataSet aDataSet;
            string aSqlString = "SELECT Rolemast.RolemastID,Rolemast.RoleName FROM  Rolemast where Rolemast.R=0 and Rolemast.T=0 and " + commonCondiString + "  ORDER BY " + commonOrderString ?? "";
            IDbConnection currConn = db.GetConnection();

            try
            {
                aDataSet = db.ExecuteDataset(currConn, CommandType.Text, aSqlString);
                return aDataSet;
            }
            finally
            {
                if (currConn != null)
                {
                    currConn.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns every Rolemast row with R and T equal to zero, sorted by RoleName, with only the
        /// id and name columns.
        /// </summary>
        public DataSet getRoles()
        {
            DataSet roleds;
            DataBase db = new DataBase(_loginModel);
            string sqlCommand = "SELECT RolemastID,RoleName FROM Rolemast WHERE Rolemast.R=0 and Rolemast.T=0 Order By RoleName";
            using (IDbConnection currConn = db.GetConnection())
            {
                roleds = db.ExecuteDataset(currConn, CommandType.Text, sqlCommand);
            }
            return roleds;
        }

        /// <summary>
        /// The name is quote-escaped, and the scalar read yields the first selected column,
        /// RolemastID, so the method maps a role name to its id.
        /// </summary>
        public string getByRoleName(string roleName)
        {
            DataBase db = new DataBase(_loginModel);
            string sqlCommand = "SELECT RolemastID,RoleName FROM Rolemast where Rolemast.R=0 and Rolemast.T=0 and Rolemast.RoleName='" + (roleName ?? "").Replace("'", "''") + "' ";
            string role;
            using (IDbConnection currConn = db.GetConnection())
            {
                role = (string)db.ExecuteScalar(currConn, CommandType.Text, sqlCommand);
            }
            return role;
        }

        /// <summary>
        /// Same constant lookup query as in UserMenuItemDB, ordered by IntCode.
        /// </summary>
        public DataSet getYesNoDeny()
        {
            DataBase db = new DataBase(_loginModel);
            DataSet aDataSet;
            string aSqlString = "SELECT IntCode,PLCodeName,PLCode FROM PLCodeMast WHERE PLEntityId='#YESNODENY' AND type=2 ORDER BY IntCode";
            IDbConnection currConn = db.GetConnection();

            try
            {
                aDataSet = db.ExecuteDataset(currConn, CommandType.Text, aSqlString);
                return aDataSet;
            }
            finally
            {
                if (currConn != null)
                {
                    currConn.Dispose();
                }
            }
        }

        /// <summary>
        /// The rights filter is fixed to "M" here, so only that rights set is requested from
        /// GetMenuListOrderByType for the given software.
        /// </summary>
        public DataSet getAdminMenuItem(string softwareId)
        {
            DataBase db = new DataBase(_loginModel);
            IDbConnection currConn = db.GetConnection();

            try
            {
                DataSet dsMenu = null;
                DbCommand dbCommand = db.getStoredProcCommand("GetMenuListOrderByType");
                dbCommand.CommandType = CommandType.StoredProcedure;
                db.addInParameter(dbCommand, "@RightsFor", DbType.String, ("M"));
                db.addInParameter(dbCommand, "@SoftwareId", DbType.String, (softwareId));
                dsMenu = db.ExecuteDataset(currConn, dbCommand);

                return dsMenu;
            }
            finally
            {
                if (currConn != null)
                {
                    currConn.Dispose();
                }
            }
        }

        /// <summary>
        /// A left self-join on ParentID adds the parent's MenuName as MenuParentName. Items whose
        /// ParentID matches no MenuItemID still appear, with MenuParentName null. Rows are limited
        /// to RightsFor 'M' and the given SoftwareId and come back with the highest SlNo first.
        /// </summary>
        public DataSet getNewMenuItems(string softwareId)
        {
            string sqlCommand = "SELECT " +
                                "  MenuItem.MenuItemID, " +
                                "  MenuItem.MenuName, " +
                                "  MenuItem.ParentID, " +
                                "  MenuItem.Type," +
                                "  MenuItem.MISelect, " +
                                "  MenuItem.MIDelete, " +
                                "  MenuItem.MIInsert, " +
                                "  MenuItem.MIModify, " +
                                "  MenuItem.MIPrint, " +
                                "  MenuItem.MIViewAdv, " +
                                "  MenuItem.SlNo, " +
                                "  MenuItem.SoftwareId, " +
                                "  MenuItem_1.MenuName AS MenuParentName " +
                                " FROM " +
                                " MenuItem LEFT OUTER JOIN " +
                                "  MenuItem AS MenuItem_1 ON MenuItem.ParentID = MenuItem_1.MenuItemID " +
                                "WHERE MenuItem.RightsFor = 'M' " +
                                "AND MenuItem.SoftwareId = '" + (softwareId ?? "").Replace("'", "''") + "' " +
                                "AND MenuItem.R = 0 AND MenuItem.T = 0 " +
                                "ORDER BY MenuItem.SlNo DESC";
            DataBase db = new DataBase(_loginModel);
            DataSet menuItemds;
            using (IDbConnection currConn = db.GetConnection())
            {
                menuItemds = db.ExecuteDataset(currConn, CommandType.Text, sqlCommand);
            }
            return menuItemds;
        }
        /// <summary>
        /// Writes a fresh TranDB number into tno of the first Rolemast row; an empty Rolemast table
        /// makes Rows[0] throw.
        /// </summary>
        private void replanceTranNo(UserRoleDS userRoleDS)
        {
            string tno = TranDB.getTranNo(_loginModel);
            DataRow dr = userRoleDS.Tables[UserRoleDS.RolemastDataTable.TableName].Rows[0];
            dr["tno"] = tno;
        }

        /// <summary>
        /// Returns the first UserRoleID found for roleId among rows with R and T at zero. AppUserID
        /// is also selected, but the scalar read does not return it.
        /// </summary>
        public string checkUserRoleByRoleId(string roleId)
        {
            DataBase db = new DataBase(_loginModel);
            string sqlCommand = "SELECT UserRoleID,AppUserID FROM UserRole where UserRole.R=0 and UserRole.T=0 and UserRole.RolemastID='" + (roleId ?? "").Replace("'", "''") + "' ";

            string aUserRole;
            using (IDbConnection currConn = db.GetConnection())
            {
                aUserRole = (string)db.ExecuteScalar(currConn, CommandType.Text, sqlCommand);
            }
            return aUserRole;
        }

        /// <summary>
        /// Get user(user role) by id
        /// </summary>
        /// <param name="rolemastID"></param>
        /// <returns></returns>
        public DataSet getentityproperty(string rolemastID)
        {
            DataBase db = new DataBase(_loginModel);
            // Only the mid column of the matching Rolemast row is returned, wrapped in a DataSet.
            string aSqlString = "SELECT Rolemast.mid FROM  Rolemast WHERE (Rolemast.T = 0) AND (Rolemast.R = 0) AND Rolemast.RolemastId='" + (rolemastID ?? "").Replace("'", "''") + "'";
            DataSet aDataSet;
            using (IDbConnection currConn = db.GetConnection())
            {
                aDataSet = db.ExecuteDataset(currConn, CommandType.Text, aSqlString);
            }
            return aDataSet;
        }

        /// <summary>
        /// True when a UserM row links the role to menuItemID. A null or DBNull scalar result
        /// counts as not assigned. UserM rows are filtered on R only, while Rolemast rows must have
        /// both R and T at zero.
        /// </summary>
        public bool isAssignedMenu(string roleMastId, string menuItemID)
        {
            string sqlCommand = "SELECT UserM.UserMID " +
                     "FROM Rolemast INNER JOIN " +
                     "UserM ON Rolemast.RolemastID = UserM.RolemastID " +
                     "WHERE Rolemast.R= 0 AND Rolemast.T = 0 AND UserM.R = 0 " +
                     "AND  Rolemast.RolemastID = '" + (roleMastId ?? "").Replace("'", "''") + "' AND UserM.MenuItemID ='" + (menuItemID ?? "").Replace("'", "''") + "'";
            object UserMID;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection currConn = db.GetConnection())
            {
                UserMID = db.ExecuteScalar(currConn, CommandType.Text, sqlCommand);
            }
            return UserMID == null || UserMID == DBNull.Value ? false : true;
        }

        public DataSet getAssignedAcHeadbyRoleMastID(string rolemastID)
        {
            // Each returned row pairs an AcMastID of the given role with a literal Flag column of
            // 1.
            string sqlCommand = "SELECT AcMastID ,1 as Flag from UserLSView where RoleMastId = '" + (rolemastID ?? "").Replace("'", "''") + "' and R =0 and t = 0 ";
            DataBase db = new DataBase(_loginModel);
            DataSet aDataSet;
            using (IDbConnection currConn = db.GetConnection())
            {
                aDataSet = db.ExecuteDataset(currConn, CommandType.Text, sqlCommand);
            }
            return aDataSet;
        }

    }
}
