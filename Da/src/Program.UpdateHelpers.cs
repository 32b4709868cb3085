/*
 * Update helpers for a model-update loop: each returns a Model paired with a list of commands
 * (functions that take a Msg dispatcher), and rebuilds Model and DatasetModel by copying every
 * field and replacing only the ones that change. Cancelling dataset processing branches on the
 * RestorationStep in the message. Depending on the step, it puts back the window title, re-targets
 * the backward pass, resets the near-critical duration or writes the dataset's simulation settings
 * to the database. The modal dialog is closed on the paths built here. The Gantt helpers turn a
 * timeline node pointer into a simulation pointer, ask the Gantt module for a new view state and
 * store it, while other helpers push focus, selection or highlight changes straight into view
 * controllers. The three Task-returning helpers stop the Gantt structure processor's queue on the
 * calling thread, then run a reanalysis or recalculation on the thread pool that reports progress
 * through Progress<T>.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Da.Shared;
using Da.Views;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Drarotro;
using static Da.Annotations;
using static Da.Arrows.Core;
using static Da.Arrows.View;
using static Da.DelayCalculation;
using static Da.Gantt;
using static Da.Simulation;
using static Da.Types;
using static Drarotro.Scheduling.Calendars;
using static Drarotro.Scheduling.Engine;

namespace Da;

public static partial class Program
{
    /// <summary>
    /// Writes the dataset's current simulation settings to the database and closes the modal
    /// dialog; the dataset itself is left unchanged in the returned model. With no dataset loaded
    /// (Tag 0 is ValueNone), nothing is written and only the modal is closed. The returned command
    /// list is empty in both branches, so no follow-up Msg is dispatched.
    /// </summary>
    internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> saveSimulationSettings(ApplicationContext appCtx, Model model, Unit unitVar) {
        FSharpValueOption<DatasetModel<GanttViewState>> matchValue = model.dataset;
        if (matchValue.Tag == 0) {
            // Every Model field is copied as is except modalDisplay, which becomes NoModal; the
            // same rebuild recurs in the other closing branches of this file.
            return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.windowTitle, model.paneStates, model.ganttColumns, ModalDisplay.NoModal, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }
        else {
            DatasetModel<GanttViewState> dataset = matchValue.Item;
            // Three settings are written one after another, each keyed by the dataset id and a
            // fixed setting name. The results of tryWriteDatasetSetting are discarded, so a failed
            // write does not change what this method returns.
            ActivityProgressMode settingValue = dataset.simulationSettings.activityProgressMode;
            DatabaseMetadata appCtx2 = appCtx.database;
            Guid item = dataset.datasetId;
            string item2 = "activity progress mode (RD changes)";
            // The progress mode goes through its Serialization helper, while the two flags below
            // are stored as the literal strings "true" or "false"; for example,
            // createSyntheticActuals = false is written as "false".
            Da.Database.tryWriteDatasetSetting(appCtx2, item, item2, Serialization.ActivityProgressMode.serialize(settingValue));
            DatabaseMetadata appCtx3 = appCtx.database;
            Guid item3 = dataset.datasetId;
            string item4 = "treat irregular actuals as progress";
            string t;
            if (dataset.simulationSettings.treatIrregularActualsAsProgress) {
                t = "true";
            }
            else {
                t = "false";
            }
            Da.Database.tryWriteDatasetSetting(appCtx3, item3, item4, t);
            DatabaseMetadata appCtx4 = appCtx.database;
            Guid item5 = dataset.datasetId;
            string item6 = "create synthetic actuals";
            string t0;
            if (dataset.simulationSettings.createSyntheticActuals) {
                t0 = "true";
            }
            else {
                t0 = "false";
            }
            Da.Database.tryWriteDatasetSetting(appCtx4, item5, item6, t0);
            // The cancelled recalculation stopped the Gantt's requests; they run again.
            Gantt.updateViewStateAfterReanalysis(model.ganttController, dataset.partitioned, FSharpValueOption<TimelineEventPtr>.ValueNone, dataset.ganttViewState);
            // Built exactly like the no-dataset branch: the settings just written came from the
            // unchanged dataset, so only modalDisplay differs from the incoming model.
            return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.windowTitle, model.paneStates, model.ganttColumns, ModalDisplay.NoModal, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }
    }

    /// <summary>
    /// Handles Msg.CancelDatasetProcessing; msg is cast directly, so any other Msg case passed here
    /// throws InvalidCastException. The branches are tested in order: previous title, backward-pass
    /// target, near-critical maximum, then any other non-zero tag. Tag 0 falls through to only
    /// closing the modal.
    /// </summary>
    internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> cancelDatasetProcessing(ApplicationContext appCtx, Msg msg, Model model, Unit unitVar) {
        Msg.CancelDatasetProcessing cancel = (Msg.CancelDatasetProcessing)msg;
        RestorationStep restorationStep = cancel.item;
        if (restorationStep.IsRestorePrevTitle) {
            RestorationStep.RestorePrevTitle prevTitle = (RestorationStep.RestorePrevTitle)restorationStep;
            // Only windowTitle is replaced, with the title stored in the step, and the modal is
            // closed; the dataset is not consulted, so this branch works with or without one
            // loaded.
            return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(prevTitle.item, model.paneStates, model.ganttColumns, ModalDisplay.NoModal, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }
        else if (restorationStep.IsRestoreBackwardPassTarget) {
            RestorationStep.RestoreBackwardPassTarget backwardPass = (RestorationStep.RestoreBackwardPassTarget)restorationStep;
            // The step carries a target and an element handle. Both go to updateBackwardPassTarget
            // together with the dataset option, which is known to be ValueSome on that path.
            BackwardPassTarget item = backwardPass.item1;
            ElementHandle item2 = backwardPass.item2;
            FSharpValueOption<DatasetModel<GanttViewState>> matchValue = model.dataset;
            // Without a dataset there is nothing to re-target, so the modal is closed and the
            // model is otherwise kept.
            if (matchValue.Tag == 0) {
                return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.windowTitle, model.paneStates, model.ganttColumns, ModalDisplay.NoModal, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
            }
            else {
                return Program.updateBackwardPassTarget(model, item, item2, matchValue, null);
            }
        }
        else if (restorationStep.IsRestoreNearCriticalMax) {
            FSharpValueOption<DatasetModel<GanttViewState>> matchValue0 = model.dataset;
            if (matchValue0.Tag == 0) {
                return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.windowTitle, model.paneStates, model.ganttColumns, ModalDisplay.NoModal, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
            }
            else {
                // The step's own contents are not read here; resetDurationFromDataset receives the
                // ValueSome dataset option and works from it.
                return Program.resetDurationFromDataset(model, matchValue0, null);
            }
        }
        else if (restorationStep.Tag != 0) {
            return Program.saveSimulationSettings(appCtx, model, null);
        }
        else {
            // A tag 0 step that matched none of the named cases: nothing is undone, and only the
            // modal is closed.
            return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.windowTitle, model.paneStates, model.ganttColumns, ModalDisplay.NoModal, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }
    }

    /// <summary>
    /// Returns a copy of the dataset with its timeline state and network annotation pages reset,
    /// after clearing the timeline control's selection as a side effect on model. The dataset must
    /// have at least one period root, because element 0 of the raw array is read without a check.
    /// The result is returned, not stored into model here.
    /// </summary>
    internal static DatasetModel<GanttViewState> cis(Model model, DatasetModel<GanttViewState> dataset, Unit unitVar) {
        int? nullableArgument = null;
        // Clears the timeline list selection before the timeline state is rebuilt.
        model.timelineController.Select(nullableArgument, Controls.SuperListBoxSelectionOffsetMode.None, true);
        // The new current event sits at the start instant of the first period root. A node pointer
        // is built from the timeline, that root's Id and its start instant, then converted to an
        // event pointer.
        TimelineEventPtr eventPtr = TimelineModule.convertToEventPtr(new TimelineNodePtr(dataset.partitioned.timeline, dataset.partitioned.timeline.periodRoots.rawArrayUnsafe[0].Id, TimelineModule.getStartInstant(dataset.partitioned.timeline.periodRoots.rawArrayUnsafe[0])));
        // In the new TimelineState no node is selected (ValueNone), both DateTime fields are
        // MinValue and the details are emptied, while revisionSortKeys carry over. The annotation
        // state keeps its delay flag, set id and pageIndexByNode, but gets an empty page array and
        // index -1; every other dataset field is passed through unchanged.
        return new DatasetModel<GanttViewState>(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, new TimelineState(FSharpValueOption<TimelineNodePtr>.ValueNone, eventPtr, DateTime.MinValue, DateTime.MinValue, dataset.timelineState.revisionSortKeys, TimelineNodeDetailsModule.emptyTimelineDetails), dataset.cache, dataset.activityHistograms, dataset.reportData, dataset.arrowsAnalysis, new NetworkViewState(dataset.networkViewState.isLegendPaneExpanded, dataset.networkViewState.colorMode, dataset.networkViewState.labelsMode, new AnnotationState(dataset.networkViewState.annotationState.showDelayAnnotations, dataset.networkViewState.annotationState.annotationSetId, new AnnotationPage[0], -1, dataset.networkViewState.annotationState.pageIndexByNode), dataset.networkViewState.controller, dataset.networkViewState.chainLabels, dataset.networkViewState.chainFullLabels), dataset.ganttViewState, dataset.elementViews, dataset.activityFind);
    }

    /// <summary>
    /// Moves the network view's focus to the given vertex; ValueNone leaves the view untouched.
    /// Nothing is returned and no model is rebuilt, so the only change is in the controller.
    /// </summary>
    internal static void cit(DatasetModel<GanttViewState> dataset, FSharpValueOption<int> vertexId, Unit unitVar0) {
        if (vertexId.Tag == 0) {
        }
        else {
            dataset.networkViewState.controller.FocusOnVertex(vertexId.Item);
        }
    }

    /// <summary>
    /// Same pattern for the Gantt chart: a ValueSome row id is wrapped in BarFocusArgs with
    /// FocusOnBar behavior, and ValueNone does nothing.
    /// </summary>
    internal static void ciu(Model model, FSharpValueOption<int> rowId, Unit unitVar0) {
        if (rowId.Tag == 0) {
        }
        else {
            int item = rowId.Item;
            model.ganttController.FocusOnBar(new BarFocusArgs(item, BarFocusBehavior.FocusOnBar));
        }
    }

    /// <summary>
    /// Opens a file in an external program without waiting for it. The file value is formatted into
    /// a double-quoted string and passed as the argument to a fixed executable. If that throws, the
    /// same quoted string is started on its own, so the shell's default handler for it is used.
    /// Exceptions from the second attempt are swallowed, so the method reports no failure to its
    /// caller.
    /// </summary>
    internal static void ciy<a>(a file) {
        try {
            ProcessStartInfo info = new ProcessStartInfo("excel.exe", PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, a>("\"%P()\"", new object[] { file }, null)));
            // UseShellExecute hands the start to the operating system shell, which is what lets
            // the fallback below open a document by its path alone.
            info.UseShellExecute = true;
            // Process.Start can return null when no new process is started, hence the check;
            // disposing releases only the Process object's resources and does not end the started
            // program.
            Process value = Process.Start(info);
            if (value != null) {
                Process process = value;
                process.Dispose();
            }
        }
        catch (Exception) {
            try {
                ProcessStartInfo info0 = new ProcessStartInfo(PrintfModule.PrintFormatToStringThen<string>(new PrintfFormat<string, Unit, string, string, a>("\"%P()\"", new object[] { file }, null)));
                info0.UseShellExecute = true;
                Process value0 = Process.Start(info0);
                if (value0 != null) {
                    Process process0 = value0;
                    process0.Dispose();
                }
            }
            catch (Exception) {
            }
        }
    }

    /// <summary>
    /// Moves the Gantt selection one row down. matchValue must be ValueSome, since its Item is read
    /// without a check. The node pointer becomes an event pointer and then a simulation pointer
    /// within the dataset's simulations, and moveSelectedRowDown then computes the new view state
    /// from it and both Gantt controllers.
    /// </summary>
    internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> moveGanttSelectionDown(Model model, DatasetModel<GanttViewState> dataset, FSharpValueOption<TimelineNodePtr> matchValue, Unit unitVar) {
        TimelineNodePtr item = matchValue.Item;
        GanttViewState newGantt = moveSelectedRowDown(dataset.cache, dataset.partitioned, TimelineModule.convertToSimPtr(dataset.partitioned.simulated.simulations, TimelineModule.convertToEventPtr(item)), dataset.ganttViewState, model.ganttController, model.ganttSlimController);
        Model model0;
        // isSameObject compares references: when the Gantt module hands back the very same state
        // object, the incoming model is returned as is, so nothing is allocated and the result is
        // reference-equal to the input. Otherwise only ganttViewState is replaced, and
        // modalDisplay is kept, unlike on the cancel paths.
        if (UtilFs.General.isSameObject<GanttViewState>().Invoke(newGantt).Invoke(dataset.ganttViewState)) {
            model0 = model;
        }
        else {
            model0 = new Model(model.windowTitle, model.paneStates, model.ganttColumns, model.modalDisplay, FSharpValueOption<DatasetModel<GanttViewState>>.NewValueSome(new DatasetModel<GanttViewState>(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache, dataset.activityHistograms, dataset.reportData, dataset.arrowsAnalysis, dataset.networkViewState, newGantt, dataset.elementViews, dataset.activityFind)), model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion);
        }
        return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model0, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
    }

    /// <summary>
    /// Mirror of moveGanttSelectionDown using moveSelectedRowUp, with the same ValueSome
    /// precondition and the same identity shortcut when the state object comes back unchanged.
    /// </summary>
    internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> moveGanttSelectionUp(Model model, DatasetModel<GanttViewState> dataset, FSharpValueOption<TimelineNodePtr> matchValue, Unit unitVar) {
        TimelineNodePtr item = matchValue.Item;
        GanttViewState newGantt = moveSelectedRowUp(dataset.cache, dataset.partitioned, TimelineModule.convertToSimPtr(dataset.partitioned.simulated.simulations, TimelineModule.convertToEventPtr(item)), dataset.ganttViewState, model.ganttController, model.ganttSlimController);
        Model model0;
        if (UtilFs.General.isSameObject<GanttViewState>().Invoke(newGantt).Invoke(dataset.ganttViewState)) {
            model0 = model;
        }
        else {
            model0 = new Model(model.windowTitle, model.paneStates, model.ganttColumns, model.modalDisplay, FSharpValueOption<DatasetModel<GanttViewState>>.NewValueSome(new DatasetModel<GanttViewState>(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache, dataset.activityHistograms, dataset.reportData, dataset.arrowsAnalysis, dataset.networkViewState, newGantt, dataset.elementViews, dataset.activityFind)), model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion);
        }
        return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model0, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
    }

    /// <summary>
    /// Switches the sub-view of the selected activity's details, converting the node pointer as the
    /// move helpers do. Unlike them, it always builds a new Model with no identity check, and
    /// passes only the slim Gantt controller to changeSelectedActivitySubView.
    /// </summary>
    internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> cjc(Model model, SelectedActivityDetailsSubView subView, DatasetModel<GanttViewState> dataset, FSharpValueOption<TimelineNodePtr> matchValue, Unit unitVar) {
        TimelineNodePtr item = matchValue.Item;
        GanttViewState newGantt = changeSelectedActivitySubView(dataset.cache, dataset.partitioned, TimelineModule.convertToSimPtr(dataset.partitioned.simulated.simulations, TimelineModule.convertToEventPtr(item)), dataset.ganttViewState, model.ganttSlimController, subView);
        return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.windowTitle, model.paneStates, model.ganttColumns, model.modalDisplay, FSharpValueOption<DatasetModel<GanttViewState>>.NewValueSome(new DatasetModel<GanttViewState>(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache, dataset.activityHistograms, dataset.reportData, dataset.arrowsAnalysis, dataset.networkViewState, newGantt, dataset.elementViews, dataset.activityFind)), model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
    }

    /// <summary>
    /// Keeps isFindActive and openSearchAutomatically in the rebuilt find state and returns a new
    /// model in every case. The controller calls run before the model is built, and the null row
    /// and ValueNone vertex passed to them are how the highlights are cleared.
    /// </summary>
    internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> cjh(Model model, DatasetModel<GanttViewState> dataset, Unit unitVar) {
        int? nullableArgument = null;
        // The network vertex and Gantt row highlights are cleared only when isFindActive is set. The
        // pending ActivityToFind is reset to ValueNone either way.
        if (dataset.activityFind.isFindActive) {
            dataset.networkViewState.controller.SetHighlightedVertex(FSharpValueOption<int>.ValueNone, true);
            model.ganttController.SetHighlightedRow(nullableArgument, true);
        }
        else {
        }
        return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.windowTitle, model.paneStates, model.ganttColumns, model.modalDisplay, FSharpValueOption<DatasetModel<GanttViewState>>.NewValueSome(new DatasetModel<GanttViewState>(dataset.datasetId, dataset.name, dataset.simulationSettings, dataset.schedule, dataset.partitioned, dataset.timelineState, dataset.cache, dataset.activityHistograms, dataset.reportData, dataset.arrowsAnalysis, dataset.networkViewState, dataset.ganttViewState, dataset.elementViews, new ActivityFindState(dataset.activityFind.isFindActive, dataset.activityFind.openSearchAutomatically, FSharpValueOption<ActivityToFind>.ValueNone))), model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
    }

    /// <summary>
    /// Starts a reanalysis toward newTarget on the thread pool and returns its task, whose result
    /// is wrapped in Cancellable around a new partitioned dataset and arrows analysis results.
    /// Progress&lt;T&gt; is created here on the calling thread, so it captures that thread's
    /// SynchronizationContext and its callbacks are posted back there.
    /// </summary>
    internal static Task<Cancellable<Tuple<PartitionedDataset, ArrowsAnalysisResults>>> cjj(ApplicationContext appCtx, Services services, Model model, DatasetModel<GanttViewState> dataset, BackwardPassTarget newTarget, Unit unitVar0) {
        IProgress<CalculationProgress> progressReporter = new Progress<CalculationProgress>(new CalculationProgressReporter(model).Invoke);
        // The stop request is issued on the calling thread before the background work is queued.
        // Its task is handed to ReanalysisTask rather than awaited here, so this method returns
        // without waiting for the stop to finish.
        Task stopProcessing = dataset.ganttViewState.structureProcessor.StopProcessingRequestsAndClearQueue();
        // Task.Run given a Func that returns a Task unwraps it, so the returned task completes
        // when the inner asynchronous work finishes, not merely when it starts.
        return Task.Run(new Func<Task<Cancellable<Tuple<PartitionedDataset, ArrowsAnalysisResults>>>>(new ReanalysisTask(appCtx, services, model, dataset, newTarget, progressReporter, stopProcessing).Invoke));
    }

    /// <summary>
    /// Same start-up sequence as cjj, with the near-critical maximum in minutes passed instead of a
    /// backward-pass target, and progress reported through CalculationProgressReporter.
    /// </summary>
    internal static Task<Cancellable<Tuple<PartitionedDataset, ArrowsAnalysisResults>>> cjm(ApplicationContext appCtx, Services services, Model model, DatasetModel<GanttViewState> dataset, int nearCriticalMaxMinutes, Unit unitVar0) {
        IProgress<CalculationProgress> progressReporter = new Progress<CalculationProgress>(new CalculationProgressReporter(model).Invoke);
        Task stopProcessing = dataset.ganttViewState.structureProcessor.StopProcessingRequestsAndClearQueue();
        return Task.Run(new Func<Task<Cancellable<Tuple<PartitionedDataset, ArrowsAnalysisResults>>>>(new Program.lz(appCtx, services, model, dataset, nearCriticalMaxMinutes, progressReporter, stopProcessing).Invoke));
    }

    /// <summary>
    /// Recalculates with new simulation parameters using the same stop-then-run sequence. Here
    /// progress goes through ProcessingProgressUpdater, and the work is built by
    /// RecalculateSettingsTaskFactory.
    /// </summary>
    internal static Task<Cancellable<Tuple<PartitionedDataset, ArrowsAnalysisResults>>> cjp(ApplicationContext appCtx, Services services, Model model, DatasetModel<GanttViewState> dataset, SimulationParameters simParams, Unit unitVar0) {
        IProgress<CalculationProgress> progressReporter = new Progress<CalculationProgress>(new ProcessingProgressUpdater(model).Invoke);
        // As in the two helpers above, the stop request is issued before Task.Run, and its task
        // travels with the work instead of being awaited here.
        Task stopProcessing = dataset.ganttViewState.structureProcessor.StopProcessingRequestsAndClearQueue();
        return Task.Run(new Func<Task<Cancellable<Tuple<PartitionedDataset, ArrowsAnalysisResults>>>>(new RecalculateSettingsTaskFactory(appCtx, services, model, dataset, simParams, progressReporter, stopProcessing).Invoke));
    }
}
