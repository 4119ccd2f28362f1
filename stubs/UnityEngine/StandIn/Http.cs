// Stand-in only: sends the engine's web requests through one HttpClient. When the setting STANDIN_HTTP_BASE is set
// (e.g. http://127.0.0.1:5123) every http(s) request goes to that origin, path and query kept. file:// URLs and plain
// paths are read from disk. The result is handed over on the frame thread (EngineLoop.Post).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// Runs each request on a thread-pool task, counted as outside work with EngineLoop so that
    /// frames wait briefly for it, then posts the Result to the frame thread. Any exception thrown
    /// while sending becomes an Error string with an empty Body, so done is still called once and
    /// nothing is thrown to the caller.
    /// </summary>
    public static class Http
    {
        public class Result
        {
            public long Code;
            public string StatusLine;
            public string Error;
            public byte[] Body;
            public Dictionary<string, string> Headers = new Dictionary<string, string>();
        }

        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true, UseCookies = false }) { Timeout = TimeSpan.FromSeconds(60) };

        // The address the request really goes to.
        public static string Rewrite(string url)
        {
            var b = Environment.GetEnvironmentVariable("STANDIN_HTTP_BASE");
            Uri u;
            if (string.IsNullOrEmpty(b) || !Uri.TryCreate(url, UriKind.Absolute, out u) || (u.Scheme != "http" && u.Scheme != "https")) return url;
            return b.TrimEnd('/') + u.PathAndQuery;
        }

        public static void Send(string url, string method, byte[] body, IDictionary<string, string> headers, Action<Result> done)
        {
            EngineLoop.BeginOutside();
            Task.Run(async () =>
            {
                Result r;
                try { r = await SendAsync(url, method, body, headers); }
                catch (Exception e) { r = new Result { Error = Message(e), Body = new byte[0] }; }
                EngineLoop.Post(() => done(r));
                EngineLoop.EndOutside();
            });
        }

        static string Message(Exception e)
        {
            while (e.InnerException != null) e = e.InnerException;
            if (e is TaskCanceledException) return "Request timeout";
            if (e is System.Net.Sockets.SocketException) return "Cannot connect to destination host";
            return e.Message;
        }

        static async Task<Result> SendAsync(string url, string method, byte[] body, IDictionary<string, string> headers)
        {
            Uri u;
            if (!Uri.TryCreate(url, UriKind.Absolute, out u) || u.Scheme == "file")
            {
                string path = u != null && u.IsAbsoluteUri ? u.LocalPath : url;
                if (!File.Exists(path)) return new Result { Error = "Couldn't open file " + path, Body = new byte[0] };
                return new Result { Code = 200, Body = File.ReadAllBytes(path) };
            }
            var req = new HttpRequestMessage(new HttpMethod(method), Rewrite(url));
            if (body != null) req.Content = new ByteArrayContent(body);
            if (headers != null)
                foreach (var h in headers)
                {
                    if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                    {
                        if (req.Content == null) req.Content = new ByteArrayContent(new byte[0]);
                        req.Content.Headers.Remove(h.Key);
                        req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            using (var resp = await s_Client.SendAsync(req))
            {
                var r = new Result { Code = (long)resp.StatusCode, Body = await resp.Content.ReadAsByteArrayAsync() };
                r.StatusLine = "HTTP/" + resp.Version.ToString(2) + " " + (int)resp.StatusCode + " " + resp.ReasonPhrase;
                foreach (var h in resp.Headers.Concat(resp.Content.Headers)) r.Headers[h.Key] = string.Join(", ", h.Value);
                if (!resp.IsSuccessStatusCode) r.Error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                return r;
            }
        }
    }
}
