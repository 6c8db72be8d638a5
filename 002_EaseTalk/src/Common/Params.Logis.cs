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

            // The logistics panel (LogisDataProvider) reads the two settings below as
            // GetExcludeOutRanges and GetOutofRegions: the same settings under other names.

            /// <summary>The quote lists only the seller's favourite carriers (else all, favourites starred).</summary>
            public static bool IsOnlyShowMyPartner(string seller)
            {
                return SynableOption.GetF("Params.Logis.OnlyShowMyPartner", seller, false);
            }

            public static void SetOnlyShowMyPartner(string seller, bool onlyMine)
            {
                SynableOption.SetOption("Params.Logis.OnlyShowMyPartner", seller, onlyMine);
            }

            /// <summary>
            /// Comma-separated words; a receive address holding one of them is flagged. The default
            /// is the list the option page restores.
            /// </summary>
            public static string GetAlertKeywords(string seller)
            {
                return SynableOption.GetF("Params.Logis.AlertKeywords", seller, "色,女,裸,乳,尻,尿,乚,穴,臀,屁,粪,阴,阳,骚");
            }

            public static void SetAlertKeywords(string seller, string keywords)
            {
                SynableOption.SetOption("Params.Logis.AlertKeywords", seller, keywords);
            }
        }
    }
}
