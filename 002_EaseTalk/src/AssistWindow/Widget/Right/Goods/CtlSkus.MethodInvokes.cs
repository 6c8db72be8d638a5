using System.Windows;
using System.Windows.Controls;
using EaseTalk.AssistWindow.Widget.Right.Goods.Data;
using ErenLib.Extensions;

namespace EaseTalk.AssistWindow.Widget.Right.Goods
{
}
