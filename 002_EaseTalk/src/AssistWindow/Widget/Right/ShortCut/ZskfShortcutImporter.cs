/*
 * Imports shortcut nodes from a CSV backup file through the base Importer pipeline, which is told
 * the file carries app intelligent data but no Windows intelligent data. The format check compares
 * the file's first CSV row with a fixed header. The reader then turns each later row into a Node.
 */
using ErenLib;
using ErenLib.Extensions;
using System.Collections.Generic;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    class ZskfShortcutImporter : Importer
    {
        const string FileFirstLineText = "缩进级数,类别或短语,快捷编码,内容,附带智能数据（请勿改动！！！）";

        public ZskfShortcutImporter(string filename, bool bDueCurPage, string guid) : base(filename, bDueCurPage, guid, hasAppIntellidata_: true, hasWindowsIntellidata_: false)
        {
        }

        public static bool IsFileFirstLineTextValid(string firstLine)
        {
            return firstLine == FileFirstLineText;
        }

        protected override void AssertFileFormatOk()
        {
            List<List<string>> cells = ErenLib.Misc.CsvFileHelper.ReadCsvFile(_filename, 1);
            // The header row's cells are joined without escaping, so this passes only when that
            // text equals the constant exactly.
            Util.Assert(cells.Count == 1 && cells[0].xToCsvStringWithoutEscape() == FileFirstLineText, "", "文件格式错误", "这不是一个有效的知识库备份文件。", 28);
        }

        protected override List<Node> ReadNodesFromFile(List<List<string>> dlist, out string importDbAccount)
        {
            importDbAccount = null;
            var answerNodeJsonList = new List<Node>();
            // Index 0 is the header, so reading starts at 1; importDbAccount is always null for
            // this format.
            for(int i = 1; i < dlist.Count; i++)
            {
                var row = dlist[i];
                // At least four cells are required and only the first four are used.
                // Convert.ToInt32 throws on a non-numeric level. Any second cell other than the
                // exact category word makes the node a phrase.
                Util.Assert(row.Count > 3, "", "文件格式错误", "这不是一个有效的知识库备份文件。", 40);
                answerNodeJsonList.Add(new Node
                {
                    Level = System.Convert.ToInt32(row[0]),
                    IsCatalog = row[1] == "类别",
                    Code = row[2],
                    Answer = row[3]
                });
            }
            return answerNodeJsonList;
        }
    }
}
