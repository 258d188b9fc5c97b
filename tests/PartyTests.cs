/*
 * Reads parties through `PartyDB`, using parties, accounts and related rows made by the `Books`
 * and `MemberBooks` helpers or inserted directly. The checks cover lookup by party number, name or
 * mobile, reads by id of addresses, ids and flags, member and surety linking, and the split of
 * self-help group promoters from federations.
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
    public class PartyTests
    {
        private readonly PartyDB partyDB = new PartyDB(TestDb.Login);

        [Fact]
        public void PartiesAreFoundByNumberNameOrMobile()
        {
            // An eight-character tag makes the party names unique, so each lookup matches only
            // this run's rows.
            string tag = TestDb.NewId().Substring(0, 8);
            string anand = Books.Party("Anand" + tag, "Raman"), bala = Books.Party("Bala" + tag, "Mani");
            string found;
            // The `out` value tells which field matched: `PARTYNO` for a party number, `NAME` for
            // a name, and an empty string when nothing matched.
            DataSet byNo = partyDB.getListByPartyNoOrName("P-Anand" + tag, "1=1", out found);
            Assert.Equal("PARTYNO", found);
            Assert.Equal(anand, byNo.Tables[0].Rows.Cast<DataRow>().Single()["PartyMastId"]);
            DataSet byName = partyDB.getListByPartyNoOrName("Bala" + tag, "PartyList.T = 0", out found);
            Assert.Equal("NAME", found);
            Assert.Equal("Mani", byName.Tables[0].Rows.Cast<DataRow>().Single()["Pname"]);
            partyDB.getListByPartyNoOrName("Nobody" + tag, "1=1", out found);
            Assert.Equal(string.Empty, found);

            // Sorting by whether the id is `bala` puts `anand` first whatever order the query
            // returns.
            Assert.Equal(new[] { anand, bala }, partyDB.getCustomerListByCondi("PartyList.Name LIKE '%" + tag + "'").Tables[0].Rows.Cast<DataRow>().Select(r => r["PartyMastId"].ToString()).OrderBy(x => x == bala).ToArray());
            // The same lookup accepts the mobile number, which for these parties is `98` followed
            // by the name.
            Assert.Equal(bala, partyDB.getIdAndNameByPartyNoOrName("98Bala" + tag).Tables[0].Rows[0]["PartyMastId"]);
            Assert.Equal(anand, partyDB.getIdAndNameByPartyNoOrName("Anand" + tag).Tables[0].Rows[0]["PartyMastId"]);
            Assert.Equal(2, Books.Rows(partyDB.getCustomerListByParentID(""), "PartyMastId", anand, bala).Length);
        }

        [Fact]
        public void APartysIdsAddressesAndStatusAreReadById()
        {
            string tag = TestDb.NewId().Substring(0, 8);
            string party = Books.Party("Chitra" + tag, "Velu"), introducer = Books.Party("Intro" + tag, "X");
            string head = Books.Account(2, "Members " + tag, null, 1, "#ACACTSHARE");
            string member = Books.Account(3, "M" + tag, head, 1, null, party, 5);
            // The introducer and the expired flag are set directly so that `getPartyIntroducerID`
            // and `getIsExpired` have values to return.
            TestDb.Execute("UPDATE PartyMast SET IntroPartyId = '" + introducer + "', IsExpired = 1 WHERE PartyMastId = '" + party + "'");
            TestDb.Execute("INSERT INTO PartyExtra (PartyExtraId, PartyMastId, GstNo, AadharIdNo) VALUES ('" + TestDb.NewId() + "','" + party + "','33GST','1234')");
            TestDb.Execute("INSERT INTO PartyNote (PartyNoteId, PartyMastId, Remark) VALUES ('" + TestDb.NewId() + "','" + party + "','Good payer')");
            TestDb.Execute("INSERT INTO PartyMastK (PartyMastKId, PartyMastId, NameK) VALUES ('" + TestDb.NewId() + "','" + party + "','Chitra K')");
            TestDb.Execute("INSERT INTO PartyAddK (PartyMastKId, PartyMastId, Lang, NameK) VALUES ('" + TestDb.NewId() + "','" + party + "','','Chitra K')");
            // A `VoTDS` row for the party is what separates it from the introducer in the
            // `isTDSDeductedParty` checks below.
            TestDb.Execute("INSERT INTO VoTDS (VoTDSId, PartyMastId, TdsCr) VALUES ('" + TestDb.NewId() + "','" + party + "', 12)");

            Assert.Equal(party, partyDB.getPartyMastIDbyAcmastID(member));
            Assert.Equal(party, partyDB.getPartyAndPriPartyMastIDByAcmastID(member).Tables[0].Rows[0]["PartyMastId"]);
            Assert.Equal(party, partyDB.getPriPartyMastID(member, null, null));
            Assert.Single(partyDB.getTopRecByPartyMastID(party).Tables[0].Rows);
            Assert.Equal("P-Chitra" + tag, partyDB.getPartyNoByID(party).Tables[0].Rows[0]["PartyNo"]);
            Assert.Equal(party, partyDB.getPartyMastIDByPartyNo("P-Chitra" + tag));
            Assert.Equal("P-Chitra" + tag, partyDB.getPartyNoByMemberNo(head, "M" + tag));
            Assert.Equal(introducer, partyDB.getPartyIntroducerID(party));
            Assert.Equal(party, partyDB.getPartyHeadFeatureByID(party).Tables[0].Rows[0]["PartyMastId"]);

            DataRow address = partyDB.getPartyAddressByPartymastID(party).Tables[0].Rows[0];
            // The address row joins values from the party, its `PartyAddK` name and its extra
            // record, including the Aadhar number.
            Assert.Equal(new object[] { "Main road", "600001", "Chitra K", "1234" }, new[] { address["Add1"], address["PinCode"], address["NameK"], address["AadharIdNo"] });
            Assert.Equal("Velu", partyDB.getPartySharedFieldList(party).Tables[0].Rows[0]["pname"]);

            Assert.Equal(1, partyDB.getIsExpired(party));
            Assert.Equal(0, partyDB.getIsDisabled(party));
            Assert.Equal(1, Convert.ToInt32(partyDB.getPartyActiveStatus(party).Tables[0].Rows[0]["IsExpired"]));
            Assert.Equal(new DateTime(2030, 4, 1), partyDB.getPartyEligibleStatus(party).Tables[0].Rows[0]["Dt"]);
            Assert.Equal("Good payer", partyDB.getPartyNote(party));
            Assert.Equal("M", partyDB.getPartySex(party));
            Assert.Equal("Chitra K", partyDB.getNameK(party));
            Assert.Equal("PAN" + party.Substring(0, 4), partyDB.getPanNO(party, null, null));
            Assert.Equal("33GST", partyDB.getGSTNoByPasrtyMastID(party));
            Assert.Equal("98Chitra" + tag, partyDB.getMobileNoByPartyMastId(party));
            Assert.Equal("1234", partyDB.getAadharNO(party, null, null));
            Assert.True(partyDB.isTDSDeductedParty(party));
            Assert.False(partyDB.isTDSDeductedParty(introducer));
        }

        [Fact]
        public void AFullAddressListCarriesTheAccountsBalance()
        {
            MemberBooks b = new MemberBooks();
            // Pointing the communication address at `#CA` and adding an address of that category
            // makes `getCommunicationAddress` return `Office street`.
            TestDb.Execute("UPDATE PartyMast SET ComAddressId = '#CA' WHERE PartyMastId = '" + b.RaviParty + "'");
            TestDb.Execute("INSERT INTO PartyAdd (PartyAddId, PartyMastId, AddCategoryId, Name, Add1) VALUES ('" + TestDb.NewId() + "','" + b.RaviParty + "','#CA','Ravi','Office street')");

            DataSet permanent = partyDB.getPermanentAddress("AcSub.AcParentId = '" + b.Head + "' AND AddressAll.AddCategoryId = '#PA'");
            // The permanent address list carries each account's balance. Ordered by `Vcno`, the
            // two balances are 750 and 500.
            Assert.Equal(new[] { 750m, 500m }, permanent.Tables[0].Rows.Cast<DataRow>().OrderBy(r => r["Vcno"]).Select(r => Books.Dec(r["BAL"])).ToArray());
            DataSet communication = partyDB.getCommunicationAddress("AcSub.AcMastId = '" + b.Ravi + "'");
            Assert.Equal("Office street", communication.Tables[0].Rows.Cast<DataRow>().Single()["Add1"]);
        }

        [Fact]
        public void MembersAreLinkedToTheirPartiesAndSureties()
        {
            string tag = TestDb.NewId().Substring(0, 8);
            string party = Books.Party("Devi" + tag, "Raj");
            string memberHead = Books.Account(2, "Share members", null);
            string member = Books.Account(3, "SM" + tag, memberHead, 1, null, party, 9);
            string surity = TestDb.NewId();
            TestDb.Execute("INSERT INTO Surity (SurityId, PartyMastId) VALUES ('" + surity + "','" + party + "')");

            // Linking writes the member number, member account and head prefix onto the party. It
            // also writes the member account and head onto the party's surety rows.
            Assert.True(partyDB.updatePartyMemberNo(memberHead, member, party));
            Assert.Equal("SM" + tag + " " + member + " P2", TestDb.Scalar("SELECT concat_ws(' ', MemberNo, MemId, MemHdPfix) FROM PartyMast WHERE PartyMastId = '" + party + "'"));
            Assert.Equal(member + " " + memberHead, TestDb.Scalar("SELECT concat_ws(' ', AcSubId, AcHeadId) FROM Surity WHERE SurityId = '" + surity + "'"));
        }

        [Fact]
        public void SelfHelpGroupPromotersAndFederationsAreListedApart()
        {
            string promoter = TestDb.NewId(), federation = TestDb.NewId();
            // The two rows differ only in `Type`, 2 for the promoter and 1 for the federation.
            TestDb.Execute("INSERT INTO ShgPromoter (ShgPromoterId, Name, Type) VALUES ('" + promoter + "', 'Promoter', 2), ('" + federation + "', 'Federation', 1)");
            PartyDB db = new PartyDB(TestDb.Login);
            // Only one of the two new rows comes back from the promoter list. The federation list
            // returns the federation row.
            Assert.Single(Books.Rows(db.getSHGPromoters(), "ShgPromoterID", promoter, federation));
            Assert.Equal(federation, Books.Rows(db.getSHGFedaration(), "ShgPromoterID", promoter, federation).Single()["ShgPromoterID"]);
        }
    }
}
