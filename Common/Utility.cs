using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Common.Model;

namespace Common
{
    public static class Utility
    {
        private static readonly string[] dateFormats = { "dd/MM/yyyy", "dd-MM-yyyy", "dd/MM/yyyy HH:mm:ss", "dd-MMM-yyyy", "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss" };

        /// <summary>A date as the current culture writes it (DateTime.ToString()), else in one of the product's formats.</summary>
        private static DateTime parseDate(string value)
        {
            DateTime dt;
            if (DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out dt))
                return dt;
            return DateTime.ParseExact(value.Trim(), dateFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces);
        }

        /// <summary>Makes a value safe inside a quoted SQL literal.</summary>
        public static string CleanString(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>The date of the value in a text that the database parses (yyyy-MM-dd).</summary>
        public static string CleanDate(string value)
        {
            return parseDate(value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>The date and time of the value in a text that the database parses.</summary>
        public static string CleanDateTime(string value)
        {
            return parseDate(value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>The date of the value as dd/MM/yyyy.</summary>
        public static string setDMYdtFormat(string value)
        {
            return parseDate(value).ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>A new unique primary-key value for a row of the table.</summary>
        public static string GenerateId(string tableName)
        {
            return Guid.NewGuid().ToString("N");
        }

        public static bool isNumber(string value)
        {
            double d;
            return double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out d);
        }

        /// <summary>Start of the financial year (1 April) that holds the date.</summary>
        public static DateTime getClYrStartDt(DateTime dt)
        {
            return new DateTime(dt.Month >= 4 ? dt.Year : dt.Year - 1, 4, 1);
        }

        public static DateTime getMonthStartDt(DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, 1);
        }

        /// <summary>The key values of the rows whose flag column is 1, as a list for an SQL IN ( ... ).</summary>
        public static string inQueryString(DataSet ds, string keyColumn, string flagColumn)
        {
            return string.Join(",", ds.Tables[0].Rows.Cast<DataRow>()
                .Where(dr => !dr.IsNull(flagColumn) && Convert.ToInt32(dr[flagColumn]) == 1)
                .Select(dr => "'" + CleanString(dr[keyColumn].ToString()) + "'"));
        }

        /// <summary>
        /// Copies columns from the rows of source.Tables[0] into the matching rows of target.Tables[0].
        /// keyColumns holds "targetColumn|sourceColumn" pairs that match the rows; targetColumns[i] takes
        /// sourceColumns[i]. With addMissingRows a source row that matches no target row is added.
        /// </summary>
        public static void FillColumnFromDS(DataSet target, DataSet source, string[] keyColumns, string[] targetColumns, string[] sourceColumns, bool addMissingRows)
        {
            DataTable targetTable = target.Tables[0];
            string[][] keys = keyColumns.Select(k => k.Split('|')).ToArray();
            foreach (DataRow sourceRow in source.Tables[0].Rows)
            {
                DataRow targetRow = targetTable.Rows.Cast<DataRow>().FirstOrDefault(
                    tr => keys.All(k => tr[k[0]].ToString() == sourceRow[k[1]].ToString()));
                if (targetRow == null)
                {
                    if (!addMissingRows)
                        continue;
                    targetRow = targetTable.NewRow();
                    foreach (string[] k in keys)
                        targetRow[k[0]] = sourceRow[k[1]];
                    targetTable.Rows.Add(targetRow);
                }
                for (int i = 0; i < targetColumns.Length; i++)
                    targetRow[targetColumns[i]] = sourceRow[sourceColumns[i]];
            }
        }

        /// <summary>
        /// Links the other tables of the DataSet to the row of the fact table: every row that has the fact
        /// table's id column gets its id, and the entry date where the table has an EDT column.
        /// </summary>
        public static void FillLink(DataSet ds, string factTableName, string factTableIdField, DateTime entryDt, LoginModel loginModel)
        {
            DataRow factRow = ds.Tables[factTableName].Rows[0];
            foreach (DataTable dt in ds.Tables)
            {
                if (dt == factRow.Table || !dt.Columns.Contains(factTableIdField))
                    continue;
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr.RowState == DataRowState.Deleted)
                        continue;
                    dr[factTableIdField] = factRow[factTableIdField];
                    if (dt.Columns.Contains("EDT"))
                        dr["EDT"] = entryDt;
                }
            }
        }

        /// <summary>
        /// In entry mode (a security level above 0) the rows wait for approval: a new row is flagged R = 10,
        /// a changed row R = 11, as DataBase does for a proposed entry.
        /// </summary>
        public static void fillEntryModeFlag(DataSet ds, int entrySecurity, LoginModel loginModel)
        {
            if (entrySecurity <= 0)
                return;
            foreach (DataTable dt in ds.Tables)
            {
                if (!dt.Columns.Contains("R"))
                    continue;
                foreach (DataRow dr in dt.Rows)
                {
                    if (dr.RowState == DataRowState.Added)
                        dr["R"] = 10;
                    else if (dr.RowState == DataRowState.Modified)
                        dr["R"] = 11;
                }
            }
        }
    }
}
