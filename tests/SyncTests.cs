/*
 * Exercises the branch side of head-office synchronisation through VPN_HelperDB, DataBase,
 * DataForHoDB and IntegStatusDB, against a head-office service that the HeadOffice class fixture
 * opens in this process. The fixture stores the service address in the configuration table and
 * reads it back through getVPN_URL into the static Settings.companyInfo.VPN_URL. It then opens the
 * host at that address, so the remote calls in these tests reach it. xUnit builds the fixture once
 * for SyncTests and disposes it after the last test. The tests change static Settings such as
 * IsVPNUpdate and ActivePHID and restore them in finally blocks, which is why they run in the
 * serial "db" collection.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Common;
using DataAccess;
using HeadOfficeService;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>
    /// The head-office service stand-in, opened on this machine for the tests of a class at the address the branch
    /// reads from its configuration ('#CM644' CURL) into Settings.companyInfo.VPN_URL.
    /// </summary>
    public sealed class HeadOffice : IDisposable
    {
        /// <summary>
        /// The constructor writes this value into the configuration, and a later test compares
        /// getVPN_URL with it, so the stored address and the expected one come from the same
        /// constant.
        /// </summary>
        public const string Url = "net.tcp://127.0.0.1:9010/HeadOffice/ConnectionService";
        /// <summary>
        /// Kept only so Dispose can close the service when xUnit disposes the fixture.
        /// </summary>
        private readonly HeadOfficeHost host;

        /// <summary>
        /// The order matters. The address is stored first, then read back through the branch's own
        /// getVPN_URL, and the host is opened at the value read, so the service listens exactly
        /// where the branch code will look for it.
        /// </summary>
        public HeadOffice()
        {
            // The upsert on ConfigSubId lets the fixture run again against a database that already
            // holds the row: the stored address is overwritten instead of the insert failing on
            // the key.
            TestDb.Execute("INSERT INTO ConfigSub (ConfigSubId, ConfigMastId, ConfigCode, AnyValue) VALUES ('#CM644-CURL', '#CM644', 'CURL', '" + Url + "') ON CONFLICT (ConfigSubId) DO UPDATE SET AnyValue = EXCLUDED.AnyValue");
            // Settings is static, so the address set here is what the VPN_HelperDB instances built
            // later in the process read.
            Settings.companyInfo.VPN_URL = new VPN_HelperDB(TestDb.Login).getVPN_URL();
            host = HeadOfficeHost.Open(Settings.companyInfo.VPN_URL);
        }

        public void Dispose()
        {
            host.Dispose();
        }
    }

    /// <summary>
    /// Joins the collection that DbCollection defines with parallelisation off, since these tests
    /// change static Settings that the other database tests also read.
    /// </summary>
    [Collection("db")]
    public class SyncTests : IClassFixture<HeadOffice>
    {
        private readonly VPN_HelperDB vpn = new VPN_HelperDB(TestDb.Login);
        private readonly DataBase db = new DataBase(TestDb.Login);

        /// <summary>
        /// Inserts a LocSec row flagged IsLoc = 1 under a fresh id and returns that id; the tests
        /// use it as a branch for the head-office routines to check or distribute to.
        /// </summary>
        private static string Branch(string name)
        {
            string id = TestDb.NewId();
            TestDb.Execute("INSERT INTO LocSec (LocSecId, Name, AcActId, IsLoc, BrPfix) VALUES ('" + id + "', '" + name + "', '#BRAC', 1, 'B')");
            return id;
        }

        /// <summary>
        /// Reads a saved holiday back into a new typed HolidayMDS, giving the master and day tables
        /// in the shape the save and distribution calls take.
        /// </summary>
        private HolidayMDS Load(string holidayId)
        {
            HolidayMDS ds = new HolidayMDS();
            new HolidayMDB(TestDb.Login).FillByID(ds, holidayId);
            return ds;
        }

        [Fact]
        public void ABranchsSavesAreQueuedPushedToTheHeadOfficeAndPurgedLater()
        {
            // With IsVPNUpdate on, saves are queued in DataForHO for the head office. The finally
            // block turns it off again because the flag is static and the other tests expect it
            // off.
            Settings.companyInfo.IsVPNUpdate = true;
            try
            {
                // The save here already queues the "New" entry, and the modify below adds the
                // "Edit" one, which is why two queued rows are expected.
                string id = HolidayMDBTests.SaveHoliday(new DateTime(2098, 1, 1), new DateTime(2098, 1, 2), "#L1");
                HolidayMDS ds = Load(id);
                ds.Tables["HoliDayMast"].Rows[0]["Remark"] = "Moved";
                db.prepareDsForUpdation(ds, "HoliDayMast", EntryEnum.Modify);
                // The post is committed before the queue is read, so the queued rows are visible
                // to the separate connections the later checks open.
                using (IDbConnection cn = db.GetConnection())
                using (IDbTransaction tran = cn.BeginTransaction())
                {
                    new HolidayMDB(TestDb.Login).post(ds, EntryEnum.Modify, tran, db);
                    tran.Commit();
                }

                DataTable queued = vpn.getDataForHo("FactTableId = '" + id + "'").Tables[0];
                // Sorting descending makes the check independent of row order: ordinally "New"
                // sorts after "Edit", so the expected sequence is New then Edit.
                Assert.Equal(new[] { "New", "Edit" }, queued.Rows.Cast<DataRow>().Select(r => r["EntryType"].ToString()).OrderByDescending(s => s));
                // The edit row's id is kept to read its stored DataSet and to show, at the end,
                // that it is the one row the purge leaves.
                string edit = queued.Select("EntryType = 'Edit'")[0]["DataForHOId"].ToString();
                Assert.Equal("Moved", vpn.getUpdateDSDataForHoByID(edit).Tables["HoliDayMast"].Rows[0]["Remark"]);
                // A non-empty pending marker before the push is the counterpart of the empty
                // string expected once everything has been sent.
                Assert.NotEqual(string.Empty, new DataForHoDB(TestDb.Login).getLastPendingDataForHO());

                // Called until it returns false, draining the queue before the checks; the loop
                // needs no body.
                while (vpn.getDataForHOandUpdate())
                {
                }
                db.sendDataPForHO();

                Assert.Equal(string.Empty, new DataForHoDB(TestDb.Login).getLastPendingDataForHO());
                Assert.Equal(0, TestDb.Scalar("SELECT COUNT(*) FROM DataPForHO WHERE IsSync = 0"));
                // Both queued entries arrive in HOInbox under PhId '01', the ActivePHID that
                // TestDb.Login sets, marked IsDataP = 1. The edit, stored with IsNewData = 0,
                // carries the changed remark.
                Assert.Equal(2, TestDb.Scalar("SELECT COUNT(*) FROM HOInbox WHERE FactTableId = '" + id + "' AND PhId = '01' AND IsDataP = 1"));
                Assert.Contains("Moved", (string)TestDb.Scalar("SELECT XmlDS FROM HOInbox WHERE FactTableId = '" + id + "' AND IsNewData = 0"));
                // The modify also lands as one BackLog entry whose XML names the holiday, marked
                // IsDataP = 0.
                Assert.Equal(1, TestDb.Scalar("SELECT COUNT(*) FROM HOInbox WHERE FactTable = 'BackLog' AND XmlDS LIKE '%" + id + "%' AND IsDataP = 0"));
                // After the push, at least one synced DataForHO row must carry an EDT equal to the
                // TDt of the '#FORBRANCH' SyncMast row.
                Assert.NotEqual(0, TestDb.Scalar("SELECT COUNT(*) FROM DataForHO d JOIN SyncMast s ON s.SyncMastId = '#FORBRANCH' AND s.TDt = d.EDT WHERE d.IsSync = 1"));
                Assert.Equal(new[] { "Main DB", "Photo DB" }, new IntegStatusDB(TestDb.Login).getVpnSyncStatusByLocId("01").Tables[0].Rows.Cast<DataRow>()
                    .Select(r => r["DatabaseType"].ToString()).OrderBy(s => s));

                // sent rows are kept for 15 days
                TestDb.Execute("UPDATE DataForHO SET CDT = CDT - interval '16 days' WHERE FactTableId = '" + id + "' AND IsNewData = '1'");
                // Only the New row was moved back 16 days, past the 15 kept, while the Edit row
                // keeps its fresh CDT. The purge therefore deletes one row, and string_agg over
                // what remains yields just the edit's id, with no comma.
                new DataForHoDB(TestDb.Login).deleteSyncDataForHO();
                Assert.Equal(edit, TestDb.Scalar("SELECT string_agg(DataForHOId, ',') FROM DataForHO WHERE FactTableId = '" + id + "'"));
            }
            finally
            {
                // Restores the static flag even when an assertion above fails.
                Settings.companyInfo.IsVPNUpdate = false;
            }
        }

        [Fact]
        public void RemoteCallsRunAtTheHeadOfficeAndBringBackItsAnswer()
        {
            Assert.True(vpn.isVpnAvailable());
            // The head office and the local database must agree on the time within one minute
            // either way; getHOServerDt answers with text that is parsed first.
            Assert.InRange(DateTime.Parse(vpn.getHOServerDt()), db.GetEntrydt().AddMinutes(-1), db.GetEntrydt().AddMinutes(1));
            DataSet map = InteropDataExportTests.ExportMap("HO map", TranDB.getTranNo(TestDb.Login), "Account", "Amount");
            string id = map.Tables["IntExportMast"].Rows[0]["IntExportMastId"].ToString();

            // A remote call names a business class and method as strings plus an argument array;
            // the head office runs it and sends the DataSet back, here the map's two detail rows.
            Assert.Equal(2, vpn.getDataSetFromHO("BusinessRules.InteropDataExport", "getExportMapDetList", new object[] { id }).Tables[0].Rows.Count);
            Assert.Single(vpn.getServerDataSet("BusinessRules.InteropDataExport", "getExportMasterList").Tables[0].Select("IntExportMastId = '" + id + "'"));
            // fillServerData takes its arguments by ref, so the result is read from args[0], not
            // from map. DataSet.Clone copies the schema only, so any data in args[0] afterwards
            // came from the head office.
            object[] args = { map.Clone(), id };
            vpn.fillServerData("BusinessRules.InteropDataExport", "fillByID", ref args);
            Assert.Equal("Amount", ((DataSet)args[0]).Tables["IntExportDet"].Select("ColOrder = 1")[0]["ColName"]);

            string pulled = TestDb.NewId();
            TestDb.Execute("INSERT INTO DataFromHO (DataFromHoId, DataSetType, LastDt) VALUES ('" + pulled + "', 'Rates', '2031-05-06 10:00')");
            // The row inserted locally is visible to the head office, whose answer is its stored
            // LastDt as text.
            Assert.Equal(new DateTime(2031, 5, 6, 10, 0, 0), DateTime.Parse(vpn.getStringFromHO("BusinessRules.VPN_Helper", "getLastDateById", new object[] { pulled })));
            // The "N-" prefixed notify id matches no distribution, so isDataSyncToHo answers
            // false.
            object[] notSynced = { "N-" + pulled, pulled };
            Assert.False(vpn.getServerBoolValue("BusinessRules.VPN_Helper", "isDataSyncToHo", ref notSynced));

            string holiday = HolidayMDBTests.SaveHoliday(new DateTime(2098, 4, 1), new DateTime(2098, 4, 1), "#L1"), notify = TestDb.NewId();
            // The holiday is wrapped in a distribution under notify and saved remotely through
            // updateDataForBR, which answers "OK"; afterwards the local isDataSyncToHo reports it
            // synced.
            DataSet dist = vpn.prepareDsForDataForBR(Load(holiday), "HoliDayMast", "HoliDayMastID", notify);
            Assert.Equal("OK", vpn.saveToBusiness("BusinessRules.VPN_Helper", "updateDataForBR", new object[] { dist }));
            Assert.True(vpn.isDataSyncToHo(notify, holiday));
            // a typed DataSet is filled as the head office left it
            HolidayMDS asked = new HolidayMDS();
            object[] byId = { asked, holiday };
            vpn.fillServerData("BusinessRules.HolidayM", "FillByID", ref byId);
            // With a typed DataSet in the array, the same instance comes back filled, so a caller
            // can keep its own reference.
            Assert.Same(asked, byId[0]);
            Assert.Equal(new DateTime(2098, 4, 1), asked.Tables["HoliDayMast"].Rows[0]["FromDt"]);
            Assert.Equal("day", asked.Tables["HoliDayDet"].Select("HoliDayMastID = '" + holiday + "'").Single()["Remark"]);

            // An unknown business class makes the call throw, with a message naming the class and
            // method asked for.
            Exception refused = Assert.ThrowsAny<Exception>(() => vpn.getDataSetFromHO("BusinessRules.Nothing", "getList", new object[] { id }));
            Assert.Contains("The head office has no BusinessRules.Nothing.getList", refused.Message);
        }

        [Fact]
        public void TheHeadOfficeChecksABranchsDateAndNotesItsLogin()
        {
            string branch = Branch("Checked branch");
            DateTime today = db.GetEntrydt();
            try
            {
                // checkBranch checks the branch named by ActivePHID, so it is pointed at the new
                // LocSec row. The finally block puts back '01', the value TestDb.Login sets.
                Settings.companyInfo.ActivePHID = branch;
                Assert.Equal("OK", vpn.checkBranch(today));
                // A date three days off the head office's is refused with a message; the check
                // also records the login date in VpnSync, compared by date only.
                Assert.Contains("differs from the head office date", vpn.checkBranch(today.AddDays(-3)));
                Assert.Equal(today.Date, ((DateTime)TestDb.Scalar("SELECT LgnDtAtBr FROM VpnSync WHERE BranchPhID = '" + branch + "'")).Date);
                Settings.companyInfo.ActivePHID = TestDb.NewId();
                // A fresh id has no LocSec row, so the head office does not know it as a branch.
                Assert.Contains("is not a branch of the head office", vpn.checkBranch(today));
            }
            finally
            {
                Settings.companyInfo.ActivePHID = "01";
            }
        }

        [Fact]
        public void TheHeadOfficeDistributesAMasterToItsBranches()
        {
            string first = Branch("First branch"), second = Branch("Second branch"), notify = TestDb.NewId();
            string id = HolidayMDBTests.SaveHoliday(new DateTime(2098, 2, 1), new DateTime(2098, 2, 1), "#L1");
            DataSet dist = vpn.prepareDsForDataForBR(Load(id), "HoliDayMast", "HoliDayMastID", notify);
            string distId = dist.Tables["DataForBR"].Rows[0]["DataForBRId"].ToString();
            // The distribution gets one DataForBRDet row per branch: both new branches appear, and
            // '01', the head office's own id, gets none.
            Assert.Equal(2, dist.Tables["DataForBRDet"].Select("DistLocId IN ('" + first + "', '" + second + "')").Length);
            Assert.Empty(dist.Tables["DataForBRDet"].Select("DistLocId = '01'"));

            // queued for the head office, then sent on for the branches
            Settings.companyInfo.IsVPNUpdate = true;
            try
            {
                using (IDbConnection cn = db.GetConnection())
                using (IDbTransaction tran = cn.BeginTransaction())
                {
                    // With IsVPNUpdate on, the distribution is queued in DataForHO under table
                    // DataForBR and key DataForBRId, and committed before the send reads it.
                    db.UpdateDataForHO(dist, EntryEnum.Insert, tran, "DataForBR", "DataForBRId");
                    tran.Commit();
                }
            }
            finally
            {
                Settings.companyInfo.IsVPNUpdate = false;
            }
            Assert.False(vpn.isDataSyncToHo(notify, id));
            // Sending the queued distribution sets its row's IsSync to 2, and only then does
            // isDataSyncToHo report the holiday synced.
            Assert.True(vpn.getDistDSByFactIdAndSendForBr("DataForBR", distId));
            Assert.Equal(2, Convert.ToInt32(TestDb.Scalar("SELECT IsSync FROM DataForHO WHERE FactTableId = '" + distId + "'")));
            Assert.True(vpn.isDataSyncToHo(notify, id));

            DataTable forFirst = vpn.getDistDataForBR(notify, first).Tables[0];
            DataSet received = new DataSet();
            // The branch's row holds the DataSet as XML bytes with its schema; ReadSchema rebuilds
            // the tables before the merge.
            received.ReadXml(new MemoryStream((byte[])forFirst.Rows[0]["ByteData"]), XmlReadMode.ReadSchema);
            Assert.Equal(id, received.Tables["HoliDayMast"].Rows[0]["HoliDayMastID"]);
            // the branch has the master with a stale remark and lacks its day: the merge updates the one and inserts the other
            TestDb.Execute("UPDATE HoliDayMast SET Remark = 'Stale' WHERE HoliDayMastID = '" + id + "'");
            TestDb.Execute("DELETE FROM HoliDayDet WHERE HoliDayMastID = '" + id + "'");
            // The merge stores the MERGE text it built in the table's ExtendedProperties under
            // "MergeStatment", spelled as the key is; the expected prefix includes two spaces
            // after the table name.
            Assert.True(vpn.MergeDistData(received));
            Assert.StartsWith("MERGE HoliDayMast  as target USING (VALUES (@HoliDayMastID,", (string)received.Tables["HoliDayMast"].ExtendedProperties["MergeStatment"]);
            // The stale remark is overwritten with the distributed one, "Holiday " plus the short
            // date text, and the deleted day row is back.
            Assert.Equal("Holiday " + new DateTime(2098, 2, 1).ToShortDateString(), TestDb.Scalar("SELECT Remark FROM HoliDayMast WHERE HoliDayMastID = '" + id + "'"));
            Assert.Equal("day:2098-02-01", TestDb.Scalar("SELECT Remark || ':' || to_char(Dt, 'YYYY-MM-DD') FROM HoliDayDet WHERE HoliDayMastID = '" + id + "'"));

            Assert.True(vpn.setSyncStatusById(forFirst.Rows[0]["DataForBRDetID"].ToString()));
            // Lists only the two test branches, sorted by name, as "Name:IsSync"; marking the
            // first branch's detail row synced shows it as "Yes" while the second stays "No".
            Func<string[]> mine = () => vpn.getDataForBRList(notify, id).Tables[0].Select("DistLocId IN ('" + first + "', '" + second + "')", "Name")
                .Select(r => r["Name"] + ":" + r["IsSync"]).ToArray();
            Assert.Equal(new[] { "First branch:Yes", "Second branch:No" }, mine());
            Assert.Empty(vpn.getDistDataForBRByCondi("DataForBR.NotifyId = '" + notify + "'", first).Tables[0].Rows);
            Assert.Single(vpn.getDistDataForBRByCondi("DataForBR.NotifyId = '" + notify + "'", second).Tables[0].Rows);

            // a week after, the synced branch's row goes; the master stays while a branch waits for it
            TestDb.Execute("UPDATE DataForBRDet SET EDt = EDt - interval '8 days' WHERE DataForBRId = '" + distId + "'");
            TestDb.Execute("UPDATE DataForBR SET CDT = CDT - interval '8 days' WHERE DataForBRId = '" + distId + "'");
            new DataForHoDB(TestDb.Login).deleteSyncDataForBR();
            Assert.Equal(new[] { "Second branch:No" }, mine());
            // Once every detail row is synced, the next purge removes the distribution, and
            // isDataSyncToHo turns false again.
            TestDb.Execute("UPDATE DataForBRDet SET IsSync = 1 WHERE DataForBRId = '" + distId + "'");
            new DataForHoDB(TestDb.Login).deleteSyncDataForBR();
            Assert.False(vpn.isDataSyncToHo(notify, id));
        }

        [Fact]
        public void TheBranchKeepsItsPullDatesAndCollectsTheRowsOfAnEntry()
        {
            string rates = TestDb.NewId(), items = TestDb.NewId();
            TestDb.Execute("INSERT INTO DataFromHO (DataFromHoId, DataSetType, LastDt, EDT) VALUES ('" + rates + "', 'Rates', '2031-05-06', '2031-05-06'), ('" + items + "', 'Items', '2031-04-01', '2031-04-01')");
            vpn.updateLastDateById(rates, "2031-06-07 08:30:00");
            Assert.Equal(new DateTime(2031, 6, 7, 8, 30, 0), DateTime.Parse(vpn.getLastDateById(rates)));
            // An unknown id gives the empty string, not null.
            Assert.Equal(string.Empty, vpn.getLastDateById(TestDb.NewId()));
            // Each row is named by its DataSetType in Particulars, expected in the order Items
            // then Rates.
            Assert.Equal(new[] { "Items", "Rates" }, vpn.getDataFromHo("DataFromHoId IN ('" + rates + "', '" + items + "')").Tables[0].Rows.Cast<DataRow>().Select(r => r["Particulars"].ToString()));

            // DO NOTHING keeps any address an earlier run stored, and the assert expects this
            // exact text.
            TestDb.Execute("INSERT INTO ConfigSub (ConfigSubId, ConfigMastId, ConfigCode, AnyValue) VALUES ('#CM644-NURL', '#CM644', 'NURL', 'http://127.0.0.1:9060/Notify') ON CONFLICT (ConfigSubId) DO NOTHING");
            Assert.Equal("http://127.0.0.1:9060/Notify", vpn.getNotify_URL());
            Assert.Equal(HeadOffice.Url, vpn.getVPN_URL());

            string id = HolidayMDBTests.SaveHoliday(new DateTime(2098, 3, 1), new DateTime(2098, 3, 1), "#L1");
            // as the callers do: rows stamped with an entry date written as text, then collected by it
            string edt = Utility.CleanDateTime(db.GetEntrydt().ToString());
            TestDb.Execute("UPDATE HoliDayMast SET EDT = '" + edt + "' WHERE HoliDayMastID = '" + id + "'");
            TestDb.Execute("UPDATE HoliDayDet SET EDT = '" + edt + "' WHERE HoliDayMastID = '" + id + "'");
            DataSet forHO = new DataSet();
            // The transaction is only read under and never committed; each fillDSForHO call adds a
            // table named after its source table to forHO.
            using (IDbConnection cn = db.GetConnection())
            using (IDbTransaction tran = cn.BeginTransaction())
            {
                vpn.fillDSForHO(forHO, "HoliDayMast", edt, tran);
                vpn.fillDSForHO(forHO, "HoliDayDet", edt, tran);
            }
            Assert.Single(forHO.Tables["HoliDayMast"].Select("HoliDayMastID = '" + id + "'"));
            Assert.Single(forHO.Tables["HoliDayDet"].Select("HoliDayMastID = '" + id + "'"));
        }

        [Fact]
        public void TheDashboardShowsTheLatestSyncOfEachLocation()
        {
            string first = Branch("North"), second = Branch("South");
            // North has two VPN syncs and South one non-VPN sync, so the latest per location is
            // North's later row and South's only one.
            TestDb.Execute("INSERT INTO SyncMast (SyncMastId, LocId, FDt, TDt, IsViaVPN) VALUES ('" + first + "1', '" + first + "', '2031-01-01', '2031-01-31 18:00', 1), ('" + first + "2', '" + first + "', '2031-02-01', '2031-02-28 18:00', 1), ('" + second + "1', '" + second + "', '2031-01-01', '2031-01-15 09:30', 0)");
            TestDb.Execute("INSERT INTO PhSyncMast (PhSyncMastId, LocId, FDt, TDt) VALUES ('" + first + "1', '" + first + "', '2031-01-01', '2031-01-10'), ('" + first + "2', '" + first + "', '2031-01-11', '2031-01-20')");
            IntegStatusDB integStatusDB = new IntegStatusDB(TestDb.Login);

            DataTable status = integStatusDB.getIntegrationStatusByCondi("SyncMast.LocId IN ('" + first + "', '" + second + "')").Tables[0];
            // Dates come back as month abbreviation, day, year and a 12-hour time whose
            // single-digit hour is padded with a space; ViaVPN carries IsViaVPN. South is expected
            // first.
            Assert.Equal(new[] { "South:Jan 15 2031  9:30AM:0", "North:Feb 28 2031  6:00PM:1" }, status.Rows.Cast<DataRow>().Select(r => r["Name"] + ":" + r["ToDate"] + ":" + r["ViaVPN"]));
            DataTable photo = integStatusDB.getIntegrationStatus_P_ByCondi("PhSyncMast.LocId = '" + first + "'").Tables[0];
            // The photo status gives North's later PhSyncMast row; a date with no time shows as
            // 12:00AM.
            Assert.Equal(new[] { "North:Jan 20 2031 12:00AM" }, photo.Rows.Cast<DataRow>().Select(r => r["Name"] + ":" + r["ToDate"]));
        }
    }
}
