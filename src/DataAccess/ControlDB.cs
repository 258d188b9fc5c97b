/*
 * Hands out new keys and reads or updates rows in the Control table. The key methods call the
 * GetNewPrimaryID, GetNewPrimaryIDSmall or GetNewSequenceID stored procedures, read the string
 * output @returnId, and turn null or DBNull into an empty string. When LocModel.isCore is 0, they
 * add the company's ActivePHID to the key. The methods that take a caller's connection use it
 * without disposing it; the others open their own connection and dispose it. updateAgentControl
 * returns a status string instead of throwing, while NewPrimaryIdFill wraps failures in
 * DALException.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;

using Common;
using Common.DictionaryServices;
using Common.Model;

namespace DataAccess
{
  public class ControlDB
  {
    private LoginModel _loginModel { get; set; }
    public ControlDB(LoginModel loginModel)
    {
      _loginModel = loginModel;
    }
    public DataSet getByName(string strTableName)
    {
      DataBase objDB = new DataBase(_loginModel);
      string strSelect = "SELECT control.* from Control where R=0 AND T = 0 AND Control.TableName='" + escapeSql(strTableName) + "'";
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        return objDB.ExecuteDataset(myConnection, CommandType.Text, strSelect);
      }
    }
    /// <summary>
    /// Appends "_" plus ActivePHID as stored, leading zeros included. Example: key "120" with
    /// ActivePHID "007" gives "120_007". The connection overload trims those zeros.
    /// </summary>
    public string NewPrimaryId(string strTableName)
    {
      DataBase objDB = new DataBase(_loginModel);
      object outputValue;
      string strip = string.Empty;
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        DbCommand dbCommand = objDB.getStoredProcCommand("GetNewPrimaryID");
        dbCommand.CommandType = CommandType.StoredProcedure;
        objDB.addInParameter(dbCommand, "@tblName", DbType.String, strTableName);
        objDB.addOutParameter(dbCommand, "@returnId", DbType.String, 100);
        objDB.ExecuteNonQuery(myConnection, dbCommand);
        outputValue = objDB.getParameterValue(dbCommand, "@returnId");
      }
      string strReturnId = (outputValue == null || outputValue == DBNull.Value) ? string.Empty : outputValue.ToString();
      if (_loginModel.LocModel.isCore == 0)
      {
        strReturnId = strReturnId + "_" + Settings.companyInfo.ActivePHID;
      }
      return strReturnId;
    }
    /// <summary>
    /// Runs on the caller's connection and leaves it open. Here ActivePHID loses its leading zeros,
    /// so "120" becomes "120_7".
    /// </summary>
    public string NewPrimaryId(IDbConnection myConnection, string strTableName)
    {
      DataBase objDB = new DataBase(_loginModel);
      object outputValue;
      string strip = string.Empty;
      DbCommand dbCommand = objDB.getStoredProcCommand("GetNewPrimaryID");
      dbCommand.CommandType = CommandType.StoredProcedure;
      objDB.addInParameter(dbCommand, "@tblName", DbType.String, strTableName);
      objDB.addOutParameter(dbCommand, "@returnId", DbType.String, 100);
      objDB.ExecuteNonQuery(myConnection, dbCommand);
      outputValue = objDB.getParameterValue(dbCommand, "@returnId");
      string strReturnId = (outputValue == null || outputValue == DBNull.Value) ? string.Empty : outputValue.ToString();
      if (_loginModel.LocModel.isCore == 0)
      {
        strReturnId = strReturnId + "_" + Settings.companyInfo.ActivePHID.TrimStart(new char[] { '0' });
      }
      return strReturnId;
    }

    /// <summary>
    /// Gets one new key per table in ds and sets it as the DefaultValue of the table's first
    /// primary-key column, so rows added afterward pick it up. A table with no primary key fails at
    /// PrimaryKey[0], and that error is wrapped in DALException.
    /// </summary>
    public void NewPrimaryIdFill(IDbConnection myconnection, DataSet ds)
    {
      DataBase objDB = new DataBase(_loginModel);
      object outputValue;
      string strip = string.Empty;
      string strReturnId = string.Empty;
      DbCommand dbCommand;
      // With no connection given, one connection is opened for the whole loop and disposed after
      // it; otherwise the caller's connection is reused.
      if (myconnection == null)
      {
        using (IDbConnection myConnection = objDB.GetConnection())
        {
          foreach (DataTable table in ds.Tables)
          {
            try
            {
              dbCommand = objDB.getStoredProcCommand("GetNewPrimaryID");
              dbCommand.CommandType = CommandType.StoredProcedure;
              objDB.addInParameter(dbCommand, "@tblName", DbType.String, table.TableName);
              objDB.addOutParameter(dbCommand, "@returnId", DbType.String, 100);
              objDB.ExecuteNonQuery(myConnection, dbCommand);
              outputValue = objDB.getParameterValue(dbCommand, "@returnId");
              strReturnId = (outputValue == null || outputValue == DBNull.Value) ? string.Empty : outputValue.ToString();
              if (_loginModel.LocModel.isCore == 0)
              {
                strReturnId = strReturnId + "_" + Settings.companyInfo.ActivePHID.TrimStart(new char[] { '0' });
              }
              table.PrimaryKey[0].DefaultValue = strReturnId;
            }
            catch (Exception ex)
            {
              throw new DALException(ex.Message + " [New Primary key creation failure]", ex, ds);
            }
          }
        }
      }
      else
      {
        foreach (DataTable table in ds.Tables)
        {
          try
          {
            dbCommand = objDB.getStoredProcCommand("GetNewPrimaryID");
            dbCommand.CommandType = CommandType.StoredProcedure;
            objDB.addInParameter(dbCommand, "@tblName", DbType.String, table.TableName);
            objDB.addOutParameter(dbCommand, "@returnId", DbType.String, 100);
            objDB.ExecuteNonQuery(myconnection, dbCommand);
            outputValue = objDB.getParameterValue(dbCommand, "@returnId");
            strReturnId = (outputValue == null || outputValue == DBNull.Value) ? string.Empty : outputValue.ToString();
            if (_loginModel.LocModel.isCore == 0)
            {
              strReturnId = strReturnId + "_" + Settings.companyInfo.ActivePHID.TrimStart(new char[] { '0' });
            }
            table.PrimaryKey[0].DefaultValue = strReturnId;
          }
          catch (Exception ex)
          {
            throw new DALException(ex.Message + " [New Primary key creation failure]", ex, ds);
          }
        }
      }
    }

    /// <summary>
    /// The trimmed ActivePHID goes in front of the key, not after it, and only when locAcActID is
    /// not "#HOAC" and isCore is 0. Example: "42" with "007" gives "7_42".
    /// </summary>
    public string newPrimaryIDSmall(string strTablename)
    {
      DataBase objDB = new DataBase(_loginModel);
      object outputValue;
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        DbCommand dbCommand = objDB.getStoredProcCommand("GetNewPrimaryIDSmall");
        dbCommand.CommandType = CommandType.StoredProcedure;
        objDB.addInParameter(dbCommand, "@tblName", DbType.String, strTablename);
        objDB.addOutParameter(dbCommand, "@returnId", DbType.String, 100);
        objDB.ExecuteNonQuery(myConnection, dbCommand);
        outputValue = objDB.getParameterValue(dbCommand, "@returnId");
      }
      string strReturnId = (outputValue == null || outputValue == DBNull.Value) ? string.Empty : outputValue.ToString();
      if (_loginModel.LocModel.locAcActID != "#HOAC" && _loginModel.LocModel.isCore == 0)
      {
        strReturnId = Settings.companyInfo.ActivePHID.TrimStart(new char[] { '0' }) + "_" + strReturnId;
      }
      return strReturnId;
    }

    public string newPrimaryIDSmall(string strTablename, IDbConnection connection)
    {
      DataBase objDB = new DataBase(_loginModel);
      object outputValue;
      DbCommand dbCommand = objDB.getStoredProcCommand("GetNewPrimaryIDSmall");
      dbCommand.CommandType = CommandType.StoredProcedure;
      objDB.addInParameter(dbCommand, "@tblName", DbType.String, strTablename);
      objDB.addOutParameter(dbCommand, "@returnId", DbType.String, 100);
      objDB.ExecuteNonQuery(connection, dbCommand);
      outputValue = objDB.getParameterValue(dbCommand, "@returnId");
      string strReturnId = (outputValue == null || outputValue == DBNull.Value) ? string.Empty : outputValue.ToString();
      if (_loginModel.LocModel.locAcActID != "#HOAC" && _loginModel.LocModel.isCore == 0)
      {
        strReturnId = Settings.companyInfo.ActivePHID.TrimStart(new char[] { '0' }) + "_" + strReturnId;
      }
      return strReturnId;
    }
    /// <summary>
    /// Sequence IDs get no location text added.
    /// </summary>
    public string newSequenceID(string strTablename)
    {
      DataBase objDB = new DataBase(_loginModel);
      object outputValue;
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        DbCommand dbCommand = objDB.getStoredProcCommand("GetNewSequenceID");
        dbCommand.CommandType = CommandType.StoredProcedure;
        objDB.addInParameter(dbCommand, "@tblName", DbType.String, strTablename);
        objDB.addOutParameter(dbCommand, "@returnId", DbType.String, 100);
        objDB.ExecuteNonQuery(myConnection, dbCommand);
        outputValue = objDB.getParameterValue(dbCommand, "@returnId");
      }
      string strReturnId = (outputValue == null || outputValue == DBNull.Value) ? string.Empty : outputValue.ToString();
      return strReturnId;
    }

    /// <summary>
    /// Returns an empty string when no Control row matches or ImpCode is NULL.
    /// </summary>
    public string getImpCode(string controlID)
    {
      string controlSelect = "SELECT ImpCode FROM Control WHERE (R = 0) AND (T = 0)  AND ControlID ='" + escapeSql(controlID) + "'";
      DataBase objDB = new DataBase(_loginModel);
      object outputValue;
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        outputValue = objDB.ExecuteScalar(myConnection, CommandType.Text, controlSelect);
      }
      return (outputValue == null || outputValue == DBNull.Value) ? string.Empty : outputValue.ToString();
    }
    /// <summary>
    /// Runs RecreateControl in its own committed transaction with a 900-second (15-minute) timeout.
    /// </summary>
    public void recreateControl()
    {
      DataBase objDB = new DataBase(_loginModel);
      IDbTransaction transaction = null;
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        transaction = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);
        DbCommand dbCommand = objDB.getStoredProcCommand("RecreateControl");
        dbCommand.CommandType = CommandType.StoredProcedure;
        dbCommand.CommandTimeout = 900;
        objDB.ExecuteNonQuery(transaction, dbCommand);
        transaction.Commit();
      }
    }

    /// <summary>
    /// The as-cast returns null for no row, a NULL value or a non-string value, so callers must
    /// handle null.
    /// </summary>
    public string getTblPrefix(string controlID)
    {
      string controlSelect = "SELECT tblPrefix FROM Control " + Settings.dbNoLockString + " WHERE R = 0 AND T = 0 AND ControlID ='" + escapeSql(controlID) + "'";
      string tblPrfix;
      DataBase objDB = new DataBase(_loginModel);
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        tblPrfix = objDB.ExecuteScalar(myConnection, CommandType.Text, controlSelect) as string;
      }
      return tblPrfix;
    }
    /// <summary>
    /// Sets lastNo for each row's id in one transaction on the caller's open connection. Rows need
    /// LastNo and id columns. It returns "SUCCESS" after commit; on error it returns the exception
    /// message, and the transaction is disposed without a commit.
    /// </summary>
    public string updateAgentControl(DataTable controltbl, IDbConnection connection)
    {
      string retVal = "FAIL";
      IDbTransaction transaction = null;
      String updateStr;
      DataBase objDB = new DataBase(_loginModel);
      try
      {
        transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
        foreach (DataRow row in controltbl.Rows)
        {
          // LastNo is parsed in the current culture and written with the invariant culture, so the
          // SQL always uses a dot as the decimal separator. Example: 12.5 is written as "12.5".
          updateStr = "update control set lastNo =" + decimal.Parse(row["LastNo"].ToString()).ToString(CultureInfo.InvariantCulture) + " where controlid ='" + escapeSql(row["id"].ToString()) + "'";
          objDB.ExecuteNonQuery(transaction, CommandType.Text, updateStr);
        }
        transaction.Commit();
        retVal = "SUCCESS";
      }
      catch (Exception exp)
      {
        retVal = exp.Message;
      }
      finally
      {
        if (transaction != null)
          transaction.Dispose();
      }
      return retVal;
    }

    private static string escapeSql(string value)
    {
      return value == null ? null : value.Replace("'", "''");
    }
  }
}
