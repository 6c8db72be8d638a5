using ErenLib.Extensions;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using static WinApi;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators
{
    /// <summary>
    /// 7.35.80+采用CEF浏览器技术
    /// </summary>
	class DeskAutomatorV7_35_80N : DeskAutomatorV7_30_67N
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DeskAutomatorV7_35_80N(HwndInfo piWnd, string piKey, ChatDesk piDesk) : base(piWnd, piKey, piDesk)
		{
		}

		#region 读取买家昵称
		/// <summary>
		/// 买家姓名区域的点击坐标，X
		/// </summary>
		public override int BuyerNameRegionClickLeft
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => _desk.IsEnterpriseDesk ? 275 : 333;
		}

		/// <summary>
		/// 买家姓名区域的点击坐标，Y
		/// </summary>
		public override int BuyerNameRegionClickTop
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => 100;
		}

		/// <summary>
		/// 买家姓名区域拔图坐标，Top
		/// </summary>
		public override int BuyerNameRegionImageTop
		{
			// None of the subclasses shown override this, so they all use 13.
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => 13;
		}
		#endregion
		#region 客户端找窗口

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override int GetBuyerNameHwnd()
		{
			return BuyerPicHwnd.Fresh;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetChatPanelClue()
		{
			// V7_36_10N replaces this path and changes only the last clue's value to 1.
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
				new WindowClue(ClsNameEnum.StackPanel, null, -1)
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetEditComponentClue()
		{
			// Unlike the other paths here, the fifth clue carries -1 rather than 1, and the path
			// ends in an EditComponent.
			return new List<WindowClue>
			{
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StackPanel, null, -1),
				new WindowClue(ClsNameEnum.StackPanel, null, 1),
				new WindowClue(ClsNameEnum.SplitterBar, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StackPanel, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StackPanel, null, -1),
				new WindowClue(ClsNameEnum.EditComponent, null, -1)
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetChatWebClueAlt()
		{
			// In this version this window gets no clue path. This replaces the V7_30_67N path, and
			// all subclasses shown inherit it.
			return new List<WindowClue>();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetChatWebClue()
		{
			// Shares its first twelve clues with GetChatInputPanelClues and ends in the same Aef_
			// widget chain as V7_30_67N.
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
				new WindowClue(ClsNameEnum.StandardWindow, null, 1),
				new WindowClue(ClsNameEnum.SplitterBar, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StackPanel, null, -1),
				new WindowClue(ClsNameEnum.PrivateWebCtrl, null, -1),
				new WindowClue(ClsNameEnum.Aef_WidgetWin_0, null, -1),
				new WindowClue(ClsNameEnum.Aef_RenderWidgetHostHWND, null, -1)
			};
		}

		/// <summary>
		/// Each call must build a new list, because the send-button and rich-edit builders below
		/// append to the list they get back. A shared list would grow on every call.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual List<WindowClue> GetInputPanelClues()
		{
			return new List<WindowClue>
			{
				new WindowClue(ClsNameEnum.StandardWindow, null, -1),
				new WindowClue(ClsNameEnum.StackPanel, null, -1),
				new WindowClue(ClsNameEnum.StackPanel, null, 1),
				new WindowClue(ClsNameEnum.SplitterBar, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, 1),
				new WindowClue(ClsNameEnum.StandardWindow, null, 1),
				new WindowClue(ClsNameEnum.SplitterBar, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, 1)
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetSendButtonClue()
		{
			List<WindowClue> tpLst = GetInputPanelClues();
			// There are two send-button captions, which differ only in the spaces and line breaks
			// around 发送. Each caption is paired with both the input-panel and the chat-input-panel
			// paths.
			tpLst.Add(new WindowClue(ClsNameEnum.StandardButton, "\r\n        发送    ", -1));
			return tpLst;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetSendButtonClue2()
		{
			List<WindowClue> tpLst = GetInputPanelClues();
			tpLst.Add(new WindowClue(ClsNameEnum.StandardButton, "     \r\n 发送   ", -1));
			return tpLst;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetInputClue()
		{
			List<WindowClue> tpLst = GetInputPanelClues();
			// Here the rich edit sits directly under the input panel. The chat-input variant below
			// reaches it through one more StackPanel.
			tpLst.Add(new WindowClue(ClsNameEnum.RichEditComponent, null, -1));
			return tpLst;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetSendButtonClueAlt()
		{
			// Same caption as the input-panel send button, but reached through the chat-input
			// path, which subclasses override.
			List<WindowClue> tpLst = GetChatInputPanelClues();
			tpLst.Add(new WindowClue(ClsNameEnum.StandardButton, "\r\n        发送    ", -1));
			return tpLst;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetSendButtonClue2Alt()
		{
			List<WindowClue> tpLst = GetChatInputPanelClues();
			tpLst.Add(new WindowClue(ClsNameEnum.StandardButton, "     \r\n 发送   ", -1));
			return tpLst;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual List<WindowClue> GetChatInputPanelClues()
		{
			// The same new-list rule applies here. V7_36_13N overrides this, which changes every
			// builder that calls it.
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
				new WindowClue(ClsNameEnum.StandardWindow, null, 1),
				new WindowClue(ClsNameEnum.SplitterBar, null, -1),
				new WindowClue(ClsNameEnum.StandardWindow, null, 1),
				new WindowClue(ClsNameEnum.StandardWindow, null, -1)
			};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override List<WindowClue> GetInputClueAlt()
		{
			List<WindowClue> tpLst = GetChatInputPanelClues();
			tpLst.Add(new WindowClue(ClsNameEnum.StackPanel, null, -1));
			tpLst.Add(new WindowClue(ClsNameEnum.RichEditComponent, null, -1));
			return tpLst;
		}

        #endregion
	}
}
