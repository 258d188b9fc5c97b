/*
 * Reads and writes sub-account records for the accounting data layer. It builds SQL text against
 * AcSub, AcMast, AcExtra, voucher, Billmast and summary views, and runs it through a DataBase
 * helper built from the stored LoginModel. The two post methods save a SubAccountDS in one
 * ReadCommitted transaction; for a new entry they assign an account number and link AcExtra to the
 * new AcmastId first. Every other public method is a query: single values go through escapeSql,
 * while condition, order and IN-list arguments are inserted as given and must already be valid SQL
 * fragments. Methods that take an IDbConnection or IDbTransaction run on it and leave it open; the
 * rest open and dispose their own connection. Many overloads fill defaults from LoginModel or
 * Settings, such as the year start date, and forward to one full version.
 */
using System;
using Common;
using Common.Model;
using System.Data;
using System.Data.Common;

namespace DataAccess
{
	/// <summary>
	/// Holds no state except the login model. Every method creates its own DataBase from that
	/// model, so one instance can serve many calls without sharing a connection between them.
	/// </summary>
	public class SubAccountDB 
	{
		/// <summary>
		/// Passed to every DataBase, NomastDB and Utility call. It is also the source of several
		/// defaults: the year start date, the branch prefix, the active location and the SDID used
		/// by the typed-text search.
		/// </summary>
		LoginModel _loginModel;

		/// <summary>
		/// Only stores the login model; no connection is opened and nothing is queried until a
		/// method runs.
		/// </summary>
		public SubAccountDB(LoginModel loginModel)
		{
            _loginModel = loginModel;
		}

		#region Save Function

		#region Post
		/// <summary>
		/// Saves a SubAccountDS and returns true once the transaction commits. Any failure,
		/// including one in the preparation step before the connection opens, is rethrown as
		/// DALException carrying the dataset. Every write after preparation runs on the same
		/// transaction: the new account number, the tracked update, the rows and the head-office
		/// copy. Nothing is committed unless all of them succeed.
		/// </summary>
		public bool post(SubAccountDS  subAccountDS, EntryEnum entry)
		{
            DataBase myDataBase = new DataBase(_loginModel);
			IDbTransaction myTransaction = null;
			
			try
			{
				// Runs before any connection is opened, with Acmast as the master table name and
				// the caller's entry mode. It therefore happens outside the transaction that the
				// writes below share.
				myDataBase.prepareDsForUpdation(subAccountDS, "Acmast", entry);
				using(IDbConnection myConnection = myDataBase.GetConnection())
				{
					// This ReadCommitted transaction is shared by every write below. The finally
					// block disposes it whether or not Commit was reached.
					myTransaction = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);

					// Only a new entry gets an account number and a link; an edit keeps the
					// AcmastId and account number already in its row.
					if(entry == EntryEnum.NEW)
                    {
                        NomastDB nomastDB = new NomastDB(_loginModel);
                        // Runs on the transaction, so the number is assigned in the same unit of
                        // work as the insert. It receives the first Acmast row, the only row this
                        // method treats as the master.
                        nomastDB.createNewAccountNumber(subAccountDS.Tables["Acmast"].Rows[0], myTransaction, myDataBase);

                        // Called after the account number exists and before AcExtra is linked,
                        // because the next line copies Acmast.AcmastId into AcExtra.
                        Utility.FillLink(subAccountDS, "Acmast", "AcmastId", myDataBase.GetEntrydt(), _loginModel);
                        // Links the single AcExtra row to its master: AcSubBaseId gets the same
                        // value as AcmastId, and getAcSubBaseId reads it back later. Both tables
                        // must already hold at least one row, or Rows[0] throws and the whole save
                        // fails as DALException.
                        subAccountDS.Tables["AcExtra"].Rows[0]["AcSubBaseId"] = subAccountDS.Tables["Acmast"].Rows[0]["AcmastId"];
                    }
					
					// Runs on the same transaction, keyed by AcMast and AcMastId, before the rows
					// themselves are written.
					myDataBase.TrackUpdate(subAccountDS, entry, myTransaction, "AcMast", "AcMastId");

                    // The log entry's description is the account number. It is set only after
                    // createNewAccountNumber has filled Account for a new entry. LogMast must hold
                    // a first row.
                    subAccountDS.Tables["LogMast"].Rows[0]["LogDesc"] = subAccountDS.Tables["AcMast"].Rows[0]["Account"];
                    // The dataset is written first and the head-office copy second, both on the
                    // shared transaction, so a failure in either leaves Commit unreached.
                    myDataBase.UpdateDataset(subAccountDS, entry, myTransaction, "AcMast", "AcMastId");
                    myDataBase.UpdateDataForHO(subAccountDS, entry, myTransaction, "AcMast", "AcMastId");
					// Commit happens only after both updates succeed. Returning from inside the
					// using block disposes the connection on the way out.
					myTransaction.Commit();
                    return true;
				}
			}
			catch(System.Exception ex)
			{
                // Every exception, whatever its type, is wrapped with the same message and the
                // dataset, so the caller can inspect the rows that failed.
                throw new DALException("Updataion failure", ex, subAccountDS);
			}
			finally
			{                
				// myTransaction is still null if preparation or opening the connection threw, so
				// the check keeps Dispose from running on a null reference.
				if (myTransaction != null)
					myTransaction.Dispose();
			}
		}

        /// <summary>
        /// Variant of post that also stamps an entry-mode flag derived from billTypeSecurity. It
        /// differs from post in three ways: FillLink runs for every entry mode and before
        /// preparation, TrackUpdate is not called, and no LogMast description is set.
        /// </summary>
        public bool postEntryMode(SubAccountDS subAccountDS, EntryEnum entry, int billTypeSecurity)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            IDbTransaction myTransaction = null;

            try
            {
                // Both the link and the entry-mode flag are applied before prepareDsForUpdation,
                // so preparation works on a dataset that already carries them.
                Utility.FillLink(subAccountDS, "Acmast", "AcmastId", myDataBase.GetEntrydt(), _loginModel);
                Utility.fillEntryModeFlag(subAccountDS, billTypeSecurity, _loginModel);

                myDataBase.prepareDsForUpdation(subAccountDS, "Acmast", entry);
                using (IDbConnection myConnection = myDataBase.GetConnection())
                {
                    // Same ReadCommitted transaction pattern as post: every write below shares it,
                    // and the finally block disposes it.
                    myTransaction = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);

                    if (entry == EntryEnum.NEW)
                    {
                        NomastDB nomastDB = new NomastDB(_loginModel);
                        nomastDB.createNewAccountNumber(subAccountDS.Tables["Acmast"].Rows[0], myTransaction, myDataBase);

                        // AcmastId was already filled by FillLink at the top, so here it is copied
                        // into AcExtra.AcSubBaseId directly after the account number is created.
                        subAccountDS.Tables["AcExtra"].Rows[0]["AcSubBaseId"] = subAccountDS.Tables["Acmast"].Rows[0]["AcmastId"];
                    }

                    myDataBase.UpdateDataset(subAccountDS, entry, myTransaction, "AcMast", "AcMastId");
                    myDataBase.UpdateDataForHO(subAccountDS, entry, myTransaction, "AcMast", "AcMastId");
                    myTransaction.Commit();
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                throw new DALException("Updataion failure", ex, subAccountDS);
            }
            finally
            {
                if (myTransaction != null)
                    myTransaction.Dispose();
            }
        }
		#endregion

		/// <summary>
		/// Overwrites TNo on the first AcMast row with a number from TranDB.getTranNo. Only the
		/// in-memory row changes; nothing is written to the database here.
		/// </summary>
		private void replanceTranNo(SubAccountDS  subAccountDS)
		{
			//--- Bill Set
			string newTranNo = TranDB.getTranNo(_loginModel);
			
			DataRow dr = subAccountDS.Tables["AcMast"].Rows[0];
			dr["TNo"] = newTranNo;
		}
		#endregion

		#region Fill By ID
		/// <summary>
		/// Fills the caller's dataset in place with the records for one AcMastId. Nothing is
		/// returned, so callers read the filled tables afterwards.
		/// </summary>
		public void fillByID(SubAccountDS  subAccountDS , string acMastId)
		{
            DataBase myDataBase = new DataBase(_loginModel);
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataBase.FillDatasetByID(subAccountDS, myConnection, "AcMastId", acMastId);
			}
		}		
		#endregion

		#region GetSubACListByCondi
		/// <summary>
		/// Lists Type 3 sub-accounts with id, account number and parent. commonCondiString is
		/// required, because it follows AND. commonOrderString is appended as is, so it must be a
		/// complete clause such as ORDER BY Account, or an empty string.
		/// </summary>
		public DataSet getSubACListByCondi(string commonCondiString, string commonOrderString)
		{
            DataBase myDataBase = new DataBase(_loginModel);
			DataSet myDataSet;
            string strsql = "SELECT AcMastId,Account,AcParentId FROM AcSub  " + Settings.dbNoLockString + " where Type=3 and " + commonCondiString + "  " + commonOrderString ?? "";

            // Opened outside a using block, so the finally below disposes it after the query, even
            // when ExecuteDataset throws.
            IDbConnection myConnection = myDataBase.GetConnection();
            
			try
			{
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
				return myDataSet;				
			}
			finally
			{
                if (myConnection != null)
                   myConnection.Dispose();
			}
		}
		#endregion

		#region getByAcParentID
		/// <summary>
		/// Forwards with 0 for the second argument.
		/// </summary>
		public DataSet getByAcParentID(string acParentID)
		{
			return this.getByAcParentID(acParentID, 0);
		}

		/// <summary>
		/// Returns AcMastId, Account and Name for the Type 3 sub-accounts directly under the given
		/// parent, with no status filter.
		/// </summary>
		public DataSet getByAcParentID(string acParentID, int T)
		{
			DataBase myDataBase = new DataBase(_loginModel);
			string strsql = "SELECT AcSub.AcMastId,AcSub.Account,AcSub.Name  FROM AcSub  " + Settings.dbNoLockString 
				+ " where AcSub.Type=3 and AcSub.AcParentId ='" + escapeSql(acParentID) + "'";

			DataSet myDataSet;
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
			}
			return myDataSet;
		}
		#endregion

		#region getByAcParentIDDetail
		/// <summary>
		/// The default condition 1=1 and the empty order leave the detail query filtered only by
		/// parent and status.
		/// </summary>
		public DataSet getByAcParentIDDetail(string acParentID)
		{
			return this.getByAcParentIDDetail(acParentID, "1=1", string.Empty);
		}

		/// <summary>
		/// Returns address and registration details. The left join to village keeps sub-accounts
		/// with no matching VillageId; their Taluk, District, State and Country come back null.
		/// </summary>
		public DataSet getByAcParentIDDetail(string acParentID, string commonCondiString, string commonOrderString)
		{
			DataBase myDataBase = new DataBase(_loginModel);
			// Only rows with R = 0 and T = 0 and Type 3 or 9 qualify. commonCondiString follows
			// AND and must be a condition; commonOrderString is appended raw.
			string strsql = "select acmastid,ACCOUNT,NAME,PRELATION,PNAME, DOORNO,ADD1,ADD2,ADD3,POST,acsub.PINCODE,TINNO,CSTNO,ECCNO,CONTACTPERSON, "
				+ " TAXNO,FAXNO,EMAIL,MOBILECODE,MOBILENO,RESPHONECODE,RESPHONENO,OFFICEPHONECODE, "
				+ " OFFICEPHONENO,village.talukName as Taluk,village. Districtname as District, village.statename as State,village.countryName as Country,acsub.Locid,acsub.SecID "
				+ "FROM  acsub " + Settings.dbNoLockString + "  left join village  " + Settings.dbNoLockString + "  on acsub.villageid= village.villageid "
				+ " where dbo.acsub.R=0 and dbo.acsub.T=0 and (dbo.acsub.Type=3 or dbo.acsub.Type=9) "
				+ " and dbo.acsub.AcParentId ='" + escapeSql(acParentID) + "' AND " + commonCondiString + " " + commonOrderString;

			DataSet myDataSet;
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
			}
			return myDataSet;
		}
		#endregion

		#region GetPlaceByAcMastId
		/// <summary>
		/// The inner join drops sub-accounts whose VillageId matches no Village row. An empty table
		/// can therefore mean no such account, T not 0, or no place linked.
		/// </summary>
		public DataSet getPlaceByAcMastId(string paraAcMastId)
		{
			DataBase myDataBase = new DataBase(_loginModel);
			string strsql = " SELECT AcSub.VillageId,Village.PlaceName FROM AcSub "
				+ "  " + Settings.dbNoLockString + "  INNER JOIN Village  " + Settings.dbNoLockString + "  ON AcSub.VillageId = Village.VillageId " 
				+ " WHERE AcSub.T = 0 AND AcSub.AcMastId = '"+ escapeSql(paraAcMastId) +"'";

			DataSet myDataSet;
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
			}
			return myDataSet;				
		}
		#endregion

        #region getPAcMastDetByID

        /// <summary>
        /// Reads head-account properties from Account and returns a row only when the account is
        /// Type 2 with HasSubAc = 1. Any other account gives an empty table.
        /// </summary>
        public DataSet getPAcMastDetByID(string acMastID)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            string strsql = "SELECT AcParentId,Type,HasSubAc,Balsheet,AcSuperId,AcActId,HasSubAc,LinkSub "
            + " FROM Account  " + Settings.dbNoLockString + " where Type=2 and HasSubAc=1 AND "
            + "  AcMastId='" + escapeSql(acMastID) + "'";
            

            DataSet myDataSet;
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
            }
            return myDataSet;
        }

        #endregion
		
		#region getByAccount
		/// <summary>
		/// Looks up the AcmastId for an account number among rows with R = 0. The scalar is cast
		/// straight to string, with no mapping to an empty string as the getters below do. When
		/// several rows match, only the scalar's single value is returned.
		/// </summary>
		public string getByAccount(string paraAccount)
		{
			DataBase myDataBase = new DataBase(_loginModel);
            string strsql = "SELECT Acmast.AcmastId FROM AcMast  " + Settings.dbNoLockString + "  "
				+ " WHERE AcMast.R=0 AND AcMast.Account ='"+ escapeSql(paraAccount) +"'";

			string strValue;

			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				strValue = ((string) myDataBase.ExecuteScalar(myConnection, CommandType.Text, strsql));
			}
			return strValue;
		}

        /// <summary>
        /// Same lookup, narrowed by acparentid as well, so the same account number under another
        /// parent is not picked up.
        /// </summary>
        public string getByAccount(string paraAccount, string paraAcParentId)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            string strsql = "SELECT Acmast.AcmastId FROM AcMast  " + Settings.dbNoLockString + " "
                + " WHERE AcMast.R=0 AND AcMast.Account ='" + escapeSql(paraAccount) + "' AND AcMast.acparentid ='" + escapeSql(paraAcParentId) + "'";
            string strValue;
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                strValue = ((string)myDataBase.ExecuteScalar(myConnection, CommandType.Text, strsql));
            }
            return strValue;
        }

		#endregion

		#region getEntityproperty
		/// <summary>
		/// Forwards with no transaction, so the query opens and disposes its own connection.
		/// </summary>
		public DataSet getEntityproperty(string acmastID) 
		{
			return this.getEntityproperty(acmastID,null);
		}

        /// <summary>
        /// With a transaction, the query runs on it and leaves its connection to the caller;
        /// without one, a connection is opened and disposed here. PARTYMASTID is PriPartyMastId
        /// when that is set and PartyMastId otherwise, so callers read one party column whichever
        /// is filled.
        /// </summary>
        public DataSet getEntityproperty(string acmastID, IDbTransaction mytran) 
        {
            DataBase myDataBase = new DataBase(_loginModel);
            string strsql = "SELECT BalSheet, AcSuperId, AcActId, AcParentId, "
                + " LinkSub, HasSubAc,mid,Account,Name, "
                + " Pfix,Vcno,Sfix,LocId,SecId,case when PriPartyMastId IS NULL THEN PartyMastId ELSE PriPartyMastId END AS PARTYMASTID FROM AcSub " + Settings.dbNoLockString + "  "
                + "  WHERE AcMastId='" + escapeSql(acmastID) + "'";
            DataSet myDataSet;
            if (mytran == null)
            {
                using (IDbConnection myConnection = myDataBase.GetConnection())
                {
                    myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
                }
            }
            else
            {
                myDataSet = myDataBase.ExecuteDataset(mytran, CommandType.Text, strsql);
            }
            return myDataSet;
        }
		#endregion

		#region getAcParentID
		/// <summary>
		/// Returns the parent head of a sub-account. A null scalar maps to an empty string. A NULL
		/// column also ends up empty, because DBNull.ToString() returns an empty string.
		/// </summary>
		public string getAcParentID(string acmastID) 
		{
			DataBase myDataBase = new DataBase(_loginModel);
            string strsql = "SELECT AcParentId FROM AcSub  " + Settings.dbNoLockString + " "
				+ " WHERE AcMastId ='"+ escapeSql(acmastID) +"'";

			object obj;
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				obj = myDataBase.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}
			return obj == null ? string.Empty : obj.ToString();
		}
		#endregion

		#region getAccountNo
		/// <summary>
		/// Forwards with a null connection, so a private connection is opened.
		/// </summary>
		public string getAccountNo(string acmastID) 
		{
			return getAccountNo(acmastID,null);
		}

        /// <summary>
        /// A supplied connection is used and not disposed; the caller keeps ownership of its
        /// lifetime. The same null-to-empty rule as getAcParentID applies.
        /// </summary>
        public string getAccountNo(string acmastID, IDbConnection myconnection)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            string strsql = "SELECT Account FROM AcSub  " + Settings.dbNoLockString + " "
                + " WHERE AcMastId ='" + escapeSql(acmastID) + "'";

            object obj;

            if (myconnection == null)
            {
                using (IDbConnection myConnection = myDataBase.GetConnection())
                {
                    obj = myDataBase.ExecuteScalar(myConnection, CommandType.Text, strsql);
                }
            }
            else
            {
                obj = myDataBase.ExecuteScalar(myconnection, CommandType.Text, strsql);
            }
            
            return obj == null ? string.Empty : obj.ToString();
        }
		#endregion

		#region getName
		/// <summary>
		/// Returns the name, with the same empty-string result for a missing row or a NULL column.
		/// </summary>
		public string getName(string acmastID) 
		{
			DataBase myDataBase = new DataBase(_loginModel);
            string strsql = "SELECT Name FROM AcSub  " + Settings.dbNoLockString + " "
				+ " WHERE AcMastId ='"+ escapeSql(acmastID) +"'";

			object obj;
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				obj = myDataBase.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}
			return obj == null ? string.Empty : obj.ToString();
		}
		#endregion

		#region getEccNo
		/// <summary>
		/// Returns ECCNo, with the same empty-string result for a missing row or a NULL column.
		/// </summary>
		public string getEccNo(string acmastID) 
		{
			DataBase myDataBase = new DataBase(_loginModel);
            string strsql = "SELECT ECCNo FROM AcSub  " + Settings.dbNoLockString + " "
				+ " WHERE AcMastId ='"+ escapeSql(acmastID) +"'";

			object obj;
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				obj = myDataBase.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}
			return obj == null ? string.Empty : obj.ToString();
		}
		#endregion

		#region isSubAcFound
		/// <summary>
		/// Tests whether the account has at least one active child. TOP 1 stops at the first AcSub
		/// row with this parent, T = 0 and type 3. Both null and DBNull count as not found.
		/// </summary>
		public bool isSubAcFound(string acmastID) 
		{
			DataBase myDataBase = new DataBase(_loginModel);
            string strsql = "SELECT TOP 1 AcMastId FROM AcSub  " + Settings.dbNoLockString + " "
				+ " WHERE AcParentId='"+ escapeSql(acmastID) +"' AND T= 0 AND type = 3 " ;

			object obj;
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				obj = myDataBase.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}

			return obj != null && obj != System.DBNull.Value ? true : false;
		}
		#endregion

		#region getAcnoAndNameByID
		/// <summary>
		/// Returns one table with the number, name, branch fields, parent, location and short
		/// account for the id, with no status filter.
		/// </summary>
		public DataSet getAcnoAndNameByID(string acmastID) 
		{
			DataBase myDataBase = new DataBase(_loginModel);
            string strsql = "SELECT AcSub.Account,AcSub.Name,AcSub.BrPfix,AcSub.BrName,AcSub.AcParentId,AcSub.LocId,AcSub.ShortAc "
				+ " FROM AcSub  " + Settings.dbNoLockString + " WHERE AcMastId = '"+ escapeSql(acmastID) +"'";

			DataSet myds;
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myds = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
			}
			return myds;
		}
		#endregion

		#region getSecID
		/// <summary>
		/// Only rows with T = 0 and Type 3 qualify. A disabled account, a non-sub account or a
		/// missing row all yield an empty string.
		/// </summary>
		public string getSecID(string acmastID)
		{
			DataBase myDataBase = new DataBase(_loginModel);
            string strsql = "SELECT secid FROM AcSub  " + Settings.dbNoLockString + " WHERE T = 0 AND TYPE = 3 " 
				+ " AND AcmastId ='" + escapeSql(acmastID) + "'";
			
			object myObj;
			using (IDbConnection myConnection = myDataBase.GetConnection())
			{
				myObj = myDataBase.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}
			return myObj == null ? string.Empty : myObj.ToString();
		}
		#endregion

        #region getLocID

        /// <summary>
        /// Same filters as getSecID, but reads LocId. A supplied connection is used and left open.
        /// </summary>
        public string getLocID(string acmastID, IDbConnection myconnection)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            string strsql = "SELECT LocId FROM AcSub  " + Settings.dbNoLockString + " WHERE T = 0 AND TYPE = 3 "
                + " AND AcmastId ='" + escapeSql(acmastID) + "'";

            object myObj;

            if (myconnection == null)
            {
                using (IDbConnection myConnection = myDataBase.GetConnection())
                {
                    myObj = myDataBase.ExecuteScalar(myConnection, CommandType.Text, strsql);
                }
            }
            else
            {
                myObj = myDataBase.ExecuteScalar(myconnection, CommandType.Text, strsql);
            }
            return myObj == null ? string.Empty : myObj.ToString();
        }
        #endregion
        
		#region GetSubACList
		/// <summary>
		/// Lists active Type 3 sub-accounts ordered by Pfix, Vcno and Sfix. condistring is required
		/// and inserted raw after AND. AcmastId and AcParentId are repeated under the names AcSubId
		/// and AcheadId.
		/// </summary>
		public DataSet getSubAcList(string condistring)
		{
			DataBase myDataBase = new DataBase(_loginModel);
			string strsql = "SELECT AcMastId, Account, AcParentId,AcSuperID, Pfix, Vcno, Sfix, Name, AcmastId As AcSubId,AcParentId AS AcheadId,AcPfix " 
				+ " FROM AcSub  " + Settings.dbNoLockString + " WHERE T = 0 AND Type = 3 AND " + condistring + " ORDER BY Pfix,Vcno,Sfix ";

			DataSet myDataSet;
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
			}
			return myDataSet;
		}

        /// <summary>
        /// Adds LocId to the column list and can run on a caller's open connection, which it does
        /// not dispose.
        /// </summary>
        public DataSet getSubAcList(string condistring, IDbConnection myconnection)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            string strsql = "SELECT AcMastId, Account, AcParentId,AcSuperID, Pfix, Vcno, Sfix, Name, AcmastId As AcSubId,AcParentId AS AcheadId,AcPfix,LocId " 
                + " FROM AcSub  " + Settings.dbNoLockString + " WHERE T = 0 AND Type = 3 AND " + condistring + " ORDER BY Pfix,Vcno,Sfix ";

            DataSet myDataSet;

            if (myconnection == null)
            {
                using (IDbConnection myConnection = myDataBase.GetConnection())
                {
                    myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
                }
            }
            else
            {
                myDataSet = myDataBase.ExecuteDataset(myconnection, CommandType.Text, strsql);
            }
            return myDataSet;
        }
		#endregion

		#region getAcNoAndNameList
		/// <summary>
		/// acSubIDList is placed between the quotes of IN('...') without escaping. Several ids must
		/// therefore be joined by quote-comma-quote: passing A1','A2 yields IN('A1','A2'). A single
		/// id needs no separators.
		/// </summary>
		public DataSet getAcNoAndNameList(string acSubIDList)
		{
			string strsql = "SELECT AcParentId AS AcHeadId,AcmastId AS AcSubId,Account, Name FROM AcSub  " + Settings.dbNoLockString + "  WHERE AcMastId IN('" + acSubIDList + "')";

			DataSet myDataSet;
			DataBase my = new DataBase(_loginModel);

			using(IDbConnection myConnection = my.GetConnection())
			{
				myDataSet = my.ExecuteDataset(myConnection, CommandType.Text, strsql);
			}
			return myDataSet;
		}		
		#endregion

		#region getPartyMastID
		/// <summary>
		/// Returns PartyMastId only. Unlike getEntityproperty, it does not fall back to
		/// PriPartyMastId. No row gives an empty string.
		/// </summary>
		public string getPartyMastID(string acMastID)
		{
			string strsql;
			strsql = "SELECT PartyMastId FROM AcSub  " + Settings.dbNoLockString + " WHERE AcmastId ='" + escapeSql(acMastID) + "'";

			object obj;
			DataBase my = new DataBase(_loginModel);
			using(IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}
			return obj == null ? string.Empty : obj.ToString();
		}
		#endregion

		#region getLastAcMastID
		/// <summary>
		/// Defaults the PHID to Settings.companyInfo.ActivePHID.
		/// </summary>
		public string getLastAcMastID(string paraCondiString)
		{
			return this.getLastAcMastID(paraCondiString,Settings.companyInfo.ActivePHID);
		}

		/// <summary>
		/// Picks the AcmastId with the highest VCNO among rows for the given PHID that satisfy
		/// paraCondiString, which is required. No match or a NULL id gives an empty string.
		/// </summary>
		public string getLastAcMastID(string paraCondiString, string strActivePhID)
		{
			string strsql;
            strsql = "SELECT Top 1 AcmastId From AcSub  " + Settings.dbNoLockString + " WHERE Phid ='" + escapeSql(strActivePhID) + "' AND " + paraCondiString + " ORDER BY VCNO DESC ";             
			
			object obj = null;
			string strAcMastID = string.Empty;

			DataBase myDataBase = new DataBase(_loginModel);
			using (IDbConnection myConnection = myDataBase.GetConnection())
			{
				obj = myDataBase.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}

			if(obj == null || obj == System.DBNull.Value)
			{
				strAcMastID = string.Empty;
			}
			else
			{
				strAcMastID = obj.ToString();
			}
			return strAcMastID;
		}
		#endregion

		#region getBranchSubAcByLocId
		/// <summary>
		/// Finds the sub-account under a parent that belongs to a location. Null, DBNull and no row
		/// all give an empty string. With several matches, the scalar's single value is returned.
		/// </summary>
		public string getBranchSubAcByLocId(string locId , string acParentID)
		{
            string strsql = "SELECT AcMastId FROM AcSub  " + Settings.dbNoLockString + " WHERE AcParentId ='"+ escapeSql(acParentID) +"' AND LocId ='" + escapeSql(locId) + "'" ;

			object obj;
			DataBase my = new DataBase(_loginModel);
			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}
			return (obj != null && obj != System.DBNull.Value) ? obj.ToString() : string.Empty ;
		}
		#endregion

		#region getLastAccountNumber
		/// <summary>
		/// Takes MAX(Vcno) over the filtered rows: Vcno values 3, 7 and 12 give 12. No matching
		/// rows give NULL, which becomes 0. The value goes through int.Parse, so it must be an
		/// integer that fits in Int32.
		/// </summary>
		public int getLastAccountNumber(string filterCondiString)
		{
            string strsql = "SELECT MAX(Vcno) AS LastNo FROM AcSub  " + Settings.dbNoLockString + " WHERE " + filterCondiString;
			
			object obj;
			DataBase my = new DataBase(_loginModel);
			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}

			return (obj != null && obj != System.DBNull.Value) ? int.Parse(obj.ToString()) : 0 ;
		}
		#endregion

		#region isClosed
		/// <summary>
		/// Parses the text of IsClosed with int.Parse, so it relies on a row existing for the id
		/// with a numeric IsClosed.
		/// </summary>
		public int isClosed(string acmastID)
		{
            string strsql = "SELECT IsClosed FROM AcSub  " + Settings.dbNoLockString + " WHERE AcmastId ='"+ escapeSql(acmastID) +"'";
			int intIsClosed;
			DataBase my = new DataBase(_loginModel);
			using (IDbConnection myConnection = my.GetConnection())
			{
				intIsClosed = int.Parse(my.ExecuteScalar(myConnection, CommandType.Text, strsql).ToString());
			}

			return intIsClosed;
		}
		#endregion
		
		#region getSubAcEligibleStatus
		/// <summary>
		/// Returns open date, IsClosed, T and UCID from Acmast, not AcSub, in one row, so a caller
		/// can check all four with a single query.
		/// </summary>
		public DataSet getSubAcEligibleStatus(string acmastID)
		{
            string strsql = "SELECT AcOpenDt,IsClosed,T,UCID FROM Acmast  " + Settings.dbNoLockString + " WHERE AcmastId ='" + escapeSql(acmastID) + "'";

			DataSet myDataSet;
			DataBase my = new DataBase(_loginModel);
			using(IDbConnection myConnection = my.GetConnection())
			{
				myDataSet = my.ExecuteDataset(myConnection, CommandType.Text, strsql);
			}

			return myDataSet;
		}
		#endregion
		

		#region isDisabled
		/// <summary>
		/// Returns T from ACMAST as an int. Like isClosed, it needs an existing row with a numeric
		/// value; getT below is the variant that defaults to 0.
		/// </summary>
		public int isDisabled(string acmastID)
		{
            string strsql = "SELECT T FROM ACMAST  " + Settings.dbNoLockString + " WHERE AcmastID = '" + escapeSql(acmastID) + "'";

			int intT;
			DataBase my = new DataBase(_loginModel);
			using (IDbConnection myConnection = my.GetConnection())
			{
				intT = int.Parse(my.ExecuteScalar(myConnection, CommandType.Text, strsql).ToString());
			}

			return intT;
		}
		#endregion

		
		#region getUCID
		/// <summary>
		/// Only DBNull maps to an empty string; any other result is returned as its text.
		/// </summary>
		public string getUCID(string acmastID)
		{
            string strsql = "SELECT UCID FROM ACMAST  " + Settings.dbNoLockString + " WHERE AcmastID = '" + escapeSql(acmastID) + "'";

			object obj;
			DataBase my = new DataBase(_loginModel);
			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}

			return obj == System.DBNull.Value ? string.Empty : obj.ToString();
		}
		#endregion

		#region getActiveType
		/// <summary>
		/// A missing AcExtra row gives 0; a present value is parsed as an int.
		/// </summary>
		public int getActiveType(string acmastID)
		{
            string strsql = "SELECT ActiveType FROM AcExtra  " + Settings.dbNoLockString + " WHERE AcmastID = '" + escapeSql(acmastID) + "'";

			object obj;
			DataBase my = new DataBase(_loginModel);
			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}

			return obj == null ? 0 : int.Parse(obj.ToString()) ;
		}
		#endregion
		
		#region getSubAccountProperties
		/// <summary>
		/// The five short overloads all route into the four-argument form. A null baldate leaves
		/// out the BAL column, the year start defaults to LocModel.yearStartDt, and a null
		/// connection means one is opened here.
		/// </summary>
		public DataSet getSubAccountProperties(string acmastID)
		{
            return this.getSubAccountProperties(acmastID, null, _loginModel.LocModel.yearStartDt,null);
		}

		public DataSet getSubAccountProperties(string acmastID, IDbConnection connection)
		{
            return this.getSubAccountProperties(acmastID, null, _loginModel.LocModel.yearStartDt, connection);
		}

		public DataSet getSubAccountProperties(string acmastID, string baldate)
		{
            return this.getSubAccountProperties(acmastID, baldate, _loginModel.LocModel.yearStartDt,null);
		}

		public DataSet getSubAccountProperties(string acmastID, string baldate, IDbConnection connection)
		{
            return this.getSubAccountProperties(acmastID, baldate, _loginModel.LocModel.yearStartDt, connection);
		}

		public DataSet getSubAccountProperties(string acmastID, string baldate, string strYrStartDt)
		{
			return this.getSubAccountProperties(acmastID, baldate, strYrStartDt, null);
		}
		
		/// <summary>
		/// Builds one SELECT over AcSub with StateID taken from Village. The left join keeps
		/// accounts that have no village.
		/// </summary>
		public DataSet getSubAccountProperties(string acmastID, string baldate,string strYrStartDt, IDbConnection myconnection)
		{
			DataBase myDataBase = new DataBase(_loginModel);

			string strsql = "select AcParentId,AcSuperId,AcActId, AcParentName,AcPfix,AcmastId,Account, salute,name,prelation,Pname,doorNo,add1,add2,add3,post, pincode,OfficePhoneCode,OfficePhoneNo, ResPhoneCode,ResPhoneNo,TinNo,EccNo,CstNo,PartyNo,mobileno, PartymastId,Acsub.LocId,BirthDt,IsClosed,FreezeType,ActiveType,AcBillToBill, CollectorSubId ,MemHdPfix,MemberNo,BrName,BrPfix,email,Acsub.T,Acsub.secid,ucid,panno,acopendt, AcSubParentId,AcSubBaseId,PriPartyMastId,ContactPerson, "
				+ " aadharidno,voteridno,passportno,dlno,rationcrdno,GSTNO,Village.StateID ";

			// BAL is added only when a balance date is given. It comes from the SubAcClBal
			// function with '#ALL' for location and section, and ISNULL turns a NULL result into
			// 0. Without baldate the result has no BAL column, so callers must not read it.
			if(baldate != null)
			{
                strsql = strsql + ", ISNULL(" + Settings.dbFuncPfix + "SubAcClBal(AcmastId,AcParentId,'" + escapeSql(baldate) + "','" + escapeSql(strYrStartDt) + "','#ALL','#ALL'),0) AS BAL ";
			}

			strsql = strsql + " FROM AcSub "+ Settings.dbNoLockString + "left join Village "+ Settings.dbNoLockString + " on Acsub.VillageId = Village.VillageID " 
				+ " WHERE AcMastId = '"+ escapeSql(acmastID) +"'";
			
			DataSet myDataSet;
			if (myconnection == null)
			{
				using(IDbConnection myConnection = myDataBase.GetConnection())
				{
					myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
				}
			}
			else
			{
				myDataSet = myDataBase.ExecuteDataset(myconnection, CommandType.Text, strsql);
			}
			return myDataSet;
		}
		#endregion
		
		#region getIdAcNameDSByAccountOrTypedText
		/// <summary>
		/// Resolves what a user typed to sub-account rows by trying matches in order and stopping
		/// at the first that returns rows: account number, then Name, then EccNo, then either
		/// mobile number. The scope is either one AcmastId or, when none is given, the Type 3
		/// children of acParentID in one location.
		/// </summary>
		public DataSet getIdAcNameDSByAccountOrTypedText(string acParentID, string acLocId, string account, string typedText, string acmastId)
		{
			DataBase myDataBase = new DataBase(_loginModel);
			DataSet myDataSet = new DataSet();
            string strsql = "SELECT Acsub.AcmastId,AcSub.Account,AcSub.Name,AcSub.EccNo,AcSub.Isclosed,AcSub.T, AcSub.LocID,AcSub.BrName,AcSub.BrPfix,AcSub.AcParentId,AcSub.ShortAc,AcSub.UcId from AcSub " + Settings.dbNoLockString;
			
			// Without an id, the location comes from acLocId. If that is null and SDID is not "A",
			// the active location is forced, so only an SDID of "A" searches across all locations.
			if( acmastId == null || acmastId == string.Empty)
			{
				strsql = strsql + " WHERE AcSub.Type=3 AND AcSub.AcParentId ='"+ escapeSql(acParentID) +"'";
                if (acLocId != null)
                {
                    strsql = strsql + " AND AcSub.LocId ='" + escapeSql(acLocId) + "'";
                }
                else
                {
                    if (_loginModel.SDID != "A")
                    {
                        strsql = strsql + " AND AcSub.LocId ='" + escapeSql(_loginModel.ActiveLocId) + "'";
                    }
                }
			}
			else
			{
                // With an id, each fallback below adds its test to the id filter, so a fallback
                // row must match both the id and the typed text.
                strsql = strsql + "  WHERE AcSub.AcmastId ='" + escapeSql(acmastId) + "'";
			}

			using(IDbConnection myConnection = myDataBase.GetConnection())
			{			
				
				// The account-number test is added only in the parent-scoped case; with an id, the
				// first query uses the id filter alone.
				if( acmastId == null || acmastId == string.Empty)
				{
					myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql + " AND AcSub.Account ='"+ escapeSql(account) +"'");
				}
				else
				{
					myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
				}

				// Each later stage reuses the same base WHERE and runs only if the previous one
				// returned no rows. Tables[0] assumes ExecuteDataset always returns at least one
				// table. For example, text that matches no account or name but does match an EccNo
				// is found by the third query.
				if(myDataSet.Tables[0].Rows.Count == 0)
				{
					myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql + " AND AcSub.Name = '"+ escapeSql(typedText) +"'");
				}

				if(myDataSet.Tables[0].Rows.Count == 0)
				{
					myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql + " AND AcSub.EccNo = '"+ escapeSql(typedText) +"'");
				}

				if(myDataSet.Tables[0].Rows.Count == 0)
				{
					// The last stage accepts a match on either MOBILENO or MOBILENO1. If it also
					// finds nothing, the empty dataset from this query is what the method returns.
					myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql + " AND (AcSub.MOBILENO = '" + escapeSql(typedText) + "' OR AcSub.MOBILENO1 = '" + escapeSql(typedText) + "')");
				}
			}

			
			return myDataSet;
		}
		#endregion

        #region getAcsubidByTypedText
		/// <summary>
		/// Runs the stored procedure GetAcsubidByTypedText with four string parameters. A null or
		/// empty locPfix is replaced by the branch prefix of the logged-in location before the
		/// call.
		/// </summary>
		public DataSet getAcsubidByTypedTextSP(string typedText, string noMaskid, string locPfix , string acparentId)
		{
			if(locPfix == null || locPfix == string.Empty)
			{
				locPfix = _loginModel.LocModel.brPfix;
			}

			DataBase myDataBase = new DataBase(_loginModel);

			// Values go in as typed parameters rather than SQL text, so escapeSql is not applied
			// in this method.
			DbCommand sqlCommand = myDataBase.getStoredProcCommand("GetAcsubidByTypedText");
			sqlCommand.CommandType = CommandType.StoredProcedure;
			myDataBase.addInParameter(sqlCommand, "@TypedText", DbType.String, typedText);
			myDataBase.addInParameter(sqlCommand, "@NoMaskid",  DbType.String, noMaskid);
			myDataBase.addInParameter(sqlCommand, "@loc", DbType.String, locPfix);						
			myDataBase.addInParameter(sqlCommand, "@AcParentId", DbType.String, acparentId);						

			DataSet myDataSet;

			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, sqlCommand);
			}
            
			return myDataSet;
		}
        #endregion

        #region getListByAccountOrName

        /// <summary>
        /// Searches Type 3 sub-accounts under a parent and reports through accountORname which
        /// field matched. It is "ACCOUNT" for an account-number prefix match, "NAME" when the name
        /// search found rows, and empty when nothing matched. An empty typedString runs no query
        /// and returns a DataSet with no tables.
        /// </summary>
        public DataSet getListByAccountOrName(string acParentId, string acLocId, string typedString, out string accountORname, int defaultSeachCode)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            accountORname = string.Empty;
            DataSet myDataSet = new DataSet();

            string strsql = this.getSubNoListSqlString();
            strsql = strsql + " AND AcSub.AcParentId = '" + escapeSql(acParentId) + "'";

            // A null acLocId searches every location under the parent; unlike the typed-text
            // method, no active-location default is applied here.
            if (acLocId != null)
            {
                strsql = strsql + " AND AcSub.LocId ='" + escapeSql(acLocId) + "'";
            }

            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                // Only string.Empty skips the search. A null typedString is concatenated as empty
                // text, giving Account like '%', which matches every account in scope.
                if (typedString != string.Empty)
                {
                    accountORname = "ACCOUNT";
                    // Prefix match: typing 10 finds 10, 105 and 1000. Rows are sorted by ISCLOSED,
                    // then PFIX, VCNO and SFIX.
                    myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql + " AND AcSub.Account like '" + escapeSql(typedString) + "%' ORDER BY ISCLOSED,PFIX,VCNO,SFIX");

                    if (myDataSet.Tables[0].Rows.Count == 0)
                    {
                        // A defaultSeachCode of 1 finds the text anywhere in the name ('%text%');
                        // any other value requires the name to start with the text.
                        if (defaultSeachCode == 1)
                            myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql + " AND AcSub.Name like '%" + escapeSql(typedString) + "%' ORDER BY ISCLOSED,PFIX,VCNO,SFIX");
                        else 
                            myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql + " AND AcSub.Name like '" + escapeSql(typedString) + "%' ORDER BY ISCLOSED,PFIX,VCNO,SFIX");
                        
                        // Set to NAME before it is known whether the name search found rows; the
                        // check below clears it when both searches came back empty.
                        accountORname = "NAME";
                    }

                    if (myDataSet.Tables[0].Rows.Count == 0)
                    {
                        accountORname = string.Empty;
                    }
                }
            }
            return myDataSet;
        }
        #endregion

        #region getSubNumberListByCondi

        /// <summary>
        /// condiString follows AND because the shared base query already ends with a WHERE on type
        /// 3. The order is IsClosed, then Pfix, Vcno and Sfix.
        /// </summary>
        public DataSet getSubNumberListByCondi(string condiString)
        {
            DataBase myDataBase = new DataBase(_loginModel);

            string strsql = this.getSubNoListSqlString();
            strsql = strsql + " AND " + condiString + " ORDER BY AcSub.IsClosed,AcSub.Pfix,AcSub.Vcno,AcSub.Sfix";

            DataSet myDataSet;
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
            }

            return myDataSet;
        }
        #endregion

        #region privateFunctions
        /// <summary>
        /// Shared SELECT for the sub-number lists. It ends with an open WHERE clause on type 3, so
        /// every caller appends AND and further conditions. ContactPerson is selected twice, the
        /// second time under the alias MemName.
        /// </summary>
        private string getSubNoListSqlString()
        {
            string strSql = "SELECT Acsub.AcmastId, Acsub.Account, Acsub.Name,Acsub.Pname,Acsub.DoorNo, "
            + " Acsub.Add1,Acsub.Add2, Acsub.Add3,Acsub.Post,Acsub.PinCode,Acsub.IsClosed,Acsub.Eccno,Acsub.T,Acsub.PanNo, Acsub.Contactperson,"
            + " Acsub.FreezeType,Acsub.ActiveType,AcSub.LocId,AcSub.BrName,AcSub.BrPfix, "
            + " AcSub.AcParentId,AcSub.ShortAc,AcSub.ucid,AcSub.MobileNo,AcSub.resphoneno,AcSub.officephoneno,AcSub.ContactPerson as MemName "
            + " FROM Acsub " + Settings.dbNoLockString + " where acsub.type = 3";

            return strSql;
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal: it's becomes
        /// it''s. Null stays null, and string concatenation then writes it as empty text. Only
        /// single values are passed through it; condition, order and list arguments elsewhere are
        /// not.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        
        #endregion

        #region getShortAc

        /// <summary>
        /// Returns the ShortAc text. ToString is called on the scalar directly, so a row must exist
        /// for the id.
        /// </summary>
        public string getShortAc(string acmastID)
        {
            string strsql = "SELECT ShortAc FROM AcSub " + Settings.dbNoLockString + " WHERE AcmastId ='" + escapeSql(acmastID) + "'";
            DataBase my = new DataBase(_loginModel);
            object obj;

            using (IDbConnection myConnection = my.GetConnection())
            {
                obj = my.ExecuteScalar(myConnection, CommandType.Text, strsql);
            }
            return (obj.ToString());
        }
        #endregion

        #region getSubAcNote
        /// <summary>
        /// Reads the note only where AcNote.R = 0; getAcNote below reads it without that filter.
        /// </summary>
        public string getSubAcNote(string acmastID)
		{
            string strsql = "SELECT Note FROM AcNote " + Settings.dbNoLockString + " WHERE AcNote.R = 0 AND acmastID ='" + escapeSql(acmastID) + "'";
			DataBase my = new DataBase(_loginModel);
			object obj;

			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}
			return obj == null ? string.Empty : obj.ToString();
		}
		#endregion

		#region getPanNo
		/// <summary>
		/// Returns the PAN stored on the sub-account. When that is empty and a primary party is
		/// set, it returns the PanNo from partymast for that party instead. Both queries share one
		/// connection.
		/// </summary>
		public string getPanNo(string acmastID)
        {
            string strsql = "SELECT pripartymastid,panno FROM AcSub WHERE AcmastId ='" + escapeSql(acmastID) + "'";
            string strValue = string.Empty;

            DataBase my = new DataBase(_loginModel);
            DataSet myDataSet;

            using (IDbConnection myConnection = my.GetConnection())
            {
                myDataSet = my.ExecuteDataset(myConnection, CommandType.Text, strsql);
                // A NULL PanNo becomes an empty string through ToString, which is exactly what
                // triggers the party lookup below.
                if (myDataSet != null && myDataSet.Tables[0].Rows.Count > 0)
                {
                    strValue = myDataSet.Tables[0].Rows[0]["PanNo"].ToString();
                }

                // Also requires a row, so a missing account returns an empty string without
                // running the second query.
                if (strValue == string.Empty && myDataSet.Tables[0].Rows.Count > 0 && !myDataSet.Tables[0].Rows[0].IsNull("PriPartymastId"))
                {
                    object obj = my.ExecuteScalar(myConnection, CommandType.Text, "Select PanNo from partymast where partymastid ='" + escapeSql(myDataSet.Tables[0].Rows[0]["PriPartyMastId"].ToString()) + "'");
                    // A missing party row or a NULL party PAN both leave the result empty.
                    strValue = (obj == null || obj == System.DBNull.Value) ? string.Empty : obj.ToString();
                }

            }

            return strValue;
        }
		#endregion

		#region getSubAcBalStatus
		/// <summary>
		/// Forwards with the login location's year start date.
		/// </summary>
		public DataSet getSubAcBalStatus(string paraCondi, string paraClBalDate, string paraBalCondi, string paraOrderString)
		{
            return this.getSubAcBalStatus(paraCondi, paraClBalDate, paraBalCondi, paraOrderString, _loginModel.LocModel.yearStartDt);
		}
	
		/// <summary>
		/// Returns AcSubAll rows matching paraCondi, with a closing balance BAL as of paraClBalDate
		/// and the AcSubK text columns for the configured language. A paraBalCondi of "#ALL"
		/// applies no balance filter. Any other value may refer to LedgBalance.Bal, which is
		/// replaced with the balance expression.
		/// </summary>
		public DataSet getSubAcBalStatus(string paraCondi, string paraClBalDate, string paraBalCondi, string paraOrderString, string strYrStartDt)
		{
			// A null, empty or 1=1 order all fall back to PrintOrder, then Pfix, Vcno and Sfix.
			if(paraOrderString == null || paraOrderString == string.Empty || paraOrderString == "" || paraOrderString == "1=1")
			{
				paraOrderString = "AcSubAll.PrintOrder,AcSubAll.Pfix,AcSubAll.Vcno,AcSubAll.Sfix";
			}

            // The AcSubK left join keeps accounts that have no translated row. It matches rows in
            // the configured language whose PartyLang is unset or is that same language.
            string strsql = "SELECT AcSubAll.*, ISNULL(" + Settings.dbFuncPfix + "SubAcClBal(AcSubAll.AcmastId,AcSubAll.AcParentId,'" + escapeSql(paraClBalDate) + "','" + escapeSql(strYrStartDt) + "','#ALL','#ALL'),0) AS BAL, " 
				+ " AcSubK.SaluteK, AcSubK.NameK, AcSubK.PNameK, AcSubK.Add1K, AcSubK.Add2K, " 
				+ " AcSubK.Add3K, AcSubK.PostK " 
				+ " FROM AcSubAll "
				+ "  " + Settings.dbNoLockString + "  LEFT OUTER JOIN AcSubK "
				+ "  " + Settings.dbNoLockString + "  ON AcSubAll.AcMastId = AcSubK.AcMastId "
				+ " AND AcSubK.Lang ='"+ Settings.generalSetting.lang.Trim() +"' "
				+ " AND (AcSubK.PartyLang IS NULL OR AcSubK.PartyLang ='"+ Settings.generalSetting.lang.Trim() + "') " 
				+ " WHERE " + paraCondi;
				
			if( paraBalCondi == "#ALL")
			{
				strsql = strsql + " ORDER BY " + paraOrderString;
			}
			else
			{
				// The condition is uppercased first, so LedgBalance.Bal in any letter case matches
				// the replacement; any quoted text in the condition is uppercased too. For
				// example, LedgBalance.Bal > 0 becomes
				// ISNULL(...SubAcClBal(AcSubAll.AcmastId,...),0) > 0, evaluated per row.
				paraBalCondi = paraBalCondi.ToUpper();
                paraBalCondi = paraBalCondi.Replace("LEDGBALANCE.BAL", "ISNULL(" + Settings.dbFuncPfix + "SubAcClBal(AcSubAll.AcmastId,AcSubAll.AcParentId,'" + escapeSql(paraClBalDate) + "','" + escapeSql(strYrStartDt) + "','#ALL','#ALL'),0)"); 

                strsql = strsql + " AND " + paraBalCondi + " ORDER BY " + paraOrderString;
            }

			DataSet myDataSet;
			DataBase my = new DataBase(_loginModel);
			using(IDbConnection myConnection = my.GetConnection())
			{
				myDataSet = my.ExecuteDataset(myConnection, CommandType.Text, strsql);
			}
			return myDataSet;
		}
		#endregion

		#region getSubAcStatusByCondi
        /// <summary>
        /// Returns AcSubAll rows with Bal, the sum of AcSubSum.bal per sub-account from the
        /// LedgBalance derived table, as 0 when no rows are summed. acCondiString filters the
        /// summed rows, and dtCondiString narrows their dates unless it is #ALL or 1=1.
        /// otherCondiString and balCondiString filter the outer rows, and balCondiString can refer
        /// to LedgBalance.Bal directly.
        /// </summary>
        public DataSet getSubAcStatusByCondi(string acCondiString, string balCondiString, string dtCondiString, string otherCondiString, string orderString)
        {
            // A null, empty or 1=1 order falls back to Pfix, Vcno and Sfix.
            if (orderString == null || orderString == string.Empty || orderString == "" || orderString == "1=1")
            {
                orderString = "AcSubAll.Pfix,AcSubAll.Vcno,AcSubAll.Sfix";
            }

            string strNoLock = Settings.dbNoLockString;

            DataBase myDataBase = new DataBase(_loginModel);

            string strsqlSubRandD = "(SELECT AcSubSum.AcMastId, AcSubSum.AcHeadId, AcSubSum.AcSubId, " 
                + " SUM(AcSubSum.bal) As Bal FROM AcSubSum " + strNoLock + "  WHERE " + acCondiString;
            
            // #ALL and 1=1 both mean no date restriction, so nothing is appended for them.
            if (dtCondiString != "#ALL" && dtCondiString != "1=1")
            {
                strsqlSubRandD = strsqlSubRandD + " AND " + dtCondiString;
            }

            strsqlSubRandD = strsqlSubRandD + " GROUP BY AcSubSum.AcMastId,AcSubSum.AcHeadId, " 
                + " AcSubSum.AcSubId) AS LedgBalance";

            string strsqlFiledSubLed = "SELECT ISNULL(LedgBalance.Bal,0) AS Bal, "
                + " AcSubAll.*, AcSubK.SaluteK, AcSubK.NameK, AcSubK.PNameK, AcSubK.Add1K, AcSubK.Add2K,"
                + " AcSubK.Add3K, AcSubK.PostK "
                + " FROM AcSubAll " + strNoLock + " "
                + " LEFT OUTER JOIN " + strsqlSubRandD + " ON AcSubAll.AcmastId = LedgBalance.AcSubId "
                + " LEFT OUTER JOIN AcSubK " + strNoLock + " "
                + " ON AcSubAll.AcMastId = AcSubK.AcMastId "
                + " AND AcSubK.Lang ='" + Settings.generalSetting.lang.Trim() + "' "
                + " AND (AcSubK.PartyLang IS NULL OR AcSubK.PartyLang ='" + Settings.generalSetting.lang.Trim() + "') "
                + " WHERE " + otherCondiString + " AND " + balCondiString + " "
                + " ORDER BY " + orderString;

            DataSet myDataSet;
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsqlFiledSubLed);
            }
            return myDataSet;
        }
		#endregion

		#region getAcSubLedger
		/// <summary>
		/// Returns one row per voucher line of bills with R = 0 and T = 0, with descriptive columns
		/// joined in, ordered by account, date and TNo. "#ALL" for location or section drops that
		/// filter. A datePrdId of "2" limits bills to fromDate through toDate; any other value
		/// takes everything up to toDate.
		/// </summary>
		public DataSet getAcSubLedger(string fromDate, string toDate, string strLocation, string strSubLocation, string condiString, string orderSting, string datePrdId)
		{
			DataBase myDataBase = new DataBase(_loginModel);
			string strLocCond = "1=1";
			// The location filter is on Voucher.LocId, while the section filter below is on
			// Billmast.SecId.
			if(strLocation != "#ALL")
			{
				strLocCond = strLocCond + " AND Voucher.LocId = '" + escapeSql(strLocation) + "'";
			}

			if(strSubLocation != "#ALL")
			{
				strLocCond = strLocCond + " AND Billmast.SecId = '" + escapeSql(strSubLocation) + "'";
			}

			string strDtCond = "1=1";
			// datePrdId is compared as the string "2". Any other value, including null, gives the
			// open-start form, and fromDate is then not read.
			if(datePrdId == "2")
			{
				strDtCond = "Billmast.dt >= '"+ escapeSql(fromDate)  +"' AND Billmast.dt <= '"+ escapeSql(toDate) +"'";
			}
			else
			{
				strDtCond = "Billmast.dt <= '"+ escapeSql(toDate) +"'";
			}
			string strNoLock = Settings.dbNoLockString;
			// PARTICULARS is the bill type name only when the described account, remark and
			// narration are all null or empty; otherwise the three are joined with spaces. With an
			// empty account, a remark of Cash and an empty narration, it yields "Cash " because
			// only leading spaces are trimmed. SHORTPARTICULARS prefers the remark over the
			// described account. BYTO is 'By ' for '#1', 'To' for '#2' and empty otherwise.
			string strSQL = "SELECT Billmast.BillNo,Billmast.RefNo,Billmast.Dt,Billmast.BillMastId, Billmast.MId,Billmast.TNO,Billmast.UN, voucher.Dr,voucher.Cr,Voucher.Remark,Voucher.CqLeafNo, "
				+ "ISNULL(DescACMast.Account,'') as DescAccount,ISNULL(DescAccount.Pfix,'') As DescAcHeadPfix, ISNULL(DescAcSub.account,'') as DescAcsubno,ISNULL(DescAcSub.ShortAc,'') as DescShortAc, "
				+ "VoucherBillType.Pfix as Vcpfix,VoucherBillType.Name AS VcName,Narration.Narration, "
				+ " CASE WHEN (DescACMast.Account IS NULL OR DescACMast.Account = '') AND (Voucher.Remark IS NULL OR Voucher.Remark = '') "
				+ " AND (Narration.Narration IS NULL OR Narration.Narration = '')  " 
				+ " THEN VoucherBillType.Name ELSE LTRIM(LTRIM(ISNULL(DescACMast.Account,'')) + ' ' + LTRIM(ISNULL(Voucher.Remark,'')) + ' ' + LTRIM(ISNULL(Narration.Narration,''))) END AS PARTICULARS, "
				+ " CASE WHEN (Voucher.Remark IS NULL OR Voucher.Remark = '') THEN LTRIM(ISNULL(DescACMast.Account,'')) ELSE LTRIM(ISNULL(Voucher.Remark,'')) END AS SHORTPARTICULARS, Nomast.Abrv AS NoAbrv, "
                + " BillAdd.PartyBillNo,BillAdd.PartyDt "
				+ " , case when (billmast.Vctypeid = '#1') THEN 'By ' else case when (billmast.Vctypeid = '#2') then 'To' else '' end end  as BYTO "

				+ "FROM Billmast " + strNoLock + " "
				+ "INNER JOIN voucher " + strNoLock + " ON Billmast.BillmastId = voucher.BillMastId AND Voucher.R = 0 "
				+ "LEFT JOIN Narration "+ strNoLock + " ON Billmast.BillmastId = Narration.BillmastId AND Narration.R = 0 "
				+ "LEFT JOIN DescACMast " + strNoLock + " ON voucher.DescAcMastId = DescACMast.acmastid AND DescACMast.R = 0 "
				+ "LEFT JOIN AcSub AS DescAcSub " + strNoLock + " ON Voucher.DescAcSubId = DescAcSub.AcmastId AND DescAcSub.R = 0 "
				+ "LEFT JOIN Account AS DescAccount " + strNoLock + " ON DescAcSub.Acparentid = DescAccount.AcmastId AND DescAccount.R = 0 "
				+ "INNER JOIN VoucherBillType " + strNoLock + " ON Billmast.VcTypeSubId = VoucherBillType.VoucherbilltypeId AND VoucherBillType.R = 0 "
                + "LEFT JOIN BillAdd " + strNoLock + " ON Billmast.BillmastId = BillAdd.BillmastId AND BillAdd.R = 0 "
				+ "INNER JOIN Nomast " + strNoLock + " ON Billmast.NomastId = Nomast.NomastId AND Nomast.R = 0 "

				+ " WHERE Billmast.R = 0 AND Billmast.T = 0 AND " + strDtCond + " AND " + strLocCond + " AND " + condiString + " ORDER BY Voucher.AcmastId,Billmast.Dt,Billmast.TNo";

			DataSet myDataSet;

			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strSQL);
			}

			return myDataSet;
		}

		
		/// <summary>
		/// Leaner ledger returning date, Dr, Cr and the account name for each voucher line, under
		/// the same location and date rules. Intrest is a constant zero column, so the returned
		/// table carries that column. The left join to Account keeps lines whose AcmastId has no
		/// Account row.
		/// </summary>
		public DataSet getAcSubLedgerSummary(string fromDate, string toDate, string strLocation, string strSubLocation, string condiString, string orderSting, string datePrdId)
		{
			DataBase myDataBase = new DataBase(_loginModel);
			string strLocCond = "1=1";
			if(strLocation != "#ALL")
			{
				strLocCond = strLocCond + " AND Voucher.LocId = '" + escapeSql(strLocation) + "'";
			}

			if(strSubLocation != "#ALL")
			{
				strLocCond = strLocCond + " AND Billmast.SecId = '" + escapeSql(strSubLocation) + "'";
			}

			string strDtCond = "1=1";
			if(datePrdId == "2")
			{
				strDtCond = "Billmast.dt >= '"+ escapeSql(fromDate)  +"' AND Billmast.dt <= '"+ escapeSql(toDate) +"'";
			}
			else
			{
				strDtCond = "Billmast.dt <= '"+ escapeSql(toDate) +"'";
			}
			string strNoLock = Settings.dbNoLockString;
			string strSQL = "SELECT Billmast.Dt, voucher.Dr,voucher.Cr,account.Account,0000.00 as Intrest " 
				+ " FROM Billmast " + strNoLock + " " 
				+ " INNER JOIN voucher " + strNoLock + " ON Billmast.BillmastId = voucher.BillMastId AND Voucher.R = 0 " 
				+ " LEFT JOIN Account " + strNoLock + " ON voucher.Acmastid=Account.AcmastId "
				+ " WHERE Billmast.R = 0 AND Billmast.T = 0 AND " + strDtCond + " "
				+ " AND " + strLocCond + " AND " + condiString + " "
				+ " ORDER BY Voucher.AcmastId,Billmast.Dt,Billmast.TNo";

			DataSet myDataSet;

			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strSQL);
			}

			return myDataSet;
		}

		#region MultiColPassBook
		/// <summary>
		/// Returns an empty table that only defines columns. WHERE 1 != 1 matches nothing, while
		/// the literals fix the column types: space(40) gives a 40-character Account, and the zero
		/// literals give numeric Dr, Cr, Intrest and BAL.
		/// </summary>
		public DataSet getMultiColPassBookStructure(LoginModel loginModel)
		{
			DataBase myDataBase = new DataBase(_loginModel);
            string strSQL = "SELECT 00000.00 as Dr,00000.00 as Cr, space(40) as Account,0000.00 as Intrest "
				+ " ,0000000.00 as BAL ,'   ' as DrCR ,0 as POrder  FROM Billmast " 
				+ " where  1 != 1 ";

			DataSet myDataSet;
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strSQL);
			}
			return myDataSet;
		}

		/// <summary>
		/// Uses the same empty-result technique for a print layout: SlNo, a 10-character DT, then
		/// five groups numbered 1 to 5, each of Dr, Cr, Intrest, BAL and DrCR.
		/// </summary>
		public DataSet getMultiColPassBookPrintStructure(LoginModel loginModel)
		{
			DataBase myDataBase = new DataBase(_loginModel);
			string strSQL = "SELECT 1 as SlNo, space(10) as DT , 00000.00 as '1Dr',00000.00 as '1Cr', 000000.00 as '1Intrest' "
				+ " ,0000000.00 as '1BAL' ,'   ' as '1DrCR' ,00000.00 as '2Dr',00000.00 as '2Cr', 000000.00 as '2Intrest' "
				+ " ,0000000.00 as '2BAL' ,'   ' as '2DrCR'  ,00000.00 as '3Dr',00000.00 as '3Cr', 000000.00 as '3Intrest' "
				+ " ,0000000.00 as '3BAL' ,'   ' as '3DrCR'  ,00000.00 as '4Dr',00000.00 as '4Cr', 000000.00 as '4Intrest' "
				+ " ,0000000.00 as '4BAL' ,'   ' as '4DrCR'  ,00000.00 as '5Dr',00000.00 as '5Cr', 000000.00 as '5Intrest' "
				+ " ,0000000.00 as '5BAL' ,'   ' as '5DrCR'   FROM Billmast  where  1 != 1 ";

			DataSet myDataSet;
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strSQL);
			}
			return myDataSet;
		}
		#endregion

		#region getAcSubTranEntryWise
		/// <summary>
		/// Sums Dr and Cr per bill date instead of listing lines, and, unlike getAcSubLedger,
		/// filters location on Billmast.LocId. Two vouchers on one date with Dr 100 and Dr 50
		/// return a single row with Dr 150.
		/// </summary>
		public DataSet getAcSubTranEntryWise(string fromDate, string toDate, string strLocation, string strSubLocation, string condiString, string orderSting, string datePrdId)
		{
			DataBase myDataBase = new DataBase(_loginModel);
			string strLocCond = "1=1";
			if(strLocation != "#ALL")
			{
				strLocCond = strLocCond + " AND Billmast.LocId = '" + escapeSql(strLocation) + "'";
			}

			if(strSubLocation != "#ALL")
			{
				strLocCond = strLocCond + " AND Billmast.SecId = '" + escapeSql(strSubLocation) + "'";
			}

			string strDtCond = "1=1";
			if(datePrdId == "2")
			{
				strDtCond = "Billmast.dt >= '"+ escapeSql(fromDate)  +"' AND Billmast.dt <= '"+ escapeSql(toDate) +"'";
			}
			else
			{
				strDtCond = "Billmast.dt <= '"+ escapeSql(toDate) +"'";
			}
			string strNoLock = Settings.dbNoLockString;
			string strSQL = "SELECT Billmast.Dt, Sum(voucher.Dr) As Dr,Sum(voucher.Cr) As Cr " 
				+ " FROM Billmast " + strNoLock + " " 
				+ " INNER JOIN voucher " + strNoLock + " ON Billmast.BillmastId = voucher.BillMastId AND Voucher.R = 0 " 
				+ " WHERE Billmast.R = 0 AND Billmast.T = 0 AND " + strDtCond + " "
				+ " AND " + strLocCond + " AND " + condiString + " GROUP BY Billmast.Dt "
				+ " ORDER BY Billmast.Dt";

			DataSet myDataSet;

			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strSQL);
			}

			return myDataSet;
		}
		#endregion
		#endregion

		#region Multiple Account Statement
		/// <summary>
		/// Forwards with the login location's year start date.
		/// </summary>
		public DataSet getMultiAcSubLedger(string fromDate, string toDate, string strLocId, string strSecId, string condiString, string orderSting, string datePrdId)
		{
			return getMultiAcSubLedger(fromDate, toDate, strLocId, strSecId, condiString, orderSting, datePrdId, _loginModel.LocModel.yearStartDt);
		}

		/// <summary>
		/// Statement for several sub-accounts at once. TOTOPBAL lists each matching Type 3
		/// sub-account with its opening balance at fromDate. TOTDRCR holds the voucher lines in the
		/// period. The left join keeps sub-accounts with no lines as a single row with null
		/// transaction columns.
		/// </summary>
		public DataSet getMultiAcSubLedger(string fromDate, string toDate, string strLocId, string strSecId, string condiString, string orderSting, string datePrdId, string strYrStartDt)
		{
			DataBase myDataBase = new DataBase(_loginModel);
			// condiString is written against voucher columns, and these replacements adapt a copy
			// of it to AcSubAll. Order matters: acmastid is renamed before acsubid becomes
			// acmastid. So voucher.acmastid='H' and voucher.acsubid='S' becomes
			// acsuball.acparentid='H' and acsuball.acmastid='S'. Replace is case-sensitive, so
			// only lower-case names are rewritten.
			string strCondiString = condiString;
			strCondiString = strCondiString.Replace("voucher","acsuball");
			strCondiString = strCondiString.Replace("acmastid","acparentid");
			strCondiString = strCondiString.Replace("acheadid","acparentid");
			strCondiString = strCondiString.Replace("acsubid","acmastid");

			string strNoLock = Settings.dbNoLockString;
			// SubAcOpBal receives the location and section exactly as passed, including #ALL; the
			// period filters below drop #ALL themselves.
			string strOpSQL ="(SELECT AcMastId,AcParentId, Account,ShortAc, Salute, Name, Prelation ," 
				+ " Pname, DoorNo, Add1, Add2, Add3, Post, PinCode ,MobileNo, " 
				+ " ISNULL(" + Settings.dbFuncPfix + "SubAcOpBal(AcSubAll.AcmastId,AcSubAll.AcParentId,'" + escapeSql(fromDate) + "','"+ escapeSql(strYrStartDt) +"','"+ escapeSql(strLocId) +"','"+ escapeSql(strSecId) +"' ),0) AS OPBAL, " 
				+ " Pfix, Vcno, Sfix " 
				+ " FROM AcSubAll " + strNoLock + "  " 
				+ "  WHERE Type = 3 AND " + strCondiString +") AS TOTOPBAL";

			string strLocCond = "1=1";
			if(strLocId != "#ALL")
			{
				strLocCond = strLocCond + " AND Billmast.LocId = '" + escapeSql(strLocId) + "'";
			}
								
			if(strSecId != "#ALL")
			{
				strLocCond = strLocCond + " AND Billmast.SecId = '" + escapeSql(strSecId) + "'";
			}
						

			string strDtCond = "1=1";
			if(datePrdId == "2")
			{
				strDtCond = "Billmast.dt >= '"+ escapeSql(fromDate)  +"' AND Billmast.dt <= '"+ escapeSql(toDate) +"'";
			}
			else
			{
				strDtCond = "Billmast.dt <= '"+ escapeSql(toDate) +"'";
			}

			// The original condiString, not the rewritten copy, filters the voucher lines here.
			string strDrCrSQL = "(SELECT Billmast.BillNo,Billmast.RefNo,Billmast.Dt,Billmast.BillMastId, Billmast.MId,Billmast.TNO, " 
			+ " Voucher.AcmastId,Voucher.AcSubId,ISNULL(voucher.Dr,0) AS Dr, ISNULL(voucher.Cr,0) AS Cr, " 
			+ " ISNULL(Voucher.Remark,'') AS Remark,ISNULL(Voucher.CqLeafNo,'') AS CqLeafNo, ISNULL(DescACMast.Account,'') as DescAccount,"
			+ " ISNULL(DescAccount.Pfix,'') As DescAcHeadPfix, ISNULL(DescAcSub.account,'') as DescAcsubno,ISNULL(DescAcSub.ShortAc,'') as DescShortAc, " 
			+ " VoucherBillType.Pfix as VcPfix,VoucherBillType.Name AS VcName,Narration.Narration,Nomast.Abrv "
			+ " FROM Billmast " + strNoLock + " "
			+ " INNER JOIN voucher " + strNoLock + " ON Billmast.BillmastId = voucher.BillMastId AND Voucher.R = 0 " 
			+ " LEFT JOIN Narration "+ strNoLock + " ON Billmast.BillmastId = Narration.BillmastId AND Narration.R = 0 "
			+ " LEFT JOIN DescACMast " + strNoLock + " ON voucher.DescAcMastId = DescACMast.acmastid AND DescACMast.R = 0 "
			+ " LEFT JOIN AcSub AS DescAcSub " + strNoLock + " ON Voucher.DescAcSubId = DescAcSub.AcmastId AND DescAcSub.R = 0 "
			+ " LEFT JOIN Account AS DescAccount " + strNoLock + " ON DescAcSub.Acparentid = DescAccount.AcmastId AND DescAccount.R = 0 "
			+ " INNER JOIN VoucherBillType " + strNoLock + " ON Billmast.VcTypeSubId = VoucherBillType.VoucherbilltypeId AND VoucherBillType.R = 0 " 
			+ " LEFT JOIN BillAdd " + strNoLock + " ON Billmast.BillmastId = BillAdd.BillmastId AND BillAdd.R = 0 " 
			+ " INNER JOIN Nomast " + strNoLock + " ON Billmast.NomastId = Nomast.NomastId AND Nomast.R = 0 "
			+ " WHERE Billmast.R = 0 AND Billmast.T = 0 AND " + strDtCond + " "
			+ " AND " + strLocCond + " AND " + condiString + ") AS TOTDRCR";

			// A line matches a sub-account by both head (TOTDRCR.AcmastId against AcParentId) and
			// sub id. Lines posted to the same sub id under a different head therefore stay
			// unmatched.
			string strSQL = "SELECT TOTOPBAL.*,  TOTDRCR.* FROM " + strOpSQL + " LEFT OUTER JOIN " + strDrCrSQL 
				+ " ON TOTOPBAL.AcParentId = TOTDRCR.AcmastId AND TOTOPBAL.Acmastid = TOTDRCR.AcSubId " 
				+ " ORDER BY TOTOPBAL.Pfix,TOTOPBAL.Vcno,TOTOPBAL.Sfix,TOTDRCR.AcSubId,TOTDRCR.Dt,TOTDRCR.TNO";

			DataSet myDataSet;

			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strSQL);
			}

			return myDataSet;
		}

        /// <summary>
        /// Forwards with the login location's year start date.
        /// </summary>
        public decimal getAcSubOpbal(string strAcmastId, string strAcParentId, string strOpDate, string strLocId, string strSecId)
        {
            return this.getAcSubOpbal(strAcmastId, strAcParentId, strOpDate, strLocId, strSecId, _loginModel.LocModel.yearStartDt);
        }

		/// <summary>
		/// Evaluates SubAcOpBal once, through the AcSub row for the id. No such row gives a null
		/// scalar and a result of 0, and ISNULL turns a NULL balance into 0.
		/// </summary>
		public decimal getAcSubOpbal(string strAcmastId, string strAcParentId, string strOpDate, string strLocId, string strSecId, string strYrStartDt)
		{
			DataBase myDataBase = new DataBase(_loginModel);
			string strOpBalSQL = "SELECT ISNULL(" + Settings.dbFuncPfix + "SubAcOpBal('" + escapeSql(strAcmastId) + "','" + escapeSql(strAcParentId) + "','" 
				+ escapeSql(strOpDate) + "','"+ escapeSql(strYrStartDt) +"','" + escapeSql(strLocId) + "','" + escapeSql(strSecId) + "'),0) AS OPBAL "
				+ " FROM AcSub " + Settings.dbNoLockString + " WHERE AcSub.ACMASTID ='" + escapeSql(strAcmastId) + "'";

			object obj;
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				obj = myDataBase.ExecuteScalar(myConnection, CommandType.Text, strOpBalSQL);
			}
			// The scalar text is parsed with decimal.Parse, so the function must return a plain
			// number.
			return obj == null ? decimal.Zero : decimal.Parse(obj.ToString());
		}

		/// <summary>
		/// Forwards with the login location's year start date.
		/// </summary>
		public decimal getAcSubClbal(string strAcmastId, string strAcParentId, string strClDate, string strLocId, string strSecId)
		{
			return getAcSubClbal(strAcmastId, strAcParentId, strClDate, strLocId, strSecId, _loginModel.LocModel.yearStartDt);
		}

		/// <summary>
		/// Forwards with no connection, so one is opened here.
		/// </summary>
		public decimal getAcSubClbal(string strAcmastId, string strAcParentId, string strClDate, string strLocId, string strSecId, string strYrstartDt)
		{
			return this.getAcSubClbal(strAcmastId, strAcParentId, strClDate, strLocId, strSecId, strYrstartDt, null);
		}
		/// <summary>
		/// Closing-balance counterpart using SubAcClBal. A supplied connection is used and left
		/// open.
		/// </summary>
		public decimal getAcSubClbal(string strAcmastId, string strAcParentId, string strClDate, string strLocId, string strSecId, string strYrstartDt, IDbConnection myConnection)
		{
			DataBase myDataBase = new DataBase(_loginModel);
			string strClosBalSQL = "SELECT ISNULL(" + Settings.dbFuncPfix + "SubAcClBal('" + escapeSql(strAcmastId) + "','" + escapeSql(strAcParentId) + "','" 
				+ escapeSql(strClDate) + "','"+ escapeSql(strYrstartDt) +"','" + escapeSql(strLocId) + "','" + escapeSql(strSecId) + "'),0) AS CLBAL "
				+ " FROM AcSub " + Settings.dbNoLockString + " WHERE AcSub.ACMASTID ='" + escapeSql(strAcmastId) + "'";
			object obj;
			if (myConnection == null)
			{
				using(IDbConnection myConn = myDataBase.GetConnection())
				{
					obj = myDataBase.ExecuteScalar(myConn, CommandType.Text, strClosBalSQL);
				}
			}
			else
			{
				obj = myDataBase.ExecuteScalar(myConnection, CommandType.Text, strClosBalSQL);
			}
			return obj == null ? decimal.Zero : decimal.Parse(obj.ToString());
		}
		#endregion

		#region getAcSubClbalByCondi
		/// <summary>
		/// Forwards with the login location's year start date.
		/// </summary>
		public DataSet getAcSubClbalByCondi(string filterstring, string date)
		{
			return getAcSubClbalByCondi(filterstring, date, _loginModel.LocModel.yearStartDt);           
		}
		
		/// <summary>
		/// Returns one Bal row for each AcSub row that passes filterstring, computed up to date
		/// across every location and section.
		/// </summary>
		public DataSet getAcSubClbalByCondi(string filterstring, string date , string strYrStartDt)
		{
			DataBase myDataBase = new DataBase(_loginModel);
            string strOpBalSQL = "select  ISNULL(" + Settings.dbFuncPfix + "SubAcClBal(AcSub.AcmastId,Acsub.AcParentId,'" + escapeSql(date) + "','" + escapeSql(strYrStartDt) + "','#ALL','#ALL'),0) AS Bal "
				+ " FROM AcSub Where " + filterstring;
			DataSet myDataSet;
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strOpBalSQL);
			}
			return myDataSet;
		}
		#endregion

		#region getSubAcTransaction
		/// <summary>
		/// Lists voucher lines of one head account between two dates, from bills and lines with R =
		/// 0 and bills with T = 0. paraAcmastId must match both Voucher.AcmastId and
		/// Voucher.AcHeadid. The inner join to AcSub drops lines whose sub id has no AcSub row.
		/// </summary>
		public DataSet getSubAcTransaction(string paraAcmastId, string paraAcSubId, string fromDate, string toDate,string extraFilterString )				
		{
			string strSQL = "SELECT BillMast.Tno,Voucher.AcmastId,Voucher.AcHeadId,Voucher.AcsubId, " 
				+ " Voucher.Dt, Voucher.Dr,Voucher.Cr FROM BillMast " + Settings.dbNoLockString + " " 
				+ " INNER JOIN voucher " + Settings.dbNoLockString + " " 
				+ " ON Billmast.BillMastId = Voucher.BillmastId INNER JOIN  AcSub " + Settings.dbNoLockString + " "
				+ "ON Voucher.AcSubId = AcSub.AcmastId "
				+ " WHERE Billmast.R = 0  AND Billmast.T = 0 AND Voucher.R = 0  AND Voucher.AcmastId ='"+ escapeSql(paraAcmastId) +"' "
				+ "AND Voucher.AcHeadid ='"+ escapeSql(paraAcmastId) +"' AND Voucher.Dt >='"+ escapeSql(fromDate) +"' "
				+ " AND Voucher.Dt <='"+ escapeSql(toDate) +"'";

			// A null paraAcSubId lists every sub-account under the head; a null extraFilterString
			// adds nothing, and any other value is appended raw.
			if(paraAcSubId != null)
			{
				strSQL = strSQL + " AND Voucher.AcSubId ='"+ escapeSql(paraAcSubId) +"'";
			}
			if(extraFilterString != null)
			{
				strSQL = strSQL + " AND " + extraFilterString ;

			}
			strSQL = strSQL + " ORDER BY Voucher.AcmastId,Billmast.Dt,Billmast.TNo ";

			DataSet myDataSet;
			DataBase myDataBase = new DataBase(_loginModel);
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strSQL);
			}
			return myDataSet;
		}
		#endregion

		#region getSubAcDayWiseTransaction
		/// <summary>
		/// Daily totals per sub-account. This query also requires Voucher.T = 0 and groups by
		/// account, head, sub-account and bill date. A sub-account with Cr 200 and Cr 300 on one
		/// day gets a single row with Cr 500.
		/// </summary>
		public DataSet getSubAcDayWiseTransaction(string paraAcmastId, string paraAcSubId, string fromDate, string toDate,string extraFilterString)
		{
			string strSQL ="SELECT Billmast.Dt,Voucher.AcmastId,Voucher.AcsubId, " 
				+ "SUM(Voucher.Dr) AS Dr,SUM(Voucher.Cr) As Cr FROM Billmast " 
				+ "" + Settings.dbNoLockString + " INNER JOIN Voucher " + Settings.dbNoLockString + " "
				+ "ON Billmast.BillmastId = Voucher.BillMastId " 
				+ " INNER JOIN  AcSub " + Settings.dbNoLockString + " ON Voucher.AcSubId = AcSub.AcmastId "
				+ " WHERE Billmast.R = 0 "
				+ " AND Billmast.T = 0 AND Voucher.R = 0 AND Voucher.T = 0 AND  Voucher.AcmastId ='"+ escapeSql(paraAcmastId) +"' " 
				+ " AND Voucher.AcHeadId ='"+ escapeSql(paraAcmastId) +"' AND Voucher.Dt >='"+ escapeSql(fromDate) +"' AND Voucher.Dt <='"+ escapeSql(toDate) +"'";
			
			if(paraAcSubId != null)
			{
				strSQL = strSQL + " AND Voucher.AcSubId ='"+ escapeSql(paraAcSubId) +"'";
			}
			if(extraFilterString != null)
			{
				strSQL = strSQL + " AND " + extraFilterString ;

			}
			strSQL = strSQL + " GROUP BY Voucher.AcmastId,Voucher.AcHeadId,Voucher.AcsubId,Billmast.Dt "
				+ " ORDER BY Billmast.Dt";

			DataSet myDataSet;
			DataBase myDataBase = new DataBase(_loginModel);
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strSQL);
			}
			return myDataSet;
		}
		#endregion

		#region getSubAcMonthWiseTransaction
		/// <summary>
		/// Monthly totals read straight from voucher, keyed by YR and MN. A null bound is skipped,
		/// so with both dates null the whole history is summed.
		/// </summary>
		public DataSet getSubAcMonthWiseTransaction(string paraAcmastId, string paraAcSubId, string fromDate, string toDate)
		{
			string strSQL = "SELECT Voucher.AcmastId,Voucher.AcHeadId,Voucher.AcsubId, YEAR(Voucher.DT) AS YR , "
				+ " MONTH(Voucher.DT) AS MN, "
				+ " SUM(Voucher.Dr) AS DR,SUM(Voucher.Cr) AS CR FROM voucher " + Settings.dbNoLockString + "  "
				+ " WHERE Voucher.R = 0 AND Voucher.T = 0 AND  Voucher.AcmastId ='" + escapeSql(paraAcmastId) +  "' "
				+ " AND Voucher.AcHeadId ='"+ escapeSql(paraAcmastId) +"'" ;

			if(fromDate != null)
			{
				strSQL = strSQL + " AND Voucher.Dt >='"+ escapeSql(fromDate) +"'";
			}

			if(toDate != null)
			{
				strSQL = strSQL + " AND Voucher.Dt <='"+ escapeSql(toDate) +"'";
			}
			
			if(paraAcSubId != null)
			{
				strSQL = strSQL + " AND Voucher.AcSubId ='"+ escapeSql(paraAcSubId) +"'";
			}

			strSQL = strSQL + " GROUP BY Voucher.AcmastId,Voucher.AcHeadId,Voucher.AcsubId,YEAR(DT) , "
				+ " MONTH(DT)  ORDER BY Voucher.AcmastId,Voucher.AcHeadId,Voucher.AcsubId,YEAR(DT),MONTH(DT)";

			DataSet myDataSet;
			DataBase myDataBase = new DataBase(_loginModel);
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strSQL);
			}

			return myDataSet;
		}
		#endregion

		#region getSubAcRandDWithOpBal
		/// <summary>
		/// Forwards with the login location's year start date.
		/// </summary>
		public DataSet getSubAcRandDWithOpBal(string mastViewName, string strAcParentIDINLIST, string strFromDt, 
			string strToDt, string strLocID, string strSecID , string strCondiString, string strOrderString)
		{
            return this.getSubAcRandDWithOpBal(mastViewName, strAcParentIDINLIST, strFromDt, strToDt, strLocID, strSecID, strCondiString, strOrderString, _loginModel.LocModel.yearStartDt);
		}
		/// <summary>
		/// Per sub-account summary from a chosen view: opening balance at strFromDt, Dr and Cr
		/// within the period, and the AcSubK text. Only accounts with a non-zero figure in any of
		/// the three are kept. The SQL is written against ACSUBALL, and every occurrence is renamed
		/// to mastViewName at the end.
		/// </summary>
		public DataSet getSubAcRandDWithOpBal(string mastViewName, string strAcParentIDINLIST, string strFromDt, string strToDt, string strLocID, string strSecID , string strCondiString, string strOrderString, string strYrStartDt)
		{
			mastViewName = mastViewName.ToUpper();
			if(strOrderString == null || strOrderString == string.Empty || strOrderString == "" || strOrderString == "1=1")
			{
				strOrderString = "ACSUBALL.PrintOrder,ACSUBALL.Pfix,ACSUBALL.Vcno,ACSUBALL.Sfix";
			}

			// An empty condition becomes 1=1, so the text after AND stays valid.
			if(strCondiString == null || strCondiString == string.Empty || strCondiString == "")
			{
				strCondiString = "1=1";
			}

			string strNoLock = Settings.dbNoLockString;
			// Both filters start on ACSUBALL columns and fall back to 1=1 when the id is null,
			// empty or #ALL.
			string strOpCond = "ACSUBALL.LOCID = '"+  escapeSql(strLocID) +"'";

			string strSubOpCond = "ACSUBALL.SECID ='" + escapeSql(strSecID) + "'";

			if(strLocID == null || strLocID == string.Empty || strLocID == "#ALL")
			{
				strOpCond = "1=1";
			}

			if(strSecID == null || strSecID == string.Empty || strSecID == "#ALL")
			{
				strSubOpCond = "1=1";
			}

			// strAcParentIDINLIST is inserted raw inside IN(...), so it must already be a quoted,
			// comma-separated list such as 'H1','H2'. The inner join on this subquery restricts
			// the result to those parents and strCondiString.
			string strOpBal = "(SELECT AcSubAll.AcmastId, ISNULL("+ Settings.dbFuncPfix +"SubAcOpBal(AcSubAll.AcmastId,AcSubAll.AcParentId,'" + escapeSql(strFromDt) + "','" + escapeSql(strYrStartDt) + "','" + escapeSql(strLocID) + "','" + escapeSql(strSecID) + "'),0) AS OPBAL " 
                + " FROM AcSubAll   " + strNoLock + "  "
				+ " WHERE AcSubAll.AcParentID IN(" + strAcParentIDINLIST + ") AND " + strCondiString + ") AS SUBOPBAL";

			// Renamed to ACSUBSUM before the period subquery uses them, because that subquery
			// reads AcSubSum and not the master view.
			strOpCond = strOpCond.Replace("ACSUBALL","ACSUBSUM");
			strSubOpCond = strSubOpCond.Replace("ACSUBALL","ACSUBSUM");

			string strRandD = "(SELECT AcSubId, SUM(Dr) AS Dr, SUM(Cr) AS Cr FROM AcSubSum " 
				+ " " + strNoLock + "  " 
				+ " WHERE AcMastId IN(" + strAcParentIDINLIST + ") AND AcHeadId IN(" + strAcParentIDINLIST + ") AND " + strOpCond + " AND " + strSubOpCond + " AND DT >='" + escapeSql(strFromDt) +"' " 
				+ " AND DT <=' "+ escapeSql(strToDt) +"' GROUP BY AcSubId) AS SUBRANDD ";

			string strSQL = "SELECT AcSubALL.*,SUBOPBAL.OPBAL,ISNULL(SUBRANDD.DR,0) AS DR,ISNULL(SUBRANDD.CR,0) AS CR, " 
				+ " AcSubK.SaluteK, AcSubK.NameK, AcSubK.PNameK, AcSubK.Add1K, AcSubK.Add2K, " 
				+ " AcSubK.Add3K, AcSubK.PostK " 
				+ " FROM AcSubAll " + strNoLock + "  "
				+ " INNER JOIN " + strOpBal + " ON AcSubAll.AcmastId = SUBOPBAL.AcmastId "
				+ " LEFT OUTER JOIN " + strRandD + " ON AcSubAll.Acmastid = SUBRANDD.AcSubId "
				+ " LEFT OUTER JOIN AcSubK " + strNoLock + " "
				+ " ON AcSubAll.AcMastId = AcSubK.AcMastId "
				+ " AND AcSubK.Lang ='"+ Settings.generalSetting.lang.Trim() +"' "
				+ " AND (AcSubK.PartyLang IS NULL OR AcSubK.PartyLang ='"+ Settings.generalSetting.lang.Trim() + "') " 
				+ " WHERE (SUBOPBAL.OPBAL <> 0 OR ISNULL(SUBRANDD.DR,0) <> 0 OR ISNULL(SUBRANDD.CR,0) <> 0) " 
				+ " ORDER BY " + strOrderString;
			// Uppercasing first lets the ACSUBALL replacement catch every spelling, including any
			// in the caller's order string. It also uppercases literal values such as ids, dates
			// and the language code.
			strSQL = strSQL.ToUpper();
			strSQL = strSQL.Replace("ACSUBALL",mastViewName);

			DataSet myDataSet;
			DataBase myDataBase = new DataBase(_loginModel);
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strSQL);
			}
			return myDataSet;
		}

		/// <summary>
		/// Returns period movement only. The inner join to the Dr/Cr subquery keeps just
		/// sub-accounts with AcSubSum rows in range, and the WHERE drops those whose sums are both
		/// zero.
		/// </summary>
		public DataSet getSubAcRandD(string mastViewName, string strAcParentIDINLIST, string strFromDt, 
			string strToDt, string strLocID, string strSecID , string strCondiString, string strOrderString)
		{
			mastViewName = mastViewName.ToUpper();
			if(strOrderString == null || strOrderString == string.Empty || strOrderString == "" || strOrderString == "1=1")
			{
				strOrderString = "ACSUBALL.PrintOrder,ACSUBALL.Pfix,ACSUBALL.Vcno,ACSUBALL.Sfix";
			}

			string strNoLock = Settings.dbNoLockString;
			string strOpCond = "ACSUBALL.LOCID = '"+  escapeSql(strLocID) +"'";
			string strSubOpCond = "ACSUBALL.SECID ='" + escapeSql(strSecID) + "'";

			if(strLocID == null || strLocID == string.Empty || strLocID == "#ALL")
			{
				strOpCond = "1=1";
			}

			if(strSecID == null || strSecID == string.Empty || strSecID == "#ALL")
			{
				strSubOpCond = "1=1";
			}

			strOpCond = strOpCond.Replace("ACSUBALL","ACSUBSUM");
			strSubOpCond = strSubOpCond.Replace("ACSUBALL","ACSUBSUM");

			string strRandD = "(SELECT AcSubId, SUM(Dr) AS Dr, SUM(Cr) AS Cr FROM AcSubSum " 
				+ " " + strNoLock + "  " 
				+ " WHERE AcMastId IN(" + strAcParentIDINLIST + ") AND AcHeadId IN(" + strAcParentIDINLIST + ") AND " + strOpCond + " AND " + strSubOpCond + " AND DT >='" + escapeSql(strFromDt) +"' " 
				+ " AND DT <=' "+ escapeSql(strToDt) +"' GROUP BY AcSubId) AS SUBRANDD ";

			string strSQL = "SELECT AcSubALL.*,ISNULL(SUBRANDD.DR,0) AS DR,ISNULL(SUBRANDD.CR,0) AS CR, " 
				+ " AcSubK.SaluteK, AcSubK.NameK, AcSubK.PNameK, AcSubK.Add1K, AcSubK.Add2K, " 
				+ " AcSubK.Add3K, AcSubK.PostK " 
				+ " FROM AcSubAll " + strNoLock + "  "
				+ " INNER JOIN " + strRandD + " ON AcSubAll.Acmastid = SUBRANDD.AcSubId "
				+ " LEFT OUTER JOIN AcSubK " + strNoLock + " "
				+ " ON AcSubAll.AcMastId = AcSubK.AcMastId "
				+ " AND AcSubK.Lang ='"+ Settings.generalSetting.lang.Trim() +"' "
				+ " AND (AcSubK.PartyLang IS NULL OR AcSubK.PartyLang ='"+ Settings.generalSetting.lang.Trim() + "') " 
				+ " WHERE (ISNULL(SUBRANDD.DR,0) <> 0 OR ISNULL(SUBRANDD.CR,0) <> 0) " 
				+ " ORDER BY " + strOrderString;
			strSQL = strSQL.ToUpper();
			strSQL = strSQL.Replace("ACSUBALL",mastViewName);

			DataSet myDataSet;
			DataBase myDataBase = new DataBase(_loginModel);
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strSQL);
			}
			return myDataSet;
		}

        /// <summary>
        /// Here the opening balance is summed from AcSubSum.bal for dates before strFromDt, instead
        /// of calling SubAcOpBal. Both balance subqueries are left-joined, and the outer WHERE
        /// limits rows to ACPARENTID in the list. strLocID goes raw into IN('...'), so several
        /// locations can be passed as L1','L2.
        /// </summary>
        public DataSet getSubAcRandDWithOpBalnew(string mastViewName, string strAcParentIDINLIST, string strFromDt, string strToDt, string strLocID, string strSecID, string strOrderString, string strYrStartDt)
        {
            mastViewName = mastViewName.ToUpper();
            if (strOrderString == null || strOrderString == string.Empty || strOrderString == "" || strOrderString == "1=1")
            {
                strOrderString = "ACSUBALL.PrintOrder,ACSUBALL.Pfix,ACSUBALL.Vcno,ACSUBALL.Sfix";
            }

            string strNoLock = Settings.dbNoLockString;
            string strOpCond = "ACSUBALL.LOCID  IN ('" + strLocID + "')";

            string strSubOpCond = "ACSUBALL.SECID ='" + escapeSql(strSecID) + "'";

            if (strLocID == null || strLocID == string.Empty || strLocID == "#ALL")
            {
                strOpCond = "1=1";
            }

            if (strSecID == null || strSecID == string.Empty || strSecID == "#ALL")
            {
                strSubOpCond = "1=1";
            }

            strOpCond = strOpCond.Replace("ACSUBALL", "ACSUBSUM");
            strSubOpCond = strSubOpCond.Replace("ACSUBALL", "ACSUBSUM");

            // Unlike the Dr/Cr subquery, this one matches only AcmastId, not AcHeadId, against the
            // parent list.
            string strOpBal = "(SELECT AcSubSum.AcSubId, SUM(AcSubSum.bal) As OpBal FROM AcSubSum " + Settings.dbNoLockString + " " 
                + " WHERE " + strOpCond + " AND " + strSubOpCond + " AND AcSubSum.AcmastId IN(" + strAcParentIDINLIST + ") AND AcSubSum.Dt <'" + escapeSql(strFromDt) + "' " 
                + " GROUP BY AcSubSum.AcSubId) AS SUBOPBAL";
            
            string strRandD = "(SELECT AcSubId, SUM(Dr) AS Dr, SUM(Cr) AS Cr FROM AcSubSum " 
                + " " + strNoLock + "  "
                + " WHERE AcMastId IN(" + strAcParentIDINLIST + ") AND AcHeadId IN(" + strAcParentIDINLIST + ") AND " + strOpCond + " AND " + strSubOpCond + " AND DT >='" + escapeSql(strFromDt) + "' "
                + " AND DT <=' " + escapeSql(strToDt) + "' GROUP BY AcSubId) AS SUBRANDD ";

            string strSQL = "SELECT AcSubALL.*,ISNULL(SUBOPBAL.OPBAL,0) AS OPBAL,ISNULL(SUBRANDD.DR,0) AS DR,ISNULL(SUBRANDD.CR,0) AS CR, "
                + " AcSubK.SaluteK, AcSubK.NameK, AcSubK.PNameK, AcSubK.Add1K, AcSubK.Add2K, "
                + " AcSubK.Add3K, AcSubK.PostK "
                + " FROM AcSubAll " + strNoLock + "  "
                + " LEFT OUTER JOIN " + strOpBal + " ON AcSubAll.AcmastId = SUBOPBAL.AcSubId "
                + " LEFT OUTER JOIN " + strRandD + " ON AcSubAll.Acmastid = SUBRANDD.AcSubId "
                + " LEFT OUTER JOIN AcSubK " + strNoLock + " "
                + " ON AcSubAll.AcMastId = AcSubK.AcMastId "
                + " AND AcSubK.Lang ='" + Settings.generalSetting.lang.Trim() + "' "
                + " AND (AcSubK.PartyLang IS NULL OR AcSubK.PartyLang ='" + Settings.generalSetting.lang.Trim() + "') "
                + " WHERE ACSUBALL.ACPARENTID IN(" + strAcParentIDINLIST + ") AND (SUBOPBAL.OPBAL <> 0 OR ISNULL(SUBRANDD.DR,0) <> 0 OR ISNULL(SUBRANDD.CR,0) <> 0) "
                + " ORDER BY " + strOrderString;
            // Same uppercase-then-rename step as getSubAcRandDWithOpBal, so the order string can
            // name ACSUBALL columns.
            strSQL = strSQL.ToUpper();
            strSQL = strSQL.Replace("ACSUBALL", mastViewName);

            DataSet myDataSet;
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strSQL);
            }
            return myDataSet;
        }
		#endregion

		#region get LastTranDate
		/// <summary>
		/// Finds the latest debit date, up to asonDate, for one head and sub pair: TOP 1 with ORDER
		/// BY DT DESC. asonDate goes through Utility.CleanDate first; a null or empty value
		/// searches all dates.
		/// </summary>
		public string getLastDrTranDate(string acmastId, string acHeadId, string acSubId, string asonDate)
		{
			string condiString = "1=1";
			if(!string.IsNullOrEmpty(asonDate))
			{
				condiString =  "Voucher.Dt <='"+ escapeSql(Utility.CleanDate(asonDate)) +"'";
			}

            string strSQL = "SELECT  TOP 1 Dt FROM  voucher " + Settings.dbNoLockString + " WHERE R = 0 AND T = 0 AND AcmastId ='" + escapeSql(acmastId) + "' "
				+ " AND AcHeadId ='"+ escapeSql(acHeadId) +"' AND AcSubId ='"+ escapeSql(acSubId) +"' AND Dr > 0  AND "+ condiString +" ORDER BY DT DESC";


			object obj;
			DataBase my = new DataBase(_loginModel);
			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strSQL);
			}

			return obj == null ? string.Empty : obj.ToString();
		}

		/// <summary>
		/// Finds the earliest credit date via MIN. Either bound may be empty; with only todate set,
		/// the condition reads 1=1 AND .... MIN over no rows still returns one NULL row, which
		/// becomes an empty string.
		/// </summary>
		public string getFirstCrTranDate(string acmastId, string acHeadId, string acSubId, string fromDate, string todate)
		{
			string condiString = "1=1";
			if(!string.IsNullOrEmpty(fromDate))
			{
				condiString =  "Voucher.Dt >='"+ escapeSql(Utility.CleanDate(fromDate)) +"'";
			}

			if(!string.IsNullOrEmpty(todate))
			{
				condiString =  condiString + " AND Voucher.Dt <='"+ escapeSql(Utility.CleanDate(todate)) +"'";
			}

            string strSQL = "SELECT  MIN(DT) AS Dt FROM  voucher " + Settings.dbNoLockString + " WHERE R = 0 AND T = 0 AND AcmastId ='" + escapeSql(acmastId) + "' "
				+ " AND AcHeadId ='"+ escapeSql(acHeadId) +"' AND AcSubId ='"+ escapeSql(acSubId) +"' AND Cr > 0  AND "+ condiString ;

			object obj;
			DataBase my = new DataBase(_loginModel);
			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strSQL);
			}

			return obj == null ? string.Empty : obj.ToString();
		}
		#endregion

		#region getTotDr
		/// <summary>
		/// Sums Dr from AcSubSum for the head and sub; no rows gives NULL, which is returned as 0.
		/// A null toDate removes the upper bound.
		/// </summary>
		public decimal getTotDr(string acmastID, string acSubID, string toDate)
		{

            string strSQL = "SELECT SUM(Dr) AS TOTDR FROM AcSubSum " + Settings.dbNoLockString + " WHERE AcMastId ='" + escapeSql(acmastID) + "' AND AcSubId ='" + escapeSql(acSubID) + "'";
				
			if(toDate != null)
			{
				strSQL = strSQL + " AND DT <='" + escapeSql(toDate) +"'";
			}
			
			object obj;
			DataBase my = new DataBase(_loginModel);
			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strSQL);
			}

			return obj == null || obj == System.DBNull.Value ? decimal.Zero : decimal.Parse(obj.ToString());
		}
		#endregion

		#region getTotCr
		/// <summary>
		/// Sums credits the same way, with optional lower and upper date bounds, each skipped when
		/// null.
		/// </summary>
		public decimal getTotCr(string acmastID, string acSubID, string fdate, string toDate)
		{
            string strSQL = "SELECT SUM(Cr) AS TOTCR FROM AcSubSum " + Settings.dbNoLockString + " WHERE AcMastId ='" + escapeSql(acmastID) + "' AND AcSubId ='" + escapeSql(acSubID) + "'";
				
			if(fdate != null)
			{
				strSQL = strSQL + " AND DT >='" + escapeSql(fdate) +"'";
			}

			if(toDate != null)
			{
				strSQL = strSQL + " AND DT <='" + escapeSql(toDate) +"'";
			}

			object obj;
			DataBase my = new DataBase(_loginModel);
			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strSQL);
			}

			return obj == null || obj == System.DBNull.Value ? decimal.Zero : decimal.Parse(obj.ToString());
		}
		#endregion

		#region getTotCrBonus
		/// <summary>
		/// Counts credits only from bills whose billextra row has reportid '#VT23'; the inner join
		/// leaves out all other bills. The sum is read from voucher, not AcSubSum, and the date
		/// bounds apply to voucher.DT.
		/// </summary>
		public decimal getTotCrChitBonus(string acmastID, string acSubID, string fdate, string toDate)
		{
            string strSQL = "SELECT SUM(Cr) AS TOTCR FROM voucher  " + Settings.dbNoLockString + " inner join billextra  " 
                + Settings.dbNoLockString + " on  voucher.billmastid = billextra.billmastid "
                + " and billextra.reportid = '#VT23' WHERE voucher.AcMastId ='" + escapeSql(acmastID) + "' "
                + " AND voucher. AcSubId ='" + escapeSql(acSubID) + "' and billextra.reportid = '#VT23'";
				
			if(fdate != null)
			{
                strSQL = strSQL + " AND voucher.DT >='" + escapeSql(fdate) + "'";
			}

			if(toDate != null)
			{
                strSQL = strSQL + " AND voucher.DT <='" + escapeSql(toDate) + "'";
			}

			object obj;
			DataBase my = new DataBase(_loginModel);
			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strSQL);
			}

			return obj == null || obj == System.DBNull.Value ? decimal.Zero : decimal.Parse(obj.ToString());
		}
		#endregion

		#region getTotCashCrOfParty
		/// <summary>
		/// Forwards with neither connection nor transaction, so one is opened here.
		/// </summary>
		public decimal getTotCashCrOfParty(string partymastid, string filterString)
		{
			return this.getTotCashCrOfParty(partymastid, filterString, null, null);
		}

		/// <summary>
		/// Sums credits of VcTypeId '#1' across every account row whose AcMast.PartyMastId is the
		/// party. A transaction takes precedence over a connection when both are given.
		/// filterString follows AND and must be a condition, such as 1=1 when nothing else is
		/// needed.
		/// </summary>
		public decimal getTotCashCrOfParty(string partymastid, string filterString, IDbConnection myconnection, IDbTransaction mytran)
		{
            string strSQL = "SELECT SUM(voucher.Cr) AS Cr FROM AcMast INNER JOIN  voucher "
				+ " ON AcMast.AcMastId = voucher.AcSubId  where voucher.R = 0 AND acmast.PartyMastId ='"+ escapeSql(partymastid) +"' "
				+ " AND Voucher.VcTypeId ='#1' AND "+ filterString;


			object obj;
			DataBase my = new DataBase(_loginModel);
			if(myconnection ==null && mytran == null)
			{
				using (IDbConnection myConnection = my.GetConnection())
				{
					obj = my.ExecuteScalar(myConnection, CommandType.Text, strSQL);
				}
			}
			else
			{
				if(mytran != null)
				{
					obj = my.ExecuteScalar(mytran, CommandType.Text, strSQL);
				}
				else
				{
					obj = my.ExecuteScalar(myconnection, CommandType.Text, strSQL);
				}
			}

			return obj == null || obj == System.DBNull.Value ? decimal.Zero : decimal.Parse(obj.ToString());
		}
		#endregion

		#region getTotBalance
		public DataSet getTotBalance(string filterCondiString, string date)
		{
			return getTotBalance(filterCondiString, date, _loginModel.LocModel.yearStartDt);           
		}
		
		/// <summary>
		/// Same query as getAcSubClbalByCondi: one Bal row per AcSub row passing the filter,
		/// computed up to date with #ALL location and section.
		/// </summary>
		public DataSet getTotBalance(string filterCondiString , string date , string strYrStartDt)
		{
            string strOpBalSQL = "select  ISNULL(" + Settings.dbFuncPfix + "SubAcClBal(AcSub.AcmastId,Acsub.AcParentId,'" + escapeSql(date) + "','" + escapeSql(strYrStartDt) + "','#ALL','#ALL'),0) AS Bal "
				+ " FROM AcSub Where " + filterCondiString;

			DataSet myDataSet;
			DataBase myDataBase = new DataBase(_loginModel);
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strOpBalSQL);
			}
			return myDataSet;
		}
		#endregion
		#region isTranFound
		/// <summary>
		/// COUNT(*) always yields one row, so the cast reads a number. Any count above zero means
		/// the sub-account has voucher lines with R = 0.
		/// </summary>
		public bool isTranFound(string acSubId) 
		{
            string strsql = "SELECT COUNT(*) AS TotRec FROM voucher " + Settings.dbNoLockString + "WHERE R = 0 AND AcSubId ='" + escapeSql(acSubId) + "'";

			int tot;
			DataBase my = new DataBase(_loginModel);
			using (IDbConnection myConnection = my.GetConnection())
			{
				tot = (int)my.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}

			return tot == 0 ? false : true;
		}
		#endregion
	
		#region getSubAcLastCrOrDrDtAsBal 		
		/// <summary>
		/// Calls the scalar function subAcLastCrOrDrDtAsBal, with #ALL for location and section,
		/// without any FROM clause. The result is returned as text, empty when null.
		/// </summary>
		public string getSubAcLastCrOrDrDtAsBal(string acparentid, string acmastid, string dt, string yrStartDt )
		{

            string strsql = "SELECT " + Settings.dbFuncPfix + "subAcLastCrOrDrDtAsBal('"+ escapeSql(acparentid) +"','"+ escapeSql(acmastid) +"','"+ escapeSql(dt) +"','"+ escapeSql(yrStartDt) +"','#ALL','#ALL') AS FDATE";

			DataBase my = new DataBase(_loginModel);
			object obj;
			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}

			return obj == null ? string.Empty : obj.ToString();	
		}
		#endregion

		#region Migration Utility
		#region getMigVoucherList
		/// <summary>
		/// Returns migration staging rows joined to ACCOUNT by AcmastId, so rows with an unknown
		/// head are left out. strFilterString is required, and rows are ordered by date.
		/// </summary>
		public DataSet getMigVoucherList(string strFilterString)
		{
            string strsql = "select Mig_AllVoucher.ID, Mig_AllVoucher.Dt,Mig_AllVoucher.VcTypeName,Mig_AllVoucher.Remarks,Mig_AllVoucher.Dr,Mig_AllVoucher.Cr, "
                + " Mig_AllVoucher.AcmastId,Mig_AllVoucher.AcHeadId,Mig_AllVoucher.AcSubId,Mig_AllVoucher.ElementId,Mig_AllVoucher.TrnNo, "
                + " Account.Account,Account.AccountK  from Mig_AllVoucher " + Settings.dbNoLockString + " INNER JOIN ACCOUNT " + Settings.dbNoLockString + " ON Mig_AllVoucher.ACMASTID = ACCOUNT.ACMASTID " 
                + " WHERE "+ strFilterString +" order by dt";   

			DataBase myDataBase = new DataBase(_loginModel);
			DataSet myDataSet;
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
			}
			return myDataSet;
		}
		
		/// <summary>
		/// Totals Dr and Cr per date, ElementId and TrnNo; ISNULL turns a group whose values are
		/// all NULL into 0.
		/// </summary>
		public DataSet getSummerisedMigIntTranList(string strFilterString)
		{
            string strsql = "select Mig_AllVoucher.Dt,Mig_AllVoucher.ELEMENTID,Mig_AllVoucher.TrnNo,ISNULL(SUM(Mig_AllVoucher.Dr),0) AS Dr, ISNULL(Sum(Mig_AllVoucher.Cr),0) As Cr "
                + " from Mig_AllVoucher " + Settings.dbNoLockString + " WHERE "+ strFilterString +" GROUP BY Mig_AllVoucher.DT,Mig_AllVoucher.ELEMENTID,Mig_AllVoucher.TrnNo order by dt";

            DataBase myDataBase = new DataBase(_loginModel);
            
            DataSet myDataSet;
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
            }
            return myDataSet;
		}

		/// <summary>
		/// Totals per sub-account, joined to Account by AcHeadId so each row carries the head's
		/// name as ACHEADNAME.
		/// </summary>
		public DataSet getMigSubAcVoucherListSummerised(string strFilterString)
		{
            string strsql = "select Mig_AllVoucher.AcSubId , ISNULL(SUM(Mig_AllVoucher.Dr),0) AS DR, ISNULL(SUM(Mig_AllVoucher.Cr),0) AS Cr,Mig_AllVoucher.Account, "
                + " Mig_AllVoucher.AcHeadId ,ACCOUNT.Account AS ACHEADNAME " 
                + " FROM Mig_AllVoucher " + Settings.dbNoLockString + " INNER JOIN Account ON Mig_AllVoucher.AcHeadId = Account.AcMastId " 
                + "  WHERE "+ strFilterString +" GROUP BY Mig_AllVoucher.AcSubId ,Mig_AllVoucher.Account,Mig_AllVoucher.AcHeadId,Account.Account";

			DataBase myDataBase = new DataBase(_loginModel);
			DataSet myDataSet;
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
			}
			return myDataSet;
		}

		/// <summary>
		/// The date is cleaned before use, and opclId is passed to MigSubAcBal unchanged. The
		/// function is evaluated through the ACMAST row for the parent and id pair, so a pair with
		/// no row gives 0.
		/// </summary>
		public decimal getMigOpCLBal(string acparentid, string acmastid, string date, string locid, string secid, string opclId)
		{
			date = Utility.CleanDate(date);
            string strSQL = "select " + Settings.dbFuncPfix + "MigSubAcBal('"+ escapeSql(acmastid) +"','"+ escapeSql(acparentid) +"','"+ escapeSql(date) +"','"+ escapeSql(locid) +"','"+ escapeSql(secid) +"','"+ escapeSql(opclId) +"') AS BAL " 
				+ " FROM ACMAST WHERE ACPARENTID ='" + escapeSql(acparentid) + "' AND ACMASTID ='" + escapeSql(acmastid) + "'";

			object obj;
			DataBase myDataBase = new DataBase(_loginModel);
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				obj= myDataBase.ExecuteScalar(myConnection, CommandType.Text, strSQL);
			}
			return obj == null ? decimal.Zero : decimal.Parse(obj.ToString());
		}

		/// <summary>
		/// Writes back Dt, Dr and Cr for every row of the first table, one UPDATE per row keyed by
		/// Id. All updates share one transaction, so nothing commits unless every update succeeds.
		/// </summary>
		public bool updateMigVList(DataSet tempVDs)
		{
			DataBase myDataBase = new DataBase(_loginModel);
			IDbTransaction myTransaction = null;
			string strUpdateQry = string.Empty;

			try
			{
				using(IDbConnection myConnection = myDataBase.GetConnection())
				{
					myTransaction = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);

					string strDt;
					decimal dr;
					decimal cr;
									
					foreach(DataRow dr1 in tempVDs.Tables[0].Rows)
					{
						strDt = Utility.CleanDate(dr1["Dt"].ToString());
						// A null Dr or Cr is written as 0; any other value is parsed from its
						// text.
						dr = dr1.IsNull("DR") ? decimal.Zero : decimal.Parse(dr1["Dr"].ToString());
						cr = dr1.IsNull("cR") ? decimal.Zero : decimal.Parse(dr1["Cr"].ToString());

						// Dr and Cr are inserted as decimal text built by concatenation, while Dt
						// is cleaned and quoted.
						strUpdateQry = "Update Mig_AllVoucher Set Dt = '"+ escapeSql(strDt) +"', Dr =" + dr + ", Cr =" + cr + " WHERE Id ='"+ escapeSql(dr1["Id"].ToString()) +"'";
						myDataBase.ExecuteNonQuery(myTransaction, CommandType.Text, strUpdateQry);
					}

					myTransaction.Commit();
					return true;
				}
			}
			catch(System.Exception ex)
			{
				// Rethrown without wrapping in DALException, unlike post.
				throw ex;
			}
			finally
			{
				if (myTransaction != null)
					myTransaction.Dispose();
			}
		}

		/// <summary>
		/// Runs caller-built SQL text, unmodified, in one transaction and returns true after the
		/// commit.
		/// </summary>
		public bool insertMigVList(string cmdInsertString)
		{
			DataBase myDataBase = new DataBase(_loginModel);
			IDbTransaction myTransaction = null;
			string strUpdateQry = string.Empty;

			try
			{
				using(IDbConnection myConnection = myDataBase.GetConnection())
				{
					myTransaction = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);
					myDataBase.ExecuteNonQuery(myTransaction, CommandType.Text, cmdInsertString);
					myTransaction.Commit();
					return true;
				}
			}
			catch(System.Exception ex)
			{
				throw ex;
			}
			finally
			{
				if (myTransaction != null)
					myTransaction.Dispose();
			}
		}
		#endregion
		#endregion

		#region PDA Functions
		#region getPDAShadowBalance
		/// <summary>
		/// Forwards with neither connection nor transaction, so one is opened here.
		/// </summary>
		public decimal getPDAShadowBalance(string acSubID, string filterCondiString)
		{
			return this.getPDAShadowBalance(acSubID, filterCondiString, null, null);
		}

		/// <summary>
		/// The shadow balance is SUM(Cr - Dr) over PmcDetSum for the sub-account: Cr 500 and Dr 200
		/// give 300. A null filter adds nothing. Connection and transaction routing match
		/// getTotCashCrOfParty.
		/// </summary>
		public decimal getPDAShadowBalance(string acSubID, string filterCondiString, IDbConnection myconnection, IDbTransaction mytran)
		{
			string strSQL = "SELECT SUM(Cr - Dr) AS ShadowBal FROM PmcDetSum " 
				+ " WHERE AcSubId = '"+ escapeSql(acSubID) + "'";
			
			if(filterCondiString != null)
			{
				strSQL = strSQL + " AND "+ filterCondiString;
			}

			object obj;
			DataBase my = new DataBase(_loginModel);
			if(myconnection ==null && mytran == null)
			{
				using (IDbConnection myConnection = my.GetConnection())
				{
					obj = my.ExecuteScalar(myConnection, CommandType.Text, strSQL);
				}
			}
			else
			{
				if(mytran != null)
				{
					obj = my.ExecuteScalar(mytran, CommandType.Text, strSQL);
				}
				else
				{
					obj = my.ExecuteScalar(myconnection, CommandType.Text, strSQL);
				}
			}
			// No rows gives a NULL sum, which is returned as 0.
			return obj == System.DBNull.Value ? decimal.Zero : decimal.Parse(obj.ToString());
		}
		#endregion

		#region getPostPendingBalance
		/// <summary>
		/// Uses the same Cr minus Dr convention, over voucher lines with T = -1 where acMastID
		/// equals AcheadId and R = 0.
		/// </summary>
		public decimal getPostPendingBalance(string acSubID)
		{
            string strSQL = "SELECT SUM(Cr - Dr) AS PostPendingBal FROM Voucher " + Settings.dbNoLockString + " " 
				+ " WHERE  acMastID = AcheadId and R = 0 and T=-1 " 
				+ " and  AcSubId = '"+ escapeSql(acSubID) + "'";

			object obj;
			DataBase my = new DataBase(_loginModel);
			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strSQL);
			}
			return obj == System.DBNull.Value ? decimal.Zero : decimal.Parse(obj.ToString());
		}
		#endregion
		
		#region getFreezeType

		/// <summary>
		/// Only AcExtra rows with R = 0 count; no row gives 0.
		/// </summary>
		public int getFreezeType(string acmastID)
		{
            string strSQL = "SELECT FreezeType FROM AcExtra " + Settings.dbNoLockString + " WHERE R = 0 AND AcmastID ='" + escapeSql(acmastID) + "'";
			
			object obj;
			DataBase myDataBase = new DataBase(_loginModel);
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				obj = myDataBase.ExecuteScalar(myConnection, CommandType.Text, strSQL);
			}
            return obj == null ? 0 : int.Parse(obj.ToString());
		}
		#endregion

		#region getFreezeType
		#region get AcExtaRowByAcSubID
		/// <summary>
		/// Returns every AcExtra column for the id, with no status filter.
		/// </summary>
		public DataSet getAcExtaRowByAcMastID(string acMastId)
		{
			string sqlStr =" SELECT  * from AcExtra " + Settings.dbNoLockString + "  WHERE AcMastId  = '"+  escapeSql(acMastId) +"'";

			DataSet myDataSet;
			DataBase my = new DataBase(_loginModel);
			using(IDbConnection myConnection =	my.GetConnection())
			{
				myDataSet= my.ExecuteDataset(myConnection, CommandType.Text, sqlStr);
			}

			return myDataSet;
		}
		#endregion
		#region get Acmast row by billmastID
		/// <summary>
		/// Returns all AcMast columns for rows whose BillmastID matches, restricted to r = 0 and t
		/// = 0. The table can hold several rows.
		/// </summary>
		public DataSet getAcMastRowByBillMastID(string strBillMastID)
		{
            string sqlStr = " SELECT  * from AcMast " + Settings.dbNoLockString + "  WHERE  r = 0 and t = 0 and BillmastID  = '" + escapeSql(strBillMastID) + "'";

			DataSet myDataSet;
			DataBase my = new DataBase(_loginModel);
			using(IDbConnection myConnection =	my.GetConnection())
			{
				myDataSet= my.ExecuteDataset(myConnection, CommandType.Text, sqlStr);
			}

			return myDataSet;
		}

        /// <summary>
        /// Returns every AcMast column for the id, with no status filter.
        /// </summary>
        public DataSet getAcMastRowByAcMastID(string strAcMastID)
        {
            string sqlStr = " SELECT  * from AcMast " + Settings.dbNoLockString + "  WHERE   AcMastId  = '" + escapeSql(strAcMastID) + "'";

            DataSet myDataSet;
            DataBase my = new DataBase(_loginModel);
            using (IDbConnection myConnection = my.GetConnection())
            {
                myDataSet = my.ExecuteDataset(myConnection, CommandType.Text, sqlStr);
            }

            return myDataSet;
        }

		#endregion
		#region get Licence ExpDate
		/// <summary>
		/// Returns the raw scalar, so the caller can tell a missing row, a NULL date and an actual
		/// value apart. Only rows with r = 0 and t = 0 count.
		/// </summary>
		public object getLicenceExpDate(string strAcmastId, IDbConnection myconnection)
		{
            string sqlStr = " SELECT  LicExpDt from AcExtra " + Settings.dbNoLockString + "  WHERE r =0 and t = 0 and   AcMastId  = '" + escapeSql(strAcmastId) + "'";

            object obj;
			DataBase my = new DataBase(_loginModel);
			if (myconnection==null)
			{
				using(IDbConnection myConn =	my.GetConnection())
				{
					obj = my.ExecuteScalar(myConn, CommandType.Text, sqlStr);
				}
			}
			else
			{
				obj = my.ExecuteScalar(myconnection, CommandType.Text, sqlStr);
			}
			return obj;
		}
		#endregion
		#endregion
		#endregion

		#region getSubAcLedgClBal
		/// <summary>
		/// Sums AcSubSum.bal for the sub-accounts matched by condiString and dtCondiString, both
		/// required. Location and section are dropped when null or #ALL.
		/// </summary>
		public decimal getSubAcLinkedAcClBalance(string condiString, string dtCondiString,  string locID, string secID)
		{
			string locCond = "1=1";
			if(locID != null && locID != "#ALL")
			{
				locCond = locCond + " AND AcSubSum.LocId = '"+ escapeSql(locID) +"'";
			}

			if(secID != null && secID != "#ALL")
			{
				locCond = locCond + " AND AcSubSum.SecId = '"+ escapeSql(secID) +"'";
			}

            string strSQL = "SELECT SUM(AcSubSum.bal) As Bal FROM AcSubSum " + Settings.dbNoLockString + " " 
				+ " INNER JOIN AcSub ON ACSUBSUM.ACSUBID = ACSUB.ACMASTID "
				+ " WHERE " + condiString + " AND "+ dtCondiString +" AND " + locCond;

            DataSet subLedgBal;
            object obj;
			DataBase myDataBase = new DataBase(_loginModel);
			using(IDbConnection myConnection = myDataBase.GetConnection())
			{
				subLedgBal = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strSQL);
			}
			// The SQL already returns one summed row, so Compute over all rows ("1=1") returns
			// that single value. A NULL sum comes back as DBNull and becomes 0.
			obj = subLedgBal.Tables[0].Compute("SUM(Bal)", "1=1");
			return (obj == null || obj == System.DBNull.Value) ? decimal.Zero : decimal.Parse(obj.ToString());	
		}
		#endregion
	
		#region getT
		/// <summary>
		/// Reads the same column as isDisabled, but null, DBNull or a missing row give 0 instead of
		/// failing in a parse.
		/// </summary>
		public int getT(string acmastID)
		{
			string strSql = "SELECT T FROM Acmast where acmastid ='"+ escapeSql(acmastID) +"'";
			
			DataBase my = new DataBase(_loginModel);
			object obj; 
			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strSql);
			}
			return obj == null || obj == System.DBNull.Value ? 0 : int.Parse(obj.ToString());
		}
		#endregion

		#region getAcmastID
		/// <summary>
		/// Returns the first AcmastId among open accounts (IsClosed = 0) matching filterString, or
		/// an empty string when there is none.
		/// </summary>
		public string getAcmastID(string filterString)
		{
            string strSQL = "select acmastid  from acsub " + Settings.dbNoLockString + " WHERE IsClosed = 0 AND " + filterString;

			DataBase my = new DataBase(_loginModel);
			object obj; 
			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strSQL);
			}
			
			return obj == null || obj == System.DBNull.Value ? string.Empty : obj.ToString();
		}
		#endregion 

		#region getNameK
		/// <summary>
		/// Returns the translated name from ACMASTK, or an empty string when the row is missing or
		/// the value is NULL.
		/// </summary>
		public string getNameK(string acmastID) 
		{
            string strsql = "SELECT NAMEK FROM ACMASTK " + Settings.dbNoLockString + " WHERE AcmastId='" + escapeSql(acmastID) + "'";

			DataBase my = new DataBase(_loginModel);
			object obj;
			using(IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}
			
			return obj == null || obj == System.DBNull.Value ? string.Empty : obj.ToString();
		}
		#endregion

		#region getAcSubBaseId

		/// <summary>
		/// Reads back the AcSubBaseId that post sets equal to the new AcmastId when it creates a
		/// sub-account.
		/// </summary>
		public string getAcSubBaseId(string acmastid)
		{
            string strSql = "SELECT AcSubBaseId FROM ACExtra " + Settings.dbNoLockString + " WHERE AcmastId='" + escapeSql(acmastid) + "'";

			DataBase my = new DataBase(_loginModel);
			object obj; 
			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strSql);
			}

			return obj == null || obj == System.DBNull.Value ? string.Empty : obj.ToString();
		}
		#endregion

		#region isTDSDeductedAccount
		/// <summary>
		/// Returns true when any VoTDS row for the sub-account has TdsCr &gt; 0; TOP 1 stops at the
		/// first such row.
		/// </summary>
		public bool isTDSDeductedAccount(string acmastId)
		{
            string strSql = "SELECT TOP 1 TDSCR FROM VoTDS " + Settings.dbNoLockString + " WHERE TdsCr > 0 AND AcSubId ='"+ escapeSql(acmastId) +"'";

			DataBase my = new DataBase(_loginModel);
			object obj; 
			using (IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strSql);
			}

			decimal dcTdsCr =  obj == null || obj == System.DBNull.Value ? decimal.Zero : decimal.Parse(obj.ToString());
			
			return dcTdsCr == decimal.Zero ? false : true;
		}
		#endregion

		#region getSubAccountByAcParentIDandPartyMastId

		/// <summary>
		/// Returns open sub-accounts (r = 0, T = 0, isclosed = 0) of a parent that belong to a
		/// party, with the parent's acsuperid taken from ACCOUNT.
		/// </summary>
		public DataSet getSubAccountByAcParentIDandPartyMastId(string strAcParentid, string strPArtyMastID)
		{
            string strsql = "  SELECT ACCOUNT.acsuperid,ACMAST.AcParentid, ACMAST.AcMAstID from AcMast " + Settings.dbNoLockString + "  " 
                + "inner join ACCOUNT "  + Settings.dbNoLockString + " ON ACMAST.ACpARENTID = ACCOUNT.ACMASTID "  
                + " WHERE   ACMAST.AcParentId  = '"+ escapeSql(strAcParentid) +"' and ACMAST.PartyMastID = '"+ escapeSql(strPArtyMastID) +"' " 
                + " and ACMAST.r= 0 and ACMAST.T = 0 and ACMAST.isclosed = 0 ";  

			DataSet myDataSet;
			DataBase my = new DataBase(_loginModel);
			using(IDbConnection myConnection = my.GetConnection())
			{
				myDataSet = my.ExecuteDataset(myConnection, CommandType.Text, strsql);
			}

			return myDataSet;
		}

        /// <summary>
        /// Only T = 0 is required here, so closed accounts are still returned unless
        /// extrafilterString excludes them. Several columns appear twice in the select list.
        /// </summary>
        public DataSet getAcMastIDByPartyMastID(string strAcParentid, string strPartyMastID, string extrafilterString)
        {
            string strsql = "SELECT ACSUB.ACMASTID,ACSUB.ACCOUNT,ACSUB.ShortAc,AcSub.NAME,AcSub.AcPfix,AcSub.AcParentName "
                + ",ACSUB.AcMAstID,ACSUB.ACCOUNT, ACSUB.SHORTAC from AcSub " + Settings.dbNoLockString + " " 
                + " WHERE   AcSub.AcParentId  = '" + escapeSql(strAcParentid) + "' and AcSub.PartyMastID = '" + escapeSql(strPartyMastID) + "' and AcSub.T = 0 ";
            
            if(extrafilterString != null)
            {
                strsql = strsql + " AND "+ extrafilterString;
            }

            DataSet myDataSet;
            DataBase my = new DataBase(_loginModel);
            using (IDbConnection myConnection = my.GetConnection())
            {
                myDataSet = my.ExecuteDataset(myConnection, CommandType.Text, strsql);
            }

            return myDataSet;
        }
		#endregion

		#region getAcNote
		/// <summary>
		/// Reads the note without the R = 0 filter that getSubAcNote applies.
		/// </summary>
		public string getAcNote(string acmastID)
		{
            string strsql = "SELECT ACNOTE.NOTE FROM ACNOTE " + Settings.dbNoLockString + " WHERE ACMASTID ='" + escapeSql(acmastID) + "'";

			DataBase my = new DataBase(_loginModel);
			object obj;
			using(IDbConnection myConnection = my.GetConnection())
			{
				obj = my.ExecuteScalar(myConnection, CommandType.Text, strsql);
			}

			return obj == null || obj == System.DBNull.Value ? string.Empty : obj.ToString();
		}
		#endregion

        #region getLocIdList
        /// <summary>
        /// Returns the distinct location ids of active Type 3 sub-accounts matching condistring. A
        /// supplied connection is used and left open.
        /// </summary>
        public DataSet getLocIdList(string condistring, IDbConnection myconnection)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            string strsql = "SELECT distinct LocId from AcSub  " + Settings.dbNoLockString + " WHERE T = 0 AND Type = 3 AND " + condistring;

            DataSet myDataSet;

            if (myconnection == null)
            {
                using (IDbConnection myConnection = myDataBase.GetConnection())
                {
                    myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
                }
            }
            else
            {
                myDataSet = myDataBase.ExecuteDataset(myconnection, CommandType.Text, strsql);
            }
            return myDataSet;
        }
        #endregion

        #region  getAcParentIdList
        /// <summary>
        /// Returns the distinct parent ids under the same filters, with the same connection
        /// handling.
        /// </summary>
        public DataSet getAcParentIdList(string condistring, IDbConnection myconnection)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            string strsql = "SELECT distinct AcParentId from AcSub  " + Settings.dbNoLockString + " WHERE T = 0 AND Type = 3 AND " + condistring;

            DataSet myDataSet;

            if (myconnection == null)
            {
                using (IDbConnection myConnection = myDataBase.GetConnection())
                {
                    myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strsql);
                }
            }
            else
            {
                myDataSet = myDataBase.ExecuteDataset(myconnection, CommandType.Text, strsql);
            }
            return myDataSet;
        }
        #endregion

        #region passbook version
        #region getAcSubLedgerPassBook
        /// <summary>
        /// Pass-book form of getAcSubLedger that uses DayBookDt in place of Dt when it is set.
        /// PrintDt is DayBookDt if present and Dt otherwise, and the ordering follows that same
        /// effective date.
        /// </summary>
        public DataSet getAcSubLedgerPassBook(string fromDate, string toDate, string strLocation, string strSubLocation, string condiString, string orderSting, string datePrdId)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            string strLocCond = "1=1";
            if (strLocation != "#ALL")
            {
                strLocCond = strLocCond + " AND Voucher.LocId = '" + escapeSql(strLocation) + "'";
            }

            if (strSubLocation != "#ALL")
            {
                strLocCond = strLocCond + " AND Billmast.SecId = '" + escapeSql(strSubLocation) + "'";
            }

            string strDtCond = "1=1";
            if (datePrdId == "2")
            {
                // A bill falls inside the range by Dt only when DayBookDt is null; otherwise
                // DayBookDt alone decides. For example, a bill whose Dt is inside the range but
                // whose DayBookDt is after toDate is excluded.
                strDtCond = "((Billmast.dt >= '" + escapeSql(fromDate) + "' AND Billmast.dt <= '" + escapeSql(toDate) + "' and DayBookDt is null ) or (DayBookDt>='" + escapeSql(fromDate) + "' and DayBookDt <='" + escapeSql(toDate) + "'))";

            }
            else 
            { 
                // The open-start form applies the same precedence with only the toDate bound.
                strDtCond = "((Billmast.dt <= '" + escapeSql(toDate) + "'  and DayBookDt is null) or (DayBookDt <='" + escapeSql(toDate) + "'))"; 
            }

            string strNoLock = Settings.dbNoLockString;
            string strSQL = "SELECT Billmast.BillNo,Billmast.RefNo,isnull(billmast.DayBookDt,Billmast.Dt) as PrintDt, Billmast.Dt,Billmast.DayBookDt,Billmast.BillMastId, Billmast.MId,Billmast.TNO,Billmast.UN, voucher.Dr,voucher.Cr,Voucher.Remark,Voucher.CqLeafNo, "
                + "ISNULL(DescACMast.Account,'') as DescAccount,ISNULL(DescAccount.Pfix,'') As DescAcHeadPfix, ISNULL(DescAcSub.account,'') as DescAcsubno,ISNULL(DescAcSub.ShortAc,'') as DescShortAc, "
                + "VoucherBillType.Pfix as Vcpfix,VoucherBillType.Name AS VcName,Narration.Narration, "
                + " CASE WHEN (DescACMast.Account IS NULL OR DescACMast.Account = '') AND (Voucher.Remark IS NULL OR Voucher.Remark = '') "
                + " AND (Narration.Narration IS NULL OR Narration.Narration = '')  "
                + " THEN VoucherBillType.Name ELSE LTRIM(LTRIM(ISNULL(DescACMast.Account,'')) + ' ' + LTRIM(ISNULL(Voucher.Remark,'')) + ' ' + LTRIM(ISNULL(Narration.Narration,''))) END AS PARTICULARS, "
                + " CASE WHEN (Voucher.Remark IS NULL OR Voucher.Remark = '') THEN LTRIM(ISNULL(DescACMast.Account,'')) ELSE LTRIM(ISNULL(Voucher.Remark,'')) END AS SHORTPARTICULARS, Nomast.Abrv AS NoAbrv, "

                + " BillAdd.PartyBillNo,BillAdd.PartyDt "
                + " , case when (billmast.Vctypeid = '#1') THEN 'By ' else case when (billmast.Vctypeid = '#2') then 'To' else '' end end  as BYTO "

                + "FROM Billmast " + strNoLock + " "
                + "INNER JOIN voucher " + strNoLock + " ON Billmast.BillmastId = voucher.BillMastId AND Voucher.R = 0 "
                + "LEFT JOIN Narration " + strNoLock + " ON Billmast.BillmastId = Narration.BillmastId AND Narration.R = 0 "
                + "LEFT JOIN DescACMast " + strNoLock + " ON voucher.DescAcMastId = DescACMast.acmastid AND DescACMast.R = 0 "
                + "LEFT JOIN AcSub AS DescAcSub " + strNoLock + " ON Voucher.DescAcSubId = DescAcSub.AcmastId AND DescAcSub.R = 0 "
                + "LEFT JOIN Account AS DescAccount " + strNoLock + " ON DescAcSub.Acparentid = DescAccount.AcmastId AND DescAccount.R = 0 "
                + "INNER JOIN VoucherBillType " + strNoLock + " ON Billmast.VcTypeSubId = VoucherBillType.VoucherbilltypeId AND VoucherBillType.R = 0 "
                + "LEFT JOIN BillAdd " + strNoLock + " ON Billmast.BillmastId = BillAdd.BillmastId AND BillAdd.R = 0 "
                + "INNER JOIN Nomast " + strNoLock + " ON Billmast.NomastId = Nomast.NomastId AND Nomast.R = 0 "

                + " WHERE Billmast.R = 0 AND Billmast.T = 0 AND " + strDtCond + " AND " + strLocCond + " AND " + condiString + " ORDER BY Voucher.AcmastId,isnull(billmast.DayBookDt,Billmast.Dt),Billmast.TNo";
            DataSet myDataSet;

            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, strSQL);
            }

            return myDataSet;
        }
        #endregion
        #endregion
    }
}
