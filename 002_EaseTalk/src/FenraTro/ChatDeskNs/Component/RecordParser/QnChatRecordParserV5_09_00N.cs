/*
 * Turns the HTML of an older Qianniu chat-history page into a list of Statement objects, one per
 * message bubble that was not withdrawn. ParseStatementsInner walks the bubble divs under
 * "record-list". For each bubble it reads the time, nickname and role from attributes on the
 * bubble node, then hands the inner "cell" div to GetText. GetText recurses through the child
 * nodes, collecting text, emoji descriptions and product cards in two layouts. Almost every helper
 * catches its own exceptions, logs them and returns a default, so one malformed bubble or field
 * does not stop the rest of the page.
 */
using ErenLib.Extensions;
using EaseTalk.Common;
using EaseTalk.HistoryChatRecord;
using HtmlAgilityPack;
using ErenLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace EaseTalk.FenraTro.ChatDeskNs.Component.RecordParser
{
    /// <summary>
    /// 千牛聊天记录解析器V5.09.00N，针对应用更新前的旧版千牛模板
    /// </summary>
    internal class QnChatRecordParserV5_09_00N : ChatRecordParserBase
    {
        /// <summary>
        /// 千牛聊天记录解析器V5.09.00N，针对应用更新前的旧版千牛模板
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public QnChatRecordParserV5_09_00N(string buyerName) : base(buyerName)
        {

        }

        /// <summary>
        /// 解析聊天记录
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override List<Statement> ParseStatementsInner(HtmlDocument doc)
        {
            // Result list; it stays empty when the page has no "record-list" element or no
            // matching bubbles.
            List<Statement> slist = new List<Statement>();
            HtmlNode ndroot = doc.GetElementbyId("record-list");
            // Only direct div children whose class contains "list" count as bubbles, so every node
            // visited here is known to have a class attribute.
            var nlines = ndroot?.SelectNodes("./div[contains(@class, 'list')]");
            if (nlines != null)
            {
                // Each bubble is wrapped in its own try, so an exception costs only that bubble,
                // which is logged and left out.
                foreach (var nc in nlines)
                {
                    try
                    {
                        // The hidden template row has the same list class, and it is skipped so it
                        // never becomes a message.
                        if (nc.Attributes["class"].Value.Contains("record-template")) continue;

                        // GetTime, GetNick and GetRole swallow their own errors, so a bad
                        // attribute still yields a Statement with a default value rather than
                        // dropping the bubble.
                        var dt = GetTime(nc);
                        var nick = GetNick(nc);
                        var role = GetRole(nc);
                        // If the bubble has no div with class exactly "cell", nc_cell is null and
                        // IsNoneValidMsg throws; the catch below then logs and skips the bubble.
                        var nc_cell = nc.SelectSingleNode(".//div[@class='cell']");

                        if (!IsNoneValidMsg(nc_cell))
                        {
                            // Goods cards found inside the text are returned through glist and
                            // attached to the same Statement.
                            var text = GetText(nc_cell, out var glist);
                            var stcmodel = Statement.Create(nick, text, dt, role, glist);
                            slist.Add(stcmodel);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The bubble's full HTML is included in the log so the failing layout can
                        // be reproduced.
                        var msg = $"搜索、处理消息气泡的过程中发生异常：{ex.Message}, 气泡HTML:{nc.OuterHtml}";
                        Log.ErrorWithMaxCount(msg, 5, nameof(GetRole), nameof(QnChatRecordParserV5_09_00N), 61);
                    }
                }
            }

            return slist;
        }

        /// <summary>
        /// 根据气泡节点数据，获取角色
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Statement.Role GetRole(HtmlNode n)
        {
            // Unknown is returned only when reading the class attribute throws.
            Statement.Role role = Statement.Role.Unknown;
            try
            {
                bool bIsSeller = n.Attributes["class"].Value.Contains("list-self");
                bool bIsBuyer = n.Attributes["class"].Value.Contains("list-other");

                // Any class without "list-self" is classified as Buyer, so the decision rests on
                // the seller marker alone.
                if (bIsSeller) { role = Statement.Role.Seller; }
                else { role = Statement.Role.Buyer; }
            }
            catch (Exception ex)
            {
                Log.ErrorWithMaxCount($"根据气泡节点数据，获取角色时发生异常：{ex.Message}, NodeOuterHtml:{n.OuterHtml}", 5, nameof(GetRole), nameof(QnChatRecordParserV5_09_00N), 87);
            }

            return role;
        }

        /// <summary>
        /// 根据气泡节点数据，获取昵称
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetNick(HtmlNode n)
        {
            string nick = "";
            try
            {
                // A missing data-nick attribute gives an empty nickname rather than null.
                nick = n.Attributes["data-nick"]?.Value ?? "";
            }
            catch (Exception ex)
            {
                Log.ErrorWithMaxCount($"根据气泡节点数据，获取角色时发生异常：{ex.Message}, NodeOuterHtml:{n.OuterHtml}", 5, nameof(GetNick), nameof(QnChatRecordParserV5_09_00N), 100);
            }

            return nick;
        }

        /// <summary>
        /// 根据气泡节点数据，获取时间
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private DateTime GetTime(HtmlNode n)
        {
            // DateTime.MinValue is the result only when parsing fails.
            var dt = DateTime.MinValue; ;
            try
            {
                // When data-tick is missing, time is null, Convert.ToInt64 returns 0 and the
                // result is the epoch in local time. A non-numeric value throws, and the method
                // falls back to MinValue.
                var time = n.Attributes["data-tick"]?.Value;
                dt = ConvertQianNiuMsTickToDataTime(Convert.ToInt64(time));
            }
            catch (Exception ex)
            {
                Log.ErrorWithMaxCount($"根据气泡节点数据，获取角色时发生异常：{ex.Message}, NodeOuterHtml:{n.OuterHtml}", 5, nameof(GetTime), nameof(QnChatRecordParserV5_09_00N), 114);
            }

            return dt;
        }

        /// <summary>
        /// 是否为无效消息气泡（已撤回消息）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsNoneValidMsg(HtmlNode nc_cell)
        {
            // A cell holding either of these two magic-tag divs as a direct child is treated as a
            // withdrawn message, and no Statement is created for it.
            return nc_cell.SelectSingleNode("./div[@data-magictag='BRD_NEW_SWALLOWED_NEW']") != null
                || nc_cell.SelectSingleNode("./div[@data-magictag='BRD_CPT_SWALLOWED_CPT']") != null;
        }

        /// <summary>
        /// 根据气泡节点数据，获取文本信息
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetText(HtmlNode nc, out List<Statement.ContextGoods> glist)
        {
            string text = "";
            // glist is assigned before the try so the out parameter is always set, even though
            // GetTextInner replaces it.
            glist = new List<Statement.ContextGoods>();

            try
            {
                text = GetTextInner(nc.ChildNodes, out glist);
            }
            catch (Exception ex)
            {
                Log.ErrorWithMaxCount($"根据气泡节点数据，获取文本信息时发生异常：{ex.Message}, NodeOuterHtml:{nc.OuterHtml}", 5, "120093", nameof(QnChatRecordParserV5_09_00N), 144);
            }

            // The text is decoded and trimmed even when extraction failed, so callers get an empty
            // string rather than null.
            return FormatText(text);
        }

        /// <summary>
        /// Turns the HTML entities left in the collected text (&amp;amp;, &amp;nbsp;, ...) into their
        /// characters and trims it.
        /// </summary>
        private string FormatText(string text)
        {
            return HtmlEntity.DeEntitize(text ?? "").Trim();
        }

        /// <summary>
        /// GetText的递归函数
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetTextInner(HtmlNodeCollection cns, out List<Statement.ContextGoods> glist, int nestingDepth = 0)
        {
            // Each recursion level builds and returns its own string and goods list, and the
            // caller merges them.
            StringBuilder sbtext = new StringBuilder();
            glist = new List<Statement.ContextGoods>();
            try
            {
                // The depth check only writes a log entry; the walk itself continues.
                if (nestingDepth > 1000)
                {
                    Log.ErrorWithMaxCount("递归函数，检测到无限递归，下面进行减压处理，防止闪退！", 1, nameof(GetTextInner), nameof(QnChatRecordParserV5_09_00N), 158);
                }

                if (cns != null && cns.Count > 0)
                {
                    foreach (var csub in cns)
                    {
                        if (csub != null)
                        {
                            // A div child is inspected only for goods cards. Its text is neither
                            // appended nor walked into, so any text inside the card stays out of
                            // the message.
                            if (csub.Name == "div")
                            {
                                if (IsContextGoodsModel1(csub))
                                {
                                    var m = GetContextGoodsModel1(csub);
                                    if (m != null) { glist.Add(m); }
                                }
                                else if (IsContextGoodsModel2(csub))
                                {
                                    var m = GetContextGoodsModel2(csub);
                                    if (m != null) { glist.Add(m); }
                                }
                            }
                            else if (csub.Name == "img")
                            {
                                // An img contributes its inner text through GetInnerText.
                                sbtext.Append(GetInnerText(csub));
                            }
                            else
                            {
                                // Text is taken directly only from span and img elements. Other
                                // non-div nodes contribute only what their descendants yield.
                                if (csub.Name == "span")
                                {
                                    var emoji = GetEmoji(csub);
                                    if (emoji != null)
                                    {
                                        // The emoji description is padded with spaces so it does
                                        // not run into the neighbouring words.
                                        sbtext.Append(" " + emoji + " ");
                                    }
                                    else
                                    {
                                        sbtext.Append(GetInnerText(csub));
                                    }
                                }

                                if (csub.ChildNodes != null && csub.ChildNodes.Count > 0)
                                {
                                    // The recursion still runs for spans so goods cards nested
                                    // inside them are collected. The span's own text is dropped
                                    // here because GetInnerText already included its descendants'
                                    // text, and appending it again would duplicate it.
                                    var innerText = GetTextInner(csub.ChildNodes, out var innerglist, nestingDepth + 1);
                                    if (csub.Name != "span") { sbtext.Append(innerText); }

                                    if (!innerglist.xIsNullOrEmpty())
                                    {
                                        glist.AddRange(innerglist);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Log.Error("GetTextInner递归时出现csub==null的情况", nameof(GetTextInner), nameof(QnChatRecordParserV5_09_00N), 219);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(GetTextInner), nameof(QnChatRecordParserV5_09_00N), 224);
            }

            // Every level trims its result, so the padding around an emoji at either end of a
            // fragment is removed.
            return sbtext.ToString().Trim();
        }

        /// <summary>
        /// 获取侧边栏广告模式情形下，文本气泡中的商品卡片。仅供内部使用
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Statement.ContextGoods GetContextGoodsModel2(HtmlNode csub)
        {
            Statement.ContextGoods retModel = null;
            try
            {
                // The card body is the direct child div whose class contains
                // ChatUIMessageContentWrapper; without it the method returns null.
                csub = csub.SelectSingleNode("./div[contains(@class, 'ChatUIMessageContentWrapper')]");
                if (csub != null)
                {
                    // A missing para attribute throws here, and the catch turns that into a null
                    // card.
                    string aida = csub.Attributes["para"].Value;
                    // The card is parsed only when para does not contain
                    // ChatUIMessageDineAdGoodsElement.
                    if (aida?.Contains("ChatUIMessageDineAdGoodsElement") == false)
                    {
                        // The pattern matches "gid" followed by any mix of '=' and whitespace,
                        // then digits, for example "gid=123" or "gid 123". An empty match means
                        // there is no card.
                        var pt = @"gid[=\s]*([0-9]+)";
                        string match_gid = aida.Match(pt);
                        if (!string.IsNullOrEmpty(match_gid))
                        {
                            var nodes_texts = csub.SelectNodes(".//span[contains(@class, 'ChatUIMessageDineAdGoodsElementText')]");
                            // Exactly two text spans are required: the first is the title and the
                            // second is the price.
                            if (nodes_texts?.Count == 2)
                            {
                                string title = nodes_texts[0].InnerText.Trim();
                                if (!string.IsNullOrEmpty(title))
                                {
                                    retModel = new Statement.ContextGoods();
                                    retModel.Title = title;
                                    retModel.Gid = match_gid;
                                    string price = nodes_texts[1].InnerText.Trim();
                                    pt = @"([0-9]*\.?[0-9]+)";
                                    // The price pattern picks a number such as 12.50 out of text
                                    // like "¥12.50". If the result cannot be converted, the
                                    // exception sends the method to the catch, which returns null.
                                    retModel.Price = Convert.ToDouble(price.Match(pt));
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                Log.ErrorWithMaxCount($"GetContextGoodsModel2处理失败。原始节点：{csub?.OuterHtml}", 2, "0FF6DA7AA4424675AA8F526A17ABFFB7", nameof(QnChatRecordParserV5_09_00N), 267);
                retModel = null;
            }

            return retModel;
        }

        /// <summary>
        /// 获取倩客模式下，文本气泡中的商品卡片。仅供内部使用
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Statement.ContextGoods GetContextGoodsModel1(HtmlNode csub)
        {
            // The model is created up front, but each required node that is missing makes the
            // method return null instead of a partial card.
            Statement.ContextGoods retModel = new Statement.ContextGoods();
            try
            {
                // If this card body is absent, csub becomes null and the next line throws; the
                // catch then returns null.
                csub = csub.SelectSingleNode("./div[contains(@class, 'ChatUIMessageContentItemDineGoods')]");
                var nitemtitle = csub.SelectSingleNode(".//div[contains(@class, 'ChatUIMessageContentItemDineGoodsTitle')]");
                if (nitemtitle == null) return null;
                retModel.Title = nitemtitle.InnerText.Trim();
                nitemtitle = nitemtitle.SelectSingleNode(".//a");
                if (nitemtitle == null) return null;
                // The gid is taken from the title link's href with the same gid pattern as model
                // 2. An empty match is not rejected here.
                string aida = nitemtitle.Attributes["href"].Value;
                var pt = @"gid[=\s]*([0-9]+)";
                retModel.Gid = aida.Match(pt);

                var nprice = csub.SelectSingleNode(".//span[contains(@class, 'ChatUIMessageContentItemDineGoodsPrice')]");
                if (nprice == null) return null;
                string iprice = nprice.InnerText;
                pt = @"([0-9]*\.?[0-9]+)";
                retModel.Price = Convert.ToDouble(iprice.Match(pt));

                // Footer lines are optional. Each one is checked for shipping-fee ("运费") or
                // instant-discount ("立减") wording.
                var nfee = csub.SelectNodes(".//div[contains(@class, 'ChatUIMessageContentItemDineGoodsFooter')]");
                foreach (var sub in nfee.xSafeForEach())
                {
                    var txt = sub.InnerText;
                    if (txt.Contains("运费"))
                    {
                        // "包邮" (free shipping) sets the post fee to 0 without looking for a
                        // number.
                        if (txt.Contains("包邮"))
                        {
                            retModel.PostFee = 0;
                        }
                        else
                        {
                            pt = @"([0-9]*\.?[0-9]+)";

                            var match = txt.Match(pt);
                            // A fee line without a number leaves PostFee at its default.
                            if (!string.IsNullOrWhiteSpace(match))
                            {
                                retModel.PostFee = Convert.ToDouble(match);
                            }
                        }
                    }
                    else if (txt.Contains("立减"))
                    {
                        pt = @"([0-9]*\.?[0-9]+)";
                        var pPrice = txt.Match(pt);
                        // The discount is stored only when a number is found, for example 5 from
                        // "立减5元".
                        if (!pPrice.xIsNullOrEmptyOrSpace())
                        {
                            retModel.PromotePrice = Convert.ToDouble(pPrice);
                        }
                    }
                }
            }
            catch
            {
                // Any failure discards the whole card, so callers see either a complete model or
                // null.
                Log.Error("根据气泡节点数据，获取倩客商品卡片时发生异常", nameof(GetContextGoodsModel1), nameof(QnChatRecordParserV5_09_00N), 347);
                retModel = null;
            }

            return retModel;
        }

        /// <summary>
        /// 检测是否为倩客商品卡片
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsContextGoodsModel1(HtmlNode a)
        {
            // Substring match on the class attribute, which also holds for the side-bar ad card
            // (model 2), so that one is excluded. A missing class attribute gives false, not an
            // exception.
            return a.Name == "div" && a.Attributes["class"]?.Value?.Contains("ChatUIMessageContentDine") == true && !IsContextGoodsModel2(a);
        }

        /// <summary>
        /// 检测是否为侧边栏广告卡片形式
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsContextGoodsModel2(HtmlNode a)
        {
            // Model 2's class marker also contains model 1's marker, which is why
            // IsContextGoodsModel1 has to exclude it and GetTextInner tests model 1 with that
            // exclusion first.
            return a.Name == "div" && a.Attributes["class"]?.Value?.Contains("ChatUIMessageContentDineAd") == true;
        }

        /// <summary>
        /// 根据气泡节点数据，获取表情。千牛表情专用
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetEmoji(HtmlNode csub)
        {
            string emoji = null;
            try
            {
                // Emoji spans carry a data-fs attribute; a span without it returns null and is
                // read as plain text instead.
                string datafs = csub.GetAttributeValue("data-fs", "");
                if (!string.IsNullOrEmpty(datafs))
                {
                    // The pattern takes the value after class=, with or without escaped quotes,
                    // and uses it as the emoji key.
                    string pt = @"class=\\?""?(.*?)\\?""";
                    var eKey = datafs.Match(pt);
                    // The description from QnHelper is prefixed with "[", and a blank key yields
                    // null so the caller falls back to the span's text.
                    emoji = eKey.xIsNullOrEmptyOrSpace() ? null : "[" + QnHelper.GetQianNiuDescByEmojiKey(eKey);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(GetEmoji), nameof(QnChatRecordParserV5_09_00N), 380);
            }

            return emoji;
        }

        /// <summary>
        /// 根据气泡节点数据，获取文本。千牛文本专用
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetInnerText(HtmlNode csub)
        {
            string t = null;
            try
            {
                if (csub.InnerHtml != null)
                {
                    //处理文本内的br标签，使其转为文字\n
                    csub.InnerHtml = csub.InnerHtml.Replace("<br>", "\n");
                    string innerText = csub.InnerText;
                    if (innerText != null)
                    {
                        // Text that is a URL is wrapped in single spaces so it stays separate from
                        // the text around it once fragments are joined. For example,
                        // "example.com/x" becomes " example.com/x ".
                        if (innerText.Length > 0 && innerText.xIsUrl())
                        {
                            if (innerText[0] != ' ') innerText = ' ' + innerText;
                            if (innerText[innerText.Length - 1] != ' ') innerText = innerText + ' ';
                        }

                        t = innerText;
                    }
                    else
                    {
                        Log.Error("根据气泡节点数据，获取InnerText时发生异常：csub.InnerText == null", nameof(GetInnerText), nameof(QnChatRecordParserV5_09_00N), 405);
                    }
                }
                else
                {
                    Log.Error("根据气泡节点数据，获取InnerText时发生异常：csub.InnerHtml == null", nameof(GetInnerText), nameof(QnChatRecordParserV5_09_00N), 410);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex, nameof(GetInnerText), nameof(QnChatRecordParserV5_09_00N), 413);
            }
            // Null from any failed branch becomes an empty string, so callers can append the
            // result without checking.
            return t ?? "";
        }

        /// <summary>
        /// 将千牛毫秒时间戳转换为本地时间
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DateTime ConvertQianNiuMsTickToDataTime(long mstick)
        {
            // The epoch is built with unspecified kind, so ToLocalTime treats it as UTC before
            // converting to local time.
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
            // The tick is a millisecond offset from the epoch; for example, 90000 adds one minute
            // and thirty seconds.
            dt = dt.AddMilliseconds(mstick).ToLocalTime();
            return dt;
        }
    }
}
