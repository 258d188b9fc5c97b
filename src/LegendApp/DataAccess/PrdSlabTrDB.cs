using System;
using System.Data;
using Common;
using System.Data.Common;
using System.ServiceModel;
using System.Xml.XPath;
using System.Linq;

namespace DataAccess
{
    ///<Summary>
    ///This Class handles all the database transactions for prdSlabTr.
    ///</Summary>
    public class PrdSlabTrDB
    {
        Common.Model.LoginModel _loginModel { get; set; }
        public PrdSlabTrDB(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, and null stays
        /// null. Example: O'Neil becomes O''Neil.
        /// </summary>
        private static string escapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region Class Methods 
        #region post
        ///<Summary>
        ///This Method is used to update record in database or to Save a new record to the database.
        ///</Summary>
        /// <param name="prdSlabTrDS">Holds a datarow of prdSlabTr.</param>
        /// <param name="entry">Holds the changes that is made by the user in a row.</param>
        /// <returns>True or exception in case of any errors.</returns>
        public bool post(PrdSlabTrDS prdSlabTrDS, EntryEnum entry)
        {
            DataBase myData = new DataBase(_loginModel);
            IDbTransaction tran = null;
            try
            {
                using (IDbConnection con = myData.GetConnection())
                {
                    tran = con.BeginTransaction(IsolationLevel.ReadCommitted);
                    // Here preparation runs after BeginTransaction. A failure in it still ends up
                    // as DALException, and tran is disposed in finally.
                    myData.prepareDsForUpdation(prdSlabTrDS, "PrdSlabTr", entry);
                    // Tracking, update and head-office update all share one transaction, so
                    // nothing is committed unless all three succeed.
                    myData.TrackUpdate(prdSlabTrDS, entry, tran, "PrdSlabTr", "PrdSlabTrId");
                    myData.UpdateDataset(prdSlabTrDS, entry, tran, "PrdSlabTr", "PrdSlabTrId");
                    myData.UpdateDataForHO(prdSlabTrDS, entry, tran, "PrdSlabTr", "PrdSlabTrId");
                    tran.Commit();
                    // Success is the only way out that returns a value. Every failure inside the
                    // try surfaces as DALException.
                    return true;
                }
            }
            catch (Exception ex)
            { throw new DALException("Updataion failure", ex, prdSlabTrDS); }
            finally
            {
                if (tran != null)
                    tran.Dispose();
            }
        }
        #endregion post

        #region postEntryMode
        /// <summary>
        /// This Method is used to post the transaction for entrymode
        /// </summary>
        /// <param name="prdSlabTrDS">
        /// PrdSlabTr dataset to be posted.
        /// </param>
        /// <param name="entry">
        /// EntryEnum to hold new or modified.
        /// </param>
        /// <param name="billTypeSecurity">
        /// integer value to hold billTypeSecurity.
        /// </param>
        /// <returns>
        /// PrdSlabTrDS Dataset by returns a boolean value
        /// </returns>
        public bool postEntryMode(PrdSlabTrDS prdSlabTrDS, EntryEnum entry, int billTypeSecurity)
        {
            DataBase myData = new DataBase(_loginModel);
            IDbTransaction tran = null;
            try
            {
                // Entry-mode flags are filled before preparation. This path has no TrackUpdate
                // call, unlike post.
                Utility.fillEntryModeFlag(prdSlabTrDS, billTypeSecurity, _loginModel);
                using (IDbConnection con = myData.GetConnection())
                {
                    tran = con.BeginTransaction(IsolationLevel.ReadCommitted);
                    myData.prepareDsForUpdation(prdSlabTrDS, "PrdSlabTr", entry);
                    myData.UpdateDataset(prdSlabTrDS, entry, tran, "PrdSlabTr", "PrdSlabTrId");
                    myData.UpdateDataForHO(prdSlabTrDS, entry, tran, "PrdSlabTr", "PrdSlabTrId");
                    tran.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            { throw new DALException("Updataion failure", ex, prdSlabTrDS); }
            finally
            {
                if (tran != null)
                    tran.Dispose();
            }
        }
        #endregion postEntryMode

        #region fillByID
        ///<Summary>
        ///This Method is used to fill the specific prdSlabTrID Record
        ///</Summary>
        /// <param name="prdSlabTrDS">Holds the table prdSlabTrDS</Param>
        /// <param name="prdSlabTrId">Holds the Primary Key.</param>
        /// <returns>Void</returns>
        public void fillByID(PrdSlabTrDS prdSlabTrDS, string prdSlabTrId)
        {

            DataBase myData = new DataBase(_loginModel);
            //Fills Record 
            using (IDbConnection con = myData.GetConnection())
            myData.FillDatasetByID(prdSlabTrDS, con, "PrdSlabTrId", prdSlabTrId);
        }
        #endregion fillByID

        #region getentityproperty
        /// <summary>
        /// This Method retrives PrdSlabTr and corresponand properties of all inventory tables
        /// </summary>
        /// <param name="prdSlabTrId">A string representation of prdSlabTr. </param>
        /// <returns> if success a DataSet of prdSlabTr, Inventory tables, if any records are not found in all the input tables, empty rows will be passed. </returns>
        public DataSet getentityproperty(string prdSlabTrId)
        {
            DataBase myData = new DataBase(_loginModel);
            string myQry = "SELECT PrdSlabTr.* FROM PrdSlabTr " +
"WHERE (PrdSlabTr.R = 0) AND  PrdSlabTr.PrdSlabTrId='" + escapeSqlValue(prdSlabTrId) + "'";
            DataSet ds;
            using(IDbConnection con=myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        #endregion getentityproperty

        #region getPrdSlabTrList
        /// <summary>
        /// This Method is used to get PrdSlabTrlist from db
        /// </summary>
        /// <param name="paraCondiString">string to hold the condition</param>
        /// <returns>returns DataSet from db</returns>
        public DataSet getPrdSlabTrList(string paraCondiString)
        {
            // The inner join drops slabs whose PrdSlabTypeId has no Allmast row with R = 0. The
            // newest TNO comes first.
            string myQry = "SELECT PrdSlabTr.PrdSlabTrId,PrdSlabTr.Dt,PrdSlabTr.Name ,PrdSlabTr.T, " +
" PrdSlabTr.GQOperatorID, PrdSlabTr.FLimit, PrdSlabTr.TLimit,  PrdSlabTr.IntwlPrd, PrdSlabTr.IntwlPrdtype " +
" FROM PrdSlabTr " + Settings.dbNoLockString + " INNER JOIN Allmast " + Settings.dbNoLockString +
" ON PrdSlabTr.PrdSlabTypeId = Allmast.allmastid  AND Allmast.R = 0 " +
" WHERE PrdSlabTr.R = 0 AND " + paraCondiString + " ORDER BY PrdSlabTr.TNO DESC";
            DataSet ds;
            DataBase myData = new DataBase(_loginModel);
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        #endregion getPrdSlabTrList

        #region getTopPrdSlabTrList
        /// <summary>
        /// This Method is used to get PrdSlabTrlist from db
        /// </summary>
        /// <param name="paraCondiString">string to hold the condition</param>
        /// <returns>returns DataSet from db</returns>
        public DataSet getTopPrdSlabTrList(string paraCondiString)
        {
            // TOP 1 ordered by Dt, unlike getTopPrdSlabTrID, which orders by TNO. Adds T = 0,
            // which getPrdSlabTrList does not.
            string myQry = "SELECT TOP 1 PrdSlabTr.PrdSlabTrId,PrdSlabTr.Dt,PrdSlabTr.Name ,PrdSlabTr.T, " +
" PrdSlabTr.GQOperatorID, PrdSlabTr.FLimit, PrdSlabTr.TLimit,  PrdSlabTr.IntwlPrd, PrdSlabTr.IntwlPrdtype " +
" FROM PrdSlabTr " + Settings.dbNoLockString + " INNER JOIN Allmast " + Settings.dbNoLockString +
" ON PrdSlabTr.PrdSlabTypeId = Allmast.allmastid  AND Allmast.R = 0 " +
" WHERE PrdSlabTr.R = 0 AND PrdSlabTr.T = 0 AND " + paraCondiString + " ORDER BY PrdSlabTr.Dt DESC";
            DataSet ds;
            DataBase myData = new DataBase(_loginModel);
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        #endregion getPrdSlabTrList

        #region getTopPrdSlabTrID
        /// <summary>
        /// This Method is used to get the latest PrdSlabTrId from the db by slab type and date
        /// </summary>
        /// <param name="prdSlabTypeId">string to hold the slab type</param>
        /// <param name="wefDt">string to hold the date</param>
        /// <returns>returns the PrdSlabTrId, or an empty string</returns>
        public string getTopPrdSlabTrID(string prdSlabTypeId, string wefDt)
        {
            // wefDt goes through Utility.CleanDate before it is quoted into the SQL. prdSlabTypeId
            // is escaped instead.
            wefDt = Utility.CleanDate(wefDt);

            // Picks the highest TNO among live slabs of the type whose DT is on or before wefDt,
            // not the latest DT. Example: TNO 6 with an earlier DT wins over TNO 5 with a later
            // DT.
            string myQry = "SELECT TOP 1 PrdSlabTr.PrdSlabTrId  FROM PrdSlabTr " + Settings.dbNoLockString +
                           " WHERE PrdSlabTr.R = 0 AND PrdSlabTr.T = 0 AND " +
                           " PrdSlabTypeId ='" + escapeSqlValue(prdSlabTypeId) + "' AND DT <='" + wefDt + "'"+
                           " ORDER BY PrdSlabTr.TNO DESC";
            object objPrdSlabTrId;
            DataBase myData = new DataBase(_loginModel);
            using (IDbConnection con = myData.GetConnection())
            {
                objPrdSlabTrId = myData.ExecuteScalar(con, CommandType.Text, myQry);
            }
            // An empty string means no slab matched, or the id was NULL.
            return objPrdSlabTrId == null || objPrdSlabTrId == System.DBNull.Value ? string.Empty : objPrdSlabTrId.ToString();
         }
        #endregion getPrdSlabTrList

        #region getPrdSlabTrNameByPrdSlabTypeID
        public DataSet getPrdSlabTrNameByPrdSlabTypeID(string paraPrdSlabTypeID)
        {
            // No T filter, so rows with T other than 0 are listed as well.
            string myQry = "SELECT PrdSlabTrID, Name FROM PrdSlabTr WHERE R = 0 AND "
                         + "PrdSlabTypeId = '" + escapeSqlValue(paraPrdSlabTypeID) + "'";
            DataSet ds;
            DataBase myData = new DataBase(_loginModel);
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        #endregion getPrdSlabTrList

        #region Method : getPeriodSlab() "getPeriodSlab"
        public DataSet getPeriodSlab(string prdSlabTrID, string fromDate, string toDate)
        {
            DataBase myData = new DataBase(_loginModel);
            DataSet ds;
             using (IDbConnection con = myData.GetConnection())
             {
                 DbCommand cmd = myData.getStoredProcCommand("GetPrdSlabTrDet");
                 cmd.CommandType = CommandType.StoredProcedure;
                 myData.addInParameter(cmd, "@prdslabtrid", DbType.String, prdSlabTrID);
                 // DateTime.Parse uses the current culture. It throws on null or unreadable input
                 // after the connection is open but before the procedure runs, and the exception
                 // is not wrapped.
                 myData.addInParameter(cmd, "@fdt", DbType.DateTime, DateTime.Parse(fromDate));
                 myData.addInParameter(cmd, "@Tdt", DbType.DateTime, DateTime.Parse(toDate));

                 ds = myData.ExecuteDataset(con, cmd);
             }
            return ds;
        }
        #endregion Method : getPeriodSlab()

        #region Method : getAmountSlab() "getAmountSlab"
        public DataSet getAmountSlab(string prdSlabTrID, decimal amount)
        {
            DataBase myData = new DataBase(_loginModel);
            DataSet ds;
            using (IDbConnection con = myData.GetConnection())
            {
                DbCommand cmd = myData.getStoredProcCommand("GetAmtSlabTrDet");
                cmd.CommandType = CommandType.StoredProcedure;
                myData.addInParameter(cmd, "@prdslabtrid", DbType.String, prdSlabTrID);
                // The amount is passed as decimal, so no string parsing happens for this
                // procedure.
                myData.addInParameter(cmd, "@Amt", DbType.Decimal, amount);

                ds = myData.ExecuteDataset(con, cmd);
            }
            return ds;
        }
        #endregion Method : getAmountSlab()

        #region "getPrdSlabTrDetListBycondi"
        /// <summary>
        /// This Method is used to get PrdSlabTrDet list
        /// </summary>
        /// <param name="paraCondiString">
        /// string to hold the condition
        /// </param>
        /// <returns>
        /// returns DataSet from db
        /// </returns>
        public DataSet getPrdSlabTrDetListBycondi(string paraCondiString)
        {
            // paraCondiString is inserted as is after AND and may refer to PrdSlabTr or
            // PrdSlabTrDetALL columns.
            string myQry = "SELECT PrdSlabTr.PrdSlabTrID, PrdSlabTrDetALL.PrdSlabTrDetID, PrdSlabTrDetALL.Name," +
                           " PrdSlabTrDetALL.PrdSlSubType,  PrdSlabTrDetALL.PrdSlSubTypeName," +
                           "PrdSlabTrDetALL.Provision1,PrdSlabTrDetALL.Provision2 " +
                           " FROM PrdSlabTr INNER JOIN " +
                           " PrdSlabTrDetALL ON PrdSlabTr.PrdSlabTrID = PrdSlabTrDetALL.PrdSlabTrID " +
                           " WHERE PrdSlabTr.R = 0 AND PrdSlabTr.T = 0 AND " + paraCondiString;
            DataSet ds;
            DataBase myData = new DataBase(_loginModel);
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        #endregion"Method : getPrdSlabTrDetListBycondi()"
        #region getPrdSlabs
        /// <summary>
        /// This method used to fill the dataset which contain all the prdslabs for prdslab type.
        /// </summary>
        /// <param name="prdSlabTrId">primaryKey</param>
        /// <returns>dataset</returns>
        public DataSet getPrdSlabs(string prdSlabTrId)
        {
            // Only detail rows with R = 0 and T = 0 are returned, in PrintOrder.
            string myQry = "SELECT PrdSlabTrDetID, Name,PrintOrder FROM PrdSlabTrDet" + Settings.dbNoLockString +
                           " WHERE PrdSlabTrDet.R=0 and PrdSlabTrDet.T=0 and PrdSlabTrDet.PrdSlabTrId " + "='" + escapeSqlValue(prdSlabTrId) + "' Order by PrdSlabTrDet.PrintOrder";
            DataSet ds1;
            DataBase myData = new DataBase(_loginModel);
            using (IDbConnection con = myData.GetConnection())
            {
                ds1 = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds1;
        }
        #endregion getPrdSlabs

        #region getPrdSlabTrDetByPrdSlabTrID
        public DataSet getPrdSlabTrDetByPrdSlabTrID(String prdSlabTrId)
        {
            // Provision1 comes back as IntRate. FInclude and TInclude are returned with FAmount
            // and TAmount so the caller decides whether each bound counts.
            string myQry = "SELECT PrdSlabTrDetId, Name,FAmount,Finclude,TAmount,TInclude,Provision1 as IntRate " +
                           " from  prdslabtrdet " + Settings.dbNoLockString + 
                           " where  r = 0 and t= 0 " +
                           " and prdslabtrid = '" + escapeSqlValue(prdSlabTrId) + "' " +
                           " order by PrintOrder";
            DataSet ds;
            DataBase myData = new DataBase(_loginModel);
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        #endregion
        #endregion Class Methods
    }
}
