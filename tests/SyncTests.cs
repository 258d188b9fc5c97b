using System;
using System.Data;
using Common;
using DataAccess;
using HeadOfficeService;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>The head-office service stand-in, on this machine at Settings.companyInfo.VPN_URL, for the tests of a class.</summary>
    public sealed class HeadOffice : IDisposable
    {
        public const string Url = "net.tcp://127.0.0.1:9010/HeadOffice/ConnectionService";
        private readonly HeadOfficeHost host;

        public HeadOffice()
        {
            object login = TestDb.Login;
            Settings.companyInfo.VPN_URL = Url;
            host = HeadOfficeHost.Open(Url);
        }

        public void Dispose()
        {
            host.Dispose();
        }
    }

    [Collection("db")]
    public class SyncTests : IClassFixture<HeadOffice>
    {
        private readonly VPN_HelperDB vpn = new VPN_HelperDB(TestDb.Login);

        [Fact]
        public void ABranchSaveIsQueuedAndPushedToTheHeadOffice()
        {
            Settings.companyInfo.IsVPNUpdate = true;
            try
            {
                string id = HolidayMDBTests.SaveHoliday(new DateTime(2098, 1, 1), new DateTime(2098, 1, 2), "#L1");
                Assert.NotEqual(string.Empty, new DataForHoDB(TestDb.Login).getLastPendingDataForHO());

                while (vpn.getDataForHOandUpdate())
                {
                }

                Assert.Equal(1, Convert.ToInt32(TestDb.Scalar("SELECT IsSync FROM DataForHO WHERE FactTableId = '" + id + "'")));
                Assert.Equal(string.Empty, new DataForHoDB(TestDb.Login).getLastPendingDataForHO());
                Assert.Equal("01", TestDb.Scalar("SELECT PhId FROM HOInbox WHERE FactTableId = '" + id + "'"));
            }
            finally
            {
                Settings.companyInfo.IsVPNUpdate = false;
            }
        }
    }
}
