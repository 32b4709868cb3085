using System;
using System.Collections.Generic;
using System.Linq;

namespace Controls;

/// <summary>
/// The link from a controller to the SuperListBox that shows it. Kept free of WPF types so the
/// controller works without a window.
/// </summary>
internal interface ISuperListBoxView
{
    void Invalidate();                                                      // rows, selection or viewport changed
}

/// <summary>
/// The view-model side of a SuperListBox: the item tree, the selection, the mouse-over row and
/// the vertical viewport. Rows have one height, so a row's place is its index among the shown
/// items times that height. The list box attached to it realises the rows in view.
/// </summary>
public class SuperListBoxController
{
    private sealed class Node
    {
        internal SuperListBoxItem item;
        internal int templateId;
        internal List<int>? childIds;

        internal Node(SuperListBoxItem item)
        {
            this.item = item;
            templateId = item.templateId;
        }

        internal ref SuperListBoxItemFlags flags => ref item.flags;
    }

    private readonly Dictionary<int, Node> nodes = new Dictionary<int, Node>();
    private readonly List<int> rootIds = new List<int>();

    // Shown items in display order: a depth-first walk that skips filtered-out items and the
    // children of collapsed ones. Rebuilt on first use after the tree changes.
    private readonly List<int> visibleIds = new List<int>();
    private readonly Dictionary<int, int> visibleIndexLookup = new Dictionary<int, int>();
    private bool isVisibleListStale;

    private ISuperListBoxView? view;

    // Counts Clear calls, so the list box drops rows realised for items that are gone.
    internal int itemsGeneration;
    internal double itemHeight = 20;
    internal double viewportHeight;

    private double? storedSelectionOffset;                                  // selection row top less viewport top
    private double? storedOffsetFromEnd;                                    // total height less viewport top

    // A selection made before the list box knew its height is tracked once the height is known.
    private SuperListBoxSelectionOffsetMode? pendingOffsetMode;
    private double? pendingKeptOffset;

    public event Action<SuperListBoxInteractionSource>? SelectionChanged;
    public event Action? MouseOverChanged;

    public int? SelectedId { get; private set; }
    public int? MouseOverId { get; private set; }
    public double ViewportTopY { get; private set; }
    public bool IsAttached => view != null;

    /// <summary>
    /// Removes every item, the selection and the mouse-over row. The viewport and a stored
    /// selection offset stay, so a refill can restore the view.
    /// </summary>
    public void Clear()
    {
        nodes.Clear();
        rootIds.Clear();
        isVisibleListStale = true;
        itemsGeneration++;

        var hadSelection = SelectedId != null;
        SelectedId = null;
        SetMouseOverId(null);
        view?.Invalidate();
        if (hadSelection) SelectionChanged?.Invoke(SuperListBoxInteractionSource.API);
    }

    /// <summary>
    /// Appends the items in order. Each child goes after the children its parent already has.
    /// Ids must be new: a repeated id throws.
    /// </summary>
    public void AddRange(IEnumerable<SuperListBoxItem> items)
    {
        var added = new List<SuperListBoxItem>();
        foreach (var item in items)
        {
            nodes.Add(item.id, new Node(item));
            added.Add(item);
        }

        // Linked in a second pass, so a parent may come later in the same call.
        foreach (var item in added)
        {
            if (item.parentId is int parentId)
            {
                var parent = nodes[parentId];
                (parent.childIds ??= new List<int>()).Add(item.id);
            }
            else
            {
                rootIds.Add(item.id);
            }
        }

        isVisibleListStale = true;
        view?.Invalidate();
    }

    /// <summary>
    /// Shows the item with another row template from now on.
    /// </summary>
    public void UpdateTemplateId(int id, int templateId)
    {
        nodes[id].templateId = templateId;
        view?.Invalidate();
    }

    /// <summary>
    /// Selects the item (null clears the selection) and moves the viewport as the offset mode
    /// says. An item inside a collapsed branch stays hidden; its lowest shown ancestor is tracked
    /// and marked instead.
    /// </summary>
    public void Select(int? id, SuperListBoxSelectionOffsetMode offsetMode, bool raiseSelectionChanged)
    {
        var keptOffset = selectionRowOffset();
        SelectedId = id;
        trackSelection(offsetMode, keptOffset);
        view?.Invalidate();
        if (raiseSelectionChanged) SelectionChanged?.Invoke(SuperListBoxInteractionSource.API);
    }

    public void ScrollToTop()
    {
        SetViewportTopY(0);
    }

    public void ScrollToBottom()
    {
        SetViewportTopY(TotalHeight - viewportHeight);
    }

    /// <summary>
    /// Remembers where the selection sits in the viewport and how far the viewport is from the
    /// end, for a later Select with UseStoredOffset or KeepOffsetFromEnd.
    /// </summary>
    public void StoreCurrentSelectionOffset()
    {
        storedSelectionOffset = selectionRowOffset();
        storedOffsetFromEnd = TotalHeight - ViewportTopY;
    }

    /// <summary>
    /// Appends the ids of the shown items in display order.
    /// </summary>
    public void CollectOrderedIds(List<int> ids)
    {
        ids.AddRange(VisibleIds);
    }

    /// <summary>
    /// Stops the list box showing this controller. Items and selection stay.
    /// </summary>
    public void DetachController()
    {
        var oldView = view;
        view = null;
        oldView?.Invalidate();
    }

    internal void Attach(ISuperListBoxView newView)
    {
        if (view != newView) DetachController();
        view = newView;
        newView.Invalidate();
    }

    internal bool IsAttachedTo(ISuperListBoxView someView) => view == someView;

    internal IReadOnlyList<int> VisibleIds
    {
        get
        {
            if (isVisibleListStale) rebuildVisibleList();
            return visibleIds;
        }
    }

    internal int VisibleIndexOf(int id)
    {
        if (isVisibleListStale) rebuildVisibleList();
        return visibleIndexLookup.TryGetValue(id, out var index) ? index : -1;
    }

    internal double TotalHeight => VisibleIds.Count * itemHeight;

    internal object? GetDataContext(int id) => nodes[id].item.dataContext;
    internal int GetTemplateId(int id) => nodes[id].templateId;
    internal bool HasChildren(int id) => nodes[id].childIds != null;
    internal bool IsCollapsed(int id) => (nodes[id].flags & SuperListBoxItemFlags.IsCollapsed) != 0;

    /// <summary>
    /// The shown row that stands for the selection: the selected item, or its lowest shown
    /// ancestor while it sits in a collapsed branch. Null without a selection.
    /// </summary>
    internal int? SelectionRowId
    {
        get
        {
            int? id = SelectedId;
            while (id is int current && nodes.TryGetValue(current, out var node))
            {
                if (VisibleIndexOf(current) >= 0) return current;
                id = node.item.parentId;
            }
            return null;
        }
    }

    internal SuperListBoxItemSelectionState GetSelectionState(int id)
    {
        if (id != SelectionRowId) return SuperListBoxItemSelectionState.NoSelection;
        return id == SelectedId ? SuperListBoxItemSelectionState.Selected : SuperListBoxItemSelectionState.LowestVisibleAncestorOfSelected;
    }

    /// <summary>
    /// Called by the list box with its row height and the height it shows rows in. A selection
    /// made while the height was unknown is tracked now.
    /// </summary>
    internal void SetViewportSize(double newItemHeight, double newViewportHeight)
    {
        itemHeight = newItemHeight;
        viewportHeight = newViewportHeight;
        if (pendingOffsetMode is SuperListBoxSelectionOffsetMode mode && viewportHeight > 0)
        {
            pendingOffsetMode = null;
            trackSelection(mode, pendingKeptOffset);
        }
        setViewportTopY(ViewportTopY);
    }

    /// <summary>
    /// Moves the viewport, kept between the top and the last full page.
    /// </summary>
    internal void SetViewportTopY(double viewportTopY)
    {
        setViewportTopY(viewportTopY);
        view?.Invalidate();
    }

    /// <summary>
    /// A click or key press selects an item. Unselectable items are passed over.
    /// </summary>
    internal void SelectByUser(int id)
    {
        if ((nodes[id].flags & SuperListBoxItemFlags.IsSelectable) == 0) return;
        SelectedId = id;
        trackSelection(SuperListBoxSelectionOffsetMode.AtLeast, null);
        view?.Invalidate();
        SelectionChanged?.Invoke(SuperListBoxInteractionSource.User);
    }

    /// <summary>
    /// The next selectable shown item after (step 1) or before (step -1) the selection row, or
    /// the first selectable one without a selection. Null at the end of the list.
    /// </summary>
    internal int? NextSelectableId(int step)
    {
        var ids = VisibleIds;
        var index = SelectionRowId is int row ? VisibleIndexOf(row) + step : (step > 0 ? 0 : ids.Count - 1);
        for (; index >= 0 && index < ids.Count; index += step)
        {
            if ((nodes[ids[index]].flags & SuperListBoxItemFlags.IsSelectable) != 0) return ids[index];
        }
        return null;
    }

    /// <summary>
    /// Collapses or expands the targeted items and their descendants down the given number of
    /// levels. Only items with children change. Returns the ids whose state changed.
    /// </summary>
    internal IReadOnlyCollection<int> SetCollapsed(int id, bool collapse, SuperListBoxExpandCollapseTargets targets, int numDescendentLevels)
    {
        var affected = new List<int>();
        foreach (var targetId in collectTargets(id, targets))
        {
            setCollapsed(targetId, collapse, numDescendentLevels, affected);
        }

        if (affected.Count > 0)
        {
            isVisibleListStale = true;
            setViewportTopY(ViewportTopY);
            view?.Invalidate();
        }
        return affected;
    }

    private IEnumerable<int> collectTargets(int id, SuperListBoxExpandCollapseTargets targets)
    {
        switch (targets)
        {
            case SuperListBoxExpandCollapseTargets.ItemAndSiblings:
                return nodes[id].item.parentId is int parentId ? nodes[parentId].childIds! : rootIds;
            case SuperListBoxExpandCollapseTargets.ItemLevel:
                var depth = ancestorsOf(id).Count();
                return nodes.Keys.Where(otherId => ancestorsOf(otherId).Count() == depth).ToList();
            default:
                return new[] { id };
        }
    }

    private void setCollapsed(int id, bool collapse, int numDescendentLevels, List<int> affected)
    {
        var node = nodes[id];
        if (node.childIds == null) return;
        if (((node.flags & SuperListBoxItemFlags.IsCollapsed) != 0) != collapse)
        {
            node.flags ^= SuperListBoxItemFlags.IsCollapsed;
            affected.Add(id);
        }
        if (numDescendentLevels > 0)
        {
            foreach (var childId in node.childIds)
            {
                setCollapsed(childId, collapse, numDescendentLevels - 1, affected);
            }
        }
    }

    private IEnumerable<int> ancestorsOf(int id)
    {
        for (var parentId = nodes[id].item.parentId; parentId is int current; parentId = nodes[current].item.parentId)
        {
            yield return current;
        }
    }

    private void rebuildVisibleList()
    {
        visibleIds.Clear();
        visibleIndexLookup.Clear();
        foreach (var id in rootIds)
        {
            addVisible(id);
        }
        isVisibleListStale = false;
    }

    private void addVisible(int id)
    {
        var node = nodes[id];
        if ((node.flags & SuperListBoxItemFlags.IsFilteredOut) != 0) return;
        visibleIndexLookup.Add(id, visibleIds.Count);
        visibleIds.Add(id);
        if (node.childIds != null && (node.flags & SuperListBoxItemFlags.IsCollapsed) == 0)
        {
            foreach (var childId in node.childIds)
            {
                addVisible(childId);
            }
        }
    }

    internal void SetMouseOverId(int? id)
    {
        if (MouseOverId == id) return;
        MouseOverId = id;
        MouseOverChanged?.Invoke();
    }

    private void setViewportTopY(double viewportTopY)
    {
        ViewportTopY = Math.Max(0, Math.Min(viewportTopY, TotalHeight - viewportHeight));
    }

    private double? selectionRowOffset()
    {
        return SelectionRowId is int row ? VisibleIndexOf(row) * itemHeight - ViewportTopY : null;
    }

    /// <summary>
    /// Moves the viewport for the selection row. keptOffset is where the previous selection sat
    /// in the viewport, for KeepOffset.
    /// </summary>
    private void trackSelection(SuperListBoxSelectionOffsetMode offsetMode, double? keptOffset)
    {
        pendingOffsetMode = null;
        if (offsetMode == SuperListBoxSelectionOffsetMode.NoViewportTracking) return;
        if (viewportHeight <= 0)
        {
            pendingOffsetMode = offsetMode;
            pendingKeptOffset = keptOffset;
            return;
        }
        if (SelectionRowId is not int row) return;

        var rowTop = VisibleIndexOf(row) * itemHeight;
        var rowBottom = rowTop + itemHeight;
        var isInView = rowTop >= ViewportTopY && rowBottom <= ViewportTopY + viewportHeight;
        switch (offsetMode)
        {
            case SuperListBoxSelectionOffsetMode.SeekCenter:
                centre(rowTop, rowBottom);
                break;
            case SuperListBoxSelectionOffsetMode.TrackCenter:
                if (!isInView) centre(rowTop, rowBottom);
                break;
            case SuperListBoxSelectionOffsetMode.TrackCenterSubtree:
                // The row and its shown descendants are centred together, or the row goes to the
                // top when they are taller than the viewport.
                var lastIndex = VisibleIndexOf(row);
                while (lastIndex + 1 < VisibleIds.Count && ancestorsOf(VisibleIds[lastIndex + 1]).Contains(row)) lastIndex++;
                centre(rowTop, (lastIndex + 1) * itemHeight);
                break;
            case SuperListBoxSelectionOffsetMode.UseStoredOffset:
                if (storedSelectionOffset is double storedOffset) setViewportTopY(rowTop - storedOffset);
                else bringIntoView(rowTop, rowBottom);
                break;
            case SuperListBoxSelectionOffsetMode.KeepOffset:
                if (keptOffset is double offset) setViewportTopY(rowTop - offset);
                else bringIntoView(rowTop, rowBottom);
                break;
            case SuperListBoxSelectionOffsetMode.KeepOffsetFromEnd:
                if (storedOffsetFromEnd is double offsetFromEnd) setViewportTopY(TotalHeight - offsetFromEnd);
                else bringIntoView(rowTop, rowBottom);
                break;
            case SuperListBoxSelectionOffsetMode.AtLeast:
                bringIntoView(rowTop, rowBottom);
                break;
        }
    }

    private void centre(double top, double bottom)
    {
        setViewportTopY(bottom - top >= viewportHeight ? top : (top + bottom - viewportHeight) / 2);
    }

    private void bringIntoView(double top, double bottom)
    {
        if (top < ViewportTopY) setViewportTopY(top);
        else if (bottom > ViewportTopY + viewportHeight) setViewportTopY(bottom - viewportHeight);
    }
}
