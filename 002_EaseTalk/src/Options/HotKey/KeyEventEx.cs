/*
 * Turns WPF keyboard input into a single WinForms Keys value, with the virtual-key code in the low
 * bits and the Alt, Control and Shift flags OR-ed on top. The event overload gets its modifier
 * bits from the ModifierKeys overload.
 */
using System.Windows;
using System.Windows.Input;
using WinForms = System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace EaseTalk.Options.HotKey
{
    // WPF仅支持部分键的修饰，所有尝试把WinForms的键事件进行转换
    public static class KeyEventEx
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WinForms.Keys ToWinFormsKeys(this KeyEventArgs e)
        {
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey; for
            // example, Alt+F arrives as Key.System with SystemKey F.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            WinForms.Keys modifiers = e.KeyboardDevice.Modifiers.ToWinFormsKeys();
            // The Win32 virtual-key code from KeyInterop has the same numeric value as the
            // matching WinForms Keys member.
            WinForms.Keys wfKey = (WinForms.Keys)KeyInterop.VirtualKeyFromKey(key);
            // WinForms keeps modifiers in high bits, so Alt+F becomes Keys.F | Keys.Alt.
            return wfKey | modifiers;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static WinForms.Keys ToWinFormsKeys(this ModifierKeys modifierKeys)
        {
            WinForms.Keys keys = WinForms.Keys.None;
            if (modifierKeys.HasFlag(ModifierKeys.Alt))
            {
                keys |= WinForms.Keys.Alt;
            }
            if (modifierKeys.HasFlag(ModifierKeys.Control))
            {
                keys |= WinForms.Keys.Control;
            }
            if (modifierKeys.HasFlag(ModifierKeys.None))
            {
                keys |= WinForms.Keys.None;
            }
            if (modifierKeys.HasFlag(ModifierKeys.Shift))
            {
                keys |= WinForms.Keys.Shift;
            }
            if (modifierKeys.HasFlag(ModifierKeys.Windows))
            {
            }
            return keys;
        }
    }
}
