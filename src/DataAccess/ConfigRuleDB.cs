/*
 * Reads and saves rule sets and their configuration masters through the shared DataBase helper,
 * which is built per call from the stored LoginModel. The post methods stage a DataSet with
 * prepareDsForUpdation, then open a connection and run every table update inside one ReadCommitted
 * transaction that is committed only after all steps succeed. Any failure is rethrown as a
 * DALException that carries the DataSet. The read methods build SQL text with quote-escaped
 * values, fill named tables into a caller's DataSet or return a new one, and dispose the
 * connection when the using block ends.
 */
using System;
using System.Data;
using System.Data.Common;
using Common;
using Common.DictionaryServices;
using Common.Model;

namespace DataAccess
{
  public class ConfigRuleDB
  {
    /// <summary>
    /// Login context passed to every DataBase instance and to the transaction-number lookup.
    /// </summary>
    private LoginModel _loginModel { get; set; }
    public ConfigRuleDB(LoginModel loginModel)
    {
      _loginModel = loginModel;
    }
    #region Config Rule Set TAB
    /// <summary>
    /// Saves a rule set with its log row. Returns true on commit and otherwise throws, so a false
    /// result never reaches the caller.
    /// </summary>
    public bool post(ConfigRuleDS configRuleDS, EntryEnum entry)
    {
      DataBase objDB = new DataBase(_loginModel);
      try
      {
        // New entries get a fresh transaction number before staging, so the staged rows already
        // carry it.
        if (entry == EntryEnum.ADD)
          replanceTranNo(configRuleDS);

        objDB.prepareDsForUpdation(configRuleDS, "RuleSet", entry);
        using (IDbConnection connection = objDB.GetConnection())
        {
          IDbTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);

          // Tracking runs before LogMast is edited and before the main update, keyed on the
          // RuleSet table and its RuleSetID column.
          objDB.TrackUpdate(configRuleDS, entry, transaction, "RuleSet", "RuleSetID");
          // The first log row's description is set to the rule set's name. This needs at least one
          // RuleSet row; with no LogMast rows the step is skipped.
          if (configRuleDS.Tables["LogMast"].Rows.Count > 0)
          {
            configRuleDS.Tables["LogMast"].Rows[0]["LogDesc"] = configRuleDS.Tables["RuleSet"].Rows[0]["RuleSetName"];
          }
          objDB.UpdateDataset(configRuleDS, entry, transaction, "RuleSet", "RuleSetID");
          // After the main update, the same rows go through UpdateDataForHO inside the same
          // transaction, so both commit or neither does.
          objDB.UpdateDataForHO(configRuleDS, entry, transaction, "RuleSet", "RuleSetID");
          transaction.Commit();
          return true;
        }
      }
      catch (Exception exp)
      {
        // The original message gets " [Updatefailure]" appended, and the DataSet travels with the
        // exception for the caller.
        throw new DALException(exp.Message + " [Updatefailure]", exp, configRuleDS);
      }
    }

    /// <summary>
    /// Saves configuration master rows in one transaction, using the entry date from GetEntrydt
    /// during staging. Unlike postConfigMastEntryMode, it sets no entry-mode flag and does no
    /// UpdateDataForHO step.
    /// </summary>
    public bool postConfigMast(ConfigMastDS configMastDS, EntryEnum entry)
    {
      try
      {
        DataBase objDB = new DataBase(_loginModel);
        objDB.prepareDsForUpdation(configMastDS, entry, objDB.GetEntrydt(), string.Empty);
        using (IDbConnection connection = objDB.GetConnection())
        {
          IDbTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
          objDB.UpdateDataset(configMastDS, entry, transaction);
          transaction.Commit();
          return true;
        }
      }
      catch (Exception exp)
      {
        throw new DALException("Updataion failure", exp, configMastDS);
      }
    }
    /// <summary>
    /// Like postConfigMast, but it first sets the entry-mode flag from billTypeSecurity and then
    /// also runs UpdateDataForHO keyed on ConfigMast/ConfigMastId in the same transaction.
    /// </summary>
    public bool postConfigMastEntryMode(ConfigMastDS configMastDS, EntryEnum entry, int billTypeSecurity)
    {
      try
      {
        DataBase objDB = new DataBase(_loginModel);
        // The flag must be filled before prepareDsForUpdation so that staging sees the final
        // values.
        Utility.fillEntryModeFlag(configMastDS, billTypeSecurity, _loginModel);
        objDB.prepareDsForUpdation(configMastDS, entry, objDB.GetEntrydt(), string.Empty);
        using (IDbConnection connection = objDB.GetConnection())
        {
          IDbTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
          objDB.UpdateDataset(configMastDS, entry, transaction);
          objDB.UpdateDataForHO(configMastDS, entry, transaction, "ConfigMast", "ConfigMastId");
          transaction.Commit();
          return true;
        }
      }
      catch (Exception exp)
      {
        throw new DALException("Updataion failure", exp, configMastDS);
      }
    }
    #endregion Config Rule Set TAB

    public void fillByID(ConfigRuleDS ds, string ruleSetId)
    {
      DataBase objDB = new DataBase(_loginModel);
      using (IDbConnection con = objDB.GetConnection())
      {
        objDB.FillDatasetByID(ds, con, "RuleSetID", ruleSetId);
      }
    }

    public void fillAllByID(DataSet ds, string ruleSetId, string configType)
    {
      fillAllByID(ds, ruleSetId, configType, null);
    }
    /// <summary>
    /// Fills three tables into ds: RuleSet, ConfigMast and ConfigAll. A null or empty softwareId
    /// drops the software filter, and the other overload passes null.
    /// </summary>
    public void fillAllByID(DataSet ds, string ruleSetId, string configType,String softwareId)
    {
      DataBase objDB = new DataBase(_loginModel);
      string strCondition = string.Empty;
      // LIKE '%id,%' keeps rows whose comma-terminated SoftwareIdList holds the id, plus rows with
      // no list. For example, id "5" keeps "3,5," and NULL.
      if (softwareId != null && softwareId != string.Empty)
      {
        strCondition = " AND (SoftwareIdList LIKE '%" + escapeSql(softwareId) + ",%' OR SoftwareIdList IS NULL)";
      }
      using (IDbConnection con = objDB.GetConnection())
      {
        objDB.FillDataset(con, CommandType.Text, "Select * from RuleSet where R=0 and T=0 and RuleSetId='" + escapeSql(ruleSetId) + "'", ds, new string[] { "RuleSet" });
        objDB.FillDataset(con, CommandType.Text, "Select * from ConfigMast where R=0 and T=0 and Inbuilt=0 and ConfigType='" + escapeSql(configType) + "' " + strCondition + " Order By ConfigNo", ds, new string[] { "ConfigMast" });
        DbCommand dbCommand;
        // GetConfigAll gets this rule set, a null configMastId and inBuilt 0, and its result lands
        // in the ConfigAll table.
        dbCommand = objDB.getStoredProcCommand("GetConfigAll");
        dbCommand.CommandType = CommandType.StoredProcedure;
        objDB.addInParameter(dbCommand, "@ruleSetId", DbType.String, ruleSetId);
        objDB.addInParameter(dbCommand, "@configMastId", DbType.String, null);
        objDB.addInParameter(dbCommand, "@inBuilt", DbType.Int32, 0);
        objDB.FillDataset(con, dbCommand, ds, "ConfigAll");
      }
    }
    /// <summary>
    /// commonCondiString and commonOrderString are spliced in without escaping, so callers must
    /// pass a valid SQL predicate and ORDER BY list.
    /// </summary>
    public DataSet getRuleSetListByCondi(string commonCondiString, string commonOrderString)
    {
      DataBase objDB = new DataBase(_loginModel);
      string strQry = "SELECT RuleSet.RuleSetID,RuleSet.RuleSetName,RuleSet.R,RuleSet.T " +
                      " FROM RuleSet " + Settings.dbNoLockString + " " +
                      " where RuleSet.R=0 and RuleSet.T=0 and " + commonCondiString +
                      " ORDER BY " + commonOrderString ?? "";

      using (IDbConnection myConnection = objDB.GetConnection())
      {
        return objDB.ExecuteDataset(myConnection, CommandType.Text, strQry);
      }
    }

    public DataSet getConfigMastDetbyID(string configMastId)
    {
      DataBase objDB = new DataBase(_loginModel);
      string strQry = "SELECT ConfigDetID,Name FROM  ConfigDet "+Settings.dbNoLockString+" "+
                      " where ConfigDet.R=0 and ConfigDet.T=0 and  ConfigDet.ConfigMastID='" + escapeSql(configMastId) + "'";
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        return objDB.ExecuteDataset(myConnection, CommandType.Text, strQry);
      }
    }

    public DataSet getYesNo()
    {
      DataBase objDB = new DataBase(_loginModel);
      string strQry = "SELECT IntCode,PLCodeName FROM PLCodeMast " + Settings.dbNoLockString + " " +
                      " WHERE PLEntityId='#YESNO' AND type=2 ORDER BY IntCode";
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        return objDB.ExecuteDataset(myConnection, CommandType.Text, strQry);
      }
    }

    public DataSet getResponseType()
    {
      DataBase objDB = new DataBase(_loginModel);
      string strQry = "SELECT IntCode,PLCodeName FROM PLCodeMast " + Settings.dbNoLockString + " " +
                      " WHERE PLEntityId='#RESPONSETYPE' AND type=2 ORDER BY IntCode";
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        return objDB.ExecuteDataset(myConnection, CommandType.Text, strQry);
      }
    }

    public DataSet getValueType()
    {
      DataBase objDB = new DataBase(_loginModel);
      string strQry = "SELECT StrCode,PLCodeName FROM PLCodeMast " + Settings.dbNoLockString + " " +
                      " WHERE PLEntityId='#VALUETYPE' AND type=2 ORDER BY StrCode desc";
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        return objDB.ExecuteDataset(myConnection, CommandType.Text, strQry);
      }
    }

    public DataSet getConfigMastList()
    {
      return getConfigMastList(null);
    }

    public DataSet getConfigMastList(String softwareId)
    {
      DataBase objDB = new DataBase(_loginModel);
      string strCondition = string.Empty;
      if (softwareId != null && softwareId != string.Empty)
      {
        strCondition = " AND (SoftwareIdList LIKE '%" + escapeSql(softwareId) + ",%' OR SoftwareIdList IS NULL)";
      }
      string strQry = "SELECT ConfigMastID,ConfigName FROM ConfigMast " + Settings.dbNoLockString + " " +
                      " where ConfigMast.R=0 and ConfigMast.T=0 and ConfigMast.Inbuilt=0 "+strCondition;
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        return objDB.ExecuteDataset(myConnection, CommandType.Text, strQry);
      }
    }

    /// <summary>
    /// Returns the RuleSetID of the first live rule set with that exact name. ExecuteScalar yields
    /// only the first column of the first row, so RuleSetName is never returned.
    /// </summary>
    public String getByRuleName(String ruleName)
    {
      DataBase objDB = new DataBase(_loginModel);
      string strQry = "SELECT RuleSetID,RuleSetName FROM RuleSet " + Settings.dbNoLockString + " " +
                      " where RuleSet.R=0 and RuleSet.T=0 and RuleSet.RuleSetName='"+escapeSql(ruleName)+"' ";
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        return (String)objDB.ExecuteScalar(myConnection, CommandType.Text, strQry);
      }
    }
    /// <summary>
    /// Returns ValueType, the first column of the first matching ConfigDet row; Name is selected
    /// but not returned.
    /// </summary>
    public String getValueTypeByConfigDetID(String configDetID)
    {
      DataBase objDB = new DataBase(_loginModel);
      string strQry = "SELECT ValueType,Name FROM ConfigDet " + Settings.dbNoLockString + " " +
                      " where ConfigDet.R=0 and ConfigDet.T=0 and ConfigDet.ConfigDetID='" + escapeSql(configDetID) + "'";
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        return (String)objDB.ExecuteScalar(myConnection, CommandType.Text, strQry);
      }
    }

    /// <summary>
    /// Stamps one transaction number on the first RuleSet row and on every UserConfig row, so they
    /// all share it. This needs a RuleSet row and a UserConfig table in ds.
    /// </summary>
    private void replanceTranNo(ConfigRuleDS ds)
    {
      string tno = TranDB.getTranNo(_loginModel);
      DataRow row = ds.Tables["RuleSet"].Rows[0];
      row["tno"] = tno;
      foreach (DataRow dr in ds.Tables["UserConfig"].Rows)
      {
        dr["tno"] = tno;
      }
    }

    /// <summary>
    /// Unlike fillAllByID, this takes the rule set from the logged-in user, filters by the given
    /// master, passes inBuilt as null, and returns a new DataSet.
    /// </summary>
    public DataSet getConfigAllByConfigMastId(String configMastId)
    {
      DataBase objDB = new DataBase(_loginModel);
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        DbCommand dbCommand = objDB.getStoredProcCommand("GetConfigAll");
        dbCommand.CommandType = CommandType.StoredProcedure;
        objDB.addInParameter(dbCommand, "@ruleSetId", DbType.String, _loginModel.UserModel.ruleSetId);
        objDB.addInParameter(dbCommand, "@configMastId", DbType.String, configMastId);
        objDB.addInParameter(dbCommand, "@inBuilt", DbType.String, null);
        return objDB.ExecuteDataset(myConnection, dbCommand);
      }
    }

    public void fillFeatureRoleByID(DataSet ds, string ruleSetId)
    {
      fillFeatureRoleByID(ds, ruleSetId, null);
    }
    /// <summary>
    /// Fills FeatureRole rows where both RuleSetId and MastRuleSetId equal ruleSetId, with the same
    /// optional software filter as fillAllByID.
    /// </summary>
    public void fillFeatureRoleByID(DataSet ds, string ruleSetId,string softwareId)
    {
      DataBase objDB = new DataBase(_loginModel);
      string strCondition = string.Empty;
      if (softwareId != null && softwareId != string.Empty)
      {
        strCondition = " AND (SoftwareIdList LIKE '%" + escapeSql(softwareId) + ",%' OR SoftwareIdList IS NULL)";
      }
      using (IDbConnection con = objDB.GetConnection())
      {
        objDB.FillDataset(con, CommandType.Text, "Select * from FeatureRole  " + Settings.dbNoLockString + "  where RuleSetId='" + escapeSql(ruleSetId) + "' AND MastRuleSetId='" + escapeSql(ruleSetId) + "' " + strCondition, ds, new string[] { "FeatureRole" });
      }
    }

    public DataSet getentityproperty(String configMastID)
    {
      DataSet ds = new DataSet();
      return ds;
    }

    /// <summary>
    /// Doubles each single quote so the value can sit inside a quoted SQL literal: O'Neil becomes
    /// O''Neil. A null stays null.
    /// </summary>
    private static string escapeSql(string value)
    {
      return value == null ? null : value.Replace("'", "''");
    }
  }
}
