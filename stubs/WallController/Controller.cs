// Stand-in of the video-wall controller's REST API, for runs and tests on this machine: an HttpListener
// on http://localhost:PORT/ that works on its own state, loaded from a JSON data file (data.json beside
// it by default). It moves windows on its walls in memory and sends commands to nobody. Its licence
// answer always refuses: the level it reports is never the one that the view item accepts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WallController
{
    public class Controller
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly JObject _data;
        private readonly HashSet<string> _tokens = new HashSet<string>();

        /// <summary>
        /// Starts serving on http://localhost:port/ the state loaded from the data file.
        /// </summary>
        public Controller(int port, string dataPath)
        {
            _data = JObject.Parse(File.ReadAllText(dataPath));
            _listener.Prefixes.Add("http://localhost:" + port + "/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The commands sent through POST /api/sendcommands/send, in order.
        /// </summary>
        public List<JObject> SentCommands { get; } = new List<JObject>();

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string dataPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data.json");
            new Controller(port, dataPath);
            Console.WriteLine("Wall controller stand-in on http://localhost:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                HttpListenerResponse response = context.Response;
                int status = 200;
                JToken answer;
                try
                {
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    answer = Answer(context.Request, body, ref status);
                }
                catch (Exception e)
                {
                    status = 400;
                    answer = new JObject { ["error"] = e.Message };
                }
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                response.StatusCode = status;
                response.ContentType = "application/json";
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                response.Close();
            }
        }

        private JToken Answer(HttpListenerRequest request, string body, ref int status)
        {
            string method = request.HttpMethod;
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            string route = string.Join("/", path);

            if (method == "POST" && route == "api/authn/login")
            {
                JObject login = JObject.Parse(body);
                JObject user = _data["users"].Children<JObject>().FirstOrDefault(u =>
                    (string)u["user"] == (string)login["user"] && (string)u["password"] == (string)login["password"]);
                if (user == null)
                {
                    status = 401;
                    return new JObject { ["error"] = "wrong user or password" };
                }
                string token = Guid.NewGuid().ToString("N");
                _tokens.Add(token);
                return new JObject
                {
                    ["id"] = Guid.NewGuid().ToString("N"),
                    ["token"] = token,
                    ["username"] = user["user"],
                    ["expireTime"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds(),
                    ["roles"] = user["roles"],
                    ["type"] = "user",
                    ["customAccessRights"] = new JArray(),
                    ["anonymousLogin"] = null
                };
            }

            string authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("UnifyAuth ") || !_tokens.Contains(authorization.Substring("UnifyAuth ".Length)))
            {
                status = 401;
                return new JObject { ["error"] = "not logged in" };
            }

            if (method == "GET" && route == "api/license")
            {
                return new JObject { ["version"] = "stand-in", ["order"] = 0, ["level"] = "NONE", ["expireDate"] = null };
            }
            if (method == "GET" && path.Length == 2 && new[] { "walls", "layouts", "screens", "sources", "sendcommands" }.Contains(path[1]))
            {
                return _data[path[1]];
            }
            if (path.Length >= 4 && path[1] == "walls" && path[3] == "windows")
            {
                JArray windows = (JArray)_data["windows"];
                string wallId = path[2];
                IEnumerable<JToken> wallWindows = windows.Where(w => (string)w["wallId"] == wallId);
                if (method == "GET" && path.Length == 4)
                {
                    return new JArray(wallWindows);
                }
                if (method == "PATCH" && path.Length == 4)
                {
                    JObject patch = JObject.Parse(body);
                    HashSet<string> delete = new HashSet<string>(patch["delete"].Values<string>());
                    foreach (JToken window in wallWindows.Where(w => delete.Contains((string)w["id"])).ToList())
                    {
                        window.Remove();
                    }
                    foreach (JObject window in patch["post"].Children<JObject>())
                    {
                        window["id"] = Guid.NewGuid().ToString("N");
                        window["wallId"] = wallId;
                        windows.Add(window);
                    }
                    return new JArray(wallWindows);
                }
                if (method == "PUT" && path.Length == 5)
                {
                    JToken old = wallWindows.FirstOrDefault(w => (string)w["id"] == path[4]);
                    if (old != null)
                    {
                        JObject window = JObject.Parse(body);
                        window["id"] = path[4];
                        window["wallId"] = wallId;
                        old.Replace(window);
                        return window;
                    }
                }
            }
            if (method == "POST" && route == "api/sendcommands/send")
            {
                JObject command = JObject.Parse(body);
                SentCommands.Add(command);
                Console.WriteLine("Command " + command["name"] + " for " + string.Join(", ",
                    command["destinations"].Select(d => d["address"] + ":" + d["port"])) + " (not sent)");
                return command;
            }
            status = 404;
            return new JObject { ["error"] = "not found" };
        }
    }
}
