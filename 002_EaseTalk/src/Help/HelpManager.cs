/*
 * Builds help addresses from key sequences and opens them through Util.Nav. Every address is
 * Params.HelpRoot, then the keys joined by xToString with the VMP.XZK(33600) separator, then the
 * VMP.XZK(104826) suffix. The online form adds the VMP.XZK(104838) segment right after the root.
 * HelpData and SubHelpItem build their addresses from the keys they store.
 */
using System.Collections.Generic;
using ErenLib;
using ErenLib.Extensions;
using EaseTalk.Common;
using System.Runtime.CompilerServices;
namespace EaseTalk.Help
{
    partial class HelpManager
    {
        public class SuperAccount
        {
            /// <summary>
            /// Computed again on each read, from the single key VMP.XZK(489184).
            /// </summary>
            public static string SetSuperAccountUrl
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return HelpManager.GetHelpAddress(VMP.XZK(489184));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ShowHelp(params string[] keys)
        {
            // Shows the keys, joined with a different separator, in an info box before navigating.
            MsgBox.Info(keys.xToString(VMP.XZK(36692), true), null, null);
            OpenHelp(keys);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OpenHelp(params string[] keys)
        {
            string url = GetHelpUrl(keys);
            Util.Nav(url);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void GetOnlineHelp(params string[] keys)
        {
            string url = OnlineHelpUrl(keys);
            Util.Nav(url);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetHelpAddress(params string[] keys)
        {
            return GetHelpUrl(keys);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetHelpUrl(params string[] keys)
        {
            // Keys go in the order given, so ("a", "b") and ("b", "a") give different addresses.
            return Params.HelpRoot + keys.xToString(VMP.XZK(33600), true) + VMP.XZK(104826);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string OnlineHelpUrl(params string[] keys)
        {
            // Matches GetHelpUrl except for the extra segment between the root and the keys.
            return Params.HelpRoot + VMP.XZK(104838) + keys.xToString(VMP.XZK(33600), true) +
                   VMP.XZK(104826);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void OpenDefaultOnlineHelp()
        {
            GetOnlineHelp(VMP.XZK(104850));
        }
    }
    public class HelpData
    {
        public string MainHelpKey;
        public List<SubHelpItem> SubHelps;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string HelpUrl()
        {
            return HelpManager.GetHelpUrl(MainHelpKey);
        }
    }
    public class SubHelpItem
    {
        public string Title;
        public string SubHelpKey;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string HelpUrl(string mainHelpKey)
        {
            return HelpManager.GetHelpUrl(mainHelpKey, SubHelpKey);
        }
    }
}
