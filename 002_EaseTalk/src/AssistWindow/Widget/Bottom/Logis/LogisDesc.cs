/*
 * Turns a logistics trace response into a readable shipping message for a buyer's trades. The
 * caller fills BasicTrades after construction, since it starts empty. GetDesc heads the text with
 * the first trade's creation time and short title, then appends the waybill and trace text from
 * GetTraceListDesc. It returns an empty string while no trades are set, the response is null or
 * the response is an error.
 */
using System;
using System.Collections.Generic;
using Top.Api.Response;
using Top.Api.Domain;
using ErenLib.Extensions;

namespace EaseTalk.AssistWindow.Widget.Bottom.Logis
{
    class LogisDesc
    {
        public List<Right.Order.Data.BasicTradeData> BasicTrades;
        private LogisticsTraceSearchResponse Rsp;

        public LogisDesc(LogisticsTraceSearchResponse rsp)
        {
            this.BasicTrades = new List<Right.Order.Data.BasicTradeData>();
            this.Rsp = rsp;
        }

        //获取订单物流详细信息
        public string GetDesc()
        {
            string s = "";
            // The count serves both as the guard and as the suffix. For example, 3 trades add "等 3
            // 件" after the title, while a single trade adds nothing.
            int count = BasicTrades.xCount();
            if (count > 0 && Rsp != null && Rsp.IsError != true)
            {
                var tmp = BasicTrades[0];
                s = string.Format("{0} … 您购买的 [{1}] {2}已发出…",
                    tmp.CreateTime,
                    tmp.TradeShortTitle,
                    count > 1 ? "等 " + count + " 件" : "");
                
                s += GetTraceListDesc(Rsp) + System.Environment.NewLine + System.Environment.NewLine;
            }
            return s;
        }

        /// <summary>
        /// The waybill number and company are added only when non-empty. With more than one trace
        /// step, each step goes on its own line as time and description. A single step is shown on
        /// one line, or as a "querying" placeholder when its time or description is null. Any
        /// exception is logged, and the text built so far is returned.
        /// </summary>
        public static string GetTraceListDesc(LogisticsTraceSearchResponse rsp)
        {
            string res = "";
            try
            {
                if (!string.IsNullOrEmpty(rsp.OutSid))
                    res += "运单号：" + rsp.OutSid + System.Environment.NewLine;

                if (!string.IsNullOrEmpty(rsp.CompanyName))
                    res += "快递公司：" + rsp.CompanyName + System.Environment.NewLine;

                if (rsp.TraceList != null && rsp.TraceList.Count > 1)
                {
                    res += "物流跟踪信息：" + System.Environment.NewLine;
                    foreach (TransitStepInfo trace in rsp.TraceList)
                    {
                        res += trace.StatusTime.ToString() + "," + trace.StatusDesc + System.Environment.NewLine;
                    }
                }
                else if (rsp.TraceList.Count == 1)
                {
                    if (rsp.TraceList[0].StatusDesc == null || rsp.TraceList[0].StatusTime == null)
                    {
                        res += "查询物流中...";
                    }
                    else
                    {
                        res += "物流信息：" + rsp.TraceList[0].StatusTime + "," + rsp.TraceList[0].StatusDesc;
                    }
                }
            }
            catch (Exception e)
            {
                ErenLib.Log.Exception(e, "message中重复的增加数据到列表");
            }
            return res;

        }
    }
}
