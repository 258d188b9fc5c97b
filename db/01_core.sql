-- The product's database: the tables, functions and procedures that the save and load path itself uses.
-- PostgreSQL dialect (the SQL Server stand-in); text columns are citext, compared without case as on SQL Server.
SET datestyle = 'ISO, MDY';
ALTER DATABASE backend SET datestyle = 'ISO, MDY';

CREATE TABLE Company (
    CompanyId citext PRIMARY KEY, CompanyName citext, SoftwareId citext, AisCustomerId citext,
    LastLogDt timestamp, SendTno citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
INSERT INTO Company (CompanyId, CompanyName, SoftwareId, AisCustomerId, SendTno, R, T) VALUES ('#COMPANY', 'Back end', 'B', '1', '', 0, 0);

-- the log row of every saved entry
CREATE TABLE LogMast (
    LogMastId citext PRIMARY KEY, FactTableId citext, FactTblName citext, LogDesc citext, AuthDeviceId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- the copy of an entry as it was before a modification or deletion
CREATE TABLE BackLog (
    BackLogId citext PRIMARY KEY, FactId citext, FactTblName citext, xmlDs text, LogDesc citext, LogFlag smallint DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- the queues of entries to send to the head office, and the sync bookkeeping
CREATE TABLE DataForHO (
    DataForHoId citext PRIMARY KEY, FactTableId citext, FactTable citext, FactCode citext, IsNewData citext,
    FactEdt timestamp, ByteData bytea, SeqNo citext, IsSync smallint NOT NULL DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, PhId citext, EDT timestamp, TNo citext, LocId citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE DataPForHO (LIKE DataForHO INCLUDING DEFAULTS);
ALTER TABLE DataPForHO RENAME COLUMN DataForHoId TO DataPForHoId;
ALTER TABLE DataPForHO ADD PRIMARY KEY (DataPForHoId);
CREATE TABLE SyncMast (
    SyncMastId citext PRIMARY KEY, TDt timestamp, EDt timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);

-- locations and sections (AcActId '#HOAC' marks the head office)
CREATE TABLE LocSec (
    LocSecId citext PRIMARY KEY, Name citext, MailName citext, AcActId citext, IsLoc smallint DEFAULT 1,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- configuration values: the master's default, a rule set's value, a user's value
CREATE TABLE ConfigMast (
    ConfigMastID citext PRIMARY KEY, ConfigName citext, ValueType citext, NumValue numeric(18,4), CharValue citext,
    CharSubValue citext, DtValue timestamp, AnyValue citext, ErrorMessage citext, ParentID citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE UserConfig (
    UserConfigID citext PRIMARY KEY, ConfigMastID citext, ValueType citext, NumValue numeric(18,4), CharValue citext,
    CharSubValue citext, DtValue timestamp, AnyValue citext, ParentID citext, AppUserID citext, RuleSetID citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AppUser (
    AppUserID citext PRIMARY KEY, AppUserName citext, RuleSetID citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- #CM644: copy the back log of every modification to the head office queue (0 = no)
INSERT INTO ConfigMast (ConfigMastID, ConfigName, ValueType, NumValue) VALUES ('#CM644', 'Show data flow', 'N', 0);

-- the server's clock, in UTC
CREATE FUNCTION GetEntryDT() RETURNS timestamp LANGUAGE sql AS $$ SELECT (clock_timestamp() AT TIME ZONE 'UTC')::timestamp(3) $$;

-- a new transaction number: 'A', year, day of year and time of day, rising with the clock
CREATE SEQUENCE TranNoSeq;
CREATE FUNCTION GetTranNo(OUT newnoC varchar(100)) LANGUAGE sql AS $$
    SELECT 'A' || to_char(clock_timestamp(), 'YYDDDHH24MISSUS') || lpad((nextval('TranNoSeq') % 1000)::text, 3, '0') $$;

-- the last numbers given out, one row a table
CREATE TABLE Control (
    ControlID citext PRIMARY KEY, TableName citext UNIQUE, LastNo numeric(18,0) NOT NULL DEFAULT 0,
    LastSeqNo numeric(18,0) NOT NULL DEFAULT 0, TblPrefix citext NOT NULL DEFAULT '', ImpCode citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, CDT timestamp DEFAULT localtimestamp);

CREATE FUNCTION NextControlNo(tblName text, sequence boolean) RETURNS Control LANGUAGE plpgsql AS $$
DECLARE c Control;
BEGIN
    INSERT INTO Control (ControlID, TableName, TblPrefix) VALUES (tblName, tblName, '#' || upper(left(tblName, 3)))
        ON CONFLICT (ControlID) DO NOTHING;
    UPDATE Control SET LastNo = LastNo + CASE WHEN sequence THEN 0 ELSE 1 END,
                       LastSeqNo = LastSeqNo + CASE WHEN sequence THEN 1 ELSE 0 END
        WHERE ControlID = tblName RETURNING * INTO c;
    RETURN c;
END $$;
CREATE FUNCTION GetNewPrimaryID(tblName text, OUT returnId varchar(100)) LANGUAGE sql AS $$
    SELECT (c.TblPrefix || c.LastNo)::varchar FROM NextControlNo(tblName, false) c $$;
CREATE FUNCTION GetNewPrimaryIDSmall(tblName text, OUT returnId varchar(100)) LANGUAGE sql AS $$
    SELECT c.LastNo::varchar FROM NextControlNo(tblName, false) c $$;
CREATE FUNCTION GetNewSequenceID(tblName text, OUT returnId varchar(100)) LANGUAGE sql AS $$
    SELECT c.LastSeqNo::varchar FROM NextControlNo(tblName, true) c $$;

-- sets each table's last number to at least the highest number its ids carry
CREATE FUNCTION RecreateControl() RETURNS void LANGUAGE plpgsql AS $$
DECLARE c Control; highest numeric;
BEGIN
    FOR c IN SELECT * FROM Control LOOP
        IF to_regclass(c.TableName) IS NOT NULL THEN
            EXECUTE format('SELECT max(substring(%I::text FROM ''(\d+)$'')::numeric) FROM %I WHERE %I::text LIKE %L',
                           lower(c.TableName) || 'id', lower(c.TableName), lower(c.TableName) || 'id', c.TblPrefix || '%') INTO highest;
            UPDATE Control SET LastNo = greatest(LastNo, coalesce(highest, 0)) WHERE ControlID = c.ControlID;
        END IF;
    END LOOP;
END $$;
