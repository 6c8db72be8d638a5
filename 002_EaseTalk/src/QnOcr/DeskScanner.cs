using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using EaseTalk.AssistWindow;
using ErenLib;

namespace EaseTalk.QnOcr
{
    /// <summary>
    /// Watches the chat client (Qianniu, process AliWorkbench): every second its top-level
    /// windows are listed. A seller window is one with a text (the seller's nick) and, below it, a
    /// StandardWindow holding the "LazyLoadTab" StandardWindow, as the account finders check. Each
    /// seller window seen gets its assist window (WndAssist).
    /// </summary>
    static class DeskScanner
    {
        private const string QnProcessName = "AliWorkbench";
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
            var pids = new HashSet<uint>(Process.GetProcessesByName(QnProcessName).Select(p => (uint)p.Id));
            if (pids.Count == 0) return;
            EnumWindows((hwnd, lParam) =>
            {
                GetWindowThreadProcessId(hwnd, out uint pid);
                if (pids.Contains(pid) && IsWindowVisible(hwnd))
                {
                    var nick = GetText(hwnd).Trim();
                    if (nick.Length > 0 && IsSellerWindow(hwnd))
                    {
                        // A seller window seen for the first time gets its assist window.
                        if (!_sellerSeenTimes.ContainsKey(nick))
                        {
                            Application.Current?.Dispatcher.BeginInvoke(new Action(() => WndAssist.OpenForSeller(nick)));
                        }
                        _sellerSeenTimes[nick] = DateTime.Now;
                    }
                }
                return true;
            }, IntPtr.Zero);
        }

        private static bool IsSellerWindow(IntPtr hwnd)
        {
            var sw = FindWindowEx(hwnd, IntPtr.Zero, "StandardWindow", null);
            return sw != IntPtr.Zero && FindWindowEx(sw, IntPtr.Zero, "StandardWindow", "LazyLoadTab") != IntPtr.Zero;
        }

        private static string GetText(IntPtr hwnd)
        {
            var sb = new StringBuilder(GetWindowTextLength(hwnd) + 1);
            GetWindowText(hwnd, sb, sb.Capacity);
            return sb.ToString();
        }

        private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);
    }
}
