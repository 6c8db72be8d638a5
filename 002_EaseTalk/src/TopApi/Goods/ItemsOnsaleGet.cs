/*
 * Downloads a seller's on-sale items from the Top API page by page and merges them into one list
 * keyed by item number id. DownShopOnSailGoodsInfoLessThan10001 checks the seller's key, then asks
 * DownOnePage for pages 1, 2, 3… until a page comes back short, a page fails, or more than 10000
 * distinct items are held. DownOnePage retries each page, and IsModified decides which copy of a
 * repeated item is kept. Every page request uses the start-modified date that the static
 * constructor parses once into _tFrom2000.
 */
using ErenLib;
using ErenLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using static vJiGl01UUJfXfNWas3.DyyVDbaRvM1YfIq9il;
using Item = Top.Api.Domain.Item;


namespace EaseTalk.TopApi.Goods
{
    internal class ItemsOnsaleGet
    {
        private static int xc;
        private static System.DateTime? _tFrom2000;

        /// <summary>
        /// Load run: starts 100 long-running tasks that all download the same seller at once, waits
        /// for every one, then logs the time taken since tsubmit.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test()
        {
            DateTime tsubmit = DateTime.Now;
            List<Task> tasks = new List<Task>();
            for (int i = 0; i < 100; i++)
            {
                Task task = Task.Factory.StartNew(() =>
                {
                    List<Item> items =
                        DownShopOnSailGoodsInfoLessThan10001(IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(208070),
                            out bool isok);
                }, TaskCreationOptions.LongRunning);
                tasks.Add(task);
            }

            Task.WaitAll(tasks.ToArray());
            Util.WriteTimeElapsed(tsubmit, IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113360));
        }

        /// <summary>
        /// 如果行数大于10000就停止下载
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<Item> DownShopOnSailGoodsInfoLessThan10001(string seller, out bool isok)
        {
            // Keyed by NumIid, so an item that appears on two pages is held once, and the copy
            // with the later Modified time wins.
            Dictionary<long, Item> itemsDic = new Dictionary<long, Item>();
            bool hasNextPage = true;
            // isok ends as the result of the last page fetched: true after a normal end or the
            // 10000 cap, and false if the key check fails, a page fails or an exception is caught.
            isok = false;
            try
            {
                // When the key check fails, no page is requested and an empty list is returned
                // with isok false.
                if (TopKeyManager.CheckKey(seller, false))
                {
                    // p counts from zero and is sent as p + 1, because DownOnePage asserts a page
                    // number of 1 or more; the loop goes on while the previous page was full.
                    for (long p = 0; hasNextPage; p++)
                    {
                        List<Item> items = DownOnePage(seller, p + 1, out hasNextPage, out isok, 2);
                        if (isok)
                        {
                            foreach (Item item in items.xSafeForEach())
                            {
                                if (!itemsDic.ContainsKey(item.NumIid) ||
                                    IsModified(itemsDic[item.NumIid].Modified, item.Modified))
                                {
                                    itemsDic[item.NumIid] = item;
                                }
                            }

                            // The cap is checked only after a whole page is merged, so the result
                            // can pass 10000. With 200 new items per page, 50 pages give exactly
                            // 10000 and carry on, and page 51 brings 10200 and stops.
                            if (itemsDic.Count > 10000)
                            {
                                Log.Info(string.Format(IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113380), seller));
                                break;
                            }
                        }
                        else
                        {
                            // A failed page ends the download, but the items merged from earlier
                            // pages are still returned, with isok false.
                            Log.Error(IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113428),
                                IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113444),
                                IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113520), 104);
                            break;
                        }
                    }
                }
                return itemsDic.Values.ToList();
            }
            catch (Exception exc)
            {
                // An exception discards any partial results, and the caller gets null instead of a
                // list.
                Log.Exception(exc, IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113444),
                    IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113520), 113);
                isok = false;
                return null;
            }
        }

        /// <summary>
        /// 可能已经修改
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsModified(string tstr1, string tstr2)
        {
            // Returns true only when tstr2 parses to a strictly later time than tstr1; equal times
            // or a string that fails to parse give false, so the item already in the dictionary is
            // kept.
            bool ismodified = false;
            try
            {
                DateTime t1 = Convert.ToDateTime(tstr1);
                DateTime t2 = Convert.ToDateTime(tstr2);
                ismodified = t2 > t1;
            }
            catch (Exception exc)
            {
                Log.Exception(exc, IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113638),
                    IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113520), 130);
            }

            return ismodified;
        }

        /// <summary>
        /// </summary>
        /// <param name="page">从1开始</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static List<Item> DownOnePage(string seller, long page, out bool hasNextPage, out bool isok, int maxtry = 2)
        {
            Util.Assert(page > 0, "", IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(112058),
                IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113520), 139);
            hasNextPage = false;
            isok = false;
            List<Item> items = null;
            try
            {
                Top.Api.Request.ItemsOnsaleGetRequest request = new Top.Api.Request.ItemsOnsaleGetRequest();
                request.Fields = IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113662);
                request.PageNo = page;
                request.PageSize = 200;
                request.StartModified = _tFrom2000;
                // Up to maxtry attempts, 2 by default, and the first error-free response ends the
                // loop.
                for (int i = 0; i < maxtry; i++)
                {
                    var response = TopApiHelper.CallIfHasSsk<Top.Api.Response.ItemsOnsaleGetResponse>(seller, request,
                        true, 5,
                        IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(112058));
                    if (response?.IsError == false)
                    {
                        // A full page means more may follow: 200 items asks for the next page,
                        // while 137 stops. If the total is an exact multiple of 200, the download
                        // ends only on the following page with fewer than 200 items. A missing
                        // Items list does not equal 200, so it also stops.
                        hasNextPage = response.Items?.Count == 200;
                        isok = true;
                        items = response.Items;
                        break;
                    }
                    else
                    {
                        if (response == null)
                        {
                            Log.Error(IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113814),
                                IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(112058),
                                IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113520), 165);
                        }
                        else
                        {
                            Log.Error(Util.SerializeWithTypeName(response),
                                IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(112058),
                                IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113520), 169);
                        }

                        // Outputs are reset on each failure, so if every attempt fails the caller
                        // sees null items with isok and hasNextPage false. A 500 ms pause follows
                        // each failed attempt.
                        hasNextPage = false;
                        isok = false;
                        items = null;
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            catch (Exception exc)
            {
                hasNextPage = false;
                isok = false;
                Log.Exception(exc, IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(112058),
                    IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113520), 181);
            }

            return items;
        }

        static ItemsOnsaleGet()
        {
            // Parsed once, before the first use of the class. An entry that is no date leaves the
            // start date unset, so the items of every modification time are asked for.
            if (DateTime.TryParse(IPKPDNAAIIMNGNAIJCBMICEIOHNCJBCNFEJN(113890), out var t)) _tFrom2000 = t;
        }
    }
}
