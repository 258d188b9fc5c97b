/*
 * Holds several identifiers and a day as strings, plus an untyped version value.
 */
namespace DataAccess
{
    public class UISettings
    {
        public string ActivePhId { get; set; }
        public string PridalinCustId { get; set; }

        public string Today { get; set; }
        public string LocId { get; set; }
        public string SecID { get; set; }
        public object ApiVersion { get; set; }


    }
}
