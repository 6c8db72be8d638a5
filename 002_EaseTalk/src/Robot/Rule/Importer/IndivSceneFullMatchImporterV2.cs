/*
 * Converts the same legacy full-match and key-match rows into RobotRuleEntityV2 objects, keeping
 * keyword structure instead of flattening it into pattern strings. Import maps each rule through
 * Convert, which derives a prefixed intention and wraps every answer in an AnswerWithImage with
 * only its text set. Convert then stores the questions or keyword patterns and sets the recompute
 * flag last. For key-match rules, GetPatterns makes one QuestionPattern per row and GetKeys one
 * RuleKeyword per cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ErenLib.Extensions;
using EaseTalk.Robot.Rule.Importer.Legacy;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Common;
using static EaseTalkClientServerShare.Entity.RobotRuleEntity;
using System.Runtime.CompilerServices;

namespace EaseTalk.Robot.Rule.Importer
{
    class FullMatchRuleImporterV2
    {
        [MethodImpl(MethodImplOptions.NoInlining)] static internal List<RobotRuleEntityV2> Import(List<FullMatchRule> frules, string dbAccount)
        {
            List<RobotRuleEntityV2> v2 = new List<RobotRuleEntityV2>();

            foreach (FullMatchRule frule in frules.xSafeForEach())
            {
                v2.Add(Convert(frule, dbAccount));
            }

            return v2;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] static private RobotRuleEntityV2 Convert(FullMatchRule a, string dbAccount)
        {
            RobotRuleEntityV2 v2 = EntityHelper.Create<RobotRuleEntityV2>(dbAccount);
            // Questions[0] throws on a rule with no questions; the full question list is still
            // stored below.
            v2.Intention = GetIntention(a.Questions[0]); // 資料表第一欄轉成 Meaning

            v2.SetQuestions(a.Questions);
            v2.SetAnswersV3(a.Answers.ConvertAll(x => new AnswerWithImage { Answer = x }));
            EntityHelper.SetRecomputeFeaturesFlag(v2);

            return v2;
        }
        /// <summary>
        /// Same transform as the legacy importer: ASCII parentheses, a 20-character cut, then the
        /// RULE_ prefix, giving at most 25 characters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] static private string GetIntention(string a)
        {
            a = a.Replace(@"（", "(");
            a = a.Replace(@"）", ")");

            const int MAX = 20; // 預防被拿去當使用者意圖時可能超出6個字限制，可能還是會被再截一次
            if (a.Length > MAX)
            {
                a = a.Substring(0, MAX);
            }
            
            return "RULE_" + a;
        }
    }


    class KeyMatchRuleImporterV2
    {
        [MethodImpl(MethodImplOptions.NoInlining)] static internal List<RobotRuleEntityV2> Import(List<KeyMatchRule> krules, string dbAccount)
        {
            List<RobotRuleEntityV2> v2 = new List<RobotRuleEntityV2>();

            foreach (KeyMatchRule krule in krules.xSafeForEach())
            {
                v2.Add(Convert(krule, dbAccount));
            }

            return v2;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] static private RobotRuleEntityV2 Convert(KeyMatchRule a, string dbAccount)
        {
            RobotRuleEntityV2 v2 = EntityHelper.Create<RobotRuleEntityV2>(dbAccount);
            // The intention is taken from the first answer, so a rule without answers throws here.
            v2.Intention = GetIntention(a.Answers[0]); // 資料表第一欄轉成 Meaning

            v2.SetAnswersV3(a.Answers.ConvertAll(x => new AnswerWithImage { Answer = x }));
            v2.SetPatternsV3(GetPatterns(a.Keys));
            EntityHelper.SetRecomputeFeaturesFlag(v2);

            return v2;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] static private string GetIntention(string a)
        {
            a = a.Replace(@"（", "(");
            a = a.Replace(@"）", ")");

            const int MAX = 20;
            // 預防被拿去當使用者意圖時可能超出6個字限制，可能還是會被再截一次
            if (a.Length > MAX)
            {
                a = a.Substring(0, MAX);
            }

            return "RULE_" + a;
        }
        /// <summary>
        /// Rows stay separate patterns in row order; unlike the legacy importer, no orderings are
        /// generated and no key-count limit is applied.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] static private QuestionPattern[] GetPatterns(List<List<List<string>>> a)
        {
            List<QuestionPattern> v2 = new List<QuestionPattern>();

            foreach (List<List<string>> row in a)
            {
                var keys = GetKeys(row);
                v2.Add(new QuestionPattern { Keywords = keys });
            }

            return v2.ToArray();
        }


        /// <summary>
        /// The first word of a cell becomes the keyword and the remaining words, if any, form its
        /// comma-joined SynonymCsv; a one-word cell leaves SynonymCsv unset, and an empty cell
        /// throws at cell[0].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] static private RuleKeyword[] GetKeys(List<List<string>> row) // 用 class 來裝是因為，要跟 sourceV2 的格式比較接近
        {
            List<RuleKeyword> keys = new List<RuleKeyword>();

            foreach (var cell in row)
            {
                var key = new RuleKeyword();
                key.Keyword = cell[0];

                if (cell.Count > 1)
                {
                    key.SynonymCsv = cell.Skip(1).xToString(",", true);
                }

                keys.Add(key);
            }
            return keys.ToArray();
        }
    }
}
