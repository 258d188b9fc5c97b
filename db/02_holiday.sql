-- Holiday master: a range of holidays (HoliDayMast) and its days (HoliDayDet).
CREATE TABLE HoliDayMast (
    HoliDayMastID citext PRIMARY KEY, FromDt timestamp, ToDt timestamp, Remark citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    mid citext, LocId citext, uid citext, BID citext, CDT timestamp DEFAULT localtimestamp);
CREATE TABLE HoliDayDet (
    HoliDayDetID citext PRIMARY KEY, HoliDayMastID citext, Dt timestamp, IsGeneralHoliday smallint DEFAULT 0, Remark citext,
    R smallint NOT NULL DEFAULT 0, T smallint NOT NULL DEFAULT 0, SlNo integer, PhId citext, EDT timestamp, TNo citext,
    CDT timestamp DEFAULT localtimestamp);

-- the working day on or before pCurrentDate: steps back over the location's holidays and the general ones
CREATE FUNCTION GetLastWorkingDay(pCurrentDate timestamp, pLocId text, OUT pLastWorkingDate timestamp) LANGUAGE plpgsql AS $$
BEGIN
    pLastWorkingDate := date_trunc('day', pCurrentDate);
    WHILE EXISTS (SELECT 1 FROM HoliDayDet d JOIN HoliDayMast m ON m.HoliDayMastID = d.HoliDayMastID
                  WHERE d.R = 0 AND m.R = 0 AND d.Dt::date = pLastWorkingDate::date
                    AND (d.IsGeneralHoliday = 1 OR m.LocId = pLocId)) LOOP
        pLastWorkingDate := pLastWorkingDate - interval '1 day';
    END LOOP;
END $$;
