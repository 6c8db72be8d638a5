/*
 * Downloads full trade details for a list of trade ids in parallel, using one long-running task
 * per id. Each successful result has its buyer and receiver fields decrypted with the seller's key
 * coder. The batch Down waits for all tasks, collects the trades in input order, and then hands
 * their ids to ScanOrder for the given seller. GetFieldsStr supplies the fixed field list that
 * every request asks for.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ErenLib;
using ErenLib.Extensions;
using EaseTalkClientServerShare;
using Top.Api;
using Top.Api.Request;
using Top.Api.Response;
using Top.Api.Domain;
using EaseTalk.Tellevan;

namespace EaseTalk.TopApi.TradeNs
{
    internal class TradeFullinfoGet
    {
        public static void Test()
        {
            
        }

        public static List<Top.Api.Domain.Trade> Down(string sellerMainNick, string seller, List<long> tids)
        {
            List<Trade> list = new List<Trade>();
            List<Task<Trade>> tasks = new List<Task<Trade>>();
            foreach (var tid in tids)
            {
                var task = Task.Factory.StartNew(() => Down(sellerMainNick, tid), TaskCreationOptions.LongRunning);
                tasks.Add(task);
            }
            var tasksArr = tasks.ToArray();
            // This blocks until every request finishes; an exception thrown inside any task
            // surfaces here.
            Task.WaitAll(tasksArr);
            foreach (var task in tasks)
            {
                var r = task.Result;
                if (r == null)
                {
                    // One missing trade voids the whole batch: with three ids where the second
                    // request fails, the method returns null rather than a two-item list, and no
                    // scan is done.
                    list = null;
                    break;
                }
                list.Add(r);
            }
            //保存
            if (!list.xIsNullOrEmpty())
            {
                // This is reached only with a non-empty list, so the scan gets at least one trade
                // id.
                var items = list.Select(x => x.Tid);
                TellevanOrder.ScanOrder(seller, HashSetEx.Create(items));
            }
            return list;
        }

        static Trade Down(string sellerMainNick, long tid)
        {
            // These preconditions are checked before any request is sent: the tid must be positive
            // and the main nick valid.
            ErenLib.Util.Assert(tid > 0);
            TbNickHelper.AssertTbMainNickValid(sellerMainNick);
            string fieldsStr = GetFieldsStr();
            var req = new TradeFullinfoGetRequest();
            req.Fields = fieldsStr;
            req.Tid = tid;
            var resp = TopApiHelper.CallIfHasSsk(sellerMainNick,req);
            //解密
            if(resp?.IsError==false&& resp.Trade!=null)
            {
                // Decryption happens only on a successful response that carries a trade. Names,
                // address and email use DecryptOriginal, the phone fields use DecryptPhone, and
                // the buyer nick uses DecryptNick.
                var coder = TopKeyManager.GetTopKey(sellerMainNick).Coder;
                resp.Trade.ReceiverName = coder.DecryptOriginal(resp.Trade.ReceiverName);
                resp.Trade.BuyerNick = coder.DecryptNick(resp.Trade.BuyerNick);
                resp.Trade.ReceiverMobile = coder.DecryptPhone(resp.Trade.ReceiverMobile);
                resp.Trade.ReceiverPhone = coder.DecryptPhone(resp.Trade.ReceiverPhone);
                resp.Trade.ReceiverAddress = coder.DecryptOriginal(resp.Trade.ReceiverAddress);
                resp.Trade.BuyerEmail = coder.DecryptOriginal(resp.Trade.BuyerEmail);
            }
            // A failed or null response gives null, which makes the batch method return null.
            return resp?.IsError==false?resp.Trade:null;
        }
        static string GetFieldsStr()
        {
            // Only these fields are requested; a Trade property not named here is not asked for.
            string str = "tid,type,status,payment,shipping_type,post_fee,seller_flag,buyer_rate,seller_rate,orders.status,orders.num_iid,orders.cid,orders.pic_path,orders.total_fee,orders.discount_fee,orders.adjust_fee,orders.title,orders.price,orders.num,orders.iid,orders.outer_iid,orders.refund_status,orders.oid,orders.sku_id,orders.sku_properties_name,point_fee,orders.divide_order_fee,orders.part_mjz_discount,real_point_fee,receiver_name,receiver_mobile,receiver_phone,receiver_address,receiver_state,receiver_city,receiver_district,receiver_zip,created,pay_time,consign_time,modified,end_time,buyer_nick,buyer_message,seller_memo,trade_from,Coupon_details,seller_nick,promotion_details,buyer_email,HasPreSale,service_orders,received_payment,invoice_name,tid_str,refundCommunication";
            return str;
        }

    }
}
