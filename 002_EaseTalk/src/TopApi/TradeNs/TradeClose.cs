/*
 * Closes a trade or sub-order through the Top API and then calls UpdateChiCang for it. The async
 * overload runs the blocking call on a long-running task and passes the success flag to the
 * callback.
 */
using System;
using System.Threading.Tasks;
using System.Web;
using ErenLib;
using ErenLib.Extensions;
using Top.Api;
using Top.Api.Request;
using Top.Api.Response;

namespace EaseTalk.TopApi.TradeNs
{
    internal class TradeClose
    {
        public static async void Close(string sellerMainName,long tidOrOid, Action<bool> uiCallback)
        {
            bool result = await Task.Factory.StartNew(() => Close(sellerMainName,tidOrOid), TaskCreationOptions.LongRunning);
            uiCallback?.Invoke(result);
        }


        public static bool Close(string sellerMainName, long tidOrOid)
        {
            TradeCloseRequest req = new TradeCloseRequest();
            req.Tid = tidOrOid;
            //交易中的任何非关闭状态都会成功关闭。这里用退款原因做起始标识：ee关闭并在上面增加
            req.CloseReason = "ee";
            var resp = TopApiHelper.CallIfHasSsk(sellerMainName, req);
            // This runs whether or not the close request succeeded.
            EaseTalk.Tellevan.TellevanOrder.UpdateChiCang(sellerMainName,tidOrOid);
            return resp?.IsError==false;
        }
    }
}
