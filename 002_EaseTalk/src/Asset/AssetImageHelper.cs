/*
 * Serves app-resource images to both UI stacks, caching each by enum key: the WPF image is looked
 * up by the enum's name, and the WinForms bitmap is built by reopening that same image's resource
 * stream. It also reads XML files packed in the EaseTalk.UI assembly.
 */
using ErenLib.Collection;
using System;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace EaseTalk.Asset
{
    internal class AssetImageHelper
    {
        static Cache<AssetImageEnum, BitmapImage> _wpfCache = new Cache<AssetImageEnum, BitmapImage>();
        static Cache<AssetImageEnum, Bitmap> _winformCache = new Cache<AssetImageEnum, Bitmap>();
        public static BitmapImage GetWpfImage(AssetImageEnum imgenum) {
            // FindResource throws if no resource has this key; "as" yields null when the resource
            // exists but is not a BitmapImage.
            return _wpfCache.GetValue(imgenum, () => Application.Current.FindResource(imgenum.ToString()) as BitmapImage);
        }
        public static Bitmap GetWinformImage(AssetImageEnum imgenum) {
            return _winformCache.GetValue(imgenum, () => GetBitmap(GetWpfImage(imgenum)));
        }
        private static Bitmap GetBitmap(System.Windows.Media.ImageSource image) {
            if (image == null) {
                return null;
            }
            // Relies on the image's string form being its pack URI, so the original resource bytes
            // are reread, not the decoded WPF pixels.
            Uri uriFromSource = new Uri(image.ToString());
            return new Bitmap(Application.GetResourceStream(uriFromSource).Stream);
        }
    }

    internal class AssetXmlHelper {
        public static string GetXmlContent(string xmlname) {
            var path = "pack://application:,,,/" + "EaseTalk.UI;component" + "/" + xmlname;
            // The stream is disposed here; GetXmlStream returns it open, so its caller must
            // dispose it.
            using (var stream = Application.GetResourceStream(new Uri(path)).Stream)
            using (var sr = new StreamReader(stream)) {
                return sr.ReadToEnd();
            }
        }
        public static Stream GetXmlStream(string xmlname) {
            var path = "pack://application:,,,/" + "EaseTalk.UI;component" + "/" + xmlname;
            return Application.GetResourceStream(new Uri(path)).Stream;
        }
    }
}
