using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows.Interop;
using EaseTalk.Common;
using ErenLib;
using Keys = System.Windows.Forms.Keys;

namespace EaseTalk.Options.HotKey
{
    /// <summary>
    /// The global hotkeys of the assist window's actions (查件, 查单, 订单, 核对, ...), registered with
    /// Windows for the UI thread: a press anywhere (in the chat client too) comes to that thread
    /// as WM_HOTKEY and is raised as EvHotKeyPressed with its action. The keys are kept in
    /// Params.HotKey.
    /// </summary>
    public static class HotKeyHelper
    {
        /// <summary>The actions a hotkey can start; the number is the hotkey's id with Windows.</summary>
        public enum HotOp
        {
            Unknown,
            ChaJian,
            ChaDan,
            ChaLian,
            DinDang,
            HeDui,
            QinKong,
            ZhiSi,
            Memo
        }

        /// <summary>Shown for an action without a hotkey; Backspace or Delete in a hotkey box gives it, to clear the hotkey.</summary>
        public const string ZERO_KEY = "无";

        public const Keys CHA_DAN = Keys.Control | Keys.F5;
        public const Keys CHA_JIAN = Keys.Control | Keys.F6;
        public const Keys CHA_LIAN = Keys.Control | Keys.F7;
        public const Keys DING_DANG = Keys.Control | Keys.F8;
        public const Keys HE_DUI = Keys.Control | Keys.F9;
        public const Keys QIN_KONG = Keys.Control | Keys.F10;
        public const Keys ZHI_SI = Keys.Control | Keys.F11;

        const int WM_HOTKEY = 0x0312;
        const uint MOD_ALT = 0x1, MOD_CONTROL = 0x2, MOD_SHIFT = 0x4;

        /// <summary>A hotkey was pressed: the action to run on the active desk's assist window.</summary>
        public static event Action<HotOp> EvHotKeyPressed;

        static bool _started;

        public static string ChaDangHotKeyDesc => GetHotKeyDesc(HotOp.ChaDan);
        public static string MemoHotKeyDesc => GetHotKeyDesc(HotOp.Memo);
        public static string ChaJianHotKeyDesc => GetHotKeyDesc(HotOp.ChaJian);
        public static string ChaLianHotKeyDesc => GetHotKeyDesc(HotOp.ChaLian);
        public static string DinDangHotKeyDesc => GetHotKeyDesc(HotOp.DinDang);
        public static string HeDuiHotKeyDesc => GetHotKeyDesc(HotOp.HeDui);
        public static string QinKongHotKeyDesc => GetHotKeyDesc(HotOp.QinKong);
        public static string ZhiSiHotKeyDesc => GetHotKeyDesc(HotOp.ZhiSi);

        static string GetHotKeyDesc(HotOp op)
        {
            return Params.HotKey.GetHotKey(op, out var keys) ? GetLastHotKeyDesc(keys) : ZERO_KEY;
        }

        /// <summary>
        /// Listens for the hotkeys on the calling (UI) thread and registers every stored one; once.
        /// A hotkey another program holds is logged and left out.
        /// </summary>
        public static void Start()
        {
            if (_started) return;
            _started = true;
            ComponentDispatcher.ThreadFilterMessage += OnThreadMessage;
            foreach (HotOp op in Enum.GetValues(typeof(HotOp)))
            {
                if (op != HotOp.Unknown && Params.HotKey.GetHotKey(op, out var keys) && !Register(keys, op))
                {
                    Log.Error("HotKeyHelper: hotkey " + GetLastHotKeyDesc(keys) + " of " + op + " is taken");
                }
            }
        }

        static void OnThreadMessage(ref MSG msg, ref bool handled)
        {
            if (msg.message == WM_HOTKEY)
            {
                EvHotKeyPressed?.Invoke((HotOp)(int)msg.wParam);
                handled = true;
            }
        }

        /// <summary>Registers keys as the action's hotkey, in place of its old one; false when Windows refuses (the keys are taken).</summary>
        public static bool Register(Keys keys, HotOp op)
        {
            UnReg(op);
            uint mods = 0;
            if ((keys & Keys.Alt) != 0) mods |= MOD_ALT;
            if ((keys & Keys.Control) != 0) mods |= MOD_CONTROL;
            if ((keys & Keys.Shift) != 0) mods |= MOD_SHIFT;
            return RegisterHotKey(IntPtr.Zero, (int)op, mods, (uint)(keys & Keys.KeyCode));
        }

        /// <summary>Drops the action's hotkey.</summary>
        public static void UnReg(HotOp op)
        {
            UnregisterHotKey(IntPtr.Zero, (int)op);
        }

        /// <summary>The keys as the hotkey boxes show them, e.g. "Ctrl + Shift + A".</summary>
        public static string GetLastHotKeyDesc(Keys keys)
        {
            return GetModifiersDesc((keys & Keys.Control) != 0, (keys & Keys.Shift) != 0, (keys & Keys.Alt) != 0) + GetKeyDesc(keys & Keys.KeyCode);
        }

        /// <summary>
        /// The combination being pressed as the hotkey boxes show it; modifiers gets its modifier
        /// part ("" without one) and keys its ordinary key ("" while only modifiers are down).
        /// Backspace or Delete give ZERO_KEY.
        /// </summary>
        public static string GetLastHotKeyDesc(KeyEventArgs e, out string modifiers, out string keys)
        {
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            modifiers = "";
            keys = "";
            if (key == Key.Back || key == Key.Delete) return ZERO_KEY;
            var down = e.KeyboardDevice.Modifiers;
            modifiers = GetModifiersDesc(down.HasFlag(ModifierKeys.Control), down.HasFlag(ModifierKeys.Shift), down.HasFlag(ModifierKeys.Alt));
            if (!ModifierOnlyKeys.Contains(key))
                keys = GetKeyDesc((Keys)KeyInterop.VirtualKeyFromKey(key));
            return modifiers + keys;
        }

        static readonly HashSet<Key> ModifierOnlyKeys = new HashSet<Key> { Key.LeftCtrl, Key.RightCtrl, Key.LeftShift, Key.RightShift, Key.LeftAlt, Key.RightAlt, Key.LWin, Key.RWin };

        static string GetModifiersDesc(bool ctrl, bool shift, bool alt)
        {
            return (ctrl ? "Ctrl + " : "") + (shift ? "Shift + " : "") + (alt ? "Alt + " : "");
        }

        /// <summary>The key's name; the digit keys as their digit.</summary>
        static string GetKeyDesc(Keys key)
        {
            return key >= Keys.D0 && key <= Keys.D9 ? ((int)(key - Keys.D0)).ToString() : key.ToString();
        }

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);
    }
}
