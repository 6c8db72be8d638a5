using System.Collections.Generic;
using System.Linq;
using System.Windows;
using EaseTalk.AssistWindow.Widget;
using EaseTalk.FenraTro.ChatDeskNs;

namespace EaseTalk.AssistWindow
{
    /// <summary>
    /// The assist window beside one chat window of the chat client, working for its desk.
    /// </summary>
    public partial class WndAssist : Window
    {
        public ChatDesk Desk { get; }

        internal RightPanel ctlRightPanel = new RightPanel();

        /// <summary>The open assist windows.</summary>
        public static IEnumerable<WndAssist> Assists => Application.Current?.Windows.OfType<WndAssist>() ?? Enumerable.Empty<WndAssist>();

        public WndAssist(ChatDesk desk)
        {
            Desk = desk;
        }

        /// <summary>The active assist window, else the first open one; null when none is open.</summary>
        public static WndAssist GetCurrentInstance()
        {
            var assists = Application.Current?.Windows.OfType<WndAssist>().ToList();
            return assists?.FirstOrDefault(w => w.IsActive) ?? assists?.FirstOrDefault();
        }
    }
}
