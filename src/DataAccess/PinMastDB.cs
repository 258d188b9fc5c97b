/*
 * Reads and writes PinMast rows, keyed by PinMastId and checked on their Post and Pincode columns,
 * through the shared DataBase helper built from the stored login model. The two save methods open
 * a connection and start a ReadCommitted transaction. They reject a row whose Post and Pincode
 * already belong to another record, run the helper's prepare, update and HO steps in that order,
 * then commit. Every read method opens its own connection and runs one SELECT against PinMastView
 * or PinMast, with the Settings hint string placed after the table name. It returns either a
 * DataSet or a single id string.
 */
using System;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common;
using Common.Model;

namespace DataAccess
{
    public class PinMastDB
    {
        /// <summary>
        /// Login model handed to every DataBase helper this class creates; it is set only in the
        /// constructor.
        /// </summary>
        private LoginModel _loginModel { get; set; }
        public PinMastDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Saves the first PinMast row of the dataset for the given entry mode and returns true
        /// once committed. Only Rows[0] is validated, so the row being saved must sit there. Any
        /// failure, including a duplicate Post and Pincode, is rethrown as a DALException that
        /// carries the dataset.
        /// </summary>
        public bool post(PinMastDS pinMastDS, EntryEnum entry)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            IDbTransaction tran = null;

            try
            {
                using (IDbConnection myConnection = myDataBase.GetConnection())
                {
                    // The duplicate lookup and all the writes share this transaction, so the check
                    // sees the same state the update works on and everything is committed
                    // together.
                    tran = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                    if (validatePost(pinMastDS.Tables["PinMast"].Rows[0], entry, tran, myDataBase) == false)
                    {
                        // Throwing here skips Commit; the finally block then disposes the
                        // transaction without it having been committed.
                        throw new Exception("DUPLICATE POST");
                    }
                    // Prepare runs before TrackUpdate and UpdateDataset, which both receive the
                    // dataset it has readied.
                    myDataBase.prepareDsForUpdation(pinMastDS, "PinMast", entry);
                    myDataBase.TrackUpdate(pinMastDS, entry, tran, "PinMast", "PinMastId");
                    myDataBase.UpdateDataset(pinMastDS, entry, tran, "PinMast", "PinMastId");
                    myDataBase.UpdateDataForHO(pinMastDS, entry, tran, "PinMast", "PinMastId");
                    tran.Commit();
                    return true;
                }
            }
            catch (Exception err)
            {
                // The original exception is kept as the inner exception, because the outer message
                // is the same for every cause.
                throw new DALException("Updataion failure", err, pinMastDS);
            }
            finally
            {
                if (tran != null)
                {
                    tran.Dispose();
                }
            }
        }

        /// <summary>
        /// Same flow as post, except that the entry-mode flag is first filled into the dataset from
        /// billTypeSecurity and the login model, and TrackUpdate is not called.
        /// </summary>
        public bool postEntryMode(PinMastDS pinMastDS, EntryEnum entry, int billTypeSecurity)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            IDbTransaction tran = null;

            try
            {
                // Runs before the connection opens and is not given the transaction, so a failure
                // here throws before any transaction exists and tran stays null in the finally
                // block.
                Utility.fillEntryModeFlag(pinMastDS, billTypeSecurity, _loginModel);
                using (IDbConnection myConnection = myDataBase.GetConnection())
                {
                    tran = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                    if (validatePost(pinMastDS.Tables["PinMast"].Rows[0], entry, tran, myDataBase) == false)
                    {
                        throw new Exception("DUPLICATE POST");
                    }
                    myDataBase.prepareDsForUpdation(pinMastDS, "PinMast", entry);
                    myDataBase.UpdateDataset(pinMastDS, entry, tran, "PinMast", "PinMastId");
                    myDataBase.UpdateDataForHO(pinMastDS, entry, tran, "PinMast", "PinMastId");
                    tran.Commit();
                    return true;
                }
            }
            catch (Exception err)
            {
                throw new DALException("Updataion failure", err, pinMastDS);
            }
            finally
            {
                if (tran != null)
                {
                    tran.Dispose();
                }
            }
        }

        #region FillFunctions
        /// <summary>
        /// Fills the dataset with the PinMast data whose PinMastId equals the given id, on a
        /// connection that is disposed as soon as the fill returns.
        /// </summary>
        public void fillByID(PinMastDS pinMastDS, string paraPinMastID)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataBase.FillDatasetByID(pinMastDS, myConnection, "PinMastId", paraPinMastID);
            }
        }
        #endregion

        /// <summary>
        /// Returns false when another record already holds this Post and Pincode; an empty Post
        /// skips the check and passes. For ADD any match fails, while for other modes a match
        /// passes only if it is the row's own id. Example: editing row 'A' whose Post and Pincode
        /// also belong to row 'B' returns false, but if 'A' itself is the match it returns true.
        /// </summary>
        private bool validatePost(DataRow myPinMastRow, EntryEnum entry, IDbTransaction tran, DataBase dataBase)
        {
            bool myStatus = true;
            if (myPinMastRow["Post"].ToString() != string.Empty)
            {
                string myPinMastID = getPinMastIDByPost(myPinMastRow["Post"].ToString(), myPinMastRow["Pincode"].ToString(), tran, dataBase);
                if (myPinMastID != null && myPinMastID != string.Empty)
                {
                    if (entry == EntryEnum.ADD)
                    {
                        myStatus = false;
                    }
                    else if (myPinMastID != myPinMastRow["PinMastId"].ToString())
                    {
                        myStatus = false;
                    }
                }
            }
            
            return myStatus;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. it's
        /// becomes it''s; null is returned unchanged.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? value : value.Replace("'", "''");
        }

        #region FillFunctions
        /// <summary>
        /// Lists PinMastView rows, highest TNO first. The condition text is placed after WHERE
        /// exactly as passed, so it must be a complete, non-empty SQL condition.
        /// </summary>
        public DataSet getPinMastList(string paraCondiString)
        {
            string mySelectQry = "SELECT PinMastID, PinCode, Post, PostK ,T  FROM PinMastView " + Settings.dbNoLockString + " WHERE " + paraCondiString + " ORDER BY TNO DESC";
            DataSet myDataSet;
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        /// <summary>
        /// Returns every PinMastView column for the rows with this PinMastID.
        /// </summary>
        public DataSet getEntityProperty(string paraPinMastID)
        {
            string mySelectQry = "SELECT PinMastView.* FROM PinMastView  " + Settings.dbNoLockString + " WHERE PinMastID ='" + escapeSql(paraPinMastID) + "'";
            DataSet myDataSet;
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }
        /// <summary>
        /// Looks up a PinMastId with the same trimmed Post and Pincode inside the caller's
        /// transaction; the scalar is cast straight to string.
        /// </summary>
        private string getPinMastIDByPost(string paraPost, string paraPin, IDbTransaction tran, DataBase dataBase)
        {
            string mySelectQry = "SELECT PinMastId FROM PinMast  " + Settings.dbNoLockString + " WHERE Post ='" + escapeSql(paraPost.Trim()) + "'" + " and PinCode = '"+ escapeSql(paraPin.Trim()) + "'";
            string myPinMastID = (string)dataBase.ExecuteScalar(tran, CommandType.Text, mySelectQry);
            return myPinMastID;
        }

        /// <summary>
        /// Lists all pin codes and posts, with no filter, sorted by Post.
        /// </summary>
        public DataSet getPinAndPostList()
        {
            string mySelectQry = "SELECT PinMastID, PinCode, Post  FROM PinMastView  " + Settings.dbNoLockString + "  ORDER BY Post";
            DataSet myDataSet;
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        public DataSet getByPinMastID(string paraPinMastID)
        {
            string mySelectQry = "SELECT PinMastID, PinCode, Post, PostK  FROM PinMastView  " + Settings.dbNoLockString + "  WHERE PinMastID ='" + escapeSql(paraPinMastID) + "'";
            DataSet myDataSet;
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        /// <summary>
        /// Returns the DistrictID for this PinMastID, or an empty string when nothing or a DB null
        /// comes back.
        /// </summary>
        public string getDistrictIDByPinMastID(string paraPinMastID)
        {
            object myObject;
            string mySelectQry = "SELECT DistrictID FROM PinMastView " + Settings.dbNoLockString + " WHERE PinMastID = '" + escapeSql(paraPinMastID) + "'";
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                //Passign the Query To Method ExecuteScalar
                myObject = myDataBase.ExecuteScalar(myConnection, CommandType.Text, mySelectQry);
            }
            return ((myObject == null) || (myObject == DBNull.Value)) ? string.Empty : myObject.ToString();
        }

        /// <summary>
        /// Unlike getPinMastIDByPost, this trims only the post and not the pin code, and it runs on
        /// its own connection outside any transaction. A missing or null result becomes an empty
        /// string.
        /// </summary>
        public string getPinMastIDByPostandPin(string paraPost, string paraPinCode)
        {
            string mySelectQry = "SELECT PinMastId FROM PinMast  " + Settings.dbNoLockString + " WHERE Post ='" + escapeSql(paraPost.Trim()) + "'" + " and PinCode = '" + escapeSql(paraPinCode) + "'";
            object myObject;
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                //Passign the Query To Method ExecuteScalar
                myObject = myDataBase.ExecuteScalar(myConnection, CommandType.Text, mySelectQry);
            }
            return ((myObject == null) || (myObject == DBNull.Value)) ? string.Empty : myObject.ToString();
        }
        #endregion
    }
}
