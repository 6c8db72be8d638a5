using System.Collections.Generic;
using EaseTalk.Common;
using EaseTalk.FenraTro.ChatDeskNs;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.AssistWindow.Widget.Right.ShortCut
{
    /// <summary>
    /// The shortcut lookups and the sending of the reply editor's commands (EditorCommand).
    /// </summary>
    partial class ShortcutHelper
    {
        /// <summary>
        /// The owner's (database account's) shortcuts whose code, title or text holds code, compared
        /// in the uniform form (lower case, half-width); empty when none does.
        /// </summary>
        public static List<ShortcutEntity> GetShortcutsByCode(string code, string owner)
        {
            var kw = ShortcutEntity.GetUniformCode(code);
            return DbHelper.GetAllRecord<ShortcutEntity>(owner, s => s.GetSearchText().Contains(kw));
        }

        /// <summary>GetShortcutsByCode keyed by their uniform code; of shortcuts sharing a code the first is kept.</summary>
        public static Dictionary<string, ShortcutEntity> GetShortcutDictByCode(string code, string owner)
        {
            var dict = new Dictionary<string, ShortcutEntity>();
            foreach (var s in GetShortcutsByCode(code, owner))
            {
                if (!dict.ContainsKey(s.GetUniformCode())) dict[s.GetUniformCode()] = s;
            }
            return dict;
        }

        /// <summary>The owner's shortcut of the id that the answer list tagged it with; null when there is none.</summary>
        public static ShortcutEntity GetShortcutByTempId(string tempId, string owner)
        {
            return DbHelper.FindFirstById<ShortcutEntity>(tempId, owner);
        }

        /// <summary>
        /// Puts the shortcut's text into the desk's reply editor; isSend sends it to the buyer at
        /// once. closeSuggestion closes the editor's suggestion list after sending, or takes the
        /// suggestion's focus away when the text is only put in.
        /// </summary>
        public static void SendShortcut(ShortcutEntity shortcut, ChatDesk desk, bool isSend, bool closeSuggestion)
        {
            var content = shortcut.Text;
            if (isSend)
            {
                desk.Editor.SendContent(content, () =>
                {
                    if (closeSuggestion) desk.Editor.CloseSuggestion(true, false);
                });
            }
            else
            {
                desk.Editor.ChangeContent(content, focusToEditor: true, removeFocuser: closeSuggestion);
            }
        }
    }
}
