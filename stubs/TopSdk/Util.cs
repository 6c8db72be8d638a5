// Stand-in for the Taobao TOP SDK (not to be had): HTTP, signing and XML helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace Top.Api.Util
{
    public class WebUtils
    {
        public int Timeout { get; set; } = 20000;
        public int ReadWriteTimeout { get; set; } = 60000;
        public bool IgnoreSSLCheck { get; set; }

        public string DoPost(string url, byte[] body, string contentType, IDictionary<string, string> headers)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.Timeout = Timeout;
            req.ReadWriteTimeout = ReadWriteTimeout;
            req.ContentType = contentType;
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            if (IgnoreSSLCheck) req.ServerCertificateValidationCallback = (s, c, ch, e) => true;
            if (headers != null)
                foreach (var h in headers) req.Headers[h.Key] = h.Value;
            req.ContentLength = body.Length;
            using (var s = req.GetRequestStream()) s.Write(body, 0, body.Length);
            using (var rsp = (HttpWebResponse)req.GetResponse())
            using (var reader = new StreamReader(rsp.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        public static string BuildRequestUrl(string url, IDictionary<string, string> parameters)
        {
            if (parameters == null || parameters.Count == 0) return url;
            return url + (url.Contains("?") ? "&" : "?") + TopUtils.BuildQuery(parameters);
        }
    }

    public static class TopUtils
    {
        /// <summary>
        /// md5: upper-case hex MD5 of secret + the parameters sorted by name as name+value + body +
        /// secret; hmac: HMAC-MD5 of the same text without the secrets, keyed by the secret.
        /// </summary>
        public static string SignTopRequest(IDictionary<string, string> parameters, string body, string secret, string signMethod)
        {
            var sb = new StringBuilder();
            foreach (var kv in parameters.Where(x => x.Key != "sign" && !string.IsNullOrEmpty(x.Value)).OrderBy(x => x.Key, StringComparer.Ordinal))
                sb.Append(kv.Key).Append(kv.Value);
            if (!string.IsNullOrEmpty(body)) sb.Append(body);
            byte[] hash;
            if ("hmac".Equals(signMethod))
            {
                using (var h = new HMACMD5(Encoding.UTF8.GetBytes(secret ?? "")))
                    hash = h.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
            }
            else
            {
                using (var md5 = MD5.Create())
                    hash = md5.ComputeHash(Encoding.UTF8.GetBytes(secret + sb + secret));
            }
            return string.Concat(hash.Select(b => b.ToString("X2")));
        }

        public static string BuildQuery(IDictionary<string, string> parameters)
        {
            return string.Join("&", parameters.Where(x => !string.IsNullOrEmpty(x.Value))
                .Select(x => x.Key + "=" + Uri.EscapeDataString(x.Value)));
        }

        /// <summary>NumIids → num_iids.</summary>
        public static string ToSnakeCase(string name)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                if (char.IsUpper(name[i]) && i > 0) sb.Append('_');
                sb.Append(char.ToLowerInvariant(name[i]));
            }
            return sb.ToString();
        }
    }

    /// <summary>Writes an object as XML under the given root element.</summary>
    public class XmlWriter
    {
        private readonly string _root;
        private readonly Type _type;

        public XmlWriter(string root, Type type)
        {
            _root = root;
            _type = type;
        }

        public string Write(object o)
        {
            var ser = new XmlSerializer(o.GetType(), new XmlRootAttribute(_root));
            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            using (var sw = new StringWriter())
            {
                ser.Serialize(sw, o, ns);
                return sw.ToString();
            }
        }
    }
}
