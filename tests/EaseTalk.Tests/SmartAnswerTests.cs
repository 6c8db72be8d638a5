using System;
using System.Collections.Generic;
using System.Linq;
using EaseTalk.HistoryChatRecord;
using EaseTalk.Robot.Rule.Importer;
using EaseTalk.Robot.Rule.Importer.Legacy;
using EaseTalk.RobotV2;
using EaseTalk.Robot.Rule.Finder;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The V2 smart answers: what the sellers answered in the imported chats answers a buyer who
    /// asks something similar. Every test works under its own new shop.
    /// </summary>
    public class SmartAnswerTests
    {
        private static string ImportChat(params string[] questionsAndAnswers)
        {
            var seller = "smart" + Guid.NewGuid().ToString("N").Substring(0, 8) + ":ann";
            var time = new DateTime(2024, 3, 1, 10, 0, 0);
            var statements = new List<Statement>();
            for (int i = 0; i < questionsAndAnswers.Length; i++)
            {
                var isQuestion = i % 2 == 0;
                statements.Add(Statement.Create(isQuestion ? "buyer1" : seller, questionsAndAnswers[i], time.AddMinutes(i),
                    isQuestion ? Statement.Role.Buyer : Statement.Role.Seller));
            }
            ChatRecordManager.ImportDialogs(new List<Dialog> { Dialog.Create(statements, seller) }, out int removed);
            return seller;
        }

        private static async System.Threading.Tasks.Task<List<string>> Ask(string seller, string question)
        {
            var stm = Statement.Create("buyer2", question, DateTime.Now, Statement.Role.Buyer);
            var answers = await AnswerFinderV2.GetAnswersOfSellerAsync(new List<Statement> { stm }, seller, 5, null, null);
            return answers.Smarts.Select(x => x.AnswerWithImg.Answer).ToList();
        }

        [Fact]
        public async System.Threading.Tasks.Task ASimilarQuestionGetsTheSellersAnswerFromTheChatAndAnUnrelatedOneNone()
        {
            var seller = ImportChat("什么时候发货", "今天下午就发货", "可以包邮吗", "满99包邮", "有优惠券吗", "店铺首页可以领券");

            Assert.Equal("今天下午就发货", (await Ask(seller, "请问什么时候能发货")).First());
            Assert.Equal("满99包邮", (await Ask(seller, "包邮吗")).First());
            Assert.Empty(await Ask(seller, "这件衣服是纯棉的"));
        }

        [Fact]
        public void OldVersionRulesImportAsV2RulesThatAnswerTheirQuestions()
        {
            var keys = new List<List<List<string>>> { new List<List<string>> { new List<string> { "退货", "退款" }, new List<string> { "运费" } } };
            var lines = "K\t" + StrFormater.List2st3_2base64str(keys) + "\t" + StrFormater.List2str_1_2base64str(new List<string> { "退货运费由买家承担" }) + "\n"
                + "F\t" + StrFormater.List2str_1_2base64str(new List<string> { "发什么快递（默认）" }) + "\t" + StrFormater.List2str_1_2base64str(new List<string> { "默认中通" }) + "\n";
            var zip = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllBytes(zip, ErenLib.Misc.Zip.ZipStringToByteArray(lines, null, true, 6));

            var keyRules = LegacyRuleReader.Read(zip, out List<FullMatchRule> fullRules);
            var key = KeyMatchRuleImporterV2.Import(keyRules, "legacy-test").Single();
            var full = FullMatchRuleImporterV2.Import(fullRules, "legacy-test").Single();

            Assert.Equal("RULE_退货运费由买家承担", key.Intention);
            Assert.Equal(1, key.GetQuestionMatchScore("退款要运费吗"));
            Assert.Equal(0.5, key.GetQuestionMatchScore("退款吗"));
            Assert.Equal("RULE_发什么快递(默认)", full.Intention);
            Assert.Equal(1, full.GetQuestionMatchScore(EaseTalkClientServerShare.Entity.RobotRuleEntityV2.NormalizeQuestionString("发什么快递（默认）")));
        }
    }
}
