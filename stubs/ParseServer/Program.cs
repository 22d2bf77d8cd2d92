// Stand-in for the game's Parse cloud-function server (stubs/ParseServer): entry point, HTTP loop and file serving.
// Usage: dotnet run --project stubs/ParseServer -- [port] [seed.json]   (port defaults to 8765; binds 127.0.0.1 only)
// POST /functions/<name> with a JSON body -> 200 {"result": X} or 400 {"code": n, "error": ...}.
// GET /files/tracks/<songId>.bytes (generated track JSON), /files/audio/<songId>.mp3 (blank), for any song id
// (a pushed song's too), and /files/lang/<code>.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ParseServer
{
    /// <summary>A cloud-function failure answered as HTTP 400 {"code": Code, "error": Error}.</summary>
    public class ParseError : Exception
    {
        public int Code;
        public object Error;
        public ParseError(int code, object error) : base(error as string ?? "error") { Code = code; Error = error; }
    }

    public static class Program
    {
        static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public static int Main(string[] args)
        {
            int port = 8765;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: ParseServer [port] [seed.json]");
                return 2;
            }
            string seedPath = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "seed.json");
            string baseUrl = "http://127.0.0.1:" + port + "/";
            Store store;
            try
            {
                store = new Store(JObject.Parse(File.ReadAllText(seedPath)), baseUrl);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ParseServer: cannot read seed " + seedPath + ": " + e.Message);
                return 1;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            try
            {
                listener.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ParseServer: cannot listen on " + baseUrl + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("ParseServer listening on " + baseUrl);

            // One request at a time: the store needs no locking.
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { break; }
                try
                {
                    handle(store, ctx);
                }
                catch (Exception e)
                {
                    Console.WriteLine("  internal error: " + e);
                    try { send(ctx, 500, "application/json", json(new { code = 1, error = "Internal server error" })); } catch (Exception) { }
                }
            }
            return 0;
        }

        static void handle(Store store, HttpListenerContext ctx)
        {
            // Request headers are never read, so a call needs no X-Parse-Application-Id, REST key
            // or session token in this stub, unlike Parse Server, which answers 403 unauthorized
            // when the application id is missing; the caller's identity comes only from the "uid"
            // in the body.
            string path = ctx.Request.Url.AbsolutePath;
            string method = ctx.Request.HttpMethod;
            int fi = path.IndexOf("/functions/", StringComparison.Ordinal);
            if (fi >= 0 && method == "POST")
            {
                string name = path.Substring(fi + "/functions/".Length).Trim('/');
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                int status = 200;
                string answer;
                try
                {
                    object result = store.call(name, parseBody(body, ctx.Request.ContentType));
                    answer = json(new Dictionary<string, object> { { "result", result } });
                }
                catch (ParseError e)
                {
                    status = 400;
                    answer = json(new { code = e.Code, error = e.Error });
                }
                Console.WriteLine(name + " -> " + status + (status == 200 ? "" : " " + answer));
                send(ctx, status, "application/json", answer);
                return;
            }
            if (method == "GET" && path.StartsWith("/files/", StringComparison.Ordinal))
            {
                string rel = Uri.UnescapeDataString(path.Substring("/files/".Length));
                byte[] data = null;
                string type = "application/octet-stream";
                if (rel.StartsWith("tracks/") && rel.EndsWith(".bytes"))
                {
                    data = Encoding.UTF8.GetBytes(store.trackFile(rel.Substring(7, rel.Length - 7 - 6)));
                    type = "application/json";
                }
                else if (rel.StartsWith("audio/") && rel.EndsWith(".mp3"))
                {
                    data = new byte[64];
                    type = "audio/mpeg";
                }
                else if (rel.StartsWith("lang/") && rel.EndsWith(".txt"))
                {
                    string text = store.languageFile(rel.Substring(5, rel.Length - 5 - 4));
                    if (text != null) { data = Encoding.UTF8.GetBytes(text); type = "text/plain; charset=utf-8"; }
                }
                Console.WriteLine("GET " + path + " -> " + (data != null ? 200 : 404));
                if (data != null) send(ctx, 200, type, data);
                else send(ctx, 404, "application/json", json(new { code = 404, error = "File not found: " + rel }));
                return;
            }
            Console.WriteLine(method + " " + path + " -> 404");
            send(ctx, 404, "application/json", json(new { code = 404, error = "Not found" }));
        }

        /// <summary>
        /// The body is a JSON object (flat string pairs, or an upload-handler object); an empty body
        /// or "null" is an empty object; a form-encoded body (a=b&amp;c=d) is read as string pairs.
        /// </summary>
        static JObject parseBody(string body, string contentType)
        {
            body = (body ?? "").Trim();
            if (body.Length == 0 || body == "null") return new JObject();
            if (body.StartsWith("{"))
            {
                try { return JObject.Parse(body); }
                catch (JsonException e) { throw new ParseError(107, "Invalid JSON body: " + e.Message); }
            }
            var obj = new JObject();
            foreach (string pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0) throw new ParseError(107, "Invalid body: expected a JSON object");
                obj[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return obj;
        }

        public static string json(object value)
        {
            return JsonConvert.SerializeObject(value, jsonSettings);
        }

        static void send(HttpListenerContext ctx, int status, string type, string text)
        {
            send(ctx, status, type.Contains("charset") ? type : type + "; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        static void send(HttpListenerContext ctx, int status, string type, byte[] data)
        {
            var resp = ctx.Response;
            resp.StatusCode = status;
            resp.ContentType = type;
            resp.ContentLength64 = data.Length;
            resp.OutputStream.Write(data, 0, data.Length);
            resp.OutputStream.Close();
        }
    }

    /// <summary>Reads request values that may arrive as JSON strings ("120") or as numbers/booleans.</summary>
    public static class Args
    {
        public static string str(JObject b, string key)
        {
            JToken t = b[key];
            if (t == null || t.Type == JTokenType.Null) return null;
            if (t is JValue v) return Convert.ToString(v.Value, CultureInfo.InvariantCulture);
            return t.ToString(Formatting.None);
        }

        public static long lng(JObject b, string key, long fallback = 0)
        {
            string s = str(b, key);
            if (s == null) return fallback;
            long l;
            if (long.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out l)) return l;
            double d;
            if (double.TryParse(s.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return (long)d;
            throw new ParseError(141, "Parameter " + key + " is not a number: " + s);
        }

        public static int num(JObject b, string key, int fallback = 0)
        {
            return (int)lng(b, key, fallback);
        }

        public static bool flag(JObject b, string key)
        {
            string s = str(b, key);
            return s != null && (s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "1");
        }

        public static string required(JObject b, string key)
        {
            string s = str(b, key);
            if (string.IsNullOrEmpty(s)) throw new ParseError(141, "Missing parameter: " + key);
            return s;
        }

        /// <summary>A list given as a JSON array, or as a comma-separated string.</summary>
        public static List<string> list(JObject b, string key)
        {
            var result = new List<string>();
            JToken t = b[key];
            if (t is JArray arr)
            {
                foreach (JToken item in arr) if (item.Type != JTokenType.Null) result.Add(Convert.ToString(((JValue)item).Value, CultureInfo.InvariantCulture));
            }
            else if (t != null && t.Type == JTokenType.String)
            {
                string s = t.ToString().Trim();
                if (s.StartsWith("[")) return list(new JObject { { key, JArray.Parse(s) } }, key);
                foreach (string part in s.Split(',')) if (part.Trim().Length > 0) result.Add(part.Trim());
            }
            return result;
        }
    }
}
