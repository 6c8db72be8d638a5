/*
 * Holds a tree of parser symbols and renders it as lines of text. SetChildren links nodes and sets
 * each child's Parent, while a multi-parent node can hang under several parents and lists them in
 * Parents. ConvertToString walks the tree depth-first, takes each node's one-line label and lays
 * the children's lines out around it, with the parent's label beside the middle line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using ErenLib;
using ErenLib.Extensions;

namespace EaseTalk.Robot.Rule.Parser
{
    /// <summary>
    /// Node that more than one parent can hold; Parents[0] counts as its owner, and any other
    /// parent prints only a one-line reference to it instead of expanding it again.
    /// </summary>
    class SymbolGraphMultiParentNode : SymbolGraphNode
    {
        public List<SymbolGraphNode> Parents;

        public SymbolGraphMultiParentNode()
        {
            this.Parents = new List<SymbolGraphNode>();
        }

        /// <summary>
        /// Gives "Root" with no parents, a reference to the first parent's NextIndex when there is
        /// no symbol, and otherwise the symbol's match text and type name.
        /// </summary>
        protected override string CreateSymbolAndSemanticsText()
        {
            string str = null;
            if (!this.Parents.xIsNullOrEmpty())
            {
                if (this.Symbol == null)
                {
                    str = String.Format("ParentRef => {0}", Parents[0].Symbol.NextIndex);
                }
                else
                {
                    str = "Name: " + this.Symbol.MatchText + " Type: " + this.Symbol.GetType().Name;
                }
            }
            else
            {
                str = "Root";
            }
            return str;
        }
    }
    public partial class SymbolGraphNode
    {
        public SymbolGraphNode Parent;
        public List<SymbolGraphNode> Children;
        public Symbol Symbol;

        /// <summary>
        /// Starts with an empty child list and no Parent, so the node labels itself "Root" until it
        /// is attached.
        /// </summary>
        public static SymbolGraphNode Create(Symbol s)
        {
            return new SymbolGraphNode() { Symbol = s, Children = new List<SymbolGraphNode>() };
        }

        /// <summary>
        /// Keeps the caller's list itself, not a copy, and points each child's Parent here; a child
        /// placed under several nodes keeps the last one as Parent.
        /// </summary>
        public void SetChildren(List<SymbolGraphNode> a)
        {
            this.Children = a;
            foreach (var item in a)
            {
                item.Parent = this;
            }
        }

        public void SetChildren(SymbolGraphNode a)
        {
            this.Children = new List<SymbolGraphNode>() { a };
            a.Parent = this;
        }

        /// <summary>
        /// Returns one string per output line: a referenced shared child folds into a single line,
        /// a leaf gives just its label, and otherwise the children's lines are arranged around this
        /// label.
        /// </summary>
        public List<string> ConvertToString()
        {
            List<string> ret = new List<string>();

            string descSelf = CreateSymbolAndSemanticsText();

            if (IsSingleRefParentNode())
            {
                ret.Add(descSelf + Children[0].CreateSymbolAndSemanticsText());
            }
            else
            {
                var childDescs = ExpandChildrenDesc();

                if (childDescs.xIsNullOrEmpty())
                {
                    ret.Add(descSelf);
                }
                else
                {
                    ret = ConcatSymbolAndChildrenDesc(descSelf, childDescs);
                }
            }

            return ret;
        }
        /// <summary>
        /// True only when the sole child is a multi-parent node first owned by some other node, so
        /// this node merely refers to it.
        /// </summary>
        bool IsSingleRefParentNode()
        {
            bool ret = false;

            if (this.Children.Count == 1)
            {
                var child = Children[0] as SymbolGraphMultiParentNode;

                if (child != null)
                {
                    if (child.Parents[0] != this)
                    {
                        ret = true;
                    }
                }
            }
            return ret;
        }
        List<string> ConcatSymbolAndChildrenDesc(string s, List<string> childDescs)
        {
            if (childDescs.Count == 1)
            {
                childDescs[0] = s + ": " + childDescs[0];
            }
            else
            {
                int totalCount = this.Children.Count > 1 ? (childDescs.Count + 1) : childDescs.Count;

                int symbolIdx = (int)(Math.Ceiling(totalCount / 2d) - 1);
                Util.Assert(symbolIdx >= 0 && symbolIdx < totalCount);

                string indent = CreateDistanceIndentation(s.Length * 2 + 1);

                string s1 = s + ": ";

                if (this.Children.Count > 1)
                {
                    childDescs.Insert(symbolIdx, s1);

                    for (int i = 0; i < totalCount; i++)
                    {
                        if (i != symbolIdx)
                        {
                            childDescs[i] = indent + childDescs[i];
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < totalCount; i++)
                    {
                        if (i != symbolIdx)
                        {
                            childDescs[i] = indent + childDescs[i];
                        }
                        else
                        {
                            childDescs[i] = s1 + childDescs[i];
                        }
                    }
                }


            }

            return childDescs;
        }

        string CreateDistanceIndentation(int a)
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < a; i++)
            {
                sb.Append(' ');
            }

            return sb.ToString();
        }
        List<string> ExpandChildrenDesc()
        {
            List<string> ret = new List<string>();
            if (!this.Children.xIsNullOrEmpty())
            {
                foreach (var item in Children)
                {
                    ret.AddRange(item.ConvertToString());
                }
            }
            return ret;
        }
        /// <summary>
        /// An attached node prints its match text, followed by the cut type name and a comma unless
        /// it is a PlainTextSymbol; a node with no Parent prints "Root".
        /// </summary>
        protected virtual string CreateSymbolAndSemanticsText()
        {
            string str = null;
            if (this.Parent != null)
            {
                if (this.Symbol != null)
                {
                    str = " Name: " + this.Symbol.MatchText + ((this.Symbol is PlainTextSymbol) ? "" : (" Type: " + this.Symbol.GetType().Name.xTrimIfEndWith(" Type") + ", "));
                }
                else
                {
                    str = "This place may not be define correctly.";
                }
            }
            else
            {
                str = "Root";
            }
            return str;
        }
    }
}
