// Stand-in for the maker's ErenLib (not to be had): reading and writing CSV files as lists of rows
// of fields (quoted fields may hold ',', '"' and line breaks). Files are written in UTF-8 with a
// BOM, which Excel opens; reading follows the file's BOM, else UTF-8.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ErenLib.Misc
{
    public static class CsvFileHelper
    {
        /// <summary>The file's rows; with maxRows > 0 only that many first rows.</summary>
        public static List<List<string>> ReadCsvFile(string fn, int maxRows = 0)
        {
            var rows = new List<List<string>>();
            var text = File.ReadAllText(fn, Encoding.UTF8);
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false, any = false;
            for (int i = 0; i < text.Length && (maxRows <= 0 || rows.Count < maxRows); i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                }
                else if (c == '"') { quoted = true; any = true; }
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); any = true; }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString());
                    rows.Add(row);
                    row = new List<string>();
                    field.Clear();
                    any = false;
                }
                else { field.Append(c); any = true; }
            }
            if (any && (maxRows <= 0 || rows.Count < maxRows))
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>Writes the rows, one line each, over any file of that name.</summary>
        public static void WriteCsvFile(List<List<string>> rows, string fn, Encoding encoding = null)
        {
            var sb = new StringBuilder();
            foreach (var row in rows)
            {
                sb.Append(CsvConvertor.ToCsvString(row)).Append("\r\n");
            }
            File.WriteAllText(fn, sb.ToString(), encoding ?? new UTF8Encoding(true));
        }
    }
}
