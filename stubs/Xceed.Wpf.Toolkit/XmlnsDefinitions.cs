// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit, not served here): the XAML namespace
// under which the project's pages name its controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
