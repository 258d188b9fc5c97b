/*
 * Holds session context as plain settable properties. LoginModel bundles user and location ids
 * with a LocModel and a UserModel, and none of these classes validates or derives any value, so
 * callers read whatever was last assigned.
 */
namespace Common.Model
{
    /// <summary>The logged-in user, the active location and section, handed to every data-access class.</summary>
    public class LoginModel
    {
        /// <summary>
        /// Both nested models are created with the instance, so a new LoginModel's LocModel and
        /// UserModel can be read without a null check unless a caller assigns null.
        /// </summary>
        public LocModel LocModel { get; set; } = new LocModel();
        public UserModel UserModel { get; set; } = new UserModel();
        public string SDID { get; set; }
        public string UserId { get; set; }
        public string ActiveLocId { get; set; }
        public string ActiveSecId { get; set; }
    }

    public class LocModel
    {
        public string yearStartDt { get; set; }
        public string yearEndDt { get; set; }
        public string locationID { get; set; }
        /// <summary>
        /// itemProductRef starts as an empty string, while the other strings start as null and
        /// isCore starts at 0.
        /// </summary>
        public string itemProductRef { get; set; } = string.Empty;
        public string SecID { get; set; }
        public string locAcActID { get; set; }
        public string brPfix { get; set; }
        public string phoneNo { get; set; }
        public string mobileNo { get; set; }
        public string mailName { get; set; }
        public int isCore { get; set; }
    }

    public class UserModel
    {
        public string sDIDMasterFilter { get; set; }
        public string sDIDTranFilter { get; set; }
        public string ruleSetId { get; set; }
        public string homeLocId { get; set; }
        public string cloudLocID { get; set; }
        public string authDeviceId { get; set; }
        public string today { get; set; }
        public string userName { get; set; }
    }
}
