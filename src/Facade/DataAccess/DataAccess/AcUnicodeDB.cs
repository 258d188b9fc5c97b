/*
 * Reads and writes the AcUnicode table through the DataBase helper, creating a new helper and
 * connection from the stored login model on every call. post saves a typed dataset inside one
 * transaction, fillByID loads rows by key into a caller's dataset, and the two list methods run
 * text queries and return a fresh DataSet.
 */
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common.Model;
using Common;
using Common.BLL;

namespace DataAccess
{
    public class AcUnicodeDB
    {
        /// <summary>
        /// Handed to every DataBase created here; it is the only state the class keeps between
        /// calls.
        /// </summary>
        private LoginModel _loginModel { get; set; }
        public AcUnicodeDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside one quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null is returned unchanged and, when concatenated, adds nothing.
        /// </summary>
        private static string escapeQuote(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        public bool post(AcUnicodeDS acunicodeDS, EntryEnum entry)
        {
            DataBase dbOp = new DataBase(_loginModel);
            IDbTransaction trans = null;
            try
            {
                using (IDbConnection conn = dbOp.GetConnection())
                {
                    // All three update calls below receive this transaction, so their writes are
                    // committed together and only if none of them throws first.
                    trans = conn.BeginTransaction(IsolationLevel.ReadCommitted);

                    dbOp.prepareDsForUpdation(acunicodeDS, "AcUnicode", entry);
                    //Track Updates before DB Update
                    dbOp.TrackUpdate(acunicodeDS, entry, trans, "AcUnicode",
                                     "AcUnicodeId");
                    dbOp.UpdateDataset(acunicodeDS, entry, trans, "AcUnicode",
                                       "AcUnicodeId");
                    dbOp.UpdateDataForHO(acunicodeDS, entry, trans, "AcUnicode",
                                       "AcUnicodeId");
               
                    trans.Commit();
                    return true;
                }
            }
            catch (System.Exception objErr)
            {
                throw objErr;
            }
            finally
            {
                if (trans != null)
                {
                    trans.Dispose();
                }
            }
        }

        public void fillByID(AcUnicodeDS acunicodeDS, string acUnicodeID)
        {
            DataBase dbOp = new DataBase(_loginModel);
            using (IDbConnection conn = dbOp.GetConnection())
            {
                dbOp.FillDatasetByID(acunicodeDS, conn, "AcUnicodeId", acUnicodeID);
            }
        }
        public DataSet getAcUnicodeList()
        {
            DataBase dbOp = new DataBase(_loginModel);
            DataSet dsAcUnicodeList;
            // The right join keeps every AcUnicode row with R=0; the acmast.R=0 test sits in the
            // ON clause, so an unmatched or filtered account only leaves Name null instead of
            // removing the row.
            string strQry = " Select AcUnicode.AcUnicodeId, AcMast.Account as Name from Acmast " + Common.Settings.dbNoLockString  +  
            " right join AcUnicode on AcUnicode.acmastid=AcMast.acmastid and acmast.R=0 where AcUnicode.R=0 ";
            using (IDbConnection conn = dbOp.GetConnection())
            {
                dsAcUnicodeList = dbOp.ExecuteDataset(conn, CommandType.Text, strQry);
                return dsAcUnicodeList;
            }
        }
        public DataSet getAccountListByLang(string strLang)
        {
            DataBase dbOp = new DataBase(_loginModel);
            DataSet dsAcUnicodeList;
            string strQry = " Select AcUnicode.* from AcUnicode " + Common.Settings.dbNoLockString + " where AcUnicode.R=0 and AcUnicode.T=0 and Lang='"+escapeQuote(strLang)+"'";
            using (IDbConnection conn = dbOp.GetConnection())
            {
                dsAcUnicodeList = dbOp.ExecuteDataset(conn, CommandType.Text, strQry);
                return dsAcUnicodeList;
            }
        }
    }
}
