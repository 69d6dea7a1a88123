// Stands in for the cloud server that ElleLin.CalrebexCloudIf calls: the real one cannot be reached here.
// An HTTP server on 127.0.0.1. POST /api/{call}?version=… with a JSON body answers
// {success, errorCode, errorMsg, t, status, result}; GET /files/{name} serves the files of files/.
// Every reply is computed from the request and from the state loaded from cloud-data.json
// (accounts, tokens, orders, credential pools, error texts, files); the state changes as calls come in.
// Started by the tests in-process (new CloudStandIn().Start()) or as a program: CloudStandIn.exe [port] [data file].
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Calrebex.Stubs.Cloud
{
    public partial class CloudStandIn : IDisposable
    {
        /// <summary>A refusal: the reply carries success false, this code and its text from errorCodes.</summary>
        private class Refusal : Exception
        {
            public readonly string Code;
            public Refusal(string code) { Code = code; }
        }

        private readonly Dictionary<string, Func<JObject, string, JToken>> routes;
        private readonly HashSet<string> sessions = new HashSet<string>();
        private readonly string filesDir;
        private readonly Random random = new Random();
        private HttpListener listener;
        private Thread loop;

        /// <summary>The whole state; tests may read it or add to it.</summary>
        public JObject Data { get; }
        public int Port { get; private set; }
        public string BaseUrl => "http://127.0.0.1:" + Port;

        public CloudStandIn(string dataFile = null)
        {
            dataFile = dataFile ?? new[] { Path.GetDirectoryName(typeof(CloudStandIn).Assembly.Location), AppDomain.CurrentDomain.BaseDirectory }
                .Select(d => Path.Combine(d, "cloud-data.json")).FirstOrDefault(File.Exists);
            Data = JObject.Parse(File.ReadAllText(dataFile));
            filesDir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)), "files");
            foreach (string name in new[] { "auths", "shortLinks", "efuses", "orders" })
            {
                if (Data[name] == null) Data[name] = new JArray();
            }
            routes = Routes();
        }

        /// <summary>Listens on 127.0.0.1:port (a free port when 0).</summary>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            HttpListener l = listener;
            loop = new Thread(() => Serve(l)) { IsBackground = true, Name = "CloudStandIn" };
            loop.Start();
        }

        public void Stop()
        {
            if (listener == null) return;
            listener.Close();
            loop.Join(2000);
            listener = null;
        }

        public void Dispose() => Stop();

        /// <summary>Adds or replaces a token ({info:{id,…}, quota, …}) and gives it an order.</summary>
        public void SetToken(JObject token, string orderCode)
        {
            string id = (string)token["info"]["id"];
            Data["tokens"].Children<JObject>().Where(t => (string)t["info"]["id"] == id).ToList().ForEach(t => t.Remove());
            ((JArray)Data["tokens"]).Add(token);
            ((JArray)Data["orders"]).Add(new JObject { ["orderCode"] = orderCode, ["tokenId"] = id, ["records"] = new JArray() });
        }

        private void Serve(HttpListener l)
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); }
                catch (Exception) { return; }
                try { Handle(ctx); }
                catch (Exception) { ctx.Response.StatusCode = 500; }
                finally { try { ctx.Response.Close(); } catch (Exception) { } }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath;
            if (ctx.Request.HttpMethod == "GET" && path.StartsWith("/files/"))
            {
                string file = Path.Combine(filesDir, Path.GetFileName(Uri.UnescapeDataString(path.Substring(7))));
                if (!File.Exists(file)) { ctx.Response.StatusCode = 404; return; }
                ctx.Response.AddHeader("Content-Disposition", "attachment; filename=" + Path.GetFileName(file));
                Write(ctx, "application/octet-stream", File.ReadAllBytes(file));
                return;
            }
            if (ctx.Request.HttpMethod != "POST" || !path.StartsWith("/api/")) { ctx.Response.StatusCode = 404; return; }
            string api = Uri.UnescapeDataString(path.Substring(5));
            string body;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var reply = new JObject { ["t"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
            try
            {
                if (!routes.TryGetValue(api, out var handler)) throw new Refusal("api_not_exist");
                if (api != "UserLogin" && !sessions.Contains(ctx.Request.Headers["X-Session-Token"] ?? "")) throw new Refusal("not_login");
                JToken result = handler(string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body), ctx.Request.QueryString["version"] ?? "1.0");
                reply["success"] = true;
                reply["status"] = "ok";
                reply["result"] = result;
            }
            catch (Refusal r)
            {
                reply["success"] = false;
                reply["status"] = "error";
                reply["errorCode"] = r.Code;
                reply["errorMsg"] = (string)Data["errorCodes"]?[r.Code]?["zh"] ?? r.Code;
            }
            Write(ctx, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(reply.ToString(Formatting.None)));
        }

        private static void Write(HttpListenerContext ctx, string type, byte[] bytes)
        {
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        // ---- state helpers ----

        private IEnumerable<JObject> Tokens => Data["tokens"].Children<JObject>();
        private IEnumerable<JObject> Auths => Data["auths"].Children<JObject>();

        private JObject Token(string id) =>
            Tokens.FirstOrDefault(t => (string)t["info"]["id"] == id) ?? throw new Refusal("token_not_exist");

        private JObject OrderOfToken(string tokenId) =>
            Data["orders"].Children<JObject>().FirstOrDefault(o => (string)o["tokenId"] == tokenId) ?? throw new Refusal("order_not_exist");

        private JObject Order(string orderCode) =>
            Data["orders"].Children<JObject>().FirstOrDefault(o => (string)o["orderCode"] == orderCode) ?? throw new Refusal("order_not_exist");

        private JObject AuthOf(string uuid) =>
            Auths.FirstOrDefault(a => (string)a["uuid"] == uuid) ?? throw new Refusal("uuid_not_exist");

        private static bool Has(JObject token, string instruction) =>
            token["info"]["instructions"]?.Values<string>().Contains(instruction) == true
            || token["info"]["instructionsV2"]?.Any(i => (string)i["code"] == instruction) == true;

        private string NextMac(JObject token)
        {
            int n = (int?)token["macNext"] ?? 1;
            token["macNext"] = n + 1;
            return (string)token["macPrefix"] + n.ToString("X6");
        }

        private static string Mac(JToken mac) => ((string)mac ?? "").Replace(":", "").Replace("-", "").ToUpperInvariant();

        private string Hex(int bytes)
        {
            var b = new byte[bytes];
            random.NextBytes(b);
            return string.Concat(b.Select(x => x.ToString("x2")));
        }

        private string Sign(string text) =>
            string.Concat(new HMACSHA256(Encoding.UTF8.GetBytes((string)Data["signKey"]["secret"])).ComputeHash(Encoding.UTF8.GetBytes(text)).Select(x => x.ToString("x2")));

        private string Url(string file) => BaseUrl + "/files/" + file;

        private string Md5(string file) =>
            string.Concat(MD5.Create().ComputeHash(File.ReadAllBytes(Path.Combine(filesDir, file))).Select(x => x.ToString("x2")));

        /// <summary>CRC-32 (IEEE) of the UTF-8 text, as the signed int the replies carry.</summary>
        private static int Crc32(string text)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(text ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        /// <summary>The record of a pool held by key, else the next free one, now held by key.</summary>
        private JObject Assign(string pool, string key)
        {
            var records = Data[pool].Children<JObject>();
            JObject rec = records.FirstOrDefault(r => (string)r["assignedTo"] == key)
                ?? records.FirstOrDefault(r => r["assignedTo"] == null) ?? throw new Refusal(pool + "_exhausted");
            rec["assignedTo"] = key;
            return rec;
        }

        /// <summary>A pool record without the stand-in's own bookkeeping.</summary>
        private static JObject View(JObject rec)
        {
            var copy = (JObject)rec.DeepClone();
            foreach (string k in new[] { "assignedTo", "used", "file" }) copy.Remove(k);
            return copy;
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var cloud = new CloudStandIn(args.Length > 1 ? args[1] : null);
            cloud.Start(args.Length > 0 ? int.Parse(args[0]) : 18080);
            Console.WriteLine("cloud stand-in listening on " + cloud.BaseUrl);
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            cloud.Stop();
        }
    }
}
