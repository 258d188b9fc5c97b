/*
 * Runs as a console start-up: it fills the shared Settings and a LoginModel from the config file,
 * selects the DefaultDB connection, then saves two holiday ranges in the next calendar year
 * through saveHoliday, reads that year's ranges back, offers one range a second time and prints
 * the last working day on or before 15 August. saveHoliday asks HolidayMDB whether the range
 * clashes, builds a HolidayMDS with one master row, one detail row per day and a log row, prepares
 * it with DataBase and posts it inside one transaction that it commits. Settings and the active
 * connection are set before any HolidayMDB or DataBase object is made.
 */
using System;
using System.Configuration;
using System.Data;
using Common;
using Common.Model;
using DataAccess;

namespace Example
{
    /// <summary>
    /// What the host application does at start-up, then a few holidays saved and read back through HolidayMDB.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // settings and login, from the config as the host fills them
            Settings.dbNoLockString = "";
            Settings.dbFuncPfix = "";
            Settings.softwareInfo.IsPDataInSameDB = 1;
            Settings.companyInfo.ActivePHID = ConfigurationManager.AppSettings["ActivePHID"];
            // ConfigurationManager.AppSettings gives null for a missing key, so UserId,
            // ActiveLocId and every LocId saved later would then be null.
            LoginModel loginModel = new LoginModel { UserId = ConfigurationManager.AppSettings["UserId"], ActiveLocId = ConfigurationManager.AppSettings["LocId"] };
            loginModel.LocModel.locationID = loginModel.ActiveLocId;
            loginModel.LocModel.isCore = 1;
            DataBase.setActiveConnection("DefaultDB", loginModel);

            HolidayMDB holidayMDB = new HolidayMDB(loginModel);
            // One year past today, so the holidays fall in the next calendar year; the same number
            // also builds the filter text below.
            int year = DateTime.Today.Year + 1;
            saveHoliday(holidayMDB, loginModel, new DateTime(year, 1, 26), new DateTime(year, 1, 26), "Republic Day");
            saveHoliday(holidayMDB, loginModel, new DateTime(year, 8, 14), new DateTime(year, 8, 15), "Independence Day");

            Console.WriteLine("Holidays of " + year + ":");
            // The filter keeps FromDt from the first day of year up to, but not including, the
            // first day of the next year; From and To are cast straight to DateTime, so a null in
            // either throws.
            foreach (DataRow dr in holidayMDB.GetHolidayRanges("FromDt >= '" + year + "-01-01' AND FromDt < '" + (year + 1) + "-01-01'").Tables[0].Rows)
                Console.WriteLine("  " + ((DateTime)dr["From"]).ToString("dd-MM-yyyy") + " to " + ((DateTime)dr["To"]).ToString("dd-MM-yyyy"));

            // The Independence Day range goes in a second time after being saved above; if
            // IsDateRangeExists reports it, saveHoliday prints the refusal and saves nothing.
            saveHoliday(holidayMDB, loginModel, new DateTime(year, 8, 14), new DateTime(year, 8, 15), "Independence Day");

            DateTime lastWorkingDay = holidayMDB.GetLastWorkingDay(new DateTime(year, 8, 15), loginModel.ActiveLocId);
            Console.WriteLine("Last working day on or before 15-08-" + year + ": " + lastWorkingDay.ToString("dd-MM-yyyy"));
        }

        /// <summary>A holiday range with one day row per date, saved as the business layer saves an entry.</summary>
        private static void saveHoliday(HolidayMDB holidayMDB, LoginModel loginModel, DateTime fromDt, DateTime toDt, string remark)
        {
            string message = string.Empty;
            if (holidayMDB.IsDateRangeExists(fromDt, toDt, ref message))
            {
                // Line breaks are stripped from the message so the refusal stays on one console
                // line.
                Console.WriteLine(remark + " " + fromDt.ToString("dd-MM-yyyy") + " to " + toDt.ToString("dd-MM-yyyy") + " refused:" + message.Replace(Environment.NewLine, ""));
                return;
            }
            HolidayMDS ds = new HolidayMDS();
            string id = Utility.GenerateId("HoliDayMast");
            // The values go into HoliDayMast in column order; Rows[0] below is this row only while
            // the table starts empty.
            ds.Tables["HoliDayMast"].Rows.Add(id, fromDt, toDt, remark);
            ds.Tables["HoliDayMast"].Rows[0]["LocId"] = loginModel.ActiveLocId;
            ds.Tables["HoliDayMast"].Rows[0]["TNo"] = TranDB.getTranNo(loginModel);
            // The loop includes toDt: 14 to 15 August gives two detail rows, a one-day holiday
            // gives one, and a toDt before fromDt gives none.
            for (DateTime dt = fromDt; dt <= toDt; dt = dt.AddDays(1))
                ds.Tables["HoliDayDet"].Rows.Add(Utility.GenerateId("HoliDayDet"), id, dt, 0, remark);
            ds.Tables["LogMast"].Rows.Add(Utility.GenerateId("LogMast"), id, "HoliDayMast");

            DataBase dataBase = new DataBase(loginModel);
            dataBase.prepareDsForUpdation(ds, "HoliDayMast", EntryEnum.Insert);
            // If post throws, Commit is never reached and the using blocks dispose the transaction
            // uncommitted before the connection.
            using (IDbConnection connection = dataBase.GetConnection())
            using (IDbTransaction tran = connection.BeginTransaction())
            {
                holidayMDB.post(ds, EntryEnum.Insert, tran, dataBase);
                tran.Commit();
            }
            Console.WriteLine(remark + " " + fromDt.ToString("dd-MM-yyyy") + " to " + toDt.ToString("dd-MM-yyyy") + " saved");
        }
    }
}
