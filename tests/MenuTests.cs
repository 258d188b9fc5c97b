/*
 * Tests the menu, package and favourite data-access classes against the shared test database. The
 * tests save their own rows under fresh ids from TestDb.NewId, read them back through the class
 * under test, and assert on counts, order and values. SaveDesign writes one edition with a group
 * and an item under it, and the menu, package and designer-listing tests reuse it, so their
 * expected rows come from it. The run-time menu test copies MenuItem aside before clearing it and
 * puts back missing rows in a finally block. It also swaps Settings.softwareInfo.softwareId for
 * two lookups and then restores it.
 */
using System;
using System.Data;
using System.Linq;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>
    /// The "db" collection makes xUnit run these classes one after another instead of in parallel.
    /// That matters because they share one database and one test empties MenuItem for a while.
    /// </summary>
    [Collection("db")]
    public class MenuMastDBTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own MenuMastDB
        /// on TestDb.Login.
        /// </summary>
        private readonly MenuMastDB menuMastDB = new MenuMastDB(TestDb.Login);

        /// <summary>A new edition and its designed menu: a group and an item under it (opening a form), saved as the designer saves it.</summary>
        internal static MenuDesignerItemDS SaveDesign(out string software, out string group, out string item)
        {
            MenuDesignerItemDS ds = new MenuDesignerItemDS();
            // Needs NewId to be at least ten characters, or Substring throws. Group and item ids
            // are the edition id plus one letter, e.g. "abcdefghij", "abcdefghijG" and
            // "abcdefghijI".
            software = TestDb.NewId().Substring(0, 10);
            group = software + "G";
            item = software + "I";
            // Positional values fill the table's columns in order: id, then name. Later lookups
            // find the edition by the name "Edition " + id.
            ds.Tables["Software"].Rows.Add(software, "Edition " + software);
            DataTable items = ds.Tables["MenuDesignerItem"];
            // A null parent makes this the top-level row; the item row below passes the group id
            // in that position, which places it under the group.
            DataRow g = items.Rows.Add(group, software, "Masters", "#ADMIN", null);
            g["Type"] = 1; g["PrintOrder"] = 2; g["RightsFor"] = "M"; g["SlNo"] = 1;
            DataRow i = items.Rows.Add(item, software, "Party master", "#ADMIN", group);
            // The item gets the lower PrintOrder (1 against the group's 2), and the listing
            // assertions expect the item before the group.
            i["Type"] = 2; i["PrintOrder"] = 1; i["RightsFor"] = "M"; i["FormId"] = "WinUI.Party" + software; i["FormType"] = 1; i["SlNo"] = 2;
            // Sets all seven right columns to 1 on both rows.
            foreach (DataRow row in items.Rows)
                foreach (string right in new[] { "MISelect", "MIDelete", "MIInsert", "MIModify", "MIPrint", "MIViewAdv", "MIPost" })
                    row[right] = 1;
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), software, "Software");
            // SaveDesign is static, so it posts through its own MenuMastDB rather than a test
            // instance.
            new MenuMastDB(TestDb.Login).post(ds, EntryEnum.Insert);
            return ds;
        }

        [Fact]
        public void ADesignedMenuIsSavedWithANewNumberLoadedAndListed()
        {
            // A count taken before saving, because other tests leave menus in the shared database;
            // the check afterwards expects exactly two more.
            int before = menuMastDB.getTotMenus();
            string software, group, item;
            SaveDesign(out software, out group, out item);

            MenuDesignerItemDS ds = new MenuDesignerItemDS();
            menuMastDB.fillByID(ds, software);
            Assert.Equal(2, ds.Tables["MenuDesignerItem"].Rows.Count);
            // SaveDesign never sets TNo, so the post must assign it, and the test expects it to
            // start with "A".
            Assert.StartsWith("A", ds.Tables["Software"].Rows[0]["TNo"].ToString());
            Assert.Equal("Edition " + software, ds.Tables["LogMast"].Rows[0]["LogDesc"]);
            Assert.Equal(before + 2, menuMastDB.getTotMenus());
            Assert.Equal(new[] { item, group }, menuMastDB.getDesignerMenuItemByAppUserID("#ADMIN", "M", software).Tables[0].Rows.Cast<DataRow>().Select(r => r["MenuItemID"]).ToArray());
            // Without the rights and edition arguments the call returns rows of all editions, and
            // the test expects only one row for this edition, against two from the filtered call
            // above.
            Assert.Single(menuMastDB.getDesignerMenuItemByAppUserID("#ADMIN").Tables[0].Select("SoftwareID = '" + software + "'"));
            Assert.Equal("Party master", menuMastDB.getMenuDesignerByMenuItemId(item).Tables[0].Rows[0]["MenuName"]);
            // The condition is a raw SQL fragment with a table-qualified column, and the call
            // returns the FormId of the item row.
            Assert.Equal("WinUI.Party" + software, menuMastDB.getSwMenuEntityByCondi("MenuDesignerItem.SoftwareId = '" + software + "' AND Type = 2"));
            Assert.Equal(8, menuMastDB.getDesignerMenuItems().Rows.Count);

            // Posts a run-time menu directly through postMenu, apart from the designer tables,
            // under a full-length id.
            MenuItemDS menu = new MenuItemDS();
            string other = TestDb.NewId();
            menu.Tables["Software"].Rows.Add(other, "Run-time edition");
            // Rows.Add returns the new row, so PrintOrder is set in the same statement.
            menu.Tables["MenuItem"].Rows.Add(other + "M", other, "Reports")["PrintOrder"] = 1;
            menu.Tables["LogMast"].Rows.Add(TestDb.NewId(), other, "Software");
            Assert.True(menuMastDB.postMenu(menu, EntryEnum.Insert));
            MenuItemDS loaded = new MenuItemDS();
            menuMastDB.fillMenuByID(loaded, other);
            Assert.Equal("Reports", loaded.Tables["MenuItem"].Rows[0]["MenuName"]);
            Assert.Equal(other, loaded.Tables["LogMast"].Rows[0]["LogDesc"]);
        }

        [Fact]
        public void TheRunTimeMenuIsRebuiltFromTheDesignAndLookedUp()
        {
            string software, group, item;
            SaveDesign(out software, out group, out item);
            // the clearing empties MenuItem: the other tests' items are put back afterwards
            TestDb.Execute("DROP TABLE IF EXISTS MenuItemKept; CREATE TABLE MenuItemKept AS SELECT * FROM MenuItem");
            try
            {
                menuMastDB.clearRowsFromMenuItem();
                Assert.Equal(0, TestDb.Scalar("SELECT COUNT(*) FROM MenuItem"));
                // Rebuilds MenuItem from the designer rows, including the ones SaveDesign just
                // wrote.
                menuMastDB.setMenuItemfromDesigner();
            }
            finally
            {
                // Puts back only rows whose ids are now absent, so rows the rebuild recreated are
                // not duplicated. Being in finally, it runs even when an assertion fails.
                TestDb.Execute("INSERT INTO MenuItem SELECT * FROM MenuItemKept k WHERE NOT EXISTS (SELECT 1 FROM MenuItem m WHERE m.MenuItemID = k.MenuItemID); DROP TABLE MenuItemKept");
            }

            Assert.Equal("Party master", menuMastDB.getByMenuItemId(item).Tables[0].Rows[0]["MenuName"]);
            Assert.Equal("WinUI.Party" + software, menuMastDB.getClassName(item));
            Assert.Equal("WinUI.Party" + software, menuMastDB.getFormIDByMenuItemId(item));
            Assert.Equal("Masters", menuMastDB.getMenuParentName(item));
            // A top-level group has no parent, and the expected result is an empty string, not
            // null.
            Assert.Equal(string.Empty, menuMastDB.getMenuParentName(group));
            Assert.Equal(2, menuMastDB.getMenuItemByAppUserID("#ADMIN").Tables[0].Select("SoftwareId = '" + software + "'").Length);
            // The previous edition is kept so the finally block can restore it for later tests.
            string edition = Settings.softwareInfo.softwareId;
            Settings.softwareInfo.softwareId = software;
            try
            {
                Assert.Equal(item, menuMastDB.getMenuItemIdByFormID("WinUI.Party" + software, "MenuItem.Type = 2"));
                // 1 is the FormType that SaveDesign gave the item.
                Assert.Equal(1, menuMastDB.getFormTypeByMenuItemID(item));
            }
            finally
            {
                Settings.softwareInfo.softwareId = edition;
            }
        }

        [Fact]
        public void TheEditionsAndPickListsAreListed()
        {
            string software, group, item;
            SaveDesign(out software, out group, out item);
            Assert.Equal(software, menuMastDB.getBySoftwareName("Edition " + software));
            Assert.Single(menuMastDB.getSoftwareDet().Tables[0].Select("SoftwareID = '" + software + "'"));
            // The listing combines id and name with a dash, e.g. "abcdefghij-Edition abcdefghij".
            Assert.Equal(software + "-Edition " + software, menuMastDB.getSoftwareList().Tables[0].Select("SoftwareId = '" + software + "'")[0]["SoftwareName"]);
            string name = UserDBTests.NewName();
            // SaveUser returns the new user's id, which the lookup by name must give back.
            Assert.Equal(UserDBTests.SaveUser(name), menuMastDB.getByUserName(name));

            // These pick lists are fixed rows that the tests never write, so their order is
            // asserted exactly.
            Assert.Equal(new[] { "NO", "YES", "DENY" }, names(menuMastDB.getYesNoDeny()));
            Assert.Equal(new[] { "NO", "YES" }, names(menuMastDB.getYesNo()));
            Assert.Equal(new[] { "M", "S" }, menuMastDB.getRightsFor().Tables[0].Rows.Cast<DataRow>().Select(r => r["StrCode"].ToString()).ToArray());
            Assert.Equal(3, menuMastDB.getAuthenModule().Tables[0].Rows.Count);
            Assert.Equal(3, menuMastDB.getFormType().Tables[0].Rows.Count);
            Assert.Equal(new[] { "GROUP", "ITEM" }, names(menuMastDB.getMenuItemType()));
        }

        /// <summary>
        /// Reads PLCodeName from every row of the first table, keeping row order.
        /// </summary>
        private static string[] names(DataSet ds)
        {
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r["PLCodeName"].ToString()).ToArray();
        }
    }

    [Collection("db")]
    public class MenuPakageDBTests
    {
        private readonly MenuPakageDB menuPakageDB = new MenuPakageDB(TestDb.Login);

        internal static string SavePakage(string name)
        {
            MenuPakageDS ds = new MenuPakageDS();
            string id = TestDb.NewId();
            // Rows.Add returns the row, so its mid is set in the same statement.
            ds.Tables["PakageMast"].Rows.Add(id, name)["mid"] = "#MIPAKAGE";
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "PakageMast");
            new MenuPakageDB(TestDb.Login).post(ds, EntryEnum.Insert);
            return id;
        }

        [Fact]
        public void ASavedPakageIsLoadedAndFoundByName()
        {
            string name = "Pakage " + TestDb.NewId();
            // The second name extends the first, so the LIKE prefix below matches both. Sorted by
            // Name, the shorter one comes first: id, then other.
            string id = SavePakage(name), other = SavePakage(name + " plus");

            MenuPakageDS ds = new MenuPakageDS();
            menuPakageDB.fillByID(ds, id);
            Assert.Equal(name, ds.Tables["LogMast"].Rows[0]["LogDesc"]);
            Assert.Equal(id, menuPakageDB.getByPakageName(name));
            Assert.Equal(new object[] { id, other }, menuPakageDB.getPakageListByCondi("PakageMast.Name LIKE '" + name + "%'", "PakageMast.Name").Tables[0].Rows.Cast<DataRow>().Select(r => r["PakageMastId"]).ToArray());
            Assert.Equal("#MIPAKAGE", menuPakageDB.getentityproperty(other).Tables[0].Rows[0]["mid"]);

            // Renames the loaded package and posts it as Modify. Afterwards the old name must find
            // nothing (null) and the new name must find the same id.
            ds.Tables["PakageMast"].Rows[0]["Name"] = name + " basic";
            Assert.True(menuPakageDB.post(ds, EntryEnum.Modify));
            Assert.Equal(id, menuPakageDB.getByPakageName(name + " basic"));
            Assert.Null(menuPakageDB.getByPakageName(name));
        }

        [Fact]
        public void APakageIsSavedAndReadThroughAGivenConnectionString()
        {
            // Reads the "DefaultDB" connection string from the configuration file and uses the
            // overloads that take one.
            string cs = System.Configuration.ConfigurationManager.ConnectionStrings["DefaultDB"].ConnectionString, name = "Pakage " + TestDb.NewId(), id = TestDb.NewId();
            MenuPakageDS ds = new MenuPakageDS();
            ds.Tables["PakageMast"].Rows.Add(id, name);
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "PakageMast");

            Assert.True(menuPakageDB.post(ds, EntryEnum.Insert, cs));
            Assert.Equal(id, menuPakageDB.getByPakageName(name, cs));
            MenuPakageDS loaded = new MenuPakageDS();
            menuPakageDB.fillByID(loaded, id, cs);
            Assert.Equal(name, loaded.Tables["PakageMast"].Rows[0]["Name"]);
        }

        [Fact]
        public void ThePakageScreenListsTheDesignedMenuItems()
        {
            string software, group, item;
            MenuMastDBTests.SaveDesign(out software, out group, out item);
            // The package class has its own designer listing, and the test expects the same
            // item-then-group order as MenuMastDB.
            Assert.Equal(new[] { item, group }, menuPakageDB.getDesignerMenuItemByAppUserID("#ADMIN", software).Tables[0].Rows.Cast<DataRow>().Select(r => r["MenuItemID"]).ToArray());
        }
    }

    [Collection("db")]
    public class FavoriteDBTests
    {
        private readonly FavoriteDB favoriteDB = new FavoriteDB(TestDb.Login);

        [Fact]
        public void AUsersFavouritesAreSavedListedForHisEditionAndRemoved()
        {
            // m supplies a user, an edition and two menu item ids used below.
            MenuRights m = MenuRights.Make();
            // stray is a fresh id with no menu item behind it; other is a fresh user id with no
            // favourites.
            string stray = TestDb.NewId(), other = TestDb.NewId();
            // Loading a user who has no favourites still yields the Favorite table, which gives
            // the new rows their columns.
            DataSet ds = favoriteDB.fillByID(new DataSet(), m.User);
            string tno = TranDB.getTranNo(TestDb.Login);
            foreach (string menuItemId in new[] { m.Purchase, m.Sales, stray })
            {
                DataRow row = ds.Tables["Favorite"].NewRow();
                // Favourite ids are the menu item id plus "F", so later lookups can expect m.Sales
                // + "F".
                row["FavoriteId"] = menuItemId + "F";
                row["MenuItemId"] = menuItemId;
                row["AppUserId"] = m.User;
                // Counting rows before each Add gives PrintOrder 1, 2 and 3.
                row["PrintOrder"] = ds.Tables["Favorite"].Rows.Count + 1;
                row["TNo"] = tno;
                row["R"] = row["T"] = 0;
                ds.Tables["Favorite"].Rows.Add(row);
            }
            Assert.True(favoriteDB.post(ds, EntryEnum.Insert));

            // All three rows are saved, but the listing for the user and edition is expected to
            // leave out stray.
            Assert.Equal(new[] { m.Purchase, m.Sales }, favoriteDB.getFavoriteByappUserID(m.User, m.Software).Tables["Favorite"].Rows.Cast<DataRow>().Select(r => r["MenuItemId"]).ToArray());
            Assert.Equal(m.Sales + "F", favoriteDB.getByMenuItemId(m.Sales));
            Assert.Equal(m.Sales + "F", favoriteDB.getFavoriteMenuIsExist(m.Sales, m.User));
            // For a user without the favourite the result is an empty string, whereas the lookup
            // of a removed favourite below gives null.
            Assert.Equal(string.Empty, favoriteDB.getFavoriteMenuIsExist(m.Sales, other));

            DataSet saved = favoriteDB.fillByID(new DataSet(), m.User);
            Assert.Equal(3, saved.Tables["Favorite"].Rows.Count);
            // Delete only marks the row as Deleted; the Modify post must carry that to the
            // database. The test relies on the third loaded row being stray, which the final null
            // lookup confirms.
            saved.Tables["Favorite"].Rows[2].Delete();
            Assert.True(favoriteDB.post(saved, EntryEnum.Modify));
            Assert.Equal(2, favoriteDB.fillByID(new DataSet(), m.User).Tables["Favorite"].Rows.Count);
            Assert.Null(favoriteDB.getByMenuItemId(stray));
        }
    }
}
