SET check_function_bodies = off;
-- Users, roles, menus and permissions: application users, roles and their menu rights, the menu designer
-- and the run-time menu, menu packages, favourites, the authorisation work-lists and the photo/finger data.

-- an application user (the table is in 01_core.sql): log-in, home location, flags and confirmations;
-- PrintOrder is text: the bill-type-wise cash sheet puts '' in its place in a UNION (SQL Server turns '' into 0)
ALTER TABLE AppUser
    ADD COLUMN IF NOT EXISTS PartyMastId citext, ADD COLUMN IF NOT EXISTS PassWord citext, ADD COLUMN IF NOT EXISTS FullName citext, ADD COLUMN IF NOT EXISTS IsInActive smallint DEFAULT 0,
    ADD COLUMN IF NOT EXISTS HomeLocId citext, ADD COLUMN IF NOT EXISTS HomeSecId citext, ADD COLUMN IF NOT EXISTS LastLogDt timestamp, ADD COLUMN IF NOT EXISTS PwdExpDt timestamp,
    ADD COLUMN IF NOT EXISTS PwdExpDays integer DEFAULT 0, ADD COLUMN IF NOT EXISTS IsOnlyView smallint DEFAULT 0, ADD COLUMN IF NOT EXISTS LastLogSystem citext DEFAULT '',
    ADD COLUMN IF NOT EXISTS Captcha citext, ADD COLUMN IF NOT EXISTS SDID citext, ADD COLUMN IF NOT EXISTS Mobile citext, ADD COLUMN IF NOT EXISTS Email citext,
    ADD COLUMN IF NOT EXISTS MultiFactAuth smallint DEFAULT 0, ADD COLUMN IF NOT EXISTS PrintOrder citext DEFAULT '0', ADD COLUMN IF NOT EXISTS IsAllLoc smallint DEFAULT 0,
    ADD COLUMN IF NOT EXISTS IsAllSec smallint DEFAULT 0, ADD COLUMN IF NOT EXISTS IsSelectedEntry smallint DEFAULT 0, ADD COLUMN IF NOT EXISTS IsSelectedView smallint DEFAULT 0,
    ADD COLUMN IF NOT EXISTS SecurePwd smallint DEFAULT 0, ADD COLUMN IF NOT EXISTS EmailConfirmed smallint DEFAULT 0, ADD COLUMN IF NOT EXISTS MobileConfirmed smallint DEFAULT 0,
    ADD COLUMN IF NOT EXISTS isPWDSet smallint DEFAULT 0,
    ADD COLUMN IF NOT EXISTS mid citext, ADD COLUMN IF NOT EXISTS LocId citext, ADD COLUMN IF NOT EXISTS uid citext, ADD COLUMN IF NOT EXISTS BID citext;
-- the administrator, the user a host logs in as first
INSERT INTO AppUser (AppUserID, AppUserName) VALUES ('#ADMIN', 'admin');

-- roles ('#ADMINROLE' sees everything, '#GR' groups vouchers, '#MVR' verifies modified vouchers) and the users in them
CREATE TABLE Rolemast (
    RolemastID citext PRIMARY KEY, RoleName citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
INSERT INTO Rolemast (RolemastID, RoleName) VALUES ('#ADMINROLE', 'ADMINISTRATOR'), ('#GR', 'GROUPING OF VOUCHERS'),
    ('#MVR', 'MODIFIED VOUCHER VERIFICATION');
CREATE TABLE UserRole (
    UserRoleID citext PRIMARY KEY, RolemastID citext, AppUserID citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- the software editions, and the menu the designer draws for each (rebuilt into MenuItem)
CREATE TABLE Software (
    SoftwareId citext PRIMARY KEY, SoftwareName citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE MenuDesignerItem (
    MenuDesignerItemID citext PRIMARY KEY, SoftwareId citext, MenuName citext, AppUserID citext, ParentID citext, MenuHeadId citext,
    Type smallint DEFAULT 2, FormType smallint DEFAULT 0, FormId citext, MethodName citext, Parameter citext, Parameter1 citext,
    Parameter2 citext, Parameter3 citext, ParamCount integer DEFAULT 0, HasMdiParent smallint DEFAULT 0, MenuDesc citext,
    GQRptMastID citext, CrystalFileName citext, ReportId citext, PrintOrder integer, RightsFor citext DEFAULT 'M',
    MISelect smallint DEFAULT 1, MIDelete smallint DEFAULT 1, MIInsert smallint DEFAULT 1, MIModify smallint DEFAULT 1,
    MIPrint smallint DEFAULT 1, MIViewAdv smallint DEFAULT 1, MIPost smallint DEFAULT 1,
    DesignedBy citext, Qa citext, TestBy citext, CreatedBy citext, ShortCut citext, AuthenticationModule citext, ModuleName citext,
    FromTable citext, SelectCondi citext, EnableOption citext, BreakBar smallint DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- the run-time menu: what each item opens and which rights it offers (1 = offered)
CREATE TABLE MenuItem (LIKE MenuDesignerItem INCLUDING DEFAULTS);
ALTER TABLE MenuItem RENAME COLUMN MenuDesignerItemID TO MenuItemID;
ALTER TABLE MenuItem ADD PRIMARY KEY (MenuItemID);

-- menu rights granted to a user (AppUserID) or to a role (RolemastID): #YESNODENY codes, 1 yes, 0 no, 2 deny
CREATE TABLE UserM (
    UserMID citext PRIMARY KEY, MenuItemId citext, RolemastID citext, AppUserID citext, Type smallint DEFAULT 2,
    MISelect smallint DEFAULT 0, MIDelete smallint DEFAULT 0, MIInsert smallint DEFAULT 0, MIModify smallint DEFAULT 0,
    MIPrint smallint DEFAULT 0, MIViewAdv smallint DEFAULT 0, MIPost smallint DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
-- a grant (UserM row) that holds for some accounts or masters only: FactTableId is an account (or its AcActId),
-- a master (or its EntityId)
CREATE TABLE AcPermission (
    AcPermissionId citext PRIMARY KEY, UserMId citext, MenuItemId citext, FactTableId citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AllPermission (LIKE AcPermission INCLUDING DEFAULTS);
ALTER TABLE AllPermission RENAME COLUMN AcPermissionId TO AllPermissionId;
ALTER TABLE AllPermission ADD PRIMARY KEY (AllPermissionId);

-- menu packages, a user's favourite menu items, one-time passwords
CREATE TABLE PakageMast (
    PakageMastId citext PRIMARY KEY, Name citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE Favorite (
    FavoriteId citext PRIMARY KEY, MenuItemId citext, AppUserId citext, PrintOrder integer,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE OTP (
    ID citext PRIMARY KEY, AppUserID citext, OTPValue citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- photo data (the "_P" database on a separate-photo-database install): fingerprints, photos and signatures
CREATE TABLE FingerMast (
    FingerMastId citext PRIMARY KEY, PartyMastId citext, BioString text,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PhotoMast (
    PhotoMastID citext PRIMARY KEY, PartyMastId citext, PartyNo citext, Name citext, ImageCode citext, Image bytea,
    UN citext, UCID citext, UC citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- the authorisation (maker-checker) work-lists: masters and vouchers waiting for a checker, vouchers waiting to be
-- posted, undo/unlock requests, authorisation details, balances waiting, cashier verification
CREATE TABLE AuthenMast (
    LogMastId citext PRIMARY KEY, FactTableId citext, LogDesc citext, UN citext, MenuName citext, ParentID citext, FormId citext,
    AuthenticationModule citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AuthenBillMast (
    BillmastId citext PRIMARY KEY, Dt timestamp, BillNo citext, VcTypeSubId citext, TotCr numeric(18,2) DEFAULT 0,
    UN citext, UCID citext, UC citext, AID citext, AP citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PostBillMast (LIKE AuthenBillMast INCLUDING DEFAULTS);
ALTER TABLE PostBillMast ADD PRIMARY KEY (BillmastId);
CREATE TABLE UndoRule (
    UndoRuleId citext PRIMARY KEY, FactId citext, FactMid citext, Reason citext, xmlDS text, UN citext, UCID citext, UC citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AuthenDet (
    LogDetId citext PRIMARY KEY, LogMastId citext, FactTableId citext, ConfigMastId citext, Response citext, Remark citext,
    Name citext, ErrorMessage citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AuthBalAcmast (
    AuthBalAcmastId citext PRIMARY KEY, AcmastId citext, LocId citext, Bal numeric(18,2) DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, EDT timestamp, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AuthBalPartyMast (
    AuthBalPartyMastId citext PRIMARY KEY, PartyMastId citext, LocId citext, Bal numeric(18,2) DEFAULT 0,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, EDT timestamp, CDT timestamp DEFAULT localtimestamp);
-- T = -1: a cash voucher ('#1') not yet verified by the cashier
CREATE TABLE CashierVerify (
    CashierVerifyId citext PRIMARY KEY, BillmastId citext, VcTypeId citext, VcTypeSubId citext, BillNo citext, Dt timestamp,
    Amount numeric(18,2) DEFAULT 0, UN citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- the menu rights a user holds: the rows of GetPermissionByAppUserID and its kin
CREATE TYPE MenuPermission AS (
    MenuItemID citext, MenuName citext, ParentID citext, MenuHeadId citext, Type smallint, FormID citext, FormType smallint,
    MethodName citext, Parameter citext, ParamCount integer, HasMdiParent smallint, PrintOrder integer, ShortCut citext,
    RightsFor citext, SoftwareId citext, AuthenticationModule citext, ReportId citext,
    MISelect smallint, MIDelete smallint, MIInsert smallint, MIModify smallint, MIPrint smallint, MIViewAdv smallint,
    MIPost smallint);

-- a user is an administrator as '#ADMIN' or through the role '#ADMINROLE'
CREATE FUNCTION IsAdminUser(pAppUserID text) RETURNS boolean LANGUAGE sql STABLE AS $$
    SELECT lower(pAppUserID) = '#admin' OR EXISTS (SELECT 1 FROM UserRole WHERE AppUserID = pAppUserID
        AND RolemastID = '#ADMINROLE' AND R = 0 AND T = 0) $$;

-- the rights of a user on the menu items: an administrator has every right an item offers; another user has the
-- rights granted to him or to one of his roles (UserM rows given by pGrants, or all), a denial anywhere wins;
-- a null user gets the rights the items offer
CREATE FUNCTION MenuRights(pAppUserID text, pGrants citext[] DEFAULT NULL) RETURNS SETOF MenuPermission LANGUAGE sql STABLE AS $$
    WITH grants AS (
        SELECT g.MenuItemId,
               CASE WHEN bool_or(g.MISelect = 2) THEN 0 ELSE max(CASE WHEN g.MISelect = 1 THEN 1 ELSE 0 END) END AS MISelect,
               CASE WHEN bool_or(g.MIDelete = 2) THEN 0 ELSE max(CASE WHEN g.MIDelete = 1 THEN 1 ELSE 0 END) END AS MIDelete,
               CASE WHEN bool_or(g.MIInsert = 2) THEN 0 ELSE max(CASE WHEN g.MIInsert = 1 THEN 1 ELSE 0 END) END AS MIInsert,
               CASE WHEN bool_or(g.MIModify = 2) THEN 0 ELSE max(CASE WHEN g.MIModify = 1 THEN 1 ELSE 0 END) END AS MIModify,
               CASE WHEN bool_or(g.MIPrint = 2) THEN 0 ELSE max(CASE WHEN g.MIPrint = 1 THEN 1 ELSE 0 END) END AS MIPrint,
               CASE WHEN bool_or(g.MIViewAdv = 2) THEN 0 ELSE max(CASE WHEN g.MIViewAdv = 1 THEN 1 ELSE 0 END) END AS MIViewAdv,
               CASE WHEN bool_or(g.MIPost = 2) THEN 0 ELSE max(CASE WHEN g.MIPost = 1 THEN 1 ELSE 0 END) END AS MIPost
        FROM UserM g
        WHERE g.R = 0 AND g.T = 0 AND (pGrants IS NULL OR g.UserMID = ANY (pGrants))
          AND (g.AppUserID = pAppUserID OR g.RolemastID IN (SELECT RolemastID FROM UserRole
                                                            WHERE AppUserID = pAppUserID AND R = 0 AND T = 0))
        GROUP BY g.MenuItemId)
    SELECT m.MenuItemID, m.MenuName, m.ParentID, m.MenuHeadId, m.Type, m.FormID, m.FormType, m.MethodName, m.Parameter,
           m.ParamCount, m.HasMdiParent, m.PrintOrder, m.ShortCut, m.RightsFor, m.SoftwareId, m.AuthenticationModule, m.ReportId,
           (m.MISelect * g.MISelect)::smallint, (m.MIDelete * g.MIDelete)::smallint, (m.MIInsert * g.MIInsert)::smallint,
           (m.MIModify * g.MIModify)::smallint, (m.MIPrint * g.MIPrint)::smallint, (m.MIViewAdv * g.MIViewAdv)::smallint,
           (m.MIPost * g.MIPost)::smallint
    FROM MenuItem m
    JOIN (SELECT * FROM grants WHERE pAppUserID IS NOT NULL AND NOT IsAdminUser(pAppUserID)
          UNION ALL
          SELECT MenuItemID, 1, 1, 1, 1, 1, 1, 1 FROM MenuItem WHERE pAppUserID IS NULL OR IsAdminUser(pAppUserID)) g
      ON g.MenuItemId = m.MenuItemID
    WHERE m.R = 0 AND m.T = 0
    ORDER BY m.PrintOrder, m.MenuName $$;

-- the menu items a user may open (all, or one item, of one kind of rights)
CREATE FUNCTION GetPermissionByAppUserID(appUserID text, rightsfor text, menuItemId text) RETURNS SETOF MenuPermission
LANGUAGE sql STABLE AS $$
    SELECT * FROM MenuRights(GetPermissionByAppUserID.appUserID) r
    WHERE r.MISelect = 1 AND (GetPermissionByAppUserID.rightsfor IS NULL OR r.RightsFor = GetPermissionByAppUserID.rightsfor)
      AND (GetPermissionByAppUserID.menuItemId IS NULL OR r.MenuItemID = GetPermissionByAppUserID.menuItemId) $$;

-- a user's rights on one menu item for one account: the grants on the item that are limited to no accounts,
-- or to this account or its kind (AcActId)
CREATE FUNCTION GetAcPermissionByAppUserID(appUserID text, menuItemId text, acMastID text) RETURNS SETOF MenuPermission
LANGUAGE sql STABLE AS $$
    SELECT * FROM MenuRights(GetAcPermissionByAppUserID.appUserID, ARRAY(
        SELECT u.UserMID FROM UserM u WHERE u.MenuItemId = GetAcPermissionByAppUserID.menuItemId
           AND (NOT EXISTS (SELECT 1 FROM AcPermission p WHERE p.UserMId = u.UserMID AND p.R = 0 AND p.T = 0)
                OR EXISTS (SELECT 1 FROM AcPermission p WHERE p.UserMId = u.UserMID AND p.R = 0 AND p.T = 0
                           AND (p.FactTableId = GetAcPermissionByAppUserID.acMastID
                                OR p.FactTableId = (SELECT a.AcActId FROM AcMast a WHERE a.AcMastId = GetAcPermissionByAppUserID.acMastID)))))) r
    WHERE r.MenuItemID = GetAcPermissionByAppUserID.menuItemId $$;

-- a user's rights on one menu item for one master: the grants on the item that are limited to no masters,
-- or to this master or its entity
CREATE FUNCTION GetAllPermissionByAppUserID(appUserID text, menuItemId text, allMastID text) RETURNS SETOF MenuPermission
LANGUAGE sql STABLE AS $$
    SELECT * FROM MenuRights(GetAllPermissionByAppUserID.appUserID, ARRAY(
        SELECT u.UserMID FROM UserM u WHERE u.MenuItemId = GetAllPermissionByAppUserID.menuItemId
           AND (NOT EXISTS (SELECT 1 FROM AllPermission p WHERE p.UserMId = u.UserMID AND p.R = 0 AND p.T = 0)
                OR EXISTS (SELECT 1 FROM AllPermission p WHERE p.UserMId = u.UserMID AND p.R = 0 AND p.T = 0
                           AND (p.FactTableId = GetAllPermissionByAppUserID.allMastID
                                OR p.FactTableId = (SELECT a.EntityId FROM AllMast a WHERE a.AllMastId = GetAllPermissionByAppUserID.allMastID)))))) r
    WHERE r.MenuItemID = GetAllPermissionByAppUserID.menuItemId $$;

-- the sub-permissions (items whose head is the menu item) and the rights the user (or, for none, the item) has on them
CREATE FUNCTION GetSubPermission(appUserID text, menuItemId text) RETURNS SETOF MenuPermission LANGUAGE sql STABLE AS $$
    SELECT * FROM MenuRights(GetSubPermission.appUserID) r WHERE r.MenuHeadId = GetSubPermission.menuItemId $$;

-- the menu of one kind of rights and one edition, groups before items, for the rights screens
CREATE FUNCTION GetMenuListOrderByType(RightsFor text, SoftwareId text) RETURNS SETOF MenuItem LANGUAGE sql STABLE AS $$
    SELECT * FROM MenuItem m WHERE m.R = 0 AND m.T = 0 AND m.RightsFor = GetMenuListOrderByType.RightsFor
        AND m.SoftwareId = GetMenuListOrderByType.SoftwareId
    ORDER BY m.Type, m.PrintOrder, m.MenuName $$;

-- rebuilds the run-time menu from the designer's items
CREATE FUNCTION MenuDesignerToMenuItem() RETURNS void LANGUAGE sql AS $$
    DELETE FROM MenuItem WHERE MenuItemID IN (SELECT MenuDesignerItemID FROM MenuDesignerItem WHERE R = 0);
    INSERT INTO MenuItem SELECT * FROM MenuDesignerItem WHERE R = 0 $$;

-- rule sets, pick-list codes, entities, acts, account kinds, parties, voucher types and the checker's lists
-- are in db/03_shared.sql; UserLS and UserLSView in db/04_locations.sql
