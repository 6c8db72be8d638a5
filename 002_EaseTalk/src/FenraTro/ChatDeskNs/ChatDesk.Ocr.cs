using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using ErenLib;
using ErenLib.Misc;
using EaseTalk.FenraTro.ChatDeskNs.Automators;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    /// <summary>
    /// What the OCR chat reading (QnChatOcrManager) asks of a desk: the active desk, the current
    /// buyer, the chat record region's screenshot and fingerprint, and its text copied through the
    /// clipboard. The chat client's windows are found by the automator; the screenshot and the copy
    /// are plain screen and keyboard work on them.
    /// </summary>
    public partial class ChatDesk
    {
        private static readonly ConcurrentDictionary<string, ChatDesk> _desks = new ConcurrentDictionary<string, ChatDesk>();

        private static bool? _chatRecordWndDetectable;

        private static DateTime _chatRecordWndDetectTime = DateTime.MinValue;

        private ChatRecordFromOcr _chatRecord;

        private string _buyer;

        /// <summary>The desk's chat record as the OCR or copy reading keeps it.</summary>
        public ChatRecordFromOcr ChatRecord => _chatRecord ?? (_chatRecord = new ChatRecordFromOcr(Seller));

        /// <summary>Set while the robot sends its answers to this desk by itself.</summary>
        public bool IsUnderRobotAutoSendMode { get; set; }

        /// <summary>The current buyer, read from the chat window.</summary>
        public string Buyer => GetCurrentBuyer();

        /// <summary>When the current buyer last changed.</summary>
        public DateTime BuyerUpdateTime { get; private set; } = DateTime.MinValue;

        /// <summary>The seller's desk, made on first use.</summary>
        public static ChatDesk Get(string seller)
        {
            return _desks.GetOrAdd(seller, s => new ChatDesk(s));
        }

        /// <summary>The desk of the logged-in seller whose window is in the foreground; null when it is none of theirs.</summary>
        public static ChatDesk GetActiveDesk()
        {
            int fg = WinApi.GetForegroundWindowHandle();
            if (fg == 0) return null;
            var seller = QnAccountFinderFactory.Finder.GetLoginedSellers()
                .FirstOrDefault(x => x.Value.SellerHwnd == fg || x.Value.RootHwnd == fg).Key;
            return seller == null ? null : Get(seller);
        }

        /// <summary>
        /// Whether a logged-in desk's chat record window can be found; null while no seller is logged
        /// in. The answer is kept for cacheSeconds, since the reading loop asks several times a second.
        /// </summary>
        public static bool? IsChatRecordWndDetectable(int cacheSeconds)
        {
            if ((DateTime.Now - _chatRecordWndDetectTime).TotalSeconds > cacheSeconds)
            {
                var sellers = QnAccountFinderFactory.Finder.GetLoginedSellers();
                _chatRecordWndDetectable = sellers.Count == 0 ? (bool?)null
                    : sellers.Keys.Any(s => Get(s).Automator?.ChatRecordChromeHwnd.Fresh > 0);
                _chatRecordWndDetectTime = DateTime.Now;
            }
            return _chatRecordWndDetectable;
        }

        /// <summary>The seller is logged in and the desk's automator is there; with checkVisible the desk must not be hidden too.</summary>
        public bool IsDeskValid(bool checkVisible)
        {
            var automator = Automator;
            return automator != null && (!checkVisible || automator.GetIsDeskVisible() != false);
        }

        /// <summary>The current buyer's name; null when it cannot be read. A change is stamped in BuyerUpdateTime.</summary>
        public string GetCurrentBuyer()
        {
            var buyer = Automator?.GetCurrentBuyerName();
            if (buyer != _buyer)
            {
                _buyer = buyer;
                BuyerUpdateTime = DateTime.Now;
            }
            return buyer;
        }

        /// <summary>A screenshot of the chat record window; null when the window is not found.</summary>
        public Bitmap GetChatRecordImage()
        {
            return CaptureChatRecord(true);
        }

        /// <summary>
        /// A cheap fingerprint of the chat record window: one hash per pixel row of its screenshot.
        /// fresh looks the window up again, else the last window found is used. Null when the window
        /// is not found.
        /// </summary>
        public ConstIntArray GetChatRecordFingerPrint(bool fresh)
        {
            using (var img = CaptureChatRecord(fresh))
            {
                if (img == null) return null;
                var data = img.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    var row = new int[img.Width];
                    var fp = new int[img.Height];
                    for (int y = 0; y < img.Height; y++)
                    {
                        Marshal.Copy(data.Scan0 + y * data.Stride, row, 0, img.Width);
                        int h = 17;
                        foreach (var p in row) h = h * 31 + p;
                        fp[y] = h;
                    }
                    return new ConstIntArray(fp, false);
                }
                finally
                {
                    img.UnlockBits(data);
                }
            }
        }

        /// <summary>The chat record window is there and shown, so its text can be copied.</summary>
        public bool CanCopyChatRecord()
        {
            int hwnd = Automator?.ChatRecordChromeHwnd.CachedMaybe ?? 0;
            return hwnd != 0 && WinApi.IsVisible(hwnd);
        }

        /// <summary>
        /// The chat record's text through the clipboard: Shift+Tab moves the focus from the input box
        /// to the chat record, Ctrl+A and Ctrl+C copy it, Tab moves the focus back. Null when nothing
        /// was copied.
        /// </summary>
        public string GetClipboardChatInfoByTab()
        {
            const byte VK_TAB = 0x09, VK_SHIFT = 0x10, VK_CONTROL = 0x11, VK_A = 0x41, VK_C = 0x43;
            RunSta(() => Clipboard.Clear());
            WinApi.PressKeys(VK_SHIFT, VK_TAB);
            WinApi.PressKeys(VK_CONTROL, VK_A);
            WinApi.PressKeys(VK_CONTROL, VK_C);
            WinApi.PressKeys(VK_TAB);
            Thread.Sleep(100);
            string text = null;
            RunSta(() => text = Clipboard.ContainsText() ? Clipboard.GetText() : null);
            return text;
        }

        private Bitmap CaptureChatRecord(bool fresh)
        {
            var automator = Automator;
            if (automator == null) return null;
            int hwnd = fresh ? automator.ChatRecordChromeHwnd.Fresh : automator.ChatRecordChromeHwnd.CachedMaybe;
            if (hwnd == 0) return null;
            var rect = WinApi.GetRectangle(hwnd);
            if (rect.Width <= 0 || rect.Height <= 0) return null;
            var img = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(img))
            {
                g.CopyFromScreen(rect.Location, System.Drawing.Point.Empty, rect.Size);
            }
            return img;
        }

        /// <summary>The clipboard is used from an STA thread; the reading loop runs on a pool thread.</summary>
        private static void RunSta(Action act)
        {
            var t = new Thread(() =>
            {
                try { act(); }
                catch (Exception e) { Log.Exception(e); }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
        }
    }
}
