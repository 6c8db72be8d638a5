using System;
using System.Collections.Generic;
using System.Linq;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.Db;
using EaseTalk.Common.TreeviewHelper;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Core;
using ErenLib;
using ErenLib.Collection;
using ErenLib.Extensions;
using ErenLib.Misc;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    /// <summary>
    /// Puts the categories and phrases of an import file into a shortcut tree. A file kind checks
    /// its header (AssertFileFormatOk) and reads its rows either into a tree (DirectCreateTree) or
    /// into nodes by indent level (ReadNodesFromFile).
    /// </summary>
    internal abstract class Importer
    {
        protected string _filename;
        /// <summary>True: the file's content goes after what the catalog holds; false: it replaces it.</summary>
        protected bool _needInsert;
        /// <summary>The catalog the content goes into; null or empty: the tree's root.</summary>
        protected string _catalogId;
        /// <summary>Sync with the server once the import is done.</summary>
        protected bool _isSyn;
        /// <summary>Tell the user nothing when the import is done.</summary>
        protected bool _isSilent;

        /// <param name="hasAppIntellidata_">Whether the file carries the program's own data column (ids); the
        /// import always makes new entries, so neither flag is read.</param>
        protected Importer(string filename, bool needInsert, string catalogId, bool hasAppIntellidata_, bool hasWindowsIntellidata_)
        {
            _filename = filename;
            _needInsert = needInsert;
            _catalogId = catalogId;
        }

        protected abstract void AssertFileFormatOk();

        protected abstract List<Node> ReadNodesFromFile(List<List<string>> dlist, out string importDbAccount);

        /// <summary>The file's tree built straight from its rows; null: built from ReadNodesFromFile.</summary>
        protected virtual SimpleTree<Node> DirectCreateTree(List<List<string>> dlist)
        {
            return null;
        }

        /// <summary>Notes a category path the import is going to create.</summary>
        protected void ExportFullPath(string[] path)
        {
            Log.Info("导入分组:" + string.Join("\\", path));
        }

        /// <summary>Brings a phrase's code to the uniform form searches look it up by.</summary>
        protected void AdjustCode(Node node)
        {
            if (!node.IsCatalog)
            {
                node.Code = ShortcutEntity.GetUniformCode(node.Code);
            }
        }

        /// <summary>Imports the file into the tree; returns the number of phrases added.</summary>
        internal int Import(TreeDbAccessor dbAccessor)
        {
            AssertFileFormatOk();
            var dlist = CsvFileHelper.ReadCsvFile(_filename);
            var tree = DirectCreateTree(dlist) ?? CreateTreeByLevel(ReadNodesFromFile(dlist, out string importDbAccount));
            var parentId = string.IsNullOrEmpty(_catalogId) ? dbAccessor.Root.EntityId : _catalogId;
            if (!_needInsert)
            {
                foreach (var node in dbAccessor.ReadAllDescendantNodeFromDb(parentId))
                {
                    dbAccessor.PopNodeFromTreeI(node);
                }
            }
            int count = AddChildren(tree.Root, parentId, dbAccessor);
            Log.Info(string.Format("导入{0}条短语:{1}", count, _filename));
            if (_isSyn)
            {
                DbSyner.SyncAsync();
            }
            if (!_isSilent)
            {
                MsgBox.Info(string.Format("导入了{0}条短语", count));
            }
            return count;
        }

        /// <summary>
        /// A node goes under the last category seen one level above it; level 1, or a level with no
        /// category above it, goes under the root.
        /// </summary>
        private static SimpleTree<Node> CreateTreeByLevel(List<Node> nodes)
        {
            var tree = new SimpleTree<Node>();
            var catalogs = new List<SimpleTreeNode<Node>>();
            foreach (var node in nodes.xSafeForEach())
            {
                int depth = Math.Min(Math.Max(node.Level - 1, 0), catalogs.Count);
                var parent = depth == 0 ? tree.Root : catalogs[depth - 1];
                var treeNode = new SimpleTreeNode<Node>(node);
                parent.Children.Add(treeNode);
                if (node.IsCatalog)
                {
                    catalogs.RemoveRange(depth, catalogs.Count - depth);
                    catalogs.Add(treeNode);
                }
            }
            return tree;
        }

        private static int AddChildren(SimpleTreeNode<Node> parent, string parentId, TreeDbAccessor dbAccessor)
        {
            int count = 0;
            foreach (var child in parent.Children)
            {
                var node = child.Data;
                if (node.IsCatalog)
                {
                    var catalog = EntityHelper.Create<ShortcutCatalogEntity>(dbAccessor.DbAccount);
                    catalog.Name = node.Answer;
                    dbAccessor.HandleNodeAppendAddRm(catalog, parentId);
                    count += AddChildren(child, catalog.EntityId, dbAccessor);
                }
                else
                {
                    var shortcut = EntityHelper.Create<ShortcutEntity>(dbAccessor.DbAccount);
                    shortcut.Code = node.Code;
                    shortcut.Title = node.Question;
                    shortcut.Text = node.Answer;
                    shortcut.ImageName = node.ImageName;
                    dbAccessor.HandleNodeAppendAddRm(shortcut, parentId);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Replaces the seller's team phrases with those of a team set that ExporterV3 wrote (the
        /// locked pack).
        /// </summary>
        public static void ImportShortcut_Replace(string fn, string seller)
        {
            var dbAccessor = new TreeDbAccessor(typeof(ShortcutCatalogEntity), typeof(ShortcutEntity), AccountHelper.GetTeamDbConnectString(seller));
            new ExporterV3FileImporter(fn).Import(dbAccessor);
        }

        /// <summary>
        /// The layout ExporterV3 writes: its notice, the account and its field names, then one row
        /// per phrase (group path "A=>B", code, title, text, image, ids), and for an empty group a
        /// row of its own path only.
        /// </summary>
        private class ExporterV3FileImporter : Importer
        {
            public ExporterV3FileImporter(string filename) : base(filename, false, null, true, false)
            {
                _isSilent = true;
            }

            protected override void AssertFileFormatOk()
            {
                var rows = CsvFileHelper.ReadCsvFile(_filename, 3);
                Util.Assert(rows.Count == 3 && rows[0][0] == ExporterV3.AlertNotice && rows[2].xToCsvStringWithoutEscape() == ExporterV3.FieldNameCsv,
                    "", "文件格式错误", "这不是一个有效的快捷短语备份文件。");
            }

            /// <summary>
            /// Rows come depth first, so a row's groups beyond those it shares with the row before
            /// start new categories.
            /// </summary>
            protected override List<Node> ReadNodesFromFile(List<List<string>> dlist, out string importDbAccount)
            {
                importDbAccount = dlist[1][0];
                var nodes = new List<Node>();
                var lastPath = new string[0];
                for (int n = 3; n < dlist.Count; n++)
                {
                    var row = dlist[n];
                    while (row.Count < 5) row.Add("");
                    var path = row[0].Split(new[] { ExporterV3.CatalogConnectStr }, StringSplitOptions.RemoveEmptyEntries);
                    int same = 0;
                    while (same < path.Length && same < lastPath.Length && path[same] == lastPath[same]) same++;
                    for (int i = same; i < path.Length; i++)
                    {
                        nodes.Add(new Node { Level = i + 1, IsCatalog = true, Answer = path[i] });
                    }
                    lastPath = path;
                    if (row.Skip(1).Take(4).Any(s => !string.IsNullOrEmpty(s)))
                    {
                        nodes.Add(new Node
                        {
                            Level = path.Length + 1,
                            Code = row[1],
                            Question = row[2],
                            Answer = row[3],
                            ImageName = string.IsNullOrEmpty(row[4]) ? null : row[4]
                        });
                    }
                }
                return nodes;
            }
        }
    }
}
