// Stand-in for the maker's ErenLib (not to be had): loading a picture file into a WPF bitmap.
using System;
using System.Windows.Media.Imaging;

namespace ErenLib.Wpf.Extensions
{
    public static class BitmapImageEx
    {
        /// <summary>Loads the picture file whole (the file is not kept open); false when it is not a picture that can be read.</summary>
        public static bool TryCreateFromFile(string fn, ref BitmapImage image)
        {
            try
            {
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                bmp.UriSource = new Uri(fn, UriKind.Absolute);
                bmp.EndInit();
                bmp.Freeze();
                image = bmp;
                return true;
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "BitmapImageEx.TryCreateFromFile", fn);
                return false;
            }
        }
    }
}
