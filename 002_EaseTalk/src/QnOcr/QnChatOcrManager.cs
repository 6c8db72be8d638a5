/*
 * Polls the active chat desk on a timer, detects when its chat-record area has changed by
 * comparing a fingerprint, and turns that area into a list of Statement objects, either by OCR of
 * the screenshot's text columns or by parsing clipboard text, then passes them to
 * desk.ChatRecord.SetStatements. Start begins asynchronous OCR initialization and a non-reentrant
 * timer that calls Loop every 300 ms. Loop checks the init state, asks GetDeskIfChatChanged for a
 * desk, and tries two caches (same fingerprint, then same row layout) before doing expensive work.
 * The OCR path walks rows upward from the bottom, finds speaker rows, groups the rows below each
 * into RowsOfOneStatement, and OCRs only columns that still lack text. Shared static state
 * includes the last successful seller/buyer pair, a fingerprint per seller, a per-conversation
 * result cache and an init state whose setter refreshes the alert tips.
 */
using ErenLib;
using ErenLib.Collection;
using ErenLib.Extensions;
using ErenLib.Misc;
using EaseTalk.AssistWindow;
using EaseTalk.Common;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.FenraTro.ChatDeskNs.Component;
using EaseTalk.HistoryChatRecord;
using EaseTalkClientServerShare;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace EaseTalk.QnOcr
{
    internal static partial class QnChatOcrManager
    {
        /// <summary>
        /// Holds the last successful DetectResult per conversation, keyed by GetCacheKey(buyer,
        /// seller); it is built with 100 and written only by AddStatementsToFignerPrintCacheIfNeed
        /// after a normal-image parse that produced statements.
        /// </summary>
        private static Cache<string, DetectResult> _buyerStatementCache = new Cache<string, DetectResult>(100);

        /// <summary>
        /// One cached detection: the chat fingerprint, the statements built from it, and the row
        /// layout they came from, so a later scan can reuse the statements on an equal fingerprint
        /// or an equal layout.
        /// </summary>
        private class DetectResult
        {
            public ConstIntArray FingerPrint;
            /// <summary>
            /// Kept private and read only through IsChatStructureEqual; the statements are never
            /// rebuilt from it.
            /// </summary>
            private List<ChatRowRegion> RowRegions;
            public List<EaseTalk.HistoryChatRecord.Statement> Statements;
            public DetectResult(ConstIntArray a, List<EaseTalk.HistoryChatRecord.Statement> b, ChatRegionAnalyzeResult c)
            {
                FingerPrint = a;
                Statements = b;
                RowRegions = c.RowRegions;
            }
            /// <summary>
            /// Two null lists are equal, one null list is unequal, otherwise both lists need the
            /// same count and every row pair, compared in order, must match. Example: a cached
            /// 5-row layout against a new 6-row layout returns false without checking any row.
            /// </summary>
            public bool IsChatStructureEqual(List<ChatRowRegion> a)
            {
                bool r = false;
                if (RowRegions == null || a == null)
                {
                    r = RowRegions == a;
                }
                else
                {
                    if (RowRegions.Count == a.Count)
                    {
                        r = true;
                        for (int i = 0; i < RowRegions.Count; i++)
                        {
                            if (!IsChatStructureEqual(RowRegions[i], a[i]))
                            {
                                r = false;
                                break;
                            }
                        }
                    }
                }
                return r;
            }
            /// <summary>
            /// Compares only the TightRegion rectangles of DetailColumns, not colors or OCR text,
            /// so two screenshots whose columns sit at the same positions and sizes count as the
            /// same structure. Null on both sides is equal; null on one side, or a different column
            /// count, is unequal.
            /// </summary>
            private bool IsChatStructureEqual(ChatRowRegion a, ChatRowRegion b)
            {
                bool r = false;
                if (a.DetailColumns == null || b.DetailColumns == null)
                {
                    r = a.DetailColumns == b.DetailColumns;
                }
                else if (a.DetailColumns.Length == b.DetailColumns.Length)
                {
                    r = true;
                    for (int i = 0; i < a.DetailColumns.Length; i++)
                    {
                        var ar = a.DetailColumns[i].TightRegion.Region;
                        var br = b.DetailColumns[i].TightRegion.Region;
                        if (!ar.Equals(br))
                        {
                            r = false;
                            break;
                        }
                    }
                }
                return r;
            }
        }

        /// <summary>
        /// UnInit is the starting value; Initing and Ok make InitOcrAsyncIfNeed return at once, and
        /// in OCR mode Loop does no work until the state is Ok.
        /// </summary>
        private enum OcrInitStateEnum
        {
            Unknown,
            Ok,
            Fail,
            UnInit,
            Initing
        }

        /// <summary>
        /// Worked out on demand by GetOcrFailReason from the live server and window-detection
        /// checks; OcrOk means both checks currently pass.
        /// </summary>
        private enum OcrFailReasonEnum
        {
            Unknown,//未知
            OcrServerFail,
            DetectChatRecWndFail,
            OcrOk,
        }

        private static OcrInitStateEnum _ocrInitStateNoUse = OcrInitStateEnum.UnInit;
        /// <summary>
        /// The setter raises OnOcrInitStateChanged only when the value differs, so assigning the
        /// same state again does not re-show or re-hide the alert on every robot tab.
        /// </summary>
        private static OcrInitStateEnum OcrInitState
        {
            get
            {
                return _ocrInitStateNoUse;
            }
            set
            {
                if (value != _ocrInitStateNoUse)
                {
                    _ocrInitStateNoUse = value;
                    OnOcrInitStateChanged(value);
                }
            }
        }

        /// <summary>
        /// Seller and buyer of the last Loop run that ended with isUpdated true; together with
        /// _preOkBuyerTime they make Loop skip the same pair for 2 seconds.
        /// </summary>
        private static string _preOkBuyer = null;
        private static string _preOkSeller = null;
        private static DateTime _preOkBuyerTime = DateTime.MinValue;
        /// <summary>
        /// Last fingerprint stored per seller; IsFingerPrintChanged compares against it, and Loop
        /// writes it after a cache hit or a finished update.
        /// </summary>
        private static ConcurrentDictionary<string, ConstIntArray> _chatRecordFingerPrintDict = new ConcurrentDictionary<string, ConstIntArray>();
        /// <summary>
        /// _preDesk and _preDeskTime let GetDeskIfChatChanged return the same desk at most about
        /// once per second.
        /// </summary>
        private static ChatDesk _preDesk = null;
        private static DateTime _preDeskTime = DateTime.MinValue;
        /// <summary>
        /// Guards the check-and-set of the init state so only one caller can move it to Initing and
        /// start an init task.
        /// </summary>
        private static object _initOcrSyn = new object();

        //如果为null则清空提示文字
        public static string GetInitTip()
        {
            return GetInitTip(OcrInitState);
        }
        /// <summary>
        /// Gives text only when the fetch method is Ocr and the state is Fail or Initing; Ok,
        /// UnInit and Unknown give null, which OnOcrInitStateChanged turns into hiding the alerts.
        /// </summary>
        private static string GetInitTip(OcrInitStateEnum value)
        {
            string r = null;
            if (Params.Robot.ChatRecordFetchMethod == Params.ChatRecordFetchMethodEnum.Ocr)
            {
                switch (value)
                {
                    case OcrInitStateEnum.Fail:
                        // The reason is recomputed from the current server and window checks, so
                        // the tip shows the present cause rather than the one seen when init
                        // failed; OcrOk reaches the default branch and leaves the tip null.
                        switch (GetOcrFailReason())
                        {
                            case OcrFailReasonEnum.DetectChatRecWndFail:
                                r = "电脑没有使用Ocr机制的兼容群聊窗口（如：EaseTalk自己做的群窗口），软件不能使用。如果确实要使用Ocr解析群聊，请联系软件客服！";
                                break;
                            case OcrFailReasonEnum.OcrServerFail:
                                r = "Ocr服务失败，软件无法使用。如果反复出现本信息，请联系软件客服！";
                                break;
                            case OcrFailReasonEnum.Unknown:
                                r = "Ocr服务失败，请联系软件客服！";
                                break;
                            default:
                                Log.Error("未处理的分支情况");
                                break;
                        }
                        break;
                    case OcrInitStateEnum.Initing:
                        // The wording depends on OcrInstaller2.CheckDependency: when it passes the
                        // user is asked to wait, otherwise the tip suggests switching to Copy mode
                        // in the settings until OCR is ready.
                        if (OcrInstaller2.CheckDependency())
                        {
                            r = "Ocr服务初始化中，请稍后几十秒后再试……";
                        }
                        else
                        {
                            r = "Ocr服务初始化中，由于耗时较久，建议暂时用Copy模式解析群聊，等Ocr可用后再切换到Ocr模式解析（在“设置-》高级设置-》AI接待-》群聊记录读取方式”中调整）";
                        }
                        break;
                }
            }
            return r;
        }

        /// <summary>
        /// Pushes the tip for the new state to every robot tab, or hides the alert there when the
        /// tip is null.
        /// </summary>
        private static void OnOcrInitStateChanged(OcrInitStateEnum a)
        {
            var tip = GetInitTip(a);
            if (tip == null)
            {
                WndAssist.HideAlertForAllRobotTabC();
            }
            else
            {
                WndAssist.ShowAlertForAllRobotTabC(tip);
            }
        }

        /// <summary>
        /// OCR counts as usable only when the image server reports OK and the chat-record window
        /// check does not return false; InitOcrAsyncIfNeed uses this to choose between Ok and Fail.
        /// </summary>
        public static bool IsOcrOk
        {
            get
            {
                bool r = Image2.Image2Helper.IsServerOk;
                r = r && ChatDesk.IsChatRecordWndDetectable(10) != false;
                return r;
            }
        }

        /// <summary>
        /// Checks the same two conditions in the same order as IsOcrOk, so a down server is
        /// reported before a window-detection failure.
        /// </summary>
        private static OcrFailReasonEnum GetOcrFailReason()
        {
            var r = OcrFailReasonEnum.Unknown;
            if (!Image2.Image2Helper.IsServerOk)
            {
                r = OcrFailReasonEnum.OcrServerFail;
            }
            else if (ChatDesk.IsChatRecordWndDetectable(10) == false)
            {
                r = OcrFailReasonEnum.DetectChatRecWndFail;
            }
            else
            {
                r = OcrFailReasonEnum.OcrOk;
            }
            return r;
        }

        /// <summary>
        /// Period in milliseconds handed to NoReEnterTimer in Start.
        /// </summary>
        private const int ScanIntervalMs = 300;
        private static NoReEnterTimer _timer = null;

        /// <summary>
        /// Timer callback for one scan. It finds a changed desk, reuses cached statements if it
        /// can, otherwise captures and analyzes the chat image and fills the desk's ChatRecord,
        /// then records the pair, fingerprint and cache entry. Returns inside the try leave the
        /// method, so they skip that bookkeeping.
        /// </summary>
        private static void Loop()
        {
            // In OCR mode a failed init gets a throttled retry, and the tick ends until the state
            // is Ok and the server is up; Copy mode skips this check entirely.
            if (Params.Robot.ChatRecordFetchMethod == Params.ChatRecordFetchMethodEnum.Ocr)
            {
                if (OcrInitState == OcrInitStateEnum.Fail)
                {
                    ReInitOcrIfCantDetectDesk();
                }
                if (OcrInitState != OcrInitStateEnum.Ok || !Image2.Image2Helper.IsServerOk)
                {
                    return;
                }
            }
            // Starts true so the paths that fall through the try (structure-cache hit, scrollbar
            // not at bottom, abnormal image, or a caught exception) still record the pair and
            // fingerprint; only the Copy and OCR methods can set it false.
            bool isUpdated = true;
            ConstIntArray fp = null;
            string seller = null;
            string buyer = null;
            List<Statement> statements = null;
            ChatRegionAnalyzeResult rar = null;

            try
            {
                // Returns null unless the fingerprint changed or the auto-send rule applies; the
                // fingerprint it read is passed out through fp.
                var desk = GetDeskIfChatChanged(out fp);
                if (desk == null || fp == null)
                {
                    return;
                }

                // When Params.TestSeller is non-empty, a fixed sample seller name replaces
                // desk.Seller for the rest of the scan.
                seller = string.IsNullOrEmpty(Params.TestSeller) ? desk.Seller : "示例卖家";
                buyer = desk.GetCurrentBuyer();
                if (string.IsNullOrEmpty(buyer))
                {
                    return;
                }
                // Skips a pair that finished successfully less than 2 seconds ago. Example: buyer
                // A updated at t; a tick at t+0.3 s for the same seller and buyer returns here,
                // one at t+2.1 s goes on.
                if (seller == _preOkSeller && buyer == _preOkBuyer && !DateTimeEx.xIsTimeElapseMoreThanSecond(_preOkBuyerTime, 2))
                {
                    return;
                }
                // First cache: if this buyer's cached fingerprint equals the new one, the cached
                // statements are set and the fingerprint stored, with no screenshot or OCR.
                if (TryDoCacheStatementsIfFingerPrintSame(buyer, desk, fp, out statements))
                {
                    _chatRecordFingerPrintDict[seller] = fp;
                    desk.ChatRecord.SetStatements(statements, seller, buyer);
                    return;
                }

                // The screenshot is only taken after the fingerprint cache misses; a null image
                // ends the tick with no bookkeeping.
                Bitmap img = desk.GetChatRecordImage();
                if (img == null)
                {
                    return;
                }

                // Every later branch reads this result: image type, scrollbar position, row
                // regions, image and background color.
                rar = ChatRecordImageAnalyzer.Analyze(img);

                if (rar.ImageType == ChatRegionAnalyzeResult.ImageTypeEnum.Normal)
                {
                    // Statements are only parsed when the history is scrolled to the bottom;
                    // otherwise the record is set to null with the extra flag true.
                    if (rar.ScrollBarInfo.IsScrollBarAtBottom)
                    {
                        List<Statement> statementsFingerPrintSame;
                        // Second cache, by row layout. Its statements go into a separate variable,
                        // so after a hit the outer statements stay null: the fingerprint is stored
                        // below but no new cache entry is added.
                        if (TryDoCacheStatementsIfFingerPrintSame(buyer, desk, rar, out statementsFingerPrintSame))
                        {
                            desk.ChatRecord.SetStatements(statementsFingerPrintSame, seller, buyer);
                        }
                        else
                        {

                            if (desk.IsUnderRobotAutoSendMode)
                            {
                                //自动发送模式下指纹判断有可能会错误
                                isUpdated = GetResultByCopyMethod(rar, desk, seller, buyer, out statements);
                            }
                            else
                            {
                                // If the fetch method is neither Ocr nor Copy, nothing is parsed
                                // and isUpdated stays true.
                                if (Params.Robot.ChatRecordFetchMethod == Params.ChatRecordFetchMethodEnum.Ocr)
                                {
                                    isUpdated = GetResultByOcrMethod(rar, desk, seller, buyer, out statements);
                                }
                                else if (Params.Robot.ChatRecordFetchMethod == Params.ChatRecordFetchMethodEnum.Copy)
                                {
                                    isUpdated = GetResultByCopyMethod(rar, desk, seller, buyer, out statements);
                                }
                            }
                        }
                    }
                    else
                    {
                        desk.ChatRecord.SetStatements(null, seller, buyer, true);
                    }
                }
                else
                {
                    //聊天区图像非正常
                    desk.ChatRecord.SetStatements(null, seller, buyer, true);
                    // Logs the image type, abnormal reason and seller so a rejected screenshot can
                    // be traced.
                    WriteLogForChatRegionAbnormal(desk, rar);
                }
            }
            catch (Exception e)
            {
                // A caught exception does not stop the bookkeeping below, so the pair and
                // fingerprint can still be recorded.
                ErenLib.Log.Exception(e);
            }
            // The pair is recorded only when an update counts as done, which arms the 2-second
            // skip for it.
            if (isUpdated && !string.IsNullOrEmpty(buyer) && !string.IsNullOrEmpty(seller))
            {
                _preOkBuyer = buyer;
                _preOkSeller = seller;
                _preOkBuyerTime = DateTime.Now;
            }
            // The fingerprint is stored for any finished update; the cache entry is added only
            // when statements exist from a normal image with row regions, so later ticks can hit
            // either cache.
            if (isUpdated && !string.IsNullOrEmpty(seller) && fp != null)
            {
                _chatRecordFingerPrintDict[seller] = fp;
                if (!string.IsNullOrEmpty(buyer) && statements != null && rar != null && rar.RowRegions != null
                    && rar.ImageType == ChatRegionAnalyzeResult.ImageTypeEnum.Normal)
                {
                    AddStatementsToFignerPrintCacheIfNeed(buyer, seller, new DetectResult(fp, statements, rar));
                }
            }
        }

        /// <summary>
        /// Time of the last init retry; keeps retries at least 5 seconds apart.
        /// </summary>
        private static DateTime _preReInitOcrIfCantDetectDeskTime = DateTime.MinValue;
        /// <summary>
        /// Retries init at most once per 5 seconds and only when window detection returns true, so
        /// a desk that still cannot be detected does not restart the install and server steps each
        /// tick.
        /// </summary>
        private static void ReInitOcrIfCantDetectDesk()
        {
            bool doReInit = DateTimeEx.xIsTimeElapseMoreThanSecond(_preReInitOcrIfCantDetectDeskTime, 5);
            doReInit = doReInit && ChatDesk.IsChatRecordWndDetectable(10) == true;
            if (doReInit)
            {
                _preReInitOcrIfCantDetectDeskTime = DateTime.Now;
                InitOcrAsyncIfNeed();
            }
        }

        /// <summary>
        /// Fingerprint cache lookup by buyer and desk.Seller; it never hits in auto-send mode, and
        /// on a miss statements stays null.
        /// </summary>
        private static bool TryDoCacheStatementsIfFingerPrintSame(string buyer, ChatDesk desk, ConstIntArray chatFp, out List<Statement> statements)
        {
            statements = null;
            var dr = GetDetectResult(buyer, desk.Seller);
            bool r = !desk.IsUnderRobotAutoSendMode && dr != null && dr.FingerPrint.Equals(chatFp);
            if (r)
            {
                statements = dr.Statements;
            }
            return r;
        }
        /// <summary>
        /// Layout cache lookup: like the fingerprint version, but it compares the new analysis's
        /// row regions with the cached ones through IsChatStructureEqual.
        /// </summary>
        private static bool TryDoCacheStatementsIfFingerPrintSame(string buyer, ChatDesk desk, ChatRegionAnalyzeResult rar, out List<Statement> statements)
        {
            statements = null;
            var dr = GetDetectResult(buyer, desk.Seller);
            bool r = !desk.IsUnderRobotAutoSendMode && dr != null && dr.IsChatStructureEqual(rar.RowRegions);
            if (r)
            {
                statements = dr.Statements;
            }
            return r;
        }


        /// <summary>
        /// Returns null when the key is absent, so callers can treat null as a miss.
        /// </summary>
        private static DetectResult GetDetectResult(string buyer, string seller)
        {
            DetectResult r = null;
            var key = GetCacheKey(buyer, seller);
            if (_buyerStatementCache.ContainsKey(key))
            {
                r = _buyerStatementCache[key];
            }
            return r;
        }

        /// <summary>
        /// Overwrites any earlier entry for the same buyer and seller.
        /// </summary>
        private static void AddStatementsToFignerPrintCacheIfNeed(string buyer, string seller, DetectResult v)
        {
            var key = GetCacheKey(buyer, seller);
            _buyerStatementCache[key] = v;
        }

        /// <summary>
        /// Reads the chat through the clipboard. Any non-empty clipboard text counts as success
        /// even if parsing gives no statements, and then the record is left untouched; empty text
        /// returns false, so the pair is not recorded and the next tick tries again.
        /// </summary>
        private static bool GetResultByCopyMethod(ChatRegionAnalyzeResult rar, ChatDesk desk, string seller, string buyer, out List<Statement> statements)
        {
            statements = null;
            bool r = false;
            var s3 = desk.GetClipboardChatInfoByTab();
            if (!string.IsNullOrEmpty(s3))
            {
                r = true;
                // The seller is reduced to its main nick part so the parser can match the names as
                // they appear in the copied text.
                statements = ClipboardChatRecordParser.Parse(s3, buyer, TbNickHelper.GetMainPart(seller));
                if (statements.Count > 0)
                {
                    // When the image analysis has read times, ClipboardStatementFixer adjusts the
                    // parsed statements against it before they are set.
                    if (rar.IsAnalyzedTimes())
                    {
                        ClipboardStatementFixer.FixStatements(rar, statements);
                    }
                    desk.ChatRecord.SetStatements(statements, seller, buyer);
                }
            }
            return r;
        }

        /// <summary>
        /// OCR path: success needs non-empty statements and the same buyer after OCR. Empty
        /// statements clear the record and return false; a buyer change returns false without
        /// touching the record.
        /// </summary>
        private static bool GetResultByOcrMethod(ChatRegionAnalyzeResult rar, ChatDesk desk, string seller, string buyer, out List<Statement> statements)
        {
            bool r = false;

            List<RowsOfOneStatement> oneStatements = new List<RowsOfOneStatement>();
            statements = DoOcrByImage(rar, seller, oneStatements);
            if (!statements.xIsNullOrEmpty())
            {
                // OCR takes time, so the current buyer is read again (into a variable named
                // tmpSeller) and results for a conversation the user has left are dropped.
                string tmpSeller = desk.GetCurrentBuyer();
                if (buyer == tmpSeller)
                {
                    // Before setting, speaker names and import source are normalized, and visual
                    // features are learned from the rows that were OCR'd.
                    DebugStatmentsJson(buyer, seller, statements, Statement.StmSourceEnum.Ocr);
                    UpdateOcrFeature(oneStatements, seller, buyer);
                    desk.ChatRecord.SetStatements(statements, seller, buyer);
                    r = true;
                }
            }
            else
            {
                desk.ChatRecord.SetStatements(null, seller, buyer, true);
            }

            return r;
        }
        /// <summary>
        /// Learns layout and color features from each OCR'd statement whose speaker text equals the
        /// seller or buyer name exactly; other speakers are skipped. The values go into
        /// QnOcrFeature, whose HasCachedSpeakerRowInfo decides which speaker-row strategy
        /// GetSameRoleSpeakerRows uses. Exceptions are logged and not rethrown.
        /// </summary>
        static void UpdateOcrFeature(List<RowsOfOneStatement> oneStatements, string seller, string buyer)
        {
            try
            {
                foreach (RowsOfOneStatement ros in oneStatements.xSafeForEach())
                {
                    if (ros.GetSpeakerByOcr() == seller)
                    {
                        SaveSellerFeature(ros);
                    }
                    else if (ros.GetSpeakerByOcr() == buyer)
                    {
                        SaveBuyerFeature(ros);
                    }
                }
            }
            catch (Exception e)
            {
                ErenLib.Log.Exception(e);
            }
        }

        /// <summary>
        /// Column 0 of the talker row supplies the name color and column 1 the time color and size,
        /// so the row needs at least two columns. Each content row overwrites ContentLeftMargin, so
        /// the last one wins; with no content rows it keeps its old value.
        /// </summary>
        public static void SaveBuyerFeature(RowsOfOneStatement a)
        {
            ChatColRegion Coltiao = a.TalkerRow.Colums[0];
            QnOcrFeature.BuyerNameColor = Coltiao.DarkMostColorExcepBackColor;
            QnOcrFeature.SpeakerRowLeftMargin = a.TalkerRow.LeftMargin;

            ChatColRegion shijian = a.TalkerRow.Colums[1];
            QnOcrFeature.TimeColumnColor = shijian.DarkMostColorExcepBackColor;
            QnOcrFeature.TimeColumnHeight = shijian.TightRegion.Region.Height;
            QnOcrFeature.TimeColumnWidth = shijian.TightRegion.Region.Width;

            foreach (ChatRowRegion neirong in a.ContentsRows)
            {
                QnOcrFeature.ContentLeftMargin = neirong.LeftMargin;
            }
        }

        /// <summary>
        /// Same as SaveBuyerFeature, but it writes the seller name color and also stores the name
        /// column's width and height as SellerNameSize.
        /// </summary>
        public static void SaveSellerFeature(RowsOfOneStatement a)
        {
            ChatColRegion Coltiao = a.TalkerRow.Colums[0];
            QnOcrFeature.SellerNameColor = Coltiao.DarkMostColorExcepBackColor;
            QnOcrFeature.SellerNameSize =
                new Size(Coltiao.TightRegion.Region.Width, Coltiao.TightRegion.Region.Height);
            QnOcrFeature.SpeakerRowLeftMargin = a.TalkerRow.LeftMargin;

            ChatColRegion shijian = a.TalkerRow.Colums[1];
            QnOcrFeature.TimeColumnColor = shijian.DarkMostColorExcepBackColor;
            QnOcrFeature.TimeColumnHeight = shijian.TightRegion.Region.Height;
            QnOcrFeature.TimeColumnWidth = shijian.TightRegion.Region.Width;

            foreach (ChatRowRegion neirong in a.ContentsRows)
            {
                QnOcrFeature.ContentLeftMargin = neirong.LeftMargin;
            }
        }

        /// <summary>
        /// Changes the statements in place: an ImportSource greater than source is lowered to
        /// source, and Seller or Buyer role statements get their Speaker forced to the given seller
        /// or buyer name; Unknown-role statements keep their speaker.
        /// </summary>
        private static void DebugStatmentsJson(string buyerName, string seller, List<Statement> statements, Statement.StmSourceEnum source)
        {
            if (statements.xIsNullOrEmpty()) return;
            statements.ForEach(delegate (Statement a)
            {
                if (a.ImportSource > source)
                {
                    a.ImportSource = source;
                }
                if (a.SpeakerRole == Statement.Role.Seller)
                {
                    if (a.Speaker != seller) a.Speaker = seller;
                }
                else if (a.SpeakerRole == Statement.Role.Buyer)
                {
                    if (a.Speaker != buyerName) a.Speaker = buyerName;
                }
            });
        }

        public static void Test()
        {
        }

        /// <summary>
        /// OCRs at most the last two same-role runs, starting from the bottom row. Example: rows
        /// buyer, buyer, seller, seller (bottom) give the seller statements first, then the buyer
        /// statements are put in front. If the bottom run is empty, the earlier run is not tried.
        /// </summary>
        private static List<Statement> DoOcrByImage(ChatRegionAnalyzeResult rar, string seller, List<RowsOfOneStatement> oneStatements)
        {
            var r = new List<Statement>();
            int fromRowIndex = rar.RowRegions.Count - 1;
            var lastStatements = DoOcrForSameRoleStatements(rar, seller, ref fromRowIndex, oneStatements);
            if (!lastStatements.xIsNullOrEmpty())
            {
                r.AddRange(lastStatements);
                var prevStatements = DoOcrForSameRoleStatements(rar, seller, ref fromRowIndex, oneStatements);
                if (!prevStatements.xIsNullOrEmpty())
                {
                    r.InsertRange(0, prevStatements);
                }
            }
            return r;
        }

        /// <summary>
        /// Returns null when fromRowIndex is negative or no speaker rows are found. On success
        /// fromRowIndex moves to just above the topmost speaker row found, so the next call scans
        /// the run before it, while maxRowIndex keeps the old bound for this run's last content
        /// rows.
        /// </summary>
        private static List<Statement> DoOcrForSameRoleStatements(ChatRegionAnalyzeResult rar, string seller, ref int fromRowIndex, List<RowsOfOneStatement> oneStatements)
        {
            List<Statement> r = null;
            int maxRowIndex = fromRowIndex;
            if (fromRowIndex >= 0)
            {
                Statement.Role role;
                var speakerRows = GetSameRoleSpeakerRows(rar, seller, fromRowIndex, out role);
                if (!speakerRows.xIsNullOrEmpty())
                {
                    // Example: speaker rows with orders 7 and 10 leave fromRowIndex at 6.
                    fromRowIndex = speakerRows.Min(x => x.RowOrder) - 1;
                    var rowsList = GroupRowsByStatement(speakerRows, rar, maxRowIndex);
                    // Prepended because this run lies above any run added earlier, keeping
                    // oneStatements in top-to-bottom order for UpdateOcrFeature.
                    oneStatements.InsertRange(0, rowsList);
                    var cols = GetColsNeedOcr(rowsList);
                    // DoOcr writes OcrResult on the columns in place; GetStatementsAfterOcr then
                    // reads the text through the rows.
                    DoOcr(cols, rar.Image, rar.BackColor);
                    r = GetStatementsAfterOcr(rowsList, seller, role);
                }
            }
            return r;
        }

        /// <summary>
        /// Statements that fail to build come back null and are dropped, so the output can be
        /// shorter than xlist.
        /// </summary>
        private static List<Statement> GetStatementsAfterOcr(List<RowsOfOneStatement> xlist, string seller, Statement.Role role)
        {
            var r = new List<Statement>();
            foreach (RowsOfOneStatement x in xlist)
            {
                var stm = GetStatementsAfterOcr(x, seller, role);
                if (stm != null) r.Add(stm);
            }
            return r;
        }

        /// <summary>
        /// An empty speaker gives null. Any exception, such as an unparsable time in
        /// GetTalkingTime, is logged and also gives null, so one bad statement does not drop the
        /// rest.
        /// </summary>
        private static Statement GetStatementsAfterOcr(RowsOfOneStatement x, string seller, Statement.Role role)
        {
            Statement r = null;
            try
            {
                string speaker = x.GetSpeaker(seller, role);
                if (!string.IsNullOrEmpty(speaker))
                {
                    DateTime time = x.GetTalkingTime();
                    HashSet<long> touchedGids;
                    // The null-conditional Trim lets a null content pass through to CreateFromOcr.
                    string content = x.GetTalkingContentByOcr(role, out touchedGids)?.Trim();
                    r = Statement.CreateFromOcr(speaker, content, time, role, touchedGids);
                }
            }
            catch (Exception e)
            {
                Log.Exception(e);
            }
            return r;
        }

        private static List<ChatColRegion> GetColsNeedOcr(List<RowsOfOneStatement> rowsList)
        {
            // Talker rows are included so their name and time columns are OCR'd along with the
            // content; Union removes any row listed twice.
            var contentRows = rowsList.SelectMany(x => x.ContentsRows).ToList();
            var talkerRows = rowsList.Select(x => x.TalkerRow).ToList();
            var allRows = contentRows.Union(talkerRows).ToList();
            return GetColsNeedOcr(allRows);
        }

        /// <summary>
        /// Each speaker row starts a statement whose content rows run up to the next speaker row,
        /// or through maxRowIndex for the last. Example: orders [3, 6] with maxRowIndex 9 give
        /// statement 3 with rows 4-5 and statement 6 with rows 7-9.
        /// </summary>
        private static List<RowsOfOneStatement> GroupRowsByStatement(List<ChatRowRegion> speakerRows, ChatRegionAnalyzeResult rar, int maxRowIndex)
        {
            var r = new List<RowsOfOneStatement>();
            // Orders are sorted and deduplicated, so speaker rows gathered bottom-up are grouped
            // top-down.
            var orders = speakerRows.Select(x => x.RowOrder).OrderBy(x => x).Distinct().ToList();
            for (int i = 0; i < orders.Count; i++)
            {
                int talkerRowOrder = orders[i];
                int endRowOrder = i < orders.Count - 1 ? orders[i + 1] : maxRowIndex + 1;
                r.Add(CreateRowsOfOneStatement(talkerRowOrder, endRowOrder, rar));
            }
            return r;
        }

        /// <summary>
        /// The end order is exclusive: rows strictly between talkerRowOrder and endRowOrder become
        /// content rows, so equal or adjacent orders give no content.
        /// </summary>
        public static RowsOfOneStatement CreateRowsOfOneStatement(int talkerRowOrder, int endRowOrder, ChatRegionAnalyzeResult rar)
        {
            var r = new RowsOfOneStatement();
            r.TalkerRow = rar.GetRowByOrder(talkerRowOrder);
            r.ContentsRows = new List<ChatRowRegion>();
            for (int i = talkerRowOrder + 1; i < endRowOrder; i++)
            {
                r.ContentsRows.Add(rar.GetRowByOrder(i));
            }
            return r;
        }

        /// <summary>
        /// Three steps: drop columns that already have text, fill the rest from
        /// QnColRegionOcrCache, and OCR only what is still empty in parallel against the image and
        /// background color. Calling it again on the same columns costs no new OCR.
        /// </summary>
        private static void DoOcr(List<ChatColRegion> ccrlist, Bitmap img, Color backColor)
        {
            ccrlist = ccrlist.Where(x => x.OcrResult?.Text == null).ToList();
            ccrlist.ForEach(x => x.OcrResult = QnColRegionOcrCache.TryGetValue(x, null));
            ccrlist = ccrlist.Where(x => x.OcrResult?.Text == null).ToList();
            Ocr.OcrColumnOfRowParallel2(ccrlist, img, backColor);
        }

        /// <summary>
        /// Only Text columns without OCR text are collected; Emoji and Image columns are skipped.
        /// </summary>
        private static List<ChatColRegion> GetColsNeedOcr(List<ChatRowRegion> rows)
        {
            var r = new List<ChatColRegion>();
            foreach (ChatRowRegion row in rows.xSafeForEach())
            {
                foreach (ChatColRegion col in row.Colums.xSafeForEach())
                {
                    if (col.RegionType == ColRegionTypeEnum.Text && (col.OcrResult == null || col.OcrResult.Text == null))
                    {
                        r.Add(col);
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// With stored speaker-row features the rows are found by color and layout without OCR;
        /// otherwise name and time columns are OCR'd to find them.
        /// </summary>
        private static List<ChatRowRegion> GetSameRoleSpeakerRows(ChatRegionAnalyzeResult rar, string seller, int fromRowIndex, out Statement.Role role)
        {
            role = Statement.Role.Unknown;
            List<ChatRowRegion> r = null;
            if (QnOcrFeature.HasCachedSpeakerRowInfo)
            {
                r = GetSameRoleSpeakerRowsWithCachedFeature(rar, fromRowIndex, out role);
            }
            else
            {
                r = GetSameRoleSpeakerRowsByOcr(rar, seller, fromRowIndex, out role);
            }
            return r;
        }

        /// <summary>
        /// An exact main-part match gives Seller; otherwise a fuzzy match needing floor(70% of the
        /// seller length) characters; anything else is Buyer, so Unknown is never returned.
        /// Example: a 10-character seller needs 7 matching characters.
        /// </summary>
        private static Statement.Role GetRoleBySpeakerNames(List<string> speakers, string sellerMain)
        {
            var r = Statement.Role.Unknown;
            if (speakers.Contains(sellerMain))
            {
                r = Statement.Role.Seller;
            }
            else
            {
                int minMatchCharCount = (int)Math.Floor(sellerMain.Length * 0.7);
                if (speakers.Exists(x => sellerMain.xIsMostlyMatch(x, minMatchCharCount)))
                {
                    r = Statement.Role.Seller;
                }
                else
                {
                    r = Statement.Role.Buyer;
                }
            }
            return r;
        }

        /// <summary>
        /// Walks up from fromRowIndex, skipping non-speaker rows. The first speaker row's name
        /// color sets the role, and the walk stops at the first speaker row of the other role. The
        /// rows come back bottom-first; GroupRowsByStatement sorts them.
        /// </summary>
        private static List<ChatRowRegion> GetSameRoleSpeakerRowsWithCachedFeature(ChatRegionAnalyzeResult rar, int fromRowIndex, out Statement.Role role)
        {
            Util.Assert(fromRowIndex >= 0 && fromRowIndex < rar.RowRegions.Count);
            role = Statement.Role.Unknown;
            var r = new List<ChatRowRegion>();
            for (int i = fromRowIndex; i >= 0; i--)
            {
                var row = rar.RowRegions[i];
                if (QnOcrFeature.IsSpeakerRow(row))
                {
                    Color nameColor = row.Colums[0].DarkMostColorExcepBackColor;
                    var rowRole = QnOcrFeature.ConvertColorToRole(nameColor);
                    Util.Assert(rowRole != Statement.Role.Unknown);
                    if (role == Statement.Role.Unknown)
                    {
                        role = rowRole;
                    }
                    else if (rowRole != role)
                    {
                        break;
                    }
                    r.Add(row);
                }
            }
            return r;
        }

        /// <summary>
        /// Candidates come from column heuristics and must have a parsable time; they are sorted
        /// bottom-up and taken while their name color stays within 0.95 similarity of the bottom
        /// one. Then the names are OCR'd to decide the role. The parameter maxRowIndex receives the
        /// caller's fromRowIndex.
        /// </summary>
        private static List<ChatRowRegion> GetSameRoleSpeakerRowsByOcr(ChatRegionAnalyzeResult rar, string seller, int maxRowIndex, out Statement.Role role)
        {
            role = Statement.Role.Unknown;
            var r = new List<ChatRowRegion>();
            var rows = GetSpeakerRowJudgeByColInfo(rar, maxRowIndex);
            rows = FilterSpeakerRowsByTime(rows, rar);
            if (rows.xCount() == 1)
            {
                r.Add(rows[0]);
            }
            else if (rows.xCount() > 1)
            {
                // Sorted descending so rows[0] is the bottom speaker row, whose name color is the
                // reference.
                rows.Sort((left, right) => right.RowOrder.CompareTo(left.RowOrder));
                Color nameColor = rows[0].Colums[0].DarkMostColorExcepBackColor;
                r.Add(rows[0]);
                for (int i = 1; i < rows.Count; i++)
                {
                    var row = rows[i];
                    // Example: similarity 0.97 joins the run; 0.90 ends it, since a different name
                    // color marks the other party.
                    if (nameColor.xCalcSimilarity(row.Colums[0].DarkMostColorExcepBackColor) > 0.95)
                    {
                        r.Add(row);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            if (!r.xIsNullOrEmpty())
            {
                var nameCols = r.Select(x => x.Colums[0]).ToList();
                DoOcr(nameCols, rar.Image, rar.BackColor);
                // Names have spaces removed, are cut to their main part and deduplicated before
                // matching, so several rows of one speaker count once.
                var names = nameCols.Select(x => TbNickHelper.GetMainPart(x.OcrResult.Text.xRemoveSpaceChars())).Distinct().ToList();
                role = GetRoleBySpeakerNames(names, TbNickHelper.GetMainPart(seller));
            }
            return r;
        }

        /// <summary>
        /// OCRs column 1 of every candidate and keeps only rows whose text parses as a date-time.
        /// The parsed value is stored in PurifyObject so GetTalkingTime can reuse it. Column 1
        /// exists because GetSpeakerRowJudgeByColInfo requires exactly two columns.
        /// </summary>
        private static List<ChatRowRegion> FilterSpeakerRowsByTime(List<ChatRowRegion> rows, ChatRegionAnalyzeResult rar)
        {
            var timeCols = rows.Select(x => x.Colums[1]).ToList();
            DoOcr(timeCols, rar.Image, rar.BackColor);
            var r = new List<ChatRowRegion>();
            foreach (ChatRowRegion row in rows)
            {
                var timeCol = row.Colums[1];
                if (timeCol.OcrResult != null)
                {
                    var t = RowsOfOneStatement.ParseSpeakerRowDateTime(timeCol.OcrResult.Text);
                    if (t.HasValue)
                    {
                        timeCol.OcrResult.PurifyObject = t.Value;
                        r.Add(row);
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// A speaker row is one indented less than the threshold beyond the minimal indent, with
        /// exactly two text columns, a name column wider than 30, a time column wider than 50 and
        /// clearly different colors (similarity below 0.9). Rows below maxRowIndex are then
        /// removed.
        /// </summary>
        private static List<ChatRowRegion> GetSpeakerRowJudgeByColInfo(ChatRegionAnalyzeResult rar, int maxRowIndex)
        {
            int minIndent = rar.MinRowIndent;
            Util.Assert(minIndent >= 0);
            var r = rar.RowRegions.Where(a => a.LeftMargin - minIndent < QnOcrParams.MinContentRowIndentLessThanSpeakerRowValue
                && a.Colums.Length == 2
                && a.Colums[0].RegionType == ColRegionTypeEnum.Text
                && a.Colums[1].RegionType == ColRegionTypeEnum.Text
                && a.Colums[0].TightRegion.Region.Width > 30
                && a.Colums[1].TightRegion.Region.Width > 50
                && a.Colums[0].DarkMostColorExcepBackColor.xCalcSimilarity(a.Colums[1].DarkMostColorExcepBackColor) < 0.9).ToList();
            r = r.Where(a => a.RowOrder <= maxRowIndex).ToList();
            return r;
        }

        private static void WriteLogForChatRegionAbnormal(ChatDesk desk, ChatRegionAnalyzeResult rar)
        {
            string msg = string.Format("聊天区图像非正常，ImageType={0}，AbnormalReason={1}，Seller={2}", rar.ImageType, rar.AbnormalReason, desk.Seller);
            Log.Error(msg);
        }

        /// <summary>
        /// Returns the active desk only if it has a buyer, is ready, and its fingerprint changed,
        /// or it is in auto-send mode with the buyer not updated for over 5 seconds. The
        /// fingerprint is then read again until two reads match. The same desk is not returned
        /// twice within 1 second.
        /// </summary>
        private static ChatDesk GetDeskIfChatChanged(out ConstIntArray fp)
        {
            fp = null;
            var desk = GetValidDesk();
            if (desk == _preDesk && !DateTimeEx.xIsTimeElapseMoreThanSecond(_preDeskTime, 1))
            {
                return null;
            }
            if (desk != null && !string.IsNullOrEmpty(desk.Buyer) && IsDeskReadyForFetch(desk))
            {
                var curFp = desk.GetChatRecordFingerPrint(false);
                if (curFp != null)
                {
                    if (IsFingerPrintChanged(desk.Seller, curFp)
                        || desk.IsUnderRobotAutoSendMode && !string.IsNullOrEmpty(desk.Buyer) && DateTimeEx.xIsTimeElapseMoreThanSecond(desk.BuyerUpdateTime, 5))
                    {
                        // At most two re-reads, after 100 ms and then 150 ms. If the desk stops
                        // being active the loop ends; after two reads that still differ, fp holds
                        // the last one.
                        for (int i = 0; i < 2; i++)
                        {
                            Thread.Sleep(i * 50 + 100);
                            if (desk == GetValidDesk())
                            {
                                var newFp = desk.GetChatRecordFingerPrint(false);
                                fp = newFp;
                                // Two consecutive reads that compare equal with == count as a
                                // stable chat area, so no further wait is needed.
                                if (newFp == curFp)
                                {
                                    break;
                                }
                                curFp = newFp;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        desk = null;
                    }
                }
                else
                {
                    desk = null;
                }
            }
            // Every path that read no fingerprint returns null, including an empty buyer, a desk
            // not ready, or a desk switch on the first re-read.
            if (fp == null)
            {
                desk = null;
            }
            // The throttle is armed only when a desk is returned, so failed checks do not delay
            // the next attempt.
            if (fp != null && desk != null)
            {
                _preDesk = desk;
                _preDeskTime = DateTime.Now;
            }
            return desk;
        }

        /// <summary>
        /// Ready means the seller's assistant window exists and its answer panel is not busy
        /// updating; in Copy mode outside auto-send the desk must also allow copying the chat
        /// record.
        /// </summary>
        private static bool IsDeskReadyForFetch(ChatDesk desk)
        {
            bool r = true;
            var wnd = WndAssist.GetBySeller(desk.Seller);
            r = wnd != null && !wnd.ctlBottomPanel.ctlAnswer.IsUpdateAnswerBusy;
            if (r && !desk.IsUnderRobotAutoSendMode && Params.Robot.ChatRecordFetchMethod == Params.ChatRecordFetchMethodEnum.Copy)
            {
                r = desk.CanCopyChatRecord();
            }
            return r;
        }

        /// <summary>
        /// A seller with no stored fingerprint counts as changed, so the first scan for a seller
        /// always goes on.
        /// </summary>
        private static bool IsFingerPrintChanged(string seller, ConstIntArray fp)
        {
            bool r = true;
            ConstIntArray preFp;
            if (_chatRecordFingerPrintDict.TryGetValue(seller, out preFp))
            {
                r = !preFp.Equals(fp);
            }
            return r;
        }

        /// <summary>
        /// Returns null when there is no active desk or IsDeskValid(true) fails.
        /// </summary>
        private static ChatDesk GetValidDesk()
        {
            var desk = ChatDesk.GetActiveDesk();
            if (desk != null && !desk.IsDeskValid(true))
            {
                desk = null;
            }
            return desk;
        }

        /// <summary>
        /// Calling Start again reruns the init check but does not create a second timer while one
        /// exists.
        /// </summary>
        public static void Start()
        {
            Log.Info("Ocr聊天记录扫描启动");
            InitOcrAsyncIfNeed();
            if (_timer == null)
            {
                _timer = new NoReEnterTimer(Loop, ScanIntervalMs, 0);
                Log.Info("Ocr聊天记录扫描定时器已启动，读取方式：" + Params.Robot.ChatRecordFetchMethod);
            }
        }

        /// <summary>
        /// The check and the move to Initing happen under the lock so only one init task starts;
        /// the slow work runs outside the lock in a LongRunning task. The end state comes from
        /// IsOcrOk, and any exception sets Fail, which Loop later retries.
        /// </summary>
        private static void InitOcrAsyncIfNeed()
        {
            lock (_initOcrSyn)
            {
                if (Params.Robot.ChatRecordFetchMethod != Params.ChatRecordFetchMethodEnum.Ocr) return;
                if (OcrInitState == OcrInitStateEnum.Initing || OcrInitState == OcrInitStateEnum.Ok) return;
                OcrInitState = OcrInitStateEnum.Initing;
            }
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The server is started only when OcrInstaller2.Init succeeds and it is not
                    // already running; either way the state is then set from IsOcrOk.
                    if (OcrInstaller2.Init() && !Image2.Image2Helper.IsServerOk)
                    {
                        Image2.Image2Helper.Start();
                    }
                    OcrInitState = IsOcrOk ? OcrInitStateEnum.Ok : OcrInitStateEnum.Fail;
                }
                catch (Exception e)
                {
                    OcrInitState = OcrInitStateEnum.Fail;
                    Log.Exception(e);
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Disposes the timer and clears the field so a later Start can create a new one; an init
        /// task already running is not cancelled.
        /// </summary>
        public static void Stop()
        {
            Log.Info("Ocr聊天记录扫描停止");
            if (_timer != null)
            {
                if (!_timer.IsDisposed)
                {
                    _timer.Dispose();
                }
                _timer = null;
                Log.Info("Ocr聊天记录扫描定时器已释放");
            }
        }

        /// <summary>
        /// One chat message: the talker row (name in column 0, time in column 1) and the content
        /// rows below it down to the next talker row.
        /// </summary>
        public class RowsOfOneStatement
        {
            public ChatRowRegion TalkerRow;
            public List<ChatRowRegion> ContentsRows;
            /// <summary>
            /// Static, so the speaker-mismatch error is logged at most once for all instances.
            /// </summary>
            static bool hasLogSpeakerErr = false;
            const string _pt = @"\d\d:";
            const string _ptTmall = @"(?<=tmall.com/item.htm\?.*?id=)\d+";
            const string _ptTaobao = @"(?<=taobao.com/item.htm\?.*?id=)\d+";
            const string _ptLoose = @"(?<=id=)\d+";

            /// <summary>
            /// For the Seller role an OCR name that differs from seller is replaced by seller; for
            /// other roles the OCR text is used as is, and null or empty makes
            /// GetStatementsAfterOcr skip the statement.
            /// </summary>
            internal string GetSpeaker(string seller, Statement.Role role)
            {
                string r = GetSpeakerByOcr();
                if (role == Statement.Role.Seller && r != seller)
                {
                    if (!hasLogSpeakerErr)
                    {
                        Log.Error("xWindowName识别出的掌柜名=" + r + "  与传入的卖家昵称：" + seller + " 不一致");
                        hasLogSpeakerErr = true;
                    }
                    //确保掌柜在聊天记录中正常显示
                    r = seller;
                }
                return r;
            }

            /// <summary>
            /// Returns the name column's OCR text without spaces, or null if the row, column,
            /// result or text is missing.
            /// </summary>
            public string GetSpeakerByOcr()
            {
                return TalkerRow?.Colums[0]?.OcrResult?.Text?.xRemoveSpaceChars();
            }

            /// <summary>
            /// Uses the DateTime cached in PurifyObject by FilterSpeakerRowsByTime; otherwise it
            /// parses and caches it. A parse that gives null makes t.Value throw
            /// InvalidOperationException, which GetStatementsAfterOcr catches.
            /// </summary>
            internal DateTime GetTalkingTime()
            {
                DateTime dt;
                var x = TalkerRow.Colums[1].OcrResult;
                if (x.PurifyObject != null && x.PurifyObject is DateTime)
                {
                    dt = (DateTime)x.PurifyObject;
                }
                else
                {
                    var t = ParseSpeakerRowDateTime(x.Text);

                    Util.Assert(t != null);
                    dt = t.Value;
                    x.PurifyObject = dt;
                }

                return dt;
            }

            /// <summary>
            /// The text is made half-width and trimmed, must have at least 13 characters, and is
            /// then parsed by method 1 and, if that fails, by method 2. Null or empty input gives
            /// null.
            /// </summary>
            public static DateTime? ParseSpeakerRowDateTime(string a)
            {
                DateTime? r = null;
                if (!string.IsNullOrEmpty(a))
                {
                    string b = a.xToBanJiao().Trim();
                    if (b.Length >= 13)
                    {
                        a = FixOcrSpeakerRowInfo(a);

                        r = ParseSpeakerRowDateTimeByMethod1(b);
                        if (r == null)
                        {
                            r = ParseSpeakerRowDateTimeByMethod2(b);
                        }
                    }
                }
                return r;
            }

            /// <summary>
            /// Inserts a space before the first two-digit group followed by a colon. Example:
            /// "2016-01-2313:53" becomes "2016-01-23 13:53".
            /// </summary>
            static string FixOcrSpeakerRowInfo(string x)
            {
                string r = x;
                var m = Regex.Match(x, @"\d\d:");
                if (m != null)
                {
                    r = x.Substring(0, m.Index) + " " + x.Substring(m.Index);
                }
                return r;
            }

            public static void Test()
            {
                try
                {
                    string s = "2016-4-05   9:43";
                    var t = ParseSpeakerRowDateTimeByMethod1(s);

                    s = "2016-01-23:13::53";
                    t = ParseSpeakerRowDateTimeByMethod2(s);
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
            }

            /// <summary>
            /// Removes spaces, treats the last 6 digits plus up to 2 separators as the time and the
            /// rest as the date. Example: "2016-04-05 09:43:21" has 2 colons, so the tail is
            /// "09:43:21" and the head "2016-04-05". Any failure, including an out-of-range
            /// DateTime, is logged and gives null.
            /// </summary>
            static DateTime? ParseSpeakerRowDateTimeByMethod1(string a)
            {
                DateTime? r = null;
                try
                {
                    string _a = a.xRemoveSpaceChars();
                    int len = _a.Length;
                    int len1 = GetRightSplashLen(a);
                    string dd = _a.Substring(0, len - len1);
                    int y, M, d;
                    y = GetYearMonthDay(dd, out M, out d);


                    string ss = _a.Substring(len - len1);
                    int H, m, s;
                    H = GetLeftHMS(ss, out m, out s);

                    r = new DateTime(y, M, d, H, m, s);
                }
                catch (Exception)
                {
                    Log.Info("Fail: " + a);
                }
                return r;
            }

            /// <summary>
            /// Counts half- and full-width colons and semicolons, capped at 2, and adds 6 digits.
            /// Example: 2 colons give 8, none give 6, five give 8.
            /// </summary>
            static Int32 GetRightSplashLen(string a)
            {
                int a1 = a.xCountOfChar(':');
                int a2 = a.xCountOfChar('：');
                int a3 = a.xCountOfChar(';');
                int a4 = a.xCountOfChar('；');
                int t = a1 + a2 + a3 + a4;//"[:：;；]";
                if (t > 2) t = 2;
                return 6 + t;
            }

            /// <summary>
            /// Reads three groups of up to two digits, skipping non-digits between them. A missing
            /// group is an empty string, which Convert.ToInt32 rejects with a FormatException that
            /// method 1 catches.
            /// </summary>
            static Int32 GetLeftHMS(string a, out int m, out int s)
            {
                int cur = 0;
                string h = ParseTwoDigitNumber(a, ref cur);
                string mi = ParseTwoDigitNumber(a, ref cur);
                string se = ParseTwoDigitNumber(a, ref cur);

                int r = Convert.ToInt32(h);
                m = Convert.ToInt32(mi);
                s = Convert.ToInt32(se);
                return r;
            }

            /// <summary>
            /// Reads the year as up to 4 digits, then month and day as up to 2 each. Example:
            /// "2016-04-05" gives 2016, 4, 5.
            /// </summary>
            static Int32 GetYearMonthDay(string a, out int m, out int d)
            {
                int cur1 = 0;
                string h = ParseTwoDigitNumber(a, ref cur1, 4);
                string mi = ParseTwoDigitNumber(a, ref cur1, 2);
                string se = ParseTwoDigitNumber(a, ref cur1, 2);

                int r = Convert.ToInt32(h);
                m = Convert.ToInt32(mi);
                d = Convert.ToInt32(se);
                return r;
            }

            /// <summary>
            /// Skips non-digits from cur, then takes up to len consecutive digits and leaves cur
            /// after them. Example: "2016-04-05" with cur 0 and len 4 gives "2016" and cur 4; the
            /// next call skips '-' and gives "04".
            /// </summary>
            static string ParseTwoDigitNumber(string a, ref int cur, int len = 2)
            {
                StringBuilder sb = new StringBuilder();
                while (cur < a.Length && !Char.IsDigit(a[cur]))
                {
                    cur++;
                }
                while (cur < a.Length && sb.Length < len)
                {
                    var ch = a[cur];
                    if (Char.IsDigit(ch))
                    {
                        sb.Append(ch);
                        cur++;
                    }
                    else
                    {
                        break;
                    }
                }
                return sb.ToString();
            }

            /// <summary>
            /// Handles text where the day and hour run together between the last '-' and the first
            /// ':'. Example: "2016-01-2309:43:21" gives day 23 and hour 9, minute 43, second 21,
            /// year 2016 and month 01. Any failure is logged and gives null.
            /// </summary>
            static DateTime? ParseSpeakerRowDateTimeByMethod2(string s)
            {
                DateTime? r = null;
                try
                {
                    int sp1 = s.LastIndexOf('-');
                    int sp2 = s.IndexOf(':');
                    int y = -1, M = -1, d = -1;
                    int H = -1, m = -1, sec = -1;
                    ParseRightYearMonthDay(s, sp1, sp2, out d, out H);

                    // Needs at least two colons: the minute lies between the first and last colon
                    // and the second after the last; a single colon throws and ends in null.
                    int lastMaohao = s.LastIndexOf(':');
                    if (lastMaohao > sp2)
                    {
                        string sMinute = s.Substring(sp2 + 1, lastMaohao - sp2 - 1).xRemoveSpaceChars();
                        m = Convert.ToInt32(sMinute);
                    }
                    else
                    {
                        throw new Exception();
                    }
                    string sSec = s.Substring(lastMaohao + 1).xRemoveSpaceChars();
                    sec = Convert.ToInt32(sSec);

                    // Needs two dashes: the year lies before the first and the month between the
                    // first and last.
                    int lineIdx = s.IndexOf('-');
                    if (lineIdx > 0 && lineIdx < sp1)
                    {
                        string sYear = s.Substring(0, lineIdx).xRemoveSpaceChars();
                        y = Convert.ToInt32(sYear);
                        string sMonth = s.Substring(lineIdx + 1, sp1 - lineIdx - 1).xRemoveSpaceChars();
                        M = Convert.ToInt32(sMonth);
                    }
                    else
                    {
                        throw new Exception();
                    }
                    r = new DateTime(y, M, d, H, m, sec);
                }
                catch
                {
                    Log.Error("ParseSpeakerRowDateTime Method2 Fail: " + s);
                }
                return r;
            }

            /// <summary>
            /// Splits the text between the last '-' and the first ':' on spaces; the total digit
            /// count must be 2 to 4. Two pieces give day and hour directly. One piece puts its last
            /// 1 digit (if 2 long) or last 2 digits into the hour: "2309" gives 23 and 9, "59"
            /// gives 5 and 9. More pieces are joined around the split chosen by
            /// GetIndexOfSpeakRowMothForBArr.
            /// </summary>
            static void ParseRightYearMonthDay(string a, int spLeft, int spRight, out int d, out int h)
            {
                d = -1; h = -1;
                if (spLeft > 0 && spRight > spLeft)
                {
                    string ymd = a.Substring(spLeft + 1, spRight - spLeft - 1);
                    var bArr = ymd.xSplitBySpace(StringSplitOptions.RemoveEmptyEntries);
                    if (bArr.Length == 0)
                    {
                        throw new Exception();
                    }
                    int bLen = bArr.Sum(x => x.Length);
                    if (bLen > 4 || bLen < 2)
                    {
                        throw new Exception();
                    }
                    if (bArr.Length == 2)
                    {
                        d = Convert.ToInt32(bArr[0]);
                        h = Convert.ToInt32(bArr[1]);
                    }
                    else if (bArr.Length > 2)
                    {
                        var indexM = GetIndexOfSpeakRowMothForBArr(bArr, bLen);
                        string sd = bArr[0];
                        for (int i = 1; i < indexM; i++)
                        {
                            sd += bArr[i];
                        }
                        d = Convert.ToInt32(sd);
                        string sm = bArr[indexM];
                        for (int i = indexM + 1; i < bArr.Length; i++)
                        {
                            sm += bArr[i];
                        }
                        h = Convert.ToInt32(sm);
                    }
                    else
                    {
                        string s = bArr[0];
                        int len = (bLen == 2 ? 1 : 2);
                        int len1 = bLen - len;
                        string sd = s.Substring(0, len1);
                        d = Convert.ToInt32(sd);
                        string sm = s.Substring(len1);
                        h = Convert.ToInt32(sm);
                    }
                }
                else
                {
                    throw new Exception();
                }
            }

            /// <summary>
            /// Tries a split before the second-to-last piece, then before the last; the characters
            /// before and from the split must each number 1 or 2, else it throws. Example:
            /// ["2","3","0","9"] with n 4 splits at index 2, giving "23" and "09".
            /// </summary>
            static int GetIndexOfSpeakRowMothForBArr(string[] bArr, int n)
            {
                int idxM = bArr.Length - 2;
                var m = CalcFontCountBeforeMonthIndex(bArr, idxM);
                var day = n - m;
                if (!BetweenOneAndTwo(m) || !BetweenOneAndTwo(day))
                {
                    idxM = bArr.Length - 1;
                    m = CalcFontCountBeforeMonthIndex(bArr, idxM);
                    day = n - m;
                    if (!BetweenOneAndTwo(m) || !BetweenOneAndTwo(day))
                    {
                        throw new Exception();
                    }
                }
                return idxM;
            }

            static bool BetweenOneAndTwo(int a)
            {
                return a == 1 || a == 2;
            }

            /// <summary>
            /// Adds the lengths of the pieces before idxM, always including bArr[0]. Example:
            /// lengths [1,1,1,1] with idxM 2 give 2.
            /// </summary>
            static int CalcFontCountBeforeMonthIndex(string[] bArr, int idxM)
            {
                int r = bArr[0].Length;
                for (int i = 1; i < idxM; i++)
                {
                    r += bArr[i].Length;
                }
                return r;
            }


            /// <summary>
            /// Appends each content row's OCR text, dropping an ignorable last row, and adds a line
            /// break after each non-last row judged a separator; rows that are not separators run
            /// straight on. CRLF breaks then become spaces before trimming, and item ids are taken
            /// from the final text.
            /// </summary>
            internal string GetTalkingContentByOcr(Statement.Role role, out HashSet<long> touchedGids)
            {
                touchedGids = null;
                var sb = new StringBuilder();
                var isSeller = role == Statement.Role.Seller;
                int n = ContentsRows.Count - 1;
                for (int i = 0; i <= n; i++)
                {
                    var rowRegion = ContentsRows[i];
                    var isEnd = (i == n);
                    string a = GetRowOcrContent(rowRegion, isSeller);
                    if (!IsRowContentNeedIgnore(a, isEnd))
                    {
                        sb.Append(a);
                    }
                    if (!isEnd)
                    {
                        if (IsSeparatorRow(rowRegion))
                        {
                            sb.AppendLine();
                        }
                    }
                }

                var str2 = sb.ToString().Replace("\r\n", " ").Trim();
                touchedGids = ConvertContentToTouchedGids(str2);
                return str2;
            }

            /// <summary>
            /// Only the last content row can be dropped, and the length limits keep longer real
            /// messages that happen to contain these phrases.
            /// </summary>
            bool IsRowContentNeedIgnore(string a, bool isEnd)
            {
                //最后一行可能会出现类似这样的内容：“客服xx 11月25日今日已接待61”
                return isEnd && ((a.Length < 20 && a.Contains("今日已接待")) || (a.Length < 6 && a.Contains("没看")));
            }

            /// <summary>
            /// Lowercases the text and collects the digits after "id=" in item.htm URLs of two
            /// hosts; the first pattern keeps only ids above zero. A digit run too large for long
            /// makes Convert.ToInt64 throw OverflowException out of this method.
            /// </summary>
            static HashSet<long> FindTouchedGids(string s)
            {
                var r = new HashSet<long>();
                s = s.xRemoveLineBreak().ToLower();
                var matches = Regex.Matches(s, @"(?<=tmall.com/item.htm\?.*?id=)\d+");
                if (matches != null)
                {
                    foreach (Match match in matches)
                    {
                        string a = match.ToString().Trim();
                        if (!string.IsNullOrEmpty(a))
                        {
                            var id = Convert.ToInt64(a);
                            if (id > 0)
                            {
                                r.Add(id);
                            }
                        }
                    }
                }
                matches = Regex.Matches(s, @"(?<=taobao.com/item.htm\?.*?id=)\d+");
                if (matches != null)
                {
                    foreach (Match match in matches)
                    {
                        string a = match.ToString();
                        if (!string.IsNullOrEmpty(a))
                        {
                            r.Add(Convert.ToInt64(a));
                        }
                    }
                }
                return r;
            }

            /// <summary>
            /// Lowercases the text so mixed-case URLs still match, then collects positive ids after
            /// "id=" in item.htm URLs of one host. Example: "item.htm?spm=a&amp;id=123" gives 123.
            /// Text without a match gives an empty set, never null.
            /// </summary>
            static HashSet<long> ConvertContentToTouchedGids(string s)
            {
                var r = new HashSet<long>();
                s = s.xRemoveLineBreak().ToLower();
                var matches = Regex.Matches(s, @"(?<=taobao.com/item.htm\?.*?id=)\d+");
                if (matches != null)
                {
                    foreach (Match match in matches)
                    {
                        string a = match.ToString().Trim();
                        if (!string.IsNullOrEmpty(a))
                        {
                            var id = Convert.ToInt64(a);
                            if (id > 0)
                            {
                                r.Add(id);
                            }
                        }
                    }
                }
                return r;
            }

            /// <summary>
            /// Emoji columns add their OCR text padded with spaces, Image columns a fixed
            /// placeholder, and Text columns their space-free text unless filtered. A null or empty
            /// row gives "". An exception, such as a null OcrResult, is logged and the text
            /// gathered so far is returned.
            /// </summary>
            string GetRowOcrContent(ChatRowRegion r, bool isSeller)
            {
                if (r == null || r.Colums == null || r.Colums.Length == 0) return "";
                var sb = new StringBuilder();

                try
                {
                    for (int i = 0; i < r.Colums.Length; i++)
                    {
                        var col = r.Colums[i];

                        switch (col.RegionType)
                        {
                            case ColRegionTypeEnum.Emoji:
                                sb.Append(" " + col.OcrResult.Text + " ");
                                break;
                            case ColRegionTypeEnum.Image:
                                sb.Append(" (图片) ");
                                break;
                            case ColRegionTypeEnum.Text:
                                string s = col.OcrResult.Text.xRemoveSpaceChars();
                                bool isLast = (i == r.Colums.Length - 1);
                                if (!IsColContentNeedIgnore(col, s, isSeller, isLast))
                                {
                                    sb.Append(s);
                                }
                                break;
                            default:
                                sb.Append("");
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Exception(e);
                }
                return sb.ToString();
            }

            /// <summary>
            /// A column is dropped for confidence below 0.1, for containing the ￥ sign (in any row,
            /// for either role), or when it is the seller's last column, two characters long and
            /// containing one of the two listed characters.
            /// </summary>
            private bool IsColContentNeedIgnore(ChatColRegion col1, string s, bool isSeller, bool isLast)
            {
                bool r = col1.OcrResult.MeanConfidence < 0.1;
                return r || (isSeller && isLast && s.Length == 2 && (s.Contains("现") || s.Contains("见"))
                    || s.Contains("￥"));
            }

            /// <summary>
            /// A row counts as a separator when its text ends well before the right edge: the gap
            /// must exceed 1.5 times the last column's height. Example: height 14 gives a threshold
            /// of 21; a gap of 40 adds a line break, a gap of 10 is treated as wrapped. A row with
            /// no columns or a non-text last column always counts.
            /// </summary>
            bool IsSeparatorRow(ChatRowRegion a)
            {
                var r = true;
                var lastCol = a.Colums.LastOrDefault();
                if (lastCol != null && lastCol.RegionType == ColRegionTypeEnum.Text)
                {
                    r = a.RightMarginToPageContentRightBoder > lastCol.TightRegion.Region.Height * 1.5;
                }
                return r;
            }
        }
    }
}
