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

-- shared with issue 7 (accounts): the account heads and groups, and the sub-accounts with their head and party
CREATE VIEW Account AS
SELECT a.AcMastId, a.Account, a.AccountK, a.Name, a.Pfix, a.Name AS Pname, a.AcParentId, a.AcActId, a.AcSuperId, a.Type,
       a.BalSheet, a.BillToBill, a.R, a.T
FROM AcMast a WHERE a.Type IN (1, 2);
CREATE VIEW AcSub AS
SELECT s.AcMastId, s.Account, s.Name, s.Pfix, s.Pzero, s.VcNo, s.Sfix, s.ShortAc, s.ContactPerson, s.Type, s.AcParentId,
       s.AcActId, s.AcSuperId, s.LocId, h.Pfix AS AcPfix, h.Name AS AcParentName, l.BrPfix,
       s.PartyMastId, p.PartyNo, p.MemberNo, p.MemHdPfix, p.MemShortAc, p.Prelation, p.Pname, p.DoorNo, p.Add1, p.Add2, p.Add3,
       p.PinCode, p.Post, p.EccNo, p.GstNo, s.R, s.T
FROM AcMast s
LEFT JOIN AcMast h ON h.AcMastId = s.AcParentId
LEFT JOIN LocSec l ON l.LocSecId = s.LocId
LEFT JOIN PartyMast p ON p.PartyMastId = s.PartyMastId
WHERE s.Type = 3;
-- end shared with issue 7
