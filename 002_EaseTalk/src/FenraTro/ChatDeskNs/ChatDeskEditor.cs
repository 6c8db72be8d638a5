using System;
using ErenLib;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    /// <summary>
    /// Stand-in for the chat input box of one seller window in the chat client (Qianniu, a host
    /// that is not rebuilt here): what would be typed into it is only logged.
    /// </summary>
    public partial class ChatDeskEditor
    {
        private readonly ChatDesk _desk;

        public ChatDeskEditor(ChatDesk desk)
        {
            _desk = desk;
        }

        /// <summary>Replaces the text in the input box.</summary>
        public void SetText(string text)
        {
            _writtenLine = LastLine(text);
            Log.Info("ChatDeskEditor.SetText for " + _desk.Seller + ": " + text);
        }

        /// <summary>Replaces the text in the input box; wrapInTalk marks it as a quoted talk. onDone runs after.</summary>
        public void SetText(string text, bool wrapInTalk, Action onDone)
        {
            _writtenLine = LastLine(text);
            Log.Info("ChatDeskEditor.SetText for " + _desk.Seller + " (talk " + wrapInTalk + "): " + text);
            onDone?.Invoke();
        }

        /// <summary>Puts the text into the input box as the seller's new text, to be edited before it is sent. onDone runs after.</summary>
        public void PendingModifyWrittenTextAsNew(string text, Action onDone)
        {
            SetText(text);
            onDone?.Invoke();
        }

        /// <summary>Sends the text to the current buyer; focusEditor and restoreText are for the host's input box. onDone runs after.</summary>
        public void SendText(string text, bool focusEditor, bool restoreText, Action onDone)
        {
            EnterText(text, true);
            onDone?.Invoke();
        }

        /// <summary>Types the text into the input box and, if sendToo, sends it.</summary>
        public void EnterText(string text, bool sendToo = false)
        {
            _writtenLine = LastLine(text);
            Log.Info("ChatDeskEditor.EnterText for " + _desk.Seller + " (send " + sendToo + "): " + text);
        }
    }
}
