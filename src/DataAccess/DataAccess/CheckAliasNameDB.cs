/*
 * Queries and maintains the fieldlist and frnkeyref tables, looking up fields by name and the rows
 * that link a foreign key to an original table and field. Every method builds SQL text with each
 * argument passed through escapeSql and opens its own connection from the stored LoginModel. Each
 * then does one of three things: returns an ExecuteDataset result, returns a single ExecuteScalar
 * value as a string, or runs one INSERT or UPDATE in a committed transaction.
 */
using System;
using System.Data;
using Common.Model;
using Common;

namespace DataAccess
{
    public class CheckAliasNameDB
    {
        private LoginModel _loginModel { get; set; }

        public CheckAliasNameDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes so an argument stays inside its quoted literal; null becomes an
        /// empty literal after concatenation.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        
        public DataSet getByFieldName(string strFieldName)
        {
            DataSet dsResult;
            DataBase db = new DataBase(_loginModel);
            string strSQL = "SELECT * from fieldlist where Name ='" + escapeSql(strFieldName) + "'";

            using (IDbConnection conn = db.GetConnection())
            {
                dsResult = db.ExecuteDataset(conn, CommandType.Text, strSQL);
            }

            return dsResult;
        }

        public DataSet getFromFrnKeyRef(string strFieldName, string strOrgnlField)
        {
            DataSet dsResult;
            DataBase db = new DataBase(_loginModel);
            // There is no R filter here, so this sees every frnkeyref row for the foreign key
            // except those whose original field equals strOrgnlField.
            string strSQL = "SELECT * from frnkeyref where frnkeyref.foreignkey = '" + escapeSql(strFieldName) + "' and (originalfield <> '" + escapeSql(strOrgnlField) + "')";
            using (IDbConnection conn = db.GetConnection())
            {
                dsResult = db.ExecuteDataset(conn, CommandType.Text, strSQL);
            }

            return dsResult;
        }

        /// <summary>
        /// The location id is always Settings.companyInfo.hoLocID rather than a caller value. The
        /// row is committed alone and true is returned; a database error propagates as an
        /// exception.
        /// </summary>
        public bool insert(string tblId, string TblName, string ForeignKey, string OriginalTbl, string originalfield)
        {
            IDbTransaction tran = null;
            DataBase db = new DataBase(_loginModel);

            string strSQL = "INSERT INTO frnkeyref " +
                           "(frnkeyRefId,TblName,ForeignKey,OriginalTbl,originalfield,locid) VALUES ('" +
                        escapeSql(tblId) + "','" + escapeSql(TblName) + "','" + escapeSql(ForeignKey) + "','" + escapeSql(OriginalTbl) + "','" + escapeSql(originalfield) + "','" + Settings.companyInfo.hoLocID + "')";
            using (IDbConnection conn = db.GetConnection())
            {
                tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                db.ExecuteNonQuery(tran, CommandType.Text, strSQL);
                tran.Commit();

                return true;
            }
        }

        /// <summary>
        /// Changes only originalfield on the row whose id is tblId. The affected-row count is not
        /// checked, so an update that matches no row still commits and returns true.
        /// </summary>
        public bool update(string tblId, string stroriginalfield)
        {
            IDbTransaction tran = null;
            DataBase db = new DataBase(_loginModel);

            string strSQL = "update frnkeyref  set originalfield =  '" + escapeSql(stroriginalfield) + "' where frnkeyrefid = '" + escapeSql(tblId) + "'";
            using (IDbConnection conn = db.GetConnection())
            {
                tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                db.ExecuteNonQuery(tran, CommandType.Text, strSQL);
                tran.Commit();
                return true;
            }
        }

        public DataSet getAliasNameDepencency(string strFieldName)
        {
            DataSet dsResult;
            DataBase db = new DataBase(_loginModel);

            string strSQL = "select TblName,ForeignKey,OriginalTbl,originalfield from frnkeyref where r = 0 and ForeignKey = '" + escapeSql(strFieldName) + "' order by TblName";
            using (IDbConnection conn = db.GetConnection())
            {
                dsResult = db.ExecuteDataset(conn, CommandType.Text, strSQL);
            }

            return dsResult;
        }

        public string getOriginalFieldName(string strFieldName)
        {
            object objresult;
            DataBase db = new DataBase(_loginModel);
            // ExecuteScalar takes the first column of the first row, so when several rows match,
            // which one wins is not determined by the query.
            string strSQL = "select Originalfield from frnkeyref where r = 0 and ForeignKey = '" + escapeSql(strFieldName) + "' ";

            using (IDbConnection conn = db.GetConnection())
            {
                objresult = db.ExecuteScalar(conn, CommandType.Text, strSQL);
            }

            // No row gives a single space, not an empty string, unlike CheckAliasField, so callers
            // must test for the right sentinel. A DBNull value gives an empty string through
            // ToString.
            return objresult == null ? " " : objresult.ToString();
        }

        public DataSet getSelfNameDep(string strFieldName)
        {
            DataSet dsResult;
            DataBase db = new DataBase(_loginModel);
            // The alias names the second column tbltype even though it holds the field name. Rows
            // whose tbltype is S are excluded.
            string strSQL = "select tblname ,name tbltype from fieldlist where tbltype<>'S' and name = '" + escapeSql(strFieldName) + "' order by name";

            using (IDbConnection conn = db.GetConnection())
            {
                dsResult = db.ExecuteDataset(conn, CommandType.Text, strSQL);
            }

            return dsResult;
        }

        public DataSet getGrpByAliasNameDep(string strFieldName)
        {
            DataSet dsResult;
            DataBase db = new DataBase(_loginModel);
            // Returns each original table once for the foreign key, however many frnkeyref rows
            // point to it.
            string strSQL = "select distinct(OriginalTbl)  from frnkeyref where r = 0 and ForeignKey = '" + escapeSql(strFieldName) + "' ";

            using (IDbConnection conn = db.GetConnection())
            {
                dsResult = db.ExecuteDataset(conn, CommandType.Text, strSQL);
            }

            return dsResult;
        }

        public string CheckAliasField(string strFieldName)
        {
            DataBase db = new DataBase(_loginModel);
            string strSQL = "select originalfield from  frnkeyref where r = 0 and foreignkey = '" + escapeSql(strFieldName) + "' and originalfield <>'" + escapeSql(strFieldName) + "' ";
            //this query check alias field of atable
            object objresult;
            using (IDbConnection conn = db.GetConnection())
            {
                objresult = db.ExecuteScalar(conn, CommandType.Text, strSQL);
            }
            // An empty string means no original field with a different name was found.
            return objresult == null ? string.Empty : objresult.ToString();
        }

        public DataSet GetForignKeyTbl(string strTblName, string strFieldName, string strOriginalField)
        {
            string strSQL;
            DataSet dsResult;
            DataBase db = new DataBase(_loginModel);
            // Matches all three columns exactly, so a non-empty table means this table, key and
            // original-field triple is already recorded.
            strSQL = "SELECT * FROM FRNKEYREF WHERE TBLNAME = '" + escapeSql(strTblName) + "' AND FOREIGNKEY = '" + escapeSql(strFieldName) + "' AND ORIGINALFIELD = '" + escapeSql(strOriginalField) + "'";

            using (IDbConnection conn = db.GetConnection())
            {
                dsResult = db.ExecuteDataset(conn, CommandType.Text, strSQL);
            }

            return dsResult;
        }

        public DataSet GetForignKey(string strTblName, string strFieldName)
        {
            string strSQL;
            DataSet dsResult;
            DataBase db = new DataBase(_loginModel);
            // Unlike GetForignKeyTbl, the original field is not compared, and neither of these two
            // queries filters on R.
            strSQL = "SELECT * FROM FRNKEYREF WHERE TBLNAME = '" + escapeSql(strTblName) + "' AND FOREIGNKEY = '" + escapeSql(strFieldName) + "'";
            //this query checks for forign key tbl name and field name 
            using (IDbConnection conn = db.GetConnection())
            {
                dsResult = db.ExecuteDataset(conn, CommandType.Text, strSQL);
            }

            return dsResult;
        }

        //////////////// check user defined checks

        public DataSet GetFieldExist(string strTblName, string strFieldName)
        {
            string strSQL;
            DataSet dsResult;
            DataBase db = new DataBase(_loginModel);
            // A non-empty table means the field already exists among the table's fieldlist rows of
            // type U.
            strSQL = "select * from fieldlist where tbltype ='U' and  tblname= '" + escapeSql(strTblName) + "' and  name  = '" + escapeSql(strFieldName) + "'";
            using (IDbConnection conn = db.GetConnection())
            {
                dsResult = db.ExecuteDataset(conn, CommandType.Text, strSQL);
            }

            return dsResult;

        }

        public DataSet isforprimaryid(string strTblName, string strFieldName)
        {
            string strSQL;
            DataSet dsResult;
            DataBase db = new DataBase(_loginModel);
            // The table-plus-id comparison is between two literals, so it is a constant. For table
            // Item and field ItemId, the query returns the type U rows named ItemId if 'Itemid'
            // equals 'ItemId' under the database collation, and nothing otherwise.
            strSQL = "Select * from fieldlist where tbltype='U' and name = '" + escapeSql(strFieldName) + "' and '" + escapeSql(strTblName) + "id'= '" + escapeSql(strFieldName) + "'";


            using (IDbConnection conn = db.GetConnection())
            {
                dsResult = db.ExecuteDataset(conn, CommandType.Text, strSQL);
            }

            return dsResult;
        }

    }
}
