using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EaseTalk.FenraTro.ChatDeskNs.Component;
using EaseTalk.FenraTro.ChatDeskNs.Component.RecordParser;
using EaseTalk.HistoryChatRecord;
using EaseTalk.HistoryChatRecord.FileParser;
using EaseTalk.HistoryChatRecord.HistoryRecordViewer;
using ErenLib;
using Xunit;

namespace EaseTalk.Tests
{
    public class ChatRecordTests
    {
        static string WriteGb2312(string text)
        {
            var fn = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(fn, text.Replace("\n", "\r\n"), Util.EncodingGb2312);
            return fn;
        }

        static Dialog ImportAndReadBack(string file, string seller, string buyer)
        {
            ChatRecordManager.ClearAll();
            var dialogs = HistoryChatRecordFileParser.Parse(file);
            Assert.Equal(2, dialogs.Count);
            Assert.Equal(2, ChatRecordManager.ImportDialogs(dialogs, out int removed));
            return ChatRecordManager.GetDialogs(seller, buyer).Single();
        }

        const string Backup5_10_05 = "shop:ann\n\nshop:ann(2024-01-02 09:00:00):\n党考实体店\nshop:ann(2024-01-02 09:00:01):\n\n"
            + "----------------------------buyer1----------------------------\n"
            + "buyer1(2024-01-02 10:01:00):\n  有货吗\n\nshop:ann(2024-01-02 10:01:10):\n有的\n\n"
            + "----------------------------buyer2----------------------------\n"
            + "buyer2(2024-01-03 11:00:00):\n在吗\n\nshop:ann(2024-01-03 11:00:05):\n在的\n";

        [Fact]
        public void Backup5_10_05ImportsIntoTheStoreWithIndentedLinesJoined()
        {
            var d = ImportAndReadBack(WriteGb2312(Backup5_10_05), "shop:ann", "buyer1");
            Assert.Equal(new[] { "有货吗", "有的" }, d.Statements.Select(x => x.Message.Trim()));
            Assert.Equal(new DateTime(2024, 1, 2, 10, 1, 10), d.Statements[1].Time);
            Assert.Equal(Statement.Role.Seller, d.Statements[1].SpeakerRole);
            Assert.Single(d.QuestionAnswerPairs);
            // the store is written and read back from its file
            ChatRecordManager.Save();
            var file = new ErenLib.FileSerializer.SeriableObject<System.Collections.Concurrent.ConcurrentDictionary<string, System.Collections.Concurrent.ConcurrentDictionary<string, Dialog>>>(EaseTalk.Common.Constant.ChatRecordFile, null, false);
            Assert.Equal(2, file.Data["shop:ann"].Count);
            // messages written on their header lines stay in their buyer's dialog
            var oneLine = ImportAndReadBack(WriteGb2312(Backup5_10_05.Replace("):\n  有货吗\n", "):有货吗\n").Replace("):\n有的\n", "):有的\n")), "shop:ann", "buyer1");
            Assert.Equal(new[] { "有货吗", "有的" }, oneLine.Statements.Select(x => x.Message.Trim()));
        }

        [Fact]
        public void Backup5_0_0ImportsIntoTheStore()
        {
            var fn = WriteGb2312("shop:ann\n导出\n客户\n2024/1/2 0:00:00\n\n2024/1/3 0:00:00\n2024/1/2 10:00:00\n"
                + "10:00:01 buyer1 有货吗\n10:00:09 shop:ann 有的\n\n2024/1/2 11:00:00\n11:00:00 buyer2 在吗\n11:00:05 shop:ann 在的\n"
                // a later time, blank, time header ends the dialogs: its last line is no dialog
                + "2024/1/4 0:00:00\n\n2024/1/5 0:00:00\n12:00:00 buyer3 你好\n");
            var d = ImportAndReadBack(fn, "shop:ann", "buyer2");
            Assert.Equal(new[] { "buyer2", "shop:ann" }, d.Statements.Select(x => x.Speaker));
            Assert.Equal(new[] { "在吗", "在的" }, d.Statements.Select(x => x.Message));
            Assert.Equal(DateTime.Today.AddHours(11).AddSeconds(5), d.Statements[1].Time);
        }

        [Fact]
        public void StoreBrowsesBySellerAndBuyerAndIgnoresAReimport()
        {
            var fn = WriteGb2312(Backup5_10_05);
            ImportAndReadBack(fn, "shop:ann", "buyer1");
            Assert.Equal(2, ChatRecordManager.GetDialogs("shop:ann", null).Count);
            Assert.Equal("buyer2", ChatRecordManager.GetDialogs(null, "buyer2").Single().BuyerName);
            Assert.Null(ChatRecordManager.GetDialogs("shop:bob", null));
            Assert.Equal(0, ChatRecordManager.ImportDialogs(HistoryChatRecordFileParser.Parse(fn), out int removed));
            // clearing the store starts its pair count again
            ImportAndReadBack(fn, "shop:ann", "buyer1");
            Assert.Equal(2, ChatRecordManager.QACount);
            // the buyers' question lines are what the store hands to its searches
            var questions = new List<string>();
            ChatRecordManager.TraverseTalkStatements((line, stm, dialog) => questions.Add(line.Trim()));
            Assert.Equal(new[] { "在吗", "有货吗" }, questions.OrderBy(x => x));
        }

        [Fact]
        public void KeywordSearchConditionScopesTheStoreAndPicksTheRuleAccounts()
        {
            ImportAndReadBack(WriteGb2312(Backup5_10_05), "shop:ann", "buyer1");
            var cond = new KeySearchCondition("", "", null, null, true, false, "  有货 吗 ", KeySearchTypeEnum.Keyword, "shop:ann");
            Assert.Equal("有货 吗", cond.KeyString);
            Assert.Null(cond.DbAccount);
            // blank names search every seller and buyer; with only questions, the buyers' lines are searched
            var dialogs = ChatRecordManager.GetDialogs(cond.SellerName, cond.BuyerName);
            Assert.Equal(new[] { "在吗", "有货吗" }, dialogs.SelectMany(d => d.Statements.Where(x => x.Speaker == d.BuyerName))
                .SelectMany(x => x.MessageLines).Select(x => x.Trim()).OrderBy(x => x));
            // rule and pattern searches of one account look rules up in the seller's public or own store
            Assert.Equal("shop#pub", new KeySearchCondition(null, null, null, null, true, false, "k", KeySearchTypeEnum.RulePubAccount, "shop:ann").DbAccount);
            Assert.Equal("shop:ann", new KeySearchCondition(null, null, null, null, true, false, "k", KeySearchTypeEnum.PatternPrvAccount, "shop:ann").DbAccount);
        }

        [Fact]
        public void DateBrowseOpensTheDefaultEndsAndKeepsAChosenDay()
        {
            var d = ImportAndReadBack(WriteGb2312(Backup5_10_05), "shop:ann", "buyer2");
            var all = new LookSearchCondition("", "", new DateTime(2000, 1, 1), DateTime.Now);
            Assert.Null(all.BuyerName);
            Assert.Null(all.StartDate);
            Assert.Null(all.EndDate);
            var day = new LookSearchCondition("buyer2", "shop:ann", new DateTime(2024, 1, 3), new DateTime(2024, 1, 3));
            Assert.Equal(new DateTime(2024, 1, 3), day.StartDate);
            Assert.Equal(new DateTime(2024, 1, 3), day.EndDate);
            // the browse keeps the dialogs that reach into the chosen days
            Assert.Equal(new DateTime(2024, 1, 3, 11, 0, 0), d.StartTime);
            Assert.Equal(new DateTime(2024, 1, 3, 11, 0, 5), d.EndTime);
        }

        static void AssertBuyerThenSeller(Dialog d, string buyerText, string sellerText)
        {
            Assert.Equal(new[] { buyerText, sellerText }, d.Statements.Select(x => x.Message));
            Assert.Equal("Buyer,Seller", string.Join(",", d.Statements.Select(x => x.SpeakerRole)));
        }

        [Fact]
        public void DefaultHtmlLayoutReadsEachMessageItsOwnTimeAndText()
        {
            var d = new ChatRecordParserBase("shop:ann").Parse("<ul>"
                + "<li class='msg-container-wrapper' data-msg-id='msg_user_b1'><div class='msg-time'>[10:01:00]:</div><div class='msg-content'>有货吗</div></li>"
                + "<li class='msg-container-wrapper' data-msg-id='msg_kefu_s1'><div class='sender-time'>[10:01:10]:</div><div class='msg-content'>有的</div></li></ul>");
            AssertBuyerThenSeller(d, "有货吗", "有的");
            Assert.Equal(DateTime.Today.Add(new TimeSpan(10, 1, 10)), d.Statements[1].Time);
            // the speaker is the message id without its msg_user_ or msg_kefu_ prefix
            Assert.Equal(new[] { "b1", "s1" }, d.Statements.Select(x => x.Speaker));
        }

        [Fact]
        public void MsgItemHtmlLayoutReadsEachMessageItsOwnSenderAndText()
        {
            var d = new QnChatRecordParser("shop:ann").Parse(
                "<div class='msg-item other-msg'><span class='rvh-name'>buyer1(10:01:00)</span><span class='msg-time'></span><div class='msg-body'><div>有货吗</div></div></div>"
                + "<div class='msg-item other-msg other-msg-service'><span class='rvh-name'>shop:ann(10:01:10)</span><span class='msg-time'></span><div class='msg-body'><div>有的</div></div></div>");
            AssertBuyerThenSeller(d, "有货吗", "有的");
            Assert.Equal(new[] { "buyer1", "shop:ann" }, d.Statements.Select(x => x.Speaker));
        }

        [Fact]
        public void V5_08HtmlLayoutTellsNotMyselfFromMyself()
        {
            var d = new QnChatRecordParserV5_08_00N("shop:ann").Parse("<div id='msgHistory'>"
                + "<div class='message not-myself' data-msgid='m1'><div class='time-text'>2024-01-02 10:01:00</div><div class='msg-content'>有货吗</div></div>"
                + "<div class='message myself' data-msgid='m2'><div class='time-text'>10:01:10</div><div class='msg-content'>有的\\n好</div></div></div>");
            AssertBuyerThenSeller(d, "有货吗", "有的\n好");
            Assert.Equal(DateTime.Today.Add(new TimeSpan(10, 1, 10)), d.Statements[1].Time);
        }

        [Fact]
        public void V5_09HtmlLayoutReadsEmojiAdGoodsCardAndDropsRecalls()
        {
            var d = new QnChatRecordParserV5_09_00N("shop:ann").Parse("<div id='record-list'>"
                + "<div class='list record-template' data-nick='x' data-tick='0'><div class='cell'><span>模板</span></div></div>"
                + "<div class='list list-other' data-nick='buyer1' data-tick='1704160860000'><div class='cell'><span>有货吗</span><span data-fs='class=\"e1\"'></span></div></div>"
                + "<div class='list list-self' data-nick='shop:ann' data-tick='1704160870000'><div class='cell'><div class='ChatUIMessageContentDineAd'>"
                + "<div class='ChatUIMessageContentWrapper' para='gid=123'><span class='ChatUIMessageDineAdGoodsElementText'>红色T恤</span><span class='ChatUIMessageDineAdGoodsElementText'>￥59.00</span></div></div><span>有的</span></div></div>"
                + "<div class='list list-other' data-nick='buyer1' data-tick='1704160880000'><div class='cell'><div data-magictag='BRD_NEW_SWALLOWED_NEW'></div></div></div></div>");
            AssertBuyerThenSeller(d, "有货吗 [e1]", "有的");
            var goods = d.Statements[1].ContextGoodsList.Single();
            Assert.Equal("123", goods.Gid);
            Assert.Equal(59.0, goods.Price);
            Assert.Contains(123L, d.Statements[1].ContextNumiids);
            Assert.Equal(new DateTime(2024, 1, 2, 2, 1, 10, DateTimeKind.Utc).ToLocalTime(), d.Statements[1].Time);
        }

        [Fact]
        public void ClipboardTextSplitsAtHeadersAndCutsPictureAndLinkMarks()
        {
            var stms = ClipboardChatRecordParser.Parse("shop:ann 2024-01-02 10:01:00\n你好[图片]\n第二行\n"
                + "buyer1 2024-01-02 10:01:05\n看看这个[商品链接]\nshop:bob 2024-01-02 10:00:00\n", "买家甲", "shop");
            Assert.Equal(new[] { "你好" + Environment.NewLine + "第二行", "看看这个" + Environment.NewLine + "shop:bob 2024-01-02 10:00:00" }, stms.Select(x => x.Message));
            Assert.Equal(new[] { "shop:ann", "买家甲" }, stms.Select(x => x.Speaker));
            Assert.Equal(Statement.Role.Seller, stms[0].SpeakerRole);
        }
    }
}
