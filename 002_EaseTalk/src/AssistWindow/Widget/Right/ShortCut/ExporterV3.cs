/*
 * Exports the shortcut-phrase trees from a team database and a personal database to CSV files.
 * Each public Export method chooses a base folder and runs ExportDirectory once per database.
 * ExportDirectory creates a subfolder with an img folder and has ExportInner write one CSV there.
 * ExportInner writes three fixed header rows and then walks the tree depth-first, adding one row
 * per shortcut and per empty group. The group column holds the full group path, and these paths
 * are cached in _catalogDict, which each export clears before it starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ErenLib;
using ErenLib.Extensions;
using EaseTalk.Common.Account;
using EaseTalk.Common.TreeviewHelper;
using EaseTalkClientServerShare.Entity;
using System.IO;
using ErenLib.Misc;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut {
    class ExporterV3 {
        /// <summary>
        /// Header row of the CSV; split on commas, it gives the six columns that every data row
        /// must match.
        /// </summary>
        public const string FieldNameCsv = "分组,快捷编码,标题,内容,图片名,程序数据（手工新增词条时，本字段留空即可）";
        public const string AlertNotice = "最初3行的内容请勿改动(V3)！！！";

        /// <summary>
        /// Cache of entity id to "=&gt;"-joined group path, shared by both GetFullUpperLevelCatalog
        /// overloads and reset at the start of every ExportInner.
        /// </summary>
        private static Dictionary<string, string> _catalogDict = new Dictionary<string, string>();

        public const string CatalogConnectStr = "=>";

        /// <summary>
        /// The save dialog suggests a name built from the build account, today's date and mainNick;
        /// an empty result means the user cancelled, and nothing is written.
        /// </summary>
        public static void Export(string mainNick, TreeDbAccessor pubDbAccessor, TreeDbAccessor prvDbAccessor) {
            var fn = ErenLib.Wpf.Extensions.SaveFileDialogEx.GetSaveFilename("EaseTalk快捷短语",
                "csv文件|*.csv",
                string.Format("EaseTalk快捷短语-{0}-{1}-{2}", Account.EaseTalkApp.BuildInfo.XtAccount, DateTimeEx.xToDateString(DateTime.Now), mainNick));

            if (!string.IsNullOrEmpty(fn)) {
                Util.Assert(Path.GetExtension(fn).ToLower() == ".csv", "");

                // Drops the last four characters (".csv", checked by the assert above), so
                // "D:\a\x.csv" gives the folder "D:\a\x" that will hold the team and personal
                // exports.
                var imgDir = fn.Substring(0, fn.Length - 4);
                DirectoryEx.CreateNew(imgDir, true);

                if (pubDbAccessor != null) {
                    ExportDirectory(imgDir, fn, "团队", pubDbAccessor);
                }

                if (prvDbAccessor != null) {
                    ExportDirectory(imgDir, fn, "个人", prvDbAccessor);
                }
            }
        }

        internal static void Export(string fn, string nick) {
            // Unlike the dialog overload, the base folder keeps the whole file name, so
            // "D:\a\x.csv" gives "D:\a\x.csv.img".
            var imgDir = fn + ".img";
            var pubDbAccessor = new TreeDbAccessor(typeof(ShortcutCatalogEntity), typeof(ShortcutEntity), AccountHelper.GetTeamDbConnectString(nick));
            var prvDbAccessor = new TreeDbAccessor(typeof(ShortcutCatalogEntity), typeof(ShortcutEntity), AccountHelper.GetDbConnectString(nick));

            if (pubDbAccessor != null) {
                ExportDirectory(imgDir, fn, "团队", pubDbAccessor);
            }

            if (prvDbAccessor != null) {
                ExportDirectory(imgDir, fn, "个人", prvDbAccessor);
            }
        }

        private static void ExportInner(string fn, string imgDir, TreeDbAccessor dbAccessor) {
            var dataTable = new List<List<string>>();
            dataTable.Add(new List<string>() { AlertNotice });
            // Second row records the root's DbAccount, which places it before the header row as
            // the third of the three fixed lines.
            dataTable.Add(new List<string>() { dbAccessor.Root.DbAccount.ToString() });

            var csv = FieldNameCsv.Split(new[] { ',' });
            dataTable.Add(new List<string>(csv));

            // Cleared here so that paths cached while exporting one database are not reused for
            // the next one.
            _catalogDict = new Dictionary<string, string>();

            CollectShortcutData(dbAccessor.ReadChildren(dbAccessor.Root.EntityId), dbAccessor, dataTable, imgDir);

            CsvFileHelper.WriteCsvFile(dataTable, fn);
        }

        /// <summary>
        /// Depth-first walk in tree order. A group that has children is not written as a row of its
        /// own; its path appears only in the group column of its descendants.
        /// </summary>
        private static void CollectShortcutData(List<EaseTalkTreeNode> childs, TreeDbAccessor dbAccessor,
            List<List<string>> dataTable, string imgDir) {

            foreach (var node in childs.xSafeForEach()) {
                if (dbAccessor.IsCatalog(node)) {
                    var catalog = node as ShortcutCatalogEntity;
                    var childChilds = dbAccessor.ReadChildren(catalog.EntityId);
                    // A group with no children gets its own row, so empty groups are kept in the
                    // file.
                    if (childChilds == null || childChilds.Count == 0) {
                        dataTable.Add(PackShortcutCatalog(catalog, dbAccessor));
                    } else {
                        CollectShortcutData(childChilds, dbAccessor, dataTable, imgDir);
                    }
                } else {
                    var shortcut = node as ShortcutEntity;
                    dataTable.Add(PackShortcut(shortcut, dbAccessor));
                    // Shortcuts without an image name need no file in the img folder.
                    if (!string.IsNullOrEmpty(shortcut.ImageName)) {
                        ShortcutImageHelper.AddLatestImageToRentList(shortcut.ImageName, imgDir);
                    }
                }
            }
        }

        private static List<string> PackShortcutCatalog(ShortcutCatalogEntity entity, TreeDbAccessor dbAccessor) {
            return new List<string>() {
                GetFullUpperLevelCatalog(entity, dbAccessor),
                "",
                "",
                "",
                "",
                entity.EntityId + "," + entity.ParentId
            };
        }

        internal static void Export(string fn, string nick, out string pubFn, out string pubDir) {
            // Both out values start as null and only pubFn and pubDir are filled, taken from the
            // team export; the personal export returns nothing.
            pubFn = pubDir = null;

            var imgDir = fn + ".img";
            var pubDbAccessor = new TreeDbAccessor(typeof(ShortcutCatalogEntity), typeof(ShortcutEntity), AccountHelper.GetTeamDbConnectString(nick));
            var prvDbAccessor = new TreeDbAccessor(typeof(ShortcutCatalogEntity), typeof(ShortcutEntity), AccountHelper.GetDbConnectString(nick));

            if (pubDbAccessor != null) {
                var dirAndFn = ExportDirectory(imgDir, fn, "团队", pubDbAccessor);
                pubFn = dirAndFn.Fn;
                pubDir = dirAndFn.Dir;
            }

            if (prvDbAccessor != null) {
                ExportDirectory(imgDir, fn, "个人", prvDbAccessor);
            }
        }

        private static DirAndFn ExportDirectory(string dir, string fn, string prefix,
            TreeDbAccessor dbAccessor) {
            // For dir "D:\a\x", fn "D:\a\x.csv" and prefix "团队", this builds "D:\a\x\团队", images
            // go to "D:\a\x\团队\img", and the CSV is written to "D:\a\x\团队\x.csv".
            dir = dir + @"\" + prefix;
            DirectoryEx.CreateNew(dir, true);

            var dirImg = dir + @"\img";
            Directory.CreateDirectory(dirImg);

            fn = dir + @"\" + Path.GetFileName(fn);
            ExportInner(fn, dirImg, dbAccessor);

            return new DirAndFn() {
                Dir = dir,
                Fn = fn
            };
        }

        /// <summary>
        /// Returns both the folder and the CSV path of one export to the caller.
        /// </summary>
        private class DirAndFn {
            public string Dir;
            public string Fn;
        }


        private static List<string> PackShortcut(ShortcutEntity entity, TreeDbAccessor dbAccessor) {
            return new List<string>() {
                GetFullUpperLevelCatalog(entity, dbAccessor),
                entity.Code,
                entity.Title,
                entity.Text,
                entity.ImageName,
                entity.EntityId + "," + entity.ParentId
            };
        }

        /// <summary>
        /// Memoizes the path per EntityId, so each group's ancestor chain is read from the database
        /// once per export.
        /// </summary>
        private static string GetFullUpperLevelCatalog(ShortcutCatalogEntity entity, TreeDbAccessor dbAccessor) {
            if (!_catalogDict.ContainsKey(entity.EntityId)) {
                _catalogDict[entity.EntityId] = GetFullUpperLevelCatalog_Inner(entity, dbAccessor);
            }
            return _catalogDict[entity.EntityId];
        }

        private static string GetFullUpperLevelCatalog_Inner(ShortcutCatalogEntity entity, TreeDbAccessor dbAccessor) {
            // Passes true here, while the shortcut overload passes false; every item in the
            // returned list is cast to ShortcutCatalogEntity.
            var ancestors = dbAccessor.ReadAncestorList(entity, true);
            var sb = new StringBuilder();
            foreach (ShortcutCatalogEntity item in ancestors.xSafeForEach()) {
                sb.Append(item.Name + CatalogConnectStr);
            }

            var rt = sb.ToString();
            // Trims the trailing separator: ancestors "A" and "B" build "A=>B=>" (7 chars), which
            // becomes "A=>B"; with no ancestors the string stays empty.
            if (!(rt.Length < CatalogConnectStr.Length)) {
                rt = rt.Substring(0, rt.Length - CatalogConnectStr.Length);
            }
            return rt;
        }
        private static string GetFullUpperLevelCatalog(ShortcutEntity entity, TreeDbAccessor dbAccessor) {
            if (!_catalogDict.ContainsKey(entity.EntityId)) {
                _catalogDict[entity.EntityId] = GetFullUpperLevelCatalog_Inner(entity, dbAccessor);
            }
            return _catalogDict[entity.EntityId];
        }
        private static string GetFullUpperLevelCatalog_Inner(ShortcutEntity entity, TreeDbAccessor dbAccessor) {
            // Passes false here, unlike the catalog overload; the result is then joined and
            // trimmed the same way.
            var ancestors = dbAccessor.ReadAncestorList(entity, false);
            var sb = new StringBuilder();
            foreach (ShortcutCatalogEntity item in ancestors.xSafeForEach()) {
                sb.Append(item.Name + CatalogConnectStr);
            }

            var rt = sb.ToString();
            if (!(rt.Length < CatalogConnectStr.Length)) {
                rt = rt.Substring(0, rt.Length - CatalogConnectStr.Length);
            }
            return rt;
        }

        /// <summary>
        /// Builds a six-cell row: the record index as text, the marker "DEL", the catalog name in
        /// the fourth cell, and only the entity id, without a parent id, in the last cell.
        /// </summary>
        private static List<string> GetDelDataRowForCatalog(int dataTableRecordIdx, ShortcutCatalogEntity catalog) {
            return new List<string>() {
                dataTableRecordIdx.ToString(),
                "DEL",
                "",
                catalog.Name,
                "",
                catalog.EntityId
            };
        }
    }
}
