/*
 * Reads a GB2312 chat-record text export and turns it into a list of Dialog objects, each built
 * from the Statement objects parsed out of one paragraph of lines. ParseFile loads every line and
 * takes the first non-blank line as the seller name. It then skips a header that ends with a
 * date-time line, a blank line, another date-time line and one more date-time line, and cuts the
 * rest into paragraphs wherever a blank line is followed by a bare date-time line. Inside a
 * paragraph, lines that do not look like the start of a statement are joined onto the previous one
 * before each line is parsed. The date-time regex is repeated in several methods, so a change to
 * the expected format has to be made in each copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ErenLib.Extensions;

namespace EaseTalk.HistoryChatRecord.FileParser
{
    class HistoryChatRecordFileParserV5_0_0 : HistoryChatRecordFileParser
    {
        /// <summary>
        /// The seller name comes out of ReadParagraphLines and is needed by Parse to assign speaker
        /// roles, so reading has to happen first.
        /// </summary>
        public override List<Dialog> ParseFile(string fileToParse)
        {
            string sellerName;
            var paragraphs = ReadParagraphLines(fileToParse, out sellerName);
            return Parse(paragraphs, sellerName);
        }

        /// <summary>
        /// Only the first few lines are examined. The first non-blank line is consumed without
        /// being tested, and the file is rejected if either of the next two lines starts with a
        /// date and hour.
        /// </summary>
        public override bool IsChatRecordFile(string filename)
        {
            using (var sr = new StreamReader(filename, ErenLib.Util.EncodingGb2312))
            {
                try
                {
                    if (!(sr.EndOfStream))
                    {
                        while (!sr.EndOfStream)
                        {
                            var line = sr.ReadLine();
                            if (line.Trim() != "")
                                break;
                        }
                    }
                    // Anchored only at the start and requiring only the hour, so any line
                    // beginning with a date and an hour matches, whatever follows.
                    var timeformat = "^[0-9]{1,4}/[0-9]{1,2}/[0-9]{1,2} [0-9]{1,2}";
                    // Past the end of the stream ReadLine returns null and Regex.IsMatch throws,
                    // which the catch below turns into false.
                    var maybeSellerName = sr.ReadLine();
                    if (System.Text.RegularExpressions.Regex.IsMatch(maybeSellerName, timeformat))
                    {
                        return false;
                    }
                    maybeSellerName = sr.ReadLine();
                    if (System.Text.RegularExpressions.Regex.IsMatch(maybeSellerName, timeformat))
                    {
                        return false;
                    }
                    sr.Close();
                    return true;
                }
                catch (Exception ex)
                {
                    ErenLib.Log.Exception(ex, "版本五。。");
                    return false;
                }
            }
        }

        /// <summary>
        /// Paragraphs are handled in file order, and only non-null results of ParseParagraph are
        /// kept.
        /// </summary>
        List<Dialog> Parse(List<List<string>> paragraphs, string sellerName)
        {
            List<Dialog> dialogs = new List<Dialog>();
            foreach (var paragraph in paragraphs)
            {
                Dialog d = ParseParagraph(paragraph, sellerName);
                if (d != null) dialogs.Add(d);
            }
            return dialogs;
        }

        /// <summary>
        /// A line that fails to parse yields null and is still added, so Dialog.Create gets one
        /// entry per line, in paragraph order.
        /// </summary>
        Dialog ParseParagraph(List<string> paragraph, string sellername)
        {
            List<Statement> ss = new List<Statement>();
            foreach(var sl in paragraph)
            {
                Statement s = ParseStatement(sl, sellername);
                ss.Add(s);
            }
            return Dialog.Create(ss, sellername);
        }

        /// <summary>
        /// Tries three line shapes in turn. Any exception in any branch is logged with the
        /// offending text, and the method returns null.
        /// </summary>
        Statement ParseStatement(string text, string sellername)
        {
            Statement s = null;
            try
            {
                string bp_timeformat = @"^[0-9]{1,4}/[0-9]{1,2}/[0-9]{1,2} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}$";
                var m = System.Text.RegularExpressions.Regex.Match(text, bp_timeformat);
                // A line that is exactly a date-time. The whole match becomes the speaker name,
                // and the content is whatever a lookbehind finds after the timestamp and one
                // space.
                if (m.Success)
                {
                    string name = m.ToString();
                    string timeformat = @"^[0-9]{1,4}/[0-9]{1,2}/[0-9]{1,2} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}";
                    m = System.Text.RegularExpressions.Regex.Match(text, timeformat);
                    ErenLib.Util.Assert(m.Success);
                    DateTime time = Convert.ToDateTime(m.ToString());
                    string pattern = @"(?<=" + timeformat + " ).+$";
                    m = System.Text.RegularExpressions.Regex.Match(text, pattern);
                    ErenLib.Util.Assert(m.Success);
                    string content = m.ToString();
                    s = Statement.Create(name, content, time, GetRole(name, sellername));
                }
                else if (System.Text.RegularExpressions.Regex.IsMatch(text, @"[0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2} "))
                {
                    string content = text;
                    string timeformat = @"[0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}";
                    string time = System.Text.RegularExpressions.Regex.Match(content, timeformat).ToString();
                    // Convert.ToDateTime on a time-only string gives the current date with that
                    // time of day.
                    DateTime _time = Convert.ToDateTime(time.Trim());
                    // Drops as many leading characters as the time string has, which lines up with
                    // the time only when the line begins with it.
                    content = content.Substring(time.Length);
                    string name = sellername;
                    // The name regex is greedy, so it runs to the last space within the first 257
                    // characters. Example: "12:30:05 Alice hello" leaves " Alice hello", the match
                    // is " Alice ", the name becomes " Alice", and Substring(7) leaves "hello".
                    if (content.IndexOf(sellername) != 0)
                    {
                        string format = @".{1,256} ";
                        name = System.Text.RegularExpressions.Regex.Match(content, format).ToString();
                        name = name.Substring(0, name.Length - 1);
                    }
                    content = content.Substring(name.Length + 1);
                    s = Statement.Create(name, content, _time, GetRole(name, sellername));
                }
                else
                {
                    // Same steps as the branch above, reached when no time followed by a space
                    // occurs anywhere in the line.
                    string content = text;
                    string timeformat = @"[0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}";
                    string time = System.Text.RegularExpressions.Regex.Match(content, timeformat).ToString();
                    // With no time in the line the match is empty, Convert.ToDateTime throws, and
                    // the catch returns null.
                    DateTime _time = Convert.ToDateTime(time.Trim());
                    content = content.Substring(time.Length);

                    string name = sellername;
                    if (content.IndexOf(sellername) != 0)
                    {
                        string format = @".{1,256} ";
                        name = System.Text.RegularExpressions.Regex.Match(content, format).ToString();
                        name = name.Substring(0, name.Length - 1);
                    }
                    content = content.Substring(name.Length +1);
                    s = Statement.Create(name, content, _time, GetRole(name, sellername));
                }
            }
            catch
            {
                // Swallows every exception, so callers see a malformed line only as a null
                // statement.
                ErenLib.Log.Error("记录格式不正确：" + text);
            }

            return s;
        }

        private List<List<string>> ReadParagraphLines(string filename, out string sellerName)
        {
            sellerName = null;
            List<List<string>> result = new List<List<string>>();
            var msg = LoadLines(filename);
            //卖家昵称
            var start = GetSellerName(msg, out sellerName);
            //对话起始点
            start = FindStart(msg, start + 1);
            // Needs FindStart to have found the header. When it returns -1 the index is out of
            // range.
            ErenLib.Util.Assert(IsBp(msg[start]));
            start++;
            while (start < msg.Count) //对话内容
            {
                int next;
                var end = FindEnd(msg, start, out next);
                // Passes start and the count end - start + 1, so the paragraph covers lines start
                // through end inclusive.
                var list = msg.xCopy(start, end - start + 1);
                result.Add(CombineStatement(list));
                // FindEnd sets next past the blank line and the date-time line that separate
                // paragraphs, or to msg.Count to stop the loop.
                start = next;
            }
            return result;
        }
        /// <summary>
        /// A line matching IsStatement opens a new entry, and any other line is appended to the
        /// latest entry after a space. A continuation line before any statement is asserted
        /// against, logged and dropped.
        /// </summary>
        List<string> CombineStatement(List<string> slist)
        {
            List<string> result = new List<string>();
            foreach (var s in slist)
            {
                if (IsStatement(s))
                    result.Add(s);
                else if (result.Count > 0)
                    result[result.Count - 1] += " " + s;
                else
                { 
                    ErenLib.Util.Assert(false);
                    ErenLib.Log.Error("格式不正确：" + s);
                }
            }
            return result;
        }
        /// <summary>
        /// Three outcomes. A blank line followed by a date-time line ends the paragraph just before
        /// the blank, with index two lines past the blank. Two date-time lines two apart end all
        /// content just before the first of them, after stepping back over lines that are exactly
        /// one space, with index msg.Count. Otherwise the paragraph runs to the last line.
        /// </summary>
        int FindEnd(List<string> msg, int start, out int index)
        {
            index = msg.Count; //for return
            for (int i = start; i < msg.Count; i++)
            {
                // The i < msg.Count - 1 check keeps the look-ahead at i + 1 in range.
                if(msg[i] == "" && i < msg.Count - 1 && IsBp(msg[i + 1]))
                {
                    index = i + 2;
                    return i - 1;
                }
                else if(IsTime(msg[i]) && i < msg.Count - 2 && IsTime(msg[i + 2]))
                {
                    index = msg.Count;
                    int j = i - 1;
                    while (j >= 0 && msg[j] == " ") j--;
                    return j;
                }
            }
            return msg.Count - 1;
        }
        /// <summary>
        /// Same pattern as IsTime: the whole line must be a date and a time.
        /// </summary>
        bool IsBp(string bp)
        {
            string bp_timeformat = @"^[0-9]{1,4}/[0-9]{1,2}/[0-9]{1,2} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}$";
            return System.Text.RegularExpressions.Regex.IsMatch(bp, bp_timeformat);
        }
        /// <summary>
        /// Stops at i &lt; msg.Count - 2 so that i + 2 stays in range. It returns the line after
        /// the second date-time, or -1 when the pattern never occurs.
        /// </summary>
        int FindStart(List<string> msg, int start)
        {
            for(int i = start; i < msg.Count - 2; i++)
            {
                var s = msg[i];
                if(IsTime(msg[i]) && msg[i+1].Trim() == "" && IsTime(msg[i + 2]))
                {
                    return i + 3;
                }
            }
            return -1;
        }
        bool IsTime(string time)
        {
            return System.Text.RegularExpressions.Regex.IsMatch(time, @"^[0-9]{1,4}/[0-9]{1,2}/[0-9]{1,2} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}$");
        }
        int GetSellerName(List<string> lines, out string sellerName)
        {
            sellerName = null;
            for (int i = 0; i < lines.Count; i++)
            {
                if (lines[i].Trim() != "")
                {
                    sellerName = lines[i].Trim();
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Every line is kept, blank ones included, because FindStart and FindEnd rely on blank
        /// lines as markers.
        /// </summary>
        List<string> LoadLines(string filename)
        {
            List<string> result = new List<string>();
            using (var sr = new StreamReader(filename, ErenLib.Util.EncodingGb2312))
            {
                while (!sr.EndOfStream)
                {
                    result.Add(sr.ReadLine());
                }
            }
            return result;
        }
        /// <summary>
        /// Stream-based reader over the same layout. ParseFile calls ReadParagraphLines instead.
        /// </summary>
        private List<List<string>> _ReadParagraphLines(string filename, out string sellerName)
        {
            sellerName = null;
            List<List<string>> result = new List<List<string>>();
            using (var sr = new StreamReader(filename, ErenLib.Util.EncodingGb2312))
            {
                //卖家昵称
                do
                {
                    // ReadLine is called before the EndOfStream check, so at least one line is
                    // read.
                    sellerName = sr.ReadLine().Trim();
                } while (string.IsNullOrEmpty(sellerName) && !sr.EndOfStream);
                
                sr.ReadLine(); //卖家购物
                var bpLine = sr.ReadLine();
                while (bpLine != "" && !sr.EndOfStream) //用户昵称
                {
                    //这里用来略过 从历史记录跳转到详情的情况
                    sr.ReadLine();
                }
                sr.ReadLine(); //空
                sr.ReadLine(); //时间

                List<string> lines = new List<string>();
                while (!sr.EndOfStream)
                {
                    var l = sr.ReadLine();
                    if (IsSectionStart(l, sr)) break;
                    // ReadToBp consumes a line and, through ref, appends it to l. When that line
                    // is not a date-time, the branches below still examine it as l.
                    if (l == "" && ReadToBp(sr, ref l))
                    {
                        if(lines.Count > 0) result.Add(lines);
                        lines = new List<string>();
                    }
                    else if (IsStatement(l))
                    {
                        lines.Add(l);
                    }
                    else if (lines.Count > 0)
                    {
                        // Continuation lines are joined with a newline here, where
                        // CombineStatement uses a space.
                        lines[lines.Count - 1] += Environment.NewLine + l;
                    }
                    else
                    {
                        string flag = @"^[0-9]{1,4}/[0-9]{1,2}/[0-9]{1,2} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}$";
                        if (!System.Text.RegularExpressions.Regex.IsMatch(l, flag))
                        {
                            ErenLib.Log.Info("以下内容被略过：" + l);
                        }
                    }
                }
                if(lines.Count > 0) result.Add(lines);
            }
            return result;
        }

        /// <summary>
        /// Reads exactly one line, appends it to l, and reports whether that line alone is a bare
        /// date-time.
        /// </summary>
        bool ReadToBp(StreamReader sr, ref string l)
        {
            string bpformat_pattern = @"^[0-9]{1,4}/[0-9]{1,2}/[0-9]{1,2} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}$";
            var t = sr.ReadLine();
            l = l + t;
            return System.Text.RegularExpressions.Regex.IsMatch(t, bpformat_pattern);
        }

        /// <summary>
        /// When l starts with a date and hour, two more lines are consumed before returning true.
        /// Otherwise nothing is read.
        /// </summary>
        bool IsSectionStart(string l, StreamReader sr)
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(l, @"^[0-9]{1,4}/[0-9]{1,2}/[0-9]{1,2} [0-9]{1,2}"))
                return false;
            try
            {
                string s = sr.ReadLine();
                s = sr.ReadLine(); //购物：
                return System.Text.RegularExpressions.Regex.IsMatch(l, @"^[0-9]{1,4}/[0-9]{1,2}/[0-9]{1,2} [0-9]{1,2}");
            }catch(Exception ex)
            {
                ErenLib.Log.Exception(ex);
            }
            return false;
        }

        /// <summary>
        /// flag2 is a "H:m:s speaker content" line, the statement form ParseStatement reads. flag3
        /// covers a "name date time" line with a name of up to 256 characters.
        /// </summary>
        bool IsStatement(string text)
        {
            // flag1 is the bare date-time line also matched by IsBp, so such lines start a new
            // entry in CombineStatement.
            string flag1 = @"^[0-9]{1,4}/[0-9]{1,2}/[0-9]{1,2} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}$";
            string flag2 = @"^[0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2} ";
            string flag3 = @"^.{1,256} [0-9]{1,4}/[0-9]{1,2}/[0-9]{1,2} [0-9]{1,2}:[0-9]{1,2}:[0-9]{1,2}$";
            return System.Text.RegularExpressions.Regex.IsMatch(text, flag1) || System.Text.RegularExpressions.Regex.IsMatch(text, flag2) || System.Text.RegularExpressions.Regex.IsMatch(text, flag3);
        }

        /// <summary>
        /// Throws when IsChatRecordFile rejects the file, with the file name in the message.
        /// </summary>
        private void Check(string filename)
        {
            if (!IsChatRecordFile(filename))
            {
                string exp = $"{filename}不是有效的聊天记录文件";
                throw new Exception(exp);
            }
        }
        public void Test()
        {
        }
    }
}
