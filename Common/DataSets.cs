/*
 * Builds the product's typed DataSets in code rather than from XSD files. Each DataSet subclass's
 * constructor calls the Schema helpers to add its tables, and most also add a LogMast table.
 * Within Schema, Table is the only method that creates columns; FactTable and LogMast only
 * lengthen its column list, and ZeroDefaults changes defaults on a table that already exists. No
 * DataRelation or foreign-key constraint is declared between tables, so links such as a detail
 * row's master id are plain string columns that the caller fills. Tables of the same name in
 * different DataSets are separate literals and can differ in columns and types.
 */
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
        /// <summary>
        /// Adds the table to ds and returns it. Tables.Add throws when ds already has a table of
        /// that name, so each name can be declared only once per DataSet. The key column is always
        /// a string, whatever the caller's list says.
        /// </summary>
        internal static DataTable Table(DataSet ds, string name, string key, params string[] columns)
        {
            DataTable dt = ds.Tables.Add(name);
            // The key becomes the single-column primary key, so every row needs a unique, non-null
            // key value, and Rows.Find can look a row up by it.
            dt.PrimaryKey = new[] { dt.Columns.Add(key, typeof(string)) };
            // The shared columns come after the caller's. If a caller already lists one of them,
            // or the key, the Contains check below skips the later copy, so the caller's spelling
            // and type win.
            foreach (string column in columns.Concat(new[] { "R:Int16", "T:Int16", "SlNo:Int32", "PhId", "EDT:DateTime", "TNo" }))
            {
                // Example: "VcNo:Int32" splits into VcNo and Int32 and gets System.Int32. "Remark"
                // has a single part and becomes a string column. "FactRowver:Byte[]" resolves to
                // System.Byte[].
                string[] part = column.Split(':');
                // Skipping names that are already present keeps a repeated name from raising the
                // collection's duplicate-name exception when the FactTable or shared columns
                // overlap the caller's list.
                if (!dt.Columns.Contains(part[0]))
                    dt.Columns.Add(part[0], part.Length == 1 ? typeof(string) : Type.GetType("System." + part[1]));
            }
            // New rows start with R and T at 0 instead of DBNull, so a row added without setting
            // them saves 0. Other Int16 columns get no default here.
            dt.Columns["R"].DefaultValue = (short)0;
            dt.Columns["T"].DefaultValue = (short)0;
            return dt;
        }

        /// <summary>
        /// Works like Table but inserts mid, LocId, uid and BID before the shared columns. Example:
        /// FactTable(ds, "Form", "FormId", "Remark") gives FormId, Remark, mid, LocId, uid, BID, R,
        /// T, SlNo, PhId, EDT, TNo.
        /// </summary>
        internal static DataTable FactTable(DataSet ds, string name, string key, params string[] columns)
        {
            return Table(ds, name, key, columns.Concat(new[] { "mid", "LocId", "uid", "BID" }).ToArray());
        }

        /// <summary>Flags (Int16 columns) start at 0, as the database's defaults.</summary>
        internal static void ZeroDefaults(DataTable dt)
        {
            // Visits only the columns present at call time, so it must run after the table is
            // fully built. R and T are set to 0 again, which changes nothing. Columns of other
            // types keep DBNull as their default.
            foreach (DataColumn c in dt.Columns)
                if (c.DataType == typeof(short))
                    c.DefaultValue = (short)0;
        }

        /// <summary>
        /// Adds the LogMast fact table to ds. A second call on the same DataSet would fail on
        /// Table's duplicate-name rule, so each constructor calls it at most once.
        /// </summary>
        internal static DataTable LogMast(DataSet ds)
        {
            return FactTable(ds, "LogMast", "LogMastId", "FactTableId", "FactTblName", "LogDesc", "AuthDeviceId");
        }
    }

    public class AcUnicodeDS : DataSet
    {
        public AcUnicodeDS()
        {
            // A single fact table; AcMastId is a plain string column with no constraint tying it
            // to any Acmast table.
            Schema.FactTable(this, "AcUnicode", "AcUnicodeId", "AcMastId", "Lang", "NameK");
        }
    }

    public class AccountGroupDS : DataSet
    {
        public AccountGroupDS()
        {
            // Uses the same Acmast column list that SubAccountDS declares. The two are separate
            // literals, so a column added to one does not appear in the other.
            Schema.FactTable(this, "Acmast", "AcMastId", "Account", "AccountK", "Name", "Pname", "AcParentId", "Type:Int32", "Pfix", "Pzero",
                "Vcno:Int32", "Sfix", "ShortAc", "AcSuperId", "AcActId", "BalSheet:Int16", "DrCr:Int16", "RefAcMastId", "HasSubAc:Int16",
                "LinkSub:Int16", "PrintOrder:Int32", "NoMastId", "SecId", "NoLocId", "NoEntryType:Int16", "IsfromCenter:Int16",
                "PartyMastId", "PriPartyMastId", "EccNo", "IsClosed:Int16", "AcOpenDt:DateTime");
            // Runs after Acmast is complete, so every Int16 column in it, such as BalSheet, DrCr,
            // HasSubAc, LinkSub and IsClosed, defaults to 0 for new rows.
            Schema.ZeroDefaults(Tables["Acmast"]);
            Schema.LogMast(this);
        }
    }

    public class AclistDS : DataSet
    {
        public AclistDS()
        {
            // Built with Table rather than FactTable, so LocId comes from the caller's list and
            // the table has no mid, uid or BID columns.
            Schema.Table(this, "AcList", "AcListId", "AcParentId", "AcMastId", "LocId");
        }
    }

    public class AllListDS : DataSet
    {
        public AllListDS()
        {
            // Built like AcList: a plain table with its own LocId and no fact columns.
            Schema.Table(this, "AllList", "AllListId", "AllParentId", "AllMastId", "LocId");
        }
    }

    public class AllmastDS : DataSet
    {
        public AllmastDS()
        {
            // Type is Int16 here. ZeroDefaults is not called, so a new row leaves Type as DBNull.
            Schema.FactTable(this, "Allmast", "AllMastId", "Name", "NameK", "Pfix", "PName", "PrintOrder:Int32", "AllParentId", "AllActId",
                "AllSuperId", "AllLinkID", "AllGrpCode", "EntityId", "NoMastId", "SecId", "InheritID", "Type:Int16");
            Schema.LogMast(this);
        }
    }

    public class BillSetDS : DataSet
    {
        public BillSetDS()
        {
            // This Allmast has fewer columns than the one in AllmastDS and declares Type as Int32,
            // so the two DataSets do not share one Allmast schema.
            Schema.FactTable(this, "Allmast", "AllMastId", "AllParentId", "AllActId", "AllSuperId", "EntityId", "NoMastId", "SecId", "Name", "Pfix", "Type:Int32");
            // BillTypeSet, Tradeconfig, TermMast and Billmeta each point back to the Allmast row
            // only through an AllMastId string. Nothing enforces that link, so the caller sets it
            // on each row.
            Schema.Table(this, "BillTypeSet", "BillTypeSetId", "AllMastId", "TradeHeadTypeId", "AcMastId", "AcSubId", "AcHeadId", "IsFixedParty:Int32",
                "RoundOffType:Int32", "IsLineNar:Int32", "PriceListId", "GwnPriceLstId", "TradeId", "ToTradeId", "RoundHeadId", "Cons2BillTypeId",
                "Amount:Decimal", "OverRide:Int32", "RepXLayoutId", "LayoutType:Int32", "RepName", "RepTitle", "IsPrg:Int32", "MethodName",
                "LockAfterPrint:Int32", "IsValidLicenece:Int32");
            Schema.Table(this, "Tradeconfig", "TradeconfigId", "AllMastId", "TaxRate:Decimal", "VatHead", "VatHeadId", "TradeHeadId", "TradeSubId");
            Schema.Table(this, "TermMast", "TermMastId", "AllMastId", "Percentage:Decimal", "Amount:Decimal", "TermTypeId", "AcMastId", "AcHeadId",
                "AcSubId", "VatClassId", "RoundOffType:Int32");
            Schema.Table(this, "Billmeta", "BillmetaId", "AllMastId", "FieldName");
            Schema.LogMast(this);
        }
    }

    public class CalcTmpDS : DataSet
    {
        public CalcTmpDS()
        {
            // Only the master CalcTmpM is a fact table. The detail CalcTmpD is plain, has no mid,
            // LocId, uid or BID, and refers to its master through CalcTmpMId.
            Schema.FactTable(this, "CalcTmpM", "CalcTmpMId", "Dt:DateTime", "TmpName", "UN");
            Schema.Table(this, "CalcTmpD", "CalcTmpDID", "CalcTmpMId", "Calctype", "PrcntRate:Decimal", "Amount:Decimal", "PrdSlabTrId",
                "AmountType", "AcmastId", "PrintOrder:Int32");
        }
    }

    public class ChangeMastDS : DataSet
    {
        public ChangeMastDS()
        {
            // FactRowver is a Byte[] column, so a binary value is stored as is. FactEdt is a
            // DateTime, and the remaining fields are strings.
            Schema.FactTable(this, "ChangeMast", "ChangeMastId", "BillNo", "FactTable", "FactPkeyName", "FactId", "ChangeMetaId", "FactEdt:DateTime",
                "FactRowver:Byte[]", "XmlDS", "SystemId", "SystemName", "UId", "UN");
            // A plain table: LocId comes from the caller's list, and rows reach ChangeMast only
            // through the ChangeMastId string.
            Schema.Table(this, "changedet", "ChangeDetId", "ChangeMastId", "Tbl", "TblPrimary", "Fld", "Old", "New", "ChangeMetaDetId", "LocId");
        }
    }

    public class CommentMastDS : DataSet
    {
        public CommentMastDS()
        {
            Schema.FactTable(this, "CommentMast", "CommentMastId", "Dt:DateTime", "Note", "UN", "FactTableId");
        }
    }

    public class CompanyDS : DataSet
    {
        public CompanyDS()
        {
            Schema.FactTable(this, "Company", "CompanyId", "CompanyName", "ActivePhID", "AddLockDt:DateTime", "EditLockDt:DateTime", "LnMrtFdt:DateTime", "LnMrtTdt:DateTime");
        }
    }

    public class ConfigCategoryDS : DataSet
    {
        public ConfigCategoryDS()
        {
            Schema.FactTable(this, "ConfigCategory", "ConfigCategoryId", "Name", "Type:Int16", "ParentId");
        }
    }

    public class ConfigMastDS : DataSet
    {
        public ConfigMastDS()
        {
            // Values are split across typed columns: NumValue is Decimal, DtValue is DateTime, and
            // CharValue, CharSubValue and AnyValue are strings.
            Schema.FactTable(this, "ConfigMast", "ConfigMastID", "ConfigName", "Remark", "Inbuilt:Int16", "ConfigCategoryId", "IsRisk:Int16",
                "Type:Int16", "ParentID", "ConfigType", "ConfigKind", "RuleSetID", "ConfigNo:Int32", "SoftwareIdList", "ValueType",
                "NumValue:Decimal", "CharValue", "CharSubValue", "DtValue:DateTime", "AnyValue", "ErrorMessage");
            // Only Inbuilt and Type get defaults here, not every Int16 column. Example: NewRow()
            // gives Inbuilt 0, Type 2, R 0, T 0, and leaves IsRisk as DBNull.
            Tables["ConfigMast"].Columns["Inbuilt"].DefaultValue = (short)0;
            Tables["ConfigMast"].Columns["Type"].DefaultValue = (short)2;
            Schema.LogMast(this);
        }
    }

    public class ConfigRuleDS : DataSet
    {
        public ConfigRuleDS()
        {
            Schema.FactTable(this, "RuleSet", "RuleSetID", "RuleSetName");
            // UserConfig repeats ConfigMast's value columns and refers to ConfigMast and RuleSet
            // through the ConfigMastID and RuleSetID strings.
            Schema.Table(this, "UserConfig", "UserConfigID", "ConfigMastID", "RuleSetID", "AppUserID", "AcMastID", "AcActID", "AcSuperID",
                "ConfigLocID", "ConfigSecId", "ConfigDt:DateTime", "ValueType", "NumValue:Decimal", "CharValue", "CharSubValue",
                "DtValue:DateTime", "AnyValue", "ParentID");
            Schema.LogMast(this);
        }
    }

    public class DataForBrDS : DataSet
    {
        public DataForBrDS()
        {
            // Plain tables. ByteData is a Byte[] column and FactEdt is a DateTime, while SeqNo has
            // no type suffix and stays a string.
            Schema.Table(this, "DataForBR", "DataForBRId", "NotifyID", "FactTable", "FactTableId", "FactEdt:DateTime", "ByteData:Byte[]", "SeqNo", "LocId");
            // IsSync is Int16 with no explicit default, so a new detail row holds DBNull there,
            // unlike R and T.
            Schema.Table(this, "DataForBRDet", "DataForBRDetId", "DataForBRId", "DistLocId", "IsSync:Int16", "LocId");
        }
    }

    public class FormDS : DataSet
    {
        public FormDS()
        {
            Schema.FactTable(this, "Form", "FormId", "Remark");
        }
    }

    public class HolidayMDS : DataSet
    {
        public HolidayMDS()
        {
            Schema.FactTable(this, "HoliDayMast", "HoliDayMastID", "FromDt:DateTime", "ToDt:DateTime", "Remark");
            // HoliDayDet refers to its master through the HoliDayMastID string. Its
            // IsGeneralHoliday flag has no default.
            Schema.Table(this, "HoliDayDet", "HoliDayDetID", "HoliDayMastID", "Dt:DateTime", "IsGeneralHoliday:Int16", "Remark");
            Schema.LogMast(this);
        }
    }

    public class InstallerNoteDS : DataSet
    {
        public InstallerNoteDS()
        {
            Schema.Table(this, "InstallerNote", "InstallerNoteId", "ModuleId", "DevDesc");
        }
    }

    public class ItemLevelDS : DataSet
    {
        public ItemLevelDS()
        {
            Schema.FactTable(this, "ItemLevelMast", "ItemLevelMastId", "Dt:DateTime", "RefNo");
            // The detail carries its own LocId and Dt. The Min and Max quantity and rate-percent
            // columns are Decimal.
            Schema.Table(this, "ItemLevelDet", "ItemLevelDetId", "ItemLevelMastId", "ItMastId", "LocId", "Dt:DateTime", "MinQty:Decimal",
                "MinRatePer:Decimal", "MaxQty:Decimal", "MaxRatePer:Decimal");
            Schema.LogMast(this);
        }
    }

    public class KindDS : DataSet
    {
        public KindDS()
        {
            Schema.FactTable(this, "LocKind", "LocKindId", "Name", "Type:Int16");
            Schema.LogMast(this);
        }
    }

    public class LangDictDS : DataSet
    {
        public LangDictDS()
        {
            Schema.FactTable(this, "LangDict", "LangDictId", "EngWord", "LangWord", "Lang");
        }
    }

    public class LocDS : DataSet
    {
        public LocDS()
        {
            // The date columns from BookBeginDt to YearEndDt are DateTime and SDSlNo is Int32. The
            // address and contact fields are strings.
            Schema.FactTable(this, "locSec", "LocSecId", "Name", "MailName", "BrPfix", "ShortName", "AcActId", "LocKindId", "IsLoc:Int16", "IsSec:Int16",
                "IsHo:Int16", "IsCore:Int16", "IsExtention:Int16", "IsOnline:Int16", "IsAllLoc:Int16", "IsAllSec:Int16", "BookBeginDt:DateTime",
                "DayBeginDt:DateTime", "DayEndDt:DateTime", "YearStartDt:DateTime", "YearEndDt:DateTime", "GSTNo", "SDID", "SDSlNo:Int32", "VillageId",
                "MobileNo", "Email", "PhoneNo", "DoorNo", "Add1", "Add2", "Add3", "Post", "Pincode");
            // After this call, every flag of locSec, from IsLoc to IsAllSec, defaults to 0 for new
            // rows.
            Schema.ZeroDefaults(Tables["locSec"]);
            Schema.LogMast(this);
        }
    }

    public class MenuDesignerItemDS : DataSet
    {
        public MenuDesignerItemDS()
        {
            Schema.FactTable(this, "Software", "SoftwareId", "SoftwareName");
            // Declares the same column list as MenuItem in MenuItemDS, under a different table and
            // key name.
            Schema.Table(this, "MenuDesignerItem", "MenuDesignerItemID", "SoftwareId", "MenuName", "AppUserID", "ParentID", "MenuHeadId", "Type:Int16", "FormType:Int16", "FormId", "MethodName", "Parameter", "Parameter1", "Parameter2", "Parameter3", "ParamCount:Int32", "HasMdiParent:Int16", "MenuDesc", "GQRptMastID", "CrystalFileName", "ReportId", "PrintOrder:Int32", "RightsFor", "MISelect:Int16", "MIDelete:Int16", "MIInsert:Int16", "MIModify:Int16", "MIPrint:Int16", "MIViewAdv:Int16", "MIPost:Int16", "DesignedBy", "Qa", "TestBy", "CreatedBy", "ShortCut", "AuthenticationModule", "ModuleName", "FromTable", "SelectCondi", "EnableOption", "BreakBar:Int16");
            Schema.LogMast(this);
        }
    }

    public class MenuItemDS : DataSet
    {
        public MenuItemDS()
        {
            Schema.FactTable(this, "Software", "SoftwareId", "SoftwareName");
            Schema.Table(this, "MenuItem", "MenuItemID", "SoftwareId", "MenuName", "AppUserID", "ParentID", "MenuHeadId", "Type:Int16", "FormType:Int16", "FormId", "MethodName", "Parameter", "Parameter1", "Parameter2", "Parameter3", "ParamCount:Int32", "HasMdiParent:Int16", "MenuDesc", "GQRptMastID", "CrystalFileName", "ReportId", "PrintOrder:Int32", "RightsFor", "MISelect:Int16", "MIDelete:Int16", "MIInsert:Int16", "MIModify:Int16", "MIPrint:Int16", "MIViewAdv:Int16", "MIPost:Int16", "DesignedBy", "Qa", "TestBy", "CreatedBy", "ShortCut", "AuthenticationModule", "ModuleName", "FromTable", "SelectCondi", "EnableOption", "BreakBar:Int16");
            Schema.LogMast(this);
        }
    }

    public class MenuPakageDS : DataSet
    {
        public MenuPakageDS()
        {
            Schema.FactTable(this, "PakageMast", "PakageMastId", "Name");
            Schema.LogMast(this);
        }
    }

    public class MetaTableDS : DataSet
    {
        public MetaTableDS()
        {
            Schema.FactTable(this, "MetaTable", "MetaTableID", "MetaTableName", "FieldListType");
            Schema.Table(this, "MetaField", "MetaFieldID", "MataTableID", "FieldName", "DisplayName", "FieldType");
        }
    }

    public class NarrationMastDS : DataSet
    {
        public NarrationMastDS()
        {
            Schema.FactTable(this, "NarrationMast", "NarrationMastID", "NarrationU", "VcTypeId", "UN");
        }
    }

    public class NoMaskDS : DataSet
    {
        public NoMaskDS()
        {
            Schema.FactTable(this, "NoMask", "NoMaskId", "Name", "NoWidth:Int32", "NoGenCode");
            // The detail's Int32 columns (element type, order, width, fill type, separator
            // position) have no default and start as DBNull.
            Schema.Table(this, "NoMaskDet", "NoMaskDetID", "NoMaskID", "NoElementType:Int32", "NoElementOrd:Int32", "ElementWidth:Int32",
                "PrefixChar", "SqFillType:Int32", "Saparator", "SaparatorPosition:Int32");
            Schema.LogMast(this);
        }
    }

    public class NomastDS : DataSet
    {
        public NomastDS()
        {
            Schema.FactTable(this, "Nomast", "NoMastId", "Name", "Abrv", "SecId", "NoGenCode", "NoMastType:Int32", "BrPrefixType:Int32");
            // NoConfig holds the series settings per date, location and PrdTypeId. Its Int32 flags
            // such as ChkDupli and EnablePfix start as DBNull.
            Schema.Table(this, "NoConfig", "NoConfigId", "NoMastId", "Dt:DateTime", "LocId", "PrdTypeId", "Pfix", "Sfix", "NoEntryType:Int32",
                "ChkDupli:Int32", "EnablePfix:Int32", "StartNo:Int32", "SQFillType:Int32", "SQWidth:Int32", "SQSaparator", "SQPosition:Int32");
            Schema.LogMast(this);
        }
    }

    public class PinMastDS : DataSet
    {
        public PinMastDS()
        {
            Schema.FactTable(this, "PinMast", "PinMastId", "PinCode", "Post", "PostK", "DistrictId");
        }
    }

    public class PlCodeMastDS : DataSet
    {
        public PlCodeMastDS()
        {
            Schema.FactTable(this, "Plcodemast", "PLCodeMastId", "PLCodeName", "PLParentId", "PLEntityId", "IsAllow:Int16", "Type:Int16",
                "IntCode:Int32", "StrCode", "DecValue:Decimal", "Remark", "PLCode", "NameK");
            Schema.LogMast(this);
        }
    }

    public class PlaceMastDS : DataSet
    {
        public PlaceMastDS()
        {
            Schema.FactTable(this, "PlaceMast", "PlaceMastId", "PlaceName", "PlaceNameK", "PlaceParentId", "Type:Int16", "Code");
            Schema.LogMast(this);
        }
    }

    public class PrdSlabTrDS : DataSet
    {
        public PrdSlabTrDS()
        {
            Schema.FactTable(this, "PrdSlabTr", "PrdSlabTrId", "Dt:DateTime", "Name", "PrdSlabTypeId", "GQOperatorID", "FLimit:Decimal",
                "TLimit:Decimal", "IntwlPrd:Int32", "IntwlPrdType");
            // The detail's FInclude and TInclude are Int16 with no default, and the amount and
            // provision columns are Decimal.
            Schema.Table(this, "PrdSlabTrDet", "PrdSlabTrDetId", "PrdSlabTrId", "Name", "PrintOrder:Int32", "FAmount:Decimal", "FInclude:Int16",
                "TAmount:Decimal", "TInclude:Int16", "Provision1:Decimal", "Provision2:Decimal", "PrdSlSubType");
        }
    }

    public class ProvTrDS : DataSet
    {
        public ProvTrDS()
        {
            // VcTypeId '#403': the entry is a voucher and BillMast is its fact table
            Schema.FactTable(this, "ProvTrMast", "ProvTrMastId", "BillMastId", "VcTypeId", "FromDt:DateTime", "ToDt:DateTime", "Dt:DateTime", "BillNo",
                "NoMastId", "NoEntryType:Int32", "Pfix", "VcNo:Int32", "Sfix", "SecId");
            // Each detail row carries both ProvTrMastId and BillMastId. BillMast below also
            // carries ProvTrMastId, so the two masters are linked both ways through string ids.
            Schema.Table(this, "ProvTrDet", "ProvTrDetId", "ProvTrMastId", "BillMastId", "BalsheetAcMastId", "BalsheetAcSubId", "IncomeExpAcMastId",
                "IncomeExpAcSubId", "Amount:Decimal");
            // BillMast is a fact table, so it gets its own mid, LocId, uid and BID alongside
            // ProvTrMast's.
            Schema.FactTable(this, "BillMast", "BillMastId", "ProvTrMastId", "BillNo", "Pfix", "VcNo:Int32", "Sfix", "Dt:DateTime", "TotDr:Decimal",
                "TotCr:Decimal", "SecId", "VcTypeId", "VcTypeSubId", "NoMastId", "NoEntryType:Int32");
            Schema.LogMast(this);
        }
    }

    public class StockTrDS : DataSet
    {
        public StockTrDS()
        {
            Schema.FactTable(this, "StockTrMast", "StockTrMastId", "Dt:DateTime", "SecId");
            // The detail repeats LocId, SecId and Dt at row level and keeps Dr and Cr as separate
            // Decimal columns.
            Schema.Table(this, "StockTrDet", "StockTrDetId", "StockTrMastId", "LocId", "SecId", "AcMastId", "AcHeadId", "AcSubId", "Dr:Decimal",
                "Cr:Decimal", "Dt:DateTime");
            Schema.LogMast(this);
        }
    }

    public class SubAccountDS : DataSet
    {
        public SubAccountDS()
        {
            Schema.FactTable(this, "Acmast", "AcMastId", "Account", "AccountK", "Name", "Pname", "AcParentId", "Type:Int32", "Pfix", "Pzero",
                "Vcno:Int32", "Sfix", "ShortAc", "AcSuperId", "AcActId", "BalSheet:Int16", "DrCr:Int16", "RefAcMastId", "HasSubAc:Int16",
                "LinkSub:Int16", "PrintOrder:Int32", "NoMastId", "SecId", "NoLocId", "NoEntryType:Int16", "IsfromCenter:Int16",
                "PartyMastId", "PriPartyMastId", "EccNo", "IsClosed:Int16", "AcOpenDt:DateTime");
            Schema.ZeroDefaults(Tables["Acmast"]);
            // AcExtra is added after ZeroDefaults has run, so its ActiveType and FreezeType flags
            // are not zeroed and default to DBNull.
            Schema.Table(this, "AcExtra", "AcExtraId", "AcMastId", "AcSubBaseId", "ActiveType:Int16", "FreezeType:Int16",
                "LicExpDt:DateTime", "HomeLocId");
            Schema.LogMast(this);
        }
    }

    public class SupportLogDS : DataSet
    {
        public SupportLogDS()
        {
            Schema.FactTable(this, "SupportLog", "SupportLogId", "Dt:DateTime", "Description");
        }
    }

    public class TableReportDS : DataSet
    {
        public TableReportDS()
        {
            Schema.FactTable(this, "GQTblMast", "GQTblMastID", "TableName", "Alias");
            Schema.Table(this, "GQField", "GQFieldID", "GQTblMastID", "FieldName", "DisplayName", "Type", "ControlType", "IsIdField:Int16",
                "QueryString", "IsAutoFill:Int16", "GQOperatorID");
        }
    }

    public class TaxActDS : DataSet
    {
        public TaxActDS()
        {
            Schema.FactTable(this, "TaxAct", "TaxActId", "TaxCode", "Name", "Remarks", "GS");
            Schema.LogMast(this);
        }
    }

    public class TemplePartyMastDS : DataSet
    {
        public TemplePartyMastDS()
        {
            Schema.FactTable(this, "PartyMastTemple", "PartyMastTempleId", "PartyNo", "Name");
        }
    }

    public class UserDS : DataSet
    {
        public UserDS()
        {
            Schema.FactTable(this, "AppUser", "AppUserId", "AppUserName", "PassWord", "FullName", "PartyMastId", "RuleSetId", "IsInActive:Int16",
                "HomeLocId", "HomeSecId", "LastLogDt:DateTime", "PwdExpDt:DateTime", "PwdExpDays:Int32", "IsOnlyView:Int16", "LastLogSystem",
                "Captcha", "SDID", "Mobile", "Email", "MultiFactAuth:Int16", "PrintOrder:Int32", "IsAllLoc:Int16", "IsAllSec:Int16",
                "IsSelectedEntry:Int16", "IsSelectedView:Int16", "SecurePwd:Int16", "EmailConfirmed:Int16", "MobileConfirmed:Int16", "isPWDSet:Int16");
            // Does the same as Schema.ZeroDefaults, inline: every Int16 flag of AppUser, from
            // IsInActive to isPWDSet, starts at 0.
            foreach (DataColumn flag in Tables["AppUser"].Columns.Cast<DataColumn>().Where(c => c.DataType == typeof(short)))
                flag.DefaultValue = (short)0;
            Schema.LogMast(this);
        }
    }

    public class VoucherDS : DataSet
    {
        public VoucherDS()
        {
            // Billmast, Voucher, ItRefMast and AcRefMast are fact tables and get mid, LocId, uid
            // and BID. BillExtra, Narration and AcRefDet are plain tables and do not.
            Schema.FactTable(this, "Billmast", "BillMastId", "BillNo", "Pfix", "VcNo:Int32", "Sfix", "Dt:DateTime", "Tm", "TotDr:Decimal", "TotCr:Decimal",
                "RefNo", "AcMastId", "AcHeadId", "AcSubId", "SecId", "VcTypeId", "VcTypeSubId", "NoMastId", "NoEntryType:Int32", "FactTableId",
                "VoFormType:Int32", "AID", "AP", "UN", "UCID", "UC");
            Schema.Table(this, "BillExtra", "BillExtraId", "BillMastId", "DayBeginDt:DateTime", "TotInt:Decimal");
            // Voucher rows refer to Billmast through BillMastId and also repeat Dt, VcTypeId and
            // VcTypeSubId at row level.
            Schema.FactTable(this, "Voucher", "VoucherId", "BillMastId", "AcMastId", "AcHeadId", "AcSubId", "Dr:Decimal", "Cr:Decimal", "Remark",
                "CqLeafNo", "VoTrTypeId", "SecId", "Dt:DateTime", "VcTypeId", "VcTypeSubId");
            Schema.Table(this, "Narration", "NarrationId", "BillMastId", "Narration", "NarrationK");
            Schema.FactTable(this, "ItRefMast", "ItRefMastId", "BillMastId", "ItMastId", "TrackNo", "Barcode", "Dt:DateTime", "ExpDt:DateTime",
                "SaleRate:Decimal", "PurchRate:Decimal", "AcMastId", "AcSubId", "VcTypeId", "SDID");
            Schema.FactTable(this, "AcRefMast", "AcRefMastId", "RefNo", "BillDt:DateTime", "AcMastId", "AcHeadId", "AcSubId", "BillMastId",
                "VoucherId", "BillAmt:Decimal");
            // AcRefDet refers to AcRefMast, Billmast and Voucher only through string id columns,
            // and RefType is an Int32 with no default.
            Schema.Table(this, "AcRefDet", "AcRefDetId", "AcRefMastId", "RefType:Int32", "AcMastId", "AcSubId", "BillMastId", "VoucherId",
                "VoMastId", "Dr:Decimal", "Cr:Decimal", "Dt:DateTime");
            Schema.LogMast(this);
        }
    }

    /// <summary>Parent/child relations whose ids TrackUpdate carries over (child, subchild, SubChildForeignKey).</summary>
    public class RelationData : DataSet
    {
        public RelationData()
        {
            // Built directly rather than through Schema, so the table has no primary key and none
            // of the shared columns. Columns.Add(name) makes each of the three columns a string.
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
            // The table and column names come from the nested AppUserDataTable. Only the
            // ColumnName of those DataColumn objects is read; the objects themselves are not added
            // to any table.
            Schema.FactTable(this, AppUserDataTable.TableName, AppUserDataTable.AppUserIDColumn.ColumnName, AppUserDataTable.AppUserNameColumn.ColumnName);
            // UserM is declared with the same columns in UserRoleDS. Here it sits beside AppUser
            // and there beside Rolemast, and each row holds both AppUserID and RolemastID.
            Schema.Table(this, "UserM", "UserMID", "MenuItemId", "RolemastID", "AppUserID", "Type:Int16", "MISelect:Int16", "MIDelete:Int16", "MIInsert:Int16", "MIModify:Int16", "MIPrint:Int16", "MIViewAdv:Int16", "MIPost:Int16");
            Schema.LogMast(this);
        }

        /// <summary>
        /// Exposes the AppUser names as constants. They match what the constructor passes to
        /// Schema, so callers can look up the table and columns by these names.
        /// </summary>
        public static class AppUserDataTable
        {
            public const string TableName = "AppUser";
            /// <summary>
            /// A DataColumn created with only a name is a string column that belongs to no table.
            /// </summary>
            public static readonly DataColumn AppUserIDColumn = new DataColumn("AppUserID");
            public static readonly DataColumn AppUserNameColumn = new DataColumn("AppUserName");
        }

        /// <summary>
        /// Holds the names Schema.LogMast creates, "LogMast" and "LogDesc", so callers can reach
        /// the log table and its description column through constants.
        /// </summary>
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
            // Follows the pattern of UserMenuItemDS: the Rolemast table, key and name column come
            // from the nested RolemastDataTable constants.
            Schema.FactTable(this, RolemastDataTable.TableName, RolemastDataTable.RolemastIDColumn.ColumnName, RolemastDataTable.RoleNameColumn.ColumnName);
            Schema.Table(this, "UserM", "UserMID", "MenuItemId", "RolemastID", "AppUserID", "Type:Int16", "MISelect:Int16", "MIDelete:Int16", "MIInsert:Int16", "MIModify:Int16", "MIPrint:Int16", "MIViewAdv:Int16", "MIPost:Int16");
            Schema.LogMast(this);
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
            // The key is passed as a literal that matches VehicleMastIdColumn's name. MenuItemId
            // is a plain string column.
            Schema.FactTable(this, VehicleMastDataTable.TableName, "VehicleMastId", "VehicleNo", "VehicleName", "MenuItemId");
            Schema.LogMast(this);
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
