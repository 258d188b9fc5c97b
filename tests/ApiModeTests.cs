/*
 * Runs DataBase in API mode: Settings.companyInfo.APIURL points at an in-process CompanyApiHost,
 * and the tests check which calls are posted there and which run on a local connection.
 * CompanyApiFixture starts the host once for the class, with one user, and fetches a bearer token.
 * InApiMode sets the address and token for one action and clears both in finally, because they are
 * static settings that every later test would otherwise see. The host's Calls counter and
 * LastRequest text show whether a call was posted, and with what content.
 */
using System;
using System.Data;
using System.Net;
using Common;
using CompanyApi;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>The company web API stand-in, with one user, for the tests of API mode.</summary>
    public sealed class CompanyApiFixture : IDisposable
    {
        /// <summary>
        /// The credentials the host is built with; RequestToken sends them in a form body.
        /// </summary>
        public const string User = "apiuser";
        public const string Password = "api-secret";

        /// <summary>
        /// The host lives as long as the fixture; xUnit disposes the fixture after the last test of
        /// the class.
        /// </summary>
        public readonly CompanyApiHost Host;
        public readonly string Token;

        public CompanyApiFixture()
        {
            Host = new CompanyApiHost(User, Password);
            // Token is what ApiUIHelper.GetAccessToken makes of the /token response; a test below
            // checks that it starts with "bearer ".
            Token = ApiUIHelper.GetAccessToken(RequestToken(Password));
        }

        /// <summary>
        /// Posts a password grant for User with the given password. A refused grant surfaces as the
        /// WebException thrown by UploadString.
        /// </summary>
        public string RequestToken(string password)
        {
            using (WebClient wc = new WebClient())
            {
                // The header is set before UploadString, so the body goes as url-encoded form
                // fields.
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/x-www-form-urlencoded");
                return wc.UploadString(Host.Server.BaseUrl + "/token", "grant_type=password&username=" + User + "&password=" + password);
            }
        }

        public void Dispose()
        {
            Host.Dispose();
        }
    }

    /// <summary>DataBase in API mode (APIURL set): calls on a connection run here, the others are posted to the API.</summary>
    [Collection("db")]
    public class ApiModeTests : IClassFixture<CompanyApiFixture>
    {
        private readonly CompanyApiFixture api;

        public ApiModeTests(CompanyApiFixture api)
        {
            this.api = api;
        }

        /// <summary>Runs the action with APIURL pointing at the stand-in and the given token; resets both after.</summary>
        private void InApiMode(string token, Action action)
        {
            Settings.companyInfo.APIURL = api.Host.Server.BaseUrl;
            ApiUIHelper.MyToken = token;
            try
            {
                action();
            }
            finally
            {
                // These are cleared even when the action throws, so a failed assertion cannot
                // leave later tests in API mode.
                Settings.companyInfo.APIURL = null;
                ApiUIHelper.MyToken = null;
            }
        }

        [Fact]
        public void OnlyATokenGrantedForTheConfiguredUserOpensTheApi()
        {
            // A wrong password is refused with 400 Bad Request.
            WebException refused = Assert.Throws<WebException>(() => api.RequestToken("wrong"));
            Assert.Equal(HttpStatusCode.BadRequest, ((HttpWebResponse)refused.Response).StatusCode);
            // The token carries its scheme, "bearer ", in front.
            Assert.StartsWith("bearer ", api.Token);

            // With no token, DataBase throws a message made of the method name, "execution
            // failed", a newline and the reason.
            InApiMode(null, () =>
            {
                // no token at all: the client's own refusal
                Assert.Equal("GetEntrydt execution failed\nInvalid Token", Assert.Throws<Exception>(() => new DataBase(TestDb.Login).GetEntrydt()).Message);
                // the company's token from the settings is used when none was asked for
                Settings.companyInfo.APIToken = api.Token.Substring("bearer ".Length);
                // The settings token holds the token without its "bearer " prefix. With it set,
                // the call returns the server's date, UTC plus five and a half hours, within two
                // minutes either way.
                try
                {
                    Assert.InRange(new DataBase(TestDb.Login).GetEntrydt(), DateTime.UtcNow.AddHours(5.5).AddMinutes(-2), DateTime.UtcNow.AddHours(5.5).AddMinutes(2));
                }
                finally
                {
                    // Cleared here so the rest of the collection does not inherit it.
                    Settings.companyInfo.APIToken = null;
                }
            });

            int calls = api.Host.Server.Calls;
            InApiMode("bearer forged", () =>
                Assert.StartsWith("GetEntrydt execution failed", Assert.Throws<Exception>(() => new DataBase(TestDb.Login).GetEntrydt()).Message));
            // Calls is unchanged after the forged token failed, so the host counted no call for
            // it.
            Assert.Equal(calls, api.Host.Server.Calls);
        }

        [Fact]
        public void TheServerDateIsPostedAndOnAConnectionReadHere()
        {
            InApiMode(api.Token, () =>
            {
                DataBase db = new DataBase(TestDb.Login);
                // A DataBase made while APIURL is set reports IsAPI.
                Assert.True(db.IsAPI);
                int calls = api.Host.Server.Calls;
                DateTime posted = db.GetEntrydt();
                // The call without a connection was posted: Calls grew by one, and the request
                // body names GetEntrydt.
                Assert.Equal(calls + 1, api.Host.Server.Calls);
                Assert.Contains("\"MethodName\": \"GetEntrydt\"", api.Host.Server.LastRequest);

                DateTime local;
                using (IDbConnection cn = db.GetConnection())
                    local = db.GetEntrydt(cn);
                // The overload taking a connection read the date locally; Calls did not move.
                Assert.Equal(calls + 1, api.Host.Server.Calls);

                DateTime india = DateTime.UtcNow.AddHours(5.5);
                Assert.InRange(posted, india.AddMinutes(-2), india.AddMinutes(2));
                // The local date falls between one second before and one minute after the posted
                // date, so the two clocks agree.
                Assert.InRange(local, posted.AddSeconds(-1), posted.AddMinutes(1));
            });
        }

        [Fact]
        public void ANonQueryAndAScalarArePostedAndRunOnTheDatabase()
        {
            string first = TestDb.NewId(), second = TestDb.NewId();
            InApiMode(api.Token, () =>
            {
                DataBase db = new DataBase(TestDb.Login);
                // The posted insert returns 2, one for each row.
                Assert.Equal(2, db.ExecuteNonQuery(db.getSqlStringCommand("INSERT INTO LocSec (LocSecId, Name, AcActId) VALUES ('" + first + "', 'North', '#BRAC'), ('" + second + "', 'South', '#BRAC')")));
                Assert.Contains("\"MethodName\": \"ExecuteNonQuery\"", api.Host.Server.LastRequest);
                Assert.Equal("South", db.ExecuteScalar(db.getSqlStringCommand("SELECT Name FROM LocSec WHERE LocSecId = '" + second + "'")));
                // An empty result comes back as null.
                Assert.Null(db.ExecuteScalar(db.getSqlStringCommand("SELECT Name FROM LocSec WHERE LocSecId = 'no such'")));

                // a DataSet and a DataTable come back, also through a DataBase made for a connection key
                string sql = "SELECT Name FROM LocSec WHERE LocSecId IN ('" + first + "', '" + second + "') ORDER BY Name";
                // A DataBase made with the connection key "DefaultDB" posts as well.
                DataBase keyed = new DataBase("DefaultDB", TestDb.Login);
                DataSet ds = keyed.ExecuteDataset(keyed.getSqlStringCommand(sql));
                Assert.Equal(new object[] { "North", "South" }, new[] { ds.Tables[0].Rows[0]["Name"], ds.Tables[0].Rows[1]["Name"] });
                Assert.Contains("\"MethodName\": \"ExecuteDataset\"", api.Host.Server.LastRequest);
                // ExecuteDatatable returns the same two rows in the same order.
                DataTable table = keyed.ExecuteDatatable(keyed.getSqlStringCommand(sql));
                Assert.Equal(new object[] { "North", "South" }, new[] { table.Rows[0]["Name"], table.Rows[1]["Name"] });
            });
            // The rows are read with TestDb after API mode has ended, which shows the posted
            // insert reached the database.
            Assert.Equal(2, TestDb.Scalar("SELECT COUNT(*) FROM LocSec WHERE AcActId = '#BRAC' AND LocSecId IN ('" + first + "', '" + second + "')"));
        }

        [Fact]
        public void ADatasetOnAConnectionIsReadHereWithoutTheApi()
        {
            string first = TestDb.NewId(), second = TestDb.NewId();
            // The rows are inserted before API mode, so only the reads below are under test.
            TestDb.Execute("INSERT INTO LocSec (LocSecId, Name) VALUES ('" + first + "', 'East'), ('" + second + "', 'West')");
            InApiMode(api.Token, () =>
            {
                DataBase db = new DataBase(TestDb.Login);
                int calls = api.Host.Server.Calls;
                DataSet ds;
                using (IDbConnection cn = db.GetConnection())
                    ds = db.ExecuteDataset(cn, CommandType.Text, "SELECT Name FROM LocSec WHERE LocSecId IN ('" + first + "', '" + second + "') ORDER BY Name");
                Assert.Equal(new object[] { "East", "West" }, new[] { ds.Tables[0].Rows[0][0], ds.Tables[0].Rows[1][0] });
                // A reader on a connection is read here too; both readers and connections are
                // disposed by their using statements.
                using (IDbConnection cn = db.GetConnection())
                using (IDataReader reader = db.ExecuteReader(cn, CommandType.Text, "SELECT Name FROM LocSec WHERE LocSecId = '" + second + "'"))
                    Assert.True(reader.Read() && "West".Equals(reader[0]));
                // Calls did not change, so neither read reached the API.
                Assert.Equal(calls, api.Host.Server.Calls);
            });
        }

        [Fact]
        public void AnEntrySavedInApiModeTakesItsDateFromTheApi()
        {
            InApiMode(api.Token, () =>
            {
                int calls = api.Host.Server.Calls;
                string id = HolidayMDBTests.SaveHoliday(new DateTime(2096, 3, 1), new DateTime(2096, 3, 2), "#L1");
                // the server date for the TNo, and twice in the prepare; the rows are written here
                Assert.Equal(calls + 3, api.Host.Server.Calls);

                HolidayMDS ds = new HolidayMDS();
                new HolidayMDB(TestDb.Login).FillByID(ds, id);
                // Two detail rows, one per day of the two-day range.
                Assert.Equal(2, ds.Tables["HoliDayDet"].Rows.Count);
                Assert.Equal("01", ds.Tables["HoliDayMast"].Rows[0]["PhId"]);
                DateTime india = DateTime.UtcNow.AddHours(5.5);
                // The EDT of the second detail row is the date the API gave.
                Assert.InRange((DateTime)ds.Tables["HoliDayDet"].Rows[1]["EDT"], india.AddMinutes(-2), india.AddMinutes(2));

                // a save without the prepare: the class's own refusal
                DataBase db = new DataBase(TestDb.Login);
                // The test sets no transaction to commit, so disposing it with its connection ends
                // it. UpdateDataset throws first, because prepareDsForUpdation was never called
                // for this DataSet.
                HolidayMDS unprepared = HolidayMDBTests.NewHoliday(new DateTime(2096, 4, 1), new DateTime(2096, 4, 1), "#L1", 0);
                using (IDbConnection cn = db.GetConnection())
                using (IDbTransaction tran = cn.BeginTransaction())
                    Assert.Equal("You never Call dataBase.prepareDsForUpdation method before updateDataSet.",
                        Assert.Throws<Exception>(() => db.UpdateDataset(unprepared, EntryEnum.Insert, tran, "HoliDayMast", "HoliDayMastId")).Message);
            });
        }

        [Fact]
        public void WhatTheClientCannotTakeBack()
        {
            InApiMode(api.Token, () =>
            {
                DataBase db = new DataBase(TestDb.Login);
                // of a SqlClient command's parameters only the names are sent: the API cannot run it
                System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand("SELECT Name FROM LocSec WHERE LocSecId = @id");
                // The value is set, yet only the name reaches the request, as the next two checks
                // on LastRequest show.
                command.Parameters.AddWithValue("@id", "#L1-by-value");
                Assert.StartsWith("ExecuteScalar execution failed", Assert.Throws<Exception>(() => db.ExecuteScalar(command)).Message);
                Assert.Contains("\"@id\"", api.Host.Server.LastRequest);
                Assert.DoesNotContain("#L1-by-value", api.Host.Server.LastRequest);
                // the stand-in's own parameters cannot even be written: the last working day never gets out
                Assert.Contains("ExecuteNonQuery execution failed", Assert.Throws<Exception>(() => new HolidayMDB(TestDb.Login).GetLastWorkingDay(new DateTime(2096, 3, 3), "#L1")).Message);

                // a transaction cannot cross to the API
                using (IDbConnection cn = db.GetConnection())
                using (IDbTransaction tran = cn.BeginTransaction())
                    Assert.StartsWith("ExecuteDataset execution failed", Assert.Throws<Exception>(() => db.ExecuteDataset(tran, CommandType.Text, "SELECT 1")).Message);
                // The request body names the transaction's class, so the transaction object itself
                // was put into the post.
                Assert.Contains("SqlServerStandIn.TSqlTransaction", api.Host.Server.LastRequest);
            });
        }

        [Fact]
        public void AnAddressGivenToTheHelperServesTheDataBasesMadeAfterIt()
        {
            // A helper made with an address turns on API mode for DataBases made after it.
            // Emptying BaseURI in finally turns it off again for later tests.
            ApiUIHelper helper = new ApiUIHelper("", api.Host.Server.BaseUrl, TestDb.Login);
            ApiUIHelper.MyToken = api.Token;
            try
            {
                Assert.True(ApiUIHelper.IsAPICall());
                DateTime india = DateTime.UtcNow.AddHours(5.5);
                // PostData takes a method name and the class name "DataAccess.DataBaseAPI", and
                // returns the server date as an object.
                Assert.InRange((DateTime)helper.PostData("GetEntrydt", "DataAccess.DataBaseAPI"), india.AddMinutes(-2), india.AddMinutes(2));
                // the DataBase is in API mode, and its own helper (made without an address) posts to the same one
                Assert.InRange(new DataBase(TestDb.Login).GetEntrydt(), india.AddMinutes(-2), india.AddMinutes(2));
                Assert.True(ApiUIHelper.IsAPICall());
            }
            finally
            {
                helper.BaseURI = string.Empty;
                ApiUIHelper.MyToken = null;
            }
        }
    }
}
