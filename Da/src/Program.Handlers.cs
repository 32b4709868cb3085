using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Da.Shared;
using Da.Views;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static Da.Annotations;
using static Da.Arrows.Core;
using static Da.Arrows.View;
using static Da.DelayCalculation;
using static Da.Gantt;
using static Da.Simulation;
using static Da.Types;
using static Drarotro.Scheduling.Engine;

namespace Da;

/// <summary>The closures and tasks the handlers of Program.EntryPoint, .UpdateHelpers, .NavigationHelpers and .StartupClosures name.</summary>
public static partial class Program
{
    /// <summary>
    /// The analysis of a loaded dataset: its stored settings (the defaults where none is stored)
    /// through the whole pipeline, the timeline into the model's timeline list, in a new
    /// cancellation session of the model.
    /// </summary>
    internal sealed class AnalyzeDatasetTask
    {
        public ApplicationContext appCtx;
        public Services services;
        public Model model;
        public DatasetManagement.OpenProjectModel openProjectModel;
        public DatasetManagement.StoredDataset storedDataset;
        public ScheduleCaching.LoadedDataset loadedDataset;
        public IProgress<CalculationProgress> progress;

        internal AnalyzeDatasetTask(ApplicationContext appCtx, Services services, Model model, DatasetManagement.OpenProjectModel openProjectModel,
            DatasetManagement.StoredDataset storedDataset, ScheduleCaching.LoadedDataset loadedDataset, IProgress<CalculationProgress> progress)
        {
            this.appCtx = appCtx;
            this.services = services;
            this.model = model;
            this.openProjectModel = openProjectModel;
            this.storedDataset = storedDataset;
            this.loadedDataset = loadedDataset;
            this.progress = progress;
        }

        internal Task<Cancellable<Tuple<PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, ArrowsAnalysisResults>>> Invoke()
        {
            CancellationToken token = model.cancellation.StartSession();
            Guid id = storedDataset.id;
            bool flag(string key) => Da.Database.tryReadDatasetSetting(appCtx.database, id, key) is var v && v.IsSome && v.Item == "true";
            FSharpValueOption<string> mode = Da.Database.tryReadDatasetSetting(appCtx.database, id, "activity progress mode (RD changes)");
            SimulationParameters simParams = new SimulationParameters(BackwardPassTarget.ProjectFinish, 0,
                mode.IsSome ? Serialization.ActivityProgressMode.deserialize(mode.Item) : ActivityProgressMode.DecreasesOnlyCappedToWorkingTime,
                flag("treat irregular actuals as progress"), flag("create synthetic actuals"));
            return Task.FromResult(initialPipeline(token, progress, appCtx, services.basicAnalyzer, simParams, FSharpValueOption<string>.NewValueSome(id.ToString()),
                model.timelineController, TimelinePartitionScheme.Weekly, FSharpValueOption<ArrowsAnalysisViewState>.ValueNone, loadedDataset));
        }
    }

    /// <summary>
    /// The analysis of a dataset again with other simulation parameters, once the Gantt's
    /// requests have stopped: from its unified schedules on, its schedule cache and its arrows
    /// view state (the scenarios kept) reused, in a new cancellation session of the model.
    /// </summary>
    internal static async Task<Cancellable<Tuple<PartitionedDataset, ArrowsAnalysisResults>>> reanalyze(ApplicationContext appCtx, Services services, Model model,
        DatasetModel<GanttViewState> dataset, SimulationParameters simParams, IProgress<CalculationProgress> progress, Task stopProcessing)
    {
        await stopProcessing;
        return reanalysisPipeline(model.cancellation.StartSession(), progress, appCtx, services.basicAnalyzer, simParams, dataset.datasetId, model.timelineController, dataset.arrowsAnalysis, dataset.cache, dataset.partitioned);
    }

    static SimulationParameters withParams(SimulationParameters p, BackwardPassTarget target, int nearCriticalThreshold) =>
        new SimulationParameters(target, nearCriticalThreshold, p.ActivityProgressMode, p.TreatIrregularActualsAsProgress, p.UseSyntheticActuals);

    /// <summary>The reanalysis with another near-critical threshold (minutes).</summary>
    internal sealed class lz
    {
        public ApplicationContext appCtx;
        public Services services;
        public Model model;
        public DatasetModel<GanttViewState> dataset;
        public int nearCriticalMaxMinutes;
        public IProgress<CalculationProgress> progress;
        public Task stopProcessing;

        internal lz(ApplicationContext appCtx, Services services, Model model, DatasetModel<GanttViewState> dataset, int nearCriticalMaxMinutes, IProgress<CalculationProgress> progress, Task stopProcessing) =>
            (this.appCtx, this.services, this.model, this.dataset, this.nearCriticalMaxMinutes, this.progress, this.stopProcessing) = (appCtx, services, model, dataset, nearCriticalMaxMinutes, progress, stopProcessing);

        internal Task<Cancellable<Tuple<PartitionedDataset, ArrowsAnalysisResults>>> Invoke()
        {
            var p = dataset.partitioned.simulated.simulationParameters;
            return reanalyze(appCtx, services, model, dataset, withParams(p, p.backwardPassTarget, nearCriticalMaxMinutes), progress, stopProcessing);
        }
    }

    /// <summary>Sends the log events queued so far to the usage-data server.</summary>
    internal sealed class nh
    {
        public ApplicationContext appCtx;

        internal nh(ApplicationContext appCtx) => this.appCtx = appCtx;

        internal int Invoke()
        {
            appCtx.appManager.FlushLogs();
            return 0;
        }
    }

    /// <summary>The hung-simulation test (isHungSimulationException) as a function value, for an aggregate's inner exceptions.</summary>
    internal sealed class nn : FSharpFunc<Exception, bool>
    {
        internal static readonly nn Instance = new nn();

        public override bool Invoke(Exception exn) => isHungSimulationException(exn);
    }

    /// <summary>
    /// The instant node where the mode's schedule holds: the period's end for P6 (tag 0), its
    /// start for the other mode.
    /// </summary>
    internal sealed class vf : FSharpFunc<TimelineNode, bool>
    {
        public Drarotro.Scheduling.ForwardPassMode mode;

        internal vf(Drarotro.Scheduling.ForwardPassMode mode) => this.mode = mode;

        public override bool Invoke(TimelineNode node) =>
            node.NodeType is TimelineNodeType.TimelineInstant i && i.item.isPeriodStart == (mode.Tag != 0);
    }

    /// <summary>
    /// The Gantt's selected-activity details shown as the sub-view (details, predecessors or
    /// successors); the selected activity's tables refreshed at the pointer.
    /// </summary>
    internal static GanttViewState changeSelectedActivitySubView(ScheduleCaching.ScheduleInputsOutputsCache cache, PartitionedDataset partitioned, SimulationPtr simPtr,
        GanttViewState s, GanttSlimController ganttSlimController, SelectedActivityDetailsSubView subView)
    {
        if (s.selectedActivity.IsSome)
        {
            Gantt.selectActivity(cache, partitioned, simPtr, s, ganttSlimController, s.selectedActivity.Item);
        }
        return new GanttViewState(s.lockFilterSortGroup, s.filterGroupSortOptions, s.structureProcessor, s.selectedActivityDetailsManager, s.predsTableManager, s.succsTableManager,
            s.selectedWbsNodeDetailsManager, s.scheduleDetailsManager, s.wbsActivityUnificationTree, s.wbsDrivingPathBufferPool, s.wbsDrivingPathRenderBuffers, s.showHistoryAnnotations,
            s.showExceptionLines, s.expandAllCommand, s.collapseAllCommand, s.collapsedWbsRowIds, s.exportVM, s.selectedRow, s.selectedActivity, subView, s.selectedWbsNode, s.laneShadingProfiles);
    }
}

public static partial class Serialization
{
    /// <summary>A dataset's activity progress mode as its setting's text.</summary>
    public static class ActivityProgressMode
    {
        static readonly string[] names = { "all changes", "decreases only", "decreases only capped to working time" };

        public static string serialize(Da.ActivityProgressMode mode) => names[mode.Tag];

        public static Da.ActivityProgressMode deserialize(string text) => System.Array.IndexOf(names, text) switch
        {
            0 => Da.ActivityProgressMode.AllChanges,
            1 => Da.ActivityProgressMode.DecreasesOnly,
            _ => Da.ActivityProgressMode.DecreasesOnlyCappedToWorkingTime
        };
    }
}
