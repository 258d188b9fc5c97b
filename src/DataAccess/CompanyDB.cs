/*
 * Reads and writes the Company table and related tables (LocSec, FinPeriod, logmast, voucher,
 * ywise, Trig_curAC) through the DataBase helper, which each method builds fresh from the stored
 * login model. Most reads filter on R = 0 AND T = 0 and open their connection in a using block, so
 * it is closed before the result is returned. Both post methods run their statements in one
 * ReadCommitted transaction and commit only after every step returns. Query text is built by
 * concatenation: EscapeSql doubles single quotes in values placed inside quoted literals, while
 * condition-string parameters go in as given and must be complete SQL predicates.
 */
using System;
using System.Data;
using Common;
using Common.Model;
namespace DataAccess
{
    public class CompanyDB
    {
        /// <summary>
        /// Login context handed to every DataBase instance this class creates; it is set once, by
        /// the constructor.
        /// </summary>
        private LoginModel _loginModel { get; set; }
        public CompanyDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its '...' literal, and turns null
        /// into an empty string; for example, O'Neil becomes O''Neil.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        public bool post(CompanyDS ds, EntryEnum entry)
        {
            DataBase dObj = new DataBase(_loginModel);
            IDbTransaction transaction = null;

            try
            {
                // The flag is added only when it is missing, because Add on an existing key
                // throws. It travels with the dataset into the DataBase calls below.
                if (!ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
                {
                    ds.ExtendedProperties.Add("PrepareDSForUpdation", true);
                }
                using (IDbConnection myConnection = dObj.GetConnection())
                {
                    // Tracking, the dataset update and the head-office update share this
                    // transaction, and Commit is reached only if all three calls return.
                    transaction = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);

                    dObj.TrackUpdate(ds, entry, transaction, "Company", "CompanyId");
                    dObj.UpdateDataset(ds, entry, transaction, "Company", "CompanyId");
                    dObj.UpdateDataForHO(ds, entry, transaction, "Company", "CompanyId");
                    transaction.Commit();

                    return true;
                }
            }
            catch (Exception exp)
            {
                // Any failure is rewrapped as DALException, with the original as inner exception,
                // the dataset attached and the message tagged [Updatefailure].
                throw new DALException(exp.Message + " [Updatefailure]", exp, ds);
            }
            finally
            {
                // Runs whether or not Commit was reached; transaction is still null if
                // GetConnection or BeginTransaction threw.
                if (transaction != null)
                    transaction.Dispose();
            }
        }

        /// <summary>
        /// Loads the rows whose CompanyId matches into the caller's dataset; the connection is
        /// closed before returning.
        /// </summary>
        public void fillByID(CompanyDS ds, string companyId)
        {

            DataBase dObj = new DataBase(_loginModel);
            using (IDbConnection myConnection = dObj.GetConnection())
            {
                dObj.FillDatasetByID(ds, myConnection, "CompanyId", companyId);
            }
        }
        /// <summary>
        /// Stamps every non-deleted row in every table of the dataset with the current entry date.
        /// When the first Company row has a non-empty TNO, it also copies that TNO onto each of
        /// those rows.
        /// </summary>
        private void setData(CompanyDS ds)
        {

            DataBase dObj = new DataBase(_loginModel);
            // Read from row 0, so the Company table must hold at least one row.
            String usId = ds.Tables["Company"].Rows[0]["TNO"].ToString();
            object dt = dObj.GetEntrydt();

            foreach (DataTable dTable in ds.Tables)
            {
                foreach (DataRow row in dTable.Rows)
                {
                    // Deleted rows are skipped because reading or writing their current values
                    // throws DeletedRowInaccessibleException.
                    if (row.RowState == DataRowState.Deleted) continue;
                    row["EDT"] = dt;
                    if (usId != null && (usId != string.Empty))
                    {
                        row["TNO"] = usId;
                    }
                }
            }
        }

        /// <summary>
        /// Returns every column of the Company rows with R = 0 and T = 0; setAppCustID reads the
        /// first row of this result.
        /// </summary>
        public DataSet getCompanyInfo()
        {
            DataBase dObj = new DataBase(_loginModel);
            string strsql = "SELECT Company.*" +
                            " FROM Company " + Settings.dbNoLockString +
                            " WHERE R = 0 AND T = 0";
            DataSet ds;
            using (IDbConnection myConnection = dObj.GetConnection())
            {
                ds = dObj.ExecuteDataset(myConnection, CommandType.Text, strsql);
            }
            return ds;
        }

        /// <summary>
        /// Saves the login's financial-year start and end dates on the active LocSec row and makes
        /// sure a FinPeriod row exists for that date pair, all in one transaction.
        /// </summary>
        public bool post()
        {
            DataBase dObj = new DataBase(_loginModel);
            string startDate = _loginModel.LocModel.yearStartDt;
            string endDate = _loginModel.LocModel.yearEndDt;
            string LocUpdLoc = "UPDATE LocSec"
                                + " SET LocSec.YearStartDt = '" + EscapeSql(startDate) + "', LocSec.YearEndDt = '" + EscapeSql(endDate)
                                + "' ,LastEDt = getdate() "
                                + " WHERE LocSec.R = 0 AND LocSec.T = 0 and  LocSecId = '" + EscapeSql(Settings.companyInfo.ActivePHID) + "'";
            string sSql = "SELECT FinPeriodId" +
                          " FROM FinPeriod" +
                          " WHERE     (R = 0) AND (T = 0) AND " +
                          "YearStartDt ='" + EscapeSql(startDate) + "' AND "
                          + "YearEndDt ='" + EscapeSql(endDate) + "'";
            string insertStr = "INSERT INTO FinPeriod" +
                               " (FinPeriodId,YearStartDt,YearEndDt,LocId,EDT,PHID" +
                               ") VALUES (";
            String FinPeriodID = "#F";
            // DateTime.Parse uses the current culture, so the stored date strings must parse under
            // it; a failure throws before any connection is opened.
            string str1 = DateTime.Parse(startDate).Year.ToString();
            int strlength = str1.Length;
            DateTime dt = DateTime.Parse(endDate);
            string str2 = dt.Year.ToString();
            int strlength2 = str2.Length;
            // The id is #F followed by the last two digits of each year. For example, start
            // 2023-04-01 and end 2024-03-31 give #F2324.
            string startYear = str1.Substring(strlength - 2, 2);
            string endYear = str2.Substring(strlength2 - 2, 2);
            FinPeriodID = FinPeriodID + startYear + endYear;
            // The entry date comes from the DataBase helper and is passed through
            // Utility.CleanDate before going into the insert text.
            string Edt = Utility.CleanDate(dObj.GetEntrydt().ToString());
            insertStr = insertStr +
                        "'" + FinPeriodID + "'," +
                        "'" + EscapeSql(startDate) + "'," +
                        "'" + EscapeSql(endDate) + "'," +
                        "'" + EscapeSql(_loginModel.LocModel.locationID) + "'," +
                        "'" + EscapeSql(Edt) + "'," +
                        "'" + EscapeSql(Settings.companyInfo.ActivePHID) + "'";
            insertStr = insertStr + ")";
            try
            {
                using (IDbConnection myConnection = dObj.GetConnection())
                {
                    IDbTransaction transaction = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                    dObj.ExecuteNonQuery(transaction, CommandType.Text, LocUpdLoc);
                    DataSet ds = dObj.ExecuteDataset(transaction, CommandType.Text, sSql);

                    // The insert runs only when the lookup, made inside the same transaction,
                    // found no FinPeriod row for these exact dates, so repeating the call does not
                    // add a second row.
                    if (ds.Tables[0].Rows.Count == 0 || ds.Tables[0] == null)
                    {
                        dObj.ExecuteNonQuery(transaction, CommandType.Text, insertStr);
                    }
                    transaction.Commit();
                    return true;
                }
            }
            catch (Exception exp)
            {
                // Rethrown as a plain Exception whose message holds the full text of the original,
                // stack trace included; the original is not kept as the inner exception.
                throw new Exception(exp.ToString());
            }
        }
        /// <summary>
        /// Writes the id into softwareid on every Company row, since the statement has no WHERE
        /// clause.
        /// </summary>
        public void updateSoftwareID(string softwareID)
        {

            string strSql = "UPDATE company set softwareid ='" + EscapeSql(softwareID) + "'";
            DataBase dObj = new DataBase(_loginModel);
            using (IDbConnection myConnection = dObj.GetConnection())
                dObj.ExecuteNonQuery(myConnection, CommandType.Text, strSql);
        }

        /// <summary>
        /// condiString is appended after R = 0 AND as raw SQL, so it must be a complete predicate
        /// such as T = 0. Rows come back sorted by CompanyName.
        /// </summary>
        public DataSet getCompanyListByCondi(string condiString)
        {
            DataBase dObj = new DataBase(_loginModel);
            string sql = "SELECT  CompanyId,"
                            + "ActivePhid, "
                            + "CompanyName, "
                            + "AddLockDt, "
                            + "EditLockDt,"
                            + "T"
                            + "  FROM Company " + Settings.dbNoLockString + " WHERE "
                            + "R = 0 AND " + condiString + " ORDER BY "
                            + "CompanyName";
            DataSet ds;
            using (IDbConnection myConnection = dObj.GetConnection())
            {
                ds = dObj.ExecuteDataset(myConnection, CommandType.Text, sql);
            }
            return ds;
        }

        /// <summary>
        /// Reads the first row of getCompanyInfo and fills the two out values with trimmed text. As
        /// a side effect, it also stores the trimmed company name in Settings.companyInfo.
        /// </summary>
        public void setAppCustID(out string cloudAppID, out string cloudAisCustID)
        {

            DataSet ds = getCompanyInfo();
            cloudAppID = ds.Tables[0].Rows[0]["SoftwareId"].ToString().Trim();
            cloudAisCustID = ds.Tables[0].Rows[0]["AisCustomerId"].ToString().Trim();
            Settings.companyInfo.companyName = ds.Tables[0].Rows[0]["CompanyName"].ToString().Trim();
            return;
        }

        /// <summary>
        /// filterCondiString is appended as raw SQL after the R/T filter, and the scalar result is
        /// cast straight to string.
        /// </summary>
        public string getMajorVer(string filterCondiString)
        {
            string strSql = "SELECT MajorVer" +
                            " FROM Company " + Settings.dbNoLockString +
                            " WHERE R = 0 AND T = 0 " +
                            " AND " + filterCondiString;

            DataBase dObj = new DataBase(_loginModel);
            string dt;
            using (IDbConnection myConnection = dObj.GetConnection())
            {
                dt = (string)dObj.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            return dt;
        }
        /// <summary>
        /// Same shape as getMajorVer but reads ScriptVer; the filter string is again appended as
        /// raw SQL.
        /// </summary>
        public string getScriptVer(string filterCondiString)
        {
            string strSql = "SELECT ScriptVer" +
                            " FROM Company " + Settings.dbNoLockString +
                            " WHERE R = 0 AND T = 0 " +
                            " AND " + filterCondiString;

            DataBase dObj = new DataBase(_loginModel);
            string dt;
            using (IDbConnection myConnection = dObj.GetConnection())
            {
                dt = (string)dObj.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            return dt;
        }
        public string getSendTno()
        {
            return getSendTno(null);
        }
        /// <summary>
        /// When the argument is null, the method opens and closes its own connection. Otherwise it
        /// runs on the caller's connection and leaves that connection open for the caller to
        /// dispose.
        /// </summary>
        public string getSendTno(IDbConnection myconnection)
        {
            DataBase dObj = new DataBase(_loginModel);
            string strSql = "SELECT sendTno" +
                            " FROM Company " + Settings.dbNoLockString +
                            " WHERE R = 0 AND T = 0 ";

            string sendTNo;
            if (myconnection == null)
            {
                using (IDbConnection myConnection = dObj.GetConnection())
                {
                    sendTNo = dObj.ExecuteScalar(myConnection, CommandType.Text, strSql).ToString();
                }
            }
            else
            {
                sendTNo = dObj.ExecuteScalar(myconnection, CommandType.Text, strSql).ToString();
            }
            dObj = null;
            return sendTNo;
        }

        /// <summary>
        /// Returns an empty string when the scalar is null, otherwise its text.
        /// </summary>
        public string getVersionDt()
        {
            string strSql = "SELECT VersionDt" +
                            " FROM Company " + Settings.dbNoLockString +
                            " WHERE R = 0 AND T = 0";

            object versionDt;
            DataBase dObj = new DataBase(_loginModel);
            using (IDbConnection myConnection = dObj.GetConnection())
            {
                versionDt = dObj.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            return versionDt == null ? string.Empty : versionDt.ToString();
        }
        /// <summary>
        /// Same pattern as getVersionDt but for OldVersionDt.
        /// </summary>
        public string getOldVersionDt()
        {
            string strSql = "SELECT OldVersionDt" +
                            " FROM Company " + Settings.dbNoLockString +
                            " WHERE R = 0 AND T = 0";

            object versionDt;
            DataBase dObj = new DataBase(_loginModel);
            using (IDbConnection myConnection = dObj.GetConnection())
            {
                versionDt = dObj.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            return versionDt == null ? string.Empty : versionDt.ToString();
        }
        /// <summary>
        /// A non-empty connection string builds a DataBase against that database with the default
        /// provider name. A null or empty string falls back to the login's own connection.
        /// </summary>
        public string getLastSendTNo(string strConnection)
        {
            DataBase dObj;
            //check str connection is not null
            if (!(strConnection == null) && !(strConnection == String.Empty))
            {
                dObj = new DataBase(DataBase.getDefaultProviderName(), strConnection, _loginModel);
            }
            else
            {
                dObj = new DataBase(_loginModel);//create dbobject with active connection
            }

            string strsql = "SELECT MAX(LastSendTNo)" +
                             " FROM Company WHERE R =" + " 0 AND" + " T = 0";

            object obLastSendTNo;
            using (IDbConnection myConnection = dObj.GetConnection())
            {
                obLastSendTNo = dObj.ExecuteScalar(myConnection, CommandType.Text, strsql);
            }
            // Both null and DBNull map to an empty string; MAX over no matching rows yields SQL
            // NULL.
            return obLastSendTNo != DBNull.Value && obLastSendTNo != null ? obLastSendTNo.ToString() : string.Empty;
        }

        public String getActivePhID()
        {
            string strSql = "SELECT ActivePhID" +
                            " FROM Company " + Settings.dbNoLockString +
                            " WHERE R = 0 AND T = 0";

            DataBase dObj = new DataBase(_loginModel);
            string phID;
            using (IDbConnection myConnection = dObj.GetConnection())
            {
                phID = (string)dObj.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            return phID;
        }

        /// <summary>
        /// Takes the newest edt from logmast for the active PHID and returns it reformatted by
        /// Utility.setDMYdtFormat, or an empty string when there is none.
        /// </summary>
        public String getLastEntryDt()
        {
            string strSql = "SELECT TOP 1 edt from logmast  WHERE locId ='" + EscapeSql(Settings.companyInfo.ActivePHID) + "' order by edt desc";


            DataBase dObj = new DataBase(_loginModel);
            object EntryDt;
            using (IDbConnection myConnection = dObj.GetConnection())
            {
                EntryDt = dObj.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }

            return EntryDt != null && EntryDt != DBNull.Value ? Utility.setDMYdtFormat(EntryDt.ToString()) : String.Empty;
        }

        /// <summary>
        /// UserLmt is parsed with int.Parse, so a null result or non-integer text throws instead of
        /// returning a default.
        /// </summary>
        public int getUserLmt()
        {
            String strSql = "SELECT UserLmt FROM Company"
                             + " WHERE R = 0 AND T =0";
            DataBase dBobj = new DataBase(_loginModel);
            object OUsers;
            using (IDbConnection myConnection = dBobj.GetConnection())
            {
                OUsers = dBobj.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }

            return int.Parse(OUsers.ToString());
        }
        /// <summary>
        /// Returns LastEdt for one LocSec row, or an empty string when the scalar is null.
        /// </summary>
        public String getLastEdtByLocSecID(string StrLocSEcID)
        {
            string strsql = "SELECT LastEdt FROM LocSec " + Settings.dbNoLockString +
                            " WHERE R = 0 AND T = 0 and "
                            + "LocSecID = '" + EscapeSql(StrLocSEcID) + "'";

            DataBase dBobj = new DataBase(_loginModel);
            Object objLastEdt;
            using (IDbConnection myConnection = dBobj.GetConnection())
            {
                objLastEdt = dBobj.ExecuteScalar(myConnection, CommandType.Text, strsql);
            }
            return objLastEdt == null ? string.Empty : objLastEdt.ToString();
        }
        /// <summary>
        /// Returns the latest LastEdt in Trig_curAC for the location and start year, where StartYr
        /// is compared as a quoted string literal.
        /// </summary>
        public String getTransactionLastEdtByLocSecID(string StrLocSecID, string StartYr)
        {
            string strsql = "SELECT max(LastEdt) as LastEDT FROM Trig_curAC " + Settings.dbNoLockString
                             + " WHERE LocID = '" + EscapeSql(StrLocSecID) + "' and  YearStartYr = '" + EscapeSql(StartYr) + "'";

            DataBase dBobj = new DataBase(_loginModel);
            Object objLastEdt;
            using (IDbConnection myConnection = dBobj.GetConnection())
            {
                objLastEdt = dBobj.ExecuteScalar(myConnection, CommandType.Text, strsql);
            }
            return objLastEdt == null ? string.Empty : objLastEdt.ToString();
        }

        public string getMAC_Address()
        {
            string strSql = "SELECT AuthorisedPC" +
                            " FROM Company" +
                            " WHERE R = 0 AND T = 0";

            string dt;
            DataBase dObj = new DataBase(_loginModel);
            using (IDbConnection myConnection = dObj.GetConnection())
            {
                dt = (string)dObj.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            return dt;
        }

        /// <summary>
        /// Lists locations whose voucher entries are newer than their ywise entries for the
        /// matching year. strLocIDliststring is placed as given between quotes inside IN (...), so
        /// several ids must be passed joined as A','B. The column aliased CuEdt holds the smallest
        /// CurAcYr, a year number rather than an entry time.
        /// </summary>
        public DataSet getPLTransfer(string strLocIDliststring)
        {
            // Voucher dates are grouped into April-start years labelled by the calendar year each
            // one ends in: February 2024 gives 2023+1 = 2024, and May 2024 gives 2024+1 = 2025.
            // Each group joins the ywise rows of the same calendar year. A location is kept when
            // no ywise row matched or when its latest ywise edt is older than its latest voucher
            // edt.
            string strSql = "   select ISNULL(yr.locid,cu.locid) as LocSecId, min(yr.YrEdt) as YrEDt,min(cu.CurAcYr)  as CuEdt " +

                            " from " +

                            " ( SELECT LOCID" +
                                  ",(CASE WHEN MONTH(DT) < 4 THEN YEAR(DT) - 1 ELSE YEAR(DT) END)+1 AS CurAcYr" +
                                  ",max(edt) as CuEdt" +
                            "  from voucher " + Settings.dbNoLockString + " where"
                            + "  Locid in ('" + strLocIDliststring + "')"
                            + " group by locid,(CASE WHEN MONTH(DT) < 4 THEN YEAR(DT) - 1 ELSE YEAR(DT) END)" +
                            "  ) as Cu" +

                            "   left " +

                            " join " +

                            "  (  select" +
                                 " locid, year(dt) as YWiseYr,MAX(edt) as YrEdt from ywise " + Settings.dbNoLockString + " where "
                                 + " LocID in('" + strLocIDliststring + "') group by locid, year(dt)" +

                            " ) as yr" +

                            "  on cu.LocId = yr.locid" +
                            "  and   cu.CurAcYr = yr.YWiseYr" +

                            " where  yr.YrEdt is null or yr.YrEdt < cu.CuEdt " +

                            "   group by ISNULL(yr.locid,cu.locid)" +
                            "    order by  ISNULL(yr.locid,cu.locid)  ";
            DataBase dBobj = new DataBase(_loginModel);
            DataSet ds;
            using (IDbConnection myConnection = dBobj.GetConnection())
            {
                ds = dBobj.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
            return ds;
        }

        public string getSupportTeamId()
        {
            string strSQL = "SELECT SupportTeamId FROM Company " + Settings.dbNoLockString + " WHERE R = 0 AND T = 0";
            DataBase dObj = new DataBase(_loginModel);

            object OSupportTeamId;
            using (IDbConnection myConnection = dObj.GetConnection())
            {
                OSupportTeamId = dObj.ExecuteScalar(myConnection, CommandType.Text, strSQL);
            }
            // Falls back to "1" when the query returns null.
            return OSupportTeamId == null ? "1" : OSupportTeamId.ToString();
        }

        /// <summary>
        /// verType 2 updates RptVersionDt and any other value updates DLLVersionDt, on every
        /// Company row. Errors are not thrown but returned as ERR_ plus the message; success
        /// returns OK.
        /// </summary>
        public string updateCompanyMinorVerDt(string minorVerDt, int verType)
        {
            try
            {
                string strsql = "Update Company set DLLVersionDt='" + EscapeSql(minorVerDt) + "'";
                if (verType == 2)
                    strsql = "Update Company set RptVersionDt='" + EscapeSql(minorVerDt) + "'";

                DataBase dBobj = new DataBase(_loginModel);
                using (IDbConnection myConnection = dBobj.GetConnection())
                {
                    dBobj.ExecuteNonQuery(myConnection, CommandType.Text, strsql);
                }
            }
            catch (Exception exp)
            {
                return "ERR_" + exp.Message;
            }
            return "OK";
        }
        /// <summary>
        /// Returns companyid and the two moratorium date columns for the Company rows with r = 0
        /// and t = 0.
        /// </summary>
        public DataSet getLoanMoratariumDateList()
        {
            string strSql = "select companyid,LnMrtFdt,lnMrttdt from Company where r = 0 and t = 0";
            DataBase dBobj = new DataBase(_loginModel);
            DataSet ds;
            using (IDbConnection myConnection = dBobj.GetConnection())
            {
                ds = dBobj.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns every LogMast column for the rows whose FactTableId matches.
        /// </summary>
        public DataSet getLogMastDetByFactTableId(string factTableId)
        {
            string strSql = "select * from LogMast where FactTableId='" + EscapeSql(factTableId) + "'";
            DataBase dBobj = new DataBase(_loginModel);
            DataSet ds;
            using (IDbConnection myConnection = dBobj.GetConnection())
            {
                ds = dBobj.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Parsed with int.Parse like getUserLmt, so a null result or non-integer text throws.
        /// </summary>
        public int getADDOn()
        {
            String strSql = "SELECT ADDOn FROM Company"
                             + " WHERE R = 0 AND T =0";
            DataBase dBobj = new DataBase(_loginModel);
            object OADDon;
            using (IDbConnection myConnection = dBobj.GetConnection())
            {
                OADDon = dBobj.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }

            return int.Parse(OADDon.ToString());
        }
    }
}
