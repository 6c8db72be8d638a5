using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EaseTalk.FenraTro.ChatDeskNs;
using ErenLib;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
    /// <summary>
    /// 商品图片：the goods picture of a goods row, loaded from its url in the background; a
    /// double-click opens the goods link (pid) for the desk's seller.
    /// </summary>
    public class CtlImage : UserControl
    {
        private readonly Image _img = new Image { Stretch = Stretch.Uniform };
        private string _pid;
        private ChatDesk _desk;

        public CtlImage()
        {
            Content = _img;
            Cursor = Cursors.Hand;
            MouseLeftButtonDown += CtlImage_MouseLeftButtonDown;
        }

        public void Init(string url, string pid, ChatDesk desk)
        {
            _pid = pid;
            _desk = desk;
            ToolTip = pid;
            _img.Source = null;
            if (string.IsNullOrEmpty(url)) return;
            try
            {
                var bmp = new BitmapImage();
                bmp.BeginInit();
                bmp.UriSource = new Uri(url);
                bmp.DecodePixelWidth = 120;
                bmp.EndInit();
                _img.Source = bmp;
            }
            catch (Exception ex)
            {
                Log.Exception(ex, "CtlImage", url);
            }
        }

        private void CtlImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2 && !string.IsNullOrEmpty(_pid))
            {
                _desk?.OpenUrl(_pid);
            }
        }
    }
}
