/*
 * Holds the update steps that run against the loaded dataset. Each update class is an F# function
 * from the current dataset state to a tuple of a new model and a command list. Its Invoke rebuilds
 * the immutable dataset record with one part replaced and puts it back into the model through
 * WithDataset. The find and select steps also call the network and Gantt controllers directly to
 * highlight or focus an activity. Changing the backward-pass target returns an Elmish command that
 * reanalyses the dataset in the background and turns completion, cancellation or failure into a
 * message.
 */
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
    /// Copies every model field positionally except the modal display and the dataset, which
    /// becomes ValueSome of the given state, so a dataset is always present afterwards. The
    /// argument order must match the Model constructor exactly, so a new Model field has to be
    /// added here as well.
    /// </summary>
    static Model WithDataset(Model model, ModalDisplay modal, DatasetState dataset) =>
        new Model(model.windowTitle, model.paneStates, model.ganttColumns, modal, FSharpValueOption<DatasetState>.NewValueSome(dataset), model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController,
            model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation,
            model.calculationProgress, model.latestVersion);

    internal sealed partial class ShowAnnotationsUpdate : FSharpFunc<DatasetState, UpdateResult>
    {
        public Types.ApplicationContext appCtx;
        public Model model;
        /// <summary>
        /// Value written into the network annotation state, or handed to the Gantt helper,
        /// depending on the active screen.
        /// </summary>
        public bool show;

        internal ShowAnnotationsUpdate(Types.ApplicationContext appCtx, Model model, bool show)
        {
            this.appCtx = appCtx;
            this.model = model;
            this.show = show;
        }

        /// <summary>
        /// Only the screen that is showing is affected: on the network screen the annotation
        /// state's visibility flag is replaced, and on the Gantt screen the Gantt view state is
        /// rebuilt through its helper. Any other screen returns the dataset unchanged but still
        /// rebuilds the model.
        /// </summary>
        public override UpdateResult Invoke(DatasetState dataset)
        {
            DatasetState updated;
            if (model.screen.IsNetwork)
            {
                var network = dataset.networkViewState;
                var current = network.annotationState;
                // Keeps the annotation set, its pages, the current page index and the per-node
                // page index, so toggling visibility does not lose the reader's place.
                var annotation = new Annotations.AnnotationState(show, current.annotationSetId, current.pages, current.pageIndex, current.pageIndexByNode);
                updated = new DatasetState(
                    dataset.datasetId,
                    dataset.name,
                    dataset.simulationSettings,
                    dataset.schedule,
                    dataset.partitioned,
                    dataset.timelineState,
                    dataset.cache,
                    dataset.activityHistograms,
                    dataset.reportData,
                    dataset.arrowsAnalysis,
                    new Annotations.NetworkViewState(network.isLegendPaneExpanded, network.colorMode, network.labelsMode, annotation, network.controller, network.chainLabels, network.chainFullLabels),
                    dataset.ganttViewState,
                    dataset.elementViews,
                    dataset.activityFind);
            }
            else if (model.screen.IsGantt)
            {
                // Gantt.setShowAnnotations receives the application database and the dataset id
                // alongside the flag, and its returned view state takes the place of the old one.
                updated = new DatasetState(
                    dataset.datasetId,
                    dataset.name,
                    dataset.simulationSettings,
                    dataset.schedule,
                    dataset.partitioned,
                    dataset.timelineState,
                    dataset.cache,
                    dataset.activityHistograms,
                    dataset.reportData,
                    dataset.arrowsAnalysis,
                    dataset.networkViewState,
                    Gantt.setShowAnnotations(appCtx.database, dataset.datasetId, show, dataset.ganttViewState),
                    dataset.elementViews,
                    dataset.activityFind);
            }
            else
            {
                updated = dataset;
            }

            // The modal display is passed through unchanged, and the empty command list means no
            // further message follows.
            return new UpdateResult(WithDataset(model, model.modalDisplay, updated), Commands.Empty);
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

        /// <summary>
        /// The node's expanded flag is set in the Wbs tree by id, and the rest of the element views
        /// are reused. Wbs colours are refreshed only when the network's colour mode is Wbs
        /// colours.
        /// </summary>
        public override UpdateResult Invoke(DatasetState dataset)
        {
            var wbsTree = WbsTrees.setIsExpanded(id, isExpanded, dataset.elementViews.wbsNodeViews);
            var current = dataset.elementViews;
            // Only the Wbs tree is replaced. The activity, calendar, constraint, root node and date
            // views are reused as they are.
            var elements = new Annotations.ScheduleElementViews(current.globalActivityViews, current.calendarViews, current.constraintViews, current.wbsRootNodes, wbsTree, current.timeRangeViews, current.timeColorer);
            var updated = new DatasetState(
                dataset.datasetId,
                dataset.name,
                dataset.simulationSettings,
                dataset.schedule,
                dataset.partitioned,
                dataset.timelineState,
                dataset.cache,
                dataset.activityHistograms,
                dataset.reportData,
                dataset.arrowsAnalysis,
                dataset.networkViewState,
                dataset.ganttViewState,
                elements,
                dataset.activityFind);

            // Wbs colours depend on which nodes are expanded, so they are refreshed only when the
            // network is coloured by Wbs, from the updated dataset.
            if (dataset.networkViewState.colorMode.Equals(Da.Shared.ColorsMode.WbsColors, LanguagePrimitives.GenericEqualityComparer))
            {
                // Called with the updated dataset rather than the incoming one, so the colours
                // reflect the new expansion.
                RefreshWbsColors(updated, null);
            }

            return new UpdateResult(WithDataset(model, model.modalDisplay, updated), Commands.Empty);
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

        /// <summary>
        /// Acts only on a change of the active flag. Turning the find bar off clears both the
        /// network vertex highlight and the Gantt row highlight. Turning it on highlights the
        /// remembered activity, but only when a timeline node is selected and an activity to find
        /// is stored. When the flag does not change, the highlights are left alone and only the
        /// state flags are rewritten.
        /// </summary>
        public override UpdateResult Invoke(DatasetState dataset)
        {
            if (dataset.activityFind.isFindActive && !isActive)
            {
                // ValueNone clears the vertex highlight, and null passed to the Gantt controller
                // clears the row.
                dataset.networkViewState.controller.SetHighlightedVertex(FSharpValueOption<int>.ValueNone, true);
                model.ganttController.SetHighlightedRow(null, true);
            }
            else if (!dataset.activityFind.isFindActive && isActive)
            {
                var selectedNode = dataset.timelineState.selectedNode;
                var activityToFind = dataset.activityFind.activityToFind;
                if (selectedNode.IsSome && activityToFind.IsSome)
                {
                    highlightFoundActivity(model, dataset, selectedNode.Item, activityToFind.Item.Handle);
                }
            }

            // The stored activity to find is carried over, so turning the bar off and on again
            // restores the same highlight.
            var find = new Annotations.ActivityFindState(isActive, openSearchAutomatically, dataset.activityFind.activityToFind);
            var updated = new DatasetState(
                dataset.datasetId,
                dataset.name,
                dataset.simulationSettings,
                dataset.schedule,
                dataset.partitioned,
                dataset.timelineState,
                dataset.cache,
                dataset.activityHistograms,
                dataset.reportData,
                dataset.arrowsAnalysis,
                dataset.networkViewState,
                dataset.ganttViewState,
                dataset.elementViews,
                find);

            return new UpdateResult(WithDataset(model, model.modalDisplay, updated), Commands.Empty);
        }
    }

    /// <summary>
    /// Maps a found geometry to the vertex it is drawn in; the paired identity function below maps
    /// plain ids unchanged.
    /// </summary>
    internal sealed class FoundGeometryId : FSharpFunc<Trees.ActivityGeometry, int>
    {
        /// <summary>
        /// Takes the geometry field of the activity's geometry entry, which is used as the network
        /// vertex id in foundVertex.
        /// </summary>
        public override int Invoke(Trees.ActivityGeometry geom) => geom.geometry;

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

        /// <summary>
        /// Selection needs both a selected timeline node, which fixes the point in the simulation
        /// to look at, and a handle. If either one is missing, the found element is cleared
        /// instead, so a ValueNone handle deselects.
        /// </summary>
        public override UpdateResult Invoke(DatasetState dataset)
        {
            var selectedNode = dataset.timelineState.selectedNode;
            if (selectedNode.IsSome && handle.IsSome)
            {
                return selectFoundElement(model, focusOnActivity, dataset, selectedNode.Item, handle.Item);
            }
            return clearFoundElement(model, dataset);
        }
    }

    internal sealed class SelectedGeometryId : FSharpFunc<Trees.ActivityGeometry, int>
    {
        public override int Invoke(Trees.ActivityGeometry geom) => geom.geometry;

        internal static readonly SelectedGeometryId Instance = new SelectedGeometryId();
    }

    internal sealed class SelectedIdentity : FSharpFunc<int, int>
    {
        public override int Invoke(int value) => value;

        internal static readonly SelectedIdentity Instance = new SelectedIdentity();
    }

    /// <summary>
    /// Brings the found activity into view on whichever screen is showing. The network needs both a
    /// vertex and a visual structure, the Gantt needs only a bar id, and other screens do nothing.
    /// </summary>
    internal sealed class FocusAction
    {
        public Model model;
        public DatasetState dataset;
        public FSharpValueOption<ScheduleStructure.VisualStructure> structure;
        public FSharpValueOption<int> vertexId;
        public FSharpValueOption<int> barId;

        public FocusAction(Model model, DatasetState dataset, FSharpValueOption<ScheduleStructure.VisualStructure> structure, FSharpValueOption<int> vertexId, FSharpValueOption<int> barId)
        {
            this.model = model;
            this.dataset = dataset;
            this.structure = structure;
            this.vertexId = vertexId;
            this.barId = barId;
        }

        /// <summary>
        /// Runs synchronously at the call site against the controllers, not as an Elmish command.
        /// </summary>
        internal void Invoke()
        {
            if (model.screen.IsNetwork)
            {
                if (vertexId.IsSome && structure.IsSome)
                {
                    dataset.networkViewState.controller.FocusOnVertex(vertexId.Item);
                }
            }
            else if (model.screen.IsGantt)
            {
                if (barId.IsSome)
                {
                    // The bar id is the Gantt row id that selectFoundElement read from the
                    // controller's highlighted row.
                    model.ganttController.FocusOnBar(new Da.Views.BarFocusArgs(barId.Item, Da.Views.BarFocusBehavior.FocusOnBar));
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

        /// <summary>
        /// The new target comes from the handle. A tag-1 handle's item is looked up as an activity
        /// view. When that view has an id, the target becomes that activity, and otherwise it falls
        /// back to the project finish, which also covers handles of other tags. The dataset is
        /// stored with the new target at once, and a reanalysis command is returned.
        /// </summary>
        public override UpdateResult Invoke(DatasetState dataset)
        {
            // Handles with any tag other than 1 are looked up with ValueNone.
            var activityView = dataset.elementViews.globalActivityViews.GetActivityView(handle.Tag == 1 ? FSharpValueOption<int>.NewValueSome(handle.Item) : FSharpValueOption<int>.ValueNone);
            var newTarget = activityView.id.IsSome
                ? Drarotro.Scheduling.Engine.BackwardPassTarget.NewActivity(activityView.id.Item)
                : Drarotro.Scheduling.Engine.BackwardPassTarget.ProjectFinish;

            var current = dataset.simulationSettings;
            // Only the target and its handle change here. The near-critical edit, the progress mode
            // and the other analysis settings are carried over unchanged.
            var simulation = new Annotations.SimulationSettings(newTarget, handle, current.isEditingNearCritical, current.nearCriticalHours, current.activityProgressMode, current.treatIrregularActualsAsProgress, current.createSyntheticActuals, current.editedSettings);
            var updated = new DatasetState(
                dataset.datasetId,
                dataset.name,
                simulation,
                dataset.schedule,
                dataset.partitioned,
                dataset.timelineState,
                dataset.cache,
                dataset.activityHistograms,
                dataset.reportData,
                dataset.arrowsAnalysis,
                dataset.networkViewState,
                dataset.ganttViewState,
                dataset.elementViews,
                dataset.activityFind);

            // Elmish's either runs the started async with F#'s unit argument (null here). A result
            // becomes a message through ReanalysisCompleted, and a thrown exception becomes an
            // error message through ReanalysisFailed. The starter and the completion mapper both
            // capture the incoming dataset, not the updated one. That lets a cancelled run restore
            // the previous target.
            var command = Elmish.Cmd.OfAsync.either<Unit, ReanalysisOutcome, Msg>(
                new ReanalysisStarter(appCtx, services, model, dataset, newTarget),
                null,
                new ReanalysisCompleted(dataset),
                ReanalysisFailed.Instance);

            // Switches the modal to the calculation-progress display while the command runs; the
            // settings in the model already show the new target.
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

        /// <summary>
        /// Pushes each progress report into the model's calculation-progress object. That object is
        /// shared, so updates appear without producing a new model.
        /// </summary>
        internal void Invoke(DelayCalculation.CalculationProgress progress)
        {
            model.calculationProgress.UpdateProperties(progress);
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

        /// <summary>
        /// Holds the arguments so that the reanalysis can be started later as a parameterless call
        /// that returns its task.
        /// </summary>
        internal Task<ReanalysisOutcome> Invoke()
        {
            return Reanalyze(appCtx, services, model, dataset, newTarget, progress, ganttStoppingTask);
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

        /// <summary>
        /// Wraps the task-returning call in an F# async so that Elmish can run it. It passes the
        /// arguments captured when the target changed, with null as the last argument.
        /// </summary>
        public override Microsoft.FSharp.Control.FSharpAsync<ReanalysisOutcome> Invoke(Unit x)
        {
            return awaitTask(cjj(appCtx, services, model, dataset, newTarget, null));
        }
    }

    internal sealed class ReanalysisCompleted : FSharpFunc<ReanalysisOutcome, Msg>
    {
        public DatasetState dataset;

        internal ReanalysisCompleted(DatasetState dataset)
        {
            this.dataset = dataset;
        }

        /// <summary>
        /// A Complete outcome carries the partitioned dataset and the arrows analysis results, and
        /// both go into the completion message. Any other outcome is treated as cancellation and
        /// asks for the dataset's earlier target and handle to be restored. The dataset here is the
        /// one from before the change.
        /// </summary>
        public override Msg Invoke(ReanalysisOutcome partitioned)
        {
            if (partitioned is ReanalysisOutcome.Complete complete)
            {
                var result = complete.item;
                return Msg.NewReanalysisCompletedAfterTargetChanged(result.Item1, result.Item2);
            }
            return Msg.NewCancelDatasetProcessing(RestorationStep.NewRestoreBackwardPassTarget(dataset.simulationSettings.backwardPassTarget, dataset.simulationSettings.targetHandle));
        }
    }

    internal sealed class ReanalysisFailed : FSharpFunc<Exception, Msg>
    {
        /// <summary>
        /// Every exception from the reanalysis is reported through the single error message, with
        /// no retry or restore step.
        /// </summary>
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

        /// <summary>The dataset as given becomes the model's, with no command.</summary>
        public override UpdateResult Invoke(DatasetState dataset) => new UpdateResult(WithDataset(model, model.modalDisplay, dataset), Commands.Empty);
    }

    /// <summary>The Gantt row and, on the network, the vertex of the found element highlighted at the node's point.</summary>
    static void highlightFoundActivity(Model model, DatasetState dataset, TimelineNodePtr nodePtr, Da.Shared.ElementHandle handle)
    {
        // Only tag-1 handles carry an activity id. For any other tag, both highlights are left as
        // they were.
        if (handle.Tag != 1) return;
        // The timeline node is converted to an event pointer and then to a pointer into the
        // simulations, which selects the simulated state whose inputs are read.
        var simPtr = TimelineModule.convertToSimPtr(dataset.partitioned.simulated.simulations, TimelineModule.convertToEventPtr(nodePtr));
        // The inputs come from the cache for the customized partition at that point. The using
        // declaration disposes them when the method returns, after the row id has been computed.
        using var inputs = dataset.cache.getInputs(dataset.partitioned.customized, simPtr);
        var rowId = Gantt.getRowIdFromActId(model.ganttController, dataset.ganttViewState.wbsActivityUnificationTree, inputs.inputs, handle.Item);
        // An activity with no Gantt row clears the row highlight rather than keeping an old one.
        model.ganttController.SetHighlightedRow(rowId.IsSome ? rowId.Item : null, true);
        // Only the vertex half of foundVertex is used here. A ValueNone vertex clears the network
        // highlight.
        dataset.networkViewState.controller.SetHighlightedVertex(foundVertex(dataset, nodePtr, handle).Item2, true);
    }

    /// <summary>The network's visual structure at the node's point, and the vertex the found activity is drawn in.</summary>
    static (FSharpValueOption<ScheduleStructure.VisualStructure>, FSharpValueOption<int>) foundVertex(DatasetState dataset, TimelineNodePtr nodePtr, Da.Shared.ElementHandle handle)
    {
        // Uses the same node-to-simulation conversion as highlightFoundActivity, then derives the
        // visual structure from the current simulation's diff mapping.
        var simPtr = TimelineModule.convertToSimPtr(dataset.partitioned.simulated.simulations, TimelineModule.convertToEventPtr(nodePtr));
        var visual = ScheduleStructure.getVisualStructure(simPtr.currentSimulation.diff.mapping);
        // The vertex is looked up only when a visual structure exists and the handle is tag 1. An
        // activity id missing from the activity geometry table gives ValueNone rather than an
        // error, and the structure itself is returned either way.
        return (visual, visual.IsSome && handle.Tag == 1 ? ValueOption.Map(FoundGeometryId.Instance, UtilFs.General.tryGetValue(visual.Value.activityGeometry, handle.Item)) : FSharpValueOption<int>.ValueNone);
    }

    /// <summary>The element becomes the activity to find: highlighted while the find bar is on, brought into view when asked.</summary>
    static UpdateResult selectFoundElement(Model model, bool focusOnActivity, DatasetState dataset, TimelineNodePtr nodePtr, Da.Shared.ElementHandle handle)
    {
        // Highlighting runs before the focus step because the focus reads its bar id back from the
        // Gantt controller's highlighted row. When the find bar is off, that row is whatever the
        // controller already had highlighted.
        if (dataset.activityFind.isFindActive)
            highlightFoundActivity(model, dataset, nodePtr, handle);
        var (visual, vertex) = foundVertex(dataset, nodePtr, handle);
        // Focusing is skipped for handles of tags other than 1 even when focusOnActivity is set,
        // but the handle is still stored as the activity to find.
        if (focusOnActivity && handle.Tag == 1)
            new FocusAction(model, dataset, visual, vertex, model.ganttController.HighlightedRow.HasValue ? FSharpValueOption<int>.NewValueSome(model.ganttController.HighlightedRow.Value) : FSharpValueOption<int>.ValueNone).Invoke();
        // The find bar's active and auto-open flags are kept, and only the activity to find is
        // replaced.
        var find = new Annotations.ActivityFindState(dataset.activityFind.isFindActive, dataset.activityFind.openSearchAutomatically, FSharpValueOption<Annotations.ActivityToFind>.NewValueSome(new Annotations.ActivityToFind(handle)));
        return new UpdateResult(WithDataset(model, model.modalDisplay, new DatasetState(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache, dataset.activityHistograms,
            dataset.reportData, dataset.arrowsAnalysis, dataset.networkViewState, dataset.ganttViewState, dataset.elementViews, find)), Commands.Empty);
    }

    /// <summary>No activity to find: the highlights go (while the find bar is on).</summary>
    static UpdateResult clearFoundElement(Model model, DatasetState dataset)
    {
        // With the find bar off, no highlights are shown, so there is nothing to clear and the
        // controllers are not touched.
        if (dataset.activityFind.isFindActive)
        {
            dataset.networkViewState.controller.SetHighlightedVertex(FSharpValueOption<int>.ValueNone, true);
            model.ganttController.SetHighlightedRow(null, true);
        }
        // Removing the activity to find means that turning the find bar on later highlights
        // nothing.
        var find = new Annotations.ActivityFindState(dataset.activityFind.isFindActive, dataset.activityFind.openSearchAutomatically, FSharpValueOption<Annotations.ActivityToFind>.ValueNone);
        return new UpdateResult(WithDataset(model, model.modalDisplay, new DatasetState(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache, dataset.activityHistograms,
            dataset.reportData, dataset.arrowsAnalysis, dataset.networkViewState, dataset.ganttViewState, dataset.elementViews, find)), Commands.Empty);
    }

    /// <summary>The dataset analysed again towards the new target (the near-critical threshold and the settings as they are).</summary>
    static async Task<ReanalysisOutcome> Reanalyze(Types.ApplicationContext appCtx, Services services, Model model, DatasetState dataset,
        Drarotro.Scheduling.Engine.BackwardPassTarget newTarget, IProgress<DelayCalculation.CalculationProgress> progress, Task ganttStoppingTask)
    {
        var settings = dataset.simulationSettings;
        // The near-critical threshold is converted from hours to whole minutes. For example, 1.5
        // hours gives 90.0 and then 90, and 0.01 hours gives 0.6, which rounds to 1. Math.Round by
        // default sends exact halves to the even integer. The progress mode and the actuals flags
        // pass through unchanged.
        var simParams = new Simulation.SimulationParameters(newTarget, (int)Math.Round(settings.nearCriticalHours * 60.0), settings.activityProgressMode, settings.treatIrregularActualsAsProgress, settings.createSyntheticActuals);
        // The progress reporter and the Gantt-stopping task are passed straight through to
        // reanalyze without being inspected here.
        return await reanalyze(appCtx, services, model, dataset, simParams, progress, ganttStoppingTask);
    }
}
