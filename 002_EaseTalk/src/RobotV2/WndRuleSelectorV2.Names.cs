using System;
using System.Windows;

namespace EaseTalk.RobotV2
{
    public partial class WndRuleSelectorV2
    {
        /// <summary>The assist window's name for adding the question to a chosen rule: Show.</summary>
        public static void MyShow(string question, string seller, Window owner, Action onClosed) => Show(question, seller, owner, onClosed);
    }
}
