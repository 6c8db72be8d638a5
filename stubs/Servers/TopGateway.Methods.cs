// The taobao.* methods of the TOP gateway stand-in (see TopGateway.cs), each read from or written
// to the calling seller's shop in the shop data file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public partial class TopGateway
    {
        private delegate JObject Method(TopGateway g, JObject shop, Dictionary<string, string> p);

        private static readonly Dictionary<string, Method> Methods = new Dictionary<string, Method>
        {
            ["taobao.top.secret.get"] = (g, shop, p) =>
            {
                Need(p, "random_num");
                return new JObject { ["secret"] = g._data["secret"]["key"], ["secret_version"] = g._data["secret"]["version"] };
            },
            ["taobao.user.seller.get"] = (g, shop, p) => new JObject { ["user"] = Pick((JObject)shop["user"], Need(p, "fields")) },
            ["taobao.items.seller.list.get"] = (g, shop, p) =>
            {
                var ids = new HashSet<string>(Need(p, "num_iids").Split(','));
                return new JObject { ["items"] = PickAll(shop["items"].Where(x => ids.Contains((string)x["num_iid"])), Need(p, "fields")) };
            },
            ["taobao.items.onsale.get"] = (g, shop, p) =>
            {
                DateTime from = Get(p, "start_modified") == null ? DateTime.MinValue : Time(Get(p, "start_modified"));
                var items = shop["items"].Where(x => (string)x["approve_status"] == "onsale" && Time((string)x["modified"]) >= from).ToList();
                return new JObject { ["items"] = PickAll(Page(items, p), Need(p, "fields")), ["total_results"] = items.Count };
            },
            ["taobao.areas.get"] = (g, shop, p) => new JObject { ["areas"] = PickAll(g._data["areas"], Need(p, "fields")) },
            ["taobao.sellercats.list.get"] = (g, shop, p) =>
            {
                var owner = (JObject)g._data["shops"][Need(p, "nick")] ?? throw new TopError(15, "Remote service error", "isv.invalid-parameter:nick");
                return new JObject { ["seller_cats"] = owner["seller_cats"].DeepClone() };
            },
            ["taobao.logistics.address.search"] = (g, shop, p) => new JObject { ["addresses"] = shop["addresses"].DeepClone() },
            ["taobao.logistics.companies.get"] = (g, shop, p) => new JObject { ["logistics_companies"] = PickAll(g._data["logistics_companies"], Need(p, "fields")) },
            ["taobao.logistics.partners.get"] = (g, shop, p) =>
            {
                Need(p, "service_type");
                var partners = (JArray)g._data["logistics_partners"].DeepClone();
                if (Get(p, "is_need_carriage") != "true")
                    foreach (JObject x in partners) x.Remove("carriage");
                return new JObject { ["logistics_partners"] = partners };
            },
            ["taobao.logistics.trace.search"] = (g, shop, p) =>
            {
                var trade = FindTrade(shop, Need(p, "tid"));
                var shippings = ((JArray)trade["shippings"] ?? new JArray()).OfType<JObject>().ToList();
                JObject one;
                if (Get(p, "sub_tid") != null)
                {
                    var subs = Get(p, "sub_tid").Split(',');
                    one = shippings.FirstOrDefault(s => s["sub_tids"].Any(x => subs.Contains((string)x)));
                }
                else if (shippings.Count > 1)
                    throw new TopError(15, "Remote service error", "isp.global-ic-service-error-109726", "the trade is split into several shipments");
                else one = shippings.FirstOrDefault();
                if (one == null) throw new TopError(15, "Remote service error", "isv.logistics-trace-not-exist", "no shipment for this trade");
                return new JObject { ["tid"] = trade["tid"], ["out_sid"] = one["out_sid"], ["company_name"] = one["company_name"], ["trace_list"] = one["trace_list"].DeepClone() };
            },
            ["taobao.logistics.orders.get"] = (g, shop, p) =>
            {
                var trade = FindTrade(shop, Need(p, "tid"));
                return new JObject { ["shippings"] = PickAll((JArray)trade["shippings"] ?? new JArray(), Need(p, "fields")) };
            },
            ["taobao.promotion.activity.get"] = (g, shop, p) => new JObject { ["activitys"] = shop["activities"].DeepClone() },
            ["taobao.promotion.coupons.get"] = (g, shop, p) => new JObject { ["coupons"] = new JArray(Page(shop["coupons"].ToList(), p)) },
            ["taobao.trades.sold.get"] = (g, shop, p) =>
            {
                var trades = shop["trades"].Where(x => Get(p, "buyer_nick") == null || (string)x["buyer_nick"] == Get(p, "buyer_nick"))
                    .OrderByDescending(x => Time((string)x["created"])).ToList();
                var page = PickAll(Page(trades, p), Need(p, "fields"));
                foreach (JObject t in page) g.MaskFields(t, "buyer_nick");
                long no = Num(p, "page_no", 1), size = Num(p, "page_size", 40);
                return new JObject { ["trades"] = page, ["has_next"] = no * size < trades.Count };
            },
            ["taobao.trade.fullinfo.get"] = (g, shop, p) =>
            {
                var trade = Pick(FindTrade(shop, Need(p, "tid")), Need(p, "fields"));
                g.MaskFields(trade, "buyer_nick", "buyer_email", "receiver_name", "receiver_mobile", "receiver_phone", "receiver_address");
                return new JObject { ["trade"] = trade };
            },
            ["taobao.traderates.get"] = (g, shop, p) =>
            {
                Need(p, "rate_type");
                Need(p, "role");
                var rates = PickAll(shop["rates"].Where(x => Get(p, "tid") == null || (string)x["tid"] == Get(p, "tid")), Need(p, "fields"));
                foreach (JObject r in rates) g.MaskFields(r, "nick", "rated_nick");
                return new JObject { ["trade_rates"] = rates, ["total_results"] = rates.Count };
            },
            ["taobao.trade.close"] = (g, shop, p) =>
            {
                string id = Need(p, "tid");
                Need(p, "close_reason");
                var trade = shop["trades"].FirstOrDefault(x => (string)x["tid"] == id);
                var order = shop["trades"].SelectMany(x => x["orders"]).FirstOrDefault(x => (string)x["oid"] == id);
                var target = (JObject)(trade ?? order) ?? throw new TopError(15, "Remote service error", "isv.trade-not-exist", "no trade or order " + id);
                if (Closed((string)target["status"])) throw new TopError(15, "Remote service error", "isv.trade-close-not-allowed", "the trade is already " + target["status"]);
                target["status"] = "TRADE_CLOSED";
                var owner = trade ?? shop["trades"].First(x => x["orders"].Contains(order));
                if (owner["orders"].All(x => Closed((string)x["status"])) || trade != null)
                {
                    owner["status"] = "TRADE_CLOSED";
                    foreach (JObject o in owner["orders"]) o["status"] = "TRADE_CLOSED";
                }
                return g.Touch(owner);
            },
            ["taobao.trade.memo.update"] = (g, shop, p) =>
            {
                var trade = FindTrade(shop, Need(p, "tid"));
                if (Get(p, "reset") == "true") trade["seller_memo"] = "";
                else trade["seller_memo"] = Need(p, "memo");
                if (Get(p, "flag") != null) trade["seller_flag"] = Num(p, "flag", 0);
                return g.Touch(trade);
            },
            ["taobao.trade.postage.update"] = (g, shop, p) =>
            {
                var trade = FindTrade(shop, Need(p, "tid"));
                if ((string)trade["status"] != "WAIT_BUYER_PAY") throw new TopError(15, "Remote service error", "isv.trade-status-error", "postage changes only before payment");
                decimal fee = decimal.Parse(Need(p, "post_fee"), CultureInfo.InvariantCulture);
                decimal payment = decimal.Parse((string)trade["payment"], CultureInfo.InvariantCulture) - decimal.Parse((string)trade["post_fee"], CultureInfo.InvariantCulture) + fee;
                trade["post_fee"] = fee.ToString("0.00", CultureInfo.InvariantCulture);
                trade["payment"] = payment.ToString("0.00", CultureInfo.InvariantCulture);
                var rsp = g.Touch(trade);
                ((JObject)rsp["trade"]).Add("post_fee", trade["post_fee"]);
                ((JObject)rsp["trade"]).Add("payment", trade["payment"]);
                return rsp;
            },
            ["taobao.trade.receivetime.delay"] = (g, shop, p) =>
            {
                var trade = FindTrade(shop, Need(p, "tid"));
                if ((string)trade["status"] != "WAIT_BUYER_CONFIRM_GOODS") throw new TopError(15, "Remote service error", "isv.trade-status-error", "only a shipped trade can wait longer");
                long days = Num(p, "days", 0);
                trade["timeout_action_time"] = Time((string)trade["timeout_action_time"]).AddDays(days).ToString("yyyy-MM-dd HH:mm:ss");
                return g.Touch(trade);
            },
        };

        private static JObject FindTrade(JObject shop, string tid)
        {
            return (JObject)shop["trades"].FirstOrDefault(x => (string)x["tid"] == tid)
                ?? throw new TopError(15, "Remote service error", "isv.trade-not-exist", "no trade " + tid);
        }

        private static bool Closed(string status)
        {
            return status == "TRADE_CLOSED" || status == "TRADE_CLOSED_BY_TAOBAO" || status == "TRADE_FINISHED";
        }

        /// <summary>Stamps the trade as modified, saves the shop data and answers {trade:{tid, modified}}.</summary>
        private JObject Touch(JToken trade)
        {
            trade["modified"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Save();
            return new JObject { ["trade"] = new JObject { ["tid"] = trade["tid"], ["modified"] = trade["modified"] } };
        }

        private static IEnumerable<JToken> Page(List<JToken> all, Dictionary<string, string> p)
        {
            long no = Num(p, "page_no", 1), size = Num(p, "page_size", 40);
            return all.Skip((int)((no - 1) * size)).Take((int)size);
        }

        private static long Num(Dictionary<string, string> p, string key, long def)
        {
            string v = Get(p, key);
            if (v == null) return def;
            return long.TryParse(v, out long n) ? n : throw new TopError(41, "Invalid arguments:" + key);
        }

        private static DateTime Time(string s)
        {
            return DateTime.ParseExact(s, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }
}
