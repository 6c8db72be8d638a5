using System;

namespace EaseTalk.FenraTro.ChromeDebuggerV2
{
    /// <summary>The chat-record page got new messages in the chat with the same buyer.</summary>
    public class RecieveNewMessageEventArgs : EventArgs
    {
    }
}
