// Stand-in for the maker's ErenLib (not to be had): finding the application's open windows.
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ErenLib.Wpf.Extensions
{
    public static partial class WindowEx
    {
        /// <summary>The application's open windows of type T.</summary>
        public static List<T> GetAppWindows<T>() where T : Window
        {
            return Application.Current?.Windows.OfType<T>().ToList() ?? new List<T>();
        }

        /// <summary>True when a window of type T other than wnd is shown.</summary>
        public static bool HasShowingWindowOtherThan<T>(Window wnd) where T : Window
        {
            return GetAppWindows<T>().Any(w => w != wnd && w.IsVisible);
        }
    }
}
