using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using EaseTalk.AssistWindow.Widget.Right.Logis.Data;
using EaseTalk.Common;
using ErenLib.Extensions;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The fee quote of the logistics panel from the fee tables shipped beside the exe
    /// (StateDistrict.xml, StateCarriage.xml) and the seller's own fee rules, and the logistics
    /// settings of the option page. The favourite carriers are checked against the TOP company list
    /// (TopGatewayFixture).
    /// </summary>
    [Collection("TopGateway")]
    public class LogisFeeTests : IClassFixture<TopGatewayFixture>
    {
        private const string Company = "申通E物流";
        private static readonly Area3Level Beijing = new Area3Level("北京市", "北京城区", "东城区");
        private static readonly Area3Level Shanghai = new Area3Level("上海市", "上海城区", "浦东新区");

        public LogisFeeTests(TopGatewayFixture fixture)
        {
        }

        private static string NewShop() => "logis-" + Guid.NewGuid().ToString("N");

        [Fact]
        public void QuoteComesFromTheShippedTables()
        {
            var item = PartnerItemHelper.GetLogisList(Beijing, Shanghai, NewShop()).Single();
            Assert.Equal(Company, item.CompanyName);
            Assert.Equal("2", item.Days);
            Assert.Equal("10", item.GetFeeStr(1));
            // every started extra kilogram costs 5
            Assert.Equal("20", item.GetFeeStr(2.3));
        }

        [Fact]
        public void SellersRuleForAProvincePricesOnlyHisQuotesThere()
        {
            var seller = NewShop();
            LogisPriceMgr.AddNewRegion(Company, seller, new LogisRegion(Company, 8, 3, 1, 1, new List<string> { "上海市" }));

            Assert.Equal("14", PartnerItemHelper.GetLogisList(Beijing, Shanghai, seller).Single().GetFeeStr(2.3));
            // no rule for Beijing, and other sellers keep the table's price
            Assert.Equal("20", PartnerItemHelper.GetLogisList(Shanghai, Beijing, seller).Single().GetFeeStr(2.3));
            Assert.Equal("20", PartnerItemHelper.GetLogisList(Beijing, Shanghai, NewShop()).Single().GetFeeStr(2.3));
            // a copy priced for the region leaves the quote it was copied from
            var quote = PartnerItemHelper.GetLogisList(Beijing, Shanghai, NewShop()).Single();
            var copy = quote.Clone();
            copy.AdjustCarriage(new LogisRegion(Company, 8, 3, 1, 1, new List<string> { "上海市" }));
            Assert.Equal("14", copy.GetFeeStr(2.3));
            Assert.Equal("20", quote.GetFeeStr(2.3));
        }

        [Fact]
        public void AreaOutsideTheTablesGetsNoCarrier()
        {
            Assert.Empty(PartnerItemHelper.GetLogisList(Beijing, new Area3Level("天津市", "天津城区", "和平区"), NewShop()));
            Assert.Empty(PartnerItemHelper.GetLogisList(Beijing, new Area3Level("浙江省", "杭州市", "西湖区"), NewShop()));
        }

        [Fact]
        public void FavouriteCarriersAndAlertSettingsAreKeptPerSeller()
        {
            var seller = TopGatewayFixture.Seller + ":" + Guid.NewGuid().ToString("N");
            var other = NewShop();
            Assert.False(Params.Logis.IsOnlyShowMyPartner(seller));
            Assert.Contains("裸", Params.Logis.GetAlertKeywords(seller));

            // names that are not carriers of the TOP list are dropped; the order is the ranking
            LogisPartner.UpdateFavoritePartners(new List<string> { "顺丰速运", "无此快递", Company }, seller);
            Params.Logis.SetOnlyShowMyPartner(seller, true);
            Params.Logis.SetAlertKeywords(seller, "新疆,西藏");

            Assert.Equal("顺丰速运," + Company, LogisPartner.GetMyPartnerCsv(seller));
            Assert.True(Params.Logis.IsOnlyShowMyPartner(seller));
            Assert.Equal("新疆,西藏", Params.Logis.GetAlertKeywords(seller));
            Assert.Equal("", LogisPartner.GetMyPartnerCsv(other));
            Assert.False(Params.Logis.IsOnlyShowMyPartner(other));
        }

        [Fact]
        public void FavouriteCarriersAreSavedOnceTheCompanyListCanBeHad()
        {
            // no company list yet, and a shop without a session key cannot download it
            typeof(LogisPartner).GetField("_allcom", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            File.Delete(PathEx.GetFilenameUnderAppDataDir("LogisticsCompanies.dat"));
            var noKey = NewShop();
            LogisPartner.UpdateFavoritePartners(new List<string> { Company }, noKey);
            Assert.Equal("", LogisPartner.GetMyPartnerCsv(noKey));

            var seller = TopGatewayFixture.Seller + ":" + Guid.NewGuid().ToString("N");
            LogisPartner.UpdateFavoritePartners(new List<string> { Company }, seller);
            Assert.Equal(Company, LogisPartner.GetMyPartnerCsv(seller));
        }
    }
}
