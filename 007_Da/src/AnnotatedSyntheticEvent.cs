using System;
using Microsoft.FSharp.Core;

namespace Da;

// The revisions of a schedule revision as the timeline shows them: each change event with the
// total float of its activity before the revision (the simulation at the period's end) and after
// it (the next update's own schedule); Int32.MaxValue where the activity is not in that schedule.

/// <summary>A change event with its activity's float before and after.</summary>
[Serializable]
public sealed class bxc<TBefore, TAfter, TEvent>
{
    public bxc(TEvent @event, TBefore beforeFloat, TAfter afterFloat)
    {
        this.@event = @event;
        this.beforeFloat = beforeFloat;
        this.afterFloat = afterFloat;
    }

    public TEvent @event { get; }
    public TBefore beforeFloat { get; }
    public TAfter afterFloat { get; }
}

/// <summary>The same for the name and forecast duration changes.</summary>
[Serializable]
public sealed class bvd<TBefore, TAfter, TEvent>
{
    public bvd(TEvent @event, TBefore beforeFloat, TAfter afterFloat)
    {
        this.@event = @event;
        this.beforeFloat = beforeFloat;
        this.afterFloat = afterFloat;
    }

    public TEvent @event { get; }
    public TBefore beforeFloat { get; }
    public TAfter afterFloat { get; }
}

/// <summary>Relationships (and the activities they bring) added or removed by the next update.</summary>
[Serializable]
public sealed class StructureChangedEvent
{
    public StructureChangedEvent(ScheduleStructure.StructureChangeBatch batch) => this.batch = batch;
    public ScheduleStructure.StructureChangeBatch batch { get; }
}

/// <summary>An activity's forecast duration revised; the diff gives none yet, so nothing builds one.</summary>
[Serializable]
public sealed class ForecastDurationChangedEvent
{
    public ForecastDurationChangedEvent(int activityIndex) => this.activityIndex = activityIndex;
    public int activityIndex { get; }
}

/// <summary>The kind of a revision; its tag is the tag of the AnnotatedSyntheticEvent case.</summary>
[Serializable]
public sealed class SyntheticEventKind
{
    SyntheticEventKind(int tag) => Tag = tag;

    public int Tag { get; }

    public static SyntheticEventKind StructureChangedKind { get; } = new(0);
    public static SyntheticEventKind CalendarEditedKind { get; } = new(1);
    public static SyntheticEventKind CalendarReassignedKind { get; } = new(3);
    public static SyntheticEventKind ActivityTypeChangedKind { get; } = new(4);
    public static SyntheticEventKind ConstraintChangedKind { get; } = new(5);
    public static SyntheticEventKind ActualStartImproperlyChangedKind { get; } = new(6);
    public static SyntheticEventKind ActualFinishImproperlyChangedKind { get; } = new(7);
    public static SyntheticEventKind ForecastDurationChangedKind { get; } = new(8);
    public static SyntheticEventKind SuspendResumeChangedKind { get; } = new(9);
    public static SyntheticEventKind ActivityWbsNodeChangedKind { get; } = new(10);
    public static SyntheticEventKind ActivityNameChangedKind { get; } = new(11);
    public static SyntheticEventKind ActivityExternalEarlyStartChangedKind { get; } = new(12);
    public static SyntheticEventKind ActivityExternalPredecessorModifiedKind { get; } = new(13);
    public static SyntheticEventKind LagChangedKind { get; } = new(14);
}

/// <summary>A revision with its activity's floats.</summary>
[Serializable]
public abstract class AnnotatedSyntheticEvent
{
    public static class Tags
    {
        public const int AnnotatedStructureChanged = 0;
        public const int AnnotatedCalendarReassigned = 3;
        public const int AnnotatedActivityTypeChanged = 4;
        public const int AnnotatedConstraintChanged = 5;
        public const int AnnotatedActualStartImproperlyChanged = 6;
        public const int AnnotatedActualFinishImproperlyChanged = 7;
        public const int AnnotatedForecastDurationChanged = 8;
        public const int AnnotatedSuspendResumeChanged = 9;
        public const int AnnotatedActivityWbsNodeChanged = 10;
        public const int AnnotatedActivityNameChanged = 11;
        public const int AnnotatedLagChanged = 14;
    }

    AnnotatedSyntheticEvent(int tag) => Tag = tag;

    public int Tag { get; }

    public static AnnotatedSyntheticEvent NewAnnotatedStructureChanged(bxc<int, int, StructureChangedEvent> item) => new AnnotatedStructureChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedCalendarReassigned(bxc<int, int, ActivityCalendarReassignedEvent> item) => new AnnotatedCalendarReassigned(item);
    public static AnnotatedSyntheticEvent NewAnnotatedActivityTypeChanged(bxc<int, int, ActivityTypeChangedEvent> item) => new AnnotatedActivityTypeChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedConstraintChanged(bxc<int, int, ConstraintChangedEvent> item) => new AnnotatedConstraintChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedActualStartImproperlyChanged(bxc<int, int, ActualStartImproperlyChangedEvent> item) => new AnnotatedActualStartImproperlyChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedActualFinishImproperlyChanged(bxc<int, int, ActualFinishImproperlyChangedEvent> item) => new AnnotatedActualFinishImproperlyChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedSuspendResumeChanged(bxc<int, int, SuspendResumeChangedEvent> item) => new AnnotatedSuspendResumeChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedActivityWbsNodeChanged(bxc<int, int, ActivityWbsNodeChangedEvent> item) => new AnnotatedActivityWbsNodeChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedActivityNameChanged(bvd<int, int, ActivityNameChangedEvent> item) => new AnnotatedActivityNameChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedLagChanged(bxc<int, int, LagChangedEvent> item) => new AnnotatedLagChanged(item);

    [Serializable]
    public sealed class AnnotatedStructureChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedStructureChanged(bxc<int, int, StructureChangedEvent> item) : base(Tags.AnnotatedStructureChanged) => this.item = item;
        public bxc<int, int, StructureChangedEvent> item { get; }
    }

    [Serializable]
    public sealed class AnnotatedCalendarReassigned : AnnotatedSyntheticEvent
    {
        internal AnnotatedCalendarReassigned(bxc<int, int, ActivityCalendarReassignedEvent> item) : base(Tags.AnnotatedCalendarReassigned) => this.item = item;
        public bxc<int, int, ActivityCalendarReassignedEvent> item { get; }
    }

    [Serializable]
    public sealed class AnnotatedActivityTypeChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedActivityTypeChanged(bxc<int, int, ActivityTypeChangedEvent> item) : base(Tags.AnnotatedActivityTypeChanged) => this.item = item;
        public bxc<int, int, ActivityTypeChangedEvent> item { get; }
    }

    [Serializable]
    public sealed class AnnotatedConstraintChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedConstraintChanged(bxc<int, int, ConstraintChangedEvent> item) : base(Tags.AnnotatedConstraintChanged) => this.item = item;
        public bxc<int, int, ConstraintChangedEvent> item { get; }
    }

    [Serializable]
    public sealed class AnnotatedActualStartImproperlyChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedActualStartImproperlyChanged(bxc<int, int, ActualStartImproperlyChangedEvent> item) : base(Tags.AnnotatedActualStartImproperlyChanged) => this.item = item;
        public bxc<int, int, ActualStartImproperlyChangedEvent> item { get; }
    }

    [Serializable]
    public sealed class AnnotatedActualFinishImproperlyChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedActualFinishImproperlyChanged(bxc<int, int, ActualFinishImproperlyChangedEvent> item) : base(Tags.AnnotatedActualFinishImproperlyChanged) => this.item = item;
        public bxc<int, int, ActualFinishImproperlyChangedEvent> item { get; }
    }

    [Serializable]
    public sealed class AnnotatedForecastDurationChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedForecastDurationChanged(bvd<int, int, ForecastDurationChangedEvent> item) : base(Tags.AnnotatedForecastDurationChanged) => this.item = item;
        public bvd<int, int, ForecastDurationChangedEvent> item { get; }
    }

    [Serializable]
    public sealed class AnnotatedSuspendResumeChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedSuspendResumeChanged(bxc<int, int, SuspendResumeChangedEvent> item) : base(Tags.AnnotatedSuspendResumeChanged) => this.item = item;
        public bxc<int, int, SuspendResumeChangedEvent> item { get; }
    }

    [Serializable]
    public sealed class AnnotatedActivityWbsNodeChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedActivityWbsNodeChanged(bxc<int, int, ActivityWbsNodeChangedEvent> item) : base(Tags.AnnotatedActivityWbsNodeChanged) => this.item = item;
        public bxc<int, int, ActivityWbsNodeChangedEvent> item { get; }
    }

    [Serializable]
    public sealed class AnnotatedActivityNameChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedActivityNameChanged(bvd<int, int, ActivityNameChangedEvent> item) : base(Tags.AnnotatedActivityNameChanged) => this.item = item;
        public bvd<int, int, ActivityNameChangedEvent> item { get; }
    }

    [Serializable]
    public sealed class AnnotatedLagChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedLagChanged(bxc<int, int, LagChangedEvent> item) : base(Tags.AnnotatedLagChanged) => this.item = item;
        public bxc<int, int, LagChangedEvent> item { get; }
    }
}
