namespace EaseTalk.Options
{
    /// <summary>
    /// The kinds of settings, one page of the option window (WndOption) each.
    /// </summary>
    public enum OptionEnum
    {
        TopKey,
        ChaDang,
        ChaJian,
        HeDui,
        Memo,
        GoodsKnowledge,
        Logis,
        Coupon,
        ShopDataShare,
        HotKey,
        BuyerNote,
        Robot
    }
}
