/*
 * Models one chat record line (speaker, time, text, role and source) plus the goods it refers to,
 * and builds it through the Create factory that the HTML, OCR and import helpers call. Create
 * fills ContextNumiids in one of two ways: for OCR it uses the ids supplied, and for other sources
 * it runs ParseNumiids on the text and merges in the goods list's Gid values. Equals treats two
 * lines as the same when their trimmed text, speaker and time match and their goods lists agree by
 * position, so duplicate records can be spotted. HasInfomation and MessageLines are worked out
 * from Message on first read and then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ErenLib;
using ErenLib.Extensions;
using System.Web;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using HtmlAgilityPack;
using System.Diagnostics;

namespace EaseTalk.HistoryChatRecord
{
    public class Statement:IEquatable<Statement>
    {

      
        /// <summary>
        /// Excluded from JSON serialization; nothing in this class reads or writes it.
        /// </summary>
        [JsonIgnore]
        public string OriText;

        /// <summary>
        /// 文本消息
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string _message;

        /// <summary>
        /// 时间
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        DateTime _time;

        /// <summary>
        /// 发送人
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string _speaker;



        /// <summary>
        /// 是否是导入的记录
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool _isImportFromHtml;

        /// <summary>
        /// A public flag that this class neither reads nor sets.
        /// </summary>
        public bool Mark;

        /// <summary>
        /// Starts as Unknown; the ImportSource getter turns it into Html when IsImportFromHtml is
        /// true.
        /// </summary>
        StmSourceEnum _importSource = StmSourceEnum.Unknown;


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        Role _speakerRole;


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        List<ContextGoods> _contextGoodsList;

        /// <summary>
        /// Item ids linked to this line; only Create assigns it, because the setter is private.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        HashSet<long> _contextNumiids;

        const string _ptTmall = "(?<=://detail.tmall.com/item.htm\\?.*?id=)\\d+";

        const string _ptTaobao = "(?<=://item.taobao.com/item.htm\\?.*?id=)\\d+";

        /// <summary>
        /// Joins speaker, formatted time and message with single spaces; the time format comes from
        /// the xToString extension.
        /// </summary>
        public override string ToString()
        {
            return Speaker + " " + Time.xToString() + " " + Message;
        }

        public string Message
        {
            get { return _message; }
            set { _message = value; }
        }


        /// <summary>
        /// 获取美化的说话内容。舍弃旺旺中的特殊表情。
        /// 特定表情包括：
        /// 旺旺会话中大表情时，Message记录为《<ei class=&quot;Emotion-02&quot;></ei>》
        /// 旺旺消息中表情时，Message记录为&laquo;&lt;img src=&quot;err500.gif&quot; &gt;&raquo;
        /// </summary>
        public string GetBeautifyMessage()
        {
            string result = "";
            // Any exception is logged and the empty string returned, so the caller never gets
            // null; an empty or null Message also yields the empty string.
            try
            {
                if (!string.IsNullOrEmpty(Message))
                {
                    // 《, 》 and &laquo; become spaces rather than being removed, so words on either
                    // side stay apart.
                    result = Message.Replace("《", " ").Replace("》", " ").Replace("&laquo;", " ");
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "GetBeautifyMessage 异常", "DeveloperLevel", 49);
            }
            return result;
        }

        /// <summary>
        /// 说话的时间
        /// </summary>
        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        /// <summary>
        /// 说话的人
        /// </summary>
        public string Speaker
        {
            get { return _speaker; }
            set { _speaker = value; }
        }

        [JsonIgnore]
        public bool HasInfomation
        {
            get
            {
                // The answer is computed once and stored in _hasInfomation; later changes to
                // Message do not recompute it.
                if (_hasInfomation == null)
                {
                    var m = Message;
                    // A line carries no information if it is empty, begins with either
                    // version-notice prefix, or is left empty once NormalizeForCompare strips its
                    // fixed phrases, e.g. a message holding only one of those phrases plus spaces.
                    if (string.IsNullOrEmpty(m) ||
                        m.StartsWith("当前版本是：") || 
                        m.StartsWith("当前顾问版本是：") ||
                        NormalizeForCompare(m) == "" )
                        _hasInfomation = false;
                    else
                        _hasInfomation = true;
                }
                return _hasInfomation == true;
            }

        }

        /// <summary>
        /// Removes every occurrence of each fixed phrase, then trims; used only to test whether
        /// anything meaningful is left.
        /// </summary>
        string NormalizeForCompare(string input)
        {
            return input.Replace("红包", "").Replace("邀请你进入了该宝贝的群聊","").Replace("欢迎使用阿里旺旺！","").Replace("《","").Trim();
        }

        /// <summary>
        /// 是否是导入的记录
        /// </summary>
        public bool IsImportFromHtml
        {
            get { return _isImportFromHtml;}
            set { _isImportFromHtml = value; }
        }


        public StmSourceEnum ImportSource
        {
            get {

                // A record flagged IsImportFromHtml but never given a source reports Html, and
                // that value is written back, so later reads keep Html even if the flag is
                // cleared.
                if (_importSource == StmSourceEnum.Unknown && IsImportFromHtml)
                {
                    _importSource = StmSourceEnum.Html;
                }
                return _importSource;
            }
            set
            {
                _importSource = value;
            }
        }

        /// <summary>
        /// 说话者的角色
        /// </summary>
        public Role SpeakerRole
        {
            get { return _speakerRole; }
            set { _speakerRole = value; }
        }


        public List<ContextGoods> ContextGoodsList
        {
            get { return _contextGoodsList; }
            set { _contextGoodsList = value; }
        }


        public HashSet<long> ContextNumiids
        {
            get { return _contextNumiids; }
            private set { _contextNumiids = value; }
        }


        /// <summary>
        /// HTML records take their item ids from both the text and the given goods list.
        /// </summary>
        public static Statement CreateFromHtml(string speaker, string text, DateTime time, Role role, List<ContextGoods> goodsList)
        {
            return Create(speaker, text, time, role, goodsList, StmSourceEnum.Html);
        }

        /// <summary>
        /// OCR records keep the caller's id set as given and get an empty goods list; the text is
        /// not parsed for ids.
        /// </summary>
        public static Statement CreateFromOcr(string speaker, string text, DateTime time, Role role, HashSet<long> numiids)
        {
            return Create(speaker, text, time, role, null, StmSourceEnum.Ocr, numiids);
        }

        /// <summary>
        /// List.Sort is not stable, so each statement carries its original index as a tie-breaker:
        /// two lines with the same time at positions 0 and 3 stay in that order. A new list is
        /// returned and the input list keeps its order.
        /// </summary>
        internal static List<Statement> StableSortByTime(List<Statement> statements)
        {
            var indexed = new List<Tuple<Statement, int>>(statements.Count);
            for (int i = 0; i < statements.Count; i++)
            {
                indexed.Add(new Tuple<Statement, int>(statements[i], i));
            }
            indexed.Sort((l, r) =>
            {
                int result = l.Item1.Time.CompareTo(r.Item1.Time);
                if (result == 0)
                {
                    result = l.Item2.CompareTo(r.Item2);
                }
                return result;
            });
            return indexed.Select(x => x.Item1).ToList();
        }

        public static Statement CreateFromQnImport(string speaker, string text, DateTime time, Role role)
        {
            return Create(speaker, text, time, role, null, StmSourceEnum.QnImport);
        }

        /// <summary>
        /// Reference-equal instances give true at once; otherwise messages are compared after
        /// trimming, so "hi " equals "hi", and the goods lists must match in count and in Gid
        /// order.
        /// </summary>
        public bool Equals(Statement other)
        {
            var r = false;
            if (other != null)
            {
                if (this == other)
                {
                    r = true;
                }
                else
                {
                    r = Message.Trim() == other.Message.Trim() && Speaker == other.Speaker
                     && Time == other.Time
                     && ContextGoodsEquals(other)
                    ;
                }
            }
            return r;
        }


        public override bool Equals(object obj)
        {
            return Equals(obj as Statement);
        }


        /// <summary>
        /// Uses only trimmed message, speaker and time, all of which Equals also compares, so equal
        /// statements hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return Message.Trim().GetHashCode() ^ Speaker.GetHashCode() ^ Time.GetHashCode();
        }


        List<string> _messageLines;

        [JsonIgnore]
        public List<string> MessageLines
        {
            get
            {
                // Split on the HTML line break tag once and cached; empty pieces are dropped, so
                // "a<br /><br />b" gives the two lines a and b.
                if (_messageLines == null)
                {
                    _messageLines = Message.Split(new string[] {"<br />"},StringSplitOptions.RemoveEmptyEntries).ToList();
                }
                return _messageLines;
            }

        }



        public Statement()
        {
            _importSource = StmSourceEnum.Unknown;
        }

        public enum Role
        {
            Seller = 0,
            Buyer = 1,
            SysMsg = 2,
            Unknown = 3,
        }

        public enum StmSourceEnum
        {
            Html = 0,
            ClipboardAndOcr = 1,
            QnImport = 2,
            Clipboard=3,
            Ocr=4,
            Unknown = 5
        }


        /// <summary>
        /// 解析字符串中的数字
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static HashSet<long> ParseNumiids(string text)
        {
            // Ids from both link patterns go into one set, so an id that appears twice in the text
            // is kept once.
            var numiids = new HashSet<long>();
            // Text is lowercased first so that upper-case hosts still match. The lookbehind takes
            // the digit run of the item page link's id parameter (after "?" or "&", so not skuId).
            text = text.ToLower();
            //匹配商城链接
            var mc = System.Text.RegularExpressions.Regex.Matches(text, "(?<=://detail.tmall.com/item.htm\\?(.*?&)?id=)\\d+");
            if (mc != null)
            {
                foreach (System.Text.RegularExpressions.Match item in mc)
                {
                    var sitem = item.ToString().Trim();
                    if (!string.IsNullOrEmpty(sitem))
                    {
                        // Only positive ids from the first pattern are kept, so a zero id is
                        // skipped here.
                        var numiid = Convert.ToInt64(sitem);
                        if (numiid > 0)
                        {
                            numiids.Add(numiid);
                        }
                    }
                }
            }
            //匹配淘宝链接
            mc = System.Text.RegularExpressions.Regex.Matches(text, "(?<=://item.taobao.com/item.htm\\?(.*?&)?id=)\\d+");
            if (mc != null)
            {
                foreach (System.Text.RegularExpressions.Match item in mc)
                {
                    var sitem = item.ToString();
                    if (!string.IsNullOrEmpty(sitem))
                    {
                        // Ids from the second pattern are added without the positive check.
                        numiids.Add(Convert.ToInt64(sitem));
                    }
                }
            }

            return numiids;
        }


        /// <summary>
        /// Starts from the ids found in the text, then adds each goods entry's Gid converted to a
        /// long; the set keeps an id only once even if it appears both in a link and in the list.
        /// </summary>
        static HashSet<long> GetContextNumiids(string text, List<ContextGoods> goodsList)
        {
            var numiids = ParseNumiids(text);
            if (goodsList.xCount() > 0)
            {
                numiids.xAddRange(goodsList.Select(x => Convert.ToInt64(x.Gid)));
            }
            return numiids;
        }

        /// <summary>
        /// The speaker is trimmed but the message text is stored unchanged. ContextGoodsList never
        /// stays null: OCR gets an empty list, and other sources get glist or an empty list.
        /// </summary>
        public static Statement Create(string speaker, string text, DateTime time, Role r, List<ContextGoods> glist = null, StmSourceEnum source = StmSourceEnum.Unknown, HashSet<long> numiids = null)
        {
            var stm = new Statement();
            stm.Message = text;
            stm.Time = time;
            stm.Speaker = speaker.Trim();
            stm.SpeakerRole = r;
            stm.ImportSource = source;
            if (source == StmSourceEnum.Ocr)
            {
                stm.ContextGoodsList = new List<ContextGoods>();
                stm.ContextNumiids = numiids ?? new HashSet<long>();
            }
            else
            {
                stm.ContextGoodsList = glist ?? new List<ContextGoods>();
                // Every non-OCR source, including Unknown and QnImport, gets its ids parsed from
                // the text and merged with glist.
                stm.ContextNumiids = GetContextNumiids(text, glist);
            }

            return stm;
        }


        /// <summary>
        /// Goods are compared by position, so the same items in a different order count as
        /// different, while two empty lists count as equal.
        /// </summary>
        bool ContextGoodsEquals(Statement other)
        {
            if (ContextGoodsList.xCount() == other.ContextGoodsList.xCount())
            {
                //两次结果都有商品，那么比较商品是否完全一致
                if (ContextGoodsList.xCount() > 0)
                {
                    for (int i = 0; i < ContextGoodsList.xCount(); i++)
                    {
                        if (ContextGoodsList[i].Gid != other.ContextGoodsList[i].Gid)
                        {
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    return true;
                }

            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Null means not yet computed; HasInfomation fills it on first read.
        /// </summary>
        bool? _hasInfomation;


        /// <summary>
        /// Create converts Gid with Convert.ToInt64 when building context ids, so Gid must hold a
        /// number.
        /// </summary>
        public class ContextGoods
        {

            public string Gid;

            public string Title;

            public double Price;

            /// <summary>
            /// Stays -1 until a value is assigned.
            /// </summary>
            public double PostFee = -1;

            /// <summary>
            /// 促销价格
            /// </summary>
            public double PromotePrice = -1;

        }




    }
}
