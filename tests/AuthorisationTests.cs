/*
 * Checks the list, count and reject queries of AuthenticationLstDB and BackLogDB against rows
 * inserted with raw SQL. Each test makes a fresh menu item through menu, ties the seeded rows to
 * that menu id or another fresh id, and passes a WHERE condition on it. That way the lists show
 * only this test's rows, even though the database is shared. Expected orders follow the EDT values
 * set by the inserts, and in most checks the latest comes first. The BackLog test goes through
 * UserRoleDB.post to create a real modification entry before adding a deletion by hand.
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
    public class AuthenticationLstDBTests
    {
        private readonly AuthenticationLstDB authenticationLstDB = new AuthenticationLstDB(TestDb.Login);

        private static string[] ids(DataSet ds, string column)
        {
            // Reads one column of the first table as strings in row order, so an expected array
            // also checks the order.
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r[column].ToString()).ToArray();
        }

        /// <summary>A menu item that needs authorisation and a voucher type; returns the menu item's id.</summary>
        private static string menu(out string voucherType)
        {
            string id = TestDb.NewId();
            voucherType = TestDb.NewId();
            // The menu item has AuthenticationModule "M", and the voucher type is named "Cash
            // receipt", a name the consignment and approval lists report back.
            TestDb.Execute("INSERT INTO MenuItem (MenuItemID, MenuName, ParentID, FormID, AuthenticationModule) VALUES ('" + id + "', 'Party master', 'P', 'WinUI.Party', 'M')");
            TestDb.Execute("INSERT INTO VoucherBillType (VoucherBillTypeId, Name) VALUES ('" + voucherType + "', 'Cash receipt')");
            return id;
        }

        [Fact]
        public void PendingMastersAreListedByTheirKindOfMaster()
        {
            string vt, mid = menu(out vt);
            // Seven fact ids: the first six each get a row in a different master or voucher table
            // and the seventh gets none, so each list can be checked for the facts it joins.
            string[] fact = Enumerable.Range(0, 7).Select(i => TestDb.NewId()).ToArray();
            TestDb.Execute("INSERT INTO PartyMast (PartyMastId, PartyNo, Name, TNo) VALUES ('" + fact[0] + "', 'P-9', 'Ravi', 't0')");
            TestDb.Execute("INSERT INTO AllMast (AllMastId, Name, Pname, TNo) VALUES ('" + fact[1] + "', 'Retail', 'Bills', 't1')");
            // The account row's VcNo of 17 is what getAuthenMastlstByAcSuperId returns as ShortNo.
            TestDb.Execute("INSERT INTO AcMast (AcMastId, AcParentId, Account, Name, VcNo, Type, TNo, EDT) VALUES ('" + fact[2] + "', 'SB', 'SB-1', 'Meena', 17, 3, 't2', localtimestamp)");
            TestDb.Execute("INSERT INTO QuotMast (QuotMastId, BillNo, VcTypeSubId, TNo) VALUES ('" + fact[3] + "', 'Q1', '" + vt + "', 't3')");
            TestDb.Execute("INSERT INTO GoodsMast (GoodsMastId, BillNo, VcTypeSubId, TNo) VALUES ('" + fact[4] + "', 'G1', '" + vt + "', 't4')");
            TestDb.Execute("INSERT INTO ConsABillM (ConsABillMID, BillNo, VcTypeSubId, TNo) VALUES ('" + fact[5] + "', 'C1', '" + vt + "', 't5')");
            // Each AuthenMast row gets TNo t<i>, matching its fact row, and an EDT i minutes
            // later, so a list ordered latest first gives the facts in reverse.
            for (int i = 0; i < fact.Length; i++)
                TestDb.Execute("INSERT INTO AuthenMast (LogMastId, FactTableId, TNo, mid, MenuName, LogDesc, EDT) VALUES ('" + TestDb.NewId() + "', '" + fact[i] + "', 't" + i + "', '" + mid + "', 'Party master', 'entry " + i + "', localtimestamp + interval '" + i + " minute')");
            // The joined lists are given this table-qualified condition; getAuthenMastlst is given
            // the bare one.
            string mine = "AuthenMast.mid = '" + mid + "'";

            Assert.Equal(fact.Reverse().ToArray(), ids(authenticationLstDB.getAuthenMastlst("mid = '" + mid + "'"), "FactTableId"));
            Assert.Equal("P-9", authenticationLstDB.getAuthenMastlstForPartyMaster(mine).Tables[0].Rows.Cast<DataRow>().Single()["ShortNo"]);
            Assert.Equal("Retail", authenticationLstDB.getAuthenMastlstForAllMaster(mine).Tables[0].Rows.Cast<DataRow>().Single()["Name"]);
            Assert.Equal("17", authenticationLstDB.getAuthenMastlstByAcSuperId(mine).Tables[0].Rows.Cast<DataRow>().Single()["ShortNo"].ToString());
            Assert.Equal("Meena", authenticationLstDB.getAuthenMastlstForOtherSubMaster(mine).Tables[0].Rows.Cast<DataRow>().Single()["Name"]);
            // The voucher-type facts 5, 4 and 3 come back latest first, together with fact 6,
            // which has no row of its own.
            Assert.Equal(new[] { fact[6], fact[5], fact[4], fact[3] }, ids(authenticationLstDB.getAuthenMastlstForOtherMaster(mine), "FactTableId"));
            // Only the account and party rows give a Name: position 4 is Meena (fact 2) and
            // position 6 is Ravi (fact 0), while the AllMast fact at position 5 gives an empty
            // name.
            Assert.Equal(new[] { "", "", "", "", "Meena", "", "Ravi" }, ids(authenticationLstDB.getAllAuthenMastlstForMaster(mine), "Name"));
            Assert.Equal("Q1", authenticationLstDB.getAuthenMastlstForQuotation(mine).Tables[0].Rows.Cast<DataRow>().Single()["BillNo"]);
            Assert.Equal("G1", authenticationLstDB.getAuthenMastlstForGrnDCEtc(mine).Tables[0].Rows.Cast<DataRow>().Single()["BillNo"]);
            Assert.Equal("Cash receipt", authenticationLstDB.getAuthenMastlstForConsignment(mine).Tables[0].Rows.Cast<DataRow>().Single()["Name"]);
        }

        [Fact]
        public void PendingVouchersAndUnlockRequestsAreListedCountedAndRejected()
        {
            string vt, mid = menu(out vt);
            string open = TestDb.NewId(), posted = TestDb.NewId(), verified = TestDb.NewId();
            // Three pending bills with EDTs a minute apart: posted is the latest and verified the
            // earliest. Only posted has AP set.
            TestDb.Execute("INSERT INTO AuthenBillMast (BillmastId, BillNo, VcTypeSubId, mid, TotCr, UN, UID, AID, AP, UCID, EDT) VALUES " +
                "('" + open + "', '1', '" + vt + "', '" + mid + "', 100, 'maker', NULL, NULL, NULL, NULL, localtimestamp), " +
                "('" + posted + "', '2', '" + vt + "', '" + mid + "', 200, 'maker', 'U1', 'A1', 'approver', '', localtimestamp + interval '1 minute'), " +
                "('" + verified + "', '3', '" + vt + "', '" + mid + "', 300, 'maker', 'U1', NULL, NULL, 'C1', localtimestamp - interval '1 minute')");
            TestDb.Execute("INSERT INTO PostBillMast (BillmastId, BillNo, VcTypeSubId, mid, UN, EDT) VALUES ('" + TestDb.NewId() + "', '9', '" + vt + "', '" + mid + "', 'maker', localtimestamp)");
            TestDb.Execute("INSERT INTO UndoRule (UndoRuleId, FactId, FactMid, mid, Reason, UN, T) VALUES ('" + TestDb.NewId() + "', '" + open + "', '" + mid + "', '" + mid + "', 'wrong amount', 'maker', 0)");
            string mine = "AuthenBillMast.mid = '" + mid + "'";

            DataTable pending = authenticationLstDB.getAcAuthenMastlst(mine).Tables[0];
            // The rows come latest first. The posted bill, whose AP is "approver", is reported
            // with that UN and the status VERIFY; the open bill is reported with "maker" and
            // POST/VERIFY.
            Assert.Equal(new[] { posted, open, verified }, pending.Rows.Cast<DataRow>().Select(r => r["BillmastId"].ToString()).ToArray());
            Assert.Equal(new[] { "approver", "maker" }, new[] { pending.Rows[0]["UN"], pending.Rows[1]["UN"] });
            Assert.Equal(new[] { "VERIFY", "POST/VERIFY" }, new[] { pending.Rows[0]["AUTHSTATUS"], pending.Rows[1]["AUTHSTATUS"] });
            Assert.Equal("Cash receipt", authenticationLstDB.getAcAuthenApprovelst(mine).Tables[0].Rows[0]["VcTypeSubName"]);
            // getTotAcAuthenMast counts 2 of the three bills for this menu.
            Assert.Equal(2, authenticationLstDB.getTotAcAuthenMast("mid = '" + mid + "'"));
            Assert.Equal("9", authenticationLstDB.getAcPostlist("PostBillMast.mid = '" + mid + "'").Tables[0].Rows[0]["BillNo"]);

            Assert.Equal("wrong amount", authenticationLstDB.getAcUnAuthenApprovelst(mine).Tables[0].Rows.Cast<DataRow>().Single()["Reason"]);
            Assert.Single(authenticationLstDB.getUndoRulelst("UndoRule.T = 0 AND UndoRule.FactMid = '" + mid + "'").Tables[0].Rows);
            // Rejecting the open bill's unlock request removes it from the T = 0 list and appends
            // "-Request Rejected" to the reason given, so "late" becomes "late-Request Rejected".
            Assert.True(authenticationLstDB.rejectRequestunlock(open, "late"));
            Assert.Empty(authenticationLstDB.getUndoRulelst("UndoRule.T = 0 AND UndoRule.FactMid = '" + mid + "'").Tables[0].Rows);
            Assert.Equal("late-Request Rejected", authenticationLstDB.getUndoRulelst("UndoRule.FactMid = '" + mid + "'").Tables[0].Rows[0]["Reason"]);
        }

        [Fact]
        public void CashierVerificationsBalancesDetailsAndPhotosWaitingAreListedAndCounted()
        {
            string vt, mid = menu(out vt), loc = TestDb.NewId(), party = TestDb.NewId(), log = TestDb.NewId();
            // ON CONFLICT DO NOTHING lets whichever test runs first insert the shared #1 and #2
            // rows.
            TestDb.Execute("INSERT INTO AllMast (AllMastId, Name) VALUES ('#1', 'CASH'), ('#2', 'JOURNAL') ON CONFLICT DO NOTHING");
            // B1 has T -1, and B2 and B3 have T 0. The list and the count both give two rows, B2
            // (the latest) then B1, and B2's type #2 is named JOURNAL.
            TestDb.Execute("INSERT INTO CashierVerify (CashierVerifyId, BillmastId, VcTypeId, VcTypeSubId, mid, T, EDT) VALUES " +
                "('" + TestDb.NewId() + "', 'B1', '#1', '" + vt + "', '" + mid + "', -1, localtimestamp), ('" + TestDb.NewId() + "', 'B2', '#2', '" + vt + "', '" + mid + "', 0, localtimestamp + interval '1 minute'), " +
                "('" + TestDb.NewId() + "', 'B3', '#1', '" + vt + "', '" + mid + "', 0, localtimestamp)");
            // A fresh location with two account balances and one party balance gives the counts 2
            // and 1.
            TestDb.Execute("INSERT INTO AuthBalAcmast (AuthBalAcmastId, AcmastId, LocId) VALUES ('" + TestDb.NewId() + "', 'A1', '" + loc + "'), ('" + TestDb.NewId() + "', 'A2', '" + loc + "')");
            TestDb.Execute("INSERT INTO AuthBalPartyMast (AuthBalPartyMastId, PartyMastId, LocId) VALUES ('" + TestDb.NewId() + "', 'P1', '" + loc + "')");
            TestDb.Execute("INSERT INTO AuthenDet (LogDetId, LogMastId, Response, Remark) VALUES ('" + TestDb.NewId() + "', '" + log + "', 'Y', 'checked')");
            // The ImageCode "P" row is listed as PHOTO, and the "S" row, a minute later, as SIGN,
            // latest first.
            TestDb.Execute("INSERT INTO PhotoMast (PhotoMastID, PartyMastId, PartyNo, Name, ImageCode, EDT) VALUES ('" + TestDb.NewId() + "', '" + party + "', 'P-1', 'Ravi', 'P', localtimestamp), " +
                "('" + TestDb.NewId() + "', '" + party + "', 'P-1', 'Ravi', 'S', localtimestamp + interval '1 minute')");

            Assert.Equal(new[] { "B2", "B1" }, ids(authenticationLstDB.getCashierVeifyList("cashierverify.mid = '" + mid + "'"), "BillmastId"));
            Assert.Equal("JOURNAL", authenticationLstDB.getCashierVeifyList("cashierverify.mid = '" + mid + "'").Tables[0].Rows[0]["VcTypeName"]);
            Assert.Equal(2, authenticationLstDB.getTotPendingCashierVerify("cashierverify.mid = '" + mid + "'"));
            Assert.Equal(2, authenticationLstDB.getTotAcAuthenAcMast("LocId = '" + loc + "'"));
            Assert.Equal(1, authenticationLstDB.getTotAcAuthenPartyMast("LocId = '" + loc + "'"));
            Assert.Equal("checked", authenticationLstDB.getAuthenDetlst().Tables[0].Select("LogMastId = '" + log + "'")[0]["Remark"]);
            Assert.Equal(new[] { "SIGN", "PHOTO" }, ids(authenticationLstDB.getPhotoSignAuthList("PhotoMast.PartyMastId = '" + party + "'"), "ImageType"));
        }
    }

    [Collection("db")]
    public class BackLogDBTests
    {
        [Fact]
        public void ModifiedAndDeletedEntriesAreListedFromTheBackLogWithTheirMenuAndUser()
        {
            BackLogDB backLogDB = new BackLogDB(TestDb.Login);
            // SaveUser makes a second user, whose name is expected on the deletion row.
            string menu = TestDb.NewId(), userName = UserDBTests.NewName(), user = UserDBTests.SaveUser(userName), role = TestDb.NewId();
            TestDb.Execute("INSERT INTO MenuItem (MenuItemID, MenuName) VALUES ('" + menu + "', 'Roles')");
            UserRoleDS ds = new UserRoleDS();
            // The Rolemast row is added by position as id and name, and a LogMast row points at
            // it, before post with BeforeSave writes the role.
            DataRow row = ds.Tables["Rolemast"].Rows.Add(role, "Auditor");
            row["mid"] = menu;
            row["uid"] = TestDb.Login.UserId;
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), role, "Rolemast");
            new UserRoleDB(TestDb.Login).post(ds, EntryEnum.BeforeSave);
            // Renaming the role and posting with Modify creates the Modification entry, whose
            // IdLogDesc joins the old name Auditor with the role id.
            ds.Tables["Rolemast"].Rows[0]["RoleName"] = "Auditors";
            new UserRoleDB(TestDb.Login).post(ds, EntryEnum.Modify);
            // The deletion is by the other user and dated a day ahead, so it is listed first.
            TestDb.Execute("INSERT INTO BackLog (BackLogId, FactId, mid, uid, LogDesc, LogFlag, EDT) VALUES ('" + TestDb.NewId() + "', '" + role + "', '" + menu + "', '" + user + "', 'Delete', 1, localtimestamp + interval '1 day')");

            DataTable list = backLogDB.getBackLogLstByCondi("BackLog.FactId = '" + role + "'").Tables[0];
            Assert.Equal(new[] { "Delete", "Modification" }, list.Rows.Cast<DataRow>().Select(r => r["LogType"].ToString()).ToArray());
            Assert.Equal("Auditor" + role, list.Rows[1]["IdLogDesc"]);
            Assert.Equal("Roles", list.Rows[1]["MenuName"]);
            // the modification is the log-in user's (the administrator), the deletion the other user's
            Assert.Equal(new[] { userName, "admin" }, list.Rows.Cast<DataRow>().Select(r => r["AppUserName"].ToString()).ToArray());
            Assert.Equal(2, backLogDB.getBackLogList().Tables[0].Select("FactId = '" + role + "'").Length);
            // A condition naming an unknown column makes getBackLogLstByCondi return null rather
            // than throw.
            Assert.Null(backLogDB.getBackLogLstByCondi("NoSuchColumn = 1"));
            // getMenuItemListFromBacklog lists the menu that the role's back-log rows refer to, by
            // its name "Roles".
            Assert.Equal("Roles", backLogDB.getMenuItemListFromBacklog().Tables[0].Select("MenuItemID = '" + menu + "'")[0]["MenuName"]);
        }
    }
}
