/*
 * Tests HolidayMDB's saving, loading, listing, clash checks and last-working-day lookup.
 * NewHoliday builds a HoliDayMast row, one HoliDayDet row for each day of the range and a LogMast
 * row. SaveHoliday prepares that DataSet with DataBase.prepareDsForUpdation and posts it inside a
 * transaction it commits itself. Each test uses its own year far ahead, so its holidays do not
 * meet those of other tests.
 */
using System;
using System.Data;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    [Collection("db")]
    public class HolidayMDBTests
    {
        private readonly HolidayMDB holidayMDB = new HolidayMDB(TestDb.Login);

        /// <summary>A holiday range and its days, saved as the business layer saves an entry.</summary>
        internal static string SaveHoliday(DateTime fromDt, DateTime toDt, string locId, int isGeneral = 0)
        {
            HolidayMDS ds = NewHoliday(fromDt, toDt, locId, isGeneral);
            string id = ds.Tables["HoliDayMast"].Rows[0]["HoliDayMastID"].ToString();
            DataBase dataBase = new DataBase(TestDb.Login);
            // The DataSet is prepared for Insert before the post that consumes it.
            dataBase.prepareDsForUpdation(ds, "HoliDayMast", EntryEnum.Insert);
            // The helper owns the connection and the transaction; disposing them without Commit
            // would roll the post back.
            using (IDbConnection connection = dataBase.GetConnection())
            using (IDbTransaction tran = connection.BeginTransaction())
            {
                new HolidayMDB(TestDb.Login).post(ds, EntryEnum.Insert, tran, dataBase);
                tran.Commit();
            }
            return id;
        }

        internal static HolidayMDS NewHoliday(DateTime fromDt, DateTime toDt, string locId, int isGeneral)
        {
            HolidayMDS ds = new HolidayMDS();
            string id = TestDb.NewId();
            // The row values are the id, the start, the end and a description built from the start
            // date.
            DataRow mast = ds.Tables["HoliDayMast"].Rows.Add(id, fromDt, toDt, "Holiday " + fromDt.ToShortDateString());
            mast["LocId"] = locId;
            mast["TNo"] = TranDB.getTranNo(TestDb.Login);
            // The loop includes both ends, so a two-day range gives two HoliDayDet rows, and a
            // one-day range gives one.
            for (DateTime dt = fromDt; dt <= toDt; dt = dt.AddDays(1))
                ds.Tables["HoliDayDet"].Rows.Add(TestDb.NewId(), id, dt, isGeneral, "day");
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "HoliDayMast");
            return ds;
        }

        [Fact]
        public void SavedHolidaysAreLoadedByIdAndListedInDateOrder()
        {
            // The later range is saved first, so the list order checked below must come from
            // sorting by start date.
            string later = SaveHoliday(new DateTime(2091, 3, 10), new DateTime(2091, 3, 11), "#L1");
            string earlier = SaveHoliday(new DateTime(2091, 1, 5), new DateTime(2091, 1, 5), "#L1");

            HolidayMDS ds = new HolidayMDS();
            holidayMDB.FillByID(ds, later);
            Assert.Equal(new DateTime(2091, 3, 11), ds.Tables["HoliDayMast"].Rows[0]["ToDt"]);
            Assert.Equal(2, ds.Tables["HoliDayDet"].Rows.Count);
            // After fillByID, the LogMast description holds the holiday's id.
            Assert.Equal(later, ds.Tables["LogMast"].Rows[0]["LogDesc"]);
            Assert.Equal(new DateTime(2091, 1, 5), holidayMDB.getentityproperty(earlier).Tables[0].Rows[0]["FromDt"]);

            DataTable list = holidayMDB.GetHolidayRanges("HoliDayMastID IN ('" + later + "','" + earlier + "')").Tables[0];
            Assert.Equal(new[] { earlier, later }, new[] { list.Rows[0]["HoliDayMastID"], list.Rows[1]["HoliDayMastID"] });
            Assert.Equal(new DateTime(2091, 3, 10), list.Rows[1]["From"]);
        }

        [Fact]
        public void TheClashCheckRefusesARangeThatIsSavedAlready()
        {
            SaveHoliday(new DateTime(2092, 8, 14), new DateTime(2092, 8, 15), "#L1");
            string message = string.Empty;

            // The saved range itself counts as a clash and sets the message through ref.
            Assert.True(holidayMDB.IsDateRangeExists(new DateTime(2092, 8, 14), new DateTime(2092, 8, 15), ref message));
            Assert.Contains("Date Range Already exist", message);
            string other = string.Empty;
            // A range that runs one day past the saved one is not reported as a clash.
            Assert.False(holidayMDB.IsDateRangeExists(new DateTime(2092, 8, 14), new DateTime(2092, 8, 16), ref other));
            Assert.True(holidayMDB.IsHolidayDateExistsInDB(new DateTime(2092, 8, 15)));
            Assert.False(holidayMDB.IsHolidayDateExistsInDB(new DateTime(2092, 8, 16)));
        }

        /// <summary>
        /// From the fourth of the month at #L1, the fourth and third are #L1 holidays and the
        /// second is a general holiday saved for #L9, so the search steps back to the first. For
        /// #L9, the second and first are both holidays, so it reaches the last day of the month
        /// before. A day with no holiday is returned unchanged.
        /// </summary>
        [Fact]
        public void TheLastWorkingDayStepsBackOverTheLocationsAndTheGeneralHolidays()
        {
            SaveHoliday(new DateTime(2093, 5, 3), new DateTime(2093, 5, 4), "#L1");
            SaveHoliday(new DateTime(2093, 5, 2), new DateTime(2093, 5, 2), "#L9", 1);
            SaveHoliday(new DateTime(2093, 5, 1), new DateTime(2093, 5, 1), "#L9");

            Assert.Equal(new DateTime(2093, 5, 1), holidayMDB.GetLastWorkingDay(new DateTime(2093, 5, 4), "#L1"));
            Assert.Equal(new DateTime(2093, 4, 30), holidayMDB.GetLastWorkingDay(new DateTime(2093, 5, 2), "#L9"));
            Assert.Equal(new DateTime(2093, 5, 5), holidayMDB.GetLastWorkingDay(new DateTime(2093, 5, 5), "#L1"));
        }

        [Fact]
        public void AnEntryModeSaveWaitsForApprovalAndIsNotListed()
        {
            HolidayMDS plain = NewHoliday(new DateTime(2094, 2, 1), new DateTime(2094, 2, 1), "#L1", 0);
            HolidayMDS proposed = NewHoliday(new DateTime(2094, 2, 2), new DateTime(2094, 2, 2), "#L1", 0);

            // With 1 as the third argument the range is stored with R set to 10 and is kept out of
            // GetHolidayRanges; with 0 it is listed.
            Assert.True(holidayMDB.postEntryMode(plain, EntryEnum.Insert, 0));
            Assert.True(holidayMDB.postEntryMode(proposed, EntryEnum.Insert, 1));

            string plainId = plain.Tables["HoliDayMast"].Rows[0]["HoliDayMastID"].ToString();
            string proposedId = proposed.Tables["HoliDayMast"].Rows[0]["HoliDayMastID"].ToString();
            DataTable list = holidayMDB.GetHolidayRanges("HoliDayMastID IN ('" + plainId + "','" + proposedId + "')").Tables[0];
            Assert.Single(list.Rows);
            Assert.Equal(plainId, list.Rows[0]["HoliDayMastID"]);
            Assert.Equal(10, Convert.ToInt32(TestDb.Scalar("SELECT R FROM HoliDayMast WHERE HoliDayMastID = '" + proposedId + "'")));
        }
    }
}
