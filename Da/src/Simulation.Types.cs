using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Drarotro.Scheduling;
using UtilFs.Collections;
using static Drarotro.Scheduling.Engine;

namespace Da
{
    /// <summary>
    /// How the remaining durations of the activities in progress move across a period's
    /// simulation (the half step): every change spread over the activity's working time in the
    /// period (tag 0), only decreases spread (1), or decreases consumed one minute per working
    /// minute and held at the next update's value (2). What the mode leaves out is adjusted at the
    /// period's end.
    /// </summary>
    [Serializable]
    public sealed class ActivityProgressMode
    {
        public static class Tags
        {
            public const int AllChanges = 0;
            public const int DecreasesOnly = 1;
            public const int DecreasesOnlyCappedToWorkingTime = 2;
        }

        ActivityProgressMode(int tag) => Tag = tag;

        public int Tag { get; }

        public static ActivityProgressMode AllChanges { get; } = new(0);
        public static ActivityProgressMode DecreasesOnly { get; } = new(1);
        public static ActivityProgressMode DecreasesOnlyCappedToWorkingTime { get; } = new(2);
    }

    /// <summary>A revision the simulation replays onto the engine inputs.</summary>
    [Serializable]
    public abstract class SyntheticEvent
    {
        public static class Tags
        {
            public const int ConstraintChanged = 0;
            public const int SuspendResumeChanged = 1;
        }

        SyntheticEvent(int tag) => Tag = tag;

        public int Tag { get; }

        public static SyntheticEvent NewConstraintChanged(ConstraintChangedEvent item) => new ConstraintChanged(item);
        public static SyntheticEvent NewSuspendResumeChanged(SuspendResumeChangedEvent item) => new SuspendResumeChanged(item);

        [Serializable]
        public sealed class ConstraintChanged : SyntheticEvent
        {
            internal ConstraintChanged(ConstraintChangedEvent item) : base(0) => Item = item;
            public ConstraintChangedEvent Item { get; }
        }

        [Serializable]
        public sealed class SuspendResumeChanged : SyntheticEvent
        {
            internal SuspendResumeChanged(SuspendResumeChangedEvent item) : base(1) => Item = item;
            public SuspendResumeChangedEvent Item { get; }
        }
    }

    public static partial class Simulation
    {
        /// <summary>
        /// What the simulation runs with: the backward pass target (_backwardPassTarget), the near-critical
        /// threshold in minutes (giu), how remaining durations move (_ActivityProgressMode), whether irregular actual
        /// changes count as progress (_TreatIrregularActualsAsProgress) and whether activities the next update deletes get
        /// synthetic actuals (_UseSyntheticActuals).
        /// </summary>
        [Serializable]
        public sealed class SimulationParameters
        {
            internal readonly BackwardPassTarget _backwardPassTarget;
            internal readonly int giu;
            internal readonly ActivityProgressMode _ActivityProgressMode;
            internal readonly bool _TreatIrregularActualsAsProgress;
            internal readonly bool _UseSyntheticActuals;

            public SimulationParameters(BackwardPassTarget backwardPassTarget, int nearCriticalThreshold, ActivityProgressMode activityProgressMode,
                bool treatIrregularActualsAsProgress, bool useSyntheticActuals)
            {
                _backwardPassTarget = backwardPassTarget;
                giu = nearCriticalThreshold;
                _ActivityProgressMode = activityProgressMode;
                _TreatIrregularActualsAsProgress = treatIrregularActualsAsProgress;
                _UseSyntheticActuals = useSyntheticActuals;
            }

            public BackwardPassTarget backwardPassTarget => _backwardPassTarget;
            public ActivityProgressMode ActivityProgressMode => _ActivityProgressMode;
            public bool TreatIrregularActualsAsProgress => _TreatIrregularActualsAsProgress;
            public bool UseSyntheticActuals => _UseSyntheticActuals;
        }

        /// <summary>An actual date set on an activity at an instant; the top bit of instant marks a synthetic actual.</summary>
        [Serializable]
        public readonly struct ActualChange
        {
            public ActualChange(int instant, int activity)
            {
                this.instant = instant;
                this.activity = activity;
            }

            public int instant { get; }
            public int activity { get; }
        }

        [Serializable]
        public sealed class IrregularActualStart
        {
            public IrregularActualStart(ActualChange actual) => this.actual = actual;
            public ActualChange actual { get; }
        }

        [Serializable]
        public sealed class IrregularActualFinish
        {
            public IrregularActualFinish(ActualChange actual) => this.actual = actual;
            public ActualChange actual { get; }
        }

        /// <summary>Whether irregular actuals lie before the period (tag 0) or after its end (1).</summary>
        [Serializable]
        public sealed class IrregularActualsPhase
        {
            public static class Tags
            {
                public const int PastActuals = 0;
                public const int FutureActuals = 1;
            }

            IrregularActualsPhase(int tag) => Tag = tag;

            public int Tag { get; }

            public static IrregularActualsPhase PastActuals { get; } = new(0);
            public static IrregularActualsPhase FutureActuals { get; } = new(1);
        }

        /// <summary>Actual dates set outside the period's regular progress; an instant of Int32.MaxValue clears the date.</summary>
        [Serializable]
        public sealed class IrregularActuals
        {
            public IrregularActuals(IrregularActualsPhase dir, IrregularActualStart[] irregularActualStarts, IrregularActualFinish[] irregularActualFinishes)
            {
                this.dir = dir;
                this.irregularActualStarts = irregularActualStarts;
                this.irregularActualFinishes = irregularActualFinishes;
            }

            public IrregularActualsPhase dir { get; }
            public IrregularActualStart[] irregularActualStarts { get; }
            public IrregularActualFinish[] irregularActualFinishes { get; }
        }

        /// <summary>A remaining duration set outright at the period's end.</summary>
        [Serializable]
        public sealed class DurationAdjustment
        {
            public DurationAdjustment(int activity, int durationBefore, int newRemainingDuration)
            {
                this.activity = activity;
                this.durationBefore = durationBefore;
                this.newRemainingDuration = newRemainingDuration;
            }

            public int activity { get; }
            public int durationBefore { get; }
            public int newRemainingDuration { get; }
        }

        /// <summary>
        /// An actual that came before the schedule had it: the date the schedule gave
        /// (normalDate), the working minutes it came early by, whether it is a start, whether a
        /// finish had no remaining duration left to run down, and whether the target finish moved
        /// earlier through it.
        /// </summary>
        [Serializable]
        public sealed class EarlyActual
        {
            public EarlyActual(int activity, int normalDate, int workingMinutes, bool isStart, bool isImmediateConclusion, bool affectsTasks)
            {
                this.activity = activity;
                this.normalDate = normalDate;
                this.workingMinutes = workingMinutes;
                this.isStart = isStart;
                this.isImmediateConclusion = isImmediateConclusion;
                this.affectsTasks = affectsTasks;
            }

            public int activity { get; }
            public int normalDate { get; }
            public int workingMinutes { get; }
            public bool isStart { get; }
            public bool isImmediateConclusion { get; }
            public bool affectsTasks { get; }
        }

        /// <summary>Remaining duration an activity lost at a day's end, outside its regular consumption.</summary>
        [Serializable]
        public sealed class OutOfBandActivityProgress
        {
            public OutOfBandActivityProgress(int activity, short minutes, bool confirmsSnet, bool isLastProgress)
            {
                this.activity = activity;
                this.minutes = minutes;
                this.confirmsSnet = confirmsSnet;
                this.isLastProgress = isLastProgress;
            }

            public int activity { get; }
            public short minutes { get; }
            public bool confirmsSnet { get; }
            public bool isLastProgress { get; }
        }

        /// <summary>The same loss as the playback reads it: at instant iEv, toAct loses minutes.</summary>
        [Serializable]
        public sealed class OutOfBandDurationConsumptionInstant
        {
            public OutOfBandDurationConsumptionInstant(int iEv, int toAct, short minutes, bool becauseWarrantedFinishDate)
            {
                this.iEv = iEv;
                this.toAct = toAct;
                this.minutes = minutes;
                this.becauseWarrantedFinishDate = becauseWarrantedFinishDate;
            }

            public int iEv { get; }
            public int toAct { get; }
            public short minutes { get; }
            public bool becauseWarrantedFinishDate { get; }
        }

        /// <summary>From fromInstantInclusive to toInstantExclusive, each of actIds consumes a minute of remaining duration per working minute.</summary>
        [Serializable]
        public sealed class DurationConsumption
        {
            public DurationConsumption(int fromInstantInclusive, int toInstantExclusive, int[] actIds)
            {
                this.fromInstantInclusive = fromInstantInclusive;
                this.toInstantExclusive = toInstantExclusive;
                this.actIds = actIds;
            }

            public int fromInstantInclusive { get; }
            public int toInstantExclusive { get; }
            public int[] actIds { get; }
        }

        /// <summary>
        /// An activity's spread progress: its remaining duration falls durationRate per working
        /// minute from initialDuration, reaching its minimum at endMin.
        /// </summary>
        public struct ActProgressInfo
        {
            public int cumulativeWorkingMin;
            public double durationRate;
            public int endMin;
            public int initialDuration;
        }

        [Serializable]
        public sealed class RecoveryDetails
        {
            public RecoveryDetails(OutOfBandActivityProgress[] outOfBandProgresses, EarlyActual[] earlyActuals)
            {
                this.outOfBandProgresses = outOfBandProgresses;
                this.earlyActuals = earlyActuals;
            }

            public OutOfBandActivityProgress[] outOfBandProgresses { get; }
            public EarlyActual[] earlyActuals { get; }
        }

        [Serializable]
        public sealed class RevisionSyntheticEvents
        {
            public RevisionSyntheticEvents(SyntheticEvent[] onLoggingBack) => this.onLoggingBack = onLoggingBack;
            public SyntheticEvent[] onLoggingBack { get; }
        }

        /// <summary>
        /// The next update's revisions: its structure changes (_changes, which the inputs keep to the
        /// earlier network), the suspend and resume dates it records (synthetic_events) and its
        /// constraint changes (forward_synthetic_events), in the order the playback applies them.
        /// </summary>
        [Serializable]
        public sealed class RevisionBatch
        {
            internal readonly ScheduleStructure.StructureChangeBatch[] _changes;

            public RevisionBatch(ScheduleStructure.StructureChangeBatch[] changes, RevisionSyntheticEvents synthetic_events, SyntheticEvent[] forward_synthetic_events)
            {
                _changes = changes;
                this.synthetic_events = synthetic_events;
                this.forward_synthetic_events = forward_synthetic_events;
            }

            public ScheduleStructure.StructureChangeBatch[] changes => _changes;
            public RevisionSyntheticEvents synthetic_events { get; }
            public SyntheticEvent[] forward_synthetic_events { get; }
        }

        /// <summary>What happened at a simulation event.</summary>
        [Serializable]
        public abstract class SimulationEventDetail
        {
            public static class Tags
            {
                public const int Recovery = 0;
                public const int ConstraintChanged = 1;
                public const int SuspendResumeChanged = 2;
                public const int EngineEvent = 3;
                public const int IrregularActuals = 4;
                public const int ForwardPassModeChangedTo = 5;
                public const int DurationAdjustments = 6;
                public const int ScheduleRevision = 7;
            }

            SimulationEventDetail(int tag) => Tag = tag;

            public int Tag { get; }
            public bool IsConstraintChanged => Tag == Tags.ConstraintChanged;
            public bool IsSuspendResumeChanged => Tag == Tags.SuspendResumeChanged;
            public bool IsIrregularActuals => Tag == Tags.IrregularActuals;
            public bool IsDurationAdjustments => Tag == Tags.DurationAdjustments;
            public bool IsScheduleRevision => Tag == Tags.ScheduleRevision;

            public static SimulationEventDetail NewRecovery(RecoveryDetails item) => new Recovery(item);
            public static SimulationEventDetail NewEngineEvent(int[] item) => new EngineEvent(item);
            public static SimulationEventDetail NewIrregularActuals(Simulation.IrregularActuals item) => new IrregularActuals(item);
            public static SimulationEventDetail NewForwardPassModeChangedTo(ForwardPassMode item) => new ForwardPassModeChangedTo(item);
            public static SimulationEventDetail NewDurationAdjustments(DurationAdjustment[] item) => new DurationAdjustments(item);
            public static SimulationEventDetail NewScheduleRevision(RevisionBatch item) => new ScheduleRevision(item);

            /// <summary>Early actuals and out-of-band progress that moved the schedule.</summary>
            [Serializable]
            public sealed class Recovery : SimulationEventDetail
            {
                internal Recovery(RecoveryDetails item) : base(Tags.Recovery) => Item = item;
                public RecoveryDetails Item { get; }
            }

            [Serializable]
            public sealed class ConstraintChanged : SimulationEventDetail
            {
                internal ConstraintChanged(ConstraintChangedEvent item) : base(Tags.ConstraintChanged) => Item = item;
                public ConstraintChangedEvent Item { get; }
            }

            [Serializable]
            public sealed class SuspendResumeChanged : SimulationEventDetail
            {
                internal SuspendResumeChanged(SuspendResumeChangedEvent item) : base(Tags.SuspendResumeChanged) => Item = item;
                public SuspendResumeChangedEvent Item { get; }
            }

            /// <summary>
            /// The target finish moved while the data date ran from the event's start to its
            /// finish; Item names the unfinished driving activities held at the data date (late to
            /// start, or stalled at their remaining duration).
            /// </summary>
            [Serializable]
            public sealed class EngineEvent : SimulationEventDetail
            {
                internal EngineEvent(int[] item) : base(Tags.EngineEvent) => Item = item;
                public int[] Item { get; }
            }

            [Serializable]
            public sealed class IrregularActuals : SimulationEventDetail
            {
                internal IrregularActuals(Simulation.IrregularActuals item) : base(Tags.IrregularActuals) => Item = item;
                public Simulation.IrregularActuals Item { get; }
            }

            [Serializable]
            public sealed class ForwardPassModeChangedTo : SimulationEventDetail
            {
                internal ForwardPassModeChangedTo(ForwardPassMode item) : base(Tags.ForwardPassModeChangedTo) => this.item = item;
                public ForwardPassMode item { get; }
            }

            [Serializable]
            public sealed class DurationAdjustments : SimulationEventDetail
            {
                internal DurationAdjustments(DurationAdjustment[] item) : base(Tags.DurationAdjustments) => Item = item;
                public DurationAdjustment[] Item { get; }
            }

            [Serializable]
            public sealed class ScheduleRevision : SimulationEventDetail
            {
                internal ScheduleRevision(RevisionBatch item) : base(Tags.ScheduleRevision) => Item = item;
                public RevisionBatch Item { get; }
            }
        }

        /// <summary>
        /// One event: evtId is its index, go_instant and end_instant the instants it spans
        /// (equal but for an engine event), amount how far it moved the target finish.
        /// </summary>
        [Serializable]
        public sealed class SimulationEvent
        {
            internal readonly SimulationEventDetail _detail;

            public SimulationEvent(int evtId, int go_instant, int end_instant, int amount, SimulationEventDetail detail)
            {
                this.evtId = evtId;
                this.go_instant = go_instant;
                this.end_instant = end_instant;
                this.amount = amount;
                _detail = detail;
            }

            public int evtId { get; }
            public int go_instant { get; }
            public int end_instant { get; }
            public int amount { get; }
            public SimulationEventDetail detail => _detail;
        }

        /// <summary>Driving path driving_path_index from the start event to the end event (none: the timeline's start).</summary>
        [Serializable]
        public sealed class DrivingPathsInterval
        {
            public DrivingPathsInterval(int driving_path_index, FSharpValueOption<int> driving_path_start_event_inclusive, FSharpValueOption<int> driving_path_end_event_inclusive)
            {
                this.driving_path_index = driving_path_index;
                this.driving_path_start_event_inclusive = driving_path_start_event_inclusive;
                this.driving_path_end_event_inclusive = driving_path_end_event_inclusive;
            }

            public int driving_path_index { get; }
            public FSharpValueOption<int> driving_path_start_event_inclusive { get; }
            public FSharpValueOption<int> driving_path_end_event_inclusive { get; }
        }

        /// <summary>A driving path interval on the timeline: its events, its instants, and whether it follows a ticker event or a revision.</summary>
        [Serializable]
        public sealed class PostprocessedDrivingPathsInterval
        {
            internal readonly int gib;
            internal readonly FSharpValueOption<int> gic;
            internal readonly FSharpValueOption<int> gid;
            internal readonly int gie;
            internal readonly int gif;
            internal readonly bool gig;
            internal readonly bool gih;

            public PostprocessedDrivingPathsInterval(int drivingPathIndex, FSharpValueOption<int> startEventInclusive, FSharpValueOption<int> endEventInclusive,
                int startInstant, int endInstant, bool isTicker, bool isRevision)
            {
                gib = drivingPathIndex;
                gic = startEventInclusive;
                gid = endEventInclusive;
                gie = startInstant;
                gif = endInstant;
                gig = isTicker;
                gih = isRevision;
            }
        }

        /// <summary>The actual dates the simulation set as time ran, in instant order, and its inputs at its last event.</summary>
        [Serializable]
        public sealed class HotSimulation
        {
            public HotSimulation(ActualChange[] actualStartChanges, ActualChange[] actualFinishChanges, ScheduleInputs<Types.UnifiedCalendarVersion> hottestState)
            {
                this.actualStartChanges = actualStartChanges;
                this.actualFinishChanges = actualFinishChanges;
                this.hottestState = hottestState;
            }

            public ActualChange[] actualStartChanges { get; }
            public ActualChange[] actualFinishChanges { get; }
            public ScheduleInputs<Types.UnifiedCalendarVersion> hottestState { get; }
        }

        /// <summary>What the timeline keeps of a simulation to go to its events.</summary>
        [Serializable]
        public sealed class CachedGo
        {
            internal readonly SimulationEvent[] events;
            internal readonly int eventTimelineStartIndexInclusive;
            internal readonly TypedIndexArray<int[]> drivingPaths;
            internal readonly DrivingPathsInterval[] drivingPathsSequence;
            internal readonly TypedIndexArray<int> snapshotIndexByEvent;
            internal readonly TypedIndexArray<int> calendarVersionByEvent;
            internal readonly DurationConsumption[] durationConsumptionSchedule;
            internal readonly OutOfBandDurationConsumptionInstant[] outOfBandDurationConsumptions;
            internal readonly StableOnFinishMinuteSwitchback[] stableOnFinishMinuteSwitchbacks;
            internal readonly ActualChange[] earlyActualStartChanges;
            internal readonly ActualChange[] earlyActualFinishChanges;

            public CachedGo(SimulationEvent[] events, int eventTimelineStartIndexInclusive, TypedIndexArray<int[]> drivingPaths, DrivingPathsInterval[] drivingPathsSequence,
                TypedIndexArray<int> snapshotIndexByEvent, TypedIndexArray<int> calendarVersionByEvent, DurationConsumption[] durationConsumptionSchedule,
                OutOfBandDurationConsumptionInstant[] outOfBandDurationConsumptions, StableOnFinishMinuteSwitchback[] stableOnFinishMinuteSwitchbacks,
                ActualChange[] earlyActualStartChanges, ActualChange[] earlyActualFinishChanges)
            {
                this.events = events;
                this.eventTimelineStartIndexInclusive = eventTimelineStartIndexInclusive;
                this.drivingPaths = drivingPaths;
                this.drivingPathsSequence = drivingPathsSequence;
                this.snapshotIndexByEvent = snapshotIndexByEvent;
                this.calendarVersionByEvent = calendarVersionByEvent;
                this.durationConsumptionSchedule = durationConsumptionSchedule;
                this.outOfBandDurationConsumptions = outOfBandDurationConsumptions;
                this.stableOnFinishMinuteSwitchbacks = stableOnFinishMinuteSwitchbacks;
                this.earlyActualStartChanges = earlyActualStartChanges;
                this.earlyActualFinishChanges = earlyActualFinishChanges;
            }
        }

        /// <summary>
        /// One period's simulation (see simulateDataset): its customized diff (_diff) and
        /// parameters (giz); its events (streamedIrregularActuals) with the driving paths and
        /// their sequence; the changes the playback applies at an instant (hotSimulation's and
        /// the early actual dates, the consumption schedule, the out-of-band consumptions and the
        /// stable-on-finish-minute switchbacks); the indexes of its fixed events and its SDA
        /// range; the schedule revisions (gje) at the revision event (gjn); the target finish
        /// at the period's start (gjt), after the revisions (gju) and the next update's own (gjv).
        /// </summary>
        [Serializable]
        public sealed class DiffSimulation
        {
            internal readonly Customization.CustomizedDiff _diff;
            internal readonly SimulationParameters giz;
            internal readonly (int, RevisionBatch)[] gje;
            internal readonly int gjn;
            internal readonly int gjt;
            internal readonly int gju;
            internal readonly int gjv;

            public DiffSimulation(Customization.CustomizedDiff diff, SimulationParameters parameters, TypedIndexArray<SimulationEvent> streamedIrregularActuals,
                TypedIndexArray<int[]> drivingPaths, DrivingPathsInterval[] drivingPathsSequence, HotSimulation hotSimulation, (int, RevisionBatch)[] scheduleRevisions,
                DurationConsumption[] durationConsumptionSchedule, OutOfBandDurationConsumptionInstant[] outOfBandDurationConsumptions,
                StableOnFinishMinuteSwitchback[] stableOnFinishMinuteSwitchbacks, ActualChange[] earlyActualStartChanges, ActualChange[] earlyActualFinishChanges,
                Dictionary<int, int> expectedRemainingLagMinutesByActivityIndex, TypedIndexArray<int> snapshotIndexByEvent, TypedIndexArray<int> calendarVersionByEvent,
                int revisionsEventIndex, int irregular_actuals_index, int sdaRangeStartInclusive, int sdaRangeEndExclusive, int groupedActualsHereInclusiveLowerBound,
                int durations_adjustments_index, int startTargetFinish, int targetFinishAfterRevisions, int nextTargetFinish,
                int activityPhysicalPercentCompletesHereInclusiveLowerBound, int activityPhysicalPercentCompletesHereInclusiveGrouped,
                int eventTimelineStartIndexInclusive, int eventTimelineLength, int initialTargetFinish, int maxProjectFinish)
            {
                _diff = diff;
                giz = parameters;
                this.streamedIrregularActuals = streamedIrregularActuals;
                this.drivingPaths = drivingPaths;
                this.drivingPathsSequence = drivingPathsSequence;
                this.hotSimulation = hotSimulation;
                gje = scheduleRevisions;
                this.durationConsumptionSchedule = durationConsumptionSchedule;
                this.outOfBandDurationConsumptions = outOfBandDurationConsumptions;
                this.stableOnFinishMinuteSwitchbacks = stableOnFinishMinuteSwitchbacks;
                this.earlyActualStartChanges = earlyActualStartChanges;
                this.earlyActualFinishChanges = earlyActualFinishChanges;
                this.expectedRemainingLagMinutesByActivityIndex = expectedRemainingLagMinutesByActivityIndex;
                this.snapshotIndexByEvent = snapshotIndexByEvent;
                this.calendarVersionByEvent = calendarVersionByEvent;
                gjn = revisionsEventIndex;
                this.irregular_actuals_index = irregular_actuals_index;
                this.sdaRangeStartInclusive = sdaRangeStartInclusive;
                this.sdaRangeEndExclusive = sdaRangeEndExclusive;
                this.groupedActualsHereInclusiveLowerBound = groupedActualsHereInclusiveLowerBound;
                this.durations_adjustments_index = durations_adjustments_index;
                gjt = startTargetFinish;
                gju = targetFinishAfterRevisions;
                gjv = nextTargetFinish;
                this.activityPhysicalPercentCompletesHereInclusiveLowerBound = activityPhysicalPercentCompletesHereInclusiveLowerBound;
                this.activityPhysicalPercentCompletesHereInclusiveGrouped = activityPhysicalPercentCompletesHereInclusiveGrouped;
                this.eventTimelineStartIndexInclusive = eventTimelineStartIndexInclusive;
                this.eventTimelineLength = eventTimelineLength;
                this.initialTargetFinish = initialTargetFinish;
                this.maxProjectFinish = maxProjectFinish;
            }

            public Customization.CustomizedDiff diff => _diff;
            /// <summary>Every event of the simulation, in time order.</summary>
            public TypedIndexArray<SimulationEvent> streamedIrregularActuals { get; }
            public TypedIndexArray<int[]> drivingPaths { get; }
            public DrivingPathsInterval[] drivingPathsSequence { get; }
            public HotSimulation hotSimulation { get; }
            public (int, RevisionBatch)[] scheduleRevisions => gje;
            public DurationConsumption[] durationConsumptionSchedule { get; }
            public OutOfBandDurationConsumptionInstant[] outOfBandDurationConsumptions { get; }
            public StableOnFinishMinuteSwitchback[] stableOnFinishMinuteSwitchbacks { get; }
            public ActualChange[] earlyActualStartChanges { get; }
            public ActualChange[] earlyActualFinishChanges { get; }
            /// <summary>The remaining lag, by relationship id, that the SDA passes start from.</summary>
            public Dictionary<int, int> expectedRemainingLagMinutesByActivityIndex { get; }
            public TypedIndexArray<int> snapshotIndexByEvent { get; }
            public TypedIndexArray<int> calendarVersionByEvent { get; }
            public int irregular_actuals_index { get; }
            public int sdaRangeStartInclusive { get; }
            public int sdaRangeEndExclusive { get; }
            public int groupedActualsHereInclusiveLowerBound { get; }
            public int durations_adjustments_index { get; }
            public int activityPhysicalPercentCompletesHereInclusiveLowerBound { get; }
            public int activityPhysicalPercentCompletesHereInclusiveGrouped { get; }
            public int eventTimelineStartIndexInclusive { get; }
            public int eventTimelineLength { get; }
            public int initialTargetFinish { get; }
            public int maxProjectFinish { get; }
        }

        /// <summary>The simulation did not advance in time.</summary>
        [Serializable]
        public sealed class HungSimulation : Exception
        {
            public HungSimulation(string message) : base(message) { }
        }

        /// <summary>
        /// A point of a simulation: the event (none: the period's start, before any event) and
        /// the instant the data date stands at, which may lie inside an engine event.
        /// </summary>
        [Serializable]
        public sealed class SimulationPtr
        {
            internal readonly DiffSimulation _currentSimulation;
            internal readonly FSharpValueOption<int> _atIndexOrDefault;
            internal readonly int _currentEventIndexOrHotIndexOtherwise;

            public SimulationPtr(DiffSimulation currentSimulation, FSharpValueOption<int> atIndexOrDefault, int currentEventIndexOrHotIndexOtherwise)
            {
                _currentSimulation = currentSimulation;
                _atIndexOrDefault = atIndexOrDefault;
                _currentEventIndexOrHotIndexOtherwise = currentEventIndexOrHotIndexOtherwise;
            }

            public DiffSimulation currentSimulation => _currentSimulation;
            public FSharpValueOption<int> atIndexOrDefault => _atIndexOrDefault;
            public int currentEventIndexOrHotIndexOtherwise => _currentEventIndexOrHotIndexOtherwise;
        }
    }
}
