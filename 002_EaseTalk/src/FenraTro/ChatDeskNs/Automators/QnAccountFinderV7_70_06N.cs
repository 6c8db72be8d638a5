/*
 * Adapts the enterprise seller search to a layout where a candidate is recognised by the windows
 * found under it with a clue list rather than by matching a child's text. The walk over candidates
 * starts from 0 in a do-while, and TryGetSeller uses the candidate itself as the text handle.
 * DeskClue is virtual so a subclass can change the clue list without rewriting TryGetSeller.
 */
using System;
using System.Collections.Generic;
using EaseTalk.FenraTro.ChatDeskNs.Automators;
using ErenLib;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators
{
    internal class QnAccountFinderV7_70_06N : QnAccountFinderV7_70_02N
    {
        /// <summary>
        /// Clue list passed as a whole to FindWindowInSpiderWeb: a StandardWindow clue, then a
        /// StandardWindow clue that also carries "LazyLoadTab".
        /// </summary>
        static List<WinApi.WindowClue> _deskClue = new List<WinApi.WindowClue>()
        {
            new WinApi.WindowClue(WinApi.ClsNameEnum.StandardWindow),
            new WinApi.WindowClue(WinApi.ClsNameEnum.StandardWindow, "LazyLoadTab"),
        };

        protected override IEnumerable<LoginedSeller> GetEnterpriseSellers(int eproot)
        {
            Util.Assert(eproot != 0);

            List<LoginedSeller> slist = new List<LoginedSeller>();

            int hwnd = WinApi.FindWindowInSpiderWeb(eproot, _swClue);
            if (hwnd != 0)
            {
                int wnd = hwnd;
                int chatWnd = 0;
                // Starting with chatWnd at 0 makes the first call return the first StandardWindow
                // under the container, and each later call passes the last match to get the next.
                do
                {
                    chatWnd = WinApi.FindWindowInSpiderWeb(wnd, chatWnd, _swClue);

                    if (chatWnd != 0 && TryGetSeller(chatWnd, out var wbt, out var text))
                    {
                        if (!string.IsNullOrEmpty(wbt) && text != 0)
                        {
                            LoginedSeller o = new LoginedSeller(wbt, text, eproot);
                            slist.Add(o);
                        }
                    }
                } while (chatWnd != 0);
            }

            return slist;
        }

        /// <summary>
        /// The candidate itself serves as the text handle, and its trimmed window text is the
        /// seller name, once the DeskClue search below it finds a window.
        /// </summary>
        protected override bool TryGetSeller(int a, out string wbt, out int text)
        {
            bool res = false;
            text = 0;
            wbt = WinApi.GetText(a);
            if (!string.IsNullOrEmpty(wbt))
            {
                if (WinApi.FindWindowInSpiderWeb(a, DeskClue) != 0)
                {
                    wbt = wbt.Trim();
                    res = true;
                    text = a;
                }
            }

            return res;
        }

        protected virtual List<WinApi.WindowClue>DeskClue=>_deskClue;
    }
}
