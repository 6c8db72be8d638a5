/*
 * Shows goods knowledge entries in pages sized to the list's height and reports the selected entry
 * to listeners. A new result list is stored and its page count computed. A single page hides the
 * pager and renders page 1 directly; more pages go to the pager, whose page-number event renders
 * the chosen page. Each rendered page builds one CtlOneKnowledge per entry with the desk from
 * SetDesk, so SetDesk should come before results arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ErenLib;
using ErenLib.Wpf.Controls;
using ErenLib.Wpf.Extensions;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
    /// <summary>
    /// CtlKnowledgeSearchResult.xaml 的交互逻辑
    /// </summary>
    public partial class CtlKnowledgeSearchResult : UserControl
    {
        public event EventHandler<KnowledgeSelectedEventArgs> EvKnowledgeSelected;
        private ChatDesk _desk;
        private List<GoodsKnowledgeEntity> _klist;
        
        /// <summary>
        /// -1 means not yet computed; the getter then derives the value from the list's height.
        /// </summary>
        private int _knowledgePerPage = -1;
        public int KnowledgePerPage
        {
            get
            {
                // The setter stores a clamped value of at least 3 before re-rendering, so the
                // getter read inside GqsNewSearchResult sees a positive value and does not
                // recompute again.
                if (_knowledgePerPage <= 0)
                {
                    BfChangeKnowledgePerPage();
                }
                return _knowledgePerPage;
            }
            set
            {
                if (value != _knowledgePerPage)
                {
                    _knowledgePerPage = value;
                    // Clamped to 3..20; a list with 0 height gives 0, which becomes 3.
                    if (_knowledgePerPage < 3) _knowledgePerPage = 3;
                    if (_knowledgePerPage > 20) _knowledgePerPage = 20;
                    // Re-renders the stored results with the new page size, starting again at page
                    // 1.
                    GqsNewSearchResult(_klist);
                }
            }
        }

        public CtlKnowledgeSearchResult()
        {
            InitializeComponent();
            
            lstBody.xSetItemStrech();

            pager.EvPageNumberChanged += (a, b) =>
            {
                ShowPage(b.NewPageNo);
            };
        }

        public void SetDesk(ChatDesk desk)
        {
            _desk = desk;
        }

        public void GqsNewSearchResult(List<GoodsKnowledgeEntity> klist)
        {
            klist = klist ?? new List<GoodsKnowledgeEntity>();
            _klist = klist;
            // For example, 45 entries at 20 per page gives 2.25, rounded up to 3 pages; 0 entries
            // gives 0 pages, so the pager hides and an empty page 1 shows.
            int pageCount = (int)Math.Ceiling(klist.Count * 1.0 / KnowledgePerPage);
            if (pageCount < 2)
            {
                pager.Visibility = Visibility.Collapsed;
                ShowPage(1);
            }
            else
            {
                pager.Visibility = Visibility.Visible;
                pager.Init(pageCount, true, 1);
            }
            tblkCount.Text = string.Format("发现知识{0}条", klist.Count);
        }

        /// <summary>
        /// 指定页码从1开始
        /// </summary>
        /// <param name="page"></param>
        private void ShowPage(int page)
        {
            Util.Assert(page > 0);
         
            // Page 2 at 10 per page skips 10 entries and takes the next 10; a page past the end
            // yields an empty list.
            var list = _klist.Skip((page - 1)*KnowledgePerPage).Take(KnowledgePerPage).ToList();

            var uiList = new List<CtlOneKnowledge>();
            foreach (GoodsKnowledgeEntity k in list)
            {
                var ui = new CtlOneKnowledge(k, _desk);
                ui.HorizontalAlignment = HorizontalAlignment.Stretch;
                uiList.Add(ui);
            }
            lstBody.Items.Clear();
            lstBody.Items.xAddRange(uiList);

            // Selecting index 0 lets listeners hear about the first entry of every newly shown
            // page.
            FnSelectFirstItem();
        }

        private void FnSelectFirstItem()
        {
            if (lstBody.Items.Count > 0) lstBody.SelectedIndex = 0;
        }

        /// <summary>
        /// 根据列表实际高度重置单页知识数量
        /// </summary>
        private void BfChangeKnowledgePerPage()
        {
            var simSize = 25;
            // Assumes rows about 25 units tall; a height of 300 gives 12 per page.
            KnowledgePerPage = (int)Math.Round(lstBody.ActualHeight / simSize);
        }

        private void lstBody_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            BfChangeKnowledgePerPage();
        }

        private void lstBody_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var ctl = lstBody.SelectedItem as CtlOneKnowledge;
            // The sender is the selected control, and SelectedEntity is null when nothing is
            // selected.
            if (EvKnowledgeSelected != null) EvKnowledgeSelected(ctl,
                new KnowledgeSelectedEventArgs { SelectedEntity = ctl != null ? ctl.Entity : null });
        }
    }


    public class KnowledgeSelectedEventArgs : EventArgs
    {
        public GoodsKnowledgeEntity SelectedEntity;
    }
}
