using System.Collections.Generic;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>
    /// Stand-in only while BasicGoodsInfoManager.cs stays out of the build (it needs the TOP SDK):
    /// the one member the chat records call. Delete this file when BasicGoodsInfoManager.cs comes in.
    /// </summary>
    class BasicGoodsInfoManager
    {
        /// <summary>No goods are held locally without it, so an item has no shop categories.</summary>
        public static Dictionary<long, string> UseCidsDicFromLocal(long numiid, string mainNick)
        {
            return new Dictionary<long, string>();
        }
    }
}
