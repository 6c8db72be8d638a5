/*
 * Lets a user pick a rule or a directory from a rule tree. Init stores the seller and database
 * account and initialises tvRule with a RuleTreeViewControllerV2 built from them, so it must run
 * before any lookup. A double click on a leaf node or a click on the menu item raises EvSelect,
 * and the subscriber then reads the choice through GetSelectedRuleId or GetSelectedDirectoryId.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ErenLib.Extensions;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Common.TreeviewHelper;
using EaseTalk.Robot.Rule;
using EaseTalk.Common;
using static EaseTalk.Common.QnHelper;
using EaseTalk.Robot.Rule.QaCiteTableV2;

namespace EaseTalk.RobotV2
{
    /// <summary>
    /// CtlRuleSelectorV2.xaml 的交互逻辑
    /// </summary>
    public partial class CtlRuleSelectorV2 : UserControl
    {
        public string Seller;
        public string DbAccount;

        public CtlRuleSelectorV2()
        {
            InitializeComponent();
            // A double-clicked leaf is handled the same way as the menu choice.
            this.tvRule.EvDoubleClickLeafNode += this.tvRule_EvDoubleClickLeafNode;
        }

        public void Init(string seller, string dbAccount)
        {
            this.Seller = seller;
            this.DbAccount = dbAccount;
            this.tvRule.Init(new RuleTreeViewControllerV2(this.DbAccount, this.Seller) { }, null, null, true, false);
        }

        public string GetSelectedDirectoryId(bool ifShowError)
        {
            var selectedItem = this.tvRule.tvMain.SelectedItem as TreeViewItem;
            // Only a selected directory node yields an id. The id is read from its Tag, and a Tag
            // that is not a string gives null.
            if (selectedItem == null || !(this.tvRule.IsDirectoryNode(selectedItem)))
            {
                if (ifShowError)
                    this.tvRule.ShowMessage("没有进行选择", "提示");
                return null;
            }
            else
            {
                return selectedItem.Tag as string;
            }
        }

        /// <summary>
        /// 双击左键选中
        /// </summary>
        public event EventHandler EvSelect;
        public void SelectCheck()
        {
            // The event is raised with a null sender and null args, and nothing happens when it
            // has no subscribers.
            if (EvSelect != null)
                EvSelect(null, null);
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            SelectCheck();
        }
        private void tvRule_EvDoubleClickLeafNode(object sender, MouseButtonEventArgs e)
        {
            SelectCheck();
        }

        public string GetSelectedRuleId(bool ifShowError)
        {
            var selectedItem = this.tvRule.tvMain.SelectedItem as TreeViewItem;
            // A rule id needs a selected node that has a Tag and is neither a directory nor an
            // error node. Otherwise null is returned, with a prompt only when ifShowError is true.
            if (selectedItem != null && selectedItem.Tag != null && !(this.tvRule.IsDirectoryNode(selectedItem)) && !this.tvRule.IsErrorNode(selectedItem))
            {
                return selectedItem.Tag as string;
            }
            else
            {
                if (ifShowError) this.tvRule.ShowMessage("没有进行选择", "提示");
                return null;
            }
        }
    }
}
