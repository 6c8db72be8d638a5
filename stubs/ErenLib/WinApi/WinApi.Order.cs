// Stand-in for the maker's WinApi library (not to be had): whether a window is minimized.
using System;
using System.Runtime.InteropServices;

public static partial class WinApi
{
    [DllImport("user32.dll")]
    private static extern bool IsIconic(IntPtr hWnd);

    /// <summary>The window is minimized (false for 0).</summary>
    public static bool IsMinimized(int hwnd) => hwnd != 0 && IsIconic((IntPtr)hwnd);
}
