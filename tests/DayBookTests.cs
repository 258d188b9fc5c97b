/*
 * Checks AccountDB's day books, the inter-branch day book for '#IS', receipts-and-disbursements
 * statements and balance-sheet inputs against books seeded by TradeBooks and the Books helper.
 * Each figure is picked out by account id and summed over the rows, so other tests' rows and the
 * way a report splits an account into rows leave the compared totals unchanged. The expected
 * amounts repeat the ones AccountReportTests sees for the same books: sales of 900 in the current
 * year, purchase of 500 and rent of 120.
 */
using System;
using System.Data;
using System.Linq;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>AccountDB: day books over DayBookView, the inter-branch (#IS) day book, R&amp;D statements and balance-sheet inputs.</summary>
    [Collection("db")]
    public class DayBookTests
    {
        private readonly AccountDB accountDB = new AccountDB(Books.Login);

        [Fact]
        public void TheDayBookGroupsTheVouchersOfThePeriodByConfiguration()
        {
            TradeBooks b = new TradeBooks();
            // The day-book grouping setting '#CM547' goes in as 1, unless a row with that id
            // already exists; in that case the stored value stays.
            TestDb.Execute("INSERT INTO ConfigMast (ConfigMastID, ConfigName, ValueType, NumValue) VALUES ('#CM547', 'Day book grouping', 'N', 1) ON CONFLICT DO NOTHING");
            DataSet book = accountDB.getDayBook("2030-07-01", "2030-07-01", "#L1", "#ALL", "", Books.Login.UserId);
            DataRow[] rent = book.Tables[0].Rows.Cast<DataRow>().Where(r => r["ACMASTID"].ToString() == b.Rent).ToArray();
            // Rent's 120 is a plain debit (DR), not an adjustment debit (AJDR).
            Assert.Equal(120m, rent.Sum(r => Books.Dec(r["DR"])));
            Assert.Equal(0m, rent.Sum(r => Books.Dec(r["AJDR"])));
            // Cash's matching 120 sits in AJCR, the adjustment credit column.
            Assert.Equal(120m, book.Tables[0].Rows.Cast<DataRow>().Where(r => r["ACMASTID"].ToString() == b.Cash).Sum(r => Books.Dec(r["AJCR"])));

            DataSet lorvemex = accountDB.getDayBookLORVEMEX("2030-05-01", "2030-07-01", "#L1", "#ALL", "", Books.Login.UserId);
            // In this day book variant, CR plus DR over all rows per account gives 900 for sales,
            // 500 for purchase and 120 for rent.
            Assert.Equal(new[] { 900m, 500m, 120m }, new[] { b.Sales, b.Purchase, b.Rent }.Select(id => lorvemex.Tables[0].Rows.Cast<DataRow>().Where(r => r["AcMastId"].ToString() == id).Sum(r => Books.Dec(r["CR"]) + Books.Dec(r["DR"]))).ToArray());
            DataSet aarya = accountDB.getDayBookAARYAOLD("2030-05-01", "2030-07-01", "#L1", "#ALL", "", Books.Login.UserId);
            DataRow paid = Books.Row(aarya, "acmastid", b.Rent);
            // In the other variant, rent shows as RPTID '#D' with PDR 120.
            Assert.Equal(new object[] { "#D", 120m }, new[] { paid["RPTID"], Books.Dec(paid["PDR"]) });
            // Sales shows as a single row with RPTID '#C'.
            Assert.Equal("#C", Books.Rows(aarya, "acmastid", b.Sales).Single()["RPTID"]);
        }

        [Fact]
        public void TheInterBranchDayBookShowsBothDirections()
        {
            Books.Setup();
            // '#IS' and the second location '#L2' are inserted once per database.
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Account, Type, BalSheet) VALUES ('#IS', 'Inter-sole', 2, 1) ON CONFLICT DO NOTHING");
            TestDb.Execute("INSERT INTO LocSec (LocSecId, Name, BrPfix, IsLoc) VALUES ('#L2', 'Town', 'TN', 1) ON CONFLICT DO NOTHING");
            // A random year in the 2100s to 2800s gives this test a day of its own, so the day
            // book for it holds only the two bills below.
            string dt = (2100 + new Random().Next(800)) + "-05-05";
            string cash = Books.Account(2, "Cash", null, 1, "#ACACTCASH");
            // Outgoing bill: cash credited 100 and '#IS' debited 100. Incoming bill: cash debited
            // 40 and '#IS' credited 40.
            string outgoing = Books.Bill(dt, Books.Journal, "sent to town", Books.Line(cash, 0, 100), Books.Line("#IS", 100, 0));
            string incoming = Books.Bill(dt, Books.Journal, "from town", Books.Line(cash, 40, 0), Books.Line("#IS", 0, 40));
            // For the outgoing bill only its '#IS' line moves to '#L2'. For the incoming bill the
            // header and every line except '#IS' move there, so the two bills cross between
            // locations in opposite ways.
            TestDb.Execute("UPDATE Voucher SET LocId = '#L2' WHERE BillMastId = '" + outgoing + "' AND AcMastId = '#IS'");
            TestDb.Execute("UPDATE Billmast SET LocId = '#L2' WHERE BillMastId = '" + incoming + "'");
            TestDb.Execute("UPDATE Voucher SET LocId = '#L2' WHERE BillMastId = '" + incoming + "' AND AcMastId <> '#IS'");
            // Journal type and BillExtra rows are added for both bills, for the day book queries.
            TestDb.Execute("INSERT INTO AllMast (AllMastId, Name, Pfix) VALUES ('" + Books.Journal + "', 'Journal', 'J') ON CONFLICT DO NOTHING");
            TestDb.Execute("INSERT INTO BillExtra (BillExtraId, BillMastId) VALUES ('" + TestDb.NewId() + "','" + outgoing + "'), ('" + TestDb.NewId() + "','" + incoming + "')");

            DataSet book = accountDB.getInterSoleDayBook(dt, "#L1");
            Assert.Equal(2, book.Tables[0].Rows.Count);
            // One row per bill, at 40 and 100. The rows are sorted before comparing, so their
            // order in the result does not matter.
            Assert.Equal(new[] { 40m, 100m }, book.Tables[0].Rows.Cast<DataRow>().Select(r => Books.Dec(r["DR"]) + Books.Dec(r["CR"])).OrderBy(x => x).ToArray());
            DataTable details = accountDB.getInterSoleDayBookDetails(dt, "#L1").Tables[0];
            // The details hold two rows, ISFLAG 0 then 1, and both belong to the incoming bill.
            Assert.Equal(new[] { 0, 1 }, details.Rows.Cast<DataRow>().Select(r => System.Convert.ToInt32(r["ISFLAG"])).ToArray());
            Assert.All(details.Rows.Cast<DataRow>(), r => Assert.Equal(incoming, r["BillmastId"]));
        }

        [Fact]
        public void ADematAccountMapsToItsSubAccount()
        {
            string sub = TestDb.NewId(), dpParent = TestDb.NewId();
            // Two sub-accounts share one DP parent, with DP account ids DP-1 and DP-2.
            TestDb.Execute("INSERT INTO AcExtra (AcExtraId, AcMastId, DpAcParentId, DpAcMastId) VALUES ('" + TestDb.NewId() + "','" + sub + "','" + dpParent + "','DP-1'), ('" + TestDb.NewId() + "','other','" + dpParent + "','DP-2')");
            Assert.Equal(sub, accountDB.getAcMastIDByDpAcMastId(dpParent, "DP-1"));
            // The lookup needs both the parent and the DP id to match; an id that is not there
            // gives an empty string.
            Assert.Equal(string.Empty, accountDB.getAcMastIDByDpAcMastId(dpParent, "DP-3"));
        }

        [Fact]
        public void ReceiptsAndDisbursementsPerLocationWithOpeningAndComparison()
        {
            TradeBooks b = new TradeBooks();
            // Raw condition limiting AcSum to the accounts of this test's group.
            string mine = "AcSum.AcMastId IN (SELECT AcMastId FROM AcMast WHERE AcParentId = '" + b.Group + "')";
            DataRow sales = Books.Row(accountDB.getRanDALL("2030-04-01", "2031-03-31", mine), "AcMastId", b.Sales);
            // Sales credited 900 in the year, at location '#L1'.
            Assert.Equal(new object[] { "#L1", 900m }, new[] { sales["locsecid"], Books.Dec(sales["CR"]) });
            DataRow compared = Books.Row(accountDB.getRanDALLWithCompare("2030-04-01", "2031-03-31", mine, "2029-04-01", "2030-03-31"), "AcMastId", b.Sales);
            // With the year before as comparison period, CCR gives 100 beside the current 900.
            Assert.Equal(new[] { 900m, 100m }, new[] { Books.Dec(compared["CR"]), Books.Dec(compared["CCR"]) });

            DataSet locations = new DataSet();
            // A hand-built table of locations with LocSecId and name columns. The name contains an
            // apostrophe and still comes back unchanged as LocSecName.
            locations.Tables.Add().Columns.AddRange(new[] { new DataColumn("LocSecId"), new DataColumn("name") });
            locations.Tables[0].Rows.Add("#L1", "St. Mary's Road");
            DataRow withOp = Books.Row(accountDB.getRanDALLWITHOP("2030-06-01", "2031-03-31", locations, Books.YearStart), "AcMastId", b.Rent);
            // From a mid-year start with the year start given, rent opens at 0 and is debited 120.
            Assert.Equal(new[] { 0m, 120m }, new[] { Books.Dec(withOp["OPBAL"]), Books.Dec(withOp["DR"]) });
            Assert.Equal("St. Mary's Road", withOp["LocSecName"]);
            // Without the year start, purchase still shows its 500 debit.
            Assert.Equal(500m, Books.Dec(Books.Row(accountDB.getRanDALLWITHOP("2030-06-01", "2031-03-31", locations), "AcMastId", b.Purchase)["DR"]));

            // Month-wise, sales give a single row of 900; day-wise, rent gives a single row of
            // 120.
            Assert.Equal(new[] { 900m }, accountDB.getMonthWiseRandD("2030-04-01", "2031-03-31", "#L1", "#ALL", b.Sales, "", "").Tables[0].Rows.Cast<DataRow>().Select(r => Books.Dec(r["CR"])).ToArray());
            Assert.Equal(new[] { 120m }, accountDB.getDayWiseRandD("2030-04-01", "2031-03-31", "#ALL", "#ALL", b.Rent, "", "").Tables[0].Rows.Cast<DataRow>().Select(r => Books.Dec(r["dr"])).ToArray());

            DataRow rent = Books.Row(accountDB.getRandDOpCl("2030-07-01", "2030-07-31", "#ALL", "#ALL", b.Group, "", Books.YearStart), "AcMastId", b.Rent);
            // Over the month, rent is debited 120 and closes at -120.
            Assert.Equal(new[] { 120m, -120m }, new[] { Books.Dec(rent["Dr"]), Books.Dec(rent["ClBal"]) });
            // The final argument '#ACACTEXP' leaves a single row out of rent and sales.
            Assert.Single(Books.Rows(accountDB.getRandDOpCl("2030-07-01", "2030-07-31", "#L1", "#ALL", "", "#ACACTEXP"), "AcMastId", b.Rent, b.Sales));
            // A Mig_AllVoucher row credits sales 35 within the month, and the old statement
            // reports exactly that 35 as Cr.
            TestDb.Execute("INSERT INTO Mig_AllVoucher (ID, Dt, Dr, Cr, AcMastId, LocId) VALUES ('" + TestDb.NewId() + "', '2030-07-02', 0, 35, '" + b.Sales + "', '#L1')");
            Assert.Equal(35m, Books.Dec(Books.Row(accountDB.getRandDOpClOld("2030-07-01", "2030-07-31", "#ALL", "#ALL", b.Group, "", Books.YearStart), "AcMastId", b.Sales)["Cr"]));
            Assert.NotEmpty(accountDB.getRandDOpClOld("2030-07-01", "2030-07-31", "#L1", "#ALL", b.Group, "").Tables[0].Rows);
        }

        [Fact]
        public void BalanceSheetInputsAddUpTheGroups()
        {
            TradeBooks b = new TradeBooks();
            // With the year start, the group balances at -100.
            Assert.Equal(-100m, Books.Dec(Books.Row(accountDB.getBalSheetGroup("2030-04-01", "2031-03-31", "#ALL", "#ALL", "", "", Books.YearStart), "AcMastId", b.Group)["BAL"]));
            Assert.Single(Books.Rows(accountDB.getBalSheetGroup("2030-04-01", "2031-03-31", "#ALL", "#ALL", "", ""), "AcMastId", b.Group));
            // Cash closes the year at -380, the same figure the location ledger shows.
            Assert.Equal(-380m, Books.Dec(Books.Row(accountDB.getBalSheetAccount("2030-04-01", "2031-03-31", "#ALL", "#ALL", "", "", Books.YearStart), "AcMastId", b.Cash)["BAL"]));
            // Sales gets no row among the balance-sheet accounts.
            Assert.Empty(Books.Rows(accountDB.getBalSheetAccount("2030-04-01", "2031-03-31", "#ALL", "#ALL", "", ""), "AcMastId", b.Sales));
            DataSet sheet = accountDB.getBalSheet(Books.YearStart, "2031-03-31", "#ALL", "#ALL", "", "");
            Assert.Equal(-380m, Books.Dec(Books.Row(sheet, "AcMastId", b.Cash)["Bal"]));
            // Neither stock nor sales appears in the full sheet.
            Assert.Empty(Books.Rows(sheet, "AcMastId", b.Stock, b.Sales));
        }
    }
}
