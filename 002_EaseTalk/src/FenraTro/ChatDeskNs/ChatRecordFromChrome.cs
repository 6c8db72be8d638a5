/*
 * Keeps a parsed, up-to-date view of one chat record page and pushes each new version into chat
 * history. The constructor picks a parser from a client version check and subscribes to the chrome
 * wrapper's HTML-changed event. Each change caches the HTML, parses it into Dialog, imports that
 * dialog into ChatRecordManager (first trimming coworker turns unless syncing is on), and then
 * raises EvChatRecordChanged. The score and statement queries all read the latest Dialog, so they
 * return null or empty before the first parse.
 */
using ErenLib;
using ErenLib.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using EaseTalk.Common;
using EaseTalk.FenraTro.ChatDeskNs.Component.RecordParser;
using EaseTalk.FenraTro.ChromeDebuggerV2;
using EaseTalk.HistoryChatRecord;
using Newtonsoft.Json;
using EaseTalkClientServerShare;
using EaseTalk.FenraTro;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    /// <summary>
    /// 从千牛获取聊天记录，包括离线时的聊天记录。
    /// </summary>
    public class ChatRecordFromChrome
    {

        public event EventHandler<ChatRecordEventArgs> EvChatRecordChanged;

        public string CachedHtml { get; private set; }

        public Dialog Dialog { get; private set; }

        IChatRecordChrome _chrome;

        /// <summary>
        /// The same args instance is passed on every raise, and nothing here fills it in.
        /// </summary>
        ChatRecordEventArgs _args;

        ChatRecordParserBase _htmlParser;

        public Dictionary<long, double> GetContextNumiidsWithScore()
        {
            return Dialog?.GetContextNumiidsWithScore();
        }

        public Dictionary<long, double> GetContextCatalogIdsWithScore()
        {
            return Dialog?.GetContextCatalogIdsWithScore();
        }

        public HashSet<long> GetScennumsWithScore()
        {
            Dictionary<long, double> ss = GetContextNumiidsWithScore();
            // Returns null, not an empty set, both before any parse and when there are no scores.
            if (ss == null || ss.Count == 0) return null;
            return HashSetEx.Create(ss.Keys);
        }

        public HashSet<long> GetCatalogIdsWithScore()
        {
            Dictionary<long, double> ss = GetContextCatalogIdsWithScore();
            if (ss == null || ss.Count == 0) return null;
            return HashSetEx.Create(ss.Keys);
        }

        public ChatRecordFromChrome(IChatRecordChrome chrome,string text)
        {
            _chrome = chrome;
            _htmlParser = GetParser(text);
            _args = new ChatRecordEventArgs();
            _chrome.AddHandler_EvHtmlChanged(_chrome_EvHTMLChanged);
        }

        /// <summary>
        /// Only a V5_08_00N check selects the older parser, because both the V5_09_00N check and
        /// the fallback return the V5_09_00N parser.
        /// </summary>
        private ChatRecordParserBase GetParser(string text)
        {
            if (QnHelper.IsV5_09_00N())
            {
                return new QnChatRecordParserV5_09_00N(text);
            }
            else if (QnHelper.IsV5_08_00N())
            {
                return new QnChatRecordParserV5_08_00N(text);
            }
            else
            {
                return new QnChatRecordParserV5_09_00N(text);
            }
        }

        private void _chrome_EvHTMLChanged(object sender, HtmlChangedEventArgs e)
        {
            CachedHtml = _chrome.CachedHtml;
            // Dialog is replaced before the import and the event, so handlers of
            // EvChatRecordChanged already see the new dialog.
            Dialog = _htmlParser.Parse(_chrome.CachedHtml);
            DealChatRecord(Dialog);
            EvChatRecordChanged?.Invoke(sender, _args);
        }

        void DealChatRecord(Dialog cr)
        {
            // When syncing is off, only the turns after the last coworker line are imported.
            if (!Params.Robot.IsSynChatRec)
            {
                cr = RemoveCoworkerChatRec(cr);
            }
            int failedCount;
            int importedCount = ChatRecordManager.ImportDialogs(new List<Dialog> { cr }, out failedCount);
        }

        /// <summary>
        /// 去除同事聊天记录
        /// </summary>
        private Dialog RemoveCoworkerChatRec(Dialog cr)
        {
            Dialog curCr = cr;
            try
            {
                // Finds the last line from another account of the same shop, meaning the speaker
                // is neither the seller nor the buyer. For example, in [buyer, coworker, seller,
                // buyer] the index is 1, and the dialog is rebuilt from index 2 as [seller,
                // buyer].
                int index = cr.Statements.FindLastIndex(a =>
                {
                    //来源账号和买家账号一样，那么认为该句话来源于买家
                    if (a.Speaker == cr.SellerName || a.Speaker == cr.BuyerName) return false;
                    return TbNickHelper.IsSameShopAccount(a.Speaker, cr.SellerName);
                });
                if (index >= 0)
                {
                    index++;
                    // If the coworker line is the last statement, index equals Count and the
                    // dialog stays unchanged.
                    if (index < cr.Statements.Count)
                    {
                        curCr = Dialog.Create(cr.Statements.xCopy(index), cr.SellerName);
                    }
                }
            }
            catch (Exception e3)
            {
                // On any failure, the untrimmed dialog is returned.
                Log.Exception(e3, "RemoveCoworkerChatRec", "RemoveCoworkerChatRec");
                curCr = cr;
            }
            return curCr;
        }

        public void Test()
        {
        }

        internal List<Statement> GetBuyerClickSendMsgsAfterSeller()
        {
            List<Statement> ss = new List<Statement>();
            if (Dialog != null && !Dialog.Statements.xIsNullOrEmpty())
            {
                // Walks backward from the newest statement, collects buyer lines and skips other
                // roles, and stops at the first seller line. For example, [seller, buyerA, system,
                // buyerB] yields [buyerA, buyerB] once the list is reversed back into
                // chronological order.
                for (int i = Dialog.Statements.Count - 1; i >= 0; i--)
                {
                    Statement s = Dialog.Statements[i];
                    if (s.SpeakerRole == Statement.Role.Seller)
                    {
                        break;
                    }
                    if (s.SpeakerRole == Statement.Role.Buyer)
                    {
                        ss.Add(s);
                    }
                }
                ss.Reverse();
            }
            return ss;
        }
    }
}
