/*
 * Reads and updates registration codes held on the Company table, using a new DataBase connection
 * per call. The read looks only at the live row (R = 0, T = 0), while both updates have no WHERE
 * clause and so set the column on every Company row.
 */
using Common;
using Common.Model;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System;
using System.Data;

namespace DataAccess
{
    public class AmcRenewalDB
    {
        private LoginModel _loginModel { get; set; }
        public AmcRenewalDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }
        public string getAmcDueDate()
        {
            DataBase db = new DataBase(_loginModel);

            // The value read is Pcode, the same column updateRegistrationCode writes.
            string commandText = " SELECT  Pcode FROM Company " + Common.Settings.dbNoLockString + " WHERE R = 0 AND T = 0";
            object objDate;
            using (IDbConnection conn = db.GetConnection())
            {
                objDate = db.ExecuteScalar(conn, CommandType.Text, commandText);
            }
            // Returns an empty string when there is no live Company row or Pcode is NULL.
            return (objDate != null && objDate != DBNull.Value ? objDate.ToString() : string.Empty);

        }
        public void updateRegistrationCode(string strCode)
        {
            // The code is quote-escaped before being embedded in the literal.
            string commandText = "UPDATE company set Pcode ='" + escapeSql(strCode) + "'";
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                db.ExecuteNonQuery(conn, CommandType.Text, commandText);
            }
        }
        public void updateSoftwareRegistrationCode(string strCode)
        {
            string commandText = "UPDATE company set ProductRegCode ='" + escapeSql(strCode) + "'";
            DataBase db = new DataBase(_loginModel);
            using (IDbConnection conn = db.GetConnection())
            {
                db.ExecuteNonQuery(conn, CommandType.Text, commandText);
            }
        }

        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
