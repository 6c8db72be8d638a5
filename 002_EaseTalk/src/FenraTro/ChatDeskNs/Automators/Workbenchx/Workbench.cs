namespace EaseTalk.FenraTro.ChatDeskNs.Automators.Workbenchx
{
    /// <summary>
    /// A seller's workbench window in the chat client: the desk it serves, its window, the seller
    /// and, in the enterprise client, the enterprise window it sits in (0 otherwise).
    /// </summary>
    class Workbench
    {
        public ChatDesk Desk { get; }

        public int Hwnd { get; }

        public string Seller { get; }

        public int Root { get; }

        public Workbench(ChatDesk desk, int hwnd, string seller, int root = 0)
        {
            Desk = desk;
            Hwnd = hwnd;
            Seller = seller;
            Root = root;
        }
    }
}
