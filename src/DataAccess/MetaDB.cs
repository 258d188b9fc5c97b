/*
 * Reads and writes table metadata: MetaTable rows and the MetaField rows tied to them, through a
 * DataBase helper built from the constructor's LoginModel. post saves the MetaTable part of a
 * MetaTableDS in one transaction, first giving inserts a new transaction number. fillByID and
 * fillByCondi load both tables into the caller's dataset over one connection. The list, name and
 * mid queries read only MetaTable, with R=0 and a T filter. builtFieldType returns a fixed lookup
 * table made in memory.
 */
using System;
using System.Linq;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common;
using Common.Model;

namespace DataAccess
{
    /// <summary>
    /// DB Class  MetaDB
    /// </summary>
    public class MetaDB
    {
        /// <summary>
        /// Login context passed to every DataBase instance and to TranDB.
        /// </summary>
        private LoginModel _loginModel { get; set; }

        public MetaDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes for use inside quoted SQL literals; null stays null.
        /// </summary>
        private static string escapeSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }


        /// <summary>
        /// Post method for MetaTable
        /// </summary>
        /// <param name="ds"></param>
        /// <param name="entry"></param>
        public bool post(MetaTableDS ds, EntryEnum entry)
        {
            // Always uses the login connection, and prepareDsForUpdation runs before the
            // connection is opened; any failure is rethrown as a DALException holding the dataset.
            DataBase myDataBase = new DataBase(_loginModel);

            try
            {
                if (entry == EntryEnum.Insert)
                {
                    // Insert only: the first MetaTable row gets a fresh tno before any database
                    // write.
                    replanceTranNo(ds);
                }

                myDataBase.prepareDsForUpdation(ds, "MetaTable", entry);
                using (IDbConnection conn = myDataBase.GetConnection())
                {
                    IDbTransaction tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);

                    // Tracking, writing and the HO update all use key column MetaTableID on the
                    // same transaction, and Commit is reached only after all three return.
                    myDataBase.TrackUpdate(ds, entry, tran, "MetaTable", "MetaTableID");
                    
                    myDataBase.UpdateDataset(ds, entry, tran, "MetaTable", "MetaTableID");
                    myDataBase.UpdateDataForHO(ds, entry, tran, "MetaTable", "MetaTableID");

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
        /// Overwrites tno on the first MetaTable row with a number from TranDB; an empty table
        /// makes Rows[0] throw.
        /// </summary>
        private void replanceTranNo(MetaTableDS ds)
        {
            string newTno = string.Empty;

            newTno = TranDB.getTranNo(_loginModel);

            DataRow aRow = ds.Tables["MetaTable"].Rows[0];
            aRow["tno"] = newTno;
        }
        /// <summary>
        /// Fills the header and its fields for one id into the same dataset over one connection,
        /// mapping the results to the MetaTable and MetaField tables; the field query matches on
        /// the column MataTableID as spelled, and the passed dataset is returned.
        /// </summary>
        public DataSet fillByID(MetaTableDS ds, string metaTableID)
        {
            DataBase myDataBase = new DataBase(_loginModel);

            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataBase.FillDataset(conn, CommandType.Text, "Select * from MetaTable Where R=0 and T=0 and MetaTableID='" + escapeSqlText(metaTableID) + "'",
                    ds, new string[] { "MetaTable" });

                myDataBase.FillDataset(conn, CommandType.Text, "Select * from MetaField Where R=0 and T=0 and MataTableID='" + escapeSqlText(metaTableID) + "'",
                   ds, new string[] { "MetaField" });
                
                return ds;
            }

        }
        /// <summary>
        /// condiString is appended as a raw predicate to both queries, so it may only name columns
        /// that exist in both MetaTable and MetaField.
        /// </summary>
        public DataSet fillByCondi(MetaTableDS ds, string condiString)
        {
            DataBase myDataBase = new DataBase(_loginModel);

            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataBase.FillDataset(conn, CommandType.Text, "Select * from MetaTable Where R=0 and T=0 and " + condiString ?? "",
                    ds, new string[] { "MetaTable" });

                myDataBase.FillDataset(conn, CommandType.Text, "Select * from MetaField Where R=0 and T=0 and " + condiString ?? "",
                   ds, new string[] { "MetaField" });

                return ds;
            }

        }

        #region GetMethod
        /// <summary>
        /// Lists tables with T=0.
        /// </summary>
        public DataSet getMetaTableList()
        {
            return getMetaTableList(0);
        }
        /// <summary>
        /// T is an int formatted straight into the query, e.g. T=1 gives ... where R=0 and T=1.
        /// </summary>
        public DataSet getMetaTableList(int T)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            string conditionString = "SELECT MetaTableID,MetaTableName,FieldListType FROM MetaTable where R=0 and T=" + T + "";
            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(conn, CommandType.Text, conditionString);
            }
            return myDataSet;
        }
        /// <summary>
        /// Matches an active MetaTable by exact MetaTableName; of the three selected columns the
        /// scalar read gives MetaTableID, which is cast to string.
        /// </summary>
        public string getByName(string name)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            string condiString = "SELECT MetaTableID,MetaTableName,FieldListType " +
                                    "FROM MetaTable " +
                                    "WHERE R=0 AND T=0 AND MetaTableName='" + escapeSqlText(name) + "'";
            string pName = string.Empty;
            using (IDbConnection conn = myDataBase.GetConnection())
            {
                pName = (string)myDataBase.ExecuteScalar(conn, CommandType.Text, condiString);
            }
            return pName;
        }
        /// <summary>
        /// Returns the mid column of the active MetaTable with the given id.
        /// </summary>
        public DataSet getentityproperty(string metaTableID)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;

            string condiString = "SELECT mid FROM MetaTable WHERE R=0 AND T=0 AND MetaTableID='" + escapeSqlText(metaTableID) + "'";

            using (IDbConnection conn = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(conn, CommandType.Text, condiString);
            }
            return myDataSet;
        }
        /// <summary>
        /// Builds a FieldType table with FieldTypeID and FieldTypeName columns and four fixed rows,
        /// where an empty FieldTypeID matches the None row.
        /// </summary>
        public DataTable builtFieldType()
        {
            DataTable myDt = new DataTable("FieldType");

            myDt.Columns.Add("FieldTypeID", typeof(string));
            myDt.Columns.Add("FieldTypeName", typeof(string));


            myDt.Rows.Add(new object[] { "I", "Inbuilt Account" });
            myDt.Rows.Add(new object[] { "U", "UserField" });
            myDt.Rows.Add(new object[] { "P", "Programmer" });
            myDt.Rows.Add(new object[] { string.Empty, "None" });

            return myDt;
        }
        #endregion
    }
}
