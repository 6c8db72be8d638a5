// Stand-in for the maker's ErenLib (not to be had): a pager bar (previous, "page n/m", next).
// Init sets the page count from the number of items and, when asked, turns to a page at once;
// turning a page raises EvPageNumberChanged, and the owner shows that page.
using System;
using System.Windows;
using System.Windows.Controls;

namespace ErenLib.Wpf.Controls
{
    public class PageChangedEventArgs : EventArgs
    {
        public PageChangedEventArgs(int newPageNo)
        {
            NewPageNo = newPageNo;
        }

        public int NewPageNo { get; private set; }
    }

    public partial class CtlPager : UserControl
    {
        readonly Button _btnPrevious = new Button { Content = "上一页", Margin = new Thickness(2), Padding = new Thickness(6, 0, 6, 0) };
        readonly Button _btnNext = new Button { Content = "下一页", Margin = new Thickness(2), Padding = new Thickness(6, 0, 6, 0) };
        readonly TextBlock _tblkPage = new TextBlock { Margin = new Thickness(6, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        int _pageCount;

        public event EventHandler<PageChangedEventArgs> EvPageNumberChanged;

        public CtlPager()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(_btnPrevious);
            panel.Children.Add(_tblkPage);
            panel.Children.Add(_btnNext);
            Content = panel;
            _btnPrevious.Click += (s, e) => GoTo(PageNo - 1);
            _btnNext.Click += (s, e) => GoTo(PageNo + 1);
            Reset();
        }

        int _pageNo;

        /// <summary>The page shown, from 1; 0 when there is none. Setting it turns to that page (when there is one).</summary>
        public int PageNo { get => _pageNo; set => GoTo(value); }

        /// <summary>Back to no pages; the listeners of the former pages are dropped.</summary>
        public void Reset()
        {
            EvPageNumberChanged = null;
            _pageCount = 0;
            _pageNo = 0;
            ShowState();
        }

        /// <summary>Pages for itemCount items of perPage each; with autoTurn page pageNo is turned to at once.</summary>
        public void Init(int itemCount, int perPage, bool autoTurn, int pageNo = 1)
        {
            _pageCount = perPage <= 0 ? 0 : (itemCount + perPage - 1) / perPage;
            _pageNo = 0;
            ShowState();
            if (autoTurn) GoTo(pageNo);
        }

        /// <summary>Called by the owner once a page is shown: itemCount of at most perPage items.</summary>
        public void ShowFinished(int itemCount, int perPage)
        {
            ShowState();
        }

        void GoTo(int pageNo)
        {
            if (pageNo < 1 || pageNo > _pageCount) return;
            _pageNo = pageNo;
            ShowState();
            EvPageNumberChanged?.Invoke(this, new PageChangedEventArgs(pageNo));
        }

        void ShowState()
        {
            _tblkPage.Text = _pageCount == 0 ? "0/0" : PageNo + "/" + _pageCount;
            _btnPrevious.IsEnabled = PageNo > 1;
            _btnNext.IsEnabled = PageNo < _pageCount;
        }
    }
}
