// Stand-in of the head office's business layer (not in the repository) for the calls branches make by name to
// "BusinessRules.*": each method does what the branch side of DataAccess expects of it, through DataAccess.
using System.Data;
using Common.Model;
using DataAccess;

namespace BusinessRules
{
    public class VPN_Helper
    {
        private readonly LoginModel loginModel;

        public VPN_Helper(LoginModel loginModel)
        {
            this.loginModel = loginModel;
        }

        /// <summary>Stores a master's change-set for the branches (DataForBR and one DataForBRDet a branch).</summary>
        public bool updateDataForBR(DataSet distDS)
        {
            VPN_HelperDB vpnHelperDB = new VPN_HelperDB(loginModel);
            vpnHelperDB.prepareDSForUpdation(distDS);
            return vpnHelperDB.updateDataForBR(distDS);
        }
    }
}
