// Stand-in for the maker's ErenLib (not to be had): more of WinApi, as the OCR chat reading calls it
// (plain user32 calls).
using System;
using System.Runtime.InteropServices;

public static partial class WinApi
{
    private const uint KEYEVENTF_KEYUP = 0x0002;

    /// <summary>The window the user works in; 0 when none.</summary>
    public static int GetForegroundWindowHandle() => (int)GetForegroundWindow();

    /// <summary>Presses the keys in order and releases them in reverse order (e.g. Ctrl, C).</summary>
    public static void PressKeys(params byte[] virtualKeys)
    {
        foreach (var k in virtualKeys) keybd_event(k, 0, 0, UIntPtr.Zero);
        for (int i = virtualKeys.Length - 1; i >= 0; i--) keybd_event(virtualKeys[i], 0, KEYEVENTF_KEYUP, UIntPtr.Zero);
    }

    [DllImport("user32.dll")]
    private static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, UIntPtr dwExtraInfo);
}
