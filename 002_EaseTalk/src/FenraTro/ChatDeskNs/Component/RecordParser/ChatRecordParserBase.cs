/*
 * Turns saved chat-history HTML into a list of statements and a dialog for one seller, and caches
 * each dialog under its exact HTML string. Parse checks the cache first and on a miss calls
 * ParseStatements. ParseStatements converts the text to Simplified Chinese when the OS is
 * Simplified Chinese, loads it into an HtmlAgilityPack document and hands it to the virtual
 * ParseStatementsInner. The base version reads 'msg-container-wrapper' list items. For each
 * message it takes a user id, a role, a time and content, and cleans the content through
 * _fixTimestamp and _trimSuffixSend. Subclasses replace only the node walk and reuse GetText and
 * the two cleaners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using ErenLib;
using ErenLib.Misc;

using ErenLib.Extensions;

namespace EaseTalk.FenraTro.ChatDeskNs.Component.RecordParser
{
     public class ChatRecordParserBase
     {
        protected string _seller;
        /// <summary>
        /// Keyed by the full raw HTML, so any change at all in the HTML is a different key and is
        /// parsed again.
        /// </summary>
        protected ErenLib.Collection.Cache<string, HistoryChatRecord.Dialog> cache;
        public ChatRecordParserBase(string sellerName)
        {
            _seller = "";
            cache = new ErenLib.Collection.Cache<string, HistoryChatRecord.Dialog>(30);
            _seller = sellerName;
        }

        public static void Test()
        {

        }

        /// <summary>
        /// When the indexer yields null the HTML is parsed. Only a non-empty statement list is
        /// turned into a dialog and cached, so HTML with no messages returns null and is parsed
        /// again on every call.
        /// </summary>
        public  HistoryChatRecord.Dialog Parse(string html)
        {
            HistoryChatRecord.Dialog dlg = cache[html];
            if (dlg == null)
            {
                List<HistoryChatRecord.Statement> lst = ParseStatements(html);
                if (lst != null && lst.Count > 0)
                {
                    dlg = HistoryChatRecord.Dialog.Create(lst, _seller);
                    cache[html] = dlg;
                }
            }
            return dlg;
        }


        protected List<HistoryChatRecord.Statement> ParseStatements(string html)
        {
            // If the conversion throws, the error is logged and the unconverted HTML is parsed, so
            // parsing still goes ahead.
            try
            {
                //处理成简体
                if (OsInfo.IsChineseSimplifiedOs())
                {
                    html = html.xToSimplifiedChinese(false);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);
            var lst = ParseStatementsInner(doc);
            return lst;
        }

        protected virtual  List<HistoryChatRecord.Statement> ParseStatementsInner(HtmlDocument doc)
        {
            List<HistoryChatRecord.Statement> lst = new List<HistoryChatRecord.Statement>();
            HtmlNodeCollection msgNodes = doc.DocumentNode.SelectNodes("//li[contains(@class,'msg-container-wrapper')]");
            if (msgNodes != null)
            {
                // Each message is parsed inside its own try, so a node that throws is logged and
                // left out while the rest of the list is still built.
                foreach (HtmlNode node in msgNodes)
                {
                    try
                    {
                        string sdn = node.GetAttributeValue("data-msg-id", "");
                        // Both prefixes, 'msg_user_' and 'msg_kefu_', are 9 characters long, so
                        // Substring(9) keeps the id after either one: 'msg_user_abc' gives 'abc'.
                        // Any other value leaves uid empty.
                        string uid = sdn.StartsWith("msg_user_") ? sdn.Substring(9) : "";
                        if (uid == "")
                        {
                            uid = sdn.StartsWith("msg_kefu_") ? sdn.Substring(9) : "";
                        }
                        HtmlNode timeNode = node.SelectSingleNode(".//div[contains(@class,'msg-time')]");
                        // The role is chosen by which time element is present. A 'msg-time' div
                        // means Buyer, a 'sender-time' div means Seller, and a 'system-msg' div
                        // means SysMsg, with the time read from the 'system-msg-time' element.
                        // Otherwise the role is Unknown and there is no time node.
                        HistoryChatRecord.Statement.Role role = HistoryChatRecord.Statement.Role.Buyer;
                        //1--是卖家说的
                        if (timeNode == null)
                        {
                            timeNode = node.SelectSingleNode(".//div[contains(@class,'sender-time')]");
                            if (timeNode != null)
                                role = HistoryChatRecord.Statement.Role.Seller;
                            else if (node.SelectSingleNode(".//div[contains(@class,'system-msg')]") != null)
                            {
                                timeNode = node.SelectSingleNode(".//i[contains(@class,'system-msg-time')]");
                                role = HistoryChatRecord.Statement.Role.SysMsg; ;
                            }
                            else
                            {
                                role = HistoryChatRecord.Statement.Role.Unknown;
                            }
                        }

                        DateTime adtime = DateTime.MinValue;
                        if (timeNode != null)
                        {
                            try
                            {
                                // The trimmed text loses its first character and its last two
                                // characters. An 11-character text 'X12:30:45YZ' becomes
                                // '12:30:45'. Because that is under 9 characters,
                                // DateTimeEx.xTodayDayString and a space are put in front before
                                // Convert.ToDateTime. Text of 3 characters or fewer, or text that
                                // fails to parse, leaves DateTime.MinValue.
                                string ad = timeNode.InnerText.Trim();
                                if (ad.Length > 3)
                                {
                                    ad = ad.Substring(1, ad.Length - 3);
                                    if (ad.Length < 9)
                                        ad = DateTimeEx.xTodayDayString + " " + ad;
                                    adtime = System.Convert.ToDateTime(ad);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.Exception(ex);
                            }
                        }
                        //解析内容--
                        string content = "";
                        // Normal messages are flattened with GetText. System messages without
                        // 'msg-content' use 'system-msg-text', where each <br> becomes a newline
                        // before the inner text is read. If neither element is found the content
                        // stays empty.
                        HtmlNode contentNode = node.SelectSingleNode(".//div[contains(@class,'msg-content')]");
                        if (contentNode != null)
                        {
                            content = GetText(contentNode.ChildNodes);
                        }
                        else if (role == HistoryChatRecord.Statement.Role.SysMsg)
                        {
                            contentNode = node.SelectSingleNode(".//div[contains(@class,'system-msg-text')]");
                            if (contentNode != null)
                            {
                                contentNode.InnerHtml = contentNode.InnerHtml.Replace("<br>", "\n");
                                content = contentNode.InnerText;
                            }
                        }
                        content = _fixTimestamp(content);
                        content = _trimSuffixSend(content);
                        HistoryChatRecord.Statement stmt = HistoryChatRecord.Statement.Create(uid, content, adtime, role);
                        lst.Add(stmt);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                    }
                }
            }
            return lst;
        }



        /// <summary>
        /// Null or empty input gives an empty string. Otherwise the text is trimmed and at most one
        /// trailing marker is removed, in either its simplified or its traditional form, and the
        /// result is trimmed again.
        /// </summary>
        protected string _trimSuffixSend(string txt)
        {
            if (string.IsNullOrEmpty(txt)) return "";
            txt=txt.Trim();
            if (txt.EndsWith("暂时离开"))
                txt = txt.Substring(0, txt.Length - "暂时离开".Length);
            else if (txt.EndsWith("暂時離開"))
                txt = txt.Substring(0, txt.Length - "暂時離開".Length);
            return txt.Trim() ;
        }

        //解析
        protected string GetText(HtmlNodeCollection cns,int iterateCount=0)
        {
            // Only logs, through ErrorWithMaxCount with a limit of 1, when nesting goes past 1000
            // levels. The walk still continues.
            if (iterateCount > 1000)
            {
                Log.ErrorWithMaxCount("ParseStatementsInner", 1, "ParseStatementsInner:oop deep is too much:");
            }
            string txt = "";
            if (cns != null && cns.Count > 0)
            {
                foreach (HtmlNode hn in cns)
                {
                    // Text and br nodes add their inner text, with each <br> turned into a
                    // newline.
                    if (hn.Name == "br" || hn.Name == "#text")
                    {
                        hn.InnerHtml = hn.InnerHtml.Replace("<br>", "\n");
                        txt += hn.InnerText;
                    }
                    if (hn.Name == "img")
                    {
                        string v = hn.GetAttributeValue("data-emotion-url", "");
                        if (v.StartsWith("emotion://"))
                        {
                            int sp = v.IndexOf("|");
                            if (sp > 0)
                                txt += v.Substring(0, sp);
                        }
                    }
                    // Child text is added after a newline. Each recursive result is trimmed, and
                    // so is the final result.
                    if (hn.ChildNodes != null && hn.ChildNodes.Count > 0)
                        txt = txt + Environment.NewLine + GetText(hn.ChildNodes, iterateCount + 1);
                }
            }
            return txt.Trim();
        }


        /// <summary>
        /// Acts only when the text contains the 'xtchattimestamp' marker. It then removes the em
        /// and s tags, and each closing em becomes a space so the timestamp stays apart from the
        /// text next to it.
        /// </summary>
        protected string _fixTimestamp(string a)
        {
            if (a.Contains("xtchattimestamp"))
            {
                a = a.Replace("</em>", " ");
                a = a.Replace("<em class=\"xtchattimestamp\">", "");
                a = a.Replace("<em>", "");
                a = a.Replace("<s>", "");
                a = a.Replace("</s>", "");
            }
            return a;
        }
     }
}
