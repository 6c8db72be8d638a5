using System;

namespace AiTalker.ChromeNs
{
    /// <summary>Names the connector whose Chrome page went away.</summary>
    public class ChromeAdapterEventArgs : EventArgs
    {
        public string Title;
    }
}
