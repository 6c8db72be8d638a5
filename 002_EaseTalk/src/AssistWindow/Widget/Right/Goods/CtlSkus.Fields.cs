using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
}
