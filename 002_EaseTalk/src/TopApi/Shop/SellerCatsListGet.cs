/*
 * Fetches the seller-defined categories of a main seller nick in one request. It returns them, or
 * null when no successful response is received.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;

using ErenLib;
using ErenLib.Extensions;

using EaseTalkClientServerShare;

using Top.Api.Domain;
using Top.Api.Request;
using Top.Api.Response;

using EaseTalk.TopApi;

namespace EaseTalk.TopApi.Shop
{
    class SellerCatsListGet
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<SellerCat> DownSellerCats(string mainNick)
        {
            TbNickHelper.AssertMainNick(mainNick);

            List<SellerCat> sellerCats = null;
            var request = new SellercatsListGetRequest();
            // The same nick is passed both as the request parameter and to CallIfHasSsk.
            request.Nick = mainNick;

            var response = TopApiHelper.CallIfHasSsk<SellercatsListGetResponse>(mainNick, request);

            if (response?.IsError == false)
            {
                sellerCats = response.SellerCats;
            }

            return sellerCats;
        }                   
    }
}
