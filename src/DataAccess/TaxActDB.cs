/*
 * Maintains TaxAct records. post saves one record, together with its tracking and log entry and
 * the UpdateDataForHO step, inside one ReadCommitted transaction. fillByID loads a record. Other
 * methods return lists with different filters and columns, or single values: a tax code, a name,
 * an item's tax act id. getGstTaxSettingList returns a tax act's rate settings joined with their
 * classes and accounts, newest effective date first.
 */
using System;
using System.Linq;
using System.Data;
using Common;
using Common.Model;


namespace DataAccess
{
   public  class TaxActDB
    {
        private LoginModel _loginModel { get; set; }

        public TaxActDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// TrackUpdate runs first, and LogMast must hold a row after it, because the log
        /// description is then copied from the TaxAct row. Next come UpdateDataset and
        /// UpdateDataForHO, then Commit. Exceptions are rethrown, and the transaction is disposed
        /// in finally.
        /// </summary>
        public bool post(TaxActDS taxActDS, EntryEnum entry)
        {
            DataBase db = new DataBase(_loginModel);

            IDbTransaction trans = null;
            try
            {

                db.prepareDsForUpdation(taxActDS, "TaxAct", entry);

                using (IDbConnection conn = db.GetConnection())
                {
                    trans = conn.BeginTransaction(IsolationLevel.ReadCommitted);

                    db.TrackUpdate(taxActDS, entry, trans, "TaxAct", "TaxActId");

                    // Copies the act's Name into the log description of the first LogMast row.
                    // This needs one row in each table.
                    taxActDS.Tables["LogMast"].Rows[0]["LogDesc"] = taxActDS.Tables["TaxAct"].Rows[0]["Name"];
                    db.UpdateDataset(taxActDS, entry, trans, "TaxAct", "TaxActId");

                    db.UpdateDataForHO(taxActDS, entry, trans, "TaxAct", "TaxActId");

                    trans.Commit();
                    return true;
                }
            }
            catch (Exception err)
            { throw err; }
            finally
            {
                if (trans != null)
                {
                    trans.Dispose();
                }
            }
        }

        public void fillByID(TaxActDS taxActDS, string taxActID)
        {
            DataBase db = new DataBase(_loginModel);

            using (IDbConnection conn = db.GetConnection())
            {
                db.FillDatasetByID(taxActDS, conn, "TaxActId", taxActID);
            }
        }

        /// <summary>
        /// An empty id returns every TaxAct row with R = 0, whatever its T value. A null id is not
        /// equal to string.Empty, so it adds a filter on TaxActID = ''.
        /// </summary>
        public DataSet getEntityProperty(string taxActID)
        {
            string sqlstatement = " SELECT TaxAct.* "
                                  + " FROM TaxAct " + Settings.dbNoLockString
                    + "  WHERE TaxAct.R = 0";

            if (taxActID != string.Empty)
            {
                sqlstatement += " AND TaxAct.TaxActID = '" + (taxActID ?? string.Empty).Replace("'", "''") + "'";
            }

            DataSet dataSet;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                dataSet = dataBase.ExecuteDataset(conn, CommandType.Text, sqlstatement);
            }
            return dataSet;
        }

        /// <summary>
        /// Returns only rows with T = 0 and R = 0. The optional filter is appended as it is after
        /// AND.
        /// </summary>
        public DataSet getTaxAcActList(string filtercondistring)
        {
            DataBase objProdDb = new DataBase(_loginModel);
            string sqlStr = "SELECT TaxAct.TaxActID,TaxAct.TaxCode,TaxAct.Name " +
                        "FROM  TaxAct " + Settings.dbNoLockString +
                        " WHERE  TaxAct.T = 0 AND TaxAct.R = 0 ";

            if (!String.IsNullOrEmpty(filtercondistring))
                sqlStr = sqlStr + " AND " + filtercondistring;

            sqlStr += " ORDER BY TaxAct.name";

            DataSet dataSet;
            using (IDbConnection conn = objProdDb.GetConnection())
            {
                dataSet = objProdDb.ExecuteDataset(conn, CommandType.Text, sqlStr);
            }

            return dataSet;
        }

        /// <summary>
        /// Unlike getTaxAcActList, this filters only on R = 0 and also returns T and Remarks, so
        /// rows with any T value appear.
        /// </summary>
        public DataSet getTaxAcActListByCondi(string filtercondistring)
        {
            
            DataBase objProdDb = new DataBase(_loginModel);
            string sqlStr = "SELECT TaxActId, TaxCode, Name, T, Remarks " +
                            "FROM  TaxAct " + Settings.dbNoLockString +
                            " WHERE  R = 0 ";

            if (!String.IsNullOrEmpty(filtercondistring))
                sqlStr = sqlStr + " AND " + filtercondistring;

            sqlStr += " ORDER BY TaxAct.Name";

            DataSet dataSet;
            using (IDbConnection conn = objProdDb.GetConnection())
            {
                dataSet = objProdDb.ExecuteDataset(conn, CommandType.Text, sqlStr);
            }

            return dataSet;
        }

        /// <summary>
        /// Returns full TaxAct rows with GS = 'G' and R = 0, sorted by name.
        /// </summary>
        public DataSet getHSNCodeList()
        {
            string sqlstatement = " SELECT TaxAct.* "
                                  + " FROM TaxAct " + Settings.dbNoLockString +
                                  "  WHERE TaxAct.R = 0 and TaxAct.GS='G' "
                                  + " ORDER BY TaxAct.name";

            DataSet dataSet;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                dataSet = dataBase.ExecuteDataset(conn, CommandType.Text, sqlstatement);
            }
            return dataSet;
        }

        /// <summary>
        /// A null scalar gives an empty string. A DBNull scalar also ends up empty through
        /// ToString.
        /// </summary>
        public string getTaxCodeByTaxActId(string strTaxActId)
        {
            string sqlstatement = " SELECT TaxCode FROM TaxAct " + Settings.dbNoLockString  +" WHERE R=0 AND T=0 AND TaxActID ='" + (strTaxActId ?? string.Empty).Replace("'", "''") + "'";
            object obj;

            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                obj = dataBase.ExecuteScalar(conn, CommandType.Text, sqlstatement);
            }
            return (obj == null) ? string.Empty : obj.ToString();
        }

        public DataSet getTaxAcAct()
        {
            DataBase objProdDb = new DataBase(_loginModel);
            string sqlStr = " SELECT TaxActID,Name,TaxCode FROM  TaxAct " + Settings.dbNoLockString +
                        " WHERE  T = 0 AND R = 0 ORDER BY TaxAct.name";

            DataSet dataSet;
            using (IDbConnection conn = objProdDb.GetConnection())
            {
                dataSet = objProdDb.ExecuteDataset(conn, CommandType.Text, sqlStr);
            }
            return dataSet;
        }

        /// <summary>
        /// Unlike getTaxCodeByTaxActId, this applies no R or T filter.
        /// </summary>
        public string getTaxActName(string taxactid)
        {
            string sqlstatement = "select name from TaxAct " + Settings.dbNoLockString + " where TaxActID ='" + (taxactid ?? string.Empty).Replace("'", "''") + "'";
                object obj;

            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                obj = dataBase.ExecuteScalar(conn, CommandType.Text, sqlstatement);
            }
            return (obj == null) ? string.Empty : obj.ToString();
        }

        /// <summary>
        /// VatClass is joined twice: VatClass_1, through VatClassHeadId, supplies TAxName, and
        /// VatClass supplies the input and output account ids. The left joins to Account leave an
        /// account name null when that id is not set. Rows are sorted by WefDt, newest first.
        /// </summary>
        public DataSet getGstTaxSettingList(string taxActID)
        {
            string sqlstatement = "SELECT ItVatGrpDet.ItVatGrpDetID, ItVatGrpDet.MID, ItVatGrpDet.ItVatGrpId, ItVatGrpDet.TaxRate, "
                                + "ItVatGrpDet.WefDt, ItVatGrpDet.TaxActId, VatClass_1.Name As TAxName, Account.Account As InputAccount, "
                                + "Account.AcMastId, VatClass.outputTaxAcmastid, VatClass.inputTaxAcmastid, Account_1.Account AS "
                                + "OutPutAccount, "
                                + "TAxAct.TAxCode "
                                + "FROM ItVatGrpDet INNER JOIN "
                                + "VatClass AS VatClass_1 ON ItVatGrpDet.VatClassHeadId = VatClass_1.VatClassId INNER JOIN "
                                + "VatClass ON ItVatGrpDet.VatClassId = VatClass.VatClassId INNER JOIN "
                                + "TaxAct ON ItVatGrpDet.TaxActId = TaxAct.TaxActId LEFT OUTER JOIN "
                                + "Account ON VatClass.inputTaxAcmastid = Account.AcMastId LEFT OUTER JOIN "
                                + "Account AS Account_1 ON VatClass.outputTaxAcmastid = Account_1.AcMastId "
                                + " where  itvatgrpdet.r=0 AND itvatgrpdet.T= 0 AND itvatgrpdet.taxactid ='" + (taxActID ?? string.Empty).Replace("'", "''") + "' order by itvatgrpdet.wefdt desc";
            DataSet dataSet;
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                dataSet = dataBase.ExecuteDataset(conn, CommandType.Text, sqlstatement);
            }
            return dataSet;
        }

        /// <summary>
        /// Returns the TaxActId stored on the item, or an empty string when the scalar is null or
        /// DBNull.
        /// </summary>
        public string getItemTaxActId(string itmastid)
        {
            string sqlstatement = "Select TaxActId FROM ItMast " + Settings.dbNoLockString + " WHERE ItMastId ='" + (itmastid ?? string.Empty).Replace("'", "''") + "'";
            object obj;

            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection conn = dataBase.GetConnection())
            {
                obj = dataBase.ExecuteScalar(conn, CommandType.Text, sqlstatement);
            }
            return (obj == null) ? string.Empty : obj.ToString();
        }
    }
}
