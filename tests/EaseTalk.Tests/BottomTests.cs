using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EaseTalk.AssistWindow.Widget.Bottom;
using EaseTalk.AssistWindow.Widget.Bottom.BuyerNote;
using EaseTalk.Common;
using EaseTalk.TopApi.TradeNs;
using EaseTalkClientServerShare.Entity.BuyerNote;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// What the bottom panel's controls rest on outside their WPF parts: the trade memo as
    /// TradeMemoHelper writes it, and the buyer notes with their favourites.
    /// </summary>
    public class BottomTests
    {
        private static object CallMemoHelper(string name, params object[] args)
        {
            return typeof(TradeMemoHelper).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void MemoIsTaggedWithTheSellersCodeAndJoinedToEachTradesMemo()
        {
            var shop = "memo-" + Guid.NewGuid().ToString("N");
            var seller = shop + ":小林";
            Params.Memo.AppendTime(seller, false);
            Params.Memo.AppendTag(seller, true);
            Params.Memo.SaveFlag(seller, 2);
            // full-width letters become half-width; the tag goes in front, or behind by default
            Assert.Equal("〈小林〉¦发SF", CallMemoHelper("ComposeMemoWithSellerTag", seller, "发ＳＦ"));
            Params.Memo.AppendTag(seller, false);
            Assert.Equal("发SF¦〈小林〉", CallMemoHelper("ComposeMemoWithSellerTag", seller, "发ＳＦ"));

            var trades = new List<MemoEntity> { new MemoEntity(shop, "旧备注", 0, 1), new MemoEntity(shop, "", 0, 2) };
            var before = (List<MemoEntity>)CallMemoHelper("BuildAppendMemoEntities", "新", seller, trades, Params.Memo.AppendTypeEnum.Before);
            var after = (List<MemoEntity>)CallMemoHelper("BuildAppendMemoEntities", "新", seller, trades, Params.Memo.AppendTypeEnum.After);
            // a trade without a memo gets the new one alone; every trade takes the seller's flag
            Assert.Equal(new[] { "新; 旧备注", "新" }, before.Select(x => x.Memo));
            Assert.Equal(new[] { "旧备注; 新", "新" }, after.Select(x => x.Memo));
            Assert.All(before, x => Assert.Equal(2, x.Flag));
        }

        [Fact]
        public void TheSellersOwnNoteComesBeforeNewerNotesOfTheShopsOtherAccounts()
        {
            var shop = "note-" + Guid.NewGuid().ToString("N");
            var mine = BuyerNoteHelper.Add("buyer_amy", shop + ":a", "要发顺丰");
            BuyerNoteHelper.Add("buyer_amy", shop + ":b", "已退款");
            Assert.Equal("要发顺丰", BuyerNoteHelper.GetNoteInfo("buyer_amy", shop + ":a").Note);
            // an account without a note of its own reads the newest one
            Assert.Equal("已退款", BuyerNoteHelper.GetNoteInfo("buyer_amy", shop + ":c").Note);
            BuyerNoteHelper.Update("要发顺丰，加急", mine);
            Assert.Equal("要发顺丰，加急", BuyerNoteHelper.GetNoteInfo("buyer_amy", shop + ":c").Note);
            Assert.Null(BuyerNoteHelper.GetNoteInfo("buyer_bob", shop + ":a"));
        }

        [Fact]
        public void AFavouriteNoteLeavesTheMenuWhenTakenOut()
        {
            var account = BuyerNoteHelper.GetAccount("fav-" + Guid.NewGuid().ToString("N"));
            var fav = EntityHelper.Create<FavoriteNoteEntity>(account);
            fav.Note = "老客户，优先发货";
            DbHelper.SaveEntity(fav);
            Assert.Equal("老客户，优先发货", BuyerNoteHelper.GetFavorite(account).Single().Note);
            BuyerNoteHelper.Favorite(fav);
            Assert.Empty(BuyerNoteHelper.GetFavorite(account));
        }
    }
}
