/*
 * Reports the latest sync row for each location from SyncMast or PhSyncMast, joined to LocSec for
 * the location name, and lists the VpnSync rows for one location. Every query excludes rows whose
 * R or T is non-zero. The caller's condition string is inserted twice, once in the outer query and
 * once in the subquery, so it must be a valid condition in both places.
 */
using System;
using System.Data;
using System.Management.Instrumentation;
using Common;
using Common.Model;


namespace DataAccess
{
    public class IntegStatusDB
    {
         private LoginModel _loginModel { get; set; }

         public IntegStatusDB(LoginModel loginModel)
             : base()
        {
            _loginModel = loginModel;
        }


        public DataSet getIntegrationStatusByCondi(string commonCondiString)
        {
            DataBase db = new DataBase(_loginModel);
            // Keeps only the latest row per location. locid joined to tdt formatted with style 120
            // is compared against locid joined to the largest such string in the subquery. Style
            // 120 text sorts in time order, so for a location with two rows only the row with the
            // later tdt passes.
            string sql = ""
                + " SELECT SyncMast.LocId, LocSec.Name, CAST(SyncMast.Tdt AS VARCHAR) AS ToDate, LastBackupdt as Last_Backup_Date, IsViaVPN as ViaVPN "
                + " FROM SyncMast "
                + "   INNER JOIN LocSec ON SyncMast.LocId=LocSec.LocSecId and LocSec.R=0 and LocSec.T=0 "
                + " WHERE SyncMast.R=0 and SyncMast.T=0 and "
                + commonCondiString + " and SyncMast.locid+convert(char(20), SyncMast.tdt,120) "
                + " in ( Select locid+max(convert(char(20), SyncMast.tdt,120)) "
                + " from SyncMast where SyncMast.r=0 and SyncMast.t=0 and " 
                + commonCondiString + " group by locid ) order by SyncMast.tdt, SyncMast.LocId, locsec.name, SyncMast.fdt ";

            using (IDbConnection cn = db.GetConnection())
            {
                return db.ExecuteDataset(cn, CommandType.Text, sql);
            }
        }

        public DataSet getIntegrationStatus_P_ByCondi(string commonCondiString)
        {
            DataBase db = new DataBase(_loginModel);
            // PhSyncMast stays unqualified while every LocSec reference carries the {DB} prefix,
            // so the two tables can be read from different databases.
            string sql = ""
                + " SELECT {DB}.LocSec.Name, CAST(PhSyncMast.Tdt AS VARCHAR) AS ToDate, IsViaVPN as ViaVPN "
                + " FROM PhSyncMast "
                + "   INNER JOIN {DB}.LocSec ON PhSyncMast.LocId={DB}.LocSec.LocSecId AND {DB}.LocSec.R=0 AND {DB}.LocSec.T=0"
                + " WHERE PhSyncMast.R=0 AND PhSyncMast.T=0 and "
                + commonCondiString + " and PhSyncMast.locid+convert(char(20),PhSyncMast.tdt,120) "
                + " in ( Select locid+max(convert(char(20),PhSyncMast.tdt,120)) "
                + " from PhSyncMast where PhSyncMast.r=0 and PhSyncMast.t=0 and "
                + commonCondiString + " group by locid ) order by PhSyncMast.tdt, {DB}.locsec.name, PhSyncMast.fdt ";

            using (IDbConnection cn = db.GetConnection())
            {
                // {DB} is replaced with the current database name plus ".DBO" before any database
                // switch, so LocSec is still read from the original database.
                string strDBName = cn.Database;
                sql = sql.Replace("{DB}", (strDBName + ".DBO"));

                // When IsPDataInSameDB is 0, PhSyncMast is read from a database named after the
                // current one with "_P" appended; for any other value it is read from the current
                // database.
                if (Settings.softwareInfo.IsPDataInSameDB == 0)
                {
                    cn.ChangeDatabase(strDBName + "_P");
                }
                return db.ExecuteDataset(cn, CommandType.Text, sql);
            }
        }
        public DataSet getVpnSyncStatusByLocId(string strLocId)
        {
            DataBase db = new DataBase(_loginModel);
            // IsDataP equal to 1 is labelled 'Main DB'; any other value, including NULL, is
            // labelled 'Photo DB'.
            string sql = ""
                + " SELECT BranchPhID, LastBrCDt as UpdateDT, LgnDtAtHo as HOLoginDT, LgnDtAtBr as BranchLoginDT, case (IsDataP) when 1 then 'Main DB' else 'Photo DB' end as DatabaseType "
                + " FROM VpnSync where R=0 and T=0 "
                + " and PhId='" + (strLocId ?? string.Empty).Replace("'", "''") + "'";

            using (IDbConnection cn = db.GetConnection())
            {
                return db.ExecuteDataset(cn, CommandType.Text, sql);
            }
        }

    }
}
