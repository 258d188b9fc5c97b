// Company web API stand-in. The company's web API (APIURL + "/Api/Db/PostGeneric", a token in the Authorization
// header) cannot be had here. This is a plain HttpListener on 127.0.0.1 (a free port) that DataBaseAPI /
// ApiUIHelper post to when Settings.companyInfo.APIURL points at it:
//   POST /token                 grant_type=password&username=..&password=.. -> MyToken JSON, only for the
//                               user and password it was started with;
//   POST /Api/Db/PostGeneric    MyData JSON (class, method name, ParameterCarrier parameters, UISettings) ->
//                               the same-named DataBase method run locally (DataBase over DataBaseLocal) on the
//                               stand-in database, answered as an APIResponse {Value, TypeInfo, AssemblyName}.
// It runs in an AppDomain of its own (CompanyApiHost), so its static Settings keep APIURL empty.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Common;
using Common.Model;
using DataAccess;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CompanyApi
{
    /// <summary>Starts the stand-in in its own AppDomain (same folder and config file as the caller).</summary>
    public sealed class CompanyApiHost : IDisposable
    {
        private readonly AppDomain domain;

        public CompanyApiServer Server { get; private set; }

        public CompanyApiHost(string userName, string password)
        {
            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            domain = AppDomain.CreateDomain("CompanyApi", null, setup);
            Server = (CompanyApiServer)domain.CreateInstanceAndUnwrap(typeof(CompanyApiServer).Assembly.FullName, typeof(CompanyApiServer).FullName);
            Server.Start(userName, password);
            // Mono: a thread started inside the new domain does not see its config file; one from here does
            new Thread(Server.Serve) { IsBackground = true, Name = "CompanyApi" }.Start();
        }

        public void Dispose()
        {
            Server.Stop();
            AppDomain.Unload(domain);
        }
    }

    public sealed class CompanyApiServer : MarshalByRefObject
    {
        private HttpListener listener;
        private string userName;
        private string password;
        private readonly Dictionary<string, DateTime> tokens = new Dictionary<string, DateTime>();
        private LoginModel login;

        /// <summary>http://127.0.0.1:port, what APIURL is set to.</summary>
        public string BaseUrl { get; private set; }

        /// <summary>The body of the last call posted to PostGeneric, and how many were posted.</summary>
        public string LastRequest { get; private set; }
        public int Calls { get; private set; }

        public override object InitializeLifetimeService() { return null; }

        public void Start(string userName, string password)
        {
            this.userName = userName;
            this.password = password;

            // start-up as the host makes it, on the connection "DefaultDB" of the config file
            Settings.dbNoLockString = "";
            Settings.dbFuncPfix = "";
            Settings.softwareInfo.IsPDataInSameDB = 1;
            login = new LoginModel { UserId = userName };
            DataBase.setActiveConnection("DefaultDB", login);

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        /// <summary>Answers the requests one at a time until Stop.</summary>
        public void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                int status = 200;
                string answer;
                try
                {
                    string body;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    string path = context.Request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant();
                    if (context.Request.HttpMethod != "POST")
                    {
                        status = 405;
                        answer = "POST only";
                    }
                    else if (path == "/token")
                    {
                        answer = grant(body, ref status);
                    }
                    else if (path == "/api/db/postgeneric")
                    {
                        if (!tokenValid(context.Request.Headers["Authorization"]))
                        {
                            status = 401;
                            answer = "Authorization has been denied for this request.";
                        }
                        else
                        {
                            LastRequest = body;
                            Calls++;
                            answer = JsonConvert.SerializeObject(run(JsonConvert.DeserializeObject<MyData>(body)));
                        }
                    }
                    else
                    {
                        status = 404;
                        answer = "No such API: " + path;
                    }
                }
                catch (Exception ex)
                {
                    status = 500;
                    answer = (ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex).Message;
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                context.Response.StatusCode = status;
                context.Response.ContentType = status == 200 ? "application/json; charset=utf-8" : "text/plain; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>OAuth password grant: a token only for the configured user and password.</summary>
        private string grant(string body, ref int status)
        {
            // (not System.Web's HttpUtility: under Mono it swaps the config system for the web one)
            Dictionary<string, string> form = body.Split('&').Select(pair => pair.Split(new[] { '=' }, 2))
                .ToDictionary(pair => Uri.UnescapeDataString(pair[0].Replace('+', ' ')), pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1].Replace('+', ' ')) : "");
            string value;
            if (!form.TryGetValue("grant_type", out value) || value != "password"
                || !form.TryGetValue("username", out value) || value != userName
                || !form.TryGetValue("password", out value) || value != password)
            {
                status = 400;
                return "{\"error\":\"invalid_grant\",\"error_description\":\"The user name or password is incorrect.\"}";
            }
            MyToken token = new MyToken { access_token = Guid.NewGuid().ToString("N"), token_type = "bearer", expires_in = 3600 };
            lock (tokens)
                tokens[token.access_token] = DateTime.UtcNow.AddSeconds(token.expires_in);
            return JsonConvert.SerializeObject(token);
        }

        /// <summary>"bearer abc" or "abc", for a token granted here that has not expired.</summary>
        private bool tokenValid(string authorization)
        {
            if (string.IsNullOrWhiteSpace(authorization))
                return false;
            string token = authorization.Trim().Split(' ').Last();
            DateTime expires;
            lock (tokens)
                return tokens.TryGetValue(token, out expires) && expires > DateTime.UtcNow;
        }

        /// <summary>Runs the posted IDataBase call on DataBase (local here) and wraps the result.</summary>
        private APIResponse run(MyData call)
        {
            if (call.AssemblyName != "DataAccess.DataBaseAPI")
                throw new NotSupportedException("This API serves DataAccess.DataBaseAPI calls only, not " + call.AssemblyName);

            Settings.companyInfo.ActivePHID = call.Settings.ActivePhId;
            login.LocModel.locationID = call.Settings.LocId;
            login.LocModel.SecID = call.Settings.SecID;
            login.UserModel.today = call.Settings.Today;
            DataBase db = new DataBase(login);

            object[] args = call.MethodParameters.OrderBy(p => p.Order).Select(p => argument(p, db)).ToArray();
            MethodInfo method = typeof(DataBase).GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.Name == call.MethodName && fits(m.GetParameters(), args));
            if (method == null)
                throw new MissingMethodException("DataBase", call.MethodName);

            object result = method.Invoke(db, args);
            if (result == null || result == DBNull.Value)
                return new APIResponse { Value = null, TypeInfo = typeof(object).FullName, AssemblyName = typeof(object).Assembly.GetName().Name };
            return new APIResponse { Value = result, TypeInfo = result.GetType().FullName, AssemblyName = result.GetType().Assembly.FullName };
        }

        private static bool fits(ParameterInfo[] parameters, object[] args)
        {
            if (parameters.Length != args.Length)
                return false;
            for (int i = 0; i < args.Length; i++)
                if (!parameters[i].ParameterType.IsInstanceOfType(args[i]))
                    return false;
            return true;
        }

        /// <summary>A posted parameter back to its value: text, enum, number or date, a command.</summary>
        private static object argument(ParameterCarrier p, DataBase db)
        {
            JToken value = p.Value as JToken ?? JToken.FromObject(p.Value);
            if (p.TypeInfo == typeof(StringBuilder).FullName)
                return value.Type == JTokenType.Object ? (string)value["m_StringValue"] : (string)value;

            Type type = Type.GetType(p.TypeInfo + "," + p.AssemblyName, true);
            if (typeof(IDbTransaction).IsAssignableFrom(type) || typeof(IDbConnection).IsAssignableFrom(type))
                throw new NotSupportedException("A " + type.Name + " of the client cannot cross the API.");
            if (typeof(DataSet).IsAssignableFrom(type))
                throw new NotSupportedException("This stand-in does not take DataSet parameters.");
            if (type.IsEnum)
                return Enum.ToObject(type, (int)value);
            if (!typeof(IDbCommand).IsAssignableFrom(type))
                return value.ToObject(type);

            // the client sends a command's text and type; of its parameters (SqlClient's) only the names
            JToken parameters = value["Parameters"];
            if (parameters != null && parameters.HasValues)
                throw new NotSupportedException("The command parameters " + parameters.ToString(Formatting.None) + " came without their values.");
            string text = (string)value["CommandText"];
            DbCommand command = (CommandType)(int)value["CommandType"] == CommandType.StoredProcedure
                ? db.getStoredProcCommand(text)
                : db.getSqlStringCommand(text);
            return command;
        }
    }
}
