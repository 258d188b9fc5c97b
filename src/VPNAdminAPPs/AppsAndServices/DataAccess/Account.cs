/*
 * Reads ledger report data from the AcSum, Account, AccountGrp, voucher and bill tables and
 * returns it as DataSets. The reports are per-location RanD totals (optionally against a
 * comparison period or with opening balances), single-account totals over a date range,
 * stored-procedure opening/closing reports, balance-sheet balances and a day-book listing. Query
 * methods build a DataBase from the instance's _loginModel, create a SQL-text or stored-procedure
 * command, bind parameters and execute it on a connection that is disposed afterwards. Overloads
 * without a year-start argument forward to the full overload with
 * _loginModel.LocModel.yearStartDt. Settings supplies the no-lock table hint, the database
 * function prefix and the language, which are spliced into SQL text.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Microsoft.Practices.EnterpriseLibrary.Data.Sql;
using Common;
using Common.Model.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Data.Oracle;
using Microsoft.SqlServer.Management.Smo;
using Common.Model;
using Newtonsoft.Json.Linq;
using Common.Serialization;
using Common.UserInformation;
using Common.Utilities;
using Common.ConfigurationMaster;
using System.Security.Cryptography;
using Common.Model.VPNAdminAPPModel;
using Common.VPNAdminAPPServiceReference;


namespace DataAccess
{
    public partial class AccountDB
    {
        #region TB/RanD
        /// <summary>
        /// Returns one row per account and location with credit and debit totals for the date
        /// range. Accounts whose AcActId is '#ACACTCASH' are left out, as are account/location
        /// pairs whose summed CR and DR are both zero. filterCondiString is spliced in as raw SQL
        /// after the date range, so it must be a complete boolean expression over AcSum/locsec
        /// columns, such as "1=1". An empty string would leave a dangling AND directly before GROUP
        /// BY.
        /// </summary>
        public DataSet getRanDALL(string fromDate, string toDate, string filterCondiString)
        {
            // TOTCRDR sums AcSum per location and account, keeping only locsec rows with IsLoc =
            // 1, then joins Account and its parent group in AccountGrp. The inner joins drop
            // accounts with no movement in the range. Rows are ordered by location name, then
            // group name, then account name.
            string strSQL = "SELECT TOTCRDR.locsecid,TOTCRDR.LocSecName,TOTCRDR.BrPfix, AccountGrp.Pname As AcParentPname,AccountGrp.Account AS AcparentName, AccountGrp.Accountk AS AcparentNameK,  Account.AcParentId,Account.AcMastId , Account.Account ,Account.Accountk ,Account.Pname, ISNULL(TOTCRDR.CR,0) AS CR,ISNULL(TOTCRDR.DR,0) As DR  FROM  account " + Settings.dbNoLockString + " INNER JOIN AccountGrp " + Settings.dbNoLockString + " ON Account.AcParentId = AccountGrp.AcMastId  INNER JOIN  (SELECT locsec.locsecid,locsec.Name As LocSecName,locsec.BrPfix,AcSum.ACMASTID,SUM(AcSum.CR) AS CR,SUM(AcSum.DR) AS DR  FROM AcSum " + Settings.dbNoLockString + " inner join  locsec " + Settings.dbNoLockString + " on acsum.locid=locsec.locSECid  WHERE locsec.IsLoc = 1 AND AcSum.Dt >=@fromDate AND AcSum.Dt <=@toDate AND " + filterCondiString + " GROUP BY locsec.locsecid,locsec.Name,locsec.BrPfix,acsum.AcmastId  HAVING SUM(AcSum.CR) <>0  OR SUM(AcSum.DR) <>0  ) AS TOTCRDR  ON Account.AcMastId = TOTCRDR.AcMastId  WHERE Account.AcActId != '#ACACTCASH'  ORDER BY TOTCRDR.LocSecName,AccountGrp.Pname,Account.Pname";
            DataBase db = new DataBase(_loginModel);
            DataSet ds;
            DbCommand dbCommand = db.getSqlStringCommand(strSQL);
            // Both bounds are bound as strings and compared inclusively with AcSum.Dt, so they
            // must be in a form the database converts to a date.
            db.addInParameter(dbCommand, "@fromDate", DbType.String, fromDate);
            db.addInParameter(dbCommand, "@toDate", DbType.String, toDate);
            // The connection is disposed when the using block ends, after the DataSet has been
            // filled.
            using (IDbConnection dbConnection = db.GetConnection())
            {
                ds = db.ExecuteDataset(dbConnection, dbCommand);

            }

            return ds;


        }

        /// <summary>
        /// Builds the getRanDALL totals twice, once for fromDate..toDate and once for
        /// ComparefromDate..ComparetoDate. The two sets are full-joined on AcMastId and LocSecId,
        /// so a pair that moved in only one period still appears. CR/DR hold main-period totals and
        /// CCR/CDR hold comparison totals. Example: an account with CR 500 only in the comparison
        /// period yields CR 0, DR 0, CCR 500, CDR 0. filterCondiString is applied to both halves.
        /// </summary>
        public DataSet getRanDALLWithCompare(string fromDate, string toDate, string filterCondiString,string ComparefromDate,string ComparetoDate)
        {
            // Descriptive columns take the main-period value when present, otherwise the
            // comparison value. Each half also carries Account.Type, exposed as Type. Ordering
            // uses the same ISNULL choice so rows from either side sort together by group name,
            // then location id.
            string strSQL = " SELECT isnull(RandD.locsecid,RandDCompare.LocSecID) as LocSecID,  isnull(RandD.LocSecName,RandDCompare.LocSecName)as LocSecName,isnull(RandD.BrPfix,RandDCompare.BrPFix)as BrPfix, isnull(RandD.AcParentPname,RandDCompare.AcParentPname) as AcParentPName,ISNULL(RandD.AcparentName,RandDCompare.AcPareNtName) as AcParentName , isnull(RandD.AcparentNameK,RandDCompare.AcParentNameK) as AcParentNameK,  isnull(RandD.AcParentId,RandDCompare.AcParentID) as AcParentId, isnull(RandD.AcMastId ,RandDCompare.Acmastid) as AcmastId, isnull(RandD.Account,RandDCompare.Account)as Account , isnull(RandD.Accountk,RandDCompare.Accountk) as AccountK ,isnull(RandD.Pname,RandDCompare.Pname)as PName, ISNULL(RandD.CR,0) AS CR,ISNULL(RandD.DR,0) As DR,ISNULL(RandDCompare.CR,0) AS CCR,ISNULL(RandDCompare.DR,0) As CDR,isnull(RandD.type,RandDCompare.type) as Type  FROM (SELECT TOTCRDR.locsecid,TOTCRDR.LocSecName,TOTCRDR.BrPfix, AccountGrp.Pname As AcParentPname,AccountGrp.Account AS AcparentName, AccountGrp.Accountk AS AcparentNameK,  Account.AcParentId,Account.AcMastId , Account.Account ,Account.Accountk ,Account.Pname,Account.Type, ISNULL(TOTCRDR.CR,0) AS CR,ISNULL(TOTCRDR.DR,0) As DR  FROM  account " + Settings.dbNoLockString + " INNER JOIN AccountGrp " + Settings.dbNoLockString + " ON Account.AcParentId = AccountGrp.AcMastId  INNER JOIN  (SELECT locsec.locsecid,locsec.Name As LocSecName,locsec.BrPfix,AcSum.ACMASTID,SUM(AcSum.CR) AS CR,SUM(AcSum.DR) AS DR  FROM AcSum " + Settings.dbNoLockString + " inner join  locsec " + Settings.dbNoLockString + " on acsum.locid=locsec.locSECid  WHERE locsec.IsLoc = 1 AND AcSum.Dt >=@fromDate AND AcSum.Dt <=@toDate AND " + filterCondiString + " GROUP BY locsec.locsecid,locsec.Name,locsec.BrPfix,acsum.AcmastId  HAVING SUM(AcSum.CR) <>0  OR SUM(AcSum.DR) <>0  ) AS TOTCRDR  ON Account.AcMastId = TOTCRDR.AcMastId  WHERE Account.AcActId != '#ACACTCASH' ) as RandD  full join   (SELECT TOTCRDR.locsecid,TOTCRDR.LocSecName,TOTCRDR.BrPfix, AccountGrp.Pname As AcParentPname,AccountGrp.Account AS AcparentName, AccountGrp.Accountk AS AcparentNameK,  Account.AcParentId,Account.AcMastId , Account.Account ,Account.Accountk ,Account.Pname,Account.Type, ISNULL(TOTCRDR.CR,0) AS CR,ISNULL(TOTCRDR.DR,0) As DR  FROM  account " + Settings.dbNoLockString + " INNER JOIN AccountGrp " + Settings.dbNoLockString + " ON Account.AcParentId = AccountGrp.AcMastId  INNER JOIN  (SELECT locsec.locsecid,locsec.Name As LocSecName,locsec.BrPfix,AcSum.ACMASTID,SUM(AcSum.CR) AS CR,SUM(AcSum.DR) AS DR  FROM AcSum " + Settings.dbNoLockString + " inner join  locsec " + Settings.dbNoLockString + " on acsum.locid=locsec.locSECid  WHERE locsec.IsLoc = 1 AND AcSum.Dt >=@ComparefromDate AND AcSum.Dt <=@ComparetoDate AND " + filterCondiString + " GROUP BY locsec.locsecid,locsec.Name,locsec.BrPfix,acsum.AcmastId  HAVING SUM(AcSum.CR) <>0  OR SUM(AcSum.DR) <>0  ) AS TOTCRDR  ON Account.AcMastId = TOTCRDR.AcMastId  WHERE Account.AcActId != '#ACACTCASH'  ) as RandDCompare  On RandD.AcmastID = RandDCompare.acmastid and RandD.LocSecID = RandDCompare.LocSecId ORDER BY  isnull(RandD.AcParentPname,RandDCompare.AcParentPname),isnull(RandD.locsecid,RandDCompare.LocSecID) ";
            DataBase db = new DataBase(_loginModel);
            DataSet ds;
            DbCommand dbCommand = db.getSqlStringCommand(strSQL);
            db.addInParameter(dbCommand, "@fromDate", DbType.String, fromDate);
            db.addInParameter(dbCommand, "@toDate", DbType.String, toDate);
            // The comparison range needs its own parameter names because both halves live in one
            // statement.
            db.addInParameter(dbCommand, "@ComparefromDate", DbType.String, ComparefromDate);
            db.addInParameter(dbCommand, "@ComparetoDate", DbType.String, ComparetoDate);
            using (IDbConnection dbConnection = db.GetConnection())
            {
                ds = db.ExecuteDataset(dbConnection, dbCommand);

            }

            return ds;


        }

        /// <summary>
        /// Uses the logged-in location's year-start date as the base for the opening balance.
        /// </summary>
        public DataSet getRanDALLWITHOP(string fromDate,string toDate, DataSet templocIDs)
        {
            return getRanDALLWITHOP(fromDate, toDate, templocIDs, _loginModel.LocModel.yearStartDt);
            
        }

        /// <summary>
        /// Runs one query per row of templocIDs.Tables[0], reading LocSecId and name from each row,
        /// and fills every result into table "RANDDWITHOP" of the same DataSet. Unlike getRanDALL,
        /// it keeps accounts with no movement in the range when their opening balance is non-zero.
        /// </summary>
        public DataSet getRanDALLWITHOP(string fromDate, string toDate, DataSet templocIDs,string strYrStartDt)
        {
            string strSQL;
            DataSet ds = new DataSet();
            DataBase db = new DataBase(_loginModel);
            // One connection serves the whole loop and is disposed in the finally block, even when
            // a query throws partway through.
            IDbConnection dbConnection = db.GetConnection();
            try
            {
                // If the first table has no rows, FillDataset is never called and the returned
                // DataSet contains no tables.
                foreach (DataRow row in templocIDs.Tables[0].Rows)
                {

                    // The opening balance comes from the database function AcOpBal, prefixed with
                    // Settings.dbFuncPfix, called with the account, fromDate, the year start, the
                    // location and '#ALL'. The left join keeps accounts without period sums, and
                    // their CR/DR become 0. A row is kept only if the opening balance, CR or DR is
                    // non-zero. The location id and name are returned as constant columns so rows
                    // from different locations stay distinguishable.
                    strSQL = "SELECT @locSecId AS locsecid,@name AS LocSecName, AccountGrp.Pname As AcParentPname,AccountGrp.Account AS AcparentName, AccountGrp.Accountk AS AcparentNameK,  Account.AcParentId,Account.AcMastId , Account.Account ,Account.Accountk ,Account.Pname, ISNULL(" + Common.Settings.dbFuncPfix + "AcOpBal(Account.AcmastId,@fromDate,@strYrStartDt,@locSecId,'#ALL'),0) AS OPBAL , ISNULL(TOTCRDR.CR,0) AS CR,ISNULL(TOTCRDR.DR,0) As DR  FROM  account " + Common.Settings.dbNoLockString + " INNER JOIN AccountGrp " + Common.Settings.dbNoLockString + " ON Account.AcParentId = AccountGrp.AcMastId  LEFT OUTER JOIN  (SELECT AcSum.ACMASTID,SUM(AcSum.CR) AS CR,SUM(AcSum.DR) AS DR  FROM AcSum " + Common.Settings.dbNoLockString + " WHERE Acsum.locid = @locSecId AND AcSum.Dt >=@fromDate AND AcSum.Dt <=@toDate GROUP BY Acsum.LocId,acsum.AcmastId  HAVING SUM(AcSum.CR) <>0  OR SUM(AcSum.DR) <>0  ) AS TOTCRDR  ON Account.AcMastId = TOTCRDR.AcMastId  WHERE Account.AcActId != '#ACACTCASH' AND  (ISNULL(" + Common.Settings.dbFuncPfix + "AcOpBal(Account.AcmastId,@fromDate,@strYrStartDt,@locSecId,'#ALL'),0) <> 0  OR ISNULL(TOTCRDR.CR,0)  <>0 OR ISNULL(TOTCRDR.DR,0) <>0) ORDER BY AccountGrp.Pname,Account.Pname";
                    DbCommand dbCommand = db.getSqlStringCommand(strSQL);
                    db.addInParameter(dbCommand, "@locSecId", DbType.String, row["LocSecId"]);
                    db.addInParameter(dbCommand, "@name", DbType.String, row["name"]);
                    db.addInParameter(dbCommand, "@fromDate", DbType.String, fromDate);
                    db.addInParameter(dbCommand, "@toDate", DbType.String, toDate);
                    db.addInParameter(dbCommand, "@strYrStartDt", DbType.String, strYrStartDt);
                    db.FillDataset(dbConnection, dbCommand, ds, "RANDDWITHOP");

                    
                }
            }
            finally
            {
                if (dbConnection != null)
                {
                    dbConnection.Dispose();
                }
            }


            return ds;
        }

        /// <summary>
        /// Returns a single row with the total DR and CR of one account over the given range,
        /// optionally narrowed by location and sub-location. Under SQL aggregate rules, a range
        /// with no matching AcSum rows still returns one row, with DR and CR null.
        /// </summary>
        public DataSet getMonthWiseRandD(string fromDate, string toDate, string strLocation, string strSubLocation, string acmastID, string condiString, string orderSting)
        {
            DataBase db = new DataBase(_loginModel);
            // Starting from "1=1" lets each optional filter be appended with a leading AND,
            // whether or not an earlier filter was added.
            string strCondition = "1=1";

            // "#ALL" means no location filter. Any other value is matched as a single value
            // through @strLocation.
            if (strLocation != "#ALL") { strCondition = strCondition + " AND AcSum.LocId  in(@strLocation)"; }
            if (strSubLocation != "#ALL") { strCondition = strCondition + " AND AcSum.SecId = @strSubLocation"; }

            string strSQL = "SELECT Sum(AcSum.dr) As DR, Sum(AcSum.cr) As CR " +
                                 " FROM AcSum  " + Common.Settings.dbNoLockString + "  where acmastid = @acmastID" +
                                 " AND AcSum.Dt >= @fromDate AND AcSum.Dt <=@toDate AND " + strCondition;
            DataSet ds;
            DbCommand dbCommand = db.getSqlStringCommand(strSQL);
            // Both location parameters are bound whether or not strCondition refers to them.
            db.addInParameter(dbCommand, "@strLocation", DbType.String, strLocation);
            db.addInParameter(dbCommand, "@strSubLocation", DbType.String, strSubLocation);
            db.addInParameter(dbCommand, "@acmastID", DbType.String, acmastID);
            db.addInParameter(dbCommand, "@fromDate", DbType.String, fromDate);
            db.addInParameter(dbCommand, "@toDate", DbType.String, toDate);
            using (IDbConnection dbConnection = db.GetConnection())
            {
                ds = db.ExecuteDataset(dbConnection, dbCommand);

            }

            return ds;

        }

        /// <summary>
        /// Returns the stored AcSum rows for one account in the range without aggregating them,
        /// ordered by date, giving the day-by-day debit and credit. It applies the same "#ALL"
        /// rules as getMonthWiseRandD, but matches the location with equality.
        /// </summary>
        public DataSet getDayWiseRandD(string fromDate, string toDate, string strLocation, string strSubLocation, string acmastId, string condiString, string orderSting)
        {
            DataBase db = new DataBase(_loginModel);
            string strCondition = "1=1";

            if (strLocation != "#ALL") { strCondition = strCondition + " AND AcSum.LocId = @strLocation"; }
            if (strSubLocation != "#ALL") { strCondition = strCondition + " AND AcSum.SecId = @strSubLocation"; }

            string strSQL = "SELECT AcSum.AcMastId, AcSum.dt, AcSum.dr, AcSum.cr " +
                                 " FROM AcSum  " + Common.Settings.dbNoLockString + "  where acmastid = @acmastId" +
                                 " AND AcSum.Dt >= @fromDate AND AcSum.Dt <=@toDate AND " + strCondition + " ORDER BY AcSum.Dt";
            DataSet ds;
            DbCommand dbCommand = db.getSqlStringCommand(strSQL);
            db.addInParameter(dbCommand, "@strLocation", DbType.String, strLocation);
            db.addInParameter(dbCommand, "@strSubLocation", DbType.String, strSubLocation);
            db.addInParameter(dbCommand, "@acmastId", DbType.String, acmastId);
            db.addInParameter(dbCommand, "@fromDate", DbType.String, fromDate);
            db.addInParameter(dbCommand, "@toDate", DbType.String, toDate);
            using (IDbConnection dbConnection = db.GetConnection())
            {
                ds = db.ExecuteDataset(dbConnection, dbCommand);
            }

            return ds;
        }

        public DataSet getRandDOpCl(string fromDate, string toDate, string strLocation, string strSubLocation, string parentId, string actid)
        {
            return getRandDOpCl(fromDate, toDate, strLocation, strSubLocation, parentId, actid, _loginModel.LocModel.yearStartDt);
            
        }

        /// <summary>
        /// Runs stored procedure getRandDwithOP. The date strings are bound as DbType.DateTime, so
        /// they must convert to dates; the procedure's output shape is whatever it returns.
        /// </summary>
        public DataSet getRandDOpCl(string fromDate, string toDate, string strLocation, string strSubLocation, string parentId, string actid, string strYrStartDt)
        {
            DataBase db = new DataBase(_loginModel);
            // "#ALL" for location or sub-location is passed as null. Any other value goes through
            // unchanged.
            if (strLocation == "#ALL") { strLocation = null; }
            if (strSubLocation == "#ALL") { strSubLocation = null; }
            // Only an exact empty string becomes null. A null parentId stays null, and whitespace
            // is passed as is.
            if (parentId == string.Empty) { parentId = null; }


            DataSet ds;
            using (IDbConnection dbConnection = db.GetConnection())
            {
                DbCommand dbCommand = db.getStoredProcCommand("getRandDwithOP");
                dbCommand.CommandType = CommandType.StoredProcedure;
                db.addInParameter(dbCommand, "@fDate", DbType.DateTime, fromDate);
                db.addInParameter(dbCommand, "@tDate", DbType.DateTime, toDate);
                db.addInParameter(dbCommand, "@yearStart", DbType.DateTime, strYrStartDt);
                db.addInParameter(dbCommand, "@locId", DbType.String, strLocation);
                db.addInParameter(dbCommand, "@secId", DbType.String, strSubLocation);
                db.addInParameter(dbCommand, "@parentId", DbType.String, parentId);
                db.addInParameter(dbCommand, "@actid", DbType.String, actid);
                ds = db.ExecuteDataset(dbConnection, dbCommand);
            }
            return ds;
        }

        public DataSet getRandDOpClOld(string fromDate, string toDate, string strLocation, string strSubLocation, string parentId, string actid)
        {
            return getRandDOpClOld(fromDate, toDate, strLocation, strSubLocation, parentId, actid, _loginModel.LocModel.yearStartDt);
        }

        /// <summary>
        /// Identical to getRandDOpCl in parameters and null mapping, but calls the stored procedure
        /// getRandDwithOPOld.
        /// </summary>
        public DataSet getRandDOpClOld(string fromDate, string toDate, string strLocation, string strSubLocation, string parentId, string actid, string strYrStartDt)
        {
            DataBase db = new DataBase(_loginModel);
            if (strLocation == "#ALL") { strLocation = null; }
            if (strSubLocation == "#ALL") { strSubLocation = null; }
            if (parentId == string.Empty) { parentId = null; }


            DataSet ds;
            using (IDbConnection dbConnection = db.GetConnection())
            {
                DbCommand dbCommand = db.getStoredProcCommand("getRandDwithOPOld");
                dbCommand.CommandType = CommandType.StoredProcedure;
                db.addInParameter(dbCommand, "@fDate", DbType.DateTime, fromDate);
                db.addInParameter(dbCommand, "@tDate", DbType.DateTime, toDate);
                db.addInParameter(dbCommand, "@yearStart", DbType.DateTime, strYrStartDt);
                db.addInParameter(dbCommand, "@locId", DbType.String, strLocation);
                db.addInParameter(dbCommand, "@secId", DbType.String, strSubLocation);
                db.addInParameter(dbCommand, "@parentId", DbType.String, parentId);
                db.addInParameter(dbCommand, "@actid", DbType.String, actid);
                ds = db.ExecuteDataset(dbConnection, dbCommand);
            }
            return ds;
        }
        #endregion

        #region BalSheet

        public DataSet getBalSheetGroup(string fromDate, string toDate, string strLocation, string strSubLocation, string condiString, string orderSting)
        {
            return getBalSheetGroup(fromDate, toDate, strLocation, strSubLocation, condiString, orderSting, _loginModel.LocModel.yearStartDt);
                
        }

        /// <summary>
        /// For each AccountGrp row flagged BALSHEET = 1, returns the balance from the database
        /// function ACBAL as of toDate, counted from the year start, for the given location and
        /// sub-location. A null balance becomes 0. Location values are passed to ACBAL unchanged,
        /// with no "#ALL" mapping here.
        /// </summary>
        public DataSet getBalSheetGroup(string fromDate, string toDate, string strLocation, string strSubLocation, string condiString,string orderSting, string strYrStartDt)
        {
            DataBase db = new DataBase(_loginModel);


                string strSQL = "SELECT  AcMastId,Account,AcParentId, ISNULL(" + Common.Settings.dbFuncPfix + "ACBAL(ACMASTID,@toDate,@strYrStartDt,@strLocation,@strSubLocation),0) AS BAL FROM AccountGrp  " + Common.Settings.dbNoLockString + "  WHERE BALSHEET = 1";

                DataSet ds;
                DbCommand dbCommand = db.getSqlStringCommand(strSQL);
                db.addInParameter(dbCommand, "@toDate", DbType.String, toDate);
                db.addInParameter(dbCommand, "@strYrStartDt", DbType.String, strYrStartDt);
                db.addInParameter(dbCommand, "@strLocation", DbType.String, strLocation);
                db.addInParameter(dbCommand, "@strSubLocation", DbType.String, strSubLocation);
                using (IDbConnection dbConnection = db.GetConnection())
                {
                    ds = db.ExecuteDataset(dbConnection, dbCommand);
                }
                
                return ds;
        }

        public DataSet getBalSheetAccount(string fromDate, string toDate, string strLocation, string strSubLocation, string condiString, string orderSting)
        {
            return getBalSheetAccount(fromDate, toDate, strLocation, strSubLocation, condiString,orderSting, _loginModel.LocModel.yearStartDt);
            
        }

        /// <summary>
        /// Same query as getBalSheetGroup but over the Account table, giving per-account balances.
        /// AcParentId links each account to its AccountGrp row, the same link getRanDALL joins on.
        /// </summary>
        public DataSet getBalSheetAccount(string fromDate, string toDate, string strLocation, string strSubLocation, string condiString,string orderSting, string strYrStartDt)
        {
            DataBase db = new DataBase(_loginModel);


            string strSQL = "SELECT  AcMastId,Account,AcParentId, ISNULL(" + Common.Settings.dbFuncPfix + "ACBAL(ACMASTID,@toDate,@strYrStartDt,@strLocation,@strSubLocation),0) AS BAL FROM Account  " + Common.Settings.dbNoLockString + "  WHERE BALSHEET = 1";

            DataSet ds;
            DbCommand dbCommand = db.getSqlStringCommand(strSQL);
            db.addInParameter(dbCommand, "@toDate", DbType.String, toDate);
            db.addInParameter(dbCommand, "@strYrStartDt", DbType.String, strYrStartDt);
            db.addInParameter(dbCommand, "@strLocation", DbType.String, strLocation);
            db.addInParameter(dbCommand, "@strSubLocation", DbType.String, strSubLocation);
            using (IDbConnection dbConnection = db.GetConnection())
            {
                ds = db.ExecuteDataset(dbConnection, dbCommand);
            }

            return ds;
        }

        /// <summary>
        /// Hands the whole balance sheet to stored procedure GetBalanceSheet with the date range
        /// and location ids. Unlike getRandDOpCl, "#ALL" is not turned into null here.
        /// </summary>
        public DataSet getBalSheet(string fromDate, string toDate, string location, string subLocation, string condiString, string orderSting)
        {
            DataBase db = new DataBase(_loginModel);

            DataSet ds;
            using (IDbConnection dbConnection = db.GetConnection())
            {
                DbCommand dbCommand = db.getStoredProcCommand("GetBalanceSheet");
                dbCommand.CommandType = CommandType.StoredProcedure;
                db.addInParameter(dbCommand, "@fDate", DbType.DateTime, fromDate);
                db.addInParameter(dbCommand, "@tDate", DbType.DateTime, toDate);
                db.addInParameter(dbCommand, "@locId", DbType.String, location);
                db.addInParameter(dbCommand, "@secId", DbType.String, subLocation);
                ds = db.ExecuteDataset(dbConnection, dbCommand);
                
                // Returning inside the using block still disposes the connection after ds has been
                // assigned.
                return ds;
            }
        }
        #endregion

        #region Day Book_Ac
        /// <summary>
        /// Lists bill vouchers for the range, excluding cash accounts, one row per group of voucher
        /// detail. A non-zero ShrinkType on the account or the bill collapses detail. Voucher-level
        /// fields are blanked and ids coarsened so the GROUP BY merges those vouchers into one
        /// summary row. A non-zero bill ShrinkType alone blanks sub-account and party fields but
        /// keeps bill number, narration and type prefix, which test only Account.ShrinkType.
        /// </summary>
        private DataSet getDayBookOLD(string fromDate, string toDate, string locId, string secId, string condiString)
        {
            // A location filter replaces "1=1", and a sub-location filter appends with AND. Any
            // combination of the two "#ALL" checks therefore yields a valid condition.
            string strLocSubLoc = "1=1";
            if (locId != "#ALL") { strLocSubLoc = "Billmast.LocId =@locId"; }
            if (secId != "#ALL") { strLocSubLoc = strLocSubLoc + " AND Billmast.SecId =@secId"; }
            // The no-lock hint is placed after every joined table except voucher.
            string noLock = Common.Settings.dbNoLockString;

            // When ShrinkType is 1, ACSUBID becomes AcMastId and ACHEADPFIX becomes ' As per
            // details '. When it is 2, ACSUBID becomes AcHeadId. When it is 0 on both account and
            // bill, full detail is kept. Amounts split on DescACMast.ACACTID: '#ACACTCASH' puts
            // voucher DR/CR into DR/CR, anything else puts them into AJDR/AJCR. Example: voucher
            // DR 100 against cash gives DR 100, AJDR 0; against another account it gives DR 0,
            // AJDR 100. Only groups whose four sums total more than zero remain. Bills need R = 0
            // and T = 0.
            string strSQL = "SELECT Billmast.DT,Billmast.UN,Billmast.UC,voucher.ACMASTID, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN voucher.ACMASTID ELSE voucher.ACHEADID END As ACHEADID, CASE WHEN Account.ShrinkType=1  OR Billmast.ShrinkType = 1 THEN voucher.AcMastId ELSE CASE WHEN Account.ShrinkType=2 OR BillMast.ShrinkType= 2 THEN voucher.AcHeadId ELSE voucher.AcSubId END END As ACSUBID, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN '' ELSE VOUCHER.VOUCHERID  end AS VOUCHERID , CASE WHEN Account.ShrinkType<>0 THEN '' ELSE VoucherBillType.pfix  END AS ABRIVATION, CASE WHEN Account.ShrinkType<>0 THEN '' ELSE Narration.Narration END AS NARRATION, CASE WHEN Account.ShrinkType<>0 THEN '' ELSE Billmast.BillmastId END AS BILLMASTID, Account.ACCOUNT,Account.ACCOUNTK,Account.PrintOrder,Account.Pname, CASE WHEN Account.ShrinkType=1  OR Billmast.ShrinkType =1 THEN ' As per details '  ELSE achead.pfix END AS ACHEADPFIX, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE AcSub.Account END AS ACNO, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE AcSub.ShortAc END AS ShortAc, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN '' ELSE AcSub.Pfix END AS AcSubPfix, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN '' ELSE AcSub.Pzero END AS AcSubPzero, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN 0 ELSE ISNULL(AcSub.Vcno,0) END AS AcSubVcNo, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN '' ELSE AcSub.Sfix END AS AcSubSfix, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE AcSub.Name END AS NAME , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE AcMastK.NameK END AS NAMEK , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE voucher.Remark END AS REMARKS, CASE WHEN Account.ShrinkType<>0 THEN  '' ELSE Billmast.BillNo end AS BILLNO, CASE WHEN Account.ShrinkType<>0 THEN  '' ELSE Billmast.pFIX end AS BILLPFIX, CASE WHEN Account.ShrinkType<>0 THEN  0 ELSE Billmast.vCNO end AS BILLVCNO, CASE WHEN Account.ShrinkType<>0 THEN  '' ELSE Billmast.SFIX end AS BILLSFIX, CASE WHEN Account.ShrinkType<>0 THEN '' ELSE Billmast.MId end As MID, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE PartyAll.Pfix  end As PartyNoPfix, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN 0 ELSE PartyAll.Vcno  end As PartyNoVcno, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE PartyAll.Sfix  end As PartyNoSfix, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE PartyAll.PartyNo  end As PartyNo, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE voucher.CqLeafNo END AS CqLeafNo, SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.DR ELSE 0.00 END ) AS DR, SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 ELSE VOUCHER.DR END ) AS AJDR, SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.CR ELSE 0.00 END ) AS CR, SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 ELSE VOUCHER.CR END ) AS AJCR  FROM Billmast " + noLock + " INNER JOIN voucher ON Billmast.BillmastId = voucher.BillMastId AND Voucher.R = 0  LEFT OUTER JOIN Narration " + noLock + " ON Billmast.BillmastId = Narration.BillMastId AND Narration.R = 0  LEFT OUTER JOIN VoucherBillType " + noLock + " ON Billmast.VcTypeSubId = VoucherBillType.VoucherbilltypeId AND VoucherBillType.R = 0  LEFT OUTER JOIN AcSub " + noLock + " ON voucher.AcSubId = AcSub.AcMastId AND AcSub.R = 0  LEFT OUTER JOIN AcMastK " + noLock + " ON Acsub.AcMastId = AcmastK.AcmastId AND AcmastK.R = 0 AND AcmastK.Lang = '" + Common.Settings.generalSetting.lang + "' LEFT OUTER JOIN AcHead " + noLock + " ON voucher.AcHeadId = AcHead.AcMastId AND AcHead.R = 0  LEFT OUTER JOIN Account " + noLock + " ON voucher.AcMastId = Account.AcMastId AND Account.R = 0  LEFT OUTER JOIN DescACMast " + noLock + " ON VOUCHER.DescAcMastId = DescACMast.ACMASTID AND DescACMast.R = 0  LEFT OUTER JOIN PartyAll " + noLock + " ON AcSub.PartyMastId = PartyAll.PartyMastId  WHERE Billmast.R = 0 AND Billmast.T = 0  AND Voucher.Dt >= @fromDate AND Voucher.Dt<=@toDate AND ISNULL(ACCOUNT.ACACTID,'') != '#ACACTCASH' AND " + strLocSubLoc + " GROUP BY Billmast.Dt,voucher.AcMastId,  CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN voucher.AcMastId ELSE voucher.AcHeadId END ,  CASE WHEN Account.ShrinkType=1 OR Billmast.ShrinkType = 1 THEN voucher.AcMastId ELSE  CASE WHEN Account.ShrinkType=2 OR BillMast.ShrinkType= 2 THEN voucher.AcHeadId ELSE voucher.AcSubId END END ,  CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN '' ELSE VOUCHER.VOUCHERID  end  ,  Billmast.UN,Billmast.UC, CASE WHEN Account.ShrinkType<>0 THEN '' ELSE VoucherBillType.pfix  END ,  CASE WHEN Account.ShrinkType<>0 THEN '' ELSE Narration.Narration END ,  CASE WHEN Account.ShrinkType<>0 THEN '' ELSE Billmast.BillmastId END ,  Account.Account,Account.AccountK,Account.PrintOrder,Account.Pname,  CASE WHEN Account.ShrinkType=1  OR Billmast.ShrinkType =1 THEN ' As per details '  ELSE achead.pfix END ,  CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE AcSub.Account END ,  CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE AcSub.ShortAc END , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN '' ELSE AcSub.Pfix END , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN 0 ELSE ISNULL(AcSub.Vcno,0) END , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN '' ELSE AcSub.Sfix END , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE AcSub.Name END  ,  CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE AcmastK.NameK END  ,  CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE voucher.Remark END ,  CASE WHEN Account.ShrinkType<>0 THEN  '' ELSE Billmast.BillNo end ,  CASE WHEN Account.ShrinkType<>0 THEN  '' ELSE Billmast.pFIX end , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN '' ELSE AcSub.Pzero END , CASE WHEN Account.ShrinkType<>0 THEN  0 ELSE Billmast.vCNO end , CASE WHEN Account.ShrinkType<>0 THEN  '' ELSE Billmast.SFIX end , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE PartyAll.Pfix  end , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN 0 ELSE PartyAll.Vcno  end , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE PartyAll.Sfix  end , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE PartyAll.PartyNo end , CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <> 0 THEN '' ELSE voucher.CqLeafNo END , CASE WHEN Account.ShrinkType<>0 THEN '' ELSE Billmast.MId end  HAVING SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.DR ELSE 0.00 END ) +  SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 ELSE VOUCHER.DR END ) +  SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN VOUCHER.CR ELSE 0.00 END ) +  SUM(CASE DescACMast.ACACTID WHEN  '#ACACTCASH' THEN 0.00 ELSE VOUCHER.CR END ) > 0 ORDER BY Account.Pname";

            // The query already ends with ORDER BY Account.Pname, so the text appended below
            // extends that sort with secondary keys.
            ConfigMastDB configMast = new ConfigMastDB(_loginModel);
            // The user's configuration value for "#CM547" picks which numbering sorts first.
            int configValue = (int)configMast.getConfigNByID("#CM547", _loginModel.UserId);
            // Value 1 sorts by sub-account prefix/number/suffix before the bill's. Any other value
            // sorts by bill prefix/number/suffix first.
            if (configValue == 1)
            {
                strSQL = strSQL + ",CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN '' ELSE AcSub.Pfix END,  CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN 0 ELSE ISNULL(AcSub.Vcno,0) END, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN '' ELSE AcSub.Sfix END, CASE WHEN Account.ShrinkType<>0 THEN  '' ELSE Billmast.pFIX end, CASE WHEN Account.ShrinkType<>0 THEN  0 ELSE Billmast.vCNO end , CASE WHEN Account.ShrinkType<>0 THEN  '' ELSE Billmast.SFIX end";
            }
            else
            {
                strSQL = strSQL + ",CASE WHEN Account.ShrinkType<>0 THEN  '' ELSE Billmast.pFIX end, CASE WHEN Account.ShrinkType<>0 THEN  0 ELSE Billmast.vCNO end , CASE WHEN Account.ShrinkType<>0 THEN  '' ELSE Billmast.SFIX end, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN '' ELSE AcSub.Pfix END,  CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN 0 ELSE ISNULL(AcSub.Vcno,0) END, CASE WHEN Account.ShrinkType<>0 OR Billmast.ShrinkType <>0 THEN '' ELSE AcSub.Sfix END";
            }

            DataBase db = new DataBase(_loginModel);
            DataSet ds;
            DbCommand dbCommand = db.getSqlStringCommand(strSQL);
            // locId and secId are bound even when they are "#ALL" and the condition does not
            // reference them.
            db.addInParameter(dbCommand, "@locId", DbType.String, locId);
            db.addInParameter(dbCommand, "@secId", DbType.String, secId);
            db.addInParameter(dbCommand, "@fromDate", DbType.String, fromDate);
            db.addInParameter(dbCommand, "@toDate", DbType.String, toDate);
            using (IDbConnection dbConnection = db.GetConnection())
            {
                ds = db.ExecuteDataset(dbConnection, dbCommand);

            }

            return ds;
        }
        #endregion

    }
}
