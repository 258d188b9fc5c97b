/*
 * Exercises the user and permission data classes UserDB, UserRoleDB, UserMenuItemDB,
 * AcPermissionDB and AllPermissionDB against the test database through TestDb.Login. Helpers build
 * records the way the screens do: NewUser fills a UserDS that SaveUser posts, and SaveRole posts a
 * UserRoleDS. MenuRights.Make seeds a small menu tree with a role, the user's own grants and
 * account limits, which the permission tests then query. Fresh ids and names keep each test's
 * lookups and filters on its own rows. All classes run in the serial "db" collection with the
 * other database tests.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using Common;
using Common.Model;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>
    /// Shares the non-parallel collection, since these classes read the static Settings that
    /// TestDb.Login sets up.
    /// </summary>
    [Collection("db")]
    public class UserDBTests
    {
        private readonly UserDB userDB = new UserDB(TestDb.Login);

        /// <summary>
        /// Rows.Add fills the first four AppUser columns, in the typed table's order, from the id,
        /// name, password and full name. The mobile number is "9" followed by the first nine
        /// characters of the id, ten characters in all, so the id must have at least nine. The
        /// LogMast row ties the record to AppUser by id.
        /// </summary>
        internal static UserDS NewUser(string name, string password, string homeLocId)
        {
            UserDS ds = new UserDS();
            string id = TestDb.NewId();
            DataRow row = ds.Tables["AppUser"].Rows.Add(id, name, password, "Full " + name);
            row["HomeLocId"] = homeLocId;
            row["Mobile"] = "9" + id.Substring(0, 9);
            row["Email"] = name + "@example.com";
            row["IsInActive"] = 0;
            row["LastLogSystem"] = "";
            row["mid"] = "#MIUSER";
            // A fresh TNo goes with every new user; the role tests show UserRoleDB refusing a
            // record without one.
            row["TNo"] = TranDB.getTranNo(TestDb.Login);
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "AppUser");
            return ds;
        }

        /// <summary>A new user saved as the user screen saves it; returns its id.</summary>
        internal static string SaveUser(string name, string password = "pw", string homeLocId = "#L1")
        {
            UserDS ds = NewUser(name, password, homeLocId);
            // The third argument is false for a new user; the password-change test passes true on
            // a Modify.
            new UserDB(TestDb.Login).post(ds, EntryEnum.New, false);
            return ds.Tables["AppUser"].Rows[0]["AppUserId"].ToString();
        }

        internal static string NewName()
        {
            // Thirteen characters, "u" plus twelve of a fresh id, so name lookups match only this
            // user; NewId must return at least twelve characters.
            return "u" + TestDb.NewId().Substring(0, 12);
        }

        [Fact]
        public void ASavedUserIsLoadedAndListedAndASecondUserOfTheSameNameIsRefused()
        {
            // A fresh location id as home location makes the list, count and getAppUsers filters
            // below see exactly these two users.
            string name = NewName(), loc = TestDb.NewId();
            string id = SaveUser(name, "secret", loc);
            string other = SaveUser(name + "b", "pw", loc);

            UserDS ds = new UserDS();
            userDB.fillByID(ds, id);
            Assert.Equal(name, ds.Tables["AppUser"].Rows[0]["AppUserName"]);
            // Loading fills the LogMast description with the user name.
            Assert.Equal(name, ds.Tables["LogMast"].Rows[0]["LogDesc"]);
            // getAppUsers names its column in lower case; both sides are sorted so row order does
            // not matter.
            Assert.Equal(new[] { id, other }.OrderBy(i => i), userDB.getAppUsers(loc).Tables[0].Rows.Cast<DataRow>().Select(r => r["appuserid"].ToString()).OrderBy(i => i));
            DataTable list = userDB.getUserList("AppUser.HomeLocId = '" + loc + "'").Tables[0];
            Assert.Equal(2, list.Rows.Count);
            // A new user, saved with an empty LastLogSystem, is listed OFFLINE; the log-in test
            // shows a filled LastLogSystem turning it ONLINE.
            Assert.Equal("OFFLINE", list.Select("AppUserId = '" + id + "'")[0]["Status"]);
            Assert.Equal(2, userDB.getTotUser("HomeLocId = '" + loc + "'"));

            // A second save of a taken name throws DALException instead of returning false.
            DALException refused = Assert.Throws<DALException>(() => userDB.post(NewUser(name, "other", loc), EntryEnum.New, false));
            Assert.Contains("DUPLICATE USER NAME", refused.Message);
        }

        [Fact]
        public void AnEntryModeSaveWaitsForApprovalAndAChangedPasswordIsSavedWithoutANewEntryDate()
        {
            UserDS proposed = NewUser(NewName(), "pw", "#L1");
            // An entry-mode save stores the proposed user with 10 in R, and getByAppUserId does
            // not return such a row.
            Assert.True(userDB.postEntryMode(proposed, EntryEnum.New, 1));
            string proposedId = proposed.Tables["AppUser"].Rows[0]["AppUserId"].ToString();
            Assert.Equal(10, Convert.ToInt32(TestDb.Scalar("SELECT R FROM AppUser WHERE AppUserId = '" + proposedId + "'")));
            Assert.Empty(userDB.getByAppUserId(proposedId).Tables[0].Rows);

            string name = NewName();
            // The password is changed on a loaded user and posted as Modify with true. The stored
            // EDT must still equal the loaded one, so this save does not stamp a new entry date.
            string id = SaveUser(name, "old");
            UserDS ds = new UserDS();
            userDB.fillByID(ds, id);
            object entryDt = ds.Tables["AppUser"].Rows[0]["EDT"];
            ds.Tables["AppUser"].Rows[0]["PassWord"] = "new";
            Assert.True(userDB.post(ds, EntryEnum.Modify, true));
            Assert.Equal("new", userDB.getPwdByUserId(id));
            Assert.Equal(entryDt, TestDb.Scalar("SELECT EDT FROM AppUser WHERE AppUserId = '" + id + "'"));
        }

        [Fact]
        public void ALogInChecksTheNameAndPasswordAndIsRecorded()
        {
            string name = NewName(), loc = TestDb.NewId();
            string id = SaveUser(name, "secret", loc);

            // The third argument is an extra SQL condition: "1=1" adds no filter, while
            // "AppUser.IsInActive = 0" excludes inactive users. A wrong password gives an empty
            // table, not an exception.
            Assert.Equal(id, userDB.authenticateUser(name, "secret", "1=1").Tables[0].Rows[0]["AppUserId"]);
            Assert.Empty(userDB.authenticateUser(name, "Secret2", "1=1").Tables[0].Rows);
            Assert.Equal(name, userDB.authenticateUserByAppUserId(id, "secret", "AppUser.IsInActive = 0").Tables[0].Rows[0]["AppUserName"]);
            // isValidPassword also checks the location: the same name and password pass at the
            // user's home location and fail at '#L1'.
            Assert.True(userDB.isValidPassword(name, "secret", loc));
            Assert.False(userDB.isValidPassword(name, "secret", "#L1"));

            // The log date is stored from text and read back as a DateTime, and the captcha is
            // returned with the authentication row.
            userDB.updateLastLogDt(id, "2031-05-06");
            userDB.updateCaptcha(id, "X7Q");
            Assert.Equal(new DateTime(2031, 5, 6), userDB.getByAppUserId(id).Tables[0].Rows[0]["LastLogDt"]);
            Assert.Equal("X7Q", userDB.authenticateUser(name, "secret", "1=1").Tables[0].Rows[0]["Captcha"]);
            // LastLogSystem starts empty because NewUser sets it to ""; filling it through a raw
            // update is what turns the list status to ONLINE.
            Assert.Equal("", userDB.getLastLogSystemByAppUserId(id));
            userDB.updateAnyString("UPDATE AppUser SET LastLogSystem = 'PC-7' WHERE AppUserId = '" + id + "'");
            Assert.Equal("PC-7", userDB.getLastLogSystemByAppUserId(id));
            Assert.Equal("ONLINE", userDB.getUserList("AppUser.AppUserId = '" + id + "'").Tables[0].Rows[0]["Status"]);

            // Deactivation hides the user from the IsInActive = 0 authentication and from
            // getByUserName, which then answers null, and the status falls back to OFFLINE.
            userDB.updateIsInActive(id);
            Assert.Empty(userDB.authenticateUser(name, "secret", "AppUser.IsInActive = 0").Tables[0].Rows);
            Assert.Null(userDB.getByUserName(name));
            Assert.Equal("OFFLINE", userDB.getUserList("AppUser.AppUserId = '" + id + "'").Tables[0].Rows[0]["Status"]);
        }

        [Fact]
        public void TheUserFlagsAndConfirmationsAreSetAndCleared()
        {
            string id = SaveUser(NewName());
            // A new user has all six flags at 0. updateHomeLocSecID runs the SQL it is given: it
            // returns true on success and false, rather than throwing, when the statement fails,
            // as with the unknown column. The secure-password flag reads back the 2 written, not
            // just 1.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, new[] { userDB.getIsAllLoc(id), userDB.getIsAllSec(id), userDB.getIsSelectedEntry(id), userDB.getIsSelectedView(id), userDB.getIsSecurePwd(id), userDB.getIsOnlyView(id) });
            Assert.True(userDB.updateHomeLocSecID("UPDATE AppUser SET IsAllLoc = 1, IsAllSec = 1, IsSelectedEntry = 1, IsSelectedView = 1, SecurePwd = 2, IsOnlyView = 1 WHERE AppUserId = '" + id + "'"));
            Assert.False(userDB.updateHomeLocSecID("UPDATE AppUser SET NoSuchColumn = 1"));
            Assert.Equal(new[] { 1, 1, 1, 1, 2, 1 }, new[] { userDB.getIsAllLoc(id), userDB.getIsAllSec(id), userDB.getIsSelectedEntry(id), userDB.getIsSelectedView(id), userDB.getIsSecurePwd(id), userDB.getIsOnlyView(id) });

            Assert.False(userDB.isMobileConfirmed(id) || userDB.isEmailConfirmed(id) || userDB.isPassWordSet(id));
            userDB.updateMobileConfirmed(id);
            userDB.updateEmailConfirmed(id);
            userDB.updateAnyString("UPDATE AppUser SET isPWDSet = 1 WHERE AppUserId = '" + id + "'");
            Assert.True(userDB.isMobileConfirmed(id) && userDB.isEmailConfirmed(id) && userDB.isPassWordSet(id));
            // resetPassword clears the mobile and email confirmations and the password-set flag
            // together.
            userDB.resetPassword(id);
            Assert.False(userDB.isMobileConfirmed(id) || userDB.isEmailConfirmed(id) || userDB.isPassWordSet(id));
        }

        [Fact]
        public void AUserIsFoundByNameMobileAndEmailWithHisPartyAndHomeLocation()
        {
            string name = NewName(), loc = TestDb.NewId(), party = TestDb.NewId();
            string id = SaveUser(name, "pw", loc);
            TestDb.Execute("INSERT INTO PartyMast (PartyMastId, PartyNo, Name) VALUES ('" + party + "', 'P1', 'Party of " + name + "')");
            TestDb.Execute("UPDATE AppUser SET PartyMastId = '" + party + "' WHERE AppUserId = '" + id + "'");
            DataRow user = userDB.getByAppUserId(id).Tables[0].Rows[0];
            // The mobile is read back from the saved row because NewUser built it from the id; the
            // email is rebuilt the way NewUser wrote it.
            string mobile = user["Mobile"].ToString(), email = name + "@example.com";

            Assert.Equal(id, userDB.getByUserName(name));
            Assert.Equal(id, userDB.getByMobileNo(mobile));
            Assert.Equal(id, userDB.getByEMailID(email));
            // An unknown mobile number gives the empty string, whereas getByUserName answers null
            // for an inactive user.
            Assert.Equal(string.Empty, userDB.getByMobileNo("000"));
            Assert.Equal(new[] { loc, loc, loc }, new[] { userDB.getHomeLocIdByUserName(name), userDB.getHomeLocIdByMobileNo(mobile), userDB.getHomeLocIdByEmail(email) });
            Assert.Equal(party, userDB.getPartyMastIdByUserName(name));
            Assert.Equal("Party of " + name, userDB.getUserPartyDetailByAppUserID(id).Tables[0].Rows[0]["Name"]);
            Assert.Equal("#MIUSER", userDB.getentityproperty(id).Tables[0].Rows[0]["mid"]);
            // This overload takes a connection string; the test passes the App.config "DefaultDB"
            // entry, the name TestDb.Login connects with.
            string connection = ConfigurationManager.ConnectionStrings["DefaultDB"].ConnectionString;
            Assert.Equal(name, userDB.getUserList(connection, "AppUser.AppUserId = '" + id + "'").Tables[0].Rows[0]["AppUserName"]);

            string software = TestDb.NewId();
            TestDb.Execute("INSERT INTO Software (SoftwareId, SoftwareName) VALUES ('" + software + "', 'Edition')");
            Assert.Equal("Edition", userDB.getSoftwareList().Tables[0].Select("SoftwareId = '" + software + "'")[0]["SoftwareName"]);
        }

        [Fact]
        public void AnOtpAndAFingerprintAreReadForTheirUserAndParty()
        {
            string user = TestDb.NewId(), party = TestDb.NewId(), reference = TestDb.NewId();
            // Two OTP rows share the user, and GetOTP picks by both user and reference id; an
            // unknown user gives null.
            TestDb.Execute("INSERT INTO OTP (ID, AppUserID, OTPValue) VALUES ('" + reference + "', '" + user + "', '482913'), ('" + TestDb.NewId() + "', '" + user + "', '111111')");
            TestDb.Execute("INSERT INTO FingerMast (FingerMastId, PartyMastId, BioString) VALUES ('" + TestDb.NewId() + "', '" + party + "', 'Rk1SACAyMAAAAAE')");

            Assert.Equal("482913", userDB.GetOTP(user, reference));
            Assert.Null(userDB.GetOTP(TestDb.NewId(), reference));
            // The bio string comes back as stored; an unknown party gives null.
            Assert.Equal("Rk1SACAyMAAAAAE", userDB.getBioStringByPartyMastId(party));
            Assert.Null(userDB.getBioStringByPartyMastId(TestDb.NewId()));
            Assert.Single(userDB.getFingerMastListBySqlCommand("SELECT * FROM FingerMast WHERE PartyMastId = '" + party + "'", true).Tables[0].Rows);
        }

        [Fact]
        public void TheRolesOfAUserAreListedAndChecked()
        {
            string id = SaveUser(NewName()), role = TestDb.NewId(), ruleSet = TestDb.NewId();
            TestDb.Execute("INSERT INTO Rolemast (RolemastID, RoleName) VALUES ('" + role + "', 'Cashier')");
            // The user gets the new Cashier role and '#GR', so two roles are listed and
            // hasGroupRole is true. A new user has no admin role, while "#ADMIN", TestDb.Login's
            // user, does.
            TestDb.Execute("INSERT INTO UserRole (UserRoleID, RolemastID, AppUserID) VALUES ('" + TestDb.NewId() + "', '" + role + "', '" + id + "'), ('" + TestDb.NewId() + "', '#GR', '" + id + "')");
            TestDb.Execute("INSERT INTO RuleSet (RuleSetID, RuleSetName) VALUES ('" + ruleSet + "', 'Counter staff')");

            Assert.Equal(2, userDB.getUserRolemast(id).Tables[0].Rows.Count);
            Assert.True(userDB.hasGroupRole(id));
            Assert.False(userDB.hasModifiedVoucherVerificationRole(id));
            Assert.False(userDB.hasAdminRole(id));
            Assert.True(userDB.hasAdminRole("#ADMIN"));
            DataTable roles = userDB.getAllRolemast().Tables[0];
            Assert.Equal("Cashier", roles.Select("RolemastID = '" + role + "'")[0]["RoleName"]);
            // '#ADMINROLE' is left out for the test login but listed for a LoginModel with SDID
            // "A".
            Assert.Empty(roles.Select("RolemastID = '#ADMINROLE'"));
            Assert.Single(new UserDB(new LoginModel { UserId = "#ADMIN", SDID = "A" }).getAllRolemast().Tables[0].Select("RolemastID = '#ADMINROLE'"));
            Assert.Equal("Counter staff", userDB.getRuleSet().Tables[0].Select("RuleSetId = '" + ruleSet + "'")[0]["RuleSetName"]);
        }

        [Fact]
        public void APermissionComesFromTheUsersAndHisRolesGrantsAndADenialWins()
        {
            MenuRights m = MenuRights.Make();
            DataTable all = userDB.getPermission(m.User).Tables[0];
            // The user's permissions on this edition are Sales and Purchase, in that order. The
            // report has no UserM row and is absent.
            Assert.Equal(new[] { m.Sales, m.Purchase }, all.Rows.Cast<DataRow>().Select(r => r["MenuItemID"].ToString()).Where(i => i.StartsWith(m.Software)).ToArray());
            DataRow sales = userDB.getPermission(m.Sales, m.User).Tables[0].Rows[0];
            // The role's row (1, 1, 1) combines with the user's own (0, 2, 0). Select and modify
            // stay 1 because the user's 0 does not cancel the role's grant, while insert becomes 0
            // because the user's 2 is a denial that wins over the role's 1.
            Assert.Equal(new[] { 1, 0, 1 }, new[] { sales["MISelect"], sales["MIInsert"], sales["MIModify"] }.Select(Convert.ToInt32).ToArray());
            Assert.Empty(userDB.getPermission(m.Report, m.User).Tables[0].Rows);
            // "#ADMIN" sees all three items of the edition, the report included.
            Assert.Equal(3, userDB.getPermission("#ADMIN").Tables[0].Select("MenuItemID LIKE '" + m.Software + "%'").Length);

            // the purchase grant holds for account AC1 and for the accounts of kind K only; the sales grant for no master limit
            Assert.Single(userDB.getPermission(m.Purchase, m.Account, m.User).Tables[0].Rows);
            // Purchase's limits are AcPermission rows on the role's purchase grant: one names
            // Account, the other AccountOfKind's AcActId. So both accounts pass, and an account
            // outside them gives no row.
            Assert.Single(userDB.getPermission(m.Purchase, m.AccountOfKind, m.User).Tables[0].Rows);
            Assert.Empty(userDB.getPermission(m.Purchase, TestDb.NewId(), m.User).Tables[0].Rows);
            // Sales has no account limit, so an arbitrary master id still gives its row; with both
            // ids empty the four-argument call answers null.
            Assert.Single(userDB.getPermission(m.Sales, "", TestDb.NewId(), m.User).Tables[0].Rows);
            Assert.Null(userDB.getPermission(m.Sales, "", "", m.User));

            // The report is found through its MenuHeadId, which names Sales.
            Assert.Equal(m.Report, userDB.getSubPermission(m.Sales).Tables[0].Rows[0]["MenuItemID"]);
            Assert.Equal("Sales report", userDB.getSubPremissionByMenuHeadId(m.Sales).Tables[0].Rows[0]["MenuName"]);
        }
    }

    /// <summary>
    /// Serial like the other database test classes.
    /// </summary>
    [Collection("db")]
    public class UserRoleDBTests
    {
        private readonly UserRoleDB userRoleDB = new UserRoleDB(TestDb.Login);

        /// <summary>A new role with its menu rights, saved as the role screen saves it (the class gives the TNo).</summary>
        internal static string SaveRole(string name, params string[] menuItemIds)
        {
            // Rows.Add sets RolemastID and RoleName, and the returned row then gets "mid". Each
            // menu id adds one UserM row whose positional values follow the typed table's column
            // order.
            UserRoleDS ds = new UserRoleDS();
            string id = TestDb.NewId();
            ds.Tables["Rolemast"].Rows.Add(id, name)["mid"] = "#MIROLE";
            foreach (string menuItemId in menuItemIds)
                ds.Tables["UserM"].Rows.Add(TestDb.NewId(), menuItemId, id, null, 2, 1, 0, 1, 1, 1, 0, 0);
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "Rolemast");
            new UserRoleDB(TestDb.Login).post(ds, EntryEnum.BeforeSave);
            return id;
        }

        [Fact]
        public void ASavedRoleIsLoadedWithItsMenuRightsAndListed()
        {
            string name = "Role " + TestDb.NewId(), sales = TestDb.NewId(), purchase = TestDb.NewId();
            string id = SaveRole(name, sales, purchase);
            string other = SaveRole(name + " 2");

            UserRoleDS ds = new UserRoleDS();
            userRoleDB.fillByID(ds, id);
            // Loading fills LogDesc with the role name, and isAssignedMenu holds only for the role
            // saved with that menu.
            Assert.Equal(name, ds.Tables["LogMast"].Rows[0]["LogDesc"]);
            Assert.Equal(2, ds.Tables["UserM"].Rows.Count);
            Assert.True(userRoleDB.isAssignedMenu(id, purchase));
            Assert.False(userRoleDB.isAssignedMenu(other, purchase));
            Assert.Equal(id, userRoleDB.getByRoleName(name));
            Assert.Equal("#MIROLE", userRoleDB.getentityproperty(other).Tables[0].Rows[0]["mid"]);
            DataTable list = userRoleDB.getRolemastListByCondi("Rolemast.RoleName LIKE '" + name + "%'", "RoleName DESC").Tables[0];
            // Sorted by RoleName descending, name + " 2" comes before name, so other is first.
            Assert.Equal(new object[] { other, id }, new[] { list.Rows[0][0], list.Rows[1][0] });
            // DataTable.Select uses '*' as its LIKE wildcard, where the SQL condition above uses
            // '%'.
            Assert.Equal(2, userRoleDB.getRoles().Tables[0].Select("RoleName LIKE '" + name + "*'").Length);

            ds.Tables["Rolemast"].Rows[0]["RoleName"] = name + " renamed";
            // Renaming and posting as Modify writes one BackLog row for the role.
            Assert.True(userRoleDB.post(ds, EntryEnum.Modify));
            Assert.Equal(id, userRoleDB.getByRoleName(name + " renamed"));
            Assert.Equal(1, TestDb.Scalar("SELECT COUNT(*) FROM BackLog WHERE FactId = '" + id + "' AND FactTblName = 'Rolemast'"));

            UserRoleDS untimed = new UserRoleDS();
            untimed.Tables["Rolemast"].Rows.Add(TestDb.NewId(), "No number");
            // Without a TNo the post throws, naming the column in its message.
            Assert.Contains("(TNO) is not filled", Assert.Throws<DALException>(() => userRoleDB.post(untimed, EntryEnum.Insert)).Message);
        }

        [Fact]
        public void ARolesMenusAccountHeadsAndUsersAreLookedUp()
        {
            MenuRights m = MenuRights.Make();
            string head = TestDb.NewId();
            // The second UserLSView row belongs to a random role, so only the seeded head comes
            // back for m.Role.
            TestDb.Execute("INSERT INTO UserLSView (UserLSViewId, AcMastID, RolemastID) VALUES ('" + TestDb.NewId() + "', '" + head + "', '" + m.Role + "'), ('" + TestDb.NewId() + "', '" + TestDb.NewId() + "', '" + TestDb.NewId() + "')");

            // The edition's admin items are Sales and Purchase, in print order; the report is not
            // listed.
            Assert.Equal(new[] { m.Sales, m.Purchase }, userRoleDB.getAdminMenuItem(m.Software).Tables[0].Rows.Cast<DataRow>().Select(r => r["MenuItemID"]).ToArray());
            DataTable newest = userRoleDB.getNewMenuItems(m.Software).Tables[0];
            // getNewMenuItems lists them the other way round, Purchase first, with the parent name
            // Sales taken from Purchase's ParentID.
            Assert.Equal(new[] { m.Purchase, m.Sales }, newest.Rows.Cast<DataRow>().Select(r => r["MenuItemID"]).ToArray());
            Assert.Equal("Sales", newest.Rows[0]["MenuParentName"]);
            Assert.True(userRoleDB.isAssignedMenu(m.Role, m.Sales));
            Assert.Equal(head, userRoleDB.getAssignedAcHeadbyRoleMastID(m.Role).Tables[0].Rows.Cast<DataRow>().Single()["AcMastID"]);
            // A role held by a user gives a non-null answer; an unknown role gives null.
            Assert.NotNull(userRoleDB.checkUserRoleByRoleId(m.Role));
            Assert.Null(userRoleDB.checkUserRoleByRoleId(TestDb.NewId()));
            Assert.Equal(new[] { "NO", "YES", "DENY" }, userRoleDB.getYesNoDeny().Tables[0].Rows.Cast<DataRow>().Select(r => r["PLCodeName"].ToString()).ToArray());
        }
    }

    [Collection("db")]
    public class UserMenuItemDBTests
    {
        private readonly UserMenuItemDB userMenuItemDB = new UserMenuItemDB(TestDb.Login);

        [Fact]
        public void AUsersMenuRightsAreSavedWithTheUserAndLoaded()
        {
            string name = UserDBTests.NewName();
            string user = UserDBTests.SaveUser(name), sales = TestDb.NewId(), purchase = TestDb.NewId();
            UserMenuItemDS ds = new UserMenuItemDS();
            // A user with no rights loads with one blank UserM row, which the test fills in rather
            // than adding another.
            userMenuItemDB.fillByID(ds, user);
            DataRow blank = ds.Tables["UserM"].Rows[0];
            blank["UserMID"] = TestDb.NewId();
            blank["MenuItemId"] = sales;
            blank["MISelect"] = 1;
            // A second right is added by position; its select right reads back as 2 below.
            ds.Tables["UserM"].Rows.Add(TestDb.NewId(), purchase, null, user, 2, 2);
            Assert.True(userMenuItemDB.post(ds, EntryEnum.Modify));

            DataTable rights = userMenuItemDB.getUserMenuItemByAppUserID(user).Tables[0];
            Assert.Equal(2, rights.Rows.Count);
            Assert.Equal(2, Convert.ToInt32(rights.Select("MenuItemId = '" + purchase + "'")[0]["MISelect"]));
            UserMenuItemDS loaded = new UserMenuItemDS();
            userMenuItemDB.fillByID(loaded, user);
            Assert.Equal(2, loaded.Tables["UserM"].Rows.Count);
            // Reloading shows both rights and the user name as LogDesc.
            Assert.Equal(name, loaded.Tables["LogMast"].Rows[0]["LogDesc"]);
            Assert.Equal(user, userMenuItemDB.getByUserName(name));
        }

        [Fact]
        public void TheMenusAndAUsersPermissionsAreListedWithTheArgumentsBoundByName()
        {
            MenuRights m = MenuRights.Make();
            // With "S", the admin list holds only the report, the one item seeded with RightsFor
            // 'S'.
            Assert.Equal(new[] { m.Report }, userMenuItemDB.getAdminMenuItem("S", m.Software).Tables[0].Rows.Cast<DataRow>().Select(r => r["MenuItemID"]).ToArray());
            DataTable permissions = userMenuItemDB.getUserRoleByAppUserID(m.User).Tables[0];
            // Returns as many rows as UserDB.getPermission for the same user and shows the same
            // denied insert on Sales.
            Assert.Equal(new UserDB(TestDb.Login).getPermission(m.User).Tables[0].Rows.Count, permissions.Rows.Count);
            Assert.Equal(0, Convert.ToInt32(permissions.Select("MenuItemID = '" + m.Sales + "'")[0]["MIInsert"]));
            Assert.Equal(3, userMenuItemDB.getYesNoDeny().Tables[0].Rows.Count);
        }
    }

    [Collection("db")]
    public class PermissionScreenTests
    {
        [Fact]
        public void TheAccountPermissionScreenListsAndNamesItsSources()
        {
            AcPermissionDB acPermissionDB = new AcPermissionDB(TestDb.Login);
            MenuRights m = MenuRights.Make();
            // group is the parent of cash and bank; bank and group share the new kind, while cash
            // has another AcActId.
            string kind = TestDb.NewId(), cash = TestDb.NewId(), bank = TestDb.NewId(), group = TestDb.NewId(), grant = TestDb.NewId();
            TestDb.Execute("INSERT INTO AcAct (AcActId, Name) VALUES ('" + kind + "', 'Bank accounts')");
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Account, AcActId, AcParentId, Type) VALUES ('" + cash + "', 'Cash " + kind + "', 'X', '" + group + "', 2), " +
                "('" + bank + "', 'Bank " + kind + "', '" + kind + "', '" + group + "', 2), ('" + group + "', 'Assets " + kind + "', '" + kind + "', NULL, 1)");
            TestDb.Execute("INSERT INTO AcPermission (AcPermissionId, UserMId, MenuItemId, FactTableId) VALUES ('" + grant + "', 'G', '" + m.Purchase + "', '" + bank + "')");

            Assert.Equal("Bank accounts", acPermissionDB.getAcAct().Tables[0].Select("AcActId = '" + kind + "'")[0]["Name"]);
            // Each test account's name ends with the kind id, so the wildcard picks exactly these
            // three, sorted by name.
            Assert.Equal(new[] { "Assets " + kind, "Bank " + kind, "Cash " + kind }, acPermissionDB.getAccount().Tables[0].Select("Account LIKE '* " + kind + "'", "Account").Select(r => r["Account"].ToString()).ToArray());
            Assert.Single(acPermissionDB.getRolemast().Tables[0].Select("RolemastID = '" + m.Role + "'"));
            Assert.Single(acPermissionDB.getAppUser().Tables[0].Select("AppUserID = '" + m.User + "'"));
            Assert.Equal("Clerk", acPermissionDB.getNameByRolemastId(m.Role));
            Assert.Equal(TestDb.Scalar("SELECT AppUserName FROM AppUser WHERE AppUserID = '" + m.User + "'"), acPermissionDB.getNameByAppUserId(m.User));
            Assert.Equal("Bank accounts", acPermissionDB.getNameByAcActId(kind));
            Assert.Equal("Cash " + kind, acPermissionDB.getNameByAcMastId(cash));
            Assert.Equal("Assets " + kind, acPermissionDB.getNameByAcMastId(group));

            // Listing by AcAct under the group gives a single row, kind; listing by "acmast" gives
            // the two child accounts, bank then cash.
            DataTable kinds = acPermissionDB.getAcPermissionAct("AcMast", "AcMast.AcParentId = '" + group + "'", "AcAct").Tables[0];
            Assert.Equal(kind, kinds.Rows.Cast<DataRow>().Single()["acactId"]);
            Assert.Equal(new[] { bank, cash }, acPermissionDB.getAcPermissionAct("AcMast", "AcMast.AcParentId = '" + group + "'", "acmast").Tables[0].Rows.Cast<DataRow>().Select(r => r["AcMastId"]).ToArray());
            // The grant is found by the fact id it names.
            Assert.Equal(grant, acPermissionDB.getAcPermissionByFactId(bank).Tables[0].Rows.Cast<DataRow>().Single()["AcPermissionId"]);
        }

        [Fact]
        public void TheMasterPermissionScreenListsEntitiesAndMastersByCondition()
        {
            AllPermissionDB allPermissionDB = new AllPermissionDB(TestDb.Login);
            string entity = TestDb.NewId(), act = TestDb.NewId(), first = TestDb.NewId(), second = TestDb.NewId();
            TestDb.Execute("INSERT INTO Entity (EntityID, Name, SoftwareIdList) VALUES ('" + entity + "', 'Bill types', 'B,C')");
            TestDb.Execute("INSERT INTO AllAct (AllActId, Name) VALUES ('" + act + "', 'Sales bills')");
            TestDb.Execute("INSERT INTO AllMast (AllMastId, EntityId, AllActId, Name, Type) VALUES ('" + first + "', '" + entity + "', '" + act + "', 'Retail', 2), " +
                "('" + second + "', '" + entity + "', '" + act + "', 'Credit', 2), ('" + TestDb.NewId() + "', '" + entity + "', '" + act + "', 'Bill group', 1)");

            // The condition on the entity id and SoftwareIdList with "allact" gives a single row,
            // the entity's name.
            DataTable entities = allPermissionDB.getAllPermissionAct("", "EntityId = '" + entity.ToUpper() + "' AND SoftwareIdList LIKE '%B%'", "allact").Tables[0];
            Assert.Equal("Bill types", entities.Rows.Cast<DataRow>().Single()["Name"]);
            // "allmast" lists Credit before Retail, though Credit was inserted second, and leaves
            // out 'Bill group', the Type 1 row.
            Assert.Equal(new[] { "Credit", "Retail" }, allPermissionDB.getAllPermissionAct("AllMast", "EntityId = '" + entity + "'", "allmast").Tables[0].Rows.Cast<DataRow>().Select(r => r["Name"].ToString()).ToArray());
            Assert.Equal("Sales bills", allPermissionDB.getNameByAllActId(act));
            Assert.Equal("Retail", allPermissionDB.getNameByAllMastId(first));
        }
    }

    /// <summary>Menu items of a new edition and a user's grants on them: the group sales (granted by his role, insert denied
    /// to him), purchase under it (granted by his role, limited to some accounts), a report of sales (not granted).</summary>
    internal class MenuRights
    {
        /// <summary>
        /// Software is a ten-character prefix, and the three menu ids extend it with S, P and R, so
        /// StartsWith or LIKE on the prefix finds exactly these three.
        /// </summary>
        public string Software, Sales, Purchase, Report, User, Role, Account, AccountOfKind;

        internal static MenuRights Make()
        {
            // Saves a fresh user through SaveUser and picks the role id that the inserts below
            // create.
            MenuRights m = new MenuRights { Software = TestDb.NewId().Substring(0, 10), User = UserDBTests.SaveUser(UserDBTests.NewName()), Role = TestDb.NewId() };
            m.Sales = m.Software + "S"; m.Purchase = m.Software + "P"; m.Report = m.Software + "R";
            m.Account = TestDb.NewId(); m.AccountOfKind = TestDb.NewId();
            string kind = TestDb.NewId(), roleSales = TestDb.NewId(), rolePurchase = TestDb.NewId();
            // Purchase's ParentID and the report's MenuHeadId both name Sales; RightsFor is M, M
            // and S.
            TestDb.Execute("INSERT INTO MenuItem (MenuItemID, MenuName, SoftwareId, PrintOrder, SlNo, ParentID, MenuHeadId, RightsFor, Type) VALUES ('" + m.Sales + "', 'Sales', '" + m.Software + "', 1, 1, NULL, NULL, 'M', 1), " +
                "('" + m.Purchase + "', 'Purchase', '" + m.Software + "', 2, 2, '" + m.Sales + "', NULL, 'M', 2), ('" + m.Report + "', 'Sales report', '" + m.Software + "', 3, 3, NULL, '" + m.Sales + "', 'S', 2)");
            TestDb.Execute("INSERT INTO Rolemast (RolemastID, RoleName) VALUES ('" + m.Role + "', 'Clerk')");
            TestDb.Execute("INSERT INTO UserRole (UserRoleID, RolemastID, AppUserID) VALUES ('" + TestDb.NewId() + "', '" + m.Role + "', '" + m.User + "')");
            // The role grants Sales 1, 1, 1 and Purchase 1, 1, 0, and the user's own Sales row is
            // 0, 2, 0; the report gets no row.
            TestDb.Execute("INSERT INTO UserM (UserMID, MenuItemId, RolemastID, AppUserID, MISelect, MIInsert, MIModify) VALUES " +
                "('" + roleSales + "', '" + m.Sales + "', '" + m.Role + "', NULL, 1, 1, 1), ('" + TestDb.NewId() + "', '" + m.Sales + "', NULL, '" + m.User + "', 0, 2, 0), " +
                "('" + rolePurchase + "', '" + m.Purchase + "', '" + m.Role + "', NULL, 1, 1, 0)");
            // AccountOfKind gets the fresh kind as its AcActId, which is how the limit by kind
            // reaches it.
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Account, AcActId) VALUES ('" + m.Account + "', 'Cash', 'X'), ('" + m.AccountOfKind + "', 'Bank', '" + kind + "')");
            // Both limits hang on rolePurchase, one by account id and one by kind id.
            TestDb.Execute("INSERT INTO AcPermission (AcPermissionId, UserMId, MenuItemId, FactTableId) VALUES ('" + TestDb.NewId() + "', '" + rolePurchase + "', '" + m.Purchase + "', '" + m.Account + "'), " +
                "('" + TestDb.NewId() + "', '" + rolePurchase + "', '" + m.Purchase + "', '" + kind + "')");
            return m;
        }
    }
}
