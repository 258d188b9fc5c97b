/*
 * Saves and reads ConfigCategory rows through the DataBase helper built from the stored login
 * model. Before any connection is opened, post gives a newly added row a transaction number from
 * TranDB. It then prepares the dataset and runs tracking, the dataset update and the head-office
 * update in one ReadCommitted transaction, committing after all three. The list queries return
 * only ConfigCategoryId and Name for rows with R = 0 and Type = 2.
 */
using System;
using System.Data;
using Common;
using Common.Model;

namespace DataAccess
{
    public class ConfigCatDB
    {
        private LoginModel _loginModel { get; set; }
        public ConfigCatDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        private static string EscapeSql(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        public bool post(ConfigCategoryDS ds, EntryEnum entry)
        {
            DataBase dObj = new DataBase(_loginModel);
            IDbTransaction transaction = null;

            try
            {
                // Only Add gets a fresh number; an edit keeps the TNo already on the row.
                if (entry == EntryEnum.Add)
                {
                    this.replanceTranNo(ds);
                }
                using (IDbConnection myConnection = dObj.GetConnection())
                {
                    // Preparation runs on the open connection before the transaction begins, so it
                    // is not part of what Commit covers.
                    dObj.prepareDsForUpdation(ds, "ConfigCategory", entry);

                    transaction = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);

                    dObj.TrackUpdate(ds, entry, transaction, "ConfigCategory", "ConfigCategoryId");
                    dObj.UpdateDataset(ds, entry, transaction, "ConfigCategory", "ConfigCategoryId");
                    dObj.UpdateDataForHO(ds, entry, transaction, "ConfigCategory", "ConfigCategoryId");

                    transaction.Commit();
                }
                return true;
            }
            catch (Exception exp)
            {
                // Failures are rewrapped as DALException with the inner exception and the dataset,
                // tagged [Updatefailure]; the finally block below releases the transaction either
                // way.
                throw new DALException(exp.Message + " [Updatefailure]", exp, ds);
            }
            finally
            {
                if (transaction != null)
                    transaction.Dispose();
            }
        }

        public void fillByID(ConfigCategoryDS ds, string configCategoryId)
        {

            DataBase dObj = new DataBase(_loginModel);
            using (IDbConnection myConnection = dObj.GetConnection())
            {
                dObj.FillDatasetByID(ds, myConnection, "ConfigCategoryId", configCategoryId);
            }
        }

        /// <summary>
        /// Overwrites TNo on the first ConfigCategory row only, so other rows keep theirs, and an
        /// empty table throws on Rows[0].
        /// </summary>
        private void replanceTranNo(ConfigCategoryDS ds)
        {
            string newTranNo = string.Empty;
            newTranNo = TranDB.getTranNo(_loginModel);
            DataRow dr = ds.Tables["ConfigCategory"].Rows[0];
            dr["TNo"] = newTranNo;
        }

        /// <summary>
        /// Defaults T to 0.
        /// </summary>
        public DataSet getByParentID(string parentID)
        {
            return getByParentID(parentID, 0);
        }

        public DataSet getByParentID(string parentID, int T)
        {
            DataBase dObj = new DataBase(_loginModel);
            string strsql =
                    " SELECT ConfigCategory.ConfigCategoryId,"
                                + "ConfigCategory.Name" +
                    " from ConfigCategory" +
                    " WHERE ConfigCategory.R=0" +
                               " and ConfigCategory.T=" + T +
                               " AND ConfigCategory.Type = 2" +
                               " AND ConfigCategory.ParentId ='" + EscapeSql(parentID) + "'";

            DataSet ds;
            using (IDbConnection myConnection = dObj.GetConnection())
            {
                ds = dObj.ExecuteDataset(myConnection, CommandType.Text, strsql);
            }
            return ds;
        }
        /// <summary>
        /// condition is appended as raw SQL with no T filter, so the caller's predicate decides
        /// which T values appear.
        /// </summary>
        public DataSet getListByCondi(string condition)
        {
            DataBase dObj = new DataBase(_loginModel);
            string strsql =
                    " SELECT ConfigCategory.ConfigCategoryId,"
                                + "ConfigCategory.Name" +
                    " from ConfigCategory" +
                    " WHERE ConfigCategory.R=0" +
                               " AND ConfigCategory.Type = 2" +
                               " AND " + condition;

            DataSet ds;
            using (IDbConnection myConnection = dObj.GetConnection())
            {
                ds = dObj.ExecuteDataset(myConnection, CommandType.Text, strsql);
            }
            return ds;
        }
    }
}
