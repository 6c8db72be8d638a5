using System;
using System.Collections.Generic;
using EaseTalkClientServerShare.Entity;
using EaseTalk.Common;
using EaseTalk.Common.Account;

namespace EaseTalk.Robot.Synonym
{
    /// <summary>
    /// The other names callers use for the synonym lookups and the synonym-changed event.
    /// </summary>
    public static partial class SynonymEntityEx
    {
        public static event EventHandler<SynonymChangedEventArgs> SynonymChanged
        {
            add { EvSynonymChanged += value; }
            remove { EvSynonymChanged -= value; }
        }

        public static event EventHandler<SynonymChangedEventArgs> OnSynonymChanged
        {
            add { EvSynonymChanged += value; }
            remove { EvSynonymChanged -= value; }
        }

        public static void SubscribeSynonymChanged(EventHandler<SynonymChangedEventArgs> handler) => EvSynonymChanged += handler;

        /// <summary>
        /// The synonyms indexed under a window of a text (with the synonyms whose except words
        /// cover the window left out).
        /// </summary>
        public static List<SynonymEntity> GetReplaceableSynonyms2(string word, string text, int index, int length, string dbAccount) => GetMatchedSynonyms(word, text, index, length, dbAccount);

        /// <summary>The synonym with this meaning, or null.</summary>
        public static SynonymEntity GetSynonym(this string meaning, string dbAccount) => FindByMeaning(meaning, dbAccount);

        public static SynonymEntity xGetSynonymEntity(this string meaning, string dbAccount) => FindByMeaning(meaning, dbAccount);

        /// <summary>The phrasings of the synonym's content.</summary>
        public static List<string> GetContents(this SynonymEntity a) => GetWords(a);

        /// <summary>Pattern → rule, for the patterns that use the synonym.</summary>
        public static Dictionary<string, RobotRuleEntity> GetCitingPatternRules(this SynonymEntity a) => EaseTalk.Robot.Rule.RobotRuleEntityEx.GetRuleMatchSynonymCatalog(a);

        /// <summary>
        /// "添加到同档": copies the synonym group into the seller's own synonym tree (under its
        /// root), unless the seller has a group of that meaning already.
        /// </summary>
        public static void SaveToDbAsMasterSynonyms(string seller, SynonymEntity synonym)
        {
            AddToSellerSynonyms(seller, synonym.Meaning, synonym.Content);
        }

        /// <summary>
        /// "停用缩略语": keeps the word as a synonym group of its own in the seller's synonym tree,
        /// so the word is no longer taken for another group; nothing when it is one already.
        /// </summary>
        public static void xAddToBackupSynonymDb(string seller, string word)
        {
            if (string.IsNullOrWhiteSpace(word)) return;
            AddToSellerSynonyms(seller, word, word);
        }

        private static void AddToSellerSynonyms(string seller, string meaning, string content)
        {
            var dbAccount = AccountHelper.GetDbAccount(seller);
            if (ExistsMeaning(meaning, dbAccount)) return;
            var synonym = EntityHelper.Create<SynonymEntity>(dbAccount);
            synonym.Meaning = meaning;
            synonym.Content = content;
            var accessor = new SynonymDbAccessor(dbAccount);
            accessor.HandleNodeAppendAddRm(synonym, accessor.Root.EntityId);
        }
    }
}
