/*
 * Drives the Look tab of the history viewer: it groups chat dialogs by buyer, shows the groups 20
 * per page in a tree view, and writes the selected group's dialogs into a rich text box. Results
 * arrive in two ways. SetLook builds groups from sentence contexts handed in by another search and
 * keeps those contexts so their matched lines can be highlighted. Look_Click instead runs a
 * background query built from the tab's seller, guest and date fields. After that, the pager's
 * page-change event and the tree's selection event drive every redraw, both reading the shared
 * _result and _contexts fields that Clear resets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Wpf.Controls;
using ErenLib.Wpf.Extensions;


namespace EaseTalk.HistoryChatRecord.HistoryRecordViewer
{
    internal class LookTabHelper : TabHelper
    {
        public LookTabHelper(WndHistoryRecordViewer wnd) : base(wnd)
        {
            _wnd.lpager.Reset();
            _wnd.lpager.EvPageNumberChanged += OnPageNoChanged;
            // Removing the selection handler before adding it keeps it from being attached twice.
            _wnd.ltv.SelectedItemChanged -= Ltv_SelectedItemChanged;
            _wnd.ltv.SelectedItemChanged += Ltv_SelectedItemChanged;
        }


        //===============================================================================================
        /// LookTab控件

        private List<HistorySentenceContext> _contexts;
        private List<SearchResult> _result;
        private const int RecPerPage = 20;


        /// <summary>
        /// Clear wipes _contexts, so the new contexts must be stored after it; selecting the Look
        /// tab first brings the results into view.
        /// </summary>
        public void SetLook(List<HistorySentenceContext> contexts)
        {
            Clear();
            _wnd.tabControl.SelectedItem = _wnd.tabiLook;
            _contexts = contexts;
            _result = MakeSearchResult(contexts);
            ShowResult();
        }

        /// <summary>
        /// Groups contexts by the buyer of their dialog; each context adds its dialog to that
        /// buyer's list under the dialog's seller.
        /// </summary>
        private List<SearchResult> MakeSearchResult(List<HistorySentenceContext> contexts)
        {
            Dictionary<string, SearchResult> results = new Dictionary<string, SearchResult>();
            foreach (var context in contexts)
            {
                string buyer = context.ContextDialog.BuyerName;
                if (results.ContainsKey(buyer))
                {
                    results[buyer].AddContext(context.ContextDialog);
                }
                else
                {
                    results[buyer] = new SearchResult(context.ContextDialog);
                }
            }
            return results.Values.ToList();
        }

        public override void InitAction()
        {
            InitComboSeller(_wnd.lcomboSellers);
            _wnd.ltboxGuest.Text = "";
            // The start date is set to a fixed early day and the end to today, so a fresh query
            // spans the whole record range.
            _wnd.ldateFrom.SelectedDate = new DateTime(2000, 1, 1);
            _wnd.ldateTo.SelectedDate = DateTime.Now;
            Clear();
        }

        /// <summary>
        /// The button stays disabled until results are shown, which blocks a second search while
        /// one is running.
        /// </summary>
        public async void Look_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            btn.IsEnabled = false;
            // Clear also drops _contexts, so results from this path get no red line highlighting.
            Clear();
            var cond = GetSearchConditionByCurrentUiState();
            // The query runs as a long-running task so the UI thread stays free; the code after
            // await resumes on the UI thread, where the tree and pager may be touched.
            var result = await Task.Factory.StartNew(() => PerformSearch(cond), TaskCreationOptions.LongRunning);
            _result = result;
            ShowResult();
            btn.IsEnabled = true;
        }



        /// <summary>
        /// A buyer node's Tag is a SearchResult and a seller child node's Tag is a
        /// List&lt;Dialog&gt;. Both paths write into a freshly emptied box, and a blank paragraph
        /// is added after the records.
        /// </summary>
        private void Ltv_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var item = _wnd.ltv.SelectedItem as TreeViewItem;
            if (item == null || item.Tag == null)
            {
                _wnd.ltboxChatRecord.SetText("");
            }
            else
            {
                _wnd.ltboxChatRecord.SetText("");
                var searchResult = item.Tag as SearchResult;
                if (searchResult == null)
                {
                    var talkRecord = item.Tag as List<Dialog>;
                    Util.Assert(talkRecord != null);
                    ShowTalkRecord(talkRecord);
                }
                else
                {
                    ShowTalkRecords(searchResult);
                }
                
                _wnd.ltboxChatRecord.Document.Blocks.Add(new Paragraph());   //空行
            }
            
        }

        /// <summary>
        /// Writes one titled section for each seller the buyer talked to.
        /// </summary>
        private void ShowTalkRecords(SearchResult result)
        {
            foreach (var xib in result.SellerTalkDict)
            {
                ShowTalkRecord(xib.Key, xib.Value);
            }
        }

        /// <summary>
        /// talkRecord[0] supplies the buyer name for the title, so the list must not be empty;
        /// SearchResult creates a seller list only when it is adding a dialog to it.
        /// </summary>
        private void ShowTalkRecord(string seller, List<Dialog> talkRecord)
        {
            Section kuai = new Section();
            kuai.Blocks.Add(GetTitlePara(seller, talkRecord[0].BuyerName));

            foreach (var ling in talkRecord)
            {
                List<Paragraph> paras = GetParas(ling);
                kuai.Blocks.AddRange(paras);
            }

            _wnd.ltboxChatRecord.Document.Blocks.Add(kuai);
        }

        private List<Paragraph> GetParas(Dialog ling)
        {
            List<Paragraph> paras = new List<Paragraph>();
            foreach (var yig in ling.Statements)
            {
                paras.Add(GetPara(yig, ling));
            }
            return paras;
        }

        private Paragraph GetPara(Statement yig, Dialog ling)
        {
            Paragraph para = new Paragraph();
            bool isSeller = yig.Speaker == ling.SellerName;
            para.xAppendText(yig.Speaker, isSeller ? Brushes.Green : Brushes.Blue);
            para.xAppendText($" {yig.Time.xToString()}", Brushes.Gray);
            para.xAppendLineBreak();
            HashSet<int> context = GetContextLineInedx(yig, ling);
            if (context.xIsNullOrEmpty()) {
                para.xAppendText(yig.Message, Brushes.Black);
            } else {
                for (int i = 0; i < yig.MessageLines.Count; ++i) {
                    if (context.Contains(i)) {
                        para.xAppendBoldText(yig.MessageLines[i], Brushes.Red);
                    } else {
                        para.xAppendText(yig.MessageLines[i], Brushes.Black);
                    }
                    para.xAppendLineBreak();
                }
            }
            return para;
        }

        /// <summary>
        /// Returns null when no contexts are stored, as after the Clear in Look_Click. Otherwise it
        /// collects the sentence indexes of every stored context that points at this dialog and
        /// statement.
        /// </summary>
        private HashSet<int> GetContextLineInedx(Statement yig, Dialog ling)
        {
            if (_contexts.xIsNullOrEmpty()) return null;
            HashSet<int> indexs = new HashSet<int>();
            foreach (var item in _contexts) {
                if (item.ContextDialog == ling && item.ContextStatement == yig) {
                    indexs.Add(item.IndexOfSentence);
                }
            }
            return indexs;
        }

        private Paragraph GetTitlePara(string seller, string buyer)
        {
            Paragraph para = new Paragraph();
            para.xAppendText("---客服:", Brushes.Gray);
            para.xAppendBoldText(seller, Brushes.Green);
            para.xAppendText(" 与 买家:", Brushes.Gray);
            para.xAppendBoldText(buyer, Brushes.Blue);
            para.xAppendText(" 的聊天记录---", Brushes.Gray);
            return para;
        }

        /// <summary>
        /// Wraps the text in a Bold run, and keeps the inherited color when none is given.
        /// </summary>
        private Bold GetBold(string str, Brush foregroundColor = null)
        {
            Bold bold = new Bold(new Run(str));
            if (foregroundColor != null) bold.Foreground = foregroundColor;
            return bold;
        }

        /// <summary>
        /// A seller child node holds only dialogs, so the seller name comes from the first one; the
        /// list must not be empty.
        /// </summary>
        private void ShowTalkRecord(List<Dialog> talkRecord)
        {
            ShowTalkRecord(talkRecord[0].SellerName, talkRecord);
        }

        private void OnPageNoChanged(object sender, PageChangedEventArgs e)
        {
            ShowPage(e.NewPageNo);
        }

        /// <summary>
        /// Resets the pager to the new result count, then draws page 1.
        /// </summary>
        private void ShowResult()
        {
            _wnd.lpager.Init(_result.Count, RecPerPage, true);
            ShowPage(1);
        }


        private void Clear()
        {
            _contexts = null;
            _result = null;
            _wnd.ltv.Items.Clear();
            _wnd.llblTip.Visibility = Visibility.Collapsed;
            _wnd.llblTip.Content = "";
        }

        /// <summary>
        /// Pages are 1-based: page 3 starts at index (3-1)*20 = 40 and shows items 40 to 59, or
        /// fewer on the last page. Selecting the first node fires the selection handler, so the
        /// first buyer's records appear without a click.
        /// </summary>
        private void ShowPage(int pageno)
        {
            _wnd.ltv.Items.Clear();
            if (_result == null || _result.Count == 0) return;
            var start = (pageno - 1) * RecPerPage;
            var items = _result.Skip(start).Take(RecPerPage);
            foreach (var item in items)
            {
                _wnd.ltv.Items.Add(CreateTreeViewItem(item));
            }
            if (_wnd.ltv.Items?.Count > 0) {
                var item = _wnd.ltv.Items[0] as TreeViewItem;
                item.IsSelected = true;
            }
        }

        /// <summary>
        /// 每个 account 创建一个 TreeViewItem.
        /// 同一个 account 在不同 seller 处有多次交谈，为每个 seller 创建一个 TreeChildItem. 
        /// </summary>
        private TreeViewItem CreateTreeViewItem(SearchResult x)
        {
            TreeViewItem item = new TreeViewItem();
            item.Tag = x;
            item.Header = x.BuyerName;
            Util.Assert(x.SellerTalkDict.Count > 0);
            // A buyer with a single seller gets no child nodes; selecting the buyer node shows
            // that seller's records directly.
            if (x.SellerTalkDict.Count > 1)
            {
                foreach(var y in x.SellerTalkDict) {
                    item.Items.Add(CreateTreeChildItem(y.Key, y.Value));
                }
            }
            return item;
        }

        private TreeViewItem CreateTreeChildItem(string seller, List<Dialog> talkRecord)
        {
            TreeViewItem item = new TreeViewItem();
            item.Header = seller;
            item.Tag = talkRecord;
            return item;
        }

        private List<SearchResult> PerformSearch(LookSearchCondition cond)
        {
            // The filter below treats the end date as inclusive: a dialog counts if it starts
            // before midnight at the end of the end day and finishes on or after the start date.
            // Dialogs that only partly overlap the range are therefore kept. Null entries are
            // dropped.
            List<Dialog> result = ChatRecordManager.GetDialogs(cond.SellerName, cond.BuyerName);
            // Only the dialogs that reach into the chosen dates are shown.
            result = result?.FindAll(d => d != null && (cond.StartDate == null || d.EndTime >= cond.StartDate) && (cond.EndDate == null || d.StartTime < cond.EndDate.Value.AddDays(1)));
            return AccountSearchTalkRecords(result);
        }


        /// <summary>
        /// Groups dialogs by buyer name and then by seller. An empty list yields an empty result,
        /// so ShowResult can read Count.
        /// </summary>
        private List<SearchResult> AccountSearchTalkRecords(List<Dialog> talkRecords)
        {
            if (talkRecords.xIsNullOrEmpty()) return new List<SearchResult>();

            Dictionary<string, SearchResult> results = new Dictionary<string, SearchResult>();
            foreach (var item in talkRecords)
            {
                if (results.ContainsKey(item.BuyerName))
                {
                    results[item.BuyerName].AddContext(item);
                }
                else
                {
                    results[item.BuyerName] = new SearchResult(item);
                }
            }
            return results.Values.ToList();
        }

        /// <summary>
        /// Both fields are trimmed; choosing the StrAll entry passes null as the seller.
        /// </summary>
        private LookSearchCondition GetSearchConditionByCurrentUiState()
        {
            string guest = _wnd.ltboxGuest.Text.Trim();
            string seller = _wnd.lcomboSellers.Text.Trim();
            if (seller == StrAll) seller = null;
            var dateTimeBegin = _wnd.ldateFrom.SelectedDate;
            var dateTimeEnd = _wnd.ldateTo.SelectedDate;
            return new LookSearchCondition(guest, seller, dateTimeBegin, dateTimeEnd);
        }

        //===============================================================================================
        //嵌套类型

        private class SearchResult
        {
            public string BuyerName { get; private set; }
            /// <summary>
            /// Maps each seller to this buyer's dialogs with them, in the order they were added. It
            /// is never empty after construction, because the constructor adds the first dialog.
            /// </summary>
            public Dictionary<string, List<Dialog>> SellerTalkDict { get; private set; }

            public SearchResult(Dialog context)
            {
                BuyerName = context.BuyerName;
                SellerTalkDict = new Dictionary<string, List<Dialog>>();
                AddContext(context);
            }

            public void AddContext(Dialog context)
            {
                // Every dialog added must belong to this result's buyer; the grouping callers key
                // their dictionary by that same name.
                Util.Assert(this.BuyerName == context.BuyerName);
                string seller = context.SellerName;
                if (!SellerTalkDict.ContainsKey(seller))
                {
                    SellerTalkDict[seller] = new List<Dialog>();
                }
                SellerTalkDict[seller].Add(context);
            }
        }
    }
}
