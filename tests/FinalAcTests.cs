/*
 * Tests the final-account, trial-balance, year-end profit and provision queries of FinalAcDB, and
 * the average-cost and purchase helpers of TradeRepDB. TradeBooks builds a fresh, uniquely named
 * account group with one old sale and three 2030-31 bills. Most FinalAcDB tests read their
 * expected figures from it, filtering on the group so that other runs do not interfere. The
 * year-profit and provision tests use a random year instead, and the trade test inserts its own
 * bills and bill lines directly.
 */
using System;
using System.Data;
using System.Linq;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>A small trading book: cash sales and purchases in two years, and the rent of 2030-31.</summary>
    internal class TradeBooks
    {
        /// <summary>
        /// RentName and the group name get random suffixes, so each fixture creates new accounts
        /// that its tests can pick out by id or group.
        /// </summary>
        public readonly string Group, Cash, Sales, Purchase, Rent, Stock, RentName = "Rent " + TestDb.NewId().Substring(0, 6);

        public TradeBooks()
        {
            Books.Setup();
            Group = Books.Account(1, "Trading " + TestDb.NewId().Substring(0, 6), null);
            Cash = Books.Account(2, "Cash", Group, 1, "#ACACTCASH");
            Sales = Books.Account(2, "Sales", Group, 3, "#ACACTINCOME");
            Purchase = Books.Account(2, "Purchase", Group, 2, "#ACACTPURCHASE");
            Rent = Books.Account(2, RentName, Group, 3, "#ACACTEXP");
            Stock = Books.Account(2, "Closing stock", Group, 1, "#STOCKINHAND");
            // The 2029-12-01 sale of 100 lies before the 2030-31 year. Tests use it to show which
            // reports count from the year start and which carry earlier balances forward.
            Books.Bill("2029-12-01", Books.Receipt, "old sale", Books.Line(Cash, 100, 0), Books.Line(Sales, 0, 100));
            Books.Bill("2030-05-01", Books.Receipt, "sale", Books.Line(Cash, 900, 0), Books.Line(Sales, 0, 900));
            Books.Bill("2030-06-01", Books.Payment, "purchase", Books.Line(Purchase, 500, 0), Books.Line(Cash, 0, 500));
            Books.Bill("2030-07-01", Books.Payment, "rent", Books.Line(Rent, 120, 0), Books.Line(Cash, 0, 120));
        }
    }

    [Collection("db")]
    public class FinalAcTests
    {
        private readonly FinalAcDB finalDB = new FinalAcDB(Books.Login);

        [Fact]
        public void BalancesAndTurnoverOfTheFinalAccountsStartAtTheYear()
        {
            TradeBooks b = new TradeBooks();
            string mine = "Account.AcParentId = '" + b.Group + "'";
            // Any date inside the year, here 2030-09-30, gives Books.YearStart back.
            Assert.Equal(Books.YearStart, finalDB.getYearstartDt("2030-09-30"));
            DataSet balances = finalDB.acBalance(mine, "2031-03-31", "#ALL", "#ALL");
            // Sales counts only from the year start, so the 2029 sale is dropped and the balance
            // is 900. Cash carries it: 100 + 900 - 500 - 120 = 380 debit, which comes back as
            // -380, because debits are negative here.
            Assert.Equal(900m, Books.Dec(Books.Row(balances, "acmastid", b.Sales)["Balance"]));
            Assert.Equal(-380m, Books.Dec(Books.Row(balances, "acmastid", b.Cash)["Balance"]));
            Assert.Equal(-500m, Books.Dec(Books.Row(balances, "acmastid", b.Purchase)["Balance"]));

            DataRow purchase = Books.Row(finalDB.turnOver(mine, "2030-04-01", "2031-03-31", "#L1", "#ALL"), "AcMastId", b.Purchase);
            // Purchase's 500 debit gives a Balance of -500, and the same amount appears in
            // RandD_Dr, with 0 in RandD_Cr.
            Assert.Equal(new[] { -500m, 500m, 0m }, new[] { Books.Dec(purchase["Balance"]), Books.Dec(purchase["RandD_Dr"]), Books.Dec(purchase["RandD_Cr"]) });
            // The overload taking the number 2 returns, among sales, purchase and rent, only
            // purchase, the one created with 2 as its fourth argument.
            Assert.Equal(new[] { b.Purchase }, Books.Rows(finalDB.turnOver(2, "2030-04-01", "2031-03-31", "#ALL", "#ALL"), "AcMastId", b.Sales, b.Purchase, b.Rent).Select(r => r["AcMastId"].ToString()).ToArray());
            // Filtered on #L9, where no voucher was posted, sales shows no credit. With #ALL and
            // false it shows 1000, both sales since 2029-04-01.
            DataRow sales = Books.Row(finalDB.turnOverRandD(mine, "2029-04-01", "2031-03-31", "#ALL", "#L9", true), "AcMastId", b.Sales);
            Assert.Equal(0m, Books.Dec(sales["Cr"]));
            Assert.Equal(1000m, Books.Dec(Books.Row(finalDB.turnOverRandD(mine, "2029-04-01", "2031-03-31", "#ALL", "#ALL", false), "AcMastId", b.Sales)["Cr"]));
        }

        [Fact]
        public void TheTrialBalanceSidesEachHeadsBalance()
        {
            TradeBooks b = new TradeBooks();
            DataSet trial = finalDB.getTrialBalance("2031-03-31", "#ALL", "#ALL", "", "");
            DataRow cash = Books.Row(trial, "AcMastId", b.Cash), rent = Books.Row(trial, "AcMastId", b.Rent);
            // Cash shows its net balance of 380 on the debit side only, not its gross debits and
            // credits.
            Assert.Equal(new[] { 380m, 0m }, new[] { Books.Dec(cash["Dr"]), Books.Dec(cash["Cr"]) });
            Assert.Equal(new[] { 120m, 0m }, new[] { Books.Dec(rent["Dr"]), Books.Dec(rent["Cr"]) });
            // The closing-stock account has no vouchers, so it is left out of the trial balance.
            Assert.Empty(Books.Rows(trial, "AcMastId", b.Stock));
        }

        [Fact]
        public void ReportSkeletonsCarryTheTreeAndTheLinkedHeads()
        {
            TradeBooks b = new TradeBooks();
            DataSet pandl = finalDB.getFinalAcDS();
            Assert.Equal(new[] { "Income", "Expense" }, pandl.Tables.Cast<DataTable>().Select(t => t.TableName).ToArray());
            Assert.True(pandl.Tables["Expense"].Columns.Contains("Amount"));
            // The rent account appears exactly once among the Income table's rows.
            Assert.Single(pandl.Tables["Income"].Rows.Cast<DataRow>(), r => r["acmastid"].ToString() == b.Rent);
            DataSet trading = finalDB.getFinalAcRanddDS();
            Assert.True(trading.Tables[0].Columns.Contains("opBal") && trading.Tables[0].Columns.Contains("Cr"));

            string link = TestDb.NewId();
            TestDb.Execute("INSERT INTO RepAcLink (RepAcLinkId, DispName, AcMastId, PrintOrder) VALUES ('" + link + "', 'Gross profit', '" + b.Group + "', 1)");
            // The link has two heads, sales and purchase, both under the fixture's group.
            TestDb.Execute("INSERT INTO RepAcLinkDet (RepAcLinkDetId, RepAcLinkId, AcHeadId, AcMastId) VALUES ('" + TestDb.NewId() + "','" + link + "','" + b.Sales + "','" + b.Group + "'), ('" + TestDb.NewId() + "','" + link + "','" + b.Purchase + "','" + b.Group + "')");
            DataSet repLink = finalDB.GetRepaclinkDS(b.Group);
            Assert.Equal("Gross profit", repLink.Tables["REPACLINK"].Rows[0]["dispname"]);
            Assert.Equal(2, repLink.Tables["REPACLINKDet"].Rows.Count);
            // Only the closing-stock account, and not cash, is listed as a closing-stock account.
            Assert.Single(Books.Rows(finalDB.getClStockAcList(), "AcMastId", b.Stock, b.Cash));
            Assert.True(int.Parse(finalDB.getTopFinYr()) >= 2031);
        }

        [Fact]
        public void TheProfitCarriedForwardIsSavedPerLocationAndReadAtTheNextYearStart()
        {
            // A unique location and a random year from 2100 to 2899 keep this profit row apart
            // from any other run.
            string loc = "#Y" + TestDb.NewId().Substring(0, 6);
            int year = 2100 + new Random().Next(800);
            DataSet ds = finalDB.getYwiseEmptyDS();
            ds.Tables["ywise"].Rows.Clear();
            // AcceptChanges after clearing leaves no pending deletions, so post only sees the one
            // added row.
            ds.AcceptChanges();
            DataRow row = ds.Tables["ywise"].NewRow();
            row["ywiseId"] = TestDb.NewId();
            row["Dt"] = new DateTime(year, 3, 31);
            // The profit of 280 is carried forward on 31 March of the random year, as a credit to
            // #ACMASPANDLAC.
            row["AcMastId"] = "#ACMASPANDLAC";
            row["Cr"] = 280m;
            row["Dr"] = 0m;
            row["LocId"] = loc;
            row["R"] = 0;
            row["T"] = 0;
            row["TNo"] = TranDB.getTranNo(TestDb.Login);
            ds.Tables["ywise"].Rows.Add(row);
            DataBase db = new DataBase(TestDb.Login);
            using (IDbConnection cn = db.GetConnection())
            using (IDbTransaction tran = cn.BeginTransaction())
            {
                Assert.True(finalDB.post(ds, EntryEnum.New, tran));
                // The post runs in the caller's transaction, and only this commit makes the row
                // visible to the reads below.
                tran.Commit();
            }

            Assert.Equal(row["ywiseId"], finalDB.getProfitNextYearByDtLoc(year + "-03-31", loc));
            Assert.Single(finalDB.getProfitNextYearList("LocId = '" + loc + "'").Tables[0].Rows);
            // On 1 April after the saved year-end, the 280 is read back both for all locations and
            // for a comma-separated list that includes the test location.
            Assert.Equal(280m, finalDB.opNetProfitAtYearStart(year + "-04-01", "#ALL", "#ALL", "2020-04-01"));
            Assert.Equal(280m, finalDB.opNetProfitAtYearStart(year + "-04-01", loc + ",#L2", "#ALL", "2020-04-01"));
            // executeUpdateCmd runs raw SQL, and the next read shows the changed credit of 300.
            finalDB.executeUpdateCmd("UPDATE ywise SET Cr = 300 WHERE LocId = '" + loc + "'");
            Assert.Equal(300m, Books.Dec(finalDB.getProfitNextYearList("LocId = '" + loc + "'").Tables[0].Rows[0]["Cr"]));
            using (IDbConnection cn = db.GetConnection())
            using (IDbTransaction tran = cn.BeginTransaction())
            {
                finalDB.DeleteYwisebyLocid(year + "-03-31", loc, tran);
                tran.Commit();
            }
            // Once deleted and committed, the lookup by date and location gives an empty string.
            Assert.Equal(string.Empty, finalDB.getProfitNextYearByDtLoc(year + "-03-31", loc));
        }

        [Fact]
        public void ProvisionsOfTheFinalAccountsAreSummedByEffect()
        {
            string mast = TestDb.NewId(), expense = TestDb.NewId(), liability = TestDb.NewId();
            // from is 1 April and to is 30 June of one random year, so only the provisions
            // inserted here fall in the period.
            string from = (2100 + new Random().Next(800)) + "-04-01", to = from.Substring(0, 4) + "-06-30";
            TestDb.Execute("INSERT INTO ProvTrMast (ProvTrMastId, FromDt, ToDt, VcTypeId, LocId, SecId) VALUES ('" + mast + "', '" + from + "', '" + to + "', '#403', '#L1', '#L1')");
            TestDb.Execute("INSERT INTO ProvTrDet (ProvTrDetId, ProvTrMastId, EffectCode, IncomeExpAcMastId, BalsheetAcMastId, Dr, Cr) VALUES ('" + TestDb.NewId() + "','" + mast + "','E','" + expense + "','" + liability + "', 100, 0), ('" + TestDb.NewId() + "','" + mast + "','E','" + expense + "','" + liability + "', 50, 0)");
            DataSet ds = finalDB.GetProvisionEntry(from, to, "#L1", "#L1", 0);
            DataRow row = ds.Tables["ProvTrDet"].Rows.Cast<DataRow>().Single();
            // Type 0 merges the two E lines with the same pair of heads into one row: 100 + 50 =
            // 150.
            Assert.Equal(new object[] { expense, liability, 150m }, new[] { row["IncomeExpAcMastID"], row["BalsheetAcMastID"], Books.Dec(row["Dr"]) });
            // Asking for #L2 finds nothing, because the #403 master is at #L1.
            Assert.Empty(finalDB.GetProvisionEntry(from, to, "#L2", "#ALL", 0).Tables["ProvTrDet"].Rows);

            // job costing (#401): the latest period's row of each head at a location, or the sums over all locations
            string job1 = TestDb.NewId(), job2 = TestDb.NewId();
            // Two consecutive job-costing periods at #L1: April, and May to June.
            TestDb.Execute("INSERT INTO ProvTrMast (ProvTrMastId, FromDt, ToDt, VcTypeId, LocId, SecId) VALUES ('" + job1 + "', '" + from + "', '" + from.Substring(0, 4) + "-04-30', '#401', '#L1', '#L1'), ('" + job2 + "', '" + from.Substring(0, 4) + "-05-01', '" + to + "', '#401', '#L1', '#L1')");
            TestDb.Execute("INSERT INTO ProvTrDet (ProvTrDetId, ProvTrMastId, EffectCode, IncomeExpAcMastId, BalsheetAcMastId, Dr, Cr) VALUES ('" + TestDb.NewId() + "','" + job1 + "','J','" + expense + "','" + liability + "', 30, 0), ('" + TestDb.NewId() + "','" + job2 + "','J','" + expense + "','" + liability + "', 45, 0)");
            DataRow latest = finalDB.GetProvisionEntry(from, to, "#L1", "#ALL", 1).Tables["ProvTrDet"].Rows.Cast<DataRow>().Single(r => r["IncomeExpAcMastID"].ToString() == expense);
            // At one location, type 1 keeps only the latest period's row, 45. Over #ALL it sums
            // both periods, 30 + 45 = 75.
            Assert.Equal(45m, Books.Dec(latest["Dr"]));
            DataRow summed = finalDB.GetProvisionEntry(from, to, "#ALL", "#ALL", 1).Tables["ProvTrDet"].Rows.Cast<DataRow>().Single(r => r["IncomeExpAcMastID"].ToString() == expense);
            Assert.Equal(75m, Books.Dec(summed["Dr"]));

            // all provision transactions (type 2): the final accounts' and the job costing's, each effect summed, at the location asked
            string other = TestDb.NewId();
            TestDb.Execute("INSERT INTO ProvTrMast (ProvTrMastId, FromDt, ToDt, VcTypeId, LocId, SecId) VALUES ('" + other + "', '" + from + "', '" + to + "', '#403', '#L2', '#L2')");
            TestDb.Execute("INSERT INTO ProvTrDet (ProvTrDetId, ProvTrMastId, EffectCode, IncomeExpAcMastId, BalsheetAcMastId, Dr, Cr) VALUES ('" + TestDb.NewId() + "','" + other + "','E','" + expense + "','" + liability + "', 20, 0)");
            // Turns each row of the expense head into an "effect amount" string and sorts them, so
            // the comparison does not depend on row order.
            Func<string, string, string[]> all = (loc, sec) => finalDB.GetProvisionEntry(from, to, loc, sec, 2).Tables["ProvTrDet"].Rows.Cast<DataRow>()
                .Where(r => r["IncomeExpAcMastID"].ToString() == expense).Select(r => r["EffectCode"] + " " + Books.Dec(r["Dr"]).ToString("0")).OrderBy(x => x).ToArray();
            Assert.Equal(new[] { "E 150", "J 75" }, all("#L1", "#L1"));
            // Across all locations the final-account effect adds the 20 at #L2: 150 + 20 = 170.
            // The job costing total is 75 in both cases.
            Assert.Equal(new[] { "E 170", "J 75" }, all("#ALL", "#ALL"));
        }
    }

    [Collection("db")]
    public class TradeRepTests
    {
        [Fact]
        public void SalesCostIsTheQuantityAtTheAveragePurchaseRate()
        {
            Books.Setup();
            string item = TestDb.NewId(), party = TestDb.NewId();
            // #4 bills are purchases from one party on 1 and 5 January and 1 February, and #3 is
            // the sale of 10 January, which has no party.
            string p1 = Bill("#4", "2036-01-01", party), p2 = Bill("#4", "2036-01-05", party), sale = Bill("#3", "2036-01-10", null), late = Bill("#4", "2036-02-01", party);
            Det(p1, item, 10, 100, 0);
            Det(p2, item, 30, 500, 0);
            Det(sale, item, 8, 0, 240);
            // This purchase comes after the sale, so its rate of 90 does not enter the sale's
            // cost.
            Det(late, item, 10, 900, 0);
            TradeRepDB tradeDB = new TradeRepDB(TestDb.Login);

            Assert.Equal(2, tradeDB.getBillDetByCondi("ItMastId = '" + item + "' AND BillMastId IN ('" + p1 + "','" + sale + "')").Tables[0].Rows.Count);
            // Four bill lines carry the item, so Trancount is 4.
            Assert.Equal(4, Convert.ToInt32(tradeDB.getBillDetItemCountByCondi("ItMastId = '" + item + "'").Tables[0].Rows[0]["Trancount"]));
            Assert.Single(tradeDB.cmdRun("SELECT * FROM BillDet WHERE BillMastId = '" + sale + "'").Tables[0].Rows);

            DataSet sales = tradeDB.cmdRun("SELECT BillMastId, AcSubId FROM Billmast WHERE BillMastId IN ('" + sale + "','" + p1 + "') ORDER BY Dt");
            tradeDB.fillCostValue(sales, "Cost");
            // p1's cost is 10 units at its own rate of 10, which is 100. The sale's 8 units cost
            // the average rate over the earlier purchases, (100 + 500) / (10 + 30) = 15, so 8 × 15
            // = 120.
            Assert.Equal(new[] { 100d, 120d }, sales.Tables[0].Rows.Cast<DataRow>().Select(r => (double)r["Cost"]).ToArray());
            string other = TestDb.NewId(), bought = Bill("#4", "2036-01-02", null), sold = Bill("#3", "2036-01-10", null);
            Det(bought, other, 4, 10, 0);
            Det(sold, other, 1, 0, 5);
            DataSet oneSale = tradeDB.cmdRun("SELECT '" + sold + "' AS BillMastId");
            tradeDB.fillCostValue(oneSale, "Cost");
            // A single purchase of 4 units for 10 gives a rate of 2.5, so the one unit sold costs
            // 2.5.
            Assert.Equal(2.5, (double)oneSale.Tables[0].Rows[0]["Cost"]);

            DataSet parties = tradeDB.cmdRun("SELECT '" + party + "' AS acsubid");
            tradeDB.fillDSAsonDtPartyWisePurchase(parties, "2036-01-05", "Qty", "Amt");
            // As on 2036-01-05, only p2, dated that day, is counted: 30 and 500. p1 of 2036-01-01
            // is left out.
            Assert.Equal(new[] { 30d, 500d }, new[] { (double)parties.Tables[0].Rows[0]["Qty"], (double)parties.Tables[0].Rows[0]["Amt"] });
        }

        /// <summary>
        /// Inserts a bill header; a null party becomes SQL NULL and is not quoted.
        /// </summary>
        private static string Bill(string vcTypeId, string dt, string party)
        {
            string id = TestDb.NewId();
            TestDb.Execute("INSERT INTO Billmast (BillMastId, Dt, VcTypeId, AcSubId) VALUES ('" + id + "','" + dt + "','" + vcTypeId + "'," + (party == null ? "NULL" : "'" + party + "'") + ")");
            return id;
        }

        /// <summary>
        /// Inserts one line of the item on a bill, always at location #L1, with the quantity, debit
        /// and credit written straight into the SQL.
        /// </summary>
        private static void Det(string bill, string item, decimal qty, decimal dr, decimal cr)
        {
            TestDb.Execute("INSERT INTO BillDet (BillDetId, BillMastId, ItMastId, TQty, Dr, Cr, LocId) VALUES ('" + TestDb.NewId() + "','" + bill + "','" + item + "'," + qty + "," + dr + "," + cr + ",'#L1')");
        }
    }
}
