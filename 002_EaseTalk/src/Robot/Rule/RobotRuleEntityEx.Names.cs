using System;
using System.Collections.Generic;
using EaseTalk.Common;
using EaseTalk.Robot.Rule.Finder;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Rule
{
    /// <summary>
    /// The other names callers use for the rule lookups above.
    /// </summary>
    internal static partial class RobotRuleEntityEx
    {
        /// <summary>Pattern → rule, for the patterns that use the synonym.</summary>
        public static Dictionary<string, RobotRuleEntity> GetRulesUsingSynonym(SynonymEntity synonym) => GetRuleMatchSynonymCatalog(synonym);

        /// <summary>
        /// The patterns made of length wildcards only: they cite no word, so the cite table never
        /// offers them and the finder tries them always.
        /// </summary>
        public static List<string> GetNoPatternQuestions(string dbAccount) => GetLengthWildcardPatterns(dbAccount);

        public static void ForEachQuestionPattern(string dbAccount, Action<string, RobotRuleEntity> callback) => foreachPattern(dbAccount, callback);

        public static void SubscribeRobotRuleChanged(EventHandler<RobotRuleChangedEventArgs> handler) => EvRuleChanged += handler;

        /// <summary>The rules that have the pattern.</summary>
        public static HashSet<RobotRuleEntity> GetMappedRule(this string pattern, string dbAccount) => FindRuleByPattern(pattern, dbAccount);

        public static bool IsSuitableContext(this RobotRuleEntity rule, ChatContext context) => rule.IsMatch(context);

        /// <summary>The rule's catalog path and meaning, e.g. "售后>退货".</summary>
        public static string GetDisplayText(this RobotRuleEntity rule) => rule.GetRuleCatalogPath();

        public static string POPO(RobotRuleEntity rule) => rule.GetRuleCatalogPath();

        public static RobotRuleEntity GetRobotRuleById(string id, string dbAccount) => DbHelper.FindFirstById<RobotRuleEntity>(id, dbAccount);

        /// <summary>The rule with this id, in any account.</summary>
        public static RobotRuleEntity GetRule(string id) => DbHelper.FindFirstById<RobotRuleEntity>(id);

        /// <summary>The rule found by its catalog path or meaning.</summary>
        public static RobotRuleEntity GetRuleByKeyAndDbAccount(string key, string dbAccount) => Search(key, dbAccount);
    }
}
