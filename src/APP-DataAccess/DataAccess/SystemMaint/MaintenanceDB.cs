/*
 * Runs database maintenance jobs: rebuilding indexes, trees, vouchers and inventory, and deleting
 * unused batches, backlog rows and flagged records. Most jobs run one stored procedure or one SQL
 * statement on a new connection that is disposed afterwards. The rebuild procedures get long
 * command timeouts so they are not cut off partway. getDataBaseList is the exception: it reads the
 * database names on the current data source through SQL Server Management Objects and not through
 * a query.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using Common;
using Microsoft.SqlServer.Management.Smo;
using SmUtils;
using Common.Helpers;
using Common.Model;
namespace DataAccess
{
  public class MaintenanceDB
  {
    #region init

    /// <summary>
    /// Login context passed to every DataBase helper this class creates.
    /// </summary>
    private LoginModel _loginModel { get; set; }
    public MaintenanceDB(LoginModel loginModel)
    {
      _loginModel = loginModel;
    }
    #endregion


    #region rebuind


    /// <summary>
    /// reorganize and set index
    /// </summary>
    public void reorganizeandreindex()
    {
      DataBase db = new DataBase(_loginModel);
      using (IDbConnection cn = db.GetConnection())
      {
        db.ExecuteNonQuery(cn, CommandType.StoredProcedure, "ReorganizeAndSetIndex");
      }
    }

    /// <summary>
    /// rebuild curitem
    /// </summary>
    public void resetCurItem()
    {
      DataBase db = new DataBase(_loginModel);

      // A DbCommand is built here so its timeout can be raised. Unlike the calls that take only a
      // procedure name, this one sets CommandTimeout, which ADO.NET measures in seconds, so 9000
      // allows about two and a half hours.
      DbCommand dbCmd = db.getStoredProcCommand("sp_Rebuild_CurItem");
      dbCmd.CommandType = CommandType.StoredProcedure;
      dbCmd.CommandTimeout = 9000;
      using (IDbConnection cn = db.GetConnection())
      {
        db.ExecuteNonQuery(cn, dbCmd);
      }
    }
    #endregion

    #region Rebuild

    public void rebuildVoucher()
    {
      DataBase db = new DataBase(_loginModel);

      DbCommand dbCmd = db.getStoredProcCommand("RebuildVoucher");
      dbCmd.CommandType = CommandType.StoredProcedure;
      // 50000 seconds, close to fourteen hours, for a full voucher rebuild. rebuildInventory and
      // repaireDB use the same limit.
      dbCmd.CommandTimeout = 50000;
      using (IDbConnection cn = db.GetConnection())
      {
        db.ExecuteNonQuery(cn, dbCmd);
      }
    }

    public void rebuildInventory()
    {
      DataBase db = new DataBase(_loginModel);

      DbCommand dbCmd = db.getStoredProcCommand("RebuildInventory");
      dbCmd.CommandType = CommandType.StoredProcedure;
      dbCmd.CommandTimeout = 50000;
      using (IDbConnection cn = db.GetConnection())
      {
        db.ExecuteNonQuery(cn, dbCmd);
      }
    }

    public void repaireDB()
    {
      DataBase db = new DataBase(_loginModel);

      DbCommand dbCmd = db.getStoredProcCommand("RepaireDB");
      dbCmd.CommandType = CommandType.StoredProcedure;
      dbCmd.CommandTimeout = 50000;
      using (IDbConnection cn = db.GetConnection())
      {
        db.ExecuteNonQuery(cn, dbCmd);
      }
    }


    /// <summary>
    /// clear unused batches
    /// </summary>
    public void clearUnUsedBatch()
    {
      // Deletes ItRefMast rows whose item has isbatch = 1 and whose itRefMastId is not used by any
      // ItRefDet row. Reference rows for items that are not batch-tracked are kept even when
      // nothing uses them.
      string SqlCommand = "DELETE FROM ITREFMAST WHERE itRefMastId IN (SELECT ItRefMast.itRefMastId FROM ItMast INNER JOIN  ItRefMast ON ItMast.ItMastID = ItRefMast.Itmastid and itmast.isbatch = 1 where  itrefmastid not in(select itrefmastid from itrefdet))";
      DataBase db = new DataBase(_loginModel);
      using (IDbConnection cn = db.GetConnection())
      {
        db.ExecuteNonQuery(cn, CommandType.Text, SqlCommand);
      }
    }

    /// <summary>
    /// rebuild actree
    /// </summary>

    public void rebuildAcTree()
    {
      DataBase db = new DataBase(_loginModel);

      using (IDbConnection cn = db.GetConnection())
      {
        db.ExecuteNonQuery(cn, CommandType.StoredProcedure, "GenerateAcTree");
      }
    }

    /// <summary>
    /// rebuild all trees
    /// </summary>
    public void rebuildAllTree()
    {
      DataBase db = new DataBase(_loginModel);

      using (IDbConnection cn = db.GetConnection())
      {
        db.ExecuteNonQuery(cn, CommandType.StoredProcedure, "GenerateAllTree");
      }
    }


    /// <summary>
    /// Get Data Base List 
    /// </summary>
    /// <returns></returns>
    public string getDataBaseList()
    {
        DataBase db = new DataBase(_loginModel);
        string DbList = string.Empty;
        // The server name comes from the helper's data source, and SMO connects to that server to
        // list its databases.
        string serverName = db.getDataSourceName();
        Server srv = new Server(serverName);
      foreach (Database db1 in srv.Databases)
      {
        // Each name gets a leading comma, and Substring(1) then removes the first one. For
        // example, databases A and B give ",A,B" and then "A,B".
        DbList += "," + db1.Name;
      }
      DbList = DbList.Substring(1);
      return DbList;
    }

    #endregion


    #region clean

    /// <summary>
    /// clean backlog
    /// </summary>
    /// <param name="filterConditions"></param>
    public void cleanBackLog(string filterConditions)
    {
      // filterConditions becomes the whole WHERE clause, so it must be a complete SQL predicate.
      string SqlCommand = "DELETE FROM backlog where " + filterConditions;

      DataBase db = new DataBase(_loginModel);
      using (IDbConnection cn = db.GetConnection())
      {
        // When the P data is kept in a separate database, the connection moves to the database
        // whose name is the current one plus "_P" before the delete runs. For example, Shop
        // becomes Shop_P.
        if (Settings.softwareInfo.IsPDataInSameDB == 0)
          cn.ChangeDatabase(cn.Database + "_P");

        db.ExecuteNonQuery(cn, CommandType.Text, SqlCommand);
      }
    }

    /// <summary>
    /// delete records of the tables which have T=1 and cdt
    /// </summary>

    public void deleteDeletedRecords()
    {
      DataBase db = new DataBase(_loginModel);
      using (IDbConnection cn = db.GetConnection())
      {
        db.ExecuteNonQuery(cn, CommandType.StoredProcedure, "deletDeletedRecords");
      }
    }
    #endregion
  }
}
