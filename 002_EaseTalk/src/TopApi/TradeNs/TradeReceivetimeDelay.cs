/*
 * Delays the receive time of one trade by a given number of days through the Top API. An async
 * wrapper runs the call on a long-running task and passes the boolean result to an optional
 * callback. The change time is reported to TellevanOrder after each call.
 */
using System;
using System.Threading.Tasks;
using Top.Api.Response;
using Top.Api.Request;
using Top.Api.Domain;

namespace EaseTalk.TopApi.TradeNs
{
    class TradeReceivetimeDelay
    {
        /// <summary>
        /// 不在主线程中执行
        /// 遇到异常或服务器返回错误时，也返回false
        /// </summary>
        /// <param name="sellerMainName"></param>
        /// <param name="tid"></param>
        /// <param name="days"></param>
        /// <param name="uiCallback"></param>
        public static async void ExecAsync(string sellerMainName, long tid, int days, Action<bool> uiCallback)
        {
            bool ok = await Task.Factory.StartNew(() => Exec(sellerMainName, tid, days), TaskCreationOptions.LongRunning);
            if (uiCallback != null)
            {
                uiCallback(ok);
            }
        }


        public static bool Exec(string sellerMainName, long tid, int days)
        {
            TradeReceivetimeDelayRequest request = new TradeReceivetimeDelayRequest();
            request.Tid = tid;
            request.Days = days;
            var response = TopApiHelper.CallIfHasSsk<TradeReceivetimeDelayResponse>(sellerMainName, request);
            //上传订单改价时间
            EaseTalk.Tellevan.TellevanOrder.ReportChangeOrderTime(sellerMainName, tid);
            // True only when a response arrived without error. The report above runs on both
            // success and failure.
            return response?.IsError == false;
        }
    }
}
