/*
 * Exports the shortcut tree of a public and a private tree database into CSV files, each with a
 * folder of the images its entries use. Export asks the user for a target, and ExportAccount
 * builds both accessors for an account; both hand each accessor to ExportPart. ExportPart gives
 * each accessor its own subfolder, and ExportInner writes three fixed header rows. ExportNodes
 * then walks the tree depth-first and adds one row per shortcut. The catalog-path cache is static
 * and shared across calls, so ExportInner clears it before each walk.
 */
namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
    using EaseTalk.Common.Account;
    using EaseTalk.Common.TreeviewHelper;
    using EaseTalkClientServerShare.Entity;
    using EaseTalkClientServerShare.Entity.Core;
    using ErenLib;
    using ErenLib.Extensions;
    using ErenLib.Misc;
    using ErenLib.Wpf.Extensions;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Holds only static helpers; the instance constructor does nothing.
    /// </summary>
    internal class ExporterV2
    {
        public const string FieldNameCsv = "分组,快捷编码,内容,图片名,程序数据（手工新增词条时，本字段留空即可）";
        public const string AlertNotice = "最初3行的内容请勿改动(V2)！！！";
        /// <summary>
        /// Maps a shortcut's EntityId to its built catalog path so each shortcut's ancestors are
        /// read once per export; reset in ExportInner.
        /// </summary>
        private static Dictionary<string, string> _catalogDict = new Dictionary<string, string>();
        public const string CatalogConnectStr = "=>";

        public ExporterV2()
        {
        }

        /// <summary>
        /// The chosen file name without ".csv" becomes the root directory, so "D:\x.csv" yields
        /// "D:\x\&lt;flag&gt;\x.csv" for each accessor given. A null accessor is skipped, and an
        /// empty name from the dialog exports nothing.
        /// </summary>
        public static void Export(string mainNick, TreeDbAccessor pubDbAccessor, TreeDbAccessor prvDbAccessor)
        {
            string filename = SaveFileDialogEx.GetSaveFilename("请选择要导出的位置及文件名", "EaseTalk词条文件|*.csv", string.Format("{0}词条-{1}(昵称{2})", "EaseTalk", DateTimeEx.xToDateString(DateTime.Now), mainNick));
            if (!string.IsNullOrEmpty(filename))
            {
                Util.Assert(Path.GetExtension(filename).ToLower() == ".csv", "", "必须为csv格式", "只支持csv格式", 31);
                // Safe to trim four characters only because the assert above required the ".csv"
                // extension.
                string path = filename.Substring(0, filename.Length - ".csv".Length);
                DirectoryEx.CreateNew(path, true);
                if (pubDbAccessor != null)
                {
                    ExportPart(path, filename, "共享词条", pubDbAccessor);
                }
                if (prvDbAccessor != null)
                {
                    ExportPart(path, filename, "独享词条", prvDbAccessor);
                }
            }
        }

        /// <summary>
        /// Reads both databases from the account's paths. The output file name in each part folder
        /// is the file-name part of fullPath plus ".csv_img", since ExportPart keeps only
        /// Path.GetFileName of its second argument.
        /// </summary>
        internal static void ExportAccount(string fullPath, string mainNick)
        {
            string impDir = fullPath + ".csv_img";
            TreeDbAccessor tda = new TreeDbAccessor(typeof(ShortcutCatalogEntity), typeof(ShortcutEntity), AccountHelper.GetPublicShortcutDbPath(mainNick));
            TreeDbAccessor accessor2 = new TreeDbAccessor(typeof(ShortcutCatalogEntity), typeof(ShortcutEntity), AccountHelper.GetPrivateShortcutDbPath(mainNick));
            if (tda != null)
            {
                ExportPart(fullPath, impDir, "共享词条", tda);
            }
            if (accessor2 != null)
            {
                ExportPart(fullPath, impDir, "独享词条", accessor2);
            }
        }

        /// <summary>
        /// Redirects both the output file and the image folder into a subfolder named by flag,
        /// keeping the two databases' exports apart.
        /// </summary>
        private static void ExportPart(string userDir, string fn, string flag, TreeDbAccessor tda)
        {
            userDir = userDir + @"\" + flag;
            DirectoryEx.CreateNew(userDir, true);
            string imgDir = userDir + @"\图片文件夹";
            Directory.CreateDirectory(imgDir);
            fn = userDir + @"\" + Path.GetFileName(fn);
            ExportInner(fn, imgDir, tda);
        }

        /// <summary>
        /// Rows 1-3 are a version marker, the database account and the column names; the data rows
        /// follow in tree order.
        /// </summary>
        private static void ExportInner(string fn, string imgDir, TreeDbAccessor dbAccessor)
        {
            List<List<string>> table = new List<List<string>>();
            table.Add(new List<string> { "问答棒正式版(V2)" });
            table.Add(new List<string> { dbAccessor.Root.DbAccount.ToString() });
            string[] strArray = "分组,快捷编码,内容,图片名,程序数据（手工新增词条时，本字段留空即可）".Split(new char[] { ',' });
            table.Add(new List<string>(strArray));
            _catalogDict = new Dictionary<string, string>();
            // Starts from the root's children, so the root itself produces no row.
            ExportNodes(dbAccessor.ReadChildren(dbAccessor.Root.EntityId, true, false), dbAccessor, table, imgDir);
            CsvFileHelper.WriteCsvFile(table, fn, null);
        }

        /// <summary>
        /// Catalog nodes add no row of their own; recursion reaches their descendants, and each
        /// shortcut adds a row plus a copy of its image when it names one.
        /// </summary>
        private static void ExportNodes(List<EaseTalkTreeNode> lstnode, TreeDbAccessor dbAccessor, List<List<string>> table, string imgDir)
        {
            foreach (EaseTalkTreeNode node in lstnode.xSafeForEach<EaseTalkTreeNode>())
            {
                if (dbAccessor.IsCatalog(node))
                {
                    ShortcutCatalogEntity entity = node as ShortcutCatalogEntity;
                    ExportNodes(dbAccessor.ReadChildren(entity.EntityId, true, false), dbAccessor, table, imgDir);
                }
                else
                {
                    ShortcutEntity entity2 = node as ShortcutEntity;
                    table.Add(CreateRow(entity2, dbAccessor));
                    if (!string.IsNullOrEmpty(entity2.ImageName))
                    {
                        ShortcutImageHelper.CopyImageTo(entity2.ImageName, imgDir);
                    }
                }
            }
        }

        /// <summary>
        /// The five columns line up with the header; the last holds "EntityId|ParentId", e.g.
        /// "12|3".
        /// </summary>
        private static List<string> CreateRow(ShortcutEntity td, TreeDbAccessor dbAccessor)
        {
            return new List<string> { GetCatalogPath(td, dbAccessor), td.Code, td.Text, td.ImageName, td.EntityId + "|" + td.ParentId };
        }

        private static string GetCatalogPath(ShortcutEntity entity, TreeDbAccessor dbAccessor)
        {
            if (!_catalogDict.ContainsKey(entity.EntityId))
            {
                _catalogDict[entity.EntityId] = BuildCatalogPath(entity, dbAccessor);
            }
            return _catalogDict[entity.EntityId];
        }

        /// <summary>
        /// Joins the names of the ancestors, in the order ReadAncestorList returns them, with
        /// "=&gt;". Each ancestor is cast to a catalog entity.
        /// </summary>
        private static string BuildCatalogPath(ShortcutEntity entity, TreeDbAccessor dbAccessor)
        {
            List<EaseTalkTreeNode> list = dbAccessor.ReadAncestorList(entity, false, false);
            StringBuilder builder = new StringBuilder();
            foreach (ShortcutCatalogEntity entity2 in list.xSafeForEach<EaseTalkTreeNode>())
            {
                builder.Append(entity2.Name + "=>");
            }
            string str = builder.ToString();
            // Drops the trailing separator, e.g. "A=>B=>" becomes "A=>B". With no ancestors the
            // string is empty and stays empty.
            if (str.Length >= "=>".Length)
            {
                str = str.Substring(0, str.Length - "=>".Length);
            }
            return str;
        }

        private static List<string> CreateCatalogRow(int a, ShortcutCatalogEntity b)
        {
            return new List<string> { a.ToString(), "$$$", "", b.Name, "", b.EntityId };
        }
    }
}
