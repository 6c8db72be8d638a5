using System;

namespace EaseTalk.FenraTro.ChromeDebuggerV2
{
    /// <summary>The chat-record page changed; its HTML is read from IChatRecordChrome.CachedHtml.</summary>
    public class HtmlChangedEventArgs : EventArgs
    {
    }
}
