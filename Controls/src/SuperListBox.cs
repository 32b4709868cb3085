using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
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
    SkipParentsWithVisibleChildren,                                         // skip parents with visible children when browsing the tree
    AllNodes = IncludeAll
    }

public enum SuperListBoxSelectableMode                                      // governs whether unselectable items are included when browsing
{
    IncludeAll,                                                             // include all items when browsing
    SkipUnselectableItems,                                                  // skip items which are not selectable
    Selectable = SkipUnselectableItems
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
    TrackCenterSubtree = 3,
    KeepOffset = 5,                      // the new selection takes the previous selection's place in the viewport
    KeepOffsetFromEnd = 6,               // the viewport keeps its stored distance from the end of the list
    AtLeast = 7,                         // scrolls only as far as needed to show the selection
    None = NoViewportTracking,
    Keep = KeepOffset,
    Center = SeekCenter,
    OffsetToStoredWithEpsilon = UseStoredOffset,
    Default = AtLeast,
    ToSelectedItem = AtLeast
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
    API = 1,
    Click = User
}

/// <summary>
/// A virtualised tree list box. The items, selection and viewport live in its Controller; the
/// list box realises only the rows in view, each from the row template of its item (resource key
/// SuperListBoxItemTemplate{templateId}), and recycles them per template. All rows have
/// ItemHeight. Double-click or Left/Right collapses and expands (with Shift: the siblings too,
/// with Ctrl: the whole level).
/// </summary>
public class SuperListBox : Panel, ISuperListBoxView
{
    public static readonly DependencyProperty controllerProperty = DependencyProperty.Register("Controller", typeof(SuperListBoxController), typeof(SuperListBox), new FrameworkPropertyMetadata(null, onControllerChanged));
    public static readonly DependencyProperty itemHeightProperty = DependencyProperty.Register("ItemHeight", typeof(double), typeof(SuperListBox), new FrameworkPropertyMetadata((double)20, FrameworkPropertyMetadataOptions.AffectsMeasure));
    public static readonly DependencyProperty selectionBrushProperty = DependencyProperty.Register("SelectionBrush", typeof(Brush), typeof(SuperListBox), new FrameworkPropertyMetadata(SystemColors.HighlightBrush, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty unfocusedSelectionBrushProperty = DependencyProperty.Register("UnfocusedSelectionBrush", typeof(Brush), typeof(SuperListBox), new FrameworkPropertyMetadata(SystemColors.InactiveSelectionHighlightBrush, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty externalScrollBarProperty = DependencyProperty.Register("ExternalScrollBar", typeof(ScrollBar), typeof(SuperListBox), new FrameworkPropertyMetadata(null, onExternalScrollBarChanged));

    private readonly ScrollBar internalScrollBar = new ScrollBar { Orientation = Orientation.Vertical, Visibility = Visibility.Collapsed };

    private readonly Dictionary<int, SuperListBoxItemContentPresenter> realisedRows = new Dictionary<int, SuperListBoxItemContentPresenter>();
    private readonly Dictionary<int, Stack<SuperListBoxItemContentPresenter>> presenterPools = new Dictionary<int, Stack<SuperListBoxItemContentPresenter>>();
    private readonly Dictionary<int, DataTemplate> rowTemplatesLookup = new Dictionary<int, DataTemplate>();

    private readonly List<(int rowId, SuperListBoxItemContentPresenter presenter)> activatedRowsBuffer = new List<(int, SuperListBoxItemContentPresenter)>();
    private readonly List<int> deactivatedRowsBuffer = new List<int>();

    private SuperListBoxController? attachedController;
    private int realisedItemsGeneration;
    private double viewportTranslationX;
    private double lastRaisedViewportTopY;
    private bool isScrollBarVisible;
    private bool isUpdatingScrollBar;

    public SuperListBox()
    {
        // A background makes the space between rows hit-testable for clicks and the wheel.
        Background = Brushes.Transparent;
        Focusable = true;
        ClipToBounds = true;

        internalScrollBar.ValueChanged += ScrollBar_ValueChanged;
        SetZIndex(internalScrollBar, 1);
        Children.Add(internalScrollBar);
    }

    /// <summary>
    /// Raised during layout with the rows that were realised, after their content is set and
    /// before they are measured.
    /// </summary>
    public event Action<IReadOnlyList<(int rowId, SuperListBoxItemContentPresenter presenter)>>? InternalRowsActivated;
    /// <summary>
    /// Raised with the rows taken out of view, before any of their presenters is reused.
    /// </summary>
    public event Action<IReadOnlyList<int>>? InternalRowsDeactivated;
    public event Action<double>? ViewportTopYChanged;
    public event Action<SuperListBoxItemExpandedOrCollapsedByUserArgs>? ItemExpandedOrCollapsedByUser;

    public SuperListBoxController? Controller
    {
        get { return (SuperListBoxController?)GetValue(controllerProperty); }
        set { SetValue(controllerProperty, value); }
    }
    private static void onControllerChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        ((SuperListBox)sender).onControllerChanged();
    }

    public double ItemHeight
    {
        get { return (double)GetValue(itemHeightProperty); }
        set { SetValue(itemHeightProperty, value); }
    }

    public Brush? SelectionBrush
    {
        get { return (Brush?)GetValue(selectionBrushProperty); }
        set { SetValue(selectionBrushProperty, value); }
    }

    public Brush? UnfocusedSelectionBrush
    {
        get { return (Brush?)GetValue(unfocusedSelectionBrushProperty); }
        set { SetValue(unfocusedSelectionBrushProperty, value); }
    }

    /// <summary>
    /// A scroll bar placed elsewhere that scrolls this list. While it is set the built-in one
    /// stays hidden.
    /// </summary>
    public ScrollBar? ExternalScrollBar
    {
        get { return (ScrollBar?)GetValue(externalScrollBarProperty); }
        set { SetValue(externalScrollBarProperty, value); }
    }
    private static void onExternalScrollBarChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        var listBox = (SuperListBox)sender;
        if (args.OldValue is ScrollBar oldScrollBar) oldScrollBar.ValueChanged -= listBox.ScrollBar_ValueChanged;
        if (args.NewValue is ScrollBar newScrollBar) newScrollBar.ValueChanged += listBox.ScrollBar_ValueChanged;
        listBox.InvalidateMeasure();
    }

    public double ViewportTopY { get { return activeController?.ViewportTopY ?? 0; } }

    /// <summary>
    /// True when the rows are taller than the viewport, whichever scroll bar shows it.
    /// </summary>
    public bool IsScrollBarVisible { get { return isScrollBarVisible; } }

    /// <summary>
    /// Moves the viewport. Without raiseEvent the move is not reported through ViewportTopYChanged,
    /// which lets two views follow each other without echoing.
    /// </summary>
    public void SetViewportTopY(double viewportTopY, bool raiseEvent)
    {
        var controller = activeController;
        if (controller is null) return;
        controller.SetViewportTopY(viewportTopY);
        if (!raiseEvent) lastRaisedViewportTopY = controller.ViewportTopY;
    }

    /// <summary>
    /// Shifts every row left by x, for content wider than the list.
    /// </summary>
    public void SetViewportTranslationX(double x)
    {
        viewportTranslationX = x;
        InvalidateArrange();
    }

    void ISuperListBoxView.Invalidate()
    {
        InvalidateMeasure();
        InvalidateVisual();
    }

    private SuperListBoxController? activeController
    {
        get { return attachedController is not null && attachedController.IsAttachedTo(this) ? attachedController : null; }
    }

    private void onControllerChanged()
    {
        if (activeController is not null) attachedController!.DetachController();
        attachedController = Controller;
        attachedController?.Attach(this);
        InvalidateMeasure();
        InvalidateVisual();
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        var controller = activeController;
        if (controller is null || controller.itemsGeneration != realisedItemsGeneration)
        {
            deactivateRows(all: true);
            realisedItemsGeneration = controller?.itemsGeneration ?? realisedItemsGeneration;
        }
        if (controller is null)
        {
            isScrollBarVisible = false;
            internalScrollBar.Visibility = Visibility.Collapsed;
            return new Size(0, 0);
        }

        var itemHeight = ItemHeight;
        var numRows = controller.VisibleIds.Count;
        var viewportHeight = double.IsInfinity(availableSize.Height) ? numRows * itemHeight : availableSize.Height;
        controller.SetViewportSize(itemHeight, viewportHeight);

        isScrollBarVisible = numRows * itemHeight > viewportHeight;
        var scrollBar = ExternalScrollBar ?? internalScrollBar;
        internalScrollBar.Visibility = ExternalScrollBar is null && isScrollBarVisible ? Visibility.Visible : Visibility.Collapsed;
        isUpdatingScrollBar = true;
        scrollBar.Minimum = 0;
        scrollBar.Maximum = Math.Max(0, numRows * itemHeight - viewportHeight);
        scrollBar.ViewportSize = viewportHeight;
        scrollBar.LargeChange = viewportHeight;
        scrollBar.SmallChange = itemHeight;
        scrollBar.Value = controller.ViewportTopY;
        isUpdatingScrollBar = false;
        internalScrollBar.Measure(new Size(double.PositiveInfinity, viewportHeight));

        realiseRows(controller, itemHeight, viewportHeight);

        double rowsWidth = 0;
        foreach (var presenter in realisedRows.Values)
        {
            presenter.Measure(new Size(double.PositiveInfinity, itemHeight));
            rowsWidth = Math.Max(rowsWidth, presenter.DesiredSize.Width);
        }

        if (controller.ViewportTopY != lastRaisedViewportTopY)
        {
            lastRaisedViewportTopY = controller.ViewportTopY;
            ViewportTopYChanged?.Invoke(lastRaisedViewportTopY);
        }

        var scrollBarWidth = internalScrollBar.Visibility == Visibility.Visible ? internalScrollBar.DesiredSize.Width : 0;
        return new Size(double.IsInfinity(availableSize.Width) ? rowsWidth + scrollBarWidth : availableSize.Width, viewportHeight);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var scrollBarWidth = internalScrollBar.Visibility == Visibility.Visible ? internalScrollBar.DesiredSize.Width : 0;
        internalScrollBar.Arrange(new Rect(finalSize.Width - scrollBarWidth, 0, scrollBarWidth, finalSize.Height));

        var controller = activeController;
        if (controller is null) return finalSize;

        foreach (var (rowId, presenter) in realisedRows)
        {
            var top = controller.VisibleIndexOf(rowId) * controller.itemHeight - controller.ViewportTopY;
            var width = Math.Max(presenter.DesiredSize.Width, finalSize.Width - scrollBarWidth + viewportTranslationX);
            presenter.Arrange(new Rect(-viewportTranslationX, top, width, controller.itemHeight));
        }
        return finalSize;
    }

    /// <summary>
    /// Draws the background, then the selection row: the selected item with SelectionBrush while
    /// the list has focus and UnfocusedSelectionBrush otherwise, and an ancestor standing in for
    /// a hidden selection with UnfocusedSelectionBrush.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);

        var controller = activeController;
        if (controller?.SelectionRowId is not int rowId) return;

        var isFocusedSelection = IsKeyboardFocusWithin && controller.GetSelectionState(rowId) == SuperListBoxItemSelectionState.Selected;
        var brush = isFocusedSelection ? SelectionBrush : UnfocusedSelectionBrush;
        var top = controller.VisibleIndexOf(rowId) * controller.itemHeight - controller.ViewportTopY;
        var scrollBarWidth = internalScrollBar.Visibility == Visibility.Visible ? internalScrollBar.ActualWidth : 0;
        dc.DrawRectangle(brush, null, new Rect(0, top, Math.Max(0, ActualWidth - scrollBarWidth), controller.itemHeight));
    }

    /// <summary>
    /// Drops rows that left the viewport or changed template, then realises the rows now in view
    /// that have none.
    /// </summary>
    private void realiseRows(SuperListBoxController controller, double itemHeight, double viewportHeight)
    {
        var visibleIds = controller.VisibleIds;
        var first = (int)Math.Floor(controller.ViewportTopY / itemHeight);
        var last = Math.Min(visibleIds.Count - 1, (int)Math.Ceiling((controller.ViewportTopY + viewportHeight) / itemHeight) - 1);

        deactivatedRowsBuffer.Clear();
        foreach (var (rowId, presenter) in realisedRows)
        {
            var index = controller.VisibleIndexOf(rowId);
            if (index < first || index > last || presenter.templateId != controller.GetTemplateId(rowId))
            {
                deactivatedRowsBuffer.Add(rowId);
            }
        }
        deactivateRows(all: false);

        activatedRowsBuffer.Clear();
        for (var index = first; index <= last; index++)
        {
            var rowId = visibleIds[index];
            if (realisedRows.ContainsKey(rowId)) continue;

            var presenter = rentPresenter(controller.GetTemplateId(rowId));
            presenter.Content = controller.GetDataContext(rowId);
            realisedRows.Add(rowId, presenter);
            activatedRowsBuffer.Add((rowId, presenter));
        }
        if (activatedRowsBuffer.Count > 0) InternalRowsActivated?.Invoke(activatedRowsBuffer);
    }

    /// <summary>
    /// Returns the rows in deactivatedRowsBuffer, or every realised row, to their pools.
    /// </summary>
    private void deactivateRows(bool all)
    {
        if (all)
        {
            deactivatedRowsBuffer.Clear();
            deactivatedRowsBuffer.AddRange(realisedRows.Keys);
        }
        if (deactivatedRowsBuffer.Count == 0) return;

        foreach (var rowId in deactivatedRowsBuffer)
        {
            var presenter = realisedRows[rowId];
            realisedRows.Remove(rowId);
            presenter.Content = null;
            presenter.Visibility = Visibility.Collapsed;
            presenterPools[presenter.templateId].Push(presenter);
        }
        InternalRowsDeactivated?.Invoke(deactivatedRowsBuffer);
    }

    /// <summary>
    /// Reuses a hidden presenter of the template, or adds a new one. A row template missing from
    /// the resources leaves the content to its default presentation.
    /// </summary>
    private SuperListBoxItemContentPresenter rentPresenter(int templateId)
    {
        if (presenterPools.TryGetValue(templateId, out var pool) == false)
        {
            pool = new Stack<SuperListBoxItemContentPresenter>();
            presenterPools.Add(templateId, pool);
        }
        if (pool.Count > 0)
        {
            var pooled = pool.Pop();
            pooled.Visibility = Visibility.Visible;
            return pooled;
        }

        var template = FindTemplate(this, rowTemplatesLookup, "SuperListBoxItemTemplate", templateId);
        var presenter = new SuperListBoxItemContentPresenter(templateId) { ContentTemplate = template };
        Children.Add(presenter);
        return presenter;
    }

    // The template under the resource key prefix + id, looked up once per id.
    internal static DataTemplate? FindTemplate(FrameworkElement element, Dictionary<int, DataTemplate> lookup, string keyPrefix, int id)
    {
        if (lookup.TryGetValue(id, out var template)) return template;
        template = element.TryFindResource(keyPrefix + id) as DataTemplate;
        if (template != null) lookup.Add(id, template);
        return template;
    }

    private int? rowIdAt(Point position)
    {
        var controller = activeController;
        if (controller is null) return null;
        var index = (int)Math.Floor((position.Y + controller.ViewportTopY) / controller.itemHeight);
        var visibleIds = controller.VisibleIds;
        return index >= 0 && index < visibleIds.Count ? visibleIds[index] : null;
    }

    private void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (!isUpdatingScrollBar) activeController?.SetViewportTopY(e.NewValue);
    }

    protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
    {
        base.OnMouseLeftButtonDown(e);
        var controller = activeController;
        if (controller is null || rowIdAt(e.GetPosition(this)) is not int rowId) return;

        Focus();
        if (e.ClickCount == 2)
        {
            if (controller.HasChildren(rowId)) setCollapsedByUser(controller, rowId, !controller.IsCollapsed(rowId));
        }
        else
        {
            controller.SelectByUser(rowId);
        }
        e.Handled = true;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        activeController?.SetMouseOverId(rowIdAt(e.GetPosition(this)));
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        activeController?.SetMouseOverId(null);
    }

    protected override void OnMouseWheel(MouseWheelEventArgs e)
    {
        base.OnMouseWheel(e);
        var controller = activeController;
        if (controller is null) return;
        controller.SetViewportTopY(controller.ViewportTopY - e.Delta / 120.0 * SystemParameters.WheelScrollLines * controller.itemHeight);
        e.Handled = true;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        base.OnKeyDown(e);
        var controller = activeController;
        if (controller is null) return;

        switch (e.Key)
        {
            case Key.Up:
            case Key.Down:
                if (controller.NextSelectableId(e.Key == Key.Down ? 1 : -1) is int nextId) controller.SelectByUser(nextId);
                e.Handled = true;
                break;
            case Key.Left:
            case Key.Right:
                if (controller.SelectionRowId is int rowId && controller.HasChildren(rowId)) setCollapsedByUser(controller, rowId, e.Key == Key.Left);
                e.Handled = true;
                break;
        }
    }

    protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
    {
        base.OnIsKeyboardFocusWithinChanged(e);
        InvalidateVisual();
    }

    private void setCollapsedByUser(SuperListBoxController controller, int rowId, bool collapse)
    {
        var targets = (Keyboard.Modifiers & ModifierKeys.Control) != 0 ? SuperListBoxExpandCollapseTargets.ItemLevel
            : (Keyboard.Modifiers & ModifierKeys.Shift) != 0 ? SuperListBoxExpandCollapseTargets.ItemAndSiblings
            : SuperListBoxExpandCollapseTargets.ItemOnly;
        var affectedIds = controller.SetCollapsed(rowId, collapse, targets, 0);
        if (affectedIds.Count > 0) ItemExpandedOrCollapsedByUser?.Invoke(new SuperListBoxItemExpandedOrCollapsedByUserArgs(collapse, affectedIds));
    }

    /// <summary>
    /// Shows one row. Its only visual child is the root of the row template.
    /// </summary>
    public class SuperListBoxItemContentPresenter : ContentPresenter
    {
        internal readonly int templateId;

        internal SuperListBoxItemContentPresenter(int templateId)
        {
            this.templateId = templateId;
        }
    }
}
