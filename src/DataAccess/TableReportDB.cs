/*
 * Manages GQTblMast table definitions used by table reports. post saves a definition, and for new
 * entries gives it a fresh transaction number; the tracking, main and HO writes run in one
 * transaction. Other methods load one definition by id, list or look up definitions, and run a
 * generic SELECT built from caller fragments against any table. Two methods return fixed in-memory
 * lookup tables for data types and control types, and one reads the auto-fill fields linked to a
 * report.
 */
using System;
using System.Data;
using Common;
using Common.Model;

namespace DataAccess
{
    public class TableReportDB
    {
        private LoginModel _loginModel { get; set; }

        public TableReportDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// New entries get their tno before preparation. The calls then run in order: TrackUpdate,
        /// UpdateDataset, UpdateDataForHO, then a single Commit. Any failure is rethrown as a
        /// DALException whose message ends in " [Updatefailure]".
        /// </summary>
        public bool post(TableReportDS ds, EntryEnum entry)
        {
            DataBase db = new DataBase(_loginModel);

            try
            {
                if (entry == EntryEnum.NEW)
                {
                    replanceTranNo(ds);
                }

                db.prepareDsForUpdation(ds, "GQTblMast", entry);

                using (IDbConnection conn = db.GetConnection())
                {
                    IDbTransaction trans;
                    trans = conn.BeginTransaction(IsolationLevel.ReadCommitted);

                    db.TrackUpdate(ds, entry, trans, "GQTblMast", "GQTblMastID");
                    db.UpdateDataset(ds, entry, trans, "GQTblMast", "GQTblMastID");

                    db.UpdateDataForHO(ds, entry, trans, "GQTblMast", "GQTblMastID");

                    trans.Commit();
                }
                return true;
            }
            catch (Exception err)
            {
                throw new DALException(err.Message + " [Updatefailure]", err, ds);
            }
        }

        /// <summary>
        /// Fills the dataset with the GQTblMast record whose GQTblMastID is tblmastId.
        /// </summary>
        public void fillByID(TableReportDS ds, string tblmastId)
        {
            DataBase db = new DataBase(_loginModel);

            using (IDbConnection conn = db.GetConnection())
            {
                db.FillDatasetByID(ds, conn, "GQTblMastID", tblmastId);
            }
        }

        /// <summary>
        /// Requires at least one row in GQTblMast. The first row's tno receives the number returned
        /// by the last getTranNo call.
        /// </summary>
        private void replanceTranNo(TableReportDS ds)
        {
            string no = TranDB.getTranNo(_loginModel);

            no = TranDB.getTranNo(_loginModel);
            DataRow dr = ds.Tables["GQTblMast"].Rows[0];
            dr["tno"] = no;
        }

        /// <summary>
        /// Lists only definitions with R = 0 and T = 0.
        /// </summary>
        public DataSet getTblMastList()
        {
            DataBase objProdDb = new DataBase(_loginModel);

            DataSet tblmastSSessionObject;
            string sqlstatement = "SELECT GQTblMastID,TableName,Alias FROM GQTblMast where GQTblMast.R=0 and GQTblMast.T=0";
            using (IDbConnection conn = objProdDb.GetConnection())
            {
                tblmastSSessionObject = objProdDb.ExecuteDataset(conn, CommandType.Text, sqlstatement);
            }
            return tblmastSSessionObject;
        }

        /// <summary>
        /// Same as the overload above, but the T value is chosen by the caller.
        /// </summary>
        public DataSet getTblMastList(int T)
        {
            DataBase objProdDb = new DataBase(_loginModel);

            DataSet tblmastSSessionObject;
            string sqlstatement = "SELECT GQTblMastID,TableName,Alias FROM GQTblMast where GQTblMast.R=0 and GQTblMast.T=" + T +"";
            using (IDbConnection conn = objProdDb.GetConnection())
            {
                tblmastSSessionObject = objProdDb.ExecuteDataset(conn, CommandType.Text, sqlstatement);
            }
            return tblmastSSessionObject;
        }

        /// <summary>
        /// Fixed codes for field data types: N, S and D.
        /// </summary>
        public DataTable getRptTypeList()
        {
            DataTable dataTable = new DataTable("rptType");
            dataTable.Columns.Add("RptTypeID", typeof(string));
            dataTable.Columns.Add("RptTypeName", typeof(string));
            dataTable.Rows.Add(new object[] { "N", "Numeric" });
            dataTable.Rows.Add(new object[] { "S", "String" });
            dataTable.Rows.Add(new object[] { "D", "DateTime" });
            return dataTable;
        }

        /// <summary>
        /// Fixed codes for control types. A single space is the code paired with the name "NULL".
        /// </summary>
        public DataTable getRptCrltTypeList()
        {
            DataTable dataTable = new DataTable("rptControlType");
            dataTable.Columns.Add("RptCrtlTypeID", typeof(string));
            dataTable.Columns.Add("RptCrtlTypeName", typeof(string));
            dataTable.Rows.Add(new object[] { "cb", "ComboBox" });
            dataTable.Rows.Add(new object[] { "dtp", "DateTimePicker" });
            dataTable.Rows.Add(new object[] { "cal", "Calculator" });
            dataTable.Rows.Add(new object[] { " ", "NULL" });
            return dataTable;
        }

        /// <summary>
        /// The query returns GQTblMastID first, so the scalar is that id. The cast gives null when
        /// the scalar is null, and throws if the value is not a string.
        /// </summary>
        public string getByName(string name)
        {
            DataBase objProdDb = new DataBase(_loginModel);

            string sqlstatement = "SELECT GQTblMastID,TableName,Alias FROM GQTblMast where GQTblMast.R=0 and GQTblMast.T=0 AND GQTblMast.TableName='" + (name ?? string.Empty).Replace("'", "''") + "'";

            string gQTblMastId;
            using (IDbConnection conn = objProdDb.GetConnection())
            {
                gQTblMastId = (string)objProdDb.ExecuteScalar(conn, CommandType.Text, sqlstatement);
            }
            return gQTblMastId;
        }

        /// <summary>
        /// Returns only the mid column of the live definition with this id.
        /// </summary>
        public DataSet getentityproperty(string gQTblMastId)
        {
            DataBase objProdDb = new DataBase(_loginModel);
            string sqlstatement = "SELECT GQTblMast.mid "
                + " FROM GQTblMast "
                + " WHERE (GQTblMast.R = 0) AND "
                + " (GQTblMast.T = 0) AND GQTblMast.GQTblMastId='" + (gQTblMastId ?? string.Empty).Replace("'", "''") + "'";

            DataSet dataSet;
            using (IDbConnection conn = objProdDb.GetConnection())
            {
                dataSet = objProdDb.ExecuteDataset(conn, CommandType.Text, sqlstatement);
            }
            return dataSet;
        }

        /// <summary>
        /// Returns null when tableName is empty. An empty condition becomes "1=1" and empty columns
        /// become "*". An order text such as "Name" becomes " Order By Name", while "ORDER BY Name"
        /// is kept because it already starts with "order". All fragments are inserted as they are.
        /// </summary>
        public DataSet getRecordByTableName(string tableName, string condiStr, string orderStr, string columnStr)
        {
            DataBase objProdDb = new DataBase(_loginModel);

            string sqlstatement = string.Empty;
            if (tableName == null || tableName == string.Empty)
            {
                return null;
            }

            if (condiStr == null || condiStr == string.Empty)
            {
                condiStr = "1=1";
            }

            if (orderStr != null && orderStr != string.Empty)
            {
                if (!orderStr.ToLower().Trim().StartsWith("order"))
                {
                    orderStr = " Order By " + orderStr;
                }

            }

            if (columnStr == null || columnStr == string.Empty)
            {
                columnStr = " * ";
            }

            sqlstatement = "SELECT " + columnStr + " FROM " + tableName + " WHERE " + condiStr + " " + orderStr;

            DataSet dataSet;
            using (IDbConnection conn = objProdDb.GetConnection())
            {
                dataSet = objProdDb.ExecuteDataset(conn, CommandType.Text, sqlstatement);
            }
            return dataSet;
        }

        /// <summary>
        /// The argument is compared with GQRptTbl.GQRptMastID. The query returns, for each table
        /// linked to that report, the GQField rows with R = 0 and IsAutoFill = 1.
        /// </summary>
        public DataSet getGqFieldDefautDataList(string strGqTblMastID)
        {
            string sqlString = "SELECT  GQRptTbl.GQTblMastID, GQRptTbl.GQRptMastID, GQRptTbl.GQRptTblID, " +
                                "GQField.FieldName, GQField.DisplayName, GQField.Type, GQField.ControlType, " +
                                "GQField.IsIdField, GQField.QueryString, GQField.IsAutoFill, GQField.GQOperatorID," +
                                "GQTblMast.TableName " +
                                " FROM GQRptTbl " +
                                "INNER JOIN  GQTblMast ON GQRptTbl.GQTblMastID = GQTblMast.GQTblMastID " +
                                "INNER JOIN  GQField ON GQTblMast.GQTblMastID = GQField.GQTblMastID " +
                                "WHERE GQRptTbl.R = 0 AND GQRptTbl.T = 0 AND GQTblMast.R = 0 AND GQTblMast.T=0 " +
                                "AND GQField.R = 0 AND GQField.IsAutoFill = 1 AND GQRptTbl.GQRptMastID = '" + (strGqTblMastID ?? string.Empty).Replace("'", "''") + "'";

            DataSet dataSet;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                dataSet = dataBase.ExecuteDataset(conn, CommandType.Text, sqlString);
            }
            return dataSet;
        }
    }
}
