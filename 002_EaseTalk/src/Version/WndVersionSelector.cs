using System.Linq;
using System.Windows;
using System.Windows.Controls;
using EaseTalkClientServerShare;

namespace EaseTalk.Version
{
    /// <summary>
    /// Lists the client versions installed on this machine with their install times, the running
    /// one marked. One window at a time.
    /// </summary>
    public class WndVersionSelector : Window
    {
        private static WndVersionSelector _inst;

        private WndVersionSelector()
        {
            Title = "版本";
            Width = 360;
            Height = 300;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var list = new ListBox();
            foreach (var kv in InstalledVersionManager.GetInstalledTimes().OrderByDescending(kv => kv.Key))
            {
                var mark = kv.Key == InstalledVersionManager.CurrentVersion ? "（当前）" : "";
                list.Items.Add(ShareUtil.ConvertVersionToString(kv.Key) + mark + "  安装于 " + kv.Value.ToString("yyyy-MM-dd HH:mm"));
            }
            Content = list;
            Closed += (s, e) => _inst = null;
        }

        public static void MyShow()
        {
            if (_inst == null)
            {
                _inst = new WndVersionSelector();
                _inst.Show();
            }
            _inst.Activate();
        }
    }
}
