/*
 * Unit tests for the SQL text that DALHelper builds from a DataTable's columns; no database is
 * used. Both tests compare exact strings, so any change to spacing or column order in the builders
 * fails them.
 */
using System.Data;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    public class DALHelperTests
    {
        /// <summary>
        /// A three-column table whose CDT column is read-only, so both builders must leave it out.
        /// </summary>
        private static DataTable holidayTable()
        {
            DataTable dt = new DataTable("HoliDayMast");
            dt.Columns.Add("HoliDayMastID");
            dt.Columns.Add("Name");
            dt.Columns.Add("CDT").ReadOnly = true;
            return dt;
        }

        [Fact]
        public void MergeStatementMatchesOnTheTableKeyAndLeavesOutReadOnlyColumns()
        {
            string sql = DALHelper.getMargeStatementUsingTable(holidayTable());

            // The statement matches on HoliDayMastID, and its update sets every writable column,
            // the key included.
            Assert.Equal("MERGE HoliDayMast  as target USING (VALUES (@HoliDayMastID,@Name)) as source (HoliDayMastID,Name)"
                + " ON target.HoliDayMastID = source.HoliDayMastID   WHEN MATCHED  THEN UPDATE SET  target.HoliDayMastID= source.HoliDayMastID, target.Name= source.Name"
                + " WHEN NOT MATCHED THEN INSERT(HoliDayMastID,Name) VALUES ( source.HoliDayMastID, source.Name);", sql);
        }

        [Fact]
        public void SelectStatementReadsNoRowsOfTheWritableColumns()
        {
            Assert.Equal("select HoliDayMastID,Name from HoliDayMast where 1=2", DALHelper.getselectStatementUsingTable(holidayTable()));
        }
    }
}
