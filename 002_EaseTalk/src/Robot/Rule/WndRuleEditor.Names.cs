using System;
using System.Windows;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Rule
{
    public partial class WndRuleEditor
    {
        /// <summary>The assist window's name for editing a rule: OpenForView.</summary>
        public static void MyShow(RobotRuleEntity rule, string seller, Window ownerWnd, Action onClosed) => OpenForView(rule, seller, ownerWnd, onClosed);
    }
}
