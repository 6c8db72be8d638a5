/*
 * Handles a layout where the enterprise chat container sits below a StackPanel rather than
 * directly under the root. It keeps the inherited do-while walk over StandardWindow candidates and
 * the inherited TryGetSeller, and changes only the container lookup and the clue list returned by
 * DeskClue.
 */
using System.Collections.Generic;
using EaseTalk.FenraTro.ChatDeskNs.Automators;
using ErenLib;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators
{
    internal class QnAccountFinderV9_00_00N :QnAccountFinderV7_70_06N
    {
        /// <summary>
        /// Clue list for TryGetSeller in this layout: a StandardWindow clue followed by two
        /// StackPanel clues.
        /// </summary>
        static List<WinApi.WindowClue> _deskClue2 = new List<WinApi.WindowClue>()
        {
            new WinApi.WindowClue(WinApi.ClsNameEnum.StandardWindow),
            new WinApi.WindowClue(WinApi.ClsNameEnum.StackPanel),
            new WinApi.WindowClue(WinApi.ClsNameEnum.StackPanel),
        };

        protected override IEnumerable<LoginedSeller> GetEnterpriseSellers(int eproot)
        {
            Util.Assert(eproot != 0);

            List<LoginedSeller> slist = new List<LoginedSeller>();


            // Two steps down: first StackPanel under the root, then the first StandardWindow under
            // that StackPanel; either missing gives an empty list.
            int hwnd = WinApi.FindWindowInSpiderWeb(eproot, _spClue);
            if (hwnd != 0)
            {
                hwnd = WinApi.FindWindowInSpiderWeb(hwnd, _swClue);
                if (hwnd != 0)
                {
                    int wnd = hwnd;
                    int chatWnd = 0;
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
            }

            return slist;
        }

        protected override List<WinApi.WindowClue> DeskClue => _deskClue2;
    }
}
