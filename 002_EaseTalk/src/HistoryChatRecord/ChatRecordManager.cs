/*
 * Keeps the chat history as a persisted two-level map from seller name to buyer name to Dialog,
 * and offers static import, lookup, traversal, save and clear over it. ChatRecordManager is a thin
 * facade: each call forwards to the nested DialogCache, which owns the map and a running count of
 * question-answer pairs. An import first trims the oldest dialogs when the count passes 2000. It
 * then adds or merges each incoming dialog and works out which pairs were added and which were
 * dropped. Only after the whole batch does the facade raise the added and removed events, with the
 * combined lists.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using EaseTalk.Common;
using EaseTalk.Common.Account;
using EaseTalk.Robot.Rule.QaCiteTableV2;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.FileSerializer;
using Newtonsoft.Json;

namespace EaseTalk.HistoryChatRecord
{
    class ChatRecordManager
    {
        /// <summary>
        /// Reads the cached pair count, which is computed by a full traversal on first read and
        /// then kept up to date by imports and clears.
        /// </summary>
        public static int QACount
        {
            get
            {
                return DialogCache.QaCount;
            }
        }

        /// <summary>
        /// Counting overload of the list-returning ImportDialogs below; it raises the same events
        /// and returns the number of added pairs.
        /// </summary>
        public static int ImportDialogs(List<Dialog> hdlist, out int removeCount)
        {
            List<QuestionAnswerPair> removedQAPairs;
            var addedQa = ImportDialogs(hdlist, out removedQAPairs);
            removeCount = removedQAPairs.Count;
            return addedQa.Count;
        }

        /// <summary>
        /// An empty or null name acts as a wildcard. With both set, the result is a one-item list
        /// whose item is null when no such dialog exists; with only a seller set, the result is
        /// null for an unknown seller.
        /// </summary>
        public static List<Dialog> GetDialogs(string seller, string buyer)
        {
            bool sellerIsNullOrEmpty = string.IsNullOrEmpty(seller);
            bool buyerIsNullOrEmpty = string.IsNullOrEmpty(buyer);

            if (sellerIsNullOrEmpty && buyerIsNullOrEmpty)
            {
                return DialogCache.GetAllDialogs();
            }
            else if (sellerIsNullOrEmpty)
            {
                return DialogCache.GetBuyerDialogs(buyer);
            }
            else if (buyerIsNullOrEmpty)
            {
                return DialogCache.GetSellerDialogs(seller);
            }
            else
            {
                return new List<Dialog>() { DialogCache.GetDialog(seller, buyer) };
            }
        }

        /// <summary>
        /// The callback gets one message line at a time, together with its statement and dialog,
        /// taken from header statements and question statements only.
        /// </summary>
        public static void TraverseTalkStatements(Action<string, Statement, Dialog> cb)
        {
            DialogCache.TraverseTalkStatements(cb);
        }

        /// <summary>
        /// Touching DialogCache here runs its static constructor, so the chat record file is loaded
        /// at this point rather than on first use.
        /// </summary>
        public static void Init()
        {
            DialogCache.Init();
        }

        public static void Save()
        {
            DialogCache.Save();
        }

        /// <summary>
        /// Subscribers to EvClearAll are told after the cache is emptied and its count set to zero.
        /// </summary>
        public static void ClearAll()
        {
            DialogCache.ClearAll();
            OnCleaAllData();
        }

        public static HashSet<string> GetSellers()
        {
            return DialogCache.GetSellers();
        }

        /// <summary>
        /// All three events are raised with a null sender; EvClearAll also passes null event args.
        /// </summary>
        public static event EventHandler<ChatRecordChangedEventArgs> EvAddedQAPair;
        public static event EventHandler<ChatRecordChangedEventArgs> EvRemovedQAPair;
        public static event EventHandler<ChatRecordChangedEventArgs> EvClearAll;

        static void OnAddedQAPair(List<QuestionAnswerPair> addQAPairs)
        {
            EvAddedQAPair?.Invoke(null, new ChatRecordChangedEventArgs(addQAPairs));
        }

        static void OnRemovedQAPair(List<QuestionAnswerPair> removeQAPairs)
        {
            EvRemovedQAPair?.Invoke(null, new ChatRecordChangedEventArgs(removeQAPairs));
        }

        static void OnCleaAllData()
        {
            EvClearAll?.Invoke(null, null);
        }

        /// <summary>
        /// Visits every pair of every dialog whose seller name maps to the given main account.
        /// </summary>
        public static void TraverseSellerDialogQA(string account, Action<QuestionAnswerPair> action)
        {
            DialogCache.TraverseSellerDialogQA(account, action);
        }

        /// <summary>
        /// Pairs from every dialog are gathered first and each event fires at most once, after the
        /// loop. If a dialog throws, the exception is logged and no event fires. The pairs gathered
        /// before the failure are still returned and left in removedQAs.
        /// </summary>
        public static List<QuestionAnswerPair> ImportDialogs(List<Dialog> hdlist, out List<QuestionAnswerPair> removedQAs)
        {
            var qalist = new List<QuestionAnswerPair>();
            removedQAs = new List<QuestionAnswerPair>();

            try
            {
                foreach (var dialog in hdlist)
                {
                    List<QuestionAnswerPair> removedQAPiars;
                    qalist.AddRange(ImportDialog(dialog, out removedQAPiars));
                    removedQAs.AddRange(removedQAPiars);
                }

                if (qalist.Count > 0)
                    OnAddedQAPair(qalist);

                if (removedQAs.Count > 0)
                    OnRemovedQAPair(removedQAs);
            }
            catch (Exception er)
            {
                Log.Exception(er);
            }

            return qalist;
        }

        static List<QuestionAnswerPair> ImportDialog(Dialog dialog, out List<QuestionAnswerPair> removedQAPairs)
        {
            return DialogCache.ImportDialog(dialog, out removedQAPairs);
        }

        /// <summary>
        /// Returns null when the dialog is missing or has no statements. Otherwise it returns a
        /// copy, so callers can change it without touching the cached dialog.
        /// </summary>
        internal static List<Statement> GetLastTalkStatements(string seller, string buyer, int maxCount)
        {
            List<Statement> ls = null;

            try
            {
                var d = DialogCache.GetDialog(seller, buyer);

                if (d?.Statements.xIsNullOrEmpty() == false)
                {
                    // With 10 statements and maxCount 3, the copy starts at index 7, so only the
                    // newest statements are kept.
                    if (d.Statements.Count > maxCount)
                    {
                        ls = d.Statements.xCopy(d.Statements.Count - maxCount, -1);
                    }
                    else
                    {
                        ls = d.Statements.xClone();
                    }
                }
            }
            catch (Exception er)
            {
                Log.Exception(er);
            }

            return ls;
        }

        /// <summary>
        /// Holds the persisted map in _s and the pair count in _qaCount. Every change to the map
        /// sets IsDirty, so the next Save writes it out.
        /// </summary>
        static class DialogCache
        {
            /// <summary>
            /// A value of -1 marks the count as unknown; the static constructor starts it there,
            /// and the getter then recounts on first read.
            /// </summary>
            static int _qaCount;

            public static int QaCount
            {
                get
                {
                    if (_qaCount < 0)
                    {
                        _qaCount = CountQaCount();
                    }
                    return _qaCount;
                }
                set
                {
                    _qaCount = value;
                }
            }

            static SeriableObject<ConcurrentDictionary<string, ConcurrentDictionary<string, Dialog>>> _s;

            static int CountQaCount()
            {
                int n = 0;
                TraverseDialog(dialog =>
                {
                    n += dialog.QuestionAnswerPairs.Count();
                });
                return n;
            }

            /// <summary>
            /// The parameter is the incoming dialog; it is matched to a stored one by seller and
            /// buyer name. A new pair is all added; for a known pair, Dialog.MergeStatements builds
            /// the merged dialog. It is stored only if it differs, and the added pairs are those
            /// with no matching first question in the old one.
            /// </summary>
            public static List<QuestionAnswerPair> ImportDialog(Dialog previous, out List<QuestionAnswerPair> removedQAPairs)
            {
                removedQAPairs = new List<QuestionAnswerPair>();
                var addedQAPairs = new List<QuestionAnswerPair>();

                // Trimming runs before the merge, so pairs it removes are reported in the same
                // import as the pairs added.
                if (NeedClean())
                {
                    removedQAPairs = Clean();
                }

                var previousDialog = GetDialog(previous.SellerName, previous.BuyerName);

                if (previousDialog == null)
                {
                    AddDialog(previous);
                    addedQAPairs = new List<QuestionAnswerPair>(previous.QuestionAnswerPairs);
                }
                else
                {
                    var currentDialog = Dialog.MergeStatements(previousDialog, previous.Statements, previous.SellerName);
                    if (!currentDialog.Equals(previousDialog))
                    {
                        ReplaceDialog(previousDialog, currentDialog);
                        addedQAPairs = CalAddedQAPair(previousDialog, currentDialog);
                    }
                }

                // The stored count moves by the net change. For example, 5 added and 12 trimmed
                // lower it by 7.
                QaCount += addedQAPairs.Count - removedQAPairs.Count;

                return addedQAPairs;
            }

            static List<QuestionAnswerPair> CalAddedQAPair(Dialog hd, Dialog nd)
            {
                var addedPairs = new List<QuestionAnswerPair>();
                int i = 0;
                foreach (var npair in nd.QuestionAnswerPairs)
                {
                    if (!QAContains(hd.QuestionAnswerPairs, npair))
                    {
                        addedPairs.Add(npair);
                    }
                    ++i;
                }
                return addedPairs;
            }

            /// <summary>
            /// Two pairs are treated as the same when their first question statements are equal;
            /// later questions and answers are not compared. A pair with no question statements
            /// makes First throw.
            /// </summary>
            static bool QAContains(IEnumerable<QuestionAnswerPair> pairs, QuestionAnswerPair pair)
            {
                var ni = pair.QuestionStaments.First();
                foreach (var p in pairs)
                {
                    if (p.QuestionStaments.First().Equals(ni))
                        return true;
                }
                return false;
            }

            /// <summary>
            /// When the buyer name is unchanged the entry is overwritten in place; otherwise the
            /// old buyer key is removed and the new one added under the same seller. If the old
            /// seller is unknown, a fresh seller bucket is created for the new dialog.
            /// </summary>
            static void ReplaceDialog(Dialog oldDialog, Dialog newDialog)
            {
                if (_s.Data.ContainsKey(oldDialog.SellerName))
                {
                    var bbdialog = _s.Data[oldDialog.SellerName];
                    if (oldDialog.BuyerName == newDialog.BuyerName)
                    {
                        bbdialog[oldDialog.BuyerName] = newDialog;
                    }
                    else
                    {
                        bbdialog.xTryRemove(oldDialog.BuyerName);
                        bbdialog[newDialog.BuyerName] = newDialog;
                    }
                }
                else
                {
                    _s.Data[newDialog.SellerName] = new ConcurrentDictionary<string, Dialog>();
                    _s.Data[newDialog.SellerName][newDialog.BuyerName] = newDialog;
                }
                _s.IsDirty = true;
            }

            /// <summary>
            /// True when the second dialog has more statements, or ends later, or starts earlier
            /// than the first. For example, three statements against three, with a later last time,
            /// gives true.
            /// </summary>
            static bool HasNewerStatements(Dialog hd, Dialog nd)
            {
                var h = hd.Statements;
                var n = nd.Statements;

                if (h.xCount() < n.xCount()) return true;
                else if (n.xCount() == 0) return false;
                else if (n.xLast().Time > h.xLast().Time || n[0].Time < h[0].Time) return true;
                else return false;
            }

            /// <summary>
            /// The trim budget is the larger of the cite-table sum minus 1800 and 200. A sum of
            /// 2500 gives 700, while a sum of 1000 gives 200. The budget is checked before each
            /// dialog, so one dialog can take the total past it.
            /// </summary>
            static List<QuestionAnswerPair> Clean()
            {
                var qalist = new List<QuestionAnswerPair>();
                int ctimt = (int)(CiteTableManagerV2.GetCountInDictSum() - 1800);
                int maxc = 200;
                int maxCount = Math.Max(ctimt, maxc);

                var dlist = new List<Dialog>();
                // Dialogs are copied into a list first; the loop below then removes and replaces
                // map entries while walking the list, not the map.
                TraverseDialog(dialog =>
                {
                    dlist.Add(dialog);
                });

                // Oldest dialogs by start time are trimmed first.
                dlist.Sort((l, r) => l.StartTime.CompareTo(r.StartTime));
                foreach (var dialog in dlist)
                {
                    if (qalist.Count >= maxCount)
                    {
                        break;
                    }

                    // Each dialog keeps only the statements after its first gap of more than a
                    // day. When Dialog.Create returns null, the whole dialog and all its pairs are
                    // dropped.
                    var statements = GetStatementsAfterBreak(dialog);
                    var ndialog = Dialog.Create(statements, dialog.SellerName);

                    if (ndialog == null)
                    {
                        RemoveDialog(dialog);
                        qalist.AddRange(dialog.QuestionAnswerPairs);
                    }
                    else
                    {
                        ReplaceDialog(dialog, ndialog);
                        qalist.AddRange(GetRemovedQAPairs(dialog, ndialog));
                    }
                }

                return qalist;
            }

            static List<QuestionAnswerPair> GetRemovedQAPairs(Dialog hd, Dialog nd)
            {
                var removedCount = new List<QuestionAnswerPair>();
                try
                {
                    // A trimmed dialog with no pairs yields an empty list here, so none of its old
                    // pairs are reported as removed.
                    if (nd.QuestionAnswerPairs.Count() > 0)
                    {
                        // Old pairs are matched against the first question of every pair in the
                        // trimmed dialog. Every old pair with no match is reported as removed.
                        foreach (var p in hd.QuestionAnswerPairs.xSafeForEach())
                        {
                            if (!QAContains(nd.QuestionAnswerPairs, p))
                            {
                                removedCount.Add(p);
                            }
                        }
                    }
                }
                catch (Exception er)
                {
                    Log.Exception(er);
                }

                return removedCount;
            }

            /// <summary>
            /// Returns null when there is no gap. For times day 1, day 1, day 4, the break is at
            /// index 2, so one statement is kept.
            /// </summary>
            static List<Statement> GetStatementsAfterBreak(Dialog dialog)
            {
                var noloadIdx = FindBreakIndex(dialog.Statements);

                if (noloadIdx < 0) return null;
                else return dialog.Statements.GetRange(noloadIdx, dialog.Statements.Count - noloadIdx);
            }

            /// <summary>
            /// A gap must be strictly over one day, so exactly 24 hours does not count. Lists of
            /// zero or one statement return -1.
            /// </summary>
            static int FindBreakIndex(List<Statement> statements)
            {
                for (int index = 1; index < statements.Count; index++)
                {
                    if ((statements[index].Time - statements[index - 1].Time).TotalDays > 1)
                        return index;
                }
                return -1;
            }

            /// <summary>
            /// Reading QaCount here can trigger the full recount if the count is still unknown.
            /// </summary>
            static bool NeedClean()
            {
                return QaCount > 2000;
            }


            public static void Save()
            {
                _s.SaveToFile(false);
            }

            public static void TraverseTalkStatements(Action<string, Statement, Dialog> cb)
            {
                TraverseDialog(d =>
                {
                    TraverseTalkStatements(d, cb);
                });
            }

            /// <summary>
            /// Answer statements are not visited, only header statements and the question
            /// statements of each pair.
            /// </summary>
            static void TraverseTalkStatements(Dialog d, Action<string, Statement, Dialog> cb)
            {
                if (d.HeaderStatements != null && d.HeaderStatements.Count > 0)
                {
                    foreach (var q in d.HeaderStatements)
                    {
                        TraverseTalkStatements(q, d, cb);
                    }
                }

                if (d.QuestionAnswerPairs != null && d.QuestionAnswerPairs.Count() > 0)
                {
                    foreach (var p in d.QuestionAnswerPairs)
                    {
                        foreach (var q in p.QuestionStaments)
                        {
                            TraverseTalkStatements(q, d, cb);
                        }
                    }
                }
            }

            /// <summary>
            /// The callback runs once per message line, and a statement with null lines is skipped.
            /// </summary>
            static void TraverseTalkStatements(Statement statement, Dialog dialog, Action<string, Statement, Dialog> cb)
            {
                if (statement.MessageLines == null) return;

                foreach (var msg in statement.MessageLines)
                {
                    cb(msg, statement, dialog);
                }
            }

            /// <summary>
            /// Does nothing if loading failed and _s is null. An exception from the action for one
            /// dialog is logged and the walk goes on with the next.
            /// </summary>
            public static void TraverseDialog(Action<Dialog> action)
            {
                if (_s == null || _s.Data == null) return;

                foreach (var kv in _s.Data)
                {
                    foreach (var kv2 in kv.Value)
                    {
                        try
                        {
                            action(kv2.Value);
                        }
                        catch (Exception er)
                        {
                            Log.Exception(er);
                        }
                    }
                }
            }

            /// <summary>
            /// The count is set to 0 rather than -1, so no recount follows the clear.
            /// </summary>
            public static void ClearAll()
            {
                _s.ClearAll();
                _s.Data = _s.Data;
                _qaCount = 0;
            }

            /// <summary>
            /// A failed load is logged and leaves _s null.
            /// </summary>
            static DialogCache()
            {
                _qaCount = -1;
                try
                {
                    _s = new SeriableObject<ConcurrentDictionary<string, ConcurrentDictionary<string, Dialog>>>(
                        Constant.ChatRecordFile,
                        () => new ConcurrentDictionary<string, ConcurrentDictionary<string, Dialog>>(),
                        true, false, true);
                }
                catch (Exception er)
                {
                    Log.Exception(er);
                }
            }

            public static void Init()
            {
            }

            public static HashSet<string> GetSellers()
            {
                var aset = new HashSet<string>();
                foreach (var kv in _s.Data)
                {
                    aset.Add(kv.Key);
                }
                return aset;
            }

            /// <summary>
            /// The map is marked dirty even when the seller is not present.
            /// </summary>
            static void RemoveDialog(Dialog dialog)
            {
                if (_s.Data.ContainsKey(dialog.SellerName))
                {
                    var ss = _s.Data[dialog.SellerName];
                    ss.xTryRemove(dialog.BuyerName);
                }
                _s.IsDirty = true;
            }

            /// <summary>
            /// Builds one list from three parts: new statements earlier than the old first, then
            /// the whole old list, then new statements later than the old last. For example, old
            /// times 5 and 6 with new times 3, 5, 6 and 8 give 3, 5, 6, 8.
            /// </summary>
            static List<Statement> MergeStatements(Dialog hData, Dialog nData)
            {
                if (hData.Statements.xIsNullOrEmpty())
                    return nData.Statements;
                else if (nData.Statements.xIsNullOrEmpty())
                    return hData.Statements;

                //带合并的列表
                var hstatements = hData.Statements;
                var nstatements = nData.Statements;

                var hstart = CountHeadStatements(hstatements, nstatements);
                var nend = CountTailStatements(hstatements, nstatements);

                var list = new List<Statement>();

                if (hstart > 0)
                    list.AddRange(nstatements.GetRange(0, hstart));
                list.AddRange(hstatements);

                if (nend > 0)
                {
                    list.AddRange(nstatements.GetRange(nstatements.Count - nend, nend));
                }

                return list;
            }

            /// <summary>
            /// Walks the new list from its end, counting statements later than the old last one. A
            /// statement at the same time counts unless it equals the old last, which ends the
            /// walk, as does any earlier one. For old last time 6 and new times 5, 6, 7 and 8,
            /// where the new 6 equals the old last, it returns 2.
            /// </summary>
            static int CountTailStatements(List<Statement> hstatements, List<Statement> nstatements)
            {
                var hend = hstatements.xLast().Time;
                int location = 0;
                for (int index = nstatements.Count - 1; index >= 0; --index)
                {
                    var n = nstatements[index];
                    if (n.Time > hend)
                    {
                        location++;
                    }
                    else if (n.Time == hend)
                    {
                        if (!n.Equals(hstatements.xLast()))
                        {
                            location++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                return location;
            }

            /// <summary>
            /// Mirror of the tail count: walks the new list from its start, counting statements
            /// before the old first one. It stops at an equal statement or at a later time.
            /// </summary>
            static int CountHeadStatements(List<Statement> hstatements, List<Statement> nstatements)
            {
                var hstart = hstatements[0].Time;
                int location = 0;
                for (int index = 0; index < nstatements.Count; index++)
                {
                    var n = nstatements[index];
                    if (n.Time < hstart)
                    {
                        location++;
                    }
                    else if (n.Time == hstart)
                    {
                        if (!n.Equals(hstatements[0]))
                        {
                            location++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                return location;
            }

            /// <summary>
            /// An existing dialog for the same seller and buyer is overwritten.
            /// </summary>
            static void AddDialog(Dialog dialog)
            {
                if (!_s.Data.ContainsKey(dialog.SellerName))
                    _s.Data[dialog.SellerName] = new ConcurrentDictionary<string, Dialog>();
                _s.Data[dialog.SellerName][dialog.BuyerName] = dialog;
                _s.IsDirty = true;
            }

            /// <summary>
            /// Returns null when either the seller or the buyer is not in the map.
            /// </summary>
            public static Dialog GetDialog(string seller, string buyer)
            {
                if (_s?.Data.ContainsKey(seller) == false) return null;
                var abuyers = _s.Data[seller];
                if (!abuyers.ContainsKey(buyer))
                    return null;
                else
                    return abuyers[buyer];
            }

            public static List<Dialog> GetAllDialogs()
            {
                var rtlist = new List<Dialog>();
                TraverseDialog(dialog =>
                {
                    rtlist.Add(dialog);
                });
                return rtlist;
            }

            /// <summary>
            /// Seller keys are grouped through AccountHelper.GetMainAccount. Every dialog of each
            /// matching seller is visited, and every pair within it.
            /// </summary>
            internal static void TraverseSellerDialogQA(string account, Action<QuestionAnswerPair> action)
            {
                foreach (var kv in from kv in _s?.Data.xSafeForEach()
                                   let s = kv.Key
                                   let s1 = AccountHelper.GetMainAccount(s)
                                   where account == s1
                                   select kv)
                {
                    foreach (var kv2 in kv.Value)
                    {
                        foreach (var p in kv2.Value.QuestionAnswerPairs)
                        {
                            action(p);
                        }
                    }
                }
            }

            /// <summary>
            /// One buyer may talk to several sellers, so each seller bucket is searched and every
            /// match is collected.
            /// </summary>
            internal static List<Dialog> GetBuyerDialogs(string buyer)
            {
                var ls = new List<Dialog>();
                foreach (var c in _s.Data.Values)
                {
                    if (c.TryGetValue(buyer, out var d))
                    {
                        ls.Add(d);
                    }
                }
                return ls;
            }

            internal static List<Dialog> GetSellerDialogs(string seller)
            {
                if (!_s.Data.ContainsKey(seller)) return null;
                return _s.Data[seller].Values.ToList();
            }
        }
    }
}
