using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EaseTalk.AssistWindow.Widget;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.FenraTro.ChromeDebugger.Helper;
using ErenLib.Wpf.Extensions;

namespace EaseTalk.AssistWindow
{
    /// <summary>
    /// The assist window beside one chat window of the chat client, working for its desk.
    /// </summary>
    public partial class WndAssist : Window
    {
        public ChatDesk Desk { get; }

        internal RightPanel ctlRightPanel = new RightPanel();

        /// <summary>The open assist windows (read on the UI thread, whichever thread asks).</summary>
        public static IEnumerable<WndAssist> Assists => Application.Current == null ? Enumerable.Empty<WndAssist>()
            : DispatcherEx.xInvoke(() => Application.Current.Windows.OfType<WndAssist>().ToList());

        public WndAssist(ChatDesk desk)
        {
            Desk = desk;
            Title = "EaseTalk - " + desk.Seller;
            Width = 380;
            Height = 640;
            var grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            Grid.SetRow(ctlBottomPanel, 1);
            grid.Children.Add(ctlRightPanel);
            grid.Children.Add(ctlBottomPanel);
            Content = grid;
            ctlRightPanel.Init(this);
            EventHandler<BuyerChangedEventArgs> onBuyerChanged = (s, e) => DispatcherEx.xInvoke(ShowBuyer);
            desk.EvBuyerChanged += onBuyerChanged;
            Closed += (s, e) => desk.EvBuyerChanged -= onBuyerChanged;
        }

        /// <summary>The memo box follows the desk's buyer.</summary>
        private void ShowBuyer()
        {
            var memo = ctlBottomPanel.ctlTradeAndBuyerMemo;
            memo.InitMemoBasic();
            memo.InitBuyerNote(Desk.BuyerMainNick, Desk.Seller);
        }

        /// <summary>Opens the assist window of the seller's desk, unless one is open.</summary>
        public static void OpenForSeller(string seller)
        {
            if (GetBySeller(seller) == null)
            {
                new WndAssist(ChatDesk.Get(seller)).Show();
            }
        }

        /// <summary>The active assist window, else the first open one; null when none is open.</summary>
        public static WndAssist GetCurrentInstance()
        {
            return DispatcherEx.xInvoke(() =>
            {
                var assists = Assists.ToList();
                return assists.FirstOrDefault(w => w.IsActive) ?? assists.FirstOrDefault();
            });
        }
    }
}
