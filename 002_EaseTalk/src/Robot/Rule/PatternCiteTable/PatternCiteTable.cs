/*
 * Keeps, for one database account, an inverted index from each semantic symbol to the
 * question-pattern texts whose symbol graphs contain it, and ranks those patterns against a query
 * graph. The constructor loads and indexes every question pattern of the account from the
 * database. Later, rule and synonym changes update the index by removing pattern texts from every
 * entry and re-adding freshly parsed graphs. GetAllPatternsBySymbolGraph returns the plain union
 * of matches. GetRobotRuleIDListBySymbolGraph scores the shared symbols, subtracts a penalty for
 * unshared ones and returns the best pattern texts.
 */
using EaseTalk.Common;
using EaseTalk.Common.Trivial;
using EaseTalk.Robot.Rule.Parser;
using EaseTalk.Robot.Synonym;
using EaseTalkClientServerShare.Entity;
using ErenLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EaseTalk.Robot.Rule.PatternCiteTable
{
    class PatternCiteTable
    {
        /// <summary>
        /// Starts at 1 and changes only through the PatternCount setter; InfoWeightOf subtracts
        /// each symbol's LogCount from it.
        /// </summary>
        private double LogPatternCount = 1;
        private int _patternCount = 0;
        /// <summary>
        /// Setting the count also stores its natural log, so a count of 1 gives 0 and a count of 0
        /// makes Math.Log return negative infinity.
        /// </summary>
        public int PatternCount { get { return _patternCount; } set { _patternCount = value; LogPatternCount = Math.Log(value); } }
        /// <summary>
        /// Entries are created on the first use of a symbol and stay in the map even after their
        /// pattern set becomes empty.
        /// </summary>
        private Dictionary<string, PatternCiteItem> _dict = new Dictionary<string, PatternCiteItem>();

        private string DbAccount;//数据库账户

        public void Entity_EvSynonymChanged(SynonymChangedEventArgs e)
        {
            //由于id不变，在更新Entity时Entity中的词必定覆盖PreState中的词,所以更改哪个都是一样的。
            var preVals = e.PreState.GetCitingPatternRules();
            // Patterns that cite the old synonym state and patterns that cite the new state are
            // both reindexed; Union lists an equal pair once.
            var vals = e.Entity.GetCitingPatternRules();
            var union = vals.Union(preVals);
            foreach (var kv in union)
            {
                /// 该句话除法删除，新增，修改语义节点的可能性。由于该类没有Session(和RulePattern相对)，没有条件进行语义查询。
                this.ChangeRuleRegPattern(kv.Key,kv.Value);
            }
        }

        public void Entity_EvSynonymAddedOrDeleted(SynonymChangedEventArgs e)
        {
            var vals = e.Entity.GetCitingPatternRules();
            foreach (var kv in vals)
            {
                this.ChangeRuleRegPattern(kv.Key, kv.Value);
            }
        }

        private void ChangeRuleRegPattern(string pattern, RobotRuleEntity entity)
        {
            // Removal must come first: it deletes the text from every entry, so adding first would
            // also wipe the entries just built for the reparsed graph.
            var graph = PatternSymbolGraph.FromPattern(pattern, entity.DbAccount,true);
            RemovePatternFromDictionary(pattern);
            AddPatternGraphToDictionary(graph);
        }

        // 删除指定句子在词典的影子
        private void RemovePatternFromDictionary(string pattern)
        {
            foreach (var kvpari in _dict)
            {
                kvpari.Value.Patterns.Remove(pattern);
            }
        }

        /// <summary>
        /// 处理ModifyRobotRule方法的内容，处理方法：
        /// 由于事件未返回修改前的实体，无法进行处理。如果通过EaseTalk.Dal查找修改前的实体，会导致一定的效率问题。
        /// 此处使用了懒处理：直接删除该实体所有句型，再加入实体的句型。逻辑流程比:通过EaseTalk.Dal查找修改前的实体，再比较是否需要修改，然后部分修改要简单的多，而其效率也相差无几。
        /// </summary>
        /// <param name="entity"></param>
        public void ModifyRobotRule(RobotRuleEntity entity)
        {
            // Same ordering rule as in ChangeRuleRegPattern, because removal works by pattern
            // text.
            RemoveRobotRule(entity);//直接删除原RobotRule所有的内容
            AddRobotRule(entity);//再添加实体的句型
        }

        /// <summary>
        /// 刪除原規則
        /// </summary>
        /// <param name="entity"></param>
        public void RemoveRobotRule(RobotRuleEntity entity)
        {
            var questions = entity.GetQuestionPatterns();
            // Removal is by text across every entry, because the table does not record which
            // symbols a pattern was indexed under.
            foreach (var item in _dict)
            {
                var hs1 = item.Value.Patterns;
                foreach (var qpattern in questions)
                {
                    hs1.Remove(qpattern);
                }
            }
        }

        public void AddRobotRule(RobotRuleEntity entity)
        {
            var questions = entity.GetQuestionPatterns();
            foreach (var qpattern in questions)
            {
                var graph = PatternSymbolGraph.FromPattern(qpattern, entity.DbAccount, false);
                AddPatternGraphToDictionary(graph);
            }
        }

        /// <summary>
        /// Returns pattern texts, best first, with at most count items; the list is empty when no
        /// query symbol is indexed.
        /// </summary>
        internal List<string> GetRobotRuleIDListBySymbolGraph(SymbolGraph graph,int count)
        {
            var dict = new Dictionary<string, double>();
            foreach (var sem in graph.Semantics)
            {
                if (_dict.ContainsKey(sem))
                {
                    // Each pattern that shares this symbol gains the same weight, so its
                    // first-pass score is the sum over the shared query symbols.
                    var add = InfoWeightOf(sem,graph);
                    foreach (var p in _dict[sem].Patterns)//API这里过高的并发可能要导致高的CPU使用率。
                    {
                        if (dict.ContainsKey(p))
                        {
                            dict[p] += add;
                        }
                        else
                        {
                            dict[p] = add;
                        }
                    }
                }
            }
            // Sorted in descending order and cut at count*10: for example, count 5 keeps the top
            // 50, so the costly reparsing in LowInfoScore runs only on this shortlist.
            var scores = dict.Select(kv=>new ItemScore<string>(kv.Key,kv.Value)).ToList();
            scores.Sort((l,r)=>r.Score.CompareTo(l.Score));
            scores.xRemoveFromIndex(count*10);
            for (int i = 0; i < scores.Count; i++)
            {
                var s = scores[i];
                // Doubled shared weight minus the mismatch penalty: shared 3.0 with penalty 1.5
                // gives 4.5, while shared 3.5 with penalty 3.0 gives 4.0, so a tighter match can
                // overtake it.
                s.Score = s.Score * 2 - LowInfoScore(s.Item,graph);
            }
            scores.Sort((l,r)=>r.Score.CompareTo(l.Score));
            scores.xRemoveFromIndex(count);
            return scores.Select(x=>x.Item).ToList();
        }

        /// <summary>
        /// 让低信息得分算法
        /// </summary>
        /// <param name="item"></param>
        /// <param name="preGraph"></param>
        /// <returns></returns>
        private double LowInfoScore(string item, SymbolGraph preGraph)
        {
            double result = 0;
            // The candidate is reparsed under this table's account, so its symbols are compared on
            // the same basis as the query.
            var graph = SymbolGraph.FromSentence(item,DbAccount,false);

            // First the query symbols the candidate lacks, weighted by query frequency, then the
            // candidate symbols the query lacks, weighted by candidate frequency; identical symbol
            // sets give 0.
            var lack = DeductionWithPreSymbolGraph(preGraph.Semantics,graph.Semantics);
            result += InfoWeightOf(lack, preGraph);

            lack = DeductionWithPreSymbolGraph(graph.Semantics, preGraph.Semantics);
            result +=InfoWeightOf(lack,graph);
            return result;
        }

        private double InfoWeightOf(HashSet<string> hs, SymbolGraph preGraph)
        {
            double result = 0;
            if (!hs.xIsNullOrEmpty())
            {
                foreach (var sem in hs)
                {
                    result +=InfoWeightOf(sem, preGraph);
                }
            }
            return result;
        }

        /// <summary>
        /// Set difference of the first argument minus the second, whatever the parameter names say:
        /// {a,b,c} minus {b} gives {a,c}.
        /// </summary>
        private HashSet<string> DeductionWithPreSymbolGraph(HashSet<string> graph,HashSet<string> preGraph)
        {
            var result = new HashSet<string>();
            foreach (var item in graph)
            {
                if (!preGraph.Contains(item))
                {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// 信息熵度量
        /// </summary>
        /// <param name="sem"></param>
        /// <param name="graph"></param>
        /// <returns></returns>
        private double InfoWeightOf(string sem, SymbolGraph graph)
        {
            // Inverse-frequency weight: an unindexed symbol counts its LogCount as 0, so it gets
            // the full LogPatternCount. For example, LogPatternCount 4.6, LogCount 2.3 and
            // frequency 2 give 4.6.
            var freq = graph.FrequencyOf(sem);
            var semPatternCount = _dict.ContainsKey(sem) ? _dict[sem].LogCount : 0;
            var logSemCount = LogPatternCount- semPatternCount;
            return freq * logSemCount;
        }

        public PatternCiteTable(string dbAccount)
        {
            DbAccount = dbAccount;
            // Construction reads the account's whole question-pattern set from the database, so
            // building a table is costly.
            BuildPatternDictionaryFromRobotRuleEntitys();
        }

        /// <summary>
        /// 构建句型字典
        /// </summary>
        private void BuildPatternDictionaryFromRobotRuleEntitys()
        {
            var graphs = GetPatternsFromDataBase();
            foreach (var item in graphs)
            {
                AddPatternGraphToDictionary(item);
            }
        }

        /// <summary>
        /// 一个反向索弓语义字典
        ///  1、与“语句库”绑定
        ///  2、有更新时可更改
        ///  3、按账户进行账户隔离
        ///  4、直接读取数据库获得
        /// </summary>
        /// <param name="graph"></param>
        private void AddPatternGraphToDictionary(PatternSymbolGraph graph)
        {
            foreach (var sem in graph.Semantics)
            {
                if (!_dict.ContainsKey(sem))
                {
                    _dict[sem] = new PatternCiteItem();
                }
                _dict[sem].Patterns.Add(graph.Text);
            }
        }

        /// <summary>
        /// 从数据库读取并把语义符号图构件
        /// </summary>
        /// <returns></returns>
        private List<PatternSymbolGraph> GetPatternsFromDataBase()
        {
            var rtlist = new List<PatternSymbolGraph>();

            RobotRuleEntityEx.ForEachQuestionPattern(DbAccount, (pattern,entity) =>
            {
                var graph = PatternSymbolGraph.FromPattern(pattern, DbAccount,false);
                // Patterns that do not parse into a graph stay out of the index.
                if (graph!=null)
                {
                    rtlist.Add(graph);
                }
            });
            return rtlist;
        }

        public HashSet<string> GetAllPatternsBySymbolGraph(SymbolGraph graph)
        {
            var rt = new HashSet<string>();
            // Symbols that are not indexed are skipped, so a query with no match yields an empty
            // set.
            foreach (var item in graph.Semantics)
            {
                if (_dict.ContainsKey(item))
                {
                    rt.xAddRange(_dict[item].Patterns);
                }
            }
            return rt;
        }
    }
}
