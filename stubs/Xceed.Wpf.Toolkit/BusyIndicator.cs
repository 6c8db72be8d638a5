// Stand-in for the Extended WPF Toolkit (not served here): a frame around content that, while
// IsBusy, disables the content and shows BusyContent ("请稍候...") over it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            "IsBusy", typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false, (d, e) => ((BusyIndicator)d).ShowBusy()));

        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register(
            "BusyContent", typeof(object), typeof(BusyIndicator), new PropertyMetadata("请稍候..."));

        readonly Grid _grid = new Grid();
        readonly ContentPresenter _presenter = new ContentPresenter();
        readonly Border _busy = new Border { Background = new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF)), Visibility = Visibility.Collapsed };

        public BusyIndicator()
        {
            _presenter.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding("Content") { Source = this });
            var label = new ContentPresenter { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            label.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding("BusyContent") { Source = this });
            _busy.Child = label;
            _grid.Children.Add(_presenter);
            _grid.Children.Add(_busy);
            Template = null;
            AddVisualChild(_grid);
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _grid;

        protected override Size MeasureOverride(Size constraint)
        {
            _grid.Measure(constraint);
            return _grid.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _grid.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        void ShowBusy()
        {
            _presenter.IsEnabled = !IsBusy;
            _busy.Visibility = IsBusy ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
