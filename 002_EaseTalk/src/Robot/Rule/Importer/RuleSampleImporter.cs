using System;
using System.Collections.Generic;
using System.IO;
using EaseTalk.Common;
using EaseTalk.Common.Db;
using EaseTalk.Robot.Rule.Importer.Legacy;
using EaseTalk.Robot.Rule.QaCiteTableV2;
using EaseTalk.Common.TreeviewHelper;
using EaseTalkClientServerShare.Entity;
using EaseTalkClientServerShare.Entity.Rule;
using ErenLib.Extensions;

namespace EaseTalk.Robot.Rule.Importer
{
    /// <summary>
    /// Imports the standard question/answer rules shipped beside the program (RuleSamples.zip, in
    /// the old version's export form) as V2 rules under a new catalog of the account.
    /// </summary>
    static class RuleSampleImporter
    {
        public const string SampleFileName = "RuleSamples.zip";

        /// <summary>The number of rules imported (0 when the sample file is not there).</summary>
        public static int Import(string seller, string dbAccount)
        {
            var fn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SampleFileName);
            if (!File.Exists(fn)) return 0;
            var keyRules = LegacyRuleReader.Read(fn, out List<FullMatchRule> fullRules);
            var rules = FullMatchRuleImporterV2.Import(fullRules, dbAccount);
            rules.AddRange(KeyMatchRuleImporterV2.Import(keyRules, dbAccount));
            if (rules.Count == 0) return 0;

            var tdba = new TreeDbAccessor(typeof(RobotRuleCatalogEntityV2), typeof(RobotRuleEntityV2), dbAccount);
            var cat = EntityHelper.Create<RobotRuleCatalogEntityV2>(dbAccount);
            cat.Name = "标准问答";
            tdba.AddCatalog(cat, tdba.Root.EntityId);
            for (int i = 0; i < rules.Count; i++)
            {
                rules[i].ParentId = cat.EntityId;
                rules[i].PrevId = i > 0 ? rules[i - 1].EntityId : null;
                rules[i].NextId = i < rules.Count - 1 ? rules[i + 1].EntityId : null;
                CiteTableManagerV2.AddOrUpdateRule(rules[i]);
            }
            DbHelper.Save(rules.ToArray());
            DbSyner.SyncAsync();
            return rules.Count;
        }
    }
}
