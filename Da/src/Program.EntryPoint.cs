/*
 * Runs a console entry point that merges schedule files from a fixed folder into one output file,
 * prints a notice and waits for input. It also holds helpers for the application's update logic.
 * startDatasetAnalysis moves dataset analysis onto a thread-pool task. The two update helpers each
 * take the loaded dataset, rebuild its simulation settings with one or two fields replaced, and
 * refresh the Gantt view state from the existing partitioned data. They then return a new Model
 * with no modal shown and an empty command list.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UtilFs;
using UtilFs.Collections;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Drarotro;
using static Drarotro.Scheduling.Engine;
using Da.Shared;

namespace Da;

public static partial class Program
{
    [EntryPoint]
    [STAThread]
    public static int main(string[] argv)
    {
        // UTF-8 is passed to the merge as its text encoding.
        var utf8 = Encoding.UTF8;

        // The merge finishes before anything is printed, because CancellationToken.None can never
        // be cancelled.
        Streams.ScheduleMerge.mergeSchedules(CancellationToken.None, @"C:\sandbox\problems\missingcolumns\output", @"C:\sandbox\problems\missingcolumns", Streams.ScheduleMerge.ScheduleMergeOutputMode.SingleFile, Streams.ScheduleMerge.ScheduleMergeMode.Auto, utf8);

        Console.WriteLine("The entry point for SDA is now the Da.App project.\nRight click on that project in solution explorer and select Set as Startup Project.");

        // Blocks until a character is read so the console stays open; the exit code that follows
        // is always 0.
        Console.Read();

        return 0;
    }

    internal static Task<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, Da.Arrows.View.ArrowsAnalysisResults>>> startDatasetAnalysis(Types.ApplicationContext appCtx, Services services, Model model, DatasetManagement.OpenProjectModel openProjectModel, DatasetManagement.StoredDataset storedDataset, ScheduleCaching.LoadedDataset loadedDataset, Progress<DelayCalculation.CalculationProgress> progress, Unit unitVar0)
    {
        // AnalyzeDatasetTask captures every argument, and Task.Run unwraps the task its Invoke
        // returns, so callers await the analysis result itself rather than a nested task.
        return Task.Run(new Func<Task<Types.Cancellable<Tuple<Da.Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, Da.Arrows.View.ArrowsAnalysisResults>>>>(new AnalyzeDatasetTask(appCtx, services, model, openProjectModel, storedDataset, loadedDataset, progress).Invoke));
    }

    internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> updateBackwardPassTarget(Model model, BackwardPassTarget target, ElementHandle handle, FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>> matchValue, Unit unitVar)
    {
        // Reads the value directly, so matchValue must hold a dataset when this is called.
        Annotations.DatasetModel<Gantt.GanttViewState> ds = matchValue.Item;
        // Only the backward-pass target and its handle change; every other setting is copied from
        // the current dataset.
        Annotations.SimulationSettings analysisOptions = new Annotations.SimulationSettings(target, handle, ds.simulationSettings.isEditingNearCritical, ds.simulationSettings.nearCriticalHours, ds.simulationSettings.activityProgressMode, ds.simulationSettings.treatIrregularActualsAsProgress, ds.simulationSettings.createSyntheticActuals, ds.simulationSettings.editedSettings);
        // ValueNone is passed as the timeline event, and the view state is recomputed from
        // ds.partitioned as it stands, so no new partitioned data is produced here.
        Gantt.GanttViewState newModel = Gantt.updateViewStateAfterReanalysis(model.ganttController, ds.partitioned, FSharpValueOption<TimelineEventPtr>.ValueNone, ds.ganttViewState);
        // The Model is rebuilt field by field. Every field is copied except the modal, which is
        // cleared, and the dataset, which gets the new settings and Gantt view state. The empty
        // list means no commands are dispatched.
        return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.windowTitle, model.paneStates, model.ganttColumns, ModalDisplay.NoModal, FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>>.NewValueSome(new Annotations.DatasetModel<Gantt.GanttViewState>(ds.datasetId, ds.name, analysisOptions, ds.schedule, ds.partitioned, ds.timelineState, ds.cache, ds.activityHistograms, ds.reportData, ds.arrowsAnalysis, ds.networkViewState, newModel, ds.elementViews, ds.activityFind)), model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
    }

    internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> resetDurationFromDataset(Model model, FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>> matchValue, Unit unitVar)
    {
        Annotations.DatasetModel<Gantt.GanttViewState> ds = matchValue.Item;
        // giu holds minutes. Dividing by 60d keeps the fraction, so 90 minutes gives 1.5 hours
        // where integer division would give 1.
        int minutes = ds.partitioned.simulated.simulationParameters.giu;
        double hours = minutes / 60d;
        Gantt.GanttViewState newModel = Gantt.updateViewStateAfterReanalysis(model.ganttController, ds.partitioned, FSharpValueOption<TimelineEventPtr>.ValueNone, ds.ganttViewState);
        Annotations.SimulationSettings settings = ds.simulationSettings;
        // The computed hours replace only nearCriticalHours, setting it to the value taken from
        // the simulation parameters; all other settings are kept.
        Annotations.SimulationSettings analysisOptions = new Annotations.SimulationSettings(settings.backwardPassTarget, settings.targetHandle, settings.isEditingNearCritical, hours, settings.activityProgressMode, settings.treatIrregularActualsAsProgress, settings.createSyntheticActuals, settings.editedSettings);
        Annotations.DatasetModel<Gantt.GanttViewState> newDataset = new Annotations.DatasetModel<Gantt.GanttViewState>(ds.datasetId, ds.name, analysisOptions, ds.schedule, ds.partitioned, ds.timelineState, ds.cache, ds.activityHistograms, ds.reportData, ds.arrowsAnalysis, ds.networkViewState, newModel, ds.elementViews, ds.activityFind);
        // As in updateBackwardPassTarget, the modal is closed and no commands follow.
        return new Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.windowTitle, model.paneStates, model.ganttColumns, ModalDisplay.NoModal, FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>>.NewValueSome(newDataset), model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
    }
}
