// Working replacement for the Fenmeto application server, for the client library of
// IBMFenmeto: an HttpListener at the host, port and context of wlclient.properties that
// answers init, query and logactivity, with the anti-XSRF and device no-provisioning challenges.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace FenmetoServer
{
    public class Server
    {
        private const string INSTANCE_ID_HEADER = "WL-Instance-Id";
        private const string ANTI_XSRF_REALM = "wl_antiXSRFRealm";
        private const string NO_PROVISIONING_REALM = "wl_deviceNoProvisioningRealm";

        private readonly HttpListener listener = new HttpListener();
        private readonly string appPath;
        private readonly Dictionary<string, string> issuedTokens = new Dictionary<string, string>();

        // One instance id for the server's run.
        public string InstanceId { get; } = Guid.NewGuid().ToString("N");

        public List<string> Activities { get; } = new List<string>();

        // The challenge answer of each device that the server provisioned, by device id.
        public Dictionary<string, JsonNode> ProvisionedDevices { get; } = new Dictionary<string, JsonNode>();

        public NameValueCollection LastHeaders { get; private set; }

        public Server(string propertiesPath)
        {
            Dictionary<string, string> properties = File.ReadAllLines(propertiesPath)
                .Where(line => line.Contains('=') && !line.StartsWith("#"))
                .ToDictionary(line => line.Split('=', 2)[0].Trim(), line => line.Split('=', 2)[1].Trim());
            string root = "http://" + properties["wlServerHost"] + ":" + properties["wlServerPort"] + properties["wlServerContext"].TrimEnd('/');
            appPath = new Uri(root + "/apps/services/api/" + properties["wlAppId"] + "/" + properties["wlEnvironment"] + "/").AbsolutePath;
            listener.Prefixes.Add(root + "/");
        }

        public void Start()
        {
            listener.Start();
            Console.WriteLine("Fenmeto server listening on " + listener.Prefixes.First());
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = await listener.GetContextAsync();
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            string action = path.StartsWith(appPath) ? path.Substring(appPath.Length) : path;
            JsonObject challenges = new JsonObject();
            lock (this)
            {
                LastHeaders = request.Headers;
                if (request.Headers[INSTANCE_ID_HEADER] != InstanceId)
                {
                    challenges[ANTI_XSRF_REALM] = new JsonObject { [INSTANCE_ID_HEADER] = InstanceId };
                }
                string token = action == "init" ? ProvisioningToken(request) : null;
                if (token != null)
                {
                    challenges[NO_PROVISIONING_REALM] = new JsonObject { ["token"] = token };
                }
            }
            if (challenges.Count > 0)
            {
                context.Response.AddHeader("WWW-Authenticate", "WL-Composite-Challenge");
                Answer(context, 401, new JsonObject { ["challenges"] = challenges });
                return;
            }
            switch (action)
            {
                case "init":
                    Answer(context, 200, new JsonObject { ["isSuccessful"] = true });
                    break;
                case "query":
                    Query(context, request.QueryString);
                    break;
                case "logactivity":
                    string activity = request.QueryString["activity"];
                    lock (this)
                    {
                        Activities.Add(activity);
                    }
                    Console.WriteLine("Activity logged: " + activity);
                    Answer(context, 200, new JsonObject { ["isSuccessful"] = true });
                    break;
                default:
                    Answer(context, 404, Error("NOT_FOUND", "No service at " + path));
                    break;
            }
        }

        // Null when the requesting device is provisioned, or becomes so by the token it answers;
        // else the token that the device must answer.
        private string ProvisioningToken(HttpListenerRequest request)
        {
            string deviceId = JsonNode.Parse(request.Headers["device"])["id"].GetValue<string>();
            if (ProvisionedDevices.ContainsKey(deviceId))
            {
                return null;
            }
            string token;
            if (!issuedTokens.TryGetValue(deviceId, out token))
            {
                token = Guid.NewGuid().ToString("N");
                issuedTokens[deviceId] = token;
            }
            string authorization = request.Headers["Authorization"];
            JsonNode answer = authorization == null ? null : JsonNode.Parse(authorization)[NO_PROVISIONING_REALM];
            if (answer?["token"]?.GetValue<string>() == token)
            {
                ProvisionedDevices[deviceId] = answer;
                issuedTokens.Remove(deviceId);
                return null;
            }
            return token;
        }

        // The server's one adapter: Calculator.add sums its parameters, numbers or numeric strings.
        private void Query(HttpListenerContext context, NameValueCollection query)
        {
            string adapter = query["adapter"];
            string procedure = query["procedure"];
            if (string.IsNullOrEmpty(adapter) || string.IsNullOrEmpty(procedure))
            {
                Answer(context, 400, Error("BAD_REQUEST", "The request names no adapter or procedure."));
                return;
            }
            if (adapter != "Calculator" || procedure != "add")
            {
                Answer(context, 200, Failure("Unknown procedure " + adapter + "." + procedure));
                return;
            }
            double sum = 0;
            foreach (JsonNode parameter in JsonNode.Parse(query["parameters"] ?? "[]").AsArray())
            {
                double value;
                if (!double.TryParse(parameter?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    Answer(context, 200, Failure("Not a number: " + parameter));
                    return;
                }
                sum += value;
            }
            Answer(context, 200, new JsonObject { ["isSuccessful"] = true, ["sum"] = sum });
        }

        private static JsonObject Failure(string error)
        {
            return new JsonObject { ["isSuccessful"] = false, ["errors"] = new JsonArray(error) };
        }

        private static JsonObject Error(string errorCode, string errorMsg)
        {
            return new JsonObject { ["errorCode"] = errorCode, ["errorMsg"] = errorMsg };
        }

        private static void Answer(HttpListenerContext context, int status, JsonObject body)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
