/*
 * Housekeeping for the DataForHo and DataForBr sync tables. It purges rows already flagged
 * IsSync=1 once they are old enough, and it reports the creation time of the oldest row still
 * waiting to sync. Each method builds its own DataBase helper from the stored LoginModel and opens
 * a fresh connection for each statement, so the methods share no state and can run in any order.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Common;
using Common.Model;
using DataAccess;

namespace DataAccess
{
    public class DataForHoDB
    {
        private LoginModel _loginModel { get; set; }
        public DataForHoDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        public void deleteSyncDataForHO()
        {
            try
            {
                DataBase dataBase = new DataBase(_loginModel);
                string strSql;
                // In SQL Server, getdate()-15 subtracts 15 days, so only synced rows created more
                // than 15 days ago with R and T both 0 are removed; unsynced rows are never
                // touched.
                strSql = "Delete from DataForHo where IsSync=1 and CDT<getdate()-15 and R=0 and T=0 ";

                using (System.Data.IDbConnection myconnection = dataBase.GetConnection())
                {
                    dataBase.ExecuteNonQuery(myconnection, System.Data.CommandType.Text, strSql);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public string getLastPendingDataForHO()
        {
            string CDT;
            DataBase dataBase = new DataBase(_loginModel);
            object obj = null;
            try
            {
                string strSql;
                // Ordering by CDT ascending with top 1 picks the earliest unsynced row, not the
                // newest one.
                strSql = "select top 1 CDT from DataForHo where IsSync=0 and R=0 and T=0 order by CDT ";

                using (System.Data.IDbConnection myconnection = dataBase.GetConnection())
                {
                    obj = dataBase.ExecuteScalar(myconnection, System.Data.CommandType.Text, strSql);
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }

            // When no row is pending, the method returns an empty string rather than null, so the
            // result can be tested with string.IsNullOrEmpty.
            if (obj == null || obj == DBNull.Value)
            {
                CDT = string.Empty;
            }
            else
            {
                CDT = obj.ToString();
            }
            return CDT;
        }

        public void deleteSyncDataForBR()
        {
            try
            {
                DataBase dataBase = new DataBase(_loginModel);
                string strSql;
                // Detail rows use a 7-day window on EDt, unlike the 15-day window on CDT used for
                // DataForHo.
                strSql = "Delete from DataForBrDet where IsSync=1 and EDt<getdate()-7 and R=0 and T=0 ";
                using (System.Data.IDbConnection myconnection = dataBase.GetConnection())
                {
                    dataBase.ExecuteNonQuery(myconnection, System.Data.CommandType.Text, strSql);
                }

                // A header row is removed only when none of its detail rows is still unsynced and
                // the header itself is older than 7 days. This statement runs on its own
                // connection with no transaction, so the detail delete above is already applied if
                // this one throws.
                strSql = "Delete from DataForBr where DataForBrId not in" +
                    " (select DataForBrId from DataForBRDet where IsSync=0) and DataForBr.CDT<getdate()-7 and " +
                    " DataForBr.R=0 and DataForBr.T=0";
                using (System.Data.IDbConnection myconnection = dataBase.GetConnection())
                {
                    dataBase.ExecuteNonQuery(myconnection, System.Data.CommandType.Text, strSql);
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

    }
}
