/*
 * Holds Books, the SQL helpers that seed bill types, locations, accounts, parties and vouchers for
 * the report tests. The file also holds tests for the group, activity, link, party-head,
 * regional-name and one-time-script data classes. Setup inserts the voucher series and bill types
 * that Bill names, and each of its inserts is skipped on conflict, so every test may call it
 * again. Account and Bill build whole rows from a few arguments and derive the columns the reports
 * read. Rows, Row and Dec read results back.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>Accounts, parties and vouchers put in with SQL, for the reports to read.</summary>
    internal static class Books
    {
        /// <summary>
        /// The same date is Login's year start and every Account's opening date.
        /// </summary>
        public const string YearStart = "2030-04-01";
        /// <summary>
        /// Bill maps Receipt, Payment and Journal to VcTypeIds #1, #2 and #9. Vouchers is the
        /// number series every bill names.
        /// </summary>
        public const string Receipt = "#TESTRCPT", Payment = "#TESTPAY", Journal = "#TESTJV", Vouchers = "#TESTVC";

        private static Common.Model.LoginModel login;

        /// <summary>The test login, in the year 2030-31.</summary>
        public static Common.Model.LoginModel Login
        {
            get
            {
                // The login is built on the first read and then shared by every caller.
                if (login == null)
                {
                    // The location and section are #L1, the LocSec row Setup inserts, and the user
                    // comes from TestDb.Login.
                    Common.Model.LoginModel l = new Common.Model.LoginModel { UserId = TestDb.Login.UserId, ActiveLocId = "#L1", ActiveSecId = "#L1", SDID = "A" };
                    l.LocModel.locationID = "#L1";
                    l.LocModel.yearStartDt = YearStart;
                    l.LocModel.brPfix = "MN";
                    login = l;
                }
                return login;
            }
        }

        /// <summary>The bill types, the voucher number series, the year and the location the bills name.</summary>
        public static void Setup()
        {
            // #1, #2 and #9 are the VcTypeIds Bill writes, and their prefixes RC, PY and JV are
            // what the reports show.
            TestDb.Execute("INSERT INTO VoucherBillType (VoucherBillTypeId, Name, Pfix) VALUES ('" + Receipt + "', 'Receipt', 'R'), ('" + Payment + "', 'Payment', 'P'), ('" + Journal + "', 'Journal', 'J'), "
                           + "('#1', 'Receipts', 'RC'), ('#2', 'Payments', 'PY'), ('#9', 'Journals', 'JV') ON CONFLICT DO NOTHING");
            TestDb.Execute("INSERT INTO NoMast (NoMastId, Name, Abrv) VALUES ('" + Vouchers + "', 'Vouchers', 'VC') ON CONFLICT DO NOTHING");
            TestDb.Execute("INSERT INTO LocSec (LocSecId, Name, BrPfix, IsLoc) VALUES ('#L1', 'Main', 'MN', 1) ON CONFLICT DO NOTHING");
            TestDb.Execute("INSERT INTO LocSecK (LocSecKId, LocSecId, NameK) VALUES ('#L1K', '#L1', 'Main K') ON CONFLICT DO NOTHING");
            // The financial period runs from YearStart to 2031-03-31.
            TestDb.Execute("INSERT INTO FinPeriod (FinPeriodId, YearStartDt, YearEndDt) VALUES ('#FY2030', '2030-04-01', '2031-03-31') ON CONFLICT DO NOTHING");
        }

        /// <summary>A number series whose mask is the prefix and a four-digit number.</summary>
        public static string NumberSeries()
        {
            // Two fresh ids: one for the series and one for its mask.
            string id = TestDb.NewId(), mask = TestDb.NewId();
            TestDb.Execute("INSERT INTO NoMast (NoMastId, Name, Abrv) VALUES ('" + id + "', 'Members', 'MB')");
            TestDb.Execute("INSERT INTO NoMastMask (NoMastMaskId, NoMaskId, NoMastId) VALUES ('" + TestDb.NewId() + "','" + mask + "','" + id + "')");
            // The mask has two elements, ordered 1 and 2. The second has width 4 and pad character
            // '0'.
            TestDb.Execute("INSERT INTO NoMaskDet (NoMaskDetId, NoMaskId, NoElementType, NoElementOrd, ElementWidth, PrefixChar) VALUES ('"
                           + TestDb.NewId() + "','" + mask + "', 4, 1, 0, ''), ('" + TestDb.NewId() + "','" + mask + "', 5, 2, 4, '0')");
            return id;
        }

        /// <summary>A party with its permanent address.</summary>
        public static string Party(string name, string pname)
        {
            string id = TestDb.NewId();
            // PanNo takes the first four characters of the id, so ids must be at least four long.
            // MobileNo is "98" followed by the name.
            TestDb.Execute("INSERT INTO PartyMast (PartyMastId, PartyNo, Pfix, Vcno, Dt, PanNo, MobileNo, Sex, LocId) VALUES ('" + id + "','P-" + name + "','P',1,'2030-04-01','PAN" + id.Substring(0, 4) + "','98" + name + "','M','#L1')");
            TestDb.Execute("INSERT INTO PartyAdd (PartyAddId, PartyMastId, Salute, Name, Pname, Add1, Post, PinCode, BirthDt) VALUES ('" + TestDb.NewId() + "','" + id + "','Sri','" + name + "','" + pname + "','Main road','Town','600001','1990-05-01')");
            return id;
        }

        /// <summary>
        /// Quotes a value for SQL by doubling any single quote, so it's becomes 'it''s'. A null
        /// becomes the literal NULL.
        /// </summary>
        private static string q(string value)
        {
            return value == null ? "NULL" : "'" + value.Replace("'", "''") + "'";
        }

        /// <summary>An account: type 1 group, 2 head, 3 sub-account (its AcList rows are the database's).</summary>
        public static string Account(int type, string name, string parentId, int balSheet = 1, string actId = null, string partyId = null, int vcno = 0)
        {
            string id = TestDb.NewId();
            // Name is set only for sub-accounts and HasSubAc only for heads. Pfix is "P" + type,
            // for example P2. Vcno also serves as PrintOrder. AcSuperId is copied from the parent.
            // When parentId is null the subquery matches no row, so coalesce falls back to the
            // account's own id.
            TestDb.Execute("INSERT INTO AcMast (AcMastId, Account, AccountK, Name, Pname, AcParentId, Type, HasSubAc, AcActId, BalSheet, DrCr, Pfix, Vcno, PrintOrder, PartyMastId, LocId, SecId, PhId, AcSuperId, AcOpenDt) VALUES ("
                           + q(id) + "," + q(name) + "," + q(name + "K") + "," + q(type == 3 ? name : null) + "," + q(name) + "," + q(parentId) + "," + type + "," + (type == 2 ? 1 : 0) + "," + q(actId) + "," + balSheet
                           + ",0,'P" + type + "'," + vcno + "," + vcno + "," + q(partyId) + ",'#L1','#L1','01',coalesce((SELECT AcSuperId FROM AcMast WHERE AcMastId = " + q(parentId) + ")," + q(id) + "),'" + YearStart + "')");
            return id;
        }

        /// <summary>A voucher bill of one date: each line is (ledger AcMastId, head, sub-account, Dr, Cr).</summary>
        public static string Bill(string dt, string vcTypeSubId, string narration, params object[][] lines)
        {
            string id = TestDb.NewId();
            // Any other sub-type, such as "#3", is used unchanged as its own VcTypeId.
            string vcTypeId = vcTypeSubId == Receipt ? "#1" : vcTypeSubId == Payment ? "#2" : vcTypeSubId == Journal ? "#9" : "#3";
            TestDb.Execute("INSERT INTO Billmast (BillMastId, BillNo, Dt, VcTypeId, VcTypeSubId, NoMastId, LocId, SecId, Pfix, VcNo, TNo, AID, UCID, UID) VALUES ("
                           + q(id) + "," + q("B" + id.Substring(id.Length - 4)) + ",'" + dt + "'," + q(vcTypeId) + "," + q(vcTypeSubId) + ",'" + Vouchers + "','#L1','#L1','V',1," + q(id) + ",'#ADMIN','#ADMIN','#ADMIN')");
            if (narration != null)
                TestDb.Execute("INSERT INTO Narration (NarrationId, BillMastId, Narration) VALUES (" + q(TestDb.NewId()) + "," + q(id) + "," + q(narration) + ")");
            int slNo = 0;
            foreach (object[] l in lines)
            {
                // In a two-line bill each line names the other line's ledger. slNo is still the
                // zero-based index here because it is incremented only in the insert below, so the
                // first line takes lines[1][0] and the second takes lines[0][0].
                string desc = lines.Length == 2 ? (string)lines[1 - slNo][0] : null;
                // Amounts are formatted with the invariant culture so the SQL always uses '.' as
                // the decimal point.
                TestDb.Execute("INSERT INTO Voucher (VoucherId, BillMastId, SlNo, AcMastId, AcHeadId, AcSubId, DescAcMastId, Dr, Cr, Dt, Remark, LocId, SecId, VcTypeId) VALUES ("
                               + q(TestDb.NewId()) + "," + q(id) + "," + (++slNo) + "," + q((string)l[0]) + "," + q((string)l[1]) + "," + q((string)l[2]) + "," + q(desc) + ","
                               + Convert.ToDecimal(l[3], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + ","
                               + Convert.ToDecimal(l[4], CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture) + ",'" + dt + "','line " + slNo + "','#L1','#L1'," + q(vcTypeId) + ")");
            }
            return id;
        }

        public static object[] Line(string acId, decimal dr, decimal cr, string subId = null)
        {
            // The ledger also serves as the head.
            return new object[] { acId, acId, subId, dr, cr };
        }

        public static DataRow[] Rows(DataSet ds, string column, params string[] ids)
        {
            // Compares the column's string form against each id, and returns every match in table
            // order.
            return ds.Tables[0].Rows.Cast<DataRow>().Where(r => ids.Contains(r[column].ToString())).ToArray();
        }

        public static DataRow Row(DataSet ds, string column, string id)
        {
            // Single throws unless exactly one row matches.
            return Rows(ds, column, id).Single();
        }

        public static decimal Dec(object value)
        {
            // Both null and DBNull read as 0.
            return value == null || value == DBNull.Value ? 0 : Convert.ToDecimal(value);
        }
    }

    /// <summary>
    /// Saves account groups through AccountGroupDB and checks the lookups, the lists and the effect
    /// of moving a group.
    /// </summary>
    [Collection("db")]
    public class AccountGroupTests
    {
        private readonly AccountGroupDB groupDB = new AccountGroupDB(TestDb.Login);

        private static AccountGroupDS NewGroup(string name, string parentId, int balSheet)
        {
            AccountGroupDS ds = new AccountGroupDS();
            string id = TestDb.NewId();
            // Rows.Add fills the first three columns by position: id, name and the regional name
            // (name + "K").
            DataRow row = ds.Tables["Acmast"].Rows.Add(id, name, name + "K");
            row["AcParentId"] = (object)parentId ?? DBNull.Value;
            // A child's AcSuperId is its parent's own id, not the parent's super group.
            row["AcSuperId"] = parentId == null ? id : parentId;
            row["Type"] = 1;
            row["BalSheet"] = balSheet;
            row["DrCr"] = 0;
            row["AcActId"] = "#ACACTGENERAL";
            row["LocId"] = "#L1";
            // The LogMast row is keyed to the new group's id and table.
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "Acmast");
            return ds;
        }

        private string Save(string name, string parentId, int balSheet)
        {
            AccountGroupDS ds = NewGroup(name, parentId, balSheet);
            // post reports success as true, and the test fails otherwise.
            Assert.True(groupDB.post(ds, EntryEnum.New));
            return ds.Tables["Acmast"].Rows[0]["AcMastId"].ToString();
        }

        [Fact]
        public void SavedGroupsAreLoadedAndListed()
        {
            // Random suffixes keep names unique, because getByAccountGrp looks a group up by name.
            string top = Save("Assets " + TestDb.NewId(), null, 1);
            string child = Save("Cash in hand " + TestDb.NewId(), top, 1);

            AccountGroupDS loaded = new AccountGroupDS();
            groupDB.fillByID(loaded, child);
            Assert.Equal(top, loaded.Tables["Acmast"].Rows[0]["AcParentId"]);
            // NewGroup never sets TNo, so the string read back was filled in on save.
            Assert.NotNull(loaded.Tables["Acmast"].Rows[0]["TNo"] as string);
            Assert.Equal(top, groupDB.getParentById(child));
            Assert.Equal(top, groupDB.getByID(child).Tables[0].Rows[0]["AcSuperId"]);
            string name = groupDB.getAcGroupNameByID(child);
            Assert.StartsWith("Cash in hand", name);
            Assert.Equal(child, groupDB.getByAccountGrp(name));
            Assert.Equal(name + "K", groupDB.getAcGroupNameKByID(child));
            Assert.Equal("#ACACTGENERAL", groupDB.getentityproperty(child).Tables[0].Rows[0]["AcActId"]);
            // DataColumn lookup by name ignores case, so "acmastid" finds the column.
            Assert.Equal(2, Books.Rows(groupDB.getGroupList(), "acmastid", top, child).Length);
            Assert.Equal(2, groupDB.getGroupListByCondi("AccountGrp.AcMastId IN ('" + top + "','" + child + "')").Tables[0].Rows.Count);
            Assert.Single(groupDB.getByCondi("AccountGrp.AcParentId = '" + top + "'").Tables[0].Rows);
            Assert.Single(Books.Rows(groupDB.getAcSuperList(), "AcSuperID", top));
            Assert.Single(groupDB.getAcSuperListByParentId(top).Tables[0].Rows);
            Assert.Equal(top, groupDB.getAcSuperID(child));
        }

        [Fact]
        public void MovingAGroupRebuildsItsAncestorsAndPushesItsAttributesDown()
        {
            // Two top groups: the one the group starts under and the one it moves to.
            string oldTop = Books.Account(1, "Old top", null);
            string newTop = Books.Account(1, "New top", null);
            AccountGroupDS ds = NewGroup("Moving", oldTop, 1);
            groupDB.post(ds, EntryEnum.New);
            string moving = ds.Tables["Acmast"].Rows[0]["AcMastId"].ToString();
            // A head under the moving group shows whether the move reaches its descendants.
            string head = Books.Account(2, "Under moving", moving, 1, "#ACACTGENERAL");

            AccountGroupDS edit = new AccountGroupDS();
            groupDB.fillByID(edit, moving);
            DataRow row = edit.Tables["Acmast"].Rows[0];
            row["AcParentId"] = newTop;
            row["AcSuperId"] = newTop;
            row["BalSheet"] = 3;
            row["AcActId"] = "#ACACTEXP";
            Assert.True(groupDB.post(edit, EntryEnum.Modify));

            // Lists a group's AcList descendants without the group itself, and puts the head last
            // because false sorts before true.
            Func<string, string[]> under = g => groupDB.getAcListByParentID(g).Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString()).Where(x => x != g).OrderBy(x => x == head).ToArray();
            Assert.Equal(new[] { moving, head }, under(newTop));
            Assert.Empty(under(oldTop));
            // the group's own row and its new ancestor; the head under it, its group's new ancestor too
            Assert.Equal(new[] { moving, newTop }, VoucherBooks.Column("SELECT AcParentId FROM AcList WHERE AcMastId = '" + moving + "' ORDER BY SlNo"));
            // The head's AcList rows run from itself up through moving to the new top.
            Assert.Equal(new[] { head, moving, newTop }, VoucherBooks.Column("SELECT AcParentId FROM AcList WHERE AcMastId = '" + head + "' ORDER BY SlNo"));
            // The head has taken the group's new BalSheet, activity and super group.
            Assert.Equal("3 #ACACTEXP " + newTop, TestDb.Scalar("SELECT concat_ws(' ', BalSheet, AcActId, AcSuperId) FROM AcMast WHERE AcMastId = '" + head + "'"));
            Assert.Equal(new[] { moving, head }, groupDB.getChildGroupTreeList(newTop, new DataBase(TestDb.Login), null, "1=1").Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray());
        }
    }

    [Collection("db")]
    public class AccountMasterTests
    {
        [Fact]
        public void AccountActivitiesAreListedByNameAndSuperGroup()
        {
            string super = TestDb.NewId();
            // The names run opposite to the id letters, so ordering by name differs from ordering
            // by id.
            TestDb.Execute("INSERT INTO AcAct (AcActId, Name, AcSuperId, IsHoBr) VALUES ('" + super + "A', 'Zeta act', '" + super + "', 1), ('" + super + "B', 'Alpha act', '" + super + "', 0)");
            // General is inserted only if it is missing, so other tests' rows survive.
            TestDb.Execute("INSERT INTO AcAct (AcActId, Name) SELECT '#ACACTGENERAL', 'General' WHERE NOT EXISTS (SELECT 1 FROM AcAct WHERE AcActId = '#ACACTGENERAL')");
            AcActDB acActDB = new AcActDB(TestDb.Login);

            // Alpha (B) comes before Zeta (A), so the list is ordered by name.
            Assert.Equal(new[] { super + "B", super + "A" }, Books.Rows(acActDB.getAcActNameList(), "acactid", super + "A", super + "B").Select(r => r[0]).ToArray());
            Assert.Equal(2, acActDB.getAcActNameListByCondi("AcSuperId = '" + super + "'").Tables[0].Rows.Count);
            // Only the activity with IsHoBr 1 is returned.
            Assert.Equal(new object[] { super + "A" }, Books.Rows(acActDB.getHoBranchAct(), "AcActId", super + "A", super + "B").Select(r => r[0]).ToArray());
            // The expected order is by name: Alpha, General, Zeta, that is, B, then #ACACTGENERAL,
            // then A. General appears along with the super group's own activities.
            Assert.Equal(new[] { super + "B", "#ACACTGENERAL", super + "A" }.OrderBy(x => x == "#ACACTGENERAL" ? "General" : x.EndsWith("B") ? "Alpha act" : "Zeta act").ToArray(),
                         acActDB.getBySuperId(super).Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray());
        }

        [Fact]
        public void TheClosedAccountFlagOfALinkIsReadOrZero()
        {
            string head = TestDb.NewId();
            TestDb.Execute("INSERT INTO AcLinkHasSub (AcLinkHasSubId, AcMastId, AcHeadId, AllowClosedAc) VALUES ('" + TestDb.NewId() + "','CTRL','" + head + "',1)");
            AcLinkHasSubDB linkDB = new AcLinkHasSubDB(TestDb.Login);

            Assert.Equal(1, linkDB.getAllowClosedAc("CTRL", head, null));
            // A control account with no link row gives 0.
            Assert.Equal(0, linkDB.getAllowClosedAc("OTHER", head, null));
        }

        [Fact]
        public void APartyHeadPrefixMustBeUnique()
        {
            AcPartyHeadDB headDB = new AcPartyHeadDB(TestDb.Login);
            // A random prefix keeps earlier runs' party heads from clashing with this one.
            string pfix = "PH" + TestDb.NewId().Substring(0, 6);
            DataSet first = NewPartyHead(pfix);
            Assert.True(headDB.post(first, EntryEnum.New));

            // A second head with the same prefix is refused with this exact message.
            Exception refused = Assert.ThrowsAny<Exception>(() => headDB.post(NewPartyHead(pfix), EntryEnum.New));
            Assert.Equal("DUPLICATE SEARCHPFIX", refused.Message);
            DataSet found = headDB.getByAcPartyHdPropertyList(pfix);
            // The lookup by prefix finds only the first head.
            Assert.Equal(first.Tables[0].Rows[0]["AcPartyHeadId"], found.Tables[0].Rows.Cast<DataRow>().Single()["AcPartyHeadId"]);
            DataSet all = new DataSet();
            headDB.fill(all);
            Assert.Single(all.Tables["AcPartyHead"].Rows.Cast<DataRow>(), r => r["AcPartyHdPfix"].ToString() == pfix);
        }

        private static DataSet NewPartyHead(string pfix)
        {
            DataSet ds = new DataSet();
            DataTable t = ds.Tables.Add("AcPartyHead");
            // The id, prefix, name and TNo columns hold strings. R and T are shorts that default
            // to 0, and TNo is left null.
            foreach (string c in new[] { "AcPartyHeadId", "AcPartyHdPfix", "Name", "TNo" })
                t.Columns.Add(c);
            t.Columns.Add("R", typeof(short)).DefaultValue = (short)0;
            t.Columns.Add("T", typeof(short)).DefaultValue = (short)0;
            t.PrimaryKey = new[] { t.Columns[0] };
            // Rows.Add with three values fills the id, the prefix and the name.
            t.Rows.Add(TestDb.NewId(), pfix, "Members");
            return ds;
        }

        [Fact]
        public void RegionalNamesAreSavedLoadedAndListedByLanguage()
        {
            string ac = Books.Account(2, "Sales", null);
            AcUnicodeDB unicodeDB = new AcUnicodeDB(TestDb.Login);
            string lang = "L" + TestDb.NewId().Substring(0, 5);
            AcUnicodeDS ds = new AcUnicodeDS();
            string id = TestDb.NewId();
            // Rows.Add returns the new row, so its TNo can be set in the same statement.
            ds.Tables["AcUnicode"].Rows.Add(id, ac, lang, "Vikri")["TNo"] = TranDB.getTranNo(TestDb.Login);
            AcUnicodeDS other = new AcUnicodeDS();
            // A second name for the same account and language.
            other.Tables["AcUnicode"].Rows.Add(TestDb.NewId(), ac, lang, "Vikri 2")["TNo"] = TranDB.getTranNo(TestDb.Login);
            Assert.True(unicodeDB.post(ds, EntryEnum.New));
            Assert.True(unicodeDB.post(other, EntryEnum.New));

            AcUnicodeDS loaded = new AcUnicodeDS();
            unicodeDB.fillByID(loaded, id);
            Assert.Equal("Vikri", loaded.Tables["AcUnicode"].Rows[0]["NameK"]);
            // Both names are listed under the language.
            Assert.Equal(2, unicodeDB.getAccountListByLang(lang).Tables[0].Rows.Count);
            // The list carries the account's own name, Sales, beside the regional one.
            Assert.Equal("Sales", Books.Row(unicodeDB.getAcUnicodeList(), "AcUnicodeId", id)["Name"]);
        }

        [Fact]
        public void AOneTimeScriptIsKnownOnceRecorded()
        {
            string script = "upgrade_" + TestDb.NewId() + ".sql";
            OneTimeScriptDB scriptDB = new OneTimeScriptDB(TestDb.Login);
            // The script is unknown before its OneTimeScript row is inserted and known after.
            Assert.False(scriptDB.isScriptUpdated(script));
            TestDb.Execute("INSERT INTO OneTimeScript (OneTimeScriptId, ScriptName) VALUES ('" + TestDb.NewId() + "','" + script + "')");
            Assert.True(scriptDB.isScriptUpdated(script));
        }
    }
}
