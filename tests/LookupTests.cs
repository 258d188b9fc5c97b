/*
 * Tests the lookup classes against a live database: each test seeds rows with SQL through TestDb,
 * then checks what the ElementDB, ElementAcDB, DocTrTypeDB, NarrationMastDB, SubOrgNoHelperDB and
 * LinkListDB methods return for them. Every seeded key comes from TestDb.NewId, and every query is
 * filtered on those keys, so rows left by earlier runs or other tests do not change the expected
 * counts and orders. All classes join the same xUnit collection, so they run one at a time against
 * the shared database. The element tests write mappings through ElementAcDB.post and read them
 * back through ElementDB.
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
    /// xUnit never runs classes in one collection in parallel, so these tests share the database
    /// without interleaving their inserts and reads.
    /// </summary>
    [Collection("db")]
    public class ElementDBTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so each test gets its own
        /// ElementDB on the shared login.
        /// </summary>
        private readonly ElementDB elementDB = new ElementDB(TestDb.Login);

        /// <summary>
        /// Seeds one AcMast row that belongs to the given act and super group, so the element
        /// lookups can be tried at the account, act or super-group level; returns the new account
        /// id.
        /// </summary>
        private static string Account(string act, string super)
        {
            string id = TestDb.NewId();
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Name, AcActId, AcSuperId) VALUES ('" + id + "', 'Account', '" + act + "', '" + super + "')");
            return id;
        }

        /// <summary>
        /// Seeds an Element row. ElementOrd decides the listing order the tests expect, and
        /// ElementType is the one-letter kind that getElementType returns.
        /// </summary>
        private static string Element(string name, int order, string type)
        {
            string id = TestDb.NewId();
            TestDb.Execute("INSERT INTO Element (ElementID, ElementName, ElementOrd, ElementType) VALUES ('" + id + "', '" + name + "', " + order + ", '" + type + "')");
            return id;
        }

        /// <summary>Element-to-account mappings saved through ElementAcDB.post.</summary>
        private static void Map(string element, string keyColumn, string key, string toAccount, short exclude = 0)
        {
            DataSet ds = new DataSet();
            // Loads the ElementAc table through the same class that later posts it, so the new row
            // gets the columns post expects. The super-group list holds a literal that none of the
            // generated ids take, so the mapping rows already in the database are not loaded with
            // it.
            new ElementAcDB(TestDb.Login).fillByAcSuperIDList(ds, "'none'");
            DataTable t = ds.Tables["ElementAc"];
            DataRow row = t.NewRow();
            row["ElementAcId"] = TestDb.NewId();
            row["ElementID"] = element;
            // keyColumn picks the level the mapping applies to: AcMastID for one account, AcActId
            // for every account of an act, or AcSuperID for a whole super group.
            row[keyColumn] = key;
            row["VoAcMastID"] = toAccount;
            // IsExclude is 0 unless the caller passes 1; only the tax mapping below does, and
            // getAcElementList hands the value back.
            row["IsExclude"] = exclude;
            // R and T start at 0 as a plain live row. Elsewhere in these tests R 5 marks rows that
            // are removed and R 10 marks an entry that waits for approval.
            row["R"] = row["T"] = 0;
            t.Rows.Add(row);
            // post returns true when the insert succeeds, so a failed save stops the test here
            // rather than at a later lookup.
            Assert.True(new ElementAcDB(TestDb.Login).post(ds, EntryEnum.Insert));
        }

        [Fact]
        public void AnElementsAccountComesFromTheAccountThenItsActThenItsSuperGroup()
        {
            string act = TestDb.NewId(), super = TestDb.NewId();
            // Both accounts share the super group, but only account has the mapped act. A lookup
            // for other can therefore only reach the super-group mapping.
            string account = Account(act, super), other = Account(TestDb.NewId(), super);
            // Freight gets order 2 and tax gets order 5. The act-level target carries the act id
            // so that its reverse lookup at the end finds only this mapping.
            string freight = Element("Freight", 2, "C"), tax = Element("Tax", 5, "T"), freightAct = "#FREIGHT-ACT" + act;
            Map(freight, "AcSuperID", super, "#FREIGHT-SUPER");
            Map(freight, "AcActId", act, freightAct);
            // Tax is mapped to one account only, with IsExclude 1, so other has no tax mapping at
            // any level.
            Map(tax, "AcMastID", account, "#TAX-OWN", 1);

            // Freight is mapped to both the act and the super group of account. Getting the act
            // target shows the act mapping is preferred over the super-group one.
            Assert.Equal(freightAct, elementDB.getElementAccount(account, freight, null));
            // For other, the act has no mapping, so the lookup falls back to the super group.
            Assert.Equal("#FREIGHT-SUPER", elementDB.getElementAccount(other, freight, null));
            // getElementAccount and getAcElementList take either null or an open connection; the
            // calls below try the connection form on the same data.
            using (IDbConnection cn = new DataBase(TestDb.Login).GetConnection())
            {
                Assert.Equal("#TAX-OWN", elementDB.getElementAccount(account, tax, cn));
                // With no mapping at any level the result is an empty string, not null.
                Assert.Equal(string.Empty, elementDB.getElementAccount(other, tax, cn));
                string inList = "ElementID IN ('" + freight + "', '" + tax + "')";
                // The condition is a SQL fragment that getAcElementList adds to its query. Here it
                // keeps the result to the two seeded elements.
                DataTable list = elementDB.getAcElementList(account, null, inList, null, cn).Tables[0];
                // Tax (order 5) is expected before freight (order 2), so the list puts the higher
                // ElementOrd first.
                Assert.Equal(new object[] { tax, freight }, list.Rows.Cast<DataRow>().Select(r => r["ElementID"]).ToArray());
                // Each row carries its mapping's IsExclude: 1 from the tax mapping on account, and
                // 0 for freight.
                Assert.Equal(new object[] { 1, 0 }, list.Rows.Cast<DataRow>().Select(r => r["IsExclude"]).ToArray());
            }
            // With tax as the second argument and an always-true condition, the first row for
            // other still reads IsExclude 0, even though other has no tax mapping.
            Assert.Equal(0, elementDB.getAcElementList(other, tax, "1=1").Tables[0].Rows[0]["IsExclude"]);
            // A fourth argument of "ElementName" yields rows that carry the element's name.
            Assert.Equal("Freight", elementDB.getAcElementList(account, null, "ElementID = '" + freight + "'", "ElementName").Tables[0].Rows[0]["ElementName"]);

            // The reverse lookup starts from a target account and returns the element mapped to
            // it. The act-level target is unique to this run, so row 0 is freight.
            Assert.Equal(freight, elementDB.getAcElementListByVoAcmastID(freightAct).Tables[0].Rows[0]["ElementID"]);
            // A target that no mapping uses still returns a row, whose ElementID is the literal
            // "#OTHER-CH".
            Assert.Equal("#OTHER-CH", elementDB.getAcElementListByVoAcmastID(TestDb.NewId()).Tables[0].Rows[0]["ElementID"]);
            Assert.Contains(new ElementAcDB(TestDb.Login).getElementList().Tables[0].Rows.Cast<DataRow>(), r => (string)r["VoAcMAstID"] == "#FREIGHT-SUPER");
            DataSet bySuper = new DataSet();
            // The super-group list is a quoted SQL list. Only the super-level mapping matches,
            // because the act- and account-level rows carry no AcSuperID.
            new ElementAcDB(TestDb.Login).fillByAcSuperIDList(bySuper, "'" + super + "'");
            Assert.Single(bySuper.Tables["ElementAc"].Rows);
        }

        [Fact]
        public void ElementsAreListedInTheirOrderWithTheirKind()
        {
            // Packing has order 1 and kind C; Cess has order 9 and kind T.
            string a = Element("Packing", 1, "C"), b = Element("Cess", 9, "T");
            string condi = "ElementID IN ('" + a + "', '" + b + "')";

            // Both overloads are expected to return Cess (9) before Packing (1), so the higher
            // order comes first with or without the ElementName argument.
            Assert.Equal(new object[] { b, a }, elementDB.getElementList(condi).Tables[0].Rows.Cast<DataRow>().Select(r => r["ElementID"]).ToArray());
            Assert.Equal(new object[] { b, a }, elementDB.getElementList(condi, "ElementName").Tables[0].Rows.Cast<DataRow>().Select(r => r["ElementID"]).ToArray());
            Assert.Equal("T", elementDB.getElementType(b));
            Assert.Equal(1, elementDB.getElementOrd(a));
            // An unknown element reads as order 0, not an error.
            Assert.Equal(0, elementDB.getElementOrd(TestDb.NewId()));
        }
    }

    [Collection("db")]
    public class DocTrTypeDBTests
    {
        [Fact]
        public void DocumentTypesAreFoundByEntityConditionAndId()
        {
            DocTrTypeDB docTrTypeDB = new DocTrTypeDB(TestDb.Login);
            string entity = TestDb.NewId(), receipt = TestDb.NewId(), group = TestDb.NewId();
            // One insert seeds two types under one entity: the receipt with Type 2, a prefix and a
            // number master, and the group with Type 1 and neither.
            TestDb.Execute("INSERT INTO DocTrType (DocTrTypeID, Name, Pfix, NomastId, DocEntityId, Type) VALUES ('" + receipt + "', 'Receipt', 'RC', '#N9', '" + entity + "', 2), ('" + group + "', 'Group', NULL, NULL, '" + entity + "', 1)");

            // getByDocEntityIDCondiString is expected to return only the receipt, so the Type 1
            // row is filtered out. getByCondi on the same condition returns both rows.
            Assert.Equal(new object[] { receipt }, docTrTypeDB.getByDocEntityIDCondiString("DocEntityId = '" + entity + "'").Tables[0].Rows.Cast<DataRow>().Select(r => r["DocTrTypeID"]).ToArray());
            Assert.Equal(2, docTrTypeDB.getByCondi("DocEntityId = '" + entity + "'").Tables[0].Rows.Count);
            // getNoID gives the type's NomastId, and an empty string for an id that has no row.
            Assert.Equal("#N9", docTrTypeDB.getNoID(receipt));
            Assert.Equal(string.Empty, docTrTypeDB.getNoID(TestDb.NewId()));
            Assert.Equal("RC", docTrTypeDB.getByID(receipt).Tables[0].Rows[0]["Pfix"]);
        }
    }

    [Collection("db")]
    public class NarrationMastDBTests
    {
        private readonly NarrationMastDB narrationMastDB = new NarrationMastDB(TestDb.Login);

        /// <summary>
        /// Rows.Add fills the first four columns of NarrationMast by position: id, text, voucher
        /// type and user. LocId and the transaction number from TranDB.getTranNo are set by name.
        /// </summary>
        private static NarrationMastDS NewNarration(string text, string locId, string vcType)
        {
            NarrationMastDS ds = new NarrationMastDS();
            DataRow row = ds.Tables["NarrationMast"].Rows.Add(TestDb.NewId(), text, vcType, "admin");
            row["LocId"] = locId;
            row["TNo"] = TranDB.getTranNo(TestDb.Login);
            return ds;
        }

        [Fact]
        public void NarrationsAreSavedOncePerLocationAndListedWithTheirVoucherType()
        {
            // The text carries the location id, so it cannot clash with narrations from other
            // runs.
            string loc = TestDb.NewId(), billType = TestDb.NewId(), text = "Being cash paid " + loc;
            TestDb.Execute("INSERT INTO VoucherBillType (VoucherBillTypeId, Name) VALUES ('" + billType + "', 'Payment')");
            // The second narration uses the voucher type "#ALL" and different text, so it is not a
            // duplicate.
            NarrationMastDS paid = NewNarration(text, loc, billType), any = NewNarration("Being transfer " + loc, loc, "#ALL");
            Assert.True(narrationMastDB.post(paid, EntryEnum.Insert));
            Assert.True(narrationMastDB.post(any, EntryEnum.Insert));
            // The same text at the same location is refused with this message, even though the
            // voucher type differs ("#ALL" against the bill type). The duplicate check therefore
            // goes by text and location.
            Assert.Equal("DUPLICATE NARRATION, VERFIY", Assert.Throws<Exception>(() => narrationMastDB.post(NewNarration(text, loc, "#ALL"), EntryEnum.Insert)).Message);
            // The same text at another location is accepted.
            Assert.True(narrationMastDB.post(NewNarration(text, TestDb.NewId(), "#ALL"), EntryEnum.Insert));

            string id = paid.Tables["NarrationMast"].Rows[0]["NarrationMastID"].ToString();
            NarrationMastDS loaded = new NarrationMastDS();
            narrationMastDB.fillByID(loaded, id);
            Assert.Equal(text, loaded.Tables["NarrationMast"].Rows[0]["NarrationU"]);
            // getentityproperty returns the stored VcTypeId, here the seeded bill type.
            Assert.Equal(billType, narrationMastDB.getentityproperty(id).Tables[0].Rows[0]["VcTypeId"]);
            DataTable list = narrationMastDB.getNarrationMastList("NarrationMast.LocId = '" + loc + "'").Tables[0];
            // The list names the "#ALL" type as "ALL" and takes "Payment" from VoucherBillType;
            // ALL is expected first.
            Assert.Equal(new object[] { "ALL", "Payment" }, list.Rows.Cast<DataRow>().Select(r => r["VctypeName"]).ToArray());
            // Only two narrations exist at this location, because the duplicate was refused and
            // the fourth went to a new location. They come back in text order.
            Assert.Equal(new object[] { "Being cash paid " + loc, "Being transfer " + loc }, narrationMastDB.getNarration("LocId = '" + loc + "'").Tables[0].Rows.Cast<DataRow>().Select(r => r["NarrationU"]).ToArray());
        }

        [Fact]
        public void AnEntryModeNarrationWaitsForApproval()
        {
            string loc = TestDb.NewId();
            NarrationMastDS ds = NewNarration("Proposed " + loc, loc, "#ALL");
            // postEntryMode with 1 saves the row but leaves it waiting.
            Assert.True(narrationMastDB.postEntryMode(ds, EntryEnum.Insert, 1));
            // getNarration does not list a waiting narration.
            Assert.Empty(narrationMastDB.getNarration("LocId = '" + loc + "'").Tables[0].Rows);
            // The waiting row is stored with R 10.
            Assert.Equal(10, Convert.ToInt32(TestDb.Scalar("SELECT R FROM NarrationMast WHERE LocId = '" + loc + "'")));
        }
    }

    [Collection("db")]
    public class SubOrgNoHelperDBTests
    {
        [Fact]
        public void ARecordIsFoundByItsNumberThenByItsName()
        {
            SubOrgNoHelperDB helper = new SubOrgNoHelperDB(TestDb.Login);
            string head = TestDb.NewId(), a = TestDb.NewId(), b = TestDb.NewId();
            // b's Name equals a's Account "SB101", so a search that also tried names would return
            // two rows. The apostrophe in a's name is doubled only inside this SQL literal.
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Account, Name, AcParentId) VALUES ('" + a + "', 'SB101', 'Ravi O''Neil', '" + head + "'), ('" + b + "', 'SB102', 'SB101', '" + head + "')");
            string command = "SELECT AcMastId, Account, Name FROM AcMast";
            string mine = "AcParentId = '" + head + "'";

            // Single proves that once the number matches, names are not searched as well, so b is
            // not returned.
            Assert.Equal(a, helper.getIdAndNameByNoOrName("SB101", command, "Account", "Name", mine).Tables[0].Rows.Cast<DataRow>().Single()["AcMastId"]);
            // The plain name with its apostrophe still finds a, so the helper copes with the quote
            // itself.
            Assert.Equal(a, helper.getIdAndNameByNoOrName("Ravi O'Neil", command, "Account", "Name", mine).Tables[0].Rows[0]["AcMastId"]);
            Assert.Empty(helper.getIdAndNameByNoOrName("SB999", command, "Account", "Name", mine).Tables[0].Rows);
            // getOrgNoByID runs the command it is given as it stands.
            Assert.Equal("SB102", helper.getOrgNoByID(command + " WHERE AcMastId = '" + b + "'").Tables[0].Rows[0]["Account"]);

            string where = command + " WHERE " + mine;
            string found;
            // "SB10" matches both Account values, and the out parameter reports that Account
            // matched.
            Assert.Equal(2, helper.getListByOrgNoOrName("SB10", where, "Account", "Name", out found).Tables[0].Rows.Count);
            Assert.Equal("Account", found);
            // "Ravi" matches no Account, so the name column is tried and reported.
            Assert.Single(helper.getListByOrgNoOrName("Ravi", where, "Account", "Name", out found).Tables[0].Rows);
            Assert.Equal("Name", found);
            // Text that matches neither column returns every row of the command, with an empty
            // column name.
            Assert.Equal(2, helper.getListByOrgNoOrName("zz", where, "Account", "Name", out found).Tables[0].Rows.Count);
            Assert.Equal(string.Empty, found);
        }
    }

    [Collection("db")]
    public class LinkListDBTests
    {
        [Fact]
        public void EachLinkedAccountOfAPartyHasItsOpeningPeriodAndClosingBalance()
        {
            string party = TestDb.NewId(), loan = TestDb.NewId(), deposit = TestDb.NewId(), loc = TestDb.NewId();
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Account, Name, LinkSub) VALUES ('" + loan + "', 'LOAN', 'Loan', 1), ('" + deposit + "', 'DEP', 'Deposit', 1)");
            // Each voucher books the party as AcSubId under one account and uses the location both
            // as LocId and SecId, matching the last two arguments below.
            Action<string, string, int, int> voucher = (ac, dt, dr, cr) => TestDb.Execute(
                "INSERT INTO Voucher (VoucherId, Dt, AcMastId, AcHeadId, AcSubId, Dr, Cr, LocId, SecId) VALUES ('" + TestDb.NewId() + "', '" + dt + "', '" + ac + "', 'HEAD', '" + party + "', " + dr + ", " + cr + ", '" + loc + "', '" + loc + "')");
            voucher(loan, "2024-03-01", 1000, 0);
            voucher(loan, "2024-04-10", 0, 300);
            voucher(loan, "2024-05-10", 0, 200);
            voucher(deposit, "2024-04-15", 0, 500);
            voucher(deposit, "2024-07-15", 0, 50);

            // The arguments are the party, the period bounds, a third date equal to the period
            // start, and the location and section.
            DataTable list = new LinkListDB(TestDb.Login).getLinkedListByAcMastID(party, "2024-04-01", "2024-05-31", "2024-04-01", loc, loc).Tables[0];
            DataRow l = list.Select("Account = 'LOAN'")[0], d = list.Select("Account = 'DEP'")[0];
            // Loan: the 1000 debit before the period gives OpBal -1000. The two credits in the
            // period give Cr 300 + 200 = 500 and Dr 0. ClBal = -1000 + 500 - 0 = -500, so balances
            // are credits minus debits.
            Assert.Equal(new object[] { -500m, 500m, 0m, -1000m }, new[] { l["ClBal"], l["Cr"], l["Dr"], l["OpBal"] });
            // Deposit: the 500 credit falls in the period and the 50 after its end is left out, so
            // OpBal 0, Cr 500 and ClBal 500.
            Assert.Equal(new object[] { 500m, 500m, 0m }, new[] { d["ClBal"], d["Cr"], d["OpBal"] });
            // One row per linked account of the party.
            Assert.Equal(2, list.Rows.Count);
        }
    }
}
