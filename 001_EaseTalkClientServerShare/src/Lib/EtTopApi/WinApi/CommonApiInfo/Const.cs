namespace EaseTalkClientServerShare.Lib.EtTopApi.WinApi.CommonApiInfo
{
    /// <summary>
    /// The status and shipping-type values of the TOP trade api (Trade.Status, Trade.ShippingType),
    /// as the trade data compares them.
    /// </summary>
    public static class Const
    {
        public const string TradeNoCreatePay = "TRADE_NO_CREATE_PAY";
        public const string TradeWaitBuyerPay = "WAIT_BUYER_PAY";
        public const string TradeWaitSellerSendGoods = "WAIT_SELLER_SEND_GOODS";
        public const string TradeWaitBuyerConfirmGoods = "WAIT_BUYER_CONFIRM_GOODS";
        public const string TradeBuyerSigned = "TRADE_BUYER_SIGNED";
        public const string TradeFinished = "TRADE_FINISHED";
        public const string TradeClosed = "TRADE_CLOSED";
        public const string TradeCloseByTaobao = "TRADE_CLOSED_BY_TAOBAO";

        public const string TradeEms = "ems";
        public const string TradeExpress = "express";
        public const string TradePost = "post";
    }
}
