using System;

namespace EaseTalk.FenraTro.ChromeDebuggerV2
{
    /// <summary>
    /// The chat-record page of a desk: its current HTML and the changes of it and of the buyer
    /// in the chat.
    /// </summary>
    public interface IChatRecordChrome
    {
        /// <summary>Never null; an empty string when not connected.</summary>
        string CachedHtml { get; }
        void AddHandler_EvHtmlChanged(EventHandler<HtmlChangedEventArgs> h);
        void AddHandler_EvBuyerSwitched(EventHandler<BuyerSwitchedEventArgs> h);
    }
}
