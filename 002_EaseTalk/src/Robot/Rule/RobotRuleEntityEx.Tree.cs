using EaseTalk.Common;
using EaseTalk.Common.TreeviewHelper;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Rule
{
    /// <summary>
    /// Saving a rule edited outside the rule tree, with its place in the tree.
    /// </summary>
    internal static partial class RobotRuleEntityEx
    {
        private static TreeDbAccessor RuleTree(string dbAccount) => new TreeDbAccessor(typeof(RobotRuleCatalogEntity), typeof(RobotRuleEntity), dbAccount);

        /// <summary>
        /// Saves the rule. Given a catalog, the rule goes at the end of that catalog (a new rule
        /// joins the tree there).
        /// </summary>
        public static void UpdatePostToKingdeeOnly(this RobotRuleEntity rule, string catalogId = null)
        {
            if (catalogId == null) DbHelper.SaveOneRecord(rule);
            else RuleTree(rule.DbAccount).HandleNodeAppendAddRm(rule, catalogId);
        }

        /// <summary>
        /// Takes the rule out of the catalog it stood in (its neighbours there are linked to each
        /// other), keeping the catalog it is to go to; UpdatePostToKingdeeOnly puts it there.
        /// </summary>
        public static void MoveUnder(this RobotRuleEntity rule, string oldCatalogId)
        {
            var newCatalogId = rule.ParentId;
            RuleTree(rule.DbAccount).UpDate(rule, oldCatalogId);
            rule.ParentId = newCatalogId;
        }
    }
}
