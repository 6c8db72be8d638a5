/*
 * Asks the seller-info API for a main nick's user type and reports whether it upper-cases to "B".
 * Null means no successful response came back.
 */
using System;
using System.Runtime.CompilerServices;

using EaseTalkClientServerShare;
using EaseTalk.Common;

using Top.Api.Domain;
using Top.Api.Request;
using Top.Api.Response;

namespace EaseTalk.TopApi.Shop
{
    class UserSellerGet
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool? IsTmall(string mainNick)
        {
            TbNickHelper.AssertMainNick(mainNick);

            bool? v = null;
            var request = new UserSellerGetRequest();
            request.Fields = "user_id,nick,type";

            var response = TopApiHelper.CallIfHasSsk<UserSellerGetResponse>(mainNick, request);

            if (response?.IsError == false)
            {
                // Because of ToUpper the comparison ignores case, so a type of "b" also gives
                // true.
                v = response.User.Type.ToUpper() == "B";
            }

            return v;
         
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test()
        {
            // A null result shows as an empty string, since Nullable<bool>.ToString returns ""
            // when there is no value.
            MsgBox.Info(UserSellerGet.IsTmall(Params.TestSeller).ToString());
        }

    }
}
