using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UtilFs;
using UtilFs.Collections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Drarotro;
using Drarotro.Scheduling.Engine;
using Drarotro.Scheduling.Engine.Dated;
using Da.Shared;

namespace Da;

public static partial class Program
{
    [EntryPoint]
    [STAThread]
    public static int main(string[] argv)
    {
        var utf8 = Encoding.UTF8;

        Streams.ScheduleMerge.mergeSchedules(CancellationToken.None, @"C:\sandbox\problems\missingcolumns\output", @"C:\sandbox\problems\missingcolumns", Streams.ScheduleMerge.ScheduleMergeOutputMode.SingleFile, Streams.ScheduleMerge.ScheduleMergeMode.Auto, utf8);

        Console.WriteLine("The entry point for SDA is now the Da.App project.\nRight click on that project in solution explorer and select Set as Startup Project.");

        Console.Read();

        return 0;
    }

    /// <summary>
    /// Finds the schedule-revised node in the new timeline that matches the old selection. It tries
    /// the same period and batch first, then the first schedule-revised node at the data date, then
    /// the progress node at that instant, so a value is always returned.
    /// </summary>
    internal static FSharpValueOption<TimelineNodePtr> findScheduleRevisedNodePtr(Da.Arrows.Core.PartitionedDataset nextPartitionedDataset, int periodId, int dataDate, int batchId)
    {
        FSharpValueOption<TimelineNode> matchValue = TimelineModule.getScheduleRevisedEventNodeWithSyntheticBatchId(periodId, batchId, nextPartitionedDataset.Timeline);
        TimelineNode node;
        if (matchValue.IsNone)
        {
            FSharpValueOption<TimelineNode> atInstant = TimelineModule.getFirstScheduleRevisedEventNodeAtInstant(dataDate, nextPartitionedDataset.Timeline);
            if (atInstant.IsNone)
            {
                node = pickProgressNodeAtInstant(nextPartitionedDataset.Timeline, dataDate);
            }
            else
            {
                node = atInstant.Item;
            }
        }
        else
        {
            node = matchValue.Item;
        }

        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(nextPartitionedDataset.Timeline, node.Id, dataDate));
    }

    /// <summary>
    /// Looks for the revision node of the given kind under the batch's schedule-revised node and
    /// falls back to the schedule-revised node itself when none matches.
    /// </summary>
    internal static FSharpValueOption<TimelineNodePtr> findScheduleRevisionNodePtr(Da.Arrows.Core.PartitionedDataset nextPartitionedDataset, int periodId, int dataDate, int batchId, SyntheticEventKind revisionKind)
    {
        FSharpValueOption<TimelineNodePtr> matchValue = ValueOption.Map<TimelineNode, TimelineNodePtr>(new ToNodePtrAtInstant(nextPartitionedDataset, dataDate), ValueOption.Bind<TimelineNode, TimelineNode>(new RevisionNodeOfKind(revisionKind), TimelineModule.getScheduleRevisedEventNodeWithSyntheticBatchId(periodId, batchId, nextPartitionedDataset.Timeline)));
        if (matchValue.IsNone)
        {
            return findScheduleRevisedNodePtr(nextPartitionedDataset, periodId, dataDate, batchId);
        }
        return matchValue;
    }

    /// <summary>
    /// Returns the first node in the period's expanded frontier that satisfies pred. When none
    /// matches, it returns the period's last event node, so the period must hold at least one
    /// event.
    /// </summary>
    internal static TimelineNode findNodeInPeriod(Da.Arrows.Core.PartitionedDataset nextPartitionedDataset, int prevSelectedNodePeriodId, FSharpFunc<TimelineNodeType, bool> pred)
    {
        FSharpOption<TimelineNode> found = SeqModule.TryFind<TimelineNode>(new NodeTypeMatches(pred), TimelineModule.traverseExpandedFrontierForward(nextPartitionedDataset.Timeline, true, true, nextPartitionedDataset.Timeline.periodRoots.rawArrayUnsafe[prevSelectedNodePeriodId]));
        TimelineNode[] periodEvents = nextPartitionedDataset.Timeline.timelineEventNodesByPeriod.rawArrayUnsafe[prevSelectedNodePeriodId].Events.rawArrayUnsafe;
        return UtilFs.Option.getOrElse<TimelineNode>(periodEvents[periodEvents.Length - 1], found);
    }

    /// <summary>
    /// Maps the node selected in the previous dataset to the matching node in the re-analysed
    /// dataset. The incoming value must be ValueSome, and the period id from the old node is used
    /// as an index into the new timeline, so the period count must not shrink.
    /// </summary>
    internal static FSharpValueOption<TimelineNodePtr> remapSelectedNode<a>(Annotations.DatasetModel<a> prevDatasetModel, Da.Arrows.Core.PartitionedDataset nextPartitionedDataset, FSharpValueOption<TimelineNodePtr> matchValue, Unit unitVar)
    {
        var tnp = matchValue.Item;
        var node = tnp.Node;
        var periodId = TimelineModule.getPeriodId(node);
        var timeline = nextPartitionedDataset.Timeline;
        {
            var nodeType = node.Kind;
            switch (nodeType.Tag)
            {
                case TimelineNodeType.Tags.TimelineInstant:
                    {
                        var props = ((TimelineNodeType.TimelineInstant)nodeType).item;
                        FSharpValueOption<TimelineNode> found = UtilFs.Collections.Array.tryFindv<TimelineNode>(new MatchesTimelineInstant(props), timeline.timelineEventNodesByPeriod.rawArrayUnsafe[periodId].Instants);
                        // If the instant has gone, the selection falls back to the progress node
                        // at the instant the user last visited.
                        TimelineNode target = found.IsNone ? pickProgressNodeAtInstant(timeline, tnp.VisitedInstant) : found.Item;
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, tnp.VisitedInstant));
                    }
                case TimelineNodeType.Tags.ProgressInterval:
                    {
                        var props = ((TimelineNodeType.ProgressInterval)nodeType).item;
                        TimelineNode[] intervals = timeline.timelineEventNodesByPeriod.rawArrayUnsafe[periodId].ProgressIntervals;
                        FSharpValueOption<TimelineNode> found = UtilFs.Collections.Array.tryFindv<TimelineNode>(new MatchesPartition(props.Partition), intervals);
                        TimelineNode target = found.IsNone ? pickProgressNodeAtInstant(timeline, tnp.VisitedInstant) : found.Item;
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, tnp.VisitedInstant));
                    }
                case TimelineNodeType.Tags.ScheduleRevisedEvent:
                    {
                        var props = ((TimelineNodeType.ScheduleRevisedEvent)nodeType).item;
                        return findScheduleRevisedNodePtr(nextPartitionedDataset, periodId, tnp.VisitedInstant, props.BatchId);
                    }
                case TimelineNodeType.Tags.EngineEvent:
                    {
                        var props = ((TimelineNodeType.EngineEvent)nodeType).item;
                        // Engine events are matched by their detail, read from the previous
                        // simulation at the old event index, and not by that index, because
                        // indices can differ after re-analysis.
                        var prevEvents = prevDatasetModel.Partitioned.Simulation.Periods.rawArrayUnsafe[periodId].Events;
                        Simulation.SimulationEventDetail detail = prevEvents.rawArrayUnsafe[props.Event.Index].Detail;
                        if (detail.Tag != Simulation.SimulationEventDetail.Tags.EngineEvent)
                        {
                            // Timeline engine-event nodes are expected to point only at
                            // engine-event simulation details.
                            throw new Exception("impossible");
                        }
                        var nextEvents = nextPartitionedDataset.Simulation.Periods.rawArrayUnsafe[periodId].Events;
                        // ArrayModule.Find throws when no engine event in the new period matches,
                        // so a vanished engine event raises instead of falling back.
                        TimelineNode target = ArrayModule.Find<TimelineNode>(new MatchesEngineEvent(detail, nextEvents), timeline.timelineEventNodesByPeriod.rawArrayUnsafe[periodId].EngineEvents);
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, tnp.VisitedInstant));
                    }
                case TimelineNodeType.Tags.ImproperProgressActualsEvent:
                    {
                        var props = ((TimelineNodeType.ImproperProgressActualsEvent)nodeType).item;
                        TimelineNode target = props.Phase.Tag == Simulation.IrregularActualsPhase.Tags.Late
                            ? findNodeInPeriod(nextPartitionedDataset, periodId, isLateImproperActualsEvent)
                            : findNodeInPeriod(nextPartitionedDataset, periodId, isEarlyImproperActualsEvent);
                        // Actuals nodes are re-anchored at their own start instant rather than the
                        // visited instant, because the old instant may fall outside the new node.
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, TimelineModule.getStartInstant(target)));
                    }
                case TimelineNodeType.Tags.ProgressActualsEvent:
                    {
                        TimelineNode target = findNodeInPeriod(nextPartitionedDataset, periodId, isProgressActualsEvent);
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, TimelineModule.getStartInstant(target)));
                    }
                case TimelineNodeType.Tags.ImproperProgressActualsGroup:
                    {
                        var props = ((TimelineNodeType.ImproperProgressActualsGroup)nodeType).item;
                        TimelineNode target;
                        if (props.Phase.Tag == Simulation.IrregularActualsPhase.Tags.Late)
                        {
                            target = props.IsFirst
                                ? findNodeInPeriod(nextPartitionedDataset, periodId, isLateImproperActualsGroupFirst)
                                : findNodeInPeriod(nextPartitionedDataset, periodId, isLateImproperActualsGroupRest);
                        }
                        else
                        {
                            target = props.IsFirst
                                ? findNodeInPeriod(nextPartitionedDataset, periodId, isEarlyImproperActualsGroupFirst)
                                : findNodeInPeriod(nextPartitionedDataset, periodId, isEarlyImproperActualsGroupRest);
                        }
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, TimelineModule.getStartInstant(target)));
                    }
                case TimelineNodeType.Tags.ImproperProgressActual:
                    {
                        var props = ((TimelineNodeType.ImproperProgressActual)nodeType).item;
                        // An improper actual is expected to sit under an improper-actuals group,
                        // and the group's phase tells the early and late matches apart.
                        TimelineNodeType parentType = node.Parent.Value.Kind;
                        if (parentType.Tag != TimelineNodeType.Tags.ImproperProgressActualsGroup)
                        {
                            throw new Exception("impossible");
                        }
                        Simulation.IrregularActualsPhase phase = ((TimelineNodeType.ImproperProgressActualsGroup)parentType).item.Phase;
                        FSharpOption<TimelineNode> group = SeqModule.TryFind<TimelineNode>(new MatchesImproperActualsGroup(props, phase), TimelineModule.traverseExpandedFrontierForward(timeline, true, true, timeline.periodRoots.rawArrayUnsafe[periodId]));
                        // Searches the matching group's children first; if the group or the child
                        // is missing, the first node of the same phase in the period is used
                        // instead.
                        FSharpOption<TimelineNode> found = group == null
                            ? null
                            : SeqModule.TryFind<TimelineNode>(new MatchesImproperActual(props), group.Value.Children);
                        TimelineNode target;
                        if (found != null)
                        {
                            target = found.Value;
                        }
                        else if (phase.Tag == Simulation.IrregularActualsPhase.Tags.Late)
                        {
                            target = findNodeInPeriod(nextPartitionedDataset, periodId, isLateImproperActual);
                        }
                        else
                        {
                            target = findNodeInPeriod(nextPartitionedDataset, periodId, isEarlyImproperActual);
                        }
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, TimelineModule.getStartInstant(target)));
                    }
                case TimelineNodeType.Tags.DurationAdjustment:
                    {
                        var props = ((TimelineNodeType.DurationAdjustment)nodeType).item;
                        FSharpOption<TimelineNode> group = SeqModule.TryFind<TimelineNode>(isDurationAdjustmentGroup, TimelineModule.traverseExpandedFrontierForward(timeline, true, true, timeline.periodRoots.rawArrayUnsafe[periodId]));
                        FSharpOption<TimelineNode> found = group == null
                            ? null
                            : SeqModule.TryFind<TimelineNode>(new MatchesDurationAdjustment(props), group.Value.Children);
                        TimelineNode target = found != null
                            ? found.Value
                            : findNodeInPeriod(nextPartitionedDataset, periodId, isDurationAdjustmentFallback);
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, target.Id, TimelineModule.getStartInstant(target)));
                    }
                case TimelineNodeType.Tags.ScheduleRevisionGroup:
                    {
                        var visitedInstant = tnp.VisitedInstant;
                        // Schedule revision groups are expected to carry a batch id, and Value
                        // throws when they do not.
                        return findScheduleRevisionNodePtr(nextPartitionedDataset, periodId, visitedInstant, TimelineModule.tryGetBatchId(node).Value, ((TimelineNodeType.ScheduleRevisionGroup)nodeType).item.Kind);
                    }
                case TimelineNodeType.Tags.ScheduleRevision:
                    {
                        var props = ((TimelineNodeType.ScheduleRevision)nodeType).item;
                        FSharpValueOption<TimelineNodePtr> revised = ValueOption.Map<TimelineNode, TimelineNodePtr>(new ToNodePtrAtVisitedInstant(nextPartitionedDataset, tnp), TimelineModule.getScheduleRevisionNodeWithKindAndTarget(props.Event, timeline.periodRoots.rawArrayUnsafe[periodId]));
                        int batchId = TimelineModule.tryGetBatchId(node).Value;
                        SyntheticEventKind kind = AnnotatedSyntheticEventModule.getKind(props.Event);
                        // An exact match on the revision event wins, otherwise the search widens
                        // to the batch and the kind.
                        if (revised.IsSome)
                        {
                            return revised;
                        }
                        return findScheduleRevisionNodePtr(nextPartitionedDataset, periodId, tnp.VisitedInstant, batchId, kind);
                    }
                default:
                    {
                        // Other node kinds fall back to the period root at the visited instant.
                        TimelineNode root = timeline.periodRoots.rawArrayUnsafe[periodId];
                        return FSharpValueOption<TimelineNodePtr>.NewValueSome(new TimelineNodePtr(timeline, root.Id, tnp.VisitedInstant));
                    }
            }
        }
    }

    internal static Task<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, Da.Arrows.View.ArrowsAnalysisResults>>> startDatasetAnalysis(Types.ApplicationContext appCtx, Services services, Model model, DatasetManagement.OpenProjectModel openProjectModel, DatasetManagement.StoredDataset storedDataset, ScheduleCaching.LoadedDataset loadedDataset, Progress<DelayCalculation.CalculationProgress> progress, Unit unitVar0)
    {
        // Analysis runs on the thread pool so the UI thread stays responsive. Its result is
        // wrapped in Cancellable so that a cancelled run can be told apart from a finished one.
        return Task.Run(new Func<Task<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, Da.Arrows.View.ArrowsAnalysisResults>>>>(new AnalyzeDatasetTask(appCtx, services, model, openProjectModel, storedDataset, loadedDataset, progress).Invoke));
    }

    /// <summary>
    /// Replaces the backward-pass target and handle while keeping every other simulation setting,
    /// and closes any modal. The dataset must be ValueSome.
    /// </summary>
    internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> updateBackwardPassTarget(Model model, BackwardPassTarget target, ElementHandle handle, FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>> matchValue, Unit unitVar)
    {
        Annotations.DatasetModel<Gantt.GanttViewState> ds = matchValue.Item;
        Annotations.SimulationSettings analysisOptions = new Annotations.SimulationSettings(target, handle, ds.SimulationSettings.Mode, ds.SimulationSettings.DurationHours, ds.SimulationSettings.Calendar, ds.SimulationSettings.IncludeActuals, ds.SimulationSettings.Threshold, ds.SimulationSettings.Scope);
        // No event pointer is passed in, so the Gantt view state is rebuilt without keeping a
        // selected event.
        Gantt.GanttViewState newModel = Gantt.updateViewStateAfterReanalysis(model.GanttSettings, ds.Partitioned, FSharpValueOption<TimelineEventPtr>.ValueNone, ds.ViewState);
        return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.Context, model.Settings, model.RecentProjects, ModalDisplay.NoModal, FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>>.NewValueSome(new Annotations.DatasetModel<Gantt.GanttViewState>(ds.Id, ds.Name, analysisOptions, ds.Stored, ds.Partitioned, ds.Cache, ds.Analysis, ds.Notes, ds.Suggestions, ds.Selection, ds.Filter, newModel, ds.History, ds.Progress)), model.Projects, model.GanttSettings, model.Navigation, model.Selection, model.Filters, model.Layout, model.Theme, model.Messages, model.Notifications, model.Status, model.Busy, model.Errors, model.SuperGridBox, model.Screen, model.ScreenVersion, model.OpenProject, model.Loading, model.CancellationSessions, model.CalculationProgress, model.StatusMessage), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
    }

    /// <summary>
    /// Resets the duration setting to the value the loaded simulation used, converted from minutes
    /// to hours. For example, 90 minutes becomes 1.5 hours.
    /// </summary>
    internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> resetDurationFromDataset(Model model, FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>> matchValue, Unit unitVar)
    {
        Annotations.DatasetModel<Gantt.GanttViewState> ds = matchValue.Item;
        int minutes = ds.Partitioned.Simulation.Inputs.DurationMinutes;
        // Dividing by 60d forces floating-point division, so fractions of an hour survive; integer
        // division would turn 90 into 1.
        double hours = minutes / 60d;
        Gantt.GanttViewState newModel = Gantt.updateViewStateAfterReanalysis(model.GanttSettings, ds.Partitioned, FSharpValueOption<TimelineEventPtr>.ValueNone, ds.ViewState);
        Annotations.SimulationSettings settings = ds.SimulationSettings;
        Annotations.SimulationSettings analysisOptions = new Annotations.SimulationSettings(settings.Target, settings.Handle, settings.Mode, hours, settings.Calendar, settings.IncludeActuals, settings.Threshold, settings.Scope);
        Annotations.DatasetModel<Gantt.GanttViewState> newDataset = new Annotations.DatasetModel<Gantt.GanttViewState>(ds.Id, ds.Name, analysisOptions, ds.Stored, ds.Partitioned, ds.Cache, ds.Analysis, ds.Notes, ds.Suggestions, ds.Selection, ds.Filter, newModel, ds.History, ds.Progress);
        return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.Context, model.Settings, model.RecentProjects, ModalDisplay.NoModal, FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>>.NewValueSome(newDataset), model.Projects, model.GanttSettings, model.Navigation, model.Selection, model.Filters, model.Layout, model.Theme, model.Messages, model.Notifications, model.Status, model.Busy, model.Errors, model.SuperGridBox, model.Screen, model.ScreenVersion, model.OpenProject, model.Loading, model.CancellationSessions, model.CalculationProgress, model.StatusMessage), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
    }
}
