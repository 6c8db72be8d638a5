using System.Collections.Generic;
using EaseTalk.AssistWindow.Widget.Right.Logis.Data;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        /// <summary>
        /// Logistics settings, kept per seller as synced options (SynableOption).
        /// </summary>
        public static class Logis
        {
            /// <summary>The seller's favourite carriers, in the order the quote lists them.</summary>
            public static List<LogisPartner> GetLogisPartners(string seller)
            {
                return SynableOption.GetF("Params.Logis.LogisPartners", seller, new List<LogisPartner>());
            }

            public static void SaveLogisPartners(string seller, List<LogisPartner> partners)
            {
                SynableOption.SetOption("Params.Logis.LogisPartners", seller, partners);
            }

            /// <summary>The seller's own fee rules: carrier name to its province groups.</summary>
            public static Dictionary<string, List<LogisRegion>> GetLogisRegionCache(string seller)
            {
                return SynableOption.GetF("Params.Logis.LogisRegions", seller, new Dictionary<string, List<LogisRegion>>());
            }

            public static void CacheLogisRegions(string seller, Dictionary<string, List<LogisRegion>> regions)
            {
                SynableOption.SetOption("Params.Logis.LogisRegions", seller, regions);
            }
        }
    }
}
