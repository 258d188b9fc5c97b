namespace Common
{
    /// <summary>
    /// Application-wide settings that the host fills at start-up (company, general and software information,
    /// and the SQL fragments that the data-access layer puts into its queries).
    /// </summary>
    public static class Settings
    {
        /// <summary>Table hint written after each table name in a query.</summary>
        public static string dbNoLockString = " WITH (NOLOCK) ";

        /// <summary>Prefix (schema) written before each scalar function of the database.</summary>
        public static string dbFuncPfix = "dbo.";

        /// <summary>Key of the DataSet extended property that marks a DataSet as prepared for updation.</summary>
        public static string PrepareDSForUpdation = "PrepareDSForUpdation";

        public static CompanyInfo companyInfo = new CompanyInfo();
        public static GeneralSetting generalSetting = new GeneralSetting();
        public static SoftwareInfo softwareInfo = new SoftwareInfo();
    }

    public class CompanyInfo
    {
        public string ActivePHID { get; set; }
        public string aiscustomerID { get; set; }
        public string APIToken { get; set; }
        public string APIURL { get; set; }
        public string VPN_URL { get; set; }
        public string companyName { get; set; }
        public string hoLocID { get; set; }
        public bool IsVPNUpdate { get; set; }
        public bool isCloudHost { get; set; }
    }

    public class GeneralSetting
    {
        public string lang { get; set; } = string.Empty;
        public string appExePath { get; set; } = string.Empty;
        public bool isLinkApp { get; set; }
    }

    public class SoftwareInfo
    {
        /// <summary>1 when the photo/log data (the "_P" database) lives in the same database.</summary>
        public int IsPDataInSameDB { get; set; }
        public string softwareId { get; set; }
    }
}
