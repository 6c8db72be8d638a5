/*
 * Supplies a seller's sender addresses, caching each download in a file-backed dictionary under
 * the app data directory for one day. GetSendAddr returns the cached list unless it is missing or
 * expired, or a download is forced. A successful download is stored and the file saved. A failed
 * download is recorded in memory, and CanDown uses these records to space out later automatic
 * attempts with a growing wait.
 */
using EaseTalk.TopApi.Logis;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.FileSerializer;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace EaseTalk.AssistWindow.Widget.Right.Logis.Data
{
    /// <summary>
    /// 发件地址帮助类
    /// </summary>
    public class SendAddrHelper
    {
        class Item
        {
            public string SellerMain;
            public DateTime DownTime;
            public List<Area3Level> Addrs;

            /// <summary>
            /// 是否超时
            /// </summary>
            public bool IsTimeout
            {
                get
                {
                    // An entry counts as expired once more than a whole day has passed since its
                    // download.
                    return (BatTime.Now - DownTime).TotalDays > 1;
                }
            }
        }

        static SeriableObject<ConcurrentDictionary<string, Item>> _so = new SeriableObject<ConcurrentDictionary<string, Item>>(PathEx.GetFilenameUnderAppDataDir("SendAddr.dat"), () => new ConcurrentDictionary<string, Item>(), false, true, true);
        /// <summary>
        /// Times of failed downloads per seller, kept only in memory; each failure adds one entry.
        /// </summary>
        static Dictionary<string, List<DateTime>> _downTimeDict = new Dictionary<string, List<DateTime>>();
        static List<Area3Level> GetSendAddrFromCache(string sellerMain)
        {
            List<Area3Level> ret = null;
            Item a;
            //本地存在未过期
            if (_so.Data.TryGetValue(sellerMain, out a) && !a.IsTimeout)
            {
                ret = a.Addrs;
            }
            return ret;
        }

        public static List<Area3Level> GetSendAddr(string sellerMain, bool forcedown)
        {
            EaseTalkClientServerShare.TbNickHelper.AssertMainNick(sellerMain);
            List<Area3Level> addrs = GetSendAddrFromCache(sellerMain);
            // A forced download skips both the cache and the retry wait; otherwise a download
            // happens only on a cache miss and only when CanDown allows it.
            if (forcedown || (addrs == null && CanDown(sellerMain)))
            {
                addrs = LogisticsAddressSearch.Down(sellerMain);
                if (addrs != null)
                {
                    Item a = new Item()
                    {
                        Addrs = addrs,
                        DownTime = ErenLib.Extensions.BatTime.Now,
                        SellerMain = sellerMain
                    };
                    _so.Data[sellerMain] = a;
                    // Persists the whole dictionary so the addresses survive a restart.
                    _so.SaveToFile(true);
                }
                else
                {
                    // On failure null is returned even if an expired entry is still stored, since
                    // the cache lookup already discarded it.
                    RecDown(sellerMain);
                }
            }

            return addrs;
        }

        static void RecDown(string seller)
        {
            if (!_downTimeDict.ContainsKey(seller))
                _downTimeDict[seller] = new List<DateTime>();
            _downTimeDict[seller].Add(BatTime.Now);
        }

        static bool CanDown(string seller)
        {
            if (string.IsNullOrEmpty(seller))
                return false;
            bool can = true;
            if (_downTimeDict.ContainsKey(seller) && _downTimeDict[seller].Count > 0)
            {
                List<DateTime> dtlist = _downTimeDict[seller];
                var last = dtlist[dtlist.Count - 1];
                // The wait is 10 seconds per recorded failure: after 3 failures with the last one
                // 20 seconds ago, 20 < 30 so no download is attempted yet.
                if ((BatTime.Now - last).TotalSeconds < dtlist.Count * 10)
                    can = false;
            }
            return can;
        }
    }
}
