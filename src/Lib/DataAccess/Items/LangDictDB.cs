/*
 * Stores and looks up translations of English words in the LangDict table. post checks for a
 * duplicate English word through validateEngWord and getLangDictIdByEngWord on the same
 * transaction before DataBase prepares, tracks and writes the dataset, then commits. The lookup
 * methods each open their own connection and filter on R = 0 and T = 0 plus a language taken
 * either from Settings.generalSetting.lang or from the caller.
 */
using System;
using Common;
using System.Data;

namespace DataAccess
{
   public class LangDictDB
    {
       private Common.Model.LoginModel _loginModel { get; set; }

       public LangDictDB(Common.Model.LoginModel loginModel)
       {
           _loginModel = loginModel;
       }
       public bool post(LangDictDS langDictDS, EntryEnum entry)
       {

           // Validation runs on the open transaction before prepareDsForUpdation, so a duplicate
           // stops the save before anything is prepared or written; only the first LangDict row is
           // checked. The finally block disposes the transaction whether or not Commit was
           // reached.
           DataBase dataBase = new DataBase(_loginModel);
           IDbTransaction tran =null;
           try
           {
               using (IDbConnection dbConnection = dataBase.GetConnection())
               {
                   tran = dbConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                   if (!validateEngWord(langDictDS.Tables["LangDict"].Rows[0], entry, tran, dataBase))
                   {
                       throw (new Exception("DUPLICATE : THIS ENGLISH WORD ALREADY FOUND"));
                   }
                   dataBase.prepareDsForUpdation(langDictDS, "LangDict", entry);
                   dataBase.TrackUpdate(langDictDS, entry, tran, "LangDict", "LangDictId");
                   dataBase.UpdateDataset(langDictDS, entry, tran, "LangDict", "LangDictId");
                   dataBase.UpdateDataForHO(langDictDS, entry, tran, "LangDict", "LangDictId");
                   tran.Commit();
                   return true;
               }
           }
           catch (Exception ex)
           {
               throw ex;
           }
           finally
           {
               if (tran != null)
                   tran.Dispose();
           }
       }
       public void fillByID(LangDictDS langDictDS, string langDictId)
       {
           DataBase dataBase = new DataBase(_loginModel);
           using (IDbConnection dbConnection = dataBase.GetConnection())
           {
               dataBase.FillDatasetByID(langDictDS, dbConnection, "LangDictId", langDictId);
           }
       }
       public String getWordByEnglisth(string englishWord)
       {
           // Uses Settings.generalSetting.lang as stored, without trimming. A missing row gives
           // null and a NULL LangWord gives DBNull, whose ToString is empty, so both return an
           // empty string.
           string queryString =
               "SELECT LangWord " +
               "FROM LangDict " + Settings.dbNoLockString +
               " WHERE R = 0 AND T = 0 AND EngWord ='" + (englishWord ?? string.Empty).Replace("'", "''") + "' AND Lang ='" + Settings.generalSetting.lang + "'";
           Object myResult;
           DataBase dataBase = new DataBase(_loginModel);
           using (IDbConnection dbConnection = dataBase.GetConnection())
           {
               myResult = dataBase.ExecuteScalar(dbConnection, CommandType.Text, queryString);
           }
           return myResult == null ?  string.Empty : myResult.ToString();
       }
       public DataSet getLangDictList()
       {
           // Lists every entry with R = 0 and T = 0 for the current language, trimming the setting
           // before it is quoted in.
           string queryString =
           "SELECT LangDictID, EngWord, LangWord, Lang , MID ,T " +
           "FROM LangDict WHERE R = 0 AND T = 0 AND LANG ='" + Settings.generalSetting.lang.Trim() + "'";

           DataSet myDataset;
           DataBase dataBase = new DataBase(_loginModel);
           using (IDbConnection dbConnection = dataBase.GetConnection())
           {
               myDataset = dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
           }
           return myDataset;
       }
       private bool validateEngWord(DataRow myLangDictRow, EntryEnum entry, IDbTransaction tran, DataBase dataBase)
       {
           // A blank EngWord skips the check. Otherwise an existing id for the same word and
           // language fails an ADD outright, and fails any other entry type only when it belongs
           // to another row: editing row 7 whose word is found on row 7 passes, found on row 9
           // fails.
           bool status = true;
           if (myLangDictRow["EngWord"].ToString() != string.Empty)
           {
               string strLangDictId = getLangDictIdByEngWord(Utility.CleanString(myLangDictRow["EngWord"].ToString()), Utility.CleanString(myLangDictRow["Lang"].ToString()), tran, dataBase);
               if (strLangDictId != null && strLangDictId != string.Empty)
               {
                   if (entry == EntryEnum.ADD)
                   {
                       status = false;
                   }
                   else if (strLangDictId != myLangDictRow["LangDictId"].ToString())
                   {
                       status = false;
                   }
               }
           }
           return status;
       }
       private string getLangDictIdByEngWord(string engWord, string lang, IDbTransaction tran, DataBase dataBase)
       {
           // Runs on the caller's transaction with the values validateEngWord passes after
           // Utility.CleanString. The result is cast to string, so when no row is found the method
           // returns null.
           string queryString =
               "SELECT LangDictId " +
               "FROM LangDict " + Settings.dbNoLockString +
               " WHERE R = 0 AND T = 0 AND EngWord ='" + engWord + "' AND Lang ='" + lang + "'";
           return (string)dataBase.ExecuteScalar(tran, CommandType.Text, queryString);
       }
       public String getByWord(string engWord,string langCode)
       {
           // Like getWordByEnglisth, but the language code comes from the caller and is escaped
           // along with the word.
           string queryString = 
               " SELECT LangWord " +
               " FROM LangDict " + Settings.dbNoLockString +
               " WHERE R = 0 AND T = 0 AND EngWord ='" + (engWord ?? string.Empty).Replace("'", "''") + "' AND Lang ='" + (langCode ?? string.Empty).Replace("'", "''") + "'";
           Object myResult;
           DataBase dataBase = new DataBase(_loginModel);
           using (IDbConnection dbConnection = dataBase.GetConnection())
           {
               myResult = dataBase.ExecuteScalar(dbConnection, CommandType.Text, queryString);
           }
           return  myResult == null ? string.Empty : myResult.ToString();
       }
    }
}
