using System;
using System.Collections.Generic;
using System.Linq;
using Da.Shared;
using CollapsedNodes = Da.CollapsedNodeKeys<System.Collections.Generic.HashSet<int>, System.Collections.Generic.HashSet<(int, Da.Simulation.IrregularActualsPhase)>,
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
public sealed class CollapsedNodeKeys<TPeriods, TImproperActualsEvents, TImproperActualsGroups, TDurationAdjustmentsEvents, TRevisionGroups, TScheduleRevisedEvents>
{
    public CollapsedNodeKeys(TPeriods periods, TImproperActualsEvents improperActualsEvents, TImproperActualsGroups improperActualsGroups,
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
            if (timeline.listBoxRows != null && timeline.listBoxRows.TryGetValue(node.Id, out var row) && row.IsCollapsed) inSets(sets, node, true);
        }
        return sets;
    }

    /// <summary>
    /// Adds an item per node to the list box, in tree order: the node's id, the node as data
    /// context, its parent's item as parent, its kind's tag as row template, collapsed as the
    /// choice says. The rows stay with the timeline (getCollapsedNodes reads them back). The
    /// revisions under a revision group come in the order of their kind's sort levels (the
    /// timeline keeps its own order).
    /// </summary>
    internal static void addToListBox(Controls.SuperListBoxController listBox, IsCollapsedChoice collapsedChoice, RevisionSortKeys revisionSortKeys, Timeline timeline)
    {
        var rows = new Dictionary<int, Controls.SuperListBoxItem>();
        var items = new List<Controls.SuperListBoxItem>();
        void add(TimelineNode node)
        {
            var isCollapsed = collapsedChoice is IsCollapsedChoice.NodesInSetsAreCollapsed sets && inSets(sets.item, node, false);
            items.Add(rows[node.Id] = new Controls.SuperListBoxItem(node.Id, node, node.Parent.IsSome ? node.Parent.Value.Id : null, node.NodeType.Tag, isCollapsed: isCollapsed));
            foreach (var child in node.NodeType is TimelineNodeType.ScheduleRevisionGroup g && revisionSortKeys != null
                ? sortRevisions(node.Children, revisionSortLevels(revisionSortKeys, g.item.kind)) : node.Children) add(child);
        }
        foreach (var root in timeline.periodRoots.rawArrayUnsafe) add(root);
        timeline.listBoxRows = rows;
        listBox.AddRange(items);
    }

    /// <summary>Whether the node's key is in its set (add: put it there first); a node of another kind is in none.</summary>
    static bool inSets(CollapsedNodes sets, TimelineNode node, bool add) => node.NodeType switch
    {
        TimelineNodeType.TimelinePeriod x => addOrHas(sets.periods, x.item.periodId, add),
        TimelineNodeType.ImproperProgressActualsEvent x => addOrHas(sets.improperActualsEvents, (x.item.periodId, x.item.phase), add),
        TimelineNodeType.ImproperProgressActualsGroup x => addOrHas(sets.improperActualsGroups, (x.item.periodId, x.item.phase, x.item.isStarts), add),
        TimelineNodeType.DurationAdjustmentsEvent x => addOrHas(sets.durationAdjustmentsEvents, x.item.periodId, add),
        TimelineNodeType.ScheduleRevisionGroup x => addOrHas(sets.revisionGroups, (x.item.periodId, x.item.kind), add),
        TimelineNodeType.ScheduleRevisedEvent x => addOrHas(sets.scheduleRevisedEvents, x.item.periodId, add),
        _ => false
    };

    static bool addOrHas<T>(HashSet<T> set, T key, bool add) => add ? set.Add(key) : set.Contains(key);

    /// <summary>Where each revision kind's first sort level stands among RevisionSortKeys' 30, and how many it has (by the kind's tag).</summary>
    internal static readonly int[] revisionSortKeySlots = { 0, -1, 3, 5, 7, 9, 11, 13, 15, 17, 23, 25, 19, 21, 27 };
    static readonly int[] revisionSortLevelCounts = { 3, 0, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 2, 3 };

    /// <summary>The 30 sort levels in the order of RevisionSortKeys' constructor.</summary>
    internal static (RevisionKey, RevisionKeyDirection)[] allRevisionSortKeys(RevisionSortKeys k) => new[] { k.gad, k.gae, k.gaf, k.gag, k.gah, k.gai, k.gaj, k.gak, k.gal, k.gam,
        k.gan, k.gao, k.gap, k.gaq, k.gar, k.gas, k.gat, k.gau, k.gav, k.gaw, k.gax, k.gay, k.gaz, k.gba, k.gbb, k.gbc, k.gbd, k.gbe, k.gbf, k.gbg };

    /// <summary>The sort levels of a kind's revision list, first first; none for a kind without sort keys.</summary>
    static (RevisionKey, RevisionKeyDirection)[] revisionSortLevels(RevisionSortKeys k, SyntheticEventKind kind) =>
        kind.Tag < revisionSortKeySlots.Length && revisionSortKeySlots[kind.Tag] >= 0
            ? allRevisionSortKeys(k)[revisionSortKeySlots[kind.Tag]..(revisionSortKeySlots[kind.Tag] + revisionSortLevelCounts[kind.Tag])]
            : System.Array.Empty<(RevisionKey, RevisionKeyDirection)>();

    /// <summary>The revisions ordered by the levels in turn, each ascending or descending; ties keep the timeline's order.</summary>
    static IEnumerable<TimelineNode> sortRevisions(IEnumerable<TimelineNode> revisions, (RevisionKey, RevisionKeyDirection)[] levels) =>
        levels.Length == 0 ? revisions : revisions.OrderBy(n => n, Comparer<TimelineNode>.Create((a, b) =>
        {
            foreach (var (key, direction) in levels)
            {
                var (x, y) = (revisionKeyValue(a, key), revisionKeyValue(b, key));
                var c = x == null || y == null ? 0 : x is string s ? string.CompareOrdinal(s, (string)y) : x.CompareTo(y);
                if (c != 0) return direction == RevisionKeyDirection.Descending ? -c : c;
            }
            return 0;
        }));

    /// <summary>
    /// A revision's value under a key, from what it carries: its activity's float before and after
    /// (Int32.MaxValue where it is not in that schedule), their change and its size, its activity's
    /// id (the code its row shows), a relationship batch's added or removed activities and
    /// relationships, an edited calendar's activities after; null for a key it does not carry.
    /// </summary>
    static IComparable revisionKeyValue(TimelineNode node, RevisionKey key)
    {
        var revision = ((TimelineNodeType.ScheduleRevision)node.NodeType).item;
        var floats = revisionFloats(revision.cgc);
        var batch = revision.cgc is AnnotatedSyntheticEvent.AnnotatedStructureChanged structure ? structure.item.@event.batch : null;
        return key switch
        {
            RevisionKey.FloatBefore when floats != null => floats.Value.before,
            RevisionKey.FloatAfter when floats != null => floats.Value.after,
            RevisionKey.Delta when floats != null => (long)floats.Value.after - floats.Value.before,
            RevisionKey.DeltaAbsValue when floats != null => Math.Abs((long)floats.Value.after - floats.Value.before),
            RevisionKey.ActivityId when floats != null && batch == null => revision.description.shortText.FirstOrDefault(f => f.emphasis == TextFragmentEmphasis.Strong)?.text,
            RevisionKey.NumAddedActivities when batch != null => batch.isAddition ? batch.activities.Length : 0,
            RevisionKey.NumRemovedActivities when batch != null => batch.isAddition ? 0 : batch.activities.Length,
            RevisionKey.NumAddedRelationships when batch != null => batch.isAddition ? batch.relationships.Length : 0,
            RevisionKey.NumRemovedRelationships when batch != null => batch.isAddition ? 0 : batch.relationships.Length,
            RevisionKey.NumActivitiesOnCalendarAfter when revision.cgc is AnnotatedSyntheticEvent.AnnotatedCalendarEdited edited => edited.item.annotation,
            _ => null
        };
    }

    static (int before, int after)? revisionFloats(AnnotatedSyntheticEvent revision) => revision switch
    {
        AnnotatedSyntheticEvent.AnnotatedStructureChanged x => (x.item.beforeFloat, x.item.afterFloat),
        AnnotatedSyntheticEvent.AnnotatedCalendarReassigned x => (x.item.beforeFloat, x.item.afterFloat),
        AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged x => (x.item.beforeFloat, x.item.afterFloat),
        AnnotatedSyntheticEvent.AnnotatedConstraintChanged x => (x.item.beforeFloat, x.item.afterFloat),
        AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged x => (x.item.beforeFloat, x.item.afterFloat),
        AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged x => (x.item.beforeFloat, x.item.afterFloat),
        AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged x => (x.item.beforeFloat, x.item.afterFloat),
        AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged x => (x.item.beforeFloat, x.item.afterFloat),
        AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged x => (x.item.beforeFloat, x.item.afterFloat),
        AnnotatedSyntheticEvent.AnnotatedActivityNameChanged x => (x.item.beforeFloat, x.item.afterFloat),
        AnnotatedSyntheticEvent.AnnotatedActivityExternalEarlyStartChanged x => (x.item.beforeFloat, x.item.afterFloat),
        AnnotatedSyntheticEvent.AnnotatedActivityExternalPredecessorModified x => (x.item.beforeFloat, x.item.afterFloat),
        AnnotatedSyntheticEvent.AnnotatedLagChanged x => (x.item.beforeFloat, x.item.afterFloat),
        _ => null
    };
}
