/*
 * Parses an HTML chat-history page into Statement objects. It reads the element with id msgHistory
 * and takes each child div whose class contains "message". For each one it reads the shown time,
 * the data-msgid attribute, the speaker role from the class and the text of its msg-content div. A
 * message that fails any of these steps is logged and skipped, so the result holds only the
 * messages that parsed.
 */
using ErenLib;
using EaseTalk.HistoryChatRecord;
using HtmlAgilityPack;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EaseTalk.FenraTro.ChatDeskNs.Component.RecordParser
{
    class QnChatRecordParserV5_08_00N : ChatRecordParserBase
    {
        public QnChatRecordParserV5_08_00N(string path) : base(path)
        {
        }

        protected override List<Statement> ParseStatementsInner(HtmlDocument doc)
        {
            List<Statement> results = new List<Statement>();
            HtmlNode conentDiv = doc.GetElementbyId("msgHistory");
            // A missing msgHistory element leaves historyDivs null, and the method returns an
            // empty list.
            var historyDivs = conentDiv?.SelectNodes("div[contains(@class,'message')]");
            if (historyDivs != null)
            {
                foreach (var nc in historyDivs)
                {
                    try
                    {
                        DateTime dt = GetMessageShowTime(nc);
                        string id = nc.Attributes["data-msgid"].Value;
                        // A plain "myself" check would also match "not-myself", so that case is
                        // excluded. For example, class "message not-myself" gives Buyer, while
                        // "message myself" gives Seller. Any other class also falls through to
                        // Buyer.
                        bool isSeller = nc.Attributes["class"].Value.Contains("myself") && !nc.Attributes["class"].Value.Contains("not-myself");
                        bool isBuyer = nc.Attributes["class"].Value.Contains("not-myself");
                        Statement.Role speaker = Statement.Role.Unknown;
                        if (isSeller)
                        {
                            speaker = Statement.Role.Seller;
                        }
                        else
                        {
                            speaker = Statement.Role.Buyer;
                        }

                        var contentNode = nc.SelectSingleNode("div[@class='msg-content']");
                        string text = GetText(contentNode);
                        var st = Statement.Create(id, text, dt, speaker);
                        results.Add(st);
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex, "ParseHistory doc.GetElementbyId", "doc is null", 53);
                    }
                }
            }

          
            return results;
        }

        /// <summary>
        /// Turns literal backslash escapes left in the page text into real characters. For example,
        /// the six characters a\nb become "a", a newline and "b".
        /// </summary>
        private string GetText(HtmlNode nc)
        {
            string res = nc.InnerText;
            res = res.Replace("\\r", "\r");
            res = res.Replace("\\n", "\n");
            res = res.Replace("\\\"", "\"");
            res = res.Replace("\\/", "/");
            return res;
        }

        private DateTime GetMessageShowTime(HtmlNode a)
        {
            var nc = a.SelectSingleNode("div[contains(@class,'time-text')]");
            string strDatetime = nc.InnerText.Trim();
            // A stamp of at most eight characters, such as "14:05:09", is treated as time-only. It
            // gets today's date in yyyy-MM-dd form so that Convert.ToDateTime reads it as that
            // time today.
            if (strDatetime.Length <= 8)
            {
                strDatetime = DateTime.Now.ToString("yyyy-MM-dd") +" "+ strDatetime;
            }
           
            // Parsing follows the current culture, and a string it cannot read throws, which the
            // caller's per-message catch handles.
            return Convert.ToDateTime(strDatetime);
        }

    }
}
