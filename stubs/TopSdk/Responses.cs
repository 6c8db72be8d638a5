// Stand-in for the Taobao TOP SDK (not to be had): the responses the wrappers read, with only
// the members they read. The JSON reply fills them under their snake_case names.
using System.Collections.Generic;
using Top.Api.Domain;

namespace Top.Api.Response
{
    public class UserSellerGetResponse : TopResponse
    {
        public User User { get; set; }
    }

    public class ItemsSellerListGetResponse : TopResponse
    {
        public List<Item> Items { get; set; }
    }

    public class ItemsOnsaleGetResponse : TopResponse
    {
        public List<Item> Items { get; set; }
    }

    public class AreasGetResponse : TopResponse
    {
        public List<Area> Areas { get; set; }
    }

    public class SellercatsListGetResponse : TopResponse
    {
        public List<SellerCat> SellerCats { get; set; }
    }

    public class LogisticsAddressSearchResponse : TopResponse
    {
        public List<AddressResult> Addresses { get; set; }
    }

    public class LogisticsCompaniesGetResponse : TopResponse
    {
        public List<LogisticsCompany> LogisticsCompanies { get; set; }
    }

    public class LogisticsPartnersGetResponse : TopResponse
    {
        public List<LogisticsPartner> LogisticsPartners { get; set; }
    }

    public class LogisticsTraceSearchResponse : TopResponse
    {
        public string OutSid { get; set; }
        public string CompanyName { get; set; }
        public List<TransitStepInfo> TraceList { get; set; }
    }

    public class LogisticsOrdersGetResponse : TopResponse
    {
        public List<Shipping> Shippings { get; set; }
    }

    public class PromotionActivityGetResponse : TopResponse
    {
        public List<Activity> Activitys { get; set; }
    }

    public class PromotionCouponsGetResponse : TopResponse
    {
        public List<Coupon> Coupons { get; set; }
    }

    public class TradeCloseResponse : TopResponse
    {
    }

    public class TradeFullinfoGetResponse : TopResponse
    {
        public Trade Trade { get; set; }
    }

    public class TradesSoldGetResponse : TopResponse
    {
        public List<Trade> Trades { get; set; }
        public bool HasNext { get; set; }
    }

    public class TradeMemoUpdateResponse : TopResponse
    {
    }

    public class TradePostageUpdateResponse : TopResponse
    {
        public Trade Trade { get; set; }
    }

    public class TraderatesGetResponse : TopResponse
    {
        public List<TradeRate> TradeRates { get; set; }
    }

    public class TradeReceivetimeDelayResponse : TopResponse
    {
    }
}
