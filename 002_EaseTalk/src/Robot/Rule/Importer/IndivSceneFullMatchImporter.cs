/*
 * Converts legacy full-match and key-match rule rows into RobotRuleEntity objects for one database
 * account. Each Import walks its rule list and passes every row to Convert. Convert builds a
 * prefixed meaning from a first cell, fills the patterns and answers, clears goods scoping and
 * pre-answers, then sets the recompute flag. Key-match rows first go through GetKeys and
 * GetQuestionVersions, which turn keyword cells into every ordering of <<key>> pattern strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ErenLib.Extensions;
using EaseTalk.Robot.Rule.Importer.Legacy;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Common;
using static EaseTalkClientServerShare.Entity.RobotRuleEntity;
using System.Runtime.CompilerServices;

namespace EaseTalk.Robot.Rule.Importer
{
    class FullMatchRuleImporter
    {
        [MethodImpl(MethodImplOptions.NoInlining)] static internal List<RobotRuleEntity> Import(List<FullMatchRule> frules, string dbAccount)
        {
            List<RobotRuleEntity> v2 = new List<RobotRuleEntity>();

            foreach (FullMatchRule frule in frules.xSafeForEach())
            {
                v2.Add(Convert(frule, dbAccount));
            }

            return v2;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] static private RobotRuleEntity Convert(FullMatchRule a, string dbAccount)
        {
            RobotRuleEntity v2 = EntityHelper.Create<RobotRuleEntity>(dbAccount);
            // Questions[0] throws on a rule with no questions; only the first question feeds
            // Meaning, while all of them become question patterns.
            v2.Meaning = GetMeaning(a.Questions[0]); // 資料表第一欄轉成 Meaning
            v2.ApplyToGoodsType = ApplyToGoodsEnum.NO;
            v2.ApplyToGoodsKeywordsCsv = null;

            v2.SetQuestionPatterns(a.Questions);
            v2.SetQuestionExceptPatterns(new List<string>());
            v2.SetAnswerPatterns(a.Answers);
            v2.SetPreAnswers(new List<string>()); // 前置話術應該不需要了，現在都是使用 Answers 來做判斷
            EntityHelper.SetRecomputeFeaturesFlag(v2);

            return v2;
        }
        /// <summary>
        /// Full-width parentheses become ASCII ones before the cut, so the 20-character limit
        /// counts converted text; the result is at most 25 characters, e.g. a 30-character question
        /// becomes RULE_ plus its first 20 characters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] static private string GetMeaning(string a)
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


    class KeyMatchRuleImporter
    {
        [MethodImpl(MethodImplOptions.NoInlining)] static internal List<RobotRuleEntity> Import(List<KeyMatchRule> krules, string dbAccount)
        {
            List<RobotRuleEntity> v2 = new List<RobotRuleEntity>();

            foreach (KeyMatchRule krule in krules.xSafeForEach())
            {
                v2.Add(Convert(krule, dbAccount));
            }

            return v2;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] static private RobotRuleEntity Convert(KeyMatchRule a, string dbAccount)
        {
            RobotRuleEntity v2 = EntityHelper.Create<RobotRuleEntity>(dbAccount);
            // Meaning here comes from the first answer, not from a key, and Answers[0] throws on a
            // rule with no answers.
            v2.Meaning = GetMeaning(a.Answers[0]); // 資料表第一欄轉成 Meaning
            v2.ApplyToGoodsType = ApplyToGoodsEnum.NO;
            v2.ApplyToGoodsKeywordsCsv = null;

            v2.SetQuestionPatterns(GetQuestionPatterns(a.Keys));
            v2.SetQuestionExceptPatterns(new List<string>());
            v2.SetAnswerPatterns(a.Answers);
            v2.SetPreAnswers(new List<string>()); // 前置話術應該不需要了，現在都是使用 Answers 來做判斷
            EntityHelper.SetRecomputeFeaturesFlag(v2);

            return v2;
        }
        [MethodImpl(MethodImplOptions.NoInlining)] static private string GetMeaning(string a)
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
        /// Each keyword row contributes all orderings of its keys, appended row by row into one
        /// flat pattern list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] static private List<string> GetQuestionPatterns(List<List<List<string>>> a)
        {
            List<string> arr = new List<string>();

            foreach(List<List<string>> row in a)
            {
                var keys = GetKeys(row);
                arr.AddRange(GetQuestionVersions(keys));
            }

            return arr;
        }
        /// <summary>
        /// Builds every permutation recursively: each key in turn is the head, is removed from a
        /// copy, and is prefixed with &lt;&lt; to every version of the rest; the last key closes
        /// with &gt;&gt;. For [A, B] this yields &lt;&lt;A&lt;&lt;B&gt;&gt; and
        /// &lt;&lt;B&lt;&lt;A&gt;&gt;, so n keys give n! strings, 24 for four. Remove drops the
        /// first equal entry, so repeated keys yield repeated strings; an empty list yields none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] static private List<string> GetQuestionVersions(List<string> a)
        {
            List<string> arr = new List<string>();

            if(a.Count > 1)
            {
                foreach(var k in a)
                {
                    var newa = a.xClone();
                    newa.Remove(k);
                    var qs = GetQuestionVersions(newa);
                    arr.AddRange(qs.Select(q => "<<" + k + q).ToList());
                }
            }
            else if(a.Count > 0)
            {
                var q = "<<" + a[0] + ">>"; // 格式範例；<<關鍵字1>>
                arr.Add(q);
            }

            return arr;
        }


        /// <summary>
        /// Each cell is one keyword slot: a one-word cell is used as is, a multi-word cell is
        /// wrapped in parentheses as one group of alternatives, and an empty cell fails the
        /// assertion.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] static private List<string> GetKeys(List<List<string>> row)
        {
            List<string> keys = new List<string>();

            foreach (var cell in row)
            {
                string key = null;
                ErenLib.Util.Assert(cell.Count > 0);

                if (cell.Count > 1)
                {
                    key = "(" + cell.xToCsvStringWithoutEscape() + ")";
                }
                else
                {
                    key = cell[0];
                }
                
                keys.Add(key);
            }

            // With more than four keys, the entries split off by xCopy(3) and xRemoveFromIndex(3)
            // are joined with 、 into one key appended after the kept ones, which keeps the
            // permutation count above small.
            if(keys.Count > 4) // 規則表上沒有好的表現方法把 5 個關鍵字以上的情況寫出來，所以目前這邊以合併關鍵字方式解決，讓匯入程式可以支援
            {
                var overs = keys.xCopy(3);
                keys.xRemoveFromIndex(3);

                StringBuilder sb = new StringBuilder();
                foreach(var e in overs)
                {
                    sb.Append(e);
                    sb.Append("、");
                }
                string joined = sb.ToString();

                // Drops the single trailing 、 appended after the last joined key.
                joined = joined.Substring(0, joined.Length - 1);

                keys.Add(joined);
            }

            return keys;
        }
    }
}
