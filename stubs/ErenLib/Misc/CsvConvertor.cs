// Stand-in for the maker's ErenLib (not to be had): one CSV line from a list of fields, and the
// fields back from a line.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ErenLib.Misc
{
    public static class CsvConvertor
    {
        /// <summary>
        /// The fields joined by ','; a field holding ',', '"' or a line break is quoted, with its
        /// quotes doubled.
        /// </summary>
        public static string ToCsvString(List<string> fields)
        {
            return string.Join(",", fields.Select(f =>
                f != null && f.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + f.Replace("\"", "\"\"") + "\"" : f));
        }

        /// <summary>
        /// The fields of one CSV line, split at ',' outside quotes; a quoted field loses its quotes
        /// and its doubled quotes become one. "a,,b" gives three fields, the middle one empty.
        /// </summary>
        public static List<string> SplitCsvString(string line)
        {
            var fields = new List<string>();
            var sb = new StringBuilder();
            bool inQuotes = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (inQuotes)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { sb.Append('"'); i++; }
                    else if (c == '"') inQuotes = false;
                    else sb.Append(c);
                }
                else if (c == '"') inQuotes = true;
                else if (c == ',') { fields.Add(sb.ToString()); sb.Clear(); }
                else sb.Append(c);
            }
            fields.Add(sb.ToString());
            return fields;
        }
    }
}
