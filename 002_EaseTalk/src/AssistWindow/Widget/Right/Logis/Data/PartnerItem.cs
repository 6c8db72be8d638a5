/*
 * PartnerItem wraps one LogisticsPartner and turns its carriage pricing into display text: the
 * constructor copies the company name, promised days and Wangwang ID, GetFeeStr prices a weight,
 * and FeeDesc builds the rule text. Clone hands the same partner to a new item, and AdjustCarriage
 * then swaps in a private copy priced from a LogisRegion. FeeDesc is built on first read and then
 * reused, so it shows the carriage the partner had at that moment.
 */
using ErenLib;
using ErenLib.Net;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Top.Api.Domain;
using System.Windows.Threading;

namespace EaseTalk.AssistWindow.Widget.Right.Logis.Data
{
    /// <summary>
    /// 物流运价匹配项（每对一个物流合作伙伴代表一个匹配项，囊括运价信息）
    /// </summary>
    public class PartnerItem
    {
        /// <summary>
        /// 物流合作伙伴（含运费模板定价）
        /// </summary>
        LogisticsPartner _partner = null;
        /// <summary>
        /// CompanyName物流公司简称
        /// </summary>
        public string CompanyName = "";
        /// <summary>
        /// WayDay承诺送达工作日数
        /// </summary>
        public string Days = "";
        /// <summary>
        /// 淘宝客服旺旺ID
        /// </summary>
        public string ServiceWw = "";

        public PartnerItem(LogisticsPartner lp)
        {
            try
            {
                _partner = lp;
                // If lp or lp.Partner is null, this throws; the exception is logged and the public
                // fields keep their empty defaults, while _partner still takes lp.
                CompanyName = lp.Partner.CompanyName;
                // Only the number is kept: "3个工作日" becomes "3".
                if (lp != null && lp.Carriage != null && !string.IsNullOrEmpty(lp.Carriage.WayDay)) Days = lp.Carriage.WayDay.Replace("个工作日", "");
                else Days = "";
                ServiceWw = lp.Partner.WangwangId;
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
        }
        /// <summary>
        /// 获取运费信息
        /// </summary>
        /// <param name="weight"></param>
        /// <returns>运费；无法报价时为空字符串</returns>
        public string GetFeeStr(double weight)
        {
            // -1 stays when no pricing is possible (negative weight, no partner or carriage, or a
            // thrown exception), so the result is an empty string.
            double fee = -1;
            if (weight >= 0 && _partner != null && _partner.Carriage != null)
            {
                try
                {
                    fee = _partner.Carriage.InitialFee;
                    if (weight > _partner.Carriage.InitialWeight)//按超重规则计算
                    {
                        // Extra weight is billed in whole AddWeight steps rounded up: InitialFee
                        // 10, InitialWeight 1, AddWeight 1, AddFee 5, weight 2.3 gives 10 +
                        // ceil(1.3) × 5 = 20.
                        fee += Math.Ceiling((weight - _partner.Carriage.InitialWeight) / _partner.Carriage.AddWeight) * _partner.Carriage.AddFee;
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
            }
            string str = "";
            // A zero AddWeight makes the division infinite (or NaN when AddFee is 0); both, like a
            // zero fee, yield an empty string.
            if (fee > 0 && !double.IsInfinity(fee)) str = fee.ToString();
            else str = "";
            return str;
        }
        /// <summary>
        /// 该物流商报价规则
        /// </summary>
        string _feeDesc = null;
        /// <summary>
        /// 该物流商报价规则
        /// </summary>
        public string FeeDesc
        {
            get
            {
                // GetFeeDesc never returns null, so the description is built at most once per
                // item.
                if (_feeDesc == null)
                {
                    _feeDesc = GetFeeDesc();
                }
                return _feeDesc;
            }
        }
        /// <summary>
        /// 获取该物流商报价规则
        /// </summary>
        /// <returns></returns>
        private string GetFeeDesc()
        {
            List<string> descs = new List<string>();
            LogisticsPartner p = _partner;
            string initFee = "";
            // A weight of 1 is left out of the unit: fee 10 for weight 1 shows "10/斤", for weight
            // 2 "10/2斤".
            if (p != null && p.Carriage != null && p.Carriage.InitialFee > 0 && p.Carriage.InitialWeight > 0) initFee = string.Format("{0}/{1}斤", p.Carriage.InitialFee, p.Carriage.InitialWeight == 1 ? "" : p.Carriage.InitialWeight.ToString());
            else initFee = "";
            // The company name and label are added even when the fee part is empty.
            initFee = CompanyName + "首重运费:" + initFee;
            string addFee = "";
            if (p != null && p.Carriage != null && p.Carriage.AddWeight > 0 && p.Carriage.AddFee > 0) addFee = string.Format("{0}/{1}斤", p.Carriage.AddFee, p.Carriage.AddWeight == 1 ? "" : p.Carriage.AddWeight.ToString());
            else addFee = "";
            initFee = initFee + "; 续重运费:" + addFee;
            descs.Add(initFee);
            if (p != null && !string.IsNullOrEmpty(p.CoverRemark)) descs.Add("保价费用:" + p.CoverRemark.Replace("保价", "保费"));
            if (p != null && !string.IsNullOrEmpty(p.UncoverRemark)) descs.Add("退货运费:" + p.UncoverRemark.Replace("保价", "保费"));
            string str = "";
            foreach(var o in descs)
            {
                // Each entry is followed by a dashed separator line; the final Trim drops only the
                // trailing newline, so the text still ends with dashes.
                str += o.Trim() + Environment.NewLine + "------------------------" + Environment.NewLine;
            }
            return str.Trim();
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        internal PartnerItem Clone()
        {
            // The clone shares the same LogisticsPartner until AdjustCarriage gives either item a
            // copy of its own.
            return new PartnerItem(_partner);
        }
        /// <summary>
        /// 调价
        /// </summary>
        internal void AdjustCarriage(LogisRegion lr)
        {
            // With no partner or no region, the item keeps its current pricing.
            if (_partner != null && lr!=null)
            {
                // A copy with a new detail: the partner may be a clone's or the area table's, the detail
                // the shared fee table's, and each keeps its prices.
                _partner = new LogisticsPartner { Partner = _partner.Partner, CoverRemark = _partner.CoverRemark, UncoverRemark = _partner.UncoverRemark, Carriage = new CarriageDetail { WayDay = _partner.Carriage?.WayDay } };
                // Casting to long drops any fractional part of the region's values.
                _partner.Carriage.InitialFee = (long)lr.InitFee;
                _partner.Carriage.InitialWeight = (long)lr.InitWeight;
                _partner.Carriage.AddFee = (long)lr.RemainFee;
                _partner.Carriage.AddWeight = (long)lr.RemainWeight;
            }
        }
    }
}
