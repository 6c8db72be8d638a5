/*
 * Wraps the pattern matches of one rule into a single result: the constructor groups the flat list
 * of single matches by pattern text into PatternMatchResult entries and keeps the highest single
 * score as Score. ScoreInt and Rule are derived on read from Score and the first group, and
 * SortMatchInfoByScore reorders the groups in place, highest score first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ErenLib;
using ErenLib.Extensions;
using EaseTalk.Robot.Rule.Testor;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Rule.Finder
{
    /// <summary>
    /// 单条一句话：注意[规则]的ExampleQuestion可能有多句，却只存在一条数据里
    /// </summary>
    public class RuleMatchResult
    {
        public double Score { get; private set; }

        /// <summary>
        /// 得分，为百分值，取值范围[0,100]。数据类型为整型，注意取整之后可能不公平
        /// </summary>
        public int ScoreInt
        {
            get
            {
                // Score is a fraction, so 0.9 gives 90 and 0.555 gives 55, because Floor drops the
                // remainder.
                return (int)Math.Floor(this.Score * 100);
            }
        }

        /// <summary>
        /// 匹配信息，可能多条
        /// </summary>
        public List<PatternMatchResult> MatchInfo { get; private set; }

        /// <summary>
        /// 该条数据（一句话）所属的完整规则
        /// </summary>
        private RobotRuleEntity _rule;
        public RobotRuleEntity Rule
        {
            get
            {
                // The rule is taken from the first group on the first read and cached, so later
                // reads skip the lookup.
                if (this._rule == null && this.MatchInfo.xNotEmpty())
                {
                    this._rule = this.MatchInfo[0].Rule;
                }
                return this._rule;
            }
        }

        public RuleMatchResult(List<PatternMatchSingleResult> _matchInfo)
        {
            //1 格式转换
            this.MatchInfo = this.CreateMatchInfoDictionary(_matchInfo);
            //2 构造匹配分数
            this.Score = _matchInfo.Max(x => x.Score);//取最高分数 0.9 & 0.4，最终分数为0.9
        }

        /// <summary>
        /// 将二维数据整理为字典，便于在前台界面显示
        /// </summary>
        private List<PatternMatchResult> CreateMatchInfoDictionary(List<PatternMatchSingleResult> mlist)
        {
            if (mlist.xIsNullOrEmpty())
            {
                return null;
            }

            var dic = new Dictionary<string, PatternMatchResult>();
            var id = mlist[0].Rule.EntityId;

            foreach (var item in mlist)
            {
                // Every match must carry the same EntityId as the first one in the list.
                Util.Assert(item.Rule.EntityId == id);//所有匹配的pattern，全部都是属于同一条规则的，应为一条规则有多句话

                var key = item.Result.PatternText;

                // Matches with the same pattern text share one group, so two hits on one sentence
                // show up as one entry holding two Matches.
                if (!dic.ContainsKey(key))
                {
                    dic[key] = new PatternMatchResult(key);
                }

                dic[key].Matches.Add(item);
            }
            return dic.Values.ToList();
        }

        public void SortMatchInfoByScore()
        {
            // Comparing r to l instead of l to r sorts the groups in descending order.
            this.MatchInfo.Sort((l, r) => r.Score.CompareTo(l.Score));
        }
    }
}
