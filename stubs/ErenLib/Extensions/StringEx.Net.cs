// Stand-in for the maker's ErenLib (not to be had): string extensions of the server link and
// the local HTTP server.
using System;
using System.Collections.Specialized;
using System.Text;

namespace ErenLib.Extensions
{
    public static partial class StringEx
    {
        /// <summary>The text without its first head and last tail characters.</summary>
        public static string xSlice(this string s, int head, int tail)
        {
            return s.Substring(head, s.Length - head - tail);
        }

        /// <summary>UTF-8 bytes of the text as URL-safe base64 ('-' and '_' for '+' and '/'), for a
        /// query-string value that is sent unescaped.</summary>
        public static string xToHtmlBase64String(this string s)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).Replace('+', '-').Replace('/', '_');
        }

        /// <summary>A new GUID as 22 characters of URL-safe base64.</summary>
        public static string xGenGuidB64Str()
        {
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>"a=1&amp;b=x%20y" (a leading '?' allowed) as name/value pairs, unescaped.</summary>
        public static NameValueCollection ParseQuery(this string query)
        {
            var nv = new NameValueCollection();
            foreach (var pair in (query ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var i = pair.IndexOf('=');
                var name = i < 0 ? pair : pair.Substring(0, i);
                var value = i < 0 ? "" : pair.Substring(i + 1);
                nv.Add(Unescape(name), Unescape(value));
            }
            return nv;
        }

        public static NameValueCollection ParseQuery(this Uri uri)
        {
            return uri.Query.ParseQuery();
        }

        private static string Unescape(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }
}
