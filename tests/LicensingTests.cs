/*
 * Tests the licensing side of the data layer. SoftRegDB covers registration and trials,
 * AmcRenewalDB the AMC and registration codes, CompanyDB the edition, licence and version fields
 * on the Company row, and RegFormDB with DALHelper devices, authorisation and sync dates. Tests
 * that need the registration and licensing URLs first start a local server at the configured
 * addresses. They check that its refusals come back as error strings or empty results, and one
 * checks that a refused registration stores nothing. Tests that change the Company row, Settings
 * or the shared login restore them in finally blocks, so later tests in the "db" collection see
 * the defaults.
 */
using System;
using System.Configuration;
using System.Data;
using Common;
using DataAccess;
using LicenceServerStandIn;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>Registration, trial, licence fields and devices; the vendor's servers are the stand-in that refuses.</summary>
    [Collection("db")]
    public class LicensingTests
    {
        /// <summary>The licence server stand-in, where the config points the code (never an outside address).</summary>
        internal static void StartLicenceServer()
        {
            // Both configured URLs must be loopback addresses. The assert fails the test before
            // any request is sent elsewhere.
            foreach (string key in new[] { "RegistrationURL", "LicensingURL" })
            {
                string url = ConfigurationManager.AppSettings[key];
                Assert.True(url != null && new Uri(url).IsLoopback, "App.config must point " + key + " at the licence server stand-in on 127.0.0.1");
                LicenceServer.Start(url);
            }
        }

        /// <summary>
        /// Builds the device record RegFormDB and DALHelper read. SoftwareId is fixed at "B", and
        /// UId "#ADMIN" comes back as UN. An empty id registers a new device.
        /// </summary>
        private static string deviceJson(string id, string custId, string branchId, string sysName, string mac)
        {
            return "{\"AuthDeviceID\":\"" + id + "\",\"AisCustID\":\"" + custId + "\",\"BranchId\":\"" + branchId + "\",\"SoftwareId\":\"B\",\"OSVer\":\"Linux\","
                + "\"MACID\":\"" + mac + "\",\"SysName\":\"" + sysName + "\",\"Name\":\"Counter\",\"UId\":\"#ADMIN\",\"VersionDt\":\"2024-04-01\"}";
        }

        [Fact]
        public void RegistrationAndTrialAreRefusedByTheServerAndNothingIsStored()
        {
            StartLicenceServer();
            SoftRegDB softRegDB = new SoftRegDB(TestDb.Login);
            string id = TestDb.NewId();

            // The server refuses. update returns an ERR01_Server_ text carrying the 403 status
            // rather than throwing.
            string answer = softRegDB.update(new SoftReg { SoftRegId = id, AisCustId = "1", OrderId = "ORD1", RegDt = "2024-04-01", RegName = "Back end", LocId = "#L1" });

            Assert.StartsWith("ERR01_Server_", answer);
            Assert.Contains("403", answer);
            // Nothing is written for the refused id.
            Assert.Equal(0, TestDb.Scalar("SELECT COUNT(*) FROM SoftReg WHERE SoftRegId = '" + id + "'"));
            Assert.StartsWith("ERR01_", softRegDB.postToTrialVer("1"));
        }

        [Fact]
        public void TrialStartsAreRecordedAndListedApartFromRegistrations()
        {
            string custId = TestDb.NewId();
            SoftRegDB softRegDB = new SoftRegDB(TestDb.Login);
            TestDb.Execute("INSERT INTO SoftReg (SoftRegId, AisCustId, OrderId, RegName, LocId) VALUES ('" + TestDb.NewId() + "', '" + custId + "', 'ORD1', 'Registered', '#L1')");

            // Each call adds another trial row rather than updating one, so two calls give two
            // trials.
            Assert.Equal("Updated successfully", softRegDB.updateTrialStartDt(custId));
            Assert.Equal("Updated successfully", softRegDB.updateTrialStartDt(custId));

            DataTable trials = softRegDB.getTrialVerStatus(custId).Tables[0];
            Assert.Equal(2, trials.Rows.Count);
            foreach (DataRow dr in trials.Rows)
            {
                Assert.Equal("TRIAL VERSION", dr["RegName"]);
                // TrialStartDt is the current time. The five-minute window allows for run time.
                Assert.True(DateTime.Now - (DateTime)dr["TrialStartDt"] < TimeSpan.FromMinutes(5));
            }
            // The list holds the registered row and both trials: three rows for the customer.
            Assert.Equal(3, softRegDB.getSoftRegList().Tables[0].Select("AisCustId = '" + custId + "'").Length);
            // A null parameter gives a DataSet with no tables, not an exception.
            Assert.Empty(softRegDB.getSoftRegIDByParams(null).Tables);
        }

        [Fact]
        public void ARegistrationCountsOnlyWhileItsRowIsAsTheCompanyRecordsIt()
        {
            string custId = TestDb.NewId(), locId = TestDb.NewId(), deviceId = TestDb.NewId();
            SoftRegDB softRegDB = new SoftRegDB(TestDb.Login);
            string[] ids = { TestDb.NewId(), TestDb.NewId() };
            foreach (string id in ids)
                TestDb.Execute("INSERT INTO SoftReg (SoftRegId, AisCustId, OrderId, RegName, EncKeyFld, EncKeyVal, LocId) VALUES ('" + id + "', '" + custId + "', 'ORD1', 'Back end', 'NA', 'NA', '" + locId + "')");
            TestDb.Execute("INSERT INTO AuthDevice (AuthDeviceId, BranchId) VALUES ('" + deviceId + "', '" + locId + "')");
            try
            {
                // Company.SoftRegBigInt holds a RowVer. Of two identical registrations,
                // getSoftRegData returns only the one whose RowVer matches.
                TestDb.Execute("UPDATE Company SET SoftRegBigInt = (SELECT RowVer FROM SoftReg WHERE SoftRegId = '" + ids[0] + "')");
                Assert.Equal(ids[0], softRegDB.getSoftRegData(custId, locId).Tables[0].Rows[0]["SoftRegId"]);
                Assert.Single(softRegDB.getSoftRegData(custId, locId).Tables[0].Rows);
                Assert.Empty(softRegDB.getSoftRegData(custId, "#OTHER").Tables[0].Rows);

                // on a cloud host the location is the user's device's branch
                Settings.companyInfo.isCloudHost = true;
                // On a cloud host the device's branch, inserted as locId, replaces the "#OTHER"
                // argument, so the registration is found again.
                TestDb.Login.UserModel.authDeviceId = deviceId;
                Assert.Single(softRegDB.getSoftRegData(custId, "#OTHER").Tables[0].Rows);
                Settings.companyInfo.isCloudHost = false;

                // any change to the row (here its location) ends the registration
                TestDb.Execute("UPDATE SoftReg SET LocId = '" + locId + "' WHERE SoftRegId = '" + ids[0] + "'");
                Assert.Empty(softRegDB.getSoftRegData(custId, locId).Tables[0].Rows);
            }
            finally
            {
                // Settings and the login are shared with other tests, so they are reset even when
                // an assert fails.
                Settings.companyInfo.isCloudHost = false;
                TestDb.Login.UserModel.authDeviceId = null;
                TestDb.Execute("UPDATE Company SET SoftRegBigInt = NULL");
            }
        }

        [Fact]
        public void AmcAndRegistrationCodesAreKeptOnTheCompanyRow()
        {
            AmcRenewalDB amcRenewalDB = new AmcRenewalDB(TestDb.Login);
            try
            {
                // With Pcode unset the due date reads as an empty string, not null.
                Assert.Equal(string.Empty, amcRenewalDB.getAmcDueDate());
                // The apostrophe checks that the code is stored and read back unchanged.
                amcRenewalDB.updateRegistrationCode("AMC-O'1");
                amcRenewalDB.updateSoftwareRegistrationCode("REG-2");
                Assert.Equal("AMC-O'1", amcRenewalDB.getAmcDueDate());
                Assert.Equal("REG-2", TestDb.Scalar("SELECT ProductRegCode FROM Company WHERE R = 0 AND T = 0"));
            }
            finally
            {
                TestDb.Execute("UPDATE Company SET Pcode = NULL, ProductRegCode = NULL");
            }
        }

        [Fact]
        public void CompanyGivesItsEditionAndLicenceFields()
        {
            CompanyDB companyDB = new CompanyDB(TestDb.Login);
            // no licence is issued on the stand-in: the user limit and add-ons are absent and their readers throw
            Assert.Throws<FormatException>(() => companyDB.getUserLmt());
            Assert.Throws<FormatException>(() => companyDB.getADDOn());
            try
            {
                companyDB.updateSoftwareID("P");
                TestDb.Execute("UPDATE Company SET UserLmt = 3, ADDOn = 2, SupportTeamId = 'T7', AuthorisedPC = ',AA11'");
                string softwareId, custId;
                // Fills both outs from the Company row and also sets
                // Settings.companyInfo.companyName.
                companyDB.setAppCustID(out softwareId, out custId);
                Assert.Equal("P", softwareId);
                Assert.Equal("1", custId);
                Assert.Equal("Back end", Settings.companyInfo.companyName);
                Assert.Equal(3, companyDB.getUserLmt());
                Assert.Equal(2, companyDB.getADDOn());
                Assert.Equal("T7", companyDB.getSupportTeamId());

                // a machine is authorised by adding its MAC to the list
                Assert.True(new DALHelper(TestDb.Login).updateMACAddressListToCompany("BB22"));
                Assert.Equal(",AA11,BB22", companyDB.getMAC_Address());
            }
            finally
            {
                // "B" is restored, the same SoftwareId the device records use.
                companyDB.updateSoftwareID("B");
                TestDb.Execute("UPDATE Company SET UserLmt = NULL, ADDOn = NULL, SupportTeamId = NULL, AuthorisedPC = ''");
            }
        }

        [Fact]
        public void CompanyGivesAndKeepsItsVersions()
        {
            CompanyDB companyDB = new CompanyDB(TestDb.Login);
            try
            {
                TestDb.Execute("UPDATE Company SET MajorVer = '11.0', ScriptVer = '11.0.42', VersionDt = '2024-04-01', OldVersionDt = '2023-04-01'");
                // The argument is a SQL condition; when no row matches, null comes back.
                Assert.Equal("11.0", companyDB.getMajorVer("MajorVer LIKE '11%'"));
                Assert.Null(companyDB.getMajorVer("MajorVer LIKE '12%'"));
                Assert.Equal("11.0.42", companyDB.getScriptVer("1=1"));
                // Dates come back as DateTime.ToString() in the current culture, so the expected
                // text is built the same way.
                Assert.Equal(new DateTime(2024, 4, 1).ToString(), companyDB.getVersionDt());
                Assert.Equal(new DateTime(2023, 4, 1).ToString(), companyDB.getOldVersionDt());

                // The second argument picks the column: 1 writes DLLVersionDt, 2 writes
                // RptVersionDt. An unparsable date returns an ERR_ text.
                Assert.Equal("OK", companyDB.updateCompanyMinorVerDt("2024-05-02", 1));
                Assert.Equal("OK", companyDB.updateCompanyMinorVerDt("2024-06-03", 2));
                Assert.Equal(new DateTime(2024, 5, 2), TestDb.Scalar("SELECT DLLVersionDt FROM Company"));
                Assert.Equal(new DateTime(2024, 6, 3), TestDb.Scalar("SELECT RptVersionDt FROM Company"));
                Assert.StartsWith("ERR_", companyDB.updateCompanyMinorVerDt("not a date", 1));
            }
            finally
            {
                TestDb.Execute("UPDATE Company SET MajorVer = NULL, ScriptVer = NULL, VersionDt = NULL, OldVersionDt = NULL, DLLVersionDt = NULL, RptVersionDt = NULL");
            }
        }

        [Fact]
        public void DevicesAreRegisteredFoundAuthorisedAndUnregistered()
        {
            string branchId = TestDb.NewId(), custId = TestDb.NewId(), pc1 = TestDb.NewId(), pc2 = TestDb.NewId();
            RegFormDB regFormDB = new RegFormDB(TestDb.Login);
            // Two devices of one branch register with empty ids, and each call returns its new
            // AuthDeviceId.
            string first = regFormDB.updateReg(deviceJson("", custId, branchId, pc1, "AA11"), "/opt/app");
            string second = regFormDB.updateReg(deviceJson("", custId, branchId, pc2, "BB22"), "/opt/app");
            // Malformed JSON gives an ERR_ text rather than an exception.
            Assert.StartsWith("ERR_", regFormDB.updateReg("{not json", "/opt/app"));

            Assert.Equal(2, DALHelper.GeAuthDeviceList(branchId, TestDb.Login).Tables[0].Rows.Count);
            // Looking up by a registered id returns the stored AppPath and the UId as UN.
            DataRow device = DALHelper.GetAuthDeviceById(deviceJson(second, custId, branchId, pc2, "BB22"), TestDb.Login).Tables[0].Rows[0];
            Assert.Equal("/opt/app", device["AppPath"]);
            Assert.Equal("#ADMIN", device["UN"]);
            // without an id, or with an id not registered, the device is found by customer, software, name and MAC
            Assert.Equal(first, DALHelper.GetAuthDeviceById(deviceJson("", custId, branchId, pc1, "AA11"), TestDb.Login).Tables[0].Rows[0]["AuthDeviceId"]);
            // An unregistered id such as "#NONE" falls back to the same customer, software, name
            // and MAC match as an empty id.
            Assert.Equal(first, DALHelper.GetAuthDeviceById(deviceJson("#NONE", custId, branchId, pc1, "AA11"), TestDb.Login).Tables[0].Rows[0]["AuthDeviceId"]);
            Assert.Equal(branchId, DALHelper.getBranchIdByAuthdeviceId(first, TestDb.Login));

            Assert.Equal("OK", DALHelper.updateAuthDevice(first, true, TestDb.Login));
            // Authorising sets IsAuthDevice, read back as a short 1 for that machine name and MAC.
            Assert.Equal((short)1, DALHelper.GetAuthorisedSettings(pc1, "AA11", TestDb.Login).Tables[0].Rows[0]["IsAuthDevice"]);

            // The argument is a list of quoted ids, so the single id is wrapped in quotes. An
            // empty list returns false.
            Assert.True(DALHelper.UnRegisterAuthDevice("'" + first + "'", TestDb.Login));
            Assert.Equal(second, DALHelper.GeAuthDeviceList(branchId, TestDb.Login).Tables[0].Rows[0]["AuthDeviceId"]);
            Assert.Single(DALHelper.GeAuthDeviceList(branchId, TestDb.Login).Tables[0].Rows);
            // An unregistered device has no branch, and the lookup gives an empty string.
            Assert.Equal(string.Empty, DALHelper.getBranchIdByAuthdeviceId(first, TestDb.Login));
            Assert.False(DALHelper.UnRegisterAuthDevice("", TestDb.Login));
        }

        [Fact]
        public void VersionSyncDatesAreKeptPerDeviceAndForThisMachine()
        {
            string id = new RegFormDB(TestDb.Login).updateReg(deviceJson("", TestDb.NewId(), TestDb.NewId(), "PC1", "AA11"), "/opt/app");
            Assert.True(DALHelper.updateMajorVerSyncDt(id, "2024-05-01", TestDb.Login));
            // The minor sync date keeps its time of day; an unparsable value returns false.
            Assert.True(DALHelper.updateMinorVerSyncDt(id, "2024-05-02 10:30", TestDb.Login));
            Assert.Equal(new DateTime(2024, 5, 1).ToString(), DALHelper.getMajorVerSyncDt(id, TestDb.Login));
            Assert.Equal(new DateTime(2024, 5, 2, 10, 30, 0).ToString(), DALHelper.getMinorVerSyncDt(id, TestDb.Login));
            Assert.False(DALHelper.updateMinorVerSyncDt(id, "not a date", TestDb.Login));

            // this machine: the company's customer, the machine name and its fingerprint (on Linux neither SendARP nor WMI answers: "NA")
            string mac = DALHelper.GetMAC_AddressByHostName(Environment.MachineName);
            Assert.Equal("NA", mac);
            Assert.Equal("NA", DALHelper.GetMAC_AddressListByHostName(Environment.MachineName));
            // Registers this machine under customer "1" with its name and "NA" fingerprint, so the
            // overloads without an id find its record.
            new RegFormDB(TestDb.Login).updateReg(deviceJson("", "1", TestDb.NewId(), Environment.MachineName, mac), "/opt/app");
            // A random future day means the value read back cannot be left over from an earlier
            // run.
            string day = DateTime.Today.AddDays(new Random().Next(1, 999)).ToString("yyyy-MM-dd");
            Assert.True(DALHelper.updateMajorVerSyncDt(day, TestDb.Login));
            Assert.True(DALHelper.updateMinorVerSyncDt(day, TestDb.Login));
            Assert.Equal(DateTime.Parse(day).ToString(), DALHelper.getMajorVerSyncDt(TestDb.Login));
            Assert.Equal(DateTime.Parse(day).ToString(), DALHelper.getMinorVerSyncDt(TestDb.Login));
        }

        [Fact]
        public void LicensingHostRefusesAndTheCallsSaySo()
        {
            StartLicenceServer();
            DALHelper dalHelper = new DALHelper(TestDb.Login);
            // A refusal shows up as an empty string from these readers, as FAIL_ from the party
            // update and as a text containing 403 from the cloud version update.
            Assert.Equal(string.Empty, dalHelper.getSahakariAppStatus("1", "#P1"));
            Assert.Equal(string.Empty, DALHelper.getCloudVersionDet("1"));
            Assert.Equal(string.Empty, DALHelper.getVersionStrData("1"));
            Assert.StartsWith("FAIL_", dalHelper.UpdateDigiPartyDet("{'PartyMastId':'#P1'}"));
            Assert.Contains("403", dalHelper.UpdateCloudVerData("{'Ver':'11'}"));
        }
    }
}
