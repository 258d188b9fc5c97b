SET check_function_bodies = off;
-- Head-office sync and amendments: the branch queues and their bookkeeping, the HO -> branch distribution,
-- the sync dashboards, the maker-checker amendments, the interop export map and the schema catalogue.

-- the sync marks: '#FORBRANCH' is this branch's last push to the head office; a row with LocId is one sync of a location
ALTER TABLE SyncMast ADD COLUMN LocId citext, ADD COLUMN FDt timestamp, ADD COLUMN LastBackupDt timestamp,
    ADD COLUMN IsViaVPN smallint DEFAULT 0;
INSERT INTO SyncMast (SyncMastId, R, T) VALUES ('#FORBRANCH', 0, 0);

-- the same marks of the photo/log data
CREATE TABLE PhSyncMast (
    PhSyncMastId citext PRIMARY KEY, LocId citext, TDt timestamp, FDt timestamp, IsViaVPN smallint DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- at the head office: the last change-set each branch sent (IsDataP 1 = main data, 0 = photo/log data) and its logins
CREATE TABLE VpnSync (
    VpnSyncId citext PRIMARY KEY, BranchPhID citext, LastBrCDt timestamp, LgnDtAtHo timestamp, LgnDtAtBr timestamp,
    IsDataP smallint DEFAULT 1,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- what the branch pulled last from the head office, one row a kind of data
CREATE TABLE DataFromHO (
    DataFromHoId citext PRIMARY KEY, DataSetType citext, LastDt timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- head office -> branches: a master's change-set (DataForBR) and one row a branch to receive it (DataForBRDet)
CREATE TABLE DataForBR (
    DataForBRId citext PRIMARY KEY, NotifyID citext, FactTable citext, FactTableId citext, FactEdt timestamp,
    ByteData bytea, SeqNo citext, LocId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE DataForBRDet (
    DataForBRDetId citext PRIMARY KEY, DataForBRId citext, DistLocId citext, IsSync smallint NOT NULL DEFAULT 0, LocId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- shared with 04_locations.sql: the branch prefix and the extension counters of LocSec
ALTER TABLE LocSec ADD COLUMN IF NOT EXISTS BrPfix citext, ADD COLUMN IF NOT EXISTS IsExtention smallint DEFAULT 0;

-- shared with 05_config.sql: the sub-options of a configuration ('#CM644' CURL / NURL: the head office's sync and notify URLs)
-- ConfigSub: see the earlier file

-- shared with 07_accounts.sql: the party master (SlNo -1 while an amendment of the party waits for approval)
ALTER TABLE PartyMast ADD COLUMN IF NOT EXISTS panno citext;

-- amendments: which fields of which tables a form may amend
ALTER TABLE ChangeMeta ADD COLUMN IF NOT EXISTS name citext, ADD COLUMN IF NOT EXISTS slno integer, ADD COLUMN IF NOT EXISTS phid citext, ADD COLUMN IF NOT EXISTS edt timestamp, ADD COLUMN IF NOT EXISTS tno citext;
ALTER TABLE ChangeMetaDet ADD COLUMN IF NOT EXISTS dispmetaname citext, ADD COLUMN IF NOT EXISTS slno integer, ADD COLUMN IF NOT EXISTS phid citext, ADD COLUMN IF NOT EXISTS edt timestamp, ADD COLUMN IF NOT EXISTS tno citext;

-- an amendment (T -1 waiting, 0 approved, 2 overruled, 5 set aside; R 2 cancelled) with the amended DataSet as a DiffGram,
-- and one ChangeDet row a changed field
CREATE TABLE ChangeMast (
    ChangeMastId citext PRIMARY KEY, BillNo citext, FactTable citext, FactPkeyName citext, FactId citext, ChangeMetaId citext,
    FactEdt timestamp, FactRowver bytea, XmlDS text, SystemId citext, SystemName citext, UN citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE ChangeDet (
    ChangeDetId citext PRIMARY KEY, ChangeMastId citext, Tbl citext, TblPrimary citext, Fld citext, Old citext, New citext,
    ChangeMetaDetId citext, LocId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- marks the amendment state of a fact row in its SlNo (-1 waiting for approval, 0 none); the number of rows marked
CREATE FUNCTION FillChangeState(TblName text, KeyFieldName text, PkeyValue text, pSlNo smallint) RETURNS integer
LANGUAGE plpgsql AS $$
DECLARE n integer;
BEGIN
    EXECUTE format('UPDATE %I SET SlNo = $1 WHERE %I = $2', lower(TblName), lower(KeyFieldName)) USING pSlNo, PkeyValue;
    GET DIAGNOSTICS n = ROW_COUNT;
    RETURN n;
END $$;

-- interop data export: a map (IntExportMast) and its columns in order (IntExportDet)
CREATE TABLE IntExportMast (
    IntExportMastId citext PRIMARY KEY, Name citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE IntExportDet (
    IntExportDetId citext PRIMARY KEY, IntExportMastId citext, ColName citext, ColCaption citext, ColOrder integer,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- the DataSet classes of each software's modules (SoftwareId NULL: every software)
CREATE TABLE SoftwareModule (
    SoftwareModuleId citext PRIMARY KEY, RefDsClassName citext, SoftwareId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- FieldList, the database's own catalogue of columns: db/05_config.sql
