/*
 * Tests the saving, listing, loading and changing of export maps through InteropDataExportDB, and
 * the trial saves, schema catalogue and module lookups of VersionTestDB. Export maps are built in
 * memory in the table layout that post expects, with a master, its column details and a log row,
 * and then read back through each getter. The VersionTestDB tests create their own tables and
 * rows. They also switch the shared Settings values, restoring them in finally blocks so that
 * later tests see the reset values.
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
    /// Being in the xUnit collection "db" keeps these tests from running in parallel with the other
    /// database tests.
    /// </summary>
    [Collection("db")]
    public class InteropDataExportTests
    {
        private readonly InteropDataExportDB exportDB = new InteropDataExportDB(TestDb.Login);

        /// <summary>
        /// Adds a table with a string primary key, the given columns, and the R, T, PhId, EDT and
        /// TNo columns that every table gets. A ":Int16", ":Int32" or ":DateTime" suffix picks the
        /// column type and is cut from the name; any other column is a string, so "ColOrder:Int32"
        /// becomes an int column ColOrder.
        /// </summary>
        private static DataTable Table(DataSet ds, string name, string key, params string[] columns)
        {
            DataTable dt = ds.Tables.Add(name);
            dt.PrimaryKey = new[] { dt.Columns.Add(key) };
            foreach (string column in columns.Concat(new[] { "R:Int16", "T:Int16", "PhId", "EDT:DateTime", "TNo" }))
                dt.Columns.Add(column.Split(':')[0], column.EndsWith(":Int16") ? typeof(short) : column.EndsWith(":Int32") ? typeof(int) : column.EndsWith(":DateTime") ? typeof(DateTime) : typeof(string));
            // R and T default to (short)0, so rows added with fewer values still fill them.
            dt.Columns["R"].DefaultValue = dt.Columns["T"].DefaultValue = (short)0;
            return dt;
        }

        /// <summary>An export map and its columns, in the layout the business layer saves it; saved when tNo is given.</summary>
        internal static DataSet ExportMap(string name, string tNo, params string[] columns)
        {
            DataSet ds = new DataSet();
            string id = TestDb.NewId();
            Table(ds, "IntExportMast", "IntExportMastId", "Name", "mid", "LocId", "uid", "BID").Rows.Add(id, name);
            DataTable det = Table(ds, "IntExportDet", "IntExportDetId", "IntExportMastId", "ColName", "ColOrder:Int32");
            // ColOrder counts down: for Account, Amount, Date the orders are 3, 2, 1, which is why
            // the saved list comes back in reverse.
            for (int i = 0; i < columns.Length; i++)
                det.Rows.Add(id + "_" + i, id, columns[i], columns.Length - i);
            // The log row points at the master through FactTableId and FactTblName, and its
            // LogDesc is left empty.
            Table(ds, "LogMast", "LogMastId", "FactTableId", "FactTblName", "LogDesc", "mid", "LocId", "uid", "BID").Rows.Add(TestDb.NewId(), id, "IntExportMast");
            ds.Tables["IntExportMast"].Rows[0]["TNo"] = tNo;
            // An empty string still posts, which is how the refusal below is reached; only null
            // skips the save.
            if (tNo != null)
                new InteropDataExportDB(TestDb.Login).post(ds, EntryEnum.Insert);
            return ds;
        }

        [Fact]
        public void AnExportMapIsSavedListedAndLoadedWithItsColumnsInOrder()
        {
            DataSet saved = ExportMap("Tally ledgers", TranDB.getTranNo(TestDb.Login), "Account", "Amount", "Date");
            string id = saved.Tables["IntExportMast"].Rows[0]["IntExportMastId"].ToString();

            Assert.Equal("Tally ledgers", exportDB.getExportMasterList().Tables[0].Select("IntExportMastID = '" + id + "'")[0]["Name"]);
            // The details come back ordered by ColOrder, so Date (1), Amount (2), Account (3).
            Assert.Equal(new[] { "Date", "Amount", "Account" }, exportDB.getExportMapDetList(id).Tables[0].Rows.Cast<DataRow>().Select(r => r["ColName"].ToString()));
            Assert.Equal("Tally ledgers", exportDB.getExportMasterListByID(id).Tables[0].Rows[0]["Name"]);

            // An unsaved map gives the same table layout. Clear removes its rows but keeps the
            // schema, so fillByID fills it from the database.
            DataSet loaded = ExportMap("", null);
            loaded.Clear();
            exportDB.fillByID(loaded, id);
            Assert.Equal(3, loaded.Tables["IntExportDet"].Rows.Count);
            // ExportMap left LogDesc empty, yet it comes back as the map name.
            Assert.Equal("Tally ledgers", loaded.Tables["LogMast"].Rows[0]["LogDesc"]);

            loaded.Tables["IntExportMast"].Rows[0]["Name"] = "Tally vouchers";
            Assert.True(exportDB.post(loaded, EntryEnum.Modify));
            // After a modify, the log description follows the new name, while the BackLog row of
            // the map still holds XML containing the old name.
            Assert.Equal("Tally vouchers", TestDb.Scalar("SELECT LogDesc FROM LogMast WHERE FactTableId = '" + id + "'"));
            Assert.Contains("Tally ledgers", (string)TestDb.Scalar("SELECT xmlDs FROM BackLog WHERE FactId = '" + id + "'"));

            // a map without its transaction number is refused
            Exception refused = Assert.ThrowsAny<Exception>(() => ExportMap("No number", ""));
            Assert.Contains("Transaction No.(TNO) is not filled", refused.Message);
        }
    }

    [Collection("db")]
    public class VersionTestTests
    {
        private readonly VersionTestDB versionTestDB = new VersionTestDB(TestDb.Login);

        /// <summary>
        /// Reads the first column of each row in lower case, because the catalogue may return names
        /// in a different case from the one used in the code.
        /// </summary>
        private static string[] Names(DataSet ds)
        {
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString().ToLowerInvariant()).ToArray();
        }

        [Fact]
        public void ATrialSaveChecksTheDataSetAndKeepsNothing()
        {
            HolidayMDS ds = HolidayMDBTests.NewHoliday(new DateTime(2097, 1, 1), new DateTime(2097, 1, 2), "#L1", 0);
            string id = ds.Tables["HoliDayMast"].Rows[0]["HoliDayMastID"].ToString();
            Assert.True(versionTestDB.insertAndTestDataSet(ds));
            // The trial save returns true but leaves no row behind.
            Assert.Null(TestDb.Scalar("SELECT HoliDayMastID FROM HoliDayMast WHERE HoliDayMastID = '" + id + "'"));

            HolidayMDS wrong = HolidayMDBTests.NewHoliday(new DateTime(2097, 1, 1), new DateTime(2097, 1, 2), "#L1", 0);
            // Renaming the table points the save at a table that does not exist, and the failure
            // surfaces as a DALException tagged "[Updatefailure]".
            wrong.Tables["HoliDayMast"].TableName = "NoSuchTable";
            DALException error = Assert.Throws<DALException>(() => versionTestDB.insertAndTestDataSet(wrong));
            Assert.Contains("[Updatefailure]", error.Message);
        }

        [Fact]
        public void TheSchemaCatalogueListsTablesViewsAndForBranchTables()
        {
            TestDb.Execute("CREATE TABLE IF NOT EXISTS ItemForBranch (ItemForBranchId citext PRIMARY KEY, Name citext, EDT timestamp)");
            // Giving ItemForBranch.EDT a description is what keeps itemforbranch out of the
            // invalid-EDT list, while holidaymast stays in it.
            TestDb.Execute("COMMENT ON COLUMN ItemForBranch.EDT IS 'entry date'");

            Assert.Contains("holidaymast", Names(versionTestDB.getDBTableList()));
            Assert.Contains("holidaymast", Names(versionTestDB.getTableList()));
            Assert.Contains("fieldlist", Names(versionTestDB.getAllViewList()));
            Assert.Contains("holidaymast", Names(versionTestDB.getInvalidEDTDescTableList()));
            Assert.DoesNotContain("itemforbranch", Names(versionTestDB.getInvalidEDTDescTableList()));
            Assert.Contains("itemforbranch", Names(versionTestDB.getForBranchTableList()));
            // The source table keeps the columns in the order they were declared in CREATE TABLE.
            Assert.Equal(new[] { "itemforbranchid", "name", "edt" }, versionTestDB.getForBranchSourceTable("ItemForBranch").Tables[0].Columns.Cast<DataColumn>().Select(c => c.ColumnName.ToLowerInvariant()));
            Assert.Empty(versionTestDB.getForBranchTable("ItemForBranch").Tables[0].Rows);

            // The primary-key lookup is run with the function prefix "dbo.", and the finally block
            // resets it to "" even when an assertion fails.
            Settings.dbFuncPfix = "dbo.";
            try
            {
                // In PostgreSQL a primary key created without a name is named table_pkey, here
                // holidaymast_pkey; an unknown table gives an empty string.
                Assert.Equal("holidaymast_pkey", versionTestDB.getPrimaryKeyCONSTRAINT_NAME("HoliDayMast"));
                Assert.Equal(string.Empty, versionTestDB.getPrimaryKeyCONSTRAINT_NAME("NoSuchTable"));
            }
            finally
            {
                Settings.dbFuncPfix = "";
            }
        }

        [Fact]
        public void TheModulesAreThoseOfThisSoftwareAndOfEverySoftware()
        {
            string ours = TestDb.NewId(), every = TestDb.NewId(), other = TestDb.NewId();
            // Three modules: one for software B, one with no SoftwareId, and one for software Z.
            TestDb.Execute("INSERT INTO SoftwareModule (SoftwareModuleId, RefDsClassName, SoftwareId) VALUES ('" + ours + "', 'Common.HolidayMDS', 'B'), ('" + every + "', 'Common.LocDS', NULL), ('" + other + "', 'Common.VoucherDS', 'Z')");
            Settings.softwareInfo.softwareId = "B";
            try
            {
                DataTable modules = versionTestDB.getSoftDsModulesAsPerSoftwareID().Tables[0];
                Assert.Equal("Common.HolidayMDS", modules.Select("SoftwareModuleId = '" + ours + "'")[0]["RefDsClassName"]);
                Assert.Single(modules.Select("SoftwareModuleId = '" + every + "'"));
                // With softwareId set to B, the list holds B's module and the one with a NULL
                // SoftwareId, but not Z's.
                Assert.Empty(modules.Select("SoftwareModuleId = '" + other + "'"));
            }
            finally
            {
                Settings.softwareInfo.softwareId = null;
            }
        }
    }
}
