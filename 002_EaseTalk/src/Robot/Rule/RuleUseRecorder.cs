using System.Collections.Generic;

namespace EaseTalk.Robot.Rule
{
    class RuleUseRecorder
    {
        public static long GetLastUseDateTimeTicks(EaseTalkClientServerShare.Entity.RobotRuleEntity a)
        {
            return 0;
        }
        public static long GetLastUseDateTimeTicks(string a)
        {
            return -1;
        }
        /// <summary>
        /// How often the rule was used; like the last use time above, no use is recorded yet.
        /// </summary>
        public static int GetUseCount(EaseTalkClientServerShare.Entity.RobotRuleEntity a)
        {
            return 0;
        }
        /// <summary>
        /// Returns the id with the greatest ticks; strict &gt; keeps the earliest on ties, and an
        /// empty list gives null.
        /// </summary>
        public static string GetFillest(List<string> a)
        {
            long last = long.MinValue;
            string id = null;
            foreach(var i in a)
            {
                long ticks = GetLastUseDateTimeTicks(i);
                if (ticks > last)
                {
                    last = ticks;
                    id =i;
                }
            }
            return id;
        }
    }
}
