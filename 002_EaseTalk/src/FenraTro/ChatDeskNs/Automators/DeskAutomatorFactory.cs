using EaseTalk.FenraTro.ChatDeskNs.Automators.DeskAutomators;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators
{
    /// <summary>
    /// Gives a desk the automator of the newest layout its chat client version has reached (a null
    /// version counts as the newest). In the 7.70 clients a desk inside the enterprise window gets the
    /// enterprise automator.
    /// </summary>
    internal static class DeskAutomatorFactory
    {
        internal static DeskAutomatorV6_07_00N Create(System.Version version, HwndInfo desk, string exePath, HwndInfo enterprise, ChatDesk owner)
        {
            if (version == null || version >= new System.Version(9, 0, 2)) return new DeskAutomatorV9_00_02N(desk, exePath, owner);
            if (version >= new System.Version(9, 0, 0)) return new DeskAutomatorV9_00_00N(desk, exePath, owner);
            if (version >= new System.Version(7, 70, 0))
            {
                if (enterprise == null) return new DeskAutomatorTaobaoV7_70_00N(desk, exePath, owner);
                if (version >= new System.Version(7, 70, 6)) return new DeskAutomatorEnterpriseV7_70_06N(desk, exePath, enterprise, owner);
                return new DeskAutomatorEnterpriseV7_70_00N(desk, exePath, enterprise, owner);
            }
            if (version >= new System.Version(7, 37, 50)) return new DeskAutomatorV7_37_50N(desk, exePath, owner);
            if (version >= new System.Version(7, 36, 13)) return new DeskAutomatorV7_36_13N(desk, exePath, owner);
            if (version >= new System.Version(7, 36, 10)) return new DeskAutomatorV7_36_10N(desk, exePath, owner);
            if (version >= new System.Version(7, 35, 80)) return new DeskAutomatorV7_35_80N(desk, exePath, owner);
            if (version >= new System.Version(7, 30, 67)) return new DeskAutomatorV7_30_67N(desk, exePath, owner);
            if (version >= new System.Version(7, 21, 0)) return new DeskAutomatorV7_21_00N(desk, exePath, owner);
            if (version >= new System.Version(7, 20, 0)) return new DeskAutomatorV7_20_00N(desk, exePath, owner);
            return new DeskAutomatorV6_07_00N(desk, exePath, owner);
        }
    }
}
