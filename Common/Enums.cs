namespace Common
{
    /// <summary>The kind of entry a save works on; the code uses both spellings of some members.</summary>
    public enum EntryEnum
    {
        Insert,
        Modify,
        Delete,
        Update,
        New,
        NEW,
        Add,
        ADD,
        NewEntry,
        EditEntry,
        DeleteEntry,
        UnDelete,
        BeforeSave,
        EntryOnly,
        DirectSave,
        BranchToDist
    }

    public enum DatabaseTypeEnum
    {
        SqlServer,
        InSQLServer
    }

    public enum VoucherForms
    {
        Voucher = 1
    }
}
