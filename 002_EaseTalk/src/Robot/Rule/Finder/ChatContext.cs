/*
 * Decides whether a robot reply rule applies to the current chat by combining two checks: the most
 * recent own message, as returned by GetRecentTalkBySelf, must equal one of the rule's
 * pre-answers, and the goods seen in the chat must match the rule's goods keywords. IsMatch runs
 * the pre-answer check first, so goods are looked up only when it passes. Both lookups read
 * process-wide static fields rather than per-call data. Each check treats a null or empty rule
 * setting as no restriction and passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EaseTalkClientServerShare.Entity;
using Entity = EaseTalkClientServerShare.Entity;
using ErenLib;
using System.Runtime.CompilerServices;
using Xceed.Wpf.Toolkit;

namespace EaseTalk.Robot.Rule.Finder
{
    class ChatContext
    {
        /// <summary>
        /// Shared by every caller; while null, GetRecentTalkBySelf yields an empty string.
        /// </summary>
        public static string TestChatRecordSelf;
        /// <summary>
        /// While null, GetTalkingGoodsByDbAccount yields null, which IsMatchGoods treats as a chat
        /// with no goods.
        /// </summary>
        public static TalkingGoods TestTalkingGoods;


        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static string GetRecentTalkBySelf(string dbAccount, int count = 1)
        {
            // The same text is returned for any account and count.
            if (TestChatRecordSelf != null)
                return TestChatRecordSelf;
            return "";
        }



        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static List<TalkingGoods> GetTalkingGoodsByDbAccount(string dbAccount)
        {
            // The single goods is wrapped in a new one-element list on each call.
            if (TestTalkingGoods != null)
            {
                return new List<TalkingGoods>() { TestTalkingGoods };
            }

            return null;

        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        public static bool IsMatch(Entity.RobotRuleEntity ent)
        {
            // The && short-circuits, so a failed pre-answer check skips the goods lookup entirely.
            return IsMatchPreAnswers(ent) &&
                IsMatchGoods(ent);
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        static bool IsMatchGoods(Entity.RobotRuleEntity ent)
        {
            //设置: 指定商品规则,只回复某些指定商品
            var applyToGoodsKeywords = ent.GetApplyToGoodsKeywords();

            // A rule with no goods keywords is not limited to any goods, so the check passes.
            if (applyToGoodsKeywords == null || applyToGoodsKeywords.Count == 0)
            {
                //如果配置项为空,则规则无效
                return true;
            }

            var talkingGoodsList = GetTalkingGoodsByDbAccount(ent.DbAccount);

            // The rule does name goods but the chat has none, so it cannot fire.
            if (talkingGoodsList == null || talkingGoodsList.Count == 0)
            {
                //当前聊天中无商品,无需处理规则
                return false;
            }

            //当前聊天已出现商品, 如果商品符合用户输入的标准, 则处理规则
            switch (ent.ApplyToGoodsType)
            {
                case RobotRuleEntity.ApplyToGoodsEnum.IncludeId:
                    return MatchIncludeId(applyToGoodsKeywords, talkingGoodsList, ent);

                case RobotRuleEntity.ApplyToGoodsEnum.IncludeCatalog:
                    return MatchGoodsCatalog(applyToGoodsKeywords, talkingGoodsList, ent);

                case RobotRuleEntity.ApplyToGoodsEnum.IncludeTitle:
                    return MatchGoodsTitle(applyToGoodsKeywords, talkingGoodsList, ent);
            }

            // Any ApplyToGoodsType other than the three handled values makes the rule never match.
            return false;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool MatchGoodsTitle(List<string> applyToGoodsKeywords, List<TalkingGoods> talkingGoodsList, Entity.RobotRuleEntity ent)
        {
            // Passes as soon as any goods title contains any keyword as an ordinal, case-sensitive
            // substring, e.g. title "red wool scarf" with keyword "wool".
            foreach (var goods in talkingGoodsList)
            {
                foreach (var keyword in applyToGoodsKeywords)
                {
                    if (goods.GoodsTitle.Contains(keyword))
                    {
                        return true;
                    }
                }

            }

            return false;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool MatchGoodsCatalog(List<string> applyToGoodsKeywords, List<TalkingGoods> talkingGoodsList, Entity.RobotRuleEntity ent)
        {
            foreach (var goods in talkingGoodsList)
            {
                foreach (var keyword in applyToGoodsKeywords)
                {
                    // GoodsCatalog is a list, so this is exact element equality, not a substring
                    // test: catalog ["Clothing","Scarves"] matches keyword "Scarves" but not
                    // "Scarf".
                    if (goods.GoodsCatalog.Contains(keyword))
                    {
                        return true;
                    }
                }

            }

            return false;
        }

        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        private static bool MatchIncludeId(List<string> applyToGoodsKeywords, List<TalkingGoods> talkingGoodsList, Entity.RobotRuleEntity ent)
        {
            foreach (var goods in talkingGoodsList)
            {
                // Exact equality between the goods id and a keyword; partial ids do not match.
                if (applyToGoodsKeywords.Contains(goods.GId))
                    return true;
            }

            return false;

        }


        [MethodImplAttribute(MethodImplOptions.NoInlining)]
        static bool IsMatchPreAnswers(Entity.RobotRuleEntity ent)
        {
            var preAnswers = ent.GetPreAnswers();

            if (preAnswers == null || preAnswers.Count == 0)
                return true;

            // Only the latest single message is considered; without one this is an empty string.
            var recent1 = GetRecentTalkBySelf(ent.DbAccount, 1);
            // Only the recent message is normalized here; pre-answers are compared as
            // GetPreAnswers returns them, by exact string equality.
            recent1 = RobotRuleEntity.NormalizeString(recent1);

            foreach (var item in preAnswers)
            {
                if (item == recent1)
                    return true;
            }

            return false;
        }


    }
}
