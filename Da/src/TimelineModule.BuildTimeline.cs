/*
 * Builds the timeline tree of a diff simulation, one subtree per simulated period, along with flat
 * arrays of axis instants, progress intervals and working intervals. buildTimeline walks the
 * periods in order and lets a PeriodTimeline build each subtree, sharing one node-id counter so
 * ids stay unique across periods. It then indexes every node by id and finds the largest push/pull
 * bar size. Within a period, Build creates nodes in a fixed time order and records event nodes in
 * that same order, which convertToEventPtr later searches by start instant. A thread-static buffer
 * carries matches between collectProgressEventNodes and addProgress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Da.Shared;
using Drarotro.Scheduling;
using UtilFs.Collections;

namespace Da;

public static partial class TimelineModule
{
    /// <summary>
    /// The sort key (column and direction) of each revision list, by kind: network (3), calendar
    /// definition (2), calendar, activity type, constraint, actual start, actual finish, forecast
    /// duration, suspend/resume, external early start, external predecessor, WBS, name (2 each)
    /// and lag (3).
    /// </summary>
    [Serializable]
    public sealed class RevisionSortKeys
    {
        /// <summary>
        /// Fields hold the constructor's keys in parameter order: gad-gaf network, gag-gah calendar
        /// definition, gai-gaj calendar, gak-gal activity type, gam-gan constraint, gao-gap actual
        /// start, gaq-gar actual finish, gas-gat forecast duration, gau-gav suspend/resume, gaw-gax
        /// external early start, gay-gaz external predecessor, gba-gbb WBS, gbc-gbd name, and
        /// gbe-gbg lag.
        /// </summary>
        internal readonly (RevisionKey, RevisionKeyDirection) gad, gae, gaf, gag, gah, gai, gaj, gak, gal, gam, gan, gao, gap, gaq, gar,
            gas, gat, gau, gav, gaw, gax, gay, gaz, gba, gbb, gbc, gbd, gbe, gbf, gbg;

        /// <summary>
        /// The thirty keys are stored positionally by three ten-element tuple assignments.
        /// Reordering either the parameters or the field lists silently moves keys to the wrong
        /// revision kind.
        /// </summary>
        public RevisionSortKeys((RevisionKey, RevisionKeyDirection) networkKey1, (RevisionKey, RevisionKeyDirection) networkKey2, (RevisionKey, RevisionKeyDirection) networkKey3,
            (RevisionKey, RevisionKeyDirection) calendarDefinitionKey1, (RevisionKey, RevisionKeyDirection) calendarDefinitionKey2,
            (RevisionKey, RevisionKeyDirection) calendarPrimary, (RevisionKey, RevisionKeyDirection) calendarSecondary,
            (RevisionKey, RevisionKeyDirection) activityTypePrimary, (RevisionKey, RevisionKeyDirection) activityTypeSecondary,
            (RevisionKey, RevisionKeyDirection) constraintPrimary, (RevisionKey, RevisionKeyDirection) constraintSecondary,
            (RevisionKey, RevisionKeyDirection) actualStartImproperlyChangedKey1, (RevisionKey, RevisionKeyDirection) actualStartImproperlyChangedKey2,
            (RevisionKey, RevisionKeyDirection) actualFinishImproperlyChangedKey1, (RevisionKey, RevisionKeyDirection) actualFinishImproperlyChangedKey2,
            (RevisionKey, RevisionKeyDirection) forecastDurationChangedKey1, (RevisionKey, RevisionKeyDirection) forecastDurationChangedKey2,
            (RevisionKey, RevisionKeyDirection) suspendResumeChangedKey1, (RevisionKey, RevisionKeyDirection) suspendResumeChangedKey2,
            (RevisionKey, RevisionKeyDirection) externalEarlyStartChangedKey1, (RevisionKey, RevisionKeyDirection) externalEarlyStartChangedKey2,
            (RevisionKey, RevisionKeyDirection) externalPredecessorModifiedSortKey1, (RevisionKey, RevisionKeyDirection) externalPredecessorModifiedSortKey2,
            (RevisionKey, RevisionKeyDirection) wbsNodeChangedSortKey1, (RevisionKey, RevisionKeyDirection) wbsNodeChangedSortKey2,
            (RevisionKey, RevisionKeyDirection) nameChangedSortKey1, (RevisionKey, RevisionKeyDirection) nameChangedSortKey2,
            (RevisionKey, RevisionKeyDirection) lagChangedKey1, (RevisionKey, RevisionKeyDirection) lagChangedKey2, (RevisionKey, RevisionKeyDirection) lagChangedKey3)
        {
            (gad, gae, gaf, gag, gah, gai, gaj, gak, gal, gam) = (networkKey1, networkKey2, networkKey3, calendarDefinitionKey1, calendarDefinitionKey2, calendarPrimary,
                calendarSecondary, activityTypePrimary, activityTypeSecondary, constraintPrimary);
            (gan, gao, gap, gaq, gar, gas, gat, gau, gav, gaw) = (constraintSecondary, actualStartImproperlyChangedKey1, actualStartImproperlyChangedKey2,
                actualFinishImproperlyChangedKey1, actualFinishImproperlyChangedKey2, forecastDurationChangedKey1, forecastDurationChangedKey2, suspendResumeChangedKey1,
                suspendResumeChangedKey2, externalEarlyStartChangedKey1);
            (gax, gay, gaz, gba, gbb, gbc, gbd, gbe, gbf, gbg) = (externalEarlyStartChangedKey2, externalPredecessorModifiedSortKey1, externalPredecessorModifiedSortKey2,
                wbsNodeChangedSortKey1, wbsNodeChangedSortKey2, nameChangedSortKey1, nameChangedSortKey2, lagChangedKey1, lagChangedKey2, lagChangedKey3);
        }

        /// <summary>
        /// Each property returns the field that the constructor parameter of the same name was
        /// stored in.
        /// </summary>
        public (RevisionKey, RevisionKeyDirection) NetworkKey1 => gad;
        public (RevisionKey, RevisionKeyDirection) NetworkKey2 => gae;
        public (RevisionKey, RevisionKeyDirection) NetworkKey3 => gaf;
        public (RevisionKey, RevisionKeyDirection) CalendarDefinitionKey1 => gag;
        public (RevisionKey, RevisionKeyDirection) CalendarPrimary => gai;
        public (RevisionKey, RevisionKeyDirection) CalendarSecondary => gaj;
        public (RevisionKey, RevisionKeyDirection) ActivityTypePrimary => gak;
        public (RevisionKey, RevisionKeyDirection) ActivityTypeSecondary => gal;
        public (RevisionKey, RevisionKeyDirection) ConstraintPrimary => gam;
        public (RevisionKey, RevisionKeyDirection) ConstraintSecondary => gan;
        public (RevisionKey, RevisionKeyDirection) ActualStartImproperlyChangedKey1 => gao;
        public (RevisionKey, RevisionKeyDirection) ActualStartImproperlyChangedKey2 => gap;
        public (RevisionKey, RevisionKeyDirection) ActualFinishImproperlyChangedKey1 => gaq;
        public (RevisionKey, RevisionKeyDirection) ActualFinishImproperlyChangedKey2 => gar;
        public (RevisionKey, RevisionKeyDirection) ForecastDurationChangedKey1 => gas;
        public (RevisionKey, RevisionKeyDirection) ForecastDurationChangedKey2 => gat;
        public (RevisionKey, RevisionKeyDirection) ExternalPredecessorModifiedSortKey1 => gay;
        public (RevisionKey, RevisionKeyDirection) ExternalPredecessorModifiedSortKey2 => gaz;
        public (RevisionKey, RevisionKeyDirection) WbsNodeChangedSortKey1 => gba;
        public (RevisionKey, RevisionKeyDirection) WbsNodeChangedSortKey2 => gbb;
        public (RevisionKey, RevisionKeyDirection) NameChangedSortKey1 => gbc;
        public (RevisionKey, RevisionKeyDirection) NameChangedSortKey2 => gbd;
    }

    /// <summary>The title and the five column headers of a revision group's list.</summary>
    [Serializable]
    public sealed class RevisionGroup3ColumnHeaders
    {
        internal readonly string title, column1, column2, column3, column4, column5;

        /// <summary>
        /// The title and the five headers are assigned positionally, in parameter order.
        /// </summary>
        public RevisionGroup3ColumnHeaders(string title, string column1, string column2, string column3, string column4, string column5) =>
            (this.title, this.column1, this.column2, this.column3, this.column4, this.column5) = (title, column1, column2, column3, column4, column5);
    }

    /// <summary>The nodes collectProgressEventNodes found, one buffer per thread (timelines are built on worker threads); its callers clear it.</summary>
    [ThreadStatic] static List<TimelineNode> progressEventNodesBufOfThread;
    /// <summary>
    /// Each thread allocates its list on first use. A field initializer on a thread-static field
    /// would run on only one thread, so the null-coalescing assignment is what gives every worker
    /// its own list.
    /// </summary>
    internal static List<TimelineNode> progressEventNodesBuf => progressEventNodesBufOfThread ??= new();

    /// <summary>The length of a node's bar: the larger of how far it pushed and pulled the target finish.</summary>
    internal static int pushPullBarSize(TargetFinishStats stats) => Math.Max(stats.pushed + stats.revisionPushed, stats.pulled + stats.revisionPulled);

    /// <summary>The span of a node: its own partition or instant; a group or a revision spans its event.</summary>
    static SimulationEventPartition spanOf(TimelineNode node) => node.NodeType switch
    {
        TimelineNodeType.TimelinePeriod x => x.item.partition,
        TimelineNodeType.TimelineInstant x => new SimulationEventPartition(x.item.instant, x.item.instant, 0, -1),
        TimelineNodeType.ProgressInterval x => x.item.partition,
        TimelineNodeType.ScheduleRevisedEvent x => x.item.partition,
        TimelineNodeType.EngineEvent x => x.item.partition,
        TimelineNodeType.ImproperProgressActualsEvent x => x.item.partition,
        TimelineNodeType.DurationAdjustmentsEvent x => x.item.partition,
        TimelineNodeType.ProgressActualsEvent x => x.item.partition,
        _ => spanOf(node.Parent.Value)
    };

    /// <summary>
    /// Through spanOf, a group or revision node reports the start of its nearest ancestor that has
    /// a span. A ScheduleRevision takes its span from its group, and the group from the
    /// ScheduleRevisedEvent above it.
    /// </summary>
    internal static int getStartInstant(TimelineNode node) => spanOf(node).Start_Minute;

    internal static int getFinishInstant(TimelineNode node) => spanOf(node).Finish_Minute;

    /// <summary>
    /// The point a visited node stands for: its period, the node itself if it is one of the
    /// period's event nodes, else the last of them begun at or before the instant (the first if
    /// none), and the instant.
    /// </summary>
    public static TimelineEventPtr convertToEventPtr(TimelineNodePtr ptr)
    {
        // Walk up to the period root, since only roots are stored per period.
        var root = ptr.Node;
        while (root.Parent.IsSome) root = root.Parent.Value;
        // The root must be the very node held in periodRoots. Its position there is the period
        // index used to pick that period's event nodes.
        var period = System.Array.IndexOf(ptr.timeline.periodRoots.rawArrayUnsafe, root);
        var events = ptr.timeline.timelineEventNodesByPeriod.rawArrayUnsafe[period].Events.rawArrayUnsafe;
        var idx = System.Array.IndexOf(events, ptr.Node);
        // Example: with events starting at minutes 0, 60 and 120 and a visited instant of 90, the
        // last one begun is index 1. An instant before every event makes FindLastIndex return -1,
        // which becomes 0.
        if (idx < 0) idx = Math.Max(0, System.Array.FindLastIndex(events, e => getStartInstant(e) <= ptr.VisitedInstant));
        return new TimelineEventPtr(ptr.timeline, period, idx, ptr.VisitedInstant);
    }

    /// <summary>
    /// Both ends are inclusive, so an instant on the boundary of two adjacent intervals is
    /// contained in both.
    /// </summary>
    internal static bool containsInstantInclusive(int instant, TimelineNode node) => getStartInstant(node) <= instant && instant <= getFinishInstant(node);

    /// <summary>
    /// The timeline of the simulated periods, the intervals and instants on one axis, and each
    /// period's working time on the calendar its target finish runs on (the target activity's,
    /// else the project's default, else the all-day one). Under each period's root (a
    /// TimelinePeriod) stand, in time order, its data date (a TimelineInstant holding the
    /// irregular actuals before the period), the progress intervals the scheme cuts the period
    /// into (each holding the parts of engine events in it and the progress at each instant in
    /// it), and the next data date (holding the irregular actuals after the period, the duration
    /// adjustments and the schedule revision, its revisions grouped by kind). Compressed cuts at
    /// every instant where an event starts or ends or an actual is set; Daily at each midnight;
    /// Weekly at each Sunday midnight (the week the describe functions read). Progress at an
    /// instant belongs to the interval it closes (the first at the period's start), as the
    /// simulation sets actuals at the end of the step they close.
    /// </summary>
    public static (Timeline, TimelineAggregation.TimelineIntervalsAndInstants, TypedIndexArray<ReadOnlyMemory<CalendarWorkingInterval>>) buildTimeline(
        CancellationToken token, TimelinePartitionScheme scheme, TypedIndexArray<Simulation.DiffSimulation> simulations, ScheduleCaching.CustomizedDataset dataset)
    {
        var sims = simulations.rawArrayUnsafe;
        // One cache is shared by every period, so each period's schedule revision reads and fills
        // the same cache.
        var cache = new ScheduleCaching.ScheduleInputsOutputsCache(dataset.unified.schedule, 1, 1, 1);
        // A single counter shared by all periods, so node ids are unique across the whole timeline
        // and can key nodesById.
        var nodeId = new FSharpRef<int>(0);
        var nodesById = new Dictionary<int, TimelineNode>();
        var (roots, byPeriod) = (new TimelineNode[sims.Length], new PeriodTimelineEventNodes[sims.Length]);
        var (instants, intervals, working, workingEnds) = (new List<int>(), new List<SimulationEventPartition>(), new List<CalendarWorkingInterval>(), new int[sims.Length]);
        for (var p = 0; p < sims.Length; p++)
        {
            // Cancellation is checked once before each period, so a cancel during a period's build
            // takes effect when the next period starts.
            token.ThrowIfCancellationRequested();
            var period = new PeriodTimeline(scheme, dataset, cache, sims[p], p, nodeId);
            (roots[p], byPeriod[p]) = period.Build();
            // Each period contributes its start data date. The final post data date is appended
            // after the loop, so N periods give N + 1 instants.
            instants.Add(period.dd0);
            // The spans of the period's progress interval nodes, appended in period order to one
            // flat array.
            intervals.AddRange(byPeriod[p].progressIntervals.Select(spanOf));
            period.AddWorkingIntervals(working);
            // Records the cumulative count of working intervals after each period so they can be
            // sliced per period later.
            workingEnds[p] = working.Count;
        }
        // Guarded because an empty simulation list has no last element; the result is then no
        // instants at all.
        if (sims.Length > 0) instants.Add(sims[^1].diff.post.dataDate);
        // Nodes are indexed only after every period is built, because a subtree's children are
        // filled in during Build.
        foreach (var root in roots) addById(nodesById, root);

        var memory = working.ToArray().AsMemory();
        // Each period gets the slice between the previous end and its own. For example, ends [3,
        // 5] give period 0 the range [0..3] and period 1 the range [3..5], all sharing one backing
        // array.
        var workingByPeriod = workingEnds.Select((end, p) => (ReadOnlyMemory<CalendarWorkingInterval>)memory[(p == 0 ? 0 : workingEnds[p - 1])..end]).ToArray();
        // The largest bar over every node, used as the common scale; an empty timeline yields 0.
        var maxPushPullSize = nodesById.Values.Select(pushPullSizeOf).DefaultIfEmpty(0).Max();
        return (new Timeline(new TypedIndexArray<TimelineNode>(roots), new TypedIndexArray<PeriodTimelineEventNodes>(byPeriod), nodesById, scheme, maxPushPullSize),
            new TimelineAggregation.TimelineIntervalsAndInstants(instants.ToArray(), intervals.ToArray()), new TypedIndexArray<ReadOnlyMemory<CalendarWorkingInterval>>(workingByPeriod));
    }

    /// <summary>The timeline's nodes added to the list box, none collapsed.</summary>
    internal static void addToListBox(Controls.SuperListBoxController listBox, Timeline timeline) =>
        addToListBox(listBox, IsCollapsedChoice.NoNodesAreCollapsed, null, timeline);

    /// <summary>
    /// Depth-first over the tree. Dictionary.Add throws on a repeated id, so the shared counter's
    /// uniqueness is required here.
    /// </summary>
    static void addById(Dictionary<int, TimelineNode> nodesById, TimelineNode node)
    {
        nodesById.Add(node.Id, node);
        foreach (var child in node.Children) addById(nodesById, child);
    }

    /// <summary>
    /// Node types without a bar, such as instants, revision groups and revisions, count as 0 toward
    /// the maximum.
    /// </summary>
    static int pushPullSizeOf(TimelineNode node) => node.NodeType switch
    {
        TimelineNodeType.TimelinePeriod x => x.item.pushPullSize,
        TimelineNodeType.ProgressInterval x => x.item.pushPullSize,
        TimelineNodeType.ScheduleRevisedEvent x => x.item.pushPullSize,
        TimelineNodeType.EngineEvent x => x.item.pushPullSize,
        TimelineNodeType.ImproperProgressActualsEvent x => x.item.pushPullSize,
        TimelineNodeType.DurationAdjustmentsEvent x => x.item.pushPullSize,
        TimelineNodeType.ProgressActualsEvent x => x.item.pushPullSize,
        _ => 0
    };

    /// <summary>
    /// Pairs each string with its emphasis, in the order given.
    /// </summary>
    static TextFragment[] text(params (string, TextFragmentEmphasis)[] parts) => parts.Select(p => new TextFragment(p.Item1, p.Item2)).ToArray();

    /// <summary>
    /// Passes the same fragments for both texts, with no value between them.
    /// </summary>
    static TimelineNodeDescription describe(TextFragment[] fragments) => new(fragments, null, fragments);

    /// <summary>The timeline of one period (see buildTimeline).</summary>
    sealed class PeriodTimeline
    {
        /// <summary>
        /// A shared empty child list for leaf nodes, so leaves allocate no list of their own.
        /// </summary>
        static readonly IReadOnlyList<TimelineNode> none = System.Array.Empty<TimelineNode>();
        readonly TimelinePartitionScheme scheme;
        readonly ScheduleCaching.CustomizedDataset dataset;
        readonly ScheduleCaching.ScheduleInputsOutputsCache cache;
        readonly Simulation.DiffSimulation sim;
        readonly FSharpRef<int> nodeId;
        /// <summary>
        /// The simulation's streamed events. Every event index in this class, including partition
        /// event ranges, indexes this array.
        /// </summary>
        readonly Simulation.SimulationEvent[] events;
        /// <summary>The target finish before each event, and after the last.</summary>
        readonly int[] targetFinishBefore;
        /// <summary>
        /// progressStart..progressEnd is a half-open range of event indices, the events the
        /// progress intervals cover.
        /// </summary>
        readonly int periodId, progressStart, progressEnd;
        /// <summary>
        /// The pre and post data dates in minutes, bounding the period. buildTimeline reads dd0 for
        /// its instants.
        /// </summary>
        internal readonly int dd0, dd1;
        /// <summary>
        /// Event nodes in creation order. convertToEventPtr relies on this order when it searches
        /// by start instant.
        /// </summary>
        readonly List<TimelineNode> eventNodes = new();

        internal PeriodTimeline(TimelinePartitionScheme scheme, ScheduleCaching.CustomizedDataset dataset, ScheduleCaching.ScheduleInputsOutputsCache cache,
            Simulation.DiffSimulation sim, int periodId, FSharpRef<int> nodeId)
        {
            (this.scheme, this.dataset, this.cache, this.sim, this.periodId, this.nodeId) = (scheme, dataset, cache, sim, periodId, nodeId);
            (dd0, dd1) = (sim.diff.pre.dataDate, sim.diff.post.dataDate);
            events = sim.streamedIrregularActuals.rawArrayUnsafe;
            // Prefix sums of the event amounts, one longer than the events. For example, an
            // initial finish of 1000 and amounts +20 and -5 give [1000, 1020, 1015].
            targetFinishBefore = new int[events.Length + 1];
            targetFinishBefore[0] = sim.initialTargetFinish;
            for (var e = 0; e < events.Length; e++) targetFinishBefore[e + 1] = targetFinishBefore[e] + events[e].amount;
            // The events of the progress, between the turns of the forward pass to SDA and back.
            (progressStart, progressEnd) = (sim.sdaRangeStartInclusive + 1, sim.sdaRangeEndExclusive);
        }

        /// <summary>
        /// Minutes past the schedule's base date, as a date and time.
        /// </summary>
        DateTime dt(int instant) => dataset.unified.schedule.baseDate.AddMinutes(instant);

        /// <summary>
        /// The inverse of dt; fractional minutes are truncated.
        /// </summary>
        int minute(DateTime t) => (int)(t - dataset.unified.schedule.baseDate).TotalMinutes;

        /// <summary>
        /// The counter is incremented before use, so the first id is 1. A node's index is its
        /// position among its siblings before it is added, or periodId for a root that has no
        /// siblings list. The children list is passed by reference and may still be filled after
        /// the node is created.
        /// </summary>
        TimelineNode node(TimelineNodeType type, TimelineNode parent, List<TimelineNode> siblings, IReadOnlyList<TimelineNode> children)
        {
            nodeId.contents = nodeId.contents + 1;
            var n = new TimelineNode(nodeId.contents, type, parent == null ? FSharpValueOption<TimelineNode>.ValueNone : FSharpValueOption<TimelineNode>.NewValueSome(parent),
                siblings == null ? periodId : siblings.Count, children);
            siblings?.Add(n);
            return n;
        }

        /// <summary>What one event moved the target finish by; a revision's move counts as the revision's.</summary>
        TargetFinishStats eventStats(int e)
        {
            var (amount, isRevision) = (events[e].amount, events[e].detail.IsScheduleRevision);
            // Splits the signed amount into push and pull. For example, -30 gives push 0 and pull
            // 30, and those land in the revision fields when the event is the schedule revision.
            var (push, pull) = (Math.Max(amount, 0), Math.Max(-amount, 0));
            return isRevision ? new TargetFinishStats(targetFinishBefore[e], 0, push, 0, pull, amount) : new TargetFinishStats(targetFinishBefore[e], push, 0, pull, 0, amount);
        }

        SimulationEventPartition eventPartition(int e) => new(events[e].go_instant, events[e].end_instant, e, e);

        /// <summary>The instants the scheme cuts the period at, with its data dates.</summary>
        int[] boundaries(IEnumerable<int> progressInstants)
        {
            // The data dates are always cuts, so the first and last boundaries are dd0 and dd1 and
            // there is at least one interval.
            var cuts = new SortedSet<int> { dd0, dd1 };
            if (scheme.Tag == TimelinePartitionScheme.Tags.Compressed)
            {
                // In Compressed mode every progress event's start and end become cuts, so no event
                // partly fills an interval.
                for (var e = progressStart; e < progressEnd; e++) cuts.UnionWith(new[] { events[e].go_instant, events[e].end_instant });
                // Instants where actuals are set or recoveries happen become cuts too, so each
                // becomes an interval's end.
                cuts.UnionWith(progressInstants);
            }
            else
            {
                // Starts at the midnight after dd0's day, stopping before dd1. For example, dd0 on
                // Monday at 08:00 and dd1 a week later at 08:00 give seven midnights under Daily
                // and only the Sunday midnight under Weekly.
                for (var day = dt(dd0).Date.AddDays(1); minute(day) < dd1; day = day.AddDays(1))
                {
                    if (scheme.Tag == TimelinePartitionScheme.Tags.Daily || day.DayOfWeek == DayOfWeek.Sunday) cuts.Add(minute(day));
                }
            }
            // Event instants may fall outside the period, so cuts are clipped to [dd0, dd1]. The
            // SortedSet yields them in ascending order, which closedBy's binary search needs.
            return cuts.Where(t => dd0 <= t && t <= dd1).ToArray();
        }

        /// <summary>The interval an instant closes: the one with start &lt; t &lt;= finish, the first for the period's start.</summary>
        static int closedBy(int[] cuts, int t)
        {
            var j = System.Array.BinarySearch(cuts, t);
            // For cuts [0, 60, 120]: t = 60 is found at index 1, giving interval 0 (0..60); t = 90
            // gives ~j = 2, so interval 1. t = 0 gives max(0, -1) = 0, and t = 120 gives 1.
            return Math.Max(0, (j < 0 ? ~j : j) - 1);
        }

        internal (TimelineNode, PeriodTimelineEventNodes) Build()
        {
            // The period's own partition covers every event of the simulation, not just the
            // progress range.
            var periodEvents = new SimulationEventPartition(dd0, dd1, 0, events.Length - 1);
            var periodStats = periodTargetFinishStats();
            // Periods are shown 1-based, followed by the short text of the whole period's events.
            var periodText = text(($"Period {periodId + 1}  ", TextFragmentEmphasis.Strong)).Concat(describeEventSpan(periodEvents, dt(dd0), dt(dd1)).Item1.shortText).ToArray();
            var periodChildren = new List<TimelineNode>();
            // A root has no parent and no siblings list, so its index is periodId. Its children
            // list is filled by the steps below in time order.
            var root = node(TimelineNodeType.NewTimelinePeriod(new TimelinePeriodProps(periodId, periodEvents, periodStats, pushPullBarSize(periodStats), describe(periodText))), null, null, periodChildren);

            var startChildren = new List<TimelineNode>();
            // The true flag marks the period's start data date; the finish instant below passes
            // false.
            var start = node(TimelineNodeType.NewTimelineInstant(new TimelineInstantProps(periodId, dd0, true,
                describe(text(("Data date ", TextFragmentEmphasis.Medium)).Concat(Shared.Helpers.getNiceDateTimeFragments(dt(dd0))).ToArray()))), root, periodChildren, startChildren);
            // Actuals from the event at irregular_actuals_index appear under the start data date,
            // if there are any.
            addIrregularActuals(start, startChildren, sim.irregular_actuals_index);

            // Progress is gathered before the cuts because Compressed mode cuts at its instants.
            var progress = progressAt();
            var cuts = boundaries(progress.Keys);
            var (intervals, intervalChildren) = addIntervals(root, periodChildren, cuts);
            // One queue per interval. Nodes are created only after sorting, so their ids and
            // sibling indices follow time order.
            var pending = intervals.Select(_ => new List<(int start, int finish, TimelineNodeType type)>()).ToArray();
            addEngineEvents(intervals, pending);
            addProgress(intervals, progress, pending);
            for (var i = 0; i < intervals.Length; i++)
            {
                // OrderBy and ThenBy are stable, so entries with equal start and finish keep
                // insertion order: engine events before the progress at the same instant.
                foreach (var child in pending[i].OrderBy(x => x.start).ThenBy(x => x.finish)) eventNodes.Add(node(child.type, intervals[i], intervalChildren[i], none));
            }

            var finishChildren = new List<TimelineNode>();
            var finish = node(TimelineNodeType.NewTimelineInstant(new TimelineInstantProps(periodId, dd1, false,
                describe(text(("Next data date ", TextFragmentEmphasis.Medium)).Concat(Shared.Helpers.getNiceDateTimeFragments(dt(dd1))).ToArray()))), root, periodChildren, finishChildren);
            // Actuals from the event at groupedActualsHereInclusiveLowerBound appear under the
            // next data date.
            addIrregularActuals(finish, finishChildren, sim.groupedActualsHereInclusiveLowerBound);
            // The cast requires the event at durations_adjustments_index to be a duration
            // adjustments event.
            var adjustments = ((Simulation.SimulationEventDetail.DurationAdjustments)events[sim.durations_adjustments_index].detail).Item;
            if (adjustments.Length > 0)
            {
                var e = sim.durations_adjustments_index;
                // The node is built with its position in eventNodes and in finishChildren, then
                // appended to finishChildren on the next line.
                eventNodes.Add(createDurationAdjustmentsNode(dataset.unified.schedule, none, nodeId, eventNodes.Count, periodId, eventPartition(e), eventStats(e), finish, finishChildren.Count,
                    sim.diff.pre, sim.diff.post, adjustments));
                finishChildren.Add(eventNodes[^1]);
            }
            // The schedule revision comes last under the next data date, after the actuals and the
            // duration adjustments.
            addScheduleRevision(finish, finishChildren);

            // The start and finish data-date nodes are returned alongside the event nodes and the
            // intervals.
            return (root, new PeriodTimelineEventNodes(new TypedIndexArray<TimelineNode>(eventNodes.ToArray()), intervals, new[] { start, finish }));
        }

        /// <summary>The period's moves of the target finish: the schedule revision's apart from the rest.</summary>
        TargetFinishStats periodTargetFinishStats()
        {
            // Every event of the period counts, including the schedule revision, whose move is
            // kept in the revision fields.
            var stats = Enumerable.Range(0, events.Length).Select(eventStats).ToArray();
            return new TargetFinishStats(sim.initialTargetFinish, stats.Sum(s => s.pushed), stats.Sum(s => s.revisionPushed), stats.Sum(s => s.pulled),
                stats.Sum(s => s.revisionPulled), stats.Sum(s => s.net));
        }

        void addIrregularActuals(TimelineNode parent, List<TimelineNode> siblings, int e)
        {
            var actuals = ((Simulation.SimulationEventDetail.IrregularActuals)events[e].detail).Item;
            // Nothing is added when there are neither irregular starts nor finishes.
            if (actuals.irregularActualStarts.Length + actuals.irregularActualFinishes.Length == 0) return;
            // The node takes its next index in eventNodes and its position among the parent's
            // children, then is appended to both.
            eventNodes.Add(createIrregularActualsNode(dataset.unified.schedule, none, nodeId, eventNodes.Count, periodId, eventPartition(e), eventStats(e), parent, siblings.Count,
                sim.diff.pre, sim.diff.post, actuals));
            siblings.Add(eventNodes[^1]);
        }

        /// <summary>
        /// The progress intervals with the progress events each holds: an engine event in each
        /// interval its span overlaps, a recovery event in the interval its instant closes.
        /// </summary>
        (TimelineNode[], List<TimelineNode>[]) addIntervals(TimelineNode root, List<TimelineNode> siblings, int[] cuts)
        {
            // n cuts bound n - 1 intervals; first and last start at sentinels that any event
            // replaces.
            var n = cuts.Length - 1;
            var (first, last) = (Enumerable.Repeat(int.MaxValue, n).ToArray(), Enumerable.Repeat(-1, n).ToArray());
            for (var e = progressStart; e < progressEnd; e++)
            {
                var (go, end) = (events[e].go_instant, events[e].end_instant);
                // A zero-length event goes to the interval its instant closes. Otherwise go + 1
                // keeps an event starting on a cut out of the interval ending there. With cuts [0,
                // 60, 120], go 60 and end 120 give interval 1 only, while go 30 and end 90 give
                // 0..1. The cap stops go + 1 past the last cut from returning n.
                var (from, to) = go == end ? (closedBy(cuts, go), closedBy(cuts, go)) : (Math.Min(n - 1, closedBy(cuts, go + 1)), closedBy(cuts, end));
                for (var i = from; i <= to; i++) (first[i], last[i]) = (Math.Min(first[i], e), Math.Max(last[i], e));
            }
            // Walking backwards, each empty interval is given an empty range. For example, with
            // progressEnd 10 an empty last interval becomes (10, 9), so targetFinishBefore[first]
            // still reads the finish at that point.
            for (int i = n - 1, next = progressEnd; i >= 0; i--)
            {
                // An interval without events holds an empty range just before the next event.
                if (last[i] < 0) (first[i], last[i]) = (next, next - 1);
                next = first[i];
            }
            var (intervals, children) = (new TimelineNode[n], new List<TimelineNode>[n]);
            for (var i = 0; i < n; i++)
            {
                var partition = new SimulationEventPartition(cuts[i], cuts[i + 1], first[i], last[i]);
                // The stats start from the target finish before the interval's first event; for an
                // empty interval, that is the next event's.
                var stats = computeTargetFinishStats(sim, targetFinishBefore[first[i]], partition);
                var (description, durationType) = describeEventSpan(partition, dt(cuts[i]), dt(cuts[i + 1]));
                children[i] = new List<TimelineNode>();
                intervals[i] = node(TimelineNodeType.NewProgressInterval(new ProgressIntervalProps(periodId, partition, stats, pushPullBarSize(stats), description, durationType)), root, siblings, children[i]);
            }
            return (intervals, children);
        }

        /// <summary>Each engine event's part in each interval of its span.</summary>
        void addEngineEvents(TimelineNode[] intervals, List<(int, int, TimelineNodeType)>[] pending)
        {
            for (var i = 0; i < intervals.Length; i++)
            {
                var span = spanOf(intervals[i]);
                // Only events in the interval's range can overlap it. An event spanning several
                // intervals is visited once in each and gets one node per interval.
                for (var e = span.Event_idx_start; e <= span.Event_idx_end; e++)
                {
                    // Only engine events get nodes here; recoveries appear with the progress in
                    // addProgress.
                    if (events[e].detail.Tag != Simulation.SimulationEventDetail.Tags.EngineEvent) continue;
                    // The event is clipped to the interval, so each part shows only its share.
                    var part = new SimulationEventPartition(Math.Max(span.Start_Minute, events[e].go_instant), Math.Min(span.Finish_Minute, events[e].end_instant), e, e);
                    // A zero-length event keeps its own instant, since clipping could not move it.
                    if (events[e].go_instant == events[e].end_instant) part = eventPartition(e);
                    var stats = computeTargetFinishStats(sim, targetFinishBefore[e], part);
                    // The simulation's events between its switch to SDA and its switch back to P6
                    // (ForwardPassModeChangedTo) ran in SDA, as playing the simulation back does.
                    var mode = sim.sdaRangeStartInclusive <= e && e < sim.sdaRangeEndExclusive ? ForwardPassMode.SDA : ForwardPassMode.P6;
                    // Each part is queued with its start and finish for sorting before its node is
                    // created.
                    pending[i].Add((part.Start_Minute, part.Finish_Minute, TimelineNodeType.NewEngineEvent(new EngineEventProps(periodId, part, stats, pushPullBarSize(stats),
                        describeEventSpan(part, dt(part.Start_Minute), dt(part.Finish_Minute)).Item1, mode))));
                }
            }
        }

        /// <summary>The actual starts and finishes the simulation set, and its recoveries, by instant.</summary>
        SortedDictionary<int, (List<int> starts, List<int> finishes)> progressAt()
        {
            // Keys are instants in ascending order; each holds the activities whose actual start
            // or finish was set there.
            var progress = new SortedDictionary<int, (List<int> starts, List<int> finishes)>();
            (List<int> starts, List<int> finishes) at(int instant) => progress.TryGetValue(instant, out var p) ? p : progress[instant] = (new List<int>(), new List<int>());
            // The top bit of an instant marks a synthetic actual.
            foreach (var c in sim.hotSimulation.actualStartChanges.Concat(sim.earlyActualStartChanges)) at(c.instant & int.MaxValue).starts.Add(c.activity);
            // Finishes are masked and grouped like starts; the same instant may hold both.
            foreach (var c in sim.hotSimulation.actualFinishChanges.Concat(sim.earlyActualFinishChanges)) at(c.instant & int.MaxValue).finishes.Add(c.activity);
            for (var e = progressStart; e < progressEnd; e++)
            {
                // Recovery instants get an entry with empty lists, so they still yield a progress
                // node, labelled Progress.
                if (events[e].detail.Tag == Simulation.SimulationEventDetail.Tags.Recovery) at(events[e].go_instant);
            }
            return progress;
        }

        /// <summary>
        /// The progress at each instant, with the recovery events there (recorded after the
        /// actuals they follow from), in the interval the instant closes.
        /// </summary>
        void addProgress(TimelineNode[] intervals, SortedDictionary<int, (List<int> starts, List<int> finishes)> progress, List<(int, int, TimelineNodeType)>[] pending)
        {
            // Activity codes name the activities in each progress label.
            var codes = dataset.unified.schedule.network.activityCodes.rawArrayUnsafe;
            foreach (var (t, (starts, finishes)) in progress)
            {
                // The buffer is appended to during the search, so it is cleared before each
                // instant.
                progressEventNodesBuf.Clear();
                collectProgressEventNodes(t, intervals, 0, intervals.Length - 1);
                // Picks the matched interval whose start is before t, which is the one t closes.
                // At the period start no interval starts earlier, so the first match is used.
                var interval = progressEventNodesBuf.FirstOrDefault(x => getStartInstant(x) < t) ?? progressEventNodesBuf[0];
                var first = progressStart;
                while (first < progressEnd && events[first].go_instant < t) first++;
                var last = first - 1;
                while (last + 1 < progressEnd && events[last + 1].go_instant == t && events[last + 1].detail.Tag == Simulation.SimulationEventDetail.Tags.Recovery) last++;
                var partition = new SimulationEventPartition(t, t, first, last);
                var stats = computeTargetFinishStats(sim, targetFinishBefore[first], partition);
                var fragments = Shared.Helpers.getNiceDateTimeFragments(dt(t)).ToList();
                // Only non-empty lists add a label, so an instant with both starts and finishes
                // shows both.
                foreach (var (label, acts) in new[] { ("  Actual Start ", starts), ("  Actual Finish ", finishes) }.Where(x => x.Item2.Count > 0))
                {
                    fragments.AddRange(text((label, TextFragmentEmphasis.Medium), (string.Join(", ", acts.Select(a => codes[a])), TextFragmentEmphasis.None)));
                }
                if (starts.Count + finishes.Count == 0) fragments.AddRange(text(("  Progress", TextFragmentEmphasis.Medium)));
                // The node is queued in the chosen interval, at t for both start and finish.
                pending[System.Array.IndexOf(intervals, interval)].Add((t, t, TimelineNodeType.NewProgressActualsEvent(new ProgressActualsProps(periodId, partition, starts.ToArray(),
                    finishes.ToArray(), stats, pushPullBarSize(stats), describe(fragments.ToArray())))));
            }
        }

        /// <summary>
        /// The schedule revision at the period's end: the next update's revisions, grouped by
        /// kind, each with the float of its activity before (the simulation before the revision)
        /// and after (the next update's own schedule).
        /// </summary>
        void addScheduleRevision(TimelineNode parent, List<TimelineNode> siblings)
        {
            // The revisions between this period's update and the next.
            var diffed = dataset.diffed.diffs.rawArrayUnsafe[periodId];
            var (network, pre, post) = (dataset.unified.schedule.network, sim.diff.pre, sim.diff.post);
            // Before floats come from the simulation just before event gjn, the revision itself.
            // The using disposes those outputs when the method returns.
            using var before = cache.getOutputs(dataset, new Simulation.SimulationPtr(sim, FSharpValueOption<int>.NewValueSome(sim.gjn - 1), dd1));
            // After floats come from the next update's own schedule inputs.
            var after = cache.createUpdatedOutputs(dataset, sim, cache.createScheduleInputs(dataset, post.projectId));
            // An activity missing from a snapshot gets int.MaxValue instead of a float.
            int floatIn(Types.ScheduleSnapshot s, ScheduleCalculationOutputs o, int a) => s.activityExists.rawArrayUnsafe[a] ? o.backwardPass.actFinishTotalFloats.rawArrayUnsafe[a] : int.MaxValue;
            bxc<int, int, T> annotate<T>(T e, int a) => new(e, floatIn(pre, before.outputs, a), floatIn(post, after, a));
            // The name comes from post when the activity still exists, else from pre, so removed
            // activities keep their names.
            string name(int a) => network.activityNames.rawArrayUnsafe[(post.activityExists.rawArrayUnsafe[a] ? post : pre).activityName.rawArrayUnsafe[a]];
            TextFragment[] activityText(int a) => text((network.activityCodes.rawArrayUnsafe[a], TextFragmentEmphasis.Strong), ("  " + name(a), TextFragmentEmphasis.None));
            (AnnotatedSyntheticEvent, TextFragment[]) of<T>(T e, int a, Func<bxc<int, int, T>, AnnotatedSyntheticEvent> annotated) => (annotated(annotate(e, a)), activityText(a));
            var rels = network.unifiedRels.rawArrayUnsafe;
            var (calendars, wbs) = (dataset.unified.schedule.calendars, dataset.unified.schedule.wbs);
            // A batch inverts a relationship when the other side of the revision holds the link the other way round.
            var linksBy = diffed.changes.ToLookup(c => c.isAddition, c => c.relationships.Select(r => (rels[r].predActId, rels[r].succActId))).ToDictionary(g => g.Key, g => g.SelectMany(x => x).ToHashSet());
            // Counts the batch's relationships whose reverse link appears on the opposite side.
            // For example, removing A→B and adding B→A gives each batch a count of 1, so both go
            // under Relationship Inversions rather than Relationship Changes.
            int inverted(ScheduleStructure.StructureChangeBatch c) => linksBy.TryGetValue(!c.isAddition, out var other) ? c.relationships.Count(r => other.Contains((rels[r].succActId, rels[r].predActId))) : 0;
            // Lists each relationship as predecessor code - successor code after Added or Removed.
            TextFragment[] batchText(ScheduleStructure.StructureChangeBatch c) => text((c.isAddition ? "Added  " : "Removed  ", TextFragmentEmphasis.Medium),
                (string.Join(", ", c.relationships.Select(r => network.activityCodes[rels[r].predActId] + " - " + network.activityCodes[rels[r].succActId])), TextFragmentEmphasis.None));
            TextFragment[] wbsText(int node, string prefix, string name) => text((prefix, TextFragmentEmphasis.Medium), (wbs.nodes.rawArrayUnsafe[node].fullCode, TextFragmentEmphasis.Strong), ("  " + name, TextFragmentEmphasis.None));
            string wbsName(Types.ScheduleSnapshot s, int node) => wbs.names.rawArrayUnsafe[s.wbsNodeName.rawArrayUnsafe[node]];
            // An absent calendar shows as [none].
            string calendarName(FSharpValueOption<int> c) => c.IsSome ? calendars.items.rawArrayUnsafe[c.Value].name : "[none]";
            // Yields one entry when the option changed and none otherwise.
            IEnumerable<(AnnotatedSyntheticEvent, TextFragment[])> option<T>(FSharpValueOption<T> e, Func<T, AnnotatedSyntheticEvent> annotated, Func<T, string> label) =>
                e.IsSome ? new[] { (annotated(e.Value), text((label(e.Value), TextFragmentEmphasis.Medium))) } : System.Array.Empty<(AnnotatedSyntheticEvent, TextFragment[])>();
            // The group order here is the display order. A structure change is annotated with the
            // floats of its first relationship's successor, or of its first activity when it has
            // no relationships. A calendar edit is annotated with how many activities in post use
            // that calendar.
            var groups = new (SyntheticEventKind, string, IEnumerable<(AnnotatedSyntheticEvent, TextFragment[])>)[]
            {
                (SyntheticEventKind.StructureChangedKind, "Relationship Changes", diffed.changes.Where(c => inverted(c) == 0).Select(c => (AnnotatedSyntheticEvent.NewAnnotatedStructureChanged(annotate(new StructureChangedEvent(c),
                    c.relationships.Length > 0 ? rels[c.relationships[0]].succActId : c.activities[0])), batchText(c)))),
                (SyntheticEventKind.StructureChangedWithInversionKind, "Relationship Inversions", diffed.changes.Where(c => inverted(c) > 0).Select(c =>
                    (AnnotatedSyntheticEvent.NewAnnotatedStructureChangedWithInversion(new Annotation<StructureChangedEvent, int>(new StructureChangedEvent(c), inverted(c))), batchText(c)))),
                (SyntheticEventKind.CalendarEditedKind, "Calendar Definition Changes", diffed.calendarsEdited.Select(e => (AnnotatedSyntheticEvent.NewAnnotatedCalendarEdited(new Annotation<CalendarEditedEvent, int>(e,
                    Enumerable.Range(0, network.numActivities).Count(a => post.activityExists.rawArrayUnsafe[a] && post.activityCalendarId.rawArrayUnsafe[a] == e.calendarIdx))),
                    text((calendars.items.rawArrayUnsafe[e.calendarIdx].name, TextFragmentEmphasis.Strong))))),
                (SyntheticEventKind.CalendarReassignedKind, "Calendar Reassignments", diffed.calendarsReassigned.Select(e => of(e, e.activityIdx, AnnotatedSyntheticEvent.NewAnnotatedCalendarReassigned))),
                (SyntheticEventKind.ActivityTypeChangedKind, "Activity Type Changes", diffed.activityTypesChanged.Select(e => of(e, e.activity, AnnotatedSyntheticEvent.NewAnnotatedActivityTypeChanged))),
                (SyntheticEventKind.ConstraintChangedKind, "Constraint Changes", diffed.constraintsChanged.Select(e => of(e, e.activity, AnnotatedSyntheticEvent.NewAnnotatedConstraintChanged))),
                (SyntheticEventKind.ActualStartImproperlyChangedKind, "Actual Start Changes",
                    diffed.actualStartsImproperlyChanged.Select(e => of(e, e.activityIdx, AnnotatedSyntheticEvent.NewAnnotatedActualStartImproperlyChanged))),
                (SyntheticEventKind.ActualFinishImproperlyChangedKind, "Actual Finish Changes",
                    diffed.actualFinishesImproperlyChanged.Select(e => of(e, e.activityIdx, AnnotatedSyntheticEvent.NewAnnotatedActualFinishImproperlyChanged))),
                (SyntheticEventKind.ForecastDurationChangedKind, "Remaining Duration Changes", diffed.forecastDurationsChanged.Select(e => of(e, e.activityIndex,
                    x => AnnotatedSyntheticEvent.NewAnnotatedForecastDurationChanged(new bvd<int, int, ForecastDurationChangedEvent>(x.@event, x.beforeFloat, x.afterFloat))))),
                (SyntheticEventKind.SuspendResumeChangedKind, "Suspend/Resume Changes", diffed.suspendResumeChanged.Select(e => of(e, e.activity, AnnotatedSyntheticEvent.NewAnnotatedSuspendResumeChanged))),
                (SyntheticEventKind.ActivityWbsNodeChangedKind, "WBS Assignment Changes", diffed.wbsNodeChanged.Select(e => of(e, e.activityOid, AnnotatedSyntheticEvent.NewAnnotatedActivityWbsNodeChanged))),
                (SyntheticEventKind.ActivityNameChangedKind, "Name Changes", diffed.nameChanged.Select(e => of(e, e.activity,
                    x => AnnotatedSyntheticEvent.NewAnnotatedActivityNameChanged(new bvd<int, int, ActivityNameChangedEvent>(x.@event, x.beforeFloat, x.afterFloat))))),
                (SyntheticEventKind.ActivityExternalEarlyStartChangedKind, "External Early Start Changes",
                    diffed.externalEarlyStartChanged.Select(e => of(e, e.activity, AnnotatedSyntheticEvent.NewAnnotatedActivityExternalEarlyStartChanged))),
                (SyntheticEventKind.ActivityExternalPredecessorModifiedKind, "External Predecessor Changes",
                    diffed.externalRelationshipsModified.Select(e => of(e, e.activityOid, AnnotatedSyntheticEvent.NewAnnotatedActivityExternalPredecessorModified))),
                (SyntheticEventKind.LagChangedKind, "Lag Changes", diffed.lagChanged.Select(e => of(e, e.succActId, AnnotatedSyntheticEvent.NewAnnotatedLagChanged))),
                (SyntheticEventKind.WbsNodeAddedOrRemovedKind, "WBS Nodes Added/Removed", diffed.wbsNodesAddedOrRemoved.Select(e => (AnnotatedSyntheticEvent.NewAnnotatedWbsNodeAddedOrRemoved(e),
                    wbsText(e.wbsNode, e.isAdded ? "Added  " : "Removed  ", wbsName(e.isAdded ? post : pre, e.wbsNode))))),
                (SyntheticEventKind.WbsNodeNameChangedKind, "WBS Node Name Changes", diffed.wbsNodeNamesChanged.Select(e => (AnnotatedSyntheticEvent.NewAnnotatedWbsNodeNameChanged(e),
                    wbsText(e.wbsNode, "", wbs.names.rawArrayUnsafe[e.beforeName] + " → " + wbs.names.rawArrayUnsafe[e.afterName])))),
                (SyntheticEventKind.SchedulingOptionChangedKind, "Scheduling Options", option(diffed.startToStartLagModeChanged, AnnotatedSyntheticEvent.NewAnnotatedStartToStartLagModeChanged,
                        e => $"Start-to-Start Lag: {e.beforeMode} → {e.afterMode}")
                    .Concat(option(diffed.externalRelationshipsChanged, AnnotatedSyntheticEvent.NewAnnotatedAreExternalRelationshipsActiveChanged, e => $"External Relationships: {(e.afterActive ? "Active" : "Ignored")}"))
                    .Concat(option(diffed.progressedSchedulingModeChanged, AnnotatedSyntheticEvent.NewAnnotatedProgressedSchedulingModeChanged, e => $"Progressed Activities: {e.beforeMode} → {e.afterMode}"))
                    .Concat(option(diffed.lagCalendarModeChanged, AnnotatedSyntheticEvent.NewAnnotatedLagCalendarModeChanged, e => $"Lag Calendar: {e.beforeMode} → {e.afterMode}"))
                    .Concat(option(diffed.defaultCalendarChanged, AnnotatedSyntheticEvent.NewAnnotatedProjectDefaultCalendarChanged,
                        e => $"Default Calendar: {calendarName(e.beforeCalendarId)} → {calendarName(e.afterCalendarId)}"))),
            }.Select(g => (kind: g.Item1, label: g.Item2, revisions: g.Item3.ToArray())).Where(g => g.revisions.Length > 0).ToArray();
            // Without any revision the period gets no Schedule Revised node.
            if (groups.Length == 0) return;

            // gjn is the index of the revision event, giving the node its partition and its
            // target-finish stats.
            var e = sim.gjn;
            // The count in the title is the total over all groups.
            var (stats, count, children) = (eventStats(e), groups.Sum(g => g.revisions.Length), new List<TimelineNode>());
            eventNodes.Add(node(TimelineNodeType.NewScheduleRevisedEvent(new ScheduleRevisedEventProps(periodId, 0, eventPartition(e), stats, pushPullBarSize(stats),
                describe(text(("Schedule Revised", TextFragmentEmphasis.Medium), ($" ({count})", TextFragmentEmphasis.None))))), parent, siblings, children));
            foreach (var (kind, label, revisions) in groups)
            {
                var groupChildren = new List<TimelineNode>();
                // Each group hangs under the Schedule Revised node just added to eventNodes.
                var group = node(TimelineNodeType.NewScheduleRevisionGroup(new ScheduleRevisionGroupProps(periodId, kind, revisions.Length,
                    describe(text((label, TextFragmentEmphasis.Medium), ($" ({revisions.Length})", TextFragmentEmphasis.None))))), eventNodes[^1], children, groupChildren);
                // Revisions are leaves and are not added to eventNodes, so convertToEventPtr
                // resolves them through their ancestors.
                foreach (var (revision, revisionText) in revisions) node(TimelineNodeType.NewScheduleRevision(new ScheduleRevisionProps(periodId, revision, describe(revisionText))), group, groupChildren, none);
            }
        }

        /// <summary>The working time of the period on the calendar of its target finish.</summary>
        internal void AddWorkingIntervals(List<CalendarWorkingInterval> working)
        {
            var (pre, calendars) = (sim.diff.pre, dataset.unified.schedule.calendars);
            // The calendar is the backward pass target activity's. Without a target activity it is
            // the project default, or else the calendar's dummy fallback.
            var calendarId = sim.giz.backwardPassTarget is Engine.BackwardPassTarget.Activity target ? pre.activityCalendarId.rawArrayUnsafe[target.Item]
                : pre.defaultCalendarId.IsSome ? pre.defaultCalendarId.Value : calendars.dummyCalendarId;
            // Uses the processed calendar of the version the pre snapshot holds for that calendar.
            var calendar = calendars.processedCalendars.rawArrayUnsafe[pre.calendarVersion.rawArrayUnsafe[calendarId].processedId];
            // Steps from dd0 one working stretch at a time, adding each stretch as an interval.
            for (var t = dd0; ;)
            {
                // start is the real-time instant the calendar maps t's working time back to.
                var start = calendar.ToRealTimeStart(calendar.ToWorkingTime(t));
                // A stretch beginning at or after dd1 lies outside the period, so the walk ends.
                if (start >= dd1) return;
                var length = calendar.GetRealTimeDistanceToNextNonworkingPeriod(start);
                // int.MaxValue means no nonworking period follows, so the stretch runs to dd1.
                // Otherwise it is clipped to dd1. For example, start 480 and length 540 give [480,
                // 1020], and the next step begins at 1020.
                t = length == int.MaxValue ? dd1 : Math.Min(dd1, start + length);
                working.Add(new CalendarWorkingInterval(start, t));
            }
        }
    }
}
