using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.TreeviewHelper;
using EaseTalk.HistoryChatRecord;
using EaseTalk.Robot.Rule.Finder;
using EaseTalk.Robot.Rule.Importer;
using EaseTalk.Robot.Rule.QaCiteTableV2;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Rule;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The robot's answers kept for a shop: what its chats taught it, as QaSyner stores them for the
    /// server, and the standard questions and answers shipped beside the program. Every test works
    /// under its own new shop.
    /// </summary>
    public class RobotAnswerTests
    {
        private static string NewSeller(string tag) => tag + Guid.NewGuid().ToString("N").Substring(0, 8) + ":ann";

        [Fact]
        public void AnAnswerLearnedTwiceIsStoredForUploadWithItsCountAndMergesWithTheServersAnswer()
        {
            var seller = NewSeller("learn");
            var acc = AccountHelper.GetDbAccount(seller);
            // What the server already holds for the shop: one answer to the postage question.
            var held = new QasV2
            {
                Questions = new[] { "可以包邮吗" },
                Answers = new[] { new AnswerV2 { Answer = new[] { "不包邮哦" }, ContextGoodsNumIid = new long[0], Speaker = seller, SpeakTime = new DateTime(2024, 2, 1), UseCount = 1 } }
            };
            DbHelper.SaveOneRecord(QasV2EntityHelper.Convert2Entity(held, acc));
            // Two buyers ask the same two questions and get the same answers.
            var dialogs = new[] { "buyer1", "buyer2" }.Select((buyer, n) =>
            {
                var t = new DateTime(2024, 3, 1 + n, 10, 0, 0);
                return Dialog.Create(new List<Statement>
                {
                    Statement.Create(buyer, "什么时候发货", t, Statement.Role.Buyer),
                    Statement.Create(seller, "今天下午发货", t.AddMinutes(1), Statement.Role.Seller),
                    Statement.Create(buyer, "可以包邮吗", t.AddMinutes(2), Statement.Role.Buyer),
                    Statement.Create(seller, "满99包邮", t.AddMinutes(3), Statement.Role.Seller),
                }, seller);
            }).ToList();
            ChatRecordManager.ImportDialogs(dialogs, out int removed);

            typeof(CiteTableManagerV2).Assembly.GetType("EaseTalk.Robot.Rule.QaCiteTableV2.QaSyner")
                .GetMethod("UpdateDbAndSyn", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            var stored = QasV2EntityHelper.ReadFromDb(acc).ToDictionary(x => x.GetQuestionString(), x => x.Answers.Select(a => a.Answer.Single() + "×" + a.UseCount).ToList());
            Assert.Equal(new[] { "今天下午发货×2" }, stored["什么时候发货"]);
            Assert.Equal(new[] { "不包邮哦×1", "满99包邮×2" }, stored["可以包邮吗"]);
        }

        [Fact]
        public async System.Threading.Tasks.Task TheShippedSampleFileImportsRulesThatAnswerTheirQuestions()
        {
            var seller = NewSeller("sample");
            var acc = AccountHelper.GetDbAccount(seller);
            // The root of the shop's rule tree, as the server hands it out.
            new TreeDbAccessor(typeof(RobotRuleCatalogEntityV2), typeof(RobotRuleEntityV2), acc).CreateRootCatalog("root-" + acc);
            Assert.Equal(8, RuleSampleImporter.Import(seller, acc));

            var stm = Statement.Create("buyer1", "什么时候发货", DateTime.Now, Statement.Role.Buyer);
            var answers = await AnswerFinderV2.GetAnswersOfSellerAsync(new List<Statement> { stm }, seller, 5, null, null);
            Assert.Equal("付款后48小时内发货，节假日顺延。", answers.FullMatchs.Single().Awi.Answer);

            // Over two messages a keyword rule matches one line fully and the whole question
            // smartly: the robot tab lists it once, among the smart answers.
            var two = await AnswerFinderV2.GetAnswersOfSellerAsync(new[] { "你好", "退货运费谁出" }
                .Select(x => Statement.Create("buyer1", x, DateTime.Now, Statement.Role.Buyer)).ToList(), seller, 5, null, null);
            Assert.Equal("非质量问题的退货运费由买家承担，质量问题我们承担。", two.FullMatchs.Single().Awi.Answer);
            Assert.Contains(two.Smarts, x => x.AnswerWithImg.Answer == two.FullMatchs.Single().Awi.Answer);
            Assert.Empty(two.FullMatchsNotInSmarts);

            // Two lines that each fully match one rule: its answer is listed once.
            var same = await AnswerFinderV2.GetAnswersOfSellerAsync(new[] { "什么时候发货", "几天能发货" }
                .Select(x => Statement.Create("buyer1", x, DateTime.Now, Statement.Role.Buyer)).ToList(), seller, 5, null, null);
            Assert.Equal(2, same.FullMatchs.Count);
            Assert.Equal(1, same.FullMatchsNotInSmarts.Count() + same.Smarts.Count(x => x.AnswerWithImg.Answer == "付款后48小时内发货，节假日顺延。"));
        }
    }
}
