// Stand-in for the maker's ErenLib (not to be had): a plain tree of data nodes, each holding its
// children in order, under a root that carries no data.
using System.Collections.Generic;

namespace ErenLib.Collection
{
    public class SimpleTree<T>
    {
        public SimpleTreeNode<T> Root { get; } = new SimpleTreeNode<T>(default(T));
    }

    public class SimpleTreeNode<T>
    {
        public T Data;

        public List<SimpleTreeNode<T>> Children = new List<SimpleTreeNode<T>>();

        public SimpleTreeNode(T data)
        {
            Data = data;
        }
    }
}
