-- Views of the vouchers, bills and stock group over tables of other groups (loaded last).

-- the locations stock is kept at
CREATE VIEW TranLoc AS SELECT LocSecId AS TranLocId, Name AS TranLocName, R, T FROM LocSec;

-- cancelled bills: the bills that have a cancel reason (CancelRule) and are not deleted
CREATE VIEW CanceledBillMast AS
SELECT b.BillMastId, b.Dt, b.EDT, b.BillNo, b.VcTypeSubId, b.UN, b.uid, b.mid, b.TotCr, b.UCID, b.LocId, b.SecId
FROM Billmast b
WHERE b.R = 0 AND EXISTS (SELECT 1 FROM CancelRule c WHERE c.FactId = b.BillMastId AND c.R = 0);
-- deleted bills (R 5: deleted by its own save, R 2: deleted elsewhere), with the user who deleted it (the last to save it)
-- and the party of its sub-account
CREATE VIEW DeletedBillMast AS
SELECT b.BillMastId, b.Dt, b.EDT, b.BillNo, b.VcTypeSubId, b.UN, b.uid, b.mid, b.TotCr, b.UCID, b.LocId, b.SecId,
       u.AppUserName AS DelAppUserName, u.FullName AS DelFullName, b.AcMastId, b.AcHeadId, b.AcSubId, s.PartyMastId, s.Name
FROM Billmast b
LEFT JOIN AppUser u ON u.AppUserId = b.uid
LEFT JOIN AcMast s ON s.AcMastId = b.AcSubId
WHERE b.R IN (2, 5);

-- Account and AcSub: db/07_accounts.sql
