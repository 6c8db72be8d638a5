/*
 * Extends the Taobao 7.70.00 desk automator with a second handle for the enterprise window. The
 * desk counts as visible only if the base check says true and that window is visible too. Buyer
 * names are read directly from the window text.
 */
using System;
using System.Collections.Concurrent;

using static WinApi;
using EaseTalkClientServerShare;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators
{
    /// <summary>
    /// 企业聊天窗口 V7.70.00 
    /// </summary>
    class DeskAutomatorEnterpriseV7_70_00N : DeskAutomatorTaobaoV7_70_00N
    {
        #region 属性  
        /// <summary>
        /// 企业窗口 
        /// </summary>
        public HwndInfo EnterpriseHwnd;
        #endregion

        #region 构造
        public DeskAutomatorEnterpriseV7_70_00N(HwndInfo desk, string startupExePath,HwndInfo ent, ChatDesk owner)
            : base(desk, startupExePath, owner)
        {
            EnterpriseHwnd = ent;
        }
        #endregion

        #region 可见与激活
      
        /// <summary>
        /// 父类判断
        /// 企业需要更多额外的操作
        /// </summary>
        /// <returns></returns>
        public override bool? GetIsDeskVisible()
        {
            bool? getRs = base.GetIsDeskVisible();

            // Only a base result of true leads to the enterprise check; false and null are
            // returned unchanged.
            if (getRs == true)
            {

                getRs = WinApi.IsVisible(EnterpriseHwnd.Handle);
            }
            return getRs;
        }
        #endregion

        #region 顾客相关

        protected override string GetBuyerName(HwndInfo buyerHwnd, out bool valid)
        {
            // If GetText returns null, buyerName stays null, and whitespace-only text trims to
            // empty; both cases give valid false.
            string buyerName = WinApi.GetText(buyerHwnd.Handle)?.Trim();
            valid = !string.IsNullOrEmpty(buyerName);
            return buyerName;
        }
        #endregion
    }
}
