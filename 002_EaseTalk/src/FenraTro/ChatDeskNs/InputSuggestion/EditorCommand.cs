using System.Collections.Generic;
using System.Linq;
using System;
using System.Windows;
using EaseTalk.AssistWindow.Widget.Bottom;
using EaseTalk.AssistWindow.Widget.Right.ShortCut;
using EaseTalk.Common.Account;
using EaseTalk.Common;
using EaseTalkClientServerShare.Entity;
using ErenLib;
using ErenLib.Extensions;

namespace EaseTalk.FenraTro.ChatDeskNs.InputSuggestion
{
    /// <summary>
    /// A command typed in the reply editor. Its properties are set only by Parse.
    /// </summary>
    public class EditorCommand
    {
        public bool IsSend { get; private set; }

        /// <summary>
        /// If present, will fire the answer at the end of question, index start from 1.
        /// e.g. 'sd1' will send the first answer
        /// </summary>
        public int? TailNumber { get; private set; }

        /// <summary>
        /// Text of shortcut code.
        /// </summary>
        public string Code { get; private set; }

        /// <summary>
        /// Both typographic single quotes and the ASCII apostrophe count as a one-character
        /// notation, and only when UseSingleQuote is on.
        /// </summary>
        static char[] _quoteArr = new[] { '‘', '’', '\'' };

        /// <summary>
        /// Parse EditorCommand by editor line content, return null if not command or code is empty.
        /// </summary>
        public static EditorCommand Parse(string text)
        {
            EditorCommand result = null;

            var cmdTuple = GetCommandNotation(text);
            if (!string.IsNullOrEmpty(cmdTuple.Item1) && !string.IsNullOrEmpty(cmdTuple.Item2))
            {
                var tailNumberTuple = GetTailNumber(cmdTuple.Item2);
                if (tailNumberTuple.Item1.HasValue)
                {
                    // With a tail number, Code is the text before the digit, and Excute then uses
                    // the digit rather than Code.
                    result =
                        new EditorCommand
                        {
                            Code = tailNumberTuple.Item2,
                            IsSend = (cmdTuple.Item1 == "."),
                            TailNumber = tailNumberTuple.Item1
                        };
                }
                else
                {
                    result =
                        new EditorCommand
                        {
                            Code = cmdTuple.Item2,
                            IsSend = (cmdTuple.Item1 == "."),
                            TailNumber = null
                        };
                }
            }

            return result;
        }

        /// <summary>
        /// Return [command notation string, code string]
        /// </summary>
        static (string, string) GetCommandNotation(string a)
        {
            (string, string) result = (null, null);

            if (!string.IsNullOrEmpty(a))
            {
                // Lowercased once here, so Code and the kw derived from it are always lower case.
                var str = a.xToBanJiao().ToLower();

                var comma = str.LastIndexOf(",");
                var period = str.LastIndexOf(".");
                var quoteIndex = Params.InputSuggestion.UseSingleQuote ? str.LastIndexOfAny(_quoteArr) : -1;

                // The notation nearest the end of the line wins. With the quote option off,
                // quoteIndex is -1 and never wins.
                var ixCmd = Math.Max(Math.Max(comma, period), quoteIndex);
                if (ixCmd >= 0)
                {
                    var len = 1;
                    result.Item1 = str.Substring(ixCmd, len);
                    // Only the left side is trimmed, so a trailing space reaches Excute. It also
                    // stops GetTailNumber from reading a digit: ",sd1 " gives code "sd1 " with no
                    // tail number.
                    result.Item2 = str.Substring(ixCmd + len).xTrimLeft();
                }
            }

            return result;
        }

        /// <summary>
        /// Return [number, the string before the tail number],
        /// number.HasValue == false if no tail number in the string,
        /// IsNullOrEmpty(str) will return (null, null). 
        /// </summary>
        static (int?, string) GetTailNumber(string a)
        {
            (int?, string) result = (null, null);

            if (a.Length > 0)
            {
                var end = a.Last();

                // Only the last character counts, so the tail number is 0 to 9: "sd12" gives tail
                // 2 and code "sd1".
                if (Char.IsDigit(end))
                {
                    // Char.IsDigit accepts digits that Convert may not parse. On failure both
                    // values stay null, and Parse treats the text as having no tail number.
                    try
                    {
                        result.Item1 = Convert.ToInt32(end.ToString());
                        result.Item2 = a.xRemoveLastChar();
                    }
                    catch { }
                }
            }

            return result;
        }

        /// <summary>
        /// Data structure for matching between kw and ShortcutEntity
        /// </summary>
        class ShortcutMatchInfo
        {
            public readonly ShortcutEntity Shortcut;

            /// <summary>
            /// 0: full match
            /// others: lower is better
            /// </summary>
            public readonly int Score;

            public ShortcutMatchInfo(ShortcutEntity shortcut, int score)
            {
                this.Shortcut = shortcut;
                this.Score = score;
            }

            /// <summary>
            /// Indicate if the kw is full matched to entity code.
            /// </summary>
            public bool IsCodeFullMatch => (this.Score == 0);

            /// <summary>
            /// Create ShortcutMatchInfo by kw and shortcut
            /// </summary>
            public static ShortcutMatchInfo Create(string kw, ShortcutEntity se)
            {
                var score = CalcMatchScore(kw, se);
                var result = new ShortcutMatchInfo(se, score);

                return result;
            }

            /// <summary>
            /// 0: full match, lower is better.
            /// 
            ///Scoring roles:
            ///(1) kw full matched shortcut: 0
            ///(2) kw partial matched shortcut: index x 2 + tail length
            ///(3) not matched shortcut: 10,000 (>partial matched)
            ///   3.0) empty string plus: 10,000
            ///   3.1) title contains: + title index x 2
            ///   3.2) body contains:  + body index x 3
            /// </summary>
            static int CalcMatchScore(string kw, ShortcutEntity se)
            {
                var score = 0;

                var code = se.GetUniformCode();
                if (code != kw)
                {
                    var find = code.IndexOf(kw);
                    if (find < 0)
                    {
                        score = 10000;

                        var titleIx = se.Title?.IndexOf(kw) ?? -1;
                        // A miss is pushed far beyond any real index so that Math.Min picks the
                        // field that did contain kw.
                        if (titleIx < 0) titleIx = 1000000;
                        var bodyIx = se.Text?.IndexOf(kw) ?? -1;
                        if (bodyIx < 0) bodyIx = 1000000;

                        // kw not in the code but at title index 3 and body index 1 gives 10000 +
                        // min(6, 3) = 10003. Found nowhere, it gives 10000 + 2000000.
                        score += Math.Min(titleIx * 2, bodyIx * 3);
                    }
                    else
                    {
                        // kw "ab" in code "xabc" gives 1 × 2 + (4 − 2) = 4, so earlier and tighter
                        // matches rank first.
                        score = find * 2 + (code.Length - kw.Length);
                    }
                }

                return score;
            }
        }

        /// <summary>
        /// Execute the command
        /// </summary>
        internal static void Excute(ChatDesk desk, EditorCommand cmd)
        {
            string content = null;
            ShortcutEntity shortcutEntity = null;

            // A tail number skips the code lookup entirely, and the answer panel is not refreshed
            // on this path.
            if (cmd.TailNumber.HasValue)
            {
                // TailNumber is 1-based, while the answer panel index is 0-based.
                var idx = cmd.TailNumber.Value - 1;
                
                // ** cmd like 'sd1'
                var answerTag = desk.AssistWindow?.ctlBottomPanel.ctlAnswer.GetItemTag(idx);
                // A tag of any type other than string or ShortcutEntity is ignored, leaving
                // nothing to send.
                if (answerTag != null)
                {
                    if (answerTag is string)
                    {
                        content = answerTag as string;
                    }
                    else if (answerTag is ShortcutEntity)
                    {
                        shortcutEntity = answerTag as ShortcutEntity;
                    }
                }
            }
            else
            {
                var kw = cmd.Code.Trim();
                if (string.IsNullOrEmpty(kw))
                {
                    Log.Error("InputSuggestion.EditorCommand.Excute", "shortcut code is empty", "sellerId", 262);
                }
                else
                {
                    #region Select ShortcutEntities - will get qualified data in property 'Item2'

                    // The lookup can return null in SelfOnly and ShopOnly modes. Coalescing keeps
                    // this branch working on a list.
                    var selectedList = GetShortcutsByCode(kw, desk.Seller) ?? new List<ShortcutEntity>();

                    var idTuple = MatchShortcut(kw, selectedList);
                    shortcutEntity = idTuple.Item1;

                    //** Fix to make 'zb |②|' not cause sending
                    // Do extra internal processing for different cases:
                    // If last char is not a space, then:
                    // [A] Full-match code exist+same as kw, then check if there is other similar code exist, 
                    // yes => do nothing
                    // [B] Full-match code exist+different as kw - do nothing: let the code take its own action.
                    // Lost full-match: continue for search
                    char lastChar = cmd.Code.LastOrDefault();
                    // lastChar comes from the untrimmed cmd.Code because kw was trimmed above. A
                    // trailing space survives only there, and it is the agent's signal to fire.
                    if (shortcutEntity == null)
                    {
                        // [D] No exist full-match, but only one entity found: use it
                        if (CharEx.xIsSpace(lastChar) && idTuple.Item2.Count == 1)
                        {
                            // Reached only with a trailing space and exactly one listed candidate.
                            // That count includes entries that matched only on title or body.
                            shortcutEntity = idTuple.Item2[0];
                        }
                    }
                    else
                    {
                        // A full match is dropped while other codes still start with kw and no
                        // space was typed, so the agent can keep typing a longer code. With codes
                        // "zb" and "zb2", ",zb" only shows the list, while ",zb " sends "zb".
                        if (!CharEx.xIsSpace(lastChar) && idTuple.Item2.Count > 1)
                        {
                            // find exist code starting with input string
                            var filterList = idTuple.Item2;
                            bool existOthers = CheckOthermatch(filterList, kw, shortcutEntity);

                            if (existOthers) shortcutEntity = null;
                        }
                    }

                    #endregion

                    // Show any qualified answers in Answer panel
                    desk.AssistWindow?.ctlBottomPanel.ctlAnswer.ShowAnswers(idTuple.Item2, cmd);
                }
            }

            // ** Send or fire the appropriate answer
            if (shortcutEntity != null)
            {
                // A shortcut entity takes precedence. Answer text is used only when no entity was
                // found, and text that is empty or only whitespace is neither sent nor inserted.
                ShortcutHelper.SendShortcut(shortcutEntity, desk, cmd.IsSend, true);
            }
            else if (!string.IsNullOrEmpty(content?.Trim()))
            {
                if (cmd.IsSend)
                {
                    desk.Editor.SendContent(content, () =>
                    {
                        desk.Editor.CloseSuggestion(true, false);
                    });
                }
                else
                {
                    desk.Editor.ChangeContent(content, focusToEditor: true, removeFocuser: true);
                }
            }
        }
        /// <summary>
        /// Check if has other matched entities except one entity.
        /// </summary>
        private static bool CheckOthermatch(List<ShortcutEntity> ses, string kw, ShortcutEntity except)
        {
            var existOthers = false;
            foreach (var se in ses)
            {
                // Only a code that starts with kw counts; one containing kw further in does not
                // hold back a full match.
                if (se.GetUniformCode().StartsWith(kw) && (se != except))
                {
                    existOthers = true;
                    break;
                }
            }

            return existOthers;
        }

        /// <summary>
        /// Match entities in list, return ([full code equal]  one item, [code start with kw] matched list in scoring order).
        /// </summary>
        static (ShortcutEntity, List<ShortcutEntity>) MatchShortcut(string kw, List<ShortcutEntity> selectedList)
        {
            (ShortcutEntity, List<ShortcutEntity>) result = (null, null);

            if (!selectedList.xIsNullOrEmpty())
            {
                var matchList = selectedList.Select(a => ShortcutMatchInfo.Create(kw, a)).ToList();
                // List.Sort is not stable. Entries with equal scores, such as the same code in
                // both libraries, come out in no fixed order, so either may be taken as the full
                // match.
                matchList.Sort((l, r) => l.Score.CompareTo(r.Score));

                // Only the first entry is checked, since after sorting a score of 0 can only be at
                // the front.
                if (matchList[0].IsCodeFullMatch)
                    result.Item1 = matchList[0].Shortcut;

                // Every candidate is kept in ranked order, including text-only matches, and Item2
                // is never null.
                result.Item2 = matchList.ConvertAll(x => x.Shortcut);
            }
            else
            {
                result.Item2 = new List<ShortcutEntity>();
            }

            return result;
        }

        /// <summary>
        /// Get shortcut by code, search from console config
        /// </summary>
        static List<ShortcutEntity> GetShortcutsByCode(string code, string sellerId)
        {
            List<ShortcutEntity> result = null;

            switch (Params.Shortcut.GetShowType(sellerId))
            {
                case Params.Shortcut.ShowType.SelfOnly:
                    {
                        var owner = AccountHelper.GetPrivateDbAccount(sellerId);
                        result = ShortcutHelper.GetShortcutsByCode(code, owner);
                    }
                    break;

                case Params.Shortcut.ShowType.ShopOnly:
                    {
                        var owner = AccountHelper.GetPublicDbAccount(sellerId);
                        result = ShortcutHelper.GetShortcutsByCode(code, owner);
                    }
                    break;

                default:
                    {
                        var userOwner = AccountHelper.GetPrivateDbAccount(sellerId);
                        // Default mode merges both libraries, user entries first, without removing
                        // duplicates.
                        result = ShortcutHelper.GetShortcutsByCode(code, userOwner) ?? new List<ShortcutEntity>();

                        var groupOwner = AccountHelper.GetPublicDbAccount(sellerId);
                        var pubShortcuts = ShortcutHelper.GetShortcutsByCode(code, groupOwner) ?? new List<ShortcutEntity>();

                        result.AddRange(pubShortcuts);
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Get shortcut dictionary by code, search from console config
        /// </summary>
        static Dictionary<string, ShortcutEntity> GetShortcutDictByCode(string code, string sellerId)
        {
            Dictionary<string, ShortcutEntity> result = null;

            switch (Params.Shortcut.GetShowType(sellerId))
            {
                case Params.Shortcut.ShowType.SelfOnly:
                    {
                        var owner = AccountHelper.GetPrivateDbAccount(sellerId);
                        result = ShortcutHelper.GetShortcutDictByCode(code, owner);
                    }
                    break;

                case Params.Shortcut.ShowType.ShopOnly:
                    {
                        var owner = AccountHelper.GetPublicDbAccount(sellerId);
                        result = ShortcutHelper.GetShortcutDictByCode(code, owner);
                    }
                    break;

                default:
                    {
                        var userOwner = AccountHelper.GetPrivateDbAccount(sellerId);
                        result = ShortcutHelper.GetShortcutDictByCode(code, userOwner) ?? new Dictionary<string, ShortcutEntity>();

                        var groupOwner = AccountHelper.GetPublicDbAccount(sellerId);
                        var pubShortcuts = ShortcutHelper.GetShortcutDictByCode(code, groupOwner);

                        foreach (var item in pubShortcuts.xSafeForEach())
                        {
                            // On a key present in both libraries, the user's entry is kept.
                            if (!result.ContainsKey(item.Key))
                            {
                                result[item.Key] = item.Value;
                            }
                        }
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Get shortcut by tempId, search from console config
        /// </summary>
        static ShortcutEntity GetShortcutByTempId(string tempId, string sellerId)
        {
            ShortcutEntity result = null;

            switch (Params.Shortcut.GetShowType(sellerId))
            {
                case Params.Shortcut.ShowType.SelfOnly:
                    {
                        var owner = AccountHelper.GetPrivateDbAccount(sellerId);
                        result = ShortcutHelper.GetShortcutByTempId(tempId, owner);
                    }
                    break;

                case Params.Shortcut.ShowType.ShopOnly:
                    {
                        var owner = AccountHelper.GetPublicDbAccount(sellerId);
                        result = ShortcutHelper.GetShortcutByTempId(tempId, owner);
                    }
                    break;

                default:
                    {
                        var owner = AccountHelper.GetPrivateDbAccount(sellerId);
                        result = ShortcutHelper.GetShortcutByTempId(tempId, owner);

                        // The shop library is searched only when the user's has no entry with this
                        // tempId.
                        if (result == null)
                        {
                            owner = AccountHelper.GetPublicDbAccount(sellerId);
                            result = ShortcutHelper.GetShortcutByTempId(tempId, owner);
                        }
                    }
                    break;
            }

            return result;
        }
    }
}
