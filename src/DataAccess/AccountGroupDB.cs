/*
 * Saves and reads account groups and keeps the AcList table that links each group to its
 * ancestors. For a new entry, post first stamps a transaction number. Then, in one read-committed
 * transaction, it tracks the update, rebuilds AcList rows when the parent changes, and writes the
 * Acmast row and its HO copy. On modification it also copies changed RefAcmastId, BalSheet, DrCr,
 * AcActId and AcSuperId down to descendant groups found by getChildGroupTreeList. getParentById
 * and getByID open their own connections instead of using the transaction. The other public
 * methods are standalone reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Common;
using Common.Model;
using VPN.Entity;

namespace DataAccess
{
    public class AccountGroupDB
    {
        #region Declaration Part
        /// <summary>
        /// Passed to every DataBase, ControlDB and VPN_HelperDB created in this class, and to
        /// TranDB when a transaction number is fetched.
        /// </summary>
        private LoginModel _loginModel { get; set; }
        #endregion

        public AccountGroupDB(LoginModel loginModel)
        {
            _loginModel = loginModel;
        }

        /// <summary>
        /// Doubles single quotes so an id or name can sit inside a quoted SQL literal, for example
        /// G'1 becomes G''1. Null stays null.
        /// </summary>
        private static string sqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region Post Part

        /// <summary>
        /// The old and new values below are captured only for a Modify entry. The descendant
        /// updates compare them after the Acmast row is written. For a New entry they stay at their
        /// defaults and the whole cascade section is skipped.
        /// </summary>
        public bool post(AccountGroupDS ds, EntryEnum entry)
        {
            string consoTable = string.Empty;
            string paraTable = string.Empty;
            string oldSuperId = string.Empty;
            string oldRefAcmastId = string.Empty;
            string newRefAcMastId = string.Empty;
            string acmastId = string.Empty;
            string newacactid = string.Empty;
            string oldacactid = string.Empty;
            int oldbalsheet = 0;
            int oldDrCr = 0;
            int newbalsheet = 0;
            int newDrCr = 0;
            string newEdt = string.Empty;
            

            // Gathers rows through fillDSForHO during the cascades, then is sent once with
            // UpdateDataForHO after all three checks.
            DataSet dataForHoDS = new DataSet();
            

            DataBase dataBase = new DataBase(_loginModel);

            IDbTransaction tran = null;
            try
            {
                AclistDS aclistDS = new AclistDS();

                // Only a new entry gets a fresh TNo, and it is set before prepareDsForUpdation
                // runs on the DataSet.
                if (entry.Equals(EntryEnum.New))
                    replanceTranNo(ds);

                dataBase.prepareDsForUpdation(ds, "Acmast", entry);
                using (IDbConnection myConnection = dataBase.GetConnection())
                {
                    // Every write below shares this transaction, so one Commit applies them
                    // together.
                    tran = myConnection.BeginTransaction(IsolationLevel.ReadCommitted);
                    dataBase.TrackUpdate(ds, entry, tran, "Acmast", "AcMastId");
                    // updateAcList and getByID run before the Acmast row is written, so their
                    // reads return the parent and other values that were stored before this save.
                    if (entry.Equals(EntryEnum.Modify))
                    {
                        updateAcList(ds, aclistDS, tran);
                        // updateAcList only adds rows to the AcList DataSet, and the two calls
                        // below write them inside the transaction.
                        aclistDS.ExtendedProperties.Add("PrepareDSForUpdation", true);
                        dataBase.UpdateDataset(aclistDS, entry, tran, "AcList", "aclistId");
                        dataBase.UpdateDataForHO(aclistDS, entry, tran, "AcList", "aclistId");
                        // getByID must find the group, since Rows[0] is read at once. BalSheet and
                        // DrCr must be integer text, or int.Parse throws.
                        DataSet oldAccGrpDs = (getByID(ds.Tables[0].Rows[0]["AcmastId"].ToString()));
                        oldRefAcmastId = oldAccGrpDs.Tables[0].Rows[0]["RefAcmastId"].ToString();
                        oldSuperId = oldAccGrpDs.Tables[0].Rows[0]["AcSuperId"].ToString();
                        acmastId = oldAccGrpDs.Tables[0].Rows[0]["AcParentId"].ToString();
                        oldacactid = oldAccGrpDs.Tables[0].Rows[0]["AcActId"].ToString();
                        oldbalsheet = int.Parse(oldAccGrpDs.Tables[0].Rows[0]["BalSheet"].ToString());
                        oldDrCr = int.Parse(oldAccGrpDs.Tables[0].Rows[0]["DrCr"].ToString());
                        newRefAcMastId = ds.Tables["Acmast"].Rows[0]["RefAcmastId"].ToString();
                        // From here on acmastId holds this group's own id, which is the root
                        // passed to getChildGroupTreeList below.
                        acmastId = ds.Tables["Acmast"].Rows[0]["AcmastId"].ToString();
                        newacactid = ds.Tables["Acmast"].Rows[0]["AcActId"].ToString();
                        consoTable = ds.Tables["Acmast"].Rows[0]["AcParentId"].ToString();
                        paraTable = ds.Tables["Acmast"].Rows[0]["AcSuperId"].ToString();
                        newbalsheet = int.Parse(ds.Tables["Acmast"].Rows[0]["BalSheet"].ToString());
                        newDrCr = int.Parse(ds.Tables["Acmast"].Rows[0]["DrCr"].ToString());
                        // The cleaned EDt is stamped on every descendant row changed below and
                        // passed to fillDSForHO.
                        newEdt = Utility.CleanDateTime(ds.Tables["Acmast"].Rows[0]["EDt"].ToString());


                        
                    }
                    // The DataSet must carry a LogMast row, and its description is set to the
                    // account name before the Acmast write.
                    ds.Tables["LogMast"].Rows[0]["LogDesc"] = ds.Tables["Acmast"].Rows[0]["Account"];
                    dataBase.UpdateDataset(ds, entry, tran, "Acmast", "AcmastId");
                    dataBase.UpdateDataForHO(ds, entry, tran, "Acmast", "AcmastId");

                    if (entry.Equals(EntryEnum.Modify))
                    {
                        // A change in any of RefAcmastId, BalSheet or DrCr rewrites all three,
                        // plus EDt, on every descendant group, with no extra filter (1=1). For
                        // example, if G has child C1 with child D1, both C1 and D1 get G's new
                        // values.
                        if (!oldRefAcmastId.Equals(newRefAcMastId) || !oldbalsheet.Equals(newbalsheet) || !oldDrCr.Equals(newDrCr))
                        {
                            DataSet recursiveUpDs = getChildGroupTreeList(acmastId, dataBase, tran, "1=1");
                            foreach (DataRow rRow in recursiveUpDs.Tables[0].Rows)
                            {
                                string refAcMastUp = "UPDATE ACMAST SET REFACMASTID ='" + sqlValue(newRefAcMastId) + "', BALSHEET = " + newbalsheet + ", DRCR = " + newDrCr + ", EDt='" + sqlValue(newEdt) + "' WHERE AcmastId ='" + sqlValue(rRow["AcmastId"].ToString()) + "'";
                                dataBase.ExecuteNonQuery(tran, CommandType.Text, refAcMastUp);
                            }
                            fillDSForHO(dataForHoDS, "AcMast", newEdt, tran);
                        }
                        // Only descendants still carrying the old AcActId are changed, or those
                        // with a null AcActId when the old value was empty. For example, with old
                        // A and new B, a child with A becomes B and a child with C keeps C.
                        // Because the filter applies at every level, the walk also stops below
                        // that C child.
                        if (!oldacactid.Equals(newacactid))
                        {
                            string acActUpStr = "AcActId = '" + sqlValue(oldacactid) + "'";
                            if (string.IsNullOrEmpty(oldacactid))
                            {
                                acActUpStr = "AcActId IS NULL";
                            }
                            DataSet recursiveUpDs = getChildGroupTreeList(acmastId, dataBase, tran, acActUpStr);
                            foreach (DataRow rRow in recursiveUpDs.Tables[0].Rows)
                            {
                                string acActUp = "UPDATE ACMAST SET ACACTID ='" + sqlValue(newacactid) + "', EDt='" + sqlValue(newEdt) + "' WHERE AcmastId ='" + sqlValue(rRow["AcmastId"].ToString()) + "'";
                                dataBase.ExecuteNonQuery(tran, CommandType.Text, acActUp);
                            }
                            fillDSForHO(dataForHoDS, "AcMast", newEdt, tran);
                        }
                        // AcSuperId cascades the same way as AcActId. Only descendants that still
                        // hold the old super id, or a null one when the old value was empty, are
                        // changed, and the walk stops under any child that does not match.
                        if (!oldSuperId.Equals(paraTable))
                        {
                            string superIdUpStr = "AcSuperId ='" + sqlValue(oldSuperId) + "'";
                            if (string.IsNullOrEmpty(oldSuperId))
                            {
                                superIdUpStr = "AcSuperId IS NULL";
                            }
                            DataSet recursiveUpDs = getChildGroupTreeList(acmastId, dataBase, tran, superIdUpStr);
                            foreach (DataRow rRow in recursiveUpDs.Tables[0].Rows)
                            {
                                string superIdUp = "UPDATE ACMAST SET ACSUPERID ='" + sqlValue(paraTable) + "', EDt='" + sqlValue(newEdt) + "' WHERE AcmastId ='" + sqlValue(rRow["AcmastId"].ToString()) + "'";
                                dataBase.ExecuteNonQuery(tran, CommandType.Text, superIdUp);
                            }
                            fillDSForHO(dataForHoDS, "AcMast", newEdt, tran);
                        }
                        // Sends everything fillDSForHO gathered, once, after all cascades. It runs
                        // on every Modify, even when no cascade ran.
                        dataBase.UpdateDataForHO(dataForHoDS, entry, tran, "AcMast", "AcMastId");
                    }

                    tran.Commit();

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as DALException with " [Updatefailure]" appended to
                // the message, carrying the original exception and the DataSet. The transaction is
                // then disposed without being committed.
                throw new DALException(ex.Message + " [Updatefailure]", ex, ds);
            }
            finally
            {
                if (tran != null)
                    tran.Dispose();

            }
        }

        /// <summary>
        /// Delegates to VPN_HelperDB with the same transaction. post may call it up to three times
        /// with the same DataSet.
        /// </summary>
        private void fillDSForHO(DataSet dataForHoDS, string strTable, string strEDt, IDbTransaction tran)
        {
            VPN_HelperDB VHdb = new VPN_HelperDB(_loginModel);
            VHdb.fillDSForHO(dataForHoDS, strTable, strEDt, tran);
        }

        /// <summary>
        /// Writes a new transaction number from TranDB into the TNo of the first Acmast row only.
        /// </summary>
        private void replanceTranNo(AccountGroupDS ds)
        {
            string tNo = DataAccess.TranDB.getTranNo(_loginModel);

            DataRow drow;

            drow = ds.Tables["Acmast"].Rows[0];
            drow["TNo"] = tNo;
        }

        /// <summary>
        /// Fills the typed DataSet by AcMastId through FillDatasetByID, using its own connection.
        /// </summary>
        public void fillByID(AccountGroupDS ds, string acMastId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                dataBase.FillDatasetByID(ds, myConnection, "AcMastId", (acMastId));
            }
        }

        /// <summary>
        /// Rebuilds AcList links for every group listed under this one when its parent changes.
        /// Nothing happens if the stored parent already equals the new AcParentId. Old ancestor
        /// links are deleted directly in the transaction. New links are only added to aclistDS, and
        /// post writes them afterward. For example, if descendant D moves from the chain P1 to Root
        /// to the chain Q to Root, the rows (P1,D) and (Root,D) are deleted and (Q,D) and (Root,D)
        /// are added.
        /// </summary>
        private void updateAcList(AccountGroupDS ds, AclistDS aclistDS, IDbTransaction tran)
        {
            DataBase dataBase = new DataBase(_loginModel);
            DataSet dsTemp;
            string strOldParentId, strAcMastId, strSql;
            DataTable dt;
            DataRow dRow;

            strOldParentId = getParentById(ds.Tables["Acmast"].Rows[0]["AcmastId"].ToString());
            if (strOldParentId == (ds.Tables["Acmast"].Rows[0]["AcParentId"].ToString()))
            {
                return;
            }

            strAcMastId = ds.Tables["Acmast"].Rows[0]["AcMastId"].ToString();
            // Selects the AcList rows that have this group as an ancestor, which are the groups
            // whose links must move.
            strSql = " SELECT AcList.AcParentId,AcList.AcMastId FROM Aclist " + Common.Settings.dbNoLockString + "  WHERE  AcList.AcParentId = '" + sqlValue(strAcMastId) + "'";
            // slNo is incremented before each row and never reset. Two descendants with two new
            // ancestors each get Slno 2, 3, 4 and 5.
            int slNo = 1;

            dt = aclistDS.Tables["AcList"];

            dsTemp = dataBase.ExecuteDataset(tran, CommandType.Text, strSql);

            //Delete the Old tree

            for (int i = 0; i < dsTemp.Tables[0].Rows.Count; i++)
            {

                string ControlAcMastId = dsTemp.Tables[0].Rows[i]["AcmastId"].ToString();
                string ParentId = strOldParentId;

                // Walks up from the old parent and deletes one link per ancestor. The walk stops
                // when getParentById returns empty, which marks a group with no parent.
                while (ParentId != string.Empty)
                {
                    string strDeleteSql = "DELETE FROM aclist WHERE aclist.AcParentId ='" + sqlValue(ParentId) + "' AND aclist.AcMastId ='" + sqlValue(ControlAcMastId) + "'";
                    ParentId = getParentById(ParentId);
                    dataBase.ExecuteNonQuery(tran, CommandType.Text, strDeleteSql);
                }
            }


            //Insert new tree
            for (int i = 0; i < dsTemp.Tables[0].Rows.Count; i++)
            {
                string newParentId = ds.Tables["Acmast"].Rows[0]["AcParentId"].ToString();
                string ControlAcMastId = dsTemp.Tables[0].Rows[i]["AcmastId"].ToString();

                // Walks up from the new parent and adds one row per ancestor. Each row gets a new
                // id from ControlDB and takes Edt, TNO and LocId from the saved Acmast row.
                while (newParentId != string.Empty)
                {
                    slNo += 1;
                    dRow = dt.NewRow();
                    ControlDB controlDB = new ControlDB(_loginModel);
                    dRow["AcListId"] = controlDB.NewPrimaryId("AcList");
                    dRow["AcParentId"] = newParentId;
                    dRow["AcmastId"] = ControlAcMastId;
                    dRow["Slno"] = slNo;
                    dRow["R"] = 0;
                    dRow["T"] = 0;
                    dRow["Edt"] = ds.Tables["Acmast"].Rows[0]["Edt"];
                    dRow["TNO"] = ds.Tables["Acmast"].Rows[0]["TNO"];
                    dRow["LocId"] = ds.Tables["Acmast"].Rows[0]["LocId"];
                    dt.Rows.Add(dRow);
                    newParentId = getParentById(newParentId);
                }

            }



        }

        /// <summary>
        /// Returns every descendant of acMastId of Type 1 or 2 that passes the extra filter, as a
        /// single AcmastId column. The root itself is not included. The order is depth-first: if G
        /// has C1 (with D1) and C2, the result is C1, D1, C2. Direct children are filtered on T = 0
        /// only, while deeper levels also require R = 0. The filter text is spliced in as raw SQL.
        /// </summary>
        public DataSet getChildGroupTreeList(string acMastId, DataBase dataBase, IDbTransaction tran, string additonalFilterString)
        {

            string strSql = "SELECT AcMastId FROM Acmast " + Common.Settings.dbNoLockString + " WHERE T = 0 AND  (AcMast.Type = 1 OR AcMast.Type = 2) AND AcParentId ='" + sqlValue(acMastId) + "' AND " + additonalFilterString;
            DataSet dsData = new DataSet();
            // With no transaction, each query at each level opens its own connection. With a
            // transaction, each query runs on that transaction.
            if (tran == null)
            {

                using (IDbConnection myConnection = dataBase.GetConnection())
                {
                    dsData = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
                }
            }
            else
            {
                dsData = dataBase.ExecuteDataset(tran, CommandType.Text, strSql);
            }
            DataSet outPutDs = new DataSet();
            DataTable dt = new DataTable();
            dt.Columns.Add("AcmastId", typeof(string));
            outPutDs.Tables.Add(dt);
            foreach (DataRow dRow in dsData.Tables[0].Rows)
            {
                string childID = dRow["AcmastId"].ToString();
                outPutDs.Tables[0].Rows.Add(new object[] { childID });
                recursiveGetChildGroupTreeList(outPutDs, childID, dataBase, tran, additonalFilterString);
            }
            return outPutDs;
        }

        /// <summary>
        /// Appends the children of acmastID that pass the filter, then recurses into each child, so
        /// a child that fails the filter hides its whole subtree.
        /// </summary>
        private void recursiveGetChildGroupTreeList(DataSet outputDs, string acmastID, DataBase dataBase, IDbTransaction tran, string additionalFilterString)
        {
            string strSql = "SELECT AcMastId FROM ACMAST " + Common.Settings.dbNoLockString + " WHERE R = 0 AND T = 0 AND   (Acmast.Type = 1 or Acmast.Type = 2) AND AcParentId ='" + sqlValue(acmastID) + "' AND " + additionalFilterString;


            DataSet dsTemp = new DataSet();

            if (tran == null)
            {
                using (IDbConnection MyConnection = dataBase.GetConnection())
                {
                    dsTemp = dataBase.ExecuteDataset(MyConnection, CommandType.Text, strSql);
                }
            }
            else
            {
                dsTemp = dataBase.ExecuteDataset(tran, CommandType.Text, strSql);
            }

            // A group with no matching children ends this branch of the recursion.
            if (dsTemp.Tables[0].Rows.Count == 0)
                return;

            foreach (DataRow dRow in dsTemp.Tables[0].Rows)
            {
                string childId = dRow["acmastId"].ToString();
                outputDs.Tables[0].Rows.Add(new object[] { childId });
                recursiveGetChildGroupTreeList(outputDs, childId, dataBase, tran, additionalFilterString);
            }
        }


        #endregion

        #region Get Account Group

        /// <summary>
        /// To Get AccountGroup By Acmast ID
        /// </summary>
        /// <param name="acmastID"></param>
        /// <returns></returns>
        public DataSet getByID(string acmastID)
        {
            // Reads the group's stored attributes from AccountGrp, with no R or T filter. post
            // reads the first row of the result, so the group must exist.
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;                           // NoTag

            strSql = " SELECT AccountGrp.BalSheet,AccountGrp.AcSuperId,AccountGrp.AcActId, AccountGrp.HasSubAc,AccountGrp.LinkSub,AccountGrp.Account,AccountGrp.drcr, AccountGrp.AcParentid,AccountGrp.RefAcmastId  FROM AccountGrp  " + Common.Settings.dbNoLockString +
                     " WHERE AccountGrp.AcMastId = '" + sqlValue(acmastID) + "'";
            DataSet dsAccGroup;
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                dsAccGroup = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
            return dsAccGroup;
        }

        /// <summary>
        /// To Fill AccountGroup List
        /// </summary>
        /// <returns></returns>
        public DataSet getGroupList()
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;                                          // NoTag ;
            // Lists groups with T = 0, sorted by account name, with no R filter.
            strSql = "SELECT AccountGrp.acmastid,AccountGrp.account FROM AccountGrp  " + Common.Settings.dbNoLockString +
                      " WHERE AccountGrp.T = 0 ORDER BY AccountGrp.account";
            DataSet dsGetGroupList;
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                dsGetGroupList = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return dsGetGroupList;
        }
        /// <summary>
        /// To Get AccountGroup List By Condition
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataSet getGroupListByCondi(string condition)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;         //nOTAG
            // The caller's condition is appended as raw SQL after R=0. The T column is returned so
            // the caller can tell the rows apart.
            strSql = "SELECT AccountGrp.acmastid,AccountGrp.account,T FROM AccountGrp  " + Common.Settings.dbNoLockString + " WHERE AccountGrp.R=0 AND " +
                condition + " ORDER BY AccountGrp.account";   //nOTAG
            DataSet dsGetGroupList;
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                dsGetGroupList = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return dsGetGroupList;
        }
        /// <summary>
        /// To Get AcmastId by Account group Id
        /// </summary>
        /// <param name="accountGrp"></param>
        /// <returns></returns>
        public string getByAccountGrp(string accountGrp)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;   //nOTAG
            // Looks up an AcMastId by exact group name among rows with R = 0 and T = 0. A null
            // result passes through the cast.
            strSql = "SELECT AccountGrp.AcMastId FROM AccountGrp  " + Common.Settings.dbNoLockString + " WHERE AccountGrp.R=0 AND AccountGrp.T=0 AND AccountGrp.account = '" +
                sqlValue(accountGrp) + "'";   //nOTAG
            string acmastId;
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                acmastId = (string)dataBase.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }

            return acmastId;
        }


        public DataSet getByCondi(string dcondi)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;  //NoTag
            // Keeps rows with R = 0 and T of 0 or 1, then appends dcondi as raw SQL. dcondi must
            // not be null.
            strSql = "SELECT AccountGrp.acmastid,AccountGrp.account FROM AccountGrp  " + Common.Settings.dbNoLockString + " WHERE AccountGrp.R=0 AND (AccountGrp.T=0 or " +
                     "AccountGrp.T=1)  AND " + dcondi.ToString();
            DataSet ds;
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                ds = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return ds;
        }

        /// <summary>
        /// To Get AccountGroup ParentId By AcmastId
        /// </summary>
        /// <param name="acmastID"></param>
        /// <returns></returns>
        public string getParentById(string acmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;   // NoTag
            strSql = "SELECT AccountGrp.AcParentId  FROM AccountGrp  " + Common.Settings.dbNoLockString +
                     " WHERE AccountGrp.AcMastId='" + sqlValue(acmastID) + "'";
            Object acParentId;

            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                acParentId = dataBase.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            // A null or DBNull parent becomes an empty string, which updateAcList treats as the
            // top of the chain.
            if (acParentId != null && acParentId != DBNull.Value)
                return acParentId.ToString();
            return string.Empty;

        }
        /// <summary>
        /// To Get AccountGroup Ref Acmast ID By Acmast ID
        /// </summary>
        /// <param name="acmastID"></param>
        /// <returns></returns>
        public string getRefAcmastID(string acmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;           // NoTag
            strSql = "SELECT AccountGrp.RefAcmastId FROM AccountGrp  " + Common.Settings.dbNoLockString + " WHERE AccountGrp.AcMastId='" + sqlValue(acmastID) + "'";
            Object refAcmastId;

            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                refAcmastId = dataBase.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            // A null or DBNull reference id becomes an empty string.
            if (refAcmastId != null && refAcmastId != DBNull.Value)
                return refAcmastId.ToString();
            return string.Empty;

        }
        /// <summary>
        /// To Get AccountGroup Property by AccMastId
        /// </summary>
        /// <param name="acmastID"></param>
        /// <returns></returns>
        public DataSet getentityproperty(string acmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;
            // Returns the property columns, including NoMastId, for the group when R = 0, with no
            // T filter.
            strSql = "SELECT AccountGrp.BalSheet, AccountGrp.AcSuperId, AccountGrp.AcActId, AccountGrp.AcParentId,AccountGrp.HasSubAc,AccountGrp.LinkSub,AccountGrp.NoMastId  FROM AccountGrp  " + Common.Settings.dbNoLockString + " WHERE (R = 0) AND AccountGrp.AcmastId='" + sqlValue(acmastID) + "'";  // NoTag
            DataSet result;
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                result = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
            return result;

        }
        /// <summary>
        /// To Get AccountGroup Name By AcmastId
        /// </summary>
        /// <param name="acmastID"></param>
        /// <returns></returns>
        public string getAcGroupNameByID(string acmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;                    //NoTag
            strSql = "SELECT AccountGrp.Account FROM AccountGrp  " + Common.Settings.dbNoLockString + "  WHERE AccountGrp.R = 0  AND AccountGrp.AcmastId ='" + sqlValue(acmastID) + "'";
            Object result;

            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                result = dataBase.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            // A null result gives an empty string, and a DBNull result also turns into an empty
            // string through ToString.
            return result == null ? string.Empty : result.ToString();

        }

        public string getAcGroupNameKByID(string acmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;                    //NoTag
            // Same lookup as getAcGroupNameByID, but it returns the AccountK column.
            strSql = "SELECT AccountGrp.AccountK FROM AccountGrp  " + Common.Settings.dbNoLockString + "  WHERE AccountGrp.R = 0  AND AccountGrp.AcmastId ='" + sqlValue(acmastID) + "'";
            Object result;

            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                result = dataBase.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            return result == null ? string.Empty : result.ToString();

        }
        /// <summary>
        /// To Get AccountGroup List By Parent Id
        /// </summary>
        /// <param name="acparentID"></param>
        /// <returns></returns>
        public DataSet getAcListByParentID(string acparentID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;         // NoTag
            // Because updateAcList stores one AcList row per ancestor, this returns every group
            // listed under the parent at any depth, not only its direct children.
            strSql = "SELECT  AcMastId FROM AcList  " + Common.Settings.dbNoLockString + " WHERE R = 0 AND T = 0 AND AcParentId = '" + sqlValue(acparentID) + "'";
            DataSet dsGetAcList;
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                dsGetAcList = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }
            return dsGetAcList;

        }

        /// <summary>
        /// To Get AccountGroup SuperList
        /// </summary>
        /// <returns></returns>
        public DataSet getAcSuperList()
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;                     // NoTag
            // A group is treated as a super group when its AcMastID equals its own AcSuperID, and
            // only such groups with R = 0 and T = 0 are listed.
            strSql = "SELECT AccountGrp.AcSuperID,AccountGrp.Account  FROM AccountGrp  " + Common.Settings.dbNoLockString +
                    " WHERE AccountGrp.R=0 AND AccountGrp.T=0 AND AccountGrp.AcMastID=AccountGrp.AcSuperID";
            DataSet dsGetSupList;
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                dsGetSupList = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return dsGetSupList;
        }

        public DataSet getAcSuperListByParentId(string strParentId)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;                     // NoTag
            // Limits the super groups to the parent itself and its direct children.
            strSql = "SELECT AccountGrp.AcSuperID,AccountGrp.Account  FROM AccountGrp  " + Common.Settings.dbNoLockString +
                    " WHERE  (acparentid = '" + sqlValue(strParentId) + "' or AcMastId = '" + sqlValue(strParentId) + "') " +
                    "and AccountGrp.R=0 AND AccountGrp.T=0 AND AccountGrp.AcMastID=AccountGrp.AcSuperID";
            DataSet dsGetSupList;
            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                dsGetSupList = dataBase.ExecuteDataset(myConnection, CommandType.Text, strSql);
            }

            return dsGetSupList;
        }
        /// <summary>
        /// To Get AccountGroup Super Id By Acmast Id
        /// </summary>
        /// <param name="acmastID"></param>
        /// <returns></returns>
        public string getAcSuperID(string acmastID)
        {
            DataBase dataBase = new DataBase(_loginModel);
            string strSql;                  // NoTag
            strSql = "SELECT AccountGrp.AcSuperID FROM AccountGrp  " + Common.Settings.dbNoLockString + " WHERE AccountGrp.AcMastId='" + sqlValue(acmastID) + "'";
            Object refAcmastId;

            using (IDbConnection myConnection = dataBase.GetConnection())
            {
                refAcmastId = dataBase.ExecuteScalar(myConnection, CommandType.Text, strSql);
            }
            // A null or DBNull super id becomes an empty string.
            if (refAcmastId != null && refAcmastId != DBNull.Value)
                return refAcmastId.ToString();
            return string.Empty;

        }
        #endregion
    }
}
