/*
 * Exercises AccountDB's ledger, balance, day-book and cash-sheet queries against a shared
 * database. Each test builds its own books through TradeBooks, MemberBooks or the Books helpers,
 * then compares the rows, balances and counts that the DataSet-returning methods read back. Most
 * queries take dates, a location and a section where "#ALL" matches everything, plus a raw SQL
 * condition that the tests use to limit results to their own heads. Some tests first insert rows
 * directly with TestDb.Execute, such as openings, migrated vouchers, number series or bill types.
 * The "db" collection keeps these tests from running in parallel with each other.
 */
using System;
using System.Data;
using System.Linq;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>AccountDB: group and general ledgers, balances, day books and cash sheets of the test books.</summary>
    [Collection("db")]
    public class LedgerTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each Fact, so each test gets a fresh AccountDB
        /// bound to Books.Login.
        /// </summary>
        private readonly AccountDB accountDB = new AccountDB(Books.Login);

        [Fact]
        public void GroupLedgersListTheHeadsWithABalance()
        {
            TradeBooks b = new TradeBooks();
            // The trailing Books.YearStart is optional. The same call below without it still
            // returns the four heads.
            DataSet group = accountDB.getAcGroupLedger("2031-03-31", "#ALL", "#ALL", b.Group, "", "", Books.YearStart);
            // Only four heads come back, though getAclistByParentID counts six under the group.
            // The group ledger lists only heads with a balance on the date.
            Assert.Equal(new[] { b.Cash, b.Purchase, b.Rent, b.Sales }.OrderBy(x => x), group.Tables[0].Rows.Cast<DataRow>().Select(r => r["AcMastId"].ToString()).OrderBy(x => x));
            Assert.Equal(900m, Books.Dec(Books.Row(group, "AcMastId", b.Sales)["BAL"]));
            Assert.Equal(4, accountDB.getAcGroupLedger("2031-03-31", "#ALL", "#ALL", b.Group, "", "").Tables[0].Rows.Count);
            // Debits come out negative and credits positive. Cash's debit balance of 380 reads
            // -380, while Sales' credit of 900 reads 900.
            Assert.Equal(-380m, Books.Dec(Books.Row(accountDB.getMultiAcGroupLedger("2031-03-31", "#ALL", "#ALL", "Account.AcParentId = '" + b.Group + "'", "", Books.YearStart), "AcMastId", b.Cash)["BAL"]));
            // Narrowing the location to #L1 keeps all four rows.
            Assert.Equal(4, accountDB.getMultiAcGroupLedger("2031-03-31", "#L1", "#ALL", "Account.AcParentId = '" + b.Group + "'", "").Tables[0].Rows.Count);
            DataSet locWise = accountDB.getGroupLedgerLocWise("2031-03-31", b.Group);
            Assert.Equal(1000m, Books.Dec(Books.Row(locWise, "AcMastId", b.Sales)["BAL"]));
            // Lists every head under the group whether or not it has a balance, hence six rows
            // against the ledger's four.
            Assert.Equal(6, accountDB.getAclistByParentID(b.Group).Tables[0].Rows.Count);
        }

        [Fact]
        public void GeneralLedgersGiveTheOpeningAndTheDaysOfAPeriod()
        {
            TradeBooks b = new TradeBooks();
            string mine = "Account.AcParentId = '" + b.Group + "'";
            // The true flag asks for opening figures. Cash then gives two rows, and the first
            // carries OPBAL, OPDR and OPCR.
            DataSet ledger = accountDB.getGeneralLedger("2030-06-01", "2031-03-31", "#ALL", "#ALL", mine, "", true, Books.YearStart);
            DataRow cash = Books.Rows(ledger, "AcMastId", b.Cash).First();
            // The opening at 2030-06-01 is Dr 1000 with no Cr, so OPBAL is -1000, i.e. -100 before
            // the period plus May's Dr 900.
            Assert.Equal(new[] { -1000m, 1000m, 0m }, new[] { Books.Dec(cash["OPBAL"]), Books.Dec(cash["OPDR"]), Books.Dec(cash["OPCR"]) });
            Assert.Equal(2, Books.Rows(ledger, "AcMastId", b.Cash).Length);
            // With false, no Cash rows come back for this period.
            Assert.Empty(Books.Rows(accountDB.getGeneralLedger("2030-06-01", "2031-03-31", "#ALL", "#ALL", mine, "", false), "AcMastId", b.Cash));
            // Sales and Rent are passed as a quoted, comma-separated id list and read as one
            // ledger. The sums are Sales' 900 credit and Rent's 120 debit.
            DataSet asOne = accountDB.getGeneralLedgerGroupAsLedger("2030-04-01", "2031-03-31", "#ALL", "#ALL", "'" + b.Sales + "','" + b.Rent + "'", "", true, Books.YearStart);
            Assert.Equal(new[] { 900m, 120m }, new[] { asOne.Tables[0].Rows.Cast<DataRow>().Sum(r => Books.Dec(r["CR"])), asOne.Tables[0].Rows.Cast<DataRow>().Sum(r => Books.Dec(r["DR"])) });
            // an opening of 5000 Dr where Cash belongs (#L1) and a receipt of 300 at #L2: #L2's opening is that receipt alone
            TestDb.Execute("INSERT INTO AcOp (AcOpId, AcMastId, OpDr) VALUES ('" + TestDb.NewId() + "','" + b.Cash + "', 5000)");
            // Books.Bill returns the new BillMastId. The UPDATE moves every Voucher row of that
            // bill to #L2, dated before the period.
            TestDb.Execute("UPDATE Voucher SET LocId = '#L2' WHERE BillMastId = '" + Books.Bill("2030-05-20", Books.Receipt, null, Books.Line(b.Cash, 300, 0), Books.Line(b.Sales, 0, 300)) + "'");
            // Traced: #L2 sees only the 300 receipt. #L1 sees the 5000 AcOp opening plus the
            // earlier Dr 1000, giving 6000. #ALL adds both, giving 6300.
            foreach (var loc in new[] { new { Id = "#L2", Dr = 300m }, new { Id = "#L1", Dr = 6000m }, new { Id = "#ALL", Dr = 6300m } })
            {
                DataRow opening = Books.Rows(accountDB.getGeneralLedger("2030-06-01", "2031-03-31", loc.Id, "#ALL", mine, "", true, Books.YearStart), "AcMastId", b.Cash).First();
                Assert.Equal(new[] { -loc.Dr, loc.Dr, 0m }, new[] { Books.Dec(opening["OPBAL"]), Books.Dec(opening["OPDR"]), Books.Dec(opening["OPCR"]) });
            }
        }

        [Fact]
        public void BalancesOfAnActivityAddUpItsHeads()
        {
            // A fresh activity id means the sums below cover only the two cash heads made here.
            // Sales is created without one.
            string act = "#ACT" + TestDb.NewId().Substring(0, 6);
            Books.Setup();
            string cash1 = Books.Account(2, "Cash 1", null, 1, act), cash2 = Books.Account(2, "Cash 2", null, 1, act), sales = Books.Account(2, "Sales", null, 3);
            Books.Bill("2030-05-01", Books.Receipt, null, Books.Line(cash1, 300, 0), Books.Line(sales, 0, 300));
            Books.Bill("2030-05-02", Books.Receipt, null, Books.Line(cash2, 200, 0), Books.Line(sales, 0, 200));
            Books.Bill("2030-05-03", Books.Payment, null, Books.Line(sales, 50, 0), Books.Line(cash2, 0, 50));
            // This migrated debit of 70 is dated before the year. Only getOpBalByActIdOldData
            // picks it up; the other balances below leave it out.
            TestDb.Execute("INSERT INTO Mig_AllVoucher (ID, Dt, Dr, Cr, AcMastId) VALUES ('" + TestDb.NewId() + "', '2029-01-01', 70, 0, '" + cash1 + "')");

            // Openings count what is before the date. On 05-02 only cash1's Dr 300 counts (-300).
            // On 05-03 cash2's Dr 200 joins it (-500).
            Assert.Equal(-300m, accountDB.getOpBalByActId(act, "2030-05-02", "#ALL", "#ALL", Books.YearStart));
            Assert.Equal(-500m, accountDB.getOpBalByActId(act, "2030-05-03", "#ALL", "#ALL"));
            // Month-end closing is 300 + 200 - 50 = 450 Dr, reported as -450. A closing on 05-01
            // already includes that day's 300.
            Assert.Equal(-450m, accountDB.getClBalByActId(act, "2030-05-31", "#ALL", "#ALL"));
            Assert.Equal(-300m, accountDB.getClBalByActId(act, "2030-05-01", "#ALL", "#ALL", Books.YearStart));
            Assert.Equal(-70m, accountDB.getOpBalByActIdOldData(act, "2030-04-01", "#ALL", "#ALL", Books.YearStart));

            // cash1's own opening is just its 300. The 70 migrated debit is not in it.
            Assert.Equal(-300m, accountDB.getOpbal(cash1, "2030-06-01", "#ALL", "#ALL"));
            // cash2 at #L1 is Dr 200 less Cr 50, giving -150. An unused location such as #L9 gives
            // 0 instead.
            Assert.Equal(-150m, accountDB.getClbal(cash2, "2030-05-31", "#L1", "#ALL", Books.YearStart));
            // In getClbalList the Sales credit comes out positive in AMOUNT: 500 Cr less 50 Dr is
            // 450.
            Assert.Equal(450m, Books.Dec(Books.Row(accountDB.getClbalList("Account.AcMastId = '" + sales + "'", "2030-05-31", "#ALL", "#ALL"), "AcMastId", sales)["AMOUNT"]));
            Assert.Equal(0m, accountDB.getOpbal(cash1, "2030-06-01", "#L9", "#ALL", Books.YearStart));
        }

        [Fact]
        public void DailyTransactionReportsSplitCashFromAdjustments()
        {
            TradeBooks b = new TradeBooks();
            // A Journal bill on the same day gives the summary an adjustment credit (AJCR) beside
            // the ordinary CR.
            Books.Bill("2030-05-01", Books.Journal, "adjust", Books.Line(b.Rent, 10, 0), Books.Line(b.Sales, 0, 10));
            DataRow day = accountDB.getTranSactionSummary("2030-05-01", "2030-05-01", "#ALL", "#ALL", "", "").Tables[0].Rows.Cast<DataRow>().Single();
            // The checks use >= because other tests build books on the same dates in the shared
            // database.
            Assert.True(Books.Dec(day["CR"]) >= 900m && Books.Dec(day["AJCR"]) >= 10m);
            Assert.NotEmpty(accountDB.getAcDailyTransaction("2030-05-01", "2030-05-01", "#L1", "#ALL", "", "").Tables[0].Rows);
            string mine = "VOUCHER.ACMASTID IN ('" + b.Rent + "','" + b.Purchase + "')";
            // The second filter is null here. The query still returns the three Rent and Purchase
            // voucher lines of the year.
            DataSet vch = accountDB.getVchWiseDailyTransaction("2030-04-01", "2031-03-31", "#ALL", "#ALL", mine, null);
            Assert.Equal(3, vch.Tables[0].Rows.Count);
            Assert.All(vch.Tables[0].Rows.Cast<DataRow>(), r => Assert.StartsWith("P2-", r["PARTICULARS"].ToString()));
            DataSet days = accountDB.getDayWiseTranbalList("2030-04-01", "2031-03-31", "#ALL", "#ALL", "AcMastId = '" + b.Sales + "'");
            // One row for Sales: the 900 of sales and the 10 journal credit fall on the same day,
            // totalling 910.
            Assert.Equal(new[] { 910m }, days.Tables[0].Rows.Cast<DataRow>().Select(r => Books.Dec(r["AMOUNT"])).ToArray());
        }

        [Fact]
        public void TheJournalListAndTheNumberSeriesOfAHead()
        {
            MemberBooks b = new MemberBooks();
            // Both lines hit the same head; the last Line argument sets the member, and the
            // journal list reads back their names in order.
            string bill = Books.Bill("2030-09-09", Books.Journal, "transfer", Books.Line(b.Head, 100, 0, b.Ravi), Books.Line(b.Head, 0, 100, b.Sita));
            TestDb.Execute("INSERT INTO BillExtra (BillExtraId, BillMastId) VALUES ('" + TestDb.NewId() + "','" + bill + "')");
            DataSet journal = accountDB.getJournalList("Billmast.BillMastId = '" + bill + "'", "Billmast.Dt = '2030-09-09'", "");
            Assert.Equal(new[] { "Ravi", "Sita" }, journal.Tables[0].Rows.Cast<DataRow>().Select(r => r["Name"].ToString()).ToArray());

            // Three number series for the head: any location and section, location #L1 with any
            // section, and #L1 with section #S2.
            TestDb.Execute("INSERT INTO AcNoSec (AcNoSecId, AcMastId, NoMastId, NoLocId, SecId) VALUES ('" + TestDb.NewId() + "','" + b.Head + "','#NALL','#ALL','#ALL'), ('"
                           + TestDb.NewId() + "','" + b.Head + "','#NL1','#L1','#ALL'), ('" + TestDb.NewId() + "','" + b.Head + "','#NL1S2','#L1','#S2')");
            // The lookup falls back in stages: exact location and section, then the location with
            // any section, then #ALL/#ALL.
            Assert.Equal("#NL1S2", accountDB.getNomastid(b.Head, "#L1", "#S2"));
            Assert.Equal("#NL1", accountDB.getNomastid(b.Head, "#L1", "#S9"));
            Assert.Equal("#NALL", accountDB.getNomastid(b.Head, "#L7", "#S9"));
        }

        [Fact]
        public void TheDisplayOrderOfTheHeadsIsSaved()
        {
            string head = Books.Account(2, "Ordered", null);
            DataSet ds = new DataSet();
            accountDB.getAcMastType(ds, head);
            // postOrder receives the AcMast table with a primary key on acmastid and the edited
            // PrintOrder. The new value is then read straight from the table.
            ds.Tables["AcMast"].PrimaryKey = new[] { ds.Tables["AcMast"].Columns["acmastid"] };
            ds.Tables["AcMast"].Rows[0]["PrintOrder"] = 42;
            Assert.True(accountDB.postOrder(ds, EntryEnum.EntryOnly));
            Assert.Equal(42, Convert.ToInt32(TestDb.Scalar("SELECT PrintOrder FROM AcMast WHERE AcMastId = '" + head + "'")));
        }

        [Fact]
        public void DayBooksAndCashSheetsShowTheBillsOfThePeriod()
        {
            TradeBooks b = new TradeBooks();
            string mine = "Voucher.AcMastId IN ('" + b.Cash + "','" + b.Sales + "','" + b.Rent + "','" + b.Purchase + "')";
            // In the multi-column day book, Rent's 120 shows under ODR with nothing under CCR.
            // Cash's matching 120 credit shows under CCR.
            DataSet book = accountDB.getMultiColumnDayBook("2030-07-01", "2030-07-01", "#L1", "#ALL", mine, "");
            DataRow rentLine = Books.Row(book, "acmastid", b.Rent), cashLine = Books.Row(book, "acmastid", b.Cash);
            Assert.Equal(new[] { 120m, 0m, 120m }, new[] { Books.Dec(rentLine["ODR"]), Books.Dec(rentLine["CCR"]), Books.Dec(cashLine["CCR"]) });
            // For Rent on 07-01 at #L1 this day book shows one voucher, Dr 120, and no adjustment
            // debit.
            DataRow rent = accountDB.getDayBookForGalsaZa("2030-07-01", "2030-07-01", "#L1", "#ALL", "", "").Tables[0].Rows.Cast<DataRow>().Single(r => r["Account"].ToString() == b.RentName);
            Assert.Equal(new[] { 1m, 120m, 0m }, new[] { Books.Dec(rent["TOTVCH"]), Books.Dec(rent["DR"]), Books.Dec(rent["AJDR"]) });
            Assert.Equal(120m, Books.Dec(accountDB.getDayBookForGalsaZa1("2030-07-01", "2030-07-01", "#ALL", "#ALL", "", "").Tables[0].Rows.Cast<DataRow>().Single(r => r["Account"].ToString() == b.RentName)["DR"]));
            string cash = "VOUCHER.ACMASTID = '" + b.Cash + "'";
            // The last argument picks the grouping. 0 gives a row per bill; 1 (below) groups bills
            // of a summed type.
            DataSet chitta = accountDB.getCashChittaSummerised("2030-07-01", "2030-07-01", "#L1", "#ALL", cash, "Billmast.Dt", 0);
            Assert.Equal(120m, Books.Dec(chitta.Tables[0].Rows.Cast<DataRow>().Single()["CR"]));
            // This query names its description column PARITCULARS, and tests must use that
            // spelling.
            Assert.Equal(b.RentName + " line 2", chitta.Tables[0].Rows[0]["PARITCULARS"]);
            // ON CONFLICT DO NOTHING lets the insert pass when #TESTSUM already exists from an
            // earlier run.
            TestDb.Execute("INSERT INTO VoucherBillType (VoucherBillTypeId, Name, Pfix, IsSumChitta) VALUES ('#TESTSUM', 'Small receipts', 'SR', 1) ON CONFLICT DO NOTHING");
            Books.Bill("2030-07-01", "#TESTSUM", null, Books.Line(b.Cash, 5, 0), Books.Line(b.Sales, 0, 5));
            Books.Bill("2030-07-01", "#TESTSUM", null, Books.Line(b.Cash, 7, 0), Books.Line(b.Sales, 0, 7));
            DataTable byType = accountDB.getCashChittaSummerised("2030-07-01", "2030-07-01", "#L1", "#ALL", cash, "Billmast.Dt", 1).Tables[0];
            Assert.Equal(2, byType.Rows.Count);
            // The two #TESTSUM receipts, 5 + 7, fold into one "AS PER DETAILS" row of Dr 12. The
            // rent payment keeps its own row.
            Assert.Equal(12m, Books.Dec(byType.Rows.Cast<DataRow>().Single(r => r["PARITCULARS"].ToString() == "AS PER DETAILS")["DR"]));
            // Over the whole year, with the mode argument left out, Cash gives five rows.
            Assert.Equal(5, accountDB.getCashChittaSummerised("2030-04-01", "2031-03-31", "#ALL", "#ALL", cash, "Billmast.Dt").Tables[0].Rows.Count);
            DataRow detail = accountDB.getCashChittaDetail("2030-07-01", "2030-07-01", "#ALL", "#ALL", "VOUCHER.ACMASTID = '" + b.Rent + "'", "Billmast.Dt").Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { 120m, b.RentName }, new[] { Books.Dec(detail["DR"]), detail["PARITCULARS"] });
        }

        [Fact]
        public void AMonthlyLedgerCarriesEachMonthsClosingToTheNext()
        {
            TradeBooks b = new TradeBooks();
            // cash: -100 before the period (a balance sheet head), then Dr 900 in May, Cr 500 in June, Cr 120 in July; sales start again at the year
            Func<DataSet, string[]> months = ds => ds.Tables[0].Rows.Cast<DataRow>()
                .Select(r => r["Pname"] + " " + r["MN"] + ": " + string.Join(" ", new[] { "OPBAL", "DR", "CR", "CLBAL" }.Select(c => Books.Dec(r[c]).ToString("0")))).ToArray();
            // Each CLBAL is OPBAL - DR + CR and becomes the next month's OPBAL: -100 - 900 =
            // -1000, -1000 + 500 = -500, -500 + 120 = -380. Sales shows only its 900 credit month.
            Assert.Equal(new[] { "Cash 5: -100 900 0 -1000", "Cash 6: -1000 0 500 -500", "Cash 7: -500 0 120 -380", "Sales 5: 0 0 900 900" },
                months(accountDB.getLedgerMonth("2030-04-01", "2030-07-31", "#ALL", "#ALL", "Account.AcMastId IN ('" + b.Cash + "','" + b.Sales + "')", "Account.Pname, YR, MN")));
            // Starting the period in July still opens Cash at -500, carried from months outside
            // the period.
            Assert.Equal(new[] { "Cash 7: -500 0 120 -380" }, months(accountDB.getLedgerMonth("2030-07-01", "2030-07-31", "#L1", "#L1", "Account.AcMastId = '" + b.Cash + "'", "YR, MN")));
        }
    }
}
