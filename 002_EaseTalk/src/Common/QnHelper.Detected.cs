using System.Collections.Generic;

namespace EaseTalk.Common
{
    public static partial class QnHelper
    {
        /// <summary>
        /// The seller accounts seen logged in to Qianniu on this machine. Qianniu (the host) is not
        /// rebuilt here: this plain stand-in detects no account.
        /// </summary>
        public static readonly DetectedAccounts Detected = new DetectedAccounts();

        public class DetectedAccounts
        {
            /// <summary>Accounts online in Qianniu now.</summary>
            public string[] GetOnlineTbAccountNames()
            {
                return new string[0];
            }

            /// <summary>Accounts shown as authorised in the program's UI.</summary>
            public List<string> GetUiAuthedTaobaoNick()
            {
                return new List<string>();
            }

            /// <summary>Accounts detected in the last 5 seconds, without nulls.</summary>
            public List<string> GetLatest5SecDetectedNicksNotNull()
            {
                return new List<string>();
            }
        }
    }
}
