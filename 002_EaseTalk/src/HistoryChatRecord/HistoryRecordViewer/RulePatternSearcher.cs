/*
 * Searches history questions against the semantic rule patterns stored under the condition's key,
 * for the seller's public and private accounts, and shows each hit as a tree. Prepare loads at
 * most one pattern graph per account and decides which list TryMatch uses. TryMatch runs exact
 * matching on the cached parse of each question and stores a RuleMatchResult as the match data.
 * SortList orders hits by that result's score, and DescribeData renders its nested score
 * breakdown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Robot.Rule.Finder;
using EaseTalk.Robot.Rule.Parser;
using EaseTalk.Robot.Rule.Testor;

namespace EaseTalk.HistoryChatRecord.HistoryRecordViewer
{
    /// <summary>
    /// 自动模式搜索，根据现有的规则搜索
    /// </summary>
    class RulePatternSearcher : Searcher
    {
        /// <summary>
        /// 公共的规则集
        /// </summary>
        private List<PatternSymbolGraph> _publist;
        /// <summary>
        /// 私有的规则集
        /// </summary>
        private List<PatternSymbolGraph> _prvlist;
        /// <summary>
        /// 数据库特有的规则集
        /// </summary>
        private List<PatternSymbolGraph> _dbalist;

        /// <summary>
        /// public db 的account
        /// </summary>
        private string _pubDbAccount;
        /// <summary>
        /// private db的account
        /// </summary>
        private string _prvDbAccount;
        /// <summary>
        /// 指定的account
        /// </summary>
        private string _dbAccount;

        /// <summary>
        /// 是否存在语义规则
        /// </summary>
        private bool _hasRulePattern;

        /// <summary>
        /// 是否存在数据库
        /// </summary>
        private bool _hasDbAccount;

        /// <summary>
        /// The lists start empty so Prepare and TryMatch can test Count without null checks;
        /// _hasRulePattern starts true and is only made accurate by Prepare.
        /// </summary>
        public RulePatternSearcher(KeySearchCondition cond, WndHistoryRecordViewer owner) : base(cond, owner)
        {
            _publist = new List<PatternSymbolGraph>();
            _prvlist = new List<PatternSymbolGraph>();
            _dbalist = new List<PatternSymbolGraph>();

            _hasRulePattern = true;
            _hasDbAccount = false;
        }

        /// <summary>
        /// Builds a single root per hit: a header with score and best sentence, a match-info
        /// branch, and a lazily expanded raw-question branch.
        /// </summary>
        protected override List<TreeViewItem> DescribeData(MatchData data)
        {
            TreeViewItem tviRoot = new TreeViewItem();
            tviRoot.Margin = new Thickness(0, 10, 0, 10);

            // Relies on OtherData being the RuleMatchResult stored by _TryMatch for this searcher.
            RuleMatchResult ruleMatchResult = data.OtherData as RuleMatchResult;
            tviRoot.Header = MakeQuestionInlineResult(ruleMatchResult.Score, data.Contexts);
            //匹配信息
            TreeViewItem tviMathInfo = new TreeViewItem();
            tviMathInfo.Header = "匹配信息";
            _AddMatchInfoLines(tviMathInfo, ruleMatchResult.MatchInfo);
            tviRoot.Items.Add(tviMathInfo);

            TreeViewItem tviRaw = new TreeViewItem();
            tviRaw.Header = "原问题字符串";
            tviRaw.Tag = data.Sentence;
            tviRaw.Expanded += OnTvItemRawQuestionExpanded;
            // The placeholder child gives the item an expander, so the Expanded event can fire
            // before any real content exists.
            TreeViewItem tviRaw2 = new TreeViewItem();
            tviRaw2.Header = ".";
            tviRaw.Items.Add(tviRaw2);

            tviRoot.Items.Add(tviRaw);

            return new List<TreeViewItem>()
            {
                tviRoot
            };
        }

        /// <summary>
        /// 问题的分值详细信息
        /// </summary>
        private void _AddMatchInfoLines(TreeViewItem tvi, List<PatternMatchResult> matchLines)
        {
            // Two levels: one node per pattern with its integer score, and under each one node per
            // single match from _AddPatternMatchSingleLines.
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
                // Unhooking first makes the handler run once per item, and clearing removes the
                // placeholder child before the message box appears.
                tvi.Expanded -= OnTvItemRawQuestionExpanded;
                tvi.Items.Clear();

                MsgBox.Show("加载会话中相关的原始消息！");
            }
        }

        private void _AddPatternMatchSingleLines(TreeViewItem tvi, List<PatternMatchSingleResult> patternMatchSingleResults)
        {
            foreach (PatternMatchSingleResult result in patternMatchSingleResults)
            {
                // Fractional scores are shown as whole percent, rounded down: 0.876 becomes 87.6
                // and then 87.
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
            // ctxs must hold at least one context; the first one's sentence is shown as the best
            // match, followed by the base class hyperlink built from all contexts.
            txt.Inlines.Add(string.Format("分值:{0} 最匹配的消息:{1}", (int)Math.Floor(score * 100), ctxs[0].Sentence));

            txt.Inlines.Add(base.NewHyperLink(ctxs));

            return txt;
        }

        protected override void Prepare()
        {
            // The seller yields both account names; a non-empty DbAccount in the condition
            // restricts matching to one list.
            _pubDbAccount = AccountHelper.GetPublicDbAccount(_cond.Seller);
            _prvDbAccount = AccountHelper.GetPrivateDbAccount(_cond.Seller);
            _dbAccount = _cond.DbAccount;
            _hasDbAccount = !string.IsNullOrEmpty(_cond.DbAccount);

            // Each account contributes at most one graph loaded from the condition's key; a null
            // result leaves that list empty.
            PatternSymbolGraph graph = PatternSymbolGraph.LoadFromEntityFrame(_cond.KeyString, _pubDbAccount, true);
            if (graph != null)
                _publist.Add(graph);

            graph = PatternSymbolGraph.LoadFromEntityFrame(_cond.KeyString, _prvDbAccount, false);
            if (graph != null)
                _prvlist.Add(graph);

            if (_hasDbAccount)
            {
                // _dbalist aliases an existing list instead of loading again: an account equal to
                // the public one selects _publist, and any other account selects _prvlist.
                _dbalist = _dbAccount == _pubDbAccount ? _publist : _prvlist;
            }

            // When neither account produced a graph, TryMatch rejects every question at once.
            _hasRulePattern = _publist.Count > 0 || _prvlist.Count > 0;

        }

        protected override bool TryMatch(string question, out object otherData)
        {
            otherData = null;

            if (!_hasRulePattern)
                return false;

            if (_hasDbAccount)
            {
                return _dbalist.Count > 0 && _TryMatch(question, _dbAccount, _dbalist, out otherData);
            }
            else
            {
                // Private patterns are tried first; public ones only when the private list is
                // empty or does not match, so a question matching both keeps the private result.
                return (_prvlist.Count > 0 && _TryMatch(question, _prvDbAccount, _prvlist, out otherData))
                    || (_publist.Count > 0 && _TryMatch(question, _pubDbAccount, _publist, out otherData));
            }
        }

        private bool _TryMatch(string question, string dbAccount, List<PatternSymbolGraph> list, out object otherData)
        {
            otherData = null;

            // The parse comes from RuleSearcher's shared cache keyed by question and account, so a
            // question is parsed once per account.
            SymbolGraph graph = RuleSearcher.QuestionGraphCache.GetGraph(question, dbAccount);

            //精确检索
            List<PatternMatchSingleResult> matchResults = RobotRuleExactFinder.GetMatchScores(graph, question, list);
            if (matchResults != null && matchResults.Count > 0)
            {
                otherData = new RuleMatchResult(matchResults);
                return true;
            }

            return false;
        }

        protected override void SortList(List<MatchData> list)
        {
            list.Sort((l, r) =>
            {
                RuleMatchResult resultL = l.OtherData as RuleMatchResult;
                RuleMatchResult resultR = r.OtherData as RuleMatchResult;
                // Comparing right against left sorts by descending score.
                return resultR.Score.CompareTo(resultL.Score);
            });
        }
    }
}
