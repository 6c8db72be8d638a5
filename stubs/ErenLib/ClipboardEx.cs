// Stand-in for the maker's ErenLib (not to be had): putting text on the clipboard, retried
// while another program holds it open.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace ErenLib
{
    public static class ClipboardEx
    {
        /// <summary>
        /// Puts the text (null: "") on the clipboard, trying up to tryTimes times a short while
        /// apart; false when the clipboard stayed busy. Must run on an STA thread (the UI thread).
        /// </summary>
        /// <param name="unknownFlag1">Meaning in the original unknown; not used.</param>
        /// <param name="unknownFlag3">Meaning in the original unknown; not used.</param>
        /// <param name="unknownFlag4">Meaning in the original unknown; not used.</param>
        public static bool SetTextSafe(this string text, bool unknownFlag1 = false, int tryTimes = 2, bool unknownFlag3 = false, bool unknownFlag4 = true)
        {
            for (int i = 0; i < Math.Max(1, tryTimes); i++)
            {
                try
                {
                    Clipboard.SetDataObject(text ?? "", true);
                    return true;
                }
                catch (COMException ex)
                {
                    Log.Exception(ex, "ClipboardEx.SetTextSafe");
                    Thread.Sleep(50);
                }
            }
            return false;
        }
    }
}
