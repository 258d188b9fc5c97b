/*
 * Records amendments to a fact row in the changemast and changedet tables, and later settles them,
 * using field rules from ChangeMeta and ChangeMetaDet. post first sets R=2 on any R=0, T=-1 record
 * for the same fact table, id and meta. It then takes a new id from ControlDB and has
 * prepareChangeMastDS turn the amended DataSet's pending changes into a header row holding its
 * DiffGram XML, plus one changedet row per changed value. Finally it inserts them and runs
 * FillChangeState with slno -1. changeApprove, setChangeMastCommand, draftReject and
 * rejectAmendData later rewrite the T and R columns. Each method builds its own DataBase from the
 * constructor's login model and opens its own connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;

using System.IO; 
using System.Xml.XPath;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.SqlClient;
using Common;
using System.Net;
namespace DataAccess
{
    public class AmendmentDB
    {
        /// <summary>
        /// Login model from the constructor. Every method passes it to a new DataBase, and
        /// prepareChangeMastDS also reads the location id, user id and user name from it.
        /// </summary>
        private Common.Model.LoginModel _loginModel { get; set; }

        public AmendmentDB(Common.Model.LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. ab'c
        /// becomes ab''c. Null stays null, and string concatenation then puts nothing between the
        /// quotes, giving ''.
        /// </summary>
        private static string escapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

       /// <summary>
       /// Returns at most one changemast row for the fact table and id with T=-1, the one with the
       /// latest cdt. Unlike the list query, it also returns uid.
       /// </summary>
       public DataSet getChangeMastLastOne(string factTable, string factPkeyName, string factId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = "SELECT top 1 changemastid,billno,edt,factid,factPkeyName,factTable,changeMetaId,uid FROM changemast  " + Settings.dbNoLockString + " WHERE facttable= '" + escapeSql(factTable) + "' and factid= '" + escapeSql(factId) + "' and t=-1  order by cdt desc";
            using (IDbConnection connection = dataBase.GetConnection())
            {
                return dataBase.ExecuteDataset(connection, CommandType.Text, strSql);
            }
        }
       /// <summary>
       /// Same filter as getChangeMastLastOne, but returns every matching row, newest cdt first,
       /// and leaves out uid.
       /// </summary>
       public DataSet getChangeMastList(string factTable, string factPkeyName, string factId)
       {
           DataBase dataBase = new DataBase(_loginModel);
           string strSql = "SELECT changemastid,billno,edt,factid,factPkeyName,factTable,changeMetaId FROM changemast  " + Settings.dbNoLockString + " WHERE facttable= '" + escapeSql(factTable) + "' and factid= '" + escapeSql(factId) + "' and t=-1 order by cdt desc";
           using (IDbConnection connection = dataBase.GetConnection())
           {
               return dataBase.ExecuteDataset(connection, CommandType.Text, strSql);
           }
       }

       /// <summary>
       /// strCondi is appended verbatim after an AND, so it must be a complete SQL boolean
       /// expression that can refer to changemast columns. An empty strCondi leaves a trailing AND
       /// and the query fails.
       /// </summary>
       public DataSet getChangeMastData(string strCondi)
       {
           DataBase dataBase = new DataBase(_loginModel);
           string strSql = " select * from changemast " + Settings.dbNoLockString + " where R=0 and T=-1 and " + strCondi;
           using (IDbConnection connection = dataBase.GetConnection())
           {
               return dataBase.ExecuteDataset(connection, CommandType.Text, strSql);
           }
       }

       /// <summary>
       /// Reads SlNo of the PartyMast row with this id (R=0, T=0) and returns true only when it
       /// prints as -1. No row, a DBNull value (which prints as an empty string) or any exception
       /// from the query all give false.
       /// </summary>
       public bool isAmendData(string factTableId)
       {
           DataBase dataBase = new DataBase(_loginModel);

           string strSql = " select SlNo from PartyMast " + Settings.dbNoLockString + " where R=0 and T=0 and PartyMastId='" + escapeSql(factTableId) + "'";

           object result = null;
           try
           {
               using (IDbConnection connection = dataBase.GetConnection())
               {
                   result = dataBase.ExecuteScalar(connection, CommandType.Text, strSql);
               }
               
           }
           catch (Exception ex)
           {
           }
           return result!=null && result.ToString() == "-1" ? true : false;

       }

       /// <summary>
       /// Counts changemast rows with R=0 and T=-1 for the fact table and id. Returns true only for
       /// a count above zero; zero, null, DBNull or a query that throws give false.
       /// </summary>
       public bool isDataExistByPKID(string factTable, string factTableId)
       {
           DataBase dataBase = new DataBase(_loginModel);

           string strSql = " select count(*) from changemast " + Settings.dbNoLockString + " where R=0 and T=-1 and FactTable='" + escapeSql(factTable) + "' and FactId='" + escapeSql(factTableId) + "'";

           object result = null;
           try
           {
               using (IDbConnection connection = dataBase.GetConnection())
               {
                   result = dataBase.ExecuteScalar(connection, CommandType.Text, strSql);
               }

           }
           catch (Exception ex)
           {
           }

           return result != null && result!=DBNull.Value && Convert.ToInt32(result) > 0 ? true : false;
       }

       /// <summary>
       /// Builds three commands and stores them in ds.ExtendedProperties under DBCmdchangemast,
       /// DBCmdchangemastOther and DBCmdfact, replacing any earlier set. Only the first two run
       /// here, together in one transaction. Afterwards the chosen row has T=0, and every other row
       /// for the same fact table and id whose T was not 0 has T=5. The FillChangeState command is
       /// only stored on ds.
       /// </summary>
       public void setChangeMastCommand(DataSet ds,
           string changeMastId, string factTable, string factPkeyName,string factId)
       {
           DataBase dataBase = new DataBase(_loginModel);
           IDbTransaction transaction = null;
           
           var dbCommandChangeMast = dataBase.getSqlStringCommand("update changemast set t=0 where changemastid=@changemastid");
           dataBase.addInParameter(dbCommandChangeMast, "@changemastid", DbType.String, changeMastId);

           // Rows already at T=0 keep it, so an earlier chosen record for this fact is not moved
           // to 5.
           var dbCommandChangeMastOther = dataBase.getSqlStringCommand("update changemast set t=5 where changemastid<>@changemastid and factTable= @facttable and factid=@factid and t<>0");
           dataBase.addInParameter(dbCommandChangeMastOther, "@changemastid", DbType.String, changeMastId);
           dataBase.addInParameter(dbCommandChangeMastOther, "@facttable", DbType.String, factTable);
           dataBase.addInParameter(dbCommandChangeMastOther, "@factid", DbType.String, factId);


           DbCommand dbCommandFilChgState = dataBase.getStoredProcCommand("FillChangeState");
           dataBase.addInParameter(dbCommandFilChgState, "@TblName", DbType.String, factTable);
           dataBase.addInParameter(dbCommandFilChgState, "@KeyFieldName", DbType.String, factPkeyName);
           dataBase.addInParameter(dbCommandFilChgState, "@PkeyValue", DbType.String, factId);
           dataBase.addInParameter(dbCommandFilChgState, "@slno", DbType.Int16, 0); 

           // Only DBCmdchangemast is checked, because the three keys are always added and removed
           // together here. Without the removal, Add would throw on the duplicate keys when this
           // runs twice on the same DataSet.
           if (ds.ExtendedProperties.ContainsKey("DBCmdchangemast"))
           {
               ds.ExtendedProperties.Remove("DBCmdchangemast");
               ds.ExtendedProperties.Remove("DBCmdchangemastOther");
               ds.ExtendedProperties.Remove("DBCmdfact");
           }

           ds.ExtendedProperties.Add("DBCmdchangemast", dbCommandChangeMast);
           ds.ExtendedProperties.Add("DBCmdchangemastOther", dbCommandChangeMastOther);
           ds.ExtendedProperties.Add("DBCmdfact", dbCommandFilChgState);

           // Added only when absent, so a value the caller already stored under
           // UpdateDatasetOverwrite is kept.
           if (!ds.ExtendedProperties.ContainsKey("UpdateDatasetOverwrite"))
           {
               ds.ExtendedProperties.Add("UpdateDatasetOverwrite", true);
           }

           using (IDbConnection connection = dataBase.GetConnection())
           {
              
               // Both updates share this transaction, so the chosen row and the other rows change
               // together.
               transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
              

               dataBase.ExecuteNonQuery(transaction, dbCommandChangeMast);
               dataBase.ExecuteNonQuery(transaction, dbCommandChangeMastOther);

               transaction.Commit();


           }
       }

       /// <summary>
       /// First sets R=2 on the record and its details through deleteExistData, which commits in
       /// its own transaction. It then runs FillChangeState with slno 0 for the fact row. The
       /// procedure runs even when deleteExistData returned false. The return value is
       /// deleteExistData's result, and an exception from the procedure step is caught without
       /// changing it.
       /// </summary>
       public bool rejectAmendData(string changeMastId, string factTable, string factPkeyName, string factId)
       {
           bool result=false;
           try
           {
               result=deleteExistData(changeMastId);
               
               DataBase dataBase = new DataBase(_loginModel);
               IDbTransaction transaction = null;

               DbCommand dbCommandFilChgState = dataBase.getStoredProcCommand("FillChangeState");
               dataBase.addInParameter(dbCommandFilChgState, "@TblName", DbType.String, factTable);
               dataBase.addInParameter(dbCommandFilChgState, "@KeyFieldName", DbType.String, factPkeyName);
               dataBase.addInParameter(dbCommandFilChgState, "@PkeyValue", DbType.String, factId);
               dataBase.addInParameter(dbCommandFilChgState, "@slno", DbType.Int16, 0);
               


               using (IDbConnection connection = dataBase.GetConnection())
               {
                   transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
                   dataBase.ExecuteNonQuery(transaction, dbCommandFilChgState);
                   transaction.Commit();

               }

           }
           catch (Exception ex)
           { }
           return result;
       }

       /// <summary>
       /// In one transaction, sets T=0 on the chosen record and T=2 on every other changemast row
       /// for the same fact table and id, whatever their current T. Unlike setChangeMastCommand,
       /// rows already at T=0 are also changed. Returns true whenever no exception is thrown;
       /// exceptions reach the caller.
       /// </summary>
       public bool changeApprove(string changeMastId, string factTable, string factPkeyName, string factId)
       {
           DataBase dataBase = new DataBase(_loginModel);
           IDbTransaction transaction = null;

           var dbCommandChangeMast = dataBase.getSqlStringCommand("update changemast set t=0 where changemastid=@changemastid and factTable= @facttable and factid=@factid");
           dataBase.addInParameter(dbCommandChangeMast, "@changemastid", DbType.String, changeMastId);
           dataBase.addInParameter(dbCommandChangeMast, "@facttable", DbType.String, factTable);
           dataBase.addInParameter(dbCommandChangeMast, "@factid", DbType.String, factId);

           var dbCommandChangeMastOther = dataBase.getSqlStringCommand("update changemast set t=2 where changemastid<>@changemastid and factTable= @facttable and factid=@factid");
           dataBase.addInParameter(dbCommandChangeMastOther, "@changemastid", DbType.String, changeMastId);
           dataBase.addInParameter(dbCommandChangeMastOther, "@facttable", DbType.String, factTable);
           dataBase.addInParameter(dbCommandChangeMastOther, "@factid", DbType.String, factId);
           using (IDbConnection connection = dataBase.GetConnection())
           {
               transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
               dataBase.ExecuteNonQuery(transaction, dbCommandChangeMast);
               dataBase.ExecuteNonQuery(transaction, dbCommandChangeMastOther);
               transaction.Commit();
           }

           return true;
       }

       
        /// <summary>
        /// Loads the XmlDS text stored on the changemast row into the caller's modifiedDS through a
        /// temporary file and returns that same instance. Rows[0] throws when no row has this id.
        /// ReadXml with its default mode recognizes the DiffGram written by prepareChangeMastDS, so
        /// rows come back with their original and current values.
        /// </summary>
        public DataSet getXmlDS(string changeMastId, string factTable, string factPkeyName, string factId, DataSet modifiedDS)
       {
           DataBase dataBase = new DataBase(_loginModel);
           string strSql="SELECT xmlds  FROM changemast WHERE changemastid= '"+escapeSql(changeMastId)+"'";
           DataSet dSchange;
           using (IDbConnection connection = dataBase.GetConnection())
           {
               dSchange= dataBase.ExecuteDataset(connection, CommandType.Text, strSql);
           }
           string filePath = Path.GetTempFileName();
           StreamWriter tempfile=new StreamWriter(filePath);
           tempfile.WriteLine(dSchange.Tables[0].Rows[0]["xmlDS"]);
           tempfile.Close();
           
           // Constraints are switched off before loading so that loaded rows clashing with keys or
           // relations in modifiedDS's schema do not stop ReadXml. They stay off on the returned
           // DataSet.
           modifiedDS.EnforceConstraints = false;
           modifiedDS.ReadXml(filePath);
           return modifiedDS;
       }

        /// <summary>
        /// Builds a ChangeMastDS holding one ChangeMast header row and one changedet row per
        /// changed column value, or returns null when amendedDS has no pending changes. amendedDS
        /// must contain a table named factTable with at least one row and a mid column, and its
        /// changes must not yet be accepted, since both the DiffGram and GetChanges rely on the
        /// original row versions.
        /// </summary>
        public DataSet prepareChangeMastDS(string factTable, string factPkeyName,
            string factId, string changeMetaId, DataSet amendedDS,string newChangeMastId)
        {
            ChangeMastDS ds = new ChangeMastDS();
            DataRow dr=ds.Tables["ChangeMast"].NewRow();
            string changeMastId= newChangeMastId;
            dr["ChangeMastid"] = changeMastId;
            dr["Facttable"] = factTable;
            dr["FactPKeyName"] = factPkeyName;
            dr["Factid"] = factId;
            dr["PhId"] = Settings.companyInfo.ActivePHID;
           dr["LocId"] = _loginModel.LocModel.locationID;
            dr["UId"] = _loginModel.UserId;
            dr["UN"] = _loginModel.UserModel.userName;

            // Walks the host's addresses and stops at the first one of at most 20 characters that
            // starts and ends with a character Utility.isNumber accepts and has exactly three
            // dots. An IPv6 address, which has no dots, is passed over. If none matches, ip keeps
            // the last address tried, or stays empty when the list is empty.
            var name = Dns.GetHostName();

            var ip = "";

            int adrCount = (Dns.GetHostEntry(name)).AddressList.GetLength(0);
            for (int i = 0; i <= adrCount - 1; i++)
            {
                ip = (Dns.GetHostEntry(name)).AddressList[i].ToString();
                int dotCount = 0;
                
                if (!(ip.Length > 20))
                {
                    foreach (var c in ip)
                    {
                        if (c.ToString() == ".") { dotCount++; }
                    }
                    if (Utility.isNumber(ip.Substring(0, 1).ToString())
                        && Utility.isNumber(ip.Substring(ip.Length - 1, 1).ToString())
                        && dotCount == 3)
                    {

                        break;
                    }
                }
            }
            // systemid keeps at most the first 20 characters of the chosen address text.
            if (ip.Length > 20)
            { dr["systemid"] = ip.Substring(0, 20); }
            else { dr["systemid"] = ip.ToString(); }
            dr["SystemName"] = name;
            dr["T"] = -1;
            // Any casing of id, such as Id or id, is stored as ID; other key names stay as passed
            // in.
            if (factPkeyName.ToUpper() == "ID")
            {
                dr["FactPkeyName"] = "ID";
            }

            // Only the first row of the fact table supplies edt, rowver and mid. edt and rowver
            // are copied only when their columns exist, while a missing mid column makes the
            // indexer throw.
            DataRow drFact = amendedDS.Tables[factTable].Rows[0];
            if (drFact.Table.Columns.Contains("edt"))
                dr["Factedt"] = drFact["edt"];
            if (drFact.Table.Columns.Contains("rowver"))
                dr["FactRowver"] = drFact["rowver"];

            dr["ChangeMetaID"] = changeMetaId;

            dr["mid"] = drFact["mid"];
            dr["billno"] = changeMastId;

            // The whole amendedDS, changed and unchanged rows alike, is written as a DiffGram to a
            // temp file and read back as text into XmlDS, which getXmlDS later loads again.
            string TempFile = Path.GetTempFileName();
        
            amendedDS.WriteXml(TempFile, XmlWriteMode.DiffGram);

           StreamReader sr = File.OpenText(TempFile);
           dr["XmlDS"] = sr.ReadToEnd();
            sr.Close();
            ds.Tables["ChangeMast"].Rows.Add(dr);
           File.Delete(TempFile);
           
            // GetChanges returns null when no row in any table is added, deleted or modified, so
            // null here means there is nothing to record, and post then returns false.
            DataSet temDs = amendedDS.GetChanges();
            if (temDs == null)
            {
                return null;
            }
            else
            {
                foreach (DataTable table in temDs.Tables)
                {
                    
                    int rowCount=0;
                    // The key column is the table name followed by ID when such a column exists,
                    // else ID. For example, table PartyMast uses PartyMastID. If neither exists,
                    // row[priColName] throws.
                    string priColName = "ID";
                    if (table.Columns.Contains(table.TableName + "ID"))
                    {
                        priColName = table.TableName + "ID";
                    }
                    // rowCount and colCount start at 1 and count every row and column, including
                    // skipped ones, so each changedet id reflects its position within temDs.
                    foreach (DataRow row in table.Rows)
                    {
                        rowCount ++;
                        int colCount= 0;
                        foreach (DataColumn col in table.Columns)
                        {
                            colCount ++;
                            
                            // Added and deleted rows give no changedet entries: an added row has
                            // no Original version and a deleted row has no Current version, so
                            // reading both would throw.
                            if (row.RowState == DataRowState.Added || row.RowState == DataRowState.Deleted)
                            {
                            }
                            else if (!row[col, DataRowVersion.Current].Equals(row[col, DataRowVersion.Original]))
                            {
                                // Values that differ as objects but print the same are skipped.
                                // For example, an original DBNull and a current empty string both
                                // print as an empty string, so no row is written.
                                if (row[col, DataRowVersion.Current].ToString() == row[col, DataRowVersion.Original].ToString())
                                {
                                    continue;
                                }
                                else
                                {
                                    dr = ds.Tables["changedet"].NewRow();
                                    // Id format is changeMastId, underscore, table index,
                                    // underscore, row number, x, column number. For example, M1
                                    // with table 0, row 2 and column 5 gives M1_0_2x5. Row numbers
                                    // count only the changed rows held in temDs.
                                    dr["changedetid"] = changeMastId + "_" + temDs.Tables.IndexOf(table).ToString() + "_" + rowCount.ToString() + "x" + colCount.ToString();
                                    dr["changemastid"] = changeMastId;
                                    dr["tbl"] = table.TableName;
                                    // Stores the current key value as text, so a changed key is
                                    // recorded with its new value.
                                    dr["tblPrimary"] = row[priColName].ToString();

                                    dr["fld"] = col.ColumnName;
                                    dr["PhId"] = Settings.companyInfo.ActivePHID;
                                    dr["LocId"] = _loginModel.LocModel.locationID;
                                    // Old and new values are kept as text; DBNull becomes an empty
                                    // string.
                                    dr["new"] = row[col, DataRowVersion.Current].ToString();
                                    dr["old"] = row[col, DataRowVersion.Original].ToString();
                                    // One lookup query runs per changed column. An empty string is
                                    // stored when ChangeMetaDet has no entry for this meta id,
                                    // table and column.
                                    dr["ChangeMetaDetId"] = getMetaDetIdByCondi(changeMetaId, table.TableName, col.ColumnName);
                                    ds.Tables["changedet"].Rows.Add(dr);
                                }
                            }
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Finds an R=0, T=-1 record for the same fact table, id and meta, and if one exists sets
        /// R=2 on it and its details. Returns false only when the lookup throws. No match, or a
        /// deleteExistData that returned false, still gives true, so post goes on to insert.
        /// </summary>
        private bool updateExistData(string factTable,string factPkeyName,string factId,string changeMetaId)
        {
            ChangeMastDS localDS = new ChangeMastDS();
            try
            {
                string changeMastId = getChangeMastId(factTable, factId, changeMetaId);
                if(!string.IsNullOrEmpty(changeMastId))
                {
                     if(deleteExistData(changeMastId))
                     {
                         return true;
                     }
                    
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

       /// <summary>
       /// Fills changeMastDS in place, through FillDatasetByID on a new connection, with the rows
       /// whose ChangeMastId matches.
       /// </summary>
       public void fillByID(ChangeMastDS changeMastDS,string changeMastId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection connection = dataBase.GetConnection())
            {
                dataBase.FillDatasetByID(changeMastDS, connection, "ChangeMastId", changeMastId);
            }
        }

        /// <summary>
        /// In one transaction, runs FillChangeState with slno 0 for the fact row, then sets T=2 and
        /// R=2 on the record matching the id, fact table and fact id. Returns true whenever no
        /// exception is thrown; exceptions reach the caller.
        /// </summary>
        public bool draftReject(string changeMastId, string factTable, string factPkeyName, string factId)
       {
           DataBase dataBase = new DataBase(_loginModel);
           IDbTransaction transaction = null;


           DbCommand dbCommandFilChgState = dataBase.getStoredProcCommand("FillChangeState");
           dataBase.addInParameter(dbCommandFilChgState, "@TblName", DbType.String, factTable);
           dataBase.addInParameter(dbCommandFilChgState, "@KeyFieldName", DbType.String, factPkeyName);
           dataBase.addInParameter(dbCommandFilChgState, "@PkeyValue", DbType.String, factId);
           dataBase.addInParameter(dbCommandFilChgState, "@slno", DbType.Int16, 0);



           DbCommand dbCommandChangeMast = dataBase.getSqlStringCommand("update changemast set t =2 , r=2 where changemastid=@changemastid and factTable= @facttable and factid=@factid");
           dataBase.addInParameter(dbCommandChangeMast, "@changemastid", DbType.String, changeMastId);
           dataBase.addInParameter(dbCommandChangeMast, "@facttable", DbType.String, factTable);
           dataBase.addInParameter(dbCommandChangeMast, "@factid", DbType.String, factId);
           using (IDbConnection connection = dataBase.GetConnection())
           {
               transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);

               dataBase.ExecuteNonQuery(transaction, dbCommandFilChgState);
               dataBase.ExecuteNonQuery(transaction, dbCommandChangeMast);
               transaction.Commit();
           }

           return true;
       }
       /// <summary>
       /// The earlier R=2 marking commits in its own transaction before the insert, so it stays
       /// even if a later step fails. A new id is taken from ControlDB before it is known whether
       /// there are any changes. Returns false when prepareChangeMastDS returns null or any step
       /// throws, and true otherwise.
       /// </summary>
       public bool post(string factTable, string factPkeyName, string factId, string changeMetaId,
           DataSet amendedDS, ErrorData errorData)
        {
            try
            {
                if (updateExistData(factTable, factPkeyName, factId, changeMetaId))
                {

                    ControlDB controlDB = new ControlDB(_loginModel);
                    string newMastId=controlDB.newPrimaryIDSmall("ChangeMast");
                    DataSet ds = prepareChangeMastDS(factTable, factPkeyName, factId, changeMetaId, amendedDS,newMastId);
                    if (ds == null)
                    {
                        return false;
                    }
                    else
                    {
                        DataBase dataBase = new DataBase(_loginModel);
                        IDbTransaction transaction = null;
                       
                        DbCommand dbCommandFilChgState = dataBase.getStoredProcCommand("FillChangeState");
                        dataBase.addInParameter(dbCommandFilChgState, "@TblName", DbType.String, factTable);
                        dataBase.addInParameter(dbCommandFilChgState, "@KeyFieldName", DbType.String, factPkeyName);
                        dataBase.addInParameter(dbCommandFilChgState, "@PkeyValue", DbType.String, factId);
                        // slno is -1 here, while the reject paths pass 0.
                        dataBase.addInParameter(dbCommandFilChgState, "@slno", DbType.Int16, -1); 

                        using (IDbConnection connection = dataBase.GetConnection())
                        {
                            transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
                            // The insert of header and detail rows and the procedure share one
                            // transaction, so they are committed together.
                            dataBase.updateDataSetDirect(ds, EntryEnum.Add, transaction);
                            int a = dataBase.ExecuteNonQuery(transaction, dbCommandFilChgState);

                                transaction.Commit();

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs the update steps in a fixed order inside one transaction: prepareDsForUpdation,
        /// then TrackUpdate for the fact table and id, then the PrepareDSForUpdation flag is set in
        /// ExtendedProperties, then UpdateDataset. Any exception gives false.
        /// </summary>
        public bool update(ChangeMastDS changeMastDS, EntryEnum entry,string factTable, string factTableId)
        {
            try
            {
                DataBase dataBase = new DataBase(_loginModel);

                using (IDbConnection connection = dataBase.GetConnection())
                {
                    IDbTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
                    dataBase.prepareDsForUpdation(changeMastDS, factTable, entry);
                    dataBase.TrackUpdate(changeMastDS, entry, transaction, factTable, factTableId);
                    changeMastDS.ExtendedProperties["PrepareDSForUpdation"] = true;
                    dataBase.UpdateDataset(changeMastDS, entry, transaction);
                    transaction.Commit();
                }

            }
            catch (Exception ex)
            {
                return false;
            }
            return true;

        }

        /// <summary>
        /// Returns the ChangeMastId of an R=0, T=-1 row for this fact table, id and meta, or an
        /// empty string when there is none. With several matches, whichever value the unordered
        /// query yields first is taken.
        /// </summary>
        public string getChangeMastId(string factTable,string factId,string changeMetaId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = "select ChangeMastId from ChangeMast  " + Settings.dbNoLockString + " where T=-1 and R=0 and FactTable='" + escapeSql(factTable) + "' and FactId='" + escapeSql(factId)+"'"
                + " and ChangeMetaId='" + escapeSql(changeMetaId) + "'";
            object result;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                result=dataBase.ExecuteScalar(connection, CommandType.Text, strSql);
            }
            return result==null?string.Empty:result.ToString();
        }

        /// <summary>
        /// Detail rows for one record, leaving out the fields edt and slno. The fourth column holds
        /// the literal text DispMetaName in every row, not a value read from the table.
        /// </summary>
        public DataSet getChangeMastDet(string changeMastId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = "select Tbl,TblPrimary,Fld,'DispMetaName',Old,New,ChangeMetaDetId FROM changedet  " + Settings.dbNoLockString + " where Fld<>'edt' and Fld<>'slno' and  changemastid='" + escapeSql(changeMastId) + "'";

            DataSet ds;

            using (IDbConnection connection = dataBase.GetConnection())
            {
                 ds= dataBase.ExecuteDataset(connection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Returns at most one changemast row, matched only on its id, with no filter on T or R.
        /// </summary>
        public DataSet getChangeMastById(string changeMastId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = " SELECT top 1 changemastid,billno,edt,factid,factPkeyName,factTable,changeMetaId FROM changemast  " + Settings.dbNoLockString + " WHERE changemastid= '" + escapeSql(changeMastId) + "'";
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection,CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Sets R=2 on the ChangeMast row and all its ChangeDet rows in one transaction, so the
        /// rows stay in the tables. Returns false on any exception, and true otherwise, even when
        /// no row matched.
        /// </summary>
        private bool deleteExistData(string changeMastId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            IDbTransaction transaction = null;
            try
            {
                using (IDbConnection connection = dataBase.GetConnection())
                { 

                    DbCommand chngMstupdate = dataBase.getSqlStringCommand("update ChangeMast set R=2 where ChangeMastId=@changemastid");
                    dataBase.addInParameter(chngMstupdate, "@changemastid", DbType.String, changeMastId);

                    DbCommand chngdetupdate = dataBase.getSqlStringCommand("update ChangeDet set R=2 where ChangeMastId=@changemastid");
                    dataBase.addInParameter(chngdetupdate, "@changemastid", DbType.String, changeMastId);
                    transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);

                    dataBase.ExecuteNonQuery(transaction, chngMstupdate);
                    dataBase.ExecuteNonQuery(transaction, chngdetupdate);
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }


       

        /// <summary>
        /// Finds the ChangeMetaDetId for a meta id, table and field, or an empty string when none
        /// matches. Unlike most queries here, it does not append Settings.dbNoLockString.
        /// </summary>
        private string getMetaDetIdByCondi(string chgMetId, string tbl, string fld)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strsql = " select ChangeMetaDetId from ChangeMetaDet   where ChangeMetaId='" + escapeSql(chgMetId) + "' and tbl='" + escapeSql(tbl) + "' and Fld='" + escapeSql(fld) + "'";
            object result;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                result = dataBase.ExecuteScalar(connection, CommandType.Text, strsql);
            }
            return result==null?string.Empty:result.ToString();

        }

        /// <summary>
        /// All ChangeMetaDet rows for the meta id whose FactTbl matches the given fact table.
        /// </summary>
        public DataSet getAmendSchema(string changeMetaId,string factTbl)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql = " select * from ChangeMetaDet  " + Settings.dbNoLockString + " where ChangeMetaId= '" + escapeSql(changeMetaId) + "' and FactTbl='" + escapeSql(factTbl) + "'";
            DataSet ds;
            using (IDbConnection connection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(connection, CommandType.Text, strSql);
            }
            return ds;
        }

        /// <summary>
        /// Joins ChangeMeta to ChangeMetaDet and returns detail rows, each with its FormId, only
        /// when the meta id belongs to that form. Exceptions reach the caller.
        /// </summary>
        public DataSet getChangeMetaDet(string amendMetaId, string formId)
        {
            DataSet chgMetaDS = new DataSet();
            try
            {
                DataBase dataBase = new DataBase(_loginModel);


                string compStr = " select ChangeMeta.FormId, ChangeMetaDet.* from ChangeMeta inner join ChangeMetaDet on ChangeMetaDet.ChangeMetaId=ChangeMeta.ChangeMetaId " +
                                 " where ChangeMetaDet.ChangeMetaId='" + escapeSql(amendMetaId) + "' and ChangeMeta.FormId='" + escapeSql(formId) + "'";
                using (IDbConnection connection = dataBase.GetConnection())
                {
                    chgMetaDS = dataBase.ExecuteDataset(connection, CommandType.Text, compStr);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return chgMetaDS;
        }
    }
}
