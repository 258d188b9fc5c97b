using System.Data;
using System.Linq;

namespace SmUtils
{
    public static class TableHelper
    {
        /// <summary>Deletes the rows: a row not yet saved leaves its table, a saved row is marked deleted.</summary>
        public static void deleteRows(DataRow[] rows)
        {
            foreach (DataRow dr in rows)
            {
                if (dr.RowState != DataRowState.Deleted && dr.RowState != DataRowState.Detached)
                    dr.Delete();
            }
        }

        public static void deleteRows(DataTable table)
        {
            deleteRows(table.Rows.Cast<DataRow>().ToArray());
        }
    }
}
