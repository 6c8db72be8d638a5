using System;
using System.Windows;
using System.Windows.Controls;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.TreeviewHelper;
using EaseTalkClientServerShare.Entity;
using ErenLib;
using ErenLib.Wpf.Extensions;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    /// <summary>
    /// The shortcut panel's menu: export the phrases (V1: the tree shown; V2 and V3: the team's and
    /// the seller's), import a sheet into the tree shown (an EaseTalk V3 import sheet, a Zskf
    /// backup), and restore one of the shop's locked team sets that the server keeps.
    /// </summary>
    public partial class CtlShortcut
    {
        internal Menu menu = new Menu();

        private void InitMenu()
        {
            var export = new MenuItem { Header = "导出" };
            export.Items.Add(CreateItem("导出当前页(V1)", () => Exporter.Export(_desk.SellerMainNick, ShownTree())));
            export.Items.Add(CreateItem("导出团队和个人(V2)", () => ExporterV2.Export(_desk.SellerMainNick, TeamTree(), MineTree())));
            export.Items.Add(CreateItem("导出团队和个人(V3)", () => ExporterV3.Export(_desk.SellerMainNick, TeamTree(), MineTree())));
            var import = new MenuItem { Header = "导入" };
            import.Items.Add(CreateItem("导入快捷短语表格到当前页", () => Import(fn => new EaseTalkShortcutImporterV3(fn, true, null, true, false))));
            import.Items.Add(CreateItem("导入Zskf备份到当前页", () => Import(fn => new ZskfShortcutImporter(fn, true, null))));
            menu.Items.Add(export);
            menu.Items.Add(import);
            menu.Items.Add(CreateItem("恢复锁定备份", () => ShortcutLockHelper.ShowHistories(_desk.Seller, Window.GetWindow(this))));
        }

        private MenuItem CreateItem(string header, Action action)
        {
            var item = new MenuItem { Header = header };
            item.Click += (s, e) =>
            {
                if (_desk == null) return;
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    MsgBox.ShowError(ex.Message);
                }
            };
            return item;
        }

        /// <summary>
        /// Imports the file the user picks into the tree shown, then shows the trees again. The team
        /// page is not written while the shop has it locked (as its tree refuses edits).
        /// </summary>
        private void Import(Func<string, Importer> createImporter)
        {
            if (_tabs.SelectedIndex != 1 && ShortcutLockHelper.IsShopLocked(_desk.Seller)) return;
            var fn = OpenFileDialogEx.GetOpenFileName("选择要导入的文件", "CSV文件|*.csv");
            if (string.IsNullOrEmpty(fn)) return;
            createImporter(fn).Import(ShownTree());
            ReInitControlEx();
        }

        private TreeDbAccessor TeamTree() => new TreeDbAccessor(typeof(ShortcutCatalogEntity), typeof(ShortcutEntity), AccountHelper.GetPublicDbAccount(_desk.Seller));

        private TreeDbAccessor MineTree() => new TreeDbAccessor(typeof(ShortcutCatalogEntity), typeof(ShortcutEntity), AccountHelper.GetPrivateDbAccount(_desk.Seller));

        /// <summary>The tree of the page shown (团队 or 个人).</summary>
        private TreeDbAccessor ShownTree() => _tabs.SelectedIndex == 1 ? MineTree() : TeamTree();
    }
}
