using System.Collections.Generic;
using System.Windows.Controls;
using EaseTalk.FenraTro.ChatDeskNs.InputSuggestion;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.AssistWindow.Widget.Bottom
{
    /// <summary>
    /// The answer list's part for the reply editor's commands (EditorCommand): the shortcuts a
    /// typed code finds are listed, numbered from 1, so that the command with a tail number
    /// (",sd1") picks one of them.
    /// </summary>
    public partial class CtlAnswer
    {
        /// <summary>The listed answers; each item's Tag is its answer (a ShortcutEntity, or a text).</summary>
        internal ListBox lbAnswers = new ListBox();

        /// <summary>The answer of the idx-th item (from 0); null when there is no such item.</summary>
        public object GetItemTag(int idx)
        {
            if (idx < 0 || idx >= lbAnswers.Items.Count) return null;
            return (lbAnswers.Items[idx] as ListBoxItem)?.Tag;
        }

        /// <summary>Lists the shortcuts found for the command's code, in their ranking order.</summary>
        public void ShowAnswers(List<ShortcutEntity> shortcuts, EditorCommand cmd)
        {
            IsUpdateAnswerBusy = true;
            try
            {
                lbAnswers.Items.Clear();
                for (int i = 0; i < shortcuts.Count; i++)
                {
                    var se = shortcuts[i];
                    lbAnswers.Items.Add(new ListBoxItem
                    {
                        Content = (i + 1) + ". " + se.Code + "  " + se.GetShowTitle(),
                        ToolTip = se.Text,
                        Tag = se
                    });
                }
            }
            finally
            {
                IsUpdateAnswerBusy = false;
            }
        }
    }
}
