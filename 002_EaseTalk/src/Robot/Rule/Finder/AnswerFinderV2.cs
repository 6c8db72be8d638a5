/*
 * Finds answers to a customer's question on behalf of a seller, in two kinds: smart answers for
 * the whole joined question, and full matches looked up line by line. GetAnswersOfSellerAsync runs
 * GetAnswersOfSeller on a task, which builds a CacheKey from the statements and seller and lets
 * the shared static cache supply the AnswerOfSeller, filled through CiteTableManagerV2 and
 * GetQuestionInfoV2FullMatch. AnswerOfSeller then lets the caller list full matches the smart
 * answers do not already cover.
 */
using ErenLib.Collection;
using ErenLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Robot.Rule.QaCiteTableV2;
using EaseTalk.Common;
using System.Threading.Tasks;
using EaseTalk.Common.Account;

namespace EaseTalk.Robot.Rule.Finder
{
    public class AnswerFinderV2
    {
        #region statics

        public class AnswerOfSeller
        {
            public List<SmartAnswerMatchInfo> Smarts;
            public List<QuestionAndAnswerWithImage> FullMatchs;
            /// <summary>
            /// Set through the out parameter of GetQuestionInfoV2FullMatch when the answers are
            /// built; false until then.
            /// </summary>
            public bool IsAllSingleLineQuestionHasAnswer;
            public AnswerOfSeller()
            {
                Smarts = new List<SmartAnswerMatchInfo>();
                FullMatchs = new List<QuestionAndAnswerWithImage>();
                IsAllSingleLineQuestionHasAnswer = false;
            }

            /// <summary>
            /// The full matches the robot tab lists beside the smart answers: each answer once, and
            /// only when no smart answer gives it and no rule among them holds it.
            /// </summary>
            public IEnumerable<QuestionAndAnswerWithImage> FullMatchsNotInSmarts
            {
                get
                {
                    // The answers already listed: those the smart answers give or their rules hold, then each full match's own.
                    var listed = new HashSet<string>(Smarts.xSafeForEach().SelectMany(s => (s.Rule?.GetAnswersV3()).xSafeForEach()
                        .Select(a => CiteTableManagerV2.FixAnswerContentForStoreSeries(a.Answer)).Append(s.AnswerWithImg.Answer)));
                    // HashSet.Add returns false for an answer already present, so this drops full
                    // matches whose answer the smart answers cover, and later full matches
                    // repeating an earlier one; ToList runs the filter once, so a second
                    // enumeration never meets an already filled set. Example: smart answers giving
                    // A, full matches A, B, B yield just B. Only rule answers pass through
                    // FixAnswerContentForStoreSeries; the others are compared as they are.
                    return FullMatchs.xSafeForEach().Where(f => listed.Add(f.Awi.Answer)).ToList();
                }
            }
        }
        public class QuestionAndAnswerWithImage
        {
            public string Question;
            public AnswerWithImage Awi;
        }
        private class CacheKey : IEquatable<CacheKey>
        {
            private List<EaseTalk.HistoryChatRecord.Statement> _statements; private string _seller; private int _hashCode;
            /// <summary>
            /// Hash from the list object plus the seller; equality compares the seller and the list
            /// contents with xEquals.
            /// </summary>
            public CacheKey(List<EaseTalk.HistoryChatRecord.Statement> statements, string seller) { _statements = statements; _seller = seller; _hashCode = _statements.GetHashCode() + _seller.GetHashCode(); }
            public override int GetHashCode() { return _hashCode; }
            public bool Equals(CacheKey other) { return _seller == other._seller && _statements.xEquals(other._statements); }
        }
        private static ErenLib.Collection.Cache<CacheKey, AnswerOfSeller> _cache = new ErenLib.Collection.Cache<CacheKey, AnswerOfSeller>(20, 5000);
        public static Task<AnswerOfSeller> GetAnswersOfSellerAsync(List<EaseTalk.HistoryChatRecord.Statement> qstms, string seller, int n, Dictionary<long, double> contextNumiid, Dictionary<long, double> contextCatId)
        {
            return TaskEx.Run(() => GetAnswersOfSeller(qstms, seller, n, contextNumiid, contextCatId));
        }
        /// <summary>
        /// Returns null when the statements or seller are empty, or when building the answers
        /// throws, in which case the exception is logged.
        /// </summary>
        private static AnswerOfSeller GetAnswersOfSeller(List<EaseTalk.HistoryChatRecord.Statement> qstms, string seller, int n, Dictionary<long, double> contextNumiid, Dictionary<long, double> contextCatId)
        {
            AnswerOfSeller answers = null;
            try
            {
                if (!qstms.xIsNullOrEmpty() && !seller.xIsNullOrEmpty())
                {
                    CacheKey key = new CacheKey(qstms, seller);
                    answers = _cache.GetValue(key, delegate()
                    {
                        AnswerOfSeller answersOfSeller = new AnswerOfSeller();
                        // All statement messages are joined and normalized into one question for
                        // the smart lookup; if that leaves nothing, Smarts keeps the empty list
                        // from the constructor.
                        string q = qstms.Select(x => x.Message).xToString();
                        q = RobotRuleEntityV2.NormalizeQuestionString(q);
                        string sellerCode = AccountHelper.GetSellerCodeFromSeller(seller);
                        if (!String.IsNullOrEmpty(q))
                        {
                            answersOfSeller.Smarts = CiteTableManagerV2.GetAnswersForCustomer(q, sellerCode, contextNumiid, contextCatId, n);
                        }
                        // Full matches are looked up whatever the joined question gave, since they
                        // work on each line of the statements separately.
                        answersOfSeller.FullMatchs = GetQuestionInfoV2FullMatch(qstms, sellerCode, contextNumiid, contextCatId, out answersOfSeller.IsAllSingleLineQuestionHasAnswer);
                        return answersOfSeller;
                    });
                }
            }
            catch (Exception ex)
            {
                ErenLib.Log.Exception(ex, "GetAnswersOfSeller 出错", "AnswerFinderV2#GetAnswersOfSeller");
            }
            return answers;
        }
        private static List<QuestionAndAnswerWithImage> GetQuestionInfoV2FullMatch(
            List<EaseTalk.HistoryChatRecord.Statement> qstms,//问题分行
            string sellerCode,
            Dictionary<long, double> contextNumiid,
            Dictionary<long, double> contextCatId,
            out bool isAllSingleLineQuestionHasAnswer
            )
        {
            List<QuestionAndAnswerWithImage> answers = new List<QuestionAndAnswerWithImage>();

            // Every line of every statement is normalized, blank results dropped and duplicates
            // removed, so each distinct line is looked up once; a null statement list gives no
            // lines.
            List<string> singlelines = qstms?.Select(x => x.MessageLines).SelectMany(x => x).Select(x => RobotRuleEntityV2.NormalizeString(x)).Where(x => !String.IsNullOrEmpty(x)).Distinct().ToList() ?? new List<string>();
            // Starts true and turns false at any line without an answer, so with no lines at all
            // it stays true. Example: lines hi, price, hi become hi and price; if only hi has an
            // answer, one pair comes back and the flag is false.
            isAllSingleLineQuestionHasAnswer = true;
            foreach (string one in singlelines)
            {
                AnswerWithImage oneAwi = CiteTableManagerV2.GetOneRandomAnsweOfQuestionFullMatch(one, sellerCode, contextNumiid, contextCatId);
                if (oneAwi != null)
                {
                    answers.Add(new QuestionAndAnswerWithImage() { Awi = oneAwi, Question = one });
                }
                else
                {
                    isAllSingleLineQuestionHasAnswer = false;
                }
            }
            return answers;
        }
        #endregion
    }
}
