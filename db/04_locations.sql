SET check_function_bodies = off;
-- Locations, places and small masters: locations and sections (LocSec) with their rights and dates, the place
-- hierarchy, PIN codes, the company row's bookkeeping, and the small masters (kinds, forms, words, comments,
-- installer notes, IFSC codes, tax acts and sections, TDS, denominations, watchdog, support log, vehicles,
-- temple parties, students).

-- Locations and sections: the columns the lists, lookups and per-location dates read; the save writes the LocDS columns
ALTER TABLE LocSec
    ADD COLUMN IF NOT EXISTS BrPfix citext, ADD COLUMN IF NOT EXISTS ShortName citext, ADD COLUMN IF NOT EXISTS IsSec smallint DEFAULT 0, ADD COLUMN IF NOT EXISTS IsHo smallint DEFAULT 0,
    ADD COLUMN IF NOT EXISTS isCorpOff smallint DEFAULT 0, ADD COLUMN IF NOT EXISTS IsCore smallint DEFAULT 0, ADD COLUMN IF NOT EXISTS IsExtention smallint DEFAULT 0,
    ADD COLUMN IF NOT EXISTS IsOnline smallint DEFAULT 0, ADD COLUMN IF NOT EXISTS IsAllLoc smallint DEFAULT 0, ADD COLUMN IF NOT EXISTS IsAllSec smallint DEFAULT 0,
    ADD COLUMN IF NOT EXISTS LocKindId citext, ADD COLUMN IF NOT EXISTS BookBeginDt timestamp, ADD COLUMN IF NOT EXISTS DayBeginDt timestamp, ADD COLUMN IF NOT EXISTS DayEndDt timestamp,
    ADD COLUMN IF NOT EXISTS YearStartDt timestamp, ADD COLUMN IF NOT EXISTS YearEndDt timestamp, ADD COLUMN IF NOT EXISTS LastEDt timestamp,
    ADD COLUMN IF NOT EXISTS PipeProductID citext, ADD COLUMN IF NOT EXISTS ChkSumID citext, ADD COLUMN IF NOT EXISTS GSTNo citext, ADD COLUMN IF NOT EXISTS SDID citext, ADD COLUMN IF NOT EXISTS SDSlNo integer,
    ADD COLUMN IF NOT EXISTS VillageId citext, ADD COLUMN IF NOT EXISTS AreaId citext, ADD COLUMN IF NOT EXISTS AreaName citext, ADD COLUMN IF NOT EXISTS StateId citext, ADD COLUMN IF NOT EXISTS StateName citext,
    ADD COLUMN IF NOT EXISTS MobileNo citext, ADD COLUMN IF NOT EXISTS Email citext, ADD COLUMN IF NOT EXISTS PhoneCode citext, ADD COLUMN IF NOT EXISTS PhoneNo citext, ADD COLUMN IF NOT EXISTS DoorNo citext,
    ADD COLUMN IF NOT EXISTS Add1 citext, ADD COLUMN IF NOT EXISTS Add2 citext, ADD COLUMN IF NOT EXISTS Add3 citext, ADD COLUMN IF NOT EXISTS Post citext, ADD COLUMN IF NOT EXISTS Pincode citext,
    ADD COLUMN IF NOT EXISTS mid citext, ADD COLUMN IF NOT EXISTS LocId citext, ADD COLUMN IF NOT EXISTS uid citext, ADD COLUMN IF NOT EXISTS BID citext;

-- a location's names and report footers in a regional language
CREATE TABLE LocSecK (
    LocSecKId citext PRIMARY KEY, LocSecId citext, Lang citext, NameK citext, MailNameK citext, Add1K citext, Add2K citext, Add3K citext,
    PostK citext, RptFoot1K citext, RptFoot2K citext, RptFoot3K citext, RptFoot4K citext, RptFoot5K citext, RptFoot6K citext,
    RptFinFoot1K citext, RptFinFoot2K citext, RptFinFoot3K citext, RptFinFoot4K citext, RptFinFoot5K citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- the financial years ('#F' and the last two digits of the start and end years)
CREATE TABLE FinPeriod (
    FinPeriodId citext PRIMARY KEY, YearStartDt timestamp, YearEndDt timestamp, LocId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- rights on locations: the locations a location views (LocView) and enters (LocRight), per entity (LocEntRt),
-- and the ones a user selected for entry (UserLS) and view (UserLSView)
CREATE TABLE LocView (
    LocViewId citext PRIMARY KEY, LocSecId citext, SecId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE LocRight (LIKE LocView INCLUDING DEFAULTS);
ALTER TABLE LocRight RENAME COLUMN LocViewId TO LocRightId;
ALTER TABLE LocRight ADD PRIMARY KEY (LocRightId);
CREATE TABLE LocEntRt (LIKE LocView INCLUDING DEFAULTS);
ALTER TABLE LocEntRt RENAME COLUMN LocViewId TO LocEntRtId;
ALTER TABLE LocEntRt ADD PRIMARY KEY (LocEntRtId);
ALTER TABLE LocEntRt ADD COLUMN IF NOT EXISTS EntRtCode citext;
-- the locations and account heads a user or a role enters (UserLS) and views (UserLSView); the AppUser flags
CREATE TABLE UserLS (
    UserLSId citext PRIMARY KEY, LocSecId citext, AcMastID citext, AppUserID citext, RolemastID citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE UserLSView (LIKE UserLS INCLUDING DEFAULTS);
ALTER TABLE UserLSView RENAME COLUMN UserLSId TO UserLSViewId;
ALTER TABLE UserLSView ADD PRIMARY KEY (UserLSViewId);
-- 1: the user enters (views) the locations of UserLS (UserLSView), 0: those of the home location's LocRight (LocView)
ALTER TABLE AppUser ADD COLUMN IF NOT EXISTS IsSelectedEntry smallint DEFAULT 0, ADD COLUMN IF NOT EXISTS IsSelectedView smallint DEFAULT 0;

-- the date from which an account is kept at a location
CREATE TABLE LocAcBegin (
    LocAcBeginId citext PRIMARY KEY, Dt timestamp, LocSecId citext, AcMastId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- zones, regions and location kinds (type 2 rows are the ones picked)
CREATE TABLE Zonal (
    ZonalId citext PRIMARY KEY, Name citext, Type smallint DEFAULT 2,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE Region (LIKE Zonal INCLUDING DEFAULTS);
ALTER TABLE Region RENAME COLUMN ZonalId TO RegionId;
ALTER TABLE Region ADD PRIMARY KEY (RegionId);
CREATE TABLE LocKind (
    LocKindId citext PRIMARY KEY, Name citext, Type smallint DEFAULT 2,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- the shards (a data division, its id is Base32 of its serial number)
CREATE TABLE Shard (
    SDID citext PRIMARY KEY, Name citext, Taluk citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);

-- a number in base 32 (A-Z, 2-7: 0 is 'A', 32 is 'BA')
CREATE FUNCTION Base32(n integer) RETURNS varchar LANGUAGE plpgsql IMMUTABLE AS $$
DECLARE digits constant text := 'ABCDEFGHIJKLMNOPQRSTUVWXYZ234567'; result text := '';
BEGIN
    LOOP
        result := substr(digits, n % 32 + 1, 1) || result;
        n := n / 32;
        EXIT WHEN n = 0;
    END LOOP;
    RETURN result;
END $$;

-- The place hierarchy: type 1 country, 2 state, 3 district, 4 taluk, 5 village, each under its PlaceParentId
CREATE TABLE PlaceMast (
    PlaceMastId citext PRIMARY KEY, PlaceName citext, PlaceNameK citext, PlaceParentId citext, Type smallint, Code citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE VIEW Country AS
    SELECT PlaceMastId AS CountryId, PlaceName, PlaceNameK, PlaceParentId, Code FROM PlaceMast WHERE Type = 1 AND R = 0 AND T = 0;
CREATE VIEW State AS
    SELECT PlaceMastId AS StateId, PlaceName, PlaceNameK, PlaceParentId, Code FROM PlaceMast WHERE Type = 2 AND R = 0 AND T = 0;
CREATE VIEW District AS
    SELECT PlaceMastId AS DistrictId, PlaceName, PlaceNameK, PlaceParentId, Code FROM PlaceMast WHERE Type = 3 AND R = 0 AND T = 0;
CREATE VIEW Taluk AS
    SELECT PlaceMastId AS TalukId, PlaceName, PlaceNameK, PlaceParentId, Code FROM PlaceMast WHERE Type = 4 AND R = 0 AND T = 0;
-- a village with the names of its taluk, district, state (Code: the state's code) and country
CREATE VIEW Village AS
    SELECT v.PlaceMastId AS VillageId, v.PlaceMastId, v.PlaceName, v.PlaceNameK,
           t.PlaceMastId AS TalukId, t.PlaceName AS TalukName, t.PlaceNameK AS TalukNameK,
           d.PlaceMastId AS DistrictId, d.PlaceName AS DistrictName, d.PlaceNameK AS DistrictNameK,
           s.PlaceMastId AS StateId, s.PlaceName AS StateName, s.Code, c.PlaceMastId AS CountryId, c.PlaceName AS CountryName,
           v.LocId, v.PhId, v.R, v.T
    FROM PlaceMast v
    LEFT JOIN PlaceMast t ON t.PlaceMastId = v.PlaceParentId
    LEFT JOIN PlaceMast d ON d.PlaceMastId = t.PlaceParentId
    LEFT JOIN PlaceMast s ON s.PlaceMastId = d.PlaceParentId
    LEFT JOIN PlaceMast c ON c.PlaceMastId = s.PlaceParentId
    WHERE v.Type = 5 AND v.R = 0 AND v.T = 0;

-- PIN codes and post offices, in a district
CREATE TABLE PinMast (
    PinMastId citext PRIMARY KEY, PinCode citext, Post citext, PostK citext, DistrictId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE VIEW PinMastView AS
    SELECT p.PinMastId, p.PinCode, p.Post, p.PostK, p.DistrictId, d.PlaceName AS DistrictName, p.LocId, p.T, p.TNo
    FROM PinMast p LEFT JOIN PlaceMast d ON d.PlaceMastId = p.DistrictId
    WHERE p.R = 0;

-- The company row: the active place, lock dates, versions, the sync marks, the loan moratorium dates
ALTER TABLE Company
    ADD COLUMN IF NOT EXISTS ActivePhID citext, ADD COLUMN IF NOT EXISTS AddLockDt timestamp, ADD COLUMN IF NOT EXISTS EditLockDt timestamp,
    ADD COLUMN IF NOT EXISTS MajorVer citext, ADD COLUMN IF NOT EXISTS ScriptVer citext, ADD COLUMN IF NOT EXISTS VersionDt timestamp,
    ADD COLUMN IF NOT EXISTS OldVersionDt timestamp, ADD COLUMN IF NOT EXISTS DLLVersionDt timestamp, ADD COLUMN IF NOT EXISTS RptVersionDt timestamp,
    ADD COLUMN IF NOT EXISTS LastSendTNo citext, ADD COLUMN IF NOT EXISTS LnMrtFdt timestamp, ADD COLUMN IF NOT EXISTS LnMrtTdt timestamp,
    ADD COLUMN IF NOT EXISTS mid citext, ADD COLUMN IF NOT EXISTS LocId citext, ADD COLUMN IF NOT EXISTS uid citext, ADD COLUMN IF NOT EXISTS BID citext;
UPDATE Company SET ActivePhID = '01';

-- Voucher, YWise and Trig_curAC are in db/03_shared.sql

-- godown categories, forms, the word dictionary, comments on any entry, installer notes
CREATE TABLE GodCategory (
    GodCategoryId citext PRIMARY KEY, Name citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE Form (
    FormId citext PRIMARY KEY, Remark citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE LangDict (
    LangDictId citext PRIMARY KEY, EngWord citext, LangWord citext, Lang citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE CommentMast (
    CommentMastId citext PRIMARY KEY, Dt timestamp, Note citext, UN citext, FactTableId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE InstallerNote (
    InstallerNoteId citext PRIMARY KEY, ModuleId citext, DevDesc citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- bank branches by IFSC and MICR code
CREATE TABLE IFSCCodeList (
    IFSCMastId citext PRIMARY KEY, BKName citext, BranchName citext, MICRCode citext, City citext, State citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);

-- tax acts (HSN/SAC codes; GS 'G' goods, 'S' services), tax sections, TDS natures and party classes
CREATE TABLE TaxAct (
    TaxActId citext PRIMARY KEY, TaxCode citext, Name citext, Remarks citext, GS citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE TaxSection (
    TaxSectionId citext PRIMARY KEY, SectionName citext, Type smallint DEFAULT 2,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE TDSNature (
    TDSNatureId citext PRIMARY KEY, TDSNname citext, TDSNEntityId citext, Type smallint DEFAULT 2,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE TDSPartyClass (
    TDSPartyClassId citext PRIMARY KEY, ClassName citext, TDSPartyTypeCode citext, Type smallint DEFAULT 2,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- ItMast, VatClass, ItVatGrpDet and Account are in db/03_shared.sql

-- the cash denomination of a location's day
CREATE TABLE Denomi (
    DenomiId citext PRIMARY KEY, Dt timestamp, OpCash numeric(18,2), OpDenomiCash numeric(18,2), ClCash numeric(18,2), ClDenomiCash numeric(18,2),
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- audit events to verify (PhId: the location they happened at)
CREATE TABLE WatchDog (
    WatchDogId citext PRIMARY KEY, FactId citext, FactTblName citext, Description citext, Dt timestamp, FactDt timestamp,
    Verified smallint NOT NULL DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- support calls, vehicles, temple parties and their addresses
CREATE TABLE SupportLog (
    SupportLogId citext PRIMARY KEY, Dt timestamp, Description citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE VehicleMast (
    VehicleMastId citext PRIMARY KEY, VehicleNo citext, VehicleName citext, MenuItemId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PartyMastTemple (
    PartyMastTempleId citext PRIMARY KEY, PartyNo citext, Name citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AddressTemple (
    AddressTempleId citext PRIMARY KEY, PartyMastId citext, PlaceMastId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- students (an account each, Pfix/VcNo/Sfix its number) and courses
CREATE TABLE CourseMast (
    CourseMastId citext PRIMARY KEY, Name citext, Code citext, Type smallint DEFAULT 2,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE Student (
    AcMastId citext PRIMARY KEY, CourseName citext, PrdName citext, LocId citext, AcParentId citext, ShortAc citext, BrName citext,
    Account citext, Name citext, BirthDt timestamp, MobileNo citext, MobileNo1 citext, PName citext, DoorNo citext,
    Add1 citext, Add2 citext, Add3 citext, EccNo citext, IsClosed smallint DEFAULT 0, Pincode citext, Post citext, Division citext,
    RollNo integer, RollSfix citext, Pfix citext, VcNo integer, Sfix citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
