using System;
using System.Collections.Generic;

namespace Controls;

/// <summary>
/// Raised after the user expands or collapses rows. AffectedIds holds every item whose state
/// changed, which can be more than the row acted on (siblings, a level, descendants).
/// </summary>
public class SuperListBoxItemExpandedOrCollapsedByUserArgs : EventArgs
{
    public SuperListBoxItemExpandedOrCollapsedByUserArgs(bool wasItemCollapsed, IReadOnlyCollection<int> affectedIds)
    {
        WasItemCollapsed = wasItemCollapsed;
        AffectedIds = affectedIds;
    }

    public bool WasItemCollapsed { get; }
    public IReadOnlyCollection<int> AffectedIds { get; }
}

/// <summary>
/// Argument of ReorderEventHandler. Nothing in the program drags items, so the list box raises no
/// reorder and the arguments hold no data.
/// </summary>
public class ReorderEventArgs : EventArgs
{
}
