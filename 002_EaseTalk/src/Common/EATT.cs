namespace EaseTalk.Common
{
    /// <summary>The column names of the in-memory goods tables (BasicGoodsInfoManager), as its filters name them.</summary>
    public static class EATT
    {
        public const string NumIid = "NumIid";
        public const string Title = "Title";
        public const string SellerCidsCsv = "SellerCids";
        public const string GoodsInfoBasic = "GoodsInfoBasic";
        public const string GoodsPrices = "GoodsPrices";
        public const string OuterId = "OuterId";
        public const string SoldQuantity = "SoldQuantity";
    }
}
