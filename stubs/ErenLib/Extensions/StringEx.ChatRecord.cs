// Stand-in for the maker's ErenLib (not to be had): string splitting, matching and nick helpers
// the chat-record parsers call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ErenLib.Extensions
{
    public static partial class StringEx
    {
        public static string[] xSplitByLine(this string s, StringSplitOptions opt = StringSplitOptions.None)
        {
            return (s ?? "").Split(new[] { "\r\n", "\n", "\r" }, opt);
        }

        public static string[] xSplitBySpace(this string s, StringSplitOptions opt = StringSplitOptions.None)
        {
            return (s ?? "").Split(new[] { ' ', '\t', '\u3000' }, opt);
        }

        /// <summary>Parses s as a date/time into dt; false leaves dt unchanged.</summary>
        public static bool xConvertToDateTime(this string s, ref DateTime dt)
        {
            if (DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out var r))
            {
                dt = r;
                return true;
            }
            return false;
        }

        /// <summary>The first capture group of the first match (the whole match without groups); "" if none.</summary>
        public static string Match(this string s, string pattern)
        {
            if (s == null) return "";
            var m = Regex.Match(s, pattern);
            if (!m.Success) return "";
            return m.Groups.Count > 1 ? m.Groups[1].Value : m.Value;
        }

        /// <summary>A nick in one comparable form: trimmed, half-width, lower case, without the "cntaobao" prefix.</summary>
        public static string NormalizeNick(this string nick)
        {
            var s = (nick ?? "").Trim().xToBanJiao().ToLowerInvariant();
            return s.StartsWith("cntaobao") ? s.Substring("cntaobao".Length) : s;
        }

        public static bool xIsUrl(this string s)
        {
            return Uri.TryCreate((s ?? "").Trim(), UriKind.Absolute, out var u) && (u.Scheme == Uri.UriSchemeHttp || u.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>Traditional to simplified Chinese; the flag's meaning in the original is unknown and it is not used.</summary>
        public static string xToSimplifiedChinese(this string s, bool unknownFlag)
        {
            return s == null ? null : ChineseConverter.ToSimplified(s);
        }

        /// <summary>
        /// Cuts text into pieces at every occurrence of a keyword (longer keywords first); each piece
        /// comes with whether it is a keyword.
        /// </summary>
        public static List<Tuple<string, bool>> xSplitTextByKeywords(this string text, IEnumerable<string> keywords)
        {
            var result = new List<Tuple<string, bool>>();
            var keys = keywords.Where(k => !string.IsNullOrEmpty(k)).OrderByDescending(k => k.Length).ToList();
            int start = 0, i = 0;
            while (i < text.Length)
            {
                var key = keys.FirstOrDefault(k => string.CompareOrdinal(text, i, k, 0, k.Length) == 0);
                if (key == null)
                {
                    i++;
                    continue;
                }
                if (i > start) result.Add(Tuple.Create(text.Substring(start, i - start), false));
                result.Add(Tuple.Create(key, true));
                i += key.Length;
                start = i;
            }
            if (start < text.Length) result.Add(Tuple.Create(text.Substring(start), false));
            return result;
        }
    }
}
