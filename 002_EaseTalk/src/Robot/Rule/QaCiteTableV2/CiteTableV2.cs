using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using EaseTalk.HistoryChatRecord;
using EaseTalk.RobotV2;
using EaseTalkClientServerShare.Entity;
using ErenLib;
using ErenLib.Extensions;

namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    /// <summary>
    /// One database account's answer table: its V2 rules, and the smart answers learned from the
    /// question/answer pairs of its chats (local, from the chat record store) and the synced ones
    /// (QuestionAnswersEntity), indexed by the words of their questions. It is filled on first use.
    /// </summary>
    class CiteTableV2
    {
        readonly string _dbAccount;
        readonly object _syn = new object();
        ConcurrentDictionary<string, RobotRuleEntityV2> _rules = new ConcurrentDictionary<string, RobotRuleEntityV2>();
        ConcurrentDictionary<string, WordCiteData> _words = new ConcurrentDictionary<string, WordCiteData>();
        SmartAnswerHelper _smartHelper;
        bool _made;

        public CiteTableV2(string dbAccount)
        {
            _dbAccount = dbAccount;
            _smartHelper = new SmartAnswerHelper(this);
        }

        /// <summary>
        /// Loads the account's rules; with withQas (or when the table was never filled) the learned
        /// QAs are read again too, from the chat record store and the synced records.
        /// </summary>
        public void MakeMatchingProcess(bool withQas)
        {
            lock (_syn)
            {
                var rules = new ConcurrentDictionary<string, RobotRuleEntityV2>();
                foreach (var rule in RobotRuleEntityV2Ex.LoadEntity(_dbAccount).xSafeForEach())
                {
                    rules[rule.EntityId] = rule;
                }
                _rules = rules;

                if (withQas || !_made)
                {
                    _words = new ConcurrentDictionary<string, WordCiteData>();
                    _smartHelper = new SmartAnswerHelper(this);
                    foreach (var qa in CiteTableManagerV2.ConvertChatRecToQasV2(_dbAccount))
                    {
                        _smartHelper.AddLocalQa(qa);
                    }
                    foreach (var qa in QasV2EntityHelper.ReadFromDb(_dbAccount))
                    {
                        _smartHelper.AddSynableQa(qa);
                    }
                }
                _made = true;
            }
        }

        void MakeIfNeed()
        {
            if (!_made) MakeMatchingProcess(true);
        }

        public WordCiteData GetOrCreateWordCiteData(string w)
        {
            return _words.GetOrAdd(w, x => new WordCiteData());
        }

        /// <summary>A new pair of the chat record store is learned (a table not filled yet reads it with the rest).</summary>
        public void HandleDBDataQaChanged(QuestionAnswerPair pair)
        {
            lock (_syn)
            {
                if (!_made)
                {
                    MakeMatchingProcess(true);
                    return;
                }
                var qa = CiteTableManagerV2.ToQasV2(pair);
                if (qa != null) _smartHelper.AddLocalQa(qa);
            }
        }

        public void AddOrUpdateRule(RobotRuleEntityV2 rule)
        {
            MakeIfNeed();
            _rules[rule.EntityId] = rule;
        }

        public void RemoveRule(RobotRuleEntityV2 rule)
        {
            MakeIfNeed();
            _rules.xTryRemove(rule.EntityId);
        }

        /// <summary>A shop-wide shortcut answers its title as a rule does: the title is its question, the text its answer.</summary>
        public void AddOrUpdateGlobalRuleSingle(ShortcutEntity entity)
        {
            var rule = new RobotRuleEntityV2 { EntityId = entity.EntityId, DbAccount = entity.DbAccount, Intention = entity.Title };
            rule.SetQuestions(new List<string> { entity.Title });
            rule.SetAnswersV3(new List<AnswerWithImage> { new AnswerWithImage { Answer = entity.Text, ImageName = entity.ImageName } });
            if (entity.IsDeleted) RemoveRule(rule);
            else AddOrUpdateRule(rule);
        }

        /// <summary>The rules that answer the question (normalized) as a whole.</summary>
        public HashSet<RobotRuleEntityV2> GetMatchedRuleForRightPanel(string question, HashSet<long> contextNumiid, HashSet<long> contextCatId)
        {
            MakeIfNeed();
            return _rules.Values.Where(r => r.GetQuestionMatchScore(question) == 1).Create();
        }

        /// <summary>Rules with a score above minScore, as answer candidates (one random answer each).</summary>
        List<SmartAnswerMatchInfo> GetRuleMatches(string input, double minScore)
        {
            var question = RobotRuleEntityV2.NormalizeQuestionString(input);
            var list = new List<SmartAnswerMatchInfo>();
            foreach (var rule in _rules.Values)
            {
                var score = rule.GetQuestionMatchScore(question);
                if (score > minScore)
                {
                    list.Add(new SmartAnswerMatchInfo
                    {
                        Rule = rule,
                        AnswerWithImg = rule.xGetOneRandomAnswer() ?? new AnswerWithImage(),
                        QuestionMatchScore = score,
                        IsRuleFullMatched = score == 1,
                    });
                }
            }
            return list;
        }

        List<SmartAnswerMatchInfo> GetLearnedAnswers(string input, Dictionary<long, double> contextNumiid, int count)
        {
            var wdict = EaseTalk.AI.WordSplitterNs.WordSpliter.Split(input, true, true).ToDictionary(kv => kv.Key, kv => kv.Value.Count);
            if (wdict.Count == 0) return new List<SmartAnswerMatchInfo>();
            lock (_syn)
            {
                return _smartHelper.GetSmartAnswers(wdict, null, contextNumiid, count);
            }
        }

        /// <summary>
        /// The answers for a buyer: rules that answer the whole question first, then the learned
        /// answers of similar questions, at most count (added to list).
        /// </summary>
        public List<SmartAnswerMatchInfo> GetAnswersForCustomer(string input, Dictionary<long, double> contextNumiid, Dictionary<long, double> contextCatId, int count, List<SmartAnswerMatchInfo> list)
        {
            MakeIfNeed();
            list.AddRange(GetRuleMatches(input, 0.999));
            list.AddRange(GetLearnedAnswers(input, contextNumiid, count));
            return SmartAnswerMatchInfo.SortAndRemoveDuplicated(list, count);
        }

        /// <summary>The rules that answer the whole question.</summary>
        public List<SmartAnswerMatchInfo> GetSugestionQuestionItemOfCustomer(string input, Dictionary<long, double> contextNumiid, Dictionary<long, double> contextCatId)
        {
            MakeIfNeed();
            return GetRuleMatches(input, 0.999);
        }

        /// <summary>For the rule test window: every rule the question touches, and the learned answers.</summary>
        public List<SmartAnswerMatchInfo> GetTestModeAnswersV2(string input, Dictionary<long, double> contextNumiid, Dictionary<long, double> contextCatId)
        {
            MakeIfNeed();
            var list = GetRuleMatches(input, 0);
            list.AddRange(GetLearnedAnswers(input, contextNumiid, 10));
            return list.OrderByDescending(x => x.QuestionMatchScore).ToList();
        }

        /// <summary>Rule questions and learned questions that hold the typed text.</summary>
        public IEnumerable<Item4Show> GetInputSugestion(string input, Dictionary<long, double> contextNumiid, int count)
        {
            MakeIfNeed();
            var text = RobotRuleEntityV2.NormalizeQuestionString(input);
            if (string.IsNullOrEmpty(text)) return new List<Item4Show>();
            var ruleItems = _rules.Values.SelectMany(r => (r.GetQuestions() ?? new List<string>())
                .Where(q => RobotRuleEntityV2.NormalizeQuestionString(q).Contains(text))
                .Select(q => new Item4Show { Question = q, Answer = r.GetAnswersV3()?.FirstOrDefault()?.Answer }));
            List<QasV2> local;
            lock (_syn) local = _smartHelper.GetLocalQass();
            var qaItems = local.Where(qa => RobotRuleEntityV2.NormalizeQuestionString(qa.GetQuestionString()).Contains(text))
                .Select(qa => new Item4Show { Question = qa.GetQuestionString(), Answer = qa.Answers.LastOrDefault()?.Answer.xToString("", true) });
            return ruleItems.Concat(qaItems).Take(count).ToList();
        }

        /// <summary>The number of QAs learned from the local chats.</summary>
        public int GetCountInSetSum()
        {
            return _smartHelper.GetLocaQaCount();
        }

        public List<QasV2> DumpLeftQas()
        {
            MakeIfNeed();
            lock (_syn) return _smartHelper.GetLocalQass();
        }

        public List<QasV2> DumpRightQas()
        {
            MakeIfNeed();
            lock (_syn) return _smartHelper.GetSynableQass();
        }
    }
}
