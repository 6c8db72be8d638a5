/*
 * A WPF window for managing one seller's robot Q&A rules through the ctlPubRule control, kept to
 * one instance per shop. Its buttons pass new, edit and delete to that control's tree view, run
 * database syncs on background tasks, and import legacy zip exports or sample rules. A legacy
 * import builds a time-stamped root catalog with child catalogs for full-match and keyword rules.
 * It chains each list as siblings, registers the rules with CiteTableManagerV2 and saves them. The
 * window rebuilds its control when it loads, when DbSyner raises DbSyncInvoked, or when
 * UpdateUIByDbAccount finds it by database account.
 */
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.Db;
using static EaseTalk.Common.QnHelper;
using EaseTalk.Common.TreeviewHelper;
using EaseTalk.Common.Windows;
using EaseTalk.HistoryChatRecord;
using EaseTalk.Robot.Rule;
using EaseTalk.Robot.Rule.Importer;
using EaseTalk.Robot.Rule.Importer.Legacy;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity.Core;
using EaseTalkClientServerShare.Entity.Rule;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Wpf.Extensions;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EaseTalk.Help;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.RobotV2
{
    /// <summary>
    /// Interaction logic for WndRobotRuleManagerV2.xaml
    /// </summary>
    public partial class WndRobotRuleManagerV2 : EtWindow
    {
        public WndRobotRuleManagerV2(string seller):base()
        {
            InitializeComponent();
            Seller = seller;

            // Each window subscribes to DbSyner's static event, so every open manager is refreshed
            // after a sync reported through it.
            DbSyner.DbSyncInvoked += DbSyner_DbSyncInvoked;
        }

        private void DbSyner_DbSyncInvoked(object sender, EventArgs e)
        {
            // The refresh is queued through DispatcherEx rather than run inline. The IsLoaded
            // check skips windows that are not loaded yet, whose Loaded handler calls UpdateUI
            // anyway.
            DispatcherEx.xInovkeLowestPriority(() =>
            {
                if (IsLoaded)
                {
                    UpdateUI();
                }
            });
        }

        /// <summary>
        /// 显示指定卖家的规则管理对话框。如果对话框已经存在，则激活或显示该Window。否则显示新的Window。
        /// </summary>
        public static void Test(string seller)
        {
            // No owner is passed, so the window opens unowned.
            MyShow(seller, null);
        }

        /// <summary>
        /// 显示指定卖家的规则管理对话框。如果对话框已经存在，则激活或显示该Window。否则显示新的Window。
        /// </summary>
        public static WndRobotRuleManagerV2 MyShow(string seller, Window owner)
        {
            return ShowSameShopOneInstance<WndRobotRuleManagerV2>(seller, () => new WndRobotRuleManagerV2(seller), owner);
        }

        private void EtWindow_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUI();
        }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            GetShowingTreeview().NewRule(null, null);
        }

        private CtlTreeView GetShowingTreeview()
        {
            // This always returns the ctlPubRule tree, whichever tab is selected, so New, New
            // Catalog, Edit and Delete all act on that tree.
            return ctlPubRule.tvRule;
        }

        private void btnNewCatalog_Click(object sender, RoutedEventArgs e)
        {
            GetShowingTreeview().NewCatalog(null, null);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            GetShowingTreeview().EditAsync(null);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            // Deletion needs the seller's DelRule permission. Without it, nothing happens.
            if (Auth.DelRule(Seller))
            {
                var ent = GetShowingTreeview().Delete();
                if (ent != null)
                {
                    // Only rule entities are removed from the cite table. When a deleted entity is
                    // a catalog, the cast gives null and the table is left alone.
                    var rule = ent as RobotRuleEntityV2;
                    if (rule != null)
                    {
                        Robot.Rule.QaCiteTableV2.CiteTableManagerV2.RemoveRule(rule);
                    }
                }
            }
        }

        private async void btnSyn1_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled while the sync runs, so a second click cannot start an
            // overlapping sync.
            btnSyn1.IsEnabled = false;
            pbar.Visibility = Visibility.Visible;

            // Sync runs on a long-running task so the UI thread stays responsive during the
            // database work.
            await Task.Factory.StartNew(() => DbSyner.Sync(), TaskCreationOptions.LongRunning);

            btnSyn1.IsEnabled = true;
            pbar.Visibility = Visibility.Collapsed;
            UpdateUI();
        }

        public static void UpdateUIByDbAccount(string dbAccount)
        {
            // The result is null when no open window matches, and the null-conditional call then
            // does nothing.
            var window = FindWindowByDbAccount(dbAccount);
            window?.UpdateUI();
        }

        private static WndRobotRuleManagerV2 FindWindowByDbAccount(string dbAccount)
        {
            WndRobotRuleManagerV2 window = null;
            var walist = WindowEx.GetAppWindows<WndRobotRuleManagerV2>();
            foreach (var item in walist)
            {
                // Sellers are compared by their resolved database account. If several windows
                // share one account, only the first found is refreshed.
                var itemDbAccount = AccountHelper.GetDbAccount(item.Seller);
                if (itemDbAccount == dbAccount)
                {
                    window = item;
                    break;
                }
            }
            return window;
        }

        /// <summary>
        /// 更新UI
        /// </summary>
        private void UpdateUI()
        {
            var dbAccount = AccountHelper.GetDbAccount(Seller);
            // The control is rebuilt for the seller and its database account. UpdateUI, the Import
            // handlers and the sync handlers all go through this same Init call.
            ctlPubRule.Init(Seller, dbAccount, false);
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The bound command goes through the same permission-checked delete path as the Delete
            // button.
            btnDelete_Click(sender, e);
        }

        private void btnTestDialog_Click(object sender, RoutedEventArgs e)
        {
            WndRuleTestorV2.MyShowDialog(Seller, this);
        }

        private void Ananysis_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnSamples_Click(object sender, RoutedEventArgs e)
        {
            string html = HtmlOfSamples();
            // The Help button shows this same HTML.
            HelpManager.ShowHelp(html);
        }

        private void EtWindow_Closed(object sender, EventArgs e)
        {
            // The final sync runs only when the last open rule manager window closes, and it runs
            // synchronously on the UI thread.
            if(!WindowEx.HasShowingWindowOtherThan<WndRobotRuleManagerV2>(this))
            {
                DbSyner.Sync();
            }
        }

        private void tiQa_Selected(object sender, RoutedEventArgs e)
        {
            var ti = sender as TabItem;
            if (ti != null)
            {
                // The test button is shown only on the Q&A tab, and the New button's label matches
                // the active tab.
                sbtTest.Visibility = Visibility.Visible;
                btnNew.Content = "新建问答";
            }
        }

        private void tiGame_Selected(object sender, RoutedEventArgs e)
        {
            var ti = sender as TabItem;
            if (ti != null)
            {
                sbtTest.Visibility = Visibility.Collapsed;
                btnNew.Content = "新建游戏问答";
            }
        }

        private void btnChatRecordMgr_Click(object sender, RoutedEventArgs e)
        {
            // This opens or activates the history viewer for the same seller, with no factory or
            // owner given.
            EtWindow.ShowSameShopOneInstance<WndHistoryRecordViewer>(Seller, null, null);
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            // Legacy import needs the PvLegacyImport permission. Without it, the click does
            // nothing.
            var auth = Auth.HasAuth(Seller, Common.EtAuthCfgMananger.PvLegacyImport);
            if (auth)
            {
                Import();
            }
        }

        private async void Import()
        {
            var fn = OpenFileDialogEx.GetOpenFileName("选择导出的压缩文件", "压缩文件|*.zip||");
            // An empty file name means the dialog was cancelled, so the import is skipped.
            if (string.IsNullOrEmpty(fn)) //用户取消
            { }
            else
            {
                // The whole window is disabled so the user cannot edit rules while imported ones
                // are being written.
                IsEnabled = false;
                pbar.Visibility = Visibility.Visible;

                try
                {
                    var dbAccount = AccountHelper.GetDbAccount(Seller);
                    // The import runs off the UI thread and returns the number of rules created,
                    // which is 0 when the file held none.
                    int count = await Task.Factory.StartNew(() => ImportInner(fn, dbAccount), TaskCreationOptions.LongRunning);

                    MsgBox.ShowInfo($"老版本规则IMPORT完成(共Import 规则数：{count})");
                    ctlPubRule.Init(Seller, dbAccount, false);
                }
                catch (Exception ex)
                {
                    ErenLib.Log.Exception(ex);
                    MsgBox.ShowError(ex.Message);
                }

                // The window is re-enabled after both success and failure, because the catch block
                // handles the exception.
                IsEnabled = true;
                pbar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 导入的总数
        /// </summary>
        private int ImportInner(string fn, string dbAccount)
        {
            var count = 0;
            // The reader returns the keyword-rule data and gives the full-match rules through the
            // out list. Each importer then turns its input into RobotRuleEntityV2 entities for
            // this database account.
            var readed = LegacyRuleReader.Read(fn, out List<FullMatchRule> fmrlist);
            var tdba = new TreeDbAccessor(typeof(RobotRuleCatalogEntityV2), typeof(RobotRuleEntityV2), dbAccount);
            var fmrentlist = FullMatchRuleImporterV2.Import(fmrlist, dbAccount);
            var krlist = KeyMatchRuleImporterV2.Import(readed, dbAccount);
            // When both lists are empty, no catalog is created and 0 is returned.
            if (fmrentlist.xCount() > 0 || krlist.xCount() > 0) //确实读出了规则
            {
                var newRootcat = EntityHelper.Create<RobotRuleCatalogEntityV2>(dbAccount);
                // The name carries the current time, so each import gets its own root catalog
                // instead of merging into an earlier one.
                newRootcat.Name = $"引入规则{DateTimeEx.xToString2(BatTime.Now)}";
                // The new root sits under the tree root. A child catalog is made only for a
                // non-empty kind. For example, 3 full-match rules and no keyword rules give the
                // root plus "引入精确匹配规则", and the method returns 3.
                tdba.AddCatalog(newRootcat, tdba.Root.EntityId);

                if (fmrentlist.xCount() > 0)
                {
                    var fmrCat = EntityHelper.Create<RobotRuleCatalogEntityV2>(dbAccount);
                    fmrCat.Name = "引入精确匹配规则";
                    tdba.AddCatalog(fmrCat, newRootcat.EntityId);
                    UpdatePrevNetxParent(fmrentlist, fmrCat);

                }
                if (krlist.xCount() > 0)
                {
                    var krCat = EntityHelper.Create<RobotRuleCatalogEntityV2>(dbAccount);
                    krCat.Name = "引入关键字规则";
                    tdba.AddCatalog(krCat, newRootcat.EntityId);
                    UpdatePrevNetxParent(krlist, krCat);
                }

                // The sync is started without waiting, so the count is returned before it
                // finishes.
                DbSyner.SyncAsync();
                count = krlist.xCount() + fmrentlist.xCount();
            }
            return count;
        }

        private void UpdatePrevNetxParent(List<RobotRuleEntityV2> list, RobotRuleCatalogEntityV2 parent)
        {
            // This links the list as a doubly linked sibling chain under parent. For rules A, B
            // and C: A has prev null and next B, C has prev B and next null, and the loop (i=1)
            // gives B prev A and next C. A single rule gets null on both sides.
            if (list.Count > 0)
            {
                list[0].PrevId = null;
                list[0].NextId = list.Count > 1 ? list[1].EntityId : null;
                list[0].ParentId = parent.EntityId;
            }
            if (list.Count > 1)
            {
                list[list.Count - 1].PrevId = list[list.Count - 2].EntityId;
                list[list.Count - 1].NextId = null;
                list[list.Count - 1].ParentId = parent.EntityId;
            }
            // The loop runs only when there are three or more rules. The ends were already set by
            // the two blocks above.
            for (int i = 1; i < list.Count - 1; i++)
            {
                var prev = list[i - 1];
                var cur = list[i];
                var next = list[i + 1];

                cur.PrevId = prev.EntityId;
                cur.NextId = next.EntityId;
                cur.ParentId = parent.EntityId;
            }

            // The cite table is updated before the entities are saved, so matching sees the new
            // rules at once.
            foreach (var item in list)
            {
                Robot.Rule.QaCiteTableV2.CiteTableManagerV2.AddOrUpdateRule(item);
            }

            // The list is converted to the base entity type because DbHelper.Save takes
            // EaseTalkEntityBase items. An empty list saves an empty array.
            EaseTalkEntityBase[] arrayent = list.ToArray();
            DbHelper.Save(arrayent);
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            HelpManager.ShowHelp(HtmlOfSamples());
        }

        private async void btnImportSample_Click(object sender, RoutedEventArgs e)
        {
            // Sample import uses the same PvLegacyImport permission as legacy import.
            if (Auth.HasAuth(Seller, Common.EtAuthCfgMananger.PvLegacyImport))
            {
                IsEnabled = false;
                pbar.Visibility = Visibility.Visible;

                try
                {
                    var dbAccount = AccountHelper.GetDbAccount(Seller);
                    var count = await Task.Factory.StartNew(() => RuleSampleImporter.Import(Seller, dbAccount), TaskCreationOptions.LongRunning);

                    var msg = $"标准问答导入完成(共导入{count}条规则)";
                    // The hint about deleting the old sample rules is added only when at least one
                    // rule was imported.
                    if(count >0)
                    {
                        msg += "\r\n建议：删除原有的“导入样例”规则查看导入结果";
                    }

                    MsgBox.ShowInfo(msg);
                    ctlPubRule.Init(Seller, dbAccount, false);
                }
                catch (Exception ex)
                {
                    ErenLib.Log.Exception(ex);
                    MsgBox.ShowError(ex.Message);
                }

                // The progress bar and window are restored after both success and failure.
                pbar.Visibility = Visibility.Collapsed;
                IsEnabled = true;
            }
        }
    }



}
