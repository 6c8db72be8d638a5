/*
 * Fetches logistics trace responses for a trade from the Top API. GetLogisticsTrace first asks
 * RequestLogisTrace for the whole trade. If that fails with one specific sub-error, it gets
 * sub-trade-id groups from RequestSubTids and requests a trace for each group. Any exception
 * becomes a placeholder response whose single trace step carries the error text. Every response's
 * OutSid is made non-null, and the order scan for the seller runs before returning.
 */
using System;
using System.Collections.Generic;
using ErenLib;
using ErenLib.Extensions;
using EaseTalkClientServerShare;
using Top.Api;
using Top.Api.Request;
using Top.Api.Response;
using Top.Api.Domain;
using Newtonsoft.Json;
using EaseTalk.Tellevan;

namespace EaseTalk.TopApi.TradeNs
{
    internal class LogisticsTraceSearch
    {
        /// <summary>
        /// 会去重拆单
        /// </summary>
        public static List<LogisticsTraceSearchResponse> GetLogisticsTrace(long tid, string sellerMain, string seller)
        {
            List<LogisticsTraceSearchResponse> responses = new List<LogisticsTraceSearchResponse>();
            try
            {
                var response = RequestLogisTrace(sellerMain, tid, null);
                // A null response is treated as an error. Only the sub-error code checked below
                // leads to the split lookup; any other error adds nothing, so the returned list
                // can be empty.
                if (response?.IsError ?? true)
                {
                    if (response?.SubErrCode == "isp.global-ic-service-error-109726")
                    {
                        var subtidsListList = RequestSubTids(sellerMain, tid);
                        foreach (var subtids in subtidsListList)
                        {
                            // A failed group throws into the catch below, which appends its error
                            // entry after any groups already added; the remaining groups are not
                            // queried.
                            response = RequestLogisTrace(sellerMain,tid, subtids);
                            if (response?.IsError == false)
                                responses.Add(response);
                            else
                                throw new Exception("不存在子订单，且请求信息返回了错误");
                        }
                    }
                }
                else
                    responses.Add(response);
            }
            catch (Exception ex)
            {//淘宝可能没有物流
                ErenLib.Log.Exception(ex, "请求物流出错");
                // The failure is shaped like a normal trace: one step holding the message and the
                // current time.
                var one = new LogisticsTraceSearchResponse();
                one.TraceList = new List<TransitStepInfo>();
                var tm = new Top.Api.Domain.TransitStepInfo();
                tm.StatusDesc = "请求物流出错 " + ex.Message;
                tm.StatusTime = BatTime.Now.xToString();
                one.TraceList.Add(tm);
                responses.Add(one);
            }
            //保证OutSid不为null
            foreach (var item in responses)
            {
                if (string.IsNullOrEmpty(item.OutSid))
                    item.OutSid = "";
            }
            // This runs on success and failure alike, after the responses are built.
            TellevanOrder.ScanOrder(seller, tid);//更新当天订单。这些订单通常是其他原因突然产生的的订单
            return responses;
        }


        private static LogisticsTraceSearchResponse RequestLogisTrace(string sellerMain,long tid,List<long> subtids)
        {
            LogisticsTraceSearchRequest req = new LogisticsTraceSearchRequest();
            req.SellerNick = sellerMain;
            req.Tid = tid;
            if (!subtids.xIsNullOrEmpty())
            {
                // The sub-ids are sent as one comma-separated value, and IsSplit is set only in
                // this branch, so a null or empty list gives a plain whole-trade request.
                req.SubTid = subtids.xToString(",");
                req.IsSplit = 1;
            }
            return TopApiHelper.CallIfHasSsk(sellerMain, req)!;
        }

        private static List<List<long>> RequestSubTids(string sellerMain, long tid)
        {
            List<List<long>> subtidss = new();
            try
            {
                LogisticsOrdersGetRequest req = new LogisticsOrdersGetRequest();
                req.Tid = tid;
                req.Fields = "out_sid,sub_tids";
                var resp = TopApiHelper.CallIfHasSsk(sellerMain, req);
                // Each shipping adds its own SubTids list, giving one group per shipment; a null
                // response yields no groups.
                foreach (var item in resp?.Shippings.xSafeForEach() ?? [])
                {
                    subtidss.Add(item.SubTids);
                }
            }
            catch {

            }
            return subtidss;//请求失败会返回空
        }

    }
}
