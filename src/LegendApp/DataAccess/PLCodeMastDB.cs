using System;
using System.Data;
using System.Data.SqlClient;
using Common;
using System.Xml.Serialization;
using System.ServiceModel;
using System.Web.Configuration;
using System.Data.Common;

namespace DataAccess
{
    public class PLCodeMastDB
    {
        Common.Model.LoginModel _loginModel { get; set; }
        /// <summary>
        /// Static, so it is loaded by the first getPLCodeList call in the process and shared by
        /// every instance and login model. Nothing in this class reloads it, so rows saved later
        /// are not seen through getPLCodeList.
        /// </summary>
        private static DataSet plCodeDS;
        public PLCodeMastDB(Common.Model.LoginModel loginModel)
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
        /// <summary>
        /// This Method is used to update record in database or to Save a new record to the database.
        /// </summary>
        /// <param name="PlCodeMastDS">The PlCodeMastDS ref variable hold a DataSet having records of PlCodeMast and corresponding Inventory tables.
        /// </param>
        /// <param name="entry">The datarow state indicates it is new recored or a updated one. 
        /// If the datarow state is Added, a new record is inserter to the database.
        /// If the datarow state is Modified, the corresponding record in the database is updated.
        /// </param>
        /// <returns>true if the update is successfull, throws the exception if there is a error.</returns>
        public bool post(PlCodeMastDS plCodeMastDS, EntryEnum entry)
        {
            DataBase myData = new DataBase(_loginModel);
            IDbTransaction tran = null;
            try
            {
                myData.prepareDsForUpdation(plCodeMastDS, "Plcodemast", entry);
                using (IDbConnection con = myData.GetConnection())
                {
                    tran = con.BeginTransaction(IsolationLevel.ReadCommitted);
                    // The name check runs inside the transaction and before any write, so a
                    // duplicate aborts the post with nothing written.
                    if (!validatePlcodeName(plCodeMastDS.Tables["Plcodemast"].Rows[0],  entry, tran, myData))
                        throw new Exception("DUPLICATE NAME");
                    myData.TrackUpdate(plCodeMastDS, entry, tran, "Plcodemast", "PlcodemastId");
                    // The log description is copied from PlcodeName after the name has passed. The
                    // dataset must already hold a LogMast row 0, or this throws.
                    plCodeMastDS.Tables["LogMast"].Rows[0]["LogDesc"] = plCodeMastDS.Tables["Plcodemast"].Rows[0]["PlcodeName"];
                    myData.UpdateDataset(plCodeMastDS, entry, tran, "Plcodemast", "PlcodemastId");
                    myData.UpdateDataForHO(plCodeMastDS, entry, tran, "Plcodemast", "PlcodemastId");
                    tran.Commit();
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Unlike the other posts, failures reach the caller as the original exception, not
                // wrapped in DALException. "DUPLICATE NAME" arrives unchanged.
                throw ex;
            }
            finally
            {
                // tran is null when the failure happens before BeginTransaction. After a Commit,
                // disposing only releases it.
                if (tran != null)
                    tran.Dispose();
            }
        }
        #endregion post

        #region fillByID
        public void fillByID(PlCodeMastDS plCodeMastDS, string plcodemastId)
        {
            DataBase myData = new DataBase(_loginModel);
            using(IDbConnection con=myData.GetConnection())
            myData.FillDatasetByID(plCodeMastDS, con, "PlcodeMastId", plcodemastId);
        }
        #endregion fillByID

        #region validatePlcodeName
        /// <summary>
        /// An empty name always passes. For a new entry, any live row with the same name fails. For
        /// a modified entry, the check fails only when the row found has a different PlcodemastId,
        /// so a row may be saved with its own name unchanged. Example: renaming row A to row B's
        /// name fails, while saving A as it was passes.
        /// </summary>
        private bool validatePlcodeName(DataRow myPlcodeMastRow, EntryEnum entry, IDbTransaction tran, DataBase dataBase)
        {
            bool valid = true;
            string pk;
            if (myPlcodeMastRow["PlcodeName"].ToString() != string.Empty)
            {
                // Looked up inside the caller's transaction. If several live rows share the name,
                // only the first row's id comes back.
                pk = getPlcodeMastIDByPlcodeName(myPlcodeMastRow["PlcodeName"].ToString(), tran,dataBase);
                if (pk != null && pk != string.Empty)
                {
                    if (entry == EntryEnum.New)
                    {
                        valid = false;
                    }
                    else
                    {
                        if (pk != myPlcodeMastRow["PlcodemastId"].ToString())
                            valid = false;
                    }
                }
            }
            return valid;
        }
        #endregion validatePlcodeName

        #region getPlcodeMastIDByPlcodeName
        /// <summary>
        /// This method is used to get PlcodeMastId based Plcodename
        /// </summary>
        /// <param name="plcodename">
        /// A string which holds perticular Plcode name.
        /// </param>
        /// <param name="tran">
        /// A Dbtransaction object.
        /// </param>
        /// <returns>
        /// returns A string holding PlcodeMast id
        /// </returns>
        private string getPlcodeMastIDByPlcodeName(string plcodename, IDbTransaction tran, DataBase dataBase)
        {
            // Prepare the SQL Statement
            string myQry = "SELECT PlcodemastId FROM Plcodemast " + Settings.dbNoLockString + 
                " WHERE R = 0 AND Plcodename ='" + escapeSqlValue(plcodename) + "'";
            return (string)dataBase.ExecuteScalar(tran, CommandType.Text, myQry);
            
        }
        #endregion getPlcodeMastIDByPlcodeName

        #region getentityproperty
        /// <summary>
        /// This Method retrives Plcodemast and corresponand properties of all inventory tables
        /// </summary>
        /// <param name="plCodeMastId">A string representation of Plcodemast. </param>
        /// <returns> if success a DataSet of Plcodemast, Inventory tables, if any records are not found in all the input tables, empty rows will be passed. </returns>
        public DataSet getentityproperty(string plCodeMastId)
        {
            DataBase myData = new DataBase(_loginModel);
            string myQry = "SELECT PlCodeMast.* FROM PlCodeMast " + Settings.dbNoLockString + " WHERE PlCodeMast.R = 0 " +
" AND PlCodeMast.PlCodeMastId = '" + escapeSqlValue(plCodeMastId) + "'";
            DataSet ds;
            using(IDbConnection con=myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        #endregion getentityproperty

        #region getPlCodeNameByID
        /// <summary>
        /// This Method is used to get PlCodeName by lCodeMastID 
        /// </summary>
        /// <param name="plCodeMastID">
        /// string to hold PlCodeMastID 
        /// </param>
        /// <returns>
        /// returns string include PlCodeNameName
        /// </returns>
        public string getPlCodeNameByID(string plCodeMastID)
        {
            DataBase myData = new DataBase(_loginModel);
            string myQry = "SELECT PlcodeMast.PlCodeName From PlCodemast  " + Settings.dbNoLockString +
                " where PlcodeMast.R=0 and PlcodeMast.PlcodeMastId='" + escapeSqlValue(plCodeMastID) + "'";
            object plCodeName;
            using (IDbConnection con = myData.GetConnection())
            {
                plCodeName = myData.ExecuteScalar(con, CommandType.Text, myQry);
            }
            // A missing row gives an empty string. A NULL value also ends up empty, because
            // DBNull.ToString() returns an empty string.
            return plCodeName == null ? string.Empty : plCodeName.ToString();
        }
        #endregion getPlCodeNameByID

        #region "getPLParentList"
        /// <summary>
        /// This Method is used to get list if PLentries By PlentityId
        /// </summary>
        /// <param name="plEntityId">
        /// string to hold PlEntityId.
        /// </param>
        /// <returns>
        /// returns the Dataset
        /// </returns>
        public DataSet getPlParentListByPlEntityID(string plEntityID)
        {
            DataBase myData = new DataBase(_loginModel);
            // Only rows with TYPE = 1 are returned, while the code lists further down read TYPE =
            // 2.
            string myQry = "SELECT PLCodeMastId, PLCodeName FROM PLCodeMast WHERE " +
                "R= 0 AND T = 0 AND TYPE = 1 AND  PLEntityId = '" + escapeSqlValue(plEntityID) + "'";
            DataSet ds;
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        #endregion "Method : getPlParentListByPlEntityId()"

        #region "getPlPArentListByPlParentID"
        /// <summary>
        /// This Method is used to get list if PLentries By PlParentId
        /// </summary>
        /// <param name="plParentId">
        /// string to hold PlParentId.
        /// </param>
        /// <param name="intstrcodeFldName">
        /// string to hold FldName.
        /// </param>
        /// <returns>
        /// returns the Dataset
        /// </returns>
        public DataSet getPlParentListByPlParentID(string plParentID, string intstrcodeFldName)
        {
            DataBase myData = new DataBase(_loginModel);
            // intstrcodeFldName goes into the select list unescaped, so it must be a PLCodeMast
            // column name such as IntCode or StrCode.
            string myQry = "SELECT " + intstrcodeFldName + ", PLCodeName FROM PLCodeMast WHERE " +
                "R= 0 AND T" +
                      " = 0 AND TYPE = 1 AND  PlParentId = '" + escapeSqlValue(plParentID) + "'";
            DataSet ds;
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        #endregion "Method : getPlParentListByPlParentID()"
        #endregion Class Methods

        #region "getPLEntityList"
        /// <summary>
        /// This Method is used to get list of detail from PlEntry
        /// </summary>
        /// <param name="filterCondition">
        /// string to merge with the condition.
        /// </param>
        /// <returns>
        /// returns the Dataset.
        /// </returns>
        public DataSet getPLEntityList(string filterCondition)
        {            
            // filterCondition is inserted as is after AND and before ORDER BY, so it must be a
            // complete SQL predicate.
            string myQry = "SELECT PLCodeMastId, PLCodeName, PLParentId, PLEntityId, IsAllow, type " +
                 " FROM PLCodeMast WHERE R= 0 AND T = 0 AND TYPE = 1 AND " + filterCondition + " ORDER BY PLCodeName";
            DataSet ds;
            DataBase myData = new DataBase(_loginModel);
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        #endregion "Method : getPLEntityList()"

        #region "getPLCodeMastListByCondi"
        /// <summary>
        /// This Method is used to get list of detail from PlCodeMast
        /// </summary>
        /// <param name="filterCondition">
        /// string to merge with the condition.
        /// </param>
        /// <returns>
        /// returns the Dataset.
        /// </returns>
        /// 
        public DataSet getPLCodeMastListByCondi(string filterCondiString)
        {
            // Unlike getPLEntityList, there is no T or TYPE filter here. T is returned so callers
            // can tell rows apart.
            string myQry = "SELECT PLCodeMastId, PLCodeName, PLParentId, IntCode, StrCode, DecValue, PLEntityId, remark,T " +
                " FROM  PLCodeMast WHERE R= 0 AND " + filterCondiString + " ORDER BY PLCodeName";
            DataSet ds;
            DataBase myData = new DataBase(_loginModel);
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        #endregion "Method : getPLCodeMastListByCondi()"

        #region "getPLCodeList"
        /// <summary>
        /// This Method is used to get list of detail from PlCodeMast
        /// </summary>
        /// <param name="strCondi">
        /// string to hold condition.
        /// </param>
        /// <param name="strIntCodeOrStrCode">
        /// string to hold IntCode or StrCode.
        /// </param>
        /// <returns>
        /// returns the Dataset.
        /// </returns>
        public DataSet getPLCodeList(string strCondi, string strIntCodeOrStrCode)
        {
            //Fill Dataset if emplty
            if (plCodeDS == null)
            { plCodeDS = populatePLCodeDS(); }

            DataSet ds = new DataSet();
            DataTable dt = new DataTable("PLCode");
            // Typed object because the column named by strIntCodeOrStrCode may be IntCode or
            // StrCode. The name must be a column of the cache, or dr[...] below throws.
            dt.Columns.Add(strIntCodeOrStrCode, typeof(object));
            dt.Columns.Add("PLCodeName", typeof(string));

            // strCondi is a DataTable.Select filter expression over the cached columns, not SQL.
            // An empty filter returns every cached row.
            foreach (DataRow dr in plCodeDS.Tables[0].Select(strCondi))
            {
                dt.Rows.Add(new object[] { dr[strIntCodeOrStrCode], dr["PLCodeName"] });
            }
            ds.Tables.Add(dt);

            return ds;
        }
        /// <summary>
        /// This Method is used to populate PLCodeMast DataSet from db
        /// </summary>
        /// <returns>
        /// returns the Dataset.
        /// </returns>
        /// 
        private DataSet populatePLCodeDS()
        {
            DataBase myData = new DataBase(_loginModel);
            // Only rows with R = 0, T = 0 and type 2 are cached, with these eight columns.
            // getPLCodeList filters and reads nothing else.
            string myQry = "SELECT PLCodeMast.PLCodeMastId,PLCodeMast.PLCodeName,PLCodeMast.PLParentId, " +
              "PLCodeMast.IntCode,PLCodeMast.StrCode, PLCodeMast.DecValue, PLCodeMast.PLEntityId,PLCodeMast.PLCode " +
              " FROM  PLCodeMast " + Settings.dbNoLockString + " WHERE (PLCodeMast.R = 0) " +
              "AND (PLCodeMast.T = 0) AND PLCodeMast.type = 2 ORDER BY PLCodeName";
            using (IDbConnection con = myData.GetConnection())
            {
                // Returning inside using still disposes the connection once ExecuteDataset has
                // finished.
                return myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
         }
        #endregion "Method : getPLCodeList()"

        #region "getFreezeActionType"
        /// <summary>
        /// This Method is used to get list of detail from PlCodeMast
        /// </summary>
        /// <param name="filterConditions">
        /// string to hold condition.
        /// </param>
        /// <param name="myconnection">
        /// IDbconnection to hold connection.
        /// </param>
        /// <returns>
        /// returns the Dataset.
        /// </returns>
        public DataSet getFreezeActionType(string filterConditions, IDbConnection myconnection)
        {
            DataBase myData = new DataBase(_loginModel);
            string myQry = "SELECT PLCodeMast.IntCode,PLCodeMast.PLCodeName" +
                " FROM  PLCodeMast " + Settings.dbNoLockString + " WHERE (PLCodeMast.R = 0) " +
                "AND (PLCodeMast.T = 0) AND PLCodeMast.type = 2 and " + filterConditions + " ORDER BY PLCodeName";
            // With null, the method opens and disposes its own connection. A connection supplied
            // by the caller is used as it is and left for the caller to dispose.
            if (myconnection == null)
            {
                using (IDbConnection con = myData.GetConnection())
                {
                    return myData.ExecuteDataset(con, CommandType.Text, myQry);
                }
            }
            else
            {
                return myData.ExecuteDataset(myconnection, CommandType.Text, myQry);
            }
        }
        #endregion "Method : getPLCodeList()"
        #region "getNameKByCondi"
        /// <summary>
        /// This Method is used to get name from PlCodeMast
        /// </summary>
        /// <param name="codi">A string value holding the string expression</param>
        /// <returns>
        /// returns the string.
        /// </returns>
        public string getNameKByCondi(string paraCondiString)
        {
            string myQry = "SELECT PlcodeMast.NameK from PlCodeMAst  " + Settings.dbNoLockString +
                           " where plcodeMast.Type = 2 AND PlCodeMast.R=0  AND " + paraCondiString;
            object txtKName;
            string strKName = string.Empty;
            DataBase myData = new DataBase(_loginModel);
            using (IDbConnection con = myData.GetConnection())
            {
                txtKName = myData.ExecuteScalar(con, CommandType.Text, myQry);
            }

            // A missing row and a NULL NameK both give an empty string. When the condition matches
            // several rows, which NameK comes back is not fixed because there is no ORDER BY.
            if (txtKName == null || txtKName == System.DBNull.Value)
            {
                strKName = string.Empty;
            }
            else
            {
                strKName = txtKName.ToString();
            }
            return strKName;
        }
        #endregion "Method : getNameKByCondi()"
        #region "getSaluteByPLGrpCode"
        /// <summary>
        /// This Method is used to get list of detail from PlCodeMast
        /// </summary>
        /// <param name="filterCondition">
        /// string to merge with the condition.
        /// </param>
        /// <returns>
        /// returns the Dataset.
        /// </returns>
        public DataSet getSaluteByPLGrpCode(string strCondi)
        {
            DataBase myData = new DataBase(_loginModel);
            // Limited to type 2 rows of the '#SALUTE' entity. strCondi is inserted as is after
            // AND.
            string myQry = "SELECT PLCodeMast.PLCodeName,PLCodeMast.strCode " +
                " FROM  PLCodeMast " + Settings.dbNoLockString + " WHERE (PLCodeMast.R = 0) " +
                "AND (PLCodeMast.T = 0) AND PLCodeMast.type = 2  AND PLCodeMast.PLEntityId='#SALUTE' "
                + "AND " + strCondi + "Order by PLCodeMast.PLCodeName";
            DataSet ds;
            using (IDbConnection con = myData.GetConnection())
            {
                ds = myData.ExecuteDataset(con, CommandType.Text, myQry);
            }
            return ds;
        }
        #endregion "Method : getSaluteByPLGrpCode()"
    }
}
