using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EaseTalk.Asset;
using EaseTalk.AssistWindow.Widget.Right.Order.Data;
using EaseTalk.Common;
using EaseTalk.Common.Windows;
using EaseTalk.TopApi.TradeNs;
using EaseTalkClientServerShare;

namespace EaseTalk.AssistWindow.Widget.Right.Order
{
    /// <summary>
    /// 修改备注: edits the seller memo and flag of one trade or of several checked trades at
    /// once (the same memo and flag for all), and uploads them to TOP (TradeMemoUpdate). A flag of
    /// -1 in a memo entity means its flag is not known; it is kept as the flag chosen, or 0 (no
    /// flag) when none is chosen.
    /// </summary>
    public class WndTradeMemo : EtWindow
    {
        private readonly List<MemoEntity> _memos;
        private readonly string _buyerMain;
        private readonly RightPanel _rightPanel;
        private readonly TextBox _tboxMemo = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 90, Margin = new Thickness(0, 4, 0, 4), VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        private readonly List<RadioButton> _flags = new List<RadioButton>();
        private readonly TextBlock _tblkState = new TextBlock { Foreground = System.Windows.Media.Brushes.Red, TextWrapping = TextWrapping.Wrap };
        private readonly Button _btnOk = new Button { Content = "确定", MinWidth = 75, IsDefault = true, Margin = new Thickness(0, 0, 6, 0) };

        private WndTradeMemo(List<MemoEntity> memos, string buyerMain, RightPanel rightPanel)
        {
            _memos = memos;
            _buyerMain = buyerMain;
            _rightPanel = rightPanel;
            Title = memos.Count > 1 ? $"修改备注（{memos.Count}笔订单）" : "修改备注";
            Width = 380;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // The memo and flag shown are the trades' own when they all share them.
            var memoTexts = memos.Select(m => m.Memo ?? "").Distinct().ToList();
            _tboxMemo.Text = memoTexts.Count == 1 ? memoTexts[0] : "";
            var flags = memos.Select(m => m.Flag).Distinct().ToList();
            int shownFlag = flags.Count == 1 ? flags[0] : -1;

            var flagPanel = new StackPanel { Orientation = Orientation.Horizontal };
            AssetImageEnum[] images = { AssetImageEnum.imgFlag0, AssetImageEnum.imgFlag1, AssetImageEnum.imgFlag2, AssetImageEnum.imgFlag3, AssetImageEnum.imgFlag4, AssetImageEnum.imgFlag5 };
            for (int flag = 0; flag < images.Length; flag++)
            {
                var rb = new RadioButton
                {
                    GroupName = "flag",
                    IsChecked = flag == shownFlag,
                    Margin = new Thickness(0, 0, 8, 0),
                    VerticalContentAlignment = VerticalAlignment.Center,
                    Content = new Image { Source = AssetImageHelper.GetWpfImage(images[flag]), Width = 16, Height = 16 }
                };
                _flags.Add(rb);
                flagPanel.Children.Add(rb);
            }

            _btnOk.Click += (s, e) => Upload();
            var btnCancel = new Button { Content = "取消", MinWidth = 75, IsCancel = true };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 6, 0, 0) };
            buttons.Children.Add(_btnOk);
            buttons.Children.Add(btnCancel);
            var panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = "旗帜：" });
            panel.Children.Add(flagPanel);
            panel.Children.Add(new TextBlock { Text = "备注：", Margin = new Thickness(0, 6, 0, 0) });
            panel.Children.Add(_tboxMemo);
            panel.Children.Add(_tblkState);
            panel.Children.Add(buttons);
            Content = panel;
            Loaded += (s, e) => _tboxMemo.Focus();
        }

        /// <summary>Opens the memo editor for the trades' memos (one seller's trades of one buyer).</summary>
        public static void Edit(List<MemoEntity> memos, string seller, string buyerMain, RightPanel rightPanel)
        {
            var wnd = new WndTradeMemo(memos, buyerMain, rightPanel);
            wnd.ShowWnd(seller, rightPanel == null ? null : GetWindow(rightPanel), null, false);
        }

        private void Upload()
        {
            int chosen = _flags.FindIndex(rb => rb.IsChecked == true);
            string memo = _tboxMemo.Text;
            var list = _memos.Select(m => new MemoEntity(m.SellerMain, memo, chosen >= 0 ? chosen : (m.Flag >= 0 ? m.Flag : 0), m.Tid)).ToList();
            _btnOk.IsEnabled = false;
            _tblkState.Text = "";
            TradeMemoUpdate.ExecAsync(list, failTids =>
            {
                // The trades changed are shown again: their memo is downloaded anew, their flag
                // is set in the cached trade list.
                foreach (var m in list.Where(m => !failTids.Contains(m.Tid)))
                {
                    AdvanceTradeDataManager.RemoveWhenUpdateMemoOK(m.Tid);
                    BasicTradeDataManager.SetFlag(m.SellerMain, TbNickHelper.GetMainPart(_buyerMain), m.Tid, m.Flag);
                }
                _rightPanel?.UpdateTradeIfTradeTabIsSelected();
                if (failTids.Count == 0)
                {
                    Close();
                }
                else
                {
                    _tblkState.Text = $"{failTids.Count}笔订单的备注修改失败：" + string.Join(",", failTids);
                    _btnOk.IsEnabled = true;
                }
            });
        }
    }
}
