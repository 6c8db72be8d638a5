/*
 * Keeps logistics data for the assist window: per-route partner quotes in a cache with backoff
 * after failed downloads, the full carrier list loaded once into memory, the seller's favorite
 * carriers, and each carrier's regional price settings. LogisCache.GetData returns null when a
 * route is neither cached nor in backoff, and an empty list while backoff applies.
 * DownLogisCallback then either fills that cache or records the error, and clears the route's
 * downing tag. Favorites and region prices are read from and written back to Params.Logis per
 * seller. Every region change reads the seller's whole dictionary, edits it, and hands it back
 * through CacheLogisRegions.
 */
using EaseTalk.Common;
using EaseTalkClientServerShare;
using ErenLib;
using ErenLib.Collection;
using ErenLib.Extensions;
using ErenLib.Misc;
using System;
using System.Collections.Generic;
using System.Linq;
using Top.Api.Domain;

namespace EaseTalk.AssistWindow.Widget.Right.Logis.Data
{
    public class LogisHelper
    {
        /// <summary>
        /// Goods weights keyed by address string; IsEqual compares these entry by entry.
        /// </summary>
        Dictionary<string, GoodsWeightAtAddress> AddrDict;

        public string BuyerNick;
        public string BuyerRealName;
        public string Master;

        public static void Test()
        {
        }

        /// <summary>
        /// Route cache keyed by "send_recv", plus a list of failure times per key used to throttle
        /// new downloads.
        /// </summary>
        private class LogisCache
        {
            static Cache<string, List<PartnerItem>> _cache = new Cache<string, List<PartnerItem>>(50);
            static Cache<string, List<DateTime>> _errCache = new Cache<string, List<DateTime>>(50);

            static string GetKey(long send, long recieve) => send.ToString() + "_" + recieve.ToString();

            /// <summary>
            /// Returns null when the key has no data and no backoff applies, so the caller can
            /// download. It returns an empty list during backoff. On a hit it returns a new list
            /// made from pi.Clone() for each cached item, not the cached list object. An exception
            /// is logged, and whatever res held at that point is returned.
            /// </summary>
            public static List<PartnerItem> GetData(long sendcode, long recvcode)
            {
                List<PartnerItem> res = null;

                try
                {
                    string key = GetKey(sendcode, recvcode);
                    if (_cache.ContainsKey(key))
                    {
                        List<PartnerItem> cached = _cache[key];
                        res = new List<PartnerItem>();
                        foreach (PartnerItem pi in cached)
                        {
                            res.Add(pi.Clone());
                        }
                    }
                    else if (NeedSkipDown(key))
                    {
                        res = new List<PartnerItem>();
                    }
                }
                catch (Exception ex) { Log.Exception(ex); }

                return res;
            }

            /// <summary>
            /// True when the key has more than 3 recorded failures, or when the last failure is
            /// under 5^count seconds old. With 1 failure it skips for 5 s, with 2 for 25 s and with
            /// 3 for 125 s. With 4 or more it skips every time while the error entry exists.
            /// </summary>
            static bool NeedSkipDown(string key)
            {
                bool r = false;
                if (_errCache.ContainsKey(key))
                {
                    try
                    {
                        List<DateTime> dates = _errCache[key];
                        r = dates.Count > 3 || (dates.Count > 0 && (DateTime.Now - dates[dates.Count - 1]).TotalSeconds < Math.Pow(5, dates.Count));
                    }
                    catch (Exception ex) { Log.Exception(ex); }
                }
                return r;
            }

            /// <summary>
            /// A null list is ignored, so a failed download never overwrites a good entry.
            /// </summary>
            public static void SaveData(long sendcode, long recvcode, List<PartnerItem> data)
            {
                if (data != null)
                {
                    string key = GetKey(sendcode, recvcode);
                    _cache[key] = data;
                }
            }

            /// <summary>
            /// Appends the current time to the key's failure list, creating the list first; the
            /// list only grows, which lengthens the backoff.
            /// </summary>
            internal static void RecDownErr(long scode, long rcode)
            {
                string key = GetKey(scode, rcode);
                if (!_errCache.ContainsKey(key)) _errCache[key] = new List<DateTime>();
                _errCache[key].Add(DateTime.Now);
            }
        }

        /// <summary>
        /// Signature run asynchronously; its errdesc out value decides whether the result is cached
        /// or counted as a failure.
        /// </summary>
        delegate List<PartnerItem> DlgGetLogisFromTaobao(long scode, long rcode, out string errdesc, bool adjust, string seller);

        /// <summary>
        /// Marks routes with a download in flight; the key has the same "send_recv" form as
        /// LogisCache keys.
        /// </summary>
        static Cache<string, bool> _downingTags = new Cache<string, bool>(100);
        static string GetDownKey(long scode, long rcode) => scode.ToString() + "_" + rcode.ToString();
        /// <summary>
        /// AsyncState must be a List&lt;object&gt; holding the delegate, the send code and the
        /// receive code, in that order. The delegate, send code and receive code are read from that
        /// list, and EndInvoke returns both the list and errdesc. An empty errdesc means success
        /// and the list is cached. Otherwise a failure time is recorded. The tag is removed only
        /// after that, so an exception before it leaves the route marked as downloading.
        /// </summary>
        static void DownLogisCallback(IAsyncResult ar)
        {
            try
            {
                List<object> args = ar.AsyncState as List<object>;
                if (args.Count >= 3)
                {
                    DlgGetLogisFromTaobao dlg = args[0] as DlgGetLogisFromTaobao;
                    long scode = (long)args[1];
                    long rcode = (long)args[2];

                    string errdsc;
                    var logis = dlg.EndInvoke(out errdsc, ar);

                    if (string.IsNullOrEmpty(errdsc))
                    {
                        LogisCache.SaveData(scode, rcode, logis);
                    }
                    else LogisCache.RecDownErr(scode, rcode);

                    _downingTags.Remove(GetDownKey(scode, rcode));
                }
            }
            catch (Exception ex) { Log.Exception(ex); }
        }

        /// <summary>
        /// Exact, case-sensitive match on CompanyName; an empty list gives false.
        /// </summary>
        static bool IsContainsCompany(List<PartnerItem> d1, string comp)
        {
            foreach (PartnerItem pi in d1)
            {
                if (pi.CompanyName == comp) return true;
            }
            return false;
        }


        /// <summary>
        /// Compares address count, BuyerNick and each address's GoodsWeightAtAddress via its own
        /// IsEqual. BuyerRealName and Master are not compared. A missing key or an unequal value
        /// returns false at once.
        /// </summary>
        public bool IsEqual(LogisHelper lh2)
        {
            bool res;
            if (lh2.AddrDict.Count != AddrDict.Count || BuyerNick != lh2.BuyerNick) res = false;
            else
            {
                foreach (KeyValuePair<string, GoodsWeightAtAddress> kvp in AddrDict)
                {
                    if (!lh2.AddrDict.ContainsKey(kvp.Key)) return false;
                    if (!lh2.AddrDict[kvp.Key].IsEqual(kvp.Value)) return false;
                }
                res = true;
            }
            return res;
        }
    }

    public class LogisPartner
    {
        private const string AllCompanyStr = @"
            100,申通E物流
            101,圆通速递
            500,中通速递
            102,韵达快运
            505,顺丰速运
            2,EMS
            1,中国邮政平邮
            103,宅急送
            106,联邦快递
            107,德邦物流
            504,天天快递
            507,亚风
            511,长宇
            512,大田
            513,长发
            1137,东方汇
            1138,首业
            1139,远长
            1237,发网
            200427,飞远配送
            1216,全峰快递
            1236,成都东骏快捷
            1259,全一快递
            1269,广东EMS
            3,EMS经济快递
            1121,杭州爱彼西
            1195,龙邦速递
            1204,快捷速递
            1185,黑猫宅急便
            1192,港中能达
            1207,优速快递
            202857,凡宇速递
            1214,联昊通
            1262,城市100
            200982,汇强快递
            201174,速尔
            1056,佳吉快运
            105,百世物流
            108,华强物流
            502,汇通快运
            1016,中铁快运
            202855,信丰物流
            1191,天地华宇
            200734,邮政国内小包
            1186,新邦物流
            1208,全日通快递
            200143,国通快递
            200740,E速宝";



        public LogisPartner(string id, string name)
        {
            Id = id;
            Name = name;
        }

        private static List<LogisPartner> _allcom = null;
        /// <summary>
        /// Names in the order GetAllCompany returns them; empty when the download gives nothing.
        /// </summary>
        public static List<string> GetAllCompanyName(string sellerMain)
        {
            List<string> res = new List<string>();
            var d1 = GetAllCompany(sellerMain);
            if (d1 != null && d1.Count > 0)
            {
                foreach (var lgs in d1)
                {
                    res.Add(lgs.Name);
                }
            }
            return res;
        }

        public static List<LogisPartner> GetAllCompany(string sellerMain)
        {
            // Built only on the first successful call, so later sellerMain values have no effect.
            // A failed or empty download is not kept, so the next call downloads again.
            if (_allcom == null)
            {
                var list = new List<LogisPartner>();
                var d3 = DownAllLogisCompany(sellerMain);
                if (d3 != null && d3.Count > 0)
                {
                    foreach (var lgc in d3)
                    {
                        list.Add(new LogisPartner(lgc.Id.ToString(), lgc.Name));
                    }
                    _allcom = list;
                }
                else return list;
            }

            return _allcom;
        }

        static List<LogisPartner> _defaultPartner = null;
        /// <summary>
        /// Built on first use as seven fixed carriers. The same list instance is returned every
        /// time, so changes by a caller are seen by all later callers.
        /// </summary>
        public static List<LogisPartner> DefaultPartner
        {
            get
            {
                if (_defaultPartner == null)
                {
                    _defaultPartner = new List<LogisPartner>();
                    _defaultPartner.Add(new LogisPartner("100", "申通E物流"));
                    _defaultPartner.Add(new LogisPartner("101", "圆通速递"));
                    _defaultPartner.Add(new LogisPartner("500", "中通速递"));
                    _defaultPartner.Add(new LogisPartner("102", "韵达快运"));
                    _defaultPartner.Add(new LogisPartner("505", "顺丰速运"));
                    _defaultPartner.Add(new LogisPartner("2", "EMS"));
                    _defaultPartner.Add(new LogisPartner("1", "中国邮政平邮"));
                }
                return _defaultPartner;
            }
        }

        public static List<Top.Api.Domain.LogisticsCompany> DownAllLogisCompany(string sellerMain)
        {
            return LogisticsCompanyHelper.GetAllLogisticsCompany(sellerMain);
        }

        public string Id;
        public string Name;

        internal static List<string> GetMyPartnerNameList(string seller)
        {
            List<string> names = new List<string>();
            // Keeps the saved favorite order, which GetIndex also relies on.
            foreach (LogisPartner lp in Params.Logis.GetLogisPartners(seller))
            {
                names.Add(lp.Name);
            }
            return names;
        }

        public static string GetMyPartnerCsv(string seller)
        {
            return GetMyPartnerNameList(seller).xToCsvStringWithoutEscape();
        }

        /// <summary>
        /// First favorite whose Name matches exactly, or null.
        /// </summary>
        private static LogisPartner GetMyPartnerByName(string name, string seller)
        {
            List<LogisPartner> lglist = Params.Logis.GetLogisPartners(seller);
            foreach (LogisPartner lp in lglist)
            {
                if (lp.Name == name) return lp;
            }
            return null;
        }

        /// <summary>
        /// The loop does not break, so if two carriers share a name the last Id wins. An unknown
        /// name logs an error and returns null.
        /// </summary>
        private static string GetPartnerId(string name, string sellerMain)
        {
            string id = null;
            foreach (LogisPartner lp in GetAllCompany(sellerMain).xSafeForEach())
            {
                if (lp.Name == name) id = lp.Id;
            }
            if (id == null) Log.Error("公司不存在" + name);

            return id;
        }

        /// <summary>
        /// Replaces the seller's whole saved favorite list with the given names, in their order.
        /// Ids are looked up with the seller's main part, but the list is saved under the full
        /// seller string. Names with no Id are dropped.
        /// </summary>
        public static void UpdateFavoritePartners(List<string> companies, string seller)
        {
            List<LogisPartner> lplist = new List<LogisPartner>();

            foreach (string comp in companies)
            {
                string id = GetPartnerId(comp, TbNickHelper.GetMainPart(seller));
                if (id != null)
                {
                    lplist.Add(new LogisPartner(id,comp));
                }
            }

            Params.Logis.SaveLogisPartners(seller, lplist);
        }

        internal static bool IsPartner(string name, string seller)
        {
            return GetMyPartnerByName(name, seller) != null;
        }

        /// <summary>
        /// Position of the item's company in the seller's favorites, or 1000 when it is not a
        /// favorite. For example, with favorites [A, B], company B gives 1 and company C gives
        /// 1000, so non-favorites fall after favorites when this is used as a key.
        /// </summary>
        internal static int GetIndex(PartnerItem lgs, string seller)
        {
            int index = 1000;
            List<LogisPartner> lplist = Params.Logis.GetLogisPartners(seller);
            for (int i = 0; i < lplist.Count; i++)
            {
                if (lgs.CompanyName == lplist[i].Name)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
    }

    class LogisPriceMgr
    {
        public static bool HadSetPrice(string company, string seller)
        {
            return Params.Logis.GetLogisRegionCache(seller).ContainsKey(company);
        }

        /// <summary>
        /// Returns the first region of the company whose ProvinceList contains the province. It
        /// returns null when the company has no settings or no region covers the province. Order
        /// matters: if regions [X, Y] both list a province, X is chosen.
        /// </summary>
        public static LogisRegion GetLogisRegion(string company, string province, string seller)
        {
            LogisRegion regSelect = null;

            Dictionary<string, List<LogisRegion>> dic = Params.Logis.GetLogisRegionCache(seller);
            if (!dic.ContainsKey(company)) return null;
            foreach (LogisRegion reg in dic[company])
            {
                if (reg.ProvinceList.Contains(province))
                {
                    regSelect = reg;
                    break;
                }
            }
            return regSelect;
        }

        internal static void AddNewRegion(string company, string seller, LogisRegion lr)
        {
            // When present, this is the list stored in the cached dictionary, so Add changes it in
            // place before the save.
            List<LogisRegion> lrlist = GetLogisRegions(company, seller);
            if (lrlist.xIsNullOrEmpty())
            {
                lrlist = new List<LogisRegion> { lr };
            }
            else
            {
                lrlist.Add(lr);
            }

            SaveLogisRegions(company, lrlist, seller);
        }

        internal static void ModifyRegion(string company, string seller, LogisRegion lrnew, LogisRegion lrold)
        {
            List<LogisRegion> lrlist = GetLogisRegions(company, seller);
            if (lrlist.xIsNullOrEmpty())
            {
                lrlist = new List<LogisRegion> { lrnew };
            }
            else
            {
                // Regions are matched by ProvincesCsv, not by reference, so every region with the
                // same province set is removed. The new one goes to the end, which can change
                // which region GetLogisRegion finds first.
                lrlist.RemoveAll(x => x.ProvincesCsv == lrold.ProvincesCsv);
                lrlist.Add(lrnew);
            }

            SaveLogisRegions(company, lrlist, seller);
        }

        /// <summary>
        /// The returned empty list is not put into the dictionary; only SaveLogisRegions stores it.
        /// </summary>
        public static List<LogisRegion> GetLogisRegions(string company, string seller)
        {
            List<LogisRegion> blrlist = new List<LogisRegion>();
            Dictionary<string, List<LogisRegion>> dic = Params.Logis.GetLogisRegionCache(seller);
            if (dic.ContainsKey(company)) blrlist = dic[company];
            return blrlist;
        }

        /// <summary>
        /// A null or empty list deletes the company, so HadSetPrice turns false for it. The full
        /// dictionary is then passed back to Params.Logis.
        /// </summary>
        public static void SaveLogisRegions(string company, List<LogisRegion> lrlist, string seller)
        {
            Dictionary<string, List<LogisRegion>> dic = Params.Logis.GetLogisRegionCache(seller);
            if (lrlist == null || lrlist.Count == 0)
            {
                if (dic.ContainsKey(company)) dic.Remove(company);
            }
            else dic[company] = lrlist;

            Params.Logis.CacheLogisRegions(seller, dic);
        }

        //有物流设置
        public static List<string> GetCompanysHasPrice(string seller)
        {
            // One entry per company key in the seller's region dictionary, in dictionary order.
            List<string> cs = new List<string>();
            Dictionary<string, List<LogisRegion>> dic = Params.Logis.GetLogisRegionCache(seller);
            foreach (KeyValuePair<string, List<LogisRegion>> kvp in dic)
            {
                cs.Add(kvp.Key);
            }
            return cs;
        }
    }

    public class LogisRegion
    {
        public double InitFee;
        public double RemainFee;
        public double InitWeight;
        public double RemainWeight;
        public string Company;
        public List<string> ProvinceList;

        public LogisRegion(string company, double ifee, double rfee, double iweight, double rweight, List<string> plist)
        {
            Company = company;
            InitFee = ifee;
            InitWeight = iweight;
            RemainFee = rfee;
            RemainWeight = rweight;
            ProvinceList = plist;
        }

        private LogisRegion()
        {
        }

        /// <summary>
        /// Empty string when ProvinceList is null; ModifyRegion uses this value to tell which
        /// region to replace.
        /// </summary>
        public string ProvincesCsv
        {
            get
            {
                string res = "";
                if (ProvinceList != null) res = CsvConvertor.ToCsvString(ProvinceList);
                return res;
            }
        }
    }
}
