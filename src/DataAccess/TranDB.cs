/*
 * Helpers for posting code that works inside a caller's transaction. They make transaction
 * numbers, turn DataTable id columns into quoted, comma-separated IN lists and take update row
 * locks on master tables. The list-taking lock methods splice their list straight into an IN
 * clause, in the form the list builders produce. They run on the caller's transaction, so the
 * locks last until that transaction ends. Each of them does nothing for an empty list, which is
 * what the builders return for an empty table. Other data classes use escapeQuote to put values
 * into quoted SQL literals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common;
using Common.Model;

namespace DataAccess
{
    /// <summary>
    /// Codes access database for Trancation
    /// </summary>
    public class TranDB
    {
        public TranDB()
        {
        }
        /// <summary>
        /// Runs the LockTran stored procedure in the given transaction
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="tran"></param>
        /// <returns></returns>
        public static int LockTran(DataBase dataBase, IDbTransaction tran)
        {
            DbCommand cmd = dataBase.getStoredProcCommand("LockTran");
            // CommandTimeout counts seconds, so the procedure gets 100 seconds before the call is
            // abandoned with a timeout error.
            cmd.CommandTimeout = 100;
            cmd.CommandType = CommandType.StoredProcedure;
            return (dataBase.ExecuteNonQuery(tran, cmd));

        }
        /// <summary>
        /// Generate the trannumber based on the entry date as follows:
        /// 'A', the last two digits of the year, the day of year padded to three digits
        /// and the time of day with the colons removed
        /// </summary>
        /// <returns></returns>
        public static string getTranNo(LoginModel loginModel)
        {
            DataBase dataBase = new DataBase(loginModel);
            string newno;
            DateTime newdate = dataBase.GetEntrydt();
            // Example: a four-digit year ending in 31, day 5 of the year and a time of day of
            // 09:07:03 give A31005090703. Remove(0, 2) keeps only the last two digits of a
            // four-digit year. TimeSpan's default format adds a .fffffff part when there are
            // fractional seconds, so in that case the dot and those digits stay in the number.
            newno = "A" + newdate.Year.ToString().Remove(0, 2) + newdate.DayOfYear.ToString().PadLeft(3, '0') + newdate.TimeOfDay.ToString().Replace(":", "");
            return newno;
        }
        public static string getTranNoByCon(IDbConnection myconnection, LoginModel loginModel)
        {
            DataBase dataBase = new DataBase(loginModel);

            string newno;
            DbCommand cmd = dataBase.getStoredProcCommand("GetTranNo");
            cmd.CommandType = CommandType.StoredProcedure;

            // @newnoC holds up to 100 characters; a NULL output is turned into an empty string
            // below.
            dataBase.addOutParameter(cmd, "@newnoC", DbType.String, 100);

            // Runs GetTranNo on the caller's connection with no transaction passed; the connection
            // is not closed here.
            dataBase.ExecuteNonQuery(myconnection, cmd);
            object ss = dataBase.getParameterValue(cmd, "@newnoC");
            newno = ss == null || ss == DBNull.Value ? string.Empty : ss.ToString();
            return newno;
        }
        /// <summary>
        /// The same GetTranNo call, but run in the caller's transaction, so it shares that
        /// transaction's locks and its commit or rollback.
        /// </summary>
        public static string getTranNo(DataBase dataBase, IDbTransaction tran)
        {
            string newno;
            DbCommand cmd = dataBase.getStoredProcCommand("GetTranNo");
            cmd.CommandType = CommandType.StoredProcedure;

            dataBase.addOutParameter(cmd, "@newnoC", DbType.String, 100);

            dataBase.ExecuteNonQuery(tran, cmd);
            object ss = dataBase.getParameterValue(cmd, "@newnoC");
            newno = (ss == null || ss == DBNull.Value) ? string.Empty : ss.ToString();

            return newno;
        }

        public static string getTranNo(string provider, string strConn, LoginModel loginModel)
        {
            // The DataBase is built from the given provider name and connection string, and the
            // connection is opened and released within the call.
            DataBase dataBase = new DataBase(provider, strConn, loginModel);
            string newno="";
            using (IDbConnection connection = dataBase.GetConnection())
            {
                DbCommand cmd = dataBase.getStoredProcCommand("GetTranNo");
                cmd.CommandType = CommandType.StoredProcedure;
                dataBase.addOutParameter(cmd, "@newnoC", DbType.String, 100);
                dataBase.ExecuteNonQuery(connection, cmd);
                object ss = dataBase.getParameterValue(cmd, "@newnoC");
                newno = ss == null || ss == DBNull.Value ? string.Empty : ss.ToString();
            }
            return newno;
        }

        public static string getTranNo(string keyVal, LoginModel loginModel)
        {

            // The DataBase is built from keyVal together with the login; otherwise this works like
            // the provider overload.
            DataBase dataBase = new DataBase(keyVal, loginModel);
            string newno = "";
            using (IDbConnection connection = dataBase.GetConnection())
            {
                DbCommand cmd = dataBase.getStoredProcCommand("GetTranNo");
                cmd.CommandType = CommandType.StoredProcedure;
                dataBase.addOutParameter(cmd, "@newnoC", DbType.String, 100);
                dataBase.ExecuteNonQuery(connection, cmd);
                object ss = dataBase.getParameterValue(cmd, "@newnoC");
                newno = ss == null || ss == DBNull.Value ? string.Empty : ss.ToString();
            }
            return newno;
        }

        public static void lockAcmast(DataBase dataBase, IDbTransaction tran, string acmastIdINList)
        {
            if (!(string.IsNullOrEmpty(acmastIdINList)))
            {
                // The list is spliced in raw, so it must already be quoted and escaped. The
                // UPDLOCK ROWLOCK select takes update locks on those Acmast rows that last until
                // tran ends, making concurrent transactions that lock the same rows wait.
                string STSPName_Phy = "SELECT AcmastId FROM Acmast WITH (UPDLOCK ROWLOCK) WHERE AcmastId IN(" + acmastIdINList + ")";
                dataBase.ExecuteNonQuery(tran, CommandType.Text, STSPName_Phy);
            }
        }
        public static void lockAcmast(DataBase dataBase, IDbTransaction tran, string acmastIdINList,string strUID)
        {
            if (!(string.IsNullOrEmpty(acmastIdINList)))
            {
                // Instead of a select, this overload updates the matching AcLock rows, writing the
                // escaped strUID into AcLockUId. The list is matched against AcLockId, and the
                // update holds its row locks until tran ends.
                string STSPName_Phy = "update AcLock WITH (UPDLOCK ROWLOCK) set AcLockUId='" + escapeQuote(strUID) + "' WHERE AcLockId IN(" + acmastIdINList + ")";
                dataBase.ExecuteNonQuery(tran, CommandType.Text, STSPName_Phy);
            }
        }
        /// <summary>
        /// get List of AcSubId for single parameter sp
        /// the resultant string is eg: 'A1','A2'
        /// </summary>
        /// <param name="acmastIdTable"></param>
        /// <returns></returns>
        public string getSubAcLockIdList(DataTable acmastIdTable, EntryEnum entry)
        {

            // An empty table yields an empty string; for entries other than Update, only the ids
            // of live rows are listed.
            string acmastIdList = string.Empty;
            if (acmastIdTable.Rows.Count != 0)
            {
                acmastIdList = getSubAcIdINString(acmastIdTable);
                if (entry == EntryEnum.Update)
                {
                    DataTable deltd;
                    string deltdAcMastIdList = string.Empty;
                    // GetChanges returns a copy holding only the deleted rows. RejectChanges on
                    // that copy makes them readable again, so their AcSubId values can be listed,
                    // while the source table keeps its deletions.
                    deltd = acmastIdTable.GetChanges(DataRowState.Deleted);
                    if (deltd != null)
                    {
                        deltd.RejectChanges();
                        deltdAcMastIdList = getSubAcIdINString(deltd);
                    }

                    // On Update the ids of deleted rows are appended after the live ones; for
                    // example, live A1 and A2 plus deleted A3 give 'A1','A2','A3'. Duplicates are
                    // kept.
                    if (!string.IsNullOrEmpty(deltdAcMastIdList))
                    {
                        if (string.IsNullOrEmpty(acmastIdList))
                        {
                            acmastIdList = deltdAcMastIdList;
                        }
                        else
                        {
                            acmastIdList = acmastIdList + "," + deltdAcMastIdList;
                        }
                    }
                }
            }
            return acmastIdList;
        }

        private string getSubAcIdINString(DataTable myIdTable)
        {
            string myIdList = string.Empty;

            foreach (DataRow dr in myIdTable.Rows)
            {
                // Deleted rows are skipped because reading a deleted row's current values throws;
                // NULL and blank ids are skipped too, so they never reach the IN list.
                if (dr.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                if (dr["AcSubId"] == null || dr["AcSubId"] == DBNull.Value || dr["AcSubId"].ToString() == string.Empty || dr["AcSubId"].ToString() == "")
                {
                    continue;
                }
                if (string.IsNullOrEmpty(myIdList))
                {
                    // Each id is escaped and wrapped in single quotes, and ids are joined by
                    // commas with no spaces.
                    myIdList = "'" + escapeQuote(dr["AcSubId"].ToString()) + "'";
                }
                else
                {
                    myIdList = myIdList + ",'" + escapeQuote(dr["AcSubId"].ToString()) + "'";
                }
            }
            return myIdList;
        }
        public static void lockItMast(DataBase dataBase, IDbTransaction tran, string itmastIdList)
        {
            if (!(string.IsNullOrEmpty(itmastIdList)))
            {
                // The same locking pattern as lockAcmast, applied to Itmast rows.
                string STSPName_Phy = "SELECT ItmastId FROM Itmast WITH (UPDLOCK ROWLOCK) WHERE ItmastId IN (" + itmastIdList + ")";
                dataBase.ExecuteNonQuery(tran, CommandType.Text, STSPName_Phy);
            }
        }

        public static void lockLocSecByPHID(DataBase dataBase, IDbTransaction tran, string PHIDlist)
        {
            if (!(string.IsNullOrEmpty(PHIDlist)))
            {
                // PHIDlist is matched against locsecid and locks those locsec rows.
                string STSPName_Phy = "SELECT locsecid FROM locsec WITH (UPDLOCK ROWLOCK) WHERE locsecid IN (" + PHIDlist + ")";
                dataBase.ExecuteNonQuery(tran, CommandType.Text, STSPName_Phy);
            }
        }

        public string getLockItmastIDList(DataTable itmastIdTable, EntryEnum entry)
        {
            string itmastIdList = string.Empty;
            if (itmastIdTable.Rows.Count != 0)
            {
                // The same shape as getSubAcLockIdList, reading ItMastId instead of AcSubId.
                itmastIdList = getItmastIDINString(itmastIdTable);
                if (entry == EntryEnum.Update)
                {
                    DataTable deltd;
                    string deltdItmastIdList = string.Empty;
                    deltd = itmastIdTable.GetChanges(DataRowState.Deleted);
                    if (deltd != null)
                    {
                        deltd.RejectChanges();
                        deltdItmastIdList = getItmastIDINString(deltd);
                    }

                    if (!string.IsNullOrEmpty(deltdItmastIdList))
                    {
                        if (string.IsNullOrEmpty(itmastIdList))
                        {
                            itmastIdList = deltdItmastIdList;
                        }
                        else
                        {
                            itmastIdList = itmastIdList + "," + deltdItmastIdList;
                        }
                    }
                }
            }
            return itmastIdList;
        }

        private string getItmastIDINString(DataTable myIdTable)
        {
            string myIdList = string.Empty;

            foreach (DataRow dr in myIdTable.Rows)
            {
                if (dr.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                if (dr["ItMastId"] == null || dr["ItMastId"] == DBNull.Value || dr["ItMastId"].ToString() == string.Empty || dr["ItMastId"].ToString() == "")
                {
                    continue;
                }
                if (string.IsNullOrEmpty(myIdList))
                {
                    myIdList = "'" + escapeQuote(dr["ItMastId"].ToString()) + "'";
                }
                else
                {
                    // ItMastId and ItmastId reach the same column, because DataRow lookup by name
                    // falls back to a case-insensitive match.
                    myIdList = myIdList + ",'" + escapeQuote(dr["ItmastId"].ToString()) + "'";
                }
            }
            return myIdList;
        }
        /// <summary>
        /// Generates comma separated list of ids
        /// </summary>
        /// <param name="myIdTable"></param>
        /// <param name="myIDColumn"></param>
        /// <param name="entry"></param>
        /// <returns></returns>
        public string getLockIDList(DataTable myIdTable, string myIDColumn, EntryEnum entry)
        {
            string myIdList = string.Empty;
            if (myIdTable.Rows.Count != 0)
            {
                // The general form of the builders above: myIDColumn names the id column, so one
                // routine serves any table, and with entry Update the ids of deleted rows are
                // appended.
                myIdList = getIDINString(myIdTable, myIDColumn);
                if (entry == EntryEnum.Update)
                {
                    DataTable deltd;
                    string deltdMyIdList = string.Empty;
                    deltd = myIdTable.GetChanges(DataRowState.Deleted);
                    if (deltd != null)
                    {
                        deltd.RejectChanges();
                        deltdMyIdList = getIDINString(deltd, myIDColumn);
                    }

                    if (!string.IsNullOrEmpty(deltdMyIdList))
                    {
                        if (string.IsNullOrEmpty(myIdList))
                        {
                            myIdList = deltdMyIdList;
                        }
                        else
                        {
                            myIdList = myIdList + "," + deltdMyIdList;
                        }
                    }
                }
            }
            return myIdList;
        }

        private string getIDINString(DataTable myIdTable, string myIDColumn)
        {
            string myIdList = string.Empty;

            foreach (DataRow dr in myIdTable.Rows)
            {
                if (dr.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                if (dr[myIDColumn] == null || dr[myIDColumn] == DBNull.Value || dr[myIDColumn].ToString() == string.Empty || dr[myIDColumn].ToString() == "")
                {
                    continue;
                }
                if (string.IsNullOrEmpty(myIdList))
                {
                    myIdList = "'" + escapeQuote(dr[myIDColumn].ToString()) + "'";
                }
                else
                {
                    myIdList = myIdList + ",'" + escapeQuote(dr[myIDColumn].ToString()) + "'";
                }
            }
            return myIdList;
        }
        /// <summary>
        /// Locks the master table
        /// </summary>
        /// <param name="dataBase"></param>
        /// <param name="tran"></param>
        /// <param name="tableName"></param>
        /// <param name="lockIDList"></param>
        public static void lockAnyMast(DataBase dataBase, IDbTransaction tran, string tableName, string lockIDList)
        {
            if (!(string.IsNullOrEmpty(lockIDList)))
            {
                // The key column is taken to be the table name plus Id; for example, tableName X
                // gives SELECT XId FROM X ... WHERE XId IN (...). tableName is inserted unescaped,
                // so it must be an actual table name.
                string STSPName_Phy = "SELECT " + tableName + "Id FROM  " + tableName + " WITH (UPDLOCK ROWLOCK)  WHERE " + tableName + "Id IN (" + lockIDList + ")";
                dataBase.ExecuteNonQuery(tran, CommandType.Text, STSPName_Phy);
            }
        }
        public string getLockConsItemIDList(DataTable consItemIDTable, EntryEnum entry)
        {
            string consItemIDList = string.Empty;
            if (consItemIDTable.Rows.Count != 0)
            {
                // The same shape as getSubAcLockIdList, reading ConsItemID.
                consItemIDList = getConsItemIDINString(consItemIDTable);
                if (entry == EntryEnum.Update)
                {
                    DataTable deltd;
                    string deltdMastIdList = string.Empty;
                    deltd = consItemIDTable.GetChanges(DataRowState.Deleted);
                    if (deltd != null)
                    {
                        deltd.RejectChanges();
                        deltdMastIdList = getConsItemIDINString(deltd);
                    }

                    if (!string.IsNullOrEmpty(deltdMastIdList))
                    {
                        if (string.IsNullOrEmpty(consItemIDList))
                        {
                            consItemIDList = deltdMastIdList;
                        }
                        else
                        {
                            consItemIDList = consItemIDList + "," + deltdMastIdList;
                        }
                    }
                }
            }
            return consItemIDList;
        }

        private string getConsItemIDINString(DataTable myIdTable)
        {
            string myIdList = string.Empty;

            foreach (DataRow dr in myIdTable.Rows)
            {
                if (dr.RowState == DataRowState.Deleted)
                {
                    continue;
                }
                if (dr["ConsItemID"] == null || dr["ConsItemID"] == DBNull.Value || dr["ConsItemID"].ToString() == string.Empty || dr["ConsItemID"].ToString() == "")
                {
                    continue;
                }
                if (string.IsNullOrEmpty(myIdList))
                {
                    myIdList = "'" + escapeQuote(dr["ConsItemID"].ToString()) + "'";
                }
                else
                {
                    myIdList = myIdList + ",'" + escapeQuote(dr["ConsItemID"].ToString()) + "'";
                }
            }
            return myIdList;
        }
        public static void lockConsItem(DataBase dataBase, IDbTransaction tran, string consItemIdList)
        {
            if (!(string.IsNullOrEmpty(consItemIdList)))
            {
                // The same locking pattern, applied to ConsItem rows.
                string STSPName_Phy = "SELECT ConsItemId FROM ConsItem WITH (UPDLOCK ROWLOCK) WHERE ConsItemId IN (" + consItemIdList + ")";
                dataBase.ExecuteNonQuery(tran, CommandType.Text, STSPName_Phy);
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal
        /// </summary>
        internal static string escapeQuote(string value)
        {
            // For example, it's becomes it''s. Null comes back as null, which string concatenation
            // then treats as empty text.
            return value == null ? value : value.Replace("'", "''");
        }
    }
}
