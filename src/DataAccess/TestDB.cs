/*
 * Runs ad hoc queries and shows their results with Common.TestDataSet.ShowGrid. Connections come
 * about in three ways: through DataBase from the stored login, through an Enterprise Library
 * GenericDatabase built from a connection string looked up in AisCust, or by swapping a
 * caller-supplied connection string into a DataBase connection. The transactional methods dispose
 * their transaction on failure. The two that return data then hand back an empty DataSet.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data;
using System.IO;
using Common;
using System.Data.Common;
using System.Data.SqlClient;
using System.Net;
namespace DataAccess
{
  public  class TestDB
    {


      private Common.Model.LoginModel _loginModel { get; set; }
      public TestDB(Common.Model.LoginModel loginModel)
      {
          this._loginModel = loginModel;
      }
        
        public DataSet getByCommandString(object db,string cmdString)
        {
            DataSet ds;
            // The connection string is looked up for AisCustId '1' through the DefaultDB entry.
            // The provider factory is borrowed from DefaultDB, so the GenericDatabase talks
            // through the same provider but with the looked-up connection string.
            string  cons = getConStrByCustID("1");
                
            Database dd = DatabaseFactory.CreateDatabase("DefaultDB");
           
            System.Data.Common.DbProviderFactory dbf =dd.DbProviderFactory;
            GenericDatabase gDD = new GenericDatabase(cons, dbf);
            dd = gDD;
            using (dd.CreateConnection())
            {
                ds = dd.ExecuteDataSet(CommandType.Text, cmdString);
                Common.TestDataSet.ShowGrid(ds);
            }
            
            return ds;
        }


        public string getConStrByCustID(string acCustID)
        {


            string strQury = "SELECT ConStr FROM AisCust WHERE AisCustId ='" + TranDB.escapeQuote(acCustID) + "'";

            object conStr;
            Database dd = DatabaseFactory.CreateDatabase("DefaultDB");
            conStr = dd.ExecuteScalar(CommandType.Text, strQury);

            // A missing row or a NULL ConStr yields an empty string rather than null.
            return conStr == null || conStr == DBNull.Value ? string.Empty : conStr.ToString();
        }

        public void getDBFromWcf()
        {



            string CustId="http://localhost:57669/api/Values/GetDBConnectionByCustId/1";
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(CustId);
            HttpWebResponse response = (HttpWebResponse)req.GetResponse();


            string hh="http://localhost:57669/api/Values/GetDBConnectionByCustId/1";

         
                System.Net.WebRequest request = System.Net.WebRequest.Create(hh);
                System.Net.WebResponse response1 = request.GetResponse();
                System.IO.StreamReader reader = new System.IO.StreamReader(response1.GetResponseStream());
                string urlText = reader.ReadToEnd();

               
                WebClient wc = new WebClient();
               object j = wc.DownloadData("http://localhost:57669/api/Values/GetDBConnectionByCustId/1");

        }



        public void lockTest()
        {
            DataBase dataBase = new DataBase(this._loginModel);
            DataSet ds;
            IDbTransaction tran = null;
            // lock_timeout counts milliseconds, so waiting on another transaction's lock is
            // abandoned with an error after 180000 ms, three minutes. TOP 1 with ORDER BY Edt
            // picks the row with the smallest Edt.
            string STSPName_Phy = "set lock_timeout 180000 SELECT TOP 1 * FROM AcMast WITH (UPDLOCK) where R=0 and T=0 Order by Edt";
            try
            {
                using (IDbConnection connection = dataBase.GetConnection())
                {
                    // Under Serializable the update lock taken by the select is held until Commit,
                    // so a second caller running the same query blocks on that row until this one
                    // finishes or its timeout fires.
                    tran = connection.BeginTransaction(IsolationLevel.Serializable);
                    ds = dataBase.ExecuteDataset(tran, CommandType.Text, STSPName_Phy);
                    Common.TestDataSet.ShowGrid(ds);
                    tran.Commit();
                    tran.Dispose();
                }
               
               
            }
            catch (System.Exception ex)
            {
                // A failure after the transaction has started is rethrown as a plain Exception
                // whose message starts with "locked by other tran" and includes the original
                // exception text.
                if (tran != null)
                {
                    tran.Dispose();
                    throw new System.Exception("locked by other tran" + ex.ToString());
                }
            }
        }

        public DataSet getDSForXML()
        {
           
     

            DataBase dataBase = new DataBase(this._loginModel);
            DataSet ds = new DataSet();
            IDbTransaction tran = null;

            string STSPName_Phy = "";

            try
            {
                // Reads the voucher lines of two fixed bills along with a constant DemandDt
                // column. Each line is left-joined to its account name and to the type 3 AcSub row
                // of its sub-account. Through that sub-account's PartyMastId it is joined to a
                // Staff AcSub row, whose AcMastId becomes StaffID, or NULL when no staff row
                // matches.
                STSPName_Phy = " select '2016/07/30' DemandDt, Staff.AcMastId StaffID, vo.AcMastId, vo.AcSubID, vo.Dr,vo.Cr, account.Account from voucher as vo " +
              " left join account on vo.AcMastId=Account.AcMastId" +
                " left join Account as achd on vo.acheadid =achd.AcMastId " +
                 "left join AcSub  on vo.AcSubId = AcSub.AcMastId and acsub.Type=3 " +
                 " left join acsub as Staff on AcSub.PartyMastId = Staff.PartyMastId and Staff.AcActId='#staffac' and staff.R=0 and staff.Type=3 " +
                 " where vo.BillMastId in ('B_317636_#H','B_317633_#H') order by vo.BillMastId,acsub.PartyMastId,vo.AcSubId ";

                using (IDbConnection connection = dataBase.GetConnection())
                {
                    // Serializable keeps the locks on the rows read until Commit, even though the
                    // query only reads.
                    tran = connection.BeginTransaction(IsolationLevel.Serializable);
                    ds = dataBase.ExecuteDataset(tran, CommandType.Text, STSPName_Phy);
                    Common.TestDataSet.ShowGrid(ds);
                    tran.Commit();
                    tran.Dispose();
                }
            }
            catch
            {
                // On any error the transaction is disposed and the empty DataSet created at the
                // start is returned.
                if (tran != null)
                {
                    tran.Dispose();
                }

            }
            return ds;
        }



        public DataSet getCompDetails(string strConStr)
        {
          

            DataBase dataBase = new DataBase(this._loginModel);
            DataSet ds = new DataSet();
            IDbTransaction tran = null;

            string STSPName_Phy = "";

            try
            {
                STSPName_Phy = " select * from Company ";
                using (IDbConnection connection = dataBase.GetConnection())
                {
                    // A provider connection such as SqlConnection accepts a new connection string
                    // only while closed. So the connection from GetConnection is closed, pointed
                    // at strConStr and reopened, and the Company query then reads that other
                    // database.
                    connection.Close();
                    connection.ConnectionString = strConStr;
                    connection.Open();
                    tran = connection.BeginTransaction(IsolationLevel.Serializable);
                    ds = dataBase.ExecuteDataset(tran, CommandType.Text, STSPName_Phy);
                    tran.Commit();
                    tran.Dispose();
                }
            }
            catch
            {
                // As in getDSForXML, a failure returns the empty DataSet created at the start.
                if (tran != null)
                {
                    tran.Dispose();
                }

            }
            return ds;
        }


    }
}
