/*
 * Looks up consumable items (rows of ConsItem filtered to Type 2) by code or name. One lookup
 * matches exactly, trying the code before the name; the other matches by prefix, trying the name,
 * then the code, then falling back to the full list. Each query opens its own connection through
 * DataBase, and values are quote-escaped before they go into the SQL text.
 */
using System;
using System.Data;
using Common;
using Common.DictionaryServices;
using Common.Model;

namespace DataAccess
{
  public class ConsItemDALHelperDB
  {
    private LoginModel _loginModel { get; set; }
    public ConsItemDALHelperDB(LoginModel loginModel)
    {
      _loginModel = loginModel;
    }
    #region CN ITEM HELPER ITEM
    /// <summary>
    /// Exact lookup: the code first, then the name if no code matches. An empty argument runs no
    /// query and returns a DataSet with no tables, so callers must check Tables.Count before
    /// reading Tables[0].
    /// </summary>
    public DataSet getCNIdItemNameByCodeORItname(string itCodeORName)
    {
      DataBase objDB = new DataBase(_loginModel);
      DataSet objDS = new DataSet();
      string strQry = "SELECT  ConsItemID, ItName, CitCode FROM ConsItem " + Settings.dbNoLockString + " WHERE (R = 0) AND (T = 0) AND (Type = 2) ";
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        if (itCodeORName != string.Empty)
        {
          objDS = objDB.ExecuteDataset(myConnection, CommandType.Text, strQry + " AND CitCode ='" + escapeSql(itCodeORName) + "'");
          if (objDS.Tables[0].Rows.Count == 0)
          {
            objDS = objDB.ExecuteDataset(myConnection, CommandType.Text, strQry + " AND ItName = '" + escapeSql(itCodeORName) + "'");
          }
        }
      }
      return objDS;
    }
    /// <summary>
    /// Prefix search that reports its match kind through the out value. Example: for "ab" with no
    /// name starting "ab" but code "AB01", it returns the code matches and "CITCODE". When nothing
    /// matches, or the input is empty, it returns the full list and an empty string.
    /// </summary>
    public DataSet getCNItemListByCodeOrItName(string itCodeOrName, out string citCodeORitName)
    {
      citCodeORitName = string.Empty;
      DataSet objDS = new DataSet();

      if (itCodeOrName != string.Empty)
      {
        citCodeORitName = "ITNAME";
        objDS = getCNItemListByName(itCodeOrName);
        if (objDS.Tables[0].Rows.Count == 0)
        {
          objDS = getCNItemListByCode(itCodeOrName);
          citCodeORitName = "CITCODE";
        }
      }
      // This also catches a failed code search, so an unmatched term never yields an empty table.
      if (itCodeOrName == string.Empty || objDS.Tables[0].Rows.Count == 0)
      {
        objDS = getCNItemList(0);
        citCodeORitName = string.Empty;
      }
      return objDS;
    }

    private DataSet getCNItemListByCode(string paraCode)
    {
      DataBase objDB = new DataBase(_loginModel);
      string strQry = " SELECT CitCode, ItName, ConsItemID, ItParentId" +
                      " FROM ConsItem "+Settings.dbNoLockString+" "+
                      " WHERE Type = 2 AND R = 0 AND T = 0" +
                      " AND CitCode LIKE '" + escapeSql(paraCode) + "%'";

      using (IDbConnection myConnection = objDB.GetConnection())
      {
        return objDB.ExecuteDataset(myConnection, CommandType.Text, strQry);
      }
    }

    /// <summary>
    /// The T filter comes from the argument. Because it is an int, it is added to the SQL without
    /// escaping.
    /// </summary>
    private DataSet getCNItemList(int T)
    {
      DataBase objDB = new DataBase(_loginModel);
      string strSelect = "SELECT ConsItemID,CitCode,ItName,ItParentId " +
                       "FROM ConsItem "+Settings.dbNoLockString+" "+
                       "WHERE Type=2 AND R=0 AND T= " + T;
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        return objDB.ExecuteDataset(myConnection, CommandType.Text, strSelect);
      }
    }

    /// <summary>
    /// Returns every column of the live row with that ID; the result table is empty if there is
    /// none.
    /// </summary>
    public DataSet getByConsItemID(string consItemID)
    {
      DataBase objDB = new DataBase(_loginModel);
      DataSet dsConsItem;
      string strQry = "SELECT ConsItem.* FROM ConsItem " + Settings.dbNoLockString + " " +
      " WHERE (R = 0) AND (T = 0) AND  ConsItemId = '" + escapeSql(consItemID) + "'";
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        dsConsItem = objDB.ExecuteDataset(myConnection, CommandType.Text, strQry);
      }
      return dsConsItem;
    }
    private DataSet getCNItemListByName(string paraName)
    {
      DataBase objDB = new DataBase(_loginModel);
      string strQry = " SELECT ConsItem.CitCode,ConsItem.ItName,ConsItem.ConsItemId,ConsItem.ItParentId FROM ConsItem " + Settings.dbNoLockString + " " +
                      " where ConsItem.type=2  and ConsItem.R=0 and ConsItem.T=0 and ConsItem.ItName like '" + escapeSql(paraName) + "%'";
      using (IDbConnection myConnection = objDB.GetConnection())
      {
        return objDB.ExecuteDataset(myConnection, CommandType.Text, strQry);
      }
    }
    #endregion CN ITEM HELPER ITEM

    private static string escapeSql(string value)
    {
      return value == null ? null : value.Replace("'", "''");
    }
  }
}
