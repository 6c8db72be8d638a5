/*
 * Keeps each account's stored question-answer set in step with the QAs built from its chat
 * records, running in the background after a successful database sync. The static constructor
 * hooks DbSyner.SynFinished, so calling the empty Init is enough to arm it. The handler allows one
 * run per _synMinute and starts UpdateDbAndSyn on a long-running task. For each account, the
 * stored list is pruned toward 1980 entries and both lists are sorted by update count, then latest
 * answer time. New chat QAs then fill free slots up to 2000, and stronger chat QAs replace or
 * merge into the weakest stored ones. AnswerV2 holds one answer taken from a chat pair and can be
 * cloned or merged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EaseTalk.Common;
using EaseTalk.Common.Db;
using EaseTalkClientServerShare.Entity;
using ErenLib;
using ErenLib.Extensions;

namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    class QaSyner
    {
        /// <summary>
        /// Minutes between runs: 180 plus RandomEx.Rand.Next(60), chosen once when the type
        /// initializes.
        /// </summary>
        static int _synMinute = 180 + RandomEx.Rand.Next(60);
        /// <summary>
        /// Set at type initialization, so even the first run waits a full _synMinute; it is reset
        /// just before each run starts.
        /// </summary>
        static DateTime _preCheckUploadQaTime = DateTime.Now;

        /// <summary>
        /// An explicit static constructor runs on the first access to any static member, and Init's
        /// body is empty, so calling Init does nothing but make this subscription.
        /// </summary>
        static QaSyner()
        {
            DbSyner.SynFinished += DbSynerOnSynFinished;
        }
        public static void Init() { }

        private static void DbSynerOnSynFinished(object sender, DbSyner.SynFinishedEventArgs synFinishedEventArgs)
        {
            // A failed sync, or either Params.Robot switch turned off, skips the run entirely.
            if (!synFinishedEventArgs.IsOk ||
                !Params.Robot.IsAutoLearn ||
                !Params.Robot.IsSynChatRec)
            {
                return;
            }
            if (!DateTimeEx.xIsTimeElapseMoreThanMinute(_preCheckUploadQaTime, _synMinute))
            {
                return;
            }
            // The timestamp is reset before the task starts, so further SynFinished events inside
            // the next window return early even while this run is still working.
            _preCheckUploadQaTime = DateTime.Now;
            Task.Factory.StartNew(UpdateDbAndSyn, TaskCreationOptions.LongRunning);
        }

        private static void UpdateDbAndSyn()
        {
            // Any exception is logged and ends the whole run; because the single write comes after
            // the account loop, a failure for one account also discards changes gathered for
            // earlier accounts.
            try
            {
                HashSet<QuestionAnswersEntity> changedList=new HashSet<QuestionAnswersEntity>();
                var accounts = CiteTableManagerV2.GetAllAccountsFromFiles();
                foreach (var account in accounts.xSafeForEach())
                {
                    var qadict = new Dictionary<QasV2, QuestionAnswersEntity>();
                    // qadict starts empty and is handed to ReadFromDb; later steps look up stored
                    // QAs in it to find the entity they must flag or rewrite.
                    var dbQas = QasV2EntityHelper.ReadFromDb(account, qadict);
                    var sevQas = CiteTableManagerV2.ConvertChatRecToQasV2(account);

                    // Pruning sorts the list by time itself, so it must come before the count sort
                    // below, which the two merge steps rely on.
                    dbQas = RemoveOldQasIfNeed(dbQas, account, qadict, changedList);

                    // Ascending order puts the weakest stored QAs at the front and the strongest
                    // chat QAs at the back, which is where both merge steps start walking.
                    SortQasByAnsCountIncrease(dbQas);
                    SortQasByAnsCountIncrease(sevQas);

                    var dbQasDict = ConvertQasListToDictionary(dbQas);

                    // Adding runs first and removes each QA it inserts from sevQas, so the update
                    // step only sees chat QAs that were not inserted as new.
                    AddNewQasFromSevIfCan(dbQas, sevQas, dbQasDict, account, changedList);
                    UpdateOldQasAnswersFromSevIfNeed(dbQas, sevQas, dbQasDict, account, changedList, qadict);
                }
                if (changedList.Count > 0)
                {
                    DbHelper.UpdateAllEntityContext(changedList.ToArray());
                    DbSyner.UploadAllDataNextTime();
                }
            }
            catch (Exception e)
            {
                Log.Exception(e, "处理更新数据时", Consts.TaskTagWork, 90);
            }
        }


        /// <summary>
        /// Pairs the strongest remaining chat QAs with the weakest stored ones and lets a chat QA
        /// win only when its AnswersUpdateCount is strictly higher.
        /// </summary>
        private static void UpdateOldQasAnswersFromSevIfNeed(List<QasV2> dbQas, List<QasV2> sevQas, Dictionary<string, QasV2> dbQasDict, string account, HashSet<QuestionAnswersEntity> changedList, Dictionary<QasV2, QuestionAnswersEntity> qadict)
        {
            // i advances only when a stored slot is replaced or rewritten; j moves to the next
            // weaker chat QA on every pass.
            for (int i = 0, j = sevQas.Count - 1; j >= 0 && i < dbQas.Count; --j)
            {
                var sevQa = sevQas[j];
                var dbQa = dbQas[i];
                // Once a chat QA is not stronger than dbQas[i], every later one is weaker or equal
                // and dbQas[i] can only grow, so no further pair can win and the loop breaks.
                if (sevQa.AnswersUpdateCount > dbQa.AnswersUpdateCount)
                {
                    var sevQaKey = sevQa.GetQasKey();
                    var dbQaKey = dbQa.GetQasKey();
                    // Key not stored yet: the weakest stored QA gives up its slot, its entity is
                    // marked deleted and a new entity is made for sevQa, so the stored count stays
                    // the same.
                    if (!dbQasDict.ContainsKey(sevQaKey))
                    {
                        dbQasDict.Remove(dbQaKey);

                        var entity = qadict.xTryGetValue(dbQa);
                        if (entity != null)
                        {
                            entity.IsDeleted = true;
                            changedList.Add(entity);
                        }

                        dbQasDict[sevQaKey] = sevQa;
                        var newEntity = QasV2EntityHelper.Convert2Entity(sevQa, account);
                        // Recording the new entity lets a later chat QA with the same key rewrite
                        // it in the else branch.
                        qadict[sevQa] = newEntity;
                        changedList.Add(newEntity);
                        ++i;
                    }
                    else
                    {
                        // oldDbQa may not be dbQa; it is whichever QA now holds this key, possibly
                        // one inserted earlier in this run.
                        var oldDbQa = dbQasDict[sevQaKey];
                        // Merges unless the stored QA already has at least as many answers and at
                        // least the same update count, and also has no older latest answer; e.g.
                        // stored 3 answers at count 5 against chat 2 answers at count 7 merges.
                        if (!(oldDbQa.Answers.Length >= sevQa.Answers.Length && oldDbQa.AnswersUpdateCount >= sevQa.AnswersUpdateCount) ||
                             oldDbQa.LastestAnswerTime < sevQa.LastestAnswerTime)
                        {
                            var newQa = MergeAnswer(oldDbQa, sevQa);
                            // Only a merge that NeedUpdateTo accepts rewrites the entity's Json
                            // and uses up the slot at i; otherwise the next chat QA is tried
                            // against the same stored QA.
                            if (newQa.NeedUpdateTo(oldDbQa))
                            {
                                var entity = qadict.xTryGetValue(oldDbQa);
                                if (entity != null)
                                {
                                    entity.Json = Util.SerializeWithTypeName(newQa);
                                    changedList.Add(entity);
                                }
                                ++i;
                            }
                        }
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns a new QasV2 that shares old's Questions array and gets a shallow copy of its
        /// Answers, so the AnswerV2 objects are shared with old; only Questions and Answers are set
        /// here.
        /// </summary>
        private static QasV2 MergeAnswer(QasV2 old, QasV2 @new)
        {
            //去重没有时间复杂度，用多少用多，重复就重复。如果硬要去重，要对每个OldAns都有一个Hashset，用ContextBasic做键，
            //流水账不停增大，复杂度就不停增加
            var mergedQa = new QasV2 { Questions = old.Questions, Answers = (AnswerV2[])old.Answers.Clone() };
            foreach (var ans in @new.Answers)
            {
                mergedQa.FillOneAnswerWithoutMergeSameAnswer(ans);
            }
            return mergedQa;
        }

        /// <summary>
        /// Fills the room left under 2000 stored QAs with the strongest chat QAs whose key is not
        /// stored; if dbQas already holds 2000 or more, nothing is added.
        /// </summary>
        private static void AddNewQasFromSevIfCan(List<QasV2> dbQas, List<QasV2> sevQas, Dictionary<string, QasV2> dbQasDict, string account, HashSet<QuestionAnswersEntity> changedList)
        {
            int need = 2000 - dbQas.Count;
            int preUploadEnd = sevQas.Count - 1;
            while (need > 0 && preUploadEnd >= 0)
            {
                var qa = sevQas[preUploadEnd];
                var qaKey = qa.GetQasKey();
                if (!dbQasDict.ContainsKey(qaKey))
                {
                    // Putting the key in the dictionary at once makes a later chat QA with the
                    // same key count as already stored.
                    dbQasDict[qaKey] = qa;
                    var entity = QasV2EntityHelper.Convert2Entity(qa, account);
                    changedList.Add(entity);
                    --need;
                    // Removing at the current index leaves the lower indices still to be visited
                    // unchanged.
                    sevQas.RemoveAt(preUploadEnd);
                }
                --preUploadEnd;
            }
        }

        /// <summary>
        /// With duplicate keys, the later QA in the list wins.
        /// </summary>
        private static Dictionary<string, QasV2> ConvertQasListToDictionary(List<QasV2> dbQas)
        {
            var dbQasDict = new Dictionary<string, QasV2>();
            foreach (var qa in dbQas)
            {
                dbQasDict[qa.GetQasKey()] = qa;
            }
            return dbQasDict;
        }
        /// <summary>
        /// Sorts by AnswersUpdateCount, then LastestAnswerTime, both ascending; e.g. counts 3 and 3
        /// at times 09:00 and 08:00 put the 08:00 QA first.
        /// </summary>
        private static void SortQasByAnsCountIncrease(List<QasV2> dbQas)
        {
            dbQas.Sort((l, r) =>
            {
                var cmp = l.AnswersUpdateCount.CompareTo(r.AnswersUpdateCount);
                if (cmp == 0)
                {
                    cmp = l.LastestAnswerTime.CompareTo(r.LastestAnswerTime);
                }
                return cmp;
            });
        }

        /// <summary>
        /// Trims a list over 1980 QAs by flagging its oldest entries as deleted, but only those
        /// more than 10 days older than the median answer time.
        /// </summary>
        private static List<QasV2> RemoveOldQasIfNeed(List<QasV2> sevQas, string dbAccount, Dictionary<QasV2, QuestionAnswersEntity> qadict, HashSet<QuestionAnswersEntity> changedList)
        {
            // For 2100 QAs, overCount is 2100 - 1980 = 120; at 1980 or fewer it is not positive
            // and nothing changes.
            var overCount = (int)(sevQas.Count - 2000 * 0.99);
            if (overCount > 0)
            {
                // Newest first, so the oldest QAs sit at the end where the loop starts, and index
                // Count / 2 gives the median time.
                sevQas.Sort((l, r) => r.LastestAnswerTime.CompareTo(l.LastestAnswerTime));
                var midTime = sevQas[sevQas.Count / 2].LastestAnswerTime;
                int removeCount = 0;
                for (int i = sevQas.Count - 1; i >= 0 && removeCount < overCount; i--)
                {
                    var each = sevQas[i];
                    var dist = midTime - each.LastestAnswerTime;
                    // The first QA within 10 days of the median stops the walk, because every
                    // earlier index is newer still.
                    if (dist.TotalDays > 10)
                    {
                        var collectionEntity = qadict.xTryGetValue(each);
                        if (collectionEntity != null)
                        {
                            collectionEntity.IsDeleted = true;
                            changedList.Add(collectionEntity);
                            removeCount++;
                        }
                        else
                        {
                            Log.Error("这个QA 中心服没有存储，无法将其删除", "账户的QA实体不存在", Consts.TaskTagWork, 240);
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                // Passes Count - removeCount, the index where the counted tail begins, to
                // xRemoveFromIndex.
                sevQas.xRemoveFromIndex(sevQas.Count - removeCount);
            }
            return sevQas;
        }
    }
    public partial class AnswerV2
    {
        /// <summary>
        /// One answer: its message lines, goods ids from its context, and the speaker, time and use
        /// count of its last statement.
        /// </summary>
        public string[] Answer;
        public long[] ContextGoodsNumIid;
        public string Speaker;
        public DateTime SpeakTime;
        public int UseCount;

        public AnswerV2(EaseTalk.HistoryChatRecord.QuestionAnswerPair qa)
        {
            // Blank or whitespace-only messages are dropped.
            Answer = qa.AnswerStaments.Where(s => !s.Message.xIsNullOrEmptyOrSpace()).Select(s => s.Message).ToArray();
            ContextGoodsNumIid = qa.GoodsNumIidContextOfAnswer().ToArray();
            // Last() throws if AnswerStaments is empty.
            var lastAns = qa.AnswerStaments.Last();
            Speaker = lastAns.Speaker;
            SpeakTime = lastAns.Time;
            UseCount = 1;
        }
        public AnswerV2() { }
        /// <summary>
        /// Both arrays are copied, so Clone throws if either one is null.
        /// </summary>
        public AnswerV2 Clone()
        {
            return new AnswerV2
            {
                Answer = (string[])Answer.Clone(),
                ContextGoodsNumIid = (long[])ContextGoodsNumIid.Clone(),
                Speaker = Speaker,
                SpeakTime = SpeakTime,
                UseCount = UseCount
            };

        }
        /// <summary>
        /// Counts one more use, keeps the later SpeakTime and unions goods ids; Answer and Speaker
        /// are left unchanged.
        /// </summary>
        public void Merge(AnswerV2 o)
        {
            UseCount++;
            if (o.SpeakTime > SpeakTime) SpeakTime = o.SpeakTime;
            if (!o.ContextGoodsNumIid.xIsNullOrEmpty())
            {
                if (ContextGoodsNumIid == null)
                {
                    // With no ids of its own, this answer takes o's array itself rather than a
                    // copy.
                    ContextGoodsNumIid = o.ContextGoodsNumIid;
                }
                else
                {
                    ContextGoodsNumIid = ContextGoodsNumIid.Union(o.ContextGoodsNumIid).Distinct().ToArray();
                }
            }
        }
    }
}
