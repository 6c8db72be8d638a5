/*
 * Wraps one order line from a Top.Api.Domain.Order as a plain data holder. The constructor sets
 * every field to a default and then copies the source values through Update. Update can be called
 * again later to refresh the same object. The status methods compare the raw Status and refund
 * code strings. RefundStatus turns the refund code into a display label.
 */
using System;

namespace EaseTalk.AssistWindow.Widget.Right.Order.Data {
    public class TopOrder {
        public string Title;
        public string SkuPropName;
        public string PicUrl;
        public string OuterSkuId;
        public string TotalFee;
        public string DisCountFee;
        public string AdjustFee;
        public string Price;
        public string Status;
        private string _refundStatus;
        public string RefundStatus {
            get {
                var ret = "";
                // Known refund codes map to Chinese labels. Any other code gives an empty string,
                // including NO_REFUND, null and the empty default.
                switch (_refundStatus) {
                    case "SELLER_REFUSE_BUYER":
                        ret = "商家拒绝退款";
                        break;
                    case "CLOSED":
                        ret = "退款关闭";
                        break;
                    case "WAIT_SELLER_AGREE":
                        ret = "等待卖家同意";
                        break;
                    case "WAIT_BUYER_RETURN_GOODS":
                        ret = "等待买家退货";
                        break;
                    case "WAIT_SELLER_CONFIRM_GOODS":
                        ret = "等待卖家收货";
                        break;
                    case "SUCCESS":
                        ret = "退款成功";
                        break;
                    default:
                        ret = "";
                        break;
                }

                return ret;
            }
        }

        public long Num;
        public long NumIid;
        public long Cid;
        public bool HavePayed() {
            // True only for the awaiting-shipment code. A null Status, which Update can copy from
            // the source, gives false.
            return this.Status == "WAIT_SELLER_SEND_GOODS";
        }

        public bool CanExpress() {
            // True for the awaiting-shipment and awaiting-buyer-confirmation codes, and false for
            // every other status.
            return this.Status == "WAIT_SELLER_SEND_GOODS" || this.Status == "WAIT_BUYER_CONFIRM_GOODS";
        }

        /// <summary>
        /// The refund went through (SUCCESS).
        /// </summary>
        public bool IsRefunded() {
            return _refundStatus == "SUCCESS";
        }

        /// <summary>
        /// The buyer asked for a refund that is not withdrawn: any refund code but none, NO_REFUND
        /// and CLOSED.
        /// </summary>
        public bool IsRefundApplied() {
            return !string.IsNullOrEmpty(_refundStatus) && _refundStatus != "NO_REFUND" && _refundStatus != "CLOSED";
        }

        public long Oid;
        public long SkuId;
        public TopOrder(Top.Api.Domain.Order order) {
            // Defaults come first so that if Update throws partway, the fields it never reached
            // hold empty strings and zeros rather than nulls.
            Title = "";
            SkuPropName = "";
            PicUrl = "";
            OuterSkuId = "";
            TotalFee = "";
            DisCountFee = "";
            AdjustFee = "";
            Price = "";
            Status = "";
            _refundStatus = "";
            Num = 0;
            NumIid = 0;
            Cid = 0;
            Oid = 0;
            // -1 stands for no SKU and stays unless the source carries a non-empty SkuId.
            SkuId = -1;
            Update(order);
        }
        public string GoodsUrl {
            get {
                // The item link is built from NumIid. With the default 0 it still yields a link
                // ending in id=0.
                return "#https://item.taobao.com/item.htm?id=" + NumIid;
            }
        }
        internal void Update(Top.Api.Domain.Order order) {
            try {
                // The refund code is copied before the SkuId parse. If Convert.ToInt64 rejects a
                // SkuId such as "abc", the refund code has already changed, but Status and every
                // later field keep their previous values.
                _refundStatus = order.RefundStatus;
                if (!string.IsNullOrEmpty(order.SkuId))
                    SkuId = Convert.ToInt64(order.SkuId);
                Status = order.Status;
                Oid = order.Oid;
                Title = order.Title;
                SkuPropName = order.SkuPropertiesName;
                PicUrl = order.PicPath;
                TotalFee = order.TotalFee;
                DisCountFee = order.DiscountFee;
                AdjustFee = order.AdjustFee;
                Price = order.Price;
                Num = order.Num;
                NumIid = order.NumIid;
                Cid = order.Cid;
                OuterSkuId = order.OuterIid;

            }
            catch (Exception ex) {
                // A null order or an unparsable SkuId is logged and swallowed. Callers never see
                // the exception, and the object may hold a mix of old and new values.
                ErenLib.Log.Exception(ex, "TopOrder-Update");
            }
        }
    }
}
