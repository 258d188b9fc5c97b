SET check_function_bodies = off;
-- Vouchers, bills, stock and items: the tables, views and functions of VoucherDB, ProvTranDB, BillSetDB, CancelRuleDB,
-- StockDB, StockTrDB, ITStockDB, ItBatchDB, ItemLevelDB, ItemClassDB, InvDALHelperDB and ConsItemDALHelperDB.
-- Amounts numeric(18,2), quantities numeric(18,3), rates numeric(18,4); flags that the code reads with (int) are integer.
-- The Trig_*/…Sum names are the product's stock summaries: here they are views over the detail rows they sum.
-- An item counts in pieces (StockCount 'P') unless its pipe product says otherwise.

-- ===================================================================== vouchers and bills
-- a voucher or bill: the head row (numbered from its series NoMastId, by hand when NoEntryType <> 0)
ALTER TABLE Billmast ADD COLUMN IF NOT EXISTS tm citext, ADD COLUMN IF NOT EXISTS totdr numeric(18,2) DEFAULT 0, ADD COLUMN IF NOT EXISTS totcr numeric(18,2) DEFAULT 0, ADD COLUMN IF NOT EXISTS refno citext, ADD COLUMN IF NOT EXISTS acmastid citext, ADD COLUMN IF NOT EXISTS acheadid citext, ADD COLUMN IF NOT EXISTS acsubid citext, ADD COLUMN IF NOT EXISTS vctypeid citext, ADD COLUMN IF NOT EXISTS vctypesubid citext, ADD COLUMN IF NOT EXISTS facttableid citext, ADD COLUMN IF NOT EXISTS voformtype integer DEFAULT 0, ADD COLUMN IF NOT EXISTS shrinktype integer DEFAULT 0, ADD COLUMN IF NOT EXISTS provtrmastid citext, ADD COLUMN IF NOT EXISTS ap citext, ADD COLUMN IF NOT EXISTS un citext, ADD COLUMN IF NOT EXISTS uc citext;
ALTER TABLE BillExtra ADD COLUMN IF NOT EXISTS daybegindt timestamp;
-- the lines of a voucher: one account (head AcMastId/AcHeadId, sub-account AcSubId) debited or credited
ALTER TABLE Voucher ADD COLUMN IF NOT EXISTS descacmastid citext, ADD COLUMN IF NOT EXISTS remark citext, ADD COLUMN IF NOT EXISTS cqleafno citext, ADD COLUMN IF NOT EXISTS votrtypeid citext, ADD COLUMN IF NOT EXISTS vctypeid citext, ADD COLUMN IF NOT EXISTS vctypesubid citext;
-- Narration: see the earlier file
CREATE TABLE NoticeTrMast (
    NoticeTrMastId citext PRIMARY KEY, NoticeActId citext, BillMastId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- bill-by-bill references (RefType 4: a new reference numbered with the bill)
ALTER TABLE AcRefMast ADD COLUMN IF NOT EXISTS voucherid citext, ADD COLUMN IF NOT EXISTS mid citext, ADD COLUMN IF NOT EXISTS locid citext, ADD COLUMN IF NOT EXISTS uid citext, ADD COLUMN IF NOT EXISTS bid citext;
ALTER TABLE AcRefDet ADD COLUMN IF NOT EXISTS reftype integer DEFAULT 0;
ALTER TABLE BillAdd ADD COLUMN IF NOT EXISTS add1 citext, ADD COLUMN IF NOT EXISTS add2 citext, ADD COLUMN IF NOT EXISTS add3 citext, ADD COLUMN IF NOT EXISTS post citext, ADD COLUMN IF NOT EXISTS pincode citext;
-- the item lines of a bill (accounting stock): quantities in counting units, metres (M) and kilograms (T)
ALTER TABLE BillDet ADD COLUMN IF NOT EXISTS voucherid citext, ADD COLUMN IF NOT EXISTS secid citext, ADD COLUMN IF NOT EXISTS vctypeid citext, ADD COLUMN IF NOT EXISTS vctypesubid citext, ADD COLUMN IF NOT EXISTS dt timestamp, ADD COLUMN IF NOT EXISTS qty numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS mqty numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS rate numeric(18,4) DEFAULT 0, ADD COLUMN IF NOT EXISTS amount numeric(18,2) DEFAULT 0, ADD COLUMN IF NOT EXISTS remark citext, ADD COLUMN IF NOT EXISTS purchqty numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS salesqty numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS mpurchqty numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS msalesqty numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS tpurchqty numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS tsalesqty numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS mid citext, ADD COLUMN IF NOT EXISTS uid citext, ADD COLUMN IF NOT EXISTS bid citext;

-- voucher types: the groups (VcTypeId, e.g. '#3' sales) and the series of each (VcTypeSubId)
ALTER TABLE VoucherBillType ADD COLUMN IF NOT EXISTS vctypeid citext, ADD COLUMN IF NOT EXISTS savetype integer, ADD COLUMN IF NOT EXISTS issumchitta integer DEFAULT 0;

-- the reason a bill was cancelled or deleted (FactId: the bill); a bill with a reason is a cancelled bill
CREATE TABLE CancelRule (
    CancelRuleId citext PRIMARY KEY, FactId citext, ReasonId citext, Reason citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- provision entries: a period (FromDt-ToDt) and its balance-sheet / income-expense account pairs
ALTER TABLE ProvTrMast ADD COLUMN IF NOT EXISTS billmastid citext, ADD COLUMN IF NOT EXISTS dt timestamp, ADD COLUMN IF NOT EXISTS billno citext, ADD COLUMN IF NOT EXISTS nomastid citext, ADD COLUMN IF NOT EXISTS noentrytype integer DEFAULT 0, ADD COLUMN IF NOT EXISTS pfix citext, ADD COLUMN IF NOT EXISTS vcno integer, ADD COLUMN IF NOT EXISTS sfix citext;
ALTER TABLE ProvTrDet ADD COLUMN IF NOT EXISTS billmastid citext, ADD COLUMN IF NOT EXISTS balsheetacsubid citext, ADD COLUMN IF NOT EXISTS incomeexpacsubid citext, ADD COLUMN IF NOT EXISTS amount numeric(18,2) DEFAULT 0;

-- ===================================================================== bill-type settings (a bill type is an AllMast node)
ALTER TABLE BillTypeSet ADD COLUMN IF NOT EXISTS tradeheadtypeid citext, ADD COLUMN IF NOT EXISTS acmastid citext, ADD COLUMN IF NOT EXISTS acsubid citext, ADD COLUMN IF NOT EXISTS acheadid citext, ADD COLUMN IF NOT EXISTS isfixedparty integer DEFAULT 0, ADD COLUMN IF NOT EXISTS roundofftype integer DEFAULT 0, ADD COLUMN IF NOT EXISTS islinenar integer DEFAULT 0, ADD COLUMN IF NOT EXISTS pricelistid citext, ADD COLUMN IF NOT EXISTS gwnpricelstid citext, ADD COLUMN IF NOT EXISTS tradeid citext, ADD COLUMN IF NOT EXISTS totradeid citext, ADD COLUMN IF NOT EXISTS roundheadid citext, ADD COLUMN IF NOT EXISTS cons2billtypeid citext, ADD COLUMN IF NOT EXISTS amount numeric(18,2) DEFAULT 0, ADD COLUMN IF NOT EXISTS override integer DEFAULT 0, ADD COLUMN IF NOT EXISTS repxlayoutid citext, ADD COLUMN IF NOT EXISTS layouttype integer DEFAULT 0, ADD COLUMN IF NOT EXISTS repname citext, ADD COLUMN IF NOT EXISTS reptitle citext, ADD COLUMN IF NOT EXISTS reportwidth integer, ADD COLUMN IF NOT EXISTS reporthight integer, ADD COLUMN IF NOT EXISTS lmargin numeric(9,2), ADD COLUMN IF NOT EXISTS rmargin numeric(9,2), ADD COLUMN IF NOT EXISTS tmargin numeric(9,2), ADD COLUMN IF NOT EXISTS bmargin numeric(9,2), ADD COLUMN IF NOT EXISTS repname1 citext, ADD COLUMN IF NOT EXISTS reptitle1 citext, ADD COLUMN IF NOT EXISTS reportwidth1 integer, ADD COLUMN IF NOT EXISTS reporthight1 integer, ADD COLUMN IF NOT EXISTS lmargin1 numeric(9,2), ADD COLUMN IF NOT EXISTS rmargin1 numeric(9,2), ADD COLUMN IF NOT EXISTS tmargin1 numeric(9,2), ADD COLUMN IF NOT EXISTS bmargin1 numeric(9,2), ADD COLUMN IF NOT EXISTS isprg integer DEFAULT 0, ADD COLUMN IF NOT EXISTS methodname citext, ADD COLUMN IF NOT EXISTS lockafterprint integer DEFAULT 0, ADD COLUMN IF NOT EXISTS isvalidlicenece integer DEFAULT 0;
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
ALTER TABLE ItMast ADD COLUMN IF NOT EXISTS itnamek citext, ADD COLUMN IF NOT EXISTS citcode citext, ADD COLUMN IF NOT EXISTS type integer DEFAULT 2, ADD COLUMN IF NOT EXISTS pname citext, ADD COLUMN IF NOT EXISTS italiasname citext, ADD COLUMN IF NOT EXISTS salerate numeric(18,4) DEFAULT 0, ADD COLUMN IF NOT EXISTS purchrate numeric(18,4) DEFAULT 0, ADD COLUMN IF NOT EXISTS unitid citext, ADD COLUMN IF NOT EXISTS stockunitid citext, ADD COLUMN IF NOT EXISTS basicunitid citext, ADD COLUMN IF NOT EXISTS convqty numeric(18,4) DEFAULT 1, ADD COLUMN IF NOT EXISTS hasitsub integer DEFAULT 0, ADD COLUMN IF NOT EXISTS hasmultiunit integer DEFAULT 0, ADD COLUMN IF NOT EXISTS pipeproductid citext, ADD COLUMN IF NOT EXISTS pipedimid citext, ADD COLUMN IF NOT EXISTS pipesizeid citext, ADD COLUMN IF NOT EXISTS pipegaugeid citext, ADD COLUMN IF NOT EXISTS makemastid citext, ADD COLUMN IF NOT EXISTS pipemtr numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS pipekg numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS itvatgrpid citext, ADD COLUMN IF NOT EXISTS pricelistid citext, ADD COLUMN IF NOT EXISTS sdid citext;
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
-- shared with 04_locations.sql (TaxActDB reads VatClass and ItVatGrpDet)
ALTER TABLE VatClass ADD COLUMN IF NOT EXISTS type integer DEFAULT 3, ADD COLUMN IF NOT EXISTS vatparentid citext, ADD COLUMN IF NOT EXISTS vattype citext, ADD COLUMN IF NOT EXISTS taxgroup citext, ADD COLUMN IF NOT EXISTS taxrate numeric(9,2) DEFAULT 0, ADD COLUMN IF NOT EXISTS inputtaxacsubid citext, ADD COLUMN IF NOT EXISTS outputtaxacsubid citext, ADD COLUMN IF NOT EXISTS slno integer, ADD COLUMN IF NOT EXISTS phid citext, ADD COLUMN IF NOT EXISTS edt timestamp, ADD COLUMN IF NOT EXISTS tno citext;
CREATE TABLE ItVatGrp (
    ItVatGrpId citext PRIMARY KEY, Name citext, StateCode citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
ALTER TABLE ItVatGrpDet ADD COLUMN IF NOT EXISTS slno integer, ADD COLUMN IF NOT EXISTS phid citext, ADD COLUMN IF NOT EXISTS edt timestamp, ADD COLUMN IF NOT EXISTS tno citext;
-- end shared with 04_locations.sql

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
ALTER TABLE ItRefMast ADD COLUMN IF NOT EXISTS billmastid citext, ADD COLUMN IF NOT EXISTS barcode citext, ADD COLUMN IF NOT EXISTS partybillno citext, ADD COLUMN IF NOT EXISTS expdt timestamp, ADD COLUMN IF NOT EXISTS salerate numeric(18,4) DEFAULT 0, ADD COLUMN IF NOT EXISTS purchrate numeric(18,4) DEFAULT 0, ADD COLUMN IF NOT EXISTS mrp numeric(18,4) DEFAULT 0, ADD COLUMN IF NOT EXISTS stockbookid citext, ADD COLUMN IF NOT EXISTS acmastid citext, ADD COLUMN IF NOT EXISTS acsubid citext, ADD COLUMN IF NOT EXISTS vctypeid citext, ADD COLUMN IF NOT EXISTS sdid citext;
-- the movements of a batch: WorkId '#T' own stock, other values job work; Flag 0 an ordinary movement
ALTER TABLE ItRefDet ADD COLUMN IF NOT EXISTS itrefbaseid citext, ADD COLUMN IF NOT EXISTS itacmastid citext, ADD COLUMN IF NOT EXISTS goodsmastid citext, ADD COLUMN IF NOT EXISTS mandimastid citext, ADD COLUMN IF NOT EXISTS voucherid citext, ADD COLUMN IF NOT EXISTS vctypeid citext, ADD COLUMN IF NOT EXISTS vctypesubid citext, ADD COLUMN IF NOT EXISTS acmastid citext, ADD COLUMN IF NOT EXISTS acsubid citext, ADD COLUMN IF NOT EXISTS mpurchqty numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS msalesqty numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS tpurchqty numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS tsalesqty numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS qty numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS mqty numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS tqty numeric(18,3) DEFAULT 0, ADD COLUMN IF NOT EXISTS rate numeric(18,4) DEFAULT 0, ADD COLUMN IF NOT EXISTS amount numeric(18,2) DEFAULT 0, ADD COLUMN IF NOT EXISTS dr numeric(18,2) DEFAULT 0, ADD COLUMN IF NOT EXISTS cr numeric(18,2) DEFAULT 0, ADD COLUMN IF NOT EXISTS flag integer DEFAULT 0, ADD COLUMN IF NOT EXISTS workid citext DEFAULT '#T';
-- goods received (a goods note) and the name on it
ALTER TABLE GoodsMast ADD COLUMN IF NOT EXISTS goodsmastid citext, ADD COLUMN IF NOT EXISTS dt timestamp, ADD COLUMN IF NOT EXISTS totamt numeric(18,2) DEFAULT 0, ADD COLUMN IF NOT EXISTS billno citext, ADD COLUMN IF NOT EXISTS refno citext, ADD COLUMN IF NOT EXISTS secid citext, ADD COLUMN IF NOT EXISTS remark citext, ADD COLUMN IF NOT EXISTS acmastid citext, ADD COLUMN IF NOT EXISTS acheadid citext, ADD COLUMN IF NOT EXISTS acsubid citext, ADD COLUMN IF NOT EXISTS nomastid citext, ADD COLUMN IF NOT EXISTS vctypesubid citext, ADD COLUMN IF NOT EXISTS pfix citext, ADD COLUMN IF NOT EXISTS vcno integer, ADD COLUMN IF NOT EXISTS sfix citext, ADD COLUMN IF NOT EXISTS r smallint NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS t smallint NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS slno integer, ADD COLUMN IF NOT EXISTS phid citext, ADD COLUMN IF NOT EXISTS edt timestamp, ADD COLUMN IF NOT EXISTS tno citext, ADD COLUMN IF NOT EXISTS mid citext, ADD COLUMN IF NOT EXISTS locid citext, ADD COLUMN IF NOT EXISTS uid citext, ADD COLUMN IF NOT EXISTS bid citext, ADD COLUMN IF NOT EXISTS cdt timestamp DEFAULT localtimestamp;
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
-- Trig_CurItem (the current physical balance of each batch, own stock) and Trig_DayItem (the day's movements of an
-- item) are tables kept from ItRefDet by a trigger: db/10_licensing.sql (RebuildInventory)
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
-- batch items: the purchase rate of the latest batch brought in (bought or moved in) at the location; other items: the last purchase rate
CREATE FUNCTION LastPurchaseRateBothItemwiseandRefWise(pItMastId text, pDt timestamp, pLocId text, pSecId text, pIsBatch integer)
RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN coalesce(pIsBatch, 0) = 1 THEN
        (SELECT m.PurchRate FROM ItRefMast m
         WHERE m.ItMastId = pItMastId AND m.R = 0 AND m.T = 0 AND m.Dt <= pDt
           AND (coalesce(pLocId, '') IN ('', '#ALL') OR EXISTS (SELECT 1 FROM ItRefDet d WHERE d.ItRefMastId = m.ItRefMastId
                AND d.LocId = pLocId AND d.PurchQty > 0 AND d.R = 0 AND d.T = 0 AND d.Dt <= pDt))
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

-- ===================================================================== shared with 07_accounts.sql (accounts): the minimal forms these jobs read
-- AcMast: Type 1 groups, 2 accounts (heads), 3 sub-accounts under a head (AcParentId)
ALTER TABLE AcMast ADD COLUMN IF NOT EXISTS shortac citext, ADD COLUMN IF NOT EXISTS balsheet integer DEFAULT 1, ADD COLUMN IF NOT EXISTS billtobill integer DEFAULT 0, ADD COLUMN IF NOT EXISTS contactperson citext, ADD COLUMN IF NOT EXISTS billmastid citext, ADD COLUMN IF NOT EXISTS isclosed integer DEFAULT 0;
-- AcSubK: a view of the regional-language names, db/07_accounts.sql
ALTER TABLE PartyMast ADD COLUMN IF NOT EXISTS memberno citext, ADD COLUMN IF NOT EXISTS memhdpfix citext, ADD COLUMN IF NOT EXISTS memshortac citext, ADD COLUMN IF NOT EXISTS gstno citext, ADD COLUMN IF NOT EXISTS prelation citext, ADD COLUMN IF NOT EXISTS pname citext, ADD COLUMN IF NOT EXISTS doorno citext, ADD COLUMN IF NOT EXISTS add1 citext, ADD COLUMN IF NOT EXISTS add2 citext, ADD COLUMN IF NOT EXISTS add3 citext, ADD COLUMN IF NOT EXISTS pincode citext, ADD COLUMN IF NOT EXISTS post citext, ADD COLUMN IF NOT EXISTS eccno citext;
-- the running account sums of a location and year (touched by StockTrDB)
-- Trig_CurAc: see the earlier file
-- end shared with 07_accounts.sql

-- ===================================================================== shared with 05_config.sql (numbering): what the manual-number check reads
-- NoMast: see the earlier file
-- the number configuration of a series from a date on: period type (#NR no reset, #NY year, #NF financial year, #NT month,
-- #ND day), manual entry, duplicate check, scope (L location, S section, LS both)
ALTER TABLE NoConfig ADD COLUMN IF NOT EXISTS secid citext, ADD COLUMN IF NOT EXISTS nogencode citext;
-- NoMaskDependency: db/05_config.sql
-- NoMaskDet: see the earlier file
-- the configuration of a series in force on a date, the location's or section's own before the general one
-- GetNoConfigDetailByNomastid: db/05_config.sql
-- end shared with 05_config.sql

-- ===================================================================== shared with 06_users.sql (menus): the menu of a bill's entry form
ALTER TABLE MenuItem ADD COLUMN IF NOT EXISTS menuitemid citext, ADD COLUMN IF NOT EXISTS menuname citext, ADD COLUMN IF NOT EXISTS parentid citext, ADD COLUMN IF NOT EXISTS formid citext, ADD COLUMN IF NOT EXISTS authenticationmodule citext, ADD COLUMN IF NOT EXISTS r smallint NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS t smallint NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS slno integer, ADD COLUMN IF NOT EXISTS phid citext, ADD COLUMN IF NOT EXISTS edt timestamp, ADD COLUMN IF NOT EXISTS tno citext, ADD COLUMN IF NOT EXISTS cdt timestamp DEFAULT localtimestamp;
-- end shared with 06_users.sql

-- ===================================================================== shared with 05_config.sql (AllMast, PLCodeMast)
-- AllMast: see the earlier file
-- the ancestors of each AllMast node (Slno 1 its parent, 2 the parent's parent ...)
-- AllList: see the earlier file
-- PLCodeMast: see the earlier file
-- end shared with 05_config.sql

-- ===================================================================== shared with 07_accounts.sql: the sub-account balance the voucher print shows
-- the closing balance (credit less debit) of a sub-account under a head up to a date, at a location and section ('#ALL': every one)
-- SubAcClBal: db/07_accounts.sql
-- end shared with 07_accounts.sql

-- shared with 04_locations.sql (locations): the branch prefix of a location or section, and the location a section belongs to
ALTER TABLE LocSec ADD COLUMN IF NOT EXISTS BrPfix citext;
ALTER TABLE LocSec ADD COLUMN IF NOT EXISTS LocId citext;
-- shared with 06_users.sql (users): the full name of a user
ALTER TABLE AppUser ADD COLUMN IF NOT EXISTS FullName citext;
