using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ErenLib;
using EaseTalk.Common;
using ErenLib.Net;
using ErenLib.Extensions;
using System.Runtime.CompilerServices;

namespace EaseTalk.Tellevan
{
    class TellevanLogin : TellevanBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Report(List<String> sellerList)
        {
            if (!sellerList.xIsNullOrEmpty() && String.IsNullOrEmpty(Params.TestSeller))
            {
                Task.Factory.StartNew(() =>
                {
                    foreach (string s in sellerList.xSafeForEach())
                    {
                        if (!String.IsNullOrEmpty(s))
                        {
                            Report(s);
                        }
                    }
                }, TaskCreationOptions.LongRunning);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Report(String seller)
        {
            try
            {
                TellevanLogin yl = new TellevanLogin(seller);
                RspData result = yl.Exec();
                if (result.IsOk())
                {  
                    double risk;
                    if (TellevanComputeRisk.HasRisk(seller, out risk))
                    {
                        Log.Error("登录风控检测： 卖家" + seller + "风险值为" + risk, "Report", "TellevanLogin", 39);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "Report", "TellevanLogin", 44);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TellevanLogin(String seller) : base(seller)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TellevanBase.RspData Exec()
        {
            String str = TellevanDomain() + TellevanPath() + "/Login/bySeller";

            SortedDictionary<string, string> param = GetKeyParamSort();

            TellevanClient client = new TellevanClient(TellevanAppKey(), TellevanAppSecret());

            String strReq = client.GetOriginRequestData(str, param);

            return parseResult(strReq);            
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private SortedDictionary<string, string> GetKeyParamSort()
        {
            SortedDictionary<string, string> dicParams = new SortedDictionary<string, string>();
            dicParams.Add("timestamp", defaultParam[TellevanPublic.F_TAOXIAN_TIMESTAMP]);
            dicParams.Add("IP", defaultParam["IP"]);
            dicParams.Add("client_key", defaultParam["client_key"]);
            dicParams.Add("seller_id", defaultParam["seller_id"]);
            dicParams.Add("seller_name", defaultParam["seller_id"]);
            dicParams.Add("buyer_id", defaultParam["buyer_id"]);
            dicParams.Add("buyer_name", GetBuyerName());
            dicParams.Add("op_type", "1");
            dicParams.Add("chan_name", "");

            return dicParams;
        }
    }
}
