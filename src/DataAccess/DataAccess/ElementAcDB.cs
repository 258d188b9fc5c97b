/*
 * Saves ElementAc rows and reads them either by a list of AcSuperIDs or joined to Element names.
 * post marks the DataSet with a PrepareDSForUpdation extended property. It then tracks, saves and
 * copies the ElementAc table for the DataForHo sync on one ReadCommitted transaction, and wraps
 * any failure in a DALException.
 */
using System;
using System.Data;
using Common;
using Common.Model;
using DataAccess;

namespace DataAccess
{
    public class ElementAcDB
    {
        private LoginModel _loginModel { get; set; }
        public ElementAcDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        public bool post(DataSet ds, EntryEnum entry)
        {
            DataBase dataBase = new DataBase(_loginModel);
            IDbTransaction tran = null;
            try
            {
                // The flag is added only once, because adding an existing key to
                // ExtendedProperties throws.
                if (!ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
                    ds.ExtendedProperties.Add("PrepareDSForUpdation", true);
                using (IDbConnection myconnection = dataBase.GetConnection())
                {
                    tran = myconnection.BeginTransaction(IsolationLevel.ReadCommitted);
                    dataBase.TrackUpdate(ds, entry, tran, "ElementAc", "ElementAcId");

                    dataBase.UpdateDataset(ds, entry, tran, "elementac", "ElementACId");
                    dataBase.UpdateDataForHO(ds, entry, tran, "elementac", "ElementACId");

                    tran.Commit();

                    return true;

                }
            }
            catch (Exception ex)
            {
                // The message gets an [Updatefailure] suffix, and the original exception and the
                // DataSet travel with the DALException.
                throw new DALException(ex.Message + " [Updatefailure]", ex, ds);
            }
            finally
            {
                if (tran != null)
                    tran.Dispose();
            }
        }

        public void fillByAcSuperIDList(DataSet ds, string acSuperIDInList)
        {
            string strSql = string.Empty;
            // acSuperIDInList goes inside IN(...) unescaped, so it must be a ready SQL list such
            // as 'A','B'. An empty string yields IN() and the query fails.
            strSql = "SELECT * FROM ElementAc WHERE R = 0 AND T = 0 " +
                " AND AcSuperID IN(" + acSuperIDInList + ")";


            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                dataBase.FillDataset(myconnection, CommandType.Text, strSql, ds, new string[] { "ElementAc" });
            }

        }

        public DataSet getElementList()
        {
            // The element.r and element.t tests in the WHERE clause drop ElementAc rows with no
            // matching Element, so the left join returns only matched rows.
            string strSql = " SELECT elementAcId, ELEMENT.ELEMENTNAME,elementAc.ElementID, ElementAC.AcSuperId" +
                ",ElementAc.VoAcMAstID,elementAc.T from ElementAc left join element on ElementAc.ElementId = element.ElementId " +
                " where element.r =0 and element.t = 0 and elementac.r = 0 and elementac.t = 0 ";

            DataSet resultDS;

            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myconnection = dataBase.GetConnection())
            {
                resultDS = dataBase.ExecuteDataset(myconnection, System.Data.CommandType.Text, strSql);
            }

            return resultDS;
        }
    }
}
