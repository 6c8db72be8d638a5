using EaseTalk.Options;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        /// <summary>
        /// Address-check replies (核对), kept per seller as synced options (SynableOption).
        /// </summary>
        public static class Hedui
        {
            /// <summary>What is added to each SKU of the reply.</summary>
            public enum SkuAppendInfoEnum
            {
                None,
                GoodsUrl,
                GoodsTitle
            }

            /// <summary>The reply is sent at once (else it is put into the chat input box).</summary>
            public static bool IsSendMode(string seller)
            {
                return SynableOption.GetF("Params.Hedui.IsSendMode", seller, false);
            }

            public static void SetSendType(string seller, bool isSend)
            {
                SynableOption.SetOption("Params.Hedui.IsSendMode", seller, isSend);
            }

            public static bool IsAppendBuyerMessage(string seller)
            {
                return SynableOption.GetF("Params.Hedui.AppendBuyerMessage", seller, false);
            }

            public static void SetAppendBuyerMessage(string seller, bool append)
            {
                SynableOption.SetOption("Params.Hedui.AppendBuyerMessage", seller, append);
            }

            public static bool IsAppendBuyerInvoiceInfo(string seller)
            {
                return SynableOption.GetF("Params.Hedui.AppendInvoice", seller, false);
            }

            public static void SetAppendInvoice(string seller, bool append)
            {
                SynableOption.SetOption("Params.Hedui.AppendInvoice", seller, append);
            }

            public static bool IsAppendSku(string seller)
            {
                return SynableOption.GetF("Params.Hedui.AppendSku", seller, false);
            }

            public static void SetAppendSKU(string seller, bool append)
            {
                SynableOption.SetOption("Params.Hedui.AppendSku", seller, append);
            }

            /// <summary>The buyer is warned when the address he gave differs from the order's.</summary>
            public static bool IsTipAddrDiff(string seller)
            {
                return SynableOption.GetF("Params.Hedui.TipAddrDiff", seller, true);
            }

            public static void SetTipAddrDiff(string seller, bool tip)
            {
                SynableOption.SetOption("Params.Hedui.TipAddrDiff", seller, tip);
            }

            public static SkuAppendInfoEnum GetSkuAdditType(string seller)
            {
                return SynableOption.GetF("Params.Hedui.SkuAppendInfoType", seller, SkuAppendInfoEnum.GoodsUrl);
            }

            public static void SetSkuAppendinfoType(string seller, SkuAppendInfoEnum type)
            {
                SynableOption.SetOption("Params.Hedui.SkuAppendInfoType", seller, type);
            }

            /// <summary>The words the reply opens with.</summary>
            public static string GetInitWords(string seller)
            {
                return SynableOption.GetF("Params.Hedui.InitWords", seller, StaticValue.DefaultHeduiInitialWords);
            }

            public static void SetInitWords(string seller, string words)
            {
                SynableOption.SetOption("Params.Hedui.InitWords", seller, words);
            }
        }
    }
}
