/*
 * Integration tests run against a shared test database through ConfigMastDB, ConfigCatDB,
 * ConfigRuleDB and UserConfigDB. They check both what these classes save and how they resolve one
 * configuration value from several possible sources. Each test builds its own rows under fresh ids
 * from TestDb.NewId, so filters on those ids see only that test's rows. SaveConfig writes a master
 * through the data layer, and ValueRow writes one override row straight into UserConfig. The
 * lookup tests add overrides one at a time and re-read the value after each, showing which source
 * wins. All four classes share the "db" collection, so xUnit runs them one after another rather
 * than in parallel.
 */
using System;
using System.Data;
using System.Linq;
using Common;
using Common.Model;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>
    /// Covers saving and listing configuration masters, and the lookups that choose between a user,
    /// rule set, account, branch or location value and the master's own value.
    /// </summary>
    [Collection("db")]
    public class ConfigMastDBTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// ConfigMastDB on the shared test login.
        /// </summary>
        private readonly ConfigMastDB configMastDB = new ConfigMastDB(TestDb.Login);

        /// <summary>A configuration master saved through ConfigMastDB.post.</summary>
        internal static string SaveConfig(string name, decimal numValue, string ruleSetId = null, short type = 2, string charValue = null)
        {
            // The row gets ValueType "N", AnyValue "any " plus the name, and a fixed DtValue of
            // 2030-01-01, which the fallback assertions below expect when no override applies. The
            // LogMast row points back at the new id, and the tests expect post to store the config
            // name as its LogDesc. The post must succeed, and the new id is returned for use as a
            // ConfigMastID.
            ConfigMastDS ds = new ConfigMastDS();
            string id = TestDb.NewId();
            DataRow row = ds.Tables["ConfigMast"].Rows.Add(id, name);
            row["Type"] = type;
            // A missing rule set id or CharValue is stored as DBNull.
            row["RuleSetID"] = ruleSetId ?? (object)DBNull.Value;
            row["ValueType"] = "N";
            row["NumValue"] = numValue;
            row["CharValue"] = charValue ?? (object)DBNull.Value;
            row["AnyValue"] = "any " + name;
            row["DtValue"] = new DateTime(2030, 1, 1);
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "ConfigMast");
            Assert.True(new ConfigMastDB(TestDb.Login).post(ds, EntryEnum.Insert));
            return id;
        }

        /// <summary>
        /// Inserts one UserConfig override for configId and returns its id. keys has the form
        /// "Column=value"; it is split on '=' into the single key column the row is tied to and
        /// that column's value. An empty keys writes a row tied to no key, and a null chr writes
        /// SQL NULL.
        /// </summary>
        internal static string ValueRow(string configId, string keys, object num, string chr = null)
        {
            string id = TestDb.NewId();
            // num fills NumValue, the AnyValue text and the day of DtValue, so it must be a single
            // digit: num 7 gives NumValue 7, AnyValue "any 7" and DtValue 2031-01-07.
            TestDb.Execute("INSERT INTO UserConfig (UserConfigID, ConfigMastID, NumValue, CharValue, AnyValue, DtValue" + (keys == "" ? "" : ", " + keys.Split('=')[0]) +
                           ") VALUES ('" + id + "', '" + configId + "', " + num + ", " + (chr == null ? "NULL" : "'" + chr + "'") + ", 'any " + num + "', '2031-01-0" + num + "'" +
                           (keys == "" ? "" : ", '" + keys.Split('=')[1] + "'") + ")");
            return id;
        }

        [Fact]
        public void SavedConfigsAreListedByRuleSetAndCondition()
        {
            // All three configs share one fresh rule set id; the group config is saved with type
            // 1, the other two with the default 2.
            string rule = TestDb.NewId();
            // Beta is saved before Alpha, so the order checked below can only come from the
            // ConfigName sort.
            string beta = SaveConfig("Beta " + rule, 2, rule);
            string alpha = SaveConfig("Alpha " + rule, 1, rule);
            string group = SaveConfig("Group " + rule, 0, rule, 1);

            ConfigMastDS ds = new ConfigMastDS();
            configMastDB.fillByRuleID(ds, rule);
            Assert.Equal(3, ds.Tables["ConfigMast"].Rows.Count);
            // post is expected to assign a TNo beginning with "A" and to copy the config name into
            // LogDesc.
            Assert.NotNull(TestDb.Scalar("SELECT TNo FROM ConfigMast WHERE ConfigMastID = '" + alpha + "' AND TNo LIKE 'A%'"));
            Assert.Equal("Alpha " + rule, TestDb.Scalar("SELECT LogDesc FROM LogMast WHERE FactTableId = '" + alpha + "'"));

            // Filtering on Type = 2 leaves out the group config, and sorting by ConfigName puts
            // Alpha ahead of Beta.
            DataTable list = configMastDB.getConfigMastListByCondi("ConfigMast.RuleSetID = '" + rule + "' AND ConfigMast.Type = 2", "ConfigName").Tables[0];
            Assert.Equal(new object[] { alpha, beta }, list.Rows.Cast<DataRow>().Select(r => r["ConfigMastID"]).ToArray());
            // The type 1 config is expected among the group configs.
            Assert.Contains(configMastDB.getGroupConfigDS().Tables[0].Rows.Cast<DataRow>(), r => (string)r["ConfigMastId"] == group);
            Assert.Equal(rule, configMastDB.getentityproperty(beta).Tables[0].Rows[0]["RuleSetId"]);
        }

        [Fact]
        public void PickListsComeFromTheCodeMaster()
        {
            // These expected values are not created by the test; they come from pick-list rows
            // already in the test database.
            Assert.Equal(new object[] { "NO", "YES" }, configMastDB.getYesNo().Tables[0].Rows.Cast<DataRow>().Select(r => r["PLCodeName"]).ToArray());
            // Excluding StrCode 'D' leaves S and N, in that order.
            Assert.Equal(new object[] { "S", "N" }, configMastDB.getValueType("StrCode <> 'D'").Tables[0].Rows.Cast<DataRow>().Select(r => r["StrCode"]).ToArray());
            Assert.Equal(3, configMastDB.getResponseType().Tables[0].Rows.Count);
            Assert.Equal("ACCOUNTS", configMastDB.getConfigKind().Tables[0].Rows[0]["ConfigKindName"]);
            Assert.Equal("#CVSYN", configMastDB.getConfigValSource().Tables[0].Rows[2]["ConfigValSourceID"]);

            // Three new entries are saved first, so the getters below can be shown to return rows
            // added through the other classes' helpers.
            string type = PLCodeMastDBTests.SaveCode("Config type " + TestDb.NewId(), "#CONFIGTYPE", 0, "CT");
            string addOn = PLCodeMastDBTests.SaveCode("Add-on " + TestDb.NewId(), "#ADDON", 7, null);
            string category = ConfigCatDBTests.SaveCategory("Category " + TestDb.NewId(), "#ROOT");
            // The PLCodeName actually stored for the new code is read back from PLCodeMast and
            // compared, not the name passed in.
            Assert.Contains(configMastDB.getConfigType().Tables[0].Rows.Cast<DataRow>(), r => r["PLCodeName"].ToString() == TestDb.Scalar("SELECT PLCodeName FROM PLCodeMast WHERE PLCodeMastId = '" + type + "'").ToString());
            // The add-on was saved with 7, and a row with that IntCode and the "Add-on" prefix is
            // expected.
            Assert.Contains(configMastDB.getSoftwareEdditionAddOn().Tables[0].Rows.Cast<DataRow>(), r => r["PLCodeName"].ToString().StartsWith("Add-on") && (int)r["IntCode"] == 7);
            Assert.Contains(configMastDB.getConfigCategory().Tables[0].Rows.Cast<DataRow>(), r => (string)r["ConfigCategoryId"] == category);
            Assert.NotNull(addOn);
        }

        [Fact]
        public void AUsersValueComesFromTheUserThenTheRuleSetThenTheMaster()
        {
            // Both users belong to the same rule set, but only the owner gets a row of its own.
            string rule = TestDb.NewId(), follower = TestDb.NewId(), owner = TestDb.NewId();
            TestDb.Execute("INSERT INTO AppUser (AppUserID, AppUserName, RuleSetID) VALUES ('" + follower + "', 'Follower', '" + rule + "'), ('" + owner + "', 'Owner', '" + rule + "')");
            // Master values: NumValue 5, CharValue "master", DtValue 2030-01-01.
            string config = SaveConfig("Limit " + rule, 5, null, 2, "master");
            ValueRow(config, "RuleSetID=" + rule, 7, "rule");
            ValueRow(config, "AppUserID=" + owner, 9, "own");

            // The owner has its own row (9). The follower has none and falls back to the rule set
            // row (7). An unknown user falls back to the master (5).
            Assert.Equal(9, configMastDB.getConfigNByID(config, owner));
            Assert.Equal(7, configMastDB.getConfigNByID(config, follower));
            Assert.Equal(5, configMastDB.getConfigNByID(config, TestDb.NewId()));
            // An empty third argument still resolves to the owner's own value.
            Assert.Equal(9, configMastDB.getConfigNByID(config, owner, string.Empty));
            // 2031-01-07 is the DtValue that ValueRow built from num 7 for the rule set row.
            Assert.Equal(new DateTime(2031, 1, 7), configMastDB.getConfigDByID(config, follower));
            // Here the string getter returns AnyValue, which is "any 9" from the owner's row.
            Assert.Equal("any 9", configMastDB.getConfigSByID(config, owner));
            // With no user and no third argument, only the master's 5 is left.
            Assert.Equal(5, configMastDB.getConfigMastNByID(config, null, null));
            Assert.Equal(7, configMastDB.getConfigObjectByID(config, follower).intNumValue);
            // An unknown user gets the master's CharValue.
            Assert.Equal("master", configMastDB.getConfigObjectByID(config, "nobody").charValue);
            DataBase db = new DataBase(TestDb.Login);
            // The same lookups also run on an open connection and then inside a transaction; only
            // reads run in that transaction.
            using (IDbConnection cn = db.GetConnection())
            {
                // With a connection, the string getter returns the rule set row's CharValue,
                // "rule".
                Assert.Equal("rule", configMastDB.getConfigSByID(config, follower, cn));
                Assert.Equal(9, configMastDB.getConfigNByID(config, owner, cn));
                using (IDbTransaction tran = cn.BeginTransaction())
                {
                    Assert.Equal(7, configMastDB.getConfigNByID(config, follower, tran));
                    // The first row returned for the owner is its own row, holding CharValue
                    // "own".
                    Assert.Equal("own", configMastDB.getConfigDSByConfigMastID(config, owner, null, tran).Tables[0].Rows[0]["CharValue"]);
                }
            }
        }

        [Fact]
        public void AnAccountsValueComesFromTheAccountThenItsActThenItsSuperGroup()
        {
            // The account row links the account to a fresh act and a fresh super group. The user
            // id has no rows of its own and is only passed through.
            string act = TestDb.NewId(), super = TestDb.NewId(), account = TestDb.NewId(), user = TestDb.NewId();
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Name, AcActId, AcSuperId) VALUES ('" + account + "', 'Cash', '" + act + "', '" + super + "')");
            string config = SaveConfig("Account limit " + act, 1, null, 2, "master");
            // Overrides are added from the least specific upward, checking the result after each:
            // super group 3, then act 4, then account 6.
            ValueRow(config, "AcSuperID=" + super, 3, "super");

            // With only the super group row present, the account lookup climbs to its super group
            // and gets 3.
            Assert.Equal(3, configMastDB.getAcConfigNByAcMastID(config, account, user));
            Assert.Equal("super", configMastDB.getAcConfigSByAcSuperID(config, super, user));
            ValueRow(config, "AcActID=" + act, 4, "act");
            // The act row now outranks the super group row, so the account lookup gets 4.
            Assert.Equal(4, configMastDB.getAcConfigNByAcMastID(config, account, user));
            // 2031-01-04 comes from the act row's num 4.
            Assert.Equal(new DateTime(2031, 1, 4), configMastDB.getAcConfigDByAcActID(config, act, user));
            Assert.Equal("act", configMastDB.getAcConfigSByAcActID(config, act, user));
            // A lookup by the super group alone still ignores the act row and gets 3.
            Assert.Equal(3, configMastDB.getAcConfigNByAcSuperID(config, super, user));
            ValueRow(config, "AcMastID=" + account, 6, "account");
            // The account's own row now outranks both the act and the super group.
            Assert.Equal("account", configMastDB.getAcConfigSByAcMastID(config, account, user));
            Assert.Equal(new DateTime(2031, 1, 6), configMastDB.getAcConfigDByAcMastID(config, account, user));
            // An unknown act or super group falls back to the master: NumValue 1 and DtValue
            // 2030-01-01.
            Assert.Equal(1, configMastDB.getAcConfigNByAcActID(config, TestDb.NewId(), user));
            Assert.Equal(new DateTime(2030, 1, 1), configMastDB.getAcConfigDByAcSuperID(config, TestDb.NewId(), user));
            // A value row for config id "#cm772" tied to this account is expected to put the
            // account among the column-wise passbook heads.
            ValueRow("#cm772", "AcMastID=" + account, 1);
            Assert.Contains(configMastDB.getColumnwisePassbookHeads().Tables[0].Rows.Cast<DataRow>(), r => (string)r["AcMastID"] == account);
        }

        [Fact]
        public void ABranchAndALocationHaveTheirOwnValues()
        {
            // The account's act and super group are the literal ids 'ACT' and 'SUP', and 'SUP' is
            // matched by the branch row inserted below.
            string loc = TestDb.NewId(), account = TestDb.NewId();
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Name, AcActId, AcSuperId) VALUES ('" + account + "', 'Bank', 'ACT', 'SUP')");
            string config = SaveConfig("Branch date " + loc, 2);
            // A ConfigMastForBranch row gives the location its own DtValue, which takes the place
            // of the master's 2030-01-01.
            TestDb.Execute("INSERT INTO ConfigMastForBranch (ConfigMastForBranchID, ConfigMastID, LocID, DtValue) VALUES ('" + TestDb.NewId() + "', '" + config + "', '" + loc + "', '2040-02-02')");
            Assert.Equal(new DateTime(2040, 2, 2), configMastDB.getAcConfigDByAcMastIDForBranch(config, account, "#ADMIN", loc));
            // the super group's row for every user comes before the branch's own value
            TestDb.Execute("INSERT INTO UserConfigForBranch (UserConfigForBranchID, ConfigMastID, LocID, AcSuperID, DtValue) VALUES ('" + TestDb.NewId() + "', '" + config + "', '" + loc + "', 'SUP', '2040-03-03')");
            Assert.Equal(new DateTime(2040, 3, 3), configMastDB.getAcConfigDByAcMastIDForBranch(config, account, "#ADMIN", loc));
            // An account-level branch row, stamped with an EDT, outranks the super group row and
            // gives 2041-03-03.
            TestDb.Execute("INSERT INTO UserConfigForBranch (UserConfigForBranchID, ConfigMastID, LocID, AcMastID, DtValue, EDT) VALUES ('" + TestDb.NewId() + "', '" + config + "', '" + loc + "', '" + account + "', '2041-03-03', localtimestamp)");
            Assert.Equal(new DateTime(2041, 3, 3), configMastDB.getAcConfigDByAcMastIDForBranch(config, account, "#ADMIN", loc));

            // A UserConfig row keyed on ConfigLocID serves getAcConfigNByLocID. It gives 8 for
            // that location, and the master's 2 for "#L1", which has no row for this config.
            ValueRow(config, "ConfigLocID=" + loc, 8);
            Assert.Equal(8, configMastDB.getAcConfigNByLocID(config, loc));
            Assert.Equal(2, configMastDB.getAcConfigNByLocID(config, "#L1"));
        }

        [Fact]
        public void TheProcedurePicksTheMostSpecificValue()
        {
            string loc = TestDb.NewId(), account = TestDb.NewId(), rule = TestDb.NewId();
            // The master holds 1 and "master". Rows are then added for one account (2), one
            // location (3) and one rule set (4).
            string config = SaveConfig("Rate " + loc, 1, null, 2, "master");
            ValueRow(config, "AcMastID=" + account, 2, "account");
            ValueRow(config, "ConfigLocID=" + loc, 3, "location");
            ValueRow(config, "RuleSetID=" + rule, 4, "rule");

            // Given both the account and the location, the location row wins and gives 3.
            Assert.Equal(3, configMastDB.getConfigNByParameter(config, "#ADMIN", account, null, null, loc, null, null));
            // With a location that has no row for this config, plus "2031-01-01" as the ninth
            // argument, the account row's 2 is picked.
            Assert.Equal(2, configMastDB.getConfigNByParameter(config, "#ADMIN", account, null, null, "#L1", null, null, "2031-01-01"));
            // Only the rule set id is given, as the eighth argument, so the rule set row's "rule"
            // is returned.
            Assert.Equal("rule", configMastDB.getConfigSByParameter(config, "#ADMIN", null, null, null, null, null, rule));
            // With no keys at all, the master's DtValue is returned.
            Assert.Equal(new DateTime(2030, 1, 1), configMastDB.getConfigDByParameter(config, "#ADMIN", null, null, null, null, null, null));
            // An unknown account, queried on an open connection, falls back to the master's 1.
            using (IDbConnection cn = new DataBase(TestDb.Login).GetConnection())
                Assert.Equal(1, configMastDB.getConfigNByParameter(config, "#ADMIN", TestDb.NewId(), null, null, null, null, null, null, cn));
            // getConfigByParams takes the user and the location from the LoginModel, and its
            // ActiveLocId finds the location row.
            Assert.Equal("location", configMastDB.getConfigByParams(config, null, null, null, null, null, new LoginModel { UserId = "#ADMIN", ActiveLocId = loc }).Tables[0].Rows[0]["CharValue"]);
        }

        [Fact]
        public void ConfigOptionsAreReadByConfigAndByCode()
        {
            // This config is new and has no options yet, so fillConfigSub only brings back an
            // empty ConfigSub table to add rows to.
            string config = SaveConfig("Options " + TestDb.NewId(), 0);
            DataSet ds = new DataSet();
            new UserConfigDB(TestDb.Login).fillConfigSub(ds, config);
            string first = TestDb.NewId();
            // Rows.Add below gives only five values, so R and T default to 0 rather than being
            // left empty.
            ds.Tables["ConfigSub"].Columns["R"].DefaultValue = ds.Tables["ConfigSub"].Columns["T"].DefaultValue = 0;
            // B is added before A, so the reload at the end shows that its order comes from a
            // sort.
            ds.Tables["ConfigSub"].Rows.Add(TestDb.NewId(), config, "B", "second", 2);
            ds.Tables["ConfigSub"].Rows.Add(first, config, "A", "first", 1);
            Assert.True(new UserConfigDB(TestDb.Login).postConfigSub(ds, EntryEnum.Insert));

            Assert.Equal(2, configMastDB.getConfigSubListByConfigMastId(config).Tables[0].Rows.Count);
            // One overload looks up by option id, the other by config id and code.
            Assert.Equal("first", configMastDB.getConfigSubCValue(first));
            Assert.Equal("second", configMastDB.getConfigSubCValue(config, "B"));
            // An unknown code gives string.Empty, not null.
            Assert.Equal(string.Empty, configMastDB.getConfigSubCValue(config, "Z"));
            DataSet sub = new DataSet();
            new UserConfigDB(TestDb.Login).fillConfigSub(sub, config);
            Assert.Equal(new object[] { "A", "B" }, sub.Tables["ConfigSub"].Rows.Cast<DataRow>().Select(r => r["ConfigCode"]).ToArray());
        }
    }

    /// <summary>
    /// Checks saving configuration categories and reading them back by parent, by condition and by
    /// id.
    /// </summary>
    [Collection("db")]
    public class ConfigCatDBTests
    {
        /// <summary>
        /// Saves one category row holding the id, the name, a short 2 and the parent id, posted
        /// with EntryEnum.Add, and returns the new id.
        /// </summary>
        internal static string SaveCategory(string name, string parentId)
        {
            ConfigCategoryDS ds = new ConfigCategoryDS();
            string id = TestDb.NewId();
            DataRow row = ds.Tables["ConfigCategory"].Rows.Add(id, name, (short)2, parentId);
            Assert.True(new ConfigCatDB(TestDb.Login).post(ds, EntryEnum.Add));
            return id;
        }

        [Fact]
        public void SavedCategoriesAreListedUnderTheirParentAndLoadedById()
        {
            // A fresh parent id limits the count to the two categories made here.
            string parent = TestDb.NewId();
            string tax = SaveCategory("Tax", parent);
            string stock = SaveCategory("Stock", parent);
            ConfigCatDB configCatDB = new ConfigCatDB(TestDb.Login);

            Assert.Equal(2, configCatDB.getByParentID(parent).Tables[0].Rows.Count);
            // With 1 as the second argument, none of these rows are returned.
            Assert.Empty(configCatDB.getByParentID(parent, 1).Tables[0].Rows);
            Assert.Equal("Stock", configCatDB.getListByCondi("ConfigCategory.ConfigCategoryId = '" + stock + "'").Tables[0].Rows[0]["Name"]);
            ConfigCategoryDS ds = new ConfigCategoryDS();
            configCatDB.fillByID(ds, tax);
            Assert.Equal(parent, ds.Tables["ConfigCategory"].Rows[0]["ParentId"]);
            // fillByID is expected to load the TNo assigned on save, which begins with "A".
            Assert.StartsWith("A", ds.Tables["ConfigCategory"].Rows[0]["TNo"].ToString());
        }
    }

    /// <summary>
    /// Covers rule sets with their per-config values, and saving config masters either directly or
    /// in entry mode.
    /// </summary>
    [Collection("db")]
    public class ConfigRuleDBTests
    {
        private readonly ConfigRuleDB configRuleDB = new ConfigRuleDB(TestDb.Login);

        /// <summary>
        /// Saves a rule set and one UserConfig value for configId in a single post with
        /// EntryEnum.ADD. The third value in the UserConfig row ties it to the new rule set.
        /// </summary>
        private static string SaveRuleSet(string name, string configId, decimal value)
        {
            ConfigRuleDS ds = new ConfigRuleDS();
            string id = TestDb.NewId();
            ds.Tables["RuleSet"].Rows.Add(id, name);
            DataRow uc = ds.Tables["UserConfig"].Rows.Add(TestDb.NewId(), configId, id);
            uc["NumValue"] = value;
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "RuleSet");
            Assert.True(new ConfigRuleDB(TestDb.Login).post(ds, EntryEnum.ADD));
            return id;
        }

        [Fact]
        public void ARuleSetIsSavedWithItsValuesAndLoadedWithEveryConfig()
        {
            string config = ConfigMastDBTests.SaveConfig("Rule config " + TestDb.NewId(), 10);
            // The master is given ConfigType 'RT', the type passed to fillAllByID below, so that
            // it appears in the lists that call loads.
            TestDb.Execute("UPDATE ConfigMast SET ConfigType = 'RT', ConfigNo = 1 WHERE ConfigMastID = '" + config + "'");
            string name = "Strict " + TestDb.NewId();
            // The rule set stores 20, against the master's 10.
            string rule = SaveRuleSet(name, config, 20);

            ConfigRuleDS ds = new ConfigRuleDS();
            configRuleDB.fillByID(ds, rule);
            Assert.Equal(20m, ds.Tables["UserConfig"].Rows[0]["NumValue"]);
            Assert.Equal(name, ds.Tables["LogMast"].Rows[0]["LogDesc"]);
            Assert.Equal(rule, configRuleDB.getByRuleName(name));
            Assert.Single(configRuleDB.getRuleSetListByCondi("RuleSet.RuleSetID = '" + rule + "'", "RuleSetName").Tables[0].Rows);

            DataSet all = new DataSet();
            // fillAllByID fills a ConfigAll table with this rule set's values, as well as a
            // ConfigMast table.
            configRuleDB.fillAllByID(all, rule, "RT");
            DataRow value = all.Tables["ConfigAll"].Select("ConfigMastID = '" + config + "'")[0];
            Assert.Equal(20m, value["NumValue"]);
            Assert.Contains(all.Tables["ConfigMast"].Rows.Cast<DataRow>(), r => (string)r["ConfigMastID"] == config);

            // The nested initializer sets ruleSetId on the UserModel that the LoginModel already
            // holds. A login in the rule set reads its 20, while the default login reads the
            // master's 10.
            ConfigRuleDB asFollower = new ConfigRuleDB(new LoginModel { UserId = "#ADMIN", UserModel = { ruleSetId = rule } });
            Assert.Equal(20m, asFollower.getConfigAllByConfigMastId(config).Tables[0].Rows[0]["NumValue"]);
            Assert.Equal(10m, configRuleDB.getConfigAllByConfigMastId(config).Tables[0].Rows[0]["NumValue"]);
        }

        [Fact]
        public void ConfigMastersAreSavedDirectlyOrProposedInEntryMode()
        {
            // The first six characters of a fresh id tag both masters through SoftwareIdList, so
            // the filtered list is limited to masters carrying that tag.
            string soft = TestDb.NewId().Substring(0, 6);
            ConfigMastDS plain = new ConfigMastDS(), proposed = new ConfigMastDS();
            string plainId = TestDb.NewId(), proposedId = TestDb.NewId();
            plain.Tables["ConfigMast"].Rows.Add(plainId, "Direct " + soft)["SoftwareIdList"] = soft + ",";
            proposed.Tables["ConfigMast"].Rows.Add(proposedId, "Proposed " + soft)["SoftwareIdList"] = soft + ",";

            Assert.True(configRuleDB.postConfigMast(plain, EntryEnum.Insert));
            // Entry mode 1 stores the master as a proposal: it is left out of the list and is
            // expected to have R set to 10.
            Assert.True(configRuleDB.postConfigMastEntryMode(proposed, EntryEnum.Insert, 1));

            object[] listed = configRuleDB.getConfigMastList(soft).Tables[0].Rows.Cast<DataRow>().Select(r => r["ConfigMastID"]).ToArray();
            Assert.Contains(plainId, listed);
            Assert.DoesNotContain(proposedId, listed);
            Assert.Equal(10, Convert.ToInt32(TestDb.Scalar("SELECT R FROM ConfigMast WHERE ConfigMastID = '" + proposedId + "'")));
            Assert.Contains(configRuleDB.getConfigMastList().Tables[0].Rows.Cast<DataRow>(), r => (string)r["ConfigMastID"] == plainId);
        }

        [Fact]
        public void DetailsFeaturesAndPickListsOfARuleSet()
        {
            // No ConfigMast row is created; the detail and feature rows are inserted directly
            // under fresh ids.
            string config = TestDb.NewId(), rule = TestDb.NewId(), detail = TestDb.NewId();
            TestDb.Execute("INSERT INTO ConfigDet (ConfigDetID, ConfigMastID, Name, ValueType) VALUES ('" + detail + "', '" + config + "', 'Detail', 'D'), ('" + TestDb.NewId() + "', '" + config + "', 'Other', 'N')");
            TestDb.Execute("INSERT INTO FeatureRole (FeatureRoleID, RuleSetId, MastRuleSetId, FeatureName, SoftwareIdList) VALUES ('" + TestDb.NewId() + "', '" + rule + "', '" + rule + "', 'Loans', 'B,'), ('" + TestDb.NewId() + "', '" + rule + "', '" + rule + "', 'Shares', 'C,')");

            Assert.Equal(2, configRuleDB.getConfigMastDetbyID(config).Tables[0].Rows.Count);
            Assert.Equal("D", configRuleDB.getValueTypeByConfigDetID(detail));
            DataSet features = new DataSet();
            // For "B", only the feature whose SoftwareIdList is 'B,' is loaded.
            configRuleDB.fillFeatureRoleByID(features, rule, "B");
            Assert.Equal("Loans", features.Tables["FeatureRole"].Rows.Cast<DataRow>().Single()["FeatureName"]);
            // These pick lists come from existing rows: IntCode 0 then 1, three response types,
            // and S as the first value type.
            Assert.Equal(new object[] { 0, 1 }, configRuleDB.getYesNo().Tables[0].Rows.Cast<DataRow>().Select(r => r["IntCode"]).ToArray());
            Assert.Equal(3, configRuleDB.getResponseType().Tables[0].Rows.Count);
            Assert.Equal("S", configRuleDB.getValueType().Tables[0].Rows[0]["StrCode"]);
        }
    }

    [Collection("db")]
    public class UserConfigDBTests
    {
        private readonly UserConfigDB userConfigDB = new UserConfigDB(TestDb.Login);

        [Fact]
        public void ConfigsAndTheirValuesAreLoadedChangedAndSaved()
        {
            string parent = TestDb.NewId();
            string second = ConfigMastDBTests.SaveConfig("Second " + parent, 2);
            string first = ConfigMastDBTests.SaveConfig("First " + parent, 1);
            // Both masters get the fresh parent id, and ConfigNo 1 and 2 set their order, which is
            // the reverse of the order they were saved in.
            TestDb.Execute("UPDATE ConfigMast SET ParentID = '" + parent + "', ConfigNo = CASE WHEN ConfigMastID = '" + first + "' THEN 1 ELSE 2 END WHERE ConfigMastID IN ('" + first + "', '" + second + "')");
            // This single UserConfig row for first, tied to "#L1", is the row that
            // fillUserConfigByID loads.
            ConfigMastDBTests.ValueRow(first, "ConfigLocID=#L1", 3);

            DataSet ds = new DataSet();
            userConfigDB.fillConfigMast(ds, parent);
            userConfigDB.fillUserConfigByID(ds, first);
            Assert.Equal(new object[] { first, second }, ds.Tables["ConfigMast"].Rows.Cast<DataRow>().Select(r => r["ConfigMastID"]).ToArray());
            // Both tables get their id column as primary key before their rows are changed and
            // posted.
            ds.Tables["ConfigMast"].PrimaryKey = new[] { ds.Tables["ConfigMast"].Columns["ConfigMastID"] };
            ds.Tables["UserConfig"].PrimaryKey = new[] { ds.Tables["UserConfig"].Columns["UserConfigID"] };
            ds.Tables["ConfigMast"].Rows[0]["NumValue"] = 11m;
            ds.Tables["UserConfig"].Rows[0]["NumValue"] = 33m;

            // The master change and the value change are saved in one post. Afterwards a BackLog
            // row is expected whose FactId and FactTblName both read 'ConfigMast'.
            Assert.True(userConfigDB.post(ds, EntryEnum.Modify, "#L1", "01", "#ADMIN"));
            Assert.Equal(11m, TestDb.Scalar("SELECT NumValue FROM ConfigMast WHERE ConfigMastID = '" + first + "'"));
            Assert.Equal(33m, userConfigDB.getUserConfigByConfigMastID(first, null, null).Tables[0].Rows[0]["NumValue"]);
            Assert.Equal("ConfigMast", TestDb.Scalar("SELECT FactTblName FROM BackLog WHERE FactId = 'ConfigMast' ORDER BY EDT DESC LIMIT 1"));

            DataSet all = new DataSet();
            // fillConfigMastALL takes a raw SQL condition.
            userConfigDB.fillConfigMastALL(all, "ParentID = '" + parent + "'");
            Assert.Equal(2, all.Tables["ConfigMast"].Rows.Count);
            DataSet latest = new DataSet();
            // Without a parent filter, fillConfigMast still includes second.
            userConfigDB.fillConfigMast(latest);
            Assert.Contains(latest.Tables["ConfigMast"].Rows.Cast<DataRow>(), r => (string)r["ConfigMastID"] == second);
        }

        [Fact]
        public void TheSmsJobRemembersTheLastEntrySent()
        {
            string job = TestDb.NewId();
            TestDb.Execute("INSERT INTO SMSMast (SMSMastID, Name) VALUES ('" + job + "', 'Balance SMS')");
            // setSMSMailLastEdtTNo is expected to write the number to InnerLTNo and set InnerLEDt
            // on the rows the condition picks.
            userConfigDB.setSMSMailLastEdtTNo("A24001", "SMSMastID = '" + job + "'");
            Assert.Equal("A24001", TestDb.Scalar("SELECT InnerLTNo FROM SMSMast WHERE SMSMastID = '" + job + "' AND InnerLEDt IS NOT NULL"));
            // A condition naming an unknown column makes the database reject the update, which
            // surfaces as DALException.
            Assert.Throws<DALException>(() => userConfigDB.setSMSMailLastEdtTNo("A24002", "NoSuchColumn = 1"));
        }
    }
}
