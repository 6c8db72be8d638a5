// Stand-in for the maker's WinApi library (not to be had): finding and reading the chat client's
// windows through user32. A WindowClue names one step of a window path (class name, optional
// text, which sibling); a path is walked from a parent down through direct children. The
// "Desktop 1" XPath root the callers name is the desktop, walked with EnumWindows.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>A window handle with a note of what it is, for the log.</summary>
public class HwndInfo
{
    public int Handle { get; }
    public string Description { get; }

    public HwndInfo(int handle, string description)
    {
        Handle = handle;
        Description = description;
    }
}

public static partial class WinApi
{
    /// <summary>Window class names of the chat client's controls; the name is the class name.</summary>
    public enum ClsNameEnum
    {
        StandardWindow,
        StandardButton,
        StackPanel,
        SplitterBar,
        SuperTabCtrl,
        PrivateWebCtrl,
        EditComponent,
        RichEditComponent,
        CefBrowserWindow,
        Chrome_WidgetWin_0,
        Chrome_RenderWidgetHostHWND,
        Aef_WidgetWin_0,
        Aef_RenderWidgetHostHWND,
    }

    /// <summary>
    /// One step of a window path: a child of the class, with the text when one is given. Index -1
    /// takes any such child (the walk tries each in turn); an index n takes only the n-th (from 0).
    /// </summary>
    public class WindowClue
    {
        public ClsNameEnum ClsName { get; }
        public string Text { get; }
        public int Index { get; }

        public WindowClue(ClsNameEnum clsName, string text = null, int index = -1)
        {
            ClsName = clsName;
            Text = text;
            Index = index;
        }
    }

    public static bool GetText(HwndInfo hwnd, out string text)
    {
        text = GetText(hwnd.Handle);
        return IsWindow(hwnd.Handle);
    }

    /// <summary>
    /// The window's text, asked with WM_GETTEXTLENGTH and WM_GETTEXT (an edit control of another
    /// program answers these, not GetWindowText); "" when the window does not answer within a second.
    /// </summary>
    public static string GetText(int hwnd)
    {
        IntPtr length;
        if (SendMessageTimeout((IntPtr)hwnd, WM_GETTEXTLENGTH, IntPtr.Zero, IntPtr.Zero, SMTO_ABORTIFHUNG, 1000, out length) == IntPtr.Zero) return "";
        var sb = new StringBuilder(length.ToInt32() + 1);
        SendMessageTimeout((IntPtr)hwnd, WM_GETTEXT, (IntPtr)sb.Capacity, sb, SMTO_ABORTIFHUNG, 1000, out length);
        return sb.ToString();
    }

    public static bool IsWindow(int hwnd) => hwnd != 0 && IsWindow((IntPtr)hwnd);

    public static bool IsVisible(int hwnd) => IsWindowVisible((IntPtr)hwnd);

    public static Rectangle GetRectangle(int hwnd)
    {
        GetWindowRect((IntPtr)hwnd, out RECT r);
        return Rectangle.FromLTRB(r.Left, r.Top, r.Right, r.Bottom);
    }

    /// <summary>The process owning the window at the screen point; 0 where there is none.</summary>
    public static int GetPidFromPoint(Point point)
    {
        var hwnd = WindowFromPoint(new POINT { X = point.X, Y = point.Y });
        if (hwnd == IntPtr.Zero) return 0;
        GetWindowThreadProcessId(hwnd, out uint pid);
        return (int)pid;
    }

    /// <summary>Whether the window's own process is pid, i.e. the window's process is the one on top where pid was read.</summary>
    public static bool is_on_top(int hwnd, int pid) => GetPidOfWindow(hwnd) == pid;

    public static int GetPidOfWindow(int hwnd)
    {
        GetWindowThreadProcessId((IntPtr)hwnd, out uint pid);
        return (int)pid;
    }

    /// <summary>The first direct child of parent that matches the clue.</summary>
    public static int FindWindowInSpiderWeb(int parent, WindowClue clue) => FindWindowInSpiderWeb(parent, 0, clue);

    /// <summary>The next direct child of parent after the child 'after' (0: from the first) that matches the clue's class and text.</summary>
    public static int FindWindowInSpiderWeb(int parent, int after, WindowClue clue)
    {
        if (after == 0 && clue.Index >= 0)
        {
            var children = MatchingChildren(parent, clue);
            return clue.Index < children.Count ? children[clue.Index] : 0;
        }
        return (int)FindWindowEx((IntPtr)parent, (IntPtr)after, clue.ClsName.ToString(), clue.Text);
    }

    /// <summary>
    /// The window at the end of the path below parent, or 0. Where a step admits several children
    /// each is tried, so a path that fails below one sibling is followed through the next.
    /// </summary>
    public static int FindWindowInSpiderWeb(int parent, List<WindowClue> path)
    {
        return FindPath(parent, path, 0);
    }

    public static int GetWindow(int parent, WindowClue clue) => FindWindowInSpiderWeb(parent, clue);

    public static int GetNextWindow(int parent, int after, WindowClue clue) => FindWindowInSpiderWeb(parent, after, clue);

    /// <summary>
    /// Calls back with each window below the XPath root. The root the callers name, "Desktop 1", is
    /// the desktop: its windows are the top-level windows. A child XPath and depth narrow nothing here
    /// (the callers pass none).
    /// </summary>
    public static void EnumXPathWindows(Action<int> callback, string rootXPath, string childXPath, int depth)
    {
        EnumWindows((hwnd, lParam) =>
        {
            callback((int)hwnd);
            return true;
        }, IntPtr.Zero);
    }

    /// <summary>
    /// The number of windows below the XPath root that the XPath finds. The form the callers use,
    /// //.[@Name='name'], finds every window at any depth whose text is name.
    /// </summary>
    public static int GetXPathCount(string rootXPath, string xpath)
    {
        var name = Regex.Match(xpath, @"^//\.\[@Name='(.*)'\]$").Groups[1].Value;
        int count = 0;
        EnumWindows((top, lParam) =>
        {
            if (GetText((int)top) == name) count++;
            EnumChildWindows(top, (child, l) =>
            {
                if (GetText((int)child) == name) count++;
                return true;
            }, IntPtr.Zero);
            return true;
        }, IntPtr.Zero);
        return count;
    }

    private static List<int> MatchingChildren(int parent, WindowClue clue)
    {
        var list = new List<int>();
        var child = IntPtr.Zero;
        while ((child = FindWindowEx((IntPtr)parent, child, clue.ClsName.ToString(), clue.Text)) != IntPtr.Zero)
        {
            list.Add((int)child);
        }
        return list;
    }

    private static int FindPath(int parent, List<WindowClue> path, int step)
    {
        if (step == path.Count) return parent;
        var clue = path[step];
        var children = MatchingChildren(parent, clue);
        if (clue.Index >= 0)
        {
            return clue.Index < children.Count ? FindPath(children[clue.Index], path, step + 1) : 0;
        }
        foreach (var child in children)
        {
            var found = FindPath(child, path, step + 1);
            if (found != 0) return found;
        }
        return 0;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct RECT
    {
        public int Left, Top, Right, Bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
        public int X, Y;
    }

    private delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

    private const uint WM_GETTEXT = 0x000D, WM_GETTEXTLENGTH = 0x000E, SMTO_ABORTIFHUNG = 0x0002;

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam, uint flags, uint timeout, out IntPtr result);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint msg, IntPtr wParam, StringBuilder lParam, uint flags, uint timeout, out IntPtr result);

    [DllImport("user32.dll", EntryPoint = "IsWindow")]
    private static extern bool IsWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern bool IsWindowVisible(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

    [DllImport("user32.dll")]
    private static extern IntPtr WindowFromPoint(POINT point);

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);
}
