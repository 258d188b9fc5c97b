/*
 * Tests the period-slab tables and the calculation templates. A slab table is a dated header with
 * numbered slabs; each slab has a lower bound, an optional upper bound and a rate kept in
 * Provision1. NewSlabTable builds one from flat number triples. The tests then post the tables and
 * ask which table applies on a date, and which slab fits a length of time or an amount. Entry-mode
 * posting and a refused template post are also covered.
 */
using System;
using System.Data;
using System.Linq;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>
    /// Runs one class at a time with the other "db" classes, so their rows and counts do not mix.
    /// </summary>
    [Collection("db")]
    public class PrdSlabTrDBTests
    {
        private readonly PrdSlabTrDB prdSlabTrDB = new PrdSlabTrDB(TestDb.Login);

        /// <summary>A slab table from the date, in the unit, with slabs [from, to) and their rates.</summary>
        private static PrdSlabTrDS NewSlabTable(string typeId, DateTime dt, string unit, params decimal[] boundsAndRates)
        {
            // The header and its slabs are built in one data set, and post saves them together.
            PrdSlabTrDS ds = new PrdSlabTrDS();
            string id = TestDb.NewId();
            // Rows.Add fills the first header columns by position: id, date from which it applies,
            // a name and the slab type.
            DataRow head = ds.Tables["PrdSlabTr"].Rows.Add(id, dt, "Slabs from " + dt.ToShortDateString(), typeId);
            // IntwlPrdType gives the unit in which period lengths are measured. The tests use "M"
            // for months and "D" for days.
            head["IntwlPrdType"] = unit;
            // Each header takes a transaction number from TranDB.getTranNo before it is posted.
            head["TNo"] = TranDB.getTranNo(TestDb.Login);
            // The numbers are read three at a time as lower bound, upper bound and rate. For (0,
            // 12, 6, 12, -1, 7) that gives Slab 1 from 0 to 12 at 6 and Slab 2 from 12 upward at
            // 7.
            for (int i = 0; i < boundsAndRates.Length; i += 3)
            {
                // The slab number i / 3 + 1 runs 1, 2, 3 and also names the slab, so the asserts
                // can look for "Slab 2".
                DataRow slab = ds.Tables["PrdSlabTrDet"].Rows.Add(TestDb.NewId(), id, "Slab " + (i / 3 + 1), i / 3 + 1, boundsAndRates[i], (short)1);
                // A negative upper bound is stored as DBNull. That leaves the last slab with no
                // upper bound.
                slab["TAmount"] = boundsAndRates[i + 1] < 0 ? (object)DBNull.Value : boundsAndRates[i + 1];
                slab["TInclude"] = (short)0;
                // The rate goes into Provision1. The period lookup reports it under that name and
                // also as IntRate.
                slab["Provision1"] = boundsAndRates[i + 2];
            }
            return ds;
        }

        [Fact]
        public void ASlabTableIsSavedAndTheSlabOfAPeriodOrAnAmountFound()
        {
            string type = AllmastDBTests.SaveMaster(TestDb.NewId(), "Deposit interest", null);
            // The older table applies from April 2020 with two slabs. The current one applies from
            // April 2023 with three, and both belong to the same new type.
            PrdSlabTrDS old = NewSlabTable(type, new DateTime(2020, 4, 1), "M", 0, 12, 6, 12, -1, 7);
            PrdSlabTrDS current = NewSlabTable(type, new DateTime(2023, 4, 1), "M", 0, 12, 6.5m, 12, 24, 7.5m, 24, -1, 8);
            Assert.True(prdSlabTrDB.post(old, EntryEnum.Insert));
            Assert.True(prdSlabTrDB.post(current, EntryEnum.Insert));
            string oldId = old.Tables["PrdSlabTr"].Rows[0]["PrdSlabTrId"].ToString(), id = current.Tables["PrdSlabTr"].Rows[0]["PrdSlabTrId"].ToString();

            // For January 2022 only the 2020 table has started, so it is the one returned. For
            // 2024 the newer start date wins.
            Assert.Equal(oldId, prdSlabTrDB.getTopPrdSlabTrID(type, "2022-01-01"));
            Assert.Equal(id, prdSlabTrDB.getTopPrdSlabTrID(type, "2024-01-01"));
            Assert.Equal(id, prdSlabTrDB.getTopPrdSlabTrList("PrdSlabTr.PrdSlabTypeId = '" + type + "'").Tables[0].Rows[0]["PrdSlabTrId"]);
            // The full list holds both tables, newest start date first.
            Assert.Equal(new object[] { id, oldId }, prdSlabTrDB.getPrdSlabTrList("PrdSlabTr.PrdSlabTypeId = '" + type + "'").Tables[0].Rows.Cast<DataRow>().Select(r => r["PrdSlabTrId"]).ToArray());
            Assert.Equal(2, prdSlabTrDB.getPrdSlabTrNameByPrdSlabTypeID(type).Tables[0].Rows.Count);

            // From 10 January 2023 to 10 January 2024 is exactly 12 months, so the lower bound of
            // Slab 2 counts as inside: rate 7.5.
            Assert.Equal(7.5m, prdSlabTrDB.getPeriodSlab(id, "2023-01-10", "2024-01-10").Tables[0].Rows[0]["Provision1"]);
            // One day less is under 12 months, which falls in Slab 1 at 6.5.
            Assert.Equal(6.5m, prdSlabTrDB.getPeriodSlab(id, "2023-01-10", "2024-01-09").Tables[0].Rows[0]["Provision1"]);
            // About 48 months is past the open-ended third slab's lower bound of 24, so the rate
            // is 8.
            Assert.Equal(8m, prdSlabTrDB.getPeriodSlab(id, "2020-01-10", "2024-01-09").Tables[0].Rows[0]["IntRate"]);
            // Amounts follow the same rule: 12 lies in Slab 2 because a lower bound is inclusive,
            // 11.99 lies in Slab 1, and -1 matches no slab.
            Assert.Equal("Slab 2", prdSlabTrDB.getAmountSlab(id, 12).Tables[0].Rows[0]["Name"]);
            Assert.Equal("Slab 1", prdSlabTrDB.getAmountSlab(id, 11.99m).Tables[0].Rows[0]["Name"]);
            Assert.Empty(prdSlabTrDB.getAmountSlab(id, -1).Tables[0].Rows);
        }

        [Fact]
        public void TheSlabsOfATableAreLoadedAndListed()
        {
            string type = AllmastDBTests.SaveMaster(TestDb.NewId(), "Loan interest", null);
            // A second master record is used as a slab sub-type, to check that the slab list gives
            // its name.
            string senior = AllmastDBTests.SaveMaster(TestDb.NewId(), "Senior citizen", null);
            // This table counts in days: 0 to 90 at 5, then 90 upward at 6.
            PrdSlabTrDS ds = NewSlabTable(type, new DateTime(2024, 4, 1), "D", 0, 90, 5, 90, -1, 6);
            // Only the second slab gets the sub-type, so the filtered list at the end expects
            // exactly one row.
            ds.Tables["PrdSlabTrDet"].Rows[1]["PrdSlSubType"] = senior;
            Assert.True(prdSlabTrDB.post(ds, EntryEnum.Insert));
            string id = ds.Tables["PrdSlabTr"].Rows[0]["PrdSlabTrId"].ToString();

            PrdSlabTrDS loaded = new PrdSlabTrDS();
            prdSlabTrDB.fillByID(loaded, id);
            Assert.Equal(2, loaded.Tables["PrdSlabTrDet"].Rows.Count);
            Assert.Equal(type, prdSlabTrDB.getentityproperty(id).Tables[0].Rows[0]["PrdSlabTypeId"]);
            // The slabs come back in slab-number order.
            Assert.Equal(new object[] { "Slab 1", "Slab 2" }, prdSlabTrDB.getPrdSlabs(id).Tables[0].Rows.Cast<DataRow>().Select(r => r["Name"]).ToArray());
            Assert.Equal(6m, prdSlabTrDB.getPrdSlabTrDetByPrdSlabTrID(id).Tables[0].Rows[1]["IntRate"]);
            DataTable all = prdSlabTrDB.getPrdSlabTrDetListBycondi("PrdSlabTr.PrdSlabTrID = '" + id + "' AND PrdSlabTrDetALL.PrdSlSubType IS NOT NULL").Tables[0];
            Assert.Equal("Senior citizen", all.Rows.Cast<DataRow>().Single()["PrdSlSubTypeName"]);
            // 1 January to 30 March 2024 is 89 days (31 + 29 + 29, since 2024 is a leap year),
            // which stays in the first slab at 5. One more day makes 90 and reaches the second
            // slab at 6.
            Assert.Equal(5m, prdSlabTrDB.getPeriodSlab(id, "2024-01-01", "2024-03-30").Tables[0].Rows[0]["Provision1"]);
            Assert.Equal(6m, prdSlabTrDB.getPeriodSlab(id, "2024-01-01", "2024-03-31").Tables[0].Rows[0]["Provision1"]);
        }

        [Fact]
        public void AnEntryModeSlabTableWaitsForApproval()
        {
            string type = AllmastDBTests.SaveMaster(TestDb.NewId(), "Proposed", null);
            PrdSlabTrDS ds = NewSlabTable(type, new DateTime(2024, 4, 1), "D", 0, -1, 4);
            // Posted through entry mode with 1, the save still returns true.
            Assert.True(prdSlabTrDB.postEntryMode(ds, EntryEnum.Insert, 1));
            string id = ds.Tables["PrdSlabTr"].Rows[0]["PrdSlabTrId"].ToString();

            // The R column of the header is read straight from the table, and 10 is expected.
            Assert.Equal(10, Convert.ToInt32(TestDb.Scalar("SELECT R FROM PrdSlabTr WHERE PrdSlabTrId = '" + id + "'")));
            // A table saved this way is not offered as the current one: the lookup gives an empty
            // string even for a date after its start.
            Assert.Equal(string.Empty, prdSlabTrDB.getTopPrdSlabTrID(type, "2025-01-01"));
        }
    }

    [Collection("db")]
    public class CalcTmpDBTests
    {
        [Fact]
        public void ATemplateIsSavedWithItsLinesAndListed()
        {
            CalcTmpDB calcTmpDB = new CalcTmpDB(TestDb.Login);
            CalcTmpDS ds = new CalcTmpDS();
            string id = TestDb.NewId(), name = "Gold loan " + id;
            // The header columns are filled by position: id, date, template name and "admin".
            DataRow head = ds.Tables["CalcTmpM"].Rows.Add(id, new DateTime(2024, 4, 1), name, "admin");
            head["TNo"] = TranDB.getTranNo(TestDb.Login);
            // Each line gets its own id, the header id, and then its values by position. This one
            // has 1.5 and 0, the account "#AC1" and 2 as its last value.
            ds.Tables["CalcTmpD"].Rows.Add(TestDb.NewId(), id, "P", 1.5m, 0m, null, "L", "#AC1", 2);
            ds.Tables["CalcTmpD"].Rows.Add(TestDb.NewId(), id, "A", 0m, 50m, null, "F", "#AC2", 1);
            Assert.True(calcTmpDB.post(ds, EntryEnum.Insert));

            CalcTmpDS loaded = new CalcTmpDS();
            calcTmpDB.fillByID(loaded, id);
            Assert.Equal(2, loaded.Tables["CalcTmpD"].Rows.Count);
            Assert.Equal(name, calcTmpDB.getentityproperty(id).Tables[0].Rows[0]["TmpName"]);
            // The lines come back #AC2 before #AC1, which follows the last value given to each
            // line, 1 before 2.
            Assert.Equal(new object[] { "#AC2", "#AC1" }, calcTmpDB.getCalcTmpByID(id).Tables[0].Rows.Cast<DataRow>().Select(r => r["AcmastId"]).ToArray());
            Assert.Single(calcTmpDB.getCalcTmpMList("CalcTmpM.CalcTmpMId = '" + id + "'").Tables[0].Rows);
            // Other tests may add templates, so the full list is only searched for this template's
            // name.
            Assert.Contains(calcTmpDB.getCalcTmps().Tables[0].Rows.Cast<DataRow>(), r => (string)r["TmpName"] == name);
            // The same rows are posted again as Insert, with the template name and TNo cleared,
            // and this time the post must throw a DALException.
            ds.Tables["CalcTmpM"].Rows[0]["TmpName"] = null;
            ds.Tables["CalcTmpM"].Rows[0]["TNo"] = DBNull.Value;
            Assert.Throws<DALException>(() => calcTmpDB.post(ds, EntryEnum.Insert));
        }
    }
}
