// Stand-in for the microblog service and the app's other hosts: the HTTP side (HttpListener on
// 127.0.0.1), request parsing (query, form, multipart) and replies; routes are in Routes.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>One request: path, every query/form/multipart value (first one wins), uploaded files.</summary>
    public class Request
    {
        public string Method, Path;
        public readonly Dictionary<string, string> Args = new Dictionary<string, string>();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public User Me;

        public string this[string key] { get { return Args.TryGetValue(key, out var v) ? v : null; } }
        public long Long(string key) { return long.TryParse(this[key], out var v) ? v : 0; }
        public int Int(string key, int otherwise) { return int.TryParse(this[key], out var v) && v > 0 ? v : otherwise; }
        public double Double(string key) { return double.Parse(this[key] ?? "0", System.Globalization.CultureInfo.InvariantCulture); }

        internal void AddPairs(string text)
        {
            foreach (var pair in text.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0) continue; // empty pairs and the bare "&<seconds>" suffix
                var key = Uri.UnescapeDataString(pair.Substring(0, eq));
                if (!Args.ContainsKey(key)) Args[key] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
        }
    }

    public partial class StandInServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        public string BaseUrl { get; private set; }
        public int Port { get; private set; }
        public Store Store { get; private set; }

        /// <summary>Starts serving http://127.0.0.1:port/ (a free port when 0).</summary>
        public static StandInServer Start(int port = 0)
        {
            for (int attempt = 0; ; attempt++)
            {
                int p = port != 0 ? port : FreePort();
                var server = new StandInServer(p);
                try { server._listener.Start(); }
                catch (HttpListenerException) when (port == 0 && attempt < 5) { continue; }
                Task.Run(server.Loop);
                return server;
            }
        }

        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int p = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return p;
        }

        StandInServer(int port)
        {
            Port = port;
            BaseUrl = "http://127.0.0.1:" + port;
            Store = new Store(BaseUrl);
            _listener.Prefixes.Add(BaseUrl + "/");
            BuildRoutes();
        }

        public void Stop() { if (_listener.IsListening) _listener.Stop(); _listener.Close(); }
        public void Dispose() { Stop(); }

        async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(ctx));
            }
        }

        void Serve(HttpListenerContext ctx)
        {
            var req = new Request { Method = ctx.Request.HttpMethod };
            string raw = ctx.Request.RawUrl ?? "/";
            int q = raw.IndexOf('?');
            req.Path = q < 0 ? raw : raw.Substring(0, q);
            if (req.Path.IndexOf('&') >= 0) req.Path = req.Path.Substring(0, req.Path.IndexOf('&')); // "&<seconds>" after an image path
            try
            {
                if (q >= 0) req.AddPairs(raw.Substring(q + 1));
                ReadBody(ctx.Request, req);
                object result;
                lock (Store)
                {
                    if (!_routes.TryGetValue(req.Path, out var handler))
                        handler = _prefixRoutes.Where(r => req.Path.StartsWith(r.Key)).Select(r => r.Value).FirstOrDefault();
                    if (handler == null) throw new ApiError(10020, "Request Api not found!");
                    if (req.Path.StartsWith("/2/")) req.Me = Store.Authenticate(req["access_token"]);
                    result = handler(req);
                }
                if (result is byte[] bytes) Reply(ctx, 200, ImageType(bytes), bytes);
                else if (result == null) Reply(ctx, 404, "text/plain", new byte[0]);
                else Reply(ctx, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(((JToken)result).ToString(Formatting.None)));
            }
            catch (ApiError e)
            {
                var body = new JObject { ["error"] = e.Message, ["error_code"] = e.Code, ["request"] = req.Path };
                Reply(ctx, e.Code == 10020 ? 404 : 400, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(body.ToString(Formatting.None)));
            }
            catch (Exception e)
            {
                var body = new JObject { ["error"] = e.Message, ["error_code"] = 10001, ["request"] = req.Path };
                try { Reply(ctx, 500, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(body.ToString(Formatting.None))); } catch { }
            }
        }

        static void Reply(HttpListenerContext ctx, int status, string type, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        static string ImageType(byte[] b)
        {
            if (b.Length > 3 && b[0] == 0x89 && b[1] == (byte)'P') return "image/png";
            if (b.Length > 3 && b[0] == (byte)'G' && b[1] == (byte)'I') return "image/gif";
            return "image/jpeg";
        }

        static void ReadBody(HttpListenerRequest http, Request req)
        {
            if (!http.HasEntityBody) return;
            byte[] body;
            using (var m = new MemoryStream()) { http.InputStream.CopyTo(m); body = m.ToArray(); }
            string type = http.ContentType ?? "";
            int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase) && b >= 0)
                ReadMultipart(body, "--" + type.Substring(b + 9).Trim('"', ' '), req);
            else
                req.AddPairs(Encoding.UTF8.GetString(body));
        }

        /// <summary>multipart/form-data: text parts become values, parts with a filename become files.</summary>
        static void ReadMultipart(byte[] body, string boundary, Request req)
        {
            byte[] delim = Encoding.ASCII.GetBytes("\r\n" + boundary);
            int pos = IndexOf(body, Encoding.ASCII.GetBytes(boundary), 0);
            while (pos >= 0)
            {
                int lineEnd = pos + boundary.Length;
                if (lineEnd + 1 >= body.Length || body[lineEnd] == (byte)'-' && body[lineEnd + 1] == (byte)'-') return; // closing delimiter
                int start = lineEnd + 2;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                if (headerEnd < 0) return;
                int end = IndexOf(body, delim, headerEnd + 4);
                if (end < 0) return;
                string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                var content = new byte[end - headerEnd - 4];
                Array.Copy(body, headerEnd + 4, content, 0, content.Length);
                string name = Attribute(headers, "name"), file = Attribute(headers, "filename");
                if (name != null)
                {
                    if (file != null) req.Files[name] = content;
                    else if (!req.Args.ContainsKey(name)) req.Args[name] = Encoding.UTF8.GetString(content);
                }
                pos = end + 2;
            }
        }

        static string Attribute(string headers, string key)
        {
            var m = System.Text.RegularExpressions.Regex.Match(headers, "(?:^|[;\\s])" + key + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        static int IndexOf(byte[] hay, byte[] needle, int from)
        {
            for (int i = Math.Max(from, 0); i <= hay.Length - needle.Length; i++)
            {
                int k = 0;
                while (k < needle.Length && hay[i + k] == needle[k]) k++;
                if (k == needle.Length) return i;
            }
            return -1;
        }
    }
}
