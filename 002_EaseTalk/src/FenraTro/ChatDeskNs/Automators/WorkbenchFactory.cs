/*
 * Picks the Workbench class for a seller from the mode reported by QnHelper.IsEnterprise and from
 * whether an enterprise root handle was given.
 */
using EaseTalk.Common;
using EaseTalk.FenraTro.ChatDeskNs.Automators.Workbenchx;
using ErenLib;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators
{
    internal class WorkbenchFactory
    {
        /// <summary>
        /// In enterprise mode a non-zero epHwnd selects WorkbenchEnterpriseV7_70_00N; leaving it at
        /// its default 0 selects WorkbenchTaobaoV7_70_00N.
        /// </summary>
        public static Workbench Create(ChatDesk desk, int hwnd, string seller, int epHwnd=0)
        {
            if (QnHelper.IsEnterprise())
            {
                if (epHwnd != 0)
                {
                    return new WorkbenchEnterpriseV7_70_00N(desk, hwnd, seller, epHwnd);
                }
                else
                {
                    return new WorkbenchTaobaoV7_70_00N(desk, hwnd, seller);
                }
            }
            else
            {
                return new Workbench(desk, hwnd, seller);
            }
        }

        int IsWindowShow(string name,out int likeHwnd)
        {
            int r = 0;
            likeHwnd = 0;
            if (QnHelper.IsEnterprise())
            {

            }
            else
            {
                // For name "shopA" the query is "//.[@Name='shopA']", so the result counts
                // elements under "Desktop 1" whose Name attribute equals name.
                var xHwnd = string.Format(@"//.[@Name='{0}']", name);
                return WinApi.GetXPathCount("Desktop 1",xHwnd);
            }

            return r;
        }
    }
}
