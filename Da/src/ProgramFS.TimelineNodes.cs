/*
 * Finds the timeline node to show for an instant, and carries the selected node over to a new
 * dataset. getNodeFromCurrentInstant keeps the model's selected node while it contains the
 * instant. Otherwise it takes the first period's first event node at the first snapshot's data
 * date, else the last schedule-revised event node at the instant, else a progress node from
 * pickProgressNodeAtInstant. Whatever it picks is then passed through bubbleUpCollapsed.
 * getCorrespondingNodeInNewTimeline hands a selected node to remapSelectedNode and yields none
 * when nothing is selected.
 */
using Da.Arrows;
using static Da.Arrows.Core;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using UtilFs.Collections;

namespace Da
{
  // ProgramFS.cs's timeline helpers, built with Program.Remap.cs (they call each other).
  public static partial class Program
  {
    /// <summary>
    /// Chooses among the progress interval nodes that meet the instant: of three, the middle one;
    /// of two, the first only when it has zero length, else the second; otherwise the first, so at
    /// least one node must come back.
    /// </summary>
    internal static TimelineNode pickProgressNodeAtInstant(Timeline timeline, int instant)
    {
      TimelineNode[] nodesIntersecting =
        TimelineModule.getProgressIntervalNodesIntersectingInstant(
          instant, timeline);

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
        prevDatasetModel.timelineState.selectedNode;

      // Tag 1 is ValueSome, so only a selected node is remapped.
      if (prevNodePtr2.Tag == 1)
      {
        return remapSelectedNode(prevDatasetModel,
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
        datasetModel.timelineState.selectedNode;

      TimelineNodePtr prevNodePtr2;

      FSharpValueOption<TimelineNode> valueOption;

      if (correspondingNodeAtPreviousNextInstant.Tag == 1)
      {
        prevNodePtr2 = correspondingNodeAtPreviousNextInstant.Item;

        // The selected node is kept only when containsInstantExclusive accepts the instant;
        // otherwise the search below runs.
        valueOption = TimelineModule.containsInstantExclusive(instant, prevNodePtr2.Node)
            ? FSharpValueOption<TimelineNode>.NewValueSome(prevNodePtr2.Node)
            : FSharpValueOption<TimelineNode>.ValueNone;
      }

      else valueOption = FSharpValueOption<TimelineNode>.ValueNone;

      nodeAtInstant = valueOption;

      Timeline timeline = datasetModel.partitioned.timeline;
      TimelineNode node;

      if (nodeAtInstant.Tag == 0)
      {
        TypedIndexArray<Types.ScheduleSnapshot> scheduleSnapshots =
          datasetModel.partitioned.unified.snapshots;

        // At the first snapshot's data date, the first event node of the first period is taken
        // without searching.
        if (instant == scheduleSnapshots.rawArrayUnsafe[0].dataDate)
        {
          TypedIndexArray<PeriodTimelineEventNodes> eventNodesByPeriod =
            timeline.timelineEventNodesByPeriod;
          node = eventNodesByPeriod.rawArrayUnsafe[0].Events.rawArrayUnsafe[0];
        }

        else
        {
          FSharpValueOption<TimelineNode> valueOption1 = TimelineModule.getLastScheduleRevisedEventNodeAtInstant(instant, timeline);

          // Tag 0 means there is no schedule-revised event node at this instant, so a progress
          // node is picked instead.
          node = valueOption1.Tag == 0
            ? pickProgressNodeAtInstant(timeline, instant)
            : valueOption1.Item;
        }
      }

      else
      {
        node = nodeAtInstant.Item;
      }

      return TimelineModule.bubbleUpCollapsed(timeline, node);
    }
  }
}
