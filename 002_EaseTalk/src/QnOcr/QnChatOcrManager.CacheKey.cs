namespace EaseTalk.QnOcr
{
    internal static partial class QnChatOcrManager
    {
        /// <summary>The key of one conversation in the statement cache.</summary>
        private static string GetCacheKey(string buyer, string seller)
        {
            return seller + "#" + buyer;
        }
    }
}
