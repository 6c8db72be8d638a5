using System.Windows;

namespace EaseTalk.Common
{
    /// <summary>
    /// Texts of the windows by resource key, from the application's resources. A key with no
    /// text there is shown as it is.
    /// </summary>
    public static class StaticResHelper
    {
        public static string GetString(string key)
        {
            return Application.Current?.TryFindResource(key) as string ?? key;
        }
    }
}
