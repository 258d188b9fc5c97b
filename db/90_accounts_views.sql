-- Accounts, parties and ledgers: the views over the vouchers (the tables of 08_vouchers.sql), loaded after every table exists.
-- the bill-type groups
CREATE VIEW VoucherBillTypeGrp AS SELECT * FROM VoucherBillType;

-- ============ sums of the vouchers ============
-- an account's day totals: AcMastId is the ledger the voucher posts to
CREATE VIEW AcSum AS
    SELECT AcMastId, LocId, SecId, Dt, sum(Cr) AS Cr, sum(Dr) AS Dr, sum(Cr - Dr) AS Bal, 0 AS T
    FROM Voucher WHERE R = 0 AND T = 0 GROUP BY AcMastId, LocId, SecId, Dt;
-- a sub-account's day totals
CREATE VIEW AcSubSum AS
    SELECT AcMastId, AcHeadId, AcSubId, LocId, SecId, Dt, sum(Cr) AS Cr, sum(Dr) AS Dr, sum(Cr - Dr) AS Bal, 0 AS T
    FROM Voucher WHERE R = 0 AND T = 0 AND AcSubId IS NOT NULL GROUP BY AcMastId, AcHeadId, AcSubId, LocId, SecId, Dt;

-- ============ day book ============
-- one row a voucher line, with its bill, head, sub-account and party
CREATE VIEW DayBookView AS
    SELECT v.Dt, coalesce(b.DayBookDt, b.Dt) AS DayBookDt, v.AcMastId, v.AcHeadId, v.AcSubId, h.ShrinkType AS AcShrinkType,
           b.ShrinkType AS VouchShrinkType, b.ShrinkType AS BillShrinkType, d.AcActId AS DescAcActId, v.DescAcMastId,
           v.Dr, v.Cr, b.UC, b.UN, b.AP, v.BillMastId, v.VoucherId, v.SlNo, b.VcTypeId, b.VcTypeSubId,
           t.Name AS BillTypePName, t.Pfix AS Abrivation, n.Narration, n.NarrationK, h.Account, h.AccountK, h.PrintOrder,
           h.Pname, h.AcActId, h.Pfix AS AcHeadPfix, s.Account AS AcNo, s.ShortAc, s.Pfix AS AcSubPfix,
           s.Pzero AS AcSubPzero, s.Vcno AS AcSubVcNo, s.Sfix AS AcSubSfix, s.Name, sk.NameK, v.Remark AS Remarks,
           b.BillNo, b.Pfix AS BillPfix, b.VcNo AS BillVcNo, b.Sfix AS BillSfix, b.mid AS MId, v.SecId, v.LocId, b.PhId,
           s.PartyPfix AS PartyNoPfix, s.PartyVcno AS PartyNoVcno, NULL::citext AS PartyNoSfix, s.PartyNo, s.MemHdPfix,
           NULL::integer AS MemNoVcNo, s.MemberNo, v.CqLeafNo, l.Name AS SecName, lk.NameK AS SecNameK, v.R, v.T
    FROM Voucher v
    JOIN Billmast b ON b.BillMastId = v.BillMastId AND b.R = 0 AND b.T = 0
    LEFT JOIN AcMast h ON h.AcMastId = v.AcMastId
    LEFT JOIN AcMast d ON d.AcMastId = v.DescAcMastId
    LEFT JOIN AcSub s ON s.AcMastId = v.AcSubId
    LEFT JOIN AcSubK sk ON sk.AcMastId = v.AcSubId
    LEFT JOIN VoucherBillType t ON t.VoucherBillTypeId = b.VcTypeSubId
    LEFT JOIN Narration n ON n.BillMastId = v.BillMastId AND n.R = 0
    LEFT JOIN LocSec l ON l.LocSecId = v.SecId
    LEFT JOIN LocSecK lk ON lk.LocSecId = v.SecId
    WHERE v.R = 0 AND v.T = 0;
-- the same for a core-banking location
CREATE VIEW DayBookViewCore AS SELECT * FROM DayBookView;
