/*
 * Builds SELECT statements over the student table and CourseMast and returns the results as
 * DataSets. Each method opens and disposes its own connection through DataBase. The shared student
 * column list ends in "where 1=1 ", so callers can append "AND ..." clauses to it.
 * getListByAccountOrName searches by account prefix first, falls back to a name search, and
 * reports through its out parameter which search matched.
 */
using System;
using System.Linq;
using System.Data;
using Common;
using Common.Model;
namespace DataAccess
{
   public class StudentAcnoDB
    {
       public StudentAcnoDB(LoginModel loginModel)
       {
           _loginModel = loginModel;
       }
       private LoginModel _loginModel;

       private static string sqlQuote(string value)
       {
           return value == null ? null : value.Replace("'", "''");
       }

        /// <summary>
        /// Roll is produced by converting Rollno with str, trimming the leading spaces and
        /// appending rollsfix; Settings.dbNoLockString is placed right after the table name.
        /// </summary>
        private string getSubNoListSqlString()
        {
            string sqlString =
                "select "+
                "Acmastid"+
                ",CourseName,prdname"+
                ",locid"+
                ",AcParentId"+
                ",shortac"+
                ",brName"+
                ",Account"+
                ",Name"+
                ",birthdt"+
                ",mobileno"+
                ",mobileno1"+
                ",Pname"+
                ",DoorNo"+
                ",add1"+
                ",add2"+
                ",add3"+
                ",EccNo"+
                ",IsClosed"+
                ",T"+
                ",Pincode"+
                ",Post,"+
                "Division,ltrim(str(Rollno)) + rollsfix as Roll " +
                "from student " + Settings.dbNoLockString + " where 1=1 ";
            return sqlString;
        }
        /// <summary>
        /// Returns a fresh DataSet with no tables when typedString is empty, because no query runs
        /// in that case. Otherwise it returns the rows from the account search, or from the name
        /// search if the account search found none. accountORname ends as "ACCOUNT", "NAME" or
        /// empty.
        /// </summary>
        public DataSet getListByAccountOrName(string acParentId, string acLocId, string typedString, out string accountORname,int defaultSeachCode)
        {
             DataBase objDataBase = new DataBase(this._loginModel);
             accountORname = string.Empty;
             DataSet ds = new DataSet();

                string sqlString = this.getSubNoListSqlString();
                sqlString = sqlString + " AND Student.AcParentId = '" + sqlQuote(acParentId) + "'";

                // A null location skips the location filter, while an empty string still filters
                // on LocId = ''.
                if (acLocId != null)
                {
                    sqlString = sqlString + " AND Student.LocId ='" + sqlQuote(acLocId) + "'";
                }

                string quotedTyped = sqlQuote(typedString);

                using (IDbConnection cnn = objDataBase.GetConnection())
                {
                    // A null typedString passes this check and quotes to null, which concatenates
                    // as nothing, so the pattern becomes like '%' and matches every account.
                    if (typedString != string.Empty)
                    {
                        accountORname = "ACCOUNT";

                        ds = objDataBase.ExecuteDataset(cnn, System.Data.CommandType.Text, sqlString + " AND student.Account like '" + quotedTyped + "%' ORDER BY ISCLOSED,PFIX,VCNO,SFIX");

                        // The name search runs only when no account starts with the typed text.
                        if (ds.Tables[0].Rows.Count == 0)
                        {
                            // A code of 1 matches the name anywhere; any other value matches only
                            // names that start with the typed text.
                            if (defaultSeachCode == 1)
                            {
                                ds = objDataBase.ExecuteDataset(cnn, System.Data.CommandType.Text, sqlString + " AND Name like '%" + quotedTyped + "%' ORDER BY ISCLOSED,PFIX,VCNO,SFIX");
                            }
                            else
                            {
                                ds = objDataBase.ExecuteDataset(cnn, System.Data.CommandType.Text, sqlString + " AND Name like '" + quotedTyped + "%' ORDER BY ISCLOSED,PFIX,VCNO,SFIX");
                            }
                            accountORname = "NAME";
                        }
                        // Clears the label when the name fallback also found nothing.
                        if (ds.Tables[0].Rows.Count == 0)
                        {
                            accountORname = string.Empty;
                        }
                    }
                }
              
                return ds;
        }

        public DataSet getSubNumberListByCondi(string condiString)
        {
            DataBase objDB = new DataBase(this._loginModel);
            string sql = getSubNoListSqlString();
            // condiString is inserted verbatim; the ordering matches the account search in
            // getListByAccountOrName.
            sql = sql + " AND " + condiString + " ORDER BY student.IsClosed,student.Pfix,student.Vcno,student.Sfix";

            DataSet ds;
            using (IDbConnection cnn = objDB.GetConnection())
            {
                ds = objDB.ExecuteDataset(cnn, System.Data.CommandType.Text, sql);
            }
            return ds;
        }

        public DataSet getCourse(string filterString)
        {
            string sqlString = "SELECT CourseMastid,Name,code " +
                               " FROM CourseMast " + Settings.dbNoLockString + " WHERE " +
                               "  R = 0 AND T = 0 and type=2 ";

            // A null filterString returns every CourseMast row with R=0, T=0 and type=2; otherwise
            // it is appended verbatim as an extra AND clause.
            if (filterString != null)
            {
                sqlString = sqlString + " AND " + filterString;

            }
            DataSet ds;
            DataBase objDB = new DataBase(_loginModel);
            using (IDbConnection cnn = objDB.GetConnection())
            {
                ds = objDB.ExecuteDataset(cnn, CommandType.Text, sqlString);
            }
            return ds;
        }

    }
}
