/*
 * Parses a second chat-history layout built from 'msg-item' divs by overriding
 * ParseStatementsInner, while caching, the Simplified Chinese conversion and the text helpers come
 * from ChatRecordParserBase. For each item it reads the sender name, send time, role and content
 * through four private helpers and creates a statement. An exception from any helper is logged and
 * drops that one item.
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
    internal class QnChatRecordParser:ChatRecordParserBase
    {
        public QnChatRecordParser(string seller):base(seller)
        {
        }
        protected override List<HistoryChatRecord.Statement> ParseStatementsInner(HtmlDocument doc)
        {
            List<HistoryChatRecord.Statement> lst = new List<HistoryChatRecord.Statement>();
            HtmlNodeCollection root = doc.DocumentNode.SelectNodes("//div[contains(@class,'msg-item')]");
            if (root != null)
            {
                foreach (HtmlNode node in root)
                {
                    try
                    {
                        string sender = GetSenderName(node);
                        DateTime sendTime = GetSendTime(node);
                        HistoryChatRecord.Statement.Role role = GetSenderRole(node);
                        string content = GetContent(node);
                        HistoryChatRecord.Statement stmt = HistoryChatRecord.Statement.Create(sender, content, sendTime, role);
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

        private string GetContent(HtmlNode node)
        {
            // Only the direct div children of a 'msg-body' are flattened. If there are none,
            // GetText gets null and the content is empty.
            HtmlNodeCollection txtCns = node.SelectNodes(".//div[contains(@class,'msg-body')]/div");
            string txt=GetText(txtCns);
            txt = _fixTimestamp(txt);
            txt = _trimSuffixSend(txt);
            return txt;
        }
        //获得发送者角色
        private HistoryChatRecord.Statement.Role GetSenderRole(HtmlNode node)
        {
            HistoryChatRecord.Statement.Role role=HistoryChatRecord.Statement.Role.Unknown;
            // The XPath match on @class makes sure the attribute exists. 'other-msg-service' is
            // tested inside the 'other-msg' branch because it also contains 'other-msg'. It means
            // Seller, and plain 'other-msg' means Buyer. 'msg-in-center' means SysMsg, and
            // anything else is Unknown.
            string clss = node.Attributes["class"].Value;
            if (clss.Contains("other-msg"))
            {
                if (clss.Contains("other-msg-service"))
                {
                    role = HistoryChatRecord.Statement.Role.Seller;
                }
                else
                    role = HistoryChatRecord.Statement.Role.Buyer;
                 
            }
            else if (clss.Contains("msg-in-center"))
                role = HistoryChatRecord.Statement.Role.SysMsg;
            return role;
        }
        //获得发送时间
        private DateTime GetSendTime(HtmlNode node)
        {
            DateTime adtime = DateTime.MinValue;
            HtmlNode timeNode = node.SelectSingleNode(".//span[contains(@class,'msg-time')]");
            if (timeNode != null)
            {
                // The 'msg-time' span only confirms that a time is present. The text is read from
                // the whole item's InnerText, between the first '(' and the next ')': '...
                // (12:30:45)' gives '12:30:45', and xTodayDayString is put in front of it. A parse
                // failure is not caught here, so the whole item is dropped by the caller.
                string ad = node.InnerText;

                if (ad.Contains("(") && ad.Contains(")"))
                {
                    int sp = ad.IndexOf("(");
                    ad = ad.Substring(sp + 1);
                    sp = ad.IndexOf(")");
                    ad = ad.Substring(0, sp).Trim();
                    if (ad.Length < 9)
                        ad = DateTimeEx.xTodayDayString + " " + ad;
                    adtime = System.Convert.ToDateTime(ad);
                }
            }
            return adtime;
        }
        //获得姓名
        private string GetSenderName(HtmlNode node)
        {
            string sender = "";
            HtmlNode rvhNameNode = node.SelectSingleNode(".//span[contains(@class,'rvh-name')]");
            if (rvhNameNode != null)
            {
                sender = rvhNameNode.InnerText;
            }
            // A name such as 'abc (x)' becomes 'abc'. A name with no '(' is returned untrimmed.
            string sep= "(";
            if (sender.Contains(sep))
            {
                int pos = sender.IndexOf(sep);
                if (pos >= 0)
                    sender = sender.Substring(0, pos).Trim();
            }
            return sender;
        }
    }
}
