/*
 * Schedules background downloads of goods weight records for a seller nick and decides when a
 * local record is stale. Callers go through DownWeight炒作权重, DownWeightIfExpired or
 * DownWeightForGoodsList. These queue a LongRunning task that holds _downSynObj, builds a batch of
 * iids (the requested ones first, then padded toward 20 with the least recently downloaded) and
 * hands it to DownGoodsWeight. On the first such call in the process, a one-time check can instead
 * start a full download of every goods item, if the local database holds no weight record for the
 * nick. _downingSet and _isDowningAll together tell callers which iids are already being fetched,
 * so those are not queued again. After each fetch that returns items, manual weights are copied
 * from GoodsWeightEntity records when no GoodsWeightEntity2 record has one.
 */
using EaseTalk.Common;
using EaseTalkClientServerShare.Entity;
using ErenLib;
using ErenLib.Collection;
using ErenLib.Db.Sqlite;
using ErenLib.Extensions;
using ErenLib.Misc;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>
    /// 商品重量下载管理器。
    /// </summary>
    internal static partial class GoodsWeightDownMgr
    {
        /// <summary>
        /// Base lifetime in hours of a downloaded weight before ShouldRefreshWeight treats it as
        /// stale; GoodsWeightExpireHour can lower it and adds random spread.
        /// </summary>
        const int GoodsWeightExpireHoursBase = 120;
        static double _goodsWeightExpireHour = 0;
        //尝试放空时的日期值
        static DateTime _date4null = new DateTime(2020, 3, 27);
        static Timeoutable<int> _xx = new Timeoutable<int>(60 * 1000, GoodsWeightExpireHour);
        /// <summary>
        /// 动态过期小时数
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static int GoodsWeightExpireHour()
        {
            // The result is the base scaled by (1 + RandomEx.Next). With the base of 120 and a
            // random value of 0.25 it is 150 hours. When QnHelper.Detected.IsRunning() is true the
            // base becomes 3, so the same value gives (int)3.75 = 3. If anything throws, the value
            // reached so far is returned: 120, or 3 without spread.
            int h = GoodsWeightExpireHoursBase;
            try
            {
                if (EaseTalk.Common.QnHelper.Detected.IsRunning())
                    h = 3;
                h = (int)(h * (1 + ErenLib.Extensions.RandomEx.Next));
            }
            catch (Exception exc)
            {
                Log.Exception(exc, "GoodsWeightExpireHour");
            }
            return h;
        }

        /// <summary>
        /// 判断应否下载拾宝网上的最新重量为本地重量
        /// </summary>
        /// <param name="downTime">本地重量成功下载时间</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ShouldRefreshWeight(DateTime? downTime)
        {
            // A missing download time is replaced by the fixed _date4null date, so an item never
            // downloaded is judged like one fetched on that day.
            if (downTime == null) downTime = _date4null;
            // Any download older than the global Params.Goods.RefreshTime is stale regardless of
            // age. Otherwise the item is stale once more hours than the randomised lifetime have
            // passed. The lifetime is recomputed on every call, so separate items expire at
            // different times.
            if (downTime.Value < Params.Goods.RefreshTime)
                return true;
            int expireHour = GoodsWeightExpireHour();
            return downTime.Value.xIsTimeElapseMoreThanHours(expireHour);
        }

        /// <summary>
        /// 下载指定商品的重量
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DownWeight炒作权重(string mainNick, long numIid)
        {
            // Gives the one-time full download a chance to start first. This returns at once, and
            // only the first call in the process does any checking.
            TryDownAllWeightForMainNickAsync(mainNick);
            // While a full download runs, IsInDownSet is true for every iid, so no single-item
            // request is queued then. The requested iid is sent as a one-element set, and
            // GetIidsToDown pads it with the oldest other items.
            if (!IsInDownSet(numIid))
            {
                DownGoods权重IfNeeded(mainNick, new HashSet<long>() { numIid });
            }
        }

        /// <summary>
        /// 商品不在下载中且重量已过期时，下载其重量
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DownWeightIfExpired(string mainNick, long numIid, GoodsWeightEntity2 weight, GoodsAdvInfo adv)
        {
            bool shouldDown;
            // An iid that is already being downloaded is skipped without consulting its download
            // time.
            if (!IsInDownSet(numIid))
                shouldDown = ShouldRefreshWeight(adv?.DownTime);
            else
                shouldDown = false;
            if (shouldDown)
            {
                DownWeight炒作权重(mainNick, numIid);
            }
        }

        /// <summary>
        /// 下载两组商品中已过期的重量，并最多等待指定的毫秒数
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void DownWeightForGoodsList(List<GoodsInfoBasic> goodsList, IEnumerable<GoodsInfoBasic> moreGoods, string mainNick, int waitMs = 1000)
        {
            // The second list is examined only when the first yields at least one iid; an empty
            // first result means nothing is downloaded and no wait happens. GetExpiredIids selects
            // the items for which GoodsWeightEntity2Ex.IsDown reports true, and 0 means no cap.
            HashSet<long> iids = GetExpiredIids(goodsList, mainNick, 0);
            if (iids.Count > 0)
            {
                HashSet<long> moreIids = GetExpiredIids(moreGoods, mainNick, 0);
                iids.xAddRange(moreIids);
                DownAndWait(iids, waitMs, mainNick);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DownAndWait(HashSet<long> iids, int waitMs, string mainNick)
        {
            // A null or empty set returns without starting a task.
            if (iids.xIsNullOrEmpty()) return;
            var mres = new System.Threading.ManualResetEventSlim(false);
            DownGoods权重IfNeeded(mainNick, iids, mres);
            // The background task sets mres after its batch finishes, so this blocks for at most
            // waitMs and returns earlier when the download ends. With waitMs of 0 or less the
            // caller does not wait. If the task throws before Set, the wait runs to its timeout.
            if (waitMs > 0) mres.Wait(waitMs);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static HashSet<long> GetExpiredIids(IEnumerable<GoodsInfoBasic> goods, string mainNick, int maxCount = 0)
        {
            // Duplicate iids across goods collapse in the set. With maxCount 3 the loop stops
            // after the third distinct match, while 0 or less scans every item.
            HashSet<long> r = new HashSet<long>();
            foreach (var g in goods)
            {
                var weight = GoodsWeightManager.GetEntity(mainNick, g.NumIid);
                if (GoodsWeightEntity2Ex.IsDown(weight))
                {
                    r.Add(g.NumIid);
                    if (maxCount > 0 && r.Count >= maxCount)
                        break;
                }
            }
            return r;
        }

        #region 炒作權重下載管理器

        /// <summary>
        /// 要下載的商品編號的hash
        /// </summary>
        static ConcurrentHashSet<long> _downingSet = new ConcurrentHashSet<long>();
        /// <summary>
        /// 正在下載全部
        /// </summary>
        static bool _isDowningAll = false;
        /// <summary>
        /// 下载时的锁
        /// </summary>
        static object _downSynObj = new object();

        /// <summary>
        /// The first TryDownAllWeight call sets this whatever its outcome and for whichever nick,
        /// so the full-download check runs at most once per process.
        /// </summary>
        static bool _hadCheckWeightInit = false;
        /// <summary>
        /// 尝试在后台下载全部商品的重量
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static async void TryDownAllWeightForMainNickAsync(string mainNick)
        {
            // TryDownAllWeight is a gate checked outside the lock. The task then repeats the check
            // under _downSynObj through TryDownAllWeight2, since another batch may have written
            // records in the meantime.
            if (TryDownAllWeight(mainNick))
            {
                Task.Factory.StartNew(() =>
                {
                    lock (_downSynObj)
                    {
                        if (TryDownAllWeight2(mainNick))
                        {
                            // While this flag is true, IsInDownSet reports every iid as busy. The
                            // finally resets it even when the download throws, so single-item
                            // downloads resume afterwards.
                            _isDowningAll = true;
                            try
                            {
                                DownAllGoodsWeightFromTaobao(mainNick);
                            }
                            finally
                            {
                                _isDowningAll = false;
                            }
                        }
                    }
                }, TaskCreationOptions.LongRunning);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryDownAllWeight(string mainNick)
        {
            bool isok = false;
            if (!_hadCheckWeightInit)
            {
                _hadCheckWeightInit = true;
                // Any existing weight record in the nick's local database makes the full download
                // unnecessary. That result is persisted, so later runs skip this query.
                if (!_isDowningAll && !LocalParams.IsDownAllDone(mainNick))
                {
                    var dbWeight = DbHelper.FindFirst<GoodsWeightEntity2>(GoodsWeightManager.IProc_Nick(mainNick), weight => weight != null, true);
                    if (dbWeight == null)
                    {
                        isok = true;
                    }
                    else
                    {
                        LocalParams.SetDownAllDone(mainNick, true);
                    }
                }
            }
            return isok;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryDownAllWeight2(string mainNick)
        {
            bool isok = false;
            if (!_isDowningAll && !LocalParams.IsDownAllDone(mainNick))
            {
                var dbWeight = DbHelper.FindFirst<GoodsWeightEntity2>(GoodsWeightManager.IProc_Nick(mainNick), weight => weight != null, true);
                if (dbWeight == null)
                {
                    // The local store is queried a second time after
                    // DbSyner.VerifyIsOkAssertWhenNot(false). The full download proceeds only if
                    // both queries find no record, and any record found marks the nick as done.
                    Common.Db.DbSyner.VerifyIsOkAssertWhenNot(false);
                    dbWeight = DbHelper.FindFirst<GoodsWeightEntity2>(GoodsWeightManager.IProc_Nick(mainNick), weight => weight != null, true);
                    isok = dbWeight == null;
                }
                if (!isok)
                {
                    LocalParams.SetDownAllDone(mainNick, true);
                }
            }
            return isok;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test()
        {
            try
            {
                // Runs DownWeight炒作权重 for one fixed iid under the main part of Params.TestSeller
                // and traces success; exceptions are only logged.
                var mainNick = EaseTalkClientServerShare.TbNickHelper.GetMainPart(Params.TestSeller);
                DownWeight炒作权重(mainNick, 522835567748);
                Util.WriteTrace("测试OK");

            }
            catch (Exception exc)
            {
                Log.Exception(exc);
            }
        }

        /// <summary>
        /// 下载所有商品重量（淘宝网为准）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DownAllGoodsWeightFromTaobao(string mainNick)
        {
            //1.获取所有商品的iid
            try
            {
                Log.Info("开始获取全部商品的Iid");
                // A null goods list is turned into an exception so it is logged by the same catch
                // as other failures; nothing is rethrown to the caller.
                var toDownInfoList = BasicGoodsInfoManager.UseAllGoodsInfoSync(mainNick, false);
                if (toDownInfoList != null)
                {
                    var toDownIids = toDownInfoList.Select(t => t.NumIid);
                    var toDownHash = HashSetEx.Create(toDownIids);
                    if (toDownHash.Count > 0)
                    {
                        // The done flag is stored only when at least one item detail came back. An
                        // empty result leaves the nick eligible for a full download in a later
                        // process.
                        int downCount = DownGoodsWeight(mainNick, toDownHash, true);
                        if (downCount > 0)
                        {
                            LocalParams.SetDownAllDone(mainNick, true);
                            Log.Info("结束获取全部商品的Iid");
                        }
                    }
                }
                else
                {
                    throw new Exception("在检索原始商品的序号时出错");
                }
            }
            catch (Exception exc)
            {
                Log.Exception(exc, "DownAllGoodsWeightFromTaobao报错");
                return;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int DownGoodsWeight(string mainNick, HashSet<long> iidSet, bool isFirstOne)
        {
            int r = 0;
            // The iids stay in _downingSet for the whole fetch so concurrent callers skip them.
            // The finally removes them even if the fetch or the database update throws.
            AddToDownSet(iidSet);
            try
            {
                var itemList = EaseTalk.TopApi.Goods.ItemsSellerListGet.DownGoodsDetail(mainNick, iidSet);
                // A null result counts as zero, which skips the update and the manual-weight
                // restore.
                r = itemList?.Count ?? 0;
                if (r > 0)
                {
                    GoodsWeightManager.UpdateWeight(itemList, mainNick);
                    // Manual weights are restored only after UpdateWeight has written the fresh
                    // records, so the restore writes over them.
                    RestoreManualWeights(GoodsWeightManager.IProc_Nick(mainNick));
                    if (r > 30)
                        EaseTalk.Common.Db.DbSyner.Start(true);//把本地增加的重量数据上传到服务器。异步操作
                }
            }
            finally
            {
                RemoveFromDownSet(iidSet);
            }
            return r;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RestoreManualWeights(string dbKey)
        {
            // Manual values are copied from the GoodsWeightEntity records only when no
            // GoodsWeightEntity2 record has a manual set time. Once any record has one, nothing is
            // copied.
            if (!HasManualWeight(dbKey))
            {
                var tList = GetManualWeightList(dbKey);
                ApplyManualWeights(tList, dbKey);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ApplyManualWeights(List<GoodsWeightEntity> gWeightEntityList, string dbKey)
        {
            List<EaseTalkClientServerShare.Entity.EaseTalkEntityBase> list = new List<EaseTalkClientServerShare.Entity.EaseTalkEntityBase>();
            // Each manual record is matched to a GoodsWeightEntity2 by NumIid, and records with no
            // match are skipped. All matched records are saved in one SaveRecords call, which also
            // runs with an empty array.
            foreach (var o in gWeightEntityList)
            {
                var gt = DbHelper.FindFirst<GoodsWeightEntity2>(dbKey, t => t.NumIid == o.NumIid, true);
                if (gt != null)
                {
                    gt.ManualWeightKg = o.ManualWeightKg;
                    gt.ManualWeightSetTime = o.ManualWeightSetTime;
                    list.Add(gt);
                }
            }
            DbHelper.SaveRecords(list.ToArray());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<GoodsWeightEntity> GetManualWeightList(string dbKey)
        {
            // A set time greater than zero marks a record as having a manual weight.
            return DbHelper.GetAllRecord<GoodsWeightEntity>(dbKey, t => t.ManualWeightSetTime > 0, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool HasManualWeight(string dbKey)
        {
            bool isok = false;
            // The callback visits every record, and the flag only ever moves from false to true.
            DbHelper.DoForAllRecordSp<GoodsWeightEntity2>(t =>
            {
                if (!isok && t.ManualWeightSetTime > 0)
                    isok = true;
            }, dbKey, true);
            return isok;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static HashSet<long> GetIidsToDown(string mainNick, HashSet<long> needNext)
        {
            HashSet<long> r = new HashSet<long>();
            r.xAddRange(needNext);
            // The batch target is 20. With one requested iid, rc is 19, so up to 19 more iids are
            // added. With 20 or more requested, no others are added and the batch can exceed 20.
            int rc = 20 - r.Count;
            if (rc > 0)
            {
                var goodsList = BasicGoodsInfoManager.UseAllGoodsInfoSync(mainNick, false);
                var goodsList2t = new List<Tuple<long, DateTime>>();
                // Goods already being fetched are left out, and the rest are ordered by
                // GetGoodsWeightDownTime ascending. Items with no local entity (DateTime.MinValue)
                // come first, then those without a download time (_date4null), then the oldest
                // downloads. Requested iids that are picked again collapse in the set.
                foreach (var v in goodsList)
                {
                    var iid = v.NumIid;
                    if (!IsInDownSet(iid))
                    {
                        var downTime = GetGoodsWeightDownTime(mainNick, iid);
                        goodsList2t.Add(Tuple.Create(iid, downTime));
                    }
                }
                var orderList = goodsList2t.OrderBy(x => x.Item2).Take(rc);
                r.xAddRange(orderList.Select(y => y.Item1));
            }
            return r;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DateTime GetGoodsWeightDownTime(string mainNick, long iid)
        {
            // MinValue for a missing entity puts the item at the front of the queue. DateTime.Now
            // after an error puts it at the back, so a failing item is not picked first.
            DateTime r = DateTime.MinValue;
            try
            {
                var wei = GoodsWeightManager.GetEntity(mainNick, iid);
                if (wei != null)
                {
                    var adv = wei.GetAdvInfo();
                    if (adv?.DownTime == null)
                        r = _date4null;
                    else
                        r = adv.DownTime.Value;
                }
            }
            catch (Exception exc)
            {
                r = DateTime.Now;
                Log.Exception(exc, "GetGoodsWeightDownTime");
            }
            return r;
        }

        static bool IsInDownSet(long iid)
        {
            // Reports every iid as busy while a full download runs.
            return _isDowningAll || _downingSet.Contains(iid);
        }

        /// <summary>
        /// 之前执行的部分
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddToDownSet(HashSet<long> iidSet)
        {
            foreach (var v in iidSet)
                _downingSet.Add(v);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RemoveFromDownSet(HashSet<long> iidSet)
        {
            foreach (var v in iidSet)
                _downingSet.Remove(v);
        }
        #endregion

        /// <summary>
        /// 在后台线程中下载指定商品及最久未下载商品的重量，完成后通知mres
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void DownGoods权重IfNeeded(string mainNick, HashSet<long> needIidSet, System.Threading.ManualResetEventSlim mres = null)
        {
            // Runs on a LongRunning task. _downSynObj serializes it with other batches and with
            // the full download, so a batch waits while a full download holds the lock. The batch
            // is built inside the lock so that IsInDownSet and the download times reflect finished
            // work. mres is set whether or not any iid was downloaded.
            Task.Factory.StartNew(() =>
            {
                lock (_downSynObj)
                {
                    needIidSet = GetIidsToDown(mainNick, needIidSet);
                    if (!needIidSet.xIsNullOrEmpty())
                    {
                        DownGoodsWeight(mainNick, needIidSet, false);
                    }
                    mres?.Set();
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Persists the per-nick full-download-done flag in PersistentParams under one shared key,
        /// with the nick as the second key; an unset flag reads as false.
        /// </summary>
        private class LocalParams
        {
            const string DownAllDoneKey = "GoodsWeightDownAllDone";

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static void SetDownAllDone(string mainNick, bool done = true)
            {
                PersistentParams.TrySaveParam2Key(DownAllDoneKey, mainNick, done);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static bool IsDownAllDone(string mainNick)
            {
                return PersistentParams.GetParam2Key(DownAllDoneKey, mainNick, false);
            }
        }
    }
}
