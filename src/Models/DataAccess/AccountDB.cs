/*
 * Reads ledger account data for reports and lookups, and updates one loan field. Every method
 * builds its own DataBase from the shared _loginModel, creates a SQL text or stored-procedure
 * command, binds named parameters and runs it. Most methods open a connection in a using block for
 * that single call. Some methods accept the caller's connection or transaction, so the query runs
 * inside work the caller already has open; getTotAcBalance passes them on to getBalSheetByAcmastID
 * before it runs its own query. Several overloads take the year start date from
 * _loginModel.LocModel. Reports return DataSets, and lookups turn scalar results into typed values
 * with fallbacks.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OracleClient;
using DataAccess;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Linq;
using System.Security.Cryptography;
using Common;
namespace DataAccess
{
    public partial class AccountDB
    {
        #region Trailbalance
        /// <summary>
        /// Returns every Account row with BalSheet = 2, sorted by parent print order and then by
        /// the row's own print order. Each row gets a Balance that the AcTrade database function
        /// computes for the date range, location and section. ISNULL turns a NULL result into 0, so
        /// a caller can sum Balance without null checks.
        /// </summary>
        public DataSet getTradingAccount(string fromDate, string toDate, string strLocID, string strSecID, string condiString,string orderString)
        {
            DataBase _DataBase = new DataBase(_loginModel);
            // The function name is built from Settings.dbFuncPfix, and Settings.dbNoLockString is
            // spliced in after the table name, so both settings must fit the target database. The
            // dates are bound as strings, which leaves their conversion to the database.
            string commandString = "SELECT AcMastId, Account, AcSuperId, BalSheet, AcActId, AcParentId, Pfix, AcParentPrintOrder, Type, PrintOrder, AcparentName,  ISNULL(" + Settings.dbFuncPfix + "AcTrade(AcmastId,@fromDate,@toDate,@strLocID,@strSecID,0),0) AS Balance  FROM Account  " + Settings.dbNoLockString + "  WHERE BalSheet = 2 ORDER BY AcParentPrintOrder,PrintOrder";
            DataSet ds;
            DbCommand dbCommand = _DataBase.getSqlStringCommand(commandString);
            _DataBase.addInParameter(dbCommand, "@fromDate", DbType.String, fromDate);
            _DataBase.addInParameter(dbCommand, "@toDate", DbType.String, toDate);
            _DataBase.addInParameter(dbCommand, "@strLocID", DbType.String, strLocID);
            _DataBase.addInParameter(dbCommand, "@strSecID", DbType.String, strSecID);
            // The DataSet is filled before the using block disposes the connection, so the
            // returned data stays readable after the connection is gone.
            using (IDbConnection connection = _DataBase.GetConnection())
            {
                ds = _DataBase.ExecuteDataset(connection, dbCommand);
            }
            return ds;

        }

        /// <summary>
        /// Same query and binding as getTradingAccount except that it keeps Account rows with
        /// BalSheet = 3. Each Balance comes from AcTrade over the same date, location and section
        /// arguments and defaults to 0.
        /// </summary>
        public DataSet getPandL(string fromDate, string toDate, string strLocID, string strSecID, string condiString, string orderSting)
        {
            DataBase _DataBase = new DataBase(_loginModel);
            string commandString = "SELECT AcMastId, Account, AcSuperId, BalSheet, AcActId, AcParentId, Pfix, AcParentPrintOrder, Type, PrintOrder, AcparentName,  ISNULL(" + Settings.dbFuncPfix + "AcTrade(AcmastId,@fromDate,@toDate,@strLocID,@strSecID,0),0) AS Balance  FROM Account  " + Settings.dbNoLockString + " WHERE BalSheet = 3 ORDER BY AcParentPrintOrder,PrintOrder";
            DataSet ds;
            DbCommand dbCommand = _DataBase.getSqlStringCommand(commandString);
            _DataBase.addInParameter(dbCommand, "@fromDate", DbType.String, fromDate);
            _DataBase.addInParameter(dbCommand, "@toDate", DbType.String, toDate);
            _DataBase.addInParameter(dbCommand, "@strLocID", DbType.String, strLocID);
            _DataBase.addInParameter(dbCommand, "@strSecID", DbType.String, strSecID);
            using (IDbConnection connection = _DataBase.GetConnection())
            {
                ds = _DataBase.ExecuteDataset(connection, dbCommand);
            }
            return ds;
        }

        /// <summary>
        /// Looks up the Account column of AcMast by id. A null scalar, which comes back when no row
        /// matches, gives an empty string. DBNull.ToString() also gives an empty string, so a NULL
        /// name reads the same as a missing one.
        /// </summary>
        public string getAcNameByAcSubId(string acSubID)
        {
            DataBase _DataBase = new DataBase(_loginModel);
            string commandString = "SELECT AcMast.Account FROM AcMast  " + Settings.dbNoLockString + " WHERE  AcMast.AcmastId =@acSubID";
            object obj;
            DbCommand dbCommand = _DataBase.getSqlStringCommand(commandString);
            _DataBase.addInParameter(dbCommand, "@acSubID", DbType.String, acSubID);
            using (IDbConnection connection = _DataBase.GetConnection())
            {
                obj = _DataBase.ExecuteScalar(connection, dbCommand);

            }
            return obj == null ? string.Empty : obj.ToString ();
        }

        

        /// <summary>
        /// Pairs each sales account with the output-tax accounts of the same TaxGroup. TOTSALES
        /// keeps accounts whose VatClass is SALE. TOTVOUTPUT keeps those with OUTPUT or OUTPUTCST.
        /// Both derived tables take the caller's condiString and an amount from AcTrade.
        /// </summary>
        public DataSet getSummerisedAcSalesWithTaxBreakUp(string fromDate, string toDate, string strLocID, string strSecID, string condiString, string orderString)
        {
            DataBase _DataBase = new DataBase(_loginModel);
            // The VatType clause is appended with " AND ", so condiString must be a complete,
            // non-empty SQL predicate over Account or VatClass columns.
            string saleFilter = condiString + " AND VatClass.VatType = 'SALE'";
            string strSales = "(SELECT Account.vatClassId,Account.Account,VatClass.TaxGroup, ISNULL(" + Settings.dbFuncPfix + "AcTrade(Account.AcmastId,@fromDate,@toDate,@strLocID,@strSecID,0),0) AS Amount  FROM Account  " + Settings.dbNoLockString + "  INNER JOIN  VatClass  " + Settings.dbNoLockString + "  ON Account.vatClassId = VatClass.VatClassId  WHERE " + saleFilter + " ) AS TOTSALES";
            
            string outPutFilter = condiString + " AND VatClass.VatType IN ('OUTPUT','OUTPUTCST')";
            string strOutPut="(SELECT Account.vatClassId,Account.Account,VatClass.TaxGroup, ISNULL(" + Settings.dbFuncPfix + "AcTrade(Account.AcmastId,@fromDate,@toDate,@strLocID,@strSecID,0),0) AS Amount  FROM Account  " + Settings.dbNoLockString + "  INNER JOIN  VatClass  " + Settings.dbNoLockString + "  ON Account.vatClassId = VatClass.VatClassId  WHERE " + outPutFilter + " ) AS TOTVOUTPUT";
            // The LEFT OUTER JOIN keeps every sales row. When no output-tax account shares its
            // TaxGroup, Vaccount and Vamount come back NULL. When two output-tax accounts share
            // the group, the sales row appears twice, once for each.
            string tXMLQS = "SELECT TOTSALES.Account,TOTSALES.TaxGroup,TOTSALES.Amount, TOTVOUTPUT.Account AS Vaccount,TOTVOUTPUT.TaxGroup,TOTVOUTPUT.Amount As Vamount  FROM " + strSales + " LEFT OUTER JOIN " + strOutPut + " ON TOTSALES.TaxGroup = TOTVOUTPUT.TaxGroup ";
            DataSet ds;
            DbCommand dbCommand = _DataBase.getSqlStringCommand(tXMLQS);
            _DataBase.addInParameter(dbCommand, "@fromDate", DbType.String, fromDate);
            _DataBase.addInParameter(dbCommand, "@toDate", DbType.String, toDate);
            _DataBase.addInParameter(dbCommand, "@strLocID", DbType.String, strLocID);
            _DataBase.addInParameter(dbCommand, "@strSecID", DbType.String, strSecID);
            using (IDbConnection connection = _DataBase.GetConnection())
            {
                ds = _DataBase.ExecuteDataset(connection, dbCommand);
            }
            return ds;
        }
        /// <summary>
        /// Lists bill voucher lines for VcTypeId '#3' or '#123' within the date range, where
        /// Billmast, voucher, BillTypeSet and NoMast rows all have R = 0. Each line's amount goes
        /// to one pair of columns: Vdr/VCr when the account's VatType is OUTPUT or OUTPUTCST, and
        /// dr/Cr otherwise. The voucher line that posts to the bill's own account is left out.
        /// </summary>
        public DataSet getAcSalesRegWithTaxBreakUp(string fromDate, string toDate, string strLocID, string strSecID, string condiString, string orderString)
        {
            DataBase _DataBase = new DataBase(_loginModel);

            // The filter starts as "1=1" so the section clause can always be appended with " AND
            // ". With strLocID "#ALL" and strSecID "S1" it becomes "1=1 AND Billmast.SecId
            // =@strSecID". With "L1" and "#ALL" the location clause replaces "1=1", and the result
            // is just "Billmast.LocId =@strLocID".
            string strFilter = "1=1";
            if (strLocID != "#ALL")
            {
                strFilter = "Billmast.LocId =@strLocID";
            }
            if (strSecID != "#ALL")
            {
                strFilter = strFilter + " AND Billmast.SecId =@strSecID";
            }
            // The dr/Cr CASE tests for a NULL VatType explicitly. Accounts without a VatClass have
            // a NULL VatType, which makes the != comparisons unknown, and without the test their
            // amounts would land in neither pair. The TaxGroup column falls back to the account
            // name for the same accounts. Ordering by VcTypeId descending puts '#3' bills before
            // '#123' bills, because '3' sorts after '1'.
            string tXMLQS = "SELECT Billmast.BillmastId, Billmast.Dt, Billmast.BillNo, Billmast.VcNo,  Billmast.RefNo, Billmast.LocId,  Billmast.SecId, Billmast.VcTypeId,  Billmast.VcTypeSubId,  CASE WHEN VatClass.VatType = 'OUTPUT' OR VatClass.Vattype = 'OUTPUTCST' THEN Voucher.Dr else 0 end As Vdr,  CASE WHEN VatClass.VatType = 'OUTPUT' OR VatClass.Vattype = 'OUTPUTCST' THEN Voucher.Cr else 0 end As VCr,  CASE WHEN VatClass.VatType is null or (VatClass.VatType != 'OUTPUT' AND VatClass.Vattype != 'OUTPUTCST') THEN Voucher.Dr else 0 end As dr,  CASE WHEN VatClass.VatType is null or (VatClass.VatType != 'OUTPUT' AND VatClass.Vattype != 'OUTPUTCST') THEN Voucher.Cr else 0 end As Cr,  voucher.AcMastId, AccountGrp.PrintOrder As PrintOrderGrp, Account.Account, Account.vatClassId,Account.PrintOrder,  CASE WHEN VatClass.VatClassId IS NULL THEN Account.Account ELSE VatClass.TaxGroup END AS TaxGroup,  VoucherBillType.Name AS VoucherBillTypeName,Nomast.Abrv AS NoAbrv FROM Billmast  " + Settings.dbNoLockString + " INNER JOIN voucher  " + Settings.dbNoLockString + "  ON Billmast.BillmastId = voucher.BillMastId  AND VOUCHER.ACMASTID <> BILLMAST.ACMASTID AND Voucher.R = 0   INNER JOIN Account  " + Settings.dbNoLockString + "  ON voucher.AcMastId = Account.AcMastId  INNER JOIN AccountGrp  " + Settings.dbNoLockString + "  ON Account.AcParentId = AccountGrp.AcmastId  LEFT OUTER JOIN  VatClass  " + Settings.dbNoLockString + "  ON Account.vatClassId = VatClass.VatClassId  INNER JOIN BilltypeSet  " + Settings.dbNoLockString + "  ON  Billmast.VctypesUBID = BillTypeSet.AllmastID AND BillTypeSet.R = 0  INNER JOIN VoucherBillType  " + Settings.dbNoLockString + "  ON Billmast.VcTypeSubId = VoucherBillType.VoucherBillTypeID  INNER JOIN  NoMast " + Settings.dbNoLockString + " ON Billmast.NomastId = Nomast.NomastId AND Nomast.R = 0   WHERE Billmast.R = 0 AND Billmast.T = 0 AND Billmast.Dt >=@fromDate AND  Billmast.Dt <=@toDate AND " + strFilter + " AND (Billmast.VcTypeiD = '#3' or Billmast.VcTypeiD='#123' )  ORDER BY Billmast.VcTypeiD desc ,Billmast.Dt,Billmast.Vcno,AccountGrp.PrintOrder,Account.PrintOrder ";

            DataSet ds;
            DbCommand dbCommand = _DataBase.getSqlStringCommand(tXMLQS);
            // All four parameters are bound even when the filter does not refer to @strLocID or
            // @strSecID.
            _DataBase.addInParameter(dbCommand, "@strLocID", DbType.String, strLocID);
            _DataBase.addInParameter(dbCommand, "@strSecID", DbType.String, strSecID);
            _DataBase.addInParameter(dbCommand, "@fromDate", DbType.String, fromDate);
            _DataBase.addInParameter(dbCommand, "@toDate", DbType.String, toDate);
            using (IDbConnection connection = _DataBase.GetConnection())
            {
                ds = _DataBase.ExecuteDataset(connection, dbCommand);


            }
            return ds;
        }

       
        #endregion
        #region Get balsheet by acmastid
        /// <summary>
        /// To Get balsheet by acmastid
        /// </summary>
        /// <param name="acmastID"></param>
        /// <param name="myconnection"></param>
        /// <param name="mytran"></param>
        /// <returns></returns>
        public int getBalSheetByAcmastID(string acmastID, IDbConnection myconnection, IDbTransaction mytran)
        {
            // Reads BalSheet for one account. It runs on the caller's connection or transaction
            // when either is given, and otherwise on a connection of its own.
            DataBase _DataBase = new DataBase(_loginModel);
            string commandString = "SELECT BalSheet FROM Account  " + Settings.dbNoLockString + " WHERE AcmastID =@acmastID";
            object obj;
            DbCommand dbCommand = _DataBase.getSqlStringCommand(commandString);
            _DataBase.addInParameter(dbCommand, "@acmastID", DbType.String, acmastID);
            // With no connection and no transaction, a private connection is opened and disposed.
            // When a transaction is given it takes precedence over the connection, so the read
            // happens inside that transaction and sees its pending changes.
            if (myconnection == null && mytran == null)
            {
                using (IDbConnection connection = _DataBase.GetConnection())
                {
                    obj = _DataBase.ExecuteScalar(connection, dbCommand);

                }
            }
            else
            {
                if (mytran != null)
                {
                    obj = _DataBase.ExecuteScalar(mytran, dbCommand);

                }
                else
                {
                    obj = _DataBase.ExecuteScalar(myconnection, dbCommand);

                }

            }
            // Only DBNull is mapped to 0. The caller must pass an id that exists in Account,
            // because a missing row leaves obj null, and obj.ToString() then throws before any
            // value is returned.
            return obj == DBNull.Value ? 0 : int.Parse(obj.ToString());
        }
        /// <summary>
        /// Convenience overload that reads on a connection of its own.
        /// </summary>
        public int getBalSheetByAcmastID(string acmastID)
        {
            return getBalSheetByAcmastID(acmastID, null, null);
        }
        #endregion

        #region Total Account Balance

        /// <summary>
        /// To Get Total Head and Sub  Wise Account Balance
        /// </summary>
        /// <param name="acmastID"></param>
        /// <param name="acHeadID"></param>
        /// <param name="acSubID"></param>
        /// <param name="locID"></param>
        /// <param name="secID"></param>
        /// <returns></returns>
        public decimal getTotAcBalance(string acmastID, object acHeadID, object acSubID, string locID, string secID, bool isNonBlAllBal)
        {
            // Defaults the year start to _loginModel.LocModel.yearStartDt and passes neither a
            // connection nor a transaction, so the query opens its own connection.
            return getTotAcBalance(acmastID, acHeadID, acSubID, locID, secID, isNonBlAllBal, _loginModel.LocModel.yearStartDt, null, null);
        }

        public decimal getTotAcBalance(string acmastID, object acHeadID, object acSubID, string locID, string secID, bool isNonBlAllBal, string stryrStartDt)
        {
            return getTotAcBalance(acmastID, acHeadID, acSubID, locID, secID, isNonBlAllBal, stryrStartDt, null, null);
        }
        public decimal getTotAcBalance(string acmastID, object acHeadID, object acSubID, string locID, string secID, bool isNonBlAllBal, string stryrStartDt,IDbConnection myconnection)
        {
            return getTotAcBalance(acmastID, acHeadID, acSubID, locID, secID, isNonBlAllBal, stryrStartDt, myconnection, null);
        }
        public decimal getTotAcBalance(string acmastID, object acHeadID, object acSubID, string locID, string secID, bool isNonBlAllBal, string stryrStartDt, IDbTransaction tran)
        {
            return getTotAcBalance(acmastID, acHeadID, acSubID, locID, secID, isNonBlAllBal, stryrStartDt, null, tran);
        }

        public decimal getTotAcBalance(string acmastID, object acHeadID, object acSubID, string locID, string secID, bool isNonBlAllBal, string stryrStartDt, IDbConnection myconnection, IDbTransaction mytran)
        {
            DataBase _DataBase = new DataBase(_loginModel);
            int balSheet = getBalSheetByAcmastID(acmastID, myconnection, mytran);
            string strWhere = "AcmastId =@acmastID";
            bool isSubAc = false;
            // The ids are typed as object and compared through ToString(), so any id type works. A
            // null or blank head id adds no head filter.
            if (acHeadID != null && acHeadID.ToString () != string.Empty && acHeadID.ToString() != "")
            {
                strWhere = strWhere + " AND AcHeadId =@acHeadID";
            }
            if (acSubID != null && acSubID.ToString() != string.Empty && acSubID.ToString() != "")
            {
                isSubAc = true;
                strWhere = strWhere + " AND AcSubID =@acSubID";
            }
            // A sub-account balance ignores location and section entirely. Without a sub-account,
            // a null, empty or "#ALL" location or section adds no clause.
            if (!isSubAc && locID != null && locID != string.Empty  && locID != "" && locID != "#ALL")
            {
                strWhere = strWhere + " AND LocID = @locID";
            }
            if (!isSubAc && secID != null && secID != string.Empty && secID != "" && secID != "#ALL")
            {
                strWhere = strWhere + " AND SecId =@secID";
            }
            // A sub-account id selects Trig_CurSubAc. Without one, the query reads Trig_CuraC.
            string bTbl = "Trig_CurSubAc";
            if (acSubID == null || acSubID.ToString() == string.Empty || acSubID.ToString() == "")
            {
                bTbl = "Trig_CuraC";
            }
            // The year limit applies only when isNonBlAllBal is false and BalSheet is not 1.
            // Accounts with BalSheet 1, or calls with isNonBlAllBal true, sum over every year. The
            // year is parsed from stryrStartDt with DateTime.Parse in the current culture and
            // spliced into the SQL as an integer.
            if (!isNonBlAllBal && balSheet != 1)
            {
                strWhere = strWhere + " AND YearStartYr>=" + DateTime.Parse(stryrStartDt).Year;
            }
            string qryString = "select sum(cr)-sum(dr) As Balance from " + bTbl + Settings.dbNoLockString + " where " + strWhere;
            object obj;
            DbCommand dbCommand = _DataBase.getSqlStringCommand(qryString);
            // All five parameters are bound whether or not strWhere refers to them. The
            // object-typed ids are bound as strings.
            _DataBase.addInParameter(dbCommand, "@acmastID", DbType.String, acmastID);
            _DataBase.addInParameter(dbCommand, "@acHeadID", DbType.String, acHeadID);
            _DataBase.addInParameter(dbCommand, "@acSubID", DbType.String, acSubID);
            _DataBase.addInParameter(dbCommand, "@locID", DbType.String, locID);
            _DataBase.addInParameter(dbCommand, "@secID", DbType.String, secID);
            if (myconnection == null && mytran == null)
            {
                using (IDbConnection connection = _DataBase.GetConnection())
                {
                    obj = _DataBase.ExecuteScalar(connection, dbCommand);

                }
            }
            else
            {
                if (mytran != null)
                {
                    obj = _DataBase.ExecuteScalar(mytran, dbCommand);

                }
                else
                {
                    obj = _DataBase.ExecuteScalar(myconnection, dbCommand);
                }

            }
            // When no rows match, SUM yields NULL, which arrives as DBNull and is returned as
            // zero. Any other value goes through decimal.Parse of its ToString() in the current
            // culture.
            return obj == DBNull.Value ? decimal.Zero : decimal .Parse ( obj.ToString ());
        }
        /// <summary>
        /// Sums cr - dr in Trig_CurSubAc for AcmastId '#FSD', limited to sub-accounts whose
        /// DEPOSITVIEWALL row has the given ACSUBBASEID. A null, empty or "#ALL" location or
        /// section adds no filter. Connection handling is the same as in getTotAcBalance, and a
        /// NULL sum returns zero.
        /// </summary>
        public decimal getTotDPAcBalanceByAcsubBaseID(string acsubbaseID, string locID, string secID, IDbConnection myconnection, IDbTransaction mytran)
        {
            string chkDeposit = "select sum(cr)-sum(dr) As Balance from  Trig_CurSubAc "+Settings.dbNoLockString +" INNER JOIN DEPOSITVIEWALL "+Settings.dbNoLockString +" ON Trig_CurSubAc.ACSUBID = DEPOSITVIEWALL.ACMASTID  WHERE Trig_CurSubAc.ACMASTID ='#FSD' AND DEPOSITVIEWALL.ACSUBBASEID =@acsubbaseID";
            if (!string.IsNullOrEmpty(locID) && locID != "#ALL")
            {
                chkDeposit = chkDeposit + " AND Trig_CurSubAc.LOCID =@locID";
            }
            if (!string.IsNullOrEmpty(secID) && secID != "#ALL")
            {
                chkDeposit = chkDeposit + " AND Trig_CurSubAc.secID =@secID";
            }
            DataBase _DataBase = new DataBase(_loginModel);
            object obj;
            DbCommand dbCommand = _DataBase.getSqlStringCommand(chkDeposit);
            _DataBase.addInParameter(dbCommand, "@acsubbaseID", DbType.String, acsubbaseID);
            _DataBase.addInParameter(dbCommand, "@locID", DbType.String, locID);
            _DataBase.addInParameter(dbCommand, "@secID", DbType.String, secID);
            if (myconnection == null && mytran == null)
            {
                using (IDbConnection connection = _DataBase.GetConnection())
                {
                    obj = _DataBase.ExecuteScalar(connection, dbCommand);
                }
            }
            else
            {
                if (mytran != null)
                {
                    obj = _DataBase.ExecuteScalar(mytran, dbCommand);

                }
                else
                {
                    obj = _DataBase.ExecuteScalar(myconnection, dbCommand);
                }

            }
            return obj == DBNull.Value ? decimal.Zero : decimal.Parse(obj.ToString());
        }


        #endregion


        /// <summary>
        /// Returns ACMASTID, ACCOUNT and PFIX for Account rows with TYPE = 2 that match
        /// paraCondiString, sorted by name. The predicate is spliced into the SQL text after " AND
        /// ", so it must be a complete condition on Account columns.
        /// </summary>
        public DataSet getInvalidAcList(string paraCondiString)
        {
            string commandString = "SELECT ACMASTID,ACCOUNT,PFIX  FROM Account  " + Settings.dbNoLockString + "  WHERE TYPE = 2 AND " + paraCondiString + " ORDER BY ACCOUNT";
            DataBase _DataBase = new DataBase(_loginModel);
            DataSet ds;
            using (IDbConnection connection = _DataBase.GetConnection())
            {
                ds = _DataBase.ExecuteDataset(connection, CommandType.Text, commandString);
            }
            return ds;
        }
       /// <summary>
       /// Returns true only when HasSubAc equals 1. A missing account or a NULL value returns
       /// false, and so does any other number.
       /// </summary>
       public bool isHasSubAc(string acmastId)
        {
            string commandString = "SELECT Account.HasSubAc FROM Account  " + Settings.dbNoLockString + " WHERE Account.AcmastId =@acmastId";
            object obj;
            DataBase _DataBase = new DataBase(_loginModel);
            DbCommand dbCommand = _DataBase.getSqlStringCommand(commandString);
            _DataBase.addInParameter(dbCommand, "@acmastId", DbType.String, acmastId);
            using (IDbConnection connection = _DataBase.GetConnection())
            {
                obj = _DataBase.ExecuteScalar(connection, dbCommand);


            }
            if (obj == null || obj == DBNull.Value)
            {
                return false;
            }
            return int.Parse(obj.ToString()) == 1;
        }

       /// <summary>
       /// Returns true when AcMast has a row with this id whose R and T are both 0. Only the null
       /// check on the scalar decides the answer.
       /// </summary>
       public bool isAcmastId(string acmastId)
       {

           string commandString = "SELECT Acmast.AcmastId FROM Acmast  " + Settings.dbNoLockString + " WHERE R=0 AND T = 0 AND  Acmast.AcmastId =@acmastId";
           object obj;
           DataBase _DataBase = new DataBase(_loginModel); 
           DbCommand dbCommand = _DataBase.getSqlStringCommand(commandString);
           _DataBase.addInParameter(dbCommand, "@acmastId", DbType.String, acmastId);
           using (IDbConnection connection = _DataBase.GetConnection())
           {
               obj = _DataBase.ExecuteScalar(connection, dbCommand);


           }
           return obj != null;
       
       
       }
       /// <summary>
       /// Returns true only when LinkSub equals 1. There is no null guard, so the account must
       /// exist and LinkSub must hold a number.
       /// </summary>
       public bool isLinkSub(string acmastId)
       {
           string commandString = "SELECT Account.LinkSub FROM Account  " + Settings.dbNoLockString + " WHERE Account.AcmastId =@acmastId";
           object obj;
           DataBase _DataBase = new DataBase(_loginModel);
           DbCommand dbCommand = _DataBase.getSqlStringCommand(commandString);
           _DataBase.addInParameter(dbCommand, "@acmastId", DbType.String, acmastId);
           using (IDbConnection connection = _DataBase.GetConnection())
           {
               obj = _DataBase.ExecuteScalar(connection, dbCommand);
           }
           return int.Parse(obj.ToString()) == 1;
       }

       #region IsBillToBill
       /// <summary>
       /// Reads BillToBill on the caller's connection, or on a private one when myconnection is
       /// null. Any non-zero value gives true. The account must exist, because the result is parsed
       /// without a null check.
       /// </summary>
       public bool isBillToBill(string acmastId, IDbConnection myconnection)
       {
           string commandString = "SELECT  BillToBill FROM Account  " + Settings.dbNoLockString + " WHERE Account.AcmastId =@acmastId";
           object obj;
           DataBase _DataBase = new DataBase(_loginModel);
           DbCommand dbCommand = _DataBase.getSqlStringCommand(commandString);
           _DataBase.addInParameter(dbCommand, "@acmastId", DbType.String, acmastId);
           if (myconnection == null)
           {
               using (IDbConnection connection = _DataBase.GetConnection())
               {
                   obj = _DataBase.ExecuteScalar(connection, dbCommand);

               }
           }
           else
           {
               obj = _DataBase.ExecuteScalar(myconnection, dbCommand);

           }
           return int.Parse(obj.ToString()) == 0 ? false : true ;
       }
       #endregion


       /// <summary>
       /// Reads IsLnUsedMast from the ACHDEXTRA row with R = 0 for the account. No matching row
       /// gives false, 1 gives true, and any other number gives false. The caller's connection is
       /// used when one is given.
       /// </summary>
       public bool isLnUsedMast(string acmastID, IDbConnection myconnection)
       {
           string commandString = "select achdextra.IsLnUsedMast FROM Account INNER JOIN ACHDEXTRA  ON Account.ACMASTID = ACHDEXTRA.ACMASTID AND ACHDEXTRA.R = 0  WHERE Account.ACMASTID =@acmastID";
           object obj;
           DataBase _DataBase = new DataBase(_loginModel);
           DbCommand dbCommand = _DataBase.getSqlStringCommand(commandString);
           _DataBase.addInParameter(dbCommand, "@acmastID", DbType.String, acmastID);
           if (myconnection == null)
           {
               using (IDbConnection connection = _DataBase.GetConnection())
               {
                   obj = _DataBase.ExecuteScalar(connection, dbCommand);

               }
           }
           else
           {
               obj = _DataBase.ExecuteScalar(myconnection, dbCommand);

           }
           if (obj == null)
           {
               return false;
           }
           else
           {
               return int.Parse(obj.ToString()) == 1 ? true : false ;
           }
           
       }

        /// <summary>
        /// balSheet of account     
        /// </summary>
        /// <param name="acmastId"></param>
        /// <returns></returns>
       public int balSheet(string acmastId)
       {
           // Same BalSheet query as getBalSheetByAcmastID, but always on its own connection and
           // with no DBNull fallback, so the account must exist and its value must be non-null.
           string commandString = "SELECT BalSheet FROM Account  " + Settings.dbNoLockString + " WHERE AcmastId =@acmastId";
           object obj;
           DataBase _DataBase = new DataBase(_loginModel);
           DbCommand dbCommand = _DataBase.getSqlStringCommand(commandString);
           _DataBase.addInParameter(dbCommand, "@acmastId", DbType.String, acmastId);
           using (IDbConnection connection = _DataBase.GetConnection())
           {
               obj = _DataBase.ExecuteScalar(connection, dbCommand);


           }
           return int.Parse(obj.ToString());
       }

       #region get PaySalDmdMastID (acmastId)
       /// <summary>
       /// Returns PaySalDmdMastID as text. A missing row and a NULL value both give an empty
       /// string.
       /// </summary>
       public string getPaySalDmdMastID(string acmastId)
       {
           string commandString = "SELECT Account.PaySalDmdMastID FROM Account  " + Settings.dbNoLockString + " WHERE Account.AcmastId =@acmastId";
           object obj;
           DataBase _DataBase = new DataBase(_loginModel);
           DbCommand dbCommand = _DataBase.getSqlStringCommand(commandString);
           _DataBase.addInParameter(dbCommand, "@acmastId", DbType.String, acmastId);
           using (IDbConnection connection = _DataBase.GetConnection())
           {
               obj = _DataBase.ExecuteScalar(connection, dbCommand);


           }
           return obj == null || obj == DBNull.Value ? string.Empty : obj.ToString();
       }
       #endregion

       /// <summary>
       /// Runs the caller's complete SQL text as is, on a connection opened and disposed here.
       /// </summary>
       public DataSet getByCommandString(string cmdString)
       {
           DataSet ds;
           DataBase _DataBase = new DataBase(_loginModel);
           using (IDbConnection connection = _DataBase.GetConnection())
           {

               ds = _DataBase.ExecuteDataset(connection, CommandType.Text, cmdString);

           }
           return ds;
       }

       /// <summary>
       /// Same as the overload above, but on the caller's connection, whose lifetime stays with the
       /// caller.
       /// </summary>
       public DataSet getByCommandString(string cmdString, IDbConnection connection)
       {
           DataBase _DataBase = new DataBase(_loginModel);
           DataSet ds = _DataBase.ExecuteDataset(connection, CommandType.Text, cmdString);

           return ds;
       }
       #region Relationship profile
       /// <summary>
       /// Counts type-3 Acsub rows for each parent account name and location. The grouping is by
       /// account name, not by id, so two parents with the same name are counted together.
       /// </summary>
       public DataSet getAccountCounts()
        {
            string qryString = "select account.account,Acsub.locid,count(Acsub.account) as NoofAc FROM Acsub INNER JOIN account  ON acsub.ACParentId = account.Acmastid    WHERE acsub.type = 3  group by account.Account,acsub.locid ";
            DataSet ds;
            DataBase _DataBase = new DataBase(_loginModel);
            using (IDbConnection connection = _DataBase.GetConnection())
            {
                ds = _DataBase.ExecuteDataset(connection, CommandType.Text, qryString);

            }
            return ds;



        }
        #endregion

       #region To Get Deposit Interest Calc Type
       /// <summary>
       /// Reads DpIntCalcType for the account. When no row matches, the scalar is null and 0 is
       /// returned.
       /// </summary>
       public int getDpIntCalcType(string acmastID)
       {
           string commandString = "SELECT DpIntCalcType FROM Account " + Settings.dbNoLockString + " WHERE AcmastId =@acmastID";
           object obj;
           DataBase _DataBase = new DataBase(_loginModel);
           DbCommand dbCommand = _DataBase.getSqlStringCommand(commandString);
           _DataBase.addInParameter(dbCommand, "@acmastID", DbType.String, acmastID);
           using (IDbConnection connection = _DataBase.GetConnection())
           {
               obj = _DataBase.ExecuteScalar(connection, dbCommand);

           }
           return obj == null ? 0 : int.Parse(obj.ToString());
       }
       #endregion


       /// <summary>
       /// Returns the highest ACMASTID among AcMast rows with TYPE = 2, as text. When there are no
       /// such rows, MAX yields NULL, which reaches ToString() as DBNull and becomes an empty
       /// string.
       /// </summary>
       public string getMaxAcmastID()
       {
           string commandString = @"SELECT MAX(ACMASTID) AS MAXACMASTID FROM ACMAST WHERE TYPE = 2";
           object obj;
           DataBase _DataBase = new DataBase(_loginModel);
           using (IDbConnection connection = _DataBase.GetConnection())
           {
               obj = _DataBase.ExecuteScalar(connection, CommandType.Text, commandString);
           }
           return obj.ToString();

       }

       /// <summary>
       /// The scalar is unboxed straight to int, so the account must exist and Type must come back
       /// as a 32-bit integer. A missing row, a NULL or another numeric type throws.
       /// </summary>
       public int getTypeByAcmastID(string acmastID)
       {
           string commandString = "SELECT Type FROM Acmast " + Settings.dbNoLockString + "WHERE AcmastId =@acmastID";
           int type;
           DataBase _DataBase = new DataBase(_loginModel);
           DbCommand dbCommand = _DataBase.getSqlStringCommand(commandString);
           _DataBase.addInParameter(dbCommand, "@acmastID", DbType.String, acmastID);
           using (IDbConnection connection = _DataBase.GetConnection())
           {

               type = (int)_DataBase.ExecuteScalar(connection, dbCommand);

           }
           return type;

       }

       /// <summary>
       /// Sets NpaLnCode on every Loan row whose AcMast row has the given AcParentId, using SQL
       /// Server's UPDATE ... FROM join form. The count of affected rows is not returned.
       /// </summary>
       public void updateNpaLnCode(string acParentId, string npaLnCode)
       {
           string qryString = "UPDATE Loan SET NpaLnCode =@npaLnCode FROM Acmast INNER JOIN Loan ON ACMAST.ACMASTID = LOAN.ACMASTID  WHERE ACMAST.ACPARENTID = @acParentId";
           DataBase _DataBase = new DataBase(_loginModel);
           DbCommand dbCommand = _DataBase.getSqlStringCommand(qryString);
           _DataBase.addInParameter(dbCommand, "@npaLnCode", DbType.String, npaLnCode);
           _DataBase.addInParameter(dbCommand, "@acParentId", DbType.String, acParentId);
           using (IDbConnection connection = _DataBase.GetConnection())
           {
               _DataBase.ExecuteNonQuery(connection, dbCommand);

           }
       }

       /// <summary>
       /// Lists live bill voucher lines with party and sub-account details, filtered by the
       /// caller's predicate. When no order is given, rows sort by party number and then by name.
       /// The LEFT OUTER JOIN to Deposit keeps sub-accounts that have no deposit, with NULL DpDt
       /// and DpAmt. A sub-account with several deposits repeats each voucher line once per
       /// deposit.
       /// </summary>
       public DataSet getLinkedTranListPartyWise(string filterString, string orderString)
       {
           if (string.IsNullOrEmpty(orderString))
           {
               orderString = "AcSubAll.PartyNo,AcSubAll.Name";
           }
           // filterString is appended after " AND " and orderString after ORDER BY, so both must
           // be valid SQL fragments. filterString must not be empty.
           string qryString = "SELECT  Billmast.Dt,  voucher.Dr, voucher.Cr, AcSubAll.AcmastId, AcSubAll.Account, AcSubAll.salute, AcSubAll.Name, AcSubAll.Prelation, AcSubAll.Pname, AcSubAll.AcParentName, AcSubAll.AcPfix,   AcSubAll.DoorNo, AcSubAll.Add1, AcSubAll.Add2, AcSubAll.Add3, AcSubAll.PinCode, AcSubAll.POST, AcSubAll.PanNo, AcSubAll.VoterIdNo,  AcSubAll.PassportNo, AcSubAll.RationCrdNo, AcSubAll.DLNo, AcSubAll.AddProofType, AcSubAll.BirthDt, AcSubAll.MemAcPfix, AcSubAll.PartyMastId,Acsuball.PartyNo, AcSubAll.MemberNo,AcSubAll.AcOpenDt, Deposit.Dt AS DpDt, dbo.Deposit.DpAmt  FROM Billmast INNER JOIN  voucher ON Billmast.BillmastId = voucher.BillMastId INNER JOIN  AcSubAll ON voucher.AcSubId = AcSubAll.AcMastId   LEFT OUTER JOIN Deposit ON AcSubAll.AcMastId = Deposit.AcmastId  WHERE Billmast.R = 0 AND Billmast.T = 0 AND VOUCHER.R =0  AND " + filterString + " ORDER BY " + orderString + "";
           DataSet ds;
           DataBase _DataBase = new DataBase(_loginModel);
           using (IDbConnection connection = _DataBase.GetConnection())
           {
               ds = _DataBase.ExecuteDataset(connection, CommandType.Text, qryString);
           }
           return ds;
       }
       /// <summary>
       /// Calls the getRandDwithOPByLinkAc stored procedure for one account, date range, location
       /// and section. The date strings are bound with DbType.DateTime, so each must convert to a
       /// date when the command runs.
       /// </summary>
       public System.Data.DataSet getRanddwithOpByLinkAc(string AcMastId, string fromDt, string toDt, string yearstartdt, string locID, string secID)
       {
           System.Data.DataSet ds = new DataSet();
           DataBase _DataBase = new DataBase(_loginModel);
           System.Data.Common.DbCommand Cmd = _DataBase.getStoredProcCommand("getRandDwithOPByLinkAc");
           Cmd.CommandType = System.Data.CommandType.StoredProcedure;
           _DataBase.addInParameter(Cmd, "@acmastid", System.Data.DbType.String, AcMastId);
           _DataBase.addInParameter(Cmd, "@fDt", System.Data.DbType.DateTime, fromDt);
           _DataBase.addInParameter(Cmd, "@tDt", System.Data.DbType.DateTime, toDt);
           _DataBase.addInParameter(Cmd, "@locId", System.Data.DbType.String, locID);
           _DataBase.addInParameter(Cmd, "@secId", System.Data.DbType.String, secID);
           _DataBase.addInParameter(Cmd, "@yearStart", System.Data.DbType.DateTime, yearstartdt);
           using (IDbConnection connection = _DataBase.GetConnection())
           {
               ds = _DataBase.ExecuteDataset(connection, Cmd);
           }
           return ds;
       }


       #region LocationWise Account Ledger

       /// <summary>
       /// Uses the logged-in location's year start date.
       /// </summary>
       public DataSet getLedgerLocationwise(string CondiString, string strFromDate, string toDate, string strLocID, string strSecID)
       {
           return getLedgerLocationwise(CondiString, strFromDate, toDate, strLocID, strSecID, _loginModel.LocModel.yearStartDt);
       }

       /// <summary>
       /// For each Account row that matches CondiString it returns four database-function results,
       /// each defaulted to 0 by ISNULL. OpBAL is the opening balance at strFromDate, counted from
       /// strYrStartDt. CrBAL and DrBAL are the credit and debit totals from strFromDate to toDate.
       /// BAL is the closing balance at toDate. CondiString follows WHERE directly, so it must be a
       /// complete predicate.
       /// </summary>
       public DataSet getLedgerLocationwise(string CondiString, string strFromDate, string toDate, string strLocID, string strSecID,string strYrStartDt)
       {
           DataBase _DataBase = new DataBase(_loginModel);
           string qryString = " SELECT Account.AcMastId , Account.Account,Account.AcParentPrintOrder, Account.PrintOrder,Account.Pname , ISNULL(" + Settings.dbFuncPfix + "AcOpBal(Account.AcmastId,@strFromDate,@strYrStartDt,@strLocID,@strSecID ),0) AS OpBAL , ISNULL(" + Settings.dbFuncPfix + "CrBal(Account.AcmastId,@strFromDate,@toDate,@strLocID,@strSecID ),0) AS CrBAL , ISNULL(" + Settings.dbFuncPfix + "DrBal(Account.AcmastId,@strFromDate,@toDate,@strLocID,@strSecID ),0) AS DrBAL , ISNULL(" + Settings.dbFuncPfix + "AcCLBal(Account.AcmastId,@toDate,@strYrStartDt,@strLocID,@strSecID ),0) AS BAL  FROM Account  " + Settings.dbNoLockString + " Where " + CondiString + "";
           DataSet ds;
           DbCommand dbCommand = _DataBase.getSqlStringCommand(qryString);
           _DataBase.addInParameter(dbCommand, "@strFromDate", DbType.String, strFromDate);
           _DataBase.addInParameter(dbCommand, "@strYrStartDt", DbType.String, strYrStartDt);
           _DataBase.addInParameter(dbCommand, "@strLocID", DbType.String, strLocID);
           _DataBase.addInParameter(dbCommand, "@strSecID", DbType.String, strSecID);
           _DataBase.addInParameter(dbCommand, "@toDate", DbType.String, toDate);
           using (IDbConnection connection = _DataBase.GetConnection())
           {
               ds = _DataBase.ExecuteDataset(connection, dbCommand);
           }
           return ds;
       }
       #endregion
       #region HomeLoc ID by AcMastID
       /// <summary>
       /// Reads HomeLocId from the Acextra row with r = 0 and t = 0. No matching row gives an empty
       /// string.
       /// </summary>
       public string getHomeLocIdByAcMastId(string strAcMastID)
       {
           DataBase _DataBase = new DataBase(_loginModel);
           string qryString = " SELECT  HomeLocId FROM Acextra  " + Settings.dbNoLockString + " Where  r = 0 and t = 0 and AcMastId = @strAcMastID";
           object obj;
           DbCommand dbCommand = _DataBase.getSqlStringCommand(qryString);
           _DataBase.addInParameter(dbCommand, "@strAcMastID", DbType.String, strAcMastID);
           using (IDbConnection connection = _DataBase.GetConnection())
           {
               obj = _DataBase.ExecuteScalar(connection, dbCommand);
           }
           return obj == null ? string.Empty : obj.ToString();
       }
       #endregion


       /// <summary>
       /// Reads LnsCalcTmpId for the account. A null scalar gives an empty string, and a NULL value
       /// does too through DBNull.ToString().
       /// </summary>
       public string getLnsCalcTmpId(string acmastID)
       {
           string qryString = "SELECT LnsCalcTmpId FROM Account WHERE Account.acmastid =@acmastID";
           object obj;
           DataBase _DataBase = new DataBase(_loginModel);
           DbCommand dbCommand = _DataBase.getSqlStringCommand(qryString);
           _DataBase.addInParameter(dbCommand, "@acmastID", DbType.String, acmastID);
           using (IDbConnection connection = _DataBase.GetConnection())
           {
               obj = _DataBase.ExecuteScalar(connection, dbCommand);

           }
           return obj == null ? string.Empty : obj.ToString();

       }
       #region AcGroup


       #region All Account List

       /// <summary>
       /// Lists every AcMast row with R = 0 whose Type is not 3, sorted by name, with the LinkSub
       /// and HasSubAc flags.
       /// </summary>
       public DataSet getAllAccountList()
       {
           DataBase _DataBase = new DataBase(_loginModel);
           DataSet ds;
           string qryString = " SELECT AcMast.AcMastId,AcMast.Account,AcMast.LinkSub,AcMast.HasSubAc  FROM AcMast  " + Settings.dbNoLockString + "  WHERE AcMast.R = 0 and AcMast.Type<>3  ORDER BY AcMast.Account ";
           using (IDbConnection connection = _DataBase.GetConnection())
           {
               ds = _DataBase.ExecuteDataset(connection, CommandType.Text, qryString);

           }
           return ds;

       }
       #endregion  

       #region RandDWithOpClandFinstart

       /// <summary>
       /// Uses the logged-in location's year start date.
       /// </summary>
       public DataSet getRandDOpClandFinStarttoToDt(string fromDate, string toDate, string strLocation, string strSubLocation, string parentId, string condiString, string orderSting)
       {
           return getRandDOpClandFinStarttoToDt(fromDate, toDate, strLocation, strSubLocation, parentId, condiString,orderSting, _loginModel.LocModel.yearStartDt);
       }

       /// <summary>
       /// Runs the getRandDOpClandFinStarttoToDt procedure. "#ALL" for location or section, and an
       /// empty parentId, are replaced with null before binding, so the procedure gets no value for
       /// that filter. For example, ("#ALL", "S2", "") sends locId null, secId "S2" and parentId
       /// null.
       /// </summary>
       public DataSet getRandDOpClandFinStarttoToDt(string fromDate, string toDate, string strLocation, string strSubLocation, string parentId,string condiString,string orderSting,string strYrStartDt)
       {
           DataBase _DataBase = new DataBase(_loginModel);
           if (strLocation == "#ALL")
           {
               strLocation = null ;
           }
           if (strSubLocation == "#ALL")
           {
               strSubLocation = null;
           }
           if (parentId == string.Empty)
           {
               parentId = null;
           }
           DataSet ds;
           using (IDbConnection connection = _DataBase.GetConnection())
           {
               System.Data.Common.DbCommand dbCommand =_DataBase.getStoredProcCommand("[getRandDOpClandFinStarttoToDt]");
              dbCommand.CommandType=CommandType.StoredProcedure;
               _DataBase .addInParameter (dbCommand,"@fDate",DbType.DateTime,fromDate );
               _DataBase.addInParameter(dbCommand, "@tDate", DbType.DateTime, toDate);
               _DataBase.addInParameter(dbCommand, "@yearStart", DbType.DateTime, strYrStartDt);
               _DataBase.addInParameter(dbCommand, "@locId", DbType.String, strLocation);
               _DataBase.addInParameter(dbCommand, "@secId", DbType.String, strSubLocation);
               _DataBase.addInParameter(dbCommand, "@parentId", DbType.String, parentId);
               ds =_DataBase.ExecuteDataset (connection, dbCommand);


           }
           return ds;
       }
       #endregion

       #region Fill Balance


       public void fillDS(DataSet ds)
       {

       }
    #endregion
       #endregion

       #region Location Wise Balance

       /// <summary>
       /// Uses the logged-in location's year start date.
       /// </summary>
       public DataSet getLocWiseBalance(string acmastID, string toDt, string secID)
       {
           return getLocWiseBalance(acmastID, toDt, secID, _loginModel.LocModel.yearStartDt);
       }
       /// <summary>
       /// Returns one closing balance per location for a single account. Rows come from LocSec
       /// entries with IsLoc = 1, R = 0 and T = 0, and each row passes its own LocSecId to AcClBal.
       /// The inner join to LocSecK adds the alternate name, so a location without a LocSecK row is
       /// left out. Results sort by BrPfix.
       /// </summary>
       public DataSet getLocWiseBalance(string acmastID, string toDt, string secID,string strYrStartDt)
       {
           // toDt passes through Common.Utility.CleanDate before it is bound, so the database
           // function receives the cleaned string.
           toDt = Common.Utility.CleanDate(toDt);
           string qryString = "SELECT LocSec.LocSecId, LocSec.name AS LocName, LocSec.BrPfix, LocSecK.Namek AS LocNameK,  ISNULL(" + Settings.dbFuncPfix + "AcClBal(@acmastID,@toDt,@strYrStartDt,LocSec.LocSecId,@secID),0) AS CLBAL  FROM LocSec " + Settings.dbNoLockString + " INNER JOIN LocSecK " + Settings.dbNoLockString + " ON LocSec.LocSecId = LocSecK.LocSecID WHERE LocSec.IsLoc = 1 AND LocSec.R =0 AND LocSec.T = 0 ORDER BY LocSec.BrPfix";
           DataSet ds;
           DataBase _DataBase = new DataBase(_loginModel);
           DbCommand dbCommand = _DataBase.getSqlStringCommand(qryString);
           _DataBase.addInParameter(dbCommand, "@acmastID", DbType.String, acmastID);
           _DataBase.addInParameter(dbCommand, "@toDt", DbType.String, toDt);
           _DataBase.addInParameter(dbCommand, "@strYrStartDt", DbType.String, strYrStartDt);
           _DataBase.addInParameter(dbCommand, "@secID", DbType.String, secID);
           using (IDbConnection connection = _DataBase.GetConnection())
           {
               ds = _DataBase.ExecuteDataset(connection, dbCommand);
           }
           return ds;


       }
       #endregion


    }
}
