/*
 * Shows the rule tree for one seller and database account and lets the user copy, cut, edit,
 * delete and share rules from its menus. Init stores both values and loads the tree, passing it
 * the edit authorization check as a delegate. Every menu handler, and a double click on a leaf,
 * repeats that check against the current seller before calling tvRule. After a delete, a removed
 * rule is also dropped from CiteTableManagerV2.
 */
using static EaseTalk.Common.QnHelper;
using EaseTalk.Common.TreeviewHelper;
using EaseTalk.Robot.Rule.QaCiteTableV2;
using EaseTalkClientServerShare.Entity;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EaseTalk.RobotV2
{
    /// <summary>
    /// CtlRuleViewerV2.xaml 的交互逻辑
    /// </summary>
    public partial class CtlRuleViewerV2 : UserControl
    {
        private string _seller;
        private string _dbAccount;

        public CtlRuleViewerV2()
        {
            InitializeComponent();
        }
        public void Init(string seller, string dbAccount, bool isShowRulePattern = false)
        {
            this._seller = seller;
            this._dbAccount = dbAccount;
            this.LoadRules();
        }
        /// <summary>
        /// 加载规则
        /// </summary>
        private void LoadRules()
        {
            // The lambda reads _seller each time the tree invokes it, not once when the tree is
            // set up.
            this.tvRule.Init(new RuleTreeViewControllerV2(this._dbAccount, this._seller), null, null, false, false, null, null,
                () => Auth.CheckAuthorizeRuleEdit(_seller));
        }
        private bool AuthRuleEditMenu()
        {
            return Auth.CheckAuthorizeRuleEdit(_seller);
        }
        private void CopyMenu_Click(object sender, RoutedEventArgs e)
        {
            if (AuthRuleEditMenu())
            {
                this.tvRule.CopyRuleAsync(null);//规则拷贝接口异步了
            }
        }
        private void CutMenu_Click(object sender, RoutedEventArgs e)
        {
            if (AuthRuleEditMenu())
            {
                this.tvRule.Cut();
            }
        }
        private void EditMenu_Click(object sender, RoutedEventArgs e)
        {
            if (AuthRuleEditMenu())
            {
                this.tvRule.EditAsync(null);
            }
        }

        private void DeleteMenu_Click(object sender, RoutedEventArgs e)
        {
            if (Auth.CheckAuthorizeRuleEdit(_seller))
            {
                // A null result, or a node that is not a RobotRuleEntityV2, skips the cache
                // update, so only deleted rules are removed from the cite table.
                var node = this.tvRule.Delete();

                //删除之后，同步内存，清除对应缓存
                if (node != null)
                {
                    var rule = node as RobotRuleEntityV2;
                    if (rule != null)
                    {
                        CiteTableManagerV2.RemoveRule(rule);
                    }
                }
            }
        }

        private void ShareMenu_Click(object sender, RoutedEventArgs e)
        {
            if (AuthRuleEditMenu())
            {
                this.tvRule.Sharewithrules(null);
            }
        }

        private void tvRule_EvDoubleClickLeafNode(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking a leaf opens the same edit as the Edit menu, under the same
            // permission check.
            if (AuthRuleEditMenu())
            {
                this.tvRule.EditAsync(null);
            }
        }
    }
}
