/*
 * Finds history questions that satisfy a stored robot rule found by the condition's key, requiring
 * a hit on its question patterns and rejecting hits on its except patterns. Prepare resolves up to
 * two rules, one for an explicit account or else the seller's public and private rules, and builds
 * their pattern lists. TryMatch collects one RuleMatchResult per matching rule into a List<object>
 * kept as match data, which SortList and DescribeData read back. The nested QuestionGraphCache
 * holds parsed question graphs and is also used by RulePatternSearcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Robot.Rule;
using EaseTalk.Robot.Rule.Finder;
using EaseTalk.Robot.Rule.Testor;
using EaseTalk.Robot.Synonym;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Robot.Rule.Parser;

namespace EaseTalk.HistoryChatRecord.HistoryRecordViewer
{
    /// <summary>
    /// 类别搜索中采用的方法，通过规则搜索
    /// </summary>
    class RuleSearcher : Searcher
    {


        /// <summary>
        /// 指定的规则 如果规则为null，则为public紧急规则
        /// </summary>
        private RobotRuleEntity _ent;
        /// <summary>
        /// Question patterns and except patterns of _ent; both stay null when no rule was found.
        /// </summary>
        private List<PatternSymbolGraph> _rplist;
        private List<PatternSymbolGraph> _explist;

        /// <summary>
        /// 针对多数据库搜索，第二个规则
        /// </summary>
        private RobotRuleEntity _ent2;
        /// <summary>
        /// The same lists for _ent2, filled only when both the public and the private rule exist.
        /// </summary>
        private List<PatternSymbolGraph> _rplist2;
        private List<PatternSymbolGraph> _explist2;


        /// <summary>
        /// ent对应的account
        /// </summary>
        private string _dbAccount;
        /// <summary>
        /// Account of _ent2; TryMatch consults the second rule only when this is non-empty.
        /// </summary>
        private string _dbAccount2;

        public RuleSearcher(KeySearchCondition cond, WndHistoryRecordViewer owner) : base(cond, owner)
        {
        }

        protected override void SortList(List<MatchData> list)
        {
            list.Sort((l, r) =>
            {
                List<object> listL = l.OtherData as List<object>;
                List<object> listR = r.OtherData as List<object>;

                // Each item ranks by its best rule score, so scores 0.4 and 0.9 rank the item at
                // 0.9; the larger maximum sorts first.
                double maxR = listR.Max(x => (x as RuleMatchResult).Score);
                double maxL = listL.Max(x => (x as RuleMatchResult).Score);

                return maxR.CompareTo(maxL);
            });
        }

        protected override void Prepare()
        {
            if (!string.IsNullOrEmpty(_cond.DbAccount))
            {
                // With an explicit account only that account's rule is used and _ent2 stays null.
                _ent = RobotRuleEntityEx.GetRuleByKeyAndDbAccount(_cond.KeyString, _cond.DbAccount);
            }
            else
            {
                _ent = RobotRuleEntityEx.GetRuleByKeyAndDbAccount(_cond.KeyString, AccountHelper.GetPublicDbAccount(_cond.Seller));
                _ent2 = RobotRuleEntityEx.GetRuleByKeyAndDbAccount(_cond.KeyString, AccountHelper.GetPrivateDbAccount(_cond.Seller));
                //如果2更优先，public优先紧急规则
                if (_ent == null)
                {
                    // Without a public rule the private one moves into the first slot, so _ent2 is
                    // set only when both rules exist.
                    _ent = _ent2;
                    _ent2 = null;
                }
            }
            if (_ent != null)
            {
                // Patterns are parsed against the rule's own account, which is also the account
                // later used to parse questions for this rule.
                _rplist = PatternSymbolGraph.ListFromEntityFrame(_ent.GetQuestionPatterns(), _ent.DbAccount);
                _explist = PatternSymbolGraph.ListFromEntityFrame(_ent.GetQuestionExceptPatterns(), _ent.DbAccount);

                _dbAccount = _ent.DbAccount;
            }

            if (_ent2 != null)
            {
                _rplist2 = PatternSymbolGraph.ListFromEntityFrame(_ent2.GetQuestionPatterns(), _ent2.DbAccount);
                _explist2 = PatternSymbolGraph.ListFromEntityFrame(_ent2.GetQuestionExceptPatterns(), _ent2.DbAccount);

                _dbAccount2 = _ent2.DbAccount;
            }
        }

        protected override List<TreeViewItem> DescribeData(MatchData data)
        {
            List<object> listRuleData = data.OtherData as List<object>;

            List<TreeViewItem> items = new List<TreeViewItem>();

            // One tree per matching rule, so a history item can produce up to two roots.
            foreach (RuleMatchResult ruleMatchResult in listRuleData)
            {
                items.Add(_Describe(data, ruleMatchResult));
            }

            return items;
        }

        private TreeViewItem _Describe(MatchData data, RuleMatchResult ruleMatchResult)
        {
            TreeViewItem tviRoot = new TreeViewItem();
            tviRoot.Margin = new Thickness(0, 10, 0, 10);

            tviRoot.Header = MakeQuestionInlineResult(ruleMatchResult.Score, data.Contexts);
            //匹配信息
            TreeViewItem tviMathInfo = new TreeViewItem();
            tviMathInfo.Header = "匹配信息";
            _AddMatchInfoLines(tviMathInfo, ruleMatchResult.MatchInfo);
            tviRoot.Items.Add(tviMathInfo);

            TreeViewItem tviRaw = new TreeViewItem();
            tviRaw.Header = "原问题字符串";
            tviRaw.Tag = data.Sentence;
            // The "." child exists only so the item can be expanded and raise the event.
            tviRaw.Expanded += OnTvItemRawQuestionExpanded;
            TreeViewItem tviRaw2 = new TreeViewItem();
            tviRaw2.Header = ".";
            tviRaw.Items.Add(tviRaw2);
            tviRoot.Items.Add(tviRaw);

            return tviRoot;
        }

        /// <summary>
        /// 问题的分值详细信息
        /// </summary>
        private void _AddMatchInfoLines(TreeViewItem tvi, List<PatternMatchResult> matchLines)
        {
            foreach (PatternMatchResult matchLine in matchLines)
            {
                TreeViewItem tvi2 = new TreeViewItem();
                tvi2.Header = string.Format("分值:{0} 模式:{1}", matchLine.ScoreInt, matchLine.Pattern);

                _AddPatternMatchSingleLines(tvi2, matchLine.Matches);

                tvi.Items.Add(tvi2);
            }
        }

        void OnTvItemRawQuestionExpanded(object sender, System.Windows.RoutedEventArgs e)
        {
            TreeViewItem tvi = sender as TreeViewItem;
            if (tvi != null)
            {
                // Unhooking makes the handler run once per item; clearing removes the placeholder
                // before the message box.
                tvi.Expanded -= OnTvItemRawQuestionExpanded;
                tvi.Items.Clear();

                MsgBox.Show("加载会话中相关的原始消息！");
            }
        }

        private void _AddPatternMatchSingleLines(TreeViewItem tvi, List<PatternMatchSingleResult> patternMatchSingleResults)
        {
            foreach (PatternMatchSingleResult result in patternMatchSingleResults)
            {
                // A single score of 0.456 is shown as 45 after scaling by 100 and rounding down.
                int score = (int)Math.Floor(result.Score * 100f);

                TreeViewItem tvi2 = new TreeViewItem();

                TextBlock txt = new TextBlock();
                txt.Text = string.Format("分值:{0} 描述:{1}", score, result.Result.MatchDesc);
                txt.TextWrapping = System.Windows.TextWrapping.Wrap;
                tvi2.Header = txt;

                tvi.Items.Add(tvi2);
            }
        }

        private object MakeQuestionInlineResult(double score, List<HistorySentenceContext> ctxs)
        {
            TextBlock txt = new TextBlock();
            // Requires at least one context; the first context's sentence is the one displayed as
            // best match.
            txt.Inlines.Add(string.Format("分值:{0} 最匹配的消息:{1}", (int)Math.Floor(score * 100), ctxs[0].Sentence));

            txt.Inlines.Add(base.NewHyperLink(ctxs));

            return txt;
        }

        protected override bool TryMatch(string question, out object result)
        {
            List<object> list = new List<object>();
            // result is the out target of both calls and is finally replaced by the list, so
            // callers receive a List<object>, empty when no rule matched.
            bool bln = _TryMatch(question, _dbAccount, _rplist, _explist, out result);
            if (bln)
                list.Add(result);

            if (!string.IsNullOrEmpty(_dbAccount2))
            {
                bool bln2 = _TryMatch(question, _dbAccount2, _rplist2, _explist2, out result);
                if (bln2)
                    list.Add(result);

                // The item counts as matched when either rule matched.
                bln |= bln2;
            }

            result = list;

            return bln;
        }

        private bool _TryMatch(string question, string dbAccount, List<PatternSymbolGraph> rplist, List<PatternSymbolGraph> explist, out object result)
        {
            result = null;

            SymbolGraph graph = RuleSearcher.QuestionGraphCache.GetGraph(question, dbAccount);

            //精确检索
            List<PatternMatchSingleResult> matchResults = RobotRuleExactFinder.GetMatchScores(graph, question, rplist);
            // Without a positive pattern hit the rule fails and the except patterns are not
            // evaluated.
            if (matchResults == null || matchResults.Count == 0)
                return false;

            //排除项
            List<PatternMatchSingleResult> exceptResults = RobotRuleExactFinder.GetMatchScores(graph, question, explist);
            // Any hit among the except patterns rejects the rule even when the question patterns
            // scored.
            if (exceptResults != null && exceptResults.Count > 0)
                return false;

            result = new RuleMatchResult(matchResults);
            return true;
        }

        /// <summary>
        /// Static cache of parsed question graphs; entries are never removed one by one, and the
        /// whole dictionary is replaced when synonyms change so older parses are dropped.
        /// </summary>
        public class QuestionGraphCache
        {
            /// <summary>
            /// 每次搜索时缓存问题图形结果。
            /// </summary>
            private static Dictionary<string, SymbolGraph> _dict = new Dictionary<string, SymbolGraph>();

            static QuestionGraphCache()
            {
                // The handler is attached once, when the static constructor runs on first use of
                // the class.
                SynonymEntityEx.OnSynonymChanged += (sender, args) =>
                {
                    _dict = new Dictionary<string, SymbolGraph>();
                };
            }

            public static SymbolGraph GetGraph(string question, string dbAccount)
            {
                // The key joins question and account with an underscore, e.g. question "abc" and
                // account "x" give "abc_x".
                string key = question + "_" + dbAccount;
                if (!_dict.ContainsKey(key))
                {
                    // A miss parses the question for that account and stores it, so later lookups
                    // return the same graph instance until the next synonym change.
                    _dict[key] = TextParser.ParseSentenceGraph(question, dbAccount, false);
                }

                return _dict[key];
            }

            public QuestionGraphCache()
            {
            }
        }
    }
}
