/*
 * Dialog for trying one robot rule against a typed question: OpenDialog stores the rule and shows
 * its intention, and the test button normalizes the input and shows the rule's match result.
 */
using EaseTalk.Common.Windows;
using EaseTalkClientServerShare.Entity;
using ErenLib;
using System.Windows;

namespace EaseTalk.RobotV2.RuleEditor
{
	public partial class WndRuleTestorForEditor : EtWindow
	{
		/// <summary>
		/// Rule under test, assigned by OpenDialog and read by btnTest.
		/// </summary>
		private RobotRuleEntityV2 _ent;

		public WndRuleTestorForEditor()
		{
			InitializeComponent();
		}

		public static void OpenDialog(RobotRuleEntityV2 ent, string info, Window owner)
		{
			var wnd = new WndRuleTestorForEditor();
			wnd.tbkRule.Text = $"意图：{ent.Intention}";
			wnd._ent = ent;
			wnd.InitByDlgResult(info, owner, null, false);
		}

		private void btnTest(object sender, RoutedEventArgs e)
		{
			string input = tboxQuestion.Text.Trim();
			if (string.IsNullOrEmpty(input))
			{
				TipWarn();
				tboxQuestion.Focus();
				return;
			}
			// Blank input has already returned above, so only non-empty, trimmed text is
			// normalized and passed to MatchString.
			input = RobotRuleEntityV2.NormalizeQuestionString(input);
			tboxResult.Text = _ent.MatchString(input);
		}
	}
}
