
/*
 * Shows one coupon as a card in a chat desk's side panel, and lets the operator put a text about
 * it into the desk's editor or send it. CtlOneCoupon gets a MyCoupon2 and a ChatDesk in its
 * constructor. InitUI fills the labels from the coupon and keeps both objects in fields for the
 * click handlers. The hide and ban checkboxes change per-seller state on the coupon and in
 * Params.Coupon, then ask the enclosing CtlCouponPanel to refresh. MyCoupon2 holds values copied
 * from the coupon and activity domain objects, plus a per-seller hide set and last-use times that
 * are created on first use.
 */
using EaseTalk.Common;
using EaseTalk.Common.Db;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Wpf.Extensions;
using EaseTalk.AssistWindow.Widget.Right;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using System.Windows.Media.Animation;
using EaseTalk.FenraTro.ChatDeskNs;
using System.Windows.Input;
using Top.Api.Domain;

namespace EaseTalk.AssistWindow.Widget.Right.CouponNs
{
    /// <summary>
    /// CtlOneCoupon.xaml 的交互逻辑
    /// </summary>
    public partial class CtlOneCoupon : UserControl
    {
        /// <summary>
        /// These fields are set at the very start of InitUI, before anything that can throw, so the
        /// handlers can still read them if filling the labels fails.
        /// </summary>
        private MyCoupon2 _coupon;
        private ChatDesk _desk;

        public CtlOneCoupon(MyCoupon2 a, ChatDesk b)
        {
            InitializeComponent();
            // InitUI must run after InitializeComponent, because it writes to the named elements
            // that InitializeComponent creates.
            InitUI(a, b);
        }

        private void InitUI(MyCoupon2 cp, ChatDesk desk)
        {
            try
            {
                _coupon = cp;
                _desk = desk;

                // CountLeft is TotalCount minus AppliedCount, so 100 total with 37 applied shows
                // 63.
                runRemain.Text = cp.CountLeft.ToString();
                // Any status other than AVAILABLE (the status CouponManager keeps) disables both
                // links. finish reads 已发光, and every other status reads 已领完.
                if (cp.Status != "AVAILABLE")
                {
                    runSend.Text = cp.Status == "finish" ? "已发光" : "已领完";
                    lkSend.IsEnabled = false;
                    lkQuote.IsEnabled = false;
                }
                runQuota.Text = cp.PersonLimitCount.ToString();
                tblkCondition.Text = GetCondition(cp);
                // Convert.ToDateTime throws on an EndTime it cannot parse. The catch logs the
                // error, and the remaining labels and checkboxes keep their XAML defaults.
                var dt = Convert.ToDateTime(cp.EndTime);
                // DayLeft is fractional and shown with one decimal, so 2.46 days shows as 2.5.
                tblkEndDate.Text = $"{dt.ToString("yyyy年M月d日")}|{cp.DayLeft.ToString("0.0")}天后";
                // This is long division, so it truncates: 550 shows as 5, while GetCouponTip
                // divides by 100.0 and shows 5.5.
                runDenomination.Text = (cp.Denominations / 100).ToString();
                // A null HideForSeller counts as not hidden.
                cboxHide.IsChecked = cp.HideForSeller?.Contains(desk.Seller) ?? false;
                cboxHide.ToolTip = $"{_desk.Seller}买家不会收到优惠券，即使已发出优惠券也会收回";
                cboxBan.IsChecked = Params.Coupon.IsActivityBanned(_desk.SellerMainNick, cp.ActivityId);
                cboxBan.ToolTip = $"对当前店铺该优惠券及同活动的优惠券禁用，也可以不选择，在大店界面底部的优惠券持续界面禁用即可";
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        private string GetCondition(MyCoupon2 a)
        {
            // A Condition of zero or less means there is no threshold. Condition 10000 gives
            // 满100元可用, and 9950 gives 满99.5元可用.
            return a.Condition > 0 ? $"满{a.Condition / 100.0}元可用" : "无金额门槛";
        }

        private void LkQuote_Click(object sender, RoutedEventArgs e)
        {
            LkQuoteClick();
        }
        private void LkQuoteClick()
        {
            // Quote only places the text through SetText. The send path uses EnterText with
            // sendToo set.
            _desk.Editor.SetText(GetCouponTip());
        }
        private void LkSend_Click(object sender, RoutedEventArgs e)
        {
            LkSendClick();
        }
        private void LkSendClick()
        {
            _desk.Editor.EnterText(GetCouponTip(),sendToo:true);
        }
        private string GetCouponTip()
        {
            // This fallback text is returned when EndTime cannot be parsed.
            var str = "我自己的优惠券";
            try
            {
                
                var dt = Convert.ToDateTime(_coupon.EndTime);
                str = $"「可用优惠券」{GetCondition(_coupon)}，减{_coupon.Denominations / 100.0}元，截至{dt.ToString("yyyy年M月d日")}，{_coupon.ActivityUrl}";
            }
            catch(Exception ex)
            {
                Log.Exception(ex);
            }
            return str;
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if(e.ChangedButton == MouseButton.Left)
            {
                // A double click arrives as two MouseDown events, with ClickCount 1 and then 2, so
                // LkQuoteClick runs before LkSendClick. Each runs only while its link is enabled.
                if(e.ClickCount == 1 && lkQuote.IsEnabled)
                {
                    LkQuoteClick();
                }
                else if(e.ClickCount == 2 && lkSend.IsEnabled)
                {
                    LkSendClick();
                }
            }
            
        }

        private void CboxHide_Click(object sender, RoutedEventArgs e)
        {
            var a = _desk.Seller;
            // WPF toggles IsChecked before Click fires, so this reads the state the user just
            // chose.
            if(cboxHide.IsChecked == true)
            {
                _coupon.AddHide(a);
                // Checking also calls Params.Coupon.Hide for this seller. Unchecking only removes
                // the seller from the coupon's own set.
                Params.Coupon.Hide(a, true);
                MsgBox.Show("隐藏优惠券会录使本店铺无法订阅收到该优惠券，但已使用的不会受到影响。", "隐藏优惠券");
            }
            else
            {
                _coupon.Show(a);
            }
            // MarkDirty runs in both branches, before the panel refresh.
            CouponManager.MarkDirty();
            
            this.xFindAncestor<CtlCouponPanel>().UpdateUI();
        }

        private void CboxBan_Click(object sender, RoutedEventArgs e)
        {
            var buyer = _desk.Seller;
            // If CanSend refuses, the toggle WPF already made is undone, and no setting is
            // changed.
            if(QnHelper.Auth.CanSend(buyer, "shop") == false)
            {
                // Assigning the negation flips the box: true becomes false, and false becomes
                // true.
                cboxBan.IsChecked = cboxBan.IsChecked == false;
                return;
            }
            var seller = _desk.SellerMainNick;
            if(cboxBan.IsChecked == true)
            {
                Params.Coupon.Hide(buyer, true);
                // The ban is keyed by SellerMainNick and ActivityId, the same pair InitUI reads
                // back through IsActivityBanned. Hiding is keyed by Seller.
                Params.Coupon.BanActivity(seller, _coupon.ActivityId, true);
                MsgBox.Show("隐藏优惠券会录使本店铺无法订阅收到该优惠券，但已使用的不会受到影响。", "隐藏优惠券");
            }
            else
            {
                Params.Coupon.BanActivity(seller, _coupon.ActivityId, false);
            }
            DbSyner.DeleteNameValueAsync(false);
            this.xFindAncestor<CtlCouponPanel>().UpdateUI();
        }
    }

    /// <summary>
    /// Coupon data shown by CtlOneCoupon, mixing fixed coupon terms with activity counts and status
    /// that can be refreshed.
    /// </summary>
    public class MyCoupon2
    {
        /// <summary>
        /// Both collections may be null. AddHide and MarkUse create them on first use, and the
        /// readers treat null as empty.
        /// </summary>
        public HashSet<string> HideForSeller;
        public Dictionary<string, DateTime> UseTimeDict;
        public long ActivityId { get; set; }
        public string ActivityUrl { get; set; }
        public long AppliedCount { get; set; }
        public long PersonLimitCount { get; set; }
        public string Status { get; set; }
        public long TotalCount { get; set; }
        public long Condition { get; set; }
        public long Denominations { get; set; }
        public string EndTime { get; set; }
        public long CountLeft => TotalCount - AppliedCount;
        public double DayLeft
        {
            get
            {
                // Stays 0 when EndTime cannot be parsed, and goes negative once the end time has
                // passed.
                double a = 0;
                try
                {
                    var endTime = Convert.ToDateTime(EndTime);
                    // Returns fractional days, so an end time 36 hours ahead gives 1.5.
                    a = (endTime - ErenLib.Extensions.BatTime.Now).TotalDays;
                }
                catch(Exception ex)
                {
                    Log.Exception(ex);
                }
                return a;
            }
        }
        /// <summary>
        /// Condition, EndTime and Denominations are copied only here. UpdateActivity can later
        /// refresh counts and status on its own without touching them.
        /// </summary>
        public MyCoupon2(Coupon a, Activity b)
        {
            Condition = a.Condition;
            EndTime = a.EndTime;
            Denominations = a.Denominations;
            UpdateActivity(b);
        }
        public void UpdateActivity(Activity a)
        {
            ActivityId = a.ActivityId;
            ActivityUrl = a.ActivityUrl;
            AppliedCount = a.AppliedCount;
            PersonLimitCount = a.PersonLimitCount;
            Status = a.Status;
            TotalCount = a.TotalCount;
        }

        public MyCoupon2(){}

        /// <summary>
        /// 标记使用
        /// </summary>
        /// <param name="seller"></param>
        public void MarkUse(string seller)
        {
            try
            {
                if (UseTimeDict == null)
                {
                    UseTimeDict = new Dictionary<string, DateTime>();
                }
                // The indexer overwrites any earlier entry, so only the latest use per seller is
                // kept.
                UseTimeDict[seller] = BatTime.Now;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }
        /// <summary>
        /// 获取最近一次被此seller使用的时间
        /// </summary>
        /// <param name="seller"></param>
        /// <returns></returns>
        public DateTime GetLatestUseTime(string seller)
        {
            try
            {
                // DateTime.MinValue means never used, and it sorts before any real time.
                return UseTimeDict != null && UseTimeDict.ContainsKey(seller) ? UseTimeDict[seller] : DateTime.MinValue;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
            return DateTime.MinValue;
        }
        public void AddHide(string a)
        {
            if(HideForSeller == null)
            {
                HideForSeller = new HashSet<string>();
            }
            // HashSet.Add ignores a seller that is already present.
            HideForSeller.Add(a);
        }
        public void Show(string a)
        {
            // With a null set or an absent seller, there is nothing to remove.
            if(HideForSeller?.Contains(a) == true)
            {
                HideForSeller.Remove(a);
            }
        }
    }
}
