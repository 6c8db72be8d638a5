using System.Collections.Generic;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>The names the goods manager calls the shop categories by.</summary>
    internal partial class SellerCatsManager
    {
        /// <summary>Downloads the shop's categories now and keeps them.</summary>
        public static void DownSellerCats(string mainNick)
        {
            GetSellerCats(mainNick, true);
        }

        public static string UseCatNameByCidFromSlnick(long cid, string mainNick)
        {
            return GetCatName(cid, mainNick);
        }

        /// <summary>Every ancestor category of cid (the parents, their parents, ...), from the cached relationship.</summary>
        public static HashSet<long> UseLongLevelSellerCidsByCidFromSlnickFast(long cid, string mainNick)
        {
            var ret = new HashSet<long>();
            var todo = new Queue<long>();
            todo.Enqueue(cid);
            while (todo.Count > 0)
            {
                foreach (var parent in GetParentCid(todo.Dequeue(), mainNick) ?? new HashSet<long>())
                {
                    if (parent != 0 && ret.Add(parent)) todo.Enqueue(parent);
                }
            }
            return ret;
        }
    }
}
