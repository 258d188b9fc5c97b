using System;
using System.Data;

namespace Common
{
    /// <summary>The accounts a bill item posts to (trade head, sub-account, VAT head).</summary>
    public class BillItem
    {
        public string acmastID { get; set; }
        public string acsubID { get; set; }
        public string vatAcmastID { get; set; }
    }

    /// <summary>One configuration value as resolved from ConfigMast / UserConfig.</summary>
    public class Config
    {
        public string valueType { get; set; }
        public string charValue { get; set; }
        public string charSubValue { get; set; }
        public decimal numValue { get; set; }
        public int intNumValue { get; set; }
        public DateTime dtValue { get; set; }
    }

    /// <summary>Errors met while an amendment is applied.</summary>
    public class ErrorData
    {
    }

    /// <summary>A number being generated from a number series (NoMast) and its parts.</summary>
    public class Number
    {
        public string acPfix { get; set; }
        public string districtCode { get; set; }
        public string locPfix { get; set; }
        public string no { get; set; }
        public string noGenCode { get; set; }
        public string pPfix { get; set; }
        public string pZero { get; set; }
        public string phId { get; set; }
        public string prdTypeId { get; set; }
        public string sPfix { get; set; }
        public string secPfix { get; set; }
        public string shortAc { get; set; }
        public string sqSaparator { get; set; }
        public string talukCode { get; set; }
        public int chkDupli { get; set; }
        public int enablePfix { get; set; }
        public int enableSfix { get; set; }
        public int noEntryType { get; set; }
        public int sqFillType { get; set; }
        public int vcNo { get; set; }
    }

    /// <summary>A software registration record.</summary>
    public class SoftReg
    {
        public string SoftRegId { get; set; }
        public string AisCustId { get; set; }
        public string OrderId { get; set; }
        public string RegDt { get; set; }
        public string RegName { get; set; }
        public string EncKeyFld { get; set; }
        public string EncKeyVal { get; set; }
        public string LocId { get; set; }
        public string TrialStartDt { get; set; }
    }

    /// <summary>The connection that DataBase.setActiveConnection made active.</summary>
    public class DBConnectionInfo
    {
        public static DBConnectionInfo Instance { get; private set; }

        public string KeyName { get; private set; }
        public string ConnectionString { get; private set; }
        public string DataSource { get; private set; }
        public string DataBase { get; private set; }

        public static void setDBConnectionInfoInstance(string keyName, string connectionString, string dataSource, string dataBase)
        {
            Instance = new DBConnectionInfo { KeyName = keyName, ConnectionString = connectionString, DataSource = dataSource, DataBase = dataBase };
        }
    }

    /// <summary>Designer-time check of a DataSet before it is posted: shows it and finds empty strings.</summary>
    public static class TestDataSet
    {
        public static bool canPost = true;
        public static string errorColMsg = string.Empty;

        /// <summary>
        /// Writes the rows to be saved to the console, table by table; a text column holding an empty
        /// string in such a row sets canPost to false and is named in errorColMsg.
        /// </summary>
        public static void ShowGrid(DataSet ds)
        {
            foreach (DataTable dt in ds.Tables)
            {
                Console.WriteLine("[" + dt.TableName + "]");
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr.RowState != DataRowState.Added && dr.RowState != DataRowState.Modified)
                        continue;
                    Console.WriteLine(string.Join(" | ", dr.ItemArray));
                    foreach (DataColumn dc in dt.Columns)
                    {
                        if (dc.DataType == typeof(string) && !dr.IsNull(dc) && (string)dr[dc] == string.Empty)
                        {
                            canPost = false;
                            errorColMsg += (errorColMsg == string.Empty ? "" : ", ") + dt.TableName + "." + dc.ColumnName;
                        }
                    }
                }
            }
        }
    }
}
