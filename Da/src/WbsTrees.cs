using System;
using System.Linq;
using UtilFs.Collections;

namespace Da;

/// <summary>The unified WBS as a tree.</summary>
public static partial class WbsTrees
{
    /// <summary>
    /// The deepest node that is a or b or an ancestor of both. The nodes must belong to one tree,
    /// as the unified WBS does (one root).
    /// </summary>
    public static Types.UnifiedWbsNode getDeepestCommonAncestor(Types.UnifiedWbsNode a, Types.UnifiedWbsNode b)
    {
        while (a.depth > b.depth)
        {
            a = a.parent.Value;
        }
        while (b.depth > a.depth)
        {
            b = b.parent.Value;
        }
        while (a.id != b.id)
        {
            a = a.parent.Value;
            b = b.parent.Value;
        }
        return a;
    }
}

public static partial class WbsTrees
{
    /// <summary>
    /// What the network legend shows of a WBS node: its colour, name and expansion, and _colorNodeId, the
    /// node whose colour its activities take in the WBS colour mode (the highest collapsed node
    /// on its path from the root, else itself).
    /// </summary>
    [Serializable]
    public sealed class WbsNodeVM
    {
        internal int _colorNodeId;
        internal bool isExpanded;

        public WbsNodeVM(int colorNodeId, bool isExpanded, Da.Shared.Color color, string name)
        {
            _colorNodeId = colorNodeId;
            this.isExpanded = isExpanded;
            this.color = color;
            this.name = name;
        }

        public int colorNodeId => _colorNodeId;
        public bool IsExpanded => isExpanded;
        public Da.Shared.Color color { get; }
        public string name { get; }
    }

    /// <summary>A node of the WBS tree in the network legend.</summary>
    [Serializable]
    public sealed class WbsNodeView
    {
        internal readonly string _code;
        internal readonly Types.UnifiedWbsNode _node;
        internal WbsNodeView[] _children;
        internal readonly WbsNodeVM _vm;

        public WbsNodeView(string code, Types.UnifiedWbsNode node, WbsNodeView[] children, WbsNodeVM vm)
        {
            _code = code;
            _node = node;
            _children = children;
            _vm = vm;
        }

        public string code => _code;
        public Types.UnifiedWbsNode node => _node;
        public WbsNodeView[] children => _children;
        public WbsNodeVM vm => _vm;
    }

    /// <summary>
    /// A view of each node of the unified WBS, by id: colours from the palette in tree order, the
    /// roots expanded and every other node collapsed, so activities take the colour of their
    /// node under the root.
    /// </summary>
    public static TypedIndexArray<WbsNodeView> createWbsNodeViews(Types.UnifiedWbs wbs)
    {
        var nodes = wbs.nodes.rawArrayUnsafe;
        var views = new WbsNodeView[nodes.Length];
        var order = 0;
        void create(Types.UnifiedWbsNode node)
        {
            var color = Helpers.Colors.palette[order++ % Helpers.Colors.palette.Length];
            views[node.id] = new WbsNodeView(node.shortCode, node, null, new WbsNodeVM(node.id, node.parent.IsNone, color, wbs.names.rawArrayUnsafe[node.name]));
            foreach (var child in node.children)
            {
                create(child);
            }
            views[node.id]._children = node.children.Select(c => views[c.id]).ToArray();
        }
        foreach (var root in nodes.Where(n => n.parent.IsNone))
        {
            create(root);
        }
        var result = new TypedIndexArray<WbsNodeView>(views);
        foreach (var root in views.Where(v => v.node.parent.IsNone))
        {
            setColorNodes(root, root.node.id);
        }
        return result;
    }

    /// <summary>Points the node at colorNodeId, and those under it at the same while it or one above is closed, else each at itself.</summary>
    static void setColorNodes(WbsNodeView view, int colorNodeId)
    {
        view.vm._colorNodeId = colorNodeId;
        var under = colorNodeId != view.node.id || !view.vm.isExpanded ? colorNodeId : -1;
        foreach (var child in view.children)
        {
            setColorNodes(child, under < 0 ? child.node.id : under);
        }
    }

    /// <summary>
    /// Opens or closes the node: the nodes under it take its colour while it is closed, their
    /// own (or their closed ancestor's) while it is open. The views change in place.
    /// </summary>
    public static TypedIndexArray<WbsNodeView> setIsExpanded(int id, bool isExpanded, TypedIndexArray<WbsNodeView> views)
    {
        var view = views.rawArrayUnsafe[id];
        view.vm.isExpanded = isExpanded;
        setColorNodes(view, view.vm.colorNodeId);
        return views;
    }
}
