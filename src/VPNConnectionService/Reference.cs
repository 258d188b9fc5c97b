// The head-office sync service reference (WCF, net.tcp at Settings.companyInfo.VPN_URL):
// the service contract, its parameter carrier and the client.
using System;
using System.Data;
using System.Runtime.Serialization;
using System.ServiceModel;
using Common;
using Common.Model;

namespace DataAccess.VPNConnectionService
{
    /// <summary>
    /// WCF builds each operation's action from this namespace and contract name, so both must match
    /// the service's contract or calls are not dispatched.
    /// </summary>
    [ServiceContract(Namespace = "http://tempuri.org/", Name = "IConnectionService")]
    public interface IConnectionService
    {
        [OperationContract]
        bool isAvailable();

        [OperationContract]
        string getHOServerDt();

        [OperationContract]
        string CheckBranch(string timeZoneName, DateTime entryDt, string phId, LoginModel loginModel);

        [OperationContract]
        string UpdateBranchData(string phId, DataSet brDataSet, string factTable, DateTime cdt, string tNo, DateTime factEdt, string factCode, int isNewData, string seqNo, LoginModel loginModel);

        [OperationContract]
        string UpdateBranchDataPDataBase(string phId, DataSet brDataSet, string factTable, DateTime cdt, string tNo, DateTime factEdt, string factCode, int isNewData, string seqNo, LoginModel loginModel);

        /// <summary>
        /// Each of these calls names its target by two strings and carries the arguments in a
        /// ParameterTransfer instead of typed parameters.
        /// </summary>
        [OperationContract]
        DataSet getDataSet(string classWithNamespace, string methodName, ParameterTransfer vpnParam, LoginModel loginModel);

        [OperationContract]
        DataSet getDataSetWithoutParam(string classWithNamespace, string methodName, LoginModel loginModel);

        /// <summary>
        /// The ref parameter makes the service's copy of vpnParam come back in the reply, so
        /// results arrive in its return fields.
        /// </summary>
        [OperationContract]
        void getServerData(string classWithNamespace, string methodName, ref ParameterTransfer vpnParam, LoginModel loginModel);

        [OperationContract]
        string getString(string classWithNamespace, string methodName, ParameterTransfer vpnParam, LoginModel loginModel);

        [OperationContract]
        int getInteger(string classWithNamespace, string methodName, ParameterTransfer vpnParam, LoginModel loginModel);

        [OperationContract]
        string saveToBusiness(string classWithNamespace, string methodName, ParameterTransfer vpnParam, string phId, string aisCustomerId, string today, string locationId, LoginModel loginModel);
    }

    /// <summary>The arguments of a call, by type, in the order OrderString names them, and its result.</summary>
    [DataContract]
    public class ParameterTransfer
    {
        [DataMember] public string OrderString { get; set; }
        [DataMember] public DataSet[] DataSetArray { get; set; }
        [DataMember] public string[] stringArray { get; set; }
        [DataMember] public int[] intArray { get; set; }
        [DataMember] public double[] doubleArray { get; set; }
        [DataMember] public decimal[] decimalArray { get; set; }
        [DataMember] public bool[] boolArray { get; set; }
        [DataMember] public DateTime[] DateTimeArray { get; set; }
        /// <summary>
        /// DataContractSerializer can only send items of objectArray whose types are primitive or
        /// declared as known types; others fail at serialization.
        /// </summary>
        [DataMember] public object[] objectArray { get; set; }
        /// <summary>
        /// Each return field keeps its type's default when the service does not set it, so false,
        /// zero or null can also mean "not set".
        /// </summary>
        [DataMember] public bool returnBoolean { get; set; }
        [DataMember] public DataSet returnDataSet { get; set; }
        [DataMember] public DateTime returnDateTime { get; set; }
        [DataMember] public decimal returnDecimal { get; set; }
        [DataMember] public double returnDouble { get; set; }
        [DataMember] public int returnInt { get; set; }
        [DataMember] public string returnString { get; set; }
    }

    /// <summary>Client of the head-office service at Settings.companyInfo.VPN_URL.</summary>
    public class ConnectionService : ClientBase<IConnectionService>
    {
        /// <summary>
        /// SecurityMode.None sends calls without transport or message security, and the service
        /// endpoint must use the same binding; VPN_URL is read once here, so changing it later does
        /// not move an existing client, and a null or malformed URL throws.
        /// </summary>
        public ConnectionService()
            : base(new NetTcpBinding(SecurityMode.None), new EndpointAddress(Settings.companyInfo.VPN_URL))
        {
        }

        public string getHOServerDt()
        {
            // Channel opens the client on first use; a network or service failure comes back as a
            // CommunicationException, a FaultException among them.
            return Channel.getHOServerDt();
        }
    }
}
