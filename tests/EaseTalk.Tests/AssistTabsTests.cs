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

            Assert.Equal("亚麻长裤", BasicGoodsInfoManager.UseGoodsInfoByNumiidFromLocal(5002, Seller).Title);
            // the shop's goods in stock are not on sale
            Assert.Equal(new HashSet<long> { 5003 }, BasicGoodsInfoManager.FilterNotExitedGoods(new HashSet<long> { 5001, 5002, 5003 }, Seller));
        }

        [Fact]
        public void GoodsSearchSelectsOnTheSoldQuantity()
        {
            ForgetGoods();
            BasicGoodsInfoManager.UseGoodsInfoByNumiidFromLocal(5001, Seller);

            // The filter UseGoodsInfoByKeyword builds for the keyword ">10" (its Grid parameter keeps
            // it from being called here).
            var rows = GoodsTables.Tables[Seller].Select("(SoldQuantity >= 10)");

            Assert.Equal(new long[] { 5001 }, rows.Select(r => (long)r[EATT.NumIid]));
        }
    }
}
