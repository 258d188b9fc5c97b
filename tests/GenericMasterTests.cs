/*
 * Exercises the generic master classes AllmastDB, AllmastGroupDB and PLCodeMastDB. A master is
 * saved through post with a LogMast row beside the master row, then read back through the list,
 * lookup and condition queries. SaveMaster and SaveCode are shared builders, also called by
 * AllmastGroupDBTests and other classes. Each test draws new ids from TestDb.NewId and filters by
 * them, so rows already in the shared database do not enter the comparisons.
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
    /// In the "db" collection, so it never runs in parallel with the other database tests.
    /// </summary>
    [Collection("db")]
    public class AllmastDBTests
    {
        private readonly AllmastDB allmastDB = new AllmastDB(TestDb.Login);

        /// <summary>A generic master saved through AllmastDB.post as a new entry.</summary>
        internal static string SaveMaster(string entityId, string name, string parentId, short type = 2, Action<DataRow> fill = null, string strConn = null)
        {
            // Rows.Add fills the first two columns, id and name; the other columns are set one by
            // one below.
            AllmastDS ds = new AllmastDS();
            string id = TestDb.NewId();
            DataRow row = ds.Tables["Allmast"].Rows.Add(id, name);
            row["EntityId"] = entityId;
            // A null parent is written as DBNull.
            row["AllParentId"] = parentId ?? (object)DBNull.Value;
            row["Type"] = type;
            row["LocId"] = "#L1";
            // fill lets a caller set further columns before the save.
            if (fill != null)
                fill(row);
            // The LogMast row carries a new id, the master's id and the table name "Allmast".
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "Allmast");
            // With a strConn the save goes to the database that string names. Either way, post
            // must return true.
            Assert.True(strConn == null ? new AllmastDB(TestDb.Login).post(ds, EntryEnum.NewEntry) : new AllmastDB(TestDb.Login).post(ds, EntryEnum.NewEntry, strConn));
            return id;
        }

        /// <summary>
        /// Reads one column of the first table, in row order, for comparison with expected ids.
        /// </summary>
        private static object[] Ids(DataSet ds, string column = "AllMastId")
        {
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[column]).ToArray();
        }

        [Fact]
        public void AMasterKeepsItsAncestorsAndRefusesARepeatedName()
        {
            string entity = TestDb.NewId();
            // Three levels: Top and Middle of type 1, and Item of the default type 2.
            string top = SaveMaster(entity, "Top", null, 1);
            string middle = SaveMaster(entity, "Middle", top, 1);
            string item = SaveMaster(entity, "Item", middle);

            // getAllListByParentID reaches every depth: under Top it finds both Middle and Item.
            // The sides are sorted, so row order does not matter.
            Assert.Equal(new[] { middle, item }.OrderBy(i => i), Ids(allmastDB.getAllListByParentID(top)).OrderBy(i => i));
            // AllList keeps one row per ancestor of Item, and SlNo rises to 2 for its two levels.
            Assert.Equal(2, Convert.ToInt32(TestDb.Scalar("SELECT max(SlNo) FROM AllList WHERE AllMastId = '" + item + "'")));
            // A second "Item" in the same entity fails with a DALException whose inner message is
            // "DUPLICATE NAME", even under another parent.
            Assert.Equal("DUPLICATE NAME", Assert.Throws<DALException>(() => SaveMaster(entity, "Item", top)).InnerException.Message);

            AllmastDS ds = new AllmastDS();
            allmastDB.fillByID(ds, item);
            // Item is moved straight under Top and renamed through an edit.
            ds.Tables["Allmast"].Rows[0]["AllParentId"] = top;
            ds.Tables["Allmast"].Rows[0]["Name"] = "Item moved";
            Assert.True(allmastDB.post(ds, EntryEnum.EditEntry));
            // After the edit, Middle has no descendants and Item keeps a single ancestor row.
            Assert.Empty(allmastDB.getAllListByParentID(middle).Tables[0].Rows);
            Assert.Equal(1, Convert.ToInt32(TestDb.Scalar("SELECT count(*) FROM AllList WHERE AllMastId = '" + item + "'")));
            Assert.Equal(top, allmastDB.getParentById(item));
            Assert.Equal("Item moved", allmastDB.getNameByID(item));
        }

        [Fact]
        public void AMasterIsSavedInTheDatabaseItsConnectionStringNames()
        {
            // The connection string of a second database, made by swapping the database name in
            // "DefaultDB".
            string other = System.Configuration.ConfigurationManager.ConnectionStrings["DefaultDB"].ConnectionString.Replace("Database=backend", "Database=backend2");
            string id = TestDb.NewId(), name = "Elsewhere " + id;
            AllmastDS ds = new AllmastDS();
            DataRow row = ds.Tables["Allmast"].Rows.Add(id, name);
            row["EntityId"] = id;
            row["Type"] = 2;
            row["LocId"] = "#L1";
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "Allmast");
            // post with this string writes the master into the second database.
            Assert.True(allmastDB.post(ds, EntryEnum.NewEntry, other));

            AllmastDS loaded = new AllmastDS();
            allmastDB.fillByID(loaded, id, other);
            Assert.Equal(name, loaded.Tables["Allmast"].Rows[0]["Name"]);
            Assert.Single(allmastDB.getByEntityID(id, other).Tables[0].Rows);
            // Nothing reached the default database.
            Assert.Null(TestDb.Scalar("SELECT Name FROM AllMast WHERE AllMastId = '" + id + "'"));

            // the list of a master two levels down names its parent and grandparent, both read in that database
            string item = SaveMaster(id, "Item", SaveMaster(id, "Middle", id, 1, null, other), 2, null, other);
            // A DataBase for the second string with the default provider counts Item's AllList
            // rows there: two, one for Middle and one for the entity's first master as
            // grandparent.
            DataBase otherDb = new DataBase(DataBase.getDefaultProviderName(), other, TestDb.Login);
            using (IDbConnection cn = otherDb.GetConnection())
                Assert.Equal(2, Convert.ToInt32(otherDb.ExecuteScalar(cn, CommandType.Text, "SELECT count(*) FROM AllList WHERE AllMastId = '" + item + "'")));
        }

        [Fact]
        public void OneMasterIsReadField()
        {
            string entity = TestDb.NewId(), caste = TestDb.NewId(), series = TestDb.NewId();
            // The fill sets the columns the lookups below read back; PName has spaces on both
            // sides.
            string id = SaveMaster(entity, "Fisher", null, 2, r => { r["AllActId"] = "#ACT"; r["NoMastId"] = series; r["SecId"] = "#S1"; r["PName"] = " Print name "; r["AllLinkID"] = caste; });

            Assert.Equal("Fisher", allmastDB.getByID(id).Tables[0].Rows[0]["Name"]);
            Assert.Equal(entity, allmastDB.getentityproperty(id).Tables[0].Rows[0]["EntityId"]);
            Assert.Equal("#ACT", allmastDB.getActIdByID(id));
            // getPrintOrdName returns the print name trimmed.
            Assert.Equal("Print name", allmastDB.getPrintOrdName(id));
            // getReligionByCasteID returns the master's AllLinkID.
            Assert.Equal(caste, allmastDB.getReligionByCasteID(id));
            Assert.Equal(id, allmastDB.getByAllLinkID(caste).Tables[0].Rows[0]["AllMastId"]);
            using (IDbConnection cn = new DataBase(TestDb.Login).GetConnection())
            {
                Assert.Equal(series, allmastDB.getNoID(id, cn));
                Assert.Equal("#S1", allmastDB.getNoIDSecID(id, cn).Tables[0].Rows[0]["SecId"]);
                // With no parent, getParentById gives an empty string.
                Assert.Equal(string.Empty, allmastDB.getParentById(id, cn));
            }
            DataSet typed = new AllmastDS();
            // getAllMastType fills the typed DataSet's Allmast table with this one master.
            allmastDB.getAllMastType(typed, id);
            Assert.Single(typed.Tables["Allmast"].Rows);
        }

        [Fact]
        public void MastersAreListedByParentEntitySuperGroupAndCondition()
        {
            string entity = TestDb.NewId(), super = TestDb.NewId();
            string group = SaveMaster(entity, "Godowns", null, 1, r => r["AllGrpCode"] = "GD");
            string b = SaveMaster(entity, "B store", group, 2, r => { r["AllSuperId"] = super; r["InheritID"] = group; r["NameK"] = "B-k"; });
            // B is saved before A, yet every list compared in order below gives A first.
            string a = SaveMaster(entity, "A store", group, 2, r => { r["AllSuperId"] = super; r["PhId"] = "#L1"; });
            string filter = TestDb.NewId();
            // A master under '#VFG', read back by getVoucherFilterGroup.
            SaveMaster(filter, "Filter", "#VFG");

            // getByParentID gives the two stores in order, and not the group itself.
            Assert.Equal(new object[] { a, b }, Ids(allmastDB.getByParentID(group)));
            Assert.Equal(new[] { a, b }.OrderBy(i => i), Ids(allmastDB.getGodCategory(group)).OrderBy(i => i));
            Assert.Equal(new object[] { a, b }, Ids(allmastDB.getByEntityID(entity)));
            // The extra condition narrows the entity's list down to B.
            Assert.Equal(new object[] { b }, Ids(allmastDB.getByEntityID(entity, 0, string.Empty, "Allmast.NameK = 'B-k'")));
            Assert.Empty(Ids(allmastDB.getByEntityID(entity, 1, null)));
            Assert.Equal(new object[] { a, b }, Ids(allmastDB.getByEntityIDWithT(entity, null)));
            Assert.Equal(new object[] { a, b }, Ids(allmastDB.getListByEntityID(entity)));
            Assert.Equal(new object[] { group }, Ids(allmastDB.getGrpListByEntityID(entity)));
            // getByAllGrpCode can return other groups coded "GD" from other tests, so only this
            // group is kept.
            Assert.Equal(new object[] { group }, Ids(allmastDB.getByAllGrpCode("GD", 1)).Where(i => (string)i == group).ToArray());
            Assert.Equal(new object[] { a, b }, Ids(allmastDB.getByAllSuperID(super)));
            // The quoted list is spliced into the SQL as given; 'none' matches nothing.
            Assert.Equal(new object[] { a, b }, Ids(allmastDB.getByAllSuperIDINList("'" + super + "', 'none'")));
            // The two ids joined by "','" match both masters; the sides are sorted before
            // comparing.
            Assert.Equal(new[] { a, b }.OrderBy(i => i), Ids(allmastDB.getByAllmastID(a + "','" + b)).OrderBy(i => i));
            Assert.Equal(new object[] { group }, Ids(allmastDB.getByAllmastID(group, 1)));
            Assert.Equal(new object[] { b }, Ids(allmastDB.getByInheritID(group)));
            Assert.Equal("B-k", allmastDB.getNameKByCondi("Allmast.AllMastId = '" + b + "'"));
            string condi = "Allmast.EntityId = '" + entity + "'";
            Assert.Equal(new object[] { a, b }, Ids(allmastDB.getListByCondi(condi)));
            Assert.Equal(new object[] { a, b }, Ids(allmastDB.getByCondi(condi)));
            Assert.Equal(new object[] { a, b }, Ids(allmastDB.getAllMastList(condi)));
            Assert.Equal(new object[] { group }, Ids(allmastDB.getAllMastType1List(condi)));
            Assert.Equal(new object[] { a, b }, Ids(allmastDB.getPriceListAndStockValueMethod(condi)));
            Assert.Equal(new object[] { a, b }, Ids(allmastDB.getByEntityIDWithLoc(entity)));
            // The filter group is the one master saved for the filter entity.
            Assert.Equal(new object[] { TestDb.Scalar("SELECT AllMastId FROM AllMast WHERE EntityId = '" + filter + "'") }, Ids(allmastDB.getVoucherFilterGroup(filter)));
            using (IDbConnection cn = new DataBase(TestDb.Login).GetConnection())
                Assert.Equal(new object[] { a, b }, Ids(allmastDB.getByCondi(condi, cn)));
        }

        [Fact]
        public void VoucherTypesAreListedWithTheRightsOfALocation()
        {
            string entity = TestDb.NewId(), series = TestDb.NewId();
            TestDb.Execute("INSERT INTO NoMast (NoMastId, Name) VALUES ('" + series + "', 'Series " + series + "')");
            // Both voucher types use the same number series; only Journal carries an AllLinkID.
            string open = SaveMaster(entity, "Cash", null, 2, r => { r["NoMastId"] = series; r["Pfix"] = "C"; });
            string guarded = SaveMaster(entity, "Journal", null, 2, r => { r["NoMastId"] = series; r["AllLinkID"] = "#X"; });
            // Cash has IsSelectedRight 0. Journal has 1, and its only right is at '#L2'.
            TestDb.Execute("INSERT INTO BillTypeSet (BillTypeSetId, AllmastID, IsSelectedRight) VALUES ('" + TestDb.NewId() + "', '" + open + "', 0), ('" + TestDb.NewId() + "', '" + guarded + "', 1)");
            TestDb.Execute("INSERT INTO BillRight (BillRightId, AllmastId, BillLocId, BillSecId) VALUES ('" + TestDb.NewId() + "', '" + guarded + "', '#L2', '#ALL')");
            string condi = "Allmast.EntityId = '" + entity + "'";

            // getVcTypeByCondi lists Cash alone.
            Assert.Equal(new object[] { open }, Ids(allmastDB.getVcTypeByCondi(condi)));
            Assert.Equal(new object[] { open, guarded }, Ids(allmastDB.getVcTypeListByCondi(condi)));
            // At '#L1' only Cash is allowed; at '#L2' Journal's right adds it to the list.
            Assert.Equal(new object[] { open }, Ids(allmastDB.getRightVcTypeListByCondi(condi, "#L1", "#S1")));
            Assert.Equal(new object[] { open, guarded }, Ids(allmastDB.getRightVcTypeListByCondi(condi, "#L2", "#S1")));
            // The series appears once, though both types use it.
            Assert.Equal(new object[] { series }, Ids(allmastDB.getDistinctNoSeriesBycondi(condi), "NOMASTID"));

            string billType = TestDb.NewId();
            TestDb.Execute("INSERT INTO VoucherBillType (VoucherBillTypeId, Name, AllGrpCode) VALUES ('" + billType + "', 'Sales bill', 'SB')");
            // Contains is used because the table is shared with other tests.
            Assert.Contains(Ids(allmastDB.getVoucherBillType(), "VoucherbilltypeId"), i => (string)i == billType);
            Assert.Equal(new object[] { billType }, Ids(allmastDB.getAllBilltypes("VoucherBillTypeId = '" + billType + "'"), "VoucherBilltypeId"));
            Assert.Equal("Sales bill", new AllmastGroupDB(TestDb.Login).getBillGroups("AllGrpCode = 'SB' AND VoucherbilltypeId = '" + billType + "'").Tables[0].Rows[0]["Name"]);
        }

        [Fact]
        public void EntitiesActsVillagesAndCirclesAreListed()
        {
            string entity = TestDb.NewId(), act = TestDb.NewId();
            // A random EntityType of at least 100 keeps this test's entities apart from others.
            int form = new Random().Next(100, int.MaxValue);
            TestDb.Execute("INSERT INTO Entity (EntityId, Name, EntityType, SoftwareIdList) VALUES ('" + entity + "', 'Kind', " + form + ", NULL), ('" + TestDb.NewId() + "', 'Other kind', " + form + ", 'ZZ,')");
            TestDb.Execute("INSERT INTO AllAct (AllActId, Name, EntityId) VALUES ('" + act + "', 'Act', '" + entity + "')");
            string master = SaveMaster(entity, "Acted", null, 2, r => r["AllActId"] = act);

            // softwareId "B" is set for the two entity lists and cleared in finally. The entity
            // whose SoftwareIdList is NULL is listed; the one with 'ZZ,' is not.
            Settings.softwareInfo.softwareId = "B";
            try
            {
                Assert.Equal(new object[] { entity }, Ids(allmastDB.getEntityList(form), "EntityId"));
                Assert.Equal(new object[] { entity }, Ids(allmastDB.getEntityListByCondi("EntityId = '" + entity + "'"), "EntityId"));
            }
            finally
            {
                Settings.softwareInfo.softwareId = null;
            }
            Assert.Equal(new object[] { act }, Ids(allmastDB.getActListByEntityId(entity), "AllActId"));
            Assert.Contains(Ids(allmastDB.getActList(), "AllActId"), i => (string)i == act);
            Assert.Equal(new object[] { master }, Ids(allmastDB.getByActID(act)));

            string p = TestDb.NewId();
            // A chain of five places, each the parent of the next, with ids made of one prefix
            // plus 1 to 5.
            TestDb.Execute("INSERT INTO PlaceMast (PlaceMastId, PlaceName, PlaceParentId, Type) VALUES ('" + p + "1', 'India', NULL, 1), ('" + p + "2', 'Kerala', '" + p + "1', 2), ('" + p + "3', 'Ernakulam', '" + p + "2', 3), ('" + p + "4', 'Kochi', '" + p + "3', 4), ('" + p + "5', 'Vyttila', '" + p + "4', 5)");
            DataRow village = allmastDB.getByVillageID(p + "5").Tables[0].Rows[0];
            // From the village, getByVillageID gives its parent, grandparent and great-grandparent
            // as taluk, district and state names.
            Assert.Equal(new object[] { "Vyttila", "Kochi", "Ernakulam", "Kerala" }, new[] { village["PlaceName"], village["talukname"], village["districtname"], village["statename"] });

            string centre = TestDb.NewId(), animator = TestDb.NewId(), code = "C" + TestDb.NewId().Substring(0, 6);
            TestDb.Execute("INSERT INTO ShgCentre (ShgCentreId, Name) VALUES ('" + centre + "', 'Centre')");
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Name) VALUES ('" + animator + "', 'Animator')");
            // A circle joins a centre to an AcMast row used as animator.
            TestDb.Execute("INSERT INTO ShgCircle (ShgCircleID, Code, ShgCentreId, AnimatorAcSubId) VALUES ('" + TestDb.NewId() + "', '" + code + "', '" + centre + "', '" + animator + "')");
            DataRow circle = allmastDB.getSHGCircles().Tables[0].Select("Code = '" + code + "'")[0];
            // The names come back as Center and Animator.
            Assert.Equal(new object[] { "Centre", "Animator" }, new[] { circle["Center"], circle["Animator"] });
        }

        [Fact]
        public void TheDisplayOrderIsSavedOnlyForAnEdit()
        {
            string entity = TestDb.NewId();
            string id = SaveMaster(entity, "Ordered", null);
            AllmastDS ds = new AllmastDS();
            allmastDB.fillByID(ds, id);
            // The copy is taken after PrintOrder is set to 4, so both calls post the same change.
            ds.Tables["Allmast"].Rows[0]["PrintOrder"] = 4;
            DataSet copy = ds.Copy();

            Assert.True(allmastDB.postOrder(copy, EntryEnum.NewEntry));
            // With NewEntry, postOrder returns true but leaves PrintOrder empty.
            Assert.Equal(DBNull.Value, TestDb.Scalar("SELECT PrintOrder FROM AllMast WHERE AllMastId = '" + id + "'"));
            Assert.True(allmastDB.postOrder(ds, EntryEnum.EditEntry));
            // With EditEntry, the 4 is stored.
            Assert.Equal(4, TestDb.Scalar("SELECT PrintOrder FROM AllMast WHERE AllMastId = '" + id + "'"));
        }
    }

    [Collection("db")]
    public class AllmastGroupDBTests
    {
        [Fact]
        public void GroupsAreSavedAndFoundByEntityParentAndName()
        {
            AllmastGroupDB groupDB = new AllmastGroupDB(TestDb.Login);
            // The parent id names no saved master; it serves only as a key for getByParentID.
            string entity = TestDb.NewId(), parent = TestDb.NewId(), id = TestDb.NewId();
            AllmastDS ds = new AllmastDS();
            DataRow row = ds.Tables["Allmast"].Rows.Add(id, "Group " + id);
            row["EntityId"] = entity;
            row["AllParentId"] = parent;
            row["AllGrpCode"] = "G1";
            row["Type"] = (short)1;
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "Allmast");
            Assert.True(groupDB.post(ds, EntryEnum.New));
            // An item under the group; the group still has a single row for its entity afterwards.
            AllmastDBTests.SaveMaster(entity, "Item of " + id, id);

            AllmastDS loaded = new AllmastDS();
            groupDB.fillByID(loaded, id);
            // The LogMast row loaded with the group holds the group's name as LogDesc.
            Assert.Equal("Group " + id, loaded.Tables["LogMast"].Rows[0]["LogDesc"]);
            Assert.Equal(id, groupDB.getByEntityID(entity).Tables[0].Rows.Cast<DataRow>().Single()["AllMastId"]);
            Assert.Equal("G1", groupDB.getByParentID(parent).Tables[0].Rows[0]["AllGrpCode"]);
            Assert.Equal(id, groupDB.getByName("Group " + id, entity));
            // An empty entity matches any entity, while a wrong entity gives null.
            Assert.Equal(id, groupDB.getByName("Group " + id, string.Empty));
            Assert.Null(groupDB.getByName("Group " + id, "other"));
            Assert.Equal(id, groupDB.getByCondi("Allmast.EntityId = '" + entity + "'").Tables[0].Rows.Cast<DataRow>().Single()["AllMastId"]);
            Assert.Equal("Group " + id, groupDB.getGroupNameByID(id));
            Assert.Equal(parent, groupDB.getentityproperty(id).Tables[0].Rows[0]["AllParentId"]);
            // getAllGroupList(0) includes this group among the groups of the whole database.
            Assert.Contains(groupDB.getAllGroupList(0).Tables[0].Rows.Cast<DataRow>(), r => (string)r["AllMastId"] == id);
        }
    }

    [Collection("db")]
    public class PLCodeMastDBTests
    {
        private readonly PLCodeMastDB plCodeMastDB = new PLCodeMastDB(TestDb.Login);

        /// <summary>A code of a pick list saved through PLCodeMastDB.post.</summary>
        internal static string SaveCode(string name, string entityId, int intCode, string strCode, short type = 2, string parentId = null)
        {
            PlCodeMastDS ds = new PlCodeMastDS();
            string id = TestDb.NewId();
            // Rows.Add fills id, name, parent and entity in that order.
            DataRow row = ds.Tables["Plcodemast"].Rows.Add(id, name, parentId, entityId);
            row["Type"] = type;
            row["IntCode"] = intCode;
            row["StrCode"] = strCode ?? (object)DBNull.Value;
            row["NameK"] = name + " (k)";
            // TNo comes from TranDB.getTranNo.
            row["TNo"] = TranDB.getTranNo(TestDb.Login);
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "Plcodemast");
            // post must return true.
            Assert.True(new PLCodeMastDB(TestDb.Login).post(ds, EntryEnum.New));
            return id;
        }

        [Fact]
        public void CodesAreSavedOnceByNameAndListedByEntityAndParent()
        {
            // An entity id of "#E" plus eight characters of a new id, with names built from it.
            string entity = "#E" + TestDb.NewId().Substring(0, 8), name = "Freeze " + entity;
            // The list itself is a type 1 code under a root id made for this test.
            string list = SaveCode("List " + entity, entity, 0, null, 1, "#ROOT" + entity);
            string code = SaveCode(name, entity, 3, "FZ");
            SaveCode("Thaw " + entity, entity, 4, "TH");
            // A repeated name fails with a plain Exception "DUPLICATE NAME", where AllmastDB
            // throws a DALException.
            Assert.Equal("DUPLICATE NAME", Assert.Throws<Exception>(() => SaveCode(name, entity, 5, null)).Message);

            PlCodeMastDS ds = new PlCodeMastDS();
            plCodeMastDB.fillByID(ds, code);
            Assert.Equal(name, ds.Tables["LogMast"].Rows[0]["LogDesc"]);
            Assert.Equal("FZ", plCodeMastDB.getentityproperty(code).Tables[0].Rows[0]["StrCode"]);
            Assert.Equal(name, plCodeMastDB.getPlCodeNameByID(code));
            // The list is found by entity, and again by its root parent, with IntCode 0.
            Assert.Equal(list, plCodeMastDB.getPlParentListByPlEntityID(entity).Tables[0].Rows[0]["PLCodeMastId"]);
            Assert.Equal(0, plCodeMastDB.getPlParentListByPlParentID("#ROOT" + entity, "IntCode").Tables[0].Rows[0]["IntCode"]);
            Assert.Single(plCodeMastDB.getPLEntityList("PLEntityId = '" + entity + "'").Tables[0].Rows);
            string condi = "PLEntityId = '" + entity + "'";
            Assert.Equal(new object[] { name, "Thaw " + entity }, plCodeMastDB.getPLCodeMastListByCondi(condi + " AND Type = 2").Tables[0].Rows.Cast<DataRow>().Select(r => r["PLCodeName"]).ToArray());
            // With "IntCode" given, the type 2 codes come as 3 then 4.
            Assert.Equal(new object[] { 3, 4 }, plCodeMastDB.getPLCodeList(condi, "IntCode").Tables[0].Rows.Cast<DataRow>().Select(r => r["IntCode"]).ToArray());
            using (IDbConnection cn = new DataBase(TestDb.Login).GetConnection())
                Assert.Equal(2, plCodeMastDB.getFreezeActionType(condi, cn).Tables[0].Rows.Count);
            Assert.Equal(2, plCodeMastDB.getFreezeActionType(condi, null).Tables[0].Rows.Count);
            // NameK holds the name plus " (k)" as SaveCode set it.
            Assert.Equal(name + " (k)", plCodeMastDB.getNameKByCondi("PLCodeMastId = '" + code + "'"));
        }

        [Fact]
        public void SalutationsAreCodesOfTheSaluteList()
        {
            string mr = "Mr " + TestDb.NewId();
            // The StrCode is "M" plus six characters of the name's id part, and the lookup
            // condition below matches on it.
            SaveCode(mr, "#SALUTE", 1, "M" + mr.Substring(3, 6));
            Assert.Equal(mr, plCodeMastDB.getSaluteByPLGrpCode("PLCodeMast.StrCode = 'M" + mr.Substring(3, 6) + "'").Tables[0].Rows.Cast<DataRow>().Single()["PLCodeName"]);
        }
    }
}
