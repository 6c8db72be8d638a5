using System;
using System.Collections.Generic;
using System.Linq;
using EaseTalk.HistoryChatRecord;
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

        private static List<string> Ask(string seller, string question)
        {
            var stm = Statement.Create("buyer2", question, DateTime.Now, Statement.Role.Buyer);
            var answers = AnswerFinderV2.GetAnswersOfSellerAsync(new List<Statement> { stm }, seller, 5, null, null).Result;
            return answers.Smarts.Select(x => x.AnswerWithImg.Answer).ToList();
        }

        [Fact]
        public void ASimilarQuestionGetsTheSellersAnswerFromTheChatAndAnUnrelatedOneNone()
        {
            var seller = ImportChat("什么时候发货", "今天下午就发货", "可以包邮吗", "满99包邮", "有优惠券吗", "店铺首页可以领券");

            Assert.Equal("今天下午就发货", Ask(seller, "请问什么时候能发货").First());
            Assert.Equal("满99包邮", Ask(seller, "包邮吗").First());
            Assert.Empty(Ask(seller, "这件衣服是纯棉的"));
        }
    }
}
