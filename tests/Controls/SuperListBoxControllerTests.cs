/*
 * Pins down SuperListBoxController through its public members alone: how AddRange orders a tree,
 * how selection and its events behave, how collapsing works, where each selection offset mode puts
 * the viewport, the scroll clamp, mouse-over events and attaching a view; two interval types are
 * checked at the end. Each test builds its own controller, mostly through flatList, whose known
 * geometry (1000 high in all, a 50-high viewport) gives the expected viewport tops. No state is
 * shared between tests.
 */
using System.Collections.Generic;
using Controls;
using Xunit;

namespace Tests.Controls;

public class SuperListBoxControllerTests
{
    /// <summary>
    /// A view that does nothing but count how often the controller asks it to redraw, so the attach
    /// test can tell which view was told.
    /// </summary>
    private sealed class CountingView : ISuperListBoxView
    {
        public int invalidations;
        public void Invalidate() => invalidations++;
    }

    /// <summary>
    /// The ids the controller shows, in display order, gathered into a fresh list; most tests read
    /// the visible tree through this.
    /// </summary>
    private static List<int> orderedIds(SuperListBoxController controller)
    {
        var ids = new List<int>();
        controller.CollectOrderedIds(ids);
        return ids;
    }

    // 100 flat rows of height 10 in a viewport 50 high: the last full page starts at 950.
    private static SuperListBoxController flatList()
    {
        var controller = new SuperListBoxController();
        var items = new List<SuperListBoxItem>();
        for (var id = 0; id < 100; id++) items.Add(new SuperListBoxItem(id));
        controller.AddRange(items);
        controller.SetViewportSize(10, 50);
        return controller;
    }

    [Fact]
    public void AddRange_ShowsTreeDepthFirst_HidingCollapsedChildrenAndFilteredItems()
    {
        var controller = new SuperListBoxController();
        controller.AddRange(new[]
        {
            new SuperListBoxItem(0),
            new SuperListBoxItem(2, null, 1),                               // parent comes later in the same call
            new SuperListBoxItem(1),
            new SuperListBoxItem(3, null, 0, isCollapsed: true),
            new SuperListBoxItem(4, null, 3),
            new SuperListBoxItem(5, null, 0, isFilteredOut: true),
            new SuperListBoxItem(6, null, 5),
        });
        controller.AddRange(new[] { new SuperListBoxItem(7, null, 0) });

        // Depth first: 0, then its children in the order they were added (3, 5, then 7 from the
        // later call). Collapsed 3 hides 4, and filtered-out 5 hides itself and its child 6. Then
        // root 1 and its child 2, although 2 came before 1 in the call.
        Assert.Equal(new[] { 0, 3, 7, 1, 2 }, orderedIds(controller));
        // Adding an id that is already present throws.
        Assert.Throws<System.ArgumentException>(() => controller.AddRange(new[] { new SuperListBoxItem(1) }));
    }

    [Fact]
    public void Clear_DropsItemsAndSelection_AndReportsTheLostSelectionOnce()
    {
        var controller = flatList();
        var sources = new List<SuperListBoxInteractionSource>();
        // The selection is made before subscribing and without an event, so the list only sees
        // what Clear reports.
        controller.Select(5, SuperListBoxSelectionOffsetMode.None, false);
        controller.SelectionChanged += sources.Add;

        controller.Clear();
        // A second Clear has no selection left to lose, so it adds no entry.
        controller.Clear();

        Assert.Empty(orderedIds(controller));
        Assert.Null(controller.SelectedId);
        Assert.Equal(new[] { SuperListBoxInteractionSource.API }, sources);
        controller.AddRange(new[] { new SuperListBoxItem(5) });             // ids may come back after a clear
        Assert.Equal(new[] { 5 }, orderedIds(controller));
    }

    [Fact]
    public void Select_RaisesSelectionChangedOnlyWhenAsked()
    {
        var controller = flatList();
        var sources = new List<SuperListBoxInteractionSource>();
        controller.SelectionChanged += sources.Add;

        // With the last argument false the selection changes silently.
        controller.Select(3, SuperListBoxSelectionOffsetMode.None, false);
        Assert.Equal(3, controller.SelectedId);
        Assert.Empty(sources);

        // With it true the change is reported with the API source, even when the selection is
        // cleared to null.
        controller.Select(null, SuperListBoxSelectionOffsetMode.None, true);
        Assert.Null(controller.SelectedId);
        Assert.Equal(new[] { SuperListBoxInteractionSource.API }, sources);
    }

    [Fact]
    public void SelectByUser_SkipsUnselectableItems_AndReportsAClick()
    {
        var controller = new SuperListBoxController();
        controller.AddRange(new[] { new SuperListBoxItem(0), new SuperListBoxItem(1, isSelectable: false), new SuperListBoxItem(2) });
        var sources = new List<SuperListBoxInteractionSource>();
        controller.SelectionChanged += sources.Add;

        // A click on an unselectable item neither selects it nor raises an event.
        controller.SelectByUser(1);
        Assert.Null(controller.SelectedId);
        Assert.Empty(sources);

        controller.SelectByUser(0);
        // From 1 the next selectable id is 2; an id that is not in the list gives null.
        Assert.Equal(2, controller.NextSelectableId(1));
        Assert.Null(controller.NextSelectableId(-1));
        Assert.Equal(new[] { SuperListBoxInteractionSource.Click }, sources);
    }

    [Fact]
    public void SelectionInACollapsedBranch_IsShownOnItsLowestVisibleAncestor()
    {
        var controller = new SuperListBoxController();
        controller.AddRange(new[]
        {
            new SuperListBoxItem(0),
            new SuperListBoxItem(1, null, 0),
            new SuperListBoxItem(2, null, 1, isCollapsed: true),
            new SuperListBoxItem(3, null, 2),
        });
        controller.Select(3, SuperListBoxSelectionOffsetMode.None, false);

        // 3 is hidden under collapsed 2, so the selection is drawn on 2; 1 and 0 are visible
        // ancestors too, but 2 is the lowest.
        Assert.Equal(2, controller.SelectionRowId);
        Assert.Equal(SuperListBoxItemSelectionState.LowestVisibleAncestorOfSelected, controller.GetSelectionState(2));
        Assert.Equal(SuperListBoxItemSelectionState.NoSelection, controller.GetSelectionState(3));

        // Expanding 2 shows 3, which then reports Selected itself.
        controller.SetCollapsed(2, false, SuperListBoxExpandCollapseTargets.ItemOnly, 0);
        Assert.Equal(SuperListBoxItemSelectionState.Selected, controller.GetSelectionState(3));
    }

    [Fact]
    public void SetCollapsed_ChangesOnlyItemsWithChildren_AndReturnsEveryChangedId()
    {
        var controller = new SuperListBoxController();
        controller.AddRange(new[]
        {
            new SuperListBoxItem(0),
            new SuperListBoxItem(1, null, 0),
            new SuperListBoxItem(2, null, 1),
            new SuperListBoxItem(3, null, 0),
            new SuperListBoxItem(4, null, 3),
            new SuperListBoxItem(5, null, 0),
            new SuperListBoxItem(6),
            new SuperListBoxItem(7, null, 6),
            new SuperListBoxItem(8, null, 7),
        });

        // Only the item that actually changed is returned, so collapsing 1 a second time returns
        // nothing.
        Assert.Equal(new[] { 1 }, controller.SetCollapsed(1, true, SuperListBoxExpandCollapseTargets.ItemOnly, 0));
        Assert.Empty(controller.SetCollapsed(1, true, SuperListBoxExpandCollapseTargets.ItemOnly, 0));
        // Only 2, the child of 1, drops out.
        Assert.Equal(new[] { 0, 1, 3, 4, 5, 6, 7, 8 }, orderedIds(controller));

        // Siblings of 3 are 1 (already collapsed) and 5 (no children).
        Assert.Equal(new[] { 3 }, controller.SetCollapsed(3, true, SuperListBoxExpandCollapseTargets.ItemAndSiblings, 0));
        // The level of 7 holds 1, 3, 5 and 7; one descendant level down reaches 2, 4 and 8, which have no children.
        Assert.Equal(new[] { 7 }, controller.SetCollapsed(7, true, SuperListBoxExpandCollapseTargets.ItemLevel, 1));
        // At depth 0 the level of 6 is the roots, 0 and 6; both have children and are expanded, so
        // both collapse.
        Assert.Equal(new[] { 0, 6 }, controller.SetCollapsed(6, true, SuperListBoxExpandCollapseTargets.ItemLevel, 0));
        Assert.Equal(new[] { 0, 6 }, orderedIds(controller));
        // Expanding 6 one level down also expands 7, which was collapsed earlier, so both ids come
        // back.
        Assert.Equal(new[] { 6, 7 }, controller.SetCollapsed(6, false, SuperListBoxExpandCollapseTargets.ItemOnly, 1));
        // 8 shows because 7 is now expanded.
        Assert.Equal(new[] { 0, 6, 7, 8 }, orderedIds(controller));
    }

    [Fact]
    public void UpdateTemplateId_ReplacesTheItemsTemplate()
    {
        var controller = new SuperListBoxController();
        // The fourth argument sets the template id; item 1 gives none and so has 0.
        controller.AddRange(new[] { new SuperListBoxItem(0, null, null, 1), new SuperListBoxItem(1) });

        controller.UpdateTemplateId(0, 2);

        Assert.Equal(2, controller.GetTemplateId(0));
        Assert.Equal(0, controller.GetTemplateId(1));
        // An unknown id throws.
        Assert.Throws<KeyNotFoundException>(() => controller.UpdateTemplateId(9, 2));
    }

    [Fact]
    public void OffsetModes_PlaceTheSelectionRowInTheViewport()
    {
        var controller = flatList();

        // Row 50's centre is at 505; 505 minus half of 50 gives 480.
        controller.Select(50, SuperListBoxSelectionOffsetMode.Center, false);
        Assert.Equal(480, controller.ViewportTopY);                         // row 500..510 centred in 50

        // Row 52 spans 520..530, inside the view 480..530, so nothing moves.
        controller.Select(52, SuperListBoxSelectionOffsetMode.AtLeast, false);
        Assert.Equal(480, controller.ViewportTopY);                         // already in view
        controller.Select(60, SuperListBoxSelectionOffsetMode.Default, false);
        // 610 minus 50 gives 560.
        Assert.Equal(560, controller.ViewportTopY);                         // bottom edge brought to 610

        // Row 58 (580..590) is inside 560..610, so TrackCenter leaves the view. Row 10 (100..110)
        // is outside it, so it is centred: 105 - 25 = 80.
        controller.Select(58, SuperListBoxSelectionOffsetMode.TrackCenter, false);
        Assert.Equal(560, controller.ViewportTopY);
        controller.Select(10, SuperListBoxSelectionOffsetMode.TrackCenter, false);
        Assert.Equal(80, controller.ViewportTopY);

        // Row 10 sat at 100, 20 below the top of 80; row 12 at 120 keeps those 20.
        controller.Select(12, SuperListBoxSelectionOffsetMode.KeepOffset, false);
        Assert.Equal(100, controller.ViewportTopY);                         // 20 below the top, as row 10 was

        // Centring row 99 would give 995 - 25 = 970, beyond the last page at 950.
        controller.Select(99, SuperListBoxSelectionOffsetMode.SeekCenter, false);
        Assert.Equal(950, controller.ViewportTopY);                         // clamped to the last page

        // Row 0 is out of view, yet the top stays.
        controller.Select(0, SuperListBoxSelectionOffsetMode.NoViewportTracking, false);
        Assert.Equal(950, controller.ViewportTopY);
    }

    [Fact]
    public void StoredOffsets_SurviveARefill()
    {
        var controller = flatList();
        controller.Select(30, SuperListBoxSelectionOffsetMode.None, false);
        // Row 30 is at 300, so a top of 280 leaves it 20 below; the list's 1000 minus 280 gives
        // the 720.
        controller.SetViewportTopY(280);
        controller.StoreCurrentSelectionOffset();                           // row 30 sits 20 below the top; the end is 720 away

        controller.Clear();
        var items = new List<SuperListBoxItem>();
        // Ids -10 to 109 make 120 rows, 1200 high in all, and move id 30 to index 40, at 400.
        for (var id = -10; id < 110; id++) items.Add(new SuperListBoxItem(id));
        controller.AddRange(items);

        controller.Select(30, SuperListBoxSelectionOffsetMode.OffsetToStoredWithEpsilon, false);
        // 400 minus the stored 20.
        Assert.Equal(380, controller.ViewportTopY);                         // row 30 is now at 400
        controller.Select(30, SuperListBoxSelectionOffsetMode.KeepOffsetFromEnd, false);
        // The same 720 from the top to the end of the list, now measured from 1200.
        Assert.Equal(1200 - 720, controller.ViewportTopY);
    }

    [Fact]
    public void SelectionBeforeTheViewportIsKnown_IsTrackedOnceItIs()
    {
        var controller = new SuperListBoxController();
        var items = new List<SuperListBoxItem>();
        for (var id = 0; id < 100; id++) items.Add(new SuperListBoxItem(id));
        controller.AddRange(items);

        // The selection is made while the viewport size is still unknown.
        controller.Select(50, SuperListBoxSelectionOffsetMode.Center, false);
        controller.SetViewportSize(10, 50);

        // The same top as Center gives on flatList once the size is set.
        Assert.Equal(480, controller.ViewportTopY);
    }

    [Fact]
    public void Scrolling_StaysBetweenTheTopAndTheLastPage()
    {
        var controller = flatList();

        // The top stays in 0..950, where 950 is 1000 rows of height minus the 50-high viewport.
        controller.ScrollToBottom();
        Assert.Equal(950, controller.ViewportTopY);
        controller.SetViewportTopY(5000);
        Assert.Equal(950, controller.ViewportTopY);
        controller.ScrollToTop();
        Assert.Equal(0, controller.ViewportTopY);
        controller.SetViewportTopY(-5);
        Assert.Equal(0, controller.ViewportTopY);
    }

    [Fact]
    public void MouseOverChanged_IsRaisedOncePerChange()
    {
        var controller = flatList();
        var seen = new List<int?>();
        // The handler reads MouseOverId, so it records the value after each change.
        controller.MouseOverChanged += () => seen.Add(controller.MouseOverId);

        controller.SetMouseOverId(4);
        // Setting the same id again raises nothing.
        controller.SetMouseOverId(4);
        controller.SetMouseOverId(null);

        Assert.Equal(new int?[] { 4, null }, seen);
    }

    [Fact]
    public void AController_IsAttachedToOneViewAtATime()
    {
        var controller = flatList();
        var first = new CountingView();
        var second = new CountingView();

        controller.Attach(first);
        controller.Attach(second);
        Assert.True(controller.IsAttachedTo(second));
        Assert.False(controller.IsAttachedTo(first));
        // second has had one so far, from being attached.
        Assert.Equal(2, first.invalidations);                               // attached, then told to drop its rows

        controller.UpdateTemplateId(1, 3);
        // The template change reached the attached view only: second goes from 1 to 2.
        Assert.Equal(2, second.invalidations);

        // After this the controller reports no view at all.
        controller.DetachController();
        Assert.False(controller.IsAttached);
    }
}

public class CoordinateIntervalTests
{
    [Fact]
    public void IntInterval_IsEmptyWhenFinishIsNotPastStart()
    {
        // Each interval is 10..40; it is empty once the finish is not past the start.
        var interval = new IntCoordinateInterval(10, 40);

        Assert.False(interval.WithStart(25).IsEmpty);
        // Start equal to finish already counts as empty.
        Assert.True(interval.WithStart(40).IsEmpty);
        Assert.True(interval.WithFinish(5).IsEmpty);
        Assert.True(IntCoordinateInterval.Empty.IsEmpty);
        Assert.Equal(0, IntCoordinateInterval.Empty.Width);
    }

    [Fact]
    public void Intervals_ThatOnlyTouch_IntersectWhenClosed()
    {
        var column = new CoordinateInterval(100, 150);

        // Closed ends count a shared end point, 150, as overlap; 151 leaves a gap.
        Assert.True(column.IntersectsWithClosed(new CoordinateInterval(150, 300)));
        Assert.False(column.IntersectsWithClosed(new CoordinateInterval(151, 300)));
    }
}
