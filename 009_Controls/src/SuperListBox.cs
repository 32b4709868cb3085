using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Controls;

/// <summary>
/// Used to raise reorder notifications, such as after a drag and drop.
/// </summary>
public delegate void ReorderEventHandler(object sender, ReorderEventArgs e);

public enum SuperListBoxDragModes                                           // governs where drag operations are allowed to drop relative to items
{
    AllowDroppingBetweenItemsOnly,                                          // before/after/between items only, not on items
    AllowDroppingOntoItemsOnly,                                             // on items only, not before/after/between items
    AllowDroppingBetweenAndOntoItems                                        // before/after/between/on items
}


public enum SuperListBoxTreeMode
    {
    IncludeAll,                                                             // include all items in the tree when browsing the tree
    SkipParentsWithVisibleChildren                                          // skip parents with visible children when browsing the tree
    }

public enum SuperListBoxSelectableMode                                      // governs whether unselectable items are included when browsing
{
    IncludeAll,                                                             // include all items when browsing
    SkipUnselectableItems                                                   // skip items which are not selectable
}


/// <summary>
/// The numeric values do not follow declaration order, so persisted or cast values must keep these
/// exact numbers rather than be renumbered by position.
/// </summary>
public enum SuperListBoxSelectionOffsetMode
{
    /// <summary>
    /// Zero is the default for an unset field, so an uninitialised setting means no tracking.
    /// </summary>
    NoViewportTracking = 0,              // performs no viewport tracking at all
    UseStoredOffset = 4,
    SeekCenter = 1,
    TrackCenter = 2,
    TrackCenterSubtree = 3
}

public enum SuperListBoxItemSelectionState
{
    NoSelection = 0,
    Selected = 1,
    /// <summary>
    /// Marks the nearest shown ancestor when the selected item sits inside a collapsed branch.
    /// </summary>
    LowestVisibleAncestorOfSelected = 2
}

public enum SuperListBoxExpandCollapseTargets
{
    ItemOnly = 0,
    ItemAndSiblings = 1,
    ItemLevel = 2
}

public enum SuperListBoxInteractionSource
{
    User = 0,
    API = 1
}
