namespace Controls;

/// <summary>
/// An item handed to SuperListBoxController.AddRange. The id must be unique in the list, and a
/// parent id names an item added before or in the same call. The template id picks the row
/// template (resource key SuperListBoxItemTemplate{templateId}). The controller showing the item
/// collapses and expands the item itself, so its owner reads the state back (IsCollapsed).
/// </summary>
public sealed class SuperListBoxItem
{
    internal readonly int id;
    internal readonly object? dataContext;
    internal readonly int? parentId;
    internal readonly int templateId;
    internal SuperListBoxItemFlags flags;

    public SuperListBoxItem(int id, object? dataContext = null, int? parentId = null, int templateId = 0,
        bool isSelectable = true, bool isHighlightable = false, bool isHighlighted = false, bool isCollapsed = false, bool isFilteredOut = false)
    {
        this.id = id;
        this.dataContext = dataContext;
        this.parentId = parentId;
        this.templateId = templateId;
        flags = (isSelectable ? SuperListBoxItemFlags.IsSelectable : SuperListBoxItemFlags.None)
            | (isHighlightable ? SuperListBoxItemFlags.IsHighlightable : SuperListBoxItemFlags.None)
            | (isHighlighted ? SuperListBoxItemFlags.IsHighlighted : SuperListBoxItemFlags.None)
            | (isCollapsed ? SuperListBoxItemFlags.IsCollapsed : SuperListBoxItemFlags.None)
            | (isFilteredOut ? SuperListBoxItemFlags.IsFilteredOut : SuperListBoxItemFlags.None);
    }

    public bool IsCollapsed => (flags & SuperListBoxItemFlags.IsCollapsed) != 0;
}
