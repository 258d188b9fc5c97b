/*
 * Returns the id and name of each GodCategory row with R=0 and T=0, using a fresh DataBase
 * connection that is disposed after the query.
 */
using System.Data;


namespace DataAccess
{
    public class GodDB
    {
        private Common.Model.LoginModel _loginModel { get; set; }

        public GodDB(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;
        }
        public DataSet getGodCategory()
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet ds;
            string strSql = @" SELECT GodCategory.GodCategoryid,GodCategory.name FROM GodCategory WHERE GodCategory.R=0 and GodCategory.T=0 ";
            using (IDbConnection dbConnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(dbConnection, CommandType.Text, strSql);
            }
            return ds;
        }

    }
}
