/*
 * The Elmish update function for the main window: it takes one message and the current immutable
 * Model and returns the next Model together with a list of commands, each a function that receives
 * dispatch. A closing guard runs first, then one switch routes each message either to inline
 * handling (licence checks, links, stored settings, modal changes) or to helpers, most of them
 * wrapped in ifDatasetExists with the current model. Opening a dataset is staged: OpenDataset
 * creates the dialog's model, DatasetManagement messages are forwarded to the dialog's own update,
 * and an External message ends that session and, for a loaded dataset, starts the async analysis.
 * Exit and ShutDown form a fixed pair: save first, then shut down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using static Da.Arrows.Core;
using static Da.Arrows.View;
using Elmish;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Da.Shared;
using Command = Microsoft.FSharp.Collections.FSharpList<Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.FSharpFunc<Da.Program.Msg, Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Core.Unit>>;

namespace Da
{
    public static partial class Program
    {
        /// <summary>
        /// Item1 of the returned tuple is the next model and Item2 the commands Elmish runs after
        /// it; the Command alias names the same list type. appCtx carries the database used by the
        /// licence checks and settings writes, while services is passed on only to the analysis and
        /// reanalysis helpers.
        /// </summary>
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> update(Types.ApplicationContext appCtx, Services services, Msg msg, Model model)
        {
            // Once isClosing is set, every message except ShutDown is dropped with no commands.
            // This stops late async results, exports and dialog messages from changing state or
            // opening windows while the save runs. Only Exit sets the flag, so the save and
            // ShutDown always finish.
            if (model.isClosing)
            {
                switch (msg)
                {
                    // ShutDown has no fields, so it is matched by equality. Here the match only
                    // breaks out, letting ShutDown fall through to the main switch below.
                    case var m when m.Equals(Msg.ShutDown):
                        break;
                    default:
                        // The same model instance and an empty command list come back, so nothing
                        // in the state changes and no follow-up message is produced.
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                }
            }
            // Each case matches one Msg union case, either by its generated subclass with a type
            // pattern, which gives access to the fields, or by its Is property in a when clause.
            // The first case that matches wins, and the default at the end takes everything else.
            switch (msg)
            {
                // A passing check changes nothing; a failing one exits through the same
                // save-then-shutdown path.
                case var m when m.IsCheckLicense:
                    // Both licence messages call checkLicense with the arguments (true, false),
                    // while OpenDataset below passes (false, true).
                    if (checkLicense(appCtx, true, false))
                    {
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                    else
                    {
                        // Cmd.OfFunc.result dispatches Exit as a new message instead of shutting
                        // down here, so a failed check still passes through the Exit case and its
                        // save before ShutDown.
                        return Tuple.Create(model, Cmd.OfFunc.result(Msg.Exit));
                    }
                // Managing the licence shows the licence dialog whatever the licence's state; a
                // licence no longer valid afterwards exits like a failed check.
                case var m when m.IsManageLicense:
                    // The same check and the same two outcomes as CheckLicense above, written as a
                    // conditional expression: the unchanged model with no commands, or the
                    // unchanged model with an Exit command.
                    return checkLicense(appCtx, true, false) ? Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty) : Tuple.Create(model, Cmd.OfFunc.result(Msg.Exit));
                // The telemetry prompt runs synchronously inside update, and the model is
                // unchanged.
                case var m when m.IsChangeReportingSetting:
                    {
                        showTelemetryPrompt(appCtx);
                        // Nothing the prompt stores is held in the model, so the model comes back
                        // unchanged with no commands.
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case Msg.NewVersionDetected contents:
                    {
                        // latestVersion moves from ValueNone to ValueSome; none of the other cases
                        // in update sets it back to ValueNone, because each of them copies
                        // model.latestVersion.
                        var version = contents.item;
                        // Model is immutable and rebuilt positionally with 25 arguments, so the
                        // order must match the constructor. For example, screen is 19th,
                        // datasetManagement 21st, isClosing 22nd and latestVersion last. A
                        // later detection overwrites an earlier version.
                        return Tuple.Create(new Model(model.windowTitle, model.paneStates, model.ganttColumns, model.modalDisplay, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, FSharpValueOption<string>.NewValueSome(version)), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case Msg.GoToVersionsWebpage gv:
                    {
                        // The try also covers versionsWebpage, so an exception raised while
                        // building the address is swallowed along with any failure to start the
                        // browser.
                        try
                        {
                            // UseShellExecute lets the OS hand the address to the default browser;
                            // .NET defaults it to false. Any failure to launch is swallowed, and
                            // the model is unchanged either way.
                            var processInfo = new ProcessStartInfo(versionsWebpage(gv._highlightCurrentVersion)) { UseShellExecute = true };
                            // The address comes from versionsWebpage with the message's highlight
                            // flag, so one message type serves both the plain and the highlighted
                            // page.
                            var process = Process.Start(processInfo);
                            if (process != null)
                            {
                                // Process.Start can return null when the shell reuses an existing
                                // process. Disposing only releases the handle and leaves the
                                // browser running.
                                process.Dispose();
                            }
                        }
                        catch
                        { }
                        // Whether or not the launch succeeded, the model comes back unchanged and
                        // no message reports the outcome.
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case Msg.GoToUrl gu:
                    {
                        // The url is not checked here. An empty url makes Process.Start throw for
                        // lack of a file name, and the catch below swallows that like any other
                        // failure.
                        var url = gu._url;
                        try
                        {
                            // The message's url goes straight to the shell with the same
                            // swallow-all handling as the release notes.
                            var processInfo = new ProcessStartInfo(url) { UseShellExecute = true };
                            var process = Process.Start(processInfo);
                            if (process != null)
                            {
                                process.Dispose();
                            }
                        }
                        catch
                        {
                        }
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                // The order of the checks matters: the licence is tested first, then the busy
                // guard, and only then is any dialog state built. An expired licence therefore
                // exits even while a dialog is already open.
                case var m when m.IsOpenDataset:
                    {
                        // Protects in case the trial period has ended since the main screen has loaded.
                        if (!checkLicense(appCtx, false, true))
                        {
                            // An expired licence exits before any dialog state is created.
                            return Tuple.Create(model, Cmd.OfFunc.result(Msg.Exit));
                        }
                        // This shouldn't happen, but nothing can be done if we're already opening a dataset
                        if (model.datasetManagement.IsSome)
                        {
                            // A second OpenDataset during an open dialog returns the unchanged
                            // model, so the dialog already in progress keeps its state.
                            return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                        }
                        // Setting datasetManagement to Some is the state the guard above tests.
                        // LoadDialog is sent as a follow-up command, so the dialog opens through
                        // DatasetManagement.update and not inline here.
                        var datasetManagement = FSharpValueOption<DatasetManagement.OpenProjectModel>.NewValueSome(DatasetManagement.emptyOpenProjectModel(appCtx.database));
                        // NewDatasetManagement wraps the dialog's own message type in the main
                        // Msg, and the DatasetManagement case below unwraps it again.
                        var cmd = Cmd.OfFunc.result(Msg.NewDatasetManagement(DatasetManagement.Msg.LoadDialog));
                        // Only datasetManagement, the 21st argument, changes here; modalDisplay
                        // and the current dataset stay as they are until the dialog reports back.
                        return Tuple.Create(new Model(model.windowTitle, model.paneStates, model.ganttColumns, model.modalDisplay, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), cmd);
                    }
                // Every dialog message arrives here wrapped by NewDatasetManagement, whether it
                // was sent by OpenDataset or produced by the dialog's own commands.
                case Msg.DatasetManagement opdMsg:
                    {
                        var datasetMsg = opdMsg.item;
                        // Dialog messages that arrive after the dialog model was cleared are
                        // dropped. For example, a command still pending when an External message
                        // closed the dialog is ignored.
                        if (model.datasetManagement.IsNone)
                        {
                            return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                        }
                        // progress is the dialog's current model; reading Item is valid only
                        // because the IsNone case has already returned, since a ValueNone has no
                        // value to read.
                        var progress = model.datasetManagement.Item;
                        // Every External message ends the dialog session. All three branches below
                        // return datasetManagement as ValueNone, which lets a later OpenDataset
                        // pass its guard again.
                        if (datasetMsg is DatasetManagement.Msg.External ext)
                        {
                            // extObs is the outcome the dialog reports to the main window; the
                            // switch below picks one of three endings for the session.
                            var extObs = ext.item;
                            // The window is shown once this update returns (showMainWindow),
                            // by the first command of each case below.
                            Command shown(Command next) => Command.Cons(FuncConvert.FromAction<FSharpFunc<Msg, Unit>>(_ => showMainWindow(appCtx)), next);
                            // shown puts the showMainWindow command ahead of each case's own
                            // commands through Cons, so it is the first command of the list.
                            switch (extObs)
                            {
                                case DatasetManagement.ExternalMsg.DatasetLoaded dataset:
                                    {
                                        // The stored record, the loaded dataset and its name are
                                        // read from the outcome; all three go to the async
                                        // analysis and to onDatasetAnalyzed.
                                        var storedDataset = dataset._storedDataset;
                                        // item3 is the outcome's third field. It is passed both to
                                        // analyzeLoadedDataset and to onDatasetAnalyzed, so the
                                        // success message is built from the same loaded dataset
                                        // that was analysed.
                                        var loadedDataset = dataset.item3;
                                        // datasetName also sets the new window title through
                                        // datasetTitle in the model returned below.
                                        var datasetName = dataset._datasetName;
                                        // The callback shows the progress in the modal's view model,
                                        // which the model returned below keeps.
                                        // Progress<T> captures the current synchronization context
                                        // when it is built, so reports are posted back to the UI
                                        // thread.
                                        var progressReporter = new Progress<DelayCalculation.CalculationProgress>(p => model.calculationProgress.UpdateProperties(p));
                                        // The async work takes a unit argument, passed as null.
                                        // Success maps to the message built by onDatasetAnalyzed.
                                        // Any exception becomes ErrorOccurred, so a failed
                                        // analysis still reaches the message-box path.
                                        var cmd = Cmd.OfAsync.either<Unit, Types.Cancellable<Tuple<PartitionedDataset, ScheduleCaching.ScheduleInputsOutputsCache, ArrowsAnalysisResults>>, Msg>(
                                                        analyzeLoadedDataset(appCtx, services, model, progress, storedDataset, loadedDataset, progressReporter),
                                                        null,
                                                        onDatasetAnalyzed(model, storedDataset, loadedDataset, datasetName),
                                                        FuncConvert.FromFunc<Exception, Msg>(ex => Msg.NewErrorOccurred(ex)));
                                        // The title is the fixed product text, a diamond separator
                                        // and datasetName; a dataset "Tower B" ends the title with
                                        // "♢  Tower B". The CalculationProgress modal stays up
                                        // until a later message replaces it.
                                        return Tuple.Create(new Model(datasetTitle(datasetName), model.paneStates, model.ganttColumns, ModalDisplay.CalculationProgress, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, FSharpValueOption<DatasetManagement.OpenProjectModel>.ValueNone, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), shown(cmd));
                                    }
                                // A dialog error closes the dialog first, then reports through
                                // ErrorOccurred so it shows the same message box as other errors.
                                case DatasetManagement.ExternalMsg.ErrorOccurred eo:
                                    {
                                        // The dialog's error value is passed on unchanged to the
                                        // main ErrorOccurred message.
                                        var error = eo.item;
                                        // modalDisplay is kept and only the dialog model is
                                        // cleared. The window command comes first in the list, so
                                        // the window is shown before ErrorOccurred is dispatched
                                        // and its message box appears.
                                        return Tuple.Create(new Model(model.windowTitle, model.paneStates, model.ganttColumns, model.modalDisplay, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, FSharpValueOption<DatasetManagement.OpenProjectModel>.ValueNone, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), shown(Cmd.OfFunc.result(Msg.NewErrorOccurred(error))));
                                    }
                                // Any other external outcome just closes the dialog, with no
                                // command but the window's.
                                default:
                                    // Command.Empty as the tail leaves the window command as the
                                    // only one; the rest of the model, including the current
                                    // dataset, is kept.
                                    return Tuple.Create(new Model(model.windowTitle, model.paneStates, model.ganttColumns, model.modalDisplay, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, FSharpValueOption<DatasetManagement.OpenProjectModel>.ValueNone, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), shown(Command.Empty));
                            }
                        }
                        else
                        {
                            // Any non-external message is handed to the dialog's own update with
                            // ignoreEvent. Its commands are wrapped by Cmd.map into
                            // NewDatasetManagement, so their results route back to this case.
                            var result = DatasetManagement.update(appCtx, ignoreEvent, datasetMsg, progress);
                            // outModel replaces the dialog model in the main model, so the
                            // dialog's state moves forward one message at a time while the dialog
                            // is open.
                            var outModel = result.Item1;
                            // cmd holds the dialog's own commands, which produce
                            // DatasetManagement.Msg values and not the main Msg.
                            var cmd = result.Item2;
                            // Cmd.map converts every message those commands dispatch into a main
                            // Msg, so a dialog command that finishes later comes back to this case
                            // while datasetManagement is still Some.
                            return Tuple.Create(new Model(model.windowTitle, model.paneStates, model.ganttColumns, model.modalDisplay, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, FSharpValueOption<DatasetManagement.OpenProjectModel>.NewValueSome(outModel), model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), Cmd.map(FuncConvert.FromFunc<DatasetManagement.Msg, Msg>(m2 => Msg.NewDatasetManagement(m2)), cmd));
                        }
                    }
                // Unlike most dataset messages this one is not wrapped by ifDatasetExists, so it
                // runs whatever model.dataset currently holds; its six fields are passed in order.
                case Msg.DatasetInitialized di:
                    // The analysed dataset becomes the one shown (datasetInitialized).
                    return datasetInitialized(appCtx, model, di.item1, di.item2, di.item3, di.item4, di.item5, di.item6);
                // Matched by its type alone with no variable: the whole msg is passed on, together
                // with null as the last argument.
                case Msg.CancelDatasetProcessing:
                    return cancelDatasetProcessing(appCtx, msg, model, null);
                // The message's payload and the current model are bundled into one object and
                // handed to ifDatasetExists with the same model.
                case Msg.SelectTimelineNode tn:
                    {
                        var data = tn.item;
                        // Handlers that need an open dataset are wrapped in ifDatasetExists
                        // together with the current model.
                        return ifDatasetExists<Msg>(new ii(model, data), model);
                    }
                // SelectActivity and GoToGanttActivity below both build an il object;
                // GoToGanttActivity builds its arguments itself and sets FocusOnActivity.
                case Msg.SelectActivity sa:
                    {
                        var data = sa.item;
                        return ifDatasetExists<Msg>(new il(model, data), model);
                    }
                // Same pattern as the two cases above, with the search payload of FindActivity.
                case Msg.FindActivity fa:
                    {
                        var data = fa.item;
                        return ifDatasetExists<Msg>(new ir(model, data), model);
                    }
                case Msg.SelectScreen ss:
                    {
                        // The new screen value becomes the 19th constructor argument. OpenView is
                        // called before the new model is built and acts on the dataset's view
                        // model, outside the model; with no dataset, only screen changes.
                        var screen = ss.item;
                        // The arrows screen opens on the current period's arrows and their Gantt.
                        if (screen.IsArrowsAnalysis && model.dataset.IsSome) model.dataset.Item.arrowsAnalysis.viewModel.OpenView();
                        // Switching screens is not guarded by a dataset and changes only screen.
                        return Tuple.Create(new Model(model.windowTitle, model.paneStates, model.ganttColumns, model.modalDisplay, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                // The five navigation messages from here on each bundle the model and their
                // payload into their own object for ifDatasetExists; the two report messages carry
                // a section and the three period messages a selected period.
                case Msg.GoToReportSectionIdx g1:
                    {
                        var reportSection = g1.item;
                        return ifDatasetExists<Msg>(new iu(model, reportSection), model);
                    }
                case Msg.GoToReportSection g2:
                    {
                        var reportSection = g2.item;
                        return ifDatasetExists<Msg>(new iv(model, reportSection), model);
                    }
                case Msg.GoToPeriodDetail g3:
                    {
                        var selectedPeriod = g3.item;
                        return ifDatasetExists<Msg>(new iw(model, selectedPeriod), model);
                    }
                case Msg.GoToPeriodOverview g4:
                    {
                        var selectedPeriod = g4.item;
                        return ifDatasetExists<Msg>(new ix(model, selectedPeriod), model);
                    }
                case Msg.GoToPeriodCumAccel g5:
                    {
                        var selectedPeriod = g5.item;
                        return ifDatasetExists<Msg>(new iy(model, selectedPeriod), model);
                    }
                case var m when m.IsRefreshCurrentPeriodComboBoxes:
                    // FuncConvert.FromFunc turns each C# lambda into the F# function
                    // ifDatasetExists expects. The lambda takes the dataset model d and also
                    // captures model and any payload from the message.
                    return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => periodComboBoxesRefresher(model, d)), model);
                // The six chart mode setters below take appCtx together with the model, the chosen
                // mode and the dataset; periodComboBoxesRefresher above does not take appCtx.
                case Msg.SetProjectFinishChartSeriesMode cm:
                    {
                        var chartSeriesMode = cm.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => chartSeriesModeSelector(appCtx, model, chartSeriesMode, d)), model);
                    }
                case Msg.SetProjectFinishChartXAxisMode xm:
                    {
                        var xAxisMode = xm.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => chartXAxisModeSelector(appCtx, model, xAxisMode, d)), model);
                    }
                case Msg.SetCumAccelChartSeriesMode cm:
                    {
                        var chartSeriesMode = cm.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => cumAccelChartSeriesModeSelector(appCtx, model, chartSeriesMode, d)), model);
                    }
                case Msg.SetCumAccelChartXAxisMode cm:
                    {
                        var xAxisMode = cm.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => cumAccelChartXAxisModeSelector(appCtx, model, xAxisMode, d)), model);
                    }
                case Msg.SetProjectRemDurChartSeriesMode rm:
                    {
                        var chartSeriesMode = rm.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => projectRemDurChartSeriesModeSelector(appCtx, model, chartSeriesMode, d)), model);
                    }
                case Msg.SetProjectRemDurChartXAxisMode rm:
                    {
                        var xAxisMode = rm.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => projectRemDurChartXAxisModeSelector(appCtx, model, xAxisMode, d)), model);
                    }
                // The three time-series messages below (reorder, addition, removal) pass their
                // argument object unchanged to a handler of their own, without appCtx.
                case Msg.ActivityTimeSeriesReordered arg:
                    {
                        var args = arg.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => activitiesChartTimeSeriesReorderHandler(model, args, d)), model);
                    }
                case Msg.AddActivityTimeSeries arg:
                    {
                        var args = arg.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => activitiesChartTimeSeriesAdditionHandler(model, args, d)), model);
                    }
                case Msg.RemoveActivityTimeSeries arg:
                    {
                        var args = arg.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => activitiesChartTimeSeriesRemovalHandler(model, args, d)), model);
                    }
                // Neither arrows-analysis forwarding case is wrapped by ifDatasetExists; both hand
                // the inner message straight to their helper with the model.
                case Msg.ForwardArrowsAnalysisMessage fam:
                    {
                        var extMsg = fam.item;
                        return handleExternalNoticeMessage(model, extMsg);
                    }
                case Msg.ForwardArrowsAnalysisAsyncMessage fam:
                    {
                        var extMsg = fam.item;
                        return updateArrowsAnalysisAsync(model, extMsg);
                    }
                // The arrows screen's analysis done: its "Updating Analysis" message closes.
                case var m when m.IsCompleteArrowsAnalysisAsyncMessage:
                    {
                        // withModal replaces only the modal, here with NoModal, so any modal shown
                        // at that moment closes, not only the arrows one.
                        return withModal(model, ModalDisplay.NoModal);
                    }
                // None of the report export messages is wrapped by ifDatasetExists, unlike the
                // Gantt export messages further down.
                case var m when m.IsLaunchReportExport:
                    return setReportExportModalOpen(model);
                case var m when m.IsExportReport:
                    {
                        // The report export gets appCtx and the model; its completion arrives
                        // later as OnReportExportComplete with the errors it collected.
                        return startReportExportAsync(appCtx, model);
                    }
                case Msg.OnReportExportComplete cmd:
                    {
                        var errs = cmd.item;
                        // errs is the error value carried by the completion message, passed on
                        // unchanged with the model.
                        return handleReportExportComplete(model, errs);
                    }
                case var m when m.IsCancelReportExport:
                    {
                        // Cancellation acts on the shared cancellation object itself, so the
                        // model is returned unchanged. It is not guarded by ifDatasetExists.
                        model.cancellation.TryCancelCurrentSession();
                        // The model comes back unchanged; the export still has to finish or stop
                        // on its own and report through OnReportExportComplete.
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case var m when m.IsCloseReportExport:
                    // Closing the report export dialog goes through
                    // handleClearCommandBeingExecuted and not through a handler dedicated to the
                    // report.
                    return handleClearCommandBeingExecuted(model);
                case Msg.GanttSelectRow sel:
                    {
                        var opt = sel.item;
                        // opt is the row selection carried by the message, passed after the
                        // dataset to ganttSelectRow.
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => ganttSelectRow(model, d, opt)), model);
                    }
                // The selection moves from the selected timeline node's point (moveGanttSelectionDown, moveGanttSelectionUp).
                case var m when m.IsGanttMoveSelectionDown:
                    // Without a selected timeline node the lambda returns unchanged(model); with
                    // one, the node's option value itself is passed, together with null as the
                    // last argument.
                    return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => d.timelineState.selectedNode.IsSome ? moveGanttSelectionDown(model, d, d.timelineState.selectedNode, null) : unchanged(model)), model);
                case var m when m.IsGanttMoveSelectionUp:
                    return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => d.timelineState.selectedNode.IsSome ? moveGanttSelectionUp(model, d, d.timelineState.selectedNode, null) : unchanged(model)), model);
                // The sub-view and lock setters take no appCtx, while every sort, grouping, filter
                // and exception-line setter below does.
                case Msg.GanttChangeSelectedActivitySubView sel:
                    {
                        var subView = sel.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => onChangedGanttActivityLevelSubView(model, subView, d)), model);
                    }
                case Msg.SetGanttLock don:
                    {
                        var b = don.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => onChangedGanttLock(model, d, b)), model);
                    }
                case Msg.SetGanttSortField f:
                    {
                        var sf = f.item;
                        // sf is the new sort field; its direction is handled by the separate
                        // SetGanttSortFieldIsAscending message below.
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => onChangedGanttSortField(appCtx, model, d, sf)), model);
                    }
                case Msg.SetGanttSortFieldIsAscending o:
                    {
                        var b = o.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => onChangedGanttIsAscending(appCtx, model, d, b)), model);
                    }
                case Msg.SetGanttIsGroupedByWbs z:
                    {
                        var b = z.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => onChangedGanttIsGroupedByWbs(appCtx, model, d, b)), model);
                    }
                case Msg.SetGanttIsFilteringEnabled x:
                    {
                        var b = x.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => onChangedGanttIsFilteringEnabled(appCtx, model, d, b)), model);
                    }
                case Msg.SetGanttMustAllFiltersMatch a:
                    {
                        var b = a.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => onChangedGanttMustMatchAllFilters(appCtx, model, d, b)), model);
                    }
                case Msg.SetGanttFilterIsActive t:
                    {
                        // The tuple is deconstructed in field order, f from item1 and b from
                        // item2, but the handler receives them reversed, as (b, f), after the
                        // dataset.
                        var (f, b) = (t.item1, t.item2);
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => onChangedGanttFilterIsActive(appCtx, model, d, b, f)), model);
                    }
                case Msg.SetGanttShowExceptionLines q:
                    {
                        var b = q.item;
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => onChangedGanttShowExceptionLines(appCtx, model, d, b)), model);
                    }
                case var m when m.IsUpdateGanttStructure:
                    // The structure update, collapse-all and expand-all cases pass only the model
                    // and the dataset, with no payload.
                    return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => updateGanttStructure(model, d)), model);
                case var m when m.IsGanttCollapseAll:
                    return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => onCollapseGanttAllClick(model, d)), model);
                case var m when m.IsGanttExpandAll:
                    return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => onExpandGanttAllClick(model, d)), model);
                case var m when m.IsLaunchGanttExport:
                    // Every Gantt export message from here on is wrapped by ifDatasetExists, so
                    // with no dataset they reach their objects only through that wrapper.
                    return ifDatasetExists<Msg>(new ko(model), model);
                case var m when m.IsExportGantt:
                    {
                        // Starting the Gantt export is the only one of these export cases that
                        // also passes appCtx.
                        return ifDatasetExists<Msg>(new kp(appCtx, model), model);
                    }
                case Msg.OnGanttExportComplete cmd:
                    {
                        var errs = cmd.item;
                        // errs is the completion's error value, bundled with the model like the
                        // report export's completion above.
                        return ifDatasetExists<Msg>(new kw(model, errs), model);
                    }
                case var m when m.IsCancelGanttExport:
                    {
                        /// It's intentional that we don't call the Gantt model update function for this. The gantt model is
                        /// responsible for keeping track of its progress bar, and any export cancellation should be passed from
                        /// the window to preferably avoid needing to worry about the state of Cancun Operations per tab.
                        model.cancellation.TryCancelCurrentSession();
                        // The model is returned as it is, so the Gantt's own state records the
                        // cancellation only when its export ends.
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case var m when m.IsCloseGanttExport:
                    // Closing the Gantt export stays behind ifDatasetExists, unlike
                    // CloseReportExport, which has no dataset guard.
                    return ifDatasetExists<Msg>(new kx(model), model);
                // The display setters below (labels, legend pane, colours, partition scheme) each
                // bundle the model and the chosen value into one object.
                case Msg.SetLabelsMode sl:
                    {
                        return ifDatasetExists<Msg>(new ky(model, sl.item), model);
                    }
                case Msg.SetIsLegendPaneExpanded se:
                    {
                        return ifDatasetExists<Msg>(new kz(model, se.item), model);
                    }
                case Msg.SetColorsMode cm:
                    {
                        return ifDatasetExists<Msg>(new la(model, cm.item), model);
                    }
                case Msg.SetPartitionScheme ps:
                    {
                        return ifDatasetExists<Msg>(new lb(model, ps.item), model);
                    }
                case Msg.SetShowDelayAnnotations sa:
                    {
                        // Of these setters only the delay-annotation one also takes appCtx.
                        return ifDatasetExists<Msg>(new ld(appCtx, model, sa.item), model);
                    }
                case Msg.SetNodeExpansion nx:
                    {
                        // The fields are passed in reverse order: item2 goes before item1, behind
                        // the model.
                        return ifDatasetExists<Msg>(new WbsNodeExpandedUpdate(model, nx.item2, nx.item1), model);
                    }
                case Msg.SetIsFindActive af:
                    {
                        // The find state passes two named fields, whether to open the search
                        // automatically and whether find is active, in that order.
                        return ifDatasetExists<Msg>(new ActivityFindUpdate(model, af._openSearchAutomatically, af._isActive), model);
                    }
                case Msg.SetActivityToFind af:
                    {
                        // item1 is the element to find, and _focusOnActivity says whether the view
                        // moves to it.
                        return ifDatasetExists<Msg>(new SelectElementUpdate(model, af.item1, af._focusOnActivity), model);
                    }
                case Msg.SetTargetActivityView sa:
                    {
                        // Changing the target view is the only one of these object-based updates
                        // that also gets services, alongside appCtx and the model.
                        return ifDatasetExists<Msg>(new ChangeBackwardPassTargetUpdate(appCtx, services, model, sa.item), model);
                    }
                case var m when m.IsStartNearCriticalEdit:
                    // Starting, editing and cancelling the near-critical edit act on the model and
                    // the dataset only; submitting and clearing below take appCtx and services.
                    return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => startNearCriticalEdit(model, d)), model);
                case Msg.EditNearCritical ec:
                    {
                        // ec.item is the value typed by the user, handed on with the dataset to
                        // editNearCriticalHours.
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => editNearCriticalHours(model, d, ec.item)), model);
                    }
                case var m when m.IsCancelNearCriticalEdit:
                    {
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => cancelNearCriticalEdit(model, d)), model);
                    }
                case var m when m.IsSubmitNearCriticalEdit:
                    {
                        // The threshold submitted is read from
                        // d.simulationSettings.nearCriticalHours at the moment the message
                        // arrives, not from any value in the message itself.
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => submitNearCritical(appCtx, services, model, d, d.simulationSettings.nearCriticalHours)), model);
                    }
                // Clearing the threshold analyses the dataset again without one.
                case var m when m.IsClearNearCritical:
                    // 0.0 goes through the same submitNearCritical path as a typed threshold; for
                    // example, a dataset with 8 hours set is submitted again with 0.0.
                    return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => submitNearCritical(appCtx, services, model, d, 0.0)), model);
                case var m when m.IsOpenAnalysisSettings:
                    {
                        // Opening the settings goes through ifDatasetExists, while closing them
                        // below does not.
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => openAnalysisSettings(model, d)), model);
                    }
                case var m when m.IsCloseAnalysisSettings:
                    {
                        // The modal is set to NoModal whatever it was, so this message also closes
                        // a modal other than the settings; nothing else changes.
                        return Tuple.Create(new Model(model.windowTitle, model.paneStates, model.ganttColumns, ModalDisplay.NoModal, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case var m when m.IsUpdateAnalysisSettings:
                    {
                        // Applying the settings builds one object with appCtx, services and the
                        // model; the result comes back later as
                        // ReanalysisCompletedAfterAnalysisSettingsUpdated.
                        return ifDatasetExists<Msg>(new ApplyAnalysisSettingsUpdate(appCtx, services, model), model);
                    }
                case Msg.UpdatePanes up:
                    {
                        // setting names the stored key of the one pane that changed, and state is
                        // that pane's new state.
                        var setting = up._setting;
                        var state = up._state;
                        // item1 is the full set of pane states that the new model takes as its
                        // paneStates.
                        var paneStates = up.item1;
                        // The serialized state of the single changed pane is written under its own
                        // setting key. The model then takes the full paneStates carried in the
                        // message, so both parts must describe the same change.
                        Da.Database.tryWriteGlobalSetting(appCtx.database, setting, Serialization.ScreenPaneState.serialize(state));
                        // The write happens before the model is rebuilt, and its outcome does not
                        // alter what the model holds.
                        return Tuple.Create(new Model(model.windowTitle, paneStates, model.ganttColumns, model.modalDisplay, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case Msg.UpdateGanttColumns gc:
                    {
                        var columns = gc.item;
                        // "gantt columns" is the stored setting name. Changing this string writes
                        // the layout under a different key.
                        Da.Database.tryWriteGlobalSetting(appCtx.database, "gantt columns", Serialization.GanttColumns.serialize(columns));
                        // The new columns become the third constructor argument, with the same
                        // layout that was just written to the database.
                        return Tuple.Create(new Model(model.windowTitle, model.paneStates, columns, model.modalDisplay, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                // The three reanalysis completions below each carry two values and bundle them
                // with appCtx and the model for ifDatasetExists.
                case Msg.ReanalysisCompletedAfterTargetChanged rc:
                    {
                        return ifDatasetExists<Msg>(new ReanalysisFollowUpUpdate(appCtx, model, rc.item1, rc.item2), model);
                    }
                case Msg.ReanalysisCompletedAfterNearCriticalEdit rc:
                    {
                        return ifDatasetExists<Msg>(new ReanalysisUpdate(appCtx, model, rc.item1, rc.item2), model);
                    }
                case Msg.ReanalysisCompletedAfterAnalysisSettingsUpdated rc:
                    {
                        return ifDatasetExists<Msg>(new ApplyReanalysisAfterSettingsUpdate(appCtx, model, rc.item1, rc.item2), model);
                    }
                case Msg.SelectNetworkNode sn:
                    {
                        var nodeIdx = sn.item2;
                        var clickType = sn.item1;
                        // item2 is the node index and item1 the click type, but they are passed as
                        // (nodeIdx, clickType), index first.
                        return ifDatasetExists<Msg>(new SelectTimelineNodeUpdate(model, nodeIdx, clickType), model);
                    }
                case Msg.SetAnnotationPages ap:
                    {
                        // The whole page set from the message goes into one object with the model.
                        return ifDatasetExists<Msg>(new AnnotationPagesUpdate(model, ap.item), model);
                    }
                // The annotation pages of the selected timeline node, back and forth (stepAnnotationPageBack, stepAnnotationPageForward).
                case var m when m.IsPrevAnnotationPage:
                    {
                        // Without a selected timeline node the lambda returns unchanged(model);
                        // otherwise the node's option value is passed, together with null as the
                        // last argument.
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => d.timelineState.selectedNode.IsSome ? stepAnnotationPageBack(model, d, d.timelineState.selectedNode, null) : unchanged(model)), model);
                    }
                case var m when m.IsNextAnnotationPage:
                    {
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => d.timelineState.selectedNode.IsSome ? stepAnnotationPageForward(model, d, d.timelineState.selectedNode, null) : unchanged(model)), model);
                    }
                case Msg.GoToNetworkActivity gn:
                    {
                        // Building the handle needs d, so SelectElementUpdate is created inside
                        // the lambda and invoked on d directly. Its focus argument is always true
                        // here.
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => new SelectElementUpdate(model, FSharpValueOption<ElementHandle>.NewValueSome(d.elementViews.globalActivityViews.GetActivityElementHandle(gn.item)), true).Invoke(d)), model);
                    }
                case Msg.GoToGanttActivity gg:
                    {
                        // A ValueNone in item1 becomes null in SelectActivityArgs; FocusOnActivity
                        // is set to true in both cases.
                        return ifDatasetExists<Msg>(new il(model, new SelectActivityArgs(gg.item1.IsSome ? gg.item1.Item : null) { FocusOnActivity = true }), model);
                    }
                case Msg.ChangeRevisionSortKey sk:
                    {
                        // The lambda rewrites one sort key pair: a new field replaces Item1 and
                        // the direction in Item2 is kept. For example, (field X, true) becomes
                        // (field Y, true).
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => changeRevisionSortKey(model, d, sk.item1, sk._keyNumber, key => (sk.item3, key.Item2))), model);
                    }
                case Msg.ChangeRevisionSortKeyDirection sd:
                    {
                        // The reverse rewrite: Item1 is kept and Item2 takes the new direction, so
                        // (field X, true) becomes (field X, false).
                        return ifDatasetExists<Msg>(FuncConvert.FromFunc((Annotations.DatasetModel<Gantt.GanttViewState> d) => changeRevisionSortKey(model, d, sd.item1, sd._keyNumber, key => (key.Item1, sd.item3))), model);
                    }
                case var m when m.IsFlushLogs:
                    {
                        // A "Sending Logs" modal stays up while sendLogs runs. The int result is
                        // discarded, and FlushLogsCompleted clears the modal.
                        return Tuple.Create(new Model(model.windowTitle, model.paneStates, model.ganttColumns, ModalDisplay.NewSimpleMessage("Sending Logs"), model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), Cmd.OfAsync.perform<Unit, int, Msg>(sendLogs(appCtx), null, FuncConvert.FromFunc<int, Msg>(_ => Msg.FlushLogsCompleted)));
                    }
                case var m when m.IsFlushLogsCompleted:
                    {
                        // Only modalDisplay changes, back to NoModal; any other modal opened since
                        // FlushLogs would be closed too.
                        return Tuple.Create(new Model(model.windowTitle, model.paneStates, model.ganttColumns, ModalDisplay.NoModal, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                // Exit sets isClosing (the 22nd constructor argument) to true and shows "Saving".
                // ShutDown is dispatched only after saveBeforeExit completes. From here on, the
                // guard at the top of update ignores every other message.
                case var m when m.IsExit:
                    {
                        // model.datasetManagement and model.dataset are carried over unchanged;
                        // only the modal and isClosing differ from the current model.
                        return Tuple.Create(new Model(model.windowTitle, model.paneStates, model.ganttColumns, ModalDisplay.NewSimpleMessage("Saving"), model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, true, model.cancellation, model.calculationProgress, model.latestVersion), Cmd.OfAsync.perform<Unit, Unit, Msg>(saveBeforeExit(appCtx), null, FuncConvert.FromFunc<Unit, Msg>(_ => Msg.ShutDown)));
                    }
                case var m when m.IsShutDown:
                    {
                        // Shutdown is called directly on the application from within update. The
                        // model returned afterwards is unchanged.
                        shutDownApplication();
                        // The model is returned only to satisfy the signature; no command follows.
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case Msg.ErrorOccurred ex:
                    {
                        // e is the exception carried by the message, from the analysis, the
                        // dataset dialog or anywhere else that dispatches ErrorOccurred.
                        var e = ex.item;
                        // The message box blocks this update until the user dismisses it; a hung
                        // simulation gets a fixed message instead of the exception's text
                        // (showError).
                        showError(e);
                        // The model is left as it was, so any modal that was up before the error
                        // stays up after the box is closed.
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                // The model is left unchanged. Each inner message is dispatched as its own
                // command, so each one passes through update separately, including the closing
                // filter.
                case Msg.CompoundMsg gs:
                    {
                        // cmds is a sequence of messages; Select turns each into a single-message
                        // command.
                        var cmds = gs.item;
                        // Cmd.batch joins the commands into one list, so the inner messages are
                        // dispatched in the order of the sequence, and an empty sequence yields no
                        // command.
                        return Tuple.Create(model, Cmd.batch<IEnumerable<FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>, Msg>(cmds.Select(cmd => Cmd.ofMsg(cmd))));
                    }
                // Any message without a case here is ignored and returns no commands.
                default:
                    {
                        // Returning the same model with an empty command list makes an unhandled
                        // message a no-op.
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
            }
        }
    }
}
