/*
 * Builds weighted term frequencies for one QasV2: question words count three times, answer words
 * once, and each word's share of the weighted total is stored under the plain word. With several
 * answers, a per-answer frequency is also stored under an index-prefixed key, mixing that answer's
 * counts with the question's. Create is the only way to build an instance; it fills the table and
 * QuestionWords and returns every word seen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ErenLib;
using ErenLib.Extensions;

namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    public partial class TfOfQas
    {
        /// <summary>
        /// Holds overall values under plain words and per-answer values under MidName keys.
        /// </summary>
        private Dictionary<string, double> _tfDict;
        public string[] QuestionWords;
        const int WeightOfQuestionWord = 3;
        const int WeightOfAnswerWord = 1;
        private TfOfQas()
        {
            _tfDict = new Dictionary<string, double>();
        }
        public double GetTf(string word)
        {
            return _tfDict.xTryGetValue(word, 0);
        }
        public double GetTf(string word,int idx)
        {
            double tf;
            if (_tfDict.TryGetValue(MidName(idx, word), out tf))
                return tf;
            // Without a per-answer entry, index 0 falls back to the overall value and other
            // indexes get 0; with a single answer no per-answer keys exist.
            return idx == 0 ? GetTf(word) : 0;
        }

        private HashSet<string> CountWords(QasV2 tmp)
        {
            var dict = new Dictionary<string, int>();
            var tmpWordCount=new Dictionary<string, int>();
            var answerWordCounts = new List<Dictionary<string, int>>();
            var question = tmp.Questions.xToString(" ");
            tmpWordCount = AddOneTextToDict(dict, question, WeightOfQuestionWord);
            QuestionWords = tmpWordCount.Keys.Distinct().ToArray();
            foreach (var answer in tmp.Answers)
            {
                var answerStr = answer.Answer.xToString(" ");
                answerWordCounts.Add(AddOneTextToDict(dict, answerStr, WeightOfAnswerWord));
            }

            // E.g. question A B with answers A C and C gives A=3+1, B=3, C=1+1, so sum 9 and
            // TF(A)=4/9; with no words at all, 1d/0 is positive infinity but there is nothing to
            // scale.
            int sum = dict.Values.Sum();
            var invSum = 1d / sum;
            var preTfDict = new Dictionary<string, double>(dict.Count);
            foreach (var kv in dict)
            {
                preTfDict[kv.Key] = kv.Value * invSum;
            }
            var validSet=new HashSet<string>(dict.Keys);

            if (answerWordCounts.Count > 1)
            {
                //下面的计算会使得某个问句的频繁词
                //比如问句”你们在哪里“
                //答句三个：”我们在A部“”我们在B部“”我们在C部“
                //这里的结果就会被加权更大，所以粗略调整一下
                for (var kvIdx=0;kvIdx< answerWordCounts.Count;++kvIdx)
                {
                    var cur = answerWordCounts[kvIdx];
                    var len = cur.Sum(_ => _.Value);
                    // Continuing the example, answer 0 has counts A=1, C=1 and the question adds
                    // 6, so invLen is 1/8, 0@A=(1+3)/8=0.5 and 0@C=1/8.
                    var invLen = (double) 1 / (len + tmpWordCount.Sum(_ => _.Value));
                    foreach (var one in cur)
                    {
                        var word = one.Key;
                        var midName = MidName(kvIdx, word);
                        var cnt = one.Value;
                        if (tmpWordCount.ContainsKey(word))
                            cnt += tmpWordCount[word];
                        preTfDict[midName] = cnt * invLen;
                    }
                }
            }
            _tfDict = preTfDict;
            return validSet;
        }
        private string MidName(int idx,string word)
        {
            // Every index gets its own prefix, so per-answer values never replace the overall ones.
            return idx + "@" + word;
        }

        public static TfOfQas Create(QasV2 tmp,out HashSet<string> rtwords)
        {
            var @this = new TfOfQas();
            rtwords = @this.CountWords(tmp);
            return @this;
        }

        /// <summary>
        /// Adds each word's weighted count to the shared dict and returns this text's own counts.
        /// </summary>
        private Dictionary<string, int> AddOneTextToDict(Dictionary<string, int> dict, string text, int weight=1)
        {
            //注意返回值已经是乘了weight的结果。
            var wordPositions = EaseTalk.AI.WordSplitterNs.WordSpliter.Split(text, true, true);
            var curDict = new Dictionary<string, int>(wordPositions.Count);
            foreach (var kv in wordPositions)
            {
                var word = kv.Key;
                // The count is the number of positions the splitter reports for the word.
                var cnt = kv.Value.Count * weight;
                if (!dict.ContainsKey(word))
                {
                    dict[word] = cnt;
                }
                else
                {
                    dict[word] += cnt;
                }
                curDict[word] = cnt;
            }

            return curDict;
        }
    }
}
