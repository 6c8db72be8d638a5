/*
 * Runs a key search over stored chat dialogs and shows the matches in the history viewer window,
 * ten per page. The constructor loads the seller and buyer dialogs, keeps those overlapping the
 * date range, resets the pager and calls the subclass Prepare. It then starts Init, which disables
 * the window, runs SearchStrings on a worker task and wires the pager to ShowPage. SearchStrings
 * passes the statements through FindStrings, calls the subclass TryMatch once per distinct text,
 * and groups repeats into one MatchData before the subclass sorts them. Create picks the subclass
 * from the search type.
 */
namespace EaseTalk.HistoryChatRecord.HistoryRecordViewer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using ErenLib.Extensions;

    internal abstract class Searcher
    {
        protected KeySearchCondition _cond;
        protected List<Dialog> _dialogs;
        /// <summary>
        /// Filled by SearchStrings on the worker task; paging reads it only after Init's await, so
        /// it is null until the search finishes.
        /// </summary>
        private List<MatchData> _allMatchData;
        protected const int RecordPerPage = 10;
        private WndHistoryRecordViewer _wnd;

        protected abstract void Prepare();

        protected abstract bool TryMatch(string sentence, out object data);

        protected abstract List<TreeViewItem> DescribeData(MatchData data);

        protected abstract void SortList(List<MatchData> matchData);

        public Searcher(KeySearchCondition cond, WndHistoryRecordViewer wnd)
        {
            this._cond = cond;
            this._wnd = wnd;
            // A null result becomes an empty list below, and null dialogs are dropped. A dialog is
            // kept if it ends on or after StartDate and starts before the day after EndDate, so
            // the whole end day counts: with EndDate 3 March, a dialog starting 3 March 23:00 is
            // kept.
            this._dialogs = ChatRecordManager.GetDialogs(cond.SellerName, cond.BuyerName);
            // Only the dialogs that reach into the chosen dates are searched.
            this._dialogs = this._dialogs?.FindAll(d => d != null && (cond.StartDate == null || d.EndTime >= cond.StartDate) && (cond.EndDate == null || d.StartTime < cond.EndDate.Value.AddDays(1))) ?? new List<Dialog>();
            wnd.apager.Reset();
            // Prepare runs before Init, so subclass state is set before TryMatch is called on the
            // worker task.
            this.Prepare();
            this.Init();
        }

        /// <summary>
        /// The constructor does not wait for this; the window stays disabled behind the busy
        /// indicator until the search completes.
        /// </summary>
        private async void Init()
        {
            this._wnd.IsEnabled = false;
            this._wnd.busyIndicatorA.IsBusy = true;
            await this.TaskSearchStrings();
            // The count is of distinct matched texts, not occurrences, since repeats share one
            // MatchData.
            this._wnd.lblStatus.Content = string.Format("找到{0}句", this._allMatchData.Count);
            this._wnd.apager.EvPageNumberChanged += new EventHandler<ErenLib.Wpf.Controls.PageChangedEventArgs>(this.OnPageNumberChanged);
            this._wnd.apager.Init(this._allMatchData.Count, 10, true, 1);
            this._wnd.busyIndicatorA.IsBusy = false;
            this._wnd.IsEnabled = true;
        }

        private Task TaskSearchStrings()
        {
            return TaskEx.Run(new Action(this.SearchStrings));
        }

        /// <summary>
        /// Pattern types for all three account scopes share RulePatternSearcher, and rule types
        /// share RuleSearcher; any other value throws with a localized message.
        /// </summary>
        public static Searcher Create(KeySearchCondition cond, WndHistoryRecordViewer wnd)
        {
            switch (cond.SearchType)
            {
                case KeySearchTypeEnum.Keyword:
                    return new KeywordSearcher(cond, wnd);

                case KeySearchTypeEnum.PatternAllAccount:
                case KeySearchTypeEnum.PatternPrvAccount:
                case KeySearchTypeEnum.PatternPubAccount:
                    return new RulePatternSearcher(cond, wnd);

                case KeySearchTypeEnum.RuleAllAccount:
                case KeySearchTypeEnum.RulePrvAccount:
                case KeySearchTypeEnum.RulePubAccount:
                    return new RuleSearcher(cond, wnd);
            }
            object[] args = new object[1];

            throw new Exception(EaseTalk.Lang.LangModel.Instance.GetStr(0x143ca, args));
        }

        private void OnPageNumberChanged(object sender, ErenLib.Wpf.Controls.PageChangedEventArgs e)
        {
            this.ShowPage(e.NewPageNo);
        }

        private void ShowPage(int page)
        {
            // Clearing first keeps only the requested page visible; the count passed to the pager
            // is the number of MatchData on the page, not tree items.
            this._wnd.atvAnalysis.Items.Clear();
            int itemCount = this.CreateTreeViewItemsPage(page);
            this._wnd.apager.ShowFinished(itemCount, 10);
        }

        private int CreateTreeViewItemsPage(int pageNo)
        {
            List<MatchData> page = this.GetThePage(pageNo);
            foreach (MatchData data in page)
            {
                foreach (TreeViewItem item in this.DescribeData(data))
                {
                    this._wnd.atvAnalysis.Items.Add(item);
                }
            }
            return page.Count;
        }

        private List<MatchData> GetThePage(int page)
        {
            // Page 3 skips 20 and takes up to 10, giving items 21 to 30; the last page may be
            // shorter.
            int count = (page - 1) * 10;
            return this._allMatchData.Skip<MatchData>(count).Take<MatchData>(10).ToList<MatchData>();
        }

        /// <summary>
        /// The Tag carries every context of one match; OnScLinkClicked hands it to the window's
        /// ImportHistoryContexts, and a link with any other Tag does nothing.
        /// </summary>
        protected Hyperlink NewHyperLink(List<HistorySentenceContext> scs)
        {
            Hyperlink item = new Hyperlink();
            item.Focusable = false;
            object[] args = new object[1];

            item.Inlines.Add(EaseTalk.Lang.LangModel.Instance.GetStr(0x143dc, args));
            item.Tag = scs;
            item.Click += new System.Windows.RoutedEventHandler(this.OnScLinkClicked);
            return item;
        }

        private void OnScLinkClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            Hyperlink hlink = sender as Hyperlink;
            List<HistorySentenceContext> tag = hlink.Tag as List<HistorySentenceContext>;
            if (tag != null)
            {
                this._wnd.ImportHistoryContexts(tag);
            }
        }

        private void FindStrings(Action<int, Statement, Dialog> actionMatchCondition)
        {
            foreach (Dialog dialog in this._dialogs)
            {
                foreach (Statement statement in dialog.Statements)
                {
                    // With OnlySearchQuestion set, only statements whose speaker equals the
                    // dialog's buyer are tested.
                    if (!this._cond.OnlySearchQuestion || (statement.Speaker == dialog.BuyerName))
                    {
                        if (this._cond.SearchBySentence)
                        {
                            for (int i = 0; i < statement.MessageLines.Count; i++)
                            {
                                actionMatchCondition(i, statement, dialog);
                            }
                        }
                        else
                        {
                            // Index -1 tells the callback to test the whole Message instead of one
                            // line.
                            actionMatchCondition(-1, statement, dialog);
                        }
                    }
                }
            }
        }

        private void SearchStrings()
        {
            Dictionary<string, MatchData> dict = new Dictionary<string, MatchData>();
            this.FindStrings(delegate (int sentenceIndex, Statement statement, Dialog dialog) {
                string sentenceText = (sentenceIndex >= 0) ? statement.MessageLines[sentenceIndex] : statement.Message;
                // A text already matched only gains another context, and TryMatch is not repeated
                // for it. Texts that failed TryMatch are not remembered, so they are tried again
                // each time they appear.
                if (dict.ContainsKey(sentenceText))
                {
                    HistorySentenceContext item = new HistorySentenceContext(statement, dialog, sentenceIndex);
                    dict[sentenceText].AddContext(item);
                }
                else
                {
                    object data;
                    if (this.TryMatch(sentenceText, out data))
                    {
                        HistorySentenceContext context2 = new HistorySentenceContext(statement, dialog, sentenceIndex);
                        dict[sentenceText] = new MatchData(sentenceText, context2, data);
                    }
                }
            });
            // Dictionary order is not defined, so SortList alone sets the display order.
            this._allMatchData = dict.Values.ToList<MatchData>();
            this.SortList(this._allMatchData);
        }

        /// <summary>
        /// One distinct text, every place it occurs, and what TryMatch returned for its first
        /// occurrence.
        /// </summary>
        protected class MatchData
        {
            public MatchData(string sentence, HistorySentenceContext context, object otherData)
            {
                this.Sentence = sentence;
                this.Contexts = new List<HistorySentenceContext> { context };
                this.OtherData = otherData;
            }

            public void AddContext(HistorySentenceContext context)
            {
                this.Contexts.Add(context);
            }

            public string Sentence { get; private set; }

            public List<HistorySentenceContext> Contexts { get; private set; }

            public object OtherData { get; private set; }
        }
    }
}
