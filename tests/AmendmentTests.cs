/*
 * Exercises AmendmentDB against a live database. Each test seeds rows with raw SQL through TestDb
 * and lists, in ChangeMeta and ChangeMetaDet rows, which table fields an amendment may touch. It
 * then posts an edited DataSet and reads the stored change back. AmendedParty builds that DataSet
 * by loading a PartyMast row and overwriting Name and PanNo, and Submit adds an insert-if-missing
 * before the post and returns the ChangeMast id. Together the tests follow an amendment through
 * post, re-post, approval, rejection, draft rejection, loading by id and saving back.
 */
using System;
using System.Data;
using System.Linq;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    [Collection("db")]
    public class AmendmentTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each fact, so no state is carried from one test to
        /// the next through this field.
        /// </summary>
        private readonly AmendmentDB amendmentDB = new AmendmentDB(TestDb.Login);

        /// <summary>A party (saved with SQL) loaded into a DataSet and amended as a form would: a new name and PAN.</summary>
        private static DataSet AmendedParty(string partyId, string name, string panNo)
        {
            // The row is loaded unchanged, so after the two assignments each edited column holds
            // the table's value as its Original version and the argument as its Current one.
            DataSet ds = new DataSet();
            DataBase db = new DataBase(TestDb.Login);
            // The connection is disposed once the fill is done; the filled DataSet stays usable
            // afterwards.
            using (IDbConnection cn = db.GetConnection())
                db.FillDataset(cn, CommandType.Text, "SELECT PartyMastId, Name, PanNo, mid, EDT, SlNo FROM PartyMast WHERE PartyMastId = '" + partyId + "'", ds, new[] { "PartyMast" });
            // The WHERE on the key gives at most one row, so an unknown id leaves the table empty
            // and Rows[0] throws here.
            ds.Tables["PartyMast"].Rows[0]["Name"] = name;
            ds.Tables["PartyMast"].Rows[0]["PanNo"] = panNo;
            return ds;
        }

        [Fact]
        public void AnAmendmentWaitsForApprovalWithItsChangedFieldsAndAReSubmissionReplacesIt()
        {
            // Fresh ids keep rows from earlier runs apart. The meta id is also the prefix of its
            // two detail ids, meta+"N" and meta+"P", which the change rows are checked against
            // below.
            string party = TestDb.NewId(), meta = TestDb.NewId();
            TestDb.Execute("INSERT INTO PartyMast (PartyMastId, Name, PanNo, mid, EDT, SlNo) VALUES ('" + party + "', 'Ravi', 'AAA1', 'M1', '2030-01-01', 0)");
            TestDb.Execute("INSERT INTO ChangeMeta (ChangeMetaId, FormId) VALUES ('" + meta + "', 'PARTY')");
            TestDb.Execute("INSERT INTO ChangeMetaDet (ChangeMetaDetId, ChangeMetaId, FactTbl, Tbl, Fld) VALUES ('" + meta + "N', '" + meta + "', 'PartyMast', 'PartyMast', 'Name'), ('" + meta + "P', '" + meta + "', 'PartyMast', 'PartyMast', 'PanNo')");

            // The party starts as Ravi/AAA1, so both configured fields differ and two change rows
            // are expected.
            Assert.True(amendmentDB.post("PartyMast", "PartyMastId", party, meta, AmendedParty(party, "Ravi Kumar", "AAA2"), new ErrorData()));
            string first = amendmentDB.getChangeMastId("PartyMast", party, meta);
            Assert.True(amendmentDB.isAmendData(party));
            DataTable changes = amendmentDB.getChangeMastDet(first).Tables[0];
            // Each change row is flattened to field:old:new:detail-id and sorted, so the check
            // depends neither on row order nor on the case Fld comes back in; the Name change, for
            // example, reads name:Ravi:Ravi Kumar:<meta>N.
            Assert.Equal(new[] { "name:Ravi:Ravi Kumar:" + meta + "N", "panno:AAA1:AAA2:" + meta + "P" },
                changes.Rows.Cast<DataRow>().Select(r => r["Fld"].ToString().ToLowerInvariant() + ":" + r["Old"] + ":" + r["New"] + ":" + r["ChangeMetaDetId"]).OrderBy(s => s));
            // The latest ChangeMast row for the key has the party as FactId. Both the meta lookup
            // by form id PARTY and the schema lookup by fact table return the two configured
            // fields.
            Assert.Equal(party, amendmentDB.getChangeMastLastOne("PartyMast", "PartyMastId", party).Tables[0].Rows[0]["FactId"]);
            Assert.Equal(2, amendmentDB.getChangeMetaDet(meta, "PARTY").Tables[0].Rows.Count);
            Assert.Equal(2, amendmentDB.getAmendSchema(meta, "PartyMast").Tables[0].Rows.Count);

            // getXmlDS is handed an empty clone of the party table and fills it from the stored
            // amendment, so the pending row holds the new Name as current and the old Name as its
            // Original version.
            DataSet pending = amendmentDB.getXmlDS(first, "PartyMast", "PartyMastId", party, AmendedParty(party, "", "").Clone());
            Assert.Equal("Ravi Kumar", pending.Tables["PartyMast"].Rows[0]["Name"]);
            Assert.Equal("Ravi", pending.Tables["PartyMast"].Rows[0]["Name", DataRowVersion.Original]);

            // the same party amended again: the first amendment is cancelled, one waits
            Assert.True(amendmentDB.post("PartyMast", "PartyMastId", party, meta, AmendedParty(party, "Ravi K", "AAA1"), new ErrorData()));
            // PanNo is back to the stored AAA1 in the second post, so Name is the field expected
            // to differ. Afterwards the first ChangeMast row has R = 2, and only the second
            // amendment is returned for the party.
            Assert.Equal(2, Convert.ToInt32(TestDb.Scalar("SELECT R FROM ChangeMast WHERE ChangeMastId = '" + first + "'")));
            DataTable waiting = amendmentDB.getChangeMastData("FactId = '" + party + "'").Tables[0];
            Assert.Single(waiting.Rows);
            Assert.Equal("Ravi K", amendmentDB.getChangeMastDet(waiting.Rows[0]["ChangeMastId"].ToString()).Tables[0].Rows[0]["New"]);
        }

        [Fact]
        public void AnAmendmentOfAMasterAndItsDetailKeepsTheChangesOfBothTables()
        {
            // SaveHoliday writes a one-day holiday for #L1. Its Remark starts as "Holiday " plus
            // the short date, which the expected old value below rebuilds.
            string holiday = HolidayMDBTests.SaveHoliday(new DateTime(2097, 5, 1), new DateTime(2097, 5, 1), "#L1"), meta = TestDb.NewId();
            TestDb.Execute("INSERT INTO ChangeMeta (ChangeMetaId, FormId) VALUES ('" + meta + "', 'HOLIDAY')");
            // Both details have the fact table HoliDayMast but name different tables, so one
            // amendment covers the master and its detail.
            TestDb.Execute("INSERT INTO ChangeMetaDet (ChangeMetaDetId, ChangeMetaId, FactTbl, Tbl, Fld) VALUES ('" + meta + "M', '" + meta + "', 'HoliDayMast', 'HoliDayMast', 'Remark'), ('" + meta + "G', '" + meta + "', 'HoliDayMast', 'HoliDayDet', 'IsGeneralHoliday')");
            HolidayMDS ds = new HolidayMDS();
            // FillByID loads both tables, so every edited column keeps the saved value as its
            // Original version.
            new HolidayMDB(TestDb.Login).FillByID(ds, holiday);
            ds.Tables["HoliDayMast"].Rows[0]["Remark"] = "Fair";
            // the fourth column of both tables: the change rows of the two tables are told apart
            ds.Tables["HoliDayDet"].Rows[0]["IsGeneralHoliday"] = (short)1;

            Assert.True(amendmentDB.post("HoliDayMast", "HoliDayMastID", holiday, meta, ds, new ErrorData()));
            DataTable changes = amendmentDB.getChangeMastDet(amendmentDB.getChangeMastId("HoliDayMast", holiday, meta)).Tables[0];
            // Sorting on Tbl.Fld puts the detail change first: IsGeneralHoliday goes from 0 to 1,
            // and Remark goes from the saved text to Fair.
            Assert.Equal(new[] { "HoliDayDet.IsGeneralHoliday:0:1:" + meta + "G", "HoliDayMast.Remark:Holiday " + new DateTime(2097, 5, 1).ToShortDateString() + ":Fair:" + meta + "M" },
                changes.Rows.Cast<DataRow>().Select(r => r["Tbl"] + "." + r["Fld"] + ":" + r["Old"] + ":" + r["New"] + ":" + r["ChangeMetaDetId"]).OrderBy(s => s));
        }

        /// <summary>A party and its amendment waiting for approval; the amendment's id.</summary>
        private string Submit(string party, string meta, string name)
        {
            // The row is inserted only on the first Submit for an id. A second call for the same
            // party therefore posts another amendment against the existing row instead of failing
            // on a duplicate key.
            if (TestDb.Scalar("SELECT PartyMastId FROM PartyMast WHERE PartyMastId = '" + party + "'") == null)
                TestDb.Execute("INSERT INTO PartyMast (PartyMastId, Name, PanNo, mid, EDT, SlNo) VALUES ('" + party + "', 'Ravi', 'AAA1', 'M1', '2030-01-01', 0)");
            // Only Name varies; PanNo stays AAA1, the value the inserted row starts with.
            Assert.True(amendmentDB.post("PartyMast", "PartyMastId", party, meta, AmendedParty(party, name, "AAA1"), new ErrorData()));
            return amendmentDB.getChangeMastId("PartyMast", party, meta);
        }

        private static int State(string changeMastId, string column)
        {
            // The column name is spliced into the SQL; the callers here pass T or R.
            return Convert.ToInt32(TestDb.Scalar("SELECT " + column + " FROM ChangeMast WHERE ChangeMastId = '" + changeMastId + "'"));
        }

        [Fact]
        public void ApprovalSettlesTheAmendmentsOfARowAndARejectionClearsTheRowsMark()
        {
            string party = TestDb.NewId();
            // Two amendments of one party, under the meta ids M-NAME and M-PAN, are pending at the
            // same time.
            string byName = Submit(party, "M-NAME", "Ravi K"), byPan = Submit(party, "M-PAN", "Ravi P");
            Assert.True(amendmentDB.isDataExistByPKID("PartyMast", party));
            // Approving the name amendment leaves its T at 0 and sets the other pending amendment
            // to 2. After that, isDataExistByPKID no longer finds the party.
            Assert.True(amendmentDB.changeApprove(byName, "PartyMast", "PartyMastId", party));
            Assert.Equal(new[] { 0, 2 }, new[] { State(byName, "T"), State(byPan, "T") });
            Assert.False(amendmentDB.isDataExistByPKID("PartyMast", party));

            string other = TestDb.NewId();
            string first = Submit(other, "M-NAME", "Ravi K"), second = Submit(other, "M-PAN", "Ravi P");
            DataSet approval = new DataSet();
            // Rather than returning a result, setChangeMastCommand leaves a DBCmdfact entry in
            // approval.ExtendedProperties. The states read straight afterwards show 5 for the
            // earlier amendment and 0 for the chosen one.
            amendmentDB.setChangeMastCommand(approval, second, "PartyMast", "PartyMastId", other);
            Assert.Equal(new[] { 5, 0 }, new[] { State(first, "T"), State(second, "T") });
            Assert.True(approval.ExtendedProperties.Contains("DBCmdfact"));

            string rejected = TestDb.NewId(), drafted = TestDb.NewId();
            string rejectedId = Submit(rejected, "M-NAME", "Ravi K"), draftedId = Submit(drafted, "M-NAME", "Ravi D");
            // Separate parties keep the rejection and the draft rejection apart. Afterwards
            // neither party is marked as amended, both ChangeMast rows have R = 2, the draft also
            // has T = 2, and the lowest R among the rejected amendment's ChangeDet rows is 2.
            Assert.True(amendmentDB.rejectAmendData(rejectedId, "PartyMast", "PartyMastId", rejected));
            Assert.True(amendmentDB.draftReject(draftedId, "PartyMast", "PartyMastId", drafted));
            Assert.False(amendmentDB.isAmendData(rejected));
            Assert.False(amendmentDB.isAmendData(drafted));
            Assert.Equal(new[] { 2, 2, 2 }, new[] { State(rejectedId, "R"), State(draftedId, "R"), State(draftedId, "T") });
            Assert.Equal(2, Convert.ToInt32(TestDb.Scalar("SELECT MIN(R) FROM ChangeDet WHERE ChangeMastId = '" + rejectedId + "'")));

            // an amendment that changes nothing is refused
            DataSet unchanged = AmendedParty(party, "Ravi", "AAA1");
            // AcceptChanges makes the current values the Original ones, so no field differs and
            // post returns false.
            unchanged.AcceptChanges();
            Assert.False(amendmentDB.post("PartyMast", "PartyMastId", party, "M-NAME", unchanged, new ErrorData()));
        }

        [Fact]
        public void AnAmendmentIsLoadedByIdAndSavedBack()
        {
            string party = TestDb.NewId();
            string id = Submit(party, "M-NAME", "Ravi K");
            ChangeMastDS ds = new ChangeMastDS();
            // fillByID fills the typed ChangeMastDS with the ChangeMast header and its changedet
            // rows.
            amendmentDB.fillByID(ds, id);
            Assert.Equal(party, ds.Tables["ChangeMast"].Rows[0]["FactId"]);
            Assert.Equal("Ravi K", ds.Tables["changedet"].Rows[0]["New"]);
            // getChangeMastById returns the amendment id in its BillNo column.
            Assert.Equal(id, amendmentDB.getChangeMastById(id).Tables[0].Rows[0]["BillNo"]);

            // Editing a header field and calling update with EntryEnum.Modify writes the field to
            // ChangeMast. It also leaves a BackLog row whose FactId is the amendment id.
            ds.Tables["ChangeMast"].Rows[0]["SystemName"] = "checker";
            Assert.True(amendmentDB.update(ds, EntryEnum.Modify, "ChangeMast", "ChangeMastId"));
            Assert.Equal("checker", TestDb.Scalar("SELECT SystemName FROM ChangeMast WHERE ChangeMastId = '" + id + "'"));
            Assert.NotNull(TestDb.Scalar("SELECT BackLogId FROM BackLog WHERE FactId = '" + id + "'"));
        }
    }
}
