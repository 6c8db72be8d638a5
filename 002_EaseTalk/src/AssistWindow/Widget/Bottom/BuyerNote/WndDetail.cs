using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EaseTalk.Common.Windows;

namespace EaseTalk.AssistWindow.Widget.Bottom.BuyerNote
{
    /// <summary>
    /// The notes the shop's accounts keep about one buyer, newest first: who wrote each, when, and
    /// the note.
    /// </summary>
    public class WndDetail : EtWindow
    {
        private WndDetail(string buyerMain, string seller)
        {
            Title = "买家备注：" + buyerMain;
            Width = 420;
            Height = 320;
            Seller = seller;
            Content = CreateNoteList(buyerMain, seller);
        }

        public static void MyShow(string buyerMain, string seller)
        {
            new WndDetail(buyerMain, seller).Show();
        }

        /// <summary>The same list, as the tooltip of the note box.</summary>
        public static ToolTip CreateToolTip(string buyerMain, string seller)
        {
            return new ToolTip { Content = CreateNoteList(buyerMain, seller) };
        }

        private static UIElement CreateNoteList(string buyerMain, string seller)
        {
            var panel = new StackPanel { Margin = new Thickness(8) };
            foreach (var note in BuyerNoteHelper.GetBuyerNoteByBuyerNick(buyerMain, seller).OrderByDescending(x => x.ModifyTick))
            {
                panel.Children.Add(new TextBlock
                {
                    Text = $"{note.Recorder}  {note.RecordTime:yyyy-MM-dd HH:mm}{Environment.NewLine}{note.Note}",
                    TextWrapping = TextWrapping.Wrap,
                    MaxWidth = 380,
                    Margin = new Thickness(0, 0, 0, 6)
                });
            }
            return new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }
    }
}
