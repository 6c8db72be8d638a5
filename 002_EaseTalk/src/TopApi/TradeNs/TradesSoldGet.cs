/*
 * Downloads the sold trades between a seller and one buyer from the Top API, page by page.
 * DownBasicData reduces both nicks to their main part, checks them, and calls DownOnePage for
 * pages 1 to 9 while the previous page reported more. DownOnePage decrypts each buyer nick with
 * the seller's key coder and passes the trade ids to TellevanOrder.ScanOrder before returning the
 * page. A failed page makes the whole result null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using EaseTalk.TopApi;
using EaseTalk.Tellevan;
using EaseTalkClientServerShare;
using ErenLib;
using EaseTalk.Common;
using ErenLib.Extensions;
using static vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il;
using Trade = Top.Api.Domain.Trade;
using TradesSoldGetRequest = Top.Api.Request.TradesSoldGetRequest;
using TradesSoldGetResponse = Top.Api.Response.TradesSoldGetResponse;

namespace EaseTalk.TopApi.TradeNs
{
    internal class TradesSoldGet
    {
        /// <summary>
        /// Runs DownBasicData for the test seller and a fixed buyer; the result is not used.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test()
        {
            var trades = DownBasicData(Params.TestSeller, IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(111820));
        }

        /// <summary>
        ///     下载基础订单数据
        ///     只包含这个买家的订单
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Trade> DownBasicData(string seller, string buyer)
        {
            List<Trade> trades = new List<Trade>();
            try
            {
                string sellerMain = TbNickHelper.GetMainPart(seller);
                string buyerMain = TbNickHelper.GetMainPart(buyer);
                TbNickHelper.AssertTbMainNickValid(sellerMain);
                TbNickHelper.AssertTbMainNickValid(buyerMain);
                bool hasNextPage = true;
                // At most 9 pages of 100 are read, so no more than 900 trades are collected; i
                // starts at 1 because page numbers are 1-based.
                for (int i = 1; i < 10 && hasNextPage; i++)
                {
                    List<Trade> trades1 = DownOnePage(sellerMain, buyerMain, i, out hasNextPage);
                    // A null page means the call failed or returned no trade list, and it discards
                    // everything collected so far.
                    if (trades1 != null)
                    {
                        if (trades1.Count > 0)
                            trades.AddRange(trades1);
                    }
                    else
                    {
                        trades = null;
                        break;
                    }
                }

                // When all 9 pages were read and more remain, the error is logged, but the trades
                // collected so far are still returned.
                if (hasNextPage)
                    Log.Error(IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(111848),
                        IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(111908), IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(111938), 52);
            }
            catch (System.Exception exc)
            {
                trades = null;
                Log.Exception(exc, IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(111908),
                    IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(111938), 66);
            }

            return trades;
        }

        /// <summary>
        /// </summary>
        /// <param name="pageNo">pageNo从1开始</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static List<Trade> DownOnePage(string sellerMain, string buyerMain, int pageNo, out bool hasNextPage)
        {
            TradesSoldGetRequest request = new TradesSoldGetRequest();
            request.Fields = GetFields();
            request.BuyerNick = buyerMain;
            request.PageNo = pageNo;
            request.PageSize = 100;
            request.UseHasNext = true;
            TradesSoldGetResponse response =
                TopApiHelper.CallIfHasSsk<TradesSoldGetResponse>(sellerMain, request, true, 3,
                    IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(112058));
            // A next page needs both an error-free response and HasNext, so a null or error
            // response reports no next page.
            hasNextPage = response?.IsError == false && response.HasNext;
            if (response?.IsError == false && !response.Trades.xIsNullOrEmpty())
            {
                // Each buyer nick is passed through DecryptNick, using the coder from the seller's
                // key, before the trades are returned.
                var top = TopKeyManager.GetTopKey(sellerMain).Coder;
                foreach (Trade trade in response.Trades)
                {
                    trade.BuyerNick = top.DecryptNick(trade.BuyerNick);
                }
            }

            // This check looks only at whether Trades is present, not at IsError, so ids are
            // scanned even from a response that reports an error.
            if (response?.Trades != null)
            {
                // The set drops duplicate tids, and TellevanOrder is not called when it is empty.
                HashSet<long> tids = response.Trades.Select(x => x.Tid).Create();
                if (tids.Count > 0)
                {
                    TellevanOrder.ScanOrder(sellerMain, tids);
                }
            }

            // An error or null response gives null, which DownBasicData treats as a failed page.
            return response?.IsError == false ? response.Trades : null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetFields()
        {
            return IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(112084);
        }
    }
}
