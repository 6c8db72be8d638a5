using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using EaseTalk.AssistWindow;
using EaseTalk.Common.Db;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.FenraTro.ChatDeskNs.Automators;
using ErenLib;

namespace EaseTalk.QnOcr
{
    /// <summary>
    /// Watches the chat client (Qianniu): every second the logged-in sellers are taken from the
    /// account finder that ChatDesk uses (personal chat windows and the sellers of the enterprise
    /// window). Each seller found has its assist window (WndAssist) beside its chat window; the
    /// assist window goes when the seller's chat window is gone.
    /// </summary>
    static class DeskScanner
    {
        private const int ScanIntervalMs = 1000;

        private static Timer _timer;
        private static readonly ConcurrentDictionary<string, DateTime> _sellerSeenTimes = new ConcurrentDictionary<string, DateTime>();

        /// <summary>Starts the scan; a second call starts nothing more.</summary>
        public static void Begin()
        {
            if (_timer == null)
            {
                // Started only once the field is set, as each scan sets the next through it.
                _timer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
                _timer.Change(0, Timeout.Infinite);
            }
        }

        /// <summary>The sellers whose window was seen within the last span.</summary>
        public static List<string> GetSellersSeenWithin(TimeSpan span)
        {
            var now = DateTime.Now;
            return _sellerSeenTimes.Where(kv => now - kv.Value <= span).Select(kv => kv.Key).ToList();
        }

        private static void OnTimer(object state)
        {
            try
            {
                Scan();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
            // The next scan is set only after this one ends, so scans never overlap.
            _timer.Change(ScanIntervalMs, Timeout.Infinite);
        }

        private static void Scan()
        {
            // The sellers as ChatDesk finds them, each with the place of its desk's top window.
            var deskRects = new Dictionary<string, Rectangle>();
            var anyNew = false;
            foreach (var nick in QnAccountFinderFactory.Finder.GetLoginedSellers().Keys)
            {
                deskRects[nick] = ChatDesk.Get(nick).RootRect;
                anyNew |= !_sellerSeenTimes.ContainsKey(nick);
                _sellerSeenTimes[nick] = DateTime.Now;
            }
            // A seller seen for the first time: a sync logs the new set of sellers in and brings
            // their data down.
            if (anyNew) DbSyner.Start(true);
            Application.Current?.Dispatcher.BeginInvoke(new Action(() => ShowAssists(deskRects)));
        }

        /// <summary>
        /// On the UI thread: each seller found has its assist window (opened again when it was
        /// closed), at the right edge of the desk's window, kept inside the work area; the
        /// assist window of a seller not found any more is closed.
        /// </summary>
        private static void ShowAssists(Dictionary<string, Rectangle> deskRects)
        {
            foreach (var wnd in WndAssist.Assists.Where(w => !deskRects.ContainsKey(w.Desk.Seller)))
            {
                wnd.Close();
            }
            foreach (var kv in deskRects)
            {
                WndAssist.OpenForSeller(kv.Key);
                var wnd = WndAssist.GetBySeller(kv.Key);
                if (wnd != null && !kv.Value.IsEmpty)
                {
                    // The desk's place is in screen pixels, the window's in device-independent units.
                    var toWpf = PresentationSource.FromVisual(wnd)?.CompositionTarget.TransformFromDevice ?? Matrix.Identity;
                    var edge = toWpf.Transform(new System.Windows.Point(kv.Value.Right, kv.Value.Top));
                    wnd.Left = Math.Min(edge.X, SystemParameters.WorkArea.Right - wnd.Width);
                    wnd.Top = edge.Y;
                }
            }
        }
    }
}
