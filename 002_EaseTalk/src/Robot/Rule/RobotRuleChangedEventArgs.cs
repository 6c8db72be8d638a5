/*
 * Retypes a general database record change notification as one carrying a robot rule entity.
 */
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Rule
{
    public class RobotRuleChangedEventArgs : Common.DbRecordChangedEventArgs<RobotRuleEntity>
    {
        public RobotRuleChangedEventArgs(Common.DbRecordChangedEventArgs a) : base(a)
        {
        }
    }
}
