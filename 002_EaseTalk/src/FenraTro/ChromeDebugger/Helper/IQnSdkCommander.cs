using System;
using System.Collections.Generic;

namespace EaseTalk.FenraTro.ChromeDebugger.Helper
{
    /// <summary>
    /// The Qianniu SDK page's commands and events, as the SDK chrome and its commander both offer
    /// them.
    /// </summary>
    public interface IQnSdkCommander
    {
        event EventHandler<BuyerEventArgs> EvBuyerClosed;
        event EventHandler<BuyerEventArgs> EvBuyerJoined;
        event EventHandler<TradeFocusEventArgs> EvTradeFocusChanged;

        List<string> GetContactList();
        string GetCurrentBuyer();
        bool Chat(string buyer);
        bool InsertRichTextToEditor(string txt, string buyer);
        bool InsertPlainTextToEditor(string txt, string buyer);
        TradeFocusEventArgs GetTradeFocusOfCurrentBuyer();
    }
}
