using System.Collections.Generic;
using static WinApi;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators
{
    /// <summary>
    /// Finds the controls of one seller's chat window (the desk) in the chat client by window paths
    /// below the desk window. Each client version overrides the paths of its layout; the root layout
    /// here names none.
    /// </summary>
    public class DeskAutomatorV6_07_00N
    {
        protected ChatDesk _desk;

        protected HwndInfo _deskHwnd;

        /// <summary>The chat record's web view (Chrome render host), by the chat web path or else its alternative.</summary>
        public CachedHwnd ChatRecordChromeHwnd { get; }

        /// <summary>The buyer's picture and name panel, by the chat panel path or else its alternative.</summary>
        protected CachedHwnd BuyerPicHwnd { get; }

        /// <summary>The input rich edit of the reply box, below the input panel or else below the chat input panel.</summary>
        public CachedHwnd InputHwnd { get; }

        /// <param name="startupExePath">The chat client's exe, whose version chose this automator.</param>
        public DeskAutomatorV6_07_00N(HwndInfo desk, string startupExePath, ChatDesk owner)
        {
            _deskHwnd = desk;
            _desk = owner;
            ChatRecordChromeHwnd = new CachedHwnd(() => FindInDesk(GetChatWebClue(), GetChatWebClueAlt()));
            BuyerPicHwnd = new CachedHwnd(() => FindInDesk(GetChatPanelClue(), GetChatPanelClueAlt()));
            InputHwnd = new CachedHwnd(() => FindInDesk(GetInputClue(), GetInputClueAlt()));
        }

        /// <summary>The window at the end of the path below the desk, else at the end of the alternative path; 0 when neither is there.</summary>
        private int FindInDesk(List<WindowClue> path, List<WindowClue> altPath)
        {
            int hwnd = path.Count > 0 ? FindWindowInSpiderWeb(_deskHwnd.Handle, path) : 0;
            if (hwnd == 0 && altPath.Count > 0) hwnd = FindWindowInSpiderWeb(_deskHwnd.Handle, altPath);
            return hwnd;
        }

        /// <summary>Whether the desk is shown; null when that cannot be told.</summary>
        public virtual bool? GetIsDeskVisible()
        {
            return IsVisible(_deskHwnd.Handle);
        }

        /// <summary>The buyer's name, the text of the buyer's name window; valid when it was read and is not empty.</summary>
        protected virtual string GetBuyerName(HwndInfo buyerHwnd, out bool valid)
        {
            valid = GetText(buyerHwnd, out string text) && !string.IsNullOrEmpty(text);
            return text;
        }

        /// <summary>The current buyer's name, read from the version's buyer name panel; null when it cannot be read.</summary>
        public string GetCurrentBuyerName()
        {
            int hwnd = GetBuyerNameHwnd();
            if (hwnd == 0) return null;
            var name = GetBuyerName(new HwndInfo(hwnd, "buyer name of " + _deskHwnd.Description), out bool valid);
            return valid ? name : null;
        }

        /// <summary>The text in the reply box, the text of its input window; null when that window is not found.</summary>
        public string GetInputText()
        {
            int hwnd = InputHwnd.CachedMaybe;
            if (hwnd == 0) return null;
            return GetText(new HwndInfo(hwnd, "input of " + _deskHwnd.Description), out string text) ? text : null;
        }

        /// <summary>The buyer's name panel, as the version reads it.</summary>
        protected virtual int GetBuyerNameHwnd()
        {
            return BuyerPicHwnd.CachedMaybe;
        }

        /// <summary>Click point of the buyer name region, from the desk's left edge; the versions that click it set it.</summary>
        public virtual int BuyerNameRegionClickLeft => 0;

        /// <summary>Click point of the buyer name region, from the desk's top edge.</summary>
        public virtual int BuyerNameRegionClickTop => 0;

        /// <summary>Top of the buyer name region's image, within the region.</summary>
        public virtual int BuyerNameRegionImageTop => 0;

        protected virtual List<WindowClue> GetChatWebClue() => new List<WindowClue>();

        protected virtual List<WindowClue> GetChatWebClueAlt() => new List<WindowClue>();

        protected virtual List<WindowClue> GetChatPanelClue() => new List<WindowClue>();

        protected virtual List<WindowClue> GetChatPanelClueAlt() => new List<WindowClue>();

        /// <summary>Path of the edit component.</summary>
        protected virtual List<WindowClue> GetEditComponentClue() => new List<WindowClue>();

        /// <summary>Paths of the send button: two captions, each below the input panel and below the chat input panel.</summary>
        protected virtual List<WindowClue> GetSendButtonClue() => new List<WindowClue>();

        protected virtual List<WindowClue> GetSendButtonClue2() => new List<WindowClue>();

        protected virtual List<WindowClue> GetSendButtonClueAlt() => new List<WindowClue>();

        protected virtual List<WindowClue> GetSendButtonClue2Alt() => new List<WindowClue>();

        /// <summary>Paths of the input rich edit: below the input panel and below the chat input panel.</summary>
        protected virtual List<WindowClue> GetInputClue() => new List<WindowClue>();

        protected virtual List<WindowClue> GetInputClueAlt() => new List<WindowClue>();
    }
}
