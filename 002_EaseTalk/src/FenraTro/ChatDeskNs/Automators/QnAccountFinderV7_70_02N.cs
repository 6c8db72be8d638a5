/*
 * Finds the seller accounts logged into the chat desk by searching native window trees for windows
 * of given class names. GetLoginedSellers enumerates windows under "Desktop 1" whose title matches
 * ChatWindowTitlePattern, while GetLoginedSellers2 searches the root window of each process id and
 * keeps the result in a static per-process cache. Both hand each root to GetSellers, which takes
 * the enterprise path when a SuperTabCtrl descendant exists and otherwise the personal chat-window
 * path when a StandardWindow descendant exists. Results are keyed by seller name, so a later
 * seller with an existing name replaces the earlier one. The virtual search methods let subclasses
 * match other window layouts.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EaseTalk.FenraTro.ChatDeskNs.Automators;
using ErenLib;
using ErenLib.Extensions;
using Newtonsoft.Json;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators
{
    internal partial class QnAccountFinderV7_70_02N 
        : QnAccountFinder
    {
        /// <summary>
        /// Static, so every instance shares it; GetLoginedSellers2 replaces it on each call with a
        /// dictionary holding only the process ids returned by GetPidHsetDict that time, so ids of
        /// exited processes drop out.
        /// </summary>
        static ConcurrentDictionary<int, List<LoginedSeller>> _pidSellerDict
            = new ConcurrentDictionary<int, List<LoginedSeller>>();

        /// <summary>
        /// SuperTabCtrl marks an enterprise root in IsEnterprise; StandardWindow marks chat windows
        /// and their containers; StackPanel is the outer container searched first by the V9_00_00N
        /// subclass.
        /// </summary>
        protected WinApi.WindowClue
            _tabClue = new WinApi.WindowClue(WinApi.ClsNameEnum.SuperTabCtrl);
        protected WinApi.WindowClue
            _swClue = new WinApi.WindowClue(WinApi.ClsNameEnum.StandardWindow);
        protected WinApi.WindowClue
            _spClue = new WinApi.WindowClue(WinApi.ClsNameEnum.StackPanel);

        public override Dictionary<string, LoginedSeller> GetLoginedSellers()
        {
            var result = new Dictionary<string, LoginedSeller>();

            List<LoginedSeller> slist = new List<LoginedSeller>();
            // Windows whose title cannot be read are skipped, and the a != 0 check keeps a zero
            // handle out of GetSellers.
            WinApi.EnumXPathWindows((a) =>
            {
                if (WinApi.GetText(new HwndInfo(a, "GetLoginedSellers 重构"), out string title))
                {
                    if (a != 0 && Regex.IsMatch(title, ChatWindowTitlePattern))
                    {
                        slist.AddRange(GetSellers(a));
                    }
                }
            }, "Desktop 1", null, 0);
            
            // Same-name sellers from different chat windows collapse to the last one added.
            foreach (var item in slist.xSafeForEach())
            {
                result[item.Name] = item;
            }
            return result;
        }

        public Dictionary<string, LoginedSeller> GetLoginedSellers2()
        {
            var result = new Dictionary<string, LoginedSeller>();

            var pidDict = new ConcurrentDictionary<int, List<LoginedSeller>>();

            var pidHsetDict = QnAccountFinder.GetPidHsetDict();
            // Each enumerated item is used directly as a process id, and every id gets its own
            // search.
            foreach (var pkv in pidHsetDict.xSafeForEach())
            {
                //以 pid 为单元分别执行账户检索
                var pid = pkv;
                
                pidDict[pid] = new List<LoginedSeller>();
                
                // A process id already in the cache is not searched again; only its cached sellers
                // whose SellerHwnd is still a valid window are kept, so an id whose sellers all
                // closed stays cached with an empty list.
                if (_pidSellerDict.ContainsKey(pid))
                {
                    var slist = _pidSellerDict[pid];
                    foreach (var item in slist)
                    {
                        if (WinApi.IsWindow(item.SellerHwnd))
                        {
                            pidDict[pid].Add(item);
                            result[item.Name] = item;
                        }
                    }
                }
                else
                {
                    // First sighting of this process: search its root window and cache everything
                    // found.
                    var ProductRoot = GetProductRoot(pid);
                    var list = GetSellers(ProductRoot);
                    foreach (var item in list.xSafeForEach())
                    {
                        result[item.Name] = item;
                        pidDict[pid].Add(item);
                    }
                }
            }

            _pidSellerDict = pidDict;

            return result;
        }

        IEnumerable<LoginedSeller> GetSellers(int root)
        {
            var result = new List<LoginedSeller>();

            // The enterprise check runs first, so a root that has a tab control is never treated
            // as a personal chat window.
            if (IsEnterprise(root))
            {
                result.AddRange(GetEnterpriseSellers(root));
            }
            else if (IsPersonalChatWindow(root))
            {
                var seller = CreateSellerByChatWindowHwnd(root);
                if (seller != null)
                {
                    result.Add(seller);
                }
            }

            RemoveDuplicateSeller(result);
            return result;
        }

        /// <summary>
        /// Keeps the first seller of each name and removes later ones in place. The i-- makes the
        /// element that shifts into the freed slot get checked; for names A, B, A, A, index 2 is
        /// removed, the last A moves to index 2 and is then removed too, leaving A, B.
        /// </summary>
        void RemoveDuplicateSeller(List<LoginedSeller> slist)
        {
            HashSet<string> hset = new HashSet<string>();
            if (!slist.xIsNullOrEmpty())
            {
                for (int i = 0; i < slist.Count; i++)
                {
                    var n = slist[i].Name;
                    if (hset.Contains(n))
                    {
                        Log.Error("RemoveDuplicateSeller 重复替身：" + Util.SerializeNoTypeName(slist[i]) + "一模一样的替身【" + Util.SerializeNoTypeName(slist.First(a => a.Name == n)), "尝试移除重复替身");
                        slist.RemoveAt(i);
                        i--;
                    }
                    else
                    {
                        hset.Add(n);
                    }
                }
            }
        }

        /// <summary>
        /// The seller name is the part of the window title matched by ChatWindowTitlePattern; null
        /// is returned when the title is empty or does not match, and GetSellers drops null.
        /// </summary>
        protected virtual LoginedSeller CreateSellerByChatWindowHwnd(int cw)
        {
            LoginedSeller seller = null;
            var text = WinApi.GetText(cw);
            if (!string.IsNullOrEmpty(text))
            {
                string matchResult = Regex.Match(text, ChatWindowTitlePattern).ToString();
                if (!string.IsNullOrEmpty(matchResult))
                {
                    seller = new LoginedSeller(matchResult, cw);
                }
            }
            return seller;
        }

        /// <summary>
        /// Takes the first StandardWindow under the enterprise root as a container, then walks its
        /// StandardWindow descendants by passing the previous match back in until the search
        /// returns 0. Every candidate accepted by TryGetSeller becomes a seller that also records
        /// eproot.
        /// </summary>
        protected virtual IEnumerable<LoginedSeller> GetEnterpriseSellers(int eproot)
        {
            Util.Assert(eproot != 0);

            List<LoginedSeller> slist = new List<LoginedSeller>();

            int hwnd = WinApi.FindWindowInSpiderWeb(eproot, _swClue);
            if (hwnd != 0)
            {
                int wnd = hwnd;
                int chatWnd = WinApi.FindWindowInSpiderWeb(wnd, _swClue);
                while (chatWnd != 0)
                {
                    if (TryGetSeller(chatWnd, out var wbt, out var text))
                    {
                        if (!string.IsNullOrEmpty(wbt) && text != 0)
                        {
                            LoginedSeller o = new LoginedSeller(wbt, text, eproot);
                            slist.Add(o);
                        }
                    }
                    chatWnd = WinApi.FindWindowInSpiderWeb(wnd, chatWnd, _swClue);
                }
            }

            return slist;
        }

        /// <summary>
        /// Accepts a candidate when its first StandardWindow descendant shows the same trimmed text
        /// as the candidate itself; for example " shopA " and "shopA" both trim to "shopA" and
        /// match. On success wbt is the trimmed text and text is that descendant's handle.
        /// </summary>
        protected virtual bool TryGetSeller(int a, out string wbt, out int text)
        {
            bool res = false;
            text = 0;
            wbt = WinApi.GetText(a);

            if (!string.IsNullOrEmpty(wbt))
            {
                wbt = wbt.Trim();
                text = WinApi.FindWindowInSpiderWeb(a, _swClue);
                if (text != 0)
                {
                    string deskText = WinApi.GetText(text);
                    res = wbt == deskText.Trim();
                }
            }

            return res;
        }

        /// <summary>
        /// 上下文无需锚定进程
        /// </summary>
        protected virtual bool IsEnterprise(int a)
        {
            bool r = false;

            // Enterprise means a SuperTabCtrl window exists anywhere the search reaches from a.
            int b = WinApi.FindWindowInSpiderWeb(a, _tabClue);
            r = b != 0;

            return r;
        }

        /// <summary>
        /// 上下文无需锚定进程
        /// </summary>
        protected virtual bool IsPersonalChatWindow(int a)
        {
            bool r = false;

            // Any StandardWindow found under a is enough to treat it as a personal chat window.
            int b = WinApi.FindWindowInSpiderWeb(a, _swClue);
            r = b != 0;

            return r;
        }
    }
}
