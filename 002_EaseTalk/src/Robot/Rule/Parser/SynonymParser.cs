/*
 * Finds every span of a sentence, up to 30 characters, that the synonym store recognizes, and
 * wraps each hit in a SynonymSymbol. Parse first cuts the logical character ranges into sections
 * at standalone punctuation, so no candidate span crosses such a mark; punctuation inside a
 * recognized number does not cut. ParseSection then tries every start and end pair of ranges in a
 * section, replacing a contained number with its wildcard text before the lookup. All overlapping
 * hits are returned.
 */
using ErenLib.Extensions;
using ErenLib.Misc;
using EaseTalk.Robot.Synonym;
using System;
using System.Collections.Generic;
using EaseTalkClientServerShare.Entity;
using System.Linq;

namespace EaseTalk.Robot.Rule.Parser
{
  class SynonymParser
  {
    public static HashSet<Symbol> Parse(string txt, string dbAccount, List<WildcardSymbol> numsymbols, List<IndexRange> logicalCharRanges)
    {
      HashSet<Symbol> ret = new HashSet<Symbol>();
      List<List<IndexRange>> splitedRanges = SplitLogicalCharRanges(txt, numsymbols, logicalCharRanges);
      foreach (List<IndexRange> lcr in splitedRanges)
      {
        List<Symbol> symbols = ParseSection(txt, dbAccount, numsymbols, lcr);
        if(symbols.xCount() > 0)
          ret.xAddRange(symbols);
      }
      
      return ret;
    }

    private static List<Symbol> ParseSection(string txt, string dbAccount, List<WildcardSymbol> numsymbols, List<IndexRange> logicalCharRanges)
    {
      List<Symbol> list = new List<Symbol>();
      // Each start range i is paired with each later end range n, which produces overlapping
      // candidates.
      for (int i = 0; i < logicalCharRanges.Count; i++)
      {
        int index = logicalCharRanges[i].Start;
        for (int n = i; n < logicalCharRanges.Count; n++)
        {
          int length = logicalCharRanges[n].NextStart - index;
          if (length > 30)
          {//闲到长度电脑性能会变低, 所以规定长度为30, 如果说对结果没什么影响可以修改
            break;
          }

          string mix = txt.Substring(index, length);
          string mixReplaced = ReplaceNumWithWildcardText(txt, index, length, numsymbols, mix);

          // Both the number-replaced text and the original span are passed, so the span is looked
          // up in both forms.
          List<SynonymEntity> symbols = LoadSynonyms(mixReplaced, dbAccount, txt, index, length, mix);

          if (!symbols.xIsNullOrEmpty())
          {
            SynonymSymbol symbol = new SynonymSymbol(mix, index, null, symbols);
            list.Add(symbol);
          }
        }
      }

      return list;
    }

    private static List<SynonymEntity> LoadSynonyms(string mix, string dbAccount, string txt, int index, int length, string mixOriginal = null)
    {
      List<SynonymEntity> list = SynonymEntityEx.GetReplaceableSynonyms2(mix, txt, index, length, dbAccount);

      if(mixOriginal != null && mixOriginal != mix)
      {
        list.xUnion(SynonymEntityEx.GetReplaceableSynonyms2(mixOriginal, txt, index, length, dbAccount));
      }

      if (list == null)
        list = new List<SynonymEntity>();

      return list.Distinct().ToList();
    }

    /// <summary>
    /// Each section runs from the previous cut up to and including the range that holds the break
    /// punctuation, because the cut index is the first range starting after it. For example, ranges
    /// starting at 0, 1 and 2 with a break at 1 give sections [0, 1] and [2].
    /// </summary>
    private static List<List<IndexRange>> SplitLogicalCharRanges(string txt, List<WildcardSymbol> numsymbols, List<IndexRange> lcrs)
    {
      List<List<IndexRange>> sections = new List<List<IndexRange>>();
      List<int> numsymbolBreakIndexes = FindNumsymbolBreakIndexes(txt, numsymbols, lcrs);
      lcrs = lcrs.xClone();

      int lastIndex = 0;
      foreach (int index in numsymbolBreakIndexes)
      {
        int i = IndexOfFirstGreaterThan(lcrs, index, lastIndex);
        sections.Add(lcrs.xCopy(lastIndex, i - lastIndex));
        lastIndex = i;
      }

      if (lastIndex < lcrs.Count)
      {
        sections.Add(lcrs.xCopy(lastIndex, -1));
      }
      return sections;
    }

    private static int IndexOfFirstGreaterThan(List<IndexRange> lcrs, int index, int guessIndex)
    {
      for (int i = guessIndex; i < lcrs.Count; i++)
      {
        if (lcrs[i].Start > index)
          return i;
      }
      return lcrs.Count; //找不到则返回数组长度
    }

    private static List<int> FindNumsymbolBreakIndexes(string txt, List<WildcardSymbol> numsymbols, List<IndexRange> lcrs)
    {
      List<int> ret = new List<int>();

      List<IndexRange> numCharList = FindExactNumChar(numsymbols, lcrs);

      foreach(IndexRange ir in numCharList)
      {
        // Only single-character winners that are punctuation become breaks. A decimal point inside
        // a number was already covered by the longer number range.
        if (ir.Length == 1 && char.IsPunctuation(txt[ir.Start]))
          ret.Add(ir.Start);
      }
      return ret;
    }

    /// <summary>
    /// Merges number ranges with character ranges and keeps a non-overlapping cover. After sorting,
    /// a range is kept only if it starts at or after the end of the last kept one. As a result, a
    /// number spanning several characters displaces the character ranges it covers.
    /// </summary>
    private static List<IndexRange> FindExactNumChar(List<WildcardSymbol> numsymbols, List<IndexRange> combineIndexes)
    {
      List<IndexRange> ret = new List<IndexRange>();

      List<IndexRange> unionCombinedIndexes = numsymbols.Select(_ => new IndexRange(_.StartIndex, _.Length)).ToList();
      unionCombinedIndexes.AddRange(combineIndexes);
      unionCombinedIndexes.Sort((l, r) =>
      { //合并之后长的会在前面, 短的会在后面
        int a = l.Start.CompareTo(r.Start);
        if (a == 0)
          a = r.Length.CompareTo(l.Length);

        return a;
      });

      int lastEnd = -1;
      foreach(IndexRange ir in unionCombinedIndexes)
      {
        if(ir.Start >= lastEnd)
        {
          ret.Add(ir);
          lastEnd = ir.NextStart;
        }
      }

      return ret;
    }


    /// <summary>
    /// Only the first number lying wholly inside the span is replaced. For example, for span 'buy
    /// 3' at 0 with a number '3' at 4, left is 'buy ', right is empty, and the result is 'buy '
    /// followed by the wildcard's display text.
    /// </summary>
    private static string ReplaceNumWithWildcardText(string txt, int start, int length, List<WildcardSymbol> numsymbols, string defaultValue)
    {
      WildcardSymbol ns = FindContainedNumSymbol(start, length, numsymbols);
      if (ns != null)
      {
        string left = txt.Substring(start, ns.StartIndex - start);

        int toCutIndex = ns.StartIndex + ns.MatchText.Length;
        int rightLength = start + length - toCutIndex;
        string right = txt.Substring(toCutIndex, rightLength);

        defaultValue = left + ns.GetDisplayText() + right;
      }
      return defaultValue;
    }

    private static WildcardSymbol FindContainedNumSymbol(int start, int length, List<WildcardSymbol> numsymbols)
    {
      int end = start + length;
      foreach (WildcardSymbol ns in numsymbols)
      {
        // A number counts only when it lies fully inside [start, start + length); partial overlaps
        // are ignored.
        if (ns.StartIndex >= start && ns.NextIndex <= end)
          return ns;
      }
      return null;
    }

    /// <summary>
    /// Returns the index of the first punctuation at or after start that does not begin a number
    /// string, or -1 when there is none. When a number is found, the search recurses from just past
    /// it.
    /// </summary>
    private static int FindPunctuationat(string txt, int start)
    {
      int ret = -1;
      for (int i = start; i < txt.Length; i++)
      {
        char c = txt[i];
        if (char.IsPunctuation(c))
        {
          string val = NumberConverter.GetNumberString(txt, i, false);
          if (string.IsNullOrEmpty(val))
          {
            ret = i;
          }
          else
          {
            ret = FindPunctuationat(txt, i + val.Length);
          }
          break;
        }
      }
      return ret;
    }
  }
}
