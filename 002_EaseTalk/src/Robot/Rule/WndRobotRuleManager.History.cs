using EaseTalk.Robot.Rule.Testor;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Rule
{
    public partial class WndRobotRuleManager
    {
        partial void TestOnHistory(RobotRuleEntity rule)
        {
            var data = OneRuleHistoryRecordHelper.GetMatchedContent(rule, out int found);
            WndOneRuleHistoryRecordTestor.MyShow(data, rule, found, Seller, this);
        }
    }
}
