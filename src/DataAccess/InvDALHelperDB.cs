/*
 * Builds SQL text for item master, unit, VAT/GST, barcode and goods-voucher lookups and runs each
 * through a DataBase object created from the login model stored at construction. Many item queries
 * add the user's sDIDMasterFilter to the WHERE clause after " And ItMast." so rows follow the
 * caller's login. Single argument values placed inside quoted literals go through sqlSafe, while
 * caller-built condition and order fragments are appended as SQL text. Query methods open a
 * connection in a using block and return a DataSet or scalar; getGSTData can reuse a connection
 * passed in. postOrder is the only write path.
 */
using System;
using System.Linq;
using System.Data;

using Common;

namespace DataAccess
{
    public class InvDALHelperDB
    {
        /// <summary>
        /// Login context passed to every DataBase instance; its UserModel.sDIDMasterFilter and
        /// LocModel.itemProductRef are read each time a query is built, so changes to the model
        /// affect later calls.
        /// </summary>
        private Common.Model.LoginModel _loginModel { get; set; }

        public InvDALHelperDB(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;

        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' literal, e.g. O'Neil
        /// becomes O''Neil. Null stays null, and concatenating null in C# adds nothing, so a null
        /// argument ends up as the empty literal ''.
        /// </summary>
        private static string sqlSafe(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns ItMastID and ItName for ItMast rows with type 1 and R and T both 0. Because the
        /// filter text follows "ItMast.", sDIDMasterFilter must begin with an ItMast column name.
        /// </summary>
        public DataSet getItemGroups()
        {
            DataBase objDb = new DataBase(_loginModel);
            string strSql = " SELECT ItMast.ItMastID,ItMast.ItName FROM ItMast where ItMast.type=1 and ItMast.R=0 and ItMast.T = 0 ";
            strSql = strSql + " And ItMast." + _loginModel.UserModel.sDIDMasterFilter;
            DataSet retDataSet;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return retDataSet;
        }

        /// <summary>
        /// Searches in three stages and reports which one matched through citCodeORitName. For
        /// input "Pi", it first runs a name-prefix search and sets "ITNAME". If that finds no rows,
        /// it runs a code-prefix search and sets "CITCODE". If that is also empty, or the input was
        /// empty, it returns the full list from getItemList(0) and resets the out value to empty. A
        /// null argument is not equal to string.Empty, so it goes through the searches as an empty
        /// literal.
        /// </summary>
        public DataSet getListByCodeOrItName(string itCodeOrName, out string citCodeORitName)
        {
            citCodeORitName = string.Empty;
            DataSet objDsItemList = new DataSet();

            if (itCodeOrName != string.Empty)
            {
                citCodeORitName = "ITNAME";
                objDsItemList = getItemListByName(itCodeOrName);
                if (objDsItemList.Tables[0].Rows.Count == 0)
                {
                    objDsItemList = getItemListByCode(itCodeOrName);
                    citCodeORitName = "CITCODE";
                }
            }
            // This one test covers both an empty input and two searches that both returned no
            // rows. Clearing the out value tells the caller that neither the name match nor the
            // code match was used.
            if (itCodeOrName == string.Empty || objDsItemList.Tables[0].Rows.Count == 0)
            {
                objDsItemList = getItemList(0);
                citCodeORitName = string.Empty;
            }

            return objDsItemList;
        }

        /// <summary>
        /// Prefix match: the input is followed by %, so "Pi" matches every ItName starting with
        /// "Pi". Characters such as % and _ inside the input keep their LIKE meaning. Only type 2
        /// rows with R and T 0 under the user filter are returned.
        /// </summary>
        private DataSet getItemListByName(string paraName)
        {
            DataBase objDb = new DataBase(_loginModel);
            string strSql = " SELECT ItMast.CitCode,ItMast.ItName,ItMast.ItMastId,ItMast.ItParentId,ItMast.SaleRate FROM ItMast " + Settings.dbNoLockString + " ";
            strSql = strSql + " where " ;
            strSql = strSql + "ItMast.type=2 and ItMast.R=0 and ItMast.T=0 and " +
            "ItMast.ItName like '" + sqlSafe(paraName) + "%'  And ItMast." + _loginModel.UserModel.sDIDMasterFilter;

            // When the location has an itemProductRef, results are narrowed to items with that
            // PipeProductID. getItemListByCode applies the same rule, so both search stages stay
            // consistent.
            if (_loginModel.LocModel.itemProductRef != string.Empty)
            {
                strSql = strSql + " And itmast.PipeProductID = '" + _loginModel.LocModel.itemProductRef + "'";
            }

            DataSet retDataSet;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return retDataSet;
        }

        /// <summary>
        /// strCondi is placed between AND clauses, so it must be a complete boolean SQL expression
        /// over ItMast columns. If it contains OR, wrap it in parentheses, because an
        /// unparenthesised OR binds looser than the surrounding ANDs and would widen the result.
        /// </summary>
        public DataSet getByCondi(string strCondi)
        {
            DataBase objDb = new DataBase(_loginModel);
            DataSet ds;
            string strSql = "SELECT ItMast.ItMastID,ItMast.ItName,ItMast.CitCode,Itmast.UnitId, Itmast.hasItSub FROM ItMast " + Settings.dbNoLockString + " " +
                " WHERE (ItMast.R = 0) AND (ItMast.T = 0) AND " + strCondi + "" +
               "  And ItMast." + _loginModel.UserModel.sDIDMasterFilter + "";
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                ds = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return ds;
        }


        /// <summary>
        /// Returns the first ItName for the id, or string.Empty when the scalar comes back null.
        /// Only R is tested here, not T, so rows with a nonzero T are still found.
        /// </summary>
        public string getItNameByItmastId(string itMastID)
        {
            DataBase objDb = new DataBase(_loginModel);
            string strSql = " SELECT ItMast.ItName FROM ItMast " + Settings.dbNoLockString + " " +
                " WHERE (Itmast.R = 0) and Itmast.ItMastId = '" + sqlSafe(itMastID) + "'";
            strSql = strSql + " And ItMast." + _loginModel.UserModel.sDIDMasterFilter;
            object Itname;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                Itname = objDb.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }

            return Itname == null ? string.Empty : Itname.ToString();
        }

        /// <summary>
        /// Lists PipeProduct rows with Type 2 and R and T 0. No user filter is applied.
        /// </summary>
        public DataSet getProductList()
        {
            DataBase objDb = new DataBase(_loginModel);
            string strsql = "SELECT PipeProductId,Name FROM PipeProduct " + Settings.dbNoLockString + " " +
                " WHERE R = 0 and T = 0 AND Type = 2";
            DataSet retDataSet;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strsql);
            }

            return retDataSet;
        }

        /// <summary>
        /// Returns every ItAll column for one ItMastID. The user filter is prefixed with "itall."
        /// here rather than "ItMast.", so the filter's column must exist on ItAll.
        /// </summary>
        public DataSet getByItMastID(string itMastID)
        {
            DataBase objDb = new DataBase(_loginModel);
            DataSet ds;
            string strSql = "SELECT Itall.* FROM itall " + Settings.dbNoLockString + " " +
                " WHERE (R = 0) AND (T = 0) AND " +
                " ItMastID = '" + sqlSafe(itMastID) + "'";

            strSql = strSql + " And  itall." + _loginModel.UserModel.sDIDMasterFilter;

            using (IDbConnection myConnection = objDb.GetConnection())
            {
                ds = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return ds;
        }

        /// <summary>
        /// Tries an exact CitCode match first, then an exact ItName match, both on the same
        /// connection. For an empty input, no query runs and the result is the fresh DataSet, which
        /// has no tables, so callers must check Tables.Count before reading Tables[0].
        /// </summary>
        public DataSet getIdItemNameByCodeORItname(string itCodeORName)
        {
            DataBase objDb = new DataBase(_loginModel);
            DataSet ds = new DataSet();

            string strSql = " SELECT ItMastID, ItName, CitCode FROM ItMast " + Settings.dbNoLockString + " " +
                " WHERE (R = 0) AND (T = 0) AND (Type = 2) ";
            strSql = strSql + " And ItMast." + _loginModel.UserModel.sDIDMasterFilter;

            using (IDbConnection myConnection = objDb.GetConnection())
            {
                if (itCodeORName != string.Empty)
                {
                    ds = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql + " AND ItMast.CitCode ='" + sqlSafe(itCodeORName) + "'");

                    // The name query runs only when the code query found nothing. A code match
                    // therefore wins even if a different item's name equals the same text.
                    if (ds.Tables[0].Rows.Count == 0)
                        ds = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql + " AND ItMast.ItName = '" + sqlSafe(itCodeORName) + "'");
                }
            }
            return ds;
        }

        /// <summary>
        /// Joins ItMast to ItRefMast on the exact barcode and returns one row per live ItRefMast
        /// row carrying it, with its itRefMastId and TrackNo.
        /// </summary>
        public DataSet getItemListByBarCode(string barcode)
        {
            DataBase objDb = new DataBase(_loginModel);
            string strSql = "SELECT Itmast.ItmastId, ItMast.ItName, ItRefMast.itRefMastId,ItRefMast.TrackNo " +
                " FROM ItMast INNER JOIN  ItRefMast ON ItMast.ItMastID = ItRefMast.Itmastid " +
                " WHERE Itmast.R = 0 AND Itmast.T = 0 AND ItRefMast.R = 0 " +
                " AND ItRefMast.Barcode = '" + sqlSafe(barcode) + "'";
            strSql = strSql + " And  ItMast." + _loginModel.UserModel.sDIDMasterFilter;
            DataSet retDataSet;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
            return retDataSet;
        }

        /// <summary>
        /// T is compared directly with ItMast.T as a number. The only caller in this class passes
        /// 0.
        /// </summary>
        private DataSet getItemList(int T)
        {
            DataBase objDb = new DataBase(_loginModel);
            string strSql = "SELECT ItMast.ItMastId,ItMast.CitCode,ItMast.ItName,ItMast.ItParentId,itmast.SaleRate " +
                " FROM ItMast " + Settings.dbNoLockString + " " +
                " WHERE ItMast.type=2 AND ItMast.R=0 AND ItMast.T= " + T;
            strSql = strSql + " And ItMast." + _loginModel.UserModel.sDIDMasterFilter;
            DataSet retDataSet;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
            return retDataSet;
        }

        /// <summary>
        /// Same shape as getItemListByName, but it matches a CitCode prefix. For example, "A1"
        /// matches codes "A1", "A10" and "A1X". The location's itemProductRef narrowing is applied
        /// the same way.
        /// </summary>
        private DataSet getItemListByCode(string paraCode)
        {
            DataBase objDb = new DataBase(_loginModel);
            string strSql = string.Empty;
            strSql = " SELECT ItMast.CitCode,ItMast.ItName,ItMast.ItMastId,ItMast.ItParentId,ItMast.saleRate FROM ItMast " + Settings.dbNoLockString + " ";
            strSql = strSql + " where " ;
            strSql = strSql + "ItMast.type=2 and ItMast.R=0 and ItMast.T=0 " +
               " and ItMast.CitCode like '" + sqlSafe(paraCode) + "%'";
            strSql = strSql + " And  ItMast." + _loginModel.UserModel.sDIDMasterFilter;
            if (_loginModel.LocModel.itemProductRef != string.Empty)
            {
                strSql = strSql + " And itmast.PipeProductID = '" + _loginModel.LocModel.itemProductRef + "'";
            }

            DataSet retDataSet;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return retDataSet;
        }

        /// <summary>
        /// condi is appended after "ItAll.r= 0 and", so T and the user filter are not applied
        /// unless condi includes them. It must be a valid boolean expression over ItAll columns.
        /// </summary>
        public DataSet getItAllListByCondi(string condi)
        {
            DataBase objDb = new DataBase(_loginModel);
            DataSet ds;
            string strSql = "SELECT ItName, ItParentId, CitCode, ItVatGrpId, ItMastID, UnitId, UnitName, " +
                " pipemtr,pipekg,StockCount FROM ItAll " + Settings.dbNoLockString + " " +
                " WHERE  ItAll.r= 0 and " + condi;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                ds = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return ds;
        }

        /// <summary>
        /// Returns ItAll rows joined to their ItRefMast rows with tracking numbers. R and T must be
        /// 0 on both tables, and strCondi is appended last as raw SQL.
        /// </summary>
        public DataSet GetAllByCondi(string strCondi)
        {
            DataBase objDb = new DataBase(_loginModel);
            string strSql = "SELECT ItAll.ItMastID,ItAll.ItName,ItAll.CitCode,itall.unitid, itall.unitname,itrefmast.itrefmastid, itrefmast.TrackNo " +
                " FROM Itall " + Settings.dbNoLockString + " left join itrefmast " + Settings.dbNoLockString + " on itall.itmastid = itRefMast.itmastid"+
                " WHERE (Itall.R = 0) AND (Itall.T = 0) AND  ItRefMast.R = 0 and ItRefMast.T = 0 and " + strCondi + "";

            DataSet retDataset;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataset = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return retDataset;
        }

        /// <summary>
        /// The scalar is cast straight to int, so HasMultiUnit must come back as a boxed int for
        /// this to succeed.
        /// </summary>
        public int getHasMultiUnit(string itmastID)
        {
            string strSql = "SELECT HasMultiUnit FROM Itmast WHERE ITMASTID ='" + sqlSafe(itmastID) + "'";
            int hasMultiUnit = 0;

            DataBase objDb = new DataBase(_loginModel);
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                hasMultiUnit = (int)objDb.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            return hasMultiUnit;
        }

        /// <summary>
        /// Returns the item's own UnitId with its Unit name. It and getMultiUnit both return
        /// HasMultiUnit alongside the unit columns.
        /// </summary>
        public DataSet getSingleUnit(string itmastID)
        {
            DataBase objDb = new DataBase(_loginModel);
            string strSql = "SELECT ItMast.UnitId , Unit.UnitName, ItMast.HasMultiUnit " +
                " FROM ItMast " + Settings.dbNoLockString + " INNER JOIN Unit " + Settings.dbNoLockString + " ON ItMast.UnitId = Unit.UnitId " +
                " WHERE ItMast.R = 0 AND ItMast.T = 0 AND Unit.R = 0 AND Unit.T = 0 AND " +
                " ItMast.ItMastID = '" + sqlSafe(itmastID) + "'";
            DataSet retDataSet;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return retDataSet;
        }

        /// <summary>
        /// Returns every live ItUnit row for the item joined to its Unit name, so an item with
        /// three ItUnit rows yields three rows.
        /// </summary>
        public DataSet getMultiUnit(string itMastID)
        {
            DataBase objDb = new DataBase(_loginModel);
            string strSql = "SELECT ItUnit.UnitId, Unit.UnitName ,ItMast.HasMultiUnit " +
                " FROM ItMast " + Settings.dbNoLockString + " INNER JOIN ItUnit " + Settings.dbNoLockString + " ON ItMast.ItMastID = ItUnit.ItMastId " +
                " INNER JOIN  Unit " + Settings.dbNoLockString + " ON itunit.UnitId = Unit.UnitId " +
                " WHERE ItMast.R = 0 AND ItMast.T = 0 AND ItUnit.R = 0  AND ItUnit.T = 0 AND Unit.R = 0 AND Unit.T = 0 AND ItMast.ItMastID = '" + sqlSafe(itMastID) + "'";
            DataSet retDataSet;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return retDataSet;
        }

        /// <summary>
        /// Lists type 2 items ordered by ItName, restricted by the user filter. R and T are not
        /// tested here.
        /// </summary>
        public DataSet getItems()
        {
            string strSql = " SELECT ITMASTID,ITNAME FROM ITMAST WHERE TYPE = 2 " +
                " And ItMast." + _loginModel.UserModel.sDIDMasterFilter  +" ORDER BY ITNAME ";

            DataBase objDb = new DataBase(_loginModel);
            DataSet retDataSet;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return retDataSet;        
        }

        /// <summary>
        /// Fills the caller's DataSet into a table named "ItMast" instead of returning a new one. A
        /// null or empty id loads every live type 1 and type 2 row, and the rows are ordered by
        /// pname and then ItName.
        /// </summary>
        public void fillItemMaster(DataSet ds, string itmastId)
        {
            DataBase objDb = new DataBase(_loginModel);
            string strSql = "SELECT * from ItMast " + Settings.dbNoLockString + " where Itmast.R=0 and Itmast.T=0 and (Itmast.Type=1 " +
                            " or Itmast.Type=2) ";


            if (itmastId != null && itmastId != string.Empty)
            {
                strSql = strSql + " AND ItMast.itmastId ='" + sqlSafe(itmastId) + "'";
            }
            strSql += " Order By pname,ItName";

            using (IDbConnection myConnection = objDb.GetConnection())
            {
                objDb.FillDataset(myConnection, CommandType.Text, strSql, ds, new string[] { "ItMast" });
            }


        }

        /// <summary>
        /// Prepares the DataSet with prepareDsForUpdationWithoutEDT before opening the connection.
        /// It then writes inside a ReadCommitted transaction, but only when entry is DirectSave.
        /// Any other entry commits an empty transaction and still returns true. The method never
        /// returns false: every failure is rethrown as DALException carrying the DataSet.
        /// </summary>
        public bool postOrder(DataSet ds, EntryEnum entry)
        {
            try
            {
                DataBase objDb = new DataBase(_loginModel);
                objDb.prepareDsForUpdationWithoutEDT(ds);

                using (IDbConnection myConnection = objDb.GetConnection())
                {
                    // The transaction is created on this connection and handed to UpdateDataset,
                    // so the write and the Commit share it. Commit runs only if UpdateDataset
                    // returns without throwing.
                    IDbTransaction myTrans = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                    if (entry == EntryEnum.DirectSave)
                        objDb.UpdateDataset(ds, entry, myTrans);
                    myTrans.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw new Common.DALException("Updataion failure", ex, ds);
            }

        }

        /// <summary>
        /// Lists VatITclass rows with their TaxRate where R and T are 0.
        /// </summary>
        public DataSet getVatItClassList()
        {
            DataBase objDb = new DataBase(_loginModel);
            string strSql = " SELECT VatITclass.VatItClassId,VatITclass.Name,VatITclass.TaxRate FROM VatITclass " +
                " WHERE VatITclass.R = 0 AND VatITclass.T = 0 ";

            DataSet retDataset;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataset = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return retDataset;
        }

        /// <summary>
        /// Returns type 3 VatClass rows whose VATparentid equals the given id, ordered by Name.
        /// </summary>
        public DataSet getVatClassByParentID(string vatParentID)
        {
            string strSql = "SELECT VatClassId, Name FROM VatClass " + Settings.dbNoLockString + " " +
              "WHERE TYPE =3 AND R = 0 AND T = 0 " +
              "AND  VATparentid ='" + sqlSafe(vatParentID) + "' ORDER BY Name";

            DataBase objDb = new DataBase(_loginModel);
            DataSet retDataSet;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return retDataSet;
        }

        /// <summary>
        /// Returns type 2 VatClass rows ordered by Name. getVatClassByParentID takes one of these
        /// ids as its parent.
        /// </summary>
        public DataSet getVatClassHeads()
        {
            string strSql = "SELECT VatClassId, Name FROM VatClass " + Settings.dbNoLockString +
              "WHERE TYPE =2 AND R = 0 AND T = 0 ORDER BY Name";
            DataBase objDb = new DataBase(_loginModel);
            DataSet retDataSet;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return retDataSet;
        }

        /// <summary>
        /// Finds VatITclass rows with the given TaxRate and reads the first row only. For example,
        /// with a matching row, vcType "#3" or "#123" returns SaleClassId, while "#4", "#124" and
        /// "#41" return PurchaseClassId. Any other vcType, or no row at that rate, returns
        /// string.Empty.
        /// </summary>
        public string getVatItClassId(double taxRate, string vcType)
        {
            DataBase objDb = new DataBase(_loginModel);
            string strSql;
            string retValue = string.Empty;
            strSql = "SELECT VatITclass.* FROM VatITclass WHERE VatITclass.R = 0 AND VatITclass.T = 0 AND VatITclass.TaxRate = " + taxRate;

            DataSet retDataSet;
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            if (retDataSet.Tables[0].Rows.Count > 0)
            {
                switch (vcType)
                {
                    case "#3":
                    case "#123":
                        retValue = retDataSet.Tables[0].Rows[0]["SaleClassId"].ToString();
                        break;
                    case "#4":
                    case "#124":
                        retValue = retDataSet.Tables[0].Rows[0]["PurchaseClassId"].ToString();
                        break;
                    case "#41":
                        retValue = retDataSet.Tables[0].Rows[0]["PurchaseClassId"].ToString();
                        break;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Passing "#ALL" for location or sub-location drops that filter. Both dates are compared
        /// as quoted literals and both ends are inclusive. condiString and orderString must not be
        /// null, because ToUpper is called on them.
        /// </summary>
        public DataSet getVchWiseDailyTransaction(string fromDate, string toDate, string strLocation, string strSubLocation,
            string condiString, string orderString)
        {
            string strWhere = "1=1";
            if (strLocation != "#ALL")
                strWhere = strWhere + " AND Goodsmast.LOCID ='" + sqlSafe(strLocation) + "'";
            if (strSubLocation != "#ALL")
                strWhere = strWhere + " AND Goodsmast.SECID ='" + sqlSafe(strSubLocation) + "'";
            // Uppercasing comes first because Replace is case-sensitive. For example, "billmast.dt
            // > x" becomes "BILLMAST.DT > X" and then "goodsmast.DT > X", which points the
            // condition at GoodsMast. Any quoted text inside the condition is uppercased too.
            condiString = condiString.ToUpper();
            condiString = condiString.Replace("BILLMAST", "goodsmast");

            orderString = orderString.ToUpper();
            orderString = orderString.Replace("BILLMAST", "GOODSMAST");

            string strSql = "SELECT GoodsMast.GoodsMastId,GoodsMast.DT,GoodsMast.Totamt AS CR," +
                "GoodsMast.BILLNO, GoodsMast.RefNo, GoodsMast.LocId, GoodsMast.SecId, " +
                " GoodsMast.REMARK As Narration,GoodsMast.mid, GoodsAdd.NAME, GoodsMast.AcsubId, GoodsMast.AcheadId, GoodsMast.Pfix," +
                "GoodsMast.Vcno,GoodsMast.Sfix, ISNULL(ACCOUNT.PFIX,' ') AS ACPFIX," +
                " ISNULL(ACSUB.ACCOUNT,' ') AS SUBNO, " +
                " ISNULL(ACCOUNT.PFIX,'') + '-' + ISNULL(GoodsAdd.Name,'') AS PARTICULARS, " +
	            " Nomast.Abrv,VoucherBillType.Name AS VcSubName,VoucherBillType.Pfix As VcSubPfix, " +
               	" LocSec.Name AS LOCNAME,LocSec_A.NAME AS SecName " +
                " FROM " +
               " GoodsMast INNER JOIN GoodsAdd ON GoodsMast.GoodsMastId = GoodsAdd.GoodsMastId AND GoodsAdd.R = 0 " +
               " LEFT OUTER JOIN Account ON GoodsMast.AcmastId = Account.AcMastId " +
               " LEFT OUTER JOIN Acsub ON  GoodsMast.AcsubId = Acsub.acmastid " +
               " INNER JOIN Nomast ON GoodsMast.NomastId = Nomast.NomastId AND Nomast.R = 0 " +
               " INNER JOIN VoucherBillType ON GoodsMast.VcTypeSubId = VoucherBillTypeID " +
               " INNER JOIN LOCSEC ON GoodsMast.LocId = LOCSEC.locsecId AND LocSec.R = 0" +
               " INNER JOIN LOCSEC LOCSEC_A ON GoodsMast.SecId = LocSec_A.LocSecID AND LocSec_A.R = 0 " +
               " WHERE GoodsMast.T = 0 AND GoodsMast.R = 0 AND " + strWhere +
                " AND " + condiString +
                " AND GoodsMast.Dt >='" + sqlSafe(fromDate) + "' AND GoodsMast.Dt <='" + sqlSafe(toDate) + "'" +
                " ORDER BY " + orderString;

            DataSet retDataSet;
            DataBase objDb = new DataBase(_loginModel);
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
            return retDataSet;
        }

        /// <summary>
        /// A null or empty locId is treated as "#ALL", which skips both location filters. The
        /// derived table BatchBalance sums PhyBalQty per ItRefmastId from Trig_CurItem for the
        /// barcode. The outer query lists matching ItRefmast rows and shows 0 where no balance
        /// exists.
        /// </summary>
        public DataSet getItBarCodeTrackNoList(string barcode, string locId)
        {
            locId = (locId != null && locId != string.Empty) ? locId : "#ALL";
            string strSql1 = "(SELECT Trig_CurItem.ItRefmastId, SUM(Trig_CurItem.PhyBalQty) AS PhyBalQty " +
            " FROM Trig_CurItem INNER JOIN ItRefMast ON  Trig_CurItem.ItRefmastId = ItRefMast.ItRefmastId " +
            " WHERE ItRefMast.BarCode = '" + sqlSafe(barcode) + "'";
            if (locId != "#ALL")
                strSql1 = strSql1 + " AND Trig_CurItem.LocId = '" + sqlSafe(locId) + "'";
            strSql1 = strSql1 + " AND ItRefMast.R = 0 GROUP BY Trig_CurItem.ItRefmastId )" +
            " AS BatchBalance";

            string strSql = "SELECT ItRefmast.ItmastId,ItMast.ItName,ItRefmast.TrackNo, ItRefMast.Barcode,ISNULL(BatchBalance.PhyBalQty,0) AS PhyBalQty," +
             " ItRefmast.ItRefmastId, ItRefmast.SaleRate,ItRefmast.PurchRate,ItRefmast.ExpDt " +
             " FROM ItRefmast " +
             " INNER JOIN Itmast ON ItRefmast.ItMastId = Itmast.ItMastId" +
             " LEFT OUTER JOIN " + strSql1 + " ON ItRefmast.ItRefmastId = BatchBalance.ItRefmastId" +
             " WHERE ItRefmast.BarCode ='" + sqlSafe(barcode) + "' AND ItRefMast.R = 0 AND ItRefMast.T = 0 AND Itmast.R = 0 AND Itmast.T = 0";
            if (locId != "#ALL")
                strSql = strSql + " AND ItRefMast.LocId ='" + sqlSafe(locId) + "'";

            DataSet retDataSet = null;
            DataBase objDb = new DataBase(_loginModel);
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                // Rows with a nonzero balance sort first, then all rows sort by ItRefmast.Dt. For
                // example, a row with balance 5 and a later Dt still comes before a row with
                // balance 0 and an earlier Dt.
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql
                 + " ORDER BY CASE WHEN isnull(BatchBalance.PhyBalQty,0) =0  THEN 1 ELSE 0 END ,ItRefmast.Dt");
            }

            return retDataSet;
        }

        /// <summary>
        /// Lists live ItVatGrp rows ordered by Name.
        /// </summary>
        public DataSet getItVatGrp()
        {
            string strsql = "SELECT ItVatGrpId, Name FROM ItvatGrp " + Settings.dbNoLockString + " WHERE R = 0 AND T = 0 ORDER BY NAME";
            DataSet retDataSet ;
            DataBase objDb = new DataBase(_loginModel);
            using (IDbConnection myConnection = objDb.GetConnection())
            {
                retDataSet   = objDb.ExecuteDataset(myConnection, CommandType.Text, strsql);
             }
                        
            return retDataSet;
        }

        /// <summary>
        /// For each VatClass v under tradeType, CROSS APPLY picks a single ItVatGrpDet row. That
        /// row must be headed by v, match taxActID and the state, and have WefDt on or before the
        /// given date. Among those, the latest WefDt wins, and then the highest Tno. Heads with no
        /// such row are dropped from the result. When myConnection is null, a connection is opened
        /// and disposed here. Otherwise the caller's connection is used and left for the caller to
        /// dispose.
        /// </summary>
        public DataSet getGSTData(string taxActID,string tradeType,string wefDt,string statecode,IDbConnection myConnection)
        {
            wefDt = Utility.CleanDate(wefDt);
            string strSql = "select v.Name,taxds.* from VatClass as v " +
                " cross apply " +
                "(SELECT TOP 1 VatClass.TaxRate, VatClass.inputTaxAcmastid, VatClass.inputTaxAcSubid,"+
                " VatClass.outputTaxAcmastid, VatClass.outputTaxAcsubid, ITVatGrpDet.VatClassID," +
                "ItVatGrpDet.TaxActId,ITVatGrpDet.VatclassHeadId , ItVatGrpDet.ItVatGrpDetId  FROM " +
                "ItVatGrp INNER JOIN " +
                " ItVatGrpDet ON ItVatGrp.ItVatGrpId = ItVatGrpDet.ItVatGrpId  " +
                " INNER JOIN VatClass ON ITVATGRPDET.VatClassId = VatClass.VatClassId " +
                " AND VatClass.R = 0 AND VatClass.T = 0 " +
                " WHERE ItVatGrpDet.VatClassHeadId = v.VatClassId and " +
                "ITVATGRP.R = 0 and ITVATGRP.t = 0 and ITVATGRPDET.R = 0 AND ITVATGRPDET.T = 0 AND " +
                " ItVatGrpDet.TaxActId ='" + sqlSafe(taxActID) + "' AND ItVatGrpDet.WefDt <='" + sqlSafe(wefDt) + "' and ITVatGrp.StateCode ='" + sqlSafe(statecode) + "'"+
                " ORDER BY ItVatGrpDet.WefDt desc,ItVatGrpDet.Tno DESC) as taxds "+
                " where v.VATparentid  ='" + sqlSafe(tradeType) + "'";

            DataBase objDb = new DataBase(_loginModel);
            DataSet retDataSet;
            if (myConnection == null)
            {
                using (IDbConnection myConnection1 = objDb.GetConnection())
                {
                    retDataSet = objDb.ExecuteDataset(myConnection1, CommandType.Text, strSql);
                }
            }
            else
                retDataSet = objDb.ExecuteDataset(myConnection, CommandType.Text, strSql);

            return retDataSet;
        }
               

        
    }
}
