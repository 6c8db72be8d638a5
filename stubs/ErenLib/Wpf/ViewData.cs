// Stand-in for the maker's ErenLib (not to be had): the data behind an editor window. Properties
// are bound to text boxes; each has validation rules that give a message when the input is wrong
// (shown by WPF through IDataErrorInfo); Submitable tells whether every rule passes.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ErenLib.Wpf
{
    public class ViewData : IDataErrorInfo, INotifyPropertyChanged
    {
        /// <summary>The property name of rules that concern the whole data.</summary>
        private const string AllProperties = "";

        private readonly List<KeyValuePair<string, Func<string>>> _rules = new List<KeyValuePair<string, Func<string>>>();

        public event PropertyChangedEventHandler PropertyChanged;

        public ViewData()
        {
        }

        /// <summary>The data is the DataContext of the view.</summary>
        public ViewData(FrameworkElement view)
        {
            view.DataContext = this;
        }

        /// <summary>Binds the text of the box to the property both ways, checked by the rule.</summary>
        protected void SetBinding(string propertyName, TextBox box, Func<string> rule)
        {
            box.SetBinding(TextBox.TextProperty, new Binding(propertyName)
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                ValidatesOnDataErrors = true
            });
            _rules.Add(new KeyValuePair<string, Func<string>>(propertyName, rule));
        }

        /// <summary>Adds a rule for the property that the selector names (Prop_Text, or Prop_All for the whole data).</summary>
        protected void AddValidationRule(Func<ViewData, string> property, Func<string> rule)
        {
            _rules.Add(new KeyValuePair<string, Func<string>>(property(this), rule));
        }

        /// <summary>Names a property bound to a text.</summary>
        public string Prop_Text(string propertyName) => propertyName;

        /// <summary>Names the whole data.</summary>
        protected string Prop_All(ViewData data) => AllProperties;

        /// <summary>The message of the first rule of the property that fails; null when all pass.</summary>
        private string Check(string propertyName)
        {
            return _rules.Where(r => r.Key == propertyName).Select(r => r.Value()).FirstOrDefault(m => m != null);
        }

        public string this[string columnName] => Check(columnName);

        public string Error => Check(AllProperties);

        /// <summary>True when every rule passes; otherwise shows the messages and gives false.</summary>
        public bool Submitable()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
            var message = _rules.Select(r => r.Value()).FirstOrDefault(m => m != null);
            if (message != null) MessageBox.Show(message);
            return message == null;
        }
    }
}
