using System;
using System.Windows;

namespace EaseTalk.Robot.Rule
{
    /// <summary>The names the chat history viewer uses for picking a rule.</summary>
    public partial class WndRuleSelector
    {
        /// <summary>Picks a rule; callback gets its id (ShowDialog).</summary>
        public static void SelectSellRule(string seller, Window owner, Action<string> callback) => ShowDialog(seller, owner, callback);

        /// <summary>Picks a rule pattern; callback gets its database account and the pattern (ShowDialogWithDbAccount).</summary>
        public static void SelectSellRule(string seller, Window owner, Action<string, string> callback) => ShowDialogWithDbAccount(seller, owner, callback);
    }
}
