using ErenLib;

namespace EaseTalk.FenraTro.ChatDeskNs
{
    public partial class ChatDesk
    {
        /// <summary>
        /// Opens a page for the seller. The chat client's own browser is the host's part, which is
        /// not rebuilt here, so the page opens in the default browser.
        /// </summary>
        public void OpenUrl(string url)
        {
            Util.Nav(url);
        }
    }
}
