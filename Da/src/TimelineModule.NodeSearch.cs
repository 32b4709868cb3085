using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Da;

// The timeline's look-ups that the shell's navigation calls (ProgramFS's nodes at an instant,
// Program.EntryPoint's remap of the selected node into a reanalysed timeline).
public static partial class TimelineModule
{
    /// <summary>The progress intervals of every period whose span holds the instant (ends included), in time order.</summary>
    internal static TimelineNode[] getProgressIntervalNodesIntersectingInstant(int instant, Timeline timeline)
    {
        var intervals = timeline.timelineEventNodesByPeriod.rawArrayUnsafe.SelectMany(p => p.progressIntervals).ToArray();
        progressEventNodesBuf.Clear();
        collectProgressEventNodes(instant, intervals, 0, intervals.Length - 1);
        var nodes = progressEventNodesBuf.ToArray();
        progressEventNodesBuf.Clear();
        return nodes;
    }

    internal static int getLength(TimelineNode node) => getFinishInstant(node) - getStartInstant(node);

    internal static bool containsInstantExclusive(int instant, TimelineNode node) => getStartInstant(node) < instant && instant < getFinishInstant(node);

    static IEnumerable<TimelineNode> scheduleRevisedEventNodesAt(int instant, Timeline timeline) =>
        timeline.timelineEventNodesByPeriod.rawArrayUnsafe.SelectMany(p => p.Events.rawArrayUnsafe)
            .Where(n => n.NodeType.Tag == TimelineNodeType.Tags.ScheduleRevisedEvent && getStartInstant(n) == instant);

    static FSharpValueOption<TimelineNode> someIfAny(TimelineNode node) =>
        node == null ? FSharpValueOption<TimelineNode>.ValueNone : FSharpValueOption<TimelineNode>.NewValueSome(node);

    internal static FSharpValueOption<TimelineNode> getFirstScheduleRevisedEventNodeAtInstant(int instant, Timeline timeline) =>
        someIfAny(scheduleRevisedEventNodesAt(instant, timeline).FirstOrDefault());

    internal static FSharpValueOption<TimelineNode> getLastScheduleRevisedEventNodeAtInstant(int instant, Timeline timeline) =>
        someIfAny(scheduleRevisedEventNodesAt(instant, timeline).LastOrDefault());

    /// <summary>
    /// The node as the time axis shows it: a revision group, a revision, an irregular actual
    /// (and its group) or a duration adjustment has no span of its own (spanOf) and stands folded
    /// into the event above it.
    /// </summary>
    internal static TimelineNode bubbleUpCollapsed(Timeline timeline, TimelineNode node)
    {
        while (node.Parent.IsSome && node.NodeType.Tag is TimelineNodeType.Tags.ImproperProgressActualsGroup or TimelineNodeType.Tags.ImproperProgressActual
                   or TimelineNodeType.Tags.DurationAdjustment or TimelineNodeType.Tags.ScheduleRevisionGroup or TimelineNodeType.Tags.ScheduleRevision)
            node = node.Parent.Value;
        return node;
    }

    /// <summary>
    /// The nodes from the given one on, in the timeline's row order with every node expanded: the
    /// node itself if includeStart, then its descendants, then (unless withinSubtree) the rows
    /// after it, into the later periods.
    /// </summary>
    internal static IEnumerable<TimelineNode> traverseExpandedFrontierForward(Timeline timeline, bool includeStart, bool withinSubtree, TimelineNode node)
    {
        if (includeStart) yield return node;
        foreach (var child in node.Children)
        {
            foreach (var n in traverseExpandedFrontierForward(timeline, true, true, child)) yield return n;
        }
        if (withinSubtree) yield break;
        for (var n = node; ; n = n.Parent.Value)
        {
            var siblings = n.Parent.IsSome ? n.Parent.Value.Children : (IReadOnlyList<TimelineNode>)timeline.periodRoots.rawArrayUnsafe;
            for (var i = n.cgh + 1; i < siblings.Count; i++)
            {
                foreach (var x in traverseExpandedFrontierForward(timeline, true, true, siblings[i])) yield return x;
            }
            if (n.Parent.IsNone) yield break;
        }
    }

    /// <summary>The schedule revision's batch of a schedule revised event or of a node below one.</summary>
    internal static FSharpValueOption<int> tryGetBatchId(TimelineNode node)
    {
        for (var n = node; ; n = n.Parent.Value)
        {
            if (n.NodeType is TimelineNodeType.ScheduleRevisedEvent revised) return FSharpValueOption<int>.NewValueSome(revised.item.batchId);
            if (n.Parent.IsNone) return FSharpValueOption<int>.ValueNone;
        }
    }

    internal static FSharpValueOption<TimelineNode> getScheduleRevisedEventNodeWithSyntheticBatchId(int periodId, int batchId, Timeline timeline) =>
        someIfAny(timeline.timelineEventNodesByPeriod.rawArrayUnsafe[periodId].Events.rawArrayUnsafe
            .FirstOrDefault(n => n.NodeType is TimelineNodeType.ScheduleRevisedEvent revised && revised.item.batchId == batchId));

    internal static FSharpValueOption<TimelineNode> getScheduleRevisionGroupNodeOfKind(SyntheticEventKind kind, TimelineNode scheduleRevisedNode) =>
        someIfAny(scheduleRevisedNode.Children.FirstOrDefault(n => n.NodeType is TimelineNodeType.ScheduleRevisionGroup group && group.item.kind.Tag == kind.Tag));

    /// <summary>The revision under the node (a period root) of the same kind and on the same target as the event.</summary>
    internal static FSharpValueOption<TimelineNode> getScheduleRevisionNodeWithKindAndTarget(AnnotatedSyntheticEvent revision, TimelineNode node)
    {
        var target = targetOf(revision);
        return someIfAny(traverseExpandedFrontierForward(null, true, true, node).FirstOrDefault(n => n.NodeType is TimelineNodeType.ScheduleRevision r
            && AnnotatedSyntheticEventModule.getKind(r.item.cgc).Tag == AnnotatedSyntheticEventModule.getKind(revision).Tag && targetOf(r.item.cgc).SequenceEqual(target)));
    }

    /// <summary>
    /// What a revision revises: its activity, relationship batch, calendar, lag or WBS node (a
    /// scheduling option is told by its case).
    /// </summary>
    static int[] targetOf(AnnotatedSyntheticEvent revision) => revision switch
    {
        AnnotatedSyntheticEvent.AnnotatedStructureChanged x => batchKey(x.item.@event.batch),
        AnnotatedSyntheticEvent.AnnotatedStructureChangedWithInversion x => batchKey(x.item.@event.batch),
        AnnotatedSyntheticEvent.AnnotatedCalendarEdited x => new[] { x.item.@event.calendarIdx },
        AnnotatedSyntheticEvent.AnnotatedCalendarReassigned x => new[] { x.item.@event.activityIdx },
        AnnotatedSyntheticEvent.AnnotatedActivityTypeChanged x => new[] { x.item.@event.activity },
        AnnotatedSyntheticEvent.AnnotatedConstraintChanged x => new[] { x.item.@event.activity },
        AnnotatedSyntheticEvent.AnnotatedActualStartImproperlyChanged x => new[] { x.item.@event.activityIdx },
        AnnotatedSyntheticEvent.AnnotatedActualFinishImproperlyChanged x => new[] { x.item.@event.activityIdx },
        AnnotatedSyntheticEvent.AnnotatedForecastDurationChanged x => new[] { x.item.@event.activityIndex },
        AnnotatedSyntheticEvent.AnnotatedSuspendResumeChanged x => new[] { x.item.@event.activity },
        AnnotatedSyntheticEvent.AnnotatedActivityWbsNodeChanged x => new[] { x.item.@event.activityOid },
        AnnotatedSyntheticEvent.AnnotatedActivityNameChanged x => new[] { x.item.@event.activity },
        AnnotatedSyntheticEvent.AnnotatedActivityExternalEarlyStartChanged x => new[] { x.item.@event.activity },
        AnnotatedSyntheticEvent.AnnotatedActivityExternalPredecessorModified x => new[] { x.item.@event.activityOid },
        AnnotatedSyntheticEvent.AnnotatedLagChanged x => new[] { x.item.@event.relId },
        AnnotatedSyntheticEvent.AnnotatedWbsNodeAddedOrRemoved x => new[] { x.item.wbsNode },
        AnnotatedSyntheticEvent.AnnotatedWbsNodeNameChanged x => new[] { x.item.wbsNode },
        _ => new[] { revision.Tag }
    };

    static int[] batchKey(ScheduleStructure.StructureChangeBatch batch) =>
        new[] { batch.isAddition ? 1 : 0 }.Concat(batch.relationships).Append(-1).Concat(batch.activities).ToArray();
}
