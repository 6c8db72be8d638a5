using EaseTalkClientServerShare;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        /// <summary>
        /// Writing trade memos, kept per seller as synced options (SynableOption).
        /// </summary>
        public static class Memo
        {
            /// <summary>Where the new memo goes against the trade's memo.</summary>
            public enum AppendTypeEnum
            {
                Before,
                After,
                Replace
            }

            public static AppendTypeEnum GetAppendType(string seller)
            {
                return SynableOption.GetF("Params.Memo.AppendType", seller, AppendTypeEnum.Replace);
            }

            public static void SetAppendType(AppendTypeEnum appendType, string seller)
            {
                SynableOption.SetOption("Params.Memo.AppendType", seller, appendType);
            }

            /// <summary>The seller's code the memo is tagged with; by default ToCnCode of the seller.</summary>
            public static string SellerCode(string seller)
            {
                return SynableOption.GetF("Params.Memo.SellerCode", seller, ToCnCode(seller));
            }

            public static void SellerCode(string seller, string code)
            {
                SynableOption.SetOption("Params.Memo.SellerCode", seller, code);
            }

            /// <summary>The tag carries the day the memo was written.</summary>
            public static bool AppendTime(string seller)
            {
                return SynableOption.GetF("Params.Memo.AppendTime", seller, true);
            }

            public static void AppendTime(string seller, bool append)
            {
                SynableOption.SetOption("Params.Memo.AppendTime", seller, append);
            }

            /// <summary>The tag goes in front of the memo (else behind it).</summary>
            public static bool AppendTag(string seller)
            {
                return SynableOption.GetF("Params.Memo.AppendTag", seller, false);
            }

            public static void AppendTag(string seller, bool inFront)
            {
                SynableOption.SetOption("Params.Memo.AppendTag", seller, inFront);
            }

            /// <summary>The flag (0 none, 1 to 5) set with the memo.</summary>
            public static int MemoFlag(string seller)
            {
                return SynableOption.GetF("Params.Memo.Flag", seller, 0);
            }

            public static void SaveFlag(string seller, int flag)
            {
                SynableOption.SetOption("Params.Memo.Flag", seller, flag);
            }

            /// <summary>The memo goes to every trade of the buyer (else only to the latest).</summary>
            public static bool UploadMulti(string seller)
            {
                return SynableOption.GetF("Params.Memo.UploadMulti", seller, true);
            }

            public static void UploadMulti(string seller, bool multi)
            {
                SynableOption.SetOption("Params.Memo.UploadMulti", seller, multi);
            }

            /// <summary>
            /// The parts of a memo: its text and the seller tags TradeMemoHelper joins to it with
            /// '¦'. An empty memo has none (null).
            /// </summary>
            public static string[] SplitParts(string memo)
            {
                if (string.IsNullOrEmpty(memo)) return null;
                return memo.Split('¦');
            }

            /// <summary>The memo with the non-empty parts joined after it by '¦'.</summary>
            public static string ComposeMemo2(string memo, params string[] parts)
            {
                var all = new System.Collections.Generic.List<string> { memo };
                all.AddRange(parts);
                return string.Join("¦", all.FindAll(x => !string.IsNullOrEmpty(x)));
            }

            /// <summary>
            /// The name the seller goes by in the shop: the sub-account part of "shop:name", the
            /// nick itself for a main account.
            /// </summary>
            public static string ToCnCode(string seller)
            {
                if (TbNickHelper.IsMainAccount(seller)) return seller;
                return seller.Substring(seller.IndexOf(':') + 1).Trim();
            }
        }
    }
}
