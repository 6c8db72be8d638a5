/*
 * Answers synonym lookups for one account by substring-matching an input against each entity's
 * meaning or against its content strings. Each account gets two matchers, built from the database
 * on first use and cached in static dictionaries. All reads and builds of these dictionaries
 * happen under one shared lock. A static constructor subscribes to synonym change events, so
 * cached matchers are patched in place rather than reloaded.
 */
using EaseTalk.Common;
using EaseTalk.Robot.Synonym;
using EaseTalkClientServerShare.Entity;
using ErenLib.Misc;
using System.Collections.Generic;
using System.Linq;

namespace EaseTalk.Robot.InteliSense
{
    public class SynonymFinder
    {
        /// <summary>
        /// This single lock covers both dictionaries, the lazy builds and the change handler.
        /// </summary>
        private static object _initSynobj = new object();

        /// <summary>
        /// Maps an account id to a matcher keyed by each entity's meaning. The content dictionary
        /// below keys the same entities by each of their content strings.
        /// </summary>
        private static readonly Dictionary<string, StringMatcher<SynonymEntity>> _meaningFinderDict = new Dictionary<string, StringMatcher<SynonymEntity>>();
        private static readonly Dictionary<string, StringMatcher<SynonymEntity>> _contentFinderDict = new Dictionary<string, StringMatcher<SynonymEntity>>();

        /// <summary>
        /// return the entities those which meaning contains the <see cref="input"/>
        /// </summary>
        public static List<SynonymEntity> FindEntityByMeaningString(string input, string accountId)
        {
            lock (_initSynobj)
            {
                AssureMeaningFinder(accountId);

                return _meaningFinderDict[accountId].GetEntityWithKeyContains(input);
            }
        }

        /// <summary>
        /// return the entities those meaning contains the <see cref="input"/> OR those entity if whose content contains the <see cref="input"/>
        /// </summary>
        public static List<SynonymEntity> FindEntityByRepliedString(string input, string accountId)
        {
            var result = new List<SynonymEntity>();
            var r1 = FindEntityByMeaningString(input, accountId);
            if (r1 != null)
                result.AddRange(r1);
            // This second lookup takes the lock separately, so a change event can land between the
            // two searches. An entity whose meaning and content both match is added twice, because
            // the results are not de-duplicated.
            var r2 = FindEntityByContentString(input, accountId);
            if (r2 != null)
                result.AddRange(r2);

            return result;
        }

        /// <summary>
        /// Builds both matchers for the account ahead of time, so the first lookup does not pay the
        /// database load.
        /// </summary>
        public static void Init(string accountId)
        {
            lock (_initSynobj)
            {
                AssureMeaningFinder(accountId);
                AssureContentFinder(accountId);
            }
        }

        /// <summary>
        /// Runs once before first use of the class, so every later change to a synonym entity
        /// reaches the caches.
        /// </summary>
        static SynonymFinder()
        {
            SynonymEntityEx.SynonymChanged += SynonymEntityEx_SynonymChanged;
        }

        private static void SynonymEntityEx_SynonymChanged(object sender, SynonymChangedEventArgs e)
        {
            lock (_initSynobj)
            {
                UpdateMeaningFinder(e.Entity);
                UpdateContentFinder(e.Entity);
            }
        }

        /// <summary>
        /// returns the entities those content contains the <see cref="input"/>
        /// </summary>
        private static List<SynonymEntity> FindEntityByContentString(string input, string accountId)
        {
            lock (_initSynobj)
            {
                AssureContentFinder(accountId);

                return _contentFinderDict[accountId].GetEntityWithKeyContains(input);
            }
        }

        private static void AssureMeaningFinder(string accountId)
        {
            // Builds the matcher only once per account. Later changes arrive through the change
            // event, not through a reload.
            if (!_meaningFinderDict.ContainsKey(accountId))
            {
                var matcher = new StringMatcher<SynonymEntity>(false);
                DbHelper.Select<SynonymEntity>(x => matcher.Add(x.Meaning, x), accountId, true);

                _meaningFinderDict[accountId] = matcher;
            }
        }

        private static void AssureContentFinder(string accountId)
        {
            if (!_contentFinderDict.ContainsKey(accountId))
            {
                var matcher = new StringMatcher<SynonymEntity>(false);
                // One entity is added under every content string, so it can match through any of
                // them.
                DbHelper.Select<SynonymEntity>(x => x.GetContents().ForEach(y => matcher.Add(y, x)), accountId, true);

                _contentFinderDict[accountId] = matcher;
            }
        }

        private static void UpdateContentFinder(SynonymEntity entity)
        {
            // If the account's matcher is not built yet, nothing is changed here. A later build
            // loads the current rows from the database anyway.
            if (!_contentFinderDict.ContainsKey(entity.DbAccount))
                return;

            var finder = _contentFinderDict[entity.DbAccount];
            // Removes every key held by this entity first, so content strings that were edited
            // away stop matching before the current ones are re-added.
            finder.Remove(x => x.EntityId == entity.EntityId);
            if (!entity.IsDeleted)
            {
                entity.GetContents().ForEach(x => finder.Add(x, entity));
            }
        }

        private static void UpdateMeaningFinder(SynonymEntity entity)
        {
            if (!_meaningFinderDict.ContainsKey(entity.DbAccount))
                return;

            var finder = _meaningFinderDict[entity.DbAccount];
            finder.Remove(x => x.EntityId == entity.EntityId);
            if (!entity.IsDeleted)
            {
                finder.Add(entity.Meaning, entity);
            }
        }
    }
}
