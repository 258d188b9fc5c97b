SET check_function_bodies = off;
-- Vouchers, bills, stock and items: the tables, views and functions of VoucherDB, ProvTranDB, BillSetDB, CancelRuleDB,
-- StockDB, StockTrDB, ITStockDB, ItBatchDB, ItemLevelDB, ItemClassDB, InvDALHelperDB and ConsItemDALHelperDB.
-- Amounts numeric(18,2), quantities numeric(18,3), rates numeric(18,4); flags that the code reads with (int) are integer.
-- The Trig_*/…Sum names are the product's stock summaries: here they are views over the detail rows they sum.
-- An item counts in pieces (StockCount 'P') unless its pipe product says otherwise.

-- ===================================================================== vouchers and bills
-- a voucher or bill: the head row (numbered from its series NoMastId, by hand when NoEntryType <> 0)
CREATE TABLE Billmast (
    BillMastId citext PRIMARY KEY, BillNo citext, Pfix citext, VcNo integer, Sfix citext, Dt timestamp, Tm citext,
    TotDr numeric(18,2) DEFAULT 0, TotCr numeric(18,2) DEFAULT 0, RefNo citext, AcMastId citext, AcHeadId citext, AcSubId citext,
    SecId citext, VcTypeId citext, VcTypeSubId citext, NoMastId citext, NoEntryType integer DEFAULT 0, FactTableId citext,
    VoFormType integer DEFAULT 0, ShrinkType integer DEFAULT 0, ProvTrMastId citext, AID citext, AP citext, UN citext, UCID citext, UC citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE BillExtra (
    BillExtraId citext PRIMARY KEY, BillMastId citext, DayBeginDt timestamp, TotInt numeric(18,2) DEFAULT 0, CollectorSubId citext, ReportId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- the lines of a voucher: one account (head AcMastId/AcHeadId, sub-account AcSubId) debited or credited
CREATE TABLE Voucher (
    VoucherId citext PRIMARY KEY, BillMastId citext, AcMastId citext, AcHeadId citext, AcSubId citext, DescAcMastId citext,
    Dr numeric(18,2) DEFAULT 0, Cr numeric(18,2) DEFAULT 0, Remark citext, CqLeafNo citext, VoTrTypeId citext, SecId citext, Dt timestamp,
    VcTypeId citext, VcTypeSubId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE Narration (
    NarrationId citext PRIMARY KEY, BillMastId citext, Narration citext, NarrationK citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE NoticeTrMast (
    NoticeTrMastId citext PRIMARY KEY, NoticeActId citext, BillMastId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- bill-by-bill references (RefType 4: a new reference numbered with the bill)
CREATE TABLE AcRefMast (
    AcRefMastId citext PRIMARY KEY, RefNo citext, BillDt timestamp, DueDt timestamp, AcMastId citext, AcHeadId citext, AcSubId citext,
    ConAcMastId citext, BillMastId citext, VoucherId citext, BillAmt numeric(18,2) DEFAULT 0, PartyBillNo citext, PartyBillDt timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AcRefDet (
    AcRefDetId citext PRIMARY KEY, AcRefMastId citext, RefType integer DEFAULT 0, AcMastId citext, AcSubId citext, BillMastId citext,
    VoucherId citext, VoMastId citext, Dt timestamp, Dr numeric(18,2) DEFAULT 0, Cr numeric(18,2) DEFAULT 0,
    TDSCr numeric(18,2) DEFAULT 0, TDSDr numeric(18,2) DEFAULT 0, SurChargeCr numeric(18,2) DEFAULT 0, SurChargeDr numeric(18,2) DEFAULT 0,
    CessCr numeric(18,2) DEFAULT 0, CessDr numeric(18,2) DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE BillAdd (
    BillAddId citext PRIMARY KEY, BillMastId citext, PartyBillNo citext, PartyDt timestamp, Name citext,
    Add1 citext, Add2 citext, Add3 citext, Post citext, Pincode citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- the item lines of a bill (accounting stock): quantities in counting units, metres (M) and kilograms (T)
CREATE TABLE BillDet (
    BillDetId citext PRIMARY KEY, BillMastId citext, VoucherId citext, ItMastId citext, SecId citext, VcTypeId citext, VcTypeSubId citext,
    Dt timestamp, Qty numeric(18,3) DEFAULT 0, MQty numeric(18,3) DEFAULT 0, TQty numeric(18,3) DEFAULT 0, Rate numeric(18,4) DEFAULT 0,
    Amount numeric(18,2) DEFAULT 0, Remark citext,
    PurchQty numeric(18,3) DEFAULT 0, SalesQty numeric(18,3) DEFAULT 0, MPurchQty numeric(18,3) DEFAULT 0, MSalesQty numeric(18,3) DEFAULT 0,
    TPurchQty numeric(18,3) DEFAULT 0, TSalesQty numeric(18,3) DEFAULT 0, Dr numeric(18,2) DEFAULT 0, Cr numeric(18,2) DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- voucher types: the groups (VcTypeId, e.g. '#3' sales) and the series of each (VcTypeSubId)
CREATE TABLE VoucherBillTypeGrp (
    VoucherBillTypeId citext PRIMARY KEY, Name citext, Pfix citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE VoucherBillType (
    VoucherBillTypeId citext PRIMARY KEY, Name citext, Pfix citext, VcTypeId citext, SaveType integer, IsSumChitta integer DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- the reason a bill was cancelled or deleted (FactId: the bill); a bill with a reason is a cancelled bill
CREATE TABLE CancelRule (
    CancelRuleId citext PRIMARY KEY, FactId citext, ReasonId citext, Reason citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- provision entries: a period (FromDt-ToDt) and its balance-sheet / income-expense account pairs
CREATE TABLE ProvTrMast (
    ProvTrMastId citext PRIMARY KEY, BillMastId citext, VcTypeId citext, FromDt timestamp, ToDt timestamp, Dt timestamp, BillNo citext,
    NoMastId citext, NoEntryType integer DEFAULT 0, Pfix citext, VcNo integer, Sfix citext, SecId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE ProvTrDet (
    ProvTrDetId citext PRIMARY KEY, ProvTrMastId citext, BillMastId citext, BalsheetAcMastId citext, BalsheetAcSubId citext,
    IncomeExpAcMastId citext, IncomeExpAcSubId citext, Amount numeric(18,2) DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- ===================================================================== bill-type settings (a bill type is an AllMast node)
CREATE TABLE BillTypeSet (
    BillTypeSetId citext PRIMARY KEY, AllMastId citext, TradeHeadTypeId citext, AcMastId citext, AcSubId citext, AcHeadId citext,
    IsFixedParty integer DEFAULT 0, RoundOffType integer DEFAULT 0, IsLineNar integer DEFAULT 0, PriceListId citext, GwnPriceLstId citext,
    TradeId citext, ToTradeId citext, RoundHeadId citext, Cons2BillTypeId citext, Amount numeric(18,2) DEFAULT 0, OverRide integer DEFAULT 0,
    RepXLayoutId citext, LayoutType integer DEFAULT 0, RepName citext, RepTitle citext, ReportWidth integer, ReportHight integer,
    LMargin numeric(9,2), RMargin numeric(9,2), TMargin numeric(9,2), BMargin numeric(9,2),
    RepName1 citext, RepTitle1 citext, ReportWidth1 integer, ReportHight1 integer,
    LMargin1 numeric(9,2), RMargin1 numeric(9,2), TMargin1 numeric(9,2), BMargin1 numeric(9,2),
    IsPrg integer DEFAULT 0, MethodName citext, LockAfterPrint integer DEFAULT 0, IsValidLicenece integer DEFAULT 0,
    IsSelectedRight integer DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- the trade and tax heads of a bill type, one row a tax rate
CREATE TABLE Tradeconfig (
    TradeconfigId citext PRIMARY KEY, AllMastId citext, TaxRate numeric(9,2) DEFAULT 0, VatHead citext, VatHeadId citext,
    TradeHeadId citext, TradeSubId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- the terms (charges, discounts) of a bill type
CREATE TABLE TermMast (
    TermMastId citext PRIMARY KEY, AllMastId citext, Percentage numeric(9,2) DEFAULT 0, Amount numeric(18,2) DEFAULT 0, TermTypeId citext,
    AcMastId citext, AcHeadId citext, AcSubId citext, VatClassId citext, RoundOffType integer DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE Billmeta (
    BillmetaId citext PRIMARY KEY, AllMastId citext, FieldName citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- the print layout of a bill type at a location ('#ALL': every location)
CREATE TABLE BillRepXLayout (
    BillRepXLayoutId citext PRIMARY KEY, AllMastId citext, RepLocId citext, RepXLayoutId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- ===================================================================== items
CREATE TABLE Unit (
    UnitId citext PRIMARY KEY, UnitName citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- pipe classifications: product (its StockCount: P pieces, T tonnes, M metres), dimension, size, gauge, make
CREATE TABLE PipeProduct (
    PipeProductId citext PRIMARY KEY, Name citext, Code citext, StockCount citext, Mcolumn citext, Tcolumn citext, Type integer DEFAULT 2, ParentId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PipeDim (
    PipeDimId citext PRIMARY KEY, Name citext, Code citext, Type integer DEFAULT 2, ParentId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PipeSize (
    PipeSizeId citext PRIMARY KEY, Name citext, Code citext, SizePara citext, Type integer DEFAULT 2, ParentId citext, PipeDimId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PipeGauge (
    PipeGaugeId citext PRIMARY KEY, Name citext, Code citext, GaugePara citext, Type integer DEFAULT 2, ParentId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE MakeMast (
    MakeMastId citext PRIMARY KEY, Name citext, Code citext, Type integer DEFAULT 2, ParentId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- the item master: Type 1 groups, Type 2 items; a pipe weighs PipeKg and is PipeMtr metres long
CREATE TABLE ItMast (
    ItMastId citext PRIMARY KEY, ItName citext, ItNameK citext, CitCode citext, ItParentId citext, Type integer DEFAULT 2, PName citext,
    ItAliasName citext, SaleRate numeric(18,4) DEFAULT 0, PurchRate numeric(18,4) DEFAULT 0, UnitId citext, StockUnitId citext,
    BasicUnitId citext, ConvQty numeric(18,4) DEFAULT 1, HasItSub integer DEFAULT 0, HasMultiUnit integer DEFAULT 0, IsBatch integer DEFAULT 0,
    PipeProductId citext, PipeDimId citext, PipeSizeId citext, PipeGaugeId citext, MakeMastId citext,
    PipeMtr numeric(18,3) DEFAULT 0, PipeKg numeric(18,3) DEFAULT 0, ItVatGrpId citext, TaxActId citext, PriceListId citext, SDID citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE ItUnit (
    ItUnitId citext PRIMARY KEY, ItMastId citext, UnitId citext, ConvQty numeric(18,4) DEFAULT 1,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- the page of an item in a location's stock register
CREATE TABLE ItMastLoc (
    ItMastLocId citext PRIMARY KEY, ItMastId citext, PgLocId citext, PgNo citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- batches of an item
CREATE TABLE ItSub (
    ItSubId citext PRIMARY KEY, ItMastId citext, BatchNo citext, ExpDt timestamp, ManufactDt timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- consumable items
CREATE TABLE ConsItem (
    ConsItemId citext PRIMARY KEY, ItName citext, CitCode citext, ItParentId citext, Type integer DEFAULT 2,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- an item's rate in a price list (an AllMast node) from a date on
CREATE TABLE PriceListDet (
    PriceListDetId citext PRIMARY KEY, PriceListId citext, ItMastId citext, WefDt timestamp, Rate numeric(18,4) DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- item stock levels: minimum and maximum quantity of an item at a location from a date on
CREATE TABLE ItemLevelMast (
    ItemLevelMastId citext PRIMARY KEY, Dt timestamp, RefNo citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE ItemLevelDet (
    ItemLevelDetId citext PRIMARY KEY, ItemLevelMastId citext, ItMastId citext, LocId citext, Dt timestamp,
    MinQty numeric(18,3) DEFAULT 0, MinRatePer numeric(9,2) DEFAULT 0, MaxQty numeric(18,3) DEFAULT 0, MaxRatePer numeric(9,2) DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- VAT/GST: classes (Type 2 heads, Type 3 classes under a head VatParentId), item classes, item groups and their rates by date
CREATE TABLE VatItClass (
    VatItClassId citext PRIMARY KEY, Name citext, TaxRate numeric(9,2) DEFAULT 0, SaleClassId citext, PurchaseClassId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- shared with issue 4 (TaxActDB reads VatClass and ItVatGrpDet)
CREATE TABLE VatClass (
    VatClassId citext PRIMARY KEY, Name citext, Type integer DEFAULT 3, VatParentId citext, VatType citext, TaxGroup citext,
    TaxRate numeric(9,2) DEFAULT 0, InputTaxAcMastId citext, InputTaxAcSubId citext, OutputTaxAcMastId citext, OutputTaxAcSubId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE ItVatGrp (
    ItVatGrpId citext PRIMARY KEY, Name citext, StateCode citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE ItVatGrpDet (
    ItVatGrpDetId citext PRIMARY KEY, ItVatGrpId citext, VatClassId citext, VatClassHeadId citext, TaxActId citext, TaxRate numeric(9,2) DEFAULT 0,
    WefDt timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, CDT timestamp DEFAULT localtimestamp);
-- end shared with issue 4

-- ===================================================================== stock
CREATE TABLE Rack (
    RackId citext PRIMARY KEY, RackName citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE StockBook (
    StockBookId citext PRIMARY KEY, Name citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- a batch / track number of an item (ItRefMastId), made by the bill that brought it in
CREATE TABLE ItRefMast (
    ItRefMastId citext PRIMARY KEY, BillMastId citext, ItMastId citext, TrackNo citext, Barcode citext, PartyBillNo citext, Dt timestamp,
    ExpDt timestamp, SaleRate numeric(18,4) DEFAULT 0, PurchRate numeric(18,4) DEFAULT 0, MRP numeric(18,4) DEFAULT 0,
    StockBookId citext, AcMastId citext, AcSubId citext, VcTypeId citext, SDID citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
-- the movements of a batch: WorkId '#T' own stock, other values job work; Flag 0 an ordinary movement
CREATE TABLE ItRefDet (
    ItRefDetId citext PRIMARY KEY, ItRefMastId citext, ItRefBaseId citext, ItMastId citext, ItAcMastId citext, Dt timestamp,
    BillMastId citext, GoodsMastId citext, MandiMastId citext, VoucherId citext, SecId citext, RackId citext, StockBookId citext,
    VcTypeId citext, VcTypeSubId citext, AcMastId citext, AcSubId citext,
    PurchQty numeric(18,3) DEFAULT 0, SalesQty numeric(18,3) DEFAULT 0, MPurchQty numeric(18,3) DEFAULT 0, MSalesQty numeric(18,3) DEFAULT 0,
    TPurchQty numeric(18,3) DEFAULT 0, TSalesQty numeric(18,3) DEFAULT 0, PhyPurchQty numeric(18,3) DEFAULT 0, PhySalesQty numeric(18,3) DEFAULT 0,
    Qty numeric(18,3) DEFAULT 0, MQty numeric(18,3) DEFAULT 0, TQty numeric(18,3) DEFAULT 0, Rate numeric(18,4) DEFAULT 0,
    Amount numeric(18,2) DEFAULT 0, Dr numeric(18,2) DEFAULT 0, Cr numeric(18,2) DEFAULT 0, Flag integer DEFAULT 0, WorkId citext DEFAULT '#T',
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
-- goods received (a goods note) and the name on it
CREATE TABLE GoodsMast (
    GoodsMastId citext PRIMARY KEY, Dt timestamp, TotAmt numeric(18,2) DEFAULT 0, BillNo citext, RefNo citext, SecId citext, Remark citext,
    AcMastId citext, AcHeadId citext, AcSubId citext, NoMastId citext, VcTypeSubId citext, Pfix citext, VcNo integer, Sfix citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE GoodsAdd (
    GoodsAddId citext PRIMARY KEY, GoodsMastId citext, Name citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- goods received and not yet billed (unrealised stock), a day's sum per location, section and item
CREATE TABLE GoodsTrackSum (
    GoodsTrackSumId citext PRIMARY KEY, LocId citext, SecId citext, ItMastId citext, Dt timestamp,
    StockQty numeric(18,3) DEFAULT 0, StockMqty numeric(18,3) DEFAULT 0, StockTqty numeric(18,3) DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
-- stock transfer / manual stock value entries: the value (Dr) of the stock account of a location and section on a date
CREATE TABLE StockTrMast (
    StockTrMastId citext PRIMARY KEY, Dt timestamp, SecId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE StockTrDet (
    StockTrDetId citext PRIMARY KEY, StockTrMastId citext, LocId citext, SecId citext, AcMastId citext, AcHeadId citext, AcSubId citext,
    Dr numeric(18,2) DEFAULT 0, Cr numeric(18,2) DEFAULT 0, Dt timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- ---------------------------------------------------------------- the item view and the stock summaries
CREATE VIEW ItAll AS
SELECT i.ItMastId, i.ItName, i.ItNameK, i.CitCode, i.ItParentId, g.ItName AS ItGrpName, i.Type, i.PName, i.ItAliasName,
       i.SaleRate, i.PurchRate, i.UnitId, u.UnitName, i.BasicUnitId, bu.UnitName AS BasicUnitName, i.ConvQty, i.StockUnitId,
       i.HasItSub, i.HasMultiUnit, i.IsBatch, i.ItVatGrpId, i.TaxActId, i.PriceListId, i.SDID,
       coalesce(p.StockCount, 'P') AS StockCount, p.Mcolumn, p.Tcolumn,
       i.PipeMtr, i.PipeKg, i.PipeKg * 0.001 AS PipeTon, CASE WHEN i.PipeMtr <> 0 THEN i.PipeKg * 0.001 / i.PipeMtr ELSE 0 END AS PipeTonPerMtr,
       i.PipeProductId, i.PipeDimId, i.PipeSizeId, i.PipeGaugeId, i.MakeMastId,
       p.ParentId AS PipeProductParentId, d.ParentId AS PipeDimParentId, s.ParentId AS PipeSizeParentId,
       ga.ParentId AS PipeGaugeParentId, m.ParentId AS MakeParentId,
       p.Name AS ProductName, d.Name AS DimName, s.Name AS SizeName, ga.Name AS GaugeName, m.Name AS MakeName,
       i.R, i.T
FROM ItMast i
LEFT JOIN ItMast g ON g.ItMastId = i.ItParentId
LEFT JOIN Unit u ON u.UnitId = i.UnitId
LEFT JOIN Unit bu ON bu.UnitId = i.BasicUnitId
LEFT JOIN PipeProduct p ON p.PipeProductId = i.PipeProductId
LEFT JOIN PipeDim d ON d.PipeDimId = i.PipeDimId
LEFT JOIN PipeSize s ON s.PipeSizeId = i.PipeSizeId
LEFT JOIN PipeGauge ga ON ga.PipeGaugeId = i.PipeGaugeId
LEFT JOIN MakeMast m ON m.MakeMastId = i.MakeMastId;

-- accounting stock: the bills' item lines summed per item, location and day
CREATE VIEW BillSum AS
SELECT ItMastId, LocId, Dt, T,
       sum(PurchQty) AS PurchQty, sum(SalesQty) AS SalesQty, sum(MPurchQty) AS MPurchQty, sum(MSalesQty) AS MSalesQty,
       sum(TPurchQty) AS TPurchQty, sum(TSalesQty) AS TSalesQty,
       sum(PurchQty - SalesQty) AS BalQty, sum(MPurchQty - MSalesQty) AS BalMqty, sum(TPurchQty - TSalesQty) AS BalTqty
FROM BillDet WHERE R = 0
GROUP BY ItMastId, LocId, Dt, T;

-- batch stock (own stock, WorkId '#T') per batch, item, location, day and rack; ItRefJobSum the same for job work
CREATE VIEW ItRefSum AS
SELECT d.ItRefBaseId, d.ItMastId, d.LocId, d.Dt, d.RackId, rk.RackName, d.T,
       sum(d.PurchQty) AS PurchQty, sum(d.SalesQty) AS SalesQty, sum(d.MPurchQty) AS MPurchQty, sum(d.MSalesQty) AS MSalesQty,
       sum(d.TPurchQty) AS TPurchQty, sum(d.TSalesQty) AS TSalesQty,
       sum(d.PurchQty - d.SalesQty) AS BalQty, sum(d.MPurchQty - d.MSalesQty) AS BalMqty, sum(d.TPurchQty - d.TSalesQty) AS BalTqty
FROM ItRefDet d LEFT JOIN Rack rk ON rk.RackId = d.RackId
WHERE d.R = 0 AND d.WorkId = '#T'
GROUP BY d.ItRefBaseId, d.ItMastId, d.LocId, d.Dt, d.RackId, rk.RackName, d.T;
CREATE VIEW ItRefJobSum AS
SELECT d.ItRefBaseId, d.ItMastId, d.LocId, d.Dt, d.RackId, rk.RackName, d.T,
       sum(d.PurchQty - d.SalesQty) AS BalQty, sum(d.MPurchQty - d.MSalesQty) AS BalMqty, sum(d.TPurchQty - d.TSalesQty) AS BalTqty
FROM ItRefDet d LEFT JOIN Rack rk ON rk.RackId = d.RackId
WHERE d.R = 0 AND d.WorkId <> '#T'
GROUP BY d.ItRefBaseId, d.ItMastId, d.LocId, d.Dt, d.RackId, rk.RackName, d.T;
-- the current batch stock per location and item
CREATE VIEW ItRefCurSum AS
SELECT LocId, ItMastId,
       sum(PurchQty - SalesQty) AS BalQty, sum(MPurchQty - MSalesQty) AS BalMqty, sum(TPurchQty - TSalesQty) AS BalTqty
FROM ItRefDet WHERE R = 0 AND T = 0 AND WorkId = '#T'
GROUP BY LocId, ItMastId;
-- the current physical balance of each batch at a location and section (own stock: not what is at a job worker)
CREATE VIEW Trig_CurItem AS
SELECT ItRefMastId, ItMastId, LocId, SecId, sum(PhyPurchQty - PhySalesQty) AS PhyBalQty
FROM ItRefDet WHERE R = 0 AND T = 0 AND WorkId = '#T'
GROUP BY ItRefMastId, ItMastId, LocId, SecId;
-- the day's movements of an item (accounting and physical) per location, section, rack and stock book
CREATE VIEW Trig_DayItem AS
SELECT ItMastId, LocId, SecId, RackId, StockBookId, Dt,
       sum(PurchQty) AS PurchQty, sum(SalesQty) AS SalesQty, sum(PhyPurchQty) AS PhyPurchQty, sum(PhySalesQty) AS PhySalesQty
FROM ItRefDet WHERE R = 0 AND T = 0
GROUP BY ItMastId, LocId, SecId, RackId, StockBookId, Dt;
-- the batches with their age date (the date they came in)
CREATE VIEW ItRefMastAll AS
SELECT ItRefMastId, ItMastId, TrackNo, Dt, Dt AS AgeDt, AcMastId, AcSubId, LocId, R, T FROM ItRefMast;

-- ---------------------------------------------------------------- rates
-- the last purchase rate of an item up to a date at a location ('#ALL' or '': any), per counting unit
-- (StockCount 'T': per tonne of the kilograms bought, 'M': per metre, else per piece)
CREATE FUNCTION LastPurchRate(pItMastId text, pDt timestamp, pLocId text, pStockCount text) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT CASE upper(coalesce(pStockCount, ''))
               WHEN 'T' THEN CASE WHEN d.TPurchQty <> 0 THEN round(d.Amount / (d.TPurchQty * 0.001), 4) ELSE d.Rate END
               WHEN 'M' THEN CASE WHEN d.MPurchQty <> 0 THEN round(d.Amount / d.MPurchQty, 4) ELSE d.Rate END
               ELSE d.Rate END
    FROM BillDet d
    WHERE d.ItMastId = pItMastId AND d.R = 0 AND d.T = 0 AND d.PurchQty > 0 AND d.Dt <= pDt
      AND (coalesce(pLocId, '') IN ('', '#ALL') OR d.LocId = pLocId)
    ORDER BY d.Dt DESC, d.EDT DESC NULLS LAST LIMIT 1 $$;
-- the last purchase rate of an item up to a date at a location and section ('#ALL': any)
CREATE FUNCTION LastPurchaseRate(pItMastId text, pDt timestamp, pLocId text, pSecId text) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT d.Rate FROM BillDet d
    WHERE d.ItMastId = pItMastId AND d.R = 0 AND d.T = 0 AND d.PurchQty > 0 AND d.Dt <= pDt
      AND (coalesce(pLocId, '') IN ('', '#ALL') OR d.LocId = pLocId)
      AND (coalesce(pSecId, '') IN ('', '#ALL') OR d.SecId = pSecId)
    ORDER BY d.Dt DESC, d.EDT DESC NULLS LAST LIMIT 1 $$;
-- batch items: the purchase rate of the latest batch brought in; other items: the last purchase rate
CREATE FUNCTION LastPurchaseRateBothItemwiseandRefWise(pItMastId text, pDt timestamp, pLocId text, pSecId text, pIsBatch integer)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN coalesce(pIsBatch, 0) = 1 THEN
        (SELECT m.PurchRate FROM ItRefMast m
         WHERE m.ItMastId = pItMastId AND m.R = 0 AND m.T = 0 AND m.Dt <= pDt
           AND (coalesce(pLocId, '') IN ('', '#ALL') OR m.LocId = pLocId)
         ORDER BY m.Dt DESC, m.EDT DESC NULLS LAST LIMIT 1)
    ELSE LastPurchaseRate(pItMastId, pDt, pLocId, pSecId) END $$;
-- landed cost: the stock value posted (Dr, charges included) per unit of the latest purchase (a movement in with a value)
CREATE FUNCTION LandedItemRate(pItMastId text, pDt timestamp, pLocId text, pSecId text) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT round(d.Dr / d.PurchQty, 4) FROM ItRefDet d
    WHERE d.ItMastId = pItMastId AND d.R = 0 AND d.T = 0 AND d.PurchQty > 0 AND d.Dr > 0 AND d.Dt <= pDt
      AND (coalesce(pLocId, '') IN ('', '#ALL') OR d.LocId = pLocId)
      AND (coalesce(pSecId, '') IN ('', '#ALL') OR d.SecId = pSecId)
    ORDER BY d.Dt DESC, d.EDT DESC NULLS LAST LIMIT 1 $$;
-- the rate of an item in a price list on a date: the latest rate in force
CREATE FUNCTION PriceListRate(pItMastId text, pPriceListId text, pDt timestamp) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT p.Rate FROM PriceListDet p
    WHERE p.ItMastId = pItMastId AND p.PriceListId = pPriceListId AND p.R = 0 AND p.T = 0 AND p.WefDt <= pDt
    ORDER BY p.WefDt DESC LIMIT 1 $$;
-- the actual (weighted average) cost of an item up to a date at a location: stock value bought over quantity bought
CREATE FUNCTION RateByItMastid(pItMastId text, pDt timestamp, pLocId text, OUT Rate double precision) LANGUAGE sql STABLE AS $$
    SELECT coalesce(round(sum(d.Dr) / nullif(sum(d.PurchQty), 0), 4), 0)::double precision FROM ItRefDet d
    WHERE d.ItMastId = pItMastId AND d.R = 0 AND d.T = 0 AND d.PurchQty > 0 AND d.Dr > 0 AND d.Dt <= pDt
      AND (coalesce(pLocId, '') IN ('', '#ALL') OR d.LocId = pLocId) $$;

-- ===================================================================== shared with issue 7 (accounts): the minimal forms these jobs read
-- AcMast: Type 1 groups, 2 accounts (heads), 3 sub-accounts under a head (AcParentId)
CREATE TABLE AcMast (
    AcMastId citext PRIMARY KEY, Account citext, AccountK citext, Name citext, Pfix citext, Pzero citext, VcNo integer, Sfix citext,
    ShortAc citext, Type integer DEFAULT 2, AcParentId citext, AcActId citext, AcSuperId citext, BalSheet integer DEFAULT 1,
    BillToBill integer DEFAULT 0, PartyMastId citext, ContactPerson citext, BillMastId citext, IsClosed integer DEFAULT 0, SecId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AcSubK (
    AcSubKId citext PRIMARY KEY, AcMastId citext, NameK citext, Lang citext, PartyLang citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PartyMast (
    PartyMastId citext PRIMARY KEY, MemberNo citext, MemHdPfix citext, MemShortAc citext, PartyNo citext, GstNo citext,
    Prelation citext, Pname citext, DoorNo citext, Add1 citext, Add2 citext, Add3 citext, PinCode citext, Post citext, EccNo citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
-- the running account sums of a location and year (touched by StockTrDB)
CREATE TABLE Trig_CurAc (
    Trig_CurAcId citext PRIMARY KEY, AcMastId citext, AcHeadId citext, LocId citext, SecId citext, YearStartYr integer,
    Dr numeric(18,2) DEFAULT 0, Cr numeric(18,2) DEFAULT 0, LastEdt timestamp);
-- end shared with issue 7

-- ===================================================================== shared with issue 5 (numbering): what the manual-number check reads
CREATE TABLE NoMast (
    NoMastId citext PRIMARY KEY, Name citext, Abrv citext, NoGenCode citext, BrPrefixType integer DEFAULT 0, NoMastType citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- the number configuration of a series from a date on: period type (#NR no reset, #NY year, #NF financial year, #NT month,
-- #ND day), manual entry, duplicate check, scope (L location, S section, LS both)
CREATE TABLE NoConfig (
    NoConfigId citext PRIMARY KEY, NoMastId citext, Dt timestamp, LocId citext, SecId citext, PrdTypeId citext, Pfix citext, Sfix citext,
    NoEntryType integer DEFAULT 0, ChkDupli integer DEFAULT 0, NoGenCode citext, SqFillType integer DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE NoMaskDependency (
    NoMaskDependencyId citext PRIMARY KEY, NoMaskId citext, NoMastId citext, NoMastType citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE NoMaskDet (
    NoMaskDetId citext PRIMARY KEY, NoMaskId citext, NoElementType integer, NoElementOrd integer, ElementWidth integer DEFAULT 0,
    PrefixChar citext, SqFillType integer DEFAULT 0, Saparator citext, SaparatorPosition integer DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
-- the configuration of a series in force on a date, the location's or section's own before the general one
CREATE FUNCTION GetNoConfigDetailByNomastid(pNoMastId text, pDate timestamp, pLocId text, pSecId text)
RETURNS TABLE (PrdTypeId citext, Pfix citext, Sfix citext, NoEntryType integer, ChkDupli integer, NoGenCode citext, SqFillType integer)
LANGUAGE sql STABLE AS $$
    SELECT c.PrdTypeId, c.Pfix, c.Sfix, c.NoEntryType, c.ChkDupli, coalesce(c.NoGenCode, m.NoGenCode), c.SqFillType
    FROM NoConfig c JOIN NoMast m ON m.NoMastId = c.NoMastId
    WHERE c.NoMastId = pNoMastId AND c.R = 0 AND c.T = 0 AND (c.Dt IS NULL OR c.Dt <= pDate)
      AND (c.LocId IS NULL OR c.LocId = pLocId) AND (c.SecId IS NULL OR c.SecId = pSecId)
    ORDER BY (c.SecId IS NOT NULL) DESC, (c.LocId IS NOT NULL) DESC, c.Dt DESC NULLS LAST LIMIT 1 $$;
-- end shared with issue 5

-- ===================================================================== shared with issue 6 (menus): the menu of a bill's entry form
CREATE TABLE MenuItem (
    MenuItemId citext PRIMARY KEY, MenuName citext, ParentId citext, FormId citext, AuthenticationModule citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- end shared with issue 6

-- ===================================================================== shared with issue 5 (AllMast, PLCodeMast)
CREATE TABLE AllMast (
    AllMastId citext PRIMARY KEY, AllParentId citext, AllActId citext, AllSuperId citext, AllLinkId citext, AllGrpCode citext,
    EntityId citext, NoMastId citext, SecId citext, Name citext, NameK citext, Pfix citext, PName citext, PrintOrder integer,
    InheritId citext, Type integer DEFAULT 2,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
-- the ancestors of each AllMast node (Slno 1 its parent, 2 the parent's parent ...)
CREATE TABLE AllList (
    AllListId citext PRIMARY KEY, AllParentId citext, AllMastId citext, LocId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PLCodeMast (
    PLCodeMastId citext PRIMARY KEY, PLEntityId citext, IntCode integer, StrCode citext, PLCode citext, PLCodeName citext, Type integer DEFAULT 2,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- end shared with issue 5

-- ===================================================================== shared with issue 7: the sub-account balance the voucher print shows
-- the closing balance (credit less debit) of a sub-account under a head up to a date, at a location and section ('#ALL': every one)
CREATE FUNCTION SubAcClBal(pAcSubId text, pAcMastId text, pDt timestamp, pYearStartDt timestamp, pLocId text, pSecId text)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT coalesce(sum(v.Cr - v.Dr), 0) FROM Voucher v
    WHERE v.AcSubId = pAcSubId AND v.AcMastId = pAcMastId AND v.R = 0 AND v.T IN (0, -1, -2) AND v.Dt <= pDt
      -- an income or expense head (BalSheet <> 1) starts again each year
      AND (v.Dt >= pYearStartDt OR coalesce((SELECT h.BalSheet FROM AcMast h WHERE h.AcMastId = pAcMastId), 1) = 1)
      AND (coalesce(pLocId, '#ALL') = '#ALL' OR v.LocId = pLocId)
      AND (coalesce(pSecId, '#ALL') = '#ALL' OR v.SecId = pSecId) $$;
-- end shared with issue 7

-- shared with issue 4 (locations): the branch prefix of a location or section, and the location a section belongs to
ALTER TABLE LocSec ADD COLUMN IF NOT EXISTS BrPfix citext;
ALTER TABLE LocSec ADD COLUMN IF NOT EXISTS LocId citext;
-- shared with issue 6 (users): the full name of a user
ALTER TABLE AppUser ADD COLUMN IF NOT EXISTS FullName citext;
