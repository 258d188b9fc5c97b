/*
 * Saves and reads party records in the PartyMastTemple table through the shared DataBase helper,
 * building a fresh DataBase from the stored login on each call. A save runs in one ReadCommitted
 * transaction that calls TrackUpdate, UpdateDataset and UpdateDataForHO in that order, then
 * commits. Before that, an insert stamps a new TNo taken from TranDB.getTranNo. Reads open their
 * own connection and return either a filled DataSet or a single id.
 */
using System;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common;
using System.Xml.XPath;
using System.Xml.Xsl;
using Common.Model;
namespace DataAccess
{
    public class TemplePartyMastDB
    {
        private LoginModel _loginModel { get; set; }
        public TemplePartyMastDB(Common.Model.LoginModel loginModel)
        {
            this._loginModel = loginModel;
        }
        /// <summary>
        /// Any failure, from numbering through to commit, surfaces as a DALException that carries
        /// the DataSet; a failure before Commit leaves nothing committed.
        /// </summary>
        public bool post(TemplePartyMastDS ds, EntryEnum entry)
        {
            
            try
            {
                DataBase d = new DataBase(this._loginModel);
                if (entry == EntryEnum.Insert)
                {
                    // Only inserts get a fresh TNo; updates keep the number the row already has.
                    replanceTranNo(ds);
                }
                // Preparation runs before the connection opens, so a failure here raises
                // DALException without a transaction ever being started.
                d.prepareDsForUpdation(ds, "PartyMastTemple", entry);

                using (IDbConnection connection = d.GetConnection())
                {
                    IDbTransaction tran = connection.BeginTransaction(IsolationLevel.ReadCommitted);
                    d.TrackUpdate(ds, entry, tran, "PartyMastTemple", "PartyMastTempleId");
                    d.UpdateDataset(ds, entry, tran, "PartyMastTemple", "PartyMastTempleId");
                    d.UpdateDataForHO(ds, entry, tran, "PartyMastTemple", "PartyMastTempleId");
                    tran.Commit();
                    // True comes back only after Commit; every failure path throws instead, so
                    // callers never receive false.
                    return true;
                }
            }
            catch (Exception exc)
            {
                throw new DALException("Updation failure", exc, ds);
            }
        }


        /// <summary>
        /// Fills ds with the record whose PartyMastTempleId matches, using a connection that lives
        /// only for this call.
        /// </summary>
        public void fillByID(TemplePartyMastDS ds, string PartyMastTempleId)
        {

            DataBase d = new DataBase(this._loginModel);
            using (IDbConnection connection = d.GetConnection())
            {
                d.FillDatasetByID(ds, connection, "PartyMastTempleId", PartyMastTempleId);
            }
            

        }

        public DataSet partyListByCondi(string condi)
        {
            DataSet ds;
            DataBase d = new DataBase(this._loginModel);
            // condi is appended after AND as raw SQL text, so it must be a complete predicate with
            // its own quoting; an empty condi leaves a trailing AND and the query fails.
            string cmdString = "SELECT PartyMastTempleId,PartyNo,Name FROM dbo.PartyMastTemple WHERE R = 0 AND " + condi;

            using (IDbConnection connection = d.GetConnection())
            {
                ds =d.ExecuteDataset(connection, CommandType.Text, cmdString);
            }


            return ds;
        }



      

        private void replanceTranNo(TemplePartyMastDS ds)
        {
            // Overwrites TNo on the first PartyMastTemple row only; an empty table throws here,
            // and post reports that as a DALException.
            string newno = TranDB.getTranNo(_loginModel);
            DataRow dr = ds.Tables["PartyMastTemple"].Rows[0];
            dr["TNo"] = newno;
        }

        public DataSet getPlaceByPartyId(string paraPartyMastId)
        {
          
            DataBase d = new DataBase(this._loginModel);
            // Joins each address to Village on PlaceMastId, so the result pairs place ids with
            // place names for this one party.
            string cmdString = " SELECT addressTemple.PlaceMastId,Village.PlaceName FROM addresstemple INNER JOIN Village  ON addresstemple.PlaceMastId = Village.PlaceMastId  WHERE addresstemple.R = 0 AND addresstemple.T = 0 AND addresstemple.PartyMastId = '" + TranDB.escapeQuote(paraPartyMastId) + "'";
            DataSet ds;
            using (IDbConnection connection = d.GetConnection())
            {
                ds = d.ExecuteDataset(connection, CommandType.Text, cmdString);
            }

            return ds;
        }

    
        public string getByPartyNo(string paraPartyNo)
        {
            DataBase d = new DataBase(this._loginModel);
            string cmdString = "SELECT PartyMastTemple.PartyMastTempleId FROM PartyMastTemple WHERE PartyMastTemple.R=0 AND PartyMastTemple.T=0 AND PartyMastTemple.PartyNo ='" + TranDB.escapeQuote(paraPartyNo) + "'";

            string partyId;
            using (IDbConnection connection = d.GetConnection())
            {
                // The party number is quote-escaped in the query; the first value returned is cast
                // to string, so PartyMastTempleId must come back as text.
                partyId = (string)d.ExecuteScalar(connection, CommandType.Text, cmdString);

            }

            return partyId;
        }

     
     
    }
}
