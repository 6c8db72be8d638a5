/*
 * Finds sentences that contain every space-separated word of a keyword condition, and shows each
 * hit as a tree item with those words highlighted. Prepare fills the key set once. TryMatch tests
 * sentences against that set, and DescribeData uses the same set to mark the matching pieces of
 * text.
 */
using ErenLib.Extensions;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System;


namespace EaseTalk.HistoryChatRecord.HistoryRecordViewer
{
    internal class KeywordSearcher : Searcher
    {
        // Set here, not in the constructor body: the base constructor already calls Prepare.
        private HashSet<string> _keys = new HashSet<string>();

        public KeywordSearcher(KeySearchCondition cond, WndHistoryRecordViewer wnd)
            : base(cond, wnd)
        {
        }

        protected override void Prepare()
        {
            // Runs of spaces yield no empty keys, and repeated words collapse in the set, so "a a
            // b" tests only "a" and "b".
            string[] keys = _cond.KeyString.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in keys)
            {
                _keys.Add(item);
            }
        }

        /// <summary>
        /// The match is an AND over all keys, using case-sensitive ordinal substring tests; with no
        /// keys, every sentence matches. No extra match data is produced.
        /// </summary>
        protected override bool TryMatch(string sentence, out object matchData)
        {
            matchData = null;
            var goal = sentence;
            foreach(var xib in _keys) {
                if(!goal.Contains(xib)) return false;
            }
            return true;
        }

        protected override List<TreeViewItem> DescribeData(MatchData res)
        {
            var item = new TreeViewItem();

            TextBlock block = new TextBlock();
            block.Padding = new Thickness(0, 10, 0, 10);

            // Item1 is a piece of the sentence and Item2 tells whether that piece is a key; key
            // pieces are drawn in dark orange, extra bold.
            var incidents = res.Sentence.xSplitTextByKeywords(_keys);
            foreach (var xebi in incidents) {
                Run run = new Run(xebi.Item1);
                if (xebi.Item2) {
                    run.Foreground = Brushes.DarkOrange;
                    run.FontWeight = FontWeights.ExtraBold;
                }
                block.Inlines.Add(run);
            }
            // A link built from the match's contexts ends the line, after the highlighted
            // sentence.
            block.Inlines.Add(NewHyperLink(res.Contexts));
            item.Header = block;

            return new List<TreeViewItem>() { item };
        }

        /// <summary>
        /// Makes no change to the list, so matches keep the order in which they were collected.
        /// </summary>
        protected override void SortList(List<MatchData> lst)
        {
        }
    }
}
