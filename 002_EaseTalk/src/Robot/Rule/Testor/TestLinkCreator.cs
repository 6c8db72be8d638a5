/*
 * Builds a "查看" hyperlink for a rule in the test window. The link carries the rule and the tester
 * in its Tag. Clicking it opens that rule in the rule editor in view mode, owned by the tester.
 */
namespace EaseTalk.Robot.Rule.Testor {
  using EaseTalkClientServerShare.Entity;
  using EaseTalk.Common.Windows;
  using System.Windows.Documents;
  using System.Windows;
  using ErenLib;
  using ErenLib.Wpf.Extensions;

  internal static class TestLinkCreator {
    public static Hyperlink CreateLink(RobotRuleEntity rule, WndRuleTestor ruleTester) {
      var link = HyperLinkEx.Create("查看", null, null);
      // Question is left null, since only the tester and the rule are read on click.
      link.Tag = new RuleEditorTag(ruleTester, null,rule);
      link.Click += Link_Click;
      return link;
    }

    /// <summary>
    /// Reads back the RuleEditorTag that CreateLink stored and takes the seller from the tester
    /// window.
    /// </summary>
    private static void Link_Click(object sender, RoutedEventArgs e) {
      var link = sender as Hyperlink;
      var tag = link.Tag as RuleEditorTag;

      WndRuleEditor.OpenForView(tag.Rule, tag.RuleTestor.Seller, tag.RuleTestor, null);
    }
    class RuleEditorTag {
      public readonly WndRuleTestor RuleTestor;
      public readonly string Question;
      public readonly RobotRuleEntity Rule;

      public RuleEditorTag(WndRuleTestor ruleTestor, string question,RobotRuleEntity rule = null) {
        this.RuleTestor = ruleTestor;
        this.Question = question;
        this.Rule = rule;
      }
    }

    class SendOrSetTextTag {
      public SendOrSetTextTag(string text,FenraTro.ChatDeskNs.ChatDesk desk) {
        this.Text = text;
        this.Desk = desk;
      }
      public string Text;
      public FenraTro.ChatDeskNs.ChatDesk Desk;
    }
  }

}
