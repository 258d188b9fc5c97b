/*
 * Reads and saves the Favorite rows that link an application user to menu items, ordered by
 * Printorder. The read methods build SQL with escaped user, menu and software IDs and fill either
 * the caller's DataSet or a new one. post prepares the DataSet, then saves it and copies it for
 * the DataForHo sync on one ReadCommitted transaction.
 */
using System;
using System.Data;
using Common;
using Common.Model;
using System.Data.SqlClient;


namespace DataAccess
{
    //Summary description for Favorite
    public class FavoriteDB
    {
        private LoginModel _loginModel { get; set; }
        public FavoriteDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes so an ID containing a quote stays inside its SQL literal.
        /// </summary>
        private static string escapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        //Set dataset
        public DataSet fillByID(DataSet ds, string appUserID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // Fills the Favorite table of the caller's DataSet and returns that same instance.
            string strSql = "SELECT * FROM Favorite where Favorite.R=0 and Favorite.T=0 and Favorite.AppUserId='" +
                escapeSqlValue(appUserID) + "' order by Printorder";
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                dataBase.FillDataset(myconnection, CommandType.Text, strSql, ds, new string[] { "Favorite" });
                return (ds);
            }

        }

        public DataSet getFavoriteByappUserID(string appUserId,string softwareId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds = new DataSet();
            string strSql;
            strSql = "SELECT     Favorite.FavoriteId, Favorite.MenuItemId, Favorite.AppUserId, MenuItem.SoftwareId ";
            strSql = strSql + " FROM         Favorite  INNER JOIN ";
            // The MenuItem conditions sit in the join, so only favorites whose menu item is live
            // and belongs to softwareId are returned.
            strSql = strSql + " MenuItem ON Favorite.MenuItemId = MenuItem.MenuItemId" +
                              " AND MenuItem.R = 0 AND MenuItem.T = 0 AND MenuItem.SoftwareId='" + escapeSqlValue(softwareId) + "'"; 
            strSql = strSql + " where Favorite.R=0 and Favorite.T=0 and Favorite.AppUserId='" + escapeSqlValue(appUserId) + "' order by Favorite.Printorder";
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                dataBase.FillDataset(myconnection, CommandType.Text, strSql, ds, new string[] { "Favorite" });
                return ds;
            }
        }

        public bool post(DataSet favoriteDS, EntryEnum entry)
        {
            try
            {
                DataBase dataBase = new DataBase(_loginModel);
                // Preparation runs before any connection opens. Unlike post in DenomiDB and
                // ElementAcDB, this method has no TrackUpdate step.
                dataBase.prepareDsForUpdation(favoriteDS, "Favorite", entry);

                using (IDbConnection myconnection = dataBase.GetConnection())
                {
                    IDbTransaction tran = myconnection.BeginTransaction(IsolationLevel.ReadCommitted);
                    dataBase.UpdateDataset(favoriteDS, entry, tran, "Favorite", "FavoriteId");

                    dataBase.UpdateDataForHO(favoriteDS, entry, tran, "Favorite", "FavoriteId");
                    tran.Commit();

                    return true;
                }//using
            }//try
            catch (Exception ex)
            {
                // Any failure before Commit reaches the caller as a DALException with the DataSet
                // attached and an [Updatefailure] suffix on the message.
                throw new DALException(ex.Message + " [Updatefailure]", ex, favoriteDS);
            }
        }

        private void replanceTranNo(DataSet ds)
        {
            // Stamps every remaining row with a single transaction number from TranDB. Deleted
            // rows are skipped because accessing their fields throws.
            string tranNo = TranDB.getTranNo(_loginModel);
            foreach (DataRow favoriteRow in ds.Tables["Favorite"].Rows)
            {
                if (favoriteRow.RowState != DataRowState.Deleted)
                {
                    favoriteRow["tno"] = tranNo;
                }
            }
        }

        public string getByMenuItemId(string menuItemId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // Returns the FavoriteId of the first favorite for this menu item by Printorder,
            // whichever user owns it. The scalar is cast to string.
            string strSql = "SELECT FavoriteId,AppUserId FROM Favorite where Favorite.R=0 and Favorite.T=0 and Favorite.MenuItemId='" +
                escapeSqlValue(menuItemId) + "' order by Printorder";

            string isFavorite;

            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                isFavorite = (string)dataBase.ExecuteScalar(myconnection, System.Data.CommandType.Text, strSql);
                return isFavorite;
            }
        }


        public string getFavoriteMenuIsExist(string menuItemId, string appuserId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // Checks one user's favorite for one menu item. The result is that FavoriteId, or an
            // empty string when the user has none.
            string strSql = "SELECT FavoriteId,AppUserId FROM Favorite where Favorite.R=0 and Favorite.T=0 and Favorite.MenuItemId='" +
                escapeSqlValue(menuItemId) + "' and Favorite.AppUserId='" + escapeSqlValue(appuserId) + "' order by Printorder";

            string isFavorite = string.Empty;

            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                var isFavoriteIfAny = dataBase.ExecuteScalar(myconnection, System.Data.CommandType.Text, strSql);
                if (isFavoriteIfAny == null || isFavoriteIfAny == DBNull.Value || isFavoriteIfAny == "")
                {
                    isFavorite = string.Empty;
                }
                else
                {
                    isFavorite = isFavoriteIfAny.ToString();
                }
                return isFavorite;
            }
        }
    } //class
}//namespace
