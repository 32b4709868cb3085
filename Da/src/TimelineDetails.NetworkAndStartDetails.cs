/*
 * Builds the detail objects shown for timeline revision nodes, and supplies equality and hashing
 * for labelled calendar shift rows. Each builder casts the annotated event to the one case it
 * handles and turns activity indices into activity views. It converts minute offsets from the
 * schedule's base date into dates and wraps the result. The start builders also attach a callout
 * at the activity's geometry when a geometry lookup is given, and an empty callout otherwise. The
 * two structure builders differ only in the case they cast and share networkRevisedDetails. Row
 * equality compares the label first, then every other field, with shift labels compared in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Da.Shared;
using Microsoft.FSharp.Core;

namespace Da;

public static partial class TimelineDetails
{
    /// <summary>
    /// The details of a structure revision: its added or removed activities, and each added or
    /// removed relationship as its predecessor and successor rows (the successor's with the link
    /// type).
    /// </summary>
    internal static ITimelineNodeDetails structureChangedDetails(Annotations.ScheduleElementViews views, Arrows.Core.PartitionedDataset partitioned, ScheduleRevisionProps revision, AnnotatedSyntheticEvent matchValue, Unit unitVar) =>
        networkRevisedDetails(views, partitioned, ((AnnotatedSyntheticEvent.AnnotatedStructureChanged)matchValue).item.@event.batch);

    /// <summary>The details of a structure revision that inverts relationships (reverses the link between two activities): as structureChangedDetails's.</summary>
    internal static ITimelineNodeDetails structureChangedWithInversionDetails(Annotations.ScheduleElementViews views, Arrows.Core.PartitionedDataset partitioned, ScheduleRevisionProps revision, AnnotatedSyntheticEvent matchValue, Unit unitVar) =>
        networkRevisedDetails(views, partitioned, ((AnnotatedSyntheticEvent.AnnotatedStructureChangedWithInversion)matchValue).item.@event.batch);

    /// <summary>
    /// Each relationship index in the batch is read from the unified relationship array and becomes
    /// a two-element row, boxed as object. The predecessor comes first, with no icon and the
    /// default link type; the successor follows, with the Successor icon and the relationship's
    /// type. A batch is either all additions or all removals, so its single isAddition flag covers
    /// every row. Its activities go through getActivityDataContexts.
    /// </summary>
    static ITimelineNodeDetails networkRevisedDetails(Annotations.ScheduleElementViews views, Arrows.Core.PartitionedDataset partitioned, ScheduleStructure.StructureChangeBatch batch)
    {
        // The batch's relationship indices index this array directly, so each must lie within it.
        var rels = partitioned.unified.schedule.network.unifiedRels.rawArrayUnsafe;
        var relationships = batch.relationships.Select(r => (object)new[]
        {
            new NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(FSharpValueOption<int>.NewValueSome(rels[r].predActId)), IconMode.Null, default),
            new NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(FSharpValueOption<int>.NewValueSome(rels[r].succActId)), IconMode.Successor, rels[r].relType),
        }).ToArray();
        return new NetworkRevisedDetails(batch.isAddition, getActivityDataContexts(views, batch.activities), relationships);
    }

    /// <summary>An actual start changed by the next update: the period's start snapshot's (none: not started) and the new one.</summary>
    internal static ITimelineNodeDetails actualStartRevisedDetails(ScheduleCaching.ScheduleInputsOutputsCache scheduleCache, Annotations.ScheduleElementViews views, Arrows.Core.PartitionedDataset partitioned, Guid annotationSetId,
        NetworkRenderInputs rendering, DateTime baseDate, Customization.CustomizedDiff diff, Simulation.DiffSimulation simulation, DateTime beforeDate, DateTime afterDate, double calloutBarScalar,
        FSharpValueOption<Dictionary<int, Trees.ActivityGeometry>> activityGeometryLookup, int calloutId, AnnotatedSyntheticEvent matchValue, Unit unitVar)
    {
        // The cast throws if matchValue is any other case, so this builder must only be dispatched
        // for actual start revisions.
        var startEvent = ((AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged)matchValue).item.@event;
        var activity = new NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(FSharpValueOption<int>.NewValueSome(startEvent.activityIdx)), IconMode.Null, default);
        var before = diff.pre.activityActualStart.rawArrayUnsafe[startEvent.activityIdx];
        // In the pre snapshot, int.MaxValue marks an activity with no actual start; it becomes
        // null and shows as N/A. Any other value is minutes past the base date: 1440 gives the
        // base date plus one day.
        DateTime? beforeStart = before == int.MaxValue ? null : baseDate.AddMinutes(before);
        // Despite its name, afterStartDay is added as minutes, the same unit as the before value.
        DateTime? afterStart = startEvent.afterStartDay.IsSome ? baseDate.AddMinutes(startEvent.afterStartDay.Value) : null;
        var description = new ActualDateImproperlyChangedDescription(true, beforeStart, afterStart, beforeDate, afterDate);
        string label = $"Actual Start: {(beforeStart.HasValue ? beforeStart.Value.ToString() : "N/A")} → {(afterStart.HasValue ? afterStart.Value.ToString() : "N/A")}";
        // When the lookup is present it is indexed by activity index, so it must hold an entry for
        // this activity. The label repeats the before and after dates on the callout.
        return new ActualStartRevisedDetails(activity, beforeStart, afterStart, description,
            activityGeometryLookup.IsNone
                ? GeometryCalloutDataModule.empty
                : getSimpleActivityCalloutData(rendering, annotationSetId, calloutId, activityGeometryLookup.Value[startEvent.activityIdx].geometry, calloutBarScalar, activity.activityView, label));
    }
}

public static partial class TimelineDetails
{
    /// <summary>An activity's external early start revised: the dates before and after (none: N/A) and its external relationships changed.</summary>
    internal static ITimelineNodeDetails externalEarlyStartRevisedDetails(Annotations.ScheduleElementViews views, Guid annotationSetId, NetworkRenderInputs rendering, DateTime baseDate, double calloutBarScalar,
        FSharpValueOption<Dictionary<int, Trees.ActivityGeometry>> activityGeometryLookup, int calloutId, AnnotatedSyntheticEvent matchValue, Unit unitVar)
    {
        var change = ((AnnotatedSyntheticEvent.AnnotatedActivityExternalEarlyStartChanged)matchValue).item.@event;
        var activity = new NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(FSharpValueOption<int>.NewValueSome(change.activity)), IconMode.End, default);
        // A missing date on either side maps to null, which the label shows as N/A; present dates
        // are minute offsets from the base date.
        DateTime? toDate(FSharpValueOption<Drarotro.Scheduling.ExternalEarlyStartDate> d) => d.IsSome ? baseDate.AddMinutes(d.Value.Date) : null;
        var (before, after) = (toDate(change.beforeEarlyStart), toDate(change.afterEarlyStart));
        string label = $"External Early Start: {(before.HasValue ? before.Value.ToString() : "N/A")} → {(after.HasValue ? after.Value.ToString() : "N/A")}";
        // Only the number of relationship changes is passed on, not the changes themselves.
        return new ExternalEarlyStartRevisedDetails(activity, before, after, change.relationshipChanges.Length,
            activityGeometryLookup.IsNone
                ? GeometryCalloutDataModule.empty
                : getSimpleActivityCalloutData(rendering, annotationSetId, calloutId, activityGeometryLookup.Value[change.activity].geometry, calloutBarScalar, activity.activityView, label));
    }
}

/// <summary>A row of the external early starts: the date, whether externals are ignored, the activity.</summary>
[Serializable]
public sealed class ExternalEarlyStartRow<TDate, TIgnored, TActivity>
{
    /// <summary>
    /// The three values are set once here and exposed through get-only properties, so a row cannot
    /// change after construction.
    /// </summary>
    public ExternalEarlyStartRow(TDate date, TIgnored ignored, TActivity activityView)
    {
        this.date = date;
        this.ignored = ignored;
        this.activityView = activityView;
    }

    public TDate date { get; }
    public TIgnored ignored { get; }
    public TActivity activityView { get; }
}

public static partial class TimelineDetails
{
    /// <summary>The hash of a labelled shifts row by the comparer, over every field.</summary>
    internal static int labeledShiftsHash(System.Collections.IEqualityComparer comp, CalendarDiffLabeledShiftsDataContext x, Unit unitVar)
    {
        // Starts at 0. For each field hash h, the running value becomes the constant plus h plus
        // the previous value shifted left 6 and right 2. With a single field h = 1 the result is
        // -1640531527 + 1.
        int hash = 0;
        // Fields are folded in a fixed order, so the same values in different fields give
        // different hashes. Shift labels fold in order as n * 31 + hash through the comparer (A
        // then B gives hashA * 31 + hashB), and a null list counts as 0. The label uses its own
        // string hash, not the comparer.
        foreach (var h in new[] { x.hasChildren ? 1 : 0, x.leftIndentation.GetHashCode(), x.areShiftLabelsMonospace ? 1 : 0, x.shiftLabels is null ? 0 : x.shiftLabels.Aggregate(0, (n, l) => n * 31 + comp.GetHashCode(l)),
            x.isEmphasized ? 1 : 0, x.labelMinWidth.GetHashCode(), x.isLabelMonospace ? 1 : 0, x.label is null ? 0 : x.label.GetHashCode() })
            hash = -1640531527 + (h + ((hash << 6) + (hash >> 2)));
        return hash;
    }

    /// <summary>Labelled shifts rows equal by the comparer: the same label and fields, the shift labels equal in order.</summary>
    internal static bool labeledShiftsEquals(CalendarDiffLabeledShiftsDataContext x, CalendarDiffLabeledShiftsDataContext y, System.Collections.IEqualityComparer comp, Unit unitVar) =>
        y != null && string.Equals(x.label, y.label) && labeledShiftsEqualsExceptLabel(x, y, null) && (x.shiftLabels == null ? y.shiftLabels == null : y.shiftLabels != null && x.shiftLabels.SequenceEqual(y.shiftLabels, new ComparerOf(comp)));

    /// <summary>Labelled shifts rows equal in every field but the label, the shift labels equal in order.</summary>
    internal static bool labeledShiftsEqualsExceptLabel(CalendarDiffLabeledShiftsDataContext x, CalendarDiffLabeledShiftsDataContext y, Unit unitVar) =>
        x.isLabelMonospace == y.isLabelMonospace && x.labelMinWidth == y.labelMinWidth && x.isEmphasized == y.isEmphasized && x.areShiftLabelsMonospace == y.areShiftLabelsMonospace && x.leftIndentation == y.leftIndentation && x.hasChildren == y.hasChildren &&
        (x.shiftLabels == null ? y.shiftLabels == null : y.shiftLabels != null && x.shiftLabels.SequenceEqual(y.shiftLabels));

    /// <summary>
    /// Adapts the non-generic comparer to the generic interface SequenceEqual needs, forwarding
    /// both calls. This lets labeledShiftsEquals compare shift labels by the caller's rule instead
    /// of their own Equals.
    /// </summary>
    sealed class ComparerOf(System.Collections.IEqualityComparer comp) : IEqualityComparer<CalendarDiffShiftLabel>
    {
        public bool Equals(CalendarDiffShiftLabel a, CalendarDiffShiftLabel b) => comp.Equals(a, b);
        public int GetHashCode(CalendarDiffShiftLabel a) => comp.GetHashCode(a);
    }
}
