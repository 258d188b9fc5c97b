/*
 * Integration tests for the voucher, provision, bill-type and cancel-rule data-access classes, run
 * against a live database through TestDb. VoucherBooks holds the shared fixture state: a login
 * built once, a number series created on first use, plus helpers that insert accounts and
 * locations and build vouchers as datasets. Saving goes through VoucherBooks.Save, which locks the
 * line accounts and posts inside one transaction. Every test class sits in the "db" collection, so
 * xUnit runs them one after another over the same static login, series and number counter. Tests
 * keep their assertions apart from other rows by using fresh ids, fresh locations or fresh voucher
 * types in their conditions.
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
    /// <summary>The books the voucher and stock jobs work on: a login with its year and SDID filter, a number series, accounts.</summary>
    internal static class VoucherBooks
    {
        /// <summary>
        /// Built on the first read of Login and reused by every test class for the rest of the
        /// process.
        /// </summary>
        private static LoginModel login;
        /// <summary>
        /// Holds the NoMast id once the series rows are inserted, so each voucher and provision in
        /// a run shares one series and its duplicate check.
        /// </summary>
        private static string series;

        /// <summary>
        /// Takes only the user and active location and section ids from TestDb.Login. It then pins
        /// the location and section, the year bounds and the SDID filter on a new object, so the
        /// shared TestDb login is left unchanged. Every voucher date the tests use falls inside
        /// these year bounds.
        /// </summary>
        internal static LoginModel Login
        {
            get
            {
                // Every test constructs its data-access objects from this property, so the null
                // check makes them all share one LoginModel instance.
                if (login == null)
                {
                    LoginModel l = TestDb.Login;
                    login = new LoginModel { UserId = l.UserId, ActiveLocId = l.ActiveLocId, ActiveSecId = l.ActiveSecId };
                    login.LocModel.locationID = "#L1";
                    login.LocModel.SecID = "#L1";
                    login.LocModel.yearStartDt = "2090-04-01";
                    login.LocModel.yearEndDt = "2091-03-31";
                    login.UserModel.sDIDMasterFilter = "SDID = 'A'";
                }
                return login;
            }
        }

        /// <summary>A series numbered by hand (Pfix + VcNo + Sfix) that refuses a number given twice.</summary>
        internal static string Series
        {
            get
            {
                if (series == null)
                {
                    // Because the series id is new in each process, fixed numbers such as 7001
                    // only clash with vouchers from the same run.
                    series = TestDb.NewId();
                    // Both inserts go in one Execute call. The NoConfig row sets NoEntryType 1 and
                    // ChkDupli 1, which the saving tests depend on to get a "Duplicate Number"
                    // error when a number is reused.
                    TestDb.Execute("INSERT INTO NoMast (NoMastId, Name, Abrv) VALUES ('" + series + "', 'Journal', 'JV');" +
                        "INSERT INTO NoConfig (NoConfigId, NoMastId, Dt, PrdTypeId, NoEntryType, ChkDupli) VALUES ('" + TestDb.NewId() + "', '" + series + "', '2000-01-01', '#NR', 1, 1)");
                }
                return series;
            }
        }

        /// <summary>
        /// Inserts an account at location #L1 and returns its new id. Account gets the first three
        /// letters of the name in upper case and Pfix the first two, so "Cash" becomes CAS and CA.
        /// A name shorter than three characters makes Substring throw. A null parent is written as
        /// SQL NULL. balSheet defaults to 1.
        /// </summary>
        internal static string Account(int type, string name, string parent = null, int balSheet = 1)
        {
            string id = TestDb.NewId();
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Account, Name, Pfix, Type, AcParentId, BalSheet, LocId) VALUES ('" + id + "', '" +
                name.Substring(0, 3).ToUpper() + "', '" + name + "', '" + name.Substring(0, 2).ToUpper() + "', " + type + ", " +
                (parent == null ? "NULL" : "'" + parent + "'") + ", " + balSheet + ", '#L1')");
            return id;
        }

        /// <summary>A voucher as the business layer makes it; lines are (head, sub-account, dr, cr).</summary>
        internal static VoucherDS NewVoucher(string locId, DateTime dt, int vcNo, string vcTypeSubId, params object[][] lines)
        {
            // Fills the dataset the same way the business layer would, so post and the duplicate
            // check see realistic rows. Nothing is written until Save is called.
            VoucherDS ds = new VoucherDS();
            string id = TestDb.NewId();
            DataRow bill = ds.Tables["Billmast"].NewRow();
            // The bill number the tests expect is Pfix plus VcNo plus Sfix, for example "JV/" with
            // 7001 gives JV/7001.
            bill["BillMastId"] = id; bill["Pfix"] = "JV/"; bill["VcNo"] = vcNo; bill["Sfix"] = ""; bill["Dt"] = dt; bill["Tm"] = "10:30";
            bill["NoMastId"] = Series; bill["NoEntryType"] = 1; bill["LocId"] = locId; bill["SecId"] = locId; bill["VcTypeId"] = "#1";
            bill["VcTypeSubId"] = vcTypeSubId; bill["VoFormType"] = 1; bill["UN"] = "admin"; bill["uid"] = "#ADMIN"; bill["mid"] = "#MJV";
            // Totals are summed from the line tuples. Lines (rent, 500, 0) and (cash, 0, 500) give
            // TotDr 500 and TotCr 500.
            bill["TotDr"] = lines.Sum(l => Convert.ToDecimal(l[2])); bill["TotCr"] = lines.Sum(l => Convert.ToDecimal(l[3]));
            // Each call draws a new transaction number from TranDB. The first test expects post to
            // copy it onto the LogMast row.
            bill["TNo"] = TranDB.getTranNo(Login);
            ds.Tables["Billmast"].Rows.Add(bill);
            // Values are added by position, so their order must follow the column order of the
            // BillExtra table in VoucherDS.
            ds.Tables["BillExtra"].Rows.Add(TestDb.NewId(), id, dt, 0m);
            int slNo = 0;
            foreach (object[] l in lines)
            {
                DataRow v = ds.Tables["Voucher"].Rows.Add(TestDb.NewId(), id, l[0], l[0], l[1], l[2], l[3], "line " + (++slNo));
                v["SlNo"] = slNo; v["Dt"] = dt; v["LocId"] = locId; v["SecId"] = locId;
            }
            // The narration text carries the voucher number.
            // VouchersAreFoundByConditionNumberAndId reads it back through getByCondi.
            ds.Tables["Narration"].Rows.Add(TestDb.NewId(), id, "Being paid " + vcNo);
            // The log row names Billmast as its table. After the save, the first test expects its
            // LogDesc to hold the bill number.
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "Billmast");
            return ds;
        }

        /// <summary>A saved voucher loaded for a change, without the blank rows the load gives its empty tables.</summary>
        internal static VoucherDS Load(string id)
        {
            // Rows whose first primary-key column is null are the blanks. This relies on every
            // table in VoucherDS having a primary key, because PrimaryKey[0] is read for each
            // table.
            VoucherDS ds = new VoucherDS();
            new VoucherDB(Login).fillByID(ds, id);
            foreach (DataTable table in ds.Tables)
                foreach (DataRow blank in table.Rows.Cast<DataRow>().Where(r => r.IsNull(table.PrimaryKey[0])).ToArray())
                    blank.Delete();
            return ds;
        }

        internal static string Save(VoucherDS ds, EntryEnum entry = EntryEnum.Add)
        {
            // prepareDsForUpdation runs before the connection opens, so the dataset is ready for
            // the given entry mode before anything is locked or posted.
            DataBase dataBase = new DataBase(Login);
            dataBase.prepareDsForUpdation(ds, "Billmast", entry);
            using (IDbConnection cn = dataBase.GetConnection())
            using (IDbTransaction tran = cn.BeginTransaction())
            {
                // the heads of the lines stay locked until the voucher is posted
                TranDB.lockAcmast(dataBase, tran, "'" + string.Join("','", ds.Tables["Voucher"].Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted).Select(r => r["AcMastId"])) + "'");
                // Commit is reached only if post returns. An exception leaves the transaction
                // uncommitted when the using block disposes it, and the exception reaches the
                // caller, which is how the duplicate tests observe DALException.
                new VoucherDB(Login).post(ds, entry, tran, dataBase);
                tran.Commit();
            }
            // Returns the id of the first Billmast row, which the tests then use as the voucher's
            // key.
            return ds.Tables["Billmast"].Rows[0]["BillMastId"].ToString();
        }

        /// <summary>
        /// The counter is seeded from the current millisecond count modulo 100,000,000, so it
        /// starts below that bound and stays well inside int range. If the remainder is 12,345,678,
        /// the first NextNo returns 12,345,679.
        /// </summary>
        private static int lastNo = (int)(DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond % 100000000);

        /// <summary>A number no other run has used (runs are more than a second apart and use fewer than a thousand).</summary>
        internal static int NextNo()
        {
            // The counter is not synchronised. Because all test classes share the "db" collection,
            // they do not call it at the same time.
            return ++lastNo;
        }

        /// <summary>
        /// Inserts a location with BrPfix BR, which the print test reads back as BrPfix. The name
        /// uses the first four characters of the new id. Tests that count or total by location use
        /// a fresh one, so rows from other tests do not add to their numbers.
        /// </summary>
        internal static string Location()
        {
            string id = TestDb.NewId();
            TestDb.Execute("INSERT INTO LocSec (LocSecId, Name, BrPfix, IsLoc) VALUES ('" + id + "', 'Branch " + id.Substring(0, 4) + "', 'BR', 1)");
            return id;
        }

        /// <summary>The first column of the rows a query gives, as text.</summary>
        internal static string[] Column(string sql)
        {
            // Opens its own connection for each query and returns column 0 of the first result
            // table. A NULL value becomes an empty string through ToString.
            DataBase dataBase = new DataBase(Login);
            using (IDbConnection cn = dataBase.GetConnection())
                return dataBase.ExecuteDataset(cn, CommandType.Text, sql).Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray();
        }

        internal static string In(params string[] ids)
        {
            // Quotes and joins the ids: In("a", "b") gives ('a','b'), and no ids gives ('').
            return "('" + string.Join("','", ids) + "')";
        }
    }

    /// <summary>
    /// Sharing the "db" collection with the other test classes makes xUnit run them one at a time,
    /// which the shared static state in VoucherBooks needs.
    /// </summary>
    [Collection("db")]
    public class VoucherDBTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets a new VoucherDB
        /// over the same shared login.
        /// </summary>
        private readonly VoucherDB voucherDB = new VoucherDB(VoucherBooks.Login);

        [Fact]
        public void ASavedVoucherIsNumberedLoadedAndRefusedASecondTime()
        {
            // The rent account is given balSheet 3 instead of the default 1. Both accounts are
            // new, so the lock and post touch only rows from this test.
            string cash = VoucherBooks.Account(2, "Cash"), rent = VoucherBooks.Account(2, "Rent", balSheet: 3);
            VoucherDS ds = VoucherBooks.NewVoucher("#L1", new DateTime(2090, 6, 1), 7001, "#JV", new object[] { rent, null, 500m, 0m }, new object[] { cash, null, 0m, 500m });
            string id = ds.Tables["Billmast"].Rows[0]["BillMastId"].ToString(), refId = TestDb.NewId();
            // The reference rows are linked to the voucher by its id. The save is expected to fill
            // their RefNo with the bill number.
            ds.Tables["AcRefMast"].Rows.Add(refId, "NEW", new DateTime(2090, 6, 1), rent, rent, null, id);
            ds.Tables["AcRefDet"].Rows.Add(TestDb.NewId(), refId, 4, rent, null, id);
            VoucherBooks.Save(ds);

            VoucherDS loaded = new VoucherDS();
            voucherDB.fillByID(loaded, id);
            // BillNo is expected to be built by the save from the Pfix and VcNo the voucher
            // carries.
            Assert.Equal("JV/7001", loaded.Tables["Billmast"].Rows[0]["BillNo"]);
            // The Dr values come back in line order, 500 for rent and then 0 for cash.
            Assert.Equal(new[] { 500m, 0m }, loaded.Tables["Voucher"].Rows.Cast<DataRow>().Select(r => (decimal)r["Dr"]));
            Assert.Equal("Being paid 7001", loaded.Tables["Narration"].Rows[0]["Narration"]);
            Assert.Equal("JV/7001", loaded.Tables["AcRefMast"].Rows[0]["RefNo"]);
            Assert.Equal("JV/7001", loaded.Tables["LogMast"].Rows[0]["LogDesc"]);
            // The log row must carry the same transaction number as the voucher it logs.
            Assert.Equal(loaded.Tables["Billmast"].Rows[0]["TNo"], loaded.Tables["LogMast"].Rows[0]["TNo"]);

            // This voucher reuses 7001 in the same series with a different date and amount.
            // Because the series sets ChkDupli, the save must fail. The error's own message starts
            // with "Duplicate Number", unlike the provision test, which finds that text on the
            // inner exception.
            VoucherDS again = VoucherBooks.NewVoucher("#L1", new DateTime(2090, 6, 2), 7001, "#JV", new object[] { rent, null, 1m, 0m }, new object[] { cash, null, 0m, 1m });
            DALException error = Assert.Throws<DALException>(() => VoucherBooks.Save(again));
            Assert.StartsWith("Duplicate Number", error.Message);
        }

        [Fact]
        public void AnEntryModeVoucherIsNumberedAndWaitsForApproval()
        {
            string cash = VoucherBooks.Account(2, "Cash");
            VoucherDS ds = VoucherBooks.NewVoucher("#L1", new DateTime(2090, 6, 3), 7002, "#JV", new object[] { cash, null, 10m, 0m }, new object[] { cash, null, 0m, 10m });
            // Entry mode posts without going through VoucherBooks.Save. The arguments
            // EntryEnum.Insert and 1 are expected to give R = 10 on the voucher and on both of its
            // lines.
            Assert.True(voucherDB.postEntryMode(ds, EntryEnum.Insert, 1));

            string id = ds.Tables["Billmast"].Rows[0]["BillMastId"].ToString();
            Assert.Equal("JV/7002", TestDb.Scalar("SELECT BillNo FROM Billmast WHERE BillMastId = '" + id + "'"));
            Assert.Equal(10, Convert.ToInt32(TestDb.Scalar("SELECT R FROM Billmast WHERE BillMastId = '" + id + "'")));
            // COUNT(*) is compared with the int 2. The assertion depends on the value the provider
            // returns comparing equal to that int.
            Assert.Equal(2, TestDb.Scalar("SELECT COUNT(*) FROM Voucher WHERE R = 10 AND BillMastId = '" + id + "'"));
        }
    
        [Fact]
        public void VouchersAreFoundByConditionNumberAndId()
        {
            // vt is a fresh voucher sub-type, so the condition built from it matches only the two
            // vouchers saved here.
            string vt = TestDb.NewId(), cash = VoucherBooks.Account(2, "Cash"), head = VoucherBooks.Account(2, "Members");
            string sub = VoucherBooks.Account(3, "Ravi", head);
            // The two numbers come back to back, so next is always no + 1. The bill-number list is
            // expected in that ascending order.
            int no = VoucherBooks.NextNo(), next = VoucherBooks.NextNo();
            VoucherDS first = VoucherBooks.NewVoucher("#L1", new DateTime(2090, 7, 1), no, vt, new object[] { cash, null, 100m, 0m }, new object[] { head, sub, 0m, 100m });
            // Setting AcSubId and FactTableId on the header lets the later lookups by id find
            // them.
            first.Tables["Billmast"].Rows[0]["AcSubId"] = sub;
            first.Tables["Billmast"].Rows[0]["FactTableId"] = "#MEMBER";
            string a = VoucherBooks.Save(first);
            string b = VoucherBooks.Save(VoucherBooks.NewVoucher("#L1", new DateTime(2090, 7, 5), next, vt, new object[] { cash, null, 40m, 0m }, new object[] { head, null, 0m, 40m }));
            // Links voucher a to a notice action directly in SQL, for getNoticeActIdByBillMastId
            // to return.
            TestDb.Execute("INSERT INTO NoticeTrMast (NoticeTrMastId, NoticeActId, BillMastId) VALUES ('" + TestDb.NewId() + "', '#NOTICE2', '" + a + "')");
            string condi = "Billmast.VcTypeSubId = '" + vt + "'";

            DataTable list = voucherDB.getByCondi(condi).Tables[0];
            // The later-dated voucher b is expected first, and row 1 is a, the voucher carrying
            // the sub-account and narration.
            Assert.Equal(new[] { b, a }, list.Rows.Cast<DataRow>().Select(r => r["BillMastId"].ToString()));
            Assert.Equal("Ravi", list.Rows[1]["Name"]);
            Assert.Equal("Being paid " + no, list.Rows[1]["Narration"]);
            Assert.Equal(new[] { b, a }, voucherDB.getLast10VoucherList(condi).Tables[0].Rows.Cast<DataRow>().Select(r => r["BillMastId"].ToString()));
            // This method takes a bare VcTypeSubId condition, while getByCondi and
            // getLast10VoucherList take the column qualified with Billmast.
            Assert.Equal(new[] { "JV/" + no, "JV/" + next }, voucherDB.getBillNoListByCondi("VcTypeSubId = '" + vt + "'", null).Tables[0].Rows.Cast<DataRow>().Select(r => r["BillNo"].ToString()));
            Assert.Equal(b, voucherDB.getByBillNo("JV/" + next));
            Assert.Equal(100m, voucherDB.getentityproperty(a).Tables[0].Rows[0]["TotDr"]);
            Assert.Equal("#MEMBER", voucherDB.getFactTableID(a).Tables[0].Rows[0]["FactTableId"]);
            Assert.Equal(sub, voucherDB.getBillMastByBillMastID(a).Tables[0].Rows[0]["AcSubId"]);
            Assert.Equal(2, voucherDB.getVoucherByBillMastID(b).Tables[0].Rows.Count);
            Assert.Equal("#NOTICE2", voucherDB.getNoticeActIdByBillMastId(a));
            Assert.Equal(new DateTime(2090, 7, 5), voucherDB.getVchDt(b));
            // getVchDt is checked both without a connection and with a caller-opened one; the
            // second overload reads voucher a.
            using (IDbConnection cn = new DataBase(VoucherBooks.Login).GetConnection())
                Assert.Equal(new DateTime(2090, 7, 1), voucherDB.getVchDt(a, cn));
        }
    
        [Fact]
        public void APrintShowsTheLinesWithTheirAccountsAndTheSubAccountBalance()
        {
            // A fresh location keeps the sub-account balance of this test separate from deposits
            // made in other tests.
            string loc = VoucherBooks.Location(), vt = TestDb.NewId(), cash = VoucherBooks.Account(2, "Cash"), head = VoucherBooks.Account(2, "Deposits");
            string party = TestDb.NewId(), sub = VoucherBooks.Account(3, "Ravi", head);
            // All five statements run in one Execute call. The sub-account gets prefix SB, Pzero
            // and VcNo values, and a party with a member number and an address line. The shared
            // inter-section account #IS is inserted only if it is missing, so repeated runs reuse
            // it. The voucher type gets Pfix DR.
            TestDb.Execute("INSERT INTO PartyMast (PartyMastId, MemberNo) VALUES ('" + party + "', 'M-9');" +
                "INSERT INTO PartyAdd (PartyAddId, PartyMastId, Add1) VALUES ('" + party + "', '" + party + "', 'Main Road');" +
                "UPDATE AcMast SET Pfix = 'SB', Pzero = '0', VcNo = 12, Sfix = '', PartyMastId = '" + party + "' WHERE AcMastId = '" + sub + "';" +
                "INSERT INTO AcMast (AcMastId, Account, Name, Type) VALUES ('#IS', 'IS', 'Inter section', 2) ON CONFLICT DO NOTHING;" +
                "INSERT INTO AllMast (AllMastId, Name, Pfix, Type) VALUES ('" + vt + "', 'Deposit receipt', 'DR', 2)");
            // A first deposit of 300 is credited to the sub-account, so the later print can show a
            // running balance.
            VoucherBooks.Save(VoucherBooks.NewVoucher(loc, new DateTime(2090, 5, 1), VoucherBooks.NextNo(), vt, new object[] { cash, null, 300m, 0m }, new object[] { head, sub, 0m, 300m }));
            // The second voucher credits 200 to the sub-account against #IS. It also has a cash
            // line with 5 on each side.
            string id = VoucherBooks.Save(VoucherBooks.NewVoucher(loc, new DateTime(2090, 5, 9), VoucherBooks.NextNo(), vt,
                new object[] { "#IS", null, 200m, 0m }, new object[] { head, sub, 0m, 200m }, new object[] { cash, null, 5m, 5m }));

            DataTable bill = voucherDB.getByBillID(id).Tables[0];
            // The voucher has three lines but the test expects two rows here. Row 0 carries the
            // sub-account's number and member number, row 1 the cash head's code CAS.
            Assert.Equal(2, bill.Rows.Count);
            // The expected text combines the head's prefix DE, which Account derives from
            // "Deposits", with the sub-account's SB prefix and its Pzero and VcNo values.
            Assert.Equal("DE SB012", bill.Rows[0]["acno"]);
            Assert.Equal("M-9", bill.Rows[0]["Pmno"]);
            Assert.Equal("CAS", bill.Rows[1]["achead"]);

            DataTable print = voucherDB.getVoucherTranPrintData("Billmast.BillMastId = '" + id + "'", null, true, "2090-04-01").Tables[0];
            Assert.Equal(new[] { head, cash }, print.Rows.Cast<DataRow>().Select(r => r["AcMastId"].ToString()));
            Assert.Equal(500m, print.Rows[0]["SUBACBAL"]);
            Assert.Equal("Main Road", print.Rows[0]["Add1"]);
            Assert.Equal(0m, Convert.ToDecimal(voucherDB.getVoucherTranPrintData("Billmast.BillMastId = '" + id + "'", null, false, null).Tables[0].Rows[0]["SUBACBAL"]));

            DataTable iso = voucherDB.getVoucherTranPrintDataWithISO("Voucher.BillMastId = '" + id + "'", null, null).Tables[0];
            // Only the ISO variant is expected to list the #IS line, as its third row, with ISFLAG
            // 1.
            Assert.Equal(new[] { head, cash, "#IS" }, iso.Rows.Cast<DataRow>().Select(r => r["AcMastId"].ToString()));
            Assert.Equal(1, Convert.ToInt32(iso.Rows[2]["ISFLAG"]));
            Assert.Equal("DR", iso.Rows[0]["VcPfix"]);
            Assert.Equal("BR", iso.Rows[0]["BrPfix"]);
        }

        [Fact]
        public void ReferencesAndCurrentSumsOfAVoucher()
        {
            string cash = VoucherBooks.Account(2, "Cash"), head = VoucherBooks.Account(2, "Debtors"), sub = VoucherBooks.Account(3, "Mohan", head);
            // Marks the head as bill-to-bill and ensures the reference-type codes exist: code 4
            // for a new reference and code 1 for an against reference. ON CONFLICT keeps the rows
            // shared across tests and runs.
            TestDb.Execute("UPDATE AcMast SET BillToBill = 1 WHERE AcMastId = '" + head + "';" +
                "INSERT INTO PLCodeMast (PLCodeMastId, PLEntityId, IntCode, PLCodeName, Type) VALUES ('#REFTYPE4', '#REFTYPE', 4, 'New reference', 2), " +
                "('#REFTYPE1', '#REFTYPE', 1, 'Against reference', 2), ('#REFTYPE', NULL, 0, 'Reference types', 1) ON CONFLICT DO NOTHING");
            // The sub-account is debited twice, 250 and 50, against a single cash credit of 300.
            // The summary checks below depend on these amounts.
            VoucherDS ds = VoucherBooks.NewVoucher("#L1", new DateTime(2090, 8, 1), VoucherBooks.NextNo(), "#JV", new object[] { head, sub, 250m, 0m },
                new object[] { head, sub, 50m, 0m }, new object[] { cash, null, 0m, 300m });
            string id = ds.Tables["Billmast"].Rows[0]["BillMastId"].ToString(), line = ds.Tables["Voucher"].Rows[0]["VoucherId"].ToString();
            string refId = TestDb.NewId();
            // The reference row is added by position and tied to the voucher and to its first
            // line, with the 250 amount of that line.
            ds.Tables["AcRefMast"].Rows.Add(refId, "INV-1", new DateTime(2090, 8, 1), head, head, sub, id, line, 250m);
            DataRow refLine = ds.Tables["AcRefDet"].Rows.Add(TestDb.NewId(), refId, 1, head, sub, id, line);
            // VoMastId is not among the positional values, so it is set afterwards to the voucher
            // id.
            refLine["VoMastId"] = id;
            VoucherBooks.Save(ds);
            // Ensures a VoucherBillType row exists with the #1 id that NewVoucher writes into
            // VcTypeId, before the reference list is read.
            TestDb.Execute("INSERT INTO VoucherBillType (VoucherBillTypeId, Name, Pfix) VALUES ('#1', 'Receipts', 'RC') ON CONFLICT DO NOTHING");
            Assert.Equal("INV-1", new AcRefDB(VoucherBooks.Login).getAcReferenceListByBillMastID(id, id).Tables[0].Rows.Cast<DataRow>().Single()["RefNo"]);

            Assert.Equal("INV-1", voucherDB.getRefNo(head, id, line).Tables[0].Rows[0]["RefNo"]);
            // Only codes 1 and 4 are kept, so other reference types in the table do not affect the
            // check. They are expected in ascending order.
            Assert.Equal(new[] { 1, 4 }, voucherDB.getRefType().Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["IntCode"])).Where(c => c == 1 || c == 4));
            Assert.Equal(1, voucherDB.getOutStandBySubAcId(head));
            // The sub-account appears once for each of its two lines.
            Assert.Equal(new[] { "Mohan", "Mohan" }, voucherDB.getSubNoValuelistByBillmastId(id).Tables[0].Rows.Cast<DataRow>().Select(r => r["Name"].ToString()));

            // For the head and sub-account, DR is 250 + 50 = 300 and CR is 0. BALANCE is expected
            // as CR − DR = −300.
            DataRow sum = voucherDB.getSummerisedCurVoucher(id, head, head, sub, null, null).Tables[0].Rows[0];
            Assert.Equal(new[] { 300m, 0m, -300m }, new[] { sum["DR"], sum["CR"], sum["BALANCE"] }.Select(Convert.ToDecimal));
            DataBase dataBase = new DataBase(VoucherBooks.Login);
            using (IDbConnection cn = dataBase.GetConnection())
            {
                // The same summary is called three ways: with no connection or transaction, with
                // an open connection, and with a transaction. The null sub-account here covers the
                // whole head or account.
                Assert.Equal(300m, voucherDB.getSummerisedCurVoucher(id, cash, null, null, cn, null).Tables[0].Rows[0]["CR"]);
                using (IDbTransaction tran = cn.BeginTransaction())
                    Assert.Equal(300m, voucherDB.getSummerisedCurVoucher(id, head, head, null, null, tran).Tables[0].Rows[0]["DR"]);
            }
        }

        [Fact]
        public void CountsAndTotalsOfTheVouchersOfALocation()
        {
            // #C is used as a fixed cash account id. The cash total below counts only lines on
            // that account at this fresh location.
            string loc = VoucherBooks.Location(), cash = "#C", bank = VoucherBooks.Account(2, "Bank");
            VoucherBooks.Save(VoucherBooks.NewVoucher(loc, new DateTime(2090, 9, 1), VoucherBooks.NextNo(), "#JV", new object[] { cash, null, 70m, 0m }, new object[] { bank, null, 0m, 70m }));
            VoucherBooks.Save(VoucherBooks.NewVoucher(loc, new DateTime(2090, 9, 3), VoucherBooks.NextNo(), "#JV", new object[] { bank, null, 30m, 0m }, new object[] { cash, null, 0m, 30m }));
            VoucherDS odd = VoucherBooks.NewVoucher(loc, new DateTime(2090, 9, 2), VoucherBooks.NextNo(), "#JV", new object[] { bank, null, 9m, 0m }, new object[] { bank, null, 0m, 9m });
            // This voucher gets a different form type and voucher type id. It is the one the
            // exceptional count is expected to find, and it gives the #2 group in the type counts.
            odd.Tables["Billmast"].Rows[0]["VoFormType"] = 5;
            odd.Tables["Billmast"].Rows[0]["VcTypeId"] = "#2";
            VoucherBooks.Save(odd);
            string atLoc = "LocId = '" + loc + "'";

            Assert.Equal(1, voucherDB.getTotExceptionalTrans("Billmast.LocId = '" + loc + "'", "Billmast.Dt >= '2090-09-01'"));
            // Three vouchers of two lines each give 6 transactions.
            Assert.Equal(6, voucherDB.getNumberOfAcTransactions(atLoc, null));
            // The latest date among the three is expected, even though the odd voucher with the
            // middle date was saved last. A location with no vouchers gives an empty string, not
            // null.
            Assert.Equal(new DateTime(2090, 9, 3), DateTime.Parse(voucherDB.getLastVoucherTranDt(loc)));
            Assert.Equal(string.Empty, voucherDB.getLastVoucherTranDt(TestDb.NewId()));
            using (IDbConnection cn = new DataBase(VoucherBooks.Login).GetConnection())
                Assert.Equal(100m, voucherDB.getVoucherTotCashAmount(atLoc, cn));
            DataRow tot = voucherDB.getTotVouchers(atLoc).Tables[0].Rows[0];
            // Three vouchers, and 70 + 30 + 9 = 109 on each side.
            Assert.Equal(new[] { 3m, 109m, 109m }, new[] { tot["totno"], tot["totdr"], tot["totcr"] }.Select(Convert.ToDecimal));
            // The rows are sorted before comparing, because the query's row order is not asserted.
            Assert.Equal(new[] { "#1:2", "#2:1" }, voucherDB.getVoucherCounts(atLoc).Tables[0].Rows.Cast<DataRow>()
                .Select(r => r["vctypeid"] + ":" + r["tottrans"]).OrderBy(x => x));
        }

        [Fact]
        public void LockingMarksTheOpenVouchersOfTheDaysOnce()
        {
            string loc = VoucherBooks.Location(), cash = VoucherBooks.Account(2, "Cash");
            // Three vouchers are saved at a fresh location on days 3, 10 and 20 of the same month,
            // each with a 1 debit and a 1 credit on one cash account.
            string[] ids = new[] { 3, 10, 20 }.Select(d => VoucherBooks.Save(VoucherBooks.NewVoucher(loc, new DateTime(2090, 10, d), VoucherBooks.NextNo(), "#JV",
                new object[] { cash, null, 1m, 0m }, new object[] { cash, null, 0m, 1m }))).ToArray();

            // The first lock covers days 1 to 10, so it is expected to mark the day-3 and day-10
            // vouchers.
            voucherDB.lockAllTransactions("2090-10-01", "2090-10-10", loc, "#U1", "first");
            // With no dates, the second lock is expected to mark only the day-20 voucher and leave
            // the two already marked "first" unchanged.
            voucherDB.lockAllTransactions(null, null, loc, "#U2", "second");

            Assert.Equal(new[] { "first", "first", "second" }, ids.Select(id => TestDb.Scalar("SELECT UC FROM Billmast WHERE BillMastId = '" + id + "'")));
        }
    }
}

namespace DataAccess.Tests
{
    [Collection("db")]
    public class ProvTranDBTests
    {
        /// <summary>
        /// Each test gets its own ProvTranDB over the shared login.
        /// </summary>
        private readonly ProvTranDB provTranDB = new ProvTranDB(VoucherBooks.Login);

        /// <summary>A provision entry: '#401' a provision of a period, '#403' a provision voucher (its BillMast is the fact).</summary>
        private static ProvTrDS newProvision(string vcType, int vcNo, string balSheetSub, string incomeSub)
        {
            ProvTrDS ds = new ProvTrDS();
            // Only the #403 type gets a BillMast id. Both the master and the fact row share one
            // transaction number.
            string id = TestDb.NewId(), billId = vcType == "#403" ? TestDb.NewId() : null, tno = TranDB.getTranNo(VoucherBooks.Login);
            // The master row is added by position: the type, then three dates for its period and
            // voucher date.
            DataRow mast = ds.Tables["ProvTrMast"].Rows.Add(id, billId, vcType, new DateTime(2090, 4, 1), new DateTime(2091, 3, 31), new DateTime(2091, 3, 31));
            DataRow fact = mast;
            if (billId != null)
            {
                // For #403 the numbering and location fields go on the BillMast row. For #401 they
                // go on the master row itself, because fact stays pointed at it.
                fact = ds.Tables["BillMast"].Rows.Add(billId, id);
                fact["Dt"] = new DateTime(2091, 3, 31); fact["VcTypeId"] = "#403"; fact["TNo"] = tno;
            }
            fact["NoMastId"] = VoucherBooks.Series; fact["NoEntryType"] = 1; fact["Pfix"] = "PR/"; fact["VcNo"] = vcNo; fact["Sfix"] = "";
            fact["LocId"] = "#L1"; fact["SecId"] = "#L1";
            mast["TNo"] = tno;
            // The detail row pairs the balance-sheet sub-account with the income or expense
            // sub-account, for an amount of 1200.
            ds.Tables["ProvTrDet"].Rows.Add(TestDb.NewId(), id, billId, null, balSheetSub, null, incomeSub, 1200m);
            // The log row points at the fact row, using its table name to match.
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), billId ?? id, billId == null ? "ProvTrMast" : "BillMast");
            return ds;
        }

        [Fact]
        public void ProvisionsAreSavedUnderTheirOwnOrTheVouchersNumberAndLoaded()
        {
            string payable = VoucherBooks.Account(3, "Audit fee payable"), expense = VoucherBooks.Account(3, "Audit fee");
            int no = VoucherBooks.NextNo(), voucherNo = VoucherBooks.NextNo(), modeNo = VoucherBooks.NextNo();
            ProvTrDS period = newProvision("#401", no, payable, expense);
            // The period provision is numbered from the master row and the voucher provision from
            // its BillMast. Both use the shared series.
            Assert.True(provTranDB.post(period, EntryEnum.New));
            ProvTrDS voucher = newProvision("#403", voucherNo, payable, expense);
            Assert.True(provTranDB.post(voucher, EntryEnum.New));
            ProvTrDS proposed = newProvision("#401", modeNo, payable, expense);
            // Entry mode is expected to leave R = 10 on the master row, found by its bill number.
            Assert.True(provTranDB.postEntryMode(proposed, EntryEnum.Insert, 1));

            ProvTrDS loaded = new ProvTrDS();
            provTranDB.fillByID(loaded, period.Tables["ProvTrMast"].Rows[0]["ProvTrMastId"].ToString());
            Assert.Equal("PR/" + no, loaded.Tables["ProvTrMast"].Rows[0]["BillNo"]);
            Assert.Equal(1200m, loaded.Tables["ProvTrDet"].Rows[0]["Amount"]);
            string billId = voucher.Tables["BillMast"].Rows[0]["BillMastId"].ToString();
            ProvTrDS byVoucher = new ProvTrDS();
            // The extra argument names the key column, so the same load can start from the
            // voucher's BillMastId instead of the master id.
            provTranDB.fillByID(byVoucher, billId, "BillMastId");
            Assert.Equal("PR/" + voucherNo, byVoucher.Tables["BillMast"].Rows[0]["BillNo"]);
            Assert.Equal("#403", byVoucher.Tables["ProvTrMast"].Rows[0]["VcTypeId"]);
            Assert.Equal(10, Convert.ToInt32(TestDb.Scalar("SELECT R FROM ProvTrMast WHERE BillNo = 'PR/" + modeNo + "'")));

            // Reusing the period provision's number must fail. The "Duplicate Number" text is
            // expected on the inner exception, not on DALException's own message.
            DALException error = Assert.Throws<DALException>(() => provTranDB.post(newProvision("#401", no, payable, expense), EntryEnum.New));
            Assert.Equal("Duplicate Number", error.InnerException.Message);
        }

        [Fact]
        public void ProvisionsAreListedWithTheirAccountsAndPrinted()
        {
            // Both sub-accounts sit under one head, so the voucher lines below can share it.
            string head = VoucherBooks.Account(2, "Provisions"), payable = VoucherBooks.Account(3, "Rent payable", head), expense = VoucherBooks.Account(3, "Rent", head);
            ProvTrDS period = newProvision("#401", VoucherBooks.NextNo(), payable, expense), voucher = newProvision("#403", VoucherBooks.NextNo(), payable, expense);
            provTranDB.post(period, EntryEnum.New);
            provTranDB.post(voucher, EntryEnum.New);
            string provId = period.Tables["ProvTrMast"].Rows[0]["ProvTrMastId"].ToString(), billId = voucher.Tables["BillMast"].Rows[0]["BillMastId"].ToString();
            // Narration, two voucher lines of 1200 and a second-language name for the expense
            // account are inserted directly, for the list and print queries to join.
            TestDb.Execute("INSERT INTO Narration (NarrationId, BillMastId, Narration) VALUES ('" + TestDb.NewId() + "', '" + billId + "', 'Rent provided');" +
                "INSERT INTO Voucher (VoucherId, BillMastId, AcMastId, AcHeadId, AcSubId, Dr, Cr, SlNo) VALUES ('" + TestDb.NewId() + "', '" + billId + "', '" + head + "', '" + head + "', '" + expense + "', 1200, 0, 1), " +
                "('" + TestDb.NewId() + "', '" + billId + "', '" + head + "', '" + head + "', '" + payable + "', 0, 1200, 2);" +
                "INSERT INTO AcMastK (AcMastKId, AcMastId, NameK, Lang) VALUES ('" + TestDb.NewId() + "', '" + expense + "', 'Baadige', 'KN')");

            Assert.Equal("#403", provTranDB.getentityproperty(billId).Tables[0].Rows[0]["VcTypeId"]);
            // The optional second argument picks the voucher type: #401 matches on the master and
            // #403 on the BillMast, where the narration is joined. Without it, detail columns are
            // expected.
            Assert.Equal(provId, provTranDB.getByCondi("ProvTrMast.ProvTrMastId = '" + provId + "'", "#401").Tables[0].Rows[0]["ProvTrMastId"]);
            Assert.Equal("Rent provided", provTranDB.getByCondi("BillMast.BillMastId = '" + billId + "'", "#403").Tables[0].Rows[0]["Narration"]);
            Assert.Equal(expense, provTranDB.getByCondi("ProvTrDet.ProvTrMastId = '" + provId + "'").Tables[0].Rows[0]["IncomeExpAcSubId"]);
            Assert.Equal(new DateTime(2091, 3, 31), provTranDB.getProvisionMastList("ProvTrMast.ProvTrMastId = '" + provId + "'").Tables[0].Rows[0]["ToDt"]);
            // The two sub-accounts come back in the detail's column order: balance-sheet account,
            // then expense account.
            Assert.Equal(new[] { "Rent payable", "Rent" }, provTranDB.getSubNoValuelistByProvTrMastId(provId).Tables[0].Rows.Cast<DataRow>().Select(r => r["Name"].ToString()));

            DataTable print = provTranDB.getProvisionPrintData(billId, null).Tables[0];
            // Sorting by Cr puts the expense line (Cr 0) before the payable line (Cr 1200).
            Assert.Equal(new[] { "Rent", "Rent payable" }, print.Rows.Cast<DataRow>().OrderBy(r => r["Cr"]).Select(r => r["Name"].ToString()));
            // Only the expense account was given an AcMastK row, so NameK is checked on that line
            // alone.
            Assert.Equal("Baadige", print.Rows.Cast<DataRow>().Single(r => r["AcSubId"].ToString() == expense)["NameK"]);
        }
    }
}

namespace DataAccess.Tests
{
    [Collection("db")]
    public class BillSetDBTests
    {
        /// <summary>
        /// Each test gets its own BillSetDB over the shared login.
        /// </summary>
        private readonly BillSetDB billSetDB = new BillSetDB(VoucherBooks.Login);

        /// <summary>
        /// Takes alternating column names and values, so the array must have an even length and
        /// every name must be a string. A null value is stored as DBNull.Value, because a DataRow
        /// does not accept plain null for value-typed columns.
        /// </summary>
        private static DataRow add(DataTable table, params object[] namesAndValues)
        {
            DataRow row = table.NewRow();
            for (int i = 0; i < namesAndValues.Length; i += 2)
                row[(string)namesAndValues[i]] = namesAndValues[i + 1] ?? DBNull.Value;
            table.Rows.Add(row);
            return row;
        }

        /// <summary>A bill type under the group parent: its node, settings, two tax rates, two terms and a field.</summary>
        internal static BillSetDS NewBillType(string name, string parent, string sales, string party)
        {
            BillSetDS ds = new BillSetDS();
            string id = TestDb.NewId();
            // The bill-type node hangs under the given parent group with prefix SB, and the flag
            // tests read that prefix back.
            add(ds.Tables["Allmast"], "AllMastId", id, "AllParentId", parent, "EntityId", "#BILLTYPE", "Name", name, "Pfix", "SB", "SecId", "#L1", "Type", 2, "LocId", "#L1", "mid", "#MBT");
            // The settings row holds the fixed party, the price lists, round-off 2, a
            // line-narration flag, an amount of 15, the override, lock-after-print and licence
            // flags, and the print method. The getters in the later tests read each of these back.
            add(ds.Tables["BillTypeSet"], "BillTypeSetId", TestDb.NewId(), "AllMastId", id, "TradeHeadTypeId", "#SALE", "AcMastId", party, "AcHeadId", party,
                "IsFixedParty", 1, "RoundOffType", 2, "IsLineNar", 1, "PriceListId", "#PL1", "GwnPriceLstId", "#PL2", "TradeId", sales, "Amount", 15m,
                "OverRide", 1, "LockAfterPrint", 1, "IsValidLicenece", 1, "RepName", "Invoice", "MethodName", "printBill");
            // Two tax rates are set up: 5% with the party as sub-account and 12% without one. So
            // the 12% lookup returns an empty sub-account, and 18% finds no row at all.
            add(ds.Tables["Tradeconfig"], "TradeconfigId", TestDb.NewId(), "AllMastId", id, "TaxRate", 5m, "VatHead", "#VAT5", "VatHeadId", "#VAT5", "TradeHeadId", sales, "TradeSubId", party);
            add(ds.Tables["Tradeconfig"], "TradeconfigId", TestDb.NewId(), "AllMastId", id, "TaxRate", 12m, "VatHead", "#VAT12", "VatHeadId", "#VAT12", "TradeHeadId", sales);
            // The discount term has SlNo 2 and the freight term SlNo 1. The terms are expected
            // back as freight, then discount.
            add(ds.Tables["TermMast"], "TermMastId", TestDb.NewId(), "AllMastId", id, "Percentage", 2m, "TermTypeId", "#DISC", "AcMastId", sales, "AcSubId", party, "SlNo", 2);
            add(ds.Tables["TermMast"], "TermMastId", TestDb.NewId(), "AllMastId", id, "Amount", 40m, "TermTypeId", "#FREIGHT", "AcMastId", sales, "SlNo", 1);
            add(ds.Tables["Billmeta"], "BillmetaId", TestDb.NewId(), "AllMastId", id, "FieldName", "VehicleNo");
            add(ds.Tables["LogMast"], "LogMastId", TestDb.NewId(), "FactTableId", id, "FactTblName", "AllMast");
            return ds;
        }

        private static string group(string parent)
        {
            string id = TestDb.NewId();
            // Inserts a plain group node with Type 1 under an optional parent. Its name contains
            // the id, so group names never repeat.
            TestDb.Execute("INSERT INTO AllMast (AllMastId, AllParentId, EntityId, Name, Type) VALUES ('" + id + "', " + (parent == null ? "NULL" : "'" + parent + "'") + ", '#BILLTYPE', 'Group " + id + "', 1)");
            return id;
        }

        [Fact]
        public void ABillTypeIsSavedWithItsAncestorsMovedAndRefusedUnderATakenName()
        {
            // Builds a two-level tree, root and sales, and places the bill type under sales.
            string root = group(null), sales = group(root), party = VoucherBooks.Account(3, "Walk-in");
            string name = "Sales " + TestDb.NewId();
            BillSetDS ds = NewBillType(name, sales, VoucherBooks.Account(2, "Sales"), party);
            string id = ds.Tables["Allmast"].Rows[0]["AllMastId"].ToString();
            Assert.True(billSetDB.post(ds, EntryEnum.New));
            // Reads the stored ancestors of the bill type in SlNo order, nearest first. Before the
            // move that gives the sales group, then root.
            Func<string> ancestors = () => string.Join(",", VoucherBooks.Column("SELECT AllParentId FROM AllList WHERE R = 0 AND AllMastId = '" + id + "' ORDER BY SlNo"));
            Assert.Equal(sales + "," + root, ancestors());

            BillSetDS loaded = new BillSetDS();
            billSetDB.fillByID(loaded, id);
            Assert.Equal(name, loaded.Tables["Allmast"].Rows[0]["Name"]);
            Assert.Equal(2, loaded.Tables["Tradeconfig"].Rows.Count);
            Assert.Equal(name, loaded.Tables["LogMast"].Rows[0]["LogDesc"]);
            // Moving the node under root is expected to replace its ancestor rows, so only root
            // remains after the Modify post.
            loaded.Tables["Allmast"].Rows[0]["AllParentId"] = root;
            loaded.Tables["Allmast"].Rows[0]["Name"] = name + " moved";
            Assert.True(billSetDB.post(loaded, EntryEnum.Modify));
            Assert.Equal(root, ancestors());
            Assert.Equal(name + " moved", TestDb.Scalar("SELECT Name FROM AllMast WHERE AllMastId = '" + id + "'"));

            // The taken name now sits under root while this new type goes under the sales group,
            // with no sales account. The post is still expected to throw a plain Exception with
            // this message.
            Exception error = Assert.Throws<Exception>(() => billSetDB.post(NewBillType(name + " moved", sales, null, party), EntryEnum.New));
            Assert.Equal("DUPLICATE NAME", error.Message);
        }
    
        /// <summary>
        /// Saves a new bill type under a fresh group and returns its id, along with the two
        /// accounts it uses.
        /// </summary>
        private string saved(out string sales, out string party)
        {
            sales = VoucherBooks.Account(2, "Sales");
            party = VoucherBooks.Account(3, "Walk-in");
            BillSetDS ds = NewBillType("Sales " + TestDb.NewId(), group(null), sales, party);
            billSetDB.post(ds, EntryEnum.New);
            return ds.Tables["Allmast"].Rows[0]["AllMastId"].ToString();
        }

        [Fact]
        public void ABillTypeGivesItsSettingsAndThePrintLayoutOfTheLocation()
        {
            string sales, party, id = saved(out sales, out party);
            // There are two layout rows for the same bill type: one for #ALL and one for #L1. The
            // login is pinned to #L1, so getById is expected to pick the #L1 layout.
            TestDb.Execute("INSERT INTO BillRepXLayout (BillRepXLayoutId, AllMastId, RepLocId, RepXLayoutId) VALUES ('" + TestDb.NewId() + "', '" + id + "', '#ALL', '#LAYOUTALL'), " +
                "('" + TestDb.NewId() + "', '" + id + "', '#L1', '#LAYOUTL1')");

            Assert.Equal("#LAYOUTL1", billSetDB.getById(id).Tables[0].Rows[0]["RepXLayoutId"]);
            Assert.Equal("#L1", billSetDB.getBillFeaturesByID(id).Tables[0].Rows[0]["SecId"]);
            Assert.Equal(party, billSetDB.getBillSetProperties(id).Tables[0].Rows[0]["AcMastId"]);
            Assert.Equal("#BILLTYPE", billSetDB.getentityproperty(id).Tables[0].Rows[0]["EntityId"]);
            Assert.Equal(15m, billSetDB.getMTTypeProperty(id).Tables[0].Rows[0]["amount"]);
            DataSet print = new DataSet();
            billSetDB.fillDSByID(id, print, "Print");
            Assert.Equal("printBill", print.Tables["Print"].Rows[0]["MethodName"]);

            string setId = TestDb.Scalar("SELECT BillTypeSetId FROM BillTypeSet WHERE AllMastId = '" + id + "'").ToString();
            // Overwrites RepName and is expected to set LayoutType to 1 on the settings row, found
            // by its BillTypeSetId.
            billSetDB.updateLocalDevLayout(setId, "A5 bill");
            Assert.Equal("A5 bill", billSetDB.getById(id).Tables[0].Rows[0]["RepName"]);
            Assert.Equal(1, Convert.ToInt32(billSetDB.getById(id).Tables[0].Rows[0]["LayoutType"]));
        }

        [Fact]
        public void ABillTypeGivesItsAccountsTaxHeadsAndTerms()
        {
            string sales, party, id = saved(out sales, out party);

            Assert.Equal("#SALE", billSetDB.getTradeHeadTypeByBilltype(id));
            Assert.Equal(party, billSetDB.getAcmastIdByBilltype(id));
            Assert.Equal(1, Convert.ToInt32(billSetDB.getPartyAccountByBilltype(id).Tables[0].Rows[0]["IsFixedParty"]));
            Assert.Equal(sales, billSetDB.getBillTypeAcmastId(id));
            // An unknown bill type gives an empty string, not null.
            Assert.Equal(string.Empty, billSetDB.getBillTypeAcmastId(TestDb.NewId()));
            Assert.Equal("#VAT5", billSetDB.getVatHeadId(5, id));
            BillItem item = billSetDB.getTradeConfigItAcmastId(id, 12);
            Assert.Equal(new[] { sales, "", "#VAT12" }, new[] { item.acmastID, item.acsubID, item.vatAcmastID });
            Assert.Equal(string.Empty, billSetDB.getTradeConfigItAcmastId(id, 18).acmastID);
            Assert.Equal(new[] { party }, billSetDB.getTradeConfigSubNoListByAllMastId(id).Tables[0].Rows.Cast<DataRow>().Select(r => r["AcSubId"].ToString()));

            Assert.Equal(new[] { "#FREIGHT", "#DISC" }, billSetDB.getTermConfigByAllmastId(id).Tables[0].Rows.Cast<DataRow>().Select(r => r["TermTypeId"].ToString()));
            Assert.Equal("Walk-in", billSetDB.getSubNoValuelistAllMastId(id).Tables[0].Rows[0]["Name"]);
        }

        [Fact]
        public void ABillTypeGivesItsFlagsAndOptions()
        {
            string sales, party, id = saved(out sales, out party), other = TestDb.NewId();
            // Adds VoucherBillType rows keyed by the bill type's id with SaveType 2, and a second
            // type with SaveType NULL, which getSaveType is expected to report as 0.
            TestDb.Execute("INSERT INTO VoucherBillType (VoucherBillTypeId, Name, SaveType) VALUES ('" + id + "', 'Sales', 2), ('" + other + "', 'Other', NULL)");

            Assert.Equal(2m, billSetDB.getRoundOfftype(id));
            Assert.Equal(1, billSetDB.getLineNarYN(id));
            Assert.Equal("#PL2", billSetDB.getPriceIdList(id).Tables[0].Rows[0]["GwnPriceLstId"]);
            Assert.Equal("VehicleNo", billSetDB.getFieldConfigartion(id).Tables[0].Rows[0]["FieldName"]);
            Assert.Equal(1, billSetDB.getOverride(id));
            Assert.Equal("SB", billSetDB.getVcPfix(id));
            Assert.True(billSetDB.isLockAfterPrint(id));
            Assert.Equal(new[] { 2, 0 }, new[] { billSetDB.getSaveType(id), billSetDB.getSaveType(other) });
            // Compares against a fresh count of the whole table, so rows left by other tests do
            // not break the check.
            Assert.Equal(TestDb.Scalar("SELECT COUNT(*) FROM BillTypeSet"), billSetDB.getTotBillTypeSetRecs());
            // The saved type has IsValidLicenece 1. The other type has no settings row and is
            // expected to give 0 over a caller-opened connection.
            Assert.Equal(1, billSetDB.getLicenceValidationRequired(id, null));
            using (IDbConnection cn = new DataBase(VoucherBooks.Login).GetConnection())
                Assert.Equal(0, billSetDB.getLicenceValidationRequired(other, cn));
        }
    }
}

namespace DataAccess.Tests
{
    [Collection("db")]
    public class CancelRuleDBTests
    {
        private readonly CancelRuleDB cancelRuleDB = new CancelRuleDB(VoucherBooks.Login);

        /// <summary>
        /// Each call adds a fresh voucher type. It also ensures the journal menu item and the
        /// cancel reason exist, inserting them only if missing. NewVoucher writes #MJV into mid,
        /// which is how the cancel list finds the menu name.
        /// </summary>
        private static string voucherType()
        {
            string vt = TestDb.NewId();
            TestDb.Execute("INSERT INTO VoucherBillType (VoucherBillTypeId, Name) VALUES ('" + vt + "', 'Receipt');" +
                "INSERT INTO MenuItem (MenuItemId, MenuName, FormId) VALUES ('#MJV', 'Journal', 'frmJournal') ON CONFLICT DO NOTHING;" +
                "INSERT INTO AllMast (AllMastId, Name, Type) VALUES ('#WRONGPARTY', 'Wrong party', 2) ON CONFLICT DO NOTHING");
            return vt;
        }

        [Fact]
        public void ACancelledVoucherReopensTheAccountItClosedAndIsListedWithItsReason()
        {
            string vt = voucherType(), cash = VoucherBooks.Account(2, "Cash"), loan = VoucherBooks.Account(3, "Loan 7");
            string id = VoucherBooks.Save(VoucherBooks.NewVoucher("#L1", new DateTime(2090, 11, 2), VoucherBooks.NextNo(), vt, new object[] { cash, null, 900m, 0m }, new object[] { loan, null, 0m, 900m }));
            // Marks the loan account as closed by this voucher, so cancelling can be seen to
            // reopen it.
            TestDb.Execute("UPDATE AcMast SET BillMastId = '" + id + "', IsClosed = 1 WHERE AcMastId = '" + loan + "'");
            VoucherDS ds = VoucherBooks.Load(id);
            // Setting T to 3 on the loaded header is the change this post is expected to store.
            ds.Tables["Billmast"].Rows[0]["T"] = 3;

            // The post takes the table name, its key column and an extra SQL statement that
            // records the reason.
            Assert.True(cancelRuleDB.post(ds, "Billmast", "BillMastId", "INSERT INTO CancelRule (CancelRuleId, FactId, ReasonId, Reason) VALUES ('" + TestDb.NewId() + "', '" + id + "', '#WRONGPARTY', 'Posted to the wrong loan')"));

            Assert.Equal(3, Convert.ToInt32(TestDb.Scalar("SELECT T FROM Billmast WHERE BillMastId = '" + id + "'")));
            // The concatenation gives "0|" only when IsClosed is 0 and BillMastId is NULL, with
            // coalesce turning NULL into an empty string.
            Assert.Equal("0|", string.Join("|", VoucherBooks.Column("SELECT IsClosed || '|' || coalesce(BillMastId, '') FROM AcMast WHERE AcMastId = '" + loan + "'")));
            DataRow cancelled = cancelRuleDB.getCancelTranMastlst("CanceledBillMast.BillMastId = '" + id + "'").Tables[0].Rows[0];
            // TotCr is expected to format with two decimals, so 900 shows as 900.00.
            Assert.Equal(new[] { "Receipt", "Journal", "900.00" }, new[] { cancelled["VcTypeSubName"], cancelled["MenuName"], cancelled["TotCr"] }.Select(v => v.ToString()));
            DataRow reason = cancelRuleDB.getByFactID(id).Tables[0].Rows[0];
            Assert.Equal(new[] { "Wrong party", "Posted to the wrong loan" }, new[] { reason["CancelRuleName"], reason["Reason"] });
            // An unknown voucher id gives an empty list, not an error.
            Assert.Empty(cancelRuleDB.getCancelTranMastlst("CanceledBillMast.BillMastId = '" + TestDb.NewId() + "'").Tables[0].Rows);
        }

        [Fact]
        public void ADeletedVoucherIsListedWithWhoDeletedItAndWhy()
        {
            string vt = voucherType(), cash = VoucherBooks.Account(2, "Cash"), sub = VoucherBooks.Account(3, "Gopal");
            // Upserts the admin user so its full name is known, whatever an earlier run left in
            // the table.
            TestDb.Execute("INSERT INTO AppUser (AppUserId, AppUserName, FullName) VALUES ('#ADMIN', 'admin', 'Administrator') ON CONFLICT (AppUserId) DO UPDATE SET FullName = 'Administrator'");
            VoucherDS ds = VoucherBooks.NewVoucher("#L1", new DateTime(2090, 11, 3), VoucherBooks.NextNo(), vt, new object[] { cash, null, 60m, 0m }, new object[] { cash, sub, 0m, 60m });
            // The header's AcSubId is what the deleted list later shows as Name.
            ds.Tables["Billmast"].Rows[0]["AcSubId"] = sub;
            string id = VoucherBooks.Save(ds);
            VoucherDS loaded = VoucherBooks.Load(id);
            // Loads the saved voucher, sets R to 2 and posts it as a Delete through the same
            // locked save path.
            loaded.Tables["Billmast"].Rows[0]["R"] = 2;
            VoucherBooks.Save(loaded, EntryEnum.Delete);

            // The reason is recorded after the delete, keyed by the old voucher id.
            Assert.True(cancelRuleDB.postDeleteReason("INSERT INTO CancelRule (CancelRuleId, FactId, Reason) VALUES ('" + TestDb.NewId() + "', '" + id + "', 'Entered twice')"));

            DataRow deleted = cancelRuleDB.getDeletedTranMastlst("DeletedBillMast.BillMastId = '" + id + "'").Tables[0].Rows[0];
            Assert.Equal(new[] { "admin", "Administrator", "Gopal", "Receipt" }, new[] { deleted["DelAppUserName"], deleted["DelFullName"], deleted["Name"], deleted["VcTypeSubName"] });
            Assert.Equal("Entered twice", cancelRuleDB.getByFactID(id).Tables[0].Rows[0]["Reason"]);
            // The delete is expected to leave a BackLog entry with LogFlag 1 whose xmlDs text
            // contains the sub-account id.
            Assert.Contains(sub, (string)TestDb.Scalar("SELECT xmlDs FROM BackLog WHERE LogFlag = 1 AND FactId = '" + id + "'"));
        }
    }
}
