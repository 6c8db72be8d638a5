// Stand-in for the Taobao TOP SDK (not to be had): the requests the wrappers send, with only
// the parameters they set. BaseTopRequest sends each property that is set under its snake_case name.
using System;
using Top.Api.Response;

namespace Top.Api.Request
{
    public class UserSellerGetRequest : BaseTopRequest<UserSellerGetResponse>
    {
        public string Fields { get; set; }
        public override string GetApiName() => "taobao.user.seller.get";
    }

    public class ItemsSellerListGetRequest : BaseTopRequest<ItemsSellerListGetResponse>
    {
        public string Fields { get; set; }
        public string NumIids { get; set; }
        public override string GetApiName() => "taobao.items.seller.list.get";
    }

    public class ItemsOnsaleGetRequest : BaseTopRequest<ItemsOnsaleGetResponse>
    {
        public string Fields { get; set; }
        public long? PageNo { get; set; }
        public long? PageSize { get; set; }
        public DateTime? StartModified { get; set; }
        public override string GetApiName() => "taobao.items.onsale.get";
    }

    public class AreasGetRequest : BaseTopRequest<AreasGetResponse>
    {
        public string Fields { get; set; }
        public override string GetApiName() => "taobao.areas.get";
    }

    public class SellercatsListGetRequest : BaseTopRequest<SellercatsListGetResponse>
    {
        public string Nick { get; set; }
        public override string GetApiName() => "taobao.sellercats.list.get";
    }

    public class LogisticsAddressSearchRequest : BaseTopRequest<LogisticsAddressSearchResponse>
    {
        public override string GetApiName() => "taobao.logistics.address.search";
    }

    public class LogisticsCompaniesGetRequest : BaseTopRequest<LogisticsCompaniesGetResponse>
    {
        public string Fields { get; set; }
        public override string GetApiName() => "taobao.logistics.companies.get";
    }

    public class LogisticsPartnersGetRequest : BaseTopRequest<LogisticsPartnersGetResponse>
    {
        public string ServiceType { get; set; }
        public string SourceId { get; set; }
        public string TargetId { get; set; }
        public bool? IsNeedCarriage { get; set; }
        public override string GetApiName() => "taobao.logistics.partners.get";
    }

    public class LogisticsTraceSearchRequest : BaseTopRequest<LogisticsTraceSearchResponse>
    {
        public string SellerNick { get; set; }
        public long? Tid { get; set; }
        public string SubTid { get; set; }
        public long? IsSplit { get; set; }
        public override string GetApiName() => "taobao.logistics.trace.search";
    }

    public class LogisticsOrdersGetRequest : BaseTopRequest<LogisticsOrdersGetResponse>
    {
        public string Fields { get; set; }
        public long? Tid { get; set; }
        public override string GetApiName() => "taobao.logistics.orders.get";
    }

    public class PromotionActivityGetRequest : BaseTopRequest<PromotionActivityGetResponse>
    {
        public override string GetApiName() => "taobao.promotion.activity.get";
    }

    public class PromotionCouponsGetRequest : BaseTopRequest<PromotionCouponsGetResponse>
    {
        public long? PageNo { get; set; }
        public long? PageSize { get; set; }
        public override string GetApiName() => "taobao.promotion.coupons.get";
    }

    public class TradeCloseRequest : BaseTopRequest<TradeCloseResponse>
    {
        public long? Tid { get; set; }
        public string CloseReason { get; set; }
        public override string GetApiName() => "taobao.trade.close";
    }

    public class TradeFullinfoGetRequest : BaseTopRequest<TradeFullinfoGetResponse>
    {
        public string Fields { get; set; }
        public long? Tid { get; set; }
        public override string GetApiName() => "taobao.trade.fullinfo.get";
    }

    public class TradesSoldGetRequest : BaseTopRequest<TradesSoldGetResponse>
    {
        public string Fields { get; set; }
        public string BuyerNick { get; set; }
        public long? PageNo { get; set; }
        public long? PageSize { get; set; }
        public bool? UseHasNext { get; set; }
        public override string GetApiName() => "taobao.trades.sold.get";
    }

    public class TradeMemoUpdateRequest : BaseTopRequest<TradeMemoUpdateResponse>
    {
        public long? Tid { get; set; }
        public string Memo { get; set; }
        public long? Flag { get; set; }
        public bool? Reset { get; set; }
        public override string GetApiName() => "taobao.trade.memo.update";
    }

    public class TradePostageUpdateRequest : BaseTopRequest<TradePostageUpdateResponse>
    {
        public long? Tid { get; set; }
        public string PostFee { get; set; }
        public override string GetApiName() => "taobao.trade.postage.update";
    }

    public class TraderatesGetRequest : BaseTopRequest<TraderatesGetResponse>
    {
        public string Fields { get; set; }
        public string RateType { get; set; }
        public string Role { get; set; }
        public long? Tid { get; set; }
        public override string GetApiName() => "taobao.traderates.get";
    }

    public class TradeReceivetimeDelayRequest : BaseTopRequest<TradeReceivetimeDelayResponse>
    {
        public long? Tid { get; set; }
        public long? Days { get; set; }
        public override string GetApiName() => "taobao.trade.receivetime.delay";
    }
}
