using System;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Controls;
using Da.Shared;
using Da.Views;
using Elmish;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using UtilFs.Collections;

namespace Da;

/// <summary>The main loop's start: the first model, the version check, the save on exit.</summary>
public static partial class Program
{
    internal const string appVersion = "0.86.0 [BETA]";

    internal const string appName = "Belrovel Delay Analyzer";

    /// <summary>A pane's state as last stored in its global setting, else the given one.</summary>
    static ScreenPaneState readPaneState(Types.DatabaseMetadata database, string key, ScreenPaneState byDefault)
    {
        var stored = ValueOption.Bind(ScreenPaneStateDeserializer.Instance, Da.Database.tryReadGlobalSetting(database, key));
        return stored.IsSome ? stored.Item : byDefault;
    }

    /// <summary>
    /// The first model: the layout read back from the global settings (the five panes, open, and
    /// the Gantt's columns), the view controllers the window binds, the report screen, no dataset
    /// and no dialog; the command checks for a newer version.
    /// </summary>
    public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> initialValues(Types.ApplicationContext context)
    {
        var database = context.database;
        var panes = new PaneStates(
            readPaneState(database, PaneStates.arrowsBottomPaneKey, new ScreenPaneState(true, 250)),
            readPaneState(database, PaneStates.timelinePaneKey, new ScreenPaneState(true, 320)),
            readPaneState(database, PaneStates.timelineDetailsPaneKey, new ScreenPaneState(true, 250)),
            readPaneState(database, PaneStates.bottomPaneKey, new ScreenPaneState(true, 250)),
            readPaneState(database, PaneStates.ganttPaneKey, new ScreenPaneState(true, 250)));
        var columns = ValueOption.Bind(GanttColumnsDeserializer.Instance, Da.Database.tryReadGlobalSetting(database, "gantt columns"));
        var model = new Model(appName + " " + appVersion, panes, columns.IsSome ? columns.Item : new GanttColumn[0], ModalDisplay.NoModal,
            FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>>.ValueNone, new SuperGridBoxController(), new GanttController(),
            new SelectedActivityDetailsController(), new SuperGridBoxController(), new SelectedWbsNodeDetailsController(), new SuperGridBoxController(),
            new GanttSlimController(), new SuperGridBoxController(), new SuperListBoxController(), new ScheduleDetailsController(), new GanttController2(),
            new ActivityHistogramsTableController(), new SuperListBoxController(), Screen.Report, FSharpValueOption<double>.ValueNone,
            FSharpValueOption<DatasetManagement.OpenProjectModel>.ValueNone, false, new Helpers.CancellationSessionManager(), new CalculationProgressVM(),
            FSharpValueOption<string>.ValueNone);
        return Tuple.Create(model, Cmd.OfAsync.perform(InitialMessageAsync.Instance, null, IdentityMessage.Instance));
    }

    /// <summary>Where the latest version of the program is published, as plain text.</summary>
    internal const string latestVersionUrl = "https://belrovel.com/latest_version.php?prod=sda";

    /// <summary>The latest version published, none where it can't be read.</summary>
    internal static FSharpAsync<FSharpValueOption<string>> cib(Unit unitVar) =>
        FSharpAsync.AwaitTask(Task.Run(async () =>
        {
            try
            {
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                var text = (await client.GetStringAsync(latestVersionUrl)).Trim();
                return text.Length == 0 ? FSharpValueOption<string>.ValueNone : FSharpValueOption<string>.NewValueSome(text);
            }
            catch (Exception)
            {
                return FSharpValueOption<string>.ValueNone;
            }
        }));

    /// <summary>NewVersionDetected when the latest version is another than this one's, else NoOp.</summary>
    internal static FSharpAsync<Msg> cic(FSharpAsync<FSharpValueOption<string>> latestVersion) =>
        FSharpAsync.AwaitTask(FSharpAsync.StartAsTask(latestVersion, null, null).ContinueWith(t =>
            t.Result.IsSome && t.Result.Item != appVersion ? Msg.NewNewVersionDetected(t.Result.Item) : Msg.NoOp));

    /// <summary>Before the program ends: the log session closed, its last logs sent.</summary>
    internal static FSharpFunc<Unit, FSharpAsync<Unit>> saveBeforeExit(Types.ApplicationContext appCtx) =>
        FuncConvert.FromFunc<Unit, FSharpAsync<Unit>>(u => FSharpAsync.AwaitTask(appCtx.appManager.Close()));

    /// <summary>The open-schedules dialog's dispatch while its update runs inside the main loop's: nothing.</summary>
    internal static readonly FSharpFunc<DatasetManagement.Msg, Unit> ignoreEvent = FuncConvert.FromAction<DatasetManagement.Msg>(msg => { });

    /// <summary>The title of the window showing the dataset of the given name.</summary>
    internal static string datasetTitle(string datasetName) => appName + " " + appVersion + "  \u2662  " + datasetName;

    /// <summary>
    /// The revision lists' order before the user picks one, each level a key its list offers
    /// (Program.SortKeyTables' tables, which the sort drop-downs look the keys up in): an activity's revisions
    /// by the least float after, then by activity id; remaining durations and lags by the largest
    /// change first; relationship changes by the least float after, then the most relationships
    /// added, then removed; edited calendars by the most activities on them.
    /// </summary>
    internal static TimelineModule.RevisionSortKeys defaultRevisionSortKeys
    {
        get
        {
            var (floatAfter, id, change) = ((RevisionKey.FloatAfter, RevisionKeyDirection.Ascending), (RevisionKey.ActivityId, RevisionKeyDirection.Ascending),
                (RevisionKey.DeltaAbsValue, RevisionKeyDirection.Descending));
            var onCalendar = (RevisionKey.NumActivitiesOnCalendarAfter, RevisionKeyDirection.Descending);
            return new TimelineModule.RevisionSortKeys(floatAfter, (RevisionKey.NumAddedRelationships, RevisionKeyDirection.Descending),
                (RevisionKey.NumRemovedRelationships, RevisionKeyDirection.Descending), onCalendar, onCalendar, floatAfter, id, floatAfter, id, floatAfter, id,
                floatAfter, id, floatAfter, id, change, id, floatAfter, id, floatAfter, id, floatAfter, id, floatAfter, id, floatAfter, id,
                change, floatAfter, (RevisionKey.FloatBefore, RevisionKeyDirection.Ascending));
        }
    }

    /// <summary>
    /// The analysis's result as the loop's message: the dataset analysed (with the time since the
    /// analysis started), or, cancelled, the window's title before the load put back.
    /// </summary>
    internal static FSharpFunc<Types.Cancellable<Tuple<Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, Arrows.View.ArrowsAnalysisResults>>, Msg> onDatasetAnalyzed(
        Model model, DatasetManagement.StoredDataset storedDataset, ScheduleCaching.LoadedDataset loadedDataset, string datasetName)
    {
        var started = Stopwatch.StartNew();
        return FuncConvert.FromFunc<Types.Cancellable<Tuple<Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, Arrows.View.ArrowsAnalysisResults>>, Msg>(result =>
            result is Types.Cancellable<Tuple<Arrows.Core.PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, Arrows.View.ArrowsAnalysisResults>>.Complete complete
                ? Msg.NewDatasetInitialized(started.Elapsed, storedDataset.id, datasetName, complete.Item.Item2, complete.Item.Item3, complete.Item.Item1)
                : Msg.NewCancelDatasetProcessing(RestorationStep.NewRestorePrevTitle(model.windowTitle)));
    }

    /// <summary>
    /// The analysed dataset shown (DatasetInitialized): the arrows screen's periods with their
    /// stored arrowsets, the Gantt over the window's controllers (its structure, expand and
    /// collapse requests coming back as messages) at the timeline's first point, the report with
    /// the histograms and table of contents, the network, the element views and the find bar
    /// (Annotations.createDatasetModel); the modal closed and the set's name in the title.
    /// </summary>
    internal static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> datasetInitialized(Types.ApplicationContext appCtx, Model model, TimeSpan elapsed, Guid datasetId,
        string datasetName, ScheduleCaching.ScheduleInputsOutputsCache cache, Arrows.View.ArrowsAnalysisResults arrowsResults, Arrows.Core.PartitionedDataset partitioned)
    {
        Framework.Log.Information("dataset {name} analysed in {elapsed}", datasetName, elapsed);
        var database = appCtx.database;
        var schedule = partitioned.unified.schedule;
        var arrowsetIds = arrowsResults.periodResults.rawArrayUnsafe.Select((period, i) =>
        {
            var diff = partitioned.simulated.simulations.rawArrayUnsafe[i].diff;
            return new Arrows.View.LazyArrowsetId(schedule.baseDate.AddMinutes(diff.pre.dataDate), schedule.baseDate.AddMinutes(diff.post.dataDate),
                Arrows.Core.encodeArrowset(schedule, period.arrows), datasetId, database, period.arrows);
        }).ToArray();
        var arrows = Arrows.View.initReportForNewDataset(database, cache, model.reportSimpleAnalysisGanttController, model.arrowsDetailsController, partitioned.simulated, datasetId,
            new TypedIndexArray<Arrows.View.LazyArrowsetId>(arrowsetIds), arrowsResults);
        FSharpFunc<Unit, Unit> dispatch(Msg msg) => FuncConvert.FromAction<Unit>(u => dispatchMsgEvent(msg));
        var gantt = Gantt.init(database, datasetId, partitioned, cache, model.ganttController, model.ganttSlimController, model.ganttPredecessorsController,
            model.ganttSuccessorsController, model.ganttScheduleDetailsController, model.ganttSelectedActivityDetailsController, model.ganttSelectedWbsNodeDetailsController,
            dispatch(Msg.UpdateGanttStructure), dispatch(Msg.GanttExpandAll), dispatch(Msg.GanttCollapseAll));
        var simParams = partitioned.simulated.simulationParameters;
        var targetHandle = simParams.backwardPassTarget is Drarotro.Scheduling.Engine.BackwardPassTarget.Activity target
            ? new ElementHandle(1, target.Item) : emptyElementHandle;
        var dataset = Annotations.createDatasetModel(database, datasetId, datasetName, simParams, targetHandle, cache, partitioned, arrows, gantt,
            defaultRevisionSortKeys, model.reportTableOfContentsController, model.reportActivityHistogramsTableController,
            model.reportCumAccelDetailTableController, gantt.laneShadingProfiles);
        // The arrows screen, where it shows, on the new analysis.
        if (model.screen.IsArrowsAnalysis) arrows.viewModel.OpenView();
        Gantt.updateViewStateAfterReanalysis(model.ganttController, partitioned, FSharpValueOption<TimelineEventPtr>.NewValueSome(dataset.timelineState.currentEvent), gantt);
        // The rows asked for at that point, as a selection does.
        Gantt.setLockFilterSortGroup(partitioned, dataset.timelineState.currentEvent, gantt.lockFilterSortGroup, gantt);
        // The timeline's list box filled, the revisions in the lists' order.
        model.timelineController.Clear();
        TimelineModule.addToListBox(model.timelineController, TimelineModule.IsCollapsedChoice.NoNodesAreCollapsed, dataset.timelineState.revisionSortKeys, partitioned.timeline);
        return Tuple.Create(new Model(datasetTitle(datasetName), model.paneStates, model.ganttColumns, ModalDisplay.NoModal, FSharpValueOption<Annotations.DatasetModel<Gantt.GanttViewState>>.NewValueSome(dataset),
            model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement,
            model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
    }
}
