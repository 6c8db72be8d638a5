using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static WinApi;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators
{
	class DeskAutomatorV7_36_13N : DeskAutomatorV7_36_10N
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeskAutomatorV7_36_13N(HwndInfo piWnd, string piKey, ChatDesk piDesk) : base(piWnd, piKey, piDesk)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetChatWebClue()
		{
			// Same as the V7_35_80N path with its eleventh clue (StandardWindow, 1) removed, so
			// the list has 17 entries instead of 18. The Aef_ tail is unchanged.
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
				new WindowClue(ClsNameEnum.Aef_WidgetWin_0, null, -1),
				new WindowClue(ClsNameEnum.Aef_RenderWidgetHostHWND, null, -1)
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetChatInputPanelClues()
		{
			// Drops the same eleventh StandardWindow clue as the path above. The base send-button
			// and rich-edit builders call this virtually, so they all pick up the shorter path,
			// and subclasses inherit it.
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
				new WindowClue(ClsNameEnum.StandardWindow, null, 1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1)
			};
		}
	}
}
