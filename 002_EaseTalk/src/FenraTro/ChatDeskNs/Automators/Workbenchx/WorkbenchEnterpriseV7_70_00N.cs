
/*
 * Enterprise workbench subclass that passes desk, exe id, path and root straight to Workbench.
 */
namespace EaseTalk.FenraTro.ChatDeskNs.Automators.Workbenchx
{
    class WorkbenchEnterpriseV7_70_00N: Workbench
    {
        public WorkbenchEnterpriseV7_70_00N(ChatDesk desk, int exeId, string exePath,int root)
            : base(desk, exeId, exePath,root)
        {

        }
    }
}
