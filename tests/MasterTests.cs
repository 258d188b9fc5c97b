using System;
using System.Data;
using System.Linq;
using Common;
using DataAccess;
using Xunit;

namespace DataAccess.Tests
{
    [Collection("db")]
    public class PLCodeMastDBTests
    {
        /// <summary>A code of a pick list saved through PLCodeMastDB.post.</summary>
        internal static string SaveCode(string name, string entityId, int intCode, string strCode, short type = 2)
        {
            PlCodeMastDS ds = new PlCodeMastDS();
            string id = TestDb.NewId();
            DataRow row = ds.Tables["Plcodemast"].Rows.Add(id, name, DBNull.Value, entityId);
            row["Type"] = type;
            row["IntCode"] = intCode;
            row["StrCode"] = strCode ?? (object)DBNull.Value;
            row["TNo"] = TranDB.getTranNo(TestDb.Login);
            ds.Tables["LogMast"].Rows.Add(TestDb.NewId(), id, "Plcodemast");
            Assert.True(new PLCodeMastDB(TestDb.Login).post(ds, EntryEnum.New));
            return id;
        }
    }
}
