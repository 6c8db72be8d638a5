/*
 * Keeps one weight record per shop account and item id, holding a manually entered weight and the
 * weight downloaded from Taobao, and decides which to show. UpdateWeight stores downloaded items
 * and stamps download and change times in the record's Tag. GetWeightKg reads those stamps to pick
 * manual or Taobao weight and asks GoodsWeightDownMgr to fetch missing data, while the SetWeightKg
 * overloads record manual weights. The static constructor starts a background pass that marks
 * duplicate records for one item as deleted.
 */
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Top.Api.Domain;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    partial class GoodsWeightManager
    {
        /// <summary>
        /// Runs once, when the class is first used; deduplication runs on a separate long-running
        /// task so the caller is not blocked, and its failures are only logged.
        /// </summary>
        static GoodsWeightManager()
        {
            Task.Factory.StartNew(DeleteDuplicateWeightEntity, TaskCreationOptions.LongRunning);
        }
        /// <summary>
        /// Keeps, per NumIid, the record GetLates does not pick and marks each other one deleted.
        /// Example: manual set times 5, 9, 7 for one item: 5 loses to 9 and is deleted, 9 is
        /// stored, then 7 loses to 9 and is deleted, leaving 9.
        /// </summary>
        static void DeleteDuplicateWeightEntity()
        {
            try
            {
                var lst = Common.DbHelper.GetEntityLst<GoodsWeightEntity2>(false);
                var dicExists = new Dictionary<long, GoodsWeightEntity2>();
                HashSet<EaseTalkClientServerShare.Entity.GoodsWeightEntity2> list = new HashSet<GoodsWeightEntity2>();
                foreach (var item1 in lst.xSafeForEach())
                {
                    var item = item1 as GoodsWeightEntity2;
                    if (item == null)
                        continue;
                    if (dicExists.ContainsKey(item.NumIid))
                    {
                        var itemExists = dicExists[item.NumIid];
                        var lates = GetLates(item, itemExists);
                        // When the stored record is the older one, the current record replaces it
                        // so later duplicates compare against the survivor.
                        if (lates == itemExists)
                        {
                            dicExists[item.NumIid] = item;
                        }
                        lates.IsDeleted = true;
                        list.Add(lates);
                    }
                    else
                        dicExists[item.NumIid] = item;
                }
                if (list.Count > 0)
                {
                    // Deleted flags are saved in one batch and then synchronized; nothing is
                    // written when no duplicates were found.
                    Common.DbHelper.ModifyEntityLst(list.ToArray());
                    Common.Db.DbSyner.Sync();
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "去重");
            }
        }
        /// <summary>
        /// Returns the older record: smaller ManualWeightSetTime, ties broken by smaller
        /// ModifyTick, and A when both are equal.
        /// </summary>
        static GoodsWeightEntity2 GetLates(GoodsWeightEntity2 A, GoodsWeightEntity2 B)
        {
            if (A.ManualWeightSetTime > B.ManualWeightSetTime)
                return B;
            if (A.ManualWeightSetTime == B.ManualWeightSetTime)
            {
                if (A.ModifyTick > B.ModifyTick)
                    return B;
                else
                    return A;
            }
            else
                return A;
        }
        public static string GetWeightKgStringD(string a, long b)
        {
            var c = GetWeightKg(a, b);
            return GetWeightKgStringD(c);
        }

        /// <summary>
        /// Only records whose manual weight was ever set (ManualWeightSetTime above zero) are
        /// returned.
        /// </summary>
        public static List<GoodsWeightEntity2> GetEntities(string a)
        {
            return Common.DbHelper.GetEntityLst<GoodsWeightEntity2>(IProc_Nick(a), x => x.ManualWeightSetTime > 0);
        }
        /// <summary>
        /// With no record it returns 0 and queues a download. A manual weight above zero wins
        /// unless a positive Taobao weight exists and the Tag's ModiTime ticks exceed the record's
        /// ModifyTick. Without a manual weight a positive Taobao weight is used, otherwise 0 with a
        /// download queued. Exceptions are logged and the value chosen so far returned.
        /// </summary>
        public static double GetWeightKg(string nick, long numiid)
        {
            double b = 0;
            try
            {
                var weiEn = GetEntity(nick, numiid);
                string main_nick = EaseTalkClientServerShare.TbNickHelper.GetMainPart(nick);
                if (weiEn == null)
                {
                    GoodsWeightDownMgr.AddDownItem(main_nick, numiid);
                }
                else
                {
                    b = weiEn.ManualWeightKg;
                    var nfo = weiEn.GetAdvInfo();
                    var dd = weiEn.ManualWeightKg;
                    var w2 = weiEn.TaobaoWeightKg;
                    if (dd <= 0) //以前设了,但现在没设
                    {
                        if (w2 > 0)
                            b = w2;
                        else
                        {
                            b = 0;
                            GoodsWeightDownMgr.AddDownItem(main_nick, numiid);
                        }
                    }
                    else
                    {
                        if (w2 > 0)
                        {
                            if (nfo != null && nfo.ModiTime != null && nfo.ModiTime.Value.Ticks > weiEn.ModifyTick) //看看设置过没有修改时间,用淘宝重量
                            {
                                b = w2;
                            }
                            else
                                b = dd;
                        }
                        else
                            b = dd;
                    }
                    GoodsWeightDownMgr.UpdateDownTime(main_nick, numiid, weiEn, nfo);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "");
            }
            return b;
        }

        /// <summary>
        /// Per downloaded item it bumps sold quantity in GoodsImportanceHelper and creates or
        /// updates the record; all touched records are saved in one ModifyEntityLst call, with no
        /// Sync here.
        /// </summary>
        public static void UpdateWeight(List<Item> lst, string nick)
        {
            var sets = new HashSet<GoodsWeightEntity2>();
            DateTime nowDt = BatTime.Now;
            foreach (var item in lst.xSafeForEach())
            {
                GoodsImportanceHelper.IncreSoldQuantity(item.NumIid, item.SoldQuantity);
                var numiid = item.NumIid;
                var weight = item.ItemWeight.ToDoubleSafe();
                var iwei = GetEntity(nick, numiid);
                if (iwei == null)
                {
                    iwei = Common.EntityHelper.Create<GoodsWeightEntity2>(IProc_Nick(nick));
                    iwei.NumIid = numiid;
                    // A new record gets DownTime now and no ModiTime, since there is no earlier
                    // weight to compare.
                    iwei.SetGoodsAdvInfo(nowDt, default(DateTime?), item);
                }
                else
                {
                    GoodsAdvInfo nfo = iwei.GetAdvInfo() ?? new GoodsAdvInfo();
                    // ModiTime is stamped only when the item was downloaded before and its Taobao
                    // weight changed; GetWeightKg relies on this to prefer the Taobao weight.
                    if (nfo.DownTime != null)
                    {
                        if (iwei.TaobaoWeightKg != weight)
                            nfo.ModiTime = nowDt;
                    }
                    nfo.DownTime = nowDt;
                    iwei.SetGoodsAdvInfo(nfo.DownTime, nfo.ModiTime, item);
                }
                // Assigned only after the comparison above, which must see the previous Taobao
                // weight.
                iwei.TaobaoWeightKg = weight;
                sets.Add(iwei);
            }
            if (sets.Count > 0)
                Common.DbHelper.ModifyEntityLst(sets.ToArray());
        }
        /// <summary>
        /// Saves via ModifyEntityAndSendLastVersionMsg only when the record is new or the weight
        /// differs, stamping ManualWeightSetTime with current UTC ticks.
        /// </summary>
        public static GoodsWeightEntity2 SetWeightKg(string nick, long numiid, double kg)
        {
            var iwei = GetEntity(nick, numiid);
            bool isNew = false;
            if (iwei == null)
            {
                iwei = Common.EntityHelper.Create<GoodsWeightEntity2>(EaseTalkClientServerShare.TbNickHelper.ConvertNickToShopDbAccount(nick));
                iwei.NumIid = numiid;
                isNew = true;
            }
            if (isNew || iwei.ManualWeightKg != kg)
            {
                iwei.ManualWeightKg = kg;
                iwei.ManualWeightSetTime = BatTime.NowUtcTicks;
                Common.DbHelper.ModifyEntityAndSendLastVersionMsg(iwei);
            }
            return iwei;
        }
        /// <summary>
        /// Nothing is saved; changed records are appended to lst for the caller. An existing record
        /// changes only if its set time is not later than notlaterthan, so with the default 0 only
        /// never-set records are overwritten. Example: set time 100 with notlaterthan 80 is
        /// skipped; with 120 it is updated and stamped 120.
        /// </summary>
        public static GoodsWeightEntity2 SetWeightKg(string nick, long numiid, double kg, List<EaseTalkClientServerShare.Entity.EaseTalkEntityBase> lst, long notlaterthan = 0)
        {
            var iwei = GetEntity(nick, numiid);
            bool isNew = false;
            if (iwei == null)
            {
                iwei = Common.EntityHelper.Create<GoodsWeightEntity2>(EaseTalkClientServerShare.TbNickHelper.ConvertNickToShopDbAccount(nick));
                iwei.NumIid = numiid;
                isNew = true;
            }
            if (isNew || (iwei.ManualWeightKg != kg && iwei.ManualWeightSetTime <= notlaterthan))
            {
                iwei.ManualWeightKg = kg;
                iwei.ManualWeightSetTime = notlaterthan > 0 ? notlaterthan : BatTime.NowUtcTicks;
                lst.Add(iwei);
            }
            return iwei;
        }

        /// <summary>
        /// Records are keyed by this converted account, while GetWeightKg sends download requests
        /// under TbNickHelper.GetMainPart instead.
        /// </summary>
        public static string IProc_Nick(string nick)
        {
            return EaseTalkClientServerShare.TbNickHelper.ConvertNickToShopDbAccount(nick);
        }
        public static GoodsWeightEntity2 GetEntity(string nick, long numiid)
        {
            return Common.DbHelper.GetEntity<GoodsWeightEntity2>(IProc_Nick(nick), a => a.NumIid == numiid);
        }
        /// <summary>
        /// Returns null when the item has no record or its Tag is empty.
        /// </summary>
        public static GoodsAdvInfo GetAdvInfo(string nick, long numiid)
        {
            GoodsAdvInfo downTime = null;
            GoodsWeightEntity2 gwe = GetEntity(nick, numiid);
            if (gwe != null)
                downTime = gwe.GetAdvInfo();
            return downTime;
        }
        /// <summary>
        /// Values of 1 or more stay in kilograms with at most three decimals, cut rather than
        /// rounded (1.23456 gives "1.234"); values from 0 up to 1 become truncated whole grams
        /// (0.25 gives "250"); negatives give an empty string. No unit is appended.
        /// </summary>
        public static string GetWeightKgStringD(double kg)
        {
            string str = "";
            if (kg >= 1)
            {
                str = kg.ToString();
                int dot = str.IndexOf('.');
                if (dot >= 0)
                {
                    int decimals = str.Length - dot - 1;
                    if (decimals > 3)
                    {
                        decimals -= 3;
                        str = str.Substring(0, str.Length - decimals);
                    }
                }
                str += "";
            }
            else if (kg >= 0)
            {
                str = (int)(kg * 1000) + "";
            }
            return str;
        }
    }
}
