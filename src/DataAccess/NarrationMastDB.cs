/*
 * Saves and reads narration records in NarrationMast through a DataBase helper built from the
 * constructor's LoginModel. Both save paths open a ReadCommitted transaction and reject the row
 * when its NarrationU text is already used by another record at the same LocId. They then prepare,
 * write and HO-update the dataset. post also calls TrackUpdate, while postEntryMode first sets
 * entry-mode flags through Utility and skips tracking. The read methods take an id or a raw filter
 * and return DataSets, with Settings.dbNoLockString placed after each table name.
 */
using System;
using System.Data;
using Common.Model;
using Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace DataAccess
{
    public class NarrationMastDB
    {
        /// <summary>
        /// Login context used for every DataBase instance and by Utility.fillEntryModeFlag.
        /// </summary>
        private LoginModel _loginModel { get; set; }

        public NarrationMastDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes for quoted literals; null stays null.
        /// </summary>
        private static string escapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The duplicate check runs on the same transaction that later writes, and a failed check
        /// throws before prepareDsForUpdation touches the dataset; the catch rethrows, and finally
        /// disposes the transaction whether or not it committed.
        /// </summary>
        public bool post(Common.NarrationMastDS narrationMastDS, EntryEnum entry)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            IDbTransaction tran = null;
            try
            {
                using (IDbConnection conn = myDataBase.GetConnection())
                {
                    //entry is Update even if the user selects Vouchertype as All and Narration already exists in the DB
                    //hence we avoid updating bcoz if entry is Insert then the user wont be allowed to post.
                    tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                    // Only the first NarrationMast row is checked for a duplicate.
                    if (!validateNarrationU(narrationMastDS.Tables["NarrationMast"].Rows[0], entry, tran, myDataBase))
                    {
                        throw new Exception("DUPLICATE NARRATION, VERFIY");
                    }

                    myDataBase.prepareDsForUpdation(narrationMastDS, "NarrationMast", entry);
                    myDataBase.TrackUpdate(narrationMastDS, entry, tran, "NarrationMast", "NarrationMastId");
                    myDataBase.UpdateDataset(narrationMastDS, entry, tran, "NarrationMast", "NarrationMastId");
                    myDataBase.UpdateDataForHO(narrationMastDS, entry, tran, "NarrationMast", "NarrationMastId");
                    tran.Commit();
                }
                return true;
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                // tran stays null only when opening the connection or beginning the transaction
                // failed.
                if (tran != null)
                    tran.Dispose();
            }
        }


        /// <summary>
        /// Follows post except that Utility.fillEntryModeFlag marks the dataset from
        /// billTypeSecurity and the login before any connection is opened, and TrackUpdate is not
        /// called.
        /// </summary>
        public bool postEntryMode(Common.NarrationMastDS narrationMastDS, EntryEnum entry, int billTypeSecurity)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            IDbTransaction tran = null;
            try
            {
                Utility.fillEntryModeFlag(narrationMastDS, billTypeSecurity, _loginModel);

                using (IDbConnection conn = myDataBase.GetConnection())
                {
                    //entry is Update even if the user selects Vouchertype as All and Narration already exists in the DB
                    //hence we avoid updating bcoz if entry is Insert then the user wont be allowed to post.
                    tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                    if (!validateNarrationU(narrationMastDS.Tables["NarrationMast"].Rows[0], entry, tran, myDataBase))
                    {
                        throw new Exception("DUPLICATE NARRATION, VERFIY");
                    }

                    myDataBase.prepareDsForUpdation(narrationMastDS, "NarrationMast", entry);
                    myDataBase.UpdateDataset(narrationMastDS, entry, tran, "NarrationMast", "NarrationMastId");
                    myDataBase.UpdateDataForHO(narrationMastDS, entry, tran, "NarrationMast", "NarrationMastId");
                    tran.Commit();
                }
                return true;
            }
            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                if (tran != null)
                    tran.Dispose();
            }
        }


        /// <summary>
        /// Loads one narration by NarrationMastId into the supplied dataset in place.
        /// </summary>
        public void fillByID(NarrationMastDS narrationMastDS, string narrationMastId)
        {
            DataBase myDataBase = new DataBase(_loginModel);

            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataBase.FillDatasetByID(narrationMastDS, conn, "NarrationMastId", narrationMastId);
            }
        }

        /// <summary>
        /// Fails when NarrationU is non-empty, another record at the same LocId holds it, and this
        /// is an insert or the found id differs; e.g. updating A to text held by B fails, while
        /// keeping A's own text passes, and an empty NarrationU always passes.
        /// </summary>
        private bool validateNarrationU(DataRow myNarrationMastRow, EntryEnum entry,IDbTransaction tran,DataBase dataBase)
        {
            bool validated = true;
            if (myNarrationMastRow["NarrationU"].ToString() != string.Empty)
            {
                string strNarrationMastId = getNarrationMastIdByNarrationU(myNarrationMastRow["NarrationU"].ToString(),tran,dataBase,myNarrationMastRow["LocId"].ToString());
                if (strNarrationMastId != null && strNarrationMastId != string.Empty)
                {
                    if (entry == EntryEnum.Insert)
                    {
                        validated = false;
                    }
                    else if (strNarrationMastId != myNarrationMastRow["NarrationMastID"].ToString())
                    {
                        validated = false;
                    }
                }
            }
            return validated;
        }

        /// <summary>
        /// Looks up the id on the caller's transaction by exact NarrationU, passed through
        /// Utility.CleanString, and a quote-escaped LocId; only R is filtered, so records with any
        /// T value count.
        /// </summary>
        private string getNarrationMastIdByNarrationU(string narrationU,IDbTransaction tran, DataBase dataBase, string locID)
        {
            string condiString = "SELECT NarrationMastID " +
                                    "FROM NarrationMast " + Settings.dbNoLockString +
                                        " WHERE R = 0 AND NarrationU ='" + Utility.CleanString(narrationU) + "' AND LocId ='" + escapeSqlText(locID) + "'";

            return (string)dataBase.ExecuteScalar(tran, CommandType.Text, condiString);
        }

        /// <summary>
        /// Returns every column of the record with R=0 and the given id, whatever its T value.
        /// </summary>
        public DataSet getentityproperty(string narrationMastId)
        {
            string cmdText = "SELECT NarrationMast.* " +
                                "FROM NarrationMast " + Settings.dbNoLockString +
                                    " WHERE NarrationMast.R = 0 AND NarrationMast.NarrationMastId='" + escapeSqlText(narrationMastId) + "'";

            DataSet myDataSet;
            DataBase myDataBase = new DataBase(_loginModel);

            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }
            return myDataSet;
        }

        /// <summary>
        /// filterCondiString is appended raw after R=0 and must be a complete predicate; the left
        /// join keeps narrations without a matching voucher type, VcTypeId '#ALL' shows as 'ALL',
        /// and rows come highest TNO first.
        /// </summary>
        public DataSet getNarrationMastList(string filterCondiString)
        {
            string cmdText = "SELECT NarrationMast.NarrationMastID, NarrationMast.NarrationU," +
                                "(CASE WHEN NarrationMast.VcTypeId ='#ALL' THEN 'ALL' ELSE VoucherBillTypeGrp.Name end) as VctypeName, NarrationMast.MID, NarrationMast.UN,NarrationMast.T  " +
                            "FROM NarrationMast " + Settings.dbNoLockString +
                            " LEFT OUTER JOIN  VoucherBillTypeGrp " + Settings.dbNoLockString + 
                                " ON NarrationMast.VcTypeId = VoucherBillTypeGrp.VoucherbilltypeId " + 
                                " WHERE NarrationMast.R = 0 AND " + filterCondiString +
                            " ORDER BY NarrationMast.TNO DESC";

            DataSet myDataSet;
            DataBase myDataBase = new DataBase(_loginModel);

            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }

            return myDataSet;

        }

        /// <summary>
        /// Applies R=0, T=0 and the raw filter, which must be a complete predicate, and sorts
        /// alphabetically by NarrationU.
        /// </summary>
        public DataSet getNarration(string filterCondiSting)
        {
            string cmdText = "SELECT NarrationMastID, NarrationU " +
                                "FROM NarrationMast " + Settings.dbNoLockString +
                                    " WHERE R = 0 AND T = 0 AND " + filterCondiSting +
                                    " ORDER BY NarrationU";

            DataSet myDataSet;
            DataBase myDataBase = new DataBase(_loginModel);

            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }

            return myDataSet;
        }
    }
}
