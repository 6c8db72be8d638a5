// Stand-in for the Taobao TOP SDK (not to be had): the domain objects the app reads, with only
// the members it uses. Plain public classes, so XmlSerializer, Newtonsoft and the gateway's
// snake_case JSON all fill them.
using System;
using System.Collections.Generic;

namespace Top.Api.Domain
{
    [Serializable]
    public class Item
    {
        public long NumIid { get; set; }
        public string Title { get; set; }
        public string OuterId { get; set; }
        public string PicUrl { get; set; }
        public string Price { get; set; }
        public long Num { get; set; }
        public string Modified { get; set; }
        public string SellerCids { get; set; }
        public bool HasShowcase { get; set; }
        public long SoldQuantity { get; set; }
        public string ItemWeight { get; set; }
        public string PropertyAlias { get; set; }
        public List<Sku> Skus { get; set; }
    }

    [Serializable]
    public class Sku
    {
        public long SkuId { get; set; }
        public string PropertiesName { get; set; }
        public string OuterId { get; set; }
        public long Quantity { get; set; }
        public string Price { get; set; }
    }

    [Serializable]
    public class SellerCat
    {
        public long Cid { get; set; }
        public long ParentCid { get; set; }
        public string Name { get; set; }
    }

    [Serializable]
    public class User
    {
        public string Type { get; set; }
    }

    [Serializable]
    public class Area
    {
        public long Id { get; set; }
        public long ParentId { get; set; }
        public long Type { get; set; }
        public string Name { get; set; }
        public string Zip { get; set; }
    }

    [Serializable]
    public class AddressResult
    {
        public string Province { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public bool SendDef { get; set; }
    }

    [Serializable]
    public class LogisticsCompany
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    [Serializable]
    public class LogisticsPartner
    {
        public PartnerDetail Partner { get; set; }
        public CarriageDetail Carriage { get; set; }
        public string CoverRemark { get; set; }
        public string UncoverRemark { get; set; }
    }

    [Serializable]
    public class PartnerDetail
    {
        public long CompanyId { get; set; }
        public string CompanyName { get; set; }
        public string WangwangId { get; set; }
    }

    [Serializable]
    public class CarriageDetail
    {
        public string WayDay { get; set; }
        public long InitialFee { get; set; }
        public long InitialWeight { get; set; }
        public long AddFee { get; set; }
        public long AddWeight { get; set; }
    }

    [Serializable]
    public class Activity
    {
        public long ActivityId { get; set; }
        public long CouponId { get; set; }
        public string ActivityUrl { get; set; }
        public long AppliedCount { get; set; }
        public long PersonLimitCount { get; set; }
        public long TotalCount { get; set; }
        public string Status { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string ApplyEndTime { get; set; }
    }

    [Serializable]
    public class Coupon
    {
        public long CouponId { get; set; }
        public long Condition { get; set; }
        public long Denominations { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
    }

    [Serializable]
    public class TransitStepInfo
    {
        public string StatusDesc { get; set; }
        public string StatusTime { get; set; }
    }

    [Serializable]
    public class Shipping
    {
        public List<long> SubTids { get; set; }
    }

    [Serializable]
    public class Trade
    {
        public long Tid { get; set; }
        public string Type { get; set; }
        public string ShippingType { get; set; }
        public string Status { get; set; }
        public string PostFee { get; set; }
        public string Payment { get; set; }
        public long SellerFlag { get; set; }
        public string SellerNick { get; set; }
        public string BuyerNick { get; set; }
        public string BuyerEmail { get; set; }
        public bool BuyerRate { get; set; }
        public bool SellerRate { get; set; }
        public string BuyerMessage { get; set; }
        public string InvoiceName { get; set; }
        public string SellerMemo { get; set; }
        public string TradeFrom { get; set; }
        public string Created { get; set; }
        public string Modified { get; set; }
        public string PayTime { get; set; }
        public string ConsignTime { get; set; }
        public string EndTime { get; set; }
        public string ReceiverName { get; set; }
        public string ReceiverAddress { get; set; }
        public string ReceiverMobile { get; set; }
        public string ReceiverPhone { get; set; }
        public string ReceiverState { get; set; }
        public string ReceiverCity { get; set; }
        public string ReceiverDistrict { get; set; }
        public string ReceiverZip { get; set; }
        public List<Order> Orders { get; set; }
        public List<PromotionDetail> PromotionDetails { get; set; }
    }

    [Serializable]
    public class Order
    {
        public long Oid { get; set; }
        public long NumIid { get; set; }
        public long Cid { get; set; }
        public string Title { get; set; }
        public string SkuId { get; set; }
        public string SkuPropertiesName { get; set; }
        public string OuterIid { get; set; }
        public string PicPath { get; set; }
        public string Status { get; set; }
        public string RefundStatus { get; set; }
        public string Price { get; set; }
        public long Num { get; set; }
        public string TotalFee { get; set; }
        public string DiscountFee { get; set; }
        public string AdjustFee { get; set; }
    }

    [Serializable]
    public class PromotionDetail
    {
        public long Id { get; set; }
        public string PromotionDesc { get; set; }
    }

    [Serializable]
    public class TradeRate
    {
        public long Tid { get; set; }
        public long Oid { get; set; }
        public string Nick { get; set; }
        public string RatedNick { get; set; }
        public string Result { get; set; }
        public string Content { get; set; }
        public string Reply { get; set; }
    }
}
