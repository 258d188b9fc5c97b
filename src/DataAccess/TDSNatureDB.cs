/*
 * Lists TDS nature ids and names for one TDS entity.
 */
using System;
using System.Data;
using Common;
using Common.Model;

namespace DataAccess
{
    public class TDSNatureDB
    {
        private LoginModel _loginModel { get; set; }

        public TDSNatureDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Only rows with R = 0, T = 0 and TYPE = 2 are returned. A null entity id is matched as
        /// empty text, and quotes in it are doubled.
        /// </summary>
        public DataSet getByTDSNentityID(string tDSNEntityID)
        {
             string sql = "SELECT  TDSNatureID, TDSNname "
                        + "FROM TDSNature " + Settings.dbNoLockString + " "
                        + "WHERE R = 0 AND T = 0 "
                        + "AND TYPE = 2 "
                        + "AND TDSNEntityId ='" + (tDSNEntityID ?? string.Empty).Replace("'", "''") + "'";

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
