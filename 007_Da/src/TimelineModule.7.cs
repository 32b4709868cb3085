using System;
using System.Collections.Generic;
using CollapsedNodes = Da.bxn<System.Collections.Generic.HashSet<int>, System.Collections.Generic.HashSet<(int, Da.Simulation.IrregularActualsPhase)>,
    System.Collections.Generic.HashSet<(int, Da.Simulation.IrregularActualsPhase, bool)>, System.Collections.Generic.HashSet<int>,
    System.Collections.Generic.HashSet<(int, Da.SyntheticEventKind)>, System.Collections.Generic.HashSet<int>>;

namespace Da;

/// <summary>
/// The timeline's collapsed nodes under keys that outlive a rebuild of the timeline (node ids do
/// not): the periods, the irregular actuals events (period, phase) and their start and finish
/// groups (period, phase, isStarts), the duration adjustments events, the revision groups
/// (period, kind) and the schedule revised events, each period by its id.
/// </summary>
[Serializable]
public sealed class bxn<TPeriods, TImproperActualsEvents, TImproperActualsGroups, TDurationAdjustmentsEvents, TRevisionGroups, TScheduleRevisedEvents>
{
    public bxn(TPeriods periods, TImproperActualsEvents improperActualsEvents, TImproperActualsGroups improperActualsGroups,
        TDurationAdjustmentsEvents durationAdjustmentsEvents, TRevisionGroups revisionGroups, TScheduleRevisedEvents scheduleRevisedEvents)
    {
        this.periods = periods;
        this.improperActualsEvents = improperActualsEvents;
        this.improperActualsGroups = improperActualsGroups;
        this.durationAdjustmentsEvents = durationAdjustmentsEvents;
        this.revisionGroups = revisionGroups;
        this.scheduleRevisedEvents = scheduleRevisedEvents;
    }

    public TPeriods periods { get; }
    public TImproperActualsEvents improperActualsEvents { get; }
    public TImproperActualsGroups improperActualsGroups { get; }
    public TDurationAdjustmentsEvents durationAdjustmentsEvents { get; }
    public TRevisionGroups revisionGroups { get; }
    public TScheduleRevisedEvents scheduleRevisedEvents { get; }
}

// The timeline's rows in the list box, their collapse carried over a rebuild of the timeline.
public static partial class TimelineModule
{
    /// <summary>Which rows start collapsed: none, or those whose nodes are in the sets.</summary>
    [Serializable]
    public abstract class IsCollapsedChoice
    {
        public static class Tags
        {
            public const int NoNodesAreCollapsed = 0;
            public const int NodesInSetsAreCollapsed = 1;
        }

        IsCollapsedChoice(int tag) => Tag = tag;

        public int Tag { get; }

        public static IsCollapsedChoice NoNodesAreCollapsed { get; } = new _NoNodesAreCollapsed();

        public static IsCollapsedChoice NewNodesInSetsAreCollapsed(CollapsedNodes item) => new NodesInSetsAreCollapsed(item);

        [Serializable]
        sealed class _NoNodesAreCollapsed : IsCollapsedChoice
        {
            internal _NoNodesAreCollapsed() : base(Tags.NoNodesAreCollapsed) { }
        }

        [Serializable]
        public sealed class NodesInSetsAreCollapsed : IsCollapsedChoice
        {
            internal NodesInSetsAreCollapsed(CollapsedNodes item) : base(Tags.NodesInSetsAreCollapsed) => this.item = item;
            public CollapsedNodes item { get; }
        }
    }

    /// <summary>
    /// The nodes of the timeline collapsed in the list box that shows it (as its rows have them,
    /// also after the list box is cleared); none before the timeline is shown.
    /// </summary>
    internal static CollapsedNodes getCollapsedNodes(Timeline timeline)
    {
        var sets = new CollapsedNodes(new(), new(), new(), new(), new(), new());
        foreach (var node in timeline.nodesById.Values)
        {
            if (timeline.listBoxRows != null && timeline.listBoxRows.TryGetValue(node.cge, out var row) && row.IsCollapsed) inSets(sets, node, true);
        }
        return sets;
    }

    /// <summary>
    /// Adds an item per node to the list box, in tree order: the node's id, the node as data
    /// context, its parent's item as parent, its kind's tag as row template, collapsed as the
    /// choice says. The rows stay with the timeline (getCollapsedNodes reads them back). The
    /// revisions keep the timeline's order: ordering them by the revision sort keys is not written.
    /// </summary>
    internal static void addToListBox(Controls.SuperListBoxController listBox, IsCollapsedChoice collapsedChoice, RevisionSortKeys revisionSortKeys, Timeline timeline)
    {
        var rows = new Dictionary<int, Controls.SuperListBoxItem>();
        var items = new List<Controls.SuperListBoxItem>();
        void add(TimelineNode node)
        {
            var isCollapsed = collapsedChoice is IsCollapsedChoice.NodesInSetsAreCollapsed sets && inSets(sets.item, node, false);
            items.Add(rows[node.cge] = new Controls.SuperListBoxItem(node.cge, node, node.cgg.IsSome ? node.cgg.Value.cge : null, node.cgf.Tag, isCollapsed: isCollapsed));
            foreach (var child in node.cgi) add(child);
        }
        foreach (var root in timeline.periodRoots.rawArrayUnsafe) add(root);
        timeline.listBoxRows = rows;
        listBox.AddRange(items);
    }

    /// <summary>Whether the node's key is in its set (add: put it there first); a node of another kind is in none.</summary>
    static bool inSets(CollapsedNodes sets, TimelineNode node, bool add) => node.cgf switch
    {
        TimelineNodeType.TimelinePeriod x => addOrHas(sets.periods, x.item.periodId, add),
        TimelineNodeType.ImproperProgressActualsEvent x => addOrHas(sets.improperActualsEvents, (x.item.periodId, x.item.cem), add),
        TimelineNodeType.ImproperProgressActualsGroup x => addOrHas(sets.improperActualsGroups, (x.item.periodId, x.item.ceu, x.item.cev), add),
        TimelineNodeType.DurationAdjustmentsEvent x => addOrHas(sets.durationAdjustmentsEvents, x.item.periodId, add),
        TimelineNodeType.ScheduleRevisionGroup x => addOrHas(sets.revisionGroups, (x.item.periodId, x.item.cfz), add),
        TimelineNodeType.ScheduleRevisedEvent x => addOrHas(sets.scheduleRevisedEvents, x.item.periodId, add),
        _ => false
    };

    static bool addOrHas<T>(HashSet<T> set, T key, bool add) => add ? set.Add(key) : set.Contains(key);
}
