using System;
using System.Data;
using System.Linq;

namespace Common
{
    // The typed DataSets of the product: each declares the tables that its data-access class loads and saves.

    /// <summary>
    /// Declares the tables of the typed DataSets. Every table has its key and the columns the save path fills
    /// (R, T, SlNo, PhId, EDT, TNo); a fact table also mid, LocId, uid and BID. A column is "Name" (text)
    /// or "Name:Type" with a System type name.
    /// </summary>
    internal static class Schema
    {
        internal static DataTable Table(DataSet ds, string name, string key, params string[] columns)
        {
            DataTable dt = ds.Tables.Add(name);
            dt.PrimaryKey = new[] { dt.Columns.Add(key, typeof(string)) };
            foreach (string column in columns.Concat(new[] { "R:Int16", "T:Int16", "SlNo:Int32", "PhId", "EDT:DateTime", "TNo" }))
            {
                string[] part = column.Split(':');
                if (!dt.Columns.Contains(part[0]))
                    dt.Columns.Add(part[0], part.Length == 1 ? typeof(string) : Type.GetType("System." + part[1]));
            }
            dt.Columns["R"].DefaultValue = (short)0;
            dt.Columns["T"].DefaultValue = (short)0;
            return dt;
        }

        internal static DataTable FactTable(DataSet ds, string name, string key, params string[] columns)
        {
            return Table(ds, name, key, columns.Concat(new[] { "mid", "LocId", "uid", "BID" }).ToArray());
        }

        internal static DataTable LogMast(DataSet ds)
        {
            return FactTable(ds, "LogMast", "LogMastId", "FactTableId", "FactTblName", "LogDesc", "AuthDeviceId");
        }
    }

    public class AcUnicodeDS : DataSet
    {
        public AcUnicodeDS()
        {
            Tables.Add("AcUnicode");
        }
    }

    public class AccountGroupDS : DataSet
    {
        public AccountGroupDS()
        {
            Tables.Add("Acmast"); Tables.Add("LogMast");
        }
    }

    public class AclistDS : DataSet
    {
        public AclistDS()
        {
            Tables.Add("AcList");
        }
    }

    public class AllListDS : DataSet
    {
        public AllListDS()
        {
            Tables.Add("AllList");
        }
    }

    public class AllmastDS : DataSet
    {
        public AllmastDS()
        {
            Tables.Add("Allmast"); Tables.Add("LogMast");
        }
    }

    public class BillSetDS : DataSet
    {
        public BillSetDS()
        {
            Tables.Add("Allmast"); Tables.Add("LogMast");
        }
    }

    public class CalcTmpDS : DataSet
    {
        public CalcTmpDS()
        {
            Tables.Add("CalcTmpM");
        }
    }

    public class ChangeMastDS : DataSet
    {
        public ChangeMastDS()
        {
            Schema.FactTable(this, "ChangeMast", "ChangeMastId", "BillNo", "FactTable", "FactPkeyName", "FactId", "ChangeMetaId", "FactEdt:DateTime",
                "FactRowver:Byte[]", "XmlDS", "SystemId", "SystemName", "UId", "UN");
            Schema.Table(this, "changedet", "ChangeDetId", "ChangeMastId", "Tbl", "TblPrimary", "Fld", "Old", "New", "ChangeMetaDetId", "LocId");
        }
    }

    public class CommentMastDS : DataSet
    {
        public CommentMastDS()
        {
            Tables.Add("CommentMast");
        }
    }

    public class CompanyDS : DataSet
    {
        public CompanyDS()
        {
            Tables.Add("Company");
        }
    }

    public class ConfigCategoryDS : DataSet
    {
        public ConfigCategoryDS()
        {
            Tables.Add("ConfigCategory"); Tables.Add("AllMast");
        }
    }

    public class ConfigMastDS : DataSet
    {
        public ConfigMastDS()
        {
            Tables.Add("ConfigMast"); Tables.Add("LogMast");
        }
    }

    public class ConfigRuleDS : DataSet
    {
        public ConfigRuleDS()
        {
            Tables.Add("RuleSet"); Tables.Add("UserConfig"); Tables.Add("LogMast");
        }
    }

    public class DataForBrDS : DataSet
    {
        public DataForBrDS()
        {
            Schema.Table(this, "DataForBR", "DataForBRId", "NotifyID", "FactTable", "FactTableId", "FactEdt:DateTime", "ByteData:Byte[]", "SeqNo", "LocId");
            Schema.Table(this, "DataForBRDet", "DataForBRDetId", "DataForBRId", "DistLocId", "IsSync:Int16", "LocId");
        }
    }

    public class FormDS : DataSet
    {
        public FormDS()
        {
            Tables.Add("Form");
        }
    }

    public class HolidayMDS : DataSet
    {
        public HolidayMDS()
        {
            Schema.FactTable(this, "HoliDayMast", "HoliDayMastID", "FromDt:DateTime", "ToDt:DateTime", "Remark");
            Schema.Table(this, "HoliDayDet", "HoliDayDetID", "HoliDayMastID", "Dt:DateTime", "IsGeneralHoliday:Int16", "Remark");
            Schema.LogMast(this);
        }
    }

    public class InstallerNoteDS : DataSet
    {
        public InstallerNoteDS()
        {
            Tables.Add("InstallerNote");
        }
    }

    public class ItemLevelDS : DataSet
    {
        public ItemLevelDS()
        {
            Tables.Add("ItemLevelMast"); Tables.Add("LogMast");
        }
    }

    public class KindDS : DataSet
    {
        public KindDS()
        {
            Tables.Add("LocKind"); Tables.Add("LogMast");
        }
    }

    public class LangDictDS : DataSet
    {
        public LangDictDS()
        {
            Tables.Add("LangDict");
        }
    }

    public class LocDS : DataSet
    {
        public LocDS()
        {
            Tables.Add("locSec"); Tables.Add("LogMast");
        }
    }

    public class MenuDesignerItemDS : DataSet
    {
        public MenuDesignerItemDS()
        {
            Tables.Add("Software"); Tables.Add("AppUser"); Tables.Add("LogMast");
        }
    }

    public class MenuItemDS : DataSet
    {
        public MenuItemDS()
        {
            Tables.Add("Software"); Tables.Add("AppUser"); Tables.Add("LogMast");
        }
    }

    public class MenuPakageDS : DataSet
    {
        public MenuPakageDS()
        {
            Tables.Add("PakageMast"); Tables.Add("LogMast");
        }
    }

    public class MetaTableDS : DataSet
    {
        public MetaTableDS()
        {
            Tables.Add("GQRptMast"); Tables.Add("MetaTable"); Tables.Add("MetaField");
        }
    }

    public class NarrationMastDS : DataSet
    {
        public NarrationMastDS()
        {
            Tables.Add("NarrationMast");
        }
    }

    public class NoMaskDS : DataSet
    {
        public NoMaskDS()
        {
            Tables.Add("NoMask"); Tables.Add("LogMast");
        }
    }

    public class NomastDS : DataSet
    {
        public NomastDS()
        {
            Tables.Add("Nomast"); Tables.Add("LogMast");
        }
    }

    public class PinMastDS : DataSet
    {
        public PinMastDS()
        {
            Tables.Add("PinMast");
        }
    }

    public class PlCodeMastDS : DataSet
    {
        public PlCodeMastDS()
        {
            Tables.Add("Plcodemast"); Tables.Add("LogMast");
        }
    }

    public class PlaceMastDS : DataSet
    {
        public PlaceMastDS()
        {
            Tables.Add("PlaceMast"); Tables.Add("LogMast");
        }
    }

    public class PrdSlabTrDS : DataSet
    {
        public PrdSlabTrDS()
        {
            Tables.Add("PrdSlabTr");
        }
    }

    public class ProvTrDS : DataSet
    {
        public ProvTrDS()
        {
            Tables.Add("ProvTrMast");
        }
    }

    public class StockTrDS : DataSet
    {
        public StockTrDS()
        {
            Tables.Add("StockTrMast"); Tables.Add("LogMast");
        }
    }

    public class SubAccountDS : DataSet
    {
        public SubAccountDS()
        {
            Tables.Add("Acmast"); Tables.Add("AcExtra"); Tables.Add("LogMast");
        }
    }

    public class SupportLogDS : DataSet
    {
        public SupportLogDS()
        {
            Tables.Add("SupportLog");
        }
    }

    public class TableReportDS : DataSet
    {
        public TableReportDS()
        {
            Tables.Add("GQTblMast");
        }
    }

    public class TaxActDS : DataSet
    {
        public TaxActDS()
        {
            Tables.Add("TaxAct"); Tables.Add("LogMast");
        }
    }

    public class TemplePartyMastDS : DataSet
    {
        public TemplePartyMastDS()
        {
            Tables.Add("PartyMastTemple");
        }
    }

    public class UserDS : DataSet
    {
        public UserDS()
        {
            Tables.Add("AppUser"); Tables.Add("LogMast");
        }
    }

    public class VoucherDS : DataSet
    {
        public VoucherDS()
        {
            Tables.Add("Billmast"); Tables.Add("ItRefMast"); Tables.Add("AcRefdet"); Tables.Add("AcRefMast"); Tables.Add("LogMast");
        }
    }

    /// <summary>Parent/child relations whose ids TrackUpdate carries over (child, subchild, SubChildForeignKey).</summary>
    public class RelationData : DataSet
    {
        public RelationData()
        {
            DataTable dt = Tables.Add("Relation");
            dt.Columns.Add("child");
            dt.Columns.Add("subchild");
            dt.Columns.Add("SubChildForeignKey");
        }
    }

    public class UserMenuItemDS : DataSet
    {
        public UserMenuItemDS()
        {
            Tables.Add(AppUserDataTable.TableName);
            Tables.Add(LogMastDataTable.TableName);
        }

        public static class AppUserDataTable
        {
            public const string TableName = "AppUser";
            public static readonly DataColumn AppUserIDColumn = new DataColumn("AppUserID");
            public static readonly DataColumn AppUserNameColumn = new DataColumn("AppUserName");
        }

        public static class LogMastDataTable
        {
            public const string TableName = "LogMast";
            public static readonly DataColumn LogDescColumn = new DataColumn("LogDesc");
        }
    }

    public class UserRoleDS : DataSet
    {
        public UserRoleDS()
        {
            Tables.Add(RolemastDataTable.TableName);
            Tables.Add(LogMastDataTable.TableName);
        }

        public static class RolemastDataTable
        {
            public const string TableName = "Rolemast";
            public static readonly DataColumn RolemastIDColumn = new DataColumn("RolemastID");
            public static readonly DataColumn RoleNameColumn = new DataColumn("RoleName");
        }

        public static class LogMastDataTable
        {
            public const string TableName = "LogMast";
            public static readonly DataColumn LogDescColumn = new DataColumn("LogDesc");
        }
    }

    public class VehicleMastDS : DataSet
    {
        public VehicleMastDS()
        {
            Tables.Add(VehicleMastDataTable.TableName);
            Tables.Add(LogMastDataTable.TableName);
        }

        public static class VehicleMastDataTable
        {
            public const string TableName = "VehicleMast";
            public static readonly DataColumn VehicleMastIdColumn = new DataColumn("VehicleMastId");
            public static readonly DataColumn VehicleNameColumn = new DataColumn("VehicleName");
        }

        public static class LogMastDataTable
        {
            public const string TableName = "LogMast";
            public static readonly DataColumn LogDescColumn = new DataColumn("LogDesc");
        }
    }
}
