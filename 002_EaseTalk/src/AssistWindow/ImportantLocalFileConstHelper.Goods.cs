namespace EaseTalk.AssistWindow
{
    static partial class ImportantLocalFileConstHelper
    {
        /// <summary>The advanced goods info of a shop (the nick is appended).</summary>
        public const string AdvanceGoodsInfoStoreSO = "AdvanceGoodsInfoStore_";
    }
}
