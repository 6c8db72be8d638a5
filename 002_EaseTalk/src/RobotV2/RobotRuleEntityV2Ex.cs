using System.Collections.Generic;
using EaseTalk.Common;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.RobotV2
{
    /// <summary>
    /// The V2 rules in the local store.
    /// </summary>
    static partial class RobotRuleEntityV2Ex
    {
        /// <summary>Every rule of the account that is not deleted.</summary>
        public static List<RobotRuleEntityV2> LoadEntity(string dbAccount)
        {
            return DbHelper.GetAllRecord<RobotRuleEntityV2>(dbAccount);
        }

        /// <summary>The rule of the id (the key a rule selector gives), from whichever account holds it; null when none.</summary>
        public static RobotRuleEntityV2 LoadForQAFromKey(string key)
        {
            return DbHelper.FindFirstById<RobotRuleEntityV2>(key);
        }

        /// <summary>The account's rule of the id; null when none.</summary>
        public static RobotRuleEntityV2 GetRobotRuleById(string id, string dbAccount)
        {
            return DbHelper.FindFirstById<RobotRuleEntityV2>(id, dbAccount);
        }

        /// <summary>Saves the rule (its JSON columns with the rest).</summary>
        public static void TryUpdateToDbJson(RobotRuleEntityV2 entity)
        {
            DbHelper.Save(entity);
        }
    }
}
