/*
 * Builds the display data for the timeline details pane and for calendar comparison rows. For
 * calendars, diffShifts sweeps one day's before and after shifts into removed and added stretches,
 * and createItemsForCalendarDay turns both shift lists and that diff into a flat list of
 * parent-linked rows, using getDayShiftsLabels and getDayDiffLabels for the text. For timeline
 * nodes, getForNode looks up the node's period simulation, turns minute offsets into timestamps
 * from the schedule's base date, and returns a details object chosen by the node's type, handing
 * several types to helper methods. The static calendarDiffBuf is filled and read within a single
 * createItemsForCalendarDay call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using static Da.Annotations;
using static Da.Types;
using static Da.ScheduleCaching;
using static Da.Customization;
using Drarotro;
using Drarotro.Scheduling;
using static Drarotro.Scheduling.Engine;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using UtilFs.Collections;
using Microsoft.Collections.Extensions;

namespace Da;

public static partial class TimelineDetails
{
    internal static Dictionary<int, TimelineAggregation.Impacts> progressIntervalImpactsDict = [];
    internal static List<(int, TimelineAggregation.Impacts)> progressIntervalImpactsBuf = [];
    internal static StringBuilder progressIntervalLabelBuf = new StringBuilder();

    internal static MultiValueDictionary<int, (int, RelationshipType)> successorsGrouper = new MultiValueDictionary<int, (int, RelationshipType)>();
    
    /* create item display methods */
    internal static string getShiftTimeString
    (
        int start,
        int finish
    )
    {
        // A fixed midnight is used only as an anchor, so minute offsets become clock times on one
        // day: start 90 becomes one and a half hours after that midnight.
        var startOfDay = new DateTime(2020, 1, 1);
        return Shared.Helpers.getNiceShiftTimeString(startOfDay.AddMinutes(start), startOfDay.AddMinutes(finish));
    }

    /// <summary>
    /// Turns one day's shifts into NoChange labels, one per shift, with an optional prefix on the
    /// first label.
    /// </summary>
    internal static Shared.CalendarDiffShiftLabel[] getDayShiftsLabels
    (
        FSharpValueOption<string> prefix,
        WorkShift[] shifts
    )
    {
        // A day with no shifts still yields exactly one label, so callers never get an empty
        // array; with a prefix it reads as the prefix, a space, then "nonworking".
        if (shifts.Length == 0)
        {
            return
            [
                new Shared.CalendarDiffShiftLabel
                (
                    Shared.CalendarDiffShiftLabelType.NoChange,
                    prefix.IsNone ? "nonworking" : $"{prefix.Value} nonworking"
                )
            ];
        }

        var labels = System.Array.ConvertAll
        (
            shifts,
            shift =>
                new Shared.CalendarDiffShiftLabel
                (
                    Shared.CalendarDiffShiftLabelType.NoChange,
                    getShiftTimeString(shift.StartMinute, shift.FinishMinute)
                )
        );

        // The prefix goes on the first label only, as the prefix, a space, then that label's text.
        // labels[0] always exists here because the empty case has already returned.
        if (prefix.IsSome)
        {
            labels[0] = new Shared.CalendarDiffShiftLabel
            (
                labels[0].labelType,
                $"{prefix.Value} {labels[0].label}"
            );
        }

        return labels;
    }

    /// <summary>
    /// An empty diff gives a single NoChange "none" label. Otherwise each (type, start, finish)
    /// entry becomes a Remove label when its type is a removal and an Add label for anything else,
    /// in the order diffShifts produced them.
    /// </summary>
    internal static Shared.CalendarDiffShiftLabel[] getDayDiffLabels(List<(DiffType, int, int)> diffBuf)
    =>
        (diffBuf.Count == 0) ?
            [
                new Shared.CalendarDiffShiftLabel(Shared.CalendarDiffShiftLabelType.NoChange, "none") 
            ]
        :
        System.Array.ConvertAll
        (
            diffBuf.ToArray(),
            ((DiffType diffType, int start, int finish) item) =>
                new Shared.CalendarDiffShiftLabel
                (
                    item.diffType.IsRemoval ?
                        Shared.CalendarDiffShiftLabelType.Remove
                    :
                        Shared.CalendarDiffShiftLabelType.Add,
                    getShiftTimeString(item.start, item.finish)
                )
        );

    /// <summary>
    /// Sweeps one day from minute 0, walking both shift arrays in order, and appends stretches
    /// covered only by before shifts as Removal and only by after shifts as Addition; stretches
    /// both cover are skipped. Example: before 480–1020 and after 540–1080 give Removal 480–540,
    /// nothing for 540–1020, then Addition 1020–1080. Output is appended to, not cleared.
    /// </summary>
    internal static void diffShifts
    (
        WorkShift[] beforeShifts,
        WorkShift[] afterShifts,
        List<(DiffType, int, int)> output
    )
    {
        // Minutes in a day; the loop stops once timeMin reaches 1440, so nothing that starts after
        // that is reported.
        const int dayLength = 24 * 60;
        int beforeShiftIdx = 0;
        int afterShiftIdx = 0;

        int timeMin = 0;
        while (timeMin < dayLength)
        {
            // Each side's next start is raised to timeMin, so a partly consumed shift resumes
            // where the sweep stopped. An exhausted side reads as Int32.MaxValue and so loses
            // every comparison.
            int beforeStart = (beforeShiftIdx < beforeShifts.Length) ? Math.Max(timeMin, beforeShifts[beforeShiftIdx].StartMinute) : Int32.MaxValue;
            int afterStart = (afterShiftIdx < afterShifts.Length) ? Math.Max(timeMin, afterShifts[afterShiftIdx].StartMinute) : Int32.MaxValue;

            // Only the before side is active here. The stretch ends at the earlier of the before
            // shift's finish and the after side's next start, and it is emitted only if it is
            // non-empty.
            if (beforeStart < afterStart)
            {
                int beforeFinish = beforeShifts[beforeShiftIdx].FinishMinute;
                int intervalFinish = Math.Min(Math.Max(timeMin, beforeFinish), afterStart);

                if (beforeStart < intervalFinish) output.Add((DiffType.Removal, beforeStart, intervalFinish));
                // The index moves on only once the whole shift is consumed; otherwise its
                // remainder competes again in the next round from the new timeMin.
                if (beforeFinish <= intervalFinish) ++beforeShiftIdx;
                timeMin = intervalFinish;
            }
            else if (afterStart < beforeStart)
            {
                // Mirror of the before branch: only the after side is active, so the stretch is
                // recorded as an Addition.
                int afterFinish = afterShifts[afterShiftIdx].FinishMinute;
                int intervalFinish = Math.Min(Math.Max(timeMin, afterFinish), beforeStart);

                if (afterStart < intervalFinish) output.Add((DiffType.Addition, afterStart, intervalFinish));
                if (afterFinish <= intervalFinish) ++afterShiftIdx;
                timeMin = intervalFinish;
            }
            else if (beforeStart != Int32.MaxValue)
            {
                // Both sides start at the same minute, so the overlap is unchanged and nothing is
                // emitted. The sweep jumps to the earlier finish, and whichever shift ends there
                // advances, or both when their finishes are equal.
                int beforeFinish = beforeShifts[beforeShiftIdx].FinishMinute;
                int afterFinish = afterShifts[afterShiftIdx].FinishMinute;

                int intervalFinish = Math.Max(timeMin, Math.Min(beforeFinish, afterFinish));
                if (beforeFinish <= intervalFinish) ++beforeShiftIdx;
                if (afterFinish <= intervalFinish) ++afterShiftIdx;
                timeMin = intervalFinish;
            }
            else
            {
                // Both arrays are exhausted; this value ends the loop.
                timeMin = Int32.MaxValue;
            }
        }
    }

    /// <summary>
    /// Scratch list that createItemsForCalendarDay fills through diffShifts and then reads for the
    /// day row, the Change group and the diff labels. Being static, it keeps its contents between
    /// calls.
    /// </summary>
    internal static List<(DiffType, int, int)> calendarDiffBuf = [];

    /// <summary>
    /// Appends one calendar day as a small tree of rows: a day row under parentId, then Before,
    /// After and Change group rows under the day. Any group with more than three labels also gets
    /// one child row per label. Every row's id is its index in output, and children point to their
    /// parent by that index.
    /// </summary>
    public static void createItemsForCalendarDay
    (
        bool performDiff,
        WorkShift[] beforeShifts,
        FSharpValueOption<string> beforePrefix,
        WorkShift[] afterShifts,
        FSharpValueOption<string> afterPrefix,
        string dayLabel,
        double dayLabelMinWidth,
        int parentId,
        double baseIndentation,
        List<Controls.SuperListBoxItem> output
    )
    {
        // The buffer is cleared and refilled only when performDiff is set; otherwise the labels
        // and flags below read it as it stands.
        if (performDiff)
        {
            calendarDiffBuf.Clear();
            diffShifts(beforeShifts, afterShifts, calendarDiffBuf);
        }

        var beforeShiftLabels = getDayShiftsLabels(beforePrefix, beforeShifts);
        var afterShiftLabels = getDayShiftsLabels(afterPrefix, afterShifts);
        var diffLabels = getDayDiffLabels(calendarDiffBuf);

        {
            // The day row shows dayLabel with the after-side labels and is given whether the diff
            // found any change.
            var dataContext = new CalendarDiffLabeledShiftsDataContext
            (
                dayLabel,
                true,
                dayLabelMinWidth,
                calendarDiffBuf.Count > 0,
                afterShiftLabels,
                true,
                baseIndentation,
                true
            );

            // Row ids equal their positions in output, and later rows store dayIdx as their
            // parent, so output may only be appended to while this runs.
            int dayIdx = output.Count;
            output.Add
            (
                new Controls.SuperListBoxItem
                (
                    dayIdx,
                    dataContext,
                    parentId,
                    3,
                    false,
                    false,
                    false,
                    calendarDiffBuf.Count == 0,
                    false
                )
            );

            // The Before group sits under the day row, indented 20 more than the day, and is
            // passed whether it has more than three labels, the same test that adds per-label rows
            // below.
            var groupBeforeDataContext = new CalendarDiffLabeledShiftsDataContext
            (
                "Before",
                true,
                40,
                false,
                beforeShiftLabels,
                true,
                baseIndentation + 20,
                beforeShiftLabels.Length > 3
            );

            int groupBeforeIdx = output.Count;
            output.Add
            (
                new Controls.SuperListBoxItem
                (
                    groupBeforeIdx,
                    groupBeforeDataContext,
                    dayIdx,
                    3,
                    false,
                    false,
                    false,
                    true,
                    false
                )
            );

            // Past three labels, each label also gets its own child row under the group, wrapped
            // as a one-element sequence.
            if (beforeShiftLabels.Length > 3)
            {
                for (int i = 0; i < beforeShiftLabels.Length; ++i)
                {
                    var label = beforeShiftLabels[i];

                    output.Add
                    (
                        new Controls.SuperListBoxItem
                        (
                            output.Count,
                            Microsoft.FSharp.Collections.SeqModule.Singleton(label),
                            groupBeforeIdx,
                            4,
                            false,
                            false,
                            false,
                            false,
                            false
                        )
                    );
                }
            }

            // The After group mirrors Before, but is also given whether the diff found any change.
            var groupAfterDataContext = new CalendarDiffLabeledShiftsDataContext
            (
                "After",
                true,
                40,
                calendarDiffBuf.Count > 0,
                afterShiftLabels,
                true,
                baseIndentation + 20,
                afterShiftLabels.Length > 3
            );

            int groupAfterIdx = output.Count;
            output.Add
            (
                new Controls.SuperListBoxItem
                (
                    groupAfterIdx,
                    groupAfterDataContext,
                    dayIdx,
                    3,
                    false,
                    false,
                    false,
                    true,
                    false
                )
            );

            if (afterShiftLabels.Length > 3)
            {
                for (int i = 0; i < afterShiftLabels.Length; ++i)
                {
                    var label = afterShiftLabels[i];

                    output.Add
                    (
                        new Controls.SuperListBoxItem
                        (
                            output.Count,
                            Microsoft.FSharp.Collections.SeqModule.Singleton(label),
                            groupAfterIdx,
                            4,
                            false,
                            false,
                            false,
                            false,
                            false
                        )
                    );
                }
            }

            // The Change group lists diffLabels, which hold a single "none" label when the diff is
            // empty, so it never expands in that case.
            var groupDiffDataContext = new CalendarDiffLabeledShiftsDataContext
            (
                "Change",
                true,
                40,
                calendarDiffBuf.Count > 0,
                diffLabels,
                true,
                baseIndentation + 20,
                diffLabels.Length > 3
            );

            int groupDiffIdx = output.Count;
            output.Add
            (
                new Controls.SuperListBoxItem
                (
                    groupDiffIdx,
                    groupDiffDataContext,
                    dayIdx,
                    3,
                    false,
                    false,
                    false,
                    true,
                    false
                )
            );

            if (diffLabels.Length > 3)
            {
                for (int i = 0; i < diffLabels.Length; ++i)
                {
                    var label = diffLabels[i];

                    output.Add
                    (
                        new Controls.SuperListBoxItem
                        (
                            output.Count,
                            Microsoft.FSharp.Collections.SeqModule.Singleton(label),
                            groupDiffIdx,
                            4,
                            false,
                            false,
                            false,
                            false,
                            false
                        )
                    );
                }
            }
        }
    }

    internal static List<int> removedExceptionIdxs = [];
    internal static List<int> addedExceptionIdxs = [];
    internal static List<(int, int)> retainedExceptionIdxPairs = [];
    internal static List<int> unchangedExceptionAfterIdxs = [];

    /// <summary>
    /// Builds a callout holding a single node annotation for one activity. The annotation carries
    /// one subannotation with the activity's code and name and a single item showing label with a
    /// zero contribution.
    /// </summary>
    internal static Shared.GeometryCalloutData getSimpleActivityCalloutData
    (
        Shared.NetworkRenderInputs rendering,
        Guid setId,
        int calloutId,
        int nodeId,
        double barScalar,
        GlobalActivityView globalActivityView,
        string label
    )
    {
        var subannotationItem = new Shared.GeometrySubannotationItem
        (
            label,
            Shared.GeometrySubannotationMeasurement.NewContribution(0)
        );

        var subannotation = new Shared.GeometrySubannotation
        (
            globalActivityView.code,
            globalActivityView.name,
            Shared.GeometrySubannotationIcon.ActivityTask,
            [subannotationItem]
        );

        // The annotation id falls back to -1 when the activity view has no id. It is anchored at
        // the centre of vertex nodeId in the rendering.
        var annotation = new Shared.GeometryAnnotation
        (
            UtilFs.ValueOption.getOrElse(-1, globalActivityView.id),
            Shared.GeometryType.Node,
            rendering.VertexData[nodeId].center,
            [subannotation]
        );

        return new Shared.GeometryCalloutData
        (
            rendering.Id,
            setId,
            calloutId,
            barScalar,
            [annotation]
        );
    }

    /// <summary>
    /// Returns the point halfway along the edge's drawn path. For a bent edge that path runs p,
    /// midpoint, q. halfLen is half the total length, and the point lies on the longer leg, halfLen
    /// minus the shorter leg's length from the midpoint. Example: lenP 3 and lenQ 7 give halfLen 5,
    /// so the point sits 2 units from the midpoint toward q.
    /// </summary>
    internal static Point getEdgeAnnotationPosition(Shared.EdgeStaticData edge)
    {
        var p = edge.center1;
        var q = edge.center2;

        if (edge.useMidpoint)
        {
            var midpoint = edge.midpoint;
            var vecP = p - midpoint;
            var vecQ = q - midpoint;
            var lenP = vecP.Length;
            var lenQ = vecQ.Length;
            var halfLen = 0.5 * (vecP.Length + vecQ.Length);

            if (lenP < lenQ)
            {
                vecQ.Normalize();
                return midpoint + (halfLen - lenP) * vecQ;
            }
            else
            {
                vecP.Normalize();
                return midpoint + (halfLen - lenQ) * vecP;
            }
        }
        else
        {
            // A straight edge uses the plain midpoint between its two centres.
            return p + 0.5 * (q - p);
        }
    }
    
    /// <summary>
    /// Copies an external relationship into display details. Every optional minute offset becomes a
    /// timestamp from the schedule's base date, or null when absent.
    /// </summary>
    internal static Shared.ExternalRelationshipDetails mapExternalRelationshipDetails<A>
    (
        UnifiedSchedule<A> unifiedSchedule,
        ExternalRelationshipWithDrivingDate externalRel
    )
    {
        // Example: offset ValueSome(120) maps to baseDate plus two hours; ValueNone maps to null.
        DateTime? mapToDateTime(FSharpValueOption<int> offset) => offset.IsSome ?
            unifiedSchedule.baseDate.AddMinutes(offset.Value)
            : null;
        
        // The lag is divided by 60 as a double, so 90 becomes 1.5.
        return new Shared.ExternalRelationshipDetails
        (
            externalRel.externalProjectId,
            externalRel.externalActId,
            mapToDateTime(externalRel.externalActRemStart),
            externalRel.externalActId,
            externalRel.externalActName,
            mapToDateTime(externalRel.externalActRemFinish),
            mapToDateTime(externalRel.externalProjectDataDate),
            mapToDateTime(externalRel.externalActActualStart),
            mapToDateTime(externalRel.externalActActualFinish),
            externalRel.relType,
            (double)externalRel.lag / 60,
            externalRel.externalProjectName,
            mapToDateTime(externalRel.drivingDate)
        );
    }

    /// <summary>How a node's events moved the target finish, in days.</summary>
    internal static Shared.TargetFinishMoves getMoves(DateTime baseDate, TargetFinishStats stats) =>
        new Shared.TargetFinishMoves(baseDate.AddMinutes(stats.initialTargetFinish), stats.pushed / (24.0 * 60.0), stats.pulled / (24.0 * 60.0),
            stats.revisionPushed / (24.0 * 60.0), stats.revisionPulled / (24.0 * 60.0), stats.net / (24.0 * 60.0));

    /// <summary>The data contexts of activities' rows in the details.</summary>
    internal static object[] getActivityDataContexts(ScheduleElementViews views, IEnumerable<int> activities) =>
        activities.Select(a => (object)new NetworkRevisionDetailActivityDataContext(views.globalActivityViews.GetActivityView(FSharpValueOption<int>.NewValueSome(a)), Shared.IconMode.Null, default)).ToArray();

    /// <summary>
    /// The details of a timeline node for the details pane: the node's period, its dates, how its
    /// events moved the target finish, and what the node stands for (the activities set at a
    /// progress instant, an engine event's activities, the revisions of a schedule revision, ...).
    /// inputsOutputs are the schedule at the node (a revision's activity calendars).
    /// </summary>
    public static Shared.ITimelineNodeDetails getForNode
    (
        ScheduleInputsOutputsCache scheduleCache,
        ScheduleElementViews views,
        Arrows.Core.PartitionedDataset partitioned,
        CachedScheduleInputsAndOutputs inputsOutputs,
        Guid annotationSetId,
        Shared.NetworkRenderInputs rendering,
        TimelineNodePtr nodePtr
    )
    {
        // All node offsets below are minutes from this base date.
        var timeZeroTimestamp = partitioned.unified.schedule.baseDate;
        var scheduleInputs = inputsOutputs.inputs;
        var timelineNode = nodePtr.Node;
        // The period id indexes this period's simulation result, whose diff holds the data dates
        // before and after the period.
        int diffId = TimelineModule.getPeriodId(timelineNode);
        int periodNumber = TimelineModule.getPeriodNumber(timelineNode);
        var simulationResult = partitioned.simulated.simulations.rawArrayUnsafe[diffId];
        var periodDiff = simulationResult.diff;
        var startBeforeTimestamp = timeZeroTimestamp.AddMinutes(periodDiff.pre.dataDate);
        var startAfterTimestamp = timeZeroTimestamp.AddMinutes(periodDiff.post.dataDate);
        // Records whether the backward pass ran against the project finish rather than an
        // activity.
        var backwardPassIsProject = simulationResult.giz.backwardPassTarget.Equals(BackwardPassTarget.ProjectFinish);
        // Reciprocal of the timeline's largest push/pull size, for example 4 gives 0.25. A zero
        // maximum gives 1.0, which avoids dividing by zero. It is passed to the detail helpers.
        var pushPullSizeFlip = (nodePtr.timeline.maxPushPullSize == 0) ? 1.0 : (1.0 / nodePtr.timeline.maxPushPullSize);

        // The visual structure is optional; its activity geometry dictionary is passed on wrapped
        // as ValueSome only when the structure exists.
        var visualStructure = ScheduleStructure.getVisualStructure(periodDiff.mapping);
        var activityGeometryByElementId = visualStructure.IsSome ?
            FSharpValueOption<Dictionary<int, Trees.ActivityGeometry>>.NewValueSome(visualStructure.Value.activityGeometry)
            : FSharpValueOption<Dictionary<int, Trees.ActivityGeometry>>.ValueNone;
        int nodeId = timelineNode.Id;

        // The earlier cases pattern-match union cases and build details inline. The later ones
        // match on Tag and hand the node type to helper methods with a trailing null argument.
        switch (timelineNode.NodeType)
        {
            case TimelineNodeType.TimelinePeriod periodNode:
            {
                // Adds up the revisions of every revision batch in this period's simulation, to
                // get one total count.
                int revisionCount = simulationResult.gje.Sum(item => item.Item2.changes.Length);
                return new Shared.TimelinePeriodDetails(periodNumber, startBeforeTimestamp, startAfterTimestamp, backwardPassIsProject,
                    getMoves(timeZeroTimestamp, periodNode.item.stats), revisionCount);
            }
            case TimelineNodeType.TimelineInstant instantNode:
                // A period-start instant and a half-step instant carry the same data but become
                // different detail types.
                return instantNode.item.isPeriodStart
                    ? new Shared.PeriodBeginInstantDetails(periodNumber, timeZeroTimestamp.AddMinutes(instantNode.item.instant))
                    : new Shared.HalfStepInstantDetails(periodNumber, timeZeroTimestamp.AddMinutes(instantNode.item.instant));
            case TimelineNodeType.ProgressInterval intervalNode:
            {
                var props = intervalNode.item;
                // The first line shows the target (an activity, or the project finish) with what
                // the interval pushed and pulled it by; the summary only where it moved.
                var target = simulationResult.giz.backwardPassTarget is BackwardPassTarget.Activity activity
                    ? FSharpValueOption<int>.NewValueSome(activity.Item) : FSharpValueOption<int>.ValueNone;
                // The target lookup gets ValueNone when the backward pass aims at the project
                // finish. The final flag is true only when the interval's push/pull size is
                // positive.
                var line1 = new ProgressIntervalLine1DataContext(views.globalActivityViews.GetActivityView(target),
                    new Shared.PushPullSummary(props.stats.pushed, props.stats.pulled, props.stats.net), props.pushPullSize > 0);
                return new Shared.ProgressIntervalDetails(periodNumber, timeZeroTimestamp.AddMinutes(props.partition.Start_Minute),
                    timeZeroTimestamp.AddMinutes(props.partition.Finish_Minute), backwardPassIsProject, getMoves(timeZeroTimestamp, props.stats), line1);
            }
            case TimelineNodeType.EngineEvent engineEvent:
            {
                var props = engineEvent.item;
                // The event index points into this period's simulation events; an engine event
                // names the activities it moved.
                var simEvent = simulationResult.streamedIrregularActuals.rawArrayUnsafe[props.partition.Event_idx_start].detail;
                // Any other event detail yields an empty activity list, so the details show no
                // activity rows.
                var activities = simEvent is Simulation.SimulationEventDetail.EngineEvent e ? e.Item : System.Array.Empty<int>();
                return new Shared.EngineEventDetails(periodNumber, timeZeroTimestamp.AddMinutes(props.partition.Start_Minute), timeZeroTimestamp.AddMinutes(props.partition.Finish_Minute),
                    backwardPassIsProject, getMoves(timeZeroTimestamp, props.stats), getActivityDataContexts(views, activities));
            }
            case TimelineNodeType.ProgressActualsEvent progressNode:
            {
                var props = progressNode.item;
                // Started and finished activities become two separate lists of activity rows.
                return new Shared.ProgressActualsEventDetails(periodNumber, timeZeroTimestamp.AddMinutes(props.partition.Start_Minute), backwardPassIsProject,
                    getMoves(timeZeroTimestamp, props.stats), getActivityDataContexts(views, props.startedActivities), getActivityDataContexts(views, props.finishedActivities));
            }
            case TimelineNodeType.ImproperProgressActualsEvent improperProgressActuals:
            {
                var props = improperProgressActuals.item;
                // The boolean is true only when the phase is PastActuals.
                return new Shared.ImproperProgressActualsEventDetails(periodNumber, props.phase.Equals(Simulation.IrregularActualsPhase.PastActuals), backwardPassIsProject,
                    props.count, getMoves(timeZeroTimestamp, props.stats));
            }
            case TimelineNodeType.DurationAdjustmentsEvent durationAdjustments:
            {
                var props = durationAdjustments.item;
                return new Shared.DurationAdjustmentsEventDetails(periodNumber, backwardPassIsProject, props.count, getMoves(timeZeroTimestamp, props.stats));
            }
            case TimelineNodeType.ImproperProgressActualsGroup improperProgressActualsGroup:
            {
                var props = improperProgressActualsGroup.item;
                return new Shared.ImproperProgressActualsGroupDetails(periodNumber, props.phase.Equals(Simulation.IrregularActualsPhase.PastActuals), props.isStarts, props.count);
            }
            case { Tag: TimelineNodeType.Tags.ScheduleRevisedEvent }:
                return scheduleRevisedEventDetails(partitioned, timeZeroTimestamp, timelineNode, periodNumber, periodDiff, simulationResult, startBeforeTimestamp, startAfterTimestamp, backwardPassIsProject,
                    timelineNode.NodeType, null);
            case { Tag: TimelineNodeType.Tags.ImproperProgressActual }:
                return improperProgressActualDetails(views, annotationSetId, rendering, timeZeroTimestamp, timelineNode, pushPullSizeFlip, activityGeometryByElementId, nodeId, timelineNode.NodeType, null);
            case { Tag: TimelineNodeType.Tags.DurationAdjustment }:
                return durationAdjustmentDetails(views, annotationSetId, rendering, scheduleInputs, pushPullSizeFlip, activityGeometryByElementId, nodeId, timelineNode.NodeType, null);
            case { Tag: TimelineNodeType.Tags.ScheduleRevisionGroup }:
                return revisionGroupDetails(timelineNode, periodNumber, periodDiff, timelineNode.NodeType, null);
            case { Tag: TimelineNodeType.Tags.ScheduleRevision }:
                return getScheduleRevisionDetails(scheduleCache, views, partitioned, annotationSetId, rendering, timeZeroTimestamp, scheduleInputs, timelineNode, periodNumber,
                    periodDiff, simulationResult, startBeforeTimestamp, startAfterTimestamp, pushPullSizeFlip, visualStructure, activityGeometryByElementId, nodeId, timelineNode.NodeType, null);
            // Any node type not matched above raises an exception naming that type.
            default:
                throw new Exception($"Unexpected value {timelineNode.NodeType}");
        };
    }
}
