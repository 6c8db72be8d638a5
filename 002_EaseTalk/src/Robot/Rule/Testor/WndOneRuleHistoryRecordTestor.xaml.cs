/*
 * Shows, in a paged tree view, how one rule scored against a list of historical question results.
 * The constructor stores the results, writes a summary line, subscribes to the pager's page-change
 * event and initialises the pager with the page count. Each page change slices up to ten results
 * and rebuilds the tree. Every result becomes a node headed by its floored percentage score and
 * first context sentence. Under it are a child listing matches grouped by key and a context child
 * that gets a placeholder so it can be expanded. The static MyShow builds the window and passes
 * seller and owner to the instance MyShow.
 */
using System;
using ErenLib.Extensions;
using EaseTalk.Common;
using ErenLib.Wpf.Controls;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Common.Windows;
using EaseTalk.Robot.Rule;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

#pragma warning disable 168
#pragma warning disable 219

namespace EaseTalk.Robot.Rule.Testor
{
    public partial class WndOneRuleHistoryRecordTestor : EtWindow
    {
        /// <summary>
        /// This is the full result list, and GetPageData slices it for each page.
        /// </summary>
        List<HistoryQuestionTestResult> _data;
        RobotRuleEntity _rule;
        /// <summary>
        /// Results per page, used both for the page count in the constructor and for slicing in
        /// GetPageData.
        /// </summary>
        int _pageRecords = 10;
        public WndOneRuleHistoryRecordTestor(List<HistoryQuestionTestResult> a, RobotRuleEntity b, int c, string d)
            : base()
        {
            InitializeComponent();
            Seller = d;
            this._data = a;
            this._rule = b;
            tblkDesc.Text = $"本次共有提问：{ a.xCount()} 个。使用本条规则的问题共 {c} 个。考虑到测试结果可能被其他规则稀释，\r\n以下仅展示规则【{RobotRuleEntityEx.POPO(b)}】的匹配情况。";
            pager.EvPageNumberChanged += Pager_PageNumberChanged;
            // The count rounds up, so 23 results at 10 per page give ceil(2.3) = 3 pages, and an
            // empty list gives 0.
            var pages = (int)Math.Ceiling(a.Count * 1d / _pageRecords);
            pager.Init(pages, true);
        }

        private void Pager_PageNumberChanged(object sender, PageChangedEventArgs e)
        {
            var data = GetPageData(e.NewPageNo);
            ShowPage(data);
        }

        private void ShowPage(List<HistoryQuestionTestResult> data)
        {
            // Clearing first makes each page replace the tree's contents instead of appending to
            // them.
            tview.Items.Clear();
            foreach (var item in data)
            {
                var ti = CreateTreeViewItem(item);
                tview.Items.Add(ti);
            }
        }

        /// <summary>
        /// 实际结构如下：
        /// 「结果数」
        /// -- 得分1, 表达1; 展开历史语境。
        /// -- 命中规则信息
        /// </summary>
        /// <param name="x"></param>
        /// <returns></returns>
        private TreeViewItem CreateTreeViewItem(HistoryQuestionTestResult x)
        {
            var ti = new TreeViewItem();
            // The header reads QuestionContexts[0], so each result is expected to carry at least
            // one context.
            ti.Header = CreateHeader(x.Score, x.QuestionContexts);
            var ti_sub = new TreeViewItem();
            ti_sub.Header = "命中规则";
            AddMatchInfoItems(ti_sub, x.MatchInfo);
            ti.Items.Add(ti_sub);

            var ti_sub2 = new TreeViewItem();
            ti_sub2.Header = "查看语境";
            // The first context sentence is stored in Tag, but the expand handler does not read
            // it.
            ti_sub2.Tag = x.QuestionContexts[0].Sentence;
            ti_sub2.Expanded += ContextItem_Expanded;
            // This empty placeholder child gives the node an expander, so Expanded can fire before
            // any real children exist.
            var ti_sub2sub = new TreeViewItem();
            ti_sub2sub.Header = "";
            ti_sub2.Items.Add(ti_sub2sub);
            ti.Items.Add(ti_sub2);
            return ti;
        }

        private void ContextItem_Expanded(object sender, RoutedEventArgs e)
        {
            var ti2 = sender as TreeViewItem;
            if (ti2 != null)
            {
                // Unsubscribing and clearing limit this to the first expansion: the placeholder is
                // removed and nothing replaces it.
                ti2.Expanded -= ContextItem_Expanded;
                ti2.Items.Clear();
                myShowError("调试弹出：展开历史与当前语境元素", null);
            }
        }

        private void AddMatchInfoItems(TreeViewItem ti, Dictionary<string, List<PatternMatchSingleResult>> list)
        {
            foreach (var modelTestResult in list)
            {
                // A group's score is the highest of its pattern scores, so each group needs at
                // least one result for Max.
                var score = modelTestResult.Value.Max(x => x.Score);
                // Scores are shown as floored percentages, so 0.876 becomes 87.
                var score2 = (int)Math.Floor(score * 100);
                var ti2 = new TreeViewItem();
                ti2.Header = $"得分{score2}, {modelTestResult.Key}";
                AddPatternResultItems(ti2, modelTestResult.Value);
                ti.Items.Add(ti2);
            }
        }

        private void AddPatternResultItems(TreeViewItem ti, List<PatternMatchSingleResult> modelTestResult)
        {
            foreach (var pmr in modelTestResult)
            {
                var score = (int)Math.Floor(pmr.Score * 100);
                var ti2 = new TreeViewItem();
                // A TextBlock header is used so that long match descriptions can wrap.
                var tblk = new TextBlock();
                tblk.Text = $"得分{score}, {pmr.Result.MatchDesc}";
                tblk.TextWrapping = TextWrapping.Wrap;
                ti2.Header = tblk;
                ti.Items.Add(ti2);
            }

        }

        private object CreateHeader(double a, List<HistoryChatRecord.HistorySentenceContext> b)
        {
            var tblk = new TextBlock();
            tblk.Inlines.Add(string.Format("得分{0}, {1}", (int)Math.Floor(a * 100), b[0].Sentence));
            var hl = new Hyperlink();
            hl.Inlines.Add("查看命中的所有语境元素");
            // The full context list travels on the link's Tag, and ContextLink_Click reads it back
            // to report its count.
            hl.Tag = b;
            hl.Click += ContextLink_Click;
            tblk.Inlines.Add(hl);
            return tblk;
        }

        private void ContextLink_Click(object sender, RoutedEventArgs e)
        {
            var hl = sender as Hyperlink;
            if (hl != null)
            {
                var ll = hl.Tag as List<HistoryChatRecord.HistorySentenceContext>;
                myShowError(string.Format("调试弹出命中{0}个语境元素", ll.Count), null);
            }
            else
            {
                myShowError("调试弹出参数不对", null);
            }
        }

        private List<HistoryQuestionTestResult> GetPageData(int currentPage)
        {
            // Page numbers are 1-based, so page 3 skips the first 20 results.
            var skip = (currentPage - 1) * _pageRecords;
            // The take is capped by what remains: 23 results on page 3 give min(10, 3) = 3.
            var takecount = Math.Min(_pageRecords, _data.Count - skip);
            return this._data.Skip(skip).Take(takecount).ToList();
        }

        public static void MyShow(List<HistoryQuestionTestResult> data, RobotRuleEntity rule, int questionCount, string seller, Window owner)
        {
            var canShow = new WndOneRuleHistoryRecordTestor(data, rule, questionCount, seller);
            canShow.MyShow(seller, owner);
        }

        public static void Test()
        {
        }

        private void BtnAnalyze_Click(object sender, RoutedEventArgs e)
        {
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
