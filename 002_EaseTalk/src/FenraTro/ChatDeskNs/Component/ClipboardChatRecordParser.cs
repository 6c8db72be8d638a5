/*
 * Splits pasted chat-history text into statements by finding header lines of the form "nick date
 * time" and treating every line up to the next header as that speaker's message. Parse splits the
 * text into lines, and ParseSpeakerLineInClipboard picks out the header lines through
 * TryParseSpecialLine. ParseStatement then builds one statement from each header and its following
 * body lines. The header's main nickname is compared with the seller name to assign the Seller or
 * Buyer role, and Parse then sets buyer statements' speaker to the supplied buyer name. CleanText
 * strips trailing attachment markers from body lines, and FixStm rebuilds an existing statement
 * from a separate set of lines.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using ErenLib;
using ErenLib.Extensions;
using EaseTalk.Common;
using EaseTalkClientServerShare;

namespace EaseTalk.FenraTro.ChatDeskNs.Component
{
    internal class ClipboardChatRecordParser
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test()
        {
            // Runs Parse on sample text, with the buyer and seller names also obtained from
            // MethodInvoker.Invoke.
            string txt = VMProtect.MethodInvoker.Invoke(189186);

            List<HistoryChatRecord.Statement> stmList = ClipboardChatRecordParser.Parse(txt, VMProtect.MethodInvoker.Invoke(191718), VMProtect.MethodInvoker.Invoke(119692));
        }

        /// <summary>
        /// A detected header line: the raw first token as speaker, the parsed timestamp, the role,
        /// and the line's position in the split text.
        /// </summary>
        private class SpeakerLine
        {
            public string Speaker;
            public DateTime Time;
            public HistoryChatRecord.Statement.Role Role;
            public int Index;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public SpeakerLine(string speaker, DateTime time, HistoryChatRecord.Statement.Role role, int idx)
            {
                Speaker = speaker;
                Time = time;
                Role = role;
                Index = idx;
            }
        }

        /// <summary>
        /// Returns an empty list when the text or the seller name is null or empty; the buyer name
        /// is applied only after parsing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<HistoryChatRecord.Statement> Parse(string txt, string buyer, string sellerMain)
        {
            List<HistoryChatRecord.Statement> r = new List<HistoryChatRecord.Statement>();
            if (!string.IsNullOrEmpty(txt) && !string.IsNullOrEmpty(sellerMain))
            {
                string[] lines = txt.xSplitByLine(StringSplitOptions.None);
                List<SpeakerLine> slineList = ParseSpeakerLineInClipboard(lines, sellerMain);
                for (int i = 0;i < slineList.Count; i++)
                {
                    SpeakerLine sline = slineList[i];
                    int endLine = i < slineList.Count - 1 ? slineList[i + 1].Index : lines.Length;

                    HistoryChatRecord.Statement stm = ParseStatement(lines, sline, endLine);
                    if(stm != null) r.Add(stm);
                }
            }
            // Buyer statements keep the raw nickname from the header until this loop replaces it
            // with the supplied buyer name.
            foreach(var stm in r.xSafeForEach())
            {
                if(stm.SpeakerRole == HistoryChatRecord.Statement.Role.Buyer)
                {
                    stm.Speaker = buyer;
                }
            }
            return r;
        }

        /// <summary>
        /// Cleans each of the given lines by the statement's role and keeps the non-empty ones,
        /// each followed by a newline and not trimmed. It returns a new statement marked
        /// ClipboardAndOcr that keeps the speaker, time, role and ContextNumiids.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static HistoryChatRecord.Statement FixStm(HistoryChatRecord.Statement stm, string[] ores)
        {
            StringBuilder sb = new StringBuilder();
            foreach(string txt in ores)
            {
                string txt2 = CleanText(txt, stm.SpeakerRole == HistoryChatRecord.Statement.Role.Seller);
                if (!string.IsNullOrEmpty(txt2)) sb.AppendLine(txt2);
            }

            return HistoryChatRecord.Statement.Create(stm.Speaker, sb.ToString(), stm.Time, stm.SpeakerRole,
                null, HistoryChatRecord.Statement.StmSourceEnum.ClipboardAndOcr, stm.ContextNumiids);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static HistoryChatRecord.Statement ParseStatement(string[] lines, SpeakerLine line, int endLine)
        {
            StringBuilder sb = new StringBuilder();
            // sb gets the cleaned, non-empty lines for the message text, while sb2 keeps every raw
            // body line, blank ones included, for OriText.
            StringBuilder sb2 = new StringBuilder();
            for (int i = line.Index + 1; i < endLine; i++)
            {
                sb2.AppendLine(lines[i]);
                string txt = CleanText(lines[i], line.Role == HistoryChatRecord.Statement.Role.Seller);
                if (!string.IsNullOrEmpty(txt)) sb.AppendLine(txt);
            }

            var stm = HistoryChatRecord.Statement.Create(line.Speaker, sb.ToString().Trim(), line.Time, line.Role, null, HistoryChatRecord.Statement.StmSourceEnum.Clipboard, null);
            stm.OriText = sb2.ToString();
            return stm;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string CleanText(string txt, bool isSeller)
        {
            // A line ending in a [图片] or [商品链接] marker loses everything from its last '['; for
            // example "ok thanks [图片]" becomes "ok thanks", and a line holding only the marker
            // becomes empty and is dropped by the callers.
            txt = txt.TrimEnd();
            if (txt.EndsWith("[图片]") || txt.EndsWith("[商品链接]"))
            {
                txt = txt.Substring(0, txt.LastIndexOf('['));
                txt = txt.Trim();
            }
            else if(txt == "[商品链接]")
            {
                txt = "";
            }

            return txt.Trim();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<SpeakerLine> ParseSpeakerLineInClipboard(string[] lines, string sellerMain)
        {
            List<SpeakerLine> r = new List<SpeakerLine>();
            DateTime lastTime = DateTime.MinValue;
            for (int i = 0;i < lines.Length; i++)
            {
                // A header is accepted only if its time is not earlier than the last accepted
                // header's time. With times 10:00, 10:05 and then 09:59, the third line is not a
                // header and stays in the 10:05 message body.
                if(TryParseSpecialLine(lines[i], i, sellerMain, out SpeakerLine line) && line.Time >= lastTime)
                {
                    r.Add(line);
                    lastTime = line.Time;
                }
            }
            return r;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryParseSpecialLine(string line, int linenr, string env, out SpeakerLine r)
        {
            r = null;
            bool succ = false;
            line = FixSpeakerLineIfNeed(line);
            string[] sps = line.xSplitBySpace(StringSplitOptions.RemoveEmptyEntries);
            DateTime dt = default(DateTime);
            // A header needs exactly three space-separated tokens: the nickname, then a date and a
            // time that are joined back together for parsing.
            if (sps.Length == 3)
            {
                string name = TbNickHelper.GetMainPart(sps[0]);
                HistoryChatRecord.Statement.Role role = HistoryChatRecord.Statement.Role.Unknown;
                // The main part of the nickname decides the role. Any name other than the seller
                // name counts as Buyer, and the header is accepted only if the rejoined date and
                // time convert to a DateTime.
                if (name == env)
                {
                    role = HistoryChatRecord.Statement.Role.Seller;
                }
                else
                {
                    role = HistoryChatRecord.Statement.Role.Buyer;
                }
                if (role != HistoryChatRecord.Statement.Role.Unknown)
                {
                    name = sps[1] + " " + sps[2];
                    if (name.xConvertToDateTime(ref dt))
                    {
                        succ = true;
                        r = new SpeakerLine(sps[0], dt, role, linenr);
                    }
                }
            }
            return succ;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string FixSpeakerLineIfNeed(string line)
        {
            string r = line;
            try
            {
                // Only when QnHelper.IsSellerShoubanOn() is true: if the pattern matches after the
                // start of the line and nothing but whitespace follows it, a space is inserted
                // before the match, so it can split into its own token.
                if(QnHelper.IsSellerShoubanOn())
                {
                    string s = VMProtect.MethodInvoker.Invoke(191764);
                    string ss = line.Match(s);
                    if(!string.IsNullOrEmpty(ss))
                    {
                        int q = line.IndexOf(ss);
                        if(q > 0)
                        {
                            string tmp = line.Substring(q + ss.Length).Trim();
                            if(string.IsNullOrEmpty(tmp))
                            {
                                r = line.Substring(0, q) + " " + line.Substring(q);
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Any exception is logged, and the line is returned unchanged.
                Log.Exception(ex, VMProtect.MethodInvoker.Invoke(191864), VMProtect.MethodInvoker.Invoke(191908));
            }
            return r;
        }
    }
}
