/*
 * These xUnit tests check the sub-account data classes (SubAccountDB, BranchAcDB and
 * SubAccountOPBalDB) against the shared test database by building small books with known vouchers
 * and comparing the results with hand-worked totals. Most tests start from a fresh MemberBooks
 * fixture: a head account with two member sub-accounts, Ravi and Sita, plus four cash vouchers.
 * Some tests then add rows to side tables with raw SQL. Each lookup, list, balance, ledger,
 * migration or opening-balance call is then checked against figures traced from those rows. All
 * the test classes share the "db" collection, so xUnit runs them one after another rather than in
 * parallel against the same database.
 */
using System;
using System.Data;
using System.Linq;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>A head with two members' sub-accounts and their vouchers of the year 2030-31.</summary>
    internal class MemberBooks
    {
        /// <summary>
        /// Ids of the head, the cash account, the two member sub-accounts and their parties; these
        /// are the ids the tests filter and assert on.
        /// </summary>
        public readonly string Head, Cash, Ravi, Sita, RaviParty, SitaParty;

        /// <summary>
        /// balSheet is passed to the head and to both sub-accounts, so the whole group shares it.
        /// Setup must run before any account or voucher is created.
        /// </summary>
        public MemberBooks(int balSheet = 1)
        {
            Books.Setup();
            // A random six-character suffix gives each fixture's head its own name, so heads made
            // by earlier tests in the same database don't share it.
            Head = Books.Account(2, "Savings " + TestDb.NewId().Substring(0, 6), null, balSheet);
            Cash = Books.Account(2, "Cash", null, 1, "#ACACTCASH");
            RaviParty = Books.Party("Ravi", "Kumar");
            SitaParty = Books.Party("Sita", "Devi");
            // Ravi and Sita are sub-accounts numbered 1 and 2 under Head. Several tests expect
            // them listed in that order, with 2 as the last number.
            Ravi = Books.Account(3, "Ravi", Head, balSheet, null, RaviParty, 1);
            Sita = Books.Account(3, "Sita", Head, balSheet, null, SitaParty, 2);
            // Ravi: 1000 in on 10 May, 300 out on 20 June, 50 in on 5 April next year; Sita: 500 in on 15 May
            Books.Bill("2030-05-10", Books.Receipt, "deposit", Books.Line(Cash, 1000, 0), Books.Line(Head, 0, 1000, Ravi));
            Books.Bill("2030-06-20", Books.Payment, "withdrawal", Books.Line(Head, 300, 0, Ravi), Books.Line(Cash, 0, 300));
            // This receipt falls after 2031-03-31. Queries ending at the year end leave it out,
            // and queries running into April 2031 include it.
            Books.Bill("2031-04-05", Books.Receipt, null, Books.Line(Cash, 50, 0), Books.Line(Head, 0, 50, Ravi));
            Books.Bill("2030-05-15", Books.Receipt, "deposit", Books.Line(Cash, 500, 0), Books.Line(Head, 0, 500, Sita));
        }
    }

    /// <summary>
    /// Sharing the "db" collection keeps these tests from running at the same time as other tests
    /// that write to the same tables.
    /// </summary>
    [Collection("db")]
    public class SubAccountTests
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so every test gets its own
        /// SubAccountDB.
        /// </summary>
        private readonly SubAccountDB subDB = new SubAccountDB(TestDb.Login);

        /// <summary>
        /// Builds an unsaved sub-account dataset with one row in each of Acmast, AcExtra and
        /// LogMast, ready for post. The name and the numbering fields come from vcno, and the other
        /// values are fixed test values.
        /// </summary>
        internal static SubAccountDS NewSubAccount(string head, string nomastId, int vcno)
        {
            SubAccountDS ds = new SubAccountDS();
            DataRow row = ds.Tables["Acmast"].NewRow();
            row["AcMastId"] = TestDb.NewId();
            row["AcParentId"] = head;
            row["Type"] = 3;
            row["Name"] = "Member " + vcno;
            row["NomastId"] = nomastId;
            // The Pfix "M" and the Vcno together make the account number that the tests expect
            // after saving, for example M plus 7 padded to four digits gives "M0007".
            row["NoEntryType"] = 1;
            row["Pfix"] = "M";
            row["Vcno"] = vcno;
            row["Sfix"] = "";
            row["LocId"] = "#L1";
            row["SecId"] = "#L1";
            // Takes a fresh transaction number from TranDB for the row.
            row["TNo"] = TranDB.getTranNo(TestDb.Login);
            ds.Tables["Acmast"].Rows.Add(row);
            // The AcExtra and LogMast rows are left incomplete here. The test below expects the
            // saved rows to carry the new account's id and number.
            ds.Tables["AcExtra"].Rows.Add(TestDb.NewId(), null);
            // The log row points back to the new AcMast id.
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), row["AcMastId"], "AcMast");
            return ds;
        }

        [Fact]
        public void ASavedSubAccountGetsItsNumberFromTheMaskAndIsLoadedBack()
        {
            string head = Books.Account(2, "Shares", null);
            string nomast = Books.NumberSeries();
            SubAccountDS ds = NewSubAccount(head, nomast, 7);
            // The first post uses NEW; the later call in this test posts the reloaded copy with
            // Modify.
            Assert.True(subDB.post(ds, EntryEnum.NEW));
            string id = ds.Tables["Acmast"].Rows[0]["AcMastId"].ToString();

            SubAccountDS loaded = new SubAccountDS();
            subDB.fillByID(loaded, id);
            // The number comes from the Pfix "M" and Vcno 7, padded to four digits.
            Assert.Equal("M0007", loaded.Tables["Acmast"].Rows[0]["Account"]);
            // After saving, AcExtra's AcSubBaseId holds the account's own id, and the log
            // description holds the account number.
            Assert.Equal(id, loaded.Tables["AcExtra"].Rows[0]["AcSubBaseId"]);
            Assert.Equal("M0007", loaded.Tables["LogMast"].Rows[0]["LogDesc"]);

            loaded.Tables["Acmast"].Rows[0]["Name"] = "Renamed";
            Assert.True(subDB.post(loaded, EntryEnum.Modify));
            Assert.Equal("Renamed", subDB.getName(id));

            SubAccountDS proposed = NewSubAccount(head, nomast, 8);
            // postEntryMode with mode 1 must also save. The test then reads column R straight from
            // the table and expects 10 for this entry.
            Assert.True(subDB.postEntryMode(proposed, EntryEnum.NEW, 1));
            Assert.Equal(10, Convert.ToInt32(TestDb.Scalar("SELECT R FROM AcMast WHERE AcMastId = '" + proposed.Tables["Acmast"].Rows[0]["AcMastId"] + "'")));
        }

        [Fact]
        public void FieldsOfASubAccountAreReadById()
        {
            MemberBooks b = new MemberBooks();
            // Raw SQL fills the optional fields (ECC number, UCID, short name, extra flags, note
            // and local-language name) so each getter has a known value to return.
            TestDb.Execute("UPDATE AcMast SET EccNo = 'ECC1', UCID = 'U1', ShortAc = 'R1' WHERE AcMastId = '" + b.Ravi + "'");
            TestDb.Execute("INSERT INTO AcExtra (AcExtraId, AcMastId, AcSubBaseId, ActiveType, FreezeType, LicExpDt) VALUES ('" + TestDb.NewId() + "','" + b.Ravi + "','" + b.Ravi + "',2,1,'2031-01-31')");
            TestDb.Execute("INSERT INTO AcNote (AcNoteId, AcMastId, Note) VALUES ('" + TestDb.NewId() + "','" + b.Ravi + "','Nominee: wife')");
            TestDb.Execute("INSERT INTO AcMastK (AcMastKId, AcMastId, NameK, Lang) VALUES ('" + TestDb.NewId() + "','" + b.Ravi + "','Ravi K', '')");

            Assert.Equal(b.Head, subDB.getAcParentID(b.Ravi));
            // The fixture created Ravi with "Ravi" as its account number, so the number and the
            // name read back the same.
            Assert.Equal("Ravi", subDB.getAccountNo(b.Ravi));
            Assert.Equal("Ravi", subDB.getName(b.Ravi));
            Assert.Equal("ECC1", subDB.getEccNo(b.Ravi));
            Assert.Equal("#L1", subDB.getSecID(b.Ravi));
            Assert.Equal(b.RaviParty, subDB.getPartyMastID(b.Ravi));
            Assert.Equal("R1", subDB.getShortAc(b.Ravi));
            Assert.Equal("U1", subDB.getUCID(b.Ravi));
            Assert.Equal("Nominee: wife", subDB.getAcNote(b.Ravi));
            // The expected PAN is built from the first four characters of the party id, in line
            // with how the fixture makes parties.
            Assert.Equal("PAN" + b.RaviParty.Substring(0, 4), subDB.getPanNo(b.Ravi));
            Assert.Equal(0, subDB.isClosed(b.Ravi));
            Assert.Equal(0, subDB.isDisabled(b.Ravi));
            Assert.Equal(2, subDB.getActiveType(b.Ravi));
            Assert.Equal(1, subDB.getFreezeType(b.Ravi));
            Assert.Equal(new DateTime(2031, 1, 31), subDB.getLicenceExpDate(b.Ravi, null));
            Assert.Equal(b.Ravi, subDB.getAcSubBaseId(b.Ravi));
            Assert.Equal("Ravi K", subDB.getNameK(b.Ravi));
            Assert.Equal(0, subDB.getT(b.Ravi));
            // Ravi has fixture vouchers, so a transaction is found. The next check expects no
            // sub-accounts under Ravi itself.
            Assert.True(subDB.isTranFound(b.Ravi));
            Assert.False(subDB.isSubAcFound(b.Ravi));
            Assert.False(subDB.isTDSDeductedAccount(b.Ravi));
        }

        [Fact]
        public void PropertiesListsAndSearchesFindTheSubAccountsOfAHead()
        {
            MemberBooks b = new MemberBooks();
            // Ravi's balance at 2030-12-31 is 1000 - 300 = 700. The party's surname comes along in
            // Pname.
            DataRow props = subDB.getSubAccountProperties(b.Ravi, "2030-12-31", Books.YearStart).Tables[0].Rows[0];
            Assert.Equal(700m, Books.Dec(props["BAL"]));
            Assert.Equal("Kumar", props["Pname"]);
            Assert.Equal(b.Head, subDB.getEntityproperty(b.Ravi).Tables[0].Rows[0]["AcParentId"]);
            Assert.Equal("Sita", subDB.getAcnoAndNameByID(b.Sita).Tables[0].Rows[0]["Name"]);
            // HasSubAc is read on the head, which has Ravi and Sita under it.
            Assert.Equal(1, Convert.ToInt32(subDB.getPAcMastDetByID(b.Head).Tables[0].Rows[0]["HasSubAc"]));
            Assert.Equal(b.Ravi, subDB.getAcMastRowByAcMastID(b.Ravi).Tables[0].Rows[0]["AcMastId"]);

            // Sub-accounts of the head come back in Ravi, Sita order.
            Assert.Equal(new[] { "Ravi", "Sita" }, subDB.getByAcParentID(b.Head).Tables[0].Rows.Cast<DataRow>().Select(r => r["Account"].ToString()).ToArray());
            Assert.Equal(2, subDB.getByAcParentIDDetail(b.Head).Tables[0].Rows.Count);
            // These list calls take a raw SQL condition that is spliced into their query, here
            // restricting to the head's children.
            Assert.Equal(2, subDB.getSubAcList("AcSub.AcParentId = '" + b.Head + "'").Tables[0].Rows.Count);
            Assert.Equal(2, subDB.getSubACListByCondi("AcSub.AcParentId = '" + b.Head + "'", "").Tables[0].Rows.Count);
            // The two ids are joined with "','" so that together they form a quoted list of two
            // values inside the query, which returns both rows.
            Assert.Equal(2, subDB.getAcNoAndNameList(b.Ravi + "','" + b.Sita).Tables[0].Rows.Count);
            Assert.Equal(b.Sita, subDB.getByAccount("Sita", b.Head));
            Assert.Equal(b.Sita, subDB.getAcmastID("AcParentId = '" + b.Head + "' AND Account = 'Sita'"));
            // The last number under the head is Sita's 2, and the last id is Sita's.
            Assert.Equal(2, subDB.getLastAccountNumber("AcParentId = '" + b.Head + "'"));
            Assert.Equal(b.Sita, subDB.getLastAcMastID("AcParentId = '" + b.Head + "'"));
            Assert.Equal(b.Ravi, subDB.getSubAccountByAcParentIDandPartyMastId(b.Head, b.RaviParty).Tables[0].Rows[0]["AcMastId"]);

            string found;
            // The partial text "Sit" matches only Sita.
            DataSet byName = subDB.getListByAccountOrName(b.Head, "#L1", "Sit", out found, 0);
            Assert.Equal(b.Sita, byName.Tables[0].Rows.Cast<DataRow>().Single()["AcMastId"]);
            Assert.Equal(b.Sita, subDB.getIdAcNameDSByAccountOrTypedText(b.Head, "#L1", "", "Sita", "").Tables[0].Rows[0]["AcMastId"]);
            // The typed text "2" picks out only the sub-account numbered 2, which is Sita.
            Assert.Equal(b.Sita, subDB.getAcsubidByTypedTextSP("2", "", "", b.Head).Tables[0].Rows.Cast<DataRow>().Single()["AcMastId"]);
        }

        [Fact]
        public void BalancesAndTotalsAddUpTheVouchers()
        {
            MemberBooks b = new MemberBooks();
            // The opening balance at 2030-06-01 counts only the 10 May deposit of 1000. The 20
            // June withdrawal is not yet in.
            Assert.Equal(1000m, subDB.getAcSubOpbal(b.Ravi, b.Head, "2030-06-01", "#ALL", "#ALL", Books.YearStart));
            // The closing balance on the withdrawal date includes it: 1000 - 300 = 700.
            Assert.Equal(700m, subDB.getAcSubClbal(b.Ravi, b.Head, "2030-06-20", "#ALL", "#ALL", Books.YearStart));
            // With the year starting 2031-04-01, the closing at 2031-04-30 still carries the
            // earlier 700 forward and adds the 5 April receipt: 750.
            Assert.Equal(750m, subDB.getAcSubClbal(b.Ravi, b.Head, "2031-04-30", "#L1", "#ALL", "2031-04-01"));
            // No voucher is booked at location #L9, so the balance there is 0.
            Assert.Equal(0m, subDB.getAcSubClbal(b.Ravi, b.Head, "2030-06-20", "#L9", "#ALL", Books.YearStart));
            // The condition string carries its own ORDER BY, so Ravi's 700 comes before Sita's
            // 500.
            Assert.Equal(new[] { 700m, 500m }, subDB.getAcSubClbalByCondi("AcSub.AcParentId = '" + b.Head + "' ORDER BY AcSub.Vcno", "2030-12-31", Books.YearStart).Tables[0].Rows.Cast<DataRow>().Select(r => Books.Dec(r["Bal"])).ToArray());
            // 700 + 500 = 1200 across the head's sub-accounts.
            Assert.Equal(1200m, Books.Dec(subDB.getTotBalance("AcSub.AcParentId = '" + b.Head + "'", "2030-12-31", Books.YearStart).Tables[0].Rows.Cast<DataRow>().Sum(r => Books.Dec(r["Bal"]))));
            Assert.Equal(300m, subDB.getTotDr(b.Head, b.Ravi, "2031-03-31"));
            // Total credit from 2030-04-01 to 2031-04-30 is 1000 + 50 = 1050.
            Assert.Equal(1050m, subDB.getTotCr(b.Head, b.Ravi, "2030-04-01", "2031-04-30"));
            Assert.Equal(new DateTime(2030, 6, 20), DateTime.Parse(subDB.getLastDrTranDate(b.Head, b.Head, b.Ravi, "2031-03-31")));
            // The window opens on 2031-04-01, so the first credit in it is the 5 April receipt.
            Assert.Equal(new DateTime(2031, 4, 5), DateTime.Parse(subDB.getFirstCrTranDate(b.Head, b.Head, b.Ravi, "2031-04-01", "2031-04-30")));
            // Up to 2031-03-31 the latest movement of either side is the 20 June withdrawal.
            Assert.Equal(new DateTime(2030, 6, 20), DateTime.Parse(subDB.getSubAcLastCrOrDrDtAsBal(b.Head, b.Ravi, "2031-03-31", Books.YearStart)));
            Assert.Equal(0m, subDB.getPostPendingBalance(b.Ravi));
        }

        [Fact]
        public void TotalsOfAPartysReceiptsBonusesAndShadowBalances()
        {
            MemberBooks b = new MemberBooks();
            // A journal crediting Ravi with 25 on 1 October 2030; the BillExtra row below tags it
            // with a report id.
            string bonus = Books.Bill("2030-10-01", Books.Journal, "bonus", Books.Line(b.Cash, 25, 0), Books.Line(b.Head, 0, 25, b.Ravi));
            TestDb.Execute("INSERT INTO BillExtra (BillExtraId, BillMastId, ReportId) VALUES ('" + TestDb.NewId() + "','" + bonus + "','#VT23')");
            // Gives Sita a summary row of Cr 90 and Dr 15, so the shadow balance is 90 - 15 = 75.
            TestDb.Execute("INSERT INTO PmcDetSum (PmcDetSumId, AcSubId, Cr, Dr) VALUES ('" + TestDb.NewId() + "','" + b.Sita + "', 90, 15)");

            // The tagged journal's 25 counts within 2030-31. A window ending 2030-09-30 is before
            // it, so that total is 0.
            Assert.Equal(25m, subDB.getTotCrChitBonus(b.Head, b.Ravi, "2030-04-01", "2031-03-31"));
            Assert.Equal(0m, subDB.getTotCrChitBonus(b.Head, b.Ravi, null, "2030-09-30"));
            // The expected 1050 is the two receipts, 1000 + 50, without the 25 journal credit.
            Assert.Equal(1050m, subDB.getTotCashCrOfParty(b.RaviParty, "1=1"));
            // Restricting to dates before 2031-01-01 drops the April 2031 receipt, which leaves
            // 1000.
            Assert.Equal(1000m, subDB.getTotCashCrOfParty(b.RaviParty, "Voucher.Dt < '2031-01-01'", null, null));
            Assert.Equal(75m, subDB.getPDAShadowBalance(b.Sita, null));
            // Sita's row has Dr 15, which fails the "Dr > 100" condition, so nothing is summed.
            Assert.Equal(0m, subDB.getPDAShadowBalance(b.Sita, "Dr > 100", null, null));
            // The head's balance at 2031-03-31 is Ravi's 700 plus the 25 bonus plus Sita's 500,
            // which is 1225. The April receipt falls outside.
            Assert.Equal(1225m, subDB.getSubAcLinkedAcClBalance("AcSubSum.AcMastId = '" + b.Head + "'", "AcSubSum.Dt <= '2031-03-31'", "#L1", null));
        }

        [Fact]
        public void MoreLookUpsOfAHeadsSubAccounts()
        {
            MemberBooks b = new MemberBooks();
            // Ravi's id is reused as a place id, and his party's address is pointed at that place
            // so the place lookup can find it.
            TestDb.Execute("INSERT INTO PlaceMast (PlaceMastId, PlaceName, Type) VALUES ('" + b.Ravi + "', 'Kovur', 5)");
            TestDb.Execute("UPDATE PartyAdd SET VillageId = '" + b.Ravi + "' WHERE PartyMastId = '" + b.RaviParty + "'");
            // A bill id derived from Sita's id, so the lookup by bill id must return her account.
            TestDb.Execute("UPDATE AcMast SET BillMastId = 'BM" + b.Sita + "' WHERE AcMastId = '" + b.Sita + "'");
            TestDb.Execute("INSERT INTO AcExtra (AcExtraId, AcMastId, AcSubBaseId) VALUES ('" + TestDb.NewId() + "','" + b.Sita + "','" + b.Sita + "')");
            string mine = "AcParentId = '" + b.Head + "'";

            Assert.Equal("Kovur", subDB.getPlaceByAcMastId(b.Ravi).Tables[0].Rows[0]["PlaceName"]);
            Assert.Equal("#L1", subDB.getLocID(b.Ravi, null));
            // The head has two sub-accounts at #L1, and the call must return one of them.
            Assert.Contains(subDB.getBranchSubAcByLocId("#L1", b.Head), new[] { b.Ravi, b.Sita });
            Assert.Equal(0, Convert.ToInt32(subDB.getSubAcEligibleStatus(b.Ravi).Tables[0].Rows[0]["IsClosed"]));
            Assert.Equal(2, subDB.getSubNumberListByCondi("AcSub.AcParentId = '" + b.Head + "'").Tables[0].Rows.Count);
            Assert.Equal(b.Sita, subDB.getAcExtaRowByAcMastID(b.Sita).Tables[0].Rows[0]["AcSubBaseId"]);
            Assert.Equal(b.Sita, subDB.getAcMastRowByBillMastID("BM" + b.Sita).Tables[0].Rows[0]["AcMastId"]);
            Assert.Equal(b.Sita, subDB.getAcMastIDByPartyMastID(b.Head, b.SitaParty, "1=1").Tables[0].Rows[0]["ACMASTID"]);
            // Both sub-accounts sit at #L1, so the list of locations holds that single value once,
            // and the parent list holds only the head.
            Assert.Equal(new[] { "#L1" }, subDB.getLocIdList(mine, null).Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray());
            Assert.Equal(new[] { b.Head }, subDB.getAcParentIdList(mine, null).Tables[0].Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToArray());
            Assert.Equal(2, subDB.getByAcParentID(b.Head, 0).Tables[0].Rows.Count);
            Assert.Equal("Sita", subDB.getAccountNo(b.Sita, null));
        }

        [Fact]
        public void ABalanceStatusListsTheSubAccountsWhoseBalanceMeetsTheCondition()
        {
            MemberBooks b = new MemberBooks();
            string mine = "AcSubAll.AcParentId = '" + b.Head + "'";
            // "#ALL" puts no condition on the balance, so both balances come back: 700 and 500.
            DataSet all = subDB.getSubAcBalStatus(mine, "2030-12-31", "#ALL", "", Books.YearStart);
            Assert.Equal(new[] { 700m, 500m }, all.Tables[0].Rows.Cast<DataRow>().Select(r => Books.Dec(r["BAL"])).ToArray());
            // The balance condition is passed in as SQL. Only Ravi's 700 exceeds 600.
            DataSet over600 = subDB.getSubAcBalStatus(mine, "2030-12-31", "LedgBalance.Bal > 600", "", Books.YearStart);
            Assert.Equal(b.Ravi, over600.Tables[0].Rows.Cast<DataRow>().Single()["AcMastId"]);

            // Here the condition keeps balances below 600, which leaves only Sita's 500.
            DataSet status = subDB.getSubAcStatusByCondi("AcSubSum.AcHeadId = '" + b.Head + "'", "ISNULL(LedgBalance.Bal,0) < 600", "AcSubSum.Dt <= '2030-12-31'", mine, "");
            Assert.Equal(b.Sita, status.Tables[0].Rows.Cast<DataRow>().Single()["AcMastId"]);

            DataSet randd = subDB.getSubAcRandDWithOpBal("AcSubAll", "'" + b.Head + "'", "2030-06-01", "2031-03-31", "#ALL", "#ALL", mine, "", Books.YearStart);
            DataRow ravi = Books.Row(randd, "ACMASTID", b.Ravi);
            // For 2030-06-01 to 2031-03-31, Ravi opens with the 1000 deposit, has the 300
            // withdrawal as a debit and no credit.
            Assert.Equal(new[] { 1000m, 300m, 0m }, new[] { Books.Dec(ravi["OPBAL"]), Books.Dec(ravi["DR"]), Books.Dec(ravi["CR"]) });
            // Sita's only voucher is on 15 May, before the period, so only Ravi shows activity.
            Assert.Single(subDB.getSubAcRandD("AcSubAll", "'" + b.Head + "'", "2030-06-01", "2031-03-31", "#ALL", "#ALL", mine, "").Tables[0].Rows);
            // This variant lists Sita as well, giving two rows.
            Assert.Equal(2, subDB.getSubAcRandDWithOpBalnew("AcSubAll", "'" + b.Head + "'", "2030-06-01", "2031-03-31", "#ALL", "#ALL", "", Books.YearStart).Tables[0].Rows.Count);
        }

        [Fact]
        public void LedgersAndPassBooksListTheVouchersOfTheSubAccount()
        {
            MemberBooks b = new MemberBooks();
            string ravi = "Voucher.AcSubId = '" + b.Ravi + "'";
            DataSet ledger = subDB.getAcSubLedger("2030-04-01", "2031-03-31", "#ALL", "#ALL", ravi, "", "2");
            // Ravi's two vouchers in 2030-31 give debits of 0 and 300. The first row's particulars
            // text contains "Cash" and the narration "deposit".
            Assert.Equal(new[] { 0m, 300m }, ledger.Tables[0].Rows.Cast<DataRow>().Select(r => Books.Dec(r["Dr"])).ToArray());
            Assert.Equal("Cash line 2 deposit", ledger.Tables[0].Rows[0]["PARTICULARS"]);
            // An empty start date and an end of 2031-12-31 take in all three of Ravi's vouchers.
            Assert.Equal(3, subDB.getAcSubLedger("", "2031-12-31", "#L1", "#ALL", ravi, "", "1").Tables[0].Rows.Count);
            Assert.Equal(2, subDB.getAcSubLedgerSummary("2030-04-01", "2031-03-31", "#ALL", "#ALL", ravi, "", "2").Tables[0].Rows.Count);
            Assert.Equal(2, subDB.getAcSubTranEntryWise("2030-04-01", "2031-03-31", "#ALL", "#ALL", ravi, "", "2").Tables[0].Rows.Count);
            Assert.Equal(2, subDB.getAcSubLedgerPassBook("2030-04-01", "2031-03-31", "#ALL", "#ALL", ravi, "", "2").Tables[0].Rows.Count);
            DataSet multi = subDB.getMultiAcSubLedger("2030-06-01", "2031-03-31", "#ALL", "#ALL", "voucher.acmastid = '" + b.Head + "'", "", "2", Books.YearStart);
            // Opening balances are worked from the year start given to the call; Ravi opens
            // 2030-06-01 with 1000.
            Assert.Equal(1000m, Books.Dec(Books.Rows(multi, "AcMastId", b.Ravi).First()["OpBal"]));

            Assert.Equal(2, subDB.getSubAcTransaction(b.Head, b.Ravi, "2030-04-01", "2031-03-31", "1=1").Tables[0].Rows.Count);
            Assert.Equal(2, subDB.getSubAcDayWiseTransaction(b.Head, b.Ravi, "2030-04-01", "2031-03-31", "1=1").Tables[0].Rows.Count);
            DataTable months = subDB.getSubAcMonthWiseTransaction(b.Head, b.Ravi, "2030-04-01", "2031-04-30").Tables[0];
            // Months with vouchers each give one row: May 1000, June 0 (its 300 is a debit) and
            // April 2031 50. Months without vouchers don't appear.
            Assert.Equal(new[] { 1000m, 0m, 50m }, months.Rows.Cast<DataRow>().Select(r => Books.Dec(r["CR"])).ToArray());
            // The test login has no multi-column pass-book layout, so both structure calls return
            // no rows.
            Assert.Empty(subDB.getMultiColPassBookStructure(TestDb.Login).Tables[0].Rows);
            Assert.Empty(subDB.getMultiColPassBookPrintStructure(TestDb.Login).Tables[0].Rows);
        }

        [Fact]
        public void MigratedVouchersAreListedBalancedAndCorrected()
        {
            MemberBooks b = new MemberBooks();
            string id = TestDb.NewId();
            // Two older-system rows for Ravi: a credit of 400 on 10 January 2029 and a debit of
            // 100 on 10 February 2029.
            TestDb.Execute("INSERT INTO Mig_AllVoucher (ID, Dt, VcTypeName, Remarks, Dr, Cr, AcMastId, AcHeadId, AcSubId, Account, LocId, SecId) VALUES "
                           + "('" + id + "', '2029-01-10', 'Receipt', 'old', 0, 400, '" + b.Head + "','" + b.Head + "','" + b.Ravi + "', 'Ravi', '#L1', '#L1'), "
                           + "('" + TestDb.NewId() + "', '2029-02-10', 'Payment', 'old', 100, 0, '" + b.Head + "','" + b.Head + "','" + b.Ravi + "', 'Ravi', '#L1', '#L1')");
            string mine = "Mig_AllVoucher.AcSubId = '" + b.Ravi + "'";
            Assert.Equal(2, subDB.getMigVoucherList(mine).Tables[0].Rows.Count);
            Assert.NotEmpty(subDB.getSummerisedMigIntTranList(mine).Tables[0].Rows);
            Assert.NotEmpty(subDB.getMigSubAcVoucherListSummerised(mine).Tables[0].Rows);
            // "#OP" at 2029-02-10 leaves out that day's debit, giving 400. "#CL" includes it: 400
            // - 100 = 300.
            Assert.Equal(400m, subDB.getMigOpCLBal(b.Head, b.Ravi, "2029-02-10", "#ALL", "#ALL", "#OP"));
            Assert.Equal(300m, subDB.getMigOpCLBal(b.Head, b.Ravi, "2029-02-10", "#ALL", "#ALL", "#CL"));

            DataSet list = subDB.getMigVoucherList("Mig_AllVoucher.ID = '" + id + "'");
            // Changing the loaded row's credit to 450 and writing the dataset back moves the
            // closing balance to 450 - 100 = 350.
            list.Tables[0].Rows[0]["Cr"] = 450m;
            Assert.True(subDB.updateMigVList(list));
            Assert.Equal(350m, subDB.getMigOpCLBal(b.Head, b.Ravi, "2029-02-10", "#ALL", "#ALL", "#CL"));
            // The insert is sent as a complete SQL statement. Its credit of 10 raises the closing
            // balance at 2029-03-01 to 360.
            Assert.True(subDB.insertMigVList("INSERT INTO Mig_AllVoucher (ID, Dt, Dr, Cr, AcHeadId, AcSubId) VALUES ('" + TestDb.NewId() + "', '2029-03-01', 0, 10, '" + b.Head + "','" + b.Ravi + "')"));
            Assert.Equal(360m, subDB.getMigOpCLBal(b.Head, b.Ravi, "2029-03-01", "#ALL", "#ALL", "#CL"));
        }
    }
}

namespace DataAccess.Tests
{
    [Collection("db")]
    public class BranchAndOpeningTests
    {
        [Fact]
        public void ABranchSubAccountIsNumberedOnceAndListedWithTheBanks()
        {
            Books.Setup();
            // A non-empty customer id is needed because the branch account id begins with it. "1"
            // is set only when no id is present.
            if (string.IsNullOrEmpty(Settings.companyInfo.aiscustomerID))
                Settings.companyInfo.aiscustomerID = "1";
            BranchAcDB branchDB = new BranchAcDB(TestDb.Login);
            string head = Books.Account(2, "Branch divisions", null, 1, "#BRDIV");
            string nomast = Books.NumberSeries();
            SubAccountDS ds = SubAccountTests.NewSubAccount(head, nomast, 3);
            // Branch sub-accounts are posted with EntryEnum.New, while the SubAccountDB tests used
            // EntryEnum.NEW.
            Assert.True(branchDB.post(ds, EntryEnum.New));
            string id = ds.Tables["Acmast"].Rows[0]["AcMastId"].ToString();
            // The new id is composed of the customer id, the head id and the voucher number 3,
            // among other parts.
            Assert.Equal("1_" + head + "_MN_MN_M_3_", id);
            Assert.True(branchDB.post(SubAccountTests.NewSubAccount(head, nomast, 4), EntryEnum.New));

            // Posting number 3 again under the same head would make the same id, and the post
            // throws "DUPLICATE NUMBER".
            Exception refused = Assert.ThrowsAny<Exception>(() => branchDB.post(SubAccountTests.NewSubAccount(head, nomast, 3), EntryEnum.New));
            Assert.Equal("DUPLICATE NUMBER", refused.Message);
            SubAccountDS loaded = new SubAccountDS();
            branchDB.fillByID(loaded, id);
            Assert.Equal("M0003", loaded.Tables["Acmast"].Rows[0]["Account"]);
            // Both saved branch accounts are numbered from the mask, M0003 and M0004, in that
            // order.
            Assert.Equal(new[] { "M0003", "M0004" }, branchDB.getBranchSubAcList("AcParentId = '" + head + "'").Tables[0].Rows.Cast<DataRow>().Select(r => r["Account"].ToString()).ToArray());
            Assert.Equal(2, branchDB.getBranchSubAccounts("AcParentId = '" + head + "'").Tables[0].Rows.Count);

            string bank = TestDb.NewId();
            TestDb.Execute("INSERT INTO OrgMast (OrgMastId, OrgName, OrgCode) VALUES ('" + bank + "', 'State Bank', 'SB')");
            TestDb.Execute("INSERT INTO OrgBrMast (OrgBrMastId, OrgMastId, BrName, BrCode) VALUES ('" + TestDb.NewId() + "','" + bank + "', 'Town', 'T1'), ('" + TestDb.NewId() + "','" + bank + "', 'Market', 'M1')");
            Assert.Single(Books.Rows(branchDB.getBankList(), "OrgMastId", bank));
            // Branches of the bank are listed by name, so Market comes before Town.
            Assert.Equal(new[] { "Market", "Town" }, branchDB.getBankBranchListByCondi("OrgMastId = '" + bank + "'").Tables[0].Rows.Cast<DataRow>().Select(r => r["BrName"].ToString()).ToArray());
        }

        [Fact]
        public void OpeningBalancesAreSplitByTheGroupAndCountInTheBalance()
        {
            MemberBooks b = new MemberBooks();
            // Marks both sub-accounts as share capital, which decides which side a signed opening
            // amount lands on.
            TestDb.Execute("UPDATE AcMast SET AcSuperId = '#ACMASSHARECAPITAL' WHERE AcMastId IN ('" + b.Ravi + "','" + b.Sita + "')");
            // Only Ravi gets an AcExtra row. The BMR number saved below is read back from it.
            TestDb.Execute("INSERT INTO AcExtra (AcExtraId, AcMastId) VALUES ('" + TestDb.NewId() + "','" + b.Ravi + "')");
            // Opening rows dated 2030-04-01 for both members. The opening list below is built over
            // these.
            TestDb.Execute("INSERT INTO AcOp (AcOpId, AcMastId, BookBeginDt) VALUES ('" + TestDb.NewId() + "','" + b.Ravi + "','2030-04-01'), ('" + TestDb.NewId() + "','" + b.Sita + "','2030-04-01')");
            SubAccountOPBalDB opDB = new SubAccountOPBalDB(TestDb.Login);
            DataSet list = opDB.getAcSubOpBalList("AcSub.AcParentId = '" + b.Head + "'", "AcSub.Vcno");
            Assert.Equal(2, list.Tables[0].Rows.Count);
            // A positive opening of 250 for Ravi, and a negative 40 for Sita in the next row.
            list.Tables[0].Rows[0]["OpAmt"] = 250m;
            list.Tables[0].Rows[0]["BmrNo"] = "BMR-1";
            list.Tables[0].Rows[1]["OpAmt"] = -40m;
            Assert.True(opDB.updateOpBal(list));

            DataRow ravi = opDB.getAcopProperties(b.Ravi).Tables[0].Rows[0];
            // For share capital, Ravi's positive opening is stored as a credit of 250.
            Assert.Equal(new[] { 250m, 0m }, new[] { Books.Dec(ravi["OpCr"]), Books.Dec(ravi["OpDr"]) });
            Assert.Equal("BMR-1", TestDb.Scalar("SELECT BmrNo FROM AcExtra WHERE AcMastId = '" + b.Ravi + "'"));
            // The closing balance at 2030-12-31 adds the opening to the vouchers: 250 + 700 = 950.
            Assert.Equal(950m, new SubAccountDB(TestDb.Login).getAcSubClbal(b.Ravi, b.Head, "2030-12-31", "#ALL", "#ALL", Books.YearStart));
            // a negative opening is the other side, without its sign: Sita's share capital opens with a debit of 40, 500 - 40 in all
            Func<string[]> sitaOp = () => new[] { "OpCr", "OpDr" }.Select(c => Books.Dec(opDB.getAcopProperties(b.Sita).Tables[0].Rows[0][c]).ToString("0")).ToArray();
            Assert.Equal(new[] { "0", "40" }, sitaOp());
            Assert.Equal(460m, new SubAccountDB(TestDb.Login).getAcSubClbal(b.Sita, b.Head, "2030-12-31", "#ALL", "#ALL", Books.YearStart));
            // for an investment a negative opening is a credit
            TestDb.Execute("UPDATE AcMast SET AcSuperId = '#ACMASINVESTMENTS' WHERE AcMastId = '" + b.Sita + "'");
            // Sita is now an investment. Posting the same negative 40 again turns her opening into
            // a credit of 40 with no debit.
            list = opDB.getAcSubOpBalList("AcSub.AcMastId = '" + b.Sita + "'", "AcSub.Vcno");
            list.Tables[0].Rows[0]["OpAmt"] = -40m;
            Assert.True(opDB.updateOpBal(list));
            Assert.Equal(new[] { "40", "0" }, sitaOp());
        }
    }
}
