/*
 * Two plain data holders: one carries login and location fields as strings, and the other holds a
 * token string, its type and a numeric expiry.
 */
namespace DataAccess
{
    public class APITokenModel
    {
        public string PridalinCustID { get; set; }
        public string BranchId { get; set; }
        public string SoftwareId { get; set; }
        public string MACID { get; set; }
        public string SysName { get; set; }
        public string UserId { get; set; }
        public string Pwd { get; set; }
        public string LoginLocID { get; set; }
    }
    public class MyToken
    {
        public string access_token { get; set; }
        public string token_type { get; set; }
        public long expires_in { get; set; }
    }
}
