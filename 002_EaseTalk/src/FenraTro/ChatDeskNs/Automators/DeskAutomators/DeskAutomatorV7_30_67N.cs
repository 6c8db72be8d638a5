using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static WinApi;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators
{
	/// <summary>
	/// 7.30.67后只有一级窗口
	/// </summary>
	class DeskAutomatorV7_30_67N : DeskAutomatorV7_21_00N
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeskAutomatorV7_30_67N(HwndInfo piWnd, string piKey, ChatDesk piDesk) : base(piWnd, piKey, piDesk)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetChatWebClue()
		{
			// Same path as V7_21_00N with a StackPanel inserted before PrivateWebCtrl.
			return new List<WindowClue>
			{
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, 3),
				new WindowClue(ClsNameEnum.SplitterBar, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StackPanel, null, -1),
				new WindowClue(ClsNameEnum.PrivateWebCtrl, null, -1),
				new WindowClue(ClsNameEnum.Aef_WidgetWin_0, null, -1),
				new WindowClue(ClsNameEnum.Aef_RenderWidgetHostHWND, null, -1)
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetChatWebClueAlt()
		{
			// Returns the same path as the method above. V7_35_80N replaces this one with an empty
			// list.
			return new List<WindowClue>
			{
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, 3),
				new WindowClue(ClsNameEnum.SplitterBar, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StackPanel, null, -1),
				new WindowClue(ClsNameEnum.PrivateWebCtrl, null, -1),
				new WindowClue(ClsNameEnum.Aef_WidgetWin_0, null, -1),
				new WindowClue(ClsNameEnum.Aef_RenderWidgetHostHWND, null, -1)
			};
		}
	}
}
