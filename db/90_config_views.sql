-- Views of the configuration group over tables of other groups.
SET check_function_bodies = off;

-- shared with issue 7: the account heads with their written number
CREATE VIEW Account AS
    SELECT AcMastId, Account, AccountK, Name, AcParentId, AcActId, AcSuperId, LinkSub, Type, LocId, R, T
    FROM AcMast WHERE R = 0;

-- shared with issue 8: the bill types with their group code
CREATE VIEW VoucherBillTypeGrp AS
    SELECT VoucherBillTypeId, Name, Pfix, AllGrpCode, R, T FROM VoucherBillType WHERE R = 0;

-- shared with issue 4: the villages, a place four levels below a country, with the names of the levels above
CREATE VIEW Village AS
    SELECT v.PlaceMastId AS VillageId, v.PlaceName, t.PlaceMastId AS TalukId, t.PlaceName AS TalukName,
           d.PlaceMastId AS DistrictId, d.PlaceName AS DistrictName, s.PlaceMastId AS StateId, s.PlaceName AS StateName,
           c.PlaceMastId AS CountryId, c.PlaceName AS CountryName, v.LocId, v.PhId, v.R, v.T
    FROM PlaceMast v
    JOIN PlaceMast t ON t.PlaceMastId = v.PlaceParentId
    JOIN PlaceMast d ON d.PlaceMastId = t.PlaceParentId
    JOIN PlaceMast s ON s.PlaceMastId = d.PlaceParentId
    JOIN PlaceMast c ON c.PlaceMastId = s.PlaceParentId AND c.PlaceParentId IS NULL;
