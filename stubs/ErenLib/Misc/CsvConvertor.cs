// Stand-in for the maker's ErenLib (not to be had): one CSV line from a list of fields.
using System.Collections.Generic;
using System.Linq;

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
    }
}
