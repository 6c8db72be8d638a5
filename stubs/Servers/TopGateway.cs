// Stand-in for the Taobao TOP gateway (not to be had), on /router/rest: answers the taobao.*
// methods that the app's wrappers call from a small JSON shop data file (shopdata.json, copied
// into the data directory on first start), which it reads and updates. Checks the app key, the
// signature and the session key, and answers failures with TOP-shaped error_response objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public partial class TopGateway
    {
        private readonly string _file;
        private readonly object _lock = new object();
        private readonly JObject _data;

        public TopGateway(string dataDir)
        {
            _file = Path.Combine(dataDir, "shopdata.json");
            if (!File.Exists(_file))
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shopdata.json"), _file);
            _data = JObject.Parse(File.ReadAllText(_file, Encoding.UTF8));
        }

        public void Handle(HttpListenerContext ctx)
        {
            string body;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var p = new Dictionary<string, string>();
            foreach (var query in new[] { ctx.Request.Url.Query.TrimStart('?'), body })
            {
                foreach (var pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int i = pair.IndexOf('=');
                    if (i > 0) p[Unescape(pair.Substring(0, i))] = Unescape(pair.Substring(i + 1));
                }
            }
            string reply;
            lock (_lock)
                reply = Answer(p).ToString(Formatting.None);
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            ctx.Response.ContentType = "application/json;charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private class TopError : Exception
        {
            public readonly int Code;
            public readonly string SubCode;
            public readonly string SubMsg;

            public TopError(int code, string msg, string subCode = null, string subMsg = null) : base(msg)
            {
                Code = code;
                SubCode = subCode;
                SubMsg = subMsg;
            }
        }

        private JObject Answer(Dictionary<string, string> p)
        {
            try
            {
                string method = Get(p, "method");
                string secret = (string)_data["apps"]?[Get(p, "app_key") ?? ""];
                // An unknown app key and an unknown or expired session key both read as an expired
                // access control (sub code isv.invalid-appkey), as the app expects of its gateway.
                if (secret == null) throw new TopError(29, "Invalid app Key", "isv.invalid-appkey", "unknown app key");
                if (!string.Equals(Get(p, "sign"), Sign(p, secret), StringComparison.OrdinalIgnoreCase))
                    throw new TopError(25, "Invalid signature");
                if (method == null || !Methods.TryGetValue(method, out var handler)) throw new TopError(22, "Invalid method");
                string seller = (string)_data["sessions"]?[Get(p, "session") ?? ""];
                if (seller == null) throw new TopError(27, "Invalid session", "isv.invalid-appkey", "accesscontrol expired for this session key");
                JObject rsp = handler(this, (JObject)_data["shops"][seller], p);
                return new JObject { [method.Substring("taobao.".Length).Replace('.', '_') + "_response"] = rsp };
            }
            catch (TopError e)
            {
                var err = new JObject { ["code"] = e.Code, ["msg"] = e.Message };
                if (e.SubCode != null) err["sub_code"] = e.SubCode;
                if (e.SubMsg != null) err["sub_msg"] = e.SubMsg;
                return new JObject { ["error_response"] = err };
            }
        }

        private static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }

        private static string Get(Dictionary<string, string> p, string key)
        {
            return p.TryGetValue(key, out var v) && !string.IsNullOrEmpty(v) ? v : null;
        }

        private static string Need(Dictionary<string, string> p, string key)
        {
            return Get(p, key) ?? throw new TopError(40, "Missing required arguments:" + key);
        }

        /// <summary>md5 of secret + sorted name+value pairs (sign left out) + secret, upper-case hex.</summary>
        private static string Sign(Dictionary<string, string> p, string secret)
        {
            var sb = new StringBuilder(secret);
            foreach (var kv in p.Where(x => x.Key != "sign" && !string.IsNullOrEmpty(x.Value)).OrderBy(x => x.Key, StringComparer.Ordinal))
                sb.Append(kv.Key).Append(kv.Value);
            sb.Append(secret);
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString())).Select(b => b.ToString("X2")));
        }

        /// <summary>Whether a session key of the seller is held (the shop's ssk, as the product server tells it).</summary>
        public bool HasSession(string seller)
        {
            lock (_lock)
                return (_data["sessions"] as JObject)?.Properties().Any(x => (string)x.Value == seller) == true;
        }

        private void Save()
        {
            File.WriteAllText(_file, _data.ToString(Formatting.Indented), Encoding.UTF8);
        }

        /// <summary>
        /// Keeps the named fields of a record ("orders.title" keeps title in each order; "sku"
        /// keeps the list "skus"). A list that names none of the record's fields (e.g. one the app
        /// only has as an unreadable string-table entry) gets the whole record.
        /// </summary>
        private static JObject Pick(JObject record, string fields)
        {
            var names = new HashSet<string>((fields ?? "").Split(',').Select(x => x.Trim()));
            Func<string, bool> named = name => names.Contains(name) || (name.EndsWith("s") && names.Contains(name.Substring(0, name.Length - 1)));
            if (!record.Properties().Any(x => named(x.Name) || names.Any(n => n.StartsWith(x.Name + "."))))
                return (JObject)record.DeepClone();
            var picked = new JObject();
            foreach (var prop in record.Properties())
            {
                if (named(prop.Name)) picked[prop.Name] = prop.Value.DeepClone();
                else if (prop.Value is JArray list && names.Any(n => n.StartsWith(prop.Name + ".")))
                {
                    string subs = string.Join(",", names.Where(n => n.StartsWith(prop.Name + ".")).Select(n => n.Substring(prop.Name.Length + 1)));
                    picked[prop.Name] = new JArray(list.OfType<JObject>().Select(o => Pick(o, subs)));
                }
            }
            return picked;
        }

        private static JArray PickAll(IEnumerable<JToken> records, string fields)
        {
            return new JArray(records.OfType<JObject>().Select(x => Pick(x, fields)));
        }

        /// <summary>Masks a buyer field as the SDK's SecurityClient reads it: ~Base64(AES)~version~.</summary>
        private string Mask(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            using (var aes = Aes.Create())
            {
                aes.Key = Convert.FromBase64String((string)_data["secret"]["key"]);
                aes.IV = new byte[16];
                byte[] plain = Encoding.UTF8.GetBytes(text);
                using (var enc = aes.CreateEncryptor())
                    return "~" + Convert.ToBase64String(enc.TransformFinalBlock(plain, 0, plain.Length)) + "~" + (long)_data["secret"]["version"] + "~";
            }
        }

        private void MaskFields(JObject record, params string[] names)
        {
            foreach (var name in names)
                if (record[name] != null) record[name] = Mask((string)record[name]);
        }
    }
}
