using System;

namespace Controls;

public interface IVirtualItemsMediator                                      // maps displayed items to their identity and template
{
    /// <summary>
    /// Identity is a Guid here, separate from the int Id on the item itself.
    /// </summary>
    Guid GetItemId(object item);
    int GetTemplateIndex(object item);
}

/// <summary>
/// Depth and collapse state are exposed with change events so the list can rebuild visible rows
/// when they change.
/// </summary>
public interface ISuperListBoxItem                                          // an item shown in the SuperListBox tree
{
    int Id { get; }
    bool IsCollapsed { get; }
    int Depth { get; }
    
    event Action? IsCollapsedChanged;
    event Action? DepthChanged;
    event Action? NumChildrenChanged;

    /// <summary>
    /// Descendant levels default to zero, so by default only the targeted items change and their
    /// descendants keep their state.
    /// </summary>
    void Expand(SuperListBoxExpandCollapseTargets target = SuperListBoxExpandCollapseTargets.ItemOnly, int numDescendentLevels = 0);
    void Collapse(SuperListBoxExpandCollapseTargets target = SuperListBoxExpandCollapseTargets.ItemOnly, int numDescendentLevels = 0);
}
