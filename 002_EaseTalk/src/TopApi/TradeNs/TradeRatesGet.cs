/*
 * Downloads the sold-side ratings of one trade for a seller and decrypts the Nick and RatedNick of
 * each rating in place with that seller's key coder. The download time is then reported to
 * TellevanOrder.
 */
using System.Collections.Generic;
using Top.Api.Request;
using Top.Api.Response;
using ErenLib.Extensions;

namespace EaseTalk.TopApi.TradeNs
{
    class TraderatesGet
    {
        public static List<Top.Api.Domain.TradeRate> Down(string sellerMainNick, long tid)
        {
            TraderatesGetRequest request = new TraderatesGetRequest();
            request.Fields = "tid,oid,auction_title,auction_price,rated_nick,role,nick,result,content,reply,created";
            request.RateType = "sold";
            request.Role = "all";
            request.Tid = tid;
            var response = TopApiHelper.CallIfHasSsk<TraderatesGetResponse>(sellerMainNick, request);
            // response?.IsError == false holds only for a non-null response without error, because
            // a null response yields null, which is not equal to false.
            if (response?.IsError == false)
            {
                if (!response.TradeRates.xIsNullOrEmpty())
                {
                    var coder = TopKeyManager.GetTopKey(sellerMainNick).Coder;
                    foreach (var x in response.TradeRates)
                    {
                        x.Nick = coder.DecryptNick(x.Nick);
                        x.RatedNick = coder.DecryptNick(x.RatedNick);
                    }
                }
            }
            EaseTalk.Tellevan.TellevanOrder.ReportDownloadOrderTime(sellerMainNick, tid);
            // Returns null on a missing or error response. On success the list is returned as
            // received, which may itself be null or empty.
            return response?.IsError == false ? response.TradeRates : null;
        }
    }
}
