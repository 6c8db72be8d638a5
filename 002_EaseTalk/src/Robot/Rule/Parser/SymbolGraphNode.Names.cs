using System.Collections.Generic;

namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// The other name the pattern parser uses for hanging nodes under a leaf.
    /// </summary>
    public partial class SymbolGraphNode
    {
        public void AddChildNode(List<SymbolGraphNode> nodes) => SetChildren(nodes);
    }
}
