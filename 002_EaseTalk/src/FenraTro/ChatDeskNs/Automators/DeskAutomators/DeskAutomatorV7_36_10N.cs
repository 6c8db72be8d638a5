using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static WinApi;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators
{
	/// <summary>
	/// Changes only one window path and the buyer-name click point; everything else comes from
	/// V7_35_80N.
	/// </summary>
	class DeskAutomatorV7_36_10N : DeskAutomatorV7_35_80N
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeskAutomatorV7_36_10N(HwndInfo piWnd, string piKey, ChatDesk piDesk) : base(piWnd, piKey, piDesk)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetChatPanelClue()
		{
			// Same path as in V7_35_80N, except that the last StackPanel clue has 1 instead of -1.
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
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, 1),
				new WindowClue(ClsNameEnum.StackPanel, null, -1),
				new WindowClue(ClsNameEnum.StackPanel, null, 1)
			};
		}

		/// <summary>
		/// 买家姓名区域的点击坐标，X
		/// </summary>
		public override int BuyerNameRegionClickLeft
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => _desk.IsEnterpriseDesk ? 275 : 273;
		}

		/// <summary>
		/// 买家姓名区域的点击坐标，Y
		/// </summary>
		public override int BuyerNameRegionClickTop
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => 102;
		}
	}
}
