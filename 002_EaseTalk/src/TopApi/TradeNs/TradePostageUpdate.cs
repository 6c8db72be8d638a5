/*
 * Changes a trade's postage through the Top postage-update API and reads back the trade's new post
 * fee and payment. A batch helper sets postage to zero for many trades in parallel. Every call
 * reports the change time to TellevanOrder whether or not the update succeeded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EaseTalkClientServerShare;
using Top.Api.Response;
using Top.Api.Request;
using Top.Api.Domain;

namespace EaseTalk.TopApi.TradeNs
{
    class TradePostageUpdate
    {
        public static bool Exec(string sellerMain, long tid, double postfee, out string fee2, out string payment)
        {
            TbNickHelper.AssertMainNick(sellerMain);

            // Both outputs stay null unless the response is present and not an error.
            fee2 = null;
            payment = null;
            TradePostageUpdateRequest request = new TradePostageUpdateRequest();
            request.Tid = tid;
            // The fee is sent as text from double.ToString, so 0 becomes "0" and 12.5 becomes
            // "12.5" under a culture that uses a dot.
            request.PostFee = postfee.ToString();
            var response = TopApiHelper.CallIfHasSsk<TradePostageUpdateResponse>(sellerMain, request);
            if (response != null && !response.IsError)
            {
                fee2 = response.Trade.PostFee;
                payment = response.Trade.Payment;
            }
            EaseTalk.Tellevan.TellevanOrder.ReportChangeOrderTime(sellerMain, tid);
            return response != null && !response.IsError;
        }

        static bool ExecZeroPostage(string sellerMain, long tid)
        {
            string post, pay;
            return TradePostageUpdate.Exec(sellerMain, tid, 0, out post, out pay);
        }

        internal static bool ExecZeroPostageBatch(string sellerMainNick, List<long> tidList)
        {
            // Starts one long-running task per tid, waits for all of them, then returns false if
            // any update failed. An empty list returns true, and a task that throws makes WaitAll
            // throw.
            List<Task<bool>> taskList = new List<Task<bool>>();
            foreach (long tid in tidList)
            {
                Task<bool> task = Task.Factory.StartNew(() => TradePostageUpdate.ExecZeroPostage(sellerMainNick, tid), TaskCreationOptions.LongRunning);
                taskList.Add(task);
            }
            var taskArr = taskList.ToArray();
            Task.WaitAll(taskArr);
            foreach (var task in taskList)
            {
                if (!task.Result) return false;
            }
            return true;
        }
    }
}
