using System;

namespace EaseTalk.RobotV2
{
    /// <summary>
    /// The names WndRuleSelectorV2 uses for the selector's own members.
    /// </summary>
    public partial class CtlRuleSelectorV2
    {
        /// <summary>A rule was chosen by double-click or the menu: EvSelect.</summary>
        public event EventHandler DoubleClicked { add { EvSelect += value; } remove { EvSelect -= value; } }

        public string GetSelectValue(bool ifShowError) => GetSelectedRuleId(ifShowError);
    }
}
