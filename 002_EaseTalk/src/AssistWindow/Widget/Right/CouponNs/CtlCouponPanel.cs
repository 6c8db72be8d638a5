using EaseTalk.FenraTro.ChatDeskNs;
using ErenLib;
using System;
using System.Windows.Controls;

namespace EaseTalk.AssistWindow.Widget.Right.CouponNs
{
    /// <summary>
    /// The coupon list of one chat window (the right panel's 优惠券 tab): a card (CtlOneCoupon) for
    /// each coupon the seller may offer now, drawn when the tab is shown; UpdateUI redraws it after
    /// a coupon is hidden or banned.
    /// </summary>
    public class CtlCouponPanel : UserControl, IWakable
    {
        private readonly ChatDesk _desk;
        private readonly StackPanel _list = new StackPanel();

        public CtlCouponPanel(ChatDesk desk)
        {
            _desk = desk;
            Content = new ScrollViewer { Content = _list, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public void Sleep()
        {
        }

        public void WakeUp()
        {
            UpdateUI();
        }

        public void UpdateUI()
        {
            try
            {
                _list.Children.Clear();
                var coupons = CouponManager.GetUsableCoupons(_desk.Seller, out _, out _, out _);
                foreach (var coupon in coupons)
                {
                    _list.Children.Add(new CtlOneCoupon(coupon, _desk));
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }
    }
}
