/*
 * A WPF user control that shows a tree of robot rules for one seller and database account, and
 * lets a caller read the Tag of the selected item or react to a selection. Init must run before
 * the tree holds data. It builds a RuleTreeViewController from DbAccount and Seller and can pass a
 * callback that adds pattern child items under each rule item. A double-click on a leaf, or the
 * 选择处理 handler, raises EvSelect through OnSelected. A static helper class reads rule catalogs and
 * builds a root-to-catalog path name, trying the alias account first and then the account found by
 * DbAccountByAlias.
 */
using ErenLib.Extensions;
using ErenLib.Wpf.Extensions;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.TreeviewHelper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Rule
{
    /// <summary>
    /// Carries a cancel flag, which starts false, and a catalog id.
    /// </summary>
    public class SelectedEventArgs : EventArgs
    {
        public bool IsCanceled;
        public string SelectedCatalogId;
        public SelectedEventArgs() { IsCanceled = false; }
    }

    public partial class CtlRuleSelector: UserControl
    {
        public event EventHandler EvSelect;

        /// <summary>
        /// 当前的卖家账户名。
        /// </summary>
        public string Seller;
        /// <summary>
        /// DbAccount特有： 当前帐户的数据库调用使用的账户别名。<para />
        /// EaseTalk从2018.10.00开始支持多账户登录，因可能出现的账户等级不同，应用程序中各个主账户的数据库句柄或DbAccessor实例一般也是不一样的：<para />
        /// 1）主管理员账户使用的是用户的真实账户姓名；<para />
        /// 2）非主管理员账户使用区别于真实账户姓名的别名。<para />
        /// 使用别名访问数据库，通常用于采集数据供管理员提炼知识库。<para />
        /// 别名用于--在非主管理员账户的应用程序中--加入到知识库树中的对象的TreeName。因之，从上面的说明可知，EaseTalk使用DbAccount能够区分不同账户自己加入到知识库树中的对象。<para />
        /// 具体操作参照KbHomeViewModel类中相应的属性成员的赋值处理语句。
        /// </summary>
        public string DbAccount;

        /// <summary>
        /// 建构函数
        /// </summary>
        public CtlRuleSelector()
        {
            InitializeComponent();

            // A double-click on a leaf item feeds into the same OnSelected path as 选择处理, so both
            // raise EvSelect.
            tvRule.EvDoubleClickLeafNode += 双击处理;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="seller"></param>
        /// <param name="isShowRulePattern">是否显示匹配规则子节点</param>
        public void Init(string seller, string dbAccount, bool isShowRulePattern = false)
        {
            Seller = seller;
            DbAccount = dbAccount;

            // The branches differ only in the third argument. 装填规则子节点 decorates each rule item
            // with its patterns, and null leaves the tree with plain rule items.
            if (isShowRulePattern)
            {
                tvRule.Init(new RuleTreeViewController(DbAccount, Seller), null, 装填规则子节点);
            }
            else
            {
                tvRule.Init(new RuleTreeViewController(DbAccount, Seller), null, null);
            }
           
        }
        /// <summary>
        /// tvRule calls this with each tree item and its node. Nodes that are not RobotRuleEntity,
        /// such as catalogs, get nothing. The "问题匹配规则" group is always added, even when the rule
        /// has no question patterns. The "例外匹配规则" group is added only when exception patterns
        /// exist.
        /// </summary>
        private void 装填规则子节点(TreeViewItem a, EaseTalkTreeNode b)
        {
            var node = b as RobotRuleEntity;
            if (node == null) return;

            var parentNode1 = a.xAppend("问题匹配规则");

            var ss1 = node.GetQuestionPatterns();
            foreach (var s in ss1)
            {
                var child = parentNode1.xAppend(s);
                // The Tag is the pattern text itself, so the Tag-reading getters return that text
                // when such an item passes their checks.
                child.Tag = s;
                child.FontWeight = FontWeights.ExtraBold;
                child.Foreground = Brushes.LightSalmon;
            }

            var ss2 = node.GetQuestionExceptPatterns();

            TreeViewItem parentNode2 = null;
            if (!ss2.xIsNullOrEmpty())
            {
                parentNode2 = a.xAppend("例外匹配规则");
                foreach (var s in ss2)
                {
                    var child = parentNode2.xAppend(s);
                    child.Tag = s;
                    child.FontWeight = FontWeights.ExtraBold;
                    child.Foreground = Brushes.RoyalBlue;
                }
            }

            // Expanding the rule item also opens its group items, so the patterns show in one
            // step. parentNode2 is captured and stays null when there were no exception patterns.
            a.Expanded += (s, e) =>
            {
                parentNode1.IsExpanded = true;
                if (parentNode2 != null) parentNode2.IsExpanded = true;
            };
        }
        /// <summary>
        /// 返回当前树节点选中的项的Tag，该tag必须是知识条目。
        /// 若tag不是知识条目，或无选中的知识条目，则返回null.
        /// </summary>
        /// <param name="isNotFoundShowError">若是无知识条目，是否显示一个消息提示信息</param>
        public string GetSelectedRuleId(bool isNotFoundShowError)
        {
            // Only a selected TreeViewItem counts. A Tag that is not a string still gives null,
            // and in that case no message is shown.
            var tvi = tvRule.tvMain.SelectedItem as TreeViewItem;
            if (tvi == null || !tvRule.IsLeafNode(tvi))
            {
                if (isNotFoundShowError) tvRule.ShowMessage("未选中任何操作", "提示");
                return null;
            }

            return tvi.Tag as string;
        }

        private void 双击处理(object sender, MouseButtonEventArgs e)
        {
            OnSelected();
        }
        public void OnSelected()
        {
            // Raised with a null sender and null args, so handlers learn nothing from the event
            // itself and must call the getters.
            if (EvSelect != null) EvSelect(null, null);
        }

        private void 选择处理(object sender, System.Windows.RoutedEventArgs e)
        {
            OnSelected();
        }

        public string GetTvRuleSelectedItem(bool isNotFoundShowError)
        {
            var tvi = tvRule.tvMain.SelectedItem as TreeViewItem;
            // This is the opposite filter to GetSelectedRuleId. It accepts only non-leaf items
            // that have a Tag and are not 提示节点 items.
            if (tvi == null || tvi.Tag == null || tvRule.IsLeafNode(tvi) || tvRule.Is提示节点(tvi))
            {
                if (isNotFoundShowError) tvRule.ShowMessage("未选中任何操作", "提示");
                return null;
            }

            return tvi.Tag as string;
        }
    }

    internal static class RobotRuleCatalogEntityEx
    {
        /// <summary>
        /// 读取指定数据库账户的知识条目根目录节点
        /// </summary>
        /// <param name="dbAccount"></param>
        /// <returns></returns>
        public static RobotRuleCatalogEntity ReadCatalog(string dbAccount)
        {
            // A new accessor is built on each call. If Root is not a RobotRuleCatalogEntity, the
            // result is null.
            var tableAccessor = new TreeDbAccessor(typeof(RobotRuleCatalogEntity), typeof(RobotRuleEntity), dbAccount);
            return tableAccessor.Root as RobotRuleCatalogEntity;
        }
        /// <summary>
        /// 从数据库中读取具有指定Id的知识条目目录对象
        /// </summary>
        /// <param name="catalogId">目录的Id</param>
        /// <param name="seller">目录所属的账户</param>
        /// <returns></returns>
        public static RobotRuleCatalogEntity ReadRuleCatalog(string catalogId, string seller = null)
        {
            return DbHelper.ReadEntity<RobotRuleCatalogEntity>(catalogId,seller, true);
        }
        public static bool IsRoot(this RobotRuleCatalogEntity a)
        {
            // A catalog with no parent id is treated as the root, which GetDisplayName shows as
            // "根目录".
            return a.ParentId == null;
        }
        private static string GetDisplayName(this RobotRuleCatalogEntity a)
        {
            return a.IsRoot()? "根目录" : a.Name;
        }
        public static string AssemblyCatalogFullNameByTalker(string id, string seller, int maxLength = -1)
        {
            // A null or empty result from the alias account triggers the fallback. For example, an
            // alias result of "根目录||→A" becomes "别名目录-根目录||→A". If the fallback also finds
            // nothing, the result is just "根目录-", because a null string concatenates as empty.
            var s = AssemblyCatalogFullNameByDbAccount(id, AccountHelper.AliasDbAccountBySeller(seller), maxLength);
            if (!string.IsNullOrEmpty(s))
            {
                s = "别名目录-" + s;
            }
            else
            {
                s = "根目录-" + AssemblyCatalogFullNameByDbAccount(id, AccountHelper.DbAccountByAlias(seller), maxLength);
            }
            return s;
        }
        /// <summary>
        /// 组装具有指定Id的知识条目目录的显示名。显示名为从根到指定目录的目录树路径连接字符串。
        /// </summary>
        /// <param name="id">指定的目录Id</param>
        /// <param name="dbAccount">数据库账户</param>
        /// <param name="maxLength">最大显示字符数</param>
        /// <returns></returns>
        private static string AssemblyCatalogFullNameByDbAccount(string id, string dbAccount, int maxLength = -1)
        {
            
            var helper = new TreeDbAccessor(typeof(RobotRuleCatalogEntity), typeof(RobotRuleEntity), dbAccount);

            var catalog = ReadRuleCatalog(id, dbAccount);
            // A missing catalog returns null, which the caller treats as "not found" and falls
            // back.
            if (catalog == null) return null;
            var result = helper.ReadAncestorList(catalog, false,false);

            var s = "";
            if (result != null)
            {
                foreach (var con in result)
                {
                    var c = con as RobotRuleCatalogEntity;
                    // Each ancestor's name is followed by the "||→" separator. Entries that are
                    // not catalogs are skipped, and the target catalog's own name is appended last
                    // without a separator.
                    if (c != null) s += c.GetDisplayName() + "||\u2192";
                }
            }

            s += catalog.GetDisplayName();

            // Truncation keeps the last maxLength characters and prepends "...", so the result is
            // maxLength + 3 long. For example, a 20-character path with maxLength 8 becomes "..."
            // plus its final 8 characters, 11 in total. A maxLength of zero or below, including
            // the default -1, disables truncation.
            if (maxLength > 0 && s.Length > maxLength)
            {
                s = "..." + s.Substring(s.Length - maxLength);
            }

            return s;
        }
    }
}
