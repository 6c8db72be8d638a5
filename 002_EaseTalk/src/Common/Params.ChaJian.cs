using EaseTalk.Options;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        /// <summary>
        /// Parcel-tracking replies (查件), kept per seller as synced options (SynableOption).
        /// </summary>
        public static class ChaJian
        {
            /// <summary>The reply is sent at once (else it is put into the chat input box).</summary>
            public static bool IsSendMode(string seller)
            {
                return SynableOption.GetF("Params.ChaJian.IsSendMode", seller, false);
            }

            public static void SetSendType(string seller, bool isSend)
            {
                SynableOption.SetOption("Params.ChaJian.IsSendMode", seller, isSend);
            }

            /// <summary>The words the reply opens with.</summary>
            public static string GetInitWords(string seller)
            {
                return SynableOption.GetF("Params.ChaJian.InitWords", seller, StaticValue.DefaultChaJianInitialWords);
            }

            public static void SetInitWords(string seller, string words)
            {
                SynableOption.SetOption("Params.ChaJian.InitWords", seller, words);
            }

            /// <summary>The reply when the parcel has no logistics yet.</summary>
            public static string GetNoLogisPackTip(string seller)
            {
                return SynableOption.GetF("Params.ChaJian.NoLogisPackTip", seller, StaticValue.DefaultChaJianNoLogisPackTip);
            }

            public static void SetNoLogisPackTip(string seller, string tip)
            {
                SynableOption.SetOption("Params.ChaJian.NoLogisPackTip", seller, tip);
            }
        }
    }
}
