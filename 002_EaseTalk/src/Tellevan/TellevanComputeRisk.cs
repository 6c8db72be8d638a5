using System;
using System.Collections.Generic;
using ErenLib;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;

namespace EaseTalk.Tellevan
{
    class TellevanComputeRisk : TellevanBase
    {
        [DataContract]
        private class CrRspData : RspData
        {
            [DataMember]
            public String errMsg { get; set; }

            [DataMember]
            public double risk { get; set; }

            [DataMember]
            public String riskType { get; set; }

            [DataMember]
            public String riskDescription { get; set; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasRisk(String seller, out double risk)
        {
            bool bResult = false;
            risk = 0;
            try
            {
                TellevanComputeRisk ycr = new TellevanComputeRisk(seller);
                CrRspData result = ycr.Exec() as CrRspData;
                risk = result?.risk ?? 0;

                bResult = result.IsOk() && result.risk > 0.6;
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "TellevanComputeRisk", "TellevanComputeRisk", 25);
            }

            return bResult;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TellevanComputeRisk(String seller) : base(seller)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override TellevanBase.RspData Exec()
        {
            String str = TellevanDomain() + TellevanPath() + "/GetRiskCompute/bySeller";

            SortedDictionary<string, string> param = GetKeyParamSort();

            TellevanClient client = new TellevanClient(TellevanAppKey(), TellevanAppSecret());

            String strReq = client.GetOriginRequestData(str, param);

            CrRspData result = this.parseResult<CrRspData>(strReq);

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private SortedDictionary<string, string> GetKeyParamSort()
        {
            SortedDictionary<string, string> dicParams = new SortedDictionary<string, string>();
            dicParams.Add("client_key", defaultParam["client_key"]);
            dicParams.Add("IP", defaultParam["IP"]);
            dicParams.Add("buyer_id", defaultParam["buyer_id"]);
            dicParams.Add("buyer_name", GetBuyerName());
            dicParams.Add("seller_id", defaultParam["seller_id"]);
            dicParams.Add("timestamp", defaultParam[TellevanPublic.F_TAOXIAN_TIMESTAMP]);
            return dicParams;
        }
    }

}
