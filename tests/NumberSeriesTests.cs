/*
 * Exercises number masks and number series against a live database through the `NoMaskDB` and
 * `NomastDB` data classes. `SaveMask` and `SaveSeries` post fixtures through the classes under
 * test, and `Location`, `Table` and `InTransaction` supply branch rows, empty row templates and a
 * committed transaction. Numbers come out of calls in a transaction, and the expected strings show
 * how prefixes, separators, suffixes and padded counters are laid out. Counters are checked per
 * date period, location, prefix and party scope. The duplicate checks for account and voucher
 * numbers are checked against rows inserted straight into the tables.
 */
using System;
using System.Data;
using System.Linq;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    [Collection("db")]
    public class NoMaskDBTests
    {
        /// <summary>A number mask saved through NoMaskDB.post: elements (type, width, fill) in their order.</summary>
        internal static string SaveMask(string name, params object[] elements)
        {
            // The dataset is filled by hand and posted with `EntryEnum.Insert`, so the mask goes
            // through the same post path the tests then read back from.
            NoMaskDS ds = new NoMaskDS();
            string id = TestDb.NewId();
            DataRow mask = ds.Tables["NoMask"].Rows.Add(id, name, 0);
            // The mask row gets a transaction number from `TranDB.getTranNo` before posting, as
            // every posted mask row here carries one.
            mask["TNo"] = TranDB.getTranNo(TestDb.Login);
            // Elements come in triples, so the loop steps by three and numbers each detail row by
            // its position. For example, `(1, 3, "0", 5, 6, "0")` gives two detail rows with
            // orders 1 and 2.
            for (int i = 0; i < elements.Length; i += 3)
                ds.Tables["NoMaskDet"].Rows.Add(TestDb.NewId(), id, elements[i], i / 3 + 1, elements[i + 1], elements[i + 2]);
            // The log row carries the mask id in its second column. The first test later reads
            // that value back as `LogDesc`.
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "NoMask");
            Assert.True(new NoMaskDB(TestDb.Login).post(ds, EntryEnum.Insert));
            return id;
        }

        [Fact]
        public void AMaskIsSavedWithItsElementsAndFoundForItsSeries()
        {
            // A mask is linked to a series by a `NoMastMask` row written directly, and both lookup
            // styles are then checked for a linked and an unlinked series.
            NoMaskDB noMaskDB = new NoMaskDB(TestDb.Login);
            string mask = SaveMask("Branch mask", 1, 3, "0", 5, 6, "0");
            string series = TestDb.NewId();
            TestDb.Execute("INSERT INTO NoMast (NoMastId, Name) VALUES ('" + series + "', 'Masked series')");
            TestDb.Execute("INSERT INTO NoMastMask (NoMastMaskId, NoMaskId, NoMastId) VALUES ('" + TestDb.NewId() + "', '" + mask + "', '" + series + "')");

            NoMaskDS ds = new NoMaskDS();
            noMaskDB.fillByID(ds, mask);
            Assert.Equal(2, ds.Tables["NoMaskDet"].Rows.Count);
            Assert.Equal(mask, ds.Tables["LogMast"].Rows[0]["LogDesc"]);
            Assert.Contains(noMaskDB.getNoMaskList().Tables[0].Rows.Cast<DataRow>(), r => (string)r["NoMaskId"] == mask);
            Assert.Equal("Masked series", noMaskDB.NoMaskDependency(mask).Tables[0].Rows.Cast<DataRow>().Single()["Name"]);
            Assert.Equal(mask, noMaskDB.getNoMaskIdByNoMastID(series));
            // For a series with no link, the lookup without a connection returns `#NOMASK1`, while
            // the connection-based overload below returns an empty string.
            Assert.Equal("#NOMASK1", noMaskDB.getNoMaskIdByNoMastID(TestDb.NewId()));
            using (IDbConnection cn = new DataBase(TestDb.Login).GetConnection())
            {
                Assert.Equal(mask, noMaskDB.getNoMaskIDByNoMastID(series, cn, null));
                Assert.Equal(string.Empty, noMaskDB.getNoMaskIDByNoMastID(TestDb.NewId(), cn, null));
                Assert.Equal(2, noMaskDB.GetNoMaskDetByNoMaskID(mask, cn, null).Tables[0].Rows.Count);
            }
        }
    }

    [Collection("db")]
    public class NomastDBTests
    {
        /// <summary>
        /// Each test uses one instance against the login from `TestDb`; the static helpers build
        /// their own.
        /// </summary>
        private readonly NomastDB nomastDB = new NomastDB(TestDb.Login);

        /// <summary>A number series and its configuration saved through NomastDB.post.</summary>
        internal static string SaveSeries(string genCode, string prdType, string pfix, string sfix, int entryType = 0, int chkDupli = 0, int enablePfix = 0, string maskId = null, int noMastType = 0, string separator = null)
        {
            // Posts one `Nomast` row with one `NoConfig` row and a log row using `EntryEnum.New`.
            // A mask link is added afterwards only when `maskId` is given.
            NomastDS ds = new NomastDS();
            string id = TestDb.NewId();
            // `SR` is the series abbreviation that `getNoPfixByID` and `getentityproperty` return
            // in the first test.
            DataRow mast = ds.Tables["Nomast"].Rows.Add(id, "Series " + id, "SR", "#S1", genCode);
            mast["NoMastType"] = noMastType;
            mast["BrPrefixType"] = 0;
            // The configuration starts on 2000-01-01, earlier than every date the tests pass to
            // `getNoConfig` and `newRefNo`. Its entry type, duplicate check and prefix flag
            // default to 0.
            DataRow config = ds.Tables["NoConfig"].Rows.Add(TestDb.NewId(), id, new DateTime(2000, 1, 1), null, prdType, pfix, sfix, entryType, chkDupli, enablePfix);
            config["SQSaparator"] = separator;
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "Nomast");
            Assert.True(new NomastDB(TestDb.Login).post(ds, EntryEnum.New));
            if (maskId != null)
                TestDb.Execute("INSERT INTO NoMastMask (NoMastMaskId, NoMaskId, NoMastId) VALUES ('" + TestDb.NewId() + "', '" + maskId + "', '" + id + "')");
            return id;
        }

        /// <summary>
        /// Inserts a branch with the given prefix and a year from 2024-04-01 to 2025-03-31. The
        /// numbering tests rely on that year to split counters by period.
        /// </summary>
        private static string Location(string prefix)
        {
            string id = TestDb.NewId();
            TestDb.Execute("INSERT INTO LocSec (LocSecId, Name, BrPfix, YearStartDt, YearEndDt) VALUES ('" + id + "', 'Branch " + prefix + "', '" + prefix + "', '2024-04-01', '2025-03-31')");
            return id;
        }

        /// <summary>
        /// Returns the first table of a query. With `WHERE 1 = 0` it yields an empty table that has
        /// the real column schema, used as a template for new rows.
        /// </summary>
        private static DataTable Table(string sql)
        {
            DataBase db = new DataBase(TestDb.Login);
            using (IDbConnection cn = db.GetConnection())
                return db.ExecuteDataset(cn, CommandType.Text, sql).Tables[0];
        }

        /// <summary>
        /// Runs `work` on a fresh connection and transaction and commits only if `work` returns. An
        /// exception skips `Commit` and leaves through the `using` blocks.
        /// </summary>
        private static T InTransaction<T>(Func<IDbTransaction, DataBase, T> work)
        {
            DataBase db = new DataBase(TestDb.Login);
            using (IDbConnection cn = db.GetConnection())
            using (IDbTransaction tran = cn.BeginTransaction())
            {
                T result = work(tran, db);
                tran.Commit();
                return result;
            }
        }

        [Fact]
        public void ASeriesIsSavedWithItsConfigurationAndListed()
        {
            // The series type is drawn from a wide range so that repeated runs on one database are
            // unlikely to register the same type code twice.
            int type = new Random().Next(1000, int.MaxValue);
            string typeName = "Series type " + type;
            PLCodeMastDBTests.SaveCode(typeName, "#NOMASTTYPE", type, null);
            string id = SaveSeries("LS", "#NY", "R", "", 0, 0, 1, null, type);
            // `BrPrefixType` is set directly because `SaveSeries` always posts 0, and
            // `getBrPrefixTypeByNoMastId` is expected to return 1.
            TestDb.Execute("UPDATE NoMast SET BrPrefixType = 1 WHERE NoMastId = '" + id + "'");
            string vcType = TestDb.NewId();
            // A master row tied to this series and to `vcType` lets `GetNoMastByVcTypeID` find the
            // series by voucher type.
            AllmastDBTests.SaveMaster(TestDb.NewId(), "Receipts " + id, null, 2, r => { r["NoMastId"] = id; r["AllSuperId"] = vcType; });

            NomastDS ds = new NomastDS();
            nomastDB.fillByID(ds, id);
            Assert.Equal("#NY", ds.Tables["NoConfig"].Rows[0]["PrdTypeId"]);
            ds.Tables["Nomast"].Rows[0]["Name"] = "Renamed " + id;
            ds.Tables["NoConfig"].Rows[0]["Pfix"] = "RR";
            // Renaming and changing the prefix, then posting with `Modify`, must change what
            // `getNoConfig` reads. The `BackLog` row must still hold the old name.
            Assert.True(nomastDB.post(ds, EntryEnum.Modify));
            Assert.Equal("RR", nomastDB.getNoConfig(id, DateTime.Today, "#L1", "#S1", null, null).pPfix);
            Assert.Contains("Series " + id, (string)TestDb.Scalar("SELECT xmlDs FROM BackLog WHERE FactId = '" + id + "'"));
            nomastDB.fillByID(ds = new NomastDS(), id);
            Assert.Equal("Renamed " + id, ds.Tables["LogMast"].Rows[0]["LogDesc"]);
            Assert.Equal(id, nomastDB.getByName("Renamed " + id));
            Assert.Equal("LS", nomastDB.getNoGenCode(id));
            Assert.Equal("SR", nomastDB.getNoPfixByID(id));
            Assert.Equal(1, nomastDB.getBrPrefixTypeByNoMastId(id));
            Assert.Equal("SR", nomastDB.getentityproperty(id).Tables[0].Rows[0]["Abrv"]);
            Assert.Equal(type, nomastDB.getByID(id).Tables[0].Rows[0]["NoMastType"]);
            // The list by condition returns the type's registered name in the `NoMastType` column,
            // not the number stored on the series.
            Assert.Equal(typeName, nomastDB.getNoMastListByCondi("NoMast.NoMastId = '" + id + "'").Tables[0].Rows[0]["NoMastType"]);
            Assert.Contains(nomastDB.getNoMastListBySecId("#S1").Tables[0].Rows.Cast<DataRow>(), r => (string)r["nomastid"] == id);
            Assert.Contains(nomastDB.getNoMastList(0).Tables[0].Rows.Cast<DataRow>(), r => (string)r["nomastid"] == id);
            Assert.Equal(id, nomastDB.GetNoMastByVcTypeID(vcType).Tables[0].Rows.Cast<DataRow>().Single()["nomastid"]);
            Assert.True(nomastDB.isAdditionalSequenceFound(id));
            Assert.False(nomastDB.isAdditionalSequenceFound(TestDb.NewId()));

            NomastDS proposed = new NomastDS();
            string proposedId = TestDb.NewId();
            proposed.Tables["Nomast"].Rows.Add(proposedId, "Proposed " + proposedId);
            // A series posted through `postEntryMode` with mode 1 reports success, yet `getByName`
            // cannot find it by name afterwards.
            Assert.True(nomastDB.postEntryMode(proposed, EntryEnum.New, 1));
            Assert.Null(nomastDB.getByName("Proposed " + proposedId));
        }

        [Fact]
        public void NumbersCountOnPerPeriodAndScopeAndAreRefusedWithoutAConfiguration()
        {
            // The series uses separator `-` and suffix `/X`, so each number reads prefix,
            // separator, count, suffix.
            string series = SaveSeries("L", "#NY", "RC", "/X", separator: "-");
            string one = Location("L1"), two = Location("L2");
            // Each call draws one number in its own committed transaction, so later calls see the
            // counters left by earlier ones.
            Func<string, DateTime, Number> next = (loc, dt) => InTransaction((t, db) => nomastDB.newRefNo(series, loc, "#S1", "", "", dt, t, db));

            // Counts are kept per branch and per period. In branch one, 2024-04-01 and 2025-03-31
            // fall in the same year and give 1 and 2. Branch two starts at 1, and branch one on
            // 2025-04-01 starts again at 1.
            Assert.Equal(new[] { "RC-1/X", "RC-2/X", "RC-1/X", "RC-1/X" }, new[] {
                next(one, new DateTime(2024, 4, 1)).no, next(one, new DateTime(2025, 3, 31)).no, next(two, new DateTime(2024, 6, 1)).no, next(one, new DateTime(2025, 4, 1)).no });
            // A later date in the 2024 period of branch one continues that counter at 3. This call
            // passes the extra trailing empty string argument.
            Number third = InTransaction((t, db) => nomastDB.newRefNo(series, one, "#S1", "", "", new DateTime(2024, 5, 1), t, db, ""));
            Assert.Equal(new object[] { 3, "RC", "/X", "L" }, new object[] { third.vcNo, third.pPfix, third.sPfix, third.noGenCode });

            Number config = nomastDB.getNoConfig(series, new DateTime(2024, 5, 1), one, "#S1", null, null);
            Assert.Equal(new object[] { "#NY", "RC", 0, "L" }, new object[] { config.prdTypeId, config.pPfix, config.noEntryType, config.noGenCode });
            string configId = nomastDB.getLatestConfigMastIdByNomastid(series);
            // The expected three configuration counter rows match the three counters started
            // above: branch one in two periods and branch two in one.
            Assert.Equal(3, nomastDB.getNoTranIdByNoConfigId(configId).Tables[0].Rows.Count);
            Assert.EndsWith("4", nomastDB.getLastNoByNoMastID(series));
            // An unknown configuration id yields `"0"` rather than an error.
            Assert.Equal("0", nomastDB.getLatestNobyNoConfigID(TestDb.NewId()));

            string bare = TestDb.NewId();
            TestDb.Execute("INSERT INTO NoMast (NoMastId, Name) VALUES ('" + bare + "', 'No configuration')");
            // A series with no configuration row cannot issue a number: `newRefNo` throws a plain
            // `Exception` with this message, and `getNoConfig` throws `DALException`.
            Assert.Equal("Invalid Number (Number is Empty)", Assert.Throws<Exception>(() => InTransaction((t, db) => nomastDB.newRefNo(bare, one, "#S1", "", "", DateTime.Today, t, db))).Message);
            Assert.Throws<DALException>(() => nomastDB.getNoConfig(bare, DateTime.Today, one, "#S1", null, null));
        }

        [Fact]
        public void AnAdditionalPrefixAndTheScopesOfAPartyKeepCountersOfTheirOwn()
        {
            // The last argument turns on the prefix flag of the configuration, and `newAcNo` is
            // then called with an extra prefix per number.
            string series = SaveSeries("N", "#NR", "", "", 0, 0, 1);
            Func<string, Number> next = pfix => InTransaction((t, db) => new NomastDB(TestDb.Login).newAcNo(series, pfix, t));
            // Each extra prefix keeps its own counter: GL counts 1 and 2, while HL starts again at
            // 1.
            Assert.Equal(new[] { "GL1", "GL2", "HL1" }, new[] { next("GL").no, next("GL").no, next("HL").no });

            // `ON CONFLICT DO NOTHING` lets these fixed mask rows be inserted on every run without
            // failing when they already exist.
            TestDb.Execute("INSERT INTO NoMask (NoMaskId, Name) VALUES ('#NOMASK4', 'District Taluk Number') ON CONFLICT DO NOTHING");
            TestDb.Execute("INSERT INTO NoMaskDet (NoMaskDetID, NoMaskID, NoElementType, NoElementOrd, ElementWidth, PrefixChar) VALUES " +
                           "('#NOMASK4-7', '#NOMASK4', 7, 1, 2, '0'), ('#NOMASK4-8', '#NOMASK4', 8, 2, 2, '0'), ('#NOMASK4-5', '#NOMASK4', 5, 3, 4, '0') ON CONFLICT DO NOTHING");
            string parties = SaveSeries("DT", "#NR", "", "");
            string district = TestDb.NewId();
            Func<string, string, Number> party = (taluk, talukCode) => InTransaction((t, db) => nomastDB.newPartyNo(parties, "#L1", "#S1", district, taluk, "L", "S", "7", talukCode, t, db));
            Number first = party("T1", "1");
            // The expected `07010001` lines up with the widths 2, 2 and 4 of the `#NOMASK4`
            // elements with fill `0`: `07`, then `01`, then `0001`. Taluk T1 counts on to 2, and
            // taluk T2 starts again at 1.
            Assert.Equal(new[] { "07010001", "07010002", "07020001" }, new[] { first.no, party("T1", "1").no, party("T2", "2").no });
            Assert.Equal("CU_L_S_7_1_1", nomastDB.getIdForParty(first, "CU"));
            // The manual form takes the count as a given number, 9, so no counter is drawn. It
            // pads it the same way as the generated numbers above.
            Assert.Equal("07030009", nomastDB.newPartyNoByMannual("#PG", "L", "S", "", 9, "", "7", "3", null, null).no);
        }

        [Fact]
        public void MasksWriteTheNumberWithTheLocationSectionAndAccountPrefixes()
        {
            // The mask gives five elements with widths 3, 2, 0, 5 and 0. The two zero-width
            // elements add their value unpadded or nothing.
            string mask = NoMaskDBTests.SaveMask("Account mask", 1, 3, "0", 2, 2, "0", 3, 0, "", 5, 5, "0", 6, 0, "");
            string series = SaveSeries("L", "#NR", "", "", 0, 0, 0, mask);
            string head = TestDb.NewId();
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Name, Pfix) VALUES ('" + head + "', 'Savings', 'SB')");

            Number number = InTransaction((t, db) => nomastDB.newAcNo(series, head, "#L1", "#S1", "7", "3", t, db));
            // The expected value splits as `007`, `03`, `SB`, `00001`. These are the two passed
            // codes and the account head's prefix `SB`, each set to the width of its element, with
            // the counter last.
            Assert.Equal("00703SB00001", number.no);
            // `shortAc` holds the bare count without the mask padding.
            Assert.Equal("1", number.shortAc);
            Assert.Equal("CU_" + head + "_7_3__1_", nomastDB.getIdForSubAccount(number, head, "CU"));
            // This call passes `7` in both code positions. The second code then shows as `00`
            // while the counter of the same series goes on to 2.
            Assert.Equal("00700SB00002", InTransaction((t, db) => nomastDB.newOtherMasterNo(series, head, "#L1", "#S1", "7", "7", t, db, "")).no);
            Assert.Equal(mask, nomastDB.getNoMaskIdByNoMastID(series));
            Assert.Equal(5, nomastDB.getNomaskDetByNomaskID(mask).Tables[0].Rows.Count);
            Assert.Equal(5, nomastDB.getNoWidthByNoMaskID(mask));
            Assert.Single(nomastDB.getNomaskDetRows("NoMaskID = '" + mask + "' AND NoElementType = 3").Tables[0].Rows);
            Assert.Equal(mask, nomastDB.GetNoMaskIDByCondi("NoMastId = '" + series + "'"));

            int type = new Random().Next(1000, int.MaxValue);
            string typed = SaveSeries("L", "#NR", "T", "", 0, 0, 0, null, type);
            // A mask linked by series type, with no series id, is found for a series of that type.
            TestDb.Execute("INSERT INTO NoMastMask (NoMastMaskId, NoMaskId, NoMastType) VALUES ('" + TestDb.NewId() + "', '" + mask + "', " + type + ")");
            Assert.Equal(mask, nomastDB.getNoMaskIdByNoMastID(typed));
            // A series with no link of either kind falls back to `#NOMASK1`.
            Assert.Equal("#NOMASK1", nomastDB.getNoMaskIdByNoMastID(SaveSeries("L", "#NR", "", "")));
            // With no series, the number is just the prefix, count and suffix joined: `P` + 12 +
            // `S`.
            Assert.Equal("P12S", nomastDB.setAccountNoAsPerNoMask(new Number { pPfix = "P", vcNo = 12, sPfix = "S" }).no);
            Assert.Equal("P12S", nomastDB.newPayOrgNoByMannual("", "", "P", 12, "S", null, null).no);
            Assert.Equal("P1", InTransaction((t, db) => nomastDB.newPayOrgNo(SaveSeries("L", "#NR", "P", ""), "#L1", "#S1", "", "", t, db)).no);
            Assert.Equal("CU_L_S_P_12_S", nomastDB.getIdForPayOrgMast(new Number { locPfix = "L", secPfix = "S", pPfix = "P", vcNo = 12, sPfix = "S" }, "CU"));
            Assert.Equal(5, nomastDB.getNomaskDetByNoMaskDetID("#NOMASK1-5").Tables[0].Rows[0]["NoElementType"]);

            TestDb.Execute("INSERT INTO NoMask (NoMaskId, Name, NoGenCode) VALUES ('#NOMASKORGMAST', 'Location Section Number', 'ORG') ON CONFLICT DO NOTHING");
            TestDb.Execute("INSERT INTO NoMaskDet (NoMaskDetID, NoMaskID, NoElementType, NoElementOrd, ElementWidth, PrefixChar) VALUES " +
                           "('#NOMASKORGMAST-1', '#NOMASKORGMAST', 1, 1, 0, ''), ('#NOMASKORGMAST-2', '#NOMASKORGMAST', 2, 2, 0, ''), ('#NOMASKORGMAST-5', '#NOMASKORGMAST', 5, 3, 4, '0') ON CONFLICT DO NOTHING");
            // The `#NOMASKORGMAST` elements have widths 0, 0 and 4, so `K` and `E` go in unpadded
            // followed by a four-digit count: `KE0001`.
            Number org = InTransaction((t, db) => nomastDB.newAcNoOrgMast(SaveSeries("L", "#NR", "", ""), "#L1", "#S1", "K", "E", t, db));
            Assert.Equal("KE0001", org.no);
            Assert.Equal("CU_KE1", nomastDB.getIdForOrgMast(org, "CU"));
            Assert.Equal("KE0042", nomastDB.newOrgMastAcNoByManual("K", "E", "", 42, "", "01").no);
            Assert.Contains(nomastDB.getNoMaskListByNoGenCode("ORG").Tables[0].Rows.Cast<DataRow>(), r => (string)r["NoMaskId"] == "#NOMASKORGMAST");
            // The party codes come back in this exact order, so the comparison checks order as
            // well as content.
            Assert.Equal(new[] { "S", "LS", "L", "LA", "DT", "SF" }, nomastDB.GetNoGenCodeForParty().Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["Code"]));
            Assert.Equal("N", nomastDB.GetNoGenCodeForShareAndTran().Tables[0].Rows[4]["Code"]);
        }

        [Fact]
        public void AnAccountGetsItsNumberAndARepeatedNumberIsRefused()
        {
            string series = SaveSeries("L", "#NR", "", "");
            string loc = Location("B1"), head = TestDb.NewId();
            // An empty table with the `AcMast` schema serves as the template for each new account
            // row.
            DataTable acMast = Table("SELECT * FROM AcMast WHERE 1 = 0");
            Func<int, string, DataRow> newAccount = (entryType, account) =>
            {
                DataRow row = acMast.NewRow();
                row["AcMastId"] = TestDb.NewId();
                row["NoMastId"] = series;
                row["AcParentId"] = head;
                row["LocId"] = loc;
                row["SecId"] = loc;
                row["NoEntryType"] = entryType;
                // Entry type 0 lets the number be generated, so `Vcno` and `Pfix` start empty. Any
                // other type keeps the manual count 5 and prefix `M`.
                row["Vcno"] = entryType == 0 ? 0 : 5;
                row["Pfix"] = entryType == 0 ? "" : "M";
                row["Account"] = account;
                acMast.Rows.Add(row);
                return row;
            };

            DataRow first = newAccount(0, null);
            Number number = InTransaction((t, db) => nomastDB.createNewAccountNumber(first, t, db));
            // The generated account is written to `AcMast` so that the duplicate checks and the
            // common numbering below can see it.
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Account, AcParentId, Vcno) VALUES ('" + first["AcMastId"] + "', '" + first["Account"] + "', '" + head + "', 1)");
            Assert.Equal(new object[] { "1", 1, "1" }, new[] { first["Account"], first["vcno"], first["AccountK"] });
            Assert.Equal("1", number.no);
            DataRow manual = newAccount(1, null);
            InTransaction((t, db) => nomastDB.createNewAccountNumber(manual, t, db));
            // A manual account number is its prefix followed by its count: `M` + 5.
            Assert.Equal("M5", manual["Account"]);
            DataRow common = newAccount(0, null);
            InTransaction((t, db) => nomastDB.createNewCommonAccountNumber(common, t, db, "Account", "AcParentId"));
            // The common numbering continues after the saved account and gives `2`.
            Assert.Equal("2", common["Account"]);

            // A new account reusing the saved number `1` is refused. The saved row itself passes
            // when modified, and `M5` passes because it was never written to the table.
            Assert.False(InTransaction((t, db) => nomastDB.validateDuplicateAccountNumber(newAccount(1, "1"), EntryEnum.New, t, db)));
            Assert.True(InTransaction((t, db) => nomastDB.validateDuplicateAccountNumber(first, EntryEnum.Modify, t, db)));
            Assert.True(InTransaction((t, db) => nomastDB.validateDuplicateAccountNumber(newAccount(1, "M5"), EntryEnum.New, t, db)));

            // Both ids start `CU_SR^B1`. The fifth argument is inserted before the running count
            // only when it is not empty, and the count goes from 3 to 4 between the calls.
            Assert.Equal("CU_SR^B1B13", nomastDB.newId(series, loc, loc, "B1", "B1", "CU"));
            Assert.Equal("CU_SR^B14", nomastDB.newId(series, loc, loc, "B1", "", "CU"));
        }

        [Fact]
        public void AVoucherGetsItsNumberAndAManualNumberIsCheckedForRepeatsInItsYear()
        {
            string auto = SaveSeries("LS", "#NY", "SB", "");
            string manual = SaveSeries("L", "#NY", "", "", 1, 1), monthly = SaveSeries("L", "#NT", "", "", 1, 1);
            string loc = Location("V1");
            // The table gets the real table name and key before rows are added. The manual-number
            // check receives this table along with each row.
            DataTable bills = Table("SELECT * FROM Billmast WHERE 1 = 0");
            bills.TableName = "Billmast";
            bills.PrimaryKey = new[] { bills.Columns["BillmastId"] };
            Func<string, int, DateTime, DataRow> newBill = (seriesId, vcno, dt) =>
            {
                DataRow row = bills.NewRow();
                row["BillmastId"] = TestDb.NewId();
                row["NoMastId"] = seriesId;
                // Bills of the automatic series leave the number to be generated. Bills of the
                // other series carry the manual prefix `M` and the count passed in.
                row["NoEntryType"] = seriesId != auto ? 1 : 0;
                row["Pfix"] = seriesId != auto ? "M" : "";
                row["Vcno"] = vcno;
                row["Dt"] = dt;
                row["LocId"] = loc;
                row["SecId"] = loc;
                bills.Rows.Add(row);
                return row;
            };

            DataRow bill = newBill(auto, 0, new DateTime(2024, 6, 1));
            InTransaction((t, db) => { nomastDB.createNewTransactionNumber(bill, "BillNo", "Dt", t, db); return 0; });
            DataRow next = newBill(auto, 0, new DateTime(2024, 6, 2));
            InTransaction((t, db) => { nomastDB.createNewTransactionAutoNumberOnly(next, auto, "BillNo", "Dt", t, db); return 0; });
            // The automatic series prefixes `SB` to a counter, and the second bill, on the next
            // day, gets 2.
            Assert.Equal(new object[] { "SB1", "SB", 1, "SB2", 2 }, new[] { bill["BillNo"], bill["Pfix"], bill["Vcno"], next["BillNo"], next["Vcno"] });

            DataRow saved = newBill(manual, 7, new DateTime(2024, 6, 1));
            InTransaction((t, db) => { nomastDB.createNewTransactionNumber(saved, "BillNo", "Dt", t, db); return 0; });
            Assert.Equal("M7", saved["BillNo"]);
            TestDb.Execute("INSERT INTO Billmast (BillmastId, BillNo, NoMastId, Dt, LocId, SecId) VALUES ('" + saved["BillmastId"] + "', 'M7', '" + manual + "', '2024-06-01', '" + loc + "', '" + loc + "')");
            // The check is given the branch and the 2024-04-01 to 2025-03-31 year along with the
            // bill's date.
            Func<DataRow, bool> valid = row => InTransaction((t, db) => nomastDB.validateDuplicateTransactionManualNumber(row, bills, "BillNo", "Dt", t, db, loc, "2024-04-01", "2025-03-31", loc));

            DataRow again = newBill(manual, 7, new DateTime(2025, 1, 10));
            again["BillNo"] = "M7";
            DataRow nextYear = newBill(manual, 7, new DateTime(2025, 4, 10));
            nextYear["BillNo"] = "M7";
            // `M7` again within the same year is refused. The saved bill itself passes, and the
            // same number in the next year passes.
            Assert.Equal(new[] { false, true, true }, new[] { valid(again), valid(saved), valid(nextYear) });

            // a number of the next year's (the next month's) first day is no repeat of this year's (this month's)
            TestDb.Execute("INSERT INTO Billmast (BillmastId, BillNo, NoMastId, Dt, LocId, SecId) VALUES ('" + TestDb.NewId() + "', 'M9', '" + manual + "', '2025-04-01', '" + loc + "', '" + loc + "'), "
                           + "('" + TestDb.NewId() + "', 'M9', '" + monthly + "', '2024-07-01', '" + loc + "', '" + loc + "')");
            Func<string, DateTime, DataRow> m9 = (seriesId, dt) => { DataRow row = newBill(seriesId, 9, dt); row["BillNo"] = "M9"; return row; };
            // The year series refuses `M9` only in the year of its saved 2025-04-01 bill. The
            // `#NT` series refuses it only within July 2024, the month of its saved bill.
            Assert.Equal(new[] { true, false, true, false }, new[] { valid(m9(manual, new DateTime(2025, 3, 31))), valid(m9(manual, new DateTime(2025, 6, 1))),
                                                                      valid(m9(monthly, new DateTime(2024, 6, 30))), valid(m9(monthly, new DateTime(2024, 7, 20))) });
            Assert.Single(nomastDB.getLastNo(manual, "Billmast", "NoMastId = '" + manual + "' AND BillNo = 'M7").Tables[0].Rows);
        }
    }
}
