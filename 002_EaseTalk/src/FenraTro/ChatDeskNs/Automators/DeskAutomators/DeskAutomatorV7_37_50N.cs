using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static WinApi;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators
{
	class DeskAutomatorV7_37_50N : DeskAutomatorV7_36_13N
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeskAutomatorV7_37_50N(HwndInfo piWnd, string piKey, ChatDesk piDesk) : base(piWnd, piKey, piDesk)
		{
		}

		/// <summary>
		/// Static, so the path can be built without an automator instance. Every call returns a new
		/// list.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<WindowClue> GetCefChatViewClues()
		{
			// The first 15 clues match the V7_36_13N path. After them come CefBrowserWindow and
			// the Chrome_ class names in place of the Aef_ ones, so the path is one level deeper.
			return new List<WindowClue>
			{
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StackPanel, null, -1),
				new WindowClue(ClsNameEnum.StackPanel, null, 1),
				new WindowClue(ClsNameEnum.SplitterBar, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, 1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StackPanel, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StackPanel, null, -1),
				new WindowClue(ClsNameEnum.SplitterBar, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StackPanel, null, -1),
				new WindowClue(ClsNameEnum.PrivateWebCtrl, null, -1),
				new WindowClue(ClsNameEnum.CefBrowserWindow, null, -1),
				new WindowClue(ClsNameEnum.Chrome_WidgetWin_0, null, -1),
				new WindowClue(ClsNameEnum.Chrome_RenderWidgetHostHWND, null, -1)
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetInputPanelClues()
		{
			// Keeps the inherited input-panel path, so the send-button and rich-edit clues built
			// on it stay the same.
			return base.GetInputPanelClues();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetChatWebClue()
		{
			return GetCefChatViewClues();
		}
	}
}
