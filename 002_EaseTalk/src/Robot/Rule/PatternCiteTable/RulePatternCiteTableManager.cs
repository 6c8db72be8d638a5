/*
 * Keeps one PatternCiteTable per database account in a static concurrent map and applies rule and
 * synonym changes to it. Both change handlers act only for accounts that already have a table.
 * They queue their updates through RunInOrder, so the updates for one account run one after
 * another on the thread pool. GetCiteTable creates tables lazily, when GetRuleIdBySymbolGraph asks
 * for them.
 */
using EaseTalk.Robot.Rule.Parser;
using ErenLib.Extensions;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EaseTalk.Robot.Rule.PatternCiteTable
{
    partial class RulePatternCiteTableManager
    {
        static RulePatternCiteTableManager()
        {
            // The subscription runs once, when the class is first used, so changes raised before
            // that are not applied.
            RobotRuleEntityEx.SubscribeRobotRuleChanged(RobotRuleEntityEx_EvRobotRuleChanged);
            Synonym.SynonymEntityEx.SubscribeSynonymChanged(SynonymEntityEx_EvSynonymChanged);
        }

        private static void SynonymEntityEx_EvSynonymChanged(object sender, Robot.Synonym.SynonymChangedEventArgs e)
        {
            //防止应用启动时的同步操作删除或生意见了_dict
            if (_dict.ContainsKey(e.Entity.DbAccount))
            {
                RunInOrder(e.Entity.DbAccount, () =>
                {
                    PatternCiteTable table = GetCiteTable(e.Entity.DbAccount);
                    switch (e.ChangedType)
                    {
                        // New and Delete reindex only the patterns that the current synonym cites,
                        // while Modify also covers those cited by the previous state.
                        case Common.EntityChangedType.New:
                        case Common.EntityChangedType.Delete:
                            table.Entity_EvSynonymAddedOrDeleted(e);
                            break;
                        case Common.EntityChangedType.Modify:
                            table.Entity_EvSynonymChanged(e);
                            break;
                        default:
                            ErenLib.Util.Assert(false);
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// 由于更改的规则必定属于一个账户，但不能和同一账户的其他账户发生矛盾，所以只需要更改相应账户下的规则就可以了。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void RobotRuleEntityEx_EvRobotRuleChanged(object sender, RobotRuleChangedEventArgs e)
        {
            //防止应用启动时的同步操作删除或生意见了_dict
            if (_dict.ContainsKey(e.Entity.DbAccount))
            {
                // Rule updates share the same per-account queue as synonym updates, so both kinds
                // apply in the order they were raised.
                RunInOrder(e.Entity.DbAccount, () =>
                {
                    PatternCiteTable table = GetCiteTable(e.Entity.DbAccount);
                    switch (e.ChangedType)
                    {
                        case Common.EntityChangedType.Delete:
                            table.RemoveRobotRule(e.Entity);
                            break;
                        case Common.EntityChangedType.Modify:
                            table.ModifyRobotRule(e.Entity);
                            break;
                        case Common.EntityChangedType.New:
                            table.AddRobotRule(e.Entity);
                            break;
                    }
                });
            }
        }

        private static ConcurrentDictionary<string, PatternCiteTable> _dict = new ConcurrentDictionary<string, PatternCiteTable>();
        static private object _getCiteTableSynObj = new object();
        static private readonly object _runInOrderSynObj = new object();
        /// <summary>
        /// Holds the last queued task per account; entries are replaced but never removed.
        /// </summary>
        static private readonly Dictionary<string, Task> _lastTasks = new Dictionary<string, Task>();

        /// <summary>
        /// The lock makes reading and replacing the tail task atomic, so two callers for one
        /// account cannot chain onto the same task and then run in parallel.
        /// </summary>
        private static void RunInOrder(string dbAccount, Action action)
        {
            lock (_runInOrderSynObj)
            {
                Task last;
                _lastTasks.TryGetValue(dbAccount, out last);
                // ContinueWith with no options runs even after a faulted task, so one failed
                // update does not stall the account's queue.
                _lastTasks[dbAccount] = last == null
                    ? Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default)
                    : last.ContinueWith(t => action(), TaskScheduler.Default);
            }
        }
        /// <summary>
        /// 由于该方法很耗性能（构成一个字典）,为了提高速度，在系统启动时，就被构建出相应的缓存。所以该方法不能在任何时候使用(会造成影子对象在销毁后重新生成)
        /// </summary>
        /// <param name="dbAccount"></param>
        /// <returns></returns>
        static PatternCiteTable GetCiteTable(string dbAccount)
        {
            // GetOrAdd may call the factory more than once under contention, but it stores and
            // returns only one table.
            return _dict.GetOrAdd(dbAccount, x =>
            {
                var tbl = new PatternCiteTable(x);
                return tbl;
            });
        }

        /// <summary>
        /// 返回指定数据库账户的语义图所影响的句型列表（如果该账户没有语义图缓存，就从数据库中构建）
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="dbAccount"></param>
        /// <returns></returns>
        static public HashSet<string> GetRuleIdBySymbolGraph(SymbolGraph graph, string dbAccount)
        {
            // Queries read the table directly, outside the RunInOrder queue.
            var table = GetCiteTable(dbAccount);
            return table.GetAllPatternsBySymbolGraph(graph);
        }
    }
}
