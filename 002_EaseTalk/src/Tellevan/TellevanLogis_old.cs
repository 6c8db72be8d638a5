/*
 * Reports a single trade id to the Tellevan endpoint on a background task. DoScanBussType starts
 * the work and Report builds an instance holding the id, then runs Exec. Exec wraps one LogisData
 * record in a list, serializes it as the request parameter, sends it through TellevanClient and
 * parses the reply with the base class.
 */
using System;
using System.Collections.Generic;
using ErenLib;
using System.Runtime.Serialization;
using ErenLib.Extensions;
using System.Threading.Tasks;
using EaseTalkClientServerShare;

namespace EaseTalk.Tellevan
{
    class TellevanLogis_old : TellevanBase
    {
        /// <summary>
        /// A tid of 0 means no trade, so nothing is sent. Any other value is reported
        /// asynchronously, and the caller returns before the request is made.
        /// </summary>
        internal static void DoScanBussType(string seller, long tid)
        {
            if (tid == 0) { return; }

            Task.Factory.StartNew(() =>
            {
                Report(seller, tid);
            }, TaskCreationOptions.LongRunning);
        }

        private long _tid;
        /// <summary>
        /// Runs on the background task. Any exception from building, sending or parsing is logged
        /// here, so none escapes the task, and the parsed result is only traced.
        /// </summary>
        private static void Report(string seller, long tid)
        {
            try
            {
                var rsp = new TellevanLogis_old(seller, tid).Exec();
                Util.WriteTrace(rsp.IsOk());
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }

        [DataContract]
        private class LogisData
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
            public string apiName { get; set; }
            [DataMember]
            public string appName { get; set; }
            [DataMember]
            public string tid { get; set; }
            [DataMember]
            public string operation { get; set; }
        }

        public TellevanLogis_old(string seller, long tid) : base(seller)
        {
            _tid = tid;
        }

        //本函数需要由子类复写
        public override RspData Exec()
        {
            var url = TellevanDomain() + TellevanPath();
            var list = new List<LogisData>() { CreateLogisData() };

            // SortedDictionary keeps the keys in sorted order when the client enumerates them.
            // Each key is added once, because Add throws on a duplicate.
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
        /// Fills the record from the base class's defaultParam entries and the stored _tid. The
        /// record's time and the moquukkf parameter in Exec read the same timestamp entry.
        /// </summary>
        LogisData CreateLogisData()
        {
            var order = new LogisData();
            order.time = defaultParam["timestamp"];
            order.ati = defaultParam["ati"];
            order.userId = defaultParam["codeId"];
            order.tid = _tid.ToString();
            order.userIp = defaultParam["orderIp"];
            order.appName = defaultParam["sysName"];
            order.operation = "下单";
            order.apiName = "催单";
            return order;
        }
    }
}
