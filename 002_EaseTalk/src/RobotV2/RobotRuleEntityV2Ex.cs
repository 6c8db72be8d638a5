using System.Collections.Generic;
using EaseTalk.Common;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.RobotV2
{
    /// <summary>
    /// The V2 rules of a database account in the local store.
    /// </summary>
    static class RobotRuleEntityV2Ex
    {
        /// <summary>Every rule of the account that is not deleted.</summary>
        public static List<RobotRuleEntityV2> LoadEntity(string dbAccount)
        {
            return DbHelper.GetAllRecord<RobotRuleEntityV2>(dbAccount);
        }
    }
}
