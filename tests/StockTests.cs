/*
 * Tests the stock reports of StockDB, and those of StockTrDB, ITStockDB and ItBatchDB, on one
 * small made-up store. StockScene writes a fresh store straight into the tables with SQL: items,
 * bills with their lines, batches with their movements, a price list, received goods and
 * hand-entered stock values, all dated in 2090. Each test builds its own scene, so the ids and
 * balances it asserts on are its own. The bill lines in BillDet are what the accounting quantities
 * are expected to follow. The batch movements in ItRefDet are what the batch, physical and job
 * quantities are expected to follow. That is why Bolt shows 16 in the books but 14 on hand, plus 3
 * held by the job worker.
 */
using System;
using System.Data;
using System.Linq;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>
    /// A store with its own items and movements. Bolt (a batch item): bought 10 @ 5 on 10 April (batch T1, landed 55),
    /// 10 @ 6 on 10 May (batch T2, landed 62), 4 sold from T1 on 20 May, 3 of T1 sent to a job worker on 25 May, 1 found
    /// at the stock check of 28 May, 5 received and not billed. Pipe: 5 pieces of 6 m and 30 kg bought @ 100 on 10 April.
    /// Washer: 2 bought and 2 sold (nil stock), one batch. Price list: Bolt 7 from 1 April, 7.5 from 15 May.
    /// </summary>
    internal class StockScene
    {
        /// <summary>
        /// Each field is a fresh id, or a location or account made through VoucherBooks, so two
        /// scenes never share rows.
        /// </summary>
        internal readonly string Loc = VoucherBooks.Location(), Bolt = TestDb.NewId(), Pipe = TestDb.NewId(), Washer = TestDb.NewId();
        internal readonly string T1 = TestDb.NewId(), T2 = TestDb.NewId(), T3 = TestDb.NewId(), PriceList = TestDb.NewId(), VcType = TestDb.NewId();
        /// <summary>
        /// Trading is the account the bill lines and batches post against, and Supplier is the
        /// sub-account on batches. StockAc is only a fresh id that the hand-entered stock values
        /// refer to.
        /// </summary>
        internal readonly string Trading = VoucherBooks.Account(2, "Purchases", balSheet: 2), Supplier = VoucherBooks.Account(3, "Supplier"), StockAc = TestDb.NewId();
        internal readonly string Rack = TestDb.NewId(), Purchase1 = TestDb.NewId(), Purchase2 = TestDb.NewId(), Sale = TestDb.NewId();
        internal readonly string Voucher1 = TestDb.NewId(), Voucher3 = TestDb.NewId();
        /// <summary>
        /// Builds the list of the three item ids that the tests put after IN in their conditions.
        /// </summary>
        internal string Items { get { return VoucherBooks.In(Bolt, Pipe, Washer); } }

        internal StockScene()
        {
            // The product, the item group and the unit are needed only while the scene is set up,
            // so they stay local.
            string product = TestDb.NewId(), group = TestDb.NewId(), unit = TestDb.NewId();
            // All the fixed rows go in with a single batch of SQL. The location's LocId is set to
            // its own id, so conditions written on either column find it.
            TestDb.Execute("UPDATE LocSec SET LocId = LocSecId WHERE LocSecId = '" + Loc + "';" +
                "INSERT INTO Unit (UnitId, UnitName) VALUES ('" + unit + "', 'Nos');" +
                "INSERT INTO PipeProduct (PipeProductId, Name, StockCount, Mcolumn, Tcolumn) VALUES ('" + product + "', 'GI pipe', 'P', 'Mtr', 'Ton');" +
                "INSERT INTO Rack (RackId, RackName) VALUES ('" + Rack + "', 'Rack A');" +
                "INSERT INTO VoucherBillType (VoucherBillTypeId, Name, Pfix) VALUES ('" + VcType + "', 'Purchase', 'PU');" +
                "INSERT INTO VoucherBillType (VoucherBillTypeId, Name, Pfix) VALUES ('#4', 'Purchase', 'P'), ('#3', 'Sales', 'S'), ('#28', 'Stock check', 'SC') ON CONFLICT DO NOTHING;" +
                "INSERT INTO ItMast (ItMastId, ItName, CitCode, Type, SDID) VALUES ('" + group + "', 'Hardware', 'HW', 1, 'A');" +
                "INSERT INTO ItMast (ItMastId, ItName, CitCode, ItParentId, UnitId, StockUnitId, SaleRate, PurchRate, IsBatch, PipeProductId, PipeMtr, PipeKg, SDID) VALUES " +
                "('" + Bolt + "', 'Bolt " + Bolt.Substring(0, 6) + "', 'B" + Bolt.Substring(0, 6) + "', '" + group + "', '" + unit + "', '" + unit + "', 9, 5.5, 1, NULL, 0, 0, 'A'), " +
                "('" + Pipe + "', 'Pipe " + Pipe.Substring(0, 6) + "', 'P" + Pipe.Substring(0, 6) + "', '" + group + "', '" + unit + "', '" + unit + "', 120, 100, 0, '" + product + "', 6, 30, 'A'), " +
                "('" + Washer + "', 'Washer " + Washer.Substring(0, 6) + "', 'W" + Washer.Substring(0, 6) + "', '" + group + "', '" + unit + "', '" + unit + "', 1, 0.5, 0, NULL, 0, 0, 'A');" +
                "INSERT INTO Billmast (BillMastId, BillNo, Dt, LocId, VcTypeId, VcTypeSubId) VALUES ('" + Purchase1 + "', 'PU/1', '2090-04-10', '" + Loc + "', '#4', '" + VcType + "'), " +
                "('" + Purchase2 + "', 'PU/2', '2090-05-10', '" + Loc + "', '#4', '" + VcType + "'), ('" + Sale + "', 'SA/1', '2090-05-20', '" + Loc + "', '#3', '" + VcType + "');" +
                "INSERT INTO Voucher (VoucherId, BillMastId, AcMastId, Dr, Cr) VALUES ('" + Voucher1 + "', '" + Purchase1 + "', '" + Trading + "', 550, 0), ('" + Voucher3 + "', '" + Sale + "', '" + Trading + "', 0, 36);" +
                "INSERT INTO PriceListDet (PriceListDetId, PriceListId, ItMastId, WefDt, Rate) VALUES ('" + TestDb.NewId() + "', '" + PriceList + "', '" + Bolt + "', '2090-04-01', 7), " +
                "('" + TestDb.NewId() + "', '" + PriceList + "', '" + Bolt + "', '2090-05-15', 7.5);" +
                "INSERT INTO GoodsTrackSum (GoodsTrackSumId, LocId, SecId, ItMastId, Dt, StockQty) VALUES ('" + TestDb.NewId() + "', '" + Loc + "', '#S1', '" + Bolt + "', '2090-05-01', 2), " +
                "('" + TestDb.NewId() + "', '" + Loc + "', '#S2', '" + Bolt + "', '2090-05-02', 3);" +
                "INSERT INTO StockTrDet (StockTrDetId, LocId, SecId, AcMastId, Dr, Dt, TNo) VALUES ('" + TestDb.NewId() + "', '" + Loc + "', '" + Loc + "', '" + StockAc + "', 1000, '2090-04-30', 'A1'), " +
                "('" + TestDb.NewId() + "', '" + Loc + "', '" + Loc + "', '" + StockAc + "', 1200, '2090-05-31', 'A2')");
            // Bolt's lines hold only the quantity, while Pipe's also give 30 in the M column and
            // 150 in the T column. That is 5 pieces × 6 m and 5 × 30 kg, and the reports turn them
            // into BalMQty 30 and BalTQty 0.15.
            billLine(Purchase1, Voucher1, Bolt, "2090-04-10", "#4", 10, 0, 0, 5, 50);
            billLine(Purchase1, Voucher1, Pipe, "2090-04-10", "#4", 5, 30, 150, 100, 500);
            // Purchase2's Bolt line has no voucher. Of Bolt's three lines only the first and the
            // sale carry one, which the trade statement relies on.
            billLine(Purchase2, null, Bolt, "2090-05-10", "#4", 10, 0, 0, 6, 60);
            billLine(Sale, Voucher3, Bolt, "2090-05-20", "#3", -4, 0, 0, 9, 36);
            // Washer is bought 2 and sold 2, so it has nil stock. Only the reports that keep zero
            // stock should list it.
            billLine(Purchase2, null, Washer, "2090-05-10", "#4", 2, 0, 0, 0.5m, 1);
            billLine(Sale, null, Washer, "2090-05-20", "#3", -2, 0, 0, 1, 2);
            // Each batch gets a purchase rate and a sale rate. T3 belongs to Washer, and T1 and T2
            // to Bolt.
            batch(T1, Bolt, "T1", "2090-04-10", 5, 8);
            batch(T2, Bolt, "T2", "2090-05-10", 6, 8.5m);
            batch(T3, Washer, "W1", "2090-05-10", 0.5m, 1);
            // The value given is the landed cost, so T1's rate becomes 55 / 10 = 5.5 and T2's
            // becomes 62 / 10 = 6.2. The bill rates of 5 and 6 are different figures.
            movement(T1, Bolt, "2090-04-10", Purchase1, Voucher1, "#4", 10, 55, "#T");
            movement(T2, Bolt, "2090-05-10", Purchase2, null, "#4", 10, 62, "#T");
            movement(T1, Bolt, "2090-05-20", Sale, Voucher3, "#3", -4, 36, "#T");
            // These two rows take 3 of T1 out of the "#T" rows and put them into the "#J" rows.
            // The job report later shows 3, and T1's "#T" balance falls to 4.
            movement(T1, Bolt, "2090-05-25", null, null, "#57", -3, 0, "#T");
            movement(T1, Bolt, "2090-05-25", null, null, "#57", 3, 0, "#J");
            // The 1 found at the stock check is written only as a batch movement, so it changes
            // physical stock (14) but not accounting stock (16).
            movement(T1, Bolt, "2090-05-28", null, null, "#28", 1, 0, "#T");
            movement(T3, Washer, "2090-05-10", Purchase2, null, "#4", 2, 1, "#T");
            movement(T3, Washer, "2090-05-20", Sale, null, "#3", -2, 2, "#T");
        }

        private void billLine(string bill, string voucher, string item, string dt, string vcType, decimal qty, decimal mQty, decimal tQty, decimal rate, decimal amount)
        {
            // The sign of qty picks the side: positive is a purchase, negative a sale.
            bool purchase = qty > 0;
            // Qty is stored as an absolute value, and the other columns are filled by the sign.
            // For the sale of -4 at 9 for 36 that gives Qty 4, PurchQty 0, SalesQty 4, Dr 0 and Cr
            // 36. Every line gets serial number 1.
            TestDb.Execute("INSERT INTO BillDet (BillDetId, BillMastId, VoucherId, ItMastId, LocId, SecId, Dt, VcTypeId, Qty, Rate, Amount, PurchQty, SalesQty, MPurchQty, TPurchQty, Dr, Cr, SlNo) VALUES ('" +
                TestDb.NewId() + "', '" + bill + "', " + (voucher == null ? "NULL" : "'" + voucher + "'") + ", '" + item + "', '" + Loc + "', '" + Loc + "', '" + dt + "', '" + vcType + "', " +
                Math.Abs(qty) + ", " + rate + ", " + amount + ", " + (purchase ? qty : 0) + ", " + (purchase ? 0 : -qty) + ", " + mQty + ", " + tQty + ", " +
                (purchase ? amount : 0) + ", " + (purchase ? 0 : amount) + ", 1)");
        }

        private void batch(string id, string item, string trackNo, string dt, decimal purchRate, decimal saleRate)
        {
            // Each batch is tied to the scene's location, to Trading and Supplier and to type
            // "#4", and gets barcode "BC" plus its id.
            TestDb.Execute("INSERT INTO ItRefMast (ItRefMastId, ItMastId, TrackNo, Barcode, Dt, LocId, PurchRate, SaleRate, MRP, AcMastId, AcSubId, VcTypeId, SDID) VALUES ('" +
                id + "', '" + item + "', '" + trackNo + "', 'BC" + id + "', '" + dt + "', '" + Loc + "', " + purchRate + ", " + saleRate + ", 10, '" + Trading + "', '" + Supplier + "', '#4', 'A')");
        }

        private void movement(string batch, string item, string dt, string bill, string voucher, string vcType, decimal qty, decimal value, string workId)
        {
            // A positive qty is a receipt into the batch, a negative one an issue out of it.
            bool purchase = qty > 0;
            // ItRefBaseId is set to the batch itself, and book and physical quantities are written
            // alike. The rate is value / qty as a positive number and is 0 when qty is 0. A value
            // of 0, as for the job transfer and the stock check, therefore gives rate 0.
            TestDb.Execute("INSERT INTO ItRefDet (ItRefDetId, ItRefMastId, ItRefBaseId, ItMastId, ItAcMastId, Dt, BillMastId, VoucherId, LocId, SecId, RackId, VcTypeId, VcTypeSubId, AcMastId, AcSubId, " +
                "PurchQty, SalesQty, PhyPurchQty, PhySalesQty, Qty, Rate, Dr, Cr, WorkId, SlNo) VALUES ('" + TestDb.NewId() + "', '" + batch + "', '" + batch + "', '" + item + "', '" + Trading + "', '" + dt + "', " +
                (bill == null ? "NULL" : "'" + bill + "'") + ", " + (voucher == null ? "NULL" : "'" + voucher + "'") + ", '" + Loc + "', '" + Loc + "', '" + Rack + "', '" + vcType + "', '" + VcType + "', '" +
                Trading + "', '" + Supplier + "', " + (purchase ? qty : 0) + ", " + (purchase ? 0 : -qty) + ", " + (purchase ? qty : 0) + ", " + (purchase ? 0 : -qty) + ", " + Math.Abs(qty) + ", " +
                (qty == 0 ? 0 : Math.Abs(value / qty)) + ", " + (purchase ? value : 0) + ", " + (purchase ? 0 : value) + ", '" + workId + "', 1)");
        }

        internal static decimal Sum(DataTable table, string column, string keyColumn, string key)
        {
            // Adds the column over the rows whose key column, as text, equals the key, and gives 0
            // when no row matches. Per-item totals can then be checked without relying on row
            // order or on how many rows the report splits an item into.
            return table.Rows.Cast<DataRow>().Where(r => r[keyColumn].ToString() == key).Sum(r => Convert.ToDecimal(r[column]));
        }
    }

    [Collection("db")]
    public class StockDBTests
    {
        /// <summary>
        /// Uses the VoucherBooks login, the same one the scene's helpers use.
        /// </summary>
        private readonly StockDB stockDB = new StockDB(VoucherBooks.Login);

        [Fact]
        public void AccountingStockIsSummedFromTheBillsAsOnADate()
        {
            StockScene s = new StockScene();
            string condi = "ItAll.ItMastId IN " + s.Items;

            // As on 15 May, Bolt has both purchases, 10 + 10 = 20, but not the sale of 20 May.
            // Pipe has its 5.
            DataTable asOn = stockDB.GetAccountedQty(condi, "ItAll.ItName", "ItAll.ItName", "ItAll.ItName", "2090-05-15").Tables[0];
            Assert.Equal(new[] { 20m, 5m }, new[] { s.Bolt, s.Pipe }.Select(id => StockScene.Sum(asOn, "BalQty", "ItMastId", id)));
            DataTable locWise = stockDB.GetAccountedQtyLocWise(condi, "ItAll.CitCode", "", "ItAll.ItName", "2090-05-31").Tables[0];
            // Washer nets to zero, so only Bolt and Pipe have a row here.
            Assert.Equal(2, locWise.Rows.Count);
            DataRow pipe = locWise.Rows.Cast<DataRow>().Single(r => r["ItMastId"].ToString() == s.Pipe);
            // Pipe's 5 pieces come with 30 in the M column and 150 in the T column, which is
            // reported as 0.15.
            Assert.Equal(new[] { 5m, 30m, 0.15m }, new[] { pipe["BalQty"], pipe["BalMQty"], pipe["BalTQty"] }.Select(Convert.ToDecimal));
            Assert.Equal("Branch " + s.Loc.Substring(0, 4), pipe["Location"]);
            // The zero-stock variant keeps Washer, so all three items appear.
            Assert.Equal(3, stockDB.GetAccountedQtyLocWiseWithZeroStock(condi, "ItAll.CitCode", "", "ItAll.ItName", "2090-05-31").Tables[0].Rows.Count);
            DataTable threeArgs = stockDB.GetAccountedQtyLocWise(condi, "ItAll.ItName", "2090-05-31").Tables[0];
            // By 31 May Bolt is 20 bought less 4 sold, which is 16. The found unit and the job
            // transfer are not in these books.
            Assert.Equal(16m, StockScene.Sum(threeArgs, "BalQty", "ItMastId", s.Bolt));

            Assert.Equal(10m, stockDB.getAccountingStock(s.Bolt, s.Loc, "2090-04-30").Tables[0].Rows[0]["BalQty"]);
            // With "#ALL" and an empty date the whole history of every location is counted, and
            // that also gives 16.
            Assert.Equal(16m, stockDB.getAccountingStock(s.Bolt, "#ALL", "").Tables[0].Rows[0]["BalQty"]);
            DataRow may = stockDB.getMonthwiseAcStock(s.Bolt, s.Loc, "2090-05-01", "2090-05-31").Tables[0].Rows[0];
            // May holds Purchase2's 10 and the sale of 4 on the accounting side.
            Assert.Equal(new[] { 10m, 4m }, new[] { may["PurchQty"], may["SalesQty"] }.Select(Convert.ToDecimal));
            // One row per day that has a Bolt bill line, in date order.
            Assert.Equal(new[] { new DateTime(2090, 4, 10), new DateTime(2090, 5, 10), new DateTime(2090, 5, 20) },
                stockDB.getDayWiseAcStock(s.Bolt, s.Loc, "2090-04-01", "2090-05-31").Tables[0].Rows.Cast<DataRow>().Select(r => (DateTime)r["dt"]));
        }
    
        [Fact]
        public void BatchStockIsSummedPerBatchItemLocationAndSupplier()
        {
            StockScene s = new StockScene();

            // Balances per batch as on 31 May: T1 is 10 - 4 - 3 + 1 = 4 and T2 is 10. T2 is
            // expected first.
            DataTable byBatch = stockDB.getRefQtyByItmastID(s.Bolt, "2090-05-31", s.Loc).Tables[0];
            Assert.Equal(new[] { "T2:10.000", "T1:4.000" }, byBatch.Rows.Cast<DataRow>().Select(r => r["trackno"] + ":" + r["Balqty"]));
            Assert.Equal(new[] { "Rack A", "Branch " + s.Loc.Substring(0, 4), "Supplier" }, new[] { byBatch.Rows[0]["RackName"], byBatch.Rows[0]["TranLocName"], byBatch.Rows[0]["Name"] });
            // The same two balances are expected again, with T1 first this time.
            Assert.Equal(new[] { 4m, 10m }, stockDB.getRefQty("2090-05-31", "ItRefSum.ItMastId = '" + s.Bolt + "'", null).Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["Balqty"])));
            // On 20 May only the purchase and the sale of 4 have happened to T1, leaving 6.
            Assert.Equal(6m, StockScene.Sum(stockDB.getRefQty("2090-05-20", "ItRefSum.ItMastId = '" + s.Bolt + "'", null).Tables[0], "Balqty", "ItRefBaseId", s.T1));
            // Grouped by item for the location, Bolt's batches give 4 + 10 = 14. Washer nets to
            // zero and is not listed.
            Assert.Equal(new[] { s.Bolt + ":14.000" }, stockDB.getRefQtyGroupbyIt("2090-05-31", "ItRefSum.LocId = '" + s.Loc + "'").Tables[0].Rows.Cast<DataRow>().Select(r => r["Itmastid"] + ":" + r["Balqty"]));
            Assert.Equal(14m, stockDB.getCurRefQtyGroupbyIt("ItRefCurSum.LocId = '" + s.Loc + "'").Tables[0].Rows[0]["balqty"]);
            // The job sums hold only the 3 moved into "#J".
            Assert.Equal(3m, stockDB.getRefJobQty("2090-05-31", "ItRefJobSum.ItMastId = '" + s.Bolt + "'", null).Tables[0].Rows[0]["Balqty"]);
            Assert.Equal("T1", stockDB.getRefJobQtyByItmastID(s.Bolt, "", s.Loc).Tables[0].Rows[0]["trackno"]);
            DataRow may = stockDB.getMonthwiseRefStock(s.Bolt, s.Loc, "2090-05-01", "2090-05-31").Tables[0].Rows[0];
            // May's batch movements: 11 in is T2's 10 plus the 1 found, and 7 out is the 4 sold
            // plus the 3 sent out.
            Assert.Equal(new[] { 11m, 7m }, new[] { may["PurchQty"], may["SalesQty"] }.Select(Convert.ToDecimal));
            // On 27 May the stock check has not happened yet, so physical stock is 20 - 4 - 3 =
            // 13.
            Assert.Equal(13m, stockDB.getPhysicalStock(s.Bolt, s.Loc, "2090-05-27").Tables[0].Rows[0]["BalQty"]);
            DataTable locWise = stockDB.GetPhisicalStockLocWise("ItAll.ItMastId IN " + s.Items, "ItAll.CitCode", "", "ItAll.ItName", "2090-05-31").Tables[0];
            Assert.Equal(new[] { s.Bolt }, locWise.Rows.Cast<DataRow>().Select(r => r["ItMastId"].ToString()));
            // Grouped by supplier, the 14 on hand and the 3 at the job worker add up to 17.
            DataRow bySupplier = stockDB.GetSupplierWiseStock("ItRefMast.LocId = '" + s.Loc + "'", "2090-05-31").Tables[0].Rows[0];
            Assert.Equal(new[] { "Supplier", "17.000" }, new[] { bySupplier["name"], bySupplier["balQty"] }.Select(v => v.ToString()));
        }

        [Fact]
        public void UnrealisedStockIsAddedToTheAccountingStock()
        {
            StockScene s = new StockScene();

            // The two received-but-unbilled rows, 2 + 3, make 5.
            Assert.Equal(5m, stockDB.getUnRealisedStock(s.Bolt, s.Loc, "2090-05-31").Tables[0].Rows[0]["BalQty"]);
            // Current stock gives two rows: the 16 in the books and the 5 not yet billed.
            Assert.Equal(new[] { 16m, 5m }, stockDB.getCurrentStock(s.Bolt, s.Loc, "2090-05-31").Tables[0].Rows.Cast<DataRow>().Select(r => Convert.ToDecimal(r["BalQty"])));
            Assert.Equal(5m, stockDB.getUnRealizedStockLocWise("ItAll.ItMastId = '" + s.Bolt + "'", "ItAll.ItName", "", "", "2090-05-31").Tables[0].Rows[0]["UnReStock"]);
            DataSet stock = stockDB.GetAccountedQtyLocWise("ItAll.ItMastId IN " + s.Items, "ItAll.CitCode", "", "ItAll.ItName", "2090-05-31");
            // FillUnRealizedStock adds the named column to each row of the report. The test reads
            // it back as a double: 5 for Bolt and 0 for Pipe, which has no such rows.
            stockDB.FillUnRealizedStock(stock, "UnReal");
            Assert.Equal(5.0, stock.Tables[0].Rows.Cast<DataRow>().Single(r => r["ItMastId"].ToString() == s.Bolt)["UnReal"]);
            Assert.Equal(0.0, stock.Tables[0].Rows.Cast<DataRow>().Single(r => r["ItMastId"].ToString() == s.Pipe)["UnReal"]);
        }
    
        [Fact]
        public void StockIsValuedAtTheLastPurchasePriceListLandedAndAverageRates()
        {
            StockScene s = new StockScene();
            string bolt = "ItRefDet.ItMastId = '" + s.Bolt + "'";
            // Takes the rate of the first row that has one, since some rows of these reports may
            // leave Rate empty.
            Func<DataTable, decimal> rate = t => Convert.ToDecimal(t.Rows.Cast<DataRow>().First(r => !r.IsNull("Rate"))["Rate"]);

            DataSet stock = stockDB.GetAccountedQtyLocWise("ItAll.ItMastId IN " + s.Items, "ItAll.CitCode", "", "ItAll.ItName", "2090-05-31");
            // The last purchase rate and the price-list rate as on 31 May are written into new
            // columns of the same data set.
            stockDB.fillLastValue(stock, "LastRate", "2090-05-31");
            stockDB.fillPriceListValue(stock, s.PriceList, "ListRate", "2090-05-31");
            DataRow boltRow = stock.Tables[0].Rows.Cast<DataRow>().Single(r => r["ItMastId"].ToString() == s.Bolt);
            // Bolt was last bought at 6, and the 15 May price of 7.5 replaces the earlier 7.
            Assert.Equal(new[] { 6.0, 7.5 }, new[] { boltRow["LastRate"], boltRow["ListRate"] }.Select(Convert.ToDouble));
            Assert.Equal(100.0, stock.Tables[0].Rows.Cast<DataRow>().Single(r => r["ItMastId"].ToString() == s.Pipe)["LastRate"]);
            // The actual cost is the landed value over the quantity bought: (55 + 62) / 20 = 5.85.
            Assert.Equal(5.85m, stockDB.getActualCostByItMastID(s.Bolt, "2090-05-31", s.Loc));
            // On 30 April only the first purchase exists, at a bill rate of 5.
            Assert.Equal(5m, stockDB.getLastPurchaseCostByItMastID(s.Bolt, "2090-04-30", s.Loc));
            DataTable priced = stockDB.GetAccountedQtyPriceRate("ItAll.ItMastId = '" + s.Bolt + "'", "ItAll.CitCode", "", "ItAll.ItName", "2090-05-31", s.PriceList).Tables[0];
            Assert.Equal(new[] { 7.5m, 16m }, new[] { priced.Rows[0]["rate"], priced.Rows[0]["BalQty"] }.Select(Convert.ToDecimal));

            // Counted from the batch movements, Bolt is 4 + 10 + 3 = 17, with the job worker's 3
            // included.
            Assert.Equal(17m, StockScene.Sum(stockDB.GetAccountedQtyLocWiseWithPriceRate(bolt, "ItRefDet.LocId", "", "", "2090-05-31", s.PriceList).Tables[0], "BalQty", "ITMASTID", s.Bolt));
            Assert.Equal(7.5m, rate(stockDB.GetAccountedQtyLocWiseWithPriceRate(bolt, "ItRefDet.LocId", "", "", "2090-05-31", s.PriceList).Tables[0]));
            // These variants price the stock from the item master: the purchase rate 5.5 here and
            // the sale rate 9 below.
            Assert.Equal(5.5m, rate(stockDB.GetAccountedQtyLocWiseWithMasterPurchRate(bolt, "ItRefDet.LocId", "", "", "2090-05-31").Tables[0]));
            Assert.Equal("Nos", stockDB.GetAccountedQtyLocWiseWithMasterCostMethod(bolt, "ItRefDet.LocId", "", "", "2090-05-31").Tables[0].Rows[0]["StockUnitName"]);
            Assert.Equal(9m, rate(stockDB.GetAccountedQtyLocWiseWithMasterSaleRate(bolt, "ItRefDet.LocId", "", "", "2090-05-31").Tables[0]));
            // Built from the daily sums, with the same 17 priced at the last purchase rate of 6.
            DataTable daily = stockDB.GetAccountedQtyLocWiseWithLastPurchRate("Trig_DayItem.ItMastId = '" + s.Bolt + "'", "Trig_DayItem.LocId", "", "", "2090-05-31").Tables[0];
            Assert.Equal(new[] { 17m, 6m }, new[] { daily.Rows[0]["BALQty"], daily.Rows[0]["Rate"] }.Select(Convert.ToDecimal));
            Assert.Equal(6m, rate(stockDB.GetAccountedQtyLocWiseWithLastPurchRate(bolt, "ItRefDet.LocId", "", "", "2090-05-31", s.Loc, s.Loc).Tables[0]));
            // The landed cost of the last batch is 62 / 10 = 6.2.
            Assert.Equal(6.2m, rate(stockDB.getStockSttLandedCost(bolt, "ItRefDet.LocId", "2090-05-31", s.Loc, s.Loc).Tables[0]));

            string item = "ItAll.ItMastId = '" + s.Bolt + "'";
            DataRow physical = stockDB.GetPhysicalStockWithPriceValue(item, "ItAll.CitCode", "", "ItAll.ItName", "2090-05-31", s.PriceList).Tables[0].Rows[0];
            // Physical stock is 14, priced at 7.5.
            Assert.Equal(new[] { 14m, 7.5m }, new[] { physical["BalQty"], physical["rate"] }.Select(Convert.ToDecimal));
            Assert.Equal(14m, stockDB.GetPhysicalStockLocWiseWithPriceValue(item, "ItAll.CitCode", "", "ItAll.ItName", "2090-05-31", s.PriceList).Tables[0].Rows[0]["BalQty"]);
            Assert.Equal(3m, stockDB.GetJobWorkStockLocWiseWithPriceValue(item, "ItAll.CitCode", "", "ItAll.ItName", "2090-05-31", s.PriceList).Tables[0].Rows[0]["BalQty"]);
            DataRow appreciated = stockDB.GetAppreciatedStock(item, "ItAll.CitCode", "", "ItAll.ItName", "2090-05-31", s.PriceList, "2090-04-30").Tables[0].Rows[0];
            // lastrate is the price on the report date (7.5), Actrate the price on the earlier
            // date 30 April (7), and BalQty the book stock of 16.
            Assert.Equal(new[] { 7.5m, 7m, 16m }, new[] { appreciated["lastrate"], appreciated["Actrate"], appreciated["BalQty"] }.Select(Convert.ToDecimal));

            Assert.Equal(new[] { 0.5m, 1m }, new[] { stockDB.GetItemMastPurchaseRate(s.Washer), stockDB.GetItemMastSaleRate(s.Washer) });
            // The landed rate follows the latest batch by the date: 6.2 on 31 May, 5.5 on 30
            // April.
            Assert.Equal(new[] { 6.2m, 5.5m }, new[] { stockDB.GetLandedItemRate(s.Bolt, "2090-05-31", s.Loc, s.Loc), stockDB.GetLandedItemRate(s.Bolt, "2090-04-30", s.Loc, s.Loc) });
            // On 15 May the last purchase is the one of 10 May, at 6.
            Assert.Equal(6m, stockDB.GetLastPurchaseRate(s.Bolt, "2090-05-15", s.Loc, s.Loc));
            Assert.Equal(7m, stockDB.GetPriceListRate(s.Bolt, "2090-05-01", s.PriceList));
            // Each date gets the latest hand-entered value on or before it, not a running total:
            // 1200 from 31 May, and 1000 for 15 May.
            Assert.Equal(new[] { 1200m, 1000m }, new[] { "2090-05-31", "2090-05-15" }.Select(d => Convert.ToDecimal(stockDB.manualStockValue("acmastid = '" + s.StockAc + "'", d).Tables[0].Rows.Cast<DataRow>().Single()["amount"])));

            // godown-wise as on a date: that day's quantity; 3 of batch T1 (bought at 5) moved to godown B on 26 May keep their rate there
            string godown = VoucherBooks.Location();
            // The first row takes 3 from T1 at the scene's location, and the second adds 3 at the
            // new location on the same date.
            TestDb.Execute("INSERT INTO ItRefDet (ItRefDetId, ItRefMastId, ItMastId, Dt, LocId, SecId, RackId, PurchQty, SalesQty, PhyPurchQty, PhySalesQty, VcTypeId) VALUES "
                           + "('" + TestDb.NewId() + "', '" + s.T1 + "', '" + s.Bolt + "', '2090-05-26', '" + s.Loc + "', '" + s.Loc + "', '" + s.Rack + "', 0, 3, 0, 3, '#57'), "
                           + "('" + TestDb.NewId() + "', '" + s.T1 + "', '" + s.Bolt + "', '2090-05-26', '" + godown + "', '" + godown + "', '" + s.Rack + "', 3, 0, 3, 0, '#57')");
            // Labels each row A for the scene's location or B for the new one, with the whole
            // quantity and the rate to at most two decimals. The labels are then sorted, so row
            // order does not matter.
            Func<string, string[]> byGodown = dt => stockDB.GetAccountedQtyLocWiseWithLastPurchRate("Trig_DayItem.ItMastId = '" + s.Bolt + "'", "Trig_DayItem.LocId", "", "", dt).Tables[0].Rows.Cast<DataRow>()
                .Select(r => (r["LocId"].ToString() == godown ? "B " : "A ") + Convert.ToDecimal(r["BALQty"]).ToString("0") + " at " + Convert.ToDecimal(r["Rate"]).ToString("0.##")).OrderBy(x => x).ToArray();
            // Before 26 May the store holds 10 + 10 bought on its own, priced at the last purchase
            // rate of 6.
            Assert.Equal(new[] { "A 20 at 6" }, byGodown("2090-05-15"));
            // After the move the store keeps 17 - 3 = 14 at 6, and the 3 at the new location keep
            // T1's rate of 5.
            Assert.Equal(new[] { "A 14 at 6", "B 3 at 5" }, byGodown("2090-05-31"));
        }

        [Fact]
        public void ItemLedgersListTheMovementsOfTheBatchesAndTheBills()
        {
            StockScene s = new StockScene();

            // The Bolt rows at the location: the two purchases and the sale show their bill
            // numbers, and the 3 sent out and the 1 found have none.
            DataTable batches = stockDB.getItRefLedger(s.Bolt, s.Loc, "2090-04-01", "2090-05-31", null).Tables[0];
            Assert.Equal(new[] { "PU/1", "PU/2", "SA/1", "", "" }, batches.Rows.Cast<DataRow>().Take(5).Select(r => r["Billno"].ToString()));
            Assert.Equal(5, batches.Rows.Count);
            Assert.Equal("Purchase", batches.Rows[0]["VctypeName"]);
            // Limited to T1 across all locations, T2's purchase drops out and 4 rows remain.
            Assert.Equal(4, stockDB.getItRefLedger(s.Bolt, "#ALL", "2090-04-01", "2090-05-31", s.T1).Tables[0].Rows.Count);
            // The item ledger follows the bill lines, so it has only the three bills, and the sale
            // shows its 4 units.
            DataTable bills = stockDB.getItLedger(s.Bolt, s.Loc, "2090-04-01", "2090-05-31").Tables[0];
            Assert.Equal(new[] { "PU/1", "PU/2", "SA/1" }, bills.Rows.Cast<DataRow>().Select(r => r["BillNo"].ToString()));
            Assert.Equal(4m, bills.Rows[2]["SalesQty"]);
        }

        [Fact]
        public void InAndOutStatementsCarryTheOpeningAndTheStockCheck()
        {
            StockScene s = new StockScene();
            string item = "ItAll.ItMastId = '" + s.Bolt + "'", loc = "LocSec.LocSecId = '" + s.Loc + "'";

            // For May, the accounting opening is April's 10, then 10 bought and 4 sold.
            DataRow accounting = stockDB.getAcStockRanddWithOpCl("", item, loc, "1=1", "", "", "", s.Loc, "2090-05-01", "2090-05-31").Tables[0].Rows[0];
            Assert.Equal(new[] { 10m, 10m, 4m }, new[] { accounting["OPQTY"], accounting["PURCHQTY"], accounting["SALESQTY"] }.Select(Convert.ToDecimal));
            // The physical statement has the same opening of 10. The 1 found and the 3 sent out
            // are added on, giving 11 in and 7 out.
            DataRow physical = stockDB.getPhyStockRanddWithOpCl("", item, loc, "1=1", "", "", "", s.Loc, "2090-05-01", "2090-05-31").Tables[0].Rows[0];
            Assert.Equal(new[] { 10m, 11m, 7m }, new[] { physical["OPQTY"], physical["PURCHQTY"], physical["SALESQTY"] }.Select(Convert.ToDecimal));
            // Both purchases are grouped under "Purchase" (20) and the sale under "Sales" (4).
            DataTable inOut = stockDB.getItInAndOut("VoucherBillTypeGrp.Name", item, loc, "billmast.VcTypeId IN ('#3', '#4')", "", "", "2090-04-01", "2090-05-31").Tables[0];
            Assert.Equal(new[] { "Purchase:20.000:0.000", "Sales:0.000:4.000" }, inOut.Rows.Cast<DataRow>().Select(r => r["Name"] + ":" + r["PurchQty"] + ":" + r["SalesQty"]).OrderBy(x => x));
            DataTable trade = stockDB.getItInAndOutTrade("ItAll.ItName", item, "locsec.locid = '" + s.Loc + "'", "1=1", "ItAll.ItName", "", "2090-04-01", "2090-05-31").Tables[0];
            // Only the Bolt lines that carry a voucher are counted: 10 bought for 50 and 4 sold
            // for 36.
            Assert.Equal(new[] { 10m, 4m, 50m, 36m }, new[] { trade.Rows[0]["PurchQty"], trade.Rows[0]["SalesQty"], trade.Rows[0]["Dr"], trade.Rows[0]["Cr"] }.Select(Convert.ToDecimal));
            DataTable detail = stockDB.getItInAndOutTradeDetail(item, "2090-04-01", "2090-05-31").Tables[0];
            Assert.Equal(new[] { "Purchase", "Sales" }, detail.Rows.Cast<DataRow>().Select(r => r["vcTypeName"].ToString()).OrderBy(x => x));

            DataRow check = stockDB.getStockVerification(item, "2090-05-01", "2090-05-31").Tables[0].Rows[0];
            // The stock-check row reports the 1 found as RBalQty, beside a balance of 17.
            Assert.Equal(new[] { 1m, 17m }, new[] { check["RBalQty"], check["BalQty"] }.Select(Convert.ToDecimal));

            // cmdRun and cmdFill run raw SQL. cmdFill puts the result into the named table of a
            // data set the caller provides.
            Assert.Equal(s.Bolt, stockDB.cmdRun("SELECT ItMastId FROM ItMast WHERE ItMastId = '" + s.Bolt + "'").Tables[0].Rows[0][0]);
            DataSet filled = new DataSet();
            stockDB.cmdFill(filled, "SELECT ItName FROM ItAll WHERE ItMastId IN " + s.Items + " ORDER BY ItName", "Items");
            Assert.Equal(3, filled.Tables["Items"].Rows.Count);
        }
    }
}

namespace DataAccess.Tests
{
    [Collection("db")]
    public class StockTrDBTests
    {
        private readonly StockTrDB stockTrDB = new StockTrDB(VoucherBooks.Login);

        [Fact]
        public void AStockValueEntryIsSavedTouchesTheYearsSumsAndValuesTheStock()
        {
            // The location, a closing-stock account and a "Stores" sub-account under it are new
            // for this test.
            string loc = VoucherBooks.Location(), stock = VoucherBooks.Account(2, "Closing stock"), sub = VoucherBooks.Account(3, "Stores", stock), id = TestDb.NewId();
            // Year rows for 2090 and 2089 at the location. Only the one for the year of the entry
            // should get a LastEdt.
            TestDb.Execute("INSERT INTO Trig_CurAc (Trig_CurAcId, LocId, YearStartYr) VALUES ('" + TestDb.NewId() + "', '" + loc + "', 2090), ('" + TestDb.NewId() + "', '" + loc + "', 2089)");
            StockTrDS ds = new StockTrDS();
            // Rows.Add sets the id, the date and the location by position. The other header
            // columns are set by name on the next line.
            DataRow mast = ds.Tables["StockTrMast"].Rows.Add(id, new DateTime(2090, 9, 30), loc);
            mast["LocId"] = loc; mast["mid"] = "#MSTOCK"; mast["TNo"] = TranDB.getTranNo(VoucherBooks.Login);
            // One line debits 4500 to the stock account with its sub-account, on the same date as
            // the header.
            ds.Tables["StockTrDet"].Rows.Add(TestDb.NewId(), id, loc, loc, stock, stock, sub, 4500m, 0m, new DateTime(2090, 9, 30));
            // A LogMast row for the header is posted together with it.
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "StockTrMast");

            Assert.True(stockTrDB.post(ds, EntryEnum.Insert));

            // Ordered newest year first, 2090 has one LastEdt and 2089 none.
            Assert.Equal("1|0", string.Join("|", VoucherBooks.Column("SELECT count(LastEdt) FROM Trig_CurAc WHERE LocId = '" + loc + "' GROUP BY YearStartYr ORDER BY YearStartYr DESC")));
            StockTrDS loaded = new StockTrDS();
            stockTrDB.fillByID(loaded, id);
            Assert.Equal(4500m, loaded.Tables["StockTrDet"].Rows[0]["Dr"]);
            // The saved log description is expected to end with a dash and the location id.
            Assert.EndsWith("-" + loc, loaded.Tables["LogMast"].Rows[0]["LogDesc"].ToString());
            Assert.Equal(new DateTime(2090, 9, 30), stockTrDB.getStockTranList("StockTrMast.LocId = '" + loc + "'", 0).Tables[0].Rows[0]["Date"]);
            Assert.Equal("#MSTOCK", stockTrDB.getentityproperty(id).Tables[0].Rows[0]["mid"]);
            Assert.Equal("Stores", stockTrDB.getSubNoValuelistByStockTrMastId(id).Tables[0].Rows[0]["Name"]);
            // StockDB reads the same 4500 back as the hand-entered value of the stock account at
            // year end.
            Assert.Equal(4500m, new StockDB(VoucherBooks.Login).manualStockValue("acmastid = '" + stock + "'", "2090-12-31").Tables[0].Rows[0]["amount"]);
        }
    }

    [Collection("db")]
    public class ITStockDBTests
    {
        private readonly ITStockDB itStockDB = new ITStockDB(VoucherBooks.Login);

        [Fact]
        public void ItemStockIsReadFromTheCurrentAndDailySums()
        {
            StockScene s = new StockScene();
            string bolt = "ItMastId = '" + s.Bolt + "'";
            // A page number for Bolt at the location, read back at the end of the test.
            TestDb.Execute("INSERT INTO ItMastLoc (ItMastLocId, ItMastId, PgLocId, PgNo) VALUES ('" + TestDb.NewId() + "', '" + s.Bolt + "', '" + s.Loc + "', 'P-12')");

            // Current stock follows the batch movements at the location: 14 for Bolt. An unknown
            // item gives zero and no exception.
            Assert.Equal(14m, itStockDB.getCurrentItStock(bolt + " AND LocId = '" + s.Loc + "'"));
            Assert.Equal(decimal.Zero, itStockDB.getCurrentItStock("ItMastId = '" + TestDb.NewId() + "'"));
            DataRow locWise = itStockDB.getCurrentItStockLocWise("Trig_CurItem." + bolt).Tables[0].Rows[0];
            Assert.Equal(new[] { "14.000", "Branch " + s.Loc.Substring(0, 4) }, new[] { locWise["PhyBalQty"], locWise["LocName"] }.Select(v => v.ToString()));
            // The daily sums with no date limit include the job worker's 3, giving 17.
            Assert.Equal(17m, itStockDB.getItStock(bolt));
            // As on 15 May both the book and the physical figures are 10 + 10 = 20.
            Assert.Equal(new[] { 20m, 20m }, new[] { itStockDB.getItAcStock(bolt + " AND Dt <= '2090-05-15'"), itStockDB.getItPhStock(bolt + " AND Dt <= '2090-05-15'") });
            // T1 alone is 10 - 4 - 3 + 3 + 1 = 7 in both figures.
            Assert.Equal(new[] { 7m, 7m }, new[] { itStockDB.getItAcStockWithBatch("ItRefMastId = '" + s.T1 + "'"), itStockDB.getItPhStockWithBatch("ItRefMastId = '" + s.T1 + "'") });
            Assert.Equal("P-12", itStockDB.getPgNoByItMastLocId(s.Bolt, s.Loc));
            // An item with no page number gives an empty string.
            Assert.Equal(string.Empty, itStockDB.getPgNoByItMastLocId(s.Pipe, s.Loc));
            Assert.Single(itStockDB.getDataByItMastLocId(s.Bolt, s.Loc).Tables[0].Rows);
        }
    }

    [Collection("db")]
    public class ItBatchDBTests
    {
        private readonly ItBatchDB itBatchDB = new ItBatchDB(VoucherBooks.Login);

        [Fact]
        public void BatchesOfAnItemAreListedAndFoundByNumber()
        {
            string item = TestDb.NewId(), first = TestDb.NewId(), second = TestDb.NewId(), batchNo = "B-" + first.Substring(0, 8);
            // Two batches of one new item, written straight into ItSub with different expiry
            // dates.
            TestDb.Execute("INSERT INTO ItSub (ItSubId, ItMastId, BatchNo, ExpDt, TNo) VALUES ('" + first + "', '" + item + "', '" + batchNo + "', '2091-01-31', 'A1'), " +
                "('" + second + "', '" + item + "', 'B-" + second.Substring(0, 8) + "', '2091-06-30', 'A2')");

            Assert.Contains(first, itBatchDB.getItBacthList().Tables[0].Rows.Cast<DataRow>().Select(r => r["ItSubId"].ToString()));
            // For this item the batch saved second is expected first.
            Assert.Equal(new[] { second, first }, itBatchDB.getItBacthListByCondi("ItSub.ItMastId = '" + item + "'").Tables[0].Rows.Cast<DataRow>().Select(r => r["ItSubId"].ToString()));
            Assert.Contains(batchNo, itBatchDB.getItBatchNoList().Tables[0].Rows.Cast<DataRow>().Select(r => r["BatchNo"].ToString()));
            Assert.Equal(first, itBatchDB.getByBatchNo(batchNo));
            // An unknown batch number gives an empty string, not null.
            Assert.Equal(string.Empty, itBatchDB.getByBatchNo("none " + item));
            Assert.Equal(2, itBatchDB.getBatchListByItMastId(item).Tables[0].Rows.Count);
            Assert.Equal(new DateTime(2091, 1, 31), itBatchDB.getentityproperty(first).Tables[0].Rows[0]["ExpDt"]);
        }

        [Fact]
        public void TrackNumbersComeWithTheirBalanceEmptyOnesLast()
        {
            StockScene s = new StockScene();
            // a batch saved with a bill, in the login's shard
            VoucherDS bill = VoucherBooks.NewVoucher(s.Loc, new DateTime(2090, 1, 1), VoucherBooks.NextNo(), "#JV", new object[] { s.Trading, null, 1m, 0m }, new object[] { VoucherBooks.Account(2, "Cash"), null, 0m, 1m });
            // The batch rides on the bill's Billmast row and is saved with it. It has no
            // movements, so its balance stays empty.
            DataRow batch = bill.Tables["ItRefMast"].Rows.Add(TestDb.NewId(), bill.Tables["Billmast"].Rows[0]["BillMastId"], s.Bolt, "T0");
            batch["Dt"] = new DateTime(2090, 1, 1); batch["LocId"] = s.Loc; batch["SDID"] = "A";
            VoucherBooks.Save(bill);

            // Asking for T1 gives only T1, with its physical balance of 4.
            DataTable one = itBatchDB.getItTrackNoList(s.Bolt, s.Loc, "T1").Tables[0];
            Assert.Equal(new[] { "T1:4.000" }, one.Rows.Cast<DataRow>().Select(r => r["TrackNo"] + ":" + r["PhyBalQty"]));
            // An unknown track number gives the whole list. The batches with stock come first and
            // T0, which has none, comes last.
            Assert.Equal(new[] { "T1", "T2", "T0" }, itBatchDB.getItTrackNoList(s.Bolt, s.Loc, "T9").Tables[0].Rows.Cast<DataRow>().Select(r => r["TrackNo"].ToString()));
            Assert.Equal(new[] { "T1", "T2", "T0" }, itBatchDB.getItTrackNoList(s.Bolt, s.Loc, null, s.Loc).Tables[0].Rows.Cast<DataRow>().Select(r => r["TrackNo"].ToString()));
            // Giving the location as the last argument as well still finds T2 alone, with its 10.
            Assert.Equal(10m, itBatchDB.getItTrackNoList(s.Bolt, s.Loc, "T2", s.Loc).Tables[0].Rows.Cast<DataRow>().Single()["PhyBalQty"]);
            Assert.Equal(s.T2, itBatchDB.getItTrackNoListByTrackNo(s.Bolt, s.Loc, "T2").Tables[0].Rows[0]["ITREFMASTID"]);
        }
    }
}
