/*
 * Reads and writes PlaceMast rows and queries the Village, Country, State, District, Taluk and
 * LocSec sources for lookup lists. post stamps a new row with a transaction number and readies the
 * dataset. Inside one ReadCommitted transaction it then rejects a duplicate name under the same
 * parent, tracks the change, copies the place name into the log row, writes the data and the HO
 * copy, and commits. Every other method builds one SELECT with the Settings hint string after each
 * table name, runs it on a fresh connection from a DataBase built from the stored login model, and
 * returns a DataSet or one value.
 */
using System;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common;
using Common.Model;

namespace DataAccess
{
    public class PlaceMastDB
    {
        /// <summary>
        /// Login model passed to every DataBase helper and to TranDB; it is set only in the
        /// constructor.
        /// </summary>
        private LoginModel _loginModel { get; set; }
        public PlaceMastDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Saves the first PlaceMast row for the given entry mode and returns true after commit.
        /// The dataset must hold a PlaceMast row and a LogMast row at index 0. Any failure is
        /// rethrown as a DALException whose message is the original message followed by '
        /// [Updatefailure]'.
        /// </summary>
        public bool post(PlaceMastDS ds, EntryEnum entry)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            IDbTransaction tran = null;

            try
            {
                // Only ADD gets a fresh TNO; other entry modes leave the row's TNO as it is.
                if (entry == EntryEnum.ADD)
                {
                    replanceTranNo(ds);
                }

                // Preparation runs before the connection opens, so a failure here throws while
                // tran is still null and the finally block has nothing to dispose.
                myDataBase.prepareDsForUpdation(ds, "PlaceMast", entry);

                using (IDbConnection myConnection = myDataBase.GetConnection())
                {
                    tran = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                    // The name check runs inside the transaction, before anything is tracked or
                    // written.
                    if (validatePlaceName(ds.Tables["PlaceMast"].Rows[0], entry, tran, myDataBase) == false)
                    {
                        // Caught below and rethrown, so the caller sees the message 'DUPLICATE
                        // PLACE NAME [Updatefailure]'.
                        throw new Exception("DUPLICATE PLACE NAME");
                    }
                    myDataBase.TrackUpdate(ds, entry, tran, "PlaceMast", "PlaceMastId");
                    // Copies the place name into the first LogMast row after TrackUpdate and
                    // before UpdateDataset writes the dataset. A dataset without a LogMast row
                    // throws here and is wrapped like any other failure.
                    ds.Tables["LogMast"].Rows[0]["LogDesc"] = ds.Tables["PlaceMast"].Rows[0]["PlaceName"];
                    myDataBase.UpdateDataset(ds, entry, tran, "PlaceMast", "PlaceMastId");
                    myDataBase.UpdateDataForHO(ds, entry, tran, "PlaceMast", "PlaceMastId");
                    tran.Commit();
                    return true;
                }

            }
            catch (Exception err)
            {
                throw new DALException(err.Message + " [Updatefailure]", err, ds);
            }
            finally
            {
                // Reached on success and failure alike; when the commit line was not reached, the
                // transaction is disposed uncommitted.
                if (tran != null)
                {
                    tran.Dispose();
                }
            }
        }

        #region FillFunctions
        /// <summary>
        /// Fills the dataset with the PlaceMast data whose PlaceMastId equals the given id, on a
        /// connection disposed when the fill returns.
        /// </summary>
        public void fillByID(PlaceMastDS ds, string placeMastId)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataBase.FillDatasetByID(ds, myConnection, "PlaceMastId", placeMastId);
            }
        }
        #endregion

        /// <summary>
        /// Overwrites TNO on the first PlaceMast row with a value from TranDB.getTranNo. That call
        /// receives only the login model, not the save transaction, and it runs before the
        /// connection for the save is opened.
        /// </summary>
        private void replanceTranNo(PlaceMastDS ds)
        {
            string tno = TranDB.getTranNo(_loginModel);

            DataRow myPlaceMastRow;
            myPlaceMastRow = ds.Tables["PlaceMast"].Rows[0];
            myPlaceMastRow["TNO"] = tno;
        }
        
        /// <summary>
        /// Returns false when a PlaceMast row with the same parent and name already exists; an
        /// empty PlaceName skips the check and passes. For ADD any match fails, while for other
        /// modes a match passes only when it is this row's own PlaceMastId. Example: renaming row
        /// 'A' to a name that row 'B' has under the same parent returns false.
        /// </summary>
        private bool validatePlaceName(DataRow myPlaceMastRow, EntryEnum entry, IDbTransaction tran, DataBase dataBase)
        {
            bool myStatus = true;
            if (myPlaceMastRow["PlaceName"].ToString() != string.Empty)
            {
                string myPlaceMastID = getPlaceMastID(myPlaceMastRow, tran, dataBase);

                if (myPlaceMastID != null && myPlaceMastID != string.Empty)
                {
                    if (entry == EntryEnum.ADD)
                    {
                        myStatus = false;
                    }
                    else if (myPlaceMastID != myPlaceMastRow["PlaceMastId"].ToString())
                    {
                        myStatus = false;
                    }
                }
            }
            return myStatus;
        }
        private string getPlaceMastID(DataRow myPlaceMastRow, IDbTransaction tran, DataBase dataBase)
        {
            string myPlaceMastID;
            // The parent id is quote-doubled by escapeSql while the name goes through
            // Utility.CleanString. Only rows with R = 0 are considered, and the query is not
            // limited by T.
            string mySelectQry = "SELECT PlaceMastId, PlaceName FROM Placemast " + Settings.dbNoLockString + " WHERE Placemast.PlaceParentId = '" + escapeSql(myPlaceMastRow["PlaceParentId"].ToString()) +
                                    "' AND Placemast.PlaceName ='" + Utility.CleanString(myPlaceMastRow["PlaceName"].ToString()) + "' AND R = 0";
            // The scalar is cast to string and treated as the matching id; runs on the caller's
            // transaction.
            myPlaceMastID = (string)dataBase.ExecuteScalar(tran, CommandType.Text, mySelectQry);
            return myPlaceMastID;
        }

        private static string escapeSql(string value)
        {
            // Doubles each single quote so the value fits inside a quoted SQL literal; null is
            // returned unchanged.
            return value == null ? value : value.Replace("'", "''");
        }

        #region getRowByPAIAN

        /// <summary>
        /// Returns the PlaceMastId for an exact name among rows with T = 0 and R = 0. The result is
        /// cast directly, without the empty-string mapping the other lookups use.
        /// </summary>
        public string getIdByName(string paraName, string parentId)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            string mySelectQry = "SELECT placemast.PlaceMastId FROM placemast  " + Settings.dbNoLockString + " WHERE (T = 0) AND (R = 0) AND PlaceName = '" + escapeSql(paraName) + "'";
            // A null parentId also passes this test; escapeSql returns null and concatenating null
            // adds nothing, so the clause becomes PlaceParentId = ''.
            if (parentId != string.Empty)
            {
                mySelectQry += " AND PlaceParentId = '" + escapeSql(parentId) + "'";
            }
            string PlaceMastId;
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                //Passign the Query To Method ExecuteScalar
                PlaceMastId = (string)myDataBase.ExecuteScalar(myConnection, CommandType.Text, mySelectQry);
            }
            return PlaceMastId;

        }

        /// <summary>
        /// Lists every village with its taluk, district, state and country names, sorted by place
        /// name.
        /// </summary>
        public DataSet getVillageList()
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            string mySelectQry = "SELECT villageId,placename,talukname,districtname,statename, countryname FROM village  " + Settings.dbNoLockString + "  ORDER BY placename ";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        /// <summary>
        /// The left join keeps villages whose PHId matches no LocSec row; for those BrName comes
        /// back null.
        /// </summary>
        public DataSet getVillageListWithLoc()
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            string mySelectQry = "SELECT village.villageId,village.placename,LocSec.Name AS BrName FROM village  " + Settings.dbNoLockString
                + " LEFT OUTER JOIN LocSec " + Settings.dbNoLockString + " ON village.PHId = LocSec.LocSecId ORDER BY village.placename ";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        /// <summary>
        /// Prefix search: the % appended after the escaped name matches every place name that
        /// starts with it, so an empty name matches all villages.
        /// </summary>
        public DataSet getVillageListByName(string paraVillageName)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            string mySelectQry = "SELECT placename,talukname,districtname,statename,countryname, villageId FROM"
                + "  Village " + Settings.dbNoLockString
                + "  WHERE placename like '" + escapeSql(paraVillageName) + "%' ORDER BY placename";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        /// <summary>
        /// Lists the villages whose locid equals the given value, with their taluk to country
        /// names.
        /// </summary>
        public DataSet getVillageListByLocId(string paraLocId)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            string mySelectQry = "SELECT placename,talukname,districtname,statename,countryname, villageId"
                + " FROM village  " + Settings.dbNoLockString
                + " WHERE locid = '" + escapeSql(paraLocId) + "' ORDER BY placename";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        /// <summary>
        /// Exact-name counterpart of getVillageListByName, returning the same columns in the same
        /// order.
        /// </summary>
        public DataSet getByVillageName(string paraVillageName)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            string mySelectQry = "SELECT placename,talukname,districtname,statename,countryname, villageId"
                + " FROM village  " + Settings.dbNoLockString
                + " WHERE PlaceName = '" + escapeSql(paraVillageName) + "' ORDER BY placename";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        /// <summary>
        /// Also returns the taluk, district, state and country ids. The condition is placed after
        /// WHERE as passed, so it must be a complete, non-empty SQL condition.
        /// </summary>
        public DataSet getVillageListByCondi(string paraCondi)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            string mySelectQry = "SELECT talukid,DistrictId,StateId,CountryId,villageId,placename, talukname,districtname,statename,countryname FROM village  " + Settings.dbNoLockString + " WHERE " + paraCondi + " ORDER BY placename ";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        /// <summary>
        /// Lists id and name of the villages whose talukid equals the given value.
        /// </summary>
        public DataSet getVillageListByTalukID(string paraTalukID)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            string mySelectQry = "SELECT villageId,placename FROM village  " + Settings.dbNoLockString + " WHERE talukid = '" + escapeSql(paraTalukID) + "' ORDER BY placename ";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        /// <summary>
        /// The given id is compared with villageId in Village; returns id and name only.
        /// </summary>
        public DataSet getVillageListByID(string placeMastId)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            string mySelectQry = "SELECT villageId,placename FROM village  " + Settings.dbNoLockString + " WHERE villageId = '" + escapeSql(placeMastId) + "'";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        public DataSet getCountryList()
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            // Excludes the row whose countryid is '#ROOT'; every other country is listed by name.
            string mySelectQry = "SELECT countryid,placename FROM Country  " + Settings.dbNoLockString + " WHERE (countryid <> '#ROOT') ORDER BY placename ";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        public DataSet getStateList()
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            // Lists all states with their Code column; unlike getStateListByCountryID there is no
            // filter.
            string mySelectQry = "SELECT StateId,placename,Code FROM State  " + Settings.dbNoLockString + " ORDER BY placename ";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        public DataSet getStateListByCountryID(string paraCountryID)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            // States are linked to a country through PlaceParentId.
            string mySelectQry = "SELECT StateId,placename FROM State  " + Settings.dbNoLockString + " WHERE PlaceParentId= '" + escapeSql(paraCountryID) + "' ORDER BY placename ";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        public DataSet getStateListByID(string stateID)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            // Returns id and name of the state with this StateId.
            string mySelectQry = "SELECT StateId,placename FROM State  " + Settings.dbNoLockString + " WHERE StateId = '" + escapeSql(stateID) + "'";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        /// <summary>
        /// Lists districts. Only a null filter skips the WHERE clause; any other value, including
        /// an empty string, is appended after WHERE as given, and ORDER BY is added in both cases.
        /// </summary>
        public DataSet getDistrictList(string filterString)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            string mySelectQry = "SELECT DistrictId,placename FROM District  " + Settings.dbNoLockString;
            if (filterString != null)
            {
                mySelectQry = mySelectQry + " WHERE " + filterString;
            }
            mySelectQry += " ORDER BY placename";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        public DataSet getDistrictListByStateID(string paraStateID)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            // Districts are linked to a state through PlaceParentId.
            string mySelectQry = "SELECT DistrictId,placename FROM District  " + Settings.dbNoLockString + " WHERE PlaceParentId= '" + escapeSql(paraStateID) + "' ORDER BY placename ";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        public DataSet getDistrictListByID(string districtID)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            // Returns id and name of the district with this DistrictId.
            string mySelectQry = "SELECT DistrictId,placename FROM District  " + Settings.dbNoLockString + " WHERE DistrictId= '" + escapeSql(districtID) + "'";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        public DataSet getTalukList()
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            // Lists every taluk by name, with no filter.
            string mySelectQry = "SELECT talukid,placename FROM Taluk  " + Settings.dbNoLockString + " ORDER BY placename ";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        public DataSet getTalukListByState(string stateFilterString)
        {
            // Joins each Taluk to its District through Taluk.PlaceParentId, so the caller's
            // condition can filter on District columns. The condition is inserted after WHERE
            // unchanged.
            string mySelectQry = "SELECT Taluk.talukid, Taluk.PlaceName " +
                " FROM Taluk " + Settings.dbNoLockString + " INNER JOIN " +
                " District " + Settings.dbNoLockString + " ON Taluk.PlaceParentId = District.DistrictId " +
                " WHERE " + stateFilterString + " ORDER BY Taluk.PlaceName";
            DataSet myDataSet;
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        public DataSet getTalukListByName(string strPlaceName)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            // Prefix search on taluk names, built the same way as getVillageListByName.
            string mySelectQry = "SELECT talukid,placename FROM Taluk  " + Settings.dbNoLockString + " where placename like '" + escapeSql(strPlaceName) + "%' ORDER BY placename ";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        public DataSet getTalukListByDistrictID(string paraDistID)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            // Taluks are linked to a district through PlaceParentId.
            string mySelectQry = "SELECT talukid,placename FROM Taluk  " + Settings.dbNoLockString + " WHERE PlaceParentId= '" + escapeSql(paraDistID) + "' ORDER BY placename ";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        public DataSet getTalukListByID(string talukID)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            // Returns id and name of the taluk with this talukid.
            string mySelectQry = "SELECT talukid,placename FROM Taluk  " + Settings.dbNoLockString + " WHERE talukid= '" + escapeSql(talukID) + "'";
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        public string getTalukIDByPlaceMastID(string paraPlaceMastID)
        {
            // Returns the TalukId of the village with this villageId, or an empty string when
            // nothing or a DB null comes back.
            string mySelectQry = "SELECT TalukId FROM Village  " + Settings.dbNoLockString + " WHERE villageId ='" + escapeSql(paraPlaceMastID) + "'";
            object myObject;
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                //Passign the Query To Method ExecuteScalar
                myObject = myDataBase.ExecuteScalar(myConnection, CommandType.Text, mySelectQry);
            }
            return ((myObject == null) || (myObject == DBNull.Value)) ? string.Empty : myObject.ToString();

        }

        public string getByID(string placemastId)
        {
            DataBase myDataBase = new DataBase(_loginModel);
            // Returns the placeparentId of the PlaceMast row with this id among rows with T = 0
            // and R = 0. The scalar is cast directly, with no empty-string mapping.
            string mySelectQry = "SELECT placemast.placeparentId from placemast  " + Settings.dbNoLockString + " WHERE (T = 0) AND (R = 0) AND placemastId = '" + escapeSql(placemastId) + "'";
            string placeparentId;
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                //Passign the Query To Method ExecuteScalar
                placeparentId = (string)myDataBase.ExecuteScalar(myConnection, CommandType.Text, mySelectQry);
            }
            return placeparentId;
        }

        public string getPlaceMastIdByVillageandParentid(string villageName, string ParentID)
        {
            // Trims the village name but not the parent id, and applies no R or T filter; a null
            // villageName throws at Trim before any query runs.
            string mySelectQry = "SELECT PlaceMastID FROM PlaceMast  " + Settings.dbNoLockString + " WHERE  Placename = '" + escapeSql(villageName.Trim()) + "' and placeParentid = '" + escapeSql(ParentID) + "'";
            object myObject;
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                //Passign the Query To Method ExecuteScalar
                myObject = myDataBase.ExecuteScalar(myConnection, CommandType.Text, mySelectQry);
            }
            // A missing or null PlaceMastID becomes an empty string.
            return ((myObject == null) || (myObject == DBNull.Value)) ? string.Empty : myObject.ToString();
        }

        public DataSet getVillageTqDistList()
        {
            // Lists every village with its location names, with no filter and no ordering.
            string mySelectQry = "SELECT villageId, PlaceName, talukname, DistrictName, StateName, CountryName "
                    + "  FROM Village  " + Settings.dbNoLockString;
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }

        public string getDistictIDByPlaceMastID(string paraPlaceMastID)
        {
            // Returns the DistrictId of the village with this villageId, or an empty string when
            // nothing or a DB null comes back.
            string mySelectQry = "SELECT DistrictId FROM Village  " + Settings.dbNoLockString + " WHERE villageId ='" + escapeSql(paraPlaceMastID) + "'";
            object myObject;
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myObject = myDataBase.ExecuteScalar(myConnection, CommandType.Text, mySelectQry);
            }
            return ((myObject == null) || (myObject == DBNull.Value)) ? string.Empty : myObject.ToString();
        }

        public string getPlaceNameById(string placeMastID)
        {
            // Only rows with R = 0 are searched; otherwise the result is an empty string.
            string mySelectQry = "SELECT PlaceName FROM placemast  " + Settings.dbNoLockString + " WHERE R = 0 AND PlaceMastId ='" + escapeSql(placeMastID) + "'";
            object myObject;
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myObject = myDataBase.ExecuteScalar(myConnection, CommandType.Text, mySelectQry);
            }
            return ((myObject == null) || (myObject == DBNull.Value)) ? string.Empty : myObject.ToString();
        }

        /// <summary>
        /// Overload of the parameterless getVillageList that returns only the village with this
        /// villageId, without ordering.
        /// </summary>
        public DataSet getVillageList(string villageID)
        {
            string mySelectQry = "SELECT villageId, PlaceName, Talukname, DistrictName, StateName, CountryName "
                                + " FROM Village  " + Settings.dbNoLockString
                                + "  WHERE villageId ='" + escapeSql(villageID) + "'";
            DataBase myDataBase = new DataBase(_loginModel);
            DataSet myDataSet;
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                myDataSet = myDataBase.ExecuteDataset(myConnection, CommandType.Text, mySelectQry);
            }
            return myDataSet;
        }
        public string getTalukNameByTalukid(string placemastID)
        {
            // Reads PlaceName from the PlaceMast row with the trimmed id, provided its type is 4.
            // An id of another type gives an empty string, and a null id throws at Trim.
            string mySelectQry = "SELECT PlaceName FROM PlaceMast  " + Settings.dbNoLockString + " WHERE  placemastid = '" + escapeSql(placemastID.Trim()) + "' and type = 4 ";
            object myObject;
            DataBase myDataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = myDataBase.GetConnection())
            {
                //Passign the Query To Method ExecuteScalar
                myObject = myDataBase.ExecuteScalar(myConnection, CommandType.Text, mySelectQry);
            }
            return ((myObject == null) || (myObject == DBNull.Value)) ? string.Empty : myObject.ToString();
        }
        #endregion

    }
}
