using EaseTalk.Common;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Synonym
{
    public static partial class SynonymEntityEx
    {
        /// <summary>
        /// Whether SystemSynonymCreater has seeded the built-in synonyms into the account: only
        /// the seeding gives synonyms the types SystemSynonymReader reads off the keys (the editors
        /// keep the user's own types). A deleted one counts too, so what the user removed stays
        /// removed.
        /// </summary>
        public static bool IsSystemSynonymCreated(string dbAccount)
        {
            return DbHelper.Exists<SynonymEntity>(a => a.SynonymType == SynonymEntity.SynonymTypeEnum.NormalMapping
                || a.SynonymType == SynonymEntity.SynonymTypeEnum.ExcludedWord
                || a.SynonymType == SynonymEntity.SynonymTypeEnum.Pronunciation
                || a.SynonymType == SynonymEntity.SynonymTypeEnum.Regex_Separator
                || a.SynonymType == SynonymEntity.SynonymTypeEnum.Regex, dbAccount, false);
        }
    }
}
