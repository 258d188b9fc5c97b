/*
 * Loads, checks, lists and saves Form rows through DataBase. On save, new entries get a fresh
 * transaction number on each Form row that is not deleted. The dataset is then prepared, and the
 * update is tracked, written and copied to HO on one ReadCommitted transaction, which is committed
 * only after all three steps succeed. Any failure is rethrown as a DALException that carries the
 * dataset.
 */
using System;
using System.Data;


namespace DataAccess
{
    public class FormDB
    {
        private Common.Model.LoginModel _loginModel { get; set; }

        public FormDB(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;
        }
  
        public void fillByID(DataSet ds, string formId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                dataBase.FillDatasetByID(ds, dbConnection, "FormId", formId);
            }
        }

        public bool post(Common.FormDS formDS, Common.EntryEnum entry)
        {
            try
            {
                DataBase dataBase = new DataBase(_loginModel);
                // A new transaction number is assigned for every entry type except Modify, before
                // prepareDsForUpdation runs.
                if (entry != Common.EntryEnum.Modify) replanceTranNo(formDS);
                dataBase.prepareDsForUpdation(formDS, "Form", entry);
                using (IDbConnection dbConnection = dataBase.GetConnection())
                {
                    IDbTransaction tran = dbConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                    dataBase.TrackUpdate(formDS, entry, tran, "Form", "FormId");
                    dataBase.UpdateDataset(formDS, entry, tran, "Form", "FormId");
                    dataBase.UpdateDataForHO(formDS, entry, tran, "Form", "FormId");                    
                    tran.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new Common.DALException("Updataion failure", ex, formDS);
            }
        }

        /// <summary>
        /// Takes one number from TranDB and writes it into TNO on every Form row. Deleted rows are
        /// skipped because writing to a deleted DataRow throws.
        /// </summary>
        private void replanceTranNo(DataSet ds)
        {
            string strTNo = string.Empty;
            strTNo = TranDB.getTranNo(_loginModel);
            foreach (DataRow dr in ds.Tables["Form"].Rows)
            {
                if (dr.RowState != DataRowState.Deleted)
                {
                    dr["TNO"] = strTNo;
                }
            }
        }

        public string getFormIDIsExist(string formId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // A null formId is treated as an empty string, and single quotes are doubled. The
            // scalar is the first column, FormId, or nothing when the form does not exist.
            string strSql = "SELECT FormId,Remark FROM Form where Form.R=0 and Form.T=0 and Form.FormId='" + (formId ?? string.Empty).Replace("'", "''") + "'";

            string strFormID = string.Empty;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                object temp = dataBase.ExecuteScalar(dbConnection, CommandType.Text, strSql);
                if (temp != null && temp != DBNull.Value)
                {
                    // Returns the stored FormId, or an empty string when no row was found.
                    strFormID = (string)temp;
                }
            }
            return strFormID;
        }

        public DataSet getByCondi(string condi)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // FormID is returned twice, the second time as FormName. condi is appended after AND
            // unchanged.
            string strSql = "SELECT FormID,FormID as FormName,Remark "
                + " FROM Form where Form.R=0 and Form.T=0 and " + condi;
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                return dataBase.ExecuteDataset(dbConnection, CommandType.Text, strSql);
            }
        }
    }
}
