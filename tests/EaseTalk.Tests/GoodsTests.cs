using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EaseTalk.AssistWindow.Widget.Right.CouponNs;
using EaseTalk.AssistWindow.Widget.Right.Goods;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using EaseTalk.Common;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.HistoryChatRecord;
using EaseTalkClientServerShare.Entity;
using ErenLib.Db.Sqlite;
using ErenLib.FileSerializer;
using Xunit;

namespace EaseTalk.Tests
{
    [Collection("TopGateway")]
    public class GoodsTests : IClassFixture<TopGatewayFixture>
    {
        private const string Seller = TopGatewayFixture.Seller;

        public GoodsTests(TopGatewayFixture fixture)
        {
        }

        [Fact]
        public void GoodsComeFromTheShopsGoodsFileWithTheirCategoriesFromTheGateway()
        {
            // A goods file younger than the cache time is used as is (the download: AssistTabsTests).
            var goods = new { DownTime = DateTime.Now, Infos = new[] { new GoodsInfoBasic { NumIid = 5001, Title = "纯棉短袖T恤", SellerCidsCsv = ",11,", OuterId = "T01", PriceStr = "59.00" } } };
            Serializer.SerializeToFile(goods, "GoodsInfoBasic_" + Seller, true);

            Assert.Equal("T01", BasicGoodsInfoManager.UseGoodsInfoByNumiidFromLocal(5001, Seller).OuterId);
            Assert.Equal(new HashSet<long> { 5002 }, BasicGoodsInfoManager.FilterNotExitedGoods(new HashSet<long> { 5001, 5002 }, Seller));
            Assert.Equal("上衣", BasicGoodsInfoManager.UseCidsDicFromLocal(5001, Seller)[11]);
        }

        [Fact]
        public void ShopsUsableCouponsComeFromItsActivitiesAndCoupons()
        {
            var coupons = CouponManager.GetUsableCoupons(Seller, out var fullHash, out var amountLimitHash, out var gradeHash);
            var coupon = coupons.Single();
            Assert.Equal(801, coupon.ActivityId);
            Assert.Equal(97, coupon.CountLeft);
            Assert.Equal(10000, coupon.Condition);
            Assert.Equal(Common.Params.Coupon.OrderState.Ordered, CouponManager.GetOrderState(Seller));
            Assert.True(CouponManager.HasCachedCoupon(Seller));
        }

        [Fact]
        public void GoodsLinkedInTheChatComeFromStatementsUnderFourHoursOld()
        {
            var desk = new ChatDesk("gl" + Guid.NewGuid().ToString("N").Substring(0, 12));
            var now = DateTime.Now;
            var statements = new List<Statement>
            {
                Statement.CreateFromOcr("buyer1", "旧链接", now.AddHours(-5), Statement.Role.Buyer, new HashSet<long> { 7001 }),
                Statement.CreateFromOcr("buyer1", "这个有货吗", now.AddMinutes(-2), Statement.Role.Buyer, new HashSet<long> { 7002 }),
                Statement.CreateFromOcr(desk.Seller, "推荐这款", now.AddMinutes(-1), Statement.Role.Seller, new HashSet<long> { 7003 }),
            };
            desk.ChatRecord.SetStatements(statements, desk.Seller, "buyer1");

            // The scan itself (GetLinkGoods keys it by the desk's buyer, read from the chat window).
            var parse = typeof(ChatRecordGoodsLinkDetector).GetMethod("ParseGoodsLink", BindingFlags.NonPublic | BindingFlags.Static);
            Assert.Equal(new HashSet<long> { 7002 }, parse.Invoke(null, new object[] { desk.ChatRecord.Dialog, null, true }));
            Assert.Equal(new HashSet<long> { 7002, 7003 }, parse.Invoke(null, new object[] { desk.ChatRecord.Dialog, null, false }));

            // A link's goods is its id parameter, not its skuId.
            Assert.Equal(new HashSet<long> { 600000000006, 600000000007 }, Statement.Create("buyer1", "https://detail.tmall.com/item.htm?id=600000000006&skuId=4000000000001 "
                + "https://item.taobao.com/item.htm?spm=a1&skuId=4000000000002&id=600000000007", now, Statement.Role.Buyer).ContextNumiids);
        }

        [Fact]
        public void APinnedKnowledgeEntryListsFirstWhenTheShopOrdersByClicks()
        {
            var shop = "kn" + Guid.NewGuid().ToString("N").Substring(0, 12);
            GoodsKnowledgeEntity Add(string title)
            {
                var k = EntityHelper.Create<GoodsKnowledgeEntity>(GoodsKnowledgeManager.GetDbPath(shop));
                k.NumIid = 5001;
                k.Title = title;
                k.Content = title + "的说明";
                DbHelper.SaveOneRecord(k);
                return k;
            }
            var first = Add("面料");
            var pinned = Add("尺码");
            PersistentParams.TrySaveParam2Key("Params.Goods.OrderByClick", shop, true);

            // As the knowledge panel pins an entry: it takes the clicks of the entry on top, and more.
            KnowledgeItemClickCountHelper.MarkGoodsClick(first.EntityId, first.EntityId);
            KnowledgeItemClickCountHelper.MarkGoodsClick(pinned.EntityId, first.EntityId);

            Assert.Equal(new[] { "尺码", "面料" }, GoodsKnowledgeManager.FindByNumIid(5001, shop, true).Select(k => k.Title));
        }

        [Fact]
        public void KnowledgeOfAnotherShopGoesToTheGoodsWhoseOuterCodesAreClosest()
        {
            var importer = typeof(KnowledgeImporter).GetNestedType("EaseTalkImporterV2", BindingFlags.NonPublic);
            var goodsType = importer.GetNestedType("NumiidAndOuterIds", BindingFlags.NonPublic);
            var setType = typeof(HashSet<>).MakeGenericType(goodsType);
            var byCode = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(typeof(string), setType));
            var byId = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(typeof(long), goodsType));
            void Goods(long numiid, params string[] codes)
            {
                var goods = Activator.CreateInstance(goodsType);
                goodsType.GetField("Numiid").SetValue(goods, numiid);
                goodsType.GetField("OuterIds").SetValue(goods, codes);
                byId[numiid] = goods;
                foreach (var code in codes)
                {
                    if (!byCode.Contains(code)) byCode[code] = Activator.CreateInstance(setType);
                    setType.GetMethod("Add").Invoke(byCode[code], new[] { goods });
                }
            }
            Goods(1, "A", "B");
            Goods(2, "A", "D", "E", "F");
            Goods(3, "C", "B");
            var match = importer.GetMethod("GetOutidCsvToNumiids", BindingFlags.NonPublic | BindingFlags.Static);

            // Row {A,B,C}: goods 1 and 3 are 1 apart (3 + 2 - 2*2), goods 2 is 5 apart; ties all get it.
            Assert.Equal(new HashSet<long> { 1, 3 }, match.Invoke(null, new object[] { " A, B ,C,A", byCode, byId }));
            Assert.Empty((HashSet<long>)match.Invoke(null, new object[] { " , ", byCode, byId }));
        }
    }
}
