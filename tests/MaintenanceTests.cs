/*
 * Tests the maintenance and helper classes on a seeded database. MaintenanceDB rebuilds the stock
 * and account total tables from their movement rows, rebuilds the account trees, repairs number
 * counters, reindexes and purges rows. DALHelper runs ad hoc SQL, reads sync, schedule, posting
 * and path state, and answers server probes. The product's TestDB reads customer connection
 * strings and company details. Each test seeds rows with generated ids, runs one operation, and
 * then reads the result back with direct SQL through TestDb.Scalar. The shared "db" collection
 * keeps these operations from running alongside the other database tests.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Net;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>Database maintenance (MaintenanceDB), DALHelper's helpers and probes, and the product's own TestDB.</summary>
    [Collection("db")]
    public class MaintenanceTests
    {
        private readonly MaintenanceDB maintenanceDB = new MaintenanceDB(TestDb.Login);
        private readonly DALHelper dalHelper = new DALHelper(TestDb.Login);

        /// <summary>
        /// Writes one stock movement for a batch, item and location. The physical quantities copy
        /// the book quantities, and r sets the row's R flag.
        /// </summary>
        private static void stock(string itRefMastId, string itMastId, string locId, string dt, decimal purch, decimal sales, int r = 0)
        {
            TestDb.Execute("INSERT INTO ItRefDet (ItRefDetId, ItRefMastId, ItMastId, LocId, SecId, Dt, PurchQty, SalesQty, PhyPurchQty, PhySalesQty, R) VALUES ('"
                + TestDb.NewId() + "', '" + itRefMastId + "', '" + itMastId + "', '" + locId + "', 'S1', '" + dt + "', " + purch + ", " + sales + ", " + purch + ", " + sales + ", " + r + ")");
        }

        /// <summary>
        /// Writes one voucher line against '#CASH'. EDT equals the voucher date, so the last edit
        /// date found later follows the latest voucher.
        /// </summary>
        private static void voucher(string acHeadId, string locId, string dt, decimal dr, decimal cr, string acSubId = "")
        {
            TestDb.Execute("INSERT INTO Voucher (VoucherId, AcMastId, AcHeadId, AcSubId, LocId, SecId, Dt, Dr, Cr, EDT) VALUES ('"
                + TestDb.NewId() + "', '#CASH', '" + acHeadId + "', '" + acSubId + "', '" + locId + "', 'S1', '" + dt + "', " + dr + ", " + cr + ", '" + dt + "')");
        }

        [Fact]
        public void RebuildsStockAndAccountTotalsFromTheMovements()
        {
            string item = TestDb.NewId(), batch = TestDb.NewId(), loc = TestDb.NewId(), head = TestDb.NewId();
            stock(batch, item, loc, "2024-05-01", 10, 0);
            stock(batch, item, loc, "2024-05-01", 0, 3);
            stock(batch, item, loc, "2024-05-02", 0, 2);
            // This 50-unit sale has R 5, the flag of a removed row; the expected totals leave it
            // out.
            stock(batch, item, loc, "2024-05-02", 0, 50, 5);
            // A stale balance of 99 is seeded first, so the test can show that the reset replaces
            // it.
            TestDb.Execute("INSERT INTO Trig_CurItem (ItRefMastId, ItMastId, LocId, PhyBalQty) VALUES ('" + batch + "', '" + item + "', '" + loc + "', 99)");

            maintenanceDB.resetCurItem();
            // 10 bought - 3 sold - 2 sold = 5. The R 5 sale and the old 99 do not count.
            Assert.Equal(5m, TestDb.Scalar("SELECT sum(PhyBalQty) FROM Trig_CurItem WHERE ItRefMastId = '" + batch + "'"));
            maintenanceDB.rebuildInventory();
            // Day totals: the first day nets 10 - 3 = 7.
            Assert.Equal(7m, TestDb.Scalar("SELECT PurchQty - SalesQty FROM Trig_DayItem WHERE ItMastId = '" + item + "' AND Dt = '2024-05-01'"));
            // The second day nets -2, again without the R 5 row.
            Assert.Equal(-2m, TestDb.Scalar("SELECT PhyPurchQty - PhySalesQty FROM Trig_DayItem WHERE ItMastId = '" + item + "' AND Dt = '2024-05-02'"));

            // The first voucher is dated the day before the April year start, so it belongs to
            // year 2023 and the other two to 2024.
            voucher(head, loc, "2024-03-31", 100, 0);
            voucher(head, loc, "2024-04-01", 40, 0, "#SUB1");
            voucher(head, loc, "2024-04-02", 0, 15, "#SUB1");
            maintenanceDB.rebuildVoucher();
            // Only the two vouchers from the year start onward make rows in Trig_DayAc, one row
            // per day.
            Assert.Equal(2, TestDb.Scalar("SELECT count(*) FROM Trig_DayAc WHERE AcHeadId = '" + head + "' AND Dt >= '2024-04-01'"));
            Assert.Equal(100m, TestDb.Scalar("SELECT Dr FROM Trig_CurAc WHERE AcHeadId = '" + head + "' AND YearStartYr = 2023"));
            // 40 debit - 15 credit = 25 for the 2024 year; the 100 stays in 2023.
            Assert.Equal(25m, TestDb.Scalar("SELECT Dr - Cr FROM Trig_CurAc WHERE AcHeadId = '" + head + "' AND YearStartYr = 2024"));
            // Both 2024 vouchers carry #SUB1, so the sub-account total is also 25.
            Assert.Equal(25m, TestDb.Scalar("SELECT Dr - Cr FROM Trig_CurSubAc WHERE AcHeadId = '" + head + "' AND AcSubId = '#SUB1'"));
            // The last edit date is read back as DateTime.ToString of the latest EDT for the
            // location and year.
            Assert.Equal(new DateTime(2024, 4, 2).ToString(), new CompanyDB(TestDb.Login).getTransactionLastEdtByLocSecID(loc, "2024"));
        }

        [Fact]
        public void RebuildsTheTreesAndRepairsTheNumbers()
        {
            string root = TestDb.NewId(), group = TestDb.NewId(), ledger = TestDb.NewId();
            // Builds a three-level chain: root, then group under root, then ledger under group.
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Account, AcParentId) VALUES ('" + root + "', 'Assets', NULL), ('" + group + "', 'Cash in hand', '" + root + "'), ('" + ledger + "', 'Cash', '" + group + "')");
            TestDb.Execute("INSERT INTO AllMast (AllMastId, Name, AllParentId) VALUES ('" + root + "', 'Sales', ''), ('" + ledger + "', 'Retail', '" + root + "')");

            // Removes the ledger's tree rows, so only the rebuild can bring them back.
            TestDb.Execute("DELETE FROM AcList WHERE AcMastId = '" + ledger + "'");
            maintenanceDB.rebuildAcTree();
            DataTable tree = dalHelper.excuteAnySqlCommandString("SELECT AcParentId FROM AcList WHERE AcMastId = '" + ledger + "' ORDER BY SlNo", TestDb.Login).Tables[0];
            // AcList keeps one row for each ancestor of an account, itself included. Ordered by
            // SlNo, the ledger's rows are ledger, group, root.
            Assert.Equal(new object[] { ledger, group, root }, tree.Rows.Cast<DataRow>().Select(r => r[0]).ToArray());
            maintenanceDB.rebuildAllTree();
            Assert.Equal(root, TestDb.Scalar("SELECT AllParentId FROM AllList WHERE AllMastId = '" + ledger + "'"));
            // The ledger has 3 rows (self, group, root) and the group has 2 (self, root), which
            // gives 5.
            Assert.Equal(5, TestDb.Scalar("SELECT count(*) FROM AcList WHERE AcMastId IN ('" + ledger + "', '" + group + "')"));

            // the last number given out for a table rises to the highest its ids carry
            TestDb.Execute("INSERT INTO Control (ControlID, TableName, TblPrefix) VALUES ('ScheduleMast', 'ScheduleMast', '#SCH') ON CONFLICT DO NOTHING");
            // The seeded id uses the table prefix with a number 7 above the current LastNo.
            decimal next = (decimal)TestDb.Scalar("SELECT LastNo FROM Control WHERE ControlID = 'ScheduleMast'") + 7;
            TestDb.Execute("INSERT INTO ScheduleMast (ScheduleMastId, Status) VALUES ('#SCH" + next + "', 'IDLE')");
            maintenanceDB.repaireDB();
            // repaireDB raises LastNo to the highest number found in the ids. For example, LastNo
            // 12 and an id numbered 19 leave LastNo at 19.
            Assert.Equal(next, TestDb.Scalar("SELECT LastNo FROM Control WHERE ControlID = 'ScheduleMast'"));
        }

        [Fact]
        public void ReindexesAndListsTheServersDatabases()
        {
            TestDb.Execute("INSERT INTO ScheduleMast (ScheduleMastId, Status) VALUES ('" + TestDb.NewId() + "', 'IDLE')");
            maintenanceDB.reorganizeandreindex();
            // pg_class.reltuples is PostgreSQL's stored row estimate, a real, hence
            // Convert.ToSingle. It matches the exact count only once statistics have been
            // refreshed.
            Assert.Equal(Convert.ToSingle(TestDb.Scalar("SELECT count(*) FROM ScheduleMast")), TestDb.Scalar("SELECT reltuples FROM pg_class WHERE relname = 'schedulemast'"));
            // getDataBaseList returns names joined by commas.
            Assert.Contains("backend", maintenanceDB.getDataBaseList().Split(','));
        }

        [Fact]
        public void PurgesUnusedBatchesCleanedLogsAndDeletedRows()
        {
            string batchItem = TestDb.NewId(), plainItem = TestDb.NewId(), used = TestDb.NewId(), unused = TestDb.NewId(), plainRef = TestDb.NewId();
            TestDb.Execute("INSERT INTO ItMast (ItMastId, ItName, IsBatch) VALUES ('" + batchItem + "', 'Syrup', 1), ('" + plainItem + "', 'Rice', 0)");
            // The batch item gets a used and an unused batch; the plain item gets one reference
            // with an empty TrackNo.
            TestDb.Execute("INSERT INTO ItRefMast (ItRefMastId, ItMastId, TrackNo) VALUES ('" + used + "', '" + batchItem + "', 'B1'), ('" + unused + "', '" + batchItem + "', 'B2'), ('" + plainRef + "', '" + plainItem + "', '')");
            stock(used, batchItem, "#L1", "2024-05-01", 1, 0);

            maintenanceDB.clearUnUsedBatch();
            // Two of the three references remain: the used batch and the plain item's reference.
            // The plain one stays even though it has no movement.
            Assert.Equal(2, TestDb.Scalar("SELECT count(*) FROM ItRefMast WHERE ItRefMastId IN ('" + used + "', '" + unused + "', '" + plainRef + "')"));
            Assert.Equal(0, TestDb.Scalar("SELECT count(*) FROM ItRefMast WHERE ItRefMastId = '" + unused + "'"));

            string fact = TestDb.NewId();
            TestDb.Execute("INSERT INTO BackLog (BackLogId, FactId, LogDesc) VALUES ('" + TestDb.NewId() + "', '" + fact + "', 'old'), ('" + TestDb.NewId() + "', '" + fact + "', 'kept')");
            // cleanBackLog deletes the rows that match the condition it is given, so only 'kept'
            // remains.
            maintenanceDB.cleanBackLog("FactId = '" + fact + "' AND LogDesc = 'old'");
            Assert.Equal("kept", TestDb.Scalar("SELECT LogDesc FROM BackLog WHERE FactId = '" + fact + "'"));

            string live = TestDb.NewId(), gone = TestDb.NewId();
            TestDb.Execute("INSERT INTO ScheduleMast (ScheduleMastId, R) VALUES ('" + live + "', 0), ('" + gone + "', 5)");
            TestDb.Execute("INSERT INTO AuthDevice (AuthDeviceId, R) VALUES ('" + gone + "', 5)");
            // Rows flagged R 5 are removed from ScheduleMast and AuthDevice alike, and the R 0 row
            // stays.
            maintenanceDB.deleteDeletedRecords();
            Assert.Equal(1, TestDb.Scalar("SELECT count(*) FROM ScheduleMast WHERE ScheduleMastId IN ('" + live + "', '" + gone + "')"));
            Assert.Equal(0, TestDb.Scalar("SELECT count(*) FROM AuthDevice WHERE AuthDeviceId = '" + gone + "'"));
        }

        [Fact]
        public void HelpersRunSqlAndReadSyncScheduleAndPostingState()
        {
            string a = TestDb.NewId(), b = TestDb.NewId();
            dalHelper.excuteAnyNonQuerySqlCommandString("INSERT INTO SyncMast (SyncMastId, TDt) VALUES ('" + a + "', '2024-05-01'), ('" + b + "', '2024-05-03')");
            // The latest TDt among the two rows, returned as DateTime.ToString.
            Assert.Equal(new DateTime(2024, 5, 3).ToString(), dalHelper.getLastSyncDate("SyncMastId IN ('" + a + "', '" + b + "')"));
            // Orders the two ids by string comparison, so the next and previous queries have a
            // known answer.
            string first = a.CompareTo(b) < 0 ? a : b, last = a.CompareTo(b) < 0 ? b : a;
            // getNextDisplayId runs the given query, and the smallest id above first is last.
            Assert.Equal(last, DALHelper.getNextDisplayId("SELECT min(SyncMastId) FROM SyncMast WHERE SyncMastId IN ('" + a + "', '" + b + "') AND SyncMastId > '" + first + "'", TestDb.Login));
            // No id lies below first, so the query yields no value and getPrevDisplayId returns an
            // empty string.
            Assert.Equal(string.Empty, DALHelper.getPrevDisplayId("SELECT max(SyncMastId) FROM SyncMast WHERE SyncMastId IN ('" + a + "', '" + b + "') AND SyncMastId < '" + first + "'", TestDb.Login));

            TestDb.Execute("INSERT INTO ScheduleMast (ScheduleMastId, Status) VALUES ('" + a + "', 'RUNNING')");
            TestDb.Execute("INSERT INTO SMSMast (SMSMastId, LastExDt) VALUES ('" + a + "', '2024-05-04 06:00')");
            Assert.Equal("RUNNING", dalHelper.getScheduleStatus(a));
            Assert.Equal(new DateTime(2024, 5, 4, 6, 0, 0).ToString(), dalHelper.getLastScheduleRunDt(a));
            // b has no ScheduleMast row, and getScheduleStatus throws NullReferenceException for
            // it instead of returning a value.
            Assert.Throws<NullReferenceException>(() => dalHelper.getScheduleStatus(b));

            TestDb.Execute("INSERT INTO BillMast (BillMastId, EDT, AID, UCID, T) VALUES ('" + a + "', '2024-05-01', 'AU', 'UC', 0), ('" + b + "', '2024-05-01', 'AU', 'UC', 1)");
            // The row with T 0 reads as already posted and the one with T 1 does not.
            Assert.True(dalHelper.isTranAlreadyPost(a));
            Assert.False(dalHelper.isTranAlreadyPost(b));
            // isTranChangedPrePost returns the row itself, with T as a short.
            Assert.Equal((short)1, dalHelper.isTranChangedPrePost(b).Tables[0].Rows[0]["T"]);

            try
            {
                // The path holds an apostrophe, and it comes back unchanged.
                Assert.True(DALHelper.updateDataSendFilePath("/srv/o'send", TestDb.Login));
                Assert.Equal("/srv/o'send", DALHelper.getDataSendFilePath(TestDb.Login));
            }
            finally
            {
                // The path is stored in the shared database, so it is reset even when an assertion
                // fails, and other tests see the default.
                DALHelper.updateDataSendFilePath("", TestDb.Login);
            }
        }

        [Fact]
        public void HelpersReadFormMetadataRemoveLayoutsAndPrepareEntries()
        {
            string form = TestDb.NewId(), meta = TestDb.NewId(), layout = TestDb.NewId();
            TestDb.Execute("INSERT INTO ChangeMeta (ChangeMetaId, FormId) VALUES ('" + meta + "', '" + form + "')");
            TestDb.Execute("INSERT INTO ChangeMetaDet (ChangeMetaDetId, ChangeMetaId, Tbl, Fld) VALUES ('" + TestDb.NewId() + "', '" + meta + "', 'AcMast', 'Account'), ('" + TestDb.NewId() + "', '" + meta + "', 'AcMast', 'Type')");
            // getChangeMetaDet joins the detail rows to the form's ChangeMeta, so both fields
            // carry the FormId.
            Assert.Equal(2, DALHelper.getChangeMetaDet(form, TestDb.Login).Tables[0].Select("FormId = '" + form + "'").Length);
            TestDb.Execute("INSERT INTO RepXLayout (RepXLayoutId, Name) VALUES ('" + layout + "', 'Bill')");
            Assert.True(dalHelper.removeRepxLayout(layout, TestDb.Login));
            // removeRepxLayout keeps the row and only sets R to 5.
            Assert.Equal((short)5, TestDb.Scalar("SELECT R FROM RepXLayout WHERE RepXLayoutId = '" + layout + "'"));

            // every row of the entry but the history and digital-transaction rows takes the entry's date and number
            DataSet ds = new DataSet();
            foreach (string table in new[] { "BillMast", "Voucher", "HistMast" })
            {
                // Each table gets typed EDT and TNo columns and one empty row, so any copied value
                // shows.
                ds.Tables.Add(table).Columns.Add("EDT", typeof(DateTime));
                ds.Tables[table].Columns.Add("TNo");
                ds.Tables[table].Rows.Add(DBNull.Value, DBNull.Value);
            }
            // Only the main table, named in the call below, holds a date and number.
            ds.Tables["BillMast"].Rows[0].ItemArray = new object[] { new DateTime(2024, 5, 1), "A1" };
            DALHelper.prepareDsForUpdation(ds, "BillMast", EntryEnum.Insert, TestDb.Login);
            Assert.Equal("A1", ds.Tables["Voucher"].Rows[0]["TNo"]);
            Assert.Equal(new DateTime(2024, 5, 1), ds.Tables["Voucher"].Rows[0]["EDT"]);
            Assert.Equal(DBNull.Value, ds.Tables["HistMast"].Rows[0]["TNo"]);
            // prepareDsForUpdation also records that the DataSet has been prepared, in its
            // ExtendedProperties.
            Assert.True((bool)ds.ExtendedProperties["PrepareDSForUpdation"]);
        }

        [Fact]
        public void ServerProbesAnswerWhereTheStandInCanTellAndFailWhereNot()
        {
            string table = TestDb.NewId();
            Assert.Equal("ONLINE", dalHelper.getDataBaseStatus());
            // The direct property query for the photo database gives no string, yet
            // getPhotoDataBaseStatus below still reports ONLINE.
            Assert.Null(TestDb.Scalar("SELECT databasepropertyex('backend_P', 'STATUS')") as string);
            Assert.Equal("ONLINE", dalHelper.getPhotoDataBaseStatus());
            Assert.True(dalHelper.getDataBaseSize("backend") > 0);
            // The log size probe answers the literal "None..".
            Assert.Equal("None..", dalHelper.getDataBaseLogSize("backend"));
            Assert.StartsWith("15", dalHelper.getSQLServerVersion());
            Assert.Contains("PostgreSQL", dalHelper.getSQLServerEdition());
            Assert.True(dalHelper.isDbEnable_Broker());

            TestDb.Execute("INSERT INTO ScheduleMast (ScheduleMastId, Status) VALUES ('" + table + "', 'IDLE')");
            // One row is inserted, the checksum is read, and a second row is inserted.
            decimal before = dalHelper.getCheckSumOfTable("ScheduleMast");
            TestDb.Execute("INSERT INTO ScheduleMast (ScheduleMastId, Status) VALUES ('" + TestDb.NewId() + "', 'IDLE')");
            decimal after = dalHelper.getCheckSumOfTable("ScheduleMast");
            // The checksum changes when a row is added and stays the same when nothing changes.
            Assert.NotEqual(before, after);
            Assert.Equal(after, dalHelper.getCheckSumOfTable("ScheduleMast"));

            // no backup of the stand-in is taken: no backup or restore to tell of; no DBCC: the probes fail as the code lets them
            Assert.Equal(string.Empty, dalHelper.getLastBackUpDate());
            Assert.Equal(string.Empty, dalHelper.getLastBackUpLogDate("backend"));
            Assert.Empty(dalHelper.getDbRestoreStatus("backend").Tables[0].Rows);
            // These probes return the server's error text, which mentions a cast, as their result
            // instead of throwing.
            Assert.Contains("cast", dalHelper.getDBCC_CheckDB("backend"));
            Assert.Contains("cast", dalHelper.getDBCC_FREEPROCCACHE("backend"));
        }

        [Fact]
        public void TestDBReadsACustomersDatabaseAndCompanyAndLocksARow()
        {
            TestDB testDB = new TestDB(TestDb.Login);
            string conStr = ConfigurationManager.ConnectionStrings["DefaultDB"].ConnectionString;
            // The upsert leaves customer '1' pointing at the test connection string whatever
            // earlier runs stored.
            TestDb.Execute("INSERT INTO AisCust (AisCustId, ConStr) VALUES ('1', '" + conStr + "') ON CONFLICT (AisCustId) DO UPDATE SET ConStr = EXCLUDED.ConStr");
            Assert.Equal(conStr, testDB.getConStrByCustID("1"));
            // An unknown customer gives an empty string.
            Assert.Equal(string.Empty, testDB.getConStrByCustID("#NONE"));
            Assert.Equal("Back end", testDB.getByCommandString(null, "SELECT CompanyName FROM Company WHERE R = 0").Tables[0].Rows[0][0]);

            Assert.Equal("Back end", testDB.getCompDetails(conStr).Tables[0].Rows[0]["CompanyName"]);
            // An unreachable server gives a DataSet with no tables instead of an exception.
            Assert.Empty(testDB.getCompDetails("Server=/nowhere;Database=none;User ID=postgres").Tables);

            string staff = TestDb.NewId(), wages = TestDb.NewId();
            // getDSForXML reads vouchers under these fixed bill ids, so rows from earlier runs are
            // deleted first and the count stays at 2.
            TestDb.Execute("DELETE FROM Voucher WHERE BillMastId IN ('B_317636_#H', 'B_317633_#H')");
            // Both accounts are named Clerk: the staff account has Type 3 and its own id as
            // PartyMastId, and the wages account has Type 2.
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Account, Type, PartyMastId, AcActId) VALUES ('" + staff + "', 'Clerk', 3, '" + staff + "', '#staffac'), ('" + wages + "', 'Clerk', 2, NULL, NULL)");
            TestDb.Execute("INSERT INTO Voucher (VoucherId, BillMastId, AcMastId, AcSubId, Dr, Cr) VALUES ('" + TestDb.NewId() + "', 'B_317636_#H', '" + wages + "', '" + staff + "', 10, 0), ('"
                + TestDb.NewId() + "', 'B_317633_#H', '" + wages + "', '" + staff + "', 0, 10)");
            DataTable demand = testDB.getDSForXML().Tables[0];
            // One demand row for each of the two vouchers.
            Assert.Equal(2, demand.Rows.Count);
            Assert.Equal("Clerk", demand.Rows[0]["Account"]);
            Assert.Equal(staff, demand.Rows[1]["StaffID"]);
            // DemandDt comes back as a fixed string in year/month/day form.
            Assert.Equal("2016/07/30", demand.Rows[0]["DemandDt"]);

            testDB.lockTest();
            // After lockTest the test expects the lock_timeout setting to read "0".
            Assert.Equal("0", TestDb.Scalar("SHOW lock_timeout"));
        }

        [Fact]
        public void TestDBsLocalServiceCallIsRefused()
        {
            // Starts the service defined in LicensingTests, so the call below gets an HTTP answer.
            LicensingTests.StartLicenceServer();
            WebException refused = Assert.Throws<WebException>(() => new TestDB(TestDb.Login).getDBFromWcf());
            // The call fails with a WebException whose HTTP response is 403 Forbidden.
            Assert.Equal(HttpStatusCode.Forbidden, ((HttpWebResponse)refused.Response).StatusCode);
        }
    }
}
