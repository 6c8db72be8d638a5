using System.Collections.Generic;
using System.Linq;
using EaseTalk.AI.WordSplitterNs.WordNs;
using EaseTalk.Robot.Rule.Parser;
using ErenLib.Extensions;
using ErenLib.Misc;

namespace EaseTalk.AI.WordSplitterNs
{
    /// <summary>
    /// Splits a sentence into words for the robot: numbers and Latin runs as whole words, Chinese
    /// runs by ChineseWordSplitter (which learns new words as it goes), anything else character by
    /// character.
    /// </summary>
    public static class WordSpliter
    {
        /// <summary>
        /// Unexhausted mode: the words of every maximum-length split of each Chinese run, not all
        /// their sub-words. Fragments that are no word are given character by character when
        /// splitFragmentToChars is set, else as one piece. The result is ordered by start.
        /// </summary>
        public static List<PlainTextSymbol> SplitForUnexhaustedMode_zh(string text, bool toSimplifiedChinese, bool splitFragmentToChars)
        {
            var ret = new List<PlainTextSymbol>();
            if (string.IsNullOrEmpty(text)) return ret;
            if (toSimplifiedChinese) text = StringEx.xToSimplifiedChinese(text, false);
            int i = 0;
            while (i < text.Length)
            {
                var num = NumberConverter.GetNumberString(text, i, false);
                if (!string.IsNullOrEmpty(num))
                {
                    ret.Add(new PlainTextSymbol(new NumberWord(num), i));
                    i += num.Length;
                }
                else if (IsLatinLetter(text[i]))
                {
                    int j = i;
                    while (j < text.Length && IsLatinLetter(text[j])) j++;
                    ret.Add(new PlainTextSymbol(new EnglishWord(text.Substring(i, j - i)), i));
                    i = j;
                }
                else if (IsChineseChar(text[i]))
                {
                    int j = i;
                    while (j < text.Length && IsChineseChar(text[j])) j++;
                    AddChineseWords(text.Substring(i, j - i), i, splitFragmentToChars, ret);
                    i = j;
                }
                else
                {
                    ret.Add(new PlainTextSymbol(new TextWord(text.Substring(i, 1)), i));
                    i++;
                }
            }
            return ret;
        }

        /// <summary>
        /// The words of the text (unexhausted mode) with the start indexes each is found at, for
        /// counting: blanks, punctuation and symbols are left out.
        /// </summary>
        public static Dictionary<string, List<int>> Split(string text, bool toSimplifiedChinese, bool splitFragmentToChars)
        {
            var dict = new Dictionary<string, List<int>>();
            foreach (var w in SplitForUnexhaustedMode_zh(text, toSimplifiedChinese, splitFragmentToChars))
            {
                var word = w.Word.Text.ToLower();
                if (word.All(c => char.IsWhiteSpace(c) || char.IsPunctuation(c) || char.IsSymbol(c))) continue;
                if (!dict.TryGetValue(word, out var starts)) dict[word] = starts = new List<int>();
                starts.Add(w.StartIndex);
            }
            return dict;
        }

        private static void AddChineseWords(string run, int offset, bool splitFragmentToChars, List<PlainTextSymbol> ret)
        {
            var seen = new HashSet<string>();
            var found = new List<PlainTextSymbol>();
            foreach (var split in ChineseWordSplitter.SplitToMaxLengthWords(run))
            {
                foreach (var info in split)
                {
                    if (info.IsWord || !splitFragmentToChars)
                    {
                        if (seen.Add(info.StartIndex + "-" + info.Length))
                            found.Add(new PlainTextSymbol(new TextWord(info.Text), offset + info.StartIndex));
                    }
                    else
                    {
                        for (int k = info.StartIndex; k < info.NextIndex; k++)
                        {
                            if (seen.Add(k + "-1"))
                                found.Add(new PlainTextSymbol(new TextWord(run.Substring(k, 1)), offset + k));
                        }
                    }
                }
            }
            found.Sort((l, r) => l.StartIndex != r.StartIndex ? l.StartIndex.CompareTo(r.StartIndex) : l.NextIndex.CompareTo(r.NextIndex));
            ret.AddRange(found);
        }

        /// <summary>
        /// The logical characters of the text: each given word (sorted by start) is one range,
        /// every other character is a range of its own. The ranges cover the text without overlap.
        /// </summary>
        public static List<IndexRange> GetNoOverlappedRangeListFromWordList_zh(List<PlainTextSymbol> words, string text)
        {
            var ret = new List<IndexRange>();
            int w = 0;
            int i = 0;
            while (i < text.Length)
            {
                while (w < words.Count && words[w].StartIndex < i) w++;
                PlainTextSymbol longest = null;
                for (int k = w; k < words.Count && words[k].StartIndex == i; k++)
                {
                    if (longest == null || words[k].Length > longest.Length) longest = words[k];
                }
                int len = longest == null || longest.Length == 0 ? 1 : longest.Length;
                ret.Add(new IndexRange(i, len));
                i += len;
            }
            return ret;
        }

        private static bool IsLatinLetter(char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }

        private static bool IsChineseChar(char c)
        {
            return c >= '\u4e00' && c <= '\u9fa5';
        }
    }
}
