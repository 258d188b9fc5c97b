// Stand-in of the head-office sync service: a plain WCF net.tcp host of the project's contract
// DataAccess.VPNConnectionService.IConnectionService, opened on this machine at Settings.companyInfo.VPN_URL
// (and at its "pull" address, the port 9010/9020 changed to 9050, as the branch side calls it).
// It keeps what branches send (table HOInbox, and the branch's line in VpnSync) and answers what they ask
// by running the named method of the project's own classes against its database (the same stand-in database).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using Common;
using Common.Model;
using DataAccess;
using DataAccess.VPNConnectionService;

namespace HeadOfficeService
{
    /// <summary>The service host; Dispose closes it.</summary>
    public sealed class HeadOfficeHost : IDisposable
    {
        private readonly ServiceHost host;
        private readonly List<TcpListener> doors = new List<TcpListener>();

        private HeadOfficeHost(string url)
        {
            createInbox();
            host = new ServiceHost(typeof(ConnectionServiceStandIn));
            foreach (string address in new[] { url, PullUrl(url) }.Distinct())
            {
                NetTcpBinding binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue };
                Uri door = new Uri(address);
                int inner = freePort();
                host.AddServiceEndpoint(typeof(IConnectionService), binding, address, new Uri("net.tcp://127.0.0.1:" + inner + door.PathAndQuery));
                IPAddress ip;
                TcpListener listener = new TcpListener(IPAddress.TryParse(door.Host, out ip) ? ip : IPAddress.Loopback, door.Port);
                listener.Start();
                doors.Add(listener);
                Task accepting = accept(listener, inner);
            }
            // the branch side opens a channel a call: room for many sessions
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentCalls = 64, MaxConcurrentSessions = 100000, MaxConcurrentInstances = 100000 });
            host.Open();
        }

        private static int freePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// The public door of an endpoint: a connection is passed on to the service once it sends its first byte.
        /// Mono's client connects when a channel is created and speaks at its first call, and Mono's service reads the
        /// connections it accepts one after the other: a channel that is created and never used (the branch side makes
        /// one when its queue is empty) would hold up every later connection.
        /// </summary>
        private static async Task accept(TcpListener listener, int inner)
        {
            while (true)
            {
                TcpClient branch;
                try
                {
                    branch = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                Task relaying = relay(branch, inner);
            }
        }

        /// <summary>
        /// Passes a branch's connection on to the service. What the branch sends before the service's preamble ack (its
        /// preamble: it waits for the ack before it sends its call) is kept and sent again on a new connection when the service
        /// has not taken the first one up within two seconds: Mono's listener now and then loses a connection it accepted.
        /// </summary>
        private static async Task relay(TcpClient branch, int inner)
        {
            TcpClient service = null;
            using (branch)
            {
                try
                {
                    NetworkStream fromBranch = branch.GetStream(), toService = null;
                    MemoryStream preamble = new MemoryStream();
                    byte[] buffer = new byte[81920], ack = new byte[1];
                    Task<int> branchRead = fromBranch.ReadAsync(buffer, 0, buffer.Length), ackRead = null;
                    Task late = null;
                    while (ackRead == null || !ackRead.IsCompleted)
                    {
                        if (branchRead.IsCompleted)
                        {
                            if (branchRead.Result == 0)
                            {
                                return;
                            }
                            preamble.Write(buffer, 0, branchRead.Result);
                            if (toService != null)
                            {
                                await toService.WriteAsync(buffer, 0, branchRead.Result);
                            }
                            branchRead = fromBranch.ReadAsync(buffer, 0, buffer.Length);
                        }
                        else if (toService == null && preamble.Length > 0)
                        {
                            service = new TcpClient();
                            await service.ConnectAsync(IPAddress.Loopback, inner);
                            toService = service.GetStream();
                            await toService.WriteAsync(preamble.GetBuffer(), 0, (int)preamble.Length);
                            ackRead = toService.ReadAsync(ack, 0, 1);
                            late = Task.Delay(2000);
                        }
                        else if (await Task.WhenAny(branchRead, ackRead ?? branchRead, late ?? branchRead) == late)
                        {
                            service.Dispose();
                            toService = null;
                            ackRead = null;
                            late = null;
                        }
                    }
                    if (await ackRead == 0)
                    {
                        return;
                    }
                    await fromBranch.WriteAsync(ack, 0, 1);
                    await Task.WhenAny(pass(branchRead, fromBranch, toService, buffer), passReply(toService, fromBranch));
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (service != null)
                    {
                        service.Dispose();
                    }
                }
            }
        }

        /// <summary>Passes the branch's bytes on to the service, from the read under way.</summary>
        private static async Task pass(Task<int> reading, Stream branch, Stream service, byte[] buffer)
        {
            int read;
            while ((read = await reading) > 0)
            {
                await service.WriteAsync(buffer, 0, read);
                reading = branch.ReadAsync(buffer, 0, buffer.Length);
            }
        }

        /// <summary>
        /// Passes the service's bytes on to the branch until its reply is through (one sized envelope record: 0x06, the
        /// length in 7-bit groups low first, the message); the session then ends.
        /// The branch opens a channel a call, and Mono's service keeps a pool thread reading each open session: sessions
        /// left open starve the thread pool until calls wait on it without end.
        /// </summary>
        private static async Task passReply(Stream service, Stream branch)
        {
            byte[] buffer = new byte[81920];
            int phase = 0, shift = 0;
            long left = 0;
            int read;
            while ((read = await service.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await branch.WriteAsync(buffer, 0, read);
                for (int i = 0; i < read; i++)
                {
                    if (phase == 0 && buffer[i] == 0x06)
                    {
                        phase = 1;
                    }
                    else if (phase == 1)
                    {
                        left |= (long)(buffer[i] & 0x7F) << shift;
                        shift += 7;
                        phase = buffer[i] < 0x80 ? 2 : 1;
                    }
                    else if (phase == 2 && --left == 0)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>Opens the service at url (a net.tcp address on this machine) and at its pull address.</summary>
        public static HeadOfficeHost Open(string url)
        {
            return new HeadOfficeHost(url);
        }

        /// <summary>The address the branch side uses for its "pull" calls.</summary>
        public static string PullUrl(string url)
        {
            return url.Replace("9020", "9050").Replace("9010", "9050");
        }

        public void Dispose()
        {
            doors.ForEach(d => d.Stop());
            host.Close();
        }

        private static void createInbox()
        {
            run("CREATE TABLE IF NOT EXISTS HOInbox (HOInboxId serial PRIMARY KEY, PhId citext, FactTable citext, FactTableId citext, " +
                "FactCode citext, TNo citext, SeqNo citext, IsNewData integer, IsDataP smallint, Cdt timestamp, FactEdt timestamp, " +
                "XmlDS text, ReceivedDt timestamp DEFAULT localtimestamp)", new Dictionary<string, object>());
        }

        internal static void run(string sql, Dictionary<string, object> parameters)
        {
            DataBase db = new DataBase(new LoginModel());
            DbCommand cmd = db.getSqlStringCommand(sql);
            foreach (KeyValuePair<string, object> p in parameters)
            {
                db.addInParameter(cmd, p.Key, p.Value is DateTime ? DbType.DateTime : p.Value is int ? DbType.Int32 : DbType.String, p.Value ?? DBNull.Value);
            }
            using (IDbConnection cn = db.GetConnection())
            {
                db.ExecuteNonQuery(cn, cmd);
            }
        }
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class ConnectionServiceStandIn : IConnectionService
    {
        public bool isAvailable()
        {
            return true;
        }

        public string getHOServerDt()
        {
            return new DataBase(new LoginModel()).GetEntrydt().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>"OK" for a branch of this head office working on the head office's date; the login is noted in VpnSync.</summary>
        public string CheckBranch(string timeZoneName, DateTime entryDt, string phId, LoginModel loginModel)
        {
            DataBase db = new DataBase(loginModel);
            object acActId;
            using (IDbConnection cn = db.GetConnection())
            {
                acActId = db.ExecuteScalar(cn, CommandType.Text, "SELECT AcActId FROM LocSec WHERE LocSecId = '" + (phId ?? "").Replace("'", "''") + "' AND R = 0 AND T = 0");
            }
            if (acActId == null || acActId.ToString() == "#HOAC")
            {
                return "Branch " + phId + " is not a branch of the head office";
            }
            DateTime hoDt = db.GetEntrydt();
            if (entryDt.Date != hoDt.Date)
            {
                return "The branch date " + entryDt.ToString("dd-MM-yyyy") + " differs from the head office date " + hoDt.ToString("dd-MM-yyyy");
            }
            noteSync(phId, 1, "LgnDtAtBr", entryDt, hoDt);
            return "OK";
        }

        public string UpdateBranchData(string phId, DataSet brDataSet, string factTable, DateTime cdt, string tNo, DateTime factEdt, string factCode, int isNewData, string seqNo, LoginModel loginModel)
        {
            return keep(1, phId, brDataSet, factTable, cdt, tNo, factEdt, factCode, isNewData, seqNo);
        }

        public string UpdateBranchDataPDataBase(string phId, DataSet brDataSet, string factTable, DateTime cdt, string tNo, DateTime factEdt, string factCode, int isNewData, string seqNo, LoginModel loginModel)
        {
            return keep(0, phId, brDataSet, factTable, cdt, tNo, factEdt, factCode, isNewData, seqNo);
        }

        public DataSet getDataSet(string classWithNamespace, string methodName, ParameterTransfer vpnParam, LoginModel loginModel)
        {
            object[] args = Arguments(vpnParam);
            return plain(Call(classWithNamespace, methodName, args, loginModel) as DataSet);
        }

        public DataSet getDataSetWithoutParam(string classWithNamespace, string methodName, LoginModel loginModel)
        {
            return plain(Call(classWithNamespace, methodName, new object[0], loginModel) as DataSet);
        }

        /// <summary>Runs the method; the arguments come back as the method left them, its result in the return field of its type.</summary>
        public void getServerData(string classWithNamespace, string methodName, ref ParameterTransfer vpnParam, LoginModel loginModel)
        {
            object[] args = Arguments(vpnParam);
            object result = Call(classWithNamespace, methodName, args, loginModel);
            int dataSets = 0;
            foreach (object arg in args)
            {
                if (arg is DataSet)
                {
                    vpnParam.DataSetArray[dataSets++] = plain((DataSet)arg);
                }
            }
            if (result is bool) vpnParam.returnBoolean = (bool)result;
            else if (result is DataSet) vpnParam.returnDataSet = plain((DataSet)result);
            else if (result is int) vpnParam.returnInt = (int)result;
            else if (result is string) vpnParam.returnString = (string)result;
            else if (result is DateTime) vpnParam.returnDateTime = (DateTime)result;
            else if (result is decimal) vpnParam.returnDecimal = (decimal)result;
            else if (result is double) vpnParam.returnDouble = (double)result;
        }

        public string getString(string classWithNamespace, string methodName, ParameterTransfer vpnParam, LoginModel loginModel)
        {
            object result = Call(classWithNamespace, methodName, Arguments(vpnParam), loginModel);
            return result == null ? null : result.ToString();
        }

        public int getInteger(string classWithNamespace, string methodName, ParameterTransfer vpnParam, LoginModel loginModel)
        {
            return Convert.ToInt32(Call(classWithNamespace, methodName, Arguments(vpnParam), loginModel));
        }

        /// <summary>"OK" when the save ran (a bool result must be true), else the save's own answer.</summary>
        public string saveToBusiness(string classWithNamespace, string methodName, ParameterTransfer vpnParam, string phId, string aisCustomerId, string today, string locationId, LoginModel loginModel)
        {
            object result = Call(classWithNamespace, methodName, Arguments(vpnParam), loginModel);
            if (result == null || true.Equals(result))
            {
                return "OK";
            }
            return false.Equals(result) ? "FAILED" : result.ToString();
        }

        /// <summary>Keeps a branch's change-set in HOInbox and notes the branch's last sync in VpnSync.</summary>
        private static string keep(int isDataP, string phId, DataSet brDataSet, string factTable, DateTime cdt, string tNo, DateTime factEdt, string factCode, int isNewData, string seqNo)
        {
            if (brDataSet == null || !brDataSet.Tables.Contains(factTable) || brDataSet.Tables[factTable].Rows.Count == 0)
            {
                return "NO DATA";
            }
            DataTable fact = brDataSet.Tables[factTable];
            string factTableId = fact.Columns.Contains(factTable + "Id") ? fact.Rows[0][factTable + "Id"].ToString() : null;
            HeadOfficeHost.run("INSERT INTO HOInbox (PhId, FactTable, FactTableId, FactCode, TNo, SeqNo, IsNewData, IsDataP, Cdt, FactEdt, XmlDS) " +
                "VALUES (@PhId, @FactTable, @FactTableId, @FactCode, @TNo, @SeqNo, @IsNewData, @IsDataP, @Cdt, @FactEdt, @XmlDS)",
                new Dictionary<string, object> {
                    { "@PhId", phId }, { "@FactTable", factTable }, { "@FactTableId", factTableId }, { "@FactCode", factCode },
                    { "@TNo", tNo }, { "@SeqNo", seqNo }, { "@IsNewData", isNewData }, { "@IsDataP", isDataP }, { "@Cdt", cdt },
                    { "@FactEdt", factEdt }, { "@XmlDS", brDataSet.GetXml() } });
            noteSync(phId, isDataP, "LastBrCDt", cdt, new DataBase(new LoginModel()).GetEntrydt());
            return "OK";
        }

        private static void noteSync(string phId, int isDataP, string column, DateTime value, DateTime hoNow)
        {
            HeadOfficeHost.run("INSERT INTO VpnSync (VpnSyncId, BranchPhID, PhId, IsDataP, " + column + ", LgnDtAtHo) VALUES (@Id, @PhId, @PhId, @IsDataP, @Value, @HoNow) " +
                "ON CONFLICT (VpnSyncId) DO UPDATE SET " + column + " = @Value, LgnDtAtHo = @HoNow",
                new Dictionary<string, object> { { "@Id", phId + "-" + isDataP }, { "@PhId", phId }, { "@IsDataP", isDataP }, { "@Value", value }, { "@HoNow", hoNow } });
        }

        /// <summary>The arguments of a call, in the order OrderString gives their kinds.</summary>
        internal static object[] Arguments(ParameterTransfer p)
        {
            List<object> args = new List<object>();
            Dictionary<string, int> taken = new Dictionary<string, int>();
            foreach (string kind in (p.OrderString ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = taken.ContainsKey(kind) ? taken[kind] : 0;
                taken[kind] = i + 1;
                switch (kind)
                {
                    case "dataset": args.Add(p.DataSetArray[i]); break;
                    case "string": args.Add(p.stringArray[i]); break;
                    case "int32": args.Add(p.intArray[i]); break;
                    case "datetime": args.Add(p.DateTimeArray[i]); break;
                    case "double": args.Add(p.doubleArray[i]); break;
                    case "boolean": args.Add(p.boolArray[i]); break;
                    case "decimal": args.Add(p.decimalArray[i]); break;
                    default: args.Add(p.objectArray[i]); break;
                }
            }
            return args.ToArray();
        }

        /// <summary>
        /// Runs classWithNamespace.methodName(args) with the branch's login: the head office's business classes of this
        /// stand-in first (BusinessRules.*), then the project's DataAccess class of the same name, or that name + "DB".
        /// A DataSet argument becomes the typed DataSet the method takes; the arguments come back as the method left them.
        /// </summary>
        internal static object Call(string classWithNamespace, string methodName, object[] args, LoginModel loginModel)
        {
            string name = classWithNamespace.Substring(classWithNamespace.LastIndexOf('.') + 1);
            Assembly dataAccess = typeof(DataBase).Assembly;
            Type[] candidates = { typeof(HeadOfficeHost).Assembly.GetType(classWithNamespace), dataAccess.GetType("DataAccess." + name), dataAccess.GetType("DataAccess." + name + "DB") };
            foreach (Type type in candidates.Where(t => t != null))
            {
                MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name == methodName && fits(m.GetParameters(), args));
                if (method == null)
                {
                    continue;
                }
                object[] callArgs = method.GetParameters().Select((p, i) => typed(p, args[i])).ToArray();
                try
                {
                    object result = method.Invoke(Activator.CreateInstance(type, loginModel), callArgs);
                    Array.Copy(callArgs, args, args.Length);
                    return result;
                }
                catch (TargetInvocationException ex)
                {
                    throw new FaultException(ex.InnerException.Message);
                }
            }
            throw new FaultException("The head office has no " + classWithNamespace + "." + methodName + " for these arguments");
        }

        private static bool fits(ParameterInfo[] parameters, object[] args)
        {
            if (parameters.Length != args.Length)
            {
                return false;
            }
            for (int i = 0; i < args.Length; i++)
            {
                Type type = parameters[i].ParameterType.IsByRef ? parameters[i].ParameterType.GetElementType() : parameters[i].ParameterType;
                if (args[i] != null && !type.IsInstanceOfType(args[i]) && !(args[i] is DataSet && typeof(DataSet).IsAssignableFrom(type)))
                {
                    return false;
                }
            }
            return true;
        }

        private static object typed(ParameterInfo parameter, object arg)
        {
            Type type = parameter.ParameterType.IsByRef ? parameter.ParameterType.GetElementType() : parameter.ParameterType;
            if (arg is DataSet && !type.IsInstanceOfType(arg))
            {
                DataSet ds = (DataSet)Activator.CreateInstance(type);
                ds.EnforceConstraints = false;
                ds.Merge((DataSet)arg);
                return ds;
            }
            return arg;
        }

        /// <summary>A typed DataSet goes back over the wire as a plain DataSet.</summary>
        private static DataSet plain(DataSet ds)
        {
            if (ds == null || ds.GetType() == typeof(DataSet))
            {
                return ds;
            }
            DataSet copy = new DataSet(ds.DataSetName);
            copy.EnforceConstraints = false;
            copy.Merge(ds);
            return copy;
        }
    }
}
