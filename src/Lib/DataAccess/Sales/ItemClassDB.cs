/*
 * Supplies pipe classification data, namely products, dimensions, sizes, gauges, makes and
 * lengths, and how items in ItMast use them. The ByCondi methods read one classification table
 * under a caller-supplied filter and ordering; the Tree methods return each classification node
 * joined to the make, product, gauge, size and dimension ids of items that use it. Every method
 * creates a DataBase from the stored login, opens a connection in a using block and returns the
 * DataSet from inside it, so the connection is disposed as the method returns.
 */
using System;
using System.Linq;
using System.Data;
using Common;

namespace DataAccess
{
  public  class ItemClassDB
    {
      private Common.Model.LoginModel _loginModel { get; set; }

      public ItemClassDB(Common.Model.LoginModel loginModel)
      {
          _loginModel = loginModel;
      }
      /// <summary>
      /// commonCondiString follows "R=0 and T=0 and" and commonOrderString follows ORDER BY, both
      /// unescaped, so each must be a non-empty SQL fragment, for example Name LIKE 'A%' and Name.
      /// </summary>
      public DataSet getProductByCondi(string commonCondiString, string commonOrderString)
      {
          DataBase dataBase = new DataBase(_loginModel);
          string queryString = "SELECT PipeProductId,Name,Code,StockCount,Mcolumn,Tcolumn,Type,ParentId" +
                                " FROM PipeProduct WHERE R=0 and T=0 and " + commonCondiString + " ORDER BY " + commonOrderString;
          using (IDbConnection dbConnection = dataBase.GetConnection())
          {
              return dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
          }
      }

      /// <summary>
      /// Same pattern as getProductByCondi over PipeDim, without StockCount, Mcolumn or Tcolumn.
      /// </summary>
      public DataSet getDimByCondi(string commonCondiString, string commonOrderString)
      {
          DataBase dataBase = new DataBase(_loginModel);
          string queryString = "SELECT PipeDimId,Name,Code,Type,ParentId" +
                                " FROM PipeDim WHERE R=0 and T=0 and " + commonCondiString + " ORDER BY " + commonOrderString;
          using (IDbConnection dbConnection = dataBase.GetConnection())
          {
              return dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
          }
      }

      public DataSet getSizeByCondi(string commonCondiString, string commonOrderString)
      {
          DataBase dataBase = new DataBase(_loginModel);
          // PipeDimId is aliased dimId, the same column name the Tree queries give the item's
          // dimension id.
          string queryString = "SELECT PipeSizeId,Name,Code,SizePara,Type,ParentId,PipeDimId as dimId" +
                                " FROM PipeSize WHERE R=0 and T=0 and " + commonCondiString + " ORDER BY " + commonOrderString;
          using (IDbConnection dbConnection = dataBase.GetConnection())
          {
              return dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
          }
      }

      /// <summary>
      /// Same pattern over PipeGauge, adding gaugePara.
      /// </summary>
      public DataSet getGaugeByCondi(string commonCondiString, string commonOrderString)
      {
          DataBase dataBase = new DataBase(_loginModel);
          string queryString = "SELECT PipeGaugeId,Name,Code,gaugePara,Type,ParentId" +
                                " FROM PipeGauge WHERE R=0 and T=0 and " + commonCondiString + " ORDER BY " + commonOrderString;
          using (IDbConnection dbConnection = dataBase.GetConnection())
          {
              return dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
          }
      }

      /// <summary>
      /// Same pattern over MakeMast.
      /// </summary>
      public DataSet getMakeByCondi(string commonCondiString, string commonOrderString)
      {
          DataBase dataBase = new DataBase(_loginModel);
          string queryString = "SELECT MakeMastId,Name,Code,Type,ParentId" +
                                " FROM MakeMast WHERE R=0 and T=0 and " + commonCondiString + " ORDER BY " + commonOrderString;
          using (IDbConnection dbConnection = dataBase.GetConnection())
          {
              return dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
          }
      }

      public DataSet getLengthByCondi(string commonCondiString, string commonOrderString)
      {
          DataBase dataBase = new DataBase(_loginModel);
          // Lengths have no table of their own: this returns the distinct pipemtr values of
          // matching ItMast rows, and because SELECT DISTINCT needs every ORDER BY item in the
          // select list, commonOrderString can only order by pipemtr.
          string queryString = "SELECT  distinct pipemtr" +
                                " FROM ItMast WHERE R=0 and T=0 and " + commonCondiString + " ORDER BY " + commonOrderString;
          using (IDbConnection dbConnection = dataBase.GetConnection())
          {
              return dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
          }
      }
      public DataSet getDimTree()
      {

          DataBase dataBase = new DataBase(_loginModel);
          // The RIGHT OUTER JOIN keeps every PipeDim row with R = 0 and T = 0, and the ItMast R
          // and T tests sit in the ON clause, so a dimension used by no such item still appears
          // once with NULL item columns. GROUP BY over all selected columns collapses duplicates:
          // two items sharing make, product, gauge, size and dimension give one row.
          string queryString = " SELECT     PipeDim.PipeDimId, PipeDim.Code, PipeDim.Name, PipeDim.Type, PipeDim.ParentId," +
                                    "ItMast.MakeMastId as makeId, ItMast.pipeProductId AS productId, ItMast.pipegaugeid as gaugeId,ItMast.pipesizeid as sizeId, ItMast.pipeDimId as dimId " +
                                    " FROM ItMast RIGHT OUTER JOIN" +
                                      " PipeDim ON ItMast.pipedimid = PipeDim.PipeDimId AND ItMast.R = 0 AND " +
                                      " ItMast.T = 0" +
                               " WHERE  (PipeDim.R = 0) AND (PipeDim.T = 0) " +
                              " GROUP BY PipeDim.PipeDimId, PipeDim.Code, PipeDim.Name, PipeDim.Type, PipeDim.ParentId," +
                                            "ItMast.MakeMastId , ItMast.pipeProductId , ItMast.pipegaugeid,ItMast.pipesizeid , ItMast.pipeDimId";
          using (IDbConnection dbConnection = dataBase.GetConnection())
          {
              return dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
          }
      }
      public DataSet getSizeTree()
      {

          DataBase dataBase = new DataBase(_loginModel);
          // Same shape as getDimTree, keyed on PipeSize through ItMast.pipesizeid.
          string queryString = " SELECT     PipeSize.PipeSizeId, PipeSize.Code, PipeSize.Name, PipeSize.Type, PipeSize.ParentId," +
                                    "ItMast.MakeMastId as makeId, ItMast.pipeProductId AS productId, ItMast.pipegaugeid as gaugeId,ItMast.pipesizeid as sizeId, ItMast.pipeDimId as dimId " +
                                    " FROM ItMast RIGHT OUTER JOIN" +
                                      " PipeSize ON ItMast.pipesizeid = PipeSize.PipeSizeId AND ItMast.R = 0 AND " +
                                      " ItMast.T = 0" +
                               " WHERE  (PipeSize.R = 0) AND (PipeSize.T = 0) " +
                              " GROUP BY PipeSize.PipeSizeId, PipeSize.Code, PipeSize.Name, PipeSize.Type, PipeSize.ParentId," +
                                            "ItMast.MakeMastId , ItMast.pipeProductId , ItMast.pipegaugeid,ItMast.pipesizeid , ItMast.pipeDimId";
          using (IDbConnection dbConnection = dataBase.GetConnection())
          {
              return dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
          }
      }
      public DataSet getGaugeTree()
      {

          DataBase dataBase = new DataBase(_loginModel);
          // Same shape as getDimTree, keyed on PipeGauge through ItMast.pipegaugeid.
          string queryString = " SELECT     Pipegauge.PipeGaugeId, Pipegauge.Code, Pipegauge.Name, Pipegauge.Type, Pipegauge.ParentId," +
                                    "ItMast.MakeMastId as makeId, ItMast.pipeProductId AS productId, ItMast.pipegaugeid as gaugeId,ItMast.pipesizeid as sizeId, ItMast.pipeDimId as dimId " +
                                    " FROM ItMast RIGHT OUTER JOIN" +
                                      " Pipegauge ON ItMast.pipegaugeid = Pipegauge.PipeGaugeId AND ItMast.R = 0 AND " +
                                      " ItMast.T = 0" +
                               " WHERE  (Pipegauge.R = 0) AND (Pipegauge.T = 0) " +
                              " GROUP BY Pipegauge.PipeGaugeId, Pipegauge.Code, Pipegauge.Name, Pipegauge.Type, Pipegauge.ParentId," +
                                            "ItMast.MakeMastId ,ItMast.pipeProductId , ItMast.pipegaugeid,ItMast.pipesizeid , ItMast.pipeDimId";
          using (IDbConnection dbConnection = dataBase.GetConnection())
          {
              return dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
          }
      }
      public DataSet getMakeTree()
      {

          DataBase dataBase = new DataBase(_loginModel);
          // Same shape as getDimTree, keyed on MakeMast; makeId repeats MakeMastId for matched
          // items and is NULL for makes no item uses.
          string queryString = " SELECT     MakeMast.MakeMastId, MakeMast.Code, MakeMast.Name, MakeMast.Type, MakeMast.ParentId," +
                                    "ItMast.MakeMastId as makeId, ItMast.pipeProductId AS productId, ItMast.pipegaugeid as gaugeId,ItMast.pipesizeid as sizeId, ItMast.pipeDimId as dimId " +
                                    " FROM ItMast RIGHT OUTER JOIN" +
                                      " MakeMast ON ItMast.MakeMastId = MakeMast.MakeMastId AND ItMast.R = 0 AND " +
                                      " ItMast.T = 0" +
                               " WHERE  (MakeMast.R = 0) AND (MakeMast.T = 0) " +
                              " GROUP BY MakeMast.MakeMastId, MakeMast.Code, MakeMast.Name, MakeMast.Type, MakeMast.ParentId," +
                                             "ItMast.MakeMastId , ItMast.pipeProductId , ItMast.pipegaugeid,ItMast.pipesizeid , ItMast.pipeDimId";
          using (IDbConnection dbConnection = dataBase.GetConnection())
          {
              return dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
          }
      }
      public DataSet getLengthTree()
      {
          DataBase dataBase = new DataBase(_loginModel);
          // Unfiltered counterpart of getLengthByCondi: distinct pipemtr over every ItMast row
          // with R = 0 and T = 0, with no ORDER BY, so the row order is not fixed.
          string queryString = "SELECT    distinct pipemtr  from ItMast " +
                               " WHERE  (ItMast.R = 0) AND (ItMast.T = 0) ";
                            
          using (IDbConnection dbConnection = dataBase.GetConnection())
          {
              return dataBase.ExecuteDataset(dbConnection, CommandType.Text, queryString);
          }
      }
      public DataSet getItemProducts()
      {
          DataSet myDataSet;
          DataBase dataBase = new DataBase(_loginModel);
          // Returns only the id and name of products with R = 0 and T = 0, sorted by Name.
          string sqlString = "SELECT PipeProductid, Name FROM PipeProduct " + Settings.dbNoLockString +
                             " WHERE PipeProduct.R = 0 AND PipeProduct.T = 0 ORDER BY Name";
          using (IDbConnection dbConnection = dataBase.GetConnection())
          {
              myDataSet = dataBase.ExecuteDataset(dbConnection, CommandType.Text, sqlString);
          }
          return myDataSet;
      }


    }
}
