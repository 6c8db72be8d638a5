
/*
 * Taobao workbench subclass that always passes 0 as Workbench's root argument.
 */
namespace EaseTalk.FenraTro.ChatDeskNs.Automators.Workbenchx
{
    class WorkbenchTaobaoV7_70_00N: Workbench
    {
        public WorkbenchTaobaoV7_70_00N(ChatDesk desk, int exeId, string exePath)
            : base(desk, exeId, exePath,0)
        {

        }
    }
}
