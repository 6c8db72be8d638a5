/*
 * Keeps an in-memory copy of each main account's on-sale goods and answers lookups and keyword
 * searches against it. Each account gets one DataTable, filled from a serialized local file when
 * that file is recent enough, or else from a fresh online download that is then written back to
 * the file. The callback-style methods go through the async UseDataTable, and the blocking ones
 * through its synchronous overload; both end in VerifyTable, which swaps the account's table
 * inside the shared DataSet. Search results are ranked by keyword hits, showcase flag, stored
 * importance and sold quantity.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Top.Api.Domain;
using Top.Api.Request;
using Top.Api.Response;
using Top.Api.Util;

using ErenLib;
using ErenLib.Misc;
using ErenLib.Extensions;
using ErenLib.FileSerializer;
using EaseTalk.Common;

using EaseTalkClientServerShare;
using EaseTalk.TopApi.Goods;
using EaseTalk.TopApi;

using Newtonsoft.Json;


namespace EaseTalk.AssistWindow.Widget.Right.Goods.Data
{
    partial class BasicGoodsInfoManager
    {

        // key => 主账户, value => 开始下载的时间
        static ConcurrentDictionary<string, DateTime> _downTimeDict = new ConcurrentDictionary<string, DateTime>();

        /// <summary>
        /// Shared store holding one table per main account, named by that account's nick, so
        /// Tables.Contains(mainNick) is the test for "already loaded".
        /// </summary>
        static DataSet ds = new DataSet();

        #region 商品，类别关系，尽量加“快的快捷键”

        /// <summary>
        /// Blocking lookup: if the account's table is not in memory yet, the synchronous
        /// UseDataTable loads it from the file cache or downloads it before the id is looked up;
        /// returns null when the id is absent or no table could be built.
        /// </summary>
        public static GoodsInfoBasic UseGoodsInfoByNumiidFromLocal(long numiid, string mainNick)
        {
            var dt = UseDataTable(mainNick, false);
            return GetGoodsInfoByNumiid(dt, numiid);
        }

        /// <summary>
        /// Maps each seller category id of the item, plus the ids that SellerCatsManager returns
        /// for it from UseLongLevelSellerCidsByCidFromSlnickFast, to their names; returns an empty
        /// dictionary when the item is not found.
        /// </summary>
        public static Dictionary<long, string> UseCidsDicFromLocal(long numiid, string mainNick)
        {
            Dictionary<long, string> dict = new Dictionary<long, string>();
            string seller = TbNickHelper.GetMainPart(mainNick);
            var gbi = UseGoodsInfoByNumiidFromLocal(numiid, seller);
            if (gbi != null)
            {
                var cidlist = gbi.SellerCidLong;
                foreach (var cid in cidlist.xSafeForEach())
                {
                    // A category listed directly on the item always overwrites an earlier entry,
                    // and its name is stored as returned, which may be null.
                    dict[cid] = SellerCatsManager.UseCatNameByCidFromSlnick(cid, seller);
                    var llscids = SellerCatsManager.UseLongLevelSellerCidsByCidFromSlnickFast(cid, seller);
                    foreach (var llscid in llscids.xSafeForEach())
                    {
                        // Ids found only through the related lookup are added once, never
                        // overwrite an existing entry, and fall back to an empty name.
                        if (!dict.ContainsKey(llscid))
                        {
                            dict[llscid] = SellerCatsManager.UseCatNameByCidFromSlnick(llscid, seller) ?? "";
                        }
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// 把本店铺，目前没有的商品iid，过滤出来
        /// </summary>
        internal static HashSet<long> FilterNotExitedGoods(HashSet<long> numIids, string mainNick)
        {
            var rslist = new HashSet<long>();
            if (!numIids.xIsNullOrEmpty())
            {
                // Null or empty input skips this load entirely; otherwise the table may be
                // downloaded here, blocking the caller.
                var dt = UseDataTable(mainNick);
                foreach (var numIid in numIids)
                {
                    var gbInfo = GetGoodsInfoByNumiid(dt, numIid);
                    if (gbInfo == null) rslist.Add(numIid);
                }
            }
            return rslist;
        }
        #endregion


        #region 查询商品基本信息

        /// <summary>
        /// 在后台下载商品信息，完成后回调错误信息（成功时为空）
        /// </summary>
        public static async void RefreshGoodsInfosAsync(string mainNick, Action<string> callback)
        {
            // The download runs on a dedicated long-running task; the callback receives the error
            // text, which is null or empty on success, and runs after the await on the caller's
            // captured context.
            var errmsg = await Task.Factory.StartNew(() => DownAndLoadGoodsInfos(mainNick), TaskCreationOptions.LongRunning);
            if (callback != null) callback(errmsg);
        }

        /// <summary>
        /// 内存表里是否已有该商品
        /// </summary>
        public static bool HasGoodsInMemory(string mainNick, long numIid)
        {
            bool rt = false;
            // Checks memory only and never triggers a load or download.
            if (ds.Tables.Contains(mainNick))
            {
                rt = GetGoodsInfoByNumiid(ds.Tables[mainNick], numIid) != null;
            }
            return rt;
        }

        /// <summary>
        /// 阻塞等待，取得所有商品基本信息；失败时返回 null
        /// </summary>
        public static List<GoodsInfoBasic> UseAllGoodsInfoSync(string mainNick, bool forcedown)
        {
            // Blocks the calling thread until UseAllGoodsInfo reports back; the work starts on a
            // separate task so the async UseDataTable does not need the waiting thread to resume.
            var mres = new ManualResetEventSlim();
            List<GoodsInfoBasic> rtlist = null;
            Task.Factory.StartNew(() =>
            {
                UseAllGoodsInfo(mainNick, (gilist, isSucc) =>
                {
                    if (isSucc)
                    {
                        // rtlist stays null on failure, so callers can tell "failed" (null) from
                        // "no goods" (an empty list).
                        rtlist = gilist ?? new List<GoodsInfoBasic>();
                    }
                    mres.Set();
                }, forcedown);
            }, TaskCreationOptions.LongRunning);
            mres.Wait();
            return rtlist;
        }

        /// <summary>
        /// 内存表里是否已有商品
        /// </summary>
        public static bool HasLoadedGoods(string mainNick)
        {
            bool rt;
            // Reports true only when a table is present and holds at least one row; it never loads
            // anything.
            if (ds.Tables.Contains(mainNick))
            {
                var rows = ds.Tables[mainNick].Rows;
                if (rows == null)
                {
                    rt = false;
                }
                else rt = rows.Count > 0;
            }
            else rt = false;
            return rt;
        }

        /// <summary>
        /// 检索商品基本信息，并挂载回调
        /// 当 forceDown 为 true 时，大数据量可能要等几分钟
        /// 当未过期时，不会请求网络
        /// </summary>
        public static void UseAllGoodsInfo(string mainNick, Action<List<GoodsInfoBasic>, bool> callback, bool forceDown = false)
        {
            TbNickHelper.AssertMainNick(mainNick);
            // Collects the GoodsInfoBasic object stored in every row; a null table yields an empty
            // list with the success flag passed through unchanged.
            UseDataTable(mainNick, (dt, isSucc) =>
            {
                List<GoodsInfoBasic> gilist = new List<GoodsInfoBasic>();
                try
                {
                    if (dt != null)
                    {
                        DataRow[] drs = dt.Select();
                        foreach (var dr in drs)
                        {
                            var gi = dr[EATT.GoodsInfoBasic] as GoodsInfoBasic;
                            if (gi != null)
                            {
                                gilist.Add(gi);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                    // An error while reading rows marks the result as failed, but the items
                    // collected before it are still passed to the callback.
                    isSucc = false;
                }
                if (callback != null) callback(gilist, isSucc);

            }, null, forceDown);
        }

        /// <summary>
        /// 关键字用空格分开
        /// 用英文逗号分割的在线商品ID，直接按ID查找
        /// 以 = > < 开头加数字的关键字，按数量筛选
        /// cidlist 按店铺分类筛选
        /// </summary>
        public static void UseGoodsInfoByKeyword(string mainNick, string keyword, List<long> cidlist, Action<List<GoodsInfoBasic>> callback, Grid loading = null)
        {
            UseDataTable(mainNick, (dt, isSucc) =>
            {
                keyword = keyword ?? "";
                List<GoodsInfoBasic> rset = new List<GoodsInfoBasic>();
                List<string> otherkw;
                List<string> sortKws = null;
                try
                {
                    // A keyword of comma-separated long numeric ids, or one starting with
                    // "__iid__", skips the title search; for example "1234567890,9876543210" looks
                    // up exactly those two items, and ids that fail to parse are skipped.
                    var woids = ParseNumIidKeywords(keyword);
                    if (!woids.xIsNullOrEmpty())
                    {
                        long nid = 0;
                        foreach (var woid in woids)
                        {
                            if (ConvertEx.ToInt64(woid, ref nid))
                            {
                                var gbi = GetGoodsInfoByNumiid(dt, nid);
                                if (gbi != null)
                                {
                                    rset.Add(gbi);
                                }
                            }
                        }

                    }
                    else
                    {
                        // The text is uppercased because AddDataRow stores Title uppercased, so
                        // the LIKE filters compare like with like.
                        keyword = keyword.Replace("(", "（"); //需要转换特殊符号，（作为特殊符号了，
                        keyword = keyword.ToUpper();
                        sortKws = SplitKeywords(keyword, out otherkw);
                        if (sortKws != null)
                        {
                            for (int i = 0; i < sortKws.Count; i++)
                            {
                                var kw = sortKws[i];
                                // Only the title keywords get the full-width '＞' normalized; the
                                // quantity words are matched on both forms further below.
                                sortKws[i] = kw.Replace("＞", ">"); //全角字符
                            }
                        }
                        if (dt != null)
                        {
                            string cidSql = "";
                            // Each chosen category becomes a LIKE test for its id enclosed in
                            // commas, e.g. cid 123 gives SellerCids LIKE '%,123,%', and the tests
                            // are OR-ed together so an item in any chosen category passes.
                            if (cidlist != null && cidlist.Count > 0)
                            {
                                foreach (var cid in cidlist)
                                {
                                    var iScs = ",";
                                    var oneSql2 = $@"SellerCids LIKE '%{iScs}{cid.ToString()}{iScs}%'";
                                    if (cidSql != "") cidSql += $@" OR {oneSql2}";
                                    else cidSql = oneSql2;
                                }
                                if (cidSql != "") cidSql = $@"({cidSql})";
                            }
                            string otherSql = "";
                            foreach (var kw in otherkw)
                            {
                                // A leading '=' gives equality, '>' gives ">=", and any other
                                // compare char ('<' or '＜') gives "<="; e.g. ">100" becomes
                                // SoldQuantity >= 100. All quantity terms are AND-ed.
                                string swOp = "";
                                if (kw[0] == '=' || kw[0] == '＝')
                                {
                                    swOp = $@"SoldQuantity = {kw.Substring(1)}";
                                }
                                else if (kw[0] == '>' || kw[0] == '＞')
                                {
                                    swOp = $@"SoldQuantity >= {kw.Substring(1)}";
                                }
                                else swOp = $@"SoldQuantity <= {kw.Substring(1)}";
                                if (otherSql == "") otherSql = swOp;
                                else otherSql = $@"{otherSql} AND {swOp}";
                            }

                            // Every title keyword must appear in Title; each is escaped so
                            // characters like % or a quote in user input are taken literally.
                            string oridnSql2 = "";
                            string oridnSql1 = "";
                            if (sortKws.Count > 0)
                            {
                                oridnSql2 = $@"Title LIKE '%{EscapeLikeValue(sortKws[0])}%'";
                                for (int i = 1; i < sortKws.Count; i++)
                                {
                                    oridnSql2 = $@"{oridnSql2} AND Title LIKE '%{EscapeLikeValue(sortKws[i])}%'";
                                }
                                oridnSql1 = $@"Title LIKE '%{EscapeLikeValue(sortKws[0])}%'";
                                for (int i = 1; i < sortKws.Count; i++)
                                {
                                    oridnSql1 = $@"{oridnSql1} AND Title LIKE '%{EscapeLikeValue(sortKws[i])}%'";
                                }
                            }

                            string selSql = "";
                            if (cidSql != "") selSql = $@"({cidSql})";
                            if (otherSql != "")
                            {
                                if (selSql == "") selSql = $@"({otherSql})";
                                else selSql = selSql + $@" AND ({otherSql})";
                            }

                            // The category, quantity and title parts are AND-ed; when all are
                            // empty the filter string is empty, and DataTable.Select("") returns
                            // every row.
                            string selSql1 = selSql;
                            string selSql2 = selSql;
                            if (oridnSql2 != "")
                            {
                                if (selSql == "")
                                {
                                    selSql1 = $@"({oridnSql2})";
                                    selSql2 = $@"({oridnSql1})";
                                }
                                else
                                {
                                    selSql1 = selSql + $@" AND ({oridnSql2})";
                                    selSql2 = selSql + $@" AND ({oridnSql1})";
                                }
                            }

                            // Both filters run on the same table and their results are merged
                            // below.
                            DataRow[] selRows1 = dt.Select(selSql1);
                            DataRow[] selRows2 = dt.Select(selSql2);

                            // Keying by NumIid removes items that both selections return, so each
                            // item appears once.
                            Dictionary<long,GoodsInfoBasic> swid_item = new Dictionary<long, GoodsInfoBasic>();
                            foreach(var dr in selRows1)
                            {
                                var gi = dr[EATT.GoodsInfoBasic] as GoodsInfoBasic;
                                if(gi != null)
                                {
                                    swid_item[gi.NumIid] = gi;
                                }
                            }
                            foreach(var dr in selRows2)
                            {
                                var gi = dr[EATT.GoodsInfoBasic] as GoodsInfoBasic;
                                if(gi != null)
                                {
                                    swid_item[gi.NumIid] = gi;
                                }
                            }

                            rset = new List<GoodsInfoBasic>(swid_item.Values);
                            Log.Info($@"找到商品{rset?.Count}");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                // Runs on every path, including after an exception, so the callback always
                // receives a list, possibly empty, already ranked.
                rset = SortByImportance(rset, mainNick, sortKws);
                callback(rset);
            }, loading);
        }

        /// <summary>
        /// Makes a literal for DataTable LIKE expressions: the wildcards * and %, and brackets, are
        /// wrapped in brackets, and a quote is doubled; e.g. 50% becomes 50[%] and O'K becomes
        /// O''K.
        /// </summary>
        static string EscapeLikeValue(string value)
        {
            var sb = new StringBuilder();
            foreach (var ch in value)
            {
                if (ch == '*' || ch == '%' || ch == '[' || ch == ']') sb.Append('[').Append(ch).Append(']');
                else if (ch == '\'') sb.Append("''");
                else sb.Append(ch);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns null when the text is not an id list, which sends the caller to the title
        /// search.
        /// </summary>
        static HashSet<String> ParseNumIidKeywords(String s2k)
        {
            HashSet<String> rset = null;
            // With the "__iid__" prefix every comma-separated piece is accepted without a digit
            // check; the caller's Int64 parse drops bad ones.
            if(s2k.StartsWith("__iid__"))
            {
                String xinfo = s2k.Substring("__iid__".Length);
                String[] xiteds = xinfo.Split(new char[]{ ',' } );
                if(!xiteds.xIsNullOrEmpty())
                {
                    rset = HashSetEx.Create(xiteds);
                }
            }else{
                // Without the prefix, every comma-separated piece must look like an item id, or
                // none are used.
                String[] kwds = s2k.xSplitByComma ();
                if(AreAllNumIids(kwds ))
                {
                    rset = HashSetEx.Create(kwds);
                }
            }
            return rset;
        }

        static bool AreAllNumIids(String[] woids)
        {
            if(woids.xIsNullOrEmpty())return false;
            else{
                foreach(String woid in woids)
                {
                    if(!IsNumIid(woid))return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Counts as an item id only at ten or more digits, e.g. "1234567890" passes while "12345"
        /// is treated as a title keyword.
        /// </summary>
        static bool IsNumIid(String woid)
        {
            return woid.Length>9 && woid.xIsAllNumberChar();
        }

        // 按单个id 查询
        public static void UseGoodsInfoByNumiid(long numIid, string mainNick, Action<GoodsInfoBasic> callback, Grid loading = null)
        {
            TbNickHelper.AssertMainNick(mainNick);
            // The callback gets null when the table could not be built or the id is missing.
            UseDataTable(mainNick, (dt, isSucc) =>
            {
                callback(GetGoodsInfoByNumiid(dt, numIid));
            }, loading);
        }

        static GoodsInfoBasic GetGoodsInfoByNumiid(DataTable dt, long numIid)
        {
            GoodsInfoBasic rt = null;
            if (dt != null)
            {
                // Filters on the Int64 NumIid column, so the id is inserted as a plain number.
                string sFilter = $@"NumIid = {numIid}";
                var detailRs = dt.Select(sFilter);
                // More than one row for an id breaks the table's one-row-per-item rule; when only
                // one matches, its stored object is returned.
                Util.Assert(detailRs.Length < 2, "发现 {0} 个商品");
                if (detailRs.Length == 1)
                {
                    rt = detailRs[0][EATT.GoodsInfoBasic] as GoodsInfoBasic;
                }
            }
            return rt;
        }

        #endregion

        #region 按查询到的商品重要性排序

        /// <summary>
        /// 按关键词匹配数、橱窗推荐、商品重要性、销量排序
        /// </summary>
        static List<GoodsInfoBasic> SortByImportance(List<GoodsInfoBasic> gilist, string mainNick, List<string> otherkw)
        {
            // Null entries are dropped first, and lists shorter than two are returned as they are.
            if (gilist == null) return gilist;

            gilist = gilist.Where((x) => x != null).ToList();
            if (gilist.Count < 2) return gilist;

            try
            {
                gilist.Sort((a, b) =>
                {
                    // b is compared against a throughout, so each key sorts descending: more
                    // keyword hits first, then showcased items, then higher stored importance,
                    // then higher stored sold quantity.
                    int cmpret = MatchCount(b, otherkw).CompareTo(MatchCount(a, otherkw));
                    if (cmpret == 0)
                    {
                        cmpret = b.HasShowcase.CompareTo(a.HasShowcase);
                    }
                    if (cmpret == 0)
                    {
                        // Items with no importance record compare as a default Item, so they rank
                        // as the default values dictate.
                        var aii = GoodsImportanceHelper.GetItem(b.NumIid) ?? new GoodsImportanceHelper.Item();
                        var bii = GoodsImportanceHelper.GetItem(a.NumIid) ?? new GoodsImportanceHelper.Item();
                        cmpret = aii.GetImportance().CompareTo(bii.GetImportance());
                        if (cmpret == 0)
                        {
                            cmpret = aii.SoldQuantity.CompareTo(bii.SoldQuantity);
                        }
                    }
                    return cmpret;
                });
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return gilist;
        }

        /// <summary>
        /// Keyword hits only count when there are at least two keywords; with zero or one, every
        /// item scores 0 and the other keys decide the order.
        /// </summary>
        static int MatchCount(GoodsInfoBasic gi, List<string> watchdogs)
        {
            int ret = 0;
            // The score is the number of keywords found in Title plus the number found in OuterId,
            // so one keyword in both counts twice.
            if (watchdogs != null && watchdogs.Count > 1 && gi != null)
            {
                ret = MatchCount(gi.Title, watchdogs) + MatchCount(gi.OuterId, watchdogs);
            }
            return ret;
        }

        /// <summary>
        /// Uses an ordinal substring test for each non-empty keyword and counts each keyword at
        /// most once per string.
        /// </summary>
        static int MatchCount(string what, List<string> watchdogs)
        {
            int tmpret = 0;
            if (!string.IsNullOrEmpty(what))
            {
                foreach (var wd in watchdogs)
                {
                    if (!string.IsNullOrEmpty(wd))
                    {
                        if (what.Contains(wd))
                        {
                            tmpret++;
                        }
                    }
                }
            }
            return tmpret;
        }

        #endregion

        #region 搜索关键词支持

        /// <summary>
        ///  分割 >= >  <=  <  =
        /// </summary>
        static List<string> SplitKeywords(string keyword, out List<string> swnWords)
        {
            // Splits the query into title words (the return value) and quantity comparisons (the
            // out list); e.g. "DRESS > 100 RED" becomes "DRESS >100 RED", giving title words DRESS
            // and RED and the comparison ">100".
            var ret = new List<string>();
            swnWords = new List<string>();

            keyword = keyword.Trim();
            string tmp = "";
            bool bNextDel = false;
            // After a compare char, the following half- and full-width spaces are dropped until
            // the next other character, so the sign and its number form one word.
            for (int i = 0; i < keyword.Length; i++)
            {
                var c = keyword[i];
                if (bNextDel)
                {
                    if (c != ' ' && c != '\u3000')
                    {
                        tmp += c;
                        bNextDel = false;
                    }
                }
                else
                {
                    tmp += c;
                    bNextDel = IsCompareChar(c);
                }
            }
            keyword = tmp;
            // A bare number such as "2024" is kept as a title word, and only a compare char
            // followed by digits becomes a quantity filter.
            var kwords = keyword.xSplitBySpace();
            foreach (var kk in kwords)
            {
                if (IsNumberWord(kk))
                {
                    ret.Add(kk);
                }
                else if (IsCompareNumberWord(kk))
                {
                    swnWords.Add(kk);
                }
                else
                {
                    ret.Add(kk);
                }
            }
            return ret;
        }

        /// <summary>
        /// Accepts both half-width and full-width forms of &gt;, &lt; and =.
        /// </summary>
        static bool IsCompareChar(char c)
        {
            return c == '>' || c == '<' || c == '=' || c == '＞' || c == '＜' || c == '＝';
        }
        /// <summary>
        /// True only for one compare char followed by digits only, so "&gt;=100" is not a
        /// comparison and stays a title word.
        /// </summary>
        static bool IsCompareNumberWord(string word)
        {
            bool rt = false;
            word = word.Trim();
            if (word.Length > 0 && IsCompareChar(word[0]))
            {
                word = word.Substring(1);
                rt = IsNumberWord(word);
            }
            return rt;
        }

        /// <summary>
        /// At least one ASCII digit and nothing else after trimming; an empty string fails.
        /// </summary>
        static bool IsNumberWord(string word)
        {
            word = word.Trim();
            string mtchs = @"^[0-9]+$";
            return Regex.IsMatch(word, mtchs);
        }

        #endregion

        #region 从本地文件拷贝到内存数据库，或者从API拉取

        /// <summary>
        /// Downloads categories and goods for one account, saves them to the file cache and
        /// replaces the in-memory table; returns the error text, null or empty on success.
        /// </summary>
        private static string DownAndLoadGoodsInfos(string mainNick )
        {
            // 10秒内已开始下载时，不重复下载
            lock (_downTimeDict)
            {
                var dtnow = DateTime.Now;
                // GetOrAdd keeps the first start time ever recorded for the account; another call
                // is turned away only when it comes within ten seconds of that stored time.
                var dt = _downTimeDict.GetOrAdd(mainNick, dtnow);
                if(dt != dtnow)
                {
                    if((DateTime.Now - dt).TotalSeconds < 10.0)
                    {
                        return ("正在下载，请稍后");
                    }
                }
            }

            // Seller categories are fetched before the goods.
            SellerCatsManager.DownSellerCats(mainNick); //先下载类目信息

            // 下载该商家的在线商品
            GoodsInfoList ginfolist = DownGoodsInfos(mainNick);
            // The file and memory table are replaced only on a clean download; on error both keep
            // their previous contents.
            if(string.IsNullOrEmpty(ginfolist.DownErr))
            {
                SaveGoodsInfos(mainNick, ginfolist);
                //更新内存数据库
                VerifyTable(mainNick, ginfolist.Infos);

            }
            return ginfolist.DownErr;
        }

        /// <summary>
        /// 下载在售商品，返回商品基本信息列表
        /// </summary>
        static GoodsInfoList DownGoodsInfos(string mainNick)
        {
            // DownTime is stamped before the download starts, and the cache age checks in
            // UseDataTable measure from it.
            var rset = new GoodsInfoList()
            {
                DownTime = BatTime.Now
            };
            try
            {
                bool isSucc;
                var itemList = ItemsOnsaleGet.DownShopOnSailGoodsInfoLessThan10001(mainNick, out isSucc); 
                foreach (var item in itemList.xSafeForEach())
                {
                    // Sold quantities go to the importance store before conversion, so AddDataRow
                    // can read them back when the table is built.
                    GoodsImportanceHelper.IncreSoldQuantity(item.NumIid, item.SoldQuantity);
                }
                rset.Infos = GoodsInfoBasic.ConvertTo(itemList);
                // A partial download still keeps its items, but the error text makes
                // DownAndLoadGoodsInfos skip saving and loading them.
                if(!isSucc)
                {
                    rset.DownErr = "请求次数或数量限制";
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                rset.DownErr = ex.Message;
            }
            return rset;
        }

        /// <summary>
        /// The unit written to and read from the per-account cache file: the download time, the
        /// items and any download error.
        /// </summary>
        class GoodsInfoList
        {
            public DateTime DownTime;
            public List<GoodsInfoBasic> Infos;
            public string DownErr;
        }

        class LocalParams
        {
            const int GoodsInfoCacheHoursDefault = 3;

            /// <summary>
            /// Cache lifetime in hours: 0.5 while QnHelper.Detected reports running, otherwise 3.
            /// </summary>
            public static double GoodsInfoCacheHours
            {
                get
                {
                    if (QnHelper.Detected.IsRunning())
                    {
                        return 0.5;
                    }
                    else
                    {
                        return GoodsInfoCacheHoursDefault;
                    }
                }
            }
        }

        static GoodsInfoList ReadGoodsInfos(string mainNick)
        {
            // Returns the serialized list for the account from its cache file.
            return Serializer.DeserializeFromFile<GoodsInfoList>(FileNameOfGoodsInfos(mainNick), true);
        }

        static void SaveGoodsInfos(string mainNick, GoodsInfoList data)
        {
            var fnm = FileNameOfGoodsInfos(mainNick);
            // The old file is deleted first, and a delete failure is ignored so the write still
            // proceeds.
            fnm.DeleteWithoutException();
            Serializer.SerializeToFile(data, fnm, true);
        }

        static string FileNameOfGoodsInfos(string mainNick)
        {
            return $@"GoodsInfoBasic_{mainNick}";
        }

        /// <summary>
        /// The new table is fully built before the old one is removed, so the DataSet never has two
        /// tables under one name, which a DataSet does not allow.
        /// </summary>
        static void VerifyTable(string mainNick, List<GoodsInfoBasic> gilist)
        {
            var tab = CreateTable(mainNick, gilist);
            if (ds.Tables.Contains(mainNick))
            {
                // The old table is disposed only after it has left the DataSet.
                var ntab = ds.Tables[mainNick];
                ds.Tables.Remove(ntab);
                ds.Tables.Add(tab);
                ntab.Dispose();
            }
            else ds.Tables.Add(tab);
        }
        /// <summary>
        /// Builds the queryable columns plus an object column holding the GoodsInfoBasic itself,
        /// which every lookup reads back.
        /// </summary>
        static DataTable CreateTable(string mainNick, List<GoodsInfoBasic> gilist)
        {
            TbNickHelper.AssertMainNick(mainNick);

            DataTable dt = new DataTable(mainNick);
            dt.Columns.Add(EATT.NumIid, typeof(Int64));
            dt.Columns.Add(EATT.Title, typeof(string));
            dt.Columns.Add(EATT.SellerCidsCsv, typeof(string));
            dt.Columns.Add(EATT.GoodsInfoBasic, typeof(object));
            dt.Columns.Add(EATT.GoodsPrices, typeof(double));
            dt.Columns.Add(EATT.OuterId, typeof(string));
            dt.Columns.Add(EATT.SoldQuantity, typeof(Int64));

            if (gilist != null)
            {
                foreach (var gi in gilist)
                {
                    try
                    {
                        // A bad item, for instance one with a null Title that makes ToUpper throw,
                        // is logged, shown to the user and skipped, and the rest of the list still
                        // loads.
                        AddDataRow(gi, dt);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                        MsgBox.pm(ex.Message);
                    }

                }
            }

            return dt;
        }

        static void AddDataRow(GoodsInfoBasic gi, DataTable dt)
        {
            DataRow dr = dt.NewRow();
            dr[EATT.NumIid] = gi.NumIid;
            // Text columns are stored uppercased to match the uppercased search keywords.
            dr[EATT.Title] = gi.Title.ToUpper();
            dr[EATT.SellerCidsCsv] = gi.SellerCidsCsv.ToUpper();
            dr[EATT.GoodsInfoBasic] = gi;
            dr[EATT.GoodsPrices] = gi.Price;
            dr[EATT.OuterId] = gi.OuterId.ToUpper();
            // The sold quantity the quantity filter selects on, as the importance store keeps it.
            dr[EATT.SoldQuantity] = GoodsImportanceHelper.GetItem(gi.NumIid)?.SoldQuantity ?? 0;
            dt.Rows.Add(dr);
        }

        static void UpdateDataRow(GoodsInfoBasic gi, DataRow dr)
        {
            dr[EATT.NumIid] = gi.NumIid;
            dr[EATT.Title] = gi.Title;
            dr[EATT.SellerCidsCsv] = gi.SellerCidsCsv;
            dr[EATT.GoodsInfoBasic] = gi;
            dr[EATT.GoodsPrices] = gi.Price;
            dr[EATT.OuterId] = gi.OuterId;
        }


        /// <summary>
        /// 取得主账号的商品表（本地缓存不存在或过期时先下载），完成后回调
        /// </summary>
        static async void UseDataTable(string mainNick, Action<DataTable, bool> callback, Grid waitingUi = null, bool forceDown = false)
        {
            // Runs synchronously up to the first await, so when the table is already in memory the
            // callback fires before this method returns.
            TbNickHelper.AssertMainNick(mainNick);

            bool isSucc = true;
            try
            {
                // forceDown skips the file cache and always downloads.
                if (forceDown || !ds.Tables.Contains(mainNick))
                {
                    // 假如不存在则检测是否能加载本地库，不行的话就等待返回后的加载

                    var rlist = forceDown ? null : ReadGoodsInfos(mainNick);
                    // A missing or empty cache file, or one older than GoodsInfoCacheHours (e.g. 4
                    // hours old with a 3-hour limit), forces a download.
                    if (rlist == null || rlist.Infos.xIsNullOrEmpty() ||
                        // 缓存不存在，或者缓存已过期 => 需要下载了
                        (BatTime.Now - rlist.DownTime).TotalHours > LocalParams.GoodsInfoCacheHours)
                    {
                        if (waitingUi != null) waitingUi.Visibility = Visibility.Visible;

                        // The download runs on a long-running task; setting visibility before and
                        // after it relies on this method being called from the UI thread that owns
                        // the waiting element.
                        var errmsg = await Task.Factory.StartNew(() =>
                        {
                            return DownAndLoadGoodsInfos(mainNick);
                        }, TaskCreationOptions.LongRunning);

                        isSucc = string.IsNullOrEmpty(errmsg);
                        if (waitingUi != null) waitingUi.Visibility = Visibility.Collapsed;
                        // When the download fails but an expired cache exists, the old items are
                        // loaded so searches still have data, while the callback still reports
                        // failure.
                        if (!isSucc && rlist != null)
                        {
                            VerifyTable(mainNick, rlist.Infos); //下载失败时使用旧缓存
                        }
                    }
                    else
                    {
                        VerifyTable(mainNick, rlist.Infos);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                isSucc = false;
            }
            // The DataTableCollection indexer returns null for a missing name, so the callback
            // receives null when nothing could be loaded.
            callback(ds.Tables[mainNick], isSucc);
        }

        /// <summary>
        /// 同步取得主账号的商品表（本地缓存不存在或过期时先下载）
        /// </summary>
        static DataTable UseDataTable(string mainNick, bool forceDown = false)
        {
            // Blocking variant of the async overload: same cache rules, but it shows no waiting
            // UI.
            TbNickHelper.AssertMainNick(mainNick);
            if (forceDown || !ds.Tables.Contains(mainNick))
            {
                var rlist = forceDown ? null : ReadGoodsInfos(mainNick);
                if (rlist == null || rlist.Infos.xIsNullOrEmpty() ||
                    (BatTime.Now - rlist.DownTime).TotalHours > LocalParams.GoodsInfoCacheHours)
                {
                    // A download error is not reported here; the caller sees only whether a table
                    // exists afterwards.
                    DownAndLoadGoodsInfos(mainNick);
                }
                else
                {
                    VerifyTable(mainNick, rlist.Infos);
                }
            }
            // Null when neither the cache nor the download produced a table for this account.
            return ds.Tables[mainNick];
        }

        #endregion
    }
}
