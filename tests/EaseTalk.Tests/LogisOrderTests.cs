using System;
using System.Collections.Generic;
using System.Linq;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.Common;
using TraceHelper = EaseTalk.AssistWindow.Widget.Bottom.LogisHelper;
using EaseTalk.AssistWindow.Widget.Right.Logis.Data;
using EaseTalk.AssistWindow.Widget.Right.Order.Data;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The data behind the order and logistics tabs, read through their managers from the TOP
    /// gateway stand-in (TopGatewayFixture).
    /// </summary>
    [Collection("TopGateway")]
    public class LogisOrderTests : IClassFixture<TopGatewayFixture>
    {
        private const string Seller = TopGatewayFixture.Seller;

        public LogisOrderTests(TopGatewayFixture fixture)
        {
        }

        [Fact]
        public void BuyersTradesAreGroupedAsTheOrderTabReadsThem()
        {
            var data = BasicTradeDataManager.BuyerDataGet(Seller, "buyer_amy");
            Assert.Equal(new long[] { 3001 }, data.UnPayTrades.Select(x => x.Tid));
            Assert.Empty(data.UnSendTrades);
            var shipped = data.UnReceiveTrades.Single();
            Assert.Equal(3002, shipped.Tid);
            // nothing waits to be shipped, so the unpaid trade is the one to handle; it is also the latest
            Assert.Equal(3001, data.GetPrimaryTrades().Single().Tid);
            Assert.Equal(3001, data.GetLastTrade().Tid);
            Assert.Equal("纯棉短袖T恤 等2 个宝贝", shipped.TradeShortTitle);
            Assert.True(shipped.HasLogis);
            // postage can be changed only before payment
            Assert.True(data.UnPayTrades.Single().CanModiPost);
            Assert.False(shipped.CanModiPost);
            // the second read comes from the cache
            Assert.Same(data, BasicTradeDataManager.BuyerDataGet(Seller, "buyer_amy"));
        }

        [Fact]
        public void ReceiveAddressesComeFromTheBuyersFullTrades()
        {
            var addrs = RecieverAddrHelper.GetReciever(Seller, "buyer_amy", out var trades);
            Assert.Equal(2, trades.Count);
            // both trades go to the same address, which is listed once
            var addr = addrs.Single();
            Assert.Equal("浙江省杭州市西湖区文三路1号", addr.Addr);
            Assert.Equal("西湖区", addr.Area.Town);
            // the built-in area table holds only the four municipalities
            Assert.Equal(-1, addr.AreaId);
            var full = AdvanceTradeDataManager.GetExist(3002);
            Assert.True(full.IsJuHuaShuan);
            Assert.Equal("满100减10", AdvanceTradeDataManager.GetExist(3001).GetPromotion(40001));
        }

        [Fact]
        public void TraceOfATradeAndOfTheBuyersShippedTrades()
        {
            var trace = TraceHelper.GetLogisticsTrace(3002L, Seller, Seller);
            Assert.Contains("运单号：STO100200300", trace);
            Assert.Contains("快递公司：申通E物流", trace);
            Assert.Contains("2026-12-07 08:00:00,到达杭州中转部", trace);
            // a waybill with one step gets a single line
            Assert.Contains("物流信息：2026-12-06 11:00:00,已揽件", trace);

            // the buyer's view: one paragraph per waybill of the shipped trade, the unpaid one left out
            var desc = TraceHelper.GetLogisticsTrace("buyer_amy", Seller, Seller);
            Assert.Contains("您购买的 [纯棉短袖T恤 等2 个宝贝] 已发出", desc);
            Assert.Contains("运单号：STO100200300", desc);
            Assert.Contains("运单号：SF900800700", desc);
        }

        [Fact]
        public void TradeWeightCountsItsItemsButTheRefundedOnes()
        {
            var seller = "order-" + Guid.NewGuid().ToString("N");
            GoodsWeightManager.SetWeightKg(seller, 7001, 0.25);
            var trade = new BasicTradeData(new Top.Api.Domain.Trade
            {
                Tid = 9001,
                Status = "WAIT_SELLER_SEND_GOODS",
                Orders = new List<Top.Api.Domain.Order>
                {
                    new Top.Api.Domain.Order { Oid = 1, NumIid = 7001, Num = 3 },
                    new Top.Api.Domain.Order { Oid = 2, NumIid = 7002, Num = 1, RefundStatus = "SUCCESS" },
                    // goods whose info is not loaded add nothing
                    new Top.Api.Domain.Order { Oid = 3, NumIid = 7003, Num = 1 },
                }
            });
            var goods = new Dictionary<long, GoodsInfo>
            {
                [7001] = new GoodsInfo { BasicInfo = new GoodsInfoBasic { NumIid = 7001 } },
                [7002] = new GoodsInfo { BasicInfo = new GoodsInfoBasic { NumIid = 7002 } },
            };
            var full = new FullTradeData(seller, "buyer_amy", trade, null, null, goods);
            Assert.Equal("750克", full.WeightDesc);
            // from a kilogram on, one decimal in kilograms
            GoodsWeightManager.SetWeightKg(seller, 7001, 0.8);
            Assert.Equal("2.4千克", full.WeightDesc);
            // an address whose order weights are all unknown weighs unknown, not 0
            Assert.Equal(-1, new ShowData.ShowAddr().GetWeightFromOrders());
        }

        [Fact]
        public void LogisticsGridStarsTheFavouriteCarriersOrListsOnlyThem()
        {
            var seller = Seller + ":" + Guid.NewGuid().ToString("N");
            var beijing = new Area3Level("北京市", "北京城区", "东城区");
            var shanghai = new Area3Level("上海市", "上海城区", "浦东新区");
            var row = LogisDataProvider.GetLogisList(beijing, shanghai, 2.3, seller).Single();
            Assert.Equal("申通E物流", row.CompanyName);
            Assert.Equal("20", row.Fee);

            LogisPartner.UpdateFavoritePartners(new List<string> { "申通E物流" }, seller);
            Assert.Equal("申通E物流★", LogisDataProvider.GetLogisList(beijing, shanghai, 2.3, seller).Single().CompanyName);
            // only the favourites: the carrier is listed without its star, and gone once it is no favourite
            Params.Logis.SetOnlyShowMyPartner(seller, true);
            Assert.Equal("申通E物流", LogisDataProvider.GetLogisList(beijing, shanghai, 2.3, seller).Single().CompanyName);
            LogisPartner.UpdateFavoritePartners(new List<string> { "顺丰速运" }, seller);
            Assert.Empty(LogisDataProvider.GetLogisList(beijing, shanghai, 2.3, seller));
        }

        [Fact]
        public void AreaTreeIsLookedUpByName()
        {
            Assert.Equal(190101, AreaMgr.GetAreaCode("北京市", "北京城区", "东城区"));
            Assert.Equal(new[] { "上海城区", "上海郊县" }, AreaMgr.GetCityList("上海市"));
            Assert.Contains("崇明县", AreaMgr.GetTownList("上海郊县"));
            Assert.Equal("天津市", AreaMgr.GetProvinceById(190301));
            Assert.Equal(290000, AreaMgr.GetStateIdByAnyAreaId(190301));
            // names must be spelt as in the table
            Assert.Equal(-1, AreaMgr.GetAreaCode("北京", "北京城区", "东城区"));
            Assert.Empty(AreaMgr.GetCityList("浙江省"));
        }
    }
}
