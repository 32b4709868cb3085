using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using Da.Shared;

namespace Da;

public static partial class ScheduleStructure
{
    /// <summary>
    /// A structure's tree as the network draws it: a vertex per tree node (by key) and an edge
    /// per tree edge (by id), with where each activity and relationship of the structure is drawn.
    /// </summary>
    [Serializable]
    public sealed class VisualStructure
    {
        internal readonly Trees.TreeifiedSchedule _tree;
        internal readonly NetworkRenderInputs _networkRenderInputs;
        internal readonly Dictionary<int, Trees.ActivityGeometry> _activityGeometry;
        internal readonly Dictionary<int, Trees.RelationshipGeometry> _relationshipGeometry;

        public VisualStructure(Trees.TreeifiedSchedule tree, NetworkRenderInputs networkRenderInputs, Dictionary<int, Trees.ActivityGeometry> activityGeometry,
            Dictionary<int, Trees.RelationshipGeometry> relationshipGeometry)
        {
            _tree = tree;
            _networkRenderInputs = networkRenderInputs;
            _activityGeometry = activityGeometry;
            _relationshipGeometry = relationshipGeometry;
        }

        public Trees.TreeifiedSchedule tree => _tree;
        public NetworkRenderInputs networkRenderInputs => _networkRenderInputs;
        public Dictionary<int, Trees.ActivityGeometry> activityGeometry => _activityGeometry;
        public Dictionary<int, Trees.RelationshipGeometry> relationshipGeometry => _relationshipGeometry;
    }

    // Horizontal and vertical distance between vertex centres.
    const double columnWidth = 180.0;
    const double rowHeight = 70.0;

    static readonly ConditionalWeakTable<Structure, VisualStructure> visualStructures = new();

    /// <summary>
    /// The visual structure of a structure, made once and kept while the structure lives; none
    /// where the structure has no tree (a large network).
    /// </summary>
    public static FSharpValueOption<VisualStructure> getVisualStructure(Structure structure) =>
        structure.tree.IsNone
            ? FSharpValueOption<VisualStructure>.ValueNone
            : FSharpValueOption<VisualStructure>.NewValueSome(visualStructures.GetValue(structure, s => createVisualStructure(s.tree.Value)));

    /// <summary>
    /// Lays a tree out from left to right: the root (the project's finish) in the last column,
    /// each node one column left of its parent, the leaves one row each in tree order and every
    /// other node level with the middle of its children. An edge to the parent is straight; an
    /// edge to another successor bends through a point half a row below its higher end. Vertices
    /// start gray and unlabelled.
    /// </summary>
    public static VisualStructure createVisualStructure(Trees.TreeifiedSchedule tree)
    {
        var nodes = tree.treeNodeByKeyIndex.rawArrayUnsafe;
        var depth = new int[nodes.Length];
        var y = new double[nodes.Length];
        var row = 0;
        void place(Trees.TreeNode node, int d)
        {
            depth[node.key] = d;
            foreach (var edge in node.children)
            {
                place(edge.child, d + 1);
            }
            y[node.key] = node.children.Count == 0 ? row++ * rowHeight : (y[node.children[0].child.key] + y[node.children[^1].child.key]) / 2;
        }
        place(nodes[0], 0);
        var maxDepth = depth.Max();
        double x(int key) => (maxDepth - depth[key]) * columnWidth;

        var vertices = nodes.Select(n => new VertexData(0, "", n.nodeType.Tag switch
        {
            Trees.NodeType.Tags.Activity => VertexStyle.Activity,
            Trees.NodeType.Tags.SimpleChain => VertexStyle.Chain,
            _ => VertexStyle.Summary,
        }, x(n.key), y[n.key])).ToArray();

        var activityGeometry = new Dictionary<int, Trees.ActivityGeometry>();
        var relationshipGeometry = new Dictionary<int, Trees.RelationshipGeometry>();
        var edges = new List<EdgeStaticData>();
        void addEdge(Trees.TreeEdge edge, bool isTreeEdge)
        {
            var (c, p) = (edge.child.key, edge.parent.key);
            while (edges.Count <= edge.id)
            {
                edges.Add(null);
            }
            edges[edge.id] = new EdgeStaticData(c, p, x(c), y[c], x(p), y[p], !isTreeEdge, (x(c) + x(p)) / 2, Math.Max(y[c], y[p]) + rowHeight / 2);
            if (edge.relationship >= 0)
            {
                relationshipGeometry[edge.relationship] = isTreeEdge ? new Trees.RelationshipGeometry.TreeEdge(edge.id) : new Trees.RelationshipGeometry.NonTreeEdge(edge.id);
            }
        }
        foreach (var node in nodes)
        {
            foreach (var edge in node.children)
            {
                addEdge(edge, true);
            }
            foreach (var edge in node.crossPredecessors)
            {
                addEdge(edge, false);
            }
            switch (node.nodeType)
            {
                case Trees.NodeType.Activity activity:
                    activityGeometry[activity.Item] = new Trees.ActivityGeometry(node.key);
                    break;
                case Trees.NodeType.SimpleChain chain:
                    foreach (var link in chain.Item)
                    {
                        activityGeometry[link.activity] = new Trees.ActivityGeometry(node.key);
                        if (link.relationship.IsSome)
                        {
                            relationshipGeometry[link.relationship.Value] = new Trees.RelationshipGeometry.Collapsed(node.key);
                        }
                    }
                    break;
            }
        }

        var rendering = new NetworkRenderInputs(Guid.NewGuid(), vertices, edges.ToArray());
        rendering.RegisterColor(Helpers.Colors.gray);
        return new VisualStructure(tree, rendering, activityGeometry, relationshipGeometry);
    }
}
