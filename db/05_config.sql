-- Configuration, metadata, generic masters and numbering: the tables, views, functions and procedures of
-- ConfigMastDB, ConfigCatDB, ConfigRuleDB, UserConfigDB, MetaDB, MetacolDB, TableReportDB, DACommand,
-- CheckAliasNameDB, AllmastDB, AllmastGroupDB, PLCodeMastDB, PrdSlabTrDB, CalcTmpDB, ElementDB, ElementAcDB,
-- DocTrTypeDB, NarrationMastDB, NoMaskDB, NomastDB, SubOrgNoHelperDB and LinkListDB.
SET check_function_bodies = off;

-- ===================== configuration =====================

-- the configuration master: its default value, kind, category and the products (SoftwareIdList 'B,C,') it serves
ALTER TABLE ConfigMast
    ADD COLUMN IF NOT EXISTS Remark citext, ADD COLUMN IF NOT EXISTS Inbuilt smallint DEFAULT 0,
    ADD COLUMN IF NOT EXISTS ConfigCategoryId citext, ADD COLUMN IF NOT EXISTS IsRisk smallint DEFAULT 0,
    ADD COLUMN IF NOT EXISTS Type smallint DEFAULT 2, ADD COLUMN IF NOT EXISTS ConfigType citext,
    ADD COLUMN IF NOT EXISTS ConfigKind citext, ADD COLUMN IF NOT EXISTS RuleSetID citext,
    ADD COLUMN IF NOT EXISTS ConfigNo integer, ADD COLUMN IF NOT EXISTS SoftwareIdList citext,
    ADD COLUMN IF NOT EXISTS mid citext, ADD COLUMN IF NOT EXISTS LocId citext,
    ADD COLUMN IF NOT EXISTS uid citext, ADD COLUMN IF NOT EXISTS BID citext;

-- a value of a configuration for a user, a rule set, an account (head, act or super group), a location,
-- a section, from a date (ConfigDt); a NULL key means "any"
ALTER TABLE UserConfig
    ADD COLUMN IF NOT EXISTS AcMastID citext, ADD COLUMN IF NOT EXISTS AcActID citext,
    ADD COLUMN IF NOT EXISTS AcSuperID citext, ADD COLUMN IF NOT EXISTS ConfigLocID citext,
    ADD COLUMN IF NOT EXISTS ConfigSecId citext, ADD COLUMN IF NOT EXISTS ConfigDt timestamp,
    ADD COLUMN IF NOT EXISTS ConfigKindFieldName citext, ADD COLUMN IF NOT EXISTS ConfigKindFieldValue citext;

-- the values a branch keeps for itself, and the branch's own defaults
CREATE TABLE UserConfigForBranch (
    UserConfigForBranchID citext PRIMARY KEY, ConfigMastID citext, LocID citext, AppUserID citext,
    AcMastID citext, AcActID citext, AcSuperID citext, ValueType citext, NumValue numeric(18,4),
    CharValue citext, CharSubValue citext, DtValue timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE ConfigMastForBranch (
    ConfigMastForBranchID citext PRIMARY KEY, ConfigMastID citext, LocID citext, ValueType citext,
    NumValue numeric(18,4), CharValue citext, DtValue timestamp,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- the options of a configuration (a code and its value)
CREATE TABLE ConfigSub (
    ConfigSubId citext PRIMARY KEY, ConfigMastID citext, ConfigCode citext, AnyValue citext, PrintOrder integer,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

CREATE TABLE ConfigCategory (
    ConfigCategoryId citext PRIMARY KEY, Name citext, Type smallint DEFAULT 2, ParentId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- rule sets: a named set of configuration values (UserConfig.RuleSetID) that users (AppUser.RuleSetID) follow
CREATE TABLE ConfigDet (
    ConfigDetID citext PRIMARY KEY, ConfigMastID citext, Name citext, ValueType citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE FeatureRole (
    FeatureRoleID citext PRIMARY KEY, RuleSetId citext, MastRuleSetId citext, FeatureName citext, IsAllow smallint DEFAULT 1,
    SoftwareIdList citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- SMS / mail jobs and the last entry each one sent
CREATE TABLE SMSMast (
    SMSMastID citext PRIMARY KEY, Name citext, InnerLEDt timestamp, InnerLTNo citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- The value of a configuration for the given keys. Of the UserConfig rows whose keys are either empty or equal to
-- the given ones (the rule set is the user's or the given one; ConfigDt on or before @dt), the one that names the
-- most important keys wins, in the order LocID, SecID, AcMastId, AcActID, AcSuperID, RuleSetID, AppUserID, then
-- the latest ConfigDt; else the branch's default (ConfigMastForBranch), else the master's value.
CREATE FUNCTION GetConfigValue(pConfigMastid text, pLocId text, pAcMastId text, pAppUserID text, pAcActId text,
                               pAcSuperID text, pSecID text, prolemastid text, pdt timestamp)
    RETURNS TABLE (ConfigMastID citext, ValueType citext, NumValue numeric, DtValue timestamp, CharValue citext,
                   CharSubValue citext, AnyValue citext, Source text)
    LANGUAGE sql STABLE AS $$
    WITH userRule AS (SELECT a.RuleSetID FROM AppUser a WHERE a.AppUserID = pAppUserID AND a.R = 0 AND a.T = 0),
    candidates AS (
        SELECT u.ConfigMastID, u.ValueType, u.NumValue, u.DtValue, u.CharValue, u.CharSubValue, u.AnyValue, 'UserConfig' AS Source,
               0 AS level, (u.ConfigLocID IS NOT NULL) AS k1, (u.ConfigSecId IS NOT NULL) AS k2, (u.AcMastID IS NOT NULL) AS k3,
               (u.AcActID IS NOT NULL) AS k4, (u.AcSuperID IS NOT NULL) AS k5, (u.RuleSetID IS NOT NULL) AS k6,
               (u.AppUserID IS NOT NULL) AS k7, u.ConfigDt
        FROM UserConfig u
        WHERE u.ConfigMastID = pConfigMastid AND u.R = 0 AND u.T = 0
          AND (u.ConfigLocID IS NULL OR u.ConfigLocID = pLocId)
          AND (u.ConfigSecId IS NULL OR u.ConfigSecId = pSecID)
          AND (u.AcMastID IS NULL OR u.AcMastID = pAcMastId)
          AND (u.AcActID IS NULL OR u.AcActID = pAcActId)
          AND (u.AcSuperID IS NULL OR u.AcSuperID = pAcSuperID)
          AND (u.RuleSetID IS NULL OR u.RuleSetID = prolemastid OR u.RuleSetID IN (SELECT RuleSetID FROM userRule))
          AND (u.AppUserID IS NULL OR u.AppUserID = pAppUserID)
          AND (u.ConfigDt IS NULL OR u.ConfigDt <= coalesce(pdt, localtimestamp))
        UNION ALL
        SELECT b.ConfigMastID, b.ValueType, b.NumValue, b.DtValue, b.CharValue, NULL, NULL, 'ConfigMastForBranch',
               1, false, false, false, false, false, false, false, NULL
        FROM ConfigMastForBranch b WHERE b.ConfigMastID = pConfigMastid AND b.LocID = pLocId AND b.R = 0 AND b.T = 0
        UNION ALL
        SELECT m.ConfigMastID, m.ValueType, m.NumValue, m.DtValue, m.CharValue, m.CharSubValue, m.AnyValue, 'ConfigMast',
               2, false, false, false, false, false, false, false, NULL
        FROM ConfigMast m WHERE m.ConfigMastID = pConfigMastid AND m.R = 0)
    SELECT c.ConfigMastID, c.ValueType, coalesce(c.NumValue, 0), c.DtValue, c.CharValue, c.CharSubValue, c.AnyValue, c.Source
    FROM candidates c
    ORDER BY c.level, c.k1 DESC, c.k2 DESC, c.k3 DESC, c.k4 DESC, c.k5 DESC, c.k6 DESC, c.k7 DESC, c.ConfigDt DESC NULLS LAST
    LIMIT 1 $$;

-- Every configuration (or the one asked for; inbuilt ones only when @inBuilt says so) with the rule set's value
-- where the rule set has one, else the master's value.
CREATE FUNCTION GetConfigAll(pruleSetId text, pconfigMastId text, pinBuilt integer)
    RETURNS TABLE (ConfigMastID citext, ConfigName citext, ConfigType citext, ConfigNo integer, ValueType citext,
                   NumValue numeric, CharValue citext, CharSubValue citext, DtValue timestamp, AnyValue citext,
                   UserConfigID citext, RuleSetID citext, IsDefault integer)
    LANGUAGE sql STABLE AS $$
    SELECT m.ConfigMastID, m.ConfigName, m.ConfigType, m.ConfigNo, coalesce(u.ValueType, m.ValueType),
           CASE WHEN u.UserConfigID IS NULL THEN m.NumValue ELSE u.NumValue END,
           CASE WHEN u.UserConfigID IS NULL THEN m.CharValue ELSE u.CharValue END,
           CASE WHEN u.UserConfigID IS NULL THEN m.CharSubValue ELSE u.CharSubValue END,
           CASE WHEN u.UserConfigID IS NULL THEN m.DtValue ELSE u.DtValue END,
           CASE WHEN u.UserConfigID IS NULL THEN m.AnyValue ELSE u.AnyValue END,
           u.UserConfigID, pruleSetId::citext, CASE WHEN u.UserConfigID IS NULL THEN 1 ELSE 0 END
    FROM ConfigMast m
    LEFT JOIN LATERAL (SELECT * FROM UserConfig x
                       WHERE x.ConfigMastID = m.ConfigMastID AND x.RuleSetID = pruleSetId AND x.AppUserID IS NULL
                         AND x.R = 0 AND x.T = 0
                       ORDER BY x.EDT DESC NULLS LAST LIMIT 1) u ON true
    WHERE m.R = 0 AND m.T = 0 AND coalesce(m.Type, 2) = 2
      AND (pconfigMastId IS NULL OR m.ConfigMastID = pconfigMastId)
      AND (pinBuilt IS NULL OR m.Inbuilt = pinBuilt)
    ORDER BY m.ConfigNo, m.ConfigName $$;

-- ===================== pick-list codes =====================

-- type 1: an entity (a list) or a parent; type 2: a code of the list PLEntityId (IntCode or StrCode, its name)
-- the lists the configuration screens name: yes/no, value types, response types (what a breach of a rule does)
INSERT INTO PLCodeMast (PLCodeMastId, PLCodeName, PLEntityId, Type, IntCode, StrCode) VALUES
    ('#YESNO', 'Yes / No', '#YESNO', 1, NULL, NULL),
    ('#YESNO0', 'No', '#YESNO', 2, 0, 'N'), ('#YESNO1', 'Yes', '#YESNO', 2, 1, 'Y'),
    ('#VALUETYPE', 'Value type', '#VALUETYPE', 1, NULL, NULL),
    ('#VALUETYPEN', 'Numeric', '#VALUETYPE', 2, 1, 'N'), ('#VALUETYPES', 'String', '#VALUETYPE', 2, 2, 'S'),
    ('#VALUETYPED', 'Date', '#VALUETYPE', 2, 3, 'D'),
    ('#RESPONSETYPE', 'Response type', '#RESPONSETYPE', 1, NULL, NULL),
    ('#RESPONSETYPE0', 'Ignore', '#RESPONSETYPE', 2, 0, NULL), ('#RESPONSETYPE1', 'Warn', '#RESPONSETYPE', 2, 1, NULL),
    ('#RESPONSETYPE2', 'Stop', '#RESPONSETYPE', 2, 2, NULL)
    ON CONFLICT (PLCodeMastId) DO NOTHING;

-- ===================== metadata and the generic query builder =====================

-- user-definable tables and fields (MetaField.MataTableID names its table)
CREATE TABLE MetaTable (
    MetaTableID citext PRIMARY KEY, MetaTableName citext, FieldListType citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE MetaField (
    MetaFieldID citext PRIMARY KEY, MataTableID citext, FieldName citext, DisplayName citext, FieldType citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- the captions of the columns of a master (AllMastId)
CREATE TABLE Metacol (
    MetaColId citext PRIMARY KEY, AllMastId citext, FieldName citext, DisplayName citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- generic query builder: tables and their fields, reports and their tables, saved queries (conditions, order)
CREATE TABLE GQTblMast (
    GQTblMastID citext PRIMARY KEY, TableName citext, Alias citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE GQField (
    GQFieldID citext PRIMARY KEY, GQTblMastID citext, FieldName citext, DisplayName citext, Type citext, ControlType citext,
    IsIdField smallint DEFAULT 0, QueryString citext, IsAutoFill smallint DEFAULT 0, GQOperatorID citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE GQRptMast (
    GQRptMastID citext PRIMARY KEY, Name citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE GQRptTbl (
    GQRptTblID citext PRIMARY KEY, GQRptMastID citext, GQTblMastID citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE GQOperator (
    GQOperatorId citext PRIMARY KEY, OperatorSymbol citext, OperatorName citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
INSERT INTO GQOperator (GQOperatorId, OperatorSymbol, OperatorName, SlNo) VALUES
    ('#Opt1', '=', 'Equal to', 1), ('#Opt2', '<>', 'Not equal to', 2), ('#Opt3', '>', 'Greater than', 3),
    ('#Opt4', '<', 'Less than', 4), ('#Opt5', '>=', 'Greater than or equal to', 5), ('#Opt6', '<=', 'Less than or equal to', 6),
    ('#Opt7', 'LIKE', 'Like', 7);
CREATE TABLE GQMast (
    GQMastID citext PRIMARY KEY, Queryfilename citext, GQRptMastID citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE GQDet (
    GQDetID citext PRIMARY KEY, GQMastID citext, QJoin citext, QOpenBracket citext, QFields citext, QOperator citext,
    Qvalue citext, QCloseBracket citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE GQOrderDet (
    GQOrderDetID citext PRIMARY KEY, GQMastID citext, GQFields citext, GQOrderBy citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- the fields a report can use: the fields of the report's tables, each with its table and its qualified name
CREATE FUNCTION GetGQField(pReportId text)
    RETURNS TABLE (GQFieldID citext, GQTblMastID citext, TableName citext, Alias citext, FieldName citext, QField text,
                   DisplayName citext, Type citext, ControlType citext, IsIdField smallint, QueryString citext,
                   IsAutoFill smallint, GQOperatorID citext)
    LANGUAGE sql STABLE AS $$
    SELECT f.GQFieldID, t.GQTblMastID, t.TableName, t.Alias, f.FieldName, coalesce(t.Alias, t.TableName) || '.' || f.FieldName,
           f.DisplayName, f.Type, f.ControlType, f.IsIdField, f.QueryString, f.IsAutoFill, f.GQOperatorID
    FROM GQRptTbl r
    JOIN GQTblMast t ON t.GQTblMastID = r.GQTblMastID AND t.R = 0 AND t.T = 0
    JOIN GQField f ON f.GQTblMastID = t.GQTblMastID AND f.R = 0 AND f.T = 0
    WHERE r.GQRptMastID = pReportId AND r.R = 0 AND r.T = 0
    ORDER BY r.SlNo, f.SlNo, f.DisplayName $$;

-- the columns of the database's tables and views (tbltype as sysobjects.xtype: U table, V view, S system),
-- with their description
CREATE VIEW fieldlist AS
    SELECT a.attname::citext AS Name, c.relname::citext AS tblname,
           (CASE WHEN n.nspname IN ('pg_catalog', 'information_schema') THEN 'S' WHEN c.relkind = 'v' THEN 'V' ELSE 'U' END)::citext AS tbltype,
           format_type(a.atttypid, a.atttypmod)::citext AS FieldType, a.attnum AS ColOrder,
           col_description(c.oid, a.attnum)::citext AS FldDesc, a.attnum AS FldOrder
    FROM pg_attribute a
    JOIN pg_class c ON c.oid = a.attrelid AND c.relkind IN ('r', 'v')
    JOIN pg_namespace n ON n.oid = c.relnamespace AND n.nspname NOT LIKE 'pg_toast%'
    WHERE a.attnum > 0 AND NOT a.attisdropped;

-- a field of a table that refers to (is an alias of) a field of another table
CREATE TABLE frnkeyref (
    frnkeyRefId citext PRIMARY KEY, TblName citext, ForeignKey citext, OriginalTbl citext, originalfield citext, locid citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- ===================== the generic master =====================

-- type 1 groups and type 2 items of every kind (EntityId); AllParentId is the group above
-- every ancestor of a master (SlNo 1 the parent, 2 the grandparent ...)
-- the kinds of generic masters (EntityType: the form that keeps them) and their acts
-- voucher types that need a right (IsSelectedRight 1) and the locations / sections that have it ('#ALL' any)
CREATE TABLE BillTypeSet (
    BillTypeSetId citext PRIMARY KEY, AllmastID citext, IsSelectedRight smallint DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE BillRight (
    BillRightId citext PRIMARY KEY, AllmastId citext, BillLocId citext, BillSecId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- self-help-group centres and circles (the animator is a sub-account)
CREATE TABLE ShgCentre (
    ShgCentreId citext PRIMARY KEY, Name citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE ShgCircle (
    ShgCircleID citext PRIMARY KEY, Code citext, ShgCentreId citext, AnimatorAcSubId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- ===================== period and amount slabs, calculation templates =====================

-- a slab table from a date (Dt) of a slab type (an AllMast item); a period slab counts IntwlPrdType units
-- ('D' days, 'M' months, 'Y' years)
CREATE TABLE PrdSlabTr (
    PrdSlabTrId citext PRIMARY KEY, Dt timestamp, Name citext, PrdSlabTypeId citext, GQOperatorID citext,
    FLimit numeric(18,4), TLimit numeric(18,4), IntwlPrd integer, IntwlPrdType citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
-- a slab: from FAmount to TAmount (each bound in the slab when its Include is 1; no TAmount: no upper bound),
-- with its rates (Provision1, Provision2)
CREATE TABLE PrdSlabTrDet (
    PrdSlabTrDetId citext PRIMARY KEY, PrdSlabTrId citext, Name citext, PrintOrder integer,
    FAmount numeric(18,4), FInclude smallint DEFAULT 1, TAmount numeric(18,4), TInclude smallint DEFAULT 0,
    Provision1 numeric(18,4), Provision2 numeric(18,4), PrdSlSubType citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- the slabs with the name of their sub-type (an AllMast item)
CREATE VIEW PrdSlabTrDetALL AS
    SELECT d.PrdSlabTrDetId, d.PrdSlabTrId, d.Name, d.PrintOrder, d.FAmount, d.FInclude, d.TAmount, d.TInclude,
           d.Provision1, d.Provision2, d.PrdSlSubType, a.Name AS PrdSlSubTypeName, d.R, d.T
    FROM PrdSlabTrDet d LEFT JOIN AllMast a ON a.AllMastId = d.PrdSlSubType
    WHERE d.R = 0 AND d.T = 0;

-- the slabs of a slab table that hold the value
CREATE FUNCTION SlabsHolding(pPrdSlabTrId text, pValue numeric)
    RETURNS TABLE (PrdSlabTrDetId citext, PrdSlabTrId citext, Name citext, PrintOrder integer, FAmount numeric,
                   FInclude smallint, TAmount numeric, TInclude smallint, Provision1 numeric, Provision2 numeric,
                   IntRate numeric, SlabValue numeric)
    LANGUAGE sql STABLE AS $$
    SELECT d.PrdSlabTrDetId, d.PrdSlabTrId, d.Name, d.PrintOrder, d.FAmount, d.FInclude, d.TAmount, d.TInclude,
           d.Provision1, d.Provision2, d.Provision1, pValue
    FROM PrdSlabTrDet d
    WHERE d.PrdSlabTrId = pPrdSlabTrId AND d.R = 0 AND d.T = 0
      AND (d.FAmount IS NULL OR pValue > d.FAmount OR (d.FInclude = 1 AND pValue = d.FAmount))
      AND (d.TAmount IS NULL OR pValue < d.TAmount OR (d.TInclude = 1 AND pValue = d.TAmount))
    ORDER BY d.PrintOrder $$;

-- the period slab of the time from @fdt to @Tdt, counted in whole units of the slab table
CREATE FUNCTION GetPrdSlabTrDet(pprdslabtrid text, pfdt timestamp, pTdt timestamp)
    RETURNS TABLE (PrdSlabTrDetId citext, PrdSlabTrId citext, Name citext, PrintOrder integer, FAmount numeric,
                   FInclude smallint, TAmount numeric, TInclude smallint, Provision1 numeric, Provision2 numeric,
                   IntRate numeric, Period numeric)
    LANGUAGE sql STABLE AS $$
    SELECT s.* FROM PrdSlabTr p,
        LATERAL (SELECT CASE upper(coalesce(p.IntwlPrdType, 'D'))
                     WHEN 'Y' THEN extract(year FROM age(pTdt::date, pfdt::date))
                     WHEN 'M' THEN extract(year FROM age(pTdt::date, pfdt::date)) * 12 + extract(month FROM age(pTdt::date, pfdt::date))
                     ELSE (pTdt::date - pfdt::date) END AS units) u,
        LATERAL SlabsHolding(p.PrdSlabTrId, u.units) s
    WHERE p.PrdSlabTrId = pprdslabtrid $$;

-- the amount slab that holds @Amt
CREATE FUNCTION GetAmtSlabTrDet(pprdslabtrid text, pAmt numeric)
    RETURNS TABLE (PrdSlabTrDetId citext, PrdSlabTrId citext, Name citext, PrintOrder integer, FAmount numeric,
                   FInclude smallint, TAmount numeric, TInclude smallint, Provision1 numeric, Provision2 numeric,
                   IntRate numeric, Amount numeric)
    LANGUAGE sql STABLE AS $$ SELECT * FROM SlabsHolding(pprdslabtrid, pAmt) $$;

-- a calculation template and its lines (a rate, an amount or a slab table, and the account it posts to)
CREATE TABLE CalcTmpM (
    CalcTmpMId citext PRIMARY KEY, Dt timestamp, TmpName citext, UN citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE CalcTmpD (
    CalcTmpDID citext PRIMARY KEY, CalcTmpMId citext, Calctype citext, PrcntRate numeric(18,4), Amount numeric(18,4),
    PrdSlabTrId citext, AmountType citext, AcmastId citext, PrintOrder integer,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- ===================== elements, document types, narrations =====================

-- cost / charge elements of a bill, and the account an element posts to (VoAcMastID) for an account head, an act
-- or a super group; IsExclude 1: the element does not apply to those accounts
CREATE TABLE Element (
    ElementID citext PRIMARY KEY, ElementName citext, ElementOrd integer DEFAULT 0, ElementType citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
INSERT INTO Element (ElementID, ElementName, ElementOrd, ElementType) VALUES ('#OTHER-CH', 'Other charges', 0, 'C');
CREATE TABLE ElementAc (
    ElementAcId citext PRIMARY KEY, ElementID citext, AcMastID citext, AcActId citext, AcSuperID citext, VoAcMastID citext,
    IsExclude smallint DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- 1 when the element is excluded for the account: the mapping of the account itself, else of its act, else of its
-- super group, decides
CREATE FUNCTION getIsElementexclude(pAcMastId text, pElementId text) RETURNS integer LANGUAGE sql STABLE AS $$
    SELECT coalesce((
        SELECT e.IsExclude FROM ElementAc e LEFT JOIN AcMast a ON a.AcMastId = pAcMastId AND a.R = 0
        WHERE e.ElementID = pElementId AND e.R = 0 AND e.T = 0
          AND (e.AcMastID = pAcMastId OR e.AcActId = a.AcActId OR e.AcSuperID = a.AcSuperId)
        ORDER BY (e.AcMastID = pAcMastId) DESC NULLS LAST, (e.AcActId = a.AcActId) DESC NULLS LAST
        LIMIT 1), 0)::integer $$;

-- document transaction types (type 2; DocEntityId the kind of document) and their number series
CREATE TABLE DocTrType (
    DocTrTypeID citext PRIMARY KEY, Name citext, Pfix citext, NomastId citext, DocEntityId citext, Type smallint DEFAULT 2,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- standard narrations of a location, for a voucher type ('#ALL' every type)
CREATE TABLE NarrationMast (
    NarrationMastID citext PRIMARY KEY, NarrationU citext, VcTypeId citext, UN citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- ===================== numbering =====================

-- number series (NoGenCode: the scope of a counter: S section, L location, LS both, LA location and the
-- additional sequence, DT district and taluk, SF group and federation, N the series only; BrPrefixType 1: the
-- location's and section's prefixes go before the number)
CREATE TABLE NoMast (
    NoMastId citext PRIMARY KEY, Name citext, Abrv citext, SecId citext, NoGenCode citext, NoMastType integer,
    BrPrefixType integer DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
-- the configuration of a series from a date (for a location, or for all when LocId is empty): the period a counter
-- runs (PrdTypeId #NR never reset, #NY financial year, #NF the location's year, #NT month, #ND day), prefix and
-- suffix, NoEntryType 1 manual numbers, ChkDupli 1 refuse a repeated number, EnablePfix 1 a counter per additional
-- prefix, the first number, and how the counter is written (SQFillType 1 zero-filled to SQWidth, a separator
-- before (SQPosition 0) or after (1) it)
CREATE TABLE NoConfig (
    NoConfigId citext PRIMARY KEY, NoMastId citext, Dt timestamp, LocId citext, PrdTypeId citext, Pfix citext, Sfix citext,
    NoEntryType integer DEFAULT 0, ChkDupli integer DEFAULT 0, EnablePfix integer DEFAULT 0,
    StartNo integer DEFAULT 1, SQFillType integer DEFAULT 0, SQWidth integer DEFAULT 0,
    SQSaparator citext, SQPosition integer DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- the counters: one for each configuration, period and scope
CREATE TABLE NoTran (
    NoTranID citext PRIMARY KEY, NoConfigId citext NOT NULL, NoMastId citext, PrdStart timestamp NOT NULL,
    LocId citext NOT NULL DEFAULT '', SecId citext NOT NULL DEFAULT '', DistrictId citext NOT NULL DEFAULT '',
    TalukId citext NOT NULL DEFAULT '', AddSq citext NOT NULL DEFAULT '', LastNo integer NOT NULL DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp,
    CONSTRAINT NoTran_Counter UNIQUE (NoConfigId, PrdStart, LocId, SecId, DistrictId, TalukId, AddSq));

-- number masks: the elements of a written number in their order (NoElementType 1 location prefix, 2 section prefix,
-- 3 account prefix, 4 prefix, 5 number, 6 suffix, 7 district, 8 taluk), each padded to ElementWidth with PrefixChar
CREATE TABLE NoMask (
    NoMaskId citext PRIMARY KEY, Name citext, NoWidth integer, NoGenCode citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE NoMaskDet (
    NoMaskDetID citext PRIMARY KEY, NoMaskID citext, NoElementType integer, NoElementOrd integer, ElementWidth integer DEFAULT 0,
    PrefixChar citext, SqFillType integer DEFAULT 0, Saparator citext, SaparatorPosition integer DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- the mask of a series, or of every series of a type (NoMastId empty)
CREATE TABLE NoMastMask (
    NoMastMaskId citext PRIMARY KEY, NoMaskId citext, NoMastId citext, NoMastType integer,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE VIEW NoMaskDependency AS
    SELECT mm.NoMastId, n.Name, mm.NoMaskId
    FROM NoMastMask mm JOIN NoMast n ON n.NoMastId = mm.NoMastId AND n.R = 0
    WHERE mm.R = 0;
-- the default mask: prefix, number, suffix
INSERT INTO NoMask (NoMaskId, Name, NoWidth) VALUES ('#NOMASK1', 'Prefix Number Suffix', 0);
INSERT INTO NoMaskDet (NoMaskDetID, NoMaskID, NoElementType, NoElementOrd, ElementWidth) VALUES
    ('#NOMASK1-4', '#NOMASK1', 4, 1, 0), ('#NOMASK1-5', '#NOMASK1', 5, 2, 0), ('#NOMASK1-6', '#NOMASK1', 6, 3, 0);

-- the configuration of a series in force on a date (1900-01-01 or none: today) at a location
CREATE FUNCTION NoConfigOn(pNoMastId text, pdate timestamp, pLocId text) RETURNS NoConfig LANGUAGE sql STABLE AS $$
    SELECT c.* FROM NoConfig c JOIN NoMast m ON m.NoMastId = c.NoMastId AND m.R = 0
    WHERE c.NoMastId = pNoMastId AND c.R = 0 AND c.T = 0 AND (c.LocId IS NULL OR c.LocId = '' OR c.LocId = pLocId)
      AND (c.Dt IS NULL OR c.Dt <= CASE WHEN pdate IS NULL OR pdate <= '1900-01-01' THEN localtimestamp ELSE pdate END)
    ORDER BY (c.LocId = pLocId) DESC NULLS LAST, c.Dt DESC NULLS LAST
    LIMIT 1 $$;

CREATE FUNCTION GetNoConfigDetailByNomastid(pNoMastId text, pdate timestamp, pLocID text, pSecID text)
    RETURNS TABLE (NoConfigId citext, prdTypeId citext, pfix citext, sfix citext, noEntryType integer, chkDupli integer,
                   nogencode citext, SQFilltype integer, EnablePfix integer)
    LANGUAGE sql STABLE AS $$
    SELECT c.NoConfigId, c.PrdTypeId, coalesce(c.Pfix, ''), coalesce(c.Sfix, ''), coalesce(c.NoEntryType, 0),
           coalesce(c.ChkDupli, 0), coalesce(m.NoGenCode, ''), coalesce(c.SQFillType, 0), coalesce(c.EnablePfix, 0)
    FROM NoConfigOn(pNoMastId, pdate, pLocID) c JOIN NoMast m ON m.NoMastId = c.NoMastId
    WHERE c.NoConfigId IS NOT NULL $$;

-- the next number of a series: the counter of the configuration in force, of the period that holds the date and of
-- the scope the series counts in, goes up by one (inside the caller's transaction); no configuration: no number
CREATE FUNCTION GetNewNoAddSequence(pNoMastId text, pdate timestamp, pNoLocId text, pNoSecId text, pPhID text,
        pShgDistrictID text, pShgTalukID text, pAddSq text,
        OUT mOutSFix varchar(15), OUT mOutPFix varchar(15), OUT mOutVcno integer, OUT mOutNo varchar(50),
        OUT mNoGenCode varchar(10), OUT mSQPosition integer, OUT mSQSaparator varchar(10), OUT mEnableAddSq integer)
    LANGUAGE plpgsql AS $$
DECLARE
    c NoConfig;
    genCode text;
    d timestamp := CASE WHEN pdate IS NULL OR pdate <= '1900-01-01' THEN localtimestamp ELSE pdate END;
    vPrdStart timestamp;
    vAddSq text := CASE WHEN coalesce(pAddSq, '') = '' THEN '' ELSE pAddSq END;
    vcnoText text;
BEGIN
    c := NoConfigOn(pNoMastId, pdate, pNoLocId);
    IF c.NoConfigId IS NULL THEN
        RETURN;
    END IF;
    SELECT coalesce(NoGenCode, '') INTO genCode FROM NoMast WHERE NoMastId = pNoMastId;
    IF coalesce(c.EnablePfix, 0) <> 1 THEN
        vAddSq := '';
    END IF;
    vPrdStart := CASE c.PrdTypeId
        WHEN '#NY' THEN make_date(CASE WHEN extract(month FROM d) >= 4 THEN extract(year FROM d)::int ELSE extract(year FROM d)::int - 1 END, 4, 1)
        WHEN '#NF' THEN coalesce((SELECT max(l.YearStartDt) FROM LocSec l WHERE l.LocSecId = pNoLocId AND l.YearStartDt <= d),
                                 make_date(CASE WHEN extract(month FROM d) >= 4 THEN extract(year FROM d)::int ELSE extract(year FROM d)::int - 1 END, 4, 1))
        WHEN '#NT' THEN date_trunc('month', d)
        WHEN '#ND' THEN date_trunc('day', d)
        ELSE timestamp '1900-01-01' END;
    INSERT INTO NoTran AS n (NoTranID, NoConfigId, NoMastId, PrdStart, LocId, SecId, DistrictId, TalukId, AddSq, LastNo, PhId, EDT)
    VALUES (replace(gen_random_uuid()::text, '-', ''), c.NoConfigId, pNoMastId, vPrdStart,
            CASE WHEN genCode IN ('L', 'LS', 'LA') THEN coalesce(pNoLocId, '') ELSE '' END,
            CASE WHEN genCode IN ('S', 'LS') THEN coalesce(pNoSecId, '') ELSE '' END,
            CASE WHEN genCode IN ('DT', 'SF') THEN coalesce(pShgDistrictID, '') ELSE '' END,
            CASE WHEN genCode IN ('DT', 'SF') THEN coalesce(pShgTalukID, '') ELSE '' END,
            vAddSq, coalesce(c.StartNo, 1), pPhID, localtimestamp)
    ON CONFLICT ON CONSTRAINT NoTran_Counter
        DO UPDATE SET LastNo = n.LastNo + 1, EDT = localtimestamp
    RETURNING n.LastNo INTO mOutVcno;

    mOutPFix := CASE WHEN vAddSq <> '' THEN vAddSq ELSE coalesce(c.Pfix, '') END;
    mOutSFix := coalesce(c.Sfix, '');
    mNoGenCode := genCode;
    mSQPosition := coalesce(c.SQPosition, 0);
    mSQSaparator := coalesce(c.SQSaparator, '');
    mEnableAddSq := coalesce(c.EnablePfix, 0);
    vcnoText := CASE WHEN c.SQFillType = 1 THEN lpad(mOutVcno::text, greatest(coalesce(c.SQWidth, 0), length(mOutVcno::text)), '0') ELSE mOutVcno::text END;
    mOutNo := mOutPFix || CASE WHEN mSQPosition = 0 THEN mSQSaparator ELSE '' END || vcnoText
              || CASE WHEN mSQPosition = 1 THEN mSQSaparator ELSE '' END || mOutSFix;
END $$;

-- ===================== tables of other groups that these jobs read =====================

-- shared with 04_locations.sql: a location's prefix and financial year
ALTER TABLE LocSec
    ADD COLUMN IF NOT EXISTS BrPfix citext, ADD COLUMN IF NOT EXISTS YearStartDt timestamp, ADD COLUMN IF NOT EXISTS YearEndDt timestamp;

-- account heads and sub-accounts (AcMast), bill / voucher masters and lines (Billmast, Voucher) and the bill types
-- (VoucherBillType): db/03_shared.sql

