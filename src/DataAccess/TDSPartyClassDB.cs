/*
 * Lists TDS party classes of TYPE 2, sorted by ClassName.
 */
using System.Data;
using Common;
using Common.Model;

namespace DataAccess
{
    public class TDSPartyClassDB
    {
        private LoginModel _loginModel { get; set; }

        public TDSPartyClassDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// filterCondiString is appended as it is after AND, so it must be a non-empty condition.
        /// Pass "1=1" for no filtering.
        /// </summary>
        public DataSet getTDSPartyClassList(string filterCondiString)
        {
            string sql = "SELECT TDSPartyClassID, ClassName, TDSPartyTypeCode "
                            + "FROM TDSPartyClass " + Settings.dbNoLockString + " "
                            + "WHERE R = 0 AND T = 0 AND TYPE = 2 "
                            + " AND " + filterCondiString
                            + " ORDER BY ClassName";

            DataSet dataSet;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                dataSet = dataBase.ExecuteDataset(conn, CommandType.Text, sql);
            }
            return dataSet;
        }
    }
}
