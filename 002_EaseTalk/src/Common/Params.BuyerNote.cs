namespace EaseTalk.Common
{
    public static partial class Params
    {
        /// <summary>
        /// Buyer notes, kept per seller as synced options (SynableOption).
        /// </summary>
        public static partial class BuyerNote
        {
            /// <summary>The note this seller wrote is shown before newer notes of other accounts.</summary>
            public static bool GetIsFirstUseUserNick(string seller)
            {
                return SynableOption.GetF("Params.BuyerNote.IsFirstUseUserNick", seller, true);
            }
        }
    }
}
