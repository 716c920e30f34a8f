// Stand-in for the ReShare back end (Okapi API and OpenURL listener), not the real server.
// It serves only the calls that RalbeTec.Reshare makes, from data kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalbeTec.Reshare.Stubs
{
    public class ReshareServer : IDisposable
    {
        private readonly HttpListener _api = new HttpListener();
        private readonly HttpListener _openUrl = new HttpListener();
        private readonly string _apiPath;
        private readonly string _tenant;
        private readonly string _username;
        private readonly string _password;
        private readonly HashSet<string> _tokens = new HashSet<string>();
        private readonly List<JObject> _instances;
        private int _lastHrid;

        public string ApiUrl { get; private set; }
        public string OpenUrlListenerUrl { get; private set; }
        public List<JObject> Requests { get; private set; }

        public ReshareServer(string apiUrl, string openUrlListenerUrl, string tenant, string username, string password, string dataFile)
        {
            ApiUrl = apiUrl;
            OpenUrlListenerUrl = openUrlListenerUrl;
            _apiPath = new Uri(apiUrl).AbsolutePath;
            _tenant = tenant;
            _username = username;
            _password = password;
            var data = JObject.Parse(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dataFile)));
            _instances = data["instances"].Children<JObject>().ToList();
            Requests = data["requests"].Children<JObject>().ToList();
            _api.Prefixes.Add(apiUrl);
            _openUrl.Prefixes.Add(openUrlListenerUrl);
        }

        public void Start()
        {
            _api.Start();
            _openUrl.Start();
            Task.Run(() => Serve(_api, HandleApi));
            Task.Run(() => Serve(_openUrl, HandleOpenUrl));
        }

        public void Dispose()
        {
            _api.Close();
            _openUrl.Close();
        }

        // Every handler answers through Reply and returns the status it sent.
        private static async Task Serve(HttpListener listener, Func<HttpListenerContext, int> handler)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }

                var _ = Task.Run(() =>
                {
                    try
                    {
                        handler(context);
                    }
                    catch (Exception ex)
                    {
                        Console.Error.WriteLine(ex);
                        context.Response.StatusCode = 500;
                    }
                    context.Response.Close();
                });
            }
        }

        private static int Reply(HttpListenerContext context, int status, JToken body = null)
        {
            context.Response.StatusCode = status;
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            return status;
        }

        private int HandleApi(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Substring(_apiPath.Length).Trim('/');
            if (request.Headers["x-okapi-tenant"] != _tenant)
            {
                return Reply(context, 400);
            }

            if (request.HttpMethod == "POST" && path == "authn/login")
            {
                var login = ReadBody(request);
                if ((string)login?["username"] != _username || (string)login?["password"] != _password)
                {
                    return Reply(context, 422);
                }

                // Tokens here are random strings kept only in this instance's memory and never
                // expire, so a new instance answers 401 to every earlier token; a real Okapi login
                // issues a signed token instead.
                var token = Guid.NewGuid().ToString("N");
                lock (_tokens)
                {
                    _tokens.Add(token);
                }
                context.Response.Headers["x-okapi-token"] = token;
                return Reply(context, 201);
            }

            lock (_tokens)
            {
                if (!_tokens.Contains(request.Headers["x-okapi-token"]))
                {
                    return Reply(context, 401);
                }
            }

            if (request.HttpMethod == "POST" && path == "graphql")
            {
                // The GraphQL query text is ignored and only variables.query is read, as CQL. Each
                // match comes back with id, title and holdingsRecords2 whatever fields were asked
                // for, whereas a GraphQL endpoint returns the fields its query selects.
                var query = Cql.Parse((string)ReadBody(request).SelectToken("variables.query"));
                var instances = _instances.Where(i => query.All(c => c.Matches(i)))
                    .Select(i => new JObject { ["id"] = i["id"], ["title"] = i["title"], ["holdingsRecords2"] = i["holdingsRecords2"] })
                    .ToList();
                return Reply(context, 200, new JObject
                {
                    ["data"] = new JObject
                    {
                        ["instance_storage_instances"] = new JObject { ["totalRecords"] = instances.Count, ["instances"] = new JArray(instances) }
                    }
                });
            }

            if (request.HttpMethod != "GET" || !path.StartsWith("rs/patronrequests"))
            {
                return Reply(context, 404);
            }

            List<JObject> requests;
            lock (Requests)
            {
                requests = Requests.ToList();
            }

            if (path.StartsWith("rs/patronrequests/"))
            {
                var found = requests.FirstOrDefault(r => (string)r["id"] == path.Substring("rs/patronrequests/".Length));
                return Reply(context, found == null ? 404 : 200, found);
            }

            var parameters = request.QueryString;
            var matches = parameters["match"] == "hrid"
                ? requests.Where(r => (string)r["hrid"] == parameters["term"]).ToList()
                : requests.Where(r => (parameters.GetValues("filters") ?? new string[0]).All(f => FilterMatches(r, f)))
                    .OrderByDescending(r => (DateTime)r["dateCreated"]).ToList();
            var offset = int.Parse(parameters["offset"] ?? "0");
            var perPageCount = int.Parse(parameters["perPageCount"] ?? "10");
            return Reply(context, 200, new JObject
            {
                ["totalRecords"] = matches.Count,
                ["results"] = new JArray(matches.Skip(offset).Take(perPageCount))
            });
        }

        // A filter is "path==value" or "path>yyyy-MM-dd" on a dotted path of the request.
        private static bool FilterMatches(JObject request, string filter)
        {
            var equals = filter.IndexOf("==", StringComparison.Ordinal);
            if (equals >= 0)
            {
                var token = request.SelectToken(filter.Substring(0, equals));
                var text = token == null ? null : token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
                return string.Equals(text, filter.Substring(equals + 2), StringComparison.OrdinalIgnoreCase);
            }

            var greater = filter.IndexOf('>');
            var date = request.SelectToken(filter.Substring(0, greater));
            return date != null && (DateTime)date > DateTime.Parse(filter.Substring(greater + 1));
        }

        private int HandleOpenUrl(HttpListenerContext context)
        {
            var parameters = context.Request.QueryString;
            if (context.Request.Url.AbsolutePath.Trim('/') != _tenant)
            {
                return Reply(context, 404);
            }

            var contextObject = new JObject();
            foreach (var key in parameters.AllKeys)
            {
                contextObject[key] = parameters[key];
            }

            if (parameters["req_id"] == null || parameters["rft.title"] == null)
            {
                return Reply(context, 200, new JObject { ["status"] = 400, ["contextObject"] = contextObject });
            }

            var now = DateTime.UtcNow;
            JObject created;
            lock (Requests)
            {
                string hrid;
                do
                {
                    hrid = $"{_tenant.ToUpperInvariant()}-{++_lastHrid}";
                }
                while (Requests.Any(r => (string)r["hrid"] == hrid));

                created = new JObject
                {
                    ["id"] = Guid.NewGuid().ToString(),
                    ["hrid"] = hrid,
                    ["patronIdentifier"] = parameters["req_id"],
                    ["pickupLocation"] = parameters["svc.pickupLocation"],
                    ["systemInstanceIdentifier"] = parameters["rft_id"],
                    ["title"] = parameters["rft.title"],
                    ["isRequester"] = true,
                    ["state"] = new JObject { ["code"] = "RequestIdle" },
                    ["dateCreated"] = now,
                    ["lastUpdated"] = now
                };
                Requests.Add(created);
            }

            return Reply(context, 200, new JObject
            {
                ["status"] = 201,
                ["message"] = created.ToString(Formatting.None),
                ["reshareRequest"] = created,
                ["contextObject"] = contextObject
            });
        }

        private static JObject ReadBody(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                return JsonConvert.DeserializeObject<JObject>(reader.ReadToEnd());
            }
        }
    }
}
