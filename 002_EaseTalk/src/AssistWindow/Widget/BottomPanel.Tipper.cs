using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using ErenLib.Wpf.Extensions;

namespace EaseTalk.AssistWindow.Widget
{
    public partial class BottomPanel
    {
        /// <summary>The panel's tip line, where TheTipper shows its text.</summary>
        internal TextBlock tbkTip = new TextBlock { TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };

        private Tipper _tipper;

        internal Tipper TheTipper => _tipper ?? (_tipper = new Tipper(tbkTip));

        /// <summary>
        /// Shows short texts on the panel's tip line. Callers may be on a worker thread, so the line
        /// is changed on the UI thread. A text with seconds goes away after that many seconds, unless
        /// another text took its place meanwhile; a null or empty text clears the line.
        /// </summary>
        internal class Tipper
        {
            private readonly TextBlock _tbkTip;

            private DispatcherTimer _timer;

            public Tipper(TextBlock tbkTip)
            {
                _tbkTip = tbkTip;
            }

            /// <summary>Shows the text until another one replaces it.</summary>
            public void ShowText(string text)
            {
                ShowTip(text, 0);
            }

            /// <summary>Shows the text for seconds (until replaced when seconds is 0).</summary>
            public void ShowTip(string text, int seconds)
            {
                DispatcherEx.xInvoke(() =>
                {
                    _timer?.Stop();
                    _tbkTip.Text = text ?? "";
                    _tbkTip.Visibility = string.IsNullOrEmpty(text) ? Visibility.Collapsed : Visibility.Visible;
                    if (seconds > 0 && !string.IsNullOrEmpty(text))
                    {
                        _timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
                        _timer.Tick += (s, e) => ShowTip(null, 0);
                        _timer.Start();
                    }
                });
            }

            /// <summary>A light tip that goes away by itself after seconds.</summary>
            public void PopSimpleTip(string text, int seconds)
            {
                ShowTip(text, seconds);
            }

            /// <summary>Shows the progress or done text (for seconds, else until replaced); null clears it.</summary>
            public void OkTip(string text, int seconds = 0)
            {
                ShowTip(text, seconds);
            }
        }
    }
}
