SET check_function_bodies = off;
-- Users, roles, menus and permissions: application users, roles and their menu rights, the menu designer
-- and the run-time menu, menu packages, favourites, the authorisation work-lists and the photo/finger data.

-- an application user (the table is in 01_core.sql): log-in, home location, flags and confirmations
ALTER TABLE AppUser
    ADD COLUMN PartyMastId citext, ADD COLUMN PassWord citext, ADD COLUMN FullName citext, ADD COLUMN IsInActive smallint DEFAULT 0,
    ADD COLUMN HomeLocId citext, ADD COLUMN HomeSecId citext, ADD COLUMN LastLogDt timestamp, ADD COLUMN PwdExpDt timestamp,
    ADD COLUMN PwdExpDays integer DEFAULT 0, ADD COLUMN IsOnlyView smallint DEFAULT 0, ADD COLUMN LastLogSystem citext DEFAULT '',
    ADD COLUMN Captcha citext, ADD COLUMN SDID citext, ADD COLUMN Mobile citext, ADD COLUMN Email citext,
    ADD COLUMN MultiFactAuth smallint DEFAULT 0, ADD COLUMN PrintOrder integer, ADD COLUMN IsAllLoc smallint DEFAULT 0,
    ADD COLUMN IsAllSec smallint DEFAULT 0, ADD COLUMN IsSelectedEntry smallint DEFAULT 0, ADD COLUMN IsSelectedView smallint DEFAULT 0,
    ADD COLUMN SecurePwd smallint DEFAULT 0, ADD COLUMN EmailConfirmed smallint DEFAULT 0, ADD COLUMN MobileConfirmed smallint DEFAULT 0,
    ADD COLUMN isPWDSet smallint DEFAULT 0,
    ADD COLUMN mid citext, ADD COLUMN LocId citext, ADD COLUMN uid citext, ADD COLUMN BID citext;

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

-- shared with issue 5: rule sets, pick-list codes, the generic master and its entities and acts
CREATE TABLE RuleSet (
    RuleSetID citext PRIMARY KEY, RuleSetName citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PLCodeMast (
    PLCodeMastId citext PRIMARY KEY, PLEntityId citext, PLCode citext, PLCodeName citext, IntCode integer, StrCode citext,
    Type smallint DEFAULT 2,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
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
    EntityID citext PRIMARY KEY, Name citext, SoftwareIdList citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AllAct (
    AllActId citext PRIMARY KEY, Name citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AllMast (
    AllMastId citext PRIMARY KEY, EntityId citext, AllActId citext, AllParentId citext, Name citext, Pname citext,
    Type smallint DEFAULT 2,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- shared with issue 7: accounts (Type 2 heads), their kinds, sub-accounts and parties
CREATE TABLE AcAct (
    AcActId citext PRIMARY KEY, Name citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE AcMast (
    AcMastId citext PRIMARY KEY, Account citext, Name citext, AcActId citext, AcParentId citext, Type smallint DEFAULT 2,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE VIEW Account AS SELECT AcMastId, Account, AcActId, AcParentId, Type, R, T FROM AcMast WHERE Type = 2;
CREATE TABLE AcSub (
    AcMastId citext PRIMARY KEY, AcParentId citext, AcParentName citext, Account citext, Name citext, Pname citext, vcno citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
CREATE TABLE PartyMast (
    PartyMastId citext PRIMARY KEY, PartyNo citext, Name citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);

-- shared with issue 8: voucher types, and the quotations, goods notes and consignments that wait for a checker
CREATE TABLE VoucherBillType (
    VoucherBillTypeId citext PRIMARY KEY, Name citext, Pfix citext,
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

-- shared with issue 4: rights on locations and account heads, given to a user or to a role
CREATE TABLE UserLS (
    UserLSId citext PRIMARY KEY, LocSecId citext, AcMastID citext, AppUserID citext, RolemastID citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);
