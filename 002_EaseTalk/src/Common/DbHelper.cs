/*
 * Keeps a SQLite database of the program's entity types alongside an in-memory cache of every row,
 * grouped by account and then by EntityId, and sends all reads and writes through that pair. The
 * static constructor runs first. It renames the database file aside when a clear is requested,
 * opens SQLite with the fixed entity type list, and loads each table into a DbTable cache, purging
 * old deleted records along the way. Each write goes to SQLite first, then replaces the cached
 * entry, then raises EvSaveRecord with the saved entity and the entry it replaced. Reads are
 * served from the cache, and most public read methods return Clone(false) results rather than the
 * cached objects. Sync code uses the ModifyTick range queries to find changed records and feeds
 * downloaded records back in without restamping their ticks.
 */
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Rule;
using EaseTalkClientServerShare.Entity.BuyerNote;
using ErenLib;
using ErenLib.Db.Sqlite;
using ErenLib.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using EaseTalk.Net.Core;
using System.Reflection;


namespace EaseTalk.Common
{
    /// <summary>
    /// A static facade. Its static constructor runs on the first use of any member, and that
    /// constructor opens and loads the whole database.
    /// </summary>
    class DbHelper
    {
        /// <summary>
        /// Opened in the static constructor with the entity type list. Every write and every
        /// initial table read goes through it.
        /// </summary>
        public static SQLiteHelper Db;

        /// <summary>
        /// The fixed set of entity types that have a table. RemoveAll and the per-account physical
        /// delete walk this list, so a type left out of it is skipped by both.
        /// </summary>
        private static List<Type> DbEntityTypeList;

        /// <summary>
        /// Raised once for each saved entity, after the cache has been updated. The sender argument
        /// is an empty string.
        /// </summary>
        public static event EventHandler<DbRecordChangedEventArgs> EvSaveRecord;

        /// <summary>
        /// Order matters here. The old file must be renamed before SQLiteHelper opens the path, and
        /// SQLiteHelper must be created before any DbTable reads from Db.
        /// </summary>
        static DbHelper()
        {
            DbEntityTypeList = new List<Type>();
            String dbFile = PathEx.DataDir + "EaseTalk.db";

            DeleteDbAndBackUpIfNeed(dbFile);

            List<Type> dbEntityTypeList = new List<Type>();

            dbEntityTypeList.Add(typeof(RobotRuleEntity));
            dbEntityTypeList.Add(typeof(RobotRuleCatalogEntity));
            dbEntityTypeList.Add(typeof(RobotRuleEntityV2));
            dbEntityTypeList.Add(typeof(RobotRuleCatalogEntityV2));
            dbEntityTypeList.Add(typeof(SynonymCatalogEntity));
            dbEntityTypeList.Add(typeof(SynonymEntity));
            dbEntityTypeList.Add(typeof(QuestionAnswersEntity));
            dbEntityTypeList.Add(typeof(HybridEntity));
            dbEntityTypeList.Add(typeof(ShortcutEntity));
            dbEntityTypeList.Add(typeof(ShortcutCatalogEntity));
            dbEntityTypeList.Add(typeof(GoodsKnowledgeEntity));
            dbEntityTypeList.Add(typeof(BuyerNoteEntity));
            dbEntityTypeList.Add(typeof(FavoriteNoteEntity));
            dbEntityTypeList.Add(typeof(OptionEntity));
            dbEntityTypeList.Add(typeof(GoodsWeightEntity));
            dbEntityTypeList.Add(typeof(GoodsWeightEntity2));

            DbEntityTypeList = dbEntityTypeList;


            // 建数据库，表，用类来表示库里边的行
            Db = new SQLiteHelper(dbFile, dbEntityTypeList);

            // Builds a DbTable for every type now. Each table's rows are therefore loaded, and its
            // too-old deleted rows purged, at startup rather than on first access.
            DbTable.InitTableAndDeleteTooOldDeletedRec(dbEntityTypeList);
            // Called last, once every table has been cached.
            EaseTalk.AssistWindow.Widget.Right.ShortCut.ShortcutHelper.UniformShortcutCodeOnceAsync();
        }

        /// <summary>
        /// Runs only when Params.NeedClearDb is set. It moves the database file to a name with a
        /// backup time appended, so the database opened next no longer finds the old file. The flag
        /// is cleared even if the rename throws, so a failed rename is logged once and not retried.
        /// </summary>
        private static void DeleteDbAndBackUpIfNeed(string src)
        {
            if (Params.NeedClearDb)
            {
                try
                {
                    String dest = src.AppendBackupTime();
                    src.ReName(dest);
                    Log.Info(String.Format("源文件[{0}]，已改名为[{1}]", src, dest));
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
                Params.NeedClearDb = false;
            }
        }

        /// <summary>
        /// Adds up DbTable.RemoveAll over every registered type for the account. HybridEntity is
        /// visited only when delHybridRecToo is true. Example: with delHybridRecToo false, 15 of
        /// the 16 listed types are visited.
        /// </summary>
        public static int RemoveAll(string dbAccount, bool delHybridRecToo)
        {
            int rt = 0;
            foreach(var t in DbEntityTypeList)
            {
                if(delHybridRecToo || t != typeof(HybridEntity))
                {
                    rt += DbTable.RemoveAll(t, dbAccount);
                }
            }

            return rt;
        }

        /// <summary>
        /// Has no body. Calling it runs the static constructor if that has not run yet, which opens
        /// and loads the database.
        /// </summary>
        public static void Init() { }

        /// <summary>
        /// Returns the highest ModifyTick among all cached records of every account, deleted ones
        /// included. Returns long.MinValue when every table is empty.
        /// </summary>
        public static long GetMaxModifyTick()
        {
            return DbTable.GetMaxModifyTick();
        }

        /// <summary>
        /// Collects, across all tables, the account's cached records whose ModifyTick falls in the
        /// range (afterTickExclusive, upToTickInclusive], deleted ones included. Example: bounds
        /// 100 and 200 take ticks 101 through 200. The list holds the cached objects themselves,
        /// not clones.
        /// </summary>
        public static List<EaseTalkEntityBase> GetUpdatedRecord(string fromDbAccount, long afterTickExclusive, long upToTickInclusive)
        {
            return DbTable.GetUpdatedRecord(fromDbAccount, afterTickExclusive, upToTickInclusive);
        }
        
        /// <summary>
        /// 更新或保存一条记录，会根据记录的EntityId是否相同来判断是否更新
        /// </summary>
        /// <param name="ent"></param>
        public static void SaveOneRecord(EaseTalkEntityBase ent, bool modifyTick = true)
        {
            // A null entity is ignored. The tick is stamped before the deleted data is cleared, so
            // a deleted record keeps the new ModifyTick. If Db.SaveOneRecord throws, the cache
            // update and the event are both skipped.
            if (ent != null)
            {
                if(modifyTick) ent.ModifyTick = ClientTimestamp.RecordTimestampGmt;
                if (ent.IsDeleted) ClearDataForDelete(ent);

                Db.SaveOneRecord(ent);
                // entToSend is the entry previously cached under this account and EntityId, or
                // null on a first save.
                var entToSend = DbTable.GetDbTable(ent.GetType()).AddOrUpdateSynRecord(ent);
                
                FireOnDbChangedEv(ent, entToSend);
            }
            
        }

        /// <summary>
        /// Callers pass the entity just saved as oldEnt, and the cache entry it replaced (or null)
        /// as newEnt.
        /// </summary>
        private static void FireOnDbChangedEv(EaseTalkEntityBase oldEnt, EaseTalkEntityBase newEnt)
        {
            EvSaveRecord?.Invoke("", new DbRecordChangedEventArgs(oldEnt, newEnt));
        }

        /// <summary>
        /// 如果记录是删除的记录，则清空其数据字段，只保留EntityId DbAccount IsDeleted ModifyTick字段
        /// 这些是为了同步服务端数据,方便判断
        /// 主要是为了减少磁盘空间的使用
        /// </summary>
        /// <param name="ent"></param>
        private static void ClearDataForDelete(EaseTalkEntityBase ent)
        {
            // These four fields are captured first and written back at the end. Whatever the
            // reflection loop does, even if it throws, a deleted record still carries its id,
            // account, deleted flag and tick.
            var entityId = ent.EntityId;
            var dbAccount = ent.DbAccount;
            var isDeleted = ent.IsDeleted;
            var modifyTick = ent.ModifyTick;

            // Any exception from reading or setting properties is logged, and the restore below
            // still runs.
            try
            {
                PropertyInfo[] info = ent.GetType().GetProperties(BindingFlags.Public);//获取当前Type公共属性  

                foreach (var pf in info)
                {
                    var type = pf.GetType();
                    pf.SetValue(ent, type.xGetDefaultValue(), null);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            ent.EntityId = entityId;
            ent.DbAccount = dbAccount;
            ent.IsDeleted = isDeleted;
            ent.ModifyTick = modifyTick;
        }

        /// <summary>
        /// Soft delete. Each record is marked IsDeleted and the batch is saved with a fresh
        /// ModifyTick, so the rows stay in SQLite and in the cache as deleted markers that
        /// GetUpdatedRecord still returns. A null input is ignored, and the passed objects are
        /// modified in place.
        /// </summary>
        public static void DeleteRecords(IEnumerable<EaseTalkEntityBase> recs)
        {
            if(recs != null)
            {
                foreach(var r in recs)
                {
                    r.IsDeleted = true;
                }

                SaveRecords(recs.ToArray());
            }
        }

        /// <summary>
        /// Saves a batch and stamps each record's ModifyTick with
        /// ClientTimestamp.RecordTimestampGmt.
        /// </summary>
        public static void SaveRecords(params EaseTalkEntityBase[] arr)
        {
            SaveRecords(true, arr);
        }

        /// <summary>
        /// Saves a batch and leaves each record's existing ModifyTick as it is.
        /// </summary>
        public static void SaveRecordsNoModify(params EaseTalkEntityBase[] arr)
        {
            SaveRecords(false, arr);
        }

        /// <summary>
        /// Used by SaveRecords(IEnumerable&lt;string&gt;), so that deserialized records keep the
        /// tick they arrived with.
        /// </summary>
        internal static void SaveRecordsNoModify(IEnumerable<EaseTalkEntityBase> arr)
        {
            SaveRecords(false, arr);
        }

        /// <summary>
        /// Each string is deserialized by SynDownloadEntity. If any entity results, the batch is
        /// saved with its ticks kept, and afterwards its RobotRuleEntityV2 items are passed to
        /// CiteTableManagerV2. A null input does nothing.
        /// </summary>
        public static void SaveRecords(IEnumerable<string> recs)
        {
            if(recs != null)
            {
                var list = SynDownloadEntity.DeserializeEntities(recs);
                if(list.xCount() > 0)
                {
                    SaveRecordsNoModify(list);
                    // V2 rules that arrive answer at once.
                    var rules = list.OfType<RobotRuleEntityV2>().ToList();
                    if (rules.Count > 0) Robot.Rule.QaCiteTableV2.CiteTableManagerV2.UpdateRuleFromSyn(rules);
                }
            }
        }


        /// <param name="bExpression">是否是会执行修改时间操作的表达式</param>
        /// <param name="arr"></param>
        private static void SaveRecords(bool bExpression, IEnumerable<EaseTalkEntityBase> arr)
        {
            // Null or empty input returns before anything is written or raised.
            if(arr.xIsNullOrEmpty()) return;
             
            int num = 0;// 被移除的记录数量
            var entList = new List<object>();

            // Null items are skipped. Each remaining item is stamped first (when bExpression is
            // true) and then cleared if deleted, so the tick it keeps is the new one.
            foreach (EaseTalkEntityBase ent in arr)
            {
                if (ent != null)
                {
                    if (bExpression) ent.ModifyTick = ClientTimestamp.RecordTimestampGmt;
                    if (ent.IsDeleted)
                    {
                        ClearDataForDelete(ent);
                        num++;
                    }

                    entList.Add(ent);
                }
            }
            // A batch with more than 10 deleted records logs the first record's type and a stack
            // trace, and the save still goes ahead. Example: 11 deletions are logged, 10 are not.
            if (num > 10)
            {
                Log.Info($"一次出现{num}条删除记录，类型{entList[0].GetType().Name}:");
                Log.StackTrace();
            }
            
            // All rows go to SQLite in one transaction call before any cache change is made.
            Db.SaveRecordsInTransaction(entList);

            var origEntToInterimEntDict = new Dictionary<EaseTalkEntityBase, EaseTalkEntityBase>();

            // The first pass updates the cache for the whole batch, and events are raised in a
            // second pass. A handler therefore sees every record of the batch already cached, not
            // only the ones saved before its own record.
            foreach (var old in entList)
            {
                EaseTalkEntityBase oldEnt = (EaseTalkEntityBase)old;
                EaseTalkEntityBase someEnt = DbTable.GetDbTable(oldEnt.GetType()).AddOrUpdateSynRecord(oldEnt);
                origEntToInterimEntDict[oldEnt] = someEnt;
            }

            foreach (var old in entList)
            {
                var oldEnt = (EaseTalkEntityBase)old;
                var someEnt = origEntToInterimEntDict[oldEnt];

                FireOnDbChangedEv(oldEnt, someEnt);
            }
        }

        /// <summary>
        /// PhisicalDeleteAccountRec logs its own failures, so one account failing does not stop the
        /// accounts after it.
        /// </summary>
        internal static void PhisicalDeleteAccountsRec(List<string> dbAccs)
        {
            try
            {
                foreach (var dbAcc in dbAccs)
                {
                    PhisicalDeleteAccountRec(dbAcc);
                }
            }
            catch(Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Hard delete of one account across all registered types. Each table drops its in-memory
        /// entries and deletes the rows from SQLite, leaving no deleted markers behind. An
        /// exception on one type skips the types after it in DbEntityTypeList.
        /// </summary>
        private static void PhisicalDeleteAccountRec(string dbAccount)
        {
            try
            {
                foreach (var entType in DbEntityTypeList)
                {
                    var dbTab = DbTable.GetDbTable(entType);
                    dbTab.DeletePermanentlyAll(dbAccount);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// The action receives the cached objects themselves, not clones. A null dbAccount visits
        /// every account.
        /// </summary>
        public static void DoForAllRecordSp<T>(Action<T> action, string dbAccount = null, bool notDelete = true) where T : EaseTalkEntityBase
        {
            DbTable dbTable = DbTable.GetDbTable(typeof(T));
            dbTable.DoForAllRecord(action, dbAccount, notDelete);
        }

        /// <summary>
        /// Same as the generic overload, except that the table is picked by the runtime type t.
        /// </summary>
        public static void DoForAllRecordSp(Action<EaseTalkEntityBase> action, Type t, string dbAccount = null, bool notDelete = true)
        {
            DbTable dbTable = DbTable.GetDbTable(t);
            dbTable.DoForAllRecord(action, dbAccount, notDelete);
        }

        /// <summary>
        /// Removes the given entities from the account's cache and deletes their rows in one
        /// transaction, with no deleted marker kept.
        /// </summary>
        public static void DeletePermanentlyAll<T>(List<T> list, string dbAccount) where T : EaseTalkEntityBase
        {
            DbTable dbTable = DbTable.GetDbTable(typeof(T));
            dbTable.DeletePermanentlyAll<T>(list, dbAccount);
        }

        /// <summary>
        /// The table is chosen by t while each record is cast to T, and the cast throws if a cached
        /// record in that table is not a T.
        /// </summary>
        public static List<T> GetAllRecord<T>(Type t, string dbAccount, Predicate<T> pred, bool notDelete = true)  where T : EaseTalkEntityBase
        {
            DbTable dbTable = DbTable.GetDbTable(t);
            return dbTable.GetAllRecord<T>(dbAccount, pred, notDelete, false);
        }

        /// <summary>
        /// Covers all accounts and returns clones. When notDelete is true, deleted records are left
        /// out.
        /// </summary>
        public static List<EaseTalkEntityBase> GetAllRecord<T>(bool notDelete)
        {
            DbTable dbTable = DbTable.GetDbTable(typeof(T));
            return dbTable.GetAllRecord(notDelete, false);
        }

        /// <summary>
        /// A null pred matches every record, and a null dbAccount searches every account. The
        /// results are clones.
        /// </summary>
        public static List<T> GetAllRecord<T>(string dbAccount, Predicate<T> pred = null, bool notDelete = true) where T : EaseTalkEntityBase
        {
            DbTable dbTable = DbTable.GetDbTable(typeof(T));
            return dbTable.GetAllRecord<T>(dbAccount, pred, notDelete, false);
        }

        public static List<EaseTalkEntityBase> GetAllRecord(string dbAccount, Type t, Predicate<EaseTalkEntityBase> pred = null, bool notDelete = true) 
        {
            DbTable dbTable = DbTable.GetDbTable(t);
            return dbTable.GetAllRecord(dbAccount, pred, notDelete, false);
        }

        /// <summary>
        /// Returns the matching record with the largest ModifyTick, as a clone, or null when
        /// nothing matches.
        /// </summary>
        public static T FindFirst<T>(string dbAccount, Predicate<T> pred, bool notDelete = true) where T : EaseTalkEntityBase
        {
            DbTable dbTable = DbTable.GetDbTable(typeof(T));
            return dbTable.FindFirst<T>(dbAccount, pred, notDelete, false);
        }

        /// <summary>
        /// Stops the walk at the first match.
        /// </summary>
        public static bool Exists<T>(Predicate<T> pred, string dbAccount = null, bool notDelete = true) where T : EaseTalkEntityBase
        {
            DbTable dbTable = DbTable.GetDbTable(typeof(T));
            return dbTable.Exists<T>(pred, dbAccount, notDelete);
        }

        /// <summary>
        /// Counts matches without cloning anything.
        /// </summary>
        public static int Count<DataType>(Predicate<DataType> pred = null, string dbAccount = null, bool notDelete = true) where DataType : EaseTalkEntityBase
        {
            DbTable dbTable = DbTable.GetDbTable(typeof(DataType));
            return dbTable.Count<DataType>(pred, dbAccount, notDelete);
        }

        /// <summary>
        /// Type inference resolves this call to the EaseTalkEntityBase form of FindFirst, so the
        /// result is likewise the newest match, as a clone.
        /// </summary>
        public static EaseTalkEntityBase FindFirst(Type t, string dbAccount, Predicate<EaseTalkEntityBase> pred, bool notDelete = true)
        {
            DbTable dbTable = DbTable.GetDbTable(t);
            return dbTable.FindFirst(dbAccount, pred, notDelete);
        }

        public static T FindFirst<T>(Type t, string dbAccount, Predicate<T> pred, bool notDelete = true) where T: EaseTalkEntityBase
        {
            DbTable dbTable = DbTable.GetDbTable(t);
            return dbTable.FindFirst<T>(dbAccount, pred, notDelete, false);
        }

        /// <summary>
        /// 返回真的copy,不是引用，单线程不允许直接修改结果
        /// </summary>
        /// <returns></returns>
        public static EaseTalkEntityBase FindFirstById(Type t, string dbAccount, string id, bool notDelete = true) {
            var dbTable = DbTable.GetDbTable(t);
            return dbTable.FindFirstById<EaseTalkEntityBase>(dbAccount, id, notDelete, false);
        }

        /// <summary>
        /// 返回真的copy,不是引用，单线程不允许直接修改结果
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T FindFirstById<T>(string id, string dbAccount = null, bool notDelete = true) where T : EaseTalkEntityBase
        {
            // With a null dbAccount, every account is searched and the first hit in dictionary
            // order is returned. Otherwise only the given account is searched.
            var dbTable = DbTable.GetDbTable(typeof(T));
            if (dbAccount == null)
            {
                return dbTable.FindFirstById<T>(id, notDelete, false);
            }
            else
            {
                return dbTable.FindFirstById<T>(dbAccount, id, notDelete, false);
            }
        }

        #region The names callers use for the operations above
        /// <summary>
        /// An alias of EvSaveRecord, so subscribing here adds the handler to that same event.
        /// </summary>
        public static event EventHandler<DbRecordChangedEventArgs> DbRecordChanged { add { EvSaveRecord += value; } remove { EvSaveRecord -= value; } }
        /// <summary>
        /// The members below only forward calls, and each keeps the tick stamping and cloning
        /// behaviour of the method it calls.
        /// </summary>
        public static void Save(EaseTalkEntityBase ent, bool modifyTick = true) => SaveOneRecord(ent, modifyTick);
        public static void SaveEntity(EaseTalkEntityBase ent, bool modifyTick = true) => SaveOneRecord(ent, modifyTick);
        public static void SaveEntityToSql(EaseTalkEntityBase ent) => SaveOneRecord(ent);
        public static void UpdateOrInsert(EaseTalkEntityBase ent, bool modifyTick = true) => SaveOneRecord(ent, modifyTick);
        public static void UpdateEntity(EaseTalkEntityBase ent) => SaveOneRecord(ent);
        public static void GoodsAddOrUpdate(EaseTalkEntityBase ent, bool modifyTick = true) => SaveOneRecord(ent, modifyTick);
        public static void ModifyEntityAndSendLastVersionMsg(EaseTalkEntityBase ent) => SaveOneRecord(ent);
        public static void Save(params EaseTalkEntityBase[] arr) => SaveRecords(arr);
        public static void SaveEntitiesToSql(params EaseTalkEntityBase[] arr) => SaveRecords(arr);
        public static void UpdateWithTransaction(params EaseTalkEntityBase[] arr) => SaveRecords(arr);
        public static void UpdateEntities(params EaseTalkEntityBase[] arr) => SaveRecords(arr);
        public static void UpdateAllEntityContext(params EaseTalkEntityBase[] arr) => SaveRecords(arr);
        public static void ModifyEntityLst(params EaseTalkEntityBase[] arr) => SaveRecords(arr);
        /// <summary>
        /// Forwards to SaveRecordsNoModify, so the records keep their ModifyTick.
        /// </summary>
        public static void ExQueryEntitiesNoTransaction(params EaseTalkEntityBase[] arr) => SaveRecordsNoModify(arr);
        public static void ProcSynJsons(IEnumerable<string> recs) => SaveRecords(recs);
        public static void DeleteEntities(IEnumerable<EaseTalkEntityBase> recs) => DeleteRecords(recs);
        /// <summary>
        /// This is a permanent delete, not a soft delete.
        /// </summary>
        public static void CallUnificationOperation<T>(List<T> list, string dbAccount) where T : EaseTalkEntityBase => DeletePermanentlyAll(list, dbAccount);
        public static List<T> Select<T>(string dbAccount, Predicate<T> pred = null, bool notDelete = true) where T : EaseTalkEntityBase => GetAllRecord(dbAccount, pred, notDelete);
        public static List<T> Query<T>(string dbAccount, Predicate<T> pred = null, bool notDelete = true) where T : EaseTalkEntityBase => GetAllRecord(dbAccount, pred, notDelete);
        public static List<T> FindAll<T>(string dbAccount, Predicate<T> pred = null, bool notDelete = true) where T : EaseTalkEntityBase => GetAllRecord(dbAccount, pred, notDelete);
        public static List<T> GetAll<T>(string dbAccount, Predicate<T> pred = null, bool notDelete = true) where T : EaseTalkEntityBase => GetAllRecord(dbAccount, pred, notDelete);
        public static List<T> GetEntitiesWithFilter<T>(string dbAccount, Predicate<T> pred = null, bool notDelete = true) where T : EaseTalkEntityBase => GetAllRecord(dbAccount, pred, notDelete);
        public static List<T> GetEntityLst<T>(string dbAccount, Predicate<T> pred = null, bool notDelete = true) where T : EaseTalkEntityBase => GetAllRecord(dbAccount, pred, notDelete);
        public static List<T> Read<T>(string dbAccount, Predicate<T> pred = null, bool notDelete = true) where T : EaseTalkEntityBase => GetAllRecord(dbAccount, pred, notDelete);
        public static List<T> Load<T>(string dbAccount, Predicate<T> pred = null, bool notDelete = true) where T : EaseTalkEntityBase => GetAllRecord(dbAccount, pred, notDelete);
        public static List<T> GetDateList<T>(Type t, string dbAccount, Predicate<T> pred, bool notDelete = true) where T : EaseTalkEntityBase => GetAllRecord(t, dbAccount, pred, notDelete);
        public static List<EaseTalkEntityBase> GetEntityList(string dbAccount, Type t, Predicate<EaseTalkEntityBase> pred = null, bool notDelete = true) => GetAllRecord(dbAccount, t, pred, notDelete);
        public static List<EaseTalkEntityBase> Select<T>(bool notDelete) => GetAllRecord<T>(notDelete);
        public static List<EaseTalkEntityBase> GetEntityLst<T>(bool notDelete) => GetAllRecord<T>(notDelete);
        public static T SelectOneRec<T>(string dbAccount, Predicate<T> pred, bool notDelete = true) where T : EaseTalkEntityBase => FindFirst(dbAccount, pred, notDelete);
        public static T Single<T>(string dbAccount, Predicate<T> pred, bool notDelete = true) where T : EaseTalkEntityBase => FindFirst(dbAccount, pred, notDelete);
        public static T GetEntity<T>(string dbAccount, Predicate<T> pred, bool notDelete = true) where T : EaseTalkEntityBase => FindFirst(dbAccount, pred, notDelete);
        public static T GetFirstWhere<T>(string dbAccount, Predicate<T> pred, bool notDelete = true) where T : EaseTalkEntityBase => FindFirst(dbAccount, pred, notDelete);
        public static EaseTalkEntityBase GetDBEntityWhere(Type t, string dbAccount, Predicate<EaseTalkEntityBase> pred, bool notDelete = true) => FindFirst(t, dbAccount, pred, notDelete);
        public static T GetDBEntityWhere<T>(Type t, string dbAccount, Predicate<T> pred, bool notDelete = true) where T : EaseTalkEntityBase => FindFirst(t, dbAccount, pred, notDelete);
        public static EaseTalkEntityBase GetDBEntityByEntityId(Type t, string dbAccount, string id, bool notDelete = true) => FindFirstById(t, dbAccount, id, notDelete);
        public static T ReadEntity<T>(string id, string dbAccount = null, bool notDelete = true) where T : EaseTalkEntityBase => FindFirstById<T>(id, dbAccount, notDelete);
        public static T FirstMatch<T>(string id, string dbAccount = null, bool notDelete = true) where T : EaseTalkEntityBase => FindFirstById<T>(id, dbAccount, notDelete);
        /// <summary>
        /// This Select overload takes an Action and forwards to DoForAllRecordSp, so the action
        /// gets cached objects, not clones.
        /// </summary>
        public static void Select<T>(Action<T> action, string dbAccount = null, bool notDelete = true) where T : EaseTalkEntityBase => DoForAllRecordSp(action, dbAccount, notDelete);
        public static void ForEach<T>(Action<T> action, string dbAccount = null, bool notDelete = true) where T : EaseTalkEntityBase => DoForAllRecordSp(action, dbAccount, notDelete);
        /// <summary>The account's records that are not deleted, over every table.</summary>
        public static int GetCurrentMaxRowId(string dbAccount) => GetUpdatedRecord(dbAccount, long.MinValue, long.MaxValue).Count(r => !r.IsDeleted);
        /// <summary>
        /// Returns every account key present in any table's cache, including an account whose
        /// dictionary was emptied by a permanent delete.
        /// </summary>
        public static HashSet<string> GetAllDbAccount() => DbTable.GetAllDbAccount();
        #endregion

        /// <summary>
        /// The cache for one entity type, holding all its rows read once from SQLite and indexed by
        /// account and then EntityId. Instances are created only through GetDbTable, one per type.
        /// </summary>
        private class DbTable
        {
            /// <summary>
            /// Keyed by AssemblyQualifiedName, so two types with the same short name in different
            /// assemblies get separate tables.
            /// </summary>
            private static Dictionary<string, DbTable> _tableDict = new Dictionary<string, DbTable>();



            /// <summary>
            /// The entity type whose SQLite table this instance caches.
            /// </summary>
            private Type _t;

            /// <summary>
            /// Maps DbAccount to a map from EntityId to entity. Deleted records stay here as
            /// markers until they are purged.
            /// </summary>
            private ConcurrentDictionary<string, ConcurrentDictionary<string, EaseTalkEntityBase>> _dict;

            /// <summary>
            /// Creating each DbTable is what loads its rows and purges old deleted ones. Types that
            /// already have a table are left as they are.
            /// </summary>
            public static void InitTableAndDeleteTooOldDeletedRec(List<Type> tabTypeList)
            {
                foreach(var tType in tabTypeList)
                {
                    GetDbTable(tType);
                }
            }

            /// <summary>
            /// Creates the table on first request, which reads the whole SQLite table at that
            /// moment. Later calls return the same instance.
            /// </summary>
            public static DbTable GetDbTable(Type t)
            {
                string key = t.AssemblyQualifiedName;
                if (!_tableDict.ContainsKey(key))
                {
                    _tableDict[key] = new DbTable(t);
                }
                return _tableDict[key];
            }

            public DbTable(Type entType)
            {
                _dict = new ConcurrentDictionary<string, ConcurrentDictionary<string, EaseTalkEntityBase>>();
                _t = entType;

                ReadAllRecordFromDbAndDeleteTooOldDeletedRec();
            }

            /// <summary>
            /// Reads every row of the type. Deleted rows judged too old are skipped and queued for
            /// deletion, and the rest are cached by account and EntityId. Rows with an empty
            /// DbAccount are neither cached nor deleted.
            /// </summary>
            private void ReadAllRecordFromDbAndDeleteTooOldDeletedRec()
            {
                var entList = ((List<object>)Db.ReadTable(_t))?.ConvertAll((x) => x as EaseTalkEntityBase);
                // A null read leaves the table empty without raising an error.
                if (entList == null) return;

                try
                {
                    var toBeDelList = new List<object>();
                    // Holds the verdict from DeleteTooOldDeletedRec for each account, so within
                    // one table load Params are read and updated only once per account.
                    var isLongTimeNotRecord = new Dictionary<string, bool>();
                    // Read once for the whole loop. When it is false, every deleted row is kept
                    // and cached.
                    bool isOk = BatTime.IsOk;
                    foreach (var ent in entList)
                    {
                        if(isOk && ent.IsDeleted && DeleteTooOldDeletedRec(ent, isLongTimeNotRecord))
                        {
                            toBeDelList.Add(ent);
                            continue;
                        }

                        ent.SetReadOnly(true);

                        if (!string.IsNullOrEmpty(ent.DbAccount))
                        {
                            if (!_dict.ContainsKey(ent.DbAccount))
                                _dict[ent.DbAccount] = new ConcurrentDictionary<string, EaseTalkEntityBase>();
                            _dict[ent.DbAccount][ent.EntityId] = ent;
                        }
                    }

                    // Purged rows are deleted in one transaction after the loop. An exception
                    // anywhere is logged, and the records cached up to that point stay cached.
                    var origNum = Db.DeleteInTransaction(toBeDelList);
                    if (origNum > 0)
                        Log.Info("db Initing, old record deleted: " + origNum);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }
            }

            /// <summary>
            /// An account is eligible when its last sync is under 1 day old and its last record
            /// tick is either over 2 days old or under 10 minutes old. For an eligible account, a
            /// deleted record is purged when its ModifyTick, read as DateTime ticks, is more than 3
            /// days before BatTime.Now. Example: synced 5 hours ago with the last record 3 days
            /// ago, a deletion modified 4 days ago is purged and one modified 2 days ago is kept.
            /// </summary>
            private bool DeleteTooOldDeletedRec(EaseTalkEntityBase ent, Dictionary<string, bool> isLongTimeNotRecord)
            {
                var rt = false;

                var isOld = false;
                if (!isLongTimeNotRecord.ContainsKey(ent.DbAccount))
                {
                    var tickNow = Params.GetLastRecordTickGmt(ent.DbAccount);
                    isOld = BatTime.Diff(Params.GetLastSynTickGmt(ent.DbAccount)).TotalDays < 1
                        && ((BatTime.Diff(tickNow).TotalDays > 2 || BatTime.Diff(tickNow).TotalMinutes < 10));
                    isLongTimeNotRecord[ent.DbAccount] = isOld;

                    // The tick is refreshed right after it is read. Other tables loaded later
                    // build their own dictionary, so they read the value written here rather than
                    // the one read above.
                    Params.UpdateLastRecordTickGmt(ent.DbAccount);
                }
                else
                {
                    isOld = isLongTimeNotRecord[ent.DbAccount];
                }

                if (isOld)
                {
                    DateTime modTm = new DateTime(ent.ModifyTick);
                    rt = (BatTime.Now - modTm).TotalDays > 3;
                }

                return rt;
            }

            public static HashSet<string> GetAllDbAccount()
            {
                return new HashSet<string>(_tableDict.Values.SelectMany(t => t._dict.Keys));
            }

            public static long GetMaxModifyTick()
            {
                long rt = long.MinValue;
                try
                {
                    foreach (var dd in _tableDict)
                    {
                        long tm = dd.Value.GetTableMaxModifyTick();
                        if (tm > rt)
                        {
                            rt = tm;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

                return rt;
            }

            /// <summary>
            /// Scans every record of every account and returns long.MinValue when there are none.
            /// </summary>
            private long GetTableMaxModifyTick()
            {
                long rt = long.MinValue;
                foreach (var dict in _dict.xSafeForEach())
                {
                    if (dict.Value != null && dict.Value.Values != null)
                    {
                        foreach (var r in dict.Value.Values)
                        {
                            if (r.ModifyTick > rt)
                            {
                                rt = r.ModifyTick;
                            }
                        }
                    }
                }

                return rt;
            }

            public static List<EaseTalkEntityBase> GetUpdatedRecord(string fromDbAccount, long afterTickExclusive, long upToTickInclusive)
            {
                List<EaseTalkEntityBase> rt = new List<EaseTalkEntityBase>();
                foreach (var tab in _tableDict)
                {
                    tab.Value.GetUpdatedRecord(fromDbAccount, afterTickExclusive, upToTickInclusive, rt);
                }

                return rt;
            }

            /// <summary>
            /// Appends into the shared rt list and returns that same list. An account with no
            /// entries in this table adds nothing.
            /// </summary>
            private List<EaseTalkEntityBase> GetUpdatedRecord(string fromDbAccount, long afterTickExclusive, long upToTickInclusive, List<EaseTalkEntityBase> rt)
            {
                if (_dict.ContainsKey(fromDbAccount))
                {
                    foreach (var ents in _dict[fromDbAccount])
                    {
                        var ent = ents.Value;
                        long enTick = ent.ModifyTick;
                        if (enTick > afterTickExclusive && enTick <= upToTickInclusive)
                        {
                            rt.Add(ent);
                        }
                    }
                }

                return rt;
            }

            /// <summary>
            /// When notDelete is true, records flagged IsDeleted are skipped; when false, they are
            /// visited too. Each record is cast to T, which throws if the table holds another type.
            /// </summary>
            public void DoForAllRecord<T>(Action<T> action, string dbAccount, bool notDelete) where T : EaseTalkEntityBase
            {
                if (dbAccount != null)
                {
                    if (_dict.ContainsKey(dbAccount))
                    {
                        foreach (EaseTalkEntityBase ent in _dict[dbAccount].Values)
                        {
                            if (!notDelete || !ent.IsDeleted)
                            {
                                action((T)ent);
                            }
                        }
                    }
                }
                else
                {
                    foreach (var i in _dict)
                    {
                        foreach (EaseTalkEntityBase ent in i.Value.Values)
                        {
                            if (!notDelete || !ent.IsDeleted)
                            {
                                action((T)ent);
                            }
                        }
                    }
                }

            }

            /// <summary>
            /// Works like DoForAllRecord, but ends the whole walk, across accounts as well, as soon
            /// as action returns false.
            /// </summary>
            public void DoWhileTrueForAllRecordSp<T>(Func<T, bool> action, string dbAccount, bool notDelete) where T : EaseTalkEntityBase
            {
                if (dbAccount != null)
                {
                    if (_dict.ContainsKey(dbAccount))
                    {
                        foreach (EaseTalkEntityBase ent in _dict[dbAccount].Values)
                        {
                            if (!notDelete || !ent.IsDeleted)
                            {
                                bool ok = action((T)ent);
                                if (!ok) return;
                            }
                        }
                    }
                }
                else
                {
                    foreach (var i in _dict)
                    {
                        foreach (EaseTalkEntityBase ent in i.Value.Values)
                        {
                            if (!notDelete || !ent.IsDeleted)
                            {
                                bool ok = action((T)ent);
                                if (!ok) return;
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Filters the cached records and then, unless isInnerRef is true, replaces each one
            /// with Clone&lt;T&gt;(false) so the returned list holds no cache references.
            /// </summary>
            public List<T> GetAllRecord<T>(string dbAccount, Predicate<T> pred, bool notDelete, bool isInnerRef = false) where T : EaseTalkEntityBase
            {
                var list = new List<T>();
                this.DoForAllRecord<T>((a) =>
                {
                    if(pred == null || pred.Invoke(a)) list.Add(a);
                }, dbAccount, notDelete);
                if (!isInnerRef)
                {
                    var l2 = new List<T>();
                    list.ForEach((ent) =>
                    {
                        var a = ent.Clone<T>(false); l2.Add(a);
                    });
                    list = l2;
                }

                return list;
            }

            public int Count<DataType>(Predicate<DataType> pred, string dbAccount = null, bool notDelete = true) where DataType : EaseTalkEntityBase
            {
                int rt = 0;
                this.DoForAllRecord<DataType>((a) =>
                {
                    if(pred == null || pred.Invoke(a)) rt++;
                }, dbAccount, notDelete);

                return rt;
            }
            

            /// <summary>
            /// Adds one for each non-deleted record of type t in the account, reached through
            /// DbHelper.DoForAllRecordSp, and returns the total.
            /// </summary>
            public static int RemoveAll(Type t, string dbAccount)
            {
                int rt = 0;
                DbHelper.DoForAllRecordSp(
                    (a) =>
                    {
                        rt++;
                    }, t, dbAccount, true);

                return rt;
            }

            public bool Exists<T>(Predicate<T> pred, string dbAccount = null, bool notDelete = true) where T : EaseTalkEntityBase
            {
                bool isok = false;

                this.DoWhileTrueForAllRecordSp<T>((a) =>
                {
                    if (pred(a))
                    {
                        isok = true;
                        return false; // 中断循环
                    }
                    else return true;
                }, dbAccount, notDelete);
                return isok;
            }

            /// <summary>
            /// Visits every match and keeps the one with the largest ModifyTick. Only a strictly
            /// larger tick replaces the kept record, so on a tie the first visited wins. Example:
            /// matches with ticks 5, 9 and 9 return the first record with tick 9.
            /// </summary>
            public T FindFirst<T>(string dbAccount, Predicate<T> pred, bool notDelete, bool isInnerRef = false) where T : EaseTalkEntityBase
            {
                T rt = null;
                this.DoWhileTrueForAllRecordSp<T>((a) =>
                {
                    if (pred(a))
                    {
                        if(rt == null || rt.ModifyTick < a.ModifyTick) rt = a;                        
                    }                    
                    return true;
                }, dbAccount, notDelete);

                if (rt != null && !isInnerRef)
                {
                    rt = rt.Clone<T>(false);
                }

                return rt;
            }

            /// <summary>
            /// A direct lookup. A record filtered out by notDelete yields null, just as a missing
            /// one does.
            /// </summary>
            public T FindFirstById<T>(string dbAccount, string id, bool notDelete, bool isInnerRef = false) where T : EaseTalkEntityBase
            {
                if (_dict.ContainsKey(dbAccount))
                {
                    if (_dict[dbAccount].ContainsKey(id))
                    {
                        var ent = (T)_dict[dbAccount][id];
                        if (!notDelete || !ent.IsDeleted)
                        {
                            return isInnerRef ? ent : ent.Clone<T>(false);
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// Checks accounts in dictionary order and returns the first hit that passes notDelete.
            /// A deleted hit does not end the search.
            /// </summary>
            public T FindFirstById<T>(string id, bool notDelete, bool isInnerRef = false) where T : EaseTalkEntityBase
            {
                foreach (var dc in _dict)
                {
                    var dict = dc.Value;

                    if (dict.ContainsKey(id))
                    {
                        var ent = (T)dict[id];
                        if (!notDelete || !ent.IsDeleted)
                        {
                            return isInnerRef ? ent : ent.Clone<T>(false);
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// 返回原来的记录（如果有的话）
            /// </summary>
            /// <param name="rec"></param>
            /// <returns></returns>
            public EaseTalkEntityBase AddOrUpdateSynRecord(EaseTalkEntityBase rec)
            {
                // Stores the result of rec.Clone(true), not the passed object, under its account
                // and EntityId. The account's dictionary is created when absent, and the entry
                // that was replaced, or null, is returned.
                rec = rec.Clone(true);
                if (!_dict.ContainsKey(rec.DbAccount))
                {
                    _dict[rec.DbAccount] = new ConcurrentDictionary<string, EaseTalkEntityBase>();
                }
                
                EaseTalkEntityBase origRec = null;
                if (_dict[rec.DbAccount].ContainsKey(rec.EntityId))
                {
                    origRec = _dict[rec.DbAccount][rec.EntityId];
                }
                _dict[rec.DbAccount][rec.EntityId] = rec;

                return origRec;
            }

            /// <summary>
            /// Returns every account's records with no account filter, cloned unless isInnerRef is
            /// true.
            /// </summary>
            internal List<EaseTalkEntityBase> GetAllRecord(bool notDelete, bool isInnerRef = false)
            {
                var list = new List<EaseTalkEntityBase>();

                foreach(var dicDic in _dict.xSafeForEach())
                {
                    if (!notDelete) list.AddRange(dicDic.Value.Values);
                    else list.AddRange(dicDic.Value.Values.Where((a) => !a.IsDeleted));
                }

                if (!isInnerRef)
                {
                    var l2 = new List<EaseTalkEntityBase>();
                    list.ForEach((ent) =>
                    {
                        var a = ent.Clone<EaseTalkEntityBase>(false); l2.Add(a);
                    });
                    list = l2;
                }

                return list;
            }

            /// <summary>
            /// The account must already have a dictionary in this table, since the indexer below
            /// throws KeyNotFoundException otherwise. An empty list, or an empty account
            /// dictionary, removes nothing from either the cache or SQLite.
            /// </summary>
            internal void DeletePermanentlyAll<T>(List<T> list, string dbAccount) where T : EaseTalkEntityBase
            {
                if (list.xIsNullOrEmpty()) return;

                var dict = _dict[dbAccount];
                if (dict.xIsNullOrEmpty()) return;

                foreach (var ent in list)
                {
                    dict.xTryRemove(ent.EntityId);
                }

                Db.DeleteInTransaction(list.ConvertAll((a) => (object)a));
            }

            /// <summary>
            /// Swaps in an empty dictionary first, so readers stop seeing the account's records,
            /// and then deletes the old entries' rows in one transaction. The account key stays, so
            /// GetAllDbAccount still lists it.
            /// </summary>
            internal void DeletePermanentlyAll(string dbAccount)
            {
                if(_dict.ContainsKey(dbAccount))
                {
                    var dict = _dict[dbAccount];
                    if (!dict.xIsNullOrEmpty())
                    {
                        _dict[dbAccount] = new ConcurrentDictionary<string, EaseTalkEntityBase>();

                        var list = dict.Values.ToList().ConvertAll((obj) => (object)obj);
                        Db.DeleteInTransaction(list);
                    }
                }

            }
        }
    }
}
