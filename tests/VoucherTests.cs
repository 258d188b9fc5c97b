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
    internal static class Books
    {
        private static LoginModel login;
        private static string series;

        internal static LoginModel Login
        {
            get
            {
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
                    series = TestDb.NewId();
                    TestDb.Execute("INSERT INTO NoMast (NoMastId, Name, Abrv) VALUES ('" + series + "', 'Journal', 'JV');" +
                        "INSERT INTO NoConfig (NoConfigId, NoMastId, Dt, PrdTypeId, NoEntryType, ChkDupli) VALUES ('" + TestDb.NewId() + "', '" + series + "', '2000-01-01', '#NR', 1, 1)");
                }
                return series;
            }
        }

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
            VoucherDS ds = new VoucherDS();
            string id = TestDb.NewId();
            DataRow bill = ds.Tables["Billmast"].NewRow();
            bill["BillMastId"] = id; bill["Pfix"] = "JV/"; bill["VcNo"] = vcNo; bill["Sfix"] = ""; bill["Dt"] = dt; bill["Tm"] = "10:30";
            bill["NoMastId"] = Series; bill["NoEntryType"] = 1; bill["LocId"] = locId; bill["SecId"] = locId; bill["VcTypeId"] = "#1";
            bill["VcTypeSubId"] = vcTypeSubId; bill["VoFormType"] = 1; bill["UN"] = "admin"; bill["uid"] = "#ADMIN"; bill["mid"] = "#MJV";
            bill["TotDr"] = lines.Sum(l => Convert.ToDecimal(l[2])); bill["TotCr"] = lines.Sum(l => Convert.ToDecimal(l[3]));
            bill["TNo"] = TranDB.getTranNo(Login);
            ds.Tables["Billmast"].Rows.Add(bill);
            ds.Tables["BillExtra"].Rows.Add(TestDb.NewId(), id, dt, 0m);
            int slNo = 0;
            foreach (object[] l in lines)
            {
                DataRow v = ds.Tables["Voucher"].Rows.Add(TestDb.NewId(), id, l[0], l[0], l[1], l[2], l[3], "line " + (++slNo));
                v["SlNo"] = slNo; v["Dt"] = dt; v["LocId"] = locId; v["SecId"] = locId;
            }
            ds.Tables["Narration"].Rows.Add(TestDb.NewId(), id, "Being paid " + vcNo);
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "Billmast");
            return ds;
        }

        internal static string Save(VoucherDS ds, EntryEnum entry = EntryEnum.Add)
        {
            DataBase dataBase = new DataBase(Login);
            dataBase.prepareDsForUpdation(ds, "Billmast", entry);
            using (IDbConnection cn = dataBase.GetConnection())
            using (IDbTransaction tran = cn.BeginTransaction())
            {
                new VoucherDB(Login).post(ds, entry, tran, dataBase);
                tran.Commit();
            }
            return ds.Tables["Billmast"].Rows[0]["BillMastId"].ToString();
        }

        private static int lastNo = (int)(DateTime.UtcNow.Ticks / 10000000 % 100000000);

        /// <summary>A voucher number no other run has used.</summary>
        internal static int NextNo()
        {
            return ++lastNo;
        }

        internal static string Location()
        {
            string id = TestDb.NewId();
            TestDb.Execute("INSERT INTO LocSec (LocSecId, Name, BrPfix, IsLoc) VALUES ('" + id + "', 'Branch " + id.Substring(0, 4) + "', 'BR', 1)");
            return id;
        }

        internal static string In(params string[] ids)
        {
            return "('" + string.Join("','", ids) + "')";
        }
    }

    [Collection("db")]
    public class VoucherDBTests
    {
        private readonly VoucherDB voucherDB = new VoucherDB(Books.Login);

        [Fact]
        public void ASavedVoucherIsNumberedLoadedAndRefusedASecondTime()
        {
            string cash = Books.Account(2, "Cash"), rent = Books.Account(2, "Rent", balSheet: 3);
            VoucherDS ds = Books.NewVoucher("#L1", new DateTime(2090, 6, 1), 7001, "#JV", new object[] { rent, null, 500m, 0m }, new object[] { cash, null, 0m, 500m });
            string id = ds.Tables["Billmast"].Rows[0]["BillMastId"].ToString(), refId = TestDb.NewId();
            ds.Tables["AcRefMast"].Rows.Add(refId, "NEW", new DateTime(2090, 6, 1), rent, rent, null, id);
            ds.Tables["AcRefDet"].Rows.Add(TestDb.NewId(), refId, 4, rent, null, id);
            Books.Save(ds);

            VoucherDS loaded = new VoucherDS();
            voucherDB.fillByID(loaded, id);
            Assert.Equal("JV/7001", loaded.Tables["Billmast"].Rows[0]["BillNo"]);
            Assert.Equal(new[] { 500m, 0m }, loaded.Tables["Voucher"].Rows.Cast<DataRow>().Select(r => (decimal)r["Dr"]));
            Assert.Equal("Being paid 7001", loaded.Tables["Narration"].Rows[0]["Narration"]);
            Assert.Equal("JV/7001", loaded.Tables["AcRefMast"].Rows[0]["RefNo"]);
            Assert.Equal("JV/7001", loaded.Tables["LogMast"].Rows[0]["LogDesc"]);
            Assert.Equal(loaded.Tables["Billmast"].Rows[0]["TNo"], loaded.Tables["LogMast"].Rows[0]["TNo"]);

            VoucherDS again = Books.NewVoucher("#L1", new DateTime(2090, 6, 2), 7001, "#JV", new object[] { rent, null, 1m, 0m }, new object[] { cash, null, 0m, 1m });
            DALException error = Assert.Throws<DALException>(() => Books.Save(again));
            Assert.StartsWith("Duplicate Number", error.Message);
        }

        [Fact]
        public void AnEntryModeVoucherIsNumberedAndWaitsForApproval()
        {
            string cash = Books.Account(2, "Cash");
            VoucherDS ds = Books.NewVoucher("#L1", new DateTime(2090, 6, 3), 7002, "#JV", new object[] { cash, null, 10m, 0m }, new object[] { cash, null, 0m, 10m });
            Assert.True(voucherDB.postEntryMode(ds, EntryEnum.Insert, 1));

            string id = ds.Tables["Billmast"].Rows[0]["BillMastId"].ToString();
            Assert.Equal("JV/7002", TestDb.Scalar("SELECT BillNo FROM Billmast WHERE BillMastId = '" + id + "'"));
            Assert.Equal(10, Convert.ToInt32(TestDb.Scalar("SELECT R FROM Billmast WHERE BillMastId = '" + id + "'")));
            Assert.Equal(2, TestDb.Scalar("SELECT COUNT(*) FROM Voucher WHERE R = 10 AND BillMastId = '" + id + "'"));
        }
    
        [Fact]
        public void VouchersAreFoundByConditionNumberAndId()
        {
            string vt = TestDb.NewId(), cash = Books.Account(2, "Cash"), head = Books.Account(2, "Members");
            string sub = Books.Account(3, "Ravi", head);
            int no = Books.NextNo(), next = Books.NextNo();
            VoucherDS first = Books.NewVoucher("#L1", new DateTime(2090, 7, 1), no, vt, new object[] { cash, null, 100m, 0m }, new object[] { head, sub, 0m, 100m });
            first.Tables["Billmast"].Rows[0]["AcSubId"] = sub;
            first.Tables["Billmast"].Rows[0]["FactTableId"] = "#MEMBER";
            string a = Books.Save(first);
            string b = Books.Save(Books.NewVoucher("#L1", new DateTime(2090, 7, 5), next, vt, new object[] { cash, null, 40m, 0m }, new object[] { head, null, 0m, 40m }));
            TestDb.Execute("INSERT INTO NoticeTrMast (NoticeTrMastId, NoticeActId, BillMastId) VALUES ('" + TestDb.NewId() + "', '#NOTICE2', '" + a + "')");
            string condi = "Billmast.VcTypeSubId = '" + vt + "'";

            DataTable list = voucherDB.getByCondi(condi).Tables[0];
            Assert.Equal(new[] { b, a }, list.Rows.Cast<DataRow>().Select(r => r["BillMastId"].ToString()));
            Assert.Equal("Ravi", list.Rows[1]["Name"]);
            Assert.Equal("Being paid " + no, list.Rows[1]["Narration"]);
            Assert.Equal(new[] { b, a }, voucherDB.getLast10VoucherList(condi).Tables[0].Rows.Cast<DataRow>().Select(r => r["BillMastId"].ToString()));
            Assert.Equal(new[] { "JV/" + no, "JV/" + next }, voucherDB.getBillNoListByCondi("VcTypeSubId = '" + vt + "'", null).Tables[0].Rows.Cast<DataRow>().Select(r => r["BillNo"].ToString()));
            Assert.Equal(b, voucherDB.getByBillNo("JV/" + next));
            Assert.Equal(100m, voucherDB.getentityproperty(a).Tables[0].Rows[0]["TotDr"]);
            Assert.Equal("#MEMBER", voucherDB.getFactTableID(a).Tables[0].Rows[0]["FactTableId"]);
            Assert.Equal(sub, voucherDB.getBillMastByBillMastID(a).Tables[0].Rows[0]["AcSubId"]);
            Assert.Equal(2, voucherDB.getVoucherByBillMastID(b).Tables[0].Rows.Count);
            Assert.Equal("#NOTICE2", voucherDB.getNoticeActIdByBillMastId(a));
            Assert.Equal(new DateTime(2090, 7, 5), voucherDB.getVchDt(b));
            using (IDbConnection cn = new DataBase(Books.Login).GetConnection())
                Assert.Equal(new DateTime(2090, 7, 1), voucherDB.getVchDt(a, cn));
        }
    
        [Fact]
        public void APrintShowsTheLinesWithTheirAccountsAndTheSubAccountBalance()
        {
            string loc = Books.Location(), vt = TestDb.NewId(), cash = Books.Account(2, "Cash"), head = Books.Account(2, "Deposits");
            string party = TestDb.NewId(), sub = Books.Account(3, "Ravi", head);
            TestDb.Execute("INSERT INTO PartyMast (PartyMastId, MemberNo, Add1) VALUES ('" + party + "', 'M-9', 'Main Road');" +
                "UPDATE AcMast SET Pfix = 'SB', Pzero = '0', VcNo = 12, Sfix = '', PartyMastId = '" + party + "' WHERE AcMastId = '" + sub + "';" +
                "INSERT INTO AcMast (AcMastId, Account, Name, Type) VALUES ('#IS', 'IS', 'Inter section', 2) ON CONFLICT DO NOTHING;" +
                "INSERT INTO AllMast (AllMastId, Name, Pfix, Type) VALUES ('" + vt + "', 'Deposit receipt', 'DR', 2)");
            Books.Save(Books.NewVoucher(loc, new DateTime(2090, 5, 1), Books.NextNo(), vt, new object[] { cash, null, 300m, 0m }, new object[] { head, sub, 0m, 300m }));
            string id = Books.Save(Books.NewVoucher(loc, new DateTime(2090, 5, 9), Books.NextNo(), vt,
                new object[] { "#IS", null, 200m, 0m }, new object[] { head, sub, 0m, 200m }, new object[] { cash, null, 5m, 5m }));

            DataTable bill = voucherDB.getByBillID(id).Tables[0];
            Assert.Equal(2, bill.Rows.Count);
            Assert.Equal("DE SB012", bill.Rows[0]["acno"]);
            Assert.Equal("M-9", bill.Rows[0]["Pmno"]);
            Assert.Equal("CAS", bill.Rows[1]["achead"]);

            DataTable print = voucherDB.getVoucherTranPrintData("Billmast.BillMastId = '" + id + "'", null, true, "2090-04-01").Tables[0];
            Assert.Equal(new[] { head, cash }, print.Rows.Cast<DataRow>().Select(r => r["AcMastId"].ToString()));
            Assert.Equal(500m, print.Rows[0]["SUBACBAL"]);
            Assert.Equal("Main Road", print.Rows[0]["Add1"]);
            Assert.Equal(0m, Convert.ToDecimal(voucherDB.getVoucherTranPrintData("Billmast.BillMastId = '" + id + "'", null, false, null).Tables[0].Rows[0]["SUBACBAL"]));

            DataTable iso = voucherDB.getVoucherTranPrintDataWithISO("Voucher.BillMastId = '" + id + "'", null, null).Tables[0];
            Assert.Equal(new[] { head, cash, "#IS" }, iso.Rows.Cast<DataRow>().Select(r => r["AcMastId"].ToString()));
            Assert.Equal(1, Convert.ToInt32(iso.Rows[2]["ISFLAG"]));
            Assert.Equal("DR", iso.Rows[0]["VcPfix"]);
            Assert.Equal("BR", iso.Rows[0]["BrPfix"]);
        }

        [Fact]
        public void ReferencesAndCurrentSumsOfAVoucher()
        {
            string cash = Books.Account(2, "Cash"), head = Books.Account(2, "Debtors"), sub = Books.Account(3, "Mohan", head);
            TestDb.Execute("UPDATE AcMast SET BillToBill = 1 WHERE AcMastId = '" + head + "';" +
                "INSERT INTO PLCodeMast (PLCodeMastId, PLEntityId, IntCode, PLCodeName, Type) VALUES ('#REFTYPE4', '#REFTYPE', 4, 'New reference', 2), " +
                "('#REFTYPE1', '#REFTYPE', 1, 'Against reference', 2), ('#REFTYPE', NULL, 0, 'Reference types', 1) ON CONFLICT DO NOTHING");
            VoucherDS ds = Books.NewVoucher("#L1", new DateTime(2090, 8, 1), Books.NextNo(), "#JV", new object[] { head, sub, 250m, 0m },
                new object[] { head, sub, 50m, 0m }, new object[] { cash, null, 0m, 300m });
            string id = ds.Tables["Billmast"].Rows[0]["BillMastId"].ToString(), line = ds.Tables["Voucher"].Rows[0]["VoucherId"].ToString();
            ds.Tables["AcRefMast"].Rows.Add(TestDb.NewId(), "INV-1", new DateTime(2090, 8, 1), head, head, sub, id, line, 250m);
            Books.Save(ds);

            Assert.Equal("INV-1", voucherDB.getRefNo(head, id, line).Tables[0].Rows[0]["RefNo"]);
            Assert.Equal(new[] { 1, 4 }, voucherDB.getRefType().Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["IntCode"])).Where(c => c == 1 || c == 4));
            Assert.Equal(1, voucherDB.getOutStandBySubAcId(head));
            Assert.Equal(new[] { "Mohan", "Mohan" }, voucherDB.getSubNoValuelistByBillmastId(id).Tables[0].Rows.Cast<DataRow>().Select(r => r["Name"].ToString()));

            DataRow sum = voucherDB.getSummerisedCurVoucher(id, head, head, sub, null, null).Tables[0].Rows[0];
            Assert.Equal(new[] { 300m, 0m, -300m }, new[] { sum["DR"], sum["CR"], sum["BALANCE"] }.Select(Convert.ToDecimal));
            DataBase dataBase = new DataBase(Books.Login);
            using (IDbConnection cn = dataBase.GetConnection())
            {
                Assert.Equal(300m, voucherDB.getSummerisedCurVoucher(id, cash, null, null, cn, null).Tables[0].Rows[0]["CR"]);
                using (IDbTransaction tran = cn.BeginTransaction())
                    Assert.Equal(300m, voucherDB.getSummerisedCurVoucher(id, head, head, null, null, tran).Tables[0].Rows[0]["DR"]);
            }
        }

        [Fact]
        public void CountsAndTotalsOfTheVouchersOfALocation()
        {
            string loc = Books.Location(), cash = "#C", bank = Books.Account(2, "Bank");
            Books.Save(Books.NewVoucher(loc, new DateTime(2090, 9, 1), Books.NextNo(), "#JV", new object[] { cash, null, 70m, 0m }, new object[] { bank, null, 0m, 70m }));
            Books.Save(Books.NewVoucher(loc, new DateTime(2090, 9, 3), Books.NextNo(), "#JV", new object[] { bank, null, 30m, 0m }, new object[] { cash, null, 0m, 30m }));
            VoucherDS odd = Books.NewVoucher(loc, new DateTime(2090, 9, 2), Books.NextNo(), "#JV", new object[] { bank, null, 9m, 0m }, new object[] { bank, null, 0m, 9m });
            odd.Tables["Billmast"].Rows[0]["VoFormType"] = 5;
            odd.Tables["Billmast"].Rows[0]["VcTypeId"] = "#2";
            Books.Save(odd);
            string atLoc = "LocId = '" + loc + "'";

            Assert.Equal(1, voucherDB.getTotExceptionalTrans("Billmast.LocId = '" + loc + "'", "Billmast.Dt >= '2090-09-01'"));
            Assert.Equal(6, voucherDB.getNumberOfAcTransactions(atLoc, null));
            Assert.Equal(new DateTime(2090, 9, 3), DateTime.Parse(voucherDB.getLastVoucherTranDt(loc)));
            Assert.Equal(string.Empty, voucherDB.getLastVoucherTranDt(TestDb.NewId()));
            using (IDbConnection cn = new DataBase(Books.Login).GetConnection())
                Assert.Equal(100m, voucherDB.getVoucherTotCashAmount(atLoc, cn));
            DataRow tot = voucherDB.getTotVouchers(atLoc).Tables[0].Rows[0];
            Assert.Equal(new[] { 3m, 109m, 109m }, new[] { tot["totno"], tot["totdr"], tot["totcr"] }.Select(Convert.ToDecimal));
            Assert.Equal(new[] { "#1:2", "#2:1" }, voucherDB.getVoucherCounts(atLoc).Tables[0].Rows.Cast<DataRow>()
                .Select(r => r["vctypeid"] + ":" + r["tottrans"]).OrderBy(x => x));
        }

        [Fact]
        public void LockingMarksTheOpenVouchersOfTheDaysOnce()
        {
            string loc = Books.Location(), cash = Books.Account(2, "Cash");
            string[] ids = new[] { 3, 10, 20 }.Select(d => Books.Save(Books.NewVoucher(loc, new DateTime(2090, 10, d), Books.NextNo(), "#JV",
                new object[] { cash, null, 1m, 0m }, new object[] { cash, null, 0m, 1m }))).ToArray();

            voucherDB.lockAllTransactions("2090-10-01", "2090-10-10", loc, "#U1", "first");
            voucherDB.lockAllTransactions(null, null, loc, "#U2", "second");

            Assert.Equal(new[] { "first", "first", "second" }, ids.Select(id => TestDb.Scalar("SELECT UC FROM Billmast WHERE BillMastId = '" + id + "'")));
        }
    }
}
