/*
 * Reads and writes user accounts and the records tied to them: the AppUser table, roles, rule
 * sets, menu permissions, OTP values and finger data. Every method builds a fresh DataBase from
 * the LoginModel passed to the constructor, opens its own connection and disposes it before
 * returning, so calls share no connection or transaction. The two save methods follow a fixed
 * order: prepare the dataset, open a ReadCommitted transaction, reject a user name already held by
 * another user, write the rows, run UpdateDataForHO, then commit. Any failure in a save is
 * rethrown as a DALException that carries the dataset. Some reads bind their values as command
 * parameters, while others place them straight into the SQL text.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Common;
using Common.Model;


namespace DataAccess
{
    /// <summary>
    /// An instance holds no connection between calls, so one instance can serve any number of calls
    /// in sequence as long as its LoginModel stays valid.
    /// </summary>
    public class UserDB
    {
        #region BusinessLayer

        /// <summary>
        /// Store LoginModel Object that is created in BuissnessLayer
        /// </summary>
        private LoginModel _loginModel { get; set; }

        /// <summary>
        /// Constructor For UserDB that takes LoginModel as its parameter
        /// </summary>
        /// <param name="loginModel"></param>
        public UserDB(LoginModel loginModel)
        {
            // The class never replaces this model. Every method passes it to DataBase, post reads
            // UserModel.authDeviceId from it, getPermission() reads UserId and getAllRolemast
            // reads SDID.
            _loginModel = loginModel;
        }

        #endregion BusinessLayer

        #region Save
        /// <summary>
        /// Saves one user through the dataset pipeline and returns true once the transaction
        /// commits. The method never returns false: every failure, including a duplicate name,
        /// surfaces as a DALException. The AppUser and LogMast tables must each hold at least one
        /// row, because row 0 of both is read and written without a check.
        /// </summary>
        public bool post(UserDS ds, EntryEnum entry, bool isChangePasswordForm)
        {
            // This object is created before the try, so an exception thrown while constructing it
            // reaches the caller unwrapped instead of as a DALException.
            DataBase dataBase = new DataBase(_loginModel);

            try
            {
                // When isChangePasswordForm is true, prepareDsForUpdationWithoutEDT is used, and
                // it receives neither the table name nor the entry mode. When it is false,
                // prepareDsForUpdation is called with "AppUser" and the entry mode.
                if (isChangePasswordForm) //As we need to update pwd and other details that is not included in editableTable
                {
                    dataBase.prepareDsForUpdationWithoutEDT(ds);
                }
                else
                {
                    dataBase.prepareDsForUpdation(ds, "AppUser", entry);
                }

                // Preparation takes no connection or transaction, so it runs before a connection
                // is opened. A failure there never opens one.
                using (IDbConnection myConnection = dataBase.GetConnection())
                {
                    // Every later step, including the duplicate-name lookup, receives myTrans. The
                    // lookup therefore runs in the same transaction as the writes it guards.
                    IDbTransaction myTrans = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);

                    // Only the first AppUser row is checked. Extra rows in the table are written
                    // without a name check.
                    if (!(validateAppUserName(ds.Tables["AppUser"].Rows[0], entry, myTrans, dataBase)))
                    {
                        // The catch below appends a suffix, so the caller sees the message
                        // "DUPLICATE USER NAME [Updatefailure]".
                        throw new Exception("DUPLICATE USER NAME");
                    }

                    // TrackUpdate runs before the LogMast row is filled in, so it receives the
                    // dataset before LogDesc and AuthDeviceId are set.
                    dataBase.TrackUpdate(ds, entry, myTrans,
                                            "AppUser",
                                            "AppUserId");

                    // The log description is the user name being saved. For example, saving user
                    // "clerk1" stores "clerk1" in LogDesc.
                    ds.Tables["LogMast"].Rows[0]["LogDesc"] = ds.Tables["AppUser"].Rows[0]["AppUserName"];
                    // The device id comes from the logged-in session, not from the dataset, so the
                    // log records the device that made the change.
                    ds.Tables["LogMast"].Rows[0]["AuthDeviceId"] = _loginModel.UserModel.authDeviceId;
                    // Update

                    dataBase.UpdateDataset(ds, entry, myTrans,
                                               "AppUser",
                                               "AppUserId");

                    // This runs after UpdateDataset inside the same transaction. If it throws,
                    // Commit is never reached.
                    dataBase.UpdateDataForHO(ds, entry, myTrans, "AppUser", "AppUserId");

                    // Commit is reached only when validation, tracking, the dataset update and
                    // UpdateDataForHO have all completed without throwing.
                    myTrans.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The original exception is kept as the inner exception, and the dataset is
                // attached for the caller. Any message gains the suffix " [Updatefailure]".
                throw new DALException(ex.Message + " [Updatefailure]", ex, ds);

            }
        }

        /// <summary>
        /// Save Entry Mode 
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="entry"></param>
        /// <param name="billTypeSecurity"></param>
        /// <returns></returns>
        public bool postEntryMode(UserDS ds, EntryEnum entry, int billTypeSecurity)
        {
            DataBase dataBase = new DataBase(_loginModel);

            try
            {
                #region Fill Boolean flag
                // The flags are filled before preparation, so prepareDsForUpdation sees the
                // dataset with the flag columns already set from billTypeSecurity and the login
                // model.
                Utility.fillEntryModeFlag(ds, billTypeSecurity, _loginModel);
                #endregion Fill Boolean flag


                // Unlike post, there is no change-password branch. Preparation always uses the
                // "AppUser" table and the given entry mode.
                dataBase.prepareDsForUpdation(ds, "AppUser", entry);

                using (IDbConnection myConnection = dataBase.GetConnection())
                {
                    IDbTransaction myTrans = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);

                    // This is the same duplicate-name rule as in post, checked on AppUser row 0
                    // inside the transaction. No TrackUpdate call and no LogMast update follow
                    // here.
                    if (!(validateAppUserName(ds.Tables["AppUser"].Rows[0], entry, myTrans, dataBase)))
                    {
                        throw new Exception("DUPLICATE USER NAME");
                    }

                    // Update

                    dataBase.UpdateDataset(ds, entry, myTrans,
                                               "AppUser",
                                               "AppUserId");

                    // UpdateDataForHO runs after UpdateDataset in the same transaction, as in
                    // post, and Commit follows only if both succeed.
                    dataBase.UpdateDataForHO(ds, entry, myTrans, "AppUser", "AppUserId");

                    myTrans.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // The failure is wrapped like post's, with the " [Updatefailure]" suffix and the
                // dataset attached.
                throw new DALException(ex.Message + " [Updatefailure]", ex, ds);
            }
        }


        #region update App User Settings by remote App User

        /// <summary>
        /// Update LastLogDt field of a AppUser ROW
        /// by AppUserId row (PK)
        /// </summary>
        /// <param name="appUserID"></param>
        /// <param name="lastLogDate"></param>
        public void updateLastLogDt(String appUserID, String lastLogDate)
        {
            // Clean date for serverDB UI-format, from different server location XML-format

            lastLogDate = Utility.CleanDate(lastLogDate);

            // The date is first reshaped by CleanDate and then passed through CleanString before
            // it goes into the literal. The WHERE clause matches on AppUserId alone, so the update
            // applies whatever the R, T and IsInActive values are.
            String updateCmdString =
                "UPDATE AppUser SET LastLogDt ='" + Utility.CleanString(lastLogDate) + "' " +
                "WHERE AppUserId ='" + Utility.CleanString(appUserID) + "'";

            DataBase database = new DataBase(_loginModel);

            using (IDbConnection cn = database.GetConnection())
            {
                // No transaction is used, and the affected-row count is discarded. An id that
                // matches no row completes silently.
                database.ExecuteNonQuery(cn, CommandType.Text, updateCmdString);
            }
        }

        public void updateCaptcha(String appUserID, String captcha)
        {

            // The captcha is stored only when the user row has R=0 and IsInActive=0. For an
            // inactive user the update matches nothing, and no error is raised.
            String updateCmdString =
                "UPDATE AppUser SET Captcha ='" + Utility.CleanString(captcha) + "' " +
                "WHERE AppUserId ='" + Utility.CleanString(appUserID) + "' and R=0 and IsInActive=0";

            DataBase database = new DataBase(_loginModel);

            using (IDbConnection cn = database.GetConnection())
            {
                database.ExecuteNonQuery(cn, CommandType.Text, updateCmdString);
            }
        }

        /// <summary>
        /// Set a user inactive by AppUserId
        /// </summary>
        /// <param name="appUserID"></param>
        public void updateIsInActive(String appUserID)
        {
            // Sets IsInActive to 1 for the given id. Nothing is returned, so the caller cannot
            // tell whether a row matched.
            String updateCmdString =
                "UPDATE AppUser SET IsInActive = 1 " +
                "WHERE AppUserId ='" + appUserID + "'";

            DataBase database = new DataBase(_loginModel);

            using (IDbConnection cn = database.GetConnection())
            {
                database.ExecuteNonQuery(cn, CommandType.Text, updateCmdString);
            }
        }

        #endregion update Remote App Users

        /// <summary>
        /// Validate AppUserName 
        /// </summary>
        /// <param name="myAppUserRow"></param>
        /// <param name="entry"></param>
        /// <param name="tran"></param>
        /// <param name="dataBase"></param>
        /// <returns></returns>
        private bool validateAppUserName(DataRow myAppUserRow, EntryEnum entry, IDbTransaction tran, DataBase dataBase)
        {
            // The result starts as true, so a row with an empty AppUserName passes the check
            // without any lookup.
            bool truth = true;
            string appUserID = string.Empty;
            if (myAppUserRow["AppUserName"].ToString() != string.Empty)
            {
                // The lookup runs on the caller's transaction, so it sees uncommitted rows written
                // earlier in that same transaction.
                appUserID = getAppUserID(myAppUserRow["AppUserName"].ToString(), tran, dataBase);

                // A null or empty result means no AppUser row with R=0 and T=0 holds this name, so
                // the name is accepted.
                if (appUserID != null && appUserID != string.Empty)
                {
                    // For a new entry, any existing holder of the name is a conflict, even one
                    // with the same id.
                    if (entry == EntryEnum.New)
                    {
                        truth = false;
                    }
                    else { // Edit 
                        // When editing, the name may belong only to the row being edited, and the
                        // ids are compared case-insensitively. For example, editing "u7" to the
                        // name "bob" fails when "bob" belongs to "U9", and passes when it belongs
                        // to "U7".
                        if (appUserID.ToUpper() != myAppUserRow["AppUserId"].ToString().ToUpper())
                        {
                            truth = false;
                        }
                    }
                }
            }

            return truth;
        }

        private string getAppUserID(string userName, IDbTransaction tran, DataBase dataBase)
        {
            // Only rows with R=0 and T=0 are searched. A row with either column nonzero never
            // blocks a name.
            string qry =  "SELECT AppUser.AppUserId FROM AppUser " + Settings.dbNoLockString +" WHERE AppUser.R=0 and AppUser.T=0 and AppUser.AppUserName = '" 
                                + Utility.CleanString(userName) + "'";

            // The scalar is cast straight to string. An AppUserId column that returned a
            // non-string value would make this cast throw.
            string location = (string)dataBase.ExecuteScalar(tran, CommandType.Text, qry);

            return location;

        }

        #endregion Save


        #region FillByID

        public void fillByID(UserDS ds, string appUserId)
        {
            // The connection is opened only to fill the dataset and is closed by the using block
            // before the method returns.
            DataBase database = new DataBase(this._loginModel);
            using (IDbConnection cn = database.GetConnection())
            {
                // Rows are selected by the "AppUserId" key with the given value. Which tables are
                // filled is decided by the DataBase helper from the dataset passed in.
                database.FillDatasetByID(ds, cn, "AppUserId", appUserId);
            }
        }

        #endregion FillByID

        /// <summary>
        /// Execute an update command for home location / section
        /// </summary>
        /// <param name="updateString"></param>
        /// <returns></returns>
        public bool updateHomeLocSecID(string updateString)
        {
            // Runs any command text the caller supplies. Every exception is swallowed and reported
            // only as false, so the cause of a failure is lost.
            try
            {
                DataBase database = new DataBase(_loginModel);
                using (IDbConnection myConnection = database.GetConnection())
                {
                    database.ExecuteNonQuery(myConnection, CommandType.Text, updateString);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        #region Get

        public DataSet authenticateUser(string userName, string passWord, string extraFilterExpr)
        {
            DataBase database = new DataBase(_loginModel);
            // The user name and password are bound as parameters, while extraFilterExpr is placed
            // after "AND" as raw SQL. It must therefore be a complete predicate; an empty string
            // leaves the WHERE clause ending in "AND". The password is compared as given against
            // the PassWord column, so the caller must pass it in the same form in which it is
            // stored.
            string qry = "SELECT AppUser.AppUserId, AppUser.PartyMastId, AppUser.AppUserName, AppUser.PassWord,AppUser.RuleSetId, AppUser.IsInActive," +
                         "AppUser.HomeLocId,AppUser.HOmeSecId,AppUser.LastLogDt,AppUser.PwdExpDt, AppUser.PwdExpDays, AppUser.IsOnlyView, " +
                         "AppUser.LastLogSystem, AppUser.Captcha, AppUser.SDID, AppUser.Mobile, AppUser.Email, AppUser.MultiFactAuth  from AppUser " + Settings.dbNoLockString +
                         " WHERE AppUser.R=0 and AppUser.T=0 and  AppUser.AppUserName = @userName and password = @passWord AND " + extraFilterExpr;
            DataSet ds;
            using (IDbConnection myConnection = database.GetConnection())
            {
                DbCommand cmdAuthenticate = database.getSqlStringCommand(qry);
                cmdAuthenticate.CommandType = CommandType.Text;
                database.addInParameter(cmdAuthenticate, "@userName", DbType.String, userName);
                database.addInParameter(cmdAuthenticate, "@passWord", DbType.String, passWord);
                // The dataset is returned whether or not a row matched. The caller decides success
                // by checking the row count of the first table.
                ds = database.ExecuteDataset(myConnection, cmdAuthenticate);
            }
            return ds;
        }

        public DataSet authenticateUserByAppUserId(string strAppUserID, string passWord, string extraFilterExpr)
        {
            DataBase database = new DataBase(_loginModel);
            // Works like authenticateUser but matches on AppUserID instead of the name. It selects
            // the same columns in a different order, so callers should read columns by name, not
            // by position.
            string qry = "SELECT AppUser.AppUserId, AppUser.AppUserName, AppUser.PassWord,AppUser.RuleSetId, AppUser.IsInActive," +
                         "AppUser.HomeLocId,AppUser.HOmeSecId,AppUser.LastLogDt,AppUser.PwdExpDt, AppUser.PwdExpDays,IsOnlyView, " +
                         "AppUser.LastLogSystem, Captcha,SDID, AppUser.Mobile , AppUser.Email,Appuser.MultiFactAuth,Appuser.PartyMastID FROM AppUser " + Settings.dbNoLockString +
                         " WHERE AppUser.R=0 and AppUser.T=0 and  AppUser.AppUserID = @strAppUserID and password = @passWord AND " + extraFilterExpr;
            DataSet ds;
            using (IDbConnection myConnection = database.GetConnection())
            {
                DbCommand cmdAuthenticate = database.getSqlStringCommand(qry);
                cmdAuthenticate.CommandType = CommandType.Text;
                database.addInParameter(cmdAuthenticate, "@strAppUserID", DbType.String, strAppUserID);
                database.addInParameter(cmdAuthenticate, "@passWord", DbType.String, passWord);
                ds = database.ExecuteDataset(myConnection, cmdAuthenticate);
            }
            return ds;
        }

        public bool isValidPassword(string username, string password, string homelocid)
        {
            // Unlike the other lookups, this query does not filter on R or T. It also requires the
            // home location to match, so a correct password checked against the wrong location
            // returns false.
            string commandText = "SELECT APPUSERID FROM APPUSER " + Settings.dbNoLockString +
                                 " WHERE APPUSER.APPUSERNAME = @username AND APPUSER.Password = @password AND APPUSER.HOMELOCID = @homelocid";
            object value;
            DataBase database = new DataBase(_loginModel);

            using (IDbConnection myConnection = database.GetConnection())
            {
                DbCommand cmdValidate = database.getSqlStringCommand(commandText);
                cmdValidate.CommandType = CommandType.Text;
                database.addInParameter(cmdValidate, "@username", DbType.String, username);
                database.addInParameter(cmdValidate, "@password", DbType.String, password);
                database.addInParameter(cmdValidate, "@homelocid", DbType.String, homelocid);
                value = database.ExecuteScalar(myConnection, cmdValidate);
            }
            // Any returned id counts as valid. Only a missing row (null) or a NULL id (DBNull)
            // gives false.
            if (value == null || value == DBNull.Value)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public DataSet getByAppUserId(string appUserId)
        {
            DataBase database = new DataBase(_loginModel);
            // Returns a dataset with fewer columns than the authenticate queries. For example, it
            // has no Captcha, Email or LastLogSystem column. The id goes into the SQL text as
            // given.
            string qry = "SELECT AppUser.AppUserId, AppUser.AppUserName, AppUser.PassWord,AppUser.RuleSetId, AppUser.IsInActive," +
                         "AppUser.HomeLocId,AppUser.HOmeSecId,AppUser.LastLogDt,AppUser.PwdExpDt, AppUser.PwdExpDays,AppUser.IsOnlyView,AppUser.Mobile  FROM AppUser " + Settings.dbNoLockString +
                         " WHERE AppUser.R=0 and AppUser.T=0 and  AppUser.AppUserId = '" + appUserId + "'";
            DataSet ds;
            using (IDbConnection myConnection = database.GetConnection())
            {
                ds = database.ExecuteDataset(myConnection, CommandType.Text, qry);
            }
            return ds;
        }

        /// Accept connection string for getting data from different Databases
        /// Accept Cndition string for complex query for getting user-List
        public DataSet getUserList(string strConnString, string condiString)
        {
            DataBase database = new DataBase(_loginModel);
            // condiString is placed after "AppUser.R=0 AND" and must be a full predicate. The
            // column isinactiveTF is 'TRUE' when isinactive is 0 and 'FALSE' otherwise. The left
            // join keeps users whose HomeLocId has no LocSec row, with LocSecName null.
            string qry =
                                   "SELECT AppUser.AppUserId, AppUser.AppUserName, AppUser.T, AppUser.PassWord,  AppUser.fullname," +
                                  " AppUser.isinactive, AppUser.Mobile,  " +
                                  " CASE  when isinactive = 0 THEN 'TRUE' else 'FALSE' end AS isinactiveTF,  " +
                    //Location
                                  " LocSec.Name LocSecName " +
                                  " FROM AppUser " + Settings.dbNoLockString +
                    //Location
                                  " LEFT OUTER JOIN LocSec " +
                                  " ON AppUser.HomeLocId = LocSec.LocSecId " +
                                  " where AppUser.R=0 AND " + condiString;
            // connectin has to be maintained seperately for some different DB tables
            DataSet ds;
            using (IDbConnection myConnection = database.GetConnection())
            {
                // The connection string is switched only when GetConnection hands back an open
                // connection. A closed connection runs the query on its original string, and
                // strConnString is ignored.
                if (myConnection.State == ConnectionState.Open)
                {
                    myConnection.Close();
                    // ADO.NET allows ConnectionString to be changed only on a closed connection,
                    // which is why Close comes before the assignment and Open comes after it.
                    myConnection.ConnectionString = strConnString;
                    myConnection.Open();
                }
                ds = database.ExecuteDataset(myConnection, CommandType.Text, qry);
            }
            return ds;
        }

        public DataSet getUserList(string condiString)
        {
            DataBase database = new DataBase(_loginModel);
            // Status is 'OFFLINE' when LastLogSystem is an empty string or isinactive is 1, and
            // 'ONLINE' otherwise. A NULL LastLogSystem on an active user therefore falls to
            // 'ONLINE', because NULL = '' is not true in SQL.
            string qry =
                         "SELECT AppUser.AppUserId, AppUser.AppUserName, AppUser.T, AppUser.PassWord,  AppUser.fullname," +
                        " AppUser.isinactive, AppUser.email, AppUser.MObile, " +
                        " CASE  when isinactive = 0 THEN 'TRUE' else 'FALSE' end AS isinactiveTF,  " +
                        " CASE  when LastLogSystem = '' OR isinactive=1 THEN 'OFFLINE' else 'ONLINE' end AS Status,  AppUser.PrintOrder, LocSec.Name LocSecName ," +
                        " LastLogSystem, LastLogDt FROM AppUser " + Settings.dbNoLockString +
                        " LEFT OUTER JOIN LocSec  ON AppUser.HomeLocId = LocSec.LocSecId " +
                        " where AppUser.R=0 AND " + condiString;
            // The ordering is appended after condiString. For that reason condiString must not
            // carry its own ORDER BY.
            qry = qry + " ORDER BY AppUser.PrintOrder ";
            DataSet ds;

            using (IDbConnection myConnection = database.GetConnection())
            {
                ds = database.ExecuteDataset(myConnection, CommandType.Text, qry);
            }
            return ds;
        }



        public DataSet getAllRolemast()
        {
            DataBase database = new DataBase(_loginModel);
            // Lists roles that have T=0 and R=0. The admin role is filtered out next unless the
            // session's SDID is exactly "A".
            string qry = "SELECT RolemastID, RoleName FROM Rolemast " + Settings.dbNoLockString+" where T=0 and R=0 ";

            // The comparison is ordinal and case-sensitive. For example, an SDID of "a" still
            // hides '#ADMINROLE'.
            if (_loginModel.SDID != "A")
                qry += "  and RolemastID !='#ADMINROLE'";

            DataSet ds;
            using (IDbConnection myConnection = database.GetConnection())
            {
                ds = database.ExecuteDataset(myConnection, CommandType.Text, qry);
            }
            return ds;
        }


        public DataSet getUserRolemast(string appUserId)
        {
            DataBase database = new DataBase(_loginModel);
            // Returns every role row linked to the user that has T=0 and R=0. An unknown id yields
            // an empty table, not an error.
            string qry = "SELECT UserRoleID, RolemastID FROM UserRole " + Settings.dbNoLockString +" where T=0 and R=0 and AppUserID='" + appUserId + "'";
            DataSet ds;
            using (IDbConnection myConnection = database.GetConnection())
            {
                ds = database.ExecuteDataset(myConnection, CommandType.Text, qry);
            }
            return ds;
        }

        public DataSet getRuleSet()
        {
            DataBase database = new DataBase(_loginModel);
            // All rule sets with T=0 and R=0 are returned, with no per-user filtering.
            string qry = "SELECT RuleSetId,RuleSetName FROM RuleSet " + Settings.dbNoLockString +" where T=0 and R=0";
            DataSet ds;
            using (IDbConnection myConnection = database.GetConnection())
            {
                ds = database.ExecuteDataset(myConnection, CommandType.Text, qry);
            }
            return ds;
        }

        //With Logged User's ID
        public DataSet getPermission()
        {
            // Uses the logged-in user's id from the login model. It therefore reflects the
            // session, not any user being edited.
            return getPermission(_loginModel.UserId);
        }

        public DataSet getPermission(string strUserID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet dsPermission;

            // The connection is opened outside the try and disposed in finally. If GetConnection
            // throws, the finally block is never entered.
            IDbConnection myConnection = dataBase.GetConnection();
            try
            {
                DbCommand cmdPermission = dataBase.getStoredProcCommand("GetPermissionByAppUserID");
                cmdPermission.CommandType = CommandType.StoredProcedure;
                dataBase.addInParameter(cmdPermission, "@appUserID", DbType.String, strUserID);
                // Passing null for both rightsfor and menuItemId asks the procedure for all menus
                // of this user, as the comment on the next line marks.
                dataBase.addInParameter(cmdPermission, "@rightsfor", DbType.String, null);
                dataBase.addInParameter(cmdPermission, "@menuItemId", DbType.String, null); //All menus

                dsPermission = dataBase.ExecuteDataset(myConnection, cmdPermission);
                return dsPermission;
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Dispose();
            }
        }
        public DataSet getPermission(string menuItemId, string strUserid)
        {

            DataBase dataBase = new DataBase(_loginModel);
            DataSet dsPermission;

            IDbConnection myConnection = dataBase.GetConnection();
            try
            {
                DbCommand cmdPermission = dataBase.getStoredProcCommand("GetPermissionByAppUserID");
                cmdPermission.CommandType = CommandType.StoredProcedure;
                dataBase.addInParameter(cmdPermission, "@appUserID", DbType.String, strUserid);
                dataBase.addInParameter(cmdPermission, "@rightsfor", DbType.String, null);
                // This is the same procedure as the single-id overload, but narrowed to one menu
                // item by menuItemId.
                dataBase.addInParameter(cmdPermission, "@menuItemId", DbType.String, menuItemId);

                dsPermission = dataBase.ExecuteDataset(myConnection, cmdPermission);
                return dsPermission;
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Dispose();
            }
        }

        public DataSet getPermission(string menuItemId, string acMastId, string strUserID)
        {
            // allMastId is fixed to empty here, so only the acMastId path below can run. If
            // acMastId is also empty, the result is null.
            return getPermission(menuItemId, acMastId, string.Empty, strUserID);
        }

        public DataSet getPermission(string menuItemId, string acMastId, string allMastId, string strUserID)
        {

            DataBase dataBase = new DataBase(_loginModel);
            DataSet dsPermission;

            IDbConnection myConnection = dataBase.GetConnection();
            try
            {
                // allMastId is tested first, so when both ids are given,
                // GetAllPermissionByAppUserID is used and acMastId is ignored.
                if (allMastId != string.Empty && allMastId != null)
                {
                    DbCommand cmdALPermission = dataBase.getStoredProcCommand("GetAllPermissionByAppUserID");
                    cmdALPermission.CommandType = CommandType.StoredProcedure;
                    dataBase.addInParameter(cmdALPermission, "@appUserID", DbType.String, strUserID);
                    dataBase.addInParameter(cmdALPermission, "@menuItemId", DbType.String, menuItemId);
                    dataBase.addInParameter(cmdALPermission, "@allMastID", DbType.String, allMastId);

                    dsPermission = dataBase.ExecuteDataset(myConnection, cmdALPermission);
                    return dsPermission;
                }

                // This branch is reached only when allMastId is null or empty and acMastId is not.
                if (acMastId != string.Empty && acMastId != null)
                {
                    DbCommand cmdAcPermission = dataBase.getStoredProcCommand("GetAcPermissionByAppUserID");
                    cmdAcPermission.CommandType = CommandType.StoredProcedure;
                    dataBase.addInParameter(cmdAcPermission, "@appUserID", DbType.String, strUserID);
                    dataBase.addInParameter(cmdAcPermission, "@menuItemId", DbType.String, menuItemId);
                    dataBase.addInParameter(cmdAcPermission, "@acMastID", DbType.String, acMastId);

                    dsPermission = dataBase.ExecuteDataset(myConnection, cmdAcPermission);
                    return dsPermission;
                }
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Dispose();
            }
            // Reached when both ids are null or empty. Callers get null instead of a dataset and
            // must check for it.
            return null;
        }


        public DataSet getSubPermission(string menuItemId)
        {

            DataBase dataBase = new DataBase(_loginModel);
            DataSet dsPermission;

            IDbConnection myConnection = dataBase.GetConnection();
            try
            {
                DbCommand cmdPermission = dataBase.getStoredProcCommand("GetSubPermission");
                cmdPermission.CommandType = CommandType.StoredProcedure;
                // The user id is sent as null, so the procedure receives only the menu item and no
                // user to filter by.
                dataBase.addInParameter(cmdPermission, "@appUserID", DbType.String, null);
                dataBase.addInParameter(cmdPermission, "@menuItemId", DbType.String, menuItemId);
                dsPermission = dataBase.ExecuteDataset(myConnection, cmdPermission);
                return dsPermission;
            }
            finally
            {
                if (myConnection != null)
                    myConnection.Dispose();
            }
        }


        public DataSet getSubPremissionByMenuHeadId(string menuHeadId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet dsPermission;
            #region Query
            // This reads MenuItem rows directly rather than through a procedure. It returns every
            // MenuItem row with r=0 and t=0 for the given MenuHeadId, ordered by PrintOrder and
            // then by name.
            string strQryPermission = " SELECT  " +
                                     "   MenuItem.MenuItemID, MenuItem.MenuName, " +
                                     "   MenuItem.MISelect, MenuItem.MIDelete, " +
                                     "   MenuItem.MIInsert, MenuItem.MIModify, " +
                                     "   MenuItem.MIPrint,MenuItem.MIViewAdv,MenuItem.MIPost, " +
                                     "   MenuItem.AppUserID, MenuItem.ParentID, " +
                                     "   MenuItem.Type, MenuItem.FormID, " +
                                     "   MenuItem.FormType,  MenuItem.ParamCount," +
                                     "   MenuItem.parameter1, MenuItem.parameter2," +
                                     "   MenuItem.parameter3, MenuItem.DesignedBy," +
                                     "   MenuItem.Qa, MenuItem.TestBy, " +
                                     "   MenuItem.PrintOrder, MenuItem.CrystalFileName," +
                                     "   MenuItem.MethodName, MenuItem.Parameter, " +
                                     "   MenuItem.ShortCut, " +
                                     "   MenuItem.RightsFor, MenuItem.ModuleName, " +
                                     "   MenuItem.FromTable, MenuItem.SelectCondi," +
                                     "   MenuItem.EnableOption, " +
                                     "   MenuItem.MenuDesc,MenuItem.HasMdiParent,MenuItem.ReportId,MenuItem.MenuHeadId " +


                                         " FROM MenuItem " + Settings.dbNoLockString +
                                         " where MenuHeadId='" + menuHeadId + "' and MenuItem.r=0 and MenuItem.t=0 " +
                                         " Order by MenuItem.PrintOrder,MenuItem.menuName";
            #endregion

            // The menu head id goes into the SQL text as given, and the result comes back as a
            // dataset with a single table.
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                dsPermission = dataBase.ExecuteDataset(myConnection, CommandType.Text, strQryPermission);
            }
            return dsPermission;
        }


        public DataSet getentityproperty(string appUserId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // Only the mid column is returned, in a dataset. An unknown or excluded user gives an
            // empty table.
            string qry = "SELECT AppUser.mid FROM AppUser " + Settings.dbNoLockString +
                       " WHERE (AppUser.T = 0) AND (AppUser.R = 0)  AND AppUser.AppUserId='" + appUserId + "'";
            DataSet ds;
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myConnection, CommandType.Text, qry);
            }
            return ds;
        }

        public DataSet getSoftwareList()
        {
            DataBase dataBase = new DataBase(_loginModel);
            // Returns every Software row with T=0 and R=0, and none of it depends on the user.
            string qry = "SELECT Software.SoftwareId ,Software.SoftwareName  FROM Software " + Settings.dbNoLockString +
                        " WHERE Software.T = 0 AND Software.R = 0";

            DataSet ds;
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myConnection, CommandType.Text, qry);
            }
            return ds;
        }
        #endregion Get


        #region others
        /// <summary>
        /// To Find Administrator
        /// </summary>
        /// <param name="strAppUserId"></param>
        /// <returns></returns>
        public bool hasAdminRole(string strAppUserId)
        {
            // The lowercase comparison lets "#admin" in any letter case, for example "#ADMIN",
            // return true without querying. A null id throws NullReferenceException here before
            // any database work.
            if (strAppUserId.ToLower() != "#admin")
            {
                DataBase database = new DataBase(_loginModel);
                // The id passes through CleanString before it is placed in the text. Only a
                // UserRole row with RolemastID '#ADMINROLE' and T=0, R=0 grants the role.
                string qry = "SELECT UserRoleID FROM UserRole " + Settings.dbNoLockString +" where T=0 and R=0 and RolemastID =  '#ADMINROLE' and AppUserID='" + Utility.CleanString(strAppUserId) + "'";
                DataSet ds;
                using (IDbConnection myConnection = database.GetConnection())
                {
                    ds = database.ExecuteDataset(myConnection, CommandType.Text, qry);
                }
                // The role counts as held when at least one matching row exists, so duplicate role
                // rows still give true.
                return ((ds.Tables[0].Rows.Count > 0) ? true : false);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// To Check a user is granted for Grouping of Vouchers.
        /// </summary>
        /// <param name="strAppUserId"></param>
        /// <returns></returns>
        public bool hasGroupRole(string strAppUserId)
        {
            DataBase database = new DataBase(_loginModel);
            // This is the same existence test as hasAdminRole but for the '#GR' role. There is no
            // special-case id, so every user is looked up.
            string qry = "SELECT UserRoleID FROM UserRole " + Settings.dbNoLockString +" where T=0 and R=0 and RolemastID =  '#GR' and AppUserID='" + strAppUserId + "'";
            DataSet ds;
            using (IDbConnection myConnection = database.GetConnection())
            {
                ds = database.ExecuteDataset(myConnection, CommandType.Text, qry);
            }
            return ((ds.Tables[0].Rows.Count > 0) ? true : false);
        }

        /// <summary>
        /// To Check a user has granted for Modify Verification
        /// </summary>
        /// <param name="strAppUserId"></param>
        /// <returns></returns>
        public bool hasModifiedVoucherVerificationRole(string strAppUserId)
        {
            DataBase database = new DataBase(_loginModel);
            // This is the same existence test for the '#MVR' role. The first table of the dataset
            // must exist, which ExecuteDataset provides for a SELECT.
            string qry = "SELECT UserRoleID FROM UserRole " + Settings.dbNoLockString +" where T=0 and R=0 and RolemastID =  '#MVR' and AppUserID='" + strAppUserId + "'";
            DataSet ds;
            using (IDbConnection myConnection = database.GetConnection())
            {
                ds = database.ExecuteDataset(myConnection, CommandType.Text, qry);
            }
            return ((ds.Tables[0].Rows.Count > 0) ? true : false);
        }



        /// <summary>
        /// Get appUserId bysupplying a user Name
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public string getByUserName(string userName)
        {
            // Only active users with R=0 and T=0 match, and the name is bound as a parameter.
            string strQrygetAppUserId = "select AppUserId from AppUser " + Settings.dbNoLockString +" where R=0 and T=0 and IsInActive=0  and AppUserName = @userName";
            DataBase myDataBase = new DataBase(this._loginModel);
            string appUserId;
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                DbCommand cmdgetAppUserId = myDataBase.getSqlStringCommand(strQrygetAppUserId);
                cmdgetAppUserId.CommandType = CommandType.Text;
                myDataBase.addInParameter(cmdgetAppUserId, "@userName", DbType.String, userName);
                // The scalar is cast to string as is, so a caller may receive null when no active
                // user has the name.
                appUserId = (string)myDataBase.ExecuteScalar(myConnection, cmdgetAppUserId);
            }
            return appUserId;
        }

        /// <summary>
        /// To Get Last Log System of a User
        /// </summary>
        /// <param name="appUserId"></param>
        /// <returns></returns>
        public string getLastLogSystemByAppUserId(string appUserId)
        {
            object lastLogSystemObj = null;
            DataBase dataBase = new DataBase(_loginModel);

            string lastLogSystemCmdStr = "SELECT AppUser.LastLogSystem from AppUser " + Settings.dbNoLockString +
                                         " WHERE AppUser.R=0 and AppUser.T=0 and AppUser.AppUserId = @appUserId";
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                DbCommand lastLogSystemCmd = dataBase.getSqlStringCommand(lastLogSystemCmdStr);
                lastLogSystemCmd.CommandType = CommandType.Text;
                dataBase.addInParameter(lastLogSystemCmd, "@appUserId", DbType.String, appUserId);

                lastLogSystemObj = dataBase.ExecuteScalar(myConnection, lastLogSystemCmd);
            }

            // A missing row gives an empty string. A NULL column also gives an empty string,
            // because DBNull.ToString() returns string.Empty.
            return (lastLogSystemObj == null) ? string.Empty : lastLogSystemObj.ToString();
        }

        public int getIsAllLoc(string userID)
        {
            string commandText = "SELECT IsAllLoc FROM AppUser " + Settings.dbNoLockString +
                                 " WHERE R = 0 AND T = 0 AND AppUserID ='" + userID + "'";

            int isAllLoc;
            DataBase database = new DataBase(_loginModel);

            using (IDbConnection myConnection = database.GetConnection())
            {
                // The flag is read as text and parsed with int.Parse. A bit column would produce
                // "True" or "False", which int.Parse rejects, so the column is expected to hold
                // integers. The user row must exist for ToString to have a value.
                isAllLoc = int.Parse(database.ExecuteScalar(myConnection, CommandType.Text, commandText).ToString());
            }
            return isAllLoc;

        }
        public int getIsAllSec(string userID)
        {
            string commandText = "SELECT IsAllSec FROM AppUser " + Settings.dbNoLockString +
                                 " WHERE R = 0 AND T = 0 AND AppUserID ='" + userID + "'";

            int isAllSec;
            DataBase database = new DataBase(_loginModel);

            using (IDbConnection myConnection = database.GetConnection())
            {
                // Follows the same pattern as getIsAllLoc for the IsAllSec column. The result is
                // parsed as an integer and depends on a matching row.
                isAllSec = int.Parse(database.ExecuteScalar(myConnection, CommandType.Text, commandText).ToString());
            }
            return isAllSec;

        }

        public int getIsSelectedEntry(string userID)
        {
            string commandText = "SELECT IsSelectedEntry FROM AppUser " + Settings.dbNoLockString +
                                 " WHERE R = 0 AND T = 0 AND AppUserID ='" + userID + "'";

            int isAllLoc;
            DataBase database = new DataBase(_loginModel);

            using (IDbConnection myConnection = database.GetConnection())
            {
                // Follows the same pattern for IsSelectedEntry. The local name isAllLoc only
                // carries the parsed value.
                isAllLoc = int.Parse(database.ExecuteScalar(myConnection, CommandType.Text, commandText).ToString());
            }
            return isAllLoc;

        }

        public int getIsSelectedView(string userID)
        {
            string commandText = "SELECT IsSelectedView FROM AppUser " + Settings.dbNoLockString +
                                 " WHERE R = 0 AND T = 0 AND AppUserID ='" + userID + "'";

            int IsSelectedView;
            DataBase database = new DataBase(_loginModel);

            using (IDbConnection myConnection = database.GetConnection())
            {
                // Follows the same pattern for IsSelectedView, with the same dependence on an
                // existing row with R=0 and T=0.
                IsSelectedView = int.Parse(database.ExecuteScalar(myConnection, CommandType.Text, commandText).ToString());
            }
            return IsSelectedView;
        }

        /// <summary>
        /// Get Security level of Pwd
        /// </summary>
        /// <param name="appUserID"></param>
        /// <returns></returns>
        public int getIsSecurePwd(string appUserID)
        {
            // The WHERE clause matches on AppUserId only, with no R or T filter.
            string commandText = "SELECT SecurePwd FROM AppUser WHERE AppUserId ='" + appUserID + "'";
            object securePwd;
            DataBase database = new DataBase(_loginModel);

            using (IDbConnection myConnection = database.GetConnection())
            {
                securePwd = database.ExecuteScalar(myConnection, CommandType.Text, commandText);
            }
            // A missing row or a NULL SecurePwd maps to 0, and any other value is parsed as an
            // integer. For example, a stored 2 returns 2.
            return (securePwd != null && securePwd != DBNull.Value) ? int.Parse(securePwd.ToString()) : 0;
        }
        /// <summary>
        /// To get fingerMast details using sql
        /// </summary>
        /// <param name="strSqlCommand"></param>
        /// <param name="isChangeDB"></param>
        /// <returns></returns>
        public DataSet getFingerMastListBySqlCommand(string strSqlCommand, bool isChangeDB)
        {
            DataSet ds;
            DataBase database = new DataBase(_loginModel);

            using (IDbConnection myConnection = database.GetConnection())
            {
                // The database is switched only when the caller asks for it and
                // Settings.softwareInfo.IsPDataInSameDB is 0. The new name is the current name
                // plus "_P", so "Sales" becomes "Sales_P".
                if (isChangeDB)
                {
                    if (Settings.softwareInfo.IsPDataInSameDB == 0)
                        myConnection.ChangeDatabase(myConnection.Database + "_P");
                }
                // The caller's SQL text runs unchanged on the connection, whichever database it
                // ends up on.
                ds = database.ExecuteDataset(myConnection, CommandType.Text, strSqlCommand);

            }
            return ds;
        }

        /// <summary>
        /// Count active users matching a filter
        /// </summary>
        /// <param name="filterString"></param>
        /// <returns></returns>
        public int getTotUser(string filterString)
        {
            // filterString follows "IsInActive = 0 AND" and must be a complete predicate. COUNT
            // always returns one row, so the count is 0 when nothing matches.
            string commandText = "SELECT COUNT(AppUserID) AS TOTUSER FROM AppUser WHERE R = 0 AND T = 0 AND IsInActive = 0 AND " + filterString;

            object securePwd = null;
            DataBase database = new DataBase(_loginModel);

            using (IDbConnection myConnection = database.GetConnection())
            {
                securePwd = database.ExecuteScalar(myConnection, CommandType.Text, commandText);
            }
            // The local is named securePwd but holds the user count. The null and DBNull checks
            // map to 0.
            return (securePwd != null && securePwd != DBNull.Value) ? int.Parse(securePwd.ToString()) : 0;
        }

        /// <summary>
        /// Retriving IsOnlyView Status
        /// </summary>
        /// <param name="appuserID"></param>
        /// <returns></returns>
        public int getIsOnlyView(string appuserID)
        {

            // There is no R, T or IsInActive filter, so any row with this id is read.
            string commandText = "SELECT IsONlyView FROM AppUser WHERE AppUserId ='" + appuserID + "'";
            object textValue = null;
            DataBase database = new DataBase(_loginModel);

            using (IDbConnection myConnection = database.GetConnection())
            {
                textValue = database.ExecuteScalar(myConnection, CommandType.Text, commandText);
            }
            // The result is parsed with no null check, so the id must match a row whose IsONlyView
            // holds an integer.
            return int.Parse(textValue.ToString());
        }


        /// <summary>
        /// Get PartyMastId using UserName
        /// </summary>
        /// <param name="strUsername"></param>
        /// <returns></returns>
        public string getPartyMastIdByUserName(string strUsername)
        {
            object strValue = null;
            DataBase dataBase = new DataBase(_loginModel);

            // This query filters on R=0 but not on T. If several rows share the name, whichever
            // value the database returns first is used.
            string strQrysearch = "SELECT AppUser.PartyMastId from AppUser " + Settings.dbNoLockString +
                                         " where AppUser.R=0 AND AppUser.AppUserName=@strUsername";

            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                DbCommand cmdsearch = dataBase.getSqlStringCommand(strQrysearch);
                cmdsearch.CommandType = CommandType.Text;
                dataBase.addInParameter(cmdsearch, "@strUsername", DbType.String, strUsername);
                strValue = dataBase.ExecuteScalar(myConnection, cmdsearch);
            }
            // A missing row gives an empty string. A NULL PartyMastId also becomes empty through
            // DBNull.ToString().
            return (strValue == null) ? string.Empty : strValue.ToString();
        }

        /// <summary>
        /// Get HomeLocId using UserName
        /// </summary>
        /// <param name="strUsername"></param>
        /// <returns></returns>
        public string getHomeLocIdByUserName(string strUsername)
        {
            object strValue = null;
            DataBase dataBase = new DataBase(_loginModel);

            // "top 1" picks a single row when several rows with R=0 share the name. No ORDER BY is
            // given, so which row wins is not fixed.
            string strQrysearch = "SELECT top 1 AppUser.HomeLocId from AppUser " + Settings.dbNoLockString +
                                         " where AppUser.R=0 AND AppUser.AppUserName=@strUsername";

            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                DbCommand cmdsearch = dataBase.getSqlStringCommand(strQrysearch);
                cmdsearch.CommandType = CommandType.Text;
                dataBase.addInParameter(cmdsearch, "@strUsername", DbType.String, strUsername);
                strValue = dataBase.ExecuteScalar(myConnection, cmdsearch);
                // The return sits inside the using block, and the connection is still disposed as
                // the method leaves it.
                return (strValue == null) ? string.Empty : strValue.ToString();
            }
        }
        /// <summary>
        /// Get Location ID Using Mobile No
        /// </summary>
        /// <param name="strMobileNo"></param>
        /// <returns></returns>
        public string getHomeLocIdByMobileNo(string strMobileNo)
        {
            object strValue = null;
            DataBase dataBase = new DataBase(_loginModel);

            // The mobile lookup also requires IsInActive = 0, which the name and email variants do
            // not.
            string strQrysearch = "SELECT top 1 AppUser.HomeLocId from AppUser " + Settings.dbNoLockString +
                                         " where AppUser.R=0 AND IsInActive = 0 and AppUser.Mobile=@strMobileNo";

            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                DbCommand cmdsearch = dataBase.getSqlStringCommand(strQrysearch);
                cmdsearch.CommandType = CommandType.Text;
                dataBase.addInParameter(cmdsearch, "@strMobileNo", DbType.String, strMobileNo);
                strValue = dataBase.ExecuteScalar(myConnection, cmdsearch);
                return (strValue == null) ? string.Empty : strValue.ToString();
            }
        }
        /// <summary>
        /// Get Location ID using EmailID
        /// </summary>
        /// <param name="strEmailID"></param>
        /// <returns></returns>
        public string getHomeLocIdByEmail(string strEmailID)
        {
            object strValue = null;
            DataBase dataBase = new DataBase(_loginModel);

            // Only R=0 is required. Inactive users and T values are not filtered.
            string strQrysearch = "SELECT top 1 AppUser.HomeLocId from AppUser " + Settings.dbNoLockString +
                                         " where AppUser.R=0 AND AppUser.Email=@strEmailID";

            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                DbCommand cmdsearch = dataBase.getSqlStringCommand(strQrysearch);
                cmdsearch.CommandType = CommandType.Text;
                dataBase.addInParameter(cmdsearch, "@strEmailID", DbType.String, strEmailID);
                strValue = dataBase.ExecuteScalar(myConnection, cmdsearch);
                return (strValue == null) ? string.Empty : strValue.ToString();
            }
        }



        public string getPwdByUserId(string appUserID)
        {
            // Reads the stored password for the id regardless of R, T or IsInActive.
            string commandText = "SELECT Password FROM AppUser WHERE AppUserId ='" + appUserID + "'";
            object value;
            DataBase database = new DataBase(_loginModel);

            using (IDbConnection myConnection = database.GetConnection())
            {
                value = database.ExecuteScalar(myConnection, CommandType.Text, commandText);
            }
            // A missing row or a NULL password gives an empty string, so the caller cannot tell
            // those two cases apart.
            return (value != null && value != DBNull.Value) ? value.ToString() : string.Empty;
        }


        public DataSet getAppUsers(string homeLocID)
        {
            // Users with r=0 and t=0 at the given home location are returned, ordered by
            // PRINTORDER. Inactive users are included.
            string queryString = "select appuserid,fullname,AppUserName from AppUser where r=0 and t=0 and homelocid ='" + homeLocID + "' ORDER BY PRINTORDER";
            DataSet ds;
            DataBase database = new DataBase(_loginModel);
            using (IDbConnection myConnection = database.GetConnection())
            {
                ds = database.ExecuteDataset(myConnection, CommandType.Text, queryString);
            }
            return ds;
        }

        public DataSet getUserPartyDetailByAppUserID(string appUserId)
        {
            DataSet ds;

            // The subquery must yield at most one PartyMastId. When no user matches, it yields
            // NULL, the equality is not true and the table comes back empty.
            string qryStrCondi = "select * from PartyMast where PartyMastId = (select PartyMastId from appuser where appuserid='" + appUserId + "')";
            DataBase database = new DataBase(_loginModel);

            using (IDbConnection myConnection = database.GetConnection())
            {
                ds = database.ExecuteDataset(myConnection, CommandType.Text, qryStrCondi);
            }
            return ds;
        }



        public string getByMobileNo(String MobileNo)
        {

            // Only active users with R=0 and T=0 match. The mobile number is bound as a parameter.
            string strQrygetAppUserId = "select AppUserId from AppUser " + Settings.dbNoLockString +" where R=0 and T=0 and IsInActive=0  and Mobile =@MobileNo";
            DataBase myDataBase = new DataBase(this._loginModel);
            object obj;

            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                DbCommand cmdgetAppUserId = myDataBase.getSqlStringCommand(strQrygetAppUserId);
                cmdgetAppUserId.CommandType = CommandType.Text;
                myDataBase.addInParameter(cmdgetAppUserId, "@MobileNo", DbType.String, MobileNo);
                obj = myDataBase.ExecuteScalar(myConnection, cmdgetAppUserId);
                // A missing row becomes an empty string here, unlike getByUserName, which may
                // return null.
                return (obj == null) ? string.Empty : obj.ToString();
            }
        }

        /// <summary>
        /// get the AppUserID by supplying EmailID
        /// </summary>
        /// <param name="EmailID"></param>
        /// <returns></returns>
        public string getByEMailID(String EmailID)
        {

            // This is the same lookup keyed on Email, with the same active-user filter and the
            // same empty-string result for no match.
            string strQrygetAppUserId = "select AppUserId from AppUser " + Settings.dbNoLockString +" where R=0 and T=0 and IsInActive=0  and Email = @EmailID ";
            DataBase myDataBase = new DataBase(this._loginModel);
            object obj;

            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                DbCommand cmdgetAppUserId = myDataBase.getSqlStringCommand(strQrygetAppUserId);
                cmdgetAppUserId.CommandType = CommandType.Text;
                myDataBase.addInParameter(cmdgetAppUserId, "@EmailID", DbType.String, EmailID);
                obj = myDataBase.ExecuteScalar(myConnection, cmdgetAppUserId);
                return (obj == null) ? string.Empty : obj.ToString();
            }
        }


        /// <summary>
        /// To Find Email Confirmed  
        /// </summary>
        /// <param name="strAppUserId"></param>
        /// <returns></returns>
        public bool isEmailConfirmed(string strAppUserId)
        {

            // Two DataBase objects are built from the same login model. The command comes from
            // database and the connection from myDataBase, which ExecuteScalar then joins.
            DataBase database = new DataBase(_loginModel);
            string qry = "SELECT EmailConfirmed FROM AppUser " + Settings.dbNoLockString +" where T=0 and R=0 and AppUserID =@strAppUserId ";
            object value;
            DataBase myDataBase = new DataBase(this._loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                DbCommand cmdgisConfimed = database.getSqlStringCommand(qry);
                cmdgisConfimed.CommandType = CommandType.Text;
                database.addInParameter(cmdgisConfimed, "@strAppUserId", DbType.String, strAppUserId);
                value = database.ExecuteScalar(myConnection, cmdgisConfimed);
                // Null, DBNull and "0" all return false through the first part. A bit column read
                // as "False" is caught by the lowercase check. For example, "True" or "1" returns
                // true, and "False" returns false.
                if (!(value != null && value != DBNull.Value && value.ToString() != "0") || value.ToString().ToLower() == "false")
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

        }
        
        /// <summary>
        /// To Find Mobile Confirmed  
        /// </summary>
        /// <param name="strAppUserId"></param>
        /// <returns></returns>
        public bool isMobileConfirmed(string strAppUserId)
        {

            DataBase database = new DataBase(_loginModel);
            // The confirmation is read only for active users with T=0 and R=0. The id goes into
            // the text as given.
            string qry = "SELECT MobileConfirmed FROM AppUser " + Settings.dbNoLockString + " where T=0 and R=0 and IsInActive = 0 and  AppUserID ='" + strAppUserId + "'";
            object value;
            DataBase myDataBase = new DataBase(this._loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                value = myDataBase.ExecuteScalar(myConnection, CommandType.Text, qry);
            }
            // Same decision as isEmailConfirmed. Short-circuiting means ToString is never called
            // on a null value, because the first part is already true.
            if (!(value != null && value != DBNull.Value && value.ToString() != "0") || value.ToString().ToLower() == "false")
                    return false;
            return true;
        }

        public bool isPassWordSet(string strAppUserId)
        {
            DataBase database = new DataBase(_loginModel);
            // The same pattern reads isPWDSet, without the IsInActive filter.
            string qry = "SELECT isPWDSet FROM AppUser " + Settings.dbNoLockString +" where T=0 and R=0 and AppUserID ='" + strAppUserId + "'";
            object value;
            DataBase myDataBase = new DataBase(this._loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                value = myDataBase.ExecuteScalar(myConnection, CommandType.Text, qry);
            }
            // The same rule applies: a missing value, "0" or "False" gives false, and anything
            // else gives true.
            if (!(value != null && value != DBNull.Value && value.ToString() != "0") || value.ToString().ToLower() == "false")
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public string GetOTP(string strAppUserId, string refNo)
        {

            // Both values are bound as parameters, and the row must match the user and the
            // reference id together.
            string qry = "SELECT OTPValue from OTP  " + Settings.dbNoLockString + " where AppUserID = @strAppUserId  and ID = @refNo";
            string value;
            DataBase myDataBase = new DataBase(this._loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                DbCommand cmdfetchOtPvalu = myDataBase.getSqlStringCommand(qry);
                cmdfetchOtPvalu.CommandType = CommandType.Text;
                myDataBase.addInParameter(cmdfetchOtPvalu, "@strAppUserId", DbType.String, strAppUserId);
                myDataBase.addInParameter(cmdfetchOtPvalu, "@refNo", DbType.String, refNo);

                // The scalar is cast to string, so no matching OTP row leaves the result as
                // whatever ExecuteScalar returns for no rows.
                value = (string)myDataBase.ExecuteScalar(myConnection, cmdfetchOtPvalu);
            }
            return value;
        }

        public void updateMobileConfirmed(string appUserID)
        {
            // Sets the flag that isMobileConfirmed reads. There is no R or T filter, so it applies
            // to any row with this id.
            string updateMobileConfirmedQryStr = "UPDATE AppUser SET MobileConfirmed = 1 WHERE AppUserId ='" + appUserID + "'";
            DataBase database = new DataBase(_loginModel);
            using (IDbConnection myConnection = database.GetConnection())
            {
                database.ExecuteNonQuery(myConnection, CommandType.Text, updateMobileConfirmedQryStr);
            }
        }
        public void updateEmailConfirmed(string appUserID)
        {
            // Sets the flag that isEmailConfirmed reads, matching on AppUserId only.
            string updateEmailConfirmedQryStr = "UPDATE AppUser SET EmailConfirmed = 1 WHERE AppUserId ='" + appUserID + "'";
            DataBase database = new DataBase(_loginModel);
            using (IDbConnection myConnection = database.GetConnection())
            {
                database.ExecuteNonQuery(myConnection, CommandType.Text, updateEmailConfirmedQryStr);
            }
        }

        public void updateAnyString(string cmdString)
        {
            // Runs any command text as given on a fresh connection, with no transaction and no
            // result returned.
            DataBase database = new DataBase(_loginModel);
            using (IDbConnection myConnection = database.GetConnection())
            {
                database.ExecuteNonQuery(myConnection, CommandType.Text, cmdString);
            }
        }

        public void resetPassword(string appUserID)
        {
            // Clears the three flags read by isMobileConfirmed, isEmailConfirmed and
            // isPassWordSet, so all three return false afterwards. The Password column itself is
            // not changed.
            string resetPasswordQryStr = " UPDATE AppUser SET "
                + " MobileConfirmed = 0,"
                + "EmailConfirmed = 0,"
                + "isPwdSet = 0 "
                + "WHERE AppUserId ='" + appUserID + "'";
            DataBase database = new DataBase(_loginModel);
            using (IDbConnection myConnection = database.GetConnection())
            {
                database.ExecuteNonQuery(myConnection, CommandType.Text, resetPasswordQryStr);
            }
        }

        /// <summary>
        /// To Get BioString Using PartyMastID From FingerMast for Bio-Metric Device
        /// </summary>
        public string getBioStringByPartyMastId(string partyMastId)
        {
            string qry = "select BioString from FingerMast " + Settings.dbNoLockString + " where R=0 and T=0  and PartyMastId ='" + partyMastId + "'";
            DataBase myDataBase = new DataBase(this._loginModel);
            string strBioString;
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                // Unlike getFingerMastListBySqlCommand, this switch has no caller flag. It depends
                // only on IsPDataInSameDB being 0, which moves the query to the current database
                // name plus "_P".
                if (Settings.softwareInfo.IsPDataInSameDB == 0)
                    myConnection.ChangeDatabase(myConnection.Database + "_P");
                // The query returns the BioString of the first matching FingerMast row with R=0
                // and T=0. The value is cast straight to string.
                strBioString = (string)myDataBase.ExecuteScalar(myConnection, CommandType.Text, qry);
            }
            return strBioString;
        }

        #endregion

    }

}
