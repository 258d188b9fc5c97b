/*
 * Lists tax sections of TYPE 2 with T = 0 and R = 0, sorted by SectionName.
 */
using System.Data;
using Common;
using Common.Model;

namespace DataAccess
{
    public class TaxSectionDB
    {
        private LoginModel _loginModel { get; set; }

        public TaxSectionDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// filterCondiString is appended as it is after AND, so it must be a non-empty condition.
        /// "1=1" gives no filtering.
        /// </summary>
        public DataSet getTaxSectionList(string filterCondiString)
        {
            string sql = "SELECT TaxSectionID, SectionName "
                            + "FROM TaxSection " + Settings.dbNoLockString + " "
                            + "WHERE T = 0 AND R = 0 AND TYPE = 2 AND " + filterCondiString
                            + " ORDER BY SectionName";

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
