using System.Runtime.CompilerServices;
using static WinApi;
using ErenLib.Extensions;
using System.Collections.Generic;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators
{
	/// <summary>
	/// 采用CEF浏览器技术
	/// </summary>
	class DeskAutomatorV7_21_00N : DeskAutomatorV7_20_00N
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeskAutomatorV7_21_00N(HwndInfo piWnd, string piKey, ChatDesk piDesk) : base(piWnd, piKey, piDesk)
		{
		}
		#region 客户端找窗口
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetChatWebClue()
		{
			// Both paths end in the Aef_ widget chain. V7_30_67N inserts a StackPanel before
			// PrivateWebCtrl in each.
			return new List<WindowClue>
			{
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, 3),
				new WindowClue(ClsNameEnum.SplitterBar, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.PrivateWebCtrl, null, -1),
				new WindowClue(ClsNameEnum.Aef_WidgetWin_0, null, -1),
				new WindowClue(ClsNameEnum.Aef_RenderWidgetHostHWND, null, -1)
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetChatWebClueAlt()
		{
			return new List<WindowClue>
			{
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, 3),
				new WindowClue(ClsNameEnum.SplitterBar, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.PrivateWebCtrl, null, -1),
				new WindowClue(ClsNameEnum.Aef_WidgetWin_0, null, -1),
				new WindowClue(ClsNameEnum.Aef_RenderWidgetHostHWND, null, -1)
			};
		}
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
		protected override string GetBuyerName(HwndInfo piWndInfo, out bool pbTextGetted)
		{
			// Starts empty, so a failed read returns "" rather than null. Callers must check
			// pbTextGetted to tell a failed read from an empty title.
			string tpTitle = "";
			string tpFromWnd;
			pbTextGetted = WinApi.GetText(piWndInfo, out tpFromWnd);
			if (pbTextGetted)
			{
				if (_desk.IsEnterpriseDesk)
				{
					// Enterprise clients use the whole window text as the title.
					tpTitle = tpFromWnd;
				}
				else
				{
					// Other clients keep only the part matched by the finder's chat window title
					// pattern.
					tpTitle = tpFromWnd.Match(QnAccountFinderFactory.Finder.ChatWindowTitlePattern);
				}
			}
			return tpTitle;
		}
	}
}
