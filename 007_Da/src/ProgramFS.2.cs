using Da.Arrows;
using Da.Arrows.Core;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using UtilFs.Collections;

namespace Da
{
  // Out of the build (README, "Not yet in the build"): ProgramFS.cs's timeline helpers, which wait
  // for the timeline look-ups they call (TimelineModule's nodes at an instant, lengths, collapsed
  // ancestors; Program.Remap.cs's remapSelectedNode), and its emptyPage, a second empty annotation
  // page of another shape than Program.32's emptyAnnotationPage.
  public static partial class Program
  {
    internal static TimelineNode pickProgressNodeAtInstant(Timeline timeline, int instant)
    {
      TimelineNode[] nodesIntersecting =
        TimelineModule.getProgressIntervalNodesIntersectingInstant(
          instant, timeline);

      // Three intersecting progress nodes means the instant sits inside the middle one, so that
      // node is picked. With two, a zero-length first node is an instant-sized node exactly at the
      // instant and is preferred; otherwise the second node starts at the instant. The final
      // branch indexes element 0, so the timeline lookup must return at least one node.
      if (nodesIntersecting.Length == 3)
        return nodesIntersecting[1];

      else if (nodesIntersecting.Length == 2)
        return TimelineModule.getLength(nodesIntersecting[0]) == 0
          ? nodesIntersecting[0]
          : nodesIntersecting[1];
        
      else return nodesIntersecting[0];
    }

    public static FSharpValueOption<TimelineNodePtr> getCorrespondingNodeInNewTimeline<TEvent>(
      Annotations.DatasetModel<TEvent> prevDatasetModel,
      PartitionedDataset nextPartitionedDataset)
    
    {
      FSharpValueOption<TimelineNodePtr> prevNodePtr2 =
        prevDatasetModel.navigation.currentNode;

      // With no current node there is nothing to map into the new timeline, so no node is
      // returned.
      if (prevNodePtr2.Tag == 1)
      {
        return correspondingTimelineNodeInNextTimeline(prevDatasetModel,
            nextPartitionedDataset, prevNodePtr2, null);
      }

      else return FSharpValueOption<TimelineNodePtr>.ValueNone;
    }

    public static TimelineNode getNodeFromCurrentInstant<TEvent>(
          Annotations.DatasetModel<TEvent> datasetModel,
          int instant)
    {
      FSharpValueOption<TimelineNode> nodeAtInstant;
      FSharpValueOption<TimelineNodePtr> correspondingNodeAtPreviousNextInstant =
        datasetModel.navigation.currentNode;

      TimelineNodePtr prevNodePtr2;

      FSharpValueOption<TimelineNode> valueOption;

      if (correspondingNodeAtPreviousNextInstant.Tag == 1)
      {
        prevNodePtr2 = correspondingNodeAtPreviousNextInstant.Item;

        // The current node is kept only while the instant lies strictly inside it, so moving along
        // the timeline stays on the same node rather than jumping to a neighbour that shares a
        // boundary.
        valueOption = TimelineModule.containsInstantExclusive(instant, prevNodePtr2.Node)
            ? FSharpValueOption<TimelineNode>.NewValueSome(prevNodePtr2.Node)
            : FSharpValueOption<TimelineNode>.ValueNone;
      }

      else valueOption = FSharpValueOption<TimelineNode>.ValueNone;

      nodeAtInstant = valueOption;

      Timeline timeline = datasetModel.timelineData.timeline;
      TimelineNode node;

      if (nodeAtInstant.Tag == 0)
      {
        TypedIndexArray<Types.ScheduleSnapshot> scheduleSnapshots =
          datasetModel.timelineData.dataset.scheduleSnapshots;

        // The first snapshot's instant maps to the first node of the first period's event nodes.
        // This assumes both the snapshot array and that node array are non-empty.
        if (instant == scheduleSnapshots.rawArrayUnsafe[0].instant)
        {
          TypedIndexArray<PeriodTimelineEventNodes> eventNodesByPeriod =
            timeline.timelineEventNodesByPeriod;
          node = eventNodesByPeriod.rawArrayUnsafe[0].nodes.rawArrayUnsafe[0];
        }

        else
        {
          // Later instants prefer the last schedule-revised event at that instant. A progress
          // interval node is used only when no such event exists.
          FSharpValueOption<TimelineNode> valueOption1 = TimelineModule.getLastScheduleRevisedEventNodeAtInstant(instant, timeline);

          node = valueOption1.Tag == 0
            ? pickProgressNodeAtInstant(timeline, instant)
            : valueOption1.Item;
        }
      }

      else
      {
        node = nodeAtInstant.Item;
      }

      // Whatever node was chosen is replaced by its visible collapsed ancestor, so the returned
      // node is always one the timeline can show.
      return TimelineModule.bubbleUpCollapsed(timeline, node);
    }

    /// <summary>
    /// Shared empty annotation page. Its dictionaries are single instances reused by every caller.
    /// </summary>
    public static Da.Shared.AnnotationPage emptyPage { get; } =
      new Da.Shared.AnnotationPage(null,
        new Dictionary<int, Annotation>(),
        new Dictionary<int, AnnotationIds>());
  }
}
