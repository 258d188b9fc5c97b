-- The tables that the jobs of several groups read and write: the account and generic masters with their trees,
-- the bills, vouchers and stock movements, and the summaries (Trig_*) kept from them. One definition each, with
-- the columns every group's jobs use.
SET check_function_bodies = off;

-- the account master (groups, heads, sub-accounts) and its ancestor list; the ledgers read it through the views
-- Account and AcSub (db/90_vouchers_views.sql)
CREATE TABLE AcMast (
    AcMastId citext PRIMARY KEY, Account citext, AccountK citext, Name citext, AcParentId citext, AcActId citext,
    AcSuperId citext, Pfix citext, Vcno integer DEFAULT 0, Sfix citext, Pzero citext, NoMastId citext,
    NoEntryType integer DEFAULT 0, IsfromCenter integer DEFAULT 0, NoLocId citext, SecId citext, LinkSub smallint DEFAULT 0,
    Type integer DEFAULT 2, PartyMastId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AcList (
    AcListId citext PRIMARY KEY, AcMastId citext, AcParentId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    LocId citext, CDT timestamp DEFAULT localtimestamp);
-- an account's tree: its own row (SlNo 1), then one for its parent (2), its parent's parent (3) ...; kept for each new
-- account, as the product's trigger keeps it, and rebuilt whole by GenerateAcTree
CREATE FUNCTION AcTreeRows(acId citext) RETURNS TABLE (ParentId citext, Lvl integer) LANGUAGE sql STABLE AS $$
    WITH RECURSIVE up (ParentId, Lvl) AS (
        SELECT acId, 1
        UNION ALL
        SELECT p.AcParentId, up.Lvl + 1 FROM up JOIN AcMast p ON p.AcMastId = up.ParentId AND p.R = 0
        WHERE coalesce(p.AcParentId, '') <> '' AND up.Lvl < 100)
    SELECT ParentId, Lvl FROM up $$;
CREATE FUNCTION KeepAcList() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO AcList (AcListId, AcMastId, AcParentId, SlNo, R, T, EDT, TNo, LocId)
        SELECT GetNewPrimaryID('AcList'), NEW.AcMastId, t.ParentId, t.Lvl, 0, 0, NEW.EDT, NEW.TNo, NEW.LocId FROM AcTreeRows(NEW.AcMastId) t;
    RETURN NULL;
END $$;
CREATE TRIGGER AcMastTree AFTER INSERT ON AcMast FOR EACH ROW WHEN (NEW.R = 0) EXECUTE FUNCTION KeepAcList();

-- the generic master (type 1 groups, type 2 items) and its ancestor list
CREATE TABLE AllMast (
    AllMastId citext PRIMARY KEY, Name citext, NameK citext, Pfix citext, PName citext, PrintOrder integer,
    AllParentId citext, AllActId citext, AllSuperId citext, AllLinkID citext, AllGrpCode citext, EntityId citext,
    NoMastId citext, SecId citext, InheritID citext, Type smallint DEFAULT 2,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AllList (
    AllListId citext PRIMARY KEY, AllMastId citext, AllParentId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    LocId citext, CDT timestamp DEFAULT localtimestamp);

-- bills and their vouchers; the year-wise profit carried forward
CREATE TABLE BillMast (
    BillMastId citext PRIMARY KEY, Dt timestamp, BillNo citext, AID citext, UCID citext, NoMastId citext,
    NoEntryType integer DEFAULT 0, Pfix citext, Vcno integer DEFAULT 0, Sfix citext, SecId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE Voucher (
    VoucherId citext PRIMARY KEY, BillMastId citext, Dt timestamp, AcMastId citext, AcHeadId citext, AcSubId citext,
    SecId citext, Dr numeric(18,2) DEFAULT 0, Cr numeric(18,2) DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE YWise (
    YWiseId citext PRIMARY KEY, LocId citext, Dt timestamp, EDT timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);

-- items, their VAT classes and rates, and the stock movements
CREATE TABLE ItMast (
    ItMastId citext PRIMARY KEY, ItName citext, ItParentId citext, IsBatch smallint DEFAULT 0, TaxActId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE VatClass (
    VatClassId citext PRIMARY KEY, Name citext, InputTaxAcMastId citext, OutputTaxAcMastId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE ItVatGrpDet (
    ItVatGrpDetId citext PRIMARY KEY, MID citext, ItVatGrpId citext, TaxRate numeric(18,4), WefDt timestamp, TaxActId citext,
    VatClassHeadId citext, VatClassId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE ItRefMast (
    ItRefMastId citext PRIMARY KEY, ItMastId citext, TrackNo citext, Dt timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE ItRefDet (
    ItRefDetId citext PRIMARY KEY, ItRefMastId citext, ItMastId citext, BillMastId citext, Dt timestamp, SecId citext,
    RackId citext, StockBookId citext, PurchQty numeric(18,3) DEFAULT 0, SalesQty numeric(18,3) DEFAULT 0,
    PhyPurchQty numeric(18,3) DEFAULT 0, PhySalesQty numeric(18,3) DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- the summaries kept from the vouchers and stock movements
CREATE TABLE Trig_CurItem (ItRefMastId citext, ItMastId citext, LocId citext, SecId citext, PhyBalQty numeric(18,3));
CREATE TABLE Trig_DayItem (
    ItMastId citext, LocId citext, SecId citext, RackId citext, StockBookId citext, Dt timestamp,
    PurchQty numeric(18,3), SalesQty numeric(18,3), PhyPurchQty numeric(18,3), PhySalesQty numeric(18,3));
CREATE TABLE Trig_DayAc (
    AcMastId citext, AcHeadId citext, LocId citext, SecId citext, Dt timestamp, Dr numeric(18,2), Cr numeric(18,2));
CREATE TABLE Trig_CurAc (
    Trig_CurAcId citext, AcMastId citext, AcHeadId citext, LocId citext, SecId citext, YearStartYr integer,
    Dr numeric(18,2), Cr numeric(18,2), LastEdt timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE Trig_CurSubAc (
    AcMastId citext, AcHeadId citext, AcSubId citext, LocId citext, SecId citext, YearStartYr integer,
    Dr numeric(18,2), Cr numeric(18,2));

-- the metadata changes of a form, and the report layouts
CREATE TABLE ChangeMeta (
    ChangeMetaId citext PRIMARY KEY, FormId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE ChangeMetaDet (
    ChangeMetaDetId citext PRIMARY KEY, ChangeMetaId citext, Tbl citext, Fld citext, FactTbl citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE RepXLayout (
    RepXLayoutId citext PRIMARY KEY, Name citext, Layout text,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- rule sets, pick-list codes, the generic master and its entities and acts
CREATE TABLE RuleSet (
    RuleSetID citext PRIMARY KEY, RuleSetName citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PLCodeMast (
    PLCodeMastId citext PRIMARY KEY, PLCodeName citext, PLParentId citext, PLEntityId citext, IsAllow smallint DEFAULT 1,
    Type smallint DEFAULT 2, IntCode integer, StrCode citext, DecValue numeric(18,4), Remark citext, PLCode citext, NameK citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
INSERT INTO PLCodeMast (PLCodeMastId, PLEntityId, PLCode, PLCodeName, IntCode, StrCode, Type) VALUES
    ('#YESNODENY', NULL, 'YESNODENY', 'Yes / No / Deny', NULL, NULL, 1),
    ('#YESNODENY0', '#YESNODENY', 'N', 'NO', 0, 'N', 2), ('#YESNODENY1', '#YESNODENY', 'Y', 'YES', 1, 'Y', 2),
    ('#YESNODENY2', '#YESNODENY', 'D', 'DENY', 2, 'D', 2),
    ('#YESNO', NULL, 'YESNO', 'Yes / No', NULL, NULL, 1),
    ('#YESNO0', '#YESNO', 'N', 'NO', 0, 'N', 2), ('#YESNO1', '#YESNO', 'Y', 'YES', 1, 'Y', 2),
    ('#RIGHTSFOR', NULL, 'RIGHTSFOR', 'Rights for', NULL, NULL, 1),
    ('#RIGHTSFORM', '#RIGHTSFOR', 'M', 'MENU', 1, 'M', 2), ('#RIGHTSFORS', '#RIGHTSFOR', 'S', 'SUB PERMISSION', 2, 'S', 2),
    ('#AUTHENTICATIONMODULE', NULL, 'AUTHENTICATIONMODULE', 'Authentication module', NULL, NULL, 1),
    ('#AUTHMODN', '#AUTHENTICATIONMODULE', 'N', 'NONE', 0, 'N', 2),
    ('#AUTHMODM', '#AUTHENTICATIONMODULE', 'M', 'MASTER', 1, 'M', 2),
    ('#AUTHMODT', '#AUTHENTICATIONMODULE', 'T', 'TRANSACTION', 2, 'T', 2),
    ('#FORMTYPE', NULL, 'FORMTYPE', 'Form type', NULL, NULL, 1),
    ('#FORMTYPE0', '#FORMTYPE', 'E', 'ENTRY', 0, 'E', 2), ('#FORMTYPE1', '#FORMTYPE', 'R', 'REPORT', 1, 'R', 2),
    ('#FORMTYPE2', '#FORMTYPE', 'M', 'METHOD', 2, 'M', 2),
    ('#MENUITEMTYPE', NULL, 'MENUITEMTYPE', 'Menu item type', NULL, NULL, 1),
    ('#MENUITEMTYPE1', '#MENUITEMTYPE', 'G', 'GROUP', 1, 'G', 2), ('#MENUITEMTYPE2', '#MENUITEMTYPE', 'I', 'ITEM', 2, 'I', 2);
CREATE TABLE Entity (
    EntityID citext PRIMARY KEY, Name citext, EntityType integer, SoftwareIdList citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AllAct (
    AllActId citext PRIMARY KEY, Name citext, EntityId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- accounts (Type 2 heads), their kinds, sub-accounts and parties
CREATE TABLE AcAct (
    AcActId citext PRIMARY KEY, Name citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PartyMast (
    PartyMastId citext PRIMARY KEY, PartyNo citext, Name citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- voucher types, and the quotations, goods notes and consignments that wait for a checker
CREATE TABLE VoucherBillType (
    VoucherBillTypeId citext PRIMARY KEY, Name citext, Pfix citext, AllGrpCode citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE QuotMast (
    QuotMastId citext PRIMARY KEY, Dt timestamp, BillNo citext, VcTypeSubId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE GoodsMast (LIKE QuotMast INCLUDING DEFAULTS);
ALTER TABLE GoodsMast RENAME COLUMN QuotMastId TO GoodsMastId;
ALTER TABLE GoodsMast ADD PRIMARY KEY (GoodsMastId);
CREATE TABLE ConsABillM (LIKE QuotMast INCLUDING DEFAULTS);
ALTER TABLE ConsABillM RENAME COLUMN QuotMastId TO ConsABillMID;
ALTER TABLE ConsABillM ADD PRIMARY KEY (ConsABillMID);

