namespace EaseTalk.Help
{
    /// <summary>Help keys of the robot rule editor (HelpManager.OpenHelp).</summary>
    public static class RobotHelpBook
    {
        public const string RuleEditor_ChatHelp01 = nameof(RuleEditor_ChatHelp01);
    }
}
