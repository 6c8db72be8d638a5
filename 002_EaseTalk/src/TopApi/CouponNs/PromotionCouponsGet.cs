/*
 * Pages through all promotion coupons of a seller, fifty per request, and joins the pages into one
 * list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using ErenLib;
using ErenLib.Extensions;

using Top.Api.Request;
using Top.Api.Response;

using EaseTalkClientServerShare;
using Top.Api.Domain;

namespace EaseTalk.TopApi.CouponNs
{
    class PromotionCouponsGet
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Coupon> DownAllPromotionCoupon(string mainNick)
        {
            List<Coupon> coupons = null;
            var request = new PromotionCouponsGetRequest();
            request.PageSize = 50;
            request.PageNo = 1;
            while (true)
            {
                var response = TopApiHelper.CallIfHasSsk<PromotionCouponsGetResponse>(mainNick, request);

                // Only a successful, non-empty page is appended. The list is created on the first
                // such page, so the method returns null when no coupons were received at all.
                if (response?.IsError == false && response?.Coupons.xIsNullOrEmpty() == false)
                {
                    if (coupons == null)
                    {
                        coupons = new List<Coupon>(response.Coupons);
                    }
                    else
                    {
                        coupons.AddRange(response.Coupons);
                    }
                }

                // The loop stops on a missing or failed response or on a short page. For example,
                // 120 coupons give pages of 50, 50 and 20, ending after page 3. With exactly 100
                // coupons, page 3 comes back empty or null and ends the loop.
                if (response == null || response.IsError || response.Coupons == null || response.Coupons.Count < request.PageSize)
                {
                    //未满 50 的就是最后一页了
                    break;
                }
                else
                {
                    request.PageNo = request.PageNo + 1;
                }
            }

            return coupons;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test(string seller)
        {
            var list = DownAllPromotionCoupon(seller);
        }
    }
}
