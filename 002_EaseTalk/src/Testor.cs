/*
 * Test helpers: finding the primary or a secondary screen, opening a modal test window, running a
 * chat desk's own test and throwing a fixed exception. Test returns false without doing anything.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using HtmlAgilityPack;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ErenLib;
using ErenLib.Extensions;
using ErenLib.FileSerializer;
using ErenLib.Misc;
using ErenLib.Net;
using EaseTalk.AssistWindow;
using EaseTalk.AssistWindow.Widget.Right;
using EaseTalk.AssistWindow.Widget.Right.ShortCut;
using EaseTalk.Common;
using EaseTalk.Common.Db;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalk.Net;
using EaseTalk.Net.Api;
using EaseTalk.Net.Core;
using EaseTalk.QnOcr;
using EaseTalk.Version;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;

namespace EaseTalk
{
    class Testor
    {
        /// <summary>
        /// Always throws an Exception with a fixed message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ThrowTestException() { throw new Exception("调用死线程,测试结果，已安装时间，终于正确显示1"); }

        private static Window _testWindow;
        private static bool _autoShutdown = true;
        static bool _toggle;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void TestDesk(WndAssist assist)
        {
            // Hands off to the desk attached to the assist window; a null assist would throw here.
            ChatDesk b = assist.Desk;
            b.Test();

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Screen GetSecondaryScreen()
        {
            Screen r = null;
            // Returns the first non-primary screen in AllScreens order, or null when only one
            // monitor is attached.
            foreach (var screen in Screen.AllScreens)
            {
                if (!screen.Primary)
                {
                    r = screen;
                    break;
                }
            }
            return r;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static Screen GetPrimaryScreen()
        {
            // Returns null only if no screen reports itself as primary.
            Screen r = null;
            foreach (var screen in Screen.AllScreens)
            {
                if (screen.Primary)
                {
                    r = screen;
                    break;
                }
            }
            return r;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool Test()
        {
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void ShowTestWindow()
        {
            WndTest win = new WndTest();
            // ShowDialog blocks the caller until the test window closes.
            win.ShowDialog();
        }
    }
}
