using ErenLib.Db.Sqlite;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        public static partial class Robot
        {
            private const string ConvertV2RuleToV3Key = "Params.Robot.HadConvertV2RuleToV3";

            /// <summary>
            /// Whether the account's V2 rules were converted to V3. Kept as a synced option, so a
            /// conversion done on another machine is seen here after a sync.
            /// </summary>
            public static bool HadConvertV2RuleToV3(string account)
            {
                return SynableOption.GetF(ConvertV2RuleToV3Key, account, false);
            }

            /// <summary>The robot learns answers from the chats (the smart answers' QAs are kept and synced).</summary>
            public static bool IsAutoLearn
            {
                get { return PersistentParams.GetParam("Params.Robot.IsAutoLearn", true); }
                set { PersistentParams.TrySaveParam("Params.Robot.IsAutoLearn", value); }
            }

            /// <summary>The chat records are read and synced for the robot.</summary>
            public static bool IsSynChatRec
            {
                get { return PersistentParams.GetParam("Params.Robot.IsSynChatRec", true); }
                set { PersistentParams.TrySaveParam("Params.Robot.IsSynChatRec", value); }
            }

            public static void SetHadConvertV2RuleToV3(string account)
            {
                SynableOption.SetOption(ConvertV2RuleToV3Key, account, true);
            }
        }
    }
}
