/*
 * Reads BackLog entries joined to MenuItem and AppUser from the current database. When
 * Settings.softwareInfo.IsPDataInSameDB is 0, BackLog is read from a companion database whose name
 * is the connection's database name plus "_P". Both methods build the database qualifier from the
 * open connection before composing the SQL.
 */
using Common;
using Common.Model;
using System;
using System.Data;

namespace DataAccess
{
    public class BackLogDB
    {

        LoginModel _loginModel { get; set; }
        public BackLogDB(LoginModel loginModel)
        {
            this._loginModel = loginModel;
        }

        public DataSet getBackLogList()
        {
            // "1=1" makes the caller condition always true, so only the fixed R/T filters apply.
            return getBackLogLstByCondi("1=1");
        }

        /// <summary>
        /// Qualifies BackLog as database name + "." + Settings.dbFuncPfix. The whole condition is
        /// uppercased before "BACKLOG." is rewritten to that qualified name, so string literals in
        /// it are uppercased too. Any exception, including a null condiStr, makes the method return
        /// null instead of throwing.
        /// </summary>
        public DataSet getBackLogLstByCondi(string condiStr)
        {
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection oCon = db.GetConnection())
            {
                try
                {
                    string dbName = oCon.Database;

                    if (Settings.softwareInfo.IsPDataInSameDB == 0)
                    {
                        dbName = dbName + "_P";
                    }


                    dbName = dbName + "." + Settings.dbFuncPfix;
                    condiStr = condiStr.ToUpper();
                    condiStr = condiStr.Replace("BACKLOG.", dbName + "BACKLOG.");

                    // LogType is 'Delete' when LogFlag is 1 and 'Modification' otherwise.
                    // IdLogDesc is LogDesc followed directly by FactId.
                    String strQry = "SELECT " + dbName + "BackLog.BackLogId," + dbName + "BackLog.FactId," + dbName + "BackLog.mid," + dbName + "BackLog.uid, "
                                        + "" + dbName + "BackLog.LogDesc," + dbName + "BackLog.CDt," + dbName + "BackLog.LocId," + dbName + "BackLog.xmlDs," + dbName + "BackLog.EDT, "
                                        + "" + dbName + "BackLog.LogDesc + " + dbName + "BackLog.FactId AS IdLogDesc," + dbName + "BackLog.LogFlag," + dbName + "BackLog.BID,  MenuItem.MenuName ,AppUser.AppUserName,  LogType = case "
                                        + "" + dbName + "BackLog.LogFlag when 1 then 'Delete' else 'Modification' end  FROM "
                                        + "" + dbName + " BackLog INNER JOIN  MenuItem ON " + dbName + "BackLog.mid = MenuItem.MenuItemID AND MenuItem.R = 0  AND MenuItem.T = 0 "
                                        + "INNER JOIN AppUser ON " + dbName + "BackLog.uid = AppUser.AppUserID  AND AppUser.R = 0 AND AppUser.T = 0  WHERE   " + condiStr + " AND  " + dbName + "BackLog.R = 0 AND "
                                        + "" + dbName + "BackLog.T = 0  ORDER BY " + dbName + "BackLog.EDT DESC";

                    return db.ExecuteDataset(oCon, CommandType.Text, strQry);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns each distinct MenuItem referenced by a backlog row. This method qualifies with a
        /// literal ".dbo." rather than dbFuncPfix and applies no R/T filter to backlog. Errors
        /// propagate to the caller instead of returning null.
        /// </summary>
        public DataSet getMenuItemListFromBacklog()
        {
            DataSet ds;
            DataBase DB = new DataBase(_loginModel);
            using (IDbConnection oCon = DB.GetConnection())
            {
                try
                {
                    String dbName = oCon.Database;

                    if (Settings.softwareInfo.IsPDataInSameDB == 0)
                    {
                        dbName = dbName + "_P";
                    }
                    String strQry = " select distinct MenuItem.MenuItemID,MenuItem.MenuName from " + dbName + ".dbo.backlog " +
                        " INNER JOIN MenuItem ON " + dbName + ".dbo.BackLog.mid = MenuItem.MenuItemID AND MenuItem.R = 0  AND MenuItem.T = 0 ";

                    ds = DB.ExecuteDataset(oCon, CommandType.Text, strQry);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return ds;
        }
    }
}
