/*
 * Finds the knowledge-base rules that match a customer question by parsing it into a symbol graph
 * and matching it against rule question patterns. Public entry points take a seller and resolve it
 * to a database account. GraphRuleFinder collects candidate patterns, matches each one and maps
 * matched patterns to rules. It drops rules whose context does not fit or whose except-patterns
 * also match. The flat per-pattern results are then sorted by score and use count, grouped per
 * rule into RuleMatchResult, and sorted again. Results are memoised in a static cache keyed on
 * question, seller and context.
 */
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Robot.Rule;
using EaseTalk.Robot.Rule.Testor;
using EaseTalkClientServerShare;
using EaseTalkClientServerShare.Entity;
using ErenLib;
using ErenLib.Collection;
using ErenLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ErenLib.Extensions;
using EaseTalkClientServerShare.Entity;
using ErenLib;
using EaseTalk.Robot.Rule.Parser;
using System.Threading.Tasks;
using EaseTalk.Robot.Rule.PatternCiteTable;

namespace EaseTalk.Robot.Rule.Finder
{
    partial class RobotRuleExactFinder
    {
        /// <summary>
        /// Cache key for FindBestRules. Two keys are equal when question, seller and context all
        /// compare equal with ==, and the hash is the sum of the three parts' hashes.
        /// </summary>
        class CacheKey : IEquatable<CacheKey>
        {

            string _question;
            string _seller;
            ChatContext _context;
            int _hashCode;


            [MethodImpl(MethodImplOptions.NoInlining)]
            public CacheKey(string a, string b, ChatContext c)
            {
                _question = a;
                _seller = b;
                _context = c;
                _hashCode = a == null ? 0 : a.GetHashCode();
                _hashCode += c == null ? 0 : c.GetHashCode();
                // Seller is hashed without a null check. FindBestRules only builds a key after
                // checking that the seller is not null or empty.
                _hashCode += b.GetHashCode();

            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override int GetHashCode()
            {
                return _hashCode;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public bool Equals(CacheKey a)
            {
                return a != null && _question == a._question && _seller == a._seller && _context == a._context;
            }
        }



        /// <summary>
        /// Shared across all callers and threads, because it is static.
        /// </summary>
        private static ErenLib.Collection.Cache<CacheKey, List<RuleMatchResult>> _cache = new Cache<CacheKey, List<RuleMatchResult>>(100, 2000);


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Test()
        {
            string question = "系统显示账号认证失败";
            string seller = "1997465412";
            var a = FindBestRules(question, seller, null, false);
            Util.WriteTrace(a.Count);

        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void _UnitTest()
        {
            _cache.Clear();
        }


        private static class GraphRuleFinder
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public static List<PatternMatchSingleResult> FindRule(string question, string dbAccount, ChatContext context, RobotRuleEntity limitRule = null)
            {
                var res = new List<PatternMatchSingleResult>();



                if (question.xIsNullOrEmpty())
                    return res;

                // The question is normalised before parsing. Both the graph and the pattern
                // matching then see the same text.
                question = UniformedString.Convert(question).Text;

                try
                {
                    var qGraph = TextParser.ParseSentenceToGraph(question, dbAccount, false);
                    HashSet<string> patterns = null;
                    // Without a limiting rule, the candidates are the patterns cited by any word
                    // in the question graph plus the account's no-pattern questions. With a
                    // limiting rule, only that rule's own question patterns are tried.
                    if (limitRule == null)
                    {
                        patterns = RulePatternCiteTableManager.GetPatterns_AnyCiteChildWord(qGraph, dbAccount);

                        patterns.AddRange(RobotRuleEntityEx.GetNoPatternQuestions(dbAccount));
                    }
                    else
                    {
                        patterns = limitRule.GetQuestionPatterns().Create();
                    }



                    // Only patterns that produced at least one match are kept, each with its list
                    // of match locations.
                    var map = new Dictionary<string, List<PatternSymbolGraph.PatternMatchTextResult>>();
                    foreach (var pattern in patterns)
                    {
                        var matchResult = GetMatchResult(pattern, dbAccount, question, qGraph);
                        if (!matchResult.xIsNullOrEmpty())
                        {
                            map[pattern] = matchResult;

                        }
                    }

                    //映射规则
                    var matchRules = new Dictionary<string, Tuple<RobotRuleEntity, List<PatternSymbolGraph.PatternMatchTextResult>>>();
                    var filteredMapPattern = new HashSet<string>();
                    foreach (var item in map)
                    {
                        var pattern = item.Key;

                        var ls = pattern.GetMappedRule(dbAccount);
                        foreach (var rule in ls)
                        {
                            // Each rule id is decided at most once. The first matched pattern that
                            // maps to an accepted rule supplies that rule's match list. A rule
                            // that fails the context or except-pattern check is remembered and
                            // skipped for later patterns. These checks depend only on the rule,
                            // the question and the context, so re-running them would give the same
                            // answer.
                            if (!matchRules.ContainsKey(rule.EntityId) && !filteredMapPattern.Contains(rule.EntityId))
                            {
                                //这些判断和过滤尝试放到后面，以减少对系统开销
                                if (rule.IsSuitableContext(context) && !IsConflictByExceptPattern(rule, question, qGraph))
                                {
                                    var result = new Tuple<RobotRuleEntity, List<PatternSymbolGraph.PatternMatchTextResult>>(rule, item.Value);
                                    matchRules[rule.EntityId] = result;
                                }
                                else
                                {
                                    filteredMapPattern.Add(rule.EntityId);
                                }
                            }

                        }
                    }


                    // Flattens the accepted rules, producing one entry per match location. For
                    // example, a rule whose pattern matched twice yields two entries with the same
                    // rule.
                    foreach (var item in matchRules)
                    {
                        foreach (var p in item.Value.Item2)
                        {
                            var ns = new PatternMatchSingleResult(item.Value.Item1, p);
                            res.Add(ns);
                        }

                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                return res;
            }


            /// <summary>
            /// 获取问题式匹配模式的匹配结果
            /// </summary>
            /// <param name="pattern"></param>
            /// <param name="dbAccount"></param>
            /// <param name="question"></param>
            /// <param name="qGraph"></param>
            /// <returns></returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static List<PatternSymbolGraph.PatternMatchTextResult> GetMatchResult(string pattern, string dbAccount, string question, SymbolGraph qGraph)
            {
                var pGraph = PatternSymbolGraph.ToPatternSymbolGraph(pattern, dbAccount, false);
                return pGraph.GetMatchResult(qGraph, question, pattern);
            }

            /// <summary>
            /// 预防匹配同一个地方造成错误过滤,主要是检测冲突，如果句式有冲突，就不应用
            /// </summary>
            /// <param name="r"></param>
            /// <param name="question"></param>
            /// <param name="qGraph"></param>
            /// <returns></returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static bool IsConflictByExceptPattern(RobotRuleEntity r, string question, SymbolGraph qGraph)
            {
                var exceptPatterns = r.GetQuestionExceptPatterns();
                bool isConflict = false;
                if (!exceptPatterns.xIsNullOrEmpty())
                {
                    foreach (var p in exceptPatterns)
                    {
                        var matchResult = GetMatchResult(p, r.DbAccount, question, qGraph);
                        if (!matchResult.xIsNullOrEmpty())
                        {
                            isConflict = true;
                            break;
                        }
                    }
                }

                return isConflict;
            }
        }

        #region 从数据库句式规则和机器人模板获取的可应匹配规则（包含三级基础问题），以及后续的二级匹配规则、一级匹配分数及特征规则
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Task<List<RuleMatchResult>> FindBestRulesAsync(string question, string seller, ChatContext context=null, bool useCache = true)
        {
            // Runs the synchronous lookup on a background task. Caching behaves the same as in
            // FindBestRules.
            return TaskEx.Run(() => FindBestRules(question, seller, context, useCache));
        }

        /// <summary>
        /// 根据知识库匹配的得到第一级分类结果
        /// </summary>
        /// <param name="question"></param>
        /// <param name="seller"></param>
        /// <param name="context"></param>
        /// <param name="useCache"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<RuleMatchResult> FindBestRules(string question, string seller, ChatContext context=null, bool useCache=true)
        {
            List<RuleMatchResult> result = null;
            if (!question.xIsNullOrEmpty() && !seller.xIsNullOrEmpty())
            {
                var key = new CacheKey(question, seller, context);
                result = _cache.GetValue(key,
                () =>
                {
                    return FindBestRules_NoCache(question, seller, context);
                }, useCache);
            }

            return result;
        }

        #region 规则匹配子过程

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<PatternMatchSingleResult> FindRuleByPatternGraphs(SymbolGraph qGraph, string question, List<PatternSymbolGraph> patternGraphs)
        {
            var matchRules = new Dictionary<string, Tuple<RobotRuleEntity, List<PatternSymbolGraph.PatternMatchTextResult>>>();
            foreach (var pGraph in patternGraphs)
            {
                var matchResult = pGraph.GetMatchResult(qGraph, question, pGraph.Text);
                if (matchResult.xCount() > 0)
                {
                    var rules = pGraph.Text.GetMappedRule(pGraph.DbAccount);
                    if (!rules.xIsNullOrEmpty())
                    {
                        foreach (var rule in rules)
                        {
                            var item = new Tuple<RobotRuleEntity, List<PatternSymbolGraph.PatternMatchTextResult>>(rule, matchResult);
                            matchRules[rule.EntityId] = item;
                        }
                    }
                }
            }

            var res = new List<PatternMatchSingleResult>();
            foreach (var item in matchRules)
            {
                foreach (var p in item.Value.Item2)
                {
                    var ns = new PatternMatchSingleResult(item.Value.Item1, p);
                    res.Add(ns);
                }
            }
            return res;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<RuleMatchResult> FindBestRules_NoCache(string question, string seller, ChatContext context)
        {
            // Returns an empty list when no rule matched, never null.
            List<RuleMatchResult> result = new List<RuleMatchResult>();
            //图谱匹配
            var singleResult = FindBestRule(question, seller, context);

            if (singleResult.xNotEmpty())
            {
                //分组
                var groupSet = singleResult.ToLookup(x => x.Rule.EntityId);
                foreach (var p in groupSet)
                {
                    result.Add(new RuleMatchResult(p.ToList()));
                }

                result.Sort((l, r) => r.Score.CompareTo(l.Score));
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<PatternMatchSingleResult> FindBestRule(string question, string seller, ChatContext context)
        {
            // The seller id is converted to the database account that owns the patterns and rules
            // before searching without a limiting rule.
            string dbAccount = AccountHelper.GetAccountFromWangwangId(seller);
            var res = FindRule(question, dbAccount, context, null);
            Sort(res);
            return res;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Sort(List<PatternMatchSingleResult> list)
        {
            if (!list.xIsNullOrEmpty())
            {
                // Orders entries by descending score, and for equal scores by descending rule use
                // count. For example, two entries scoring 5 whose rules have use counts 3 and 7
                // are ordered with the count-7 rule first.
                list.Sort((l, r) =>
                {
                    int ret = r.Score.CompareTo(l.Score);
                    if (ret == 0)
                    {
                        //相同分数下，按照规则使用率；越高则越优先
                        ret = RuleUseRecorder.GetUseCount(r.Rule).CompareTo(RuleUseRecorder.GetUseCount(l.Rule));
                    }
                    return ret;
                });
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<PatternMatchSingleResult> FindRule(string question, string dbAccount, ChatContext context, RobotRuleEntity limitRule = null)
        {
            return GraphRuleFinder.FindRule(question, dbAccount, context, limitRule);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static RobotRuleEntity FindBestRuleByLimitRule(string question, string seller, ChatContext context, RobotRuleEntity rule = null)
        {
            List<PatternMatchSingleResult> l;
            if (rule == null)
            {
                l = FindBestRule(question, seller, context);
            }
            else
            {
                l = FindRule(question, rule.DbAccount, context, rule);
            }

            return l.xIsNullOrEmpty() ? null : l[0].Rule;
        }
        #endregion
        #endregion

    }
}
