/*
 * Reads a GB2312 chat-record export and splits it into per-buyer dialogs. The first non-blank line
 * gives the seller name. After it, a statement line, the marker line and another statement line
 * form a block that is skipped, and each later paragraph starts with a dash-framed buyer header.
 * ReadParagraphLines cuts the lines into paragraphs, and CombineStatement joins wrapped lines onto
 * their statement. ParseStatement then splits each talker(yyyy-MM-dd HH:mm:ss):text line into a
 * Statement, and Dialog.Create groups these with the seller name.
 */
using ErenLib;
using ErenLib.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using EaseTalk.Common;
using Newtonsoft.Json;
using EaseTalk.Properties;

namespace EaseTalk.HistoryChatRecord.FileParser
{
    class HistoryChatRecordFileParserV5_10_05 : HistoryChatRecordFileParser
    {
        //---------------------------------//
        public override List<Dialog> ParseFile(string filename)
        {
            string sellerName;
            var paragraphs = ReadParagraphLines(filename, out sellerName);
            return Parse(paragraphs, sellerName);
        }
        //---------------------------------//
        public override bool IsChatRecordFile(string filename) 
        {
            using (var sr = new StreamReader(filename, Util.EncodingGb2312))
            {
                try
                {
                    string line = null;
                    while (!sr.EndOfStream) //跳过开头的空行
                    {
                        line = sr.ReadLine();
                        if (line.Trim() != "") break;
                    }

                    // The first non-blank line holds the seller name, so this second loop moves on
                    // to the next non-blank line, which must be the first statement line.
                    while (!sr.EndOfStream)
                    {
                        line = sr.ReadLine();
                        if (line.Trim() != "") break;
                    }

                    string pattern = _statementLinePattern;
                    if (!Regex.IsMatch(line, pattern)) return false;
                    // The line after the first statement is skipped as the marker line, so the
                    // check lands two lines below it. This is the same statement, marker,
                    // statement shape that FindNextNonEmptyLine looks for.
                    line = sr.ReadLine();
                    line = sr.ReadLine();
                    if (!Regex.IsMatch(line, pattern))
                        return false;

                    sr.Close();
                    return true;
                }
                catch (Exception e)
                {
                    //非备份文件会导致异常
                    Log.Exception(e);
                    return false;
                }
            }
        }
        //---------------------------------//
        const string _talkerPattern = @"^.+?(?=\(\d{4}(-\d\d){2}\s(\d\d\:){2}\d\d\)\:)";
        const string _timePattern = @"(?<=^.+?\()\d{4}(-\d\d){2}\s(\d\d\:){2}\d\d(?=\)\:)";
        const string _contentPattern = @"(?<=^.+?\(\d{4}(-\d\d){2}\s(\d\d\:){2}\d\d\)\:).*";
        /// <summary>
        /// A buyer header is a line made of a name with a run of dashes at each end; the fetch
        /// pattern keeps the text between the runs, and FetchBuyerName trims it.
        /// </summary>
        const string _buyerNamePatter = @"^----------------------------.+----------------------------$";
        const string _buyerNameFetchPattern = @"(?<=^----------------------------).+(?=----------------------------$)";
        /// <summary>
        /// This pattern only checks that a talker(timestamp): prefix exists. IsChatRecordFile,
        /// NextParagraph and FindNextNonEmptyLine use it to recognise statement lines.
        /// </summary>
        const string _statementLinePattern = @"^.+\(\d\d\d\d(-\d\d){2}\s(\d\d\:){2}\d\d\)\:";
        //---------------------------------//
        private List<Dialog> Parse(List<List<string>> paragraphs, string sellerName)
        {
            List<Dialog> dialogs = new List<Dialog>();
            foreach (var ps in paragraphs)
            {
                var dialog = ParseParagraph(ps, sellerName);
                if (null != dialog) dialogs.Add(dialog);
            }

            return dialogs;
        }
        //---------------------------------//
        private Dialog ParseParagraph(List<string> ps, string sellerName)
        {
            List<Statement> statements = new List<Statement>();
            foreach (var p in ps) 
            {
                // A line that fails to parse yields null and is still added here, so the list
                // given to Dialog.Create can contain null entries.
                Statement statement = ParseStatement(p, sellerName);
                statements.Add(statement);
            }
            return Dialog.Create(statements, sellerName);
        }
        //---------------------------------//
        private Statement ParseStatement(string text, string sellername)
        {
            Statement statement = null;
            try
            {
                Match match = Regex.Match(text, _talkerPattern);
                // Lines without a talker(timestamp): prefix give a null statement. The time and
                // content patterns are tried only after the talker match proves the prefix exists.
                if (match.Success) 
                {
                    string talker = match.ToString();

                    match = Regex.Match(text, _timePattern);
                    Util.Assert(match.Success);
                    DateTime time = Convert.ToDateTime(match.ToString());

                    match = Regex.Match(text, _contentPattern);
                    Util.Assert(match.Success);
                    string content = match.ToString();
                    statement = Statement.Create(talker, content, time, GetRole(talker, sellername));
                }
            }
            catch 
            {
                // Any exception from the asserts or the date conversion lands here; the line text
                // is logged and null is returned.
                Log.Error("语句解析错误: " + text);
            }
            return statement;
        }
        //---------------------------------//
        private List<List<string>> ReadParagraphLines(string filename, out string sellerName)
        {
            sellerName = null;
            List<List<string>> paragraphs = new List<List<string>>();
            List<string> lines = ReadLines(filename);
            int idx = GetSellerName(lines, out sellerName);
            // This skips the statement, marker, statement block and any blank lines after it. It
            // returns -1 when no such block exists, and the loop below then never runs.
            idx = FindNextNonEmptyLine(lines, idx + 1); //第一段
            string line;
            while(idx >= 0 && idx < lines.Count)
            {
                line = FetchBuyerName(lines[idx]);
                // Each paragraph must open with a buyer header. When the previous paragraph ended
                // at a statement, marker, statement block instead, no name is found here and
                // reading stops. The name is only checked, never kept.
                if (line.xIsNullOrEmptyOrSpace()) break;

                // The header line is left out, so the paragraph runs from the line after it up to
                // the next boundary.
                ++idx;
                int nextidx = NextParagraph(lines, idx);
                var paragraph = lines.xCopy(idx, nextidx - idx);
                paragraphs.Add(CombineStatement(paragraph));
                idx = nextidx;
            }

            return paragraphs;
        }
        //---------------------------------//
        private List<string> CombineStatement(List<string> slist)
        {
            List<string> tmp = new List<string>();
            foreach (var s in slist) 
            {
                // For the lines "a(ts):x", "more" and "b(ts):y" the result is "a(ts):x more" and
                // "b(ts):y". A blank line is joined the same way and adds only a space.
                if (IsLineStart(s)) 
                {
                    tmp.Add(s);
                }
                else if (tmp.Count > 0) 
                {
                    tmp[tmp.Count - 1] += " " + s;
                }
                else 
                {
                    // A continuation line before any statement has nothing to join to, so it is
                    // asserted against, logged and dropped.
                    Util.Assert(false);
                    Log.Error("不应该出现这种数据: " + s);
                }
            }
            return tmp;
        }
        //---------------------------------//
        private int NextParagraph(List<string> lines, int startidx)
        {
            for(int i = startidx; i < lines.Count; ++i)
            {
                // A paragraph ends at a buyer header, or at a statement line with the marker line
                // below it and another statement line two below it. If neither is found, the last
                // paragraph runs to the end of the file.
                if (IsNameLine(lines[i]) || (IsStatementLine(lines[i])
                    && i<lines.Count-2 && lines[i+1].Trim() == "党考实体店" && IsStatementLine(lines[i+2])))
                {
                    return i;
                }
            }
            return lines.Count;
        }
        //---------------------------------//
        private bool IsNameLine(string s)
        {
            return Regex.IsMatch(s, _buyerNamePatter);
        }
        //---------------------------------//
        private string FetchBuyerName(string line)
        {
            string name = null;
            Match match = Regex.Match(line, _buyerNameFetchPattern);
            if (match.Success) name = match.ToString().Trim();
            return name;
        }
        //---------------------------------//
        private int FindNextNonEmptyLine(List<string> lines, int start)
        {
            // The loop stops two short of the end, so lines[i+1] and lines[i+2] are always in
            // range.
            for (int i = start; i < lines.Count - 2; ++i) 
            {
                if (IsStatementLine(lines[i]) 
                    && lines[i+1].Trim() == "党考实体店"
                    && IsStatementLine(lines[i + 2]))
                {
                    // After this step i points past the three-line block. The returned index can
                    // equal lines.Count when only blank lines follow.
                    i += 3;
                    while (i < lines.Count && lines[i].Trim() == "") ++i; // 跳过空白行
                    return i;
                }
            }
            return -1;
        }
        //---------------------------------//
        private bool IsStatementLine(string line)
        {
            return Regex.IsMatch(line, _statementLinePattern);
        }
        //---------------------------------//
        private int GetSellerName(List<string> lines, out string sellerName)
        {
            sellerName = null;
            for (int i = 0; i < lines.Count; ++i)
            {
                // When every line is blank, the name stays null and -1 is returned.
                if (lines[i].Trim() != "")
                {
                    sellerName = lines[i].Trim();
                    return i;
                }
            }
            return -1;
        }
        //---------------------------------//
        private List<string> ReadLines(string filename)
        {
            List<string> lines = new List<string>();
            using (var sr = new StreamReader(filename, Util.EncodingGb2312)) 
            {
                while (!sr.EndOfStream) 
                {
                    lines.Add(sr.ReadLine());
                }
            }
            return lines;
        }
        //---------------------------------//
        private bool IsLineStart(string s)
        {
            // Only a talker(time): line starts an entry; an indented line continues the
            // statement before it.
            return Regex.IsMatch(s, "^(.+\\(\\d{4}-\\d{2}-\\d{2}\\s\\d{2}\\:\\d{2}\\:\\d{2}\\)\\:)");
        }
        //---------------------------------//

    }
}
