/*
 * Supplies the window clue lists used to find the chat web view in the Taobao 7.70.00 desk;
 * everything else comes from DeskAutomatorV6_07_00N. Both lists hold seven clues that end with
 * Aef_WidgetWin_0 and then Aef_RenderWidgetHostHWND. They differ only in the integer of the second
 * StandardWindow clue, 3 in the main list and 2 in the alternate.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators
{
    using static WinApi;
    /// <summary>
    /// 沟通窗口控件自动化操作类
    /// 淘宝   
    /// 7.70.00   
    /// </summary>
    class DeskAutomatorTaobaoV7_70_00N : DeskAutomatorV6_07_00N
    {
        #region 属性
        #endregion

        #region 构造
        /// <summary>
        /// Passes all arguments to the base class and adds no state.
        /// </summary>
        public DeskAutomatorTaobaoV7_70_00N(HwndInfo desk, string startupExePath, ChatDesk owner)
            : base(desk, startupExePath, owner)

        {

        }
        #endregion


        #region 接口实现
        #region 层级搜寻
        /// <summary>
        /// Builds a new list on every call, so callers may change it without touching other
        /// searches.
        /// </summary>
        protected override List<WindowClue> GetChatWebClue()
        {
            //std0 std3 sp00     std       private266656     aef-WidgetWin-0666768【aef CefBrowserWindow】
            return new List<WindowClue>()
            {
                new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,3),new WindowClue(ClsNameEnum.SplitterBar,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.PrivateWebCtrl,null,-1),
                new WindowClue(ClsNameEnum.Aef_WidgetWin_0,null,-1),  new WindowClue(ClsNameEnum.Aef_RenderWidgetHostHWND,null,-1)
            };
        }



        /// <summary>
        /// Same seven clues as GetChatWebClue, except that the second clue carries 2 instead of 3.
        /// </summary>
        protected override List<WindowClue> GetChatWebClueAlt()
        {
            //std0 std2 sp00     std       private266656     aef-WidgetWin-0666768【aef CefBrowserWindow】 
            return new List<WindowClue>()
            {
                new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,2),new WindowClue(ClsNameEnum.SplitterBar,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.PrivateWebCtrl,null,-1),
                new WindowClue(ClsNameEnum.Aef_WidgetWin_0,null,-1),  new WindowClue(ClsNameEnum.Aef_RenderWidgetHostHWND,null,-1)
            };
        }
        #endregion
      
        #endregion


    }
}
