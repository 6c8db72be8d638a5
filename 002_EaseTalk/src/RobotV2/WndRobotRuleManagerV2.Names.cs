using EaseTalk.Common.Account;

namespace EaseTalk.RobotV2
{
    public partial class WndRobotRuleManagerV2
    {
        /// <summary>Reloads the rule tree of the open manager of the account (a seller or account name).</summary>
        public static void UpdateRules(string account) => UpdateUIByDbAccount(AccountHelper.GetDbAccount(account));
    }
}
