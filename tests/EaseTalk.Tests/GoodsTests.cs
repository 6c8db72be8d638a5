using System;
using System.Collections.Generic;
using System.Linq;
using EaseTalk.AssistWindow.Widget.Right.CouponNs;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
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
            // The on-sale download itself (ItemsOnsaleGet) cannot run here: its start date is an
            // undecoded string-table entry. A goods file younger than the cache time is used as is.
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
            Assert.Equal(100, coupon.Condition);
            Assert.Equal(Common.Params.Coupon.OrderState.Ordered, CouponManager.GetOrderState(Seller));
            Assert.True(CouponManager.HasCachedCoupon(Seller));
        }
    }
}
