/*
 * Downloads promotion activities for a main seller nick and reports whether the call was refused
 * for missing permission, both through an out flag and in the stored coupon settings.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using ErenLib;
using EaseTalk.Common;
using ErenLib.Extensions;

using Top.Api.Request;
using Top.Api.Response;

using EaseTalkClientServerShare;
using Top.Api.Domain;

namespace EaseTalk.TopApi.CouponNs
{
    class PromotionActivityGet
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Activity> DownPromotionActivity(string mainNick, out bool? unauthorized)
        {
            TbNickHelper.AssertMainNick(mainNick);

            // The flag has three states: null when no response arrives or it fails for another
            // reason, false on success, and true only on the one permission sub-error below.
            unauthorized = null;
            List<Activity> v = null;
            var request = new PromotionActivityGetRequest();
           
            var response = TopApiHelper.CallIfHasSsk<PromotionActivityGetResponse>(mainNick, request, false);

            if (response != null)
            {
                if (!response.IsError)
                {
                    v = response.Activitys;
                    unauthorized = false;

                    // Success clears the stored unauthorized flag for this nick.
                    Params.Coupon.Setting_SetUnAuthorized(mainNick, false);
                }
                else
                {
                    // Any other error code leaves both the out flag and the stored setting
                    // untouched.
                    if(response.SubErrCode == "isv.invalid-permission:ump-rpc-service_promotionactivityget")
                    {
                        unauthorized = true;

                        Params.Coupon.Setting_SetUnAuthorized(mainNick, true);
                    }
                }
            }

            // The list is null unless the call succeeded.
            return v;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test(string seller)
        {
        }
    }
}
