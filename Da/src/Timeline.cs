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
        internal readonly int ccq;
        internal readonly int ccr;
        internal readonly int ccs;
        internal readonly int cct;

        public SimulationEventPartition(int startMinute, int finishMinute, int eventIdxStart, int eventIdxEnd)
        {
            ccq = startMinute;
            ccr = finishMinute;
            ccs = eventIdxStart;
            cct = eventIdxEnd;
        }

        public int Start_Minute => ccq;
        public int Finish_Minute => ccr;
        public int Event_idx_start => ccs;
        public int Event_idx_end => cct;
    }

    /// <summary>
    /// How a node's events moved the target finish: the target finish before them (ccu), the
    /// minutes they pushed it later and pulled it earlier by progress (ccv, ccx) and by the
    /// schedule revision (ccw, ccy), and the net move (ccz).
    /// </summary>
    [Serializable]
    public sealed class TargetFinishStats
    {
        internal readonly int ccu;
        internal readonly int ccv;
        internal readonly int ccw;
        internal readonly int ccx;
        internal readonly int ccy;
        internal readonly int ccz;

        public TargetFinishStats(int initialTargetFinish, int pushed, int revisionPushed, int pulled, int revisionPulled, int net)
        {
            ccu = initialTargetFinish;
            ccv = pushed;
            ccw = revisionPushed;
            ccx = pulled;
            ccy = revisionPulled;
            ccz = net;
        }

        public int initialTargetFinish => ccu;
        public int pushed => ccv;
        public int revisionPushed => ccw;
        public int pulled => ccx;
        public int revisionPulled => ccy;
        public int net => ccz;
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
        internal readonly TargetFinishStats cdj;

        public TimelinePeriodProps(int periodId, SimulationEventPartition partition, TargetFinishStats stats, int pushPullSize, TimelineNodeDescription description)
        {
            this.periodId = periodId;
            this.partition = partition;
            cdj = stats;
            this.pushPullSize = pushPullSize;
            this.description = description;
        }

        public int periodId { get; }
        public SimulationEventPartition partition { get; }
        public TargetFinishStats stats => cdj;
        public int pushPullSize { get; }
        public TimelineNodeDescription description { get; }
    }

    /// <summary>A period's data date (isPeriodStart) or the next one.</summary>
    [Serializable]
    public sealed class TimelineInstantProps
    {
        internal readonly int cdm;

        public TimelineInstantProps(int periodId, int instant, bool isPeriodStart, TimelineNodeDescription description)
        {
            this.periodId = periodId;
            cdm = instant;
            this.isPeriodStart = isPeriodStart;
            this.description = description;
        }

        public int periodId { get; }
        public int instant => cdm;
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
    /// The part of an engine event that lies in a progress interval (ceh), with the forward pass
    /// mode the simulation ran in when it raised the event.
    /// </summary>
    [Serializable]
    public sealed class EngineEventProps
    {
        internal readonly SimulationEventPartition ceh;

        public EngineEventProps(int periodId, SimulationEventPartition partition, TargetFinishStats stats, int pushPullSize, TimelineNodeDescription description,
            Drarotro.Scheduling.ForwardPassMode mode)
        {
            this.periodId = periodId;
            ceh = partition;
            this.stats = stats;
            this.pushPullSize = pushPullSize;
            this.description = description;
            this.mode = mode;
        }

        public int periodId { get; }
        public SimulationEventPartition partition => ceh;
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

    /// <summary>The revisions of one kind (cfz) in a schedule revision.</summary>
    [Serializable]
    public sealed class ScheduleRevisionGroupProps
    {
        internal readonly SyntheticEventKind cfz;

        public ScheduleRevisionGroupProps(int periodId, SyntheticEventKind kind, int count, TimelineNodeDescription description)
        {
            this.periodId = periodId;
            cfz = kind;
            this.count = count;
            this.description = description;
        }

        public int periodId { get; }
        public SyntheticEventKind kind => cfz;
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
    /// The irregular actuals of one phase (cem): timelineEventIdx is the node's index among the
    /// period's event nodes.
    /// </summary>
    [Serializable]
    public sealed class ImproperProgressActualsProps
    {
        internal readonly Simulation.IrregularActualsPhase cem;

        public ImproperProgressActualsProps(int timelineEventIdx, int periodId, Simulation.IrregularActualsPhase phase, int count, TimelineNodeDescription description, SimulationEventPartition partition, TargetFinishStats stats, int pushPullSize)
        {
            this.timelineEventIdx = timelineEventIdx;
            this.periodId = periodId;
            cem = phase;
            this.count = count;
            this.description = description;
            this.partition = partition;
            this.stats = stats;
            this.pushPullSize = pushPullSize;
        }

        public int timelineEventIdx { get; }
        public int periodId { get; }
        public Simulation.IrregularActualsPhase phase => cem;
        public int count { get; }
        public TimelineNodeDescription description { get; }
        public SimulationEventPartition partition { get; }
        public TargetFinishStats stats { get; }
        public int pushPullSize { get; }
    }

    /// <summary>The irregular actual starts (cev) or finishes of one phase (ceu).</summary>
    [Serializable]
    public sealed class ImproperProgressActualsGroupProps
    {
        internal readonly Simulation.IrregularActualsPhase ceu;
        internal readonly bool cev;

        public ImproperProgressActualsGroupProps(int id, int periodId, Simulation.IrregularActualsPhase phase, bool isStarts, int count, TimelineNodeDescription description)
        {
            this.id = id;
            this.periodId = periodId;
            ceu = phase;
            cev = isStarts;
            this.count = count;
            this.description = description;
        }

        public int id { get; }
        public int periodId { get; }
        public Simulation.IrregularActualsPhase phase => ceu;
        public bool isStarts => cev;
        public int count { get; }
        public TimelineNodeDescription description { get; }
    }

    /// <summary>
    /// One irregular actual: a start (cey) or finish of activity cez set to newDate (cfa) where
    /// the period's first snapshot had origDate (cfb); Int32.MaxValue is no date.
    /// </summary>
    [Serializable]
    public sealed class ImproperProgressActualProps
    {
        internal readonly bool cey;
        internal readonly int cez;
        internal readonly int cfa;
        internal readonly int cfb;
        internal readonly string cfd;

        public ImproperProgressActualProps(bool isStart, int activity, int newDate, int origDate, string code, string name)
        {
            cey = isStart;
            cez = activity;
            cfa = newDate;
            cfb = origDate;
            cfd = code;
            this.name = name;
        }

        public bool isStart => cey;
        public int activity => cez;
        public int newDate => cfa;
        public int origDate => cfb;
        public string code => cfd;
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

    /// <summary>One activity's (cfq) remaining duration set from durationBefore (cfr) to newRemainingDuration (cfs).</summary>
    [Serializable]
    public sealed class DurationAdjustmentProps
    {
        internal readonly int cfq;
        internal readonly int cfr;
        internal readonly int cfs;

        public DurationAdjustmentProps(int activity, int durationBefore, int newRemainingDuration, string code, string name)
        {
            cfq = activity;
            cfr = durationBefore;
            cfs = newRemainingDuration;
            this.code = code;
            this.name = name;
        }

        public int activity => cfq;
        public int durationBefore => cfr;
        public int newRemainingDuration => cfs;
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
    /// A node of the timeline: its id (cge, also its list box item's), what it is (cgf), its
    /// parent (cgg; none for a period root), its index among its parent's children (cgh) and its
    /// children (cgi).
    /// </summary>
    [Serializable]
    public sealed class TimelineNode
    {
        internal readonly int cge;
        internal readonly TimelineNodeType cgf;
        internal readonly FSharpValueOption<TimelineNode> cgg;
        internal readonly int cgh;
        internal readonly IReadOnlyList<TimelineNode> cgi;

        public TimelineNode(int id, TimelineNodeType nodeType, FSharpValueOption<TimelineNode> parent, int siblingIdx, IReadOnlyList<TimelineNode> children)
        {
            cge = id;
            cgf = nodeType;
            cgg = parent;
            cgh = siblingIdx;
            cgi = children;
        }

        public int Id => cge;
        public TimelineNodeType NodeType => cgf;
        public FSharpValueOption<TimelineNode> Parent => cgg;
        public IReadOnlyList<TimelineNode> Children => cgi;
    }

    /// <summary>
    /// A period's nodes in time order: its event nodes (cgj; the ones a TimelineEventPtr
    /// indexes), its progress intervals and its two instants (cgn).
    /// </summary>
    [Serializable]
    public sealed class PeriodTimelineEventNodes
    {
        internal readonly TypedIndexArray<TimelineNode> cgj;
        internal readonly TimelineNode[] cgn;

        public PeriodTimelineEventNodes(TypedIndexArray<TimelineNode> events, TimelineNode[] progressIntervals, TimelineNode[] instants)
        {
            cgj = events;
            this.progressIntervals = progressIntervals;
            cgn = instants;
        }

        public TypedIndexArray<TimelineNode> Events => cgj;
        public TimelineNode[] progressIntervals { get; }
        public TimelineNode[] Instants => cgn;

        /// <summary>The engine events' nodes among the event nodes.</summary>
        public TimelineNode[] EngineEvents => System.Array.FindAll(cgj.rawArrayUnsafe, n => n.cgf.Tag == TimelineNodeType.Tags.EngineEvent);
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

    /// <summary>A node of a timeline (nodeId, cgp) as visited at an instant (cgq).</summary>
    [Serializable]
    public sealed class TimelineNodePtr
    {
        internal readonly Timeline timeline;
        internal readonly int cgp;
        internal readonly int cgq;

        public TimelineNodePtr(Timeline timeline, int nodeId, int visitedInstant)
        {
            this.timeline = timeline;
            cgp = nodeId;
            cgq = visitedInstant;
        }

        public TimelineNode Node => timeline.nodesById[cgp];
        public int NodeId => cgp;
        public int VisitedInstant => cgq;
    }

    /// <summary>
    /// A point of a timeline as the screens show it: the timeline (cgr), the period (cgs), the
    /// period's event node (cgt, an index of its cgj) and the instant (cgu).
    /// </summary>
    [Serializable]
    public sealed class TimelineEventPtr
    {
        internal readonly Timeline cgr;
        internal readonly int cgs;
        internal readonly int cgt;
        internal readonly int cgu;

        public TimelineEventPtr(Timeline timeline, int periodIdx, int eventNodeIdx, int instant)
        {
            cgr = timeline;
            cgs = periodIdx;
            cgt = eventNodeIdx;
            cgu = instant;
        }

        public Timeline Timeline => cgr;
        public int PeriodIdx => cgs;
        public int EventNodeIdx => cgt;
        public int Instant => cgu;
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
