using System.Linq;
using EaseTalk.AssistWindow.Widget.Right.CouponNs;
using Xunit;

namespace EaseTalk.Tests
{
    public class GoodsTests : IClassFixture<TopGatewayFixture>
    {
        private const string Seller = TopGatewayFixture.Seller;

        public GoodsTests(TopGatewayFixture fixture)
        {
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
