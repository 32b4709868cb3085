using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Da;

/// <summary>
/// The structure of a run of snapshots as a tree for the network view: simple chains of
/// activities collapsed into one node each, every node hung under one of its successors, and the
/// nodes without a successor under a root that stands for the project's end.
/// </summary>
public static partial class Trees
{
    /// <summary>An activity of a simple chain, and the relationship from the link before it (none for the first link).</summary>
    [Serializable]
    public sealed class ChainLink
    {
        internal readonly int _activity;
        internal readonly FSharpValueOption<int> _relationship;

        public ChainLink(int activity, FSharpValueOption<int> relationship)
        {
            this._activity = activity;
            this._relationship = relationship;
        }

        public int activity => _activity;
        public FSharpValueOption<int> relationship => _relationship;
    }

    /// <summary>What a tree node stands for: one activity, a simple chain of two or more, or the root.</summary>
    [Serializable]
    public abstract class NodeType
    {
        internal readonly int _tag;

        internal NodeType(int tag)
        {
            _tag = tag;
        }

        public int Tag => _tag;

        public static class Tags
        {
            public const int Activity = 0;
            public const int SimpleChain = 1;
            public const int Root = 2;
        }

        [Serializable]
        public sealed class Activity : NodeType
        {
            internal readonly int item;

            internal Activity(int item) : base(Tags.Activity) { this.item = item; }

            public int Item => item;
        }

        [Serializable]
        public sealed class SimpleChain : NodeType
        {
            internal readonly ChainLink[] item;

            internal SimpleChain(ChainLink[] item) : base(Tags.SimpleChain) { this.item = item; }

            public ChainLink[] Item => item;
        }

        [Serializable]
        public sealed class Root : NodeType
        {
            internal Root() : base(Tags.Root) { }
        }
    }

    /// <summary>
    /// A relationship between two nodes: from the last activity of child, the predecessor, to the
    /// first activity of parent, the successor. The root's edges have no relationship (-1). The
    /// edges are numbered from 0 in the order they are made (the network draws edge id).
    /// </summary>
    [Serializable]
    public sealed class TreeEdge
    {
        public TreeEdge(int id, int relationship, TreeNode parent, TreeNode child)
        {
            this.id = id;
            this.relationship = relationship;
            this.parent = parent;
            this.child = child;
        }

        public int id { get; }
        public int relationship { get; }
        public TreeNode parent { get; }
        public TreeNode child { get; }
    }

    /// <summary>
    /// A node of the tree. children are the edges of the predecessors hung under this node,
    /// crossPredecessors the edges of the other predecessors, successors the node's own edges:
    /// the one to its parent first, then those to its other successors.
    /// </summary>
    [Serializable]
    public sealed class TreeNode
    {
        public TreeNode(int key, NodeType nodeType, List<TreeEdge> children, List<TreeEdge> crossPredecessors, List<TreeEdge> successors)
        {
            this.key = key;
            this.nodeType = nodeType;
            this.children = children;
            this.crossPredecessors = crossPredecessors;
            this.successors = successors;
        }

        public int key { get; }
        public NodeType nodeType { get; }
        public List<TreeEdge> children { get; }
        public List<TreeEdge> crossPredecessors { get; }
        public List<TreeEdge> successors { get; }
    }

    /// <summary>
    /// The tree nodes by key: the root is key 0, the other nodes follow in the topological order
    /// of their first activity. Only activities of the structure have a node.
    /// </summary>
    [Serializable]
    public sealed class TreeifiedSchedule
    {
        public TreeifiedSchedule(TypedIndexArray<TreeNode> treeNodeByKeyIndex)
        {
            this.treeNodeByKeyIndex = treeNodeByKeyIndex;
        }

        public TypedIndexArray<TreeNode> treeNodeByKeyIndex { get; }
    }

    /// <summary>
    /// The simple chains of a structure, in the topological order of their first activity. An
    /// activity continues its predecessor's chain when the relationship between them is the
    /// predecessor's only successor relationship in the structure and its own only predecessor
    /// relationship; otherwise it starts a chain. Every activity of topoOrder is in one chain.
    /// </summary>
    public static ChainLink[][] getChains(int[] topoOrder, TypedIndexArray<bool> relInStructure, Types.UnifiedNetwork net)
    {
        var chainIdByActivity = new int[net.numActivities];
        var chains = new List<List<ChainLink>>();
        foreach (var act in topoOrder)
        {
            var pred = onlyRelationship(net.unifiedPredHandles.rawArrayUnsafe[act], net.unifiedPredRels.rawArrayUnsafe, relInStructure);
            if (pred.IsSome && onlyRelationship(net.unifiedSuccHandles.rawArrayUnsafe[pred.Value.predActId], net.unifiedSuccRels, relInStructure).IsSome)
            {
                chainIdByActivity[act] = chainIdByActivity[pred.Value.predActId];
                chains[chainIdByActivity[act]].Add(new ChainLink(act, FSharpValueOption<int>.NewValueSome(pred.Value.id)));
            }
            else
            {
                chainIdByActivity[act] = chains.Count;
                chains.Add(new List<ChainLink> { new ChainLink(act, FSharpValueOption<int>.ValueNone) });
            }
        }
        return chains.Select(chain => chain.ToArray()).ToArray();
    }

    /// <summary>The one relationship of the handle's slice that is in the structure; none when there are none or several.</summary>
    static FSharpValueOption<Types.UnifiedRel> onlyRelationship(Types.RelsHandle handle, Types.UnifiedRel[] rels, TypedIndexArray<bool> relInStructure)
    {
        var found = FSharpValueOption<Types.UnifiedRel>.ValueNone;
        for (var i = handle.offset; i < handle.offset + handle.count; i++)
        {
            if (relInStructure.rawArrayUnsafe[rels[i].id])
            {
                if (found.IsSome)
                {
                    return FSharpValueOption<Types.UnifiedRel>.ValueNone;
                }
                found = FSharpValueOption<Types.UnifiedRel>.NewValueSome(rels[i]);
            }
        }
        return found;
    }

    /// <summary>
    /// Builds the tree of a structure. Each node's parent is its successor node that comes first
    /// in topological order (the nearest one); a node without successors hangs under the root.
    /// Children are ordered as their first activities are in sortedIds (WBS order).
    /// </summary>
    public static TreeifiedSchedule getTreefiedSchedule(int[] sortedIds, int[] topoOrder, TypedIndexArray<bool> actInStructure, TypedIndexArray<bool> relInStructure, Types.UnifiedNetwork net)
    {
        var nodes = new List<TreeNode> { new TreeNode(0, new NodeType.Root(), new List<TreeEdge>(), new List<TreeEdge>(), new List<TreeEdge>()) };
        var nodeByActivity = new TreeNode[net.numActivities];
        var lastActivity = new List<int> { -1 };
        var firstActivity = new List<int> { -1 };
        foreach (var chain in getChains(topoOrder, relInStructure, net))
        {
            if (!actInStructure.rawArrayUnsafe[chain[0].activity])
            {
                continue;
            }
            var nodeType = chain.Length == 1 ? (NodeType)new NodeType.Activity(chain[0].activity) : new NodeType.SimpleChain(chain);
            var node = new TreeNode(nodes.Count, nodeType, new List<TreeEdge>(), new List<TreeEdge>(), new List<TreeEdge>());
            nodes.Add(node);
            firstActivity.Add(chain[0].activity);
            lastActivity.Add(chain[chain.Length - 1].activity);
            foreach (var link in chain)
            {
                nodeByActivity[link.activity] = node;
            }
        }

        var edges = 0;
        for (var key = 1; key < nodes.Count; key++)
        {
            var node = nodes[key];
            var succs = net.unifiedSuccHandles.rawArrayUnsafe[lastActivity[key]];
            var rels = net.unifiedSuccRels.Skip(succs.offset).Take(succs.count).Where(rel => relInStructure.rawArrayUnsafe[rel.id])
                .OrderBy(rel => nodeByActivity[rel.succActId].key).ToArray();
            if (rels.Length == 0)
            {
                var edge = new TreeEdge(edges++, -1, nodes[0], node);
                nodes[0].children.Add(edge);
                node.successors.Add(edge);
            }
            for (var i = 0; i < rels.Length; i++)
            {
                var successor = nodeByActivity[rels[i].succActId];
                var edge = new TreeEdge(edges++, rels[i].id, successor, node);
                (i == 0 ? successor.children : successor.crossPredecessors).Add(edge);
                node.successors.Add(edge);
            }
        }

        var wbsPosition = new int[net.numActivities];
        for (var i = 0; i < sortedIds.Length; i++)
        {
            wbsPosition[sortedIds[i]] = i;
        }
        foreach (var node in nodes)
        {
            node.children.Sort((a, b) => wbsPosition[firstActivity[a.child.key]].CompareTo(wbsPosition[firstActivity[b.child.key]]));
        }
        return new TreeifiedSchedule(new TypedIndexArray<TreeNode>(nodes.ToArray()));
    }
}
