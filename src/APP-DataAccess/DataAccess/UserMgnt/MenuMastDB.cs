/*
 * Reads and writes the application's menu setup in the database: the software records, the menu
 * designer items, the live menu items, and the code lists that feed menu editing screens. Every
 * public method builds a new DataBase helper from the stored login model and opens a connection in
 * a using block. It then runs one query, stored procedure or dataset update on that connection.
 * post and postMenu change the Software table inside a ReadCommitted transaction and wrap any
 * failure in a DALException. String arguments placed inside quoted SQL literals go through
 * escapeSqlString first.
 */
using System;
using System.Linq;
using System.Data;
using Common;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common.Helpers;
using Common.Model;

namespace DataAccess
{
  public class MenuMastDB
  {

    #region init

    /// <summary>
    /// Login context set once by the constructor and handed to every DataBase helper this class
    /// creates, so all calls run under the same login.
    /// </summary>
    private LoginModel _loginModel { get; set; }
    public MenuMastDB(LoginModel loginModel)
    {
      _loginModel = loginModel;
    }
    #endregion


    #region post


    /// <summary>
    /// Saves a menu designer dataset keyed on Software.SoftwareId and returns true on success; it
    /// never returns false, because every failure is rethrown. The steps run in order: stamp a
    /// transaction number on insert, prepare the dataset, begin the transaction, track the change,
    /// set the log text, write the dataset, write the HO copy, then commit.
    /// </summary>
    public bool post(MenuDesignerItemDS menuDesignerItemDS, EntryEnum entry)
    {
      try
      {
        DataBase db = new DataBase(_loginModel);
        using (IDbConnection cn = db.GetConnection())
        {
          // Only inserts take a fresh transaction number, and this happens before
          // prepareDsForUpdation so the prepared row already carries it. The Software table needs
          // a row 0 or this step throws.
          if (entry == EntryEnum.Insert)
            replanceTranNo(menuDesignerItemDS);
          //*********prepare dataset for Update
          db.prepareDsForUpdation(menuDesignerItemDS, "Software", entry);
          //*************track update
          IDbTransaction tn = cn.BeginTransaction(IsolationLevel.ReadCommitted);
          // The transaction begins after preparation, so the tracking and both writes below share
          // it and commit together.
          db.TrackUpdate(menuDesignerItemDS, entry, tn, "Software", "SoftwareId");
          // The log description is set only when LogMast has a row, and only row 0 gets it; it
          // takes the first Software row's SoftwareName.
          if(menuDesignerItemDS.Tables["LogMast"].Rows.Count>0)
            menuDesignerItemDS.Tables["LogMast"].Rows[0]["LogDesc"] = menuDesignerItemDS.Tables["Software"].Rows[0]["SoftwareName"];
          //***************Update Dataset
          db.UpdateDataset(menuDesignerItemDS, entry, tn, "Software", "SoftwareId");
          // Runs in the same transaction as UpdateDataset, so its changes are committed only if
          // both steps succeed.
          db.UpdateDataForHO(menuDesignerItemDS, entry, tn, "Software", "SoftwareId");
          // Commit is reached only when every earlier step succeeds; an exception leaves the using
          // block with no Commit.
          tn.Commit();
        }
        return true;
      }
      catch (Exception e)
      {
        // Keeps the original message with " [Updatefailure]" appended, passes the caught exception
        // as the inner one, and attaches the dataset that failed.
        throw new DALException(e.Message + " [Updatefailure]", e, menuDesignerItemDS);
      }
    }


    /// <summary>
    /// Same flow as post, but for a MenuItemDS. There is no UpdateDataForHO step, and LogDesc takes
    /// the SoftwareId rather than the name.
    /// </summary>
    public bool postMenu(MenuItemDS menuItemDS, EntryEnum entry)
    {
      DataBase db = new DataBase(_loginModel);
      try
      {
        using (IDbConnection cn = db.GetConnection())
        {
          if (entry == EntryEnum.Insert)
            replanceTranNoMenu(menuItemDS);
          //*********prepare dataset for Update
          db.prepareDsForUpdation(menuItemDS, "Software", entry);
          //*************track update
          IDbTransaction tn = cn.BeginTransaction(IsolationLevel.ReadCommitted);
          db.TrackUpdate(menuItemDS, entry, tn, "Software", "SoftwareId");
          // Unlike post, the log description here is the first Software row's SoftwareId value.
          if(menuItemDS.Tables["LogMast"].Rows.Count>0)
            menuItemDS.Tables["LogMast"].Rows[0]["LogDesc"] = menuItemDS.Tables["Software"].Rows[0]["SoftwareId"];
          //***************Update Dataset
          db.UpdateDataset(menuItemDS, entry, tn, "Software", "SoftwareId");
          tn.Commit();
        }
        return true;
      }
      catch (Exception e)
      {
        throw new DALException(e.Message + " [Updatefailure]", e, menuItemDS);
      }
    }

    /// <summary>
    /// fill by ID
    /// </summary>
    public void fillByID(MenuDesignerItemDS menuDesignerItemDS, string softwareId)
    {
      DataBase db = new DataBase(_loginModel);
      using (IDbConnection cn = db.GetConnection())
      {
        // Fills the caller's dataset in place, filtered by the given SoftwareId; the method
        // returns nothing and the caller reads the tables it passed in.
        db.FillDatasetByID(menuDesignerItemDS, cn, "SoftwareId", softwareId);
      }
    }

    /// <summary>
    /// fill menu by ID
    /// </summary>
    public void fillMenuByID(MenuItemDS menuItemDS, string softwareId)
    {
      DataBase db = new DataBase(_loginModel);
      using (IDbConnection cn = db.GetConnection())
      {
        db.FillDatasetByID(menuItemDS, cn, "SoftwareId", softwareId);
      }
    }
    #endregion

    #region get

    /// <summary>
    /// get designer menuitem by appuserid
    /// </summary>
    /// <param name="appuserid"></param>
    /// <returns></returns>
    public DataSet getDesignerMenuItemByAppUserID(string appuserid, string rightsFor, string softwareId)
    {
      DataBase db = new DataBase(_loginModel);
      DataSet ds;
      string strQuery = string.Empty;

      // Only the literal "#ADMIN" gets a query. For any other id, for example "U1", the query
      // stays empty and an empty DataSet with no tables comes back without any SQL being run.
      if (appuserid == "#ADMIN")
      {
        // Aliases MenuDesignerItemID as MenuItemID, keeps rows with R=0 that match all three
        // arguments, and orders them by PrintOrder.
        strQuery = "SELECT MenuDesignerItemID AS MenuItemID,MenuName,AppUserID, ParentID,Type,FormType,MISelect,MIDelete,MIInsert,MIModify,MIPrint,MIViewAdv,FormId, MethodName,Parameter,MenuDesc,GQRptMastID,CrystalFileName,SoftwareId,PrintOrder,t  FROM MenuDesignerItem  WHERE AppUserID='" + escapeSqlString(appuserid) + "' and  RightsFor='" + escapeSqlString(rightsFor) + "' and SoftwareId='" + escapeSqlString(softwareId) + "' and R=0  order by PrintOrder";
      }

      using (IDbConnection cn = db.GetConnection())
      {
        // The empty-query check is what turns a non-admin id into an empty DataSet instead of a
        // failed call.
        ds = strQuery == string.Empty ? new DataSet() : db.ExecuteDataset(cn, CommandType.Text, strQuery);
      }
      return ds;
    }

    /// <summary>
    /// get designer menuitem by appuserid
    /// </summary>
    /// <param name="appuserid"></param>
    /// <returns></returns>
    public DataSet getDesignerMenuItemByAppUserID(string appuserid)
    {
      DataBase db = new DataBase(_loginModel);
      DataSet ds;
      string strQuery = string.Empty;

      if (appuserid == "#ADMIN")
      {
        // Same "#ADMIN" rule as the overload above. This one filters on AppUserID alone, returns
        // only rows whose ParentId is null, and orders them newest first by CDT.
        strQuery = "SELECT SoftwareID, MenuDesignerItemID AS MenuItemID, MenuName,AppUserID,ParentID,Type,FormType,MISelect,MIDelete,MIInsert,MIModify,MIPrint,MIViewAdv,FormId,MethodName,Parameter,Parameter1,Parameter2,MenuDesc,GQRptMastID,CrystalFileName,PrintOrder,t,CDT,ParamCount,HasMdiParent FROM MenuDesignerItem WHERE AppUserID='" + escapeSqlString(appuserid) + "' and  R=0 and ParentId is null  order by CDT desc";

      }

      using (IDbConnection cn = db.GetConnection())
      {
        ds = strQuery == string.Empty ? new DataSet() : db.ExecuteDataset(cn, CommandType.Text, strQuery);
      }
      return ds;
    }


    /// <summary>
    /// get Menu Item by appuserid
    /// </summary>
    /// <param name="userid"></param>
    /// <returns></returns>
    public DataSet getMenuItemByAppUserID(string userid)
    {
      DataBase db = new DataBase(_loginModel);
      DataSet ds;
      string strQuery = string.Empty;

      using (IDbConnection cn = db.GetConnection())
      {
        // Permissions come from the GetPermissionByAppUserID procedure, with rightsfor fixed to
        // "M" and a null menuItemId; only the user id varies.
        DbCommand dbCmd = db.getStoredProcCommand("GetPermissionByAppUserID");
        dbCmd.CommandType = CommandType.StoredProcedure;
        db.addInParameter(dbCmd, "@appUserID", System.Data.DbType.String, userid);
        db.addInParameter(dbCmd, "@rightsfor", System.Data.DbType.String, "M");
        db.addInParameter(dbCmd, "@menuItemId", System.Data.DbType.String, null);
        ds = db.ExecuteDataset(cn, dbCmd);
      }
      return ds;
    }

    /// <summary>
    /// get UserId by UserName
    /// </summary>
    /// <param name="userName"></param>
    /// <returns></returns>
    public string getByUserName(string userName)
    {
      DataBase db = new DataBase(_loginModel);
      string userId;
      string strQuery = string.Empty;

      strQuery = "SELECT AppUserID,AppUserName FROM AppUser where AppUser.R=0 and AppUser.T=0 and AppUser.AppUserName='" + escapeSqlString(userName) + "' ";

      using (IDbConnection cn = db.GetConnection())
      {
        // ExecuteScalar yields the first column of the first row, so only AppUserID is returned
        // and the selected AppUserName is ignored. A null scalar gives a null id.
        userId = (string)db.ExecuteScalar(cn, CommandType.Text, strQuery);
      }
      return userId;
    }

    /// <summary>
    /// get Software By Name
    /// </summary>
    /// <param name="softwareName"></param>
    /// <returns></returns>
    public string getBySoftwareName(string softwareName)
    {
      DataBase db = new DataBase(_loginModel);
      string softwareId;
      string strQuery = string.Empty;

      strQuery = "SELECT SoftwareID,SoftwareName FROM Software where Software.R=0 and Software.T=0 and Software.SoftwareName='" + escapeSqlString(softwareName) + "' ";

      using (IDbConnection cn = db.GetConnection())
      {
        // As in getByUserName, only the first column, SoftwareID, is returned, and a null scalar
        // gives a null id.
        softwareId = (string)db.ExecuteScalar(cn, CommandType.Text, strQuery);
      }
      return softwareId;
    }

    /// <summary>
    /// get Software
    /// </summary>
    /// <returns></returns>
    public DataSet getSoftwareDet()
    {
      DataBase db = new DataBase(_loginModel);
      DataSet ds;
      string strQuery = string.Empty;

      // Lists every Software row with R=0 and T=0, without any ordering.
      strQuery = "SELECT SoftwareID,SoftwareName FROM Software where Software.R=0 and Software.T=0";

      using (IDbConnection cn = db.GetConnection())
      {
        ds = db.ExecuteDataset(cn, CommandType.Text, strQuery);
      }
      return ds;
    }

    /// <summary>
    /// get YesNoDeny
    /// </summary>
    /// <returns></returns>
    public DataSet getYesNoDeny()
    {
      DataBase db = new DataBase(_loginModel);
      DataSet ds;
      string strQuery = string.Empty;

      // Each code-list lookup below reads PLCodeMast rows for one PLEntityId with type=2, ordered
      // by IntCode; only the entity id and the returned code column differ.
      strQuery = "SELECT IntCode,PLCodeName FROM PLCodeMast WHERE PLEntityId='#YESNODENY' AND type=2 ORDER BY IntCode";
      using (IDbConnection cn = db.GetConnection())
      {
        ds = db.ExecuteDataset(cn, CommandType.Text, strQuery);
      }
      return ds;
    }

    /// <summary>
    /// get RightsFor
    /// </summary>
    /// <returns></returns>
    public DataSet getRightsFor()
    {
      DataBase db = new DataBase(_loginModel);
      DataSet ds;
      string strQuery = string.Empty;

      // Returns StrCode rather than IntCode as the code column, but still sorts by IntCode.
      strQuery = "SELECT StrCode,PLCodeName FROM PLCodeMast WHERE PLEntityId='#RIGHTSFOR' AND type=2 ORDER BY IntCode";
      using (IDbConnection cn = db.GetConnection())
      {
        ds = db.ExecuteDataset(cn, CommandType.Text, strQuery);
      }
      return ds;
    }

    /// <summary>
    /// getAuthenModule
    /// </summary>
    /// <returns></returns>
    public DataSet getAuthenModule()
    {
      DataBase db = new DataBase(_loginModel);
      DataSet ds;
      string strQuery = string.Empty;

      // Like getRightsFor, it returns StrCode while sorting by IntCode.
      strQuery = "SELECT StrCode,PLCodeName FROM PLCodeMast WHERE PLEntityId='#AUTHENTICATIONMODULE' AND type=2 ORDER BY IntCode";
      using (IDbConnection cn = db.GetConnection())
      {
        ds = db.ExecuteDataset(cn, CommandType.Text, strQuery);
      }
      return ds;
    }

    /// <summary>
    /// gets the Yes,No values
    /// </summary>
    public DataSet getYesNo()
    {
      DataBase db = new DataBase(_loginModel);
      DataSet ds;
      string strQuery = string.Empty;

      strQuery = "SELECT IntCode,PLCodeName FROM PLCodeMast WHERE PLEntityId='#YESNO' AND type=2 ORDER BY IntCode";
      using (IDbConnection cn = db.GetConnection())
      {
        ds = db.ExecuteDataset(cn, CommandType.Text, strQuery);
      }
      return ds;
    }

    /// <summary>
    /// Get Form Type
    /// </summary>
    /// <returns></returns>
    public DataSet getFormType()
    {
      DataBase db = new DataBase(_loginModel);
      DataSet ds;
      string strQuery = string.Empty;

      strQuery = "SELECT IntCode,PLCodeName FROM PLCodeMast WHERE PLEntityId='#FORMTYPE' AND type=2 ORDER BY IntCode";
      using (IDbConnection cn = db.GetConnection())
      {
        ds = db.ExecuteDataset(cn, CommandType.Text, strQuery);
      }
      return ds;
    }

    /// <summary>
    /// Get Menu Item Type
    /// </summary>
    /// <returns></returns>
    public DataSet getMenuItemType()
    {
      DataBase db = new DataBase(_loginModel);
      DataSet ds;
      string strQuery = string.Empty;

      strQuery = "SELECT IntCode,PLCodeName FROM PLCodeMast WHERE PLEntityId='#MENUITEMTYPE' AND type=2 ORDER BY IntCode";
      using (IDbConnection cn = db.GetConnection())
      {
        ds = db.ExecuteDataset(cn, CommandType.Text, strQuery);
      }
      return ds;
    }

    /// <summary>
    /// replance tranno
    /// </summary>

    private void replanceTranNo(Common.MenuDesignerItemDS menuDesignerItemDS)
    {
      string TranNo = string.Empty;
      // Gets a number from TranDB for the current login and overwrites the "tno" column of the
      // first Software row; the table must already hold at least one row.
      TranNo = TranDB.getTranNo(_loginModel);
      DataRow dr = menuDesignerItemDS.Tables["Software"].Rows[0];
      dr["tno"] = TranNo;
    }

    /// <summary>
    /// replance tranno
    /// </summary>

    private void replanceTranNoMenu(Common.MenuItemDS menuItemDS)
    {
      string TranNo = string.Empty;
      // Same stamping as replanceTranNo, applied to a MenuItemDS.
      TranNo = TranDB.getTranNo(_loginModel);
      DataRow dr = menuItemDS.Tables["Software"].Rows[0];
      dr["tno"] = TranNo;
    }

    public void setMenuItemfromDesigner()
    {
      DataBase db = new DataBase(_loginModel);
      using (IDbConnection cn = db.GetConnection())
      {
        // Runs the MenuDesignerToMenuItem stored procedure with no parameters and no transaction;
        // nothing is returned to the caller.
        db.ExecuteNonQuery(cn, CommandType.StoredProcedure, "MenuDesignerToMenuItem");
      }
    }

    /// <summary>
    /// Get the ClassName
    /// </summary>
    /// <param name="menuItemId"></param>
    /// <returns></returns>
    public string getClassName(string menuItemId)
    {
      DataBase db = new DataBase(_loginModel);
      string strQuery = string.Empty;
      // Reads FormId for one live menu item with R=0 and T=0; a null scalar gives a null result.
      strQuery = "SELECT MenuItem.FormId FROM MenuItem WHERE (MenuItem.R = 0) AND (MenuItem.T = 0) AND MenuItem.MenuItemID ='" + escapeSqlString(menuItemId) + "'";
      string retValue;
      using (IDbConnection cn = db.GetConnection())
      {
        retValue = (string)db.ExecuteScalar(cn, CommandType.Text, strQuery);
      }
      return retValue;
    }

    /// <summary>
    /// Get the MenuItem
    /// </summary>
    /// <param name="menuItemId"></param>
    /// <returns></returns>
    public DataSet getByMenuItemId(string menuItemId)
    {
      DataBase db = new DataBase(_loginModel);
      string strQuery = string.Empty;
      strQuery = "SELECT MenuItem.* FROM MenuItem WHERE (R = 0) AND (T = 0) AND MenuItem.MenuItemID ='" + escapeSqlString(menuItemId) + "'";
      DataSet ds;
      using (IDbConnection cn = db.GetConnection())
      {
        ds = db.ExecuteDataset(cn, CommandType.Text, strQuery);
      }
      return ds;
    }

    /// <summary>
    /// getmenuitemid by formid
    /// </summary>
    /// <param name="formId"></param>
    /// <param name="filterConditions"></param>
    /// <returns></returns>
    public string getMenuItemIdByFormID(string formId, string filterConditions)
    {
      DataBase db = new DataBase(_loginModel);
      object retValue = null;
      string strQuery = string.Empty;
      // The menu item must belong to the current software in Settings.softwareInfo.
      // filterConditions is appended verbatim after a final AND, so it must be a complete SQL
      // predicate such as "ParentId is null". With no match the method returns an empty string.
      strQuery = "SELECT MenuItem.MenuItemId  FROM MenuItem WHERE (R = 0) AND (T = 0) AND  MenuItem.FormID ='" + escapeSqlString(formId) + "' AND MenuItem.SoftwareID='" + Settings.softwareInfo.softwareId + "' AND " + filterConditions;
      string retVal = string.Empty;
      using (IDbConnection cn = db.GetConnection())
      {
        retValue = db.ExecuteScalar(cn, CommandType.Text, strQuery);
      }
      if(retValue!=null)
      {
          retVal = retValue.ToString();
      }
      return retVal;
    }



    /// <summary>
    /// get formtype by menuitemid
    /// </summary>
    /// <param name="menuItemID"></param>
    /// <returns></returns>
    public int getFormTypeByMenuItemID(string menuItemID)
    {
      DataBase db = new DataBase(_loginModel);
      object retValue = null;
      string strQuery = string.Empty;
      // Also limited to the current software. A null scalar leaves the result at 0; otherwise the
      // value's text is parsed, so a FormType of 3 comes back as 3.
      strQuery = "SELECT MenuItem.FormType  FROM MenuItem WHERE (R = 0) AND (T = 0) AND  MenuItem.MenuItemID ='" + escapeSqlString(menuItemID) + "' AND MenuItem.SoftwareID='" + Settings.softwareInfo.softwareId + "'";
      int retVal=0;
      using (IDbConnection cn = db.GetConnection())
      {
        retValue = db.ExecuteScalar(cn, CommandType.Text, strQuery);
      }
      if (retValue != null)
      {
          retVal = Int32.Parse(retValue.ToString());
      }
      return retVal;
    }

    /// <summary>
    /// get formid by menuitemid
    /// </summary>
    public string getFormIDByMenuItemId(string menuitemid)
    {
      // Unlike the other MenuItem lookups, this one has no R, T or software filter. A null or
      // DBNull result is turned into an empty string.
      string strQuery = "SELECT MenuItem.FormID FROM MenuItem  WHERE MenuItem.MenuItemID ='" + escapeSqlString(menuitemid) + "'";
      object retValue;
      DataBase db = new DataBase(_loginModel);
      using (IDbConnection cn = db.GetConnection())
      {
        retValue = db.ExecuteScalar(cn, CommandType.Text, strQuery);
      }
      if (retValue == null || retValue == System.DBNull.Value)
        return string.Empty;
      else
        return retValue.ToString();
    }


    /// <summary>
    /// Get the MenuDesigner
    /// </summary>
    /// <param name="menuItemId"></param>
    /// <returns></returns>
    public DataSet getMenuDesignerByMenuItemId(string menuItemId)
    {
      DataBase db = new DataBase(_loginModel);
      string strQuery = string.Empty;
      // Reads one designer item's full definition, including rights, testing fields, parameters
      // and report settings, matched by MenuDesignerItemID where R=0 and T=0.
      strQuery = "" +
          "SELECT MenuDesignerItem.MenuName,MenuDesignerItem.Type, MenuDesignerItem.FormType, " +
          "MenuDesignerItem.MISelect, MenuDesignerItem.MIDelete, MenuDesignerItem.MIInsert, " +
          "MenuDesignerItem.MIModify, MenuDesignerItem.MIPrint,MenuDesignerItem.MIViewAdv," +
          "MenuDesignerItem.DesignedBy,MenuDesignerItem.Qa, MenuDesignerItem.TestBy, " +
          "MenuDesignerItem.PrintOrder, MenuDesignerItem.FormId,MenuDesignerItem.MethodName," +
          "MenuDesignerItem.CreatedBy,MenuDesignerItem.ShortCut,MenuDesignerItem.RightsFor," +
          "MenuDesignerItem.AuthenticationModule,MenuDesignerItem.ModuleName,MenuDesignerItem.FormId,MenuDesignerItem.FromTable," +
          "MenuDesignerItem.SelectCondi,MenuDesignerItem.MenuDesc,MenuDesignerItem.EnableOption,MenuDesignerItem.HasMdiParent,MenuDesignerItem.Parameter,MenuDesignerItem.parameter1,MenuDesignerItem.parameter2,MenuDesignerItem.parameter3,MenuDesignerItem.BreakBar," +
          "MenuDesignerItem.GQRptMastID,MenuDesignerItem.CrystalFileName,MenuDesignerItem.ParamCount,MenuDesignerItem.ReportId FROM " +
        "MenuDesignerItem WHERE (R = 0) AND (T = 0) AND MenuDesignerItem.MenuDesignerItemID ='" + escapeSqlString(menuItemId) + "'";

      DataSet ds;
      using (IDbConnection cn = db.GetConnection())
      {
        ds = db.ExecuteDataset(cn, CommandType.Text, strQuery);
      }
      return ds;
    }


    /// <summary>
    /// getSwMenuEntityByCondi
    /// </summary>
    /// <param name="condiStr"></param>
    /// <returns></returns>
    public string getSwMenuEntityByCondi(string condiStr)
    {
      DataBase db = new DataBase(_loginModel);
      string strQuery = string.Empty;
      // condiStr is appended verbatim after AND, so the caller supplies the whole predicate. The
      // first matching row's FormId is returned, or null when the scalar is null.
      strQuery = "SELECT FormId FROM MenuDesignerItem WHERE (MenuDesignerItem.R = 0) AND (MenuDesignerItem.T = 0) AND " + condiStr;
      string retValue;
      using (IDbConnection cn = db.GetConnection())
      {
        retValue = (string)db.ExecuteScalar(cn, CommandType.Text, strQuery);
      }
      return retValue;
    }

    /// <summary>
    /// Builds a fixed in-memory list of built-in menu entries without touching the database.
    /// </summary>
    public DataTable getDesignerMenuItems()
    {
      DataTable dt = new DataTable("DesignerMenu");

      // The Rows.Add calls below pass their values in this column order, so adding or moving a
      // column means changing every row.
      dt.Columns.Add("MenuItemId", typeof(string));
      dt.Columns.Add("MenuName", typeof(string));
      dt.Columns.Add("Type", typeof(int));
      dt.Columns.Add("MethodName", typeof(string));
      dt.Columns.Add("FormID", typeof(string));
      dt.Columns.Add("ReportID", typeof(string));
      dt.Columns.Add("SlNo", typeof(int));
      dt.Columns.Add("ParamCount", typeof(int));
      dt.Columns.Add("HasMdiParent", typeof(int));

      // The three screen entries use Type 2 and method "loadMe" with a form class name, and set
      // ParamCount and HasMdiParent to 1.
      dt.Rows.Add("#TESTVIEWER", "REPORT AND METHOD VIEWER SCREEN", 2, "loadMe", "WinUI.TestViewer", "", 0, 1, 1);
      dt.Rows.Add("#INBUILTENTRY", "BACKEND RELATED SCREEN", 2, "loadMe", "WinUI.InbuiltMain", "", 0, 1, 1);
      dt.Rows.Add("#TITEMSTATUS", "TEST ITEM STATUS", 2, "loadMe", "WinUI.Form3", "", 0, 1, 1);

      // These five entries use Type 2 with empty method, form and report values and zero flags.
      dt.Rows.Add("#B", "SMART BANK", 2, "", "", "", 0, 0, 0);
      dt.Rows.Add("#I", "INVENTORY", 2, "", "", "", 0, 0, 0);
      dt.Rows.Add("#C", "COMMON AC AND INV", 2, "", "", "", 0, 0, 0);
      dt.Rows.Add("#P", "PIPE", 2, "", "", "", 0, 0, 0);
      dt.Rows.Add("#T", "TEMPLE", 2, "", "", "", 0, 0, 0);

      return dt;

    }

    /// <summary>
    /// getSoftwareList
    /// </summary>
    public DataSet getSoftwareList()
    {
        // Joins the id and name for display, so id "X1" with name "Stock" gives "X1-Stock". Only
        // rows with R=0 and T=0 are listed.
        string strQuery = "SELECT  SoftwareId, SoftwareId + '-' + SoftwareName As SoftwareName " +
" FROM Software " +
"WHERE R = 0 " +
" AND T = 0";

        DataSet ds;
        DataBase db = new DataBase(_loginModel);
        using (IDbConnection cn = db.GetConnection())
        {
            ds = db.ExecuteDataset(cn, CommandType.Text, strQuery);
        }
        return ds;
    }

      public int getTotMenus()
      {
          // Counts the non-null slno values over every MenuDesignerItem row, with no R or T
          // filter, and casts the scalar to int.
          string strQuery = "select count(slno) from MenuDesignerItem";
          DataBase db = new DataBase(_loginModel);
          int retVal = 0;
          using (IDbConnection cn = db.GetConnection())
          {
              retVal = (int)db.ExecuteScalar(cn, CommandType.Text, strQuery);
          }
          return retVal;
      }


      public string getMenuParentName(string menuitemid)
      {
          // Two steps on one connection: read the item's ParentId, then read that parent's
          // MenuName. If item "M5" has ParentId "M1", the result is M1's name; a null or DBNull
          // parent, or a missing name, gives an empty string.
          string strQuery = "SELECT ParentId FROM MenuItem WHERE MenuItemId ='" + escapeSqlString(menuitemid) + "'";
          object retValue;
          object parentName = null;
          DataBase db = new DataBase(_loginModel);
          // The connection is not in a using block here; the finally block disposes it after both
          // queries, whether or not one throws.
          IDbConnection cn = db.GetConnection();

          try
          {
              retValue = db.ExecuteScalar(cn, CommandType.Text, strQuery);

              if (retValue != null && retValue != System.DBNull.Value)
              {
                  strQuery = "SELECT MenuName FROM MenuItem WHERE MenuItemId ='" + escapeSqlString(retValue.ToString()) + "'";
                  parentName = db.ExecuteScalar(cn, CommandType.Text, strQuery);
              }
          }
          finally
          {
              if (cn != null) cn.Dispose();
          }

          return parentName == null ? string.Empty : parentName.ToString();
      }


      public void clearRowsFromMenuItem()
      {
          // Deletes every MenuItem row with no filter, through ExecuteScalar; the returned value
          // is assigned but never read.
          string strQuery = "Delete from MenuItem ";
          object retValue;
          DataBase db = new DataBase(_loginModel);
          IDbConnection cn = db.GetConnection();

          try
          {
              retValue = db.ExecuteScalar(cn, CommandType.Text, strQuery);
          }
          finally
          {
              if (cn != null) cn.Dispose();
          }
      }

      /// <summary>
      /// Doubles each single quote so the value fits inside a quoted SQL literal, so O'Neil becomes
      /// O''Neil. A null value is returned as null.
      /// </summary>
      private static string escapeSqlString(string value)
      {
          return value == null ? null : value.Replace("'", "''");
      }
      #endregion

  }
}
