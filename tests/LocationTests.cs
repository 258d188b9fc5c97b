/*
 * Tests LocDB, LocKindDB and CompanyDB against the shared database, with MasterRows building the
 * rows. MasterRows.Entry fills a typed DataSet the way the business layer does, so that a DB
 * class's post can save it. MasterRows.Insert writes SQL straight into a table, for data a test
 * only reads. LocDBTests gives each test a fresh shard id and a login filtered on it, so its
 * shard-filtered queries see the locations made by its location helper. Tests that change the
 * static Settings.companyInfo restore it in finally, because other tests in the "db" collection
 * read it.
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
    /// <summary>Rows of the tests of the locations, places and small masters.</summary>
    internal static class MasterRows
    {
        /// <summary>A row with the given column, value pairs.</summary>
        internal static DataRow Add(DataTable table, params object[] pairs)
        {
            // Pairs alternate a column name and its value, so their count must be even; a null
            // value is stored as DBNull.
            DataRow row = table.NewRow();
            for (int i = 0; i < pairs.Length; i += 2)
                row[(string)pairs[i]] = pairs[i + 1] ?? DBNull.Value;
            table.Rows.Add(row);
            return row;
        }

        /// <summary>A new entry as the business layer makes it: the fact row with a new id and transaction number, and its log row.</summary>
        internal static string Entry(DataSet ds, string table, params object[] pairs)
        {
            string id = TestDb.NewId();
            // A new id goes into the table's first primary-key column ahead of the caller's pairs.
            // The table must therefore have a primary key, and a later pair naming that column
            // would overwrite the id.
            DataRow row = Add(ds.Tables[table], new object[] { ds.Tables[table].PrimaryKey[0].ColumnName, id }.Concat(pairs).ToArray());
            // The table also needs a TNo column; its number comes from TranDB.getTranNo on the
            // shared test login.
            row["TNo"] = TranDB.getTranNo(TestDb.Login);
            // LocId is set only where the table has that column, and then always to #L1.
            if (ds.Tables[table].Columns.Contains("LocId"))
                row["LocId"] = "#L1";
            // A LogMast row is added only if the DataSet has that table; it points back to the
            // fact row by id and table name.
            if (ds.Tables.Contains("LogMast"))
                Add(ds.Tables["LogMast"], "LogMastId", TestDb.NewId(), "FactTableId", id, "FactTblName", table, "LocId", "#L1");
            return id;
        }

        /// <summary>Inserts a row into a table of the database.</summary>
        internal static void Insert(string table, params object[] pairs)
        {
            // Builds a literal INSERT in which table and column names go in exactly as given.
            string columns = "", values = "";
            for (int i = 0; i < pairs.Length; i += 2)
            {
                columns += (i == 0 ? "" : ", ") + pairs[i];
                object v = pairs[i + 1];
                // null becomes NULL, a DateTime becomes quoted 'yyyy-MM-dd HH:mm:ss' text, and a
                // string is quoted with each ' doubled. Anything else goes in through ToString,
                // for example 1 for a flag.
                values += (i == 0 ? "" : ", ") + (v == null ? "NULL" : v is DateTime ? "'" + ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss") + "'"
                    : v is string ? "'" + ((string)v).Replace("'", "''") + "'" : v.ToString());
            }
            TestDb.Execute("INSERT INTO " + table + " (" + columns + ") VALUES (" + values + ")");
        }

        /// <summary>
        /// Returns one column's values from the first table, in the order the query returned the
        /// rows.
        /// </summary>
        internal static object[] Column(DataSet ds, string column)
        {
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[column]).ToArray();
        }

        /// <summary>The values of a column, in order, to compare with Sorted(...).</summary>
        internal static string[] Set(DataSet ds, string column)
        {
            // Values are turned into text and sorted, so a result can be compared without
            // depending on row order.
            return Sorted(Column(ds, column).Select(v => v.ToString()).ToArray());
        }

        internal static string[] Sorted(params string[] values)
        {
            // Ordinal order, so Sorted and Set put the same ids in the same order whatever the
            // culture.
            return values.OrderBy(v => v, StringComparer.Ordinal).ToArray();
        }
    }

    [Collection("db")]
    public class LocDBTests
    {
        /// <summary>
        /// A new shard id for each test instance keeps its locations apart from those of other
        /// tests and runs.
        /// </summary>
        private readonly string sd = TestDb.NewId();
        private readonly LoginModel login;
        private readonly LocDB locDB;

        public LocDBTests()
        {
            // The admin login sits at #L1 in the new shard, and its transaction filter limits
            // shard-filtered queries to that shard.
            login = new LoginModel { UserId = "#ADMIN", SDID = sd };
            login.LocModel.locationID = "#L1";
            login.UserModel.sDIDTranFilter = "SDID = '" + sd + "'";
            locDB = new LocDB(login);
        }

        private string location(string pfix, string name, params object[] more)
        {
            string id = TestDb.NewId();
            // The stored prefix gets a leading space, yet joined names read back later, such as
            // 'O-Own', come without it. Any extra pairs follow the SDID.
            MasterRows.Insert("LocSec", new object[] { "LocSecId", id, "BrPfix", " " + pfix, "Name", name, "SDID", sd }.Concat(more).ToArray());
            return id;
        }

        private static LocDS newLocation(string name, int startYear)
        {
            LocDS ds = new LocDS();
            // A branch-type entry (#BRDIV) for the financial year from 1 Apr startYear to 31 Mar
            // startYear + 1. It is given no SDID.
            MasterRows.Entry(ds, "locSec", "Name", name, "BrPfix", "N1", "IsLoc", 1, "AcActId", "#BRDIV", "EDT", DateTime.Now,
                "YearStartDt", new DateTime(startYear, 4, 1), "YearEndDt", new DateTime(startYear + 1, 3, 31));
            return ds;
        }

        [Fact]
        public void ASavedLocationIsLoadedAndOpensItsFinancialYearOnce()
        {
            // Two locations are posted for the same year, 2081–82.
            LocDS first = newLocation("Kochi", 2081), second = newLocation("Thrissur", 2081);
            string id = first.Tables["locSec"].Rows[0]["LocSecId"].ToString();
            Assert.True(locDB.post(first, EntryEnum.Insert));
            Assert.True(locDB.post(second, EntryEnum.Insert));

            LocDS loaded = new LocDS();
            locDB.fillByID(loaded, id);
            Assert.Equal("Kochi", loaded.Tables["locSec"].Rows[0]["Name"]);
            // The loaded log row's LogDesc is the location id.
            Assert.Equal(id, loaded.Tables["LogMast"].Rows[0]["LogDesc"]);
            // The period id joins the two-digit years 81 and 82. The period row carries the
            // login's location #L1, not either new location.
            Assert.Equal("#L1", TestDb.Scalar("SELECT LocId FROM FinPeriod WHERE FinPeriodId = '#F8182' AND YearEndDt = '2082-03-31'"));
            // A name read by id is the prefix and the name joined by a hyphen.
            Assert.Equal("N1-Kochi", locDB.getLocSecByID(id).Tables[0].Rows[0]["Name"]);
            Assert.Equal("N1", locDB.getBrPfix(id));
            // the flags it was saved without are 0: not core, not online, not an extension
            Assert.Equal(new[] { 0, 0 }, new[] { locDB.getIsCore(id), locDB.getIsOnline(id) });
            // A raw condition on LocSecId returns just that location.
            Assert.Equal(new object[] { id }, MasterRows.Column(locDB.getLocations("LocSecId = '" + id + "'"), "LocSecId"));

            loaded.Tables["locSec"].Rows[0]["Name"] = "Cochin";
            Assert.True(locDB.post(loaded, EntryEnum.Modify));
            Assert.Equal("Cochin", locDB.getNameByID(id));
            // After the rename, BackLog still holds the row as it was before, with the old name
            // Kochi, in its xmlDs.
            Assert.Contains("Kochi", (string)TestDb.Scalar("SELECT xmlDs FROM BackLog WHERE FactId = '" + id + "'"));
        }

        [Fact]
        public void TheHeadOfficeKeepsItsEntriesWhereABranchQueuesThemForIt()
        {
            // #HOAC marks the head office and #BRDIV a branch, as isHeadOffice shows.
            string ho = location("HO", "Head office", "AcActId", "#HOAC", "IsLoc", 1);
            string branch = location("BR", "Branch", "AcActId", "#BRDIV", "IsLoc", 1);
            Assert.True(locDB.isHeadOffice(ho));
            Assert.False(locDB.isHeadOffice(branch));
            Assert.Contains("HO-Head office", MasterRows.Column(locDB.getHoLocations(), "Name"));
            // The branch list holds exactly this test's branch.
            Assert.Equal(new object[] { branch }, MasterRows.Column(locDB.getBranchLocations(), "LocSecId"));

            // The active place id and the VPN flag are static, so they are saved here and put back
            // in finally.
            string phid = Settings.companyInfo.ActivePHID;
            Settings.companyInfo.IsVPNUpdate = true;
            try
            {
                foreach (string place in new[] { ho, branch })
                {
                    Settings.companyInfo.ActivePHID = place;
                    LocDS ds = newLocation("Queued from " + place, 2081);
                    locDB.post(ds, EntryEnum.Insert);
                    // Posting from the head office queues nothing in DataForHO; posting from the
                    // branch queues one row for the new location.
                    Assert.Equal(place == ho ? 0 : 1, TestDb.Scalar("SELECT COUNT(*) FROM DataForHO WHERE FactTable = 'locSec' AND FactTableId = '" + ds.Tables["locSec"].Rows[0]["LocSecId"] + "'"));
                }
            }
            finally
            {
                Settings.companyInfo.IsVPNUpdate = false;
                Settings.companyInfo.ActivePHID = phid;
            }
        }

        [Fact]
        public void ListsTheLocationsAndSectionsOfTheShard()
        {
            // Only core is a location (IsLoc 1). The extension and the two sections are not, and
            // the closed section also has R = 2.
            string core = location("C1", "Core", "IsLoc", 1, "IsCore", 1);
            string ext = location("E1", "Extension", "IsLoc", 0, "IsExtention", 1);
            string sec = location("S1", "Loans", "IsLoc", 0, "IsSec", 1);
            string closed = location("S2", "Closed", "IsLoc", 0, "IsSec", 1, "R", 2);
            string filter = "SDID = '" + sd + "'";

            // Only IsLoc rows are locations, so the shard filter returns core alone.
            Assert.Equal(new object[] { core }, MasterRows.Column(locDB.getLocations(filter), "LocSecId"));
            Assert.Equal(new object[] { core }, MasterRows.Column(locDB.getCoreLocationsPfix(), "LocSecId"));
            // The closed section also has IsSec = 1 but is left out, so one row remains. Its
            // stored ' S1' is trimmed and joined with the name to give 'S1-Loans'.
            Assert.Equal(new object[] { "S1-Loans" }, MasterRows.Column(locDB.getLocSecListByCondi(filter + " AND IsSec = 1"), "BrPfix").Select(p => ((string)p).Trim() + "-Loans").ToArray());
            // The extension list adds extensions to the locations but not sections.
            object[] withExtensions = MasterRows.Column(locDB.getLocationsIncludeExtentionCounter(), "LocSecId");
            Assert.Contains(ext, withExtensions);
            Assert.DoesNotContain(sec, withExtensions);
            // Sections leave out the one with R = 2.
            object[] sections = MasterRows.Column(locDB.getSections(), "LocSecId");
            Assert.Contains(sec, sections);
            Assert.DoesNotContain(closed, sections);
            // the shard's locations and every section, but not a deleted section
            object[] both = MasterRows.Column(locDB.getLocationAndSections(), "LocSecId");
            Assert.Contains(core, both);
            Assert.Contains(sec, both);
            Assert.DoesNotContain(ext, both);
            Assert.DoesNotContain(closed, both);
            Assert.Equal(1, locDB.getIsCore(core));
            // The string list holds only the core id, wrapped in single quotes.
            Assert.Equal("'" + core + "'", locDB.getLocationListInStringBySDIDString(filter));
        }

        [Fact]
        public void EntryAndViewRightsComeFromTheUsersOwnListOrElseFromTheHomeLocation()
        {
            // user has neither selected-entry nor selected-view set, so its rights come from its
            // home location. picky has both set, and its own lists name only own.
            string home = location("H", "Home", "IsLoc", 1), own = location("O", "Own", "IsLoc", 1), other = location("X", "Other", "IsLoc", 1);
            string user = TestDb.NewId(), picky = TestDb.NewId();
            MasterRows.Insert("AppUser", "AppUserID", user, "IsSelectedEntry", 0, "IsSelectedView", 0);
            MasterRows.Insert("AppUser", "AppUserID", picky, "IsSelectedEntry", 1, "IsSelectedView", 1);
            MasterRows.Insert("UserLS", "UserLSId", TestDb.NewId(), "LocSecId", own, "AppUserID", picky);
            MasterRows.Insert("UserLSView", "UserLSViewId", TestDb.NewId(), "LocSecId", own, "AppUserID", picky);
            // The home location may enter for itself and for other.
            foreach (string right in new[] { home, other })
                MasterRows.Insert("LocRight", "LocRightId", TestDb.NewId(), "LocSecId", home, "SecId", right);
            MasterRows.Insert("LocView", "LocViewId", TestDb.NewId(), "LocSecId", home, "SecId", other);
            // Entity rights for home: #LOAN for other, and #DEP for every section through #ALL.
            MasterRows.Insert("LocEntRt", "LocEntRtId", TestDb.NewId(), "LocSecId", home, "SecId", other, "EntRtCode", "#LOAN");
            MasterRows.Insert("LocEntRt", "LocEntRtId", TestDb.NewId(), "LocSecId", home, "SecId", "#ALL", "EntRtCode", "#DEP");
            login.UserModel.homeLocId = home;

            // user falls back to the home location's LocRight rows, which give home and other.
            Assert.Equal(MasterRows.Sorted(home, other), MasterRows.Set(locDB.getEntryLocationsByUserID(user), "EntryLocID"));
            // picky uses its UserLS list, which holds only own.
            Assert.Equal(new object[] { "O-Own" }, MasterRows.Column(locDB.getEntryLocationsByUserID(picky, home), "Name"));
            // Views follow the same rule: for user, home's LocView row gives other; for picky,
            // UserLSView gives own.
            Assert.Equal(new object[] { other }, MasterRows.Column(locDB.getViewLocationsByUserID(user), "ViewLocID"));
            Assert.Equal(new object[] { own }, MasterRows.Column(locDB.getViewLocationsByUserID(picky), "ViewLocID"));
            // By location id, the entry-view list reads the home location's LocRight rows.
            Assert.Equal(MasterRows.Sorted(home, other), MasterRows.Set(locDB.getEntryViewLocationsByLocID(home), "ViewLocID"));
            Assert.Equal(new object[] { "X-Other" }, MasterRows.Column(locDB.getEntityRightViewLocations(home, "#LOAN"), "Name"));
            // A right for #ALL is listed under the name ALL.
            Assert.Equal(new object[] { "ALL" }, MasterRows.Column(locDB.getEntityRightViewLocations(home, "#DEP"), "Name"));

            login.LocModel.locationID = home;
            // With the login at home, user may enter for other through home's rights. picky may
            // not, since its own list holds only own.
            Assert.Equal(1, locDB.isEntryLocSecRight(user, other));
            Assert.Equal(0, locDB.isEntryLocSecRight(picky, other));
            Assert.Equal(1, locDB.isEntryLocSecRight(picky, own));
        }

        [Fact]
        public void GivesTheDatesOfALocationAndTheEarliestBookOfTheShard()
        {
            // a begins its books on 2001-04-01 and has the year 2024–25; b begins earlier, on
            // 1999-04-01.
            string a = location("A", "A", "BookBeginDt", new DateTime(2001, 4, 1), "YearStartDt", new DateTime(2024, 4, 1), "YearEndDt", new DateTime(2025, 3, 31));
            location("B", "B", "BookBeginDt", new DateTime(1999, 4, 1));
            MasterRows.Insert("LocAcBegin", "LocAcBeginId", TestDb.NewId(), "LocSecId", a, "AcMastId", "#CASH", "Dt", new DateTime(2010, 1, 2));

            Assert.Equal(new DateTime(2001, 4, 1), DateTime.Parse(locDB.getBookBeginingDateByLocID(a)));
            // "#all" in lower case gives the earliest book date, b's 1999-04-01, the same value as
            // getMinBookBeginingDate.
            Assert.Equal(new DateTime(1999, 4, 1), DateTime.Parse(locDB.getBookBeginingDateByLocID("#all")));
            Assert.Equal(new DateTime(1999, 4, 1), DateTime.Parse(locDB.getMinBookBeginingDate()));
            Assert.Equal(new DateTime(2025, 3, 31), DateTime.Parse(locDB.getYearEndDate(a)));
            // A location with no day begin date gives an empty string, as does an account with no
            // LocAcBegin row.
            Assert.Equal(string.Empty, locDB.getDayBeginDate(a));
            Assert.Equal(new DateTime(2010, 1, 2), DateTime.Parse(locDB.getLocAcBeginDtByAcMastIdandLocId("#CASH", a, null)));
            Assert.Equal(string.Empty, locDB.getLocAcBeginDtByAcMastIdandLocId("#BANK", a, null));
        }

        [Fact]
        public void ShardIdsAreTheSerialNumbersInBase32()
        {
            // Base 32 with A as 0: 33 = 1 × 32 + 1 gives two digits of 1, so BB.
            Assert.Equal("A", locDB.getSDIDBySDSlNo(0));
            Assert.Equal("BB", locDB.getSDIDBySDSlNo(33));
        }
    }

    [Collection("db")]
    public class LocKindDBTests
    {
        [Fact]
        public void SavedKindsAreListedByNameAndOnlyTypeTwoIsPickedForALocation()
        {
            LocKindDB kindDB = new LocKindDB(TestDb.Login);
            // The tag ends each name, so the LIKE filter sees only this test's kinds.
            string tag = TestDb.NewId();
            KindDS zeta = new KindDS(), alpha = new KindDS();
            // Zeta is of type 2 and alpha of type 1.
            string zetaId = MasterRows.Entry(zeta, "LocKind", "Name", "Zeta " + tag, "Type", 2);
            string alphaId = MasterRows.Entry(alpha, "LocKind", "Name", "Alpha " + tag, "Type", 1);
            Assert.True(kindDB.post(zeta, EntryEnum.Insert));
            Assert.True(kindDB.post(alpha, EntryEnum.Insert));

            // The list comes back alpha before zeta, in name order, not in the order the kinds
            // were posted.
            Assert.Equal(new object[] { alphaId, zetaId }, MasterRows.Column(kindDB.getKindListByCondi("Name LIKE '%" + tag + "'"), "locKindId"));
            Assert.Single(kindDB.getentityproperty(zetaId).Tables[0].Rows);
            // getKind picks type 2 only, so zeta is in the list and alpha is not.
            object[] picked = MasterRows.Column(new LocDB(TestDb.Login).getKind(), "lockindId");
            Assert.Contains(zetaId, picked);
            Assert.DoesNotContain(alphaId, picked);

            KindDS loaded = new KindDS();
            kindDB.fillByID(loaded, zetaId);
            loaded.Tables["LocKind"].Rows[0]["Name"] = "Omega " + tag;
            Assert.True(kindDB.post(loaded, EntryEnum.Modify));
            // After the rename, the kind's log row carries the new name as LogDesc.
            Assert.Equal("Omega " + tag, TestDb.Scalar("SELECT LogDesc FROM LogMast WHERE FactTableId = '" + zetaId + "'"));
        }
    }

    [Collection("db")]
    public class CompanyDBTests
    {
        private readonly CompanyDB companyDB = new CompanyDB(TestDb.Login);

        [Fact]
        public void TheCompanyRowIsSavedOverItsBackLogAndReadBack()
        {
            CompanyDS ds = new CompanyDS();
            companyDB.fillByID(ds, "#COMPANY");
            DataRow row = ds.Tables["Company"].Rows[0];
            // A random lock date 0 to 2999 days after 2090-01-01, so the value read back must come
            // from this post.
            DateTime lockDt = new DateTime(2090, 1, 1).AddDays(new Random().Next(3000));
            row["EDT"] = DateTime.Now;
            row["AddLockDt"] = lockDt;
            // The count of backlog rows before the save; the save adds exactly one.
            object backLogs = TestDb.Scalar("SELECT COUNT(*) FROM BackLog WHERE FactId = '#COMPANY'");

            Assert.True(companyDB.post(ds, EntryEnum.Modify));
            Assert.Equal(lockDt, companyDB.getCompanyInfo().Tables[0].Rows[0]["AddLockDt"]);
            Assert.Equal(lockDt, companyDB.getCompanyListByCondi("CompanyId = '#COMPANY'").Tables[0].Rows[0]["AddLockDt"]);
            Assert.Equal("01", companyDB.getActivePhID());
            Assert.Equal((int)backLogs + 1, TestDb.Scalar("SELECT COUNT(*) FROM BackLog WHERE FactId = '#COMPANY'"));
        }

        [Fact]
        public void TheYearSwitchSetsTheLocationsYearAndOpensTheYearOnce()
        {
            // The year switch takes the location and the year from the login, and the active place
            // id from Settings. That id is set to the new location here and put back in finally.
            string loc = TestDb.NewId(), phid = Settings.companyInfo.ActivePHID;
            MasterRows.Insert("LocSec", "LocSecId", loc, "Name", "Branch");
            LoginModel login = new LoginModel { UserId = "#ADMIN" };
            login.LocModel.locationID = loc;
            login.LocModel.yearStartDt = "2083-04-01";
            login.LocModel.yearEndDt = "2084-03-31";
            Settings.companyInfo.ActivePHID = loc;
            try
            {
                Assert.True(new CompanyDB(login).post());
                // Posting twice still opens the period once, as the count below shows.
                Assert.True(new CompanyDB(login).post());
            }
            finally
            {
                Settings.companyInfo.ActivePHID = phid;
            }

            Assert.Equal(new DateTime(2083, 4, 1), DateTime.Parse(new LocDB(login).getYearStartDate(loc)));
            Assert.NotEqual(string.Empty, companyDB.getLastEdtByLocSecID(loc));
            // #F8384 joins 83 and 84; there is one such row after two posts.
            Assert.Equal(1, TestDb.Scalar("SELECT COUNT(*) FROM FinPeriod WHERE FinPeriodId = '#F8384' AND YearEndDt = '2084-03-31'"));
        }

        [Fact]
        public void TheLastEntryAndTheLastSentNumbersAreTheLatestOnes()
        {
            string loc = TestDb.NewId(), fact = TestDb.NewId(), phid = Settings.companyInfo.ActivePHID;
            // The later EDT, 7 Feb 2030, is inserted first, so the answer is not just the last row
            // written.
            foreach (DateTime edt in new[] { new DateTime(2030, 2, 7, 9, 0, 0), new DateTime(2030, 1, 5, 10, 0, 0) })
                MasterRows.Insert("LogMast", "LogMastId", TestDb.NewId(), "FactTableId", fact, "LocId", loc, "EDT", edt);
            // Year 2029 has last dates of 3 and 9 Mar 2030; year 2030 has 20 Apr 2030.
            foreach (int day in new[] { 3, 9 })
                MasterRows.Insert("Trig_curAC", "Trig_curACId", TestDb.NewId(), "LocId", loc, "YearStartYr", 2029, "LastEdt", new DateTime(2030, 3, day));
            MasterRows.Insert("Trig_curAC", "Trig_curACId", TestDb.NewId(), "LocId", loc, "YearStartYr", 2030, "LastEdt", new DateTime(2030, 4, 20));
            TestDb.Execute("UPDATE Company SET LastSendTNo = 'A30038' WHERE CompanyId = '#COMPANY'");

            Settings.companyInfo.ActivePHID = loc;
            try
            {
                // The latest EDT at the active place, 7 Feb 2030, written day/month/year.
                Assert.Equal("07/02/2030", companyDB.getLastEntryDt());
            }
            finally
            {
                Settings.companyInfo.ActivePHID = phid;
            }
            // Within year 2029 the latest date is 9 Mar; the 2030 row is not counted, though its
            // date is later.
            Assert.Equal(new DateTime(2030, 3, 9), DateTime.Parse(companyDB.getTransactionLastEdtByLocSecID(loc, "2029")));
            Assert.Equal(2, companyDB.getLogMastDetByFactTableId(fact).Tables[0].Rows.Count);
            Assert.Equal("A30038", companyDB.getLastSendTNo(null));
            // getSendTno matches the SendTno column read straight from Company.
            Assert.Equal(TestDb.Scalar("SELECT SendTno FROM Company"), companyDB.getSendTno());
        }

        [Fact]
        public void TheProfitTransferIsDueWhereVouchersCameAfterTheYearsTransfer()
        {
            // Each of the three locations gets a voucher entered on 1 Jun 2085.
            string due = TestDb.NewId(), done = TestDb.NewId(), never = TestDb.NewId();
            foreach (string loc in new[] { due, done, never })
                MasterRows.Insert("Voucher", "VoucherId", TestDb.NewId(), "LocId", loc, "Dt", new DateTime(2085, 5, 1), "EDT", new DateTime(2085, 6, 1));
            // due's profit transfer for the year was entered on 15 May, before that voucher;
            // done's was entered on 1 Jul, after it; never has none.
            MasterRows.Insert("YWise", "YWiseId", TestDb.NewId(), "LocId", due, "Dt", new DateTime(2086, 3, 31), "EDT", new DateTime(2085, 5, 15));
            MasterRows.Insert("YWise", "YWiseId", TestDb.NewId(), "LocId", done, "Dt", new DateTime(2086, 3, 31), "EDT", new DateTime(2085, 7, 1));

            // The ids are joined with ',' between them. due and never come back and done does not.
            Assert.Equal(MasterRows.Sorted(due, never), MasterRows.Set(companyDB.getPLTransfer(due + "','" + done + "','" + never), "LocSecId"));
        }

        [Fact]
        public void VersionsAndMoratoriumDatesAreReadAndTheMinorVersionDatesWritten()
        {
            // Sets the version and moratorium columns on every Company row.
            TestDb.Execute("UPDATE Company SET MajorVer = '11', ScriptVer = '11.4', VersionDt = '2024-05-01', OldVersionDt = '2023-05-01', LnMrtFdt = '2020-03-01'");
            Assert.Equal("11", companyDB.getMajorVer("CompanyId = '#COMPANY'"));
            Assert.Equal("11.4", companyDB.getScriptVer("CompanyId = '#COMPANY'"));
            Assert.Equal(new DateTime(2024, 5, 1), DateTime.Parse(companyDB.getVersionDt()));
            Assert.Equal(new DateTime(2023, 5, 1), DateTime.Parse(companyDB.getOldVersionDt()));
            Assert.Equal(new DateTime(2020, 3, 1), companyDB.getLoanMoratariumDateList().Tables[0].Rows[0]["LnMrtFdt"]);

            // Kind 1 writes DLLVersionDt and kind 2 writes RptVersionDt, as the query on both
            // columns shows; each call returns OK.
            Assert.Equal("OK", companyDB.updateCompanyMinorVerDt("2024-06-01", 1));
            Assert.Equal("OK", companyDB.updateCompanyMinorVerDt("2024-06-02", 2));
            Assert.Equal(new DateTime(2024, 6, 2), TestDb.Scalar("SELECT RptVersionDt FROM Company WHERE DLLVersionDt = '2024-06-01'"));
            // Text that is not a date gives a message starting with ERR_ instead of OK.
            Assert.StartsWith("ERR_", companyDB.updateCompanyMinorVerDt("not a date", 1));
        }
    }
}
