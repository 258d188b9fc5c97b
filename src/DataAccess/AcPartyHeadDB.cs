/*
 * Saves and reads AcPartyHead rows. post opens a connection and a read-committed transaction. It
 * then refuses the save if any row's AcPartyHdPfix already belongs to a different AcPartyHeadId.
 * Otherwise it writes the rows through UpdateDataset and UpdateDataForHO and commits. The prefix
 * lookups run on the same transaction as the writes that follow them. fill and
 * getByAcPartyHdPropertyList are independent reads, and each opens and disposes its own
 * connection.
 */
using System;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Linq;
using Common;
using Common.Model;
using VPN.Entity;
namespace DataAccess
{
    public class AcPartyHeadDB
    {
        private LoginModel _loginModel { get; set; }

        public AcPartyHeadDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, so AB'C becomes AB''C. Null
        /// stays null.
        /// </summary>
        private static string sqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// To Post The AccPartyHeadDs
        /// </summary>
        public bool post(DataSet ds, EntryEnum entry)
        {
            DataBase dataBase = new DataBase(_loginModel);
            IDbTransaction tran = null;
            try
            {
                // The flag is added only when it is missing, because adding a key that already
                // exists to ExtendedProperties throws.
                if (!ds.ExtendedProperties.Contains("PrepareDSForUpdation"))
                    ds.ExtendedProperties.Add("PrepareDSForUpdation", true);

                using (IDbConnection myConnection = dataBase.GetConnection())
                {
                    tran = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);

                    // The duplicate check runs before any write. A clash throws before
                    // UpdateDataset, so nothing in this transaction is committed.
                    if (!validateDuplicateAcPartyHdPfix(ds, tran, dataBase))
                        throw new Exception("DUPLICATE SEARCHPFIX");
                    dataBase.UpdateDataset(ds, entry, tran, "AcPartyHead", "AcPartyHeadId");
                    dataBase.UpdateDataForHO(ds, entry, tran, "AcPartyHead", "AcPartyHeadId");
                    // Commit is reached only after both the local update and the HO update return
                    // without throwing.
                    tran.Commit();
                    return true;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // The transaction is disposed on every path. If an exception occurs before Commit,
                // the transaction is disposed without being committed.
                if (tran != null)
                    tran.Dispose();

            }
        }

        /// <summary>
        /// To Validate Duplicate AccPartyHeadPfix
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="tran"></param>
        /// <param name="dataBase"></param>
        /// <returns></returns>
        private bool validateDuplicateAcPartyHdPfix(DataSet ds, IDbTransaction tran, DataBase dataBase)
        {
            // Only the first table of the DataSet is checked, and rows with an empty prefix are
            // skipped. If the prefix maps to the row's own id, that is the row's saved copy and
            // passes. For example, a row with id 5 and prefix AB passes when AB maps to nothing or
            // to 5, and fails when AB maps to 7. The loop stops at the first clash.
            bool isUnique = true;
            string acPartyHeadId;

            foreach (DataRow dRow in ds.Tables[0].Rows)
            {
                if (dRow["AcPartyHdPfix"].ToString() != String.Empty)
                {
                    acPartyHeadId = getAcPartyHeadIdByAcPartyHdPfix(dRow["AcPartyHdPfix"].ToString(), tran, dataBase);

                    if (acPartyHeadId != string.Empty)
                    {
                        if (acPartyHeadId != dRow["AcPartyHeadId"].ToString())
                        {
                            isUnique = false; break;
                        }
                    }
                }

            }
            return isUnique;

        }



        /// <summary>
        /// To Get AccPartyHead Id By AccPartyHdPfix
        /// </summary>
        /// <param name="acPartyHdPfix"></param>
        /// <param name="tran"></param>
        /// <param name="dataBase"></param>
        /// <returns></returns>
        private string getAcPartyHeadIdByAcPartyHdPfix(string acPartyHdPfix, IDbTransaction tran, DataBase dataBase)
        {
            object result;
            string strSql;                 //NoTag
            // This lookup has no R or T filter, so a row with any R or T value still counts as
            // holding the prefix.
            strSql = "SELECT AcPartyHeadId from AcPartyHead " + Common.Settings.dbNoLockString + " where AcPartyHead.AcPartyHdPfix ='" + sqlValue(acPartyHdPfix) + "'";
            result = dataBase.ExecuteScalar(tran, CommandType.Text, strSql);
            // A null result becomes an empty string, which validateDuplicateAcPartyHdPfix reads as
            // "prefix not in use".
            return result == null ? string.Empty : result.ToString();

        }


        /// <summary>
        /// To fill The Ac Party Head Ds
        /// </summary>
        /// <param name="ds"></param>
        public void fill(DataSet ds)
        {
            string strSql;             //NoTag
            // Loads every column of rows with R = 0 and T = 0 into the AcPartyHead table of the
            // DataSet the caller supplies.
            strSql = "SELECT * FROM AcPartyHead WHERE R = 0 AND T = 0";
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                dataBase.FillDataset(myConnection, CommandType.Text, strSql, ds, new string[] { "AcPartyHead" });
            }
        }

        /// <summary>
        /// To Get The Property Ds By AccPartyHdPfix
        /// </summary>
        /// <param name="acPartyHdPfix"></param>
        /// <returns></returns>
        public DataSet getByAcPartyHdPropertyList(string acPartyHdPfix)
        {
            string strSql;                   //NoTag

            // Returns a new DataSet with the full AcPartyHead rows that carry this prefix and have
            // R = 0 and T = 0.
            strSql = "SELECT AcPartyHead.* FROM AcPartyHead " + Common.Settings.dbNoLockString + " WHERE AcPartyHdPfix ='" + sqlValue(acPartyHdPfix) + "' AND R = 0 AND T= 0";
            DataSet dsResult;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                dsResult = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
            return dsResult;
        }
    }
}
