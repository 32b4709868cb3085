using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Da.Shared;
using Elmish;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Controls;
using Command = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Da.Program.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;
using Reanalysis = Da.Types.Cancellable<System.Tuple<Da.Arrows.Core.PartitionedDataset, Da.Arrows.View.ArrowsAnalysisResults>>;

namespace Da;

/// <summary>
/// The handlers update calls that no other file holds: the analysis of a loaded dataset, the
/// near-critical edit, the analysis settings dialog, the Gantt's row selection and structure, the
/// revision lists' order, the versions page, the logs; and the calls that name WPF types, each in a
/// function of its own so that update itself loads none.
/// </summary>
public static partial class Program
{
    /// <summary>The analysis of the dataset the open-schedules dialog loaded (startDatasetAnalysis), as the loop's async work.</summary>
    internal static FSharpFunc<Unit, FSharpAsync<Types.Cancellable<Tuple<Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, Arrows.View.ArrowsAnalysisResults>>>> analyzeLoadedDataset(
        Types.ApplicationContext appCtx, Services services, Model model, DatasetManagement.OpenProjectModel openProjectModel, DatasetManagement.StoredDataset storedDataset,
        ScheduleCaching.LoadedDataset loadedDataset, Progress<DelayCalculation.CalculationProgress> progress) =>
        FuncConvert.FromFunc<Unit, FSharpAsync<Types.Cancellable<Tuple<Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, Arrows.View.ArrowsAnalysisResults>>>>(u =>
            FSharpAsync.AwaitTask(startDatasetAnalysis(appCtx, services, model, openProjectModel, storedDataset, loadedDataset, progress, u)));

    /// <summary>The queued logs sent (sendQueuedLogs), as the loop's async work.</summary>
    internal static FSharpFunc<Unit, FSharpAsync<int>> sendLogs(Types.ApplicationContext appCtx) =>
        FuncConvert.FromFunc<Unit, FSharpAsync<int>>(u => FSharpAsync.AwaitTask(sendQueuedLogs(appCtx, u)));

    static Tuple<Model, Command> unchanged(Model model) => Tuple.Create(model, Command.Empty);

    /// <summary>The dataset with other near-critical edit state (whether it is open, the hours).</summary>
    static Annotations.DatasetModel<Gantt.GanttViewState> withNearCritical(Annotations.DatasetModel<Gantt.GanttViewState> d, bool isEditing, double hours)
    {
        var s = d.simulationSettings;
        return new Annotations.DatasetModel<Gantt.GanttViewState>(d.datasetId, d.name, new Annotations.SimulationSettings(s.backwardPassTarget, s.targetHandle, isEditing, hours, s.activityProgressMode, s.treatIrregularActualsAsProgress, s.createSyntheticActuals, s.editedSettings),
            d.schedule, d.partitioned, d.timelineState, d.cache, d.activityHistograms, d.reportData, d.arrowsAnalysis, d.networkViewState, d.ganttViewState, d.elementViews, d.activityFind);
    }

    static Model withNearCriticalEdit(Model m, ModalDisplay modal, Annotations.DatasetModel<Gantt.GanttViewState> d, FSharpValueOption<double> edit) =>
        new Model(m.windowTitle, m.paneStates, m.ganttColumns, modal, FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>>.NewValueSome(d), m.arrowsDetailsController, m.ganttController, m.ganttSelectedActivityDetailsController, m.reportCumAccelDetailTableController, m.ganttSelectedWbsNodeDetailsController, m.ganttPredecessorsController, m.ganttSlimController, m.ganttSuccessorsController,
            m.timelineController, m.ganttScheduleDetailsController, m.reportSimpleAnalysisGanttController, m.reportActivityHistogramsTableController, m.reportTableOfContentsController, m.screen, edit, m.datasetManagement, m.isClosing, m.cancellation, m.calculationProgress, m.latestVersion);

    /// <summary>The near-critical edit opens on the threshold the dataset has (kept to go back to).</summary>
    internal static Tuple<Model, Command> startNearCriticalEdit(Model model, Annotations.DatasetModel<Gantt.GanttViewState> d) =>
        unchanged(withNearCriticalEdit(model, model.modalDisplay, withNearCritical(d, true, d.simulationSettings.nearCriticalHours), FSharpValueOption<double>.NewValueSome(d.simulationSettings.nearCriticalHours)));

    internal static Tuple<Model, Command> editNearCriticalHours(Model model, Annotations.DatasetModel<Gantt.GanttViewState> d, double hours) =>
        unchanged(withNearCriticalEdit(model, model.modalDisplay, withNearCritical(d, d.simulationSettings.isEditingNearCritical, hours), model.nearCriticalEdit));

    /// <summary>The edit closes with the threshold it opened on.</summary>
    internal static Tuple<Model, Command> cancelNearCriticalEdit(Model model, Annotations.DatasetModel<Gantt.GanttViewState> d) =>
        unchanged(withNearCriticalEdit(model, model.modalDisplay, withNearCritical(d, false, model.nearCriticalEdit.IsSome ? model.nearCriticalEdit.Item : d.simulationSettings.nearCriticalHours), FSharpValueOption<double>.ValueNone));

    /// <summary>
    /// The dataset analysed again with the threshold (hours, in whole minutes) behind the progress
    /// modal (cjm); cancelled, the threshold the analysis has comes back.
    /// </summary>
    internal static Tuple<Model, Command> submitNearCritical(Types.ApplicationContext appCtx, Services services, Model model, Annotations.DatasetModel<Gantt.GanttViewState> d, double hours)
    {
        var next = withNearCriticalEdit(model, ModalDisplay.CalculationProgress, withNearCritical(d, false, hours), FSharpValueOption<double>.ValueNone);
        return Tuple.Create(next, Cmd.OfAsync.either(FuncConvert.FromFunc<Unit, FSharpAsync<Reanalysis>>(u => FSharpAsync.AwaitTask(cjm(appCtx, services, next, d, (int)Math.Round(hours * 60.0), u))), null,
            FuncConvert.FromFunc<Reanalysis, Msg>(r => r is Reanalysis.Complete c
                ? Msg.NewReanalysisCompletedAfterNearCriticalEdit(c.Item.Item1, c.Item.Item2)
                : Msg.NewCancelDatasetProcessing(RestorationStep.RestoreNearCriticalMax)),
            FuncConvert.FromFunc<Exception, Msg>(Msg.NewErrorOccurred)));
    }

    /// <summary>The settings dialog opens on the settings the dataset was analysed with.</summary>
    internal static Tuple<Model, Command> openAnalysisSettings(Model model, Annotations.DatasetModel<Gantt.GanttViewState> d)
    {
        var edited = d.simulationSettings.editedSettings;
        (edited.ActivityProgressMode, edited.TreatIrregularActualsAsProgress, edited.UseSyntheticActuals) = (d.simulationSettings.activityProgressMode, d.simulationSettings.treatIrregularActualsAsProgress, d.simulationSettings.createSyntheticActuals);
        return unchanged(new Model(model.windowTitle, model.paneStates, model.ganttColumns, ModalDisplay.AnalysisOptions, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController,
            model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion));
    }

    static Tuple<Model, Command> withModal(Model model, ModalDisplay modal) =>
        unchanged(new Model(model.windowTitle, model.paneStates, model.ganttColumns, modal, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController,
            model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion));

    /// <summary>The row the Gantt's controller selected, with its details and links, at the timeline's point.</summary>
    internal static Tuple<Model, Command> ganttSelectRow(Model model, Annotations.DatasetModel<Gantt.GanttViewState> d, FSharpValueOption<int> rowId) =>
        withGantt(model, d, Gantt.selectRow(d.cache, d.partitioned, TimelineModule.convertToSimPtr(d.partitioned.simulated.simulations, d.timelineState.currentEvent), d.ganttViewState, model.ganttController, model.ganttSlimController,
            SuperListBoxSelectionOffsetMode.NoViewportTracking, rowId));

    /// <summary>The rows the Gantt's structure processor made ready shown, at the timeline's point.</summary>
    internal static Tuple<Model, Command> updateGanttStructure(Model model, Annotations.DatasetModel<Gantt.GanttViewState> d)
    {
        using (var inputs = d.cache.getInputs(d.partitioned.customized, TimelineModule.convertToSimPtr(d.partitioned.simulated.simulations, d.timelineState.currentEvent)))
            Gantt.applyStructureUpdate(model.ganttController, inputs.inputs, d.ganttViewState);
        return unchanged(model);
    }

    /// <summary>The revision lists' order with one kind's sort level changed.</summary>
    internal static Tuple<Model, Command> changeRevisionSortKey(Model model, Annotations.DatasetModel<Gantt.GanttViewState> d, SyntheticEventKind kind, int keyNumber,
        Func<(RevisionKey, RevisionKeyDirection), (RevisionKey, RevisionKeyDirection)> change)
    {
        var keys = TimelineModule.allRevisionSortKeys(d.timelineState.revisionSortKeys);
        var slot = TimelineModule.revisionSortKeySlots[kind.Tag] + keyNumber - 1;
        keys[slot] = change(keys[slot]);
        var sorted = new TimelineModule.RevisionSortKeys(keys[0], keys[1], keys[2], keys[3], keys[4], keys[5], keys[6], keys[7], keys[8], keys[9], keys[10], keys[11], keys[12],
            keys[13], keys[14], keys[15], keys[16], keys[17], keys[18], keys[19], keys[20], keys[21], keys[22], keys[23], keys[24], keys[25], keys[26], keys[27], keys[28], keys[29]);
        // The list box refilled in the new order, its collapsed rows and selection kept (the timeline and its node ids stay).
        var (timeline, selected) = (d.partitioned.timeline, model.timelineController.SelectedId);
        var collapsed = TimelineModule.getCollapsedNodes(timeline);
        model.timelineController.StoreCurrentSelectionOffset();
        model.timelineController.Clear();
        TimelineModule.addToListBox(model.timelineController, TimelineModule.IsCollapsedChoice.NewNodesInSetsAreCollapsed(collapsed), sorted, timeline);
        model.timelineController.Select(selected, SuperListBoxSelectionOffsetMode.UseStoredOffset, false);
        var t = d.timelineState;
        return unchanged(WithDataset(model, model.modalDisplay, new Annotations.DatasetModel<Gantt.GanttViewState>(d.datasetId, d.name, d.simulationSettings, d.schedule, d.partitioned,
            new Annotations.TimelineState(t.selectedNode, t.currentEvent, t.renderedInstant, t.renderedTargetFinish, sorted, t.selectedNodeDetails), d.cache, d.activityHistograms, d.reportData, d.arrowsAnalysis, d.networkViewState, d.ganttViewState, d.elementViews, d.activityFind)));
    }

    /// <summary>The versions page (release notes), this version marked when asked.</summary>
    internal static string versionsWebpage(bool highlightCurrentVersion) =>
        "https://belrovel.com/release_notes.php?prod=sda" + (highlightCurrentVersion ? "&v=" + Uri.EscapeDataString(appVersion) : "");

    /// <summary>Opens the address with the system's browser; a failure to launch is dropped.</summary>
    internal static void openUrl(string url)
    {
        try
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true })?.Dispose();
        }
        catch
        {
        }
    }

    /// <summary>The licence gate over the main window (its dialogs when asked, the telemetry prompt on a first key).</summary>
    internal static bool checkLicense(Types.ApplicationContext appCtx, bool alwaysShowDialog, bool showTelemetryPromptOnFirstKeyInstallation) =>
        appCtx.appManager.CheckLicense(appCtx.mainWindow, alwaysShowDialog, showTelemetryPromptOnFirstKeyInstallation);

    internal static void showTelemetryPrompt(Types.ApplicationContext appCtx) => appCtx.appManager.ShowTelemetryPrompt(appCtx.mainWindow);

    /// <summary>
    /// The main window shown through a queued Background-priority operation, so it runs after
    /// this update returns and after higher-priority dispatcher work.
    /// </summary>
    internal static void showMainWindow(Types.ApplicationContext appCtx) =>
        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => appCtx.mainWindow.Show()), DispatcherPriority.Background);

    /// <summary>
    /// The error's message box, which blocks until dismissed: a hung simulation (isHungSimulationException) gets a fixed
    /// message, anything else the exception's text.
    /// </summary>
    internal static void showError(Exception e)
    {
        if (isHungSimulationException(e)) MessageBox.Show("The simulation is hung in one or more periods. Please contact Belrovel.");
        else MessageBox.Show(e.ToString());
    }

    internal static void shutDownApplication() => Application.Current.Shutdown();
}
