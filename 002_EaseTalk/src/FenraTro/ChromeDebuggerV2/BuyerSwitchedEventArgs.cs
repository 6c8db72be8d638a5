using System;

namespace EaseTalk.FenraTro.ChromeDebuggerV2
{
    /// <summary>The chat-record page turned to another buyer.</summary>
    public class BuyerSwitchedEventArgs : EventArgs
    {
    }
}
