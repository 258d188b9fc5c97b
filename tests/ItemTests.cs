/*
 * Tests the inventory classes ItemLevelDB, ItemClassDB, InvDALHelperDB and ConsItemDALHelperDB on
 * VoucherBooks.Login. Most tests start from a StockScene, which supplies a location and the items
 * Bolt, Pipe and Washer. The asserts show the Bolt's name, code, group and track numbers. The
 * other tests insert their rows with SQL through TestDb.Execute, often from several statements in
 * one call, and then read them back through the class under test. New ids and numbers keep each
 * test's rows apart, so lists shared with other data are checked with Contains.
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
    public class ItemLevelDBTests
    {
        /// <summary>
        /// Every class here uses VoucherBooks.Login, not the TestDb.Login used by the master tests.
        /// </summary>
        private readonly ItemLevelDB itemLevelDB = new ItemLevelDB(VoucherBooks.Login);

        /// <summary>
        /// save writes one level row for one item at one location, with fixed values 10 and 90 in
        /// the two slots between the minimum and the maximum.
        /// </summary>
        private string save(string loc, string item, DateTime dt, decimal min, decimal max)
        {
            ItemLevelDS ds = new ItemLevelDS();
            string id = TestDb.NewId();
            DataRow mast = ds.Tables["ItemLevelMast"].Rows.Add(id, dt, "Level " + min);
            // The mid value "#MLEVEL" is read back as MId by getentityproperty below.
            mast["LocId"] = loc; mast["mid"] = "#MLEVEL"; mast["TNo"] = TranDB.getTranNo(VoucherBooks.Login);
            ds.Tables["ItemLevelDet"].Rows.Add(TestDb.NewId(), id, item, loc, dt, min, 10m, max, 90m);
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "ItemLevelMast");
            Assert.True(itemLevelDB.post(ds, EntryEnum.Insert));
            return id;
        }

        [Fact]
        public void StockLevelsAreSavedListedAndTheLatestInForceIsRead()
        {
            StockScene s = new StockScene();
            // Two levels for the same item and location: the earlier one with 5 and 50, and the
            // later one with 8 and 80.
            string april = save(s.Loc, s.Bolt, new DateTime(2090, 4, 1), 5, 50), june = save(s.Loc, s.Bolt, new DateTime(2090, 6, 1), 8, 80);
            string loc = "'" + s.Loc + "'";

            ItemLevelDS loaded = new ItemLevelDS();
            itemLevelDB.fillByID(loaded, june);
            Assert.Equal(new[] { 8m, 80m }, new[] { loaded.Tables["ItemLevelDet"].Rows[0]["MinQty"], loaded.Tables["ItemLevelDet"].Rows[0]["MaxQty"] }.Select(Convert.ToDecimal));
            Assert.Equal(june, loaded.Tables["LogMast"].Rows[0]["LogDesc"]);
            Assert.Contains(april, itemLevelDB.getItemLevelList().Tables[0].Rows.Cast<DataRow>().Select(r => r["ItemLevelMastId"].ToString()));
            // The list for one location comes back newest first.
            Assert.Equal(new[] { june, april }, itemLevelDB.getItemLevelListByCondi("LocId = " + loc).Tables[0].Rows.Cast<DataRow>().Select(r => r["ItemLevelMastId"].ToString()));
            Assert.Equal("#MLEVEL", itemLevelDB.getentityproperty(april).Tables[0].Rows[0]["MId"]);
            Assert.Equal(s.Bolt, itemLevelDB.getItemnNoValueListByItemLevelMastId(april).Tables[0].Rows[0]["ItmastId"]);
            Assert.Equal("B" + s.Bolt.Substring(0, 6), itemLevelDB.getCitListByItemLevelMastId(april).Tables[0].Rows[0]["citcode"]);

            // Without a date, the minimum and maximum come from the latest level.
            Assert.Equal(8m, itemLevelDB.getMinStockLevel(s.Bolt, s.Loc).Tables[0].Rows[0]["MinQty"]);
            Assert.Equal(80m, itemLevelDB.getMaxStockLevel(s.Bolt, s.Loc).Tables[0].Rows[0]["MaxQty"]);
            // With a date between the two levels the earlier level's values apply, and with a date
            // after both the later one's. Each date yields exactly one row for the location.
            Assert.Equal(new[] { 5m, 8m }, new[] { "2090-05-01", "2090-07-01" }.Select(dt => (decimal)itemLevelDB.getMinStockLevelList(loc, dt).Tables[0].Rows.Cast<DataRow>().Single()["minqty"]));
            Assert.Equal(new[] { 50m, 80m }, new[] { "2090-05-01", "2090-07-01" }.Select(dt => (decimal)itemLevelDB.getMaxStockLevelList(loc, dt).Tables[0].Rows.Cast<DataRow>().Single()["MaxQty"]));
        }
    }

    [Collection("db")]
    public class ItemClassDBTests
    {
        private readonly ItemClassDB itemClassDB = new ItemClassDB(VoucherBooks.Login);

        [Fact]
        public void PipeClassesAreListedAndJoinedToTheirItems()
        {
            // The rows inserted below form one item that joins every pipe class: product,
            // dimension, size, gauge and make.
            string product = TestDb.NewId(), dim = TestDb.NewId(), size = TestDb.NewId(), gauge = TestDb.NewId(), make = TestDb.NewId(), item = TestDb.NewId();
            TestDb.Execute("INSERT INTO PipeProduct (PipeProductId, Name, Code, StockCount) VALUES ('" + product + "', 'MS pipe', 'MS', 'T');" +
                "INSERT INTO PipeDim (PipeDimId, Name, Code) VALUES ('" + dim + "', 'Round', 'RD');" +
                "INSERT INTO PipeSize (PipeSizeId, Name, Code, SizePara, PipeDimId) VALUES ('" + size + "', '2 inch', 'S2', '50', '" + dim + "');" +
                "INSERT INTO PipeGauge (PipeGaugeId, Name, Code, GaugePara) VALUES ('" + gauge + "', '12 g', 'G12', '2.5');" +
                "INSERT INTO MakeMast (MakeMastId, Name, Code) VALUES ('" + make + "', 'Tata', 'TT');" +
                "INSERT INTO ItMast (ItMastId, ItName, PipeProductId, PipeDimId, PipeSizeId, PipeGaugeId, MakeMastId, PipeMtr) VALUES ('" + item + "', 'MS round 2in 12g', '" +
                product + "', '" + dim + "', '" + size + "', '" + gauge + "', '" + make + "', 6.4)");

            // Each ByCondi method takes a condition and a sort column.
            Assert.Equal("T", itemClassDB.getProductByCondi("PipeProductId = '" + product + "'", "Name").Tables[0].Rows[0]["StockCount"]);
            Assert.Equal("RD", itemClassDB.getDimByCondi("PipeDimId = '" + dim + "'", "Name").Tables[0].Rows[0]["Code"]);
            // getSizeByCondi returns the size's PipeDimId under the name dimId.
            Assert.Equal(dim, itemClassDB.getSizeByCondi("PipeSizeId = '" + size + "'", "Name").Tables[0].Rows[0]["dimId"]);
            Assert.Equal("2.5", itemClassDB.getGaugeByCondi("PipeGaugeId = '" + gauge + "'", "Name").Tables[0].Rows[0]["gaugePara"]);
            Assert.Equal("Tata", itemClassDB.getMakeByCondi("MakeMastId = '" + make + "'", "Name").Tables[0].Rows[0]["Name"]);
            Assert.Equal(6.4m, itemClassDB.getLengthByCondi("ItMastId = '" + item + "'", "pipemtr").Tables[0].Rows[0]["pipemtr"]);
            Assert.Contains(product, itemClassDB.getItemProducts().Tables[0].Rows.Cast<DataRow>().Select(r => r["PipeProductid"].ToString()));

            // of picks the row whose first column holds the given id.
            Func<DataSet, string, DataRow> of = (ds, id) => ds.Tables[0].Rows.Cast<DataRow>().Single(r => r[0].ToString() == id);
            // Each tree method links one class to a neighbour through the shared item: dimension
            // to product, size to gauge, gauge to make and make to size.
            Assert.Equal(product, of(itemClassDB.getDimTree(), dim)["productId"]);
            Assert.Equal(gauge, of(itemClassDB.getSizeTree(), size)["gaugeId"]);
            Assert.Equal(make, of(itemClassDB.getGaugeTree(), gauge)["makeId"]);
            Assert.Equal(size, of(itemClassDB.getMakeTree(), make)["sizeId"]);
            Assert.Contains(6.4m, itemClassDB.getLengthTree().Tables[0].Rows.Cast<DataRow>().Select(r => (decimal)r["pipemtr"]));
        }
    }

    [Collection("db")]
    public class InvDALHelperDBTests
    {
        private readonly InvDALHelperDB invDB = new InvDALHelperDB(VoucherBooks.Login);

        [Fact]
        public void ItemsAreFoundByNameCodeBarcodeAndId()
        {
            StockScene s = new StockScene();
            // kind receives the way the search matched.
            string name = "Bolt " + s.Bolt.Substring(0, 6), code = "B" + s.Bolt.Substring(0, 6), kind;

            Assert.Contains("Hardware", invDB.getItemGroups().Tables[0].Rows.Cast<DataRow>().Select(r => r["ItName"].ToString()));
            // A full item name reports "ITNAME", a code reports "CITCODE", and empty text reports
            // an empty string and returns a list that includes other items.
            Assert.Equal(s.Bolt, invDB.getListByCodeOrItName(name, out kind).Tables[0].Rows.Cast<DataRow>().Single()["ItMastId"]);
            Assert.Equal("ITNAME", kind);
            Assert.Equal(s.Bolt, invDB.getListByCodeOrItName(code, out kind).Tables[0].Rows.Cast<DataRow>().Single()["ItMastId"]);
            Assert.Equal("CITCODE", kind);
            Assert.Contains(s.Pipe, invDB.getListByCodeOrItName("", out kind).Tables[0].Rows.Cast<DataRow>().Select(r => r["ItMastId"].ToString()));
            Assert.Equal(string.Empty, kind);
            Assert.Equal(code, invDB.getByCondi("ItMast.ItMastId = '" + s.Bolt + "'").Tables[0].Rows[0]["CitCode"]);
            Assert.Equal(name, invDB.getItNameByItmastId(s.Bolt));
            Assert.Equal("Hardware", invDB.getByItMastID(s.Bolt).Tables[0].Rows[0]["ItGrpName"]);
            // getIdItemNameByCodeORItname finds the same item by either its code or its name.
            Assert.Equal(s.Bolt, invDB.getIdItemNameByCodeORItname(code).Tables[0].Rows[0]["ItMastID"]);
            Assert.Equal(s.Bolt, invDB.getIdItemNameByCodeORItname(name).Tables[0].Rows[0]["ItMastID"]);
            Assert.Equal("T1", invDB.getItemListByBarCode("BC" + s.T1).Tables[0].Rows[0]["TrackNo"]);
            Assert.Equal("Nos", invDB.getItAllListByCondi("ItMastId = '" + s.Pipe + "'").Tables[0].Rows[0]["UnitName"]);
            Assert.Equal(new[] { "T1", "T2" }, invDB.GetAllByCondi("ItAll.ItMastId = '" + s.Bolt + "'").Tables[0].Rows.Cast<DataRow>().Select(r => r["TrackNo"].ToString()).OrderBy(t => t));
            Assert.Contains(s.Washer, invDB.getItems().Tables[0].Rows.Cast<DataRow>().Select(r => r["ITMASTID"].ToString()));
            Assert.Contains("GI pipe", invDB.getProductList().Tables[0].Rows.Cast<DataRow>().Select(r => r["Name"].ToString()));
            DataSet master = new DataSet();
            invDB.fillItemMaster(master, s.Pipe);
            Assert.Equal(6m, master.Tables["ItMast"].Rows[0]["PipeMtr"]);

            // For track T2 at the scene's location, the physical balance is 10 with three
            // decimals.
            DataRow barcode = invDB.getItBarCodeTrackNoList("BC" + s.T2, s.Loc).Tables[0].Rows[0];
            Assert.Equal(new[] { "T2", "10.000" }, new[] { barcode["TrackNo"], barcode["PhyBalQty"] }.Select(v => v.ToString()));
            // With an empty location, track T3 reports a balance of 0.
            Assert.Equal(0m, invDB.getItBarCodeTrackNoList("BC" + s.T3, "").Tables[0].Rows[0]["PhyBalQty"]);
        }

        [Fact]
        public void ItemUnitsAndAnOrderSavedDirectly()
        {
            StockScene s = new StockScene();
            string box = TestDb.NewId();
            TestDb.Execute("INSERT INTO Unit (UnitId, UnitName) VALUES ('" + box + "', 'Box');" +
                "INSERT INTO ItUnit (ItUnitId, ItMastId, UnitId, ConvQty) VALUES ('" + TestDb.NewId() + "', '" + s.Bolt + "', '" + box + "', 100);" +
                "UPDATE ItMast SET HasMultiUnit = 1 WHERE ItMastId = '" + s.Bolt + "'");

            // The bolt is marked as multi-unit by the update above, while the pipe reports 0.
            Assert.Equal(new[] { 1, 0 }, new[] { invDB.getHasMultiUnit(s.Bolt), invDB.getHasMultiUnit(s.Pipe) });
            Assert.Equal("Nos", invDB.getSingleUnit(s.Pipe).Tables[0].Rows[0]["UnitName"]);
            Assert.Equal("Box", invDB.getMultiUnit(s.Bolt).Tables[0].Rows[0]["UnitName"]);

            DataSet order = new DataSet();
            invDB.fillItemMaster(order, s.Washer);
            order.Tables["ItMast"].Rows[0]["SaleRate"] = 1.25m;
            // Modify does not write the new sale rate, which stays at 1; DirectSave posts the same
            // DataSet again and stores 1.25.
            Assert.True(invDB.postOrder(order, EntryEnum.Modify));
            Assert.Equal(1m, TestDb.Scalar("SELECT SaleRate FROM ItMast WHERE ItMastId = '" + s.Washer + "'"));
            Assert.True(invDB.postOrder(order, EntryEnum.DirectSave));
            Assert.Equal(1.25m, TestDb.Scalar("SELECT SaleRate FROM ItMast WHERE ItMastId = '" + s.Washer + "'"));
        }

        [Fact]
        public void TaxClassesAndTheGstRateInForce()
        {
            string head = TestDb.NewId(), sale = TestDb.NewId(), purchase = TestDb.NewId(), trade = TestDb.NewId(), cgst = TestDb.NewId();
            // The rate comes from a new number divided by 100, so the class names differ on each
            // run. The invariant culture keeps '.' as the decimal separator inside the SQL text.
            string old = TestDb.NewId(), now = TestDb.NewId(), group = TestDb.NewId(), act = TestDb.NewId(), rate = (VoucherBooks.NextNo() / 100m).ToString(System.Globalization.CultureInfo.InvariantCulture);
            // A type 2 head holds output and input classes at the rate. A type 1 GST head holds a
            // CGST class, and two CGST rates, 6 and 9, are linked to the group with different
            // WefDt.
            TestDb.Execute("INSERT INTO VatClass (VatClassId, Name, Type, VatParentId, TaxRate) VALUES ('" + head + "', 'VAT heads', 2, NULL, 0), " +
                "('" + sale + "', 'Output " + rate + "', 3, '" + head + "', " + rate + "), ('" + purchase + "', 'Input " + rate + "', 3, '" + head + "', " + rate + "), " +
                "('" + trade + "', 'GST sales', 1, NULL, 0), ('" + cgst + "', 'CGST', 3, '" + trade + "', 0), " +
                "('" + old + "', 'CGST 6', 3, NULL, 6), ('" + now + "', 'CGST 9', 3, NULL, 9);" +
                "INSERT INTO VatItClass (VatItClassId, Name, TaxRate, SaleClassId, PurchaseClassId) VALUES ('" + TestDb.NewId() + "', 'Class " + rate + "', " + rate + ", '" + sale + "', '" + purchase + "');" +
                "INSERT INTO ItVatGrp (ItVatGrpId, Name, StateCode) VALUES ('" + group + "', 'Kerala', '32');" +
                "INSERT INTO ItVatGrpDet (ItVatGrpDetId, ItVatGrpId, VatClassId, VatClassHeadId, TaxActId, WefDt, TNo) VALUES ('" + TestDb.NewId() + "', '" + group + "', '" + old + "', '" + cgst + "', '" + act + "', '2089-01-01', 'A1'), " +
                "('" + TestDb.NewId() + "', '" + group + "', '" + now + "', '" + cgst + "', '" + act + "', '2090-04-01', 'A2')");

            Assert.Contains("Class " + rate, invDB.getVatItClassList().Tables[0].Rows.Cast<DataRow>().Select(r => r["Name"].ToString()));
            Assert.Equal(new[] { "Input " + rate, "Output " + rate }, invDB.getVatClassByParentID(head).Tables[0].Rows.Cast<DataRow>().Select(r => r["Name"].ToString()));
            Assert.Contains(head, invDB.getVatClassHeads().Tables[0].Rows.Cast<DataRow>().Select(r => r["VatClassId"].ToString()));
            // For the same rate, code "#3" gives the sale class, "#124" and "#41" give the
            // purchase class, and "#1" gives an empty string.
            Assert.Equal(new[] { sale, purchase, purchase, "" }, new[] { "#3", "#124", "#41", "#1" }.Select(vc => invDB.getVatItClassId(double.Parse(rate, System.Globalization.CultureInfo.InvariantCulture), vc)));
            Assert.Contains("Kerala", invDB.getItVatGrp().Tables[0].Rows.Cast<DataRow>().Select(r => r["Name"].ToString()));
            // Dates are written day first. A date after both WefDt gives 9, and a date between
            // them gives 6, so the rate in force is the one with the latest WefDt not after the
            // date.
            Assert.Equal(new[] { 9m, 6m }, new[] { "31/05/2090", "01/06/2089" }.Select(dt => (decimal)invDB.getGSTData(act, trade, dt, "32", null).Tables[0].Rows.Cast<DataRow>().Single()["TaxRate"]));
            using (IDbConnection cn = new DataBase(VoucherBooks.Login).GetConnection())
                Assert.Equal("CGST", invDB.getGSTData(act, trade, "31/05/2090", "32", cn).Tables[0].Rows[0]["Name"]);
        }

        [Fact]
        public void TheDailyGoodsListShowsEachNoteWithItsPartyAndType()
        {
            // The sub account is created under the head account.
            string loc = VoucherBooks.Location(), vt = TestDb.NewId(), series = TestDb.NewId(), head = VoucherBooks.Account(2, "Creditors"), sub = VoucherBooks.Account(3, "Kumar", head);
            string first = TestDb.NewId(), second = TestDb.NewId();
            // Two goods notes share a series and a bill type; only the first has a sub account.
            TestDb.Execute("INSERT INTO VoucherBillType (VoucherBillTypeId, Name, Pfix) VALUES ('" + vt + "', 'Goods receipt', 'GR');" +
                "INSERT INTO NoMast (NoMastId, Name, Abrv) VALUES ('" + series + "', 'Goods', 'GRN');" +
                "INSERT INTO GoodsMast (GoodsMastId, Dt, TotAmt, BillNo, LocId, SecId, AcMastId, AcHeadId, AcSubId, NoMastId, VcTypeSubId) VALUES " +
                "('" + first + "', '2090-08-02', 300, 'GR/1', '" + loc + "', '" + loc + "', '" + head + "', '" + head + "', '" + sub + "', '" + series + "', '" + vt + "'), " +
                "('" + second + "', '2090-08-01', 120, 'GR/2', '" + loc + "', '" + loc + "', '" + head + "', '" + head + "', NULL, '" + series + "', '" + vt + "');" +
                "INSERT INTO GoodsAdd (GoodsAddId, GoodsMastId, Name) VALUES ('" + TestDb.NewId() + "', '" + first + "', 'Kumar Traders'), ('" + TestDb.NewId() + "', '" + second + "', 'Cash party')");

            // The condition and sort column use the billmast alias; sorting by Dt puts the
            // later-saved but earlier-dated note first.
            DataTable list = invDB.getVchWiseDailyTransaction("2090-08-01", "2090-08-31", loc, "#ALL", "billmast.VcTypeSubId = '" + vt + "'", "billmast.Dt").Tables[0];
            Assert.Equal(new[] { second, first }, list.Rows.Cast<DataRow>().Select(r => r["GoodsMastId"].ToString()));
            // PARTICULARS joins "CR-" to the GoodsAdd name, SUBNO holds a short form of the sub
            // account name, and Abrv and VcSubPfix come from the series and the bill type.
            Assert.Equal(new[] { "CR-Kumar Traders", "KUM", "GRN", "GR" }, new[] { list.Rows[1]["PARTICULARS"], list.Rows[1]["SUBNO"], list.Rows[1]["Abrv"], list.Rows[1]["VcSubPfix"] });
            // A note without a sub account gets a single space as SUBNO.
            Assert.Equal(" ", list.Rows[0]["SUBNO"]);
        }
    }

    [Collection("db")]
    public class ConsItemDALHelperDBTests
    {
        private readonly ConsItemDALHelperDB consDB = new ConsItemDALHelperDB(VoucherBooks.Login);

        [Fact]
        public void ConsumablesAreFoundByCodeOrName()
        {
            string id = TestDb.NewId(), name = "Grease " + id.Substring(0, 6), code = "G" + id.Substring(0, 6), kind;
            TestDb.Execute("INSERT INTO ConsItem (ConsItemId, ItName, CitCode, Type) VALUES ('" + id + "', '" + name + "', '" + code + "', 2)");

            // getCNIdItemNameByCodeORItname finds the consumable by either its code or its name.
            Assert.Equal(id, consDB.getCNIdItemNameByCodeORItname(code).Tables[0].Rows[0]["ConsItemID"]);
            Assert.Equal(id, consDB.getCNIdItemNameByCodeORItname(name).Tables[0].Rows[0]["ConsItemID"]);
            // Empty text returns a DataSet with no tables at all.
            Assert.Empty(consDB.getCNIdItemNameByCodeORItname("").Tables);
            // The first ten characters of the name are enough for a name match reported as
            // "ITNAME".
            Assert.Equal(id, consDB.getCNItemListByCodeOrItName(name.Substring(0, 10), out kind).Tables[0].Rows.Cast<DataRow>().Single()["ConsItemId"]);
            Assert.Equal("ITNAME", kind);
            Assert.Equal(id, consDB.getCNItemListByCodeOrItName(code, out kind).Tables[0].Rows.Cast<DataRow>().Single()["ConsItemId"]);
            Assert.Equal("CITCODE", kind);
            // Text that matches nothing reports an empty kind and returns a list that still
            // includes this consumable.
            Assert.Contains(id, consDB.getCNItemListByCodeOrItName("no such " + id, out kind).Tables[0].Rows.Cast<DataRow>().Select(r => r["ConsItemID"].ToString()));
            Assert.Equal(string.Empty, kind);
            Assert.Equal(name, consDB.getByConsItemID(id).Tables[0].Rows[0]["ItName"]);
        }
    }
}
