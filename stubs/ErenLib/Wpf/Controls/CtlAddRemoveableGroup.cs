// Stand-in for the maker's ErenLib (not to be had): a titled list of text lines (CtlAddRemoveable)
// that the user adds to and removes from; there is always at least one line. The edit-mode and
// validate events of the lines bubble up to it.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ErenLib.Wpf.Controls
{
    public class CtlAddRemoveableGroup : UserControl
    {
        private readonly TextBlock _title = new TextBlock { Visibility = Visibility.Collapsed };
        private readonly StackPanel _lines = new StackPanel();

        public CtlAddRemoveableGroup()
        {
            var panel = new StackPanel();
            panel.Children.Add(_title);
            panel.Children.Add(_lines);
            Content = panel;
            Init(null);
        }

        public event RoutedEventHandler EvIntoEditMode
        {
            add { AddHandler(CtlAddRemoveable.IntoEditModeEvent, value); }
            remove { RemoveHandler(CtlAddRemoveable.IntoEditModeEvent, value); }
        }

        public event RoutedEventHandler EvExitEditMode
        {
            add { AddHandler(CtlAddRemoveable.ExitEditModeEvent, value); }
            remove { RemoveHandler(CtlAddRemoveable.ExitEditModeEvent, value); }
        }

        public event CtlAddRemoveable.RoutedValidateEventHandler EvValidate
        {
            add { AddHandler(CtlAddRemoveable.ValidateEvent, value); }
            remove { RemoveHandler(CtlAddRemoveable.ValidateEvent, value); }
        }

        public string Title
        {
            get { return _title.Text; }
            set { _title.Text = value; _title.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible; }
        }

        /// <summary>The background of the line editors.</summary>
        public Brush EditorBackground { get; set; }

        private IEnumerable<CtlAddRemoveable> Lines => _lines.Children.OfType<CtlAddRemoveable>();

        /// <summary>Shows the texts, one line each (one empty line for none).</summary>
        public void Init(List<string> texts)
        {
            _lines.Children.Clear();
            foreach (var text in texts ?? new List<string>()) InsertAfter(null, text);
            if (_lines.Children.Count == 0) InsertAfter(null, "");
        }

        /// <summary>The texts of the lines that are not blank, trimmed.</summary>
        public List<string> Texts => Lines.Select(l => l.Text.Trim()).Where(t => t.Length > 0).ToList();

        public bool HasContent => Texts.Count > 0;

        /// <summary>Validates every line; true when one is wrong.</summary>
        public bool HasError()
        {
            var hasError = false;
            foreach (var line in Lines.ToList()) hasError |= line.Validate();
            return hasError;
        }

        /// <summary>Puts the caret into the first line.</summary>
        public void FocusEx()
        {
            Lines.FirstOrDefault()?.rtb.Focus();
        }

        internal void InsertAfter(CtlAddRemoveable after, string text)
        {
            var line = new CtlAddRemoveable(this, text);
            if (EditorBackground != null) line.rtb.Background = EditorBackground;
            _lines.Children.Insert(after == null ? _lines.Children.Count : _lines.Children.IndexOf(after) + 1, line);
        }

        internal void Remove(CtlAddRemoveable line)
        {
            _lines.Children.Remove(line);
            if (_lines.Children.Count == 0) InsertAfter(null, "");
        }
    }
}
