/*
 * Sends seller memo and flag updates for trades to the Top trade-memo API, one request per
 * MemoEntity, and collects the tids whose update did not succeed. ExecAsync moves the batch off
 * the calling thread and hands the failed tids to a UI callback. Exec(List) runs a single entity
 * inline or spreads many over parallel tasks. Exec(MemoEntity) builds and sends each request.
 * After updates, TellevanReport passes the seller and tids to TellevanOrder.ReportChangeOrderTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EaseTalkClientServerShare;
using ErenLib.Extensions;
using Top.Api.Domain;
using Top.Api.Request;
using Top.Api.Response;

namespace EaseTalk.TopApi.TradeNs
{
    class TradeMemoUpdate
    {
        /// <summary>
        /// 不在主线程中执行
        /// </summary>
        /// <param name="melist"></param>
        /// <param name="uiCallback"></param>
        public static async void ExecAsync(List<MemoEntity> melist, Action<HashSet<long>> uiCallback)
        {
            // Runs the whole batch off the calling thread. If Exec throws, the exception is logged
            // and every tid in the batch is reported as failed.
            HashSet<long> failList;
            try
            {
                failList = await Task.Factory.StartNew(() => Exec(melist));
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex);
                failList = HashSetEx.Create(melist.Select(x => x.Tid));
            }
            // The callback is optional and receives an empty set when every update succeeded.
            if (uiCallback != null)
            {
                uiCallback(failList);
            }
        }


        public static HashSet<long> Exec(List<MemoEntity> melist)
        {
            HashSet<long> failList = new HashSet<long>();
            // A null or empty list sends no request and returns an empty set.
            if (!melist.xIsNullOrEmpty())
            {
                // A single entity runs on the current thread without creating a task.
                if (melist.Count == 1)
                {
                    if (!TradeMemoUpdate.Exec(melist[0]))
                    {
                        failList.Add(melist[0].Tid);
                    }
                }
                else
                {
                    List<Task<Tuple<bool, long>>> taskList = new List<Task<Tuple<bool, long>>>();
                    foreach (MemoEntity me in melist)
                    {
                        // Each entity gets its own long-running task, and the foreach variable is
                        // fresh per iteration, so each lambda sees its own me. If any task throws,
                        // WaitAll raises an AggregateException that leaves this method, and
                        // ExecAsync then marks the whole batch as failed.
                        Task<Tuple<bool, long>> task = Task.Factory.StartNew(() => TradeMemoUpdate.ExecWithTid(me), TaskCreationOptions.LongRunning);
                        taskList.Add(task);
                    }
                    var taskArr = taskList.ToArray();
                    Task.WaitAll(taskArr);
                    foreach (var task in taskList)
                    {
                        // Item1 is false when the response was missing or an error, and Item2 is
                        // that entity's tid.
                        if (!task.Result.Item1)
                        {
                            failList.Add(task.Result.Item2);
                        }
                    }
                }
            }
            //ych上报
            TellevanReport(melist);
            return failList;
        }

        /// <summary>
        /// Files all tids under the first entity's SellerMain. Exec(List) calls this for the whole
        /// list after each entity was already reported inside Exec(MemoEntity). Any exception from
        /// the report is logged and swallowed, so reporting cannot change the update result.
        /// </summary>
        static void TellevanReport(List<MemoEntity> melist)
        {
            if (!melist.xIsNullOrEmpty())
            {
                try
                {
                    string sellerMain = melist[0].SellerMain;
                    var tids = HashSetEx.Create(melist.Select(x => x.Tid));
                    EaseTalk.Tellevan.TellevanOrder.ReportChangeOrderTime(sellerMain, tids);
                }
                catch (Exception ex) { ErenLib.Log.Exception(ex); }
            }
        }

        /// <summary>
        /// 可能抛异常。若失败时不抛异常，返回false。
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        static Tuple<bool, long> ExecWithTid(MemoEntity me)
        {
            bool ok = TradeMemoUpdate.Exec(me);
            // Pairs the result with the tid so the batch loop can collect failures from the task
            // results alone.
            return new Tuple<bool, long>(ok, me.Tid);
        }


        /// <summary>
        /// 可能抛异常。注意：中间有网络操作，不要在UI主线程中执行。
        /// </summary>
        /// <param name="me"></param>
        /// <returns></returns>
        public static bool Exec(MemoEntity me)
        {
            TbNickHelper.AssertMainNick(me.SellerMain);

            TradeMemoUpdateRequest request = new TradeMemoUpdateRequest();
            request.Tid = me.Tid;
            request.Memo = me.Memo;
            request.Flag = me.Flag;
            // A null or empty memo sets Reset, so clearing a memo is sent as a reset rather than
            // as an empty memo value.
            request.Reset = String.IsNullOrEmpty(me.Memo);
            var response = TopApiHelper.CallIfHasSsk<TradeMemoUpdateResponse>(me.SellerMain, request);
            //上传订单改价时间
            TellevanReport(new List<MemoEntity>() { me });
            // A null response counts as a failure, the same as an error response, and the report
            // above runs either way.
            return response != null && !response.IsError;
        }

    }

    /// <summary>
    /// Immutable input for one memo update: the seller account to call under, the trade id, the
    /// memo text and the flag value passed straight into the request.
    /// </summary>
    public class MemoEntity
    {
        public readonly string SellerMain;
        public readonly string Memo;
        public readonly int Flag;
        public readonly long Tid;

        public MemoEntity(string sellerMain, string memo, int flag, long tid)
        {
            this.SellerMain = sellerMain;
            this.Memo = memo;
            this.Flag = flag;
            this.Tid = tid;
        }
    }


}
