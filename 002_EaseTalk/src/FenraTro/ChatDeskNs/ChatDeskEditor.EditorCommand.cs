using System;
using System.Linq;
using EaseTalk.FenraTro.ChatDeskNs.InputSuggestion;
using ErenLib;
using ErenLib.Wpf.Extensions;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    /// <summary>
    /// What the reply editor's commands (EditorCommand) do in the input box. The input box is the
    /// chat client's (a host not rebuilt here): it is only logged.
    /// </summary>
    public partial class ChatDeskEditor
    {
        /// <summary>The input box's last line as it was last read.</summary>
        private string _watchedLine;

        /// <summary>The last line of the text the program last wrote into the input box (not a typed command).</summary>
        private string _writtenLine;

        private static string LastLine(string text) => (text ?? "").Split('\n').Last().TrimEnd('\r');

        /// <summary>
        /// Reads the input box (on the desk's timer) and runs, on the UI thread, the command typed on
        /// its last line when that line has changed.
        /// </summary>
        internal void WatchCommand()
        {
            var cmd = ReadCommand(GetPureText(false));
            if (cmd != null) DispatcherEx.xInvoke(() => EditorCommand.Excute(_desk, cmd));
        }

        /// <summary>
        /// The command (",code" puts in, ".code" sends) on the last line of the input box's text;
        /// null when that line is as it was last read, is the line the program last wrote, or holds no command.
        /// </summary>
        internal EditorCommand ReadCommand(string text)
        {
            var line = LastLine(text);
            if (line == _watchedLine) return null;
            _watchedLine = line;
            return line == _writtenLine ? null : EditorCommand.Parse(line);
        }

        /// <summary>Replaces the input box's text with content and sends it to the current buyer. onDone runs after.</summary>
        public void SendContent(string content, Action onDone)
        {
            EnterText(content, true);
            onDone?.Invoke();
        }

        /// <summary>
        /// Replaces the input box's text (the typed command) with content, to be edited before it is
        /// sent; focusToEditor puts the keyboard focus back into the box, removeFocuser drops the
        /// focus mark of the suggestion list.
        /// </summary>
        public void ChangeContent(string content, bool focusToEditor, bool removeFocuser)
        {
            _writtenLine = LastLine(content);
            Log.Info("ChatDeskEditor.ChangeContent for " + _desk.Seller + " (focus " + focusToEditor + ", remove focuser " + removeFocuser + "): " + content);
        }

        /// <summary>Closes the suggestion list shown under the input box; clearCommand also clears the command typed, keepFocus leaves the focus in the list.</summary>
        public void CloseSuggestion(bool clearCommand, bool keepFocus)
        {
            Log.Info("ChatDeskEditor.CloseSuggestion for " + _desk.Seller + " (clear command " + clearCommand + ", keep focus " + keepFocus + ")");
        }
    }
}
