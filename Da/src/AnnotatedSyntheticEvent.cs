/*
 * Defines the annotated revisions the timeline shows as a closed set of 22 cases under
 * AnnotatedSyntheticEvent, each with a fixed tag from 0 to 21 and each built through its New
 * factory. Most cases wrap their change event in a bxc or a bvd, which pairs it with the
 * activity's before and after floats. Cases 1 and 2 wrap it in an Annotation instead, and cases 15
 * to 21 hold the bare event with no floats. SyntheticEventKind groups the 22 cases into 18 kinds.
 * getKind maps a revision to its kind by tag alone, folding tags 17 to 21 into the last kind. All
 * properties are get-only, and the data types are marked Serializable.
 */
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
    /// <summary>
    /// Stores the three values exactly as given, with no checks, so a null event or whatever value
    /// marks a missing float reaches every reader unchanged.
    /// </summary>
    public bxc(TEvent @event, TBefore beforeFloat, TAfter afterFloat)
    {
        this.@event = @event;
        this.beforeFloat = beforeFloat;
        this.afterFloat = afterFloat;
    }

    /// <summary>
    /// Get-only, so the triple cannot change after construction; every AnnotatedSyntheticEvent case
    /// that uses it takes int floats for both TBefore and TAfter.
    /// </summary>
    public TEvent @event { get; }
    public TBefore beforeFloat { get; }
    public TAfter afterFloat { get; }
}

/// <summary>The same for the name and forecast duration changes.</summary>
[Serializable]
public sealed class bvd<TBefore, TAfter, TEvent>
{
    /// <summary>
    /// Has the same shape as bxc, but as a separate type it gives the forecast duration case (tag
    /// 8) and the name change case (tag 11) an item type that differs from the eleven cases built
    /// on bxc.
    /// </summary>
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
    /// <summary>
    /// Holds only the batch. Case 0 gets the floats from the bxc that wraps this event, while case
    /// 1 wraps the same event in an Annotation with an int instead.
    /// </summary>
    public StructureChangedEvent(ScheduleStructure.StructureChangeBatch batch) => this.batch = batch;
    public ScheduleStructure.StructureChangeBatch batch { get; }
}

/// <summary>A change event with what the timeline notes of it (an edited calendar's activities, a batch's inverted relationships).</summary>
[Serializable]
public sealed class Annotation<TEvent, TAnnotation>
{
    /// <summary>
    /// Pairs the event with its note and checks neither. The cases that use it, tags 1 and 2, both
    /// take an int as TAnnotation.
    /// </summary>
    public Annotation(TEvent @event, TAnnotation annotation)
    {
        this.@event = @event;
        this.annotation = annotation;
    }

    public TEvent @event { get; }
    public TAnnotation annotation { get; }
}

/// <summary>
/// An unfinished activity whose original duration the next update revised: its remaining duration
/// before and after, and the new original duration (minutes).
/// </summary>
[Serializable]
public sealed class ForecastDurationChangedEvent
{
    /// <summary>
    /// The first three parameters are ints in a row and are stored in that order, so swapped
    /// arguments compile silently. For example, previousDurationMinutes 2400 and
    /// forecastDurationMinutes 3360 record a 960-minute rise in remaining duration.
    /// </summary>
    public ForecastDurationChangedEvent(int activityIndex, int previousDurationMinutes, int forecastDurationMinutes, int originalDurationMinutes)
    {
        this.activityIndex = activityIndex;
        this.previousDurationMinutes = previousDurationMinutes;
        this.forecastDurationMinutes = forecastDurationMinutes;
        this.originalDurationMinutes = originalDurationMinutes;
    }

    /// <summary>
    /// Used only as the item inside a bvd for case 8, so its activity's floats sit on that wrapper,
    /// not here.
    /// </summary>
    public int activityIndex { get; }
    public int previousDurationMinutes { get; }
    public int forecastDurationMinutes { get; }
    public int originalDurationMinutes { get; }
}

/// <summary>The kind of a revision; its tag is the tag of the AnnotatedSyntheticEvent case.</summary>
[Serializable]
public sealed class SyntheticEventKind
{
    /// <summary>
    /// The constructor is private, so the static instances below are the only ones this code
    /// creates, and their tags run from 0 to 17 with no gaps.
    /// </summary>
    SyntheticEventKind(int tag) => Tag = tag;

    /// <summary>
    /// Equals this kind's index in AnnotatedSyntheticEventModule's kinds array, and getKind depends
    /// on that match when it looks a kind up by a revision's tag.
    /// </summary>
    public int Tag { get; }

    /// <summary>
    /// Each kind's tag equals the Tags constant of the matching AnnotatedSyntheticEvent case, from
    /// StructureChanged (0) through WbsNodeNameChanged (16).
    /// </summary>
    public static SyntheticEventKind StructureChangedKind { get; } = new(0);
    public static SyntheticEventKind StructureChangedWithInversionKind { get; } = new(1);
    public static SyntheticEventKind CalendarEditedKind { get; } = new(2);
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
    public static SyntheticEventKind WbsNodeAddedOrRemovedKind { get; } = new(15);
    /// <summary>
    /// getKind sends every revision tag from 17 upward to this kind through its cap of kinds.Length
    /// - 1. A kind added after this one therefore moves that cap and changes which revisions map
    /// where.
    /// </summary>
    public static SyntheticEventKind WbsNodeNameChangedKind { get; } = new(16);
    // The project's scheduling options and default calendar (revisions 17 to 21).
    public static SyntheticEventKind SchedulingOptionChangedKind { get; } = new(17);
}

/// <summary>A revision with its activity's floats.</summary>
[Serializable]
public abstract class AnnotatedSyntheticEvent
{
    /// <summary>
    /// These are the tag values of the 22 cases, one per nested class. Each case passes its own
    /// constant to the base constructor, so Tag can be compared with these constants instead of
    /// testing the runtime type.
    /// </summary>
    public static class Tags
    {
        /// <summary>
        /// Tags 0 to 16 line up one-to-one with the SyntheticEventKind tags of the same name.
        /// </summary>
        public const int AnnotatedStructureChanged = 0;
        public const int AnnotatedStructureChangedWithInversion = 1;
        public const int AnnotatedCalendarEdited = 2;
        public const int AnnotatedCalendarReassigned = 3;
        public const int AnnotatedActivityTypeChanged = 4;
        public const int AnnotatedConstraintChanged = 5;
        public const int AnnotatedActualStartImproperlyChanged = 6;
        public const int AnnotatedActualFinishImproperlyChanged = 7;
        public const int AnnotatedForecastDurationChanged = 8;
        public const int AnnotatedSuspendResumeChanged = 9;
        public const int AnnotatedActivityWbsNodeChanged = 10;
        public const int AnnotatedActivityNameChanged = 11;
        public const int AnnotatedActivityExternalEarlyStartChanged = 12;
        public const int AnnotatedActivityExternalPredecessorModified = 13;
        public const int AnnotatedLagChanged = 14;
        public const int AnnotatedWbsNodeAddedOrRemoved = 15;
        public const int AnnotatedWbsNodeNameChanged = 16;
        /// <summary>
        /// Tags 17 to 21 are the cases that carry the bare event with no floats, and getKind maps
        /// all five to SchedulingOptionChangedKind.
        /// </summary>
        public const int AnnotatedStartToStartLagModeChanged = 17;
        public const int AnnotatedAreExternalRelationshipsActiveChanged = 18;
        public const int AnnotatedProgressedSchedulingModeChanged = 19;
        public const int AnnotatedLagCalendarModeChanged = 20;
        public const int AnnotatedProjectDefaultCalendarChanged = 21;
    }

    /// <summary>
    /// Private, so only the nested case classes can derive from this class, and the set of cases is
    /// closed to the 22 declared below.
    /// </summary>
    AnnotatedSyntheticEvent(int tag) => Tag = tag;

    /// <summary>
    /// Set once by each case's constructor from its Tags constant and never changed, so Tag always
    /// agrees with the case's runtime type.
    /// </summary>
    public int Tag { get; }

    /// <summary>
    /// The factories return the base type. The case constructors are internal, so code outside this
    /// assembly can build cases only through these factories.
    /// </summary>
    public static AnnotatedSyntheticEvent NewAnnotatedStructureChanged(bxc<int, int, StructureChangedEvent> item) => new AnnotatedStructureChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedStructureChangedWithInversion(Annotation<StructureChangedEvent, int> item) => new AnnotatedStructureChangedWithInversion(item);
    /// <summary>
    /// Tags 1 and 2 take an Annotation with an int note instead of before and after floats.
    /// </summary>
    public static AnnotatedSyntheticEvent NewAnnotatedCalendarEdited(Annotation<CalendarEditedEvent, int> item) => new AnnotatedCalendarEdited(item);
    public static AnnotatedSyntheticEvent NewAnnotatedCalendarReassigned(bxc<int, int, ActivityCalendarReassignedEvent> item) => new AnnotatedCalendarReassigned(item);
    public static AnnotatedSyntheticEvent NewAnnotatedActivityTypeChanged(bxc<int, int, ActivityTypeChangedEvent> item) => new AnnotatedActivityTypeChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedConstraintChanged(bxc<int, int, ConstraintChangedEvent> item) => new AnnotatedConstraintChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedActualStartImproperlyChanged(bxc<int, int, ActualStartImproperlyChangedEvent> item) => new AnnotatedActualStartImproperlyChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedActualFinishImproperlyChanged(bxc<int, int, ActualFinishImproperlyChangedEvent> item) => new AnnotatedActualFinishImproperlyChanged(item);
    /// <summary>
    /// Tags 8 and 11 take a bvd; the other float-carrying cases take a bxc, and all of them use int
    /// floats.
    /// </summary>
    public static AnnotatedSyntheticEvent NewAnnotatedForecastDurationChanged(bvd<int, int, ForecastDurationChangedEvent> item) => new AnnotatedForecastDurationChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedSuspendResumeChanged(bxc<int, int, SuspendResumeChangedEvent> item) => new AnnotatedSuspendResumeChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedActivityWbsNodeChanged(bxc<int, int, ActivityWbsNodeChangedEvent> item) => new AnnotatedActivityWbsNodeChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedActivityNameChanged(bvd<int, int, ActivityNameChangedEvent> item) => new AnnotatedActivityNameChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedActivityExternalEarlyStartChanged(bxc<int, int, ActivityExternalEarlyStartChangedEvent> item) => new AnnotatedActivityExternalEarlyStartChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedActivityExternalPredecessorModified(bxc<int, int, ActivityExternalPredecessorModifiedEvent> item) => new AnnotatedActivityExternalPredecessorModified(item);
    public static AnnotatedSyntheticEvent NewAnnotatedLagChanged(bxc<int, int, LagChangedEvent> item) => new AnnotatedLagChanged(item);
    /// <summary>
    /// From tag 15 on, the factories take the bare event, so these cases carry no floats at all.
    /// </summary>
    public static AnnotatedSyntheticEvent NewAnnotatedWbsNodeAddedOrRemoved(WbsNodeAddedOrRemovedEvent item) => new AnnotatedWbsNodeAddedOrRemoved(item);
    public static AnnotatedSyntheticEvent NewAnnotatedWbsNodeNameChanged(WbsNodeNameChangedEvent item) => new AnnotatedWbsNodeNameChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedStartToStartLagModeChanged(StartToStartLagModeChangedEvent item) => new AnnotatedStartToStartLagModeChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedAreExternalRelationshipsActiveChanged(AreExternalRelationshipsActiveChangedEvent item) => new AnnotatedAreExternalRelationshipsActiveChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedProgressedSchedulingModeChanged(ProgressedSchedulingModeChangedEvent item) => new AnnotatedProgressedSchedulingModeChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedLagCalendarModeChanged(LagCalendarModeChangedEvent item) => new AnnotatedLagCalendarModeChanged(item);
    public static AnnotatedSyntheticEvent NewAnnotatedProjectDefaultCalendarChanged(ProjectDefaultCalendarChangedEvent item) => new AnnotatedProjectDefaultCalendarChanged(item);

    /// <summary>
    /// Each case class only fixes its tag and stores its item unchanged; a null item is accepted
    /// without a check.
    /// </summary>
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

    /// <summary>
    /// Declared after the tag 14 case even though its tag is 1; the order of declaration has no
    /// effect on Tag.
    /// </summary>
    [Serializable]
    public sealed class AnnotatedStructureChangedWithInversion : AnnotatedSyntheticEvent
    {
        internal AnnotatedStructureChangedWithInversion(Annotation<StructureChangedEvent, int> item) : base(Tags.AnnotatedStructureChangedWithInversion) => this.item = item;
        public Annotation<StructureChangedEvent, int> item { get; }
    }

    [Serializable]
    public sealed class AnnotatedCalendarEdited : AnnotatedSyntheticEvent
    {
        internal AnnotatedCalendarEdited(Annotation<CalendarEditedEvent, int> item) : base(Tags.AnnotatedCalendarEdited) => this.item = item;
        public Annotation<CalendarEditedEvent, int> item { get; }
    }

    [Serializable]
    public sealed class AnnotatedActivityExternalEarlyStartChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedActivityExternalEarlyStartChanged(bxc<int, int, ActivityExternalEarlyStartChangedEvent> item) : base(Tags.AnnotatedActivityExternalEarlyStartChanged) => this.item = item;
        public bxc<int, int, ActivityExternalEarlyStartChangedEvent> item { get; }
    }

    [Serializable]
    public sealed class AnnotatedActivityExternalPredecessorModified : AnnotatedSyntheticEvent
    {
        internal AnnotatedActivityExternalPredecessorModified(bxc<int, int, ActivityExternalPredecessorModifiedEvent> item) : base(Tags.AnnotatedActivityExternalPredecessorModified) => this.item = item;
        public bxc<int, int, ActivityExternalPredecessorModifiedEvent> item { get; }
    }

    /// <summary>
    /// This is the first case whose item is the bare event; it has no floats for the timeline to
    /// compare.
    /// </summary>
    [Serializable]
    public sealed class AnnotatedWbsNodeAddedOrRemoved : AnnotatedSyntheticEvent
    {
        internal AnnotatedWbsNodeAddedOrRemoved(WbsNodeAddedOrRemovedEvent item) : base(Tags.AnnotatedWbsNodeAddedOrRemoved) => this.item = item;
        public WbsNodeAddedOrRemovedEvent item { get; }
    }

    [Serializable]
    public sealed class AnnotatedWbsNodeNameChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedWbsNodeNameChanged(WbsNodeNameChangedEvent item) : base(Tags.AnnotatedWbsNodeNameChanged) => this.item = item;
        public WbsNodeNameChangedEvent item { get; }
    }

    [Serializable]
    public sealed class AnnotatedStartToStartLagModeChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedStartToStartLagModeChanged(StartToStartLagModeChangedEvent item) : base(Tags.AnnotatedStartToStartLagModeChanged) => this.item = item;
        public StartToStartLagModeChangedEvent item { get; }
    }

    [Serializable]
    public sealed class AnnotatedAreExternalRelationshipsActiveChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedAreExternalRelationshipsActiveChanged(AreExternalRelationshipsActiveChangedEvent item) : base(Tags.AnnotatedAreExternalRelationshipsActiveChanged) => this.item = item;
        public AreExternalRelationshipsActiveChangedEvent item { get; }
    }

    [Serializable]
    public sealed class AnnotatedProgressedSchedulingModeChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedProgressedSchedulingModeChanged(ProgressedSchedulingModeChangedEvent item) : base(Tags.AnnotatedProgressedSchedulingModeChanged) => this.item = item;
        public ProgressedSchedulingModeChangedEvent item { get; }
    }

    [Serializable]
    public sealed class AnnotatedLagCalendarModeChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedLagCalendarModeChanged(LagCalendarModeChangedEvent item) : base(Tags.AnnotatedLagCalendarModeChanged) => this.item = item;
        public LagCalendarModeChangedEvent item { get; }
    }

    [Serializable]
    public sealed class AnnotatedProjectDefaultCalendarChanged : AnnotatedSyntheticEvent
    {
        internal AnnotatedProjectDefaultCalendarChanged(ProjectDefaultCalendarChangedEvent item) : base(Tags.AnnotatedProjectDefaultCalendarChanged) => this.item = item;
        public ProjectDefaultCalendarChangedEvent item { get; }
    }
}

/// <summary>
/// getKind caps the tag at 17 with Math.Min. Tag 5 reads kinds[5], ConstraintChangedKind, while tag
/// 20 reads kinds[17], SchedulingOptionChangedKind.
/// </summary>
public static class AnnotatedSyntheticEventModule
{
    /// <summary>
    /// Ordered by tag, so the kind at index i has Tag i for i from 0 to 17; reordering this array
    /// would make getKind return the wrong kinds.
    /// </summary>
    static readonly SyntheticEventKind[] kinds =
    {
        SyntheticEventKind.StructureChangedKind, SyntheticEventKind.StructureChangedWithInversionKind, SyntheticEventKind.CalendarEditedKind,
        SyntheticEventKind.CalendarReassignedKind, SyntheticEventKind.ActivityTypeChangedKind, SyntheticEventKind.ConstraintChangedKind,
        SyntheticEventKind.ActualStartImproperlyChangedKind, SyntheticEventKind.ActualFinishImproperlyChangedKind, SyntheticEventKind.ForecastDurationChangedKind,
        SyntheticEventKind.SuspendResumeChangedKind, SyntheticEventKind.ActivityWbsNodeChangedKind, SyntheticEventKind.ActivityNameChangedKind,
        SyntheticEventKind.ActivityExternalEarlyStartChangedKind, SyntheticEventKind.ActivityExternalPredecessorModifiedKind, SyntheticEventKind.LagChangedKind,
        SyntheticEventKind.WbsNodeAddedOrRemovedKind, SyntheticEventKind.WbsNodeNameChangedKind, SyntheticEventKind.SchedulingOptionChangedKind
    };

    /// <summary>The kind of a revision: its case's, the scheduling options and default calendar (17-21) one kind.</summary>
    public static SyntheticEventKind getKind(AnnotatedSyntheticEvent revision) => kinds[Math.Min(revision.Tag, kinds.Length - 1)];
}
