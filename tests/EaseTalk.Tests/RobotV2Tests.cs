using System;
using System.Collections.Generic;
using System.Linq;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.RobotV2;
using EaseTalkClientServerShare.Entity;
using Newtonsoft.Json;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The V2 keyword rules: their one-time conversion to V3 over the local store, and how the
    /// editor's test matches a question. Every test works under its own new shop. (The tree
    /// controller overrides methods that take WPF windows: Mono cannot load it.)
    /// </summary>
    public class RobotV2Tests
    {
        private static string NewSeller(string tag) => "robotv2-" + tag + "-" + Guid.NewGuid().ToString("N");

        private static RobotRuleEntityV2 AddV2Rule(string dbAccount, string intention, string[][] patterns, string[] answers)
        {
            var r = EntityHelper.Create<RobotRuleEntityV2>(dbAccount);
            r.Intention = intention;
            r.PatternsJson = JsonConvert.SerializeObject(patterns.Select(p => p.Select(k => new RuleKeyword { Keyword = k }).ToArray()).ToList());
            r.AnswersJson = JsonConvert.SerializeObject(answers);
            DbHelper.SaveRecords(r);
            return r;
        }

        private static RobotRuleEntityV2 Reload(RobotRuleEntityV2 r) => RobotRuleEntityV2Ex.LoadEntity(r.DbAccount).Single(x => x.EntityId == r.EntityId);

        private static void ConvertOnDownload(string seller) => V2V3RuleConvert.ConvertAllV2RuleToV3IfNeed(new[] { new DownloadShopInfo { MainNick = seller }, new DownloadShopInfo { MainNick = seller } });

        [Fact]
        public void DownloadConvertsEachV2RuleToV3Once()
        {
            var seller = NewSeller("convert");
            var acc = AccountHelper.GetDbAccountBySeller(seller);
            var rule = AddV2Rule(acc, "发货", new[] { new[] { "什么时候", "发货" }, new[] { "寄出" } }, new[] { "今天发", "明天到" });

            ConvertOnDownload(seller);

            var v3 = Reload(rule);
            var patterns = JsonConvert.DeserializeObject<QuestionPattern[]>(v3.PatternsJsonV3);
            Assert.Equal(new[] { "什么时候|发货", "寄出" }, patterns.Select(p => string.Join("|", p.Keywords.Select(k => k.Keyword))));
            Assert.Equal(new[] { "今天发", "明天到" }, JsonConvert.DeserializeObject<List<AnswerWithImage>>(v3.AnswersJsonV3).Select(a => a.Answer));
            Assert.True(Params.Robot.HadConvertV2RuleToV3(acc));

            // Once the account is marked converted, a rule added later stays V2.
            var later = AddV2Rule(acc, "退货", new[] { new[] { "退货" } }, new[] { "可以" });
            ConvertOnDownload(seller);
            Assert.Null(Reload(later).AnswersJsonV3);
        }

        [Fact]
        public void ConversionKeepsV3DataARuleAlreadyHas()
        {
            var seller = NewSeller("keep");
            var acc = AccountHelper.GetDbAccountBySeller(seller);
            var rule = EntityHelper.Create<RobotRuleEntityV2>(acc);
            rule.Intention = "尺码";
            rule.AnswersJson = JsonConvert.SerializeObject(new[] { "旧答案" });
            rule.SetAnswersV3(new List<AnswerWithImage> { new AnswerWithImage { Answer = "新答案", ImageName = "a.png" } });
            DbHelper.SaveRecords(rule);

            ConvertOnDownload(seller);

            var v3 = Reload(rule);
            Assert.Equal("a.png", JsonConvert.DeserializeObject<List<AnswerWithImage>>(v3.AnswersJsonV3).Single().ImageName);
            Assert.Null(v3.PatternsJsonV3);
        }
            [Fact]
        public void EditorTestMatchesAQuestionHoldingEveryKeywordOrASynonym()
        {
            var rule = EntityHelper.Create<RobotRuleEntityV2>(NewSeller("match"));
            rule.SetQuestions(new List<string> { "能退货吗" });
            rule.SetPatternsV3(new[] { new QuestionPattern { Keywords = new[] { new RuleKeyword { Keyword = "退货", SynonymCsv = "退款,退钱" }, new RuleKeyword { Keyword = "运费" } } } });

            Assert.StartsWith("关键词匹配：退货 运费", rule.MatchString(RobotRuleEntityV2.NormalizeQuestionString("退钱要运费吗")));
            Assert.Equal("关键词不匹配：退货 运费（缺少：运费）", rule.MatchString("退款吗"));
            Assert.StartsWith("问题完全匹配", rule.MatchString(RobotRuleEntityV2.NormalizeQuestionString("能退货吗")));
        }
    }
}
