using System;
using System.Data;
using Common;

namespace DataAccess
{
    /// <summary>
    /// The constructor of AccountDB and the look-ups of an account head that the other
    /// AccountDB parts and their callers (PartyDB, NomastDB, ElementDB, FinalAcDB) use.
    /// </summary>
    public partial class AccountDB
    {
        public AccountDB(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>Prefix (Pfix) of the account head</summary>
        public string getAcPfix(string acmastID)
        {
            return getAcMastField("Pfix", acmastID, null);
        }

        /// <summary>Account act id (AcActId) of the account</summary>
        public string getAcActIdByID(string acmastID)
        {
            return getAcMastField("AcActId", acmastID, null);
        }

        public string getAcActIdByID(string acmastID, IDbConnection connection)
        {
            return getAcMastField("AcActId", acmastID, connection);
        }

        /// <summary>Super (top group) id (AcSuperId) of the account</summary>
        public string getAcSuperIDByID(string acmastID)
        {
            return getAcMastField("AcSuperId", acmastID, null);
        }

        public string getAcSuperIDByID(string acmastID, IDbConnection connection)
        {
            return getAcMastField("AcSuperId", acmastID, connection);
        }

        /// <summary>The tree of account groups and heads (type 1 and 2), in print order</summary>
        public DataSet getAcTopTree()
        {
            DataBase DB = new DataBase(this._loginModel);
            string sql = "SELECT AcMastId, Account, AcParentId, AcSuperId, AcActId, BalSheet, DrCr, Type, PrintOrder FROM AcMast " + Settings.dbNoLockString +
                         " WHERE AcMast.R=0 AND AcMast.T=0 AND (AcMast.Type=1 OR AcMast.Type=2) ORDER BY PrintOrder, Account";
            using (IDbConnection cn = DB.GetConnection())
            {
                return DB.ExecuteDataset(cn, CommandType.Text, sql);
            }
        }

        private string getAcMastField(string fieldName, string acmastID, IDbConnection connection)
        {
            DataBase DB = new DataBase(this._loginModel);
            string sql = "SELECT " + fieldName + " FROM AcMast " + Settings.dbNoLockString + " WHERE AcMast.R=0 AND AcMastId ='" + EscapeSql(acmastID) + "'";
            object obj;
            if (connection != null)
            {
                obj = DB.ExecuteScalar(connection, CommandType.Text, sql);
            }
            else
            {
                using (IDbConnection cn = DB.GetConnection())
                {
                    obj = DB.ExecuteScalar(cn, CommandType.Text, sql);
                }
            }
            return obj == null || obj == DBNull.Value ? string.Empty : obj.ToString().Trim();
        }
    }
}
