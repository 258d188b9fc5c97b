/*
 * Saves branch sub accounts held in SubAccountDS and lists branch sub accounts, banks and bank
 * branches. post numbers a new Acmast row through NomastDB, rejects duplicate numbers, links and
 * tracks the dataset, and writes AcMast inside one ReadCommitted transaction. The list methods
 * append caller-supplied filter text to fixed SELECTs and return DataSets from fresh connections.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Common;
using Common.Model;

namespace DataAccess
{
    public class BranchAcDB
    {
        /// <summary>
        /// Login context handed to every DataBase, AccountDB and NomastDB created here.
        /// </summary>
        Common.Model.LoginModel _loginModel { get; set; }
        public BranchAcDB(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;
        }
        /// <summary>
        /// Returns true after commit. A duplicate number or any other failure propagates as an
        /// exception, and the transaction is disposed uncommitted. Only row 0 of Acmast and AcExtra
        /// is used.
        /// </summary>
        public bool post(SubAccountDS subAccountDS, EntryEnum entry)
        {
            DataBase dataBase = new DataBase(_loginModel);
            IDbTransaction trans = null;
            try
            {
                AccountDB accountDB = new AccountDB(_loginModel);
                NomastDB nomastDB = new NomastDB(_loginModel);
                DataRow acmastRow = subAccountDS.Tables["Acmast"].Rows[0];
                using (IDbConnection conn = dataBase.GetConnection())
                {
                    trans = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                    if (entry == EntryEnum.New)
                    {
                        // New rows get their number first and then an id derived from that number
                        // and AcParentId. This happens before the duplicate check, so the check
                        // sees the final id.
                        Number nomastNumber = nomastDB.createNewAccountNumber(acmastRow, trans, dataBase);
                        acmastRow["AcmastId"] = nomastDB.getIdForSubAccount(nomastNumber, subAccountDS.Tables["Acmast"].Rows[0]["AcParentId"].ToString());
                    }
                    if (nomastDB.validateDuplicateAccountNumber(acmastRow, entry, trans, dataBase) == false)
                    {
                        throw new Exception("DUPLICATE NUMBER");
                    }

                    Utility.FillLink(subAccountDS, "Acmast", "AcmastId", dataBase.GetEntrydt(), _loginModel);

                    // AcExtra is tied to the account through AcSubBaseId. This must follow id
                    // assignment, or new entries would copy an empty id.
                    subAccountDS.Tables["AcExtra"].Rows[0]["AcSubBaseId"] = acmastRow["AcmastId"];
                    dataBase.prepareDsForUpdation(subAccountDS, "Acmast", entry);
                    dataBase.TrackUpdate(subAccountDS, entry, trans, "Acmast", "AcMastId");
                    // AcMast is written through UpdateDataset and then UpdateDataForHO, in the
                    // same transaction.
                    dataBase.UpdateDataset(subAccountDS, entry, trans, "AcMast", "AcMastId");
                    dataBase.UpdateDataForHO(subAccountDS, entry, trans, "AcMast", "AcMastId");


                    trans.Commit();
                    return true;
                }
            }
            catch (Exception ex1)
            {
                throw ex1;
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
            }
        }

        public void fillByID(SubAccountDS subAccountDS, string acMastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                dataBase.FillDatasetByID(subAccountDS, conn, "AcMastId", acMastID);
            }
        }

        /// <summary>
        /// filterConditions is inserted as raw SQL after AND, so it must be a complete boolean
        /// expression. Only rows with AcActId '#BRDIV' are returned, ordered by PFIX, VCNO and
        /// SFIX.
        /// </summary>
        public DataSet getBranchSubAcList(string filterConditions)
        {
            string queryString = "SELECT AcMastId, Account, AcParentId, Vcno, Name " +
                                " FROM AcSub " + Settings.dbNoLockString + " " +
                                " WHERE AcActId = '#BRDIV' AND " +
                                                       filterConditions +
                                                       " ORDER BY PFIX,VCNO,SFIX";
            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, queryString);
            }
            return ds;
        }

        /// <summary>
        /// The caller supplies the entire WHERE clause. An empty filter leaves "WHERE ORDER BY",
        /// which the server rejects.
        /// </summary>
        public DataSet getBranchSubAccounts(string filterCondition)
        {
            string queryString = "SELECT AcMastId,LocId,AcParentId,HomeLocId As BranchLocId "+
                                " FROM AcSub " + Settings.dbNoLockString + " " +
                                " WHERE " + filterCondition + " ORDER BY Pfix,Vcno,Sfix";

            DataSet ds;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, queryString);
            }
            return ds;
        }

        /// <summary>
        /// Lists OrgMast rows with R=0 and T=0 by name.
        /// </summary>
        public DataSet getBankList()
        {
            DataBase dataBase = new DataBase(_loginModel);
            string cmdString = "SELECT OrgMastId,OrgName,OrgCode FROM OrgMast " + Settings.dbNoLockString + " " +
                               " WHERE (R = 0)   and (t =0 ) order by Orgname";

            DataSet ds;
            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, cmdString);
            }
            return ds;
        }

        /// <summary>
        /// filterCondiString is appended raw after the R and T filters, so it must be a complete
        /// boolean expression.
        /// </summary>
        public DataSet getBankBranchListByCondi(string filterCondiString)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string cmdString = "SELECT OrgBrMastId,BrName,BrCode FROM OrgbrMast " + Settings.dbNoLockString + " " +
                               " WHERE OrgbrMast.R=0 AND OrgbrMast.T=0  AND "+filterCondiString+""+
                               " ORDER BY BrName";
            DataSet ds;
            using (IDbConnection conn = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(conn, CommandType.Text, cmdString);
            }
            return ds;
        }
    }
}
