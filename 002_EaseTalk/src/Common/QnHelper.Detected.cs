using System;
using System.Collections.Generic;
using System.Linq;
using EaseTalk.QnOcr;

namespace EaseTalk.Common
{
    public static partial class QnHelper
    {
        /// <summary>The seller accounts logged in to the chat client, as DeskScanner sees them.</summary>
        public static readonly DetectedAccounts Detected = new DetectedAccounts();

        /// <summary>
        /// Lifts the chat client's update pause for its current version. The chat client is a host
        /// that is not rebuilt here and keeps no such pause, so there is nothing to lift.
        /// </summary>
        public static bool RestoreCurrentVersionUpdate()
        {
            return true;
        }

        /// <summary>
        /// An account counts as logged in (online) while its seller window was seen in the last
        /// five seconds.
        /// </summary>
        public partial class DetectedAccounts
        {
            private static readonly TimeSpan OnlineSpan = TimeSpan.FromSeconds(5);

            public string[] GetOnlineTbAccountNames()
            {
                return DeskScanner.GetSellersSeenWithin(OnlineSpan).ToArray();
            }

            /// <summary>Never null: an empty list when none is seen.</summary>
            public List<string> GetLatest5SecDetectedNicksNotNull()
            {
                return DeskScanner.GetSellersSeenWithin(OnlineSpan);
            }

            public List<string> GetUiAuthedTaobaoNick()
            {
                return DeskScanner.GetSellersSeenWithin(OnlineSpan);
            }

            public HashSet<string> GetValidRosterClient()
            {
                return new HashSet<string>(DeskScanner.GetSellersSeenWithin(OnlineSpan));
            }

            public string[] GetValidRosterClientNicks()
            {
                return GetValidRosterClient().ToArray();
            }

            /// <summary>Every account seen since the program started.</summary>
            public string[] AllDetectedAccounts()
            {
                return DeskScanner.GetSellersSeenWithin(TimeSpan.MaxValue).ToArray();
            }

            /// <summary>The main accounts of every account seen since the program started.</summary>
            public HashSet<string> AllDetectedMainAccounts()
            {
                return EaseTalkClientServerShare.TbNickHelper.GetMainAccounts(AllDetectedAccounts());
            }

            /// <summary>Every nick (main or sub-account) seen since the program started, as a new set.</summary>
            public HashSet<string> GetDetectedSubNicks()
            {
                return new HashSet<string>(AllDetectedAccounts());
            }
        }
    }
}
