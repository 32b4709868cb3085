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
