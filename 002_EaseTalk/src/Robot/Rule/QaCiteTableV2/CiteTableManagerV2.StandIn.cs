namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    /// <summary>
    /// Stand-in only while CiteTableManagerV2.cs stays out of the build (it needs the bottom
    /// answer panel): the members the chat record store and the V2 rule windows call. Delete this file when
    /// CiteTableManagerV2.cs comes in.
    /// </summary>
    class CiteTableManagerV2
    {
        /// <summary>No rule cite tables are loaded without it.</summary>
        public static int GetCountInDictSum()
        {
            return 0;
        }

        /// <summary>No rule cite table is loaded to take the rule in.</summary>
        public static void AddOrUpdateRule(EaseTalkClientServerShare.Entity.RobotRuleEntityV2 rule)
        {
        }

        /// <summary>No rule cite table is loaded to drop the rule from.</summary>
        public static void RemoveRule(EaseTalkClientServerShare.Entity.RobotRuleEntityV2 rule)
        {
        }
    }
}
