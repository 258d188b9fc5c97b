/*
 * Tests master-data classes by saving rows through their post or postEntryMode methods, or
 * inserting them with MasterRows.Insert, and then reading them back through each class's list,
 * lookup and fill methods. MasterRows.Entry returns the new row's id, and MasterRows.Column gives
 * a column's values as an array, so the order that came back can be compared directly. Generated
 * ids and tags in every key and filter keep rows from other runs out of the expected counts and
 * orders. A few tests check refusals: duplicate words, narrations or denominations raise
 * exceptions with fixed messages. Others check that an entry saved in mode 1 is left out of the
 * lists.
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
    public class FormDBTests
    {
        [Fact]
        public void FormsAreSavedLookedUpAndTheirRemarkEdited()
        {
            FormDB formDB = new FormDB(TestDb.Login);
            string a = "F" + TestDb.NewId(), b = "F" + TestDb.NewId();
            foreach (string id in new[] { a, b })
            {
                FormDS ds = new FormDS();
                // MasterRows.Add takes column and value pairs for the new row.
                MasterRows.Add(ds.Tables["Form"], "FormId", id, "Remark", "Form " + id, "LocId", "#L1");
                Assert.True(formDB.post(ds, EntryEnum.Insert));
            }

            // getFormIDIsExist returns the id when the form exists and an empty string when it
            // does not.
            Assert.Equal(a, formDB.getFormIDIsExist(a));
            Assert.Equal(string.Empty, formDB.getFormIDIsExist("F" + TestDb.NewId()));
            // The ids are compared through the sorted helpers, so the order in which getByCondi
            // returns the rows does not matter.
            Assert.Equal(MasterRows.Sorted(a, b), MasterRows.Set(formDB.getByCondi("FormId IN ('" + a + "','" + b + "')"), "FormName"));

            FormDS loaded = new FormDS();
            formDB.fillByID(loaded, a);
            loaded.Tables["Form"].Rows[0]["Remark"] = "Edited";
            // Modify writes the edited remark onto the existing row, which the next query reads
            // back.
            Assert.True(formDB.post(loaded, EntryEnum.Modify));
            Assert.Equal("Edited", formDB.getByCondi("FormId = '" + a + "'").Tables[0].Rows[0]["Remark"]);
        }
    }

    [Collection("db")]
    public class LangDictDBTests
    {
        [Fact]
        public void AWordIsTranslatedInTheLanguageOfTheSettingsAndRefusedTwice()
        {
            LangDictDB langDictDB = new LangDictDB(TestDb.Login);
            // The current language is kept so the finally block can restore it.
            string word = "Water " + TestDb.NewId(), lang = Settings.generalSetting.lang;
            foreach (string[] w in new[] { new[] { word, "Vellam", "ML" }, new[] { "Rice " + word, "Ari", "ML" } })
            {
                LangDictDS ds = new LangDictDS();
                MasterRows.Entry(ds, "LangDict", "EngWord", w[0], "LangWord", w[1], "Lang", w[2]);
                Assert.True(langDictDB.post(ds, EntryEnum.ADD));
            }

            // The language setting is static and shared with other tests, so it is always restored
            // in finally.
            Settings.generalSetting.lang = "ML";
            try
            {
                // getWordByEnglisth translates into the language of the settings, here ML.
                Assert.Equal("Vellam", langDictDB.getWordByEnglisth(word));
                // The list holds both saved words: the plain word and the one prefixed with "Rice
                // ".
                Assert.Equal(2, MasterRows.Column(langDictDB.getLangDictList(), "EngWord").Count(e => ((string)e).EndsWith(word)));
            }
            finally
            {
                Settings.generalSetting.lang = lang;
            }
            Assert.Equal("Ari", langDictDB.getByWord("Rice " + word, "ML"));
            // getByWord takes the language explicitly; there is no HI entry yet, so the result is
            // empty.
            Assert.Equal(string.Empty, langDictDB.getByWord(word, "HI"));

            LangDictDS again = new LangDictDS();
            MasterRows.Entry(again, "LangDict", "EngWord", word, "LangWord", "Neer", "Lang", "ML");
            // The same English word in the same language is refused with this message. ThrowsAny
            // also accepts exception types derived from Exception.
            Assert.Equal("DUPLICATE : THIS ENGLISH WORD ALREADY FOUND", Assert.ThrowsAny<Exception>(() => langDictDB.post(again, EntryEnum.ADD)).Message);

            LangDictDS otherLanguage = new LangDictDS();
            MasterRows.Entry(otherLanguage, "LangDict", "EngWord", word, "LangWord", "Paani", "Lang", "HI");
            // The same word in another language is accepted.
            Assert.True(langDictDB.post(otherLanguage, EntryEnum.ADD));
            Assert.Equal("Paani", langDictDB.getByWord(word, "HI"));
        }
    }

    [Collection("db")]
    public class CommentMastDBTests
    {
        [Fact]
        public void CommentsOnAnEntryAreListedByDateAndAProposedOneWaits()
        {
            CommentMastDB commentDB = new CommentMastDB(TestDb.Login);
            string fact = TestDb.NewId();
            CommentMastDS later = new CommentMastDS(), earlier = new CommentMastDS(), proposed = new CommentMastDS();
            // Entry returns the id of the new comment, which the later lookups use.
            string laterId = MasterRows.Entry(later, "CommentMast", "Dt", new DateTime(2088, 3, 2), "Note", "Paid", "UN", "#ADMIN", "FactTableId", fact);
            MasterRows.Entry(earlier, "CommentMast", "Dt", new DateTime(2088, 3, 1), "Note", "Called", "UN", "#ADMIN", "FactTableId", fact);
            MasterRows.Entry(proposed, "CommentMast", "Dt", new DateTime(2088, 3, 3), "Note", "Waiting", "UN", "#ADMIN", "FactTableId", fact);
            Assert.True(commentDB.post(later, EntryEnum.Insert));
            Assert.True(commentDB.post(earlier, EntryEnum.Insert));
            // postEntryMode with 1 saves the comment as a proposal.
            Assert.True(commentDB.postEntryMode(proposed, EntryEnum.Insert, 1));

            // Listed by date, "Called" (day 1) comes before "Paid" (day 2). "Waiting" is left out
            // because it is only proposed.
            Assert.Equal(new object[] { "Called", "Paid" }, MasterRows.Column(commentDB.getCommentList(fact), "Note"));
            Assert.Equal("Paid", commentDB.getentityproperty(laterId).Tables[0].Rows[0]["Note"]);
            CommentMastDS loaded = new CommentMastDS();
            commentDB.fillByID(loaded, laterId);
            Assert.Equal(fact, loaded.Tables["CommentMast"].Rows[0]["FactTableId"]);
        }
    }

    [Collection("db")]
    public class InstallerNoteDBTests
    {
        [Fact]
        public void NotesAreSavedAndTheLatestOneIsFound()
        {
            InstallerNoteDB noteDB = new InstallerNoteDB(TestDb.Login);
            string[] ids = { TestDb.NewId(), TestDb.NewId() };
            foreach (string id in ids)
            {
                InstallerNoteDS ds = new InstallerNoteDS();
                MasterRows.Add(ds.Tables["InstallerNote"], "InstallerNoteId", id, "ModuleId", "#ACC", "DevDesc", "Note " + id);
                Assert.True(noteDB.post(ds, EntryEnum.Insert));
            }

            // The second note saved is the one getLastInstallerNoteId returns.
            Assert.Equal(ids[1], noteDB.getLastInstallerNoteId());
            Assert.Contains(ids[0], MasterRows.Column(noteDB.getInstallerNoteList(), "InstallerNoteId"));
            Assert.Equal("Note " + ids[0], noteDB.getEntityProperty(ids[0]).Tables[0].Rows[0]["DevDesc"]);
            Assert.Equal("#ACC", noteDB.fillDsByID(ids[1]).Tables[0].Rows[0]["ModuleId"]);
            InstallerNoteDS loaded = new InstallerNoteDS();
            noteDB.fillByID(loaded, ids[0]);
            // EDT was never set on the row, yet it comes back filled after post.
            Assert.NotEqual(DBNull.Value, loaded.Tables["InstallerNote"].Rows[0]["EDT"]);
        }
    }

    [Collection("db")]
    public class IFSCCodeDBTests
    {
        [Fact]
        public void TheSearchTriesTheCodeThenTheBankThenTheBranchThenTheMicr()
        {
            IFSCCodeDB ifscDB = new IFSCCodeDB(TestDb.Login);
            // The tag is a 12-character upper-case piece of a new id, so every code, branch and
            // MICR value is unique to this run.
            string tag = TestDb.NewId().Substring(0, 12).ToUpper();
            MasterRows.Insert("IFSCCodeList", "IFSCMastId", "FDRL" + tag, "BKName", "Federal", "BranchName", "Aluva " + tag, "MICRCode", "M" + tag, "City", "Aluva");
            MasterRows.Insert("IFSCCodeList", "IFSCMastId", "SBIN" + tag, "BKName", "State Bank", "BranchName", "Kalady " + tag, "MICRCode", "N" + tag, "City", "Kalady");
            string column;

            // Lower-case text still finds the upper-case code, and the column it matched is
            // reported in capitals.
            Assert.Equal(new object[] { "FDRL" + tag }, MasterRows.Column(ifscDB.getIFSCCODELIST("fdrl" + tag, "1 = 1", out column), "IFSCMastId"));
            Assert.Equal("IFSCMASTID", column);
            // No code or bank name matches, so the branch name is tried; the condition also keeps
            // the branch in its city.
            Assert.Equal(new object[] { "SBIN" + tag }, MasterRows.Column(ifscDB.getIFSCCODELIST("Kalady " + tag, "City = 'Kalady'", out column), "IFSCMastId"));
            Assert.Equal("BRANCHNAME", column);
            // The condition rules out the only branch that matches, so no rows come back and the
            // column is empty.
            Assert.Empty(ifscDB.getIFSCCODELIST("Kalady " + tag, "City = 'Aluva'", out column).Tables[0].Rows);
            Assert.Equal(string.Empty, column);
            // Typed text that equals the MICR code finds its bank.
            Assert.Equal("Federal", ifscDB.getIFSCCodeByTypedText("M" + tag).Tables[0].Rows[0]["BKName"]);
            Assert.Equal(2, ifscDB.getIFSCCODELISTByCondi("IFSCMastId LIKE '%" + tag + "'").Tables[0].Rows.Count);
        }
    }

    [Collection("db")]
    public class TaxActDBTests
    {
        private readonly TaxActDB taxActDB = new TaxActDB(TestDb.Login);

        /// <summary>
        /// Saves a tax act and returns its id. The result of post is not checked here.
        /// </summary>
        private static string saveTaxAct(string code, string name, string gs)
        {
            TaxActDS ds = new TaxActDS();
            string id = MasterRows.Entry(ds, "TaxAct", "TaxCode", code, "Name", name, "GS", gs);
            new TaxActDB(TestDb.Login).post(ds, EntryEnum.Insert);
            return id;
        }

        [Fact]
        public void TaxActsAreSavedAndTheGoodsOnesAreTheHsnCodes()
        {
            string tag = TestDb.NewId();
            // Rice is goods ("G") and Repair is services ("S").
            string rice = saveTaxAct("1006" + tag, "Rice", "G"), repair = saveTaxAct("9987" + tag, "Repair", "S");
            // An item that points at the rice act, for getItemTaxActId.
            MasterRows.Insert("ItMast", "ItMastId", tag, "TaxActId", rice);

            // The expected order puts repair before rice for both list methods.
            Assert.Equal(new object[] { repair, rice }, MasterRows.Column(taxActDB.getTaxAcActList("TaxCode LIKE '%" + tag + "'"), "TaxActID"));
            Assert.Equal(new object[] { repair, rice }, MasterRows.Column(taxActDB.getTaxAcActListByCondi("TaxCode LIKE '%" + tag + "'"), "TaxActId"));
            object[] hsn = MasterRows.Column(taxActDB.getHSNCodeList(), "TaxActId");
            Assert.Contains(rice, hsn);
            // The HSN list holds goods acts only, so the services act is missing.
            Assert.DoesNotContain(repair, hsn);
            Assert.Contains(repair, MasterRows.Column(taxActDB.getTaxAcAct(), "TaxActID"));
            Assert.Equal("1006" + tag, taxActDB.getTaxCodeByTaxActId(rice));
            Assert.Equal("Repair", taxActDB.getTaxActName(repair));
            Assert.Equal(rice, taxActDB.getItemTaxActId(tag));
            Assert.Equal("S", taxActDB.getEntityProperty(repair).Tables[0].Rows[0]["GS"]);
            TaxActDS loaded = new TaxActDS();
            taxActDB.fillByID(loaded, rice);
            // fillByID also fills LogMast, with the act's name as LogDesc.
            Assert.Equal("Rice", loaded.Tables["LogMast"].Rows[0]["LogDesc"]);
        }

        [Fact]
        public void TheGstRateHistoryIsNewestFirstWithItsTaxAccounts()
        {
            string tag = TestDb.NewId(), act = saveTaxAct("1006" + tag, "Rice", "G");
            MasterRows.Insert("AcMast", "AcMastId", "IN" + tag, "Account", "Input GST");
            MasterRows.Insert("AcMast", "AcMastId", "OUT" + tag, "Account", "Output GST");
            MasterRows.Insert("VatClass", "VatClassId", "H" + tag, "Name", "GST");
            MasterRows.Insert("VatClass", "VatClassId", "C" + tag, "Name", "GST 5%", "InputTaxAcMastId", "IN" + tag, "OutputTaxAcMastId", "OUT" + tag);
            // Rates are year - 2012: 5 from the 2017 row and 10 from the 2022 row.
            foreach (int year in new[] { 2017, 2022 })
                MasterRows.Insert("ItVatGrpDet", "ItVatGrpDetId", TestDb.NewId(), "TaxActId", act, "TaxRate", year - 2012, "WefDt", new DateTime(year, 7, 1),
                    "VatClassHeadId", "H" + tag, "VatClassId", "C" + tag);

            DataTable rates = taxActDB.getGstTaxSettingList(act).Tables[0];
            // The newest rate comes first, so 10 comes before 5.
            Assert.Equal(new object[] { 10m, 5m }, rates.Rows.Cast<DataRow>().Select(r => (object)Convert.ToDecimal(r["TaxRate"])).ToArray());
            // The tax name comes from the head class, and the input and output accounts from the
            // class's own account ids.
            Assert.Equal(new object[] { "GST", "Input GST", "Output GST", "1006" + tag },
                new[] { rates.Rows[0]["TAxName"], rates.Rows[0]["InputAccount"], rates.Rows[0]["OutPutAccount"], rates.Rows[0]["TAxCode"] });
        }
    }

    [Collection("db")]
    public class PickListTests
    {
        [Fact]
        public void TheTaxSectionsNaturesPartyClassesAndGodownsArePickedWhenLiveAndOfTypeTwo()
        {
            string tag = TestDb.NewId();
            // Each variant is a letter, a Type and an R: A is Type 2 and live, B is Type 1, and C
            // is Type 2 with R 1. Only A should be picked.
            foreach (object[] r in new[] { new object[] { "A", 2, 0 }, new object[] { "B", 1, 0 }, new object[] { "C", 2, 1 } })
            {
                MasterRows.Insert("TaxSection", "TaxSectionId", r[0] + tag, "SectionName", "194" + r[0], "Type", r[1], "R", r[2]);
                MasterRows.Insert("TDSNature", "TDSNatureId", r[0] + tag, "TDSNname", "Nature " + r[0], "TDSNEntityId", tag, "Type", r[1], "R", r[2]);
                MasterRows.Insert("TDSPartyClass", "TDSPartyClassId", r[0] + tag, "ClassName", "Class " + r[0], "TDSPartyTypeCode", "C", "Type", r[1], "R", r[2]);
                // GodCategory has no Type column, so B is given T 1 and the others T 0.
                MasterRows.Insert("GodCategory", "GodCategoryId", r[0] + tag, "Name", "Godown " + r[0], "T", (int)r[1] == 1 ? 1 : 0, "R", r[2]);
            }
            // The filter starts with a space because it is a fragment the list method adds to its
            // own query.
            string mine = " TaxSectionId LIKE '%" + tag + "'";

            Assert.Equal(new object[] { "A" + tag }, MasterRows.Column(new TaxSectionDB(TestDb.Login).getTaxSectionList(mine), "TaxSectionID"));
            Assert.Equal(new object[] { "A" + tag }, MasterRows.Column(new TDSNatureDB(TestDb.Login).getByTDSNentityID(tag), "TDSNatureID"));
            // The same filter is reused by swapping in the party class key column.
            Assert.Equal(new object[] { "A" + tag }, MasterRows.Column(new TDSPartyClassDB(TestDb.Login).getTDSPartyClassList(mine.Replace("TaxSectionId", "TDSPartyClassId")), "TDSPartyClassID"));
            // getGodCategory takes no filter, so the ids are cut to this run's tag after they are
            // read.
            Assert.Equal(new object[] { "A" + tag }, MasterRows.Column(new GodDB(TestDb.Login).getGodCategory(), "GodCategoryid").Where(i => ((string)i).EndsWith(tag)).ToArray());
        }
    }

    [Collection("db")]
    public class DenomiDBTests
    {
        private static DataSet denomination(string locId, DateTime dt, decimal opCash, decimal clCash)
        {
            DataSet ds = new DataSet();
            DataTable t = ds.Tables.Add("Denomi");
            // The table is built by hand with DenomiId as its primary key. R and T default to 0 so
            // every new row starts live.
            t.PrimaryKey = new[] { t.Columns.Add("DenomiId") };
            foreach (string c in new[] { "LocId", "TNo", "PhId", "mid", "uid", "BID" })
                t.Columns.Add(c);
            t.Columns.Add("Dt", typeof(DateTime));
            t.Columns.Add("EDT", typeof(DateTime));
            foreach (string c in new[] { "OpCash", "OpDenomiCash", "ClCash", "ClDenomiCash" })
                t.Columns.Add(c, typeof(decimal));
            t.Columns.Add("R", typeof(short)).DefaultValue = (short)0;
            t.Columns.Add("T", typeof(short)).DefaultValue = (short)0;
            MasterRows.Add(t, "DenomiId", TestDb.NewId(), "LocId", locId, "Dt", dt, "OpCash", opCash, "OpDenomiCash", opCash, "ClCash", clCash, "ClDenomiCash", clCash,
                "TNo", TranDB.getTranNo(TestDb.Login));
            return ds;
        }

        [Fact]
        public void ALocationHasOneDenominationADay()
        {
            DenomiDB denomiDB = new DenomiDB(TestDb.Login);
            string loc = TestDb.NewId();
            // Two days at one location: the first opens at 100 and closes at 250, and the second
            // opens at 250 and closes at 75.
            DataSet first = denomination(loc, new DateTime(2087, 5, 1), 100, 250), second = denomination(loc, new DateTime(2087, 5, 2), 250, 75);
            Assert.True(denomiDB.post(first, EntryEnum.New));
            Assert.True(denomiDB.post(second, EntryEnum.New));
            string id = first.Tables["Denomi"].Rows[0]["DenomiId"].ToString();

            Assert.Equal(250m, denomiDB.getDenomination("2087-05-01", loc).Tables[0].Rows[0]["ClCash"]);
            // The newest day comes first: 75, then 250.
            Assert.Equal(new object[] { 75m, 250m }, MasterRows.Column(denomiDB.getDenominationList("LocId = '" + loc + "'"), "ClCash"));
            Assert.Equal(100m, denomiDB.getentityproperty(id).Tables[0].Rows[0]["OpCash"]);
            DataSet again = denomination(loc, new DateTime(2087, 5, 1), 1, 1);
            // A second denomination for the same location and day is refused. The DALException
            // wraps an inner exception whose message is "DUPLICATE ENTRY".
            Assert.Equal("DUPLICATE ENTRY", Assert.Throws<DALException>(() => denomiDB.post(again, EntryEnum.New)).InnerException.Message);
        }
    }

    [Collection("db")]
    public class WatchDogDBTests
    {
        [Fact]
        public void EventsAreListedUnverifiedFirstWithTheirLocation()
        {
            WatchDogDB watchDogDB = new WatchDogDB(TestDb.Login);
            string fact = TestDb.NewId(), loc = TestDb.NewId(), older = TestDb.NewId(), newer = TestDb.NewId();
            // The location row makes the PhId of the events resolve to a name.
            MasterRows.Insert("LocSec", "LocSecId", loc, "Name", "Aluva");
            MasterRows.Insert("WatchDog", "WatchDogId", older, "FactId", fact, "PhId", loc, "Description", "Back-dated", "Dt", new DateTime(2089, 1, 1));
            MasterRows.Insert("WatchDog", "WatchDogId", newer, "FactId", fact, "PhId", loc, "Description", "Edited", "Dt", new DateTime(2089, 1, 2));

            DataSet list = watchDogDB.getWatchDogEventByCondi("FactId = '" + fact + "'");
            // Both events are unverified, and the newer one is listed first.
            Assert.Equal(new object[] { newer, older }, MasterRows.Column(list, "WatchDogID"));
            Assert.Equal("Aluva", list.Tables[0].Rows[0]["locsecName"]);
            Assert.True(watchDogDB.updateVerified(newer));
            // Once the newer event is verified, the unverified older one comes first.
            Assert.Equal(new object[] { older, newer }, MasterRows.Column(watchDogDB.getWatchDogEventByCondi("FactId = '" + fact + "'"), "WatchDogID"));
            // Verified is stored as a short set to 1.
            Assert.Equal((short)1, watchDogDB.getById(newer).Tables[0].Rows[0]["Verified"]);
        }
    }

    [Collection("db")]
    public class SupportLogDBTests
    {
        [Fact]
        public void ANewSupportLogIsWrittenAndOtherEntriesAreNot()
        {
            SupportLogDB supportLogDB = new SupportLogDB(TestDb.Login);
            SupportLogDS added = new SupportLogDS(), other = new SupportLogDS();
            string id = MasterRows.Entry(added, "SupportLog", "Dt", DateTime.Today, "Description", "Printer setup");
            string otherId = MasterRows.Entry(other, "SupportLog", "Dt", DateTime.Today, "Description", "Not kept");

            // An entry posted in NEW mode is written.
            Assert.True(supportLogDB.post(added, EntryEnum.NEW));
            Assert.True(supportLogDB.post(other, EntryEnum.Insert));
            Assert.Equal("Printer setup", TestDb.Scalar("SELECT Description FROM SupportLog WHERE SupportLogId = '" + id + "'"));
            // The entry posted with Insert leaves no row, so Scalar returns null.
            Assert.Null(TestDb.Scalar("SELECT Description FROM SupportLog WHERE SupportLogId = '" + otherId + "'"));
        }
    }

    [Collection("db")]
    public class VehicleMastDBTests
    {
        [Fact]
        public void VehiclesAreListedByNameAndAProposedOneWaits()
        {
            VehicleMastDB vehicleDB = new VehicleMastDB(TestDb.Login);
            string tag = TestDb.NewId();
            VehicleMastDS van = new VehicleMastDS(), bus = new VehicleMastDS(), car = new VehicleMastDS();
            string vanId = MasterRows.Entry(van, "VehicleMast", "VehicleNo", "KL07" + tag, "VehicleName", "Van");
            string busId = MasterRows.Entry(bus, "VehicleMast", "VehicleNo", "KL08" + tag, "VehicleName", "Bus");
            MasterRows.Entry(car, "VehicleMast", "VehicleNo", "KL09" + tag, "VehicleName", "Car");
            Assert.True(vehicleDB.post(van, EntryEnum.Insert));
            Assert.True(vehicleDB.post(bus, EntryEnum.Insert));
            // The car is saved as a proposal through entry mode 1 and is not expected in the list.
            Assert.True(vehicleDB.postEntryMode(car, EntryEnum.Insert, 1));

            // Only the two posted vehicles are listed, the bus before the van.
            Assert.Equal(new object[] { busId, vanId }, MasterRows.Column(vehicleDB.getVehicleListByCondi("VehicleNo LIKE '%" + tag + "'"), "VehicleMastId"));
            Assert.Contains(vanId, MasterRows.Column(vehicleDB.getVehicleList(), "VehicleMastId"));
            Assert.Equal("KL07" + tag, vehicleDB.getentityproperty(vanId).Tables[0].Rows[0]["VehicleNo"]);
            Assert.Equal("Bus", vehicleDB.getVehicleNameByID(busId));
            VehicleMastDS loaded = new VehicleMastDS();
            vehicleDB.fillByID(loaded, busId);
            // fillByID also fills LogMast, with the vehicle's name as LogDesc.
            Assert.Equal("Bus", loaded.Tables["LogMast"].Rows[0]["LogDesc"]);
        }
    }

    [Collection("db")]
    public class StudentAcnoDBTests
    {
        [Fact]
        public void StudentsAreFoundByAccountElseByNameWithTheirRollNumber()
        {
            StudentAcnoDB studentDB = new StudentAcnoDB(TestDb.Login);
            string parent = TestDb.NewId(), course = TestDb.NewId();
            // Both students share the parent and location. ST/2 has roll 12 with suffix A; ST/1
            // has roll 7 with suffix B.
            MasterRows.Insert("Student", "AcMastId", TestDb.NewId(), "AcParentId", parent, "LocId", "#L1", "Account", "ST/2", "Name", "Anu Joseph", "Pfix", "ST", "VcNo", 2, "RollNo", 12, "RollSfix", "A");
            MasterRows.Insert("Student", "AcMastId", TestDb.NewId(), "AcParentId", parent, "LocId", "#L1", "Account", "ST/1", "Name", "Biju Joseph", "Pfix", "ST", "VcNo", 1, "RollNo", 7, "RollSfix", "B");
            MasterRows.Insert("CourseMast", "CourseMastId", course, "Name", "BSc", "Code", course);
            string column;

            // "ST/" matches both accounts, so the matching column is reported as ACCOUNT.
            DataSet byAccount = studentDB.getListByAccountOrName(parent, "#L1", "ST/", out column, 0);
            Assert.Equal("ACCOUNT", column);
            // Roll joins the number and suffix. ST/1 comes first with "7B", then ST/2 with "12A".
            Assert.Equal(new object[] { "7B", "12A" }, MasterRows.Column(byAccount, "Roll"));
            // With 1 as the last argument, "Joseph" matches both names and the column is NAME.
            Assert.Equal(2, studentDB.getListByAccountOrName(parent, null, "Joseph", out column, 1).Tables[0].Rows.Count);
            Assert.Equal("NAME", column);
            // The same text with 0 as the last argument finds no rows and reports an empty column.
            Assert.Empty(studentDB.getListByAccountOrName(parent, null, "Joseph", out column, 0).Tables[0].Rows);
            Assert.Equal(string.Empty, column);
            // Sub numbers come back in account order, ST/1 before ST/2.
            Assert.Equal(new object[] { "ST/1", "ST/2" }, MasterRows.Column(studentDB.getSubNumberListByCondi("student.AcParentId = '" + parent + "'"), "Account"));
            Assert.Equal("BSc", studentDB.getCourse("code = '" + course + "'").Tables[0].Rows[0]["Name"]);
        }
    }
}
