/*
 * Checks the clock-based transaction numbers from `TranDB` and the per-table id counters kept by
 * `ControlDB`, including manual and rebuilt control values.
 */
using System;
using System.Configuration;
using System.Data;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    [Collection("db")]
    public class NumberingTests
    {
        private readonly ControlDB controlDB = new ControlDB(TestDb.Login);

        [Fact]
        public void TransactionNumbersRiseWithTheClock()
        {
            DataBase db = new DataBase(TestDb.Login);
            string first, second;
            using (IDbConnection cn = db.GetConnection())
            {
                first = TranDB.getTranNoByCon(cn, TestDb.Login);
                second = TranDB.getTranNoByCon(cn, TestDb.Login);
            }
            string clock = TranDB.getTranNo(TestDb.Login);
            string byKey = TranDB.getTranNo("DefaultDB", TestDb.Login);
            string byConnectionString = TranDB.getTranNo(DataBase.getDefaultProviderName(), ConfigurationManager.ConnectionStrings["DefaultDB"].ConnectionString, TestDb.Login);

            // The two-digit year is taken at UTC plus five and a half hours, and comparisons are
            // ordinal, so later numbers must sort after earlier ones.
            Assert.StartsWith("A" + DateTime.UtcNow.AddHours(5.5).ToString("yy"), first);
            Assert.True(string.CompareOrdinal(first, second) < 0);
            Assert.True(string.CompareOrdinal(second, byKey) < 0);
            Assert.True(string.CompareOrdinal(byKey, byConnectionString) < 0);
            // The day of the year from `GetEntrydt` is padded to three digits; day 45 gives `045`.
            Assert.StartsWith("A" + db.GetEntrydt().ToString("yy") + db.GetEntrydt().DayOfYear.ToString().PadLeft(3, '0'), clock);
        }

        [Fact]
        public void NewIdsAndSequencesCountOnPerTable()
        {
            // A random table name gives counters that start from nothing on every run.
            string table = "T" + TestDb.NewId().Substring(0, 8);

            string first = controlDB.NewPrimaryId(table);
            string second = controlDB.NewPrimaryId(table);
            string small = controlDB.newPrimaryIDSmall(table);
            string sequence = controlDB.newSequenceID(table);

            string prefix = controlDB.getTblPrefix(table);
            // The prefixed and the small id share one counter, 1 to 3. The sequence counts on its
            // own from 1.
            Assert.Equal(new[] { prefix + "1", prefix + "2", "3", "1" }, new[] { first, second, small, sequence });
            Assert.Equal(3m, controlDB.getByName(table).Tables[0].Rows[0]["LastNo"]);

            DataTable agent = new DataTable();
            agent.Columns.Add("id");
            agent.Columns.Add("LastNo");
            agent.Rows.Add(table, "40");
            DataBase db = new DataBase(TestDb.Login);
            using (IDbConnection cn = db.GetConnection())
                Assert.Equal("SUCCESS", controlDB.updateAgentControl(agent, cn));
            // Setting `LastNo` to 40 through `updateAgentControl` makes the next id count from 41.
            Assert.Equal(prefix + "41", controlDB.NewPrimaryId(table));
        }

        [Fact]
        public void RecreatingControlCatchesUpWithTheIdsInTheTable()
        {
            controlDB.NewPrimaryId("HoliDayMast");
            string prefix = controlDB.getTblPrefix("HoliDayMast");
            // The target id is 1000 past the current counter, so rebuilding has to look at the ids
            // in the table.
            string highest = prefix + ((decimal)controlDB.getByName("HoliDayMast").Tables[0].Rows[0]["LastNo"] + 1000);
            HolidayMDBTests.SaveHoliday(new DateTime(2096, 1, 1), new DateTime(2096, 1, 1), "#L1");
            TestDb.Execute("UPDATE HoliDayMast SET HoliDayMastID = '" + highest + "' WHERE FromDt = '2096-01-01' AND HoliDayMastID NOT LIKE '" + prefix + "%'");

            controlDB.recreateControl();

            // After rebuilding, the next id is one past the highest id found in the table. For
            // example, a counter of 7 gives target 1007 and a next id of 1008.
            Assert.Equal(prefix + (decimal.Parse(highest.Substring(prefix.Length)) + 1), controlDB.NewPrimaryId("HoliDayMast"));
        }
    }
}
