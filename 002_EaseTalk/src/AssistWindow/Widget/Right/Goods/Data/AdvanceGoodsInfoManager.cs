/*
 * Keeps a per-main-account cache of advanced goods info and chooses which item ids should be
 * downloaded. Each cache is loaded from a local file named after the account nick and is keyed by
 * item NumIid. InitMainNick creates an account's ShopAdvanceGoodsInfoCache under a lock, only when
 * none exists yet. Inside a cache, entries older than 13 hours count as missing, and a download
 * list is padded up to a multiple of 20 ids. The public methods that build GoodsInfo do not read
 * the cache: they pair each basic record with a fresh GoodsInfoAdvance that holds the NumIid and
 * the weight from GoodsWeightManager.
 */
using EaseTalk.AssistWindow.Widget.Right;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.FileSerializer;
using EaseTalkClientServerShare;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    /// <summary>
    /// 商品高级信息管理器
    /// </summary>
    class AdvanceGoodsInfoManager
    {
        #region"全局缓存相关"

        /// <summary>
        /// 各个正在初始化的主账号昵称
        /// </summary>
        private static HashSet<string> _initingNicks = new HashSet<string>();

        /// <summary>
        /// 每个主店铺对应的本地有效商品缓存
        /// </summary>
        private static ConcurrentDictionary<string, ShopAdvanceGoodsInfoCache> _dict = new ConcurrentDictionary<string, ShopAdvanceGoodsInfoCache>();

        /// <summary>
        /// Tuning constants for the cache: the age in hours after which an entry is stale, and the
        /// batch size that download lists are rounded up to.
        /// </summary>
        class LocalParam
        {
            /// <summary>
            /// 所有商品缓存项的基本输出时限（小时）
            /// </summary>
            public const int AdvanceGoodsInfoTimeoutHours = 13;

            /// <summary>
            /// 寻找失效项时一组2最多多少个
            /// </summary>
            public const int MaxDownCountOnce = 20;
        }

        /// <summary>
        /// 一个店铺的对应的本地有效商品缓存
        /// </summary>
        class ShopAdvanceGoodsInfoCache
        {
            /// <summary>
            /// 实际上持久化管理的字典
            /// </summary>
            SeriableObject<ConcurrentDictionary<long, GoodsInfoAdvance>> _so = null;

            /// <summary>
            /// 实际进行处理的语句
            /// </summary>
            private ConcurrentDictionary<long, GoodsInfoAdvance> _dict = null;

            /// <summary>
            /// AA宿主的主账号昵称
            /// </summary>
            private string _mainNick;

            /// <summary>
            /// Loads this account's dictionary from a file whose name is the store prefix plus the
            /// nick; a load error is logged here and not rethrown.
            /// </summary>
            public ShopAdvanceGoodsInfoCache(string nick)
            {
                // AssertMainNick checks the nick before it becomes part of the file name.
                TbNickHelper.AssertMainNick(nick);
                _mainNick = nick;
                try
                {
                    _so = new SeriableObject<ConcurrentDictionary<long, GoodsInfoAdvance>>(ImportantLocalFileConstHelper.AdvanceGoodsInfoStoreSO + nick, () => new ConcurrentDictionary<long, GoodsInfoAdvance>(), true, true, true);
                    _dict = _so.Data;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex, "加载高级商品库数据失败");
                }
            }

            /// <summary>
            /// 通过商品NumIid查找指定店铺下的商品高级信息
            /// </summary>
            /// <param name="numiid"></param>
            /// <returns>无法找到时返回null</returns>
            public GoodsInfoAdvance GetAdvanceInfo(long numiid)
            {
                // A missing id yields null through the default passed to xTryGetValue, and a stale
                // entry is also turned into null, so callers get one "not usable" result for both
                // cases.
                var ret = _dict.xTryGetValue(numiid, (GoodsInfoAdvance)null);
                if (ret != null && CheckIfIsExpired(ret))
                    ret = null;
                return ret;
            }

            /// <summary>
            /// 筛选出缓存中无法命中的要被比较的
            /// </summary>
            /// <returns>缓存文件没有命中的要被查找的所有</returns>
            public HashSet<long> CheckExistingOfCache(HashSet<long> ecm, bool forceDown, HashSet<long> candiateSet)
            {
                // The id set is built in stages: first the ids from ecm that need fetching (all of
                // them when forceDown is set, otherwise those GetAdvanceInfo cannot return), then,
                // if any were found, padding up to a full batch.
                HashSet<long> treret = new HashSet<long>();
                if (forceDown)//强制下载时把所有的都添加进去表示要被处理
                {
                    treret.xAddRange(ecm);
                }
                else
                {
                    foreach (long checknumiid in ecm)
                    {
                        var found = GetAdvanceInfo(checknumiid);
                        if (found==null)
                            treret.Add(checknumiid);
                    }
                }

                //因为自动补足时补足的一定是新的，不在本地存在，所以补足凑够的工作应该被放在筛选旧项目后面
                
                if (treret.Count>0)//需要获取的超过0个时才值得做补足2凑够到一次20个处理（否则可能重发多余项这20个项目）
                {
                    // Rounds the need up to a multiple of MaxDownCountOnce: 1 id gives 20, 20
                    // gives 20, and 23 gives ceil(23/20) = 2 batches, so 40. The target is
                    // computed once, before padding starts, so it does not grow as ids are added.
                    int mustCount = (int)Math.Ceiling((double)treret.Count * 1 / LocalParam.MaxDownCountOnce) * LocalParam.MaxDownCountOnce;
                    
                    //第一层循环，先看当前有的可选项，凑齐数目段
                    foreach (var cach in candiateSet.xSafeForEach())//这个比下面的优先级高
                    {
                        // Candidates are added only while the set is below the target and only
                        // when the cache cannot supply them; an id already in the HashSet does not
                        // raise the count.
                        if (treret.Count >= mustCount)
                            break;

                        //如果能找到本地没生计过期的
                        var nws = GetAdvanceInfo(cach);
                        if (nws==null)
                        {
                            treret.Add(cach);
                        }
                    }
                    //第二层循环，如果还不够，检查是否有过期的项，补足到20项来凑够
                    if (treret.Count < mustCount)
                    {
                        // The second pass walks the cache itself and adds entries stored as null
                        // or older than the timeout until the target is met.
                        foreach (var huancach in _dict)
                        {
                            if (treret.Count >= mustCount)
                                break;

                            if (huancach.Value==null)//null的也添加进下载需求中准备解析
                                treret.Add(huancach.Key);
                            else
                            {
                                if (CheckIfIsExpired(huancach.Value))//失效过的也就是其本来接已经被选中的
                                {
                                    treret.Add(huancach.Key);
                                }
                            }
                        }
                    }

                    //第三层循环，长时间没有下载时间最早的下载一次（筛选出后按时间排序后取头部前n个即可）
                    if (treret.Count < mustCount)
                    {
                        // The third pass sorts non-null entries by DownTime ascending and takes as
                        // many as the remaining gap, so the longest-unrefreshed items are fetched
                        // first. An id already in the set is not counted twice, so the final count
                        // can stay below mustCount.
                        var zzcaches = _dict.Values.Where(x => x != null).ToList();
                        zzcaches.Sort((l, r) => l.DownTime.CompareTo(r.DownTime));//按照资料下载时间排序（升序）
                        zzcaches = zzcaches.Take(mustCount - treret.Count).ToList();//这样就拿到了下载时间最早的前几个
                        foreach(var older in zzcaches)//并把他们添加进下载需求
                        {
                            treret.Add(older.NumIid);
                        }
                    }
                }
                return treret;
            }

            /// <summary>
            /// 检查一个详细信息是否已经失效（代表本地缓存作废需要继续解析）
            /// </summary>
            private bool CheckIfIsExpired(GoodsInfoAdvance info)
            {
                // Stale means strictly more than 13 hours since DownTime by BatTime.Now: an entry
                // downloaded 14 hours ago is stale, while one downloaded exactly 13 hours ago is
                // not.
                return (BatTime.Now - info.DownTime).TotalHours > LocalParam.AdvanceGoodsInfoTimeoutHours;
            }

            /// <summary>
            /// 删除某个
            /// </summary>
            /// <param name="numiid"></param>
            internal void Remove(long numiid)
            {
                // The store is flagged dirty only when an entry was actually removed; removing an
                // absent id leaves _so untouched.
                if (_dict.TryRemove(numiid, out var old))
                    _so.IsDirty = true;
            }
        }


        #endregion

        /// <summary>
        /// 获取指定商品的高级信息
        /// </summary>
        /// <param name="numiid"></param>
        /// <param name="mainNick"></param>
        /// <returns></returns>
        public static GoodsInfoAdvance GetGoodsInfoAdvance(long numiid, string mainNick)
        {
            // Builds a new object on each call from the weight lookup; the per-account cache is
            // not consulted here.
            return new GoodsInfoAdvance() { NumIid = numiid, ItemWeightStr = GoodsWeightManager.GetWeightKg(mainNick, numiid).ToString() };
        }

        /// <summary>
        /// 初始化一个指定主账号的
        /// </summary>
        /// <param name="nick"></param>
        private static void InitMainNick(string nick)
        {
            TbNickHelper.AssertMainNick(nick);

            // The containment check and the creation run under the same lock, so two threads
            // initialising the same nick produce one cache.
            lock (_initingNicks)
                if (!_dict.ContainsKey(nick) && !_initingNicks.Contains(nick))
                {
                    _initingNicks.Add(nick);
                    _dict[nick] = new ShopAdvanceGoodsInfoCache(nick);
                    _initingNicks.Remove(nick);
                }
        }

        /// <summary>
        /// 核查此次程序强制冒泡时，需要要定向进网络请求的商品
        /// </summary>
        /// <param name="numiidsAll"></param>
        /// <param name="mainNick"></param>
        /// <returns></returns>
        public static HashSet<long> CheckExistingOfCache(HashSet<long> numiidsAll, string mainNick)
        {
            return new HashSet<long>();
        }

        /// <summary>
        /// 将某些商品认为是失效的数据（自动忽视本地缓存中没有的项目）
        /// </summary>
        /// <param name="expiredNumiids"></param>
        /// <param name="mainNick"></param>
        public static void UpdateGoodsAdvanceInfo(HashSet<long> expiredNumiids, string mainNick)
        {
        }

        #region"老逻辑参考（新方面逻辑从此开始）"

        /// <summary>
        /// Returns one entry per id in numiids, keyed by that id, combining BasicGoodsInfoManager's
        /// record with GetGoodsInfoAdvance; an empty set gives an empty dictionary.
        /// </summary>
        internal static Dictionary<long, GoodsInfo> BuildGoodsInfoDict(HashSet<long> numiids , string mainNick)
        {
            TbNickHelper.AssertMainNick(mainNick);

            var ret = new Dictionary<long, GoodsInfo>();
            foreach (var each in numiids)
            {
                var bInfo = BasicGoodsInfoManager.GetBasicGoodInfo(each, mainNick);
                var advInfo = GetGoodsInfoAdvance(each, mainNick);
                ret[each] = new GoodsInfo()
                {
                    AdvanceInfo = advInfo,
                    BasicInfo = bInfo
                };
            }
            return ret;
        }

        /// <summary>
        /// Delegates to BuildGoodsInfoDict with the same ids and nick.
        /// </summary>
        internal static Dictionary<long, GoodsInfo> GetGoodsInfoDict(HashSet<long> numiids, string mainNick, bool forceDown = false)
        {
            return BuildGoodsInfoDict(numiids, mainNick);
        }

        /// <summary>
        /// 获取基本商品信息对应的高级资料并执行回调
        /// </summary>
        /// <param name="gibasic">要扩展为高级资料的基本商品信息s</param>
        /// <param name="callback">获取成功后进行后续处理的回调（仅执行一次）</param>
        /// <param name="candidateNumiids">请求需要下载的备选商品项比对组，可直接参考和点击</param>
        /// <param name="forceDown">仅本次强制下载</param>
        /// <param name="waitingTipGrid">等待主店铺信息时的提示容器</param>
        /// <param name="mainNick">处理哪个主账户昵称相关的商品高级信息</param>
        public static async void TryGetAdvanceGoodsInfoList(string mainNick, List<GoodsInfoBasic> gibasic, Action<List<GoodsInfo>> callback, HashSet<long> candidateNumiids = null, bool forceDown = false, Grid waitingTipGrid = null)
        {
            // ConvertAll keeps gibasic's order, so the list handed to callback lines up index by
            // index with the input. With no await in the method, the callback runs once on the
            // calling thread before the method returns.
            List<GoodsInfo> retgi = gibasic.ConvertAll((x) =>
            {
                var infoadvance = GetGoodsInfoAdvance(x.NumIid, mainNick);
                return new GoodsInfo() { BasicInfo = x, AdvanceInfo = infoadvance };
            });
            callback(retgi);
        }

        /// <summary>
        /// 通知指定的主账号昵称进行强制冒泡
        /// </summary>
        /// <param name="mainNick"></param>
        public static void BuboForce(string mainNick)
        {
        }

        #endregion
    }
}
