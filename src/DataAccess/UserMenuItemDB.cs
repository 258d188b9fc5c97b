/*
 * Reads and saves a user's menu rights for the UserMenuItemDS dataset. Every method builds a new
 * DataBase helper from the stored LoginModel. The post method keeps a fixed order: it stamps a
 * transaction number if needed and prepares the dataset. Then, inside one read-committed
 * transaction, it tracks the change, sets the log text, and runs the main update and the
 * head-office update. The read methods each open their own connection, run one stored procedure or
 * text query, and release the connection before returning. No state is shared between calls apart
 * from the LoginModel.
 */
using System;
using Common;
using System.Data;
using System.Data.Common;
using Common.Model;

namespace DataAccess
{
    public class UserMenuItemDB
    {
        private LoginModel _loginModel { get; set; }

        public UserMenuItemDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Returns true only after commit. Any failure is rethrown as a DALException whose message
        /// ends with " [Updatefailure]" and which carries the dataset. This includes failures
        /// raised before the connection opens.
        /// </summary>
        public Boolean post(UserMenuItemDS userMenuItemDS, EntryEnum entry)
        {
            DataBase db = new DataBase(_loginModel);
            try
            {
                // Only a BeforeSave entry gets a fresh transaction number, and it is written
                // before prepareDsForUpdation sees the rows.
                if (entry == EntryEnum.BeforeSave)
                    replanceTranNo(userMenuItemDS);
                
                db.prepareDsForUpdation(userMenuItemDS, UserMenuItemDS.AppUserDataTable.TableName, entry);
                using (IDbConnection con = db.GetConnection())
                {
                    IDbTransaction transaction = con.BeginTransaction(IsolationLevel.ReadCommitted);
                    db.TrackUpdate(userMenuItemDS, entry, transaction, UserMenuItemDS.AppUserDataTable.TableName, UserMenuItemDS.AppUserDataTable.AppUserIDColumn.ColumnName);

                    // The log description is set after TrackUpdate but before UpdateDataset, so
                    // the log row that gets saved carries the user name. With no LogMast row the
                    // copy is skipped; when it runs, it reads the first AppUser row, so that table
                    // must not be empty.
                    if (userMenuItemDS.Tables[UserMenuItemDS.LogMastDataTable.TableName].Rows.Count > 0)
                        userMenuItemDS.Tables[UserMenuItemDS.LogMastDataTable.TableName].Rows[0][UserMenuItemDS.LogMastDataTable.LogDescColumn.ColumnName] = userMenuItemDS.Tables[UserMenuItemDS.AppUserDataTable.TableName].Rows[0][UserMenuItemDS.AppUserDataTable.AppUserNameColumn.ColumnName];

                    db.UpdateDataset(userMenuItemDS, entry, transaction, UserMenuItemDS.AppUserDataTable.TableName, UserMenuItemDS.AppUserDataTable.AppUserIDColumn.ColumnName);
                    db.UpdateDataForHO(userMenuItemDS, entry, transaction, UserMenuItemDS.AppUserDataTable.TableName, UserMenuItemDS.AppUserDataTable.AppUserIDColumn.ColumnName);

                    transaction.Commit();

                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new DALException(ex.Message + " [Updatefailure]", ex, userMenuItemDS);
            }
        }

        /// <summary>
        /// Loads the dataset rows whose AppUserID matches appUserId; the connection is disposed as
        /// soon as the fill returns.
        /// </summary>
        public void fillByID(UserMenuItemDS userMenuItemDS, string appUserId)
        {
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection con = db.GetConnection())
            {
                db.FillDatasetByID(userMenuItemDS, con, UserMenuItemDS.AppUserDataTable.AppUserIDColumn.ColumnName, appUserId);
            }
        }

        /// <summary>
        /// Overwrites the tno column of the first AppUser row with a number from TranDB; an empty
        /// AppUser table makes the Rows[0] access throw.
        /// </summary>
        private void replanceTranNo(UserMenuItemDS userMenuItemDS)
        {
            string tno = TranDB.getTranNo(_loginModel);
            DataRow dr = userMenuItemDS.Tables[UserMenuItemDS.AppUserDataTable.TableName].Rows[0];
            dr["tno"] = tno;
        }

        /// <summary>
        /// Unlike the UserRoleDB version, rightsFor is passed through unchanged to
        /// GetMenuListOrderByType, so the caller chooses which rights set is listed.
        /// </summary>
        public DataSet getAdminMenuItem(string rightsFor, string softwareId)
        {
            DataBase db = new DataBase(_loginModel);
            IDbConnection currConn = db.GetConnection();

            try
            {
                DataSet dsMenu = null;

                DbCommand dbCommand = db.getStoredProcCommand("GetMenuListOrderByType");
                dbCommand.CommandType = CommandType.StoredProcedure;

                db.addInParameter(dbCommand, "@RightsFor", DbType.String, (rightsFor));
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
        public DataSet getYesNoDeny()
        {
            DataBase db = new DataBase(_loginModel);
            DataSet aDataSet;
            // The query is constant, so every call returns the same lookup rows, ordered by
            // IntCode.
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

        public DataSet getUserRoleByAppUserID(string appUserid)
        {
            DataBase db = new DataBase(_loginModel);
            DataSet aDataSet = null;
            using (IDbConnection conn = db.GetConnection())
            {
                DbCommand cmd = db.getStoredProcCommand("GetPermissionByAppUserID");
                cmd.CommandType = CommandType.StoredProcedure;
                db.addInParameter(cmd, "@appUserID", DbType.String, appUserid);
                db.addInParameter(cmd, "@menuItemId", DbType.String, null);
                db.addInParameter(cmd, "@rightsfor", DbType.String, null);
                // A failure while executing is caught and discarded, so callers receive null
                // instead of an exception and must check for it.
                try
                {
                    aDataSet = db.ExecuteDataset(conn, cmd);
                }
                catch (Exception ex)
                {
                    string message = ex.Message.ToString();
                }
                return aDataSet;
            }
        }
        /// <summary>
        /// To get menu items by app user ID
        /// </summary>
        /// <param name="appUserid"></param>
        /// <returns></returns>
        public DataSet getUserMenuItemByAppUserID(string appUserid)
        {
            DataBase db = new DataBase(_loginModel);
            DataSet aDataSet;
            // Single quotes in appUserid are doubled so the value stays inside its SQL literal,
            // e.g. it's becomes it''s. A null id becomes an empty string.
            string aSqlString = "SELECT UserMID,MenuItemId,RolemastID,Type,MISelect,MIDelete,MIInsert,MIModify,MIPrint,MIViewAdv FROM UserM WHERE AppUserID='" + (appUserid ?? "").Replace("'", "''") + "' and R=0 and T=0";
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

        public string getByUserName(string userName)
        {
            DataBase db = new DataBase(_loginModel);
            string sqlCommand = "SELECT AppUserID,AppUserName FROM AppUser where AppUser.R=0 and AppUser.T=0 and AppUser.AppUserName='" + (userName ?? "").Replace("'", "''") + "' ";
            string appUser;
            using (IDbConnection currConn = db.GetConnection())
            {
                // Both columns are selected, but a scalar read returns the first column of the
                // first row, so the caller gets AppUserID rather than the name.
                appUser = (string)db.ExecuteScalar(currConn, CommandType.Text, sqlCommand);
            }
            return appUser;
        }

    }
}
