/*
 * Checks AccountDB's linked-account, ledger, migrated-voucher and per-location balance queries
 * against the shared test database. Each test builds fresh member books with MemberBooks, so its
 * ids and amounts belong to that test alone. The Control helper adds a control account with two
 * linked receipts, and only the first test uses it. The expected figures follow from those books:
 * in the cash account, debits of 1000 and 500 and a credit of 300. Different queries show those
 * amounts with different signs. The tests share the "db" collection, so xUnit runs them one after
 * another rather than in parallel.
 */
using System;
using System.Data;
using System.Linq;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>AccountDB: linked (control) account balances, account ledgers, migrated vouchers, branch-wise balances and counts.</summary>
    [Collection("db")]
    public class LinkedLedgerTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own AccountDB on the
        /// shared Books login.
        /// </summary>
        private readonly AccountDB accountDB = new AccountDB(Books.Login);

        /// <summary>The members' books, and a control account that carries Ravi 200 on 1 Aug and Sita 80 on 2 Sep.</summary>
        private static string Control(MemberBooks b)
        {
            // The control account is new on each call, so balances filtered on its id hold only
            // the two receipts added here.
            string control = Books.Account(2, "Deposit control", null);
            // The linked line's last two figures are 0 and 200; the 200 is what the assertions
            // read back as Cr.
            Books.Bill("2030-08-01", Books.Receipt, "linked", Books.Line(b.Cash, 200, 0), new object[] { control, b.Head, b.Ravi, 0m, 200m });
            Books.Bill("2030-09-02", Books.Receipt, "linked", Books.Line(b.Cash, 80, 0), new object[] { control, b.Head, b.Sita, 0m, 80m });
            return control;
        }

        [Fact]
        public void LinkedAccountBalancesAreKeptPerSubAccount()
        {
            // Fresh member books, so Ravi, Sita and their ids are new to this test.
            MemberBooks b = new MemberBooks();
            string control = Control(b);
            string mine = "voucher.acmastid = '" + control + "'";
            // Through 2031-03-31 both receipts count: 200 + 80 = 280. Through 2030-08-31 at #L1
            // only Ravi's receipt of 1 Aug counts, since Sita's is dated 2 Sep.
            Assert.Equal(280m, accountDB.getLinkedAcOpClBalance("AcSubSum.AcMastId = '" + control + "'", "AcSubSum.Dt <= '2031-03-31'", "#ALL", "#ALL"));
            Assert.Equal(200m, accountDB.getLinkedAcOpClBalance("AcSubSum.AcMastId = '" + control + "'", "AcSubSum.Dt <= '2030-08-31'", "#L1", null));

            // As of 2030-08-31 from the year start, Ravi's row has Cr 200 and Bal 200 from the
            // linked receipt. Depobal reads 700, a figure apart from the linked balance.
            DataSet balance = accountDB.getLinkedAcBalance(mine, "1=1", "2030-08-31", "#ALL", "#ALL", "", Books.YearStart);
            DataRow ravi = Books.Row(balance, "AcSubId", b.Ravi);
            Assert.Equal(new[] { 200m, 200m, 700m }, new[] { Books.Dec(ravi["Cr"]), Books.Dec(ravi["Bal"]), Books.Dec(ravi["Depobal"]) });
            // The overload without a year start also leaves Sita at 0, because her receipt comes
            // after the as-of date.
            Assert.Equal(0m, Books.Dec(Books.Row(accountDB.getLinkedAcBalance(mine, "1=1", "2030-08-31", "#ALL", "#ALL", ""), "AcSubId", b.Sita)["Bal"]));

            // For 1 Sep to 31 Mar, Ravi's August receipt becomes a single row with an opening of
            // -200. Sita's receipt of 2 Sep falls inside the period as Cr 80, and its date comes
            // back as text in LastReceiptDt.
            DataSet detail = accountDB.getLinkedAcBalanceDetail(mine, "voucher.dt >= '2030-09-01'", "1=1", "2030-09-01", "2031-03-31", "#ALL", "#ALL", "");
            Assert.Equal(new[] { -200m }, Books.Rows(detail, "AcSubId", b.Ravi).Select(r => Books.Dec(r["OpBal"])).ToArray());
            DataRow sita = Books.Rows(detail, "AcSubId", b.Sita).Single();
            Assert.Equal(new object[] { 80m, "2030-09-02" }, new[] { Books.Dec(sita["Cr"]), sita["LastReceiptDt"] });
            // a voucher of the period's first day is in the period, not in the opening too
            DataSet firstDay = accountDB.getLinkedAcBalanceDetail(mine, "voucher.dt >= '2030-09-02'", "1=1", "2030-09-02", "2031-03-31", "#ALL", "#ALL", "");
            // With the period starting on 2 Sep, Sita's row reads opening 0 and credit 80, while
            // Ravi's earlier 200 stays only in his opening.
            Assert.Equal(new[] { "0 80" }, Books.Rows(firstDay, "AcSubId", b.Sita).Select(r => Books.Dec(r["OpBal"]).ToString("0") + " " + Books.Dec(r["Cr"]).ToString("0")).ToArray());
            Assert.Equal(new[] { "-200 0" }, Books.Rows(firstDay, "AcSubId", b.Ravi).Select(r => Books.Dec(r["OpBal"]).ToString("0") + " " + Books.Dec(r["Cr"]).ToString("0")).ToArray());

            // The head list, read from Trig_DayAc, and the group list, read through Account, both
            // total the control account to the same 280.
            Assert.Equal(280m, Books.Dec(accountDB.getLinkedAcHeadBalanceList("Trig_DayAc.AcMastId = '" + control + "'").Tables[0].Rows.Cast<DataRow>().Single()["Cr"]));
            Assert.Equal(280m, Books.Dec(accountDB.getALLLinkedAcGroupBalanceList("Account.AcMastId = '" + control + "'").Tables[0].Rows.Cast<DataRow>().Single()["Cr"]));
        }

        [Fact]
        public void AccountLedgersListTheVouchersWithTheirOpening()
        {
            // This test uses only the member books: cash has debits of 1000 and 500 and a third
            // entry with no debit.
            MemberBooks b = new MemberBooks();
            string cash = "Voucher.AcMastId = '" + b.Cash + "'";
            // From 1 May to 30 Jun at #L1 the three cash entries come back in this order, with Dr
            // 1000, 500 and 0. The first row's particulars end with the line text and the remark
            // run together.
            DataSet ledger = accountDB.getAcLedger("2030-05-01", "2030-06-30", "#L1", "#ALL", cash, "");
            Assert.Equal(new[] { 1000m, 500m, 0m }, ledger.Tables[0].Rows.Cast<DataRow>().Select(r => Books.Dec(r["Dr"])).ToArray());
            Assert.EndsWith("line 1deposit", ledger.Tables[0].Rows[0]["PARTICULARS"].ToString());
            // The entrywise summary keeps the same three rows over the same period.
            Assert.Equal(3, accountDB.getAcLedgerEntrywiseSummerised("2030-05-01", "2030-06-30", "#ALL", "#ALL", cash, "").Tables[0].Rows.Count);
            // From 12 May the 1000 debit falls before the period, so it shows as an opening of
            // -1000 on each of the two remaining rows. The overload without a year start returns
            // the same two rows.
            DataSet multi = accountDB.getMultiAcLedger("2030-05-12", "2030-06-30", "#ALL", "#ALL", "voucher.AcMastId = '" + b.Cash + "'", "", Books.YearStart);
            Assert.Equal(new[] { -1000m, -1000m }, multi.Tables[0].Rows.Cast<DataRow>().Select(r => Books.Dec(r["opbal"])).ToArray());
            Assert.Equal(2, accountDB.getMultiAcLedger("2030-05-12", "2030-06-30", "#ALL", "#ALL", "voucher.AcMastId = '" + b.Cash + "'", "").Tables[0].Rows.Count);

            string mine = "voucher.acheadid = '" + b.Head + "'";
            // Only Ravi's balance in the head passes the Bal > 600 filter, while the mini list,
            // with no balance filter, has both members.
            DataSet balances = accountDB.getAcLedgerbalance(mine, "LedgBalance.Bal > 600", "AcSubSum.Dt <= '2031-03-31'", "1=1", "AcSub.Vcno");
            Assert.Equal(b.Ravi, balances.Tables[0].Rows.Cast<DataRow>().Single()["AcSubId"]);
            Assert.Equal(2, accountDB.getAcLedgerbalanceMini(mine, "1=1", "AcSubSum.Dt <= '2031-03-31'", "1=1", "AcSub.Vcno").Tables[0].Rows.Count);
            // Marking Sita's id as a flexi deposit makes the flexi list return her row alone, with
            // a balance of 500.
            TestDb.Execute("INSERT INTO Deposit (DepositId, AcMastId, IsFlexiSB) VALUES ('" + TestDb.NewId() + "','" + b.Sita + "', 1)");
            Assert.Equal(500m, Books.Dec(accountDB.getAcLedgerbalanceFlexiSB(mine, "1=1", "AcSubSum.Dt <= '2031-03-31'", "1=1", "").Tables[0].Rows.Cast<DataRow>().Single()["Bal"]));
        }

        [Fact]
        public void TheOldSystemsVouchersAreListedAndBalanced()
        {
            MemberBooks b = new MemberBooks();
            // A random Lp keeps this run's migrated rows apart from those of any earlier run.
            string lp = "LP" + TestDb.NewId().Substring(0, 6);
            // Two old-system rows for Ravi: a receipt with credit 400 on 10 Jan 2029 and a payment
            // with debit 150 on 10 Feb 2029.
            TestDb.Execute("INSERT INTO Mig_AllVoucher (ID, Lp, Dt, VcType, VcTypeName, Remarks, Name, Dr, Cr, AcMastId, AcHeadId, AcSubId, LocId, SecId) VALUES "
                           + "('" + TestDb.NewId() + "','" + lp + "', '2029-01-10', 'R', 'Receipt', 'old in', 'Ravi', 0, 400, '" + b.Head + "','" + b.Head + "','" + b.Ravi + "', '#L1', '#L1'), "
                           + "('" + TestDb.NewId() + "','" + lp + "', '2029-02-10', 'P', 'Payment', 'old out', 'Ravi', 150, 0, '" + b.Head + "','" + b.Head + "','" + b.Ravi + "', '#L1', '#L1')");
            // The old ledger for 2029 returns both rows in date order, with their Remarks column
            // read back as Remark.
            DataSet old = accountDB.getAcLedgerOldTransaction("2029-01-01", "2029-12-31", "#L1", "#ALL", "Voucher.AcSubId = '" + b.Ravi + "'", "");
            Assert.Equal(new[] { "old in", "old out" }, old.Tables[0].Rows.Cast<DataRow>().Select(r => r["Remark"].ToString()).ToArray());
            // By Lp alone both rows come back. Adding the date 2029-01-10 narrows it to the
            // receipt, whose acno carries the Name value.
            Assert.Equal(2, accountDB.getOldTransactionEntry(lp, "", "#L1").Tables[0].Rows.Count);
            Assert.Equal("Ravi", accountDB.getOldTransactionEntry(lp, "2029-01-10", null).Tables[0].Rows.Cast<DataRow>().Single()["acno"]);
            // Given only the second date, 10 Feb, the result is 400: the receipt counts and the
            // payment of that same day does not. Given only the first date, 1 Mar, both rows net
            // to 400 - 150 = 250.
            Assert.Equal(400m, accountDB.getOldTranOPBal(b.Head, b.Head, b.Ravi, "", "2029-02-10", "#L1", "#ALL"));
            Assert.Equal(250m, accountDB.getOldTranOPBal(b.Head, b.Head, b.Ravi, "2029-03-01", "", "#ALL", "#L1"));
        }

        [Fact]
        public void BalancesPerLocationAndSectionAndTheCountsOfAHeadsAccounts()
        {
            MemberBooks b = new MemberBooks();
            // Cash debits of 1000 and 500, less the credit of 300, leave 1200, which the section
            // query reports as -1200.
            Assert.Equal(-1200m, Books.Dec(Books.Row(accountDB.getSecWiseBalance(b.Cash, Books.YearStart, "2031-03-31", "#ALL", "#ALL"), "LocSecId", "#L1")["clBAL"]));
            // From 1 Jun the two debits move into the opening (-1500) and the period holds only
            // the 300 credit: -1500 + 300 = -1200, matching the closing above.
            DataRow loc = Books.Row(accountDB.getLocWiseRandDWithOp(b.Cash, "2030-06-01", "2031-03-31", "#ALL"), "LocSecId", "#L1");
            Assert.Equal(new[] { -1500m, 0m, 300m }, new[] { Books.Dec(loc["OPBAL"]), Books.Dec(loc["DR"]), Books.Dec(loc["CR"]) });
            // The section-wise version has exactly one row for #L1.
            Assert.Single(Books.Rows(accountDB.getSecWiseRandDWithOp(b.Cash, Books.YearStart, "2030-06-01", "2031-03-31", "#ALL", "#ALL"), "LocSecId", "#L1"));
            // an opening (a debit of 40) counts once, in the section the account belongs to
            string counter = TestDb.NewId();
            // A second section, with its row in LocSecK, shows whether the opening spreads into
            // other sections.
            TestDb.Execute("INSERT INTO LocSec (LocSecId, Name, BrPfix) VALUES ('" + counter + "', 'Counter', 'CT'); INSERT INTO LocSecK (LocSecKId, LocSecId, NameK) VALUES ('" + counter + "K', '" + counter + "', 'Counter K')");
            TestDb.Execute("INSERT INTO AcOp (AcOpId, AcMastId, OpDr) VALUES ('" + TestDb.NewId() + "','" + b.Cash + "', 40)");
            DataSet secWise = accountDB.getSecWiseBalance(b.Cash, Books.YearStart, "2031-03-31", "#L1", "#ALL");
            // #L1 closes at -1200 - 40 = -1240, and the new section stays at 0.
            Assert.Equal(new[] { -1240m, 0m }, new[] { "#L1", counter }.Select(s => Books.Dec(Books.Row(secWise, "LocSecId", s)["clBAL"])));
            DataSet secOpening = accountDB.getSecWiseRandDWithOp(b.Cash, Books.YearStart, "2030-06-01", "2031-03-31", "#L1", "#ALL");
            // The opening from 1 Jun grows the same way: -1500 - 40 = -1540.
            Assert.Equal(new[] { -1540m, 0m }, new[] { "#L1", counter }.Select(s => Books.Dec(Books.Row(secOpening, "LocSecId", s)["OPBAL"])));
            // The tax act id read back is the one just written on the head's AcMast row.
            TestDb.Execute("UPDATE AcMast SET TaxActId = '#GST18' WHERE AcMastId = '" + b.Head + "'");
            Assert.Equal("#GST18", accountDB.getTaxActID(b.Head, null));

            // Counts of the head's accounts: 2 by year end and 1 as of 12 May. Over the year the
            // OUT count is 1 and the IN count is 2.
            Assert.Equal(2m, accountDB.ToRecordNo(b.Head, "2031-03-31", "#ALL", "#ALL"));
            Assert.Equal(1m, accountDB.ToRecordNo(b.Head, "2030-05-12", "#ALL", "#ALL"));
            Assert.Equal(1m, accountDB.ToOUTRecordNo(b.Head, "2030-04-01", "2031-03-31", "#ALL", "#ALL"));
            Assert.Equal(2m, accountDB.ToINRecordNo(b.Head, "2030-04-01", "2031-03-31", "#L1", "#ALL"));
        }
    }
}
