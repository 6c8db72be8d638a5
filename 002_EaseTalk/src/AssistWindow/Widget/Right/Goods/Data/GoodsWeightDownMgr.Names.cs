using System;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>The names the weight store calls the download manager by.</summary>
    internal static partial class GoodsWeightDownMgr
    {
        public static void AddDownItem(string mainNick, long numIid) => DownWeight炒作权重(mainNick, numIid);

        public static void UpdateDownTime(string mainNick, long numIid, GoodsWeightEntity2 weight, GoodsAdvInfo adv) => DownWeightIfExpired(mainNick, numIid, weight, adv);

        /// <summary>The weight downloaded at downTime is due to be downloaded again.</summary>
        public static bool IsDown(DateTime? downTime) => ShouldRefreshWeight(downTime);
    }
}
