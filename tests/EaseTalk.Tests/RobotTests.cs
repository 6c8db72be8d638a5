using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EaseTalk.AI.WordSplitterNs;
using EaseTalk.AI.WordSplitterNs.WordNs;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Common.TreeviewHelper;
using EaseTalk.Robot.Rule;
using EaseTalk.Robot.Rule.Finder;
using EaseTalk.Robot.Rule.Parser;
using EaseTalk.Robot.Synonym;
using EaseTalkClientServerShare.Entity;
using ErenLib.Wpf.Controls;
using Xunit;

namespace EaseTalk.Tests
{
    /// <summary>
    /// The V1 robot rules: pattern parser, text graph and matcher, rule finder, synonym expansion
    /// and the word splitter, over the local store. Every test works under its own new account.
    /// </summary>
    public class RobotTests
    {
        static RobotTests()
        {
            // Mono has no WPF. The parser's error type is nested in a WPF control, and the first
            // method that names it fails to compile once; after that the type loads.
            try { NameTheErrorType(); } catch (FileNotFoundException) { }
        }

        private static void NameTheErrorType() => GC.KeepAlive(new CtlRichTextBox.SyntaxErrorException("", "", 0, 0));

        private static string NewAccount(string tag) => "robot-" + tag + "-" + Guid.NewGuid().ToString("N");

        private static SynonymEntity AddSynonym(string acc, string meaning, string content)
        {
            var s = EntityHelper.Create<SynonymEntity>(acc);
            s.Meaning = meaning;
            s.Content = content;
            s.SynonymType = SynonymEntity.SynonymTypeEnum.NomalSynonym;
            DbHelper.SaveRecords(s);
            return s;
        }

        private static RobotRuleEntity AddRule(string acc, string meaning, string[] patterns, string[] exceptPatterns = null)
        {
            var r = EntityHelper.Create<RobotRuleEntity>(acc);
            r.Meaning = meaning;
            r.SetQuestionPatterns(patterns.ToList());
            r.SetQuestionExceptPatterns((exceptPatterns ?? new string[0]).ToList());
            r.SetAnswerPatterns(new List<string> { meaning });
            DbHelper.SaveRecords(r);
            return r;
        }

        private static List<PatternSymbolGraph.PatternMatchTextResult> Match(string pattern, string text, string acc)
        {
            return PatternSymbolGraph.Get(pattern, acc).GetMatchResult(SymbolGraph.GetAndCache(text, acc), text, pattern);
        }

        /// <summary>Start, length and text of the syntax error (the error type itself is kept out of signatures: xunit reads them, and Mono cannot load its WPF parent).</summary>
        private static (int Start, int Length, string ErrorText) ParseError(string pattern, string acc)
        {
            var e = Assert.Throws<CtlRichTextBox.SyntaxErrorException>(() => PatternSymbolGraph.Get(pattern, acc));
            return (e.Start, e.Length, e.ErrorText);
        }

        [Fact]
        public void PatternParsesIntoSymbolsOrFailsAtThePlaceOfTheError()
        {
            var acc = NewAccount("parse");
            AddSynonym(acc, "发货", "发货,寄出");

            var graph = PatternSymbolGraph.Get("{one:亲,你好}什么时候{发货}{*}", acc);
            var kinds = new List<string>();
            graph.TraverseDepthFirst(n => kinds.Add(n.Symbol?.GetType().Name ?? "-"));
            Assert.Contains("SynonymSymbol", kinds);
            Assert.Contains("AnyLengthSymbol", kinds);
            Assert.Contains("-", kinds);

            var unknown = ParseError("什么时候{到货}", acc);
            Assert.Equal(4, unknown.Start);
            Assert.Equal("{到货}", unknown.ErrorText);

            var open = ParseError("请问{发货", acc);
            Assert.Equal(2, open.Start);
            Assert.Equal(3, open.Length);

            Assert.Equal(1, ParseError("买{*:x}件", acc).Start);
            Assert.Equal("{*}", ParseError("在{one:吗,{*}}", acc).ErrorText);
        }

        [Fact]
        public void PatternsMatchSentencesAndScoreLiteralsAboveSynonymsAboveWildcards()
        {
            var acc = NewAccount("match");
            AddSynonym(acc, "发货", "发货,寄出,发出");

            Assert.Equal("什么时候[什么时候]+|发货[寄出]", Match("什么时候{发货}", "什么时候寄出", acc).Single().MatchDesc);
            Assert.NotEmpty(Match("买" + NumberSymbol.DisplayText + "件", "买12件", acc));
            Assert.NotEmpty(Match("我要{*:1}件", "我要3件", acc));
            Assert.Empty(Match("我要{*:1}件", "我要33件", acc));
            Assert.Empty(Match("我要{*:1}件", "我要件", acc));
            Assert.Empty(Match("什么时候{发货}", "什么时候退款", acc));

            double literal = Match("{*}发货{*}", "请问什么时候发货呢", acc)[0].Score;
            double synonym = Match("{*}{发货}{*}", "请问什么时候发出呢", acc)[0].Score;
            double longerWildcard = Match("{*}{发货}", "请问什么时候发出", acc)[0].Score;
            double shorterWildcard = Match("什么时候{发货}{*}", "什么时候发出呢", acc)[0].Score;
            Assert.True(literal > synonym);
            Assert.True(shorterWildcard > longerWildcard);
        }

        [Fact]
        public void FinderPicksTheRuleWhosePatternMatchesAndWhoseExceptPatternDoesNot()
        {
            var seller = NewAccount("find");
            var acc = AccountHelper.GetAccountFromWangwangId(seller);
            AddSynonym(acc, "发货", "发货,寄出");
            var delivery = AddRule(acc, "发货时间", new[] { "{*}{发货}{*}" }, new[] { "{*}不{发货}{*}" });
            var refund = AddRule(acc, "退款", new[] { "{*}退款{*}" });
            var noDelivery = AddRule(acc, "不发货", new[] { "{*}不{发货}{*}" });

            var asked = RobotRuleExactFinder.FindBestRules("什么时候寄出", seller, null, false);
            Assert.Equal(new[] { delivery.EntityId }, asked.Select(r => r.MatchInfo[0].Rule.EntityId));

            var complained = RobotRuleExactFinder.FindBestRules("为什么还不发货", seller, null, false);
            Assert.Equal(new[] { noDelivery.EntityId }, complained.Select(r => r.MatchInfo[0].Rule.EntityId));

            Assert.Empty(RobotRuleExactFinder.FindBestRules("你好", seller, null, false));
            Assert.Null(RobotRuleExactFinder.FindBestRules("", seller));
        }

        [Fact]
        public void EditedRuleIsPostedIntoItsCatalogAndMovesToAnother()
        {
            var acc = NewAccount("tree");
            var tree = new TreeDbAccessor(typeof(RobotRuleCatalogEntity), typeof(RobotRuleEntity), acc);
            var root = tree.CreateRootCatalog("root-" + acc);
            var catalogs = new[] { "售前", "售后" }.Select(name =>
            {
                var c = EntityHelper.Create<RobotRuleCatalogEntity>(acc);
                c.Name = name;
                tree.HandleNodeAppendAddRm(c, root.EntityId);
                return c.EntityId;
            }).ToArray();
            Func<string, string> meanings = id => string.Join(",", tree.ReadAllDescendantNodeFromDb(id).Select(n => ((RobotRuleEntity)n).Meaning));

            // The editor saves a new rule under the catalog before it is posted there.
            var first = AddRule(acc, "发货", new[] { "{*}发货{*}" });
            var second = AddRule(acc, "退款", new[] { "{*}退款{*}" });
            foreach (var rule in new[] { first, second })
            {
                rule.ParentId = catalogs[0];
                DbHelper.SaveRecords(rule);
                rule.UpdatePostToKingdeeOnly(catalogs[0]);
            }
            Assert.Equal("发货,退款", meanings(catalogs[0]));
            var stored = DbHelper.FindFirstById<RobotRuleEntity>(first.EntityId, acc);
            Assert.Equal((null, second.EntityId), (stored.PrevId, stored.NextId));

            var moved = stored;
            moved.ParentId = catalogs[1];
            moved.MoveUnder(catalogs[0]);
            moved.UpdatePostToKingdeeOnly(moved.ParentId);
            Assert.Equal("退款", meanings(catalogs[0]));
            Assert.Equal("发货", meanings(catalogs[1]));
            Assert.Null(DbHelper.FindFirstById<RobotRuleEntity>(second.EntityId, acc).PrevId);
        }

        [Fact]
        public void SynonymContentExpandsNestedSynonymsAndKeepsExceptWordsOut()
        {
            var acc = NewAccount("syn");
            var delivery = AddSynonym(acc, "发货", "发货,寄出");
            var hurry = AddSynonym(acc, "催发货", "快点{发货},{one:尽快,马上}{发货},!快点寄出去");

            var expected = new[] { "快点发货", "快点寄出", "尽快发货", "尽快寄出", "马上发货", "马上寄出", "发货", "寄出" };
            Assert.Equal(expected.OrderBy(x => x, StringComparer.Ordinal), hurry.GetWords().OrderBy(x => x, StringComparer.Ordinal));
            Assert.Equal(new[] { "快点寄出去" }, hurry.GetExceptWords());

            var semantic = hurry.GetSemantic();
            Assert.Contains(semantic, SymbolGraph.GetAndCache("能快点寄出吗", acc).Semantics);
            Assert.DoesNotContain(semantic, SymbolGraph.GetAndCache("能快点寄出去吗", acc).Semantics);
            // The synonym found by one of its words still holds its own words only.
            var found = SynonymEntityEx.GetMatchedSynonyms("快点寄出", "快点寄出", 0, 4, acc).Single();
            Assert.Equal(expected.OrderBy(x => x, StringComparer.Ordinal), found.GetWords().OrderBy(x => x, StringComparer.Ordinal));

            Assert.Equal(new[] { "好的!" }, AddSynonym(acc, "好的", "好的\\!").GetWords());

            // A text graph cached before a synonym is edited is built again with the new words.
            Assert.DoesNotContain(delivery.GetSemantic(), SymbolGraph.GetAndCache("什么时候发出", acc).Semantics);
            var edited = DbHelper.FindFirstById<SynonymEntity>(delivery.EntityId, acc);
            edited.Content = "发货,寄出,发出";
            DbHelper.SaveRecords(edited);
            Assert.Contains(delivery.GetSemantic(), SymbolGraph.GetAndCache("什么时候发出", acc).Semantics);
        }

        [Fact]
        public void SplitterLearnsAWordSeenInSeveralSentences()
        {
            var word = "秒杀";
            Assert.False(ChineseWordSplitter.IsDictWord(word));
            foreach (var s in new[] { "请问秒杀什么时候", "这个秒杀包邮吗", "你好秒杀", "秒杀活动" })
            {
                WordSpliter.SplitForUnexhaustedMode_zh(s, false, true);
                Thread.Sleep(500);
            }
            for (int i = 0; i < 300 && !ChineseWordSplitter.IsDictWord(word); i++) Thread.Sleep(100);

            var words = WordSpliter.SplitForUnexhaustedMode_zh("秒杀买3.5斤abc", false, true);
            Assert.Equal(new[] { "秒杀", "买", "3.5", "斤", "abc" }, words.Select(w => w.MatchText));
            Assert.IsType<NumberWord>(words[2].Word);
            Assert.IsAssignableFrom<IAtomicTextWord>(words[4].Word);
        }
    }
}
