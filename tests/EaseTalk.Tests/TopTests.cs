using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using EaseTalk.Common;
using EaseTalk.Tellevan;
using EaseTalk.TopApi;
using EaseTalk.TopApi.CouponNs;
using EaseTalk.TopApi.Goods;
using EaseTalk.TopApi.Logis;
using EaseTalk.TopApi.Shop;
using EaseTalk.TopApi.TradeNs;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>The TOP gateway stand-in on a free loopback port, with a fresh copy of its shop data.</summary>
    public class TopGatewayFixture : IDisposable
    {
        public const string Seller = "test_seller";
        public const string SessionKey = "6102a9c8d7e6f5a4b3c2d1e0f9a8b7c6";
        private readonly Servers.ServerHost _host;

        public TopGatewayFixture()
        {
            int port = NetTests.FreePort();
            _host = Servers.ServerHost.Start(port, Path.Combine(Path.GetTempPath(), "toptests-" + Guid.NewGuid().ToString("N")));
            Params.TopServerUrl = "http://127.0.0.1:" + port + "/router/rest";
            Params.TellevanServer = "http://127.0.0.1:" + port + "/tellevan";
            TopKeyManager.SetKey(Seller, SessionKey);
        }

        public void Dispose()
        {
            _host.Dispose();
        }
    }

    [Collection("TopGateway")]
    public class TopTests : IClassFixture<TopGatewayFixture>
    {
        private const string Seller = TopGatewayFixture.Seller;

        public TopTests(TopGatewayFixture fixture)
        {
        }

        [Fact]
        public void BuyersTradesComeWithTheBuyerNickDecrypted()
        {
            var trades = TradesSoldGet.DownBasicData(Seller, "buyer_amy");
            Assert.Equal(new long[] { 3001, 3002 }, trades.Select(x => x.Tid).OrderBy(x => x));
            Assert.All(trades, t => Assert.Equal("buyer_amy", t.BuyerNick));
            Assert.Equal(2, trades.First(x => x.Tid == 3002).Orders.Count);
        }

        [Fact]
        public void FullTradeHasItsReceiverDecryptedAndTheFieldsItsReadersUse()
        {
            var trade = TradeFullinfoGet.Down(Seller, Seller, new List<long> { 3001 }).Single();
            Assert.Equal("王小美", trade.ReceiverName);
            Assert.Equal("13800000001", trade.ReceiverMobile);
            Assert.Equal("文三路1号", trade.ReceiverAddress);
            Assert.Equal("buyer_amy", trade.BuyerNick);
            Assert.Equal("amy@mail.example", trade.BuyerEmail);
            // read by AdvanceTradeData and TopReciever, missing from the field list before
            Assert.Equal("请尽快发货", trade.BuyerMessage);
            Assert.Equal("310013", trade.ReceiverZip);
            Assert.Equal("WAP", trade.TradeFrom);
            Assert.Equal("满100减10", trade.PromotionDetails.Single().PromotionDesc);
            // one unknown tid makes the whole batch fail
            Assert.Null(TradeFullinfoGet.Down(Seller, Seller, new List<long> { 3001, 9999 }));
        }

        [Fact]
        public void RatesComeWithNicksDecodedAndTheirContent()
        {
            var rate = TraderatesGet.Down(Seller, 3003).Single();
            Assert.Equal("buyer_bob", rate.Nick);
            Assert.Equal(Seller, rate.RatedNick);
            Assert.Equal(3003, rate.Tid);
            Assert.Equal(4004, rate.Oid);
            Assert.Equal("good", rate.Result);
            Assert.Equal("质量很好", rate.Content);
            Assert.Equal("谢谢惠顾", rate.Reply);
        }

        [Fact]
        public void MemoUpdateIsReadBackAndAnEmptyMemoResetsIt()
        {
            Assert.True(TradeMemoUpdate.Exec(new MemoEntity(Seller, "已核对地址", 2, 3003)));
            Assert.Equal("已核对地址", TradeFullinfoGet.Down(Seller, Seller, new List<long> { 3003 })[0].SellerMemo);
            var fails = TradeMemoUpdate.Exec(new List<MemoEntity> { new MemoEntity(Seller, "", 0, 3003), new MemoEntity(Seller, "x", 1, 9999) });
            Assert.Equal(new long[] { 9999 }, fails);
            Assert.Equal("", TradeFullinfoGet.Down(Seller, Seller, new List<long> { 3003 })[0].SellerMemo);
        }

        [Fact]
        public void PostageChangeReturnsTheNewFeeAndPayment()
        {
            Assert.True(TradePostageUpdate.Exec(Seller, 3001, 5, out string fee, out string payment));
            Assert.Equal("5.00", fee);
            Assert.Equal("64.00", payment);
            // a paid trade keeps its postage
            Assert.False(TradePostageUpdate.Exec(Seller, 3002, 0, out fee, out payment));
            Assert.Null(fee);
        }

        [Fact]
        public void CloseClosesAnOpenTradeOnce()
        {
            Assert.True(TradeClose.Close(Seller, 3004));
            Assert.Equal("TRADE_CLOSED", TradesSoldGet.DownBasicData(Seller, "buyer_bob").Single(x => x.Tid == 3004).Status);
            Assert.False(TradeClose.Close(Seller, 3004));
        }

        [Fact]
        public void ReceiveTimeDelayOnlyForAShippedTrade()
        {
            Assert.True(TradeReceivetimeDelay.Exec(Seller, 3002, 3));
            Assert.False(TradeReceivetimeDelay.Exec(Seller, 3003, 3));
        }

        [Fact]
        public void SplitTradeTraceIsFetchedPerShipment()
        {
            var traces = LogisticsTraceSearch.GetLogisticsTrace(3002, Seller, Seller);
            Assert.Equal(new[] { "STO100200300", "SF900800700" }, traces.Select(x => x.OutSid));
            Assert.Equal("到达杭州中转部", traces[0].TraceList[1].StatusDesc);
            // a trade that never shipped has no trace
            Assert.Empty(LogisticsTraceSearch.GetLogisticsTrace(3001, Seller, Seller));
        }

        [Fact]
        public void CouriersAndPartnersWithCarriage()
        {
            var companies = LogisticsCompaniesGet.Down(Seller);
            Assert.Contains(companies.LogisticsCompanies, x => x.Id == 505 && x.Name == "顺丰速运");
            Assert.True(LogisticsPartnersGet.Down("330106", "110105", out var partners, Seller));
            var sto = partners.Single(x => x.Partner.CompanyId == 100);
            Assert.Equal(800, sto.Carriage.InitialFee);
            Assert.Equal(400, sto.Carriage.AddFee);
        }

        [Fact]
        public void ShopAddressesAreaTableAndCategories()
        {
            var addresses = LogisticsAddressSearch.Down(Seller);
            Assert.Equal("浦东新区", addresses[0].Town);
            Assert.StartsWith("330000,浙江省,1,2,", AreasGet.GetAreas(Seller));
            Assert.Equal("上衣", SellerCatsListGet.DownSellerCats(Seller).Single().Name);
            Assert.False(UserSellerGet.IsTmall(Seller));
        }

        [Fact]
        public void ItemDetailsComeWithSkuNamesAliased()
        {
            var items = ItemsSellerListGet.DownGoodsDetail(Seller, new HashSet<long> { 5001, 5002 });
            var shirt = items.Single(x => x.NumIid == 5001);
            Assert.Equal("1627207:28341:颜色:深黑;20509:28314:尺码:M", shirt.Skus[0].PropertiesName);
            // read by GoodsWeightManager, missing from the field list before
            Assert.Equal("0.25", shirt.ItemWeight);
            Assert.Equal(37, shirt.SoldQuantity);
        }

        [Fact]
        public void PromotionsAndCoupons()
        {
            var activities = PromotionActivityGet.DownPromotionActivity(Seller, out bool? unauthorized);
            Assert.False(unauthorized);
            Assert.Equal(901, activities.Single().CouponId);
            Assert.Equal(1000, PromotionCouponsGet.DownAllPromotionCoupon(Seller).Single().Denominations);
        }

        [Fact]
        public void BadKeyIsFoundInvalidAndDropped()
        {
            const string seller = "bad_key_seller";
            TopKeyManager.SetKey(seller, "0123456789abcdef0123456789abcdef");
            var key = TopKeyManager.GetTopKey(seller);
            Assert.Null(UserSellerGet.IsTmall(seller));
            // the key manager re-tested the key after the failed call and dropped it
            Assert.True(key.IsSskInvalid);
            Assert.Null(TopKeyManager.GetTopKey(seller));
            Assert.False(TopKeyManager.CheckKey(seller));
        }

        [Fact]
        public void SellerOfAKeyIsFoundAlsoWhenLookedUpBeforeTheKeyWasSet()
        {
            const string seller = "late_key_seller";
            const string ssk = "fedcba9876543210fedcba9876543210";
            Assert.Equal("", TopKeyManager.GetSellerMainFromSsk(ssk));
            TopKeyManager.SetKey(seller, ssk);
            Assert.Equal(seller, TopKeyManager.GetSellerMainFromSsk(ssk));
        }
    }

    /// <summary>A one-request loopback server: hands back the request (query and body) and answers reply.</summary>
    internal static class OneShotServer
    {
        public static IDisposable Start(string reply, out string url, out Task<string> received)
        {
            int port = NetTests.FreePort();
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            received = Task.Run(() =>
            {
                var ctx = server.GetContext();
                string request = ctx.Request.Url.Query + "|" + new StreamReader(ctx.Request.InputStream).ReadToEnd();
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
                return request;
            });
            url = "http://127.0.0.1:" + port + "/";
            return server;
        }
    }

    public class TellevanTests
    {
        [Fact]
        public void ReportIsPostedWithItsParametersSignedBySecret()
        {
            var data = new SortedDictionary<string, string> { { "tid", "3001" }, { "memo", "a+b" } };
            using (OneShotServer.Start("{\"result\":\"0\"}", out string url, out var received))
            {
                Assert.Equal("{\"result\":\"0\"}", new TellevanClient("key1", "sec").GetOriginRequestData(url + "api/main", data));
                string sign = string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("secappkeykey1memoa+btid3001sec")).Select(b => b.ToString("x2")));
                Assert.Equal("|appkey=key1&memo=a%2bb&tid=3001&sign=" + sign, received.Result);
            }
        }

        [Fact]
        public void ReportWithoutUrlOrWithASignValueIsNotSent()
        {
            var client = new TellevanClient("key1", "sec");
            Assert.Equal("err", client.GetOriginRequestData("", new SortedDictionary<string, string> { { "tid", "1" } }));
            Assert.Equal("tid参数不能为sign", client.GetOriginRequestData("http://127.0.0.1:1/", new SortedDictionary<string, string> { { "tid", "Sign" } }));
        }
    }

    public class QimenTests
    {
        private class DeliveryOrderQuery : Qimen.Api.QimenRequest<Qimen.Api.QimenResponse>
        {
            public override string GetApiName() => "taobao.qimen.deliveryorder.query";
        }

        [Fact]
        public void RequestBodyIsPostedAndAFailureReplyIsReadAsAnError()
        {
            using (OneShotServer.Start("<response><flag>failure</flag><code>404</code><message>no order</message></response>", out string url, out var received))
            {
                var rsp = new Qimen.Api.DefaultQimenClient(url, "key1", "sec").Execute(new DeliveryOrderQuery { Body = "<request><orderCode>3001</orderCode></request>" });
                Assert.True(rsp.IsError);
                Assert.Equal("no order", rsp.Message);
                Assert.Contains("taobao.qimen.deliveryorder.query", received.Result);
                Assert.EndsWith("|<request><orderCode>3001</orderCode></request>", received.Result);
            }
        }
    }
}
