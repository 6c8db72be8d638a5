/*
 * Holds a flattened snapshot of one trade from the Top.Api client and derives display values from
 * it. The constructor calls Update, which copies the scalar fields, parses the time strings,
 * merges line items by Oid into Orders, and then rebuilds the title strings through Init. If
 * anything throws, the exception is logged and the object keeps whatever fields were already
 * assigned. The raw Status string drives StatusEnum, StatusDesc, HasLogis and CanModiPost, and
 * IsClose reads StatusEnum. The Open methods build an address from Tid and hand it to a ChatDesk.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Top.Api.Request;
using Top.Api.Response;
using Top.Api.Domain;
using ErenLib;
using ErenLib.Extensions;
using EaseTalkClientServerShare.Lib.EtTopApi.WinApi.CommonApiInfo;
using EaseTalk.FenraTro.ChatDeskNs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EaseTalk.AssistWindow.Widget.Right.Order.Data
{
    public class BasicTradeData
    {
        /// <summary>
        /// Set once when the object is constructed; it is readonly, so later Update calls never
        /// refresh it.
        /// </summary>
        public readonly DateTime DownTime = BatTime.Now;
        public bool HasLogis
        {
            get
            {
                // Compares the raw Status string instead of StatusEnum. A trade still waiting for
                // payment or shipment gives false, and so does an unknown status.
                if (this.Status == Const.TradeWaitBuyerConfirmGoods
                    || this.Status == Const.TradeBuyerSigned
                    || this.Status == Const.TradeFinished
                    || this.Status == Const.TradeClosed)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public bool IsClose
        {
            get
            {
                // Only the two closed variants count; every other value, including Unknown, gives
                // false.
                if (this.StatusEnum == TradeStatus.TradeClosed
                    || this.StatusEnum == TradeStatus.TradeCloseByTaobao)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public bool BuyerRate = false;
        public bool SellerRate = false;
        
        /// <summary>
        /// Stays empty until Update assigns it, which makes StatusEnum Unknown and StatusDesc its
        /// default text.
        /// </summary>
        public string Status = "";
        public TradeStatus StatusEnum
        {
            get
            {
                // Any string not listed below, including an empty or null Status, falls through
                // the switch and leaves Unknown.
                var rtn = TradeStatus.Unknown;
                switch (this.Status)
                {
                    case Const.TradeNoCreatePay:
                        rtn = TradeStatus.TradeNoCreatePay;
                        break;

                    case Const.TradeWaitBuyerPay:
                        rtn = TradeStatus.WaitBuyerPay;
                        break;

                    case Const.TradeWaitSellerSendGoods:
                        rtn = TradeStatus.WaitSellerSendGoods;
                        break;

                    case Const.TradeWaitBuyerConfirmGoods:
                        rtn = TradeStatus.WaitBuyerConfirmGoods;
                        break;

                    case Const.TradeBuyerSigned:
                        rtn = TradeStatus.TradeBuyerSigned;
                        break;

                    case Const.TradeFinished:
                        rtn = TradeStatus.TradeFinished;
                        break;

                    case Const.TradeClosed:
                        rtn = TradeStatus.TradeClosed;
                        break;

                    case Const.TradeCloseByTaobao:
                        rtn = TradeStatus.TradeCloseByTaobao;
                        break;
                }
                return rtn;
            }
        }
        public string StatusDesc
        {
            get
            {
                // Returned unchanged for any status string not matched below, mirroring the
                // Unknown case of StatusEnum.
                string rtn = "未知订单状态";
                switch (this.Status)
                {
                    case Const.TradeNoCreatePay:
                        rtn = "拍下又没付款的";
                        break;

                    case Const.TradeWaitBuyerPay:
                        rtn = "等待买家付款";
                        break;

                    case Const.TradeWaitSellerSendGoods:
                        rtn = "等待卖家发货";
                        break;
                        
                    case Const.TradeWaitBuyerConfirmGoods:
                        rtn = "等待买家收货";
                        break;

                    case Const.TradeBuyerSigned:
                        rtn = "买家已签收";
                        break;

                    case Const.TradeFinished:
                        rtn = "交易成功";
                        break;

                    case Const.TradeClosed:
                        rtn = "付款以前，卖家或买家主动关闭交易";
                        break;

                    case Const.TradeCloseByTaobao:
                        rtn = "付款以后用户退款成功，交易自动关闭";
                        break;
                }
                return rtn;
            }
        }
        public string SellerNick = "";
        public string BuyerNick = "";
        public string ShippingType = "";
        /// <summary>
        /// Remains -1 only if Update failed before this assignment; the Open methods append it to
        /// their addresses.
        /// </summary>
        public long Tid = -1;
        public int SellerFlag = 0;
        public double PostFeeNum
        {
            get
            {
                return Convert.ToDouble(PostFee);
            }
        }
        /// <summary>
        /// Kept across Update calls: entries are updated or added by Oid but never removed.
        /// </summary>
        public List<TopOrder> Orders = new List<TopOrder>();

        /// <summary>
        /// MinValue marks a time the trade has not supplied. Update overwrites a time only when the
        /// incoming string is non-empty, so an earlier value survives a later update that omits it.
        /// </summary>
        public DateTime CreateTime = DateTime.MinValue;
        public DateTime ModifiedTime = DateTime.MinValue;
        public DateTime PayTime = DateTime.MinValue;
        public DateTime ConsignTime = DateTime.MinValue;
        public DateTime EndTime = DateTime.MinValue;
        public string TradeLongTitle = "";
        public string TradeShortTitle = "";
        public string TradeSkuDesc = "";


        /// <summary>
        /// Money values stay in their received string form; PostFeeNum converts PostFee only when
        /// asked.
        /// </summary>
        public string Payment = "0.00";
        public string PostFee = "0.00";
        public string Type = ""; //交易类型列表，同时查询多种交易类型可用逗号分隔。 默认提供多种交易类型共用，但是可能因为历史数据的原因不same原因不能同时查询（以下列出的是所有交易类型，具体数据以taobao.trade.get为准）： fixed(一口价) auction(拍卖) guarantee_trade(一口价、拍卖) auto_delivery(自动发货) independent_simple_trade(旺店入门版交易) independent_shop_trade(旺店标准版交易) ec(直冲) cod(货到付款) fenxiao(分销) game_equipment(游戏装备) shopex_trade(ShopEX交易) netcn_trade(万网交易) external_trade(统一外部交易)

        public bool IsCod
        {
            get
            {
                // Exact, case-sensitive comparison against the type code.
                return (this.Type == "cod");
            }
        }


        public BasicTradeData(Top.Api.Domain.Trade a)
        {
            Update(a);
        }

        public void Update(Top.Api.Domain.Trade trade)
        {
            try
            {
                Type = trade.Type;
                ShippingType = trade.ShippingType;
                PostFee = trade.PostFee;
                Payment = trade.Payment;
                SellerFlag = (int)trade.SellerFlag;
                Status = trade.Status;
                Tid = trade.Tid;
                SellerNick = trade.SellerNick;
                BuyerNick = trade.BuyerNick;
                // Convert.ToDateTime uses the current culture. A parse failure jumps to the catch,
                // so the later times, the rating flags and Orders are not updated.
                if(!string.IsNullOrEmpty(trade.Created))
                    CreateTime = Convert.ToDateTime(trade.Created);
                if (!string.IsNullOrEmpty(trade.Modified))
                    ModifiedTime = Convert.ToDateTime(trade.Modified);
                if (!string.IsNullOrEmpty(trade.PayTime))
                    PayTime = Convert.ToDateTime(trade.PayTime);
                if (!string.IsNullOrEmpty(trade.ConsignTime))
                    ConsignTime = Convert.ToDateTime(trade.ConsignTime);
                if (!string.IsNullOrEmpty(trade.EndTime))
                    EndTime = Convert.ToDateTime(trade.EndTime);
                BuyerRate = trade.BuyerRate;
                SellerRate = trade.SellerRate;

                // Merge example: if Orders holds Oids 1 and 2 and the trade brings 2 and 3, then 2
                // is updated in place, 3 is appended and 1 is kept, leaving three entries. A null
                // trade.Orders throws and skips Init.
                foreach (var o in trade.Orders)
                {
                    var tmp = Orders.Find(a => { return a.Oid == o.Oid; });
                    if (tmp != null)
                    {
                        tmp.Update(o);
                    }
                    else
                    {
                        Orders.Add(new TopOrder(o));
                    }
                }


                // Runs after the merge so the titles cover every order now held, not just those in
                // this update.
                Init();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so callers cannot tell that an update
                // was partial.
                Log.Exception(ex, "BasicTmallTradeData", "Update");
            }
        }

        private void Init()
        {
            // Both strings are reset before rebuilding, so repeated Update calls do not append
            // duplicate titles.
            TradeLongTitle = "";
            TradeSkuDesc = "";
            foreach (var o in Orders)
            {
                TradeLongTitle += (o.Title + Environment.NewLine);
                if (!string.IsNullOrEmpty(o.SkuPropName))
                {
                    TradeSkuDesc += ("[" + o.Title + ":" + o.SkuPropName + "]" + Environment.NewLine);
                }
            }
            // Trim drops the trailing newline added after the last order.
            TradeSkuDesc = TradeSkuDesc.Trim();
            TradeLongTitle = TradeLongTitle.Trim();

            //短标题
            string shortTT = "";
            if(Orders.Count > 1)
            {
                // Example: three orders whose first title is "A" give "A 等3 个宝贝".
                shortTT = Orders[0].Title + " 等" + Orders.Count.ToString() + " 个宝贝";
            }
            else if (Orders.Count == 1)
            {
                shortTT = Orders[0].Title;
            }
            // With no orders, shortTT stays empty, so the short title is empty.
            TradeShortTitle = shortTT.Trim();
        }

        public string GetEvalStr()
        {
            string str = "";
            // The case where neither side has rated falls into the final else and gets the unknown
            // text rather than its own message.
            if (BuyerRate && SellerRate)
                str = "您已评价买家,买家已评价您";
            else if (BuyerRate && !SellerRate)
                str = "您已评价买家,买家未评价您";
            else if (!BuyerRate && SellerRate)
                str = "您未评价买家,买家已评价您";
            else
                str = "评价状态未知";
            return str;
        }

        public bool CanModiPost
        {
            get
            {
                // True only while the trade waits for buyer payment and the shipping type equals
                // one of the three listed constants; an empty ShippingType gives false.
                bool rtn = (this.StatusEnum == TradeStatus.WaitBuyerPay
                    && (this.ShippingType == Const.TradeEms
                    || this.ShippingType == Const.TradeExpress
                    || this.ShippingType == Const.TradePost));
                return rtn;
            }
        }

        public void OpenTradePage1(ChatDesk desk)
        {
            // Each Open method appends Tid to a fixed address and passes it to ChatDesk.OpenUrl.
            // They differ only in the path, and the last two are internal.
            string url = "https://trade.example/page1?tid=" + Tid;
            desk.OpenUrl(url);
        }

        public void OpenTradePage2(ChatDesk desk)
        {
            string url = "https://trade.example/page2?tid=" + Tid;
            desk.OpenUrl(url);
        }

        internal void OpenTradePage3(ChatDesk desk)
        {
            string url = "https://trade.example/page3?tid=" + Tid;
            desk.OpenUrl(url);
        }

        internal void OpenTradePage4(ChatDesk desk)
        {
            string url = "https://trade.example/page4?tid=" + Tid;
            desk.OpenUrl(url);
        }
    }
}
