// Stand-in for the game's servers (API, auth, payment and CDN hosts of GlobalSettings): a loopback HTTP server
// that answers each request with the file stored for its method and path under a data folder; not the real servers.
//
// Mapping (path percent-decoded, "/" alone is "index", as is a folder's own path: /help -> DATA/GET/help/index):
//   METHOD /a/b?q -> DATA/METHOD/a/b?k=v.json if each k=v of its name is in the query q or the posted form (the server's
//                    answer for those parameters, e.g. GET /api/x?page=2&order=name -> DATA/GET/api/x?page=2.json);
//                    else the query is ignored:
//   METHOD /a/b  ->  DATA/METHOD/a/b        if that file exists (e.g. GET /cdn/x.png -> DATA/GET/cdn/x.png)
//                ->  DATA/METHOD/a/b.json   otherwise          (e.g. GET /api/users/@me -> DATA/GET/api/users/@me.json)
//   A file FILE.status beside the chosen file (DATA/GET/api/x.json.status, or DATA/GET/api/x.status when there is no
//   body file) holds the status code to answer (e.g. "500"); the body is the file if it exists, else empty.
//   No file: 404. Content type by the file's extension.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Pocoran.StandIn
{
    public sealed class GameServerRequest
    {
        public string Method;
        public string PathAndQuery;
        public string Body;
        public override string ToString() => Method + " " + PathAndQuery;
    }

    public sealed class GameServer : IDisposable
    {
        readonly HttpListener listener;
        readonly List<GameServerRequest> requests = new List<GameServerRequest>();

        public string DataFolder { get; }
        public int Port { get; }
        /// <summary>http://127.0.0.1:PORT (no trailing slash): the value for STANDIN_HTTP_BASE.</summary>
        public string BaseUrl => "http://127.0.0.1:" + Port;

        public IReadOnlyList<GameServerRequest> Requests { get { lock (requests) return requests.ToArray(); } }

        GameServer(string dataFolder, HttpListener listener, int port)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            this.listener = listener;
            Port = port;
        }

        public static GameServer Start(string dataFolder)
        {
            for (int attempt = 0; ; attempt++)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try { l.Start(); }
                catch (HttpListenerException) when (attempt < 10) { l.Close(); continue; }
                var server = new GameServer(dataFolder, l, port);
                Task.Run(server.Loop);
                return server;
            }
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync().ConfigureAwait(false); }
                catch { return; }
                _ = Task.Run(() => Answer(ctx));
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var res = ctx.Response;
            try
            {
                string body = "";
                if (req.HasEntityBody)
                    using (var r = new StreamReader(req.InputStream, req.ContentEncoding ?? Encoding.UTF8)) body = r.ReadToEnd();
                string method = req.HttpMethod.ToUpperInvariant();
                lock (requests) requests.Add(new GameServerRequest { Method = method, PathAndQuery = req.Url.PathAndQuery, Body = body });

                int status = 404;
                byte[] bytes = new byte[0];
                string type = "text/plain";
                string form = (req.ContentType ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.Ordinal) ? body : "";
                var query = Array.ConvertAll((req.Url.Query.TrimStart('?') + "&" + form).Split('&'), p => Uri.UnescapeDataString(p.Replace('+', ' ')));
                string file = Find(method, Uri.UnescapeDataString(req.Url.AbsolutePath), query);
                if (file != null)
                {
                    status = 200;
                    if (File.Exists(file + ".status") && int.TryParse(File.ReadAllText(file + ".status").Trim(), out int s)) status = s;
                    if (File.Exists(file)) { bytes = File.ReadAllBytes(file); type = ContentType(file); }
                }
                res.StatusCode = status;
                res.ContentType = type;
                res.ContentLength64 = bytes.Length;
                if (method != "HEAD") res.OutputStream.Write(bytes, 0, bytes.Length);
            }
            catch { try { res.StatusCode = 500; } catch { } }
            finally { try { res.Close(); } catch { } }
        }

        // The file (or the status-only name) that answers METHOD path, or null.
        string Find(string method, string path, string[] query)
        {
            string rel = path.Trim('/');
            if (rel.Length == 0) rel = "index";
            string root = Path.Combine(DataFolder, method);
            string basePath = Path.GetFullPath(Path.Combine(root, rel.Replace('/', Path.DirectorySeparatorChar)));
            if (!basePath.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal)) return null;
            string dir = Path.GetDirectoryName(basePath), name = Path.GetFileName(basePath) + "?";
            if (Directory.Exists(dir))
                foreach (var f in Directory.GetFiles(dir, "*.json"))
                    if (Path.GetFileName(f).StartsWith(name, StringComparison.Ordinal)
                        && Array.TrueForAll(Path.GetFileNameWithoutExtension(f).Substring(name.Length).Split('&'), p => Array.IndexOf(query, p) >= 0)) return f;
            if (File.Exists(basePath)) return basePath;
            if (File.Exists(basePath + ".json") || File.Exists(basePath + ".json.status")) return basePath + ".json";
            if (File.Exists(basePath + ".status")) return basePath;
            if (File.Exists(Path.Combine(basePath, "index"))) return Path.Combine(basePath, "index");
            return null;
        }

        static string ContentType(string file)
        {
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".json": return "application/json; charset=utf-8";
                case ".txt": return "text/plain; charset=utf-8";
                case ".html": case ".htm": return "text/html; charset=utf-8";
                case ".xml": return "application/xml";
                case ".csv": return "text/csv; charset=utf-8";
                case ".png": return "image/png";
                case ".jpg": case ".jpeg": return "image/jpeg";
                default: return "application/octet-stream";
            }
        }

        public void Stop()
        {
            try { listener.Stop(); listener.Close(); } catch { }
        }

        public void Dispose() => Stop();
    }
}
