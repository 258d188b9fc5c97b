/*
 * Wraps SQL Server access plus a few host and web lookups for the data layer. Most methods build
 * SQL text, passing string values through escapeSqlValue, create a new DataBase from a LoginModel
 * (the instance's _loginModel, or one passed to a static method), run the text with ExecuteScalar,
 * ExecuteDataset or ExecuteNonQuery, and turn a null or DBNull result into a default. Device
 * identity comes from GetMAC_AddressByHostName, which resolves a host, asks Windows ARP for the
 * adapter address and falls back to the baseboard serial read through WMI. The version-sync
 * methods join that address with a customer id taken from the connection string or from CompanyDB
 * to find one AuthDevice row. Other methods send GET requests to paths under licensingURL and
 * return the response body, and two static builders turn a DataTable schema into MERGE or SELECT
 * text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System.Management;
using System.Data.SqlClient;
using Common;
using Common.Model;
using Newtonsoft.Json;
using System.Diagnostics;
using System.Web;

namespace DataAccess
{
    /// <summary>
    /// Instance methods use the LoginModel given to the constructor. Static methods take a
    /// LoginModel on each call, and a few instance methods do as well. Every database call builds
    /// its own DataBase, so no connection is shared between calls.
    /// </summary>
    public class DALHelper
    {
        /// <summary>
        /// Set once by the constructor. Each instance method that omits a LoginModel argument
        /// builds a fresh DataBase from this value.
        /// </summary>
        LoginModel _loginModel { get; set; }
        /// <summary>
        /// Read once per type from the LicensingURL app setting, with a built-in default when the
        /// key is absent. Every web call appends a relative path directly, so the value must end
        /// with a slash.
        /// </summary>
        static string licensingURL = ConfigurationManager.AppSettings["LicensingURL"] ?? "http://licensing.example/";
        public DALHelper(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Win32 ARP lookup. It takes the destination IPv4 address as an Int32 in network byte
        /// order and fills pMacAddr with the physical address, writing the byte count into
        /// PhyAddrLen. A return of 0 means success.
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        static extern int SendARP(Int32 DestIP, Int32 SrcIP, byte[] pMacAddr, ref uint PhyAddrLen);

        /// <summary>
        /// Doubles each single quote so the value can sit inside a single-quoted SQL literal. For
        /// example, it's becomes it''s. Null stays null, and string concatenation renders that as
        /// nothing, so the literal becomes ''.
        /// </summary>
        private static string escapeSqlValue(object value)
        {
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        public static String getMargeStatementUsingTable(DataTable table)
        {
            StringBuilder HeadCmdString = new StringBuilder();
            // The key column is always the table name followed by ID. It must be writable, because
            // the ON clause compares it against the source list and that list carries only
            // writable columns.
            String tablePK = table.TableName + "ID";
            HeadCmdString.Append("MERGE ");
            HeadCmdString.Append(table.TableName + " ");
            HeadCmdString.Append(" as target USING (VALUES (");
            foreach (DataColumn c in table.Columns)
            {
                if (c.ReadOnly)
                {
                    continue;
                }
                HeadCmdString.Append("@" + c.ColumnName + ",");
            }
            // Drops the trailing comma after each list. This needs at least one writable column;
            // otherwise the character removed is the opening parenthesis.
            HeadCmdString.Remove(HeadCmdString.Length - 1, 1);
            HeadCmdString.Append(")) as source (");
            foreach (DataColumn c in table.Columns)
            {
                if (c.ReadOnly)
                {
                    continue;
                }
                HeadCmdString.Append(c.ColumnName + ",");
            }
            HeadCmdString.Remove(HeadCmdString.Length - 1, 1);
            // Matching is on the key column alone. The UPDATE SET that follows also assigns the
            // key column to itself.
            HeadCmdString.Append(") ON target." + tablePK + " = source." + tablePK + "   WHEN MATCHED  THEN UPDATE SET ");
            foreach (DataColumn c in table.Columns)
            {
                if (c.ReadOnly)
                {
                    continue;
                }
                HeadCmdString.Append(" target." + c.ColumnName + "= source." + c.ColumnName + ",");
            }
            HeadCmdString.Remove(HeadCmdString.Length - 1, 1);
            HeadCmdString.Append(" WHEN NOT MATCHED THEN INSERT(");
            foreach (DataColumn c in table.Columns)
            {
                if (c.ReadOnly)
                {
                    continue;
                }
                HeadCmdString.Append(c.ColumnName + ",");
            }
            HeadCmdString.Remove(HeadCmdString.Length - 1, 1);
            HeadCmdString.Append(") VALUES (");
            foreach (DataColumn c in table.Columns)
            {
                if (c.ReadOnly)
                {
                    continue;
                }
                HeadCmdString.Append(" source." + c.ColumnName + ",");
            }
            HeadCmdString.Remove(HeadCmdString.Length - 1, 1);
            HeadCmdString.Append(");");
            return HeadCmdString.ToString();
        }

        /// <summary>
        /// Returns a query that lists the writable columns with a where 1=2 clause. That clause is
        /// never true, so the query yields no rows but still carries the schema. For table Item
        /// with writable ItemID and Name, the text is select ItemID,Name from Item where 1=2.
        /// </summary>
        public static String getselectStatementUsingTable(DataTable table)
        {
            String tempCols = string.Empty;
            foreach (DataColumn c in table.Columns)
            {
                if (c.ReadOnly)
                {
                    continue;
                }
                tempCols = tempCols + c.ColumnName.ToString() + ",";
            }
            // When every column is read-only, tempCols is empty and Remove(-1, 1) throws
            // ArgumentOutOfRangeException.
            tempCols = tempCols.Remove(tempCols.Length - 1, 1);
            String selectCmd = "select " + tempCols + " from " + table.TableName.ToString() + " where 1=2";
            return selectCmd;
        }

        /// <summary>
        /// Runs arbitrary command text and returns every result set. This method uses the
        /// loginModel argument, not the instance's _loginModel.
        /// </summary>
        public DataSet excuteAnySqlCommandString(String cmdString, LoginModel loginModel)
        {
            DataSet returnDS;

            DataBase dataBase = new DataBase(loginModel);
            using (IDbConnection cnn = dataBase.GetConnection())
            {
                returnDS = dataBase.ExecuteDataset(cnn, CommandType.Text, cmdString);
            }    
            return returnDS;
        }

        /// <summary>
        /// Runs arbitrary non-query text through the instance's _loginModel, and the result is
        /// discarded.
        /// </summary>
        public void excuteAnyNonQuerySqlCommandString(String cmdNonQueryString)
        {

            DataBase dataBase = new DataBase(_loginModel);

            using (IDbConnection cnn = dataBase.GetConnection())
            {
                dataBase.ExecuteNonQuery(cnn, CommandType.Text, cmdNonQueryString);
            }
        }

        /// <summary>
        /// Opens a connection only to learn the current database name, then looks up that
        /// database's last full backup.
        /// </summary>
        public String getLastBackUpDate()
        {
            DataBase dataBase = new DataBase(_loginModel);
            // Only the Database property is read from this connection before the overload builds
            // its own.
            IDbConnection cnn = dataBase.GetConnection();
            return getLastBackUpDate(cnn.Database);
        }

        /// <summary>
        /// Reads msdb backup history for full database backups (type D). It returns the newest
        /// finish time as text, or an empty string when the database has no full backup on record.
        /// </summary>
        public String getLastBackUpDate(String dbName)
        {
            String cmdString = "SELECT top 1 backup_finish_date  AS backup_finish_date " +
                                " FROM  msdb.dbo.backupset where type = 'D' ";

            Object oBackUpDt;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection cnn = dataBase.GetConnection())
            {
                // The database name goes into a quoted literal, so it is escaped here.
                cmdString += " AND database_name = '" + escapeSqlValue(dbName) + "'";
                cmdString += " order by backup_finish_date desc";
                oBackUpDt = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
            }
            // ToString formats the DateTime with the current culture, so callers parsing this text
            // must use the same culture.
            return (oBackUpDt == null || oBackUpDt == DBNull.Value) ? string.Empty : oBackUpDt.ToString();
        }

        /// <summary>
        /// Same pattern as getLastBackUpDate, applied to the current database's transaction log
        /// backups.
        /// </summary>
        public String getLastBackUpLogDate()
        {
            DataBase dataBase = new DataBase(_loginModel);
            IDbConnection cnn = dataBase.GetConnection();
            return getLastBackUpLogDate(cnn.Database);
        }

        /// <summary>
        /// Same query as getLastBackUpDate(string), but filtered to log backups (type L). The
        /// result is empty when no log backup is recorded.
        /// </summary>
        public String getLastBackUpLogDate(String dbName)
        {
            String cmdString = "SELECT top 1 backup_finish_date  AS backup_finish_date " +
                                " FROM  msdb.dbo.backupset  where type = 'L' ";

            Object oBackUpDt;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection cnn = dataBase.GetConnection())
            {
                cmdString += " AND database_name = '" + escapeSqlValue(dbName) + "'";
                cmdString += " order by backup_finish_date desc";
                oBackUpDt = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
            }
            return (oBackUpDt == null || oBackUpDt == DBNull.Value) ? string.Empty : oBackUpDt.ToString();
        }

        /// <summary>
        /// Returns true without querying the server.
        /// </summary>
        public Boolean isDbEnable_Broker()
        {
            return true;
        }

        /// <summary>
        /// Checks the companion database whose name is the current database name plus _P. For
        /// example, Shop becomes Shop_P.
        /// </summary>
        public String getPhotoDataBaseStatus()
        {
            DataBase dataBase = new DataBase(_loginModel);
            string dbName = dataBase.getDataBaseName();
            dbName += "_P";
            return getDataBaseStatus(dbName);
        }
        public String getDataBaseStatus()
        {
            DataBase dataBase = new DataBase(_loginModel);
            string dbName = dataBase.getDataBaseName();
            return getDataBaseStatus(dbName);
        }
        /// <summary>
        /// DATABASEPROPERTYEX returns values such as ONLINE, OFFLINE or RESTORING. It returns NULL
        /// for a name the server cannot resolve, and this method maps that NULL, like an empty
        /// result, to ONLINE.
        /// </summary>
        public String getDataBaseStatus(string dbName)
        {
            Object oStatus = null;
            try
            {
                DataBase dataBase = new DataBase(_loginModel);
                String cmdString = "SELECT databasepropertyex('" + escapeSqlValue(dbName) + "', 'STATUS')";
                using (IDbConnection cnn = dataBase.GetConnection())
                {
                    oStatus = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
                }
            }
            catch (Exception ex)
            {
                // The catch only rethrows, so query errors reach the caller.
                throw ex;
            }
            return (oStatus == null || oStatus == DBNull.Value) ? "ONLINE" : oStatus.ToString();
        }
        /// <summary>
        /// sys.master_files stores size in 8 KB pages, so size*8/1024 gives whole megabytes per
        /// file before SUM adds them. A log of 12800 pages gives 102400 KB, which is 100 MB. With
        /// no log file rows, SUM yields NULL and the method returns None..
        /// </summary>
        public String getDataBaseLogSize(string dbName)
        {
            Object oSize = null;
            try
            {
                DataBase dataBase = new DataBase(_loginModel);
                String cmdString = "SELECT SUM((size*8)/1024) as LogSize " +
                    "FROM sys.master_files WHERE DB_NAME(database_id) = '" + escapeSqlValue(dbName) + "' AND type_desc = 'log'";
                using (IDbConnection cnn = dataBase.GetConnection())
                {
                    oSize = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return (oSize == null || oSize == DBNull.Value) ? "None.." : oSize.ToString();
        }
        /// <summary>
        /// Same calculation as getDataBaseSize's log counterpart, restricted to data files (type
        /// 0). The initial 0.00 is always replaced by the scalar result once the query runs.
        /// </summary>
        public Double getDataBaseSize(string dbName)
        {
            Object oSize = "0.00";
            try
            {
                DataBase dataBase = new DataBase(_loginModel);
                String cmdString = "SELECT SUM((size*8)/1024) as DBSize " +
                    "FROM sys.master_files WHERE DB_NAME(database_id) = '" + escapeSqlValue(dbName) + "' AND type = 0";
                using (IDbConnection cnn = dataBase.GetConnection())
                {
                    oSize = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // When no data file matches, SUM yields DBNull, whose text is empty. Double.Parse then
            // throws FormatException. Parsing also follows the current culture.
            return Double.Parse(oSize.ToString());
        }
        /// <summary>
        /// Keeps only the first five characters of the server's product version string. Those cover
        /// the major version and the start of the minor part, including separators.
        /// </summary>
        public String getSQLServerVersion()
        {
            Object oSQLServerVersion = null;
            try
            {
                DataBase dataBase = new DataBase(_loginModel);
                String cmdString = "select left(cast(serverproperty('productversion') as varchar), 5)";
                using (IDbConnection cnn = dataBase.GetConnection())
                {
                    oSQLServerVersion = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return (oSQLServerVersion == null || oSQLServerVersion == DBNull.Value) ? string.Empty : oSQLServerVersion.ToString();
        }
        /// <summary>
        /// Returns the server edition text, or an empty string when the property comes back null.
        /// </summary>
        public String getSQLServerEdition()
        {
            Object oSQLServerEdition = null;
            try
            {
                DataBase dataBase = new DataBase(_loginModel);
                String cmdString = "select serverproperty('edition')";
                using (IDbConnection cnn = dataBase.GetConnection())
                {
                    oSQLServerEdition = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return (oSQLServerEdition == null || oSQLServerEdition == DBNull.Value) ? string.Empty : oSQLServerEdition.ToString();
        }
        /// <summary>
        /// Runs a physical-only consistency check of the named database through getDBCCStatus and
        /// returns that method's status text.
        /// </summary>
        public String getDBCC_CheckDB(string dbName)
        {
            String dbccCmd = "DBCC CHECKDB ('" + escapeSqlValue(dbName) + "') with Physical_only";
            return getDBCCStatus(dbccCmd);
        }
        /// <summary>
        /// The USE switches context in the same batch before the DBCC runs. Closing brackets are
        /// doubled for bracket quoting, so a]b becomes [a]]b].
        /// </summary>
        public String getDBCC_FREEPROCCACHE(string dbName)
        {
            String dbccCmd = "USE [" + (dbName ?? string.Empty).Replace("]", "]]") + "] DBCC FREEPROCCACHE";
            return getDBCCStatus(dbccCmd);
        }
        /// <summary>
        /// Same bracket quoting as the FREEPROCCACHE variant, followed by DBCC DROPCLEANBUFFERS.
        /// </summary>
        public String getDBCC_DROPCLEANBUFFERS(string dbName)
        {
            String dbccCmd = "USE [" + (dbName ?? string.Empty).Replace("]", "]]") + "] DBCC DROPCLEANBUFFERS";
            return getDBCCStatus(dbccCmd);
        }

        /// <summary>
        /// Executes DBCC text directly on a SqlConnection and reports the outcome as text.
        /// ExecuteNonQuery returns -1 for statements that are not INSERT, UPDATE or DELETE, and
        /// this method treats that value as success. Any other count gives Execution error..!. An
        /// exception, including a failed cast when the connection is not a SqlConnection, returns
        /// the exception message instead of throwing.
        /// </summary>
        private String getDBCCStatus(string dbccCmd)
        {
            Object oStatus = null;
            try
            {
                DataBase dataBase = new DataBase(_loginModel);

                IDbConnection cnn = dataBase.GetConnection();
                using (SqlConnection cnr = (SqlConnection)cnn)
                {
                    SqlCommand cmd = new SqlCommand(dbccCmd, cnr);
                    SqlParameter retvalPrm = new SqlParameter();

                    retvalPrm.Direction = ParameterDirection.ReturnValue;
                    cmd.Parameters.Add(retvalPrm);

                    int result = cmd.ExecuteNonQuery();
                    if (result == -1)
                    {
                        return "Execution successfully completed";
                    }
                    else
                    {
                        oStatus = "Execution error..!";
                    }
                }
            }
            catch (Exception ex)
            {
                oStatus = ex.Message;
            }
            return (oStatus == null) ? string.Empty : oStatus.ToString();
        }

        /// <summary>
        /// Reads the status column for one ScheduleMast id.
        /// </summary>
        public String getScheduleStatus(String strApp)
        {
            Object oStatus = null;
            try
            {
                DataBase dataBase = new DataBase(_loginModel);
                String cmdString = "SELECT status FROM ScheduleMast WHERE ScheduleMastId='" + escapeSqlValue(strApp) + "'";
                using (IDbConnection cnn = dataBase.GetConnection())
                {
                    oStatus = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // When no row matches, oStatus is null and ToString throws NullReferenceException, so
            // the row must exist.
            return oStatus.ToString();
        }

        /// <summary>
        /// Reads LastExDt from SMSMast by SMSMastId. As in getScheduleStatus, the row must exist or
        /// the final ToString throws.
        /// </summary>
        public String getLastScheduleRunDt(String strApp)
        {
            Object oStatus = null;
            try
            {
                DataBase dataBase = new DataBase(_loginModel);
                String cmdString = "SELECT LastExDt FROM SMSMast WHERE SMSMastId='" + escapeSqlValue(strApp) + "'";
                using (IDbConnection cnn = dataBase.GetConnection())
                {
                    oStatus = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return oStatus.ToString();
        }

        /// <summary>
        /// Aggregates BINARY_CHECKSUM over every column of every row into a single value for quick
        /// change detection. An empty table aggregates to NULL and returns 0. tableName is inserted
        /// without quoting or escaping, so it must be a plain table name.
        /// </summary>
        public decimal getCheckSumOfTable(String tableName)
        {
            String cmdString = "SELECT CHECKSUM_AGG(BINARY_CHECKSUM(*)) FROM " + tableName;
            Object oCheckSUm;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection cnn = dataBase.GetConnection())
            {
                oCheckSUm = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
            }
            return (oCheckSUm == null || oCheckSUm == DBNull.Value) ? 0 : decimal.Parse(oCheckSUm.ToString());
        }

        /// <summary>
        /// Returns the restore history of one database, newest first. restore_type D is labelled
        /// FULL and every other type is labelled TRAN.
        /// </summary>
        public DataSet getDbRestoreStatus(string strDB)
        {
            DataSet dsStatus = new DataSet();
            try
            {
                DataBase dataBase = new DataBase(_loginModel);

                String cmdString = " select destination_database_name, Restore_date, case restore_type when 'D' then 'FULL' " +
                                   " else 'TRAN' end as RestoreType, recovery " +
                                   " from  msdb.dbo.restorehistory  " +
                                   " where destination_database_name = '" + escapeSqlValue(strDB) + "'  order by restore_date desc ";
                using (IDbConnection cnn = dataBase.GetConnection())
                {
                    dsStatus = dataBase.ExecuteDataset(cnn, CommandType.Text, cmdString);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return dsStatus;
        }

        /// <summary>
        /// Returns the latest tdt among syncmast rows where r and t are both 0. filterCondtion is
        /// appended after and as raw SQL, so it must be a complete predicate such as BranchId='B1'.
        /// The result is empty when nothing matches.
        /// </summary>
        public String getLastSyncDate(String filterCondtion)
        {
            Object oLastSyncDt;
            DataBase dataBase = new DataBase(_loginModel);
            String cmdString = "select max(tdt) from syncmast where r=0  and t=0  and " + filterCondtion;
            using (IDbConnection cnn = dataBase.GetConnection())
            {
                oLastSyncDt = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
            }
            return (oLastSyncDt == DBNull.Value || oLastSyncDt == null) ? string.Empty : oLastSyncDt.ToString();
        }

        /// <summary>
        /// Runs caller-built scalar SQL and returns its first value as text, or an empty string.
        /// getPrevDisplayId has the same body; the direction depends entirely on the query passed
        /// in.
        /// </summary>
        public static String getNextDisplayId(string strCmdString, LoginModel loginModel)
        {
            Object displayID;
            DataBase dataBase = new DataBase(loginModel);
            using (IDbConnection cnn = dataBase.GetConnection())
            {
                displayID = dataBase.ExecuteScalar(cnn, CommandType.Text, strCmdString);
            }

            return (displayID == DBNull.Value || displayID == null) ? string.Empty : displayID.ToString();
        }

        /// <summary>
        /// Identical to getNextDisplayId. The caller's query decides which id comes back.
        /// </summary>
        public static String getPrevDisplayId(string strCmdString, LoginModel loginModel)
        {
            Object displayID;
            DataBase dataBase = new DataBase(loginModel);
            using (IDbConnection cnn = dataBase.GetConnection())
            {
                displayID = dataBase.ExecuteScalar(cnn, CommandType.Text, strCmdString);
            }

            return (displayID == DBNull.Value || displayID == null) ? string.Empty : displayID.ToString();
        }

        /// <summary>
        /// Appends a comma and the given address to AuthorisedPC in every COMPANY row, because the
        /// statement has no where clause. With the default null handling, a NULL AuthorisedPC stays
        /// NULL after concatenation. The method returns false on any exception.
        /// </summary>
        public Boolean updateMACAddressListToCompany(string strMACAddress)
        {
            try
            {
                String strCmd = "UPDATE COMPANY SET AuthorisedPC=AuthorisedPC +','+'" + escapeSqlValue(strMACAddress) + "'";
                DataBase database = new DataBase(_loginModel);
                using (IDbConnection cnn = database.GetConnection())
                {
                    database.ExecuteNonQuery(cnn, CommandType.Text, strCmd);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Writes the same path into both charValue and AnyValue of one configmast row.
        /// getDataSendFilePath reads charValue back.
        /// </summary>
        public static bool updateDataSendFilePath(string strfilePath, LoginModel loginModel)
        {

            try
            {
                String strCmd = "UPDATE configmast SET charValue='" + escapeSqlValue(strfilePath) + "', AnyValue = '" + escapeSqlValue(strfilePath) + "' where configmastid = '#CM763'";
                DataBase database = new DataBase(loginModel);
                using (IDbConnection cnn = database.GetConnection())
                {
                    database.ExecuteNonQuery(cnn, CommandType.Text, strCmd);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Returns charValue from the same config row, or an empty string when the row or value is
        /// missing.
        /// </summary>
        public static string getDataSendFilePath(LoginModel loginModel)
        {
            string cmdString = "Select charValue from ConfigMast where configmastid = '#CM763'";
            DataBase dataBase = new DataBase(loginModel);
            Object filePath;
            using (IDbConnection cnn = dataBase.GetConnection())
            {
                filePath = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
            }

            return (filePath != null && filePath != DBNull.Value) ? filePath.ToString() : string.Empty;
        }

        /// <summary>
        /// Resolves the host and calls SendARP for each IPv4 address. Each hit is formatted as
        /// twelve uppercase hex digits with no separators, so 00-1a-2b-3c-4d-5e becomes
        /// 001A2B3C4D5E. When several IPv4 addresses exist, the last one processed wins. A null
        /// host name, an exception or an empty result falls back to the baseboard serial.
        /// </summary>
        public static string GetMAC_AddressByHostName(string strHostName)
        {
            string MAC = string.Empty;
            try
            {
                if (strHostName != null)
                {
                    IPHostEntry host = Dns.GetHostEntry(strHostName);
                    if (host.AddressList.Length == 0)
                    {

                    }
                    byte[] pMacAddr = new byte[6];
                    uint iPhyAddrLen = (uint)pMacAddr.Length;

                    for (int addr = 0; addr < host.AddressList.Length; addr++)
                    {
                        if (host.AddressList[addr].AddressFamily == AddressFamily.InterNetwork)
                        {
                            // GetAddressBytes returns network byte order. BitConverter reads those
                            // four bytes into an Int32 whose memory layout is the same, which is
                            // the form SendARP expects.
                            if (SendARP(BitConverter.ToInt32(host.AddressList[addr].GetAddressBytes(), 0), 0, pMacAddr, ref iPhyAddrLen) != 0)
                            {
                                MAC = getMotherBoardID();
                            }

                            StringBuilder str = new StringBuilder();
                            for (int i = 0; i < pMacAddr.Length; i++)
                            {
                                // x2 writes each byte as exactly two hex digits, so a 6-byte
                                // buffer always gives 12 characters.
                                str.AppendFormat("{0:x2}", pMacAddr[i]);
                            }
                            MAC = str.ToString().ToUpper();
                        }
                    }
                }
            }
            catch (Exception)
            {
                MAC = getMotherBoardID();
            }
            if (string.IsNullOrEmpty(MAC))
            {
                MAC = getMotherBoardID();
            }
            return MAC;
        }


        /// <summary>
        /// Same lookup as GetMAC_AddressByHostName, but collects one hex address per IPv4 entry,
        /// each prefixed by a comma. Substring(1) then removes the first comma, so two adapters
        /// give 001A2B3C4D5E,00AABBCCDDEE. A host with no addresses throws inside the try and
        /// returns the baseboard serial. A null host leaves MAC empty, so Substring throws and the
        /// same fallback applies.
        /// </summary>
        public static string GetMAC_AddressListByHostName(string strHostName)
        {
            string MAC = string.Empty;
            try
            {
                if (strHostName != null)
                {
                    IPHostEntry host = Dns.GetHostEntry(strHostName);
                    if (host.AddressList.Length == 0)
                        throw new Exception("Host Entry null [MAC Addess]");
                    byte[] pMacAddr = new byte[6];
                    uint iPhyAddrLen = (uint)pMacAddr.Length;

                    for (int addr = 0; addr < host.AddressList.Length; addr++)
                    {
                        if (host.AddressList[addr].AddressFamily == AddressFamily.InterNetwork)
                        {
                            // This call uses the IPAddress.Address property to get the Int32,
                            // rather than converting the address bytes.
                            if (SendARP((Int32)host.AddressList[addr].Address, 0, pMacAddr, ref iPhyAddrLen) != 0)
                            {
                                MAC = getMotherBoardID();
                            }

                            StringBuilder str = new StringBuilder();
                            for (int i = 0; i < pMacAddr.Length; i++)
                            {
                                str.AppendFormat("{0:x2}", pMacAddr[i]);
                            }
                            MAC = MAC + ","+ str.ToString().ToUpper();
                        }
                    }
                }
                MAC = MAC.Substring(1);
            }
            catch (Exception)
            {
                MAC = getMotherBoardID();
            }
            if (string.IsNullOrEmpty(MAC))
            {
                MAC = getMotherBoardID();
            }
            return MAC;
        }

        /// <summary>
        /// Queries WMI Win32_BaseBoard for SerialNumber. If several boards are returned, the last
        /// one wins. The result is NA when the query returns nothing or throws before any value is
        /// read.
        /// </summary>
        public static string getMotherBoardID()
        {
            string MAC = "NA";
            try
            {
                ManagementObjectSearcher moSearcher = new
                 ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard");
                ManagementObjectCollection moCollection = moSearcher.Get();

                foreach (ManagementObject mo in moCollection)
                {
                    // A null SerialNumber throws here. The catch then returns whatever value MAC
                    // already held.
                    MAC = mo["SerialNumber"].ToString();
                }
                return MAC;
            }
            catch (Exception)
            {
                return MAC;
            }
        }

        /// <summary>
        /// Sends a single ICMP echo with a 1000 ms timeout. It returns true only on a Success reply
        /// and false on any other status or exception.
        /// </summary>
        static bool IsHostAccessible(string hostNameOrAddress)
        {
            bool isAccessable;
            try
            {
                var pinger = new Ping();
                var reply = pinger.Send(hostNameOrAddress, 1000);
                isAccessable = (reply.Status == IPStatus.Success);
            }
            catch (Exception)
            {
                isAccessable = false;
            }
            return isAccessable;
        }

        /// <summary>
        /// Finds AuthDevice rows with an exact SysName and a MacId containing serverMACID. The
        /// containment match lets a comma-separated MacId list match any one of its members. Only
        /// quotes are escaped, so % or _ in the value act as LIKE wildcards.
        /// </summary>
        public static DataSet GetAuthorisedSettings(string sysName, string serverMACID, LoginModel loginModel)
        {
            DataSet returnDS = new DataSet();

            try
            {
                DataBase dataBase = new DataBase(loginModel);

                String cmdString = " select SysName, AppPath, IsAuthDevice from AuthDevice " +
                                    " where SysName = '" + escapeSqlValue(sysName) + "' and MacId  like '%" + escapeSqlValue(serverMACID) + "%'";
                using (IDbConnection cnn = dataBase.GetConnection())
                {
                    returnDS = dataBase.ExecuteDataset(cnn, CommandType.Text, cmdString);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnDS;
        }

        /// <summary>
        /// data must be JSON for a RegFormModel. Without an AuthDeviceID, rows are matched on
        /// customer, software, system name and MAC. With an id, the id lookup runs first; if it
        /// returns a table with zero rows, the field match runs on the same open connection and its
        /// result replaces the first one.
        /// </summary>
        public static DataSet GetAuthDeviceById(string data, LoginModel loginModel)
        {
            DataSet returnDS = new DataSet();
            try
            {
                RegFormModel regModel = JsonConvert.DeserializeObject<RegFormModel>(data);

                String cmdString = string.Empty;

                if (string.IsNullOrEmpty(regModel.AuthDeviceID))
                {
                    cmdString = " select * from AuthDevice WHERE R=0 and T=0 " +
                                    " and AisCustId ='" + escapeSqlValue(regModel.AisCustID) + "' " +
                                    " and SoftwareId='" + escapeSqlValue(regModel.SoftwareId) + "' " +
                                    " and SysName='" + escapeSqlValue(regModel.SysName) + "' " +
                                    " and MacId like '%" + escapeSqlValue(regModel.MACID) + "%'";
                }
                else
                {
                    cmdString = " select * from AuthDevice where R=0 and T=0 and AuthDeviceId ='" + escapeSqlValue(regModel.AuthDeviceID) + "'";
                }

                DataBase dataBase = new DataBase(loginModel);

                using (IDbConnection cnn = dataBase.GetConnection())
                {
                    returnDS = dataBase.ExecuteDataset(cnn, CommandType.Text, cmdString);
                    if (!string.IsNullOrEmpty(regModel.AuthDeviceID))
                    {
                        if (returnDS != null && returnDS.Tables.Count > 0 && returnDS.Tables[0].Rows.Count == 0)
                        {
                            cmdString = " select * from AuthDevice WHERE R=0 and T=0 " +
                                    " and AisCustId ='" + escapeSqlValue(regModel.AisCustID) + "' " +
                                    " and SoftwareId='" + escapeSqlValue(regModel.SoftwareId) + "' " +
                                    " and SysName='" + escapeSqlValue(regModel.SysName) + "' " +
                                    " and MacId like '%" + escapeSqlValue(regModel.MACID) + "%'";
                            returnDS = dataBase.ExecuteDataset(cnn, CommandType.Text, cmdString);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnDS;
        }

        /// <summary>
        /// Sets IsAuthDevice to 1 or 0 for one device. It returns OK even when no row matched, and
        /// ERR_ followed by the message when the update throws.
        /// </summary>
        public static String updateAuthDevice(String authDeviceID, Boolean isAuth, LoginModel loginModel)
        {
            String isAuthDevice = "0";
            if (isAuth)
            {
                isAuthDevice = "1";
            }
            try
            {
                DataBase dataBase = new DataBase(loginModel);
                String cmdString = " Update AuthDevice set IsAuthDevice='" + isAuthDevice + "' " +
                    " where AuthDeviceId = '" + escapeSqlValue(authDeviceID) + "'";
                using (IDbConnection cnn = dataBase.GetConnection())
                {
                    dataBase.ExecuteNonQuery(cnn, CommandType.Text, cmdString);
                }
            }
            catch (Exception ex)
            {
                return ("ERR_" + ex.Message);
            }
            return "OK";
        }

        /// <summary>
        /// #ALL, compared case-insensitively, removes the branch filter; any other value filters on
        /// BranchId. Only rows with softwareid B and r and t both 0 are listed. A null branchId
        /// throws NullReferenceException before the try.
        /// </summary>
        public static DataSet GeAuthDeviceList(String branchId, LoginModel loginModel)
        {
            DataSet returnDS = new DataSet();
            String strCond = " and 1=1 ";
            if (branchId.ToUpper() != "#ALL")
            {
                strCond = "and BranchId = '"+escapeSqlValue(branchId)+"'";
            }
            try
            {
                DataBase dataBase = new DataBase(loginModel);

                String cmdString = " select * from AuthDevice " +
                                    " where R=0 and T=0 and softwareid='B'"+strCond;
                using (IDbConnection cnn = dataBase.GetConnection())
                {
                    returnDS = dataBase.ExecuteDataset(cnn, CommandType.Text, cmdString);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnDS;
        }



        /// <summary>
        /// AuthDeviceIds is placed inside IN ( ) unchanged, so the caller must pass quoted,
        /// comma-separated ids such as 'A1','A2'. Matching rows get IsAuthDevice 0 and R set to 2.
        /// The method returns false on any exception.
        /// </summary>
        public static Boolean UnRegisterAuthDevice(string AuthDeviceIds, LoginModel loginModel)
        {
            try
            {
                String strCmd = "UPDATE AuthDevice SET IsAuthDevice=0, R=2  where AuthDeviceId in (" + AuthDeviceIds + ")";
                DataBase database = new DataBase(loginModel);
                using (IDbConnection cnn = database.GetConnection())
                {
                    database.ExecuteNonQuery(cnn, CommandType.Text, strCmd);

                }
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads MajorVerSyncDt for one device id, or an empty string when the row or value is
        /// missing.
        /// </summary>
        public static String getMajorVerSyncDt(String AuthDeviceId, LoginModel loginModel)
        {
            String cmdString = "Select MajorVerSyncDt from AuthDevice where AuthDeviceId = '" + escapeSqlValue(AuthDeviceId) + "'";
            DataBase dataBase = new DataBase(loginModel);
            Object oLastSyncDate;
            using (IDbConnection cnn = dataBase.GetConnection())
            {
                oLastSyncDate = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
            }

            return (oLastSyncDate != null && oLastSyncDate != DBNull.Value) ? oLastSyncDate.ToString() : string.Empty;
        }

        /// <summary>
        /// Finds this device's AuthDevice row without an id and returns its MajorVerSyncDt. The
        /// customer id, system name and MAC address are derived locally, and the row must match all
        /// three exactly. The three related methods below derive these values in the same way.
        /// </summary>
        public static String getMajorVerSyncDt(LoginModel loginModel)
        {
            String aisCustId = string.Empty;
            string appPath = string.Empty;
            string strSysName = System.Environment.MachineName;
            string appExePath = Common.Settings.generalSetting.appExePath;

            // This SqlConnection is never opened. It is used only to parse DataSource out of the
            // DefaultDB connection string, which must exist or the next line throws.
            SqlConnection connection = new SqlConnection();
            connection.ConnectionString = ConfigurationManager.ConnectionStrings["DefaultDB"].ConnectionString;
            if (connection.DataSource.ToLower().StartsWith("cloud") || connection.DataSource.ToLower().StartsWith("file"))
            {
                // For a data source of cloud//CUST1, splitting on both slash kinds gives cloud, an
                // empty segment and CUST1, so index 2 becomes the customer id. With fewer than
                // three segments, the id stays empty and CompanyDB is not consulted.
                string[] dataSourceName = connection.DataSource.Split(new char[] { '\\', '/' });
                if (dataSourceName.Length >= 3)
                {
                    aisCustId = dataSourceName[2];
                }
            }
            else if (connection.DataSource.ToLower().EndsWith("database.windows") || string.IsNullOrEmpty(aisCustId))
            {
                // This branch is always taken when the data source does not start with cloud or
                // file, because aisCustId is still empty at that point. CompanyDB then supplies
                // the id through its out parameter.
                CompanyDB companyDB = new CompanyDB(loginModel);
                companyDB.setAppCustID(out appPath, out aisCustId);
            }

            if (appExePath != null && appExePath.StartsWith("\\"))
            {
                // For a UNC path such as \\srv\share\app, splitting on backslash gives two empty
                // segments and then srv. The file server's name therefore replaces the local
                // machine name.
                string[] filePath = appExePath.Split(new char[] { '\\' });
                strSysName = filePath[2].ToString();
            }

            // NIL survives only when the MAC lookup throws. That lookup normally returns a value,
            // falling back to the baseboard serial when needed.
            string macId = "NIL";
            try
            {
                macId = DALHelper.GetMAC_AddressByHostName(strSysName);
            }
            catch { }

            String cmdString = "Select MajorVerSyncDt from AuthDevice where AisCustId = '" + escapeSqlValue(aisCustId) + "'" +
                                " and SysName='" + escapeSqlValue(strSysName) + "' and MacId='" + escapeSqlValue(macId) + "'";
                                DataBase dataBase = new DataBase(loginModel);
            Object oLastSyncDate;
            using (IDbConnection cnn = dataBase.GetConnection())
            {
                oLastSyncDate = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
            }

            return (oLastSyncDate != null && oLastSyncDate != DBNull.Value) ? oLastSyncDate.ToString() : string.Empty;
        }

        /// <summary>
        /// Writes majorVerDt as text into MajorVerSyncDt for one device id. It returns false only
        /// when the update throws; zero matched rows still returns true.
        /// </summary>
        public static Boolean updateMajorVerSyncDt(string AuthDeviceId, string majorVerDt, LoginModel loginModel)
        {
            try
            {
                String strCmd = "Update AuthDevice set MajorVerSyncDt='" + escapeSqlValue(majorVerDt) + "' where AuthDeviceId = '" + escapeSqlValue(AuthDeviceId) + "'";
                DataBase database = new DataBase(loginModel);
                using (IDbConnection cnn = database.GetConnection())
                {
                    database.ExecuteNonQuery(cnn, CommandType.Text, strCmd);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Derives the customer id, system name and MAC address exactly as
        /// getMajorVerSyncDt(LoginModel) does, then updates MajorVerSyncDt on the row matching all
        /// three.
        /// </summary>
        public static Boolean updateMajorVerSyncDt(string majorVerDt, LoginModel loginModel)
        {
            String aisCustId = string.Empty;
            string appPath = string.Empty;
            string strSysName = System.Environment.MachineName;
            string appExePath = Common.Settings.generalSetting.appExePath;

            SqlConnection connection = new SqlConnection();
            connection.ConnectionString = ConfigurationManager.ConnectionStrings["DefaultDB"].ConnectionString;
            if (connection.DataSource.ToLower().StartsWith("cloud") || connection.DataSource.ToLower().StartsWith("file"))
            {
                string[] dataSourceName = connection.DataSource.Split(new char[] { '\\', '/' });
                if (dataSourceName.Length >= 3)
                {
                    aisCustId = dataSourceName[2];
                }
            }
            else if (connection.DataSource.ToLower().EndsWith("database.windows") || string.IsNullOrEmpty(aisCustId))
            {
                CompanyDB companyDB = new CompanyDB(loginModel);
                companyDB.setAppCustID(out appPath, out aisCustId);
            }

            if (appExePath != null && appExePath.StartsWith("\\"))
            {
                string[] filePath = appExePath.Split(new char[] { '\\' });
                strSysName = filePath[2].ToString();
            }

            string macId = "NIL";
            try
            {
                macId = DALHelper.GetMAC_AddressByHostName(strSysName);
            }
            catch { }

            try
            {
                String strCmd = "Update AuthDevice set MajorVerSyncDt='" + escapeSqlValue(majorVerDt) + "' where AisCustId = '" + escapeSqlValue(aisCustId) + "'" +
                                " and SysName='" + escapeSqlValue(strSysName) + "' and MacId='" + escapeSqlValue(macId) + "'";
                DataBase database = new DataBase(loginModel);
                using (IDbConnection cnn = database.GetConnection())
                {
                    database.ExecuteNonQuery(cnn, CommandType.Text, strCmd);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads MinorVerSyncDt for one device id, or an empty string when the row or value is
        /// missing.
        /// </summary>
        public static String getMinorVerSyncDt(String AuthDeviceId, LoginModel loginModel)
        {
            String cmdString = "Select MinorVerSyncDt from AuthDevice where AuthDeviceId = '" + escapeSqlValue(AuthDeviceId) + "'";
            DataBase dataBase = new DataBase(loginModel);
            Object oLastSyncDate;
            using (IDbConnection cnn = dataBase.GetConnection())
            {
                oLastSyncDate = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
            }

            return (oLastSyncDate != null && oLastSyncDate != DBNull.Value) ? oLastSyncDate.ToString() : string.Empty;
        }

        /// <summary>
        /// Minor-version counterpart of getMajorVerSyncDt(LoginModel), with the same derivation of
        /// customer id, system name and MAC address.
        /// </summary>
        public static String getMinorVerSyncDt(LoginModel loginModel)
        {
            String aisCustId = string.Empty;
            string appPath = string.Empty;
            string strSysName = System.Environment.MachineName;
            string appExePath = Common.Settings.generalSetting.appExePath;

            SqlConnection connection = new SqlConnection();
            connection.ConnectionString = ConfigurationManager.ConnectionStrings["DefaultDB"].ConnectionString;
            if (connection.DataSource.ToLower().StartsWith("cloud") || connection.DataSource.ToLower().StartsWith("file"))
            {
                string[] dataSourceName = connection.DataSource.Split(new char[] { '\\', '/' });
                if (dataSourceName.Length >= 3)
                {
                    aisCustId = dataSourceName[2];
                }
            }
            else if (connection.DataSource.ToLower().EndsWith("database.windows") || string.IsNullOrEmpty(aisCustId))
            {
                CompanyDB companyDB = new CompanyDB(loginModel);
                companyDB.setAppCustID(out appPath, out aisCustId);
            }

            if (appExePath != null && appExePath.StartsWith("\\"))
            {
                string[] filePath = appExePath.Split(new char[] { '\\' });
                strSysName = filePath[2].ToString();
            }

            string macId = "NIL";
            try
            {
                macId = DALHelper.GetMAC_AddressByHostName(strSysName);
            }
            catch { }

            String cmdString = "Select MinorVerSyncDt from AuthDevice where AisCustId = '" + escapeSqlValue(aisCustId) + "' " +
                                " and SysName='" + escapeSqlValue(strSysName) + "' and MacId='" + escapeSqlValue(macId) + "'";
            DataBase dataBase = new DataBase(loginModel);
            Object oLastSyncDate;
            using (IDbConnection cnn = dataBase.GetConnection())
            {
                oLastSyncDate = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
            }

            return (oLastSyncDate != null && oLastSyncDate != DBNull.Value) ? oLastSyncDate.ToString() : string.Empty;
        }
        /// <summary>
        /// Writes minorVerDt into MinorVerSyncDt for one device id. It returns false only when the
        /// update throws.
        /// </summary>
        public static Boolean updateMinorVerSyncDt(string AuthDeviceId, string minorVerDt, LoginModel loginModel)
        {
            try
            {
                String strCmd = "Update AuthDevice set MinorVerSyncDt='" + escapeSqlValue(minorVerDt) + "' where AuthDeviceId = '" + escapeSqlValue(AuthDeviceId) + "'";
                DataBase database = new DataBase(loginModel);
                using (IDbConnection cnn = database.GetConnection())
                {
                    database.ExecuteNonQuery(cnn, CommandType.Text, strCmd);

                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Minor-version counterpart of updateMajorVerSyncDt(string, LoginModel), with the same
        /// three-way row match.
        /// </summary>
        public static Boolean updateMinorVerSyncDt(string minorVerDt, LoginModel loginModel)
        {
            String aisCustId = string.Empty;
            string appPath = string.Empty;
            string strSysName = System.Environment.MachineName;
            string appExePath = Common.Settings.generalSetting.appExePath;

            SqlConnection connection = new SqlConnection();
            connection.ConnectionString = ConfigurationManager.ConnectionStrings["DefaultDB"].ConnectionString;
            if (connection.DataSource.ToLower().StartsWith("cloud") || connection.DataSource.ToLower().StartsWith("file"))
            {
                string[] dataSourceName = connection.DataSource.Split(new char[] { '\\', '/' });
                if (dataSourceName.Length >= 3)
                {
                    aisCustId = dataSourceName[2];
                }
            }
            else if (connection.DataSource.ToLower().EndsWith("database.windows") || string.IsNullOrEmpty(aisCustId))
            {
                CompanyDB companyDB = new CompanyDB(loginModel);
                companyDB.setAppCustID(out appPath, out aisCustId);
            }

            if (appExePath != null && appExePath.StartsWith("\\"))
            {
                string[] filePath = appExePath.Split(new char[] { '\\' });
                strSysName = filePath[2].ToString();
            }

            string macId = "NIL";
            try
            {
                macId = DALHelper.GetMAC_AddressByHostName(strSysName);
            }
            catch { }

            try
            {
                String strCmd = "Update AuthDevice set MinorVerSyncDt='" + escapeSqlValue(minorVerDt) + "' where AisCustId = '" + escapeSqlValue(aisCustId) + "'" +
                                " and SysName='" + escapeSqlValue(strSysName) + "' and MacId='" + escapeSqlValue(macId) + "'";
                DataBase database = new DataBase(loginModel);
                using (IDbConnection cnn = database.GetConnection())
                {
                    database.ExecuteNonQuery(cnn, CommandType.Text, strCmd);

                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true when a BillMast row with this id exists with R and T both 0.
        /// </summary>
        public Boolean isTranAlreadyPost(string billMastId)
        {
            Object oTranExist;
            DataBase dataBase = new DataBase(_loginModel);
            String cmdString = "select BillMastId from BillMast where R=0  and T=0 and BillMastId='" + escapeSqlValue(billMastId) + "'";
            using (IDbConnection cnn = dataBase.GetConnection())
            {
                oTranExist = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
            }
            return (oTranExist == DBNull.Value || oTranExist == null) ? false : true;
        }

        /// <summary>
        /// Filters only on R=0, so rows with any T are included. It returns EDt, T and the AID, UID
        /// and UCID columns so the caller can compare them against the state before posting.
        /// </summary>
        public DataSet isTranChangedPrePost(string billMastId)
        {
            DataSet returnDS;
            DataBase dataBase = new DataBase(_loginModel);
            String cmdString = "select BillMastId, EDt, T,AID, UID, UCID from BillMast where R=0 and BillMastId='" + escapeSqlValue(billMastId) + "'";
            using (IDbConnection cnn = dataBase.GetConnection())
            {
                returnDS = dataBase.ExecuteDataset(cnn, CommandType.Text, cmdString);

            }
            return returnDS;
        }

        /// <summary>
        /// Sends a GET to the status endpoint under licensingURL. partyMastId is percent-encoded,
        /// but aisCustId is appended unchanged. The method returns the response body, or an empty
        /// string when anything fails.
        /// </summary>
        public String getSahakariAppStatus(string aisCustId, string partyMastId)
        {
            String strdata = string.Empty;
            try
            {
                String strOrderAPI = licensingURL + "WelsaDex/GetSahakariStatus/";

                String strPara = "?PartyMastId=" + Uri.EscapeDataString(partyMastId) +
                                "&TenantId=" + aisCustId;

                strOrderAPI += strPara;

                var request = System.Net.WebRequest.Create(strOrderAPI);
                var response = request.GetResponse();

                var sr = new StreamReader(response.GetResponseStream());
                strdata = sr.ReadToEnd();
            }
            catch (Exception)
            {
            }
            return strdata;
        }

        /// <summary>
        /// Sends a GET for cloud version details for one customer id and returns the body, or an
        /// empty string on any failure.
        /// </summary>
        public static String getCloudVersionDet(string aisCustId)
        {
            String strdata = string.Empty;
            try
            {
                String strOrderAPI = licensingURL + "WelsaDex/GetCloudVersionDet";

                String strPara = "?strAisCustId=" + Uri.EscapeUriString(aisCustId);

                strOrderAPI += strPara;

                var request = System.Net.WebRequest.Create(strOrderAPI);
                var response = request.GetResponse();

                var sr = new StreamReader(response.GetResponseStream());
                strdata = sr.ReadToEnd();
            }
            catch (Exception)
            {
            }
            return strdata;
        }

        /// <summary>
        /// Same pattern as getCloudVersionDet against a different path, with the id passed as
        /// strTenantId.
        /// </summary>
        public static String getVersionStrData(string aisCustId)
        {
            String strdata = string.Empty;
            try
            {
                String strOrderAPI = licensingURL + "api/PigmyAuth/GetCloudVerDataByTenantId";

                String strPara = "?strTenantId=" + Uri.EscapeUriString(aisCustId);

                strOrderAPI += strPara;

                var request = System.Net.WebRequest.Create(strOrderAPI);
                var response = request.GetResponse();

                var sr = new StreamReader(response.GetResponseStream());
                strdata = sr.ReadToEnd();
            }
            catch (Exception)
            {
            }
            return strdata;
        }

        /// <summary>
        /// Runs a helper executable located in the parent folder of appExePath, because the \..\
        /// segment resolves one level up. The process is started without a window and waited on
        /// synchronously. Nothing happens when the file is missing, and every exception is
        /// swallowed.
        /// </summary>
        public static void processLinkApp(String appType, String tempFileName, String data)
        {
            try
            {
                String linkAppExePath = Common.Settings.generalSetting.appExePath + "\\..\\LINK3TO4.exe";
                if(File.Exists(linkAppExePath))
                {
                    Process calProc = new Process();
                    calProc.EnableRaisingEvents = false;
                    calProc.StartInfo.FileName = linkAppExePath;
                    // Arguments are joined with single spaces and no quoting. Each value must
                    // therefore contain no spaces to arrive at the helper as one argument.
                    String arguments = appType + " " + tempFileName + " " + data;
                    calProc.StartInfo.Arguments = arguments;
                    calProc.StartInfo.UseShellExecute = false;
                    calProc.StartInfo.CreateNoWindow = true;
                    calProc.Start();
                    calProc.WaitForExit();
                    
                    int exitcode = calProc.ExitCode ;
                    calProc.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns every ChangeMetaDet row joined to its ChangeMeta header for one FormId. FormId
        /// is included as the first column.
        /// </summary>
        public static DataSet getChangeMetaDet(string formId, LoginModel loginModel)
        {
            DataSet returnDS = new DataSet();
            try
            {
                DataBase dataBase = new DataBase(loginModel);

                String cmdString = " select ChangeMeta.FormId, ChangeMetaDet.* from ChangeMeta "+
                    " inner join ChangeMetaDet on ChangeMetaDet.ChangeMetaId=ChangeMeta.ChangeMetaId " +
                    " where ChangeMeta.FormId='" + escapeSqlValue(formId) + "'";
                using (IDbConnection cnn = dataBase.GetConnection())
                {
                    returnDS = dataBase.ExecuteDataset(cnn, CommandType.Text, cmdString);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return returnDS;
        }
        /// <summary>
        /// Sends data.ToString() as a query value and returns the response body, or FAIL_ followed
        /// by the message on error.
        /// </summary>
        public string UpdateDigiPartyDet(object data){
        
            string res = string.Empty;
            try
            {
                string strOrderAPI = licensingURL + "WelsaDex/UpdateDigiPartyDet?data=" ;

                // The value is encoded twice. EscapeDataString first turns a space into %20, then
                // UrlEncode turns that % into %25, giving %2520. The receiving endpoint has to
                // decode twice.
                strOrderAPI += HttpUtility.UrlEncode(Uri.EscapeDataString(data.ToString()));
                System.Net.WebRequest request = System.Net.WebRequest.Create(strOrderAPI);
                System.Net.WebResponse response = request.GetResponse();
                System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream());
                res = reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                return "FAIL_" + ex.Message;
            }
            return res;
        }

        /// <summary>
        /// Same double-encoded GET as UpdateDigiPartyDet, sent to the cloud version update path.
        /// </summary>
        public string UpdateCloudVerData(object data)
        {

            string res = string.Empty;
            try
            {
                string strOrderAPI = licensingURL + "WelsaDex/UpdateCloudVerData?data=";

                strOrderAPI += HttpUtility.UrlEncode(Uri.EscapeDataString(data.ToString()));
                System.Net.WebRequest request = System.Net.WebRequest.Create(strOrderAPI);
                System.Net.WebResponse response = request.GetResponse();
                System.IO.StreamReader reader = new System.IO.StreamReader(response.GetResponseStream());
                res = reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                return "FAIL_" + ex.Message;
            }
            return res;
        }

        /// <summary>
        /// Marks one layout as removed by setting R to 5 instead of deleting the row. It uses the
        /// loginModel argument, not _loginModel, and returns false on any exception.
        /// </summary>
        public Boolean removeRepxLayout(string repXLayoutId,  LoginModel loginModel)
        {
            try
            {
                String cmdString = "Update RepXLayout set R=5 where RepXLayoutId = '" + escapeSqlValue(repXLayoutId) + "'";
                DataBase dataBase = new DataBase(loginModel);
                using (IDbConnection cnn = dataBase.GetConnection())
                {
                    dataBase.ExecuteNonQuery(cnn, CommandType.Text, cmdString);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the branch id of one device row with r and t both 0, or an empty string when
        /// none matches.
        /// </summary>
        public static String getBranchIdByAuthdeviceId(string authDeviceId, LoginModel loginModel)
        {
            Object branchId;

            DataBase dataBase = new DataBase(loginModel);
            String cmdString = "select branchid from authdevice where r=0  and t=0  and authdeviceid='" + escapeSqlValue(authDeviceId) + "'";
            using (IDbConnection cnn = dataBase.GetConnection())
            {
                branchId = dataBase.ExecuteScalar(cnn, CommandType.Text, cmdString);
            }

            return (branchId == DBNull.Value || branchId == null) ? string.Empty : branchId.ToString();
        }

        /// <summary>
        /// Copies EDT and TNo from the first row of the fact table into every live row of every
        /// other table, except HISTMAST, HISTDET and DIGITRAN, which are matched
        /// case-insensitively. The fact table must exist and have at least one row. Each table that
        /// gets updated must have EDT and TNO columns, or the assignment throws.
        /// </summary>
        public static void prepareDsForUpdation(DataSet baseTempDS, String factTableName, EntryEnum entry, LoginModel loginModel)
        {
            // flag the dataset as prepared.
            if (!baseTempDS.ExtendedProperties.Contains("PrepareDSForUpdation"))
            {
                baseTempDS.ExtendedProperties.Add("PrepareDSForUpdation", true);
            }

            // The direct cast requires EDT to hold a DateTime. A DBNull value throws
            // InvalidCastException.
            DateTime edt = (DateTime)baseTempDS.Tables[factTableName].Rows[0]["EDT"];
            String tNo = baseTempDS.Tables[factTableName].Rows[0]["TNo"].ToString();

            foreach (DataTable dtbl in baseTempDS.Tables)
            {
                if (dtbl.TableName.ToUpper() == "HISTMAST" || dtbl.TableName.ToUpper() == "HISTDET" ||
                      dtbl.TableName.ToUpper() == "DIGITRAN")
                {

                    continue; //Avoid Hist master and det table and Digi Tran entries
                }
                foreach (DataRow dr2 in dtbl.Rows)
                {
                    // Reading or writing a field of a deleted row throws
                    // DeletedRowInaccessibleException, so such rows are passed over.
                    if (dr2.RowState == DataRowState.Deleted)
                    {
                        continue; //Avoid Deleted rows
                    }
                    // The fact table's own first row is rewritten with the same values it already
                    // holds.
                    dr2["EDT"] = edt;
                    dr2["TNO"] = tNo;
                }
            }
        }
    }
}
