/*
 * Reads and writes provision transactions through the shared DataBase helper, with NomastDB
 * supplying transaction numbering and duplicate checks. Both posting methods read VcTypeId from
 * the first ProvTrMast row to choose the fact table: "#403" selects BillMast, anything else
 * ProvTrMast. They then prepare the dataset, open a connection, start a ReadCommitted transaction,
 * run the write steps in a fixed order and commit. Any failure inside the try is rethrown as a
 * DALException that carries the dataset. Each read method builds a fresh DataBase, opens a
 * connection in a using block, runs one text query and returns the resulting DataSet. Condition
 * parameters are pasted into the SQL unchanged, so callers must pass a complete predicate.
 */
using System;
using System.Data;
using Common;
using System.Data.Common;
using System.Data.SqlClient;
using System.ServiceModel;

namespace DataAccess
{
    public class ProvTranDB
    {
        /// <summary>
        /// Set once by the constructor and passed to every DataBase and NomastDB this class
        /// creates.
        /// </summary>
        Common.Model.LoginModel _loginModel { get; set; }
        public ProvTranDB(Common.Model.LoginModel loginModel)
        {
            
            _loginModel = loginModel;
        } 

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal, for example O'Neil
        /// becomes O''Neil. A null input returns null, and concatenating null yields an empty
        /// string, so the query compares against ''.
        /// </summary>
        private static string escapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region post
        /// <summary>
        /// This Method is used to post the transaction
        /// </summary>
        /// <param name="ds">
        /// dataset provision to be posted.
        /// </param>
        /// <param name="entry">
        /// EntryEnum to hold new or modified.
        /// </param>
        /// <returns>
        /// provision Dataset by returns a boolean value
        /// </returns>
        public bool post(ProvTrDS provTrDS, EntryEnum entry)
        {
            // This read is outside the try block, so an empty ProvTrMast table or a missing column
            // throws directly instead of being wrapped in a DALException.
            string strVctype = provTrDS.Tables["ProvTrMast"].Rows[0]["VcTypeId"].ToString();
            string strFactTableName = "ProvTrMast";
            string strFactTableField = "ProvTrMastId";

            // Only the exact value "#403" switches both the table and its key field. The chosen
            // table must exist in the dataset because its first row is read below.
            if (strVctype == "#403")
            {
                strFactTableName = "BillMast";
                strFactTableField = "BillMastId";
            }

            try
            {
                DataBase myData = new DataBase(_loginModel);
                NomastDB myNomastDB = new NomastDB(_loginModel);
                // Runs before any connection is opened, so the dataset is ready before the
                // transaction starts.
                myData.prepareDsForUpdation(provTrDS, strFactTableName, entry);
                using (IDbConnection con = myData.GetConnection())
                {
                    // The same transaction object is passed to every DataBase and NomastDB call
                    // below, so all their writes commit or fail together.
                    IDbTransaction tran = con.BeginTransaction(IsolationLevel.ReadCommitted);
                    // Steps run in this order: tracking, numbering for new entries, the duplicate
                    // check, the dataset update, the HO update, and then the commit. The duplicate
                    // check reads the same row dr after any new number has been written into it.
                    myData.TrackUpdate(provTrDS, entry, tran, strFactTableName, strFactTableField);
                    // dr is the first row of the chosen fact table. Numbering and the duplicate
                    // check both work on this row only.
                    DataRow dr = provTrDS.Tables[strFactTableName].Rows[0];
                    if (entry == EntryEnum.New)
                    {
                        // A number is generated only for new entries, using the "BillNO" and "Dt"
                        // columns of dr. Modified entries keep the number they already have. If
                        // the duplicate check fails, the thrown exception is caught and wrapped
                        // below, so Commit is never reached.
                        myNomastDB.createNewTransactionNumber(dr, "BillNO", "Dt", tran, myData);
                        
                    }
                    //validate duplicate
                    if (!myNomastDB.validateDuplicateTransactionManualNumber(dr, provTrDS.Tables[strFactTableName],
                        "BillNo", "Dt", tran, myData))
                        throw new Exception("Duplicate Number");
                    
                    // Both updates run inside the open transaction. An exception here leaves it
                    // uncommitted and surfaces as a DALException.
                    myData.UpdateDataset(provTrDS, entry, tran, strFactTableName, strFactTableField);
                    myData.UpdateDataForHO(provTrDS, entry, tran, strFactTableName, strFactTableField);
                    tran.Commit();
                    // Success is reported only by returning true. Every failure arrives as an
                    // exception, so this method never returns false.
                    return true;
                }
            }
            catch (Exception ex)
            { throw new DALException("Updataion failure", ex, provTrDS); }
        }
        #endregion post

        #region postEntryMode
        /// <summary>
        /// This Method is used to post the transaction for entrymode
        /// </summary>
        /// <param name="ds">
        /// provision Dataset to be posted.
        /// </param>
        /// <param name="entry">
        /// EntryEnum to hold new or modified.
        /// </param>
        /// <returns>
        /// provision Dataset by returns a boolean value
        /// </returns>
        public bool postEntryMode(ProvTrDS provTrDS, EntryEnum entry,int billTypeSecurity)
        {
            // Uses the same "#403" rule as post, but only the table name is chosen. The key field
            // is built later as the table name plus "Id", for example BillMast becomes BillMastId.
            string strVctype = provTrDS.Tables["ProvTrMast"].Rows[0]["VcTypeId"].ToString();
            string strFactTableName = "ProvTrMast";

            if (strVctype == "#403")
            {
                strFactTableName = "BillMast";
            }

            // Declared outside the try block so that the finally block can dispose it.
            IDbTransaction tran = null;
            try
            {
                // Sets the entry-mode flags from billTypeSecurity before the dataset is prepared.
                // Because it runs inside the try, its failures are wrapped as well.
                Utility.fillEntryModeFlag(provTrDS, billTypeSecurity,_loginModel);
                DataBase myData = new DataBase(_loginModel);
                myData.prepareDsForUpdation(provTrDS, strFactTableName, entry);
                using (IDbConnection con = myData.GetConnection())
                {
                    tran = con.BeginTransaction(IsolationLevel.ReadCommitted);
                    NomastDB myNomastDB = new NomastDB(_loginModel);
                    // Unlike post, a number is requested whatever the entry value is, using the
                    // lowercase "dt" column. No TrackUpdate or duplicate check runs on this path.
                    myNomastDB.createNewTransactionNumber(provTrDS.Tables[strFactTableName].Rows[0],"BillNO", "dt", tran, myData);
                    // Uses the UpdateDataset overload that takes no table or key names, while the
                    // HO update below receives them explicitly.
                    myData.UpdateDataset(provTrDS, entry, tran);
                    myData.UpdateDataForHO(provTrDS, entry, tran, strFactTableName, strFactTableName + "Id");
                    tran.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            { throw new DALException("Updataion failure", ex, provTrDS); }
            finally
            {
                // Disposes the transaction whether it committed or an exception occurred.
                if (tran != null)
                    tran.Dispose();
            }
        }
        #endregion postEntryMode

        #region fillByID
        /// <summary>
        /// This Method is used to fill the specific ProvTran Record
        /// </summary>
        /// <param name="provTrDS">
        /// Holds the table provTrDS
        /// </Param>
        /// <param name="provTranId">
        /// Holds the Primary Key.
        /// </param>
        /// <returns>
        /// Void
        /// </returns>
        public void fillByID(ProvTrDS provTrDS, string ProvTrMastId)
        {

            // Loads the record keyed on the fixed column ProvTrMastId.
            DataBase myData = new DataBase(_loginModel);
            //Fills Record 
            using (IDbConnection con = myData.GetConnection())
                myData.FillDatasetByID(provTrDS, con, "ProvTrMastId", ProvTrMastId);
        }
        /// <summary>
        /// This Method is used to fill the specific ProvTran Record
        /// </summary>
        /// <param name="provTrDS">
        /// Holds the table provTrDS
        /// </Param>
        /// <param name="provTranId">
        /// Holds the Primary Key.
        /// <param name="strFactTableField">
        /// Holds Table field
        /// <returns>
        /// Void
        /// </returns>
        public void fillByID(ProvTrDS provTrDS, string ProvTrMastId,string strFactTableField)
        {

            // Lets the caller name the key column, such as BillMastId, while the value parameter
            // is still called ProvTrMastId.
            DataBase myData = new DataBase(_loginModel);
            //Fills Record 
            using (IDbConnection con = myData.GetConnection())
                myData.FillDatasetByID(provTrDS, con, strFactTableField, ProvTrMastId);
        } 
        #endregion fillByID

        #region "getentityproperty(Function)"
        /// <summary>
        /// This Method is used to fill the get entity property
        /// </summary>
        /// <param name="displayId">
        /// string value to hold the displayid
        /// </Param>
        /// <returns>
        /// returns dataset
        /// </returns>
        public DataSet getentityproperty(string displayId)
        {
            DataBase myData = new DataBase(_loginModel);
            // Returns VcTypeId for the ProvTrMast rows with R = 0 whose BillMastID equals
            // displayId. The result table is empty when nothing matches.
            string myQry = "SELECT ProvTrMast.VcTypeId from ProvTrMast WHERE ProvTrMast.R = 0 and ProvTrMast.BillMastID='" + escapeSqlValue(displayId) + "'";
            DataSet ds;
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        #endregion
        
        #region "FillDataSetByCondiString()"
        /// <summary>
        /// This Method is used to fill the specific ProvTran Record
        /// </summary>
        /// <param name="dCondi">
        /// string value to hold the condition
        /// </Param>
        /// <param name="strEntityId">
        /// string value to hold the entity id
        /// </Param>
        /// <returns>
        /// returns dataset
        /// </returns>
        public DataSet getByCondi(string dCondi, string strEntityId)
        {
            string myQry;
            DataBase myData = new DataBase(_loginModel);
            // "#401" lists ProvTrMast headers with T = 0, newest FromDt first. Any other id lists
            // BillMast rows, newest Dt first. The inner join with Narration drops bills that have
            // no Narration row.
            if (strEntityId == "#401")
            //Fills Record 
            {
                myQry = "SELECT ProvTrMast.ProvTrMastId, ProvTrMast.FromDt,ProvTrMast.ToDt " +
              " FROM ProvTrMast  " + Settings.dbNoLockString +
              " WHERE ProvTrMast.R = 0 AND ProvTrMast.T = 0 AND " + dCondi + " ORDER BY ProvTrMast.FromDt DESC ";
            }
            else
            {
                myQry = "SELECT BillMast.BillMastId, BillMast.Dt, Narration.Narration" +
                " FROM BillMast  " + Settings.dbNoLockString +
                " inner join Narration on BillMast.BillMastId = Narration.BillMastId" +
                " WHERE BillMast.R = 0 AND " + dCondi + " ORDER BY BillMast.Dt DESC ";
            }
            DataSet ds;
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        /// <summary>
        /// Returns every ProvTrDet column for detail rows with R = 0 whose master has R = 0 and T =
        /// 0, further narrowed by dCondi. No ordering is applied.
        /// </summary>
        public DataSet getByCondi(string dCondi)
        {
            string myQry;
            DataBase myData = new DataBase(_loginModel);
                myQry = "SELECT ProvTrDet.*" +
              " FROM ProvTrDet " + Settings.dbNoLockString + " inner join " +
              " ProvTrMast on ProvTrMast.ProvTrMastId=ProvTrDet.ProvTrMastId " +
              " WHERE ProvTrMast.R = 0 AND ProvTrMast.T = 0 AND ProvTrDet.R = 0 AND " + dCondi ;
            DataSet ds;
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        #endregion

        #region ProvisionListing
        public DataSet getProvisionMastList(string condi)
        {
            DataBase myData = new DataBase(_loginModel);
            // Unlike getByCondi, no lock hint is added and no ORDER BY is applied, so row order is
            // whatever the database returns.
            string myQry = "SELECT ProvTrMast.ProvTrMastId, ProvTrMast.FromDt, ProvTrMast.ToDt, ProvTrMast.TNo " +
               "FROM ProvTrMast " +
               " WHERE ProvTrMast.T = 0 and ProvTrMast.R = 0 and " + condi;
            DataSet ds;
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }

        #endregion

        #region "getSubNoValuelistByProvTrMastId"
        /// <summary>
        /// This Method is used to get the accounts of the provision details
        /// </summary>
        /// <param name="provTrMastID">A string value holding the ProvTrMastId.
        /// </param>
        /// <returns> returns on success the dataset has deatails of the transaction 
        /// </returns>
        public DataSet getSubNoValuelistByProvTrMastId(string provTrMastID)
        {
            DataBase myData = new DataBase(_loginModel);
            // UNION ALL stacks two branches for the same master: the balance-sheet account pair
            // and the income/expense account pair. Each detail row can therefore produce up to two
            // rows. In both branches AcHeadId repeats the AcMastId value, and the AcMast join is
            // on the sub-account id.
            string myQry = " SELECT  AcMast.Account, AcMast.Name, ProvTrDet.BalsheetAcMastID as AcMastId, "+
                "ProvTrDet.BalsheetAcMastID as AcHeadId, "+
                " ProvTrDet.BalsheetAcSubID as AcSubId "+
                "FROM AcMast " +
                " INNER JOIN ProvTrDet ON AcMast.AcMastId = ProvTrDet.BalsheetAcSubID " +
                "WHERE Acmast.R = 0 and (ProvTrDet.R = 0 ) " +
                " and ProvTrDet.ProvTrMastId = '" + escapeSqlValue(provTrMastID) + "' "+
                " union all "+
                " SELECT  AcMast.Account, AcMast.Name, ProvTrDet.IncomeExpAcMastID as AcMastId, "+
                "ProvTrDet.IncomeExpAcMastID as AcHeadId, "+
                " ProvTrDet.IncomeExpAcSubID as AcSubId "+
                "FROM AcMast " +
                " INNER JOIN ProvTrDet ON AcMast.AcMastId = ProvTrDet.IncomeExpAcSubID " +
                "WHERE Acmast.R = 0 and (ProvTrDet.R = 0 ) " +
                " and ProvTrDet.ProvTrMastId = '" + escapeSqlValue(provTrMastID) + "'";
            DataSet ds;
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        #endregion "Method : getSubNoValuelistByProvTrMastId()"

        #region"getProvisionPrintData"
        /// <summary>
        /// Gets the provision print data
        /// <param name="orderString">
        /// order of sorting
        /// </param>
        /// <returns>return as DataSet</returns>
        /// </summary>
        public DataSet getProvisionPrintData(string strBillMastID, string orderString)
        {
            DataBase myData = new DataBase(_loginModel);
            // Returns the voucher lines of one bill with R = 0 and T equal to 0, -1 or -2,
            // excluding AcmastID '#IS'. The left join to AcSub keeps lines without a sub-account,
            // leaving those columns null. AcSubK names are joined only for Lang 'KN' where
            // PartyLang is null or 'KN'. The Narration and Account joins are inner, so bills or
            // lines missing those rows return nothing.
            string myQry = " SELECT Billmast.BillmastId, Billmast.Dt, Billmast.Tm, Billmast.BillNo, " +
               "Voucher.AcmastId,Voucher.AcHeadId,Voucher.AcSubId, voucher.Dr, voucher.Cr,  voucher.remark, voucher.CqLeafNo, " +
               "AcSub.Account AS CtrlAccount, AcSub.Name, AcSub.AcPfix AS CtrlAcPfix, AcSub.AcParentName AS CtrlAcParentName,  " +
               "AcSub.Prelation,AcSub.Pname,AcSub.DoorNo,AcSub.Add1,AcSub.Add2, AcSub.Add3, AcSub.PinCode, AcSub.post ,AcSub.EccNo,AcSub.ShortAc, AcSub.MemberNo,  " +
               "AcSub.MemHdPfix,AcSub.MemShortAc, AcSub.Partymastid, AcSub.PartyNo,AcSub.AcSuperId, Narration.Narration,AcSubK.NameK,  " +
               "Account.Account,Account.Accountk,Account.Pfix, AcSub.Account AS CtrlAccount " +
               "FROM Billmast   INNER JOIN  voucher  WITH (NOLOCK) ON Billmast.BillmastId = voucher.BillMastId  " +
               "LEFT OUTER JOIN  AcSub  WITH (NOLOCK) ON voucher.AcSubId = AcSub.AcMastId   " +
               "INNER JOIN  Account  WITH (NOLOCK) ON voucher.AcmastId = Account.AcMastId  " +
               "INNER JOIN  Narration  WITH (NOLOCK) ON Billmast.billmastid = Narration.Billmastid " +
               "LEFT OUTER JOIN  AcSubK  WITH (NOLOCK) ON AcSub.AcmastId = AcSubK.AcmastId  " +
               "AND AcSubK.Lang ='KN' AND  (AcSubK.PartyLang IS NULL OR AcSubK.PartyLang ='KN')  " +
               "WHERE Voucher.R = 0 AND (VOUCHER.T = 0 OR VOUCHER.T = -1 OR VOUCHER.T = -2) " +
               "AND Voucher.AcmastID NOT IN('#IS') AND Billmast.BillmastId ='" + escapeSqlValue(strBillMastID) + "'";

            DataSet ds;
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry); ;
            }
            return ds;
        }
        #endregion
    }
}
