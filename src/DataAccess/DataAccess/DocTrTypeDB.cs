/*
 * Looks up DocTrType rows in three ways: lists of ID, Name and Pfix filtered by a caller-supplied
 * SQL condition, the NomastId linked to one type, and a full row by ID. Each call opens its own
 * connection through the DataBase helper.
 */
using System;
using System.Data;
using Common;
using Common.Model;
using DataAccess;

namespace DataAccess
{
    public class DocTrTypeDB
    {
        private LoginModel _loginModel { get; set; }
        public DocTrTypeDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes so an ID such as A'1 is sent as the literal 'A''1'.
        /// </summary>
        private static string escapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public DataSet getByDocEntityIDCondiString(string entityIDString)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // Only rows with Type = 2 are listed. entityIDString is appended as raw SQL after AND,
            // so it must be a complete predicate.
            string strSql = "SELECT DocTrTypeID, Name, Pfix FROM DocTrType WHERE R = 0 AND T = 0 AND Type = 2 " +
                " AND " + entityIDString;

            DataSet docTrTypeDS;
            using (System.Data.IDbConnection myconnection = dataBase.GetConnection())
            {
                docTrTypeDS = dataBase.ExecuteDataset(myconnection, System.Data.CommandType.Text, strSql);
            }
            return docTrTypeDS;
        }

        public DataSet getByCondi(string StrCondi)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // Returns the same columns as above but without the Type filter; StrCondi must be a
            // full SQL predicate.
            string strSql = "SELECT DocTrTypeID, Name, Pfix FROM DocTrType WHERE R = 0 AND T = 0 AND " + StrCondi;

            DataSet docTrTypeDS;
            using (System.Data.IDbConnection myconnection = dataBase.GetConnection())
            {
                docTrTypeDS = dataBase.ExecuteDataset(myconnection, System.Data.CommandType.Text, strSql);
            }
            return docTrTypeDS;
        }

        public string getNoID(string docTrTypeId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = "SELECT NomastId FROM DocTrType WHERE DocTrType.R = 0 " +
                " AND DocTrType.DocTrTypeId='" + escapeSqlValue(docTrTypeId) + "'";

            object obj;
            using (System.Data.IDbConnection myconnection = dataBase.GetConnection())
            {
                obj = dataBase.ExecuteScalar(myconnection, System.Data.CommandType.Text, strSql);
            }

            // A missing row gives an empty string. A NULL NomastId also becomes empty, because
            // DBNull converts to empty text.
            return obj == null ? string.Empty : obj.ToString();
        }

        public DataSet getByID(string docTrTypeId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            // There is no R or T filter here, so rows flagged in either column are still returned.
            string strSql = "SELECT DocTrType.* from DocTrType " +
                " where DocTrtype.DocTrTypeId ='" + escapeSqlValue(docTrTypeId) + "'";
            DataSet docTrTypeDS;
            using (System.Data.IDbConnection myconnection = dataBase.GetConnection())
            {
                docTrTypeDS = dataBase.ExecuteDataset(myconnection, System.Data.CommandType.Text, strSql);
            }
            return docTrTypeDS;
        }
    }
}
