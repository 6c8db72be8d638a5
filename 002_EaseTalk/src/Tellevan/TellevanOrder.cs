/*
 * Reports trade ids to the Tellevan endpoint in batches, each tagged with an operation label. The
 * public entry points differ only in the label they pass and whether they wrap a single id in a
 * set. KickOrder hands the set to a long-running task, where Report splits it into chunks of at
 * most 100 and runs one TellevanOrder.Exec per chunk. Exec sends one OrderData record per chunk,
 * so a single request carries every id of that chunk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EaseTalkClientServerShare;
using ErenLib;
using ErenLib.Extensions;
using System.Runtime.Serialization;

namespace EaseTalk.Tellevan
{
    class TellevanOrder : TellevanBase
    {
        public static void ScanOrder(string seller, HashSet<long> tids) { KickOrder(seller, tids, "下单"); }
        public static void ScanPrint(string seller, HashSet<long> tids) { KickOrder(seller, tids, "打单"); }
        public static void ScanOrder(string seller, long tid) { KickOrder(seller, new HashSet<long>() { tid }, "下单"); }
        public static void ScanPrint(string seller, long tid) { KickOrder(seller, new HashSet<long>() { tid }, "打单"); }
        public static void ReportChangeOrderTime(string seller, HashSet<long> tids) { KickOrder(seller, tids, "改单"); }
        public static void ReportChangeOrderTime(string seller, long tid) { KickOrder(seller, new HashSet<long>() { tid }, "改单"); }
        public static void ReportDownloadOrderTime(string seller, long tid) { KickOrder(seller, new HashSet<long>() { tid }, "查单"); }
        public static void UpdateChiCang(string seller, long tid) { KickOrder(seller, new HashSet<long>() { tid }, "关单"); }
        /// <summary>
        /// Null or empty sets are dropped before a task is started. The set is enumerated later on
        /// the background thread, so callers must not modify it after this call.
        /// </summary>
        private static void KickOrder(string seller, HashSet<long> hashSet, string operation)
        {
            if (hashSet.xIsNullOrEmpty()) { return; }

            Task.Factory.StartNew(() =>
            {
                Report(seller, hashSet, operation);
            }, TaskCreationOptions.LongRunning);
        }
        private static void Report(string seller, HashSet<long> tids, string operation)
        {
            // An exception in any chunk ends the loop, so later chunks are not sent. It is logged
            // below and never reaches the task.
            try
            {
                Util.Assert(!tids.xIsNullOrEmpty());

                // For example, 250 ids give chunks of 100, 100 and 50, and the short last chunk
                // ends the loop. 200 ids give two full chunks, then an empty third that is skipped
                // and breaks the loop because 0 < 100.
                int i = 0;
                int every = 100;
                while (true)
                {
                    var vec = tids.Skip(i * every).Take(every).xToHashSet();
                    if (vec.Count > 0)
                    {
                        var rsp = new TellevanOrder(seller, vec, operation).Exec();

                        i++;
                    }
                    if (vec.Count < every) { break; }
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        [DataContract]
        private class OrderData
        {
            [DataMember]
            public string time { get; set; }
            [DataMember]
            public string ati { get; set; }
            [DataMember]
            public string userId { get; set; }
            [DataMember]
            public string userIp { get; set; }
            [DataMember]
            public string tid { get; set; }
            [DataMember]
            public string appName { get; set; }
            [DataMember]
            public string url { get; set; }
            [DataMember]
            public string tradeIds { get; set; }
            [DataMember]
            public string operation { get; set; }
        }

        private HashSet<long> _tids;
        private string _operation;
        public TellevanOrder(string seller, HashSet<long> _tids, string _operation) : base(seller)
        {
            this._tids = _tids;
            this._operation = _operation;
        }

        //本函数需要由子类复写
        public override RspData Exec()
        {
            var url = TellevanDomain() + TellevanPath();
            var list = new List<OrderData>() { CreateOrderData(_operation) };

            // Uses the same parameter layout as the logistics report: the serialized list goes
            // under request, and the timestamp entry is reused for moquukkf.
            var p = new SortedDictionary<string, string>();
            var param = JSONSerializer(list);
            p.Add("method", GetRandString());
            p.Add("request", param);
            p.Add("saveBusyness", "TRUE");
            p.Add("userCode", "YHEDITION");
            p.Add("moquukkf", defaultParam["timestamp"]);

            var task = new TellevanClient(TellevanAppKey(), TellevanAppSecret());
            var r = task.GetOriginRequestData(url, p);
            return parseResult(r);
        }

        /// <summary>
        /// tid holds only the first id the set enumerates, while tradeIds carries the whole chunk
        /// joined with commas. A null operation falls back to the same label ScanOrder uses.
        /// </summary>
        OrderData CreateOrderData(string operation)
        {
            var order = new OrderData();
            order.time = defaultParam["timestamp"];
            order.ati = defaultParam["ati"];
            order.userId = defaultParam["codeId"];
            order.tid = _tids.FirstOrDefault().ToString();
            order.userIp = defaultParam["orderIp"];
            order.appName = defaultParam["sysName"];
            order.url = "http://www.vendor.example/";
            order.tradeIds = _tids.xToString(",", true);
            order.operation = operation ?? "下单";
            return order;
        }
    }
}
