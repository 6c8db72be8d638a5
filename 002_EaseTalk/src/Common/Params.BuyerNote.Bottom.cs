namespace EaseTalk.Common
{
    public static partial class Params
    {
        public static partial class BuyerNote
        {
            /// <summary>The note box shows the buyer's notes of every account as its tooltip; on by default.</summary>
            public static bool IsShowToolTip(string seller)
            {
                return SynableOption.GetF("Params.BuyerNote.IsShowToolTip", seller, true);
            }
        }
    }
}
