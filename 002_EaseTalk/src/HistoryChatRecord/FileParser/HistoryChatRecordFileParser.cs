/*
 * Picks a chat-record parser for a file and turns the file into a list of Dialog objects. Parse
 * asks FindParser to probe the file with each concrete parser's IsChatRecordFile in a fixed order,
 * then hands the file to the first parser that accepts it. Subclasses supply ParseFile and
 * IsChatRecordFile and share GetRole to tag speakers. Test and TestWriteFile dump parsed dialogs
 * into a temporary text file for inspection.
 */
using ErenLib;
using ErenLib.Extensions;
using System.Collections.Generic;
using System.IO;
using EaseTalk.Common;
using System.Diagnostics;
using Newtonsoft.Json;
using EaseTalk.Properties;
using System.Windows.Threading;

namespace EaseTalk.HistoryChatRecord.FileParser
{
    abstract class HistoryChatRecordFileParser
    {
        //---------------------------------//
        public static void Test()
        {
            string filename = @"我的易客易聊\5.10.05\sampleuser.txt";

            var dialogs = Parse(filename);
            TestWriteFile(dialogs);
        }
        //---------------------------------//
        public static List<Dialog> Parse(string filename)
        {
            var parser = FindParser(filename);
            // When no parser recognised the file, the user gets an error box and callers receive
            // null rather than an empty list, so they must check for it.
            if (null == parser)
            {
                MsgBox.Error("可能不是有效的聊天记录文件 " + filename, vcs:"聊天记录解析错误");
                return null;
            }

            return parser.ParseFile(filename);
        }
        //---------------------------------//
        abstract public List<Dialog> ParseFile(string filename);
        abstract public bool IsChatRecordFile(string filename);
        //---------------------------------//
        static HistoryChatRecordFileParser FindParser(string filename)
        {
            HistoryChatRecordFileParser parser;
            // The order matters: V5_10_05 is probed before V5_0_0, so a file that both accept is
            // parsed as V5_10_05.
            parser = new HistoryChatRecordFileParserV5_10_05();
            if (parser.IsChatRecordFile(filename)) return parser;
            parser = new HistoryChatRecordFileParserV5_0_0();
            if (parser.IsChatRecordFile(filename)) return parser;
            return null;
        }
        //---------------------------------//
        public static void TestWriteFile(List<Dialog> dialogs)
        {
            // The dump is written as GB2312, and the path is then handed to Process.Start to open
            // it.
            string tmpfilename = PathEx.GetTmpFileName() + ".txt";
            using (StreamWriter sw = new StreamWriter(tmpfilename, false, Util.EncodingGb2312))
            {
                foreach (var dialog in dialogs) 
                {
                    WriteDialog(sw, dialog);
                }
            }
            Process.Start(tmpfilename);
        }
        //---------------------------------//
        static void WriteDialog(StreamWriter sw, Dialog dialog)
        {
            sw.WriteLine();
            sw.WriteLine($"-----------------------------{dialog.SellerName} -> {dialog.BuyerName}-----------------------------");
            foreach (var qaPair in dialog.QuestionAnswerPairs)
            {
                // Each question/answer pair is framed by a Q rule before its question statements
                // and an A rule before its answers.
                sw.WriteLine("┌---------------------------Q------------------------------");
                foreach (var s in qaPair.QuestionStaments)
                {
                    WriteStatement(sw, s);
                }
                sw.WriteLine("└---------------------------A------------------------------");
                foreach (var s in qaPair.AnswerStaments)
                {
                    WriteStatement(sw, s);
                }
            }
        }
        //---------------------------------//
        static void WriteStatement(StreamWriter sw, Statement statement)
        {
            sw.WriteLine($"{statement.Time.ToString("HH:mm:ss")} {statement.Speaker}: {statement.Message}");
        }
        //---------------------------------//
        protected Statement.Role GetRole(string talker, string sellername)
        {
            // Anyone who is not the seller counts as buyer. A talker matches the seller either
            // exactly or after both names go through NormalizeNick.
            Statement.Role role = Statement.Role.Buyer;
            if (talker == sellername || talker.NormalizeNick() == sellername.NormalizeNick())
            {
                role = Statement.Role.Seller;
            }

            return role;
        }
        //---------------------------------//
    }
}
