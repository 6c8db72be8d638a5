using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using EaseTalk.AssistWindow.Widget.Right.CouponNs;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.AssistWindow.Widget.Right.ShortCut;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.TreeviewHelper;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.FenraTro.ChatDeskNs.Automators;
using EaseTalk.HistoryChatRecord;
using EaseTalkClientServerShare.Entity;
using ErenLib.Extensions;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The assist window's tabs as far as they run without WPF: the goods tab's goods from the
    /// on-sale download and its quantity filter, the coupon tab's list, the goods knowledge shown
    /// when the buyer links a goods, and the shortcut tab's export read back by its importer.
    /// </summary>
    [Collection("TopGateway")]
    public class AssistTabsTests : IClassFixture<TopGatewayFixture>
    {
        private const string Seller = TopGatewayFixture.Seller;

        public AssistTabsTests(TopGatewayFixture fixture)
        {
        }

        private static DataSet GoodsTables => (DataSet)typeof(BasicGoodsInfoManager).GetField("ds", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        /// <summary>
        /// No goods file, no goods table in memory and no download started in the last 10 s: the
        /// next look-up downloads them.
        /// </summary>
        private static void ForgetGoods()
        {
            File.Delete(PathEx.GetFilenameUnderAppDataDir("GoodsInfoBasic_" + Seller));
            if (GoodsTables.Tables.Contains(Seller)) GoodsTables.Tables.Remove(Seller);
            var downTimes = (System.Collections.Concurrent.ConcurrentDictionary<string, DateTime>)typeof(BasicGoodsInfoManager)
                .GetField("_downTimeDict", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            downTimes.TryRemove(Seller, out _);
        }

        [Fact]
        public void OnSaleGoodsAreDownloadedThroughTheGatewayIntoTheGoodsTable()
        {
            ForgetGoods();
            try
            {
                Assert.Equal("亚麻长裤", BasicGoodsInfoManager.UseGoodsInfoByNumiidFromLocal(5002, Seller).Title);
                // the shop's goods in stock are not on sale
                Assert.Equal(new HashSet<long> { 5003 }, BasicGoodsInfoManager.FilterNotExitedGoods(new HashSet<long> { 5001, 5002, 5003 }, Seller));
            }
            finally
            {
                ForgetGoods();
            }
        }

        [Fact]
        public void GoodsSearchSelectsOnTheSoldQuantity()
        {
            ForgetGoods();
            DataRow[] rows;
            try
            {
                BasicGoodsInfoManager.UseGoodsInfoByNumiidFromLocal(5001, Seller);
                // The filter UseGoodsInfoByKeyword builds for the keyword ">10" (its Grid parameter
                // keeps it from being called here).
                rows = GoodsTables.Tables[Seller].Select("(SoldQuantity >= 10)");
            }
            finally
            {
                ForgetGoods();
            }

            Assert.Equal(new long[] { 5001 }, rows.Select(r => (long)r[EATT.NumIid]));
        }

        [Fact]
        public void CouponHiddenBySellerLeavesHisCouponTab()
        {
            var seller = Seller + ":cs" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var coupon = CouponManager.GetUsableCoupons(seller, out _, out _, out _).Single();
            Assert.Equal(801, coupon.ActivityId);

            // As the card's 隐藏 box does before the tab draws its list again.
            coupon.AddHide(seller);
            Params.Coupon.Hide(seller, true);
            CouponManager.MarkDirty();

            Assert.Empty(CouponManager.GetUsableCoupons(seller, out _, out _, out _));
            Assert.Single(CouponManager.GetUsableCoupons(Seller + ":other", out _, out _, out _));
        }

        [Fact]
        public void CouponsOfAShopAreDownloadedOnceItsKeyIsSet()
        {
            var shop = "cp" + Guid.NewGuid().ToString("N").Substring(0, 12);
            // without a session key the download fails
            Assert.Empty(CouponManager.GetUsableCoupons(shop, out _, out _, out _));
            TopApi.TopKeyManager.SetKey(shop, TopGatewayFixture.SessionKey);
            try
            {
                Assert.Equal(801, CouponManager.GetUsableCoupons(shop, out _, out _, out _).Single().ActivityId);
            }
            finally
            {
                TopApi.TopKeyManager.RemoveKey(shop, true);
            }
        }

        /// <summary>The account finder when no chat client runs (it looks through Win32 windows): no seller is logged in.</summary>
        private class NoClientFinder : QnAccountFinder
        {
            public override Dictionary<string, LoginedSeller> GetLoginedSellers() => new Dictionary<string, LoginedSeller>();
        }

        [Fact]
        public void KnowledgeOfTheGoodsTheBuyerLinksIsShownWhileTheOptionIsOn()
        {
            var finder = typeof(QnAccountFinderFactory).GetField("_finder", BindingFlags.NonPublic | BindingFlags.Static);
            finder.SetValue(null, new NoClientFinder());
            var desk = new ChatDesk("kj" + Guid.NewGuid().ToString("N").Substring(0, 12));
            var now = DateTime.Now;
            desk.ChatRecord.SetStatements(new List<Statement>
            {
                Statement.CreateFromOcr("buyer1", "这个有货吗", now.AddMinutes(-2), Statement.Role.Buyer, new HashSet<long> { 7002 }),
                Statement.CreateFromOcr(desk.Seller, "推荐这款", now.AddMinutes(-1), Statement.Role.Seller, new HashSet<long> { 7003 }),
            }, desk.Seller, "buyer1");

            try
            {
                Params.IsShowGoodsKnowledgeWhenBuyerTalkIt = false;
                Assert.Null(ChatRecordGoodsLinkDetector.GetTalkedGoods(desk, desk.ChatRecord.Dialog));
                Params.IsShowGoodsKnowledgeWhenBuyerTalkIt = true;
                Assert.Equal(7002, ChatRecordGoodsLinkDetector.GetTalkedGoods(desk, desk.ChatRecord.Dialog));
                // the same chat record again: nothing new to show
                Assert.Null(ChatRecordGoodsLinkDetector.GetTalkedGoods(desk, desk.ChatRecord.Dialog));
            }
            finally
            {
                Params.IsShowGoodsKnowledgeWhenBuyerTalkIt = Params.IsShowGoodsKnowledgeWhenBuyerTalkItDefault;
                finder.SetValue(null, null);
            }
        }

        private static TreeDbAccessor TeamTree(string seller) => new TreeDbAccessor(typeof(ShortcutCatalogEntity), typeof(ShortcutEntity), AccountHelper.GetTeamDbConnectString(seller));

        [Fact]
        public void ShortcutSheetExportedIsReadBackByItsImporter()
        {
            var from = "se" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var to = "si" + Guid.NewGuid().ToString("N").Substring(0, 12);
            TeamTree(from).CreateRootCatalog("root-team-" + from);
            new TreeDbAccessor(typeof(ShortcutCatalogEntity), typeof(ShortcutEntity), AccountHelper.GetDbConnectString(from)).CreateRootCatalog("root-own-" + from);
            TeamTree(to).CreateRootCatalog("root-team-" + to);
            var team = TeamTree(from);
            var c = EntityHelper.Create<ShortcutCatalogEntity>(team.DbAccount);
            c.Name = "售后";
            team.HandleNodeAppendAddRm(c, team.Root.EntityId);
            var s = EntityHelper.Create<ShortcutEntity>(team.DbAccount);
            s.Code = "th";
            s.Text = "七天无理由";
            team.HandleNodeAppendAddRm(s, c.EntityId);
            var fn = Path.Combine(Path.GetTempPath(), "bk" + Guid.NewGuid().ToString("N"));

            // As the backup writes the shop's phrases.
            ExporterV3.Export(fn, from, out string pubFn, out string pubDir);

            // The team sheet goes by the export's name (not by its image folder's).
            Assert.EndsWith(Path.GetFileName(fn), pubFn);
            Importer.ImportShortcut_Replace(pubFn, to);
            var imported = TeamTree(to);
            var catalog = (ShortcutCatalogEntity)imported.ReadAllDescendantNodeFromDb(imported.Root.EntityId).Single();
            Assert.Equal("售后", catalog.Name);
            Assert.Equal("七天无理由", ((ShortcutEntity)imported.ReadAllDescendantNodeFromDb(catalog.EntityId).Single()).Text);
        }
    }
}
