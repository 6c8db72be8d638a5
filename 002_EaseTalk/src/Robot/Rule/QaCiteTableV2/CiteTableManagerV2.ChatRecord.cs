using System.Collections.Generic;
using System.Linq;
using EaseTalk.Common.Account;
using EaseTalk.HistoryChatRecord;

namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    /// <summary>
    /// The learned QAs read from the chat record store, by database account.
    /// </summary>
    partial class CiteTableManagerV2
    {
        /// <summary>The database accounts of the sellers the chat record store holds chats of.</summary>
        public static List<string> GetAllAccountsFromFiles()
        {
            return ChatRecordManager.GetSellers().Select(AccountHelper.GetDbAccount).Distinct().ToList();
        }

        /// <summary>
        /// One QasV2 for each question the store holds pairs of for the account's sellers, the
        /// answers of the pairs asking it merged in (as SmartAnswerHelper.AddLocalQa does: the same
        /// answer counts one more use); pairs without a question or an answer line are left out.
        /// </summary>
        public static List<QasV2> ConvertChatRecToQasV2(string dbAccount)
        {
            var list = new List<QasV2>();
            var byKey = new Dictionary<string, QasV2>();
            foreach (var seller in ChatRecordManager.GetSellers().Where(s => AccountHelper.GetDbAccount(s) == dbAccount))
            {
                foreach (var dialog in ChatRecordManager.GetDialogs(seller, null))
                {
                    foreach (var pair in dialog.QuestionAnswerPairs)
                    {
                        var qa = ToQasV2(pair);
                        if (qa == null) continue;
                        var key = qa.GetQasKey();
                        if (byKey.TryGetValue(key, out var old))
                        {
                            old.MergeAnswers(qa.Answers[0], true);
                        }
                        else
                        {
                            byKey[key] = qa;
                            list.Add(qa);
                        }
                    }
                }
            }
            return list;
        }

        internal static QasV2 ToQasV2(QuestionAnswerPair pair)
        {
            var qa = new QasV2(pair);
            return qa.Questions.Length > 0 && qa.Answers[0].Answer.Length > 0 ? qa : null;
        }
    }
}
