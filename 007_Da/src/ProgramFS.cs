using Da.Arrows;
using Da.Arrows.Core;
using Da.Shared;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using UtilFs.Collections;


namespace Da
{
  /// <summary>Elmish.WPF updates.
  /// </summary>
  [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  public static partial class Program
  {
    public static FSharpEvent<Program.Msg> externalMsgDispatched { get; } =
      new FSharpEvent<Program.Msg>();

    /// <summary>
    /// Messages from outside the Elmish loop are raised on the WPF dispatcher asynchronously, so
    /// subscribers run on the UI thread after the caller returns. Application.Current must exist at
    /// that point.
    /// </summary>
    public static void dispatchExternalMsg(Program.Msg msg)
    {
      Dispatcher dispatcher = Application.Current.Dispatcher;
      DispatcherExtensions.BeginInvoke(dispatcher,
        new Action(() => { Program.externalMsgDispatched.Trigger(msg); }));
    }

    public static void updateVertexColors<TResult>(
      Types.UnifiedSchedule<TResult> unifiedSchedule, Annotations.NetworkViewState networkState,
      Annotations.ScheduleElementViews views, ScheduleStructure.VisualStructure visualStructure,
      ScheduleCaching.CachedScheduleInputsAndOutputs inputsOutputs)
    
    {
      DateTime nextDataDate = unifiedSchedule.dataDate;
      Da.Shared.NetworkRenderInputs networkRenderInputs = visualStructure.networkRenderInputs;
      TypedIndexArray<Trees.TreeNode> treeNodeByKeyIndex = visualStructure.tree.treeNodeByKeyIndex;
      Annotations.GlobalActivityViews globalActivityViews = views.globalActivityViews;

      // Every mode repaints every vertex through colorVerticesUniformly; only the colouring
      // strategy passed in changes. Unknown tags fall back to the default colouring.
      switch (networkState.colorMode.Tag)
      {
        case 0:
        default:
          colorVerticesUniformly(networkRenderInputs, treeNodeByKeyIndex,
            globalActivityViews, Program.ByDefault.Instance);

          break;

        case 1:

          TypedIndexArray<int> activityWbsNodes = inputsOutputs.inputs.activityWbsNodes;
          TypedIndexArray<WbsTrees.WbsNodeView> wbsNodeViews = views.wbsNodeViews;

          colorVerticesUniformly(networkRenderInputs, treeNodeByKeyIndex,
            globalActivityViews, new Program.ByWbsGroups(activityWbsNodes, wbsNodeViews));

          break;

        case 2:

          TypedIndexArray<ActivityInputs> activities = inputsOutputs.inputs.activities;
          TypedIndexArray<Types.UnifiedCalendarVersion> calendarVersions = inputsOutputs.inputs.calendarVersions;
          TypedIndexArray<Types.CalendarView> calendarViews = views.calendarViews;

          colorVerticesUniformly(networkRenderInputs,
            visualStructure.tree.treeNodeByKeyIndex, views.globalActivityViews,
            new Program.ByCalendars(
                activities,
                calendarVersions,
                calendarViews));

          break;

        case 3:

          TypedIndexArray<ActivityConstraint> activityConstraints =
              inputsOutputs.inputs.activityConstraints;

          colorVerticesUniformly(networkRenderInputs,
            visualStructure.tree.treeNodeByKeyIndex, views.globalActivityViews,
            new Program.ByConstraints(activityConstraints));

          break;

        // Date modes are relative to the current snapshot's data date. They colour using the
        // remaining early dates from the forward pass, which may be null for an activity.
        case 4:
          Annotations.TimeColorer timeColorer = views.timeColorer;
          TypedIndexArray<DateTime?> actRemEarlyStarts =
            inputsOutputs.outputs.forwardPass.actRemEarlyStarts;
          TypedIndexArray<ActivityInputs> activities1 = inputsOutputs.inputs.activities;

          colorVerticesUniformly(networkRenderInputs,
              visualStructure.tree.treeNodeByKeyIndex, views.globalActivityViews,
              new Program.ByEarlyStarts(
                  nextDataDate,
                  timeColorer,
                  actRemEarlyStarts,
                  activities1));

          break;

        case 5:

          timeColorer = views.timeColorer;
          TypedIndexArray<DateTime?> actRemEarlyFinishes =
                inputsOutputs.outputs.forwardPass.actRemEarlyFinishes;

          TypedIndexArray<ActivityInputs> activities2 = inputsOutputs.inputs.activities;

          colorVerticesUniformly(networkRenderInputs,
              visualStructure.tree.treeNodeByKeyIndex, views.globalActivityViews,
              new Program.ByEarlyFinishes(
                  nextDataDate,
                  timeColorer,
                  actRemEarlyFinishes,
                  activities2));

          break;
      }
    }

    public static void updateVertexLabels<TResult>(
      Types.UnifiedSchedule<TResult> unifiedSchedule, Annotations.NetworkViewState networkState,
      ScheduleStructure.VisualStructure visualStructure, 
      ScheduleCaching.CachedScheduleInputsAndOutputs inputsOutputs)
    
    {
      Da.Shared.NetworkRenderInputs networkRenderInputs = visualStructure.networkRenderInputs;
      TypedIndexArray<Trees.TreeNode> treeNodeByKeyIndex = visualStructure.tree.treeNodeByKeyIndex;
      Da.Shared.VertexData[] vertexDatas = networkRenderInputs.VertexData;
      Da.Shared.LabelsMode labelsMode = networkState.labelsMode;
      TypedIndexArray<string> activityIds = unifiedSchedule.texts.activityIds;
      TypedIndexArray<string> activityNames = unifiedSchedule.texts.names;
      TypedIndexArray<int> activityNameIndices = inputsOutputs.inputs.activityNames;
      Dictionary<ValueTuple<int, int>, string> chainLabelsCache = networkState.chainLabels;
      Dictionary<ValueTuple<int, int, int>, string> chainLabelsCache2 = networkState.chainFullLabels;

      for (int i = 0; i < vertexDatas.Length; i++)
      {
        VertexData vData = vertexDatas[i];
        // Vertex data and tree nodes share one index, so the two arrays must be the same length
        // and in the same order.
        Trees.TreeNode treeNode = treeNodeByKeyIndex.rawArrayUnsafe[i];
        Trees.NodeType tag = treeNode.nodeType;
        string label;

        switch (tag.Tag)
        {

          case 1:
          {
            Trees.NodeType.SimpleChain simpleChain = (Trees.NodeType.SimpleChain)tag;

            Trees.ChainLink[] links = simpleChain.item;
            // Both ends of the chain are read from the links array, so every simple chain must
            // hold at least one link. With one link, the first and last activity are the same.
            int indexOfFirst = links[0].activityIndex;
            int indexOfLast = links[links.Length - 1].activityIndex;

            switch (labelsMode.Tag)
            {
              case 1:
              {
                // Id-only chain labels are cached by first and last activity index alone. The
                // chain length is not part of the key, so two chains with the same ends but
                // different lengths share one cached label.
                ValueTuple<int, int> tuple2 = new ValueTuple<int, int>(indexOfFirst, indexOfLast);

                FSharpValueOption<string> valueOption = UtilFs.General.TryGet(chainLabelsCache, tuple2);

                if (valueOption.Tag == 1)
                {
                  label = valueOption.Item;
                  break;
                }

                // A two-link chain reads "A and B". Longer chains show how many links are hidden
                // between the ends; for example, a chain of 5 links gives "A ... 3 ... B".
                string middle = links.Length == 2
                  ? " and "
                  : $" ... {links.Length - 2} ... ";

                string str3 = activityIds.rawArrayUnsafe[indexOfFirst] + middle
                  + activityIds.rawArrayUnsafe[indexOfLast];

                chainLabelsCache[tuple2] = str3;
                label = str3;
                break;
              }

              case 2:
              {
                int vId1 = activityNameIndices.rawArrayUnsafe[indexOfFirst];
                int vId2 = activityNameIndices.rawArrayUnsafe[indexOfLast];
                // The full-label cache key includes the chain length along with both ends, so the
                // hidden-count text always matches the chain it was built for.
                ValueTuple<int, int, int> valueTuple2 =
                  new ValueTuple<int, int, int>(indexOfFirst, links.Length, indexOfLast);

                FSharpValueOption<string> valueOption2 = UtilFs.General.TryGet(chainLabelsCache2, valueTuple2);

                if (valueOption2.Tag == 1)
                {
                  label = valueOption2.Item;
                  break;
                }

                string middle = links.Length == 2
                  ? " and "
                  : $" ... {links.Length - 2} ... ";

                string str14 =
                  $"{activityIds.rawArrayUnsafe[indexOfFirst]}: {activityNames.rawArrayUnsafe[vId1]}{middle}{activityIds.rawArrayUnsafe[indexOfLast]}: {activityNames.rawArrayUnsafe[vId2]}";

                chainLabelsCache2[valueTuple2] = str14;
                label = str14;
                break;
              }

              case 0:
              default:
                label = "";
                break;
            }
            break;
          }

          case 0:
          default:
          {
            Trees.NodeType.Activity activity = (Trees.NodeType.Activity)tag;

            switch (labelsMode.Tag)
            {
              case 1:
                label = activityIds.rawArrayUnsafe[activity.item];
                break;

              case 2:
                string idString6 = activityIds.rawArrayUnsafe[activity.item];
                string str15 = ": ";
                // Activity names are looked up through an index table, not by activity index
                // directly, so names can be shared between activities.
                int activityNameIndex = activityNameIndices.rawArrayUnsafe[activity.item];
                string nameString2 = activityNames.rawArrayUnsafe[activityNameIndex];

                label = idString6 + str15 + nameString2;
                break;

              case 0:
              default:
                label = "";
                break;
            }
            break;
          }

          case 3:

            switch (labelsMode.Tag)
            {
              case 1:
                label = "FIN";
                break;

              case 2:
                label = "FIN: [Project Finish]";
                break;

              case 0:
              default:
                label = "";
                break;
            }
            break;

          case 2:

            switch (labelsMode.Tag)
            {
              case 1:
                label = "STA";
                break;

              case 2:
                label = "STA: [Project Start]";
                break;

              case 0:
              default:
                label = "";
                break;
            }
            break;
        }

        // The label is written on the shared vertex data in place; no new render inputs are
        // created.
        vData.label = label;
      }
    }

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

    public static Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<TModelMsg, Unit>, Unit>>>
      ifDatasetExists<TModelMsg>(
        FSharpFunc<Annotations.DatasetModel<Gantt.GanttViewState>,
        Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<TModelMsg, Unit>, Unit>>>>
          getResult,
        Program.Model model)
    {
      FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>> activeDatasetModel =
        model.activeDatasetModel;

      // When no dataset is active, the model is returned unchanged with no commands, and getResult
      // is not called.
      if (activeDatasetModel.Tag == 1)
      {
        return getResult.Invoke(activeDatasetModel.Item);
      }

      else
      {
        return new Tuple<Program.Model, FSharpList<FSharpFunc<FSharpFunc<TModelMsg, Unit>, Unit>>>(
          model,
          FSharpList<FSharpFunc<FSharpFunc<TModelMsg, Unit>, Unit>>.Empty);
      }
    }
  }
}
