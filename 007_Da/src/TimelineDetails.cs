using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using Annotations;
using Types;
using ScheduleCaching;
using Customization;
using Drarotro;
using Drarotro.Scheduling;
using Drarotro.Scheduling.Engine;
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
        // Any fixed midnight works here, because only the time of day is formatted. The minutes
        // count from the start of the day, so 540 shows as 09:00.
        var startOfDay = new DateTime(2020, 1, 1);
        return Shared.Helpers.getNiceShiftTimeString(startOfDay.AddMinutes(start), startOfDay.AddMinutes(finish));
    }

    internal static Shared.CalendarDiffShiftLabel[] getDayShiftsLabels
    (
        FSharpValueOption<string> prefix,
        WorkShift[] shifts
    )
    {
        // A day with no shifts still gets one label, so the list always has a row. With a prefix,
        // it reads "<prefix> nonworking".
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

        var labels = Array.ConvertAll
        (
            shifts,
            shift =>
                new Shared.CalendarDiffShiftLabel
                (
                    Shared.CalendarDiffShiftLabelType.NoChange,
                    getShiftTimeString(shift.StartMinute, shift.FinishMinute)
                )
        );

        // The prefix goes only on the first label, so a day's shift list reads "<prefix>
        // 08:00-12:00", "13:00-17:00". The label type stays as it was.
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
    /// Additions are marked Add and removals Remove. An empty diff gives a single "none" label
    /// rather than an empty array.
    /// </summary>
    internal static Shared.CalendarDiffShiftLabel[] getDayDiffLabels(List<(DiffType, int, int)> diffBuf)
    =>
        (diffBuf.Count == 0) ?
            [
                new Shared.CalendarDiffShiftLabel(Shared.CalendarDiffShiftLabelType.NoChange, "none") 
            ]
        :
        Array.ConvertAll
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
    /// Walks one day's minutes once, in shift order, and writes each stretch covered by only one
    /// side: a stretch only in before is a Removal and a stretch only in after is an Addition.
    /// Stretches shared by both sides produce no output. Both arrays are assumed sorted by
    /// StartMinute and non-overlapping. Example: before 480-720 and after 540-720 gives one Removal
    /// (480, 540).
    /// </summary>
    internal static void diffShifts
    (
        WorkShift[] beforeShifts,
        WorkShift[] afterShifts,
        List<(DiffType, int, int)> output
    )
    {
        const int dayLength = 24 * 60;
        int beforeShiftIdx = 0;
        int afterShiftIdx = 0;

        int timeMin = 0;
        // Each pass moves timeMin forward or moves on past a shift, so the loop ends. A finish
        // earlier than timeMin is clamped up to timeMin, so a shift that is already behind the
        // cursor still gets moved past.
        while (timeMin < dayLength)
        {
            // A side with no shifts left reports Int32.MaxValue, so the other side always wins the
            // comparison below. When both sides are used up, the last branch ends the loop.
            int beforeStart = (beforeShiftIdx < beforeShifts.Length) ? Math.Max(timeMin, beforeShifts[beforeShiftIdx].StartMinute) : Int32.MaxValue;
            int afterStart = (afterShiftIdx < afterShifts.Length) ? Math.Max(timeMin, afterShifts[afterShiftIdx].StartMinute) : Int32.MaxValue;

            if (beforeStart < afterStart)
            {
                int beforeFinish = beforeShifts[beforeShiftIdx].FinishMinute;
                // The removal stops where the next after shift begins, even if the before shift
                // runs past it. The rest of the before shift is then compared against that after
                // shift on a later pass.
                int intervalFinish = Math.Min(Math.Max(timeMin, beforeFinish), afterStart);

                if (beforeStart < intervalFinish) output.Add((DiffType.Removal, beforeStart, intervalFinish));
                // Moves to the next before shift only when the whole shift has been used. If it
                // was cut short at afterStart, it stays current, and its leftover part is shared
                // with the after shift.
                if (beforeFinish <= intervalFinish) ++beforeShiftIdx;
                timeMin = intervalFinish;
            }
            else if (afterStart < beforeStart)
            {
                int afterFinish = afterShifts[afterShiftIdx].FinishMinute;
                int intervalFinish = Math.Min(Math.Max(timeMin, afterFinish), beforeStart);

                if (afterStart < intervalFinish) output.Add((DiffType.Addition, afterStart, intervalFinish));
                if (afterFinish <= intervalFinish) ++afterShiftIdx;
                timeMin = intervalFinish;
            }
            else if (beforeStart != Int32.MaxValue)
            {
                int beforeFinish = beforeShifts[beforeShiftIdx].FinishMinute;
                int afterFinish = afterShifts[afterShiftIdx].FinishMinute;

                // Whichever shift ends at intervalFinish is moved past. If both end there, both
                // are. The longer shift's remainder then shows up as a removal or an addition on
                // the next pass.
                int intervalFinish = Math.Max(timeMin, Math.Min(beforeFinish, afterFinish));
                if (beforeFinish <= intervalFinish) ++beforeShiftIdx;
                if (afterFinish <= intervalFinish) ++afterShiftIdx;
                timeMin = intervalFinish;
            }
            else
            {
                // Both sides have run out of shifts. Setting timeMin to Int32.MaxValue ends the
                // loop.
                timeMin = Int32.MaxValue;
            }
        }
    }

    /// <summary>
    /// This buffer is shared across calls. It is cleared only when performDiff is true, so when
    /// performDiff is false the labels and flags below use whatever the last diff left in it. Calls
    /// must run on one thread.
    /// </summary>
    internal static List<(DiffType, int, int)> calendarDiffBuf = [];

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
        // The diff must be finished before getDayDiffLabels and the Count checks below read
        // calendarDiffBuf.
        if (performDiff)
        {
            calendarDiffBuf.Clear();
            diffShifts(beforeShifts, afterShifts, calendarDiffBuf);
        }

        var beforeShiftLabels = getDayShiftsLabels(beforePrefix, beforeShifts);
        var afterShiftLabels = getDayShiftsLabels(afterPrefix, afterShifts);
        var diffLabels = getDayDiffLabels(calendarDiffBuf);

        {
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

            // Each item's id is its index in output. Children pass that index as their parent id,
            // so every parent must be added before its children.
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

            // When there are more than three labels, the group row is flagged on its last
            // argument, and each label is also added as its own child row one level deeper (level
            // 4).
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

            // Same rule as for Before: only more than three labels get their own child rows.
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

            // Same rule again for the change labels. An empty diff still gives one "none" label,
            // so this runs only for real changes.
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
    /// Builds a callout with one annotation that points at a network node's center. The one row
    /// inside carries the given label and a contribution of 0. If the activity view has no id, -1
    /// is used.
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
    /// Gives the point halfway along an edge's length. A straight edge uses its plain midpoint. A
    /// bent edge (useMidpoint) is treated as two legs that meet at the midpoint, and the point is
    /// placed on the longer leg. Example: legs of 2 and 6 give halfLen 4, so the point sits 2 along
    /// the longer leg, measured from the midpoint.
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

            // The halfway point always lies on the longer leg, at halfLen minus the shorter leg's
            // length from the midpoint. Normalize turns the leg into a unit direction. If both
            // legs are zero length, Normalize gives NaN.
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
            return p + 0.5 * (q - p);
        }
    }
    
    internal static Shared.ExternalRelationshipDetails mapExternalRelationshipDetails<A>
    (
        UnifiedSchedule<A> unifiedSchedule,
        ExternalRelationshipWithDrivingDate externalRel
    )
    {
        // Offsets are minutes from the unified schedule's start. An offset with no value maps to a
        // null date, not a default date.
        DateTime? mapToDateTime(FSharpValueOption<int> offset) => offset.IsSome ?
            unifiedSchedule.startTimestamp.AddMinutes(offset.Value)
            : null;
        
        return new Shared.ExternalRelationshipDetails
        (
            externalRel.predecessorProjectId,
            externalRel.predecessorActivityId,
            mapToDateTime(externalRel.predecessorActivityEarlyStart),
            externalRel.predecessorActivityCode,
            externalRel.predecessorActivityName,
            mapToDateTime(externalRel.predecessorActivityEarlyFinish),
            mapToDateTime(externalRel.predecessorActivityAnchorDate),
            mapToDateTime(externalRel.predecessorActivityTargetStartDate),
            mapToDateTime(externalRel.predecessorActivityTargetFinishDate),
            externalRel.relationshipType,
            (double)externalRel.externalLagMinutes / 60,
            externalRel.predecessorProjectTimezone.IsSome ?
                unifiedSchedule.rawSchedule.TimeZone.GetName(externalRel.predecessorProjectTimezone.Value)
                : null,
            mapToDateTime(externalRel.drivingDateOffset)
        );
    }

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
        var timeZeroTimestamp = partitioned.preliminaryAnalysisResult.unifiedSchedule.startTimestamp;
        var scheduleInputs = inputsOutputs.inputs;
        var timelineNode = nodePtr.Node;
        int diffId = TimelineModule.getPeriodId(timelineNode);
        int periodNumber = TimelineModule.getPeriodNumber(timelineNode);
        var periodDiff = partitioned.diffResult.diffedPeriods.rawArrayUnsafe[diffId];
        var simulationResult = partitioned.simulationResult.simulationResults.rawArrayUnsafe[diffId];
        var startBeforeTimestamp = periodDiff.before.beginTimestamp.timestamp;
        var startAfterTimestamp = periodDiff.after.beginTimestamp.timestamp;
        var backwardPassIsProject = partitioned.simulationResult.simulatorSettings.backwardPassTarget.Equals(BackwardPassTarget.ProjectFinish);
        // Scale factor used to normalize push/pull sizes. A maximum of 0 gives 1.0 instead of
        // dividing by zero.
        var pushPullSizeFlip = (nodePtr.timelineRenderInfo.maxPushPullSize == 0) ? 1.0 : (1.0 / nodePtr.timelineRenderInfo.maxPushPullSize);

        var visualStructure = partitioned.simulationResult.coarseAnalysis.dedupedModel.analysisSchedule.rawArrayUnsafe[scheduleInputs.structure].visualStructure;
        // When the schedule structure has no visual structure, no geometry is given, and the
        // detail builders have to handle the ValueNone case.
        var activityGeometryByElementId = visualStructure.IsSome ?
            FSharpValueOption<Dictionary<int, Trees.ActivityGeometry>>.NewValueSome(visualStructure.Value.activityGeometry)
            : FSharpValueOption<Dictionary<int, Trees.ActivityGeometry>>.ValueNone;
        int nodeId = timelineNode.nodeId;

        switch (timelineNode.nodeType)
        {
            case TimelineNodeType.TimelinePeriod periodNode:
            {
                var periodProps = periodNode.item;
                var finishStats = periodProps.finishStats;
                // Adds up the revisions from every backward pass entry in this period's
                // simulation, to get one total count.
                int revisionCount = simulationResult.backwardPassRevisions.Select((item) => item.Item2.revisions.Length).Sum();
                int periodNumberOffHeader = periodNumber;
                var beforeRelativeStartDate = startBeforeTimestamp;
                var afterRelativeStartDate = startAfterTimestamp;
                string beforeStatusDate = periodDiff.before.beginTimestamp.localStatusDate;
                string afterStatusDate = periodDiff.after.beginTimestamp.localStatusDate;
                // Push/pull shows flipped when the backward pass targets the project finish.
                bool pushPullFlipped = backwardPassIsProject;
                int historicDriftMinutes = simulationResult.forwardPassStartRollBackwardMinutes;
                var historicStartBeforeDateTimeCal = timeZeroTimestamp.AddMinutes(historicDriftMinutes);
                // Minutes are converted to days by dividing by 1440. For example, 2880 minutes is
                // a span of 2.0 days.
                double historicStartBeforeCalSpan = (finishStats.calStart - finishStats.historicCalStart) / (24.0 * 60.0);
                // A minute offset from time zero: the roll-back drift plus how far the calendar
                // start moved since the historic calendar start.
                int historicStartBeforeDateTime = historicDriftMinutes + finishStats.calStart - finishStats.historicCalStart;
                var historicStartBeforeDateTimeDataDate = timeZeroTimestamp.AddMinutes(historicStartBeforeDateTime);
                double historicStartBeforeDataDateSpan = (finishStats.dataDate - finishStats.historicDataDate) / (24.0 * 60.0);
                int historicStartAfterDateTimeCal = simulationResult.currentForwardPassStartMinutes;
                var historicStartAfterDateTime = timeZeroTimestamp.AddMinutes(historicStartAfterDateTimeCal);
                return new Shared.TimelinePeriodDetails
                (
                    periodNumberOffHeader,
                    beforeRelativeStartDate,
                    afterRelativeStartDate,
                    beforeStatusDate,
                    afterStatusDate,
                    pushPullFlipped,
                    historicStartBeforeDateTimeCal,
                    historicStartBeforeCalSpan,
                    historicStartBeforeDateTimeDataDate,
                    historicStartBeforeDataDateSpan,
                    historicStartAfterDateTime,
                    finishStats.span / (24.0 * 60.0),
                    revisionCount,
                    periodProps.isUpcoming
                );
            }
            case TimelineNodeType.TimelineInstant instantNode:
            {
                var instantProps = instantNode.item;

                // An instant is matched to its period by the before or after begin. An instant
                // that matches neither gets the empty details.
                if (instantProps.period == periodDiff.before.begin)
                {
                    return new Shared.PeriodBeginInstantDetails(periodNumber, startBeforeTimestamp, periodDiff.before.beginTimestamp.localStatusDate, periodDiff.before.widenings.Length, periodDiff.before.compressions.Length);
                }
                else if (instantProps.period == periodDiff.after.begin)
                {
                    return new Shared.HalfStepInstantDetails(periodNumber, startAfterTimestamp);
                }
                else
                {
                    return Annotations.TimelineNodeDetailsModule.emptyTimelineDetails;
                }
            }
            case { IsTimelineSolidActivitiesSeffectSeg: true }:
            {
                return solidActivitySegmentDetails
                (
                    views,
                    partitioned,
                    annotationSetId,
                    rendering,
                    timeZeroTimestamp,
                    diffId,
                    periodDiff,
                    simulationResult,
                    backwardPassIsProject,
                    pushPullSizeFlip,
                    activityGeometryByElementId,
                    nodeId,
                    timelineNode.nodeType,
                    null
                );
            }
            case { IsTimelineDashedActivitySeffectSeg: true }:
            {
                return dashedActivitySegmentDetails
                (
                    partitioned,
                    timeZeroTimestamp,
                    timelineNode,
                    periodNumber,
                    periodDiff,
                    simulationResult,
                    startBeforeTimestamp,
                    startAfterTimestamp,
                    backwardPassIsProject,
                    timelineNode.nodeType,
                    null
                );
            }
            case { IsTimelineSseffectSdelay: true }:
            {
                return sseffectSdelayDetails
                (
                    views,
                    annotationSetId,
                    rendering,
                    timeZeroTimestamp,
                    timelineNode,
                    pushPullSizeFlip,
                    activityGeometryByElementId,
                    nodeId,
                    timelineNode.nodeType,
                    null
                );
            }
            case { IsSwapSegment: true }:
            {
                return swapSegmentDetails
                (
                    views,
                    annotationSetId,
                    rendering,
                    scheduleInputs,
                    pushPullSizeFlip,
                    activityGeometryByElementId,
                    nodeId,
                    timelineNode.nodeType,
                    null
                );
            }
            case { IsPioApEvent: true }:
            {
                return pioApEventDetails
                (
                    timelineNode,
                    periodNumber,
                    periodDiff,
                    timelineNode.nodeType,
                    null
                );
            }
            case { IsDelayApEvent: true }:
            {
                return mapDelayActualsEventDetail
                (
                    scheduleCache,
                    views,
                    partitioned,
                    annotationSetId,
                    rendering,
                    timeZeroTimestamp,
                    scheduleInputs,
                    timelineNode,
                    periodNumber,
                    periodDiff,
                    simulationResult,
                    startBeforeTimestamp,
                    startAfterTimestamp,
                    pushPullSizeFlip,
                    visualStructure,
                    activityGeometryByElementId,
                    nodeId,
                    timelineNode.nodeType,
                    null
                );
            }
            case TimelineNodeType.EngineEvent engineEvent:
            {
                var engineEventProps = engineEvent.item;
                // The event index points into this period's simulation results. Only a
                // forward-pass mode change has its own detail panel; every other event shows empty
                // details.
                var simEvent = simulationResult.simulationEvents.rawArrayUnsafe[engineEventProps.evt.simulationEventIndex].item;

                switch (simEvent)
                {
                    case Simulation.SimulationEventDetail.ForwardPassModeChangedTo forwardPassModeChanged:
                        return new Shared.ForwardPassModeChangedDetails
                        (
                            forwardPassModeChanged.item.Equals(ForwardPassMode.P6),
                            engineEventProps.started.span / (24.0 * 60.0),
                            backwardPassIsProject,
                            engineEventProps.success
                        );
                    default:
                        return Annotations.TimelineNodeDetailsModule.emptyTimelineDetails;
                }
            }
            case TimelineNodeType.ImproperProgressActualsEvent improperProgressActuals:
            {
                var improperProgressActualsProps = improperProgressActuals.item;

                return new Shared.ImproperProgressActualsEventDetails
                (
                    periodNumber,
                    improperProgressActualsProps.phase.Equals(Simulation.IrregularActualsPhase.PastActuals),
                    backwardPassIsProject,
                    timeZeroTimestamp.AddMinutes(improperProgressActualsProps.possibleMinFinish.start),
                    improperProgressActualsProps.possibleMinFinish.span / (24.0 * 60.0),
                    timeZeroTimestamp.AddMinutes(improperProgressActualsProps.possibleMinFinish.start + improperProgressActualsProps.possibleMinFinish.span),
                    improperProgressActualsProps.error,
                    improperProgressActualsProps.context
                );
            }
            case TimelineNodeType.DurationAdjustmentsEvent durationAdjustments:
            {
                var durationAdjustmentProps = durationAdjustments.item;

                return new Shared.DurationAdjustmentsEventDetails
                (
                    periodNumber,
                    backwardPassIsProject,
                    timeZeroTimestamp.AddMinutes(durationAdjustmentProps.possibleMinFinish.start),
                    durationAdjustmentProps.possibleMinFinish.span / (24.0 * 60.0),
                    timeZeroTimestamp.AddMinutes(durationAdjustmentProps.possibleMinFinish.start + durationAdjustmentProps.possibleMinFinish.span),
                    durationAdjustmentProps.badCount,
                    durationAdjustmentProps.context
                );
            }
            case TimelineNodeType.ImproperProgressActualsGroup improperProgressActualsGroup:
            {
                var improperProgressActualsProps = improperProgressActualsGroup.item;
                
                return new Shared.ImproperProgressActualsGroupDetails
                (
                    periodNumber,
                    improperProgressActualsProps.phase.Equals(Simulation.IrregularActualsPhase.PastActuals),
                    improperProgressActualsProps.count,
                    improperProgressActualsProps.context
                );
            }
            default:
                // Every node type is expected to match a case above. A type added without a case
                // here shows up as a runtime exception, not as a silently empty panel.
                throw new Exception($"Unexpected value {timelineNode.nodeType}");
        };
    }
}
