/*
 * Checks AccountDB's final-account, tax, balance and attribute queries against books seeded
 * through the Books, TradeBooks and MemberBooks helpers and TestDb. The class sits in the "db"
 * collection, so xUnit never runs it in parallel with the other database tests of that collection.
 * Each test builds fresh books and picks its own accounts out of the returned DataSets by
 * AcMastId, with Books.Row or Books.Rows. It compares amounts converted by Books.Dec, so rows left
 * in the shared database by other tests do not enter the checks. Debit balances come out negative
 * in these reports and credit balances positive.
 */
using System;
using System.Data;
using System.Linq;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>AccountDB: final-account and tax reports, account balances and attributes, R&amp;D statements.</summary>
    [Collection("db")]
    public class AccountReportTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test gets its own
        /// AccountDB and no state carries over between tests.
        /// </summary>
        private readonly AccountDB accountDB = new AccountDB(Books.Login);

        [Fact]
        public void TradingAndProfitAndLossCarryThePeriodsTurnover()
        {
            TradeBooks b = new TradeBooks();
            // Purchase lands in the trading account with a debit of 500, reported as -500 under
            // the reports' convention of negative debits.
            Assert.Equal(-500m, Books.Dec(Books.Row(accountDB.getTradingAccount("2030-04-01", "2031-03-31", "#ALL", "#ALL", "", ""), "AcMastId", b.Purchase)["Balance"]));
            // The profit-and-loss run reaches back a year before the current one, so sales show
            // 1000: the 900 of the current year plus the 100 of the year before, the split seen in
            // getTotAcBalance and getRanDALLWithCompare.
            DataSet pandl = accountDB.getPandL("2029-04-01", "2031-03-31", "#L1", "#ALL", "", "");
            Assert.Equal(new[] { 1000m, -120m }, new[] { b.Sales, b.Rent }.Select(id => Books.Dec(Books.Row(pandl, "AcMastId", id)["Balance"])).ToArray());
            // Purchase belongs to the trading account, so the profit-and-loss DataSet must hold no
            // row for it at all.
            Assert.Empty(Books.Rows(pandl, "AcMastId", b.Purchase));
        }

        [Fact]
        public void SalesAreBrokenUpByTheirTaxGroup()
        {
            TradeBooks b = new TradeBooks();
            // A tax group unique to this test, "G" plus six characters of a new id, is shared by
            // two new VAT classes, so the report can pair the sale with its tax.
            string group = "G" + TestDb.NewId().Substring(0, 6), saleClass = TestDb.NewId(), taxClass = TestDb.NewId();
            // The SALE class goes on the sales account and the OUTPUT class on the GST account
            // made below.
            TestDb.Execute("INSERT INTO VatClass (VatClassId, VatType, TaxGroup) VALUES ('" + saleClass + "', 'SALE', '" + group + "'), ('" + taxClass + "', 'OUTPUT', '" + group + "')");
            string gst = Books.Account(2, "Output GST", b.Group, 1);
            TestDb.Execute("UPDATE AcMast SET VatClassId = '" + saleClass + "' WHERE AcMastId = '" + b.Sales + "'");
            TestDb.Execute("UPDATE AcMast SET VatClassId = '" + taxClass + "' WHERE AcMastId = '" + gst + "'");
            // A cash bill of 118, split into 100 of sales and 18 of GST; debits and credits both
            // total 118.
            string bill = Books.Bill("2030-05-02", "#3", "taxed sale", Books.Line(b.Cash, 118, 0), Books.Line(b.Sales, 0, 100), Books.Line(gst, 0, 18));
            // The bill header's account is set to cash, and bill type '#3' is registered; ON
            // CONFLICT DO NOTHING lets this pass when another test already added that type.
            TestDb.Execute("UPDATE Billmast SET AcMastId = '" + b.Cash + "' WHERE BillMastId = '" + bill + "'");
            TestDb.Execute("INSERT INTO BillTypeSet (BillTypeSetId, AllMastId) VALUES ('#3', '#3') ON CONFLICT DO NOTHING");

            // The raw condition keeps only accounts under this test's group, and Single requires
            // exactly one summary row for them.
            DataRow row = accountDB.getSummerisedAcSalesWithTaxBreakUp("2030-04-01", "2031-03-31", "#ALL", "#ALL", "Account.AcParentId = '" + b.Group + "'", "").Tables[0].Rows.Cast<DataRow>().Single();
            // Amount is the year's sales under the group, 900 from the books plus this bill's 100.
            // Vamount is only the 18 of tax on this bill.
            Assert.Equal(new[] { 1000m, 18m }, new[] { Books.Dec(row["Amount"]), Books.Dec(row["Vamount"]) });
            DataSet register = accountDB.getAcSalesRegWithTaxBreakUp("2030-05-02", "2030-05-02", "#L1", "#ALL", "", "");
            // Only this bill's lines are kept. VCr and Cr are summed over them, so the checked
            // totals of 18 and 100 hold however many rows the register splits the bill into.
            DataRow[] lines = register.Tables[0].Rows.Cast<DataRow>().Where(r => r["BillmastId"].ToString() == bill).ToArray();
            Assert.Equal(new[] { 18m, 100m }, new[] { lines.Sum(r => Books.Dec(r["VCr"])), lines.Sum(r => Books.Dec(r["Cr"])) });
        }

        [Fact]
        public void TotalBalancesComeFromTheYearlySums()
        {
            MemberBooks b = new MemberBooks();
            // The members' head totals 750 in this call, which has both location filters at '#ALL'
            // and no year start.
            Assert.Equal(750m, accountDB.getTotAcBalance(b.Head, b.Head, b.Ravi, "#ALL", "#ALL", false));
            // With a year start, location '#L1' and the flag true, the same head totals 1250.
            Assert.Equal(1250m, accountDB.getTotAcBalance(b.Head, null, null, "#L1", "#ALL", true, Books.YearStart));
            // Cash shows -1250, the debit mirror of the head's 1250 credit. The call accepts empty
            // strings where the previous one had nulls, plus an explicit null connection.
            Assert.Equal(-1250m, accountDB.getTotAcBalance(b.Cash, "", "", "#L1", "#L1", false, Books.YearStart, (IDbConnection)null));
            TradeBooks t = new TradeBooks();
            // With the flag false and a year start, sales total 900, the current year only. The
            // cast picks the overload that takes a transaction.
            Assert.Equal(900m, accountDB.getTotAcBalance(t.Sales, null, null, "#ALL", "#ALL", false, Books.YearStart, (IDbTransaction)null));
            // With the flag true, sales total 1000, which adds the 100 of the year before.
            Assert.Equal(1000m, accountDB.getTotAcBalance(t.Sales, null, null, "#ALL", "#ALL", true, Books.YearStart, null, null));

            // '#FSD' is a parent account for fixed deposits. It is inserted once for the whole
            // database and reused on later runs.
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Account, Type, BalSheet) VALUES ('#FSD', 'Fixed deposits', 2, 1) ON CONFLICT DO NOTHING");
            // Two deposit accounts under '#FSD' are linked below to one AcSubBaseId, which is the
            // key getTotDPAcBalanceByAcsubBaseID is queried by.
            string baseId = TestDb.NewId(), fd1 = Books.Account(3, "FD1", "#FSD"), fd2 = Books.Account(3, "FD2", "#FSD");
            TestDb.Execute("INSERT INTO AcExtra (AcExtraId, AcMastId, AcSubBaseId) VALUES ('" + TestDb.NewId() + "','" + fd1 + "','" + baseId + "'), ('" + TestDb.NewId() + "','" + fd2 + "','" + baseId + "')");
            TestDb.Execute("INSERT INTO Deposit (DepositId, AcMastId, DpAmt) VALUES ('" + TestDb.NewId() + "','" + fd1 + "', 100), ('" + TestDb.NewId() + "','" + fd2 + "', 60)");
            // A cash receipt of 160 credits 100 to the first deposit and 60 to the second. Each
            // object array is one voucher line: three account ids, then debit and credit, in the
            // order Books.Line uses.
            Books.Bill("2030-05-05", Books.Receipt, null, Books.Line(b.Cash, 160, 0), new object[] { "#FSD", "#FSD", fd1, 0m, 100m }, new object[] { "#FSD", "#FSD", fd2, 0m, 60m });
            // The balance by sub-base adds both linked deposits: 100 + 60 = 160.
            Assert.Equal(160m, accountDB.getTotDPAcBalanceByAcsubBaseID(baseId, "#L1", "#ALL", null, null));
        }

        [Fact]
        public void AttributesOfAnAccountAreReadById()
        {
            TradeBooks b = new TradeBooks();
            // A sub-account under purchase, used below for the name, type, home-location and loan
            // checks.
            string sub = Books.Account(3, "Loanee", b.Purchase, 2, null, null, 3);
            // Flags and ids are written straight onto the purchase account; the getters below each
            // read one of them back.
            TestDb.Execute("UPDATE AcMast SET LinkSub = 1, BillToBill = 1, PaySalDmdMastId = '#PSD', DpIntCalcType = '2', LnsCalcTmpId = '#TMP' WHERE AcMastId = '" + b.Purchase + "'");
            TestDb.Execute("INSERT INTO AcHdExtra (AcHdExtraId, AcMastId, IsLnUsedMast) VALUES ('" + TestDb.NewId() + "','" + b.Purchase + "', 1)");
            TestDb.Execute("INSERT INTO AcExtra (AcExtraId, AcMastId, HomeLocId) VALUES ('" + TestDb.NewId() + "','" + sub + "','#L2')");
            TestDb.Execute("INSERT INTO Loan (LoanId, AcMastId) VALUES ('" + TestDb.NewId() + "','" + sub + "')");

            Assert.Equal("Loanee", accountDB.getAcNameByAcSubId(sub));
            Assert.Equal("P2", accountDB.getAcPfix(b.Purchase));
            Assert.Equal("#ACACTPURCHASE", accountDB.getAcActIdByID(b.Purchase));
            // An id that matches no account gives an empty string, not null.
            Assert.Equal(string.Empty, accountDB.getAcActIdByID(sub + "x", null));
            // The overload taking a connection is checked too, and the using statement disposes
            // that connection after the call.
            using (IDbConnection cn = new DataBase(TestDb.Login).GetConnection())
                Assert.Equal(b.Group, accountDB.getAcSuperIDByID(b.Purchase, cn));
            Assert.Equal(b.Group, accountDB.getAcSuperIDByID(b.Rent));
            Assert.Equal(2, accountDB.getBalSheetByAcmastID(b.Purchase));
            Assert.Equal(3, accountDB.balSheet(b.Sales));
            // Purchase has the sub-account made above, so isHasSubAc is true for it.
            Assert.True(accountDB.isHasSubAc(b.Purchase));
            Assert.True(accountDB.isAcmastId(sub));
            // The id with an extra "x" appended matches no account.
            Assert.False(accountDB.isAcmastId(sub + "x"));
            Assert.True(accountDB.isLinkSub(b.Purchase));
            Assert.False(accountDB.isLinkSub(b.Sales));
            Assert.True(accountDB.isBillToBill(b.Purchase, null));
            Assert.True(accountDB.isLnUsedMast(b.Purchase, null));
            Assert.Equal("#PSD", accountDB.getPaySalDmdMastID(b.Purchase));
            Assert.Equal(2, accountDB.getDpIntCalcType(b.Purchase));
            Assert.Equal("#TMP", accountDB.getLnsCalcTmpId(b.Purchase));
            Assert.Equal(3, accountDB.getTypeByAcmastID(sub));
            Assert.Equal("#L2", accountDB.getHomeLocIdByAcMastId(sub));
            Assert.NotEmpty(accountDB.getMaxAcmastID());
            // getInvalidAcList takes a raw SQL condition and returns cash before purchase, in the
            // order the assertion compares.
            Assert.Equal(new[] { b.Cash, b.Purchase }, accountDB.getInvalidAcList("ACMASTID IN ('" + b.Cash + "','" + b.Purchase + "')").Tables[0].Rows.Cast<DataRow>().Select(r => r["ACMASTID"].ToString()).ToArray());
            // Of rent and the new sub-account, exactly one appears in getAllAccountList.
            Assert.Single(Books.Rows(accountDB.getAllAccountList(), "AcMastId", b.Rent, sub));
            // The counts are grouped by account name and location. "At least one" leaves room for
            // purchase accounts made by other tests at '#L1'.
            Assert.True(Convert.ToInt32(Books.Rows(accountDB.getAccountCounts(), "Account", "Purchase").Single(r => r["locid"].ToString() == "#L1")["NoofAc"]) >= 1);
            Assert.Equal(b.Sales, accountDB.getByCommandString("SELECT AcMastId FROM AcMast WHERE AcMastId = '" + b.Sales + "'").Tables[0].Rows[0][0]);

            // The code, quote included, is given for the purchase account but lands verbatim on
            // the Loan row of its sub-account.
            accountDB.updateNpaLnCode(b.Purchase, "NPA'3");
            Assert.Equal("NPA'3", TestDb.Scalar("SELECT NpaLnCode FROM Loan WHERE AcMastId = '" + sub + "'"));
            DataSet untouched = new DataSet();
            // fillDS leaves the DataSet it is given without any tables.
            accountDB.fillDS(untouched);
            Assert.Empty(untouched.Tables);
        }

        [Fact]
        public void LocationLedgersAndReceiptsAndDisbursementsAddUpThePeriod()
        {
            TradeBooks b = new TradeBooks();
            // Raw condition limiting the location ledger to this test's group.
            string mine = "Account.AcParentId = '" + b.Group + "'";
            // The period starts inside the year, with the year start given: cash opens at -1000,
            // takes 620 of credits and no debits, and closes at -1000 + 620 = -380.
            DataRow cash = Books.Row(accountDB.getLedgerLocationwise(mine, "2030-06-01", "2031-03-31", "#ALL", "#ALL", Books.YearStart), "AcMastId", b.Cash);
            Assert.Equal(new[] { -1000m, 620m, 0m, -380m }, new[] { "OpBAL", "CrBAL", "DrBAL", "BAL" }.Select(c => Books.Dec(cash[c])).ToArray());
            // Without the year start, all four accounts of the group still get a row at '#L1'.
            Assert.Equal(4, Books.Rows(accountDB.getLedgerLocationwise(mine, "2030-06-01", "2031-03-31", "#L1", "#ALL"), "AcMastId", b.Cash, b.Sales, b.Rent, b.Purchase).Length);
            // The location-wise closing balance of cash at '#L1' matches the ledger's -380.
            Assert.Equal(-380m, Books.Dec(Books.Row(accountDB.getLocWiseBalance(b.Cash, "2031-03-31", "#ALL", Books.YearStart), "LocSecId", "#L1")["CLBAL"]));
            Assert.Single(Books.Rows(accountDB.getLocWiseBalance(b.Cash, "2031-03-31", "#ALL"), "LocSecId", "#L1"));

            DataRow rent = Books.Row(accountDB.getRandDOpClandFinStarttoToDt("2030-07-01", "2030-07-31", "#ALL", "#ALL", b.Group, "", "", Books.YearStart), "AcMastId", b.Rent);
            // Rent opens the month at 0, is debited 120 and closes at -120. FinDr, the debit
            // counted from the year start, is also 120.
            Assert.Equal(new[] { 0m, 120m, -120m, 120m }, new[] { "OpBal", "Dr", "ClBal", "FinDr" }.Select(c => Books.Dec(rent[c])).ToArray());
            Assert.NotEmpty(accountDB.getRandDOpClandFinStarttoToDt("2030-07-01", "2030-07-31", "#L1", "#ALL", "", "", "").Tables[0].Rows);

            MemberBooks m = new MemberBooks();
            // A control account with no parent, used only by the linked receipt below.
            string control = Books.Account(2, "Control", null);
            // A cash receipt of 200 whose credit line sits on the control account and also carries
            // the member head and the member sub-account.
            Books.Bill("2030-08-01", Books.Receipt, null, Books.Line(m.Cash, 200, 0), new object[] { control, m.Head, m.Ravi, 0m, 200m });
            // The linked report returns a single row for the head, with a closing balance of 200.
            DataRow linked = accountDB.getRanddwithOpByLinkAc(control, "2030-08-01", "2030-08-31", Books.YearStart, "#ALL", "#ALL").Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { m.Head, 200m }, new[] { linked["AcHeadId"], Books.Dec(linked["ClBal"]) });
            // The party-wise list finds exactly one voucher line on the control account.
            Assert.Single(accountDB.getLinkedTranListPartyWise("voucher.AcMastId = '" + control + "'", "").Tables[0].Rows);
        }
    }
}
