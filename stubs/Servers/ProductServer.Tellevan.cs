// The report server of the product server stand-in (the client's TellevanServer): form posts
// under /tellevan/ (api/main, api/main/Login/bySeller, ...), signed by md5 of the app secret, the
// parameters sorted by name (name then value, sign left out) and the secret again, lower-case hex.
// A report whose signature holds is kept, one JSON line each, in tellevan/reports.txt of the data
// dir, and answered {"result":"0"}; any other is refused.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace Servers
{
    public partial class ProductServer
    {
        /// <summary>App key to app secret of the report clients.</summary>
        private static readonly Dictionary<string, string> TellevanApps = new Dictionary<string, string>
        {
            { "YOUR_TELLEVAN_APP_KEY", "YOUR_TELLEVAN_APP_SECRET" },
        };

        private void HandleTellevanReport(HttpListenerContext ctx)
        {
            string body;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var p = new SortedDictionary<string, string>();
            string sign = null;
            foreach (var pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                if (i <= 0) continue;
                var value = Uri.UnescapeDataString(pair.Substring(i + 1).Replace('+', ' '));
                if (pair.Substring(0, i) == "sign") sign = value;
                else p[pair.Substring(0, i)] = value;
            }
            string appkey, secret = null;
            var ok = p.TryGetValue("appkey", out appkey) && appkey != null && TellevanApps.TryGetValue(appkey, out secret)
                && sign == TellevanSign(p, secret);
            if (ok)
            {
                lock (_lock)
                {
                    var dir = Path.Combine(_dataDir, "tellevan");
                    Directory.CreateDirectory(dir);
                    var line = JsonConvert.SerializeObject(new { Time = DateTime.Now, Path = ctx.Request.Url.AbsolutePath, Params = p });
                    File.AppendAllText(Path.Combine(dir, "reports.txt"), line + Environment.NewLine, new UTF8Encoding(false));
                }
            }
            WriteText(ctx, ok ? "{\"result\":\"0\"}" : "{\"result\":\"sign error\"}");
        }

        private static string TellevanSign(SortedDictionary<string, string> p, string secret)
        {
            var sb = new StringBuilder(secret);
            foreach (var kv in p) sb.Append(kv.Key).Append(kv.Value);
            sb.Append(secret);
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString())).Select(b => b.ToString("x2")));
        }
    }
}
