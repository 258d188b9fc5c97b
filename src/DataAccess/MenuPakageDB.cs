/*
 * Reads and saves menu package records held in a MenuPakageDS, mainly the PakageMast table,
 * through the shared DataBase helper. Every public method has an overload without a connection
 * string, which passes an empty string so the default connection is used. post stamps a new
 * transaction number on inserts. It then applies tracking, the main update and a second update
 * inside one ReadCommitted transaction. The query methods build SQL text by string concatenation
 * and run it on a connection that is disposed as soon as the result is read.
 */
#region Using Directives

using System;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;

using Common;
using Common.Model;
#endregion

namespace DataAccess
{
    public class MenuPakageDB
    {
        /// <summary>
        /// Login context, passed into every DataBase and TranDB call this class makes.
        /// </summary>
        private LoginModel _loginModel { get; set; }

        public MenuPakageDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. Null is returned unchanged.
        /// </summary>
        private static string escapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Uses the default connection. Any exception from the inner overload is caught here and
        /// wrapped in a new DALException.
        /// </summary>
        public bool post(Common.MenuPakageDS menuPakageDS, EntryEnum entry)
        {
            try
            {
                return post(menuPakageDS, entry, string.Empty);
            }
            catch (Exception ex)
            {
                throw new DALException(ex.Message + " [Updatefailure]", ex, menuPakageDS);
            }
        }
        /// <summary>
        /// A non-empty strConn builds a DataBase with the default provider name and that connection
        /// string. A null or empty strConn builds it from the login model alone. The same rule is
        /// repeated in every method below.
        /// </summary>
        public bool post(Common.MenuPakageDS menuPakageDS, EntryEnum entry, string strConn)
        {
            DataBase myDataBase = null;
            try
            {
                if (strConn != null && strConn != string.Empty)
                    myDataBase = new DataBase(DataBase.getDefaultProviderName(), strConn, _loginModel);
                else
                    myDataBase = new DataBase(_loginModel);

                // The transaction number is fetched and written before the connection and
                // transaction are opened. The number therefore comes from TranDB's own access, not
                // from the update transaction.
                if (entry == EntryEnum.Insert)
                {
                    replanceTranNo(menuPakageDS, strConn);
                }

                using (IDbConnection conn = myDataBase.GetConnection())
                {
                    // Dataset preparation happens before the transaction starts. The tracking and
                    // update calls that follow all share the same transaction.
                    myDataBase.prepareDsForUpdation(menuPakageDS, "PakageMast", entry);
                    IDbTransaction tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);

                    myDataBase.TrackUpdate(menuPakageDS, entry, tran, "PakageMast", "PakageMastId");

                    // The log entry takes its description from the package name. This needs row 0
                    // of PakageMast, so a dataset with no package row raises an exception here,
                    // which is wrapped in a DALException.
                    if (menuPakageDS.Tables["LogMast"].Rows.Count > 0)
                    {
                        menuPakageDS.Tables["LogMast"].Rows[0]["LogDesc"] = menuPakageDS.Tables["PakageMast"].Rows[0]["Name"];
                    }

                    myDataBase.UpdateDataset(menuPakageDS, entry, tran, "PakageMast", "PakageMastId");
                    myDataBase.UpdateDataForHO(menuPakageDS, entry, tran, "PakageMast", "PakageMastId");
                        
                    // Commit is the last step, so an exception in any earlier update skips it. The
                    // exception is then rethrown as a DALException.
                    tran.Commit();
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new DALException(ex.Message + " [Updatefailure]", ex, menuPakageDS);
            }
        }

        public void fillByID(MenuPakageDS menuPakageDS, string packageMastId)
        {
            fillByID(menuPakageDS, packageMastId, string.Empty);
        }

        /// <summary>
        /// Loads the rows whose PakageMastId matches the given id into the caller's dataset, using
        /// the same connection-string rule as post.
        /// </summary>
        public void fillByID(MenuPakageDS menuPakageDS, string packageMastId, string strConn)
        {
            DataBase myDataBase = null;
            if (strConn != null && strConn != string.Empty)
                myDataBase = new DataBase(DataBase.getDefaultProviderName(), strConn, _loginModel);
            else
                myDataBase = new DataBase(_loginModel);

            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataBase.FillDatasetByID(menuPakageDS, conn, "PakageMastId", packageMastId);
            }
        }

        /// <summary>
        /// Gets a fresh transaction number using the same connection-string rule as post, and
        /// writes it to the tno column of the first PakageMast row. An empty PakageMast table
        /// throws.
        /// </summary>
        private void replanceTranNo(MenuPakageDS menuPakageDS, string strConn)
        {
            string newTno = string.Empty;
            if (strConn != null && strConn != string.Empty)
                newTno = TranDB.getTranNo(DataBase.getDefaultProviderName(), strConn, _loginModel);
            else
                newTno = TranDB.getTranNo(_loginModel);

            DataRow aRow = menuPakageDS.Tables["PakageMast"].Rows[0];
            aRow["tno"] = newTno;
        }

        #region GetMethod
        public DataSet getDesignerMenuItemByAppUserID(string appuserid, string softwareId)
        {
            return getDesignerMenuItemByAppUserID(appuserid, softwareId, string.Empty);
        }

        /// <summary>
        /// The query is built only for the literal user id "#ADMIN". Any other id, e.g. "u1",
        /// leaves condiString empty, so an empty DataSet is returned without running a query. A
        /// connection is still opened in that case.
        /// </summary>
        public DataSet getDesignerMenuItemByAppUserID(string appuserid, string softwareId, string strConn)
        {
            DataBase myDataBase = null;
            DataSet myDataSet;
            string condiString = string.Empty;

            if (appuserid == "#ADMIN")
            {
                condiString = "SELECT MenuDesignerItemID AS MenuItemID,MenuName,AppUserID,ParentID,Type,FormType,MISelect,MIDelete,MIInsert,MIModify,MIViewAdv,FormId,MethodName,Parameter,DesignedBy,TestBy " +
                                    "FROM MenuDesignerItem " +
                                    "WHERE AppUserID='" + escapeSqlText(appuserid) + "' and  RightsFor='M' and SoftwareId='" + escapeSqlText(softwareId) + "' and R=0 and T=0 " +                                    
                                        "order by PrintOrder";
            }

            if (strConn != null && strConn != string.Empty)
                myDataBase = new DataBase(DataBase.getDefaultProviderName(), strConn, _loginModel);
            else
                myDataBase = new DataBase(_loginModel);

            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataSet = condiString == string.Empty ? new DataSet() : myDataBase.ExecuteDataset(conn, CommandType.Text, condiString);
            }

            return myDataSet;
        }

        public string getByPakageName(string pakageName)
        {
            return getByPakageName(pakageName, string.Empty);
        }
        /// <summary>
        /// Looks up an active package by exact name, with quotes escaped. The scalar result is cast
        /// to string, and the value is whatever ExecuteScalar returns for this two-column query.
        /// </summary>
        public string getByPakageName(string pakageName, string strConn)
        {
            DataBase myDataBase = null;

            string condiString = @"SELECT PakagemastId,Name FROM PakageMast where PakageMast.R=0 and PakageMast.T=0 and PakageMast.Name='" + escapeSqlText(pakageName) + "' ";

            if (strConn != null && strConn != string.Empty)
                myDataBase = new DataBase(DataBase.getDefaultProviderName(), strConn, _loginModel);
            else
                myDataBase = new DataBase(_loginModel);

            string pName;
            using (IDbConnection conn = myDataBase.GetConnection())
            {
                pName = (string)myDataBase.ExecuteScalar(conn, CommandType.Text, condiString);
            }
            return pName;
        }

        public DataSet getPakageListByCondi(string commonCondiString, string commonOrderString)
        {
            return getPakageListByCondi(commonCondiString, commonOrderString, string.Empty);
        }

        /// <summary>
        /// commonCondiString is appended verbatim after "and", so it must be a complete, non-empty
        /// SQL predicate. An empty commonOrderString (or null) omits the ORDER BY clause. For
        /// example, a condition of "Name like 'A%'" with order "Name" gives "... T=0 and Name like
        /// 'A%' ORDER BY Name".
        /// </summary>
        public DataSet getPakageListByCondi(string commonCondiString, string commonOrderString, string strConn)
        {
            DataBase myDataBase = null;
            DataSet myDataSet;


            string condiString = "SELECT PakageMast.PakageMastId,PakageMast.Name " +
                                    "FROM PakageMast " +
                                    "where PakageMast.R=0 and PakageMast.T=0 and " + commonCondiString +
                                    (string.IsNullOrEmpty(commonOrderString) ? "" : " ORDER BY " + commonOrderString);

            if (strConn != null && strConn != string.Empty)
                myDataBase = new DataBase(DataBase.getDefaultProviderName(), strConn, _loginModel);
            else
                myDataBase = new DataBase(_loginModel);

            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(conn, CommandType.Text, condiString);
            }

            return myDataSet;
        }

        public DataSet getentityproperty(string pakageMastId)
        {
            return getentityproperty(pakageMastId, string.Empty);
        }

        /// <summary>
        /// Returns a dataset holding the mid column of the package with the given id, filtered by
        /// the same R and T conditions as the other queries.
        /// </summary>
        public DataSet getentityproperty(string pakageMastId, string strConn)
        {
            DataBase myDataBase = null;
            string condiString = "SELECT PakageMast.mid FROM PakageMast  WHERE ( PakageMast.R = 0) AND (PakageMast.T = 0) AND PakageMast.PakageMastId ='" + escapeSqlText(pakageMastId) + "'";

            if (strConn != null && strConn != string.Empty)
                myDataBase = new DataBase(DataBase.getDefaultProviderName(), strConn, _loginModel);
            else
                myDataBase = new DataBase(_loginModel);

            DataSet myDataSet;
            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(conn, CommandType.Text, condiString);
            }
            return myDataSet;
        }
        #endregion
    }
}
