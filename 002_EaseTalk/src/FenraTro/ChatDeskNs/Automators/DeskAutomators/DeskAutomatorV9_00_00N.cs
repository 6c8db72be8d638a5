/*
 * Builds on DeskAutomatorV7_36_13N for the 9.00 desk by replacing the chat panel and chat web clue
 * lists and fixing the buyer-name click offsets. The three lists share their first eleven clues:
 * StandardWindow, four StackPanel, two StandardWindow, StackPanel, two StandardWindow and
 * StackPanel. From there, the main panel list ends with StandardWindow, StandardWindow,
 * StackPanel, StackPanel (15 clues). The alternate list and the web list turn to a SplitterBar.
 * Other behaviour is inherited.
 */
using System.Collections.Generic;


using static WinApi;
using EaseTalkClientServerShare;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators
{
    /// <summary>
    /// 沟通窗口控件自动化操作类  v9.00
    /// 淘宝
    /// </summary>
    class DeskAutomatorV9_00_00N : DeskAutomatorV7_36_13N
    {  
        #region 构造
        public DeskAutomatorV9_00_00N(HwndInfo desk, string startupExePath, ChatDesk owner)
            : base(desk, startupExePath, owner)
        {

        }
        #endregion

        #region 层级搜寻

        /// <summary>
        /// Fifteen clues; after the shared eleven come StandardWindow (-1), StandardWindow (1),
        /// StackPanel (-1) and StackPanel (1).
        /// </summary>
        protected override List<WindowClue> GetChatPanelClue()
        {
            return new List<WindowClue>()
            {
                new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),
                new WindowClue(ClsNameEnum.StackPanel,null,-1),
                new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,1),new WindowClue(ClsNameEnum.StandardWindow,null,1),new WindowClue(ClsNameEnum.StandardWindow,null,-1), new WindowClue(ClsNameEnum.StackPanel,null,-1),
                new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,1),
                new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,1)
            };
        }

        /// <summary>
        /// Fourteen clues; after the shared eleven come SplitterBar, StandardWindow (1) and
        /// StandardWindow (-1).
        /// </summary>
        protected override List<WindowClue> GetChatPanelClueAlt()
        {
            return new List<WindowClue>()
            {
                new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,1),
                new WindowClue(ClsNameEnum.StandardWindow,null,1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),
                new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.SplitterBar,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,1),
                new WindowClue(ClsNameEnum.StandardWindow,null,-1)
            };
        }


        /// <summary>
        /// Nineteen clues; it matches the alternate panel list through the SplitterBar. Its next
        /// StandardWindow carries -1 where that list has 1. It then goes on through StandardWindow,
        /// StackPanel and PrivateWebCtrl to CefBrowserWindow, Chrome_WidgetWin_0 and
        /// Chrome_RenderWidgetHostHWND.
        /// </summary>
        protected override List<WindowClue> GetChatWebClue()
        {
            return new List<WindowClue>()
            {
                new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,1),
                new WindowClue(ClsNameEnum.StandardWindow,null,1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),
                new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.SplitterBar,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),
                new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StackPanel,null,-1),new WindowClue(ClsNameEnum.PrivateWebCtrl,null,-1),new WindowClue(ClsNameEnum.CefBrowserWindow,null,-1),
                new WindowClue(ClsNameEnum.Chrome_WidgetWin_0,null,-1),new WindowClue(ClsNameEnum.Chrome_RenderWidgetHostHWND,null,-1)
            };
        }
        #endregion
        
        #region 可见与激活
        #region 工具
        /// <summary>
        /// Both branches give 360, so the result does not depend on _desk.IsEnterpriseDesk.
        /// </summary>
        public override int BuyerNameRegionClickLeft
        {
            get
            {                     
                if (_desk.IsEnterpriseDesk) return 360;
                else return 360;
            }
        }
        /// <summary>
        /// A fixed 128 that replaces the inherited value.
        /// </summary>
        public override int BuyerNameRegionClickTop
        {
            get => 128;
        }
        #endregion


        #endregion

    }
}
