/*
 * Tracks the OCR-read dialog with the buyer currently shown and raises EvChatRecordChanged when
 * the buyer or that dialog changes. SetStatements is the entry point. On a buyer switch it parks
 * the old dialog in a per-buyer cache and restores any cached dialog for the new buyer. It then
 * time-fixes the new statements against prior ones and merges them in. Each changed dialog is
 * copied, optionally trimmed of coworker lines, and imported into ChatRecordManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EaseTalk.Common;
using EaseTalk.HistoryChatRecord;

using ErenLib;
using ErenLib.Collection;
using EaseTalkClientServerShare;
using ErenLib.Extensions;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    public class ChatRecordFromOcr
    {
        /// <summary>
        /// Pairs a dialog with its buyer; the dialog may be null while the buyer is set, as after a
        /// clear.
        /// </summary>
        class DialogAndBuyer
        {
            public Dialog TheDlg;
            public string Buyer;
            public DialogAndBuyer(Dialog theDlg, string buyer)
            {
                TheDlg = theDlg;
                Buyer = buyer;
            }
        }

        /// <summary>
        /// Holds dialogs of buyers switched away from, keyed by buyer name, so returning to a buyer
        /// restores its dialog.
        /// </summary>
        class DialogCache
        {
            Cache<string, Dialog> _cache;
            public DialogCache()
            {
                _cache = new Cache<string, Dialog>(100);
            }
            /// <summary>
            /// Null dialogs are ignored, and a later save for the same buyer overwrites the earlier
            /// one; exceptions are logged and swallowed.
            /// </summary>
            public void Save(Dialog d)
            {
                try
                {
                    if(d != null)
                    {
                        string key = d.BuyerName;
                        _cache[key] = d;
                    }
                }
                catch(Exception e)
                {
                    Log.Exception(e);
                }
            }
            /// <summary>
            /// Returns null when nothing is cached for the buyer.
            /// </summary>
            public Dialog Fetch(string buyer)
            {
                Dialog r = null;
                _cache.TryGetValue(buyer, out r);
                return r;
            }
        }
        


        /// <summary>
        /// Always raised with the same empty args instance, so handlers must read Dialog to see the
        /// new state.
        /// </summary>
        public event EventHandler<ChatRecordEventArgs> EvChatRecordChanged;

        string _seller;
        DialogAndBuyer _dab;
        DialogCache _cache;
        ChatRecordEventArgs _args;


        public Dictionary<long, double> GetContextNumiidsWithScore()
        {
            return Dialog?.GetContextNumiidsWithScore();
        }

        public Dictionary<long, double> GetContextCatalogIdsWithScore()
        {
            return Dialog?.GetContextCatalogIdsWithScore();
        }

        /// <summary>
        /// Returns null, not an empty set, when there is no dialog or no scored ids; otherwise only
        /// the ids, without scores.
        /// </summary>
        public HashSet<long> GetContextNumiids()
        {
            var dic = GetContextNumiidsWithScore();
            if(dic == null || dic.Count == 0)
            {
                return null;
            }

            return HashSetEx.Create(dic.Keys);
        }

        public HashSet<long> GetContextCatalogIds()
        {
            var dic = GetContextCatalogIdsWithScore();
            if (dic == null || dic.Count == 0)
            {
                return null;
            }

            return HashSetEx.Create(dic.Keys);
        }


        public ChatRecordFromOcr(string seller)
        {
            _cache = new DialogCache();
            _seller = seller;
            _args = new ChatRecordEventArgs();

        }

        /// <summary>
        /// Null before any buyer is set and whenever the current dialog has been cleared.
        /// </summary>
        public Dialog Dialog => _dab?.TheDlg;


        /// <summary>
        /// An empty buyer clears the dialog and always raises the event; otherwise the event fires
        /// only if the buyer changed or the merged dialog differs.
        /// </summary>
        public void SetStatements(List<Statement> statements, string curWw, string curBuyer, bool forceNoClosingPersonKV=false)
        {
            if(string.IsNullOrEmpty(curBuyer))
            {
                _cache.Save(Dialog);
                _dab = new DialogAndBuyer(null, curBuyer);
                OnSpeakerChanged();
            }
            else
            {

                bool isSpeakerChanged = false;
                bool isChatRecordChanged = false;


                // The first call also counts as a switch, since a null _dab differs from any
                // buyer. The new buyer's dialog is fetched before the old one is saved.
                if (_dab?.Buyer != curBuyer)
                {
                    isSpeakerChanged = true;
                    var dlg = _cache.Fetch(curBuyer);

                    _cache.Save(Dialog);

                    _dab = new DialogAndBuyer(dlg, curBuyer);
                }


                // Empty statements clear the dialog unless forceNoClosingPersonKV is set, and
                // count as a change only if there was a dialog.
                if (statements.xIsNullOrEmpty())
                {
                    if (!forceNoClosingPersonKV)
                    {
                        isChatRecordChanged = Dialog != null;
                        _dab = new DialogAndBuyer(null, curBuyer);
                    }
                }
                else
                {


                    // Times are fixed against prior statements before merging, so the merge
                    // compares fixed times.
                    var pres = GetPreStatements(Dialog, curWw, curBuyer);

                    QnOcr.StatementTimeFixer.Fix(statements, pres);


                    var dlg2 = Dialog.MergeStatements(Dialog, statements, curWw);

                    // Only a result unequal to the current dialog replaces it and is persisted.
                    if(!dlg2.Equals(Dialog))
                    {
                        _dab = new DialogAndBuyer(dlg2, curBuyer);
                        isChatRecordChanged = true;

                        DoSaveNewChatRecord(dlg2);
                    }
                }

                if (isSpeakerChanged | isChatRecordChanged)
                {
                    OnSpeakerChanged();
                }
            }
        }

        /// <summary>
        /// Clones the current statements, or when there are none loads the last 10 stored for this
        /// seller and buyer; on an exception it logs and returns null.
        /// </summary>
        private List<Statement> GetPreStatements(Dialog dialog, string seller, string curBuyer)
        {
            List<Statement> pres = null;
            try
            {
                if (dialog != null && !dialog.Statements.xIsNullOrEmpty())
                {
                    pres = dialog.Statements.xClone();
                }
                else
                {
                    pres = ChatRecordManager.GetLastTalkStatements(seller, curBuyer, 10);
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }

            return pres;
        }

        private void OnSpeakerChanged()
        {
            EvChatRecordChanged?.Invoke(this, _args);
        }


        /// <summary>
        /// Speaker of the first buyer-role statement, or null when there is none.
        /// </summary>
        private string GetFirstBuyerSpeaker(List<Statement> sts)
        {
            if(sts != null)
            {
                var fist = sts.FirstOrDefault(x => x.SpeakerRole == Statement.Role.Buyer);
                return fist?.Speaker;
            }
            return null;
        }


        /// <summary>
        /// True if a has statements and b is null or empty, or if a's last statement is later.
        /// Equal times fall to the longer last message: both at 10:05 with 12 and 8 characters
        /// gives true.
        /// </summary>
        private bool IsLaterThan(Dialog a, Dialog b)
        {
            bool r = false;
            if (a.Statements.Count > 0)
            {
                if (b == null || b.Statements.xIsNullOrEmpty())
                {
                    r = true;
                }
                else
                {
                    Statement aL = a.Statements.xLast();
                    Statement bL = b.Statements.xLast();
                    int flag = aL.Time.CompareTo(bL.Time);
                    if (flag == 0)
                    {
                        flag = aL.Message.Length.CompareTo(bL.Message.Length);
                    }

                    r = flag > 0;
                }
            }

            return r;
        }


        /// <summary>
        /// Adds only incoming statements whose time is absent, then stable-sorts by time. With
        /// existing 10:00 and 10:01 and incoming 10:01 and 10:02, only 10:02 is added.
        /// </summary>
        private Dialog MergeStatements(List<Statement> a)
        {
            List<Statement> sts = ListEx.Create(Dialog?.Statements);
            foreach (var c in a)
            {
                if (IsTimeAbsent(sts, c))
                {
                    sts.Add(c);
                }
            }
            sts = Statement.StableSortByTime(sts);
            return Dialog.Create(sts, _seller);
        }

        private bool IsTimeAbsent(List<Statement> a, Statement s)
        {
            return !a.Exists(x => x.Time == s.Time);
        }




        /// <summary>
        /// Copies the statement list into a new dialog, so the coworker trim never alters the live
        /// dialog.
        /// </summary>
        private void DoSaveNewChatRecord(Dialog d)
        {
            if(d != null && !d.Statements.xIsNullOrEmpty())
            {
                d = Dialog.Create(new List<Statement>(d.Statements), d.SellerName);


                if(!Params.Robot.IsSynChatRec)
                {
                    //clear coworker's chat record
                    d = RemoveCoworkerChatRec(d);
                }            


                int a = ChatRecordManager.ImportDialogs(new List<Dialog>() { d }, out int _);
            }
        }

        private Dialog RemoveCoworkerChatRec(Dialog cr)
        {
            Dialog r = cr;

            try
            {
                // A coworker speaks as neither this seller nor this buyer but shares the seller's
                // shop account.
                int i = cr.Statements.FindLastIndex(a => a.Speaker != cr.SellerName && a.Speaker != cr.BuyerName && TbNickHelper.IsSameShopAccount(a.Speaker, cr.SellerName));

                // Keeps only statements after the last coworker line; if that line is last, the
                // dialog stays whole.
                if(i >= 0)
                {
                    i++;
                    if (i < cr.Statements.Count)
                    {
                        r = Dialog.Create(cr.Statements.xCopy(i), cr.SellerName);
                    }
                }
            }
            catch(Exception e)
            {
                Log.Exception(e);
                r = cr;
            }

            return r;
        }







        public void Test()
        {

        }


        /// <summary>
        /// Walks back collecting buyer statements until a seller statement, skipping other roles,
        /// then reverses: seller, buyer A, buyer B gives [A, B].
        /// </summary>
        internal List<Statement> GetStatementTheBuyerJustSent()
        {
            var r = new List<Statement>();
            if(Dialog != null && !Dialog.Statements.xIsNullOrEmpty())
            {
                for (int i = Dialog.Statements.Count - 1; i >= 0; i--)
                {
                    Statement s = Dialog.Statements[i];

                    if (s.SpeakerRole == Statement.Role.Seller)
                        break;
                    if (s.SpeakerRole == Statement.Role.Buyer)
                    {
                        r.Add(s);
                    }
                }

                r.Reverse();
            }

            return r;
        }

        /// <summary>
        /// The empty seller is passed as the buyer, so SetStatements caches and clears the dialog
        /// and raises the event.
        /// </summary>
        internal void ConnectionTest_ClearSellerBuyerPair(string seller, string buyer)
        {
            if(string.IsNullOrEmpty(seller))//seller online test
            {
                SetStatements(null, buyer, seller, true);
            }
        }
    }
}
