/*
 * Tests one robot rule against chat history. The rule's question patterns and exception patterns
 * are parsed once, then each question statement from ChatRecordManager is matched against them. A
 * question text that hits a question pattern and no exception pattern becomes a
 * HistoryQuestionTestResult, and later statements with the same text only add a context to it.
 * Results are returned with the highest score first.
 */
using EaseTalk.HistoryChatRecord;
using EaseTalk.HistoryChatRecord.HistoryRecordViewer;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Robot.Rule.Finder;
using EaseTalk.Robot.Rule.Parser;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EaseTalk.Robot.Rule.Testor {
  public class HistoryQuestionTestResult {
    /// <summary>
    /// mlist must be non-empty, because Max throws on an empty sequence. GetHistorySentenceContext
    /// returns null before reaching here when nothing matched.
    /// </summary>
    public HistoryQuestionTestResult(HistorySentenceContext qc,List<PatternMatchSingleResult> mlist) {
      this.QuestionContexts = new List<HistorySentenceContext>() { qc };
      this.MatchInfo = this.CreateMatchInfoDictionary(mlist);
      this.Score = mlist.Max(x => x.Score);
    }
    public List<HistorySentenceContext> QuestionContexts {
      get;
      private set;
    }
    public double Score {
      get;
      private set;
    }
    public Dictionary<string, List<PatternMatchSingleResult>> MatchInfo {
      get;
      private set;
    }
    /// <summary>
    /// Groups matches by their pattern text. For example, results for patterns A, A, B give {A:
    /// [r1, r2], B: [r3]}.
    /// </summary>
    private Dictionary<string, List<PatternMatchSingleResult>> CreateMatchInfoDictionary(List<PatternMatchSingleResult> mlist) {
      var dict = new Dictionary<string, List<PatternMatchSingleResult>>();
      foreach (var item in mlist) {
        var key = item.Result.PatternText;
        if(!dict.ContainsKey(key)) {
          dict[key] = new List<PatternMatchSingleResult>();
        }
        dict[key].Add(item);
      }
      return dict;
    }
  }
  /// <summary>
  ///  单个规则测试用
  /// </summary>
  class OneRuleHistoryRecordHelper {
    public static List<HistoryQuestionTestResult> GetMatchedContent(RobotRuleEntity rule, out int found) {
      var count = 0;
      var rplist = PatternSymbolGraph.ParseManyFromPatternList(rule.GetQuestionPatterns(), rule.DbAccount);
      var explist = PatternSymbolGraph.ParseManyFromPatternList(rule.GetQuestionExceptPatterns(), rule.DbAccount);

      Dictionary<string, HistoryQuestionTestResult> dict = new Dictionary<string, HistoryQuestionTestResult>();
      // Results are keyed by question text, so repeated questions share one result. Unmatched
      // texts are never stored, so each repeat of one is evaluated again and counted again in
      // found.
      ChatRecordManager.TraverseTalkStatements((qstm, stm, dlg) => {
        if (dict.ContainsKey(qstm)) {
          dict[qstm].QuestionContexts.Add(new HistorySentenceContext(stm, dlg,-1));
        }
        else {
          var r = GetHistorySentenceContext(qstm, stm, dlg, rule.DbAccount, rplist, explist);
          ++count;
          if (r != null) dict[qstm] = r;
        }
      });
      found = count;
      var ret = dict.Values?.ToList();
      // Comparing r to l sorts in descending order, so the best-scoring question comes first.
      ret.Sort((l, r) => r.Score.CompareTo(l.Score));
      return ret;
    }

    private static HistoryQuestionTestResult GetHistorySentenceContext(
      string quStm,Statement statement,Dialog dialog,
      string dbcode,
      List<PatternSymbolGraph> rplist,List<PatternSymbolGraph> explist) {
      var qGraph = SymbolGraph.GetAndCache(quStm, dbcode);
      var matched=RobotRuleExactFinder.SearchGraphMatchedRules(qGraph, quStm, rplist);
      // A text is kept only if it matches some question pattern and no exception pattern. The
      // exception check runs only after a positive match.
      if (matched == null || matched.Count==0)
        return null;
      var exptMatched = RobotRuleExactFinder.SearchGraphMatchedRules(qGraph, quStm, explist);
      if(exptMatched != null && exptMatched.Count>0) 
        return null;
      var qc = new HistorySentenceContext(statement, dialog,-1);
      return new HistoryQuestionTestResult(qc, matched);
    }
  }
}
