using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace EaseTalk.AssistWindow
{
    public partial class WndAssist
    {
        /// <summary>The assist windows open now (none when no application runs).</summary>
        public static List<WndAssist> Assists => Application.Current?.Windows.OfType<WndAssist>().ToList() ?? new List<WndAssist>();
    }
}
