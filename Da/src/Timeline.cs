using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using UtilFs.Collections;
using Da.Shared;

namespace Da
{
    // The timeline (TimelineModule.buildTimeline): a tree of nodes per period. Instants are
    // minutes from the dataset's base date. Fields read under a short generated name are declared
    // under that name.

    /// <summary>
    /// A span of a period's simulation, [Start_Minute, Finish_Minute], with the simulation events
    /// it holds, Event_idx_start to Event_idx_end inclusive (none when the end is before the start).
    /// </summary>
    [Serializable]
    public readonly struct SimulationEventPartition
    {
        internal readonly int _Start_Minute;
        internal readonly int _Finish_Minute;
        internal readonly int _Event_idx_start;
        internal readonly int _Event_idx_end;

        public SimulationEventPartition(int startMinute, int finishMinute, int eventIdxStart, int eventIdxEnd)
        {
            _Start_Minute = startMinute;
            _Finish_Minute = finishMinute;
            _Event_idx_start = eventIdxStart;
            _Event_idx_end = eventIdxEnd;
        }

        public int Start_Minute => _Start_Minute;
        public int Finish_Minute => _Finish_Minute;
        public int Event_idx_start => _Event_idx_start;
        public int Event_idx_end => _Event_idx_end;
    }

    /// <summary>
    /// How a node's events moved the target finish: the target finish before them (_initialTargetFinish), the
    /// minutes they pushed it later and pulled it earlier by progress (_pushed, _pulled) and by the
    /// schedule revision (_revisionPushed, _revisionPulled), and the net move (_net).
    /// </summary>
    [Serializable]
    public sealed class TargetFinishStats
    {
        internal readonly int _initialTargetFinish;
        internal readonly int _pushed;
        internal readonly int _revisionPushed;
        internal readonly int _pulled;
        internal readonly int _revisionPulled;
        internal readonly int _net;

        public TargetFinishStats(int initialTargetFinish, int pushed, int revisionPushed, int pulled, int revisionPulled, int net)
        {
            _initialTargetFinish = initialTargetFinish;
            _pushed = pushed;
            _revisionPushed = revisionPushed;
            _pulled = pulled;
            _revisionPulled = revisionPulled;
            _net = net;
        }

        public int initialTargetFinish => _initialTargetFinish;
        public int pushed => _pushed;
        public int revisionPushed => _revisionPushed;
        public int pulled => _pulled;
        public int revisionPulled => _revisionPulled;
        public int net => _net;
    }

    /// <summary>A node's text: the short form, a tooltip (null: none) and the long form.</summary>
    [Serializable]
    public sealed class TimelineNodeDescription
    {
        public TimelineNodeDescription(TextFragment[] shortText, TextFragment[] tooltip, TextFragment[] longText)
        {
            this.shortText = shortText;
            this.tooltip = tooltip;
            this.longText = longText;
        }

        public TextFragment[] shortText { get; }
        public TextFragment[] tooltip { get; }
        public TextFragment[] longText { get; }
    }

    /// <summary>
    /// How a span's ends sit on the day and week grid (TimelineModule.describeSpan): none (an
    /// instant), within one day, or over several.
    /// </summary>
    public enum TimelineEventDurationType
    {
        None,
        Regular,
        IrregularRegular,
        RegularIrregular,
        IrregularIrregular
    }

    /// <summary>A period: the update interval from one data date to the next, with all its events.</summary>
    [Serializable]
    public sealed class TimelinePeriodProps
    {
        internal readonly TargetFinishStats _stats;

        public TimelinePeriodProps(int periodId, SimulationEventPartition partition, TargetFinishStats stats, int pushPullSize, TimelineNodeDescription description)
        {
            this.periodId = periodId;
            this.partition = partition;
            _stats = stats;
            this.pushPullSize = pushPullSize;
            this.description = description;
        }

        public int periodId { get; }
        public SimulationEventPartition partition { get; }
        public TargetFinishStats stats => _stats;
        public int pushPullSize { get; }
        public TimelineNodeDescription description { get; }
    }

    /// <summary>A period's data date (isPeriodStart) or the next one.</summary>
    [Serializable]
    public sealed class TimelineInstantProps
    {
        internal readonly int _instant;

        public TimelineInstantProps(int periodId, int instant, bool isPeriodStart, TimelineNodeDescription description)
        {
            this.periodId = periodId;
            _instant = instant;
            this.isPeriodStart = isPeriodStart;
            this.description = description;
        }

        public int periodId { get; }
        public int instant => _instant;
        public bool isPeriodStart { get; }
        public TimelineNodeDescription description { get; }
    }

    /// <summary>One of the spans the partition scheme cuts a period into.</summary>
    [Serializable]
    public sealed class ProgressIntervalProps
    {
        public ProgressIntervalProps(int periodId, SimulationEventPartition partition, TargetFinishStats stats, int pushPullSize, TimelineNodeDescription description, TimelineEventDurationType durationType)
        {
            this.periodId = periodId;
            this.partition = partition;
            this.stats = stats;
            this.pushPullSize = pushPullSize;
            this.description = description;
            this.durationType = durationType;
        }

        public int periodId { get; }
        public SimulationEventPartition partition { get; }
        public TargetFinishStats stats { get; }
        public int pushPullSize { get; }
        public TimelineNodeDescription description { get; }
        public TimelineEventDurationType durationType { get; }
    }

    /// <summary>
    /// The part of an engine event that lies in a progress interval (_partition), with the forward pass
    /// mode the simulation ran in when it raised the event.
    /// </summary>
    [Serializable]
    public sealed class EngineEventProps
    {
        internal readonly SimulationEventPartition _partition;

        public EngineEventProps(int periodId, SimulationEventPartition partition, TargetFinishStats stats, int pushPullSize, TimelineNodeDescription description,
            Drarotro.Scheduling.ForwardPassMode mode)
        {
            this.periodId = periodId;
            _partition = partition;
            this.stats = stats;
            this.pushPullSize = pushPullSize;
            this.description = description;
            this.mode = mode;
        }

        public int periodId { get; }
        public SimulationEventPartition partition => _partition;
        public TargetFinishStats stats { get; }
        public int pushPullSize { get; }
        public TimelineNodeDescription description { get; }
        public Drarotro.Scheduling.ForwardPassMode mode { get; }
    }

    /// <summary>
    /// The progress at one instant: the actual starts and finishes set there and the recovery
    /// events (early actuals, out-of-band progress) of the partition.
    /// </summary>
    [Serializable]
    public sealed class ProgressActualsProps
    {
        public ProgressActualsProps(int periodId, SimulationEventPartition partition, int[] startedActivities, int[] finishedActivities, TargetFinishStats stats, int pushPullSize, TimelineNodeDescription description)
        {
            this.periodId = periodId;
            this.partition = partition;
            this.startedActivities = startedActivities;
            this.finishedActivities = finishedActivities;
            this.stats = stats;
            this.pushPullSize = pushPullSize;
            this.description = description;
        }

        public int periodId { get; }
        public SimulationEventPartition partition { get; }
        public int[] startedActivities { get; }
        public int[] finishedActivities { get; }
        public TargetFinishStats stats { get; }
        public int pushPullSize { get; }
        public TimelineNodeDescription description { get; }
    }

    /// <summary>The schedule revision at the period's end: the revision batch batchId of the simulation.</summary>
    [Serializable]
    public sealed class ScheduleRevisedEventProps
    {
        public ScheduleRevisedEventProps(int periodId, int batchId, SimulationEventPartition partition, TargetFinishStats stats, int pushPullSize, TimelineNodeDescription description)
        {
            this.periodId = periodId;
            this.batchId = batchId;
            this.partition = partition;
            this.stats = stats;
            this.pushPullSize = pushPullSize;
            this.description = description;
        }

        public int periodId { get; }
        public int batchId { get; }
        public SimulationEventPartition partition { get; }
        public TargetFinishStats stats { get; }
        public int pushPullSize { get; }
        public TimelineNodeDescription description { get; }
    }

    /// <summary>The revisions of one kind (_kind) in a schedule revision.</summary>
    [Serializable]
    public sealed class ScheduleRevisionGroupProps
    {
        internal readonly SyntheticEventKind _kind;

        public ScheduleRevisionGroupProps(int periodId, SyntheticEventKind kind, int count, TimelineNodeDescription description)
        {
            this.periodId = periodId;
            _kind = kind;
            this.count = count;
            this.description = description;
        }

        public int periodId { get; }
        public SyntheticEventKind kind => _kind;
        public int count { get; }
        public TimelineNodeDescription description { get; }
    }

    /// <summary>One revision (cgc), with the float of its activity before and after.</summary>
    [Serializable]
    public sealed class ScheduleRevisionProps
    {
        internal readonly AnnotatedSyntheticEvent cgc;

        public ScheduleRevisionProps(int periodId, AnnotatedSyntheticEvent @event, TimelineNodeDescription description)
        {
            this.periodId = periodId;
            cgc = @event;
            this.description = description;
        }

        public int periodId { get; }
        public AnnotatedSyntheticEvent @event => cgc;
        public TimelineNodeDescription description { get; }
    }

    /// <summary>
    /// The irregular actuals of one phase (_phase): timelineEventIdx is the node's index among the
    /// period's event nodes.
    /// </summary>
    [Serializable]
    public sealed class ImproperProgressActualsProps
    {
        internal readonly Simulation.IrregularActualsPhase _phase;

        public ImproperProgressActualsProps(int timelineEventIdx, int periodId, Simulation.IrregularActualsPhase phase, int count, TimelineNodeDescription description, SimulationEventPartition partition, TargetFinishStats stats, int pushPullSize)
        {
            this.timelineEventIdx = timelineEventIdx;
            this.periodId = periodId;
            _phase = phase;
            this.count = count;
            this.description = description;
            this.partition = partition;
            this.stats = stats;
            this.pushPullSize = pushPullSize;
        }

        public int timelineEventIdx { get; }
        public int periodId { get; }
        public Simulation.IrregularActualsPhase phase => _phase;
        public int count { get; }
        public TimelineNodeDescription description { get; }
        public SimulationEventPartition partition { get; }
        public TargetFinishStats stats { get; }
        public int pushPullSize { get; }
    }

    /// <summary>The irregular actual starts (_isStarts) or finishes of one phase (_phase).</summary>
    [Serializable]
    public sealed class ImproperProgressActualsGroupProps
    {
        internal readonly Simulation.IrregularActualsPhase _phase;
        internal readonly bool _isStarts;

        public ImproperProgressActualsGroupProps(int id, int periodId, Simulation.IrregularActualsPhase phase, bool isStarts, int count, TimelineNodeDescription description)
        {
            this.id = id;
            this.periodId = periodId;
            _phase = phase;
            _isStarts = isStarts;
            this.count = count;
            this.description = description;
        }

        public int id { get; }
        public int periodId { get; }
        public Simulation.IrregularActualsPhase phase => _phase;
        public bool isStarts => _isStarts;
        public int count { get; }
        public TimelineNodeDescription description { get; }
    }

    /// <summary>
    /// One irregular actual: a start (_isStart) or finish of activity _activity set to newDate (_newDate) where
    /// the period's first snapshot had origDate (_origDate); Int32.MaxValue is no date.
    /// </summary>
    [Serializable]
    public sealed class ImproperProgressActualProps
    {
        internal readonly bool _isStart;
        internal readonly int _activity;
        internal readonly int _newDate;
        internal readonly int _origDate;
        internal readonly string _code;

        public ImproperProgressActualProps(bool isStart, int activity, int newDate, int origDate, string code, string name)
        {
            _isStart = isStart;
            _activity = activity;
            _newDate = newDate;
            _origDate = origDate;
            _code = code;
            this.name = name;
        }

        public bool isStart => _isStart;
        public int activity => _activity;
        public int newDate => _newDate;
        public int origDate => _origDate;
        public string code => _code;
        public string name { get; }
    }

    /// <summary>The remaining durations set at the period's end.</summary>
    [Serializable]
    public sealed class DurationAdjustmentsProps
    {
        public DurationAdjustmentsProps(int timelineEventIdx, int id, int periodId, int count, TimelineNodeDescription description, SimulationEventPartition partition, TargetFinishStats stats, int pushPullSize)
        {
            this.timelineEventIdx = timelineEventIdx;
            this.id = id;
            this.periodId = periodId;
            this.count = count;
            this.description = description;
            this.partition = partition;
            this.stats = stats;
            this.pushPullSize = pushPullSize;
        }

        public int timelineEventIdx { get; }
        public int id { get; }
        public int periodId { get; }
        public int count { get; }
        public TimelineNodeDescription description { get; }
        public SimulationEventPartition partition { get; }
        public TargetFinishStats stats { get; }
        public int pushPullSize { get; }
    }

    /// <summary>One activity's (_activity) remaining duration set from durationBefore (_durationBefore) to newRemainingDuration (_newRemainingDuration).</summary>
    [Serializable]
    public sealed class DurationAdjustmentProps
    {
        internal readonly int _activity;
        internal readonly int _durationBefore;
        internal readonly int _newRemainingDuration;

        public DurationAdjustmentProps(int activity, int durationBefore, int newRemainingDuration, string code, string name)
        {
            _activity = activity;
            _durationBefore = durationBefore;
            _newRemainingDuration = newRemainingDuration;
            this.code = code;
            this.name = name;
        }

        public int activity => _activity;
        public int durationBefore => _durationBefore;
        public int newRemainingDuration => _newRemainingDuration;
        public string code { get; }
        public string name { get; }
    }

    /// <summary>What a timeline node stands for, with its props.</summary>
    [Serializable]
    public abstract class TimelineNodeType
    {
        public static class Tags
        {
            public const int TimelinePeriod = 0;
            public const int TimelineInstant = 1;
            public const int ProgressInterval = 2;
            public const int ScheduleRevisedEvent = 3;
            public const int EngineEvent = 4;
            public const int ImproperProgressActualsEvent = 5;
            public const int DurationAdjustmentsEvent = 6;
            public const int ImproperProgressActualsGroup = 7;
            public const int ImproperProgressActual = 8;
            public const int DurationAdjustment = 9;
            public const int ScheduleRevisionGroup = 10;
            public const int ScheduleRevision = 11;
            public const int ProgressActualsEvent = 12;
        }

        TimelineNodeType(int tag) => Tag = tag;

        public int Tag { get; }

        public static TimelineNodeType NewTimelinePeriod(TimelinePeriodProps item) => new TimelinePeriod(item);
        public static TimelineNodeType NewTimelineInstant(TimelineInstantProps item) => new TimelineInstant(item);
        public static TimelineNodeType NewProgressInterval(ProgressIntervalProps item) => new ProgressInterval(item);
        public static TimelineNodeType NewScheduleRevisedEvent(ScheduleRevisedEventProps item) => new ScheduleRevisedEvent(item);
        public static TimelineNodeType NewEngineEvent(EngineEventProps item) => new EngineEvent(item);
        public static TimelineNodeType NewImproperProgressActualsEvent(ImproperProgressActualsProps item) => new ImproperProgressActualsEvent(item);
        public static TimelineNodeType NewDurationAdjustmentsEvent(DurationAdjustmentsProps item) => new DurationAdjustmentsEvent(item);
        public static TimelineNodeType NewImproperProgressActualsGroup(ImproperProgressActualsGroupProps item) => new ImproperProgressActualsGroup(item);
        public static TimelineNodeType NewImproperProgressActual(ImproperProgressActualProps item) => new ImproperProgressActual(item);
        public static TimelineNodeType NewDurationAdjustment(DurationAdjustmentProps item) => new DurationAdjustment(item);
        public static TimelineNodeType NewScheduleRevisionGroup(ScheduleRevisionGroupProps item) => new ScheduleRevisionGroup(item);
        public static TimelineNodeType NewScheduleRevision(ScheduleRevisionProps item) => new ScheduleRevision(item);
        public static TimelineNodeType NewProgressActualsEvent(ProgressActualsProps item) => new ProgressActualsEvent(item);

        [Serializable]
        public sealed class TimelinePeriod : TimelineNodeType
        {
            internal TimelinePeriod(TimelinePeriodProps item) : base(Tags.TimelinePeriod) => this.item = item;
            public TimelinePeriodProps item { get; }
        }

        [Serializable]
        public sealed class TimelineInstant : TimelineNodeType
        {
            internal TimelineInstant(TimelineInstantProps item) : base(Tags.TimelineInstant) => this.item = item;
            public TimelineInstantProps item { get; }
        }

        [Serializable]
        public sealed class ProgressInterval : TimelineNodeType
        {
            internal ProgressInterval(ProgressIntervalProps item) : base(Tags.ProgressInterval) => this.item = item;
            public ProgressIntervalProps item { get; }
        }

        [Serializable]
        public sealed class ScheduleRevisedEvent : TimelineNodeType
        {
            internal ScheduleRevisedEvent(ScheduleRevisedEventProps item) : base(Tags.ScheduleRevisedEvent) => this.item = item;
            public ScheduleRevisedEventProps item { get; }
        }

        [Serializable]
        public sealed class EngineEvent : TimelineNodeType
        {
            internal EngineEvent(EngineEventProps item) : base(Tags.EngineEvent) => this.item = item;
            public EngineEventProps item { get; }
        }

        [Serializable]
        public sealed class ImproperProgressActualsEvent : TimelineNodeType
        {
            internal ImproperProgressActualsEvent(ImproperProgressActualsProps item) : base(Tags.ImproperProgressActualsEvent) => this.item = item;
            public ImproperProgressActualsProps item { get; }
        }

        [Serializable]
        public sealed class DurationAdjustmentsEvent : TimelineNodeType
        {
            internal DurationAdjustmentsEvent(DurationAdjustmentsProps item) : base(Tags.DurationAdjustmentsEvent) => this.item = item;
            public DurationAdjustmentsProps item { get; }
        }

        [Serializable]
        public sealed class ImproperProgressActualsGroup : TimelineNodeType
        {
            internal ImproperProgressActualsGroup(ImproperProgressActualsGroupProps item) : base(Tags.ImproperProgressActualsGroup) => this.item = item;
            public ImproperProgressActualsGroupProps item { get; }
        }

        [Serializable]
        public sealed class ImproperProgressActual : TimelineNodeType
        {
            internal ImproperProgressActual(ImproperProgressActualProps item) : base(Tags.ImproperProgressActual) => this.item = item;
            public ImproperProgressActualProps item { get; }
        }

        [Serializable]
        public sealed class DurationAdjustment : TimelineNodeType
        {
            internal DurationAdjustment(DurationAdjustmentProps item) : base(Tags.DurationAdjustment) => this.item = item;
            public DurationAdjustmentProps item { get; }
        }

        [Serializable]
        public sealed class ScheduleRevisionGroup : TimelineNodeType
        {
            internal ScheduleRevisionGroup(ScheduleRevisionGroupProps item) : base(Tags.ScheduleRevisionGroup) => this.item = item;
            public ScheduleRevisionGroupProps item { get; }
        }

        [Serializable]
        public sealed class ScheduleRevision : TimelineNodeType
        {
            internal ScheduleRevision(ScheduleRevisionProps item) : base(Tags.ScheduleRevision) => this.item = item;
            public ScheduleRevisionProps item { get; }
        }

        [Serializable]
        public sealed class ProgressActualsEvent : TimelineNodeType
        {
            internal ProgressActualsEvent(ProgressActualsProps item) : base(Tags.ProgressActualsEvent) => this.item = item;
            public ProgressActualsProps item { get; }
        }
    }

    /// <summary>
    /// A node of the timeline: its id (_Id, also its list box item's), what it is (_NodeType), its
    /// parent (_Parent; none for a period root), its index among its parent's children (cgh) and its
    /// children (_Children).
    /// </summary>
    [Serializable]
    public sealed class TimelineNode
    {
        internal readonly int _Id;
        internal readonly TimelineNodeType _NodeType;
        internal readonly FSharpValueOption<TimelineNode> _Parent;
        internal readonly int cgh;
        internal readonly IReadOnlyList<TimelineNode> _Children;

        public TimelineNode(int id, TimelineNodeType nodeType, FSharpValueOption<TimelineNode> parent, int siblingIdx, IReadOnlyList<TimelineNode> children)
        {
            _Id = id;
            _NodeType = nodeType;
            _Parent = parent;
            cgh = siblingIdx;
            _Children = children;
        }

        public int Id => _Id;
        public TimelineNodeType NodeType => _NodeType;
        public FSharpValueOption<TimelineNode> Parent => _Parent;
        public IReadOnlyList<TimelineNode> Children => _Children;
    }

    /// <summary>
    /// A period's nodes in time order: its event nodes (_Events; the ones a TimelineEventPtr
    /// indexes), its progress intervals and its two instants (_Instants).
    /// </summary>
    [Serializable]
    public sealed class PeriodTimelineEventNodes
    {
        internal readonly TypedIndexArray<TimelineNode> _Events;
        internal readonly TimelineNode[] _Instants;

        public PeriodTimelineEventNodes(TypedIndexArray<TimelineNode> events, TimelineNode[] progressIntervals, TimelineNode[] instants)
        {
            _Events = events;
            this.progressIntervals = progressIntervals;
            _Instants = instants;
        }

        public TypedIndexArray<TimelineNode> Events => _Events;
        public TimelineNode[] progressIntervals { get; }
        public TimelineNode[] Instants => _Instants;

        /// <summary>The engine events' nodes among the event nodes.</summary>
        public TimelineNode[] EngineEvents => System.Array.FindAll(_Events.rawArrayUnsafe, n => n.NodeType.Tag == TimelineNodeType.Tags.EngineEvent);
    }

    /// <summary>
    /// The timeline of a partitioned dataset: a root node per period, each period's nodes, the
    /// nodes by id, the scheme that cut it and the largest push or pull of a node (the scale of
    /// the timeline's bars).
    /// </summary>
    [Serializable]
    public sealed class Timeline
    {
        public Timeline(TypedIndexArray<TimelineNode> periodRoots, TypedIndexArray<PeriodTimelineEventNodes> timelineEventNodesByPeriod, Dictionary<int, TimelineNode> nodesById,
            TimelinePartitionScheme partitionScheme, int maxPushPullSize)
        {
            this.periodRoots = periodRoots;
            this.timelineEventNodesByPeriod = timelineEventNodesByPeriod;
            this.nodesById = nodesById;
            this.partitionScheme = partitionScheme;
            this.maxPushPullSize = maxPushPullSize;
        }

        public TypedIndexArray<TimelineNode> periodRoots { get; }
        public TypedIndexArray<PeriodTimelineEventNodes> timelineEventNodesByPeriod { get; }
        public Dictionary<int, TimelineNode> nodesById { get; }
        public TimelinePartitionScheme partitionScheme { get; }
        public int maxPushPullSize { get; }

        /// <summary>The list box rows TimelineModule.addToListBox last made of the nodes (by id): they keep the nodes' collapse.</summary>
        [NonSerialized] internal Dictionary<int, Controls.SuperListBoxItem> listBoxRows;
    }

    /// <summary>A node of a timeline (nodeId, _NodeId) as visited at an instant (_VisitedInstant).</summary>
    [Serializable]
    public sealed class TimelineNodePtr
    {
        internal readonly Timeline timeline;
        internal readonly int _NodeId;
        internal readonly int _VisitedInstant;

        public TimelineNodePtr(Timeline timeline, int nodeId, int visitedInstant)
        {
            this.timeline = timeline;
            _NodeId = nodeId;
            _VisitedInstant = visitedInstant;
        }

        public TimelineNode Node => timeline.nodesById[_NodeId];
        public int NodeId => _NodeId;
        public int VisitedInstant => _VisitedInstant;
    }

    /// <summary>
    /// A point of a timeline as the screens show it: the timeline (_Timeline), the period (_PeriodIdx), the
    /// period's event node (_EventNodeIdx, an index of its _Events) and the instant (_Instant).
    /// </summary>
    [Serializable]
    public sealed class TimelineEventPtr
    {
        internal readonly Timeline _Timeline;
        internal readonly int _PeriodIdx;
        internal readonly int _EventNodeIdx;
        internal readonly int _Instant;

        public TimelineEventPtr(Timeline timeline, int periodIdx, int eventNodeIdx, int instant)
        {
            _Timeline = timeline;
            _PeriodIdx = periodIdx;
            _EventNodeIdx = eventNodeIdx;
            _Instant = instant;
        }

        public Timeline Timeline => _Timeline;
        public int PeriodIdx => _PeriodIdx;
        public int EventNodeIdx => _EventNodeIdx;
        public int Instant => _Instant;
    }

    public static partial class TimelineAggregation
    {
        /// <summary>
        /// An activity's impacts in a progress interval: the minutes its events pushed the target
        /// finish later and pulled it earlier. Score, their sum, orders the activities by weight.
        /// </summary>
        [Serializable]
        public sealed class Impacts
        {
            public Impacts(int pushed, int pulled)
            {
                this.pushed = pushed;
                this.pulled = pulled;
            }

            public int pushed { get; }
            public int pulled { get; }
            public int Score => pushed + pulled;
        }

        /// <summary>
        /// The timeline on one axis: the data dates (the periods' bounds) and every progress
        /// interval of every period, in time order.
        /// </summary>
        [Serializable]
        public sealed class TimelineIntervalsAndInstants
        {
            public TimelineIntervalsAndInstants(int[] instants, SimulationEventPartition[] intervals)
            {
                this.instants = instants;
                this.intervals = intervals;
            }

            public int[] instants { get; }
            public SimulationEventPartition[] intervals { get; }

            public int GetHashCode(IEqualityComparer comp)
            {
                var num = 0;
                foreach (var instant in instants) num = -1640531527 + (instant + ((num << 6) + (num >> 2)));
                foreach (var interval in intervals) num = -1640531527 + (interval.Start_Minute * 31 + interval.Finish_Minute + ((num << 6) + (num >> 2)));
                return num;
            }
        }
    }
}
