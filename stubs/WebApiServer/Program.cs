// Stand-in for the web API server that WebAPI calls (accounts, verification codes, profile,
// updates, feedback, devices and their settings, upload signatures), and for the file host the
// uploads go to. An HttpListener on 127.0.0.1 keeps everything in memory for the run.
//   dotnet WebApiServer.dll PORT OUTBOX_DIR
// Replies are HTTP 200 with {error_code, message, data}: 0 success, 1001 wrong account or
// password, 1002 unknown or expired token, 1003 phone/mail in use, 1004 not found, 6001/6002
// wrong sms/mail code, "validation" a field error with data {field: [text]}. Verification codes
// it "sends" are written to OUTBOX_DIR/<phone or mail>. An account's origin is the X-Origin
// (else the platform) it registered with. Uploaded files are served under /oss/<key> (HEAD, GET;
// ?x-oss-process=image/resize,w_N gives a thumbnail). Records the part only reads (versions,
// devices) are added with POST /api/admin/versions and POST /api/admin/devices.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WebApiServer
{
    internal static class Program
    {
        private static readonly TimeSpan TokenLife = TimeSpan.FromHours(2);
        private static readonly object Gate = new object();
        private static readonly List<JObject> Users = new List<JObject>(), Versions = new List<JObject>(),
            Devices = new List<JObject>(), Settings = new List<JObject>(), Feedback = new List<JObject>();
        private static readonly Dictionary<string, byte[]> Passwords = new Dictionary<string, byte[]>();
        private static readonly Dictionary<string, (string uid, DateTime expires)> Tokens = new Dictionary<string, (string, DateTime)>();
        private static readonly Dictionary<string, string> Codes = new Dictionary<string, string>();
        private static readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        private static readonly byte[] Secret = RandomNumberGenerator.GetBytes(32);
        private static readonly string AccessId = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
        private static readonly JsonSerializerSettings Json = new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii };
        private static string baseUrl, outbox;
        private static long lastId;

        private static void Main(string[] args)
        {
            baseUrl = $"http://127.0.0.1:{args[0]}/";
            outbox = args[1];
            Directory.CreateDirectory(outbox);
            var listener = new HttpListener();
            listener.Prefixes.Add(baseUrl);
            listener.Start();
            Console.WriteLine("WebApiServer on " + baseUrl);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private static void Serve(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            HttpListenerResponse res = context.Response;
            try
            {
                var body = new MemoryStream();
                req.InputStream.CopyTo(body);
                string path = req.Url.AbsolutePath.Trim('/');
                if (path == "oss" || path.StartsWith("oss/"))
                {
                    lock (Gate) FileHost(req, res, path.Length > 4 ? Uri.UnescapeDataString(path.Substring(4)) : "", body.ToArray());
                    return;
                }
                JObject reply;
                try
                {
                    string text = Encoding.UTF8.GetString(body.ToArray());
                    JObject b = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                    lock (Gate) reply = path.StartsWith("api/") ? Api(req, path.Substring(4), req.QueryString, b) : Err(404, "no route " + path);
                }
                catch (Exception ex)
                {
                    reply = Err(400, ex.Message);
                }
                Write(res, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply, Json)));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { Write(res, 400, "text/plain", Encoding.UTF8.GetBytes(ex.Message)); } catch (Exception) { }
            }
            finally
            {
                res.Close();
            }
        }

        private static JObject Api(HttpListenerRequest req, string path, NameValueCollection q, JObject b)
        {
            string route = req.HttpMethod + " " + path;
            switch (route)
            {
                case "GET sms/register": case "GET sms/resetPassword": case "GET sms/bindPhone":
                    return SendCode(path.Substring(4), q["phone"]);
                case "GET mail/register": case "GET mail/resetPassword": case "GET mail/resetEmail":
                    return SendCode(path.Substring(5), q["mail"]);
                case "POST register":
                    return Register(b, req.Headers["X-Origin"] ?? (req.Headers["X-Device-Type"] ?? "").Split(',')[0]);
                case "POST login":
                    return Login(b);
                case "PUT profile/resetPasswordByPhone":
                    return ResetPassword(b, "phone");
                case "PUT profile/resetPasswordByEmail":
                    return ResetPassword(b, "email");
                case "GET getFileEtag":
                    string key = (q["path"] ?? "").Replace(baseUrl + "oss/", "");
                    return Files.TryGetValue(key, out byte[] file) ? Ok(Convert.ToHexString(MD5.HashData(file)).ToLower()) : Err(1004, "no file " + key);
                case "POST feedback":
                    foreach (string field in new[] { "version", "platform_id", "status", "info" })
                        if (string.IsNullOrEmpty(b[field]?.ToString())) return Invalid(field, "The " + field + " field is required.");
                    b["user_uid"] = UserOf(req)?["uid"];
                    return Ok(Add(Feedback, b));
                case "GET feedback":
                    return Ok(Page(Feedback, q));
                case "DELETE feedback":
                    return Feedback.RemoveAll(f => (string)f["uid"] == (string)b["uid"]) > 0 ? Ok(null) : Err(1004, "no feedback " + b["uid"]);
                case "POST admin/versions":
                    return Ok(Add(Versions, b));
                case "POST admin/devices":
                    return Ok(Add(Devices, b));
            }
            if (req.HttpMethod == "GET" && path.StartsWith("checkUpdate/"))
            {
                string[] parts = path.Split('/');
                JObject newest = Versions.Where(v => (int)v["platform"] == int.Parse(parts[1]) && (int)v["build"] > int.Parse(parts[2]))
                                         .OrderByDescending(v => (int)v["build"]).FirstOrDefault();
                return Ok(newest);
            }

            // Everything below needs a logged-in user.
            JObject user = UserOf(req);
            if (user == null) return Err(1002, "The token is unknown or has expired.");
            switch (route)
            {
                case "GET profile":
                    return Ok(user);
                case "PUT profile":
                    foreach (string field in new[] { "head_url", "name", "invitation_uid" })
                        if (b[field] != null) user[field] = b[field];
                    user["updated_at"] = DateTime.Now;
                    return Ok(user);
                case "PUT profile/email":
                    return Rebind(user, b, "email", "resetEmail");
                case "PUT profile/bindPhone":
                    return Rebind(user, b, "phone", "bindPhone");
                case "POST pms/device/search":
                    var found = new JArray(Devices.Where(d => new[] { "chip_sn", "internal_number", "serial_number" }
                        .Any(f => (b[f] as JArray)?.Any(v => v.Type == JTokenType.String && (string)v == (string)d[f]) == true)));
                    return Ok(new JObject { { "count", found.Count }, { "data", found } });
                case "POST pms/device_setting/search":
                    JObject device = Devices.FirstOrDefault(d => new[] { "chip_sn", "internal_number", "serial_number" }
                        .Any(f => b[f]?.Type == JTokenType.String && (string)b[f] == (string)d[f]));
                    if (device == null) return Err(1004, "no such device");
                    var types = (b["type"] as JArray ?? new JArray()).Select(t => (int)t).ToList();
                    return Ok(Settings.LastOrDefault(s => (string)s["pms_devices_uid"] == (string)device["uid"] && types.Contains((int)s["type"])) ?? new JObject());
                case "POST pms/device_setting/store":
                    if (!Devices.Any(d => (string)d["uid"] == (string)b["pms_devices_uid"])) return Err(1004, "no such device");
                    if (b["type"]?.Type != JTokenType.Integer) return Invalid("type", "The type field must be an integer.");
                    if (string.IsNullOrEmpty((string)b["value"])) return Invalid("value", "The value field is required.");
                    return Ok(Add(Settings, b));
                case "GET file_signature":
                    return Ok(Signature(user));
            }
            return Err(404, "no route " + route);
        }

        // ---- accounts ----

        private static JObject FindUser(string account) =>
            string.IsNullOrEmpty(account) ? null : Users.FirstOrDefault(u => (string)u["account"] == account || (string)u["phone"] == account || (string)u["email"] == account);

        private static JObject UserOf(HttpListenerRequest req)
        {
            string token = req.Headers["Authorization"] ?? "";
            if (!Tokens.TryGetValue(token, out var session)) return null;
            if (session.expires >= DateTime.Now) return Users.First(u => (string)u["uid"] == session.uid);
            Tokens.Remove(token);
            return null;
        }

        private static byte[] Hash(JObject user, string password) =>
            SHA256.HashData(Encoding.UTF8.GetBytes((string)user["uid"] + ":" + password));

        /// <summary>"Sends" a fresh code for purpose to a phone or mail: it lands in the outbox.</summary>
        private static JObject SendCode(string purpose, string recipient)
        {
            if (string.IsNullOrEmpty(recipient)) return Invalid("recipient", "A phone or mail is required.");
            bool used = FindUser(recipient) != null;
            if (used != (purpose == "resetPassword")) return Err(used ? 1003 : 1004, used ? recipient + " is already in use" : "no account " + recipient);
            string code = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
            Codes[purpose + ":" + recipient] = code;
            File.WriteAllText(Path.Combine(outbox, recipient), code);
            return Ok(null);
        }

        /// <summary>Null when code is the one last sent for purpose to recipient (it is then used up).</summary>
        private static JObject TakeCode(string purpose, string recipient, string code)
        {
            string key = purpose + ":" + recipient;
            if (string.IsNullOrEmpty(code) || !Codes.TryGetValue(key, out string sent) || sent != code)
                return Err(recipient?.Contains('@') == true ? 6002 : 6001, "The verification code is wrong or has expired.");
            Codes.Remove(key);
            return null;
        }

        private static JObject Register(JObject b, string origin)
        {
            string account = (string)b["account"], password = (string)b["password"];
            if (string.IsNullOrEmpty(password)) return Invalid("password", "The password field is required.");
            if (FindUser(account) != null) return Err(1003, account + " is already in use");
            JObject bad = TakeCode("register", account, (string)b["verify_code"]);
            if (bad != null) return bad;
            bool mail = account.Contains('@');
            var user = new JObject
            {
                { "account", account }, { "phone", mail ? null : account }, { "email", mail ? account : null },
                { "name", b["name"] }, { "head_url", b["head_url"] }, { "invitation_uid", b["invitation_uid"] },
                { "state", 1 }, { "origin", origin }, { "updated_at", DateTime.Now },
            };
            Add(Users, user);
            Passwords[(string)user["uid"]] = Hash(user, password);
            return Ok(null);
        }

        private static JObject Login(JObject b)
        {
            JObject user = FindUser((string)b["account"]);
            if (user == null || !Passwords[(string)user["uid"]].SequenceEqual(Hash(user, (string)b["password"] ?? "")))
                return Err(1001, "The account or password is wrong.");
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20));
            Tokens[token] = ((string)user["uid"], DateTime.Now + TokenLife);
            var data = (JObject)user.DeepClone();
            data["token"] = token;
            return Ok(data);
        }

        private static JObject ResetPassword(JObject b, string field)
        {
            string recipient = (string)b[field], password = (string)b["password"];
            if (string.IsNullOrEmpty(password)) return Invalid("password", "The password field is required.");
            if (password != (string)b["password_confirmation"]) return Invalid("password_confirmation", "The password confirmation does not match.");
            JObject user = FindUser(recipient);
            if (user == null) return Err(1004, "no account " + recipient);
            JObject bad = TakeCode("resetPassword", recipient, (string)b["verify_code"]);
            if (bad != null) return bad;
            Passwords[(string)user["uid"]] = Hash(user, password);
            return Ok(null);
        }

        /// <summary>Sets the user's email or phone to a new value proved by its code.</summary>
        private static JObject Rebind(JObject user, JObject b, string field, string purpose)
        {
            string value = (string)b[field];
            if (FindUser(value) != null) return Err(1003, value + " is already in use");
            JObject bad = TakeCode(purpose, value, (string)b["verify_code"]);
            if (bad != null) return bad;
            user[field] = value;
            user["updated_at"] = DateTime.Now;
            return Ok(user);
        }

        // ---- records ----

        private static JObject Add(List<JObject> list, JObject record)
        {
            record["id"] = ++lastId;
            record["uid"] = record["uid"] ?? Guid.NewGuid().ToString("N");
            record["created_at"] = DateTime.Now;
            list.Add(record);
            return record;
        }

        /// <summary>The records whose fields equal the query's values, in _order_by order ("f:desc@g:asc").</summary>
        private static JObject Page(List<JObject> list, NameValueCollection q)
        {
            IEnumerable<JObject> rows = list.Where(r => q.AllKeys.Where(k => k != null && k != "_order_by").All(k => r[k]?.ToString() == q[k]));
            var order = (q["_order_by"] ?? "").Split('@', StringSplitOptions.RemoveEmptyEntries).Select(o => o.Split(':')).ToList();
            var sorted = rows.ToList();
            sorted.Sort((x, y) =>
            {
                foreach (string[] o in order)
                {
                    int c = Comparer<object>.Default.Compare((x[o[0]] as JValue)?.Value, (y[o[0]] as JValue)?.Value);
                    if (c != 0) return o.Length > 1 && o[1] == "desc" ? -c : c;
                }
                return 0;
            });
            return new JObject { { "count", sorted.Count }, { "data", new JArray(sorted) } };
        }

        // ---- uploads and files ----

        private static string Sign(string policy) => Convert.ToBase64String(HMACSHA1.HashData(Secret, Encoding.UTF8.GetBytes(policy)));

        /// <summary>A signed form policy that lets the user upload under its own folder for 30 minutes.</summary>
        private static JObject Signature(JObject user)
        {
            string dir = "user/" + user["uid"] + "/";
            var policy = new JObject
            {
                { "expiration", DateTime.UtcNow.AddMinutes(30).ToString("o") },
                { "conditions", new JArray { new JArray("starts-with", "$key", dir) } },
            };
            string encoded = Convert.ToBase64String(Encoding.UTF8.GetBytes(policy.ToString(Formatting.None)));
            string callback = Convert.ToBase64String(Encoding.UTF8.GetBytes(new JObject { { "callbackBody", "key=${object}&size=${size}" } }.ToString(Formatting.None)));
            return new JObject
            {
                { "accessid", AccessId }, { "host", baseUrl + "oss/" }, { "policy", encoded }, { "signature", Sign(encoded) },
                { "expire", DateTimeOffset.UtcNow.AddMinutes(30).ToUnixTimeSeconds() }, { "callback", callback }, { "dir", dir },
            };
        }

        private static void FileHost(HttpListenerRequest req, HttpListenerResponse res, string key, byte[] body)
        {
            if (req.HttpMethod == "POST" && key == "")
            {
                Dictionary<string, byte[]> form = Multipart(req.ContentType, body);
                string F(string name) => form.TryGetValue(name, out byte[] v) ? Encoding.UTF8.GetString(v) : "";
                string policy = F("policy"), objectKey = F("key");
                JObject conditions = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(policy)));
                string dir = (string)conditions["conditions"][0][2];
                // Of the policy's conditions only the first entry's prefix is checked, together
                // with expiration, signature and access id; OSS evaluates every condition in the
                // policy.
                if (F("OSSAccessKeyId") != AccessId || F("Signature") != Sign(policy) || !form.ContainsKey("file")
                    || DateTime.Parse((string)conditions["expiration"]).ToUniversalTime() < DateTime.UtcNow || !objectKey.StartsWith(dir))
                {
                    Write(res, 403, "text/plain", Encoding.UTF8.GetBytes("AccessDenied"));
                    return;
                }
                Files[objectKey] = form["file"];
                var reply = new JObject
                {
                    { "url", baseUrl + "oss/" + objectKey }, { "key", objectKey }, { "size", form["file"].Length },
                    { "etag", Convert.ToHexString(MD5.HashData(form["file"])).ToLower() },
                };
                Write(res, 200, "application/json", Encoding.UTF8.GetBytes(Ok(reply).ToString(Formatting.None)));
                return;
            }
            if ((req.HttpMethod != "GET" && req.HttpMethod != "HEAD") || !Files.TryGetValue(key, out byte[] file))
            {
                Write(res, 404, "text/plain", Encoding.UTF8.GetBytes("NoSuchKey"));
                return;
            }
            // A resized object always comes back as PNG here, while OSS keeps the source image's
            // format unless the process string also names a format.
            Match resize = Regex.Match(req.QueryString["x-oss-process"] ?? "", @"^image/resize,w_(\d+)$");
            if (resize.Success)
            {
                using var image = Image.FromStream(new MemoryStream(file));
                int w = int.Parse(resize.Groups[1].Value);
                // The bitmap is scaled to w even when w exceeds the source width, whereas OSS by
                // default does not enlarge an image and returns it at its original size.
                using var thumbnail = new Bitmap(image, w, Math.Max(1, image.Height * w / image.Width));
                var png = new MemoryStream();
                thumbnail.Save(png, ImageFormat.Png);
                file = png.ToArray();
            }
            Write(res, 200, "application/octet-stream", req.HttpMethod == "HEAD" ? null : file, file.Length);
        }

        /// <summary>The fields of a multipart/form-data body by name (case-insensitive, as OSS reads them).</summary>
        private static Dictionary<string, byte[]> Multipart(string contentType, byte[] body)
        {
            var fields = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase);
            string boundary = "--" + Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value;
            string text = Encoding.Latin1.GetString(body);
            foreach (string part in text.Split(boundary))
            {
                int head = part.IndexOf("\r\n\r\n");
                Match name = Regex.Match(head < 0 ? "" : part.Substring(0, head), "[; ]name=\"?([^\";\r\n]+)");
                if (name.Success && part.EndsWith("\r\n"))
                    fields[name.Groups[1].Value] = Encoding.Latin1.GetBytes(part.Substring(head + 4, part.Length - head - 6));
            }
            return fields;
        }

        // ---- replies ----

        private static JObject Ok(JToken data)
        {
            var reply = new JObject { { "error_code", 0 }, { "message", "ok" } };
            if (data != null) reply["data"] = data;
            return reply;
        }

        private static JObject Err(int code, string message) => new JObject { { "error_code", code }, { "message", message } };

        private static JObject Invalid(string field, string text) =>
            new JObject { { "error_code", "validation" }, { "message", text }, { "data", new JObject { { field, new JArray(text) } } } };

        private static void Write(HttpListenerResponse res, int status, string type, byte[] data, long length = -1)
        {
            res.StatusCode = status;
            res.ContentType = type;
            res.ContentLength64 = length >= 0 ? length : data.Length;
            if (data != null) res.OutputStream.Write(data, 0, data.Length);
        }
    }
}
