using EaseTalk.Common;
using EaseTalkClientServerShare;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.FileSerializer;
using static EaseTalk.Common.Params;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using OrderState = EaseTalk.Common.Params.Coupon.OrderState;

namespace EaseTalk.AssistWindow.Widget.Right.CouponNs
{
    class CouponManager
    {
        private class Cache
        {
            private static ConcurrentDictionary<string, OneShopCache> _dict;
            private static SeriableObject<ConcurrentDictionary<string, OneShopCache>> _so;

            static Cache()
            {
                try
                {
                    _so = new SeriableObject<ConcurrentDictionary<string, OneShopCache>>("Cache.Coupons.dat", () =>
                    {
                        return new ConcurrentDictionary<string, OneShopCache>();
                    }, true, true, true);
                    _dict = _so.Data;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }

            /// <summary>
            /// 是否有缓存的优惠券
            /// </summary>
            /// <param name="sellerMain"></param>
            /// <returns></returns>
            public static bool HasCachedCoupon(string sellerMain)
            {
                var ret = false;
                try
                {
                    var list = GetCoupons(sellerMain);
                    if (list.xCount() > 0)
                    {
                        ret = true;
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                return ret;
            }

            public static void RefreshIfTimeout(string sellerMain)
            {
                var cache = _dict.xTryGetValue(sellerMain);
                if (cache?.IsTimeout ?? false)
                {
                    RefreshAsync(sellerMain);
                }
            }

            private static void RefreshAsync(string sellerMain)
            {
                Task.Factory.StartNew(() => RefreshData(sellerMain), TaskCreationOptions.LongRunning);
            }

            public static bool Contains(string sellerMain)
            {
                return _dict.ContainsKey(sellerMain);
            }

            public static bool ContainsAllCoupons(string sellerMain, List<Top.Api.Domain.Activity> activities)
            {
                var ret = false;
                if (activities.xIsNullOrEmpty())
                {
                    ret = _dict.ContainsKey(sellerMain);
                }
                else
                {
                    if (_dict.ContainsKey(sellerMain))
                    {
                        var cache = _dict[sellerMain];
                        ret = true;
                        foreach (var item in activities)
                        {
                            if (!cache.Dict.ContainsKey(item.CouponId))
                            {
                                ret = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        ret = false;
                    }
                }
                return ret;
            }

            public static void Update(string sellerMain, List<Top.Api.Domain.Activity> alist)
            {
                var cache = _dict[sellerMain];
                foreach (var activity in alist)
                {
                    var cpid = activity.CouponId;
                    cache.Dict[cpid].UpdateActivity(activity);
                }
                cache.RemoveDiedCoupon(alist);
                cache.ActivityUpdateTime = BatTime.Now;
                cache.RemoveUnavailable();
                _dict[sellerMain] = cache;

                _so.IsDirty = true;
            }

            public static void Update(string sellerMain, List<Top.Api.Domain.Activity> alist, List<Top.Api.Domain.Coupon> clist)
            {
                var cache = _dict.xTryGetValue(sellerMain, new OneShopCache
                {
                    SellerMain = sellerMain
                });
                foreach (var activity in alist)
                {
                    var cpid = activity.CouponId;
                    if (cache.Dict.ContainsKey(cpid))
                    {
                        cache.Dict[cpid].UpdateActivity(activity);
                    }
                    else
                    {
                        var coupon = clist.FirstOrDefault(x => x.CouponId == cpid);
                        if (coupon != null)
                        {
                            var myCoupon = new MyCoupon2(coupon, activity);
                            cache.Dict[cpid] = myCoupon;
                        }
                        else
                        {
                            Log.Error($"无法找到优惠券{cpid}", "退出程序自动删除文件", "CouponManager.cs", 368);

                        }
                    }
                }
                cache.ActivityUpdateTime = BatTime.Now;
                cache.RemoveDiedCoupon(alist);
                cache.RemoveUnavailable();
                _dict[sellerMain] = cache;

                _so.IsDirty = true;
            }

            public static void MarkDirty()
            {
                _so.IsDirty = true;
            }

            public static List<MyCoupon2> GetCoupons(string sellerMain)
            {
                var oneCache = _dict.xTryGetValue(sellerMain);
                return oneCache != null ? oneCache.Dict.Values.ToList() : null;
            }

            /// <summary>
            /// 获取更新时间
            /// </summary>
            /// <param name="sellerMain"></param>
            /// <returns></returns>
            internal static DateTime? GetUpdateTime(string sellerMain)
            {
                var oneCache = _dict.xTryGetValue(sellerMain);
                return oneCache?.ActivityUpdateTime;
            }

            /// <summary>
            /// 删除缓存
            /// </summary>
            /// <param name="sellerMain"></param>
            internal static void Clear(string sellerMain)
            {
                _dict.xTryRemove(sellerMain);
            }
        }

        private class OneShopCache
        {
            public string SellerMain;
            public ConcurrentDictionary<long, MyCoupon2> Dict = new ConcurrentDictionary<long, MyCoupon2>();
            public DateTime ActivityUpdateTime;
            public bool IsTimeout => ActivityUpdateTime.Diff().TotalHours > 12;

            /// <summary>
            /// 删除失效优惠券
            /// </summary>
            /// <param name="alist"></param>
            internal void RemoveDiedCoupon(List<Top.Api.Domain.Activity> alist)
            {
                try
                {
                    if (alist.xIsNullOrEmpty() || Dict.xIsNullOrEmpty()) return;
                    var idHash = HashSetEx.Create(alist.Select(x => x.CouponId));
                    var ret = new ConcurrentDictionary<long, MyCoupon2>();
                    foreach (var myCoupon in Dict)
                    {
                        if (idHash.Contains(myCoupon.Key))
                        {
                            ret[myCoupon.Key] = myCoupon.Value;
                        }
                    }
                    Dict = ret;
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }

            /// <summary>
            /// 移除已领取和失效的优惠券
            /// </summary>
            internal void RemoveUnavailable()
            {
                var dict = new ConcurrentDictionary<long, MyCoupon2>();
                foreach (var item in Dict)
                {
                    if (item.Value.Status == "AVAILABLE" && item.Value.DayLeft > 0 && item.Value.CountLeft > 0)
                    {
                        dict[item.Key] = item.Value;
                    }
                }
                Dict = dict;
            }
        }

        private static object _downSynObj = new object();
        private static ConcurrentDictionary<string, OrderState> _orderStateDict = new ConcurrentDictionary<string, OrderState>();
        private static ConcurrentDictionary<string, DateTime> _refreshDict = new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// 获取某店铺优惠券下单状态
        /// </summary>
        /// <param name="sellerMain"></param>
        /// <returns></returns>
        public static OrderState GetOrderState(string sellerMain)
        {
            if (!_orderStateDict.ContainsKey(sellerMain))
            {
                if (Cache.Contains(sellerMain))
                {
                    _orderStateDict[sellerMain] = OrderState.Ordered;
                    Cache.RefreshIfTimeout(sellerMain);
                }
                else
                {
                    RefreshData(sellerMain);
                }
            }
            return _orderStateDict[sellerMain];
        }

        /// <summary>
        /// 获取可使用优惠券
        /// </summary>
        /// <param name="cGoods"></param>
        /// <returns></returns>
        public static List<MyCoupon2> GetUsableCoupons(string cGoods, out HashSet<long> fullHash, out HashSet<long> AmountLimitHash, out HashSet<long> gradeHash)
        {
            var buyerMain = EaseTalkClientServerShare.TbNickHelper.GetMainPart(cGoods);
            var list = GetCoupons(buyerMain);

            var retList = new List<MyCoupon2>();

            CalcFullHash(cGoods, list, out fullHash, out AmountLimitHash, out gradeHash);
            var hide = Coupon.IsHide(cGoods);
            foreach (var item in list.xSafeForEach())
            {
                var den = item.Denominations / 100;
                if (fullHash.Contains(den)
                    && item.CountLeft > 0
                    && item.DayLeft > 0
                    && (!hide || (item.HideForSeller?.Contains(cGoods) != true
                    && !Coupon.IsActivityBanned(buyerMain, item.ActivityId))))
                {
                    retList.Add(item);
                }
            }

            retList.Sort((l, r) => l.Denominations.CompareTo(r.Denominations));
            return retList;
        }

        private static bool HasCountLeft(MyCoupon2 coupon)
        {
            return coupon.TotalCount - coupon.AppliedCount > 0;
        }

        private static void CalcFullHash(string cGoods, List<MyCoupon2> coupons, out HashSet<long> fullHash, out HashSet<long> amountLimitHash, out HashSet<long> gradeHash)
        {
            fullHash = new HashSet<long>();
            amountLimitHash = new HashSet<long>();
            gradeHash = new HashSet<long>();

            if (!coupons.xIsNullOrEmpty())
            {
                var amounts = GetAmounts(coupons);
                var momeyLimit = GetMoneyLimit(cGoods);
                foreach (var amount in amounts)
                {
                    if (amount > momeyLimit)
                    {
                        gradeHash.Add(amount); //机型限制
                    }
                    else if (Coupon.IsAmountUsable(cGoods, amount))
                    {
                        fullHash.Add(amount); //已满足条件
                    }
                    else
                    {
                        amountLimitHash.Add(amount); //未满足条件
                    }
                }
            }
        }

        private static long GetMoneyLimit(string cGoods)
        {
            var momeyLimit = 1000L;
            if (!QnHelper.Auth.MPFFKJOBKLJJMDBCGGAFCFNGIBDDDLALPAKF(cGoods, null))
            {
                momeyLimit = Coupon.GetSellerMaxCountProhibit(EaseTalkClientServerShare.TbNickHelper.GetMainPart(cGoods));
            }

            return momeyLimit;
        }

        private static HashSet<long> GetAmounts(List<MyCoupon2> coupons)
        {
            return HashSetEx.Create(coupons.Select(x => x.Denominations / 100));
        }

        /// <summary>
        /// 获取更新时间
        /// </summary>
        /// <param name="sellerMain"></param>
        /// <returns></returns>
        internal static DateTime? GetUpdateTime(string sellerMain)
        {
            return Cache.GetUpdateTime(sellerMain);
        }

        /// <summary>
        /// 获取优惠券
        /// 获取失败直达下载优惠券
        /// </summary>
        /// <param name="sellerMain"></param>
        /// <returns></returns>
        private static List<MyCoupon2> GetCoupons(string sellerMain)
        {
            var result = Cache.GetCoupons(sellerMain);
            if (result == null)
            {
                RefreshData(sellerMain);
                result = Cache.GetCoupons(sellerMain);
            }
            return result;
        }

        /// <summary>
        /// 刷新缓存写入索引
        /// </summary>
        internal static void MarkDirty()
        {
            Cache.MarkDirty();
        }

        /// <summary>
        /// 强制重新下载
        /// </summary>
        /// <param name="sellerMain"></param>
        public static bool RefreshData(string sellerMain)
        {
            // 查看是否在刷新
            lock (_downSynObj)
            {
                if (!_refreshDict.ContainsKey(sellerMain))
                {
                    _refreshDict[sellerMain] = DateTime.Now;
                }
                else
                {
                    return false;
                }
            }


            var ret = false;
            try
            {
                ret = DownloadCoupons(sellerMain);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            finally
            {
                _refreshDict.xTryRemove(sellerMain);
            }
            return ret;
        }

        /// <summary>
        /// 强制下载优惠券信息
        /// </summary>
        /// <param name="sellerMain"></param>
        /// <returns></returns>
        private static bool DownloadCoupons(string sellerMain)
        {
            var success = true;

            bool? hadOrder = false;
            var coupons = EaseTalk.TopApi.CouponNs.PromotionActivityGet.DownPromotionActivity(sellerMain, out hadOrder);
            LogActivities(coupons, sellerMain);
            if (hadOrder == true)
            {
                _orderStateDict[sellerMain] = OrderState.NotOrder;
                Cache.Clear(sellerMain);
            }
            else if (hadOrder == null)
            {
                // 会话无效 但是热点缓存里有
                _orderStateDict[sellerMain] = Coupon.MENALPOPHIGLMGEIHFOALOINFMADKKIIFCPA(sellerMain) ? OrderState.Ordered : OrderState.NotOrder;
            }
            else
            {
                coupons = coupons.Where(x => x.Status == "AVAILABLE").ToList(); // 只取可用的优惠券
                _orderStateDict[sellerMain] = OrderState.Ordered;
                if (Cache.ContainsAllCoupons(sellerMain, coupons))
                {
                    Cache.Update(sellerMain, coupons);
                }
                else
                {
                    //  获取优惠券详情
                    var coupons2 = EaseTalk.TopApi.CouponNs.PromotionCouponsGet.DownAllPromotionCoupon(sellerMain);
                    LogCoupons(coupons2, sellerMain);
                    if (coupons2 == null)
                    {
                        success = false;
                    }
                    else
                    {
                        Cache.Update(sellerMain, coupons, coupons2);
                    }
                }
            }

            return success;
        }

        private static void LogCoupons(List<Top.Api.Domain.Coupon> coupons, string sellerMain)
        {
#if DEBUG
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($@"{sellerMain}");
            foreach (var c in coupons)
            {
                sb.AppendLine($@"   {DateTimeEx.fromJsStamp(c.StartTime)}
   {DateTimeEx.fromJsStamp(c.EndTime)}");
            }
            Log.Normal(sb.ToString(), sellerMain);
#endif
        }

        private static void LogActivities(List<Top.Api.Domain.Activity> activities, string sellerMain)
        {
#if DEBUG
            StringBuilder sb = new StringBuilder();
            sb.AppendLine($@"{sellerMain}");
            foreach (var c in activities)
            {
                sb.AppendLine($@"   {DateTimeEx.fromJsStamp(c.StartTime)}
   {DateTimeEx.fromJsStamp(c.EndTime)}
   {DateTimeEx.fromJsStamp(c.ApplyEndTime)}");
            }
#endif
        }

        public static bool HasCachedCoupon(string sellerMain)
        {
            return Cache.HasCachedCoupon(sellerMain);
        }
    }
}
