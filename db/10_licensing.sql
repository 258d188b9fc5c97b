SET check_function_bodies = off;
-- Licensing, registration, maintenance and helpers: SoftRegDB, AmcRenewalDB, RegFormDB, CompanyDB (licence,
-- registration and version fields), DALHelper, MaintenanceDB, TestDB.

-- the licence, registration and version fields of the Company row. None is filled here: no licence is issued.
-- AuthorisedPC, the list of authorised machines, starts empty (the code appends ','+mac and casts it to string).
ALTER TABLE Company ADD COLUMN IF NOT EXISTS Pcode citext, ADD COLUMN IF NOT EXISTS ProductRegCode citext,
    ADD COLUMN IF NOT EXISTS SoftRegBigInt bigint, ADD COLUMN IF NOT EXISTS AuthorisedPC citext DEFAULT '',
    ADD COLUMN IF NOT EXISTS UserLmt integer, ADD COLUMN IF NOT EXISTS ADDOn integer, ADD COLUMN IF NOT EXISTS SupportTeamId citext,
    ADD COLUMN IF NOT EXISTS MajorVer citext, ADD COLUMN IF NOT EXISTS ScriptVer citext,
    ADD COLUMN IF NOT EXISTS VersionDt timestamp, ADD COLUMN IF NOT EXISTS OldVersionDt timestamp,
    ADD COLUMN IF NOT EXISTS DLLVersionDt timestamp, ADD COLUMN IF NOT EXISTS RptVersionDt timestamp;

-- SQL Server's rowversion: a number, unique in the database, that changes whenever the row is written
CREATE SEQUENCE RowVersionSeq;
CREATE FUNCTION SetRowVer() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
    NEW.RowVer := nextval('RowVersionSeq');
    RETURN NEW;
END $$;

-- registrations and trials of the software; a registration counts only while its RowVer is Company.SoftRegBigInt
CREATE TABLE SoftReg (
    SoftRegId citext PRIMARY KEY, AisCustId citext, OrderId citext, RegDt timestamp, RegName citext, TrialStartDt timestamp,
    EncKeyFld citext, EncKeyVal citext, LocId citext, RowVer bigint,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);
CREATE TRIGGER SoftRegRowVer BEFORE INSERT OR UPDATE ON SoftReg FOR EACH ROW EXECUTE FUNCTION SetRowVer();

-- the client devices registered for a customer (R = 2: unregistered)
CREATE TABLE AuthDevice (
    AuthDeviceId citext PRIMARY KEY, AisCustId citext, BranchId citext, SysName citext, MacId citext, SoftwareId citext,
    AppPath citext, UN citext, UID citext, OSVer citext, ActRequestId citext, Remarks citext, Name citext,
    IsAuthDevice smallint NOT NULL DEFAULT 0, MajorVerSyncDt timestamp, MinorVerSyncDt timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- the customers of a hosting server and the connection string of each one's database
CREATE TABLE AisCust (
    AisCustId citext PRIMARY KEY, Name citext, ConStr citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);

-- the scheduled jobs and their state
CREATE TABLE ScheduleMast (
    ScheduleMastId citext PRIMARY KEY, Name citext, Status citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);

-- shared with 05_config.sql: the SMS / mail sender and its last run; the data-send file path (#CM763)
ALTER TABLE SMSMast ADD COLUMN IF NOT EXISTS lastexdt timestamp;
ALTER TABLE SMSMast ADD COLUMN IF NOT EXISTS LastExDt timestamp;
INSERT INTO ConfigMast (ConfigMastID, ConfigName, ValueType, CharValue, AnyValue) VALUES ('#CM763', 'Data send file path', 'C', '', '')
    ON CONFLICT (ConfigMastID) DO NOTHING;

-- BillMast, ChangeMeta, ChangeMetaDet, RepXLayout and the masters, vouchers, stock movements and summaries
-- that maintenance rebuilds from are in db/03_shared.sql

-- the year (April to March) a date's financial year starts in

-- indexes rebuilt and statistics renewed, table by table
CREATE FUNCTION ReorganizeAndSetIndex() RETURNS void LANGUAGE plpgsql AS $$
DECLARE tbl text;
BEGIN
    FOR tbl IN SELECT tablename FROM pg_tables WHERE schemaname = 'public' LOOP
        EXECUTE format('REINDEX TABLE %I', tbl);
        EXECUTE format('ANALYZE %I', tbl);
    END LOOP;
END $$;

-- the current physical stock of each batch (item reference) at each location and section, from the stock movements
CREATE FUNCTION sp_Rebuild_CurItem() RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM Trig_CurItem;
    INSERT INTO Trig_CurItem (ItRefMastId, ItMastId, LocId, SecId, PhyBalQty)
        SELECT ItRefMastId, ItMastId, LocId, SecId, coalesce(sum(PhyPurchQty), 0) - coalesce(sum(PhySalesQty), 0)
        FROM ItRefDet WHERE R = 0 AND T = 0 AND WorkId = '#T' GROUP BY ItRefMastId, ItMastId, LocId, SecId;
END $$;

-- the day-wise stock of each item, then the current stock of each batch
CREATE FUNCTION RebuildInventory() RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM Trig_DayItem;
    INSERT INTO Trig_DayItem (ItMastId, LocId, SecId, RackId, StockBookId, Dt, PurchQty, SalesQty, PhyPurchQty, PhySalesQty)
        SELECT ItMastId, LocId, SecId, RackId, StockBookId, date_trunc('day', Dt),
               coalesce(sum(PurchQty), 0), coalesce(sum(SalesQty), 0), coalesce(sum(PhyPurchQty), 0), coalesce(sum(PhySalesQty), 0)
        FROM ItRefDet WHERE R = 0 AND T = 0 GROUP BY ItMastId, LocId, SecId, RackId, StockBookId, date_trunc('day', Dt);
    PERFORM sp_Rebuild_CurItem();
END $$;
-- the stock summaries follow every change of the movements, as the product's triggers keep them
CREATE FUNCTION KeepInventory() RETURNS trigger LANGUAGE plpgsql AS $$ BEGIN PERFORM RebuildInventory(); RETURN NULL; END $$;
CREATE TRIGGER ItRefDetInventory AFTER INSERT OR UPDATE OR DELETE ON ItRefDet FOR EACH STATEMENT EXECUTE FUNCTION KeepInventory();

-- the day-wise and year-wise account totals, from the vouchers
CREATE FUNCTION RebuildVoucher() RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM Trig_DayAc;
    INSERT INTO Trig_DayAc (AcMastId, AcHeadId, LocId, SecId, Dt, Dr, Cr)
        SELECT AcMastId, AcHeadId, LocId, SecId, date_trunc('day', Dt), coalesce(sum(Dr), 0), coalesce(sum(Cr), 0)
        FROM Voucher WHERE R = 0 AND T = 0 GROUP BY AcMastId, AcHeadId, LocId, SecId, date_trunc('day', Dt);
    DELETE FROM Trig_CurAc;
    INSERT INTO Trig_CurAc (AcMastId, AcHeadId, LocId, SecId, YearStartYr, Dr, Cr, LastEdt)
        SELECT AcMastId, AcHeadId, LocId, SecId, FinYear(Dt), coalesce(sum(Dr), 0), coalesce(sum(Cr), 0), max(EDT)
        FROM Voucher WHERE R = 0 AND T = 0 GROUP BY AcMastId, AcHeadId, LocId, SecId, FinYear(Dt);
    DELETE FROM Trig_CurSubAc;
    INSERT INTO Trig_CurSubAc (AcMastId, AcHeadId, AcSubId, LocId, SecId, YearStartYr, Dr, Cr)
        SELECT AcMastId, AcHeadId, AcSubId, LocId, SecId, FinYear(Dt), coalesce(sum(Dr), 0), coalesce(sum(Cr), 0)
        FROM Voucher WHERE R = 0 AND T = 0 AND coalesce(AcSubId, '') <> ''
        GROUP BY AcMastId, AcHeadId, AcSubId, LocId, SecId, FinYear(Dt);
END $$;
-- the account summaries follow every change of the vouchers, as the product's triggers keep them
CREATE FUNCTION KeepAccounts() RETURNS trigger LANGUAGE plpgsql AS $$ BEGIN PERFORM RebuildVoucher(); RETURN NULL; END $$;
CREATE TRIGGER VoucherAccounts AFTER INSERT OR UPDATE OR DELETE ON Voucher FOR EACH STATEMENT EXECUTE FUNCTION KeepAccounts();

-- the account tree: for each account its own row and one for each of its ancestors (AcTreeRows)
CREATE FUNCTION GenerateAcTree() RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM AcList;
    INSERT INTO AcList (AcListId, AcMastId, AcParentId, SlNo, R, T, EDT, TNo, LocId)
        SELECT GetNewPrimaryID('AcList'), a.AcMastId, t.ParentId, t.Lvl, 0, 0, a.EDT, a.TNo, a.LocId
        FROM AcMast a CROSS JOIN LATERAL AcTreeRows(a.AcMastId) t WHERE a.R = 0;
END $$;

-- every tree: the accounts' and the general masters' (AllMast)
CREATE FUNCTION GenerateAllTree() RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    PERFORM GenerateAcTree();
    DELETE FROM AllList;
    INSERT INTO AllList (AllListId, AllMastId, AllParentId, SlNo, R, T, EDT, TNo, LocId)
        WITH RECURSIVE up (AllMastId, AllParentId, SlNo, EDT, TNo, LocId) AS (
            SELECT AllMastId, AllParentId, 1, EDT, TNo, LocId FROM AllMast WHERE R = 0
            UNION ALL
            SELECT up.AllMastId, p.AllParentId, up.SlNo + 1, up.EDT, up.TNo, up.LocId
            FROM up JOIN AllMast p ON p.AllMastId = up.AllParentId AND p.R = 0
            WHERE coalesce(p.AllParentId, '') <> '' AND up.SlNo < 100)
        SELECT GetNewPrimaryID('AllList'), AllMastId, AllParentId, SlNo, 0, 0, EDT, TNo, LocId FROM up;
END $$;

-- puts what the database keeps besides the entries back in step with them: the last numbers, the trees, the totals
CREATE FUNCTION RepaireDB() RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    PERFORM RecreateControl();
    PERFORM GenerateAllTree();
    PERFORM RebuildVoucher();
    PERFORM RebuildInventory();
END $$;

-- removes for good the rows that were deleted (R = 5) from every table that keeps them (R, T and CDT)
CREATE FUNCTION deletDeletedRecords() RETURNS void LANGUAGE plpgsql AS $$
DECLARE tbl text;
BEGIN
    FOR tbl IN SELECT c.table_name FROM information_schema.columns c
               JOIN information_schema.tables t ON t.table_schema = c.table_schema AND t.table_name = c.table_name
               WHERE c.table_schema = 'public' AND t.table_type = 'BASE TABLE' AND c.column_name IN ('r', 't', 'cdt')
               GROUP BY c.table_name HAVING count(*) = 3 LOOP
        EXECUTE format('DELETE FROM %I WHERE R = 5', tbl);
    END LOOP;
END $$;
