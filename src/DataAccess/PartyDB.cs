/*
 * Builds SQL text by string concatenation for party, account, address and script lookups and runs
 * it through the DataBase helper, which is created from the stored LoginModel on each call. Method
 * arguments that go inside quoted literals pass through SqlText.Quote first. Condition strings
 * such as filterString, condiString and condstring are spliced in as written, so callers must
 * supply complete, valid conditions. Most methods open a connection from DataBase.GetConnection
 * inside a using block, which disposes it before returning. The overloads that take an
 * IDbConnection or IDbTransaction run on the caller's objects and leave their lifetime to the
 * caller. Scalar lookups turn a missing row into an empty string, zero or false.
 */
using System;
using System.Data;
using System.Linq;
using Common;
using Common.Model;
using Microsoft.Practices.EnterpriseLibrary.Data;
using DataAccess;

namespace DataAccess
{
    /// <summary>
    /// Prepares values for use inside quoted SQL literals.
    /// </summary>
    internal static class SqlText
    {
        /// <summary>
        /// Doubles single quotes so the value cannot end the surrounding literal.
        /// </summary>
        /// <param name="value">raw value</param>
        /// <returns>escaped value, or null for null</returns>
        internal static string Quote(string value)
        {
            // Each single quote becomes two, so O'Neil becomes O''Neil and reads back as O'Neil
            // inside a '...' literal. An empty string stays empty. Null passes through as null,
            // and string concatenation then turns it into nothing between the quotes.
            return value == null ? null : value.Replace("'", "''");
        }
    }

    /// <summary>
    /// Answers one question against the OneTimeScript table: whether a row already exists for a
    /// given script name. It connects with the LoginModel it is built with.
    /// </summary>
    public class OneTimeScriptDB
    {
        /// <summary>
        /// Login context handed to the DataBase helper in isScriptUpdated; only the constructor
        /// sets it.
        /// </summary>
        private LoginModel _loginModel { get; set; }

        public OneTimeScriptDB(LoginModel loginModel)
        {
            // Stores the LoginModel as given, without checking it.
            _loginModel = loginModel;
        }

        #region IsScriptUpdated
        /// <summary>
        /// This method is to check whether script is updated or not
        /// </summary>
        /// <param name="scriptFileName">Name of the file</param>
        /// <returns></returns>
        public bool isScriptUpdated(string scriptFileName)
        {
            //Checking whether the script is updated
            string query = "SELECT COUNT(*) AS TotRec FROM " +
                    " OneTimeScript " +
                    " WHERE R = 0 AND T = 0 AND ScriptName = '" + SqlText.Quote(scriptFileName) + "'";

            // Counts only rows whose ScriptName equals the argument and whose R and T columns are
            // both 0; a row with either flag set is not counted.
            int scriptCount;
            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {

                // COUNT(*) comes back as a boxed int, so the direct cast unboxes it. The
                // connection is disposed when the using block ends, before the count is tested.
                scriptCount = (int)myDB.ExecuteScalar(myConnection, CommandType.Text, query);
            }
            // Any count above zero gives true, so two rows for one name still read as updated; a
            // count of zero gives false.
            return scriptCount == 0 ? false : true;
        }

        #endregion

    }


    /// <summary>
    /// Party Related Data Access Components. 
    /// </summary>
    public class PartyDB
    {
        /// <summary>
        /// Login context passed to each DataBase helper. It also supplies SDID and
        /// LocModel.locationID for the location filter in getIdAndNameByPartyNoOrName.
        /// </summary>
        private LoginModel _loginModel { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="loginModel">loginModel</param>
        public PartyDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        #region getPartyHeadFeatureByID
        /// <summary>
        /// Shows the details of PartyHeads
        /// </summary>
        /// <param name="partyHeadId">PartyMastID of the select record</param>
        /// <returns>Returns dataset</returns>
        public DataSet getPartyHeadFeatureByID(String partyHeadId)
        {
            // Returns every PartyHeads column for rows with exactly this PartyMastId; an unknown
            // id yields a DataSet whose first table has no rows.
            string strSQL = "SELECT PartyHeads.* FROM PartyHeads " +
                    Settings.dbNoLockString +
                    " WHERE PartyMastId ='" + SqlText.Quote(partyHeadId) + "'";


            //Executing the query
            DataSet dndPartyHeadById;
            // A fresh DataBase helper is built per call from the stored LoginModel; nothing is
            // kept between calls.
            DataBase myDB = new DataBase(_loginModel);
            // The using block disposes the connection as soon as the DataSet is filled. The
            // returned DataSet does not depend on that connection.
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                dndPartyHeadById = myDB.ExecuteDataset(myConnection, CommandType.Text, strSQL);
            }

            return dndPartyHeadById;
        }
        #endregion

        #region getListByPartyNoOrName

        /// <summary>
        /// Shows the details of all the parties which matches the partyno or name.
        /// </summary>
        /// <param name="typedString">Party no or name</param>
        /// <param name="filterString">filter Condition</param>
        ///  <param name="partyORname">out variable</param>
        /// <returns>Returns dataset</returns>
        public DataSet getListByPartyNoOrName(string typedString, string filterString, out string partyORname)
        {
            DataBase myDB = new DataBase(_loginModel);
            partyORname = string.Empty;
            // The column list is shared by both search passes below; only the WHERE clause differs
            // between them.
            string strSQL = "SELECT PartyList.MemberNo, PartyList.PartyMastId, PartyList.Name, PartyList.Pname, PartyList.Add1, PartyList.PartyNo," +
                  "PartyList.Add2, PartyList.Add3, PartyList.DoorNo, PartyList.post,PartyList.PinCode,PartyList.PanNo,PartyList.T, PartyList.MemHdPfix," +
                  "PartyList.AskMem,PartyList.UcId, PartyList.mobileno, PartyList.resphoneno,PartyList.officephoneno,PartyList.PriPartyMastId,PartyList.LocId, PartyList.Email, PartyList.AadharIdno " +
                  " FROM PartyList " + Settings.dbNoLockString;
            // Starts as an empty DataSet with no tables. The caller gets this back when
            // typedString is empty, because no query runs in that case.
            DataSet dndResult = new DataSet();


            //Executing the query
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                // A null typedString passes this check. SqlText.Quote returns null and the pattern
                // becomes '%', so every row allowed by filterString is returned.
                if (typedString != string.Empty)
                {
                    //first search by party No
                    partyORname = "PARTYNO";
                    // This is a prefix match on PartyNo: typing 12 matches 12, 120 and 12A.
                    // filterString is placed first and joined with AND, so it must be a complete
                    // condition on PartyList columns, for example 1=1 when no extra filter is
                    // wanted.
                    dndResult = myDB.ExecuteDataset(myConnection, CommandType.Text, strSQL + " WHERE " + filterString + " AND PartyList.PartyNo like '" + SqlText.Quote(typedString) + "%' ORDER BY PFIX,VCNO,SFIX");

                    //if not found then search by name
                    if (dndResult.Tables[0].Rows.Count == 0)
                    {
                        // Runs the same prefix match on Name only when the PartyNo pass found
                        // nothing, reusing the open connection. partyORname switches to NAME
                        // before the result of this pass is known.
                        dndResult = myDB.ExecuteDataset(myConnection, CommandType.Text, strSQL + " WHERE " + filterString + " AND PartyList.Name like '" + SqlText.Quote(typedString) + "%' ORDER BY PFIX,VCNO,SFIX");
                        partyORname = "NAME";
                    }

                    // When neither pass matched, partyORname is reset to empty. The caller can
                    // then tell PARTYNO, NAME and no match apart from the out value alone.
                    if (dndResult.Tables[0].Rows.Count == 0)
                    {
                        partyORname = string.Empty;
                    }

                }

            }

            // The DataSet holds only the result of the last pass that ran.
            return dndResult;
        }

        #endregion


        #region getCustomerListByCondi

        /// <summary>
        /// get details of customer
        /// </summary>
        /// <param name="condiString">condition string</param>
        /// <returns>returns dataset</returns>
        public DataSet getCustomerListByCondi(string condiString)
        {
            // condiString becomes the whole WHERE clause, so the caller must pass a complete
            // condition on PartyList columns. Rows come back sorted by Pfix, VcNo and Sfix.
            string strSQL = "SELECT PartyList.MemberNo, PartyList.PartyMastId, PartyList.Name, PartyList.Pname" +
                  ",PartyList.Add1, PartyList.PartyNo" +
                  ",PartyList.Add2, PartyList.Add3, PartyList.DoorNo" +
                  ",PartyList.post,PartyList.PinCode, PartyList.T" +
                  ",PartyList.PanNo, PartyList.MemHdPfix" +
                  ",PartyList.AskMem,PartyList.UcId" +
                  ",PartyList.mobileno, PartyList.resphoneno" +
                  ",PartyList.officephoneno,PartyList.PriPartyMastId" +
                  ",PartyList.LocId, PartyList.Email, PartyList.AadharIdno " +
                  " FROM PartyList " + Settings.dbNoLockString +
                  " WHERE " + condiString +
                  " ORDER BY Pfix,VcNo,Sfix";
            DataSet dsCustomerList;
            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                // The method adds no location or status filter of its own, unlike
                // getIdAndNameByPartyNoOrName; any such limit must be in condiString.
                dsCustomerList = myDB.ExecuteDataset(myConnection, CommandType.Text, strSQL);
            }

            return dsCustomerList;
        }
        #endregion

        #region getIdAndNameByPartyNoOrName
        /// <summary>
        /// Shows the details of all the parties which matches the partyno, name or mobile no.
        /// </summary>
        /// <param name="partyNoOrName">Party no, name or mobile no</param>
        /// <returns>Returns dataset</returns>
        public DataSet getIdAndNameByPartyNoOrName(string partyNoOrName)
        {
            // The DataBase is created before the SQL, and the same instance later supplies the one
            // connection used by all three search passes.
            DataBase myDB = new DataBase(_loginModel);

            DataSet dsDataSet;

            // Starts with an always-true condition, so the location clause can be appended with
            // "and" whether or not it is added.
            string locCondi = " 1=1 ";
            // Users whose SDID is A see parties from all locations. Anyone else is limited to
            // PartyList rows whose LocId equals the login's location.
            if (_loginModel.SDID != "A")
                locCondi = locCondi + " and  PartyList.LocId ='" + _loginModel.LocModel.locationID + "'";

            // Three exact-match passes share this base query on one connection: PartyNo first,
            // then Name, then MOBILENO. Each pass runs only when the previous one returned no
            // rows. For input 9876, with no party numbered 9876 and none named 9876, the result is
            // the parties whose mobile number is 9876. Unlike getListByPartyNoOrName, nothing
            // reports which pass matched.
            string strSQL = "SELECT PartyList.PartyMastId, PartyList.PartyNo," +
                  "PartyList.Name, PartyList.MemberNo,PartyList.AskMem,PartyList.PriPartyMastId,PartyList.LocId " +
                  " FROM PartyList " + Settings.dbNoLockString +
                  " WHERE " + locCondi;


            //Executing the query
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                //Search by partyno
                dsDataSet = myDB.ExecuteDataset(myConnection, CommandType.Text, strSQL + " and  PartyList.PartyNo ='" + SqlText.Quote(partyNoOrName) + "'");

                //if not found search by name
                if (dsDataSet.Tables[0].Rows.Count == 0)
                    dsDataSet = myDB.ExecuteDataset(myConnection, CommandType.Text, strSQL + " and PartyList.Name ='" + SqlText.Quote(partyNoOrName) + "'");

                //if still not found search by mobileNo
                if (dsDataSet.Tables[0].Rows.Count == 0)
                    dsDataSet = myDB.ExecuteDataset(myConnection, CommandType.Text, strSQL + " and PartyList.MOBILENO ='" + SqlText.Quote(partyNoOrName) + "'");

            }

            // The returned DataSet is the last pass that ran; if all three miss, its first table
            // is empty.
            return dsDataSet;
        }
        #endregion

        #region getPartyNoByID
        /// <summary>
        /// GEt party details by partyMast Id
        /// </summary>
        /// <param name="partyMastId">reference party mast id</param>
        /// <returns>returns dataset</returns>
        public DataSet getPartyNoByID(String partyMastId)
        {
            DataBase myDB = new DataBase(_loginModel);
            DataSet dndResult;

            // Looks up the party's number, name and member fields by exact PartyMastId; an unknown
            // id yields an empty first table.
            string strSQL = "SELECT PartyList.PartyMastId,PartyList.PartyNo,PartyList.Name, PartyList.MemberNo, PartyList.AskMem,PartyList.PriPartyMastId,PartyList.LocId " +
                  " FROM PartyList " + Settings.dbNoLockString + " WHERE PartyList.PartyMastId = '" + SqlText.Quote(partyMastId) + "'";


            //Executing the query
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                dndResult = myDB.ExecuteDataset(myConnection, CommandType.Text, strSQL);
            }

            return dndResult;
        }
        #endregion

        #region getPartyMastIDbyAcmastID
        /// <summary>
        /// Get PartyMastId of the AcMastId from AcMast table
        /// </summary>
        /// <param name="acmastID"></param>
        /// <returns></returns>
        public string getPartyMastIDbyAcmastID(string acmastID)
        {
            DataBase myDb = new DataBase(_loginModel);
            // Only Acmast rows with R = 0 are considered. ExecuteScalar takes the first column of
            // the first row, so if several such rows exist, only one PartyMastId is returned.
            string strSQL = "SELECT PartyMastId FROM AcMast " + Settings.dbNoLockString + " WHERE (R = 0) AND " +
                     " AcMastId='" + SqlText.Quote(acmastID) + "'";
            object pMastID;

            //Executing the query
            using (IDbConnection myConnection = myDb.GetConnection())
            {
                pMastID = myDb.ExecuteScalar(myConnection, CommandType.Text, strSQL);
            }

            // No matching row gives null and so an empty string. A DBNull value also becomes
            // empty, because DBNull.ToString returns an empty string.
            return pMastID == null ? string.Empty : pMastID.ToString();
        }
        #endregion

        #region getPartyMastIDbyAcmastID
        /// <summary>
        /// Get PartyMastId of the AcMastId from AcMast table
        /// </summary>
        /// <param name="acmastID"></param>
        /// <returns></returns>
        public string getPartyMastIDbyAcmastID(string acmastID, IDbConnection connection)
        {

            string strSQL = "SELECT PartyMastId FROM AcMast " + Settings.dbNoLockString + " WHERE (R = 0) AND " +
                     " AcMastId='" + SqlText.Quote(acmastID) + "'";
            object pMastID;
            DataBase myDB = new DataBase(_loginModel);
            // Same query as the overload above, but it runs on the caller's connection. This
            // method does not open, close or dispose that connection, so it can take part in work
            // the caller already has under way.
            pMastID = myDB.ExecuteScalar(connection, CommandType.Text, strSQL);


            return pMastID == null ? string.Empty : pMastID.ToString();
        }
        #endregion


        #region getPartyAndPriPartyMastIDByAcmastID
        /// <summary>
        /// Get PartyMastId and PriPartyMastId of the AcMastId from AcMast table
        /// </summary>
        /// <param name="acmastID"></param>
        /// <returns></returns>
        public DataSet getPartyAndPriPartyMastIDByAcmastID(string acmastId)
        {
            DataBase myDB = new DataBase(_loginModel);
            // The inner join on PartyMast means that an account whose party row is missing, or has
            // R other than 0, returns no row at all rather than a row with a null PriPartyMastID.
            string strSQL = "SELECT Acmast.PartyMastId,PartyMast.PriPartyMastID FROM AcMast " + Settings.dbNoLockString +
                " INNER JOIN PartyMast " + Settings.dbNoLockString + " ON Acmast.Partymastid = PartyMast.PartyMastId AND PartyMast.R = 0" +
                " WHERE Acmast.R = 0 AND  AcMastId='" + SqlText.Quote(acmastId) + "'";
            DataSet partyDS;

            //Executing the query
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                partyDS = myDB.ExecuteDataset(myConnection, CommandType.Text, strSQL);
            }

            return partyDS;
        }
        #endregion

        #region GetpriPartyMastID
        /// <summary>
        /// Get PriPartyMastId (or PartyMastId when none) from AcSub table
        /// </summary>
        /// <param name="acmastID"></param>
        /// <returns></returns>
        public string getPriPartyMastID(string acmastID, IDbConnection myconnection, IDbTransaction mytran)
        {
            // The CASE returns PriPartyMastId when it is set and falls back to PartyMastId when it
            // is null. For an AcSub row with PartyMastId P1 and no primary party, the result is
            // P1.
            string strSQL = "select case when pripartymastid is null then PartyMastid else pripartymastid end as partymastid " +
                " from AcSub " +
                Settings.dbNoLockString +
                " where AcmastId ='" + SqlText.Quote(acmastID) + "'";


            object pMastID;
            DataBase myDB = new DataBase(_loginModel);
            // Chooses where to run. With neither a connection nor a transaction, it opens and
            // disposes its own connection. A transaction, when given, wins over any connection, so
            // the read joins that transaction. Otherwise the caller's connection is used as is.
            if (myconnection == null && mytran == null)
            {
                //Executing the query
                using (IDbConnection myCon = myDB.GetConnection())
                {
                    pMastID = myDB.ExecuteScalar(myCon, CommandType.Text, strSQL);
                }
            }
            else
            {
                if (mytran != null)
                {
                    pMastID = myDB.ExecuteScalar(mytran, CommandType.Text, strSQL);
                }
                else
                {
                    pMastID = myDB.ExecuteScalar(myconnection, CommandType.Text, strSQL);
                }

            }


            // An AcmastId with no AcSub row returns an empty string.
            return pMastID == null ? string.Empty : pMastID.ToString();
        }
        #endregion

        #region getPartyAddressByPartymastID
        /// <summary>
        /// Gets the address details of the party
        /// </summary>
        /// <param name="partyMastID"></param>
        /// <returns></returns>
        public DataSet getPartyAddressByPartymastID(string partyMastID)
        {
            // Local copy of Settings.dbNoLockString, appended after each table name in the query
            // below.
            string l = Settings.dbNoLockString;

            // All three joins are left outer joins. The PartyAll row therefore comes back even
            // when it has no PartyAddK row for the current language, or no OrgType or OrgSalute
            // row; those columns are then null. The language value comes from settings and is
            // trimmed before the comparison.
            string strSQL = "SELECT PartyAll.*,OrgType.Name AS OrgTypeName,OrgSalute.Name As OrgSaluteName, PartyAddK.PartyMastKID,PartyAddK.SaluteK," +
                  "PartyAddK.NameK, PartyAddK.PnameK, PartyAddK.DoorNoK," +
                  "PartyAddK.Add1K,PartyAddK.Add2K, PartyAddK.Add3K, PartyAddK.PostK ,PartyAll.AadharIdNo" +
                   " FROM  PartyAll " + l + " LEFT OUTER JOIN " +
                   " PartyAddK " + l + " ON PartyAll.PartymastId = PartyAddK.PartymastId " +
                   " AND PartyAddK.Lang ='" + Settings.generalSetting.lang.Trim() + "'" +
                   " LEFT OUTER JOIN " +
                   " OrgType " + l + " ON PartyAll.OrgTypeId = OrgType.OrgTypeId " +
                   " LEFT OUTER JOIN " +
                   " OrgSalute " + l + " ON PartyAll.OrgSaluteId = OrgSalute.OrgSaluteId " +
                   " WHERE PartyAll.PartyMastId ='" + SqlText.Quote(partyMastID) + "'";
            DataSet dndResult;
            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                dndResult = myDB.ExecuteDataset(myConnection, CommandType.Text, strSQL);
            }

            return dndResult;
        }

        /// <summary>
        /// Gets the address details of the party on the given connection
        /// </summary>
        /// <param name="partyMastID"></param>
        /// <returns></returns>
        public DataSet getPartyAddressByPartymastID(string partyMastID, IDbConnection connection)
        {
            // Builds the same query as the one-argument overload; keep the two in step when
            // columns or joins change.
            string l = Settings.dbNoLockString;

            string strSQL = "SELECT PartyAll.*,OrgType.Name AS OrgTypeName,OrgSalute.Name As OrgSaluteName, PartyAddK.PartyMastKID,PartyAddK.SaluteK," +
                  "PartyAddK.NameK, PartyAddK.PnameK, PartyAddK.DoorNoK," +
                  "PartyAddK.Add1K,PartyAddK.Add2K, PartyAddK.Add3K, PartyAddK.PostK ,PartyAll.AadharIdNo" +
                   " FROM  PartyAll " + l + " LEFT OUTER JOIN " +
                   " PartyAddK " + l + " ON PartyAll.PartymastId = PartyAddK.PartymastId " +
                   " AND PartyAddK.Lang ='" + Settings.generalSetting.lang.Trim() + "'" +
                   " LEFT OUTER JOIN " +
                   " OrgType " + l + " ON PartyAll.OrgTypeId = OrgType.OrgTypeId " +
                   " LEFT OUTER JOIN " +
                   " OrgSalute " + l + " ON PartyAll.OrgSaluteId = OrgSalute.OrgSaluteId " +
                   " WHERE PartyAll.PartyMastId ='" + SqlText.Quote(partyMastID) + "'";
            DataSet dndResult;
            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            // Runs on the caller's connection, which this method neither opens nor disposes.
            dndResult = myDB.ExecuteDataset(connection, CommandType.Text, strSQL);
            return dndResult;
        }


        /// <summary>
        /// For reports
        /// </summary>
        /// <param name="condiString"></param>
        /// <returns></returns>
        public DataSet getPermanentAddress(string condiString)
        {
            // Passes #PA, which getFullAddress does not test for. The address join is therefore
            // not narrowed, and each AddressAll row of a party gives its own result row.
            return getFullAddress(condiString, "#PA");
        }
        #endregion


        #region getCommunicationAddress

        /// <summary>
        /// For reports
        /// </summary>
        /// <param name="condiString"></param>
        /// <returns></returns>
        public DataSet getCommunicationAddress(string condiString)
        {
            // Passes #CA, which adds the condition that AddressAll.AddcategoryId equals
            // PartyAll.ComAddressId. This keeps only the communication address row of each party.
            return getFullAddress(condiString, "#CA");
        }


        /// <summary>
        /// Runs one batch of two statements on one connection. The first is a SELECT INTO that
        /// fills the temp table #FULLADDRESS with account, party and address columns filtered by
        /// condstring. The second is a SELECT that returns that table plus a signed balance per
        /// account. addCatergory only changes how the address rows are joined.
        /// </summary>
        private DataSet getFullAddress(string condstring, string addCatergory)
        {
            DataBase myDB = new DataBase(_loginModel);
            string strSQL = " SELECT Account.pfix As AcPfix,Account.DrCr, AcSub.PartyMastId,AcSub.AcMastId, AcSub.Account, AcSub.Pfix," +
                       "AcSub.Pzero, AcSub.Vcno, AcSub.Sfix,AcSub.ShortAc, " +
                       " AcSub.AcSuperId, AcSub.AcActId, AcSub.AcParentId, AcSub.BalSheet," +
                       "AcSub.Type, PartyAll.Pfix AS PartyNoPfix, PartyAll.Vcno As PartyNoVcno, PartyAll.Sfix As PartyNoSfix, " +
                       "PartyAll.PartyNo,PartyAll.sex, PartyAll.BirthDt, PartyAll.AreaName, PartyAll.Dt," +
                       "PartyAll.AreaNameK, PartyAll.VillageName,PartyAll.PlaceNameK,PartyAll.Talukname, PartyAll.TaluknameK, PartyAll.DistrictName," +
                       "PartyAll.DistrictNameK,PartyAll.StateName, PartyAll.StateNameK, PartyAll.CountryName, PartyAll.CountryNameK," +
                       "PartyAll.MemberNo, PartyAll.MemId,PartyAll.OrgTypeId,AddressAll.Name, AddressAll.Pname," +
                       "AddressAll.DoorNo, AddressAll.Add1, AddressAll.Add2, AddressAll.Add3," +
                       "AddressAll.post, AddressAll.PinCode, " +
                       " AddressAll.Prelation,PartyAll.ageOnOpDt,PartyAll.occupationnamek,PartyAll.OccupationName, AddressAll.salute,AddressAll.OrgSaluteId,AddressAll.OrgSaluteName, AddressAll.OrgSaluteNameK, AddressAllK.saluteK," +
                       "AddressAllK.NameK, AddressAllK.PnameK, AddressAllK.DoorNoK, AddressAllK.Add1K," +
                       "AddressAllK.Add2K,AddressAllK.Add3K, AddressAllK.PostK,LocSec.Name as HomeLocName" +
                       " into #FULLADDRESS" +
                       " FROM AcSub " + Settings.dbNoLockString + " INNER JOIN Account " + Settings.dbNoLockString +
                       " ON AcSub.AcParentId = Account.AcMastId" +
                       " LEFT OUTER JOIN " +
                       " PartyAll " + Settings.dbNoLockString + " ON AcSub.PartyMastId = PartyAll.PartyMastId " +
                       " LEFT OUTER JOIN LocSec on Acsub.HomeLocID = LocSec.LocsecID ";

            // This join is inner, so accounts whose party has no AddressAll row are left out, even
            // though PartyAll itself was joined with a left outer join.
            strSQL = strSQL + " INNER JOIN " +
                       " AddressAll " + Settings.dbNoLockString + " ON PartyAll.PartyMastId = AddressAll.PartyMastId ";

            // Only #CA narrows the address join; any other category string, including #PA, keeps
            // every address of the party.
            if (addCatergory == "#CA")
                strSQL = strSQL + " AND PartyAll.ComAddressId = AddressAll.AddcategoryId ";

            // condstring closes the first statement's WHERE clause and can name any table joined
            // there, such as AcSub, Account, PartyAll or AddressAll. The second SELECT begins
            // right after it in the same batch. The balance subquery sums ACSUBSUM.bal per
            // account, negating rows when DrCr is 1: rows of 100 and 50 give -150 for a DrCr 1
            // account and 150 otherwise. ISNULL turns an account with no ACSUBSUM rows into 0.
            strSQL = strSQL + " LEFT OUTER JOIN " +
                       " AddressAllK " + Settings.dbNoLockString + " ON AddressAll.AddressId = AddressAllK.AddressID " +
                       " WHERE " + condstring +
                       " SELECT #FULLADDRESS.*,ISNULL(bal.bal,0) AS BAL " +
                       " from #FULLADDRESS " +
                       " left join (select ACSUBSUM.acsubid, SUM(ACSUBSUM.bal * (CASE WHEN #FULLADDRESS.DRCR = 1 THEN -1 ELSE 1 END))  AS bal " +
                       " from #FULLADDRESS inner join ACSUBSUM " + Settings.dbNoLockString +
                       " on #FULLADDRESS.acmastid=ACSUBSUM.acsubid " +
                       " and #FULLADDRESS.acparentid = ACSUBSUM.acmastid " +
                       " GROUP BY ACSUBSUM.ACsubID) as bal ON #FULLADDRESS.ACMASTID = BAL.ACsubID";
            DataSet dsFullAddress;
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                // The SELECT INTO returns no rows to the client, so the DataSet's table holds the
                // rows of the final SELECT.
                dsFullAddress = myDB.ExecuteDataset(myConnection, CommandType.Text, strSQL);
            }

            return dsFullAddress;
        }



        #endregion

        #region getPartySharedFieldList

        /// <summary>
        /// USed to get shared field when editing the PartyEntry
        /// </summary>
        /// <param name="partyMastID">ID of Table act as primary key</param>
        /// <returns>Returns dataset containg values</returns>
        public DataSet getPartySharedFieldList(String partyMastID)
        {
            // Reads PartyAdd with its PartyAddK data, keeping only PartyAdd rows where T is 0. The
            // left join has no language condition, so a party with several PartyAddK rows appears
            // once for each of them.
            string strSql = "SELECT PartyAdd.salute,PartyAdd.name,PartyAdd.prelation,PartyAdd.pname, PartyAdd.doorno,PartyAdd.add1," +
                  "PartyAdd.add2,PartyAdd.add3,PartyAdd.pinmastid, PartyAdd.Pincode,PartyAdd.post," +
                  "PartyAdd.areaid,PartyAdd.villageid,PartyAdd.resphonecode,PartyAdd.resphoneno," +
                  "PartyAdd.officephonecode,PartyAdd.officephoneno,PartyAdd.mobilecode,PartyAdd.mobileno," +
                  "PartyAdd.email,PartyAdd.panno,PartyAdd.faxno,PartyAdd.sex,PartyAdd.casteid," +
                  "PartyAdd.occupationid,PartyAdd.designationid,PartyAdd.categoryid,PartyAdd.birthdt," +
                  "PartyAdd.IntroPartyId,PartyAdd.IntroName,PartyAdd.AskMem," +
                  "PartyAddK.namek,PartyAddK.salutek,PartyAddK.pnamek,PartyAddK.doornok," +
                  "PartyAddK.add1k,PartyAddK.add2k,PartyAddK.add3k,PartyAddK.postk " +
                  " FROM PartyAdd " +
                   " LEFT OUTER JOIN PartyAddK " +
                   " ON PartyAdd.PartyMastId = PartyAddK.PartyMastId " +
                   " WHERE PartyAdd.T = 0 AND PartyAdd.PartyMastId ='" + SqlText.Quote(partyMastID) + "'";

            //Executing the query
            DataSet dndsharedFieldList;
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                dndsharedFieldList = myDB.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
            return dndsharedFieldList;
        }
        #endregion

        #region getTopRecByPartyMastID
        /// <summary>
        /// gets top 1 record of acmast table for the party
        /// </summary>
        /// <param name="paraPartyMastID">PartyMastID filter</param>
        /// <returns>returns dataset</returns>
        public DataSet getTopRecByPartyMastID(string paraPartyMastID)
        {
            // TOP 1 limits the result to at most one row, so the first table's row count tells
            // whether any Acmast row references the party.
            string strSQL = "SELECT TOP 1 PartyMastId FROM Acmast " + Settings.dbNoLockString + " WHERE PartyMastId ='" + SqlText.Quote(paraPartyMastID) + "'";

            //Executing the query
            DataSet dndResult;
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                dndResult = myDB.ExecuteDataset(myConnection, CommandType.Text, strSQL);
            }

            return dndResult;
        }



        #endregion

        #region getPartyNoByMemberNo
        /// <summary>
        /// To get PartyNo based on Memeber no
        /// </summary>
        /// <param name="acParentID">Member No Acmast parent Id</param>
        /// <param name="memberNo">Member No</param>
        /// <returns>Returns Partyno</returns>
        public string getPartyNoByMemberNo(string acParentID, string memberNo)
        {
            // Matches both the parent account and the member number text. The first matching row's
            // PartyNo is returned, or an empty string when nothing matches.
            string strSQL = "SELECT PartyNo FROM ShareViewAll " + Settings.dbNoLockString +
                " WHERE AcParentId ='" + SqlText.Quote(acParentID) + "' AND Account ='" + SqlText.Quote(memberNo) + "'";
            object outPartyNo;

            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                outPartyNo = myDB.ExecuteScalar(myConnection, CommandType.Text, strSQL);
            }

            return outPartyNo == null ? string.Empty : outPartyNo.ToString();

        }
        #endregion

        #region getPartyMastIDByPartyNo
        /// <summary>
        /// To get PartyMastId based on PartyNo
        /// </summary>
        /// <param name="partyNo">PartyNo</param>
        /// <returns>Returns PartyMastID</returns>
        public string getPartyMastIDByPartyNo(string partyNo)
        {
            // PartyNo must match exactly; if several rows share a number, only the first row
            // ExecuteScalar sees is used.
            string strSQL = "SELECT PartyMastId FROM PartyList " + Settings.dbNoLockString +
                " WHERE PartyNo ='" + SqlText.Quote(partyNo) + "'";
            object outPartyMastID;

            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                outPartyMastID = myDB.ExecuteScalar(myConnection, CommandType.Text, strSQL);
            }

            return outPartyMastID == null ? string.Empty : outPartyMastID.ToString();

        }

        #endregion

        #region getCustomerListByParentID
        /// <summary>
        /// Used to get the list of all parties with their member details
        /// </summary>
        /// <param name="strParentId">parent id</param>
        /// <returns>Returns dataset containg values</returns>
        public DataSet getCustomerListByParentID(string strParentId)
        {
            // Lists every PartyAll row joined to its PartyMem rows, with no WHERE clause. A party
            // with three member rows appears three times; one with none appears once, with null
            // member columns. Rows are ordered by VCNo, then by member Code.
            string strSql = "SELECT PartyAll.PartyMastId, PartyAll.dt, PartyAll.Pfix, PartyAll.Pzero, PartyAll.Vcno, PartyAll.Sfix," +
                  " PartyAll.PartyNo, PartyAll.Name, PartyAll.Prelation, PartyAll.Pname, PartyAll.DoorNo, PartyAll.Add1," +
                  " PartyAll.Add2, PartyAll.Add3, PartyAll.post, PartyAll.PinCode, PartyAll.sex, PartyAll.MobileNo," +
                  " PartyAll.VillageName, PartyAll.AreaName,partyall.TalukName " + " ,PartyAll.DistrictName," +
                  " PartyMem.name AS memName,PartyMem.PhoneCode,PartyMem.PhoneNo,PartyMem.Code" +
                  " FROM  PartyAll Left JOIN" +
                 " PartyMem ON PartyAll.PartyMastId = PartyMem.PartyMastId Order By PartyAll.VCNo,PartyMem.Code";

            DataSet dsDetails;
            DataBase myDB = new DataBase(_loginModel);

            using (IDbConnection myConnection = myDB.GetConnection())
            {
                dsDetails = myDB.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
            return dsDetails;
        }
        #endregion

        #region getIsExpired
        /// <summary>
        /// Checking whether the middle party is being expired or not
        /// </summary>
        /// <param name="partyMastID">Reference id of the party</param>
        /// <returns>returns IsExpired value</returns>
        public int getIsExpired(string partyMastID)
        {
            // The query has no R filter, so a PartyMast row is read whatever its R value.
            string strQry = "SELECT IsExpired FROM PartyMast " + Settings.dbNoLockString + " WHERE PartyMastID = '" + SqlText.Quote(partyMastID) + "'";

            object outT;

            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                outT = myDB.ExecuteScalar(myConnection, CommandType.Text, strQry);
            }

            // A missing party returns 0. Otherwise the IsExpired value is read back through its
            // string form and parsed as an int.
            return outT == null ? 0 : int.Parse(outT.ToString());
        }
        #endregion

        #region getPartyEligibleStatus
        /// <summary>
        /// Checking whether the middle party is being expired is T is being disabled or not
        /// </summary>
        /// <param name="partymastid">Reference id of the party</param>
        /// <returns>returns Date, IsExpired, T value and UCID</returns>
        public DataSet getPartyEligibleStatus(string partymastid)
        {
            // Returns Dt, IsExpired, T and UCId together, so a caller can test several status
            // fields with one query instead of calling getIsExpired and getIsDisabled separately.
            string strQry = "SELECT Dt,IsExpired,T,UCId FROM PartyMast " + Settings.dbNoLockString + " WHERE PartyMastID = '" + SqlText.Quote(partymastid) + "'";

            DataSet outDs;

            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                outDs = myDB.ExecuteDataset(myConnection, CommandType.Text, strQry);
            }

            return outDs;
        }

        #endregion

        #region getIsDisabled
        /// <summary>
        /// Checking whether the middle party is being disabled or not
        /// </summary>
        /// <param name="partyMastID">Reference id of the party</param>
        /// <returns>returns T value</returns>
        public int getIsDisabled(string partyMastID)
        {
            // T is read for the given party with no R filter, then returned as an int parsed from
            // its text form.
            string strQry = "SELECT T FROM PartyMast " + Settings.dbNoLockString + " WHERE PartyMastID = '" + SqlText.Quote(partyMastID) + "'";
            object outT;
            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                outT = myDB.ExecuteScalar(myConnection, CommandType.Text, strQry);
            }

            // A missing party returns 0, the same value as a party whose T is 0, so the result
            // alone cannot tell the two cases apart.
            return outT == null ? 0 : int.Parse(outT.ToString());
        }

        #endregion

        #region get introducer party id
        /// <summary>
        /// To get Introducer PartyID
        /// </summary>
        /// <param name="partyMastiD"></param>
        /// <returns></returns>
        public string getPartyIntroducerID(string partyMastiD)
        {

            // Only PartyMast rows with R = 0 count, so a party row with another R value returns an
            // empty string, just like a missing one.
            string strSQL = "SELECT IntroPartyId FROM PartyMast " + Settings.dbNoLockString +
                " WHERE R = 0 AND PartyMastId ='" + SqlText.Quote(partyMastiD) + "'";
            object oIntroID;
            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                oIntroID = myDB.ExecuteScalar(myConnection, CommandType.Text, strSQL);
            }

            return oIntroID == null ? string.Empty : oIntroID.ToString();

        }
        #endregion


        #region getPartyActiveStatus
        /// <summary>
        /// To get Active statues of Party
        /// </summary>
        /// <param name="partyMastID">Id</param>
        /// <returns>Returns dataset</returns>
        public DataSet getPartyActiveStatus(string partyMastID)
        {
            // Returns T and IsExpired for the party without the R filter used by
            // getPartyIntroducerID.
            string strQry = "SELECT T, IsExpired FROM PartyMast" + Settings.dbNoLockString + " WHERE PartyMastId ='" + SqlText.Quote(partyMastID) + "'";


            DataSet partyDS;

            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                partyDS = myDB.ExecuteDataset(myConnection, CommandType.Text, strQry);
            }

            return partyDS;
        }
        #endregion

        #region getPartyNote
        /// <summary>
        /// To get Notes of Party
        /// </summary>
        /// <param name="partyMastID">Id</param>
        /// <returns>Returns Remark</returns>
        public string getPartyNote(string partyMastID)
        {
            // Only PartyNote rows with R = 0 are read; if several exist, ExecuteScalar returns the
            // Remark of the first row only.
            string strQry = "SELECT Remark FROM PartyNote " + Settings.dbNoLockString + " WHERE R = 0 AND PartymastId ='" + SqlText.Quote(partyMastID) + "'";
            object partyNote;

            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                partyNote = myDB.ExecuteScalar(myConnection, CommandType.Text, strQry);
            }
            // Both null (no row) and DBNull (a row with no remark) produce an empty string.
            return (partyNote != null && partyNote != DBNull.Value) ? partyNote.ToString() : string.Empty;
        }

        #endregion

        #region getPartySex
        /// <summary>
        /// Get party sex
        /// </summary>
        /// <param name="partyMastID">party mast id</param>
        /// <returns>returns string value</returns>
        public string getPartySex(string partyMastID)
        {
            // No R or T filter is applied, so sex is read for any PartyMast row with this id.
            string strQry = "SELECT Sex FROM PartyMast " + Settings.dbNoLockString + " WHERE PartymastId ='" + SqlText.Quote(partyMastID) + "'";

            object outSex;

            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                outSex = myDB.ExecuteScalar(myConnection, CommandType.Text, strQry);
            }

            // A missing party and a null Sex column both return an empty string.
            return (outSex != null && outSex != DBNull.Value) ? outSex.ToString() : string.Empty;
        }
        #endregion

        #region updatePartyMemberNo
        /// <summary>
        /// update partyMember.
        /// </summary>
        /// <param name="memAcParentid">member parentAcmastId.</param>
        /// <param name="memAcMastID">member acmast ID.</param>
        /// <param name="partyMastID">party mast Id</param>
        /// <returns>true or false</returns>
        public bool updatePartyMemberNo(string memAcParentid, string memAcMastID, string partyMastID)
        {
            // Any exception in the body, including one from getAcPfix or GetEntrydt, is caught and
            // reported only as false.
            try
            {
                //Creating the objects
                AccountDB accountDB = new AccountDB(_loginModel);
                //Getting the pfix for memAcParentid
                string memAcParentPfix = accountDB.getAcPfix(memAcParentid);

                //Update Query
                string updatePartyMemberNoQry = "UPDATE PartyMast SET MemId = Acmast.AcmastId,MemHdID =Acmast.AcParentId,MemHdPfix ='" +
                        SqlText.Quote(memAcParentPfix) + "',MemNoPfix =Acmast.Pfix,MemNoPzero =Acmast.Pzero,MemNoVcno =Acmast.VcNo,MemNoSfix =Acmast.Sfix,MemberNo =Acmast.Account,MemShortAc = Acmast.AccountK" +
                        " FROM Partymast INNER JOIN Acmast ON PARTYMAST.PARTYMASTID = ACMAST.Partymastid " +
                        " WHERE  acmast.r = 0 and acmast.isclosed = 0 AND ACMAST.ACPARENTID = '" + SqlText.Quote(memAcParentid) + "'";

                // The UPDATE copies each matching Acmast row's id, parent, number parts, account
                // text and AccountK into the PartyMast row that shares its PartyMastId. MemHdPfix
                // takes the parent's prefix fetched above instead. Without the optional filters,
                // it covers every open (isclosed = 0) account with R = 0 under memAcParentid.
                if (!string.IsNullOrEmpty(memAcMastID))
                {
                    updatePartyMemberNoQry = updatePartyMemberNoQry + " AND ACMAST.ACMASTID ='" + SqlText.Quote(memAcMastID) + "'";
                }

                // A partyMastID narrows the update to that party. Both filters can be combined;
                // leaving both empty means every party holding such an account.
                if (!string.IsNullOrEmpty(partyMastID))
                {
                    updatePartyMemberNoQry = updatePartyMemberNoQry + " AND PARTYMAST.PARTYMASTID ='" + SqlText.Quote(partyMastID) + "'";
                }

                // Built inside the try, so failures here and in the GetEntrydt call below are also
                // caught.
                DataBase myDB = new DataBase(_loginModel);
                // Fills in AcSubId and AcHeadId on surity rows that have none yet. It stamps edt
                // with the entry date from GetEntrydt, passed through Utility.CleanDateTime. Rows
                // that already have an AcSubId are left alone.
                string surityUpdate =
                    " UPDATE surity SET acsubid = Acmast.AcmastId,AcHeadId =Acmast.AcParentId, edt= '" + Utility.CleanDateTime(myDB.GetEntrydt().ToString()) + "'" +
                    " FROM  surity INNER JOIN Acmast ON surity.PARTYMASTID = ACMAST.Partymastid " +
                    "  and ACMAST.ACPARENTID = '" + SqlText.Quote(memAcParentid) + "' where surity.AcSubId  is null ";

                // The same optional narrowing as the PartyMast update, applied on the surity side.
                if (!string.IsNullOrEmpty(memAcMastID)) surityUpdate += " AND ACMAST.ACMASTID ='" + SqlText.Quote(memAcMastID) + "'";
                if (!string.IsNullOrEmpty(partyMastID)) surityUpdate += " AND surity.PARTYMASTID ='" + SqlText.Quote(partyMastID) + "'";

                // Both statements run on one connection without a transaction, PartyMast first. If
                // the surity update throws, PartyMast changes already made stay in place and the
                // method returns false.
                using (IDbConnection myConnection = myDB.GetConnection())
                {
                    //Executing the Query
                    myDB.ExecuteNonQuery(myConnection, CommandType.Text, updatePartyMemberNoQry);
                    myDB.ExecuteNonQuery(myConnection, CommandType.Text, surityUpdate);
                }


                // True only means neither statement threw; it says nothing about how many rows
                // changed, which may be zero.
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region getSHGPromoters
        /// <summary>
        /// to get Details of ShgPromoters Type=2
        /// </summary>
        /// <returns>Returns dataset</returns>
        public DataSet getSHGPromoters()
        {
            // Selects Type 2 rows with R and T both 0, sorted by name; getSHGFedaration runs the
            // same query for Type 1.
            string getShgCollectorQry = "SELECT ShgPromoterID, name FROM ShgPromoter " +
                       Settings.dbNoLockString + " WHERE Type = 2 AND (R = 0) AND (T = 0)  " +
                       " ORDER BY NAME";

            DataSet dsShgPromoters;

            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                dsShgPromoters = myDB.ExecuteDataset(myConnection, CommandType.Text, getShgCollectorQry);
            }
            return dsShgPromoters;
        }

        #endregion

        #region getSHGFedaration

        /// <summary>
        /// To get SHGFedaration Details of ShgPromoters Type=1
        /// </summary>
        /// <returns>Returns dataset</returns>
        public DataSet getSHGFedaration()
        {
            // Same shape as getSHGPromoters, differing only in Type = 1.
            string getShgFedarationQry = "SELECT ShgPromoterID, name FROM ShgPromoter " +
                       Settings.dbNoLockString + " WHERE Type = 1 AND (R = 0) AND (T = 0)  " +
                       " ORDER BY NAME";

            DataSet dsShg;

            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                dsShg = myDB.ExecuteDataset(myConnection, CommandType.Text, getShgFedarationQry);
            }

            return dsShg;

        }
        #endregion

        #region getNameK

        /// <summary>
        /// get name in the local language
        /// </summary>
        /// <param name="partymastid">partymastid</param>
        /// <returns>local language name</returns>
        public string getNameK(string partymastid)
        {

            // PartyMastK is read without Settings.dbNoLockString, and only for rows with R and T
            // both 0.
            string getNameQry = "SELECT namek from PartyMastK WHERE Partymastid ='" + SqlText.Quote(partymastid) + "' AND R = 0 AND T = 0";

            object nameK;
            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                nameK = myDB.ExecuteScalar(myConnection, CommandType.Text, getNameQry);
            }

            // A missing row (null) and a null name (DBNull) both return an empty string.
            if (nameK == null || nameK == DBNull.Value)
            {
                return string.Empty;
            }
            else
            {
                return nameK.ToString();
            }

        }
        #endregion

        #region TDSDeductParty
        /// <summary>
        /// check whether TDS is deducted for this party or not
        /// </summary>
        /// <param name="partyMastId">partyMast Id</param>
        /// <returns>returns bool value</returns>
        public bool isTDSDeductedParty(string partyMastId)
        {
            // Looks for any VoTDS row with TdsCr above zero where the party appears either as
            // PartyMastId or as PriPartyMastId; TOP 1 stops after the first such row.
            string GetAmountDetailsQry = "SELECT TOP 1 TDSCR FROM VoTDS "
            + Settings.dbNoLockString +
            " WHERE TdsCr > 0 AND (PartyMastId ='" + SqlText.Quote(partyMastId) + "' OR PriPartyMastId ='" + SqlText.Quote(partyMastId) + "')";
            object TDSAmtObj;
            decimal TDSAmt;

            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                TDSAmtObj = myDB.ExecuteScalar(myConnection, CommandType.Text, GetAmountDetailsQry);
            }

            // No row gives zero. The WHERE clause requires TdsCr > 0, so any row found parses to a
            // positive amount, and the result is true exactly when such a row exists.
            TDSAmt = TDSAmtObj == null ? decimal.Zero : decimal.Parse(TDSAmtObj.ToString());

            //Return True if Any Amt.
            return TDSAmt == decimal.Zero ? false : true;
        }
        #endregion
        #region getPanNO
        /// <summary>
        /// to get panNO
        /// </summary>
        /// <param name="partymastid">parrtyMast ID</param>
        /// <param name="myconnection">myconnection</param>
        /// <param name="mytran">mytran</param>
        /// <returns>returns panno</returns>
        public string getPanNO(string partymastid, IDbConnection myconnection, IDbTransaction mytran)
        {
            string getPanNo = "select PanNo from PartyMast " + Settings.dbNoLockString + " WHERE Partymastid ='" + SqlText.Quote(partymastid) + "'";
            object outPanNo;
            DataBase myDB = new DataBase(_loginModel);
            // Same three-way choice as getPriPartyMastID: its own connection when both are null,
            // the transaction when one is given, otherwise the caller's connection.
            if (myconnection == null && mytran == null)
            {
                //Executing the query
                using (IDbConnection myConnection = myDB.GetConnection())
                {
                    outPanNo = myDB.ExecuteScalar(myConnection, CommandType.Text, getPanNo);
                }

            }
            else
            {
                if (mytran != null)
                {
                    outPanNo = myDB.ExecuteScalar(mytran, CommandType.Text, getPanNo);
                }
                else
                {
                    outPanNo = myDB.ExecuteScalar(myconnection, CommandType.Text, getPanNo);
                }

            }

            // No row gives an empty string, and a null PanNo also reads as empty, because
            // DBNull.ToString returns an empty string.
            return outPanNo == null ? string.Empty : outPanNo.ToString();
        }
        #endregion
        #region getGSTNoByPasrtyMastID
        /// <summary>
        /// to get GSTNo
        /// </summary>
        /// <param name="partyMastID">parrtyMast ID</param>
        /// <returns>returns GSTno</returns>
        public string getGSTNoByPasrtyMastID(string partyMastID)
        {
            string getPanNo = "SELECT GstNo FROM Partyextra " + Settings.dbNoLockString + " WHERE PartyMastId ='" + SqlText.Quote(partyMastID) + "'";
            object outGSTNo;
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                outGSTNo = myDB.ExecuteScalar(myConnection, CommandType.Text, getPanNo);
            }

            // Reads GstNo from Partyextra by exact PartyMastId; null and DBNull both give an empty
            // string.
            return (outGSTNo != null && outGSTNo != DBNull.Value) ? outGSTNo.ToString() : string.Empty;
        }
        #endregion

        #region getMobileNo
        /// <summary>
        /// get mobile no of party
        /// </summary>
        /// <param name="partymastid">id of party</param>
        /// <returns>returns mobile</returns>
        public string getMobileNoByPartyMastId(string partymastid)
        {
            // Only a party with R and T both 0 returns a number; a party with either flag set
            // returns an empty string, like a missing one.
            string getMobNo = "SELECT MobileNo from PartyMast WHERE Partymastid ='" + SqlText.Quote(partymastid) + "' AND R = 0 AND T = 0";

            object outMoblieNo;
            //Executing the query
            DataBase myDB = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDB.GetConnection())
            {
                outMoblieNo = myDB.ExecuteScalar(myConnection, CommandType.Text, getMobNo);
            }

            // Null means no qualifying row and DBNull means an empty MobileNo column; both become
            // an empty string.
            if (outMoblieNo == null || outMoblieNo == DBNull.Value)
            {
                return string.Empty;
            }
            else
            {
                return outMoblieNo.ToString();
            }

        }
        #endregion

        #region getAadharNo
        /// <summary>
        /// to get AadharNO
        /// </summary>
        /// <param name="partymastid">parrtyMast ID</param>
        /// <param name="myconnection">myconnection</param>
        /// <param name="mytran">mytran</param>
        /// <returns>returns aadharno</returns>
        public string getAadharNO(string partymastid, IDbConnection myconnection, IDbTransaction mytran)
        {
            // AadharIDNo is read from PartyExtra. The connection choice follows the same three
            // cases as getPanNO.
            string getAadharno = "select AadharIDNo from PartyExtra " + Settings.dbNoLockString + " WHERE Partymastid ='" + SqlText.Quote(partymastid) + "'";
            object outAadharNo;
            DataBase myDB = new DataBase(_loginModel);
            if (myconnection == null && mytran == null)
            {
                //Executing the query
                using (IDbConnection myConnection = myDB.GetConnection())
                {
                    outAadharNo = myDB.ExecuteScalar(myConnection, CommandType.Text, getAadharno);
                }

            }
            else
            {
                if (mytran != null)
                {
                    outAadharNo = myDB.ExecuteScalar(mytran, CommandType.Text, getAadharno);
                }
                else
                {
                    outAadharNo = myDB.ExecuteScalar(myconnection, CommandType.Text, getAadharno);
                }

            }

            // A missing row gives an empty string; a null AadharIDNo does too, through
            // DBNull.ToString.
            return outAadharNo == null ? string.Empty : outAadharNo.ToString();
        }
        #endregion
    }
}
