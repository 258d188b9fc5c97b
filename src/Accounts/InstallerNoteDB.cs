/*
 * Reads and saves InstallerNote rows. post writes a typed InstallerNoteDS through the DataBase
 * helper inside one ReadCommitted transaction. The read methods list the notes, select a note by
 * its id, or fetch the id of the note with the latest CDT. Each call builds its own DataBase from
 * the stored LoginModel and opens its own connection.
 */
using System;
using System.Data;
using System.Management.Instrumentation;
using Common;
using Common.Model;


namespace DataAccess
{
    public class InstallerNoteDB
    {
         private LoginModel _loginModel { get; set; }
         public InstallerNoteDB(LoginModel loginModel)
             : base()
        {
            _loginModel = loginModel;
        }

        public bool post(InstallerNoteDS ds, EntryEnum entry)
        {
            DataBase db = new DataBase(_loginModel);
            IDbTransaction tran = null;

            try
            {
                // Runs before any connection is opened, so it changes ds even if opening the
                // connection later fails. Any exception it throws is wrapped by the catch below.
                db.prepareDsForUpdationWithoutEDT(ds);

                using (IDbConnection cn = db.GetConnection())
                {
                    // The transaction belongs to the connection in this using block, so Commit has
                    // to run before that connection is disposed. If updateDataSetDirect throws,
                    // Commit is skipped and the finally block only disposes the transaction.
                    tran = cn.BeginTransaction(IsolationLevel.ReadCommitted);

                    db.updateDataSetDirect(ds, entry, tran);
                    tran.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether from preparation, the update or the commit, is rethrown as
                // a DALException. It carries the original exception and the dataset, and "
                // [Updatefailure]" is appended to the message.
                throw new DALException(ex.Message + " [Updatefailure]", ex, ds);
            }
            finally
            {
                // tran is still null when the failure happened before BeginTransaction, which is
                // why this check is needed.
                if (tran != null)
                {
                    tran.Dispose();
                }
            }
        }


        public DataSet getInstallerNoteList()
        {
            DataBase db = new DataBase(_loginModel);
            string sql = "SELECT InstallerNoteId, ModuleId, DevDesc from InstallerNote ";

            DataSet ds;
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, sql);
            }
            return ds;

        }

        /// <summary>
        /// Fills the caller's dataset under the table name InstallerNote. fillDsByID and
        /// getEntityProperty run the same kind of query but return a new DataSet instead.
        /// </summary>
        public void fillByID( InstallerNoteDS installerNoteDS, string installerNoteId)
        {
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection cn = db.GetConnection())
            {
            string sql = "select * from InstallerNote where InstallerNoteId='" + (installerNoteId ?? string.Empty).Replace("'", "''") + "'";
            db.FillDataset(cn, CommandType.Text, sql,installerNoteDS,new string[]{"InstallerNote"});
            }
        }

        public DataSet fillDsByID(string installerNoteId)
        {
            DataBase db = new DataBase(_loginModel);
            string sql = "SELECT * from InstallerNote where InstallerNoteId='" + (installerNoteId ?? string.Empty).Replace("'", "''") + "'";
            DataSet ds;
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, sql);
            }
            return ds;
            
        }
        public string getLastInstallerNoteId( )
        {
            // top 1 combined with order by CDT desc selects the row with the latest CDT; when
            // several rows share that value, the database decides which one is returned.
            string sql = ""
            + "SELECT top 1 InstallerNoteId From InstallerNote  " + Settings.dbNoLockString + " order by CDT desc";
            Object objAccId = null;

            DataBase db = new DataBase(_loginModel);
            using (IDbConnection cn = db.GetConnection())
            {
                objAccId = db.ExecuteScalar(cn, CommandType.Text, sql);
                // An empty table makes ExecuteScalar return null, and a NULL id returns DBNull;
                // both cases produce an empty string.
                if (objAccId == null || objAccId == System.DBNull.Value)
                {
                    return string.Empty;
                }
            }
            return objAccId.ToString();
        }

        public DataSet getEntityProperty(string strInstallerNoteId)
        {
            DataBase db = new DataBase(_loginModel);
            string sql = "SELECT * FROM InstallerNote WHERE InstallerNote.InstallerNoteId='" + (strInstallerNoteId ?? string.Empty).Replace("'", "''") + "'";

            DataSet ds;
            using (IDbConnection cn = db.GetConnection())
            {
                ds = db.ExecuteDataset(cn, CommandType.Text, sql);
            }
            return ds;

        }
        

    }
}
