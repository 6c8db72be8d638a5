/*
 * Builds a WPF tree view that shows how a test question matches robot rules. TestAsync awaits the
 * exact finder's search for the question and seller and clears the tree. It then adds one branch
 * per returned result, or a single not-matched line when nothing came back, and finally runs the
 * callback. Each branch shows a score header with the rule meaning and an optional edit link, the
 * rule's answers, the top pattern match, and any further patterns with their matches sorted by
 * score.
 */
using EaseTalk.Robot.Rule.Finder;
using static EaseTalk.Robot.Rule.Parser.PatternSymbolGraph;
using EaseTalkClientServerShare.Entity;
using ErenLib.Extensions;
using ErenLib.Wpf.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Effects;

namespace EaseTalk.Robot.Rule.Testor
{
    public class PatternMatchResult
    {
        /// <summary>
        /// Entity.Pattern.
        /// </summary>
        public string Pattern { get; private set; }
        /// <summary>
        /// Entity
        /// </summary>
        public RobotRuleEntity Rule
        {
            get
            {
                // Returns the rule of whichever match is first in the list, so it is the
                // top-scoring rule only after SortMatches has run; it is null when the list is
                // empty.
                if (Matches.xNotEmpty())
                {
                    return Matches[0].Rule;
                }
                return null;
            }
        }
        public List<PatternMatchSingleResult> Matches;
        public double Score
        {
            get
            {
                if (Matches.xNotEmpty())
                {
                    // The group's score is its best single match, or 0 when there are no matches.
                    return Matches.Max(x => x.Score);
                }
                return 0;
            }
        }
        /// <summary>
        /// Floors, unlike PatternMatchSingleResult.ScoreInt, which rounds: a score of 0.856 gives
        /// 85 here but 86 there.
        /// </summary>
        public int ScoreInt => (int)Math.Floor(Score * 100);
        public void SortMatches()
        {
            if (Matches.xIsNullOrEmpty())
                return;
            // Sort.
            Matches.Sort((l, r) =>
            {
                // Comparing r to l orders the matches from highest score to lowest.
                return r.Score.CompareTo(l.Score);
            });
        }
        public PatternMatchResult(string pattern)
        {
            Matches = new List<PatternMatchSingleResult>();
            Pattern = pattern;
        }
    }
    public class PatternMatchSingleResult
    {
        public RobotRuleEntity Rule;
        public double Score;
        public int ScoreInt => (int)Math.Round(Score * 100);
        public PatternMatchTextResult Result;
        public PatternMatchSingleResult(RobotRuleEntity rule, PatternMatchTextResult result)
        {
            Rule = rule;
            // The score is copied once here, so later changes to the result's score do not reach
            // this field.
            Score = result.Score;
            Result = result;
        }
        /// <summary>
        /// Leaves Rule and Result null until they are assigned.
        /// </summary>
        public PatternMatchSingleResult() { }
    }
    class TestItemCreator
    {
        WndRuleTestor _ruleTestor;
        private TestItemCreator(WndRuleTestor testor)
        {
            _ruleTestor = testor;
        }
        /// <summary>
        /// Being async void, callers cannot await this method, so the callback is the only sign
        /// that the tree has been rebuilt.
        /// </summary>
        public static async void TestAsync(string question, string seller,TreeView tv, WndRuleTestor testor, bool isShowEditLink, Action callback)
        {
            var results = await RobotRuleExactFinder.SearchIn(question, seller, null, false);
            TestItemCreator tc = new TestItemCreator(testor);
            // The tree is cleared only after the search returns, so the old results stay visible
            // while it runs.
            tv.Items.Clear();
            if (results.xNotEmpty())
            {
                foreach (var r in results)
                {
                    tc.AppendTreeViewMatchInfo(tv, r, isShowEditLink);
                }
            }
            else
            {
                tc.AppendNotMatch(tv, question);
            }
            callback();
        }
        /// <summary>
        /// Displayed when no match was found.
        /// </summary>
        /// <param name="tv">Result parent tree view.</param>
        void AppendNotMatch(TreeView tv,string question)
        {
            var al=new TextBlock();
            al.xAppendText("question:");
            tv.xAppend(al);
            
        }
        /// <summary>
        /// Add matching rules to the tree control.
        /// </summary>
        void AppendTreeViewMatchInfo(TreeView tv, RuleMatchResult result,bool isShowEditLink)
        {
            // The header uses the first MatchInfo entry in its current order, because the entries
            // are sorted only later, in AppendMatchResult.
            var storeBlock=TextBlockEx.CreateLightGray("store:{0}", result.ScoreInt);
            storeBlock.xAppendText(result.MatchInfo[0].Rule.Meaning);
            if (isShowEditLink)
            {
                var l = TestLinkCreator.CreateLink(result.MatchInfo[0].Rule, _ruleTestor);
                storeBlock.xAppendLinksToTextBlock(l);
            }
            // The returned tree item becomes the parent under which all details of this result are
            // nested.
            var p = tv.xAppend(storeBlock);
            AppendMatchResult(p, result);
        }
        void AppendMatchResult(TreeViewItem p,RuleMatchResult result)
        {
            // Each answer is labelled q1, q2 and so on, numbered from 1.
            var questions = result.Rule.GetAnswers();
            for (int i = 0; i < questions.Count; i++)
            {
                var q = TextBlockEx.CreateLightGray("q{0}:", i + 1);
                q.xAppendText(questions[i]);
                p.xAppend(q);
            }
            // create all match items.
            result.SortMatchInfoByScore();
            var firstMatch=result.MatchInfo[0];
            firstMatch.SortMatches();
            var firstScore=firstMatch.Matches[0];
            var first= TextBlockEx.CreateLightGray("Match:");
            first.xAppendText(firstScore.Result.PatternText);
            var pp= p.xAppend(first);
            first = TextBlockEx.CreateLightGray("- Pattern:");
            firstScore.Result.AppendPatternTextTo(first);
            var ppp=pp.xAppend(first);
            // Entry 0 is already shown above, so the loop starts at 1 and lists the remaining
            // entries under an "All Patterns" node, each with its matches nested beneath it in
            // descending order.
            if (result.MatchInfo.Count > 1)
            {
                first=TextBlockEx.CreateLightGray("- All Patterns:");
                pp = p.xAppend(first);
                for (int i = 1; i < result.MatchInfo.Count; i++)
                {
                    var pattern = result.MatchInfo[i];
                    first = TextBlockEx.CreateLightGray(string.Format("P - {0}",pattern.ScoreInt));
                    first.xAppendText(pattern.Pattern);
                    var add = pp.xAppend(first);
                    pattern.SortMatches();
                    foreach (var j in pattern.Matches)
                    {
                        first=TextBlockEx.CreateLightGray(string.Format("M - {0}",j.ScoreInt));
                        j.Result.AppendPatternTextTo(first);
                        add.xAppend(first);
                    }
                }
            }
        }
    }
}
