using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ErenLib;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;

namespace EaseTalk.Tellevan
{
    class TellevanTop : TellevanBase
    {
        [DataContract]
        class CrRspData : RspData
        {
            [DataMember]public string errMsg { get; set; }
            [DataMember]public double risk { get; set; }
            [DataMember]public string riskType { get; set; }
            [DataMember]public string riskDescription { get; set; }
        }

        private string _url;
        /// <summary>
        /// Anchored at both ends, so it matches only a string made of exactly 32 letters and
        /// digits.
        /// </summary>
        static string _sskPattern = @"^[0-9a-zA-Z]{32}$";
        public TellevanTop(string refKey, string url):base(refKey)
        {
            _url = url;
        }


        public override RspData Exec()
        {
            string serverUrl = ParamsTellevan.TellevanList.EngineVeryFast + "/yuncha/top/leaksql_usersplatform_alarm";
            var req_data = req_Data();

          
            // key and secret come from the base class, which is built from the seller name passed
            // to the constructor.
            TellevanClient yst = new TellevanClient(TellevanAppKey(), TellevanAppSecret());
            string json = yst.GetOriginRequestData(serverUrl, req_data);

            // Non-JSON replies such as "err" or the sign rejection message go straight to the
            // deserializer.
            var srd = parseResult(json);
            return srd;
        }

        private SortedDictionary<string, string> req_Data()
        {
            // Key order, not the order of the Add calls, sets the signing order. Add throws on a
            // duplicate key.
            SortedDictionary<string, string> req_data = new SortedDictionary<string, string>();

            req_data.Add("deviceId", defaultParam["deviceId"]);
            req_data.Add("terminal",  defaultParam["terminal"]);
            req_data.Add("pcId", defaultParam["pcId"]);
            // ssk is this machine's session id, not the value parsed from the URL.
            req_data.Add("ssk", TellevanSessionId.Id);
            req_data.Add("currTime", defaultParam["currTime"]);
            req_data.Add("alarmDetail", this._url);
            req_data.Add("clientName", defaultParam["clientName"]);

            return req_data;
        }

        internal static void StartReport(string url)
        {
            // Fire-and-forget on the thread pool; a null URL reports nothing.
            if (url != null)
                Task.Factory.StartNew(() => TellevanTop.Report(url));
        }

        private static void Report(string tmp)
        {
            // Exceptions are logged here because nothing observes the task.
            try
            {
                string ssk = findSskFromUrl(tmp);
                string name = TopApi.TopKeyManager.GetSellerMainFromSsk(ssk);
                new TellevanTop(name ?? "", tmp).Exec();
            }
            catch (Exception ex) { Log.Exception(ex); }
        }

        private static string findSskFromUrl(string tmp)
        {
            string ssk = null;
            //查询匹配项
            Match m = Regex.Match(tmp, _sskPattern);
            if (m.Success)
            {
                ssk = m.ToString();
            }
            return ssk;
        }

    }
}
