using System;
using System.Data;
using Common;
using Common.Model;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    /// <summary>The tests that use the database run one at a time: they share the static Settings.</summary>
    [CollectionDefinition("db", DisableParallelization = true)]
    public class DbCollection
    {
    }

    /// <summary>Start-up as the host makes it (App.config names the SQL Server stand-in), once.</summary>
    public static class TestDb
    {
        /// <summary>
        /// Built on first read and then shared by every test. There is no locking because the "db"
        /// collection runs its tests one at a time.
        /// </summary>
        private static LoginModel login;

        public static LoginModel Login
        {
            get
            {
                if (login == null)
                {
                    // under Mono, System.Web's first HttpUtility call would otherwise replace the App.config settings with its own
                    System.Web.Util.HttpEncoder.Current = System.Web.Util.HttpEncoder.Default;
                    // The static Settings are filled before setActiveConnection, so the connection
                    // is set up under them, as the host does it.
                    Settings.dbNoLockString = "";
                    Settings.dbFuncPfix = "";
                    Settings.softwareInfo.IsPDataInSameDB = 1;
                    Settings.companyInfo.ActivePHID = "01";
                    LoginModel loginModel = new LoginModel { UserId = "#ADMIN", ActiveLocId = "#L1", ActiveSecId = "#L1" };
                    loginModel.LocModel.locationID = "#L1";
                    loginModel.LocModel.isCore = 1;
                    DataBase.setActiveConnection("DefaultDB", loginModel);
                    // Assigned only after setActiveConnection returns, so a failed start-up leaves
                    // login null and the next read tries again.
                    login = loginModel;
                }
                return login;
            }
        }

        /// <summary>
        /// Every row a test writes takes a fresh id, so rows left by earlier runs never meet the
        /// assertions.
        /// </summary>
        public static string NewId()
        {
            return Utility.GenerateId("Test");
        }

        public static object Scalar(string sql)
        {
            DataBase db = new DataBase(Login);
            // Each call opens its own connection and disposes of it.
            using (IDbConnection cn = db.GetConnection())
                return db.ExecuteScalar(cn, CommandType.Text, sql);
        }

        public static void Execute(string sql)
        {
            DataBase db = new DataBase(Login);
            using (IDbConnection cn = db.GetConnection())
                db.ExecuteNonQuery(cn, CommandType.Text, sql);
        }
    }
}
