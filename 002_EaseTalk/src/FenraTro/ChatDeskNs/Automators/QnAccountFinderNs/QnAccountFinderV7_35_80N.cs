/*
 * Account finder for the 7.35.80 workbench, built on QnAccountFinderV7_70_06N. DeskClue returns a
 * fixed five-clue list: four StandardWindow clues, then SuperTabCtrl. GetEnterpriseSellers goes
 * from the enterprise root through the _spClue window and the _swClue window, then walks that
 * window's _swClue children and keeps each one whose nick and pid are valid. AeCloseVisible is
 * true only when a tab window, the next sibling matching _spClue and its _swClue child all exist.
 */
using System.Collections.Generic;

using ErenLib;
using static WinApi;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators.QnAccountFinderNs
{
    /// <summary>
    /// 卖家工作台
    /// 7.35.80
    /// </summary>
    class QnAccountFinderV7_35_80N : QnAccountFinderV7_70_06N
    {
        #region 属性  
        /// <summary>
        /// Static, so every instance and every DeskClue read return the same list object.
        /// </summary>
        private static List<WindowClue> _deskClue2 = new List<WindowClue>()
            {
                new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.StandardWindow,null,-1),new WindowClue(ClsNameEnum.SuperTabCtrl,null,-1)
            };

        /// <summary>
        /// 工作台启动后 沟通工具 窗口标题栏按钮层级结构  顺序排列
        /// StandardWindow 1 箭头最大化(1092,9)
        /// StandardWindow 2 箭头最小化(1073,9)
        /// StandardWindow 3 X关闭(1112,9)
        /// StandardWindow 4 设置?
        /// SuperTabCtrl 5  整个标签导航栏 > /initTab/firstTab/splitter/itmWidget/aliWorkbeach/TabControlCtrlId/GlobalChannelSuperTabContainer
        /// </summary>
        protected override List<WinApi.WindowClue> DeskClue
        {
            get
            {
                return _deskClue2;
            }
        }
        #endregion
        #region 获取在线账号

        protected override IEnumerable<LoginedSeller> GetEnterpriseSellers(int eproot)
        {
            Util.Assert(eproot != 0, "", "ImplThis","无企业窗口");
            var sellers = new List<LoginedSeller>();
            //企业窗口 sellerWatcher   
            int spHwnd = WinApi.GetWindow(eproot, _spClue);
            if (spHwnd != 0)
            {
                //sp sellerViewWatcher
                int swHwnd = WinApi.GetWindow(spHwnd, _swClue);
                if (swHwnd != 0)
                {
                    //subSellerWatcher
                    int selHwnd = 0; ;

                    // selHwnd starts at 0, so the first GetNextWindow call returns the first
                    // matching child, and each later call continues after the previous one. The
                    // loop ends when it returns 0.
                    do
                    {


                        selHwnd = WinApi.GetNextWindow(swHwnd, selHwnd, _swClue);
                        
                        //enterpriseSeller
                        string nick; int pid;
                        if (selHwnd != 0 && GetSellerNickAndPid(selHwnd, out nick, out pid))
                        {
                            // A child whose nick is empty or whose pid is 0 is skipped; the pid is
                            // only used as a filter and is not stored.
                            if (!string.IsNullOrEmpty(nick) && pid != 0)
                            {
                                var seller = new LoginedSeller(nick, selHwnd, eproot);
                                sellers.Add(seller);
                            }
                        }

                    } while (selHwnd != 0);
                }
            }
            // The list is empty when the _spClue or _swClue window is missing or no child
            // qualifies.
            return sellers;
        }



        protected override bool AeCloseVisible(int aeFcsHwnd)
        {
            bool getRs = false;
            int tabHwnd = WinApi.GetWindow(aeFcsHwnd, _tabClue);
            if (tabHwnd != 0)
            {
                // The search starts after tabHwnd, so only an _spClue sibling that follows the tab
                // window counts.
                int spHwnd = WinApi.GetNextWindow(aeFcsHwnd, tabHwnd, _spClue);
                if (spHwnd != 0)
                {
                    int swHwnd = WinApi.GetWindow(spHwnd, _swClue);
                    getRs = swHwnd != 0; //找到了意味着可见
                }
            }
            return getRs;
        }
        #endregion

        #region 构造


        public QnAccountFinderV7_35_80N()
            : base()
        {

        }
        #endregion

    }
}
