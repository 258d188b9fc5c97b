-- Views of the configuration group over tables of other groups.
SET check_function_bodies = off;


-- shared with issue 8: the bill types with their group code
CREATE VIEW VoucherBillTypeGrp AS
    SELECT VoucherBillTypeId, Name, Pfix, AllGrpCode, R, T FROM VoucherBillType WHERE R = 0;

