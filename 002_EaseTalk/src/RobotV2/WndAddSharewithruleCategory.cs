using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.TreeviewHelper;
using EaseTalk.Common.Windows;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Rule;
using ErenLib.Extensions;

namespace EaseTalk.RobotV2
{
    /// <summary>
    /// Shares a node of the V2 rule tree (a catalog with all under it, or one rule) with another
    /// shop kept on this machine: a copy of it is put at the end of that shop's rule tree.
    /// </summary>
    public class WndAddSharewithruleCategory : EtWindow
    {
        private readonly ListBox _lboxAccounts = new ListBox { Height = 160, Margin = new Thickness(0, 4, 0, 4) };
        private readonly string _nodeId;
        private readonly string _dbAccount;

        public WndAddSharewithruleCategory(string nodeId, string dbAccount, string seller)
        {
            _nodeId = nodeId;
            _dbAccount = dbAccount;
            Seller = seller;
            Title = "共享规则";
            Width = 360;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            _lboxAccounts.ItemsSource = AccountHelper.GetAllDbAccount().Where(a => a != dbAccount).OrderBy(a => a).ToList();
            var btnOk = new Button { Content = "共享", MinWidth = 75, IsDefault = true, Margin = new Thickness(0, 0, 6, 0) };
            btnOk.Click += (s, e) => Share();
            var btnCancel = new Button { Content = "取消", MinWidth = 75, IsCancel = true };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(btnOk);
            buttons.Children.Add(btnCancel);
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = "共享到：" });
            panel.Children.Add(_lboxAccounts);
            panel.Children.Add(buttons);
            Content = panel;
        }

        private void Share()
        {
            var target = _lboxAccounts.SelectedItem as string;
            if (target == null) return;
            var from = new TreeDbAccessor(typeof(RobotRuleCatalogEntityV2), typeof(RobotRuleEntityV2), _dbAccount);
            var to = new TreeDbAccessor(typeof(RobotRuleCatalogEntityV2), typeof(RobotRuleEntityV2), target);
            CopyUnder(from, from.ReadNodeFromDbByEntityId(_nodeId), to, to.Root.EntityId);
            // The shop's answers read its rules again, the copies with them.
            Robot.Rule.QaCiteTableV2.CiteTableManagerV2.ReInitRuleByDbAccount(target);
            MsgBox.Info("已共享到：" + target);
            Close();
        }

        /// <summary>Copies the node (new ids, the target account) to the end of the parent, then its children under the copy.</summary>
        private static void CopyUnder(TreeDbAccessor from, EaseTalkTreeNode node, TreeDbAccessor to, string parentId)
        {
            var copy = node.Clone<EaseTalkTreeNode>(false);
            copy.EntityId = StringEx.xGenGuidB64Str();
            copy.DbAccount = to.DbAccount;
            copy.UpdateModifyTick();
            to.HandleNodeAppendAddRm(copy, parentId);
            foreach (var child in from.ReadAllDescendantNodeFromDb(node.EntityId))
            {
                CopyUnder(from, child, to, copy.EntityId);
            }
        }
    }
}
