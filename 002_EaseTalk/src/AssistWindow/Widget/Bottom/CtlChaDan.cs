/*
 * Opens a sold-orders query for the chat window's current buyer. The main button and three
 * context-menu items each pick one of four fixed query prefixes. Lanlan appends the escaped buyer
 * main nick to the chosen prefix and hands the result to the desk. The desk is found lazily by
 * walking up to the hosting WndAssist, so the handlers only work once the control sits inside one.
 */
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.Options;
using ErenLib.Wpf.Extensions;
using System.Windows;
using System.Windows.Controls;

namespace EaseTalk.AssistWindow.Widget.Bottom
{
    /// <summary>
    /// CtlChaDan.xaml 的交互逻辑
    /// </summary>
    public partial class CtlChaDan : UserControl
    {
        /// <summary>
        /// Each prefix ends with an open query parameter, so the escaped nick that Lanlan appends
        /// becomes its value. The next two prefixes add a status filter, and the last one targets
        /// an archive host.
        /// </summary>
        const string ChaDanUrl = "http://trade.taobao.com/trade/itemlist/list_sold_items.htm?user_type=1&event_submit_do_query=1&action=itemlist/query_action&_fmt.q._0.b=";
        const string UnPayUrl = "http://trade.taobao.com/trade/itemlist/list_sold_items.htm?user_type=1&event_submit_do_query=1&action=itemlist/query_action&_fmt.q._0.au=NOT_PAID&_fmt.q._0.b=";
        const string UnSendUrl = "http://trade.taobao.com/trade/itemlist/list_sold_items.htm?user_type=1&event_submit_do_query=1&action=itemlist/query_action&_fmt.q._0.au=PAID&_fmt.q._0.b=";
        const string Month3Ago = "http://tradearchive.taobao.com/trade/itemlist/list_sold_items.htm?user_type=1&event_submit_do_query=1&action=itemlist/query_action&_fmt.q._0.b=";
        public CtlChaDan()
        {
            InitializeComponent();
        }


        private void btnMain_Click(object sender, RoutedEventArgs e)
        {
            Lanlan(ChaDanUrl);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            Lanlan(UnPayUrl);
        }

        private void MenuItem_Click_1(object sender, RoutedEventArgs e)
        {
            Lanlan(UnSendUrl);
        }

        private void MenuItem_Click_2(object sender, RoutedEventArgs e)
        {
            Lanlan(Month3Ago);
        }

        /// <summary>
        /// Desk is read twice here without a null check, so this needs an ancestor WndAssist to
        /// exist when a click arrives.
        /// </summary>
        private void Lanlan(string url)
        {
            Desk.GoToChaGPCont(url + EaseTalkClientServerShare.TbNickHelper.Escape.GetTaobaoUrlString(Desk.BuyerMainNick));
        }

        ChatDesk _deskDontUse;
        /// <summary>
        /// Don't reference _deskDontUse directly.
        /// </summary>
        ChatDesk Desk
        {
            get
            {
                // The ancestor search repeats on every read until it succeeds, and the result is
                // cached after that. A control not yet inside a WndAssist gets null.
                if (_deskDontUse == null)
                {
                    var wnd = (WndAssist)this.xFindAncestor<WndAssist>();
                    if (wnd != null)
                        _deskDontUse = wnd.Desk;
                }

                return _deskDontUse;
            }
        }

        private void btnArrow_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // Assumes the sender is a Button with its own ContextMenu set, which this click opens.
            btn.ContextMenu.IsOpen = true;
        }
    }
}
