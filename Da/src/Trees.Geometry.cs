using System;

namespace Da;

public static partial class Trees
{
    /// <summary>Where the network draws an activity: the vertex (node key) of its node.</summary>
    [Serializable]
    public sealed class ActivityGeometry
    {
        internal readonly int _geometry;

        public ActivityGeometry(int geometry) => _geometry = geometry;

        public int geometry => _geometry;
    }

    /// <summary>
    /// Where the network draws a relationship: as the edge of a node to its parent (tag 0), as an
    /// edge to another successor (1), or inside the node of a chain (2).
    /// </summary>
    [Serializable]
    public abstract class RelationshipGeometry
    {
        RelationshipGeometry(int tag) => Tag = tag;

        public int Tag { get; }

        [Serializable]
        public sealed class TreeEdge : RelationshipGeometry
        {
            internal readonly int _treeEdgeId;

            public TreeEdge(int treeEdgeId) : base(0) => _treeEdgeId = treeEdgeId;

            public int treeEdgeId => _treeEdgeId;
        }

        [Serializable]
        public sealed class NonTreeEdge : RelationshipGeometry
        {
            internal readonly int _nonTreeEdgeId;

            public NonTreeEdge(int nonTreeEdgeId) : base(1) => _nonTreeEdgeId = nonTreeEdgeId;

            public int nonTreeEdgeId => _nonTreeEdgeId;
        }

        [Serializable]
        public sealed class Collapsed : RelationshipGeometry
        {
            internal readonly int _nodeId;

            public Collapsed(int nodeId) : base(2) => _nodeId = nodeId;

            public int nodeId => _nodeId;
        }
    }
}
