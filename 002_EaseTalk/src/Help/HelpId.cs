namespace EaseTalk.Help
{
    /// <summary>Help keys of the editors (HelpManager.OpenHelp).</summary>
    public static class HelpId
    {
        public const string Hd_Content_Edit_Help = nameof(Hd_Content_Edit_Help);
    }
}
