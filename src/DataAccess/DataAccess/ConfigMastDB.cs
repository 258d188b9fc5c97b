using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Common;
using Common.Model;

namespace DataAccess
{
    /// <summary>
    /// Holds no connection or cached data between calls; the only state is the login context, and
    /// every method creates a fresh DataBase from it, so one instance can be reused for many
    /// independent reads.
    /// </summary>
    public class ConfigMastDB
    {
        #region Decelaration
        /// <summary>
        /// Login context handed to every DataBase created here; it also supplies the fallback rule
        /// set ID when a user has none, the default user ID for getConfigObjectByID and the user ID
        /// used when a new transaction number is fetched.
        /// </summary>
        private LoginModel _loginModel { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Only stores the login context; no query runs until a method is called, so a null
        /// loginModel is not noticed here but fails later when a DataBase is built or a fallback
        /// field is read.
        /// </summary>
        public ConfigMastDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }
        #endregion

        #region escapeSqlValue
        /// <summary>
        /// Makes a value safe to be placed inside a quoted SQL string literal
        /// </summary>
        /// <param name="value">Value to quote</param>
        /// <returns>Escaped text</returns>
        private static string escapeSqlValue(object value)
        {
            // Doubling every single quote keeps the value inside the surrounding quoted literal:
            // ab'c becomes ab''c, which SQL reads back as ab'c. Convert.ToString turns both null
            // and DBNull into an empty string, so a missing ID is sent as '' rather than NULL and
            // simply matches no row. Every ID spliced into SQL in this class goes through here,
            // except the caller-supplied condition and order fragments.
            return Convert.ToString(value).Replace("'", "''");
        }
        #endregion

        #region Post
        /// <summary>
        /// Post Dataset to ConfigMast
        /// </summary>
        /// <returns>True/False</returns>
        public bool post(ConfigMastDS configMastDS, EntryEnum entry)
        {
            // Any failure, whether fetching the number, preparing the dataset or one of the save
            // steps, lands in the single catch below, so callers see only DALException from this
            // method.
            try
            {
                // One DataBase serves all steps, so the preparation, tracking and both saves share
                // the same login context.
                DataBase di = new DataBase(_loginModel);
                // Only inserts receive a newly fetched transaction number; on update the tno
                // already in the row is kept as it is.
                if (entry == EntryEnum.Insert)
                {
                    this.replanceTranNo(configMastDS);
                }
                // Runs before the connection is obtained and before the transaction starts, on the
                // ConfigMast table for the given entry kind.
                di.prepareDsForUpdation(configMastDS, "ConfigMast", entry);
                using (IDbConnection con = di.GetConnection())
                {
                    //Begin transaction
                    IDbTransaction cmdTran = con.BeginTransaction(IsolationLevel.ReadCommitted);
                    // Tracking comes first inside the transaction; the next line then needs both a
                    // LogMast and a ConfigMast table with at least one row each, otherwise
                    // indexing Rows[0] throws and the catch wraps the error.
                    di.TrackUpdate(configMastDS, entry, cmdTran, "ConfigMast", "ConfigMastID");
                    // Copies the config's name into the log row's description so the saved log
                    // entry names the config; only the first row of each table is involved.
                    configMastDS.Tables["LogMast"].Rows[0]["LogDesc"] = configMastDS.Tables["ConfigMast"].Rows[0]["ConfigName"];
                    // The main save and the HO save below take the same cmdTran, so both become
                    // permanent together only when Commit runs.
                    di.UpdateDataset(configMastDS, entry, cmdTran, "ConfigMast", "ConfigMastID");
                    di.UpdateDataForHO(configMastDS, entry, cmdTran, "ConfigMast", "ConfigMastID");
                    //Commit transaction
                    cmdTran.Commit();
                }
                // Success is reported as true; this method has no path that returns false, so
                // failure is signalled only by the exception.
                return true;
            }
            catch (Exception e)
            {
                // The message gets the [Updatefailure] suffix, the caught exception is kept as the
                // inner exception and the dataset travels with the error so the caller still has
                // the data that failed to save.
                throw new DALException(e.Message + " [Updatefailure]", e, configMastDS);
            }
        }
        #endregion

        #region fillByRuleID
        /// <summary>
        /// Filling Dataset Based on RuleSetID
        /// </summary>
        /// <param name="ds">DataSet</param>
        /// <param name="ruleSetId">RuleSetId</param>
        public void fillByRuleID(ConfigMastDS ds, string ruleSetId)
        {
            // Fills the caller's dataset in place and returns nothing; the connection lives only
            // for this call.
            DataBase dbObj = new DataBase(_loginModel);
            using (IDbConnection connection = dbObj.GetConnection())
            {
                // Passes RuleSetID as the column to match and ruleSetId as its value, so the rows
                // loaded are those belonging to that rule set.
                dbObj.FillDatasetByID(ds, connection, "RuleSetID", ruleSetId);
            }
        }
        #endregion

        #region getConfigMastListByCondi
        /// <summary>
        /// Gets DataTable By search Condition
        /// </summary>
        /// <param name="commonCondiString">Condition string</param>
        /// <param name="commonOrderString">Order string</param>
        /// <returns>DataTable</returns>
        public DataSet getConfigMastListByCondi(string commonCondiString, string commonOrderString)
        {
            DataSet ds = null;
            // Lists only configs with R and T both zero. commonCondiString is joined after an AND
            // and commonOrderString after ORDER BY as raw SQL text, so both must be valid,
            // non-empty SQL fragments, for example ConfigName LIKE 'A%' and ConfigName; an empty
            // condition leaves the WHERE clause ending in AND and the query fails.
            string strSql = "SELECT ConfigMast.ConfigMastID,ConfigMast.ConfigName,ConfigMast.Remark, "
                + "ConfigMast.Inbuilt,ConfigMast.ConfigCategoryId,ConfigMast.R,ConfigMast.T,ConfigMast.IsRisk, ConfigMast.Type,"
                + "ConfigMast.ParentId,ConfigMast.EDT,ConfigMast.ConfigType, ConfigMast.ConfigKind "
                + "FROM  ConfigMast " + Settings.dbNoLockString + "   where ConfigMast.R=0 and ConfigMast.T=0 and " + commonCondiString
                + " ORDER BY " + commonOrderString ?? "";
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection connection = db.GetConnection())
            {
             // The dataset from ExecuteDataset is returned as it comes; ds stays null only if that
             // call returns null.
             ds= db.ExecuteDataset(connection, CommandType.Text, strSql);
            }
            return ds;
        }
        #endregion

        #region getYesNo
        /// <summary>
        /// Reads the code list whose PLEntityId is #YESNO with type 2, ordered by IntCode; unlike
        /// getResponseType it has no R/T filter, so rows with non-zero R or T are included.
        /// </summary>
        public DataSet getYesNo()
        {
            DataSet ds = null;
            string strSql = "SELECT IntCode,PLCodeName FROM PLCodeMast " + Settings.dbNoLockString + " "
                + " WHERE PLEntityId='#YESNO' AND type=2 ORDER BY IntCode";
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection connection = db.GetConnection())
            {
                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
            }
            return ds;
        }
        #endregion

        #region getConfigKind
        /// <summary>
        /// Built entirely in memory with no database call: a DataSet holding one table named
        /// ConfigKind.
        /// </summary>
        public DataSet getConfigKind()
        {
            DataSet ds = new DataSet();
            DataTable fsvDt = new DataTable("ConfigKind");
            fsvDt.Columns.Add("ConfigKindID", typeof(string));
            fsvDt.Columns.Add("ConfigKindName", typeof(string));
            // The table has exactly one row, pairing ID AC with the name ACCOUNTS.
            fsvDt.Rows.Add("AC", "ACCOUNTS");
            ds.Tables.Add(fsvDt);
            return ds;
        }
        #endregion

        #region getResponseType
        /// <summary>
        /// Returns IntCode and PLCodeName of the #RESPONSETYPE code list, type 2 with R and T zero,
        /// ordered by IntCode.
        /// </summary>
        public DataSet getResponseType()
        {
            DataSet ds = null;
            string strSql = "SELECT IntCode,PLCodeName FROM PLCodeMast " + Settings.dbNoLockString + " "
                + " WHERE PLEntityId='#RESPONSETYPE' AND type=2 AND R=0 AND T=0 ORDER BY IntCode";
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection connection = db.GetConnection())
            {
                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
            }
            return ds;
        }
        #endregion

        #region getValueType
        /// <summary>
        /// filterString is added after AND as raw SQL, so it must be a valid condition such as
        /// StrCode &lt;&gt; 'X'; an empty string leaves a trailing AND before ORDER BY and the
        /// query fails. Results come sorted by StrCode descending.
        /// </summary>
        public DataSet getValueType(string filterString)
        {
            string strSql = "SELECT StrCode,PLCodeName FROM PLCodeMast "+Settings.dbNoLockString+" "
                + " WHERE PLEntityId='#VALUETYPE' AND type=2 AND R=0 AND T=0 " +
                " AND " + filterString + " ORDER BY StrCode desc";
            DataSet ds;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection connection = db.GetConnection())
            {
                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
            }
            return ds;
        }
        #endregion

        #region getConfigCategory
        /// <summary>
        /// Lists categories with R and T zero, sorted by Name descending, returning only the ID and
        /// name columns.
        /// </summary>
        public DataSet getConfigCategory()
        {
            DataSet ds = null;
            string strSql = "SELECT ConfigCategoryId,Name FROM ConfigCategory " + Settings.dbNoLockString + " "
                + " WHERE R=0 AND T=0  ORDER BY Name desc";
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection connection = db.GetConnection())
            {
                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
            }
            return ds;
        }
        #endregion

        #region getConfigType
        /// <summary>
        /// Returns the #CONFIGTYPE code list, type 2 with R and T zero, sorted by StrCode
        /// descending.
        /// </summary>
        public DataSet getConfigType()
        {
            DataSet ds;
            string strSql = "SELECT StrCode,PLCodeName FROM PLCodeMast " + Settings.dbNoLockString + " "
                + " WHERE PLEntityId='#CONFIGTYPE' AND type=2 AND R=0 AND T=0 ORDER BY StrCode desc";
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection connection = db.GetConnection())
            {
                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
            }
            return ds;
        }
        #endregion

        #region getGroupConfigDS
        /// <summary>
        /// Returns only configs whose Type is 1 with R and T zero; there is no ORDER BY, so the row
        /// order is left to the database.
        /// </summary>
        public DataSet getGroupConfigDS()
        {
            DataSet ds;
            string strSql = "SELECT ConfigMast.ConfigMastId,ConfigMast.ConfigName,ConfigMast.ConfigType"
                + " FROM ConfigMast " + Settings.dbNoLockString + " WHERE (ConfigMast.R = 0) AND " +
                " (ConfigMast.T = 0) AND ConfigMast.Type=1";
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection connection = db.GetConnection())
            {
                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
            }
            return ds;
        }
        #endregion

        #region getentityproperty
        public DataSet getentityproperty(string configMastID)
        {
            // Returns RuleSetId and mid for one config ID; there is no R/T filter, so the row is
            // found whatever those flags hold, and an unknown ID gives an empty table.
            string strSql = "SELECT ConfigMast.RuleSetId,ConfigMast.mid FROM ConfigMast " + Settings.dbNoLockString + " " +
                            "WHERE ConfigMast.configmastid ='" + escapeSqlValue(configMastID) + "'";
            DataSet ds;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection connection = db.GetConnection())
            {
                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
            }
            return ds;
        }
        #endregion

        #region getConfigValSource
        /// <summary>
        /// Built in memory with no database call: one table of six rows, each with an ID, a display
        /// name and a description.
        /// </summary>
        public DataSet getConfigValSource()
        {
            DataSet ds = new DataSet("ConfigValSource");
            DataTable dedic = new DataTable("ConfigValSource");
            dedic.Columns.Add("ConfigValSourceID", typeof(string));
            dedic.Columns.Add("Name", typeof(string));
            dedic.Columns.Add("Description", typeof(string));
            // The first row's ID is DBNull, so a config with no value source matches Not
            // Applicable; the remaining five carry fixed #-prefixed IDs.
            dedic.Rows.Add(DBNull.Value, "Not Applicable", "Default");
            dedic.Rows.Add("#CVSRespType", "Response Type", "Error Log");
            dedic.Rows.Add("#CVSYN", "Yes/No", "Yes/No ComboBox");
            dedic.Rows.Add("#CVSAC", "Account Type 2", "Account ComboBox");
            dedic.Rows.Add("#CVSCMB", "Combo Box", "Query ComboBox");
            dedic.Rows.Add("#CSTDEF", "Customer Defined", "Customer Prefered value");
            ds.Tables.Add(dedic);
            return ds;
        }
        #endregion

        #region replanceTranNo
        /// <summary>
        /// Updates Dataset TranNo field
        /// </summary>
        /// <param name="ds">Dataset contains Tranno</param>
        private void replanceTranNo(ConfigMastDS ds)
        {
            // Fetches a new transaction number for the logged-in context; the call happens before
            // post opens its transaction.
            string strTranNo = TranDB.getTranNo(_loginModel);
            // Only the first ConfigMast row is numbered; an empty ConfigMast table makes Rows[0]
            // throw, which post wraps in DALException.
            DataRow dr = ds.Tables["ConfigMast"].Rows[0];
            dr["tno"] = strTranNo;
        }
        #endregion

        #region getConfigNByID
        /// <summary>
        /// Gets the Config Value by IDand UserID
        /// </summary>
        /// <param name="configMastId">ConfigMast Id</param>
        /// <returns>Numeric Value</returns>
        public double getConfigNByID(string configMastId, string userID)
        {
            // Starts at 0, so an unknown config, an empty dataset or an empty or null NumValue all
            // yield 0.
            double returnVal = 0;
            // Resolved through the user's row, then the rule set's row, then the ConfigMast
            // default, on a connection opened and closed inside the call.
            DataSet ds = this.getConfigByIDUserID(configMastId, userID);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objNumvalue = ds.Tables[0].Rows[0]["NumValue"];
                // ToString and double.Parse both use the current culture, so the value
                // round-trips: a stored 12.5 returns 12.5, and an empty string is swapped for "0"
                // before parsing so it cannot throw a FormatException.
                returnVal = double.Parse(objNumvalue != DBNull.Value && objNumvalue != null && objNumvalue.ToString() != string.Empty ? objNumvalue.ToString() : "0");
            }
            return returnVal;
        }

        /// <summary>
        /// Gets the Config Value by IDand UserID
        /// </summary>
        /// <param name="configMastId">ConfigMast Id</param>
        /// <returns>Numeric Value</returns>
        public double getConfigNByID(string configMastId, string userID, IDbConnection connection)
        {
            double returnVal = 0;
            // Null is passed for the transaction, so all three lookup tiers run on the caller's
            // connection, which stays open after this method returns.
            DataSet ds = this.getConfigByIDUserID(configMastId, userID, connection, null);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objNumvalue = ds.Tables[0].Rows[0]["NumValue"];
                returnVal = double.Parse(objNumvalue != DBNull.Value && objNumvalue != null && objNumvalue.ToString() != string.Empty ? objNumvalue.ToString() : "0");
            }
            return returnVal;
        }

        /// <summary>
        /// Gets the Config Value by IDand UserID
        /// </summary>
        /// <param name="configMastId">ConfigMast Id</param>
        /// <returns>Numeric Value</returns>
        public double getConfigNByID(string configMastId, string userID, IDbTransaction tran)
        {
            double returnVal = 0;
            // Null is passed for the connection, so every lookup runs on tran and sees rows the
            // caller's transaction has already written but not yet committed.
            DataSet ds = this.getConfigByIDUserID(configMastId, userID, null, tran);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objNumvalue = ds.Tables[0].Rows[0]["NumValue"];
                returnVal = double.Parse(objNumvalue != DBNull.Value && objNumvalue != null && objNumvalue.ToString() != string.Empty ? objNumvalue.ToString() : "0");
            }
            return returnVal;
        }

        /// <summary>
        /// Same conversion as the other overloads, but the lookup can run against a different
        /// database chosen by a connection string.
        /// </summary>
        public double getConfigNByID(string configMastId, string userID,string strConn)
        {
            double returnVal = 0;
            // A null or empty strConn falls back to the default database of the login context;
            // otherwise a DataBase is built from that string.
            DataSet ds = this.getConfigByIDUserIDAndConString(configMastId, userID,strConn);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objNumvalue = ds.Tables[0].Rows[0]["NumValue"];
                returnVal = double.Parse(objNumvalue != DBNull.Value && objNumvalue != null && objNumvalue.ToString() != string.Empty ? objNumvalue.ToString() : "0");
            }
            return returnVal;
        }


        /// <summary>
        /// Gets the Config Value by IDand UserID
        /// </summary>
        /// <param name="configMastId">ConfigMast Id</param>
        /// <param name="connection">Connection</param>
        /// <returns>Char Value</returns>
        public string getConfigSByID(string configMastId, string userID, IDbConnection connection)
        {
            // Reads CharValue on the caller's connection; a missing row or a NULL value both give
            // an empty string.
            string returnVal = string.Empty;


            // Null transaction means the caller's connection is used for all lookup tiers and is
            // not closed here.
            DataSet ds = this.getConfigByIDUserID(configMastId, userID, connection, null);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objCharvalue = ds.Tables[0].Rows[0]["CharValue"];
                // DBNull and null become an empty string, so callers cannot tell a missing setting
                // from one stored as blank.
                returnVal = objCharvalue != DBNull.Value && objCharvalue != null ? objCharvalue.ToString() : string.Empty;
            }
            return returnVal;
        }

        /// <summary>
        /// Gets the NumValue By configMast.
        /// </summary>
        /// <param name="configMastId">Config id</param>
        /// <param name="myconnection">Connection</param>
        /// <param name="mytran">Transaction</param>
        /// <returns>numeric value</returns>
        public double getConfigMastNByID(string configMastId, IDbConnection myconnection, IDbTransaction mytran)
        {
            // Reads only the default on ConfigMast itself, ignoring every UserConfig override that
            // getConfigNByID would apply.
            string strSql = "SELECT NumValue From Configmast WHERE configmastid ='" + escapeSqlValue(configMastId) + "'";

            object obj;

            DataBase db = new DataBase(_loginModel);

            // With neither connection nor transaction a private connection is opened for this
            // single scalar; when both are given the transaction wins and the connection argument
            // is ignored.
            if ((myconnection == null && mytran == null))
            {
                using (IDbConnection connection = db.GetConnection())
                {
                    obj = db.ExecuteScalar(connection, CommandType.Text, strSql);
                }
            }
            else
            {
                // Running on the transaction lets the read see values written earlier in the same
                // unfinished transaction.
                if (mytran != null)
                {
                    obj = db.ExecuteScalar(mytran, CommandType.Text, strSql);
                }
                else
                {
                    obj = db.ExecuteScalar(myconnection, CommandType.Text, strSql);
                }
            }

            // No matching row (null) or a NULL NumValue gives 0; otherwise the value's text is
            // parsed with the current culture.
            return (obj == null || obj == DBNull.Value) ? 0 : double.Parse(obj.ToString());
        }

        /// <summary>
        /// Gets the Config Value by IDand UserID
        /// </summary>
        /// <param name="configMastId">ConfigMast Id</param>
        /// <returns>Date Value</returns>
        public DateTime getConfigDByID(string configMastId, string userID)
        {
            // 1 January 1800 marks "no date". The text 01/01/1800 parses to the same date in
            // day-first and month-first cultures, so the default does not depend on the culture.
            DateTime returnVal = DateTime.Parse("01/01/1800");
            DataSet ds = this.getConfigByIDUserID(configMastId, userID);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objDateValue = ds.Tables[0].Rows[0]["DtValue"];
                // A non-empty DtValue goes through ToString and back through DateTime.Parse, both
                // using the current culture; DBNull or an empty value falls back to the 1800
                // default.
                returnVal = DateTime.Parse(objDateValue != DBNull.Value && objDateValue != null && objDateValue.ToString() != string.Empty ? objDateValue.ToString() : "01/01/1800");
            }
            return returnVal;
        }
        #endregion

        #region getConfigSByID
        /// <summary>
        /// Gets the Config Value by ID
        /// </summary>
        /// <param name="configMastId">ConfigMast Id</param>
        /// <returns>char Value</returns>
        public string getConfigSByID(string configMastId, string userID)
        {
            // Uses the private connection of the two-argument resolver, so the read cannot join a
            // caller's transaction.
            string returnVal = string.Empty;
            DataSet ds = this.getConfigByIDUserID(configMastId, userID);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                // Reads the AnyValue column, whereas the overload taking a connection reads
                // CharValue, so the two overloads can return different text for the same config
                // and user.
                object objCharvalue = ds.Tables[0].Rows[0]["AnyValue"];
                returnVal = objCharvalue != DBNull.Value && objCharvalue != null ? objCharvalue.ToString() : string.Empty;
            }
            return returnVal;
        }
        #endregion

        #region getConfigByIDUserID
        /// <summary>
        /// Gets the Config by ID and UserfID.
        /// </summary>
        /// <param name="configMastID">The config mast ID.</param>
        /// <param name="userID">The user ID.</param>
        /// <returns></returns>
        private DataSet getConfigByIDUserID(string configMastID, string userID)
        {
            // Null connection and null transaction select the branch that opens and disposes its
            // own connection.
            return this.getConfigByIDUserID(configMastID, userID, null, null);
        }

        /// <summary>
        /// Gets the Config by ID and UserfID.
        /// </summary>
        /// <param name="configMastID">The config mast ID.</param>
        /// <param name="userID">The user ID.</param>
        /// <returns></returns>
        private DataSet getConfigByIDUserID(string configMastID, string userID, IDbConnection myConnection, IDbTransaction mytran)
        {
            // The DataBase is created before the branch, so all three query paths share the same
            // login context.
            DataBase db = new DataBase(_loginModel);
            DataSet ds;
            // First tier: the UserConfig row stored for this config and this exact user. The inner
            // join drops it when the ConfigMast row has R or T non-zero, ErrorMessage comes from
            // ConfigMast, and ISNULL reports a NULL NumValue as 0.
            string strSql = "SELECT UserConfig.ConfigMastID,UserConfig.ValueType, ISNULL(UserConfig.NumValue,0) AS NumValue,UserConfig.CharValue, UserConfig.CharSubValue,UserConfig.DtValue,UserConfig.AnyValue,ConfigMast.ErrorMessage, UserConfig.ParentID FROM UserConfig " + Settings.dbNoLockString + "  " +
                               "INNER JOIN ConfigMast " + Settings.dbNoLockString + "  ON UserConfig.ConfigMastID=ConfigMast.ConfigMastID " +
                               "AND ConfigMast.R=0 and ConfigMast.T=0  WHERE UserConfig.ConfigMastID='" + escapeSqlValue(configMastID) + "' AND " +
                               "UserConfig.AppUserID='" + escapeSqlValue(userID) + "' AND UserConfig.R=0 AND UserConfig.T=0";
            // The same three-tier lookup is written out three times, differing only in where the
            // queries run: a private connection, the caller's transaction, or the caller's
            // connection. A transaction wins over a connection when both are given. A change to
            // one query must be repeated in all three copies and in
            // getConfigByIDUserIDAndConString.
            if (myConnection == null && mytran == null)
            {
                using (IDbConnection connection = db.GetConnection())
                {
                    ds = db.ExecuteDataset(connection, CommandType.Text, strSql);

                    // Moves to the next tier when ds is null or its first table has no rows; when
                    // ds is not null it is expected to contain at least one table.
                    if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                    {
                        // Second tier starts by finding the user's own RuleSetID among AppUser
                        // rows with R and T zero.
                        object obj = db.ExecuteScalar(connection, CommandType.Text, "SELECT RuleSetID FROM AppUser Where AppUserID='" + escapeSqlValue(userID) + "' AND R=0 and T=0");
                        // An unknown user, or a null or empty RuleSetID, falls back to the rule
                        // set of the logged-in session; for example user U2 with no rule set of
                        // their own is resolved under the session's rule set.
                        if (!(obj != null && obj != DBNull.Value && obj.ToString() != string.Empty))
                        {
                            obj = _loginModel.UserModel.ruleSetId;
                        }

                        // Second tier query: UserConfig rows stored against the rule set rather
                        // than a user, with the same join and R/T conditions as the first tier.
                        // obj goes through escapeSqlValue whatever its runtime type.
                        strSql = "SELECT UserConfig.ConfigMastID,UserConfig.ValueType, ISNULL(UserConfig.NumValue,0) AS NumValue,UserConfig.CharValue, UserConfig.CharSubValue,UserConfig.DtValue,UserConfig.AnyValue, ConfigMast.ErrorMessage,UserConfig.ParentID FROM UserConfig " + Settings.dbNoLockString + "  " +
                                 "INNER JOIN ConfigMast " + Settings.dbNoLockString + "  ON UserConfig.ConfigMastID=ConfigMast.ConfigMastID AND ConfigMast.T=0 AND ConfigMast.R=0 WHERE UserConfig.ConfigMastID='" + escapeSqlValue(configMastID) + "' AND " +
                                 "UserConfig.RuleSetID='" + escapeSqlValue(obj) + "' AND UserConfig.R=0 AND UserConfig.T=0";
                        ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                    }

                    // Third tier, reached only when both UserConfig lookups found nothing: the
                    // defaults stored on the ConfigMast row itself. This query has no R/T
                    // condition, so it can return a row the joins of the first two tiers excluded.
                    if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                    {
                        strSql = "SELECT ConfigMastID,ValueType,ISNULL(NumValue,0) AS NumValue,CharValue, CharSubValue,DtValue,AnyValue,ErrorMessage,ParentID FROM ConfigMast " + Settings.dbNoLockString + "  " +
                                 "WHERE ConfigMastID='" + escapeSqlValue(configMastID) + "'";
                        ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                    }
                }
            }
            else
            {
                // Transaction path: every query, including the AppUser lookup, runs on mytran, so
                // all tiers see the caller's uncommitted writes.
                if (mytran != null)
                {
                    ds = db.ExecuteDataset(mytran, CommandType.Text, strSql);

                    if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                    {
                        object obj = db.ExecuteScalar(mytran, CommandType.Text, "SELECT RuleSetID FROM AppUser Where AppUserID='" + escapeSqlValue(userID) + "' AND R=0 and T=0");
                        if (!(obj != null && obj != DBNull.Value && obj.ToString() != string.Empty))
                        {
                            obj = _loginModel.UserModel.ruleSetId;
                        }

                        strSql = "SELECT UserConfig.ConfigMastID,UserConfig.ValueType, ISNULL(UserConfig.NumValue,0) AS NumValue,UserConfig.CharValue, UserConfig.CharSubValue,UserConfig.DtValue,UserConfig.AnyValue, ConfigMast.ErrorMessage,UserConfig.ParentID FROM UserConfig " + Settings.dbNoLockString + "  " +
                                 "INNER JOIN ConfigMast " + Settings.dbNoLockString + "  ON UserConfig.ConfigMastID=ConfigMast.ConfigMastID AND ConfigMast.T=0 AND ConfigMast.R=0 WHERE UserConfig.ConfigMastID='" + escapeSqlValue(configMastID) + "' AND " +
                                 "UserConfig.RuleSetID='" + escapeSqlValue(obj) + "' AND UserConfig.R=0 AND UserConfig.T=0";
                        ds = db.ExecuteDataset(mytran, CommandType.Text, strSql);
                    }

                    if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                    {
                        strSql = "SELECT ConfigMastID,ValueType,ISNULL(NumValue,0) AS NumValue,CharValue, CharSubValue,DtValue,AnyValue,ErrorMessage,ParentID FROM ConfigMast " + Settings.dbNoLockString + "  " +
                                 "WHERE ConfigMastID='" + escapeSqlValue(configMastID) + "'";
                        ds = db.ExecuteDataset(mytran, CommandType.Text, strSql);
                    }
                }
                else
                {
                    // Connection path: the caller's connection is used for every tier and is left
                    // open.
                    ds = db.ExecuteDataset(myConnection, CommandType.Text, strSql);

                    if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                    {
                        object obj = db.ExecuteScalar(myConnection, CommandType.Text, "SELECT RuleSetID FROM AppUser Where AppUserID='" + escapeSqlValue(userID) + "' AND R=0 and T=0");
                        if (!(obj != null && obj != DBNull.Value && obj.ToString() != string.Empty))
                        {
                            obj = _loginModel.UserModel.ruleSetId;
                        }

                        strSql = "SELECT UserConfig.ConfigMastID,UserConfig.ValueType, ISNULL(UserConfig.NumValue,0) AS NumValue,UserConfig.CharValue, UserConfig.CharSubValue,UserConfig.DtValue,UserConfig.AnyValue, ConfigMast.ErrorMessage,UserConfig.ParentID FROM UserConfig " + Settings.dbNoLockString + "  " +
                                 "INNER JOIN ConfigMast " + Settings.dbNoLockString + "  ON UserConfig.ConfigMastID=ConfigMast.ConfigMastID AND ConfigMast.T=0 AND ConfigMast.R=0 WHERE UserConfig.ConfigMastID='" + escapeSqlValue(configMastID) + "' AND " +
                                 "UserConfig.RuleSetID='" + escapeSqlValue(obj) + "' AND UserConfig.R=0 AND UserConfig.T=0";
                        ds = db.ExecuteDataset(myConnection, CommandType.Text, strSql);
                    }

                    if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                    {
                        strSql = "SELECT ConfigMastID,ValueType,ISNULL(NumValue,0) AS NumValue,CharValue, CharSubValue,DtValue,AnyValue,ErrorMessage,ParentID FROM ConfigMast " + Settings.dbNoLockString + "  " +
                                 "WHERE ConfigMastID='" + escapeSqlValue(configMastID) + "'";
                        ds = db.ExecuteDataset(myConnection, CommandType.Text, strSql);
                    }
                }
            }
            // An unknown config ID ends with an empty table; the public getters check the row
            // count and return their defaults.
            return ds;
        }

        /// <summary>
        /// Same three tiers and the same queries as getConfigByIDUserID, always on one connection
        /// of its own, which comes from the default DataBase or from a DataBase built on strConn.
        /// </summary>
        private DataSet getConfigByIDUserIDAndConString(string configMastID, string userID,string strConn)
        {
            DataBase db = new DataBase(_loginModel);
            // Both null and empty strConn keep the default DataBase built on the line above.
            if (strConn != null && strConn != string.Empty)
            {
                // The replacement uses the default provider name with the supplied connection
                // string, so only the target database changes.
                db = new DataBase(DataBase.getDefaultProviderName(), strConn, _loginModel);
            }
            DataSet ds;
            string strSql = "SELECT UserConfig.ConfigMastID,UserConfig.ValueType, ISNULL(UserConfig.NumValue,0) AS NumValue,UserConfig.CharValue,UserConfig.CharSubValue, UserConfig.DtValue,UserConfig.AnyValue,ConfigMast.ErrorMessage,UserConfig.ParentID FROM UserConfig " + Settings.dbNoLockString + "  " +
                               "INNER JOIN ConfigMast " + Settings.dbNoLockString + "  ON UserConfig.ConfigMastID=ConfigMast.ConfigMastID " +
                               "AND ConfigMast.R=0 and ConfigMast.T=0 WHERE UserConfig.ConfigMastID='" + escapeSqlValue(configMastID) + "' AND " +
                               "UserConfig.AppUserID='" + escapeSqlValue(userID) + "' AND UserConfig.R=0 AND UserConfig.T=0";

                using (IDbConnection connection = db.GetConnection())
                {
                    ds = db.ExecuteDataset(connection, CommandType.Text, strSql);

                    if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                    {
                        // The AppUser lookup also runs on this connection, so with strConn set the
                        // user's rule set is read from that other database.
                        object obj = db.ExecuteScalar(connection, CommandType.Text, "SELECT RuleSetID FROM AppUser Where AppUserID='" + escapeSqlValue(userID) + "' AND R=0 and T=0");
                        // When that database has no rule set for the user, the fallback still
                        // comes from the session's own login context.
                        if (!(obj != null && obj != DBNull.Value && obj.ToString() != string.Empty))
                        {
                            obj = _loginModel.UserModel.ruleSetId;
                        }

                        strSql = "SELECT UserConfig.ConfigMastID,UserConfig.ValueType, ISNULL(UserConfig.NumValue,0) AS NumValue,UserConfig.CharValue,UserConfig.CharSubValue, UserConfig.DtValue,UserConfig.AnyValue,ConfigMast.ErrorMessage,UserConfig.ParentID FROM UserConfig " + Settings.dbNoLockString + "  " +
                         "INNER JOIN ConfigMast " + Settings.dbNoLockString + "  ON UserConfig.ConfigMastID=ConfigMast.ConfigMastID AND ConfigMast.T=0  AND ConfigMast.R=0 WHERE UserConfig.ConfigMastID='" + escapeSqlValue(configMastID) + "' AND " +
                         "UserConfig.RuleSetID='" + escapeSqlValue(obj) + "' AND UserConfig.R=0 AND UserConfig.T=0";
                        ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                    }

                    // Last tier as in getConfigByIDUserID: the ConfigMast row with no R/T
                    // condition.
                    if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                    {
                        strSql = "SELECT ConfigMastID,ValueType,ISNULL(NumValue,0) AS NumValue,CharValue, CharSubValue,DtValue,AnyValue,ErrorMessage,ParentID FROM ConfigMast " + Settings.dbNoLockString + "  " +
                                 "WHERE ConfigMastID='" + escapeSqlValue(configMastID) + "'";
                        ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                    }
                }
            
            return ds;
        }
        #endregion

        #region getConfigDSByConfigMastID
        /// <summary>
        /// Gets Config Dataset by ConfigMastId and UserId
        /// </summary>
        /// <param name="configMastID">ConfigMast Id</param>
        /// <param name="userID">UserId</param>
        /// <returns>DataSet contains all the values in UserConfig</returns>
        public DataSet getConfigDSByConfigMastID(string configMastID, string userID)
        {
            // Returns the resolved row with every column the resolver selects, for callers that
            // need ValueType, CharSubValue, ErrorMessage or ParentID rather than one typed value.
            return this.getConfigByIDUserID(configMastID, userID);
        }

        /// <summary>
        /// Gets Config Dataset by ConfigMastId and UserId
        /// </summary>
        /// <param name="configMastID">ConfigMast Id</param>
        /// <param name="userID">UserId</param>
        /// <returns>DataSet contains all the values in UserConfig</returns>
        public DataSet getConfigDSByConfigMastID(string configMastID, string userID, IDbConnection connection, IDbTransaction tran)
        {
            // Same as above but runs on the caller's connection or transaction; a transaction
            // takes priority when both are given.
            return this.getConfigByIDUserID(configMastID, userID, connection, tran);
        }
        #endregion

        #region getAcConfigNByAcMastID
        /// <summary>
        /// Gets the Acconfig by parameters
        /// </summary>
        /// <param name="configMastID">ConfigMast Id</param>
        /// <param name="acMastID">AcMast Id</param>
        /// <param name="userID">User Id</param>
        /// <returns>double</returns>
        public double getAcConfigNByAcMastID(string configMastID, string acMastID, string userID)
        {
            // A missing row or an empty NumValue gives 0; otherwise the text is parsed with the
            // current culture.
            double returnVal = 0;
            DataSet ds = this.getAcConfigByAcMastID(configMastID, acMastID, userID);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objNumValue = ds.Tables[0].Rows[0]["NumValue"];
                returnVal = double.Parse(objNumValue != DBNull.Value && objNumValue != null && objNumValue.ToString() != string.Empty ? objNumValue.ToString() : "0");
            }
            return returnVal;
        }
        #endregion

        #region getAcConfigDByAcMastID
        /// <summary>
        /// Returns the resolved DtValue for the account, or 1 January 1800 when none is found or
        /// the value is empty.
        /// </summary>
        public DateTime getAcConfigDByAcMastID(string configMastID, string acMastID, string userID)
        {
            DateTime returnVal = DateTime.Parse("01/01/1800");
            DataSet ds = this.getAcConfigByAcMastID(configMastID, acMastID, userID);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objDateValue = ds.Tables[0].Rows[0]["DtValue"];
                returnVal = DateTime.Parse(objDateValue != DBNull.Value && objDateValue != null && objDateValue.ToString() != string.Empty ? objDateValue.ToString() : "01/01/1800");
            }
            return returnVal;
        }
        #endregion

        #region getAcConfigSByAcMastID
        /// <summary>
        /// Returns the resolved CharValue for the account, or an empty string for a missing row or
        /// a NULL value.
        /// </summary>
        public string getAcConfigSByAcMastID(string configMastID, string acMastID, string userID)
        {
            string returnVal = string.Empty;
            DataSet ds = this.getAcConfigByAcMastID(configMastID, acMastID, userID);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objCharValue = ds.Tables[0].Rows[0]["CharValue"];
                returnVal = objCharValue != DBNull.Value && objCharValue != null ? objCharValue.ToString() : string.Empty;
            }
            return returnVal;
        }
        #endregion

        #region getAcConfigByAcMastID
        /// <summary>
        /// Gets the Account config dataset By configMastId and Account master Id
        /// </summary>
        /// <param name="configMastId">ConfigMastId</param>
        /// <param name="acMastID">Account master Id</param>
        /// <returns>Account config Dataset</returns>
        private DataSet getAcConfigByAcMastID(string configMastID, string acMastID, string userID)
        {
            // One connection serves up to seven queries; each tier runs only when the previous one
            // returned nothing.
            DataBase db = new DataBase(_loginModel);
            DataSet ds;
            //Account config taken based on hierarchy of Account master
            string strSql = "SELECT ValueType,NumValue,DtValue,CharValue,CharSubValue FROM UserConfig WHERE ConfigMastID='"
                            + escapeSqlValue(configMastID) + "' AND AcMastID='" + escapeSqlValue(acMastID) + "' AND AppUserID='" + escapeSqlValue(userID) + "' AND R=0 AND T=0 Order By EDT DESC";
            // Precedence, stopping at the first tier that returns rows: account with user, account
            // with no user, the account's activity with then without user, its super ID with then
            // without user, and finally the ConfigMast default. Example: account A with activity X
            // and super S and only a user-less row for S runs six queries, and the sixth returns
            // S's row.
            using (IDbConnection connection = db.GetConnection())
            {
                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                // The first two tiers sort by EDT descending, so when several rows match, row 0
                // read by the getters is the most recently stamped one.
                if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                {
                    // Account-level default shared by all users: the same account with AppUserID
                    // NULL.
                    strSql = "SELECT ValueType,NumValue,DtValue,CharValue,CharSubValue  FROM UserConfig " + Settings.dbNoLockString + "  WHERE ConfigMastID='"
                             + escapeSqlValue(configMastID) + "' AND AcMastID='" + escapeSqlValue(acMastID) + "' AND AppUserID IS NULL AND R=0 AND T=0 Order By EDT DESC";
                    ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                    if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                    {
                        // Looks up the account's activity and super IDs; only accounts with R and
                        // T zero count.
                        strSql = "SELECT AcActID,AcSuperID FROM AcMast " + Settings.dbNoLockString + "  WHERE AcMastID='" + escapeSqlValue(acMastID) + "' AND R=0 AND T=0";
                        DataSet dsIds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                        // An unknown account skips the four activity and super tiers, leaving only
                        // the ConfigMast default below.
                        if (dsIds.Tables[0].Rows.Count > 0)
                        {
                        // Activity tier with user; both IDs come from the first AcMast row.
                        strSql = "SELECT ValueType,NumValue,DtValue,CharValue,CharSubValue  FROM UserConfig " + Settings.dbNoLockString + "  WHERE ConfigMastID='"
                                 + escapeSqlValue(configMastID) + "' AND AcActID='" + escapeSqlValue(dsIds.Tables[0].Rows[0]["AcActID"]) + "' AND AppUserID='" + escapeSqlValue(userID) + "' AND R=0 AND T=0";
                        ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                        if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                        {
                            // From this tier on CharSubValue is not selected; the getters read
                            // only NumValue, DtValue and CharValue, which every tier returns.
                            strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM UserConfig " + Settings.dbNoLockString + " WHERE ConfigMastID='"
                                     + escapeSqlValue(configMastID) + "' AND AcActID='" + escapeSqlValue(dsIds.Tables[0].Rows[0]["AcActID"]) + "' AND AppUserID IS NULL AND R=0 AND T=0";
                            ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                            if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                            {
                                // Super tier with user, reached only when neither activity tier
                                // matched.
                                strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM UserConfig " + Settings.dbNoLockString + " WHERE ConfigMastID='"
                                         + escapeSqlValue(configMastID) + "' AND AcSuperID='" + escapeSqlValue(dsIds.Tables[0].Rows[0]["AcSuperID"]) + "' AND AppUserID='" + escapeSqlValue(userID) + "'AND R=0 AND T=0";
                                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                                if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                                {
                                    strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM UserConfig WHERE ConfigMastID='"
                                             + escapeSqlValue(configMastID) + "' AND AcSuperID='" + escapeSqlValue(dsIds.Tables[0].Rows[0]["AcSuperID"]) + "' AND AppUserID IS NULL AND R=0 AND T=0";
                                    ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                                }
                            }
                        }
                        }
                    }
                }
                // Last resort for every path, including an unknown account: the ConfigMast
                // default, selected by ID alone.
                if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                {
                    strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM ConfigMast " + Settings.dbNoLockString + "  WHERE ConfigMastID='" + escapeSqlValue(configMastID) + "'";
                    ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                }
            }
            return ds;
        }
        #endregion

        #region getAcConfigNByAcActID
        /// <summary>
        /// Same conversion as getAcConfigNByAcMastID, but resolution starts at the activity ID,
        /// skipping the account tiers.
        /// </summary>
        public double getAcConfigNByAcActID(string configMastID, string acActID, string userID)
        {
            double returnVal = 0;
            DataSet ds = this.getAcConfigByAcActID(configMastID, acActID, userID);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objNumValue = ds.Tables[0].Rows[0]["NumValue"];
                returnVal = double.Parse(objNumValue != DBNull.Value && objNumValue != null && objNumValue.ToString() != string.Empty ? objNumValue.ToString() : "0");
            }
            return returnVal;
        }
        #endregion

        #region getAcConfigDByAcActID
        /// <summary>
        /// Returns the activity-level DtValue, or 1 January 1800 when nothing usable is found.
        /// </summary>
        public DateTime getAcConfigDByAcActID(string configMastID, string acActID, string userID)
        {
            DateTime returnVal = DateTime.Parse("01/01/1800");
            DataSet ds = this.getAcConfigByAcActID(configMastID, acActID, userID);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objDateValue = ds.Tables[0].Rows[0]["DtValue"];
                returnVal = DateTime.Parse(objDateValue != DBNull.Value && objDateValue != null && objDateValue.ToString() != string.Empty ? objDateValue.ToString() : "01/01/1800");
            }
            return returnVal;
        }
        #endregion

        #region getAcConfigSByAcActID
        /// <summary>
        /// Returns the activity-level CharValue, or an empty string for a missing row or NULL
        /// value.
        /// </summary>
        public string getAcConfigSByAcActID(string configMastID, string acActID, string userID)
        {
            string returnVal = string.Empty;
            DataSet ds = this.getAcConfigByAcActID(configMastID, acActID, userID);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objCharValue = ds.Tables[0].Rows[0]["CharValue"];
                returnVal = objCharValue != DBNull.Value && objCharValue != null ? objCharValue.ToString() : string.Empty;
            }
            return returnVal;
        }
        #endregion

        #region getAcConfigByAcActID
        /// <summary>
        /// Gets the Account config dataset By configMastId and Account Activity Id
        /// </summary>
        /// <param name="configMastId">ConfigMastId</param>
        /// <param name="acActID">Account Activity Id</param>
        /// <returns>Account config Dataset</returns>
        private DataSet getAcConfigByAcActID(string configMastID, string acActID, string userID)
        {
            // Three tiers on one connection: activity with user, activity with no user, then the
            // ConfigMast default.
            DataBase db = new DataBase(_loginModel);
            DataSet ds;
            // No ORDER BY here, so when several rows match the first one returned is left to the
            // database.
            string strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM UserConfig " + Settings.dbNoLockString + "  " +
                            "WHERE ConfigMastID='" + escapeSqlValue(configMastID) + "' AND AcActID='" + escapeSqlValue(acActID) + "' AND " +
                            "AppUserID='" + escapeSqlValue(userID) + "' AND R=0 AND T=0";
            using (IDbConnection connection = db.GetConnection())
            {
                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                // Falls back to the row shared by all users of this activity.
                if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                {
                    strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM UserConfig  " + Settings.dbNoLockString + "  WHERE" +
                    " ConfigMastID='" + escapeSqlValue(configMastID) + "' AND AcActID='" + escapeSqlValue(acActID) + "' AND AppUserID IS NULL AND R=0 AND T=0";
                    ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                }
                // Reached when neither activity row exists; the ConfigMast row is found by ID
                // alone.
                if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                {
                    strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM ConfigMast " + Settings.dbNoLockString + "  " +
                             "WHERE ConfigMastID='" + escapeSqlValue(configMastID) + "'";
                    ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                }
            }
            return ds;
        }
        #endregion

        #region getAcConfigNByAcSuperID
        /// <summary>
        /// Gets the Account value by configmast.
        /// </summary>
        /// <param name="configMastID">Config id</param>
        /// <param name="acSuperID">AcSuperID</param>
        /// <param name="userID">user id</param>
        /// <returns></returns>
        public double getAcConfigNByAcSuperID(string configMastID, string acSuperID, string userID)
        {
            // Same pattern starting at the super ID: a missing row or empty NumValue gives 0.
            double returnVal = 0;
            DataSet ds = this.getAcConfigByAcSuperID(configMastID, acSuperID, userID);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objNumValue = ds.Tables[0].Rows[0]["NumValue"];
                returnVal = double.Parse(objNumValue != DBNull.Value && objNumValue != null && objNumValue.ToString() != string.Empty ? objNumValue.ToString() : "0");
            }
            return returnVal;
        }
        #endregion

        #region getAcConfigDByAcSuperID
        public DateTime getAcConfigDByAcSuperID(string configMastID, string acSuperID, string userID)
        {
            DateTime returnVal = DateTime.Parse("01/01/1800");
            DataSet ds = this.getAcConfigByAcSuperID(configMastID, acSuperID, userID);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objDateValue = ds.Tables[0].Rows[0]["DtValue"];
                returnVal = DateTime.Parse(objDateValue != DBNull.Value && objDateValue != null && objDateValue.ToString() != string.Empty ? objDateValue.ToString() : "01/01/1800");
            }
            return returnVal;
        }
        #endregion

        #region getAcConfigSByAcSuperID
        public string getAcConfigSByAcSuperID(string configMastID, string acSuperID, string userID)
        {
            string returnVal = string.Empty;
            DataSet ds = this.getAcConfigByAcSuperID(configMastID, acSuperID, userID);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objCharValue = ds.Tables[0].Rows[0]["CharValue"];
                returnVal = objCharValue != DBNull.Value && objCharValue != null ? objCharValue.ToString() : string.Empty;
            }
            return returnVal;
        }
        #endregion

        #region getAcConfigByAcSuperID
        /// <summary>
        /// Gets the Account config dataset By configMastId and Account super Id
        /// </summary>
        /// <param name="configMastId">ConfigMastId</param>
        /// <param name="acSuperID">Account Super Id</param>
        /// <returns>Account config Dataset</returns>
        private DataSet getAcConfigByAcSuperID(string configMastID, string acSuperID, string userID)
        {
            // Three tiers on one connection: super ID with user, super ID with no user, then the
            // ConfigMast default.
            DataBase db = new DataBase(_loginModel);

            DataSet ds;
            // No ORDER BY, so with several matches the row picked by the getters is left to the
            // database.
            string strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM UserConfig " + Settings.dbNoLockString + "  " +
                            "WHERE ConfigMastID='" + escapeSqlValue(configMastID) + "' AND AcSuperID='" + escapeSqlValue(acSuperID) + "' AND " +
                            "AppUserID='" + escapeSqlValue(userID) + "' AND R=0 AND T=0";

            using (IDbConnection connection = db.GetConnection())
            {
                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                // Falls back to the row shared by all users of this super ID.
                if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                {
                    strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM UserConfig  " + Settings.dbNoLockString + "  WHERE" +
                    " ConfigMastID='" + escapeSqlValue(configMastID) + "' AND AcSuperID='" + escapeSqlValue(acSuperID) + "' AND AppUserID IS NULL AND R=0 AND T=0";
                    ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                }
                // Final tier: the ConfigMast default for the config.
                if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                {
                    strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM ConfigMast " + Settings.dbNoLockString + "  " +
                             "WHERE ConfigMastID='" + escapeSqlValue(configMastID) + "'";
                    ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                }
            }
            return ds;
        }
        #endregion

        #region getConfigObjectByID
        /// <summary>
        /// Gets the ConfigObject(Model) by the ConfigMastId
        /// </summary>
        /// <param name="configMastID">Configmast Id</param>
        /// <returns>ConfigObject(model)</returns>
        public Config getConfigObjectByID(string configMastID)
        {
            // Uses the logged-in user's ID, so the result follows the session's user, rule set and
            // ConfigMast tiers.
            return getConfigObjectByID(configMastID, _loginModel.UserId);
        }
        #endregion

        #region getConfigObjectByID
        /// <summary>
        /// Gets the ConfigObject(Model) by the ConfigMastId
        /// </summary>
        /// <param name="configMastID">Configmast Id</param>
        /// <returns>ConfigObject(model)</returns>
        public Config getConfigObjectByID(string configMastID, string userID)
        {
            // A new Config is returned even when nothing is found; its fields then keep whatever
            // Config sets by default.
            Config config = new Config();
            DataSet ds = this.getConfigByIDUserID(configMastID, userID);
            // Only the first resolved row is read, taken from the first tier that returned rows.
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                DataRow drConfig = ds.Tables[0].Rows[0];
                config.valueType = drConfig["ValueType"] != DBNull.Value && drConfig["ValueType"] != null ? drConfig["ValueType"].ToString() : null;
                // numValue and intNumValue both come from NumValue; a NULL gives 0.
                config.numValue = drConfig["NumValue"] != DBNull.Value && drConfig["NumValue"] != null ? Convert.ToDecimal(drConfig["NumValue"]) : 0;
                // Convert.ToInt32 rounds to the nearest integer with ties going to the even one,
                // so 2.5 gives 2 and 3.5 gives 4, and a value outside the int range throws
                // OverflowException.
                config.intNumValue = drConfig["NumValue"] != DBNull.Value && drConfig["NumValue"] != null ? Convert.ToInt32(drConfig["NumValue"]) : 0;
                config.charValue = drConfig["CharValue"] != DBNull.Value && drConfig["CharValue"] != null ? drConfig["CharValue"].ToString() : null;
                config.charSubValue = drConfig["CharSubValue"] != DBNull.Value && drConfig["CharSubValue"] != null ? drConfig["CharSubValue"].ToString() : null;
                // DtValue is cast directly, so a non-null value must already be a DateTime; DBNull
                // gives the 1800 default.
                config.dtValue = drConfig["DtValue"] != DBNull.Value && drConfig["DtValue"] != null ? (DateTime)drConfig["DtValue"] : DateTime.Parse("01/01/1800");
            }
            return config;
        }
        #endregion

        #region getAcConfigDByAcMastIDForBranch
        /// <summary>
        /// Branch-specific version of getAcConfigDByAcMastID: a date resolved for one location, or
        /// 1 January 1800 when none is usable.
        /// </summary>
        public DateTime getAcConfigDByAcMastIDForBranch(string configMastID, string acMastID, string userID,string strLocId)
        {
            DateTime returnVal = DateTime.Parse("01/01/1800");
            DataSet ds = this.getAcConfigByAcMastIDForBranch(configMastID, acMastID, userID, strLocId);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objDateValue = ds.Tables[0].Rows[0]["DtValue"];
                returnVal = DateTime.Parse(objDateValue != DBNull.Value && objDateValue != null && objDateValue.ToString() != string.Empty ? objDateValue.ToString() : "01/01/1800");
            }
            return returnVal;
        }
        #endregion

        #region getAcConfigByAcMastIDForBranch
        /// <summary>
        /// Same six-tier account hierarchy as getAcConfigByAcMastID, but against
        /// UserConfigForBranch with every tier also restricted to strLocId, and with
        /// ConfigMastForBranch for that location as the final default.
        /// </summary>
        private DataSet getAcConfigByAcMastIDForBranch(string configMastID, string acMastID, string userID,string strLocId)
        {
            DataBase db = new DataBase(_loginModel);
            DataSet ds;
           
            // The first two tiers sort by EDT descending, so the newest matching row comes first
            // for the location.
            string strSql = "SELECT ValueType,NumValue,DtValue,CharValue,CharSubValue FROM UserConfigForBranch WHERE ConfigMastID='"
                            + escapeSqlValue(configMastID) + "' AND AcMastID='" + escapeSqlValue(acMastID) + "' AND AppUserID='" + escapeSqlValue(userID) + "' AND R=0 AND T=0  and LocID ='" + escapeSqlValue(strLocId) + "' Order By EDT DESC";
            using (IDbConnection connection = db.GetConnection())
            {
                // All queries share this one connection and stop at the first tier that returns
                // rows.
                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                {
                    strSql = "SELECT ValueType,NumValue,DtValue,CharValue,CharSubValue  FROM UserConfigForBranch " + Settings.dbNoLockString + "  WHERE ConfigMastID='"
                             + escapeSqlValue(configMastID) + "' AND AcMastID='" + escapeSqlValue(acMastID) + "' AND AppUserID IS NULL AND R=0 AND T=0 and LocID ='" + escapeSqlValue(strLocId) + "' Order By EDT DESC";
                    ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                    if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                    {
                        // Fetches the account's activity and super IDs, which the next four tiers
                        // read from row 0 of the result.
                        strSql = "SELECT AcActID,AcSuperID FROM AcMast " + Settings.dbNoLockString + "  WHERE AcMastID='" + escapeSqlValue(acMastID) + "' AND R=0 AND T=0";
                        DataSet dsIds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                        strSql = "SELECT ValueType,NumValue,DtValue,CharValue,CharSubValue  FROM UserConfigForBranch " + Settings.dbNoLockString + "  WHERE ConfigMastID='"
                                 + escapeSqlValue(configMastID) + "' AND AcActID='" + escapeSqlValue(dsIds.Tables[0].Rows[0]["AcActID"]) + "' AND AppUserID='" + escapeSqlValue(userID) + "' AND R=0 AND T=0 and LocID ='" + escapeSqlValue(strLocId) + "'";
                        ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                        if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                        {
                            strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM UserConfigForBranch " + Settings.dbNoLockString + " WHERE ConfigMastID='"
                                     + escapeSqlValue(configMastID) + "' AND AcActID='" + escapeSqlValue(dsIds.Tables[0].Rows[0]["AcActID"]) + "' AND AppUserID IS NULL AND R=0 AND T=0 and LocID ='" + escapeSqlValue(strLocId) + "'";
                            ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                            if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                            {
                                strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM UserConfigForBranch " + Settings.dbNoLockString + " WHERE ConfigMastID='"
                                         + escapeSqlValue(configMastID) + "' AND AcSuperID='" + escapeSqlValue(dsIds.Tables[0].Rows[0]["AcSuperID"]) + "' AND AppUserID='" + escapeSqlValue(userID) + "'AND R=0 AND T=0 and LocID ='" + escapeSqlValue(strLocId) + "'";
                                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                                if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                                {
                                    strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM UserConfigForBranch WHERE ConfigMastID='"
                                             + escapeSqlValue(configMastID) + "' AND AcSuperID='" + escapeSqlValue(dsIds.Tables[0].Rows[0]["AcSuperID"]) + "' AND AppUserID IS NULL AND R=0 AND T=0 and LocID ='" + escapeSqlValue(strLocId) + "'";
                                    ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                                }
                            }
                        }
                    }
                }
                // The default also depends on the location: a ConfigMastForBranch row for this
                // config and LocID. Without one the table is empty and the wrapper returns the
                // 1800 date.
                if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                {
                    strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM ConfigMastForBranch " + Settings.dbNoLockString + "  WHERE ConfigMastID='" + escapeSqlValue(configMastID) + "' and LocID ='" + escapeSqlValue(strLocId) + "'";
                    ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                }
            }
            return ds;
        }
        #endregion

        #region getConfigSubListByConfigMastId
        /// <summary>
        /// Gets the sub config list by ConfigmastId
        /// </summary>
        /// <param name="configMastId">The Cofigmast Id</param>
        /// <returns>the cofigsub dataset contains all the records and empty dataset if there is no records</returns>
        public DataSet getConfigSubListByConfigMastId(string configMastId, IDbConnection connection)
        {
            // Returns every ConfigSub row of the config with R and T zero; no rows gives an empty
            // table rather than null.
            DataBase db = new DataBase(_loginModel);
            DataSet ds;
            string strSql = "select ConfigSubId, ConfigCode, AnyValue from ConfigSub " + Settings.dbNoLockString + "  where ConfigMastID='" + escapeSqlValue(configMastId) + "' and R=0 and T=0";
            // A null connection makes the method open one of its own; a caller's connection is
            // used as given and left open.
            if (connection == null)
            {
                // The using is bound to the parameter variable after it is reassigned, so only the
                // connection created here is disposed.
                using (connection = db.GetConnection())
                {
                    ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                }
            }
            else
            {
                // Caller's connection path; no transaction is taken, so the read cannot join a
                // caller's transaction.
                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Gets the sub config list by ConfigmastId
        /// </summary>
        /// <param name="configMastId">The Cofigmast Id</param>
        /// <returns>the cofigsub dataset contains all the records and empty dataset if there is no records</returns>
        public DataSet getConfigSubListByConfigMastId(string configMastId)
        {
            // Null connection selects the branch that opens and disposes its own connection.
            return this.getConfigSubListByConfigMastId(configMastId, null);
        }
        #endregion

        #region getConfigSubCValue
        /// <summary>
        /// Gets the Configsub anyvalue
        /// </summary>
        /// <param name="strConfigSubID"></param>
        /// <returns></returns>
        public string getConfigSubCValue(string strConfigSubID)
        {
            // Looks the sub-value up by its own ID with no R/T condition; a missing row or a NULL
            // value gives an empty string.
            string strSql = "select anyValue from ConfigSub where ConfigSubID = '" + escapeSqlValue(strConfigSubID) + "'";

            object obj;

            DataBase db = new DataBase(_loginModel);
            using (IDbConnection connection = db.GetConnection())
            {
                obj = db.ExecuteScalar(connection, CommandType.Text, strSql);
            }
            return (obj != null && obj != DBNull.Value) ? obj.ToString() : string.Empty;
        }

        /// <summary>
        /// Gets the ConfigSub char value
        /// </summary>
        /// <param name="configMastId">configmast id</param>
        /// <param name="configCode">config code</param>
        /// <returns>char value</returns>
        public string getConfigSubCValue(string configMastId, string configCode)
        {
            // Matches by config and code with R and T zero; a missing row or a NULL value gives an
            // empty string.
            string strSql = "select anyValue from ConfigSub where ConfigMastID = '" + escapeSqlValue(configMastId) + "' and ConfigCode='" + escapeSqlValue(configCode) + "' and R=0 and T=0";
            object obj;

            DataBase db = new DataBase(_loginModel);
            using (IDbConnection connection = db.GetConnection())
            {
                obj = db.ExecuteScalar(connection, CommandType.Text, strSql);
            }
            return (obj != null && obj != DBNull.Value) ? obj.ToString() : string.Empty;
        }
        #endregion

        #region getAcConfigNByLocID
        /// <summary>
        /// Gets the config value based on the loc acconfig
        /// </summary>
        /// <param name="configMastID">config mast id</param>
        /// <param name="strLocId">location Id based on which we get the config</param>
        /// <returns>double</returns>
        public double getAcConfigNByLocID(string configMastID, string strLocId)
        {
            // A missing row or an empty NumValue gives 0; otherwise the text is parsed with the
            // current culture.
            double returnVal = 0;
            DataSet ds = this.getAcConfigByLocId(configMastID, strLocId);
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                object objNumValue = ds.Tables[0].Rows[0]["NumValue"];
                returnVal = double.Parse(objNumValue != DBNull.Value && objNumValue != null && objNumValue.ToString() != string.Empty ? objNumValue.ToString() : "0");
            }
            return returnVal;
        }
        #endregion

        #region getAcConfigByLocId
        /// <summary>
        /// Gets the config dataset based on the LocId config
        /// </summary>
        /// <param name="configMastID">config mast Id</param>
        /// <param name="strLocID">Loc Id based on which we get the config</param>
        /// <returns>config Dataset</returns>
        private DataSet getAcConfigByLocId(string configMastID, string strLocID)
        {
            DataBase db = new DataBase(_loginModel);
            DataSet ds;

            // First tier: any UserConfig row for the config whose ConfigLocID equals the location,
            // whatever its user or account; no ORDER BY, so with several matches the first is left
            // to the database.
            string strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM UserConfig " + Settings.dbNoLockString + "  " +
                            "WHERE ConfigMastID='" + escapeSqlValue(configMastID) + "' AND ConfigLocID='" + escapeSqlValue(strLocID) + "' AND R=0 AND T=0";
            using (IDbConnection connection = db.GetConnection())
            {
                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                // Falls back to the ConfigMast default when the location has no row.
                if (ds == null || (ds != null && !(ds.Tables[0].Rows.Count > 0)))
                {
                    strSql = "SELECT ValueType,NumValue,DtValue,CharValue FROM ConfigMast " + Settings.dbNoLockString + "  " +
                             "WHERE ConfigMastID='" + escapeSqlValue(configMastID) + "'";
                    ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
                }
            }
            return ds;
        }
        #endregion

        #region getConfigNByParameter
        /// <summary>
        /// get Account Config in accordance to the precedence of input parameter of LocID, SecID, AcMastId, AcActID, AcSuperID, RuleSetID, AppUserID parameters
        /// </summary>
        public double getConfigNByParameter(string configMastid, string appUserID, string acMastId,
            string acActId, string acSuperID, string locId, string secID, string rolemastid)
        {
            // Passes null for the date, connection and transaction and delegates to the
            // eleven-argument overload, which runs the procedure on a private connection.
            return getConfigNByParameter(configMastid, appUserID, acMastId, acActId, acSuperID, locId, secID, rolemastid, null, null, null);
        }

        /// <summary>
        /// get Account Config in accordance to the precedence of input parameter of LocID, SecID, AcMastId, AcActID, AcSuperID, RuleSetID, AppUserID parameters
        /// </summary>
        public double getConfigNByParameter(string configMastid, string appUserID, string acMastId,
            string acActId, string acSuperID, string locId, string secID, string rolemastid, string dt)
        {
            // Adds a date and delegates with null connection and transaction.
            return getConfigNByParameter(configMastid, appUserID, acMastId, acActId, acSuperID, locId, secID, rolemastid, dt, null, null);
        }

        /// <summary>
        /// get Account Config in accordance to the precedence of input parameter of LocID, SecID, AcMastId, AcActID, AcSuperID, RuleSetID, AppUserID parameters
        /// </summary>
        public double getConfigNByParameter(string configMastid, string appUserID, string acMastId,
            string acActId, string acSuperID, string locId, string secID, string rolemastid, string dt, IDbConnection connection)
        {
            // Null transaction means the procedure runs on the caller's connection, which stays
            // open.
            return getConfigNByParameter(configMastid, appUserID, acMastId, acActId, acSuperID, locId, secID, rolemastid, dt, connection, null);
        }

        /// <summary>
        /// Gets the Config by Parameter.
        /// </summary>
        /// <param name="configMastid">The config mastid.</param>
        /// <param name="appUserID">The app user ID.</param>
        /// <param name="acMastId">The ac mast id.</param>
        /// <param name="acActId">The ac act id.</param>
        /// <param name="acSuperID">The ac super ID.</param>
        /// <param name="locId">The loc id.</param>
        /// <param name="secID">The sec ID.</param>
        /// <returns></returns>
        public double getConfigNByParameter(string configMastid, string appUserID, string acMastId,
            string acActId, string acSuperID, string locId, string secID, string rolemastid
            , string dt, IDbTransaction tran)
        {
            // Null connection plus tran makes the procedure run inside the caller's transaction.
            return getConfigNByParameter(configMastid, appUserID, acMastId, acActId, acSuperID, locId, secID, rolemastid, dt, null, tran);
        }

        /// <summary>
        /// Gets the NumValue for the config by parameters
        /// </summary>
        /// <param name="configMastid">configmast id</param>
        /// <param name="appUserID">appuser Id</param>
        /// <param name="acMastId">acmast id</param>
        /// <param name="acActId">acactId</param>
        /// <param name="acSuperID">acsuperid</param>
        /// <param name="locId">locationid</param>
        /// <param name="secID">sectionid</param>
        /// <param name="connection">connection</param>
        /// <param name="tran">transaction</param>
        /// <returns>returns NumValue</returns>
        public double getConfigNByParameter(string configMastid, string appUserID, string acMastId,
            string acActId, string acSuperID, string locId, string secID, string rolemastid
            , string dt, IDbConnection connection, IDbTransaction tran)
        {
            // Resolution of the account, location, section, role and user precedence happens in
            // the stored procedure, not in C#.
            DataSet ds = getConfigByParameter(configMastid, appUserID, acMastId, acActId, acSuperID, locId, secID, rolemastid, dt, connection, tran);

            double returnVal = 0;
            // When ds is not null it must hold at least one table; an empty first table leaves the
            // default 0.
            if (ds != null && ds.Tables[0].Rows.Count != 0)
            {
                object objNumValue = ds.Tables[0].Rows[0]["NumValue"];
                returnVal = double.Parse(objNumValue != DBNull.Value && objNumValue != null && objNumValue.ToString() != string.Empty ? objNumValue.ToString() : "0");
            }
            return returnVal;
        }

        /// <summary>
        /// Gets the Config by Parameter.
        /// </summary>
        /// <param name="configMastid">The config mastid.</param>
        /// <param name="appUserID">The app user ID.</param>
        /// <param name="acMastId">The ac mast id.</param>
        /// <param name="acActId">The ac act id.</param>
        /// <param name="acSuperID">The ac super ID.</param>
        /// <param name="locId">The loc id.</param>
        /// <param name="secID">The sec ID.</param>
        /// <returns></returns>
        public DateTime getConfigDByParameter(string configMastid, string appUserID, string acMastId,
            string acActId, string acSuperID, string locId, string secID, string rolemastid)
        {
            // Null connection selects the branch with a private connection.
            return getConfigDByParameter(configMastid, appUserID, acMastId, acActId, acSuperID, locId, secID, rolemastid, null);
        }

        /// <summary>
        /// Gets the Datetime for the config by parameters
        /// </summary>
        /// <param name="configMastid">configmast id</param>
        /// <param name="appUserID">appuser Id</param>
        /// <param name="acMastId">acmast id</param>
        /// <param name="acActId">acactId</param>
        /// <param name="acSuperID">acsuperid</param>
        /// <param name="locId">locationid</param>
        /// <param name="secID">sectionid</param>
        /// <param name="connection">connection</param>
        /// <returns>returns DateValue</returns>
        public DateTime getConfigDByParameter(string configMastid, string appUserID, string acMastId,
            string acActId, string acSuperID, string locId, string secID, string rolemastid, IDbConnection connection)
        {
            // Passes null for the date and the transaction, so the procedure runs on the caller's
            // connection when one is given.
            DataSet ds = getConfigByParameter(configMastid, appUserID, acMastId, acActId, acSuperID, locId, secID, rolemastid, null, connection, null);

            // 1 January 1800 is returned when the procedure returns no row or an empty DtValue.
            DateTime returnVal = DateTime.Parse("01/01/1800");
            if (ds != null && ds.Tables[0].Rows.Count != 0)
            {
                object objDateValue = ds.Tables[0].Rows[0]["DtValue"];
                returnVal = DateTime.Parse(
                    objDateValue != DBNull.Value && objDateValue != null && objDateValue.ToString() != string.Empty ? objDateValue.ToString() : "01/01/1800");
            }
            return returnVal;
        }

        /// <summary>
        /// Gets the Config by Parameter.
        /// </summary>
        /// <param name="configMastid">The config mastid.</param>
        /// <param name="appUserID">The app user ID.</param>
        /// <param name="acMastId">The ac mast id.</param>
        /// <param name="acActId">The ac act id.</param>
        /// <param name="acSuperID">The ac super ID.</param>
        /// <param name="locId">The loc id.</param>
        /// <param name="secID">The sec ID.</param>
        /// <returns></returns>
        public string getConfigSByParameter(string configMastid, string appUserID, string acMastId,
            string acActId, string acSuperID, string locId, string secID, string rolemastid)
        {
            // Runs the procedure on a private connection with no date; a missing row or a NULL
            // CharValue gives an empty string.
            DataSet ds = getConfigByParameter(configMastid, appUserID, acMastId, acActId, acSuperID, locId, secID, rolemastid, null, null, null);

            string returnVal = string.Empty;
            if (ds != null && ds.Tables[0].Rows.Count != 0)
            {
                object objCharValue = ds.Tables[0].Rows[0]["CharValue"];
                returnVal = objCharValue != DBNull.Value && objCharValue != null ? objCharValue.ToString() : string.Empty;
            }
            return returnVal;
        }
        #endregion

        #region getConfigByParameter
        /// <summary>
        /// get Account Config in accordance to the precedence of input parameter of LocID, SecID, AcMastId, AcActID, AcSuperID, RuleSetID, AppUserID parameters
        /// </summary>
        private DataSet getConfigByParameter(string configMastid, string appUserID, string acMastId,
            string acActId, string acSuperID, string locId, string secID, string rolemastid)
        {
            // Delegates with date, connection and transaction all null.
            return getConfigByParameter(configMastid, appUserID, acMastId, acActId, acSuperID, locId, secID, rolemastid, null, null, null);
        }

        /// <summary>
        /// get Account Config in accordance to the precedence of input parameter of LocID, SecID, AcMastId, AcActID, AcSuperID, RuleSetID, AppUserID parameters
        /// </summary>
        private DataSet getConfigByParameter(string configMastid, string appUserID, string acMastId,
            string acActId, string acSuperID, string locId, string secID, string rolemastid, string dt)
        {
            return getConfigByParameter(configMastid, appUserID, acMastId, acActId, acSuperID, locId, secID, rolemastid, dt, null, null);
        }

        /// <summary>
        /// Gets the Config Value by passing other parameters
        /// </summary>
        /// <param name="configMastid">config mast id</param>
        /// <param name="appUserID">appuser Id</param>
        /// <param name="acMastId">acmast id</param>
        /// <param name="acActId">acactId</param>
        /// <param name="acSuperID">acsuperid</param>
        /// <param name="locId">locationid</param>
        /// <param name="secID">sectionid</param>
        /// <param name="myconnection">connection</param>
        /// <param name="mytran">transaction</param>
        /// <returns>dataset contains the configdetails</returns>
        private DataSet getConfigByParameter(string configMastid, string appUserID, string acMastId,
            string acActId, string acSuperID, string locId, string secID, string rolemastid,
            string dt, IDbConnection myconnection, IDbTransaction mytran)
        {
            // A null or empty location is replaced with Settings.companyInfo.ActivePHID before the
            // call, so the procedure receives that location instead.
            if (string.IsNullOrEmpty(locId))
            {
                locId = Settings.companyInfo.ActivePHID;
            }

            // Replaced by the ExecuteDataset result on every path that completes; on failure the
            // exception is rethrown and this empty set is never returned.
            DataSet ds = new DataSet();

            DataBase db = new DataBase(_loginModel);
            try
            {
                DbCommand cmd;
                // Same branching as the other resolvers: private connection when neither is given,
                // otherwise the caller's transaction, or the caller's connection. The nine
                // parameters are added identically in both branches, so a parameter change must be
                // made in both.
                if (myconnection == null && mytran == null)
                {
                    using (IDbConnection connection = db.GetConnection())
                    {
                        // Each ID is sent as a typed parameter rather than joined into SQL text,
                        // so no escaping is applied here.
                        cmd = db.getStoredProcCommand("GetConfigValue");
                        cmd.CommandType = CommandType.StoredProcedure;
                        db.addInParameter(cmd, "@ConfigMastid", DbType.String, configMastid);
                        db.addInParameter(cmd, "@LocId", DbType.String, locId);
                        db.addInParameter(cmd, "@AcMastId", DbType.String, acMastId);
                        db.addInParameter(cmd, "@AppUserID", DbType.String, appUserID);
                        db.addInParameter(cmd, "@AcActId", DbType.String, acActId);
                        db.addInParameter(cmd, "@AcSuperID", DbType.String, acSuperID);
                        db.addInParameter(cmd, "@SecID", DbType.String, secID);
                        db.addInParameter(cmd, "@rolemastid", DbType.String, rolemastid);
                        // dt is a string passed with DbType.DateTime, so it must be null or hold
                        // text that converts to a date.
                        db.addInParameter(cmd, "@dt", DbType.DateTime, dt);
                        ds = db.ExecuteDataset(connection, cmd);
                    }
                }
                else
                {
                    cmd = db.getStoredProcCommand("GetConfigValue");
                    cmd.CommandType = CommandType.StoredProcedure;
                    db.addInParameter(cmd, "@ConfigMastid", DbType.String, configMastid);
                    db.addInParameter(cmd, "@LocId", DbType.String, locId);
                    db.addInParameter(cmd, "@AcMastId", DbType.String, acMastId);
                    db.addInParameter(cmd, "@AppUserID", DbType.String, appUserID);
                    db.addInParameter(cmd, "@AcActId", DbType.String, acActId);
                    db.addInParameter(cmd, "@AcSuperID", DbType.String, acSuperID);
                    db.addInParameter(cmd, "@SecID", DbType.String, secID);
                    db.addInParameter(cmd, "@rolemastid", DbType.String, rolemastid);
                    db.addInParameter(cmd, "@dt", DbType.DateTime, dt);

                    // When a transaction is given it wins, and the connection argument is not
                    // used.
                    if (mytran != null)
                    {
                        ds = db.ExecuteDataset(mytran, cmd);
                    }
                    else
                    {
                        ds = db.ExecuteDataset(myconnection, cmd);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the message and inner exception are written to SmartError.txt under
                // the temp folder, replacing whatever that file held before.
                string errFile = System.IO.Path.GetTempPath() + "\\" + "SmartError.txt";
                System.IO.File.WriteAllText(errFile, "Error : " + ex.Message + ex.InnerException);
                // A bare throw rethrows the original exception with its stack, so callers see the
                // real error rather than a wrapper.
                throw;
            }

            return ds;
        }
        #endregion

        /// <summary>
        /// Returns AcMastID and NumValue of every UserConfig row for config #cm772 with R and T
        /// zero, with no user or location filter and no ordering.
        /// </summary>
        public DataSet getColumnwisePassbookHeads()
        {
            string strSql = "select AcMastID,NumValue from userconfig " +
                          " where configmastid = '#cm772' and r = 0 and t = 0 ";

            DataSet ds;
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection connection = db.GetConnection())
            {
                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
            }
            return ds;
        }


        /// <summary>
        /// Returns the fixed value NA for the given user details
        /// </summary>
        /// <param name="configUserInfo">user details</param>
        /// <returns>returns the result</returns>
        public string getConfigSByID(LoginModel configUserInfo)
        {
            // Ignores its argument and returns NA for any input, null included, without touching
            // the database.
            return "NA";
        }

        #region get config by params
        /// <summary>
        /// Gets the config by params.
        /// </summary>
        /// <param name="configMastid">The config mastid.</param>
        /// <param name="acMastId">The ac mast id.</param>
        /// <param name="acActId">The ac act id.</param>
        /// <param name="acSuperID">The ac super ID.</param>
        /// <param name="rolemastid">The rolemastid.</param>
        /// <param name="dt">The dt.</param>
        /// <param name="loginModel">The login model.</param>
        /// <returns></returns>
        public DataSet getConfigByParams(string configMastid, string acMastId,
            string acActId, string acSuperID , string rolemastid, string dt,LoginModel loginModel)
        {
            // Like getConfigByParameter but the location, section and user IDs come from the
            // loginModel argument; _loginModel is used only to build the DataBase, and no
            // ActivePHID fallback is applied to an empty location.
            DataSet ds;
            DataBase db = new DataBase(_loginModel);            
            // The command is built and filled before a connection exists, then executed on a
            // connection opened only for this call.
            DbCommand cmd = db.getStoredProcCommand("GetConfigValue");
            cmd.CommandType = CommandType.StoredProcedure;            
            db.addInParameter(cmd, "@ConfigMastid", DbType.String, configMastid);
            // An empty ActiveLocId is passed through as it is, unlike the resolver above, which
            // substitutes ActivePHID.
            db.addInParameter(cmd, "@LocId", DbType.String, loginModel.ActiveLocId);
            db.addInParameter(cmd, "@AcMastId", DbType.String, acMastId);
            db.addInParameter(cmd, "@AppUserID", DbType.String, loginModel.UserId);
            db.addInParameter(cmd, "@AcActId", DbType.String, acActId);
            db.addInParameter(cmd, "@AcSuperID", DbType.String, acSuperID);
            db.addInParameter(cmd, "@SecID", DbType.String, loginModel.ActiveSecId);
            db.addInParameter(cmd, "@rolemastid", DbType.String, rolemastid);
            // dt goes through as a string typed DbType.DateTime, so it must be null or convertible
            // to a date.
            db.addInParameter(cmd, "@dt", DbType.DateTime, dt);

            // No transaction is involved, so the read cannot see uncommitted writes of a caller's
            // transaction.
            using (IDbConnection connection = db.GetConnection())
            {
                ds = db.ExecuteDataset(connection, cmd);
            }

            return ds;
        }
        #endregion

        /// <summary>
        /// Returns the #ADDON code list with type 2, ordered by IntCode; there is no R/T condition,
        /// so rows with non-zero R or T are included.
        /// </summary>
        public DataSet getSoftwareEdditionAddOn()
        {
            DataSet ds;
            string strSql = "SELECT IntCode,PLCodeName FROM PLCodeMast " + Settings.dbNoLockString + "  " +
                            "WHERE PLEntityId='#ADDON' AND type=2 ORDER BY IntCode";
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection connection = db.GetConnection())
            {
                ds = db.ExecuteDataset(connection, CommandType.Text, strSql);
            }
            return ds;
        }

        
    }
}
