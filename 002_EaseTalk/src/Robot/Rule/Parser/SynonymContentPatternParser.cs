/*
 * Expands a question pattern into the concrete phrases it can match. ReplaceWithSynonyms parses
 * the text into symbol chains and turns each chain into every concatenation of its pieces'
 * alternatives. It then sets aside entries carrying the forbidden marker and strips escaping
 * backslashes. The other public methods walk the same chains, one to gather wildcard symbols and
 * one to gather, recursively, the synonym entities a synonym's content refers to. Every chain is
 * read by following PreSymbol from its last symbol back to its first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using ErenLib.Extensions;
using EaseTalk.Robot.Synonym;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Rule.Parser
{
  partial class SynonymContentPatternParser
  {
    public static List<string> ReplaceWithSynonyms(string txt, string dbAccount, out List<string> fobiddens)
    {
      List<string> synonymPatterns = new List<string>();
      List<Symbol> topSymbols = QuestionPatternSelectorParser.Parse(txt, dbAccount, 0, txt);
      foreach(Symbol symbol in topSymbols)
      {
        synonymPatterns.AddRange(LoadSynonyms(symbol));
      }
      // Forbidden entries are separated before escapes are stripped, so the forbidden and kept
      // phrases are compared in their escaped form.
      synonymPatterns = ReslovePlainText(synonymPatterns, out fobiddens);
      RemoveDuplicated(fobiddens);
      RemoveDuplicated(synonymPatterns);
      return synonymPatterns;
    }

    public static void Test()
    {
    }

    public static HashSet<WildcardSymbol> ReslovePlainText(string txt, string dbAccount)
    {
      Dictionary<string, WildcardSymbol> wildcards = new Dictionary<string, WildcardSymbol>();
      List<Symbol> topSymbols = QuestionPatternSelectorParser.Parse(txt, dbAccount, 0, txt);
      foreach(Symbol symbol in topSymbols)
      {
        CollectWildcards(symbol, wildcards);
      }
      return HashSetEx.Create(wildcards.Values);
    }

    private static void CollectWildcards(Symbol symbol, Dictionary<string, WildcardSymbol> wildcards)
    {
      while(symbol != null)
      {
        if(symbol is WildcardSymbol)
        {
          WildcardSymbol wildcard = symbol as WildcardSymbol;
          // Entries are keyed by display text, and the walk runs from the chain's end toward its
          // start, so for a repeated text the wildcard nearest the start is kept.
          wildcards[wildcard.GetDisplayText()] = wildcard;
        }
        symbol = symbol.PreSymbol;
      }
    }

    /// <summary>
    /// This is recursive: each synonym found in the content is expanded again through LoadEntities,
    /// so the result includes synonyms of synonyms. Only SynonymSymbols lying directly on a chain
    /// are followed, not those nested in select symbols.
    /// </summary>
    public static List<SynonymEntity> LoadRelatedSynonyms(SynonymEntity synonym, bool includeSelf = true)
    {
      List<SynonymEntity> ret = new List<SynonymEntity>();
      if(includeSelf)
        ret.Add(synonym);
      List<Symbol> topSymbols = QuestionPatternSelectorParser.Parse(synonym.Content, synonym.DbAccount, 0, synonym.Content);
      foreach(Symbol symbol in topSymbols)
      {
        ret.AddRange(LoadSynonymEntities(symbol));
      }
      ret = ret.Distinct().ToList();
      return ret;
    }

    private static List<SynonymEntity> LoadSynonymEntities(Symbol symbol)
    {
      List<SynonymEntity> ret = LoadEntities(symbol);
      symbol = symbol.PreSymbol;
      while(symbol != null)
      {
        List<SynonymEntity> parts = LoadEntities(symbol);
        ret.AddRange(parts);
        symbol = symbol.PreSymbol;
      }

      return ret;
    }

    private static List<SynonymEntity> LoadEntities(Symbol symbol)
    {
      List<SynonymEntity> ret = new List<SynonymEntity>();
      if(symbol is SynonymSymbol)
      {
        List<SynonymEntity> synonyms = (symbol as SynonymSymbol).Synonyms;
        foreach(SynonymEntity e in synonyms)
        {
          ret.AddRange(LoadRelatedSynonyms(e, true));
        }
      }

      return ret;
    }

    /// <summary>
    /// Builds the product of the chain's alternatives in text order: the last symbol's strings seed
    /// the result, and each earlier symbol's strings are put in front. For pieces [a|b] then [x|y]
    /// the result is ax, ay, bx, by. If any piece yields no strings, the whole product is empty.
    /// </summary>
    private static List<string> LoadSynonyms(Symbol symbol)
    {
      List<string> ret = LoadStrings(symbol);
      symbol = symbol.PreSymbol;
      while(symbol != null)
      {
        List<string> parts = LoadStrings(symbol);
        ret = Unite(parts, ret);
        symbol = symbol.PreSymbol;
      }
      
      return ret;
    }

    private static List<string> LoadStrings(Symbol symbol)
    {
      List<string> ret = new List<string>();
      if(symbol is SynonymSymbol)
      {
        List<SynonymEntity> synonyms = (symbol as SynonymSymbol).Synonyms;
        foreach(SynonymEntity e in synonyms)
        {
          ret.AddRange(e.GetContents());
        }

        ret = ret.Distinct().ToList();
      }
      else if(symbol is WildcardSymbol)
      {
        ret.Add((symbol as WildcardSymbol).GetDisplayText());
      }
      else if(symbol is PlainTextSymbol)
      {
        ret.Add(symbol.MatchText);
      }
      else if(symbol is SelectOneOrZeroSymbol)
      {
        // The empty alternative makes the group optional. For example, an optional 'very' gives ''
        // and 'very', so a following 'good' expands to 'good' and 'verygood'.
        ret.Add("");
        SelectOneOrZeroSymbol s = symbol as SelectOneOrZeroSymbol;
        foreach(Symbol childSymbol in s.CompoudSymbols)
        {
          ret.AddRange(LoadSynonyms(childSymbol));
        }
      }
      else if(symbol is SelectOneSymbol)
      {
        SelectOneSymbol s = symbol as SelectOneSymbol;
        foreach(Symbol childSymbol in s.CompoudSymbols)
        {
          ret.AddRange(LoadSynonyms(childSymbol));
        }
      }
      
      // Any other symbol type yields an empty list, which empties the whole product in
      // LoadSynonyms.
      return ret;
    }

    private static List<string> Unite(List<string> l, List<string> r)
    {
      List<string> ret = new List<string>();
      foreach(string i in l)
      {
        foreach(string j in r)
        {
          ret.Add(i + j);
        }
      }
      return ret;
    }

    private static List<string> ReslovePlainText(List<string> l, out List<string> fobidden)
    {
      HashSet<string> set = new HashSet<string>();
      fobidden = new List<string>();
      foreach(string txt in l)
      {
        // Marked entries lose their first character and go to the forbidden list; other entries
        // are kept once each.
        if(txt.StartsWith(GetFobiddenString()))
          fobidden.Add(txt.Substring(1));
        else if(!set.Contains(txt))
          set.Add(txt);
      }

      fobidden = fobidden.Distinct().ToList();
      foreach(string txt in fobidden)
      {
        if(set.Contains(txt))
        {
          set.Remove(txt);
        }
      }

      // A forbidden phrase is dropped when it occurs inside any kept phrase. For example,
      // forbidden 'ab' is dropped if 'cabd' is kept.
      fobidden.RemoveAll(x => set.Any(_ => _.Contains(x)));
      
      return set.ToList();
    }

    private static void RemoveDuplicated(List<string> txts)
    {
      for (int i = 0; i < txts.Count; i++)
      {
        txts[i] = RemoveDuplicated(txts[i]);
      }
    }

    /// <summary>
    /// A backslash followed by punctuation is replaced by that punctuation, so 'a\?b' becomes 'a?b'
    /// and a doubled backslash becomes one. A backslash before any other character, or at the end,
    /// stays.
    /// </summary>
    private static string RemoveDuplicated(string txt)
    {
      // An empty phrase is returned as it is.
      if (txt.Length == 0)
        return txt;

      StringBuilder sb = new StringBuilder(txt.Length);
      int i = 0;
      // Stopping one short of the end keeps the lookahead at i + 1 inside the string. The last
      // character is appended afterwards unless an escape pair consumed it.
      while (i < txt.Length - 1)
      {
        char c = txt[i];
        if (c == '\\')
        {
          char next = txt[i + 1];
          if (char.IsPunctuation(next))
          {
            sb.Append(next);
            i++;
            i++;
            continue;
          }
        }
        sb.Append(c);
        i++;
      }
      if (i < txt.Length)
        sb.Append(txt[txt.Length - 1]);

      return sb.ToString();
    }
  }
}
