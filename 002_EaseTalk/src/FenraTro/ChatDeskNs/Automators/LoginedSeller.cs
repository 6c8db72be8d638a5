namespace EaseTalk.FenraTro.ChatDeskNs.Automators
{
    /// <summary>
    /// A seller account logged in to the chat client: its nick, its chat window and, for a seller
    /// inside the enterprise multi-seller window, that window (0 for a personal chat window).
    /// </summary>
    internal class LoginedSeller
    {
        public string Name { get; }

        public int SellerHwnd { get; }

        public int RootHwnd { get; }

        public LoginedSeller(string name, int sellerHwnd, int rootHwnd = 0)
        {
            Name = name;
            SellerHwnd = sellerHwnd;
            RootHwnd = rootHwnd;
        }
    }
}
