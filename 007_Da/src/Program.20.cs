namespace Da;

using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using UpdateResult = System.Tuple<Da.Program.Model, Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Da.Program.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>>;
using Commands = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Da.Program.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;
using DatasetState = Annotations.DatasetModel<Gantt.GanttViewState>;
using ReanalysisOutcome = Types.Cancellable<System.Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>;

public static partial class Program
{
    /// <summary>
    /// Copies every model field unchanged except the modal and the dataset, which becomes
    /// ValueSome. Any field added to Model must also be passed through here, or updates built with
    /// this helper will fail to compile.
    /// </summary>
    static Model WithDataset(Model model, ModalDisplay modal, DatasetState dataset) =>
        new Model(
            model.Settings,
            model.Window,
            model.Status,
            modal,
            FSharpValueOption<DatasetState>.NewValueSome(dataset),
            model.Ribbon,
            model.GanttControl,
            model.TimelineControl,
            model.ReportControl,
            model.HistogramControl,
            model.ArrowsControl,
            model.RecentFiles,
            model.Licence,
            model.Updates,
            model.Notifications,
            model.ImportState,
            model.ExportState,
            model.Filters,
            model.CurrentView,
            model.PreviousView,
            model.SidePanel,
            model.Theme,
            model.Zoom,
            model.CalculationProgressView,
            model.IsClosing);

    internal sealed partial class ShowAnnotationsUpdate : FSharpFunc<DatasetState, UpdateResult>
    {
        public override UpdateResult Invoke(DatasetState dataset)
        {
            DatasetState updated;
            // Annotation visibility is kept separately per view. Only the view that is currently
            // shown is changed, and any other view returns the dataset unchanged.
            if (model.CurrentView.IsNetwork)
            {
                var network = dataset.Network;
                var current = network.Annotation;
                // Only the show flag changes. The items, selection, edited item and style are
                // passed through as they were.
                var annotation = new Annotations.AnnotationState(show, current.Items, current.SelectedItem, current.EditedItem, current.Style);
                updated = new DatasetState(
                    dataset.Id,
                    dataset.Name,
                    dataset.Simulation,
                    dataset.Schedule,
                    dataset.Partitioned,
                    dataset.Timeline,
                    dataset.Cache,
                    dataset.Histograms,
                    dataset.Report,
                    dataset.ArrowsAnalysis,
                    new Annotations.NetworkViewState(network.Layout, network.ColorsMode, network.Filter, annotation, network.Control, network.Selection, network.Zoom),
                    dataset.Gantt,
                    dataset.Elements,
                    dataset.Find);
            }
            else if (model.CurrentView.IsGantt)
            {
                updated = new DatasetState(
                    dataset.Id,
                    dataset.Name,
                    dataset.Simulation,
                    dataset.Schedule,
                    dataset.Partitioned,
                    dataset.Timeline,
                    dataset.Cache,
                    dataset.Histograms,
                    dataset.Report,
                    dataset.ArrowsAnalysis,
                    dataset.Network,
                    Gantt.setShowAnnotations(appCtx.Settings, dataset.Id, show, dataset.Gantt),
                    dataset.Elements,
                    dataset.Find);
            }
            else
            {
                updated = dataset;
            }

            return new UpdateResult(WithDataset(model, model.Modal, updated), Commands.Empty);
        }
    }

    internal sealed class WbsNodeExpandedUpdate : FSharpFunc<DatasetState, UpdateResult>
    {
        public Model model;
        public bool isExpanded;
        public int id;

        internal WbsNodeExpandedUpdate(Model model, bool isExpanded, int id)
        {
            this.model = model;
            this.isExpanded = isExpanded;
            this.id = id;
        }

        public override UpdateResult Invoke(DatasetState dataset)
        {
            var wbsTree = WbsTrees.setIsExpanded(id, isExpanded, dataset.Elements.WbsTree);
            var current = dataset.Elements;
            // Only the Wbs tree is replaced. The activity, relationship, resource, code, calendar
            // and Udf views are reused as they are.
            var elements = new Annotations.ScheduleElementViews(current.Activities, current.Relationships, current.Resources, current.ActivityCodes, current.Calendars, wbsTree, current.Udfs);
            var updated = new DatasetState(
                dataset.Id,
                dataset.Name,
                dataset.Simulation,
                dataset.Schedule,
                dataset.Partitioned,
                dataset.Timeline,
                dataset.Cache,
                dataset.Histograms,
                dataset.Report,
                dataset.ArrowsAnalysis,
                dataset.Network,
                dataset.Gantt,
                elements,
                dataset.Find);

            // Wbs colours depend on which nodes are expanded, so they are refreshed only when the
            // network is coloured by Wbs. The refresh receives the dataset from before the
            // expansion change, not the updated one.
            if (dataset.Network.ColorsMode.Equals(Da.Shared.ColorsMode.WbsColors, LanguagePrimitives.GenericEqualityComparer))
            {
                RefreshWbsColors(dataset, null);
            }

            return new UpdateResult(WithDataset(model, model.Modal, updated), Commands.Empty);
        }
    }

    internal sealed class ActivityFindUpdate : FSharpFunc<DatasetState, UpdateResult>
    {
        public Model model;
        public bool openSearchAutomatically;
        public bool isActive;

        internal ActivityFindUpdate(Model model, bool openSearchAutomatically, bool isActive)
        {
            this.model = model;
            this.openSearchAutomatically = openSearchAutomatically;
            this.isActive = isActive;
        }

        public override UpdateResult Invoke(DatasetState dataset)
        {
            // Highlight side effects run only on a transition of the active flag. Deactivating
            // clears both the network and Gantt highlights. Activating highlights the pending
            // activity only when a timeline node is selected and an activity to find exists. A
            // repeated message with the same flag touches neither control.
            if (dataset.Find.IsActive && !isActive)
            {
                dataset.Network.Control.SetHighlightedVertex(FSharpValueOption<int>.ValueNone, true);
                model.GanttControl.SetHighlightedRow(null, true);
            }
            else if (!dataset.Find.IsActive && isActive)
            {
                var selectedNode = dataset.Timeline.SelectedNode;
                var activityToFind = dataset.Find.ActivityToFind;
                if (selectedNode.IsSome && activityToFind.IsSome)
                {
                    HighlightFoundActivity(model, dataset, selectedNode.Item, activityToFind.Item, null);
                }
            }

            // The activity to find is kept whatever the active flag is, so reactivating the search
            // can highlight it again.
            var find = new Annotations.ActivityFindState(isActive, openSearchAutomatically, dataset.Find.ActivityToFind);
            var updated = new DatasetState(
                dataset.Id,
                dataset.Name,
                dataset.Simulation,
                dataset.Schedule,
                dataset.Partitioned,
                dataset.Timeline,
                dataset.Cache,
                dataset.Histograms,
                dataset.Report,
                dataset.ArrowsAnalysis,
                dataset.Network,
                dataset.Gantt,
                dataset.Elements,
                find);

            return new UpdateResult(WithDataset(model, model.Modal, updated), Commands.Empty);
        }
    }

    /// <summary>
    /// Maps a found geometry to its activity id; the paired identity function below maps plain ids
    /// unchanged.
    /// </summary>
    internal sealed class FoundGeometryId : FSharpFunc<Trees.ActivityGeometry, int>
    {
        public override int Invoke(Trees.ActivityGeometry geom) => geom.ActivityId;

        internal static readonly FoundGeometryId Instance = new FoundGeometryId();
    }

    internal sealed class FoundIdentity : FSharpFunc<int, int>
    {
        public override int Invoke(int value) => value;

        internal static readonly FoundIdentity Instance = new FoundIdentity();
    }

    internal sealed class SelectElementUpdate : FSharpFunc<DatasetState, UpdateResult>
    {
        public Model model;
        public FSharpValueOption<Da.Shared.ElementHandle> handle;
        public bool focusOnActivity;

        internal SelectElementUpdate(Model model, FSharpValueOption<Da.Shared.ElementHandle> handle, bool focusOnActivity)
        {
            this.model = model;
            this.handle = handle;
            this.focusOnActivity = focusOnActivity;
        }

        public override UpdateResult Invoke(DatasetState dataset)
        {
            var selectedNode = dataset.Timeline.SelectedNode;
            // Selection needs both a selected timeline node and a handle. If either is missing,
            // the selection is cleared instead.
            if (selectedNode.IsSome && handle.IsSome)
            {
                return SelectElement(model, focusOnActivity, dataset, selectedNode.Item, handle.Item, null);
            }
            return ClearSelection(model, dataset, null);
        }
    }

    /// <summary>
    /// Selection counterparts of the find mappers: geometry to activity id, and the identity on
    /// ids.
    /// </summary>
    internal sealed class SelectedGeometryId : FSharpFunc<Trees.ActivityGeometry, int>
    {
        public override int Invoke(Trees.ActivityGeometry geom) => geom.ActivityId;

        internal static readonly SelectedGeometryId Instance = new SelectedGeometryId();
    }

    internal sealed class SelectedIdentity : FSharpFunc<int, int>
    {
        public override int Invoke(int value) => value;

        internal static readonly SelectedIdentity Instance = new SelectedIdentity();
    }

    internal sealed class FocusAction
    {
        public Model model;
        public DatasetState dataset;
        public ScheduleStructure.StructureInfo structure;
        public FSharpValueOption<int> vertexId;
        public FSharpValueOption<int> barId;

        public FocusAction(Model model, DatasetState dataset, ScheduleStructure.StructureInfo structure, FSharpValueOption<int> vertexId, FSharpValueOption<int> barId)
        {
            this.model = model;
            this.dataset = dataset;
            this.structure = structure;
            this.vertexId = vertexId;
            this.barId = barId;
        }

        internal void Invoke()
        {
            // Focus follows the current view only. In the network view it also needs a network
            // layout in the structure; in the Gantt view a bar id is enough. Any other view, or a
            // missing id, does nothing.
            if (model.CurrentView.IsNetwork)
            {
                if (vertexId.IsSome && structure.NetworkLayout.IsSome)
                {
                    dataset.Network.Control.FocusOnVertex(vertexId.Item);
                }
            }
            else if (model.CurrentView.IsGantt)
            {
                if (barId.IsSome)
                {
                    model.GanttControl.FocusOnBar(new Da.Shared.BarFocusArgs(barId.Item, Da.Shared.BarFocusBehavior.FocusOnBar));
                }
            }
        }
    }

    internal sealed class ChangeBackwardPassTargetUpdate : FSharpFunc<DatasetState, UpdateResult>
    {
        public Types.ApplicationContext appCtx;
        public Services services;
        public Model model;
        public Da.Shared.ElementHandle handle;

        internal ChangeBackwardPassTargetUpdate(Types.ApplicationContext appCtx, Services services, Model model, Da.Shared.ElementHandle handle)
        {
            this.appCtx = appCtx;
            this.services = services;
            this.model = model;
            this.handle = handle;
        }

        public override UpdateResult Invoke(DatasetState dataset)
        {
            var activityView = dataset.Elements.Activities.GetActivityView(handle);
            // An activity handle with no id falls back to the project finish as the target, so
            // selecting such an element never leaves the target unset.
            var newTarget = activityView.id.IsSome
                ? Drarotro.Scheduling.Engine.BackwardPassTarget.NewActivity(activityView.id.Item)
                : Drarotro.Scheduling.Engine.BackwardPassTarget.ProjectFinish;

            var current = dataset.Simulation;
            // Only the target and its handle change here. The iteration count, confidence, seed,
            // distribution and other simulation settings are carried over unchanged.
            var simulation = new Annotations.SimulationSettings(newTarget, handle, current.Iterations, current.Confidence, current.Seed, current.Distribution, current.IncludeCompleted, current.Parallelism);
            var updated = new DatasetState(
                dataset.Id,
                dataset.Name,
                simulation,
                dataset.Schedule,
                dataset.Partitioned,
                dataset.Timeline,
                dataset.Cache,
                dataset.Histograms,
                dataset.Report,
                dataset.ArrowsAnalysis,
                dataset.Network,
                dataset.Gantt,
                dataset.Elements,
                dataset.Find);

            // Reanalysis runs asynchronously. A completed run becomes
            // ReanalysisCompletedAfterTargetChanged, a cancelled run becomes a restore request,
            // and an exception becomes ErrorOccurred. The starter and the completion handler both
            // capture the dataset as it was before this change, not the updated one.
            var command = Elmish.Cmd.OfAsync.either<Unit, ReanalysisOutcome, Msg>(
                new ReanalysisStarter(appCtx, services, model, dataset, newTarget),
                null,
                new ReanalysisCompleted(dataset),
                ReanalysisFailed.Instance);

            // The new target is stored in the model immediately and the calculation progress modal
            // replaces whatever modal was open, while the reanalysis command runs in the
            // background.
            return new UpdateResult(WithDataset(model, ModalDisplay.CalculationProgress, updated), command);
        }
    }

    internal sealed class CalculationProgressReporter
    {
        public Model model;

        public CalculationProgressReporter(Model model)
        {
            this.model = model;
        }

        internal void Invoke(DelayCalculation.CalculationProgress progress)
        {
            // Pushes each progress report into the progress view that the calculation modal
            // displays.
            model.CalculationProgressView.UpdateProperties(progress);
        }
    }

    internal sealed class ReanalysisTask
    {
        public Types.ApplicationContext appCtx;
        public Services services;
        public Model model;
        public DatasetState dataset;
        public Drarotro.Scheduling.Engine.BackwardPassTarget newTarget;
        public IProgress<DelayCalculation.CalculationProgress> progress;
        public Task ganttStoppingTask;

        public ReanalysisTask(Types.ApplicationContext appCtx, Services services, Model model, DatasetState dataset, Drarotro.Scheduling.Engine.BackwardPassTarget newTarget, IProgress<DelayCalculation.CalculationProgress> progress, Task ganttStoppingTask)
        {
            this.appCtx = appCtx;
            this.services = services;
            this.model = model;
            this.dataset = dataset;
            this.newTarget = newTarget;
            this.progress = progress;
            this.ganttStoppingTask = ganttStoppingTask;
        }

        internal Task<ReanalysisOutcome> Invoke()
        {
            // The Gantt stopping task is passed on so that Reanalyze can coordinate with it. The
            // final argument is passed as null.
            return Reanalyze(appCtx, services, model, dataset, newTarget, progress, ganttStoppingTask, null);
        }
    }

    internal sealed class ReanalysisStarter : FSharpFunc<Unit, Microsoft.FSharp.Control.FSharpAsync<ReanalysisOutcome>>
    {
        public Types.ApplicationContext appCtx;
        public Services services;
        public Model model;
        public DatasetState dataset;
        public Drarotro.Scheduling.Engine.BackwardPassTarget newTarget;

        internal ReanalysisStarter(Types.ApplicationContext appCtx, Services services, Model model, DatasetState dataset, Drarotro.Scheduling.Engine.BackwardPassTarget newTarget)
        {
            this.appCtx = appCtx;
            this.services = services;
            this.model = model;
            this.dataset = dataset;
            this.newTarget = newTarget;
        }

        public override Microsoft.FSharp.Control.FSharpAsync<ReanalysisOutcome> Invoke(Unit x)
        {
            // Wraps the task-based reanalysis as an F# async so the Elmish command can run it.
            return AsAsync(RunReanalysis(appCtx, services, model, dataset, newTarget, x));
        }
    }

    internal sealed class ReanalysisCompleted : FSharpFunc<ReanalysisOutcome, Msg>
    {
        public DatasetState dataset;

        internal ReanalysisCompleted(DatasetState dataset)
        {
            this.dataset = dataset;
        }

        public override Msg Invoke(ReanalysisOutcome partitioned)
        {
            if (partitioned is ReanalysisOutcome.Complete complete)
            {
                var result = complete.Item;
                return Msg.NewReanalysisCompletedAfterTargetChanged(result.Item1, result.Item2);
            }
            // Any outcome other than Complete is treated as cancellation. The message carries the
            // target and handle from the dataset captured before the change, so cancelling
            // restores the previous backward-pass target rather than leaving the new one with
            // stale results.
            return Msg.NewCancelDatasetProcessing(RestorationStep.NewRestoreBackwardPassTarget(dataset.Simulation.BackwardPassTarget, dataset.Simulation.TargetHandle));
        }
    }

    internal sealed class ReanalysisFailed : FSharpFunc<Exception, Msg>
    {
        public override Msg Invoke(Exception error) => Msg.NewErrorOccurred(error);

        internal static readonly ReanalysisFailed Instance = new ReanalysisFailed();
    }

    internal sealed partial class DatasetStateUpdate : FSharpFunc<DatasetState, UpdateResult>
    {
        public Model model;

        internal DatasetStateUpdate(Model model)
        {
            this.model = model;
        }
    }
}
