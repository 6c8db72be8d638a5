namespace EaseTalk.AssistWindow.Widget.Bottom
{
    /// <summary>
    /// Markers in the text taken from the chat input box to search goods by; the goods search keeps
    /// only what stands before them.
    /// </summary>
    static class Cap
    {
        /// <summary>Stands before the request part of a long text.</summary>
        public const string Request = "REQUEST";
    }
}
