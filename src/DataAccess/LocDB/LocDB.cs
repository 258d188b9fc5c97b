/*
 * Reads and writes location and section records in the LocSec table and the tables joined to it,
 * for the login context passed to the constructor. Most methods build a SQL text command by
 * concatenating strings, create a DataBase helper from that login model, and run the command. Some
 * run it on a connection they open and dispose themselves; others use a connection or transaction
 * the caller passes in and leave it open. post is the one write path: in a single ReadCommitted
 * transaction it saves the record and its log row and makes sure a matching FinPeriod row exists.
 * Lookups return DataSets, scalars turned into strings or ints, or flags; some return an empty
 * string when no row is found, while others convert the scalar directly and fail on a missing row.
 */
#region

using System;
using System.Data;
using Common;
using Common.Model;

#endregion

namespace DataAccess
{
    public class LocDB
    {
        /// <summary>
        /// Login context for every query: each DataBase, UserDB and VPN_HelperDB helper here is
        /// built from it. Methods also read the current location id, SDID, the user's home location
        /// and the user's sDIDTranFilter from it.
        /// </summary>
        private LoginModel _loginModel { get; set; }

        public LocDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Saves the location/section in ds inside one transaction and returns true once it
        /// commits. Any failure inside the try is rethrown as a DALException that carries ds. Only
        /// row 0 of the locSec and LogMast tables is read or changed, so the record to save must be
        /// in that row of each. entry goes to every locSec update call; the head-office FinPeriod
        /// copy is always sent as Insert.
        /// </summary>
        public bool post(LocDS ds, EntryEnum entry)
        {
            //Procedure : To post location/section.
            // Create new dataset to use for update
            var dataForHoDS = new System.Data.DataSet();
            var data = new DataBase(_loginModel);

            // Row 0 must exist. An empty locSec table throws here, before the try block, so that
            // error is not wrapped in DALException.
            var localdr = ds.Tables["locSec"].Rows[0];

            // Set date 
            //
            var strFromDt = Utility.CleanDate(localdr["yearStartDt"].ToString());
            // The cleaned start and end strings go into SQL text and must also parse with
            // DateTime.Parse below. A value that does not parse throws a FormatException before
            // the try, so it is not wrapped either.
            var strToDt = Utility.CleanDate(localdr["YearEndDt"].ToString());
            var strEDt = Utility.CleanDateTime((localdr["EDt"]).ToString());

            // Financial Year default
            //
            var strFinIdSQL = "SELECT FinPeriodId FROM FinPeriod WHERE     (R = 0) AND (T = 0) AND YearStartDt ='" + strFromDt + "' AND YearEndDt ='"+strToDt+"'";

            // The FinPeriod key is #F plus the last two digits of the start year and of the end
            // year. A start year ending in 23 and an end year ending in 24 give #F2324. The Length
            // - 2 Substring takes the final two characters, which works for any year with at least
            // two digits.
            var strFinPeriodId = "#F";
            var strYrStart = DateTime.Parse(strFromDt).Year.ToString();
            var strYrStartLeft1 = strYrStart.Length;

            var myDate = DateTime.Parse(strToDt);
            var strYrEnd = myDate.Year.ToString();
            var strYrEndLeft1 = strYrEnd.Length;

            strFinPeriodId += strYrStart.Substring(strYrStartLeft1 - 2, 2);
            strFinPeriodId += strYrEnd.Substring(strYrEndLeft1 - 2, 2);

            // The insert text is built up front but runs only if the lookup inside the transaction
            // finds no period with these exact dates. The login's location id fills both LocId and
            // phid, and EDt comes from the record's own EDt column.
            var strInsFinPeriodId =
                "INSERT INTO FinPeriod (FinPeriodId,YearStartDt,YearEndDt,LocId,EDt,phid) VALUES ('" + strFinPeriodId +
                "','" + strFromDt + "','" + strToDt + "','" + _loginModel.LocModel.locationID + "','" + strEDt + "','" +
                _loginModel.LocModel.locationID + "')";

            // Replace LogDesc with LocSecId
            //
            ds.Tables["LogMast"].Rows[0]["LogDesc"] = ds.Tables["locSec"].Rows[0]["locSecId"];

            // Prepare dataset for updation
            //
            data.prepareDsForUpdation(ds, "locSec", entry);

            // By this point LogMast row 0 holds the locSecId in LogDesc and ds has gone through
            // prepareDsForUpdation for locSec. Both steps happen before ds reaches the
            // transactional calls below.
            System.Data.DataSet tmpDs;
            IDbTransaction tran = null;

            try
            {
                using (IDbConnection conn = data.GetConnection())
                {
                    //This is a transaction. be very careful that youf readOnly is ReadCommitted
                    tran = conn.BeginTransaction(IsolationLevel.ReadCommitted);
                    // The three locSec calls run in a fixed order (TrackUpdate, UpdateDataset,
                    // UpdateDataForHO), all keyed on locSecId and all on tran. None of them is
                    // committed unless the later Commit runs.
                    data.TrackUpdate(ds, entry, tran, "locSec", "locSecId");
                    // Update dataset
                    data.UpdateDataset(ds, entry, tran, "locSec", "locSecId");

                    // Update dataset for ho
                    data.UpdateDataForHO(ds, entry, tran, "locSec", "locSecId");

                    // FinPeriodId
                    tmpDs = data.ExecuteDataset(tran, CommandType.Text, strFinIdSQL);

                    // When the lookup for a FinPeriod with the same start and end dates returns no
                    // rows, the prepared insert runs in the same transaction.
                    if (tmpDs.Tables[0].Rows.Count == 0 || tmpDs.Tables[0] == null)
                    {
                        //InsertFinPeriod
                        data.ExecuteNonQuery(tran, CommandType.Text, strInsFinPeriodId);
                    }

                    // The FinPeriod data is then loaded into a fresh dataset through VPN_HelperDB,
                    // using the record's EDt and the same transaction. It is passed to
                    // UpdateDataForHO as an Insert whether or not a new period was inserted above.
                    fillDSForHO(dataForHoDS, "FinPeriod",strEDt, tran);
                    data.UpdateDataForHO(dataForHoDS, EntryEnum.Insert, tran, "FinPeriod", "FinPeriodId");
					
                    // Commit is reached only if every call above returned without throwing. The
                    // connection is disposed as the using block ends in either case.
                    tran.Commit();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Keeps the original exception as the inner exception and attaches ds, adding the
                // [Update failure] marker to the message.
                var dalException = new DALException(ex.Message + " [Update failure] ", ex, ds);
                throw dalException;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Hands the work to VPN_HelperDB with the same login model, filling dataForHoDS for
        /// strTable inside the caller's transaction.
        /// </summary>
        private void fillDSForHO(DataSet dataForHoDS, string strTable, string strEDt, IDbTransaction tran)
        {
            var vpnHelperDB = new VPN_HelperDB(_loginModel);
            vpnHelperDB.fillDSForHO(dataForHoDS, strTable, strEDt, tran);
        }

        /// <summary>
        /// Overwrites TNo in the first locSec row with the number TranDB.getTranNo returns for this
        /// login. The table must have at least one row.
        /// </summary>
        private void replanceTranNo(LocDS ds)
        {
            //procedure to get different TransNo from transaction and replace with the TransNo from Ofline DB
            var tranNo = TranDB.getTranNo(_loginModel);

            DataRow localdr = ds.Tables["locSec"].Rows[0];
            localdr["TNo"] = tranNo;
        }

        /// <summary>
        /// Fills ds through DataBase.FillDatasetByID, matching locSecID against the locSecID
        /// column, on a connection opened and disposed here.
        /// </summary>
        public void fillByID(LocDS ds, string locSecID)
        {
            //To fill dataset by using ID
            var obVDBAccess = new DataBase(_loginModel);
            using (IDbConnection conn = obVDBAccess.GetConnection())
            {
                obVDBAccess.FillDatasetByID(ds, conn, "locSecID", locSecID);
            }
        }

        /// <summary>
        /// Fills only the table named tblName with the active LocSec row plus the translated name,
        /// address and report-footer columns from locsecK. The left join keeps the LocSec row when
        /// locsecK has no match, leaving those columns null. Several locsecK rows for one id repeat
        /// the LocSec row once per match.
        /// </summary>
        public void fillDSByID(string strLSID, DataSet FillableDS, string tblName)
        {
            var data = new DataBase(_loginModel);
            var qry = "SELECT LocSec.*,locseck.Namek,locseck.mailNameK,locsecK.add1K, locsecK.Add2K,locsecK.Add3K,locsecK.postK,locsecK.RptFoot1K, " +
                    "locsecK.RptFoot2K,locsecK.RptFoot3K,locsecK.RptFoot4K, locsecK.RptFoot5K FROM LocSec  " + Settings.dbNoLockString +
                    "  left join locsecK  " + Settings.dbNoLockString + "  on  locsec.locsecId = locsecK.locsecid " +
                    "WHERE (locsec.R = 0) AND (locsec.T = 0) AND locsec.LocSecId = '" + escapeSql(strLSID) + "'";
                    
            using (IDbConnection conn = data.GetConnection())
            {
                data.FillDataset(conn, CommandType.Text, qry, FillableDS, new[] {tblName});
            }
        }

        /// <summary>
        /// Returns the LocSec rows whose T and R are both 0. A null locSecID drops the id
        /// condition, so every such row comes back. A connection supplied by the caller is used and
        /// left open; otherwise one is opened and disposed here.
        /// </summary>
        public DataSet getentityproperty(string locSecID, IDbConnection myconnection)
        {
            var obDB = new DataBase(_loginModel);

            //'1.To get query string
            var qryForLoc = "SELECT locSec.* FROM locSec  " + Settings.dbNoLockString + "   WHERE (locSec.T = 0) AND (locSec.R = 0) ";
            if (locSecID != null)
            {
                qryForLoc = qryForLoc + " AND locSec.locSecId='" + escapeSql(locSecID) + "'";
            }

            DataSet EntityPropertyDS;
            //''2.to execute queries to database or 
            if (myconnection == null)
            {
                //if myconnection is nothing then
                using (IDbConnection conn = obDB.GetConnection())
                {
                    //'3.To execute query
                    EntityPropertyDS = obDB.ExecuteDataset(conn, CommandType.Text, qryForLoc);
                }
            }
            else
            {
                //like myconnection using page
                EntityPropertyDS = obDB.ExecuteDataset(myconnection, CommandType.Text, qryForLoc);
            }

            //'4.To return EntityPropertyDS
            return EntityPropertyDS;
        }

        /// <summary>
        /// Overload that makes the query open and close its own connection.
        /// </summary>
        public string getBrPfix(string locSecID)
        {
            //To get  brPfix  by location or section id
            return getBrPfix(locSecID, null);
        }

        /// <summary>
        /// Runs on mytran when one is given, so the read joins the caller's transaction; otherwise
        /// it uses its own connection. No matching row gives an empty string, and so does a null
        /// column, because DBNull converts to an empty string.
        /// </summary>
        public string getBrPfix(string locSecID, IDbTransaction mytran)
        {
            var data = new DataBase(_loginModel);
            var qry = "SELECT BrPfix FROM LocSec  " + Settings.dbNoLockString + " WHERE (T = 0) AND (R = 0) " +
                      " AND LocSecId = '" + escapeSql(locSecID) + "'";
            object obj;
            if (mytran == null)
            {
                using (IDbConnection conn = data.GetConnection())
                {
                    obj = data.ExecuteScalar(conn, CommandType.Text, qry);
                }
            }
            else
            {
                obj = data.ExecuteScalar(mytran, CommandType.Text, qry);
            }
            return obj == null ? string.Empty : obj.ToString();
        }

        /// <summary>
        /// Same lookup pattern as getBrPfix but for PipeProductID, always on its own connection. No
        /// active row gives an empty string.
        /// </summary>
        public string getItemProductRef(string locSecID)
        {
            var data = new DataBase(_loginModel);
            var qry = "SELECT PipeProductID FROM LocSec  " + Settings.dbNoLockString + " WHERE (T = 0) AND (R = 0) " +
                      " AND LocSecId = '" + escapeSql(locSecID) + "'";
            object obj;

            using (IDbConnection conn = data.GetConnection())
            {
                obj = data.ExecuteScalar(conn, CommandType.Text, qry);
            }

            return obj == null ? string.Empty : obj.ToString();
        }

        /// <summary>
        /// Reads ChkSumID for the active row, giving an empty string when nothing matches.
        /// </summary>
        public string getChkSumID(string locSecID)
        {
            var data = new DataBase(_loginModel);
            var qry = "SELECT ChkSumID FROM LocSec  " + Settings.dbNoLockString + " WHERE (T = 0) AND (R = 0) " + " AND LocSecId = '" + escapeSql(locSecID) + "'";
            object obj;
            using (IDbConnection conn = data.GetConnection())
            {
                obj = data.ExecuteScalar(conn, CommandType.Text, qry);
            }
            return obj == null ? string.Empty : obj.ToString();
        }

        /// <summary>
        /// Gets the distinct areas of the LocSec rows linked to locSecId through LocView.
        /// LocView.LocSecId is the given id, and LocView.SecId joins back to LocSec. Rows with a
        /// null AreaId are skipped, and AreaName is returned as Name, sorted.
        /// </summary>
        public DataSet getArea(string locSecId)
        {
            var data = new DataBase(_loginModel);
            var qry = "SELECT distinct AreaId,AreaName AS Name from LOCSEC  " + Settings.dbNoLockString + " INNER JOIN LocView  " + Settings.dbNoLockString +
                      "  ON LocSec.LocSecId = LocView.SecId  WHERE LocView.LocSecId = '" + escapeSql(locSecId) + "' and areaid is not null order by AreaName";
            DataSet ds;
            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        /// <summary>
        /// Same shape as getArea but for StateId and StateName, so either result binds to an id
        /// column and a Name column.
        /// </summary>
        public DataSet getState(string locSecId)
        {
            var data = new DataBase(_loginModel);
            var qry = "SELECT distinct StateId ,StateName AS Name from LOCSEC  " + Settings.dbNoLockString + " INNER JOIN LocView  " + Settings.dbNoLockString +
                      "  ON LocSec.LocSecId = LocView.SecId  WHERE LocView.LocSecId = '" + escapeSql(locSecId) + "' and StateId is not null order by stateName";
            DataSet ds;
            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        public DataSet getByID(string strLSID)
        {
            //To get ofiice location dataset by using strlocSecID.
            return getByID(strLSID, null);
        }

        /// <summary>
        /// Returns every LocSec column of the active row, the translated text and footer columns
        /// from locsecK, and the place, taluk, district and state-code columns from Village. Both
        /// joins are outer, so the LocSec row comes back even when either partner row is missing.
        /// </summary>
        public DataSet getByID(string strLSID, IDbConnection myconnection)
        {
            //To get ofiice location dataset by using strlocSecID.

            var data = new DataBase(_loginModel);
            var qry = "SELECT LocSec.*,locseck.Namek,locseck.mailNameK,locsecK.add1K, locsecK.Add2K,locsecK.Add3K,locsecK.postK,locsecK.RptFoot1K, " +
                      "locsecK.RptFoot2K,locsecK.RptFoot3K,locsecK.RptFoot4K, locsecK.RptFoot5K,locsecK.RptFoot6K, " +
                      "locsecK.RptFinFoot1K,locsecK.RptFinFoot2K, locsecK.RptFinFoot3K,locsecK.RptFinFoot4K, locsecK.RptFinFoot5K," +
                      " Village.PlaceName, Village.Talukname, Village.DistrictName,  Village.PlaceNameK,Village.TaluknameK, Village.DistrictNameK,Village.Code as statecode  " +
                      "FROM LocSec  " + Settings.dbNoLockString + " left outer join locsecK  " + Settings.dbNoLockString +
                      "  on  locsec.locsecId = locsecK.locsecid LEFT OUTER JOIN " +
                      " Village ON LocSec.VillageId = Village.villageId  " +
                       "WHERE (locsec.R = 0) AND (locsec.T = 0) AND locsec.LocSecId = '" + escapeSql(strLSID) + "'" ;
                
            DataSet ds;
            // With a caller-supplied connection the query runs on it and the connection is not
            // disposed here; otherwise a connection is opened for this call only.
            if (myconnection == null)
            {
                using (IDbConnection conn = data.GetConnection())
                {
                    ds = data.ExecuteDataset(conn, CommandType.Text, qry);
                }
            }
            else
            {
                ds = data.ExecuteDataset(myconnection, CommandType.Text, qry);
            }
            return ds;
        }

        /// <summary>
        /// Unlike getByID, there is no R or T condition, so the row is returned whatever those
        /// columns hold.
        /// </summary>
        public DataSet getLocSecByLocSecID(string strLSID)
        {
            var data = new DataBase(_loginModel);
            var qry = "SELECT LocSec.* FROM LocSec  " + Settings.dbNoLockString + " WHERE locsec.LocSecId = '" + escapeSql(strLSID) + "'";
            DataSet ds;
            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        /// <summary>
        /// condiString is placed verbatim between AND and ORDER BY name, so it must be a complete
        /// SQL condition with its own quoting. A null or empty value leaves a bare AND and the
        /// query fails.
        /// </summary>
        public DataSet getLocSecListByCondi(string condiString)
        {
            var data = new DataBase(_loginModel);
            DataSet ds;
            var qry = "SELECT LocSecID ,Brpfix,Name,IsLoc,IsSec,T,BookBeginDt,IsCore ,"
                      + " DayBeginDt,DayEndDt FROM locsec  " + Settings.dbNoLockString + "  where locSec.R=0 and locSec.T=0 AND " + condiString;
            qry += " ORDER BY name";
            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        /// <summary>
        /// Zonal rows with type 2 and T and R both 0. The dataset is returned from inside the using
        /// block, and the connection is disposed as the method exits.
        /// </summary>
        public DataSet getZone()
        {
            var data = new DataBase(_loginModel);
            DataSet ds;
            var sqlExpression = "select zonal.zonalId,zonal.name from zonal  " + Settings.dbNoLockString + " where t = 0 and r=0 and type = 2 ";
            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, sqlExpression);
                return ds;
            }
        }

        /// <summary>
        /// Region rows selected by the same type = 2 and T/R rule as getZone.
        /// </summary>
        public DataSet getRegion()
        {
            var data = new DataBase(_loginModel);
            DataSet ds;
            var sqlExpression = "select region.regionId,region.name from region  " + Settings.dbNoLockString + " where t = 0 and r=0 and type = 2";
            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, sqlExpression);
                return ds;
            }
        }

        /// <summary>
        /// LocKind rows selected by the same type = 2 and T/R rule as getZone.
        /// </summary>
        public DataSet getKind()
        {
            var data = new DataBase(_loginModel);
            DataSet ds;
            var sqlExpression = "select lockind.lockindId,lockind.name from lockind  " + Settings.dbNoLockString + " where t = 0 and r=0 and type = 2 ";

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, sqlExpression);
                return ds;
            }
        }

        //To get details of section using locationKind ID

        public DataSet getSecListbyKindId(string strkindId)
        {
            // Only section rows (isSec = 1) of the given kind are returned. LocSecID appears
            // twice, once under its own name and once as ID, next to the isLoc, isHo and isCorpOff
            // flags aliased IsLocation, IsHO and IsCorpOffice.
            var data = new DataBase(_loginModel);
            DataSet ds;

            var qry = "SELECT locSecID,LOCSecID AS ID ,Name,isLoc as IsLocation, isHo as IsHO,isCorpOff as IsCorpOffice "
                      + " FROM locSec  " + Settings.dbNoLockString + " where locSec.isSec =1 and locSEc.R=0 and locSec.T=0 and LocKindid ='" + escapeSql(strkindId) + "'";

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
                return ds;
            }
        }

        //To get locsecIds of Ho and Branch
        public DataSet getHoLocations()
        {
            // Rows with IsLoc = 1 and AcActId #HOAC. Name is the left-trimmed BrPfix, a hyphen and
            // the name; the same display format is used by most list methods below.
            var qry = "SELECT LocSecId,LTRIM(BrPfix) + '-' + name As Name  FROM LocSec " + Settings.dbNoLockString +
                      " WHERE IsLoc = 1 AND AcActId ='#HOAC' AND R = 0 AND T = 0";
            DataSet ds;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }

            return ds;
        }

        /// <summary>
        /// Same #HOAC filter as getHoLocations but returns a single LocSecId, or an empty string
        /// when no row matches.
        /// </summary>
        public string getHoLocID()
        {
            var qry = "SELECT LocSecId FROM LocSec " + Settings.dbNoLockString + " WHERE IsLoc = 1 AND AcActId ='#HOAC' AND R = 0 AND T = 0";

            object obj;
            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                obj = data.ExecuteScalar(conn, CommandType.Text, qry);
            }

            return obj == null ? string.Empty : obj.ToString();
        }

        /// <summary>
        /// Branch rows are IsLoc locations with AcActId #BRDIV, narrowed further by the user's
        /// sDIDTranFilter. That filter is appended after locSec., so it must start with a LocSec
        /// column name.
        /// </summary>
        public DataSet getBranchLocations()
        {
            var qry = "SELECT LocSecId,LTRIM(BrPfix) + '-' + name AS Name  FROM LocSec  " + Settings.dbNoLockString +
                      " WHERE AcActId ='#BRDIV' AND R = 0 AND T = 0 AND IsLoc = 1";
            qry += " And locSec." + _loginModel.UserModel.sDIDTranFilter;

            DataSet ds;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        //To check whether a locId is ho or not
        public bool isHeadOffice(string locSecId)
        {
            // Returns true only when the active row's AcActId is exactly #HOAC, compared
            // case-sensitively. No row, a null value or any other code gives false.
            var qry = "SELECT AcActId FROM LocSec  " + Settings.dbNoLockString + " WHERE LocSecId ='" + escapeSql(locSecId) + "' AND R = 0 AND T = 0";
            object obj;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                obj = data.ExecuteScalar(conn, CommandType.Text, qry);
            }
            if (obj != null && obj != DBNull.Value && obj.ToString() == "#HOAC")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        //To get locationID by using locsecId and Name
        public DataSet getLocationsList()
        {
            // LocSecK is joined on the language in Settings.generalSetting.lang. Because the join
            // is inner and LocSecK.R = 0 is in the WHERE, a location without a matching language
            // row is dropped.
            var qry = "SELECT LocSec.LocSecId,LTRIM(LocSec.BrPfix) + '-' + LocSec.name AS Name,  LocSecK.NameK FROM LocSec " + Settings.dbNoLockString +
                      " INNER JOIN LocSecK " + Settings.dbNoLockString + " ON LocSec.LocSecId = LocSecK.LocSecID AND LocSecK.Lang ='" + Settings.generalSetting.lang +
                      "' WHERE LocSec.IsLoc = 1 and IsExtention = 0 AND LocSec.R = 0 AND LocSec.T = 0 AND LocSecK.R = 0";
            DataSet ds;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        /// <summary>
        /// A null filterString returns every active non-extension location. Any other value is
        /// appended after AND verbatim, so an empty string leaves a bare AND.
        /// </summary>
        public DataSet getLocations(string filterString)
        {
            var qry = "SELECT LocSecId,LTRIM(BrPfix) + '-' + name AS Name  FROM LocSec " + Settings.dbNoLockString + " WHERE IsLoc = 1 and  IsExtention  = 0 AND R = 0 AND T = 0";
            if (filterString != null)
            {
                qry = qry + " AND " + filterString;
            }

            DataSet ds;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }
        /// <summary>
        /// Runs the same query as getLocations(null).
        /// </summary>
        public DataSet getAllLocations()
        {
            var qry = "SELECT LocSecId,LTRIM(BrPfix) + '-' + name AS Name  FROM LocSec " + Settings.dbNoLockString + " WHERE IsLoc = 1 and  IsExtention  = 0 AND R = 0 AND T = 0";
            

            DataSet ds;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        /// <summary>
        /// Core locations limited by the user's sDIDTranFilter and sorted by BrPfix. BrPfix and
        /// name come back as separate columns rather than one display string.
        /// </summary>
        public DataSet getCoreLocationsPfix()
        {
            var qry = "SELECT LocSecId,BrPfix,name  FROM LocSec " + Settings.dbNoLockString + " WHERE IsLoc = 1 AND IsCore = 1 and  IsExtention  = 0 AND R = 0 AND T = 0 ";
            qry += " And locSec." + _loginModel.UserModel.sDIDTranFilter;
            qry += " ORDER BY BrPfix";
            DataSet ds;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        /// <summary>
        /// There is no R/T condition. A missing row makes obj null, so ToString throws; a null
        /// column gives an empty string, which int.Parse rejects.
        /// </summary>
        public int getIsCore(string locID)
        {
            var qry = "SELECT IsCore FROM LocSec " + Settings.dbNoLockString + " WHERE LocSecID ='" + escapeSql(locID) + "'";

            object obj;
            var data = new DataBase(_loginModel);
            using (IDbConnection conn = data.GetConnection())
            {
                obj = data.ExecuteScalar(conn, CommandType.Text, qry);
            }
            return int.Parse(obj.ToString());
        }

        public DataSet getLocationAndSections()
        {
            string qry;
            // For any SDID other than A, locations are limited by the user's sDIDTranFilter, while
            // sections (IsSec = 1) are kept regardless of it. With SDID A, every active row is
            // returned.
            if (_loginModel.SDID != "A")
            {
                qry =
                    "SELECT LocSecId, LTRIM(BrPfix) + '-' + name AS Name  FROM LocSec " + Settings.dbNoLockString +
                    " WHERE R = 0 AND T = 0 And" + "((LocSec.ISLoc = 1 and  locSec." +
                    _loginModel.UserModel.sDIDTranFilter + ") Or IsSec = 1) ";
            }
            else
            {
                qry = "SELECT LocSecId, LTRIM(BrPfix) + '-' + name AS Name  FROM LocSec " + Settings.dbNoLockString +
                      " WHERE R = 0 AND T = 0";
            }
            DataSet ds;
            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }

            return ds;
        }

        //Gets only sections
        public DataSet getSections()
        {
            // Only rows flagged IsSec = 1, in the prefix-hyphen-name display format.
            var qry =
                "SELECT LocSecId,LTRIM(BRPFIX) + '-' + name AS Name  FROM LocSec " + Settings.dbNoLockString + " WHERE IsSec = 1 AND R = 0 AND T = 0";
            DataSet ds;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }

            return ds;
        }

        public DataSet getLocSecRight(string filterCondiString)
        {
            // filterCondiString is appended verbatim after AND, so it must be a full condition.
            // Only the SecId column of matching LocRight rows is returned.
            var qry = "SELECT SecId FROM LocRight " + Settings.dbNoLockString + " WHERE R = 0 AND T = 0 AND " + filterCondiString;
            DataSet ds;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }

            return ds;
        }

        public DataSet getLocSecView(string filterCondiString)
        {
            // Same as getLocSecRight but reads LocView, again returning only SecId.
            var qry = "SELECT SecId FROM LocView " + Settings.dbNoLockString + " WHERE R = 0 AND T = 0 AND " + filterCondiString;
            DataSet ds;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }

            return ds;
        }

        //To get Office locName by using locId
        public string getNameByID(string strLSID)
        {
            var data = new DataBase(_loginModel);
      
            // Filters on R only, not T, so a row with a non-zero T still matches. No row gives an
            // empty string.
            var qry = "SELECT LocSec.Name From LocSec " + Settings.dbNoLockString + " WHERE R = 0 AND locSecId ='" + escapeSql(strLSID) + "'";
            object obj;
            using (IDbConnection conn = data.GetConnection())
            {
                obj = data.ExecuteScalar(conn, CommandType.Text, qry);
            }

            return obj == null ? string.Empty : obj.ToString();
        }

        //To get LocationID and Name by using locsecId
        public DataSet getLocSecByID(string locSecID)
        {
            //To get LocationID and Name by using locsecId
            var data = new DataBase(_loginModel);
            // Returns at most the one active row for locSecID, in the prefix-hyphen-name display
            // format.
            var qry = "SELECT LocSecId, LTRIM(BrPfix) + '-' + Name AS Name  FROM LocSec " + Settings.dbNoLockString +
                      " WHERE (R = 0) AND (T = 0) AND LocSecId ='" + escapeSql(locSecID) + "'";
            DataSet ds;

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        public string getByPfix(string Brpfix)
        {
            var data = new DataBase(_loginModel);

            // Returns the matching BrPfix, which is the value passed in, or null when no active
            // row has it, so callers can use it as an existence check. The cast expects the column
            // to be text.
            var qry = "SELECT locSec.Brpfix from locsec " + Settings.dbNoLockString + " where locsec.R=0 and locsec.T=0  and locsec.Brpfix='" + escapeSql(Brpfix) + "'";

            string brPfix;

            using (IDbConnection conn = data.GetConnection())
            {
                brPfix = (string) data.ExecuteScalar(conn, CommandType.Text, qry);
            }

            return brPfix;
        }

        //To get location by using user id and is selected entry
        public DataSet getEntryLocationsByUserID(string userID)
        {
            // Defaults homeLocId to the logged-in user's home location.
            return getEntryLocationsByUserID(userID, _loginModel.UserModel.homeLocId);
        }

        public DataSet getEntryLocationsByUserID(string userID, string homeLocId)
        {
            var data = new DataBase(_loginModel);

            var qry = "SELECT ";

            var userDB = new UserDB(_loginModel);

            // UserDB.getIsSelectedEntry chooses the source. A result of 1 lists the user's own
            // UserLS locations; any other value lists the locations LocRight grants to homeLocId.
            // Both branches return EntryLocID and Name and keep only IsLoc = 1 rows with
            // IsExtention = 0.
            if (userDB.getIsSelectedEntry(userID) == 1)
            {
                qry = qry + "UserLS.LocSecID AS EntryLocID,LTRIM(LocSec.BrPfix) + '-' + LocSec.Name AS Name  FROM LocSec "
                      + Settings.dbNoLockString + " INNER JOIN UserLS " + Settings.dbNoLockString +
                      " ON LocSec.LocSecID = UserLS.LocSecId " + "WHERE LocSec.R = 0 AND LocSec.T = 0 " +
                      " AND UserLS.R = 0 AND UserLS.T = 0 " + "AND UserLS.AppUserID ='" + escapeSql(userID) +
                      "' AND LocSec.IsLoc = 1 and LocSec.IsExtention = 0";
            }
            else
            {
                qry = qry + "LocRight.SecId As EntryLocID,LTRIM(LocSec.BrPfix) + '-' + LocSec.Name AS Name  FROM LocSec  " +
                      Settings.dbNoLockString + " INNER JOIN LocRight " + Settings.dbNoLockString +
                      " ON LocSec.LocSecId = LocRight.SecId " + " WHERE LocSec.R = 0 AND LocSec.T = 0 " +
                      "AND LocRight.R = 0 " + " AND LocSec.IsLoc = 1 and LocSec.IsExtention = 0 " +
                      "AND LocRight.LocSecID ='" + escapeSql(homeLocId) + "'";
            }

            DataSet ds;

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        //To get Section by using user id and is selected entry
        public DataSet getEntrySectionsByUserID(string userID)
        {
            // Uses the logged-in user's home location and the full prefix-hyphen-name display.
            return getEntrySectionsByUserID(userID, _loginModel.UserModel.homeLocId, false);
        }

        /// <summary>
        /// Keeps the full display format and uses the home location given by the caller.
        /// </summary>
        public DataSet getEntrySectionsByUserID(string userID, string homeLocid)
        {
            return getEntrySectionsByUserID(userID, homeLocid, false);
        }

        public DataSet getEntrySectionsByUserID(string userID, string homeLocid, bool isIDAndPfixOnly)
        {
            var data = new DataBase(_loginModel);

            var qry = "SELECT ";

            var userDB = new UserDB(_loginModel);

            // Makes the same source choice as getEntryLocationsByUserID, but for sections (IsSec =
            // 1), returning EntrySecID plus a display column.
            if (userDB.getIsSelectedEntry(userID) == 1)
            {
                qry += "UserLS.LocSecID As EntrySecID";

                // isIDAndPfixOnly makes the display column just the trimmed BrPfix instead of
                // prefix-hyphen-name.
                if (isIDAndPfixOnly)
                {
                    qry += ",LTRIM(LocSec.BrPfix)  AS NAME";
                }
                else
                {
                    qry += ",LTRIM(LocSec.BrPfix) + '-' + LocSec.Name AS Name ";
                }

                qry = qry + " FROM LocSec " + Settings.dbNoLockString + " INNER JOIN UserLS " + Settings.dbNoLockString +
                      " ON LocSec.LocSecID = UserLS.LocSecId " + "WHERE LocSec.R = 0 AND LocSec.T = 0 " +
                      " AND UserLS.R = 0 AND UserLS.T = 0 " + "AND UserLS.AppUserID ='" + escapeSql(userID) +
                      "' AND LocSec.IsSec = 1";
            }
            else
            {
                qry += "LocRight.SecId As EntrySecID";

                if (isIDAndPfixOnly)
                {
                    qry += ",LTRIM(LocSec.BrPfix) AS NAME";
                }
                else
                {
                    qry += ",LTRIM(LocSec.BrPfix) + '-' + LocSec.Name AS Name ";
                }

                qry = qry + " FROM LocSec  " + Settings.dbNoLockString + "  INNER JOIN LocRight  " + Settings.dbNoLockString +
                      " ON LocSec.LocSecId = LocRight.SecId " + " WHERE LocSec.R = 0 AND LocSec.T = 0 " +
                      "AND LocRight.R = 0 " + " AND LocSec.IsSec = 1 " + "AND LocRight.LocSecID ='" + escapeSql(homeLocid) + "'";
            }


            DataSet ds;

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        /// <summary>
        /// Lists the active, non-extension locations that LocEntRt grants to homelocid for
        /// entitycode, with display names.
        /// </summary>
        public DataSet getEntityRightViewLocations(string homelocid, string entitycode)
        {
            var data = new DataBase(_loginModel);

            var qry = "SELECT LocEntRt.SecId As EntRtLocID,LTRIM(LocSec.BrPfix) + '-' + LocSec.Name AS Name FROM LocSec  "
                      + Settings.dbNoLockString + "  INNER JOIN LocEntRt  " + Settings.dbNoLockString +
                      " ON LocSec.LocSecId = LocEntRt.SecId " + " WHERE LocSec.R = 0 AND LocSec.T = 0 "
                      + "AND LocEntRt.R = 0 " + " AND LocSec.IsLoc = 1 and LocSec.IsExtention = 0 " +
                      "AND LocEntRt.LocSecID ='" + escapeSql(homelocid) + "' AND LocEntRt.EntRtCode ='" + escapeSql(entitycode) + "'";

            DataSet ds;

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
                // When the join returns nothing, a second query on the same open connection reads
                // LocEntRt alone for the same home location and code and labels each SecId ALL.
                // This fallback does not join LocSec, so it also returns SecIds with no active
                // location row.
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    qry = "SELECT LocEntRt.SecId As EntRtLocID,'ALL' AS Name FROM LocEntRt " + Settings.dbNoLockString
                          + " WHERE LocEntRt.R = 0 " +
                          "AND LocEntRt.LocSecID ='" + escapeSql(homelocid) + "' and " + "EntRtCode ='" + escapeSql(entitycode) + "'";
                    ds = data.ExecuteDataset(conn, CommandType.Text, qry);
                }
            }
            return ds;
        }

        //To get location by using user id and is selected view
        public DataSet getViewLocationsByUserID(string userID)
        {
            var data = new DataBase(_loginModel);

            var qry = "SELECT ";

            var userDB = new UserDB(_loginModel);

            // getIsSelectedView chooses between UserLSView (value 1) and LocView. The LocView
            // branch keys on the logged-in user's home location, so userID only affects which
            // branch is taken.
            if (userDB.getIsSelectedView(userID) == 1)
            {
                qry = qry + "UserLSView.LocSecID AS ViewLocID,LTRIM(LocSec.BrPfix) + '-' + LocSec.Name AS Name FROM LocSec  "
                      + Settings.dbNoLockString + "  INNER JOIN UserLSView  " + Settings.dbNoLockString +
                      " ON LocSec.LocSecID = UserLSView.LocSecId " + "WHERE LocSec.R = 0 AND LocSec.T = 0 " + " AND UserLSView.R = 0 AND UserLSView.T = 0 " +
                      "AND UserLSView.AppUserID ='" + escapeSql(userID) + "' AND LocSec.IsLoc = 1 and LocSec.IsExtention = 0";
            }
            else
            {
                qry = qry + "LocView.SecId As ViewLocID,LTRIM(LocSec.BrPfix) + '-' + LocSec.Name AS Name FROM LocSec  "
                      + Settings.dbNoLockString + "  INNER JOIN LocView  " + Settings.dbNoLockString + " ON LocSec.LocSecId = LocView.SecId " +
                      " WHERE LocSec.R = 0 AND LocSec.T = 0 " + "AND LocView.R = 0 " + " AND LocSec.IsLoc = 1 and LocSec.IsExtention = 0 " +
                      "AND LocView.LocSecID ='" + _loginModel.UserModel.homeLocId + "'";
            }

            DataSet ds;

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        /// <summary>
        /// Returns only the ids (as ViewLocID) of active, non-extension locations that LocView
        /// links to activeLocID, with no names.
        /// </summary>
        public DataSet getActiveLocViewLocations(string activeLocID)
        {
            var data = new DataBase(_loginModel);

            var qry = "SELECT  LocView.SecId As ViewLocID FROM LocSec " + Settings.dbNoLockString + " INNER JOIN LocView " + Settings.dbNoLockString +
                      " ON LocSec.LocSecId = LocView.SecId " + " WHERE LocSec.R = 0 AND LocSec.T = 0 " +
                      "AND LocView.R = 0 " + " AND LocSec.IsLoc = 1 " + " AND LocSec.IsExtention = 0 " + "AND LocView.LocSecID ='" + escapeSql(activeLocID) + "'";
            DataSet ds;
            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        /// <summary>
        /// Parses IsAllLoc of the active row. A missing row makes the scalar null and the ToString
        /// call throws, so locID must name an existing active row.
        /// </summary>
        public int getIsAllLoc(string locID)
        {
            var qry = "SELECT IsAllLoc FROM LocSec " + Settings.dbNoLockString + " WHERE R = 0 AND T = 0 AND LocSecId ='" + escapeSql(locID) + "'";
            var data = new DataBase(_loginModel);
            using (IDbConnection conn = data.GetConnection())
            {
                return int.Parse(data.ExecuteScalar(conn, CommandType.Text, qry).ToString());
            }
        }

        //To get section by using user id and is selected view
        public DataSet getViewSectionsByUserID(string userID)
        {
            var data = new DataBase(_loginModel);

            var qry = "SELECT ";

            var userDB = new UserDB(_loginModel);

            // Same branch choice as getViewLocationsByUserID but for sections, sorted by BrPfix.
            // The LocView branch again uses the login's home location.
            if (userDB.getIsSelectedView(userID) == 1)
            {
                qry = qry + "UserLSView.LocSecID AS ViewSecID,LTRIM(LocSec.BrPfix) + '-' + LocSec.Name AS Name FROM LocSec  "
                      + Settings.dbNoLockString + "  INNER JOIN UserLSView  " + Settings.dbNoLockString +
                      " ON LocSec.LocSecID = UserLSView.LocSecId " + "WHERE LocSec.R = 0 AND LocSec.T = 0 " + " AND UserLSView.R = 0 AND UserLSView.T = 0 " +
                      "AND UserLSView.AppUserID ='" + escapeSql(userID) + "' AND LocSec.IsSec = 1 order by LocSec.BrPfix ";
            }
            else
            {
                qry = qry + "LocView.SecId AS ViewSecID,LTRIM(LocSec.BrPfix) + '-' + LocSec.Name AS Name FROM LocSec  "
                      + Settings.dbNoLockString + "  INNER JOIN LocView  " + Settings.dbNoLockString + " ON LocSec.LocSecId = LocView.SecId " +
                      " WHERE LocSec.R = 0 AND LocSec.T = 0 " + "AND LocView.R = 0 " + " AND LocSec.IsSec = 1 " + "AND LocView.LocSecID ='" +
                      _loginModel.UserModel.homeLocId + "'  order by LocSec.BrPfix ";
            }

            DataSet ds;

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        /// <summary>
        /// Parses IsAllSec of the active row, failing the same way as getIsAllLoc when the row is
        /// missing.
        /// </summary>
        public int getIsAllSec(string locId)
        {
            var qry = "SELECT IsAllSec FROM LocSec " + Settings.dbNoLockString + " WHERE R = 0 AND T = 0 AND locsecId ='" + escapeSql(locId) + "'";
            var data = new DataBase(_loginModel);
            using (IDbConnection conn = data.GetConnection())
            {
                return int.Parse(data.ExecuteScalar(conn, CommandType.Text, qry).ToString());
            }
        }

        public string getBookBeginingDateByLocID(string locID)
        {
            return getBookBeginingDateByLocID(locID, null);
        }


        /// <summary>
        /// #ALL in any letter case returns the earliest BookBeginDT over the LocSec rows with the
        /// login's SDID. Any other id reads that row's BookBeginDT with no R/T condition. locID
        /// must not be null because of ToUpper, and a missing row makes the final ToString throw.
        /// </summary>
        public string getBookBeginingDateByLocID(string locID, IDbConnection myconnection)
        {
            var qry = locID.ToUpper() == "#ALL"
                          ? "SELECT  min(BookBeginDT) FROM LocSec " + Settings.dbNoLockString + " WHERE sdid ='" + _loginModel.SDID + "'"
                          : "SELECT  BookBeginDT FROM LocSec " + Settings.dbNoLockString + " WHERE LocSecID ='" + escapeSql(locID) + "'";

            object obj;
            var data = new DataBase(_loginModel);
            if (myconnection == null)
            {
                using (IDbConnection conn = data.GetConnection())
                {
                    obj = data.ExecuteScalar(conn, CommandType.Text, qry);
                }
            }
            else
            {
                obj = data.ExecuteScalar(myconnection, CommandType.Text, qry);
            }
            return obj.ToString();
        }

        public string getMinBookBeginingDate()
        {
            return getMinBookBeginingDate(null);
        }

        /// <summary>
        /// Same query as the #ALL case above. MIN always yields one row, so there is always a
        /// result, and it is an empty string when no dated row matches.
        /// </summary>
        public string getMinBookBeginingDate(IDbConnection myconnection)
        {
            var qry = "SELECT  min(BookBeginDT) FROM LocSec " + Settings.dbNoLockString + " WHERE sdid ='" + _loginModel.SDID + "'";

            object obj;
            var data = new DataBase(_loginModel);
            if (myconnection == null)
            {
                using (IDbConnection conn = data.GetConnection())
                {
                    obj = data.ExecuteScalar(conn, CommandType.Text, qry);
                }
            }
            else
            {
                obj = data.ExecuteScalar(myconnection, CommandType.Text, qry);
            }

            //'4.To return db
            return obj.ToString();
        }

        public string getYearStartDate(string locID)
        {
            return getYearStartDate(locID, null);
        }

        /// <summary>
        /// There is no R/T condition. A missing row throws at obj.ToString(), while a null column
        /// returns an empty string.
        /// </summary>
        public string getYearStartDate(string locID, IDbConnection myConnection)
        {
            var qry = "SELECT  YearStartDt FROM LocSec " + Settings.dbNoLockString + " WHERE LocSecID ='" + escapeSql(locID) + "'";

            object obj;
            var data = new DataBase(_loginModel);
            if (myConnection == null)
            {
                using (IDbConnection conn = data.GetConnection())
                {
                    obj = data.ExecuteScalar(conn, CommandType.Text, qry);
                }
            }
            else
            {
                obj = data.ExecuteScalar(myConnection, CommandType.Text, qry);
            }

            //'4.To return db
            return obj.ToString();
        }

        public string getYearEndDate(string locID)
        {
            return getYearEndDate(locID, null);
        }

        /// <summary>
        /// Same rules as getYearStartDate, applied to YearEndDt.
        /// </summary>
        public string getYearEndDate(string locID, IDbConnection myconnection)
        {
            var qry = "SELECT  YearEndDt FROM LocSec " + Settings.dbNoLockString + " WHERE LocSecID ='" + escapeSql(locID) + "'";

            object obj;
            var data = new DataBase(_loginModel);
            if (myconnection == null)
            {
                using (IDbConnection conn = data.GetConnection())
                {
                    obj = data.ExecuteScalar(conn, CommandType.Text, qry);
                }
            }
            else
            {
                obj = data.ExecuteScalar(myconnection, CommandType.Text, qry);
            }

            //'4.To return db
            return obj.ToString();
        }

        public string getDayBeginDate(string locID)
        {
            return getDayBeginDate(locID, null);
        }

        /// <summary>
        /// Unlike the year dates, both a missing row and a null value give an empty string.
        /// </summary>
        public string getDayBeginDate(string locID, IDbConnection myconnection)
        {
            var qry = "SELECT DayBeginDt FROM LocSec " + Settings.dbNoLockString + " WHERE LocSecID ='" + escapeSql(locID) + "'";

            object obj;
            var data = new DataBase(_loginModel);
            if (myconnection == null)
            {
                using (IDbConnection conn = data.GetConnection())
                {
                    obj = data.ExecuteScalar(conn, CommandType.Text, qry);
                }
            }
            else
            {
                obj = data.ExecuteScalar(myconnection, CommandType.Text, qry);
            }

            return obj != null && obj != DBNull.Value ? obj.ToString() : string.Empty;
        }

        public string getDayEndDt(string locID)
        {
            return getDayEndDt(locID, null);
        }

        /// <summary>
        /// Same null and empty handling as getDayBeginDate, applied to DayEndDt.
        /// </summary>
        public string getDayEndDt(string locID, IDbConnection myconnection)
        {
            var qry = "SELECT DayEndDt FROM LocSec " + Settings.dbNoLockString + " WHERE LocSecID ='" + escapeSql(locID) + "'";

            object obj;
            var data = new DataBase(_loginModel);
            if (myconnection == null)
            {
                using (IDbConnection conn = data.GetConnection())
                {
                    obj = data.ExecuteScalar(conn, CommandType.Text, qry);
                }
            }
            else
            {
                obj = data.ExecuteScalar(myconnection, CommandType.Text, qry);
            }

            return obj != null && obj != DBNull.Value ? obj.ToString() : string.Empty;
        }

        public int isEntryLocSecRight(string strUserID, string strLocSecID)
        {
            var qry = "SELECT ";

            var userDB = new UserDB(_loginModel);

            // Returns 1 when the check query finds a row and 0 otherwise. With selected entry on,
            // the row must be a UserLS entry for this user and id. Otherwise it must be a LocRight
            // row granting the id to the login's current location (LocModel.locationID), not to a
            // home location.
            if (userDB.getIsSelectedEntry(strUserID) == 1)
            {
                qry = qry + " UserLS.LocSecID FROM UserLS " + Settings.dbNoLockString + " WHERE UserLS.R = 0 AND UserLS.T = 0 AND " +
                      " UserLS.AppUserID ='" + escapeSql(strUserID) + "' AND UserLS.LocSecID ='" + escapeSql(strLocSecID) + "'";
            }
            else
            {
                qry = qry + " LocSecId FROM LocRight " + Settings.dbNoLockString + " WHERE " +
                      " (R = 0) AND (T = 0) AND " + " LocRight.SecId ='" + escapeSql(strLocSecID) + "' AND LocRight.LocSecId ='" + _loginModel.LocModel.locationID + "'";
            }

            var data = new DataBase(_loginModel);
            object obj;
            using (IDbConnection conn = data.GetConnection())
            {
                obj = data.ExecuteScalar(conn, CommandType.Text, qry);
            }

            return obj != null && obj != DBNull.Value ? 1 : 0;
        }

        //To gel brPfix with name and brPfix
        public DataSet getLocPfixList()
        {
            // BrPfix serves as both the value column and the start of the display Name, and the
            // list is ordered by it. Only non-extension locations are included.
            var qry = "SELECT BrPfix, LTRIM(BrPfix) + '-' + name AS Name  FROM LocSec " + Settings.dbNoLockString + " WHERE  R= 0 AND T = 0 AND IsLoc = 1 and LocSec.IsExtention = 0  ORDER BY BrPfix";


            DataSet ds;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        /// <summary>
        /// Same shape as getLocPfixList for section rows.
        /// </summary>
        public DataSet getSecPfixList()
        {
            var qry = "SELECT BrPfix, LTRIM(BrPfix) + '-' + name AS Name  FROM LocSec " + Settings.dbNoLockString + " WHERE  R= 0 AND T = 0 AND IsSec = 1 ORDER BY BrPfix";


            DataSet ds;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        public string getLocAcBeginDtByAcMastIdandLocId(string strAcMastId, string strLocID, IDbConnection myConnection)
        {
            // Reads Dt of the LocAcBegin row with R = 0 for the account and location. A
            // caller-supplied connection is used and left open, and no row or a null value gives
            // an empty string.
            var qry = "SELECT Dt FROM LocAcBegin " + Settings.dbNoLockString + " WHERE LocSecID ='" + escapeSql(strLocID) + "'" +
                      " and AcMastID = '" + escapeSql(strAcMastId) + "' and R=0";

            object obj;
            var data = new DataBase(_loginModel);
            if (myConnection == null)
            {
                using (IDbConnection conn = data.GetConnection())
                {
                    obj = data.ExecuteScalar(conn, CommandType.Text, qry);
                }
            }
            else
            {
                obj = data.ExecuteScalar(myConnection, CommandType.Text, qry);
            }

            return obj != null && obj != DBNull.Value ? obj.ToString() : string.Empty;
        }

        public string getMailNameByID(string strLSID)
        {
            var data = new DataBase(_loginModel);

            // Filters on R only, as getNameByID does, and returns an empty string when nothing
            // matches.
            var qry = "SELECT LocSec.MailName From LocSec " + Settings.dbNoLockString + " WHERE R = 0 AND locSecId ='" + escapeSql(strLSID) + "'";
            object obj;
            using (IDbConnection conn = data.GetConnection())
            {
                obj = data.ExecuteScalar(conn, CommandType.Text, qry);
            }

            return obj == null ? string.Empty : obj.ToString();
        }

        //To get location details
        public DataSet getLocationsIncludeExtentionCounter()
        {
            // Unlike getLocations, includes rows flagged IsExtention = 1 even when IsLoc is 0.
            var qry = "SELECT LocSecId,LTRIM(BrPfix) + '-' + name AS Name  FROM LocSec " + Settings.dbNoLockString + " WHERE ( IsLoc = 1 OR " +
                      " IsExtention = 1 )AND R = 0 AND T = 0";

            DataSet ds;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        //To check whether a branch is online or not
        public int getIsOnline(string locID)
        {
            // There is no R/T condition, and the scalar is parsed directly, so a missing row or a
            // null value throws.
            var qry = "SELECT IsOnline FROM LocSec " + Settings.dbNoLockString + " WHERE LocSecId ='" + escapeSql(locID) + "'";

            object obj;
            var data = new DataBase(_loginModel);
            using (IDbConnection conn = data.GetConnection())
            {
                obj = data.ExecuteScalar(conn, CommandType.Text, qry);
            }

            return int.Parse(obj.ToString());
        }

        //To get locations with Filter & BookBeginDt
        public DataSet getAllLocations(string filterString)
        {
            // Unlike getLocations, a null or empty filterString is skipped here; any other value
            // is appended after AND verbatim.
            var qry = "select LocSecId, BookBeginDT from LocSec " + Settings.dbNoLockString +
                      " where LocSec.IsLoc = 1 and IsExtention = 0 AND LocSec.R = 0 AND LocSec.T = 0";
            if (filterString != null && filterString != string.Empty)
            {
                qry = qry + " AND " + filterString;
            }

            DataSet ds;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        public DataSet getLocationDetail(string strLocSecID)
        {
            // Reads locsec without the lock hint string and without an R/T condition. village is
            // left-joined, so the district, state and taluk names become empty strings through
            // isnull when no village matches.
            var qry =
                "Select Name, MailName,BrPfix,MobileNo,Email,IsHO,MobileNo,PhoneCode,PhoneNo,DoorNo,Add1, Add2,Add3,Post,Pincode,BookBeginDt,ShortName, isnull(DistrictName,'') as DistrictName,isnull(village.StateName,'') as StateName,isnull(TalukName,'') as TalukName,SDID,SDSlNo"
                + " from locsec  left join village on locsec.villageid =  village.villageid where locsecid = '" + escapeSql(strLocSecID) + "'";

            DataSet ds;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qry);
            }
            return ds;
        }

        public string getGSTNo(string locID)
        {
            // Reads GSTNo with no R/T condition. A missing row or a null value gives an empty
            // string.
            var qry = "SELECT GSTNo FROM LocSec " + Settings.dbNoLockString + " WHERE LocSecId ='" + escapeSql(locID) + "'";

            object obj;
            var data = new DataBase(_loginModel);
            using (IDbConnection conn = data.GetConnection())
            {
                obj = data.ExecuteScalar(conn, CommandType.Text, qry);
            }

            return obj == null || obj == DBNull.Value ? string.Empty : obj.ToString();
        }

        public string getLocationListInStringBySDIDString(string SDIDString)
        {
            DataSet Objds;
            // SDIDString is appended verbatim as the last condition. The constant SFlag column of
            // 1 is selected so that Utility.inQueryString can be given both the LocSecId and SFlag
            // column names.
            var SQL = "Select LocSecId, Name, MailName,1 AS SFlag from locsec " + Settings.dbNoLockString + " where r = 0 and t = 0  and isLoc = 1 and " +
                      SDIDString;

            var data = new DataBase(_loginModel);
            using (IDbConnection conn = data.GetConnection())
            {
                Objds = data.ExecuteDataset(conn, CommandType.Text, SQL);
            }

            return Utility.inQueryString(Objds, "LocSecId", "Sflag");
        }

        public string getSDIDBySDSlNo(int SDSlNo)
        {
            // SDSlNo is an int, so it goes into the SQL unquoted. The result comes from the
            // database function dbo.Base32 evaluated against the company table, and no result
            // gives an empty string.
            var qry = "SELECT dbo.Base32(" + SDSlNo + ") from company " + Settings.dbNoLockString;

            object obj;
            var data = new DataBase(_loginModel);
            using (IDbConnection conn = data.GetConnection())
            {
                obj = data.ExecuteScalar(conn, CommandType.Text, qry);
            }

            return obj == null || obj == DBNull.Value ? string.Empty : obj.ToString();
        }

        public string getSDIDByLocSecID(string strLocSecID)
        {
            // Reads SdID for the id with no R/T condition, giving an empty string for a missing
            // row or a null value.
            var qry = "SELECT SdID from LocSec " + Settings.dbNoLockString + " Where LocSecID = '" + escapeSql(strLocSecID) + "'";

            object obj;
            var data = new DataBase(_loginModel);
            using (IDbConnection conn = data.GetConnection())
            {
                obj = data.ExecuteScalar(conn, CommandType.Text, qry);
            }

            return obj == null || obj == DBNull.Value ? string.Empty : obj.ToString();
        }

        public DataSet getEntryViewLocationsByLocID(string strLocID)
        {
            var qryResult = string.Empty;
            var userDB = new UserDB(_loginModel);

            // Combines locations visible from strLocID through LocView with those granted through
            // LocRight. UNION ALL keeps duplicates inside the subquery, and the outer DISTINCT
            // then collapses a location reachable both ways into one row. Neither half filters on
            // IsExtention.
            qryResult =
                " SELECT distinct  ViewLocID, Name from ( SELECT LocView.SecId As ViewLocID,LTRIM(LocSec.BrPfix) + '-' + LocSec.Name AS Name FROM LocSec  "
                + Settings.dbNoLockString + "  INNER JOIN LocView  " + Settings.dbNoLockString + " ON LocSec.LocSecId = LocView.SecId " +
                " WHERE LocSec.R = 0 AND LocSec.T = 0 " + "AND LocView.R = 0 " + " AND LocSec.IsLoc = 1 " +
                "AND LocView.LocSecID ='" + escapeSql(strLocID) +
                "' UNION ALL   SELECT LocRight.SecId As ViewLocID,LTRIM(LocSec.BrPfix) + '-' + LocSec.Name AS Name" +
                " FROM LocSec  " + Settings.dbNoLockString + "  INNER JOIN LocRight  " + Settings.dbNoLockString + " ON LocSec.LocSecId = LocRight.SecId " +
                " WHERE LocSec.R = 0 AND LocSec.T = 0 AND LocRight.R = 0 " +
                " AND LocSec.IsLoc = 1 AND LocRight.LocSecID ='" + escapeSql(strLocID) + "' ) AS  LOCVIEWS";
            DataSet ds;

            var data = new DataBase(_loginModel);

            using (IDbConnection conn = data.GetConnection())
            {
                ds = data.ExecuteDataset(conn, CommandType.Text, qryResult);
            }

            return ds;
        }

        public DataSet getSDIDList()
        {
            // Returns every Shard row with no R/T condition, with SDID given twice (as SDID and
            // SDCode), ordered by Name.
            var qry= 
                " Select SDID,SDID as SDCode,Name,Taluk from Shard " + Settings.dbNoLockString + "  order by Name ";

                DataSet ds;
    
                var data = new DataBase(_loginModel);

                using (IDbConnection conn = data.GetConnection())
                {
                    ds = data.ExecuteDataset(conn, CommandType.Text, qry);
                }
            
                return ds;
    
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; a'b becomes
        /// a''b. A null value returns null.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
