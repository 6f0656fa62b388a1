// Stand-in for the game's HTTP server: an HttpListener on 127.0.0.1 serving api/method/* and assets/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>Answers the game's POST api/method/NAME calls from in-memory state and serves asset bundles.</summary>
    public class Server
    {
        const string ApiPrefix = "/api/method/";
        const string AssetsPrefix = "/assets/";

        readonly int port;
        readonly string assetsDir;
        readonly Game game;
        HttpListener listener;

        /// <summary>The current_version answered by get_current_version.</summary>
        public string Version = Environment.GetEnvironmentVariable("GAME_SERVER_VERSION") ?? "0.3.3";

        /// <summary>One line per request: "METHOD path k=v ..."; lock it to read while serving.</summary>
        public List<string> Log = new List<string>();

        /// <summary>Raised with each line added to Log.</summary>
        public event Action<string> Requested;

        public string Url
        {
            get { return "http://127.0.0.1:" + port + "/"; }
        }

        /// <param name="baseDir">Folder holding data/ and assets/; default the folder of this assembly.</param>
        public Server(int port, string baseDir = null)
        {
            this.port = port;
            baseDir = baseDir ?? Path.GetDirectoryName(typeof(Server).Assembly.Location);
            assetsDir = Path.Combine(baseDir, "assets");
            game = new Game(Path.Combine(baseDir, "data"), () => Version);
        }

        public void Start()
        {
            var l = new HttpListener();
            l.Prefixes.Add(Url);
            l.Start();
            listener = l;
            new Thread(() => Serve(l)) { IsBackground = true, Name = "GameServer" }.Start();
        }

        public void Stop()
        {
            if (listener != null) listener.Close();
            listener = null;
        }

        void Serve(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = l.GetContext();
                }
                catch (Exception)
                {
                    break; // closed by Stop
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        void Handle(HttpListenerContext context)
        {
            try
            {
                HttpListenerRequest request = context.Request;
                string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
                Dictionary<string, string> form = ParseForm(request.Url.Query.TrimStart('?'));
                string type = request.ContentType ?? "";
                if (request.HasEntityBody && !type.StartsWith("multipart/", StringComparison.OrdinalIgnoreCase))
                {
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        foreach (KeyValuePair<string, string> field in ParseForm(reader.ReadToEnd()))
                        {
                            form[field.Key] = field.Value;
                        }
                    }
                }
                AddLog(request.HttpMethod + " " + path + string.Concat(form.Select(f => " " + f.Key + "=" + f.Value)));

                if (path.StartsWith(ApiPrefix, StringComparison.Ordinal))
                {
                    JObject reply = game.Call(path.Substring(ApiPrefix.Length), form);
                    int status = reply == null ? 404 : 200;
                    reply = reply ?? new JObject { { "error", "unknown method" } };
                    Reply(context, status, "application/json", Encoding.UTF8.GetBytes(reply.ToString(Formatting.None)));
                }
                else if (path.StartsWith(AssetsPrefix, StringComparison.Ordinal))
                {
                    ServeAsset(context, path.Substring(AssetsPrefix.Length));
                }
                else
                {
                    Reply(context, 404, "Not Found");
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Game server stand-in: " + e);
                context.Response.Abort();
            }
        }

        /// <summary>PLATFORM/ is a hidden folder (403), PLATFORM/PLATFORM the manifest, PLATFORM/NAME a bundle.</summary>
        void ServeAsset(HttpListenerContext context, string rest)
        {
            string[] parts = rest.Split('/');
            if (parts.Length == 2 && parts[0] != "")
            {
                string name = parts[1];
                if (name == "")
                {
                    Reply(context, 403, "Forbidden");
                    return;
                }
                string[] files = Directory.Exists(assetsDir)
                    ? Directory.GetFiles(assetsDir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray()
                    : new string[0];
                if (name == parts[0])
                {
                    Reply(context, 200, string.Concat(files.Select(f => f + "\n")));
                    return;
                }
                if (files.Contains(name))
                {
                    Reply(context, 200, "application/octet-stream", File.ReadAllBytes(Path.Combine(assetsDir, name)));
                    return;
                }
            }
            Reply(context, 404, "Not Found");
        }

        static void Reply(HttpListenerContext context, int status, string text)
        {
            Reply(context, status, "text/plain", Encoding.UTF8.GetBytes(text));
        }

        static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            HttpListenerResponse response = context.Response;
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        void AddLog(string line)
        {
            lock (Log)
            {
                Log.Add(line);
            }
            if (Requested != null) Requested(line);
        }

        /// <summary>Parses application/x-www-form-urlencoded text, '+' meaning a space.</summary>
        static Dictionary<string, string> ParseForm(string text)
        {
            var form = new Dictionary<string, string>();
            foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] field = pair.Split(new[] { '=' }, 2);
                form[Unescape(field[0])] = field.Length > 1 ? Unescape(field[1]) : "";
            }
            return form;
        }

        static string Unescape(string text)
        {
            return Uri.UnescapeDataString(text.Replace('+', ' '));
        }
    }
}
