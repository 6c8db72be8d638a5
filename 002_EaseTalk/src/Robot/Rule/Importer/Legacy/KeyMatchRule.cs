using System.Collections.Generic;

namespace EaseTalk.Robot.Rule.Importer.Legacy
{
    /// <summary>
    /// A keyword rule of the old version: rows of cells, each cell a keyword and its synonyms.
    /// </summary>
    class KeyMatchRule
    {
        public List<List<List<string>>> Keys;
        public List<string> Answers;
    }
}
