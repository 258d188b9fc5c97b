/*
 * Integration tests for DataBase, the helper that runs SQL on a given connection or transaction
 * and saves DataSets inside a caller's transaction. Each test opens a connection with
 * GetConnection and may start a transaction on it. The transaction is then committed, rolled back,
 * or disposed uncommitted, and the result is checked. Holiday entries built through
 * HolidayMDBTests serve as the saved data, and prepareDsForUpdation is called on a DataSet before
 * it is passed to post or UpdateDataset.
 */
using System;
using System.Data;
using System.Data.Common;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    [Collection("db")]
    public class DataBaseTests
    {
        private readonly DataBase db = new DataBase(TestDb.Login);

        [Fact]
        public void RunsSqlOnAConnection()
        {
            string id = TestDb.NewId();
            using (IDbConnection cn = db.GetConnection())
            {
                // Every read helper is exercised on one connection, reading back the row inserted
                // here as a scalar, a DataSet, a DataTable and a reader.
                Assert.Equal(1, db.ExecuteNonQuery(cn, CommandType.Text, "INSERT INTO LocSec (LocSecId, Name, AcActId) VALUES ('" + id + "', 'Branch " + id + "', '#BRAC')"));
                Assert.Equal("#BRAC", db.ExecuteScalar(cn, CommandType.Text, "SELECT AcActId FROM LocSec WHERE LocSecId = '" + id + "'"));
                Assert.Equal(1, db.ExecuteScalar(cn, CommandType.Text, "SELECT COUNT(*) FROM LocSec WHERE LocSecId = '" + id + "'"));
                Assert.Equal("Branch " + id, db.ExecuteDataset(cn, CommandType.Text, "SELECT Name FROM LocSec WHERE LocSecId = '" + id + "'").Tables[0].Rows[0][0]);
                Assert.Single(db.ExecuteDatatable(cn, CommandType.Text, "SELECT * FROM LocSec WHERE LocSecId = '" + id + "'").Rows);
                using (IDataReader reader = db.ExecuteReader(cn, CommandType.Text, "SELECT Name FROM LocSec WHERE LocSecId = '" + id + "'"))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("Branch " + id, reader.GetString(0));
                }

                DataSet ds = new DataSet();
                // Two statements in one command fill two tables, named in order by the array.
                db.FillDataset(cn, CommandType.Text, "SELECT * FROM LocSec WHERE LocSecId = '" + id + "'; SELECT * FROM Company WHERE R = 0 AND T = 0", ds, new[] { "LocSec", "Company" });
                Assert.Equal("#BRAC", ds.Tables["LocSec"].Rows[0]["AcActId"]);
                // The Company row with R = 0 and T = 0 already exists in the test database.
                Assert.Single(ds.Tables["Company"].Rows);
            }
        }

        [Fact]
        public void RunsSqlInATransactionThatRollsBack()
        {
            string id = TestDb.NewId();
            using (IDbConnection cn = db.GetConnection())
            {
                using (IDbTransaction tran = cn.BeginTransaction())
                {
                    db.ExecuteNonQuery(tran, CommandType.Text, "INSERT INTO LocSec (LocSecId, Name) VALUES ('" + id + "', 'Temporary')");
                    // Reads made through the transaction see the row it has not yet committed.
                    Assert.Equal("Temporary", db.ExecuteScalar(tran, CommandType.Text, "SELECT Name FROM LocSec WHERE LocSecId = '" + id + "'"));
                    Assert.Single(db.ExecuteDataset(tran, CommandType.Text, "SELECT Name FROM LocSec WHERE LocSecId = '" + id + "'").Tables[0].Rows);
                    tran.Rollback();
                }
                // After Rollback the plain connection finds no row, and ExecuteScalar returns null
                // rather than DBNull.
                Assert.Null(db.ExecuteScalar(cn, CommandType.Text, "SELECT Name FROM LocSec WHERE LocSecId = '" + id + "'"));
            }
        }

        [Fact]
        public void SavesANewEntryWithItsDaysAndQueuesItForTheHeadOffice()
        {
            // IsVPNUpdate is a static setting, so it is reset in finally to keep later tests from
            // queuing entries for the head office.
            Settings.companyInfo.IsVPNUpdate = true;
            try
            {
                string id = HolidayMDBTests.SaveHoliday(new DateTime(2095, 1, 1), new DateTime(2095, 1, 2), "#L1");

                // A range from 2095-01-01 to 2095-01-02 gives two HoliDayDet rows.
                Assert.Equal(2, TestDb.Scalar("SELECT COUNT(*) FROM HoliDayDet WHERE HoliDayMastID = '" + id + "' AND PhId = '01'"));
                Assert.Equal("HoliDayMast", TestDb.Scalar("SELECT FactTblName FROM LogMast WHERE FactTableId = '" + id + "'"));
                Assert.Equal("1", TestDb.Scalar("SELECT IsNewData FROM DataForHO WHERE FactTableId = '" + id + "' AND FactTable = 'HoliDayMast'"));
            }
            finally
            {
                Settings.companyInfo.IsVPNUpdate = false;
            }
        }

        [Fact]
        public void AModificationKeepsTheOldEntryInTheBackLog()
        {
            string id = HolidayMDBTests.SaveHoliday(new DateTime(2095, 2, 1), new DateTime(2095, 2, 1), "#L1");
            HolidayMDS ds = new HolidayMDS();
            using (IDbConnection cn = db.GetConnection())
                db.FillDatasetByID(ds, cn, "HoliDayMastID", id);
            ds.Tables["HoliDayMast"].Rows[0]["Remark"] = "Moved";

            // The DataSet is prepared before the connection opens, then posted in the caller's
            // transaction and committed.
            db.prepareDsForUpdation(ds, "HoliDayMast", EntryEnum.Modify);
            using (IDbConnection cn = db.GetConnection())
            using (IDbTransaction tran = cn.BeginTransaction())
            {
                new HolidayMDB(TestDb.Login).post(ds, EntryEnum.Modify, tran, db);
                tran.Commit();
            }

            Assert.Equal("Moved", TestDb.Scalar("SELECT Remark FROM HoliDayMast WHERE HoliDayMastID = '" + id + "'"));
            // The BackLog entry for the holiday is expected to hold an xmlDs containing "Holiday".
            Assert.Contains("Holiday", (string)TestDb.Scalar("SELECT xmlDs FROM BackLog WHERE FactId = '" + id + "' AND FactTblName = 'HoliDayMast'"));
        }

        [Fact]
        public void AFailedSaveRollsBackAndThrowsWithTheDataSet()
        {
            string id = HolidayMDBTests.SaveHoliday(new DateTime(2095, 3, 1), new DateTime(2095, 3, 1), "#L1");
            // A second entry is built, and its second detail row takes an existing HoliDayDetID
            // from the first entry, so the insert is expected to fail partway.
            HolidayMDS again = HolidayMDBTests.NewHoliday(new DateTime(2095, 3, 2), new DateTime(2095, 3, 3), "#L1", 0);
            string newId = again.Tables["HoliDayMast"].Rows[0]["HoliDayMastID"].ToString();
            again.Tables["HoliDayDet"].Rows[1]["HoliDayDetID"] = TestDb.Scalar("SELECT HoliDayDetID FROM HoliDayDet WHERE HoliDayMastID = '" + id + "'");

            db.prepareDsForUpdation(again, "HoliDayMast", EntryEnum.Insert);
            DALException error;
            // The transaction is never committed, and post is expected to throw.
            using (IDbConnection cn = db.GetConnection())
            using (IDbTransaction tran = cn.BeginTransaction())
                error = Assert.Throws<DALException>(() => new HolidayMDB(TestDb.Login).post(again, EntryEnum.Insert, tran, db));

            // The exception carries the very DataSet that was posted, and the new master row is
            // absent, so nothing of the failed insert remains.
            Assert.Same(again, error.DataSet);
            Assert.Null(TestDb.Scalar("SELECT HoliDayMastID FROM HoliDayMast WHERE HoliDayMastID = '" + newId + "'"));
        }

        [Fact]
        public void LoadsAnEntryByIdWithABlankRowForAnEmptyTable()
        {
            // The end date is before the start date. The reloaded detail table is expected to hold
            // one blank row carrying only the master id.
            HolidayMDS ds = HolidayMDBTests.NewHoliday(new DateTime(2095, 4, 1), new DateTime(2095, 3, 31), "#L1", 0);
            string id = ds.Tables["HoliDayMast"].Rows[0]["HoliDayMastID"].ToString();
            db.prepareDsForUpdation(ds, "HoliDayMast", EntryEnum.Insert);
            using (IDbConnection cn = db.GetConnection())
            using (IDbTransaction tran = cn.BeginTransaction())
            {
                // UpdateDataset is called directly with the master table and its key column,
                // instead of going through post.
                db.UpdateDataset(ds, EntryEnum.Insert, tran, "HoliDayMast", "HoliDayMastID");
                tran.Commit();
            }

            HolidayMDS loaded = new HolidayMDS();
            using (IDbConnection cn = db.GetConnection())
                db.FillDatasetByID(loaded, cn, "HoliDayMastID", id);
            Assert.Equal(new DateTime(2095, 4, 1), loaded.Tables["HoliDayMast"].Rows[0]["FromDt"]);
            Assert.Equal(id, loaded.Tables["HoliDayDet"].Rows[0]["HoliDayMastID"]);
            Assert.Equal(DBNull.Value, loaded.Tables["HoliDayDet"].Rows[0]["Dt"]);
        }

        [Fact]
        public void TheEntryDateIsTheServerClockInIndia()
        {
            // GetEntrydt is expected to fall within one minute of UTC plus five and a half hours.
            DateTime india = DateTime.UtcNow.AddHours(5.5);
            Assert.InRange(db.GetEntrydt(), india.AddMinutes(-1), india.AddMinutes(1));
        }
    }
}
