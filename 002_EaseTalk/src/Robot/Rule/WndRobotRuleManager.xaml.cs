using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.TreeviewHelper;
using EaseTalk.Common.Windows;
using EaseTalk.Robot.Rule.Testor;
using EaseTalk.Robot.Synonym;
using EaseTalkClientServerShare.Entity;
using ErenLib.Extensions;

namespace EaseTalk.Robot.Rule
{
    /// <summary>
    /// The manager of the V1 (pattern) robot rules of a shop: the rule tree with each rule's
    /// question and except patterns, and the synonym tree the patterns use. From here rules are
    /// made, edited, deleted and tested (against a typed question, or against the stored chat
    /// history), and synonyms made and edited. One window per shop.
    /// </summary>
    public partial class WndRobotRuleManager : EtWindow
    {
        public WndRobotRuleManager(string seller) : base()
        {
            InitializeComponent();
            Seller = seller;
        }

        /// <summary>
        /// Shows the manager of the seller's shop; an open one is brought forward.
        /// </summary>
        public static WndRobotRuleManager MyShow(string seller, Window owner)
        {
            return ShowSameShopOneInstance<WndRobotRuleManager>(seller, () => new WndRobotRuleManager(seller), owner);
        }

        /// <summary>
        /// Reloads the rule tree of every open manager working on the account.
        /// </summary>
        public static void UpdateRules(string account)
        {
            var dbAccount = AccountHelper.GetDbAccount(account);
            foreach (var wnd in Application.Current.Windows.OfType<WndRobotRuleManager>())
            {
                if (AccountHelper.GetDbAccount(wnd.Seller) == dbAccount) wnd.UpdateUI();
            }
        }

        private string DbAccount => AccountHelper.GetDbAccount(Seller);

        private void EtWindow_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateUI();
            ctlSynonym.Init(Seller, DbAccount);
        }

        private void UpdateUI()
        {
            ctlRule.Init(Seller, DbAccount, true);
        }

        private CtlTreeView RuleTree => ctlRule.tvRule;

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            RuleTree.NewRule(null, null);
        }

        private void btnNewCatalog_Click(object sender, RoutedEventArgs e)
        {
            RuleTree.NewCatalog(null, null);
        }

        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            RuleTree.EditAsync(null);
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (QnHelper.Auth.DelRule(Seller))
            {
                RuleTree.Delete();
            }
        }

        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            btnDelete_Click(sender, e);
        }

        /// <summary>
        /// Which rules a typed question hits.
        /// </summary>
        private void btnTest_Click(object sender, RoutedEventArgs e)
        {
            WndRuleTestor.MyShowDialog(Seller, this);
        }

        /// <summary>
        /// Which stored chat questions the selected rule hits.
        /// </summary>
        private void btnTestOnHistory_Click(object sender, RoutedEventArgs e)
        {
            var ruleId = ctlRule.GetSelectedRuleId(true);
            if (ruleId == null) return;
            var rule = DbHelper.FindFirstById<RobotRuleEntity>(ruleId, DbAccount);
            if (rule == null) return;
            var data = OneRuleHistoryRecordHelper.GetMatchedContent(rule, out int found);
            WndOneRuleHistoryRecordTestor.MyShow(data, rule, found, Seller, this);
        }

        /// <summary>
        /// Makes a new synonym with the given content, in the synonym tab of this manager.
        /// </summary>
        public void CreateSynonym(string content)
        {
            tabSynonym.IsSelected = true;
            Activate();
            var acc = new SynonymDbAccessor(DbAccount);
            WndSynonymEditor.CreateNew(acc.Root.EntityId, DbAccount, Seller, this, content, x =>
            {
                if (x != null)
                {
                    acc.HandleNodeAppendAddRm(x, acc.Root.EntityId);
                    ctlSynonym.Init(Seller, DbAccount);
                }
            });
        }

        /// <summary>
        /// Edits the synonym, in the synonym tab of this manager.
        /// </summary>
        public void EditSynonym(SynonymEntity synonym)
        {
            tabSynonym.IsSelected = true;
            ctlSynonym.SetSearchText(synonym.Meaning);
            Activate();
            WndSynonymEditor.Edit(synonym, this, DbAccount, Seller, a =>
            {
                if (a != null)
                {
                    new SynonymDbAccessor(DbAccount).SaveEntitiesToSql(a);
                    ctlSynonym.Init(Seller, DbAccount);
                }
            });
        }
    }
}
