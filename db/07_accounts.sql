SET check_function_bodies = off;
-- Accounts, parties and ledgers: the account master (AcMast: type 1 groups, type 2 heads, type 3 sub-accounts)
-- and its views, the parties, and the balance functions and reports computed from the vouchers.
-- A balance is credit less debit (Cr - Dr). A balance-sheet account (BalSheet = 1) carries its balance over the
-- years; the others (trading 2, profit and loss 3) start afresh at the year start.

-- ============ voucher tables ============ -- shared with 08_vouchers.sql
ALTER TABLE Billmast ADD COLUMN IF NOT EXISTS refno citext, ADD COLUMN IF NOT EXISTS daybookdt timestamp, ADD COLUMN IF NOT EXISTS tm citext, ADD COLUMN IF NOT EXISTS pzero citext, ADD COLUMN IF NOT EXISTS vctypeid citext, ADD COLUMN IF NOT EXISTS vctypesubid citext, ADD COLUMN IF NOT EXISTS acmastid citext, ADD COLUMN IF NOT EXISTS acsubid citext, ADD COLUMN IF NOT EXISTS shrinktype smallint NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS un citext, ADD COLUMN IF NOT EXISTS uc citext, ADD COLUMN IF NOT EXISTS ap citext;
ALTER TABLE Voucher ADD COLUMN IF NOT EXISTS descacmastid citext, ADD COLUMN IF NOT EXISTS descacsubid citext, ADD COLUMN IF NOT EXISTS prefixid citext, ADD COLUMN IF NOT EXISTS remark citext, ADD COLUMN IF NOT EXISTS cqleafno citext, ADD COLUMN IF NOT EXISTS vctypeid citext, ADD COLUMN IF NOT EXISTS vctypesubid citext;
CREATE TABLE Narration (
    NarrationId citext PRIMARY KEY, BillMastId citext, Narration citext, NarrationK citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE BillAdd (
    BillAddId citext PRIMARY KEY, BillMastId citext, Name citext, PartyBillNo citext, PartyDt timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE BillExtra (
    BillExtraId citext PRIMARY KEY, BillMastId citext, ReportId citext, CollectorSubId citext, TotInt numeric(18,2),
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE BillDet (
    BillDetId citext PRIMARY KEY, BillMastId citext, ItMastId citext, TQty numeric(18,3), Dr numeric(18,2) DEFAULT 0,
    Cr numeric(18,2) DEFAULT 0, LocId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
ALTER TABLE VoucherBillType ADD COLUMN IF NOT EXISTS issumchitta smallint DEFAULT 0;
-- the settings of a bill type (its AllMast node)
-- BillTypeSet: see the earlier file
CREATE TABLE VoucherPreFix (
    VoucherPreFixId citext PRIMARY KEY, Name citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE VoTDS (
    VoTDSId citext PRIMARY KEY, BillMastId citext, AcSubId citext, PartyMastId citext, PriPartyMastId citext,
    TdsCr numeric(18,2) DEFAULT 0, TdsDr numeric(18,2) DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PmcDetSum (
    PmcDetSumId citext PRIMARY KEY, AcSubId citext, Dr numeric(18,2) DEFAULT 0, Cr numeric(18,2) DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE ProvTrMast (
    ProvTrMastId citext PRIMARY KEY, FromDt timestamp, ToDt timestamp, VcTypeId citext, SecId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE ProvTrDet (
    ProvTrDetId citext PRIMARY KEY, ProvTrMastId citext, EffectCode citext, IncomeExpAcMastId citext,
    BalsheetAcMastId citext, Dr numeric(18,2) DEFAULT 0, Cr numeric(18,2) DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- ============ number series ============ -- shared with 05_config.sql
-- the generic master (here: the voucher sub-types named in the outstanding reports)
-- AllMast: see the earlier file
-- NoMast: see the earlier file

-- the number masks: which mask a series uses, and the mask's elements (location, section, head prefix,
-- prefix, number, suffix) in order
-- NoMastMask: see the earlier file
-- NoMaskDet: see the earlier file


-- ============ places and locations ============ -- shared with 04_locations.sql
ALTER TABLE LocSec ADD COLUMN IF NOT EXISTS BrPfix citext;
ALTER TABLE LocSec ADD COLUMN IF NOT EXISTS IsSec smallint DEFAULT 0;
ALTER TABLE LocSec ADD COLUMN IF NOT EXISTS IsCore smallint DEFAULT 0;
-- LocSecK: see the earlier file
-- Village: a view of the places, db/04_locations.sql

-- ============ account master ============
ALTER TABLE AcMast ADD COLUMN IF NOT EXISTS pname citext, ADD COLUMN IF NOT EXISTS shortac citext, ADD COLUMN IF NOT EXISTS balsheet integer DEFAULT 1, ADD COLUMN IF NOT EXISTS drcr integer DEFAULT 0, ADD COLUMN IF NOT EXISTS refacmastid citext, ADD COLUMN IF NOT EXISTS hassubac integer DEFAULT 0, ADD COLUMN IF NOT EXISTS printorder integer DEFAULT 0, ADD COLUMN IF NOT EXISTS shrinktype integer DEFAULT 0, ADD COLUMN IF NOT EXISTS pripartymastid citext, ADD COLUMN IF NOT EXISTS eccno citext, ADD COLUMN IF NOT EXISTS isclosed integer NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS acopendt timestamp, ADD COLUMN IF NOT EXISTS ucid citext, ADD COLUMN IF NOT EXISTS billmastid citext, ADD COLUMN IF NOT EXISTS taxactid citext, ADD COLUMN IF NOT EXISTS vatclassid citext, ADD COLUMN IF NOT EXISTS billtobill integer DEFAULT 0, ADD COLUMN IF NOT EXISTS paysaldmdmastid citext, ADD COLUMN IF NOT EXISTS dpintcalctype citext, ADD COLUMN IF NOT EXISTS lnscalctmpid citext, ADD COLUMN IF NOT EXISTS collectorsubid citext;
CREATE TABLE AcExtra (
    AcExtraId citext PRIMARY KEY, AcMastId citext, AcSubBaseId citext, ActiveType smallint DEFAULT 0,
    FreezeType smallint DEFAULT 0, LicExpDt timestamp, HomeLocId citext, DpAcParentId citext, DpAcMastId citext,
    BmrNo citext, BmrDt timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- every ancestor group of an account, one row a pair
-- AcList: see the earlier file
CREATE TABLE AcMastK (
    AcMastKId citext PRIMARY KEY, AcMastId citext, NameK citext, Lang citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AcNote (
    AcNoteId citext PRIMARY KEY, AcMastId citext, Note citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
-- opening balances of the accounts at the book begin date
CREATE TABLE AcOp (
    AcOpId citext PRIMARY KEY, AcMastId citext, OpAmt numeric(18,2) DEFAULT 0, OpCr numeric(18,2) DEFAULT 0,
    OpDr numeric(18,2) DEFAULT 0, OpInt numeric(18,2) DEFAULT 0, OpProduct numeric(18,2) DEFAULT 0, OpIntDt timestamp,
    OpTDS numeric(18,2) DEFAULT 0, OpTDSInt numeric(18,2) DEFAULT 0, OpActualInt numeric(18,2) DEFAULT 0,
    OpPaidInt numeric(18,2) DEFAULT 0, OpIntDiff numeric(18,2) DEFAULT 0, BookBeginDt timestamp,
    DivDue numeric(18,2) DEFAULT 0, LastTranDt timestamp, OpPInt numeric(18,2) DEFAULT 0, OpDmd numeric(18,2) DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- which account sorts number where (a row for a location and section, for a location, or for #ALL)
CREATE TABLE AcNoSec (
    AcNoSecId citext PRIMARY KEY, AcMastId citext, NoMastId citext, NoLocId citext, SecId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
ALTER TABLE AcAct ADD COLUMN IF NOT EXISTS type smallint DEFAULT 0, ADD COLUMN IF NOT EXISTS acsuperid citext, ADD COLUMN IF NOT EXISTS ishobr smallint DEFAULT 0;
-- the activities of head-office and branch accounts
CREATE VIEW AcHoBrAct AS SELECT AcActId, Name FROM AcAct WHERE R = 0 AND T = 0 AND IsHoBr = 1;
CREATE TABLE AcLinkHasSub (
    AcLinkHasSubId citext PRIMARY KEY, AcMastId citext, AcHeadId citext, AllowClosedAc smallint DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AcPartyHead (
    AcPartyHeadId citext PRIMARY KEY, AcPartyHdPfix citext, Name citext, AcMastId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AcUnicode (
    AcUnicodeId citext PRIMARY KEY, AcMastId citext, Lang citext, NameK citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AcHdExtra (
    AcHdExtraId citext PRIMARY KEY, AcMastId citext, IsLnUsedMast smallint DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
ALTER TABLE VatClass ADD COLUMN IF NOT EXISTS vattype citext, ADD COLUMN IF NOT EXISTS taxgroup citext;
CREATE TABLE Deposit (
    DepositId citext PRIMARY KEY, AcMastId citext, Dt timestamp, DpAmt numeric(18,2) DEFAULT 0,
    IntToPr numeric(18,2) DEFAULT 0, IsFlexiSB smallint DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE Loan (
    LoanId citext PRIMARY KEY, AcMastId citext, NpaLnCode citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE OrgMast (
    OrgMastId citext PRIMARY KEY, OrgName citext, OrgCode citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE OrgBrMast (
    OrgBrMastId citext PRIMARY KEY, OrgMastId citext, BrName citext, BrCode citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
-- the financial years
-- FinPeriod: see the earlier file
-- the profit carried forward at each year end
ALTER TABLE YWise ADD COLUMN IF NOT EXISTS acmastid citext, ADD COLUMN IF NOT EXISTS cr numeric(18,2) DEFAULT 0, ADD COLUMN IF NOT EXISTS dr numeric(18,2) DEFAULT 0, ADD COLUMN IF NOT EXISTS secid citext, ADD COLUMN IF NOT EXISTS slno integer, ADD COLUMN IF NOT EXISTS phid citext, ADD COLUMN IF NOT EXISTS tno citext, ADD COLUMN IF NOT EXISTS mid citext, ADD COLUMN IF NOT EXISTS uid citext, ADD COLUMN IF NOT EXISTS bid citext;
-- the lines of a final-account report and the heads each adds up
CREATE TABLE RepAcLink (
    RepAcLinkId citext PRIMARY KEY, DispName citext, DispNameK citext, AcMastId citext, PrintOrder integer DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE RepAcLinkDet (
    RepAcLinkDetId citext PRIMARY KEY, RepAcLinkId citext, AcHeadId citext, AcMastId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
-- the vouchers of the old (migrated) system
CREATE TABLE Mig_AllVoucher (
    ID citext PRIMARY KEY, Lp citext, Dt timestamp, VcType citext, VcTypeName citext, Remarks citext, Name citext,
    Dr numeric(18,2) DEFAULT 0, Cr numeric(18,2) DEFAULT 0, AcMastId citext, AcHeadId citext, AcSubId citext,
    ElementId citext, TrnNo citext, Account citext, LocId citext, SecId citext, CDT timestamp DEFAULT localtimestamp);
-- bill-by-bill references
CREATE TABLE AcRefMast (
    AcRefMastId citext PRIMARY KEY, RefNo citext, BillDt timestamp, DueDt timestamp, AcMastId citext, AcHeadId citext,
    AcSubId citext, ConAcMastId citext, BillMastId citext, BillAmt numeric(18,2) DEFAULT 0, PartyBillNo citext,
    PartyBillDt timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AcRefDet (
    AcRefDetId citext PRIMARY KEY, AcRefMastId citext, AcMastId citext, AcSubId citext, Cr numeric(18,2) DEFAULT 0,
    Dr numeric(18,2) DEFAULT 0, TDSCr numeric(18,2) DEFAULT 0, TDSDr numeric(18,2) DEFAULT 0,
    SurChargeCr numeric(18,2) DEFAULT 0, SurChargeDr numeric(18,2) DEFAULT 0, CessCr numeric(18,2) DEFAULT 0,
    CessDr numeric(18,2) DEFAULT 0, VoucherId citext, BillMastId citext, VoMastId citext, Dt timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- a reference's balance (Cr - Dr of its rows); the rows without a reference are the party's "on account" amount
CREATE VIEW AcRefSum AS
    SELECT d.AcRefMastId, d.AcMastId, d.AcSubId, sum(d.Cr) AS Cr, sum(d.Dr) AS Dr, sum(d.Cr - d.Dr) AS Bal
    FROM AcRefDet d LEFT JOIN AcRefMast m ON m.AcRefMastId = d.AcRefMastId
    WHERE d.R = 0 AND d.T = 0 AND (m.AcRefMastId IS NULL OR (m.R = 0 AND m.T = 0))
    GROUP BY d.AcRefMastId, d.AcMastId, d.AcSubId;
CREATE VIEW AcRefSubSum AS
    SELECT d.AcMastId, d.AcSubId, d.Dt, d.BillMastId, sum(d.Cr) AS Cr, sum(d.Dr) AS Dr
    FROM AcRefDet d WHERE d.R = 0 AND d.T = 0 GROUP BY d.AcMastId, d.AcSubId, d.Dt, d.BillMastId;

-- ============ parties ============
ALTER TABLE PartyMast ADD COLUMN IF NOT EXISTS pripartymastid citext, ADD COLUMN IF NOT EXISTS pfix citext, ADD COLUMN IF NOT EXISTS pzero citext, ADD COLUMN IF NOT EXISTS vcno integer DEFAULT 0, ADD COLUMN IF NOT EXISTS sfix citext, ADD COLUMN IF NOT EXISTS dt timestamp, ADD COLUMN IF NOT EXISTS isexpired smallint NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS ucid citext, ADD COLUMN IF NOT EXISTS intropartyid citext, ADD COLUMN IF NOT EXISTS sex citext, ADD COLUMN IF NOT EXISTS panno citext, ADD COLUMN IF NOT EXISTS mobileno citext, ADD COLUMN IF NOT EXISTS orgtypeid citext, ADD COLUMN IF NOT EXISTS orgsaluteid citext, ADD COLUMN IF NOT EXISTS comaddressid citext, ADD COLUMN IF NOT EXISTS askmem smallint DEFAULT 0, ADD COLUMN IF NOT EXISTS memid citext, ADD COLUMN IF NOT EXISTS memhdid citext, ADD COLUMN IF NOT EXISTS memhdpfix citext, ADD COLUMN IF NOT EXISTS memnopfix citext, ADD COLUMN IF NOT EXISTS memnopzero citext, ADD COLUMN IF NOT EXISTS memnovcno integer, ADD COLUMN IF NOT EXISTS memnosfix citext, ADD COLUMN IF NOT EXISTS memberno citext, ADD COLUMN IF NOT EXISTS memshortac citext;
-- a party's addresses: the permanent one (#PA) and others; AddCategoryId tells which
CREATE TABLE PartyAdd (
    PartyAddId citext PRIMARY KEY, PartyMastId citext, AddCategoryId citext DEFAULT '#PA', Salute citext, Name citext,
    Prelation citext, Pname citext, DoorNo citext, Add1 citext, Add2 citext, Add3 citext, PinMastId citext, PinCode citext,
    Post citext, AreaId citext, VillageId citext, ResPhoneCode citext, ResPhoneNo citext, OfficePhoneCode citext,
    OfficePhoneNo citext, MobileCode citext, MobileNo citext, MobileNo1 citext, Email citext, PanNo citext, FaxNo citext,
    Sex citext, CasteId citext, OccupationId citext, DesignationId citext, CategoryId citext, BirthDt timestamp,
    IntroPartyId citext, IntroName citext, AskMem smallint DEFAULT 0, ContactPerson citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PartyAddK (
    PartyMastKId citext PRIMARY KEY, PartyMastId citext, PartyAddId citext, Lang citext, SaluteK citext, NameK citext,
    PnameK citext, DoorNoK citext, Add1K citext, Add2K citext, Add3K citext, PostK citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PartyExtra (
    PartyExtraId citext PRIMARY KEY, PartyMastId citext, GstNo citext, AadharIdNo citext, VoterIdNo citext,
    PassportNo citext, RationCrdNo citext, DlNo citext, AddProofType citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PartyNote (
    PartyNoteId citext PRIMARY KEY, PartyMastId citext, Remark citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PartyMem (
    PartyMemId citext PRIMARY KEY, PartyMastId citext, Name citext, PhoneCode citext, PhoneNo citext, Code citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PartyMastK (
    PartyMastKId citext PRIMARY KEY, PartyMastId citext, NameK citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE OrgType (
    OrgTypeId citext PRIMARY KEY, Name citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE OrgSalute (
    OrgSaluteId citext PRIMARY KEY, Name citext, NameK citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
-- self-help-group promoters (Type 2) and federations (Type 1)
CREATE TABLE ShgPromoter (
    ShgPromoterId citext PRIMARY KEY, Name citext, Type smallint DEFAULT 2,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
-- the sureties a party stands for; linked to the member account when it is made
CREATE TABLE Surity (
    SurityId citext PRIMARY KEY, PartyMastId citext, AcSubId citext, AcHeadId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, EDT timestamp, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE OneTimeScript (
    OneTimeScriptId citext PRIMARY KEY, ScriptName citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);

-- ============ party views ============
CREATE VIEW PartyHeads AS SELECT * FROM PartyMast;
CREATE VIEW AddressAll AS
    SELECT pa.PartyMastId, pa.AddCategoryId, pa.PartyAddId AS AddressId, pa.Salute, pa.Name, pa.Prelation, pa.Pname,
           pa.DoorNo, pa.Add1, pa.Add2, pa.Add3, pa.Post, pa.PinCode, pm.OrgSaluteId, os.Name AS OrgSaluteName,
           os.NameK AS OrgSaluteNameK, pa.R, pa.T
    FROM PartyAdd pa JOIN PartyMast pm ON pm.PartyMastId = pa.PartyMastId
    LEFT JOIN OrgSalute os ON os.OrgSaluteId = pm.OrgSaluteId WHERE pa.R = 0;
CREATE VIEW AddressAllK AS
    SELECT PartyAddId AS AddressId, PartyMastId, Lang, SaluteK, NameK, PnameK, DoorNoK, Add1K, Add2K, Add3K, PostK
    FROM PartyAddK WHERE R = 0;
-- a party with its permanent address, its place and its ids
CREATE VIEW PartyAll AS
    SELECT pm.PartyMastId, pm.PriPartyMastId, pm.Pfix, pm.Pzero, pm.Vcno, pm.Sfix, pm.PartyNo, pm.Dt, pm.IsExpired,
           pm.UCId, pm.IntroPartyId, coalesce(pa.Sex, pm.Sex) AS Sex, coalesce(pa.PanNo, pm.PanNo) AS PanNo,
           coalesce(pa.MobileNo, pm.MobileNo) AS MobileNo, pm.OrgTypeId, pm.OrgSaluteId, pm.ComAddressId, pm.AskMem,
           pm.MemId, pm.MemHdId, pm.MemHdPfix, pm.MemberNo, pm.MemShortAc, pm.LocId,
           pa.Salute, pa.Name, pa.Prelation, pa.Pname, pa.DoorNo, pa.Add1, pa.Add2, pa.Add3, pa.Post, pa.PinCode,
           pa.VillageId, pa.Email, pa.ResPhoneNo, pa.OfficePhoneNo, pa.BirthDt,
           date_part('year', age(pm.Dt, pa.BirthDt))::integer AS AgeOnOpDt,
           NULL::citext AS AreaName, NULL::citext AS AreaNameK, NULL::citext AS OccupationName, NULL::citext AS OccupationNameK,
           v.PlaceName AS VillageName, v.PlaceNameK, v.TalukName, NULL::citext AS TalukNameK, v.DistrictName,
           NULL::citext AS DistrictNameK, v.StateName, NULL::citext AS StateNameK, v.CountryName, NULL::citext AS CountryNameK,
           pe.GstNo, pe.AadharIdNo, pe.VoterIdNo, pe.PassportNo, pe.RationCrdNo, pe.DlNo, pe.AddProofType, pm.R, pm.T
    FROM PartyMast pm
    LEFT JOIN PartyAdd pa ON pa.PartyMastId = pm.PartyMastId AND pa.AddCategoryId = '#PA' AND pa.R = 0
    LEFT JOIN Village v ON v.VillageId = pa.VillageId
    LEFT JOIN PartyExtra pe ON pe.PartyMastId = pm.PartyMastId AND pe.R = 0
    WHERE pm.R = 0;
CREATE VIEW PartyList AS SELECT * FROM PartyAll;

-- ============ account views ============
-- groups (type 1) and heads (type 2), with their parent group
CREATE VIEW Account AS
    SELECT a.*, p.Account AS AcParentName, p.AccountK AS AcParentNameK, p.PrintOrder AS AcParentPrintOrder
    FROM AcMast a LEFT JOIN AcMast p ON p.AcMastId = a.AcParentId WHERE a.Type IN (1, 2);
CREATE VIEW AccountGrp AS SELECT * FROM Account WHERE Type = 1;
CREATE VIEW AcHead AS SELECT * FROM Account WHERE Type = 2;
CREATE VIEW AcParent AS SELECT * FROM AcMast;
CREATE VIEW DescAcMast AS SELECT * FROM AcMast;
-- sub-accounts (type 3) with their head, party, address and extras
CREATE VIEW AcSub AS
    SELECT a.AcMastId, a.Account, a.AccountK, a.AcParentId, a.AcParentId AS AcSubParentId, a.Type, a.Pfix, a.Pzero, a.Vcno,
           a.Sfix, coalesce(a.ShortAc, a.AccountK) AS ShortAc, coalesce(a.AcSuperId, h.AcSuperId) AS AcSuperId,
           coalesce(a.AcActId, h.AcActId) AS AcActId, coalesce(h.BalSheet, a.BalSheet) AS BalSheet, h.DrCr,
           h.LinkSub, h.HasSubAc, h.BillToBill AS AcBillToBill, h.Pfix AS AcPfix, h.Account AS AcParentName,
           h.AccountK AS AcParentNameK, h.PrintOrder, a.NoMastId, a.LocId, a.SecId, a.mid, a.PhId, a.uid,
           a.PartyMastId, a.PriPartyMastId, a.EccNo, a.IsClosed, a.AcOpenDt, a.UCID, a.BillMastId, a.CollectorSubId,
           l.BrPfix, l.Name AS BrName, coalesce(a.Name, pa.Name) AS Name, pa.Salute, pa.Prelation, pa.Pname, pa.DoorNo,
           pa.Add1, pa.Add2, pa.Add3, pa.Post, pa.PinCode, pa.VillageId, pa.Email, pa.FaxNo, pa.MobileCode,
           coalesce(pa.MobileNo, pm.MobileNo) AS MobileNo, pa.MobileNo1, pa.ResPhoneCode, pa.ResPhoneNo,
           pa.OfficePhoneCode, pa.OfficePhoneNo, pa.ContactPerson, pa.BirthDt, coalesce(pa.Sex, pm.Sex) AS Sex,
           NULL::citext AS TinNo, NULL::citext AS CstNo, NULL::citext AS TaxNo,
           pm.Pfix AS PartyPfix, pm.Vcno AS PartyVcno, pm.PartyNo, pm.MemHdPfix, pm.MemberNo, pm.MemShortAc,
           pm.MemHdPfix AS MemAcPfix, coalesce(pa.PanNo, pm.PanNo) AS PanNo,
           pe.AadharIdNo, pe.VoterIdNo, pe.PassportNo, pe.RationCrdNo, pe.DlNo, pe.GstNo, pe.AddProofType,
           x.ActiveType, x.FreezeType, x.AcSubBaseId, x.HomeLocId, x.LicExpDt, x.BmrNo, x.BmrDt,
           0 AS SrCitizen, 0 AS Staff, 0 AS Director, 0 AS IsWidow, 0 AS IsHandiCap, 0 AS IsExService, 0 AS IsInstitute,
           a.R, a.T, a.EDT, a.TNo, a.CDT
    FROM AcMast a
    LEFT JOIN AcMast h ON h.AcMastId = a.AcParentId
    LEFT JOIN PartyMast pm ON pm.PartyMastId = a.PartyMastId
    LEFT JOIN PartyAdd pa ON pa.PartyMastId = a.PartyMastId AND pa.AddCategoryId = '#PA' AND pa.R = 0
    LEFT JOIN PartyExtra pe ON pe.PartyMastId = a.PartyMastId AND pe.R = 0
    LEFT JOIN AcExtra x ON x.AcMastId = a.AcMastId AND x.R = 0
    LEFT JOIN LocSec l ON l.LocSecId = a.LocId
    WHERE a.Type = 3;
CREATE VIEW AcSubAll AS SELECT * FROM AcSub;
-- the share (member) accounts
CREATE VIEW ShareViewAll AS SELECT * FROM AcSub WHERE AcActId = '#ACACTSHARE';
-- the regional-language names of a sub-account (its own, else its party's)
CREATE VIEW AcSubK AS
    SELECT a.AcMastId, coalesce(k.Lang, pk.Lang) AS Lang, pk.Lang AS PartyLang, coalesce(k.NameK, pk.NameK) AS NameK,
           pk.SaluteK, pk.PnameK, pk.DoorNoK, pk.Add1K, pk.Add2K, pk.Add3K, pk.PostK
    FROM AcMast a
    LEFT JOIN AcMastK k ON k.AcMastId = a.AcMastId AND k.R = 0
    LEFT JOIN PartyAddK pk ON pk.PartyMastId = a.PartyMastId AND pk.R = 0
    WHERE a.Type = 3 AND (k.AcMastKId IS NOT NULL OR pk.PartyMastKId IS NOT NULL);
CREATE VIEW DepositView AS
    SELECT d.AcMastId, d.Dt, d.DpAmt, d.IntToPr, d.IsFlexiSB, s.AcSubBaseId, s.AcParentId, d.R, d.T
    FROM Deposit d LEFT JOIN AcSub s ON s.AcMastId = d.AcMastId WHERE d.R = 0;
CREATE VIEW DepositViewAll AS SELECT * FROM DepositView;

-- ============ financial years ============
-- the financial year (April to March) a date falls in, as its starting year
CREATE FUNCTION FinYear(dt timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE WHEN extract(month FROM dt) >= 4 THEN extract(year FROM dt)::integer ELSE extract(year FROM dt)::integer - 1 END $$;

-- ============ balance functions ============
-- true when a location (or section) value is selected by sel: '#ALL', empty or null select all, else a comma list
CREATE FUNCTION InLoc(val citext, sel citext) RETURNS boolean LANGUAGE sql IMMUTABLE AS $$
    SELECT sel IS NULL OR trim(sel) IN ('', '#ALL') OR val = ANY(string_to_array(replace(replace(sel, '''', ''), ' ', ''), ',')::citext[]) $$;
-- 1 when the account (a head, or the head of a sub-account) carries its balance over the years
CREATE FUNCTION IsBalSheet(acId citext) RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT coalesce((SELECT coalesce(a.BalSheet, 1) = 1 FROM AcMast a WHERE a.AcMastId = acId), true) $$;
-- the opening balance (AcOp) of an account, Cr - Dr, where the account belongs to the selected location and section
CREATE FUNCTION AcOpening(acId citext, loc citext, sec citext) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT coalesce(sum(o.OpCr - o.OpDr), 0) FROM AcOp o JOIN AcMast a ON a.AcMastId = o.AcMastId
    WHERE o.R = 0 AND o.AcMastId = acId AND InLoc(a.LocId, loc) AND InLoc(a.SecId, sec) $$;
-- the vouchers' sums of a ledger: which 'M' (AcMastId), 'S' (AcSubId in its head's own ledger), 'L' (AcMastId, AcHeadId,
-- AcSubId); from fromDt (null: the beginning) to toDt inclusive; part 0 = Cr - Dr, 1 = Dr, 2 = Cr
CREATE FUNCTION VoSum(which citext, acId citext, headId citext, subId citext, fromDt timestamp, toDt timestamp,
                      loc citext, sec citext, part integer) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT coalesce(sum(CASE part WHEN 1 THEN v.Dr WHEN 2 THEN v.Cr ELSE v.Cr - v.Dr END), 0) FROM Voucher v
    WHERE v.R = 0 AND v.T = 0
      AND CASE which WHEN 'M' THEN v.AcMastId = acId
                     WHEN 'S' THEN v.AcSubId = subId AND v.AcMastId = headId
                     ELSE v.AcMastId = acId AND v.AcHeadId = headId AND v.AcSubId = subId END
      AND (fromDt IS NULL OR v.Dt::date >= fromDt::date) AND v.Dt::date <= toDt::date
      AND InLoc(v.LocId, loc) AND InLoc(v.SecId, sec) $$;
-- the first day whose vouchers count in a balance: all of them for a balance-sheet account, else the year's
CREATE FUNCTION BalFrom(headId citext, yrStart timestamp) RETURNS timestamp LANGUAGE sql STABLE AS $$
    SELECT CASE WHEN IsBalSheet(headId) THEN NULL ELSE yrStart END $$;

-- an account's closing balance on toDt, its opening balance on fromDt (the balance of the days before)
CREATE FUNCTION AcClBal(acId citext, toDt timestamp, yrStart timestamp, loc citext, sec citext) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT VoSum('M', acId, NULL, NULL, BalFrom(acId, yrStart), toDt, loc, sec, 0)
           + CASE WHEN IsBalSheet(acId) THEN AcOpening(acId, loc, sec) ELSE 0 END $$;
-- the balance of an account and every head under it (a group adds up its heads)
CREATE FUNCTION ACBAL(acId citext, toDt timestamp, yrStart timestamp, loc citext, sec citext) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT coalesce(sum(AcClBal(a.AcMastId, toDt, yrStart, loc, sec)), 0) FROM AcMast a
    WHERE a.Type = 2 AND (a.AcMastId = acId OR EXISTS (SELECT 1 FROM AcList l WHERE l.AcMastId = a.AcMastId AND l.AcParentId = acId AND l.R = 0)) $$;
CREATE FUNCTION AcOpBal(acId citext, fromDt timestamp, yrStart timestamp, loc citext, sec citext) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT AcClBal(acId, fromDt - interval '1 day', yrStart, loc, sec) $$;
-- the debit and the credit side of the opening
CREATE FUNCTION AcOpDr(acId citext, fromDt timestamp, yrStart timestamp, loc citext, sec citext) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT VoSum('M', acId, NULL, NULL, BalFrom(acId, yrStart), fromDt - interval '1 day', loc, sec, 1)
           + CASE WHEN IsBalSheet(acId) THEN (SELECT coalesce(sum(o.OpDr), 0) FROM AcOp o JOIN AcMast a ON a.AcMastId = o.AcMastId
                                         WHERE o.R = 0 AND o.AcMastId = acId AND InLoc(a.LocId, loc) AND InLoc(a.SecId, sec)) ELSE 0 END $$;
CREATE FUNCTION AcOpCr(acId citext, fromDt timestamp, yrStart timestamp, loc citext, sec citext) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT VoSum('M', acId, NULL, NULL, BalFrom(acId, yrStart), fromDt - interval '1 day', loc, sec, 2)
           + CASE WHEN IsBalSheet(acId) THEN (SELECT coalesce(sum(o.OpCr), 0) FROM AcOp o JOIN AcMast a ON a.AcMastId = o.AcMastId
                                         WHERE o.R = 0 AND o.AcMastId = acId AND InLoc(a.LocId, loc) AND InLoc(a.SecId, sec)) ELSE 0 END $$;
-- the opening balance in the old (migrated) system's vouchers
CREATE FUNCTION AcOpBalold(acId citext, fromDt timestamp, yrStart timestamp, loc citext, sec citext) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT coalesce(sum(m.Cr - m.Dr), 0) FROM Mig_AllVoucher m
    WHERE m.AcMastId = acId AND m.Dt::date < fromDt::date AND (IsBalSheet(acId) OR m.Dt::date >= yrStart::date)
      AND InLoc(m.LocId, loc) AND InLoc(m.SecId, sec) $$;
-- the credits and the debits of a period
CREATE FUNCTION CrBal(acId citext, fromDt timestamp, toDt timestamp, loc citext, sec citext) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT VoSum('M', acId, NULL, NULL, fromDt, toDt, loc, sec, 2) $$;
CREATE FUNCTION DrBal(acId citext, fromDt timestamp, toDt timestamp, loc citext, sec citext) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT VoSum('M', acId, NULL, NULL, fromDt, toDt, loc, sec, 1) $$;
-- the turnover of a period: mode 0 the balance (Cr - Dr), 1 the debits, 2 the credits
CREATE FUNCTION AcTrade(acId citext, fromDt timestamp, toDt timestamp, loc citext, sec citext, mode integer) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT VoSum('M', acId, NULL, NULL, fromDt, toDt, loc, sec, mode) $$;

-- a sub-account's closing and opening balance, under its head
CREATE FUNCTION SubAcClBal(subId citext, headId citext, toDt timestamp, yrStart timestamp, loc citext, sec citext) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT VoSum('S', NULL, headId, subId, BalFrom(headId, yrStart), toDt, loc, sec, 0)
           + CASE WHEN IsBalSheet(headId) THEN AcOpening(subId, loc, sec) ELSE 0 END $$;
CREATE FUNCTION SubAcOpBal(subId citext, headId citext, fromDt timestamp, yrStart timestamp, loc citext, sec citext) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT SubAcClBal(subId, headId, fromDt - interval '1 day', yrStart, loc, sec) $$;
-- a sub-account's balance in a linked (control) account
CREATE FUNCTION LinkedSubAcClBal(acId citext, headId citext, subId citext, toDt timestamp, yrStart timestamp, loc citext, sec citext) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT VoSum('L', acId, headId, subId, BalFrom(acId, yrStart), toDt, loc, sec, 0) $$;
-- a sub-account's balance in the old system: opening ('#OP', 'OP' or '0': the days before dt) or closing (to dt)
CREATE FUNCTION MigSubAcBal(subId citext, headId citext, pDt timestamp, loc citext, sec citext, opcl citext) RETURNS numeric LANGUAGE sql STABLE AS $$
    SELECT coalesce(sum(m.Cr - m.Dr), 0) FROM Mig_AllVoucher m
    WHERE m.AcSubId = subId AND m.AcHeadId = headId AND InLoc(m.LocId, loc) AND InLoc(m.SecId, sec)
      AND CASE WHEN upper(opcl) IN ('#OP', 'OP', '0') THEN m.Dt::date < pDt::date ELSE m.Dt::date <= pDt::date END $$;
-- the date of a sub-account's last voucher on or before pDt
CREATE FUNCTION subAcLastCrOrDrDtAsBal(headId citext, subId citext, pDt timestamp, yrStart timestamp, loc citext, sec citext) RETURNS timestamp LANGUAGE sql STABLE AS $$
    SELECT max(v.Dt) FROM Voucher v WHERE v.R = 0 AND v.T = 0 AND v.AcSubId = subId AND v.AcMastId = headId
      AND v.Dt::date <= pDt::date AND (IsBalSheet(headId) OR v.Dt::date >= yrStart::date)
      AND InLoc(v.LocId, loc) AND InLoc(v.SecId, sec) $$;
-- the date (yyyy-mm-dd) of a sub-account's last receipt (credit) on or before pDt
CREATE FUNCTION getLastCrVoucherDt(subId citext, pDt timestamp, loc citext, sec citext, headId citext) RETURNS citext LANGUAGE sql STABLE AS $$
    SELECT to_char(max(v.Dt), 'YYYY-MM-DD')::citext FROM Voucher v
    WHERE v.R = 0 AND v.T = 0 AND v.AcSubId = subId AND v.Cr > 0 AND v.Dt::date <= pDt::date
      AND (coalesce(headId, '') = '' OR v.AcMastId = headId) AND InLoc(v.LocId, loc) AND InLoc(v.SecId, sec) $$;
-- the number of a head's sub-accounts with a balance on toDt
CREATE FUNCTION RecCount(headId citext, toDt timestamp, loc citext, sec citext) RETURNS integer LANGUAGE sql STABLE AS $$
    SELECT count(*)::integer FROM (
        SELECT s.AcMastId FROM AcMast s WHERE s.Type = 3 AND s.R = 0 AND s.AcParentId = headId
          AND SubAcClBal(s.AcMastId, headId, toDt, toDt, loc, sec) <> 0) b $$;
-- the number of a head's sub-accounts paid out (debited) and paid in (credited) in a period
CREATE FUNCTION DrRecCount(headId citext, fromDt timestamp, toDt timestamp, loc citext, sec citext) RETURNS integer LANGUAGE sql STABLE AS $$
    SELECT count(DISTINCT v.AcSubId)::integer FROM Voucher v
    WHERE v.R = 0 AND v.T = 0 AND v.AcMastId = headId AND v.AcSubId IS NOT NULL AND v.Dr > 0
      AND v.Dt::date BETWEEN fromDt::date AND toDt::date AND InLoc(v.LocId, loc) AND InLoc(v.SecId, sec) $$;
CREATE FUNCTION CrRecCount(headId citext, fromDt timestamp, toDt timestamp, loc citext, sec citext) RETURNS integer LANGUAGE sql STABLE AS $$
    SELECT count(DISTINCT v.AcSubId)::integer FROM Voucher v
    WHERE v.R = 0 AND v.T = 0 AND v.AcMastId = headId AND v.AcSubId IS NOT NULL AND v.Cr > 0
      AND v.Dt::date BETWEEN fromDt::date AND toDt::date AND InLoc(v.LocId, loc) AND InLoc(v.SecId, sec) $$;

-- ============ report procedures ============
-- receipts and disbursements of the heads under a group (or all), with opening and closing balances
CREATE FUNCTION getRandDwithOP(fDate timestamp, tDate timestamp, yearStart timestamp, pLoc citext, pSec citext,
                               parentId citext, actid citext)
RETURNS TABLE (AcMastId citext, Account citext, AccountK citext, AcParentId citext, AcParentName citext, PrintOrder integer,
               OpBal numeric, Dr numeric, Cr numeric, ClBal numeric) LANGUAGE sql STABLE AS $$
    SELECT a.AcMastId, a.Account, a.AccountK, a.AcParentId, a.AcParentName, a.PrintOrder,
           AcOpBal(a.AcMastId, fDate, yearStart, pLoc, pSec), DrBal(a.AcMastId, fDate, tDate, pLoc, pSec),
           CrBal(a.AcMastId, fDate, tDate, pLoc, pSec), AcClBal(a.AcMastId, tDate, yearStart, pLoc, pSec)
    FROM Account a
    WHERE a.Type = 2 AND a.R = 0
      AND (parentId IS NULL OR parentId = '' OR a.AcParentId = parentId
           OR EXISTS (SELECT 1 FROM AcList l WHERE l.AcMastId = a.AcMastId AND l.AcParentId = parentId AND l.R = 0))
      AND (actid IS NULL OR actid = '' OR a.AcActId = actid)
      AND (AcOpBal(a.AcMastId, fDate, yearStart, pLoc, pSec) <> 0
           OR EXISTS (SELECT 1 FROM Voucher v WHERE v.AcMastId = a.AcMastId AND v.R = 0 AND v.T = 0
                        AND v.Dt::date BETWEEN fDate::date AND tDate::date AND InLoc(v.LocId, pLoc) AND InLoc(v.SecId, pSec)))
    ORDER BY a.PrintOrder, a.Account $$;
-- the same over the old (migrated) system's vouchers
CREATE FUNCTION getRandDwithOPOld(fDate timestamp, tDate timestamp, yearStart timestamp, pLoc citext, pSec citext,
                                  parentId citext, actid citext)
RETURNS TABLE (AcMastId citext, Account citext, AccountK citext, AcParentId citext, AcParentName citext, PrintOrder integer,
               OpBal numeric, Dr numeric, Cr numeric, ClBal numeric) LANGUAGE sql STABLE AS $$
    SELECT a.AcMastId, a.Account, a.AccountK, a.AcParentId, a.AcParentName, a.PrintOrder, s.OpBal, s.Dr, s.Cr, s.OpBal + s.Cr - s.Dr
    FROM Account a
    CROSS JOIN LATERAL (
        SELECT AcOpBalold(a.AcMastId, fDate, yearStart, pLoc, pSec) AS OpBal,
               coalesce(sum(m.Dr), 0) AS Dr, coalesce(sum(m.Cr), 0) AS Cr
        FROM Mig_AllVoucher m WHERE m.AcMastId = a.AcMastId AND m.Dt::date BETWEEN fDate::date AND tDate::date
          AND InLoc(m.LocId, pLoc) AND InLoc(m.SecId, pSec)) s
    WHERE a.Type = 2 AND a.R = 0
      AND (parentId IS NULL OR parentId = '' OR a.AcParentId = parentId
           OR EXISTS (SELECT 1 FROM AcList l WHERE l.AcMastId = a.AcMastId AND l.AcParentId = parentId AND l.R = 0))
      AND (actid IS NULL OR actid = '' OR a.AcActId = actid)
      AND (s.OpBal <> 0 OR s.Dr <> 0 OR s.Cr <> 0)
    ORDER BY a.PrintOrder, a.Account $$;
-- receipts and disbursements of the heads linked to a (control) account, one row a head
CREATE FUNCTION getRandDwithOPByLinkAc(pAcId citext, fDt timestamp, tDt timestamp, pLoc citext, pSec citext, yearStart timestamp)
RETURNS TABLE (AcHeadId citext, Account citext, AccountK citext, OpBal numeric, Dr numeric, Cr numeric, ClBal numeric)
LANGUAGE sql STABLE AS $$
    SELECT h.AcMastId, h.Account, h.AccountK, s.OpBal, s.Dr, s.Cr, s.OpBal + s.Cr - s.Dr
    FROM AcMast h
    CROSS JOIN LATERAL (
        SELECT coalesce(sum(CASE WHEN v.Dt::date < fDt::date THEN v.Cr - v.Dr ELSE 0 END), 0) AS OpBal,
               coalesce(sum(CASE WHEN v.Dt::date >= fDt::date THEN v.Dr ELSE 0 END), 0) AS Dr,
               coalesce(sum(CASE WHEN v.Dt::date >= fDt::date THEN v.Cr ELSE 0 END), 0) AS Cr
        FROM Voucher v WHERE v.R = 0 AND v.T = 0 AND v.AcMastId = pAcId AND v.AcHeadId = h.AcMastId
          AND v.Dt::date <= tDt::date AND (IsBalSheet(pAcId) OR v.Dt::date >= yearStart::date)
          AND InLoc(v.LocId, pLoc) AND InLoc(v.SecId, pSec)) s
    WHERE h.AcMastId IN (SELECT v.AcHeadId FROM Voucher v WHERE v.AcMastId = pAcId AND v.R = 0 AND v.T = 0)
      AND (s.OpBal <> 0 OR s.Dr <> 0 OR s.Cr <> 0)
    ORDER BY h.PrintOrder, h.Account $$;
-- receipts and disbursements of a period, with the totals from the year start to its end
CREATE FUNCTION getRandDOpClandFinStarttoToDt(fDate timestamp, tDate timestamp, yearStart timestamp, pLoc citext, pSec citext,
                                              parentId citext)
RETURNS TABLE (AcMastId citext, Account citext, AccountK citext, AcParentId citext, AcParentName citext, PrintOrder integer,
               OpBal numeric, Dr numeric, Cr numeric, ClBal numeric, FinDr numeric, FinCr numeric) LANGUAGE sql STABLE AS $$
    SELECT r.*, DrBal(r.AcMastId, yearStart, tDate, pLoc, pSec), CrBal(r.AcMastId, yearStart, tDate, pLoc, pSec)
    FROM getRandDwithOP(fDate, tDate, yearStart, pLoc, pSec, parentId, NULL) r $$;
-- the balance sheet: the balance-sheet heads with their closing balance on tDate
CREATE FUNCTION GetBalanceSheet(fDate timestamp, tDate timestamp, pLoc citext, pSec citext)
RETURNS TABLE (AcMastId citext, Account citext, AccountK citext, AcParentId citext, AcParentName citext, AcSuperId citext,
               DrCr smallint, PrintOrder integer, Bal numeric) LANGUAGE sql STABLE AS $$
    SELECT * FROM (
        SELECT a.AcMastId, a.Account, a.AccountK, a.AcParentId, a.AcParentName, a.AcSuperId, a.DrCr, a.PrintOrder,
               AcClBal(a.AcMastId, tDate, fDate, pLoc, pSec) AS Bal
        FROM Account a WHERE a.Type = 2 AND a.R = 0 AND coalesce(a.BalSheet, 1) = 1) b
    WHERE b.Bal <> 0 ORDER BY b.PrintOrder, b.Account $$;
-- the trial balance on tDate: each head's balance on the debit or the credit side
CREATE FUNCTION getTrialBalance(tDate timestamp, yearStart timestamp, pLoc citext, pSec citext)
RETURNS TABLE (AcMastId citext, Account citext, AccountK citext, AcParentId citext, AcParentName citext, BalSheet smallint,
               PrintOrder integer, Dr numeric, Cr numeric) LANGUAGE sql STABLE AS $$
    SELECT b.AcMastId, b.Account, b.AccountK, b.AcParentId, b.AcParentName, b.BalSheet, b.PrintOrder,
           CASE WHEN b.Bal < 0 THEN -b.Bal ELSE 0 END, CASE WHEN b.Bal > 0 THEN b.Bal ELSE 0 END
    FROM (SELECT a.*, AcClBal(a.AcMastId, tDate, yearStart, pLoc, pSec) AS Bal
          FROM Account a WHERE a.Type = 2 AND a.R = 0) b
    WHERE b.Bal <> 0 ORDER BY b.PrintOrder, b.Account $$;
-- the sub-accounts of a head whose number (or its numeric part) is the typed text, at a branch (its prefix)
CREATE FUNCTION GetAcsubidByTypedText(TypedText citext, NoMaskid citext, loc citext, AcParentId citext)
RETURNS TABLE (AcMastId citext, Account citext, Name citext, AcParentId citext) LANGUAGE sql STABLE AS $$
    SELECT s.AcMastId, s.Account, s.Name, s.AcParentId FROM AcSub s
    WHERE s.R = 0 AND s.AcParentId = GetAcsubidByTypedText.AcParentId
      AND (s.Account = TypedText OR s.ShortAc = TypedText OR s.Vcno::text = TypedText)
      AND (loc IS NULL OR loc = '' OR s.BrPfix IS NULL OR s.BrPfix = loc)
    ORDER BY s.Account $$;
-- the cost of the goods of a sales bill: each item's quantity at its average purchase rate up to the bill's date
-- (purchase bills: types #4, #20 and #124)
CREATE FUNCTION CostBySalesBillid(BillMastId citext, OUT Cost double precision) LANGUAGE sql STABLE AS $$
    SELECT coalesce(sum(d.TQty * (
        SELECT sum(pd.Dr - pd.Cr) / nullif(sum(pd.TQty), 0) FROM BillDet pd JOIN Billmast pb ON pb.BillMastId = pd.BillMastId
        WHERE pd.ItMastId = d.ItMastId AND pd.R = 0 AND pd.T = 0 AND pb.R = 0 AND pb.T = 0
          AND pb.VcTypeId IN ('#4', '#20', '#124') AND pb.Dt <= b.Dt)), 0)::double precision
    FROM BillDet d JOIN Billmast b ON b.BillMastId = d.BillMastId
    WHERE d.BillMastId = CostBySalesBillid.BillMastId AND d.R = 0 AND d.T = 0 $$;
