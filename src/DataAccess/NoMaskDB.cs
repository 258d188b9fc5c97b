/*
 * Reads and saves NoMask records, their nomaskDet detail rows and NoMaskDependency links through a
 * DataBase helper built from the constructor's LoginModel. post saves the NoMask table in one
 * ReadCommitted transaction and copies the record's NoMaskId into the first LogMast row between
 * tracking and writing. Two lookups accept an optional connection or transaction from the caller
 * so they can join work in progress. When both are null, those lookups open their own connection
 * instead.
 */
using System;
using System.Data;
using Common.Model;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common;


namespace DataAccess
{
    public class NoMaskDB
    {
        /// <summary>
        /// Login context passed to every DataBase instance and to TranDB.
        /// </summary>
        private LoginModel _loginModel { get; set; } 

        public NoMaskDB(LoginModel loginModel)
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
        /// Loads one NoMask record by NoMaskID into the supplied dataset in place.
        /// </summary>
        public void fillByID(NoMaskDS ds, string noMaskID)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataBase.FillDatasetByID(ds, conn, "NoMaskID", noMaskID);
            }
        }

        /// <summary>
        /// Writes a fresh number from TranDB into TNo of the first NoMask row; an empty table makes
        /// Rows[0] throw.
        /// </summary>
        private void replanceTranNo(NoMaskDS ds)
        {
            string newTNo = TranDB.getTranNo(_loginModel);
            DataRow newRow = ds.Tables["NoMask"].Rows[0];
            newRow["TNo"] = newTNo;
        }

        /// <summary>
        /// Prepares the dataset before opening the connection, then tracks, writes and HO-updates
        /// on one transaction keyed by NoMaskID; any failure becomes a DALException carrying the
        /// dataset.
        /// </summary>
        public bool post(NoMaskDS ds, EntryEnum entry)
        {
            try
            {
                DataBase myDataBase = new DataBase(_loginModel);
                myDataBase.prepareDsForUpdation(ds, "NoMask", entry);
                using (IDbConnection conn = myDataBase.GetConnection())
                {
                    IDbTransaction tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                    myDataBase.TrackUpdate(ds, entry, tran, "NoMask", "NoMaskID");
                    // Both LogMast and NoMask must hold at least one row, since each is indexed at
                    // 0 without a check; the log description becomes the record's id.
                    ds.Tables["LogMast"].Rows[0]["LogDesc"] = ds.Tables["NoMask"].Rows[0]["NoMaskId"];
                    myDataBase.UpdateDataset(ds, entry, tran, "NoMask", "NoMaskID");
                    myDataBase.UpdateDataForHO(ds, entry, tran, "NoMask", "NoMaskID");
             
                    tran.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                throw new DALException(ex.Message + " [Updatefailure]", ex, ds);
            }

        }

        /// <summary>
        /// Lists each NoMask with R=0 and T=0, giving its id, Name, NoWidth and T.
        /// </summary>
        public DataSet getNoMaskList()
        {
            DataBase myDataBase = new DataBase(_loginModel);
            string cmdText = " SELECT NoMaskId,Name,NoWidth ,T FROM NOMASK  " + Settings.dbNoLockString
                           + " where R=0  and  T = 0";
            DataSet myDataSet;
            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
            }
            return myDataSet;
        }

        /// <summary>
        /// Returns NoMastId and Name of each dependency row for the given NoMaskID, with no R or T
        /// filter.
        /// </summary>
        public DataSet NoMaskDependency(string strNoMaskID)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            string cmdText = " SELECT NoMastId,Name from NoMaskDependency " + Settings.dbNoLockString   
                           + " where NomaskID ='" + escapeSqlText(strNoMaskID) + "'";
            DataSet myDataSet;

            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(conn, CommandType.Text, cmdText); 
            }
            return myDataSet;
        }

        /// <summary>
        /// With neither a connection nor a transaction it opens its own connection; when a
        /// transaction is given it is used even if a connection is also passed. A null or DBNull
        /// result becomes string.Empty.
        /// </summary>
        public string getNoMaskIDByNoMastID(string strNoMastID,IDbConnection myconnection,IDbTransaction mytran)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            string cmdText = " SELECT NoMaskId from NoMaskDependency " + Settings.dbNoLockString 
                         + " where NomastID ='" + escapeSqlText(strNoMastID) + "'";
            object result;
            if(myconnection == null && mytran == null)
            {
                using (IDbConnection conn = myDataBase.GetConnection())
                {
                    result = myDataBase.ExecuteScalar(conn, CommandType.Text, cmdText);
                }
            }
            else
            {
                if(mytran != null)
                {
                    result = myDataBase.ExecuteScalar(mytran, CommandType.Text, cmdText);
                }
                else
                {
                    result = myDataBase.ExecuteScalar(myconnection, CommandType.Text, cmdText);
                }
            }
            return result == null || result == System.DBNull.Value ? string.Empty : result.ToString();
        }

        /// <summary>
        /// Uses the same connection choice as the lookup above and returns every column of the
        /// detail rows with r=0 and t=0 for the mask.
        /// </summary>
        public DataSet GetNoMaskDetByNoMaskID(string strNoMaskID, IDbConnection myConnection, IDbTransaction mytran)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            string cmdText = " SELECT * from  nomaskDet" + Settings.dbNoLockString  
                            + " where r = 0 and t = 0 and  NomaskID ='"+ escapeSqlText(strNoMaskID) +"'";

            DataSet myDataSet;
            if (myConnection == null && mytran == null)
            {
                using (IDbConnection conn = myDataBase.GetConnection())
                {
                    myDataSet = myDataBase.ExecuteDataset(conn, CommandType.Text, cmdText);
                }
            }
            else
            {
                if (mytran != null)
                {
                    myDataSet = myDataBase.ExecuteDataset(mytran, CommandType.Text, cmdText);
                }
                else
                {
                    myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, cmdText);
                }
            }
            return myDataSet;
        }

        /// <summary>
        /// Uses its own connection; a missing, DBNull or empty result yields "#NOMASK1", so the
        /// returned id is never empty, unlike getNoMaskIDByNoMastID, which returns string.Empty.
        /// </summary>
        public string getNoMaskIdByNoMastID(string strNoMastId)
        {
            string condiString = @"  SELECT  NoMaskId FROM   NoMaskDependency where NoMastId='" + escapeSqlText(strNoMastId) + "'";

            object myObject;
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myObject = myDataBase.ExecuteScalar(conn, CommandType.Text, condiString);
            }
            return (myObject == null || myObject == System.DBNull.Value || myObject.ToString() == string.Empty) ? "#NOMASK1" : myObject.ToString();
        }
    }
}
