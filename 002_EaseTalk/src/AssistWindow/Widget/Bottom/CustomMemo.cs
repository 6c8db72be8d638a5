/*
 * Uploads a seller memo to a buyer's orders and keeps the local trade data in step with what was
 * sent. A call to UploadMemo with a panel and callback starts a worker that picks the order ids,
 * tags the memo text with the seller code and optional date, and builds one memo entity per order.
 * Each entity either replaces the order's memo or is merged with its current memo. The entities
 * are sent with TradeMemoUpdate.Exec, the outcome is shown in a message box, and the local memo
 * and flag of each order that went through are refreshed. The composed memo is then handed to the
 * UI callback. Smaller helpers split and compose memo parts, read the memo of a buyer's last trade
 * and keep a favourite-memo list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EaseTalk.Common;

namespace EaseTalk.AssistWindow.Widget.Bottom
{
    class TradeMemoHelper
    {
        /// <summary>
        /// Returns an empty list instead of null when SplitParts yields null, so callers can always
        /// iterate the result.
        /// </summary>
        static public List<string> SplitToList(string memo)
        {
            var parts = Params.Memo.SplitParts(memo);
            if (parts == null) return new List<string>();
            return new List<string>(parts);
        }

        /// <summary>
        /// Nothing is returned; whatever ComposeMemo2 produces stays with that call, and the list
        /// is passed to it as an array.
        /// </summary>
        static public void ComposeMemo(List<string> parts, string memo)
        {
            Params.Memo.ComposeMemo2(memo, parts.ToArray());
        }

        /// <summary>
        /// Follows buyer data, then the last trade id, then that trade's advanced data, and yields
        /// null as soon as any link is missing.
        /// </summary>
        static public string GetMemoByBuyerNick(string seller, string buyerId, string tid)
        {
            string memo = null;
            var basOfBuyer = Right.Order.Data.BasicTradeDataManager.BuyerDataGet(seller, buyerId, -1, false);
            if (basOfBuyer != null)
            {
                long? tidBase = basOfBuyer.GetLastTradeTid(true);
                if (tidBase != null)
                {
                    var advBase = Right.Order.Data.AdvanceTradeDataManager.GetAdvanceTradeData(seller, seller, tidBase.Value, -1);
                    if (advBase != null)
                    {
                        memo = advBase.SellerMemo;
                    }
                }
            }
            return memo;
        }

        /// <summary>
        /// Same chain as the overload above, but uses BuyerDataGet with its default arguments and
        /// looks the advanced trade up by id alone through GetExist.
        /// </summary>
        static public string GetMemoByBuyerNick(string seller, string buyerId)
        {
            string memo = null;
            var basOfBuyer = Right.Order.Data.BasicTradeDataManager.BuyerDataGet(seller, buyerId);
            if (basOfBuyer != null)
            {
                long? tidBase = basOfBuyer.GetLastTradeTid(true);
                if (tidBase != null)
                {
                    var advBase = Right.Order.Data.AdvanceTradeDataManager.GetExist(tidBase.Value);
                    if (advBase != null)
                    {
                        memo = advBase.SellerMemo;
                    }
                }
            }
            return memo;
        }
        
        /// <summary>
        /// Returns at once; the upload runs on a worker, and uiCallback later receives the composed
        /// memo.
        /// </summary>
        static public void UploadMemo(string seller, string buyerMainNick, string memo, Params.Memo.AppendTypeEnum memoAppendType, RightPanel rp, Action<string> uiCallback)
        {
            UploadMemoInBackground(seller, buyerMainNick, memo, memoAppendType, rp, uiCallback);
        }

        /// <summary>
        /// The shop's favourite memos, kept under its database account as a synced option, so the
        /// shop's accounts share one list. The list returned is a copy: it is stored only by
        /// SetFavMemos.
        /// </summary>
        static public List<string> GetFavMemos(string dbAccount)
        {
            return new List<string>(SynableOption.GetF("TradeMemoHelper.FavMemos", dbAccount, new List<string>()));
        }

        /// <summary>
        /// Writes under the same key that GetFavMemos reads, so the list saved here is the one
        /// later returned.
        /// </summary>
        static public void SetFavMemos(List<string> favMemos, string dbAccount)
        {
            SynableOption.SetOption("TradeMemoHelper.FavMemos", dbAccount, favMemos);
        }

        /// <summary>
        /// The lambda runs off the caller's thread, and uiCallback runs after the await on the
        /// context that was captured. The panel is refreshed only if at least one id is missing
        /// from the fail set. With 3 ids and 3 failures, or with no ids at all, it is not
        /// refreshed.
        /// </summary>
        static private async void UploadMemoInBackground(string seller, string buyerMainNick, string memo, Params.Memo.AppendTypeEnum memoAppendType, RightPanel rp, Action<string> uiCallback)
        {
            string memoNew = await System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                HashSet<long> tids = GetUploadTids(seller, buyerMainNick);
                var result = UploadMemo(memo, tids, seller, buyerMainNick, memoAppendType, true);
                if (result.FailTids.Count < tids.Count)
                {
                    rp.UpdateTradeIfTradeTabIsSelected();
                }
                return result.MemoNew;
            });
            uiCallback(memoNew);
        }

        /// <summary>
        /// Looks the buyer up under the main part of the seller nick. UploadMulti chooses between
        /// all of one day's trades and only the last trade. With no buyer data the set is empty.
        /// </summary>
        static private HashSet<long> GetUploadTids(string seller, string buyer)
        {
            var res = new HashSet<long>();
            var seller_main = EaseTalkClientServerShare.TbNickHelper.GetMainPart(seller);
            var basOfBuyer = Right.Order.Data.BasicTradeDataManager.BuyerDataGet(seller_main, buyer, 1, false);
            if (basOfBuyer != null)
            {
                if (Params.Memo.UploadMulti(seller))
                {
                    res = basOfBuyer.GetOneDayTrades(true);
                }
                else
                {
                    var tidBase = basOfBuyer.GetLastTradeTid(true);
                    if (tidBase != null) res.Add(tidBase.Value);
                }
            }
            return res;
        }

        /// <summary>
        /// The seller code becomes "〈code〉", followed by "*yyyyMMdd*" when AppendTime is on.
        /// AppendTag then puts that tag before or after the memo, with "¦" between them. Example:
        /// memo "ok", code "A1", no time. With AppendTag on the result is "〈A1〉¦ok"; with it off
        /// the result is "ok¦〈A1〉". An empty tag leaves the memo as converted by xToBanJiao.
        /// </summary>
        static private string ComposeMemoWithSellerTag(string seller, string memo)
        {
            var memoNew = ErenLib.Extensions.StringEx.xToBanJiao(memo);
            var seller_ne = Params.Memo.AppendTime(seller) ? "*" + ErenLib.Extensions.BatTime.Now.ToString("yyyyMMdd") + "*" : "";
            var seller_store = Params.Memo.SellerCode(seller);
            if (seller_store != "")
            {
                seller_store = "〈" + seller_store + "〉";
            }
            seller_store += seller_ne;
            if (seller_store != "")
            {
                if (Params.Memo.AppendTag(seller))
                {
                    memoNew = seller_store + "¦" + memoNew;
                }
                else
                {
                    memoNew = memoNew + "¦" + seller_store;
                }
            }
            return memoNew;
        }

        /// <summary>
        /// Carries each order's current memo with flag 0, only as input for merging. Orders with no
        /// advanced data returned get no entity, so the list can be shorter than tids.
        /// </summary>
        static private List<TopApi.TradeNs.MemoEntity> GetUploadMemoEntityOfNotRefund(string seller, string buyerMainNick, HashSet<long> tids)
        {
            var res = new List<TopApi.TradeNs.MemoEntity>();

            var seller_main = EaseTalkClientServerShare.TbNickHelper.GetMainPart(seller);
            var advs = Right.Order.Data.AdvanceTradeDataManager.GetAdvanceTradeDatas(seller_main, seller, new List<long>(tids), 1, false);
            foreach (var adv in advs)
            {
                res.Add(new TopApi.TradeNs.MemoEntity(seller_main, adv.SellerMemo, 0, adv.Tid));
            }

            return res;
        }

        /// <summary>
        /// Every order gets the same text and the seller's MemoFlag.
        /// </summary>
        static private List<TopApi.TradeNs.MemoEntity> BuildReplaceMemoEntities(string memo, HashSet<long> tids, string seller, string sellerMain)
        {
            var res = new List<TopApi.TradeNs.MemoEntity>();
            int flag_memoreplace = Params.Memo.MemoFlag(seller);
            foreach (var tid in tids)
            {
                res.Add(new TopApi.TradeNs.MemoEntity(sellerMain, memo, flag_memoreplace, tid));
            }
            return res;
        }

        /// <summary>
        /// Example: current memo "x" and new memo "y" give "y; x" with Before and "x; y" with
        /// After. An empty current memo, or any other append type, gives "y" alone. The flag is
        /// taken from the seller, not from the input entities.
        /// </summary>
        static private List<TopApi.TradeNs.MemoEntity> BuildAppendMemoEntities(string memo, string seller, List<TopApi.TradeNs.MemoEntity> memoEntities, Params.Memo.AppendTypeEnum appendType)
        {
            int flag_memoreplace = Params.Memo.MemoFlag(seller);
            var refund_list = new List<TopApi.TradeNs.MemoEntity>();
            foreach (var adv in memoEntities)
            {
                string newMemo;
                if (string.IsNullOrEmpty(adv.Memo))
                {
                    newMemo = memo;
                }
                else
                {
                    switch (appendType)
                    {
                        case Params.Memo.AppendTypeEnum.Before:
                            newMemo = memo + "; " + adv.Memo;
                            break;
                        case Params.Memo.AppendTypeEnum.After:
                            newMemo = adv.Memo + "; " + memo;
                            break;
                        default:
                            newMemo = memo;
                            break;
                    }
                }
                refund_list.Add(new TopApi.TradeNs.MemoEntity(adv.SellerMain, newMemo, flag_memoreplace, adv.Tid));
            }
            return refund_list;
        }
        
        /// <summary>
        /// Main upload path, also used for the retry. Passing needComposeMemo false skips the
        /// seller tag, so text that is already tagged is not tagged again.
        /// </summary>
        static public UploadMemoResult UploadMemo(string memo, HashSet<long> tids, string seller, string buyerMainNick, Params.Memo.AppendTypeEnum memoAppendType, bool needComposeMemo = true)
        {
            var seller_main = EaseTalkClientServerShare.TbNickHelper.GetMainPart(seller);
            if (needComposeMemo) memo = ComposeMemoWithSellerTag(seller, memo ?? "");

            // A null memo is possible here only when composing is skipped; it becomes "" so Trim
            // and the later entities never see null.
            memo = memo ?? "";
            memo = memo.Trim();

            List<TopApi.TradeNs.MemoEntity> memoEntities;
            // Replacing needs no current memos; appending reads them first, which may drop orders
            // whose trade could not be read.
            if (memoAppendType == Params.Memo.AppendTypeEnum.Replace)
            {
                memoEntities = BuildReplaceMemoEntities(memo, tids, seller, seller_main);
            }
            else
            {
                List<TopApi.TradeNs.MemoEntity> memoEntities2 = GetUploadMemoEntityOfNotRefund(seller, buyerMainNick, tids);
                memoEntities = BuildAppendMemoEntities(memo, seller, memoEntities2, memoAppendType);
            }

            // Exec returns the ids that failed to update.
            var fails = TopApi.TradeNs.TradeMemoUpdate.Exec(memoEntities);
            if (fails.Count > 0)
            {
                var failInfo = string.Format("订单备注更新完成。\n\n成功{0}条，失败{1}条。\n\n失败条目为店铺备注锁定所致", memoEntities.Count, fails.Count);
                // The callback retries only the failed ids, with the already composed memo and
                // composing turned off.
                EaseTalk.Common.MsgBox.Show(failInfo, (bret) =>
                {
                    UploadMemoResult result = TradeMemoHelper.UploadMemo(memo, fails, seller, buyerMainNick, memoAppendType, false);
                    fails = result.FailTids;
                });
            }
            else
            {
                EaseTalk.Common.MsgBox.Show("订单备注更新成功", "备注上传完成", "备注上传完成");
            }

            // Local copies are updated only for orders uploaded and not in the fail set (an append
            // sends only the orders whose trade could be read). Each order takes its own uploaded
            // text, since appending gives each order a different memo.
            if (fails.Count < tids.Count)
            {
                // 部分上传成功
                foreach (var id in tids)
                {
                    // The Exists check skips ids that got no entity, because Find would otherwise
                    // return null for them.
                    if (fails.Contains(id) == false && memoEntities.Exists(m => m.Tid == id))
                    {
                        // 刷新备注
                        var memo_upload = memoEntities.Find(m => m.Tid == id).Memo;
                        Right.Order.Data.AdvanceTradeDataManager.UpdateSellerMemo(id, memo_upload);
                        // The stored flag is the seller's MemoFlag, the same value the entities
                        // were sent with.
                        Right.Order.Data.BasicTradeDataManager.SetFlag(seller_main, buyerMainNick, id, Params.Memo.MemoFlag(seller));
                    }
                }

            }
            // MemoNew is the tagged, trimmed input text, not the merged per-order text an append
            // produces.
            return new UploadMemoResult { FailTids = fails, MemoNew = memo };
        }
    }

    /// <summary>
    /// FailTids holds the order ids whose update failed; MemoNew holds the memo text after tagging
    /// and trimming.
    /// </summary>
    class UploadMemoResult
    {
        public HashSet<long> FailTids;
        public string MemoNew;
    }
}
