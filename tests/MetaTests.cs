/*
 * Tests the metadata, query-builder, report-command and alias data-access classes against the
 * shared test database. Most tests create rows under fresh ids, either through the class's post or
 * with raw SQL via TestDb.Execute, then read them back through the class's lookups.
 * TableReportDBTests.SaveTable is reused by the DACommand test to create a query-builder table
 * with fields. Some assertions check fixed list contents by count or position, rows these tests
 * never write. The catalogue test expects table names in lower case.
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
    public class MetaDBTests
    {
        private readonly MetaDB metaDB = new MetaDB(TestDb.Login);

        [Fact]
        public void AMetaTableIsSavedWithItsFieldsAndFoundByNameAndCondition()
        {
            MetaTableDS ds = new MetaTableDS();
            string id = TestDb.NewId(), name = "Member extras " + id;
            // Positional values are id, name and a type letter. The mid is set on the returned row
            // and checked later through getentityproperty.
            ds.Tables["MetaTable"].Rows.Add(id, name, "U")["mid"] = "PC1";
            // Each field row carries its own id, the parent table id, a field name, a caption and
            // a type letter.
            ds.Tables["MetaField"].Rows.Add(TestDb.NewId(), id, "Nominee", "Nominee name", "S");
            ds.Tables["MetaField"].Rows.Add(TestDb.NewId(), id, "Age", "Age", "N");
            Assert.True(metaDB.post(ds, EntryEnum.Insert));

            // The as cast gives null if fillByID returns another DataSet type, which would then
            // fail on the next line.
            MetaTableDS loaded = metaDB.fillByID(new MetaTableDS(), id) as MetaTableDS;
            Assert.Equal(name, loaded.Tables["MetaTable"].Rows[0]["MetaTableName"]);
            Assert.Equal(2, loaded.Tables["MetaField"].Rows.Count);
            string tno = loaded.Tables["MetaTable"].Rows[0]["TNo"].ToString();
            Assert.StartsWith("A", tno);
            // Filtering on the master's TNo is expected to return the one master row and both of
            // its fields.
            DataSet byCondi = metaDB.fillByCondi(new MetaTableDS(), "TNo = '" + tno + "'");
            Assert.Equal(new[] { 1, 2 }, new[] { byCondi.Tables["MetaTable"].Rows.Count, byCondi.Tables["MetaField"].Rows.Count });

            Assert.Equal(id, metaDB.getByName(name));
            Assert.Equal("PC1", metaDB.getentityproperty(id).Tables[0].Rows[0]["mid"]);
            Assert.Equal("U", metaDB.builtFieldType().Rows[1]["FieldTypeID"]);
            Assert.Contains(metaDB.getMetaTableList().Tables[0].Rows.Cast<DataRow>(), r => (string)r["MetaTableID"] == id);
            // With the argument 1 the list is expected to leave this table out.
            Assert.DoesNotContain(metaDB.getMetaTableList(1).Tables[0].Rows.Cast<DataRow>(), r => (string)r["MetaTableID"] == id);
        }

        [Fact]
        public void AMastersColumnCaptionsAreListed()
        {
            string master = TestDb.NewId(), col = TestDb.NewId();
            // A single multi-row insert adds two captions for a fresh master id, so the list below
            // must return exactly two rows.
            TestDb.Execute("INSERT INTO Metacol (MetaColId, AllMastId, FieldName, DisplayName) VALUES ('" + col + "', '" + master + "', 'Name', 'Member name'), ('" + TestDb.NewId() + "', '" + master + "', 'Dt', 'Joined on')");
            MetacolDB metacolDB = new MetacolDB(TestDb.Login);

            Assert.Equal(2, metacolDB.getMetacolList(master).Tables[0].Rows.Count);
            Assert.Equal("Member name", metacolDB.getByMetaColId(col).Tables[0].Rows[0]["DisplayName"]);
        }
    }

    [Collection("db")]
    public class TableReportDBTests
    {
        private readonly TableReportDB tableReportDB = new TableReportDB(TestDb.Login);

        /// <summary>
        /// The first field gets IsAutoFill 1 and the others 0; SlNo is the position in fields. For
        /// ("Name", "Abrv"): Name gets 1 and SlNo 0, Abrv gets 0 and SlNo 1. Array.IndexOf finds
        /// the first match, so a repeated name would share the SlNo of its first copy.
        /// </summary>
        internal static string SaveTable(string tableName, string alias, params string[] fields)
        {
            TableReportDS ds = new TableReportDS();
            string id = TestDb.NewId();
            ds.Tables["GQTblMast"].Rows.Add(id, tableName, alias)["mid"] = "PC2";
            foreach (string field in fields)
            {
                DataRow f = ds.Tables["GQField"].Rows.Add(TestDb.NewId(), id, field, field + " caption", "S", "cb");
                f["IsAutoFill"] = (short)(field == fields[0] ? 1 : 0);
                f["SlNo"] = Array.IndexOf(fields, field);
            }
            // The save uses EntryEnum.NEW, not Insert, and must report success.
            Assert.True(new TableReportDB(TestDb.Login).post(ds, EntryEnum.NEW));
            return id;
        }

        [Fact]
        public void ATableOfTheQueryBuilderIsSavedListedAndItsAutoFillFieldsFound()
        {
            string name = "NoMast" + TestDb.NewId().Substring(0, 6);
            string id = SaveTable(name, "N", "Name", "Abrv");

            TableReportDS ds = new TableReportDS();
            tableReportDB.fillByID(ds, id);
            Assert.Equal(2, ds.Tables["GQField"].Rows.Count);
            Assert.Equal(id, tableReportDB.getByName(name));
            Assert.Equal("PC2", tableReportDB.getentityproperty(id).Tables[0].Rows[0]["mid"]);
            Assert.Contains(tableReportDB.getTblMastList().Tables[0].Rows.Cast<DataRow>(), r => (string)r["GQTblMastID"] == id);
            Assert.Empty(tableReportDB.getTblMastList(1).Tables[0].Rows.Cast<DataRow>().Where(r => (string)r["GQTblMastID"] == id));

            string report = TestDb.NewId();
            // Links the table to a fresh report id by raw insert. The default-data list for that
            // report must then return only the auto-fill field, together with its table name.
            TestDb.Execute("INSERT INTO GQRptTbl (GQRptTblID, GQRptMastID, GQTblMastID) VALUES ('" + TestDb.NewId() + "', '" + report + "', '" + id + "')");
            DataTable auto = tableReportDB.getGqFieldDefautDataList(report).Tables[0];
            Assert.Equal("Name", auto.Rows.Cast<DataRow>().Single()["FieldName"]);
            Assert.Equal(name, auto.Rows[0]["TableName"]);
        }

        [Fact]
        public void AnyTableIsReadWithTheCallersConditionOrderAndColumns()
        {
            string parent = TestDb.NewId();
            // B is saved before A, so getting A first below shows the order comes from the order
            // argument, not from insertion.
            string b = ConfigCatDBTests.SaveCategory("B", parent), a = ConfigCatDBTests.SaveCategory("A", parent);

            // Arguments are table, condition, order and column list; the two-column check shows
            // the column list is applied.
            DataTable rows = tableReportDB.getRecordByTableName("ConfigCategory", "ParentId = '" + parent + "'", "Name", "ConfigCategoryId, Name").Tables[0];
            Assert.Equal(new object[] { a, b }, rows.Rows.Cast<DataRow>().Select(r => r["ConfigCategoryId"]).ToArray());
            Assert.Equal(2, rows.Columns.Count);
            // With null condition, order and columns the whole table comes back, which holds at
            // least the two categories just saved.
            Assert.True(tableReportDB.getRecordByTableName("ConfigCategory", null, null, null).Tables[0].Rows.Count >= 2);
            Assert.Null(tableReportDB.getRecordByTableName("", null, null, null));
            Assert.Equal("D", tableReportDB.getRptTypeList().Rows[2]["RptTypeID"]);
            Assert.Equal("dtp", tableReportDB.getRptCrltTypeList().Rows[1]["RptCrtlTypeID"]);
        }
    }

    [Collection("db")]
    public class DACommandTests
    {
        private readonly DACommand daCommand = new DACommand(TestDb.Login);

        [Fact]
        public void AReportsFieldsSavedQueryAndOrderAreRead()
        {
            string customers = TableReportDBTests.SaveTable("AcMast", "A", "Account", "Name");
            string report = TestDb.NewId(), query = TestDb.NewId();
            // Raw inserts link the saved table to a report, name a query for that report, and give
            // it conditions and an order.
            TestDb.Execute("INSERT INTO GQRptTbl (GQRptTblID, GQRptMastID, GQTblMastID) VALUES ('" + TestDb.NewId() + "', '" + report + "', '" + customers + "')");
            TestDb.Execute("INSERT INTO GQMast (GQMastID, Queryfilename, GQRptMastID) VALUES ('" + query + "', 'Big accounts', '" + report + "')");
            // The conditions are inserted with SlNo 2 and then 1, and both reads below expect
            // A.Account before A.Name, following SlNo.
            TestDb.Execute("INSERT INTO GQDet (GQDetID, GQMastID, QFields, QOperator, Qvalue, SlNo) VALUES ('" + TestDb.NewId() + "', '" + query + "', 'A.Name', 'LIKE', 'S%', 2), ('" + TestDb.NewId() + "', '" + query + "', 'A.Account', '>', '100', 1)");
            TestDb.Execute("INSERT INTO GQOrderDet (GQOrderDetID, GQMastID, GQFields, GQOrderBy) VALUES ('" + TestDb.NewId() + "', '" + query + "', 'A.Name', 'DESC')");

            DataTable fields = daCommand.DSField(report).Tables[0];
            // Fields come back as alias, dot, field name, built from the "A" alias and the field
            // names SaveTable stored.
            Assert.Equal(new object[] { "A.Account", "A.Name" }, fields.Rows.Cast<DataRow>().Select(r => r["QField"]).ToArray());
            Assert.Equal(new object[] { "A.Account", "A.Name" }, daCommand.DSQuery("Big accounts", report).Tables[0].Rows.Cast<DataRow>().Select(r => r["QFields"]).ToArray());
            Assert.Equal("DESC", daCommand.DSOrder("Big accounts", report).Tables[0].Rows[0]["GQOrderBy"]);
            // The same query name under another report id returns nothing, so the query is found
            // by name and report together.
            Assert.Empty(daCommand.DSQuery("Big accounts", TestDb.NewId()).Tables[0].Rows);
        }

        [Fact]
        public void OperatorsAndTheCallersQueriesAreRun()
        {
            Assert.Equal(7, daCommand.DSOperator().Tables[0].Rows.Count);
            Assert.Equal(new[] { "#Opt1", "#Opt2" }, daCommand.DSOperatorForId().Tables[0].Rows.Cast<DataRow>().Select(r => r["GQOperatorId"].ToString()).OrderBy(s => s).ToArray());
            // DSType and DSReport run whatever SQL the caller passes and return the result set.
            Assert.Equal("YES", daCommand.DSType("SELECT PLCodeName FROM PLCodeMast WHERE PLCodeMastId = '#YESNO1'").Tables[0].Rows[0][0]);
            Assert.Equal(2, daCommand.DSReport("SELECT TOP 2 * FROM GQOperator ORDER BY SlNo").Tables[0].Rows.Count);
        }
    }

    [Collection("db")]
    public class CheckAliasNameDBTests
    {
        private readonly CheckAliasNameDB checkAliasNameDB = new CheckAliasNameDB(TestDb.Login);

        [Fact]
        public void AliasReferencesAreKeptAndLookedUp()
        {
            // One key is shared by two references: the first maps it to AcMastId, the second to
            // the key itself, which update then rewrites.
            string key = "Fk" + TestDb.NewId().Substring(0, 8), first = TestDb.NewId(), second = TestDb.NewId();
            Assert.True(checkAliasNameDB.insert(first, "Billmast", key, "AcMast", "AcMastId"));
            Assert.True(checkAliasNameDB.insert(second, "Voucher", key, "AcMast", key));
            Assert.True(checkAliasNameDB.update(second, key));

            Assert.Equal(new object[] { "Billmast", "Voucher" }, checkAliasNameDB.getAliasNameDepencency(key).Tables[0].Rows.Cast<DataRow>().Select(r => r["TblName"]).ToArray());
            Assert.Equal("AcMastId", checkAliasNameDB.CheckAliasField(key));
            // Looking up the key as both alias and field is expected to give a single row whose
            // original field is AcMastId.
            Assert.Equal("AcMastId", checkAliasNameDB.getFromFrnKeyRef(key, key).Tables[0].Rows.Cast<DataRow>().Single()["originalfield"]);
            Assert.Equal("AcMast", checkAliasNameDB.getGrpByAliasNameDep(key).Tables[0].Rows.Cast<DataRow>().Single()[0]);
            Assert.Single(checkAliasNameDB.GetForignKeyTbl("Voucher", key, key).Tables[0].Rows);
            Assert.Single(checkAliasNameDB.GetForignKey("Billmast", key).Tables[0].Rows);
            // An unknown alias gives a single space from getOriginalFieldName but an empty string
            // from CheckAliasField.
            Assert.Equal(" ", checkAliasNameDB.getOriginalFieldName("NoSuch" + key));
            Assert.Equal(string.Empty, checkAliasNameDB.CheckAliasField("NoSuch" + key));
        }

        [Fact]
        public void TheFieldListIsReadFromTheDatabasesCatalogue()
        {
            Assert.Contains(checkAliasNameDB.getByFieldName("NoMaskDetID").Tables[0].Rows.Cast<DataRow>(), r => r["tblname"].ToString() == "nomaskdet");
            Assert.Contains(checkAliasNameDB.getSelfNameDep("AllParentId").Tables[0].Rows.Cast<DataRow>(), r => r["tblname"].ToString() == "alllist");
            Assert.Single(checkAliasNameDB.GetFieldExist("NoMask", "NoWidth").Tables[0].Rows);
            Assert.Empty(checkAliasNameDB.GetFieldExist("NoMaskDependency", "NoMaskId").Tables[0].Rows);
            // The column name passed in upper case is still expected to match, and the table name
            // comes back in lower case.
            Assert.Contains(checkAliasNameDB.isforprimaryid("NoMask", "NOMASKID").Tables[0].Rows.Cast<DataRow>(), r => r["tblname"].ToString() == "nomask");
            Assert.Empty(checkAliasNameDB.isforprimaryid("NoMask", "NoWidth").Tables[0].Rows);
        }
    }
}
