/*
 * Saves support-log entries. The SupportLog table is prepared, then new entries are written to the
 * main table and passed to UpdateDataForHO in one ReadCommitted transaction.
 */
using System;
using System.Data;
using Common;
using Common.Model;

namespace DataAccess
{
    public class SupportLogDB
    {

        private LoginModel _loginModel { get; set; }

        public SupportLogDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Only EntryEnum.NEW writes anything. For any other value the dataset is still prepared,
        /// no transaction is committed, and true is returned. Failures are wrapped in a
        /// DALException that carries the dataset.
        /// </summary>
        public bool post(SupportLogDS supportLogDS, EntryEnum entry)
        {
            DataBase db = new DataBase(_loginModel);

            IDbTransaction trans = null;
            try
            {

                db.prepareDsForUpdation(supportLogDS, "SupportLog", entry);

                using (IDbConnection conn = db.GetConnection())
                {
                    trans = conn.BeginTransaction(IsolationLevel.ReadCommitted);

                    if (entry == EntryEnum.NEW)
                    {
                        db.UpdateDataset(supportLogDS, entry, trans, "SupportLog", "SupportLogId");
                        db.UpdateDataForHO(supportLogDS, entry, trans, "SupportLog", "SupportLogId");
                        trans.Commit();
                    }
                }

                return true;

            }
            catch (Exception err)
            {

                throw new DALException("Updataion failure", err, supportLogDS);
            }
            finally
            {
              // trans is null when the failure happened before BeginTransaction.
              if (trans != null)
              {
                  trans.Dispose();
              }
            }
        }
       
    }
}
