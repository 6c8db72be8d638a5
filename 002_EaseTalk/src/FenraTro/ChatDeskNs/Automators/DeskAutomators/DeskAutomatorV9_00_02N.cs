/*
 * Adjusts the 9.00 clue lists for 9.00.02. Each of the three lists equals its
 * DeskAutomatorV9_00_00N counterpart with two of the three leading StackPanel clues removed. Each
 * list now starts StandardWindow, StackPanel (-1), StackPanel (1), StandardWindow (1). The
 * buyer-name click offsets and everything else are inherited unchanged.
 */
using System.Collections.Generic;



using static WinApi;
using EaseTalkClientServerShare;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators
{
    /// <summary>
    /// 沟通窗口控件自动化操作类  v9.00
    /// </summary>
    class DeskAutomatorV9_00_02N : DeskAutomatorV9_00_00N
    {  
        #region 构造
        /// <summary>
        /// Passes all arguments to DeskAutomatorV9_00_00N.
        /// </summary>
        public DeskAutomatorV9_00_02N(HwndInfo desk, string startupExePath, ChatDesk owner)
            : base(desk, startupExePath, owner)
        {

        }
        #endregion

        #region 层级搜寻

        /// <summary>
        /// Thirteen clues, the same as the 9.00 panel list minus the second and third clues.
        /// </summary>
        protected override List<WindowClue> GetChatPanelClue()
        {
            return new List<WindowClue>()
            {
                new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,1),new WindowClue(ClsNameEnum.StandardWindow,null,1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),
                new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),
                new WindowClue(ClsNameEnum.StandardWindow,null,1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,1)
            };
        }

        /// <summary>
        /// Twelve clues; it shares the first nine with GetChatPanelClue, then takes SplitterBar,
        /// StandardWindow (1), StandardWindow (-1).
        /// </summary>
        protected override List<WindowClue> GetChatPanelClueAlt()
        {
            return new List<WindowClue>()
            {
                new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,1),new WindowClue(ClsNameEnum.StandardWindow,null,1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),
                new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.SplitterBar,null,-1),
                new WindowClue(ClsNameEnum.StandardWindow,null,1),new WindowClue(ClsNameEnum.StandardWindow,null,-1)
            };
        }

        /// <summary>
        /// Seventeen clues; it follows the alternate panel list up to the SplitterBar, then runs
        /// StandardWindow, StandardWindow, StackPanel and PrivateWebCtrl down to the Chrome render
        /// window.
        /// </summary>
        protected override List<WindowClue> GetChatWebClue()
        {
            return new List<WindowClue>()
            {
                new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,1),new WindowClue(ClsNameEnum.StandardWindow,null,1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),
                new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.SplitterBar,null,-1),
                new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.PrivateWebCtrl,null,-1),new WindowClue(ClsNameEnum.CefBrowserWindow,null,-1),
                new WindowClue(ClsNameEnum.Chrome_WidgetWin_0,null,-1),new WindowClue(ClsNameEnum.Chrome_RenderWidgetHostHWND,null,-1)
            };
        }
        #endregion

    }
}
