using System.Collections.Generic;
using EaseTalkClientServerShare.Entity;
using Top.Api.Domain;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>The names the weight download manager and the advanced-info downloader call the weight store by.</summary>
    partial class GoodsWeightManager
    {
        public static void HandleItemGetResponse(List<Item> lst, string nick) => UpdateWeight(lst, nick);

        public static GoodsWeightEntity2 SetManualWeightKgInner(string nick, long numiid, double kg, List<EaseTalkEntityBase> lst, long notlaterthan) => SetWeightKg(nick, numiid, kg, lst, notlaterthan);

        public static GoodsAdvInfo GetSkuAdvInfo(string nick, long numiid) => GetAdvInfo(nick, numiid);

        public static string GetWeightKgStr(string nick, long numiid) => GetWeightKgStringD(nick, numiid);

        public static string GetWeightKgStr(double kg) => GetWeightKgStringD(kg);
    }
}
