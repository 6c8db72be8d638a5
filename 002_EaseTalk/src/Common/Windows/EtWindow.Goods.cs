namespace EaseTalk.Common.Windows
{
    public partial class EtWindow
    {
        /// <summary>The window text of the resource key (StaticResHelper).</summary>
        public string SR(string key) => StaticResHelper.GetString(key);
    }
}
