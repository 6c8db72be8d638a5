/*
 * Builds readable shipment-tracking text, either for all of a buyer's trades with a seller or for
 * one trade id. The buyer-level method picks trades whose status is awaiting buyer confirmation or
 * buyer-signed. If there are none, it falls back to the most recently finished trade. It then
 * fetches traces for each trade and groups them by tracking number (OutSid), so each parcel is
 * described once along with every trade it carries. If nothing is traceable, it returns counts of
 * unpaid, unsent and remaining trades instead. On errors, both public methods log and return the
 * text built so far.
 */
using EaseTalk.AssistWindow.Widget.Right.Order.Data;
using EaseTalk.TopApi.TradeNs;
using ErenLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Data;
using System.Windows;
using Top.Api.Response;

namespace EaseTalk.AssistWindow.Widget.Bottom
{
    class LogisHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLogisticsTrace(string buyerMain, string sellerMain, string seller)
        {
            string ret = "";
            try
            {
                // Note the argument order: seller main account first, then buyer.
                BuyerBasicTradeData t = BasicTradeDataManager.BuyerDataGet(sellerMain, buyerMain);
                if (t == null)
                {
                    // The message is stored before throwing, so the catch block logs it and the
                    // method still returns it as its result.
                    ret = δ.ˌ(481018);
                    throw new Exception(ret);
                }
                List<BasicTradeData> ts = GetCanTraceTrade(t);
                if (ts.Count == 0)
                {
                    // Fallback used only when no trade is in a traceable status; the list stays
                    // empty if no trade has finished either.
                    BasicTradeData trd = GetLastSuccessTrade(t);
                    if (trd != null) { ts = new List<BasicTradeData>() { trd }; }
                }
                if (ts.Count == 0)
                {
                    if (t.AllTrades.Count > 0)
                    {
                        int waitPay = t.UnPayTrades.Count;
                        int waitSend = t.UnSendTrades.Count;
                        // Every trade that is neither unpaid nor unsent counts here; for example,
                        // 5 trades with 1 unpaid and 2 unsent gives 2. With no trades at all, the
                        // result stays empty.
                        int cancel = t.AllTrades.Count - waitPay - waitSend;
                        ret = δ.ˌ(481038);
                        if (waitPay > 0) ret += δ.ˌ(481060) + t.UnPayTrades.Count + δ.ˌ(481078);
                        if (waitSend > 0) ret += δ.ˌ(481086) + t.UnSendTrades.Count + δ.ˌ(481078);
                        if (cancel > 0) ret += δ.ˌ(481104) + cancel + δ.ˌ(481078);
                    }
                }
                else
                {
                    Dictionary<string, Bottom.Logis.LogisDesc> logisDescs = new Dictionary<string, Logis.LogisDesc>();
                    foreach (var tr in ts)
                    {
                        List<LogisticsTraceSearchResponse> traces = LogisticsTraceSearch.GetLogisticsTrace(tr.Tid, sellerMain, seller);
                        foreach (var trace in traces)
                        {
                            // The description is created from the first trace seen for a tracking
                            // number. Later trades sharing that number are only appended, so one
                            // parcel covering two trades yields a single description.
                            if (!logisDescs.ContainsKey(trace.OutSid)) logisDescs[trace.OutSid] = new Bottom.Logis.LogisDesc(trace);
                            logisDescs[trace.OutSid].BasicTrades.Add(tr);
                        }
                    }
                    foreach (var logisDesc in logisDescs)
                    {
                        ret += logisDesc.Value.GetDesc();
                    }
                }
            }
            catch (Exception e)
            {
                ErenLib.Log.Exception(e, δ.ˌ(109800), δ.ˌ(481134), 67);
            }
            // Trimming removes leading and trailing whitespace left by the concatenated pieces.
            return ret.Trim();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetLogisticsTrace(Int64 tid, string sellerMain, string seller)
        {
            string result = "";
            try
            {
                List<LogisticsTraceSearchResponse> traces = LogisticsTraceSearch.GetLogisticsTrace(tid, sellerMain, seller);
                // Repeated tracking numbers are dropped, so a shipment returned more than once is
                // printed once.
                traces = GetDistinctLogis(traces);
                for (int i = 0; i < traces.Count; i++)
                {
                    var trace = traces[i];
                    // A numbered header is added only when there are several shipments; indexes
                    // start at 0.
                    if (traces.Count > 1) result += String.Format(δ.ˌ(481286), i);

                    result += Bottom.Logis.LogisDesc.GetTraceListDesc(trace) + δ.ˌ(219158);
                }
            }
            catch (Exception e)
            {

                ErenLib.Log.Exception(e, δ.ˌ(109800), δ.ˌ(481134), 87);
            }
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<LogisticsTraceSearchResponse> GetDistinctLogis(List<LogisticsTraceSearchResponse> traces)
        {
            List<LogisticsTraceSearchResponse> ret = new List<LogisticsTraceSearchResponse>();
            List<string> outSids = new List<string>();
            foreach (var trace in traces)
            {
                // The first trace for each tracking number wins, and the input order is kept.
                if (!outSids.Contains(trace.OutSid))
                {
                    outSids.Add(trace.OutSid);
                    ret.Add(trace);
                }
            }
            return ret;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static BasicTradeData GetLastSuccessTrade(BuyerBasicTradeData t)
        {
            BasicTradeData ret = null;
            // Starting at DateTime.MinValue lets any finished trade win the first comparison. The
            // strict greater-than keeps the earlier trade on equal end times. The result is null
            // when no trade has finished.
            DateTime endTime = DateTime.MinValue;
            foreach (var tr in t.AllTrades.xSafeForEach())
            {
                if (tr.StatusEnum == TradeStatus.TradeFinished)
                {
                    if (tr.EndTime > endTime)
                    {
                        ret = tr;
                        endTime = tr.EndTime;
                    }
                }
            }
            return ret;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<BasicTradeData> GetCanTraceTrade(BuyerBasicTradeData t)
        {
            // Returns a new list that may be empty but is not null, so callers can check Count
            // directly.
            return t.AllTrades.Where(x => x.StatusEnum == TradeStatus.WaitBuyerConfirmGoods || x.StatusEnum == TradeStatus.TradeBuyerSigned).ToList();
        }
    }
}
