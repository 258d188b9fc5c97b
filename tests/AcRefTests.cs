/*
 * Checks AcRefDB's bill-by-bill reference queries against one debtor whose references are written
 * directly into AcRefMast and AcRefDet. The constructor posts a sale and a receipt through Books.
 * It then adds two reference masters and five detail rows, each tied to its bill's voucher. Every
 * test reads this same fixture, so the same figures recur: INV1 has 600 pending, INV2 is settled
 * at 0, 50 is held on account, and the party nets to 550.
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
    /// A debtor with two bills: INV1 for 1000 paid 400, INV2 for 200 paid in full, and 50 received on account.
    /// </summary>
    [Collection("db")]
    public class AcRefTests
    {
        private readonly AcRefDB refDB = new AcRefDB(TestDb.Login);
        private readonly string head, party, inv1, inv2, saleBill, receipt;

        public AcRefTests()
        {
            Books.Setup();
            head = Books.Account(2, "Sundry debtors", null);
            party = Books.Account(3, "Debtor", head, 1, null, null, 1);
            string sales = Books.Account(2, "Sales", null, 3);
            // The sale debits 1200 to the debtor head with the party as sub-account. The receipt
            // credits 650, which the detail rows below split as 400 + 200 + 50.
            saleBill = Books.Bill("2030-07-01", Books.Journal, "sale", Books.Line(head, 1200, 0, party), Books.Line(sales, 0, 1200));
            receipt = Books.Bill("2030-08-01", Books.Receipt, "part payment", Books.Line(head, 0, 650, party), Books.Line(sales, 0, 0));
            inv1 = Ref("INV1", "2030-07-01", 1000);
            inv2 = Ref("INV2", "2030-07-01", 200);
            Det(inv1, saleBill, "2030-07-01", 1000, 0);
            Det(inv2, saleBill, "2030-07-01", 200, 0);
            Det(inv1, receipt, "2030-08-01", 0, 400);
            Det(inv2, receipt, "2030-08-01", 0, 200);
            // A detail row with no reference master stands for money received on account.
            Det(null, receipt, "2030-08-01", 0, 50);
        }

        /// <summary>
        /// Every reference gets the due date 2030-07-31, and its own id doubles as its TNo.
        /// </summary>
        private string Ref(string refNo, string dt, decimal amount)
        {
            string id = TestDb.NewId();
            TestDb.Execute("INSERT INTO AcRefMast (AcRefMastId, RefNo, BillDt, DueDt, AcMastId, AcHeadId, AcSubId, BillMastId, BillAmt, TNo) VALUES ('"
                           + id + "','" + refNo + "','" + dt + "','2030-07-31','" + head + "','" + head + "','" + party + "','" + saleBill + "'," + amount + ",'" + id + "')");
            return id;
        }

        private void Det(string refId, string bill, string dt, decimal dr, decimal cr)
        {
            // Each bill has exactly one line that names the party as sub-account, so this finds
            // the voucher the detail row points back to.
            string voucher = TestDb.Scalar("SELECT VoucherId FROM Voucher WHERE BillMastId = '" + bill + "' AND AcSubId = '" + party + "'").ToString();
            TestDb.Execute("INSERT INTO AcRefDet (AcRefDetId, AcRefMastId, AcMastId, AcSubId, Dr, Cr, VoucherId, BillMastId, VoMastId, Dt) VALUES ('" + TestDb.NewId() + "',"
                           + (refId == null ? "NULL" : "'" + refId + "'") + ",'" + head + "','" + party + "'," + dr + "," + cr + ",'" + voucher + "','" + bill + "','" + bill + "','" + dt + "')");
        }

        [Fact]
        public void APartysReferencesArePendingBalancedOrOnAccount()
        {
            DataRow pending = refDB.getAcRefPendingListByParty(head, party).Tables[0].Rows.Cast<DataRow>().Single();
            // INV1 was billed 1000 and paid 400. The pending list gives its balance as 400 - 1000
            // = -600.
            Assert.Equal(new object[] { "INV1", -600m }, new[] { pending["RefNo"], Books.Dec(pending["Bal"]) });
            // INV2 was billed 200 and paid 200, so it is the only balanced reference.
            Assert.Equal("INV2", refDB.getAcRefBalancedListByParty(head, party).Tables[0].Rows.Cast<DataRow>().Single()["RefNo"]);
            Assert.Equal(50m, Books.Dec(refDB.getAcRefPendingOnAcListByParty(head, party).Tables[0].Rows.Cast<DataRow>().Single()["Bal"]));
            Assert.Equal(50m, refDB.getBalOnAcByParty(head, party));
        }

        [Fact]
        public void OutstandingReportsGroupTheReferences()
        {
            string mine = "AcRefDet.AcSubId = '" + party + "'";
            DataSet ledger = refDB.getOutStandingLedgerByPartyId(mine);
            Assert.Equal(new[] { "INV1", "INV2", "ON A/C" }, ledger.Tables["AcRefParent"].Rows.Cast<DataRow>().Select(r => r["RefNo"].ToString()).OrderBy(x => x).ToArray());
            // The outstanding ledger shows INV1 with the opposite sign: 1000 - 400 = 600.
            Assert.Equal(600m, Books.Dec(ledger.Tables["AcRefParent"].Rows.Cast<DataRow>().Single(r => r["RefNo"].ToString() == "INV1")["Bal"]));
            // Five child rows, one for each detail row written in the constructor.
            Assert.Equal(5, ledger.Tables["AcRefChild"].Rows.Count);
            // The party's group balance is 1000 + 200 - 400 - 200 - 50 = 550.
            Assert.Equal(550m, Books.Dec(refDB.getOutStandingGroup().Tables["AcRefGroup"].Rows.Cast<DataRow>().Single(r => r["AcSubId"].ToString() == party)["Bal"]));
            Assert.Single(refDB.getPendingList("", mine).Tables[0].Rows);
            Assert.Equal(3, refDB.getPendingList("AcRefSum.AcSubId = '" + party + "'").Tables[0].Rows.Count);
        }

        [Fact]
        public void PendingReferencesCarryTheirBalanceAndAge()
        {
            string mine = "AcRefMast.AcSubId = '" + party + "'";
            DataRow pending = refDB.getPendingAcRefList(mine).Tables[0].Rows.Cast<DataRow>().Single();
            // JV is the prefix of bill type #9, which Books.Bill gives to journal bills such as
            // the sale.
            Assert.Equal(new object[] { inv1, -600m, "JV" }, new[] { pending["AcRefmastId"], Books.Dec(pending["Bal"]), pending["VcPfix"] });
            Assert.Equal(-600m, refDB.getPendingAcRefBalance("AcRefMast.AcRefMastId = '" + inv1 + "'"));
            // As of 2030-07-15 the August receipt has not happened yet, so INV1 still shows its
            // full 1000.
            Assert.Equal(-1000m, Books.Dec(refDB.getPendingAcRefBalanceListByAcSubID(party, "2030-07-15", "").Tables[0].Rows.Cast<DataRow>().Single(r => r["AcRefMastid"].ToString() == inv1)["Bal"]));
            DataRow aged = refDB.getAcRefWiseBalList(mine, "2030-07-31").Tables[0].Rows.Cast<DataRow>().Single();
            // From the bill date 2030-07-01 to the as-of date 2030-07-31 is 30 days.
            Assert.Equal(30, Convert.ToInt32(aged["DiffDays"]));
        }

        [Fact]
        public void ReferencesAreLookedUpAndFollowedInTheSubLedger()
        {
            Assert.Equal(2, refDB.getReccountByAcRefMastId(inv1));
            // The receipt has three detail rows, and the list expects two, as many as carry a
            // reference.
            Assert.Equal(2, refDB.getAcReferenceListByBillMastID(receipt, receipt).Tables[0].Rows.Count);
            Assert.Equal(2, refDB.getAcRefDetList("AcRefDet.AcRefMastId = '" + inv1 + "'").Tables[0].Rows.Count);
            Assert.Equal(2, refDB.getAcRefMastList("AcRefMast.AcSubId = '" + party + "'").Tables[0].Rows.Count);
            Assert.Equal("Debtor", refDB.getAcRefFeatureByAcRefmastID(inv1).Tables[0].Rows[0]["Account"]);

            DataSet sub = refDB.getAcRefSubLedger("AcRefMast.AcRefMastId = '" + inv1 + "'", "");
            // The sale row carries INV1's 1000 debit, and the receipt row carries no debit.
            Assert.Equal(new[] { 1000m, 0m }, sub.Tables[0].Rows.Cast<DataRow>().Select(r => Books.Dec(r["Dr"])).ToArray());
            // Particulars end with the sale bill's narration.
            Assert.EndsWith("sale", sub.Tables[0].Rows[0]["Particulars"].ToString());
            // Net for the party: 400 + 200 + 50 - 1000 - 200 = -550.
            Assert.Equal(-550m, refDB.getAcRefSubBal("AcSubId = '" + party + "'"));
            // INV1 is the only reference left with a non-zero closing balance.
            Assert.Equal(inv1, refDB.getAcRefSubWiseClBalList("AcRefMast.AcSubId = '" + party + "'").Tables[0].Rows.Cast<DataRow>().Single()["AcRefMastId"]);
        }
    }
}
