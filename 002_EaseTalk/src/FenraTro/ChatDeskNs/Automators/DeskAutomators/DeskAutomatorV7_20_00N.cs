/*
 * Overrides only the chat web clue lists for the 7.20.00 desk on top of DeskAutomatorV6_07_00N.
 * Each list holds eight clues: the same first five as the 7.70.00 Taobao lists, then
 * CefBrowserWindow, Chrome_WidgetWin_0 and Chrome_RenderWidgetHostHWND. The two lists differ only
 * in the second StandardWindow clue's integer, 3 versus 2.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;


using static WinApi;
using EaseTalkClientServerShare;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators
{
    /// <summary>
    /// 沟通窗口控件自动化操作类  v7.20.00
    /// </summary>
    class DeskAutomatorV7_20_00N : DeskAutomatorV6_07_00N
    {
        #region 构造
        /// <summary>
        /// Passes all arguments straight to DeskAutomatorV6_07_00N.
        /// </summary>
        public DeskAutomatorV7_20_00N(HwndInfo desk, string startupExePath, ChatDesk owner)
            : base(desk, startupExePath, owner)
        {

        }
        #endregion
        #region 层级搜寻
        /// <summary>
        /// Returns a fresh eight-clue list on each call, with the second clue carrying 3.
        /// </summary>
        protected override List<WindowClue> GetChatWebClue()
        {
            //std0 std3 sp00     std       private132130     chrome_widgetWin_1 chrome_RenderWidgetHostHWND
            return new List<WindowClue>()
            {
                new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,3),new WindowClue(ClsNameEnum.SplitterBar,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.PrivateWebCtrl,null,-1),
                new WindowClue(ClsNameEnum.CefBrowserWindow,null,-1),new WindowClue(ClsNameEnum.Chrome_WidgetWin_0,null,-1),new WindowClue(ClsNameEnum.Chrome_RenderWidgetHostHWND,null,-1)
            };
        }

        /// <summary>
        /// Identical to GetChatWebClue except that the second clue carries 2.
        /// </summary>
        protected override List<WindowClue> GetChatWebClueAlt()
        {
            //std0 std2 sp00     std       private132130     chrome_widgetWin_1 chrome_RenderWidgetHostHWND
            return new List<WindowClue>()
            {
                new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,2),new WindowClue(ClsNameEnum.SplitterBar,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.PrivateWebCtrl,null,-1),
                new WindowClue(ClsNameEnum.CefBrowserWindow,null,-1),new WindowClue(ClsNameEnum.Chrome_WidgetWin_0,null,-1),new WindowClue(ClsNameEnum.Chrome_RenderWidgetHostHWND,null,-1) 
            };
        }
        #endregion

    }
}
