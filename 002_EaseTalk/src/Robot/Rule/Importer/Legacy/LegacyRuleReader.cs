using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ErenLib.Misc;

namespace EaseTalk.Robot.Rule.Importer.Legacy
{
    /// <summary>
    /// Reads the rules exported by the old version: a zip of text files, one rule a line, the
    /// kind ("F" exact questions, "K" keywords) and two StrFormater base64 fields separated by
    /// tabs: the questions (F, a list) or the keyword rows (K, three levels), then the answers.
    /// </summary>
    static class LegacyRuleReader
    {
        /// <summary>The keyword rules; the exact-question rules come back through fullMatchRules.</summary>
        public static List<KeyMatchRule> Read(string zipFile, out List<FullMatchRule> fullMatchRules)
        {
            var keyRules = new List<KeyMatchRule>();
            fullMatchRules = new List<FullMatchRule>();
            var dir = Path.Combine(Path.GetTempPath(), "legacyrules_" + Guid.NewGuid().ToString("N"));
            try
            {
                Zip.UnZipFile(zipFile, dir);
                foreach (var fn in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(x => x))
                {
                    foreach (var line in File.ReadAllLines(fn, Encoding.UTF8))
                    {
                        var fields = line.Split('\t');
                        if (fields.Length < 3) continue;
                        var answers = StrFormater.B64StrToList(fields[2]);
                        if (answers.Count == 0) continue;
                        if (fields[0] == "F")
                        {
                            var questions = StrFormater.B64StrToList(fields[1]);
                            if (questions.Count > 0) fullMatchRules.Add(new FullMatchRule { Questions = questions, Answers = answers });
                        }
                        else if (fields[0] == "K")
                        {
                            var keys = StrFormater.B64StrToList3(fields[1]);
                            if (keys.Count > 0) keyRules.Add(new KeyMatchRule { Keys = keys, Answers = answers });
                        }
                    }
                }
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
            return keyRules;
        }
    }
}
