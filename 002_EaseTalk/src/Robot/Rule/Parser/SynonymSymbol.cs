using System.Collections.Generic;
using System.Linq;
using EaseTalkClientServerShare.Entity;

namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// Text standing for one or more synonyms; its semantics are the synonyms' semantics
    /// ("S_" + meaning).
    /// </summary>
    public class SynonymSymbol : Symbol
    {
        public SynonymSymbol(string matchText, int startIndex, Symbol prev, List<SynonymEntity> synonyms) : base(matchText, startIndex, prev)
        {
            Synonyms = synonyms;
        }

        public List<SynonymEntity> Synonyms { get; private set; }

        protected override string[] GetSemantics()
        {
            return Synonyms.Select(x => x.GetSemantic()).Distinct().ToArray();
        }
    }
}
