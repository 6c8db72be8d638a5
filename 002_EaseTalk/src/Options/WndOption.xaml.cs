using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EaseTalk.Common.Windows;
using EaseTalk.Options.HotKey;
using EaseTalk.Options.ShopDataShare;

namespace EaseTalk.Options
{
    /// <summary>
    /// The option window: lists the option pages on the left and shows the chosen one for the
    /// seller. OK stores every page that was opened, Cancel stores nothing, and "恢复默认" puts the
    /// shown page back to its defaults.
    /// </summary>
    public partial class WndOption : EtWindow
    {
        /// <summary>The pages in list order: their kind, title and how one is made for a seller.</summary>
        private static readonly List<Tuple<OptionEnum, string, Func<string, IOptions>>> Pages = new List<Tuple<OptionEnum, string, Func<string, IOptions>>>
        {
            Tuple.Create<OptionEnum, string, Func<string, IOptions>>(OptionEnum.TopKey, "授权码(TopKey)", s => new CtlTopKeyOptions(s)),
            Tuple.Create<OptionEnum, string, Func<string, IOptions>>(OptionEnum.ChaDang, "查单", s => new CtlChaDangOptions(s)),
            Tuple.Create<OptionEnum, string, Func<string, IOptions>>(OptionEnum.ChaJian, "查件", s => new CtlChaJianOptions(s)),
            Tuple.Create<OptionEnum, string, Func<string, IOptions>>(OptionEnum.HeDui, "核对", s => new CtlHeDuiOptions(s)),
            Tuple.Create<OptionEnum, string, Func<string, IOptions>>(OptionEnum.Memo, "备注", s => new CtlMemoOptions(s)),
            Tuple.Create<OptionEnum, string, Func<string, IOptions>>(OptionEnum.GoodsKnowledge, "商品知识", s => new CtlGoodsKnowledgeOptions(s)),
            Tuple.Create<OptionEnum, string, Func<string, IOptions>>(OptionEnum.Logis, "物流", s => new CtlLogisOptions(s)),
            Tuple.Create<OptionEnum, string, Func<string, IOptions>>(OptionEnum.Coupon, "优惠券", s => new CtlCouponOptions(s)),
            Tuple.Create<OptionEnum, string, Func<string, IOptions>>(OptionEnum.ShopDataShare, "店铺数据共享", s => new CtlShopDataShareSetting(s)),
            Tuple.Create<OptionEnum, string, Func<string, IOptions>>(OptionEnum.HotKey, "快捷键", s => new CtlHotKeyOptions(s)),
            Tuple.Create<OptionEnum, string, Func<string, IOptions>>(OptionEnum.Robot, "AI接待", s => new CtlRobotOptions(s)),
        };

        /// <summary>The pages opened so far, each made once.</summary>
        private readonly Dictionary<OptionEnum, IOptions> _openedPages = new Dictionary<OptionEnum, IOptions>();

        private IOptions _currentPage;

        public WndOption(string seller)
        {
            InitializeComponent();
            Seller = seller;
            Title = "参数配置 - " + seller;
            foreach (var page in Pages)
            {
                lboxOptions.Items.Add(new ListBoxItem { Content = page.Item2, Tag = page.Item1 });
            }
        }

        /// <summary>
        /// Shows the option window for the seller over owner, at the page of option (the first
        /// page when the window has none of that kind); onClosed runs when it is closed.
        /// </summary>
        public static void MyShow(string seller, Window owner, OptionEnum option, Action onClosed = null)
        {
            var wnd = new WndOption(seller);
            var index = Pages.FindIndex(p => p.Item1 == option);
            wnd.lboxOptions.SelectedIndex = index < 0 ? 0 : index;
            wnd.SetSellerAndModalPositionInit(seller, owner, onClosed);
        }

        private void lboxOptions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var item = lboxOptions.SelectedItem as ListBoxItem;
            if (item == null) return;
            var option = (OptionEnum)item.Tag;
            if (!_openedPages.TryGetValue(option, out _currentPage))
            {
                _currentPage = Pages.First(p => p.Item1 == option).Item3(Seller);
                _openedPages[option] = _currentPage;
            }
            ctlOption.Content = _currentPage;
        }

        private void btnRestoreDefault_Click(object sender, RoutedEventArgs e)
        {
            if (_currentPage == null) return;
            _currentPage.RestoreDefault();
            // Shows what is stored now: some pages leave their controls as they were.
            _currentPage.InitUI(Seller);
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            foreach (var page in _openedPages.Values)
            {
                page.Save(Seller);
            }
            DialogResult = true;
        }
    }
}
