/*
 * Tests the place, pin-code, location and temple-party data classes against a live database.
 * SavePlace and SaveVillage build a five-level chain of country, state, district, taluk and
 * village, and the pin, location and party tests reuse that chain. Every name is made unique with
 * TestDb.NewId, so the asserts see only the rows the test itself wrote. The tests expect some
 * posts to be refused with a DALException, and they check the message of that exception.
 */
using System;
using System.Data;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>
    /// xUnit runs the test classes of one collection one after another, so the classes marked "db"
    /// never use the database at the same time.
    /// </summary>
    [Collection("db")]
    public class PlaceMastDBTests
    {
        private readonly PlaceMastDB placeMastDB = new PlaceMastDB(TestDb.Login);

        /// <summary>A place saved as new under its parent (type 1 country ... 5 village).</summary>
        internal static string SavePlace(string name, string parentId, int type, string code = null)
        {
            // Each call gets its own data set, so one call never posts rows left over from an
            // earlier call.
            PlaceMastDS ds = new PlaceMastDS();
            // MasterRows.Entry puts a single row into the named table from the column and value
            // pairs and returns its new id. A code left as null is passed as a value like any
            // other.
            string id = MasterRows.Entry(ds, "PlaceMast", "PlaceName", name, "PlaceParentId", parentId, "Type", type, "Code", code);
            // The method is static and cannot reach the instance field, so it makes its own
            // PlaceMastDB. A refused post throws here, and the duplicate test relies on that.
            new PlaceMastDB(TestDb.Login).post(ds, EntryEnum.ADD);
            return id;
        }

        /// <summary>Country, state, district, taluk and village, with fresh names; [4] is the village.</summary>
        internal static string[] SaveVillage(string name)
        {
            // The country hangs under the "#ROOT" parent. Each later level takes the id returned
            // by the level above as its parent.
            string country = SavePlace("Country " + name, "#ROOT", 1);
            // Only the state gets a code. The location test later expects this "32" back as
            // statecode.
            string state = SavePlace("State " + name, country, 2, "32");
            string district = SavePlace("District " + name, state, 3);
            string taluk = SavePlace("Taluk " + name, district, 4);
            // The village is saved last. Index 4 is therefore the village, and the levels above it
            // sit at indexes 0 to 3 in order.
            return new[] { country, state, district, taluk, SavePlace(name, taluk, 5) };
        }

        [Fact]
        public void SavedPlacesAreReadLevelByLevel()
        {
            string name = "V" + TestDb.NewId();
            string[] p = SaveVillage(name);
            // A second village under the same taluk. It lets the taluk-wise list show that it
            // returns more than one row.
            string second = SavePlace("Another " + name, p[3], 5);

            // One village row carries the names of all four levels above it.
            DataRow village = placeMastDB.getVillageList(p[4]).Tables[0].Rows[0];
            Assert.Equal(new object[] { "Taluk " + name, "District " + name, "State " + name, "Country " + name },
                new[] { village["TalukName"], village["DistrictName"], village["StateName"], village["CountryName"] });
            // Both villages of the taluk are expected, with "Another …" before the bare name. That
            // matches sorting by name, since "A" comes before "V".
            Assert.Equal(new object[] { second, p[4] }, MasterRows.Column(placeMastDB.getVillageListByTalukID(p[3]), "villageId"));
            Assert.Equal(new object[] { p[1] }, MasterRows.Column(placeMastDB.getStateListByCountryID(p[0]), "StateId"));
            Assert.Equal(new object[] { p[2] }, MasterRows.Column(placeMastDB.getDistrictListByStateID(p[1]), "DistrictId"));
            // This method takes a raw condition on the District alias and not an id, so the state
            // id is quoted into the SQL text.
            Assert.Equal(new object[] { p[3] }, MasterRows.Column(placeMastDB.getTalukListByState("District.PlaceParentId = '" + p[1] + "'"), "talukid"));
            // Other tests also add countries, so this only checks that the new country is among
            // them.
            Assert.Contains(p[0], MasterRows.Column(placeMastDB.getCountryList(), "countryid"));
            Assert.Equal(p[3], placeMastDB.getTalukIDByPlaceMastID(p[4]));
            Assert.Equal(p[2], placeMastDB.getDistictIDByPlaceMastID(p[4]));
            // getByID takes a village and returns its parent, which is the taluk.
            Assert.Equal(p[3], placeMastDB.getByID(p[4]));
            Assert.Equal(p[4], placeMastDB.getIdByName(name, p[3]));
            Assert.Equal("Taluk " + name, placeMastDB.getTalukNameByTalukid(p[3]));
            // A district id given as a taluk id gives an empty string and no exception.
            Assert.Equal(string.Empty, placeMastDB.getTalukNameByTalukid(p[2]));

            PlaceMastDS ds = new PlaceMastDS();
            placeMastDB.fillByID(ds, p[4]);
            // Loading a place also fills LogMast, and the expected LogDesc is the place's own
            // name.
            Assert.Equal(name, ds.Tables["LogMast"].Rows[0]["LogDesc"]);
        }

        [Fact]
        public void APlaceNameIsRefusedTwiceUnderOneParentOnly()
        {
            string name = "V" + TestDb.NewId();
            string[] p = SaveVillage(name);
            // A second taluk under the same district, so the same village name can be tried under
            // a different parent.
            string otherTaluk = SavePlace("Taluk 2 " + name, p[2], 4);

            // The same name under the same taluk must be refused, and the message must say so.
            DALException error = Assert.Throws<DALException>(() => SavePlace(name, p[3], 5));
            Assert.Contains("DUPLICATE PLACE NAME", error.Message);
            // Under the other taluk the same name goes through without an exception.
            SavePlace(name, otherTaluk, 5);

            PlaceMastDS ds = new PlaceMastDS();
            placeMastDB.fillByID(ds, p[4]);
            // Changing another column of the saved village and posting it as Modify must succeed.
            // Its own unchanged name does not count as a duplicate.
            ds.Tables["PlaceMast"].Rows[0]["PlaceNameK"] = "Gramam";
            Assert.True(placeMastDB.post(ds, EntryEnum.Modify));
            // The two accepted villages share one name, so a lookup by that name finds both.
            Assert.Equal(2, MasterRows.Column(placeMastDB.getVillageListByName(name), "villageId").Length);
        }

        [Fact]
        public void ALocationGivesTheNamesOfItsVillageAndTheStateCode()
        {
            string name = "V" + TestDb.NewId();
            string[] p = SaveVillage(name);
            string loc = TestDb.NewId();
            // The location row points at the village and the state directly. LocDB then builds the
            // district and taluk names from the village.
            MasterRows.Insert("LocSec", "LocSecId", loc, "Name", "Branch", "VillageId", p[4], "StateId", p[1], "StateName", "State " + name);
            LocDB locDB = new LocDB(TestDb.Login);

            DataRow detail = locDB.getLocationDetail(loc).Tables[0].Rows[0];
            Assert.Equal(new object[] { "Branch", "District " + name, "State " + name, "Taluk " + name },
                new[] { detail["Name"], detail["DistrictName"], detail["StateName"], detail["TalukName"] });
            // The state's code is read back through the location.
            Assert.Equal("32", locDB.getByID(loc).Tables[0].Rows[0]["statecode"]);
        }
    }

    [Collection("db")]
    public class PinMastDBTests
    {
        private readonly PinMastDB pinMastDB = new PinMastDB(TestDb.Login);

        /// <summary>
        /// The row is only filled in here, so each test chooses whether to post it with post or
        /// with postEntryMode.
        /// </summary>
        private static PinMastDS newPin(string post, string pin, string districtId)
        {
            PinMastDS ds = new PinMastDS();
            MasterRows.Entry(ds, "PinMast", "Post", post, "PinCode", pin, "DistrictId", districtId);
            return ds;
        }

        [Fact]
        public void SavedPinCodesAreListedInTheirDistrictNewestFirst()
        {
            // A district hung straight under "#ROOT" is enough, because the pin tests only need a
            // district id.
            string district = PlaceMastDBTests.SavePlace("District " + TestDb.NewId(), "#ROOT", 3);
            // Six characters of a fresh id keep each run's pin code apart from earlier runs.
            string pin = TestDb.NewId().Substring(0, 6);
            pinMastDB.post(newPin("Aluva", pin, district), EntryEnum.ADD);
            PinMastDS second = newPin("Kalady", pin, district);
            pinMastDB.post(second, EntryEnum.ADD);
            // The id is read back from the data set after the post, so post must write the new
            // PinMastId into the row it saved.
            string id = second.Tables["PinMast"].Rows[0]["PinMastId"].ToString();

            DataSet list = pinMastDB.getPinMastList("DistrictId = '" + district + "'");
            // Kalady was posted second, and the list is expected newest first.
            Assert.Equal(new object[] { "Kalady", "Aluva" }, MasterRows.Column(list, "Post"));
            Assert.Equal(district, pinMastDB.getDistrictIDByPinMastID(id));
            // The post name is given with spaces around it, and the lookup is expected to ignore
            // them.
            Assert.Equal(id, pinMastDB.getPinMastIDByPostandPin(" Kalady ", pin));
            Assert.Equal(pin, pinMastDB.getByPinMastID(id).Tables[0].Rows[0]["PinCode"]);
            // The district name in the entity properties must match what PlaceMastDB gives for the
            // same id.
            Assert.Equal(PlaceName(district), pinMastDB.getEntityProperty(id).Tables[0].Rows[0]["DistrictName"]);
        }

        private static object PlaceName(string id)
        {
            return new PlaceMastDB(TestDb.Login).getPlaceNameById(id);
        }

        [Fact]
        public void APostAndPinIsRefusedTwiceAndAProposedOneWaitsOutOfTheList()
        {
            string district = PlaceMastDBTests.SavePlace("District " + TestDb.NewId(), "#ROOT", 3);
            string pin = TestDb.NewId().Substring(0, 6);
            pinMastDB.post(newPin("Angamaly", pin, district), EntryEnum.ADD);

            // Here the duplicate text sits on the inner exception, not on the message itself.
            DALException error = Assert.Throws<DALException>(() => pinMastDB.post(newPin("Angamaly", pin, district), EntryEnum.ADD));
            Assert.Equal("DUPLICATE POST", error.InnerException.Message);
            // A different pin passes the duplicate check. Posted through entry mode with 1, it
            // returns true but stays out of the district list, which keeps only the first post.
            Assert.True(pinMastDB.postEntryMode(newPin("Angamaly", pin + "1", district), EntryEnum.ADD, 1));
            Assert.Single(pinMastDB.getPinMastList("DistrictId = '" + district + "'").Tables[0].Rows);
        }
    }

    [Collection("db")]
    public class TemplePartyMastDBTests
    {
        [Fact]
        public void ASavedPartyIsFoundByNumberWithThePlaceOfItsAddress()
        {
            TemplePartyMastDB partyDB = new TemplePartyMastDB(TestDb.Login);
            string no = TestDb.NewId().Substring(0, 10), name = "V" + TestDb.NewId();
            TemplePartyMastDS ds = new TemplePartyMastDS();
            // The party row is added straight to the table with a fresh id, a unique party number
            // and the location "#L1".
            MasterRows.Add(ds.Tables["PartyMastTemple"], "PartyMastTempleId", TestDb.NewId(), "PartyNo", no, "Name", "Devotee", "LocId", "#L1");
            Assert.True(partyDB.post(ds, EntryEnum.Insert));
            // The party is found again by its number, and that id is used for everything after.
            string id = partyDB.getByPartyNo(no);
            string village = PlaceMastDBTests.SaveVillage(name)[4];
            // The address row links the party to the new village. getPlaceByPartyId follows that
            // link to return the village name.
            MasterRows.Insert("AddressTemple", "AddressTempleId", TestDb.NewId(), "PartyMastId", id, "PlaceMastId", village);

            TemplePartyMastDS loaded = new TemplePartyMastDS();
            partyDB.fillByID(loaded, id);
            Assert.Equal("Devotee", loaded.Tables["PartyMastTemple"].Rows[0]["Name"]);
            // The condition is raw SQL, and it must match exactly this one party.
            Assert.Equal(new object[] { id }, MasterRows.Column(partyDB.partyListByCondi("PartyNo = '" + no + "'"), "PartyMastTempleId"));
            Assert.Equal(name, partyDB.getPlaceByPartyId(id).Tables[0].Rows[0]["PlaceName"]);
        }
    }
}
