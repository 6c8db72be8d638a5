/*
 * Writes the shortcut phrase tree to a CSV backup. Export asks for a target path and turns it into
 * a folder of the same name that holds the CSV and a picture subfolder, then ExportInner fills the
 * rows. Three header rows come first. Recursive then walks the tree depth-first from the root's
 * children, adding one row per catalog or phrase through the GenLine overloads and copying any
 * phrase image into the picture folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using ErenLib.Wpf.Extensions;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.Common.TreeviewHelper;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Core;


namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    class Exporter
    {
        public const string HeaderZskf = "缩进级数,类别或短语,快捷编码,内容,附带智能数据（请勿改动！！！）";
        public const string FieldNameCsv = "缩进级数,类别或短语,快捷编码,内容,图片名,程序数据（手工新增词条时，本字段留空即可）";
        public const string AlertNotice = "最初3行的内容请勿改动！！！";


        /// <summary>
        /// The default file name combines AX.ROLE_TARGET_EVN, today's date and mainNick; an empty
        /// result means the dialog was cancelled and nothing is written.
        /// </summary>
        public static void Export(string mainNick, TreeDbAccessor dbAccessor)
        {
            var fileName = SaveFileDialogEx.GetSaveFilename("保存到本地文件", "CSV格式文件(快捷用语和内置资料库的备份文件)|*.CSV",
                string.Format("快捷用语和内置资料库备份_{0}_{1}_{2}.csv", AX.ROLE_TARGET_EVN, DateTimeEx.xToDateString(DateTime.Now), mainNick));
            if (!string.IsNullOrEmpty(fileName))
            {
                Util.Assert(Path.GetExtension(fileName).ToLower() == ".csv");
                // Strips the four-character extension, so C:\x\a.csv gives the folder C:\x\a, and
                // the CSV itself ends up as C:\x\a\a.csv.
                var dir1 = fileName.Remove(fileName.Length - 4);
                // An earlier export left under the same name (its CSV is inside) is removed before
                // it is recreated; any other folder of that name is kept.
                if (File.Exists(dir1 + "\\" + Path.GetFileName(fileName)))
                    DirectoryEx.DeleteC(dir1, true);
                Directory.CreateDirectory(dir1);

                var picDir = dir1 + "\\数据包中的图片(如有)";
                // The picture folder is created even when no phrase has an image.
                Directory.CreateDirectory(picDir);

                fileName = dir1 + "\\" + Path.GetFileName(fileName);
                ExportInner(fileName, picDir, dbAccessor);
            }
        }

        private static void ExportInner(string fn, string imgDir, TreeDbAccessor dbAccessor)
        {
            // The first three rows are the notice, the root's DbAccount and the column names, so
            // data rows start on the fourth.
            var lines = new List<List<string>>();
            lines.Add(new List<string>() { AlertNotice });
            lines.Add(new List<string>() { dbAccessor.Root.DbAccount.ToString() });
            var fieldNames = FieldNameCsv.Split(',');
            lines.Add(new List<string>(fieldNames));

            // Data rows start at indent level 1 with the root's direct children; the root itself
            // gets no row.
            Recursive(dbAccessor.GetSubObjsByPid(dbAccessor.Root.EntityId), 1, dbAccessor, lines, imgDir);

            CsvFileHelper.WriteCsvFile(lines, fn);
        }

        /// <summary>
        /// Depth-first: a catalog row is written before all rows beneath it, each one level deeper,
        /// so row order together with the indent column records the nesting.
        /// </summary>
        private static void Recursive(List<EaseTalkTreeNode> thisCats, int levelCardinal, TreeDbAccessor dbAccessor, List<List<string>> lines, string imgDir)
        {
            foreach (var node in thisCats.xSafeForEach())
            {
                // Any node not reported as a catalog is handled as a phrase.
                if (dbAccessor.IsCatalogNode(node))
                {
                    var cat = node as ShortcutCatalogEntity;
                    lines.Add(GenLine(levelCardinal, cat));

                    Recursive(dbAccessor.GetSubObjsByPid(cat.EntityId), levelCardinal + 1, dbAccessor, lines, imgDir);
                }
                else
                {
                    var shortcut = node as ShortcutEntity;
                    lines.Add(GenLine(levelCardinal, shortcut));

                    // Only phrases with a non-empty image name contribute to the picture folder.
                    if (!string.IsNullOrEmpty(shortcut.ImageName))
                    {
                        ShortcutImageHelper.PickupTo(shortcut.ImageName, imgDir);
                    }
                }
            }
        }

        /// <summary>
        /// Phrase row: the category column stays empty, the content column holds the phrase text
        /// and the last column is the entity id.
        /// </summary>
        private static List<string> GenLine(int indentLevel, ShortcutEntity s)
        {
            var alist = new List<string>() { indentLevel.ToString(), "", s.Code, s.Text, s.ImageName, s.EntityId };

            return alist;
        }
        /// <summary>
        /// Catalog row: CN.短语类别 in the second column marks it, the catalog name goes in the content
        /// column and code and image stay empty, so it lines up with FieldNameCsv.
        /// </summary>
        private static List<string> GenLine(int indentLevel, ShortcutCatalogEntity c)
        {
            var alist = new List<string>()
            {
                indentLevel.ToString(), CN.短语类别, "", c.Name, "", c.EntityId
            };

            return alist;
        }
    }
}
