/*
 * Builds a per-account summary of voucher amounts posted against one sub account: each linked
 * account's closing balance up to the to-date, its credits and debits inside the date range, and
 * the opening balance derived from them. One query does all the work on a fresh connection, and
 * each text argument it uses is first made empty when null and has its single quotes doubled.
 */
using System;
using System.Linq;
using Common;
using System.Data;

namespace DataAccess
{
  public  class LinkListDB
    {
      private Common.Model.LoginModel _loginModel { get; set; }

      public LinkListDB(Common.Model.LoginModel loginModel)
      {
          _loginModel = loginModel;
      }
      public DataSet getLinkedListByAcMastID(string strAcMastId, string strFDt, string strTDt, string strYrStartDt, string strLocID, string strSecID)
      {
          DataBase dataBase = new DataBase(_loginModel);
          string acMastId = (strAcMastId ?? string.Empty).Replace("'", "''");
          string fromDt = (strFDt ?? string.Empty).Replace("'", "''");
          string toDt = (strTDt ?? string.Empty).Replace("'", "''");
          string locId = (strLocID ?? string.Empty).Replace("'", "''");
          string secId = (strSecID ?? string.Empty).Replace("'", "''");
          // InnerQuery sums Cr and Dr per account for vouchers from fromDt to toDt at the given
          // location and section, skipping rows whose AcMastId equals AcHeadId. OuterSql takes
          // ClBal as sum(Cr) - sum(Dr) over vouchers up to toDt, so OpBal = ClBal - Cr + Dr: ClBal
          // 100 with period Cr 30 and Dr 10 gives 80. Accounts without an Account row having
          // linksub = 1 get 'xxx', and the HAVING clause removes them.
          string queryString =
                  " Select isnull(account.Account,'xxx') as Account ,Outersql.*,ISNULL(ClBal,0)-ISNULL(Cr,0)+ISNULL(Dr,0) as OpBal from" +
                  " (select Distinct(Voucher.AcMAstID)as AcMastId,  " +
                  " sum(voucher.Cr)-sum(voucher.Dr) as ClBal" +
                  "  ,innerquery.Cr,InnerQuery.Dr from Voucher" +
                  " Left Join " +
                  " (" +
                  " select acmast.AcMAstID, sum(voucher.Cr) as Cr, Sum(Voucher.Dr) as DR from acmast " +
                  " inner join Voucher on Voucher.AcMastId= AcMast.AcMastId   " +
                  " where voucher.AcMastId <> Voucher.AcHeadId and voucher.r = 0 and voucher.t = 0 and  " +
                  " voucher.acsubid ='" + acMastId + "' and Voucher.Dt >='" + fromDt + "' and Voucher.Dt <= '" + toDt + "' " +
                  " and voucher.LocID = '" + locId + "' and Voucher.SecId ='" + secId + "' " +
                  " group by acmast.AcMastId )  as InnerQuery " +
                  " on Voucher.Acmastid = innerquery.acMastId Where Voucher.AcSubID = '" + acMastId + "' and voucher.Dt<='" + toDt + "' and Voucher.T= 0 and Voucher.R = 0 " +
                  " group by voucher.AcMastID,innerquery.Cr,InnerQuery.Dr )" +
                  " as OuterSql " +
                  " left join Account on Outersql.AcMastId = account.AcmastId and Account.linksub = 1" +
                  " group by account,Outersql.acmastid,clbal,Outersql.Cr,Outersql.DR  having Account <>'xxx'";

          DataSet myDataset;
          using (IDbConnection dbConnection = dataBase.GetConnection())
          {
              myDataset = dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
          }
          return myDataset;
      }
    }
}
