namespace EaseTalk.AssistWindow.Widget.Right.Order.Data
{
    /// <summary>
    /// A trade's status as the order tab groups it; BasicTradeData.StatusEnum maps the TOP status
    /// text (Const.Trade*) onto it.
    /// </summary>
    public enum TradeStatus
    {
        Unknown,
        TradeNoCreatePay,
        WaitBuyerPay,
        WaitSellerSendGoods,
        WaitBuyerConfirmGoods,
        TradeBuyerSigned,
        TradeFinished,
        TradeClosed,
        TradeCloseByTaobao
    }
}
