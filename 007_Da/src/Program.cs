using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Da.Arrows.Core;
using Da.Arrows.View;
using Elmish;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Da
{
    public static partial class Program
    {
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> update(Types.ApplicationContext appCtx, Services services, Msg msg, Model model)
        {
            // Once FIsClosing is set, every message except ShutDown is dropped with no commands.
            // This stops late async results, exports and dialog messages from changing state or
            // opening windows while the save runs. Only Exit sets the flag, so the save and
            // ShutDown always finish.
            if (model.clg)
            {
                switch (msg)
                {
                    // ShutDown has no fields, so it is matched by equality. Here the match only
                    // breaks out, letting ShutDown fall through to the main switch below.
                    case var m when m.Equals(Msg.ShutDown):
                        break;
                    default:
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                }
            }
            switch (msg)
            {
                // This is the startup licence check. Success moves on to OpenDataset; failure goes
                // to Exit, which saves and then shuts down. It uses the same (false, true)
                // arguments as the check in OpenDataset and differs from CheckLicense's (true,
                // false).
                case var m when m.IsLoadLicense:
                    {
                        Msg next;
                        if (appCtx.Licensing.CheckLicense(appCtx.LicensingHost, false, true))
                        {
                            next = Msg.OpenDataset;
                        }
                        else
                        {
                            next = Msg.Exit;
                        }
                        // The next step is dispatched as a command and not handled inline, so it
                        // enters update as a normal message.
                        return Tuple.Create(model, Cmd.OfFunc.result(next));
                    }
                // A passing check changes nothing; a failing one exits through the same
                // save-then-shutdown path.
                case var m when m.IsCheckLicense:
                    if (appCtx.Licensing.CheckLicense(appCtx.LicensingHost, true, false))
                    {
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                    else
                    {
                        return Tuple.Create(model, Cmd.OfFunc.result(Msg.Exit));
                    }
                // The telemetry prompt runs synchronously inside update, and the model is
                // unchanged.
                case var m when m.IsPromptForTelemetry:
                    {
                        appCtx.Licensing.ShowTelemetryPrompt(appCtx.LicensingHost);
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case Msg.NewVersionDetected contents:
                    {
                        var version = contents.item;
                        // Model is immutable and rebuilt positionally with 25 arguments, so the
                        // order must match the constructor. For example, FScreen is 19th,
                        // FDatasetManagement 21st, FIsClosing 22nd and FLatestVersion last. A
                        // later detection overwrites an earlier version.
                        return Tuple.Create(new Model(model.ckl, model.ckm, model.ckn, model.cko, model.ckp, model.ckq, model.ckr, model.cks, model.ckt, model.cku, model.ckv, model.ckw, model.ckx, model.cky, model.ckz, model.cla, model.clb, model.clc, model.cld, model.cle, model.clf, model.clg, model.clh, model.cli, FSharpValueOption<string>.NewValueSome(version)), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case var m when m.IsGoToReleaseNotes:
                    {
                        try
                        {
                            // UseShellExecute lets the OS hand the address to the default browser;
                            // .NET defaults it to false. Any failure to launch is swallowed, and
                            // the model is unchanged either way.
                            var processInfo = new ProcessStartInfo("https://belrovel.com/release_notes.php?prod=sda") { UseShellExecute = true };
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
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case Msg.GoToUrl gu:
                    {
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
                case var m when m.IsOpenDataset:
                    {
                        // Protects in case the trial period has ended since the main screen has loaded.
                        if (!appCtx.Licensing.CheckLicense(appCtx.LicensingHost, false, true))
                        {
                            // An expired licence exits before any dialog state is created.
                            return Tuple.Create(model, Cmd.OfFunc.result(Msg.Exit));
                        }
                        // This shouldn't happen, but nothing can be done if we're already opening a dataset
                        if (model.clf.IsSome)
                        {
                            return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                        }
                        // Setting FDatasetManagement to Some is the state the guard above tests.
                        // LoadDialog is sent as a follow-up command, so the dialog opens through
                        // DatasetManagement.update and not inline here.
                        var datasetManagement = FSharpValueOption<DatasetManagement.OpenProjectModel>.NewValueSome(DatasetManagement.emptyOpenProjectModel(appCtx.GlobalDatabase));
                        var cmd = Cmd.OfFunc.result(Msg.NewDatasetManagement(DatasetManagement.Msg.LoadDialog));
                        return Tuple.Create(new Model(model.ckl, model.ckm, model.ckn, model.cko, model.ckp, model.ckq, model.ckr, model.cks, model.ckt, model.cku, model.ckv, model.ckw, model.ckx, model.cky, model.ckz, model.cla, model.clb, model.clc, model.cld, model.cle, datasetManagement, model.clg, model.clh, model.cli, model.clj), cmd);
                    }
                case Msg.DatasetManagement opdMsg:
                    {
                        var datasetMsg = opdMsg.item;
                        // Dialog messages that arrive after the dialog model was cleared are
                        // dropped. For example, a command still pending when an External message
                        // closed the dialog is ignored.
                        if (model.clf.IsNone)
                        {
                            return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                        }
                        var progress = model.clf.Item;
                        // Every External message ends the dialog session. All three branches below
                        // return FDatasetManagement as ValueNone, which lets a later OpenDataset
                        // pass its guard again.
                        if (datasetMsg is DatasetManagement.Msg.External ext)
                        {
                            var extObs = ext.item;
                            // The window is shown through a queued Background-priority operation,
                            // so it runs after this update returns and after higher-priority
                            // dispatcher work. The returned operation is not awaited.
                            var setWindowVisible = Dispatcher.CurrentDispatcher.BeginInvoke(new Action(
                                () =>
                                {
                                    appCtx.MainWindow.Show();
                                }),
                                DispatcherPriority.Background);
                            switch (extObs)
                            {
                                case DatasetManagement.ExternalMsg.DatasetLoaded dataset:
                                    {
                                        var storedDataset = dataset._storedDataset;
                                        var loadedDataset = dataset.item3;
                                        var datasetName = dataset._datasetName;
                                        // The callback reads the dialog view from the captured
                                        // pre-update model, which still holds Some. The model
                                        // returned below has set FDatasetManagement to ValueNone.
                                        // Progress<T> captures the current synchronization context
                                        // when it is built, so reports are posted back to the UI
                                        // thread.
                                        var progressReporter = new Progress<DelayCalculation.CalculationProgress>(p => model.clf.Item.OpenProjectView.OnProgressReported(p));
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
                                        return Tuple.Create(new Model("Belrovel Delay Analyzer " + "0.86.0 [BETA]" + "  ♢  " + datasetName, model.ckm, model.ckn, ModalDisplay.CalculationProgress, model.ckp, model.ckq, model.ckr, model.cks, model.ckt, model.cku, model.ckv, model.ckw, model.ckx, model.cky, model.ckz, model.cla, model.clb, model.clc, model.cld, model.cle, FSharpValueOption<DatasetManagement.OpenProjectModel>.ValueNone, model.clg, model.clh, model.cli, model.clj), cmd);
                                    }
                                // A dialog error closes the dialog first, then reports through
                                // ErrorOccurred so it shows the same message box as other errors.
                                case DatasetManagement.ExternalMsg.ErrorOccurred eo:
                                    {
                                        var error = eo.item;
                                        return Tuple.Create(new Model(model.ckl, model.ckm, model.ckn, model.cko, model.ckp, model.ckq, model.ckr, model.cks, model.ckt, model.cku, model.ckv, model.ckw, model.ckx, model.cky, model.ckz, model.cla, model.clb, model.clc, model.cld, model.cle, FSharpValueOption<DatasetManagement.OpenProjectModel>.ValueNone, model.clg, model.clh, model.cli, model.clj), Cmd.OfFunc.result(Msg.NewErrorOccurred(error)));
                                    }
                                // Any other external outcome just closes the dialog without a
                                // command.
                                default:
                                    return Tuple.Create(new Model(model.ckl, model.ckm, model.ckn, model.cko, model.ckp, model.ckq, model.ckr, model.cks, model.ckt, model.cku, model.ckv, model.ckw, model.ckx, model.cky, model.ckz, model.cla, model.clb, model.clc, model.cld, model.cle, FSharpValueOption<DatasetManagement.OpenProjectModel>.ValueNone, model.clg, model.clh, model.cli, model.clj), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                            }
                        }
                        else
                        {
                            // Any non-external message is handed to the dialog's own update with
                            // ignoreEvent. Its commands are wrapped by Cmd.map into
                            // NewDatasetManagement, so their results route back to this case.
                            var result = DatasetManagement.update(appCtx, ignoreEvent, datasetMsg, progress);
                            var outModel = result.Item1;
                            var cmd = result.Item2;
                            return Tuple.Create(new Model(model.ckl, model.ckm, model.ckn, model.cko, model.ckp, model.ckq, model.ckr, model.cks, model.ckt, model.cku, model.ckv, model.ckw, model.ckx, model.cky, model.ckz, model.cla, model.clb, model.clc, model.cld, model.cle, FSharpValueOption<DatasetManagement.OpenProjectModel>.NewValueSome(outModel), model.clg, model.clh, model.cli, model.clj), Cmd.map(FuncConvert.FromFunc<DatasetManagement.Msg, Msg>(m2 => Msg.NewDatasetManagement(m2)), cmd));
                        }
                    }
                case var m when m.IsSetState:
                    {
                        // The whole message is passed on without an ifDatasetExists guard, so it
                        // is handled even with no dataset open. The same holds for navigate below.
                        return setState(appCtx, msg, model, null);
                    }
                case var m when m.IsNavigate:
                    {
                        return navigate(appCtx, msg, model, null);
                    }
                case Msg.SelectTimelineNode tn:
                    {
                        var data = tn.item;
                        // Handlers that need an open dataset are wrapped in ifDatasetExists
                        // together with the current model.
                        return ifDatasetExists<Msg>(selectTimelineNode(model, data), model);
                    }
                case Msg.SelectActivity sa:
                    {
                        var data = sa.item;
                        return ifDatasetExists<Msg>(selectActivity(model, data), model);
                    }
                case Msg.FindActivity fa:
                    {
                        var data = fa.item;
                        return ifDatasetExists<Msg>(findActivity(model, data), model);
                    }
                case Msg.SelectScreen ss:
                    {
                        var screen = ss.item;
                        // Switching screens is not guarded by a dataset and changes only FScreen.
                        return Tuple.Create(new Model(model.ckl, model.ckm, model.ckn, model.cko, model.ckp, model.ckq, model.ckr, model.cks, model.ckt, model.cku, model.ckv, model.ckw, model.ckx, model.cky, model.ckz, model.cla, model.clb, model.clc, screen, model.cle, model.clf, model.clg, model.clh, model.cli, model.clj), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case Msg.GoToReportSectionIdx g1:
                    {
                        var reportSection = g1.item;
                        return ifDatasetExists<Msg>(goToReportSectionIdx(model, reportSection), model);
                    }
                case Msg.GoToReportSection g2:
                    {
                        var reportSection = g2.item;
                        return ifDatasetExists<Msg>(goToReportSection(model, reportSection), model);
                    }
                case Msg.GoToPeriodDetail g3:
                    {
                        var selectedPeriod = g3.item;
                        return ifDatasetExists<Msg>(goToPeriodDetail(model, selectedPeriod), model);
                    }
                case Msg.GoToPeriodOverview g4:
                    {
                        var selectedPeriod = g4.item;
                        return ifDatasetExists<Msg>(goToPeriodOverview(model, selectedPeriod), model);
                    }
                case Msg.GoToPeriodCumAccel g5:
                    {
                        var selectedPeriod = g5.item;
                        return ifDatasetExists<Msg>(goToPeriodCumAccel(model, selectedPeriod), model);
                    }
                case var m when m.IsGoToProject:
                    {
                        return ifDatasetExists<Msg>(goToProject(model), model);
                    }
                case Msg.SetProjectFinishChartSeriesMode cm:
                    {
                        var chartSeriesMode = cm.item;
                        return ifDatasetExists<Msg>(setProjectFinishChartSeriesMode(appCtx, model, chartSeriesMode), model);
                    }
                case Msg.SetProjectFinishChartXAxisMode xm:
                    {
                        var xAxisMode = xm.item;
                        return ifDatasetExists<Msg>(setProjectFinishChartXAxisMode(appCtx, model, xAxisMode), model);
                    }
                case Msg.SetCumAccelChartSeriesMode cm:
                    {
                        var chartSeriesMode = cm.item;
                        return ifDatasetExists<Msg>(setCumAccelChartSeriesMode(appCtx, model, chartSeriesMode), model);
                    }
                case Msg.SetCumAccelChartXAxisMode cm:
                    {
                        var xAxisMode = cm.item;
                        return ifDatasetExists<Msg>(setCumAccelChartXAxisMode(appCtx, model, xAxisMode), model);
                    }
                case Msg.SetProjectRemDurChartSeriesMode rm:
                    {
                        var chartSeriesMode = rm.item;
                        return ifDatasetExists<Msg>(setProjectRemDurChartSeriesMode(appCtx, model, chartSeriesMode), model);
                    }
                case Msg.SetProjectRemDurChartXAxisMode rm:
                    {
                        var xAxisMode = rm.item;
                        return ifDatasetExists<Msg>(setProjectRemDurChartXAxisMode(appCtx, model, xAxisMode), model);
                    }
                case Msg.ActivityTimeSeriesReordered arg:
                    {
                        var args = arg.item;
                        return ifDatasetExists<Msg>(activityTimeSeriesReordered(model, args), model);
                    }
                case Msg.AddActivityTimeSeries arg:
                    {
                        var args = arg.item;
                        return ifDatasetExists<Msg>(addActivityTimeSeries(model, args), model);
                    }
                case Msg.RemoveActivityTimeSeries arg:
                    {
                        var args = arg.item;
                        return ifDatasetExists<Msg>(removeActivityTimeSeries(model, args), model);
                    }
                case Msg.ForwardArrowsAnalysisMessage fam:
                    {
                        var extMsg = fam.item;
                        return ifDatasetExists<Msg>(forwardArrowsAnalysisMessage(model, extMsg), model);
                    }
                case Msg.ForwardArrowsAnalysisAsyncMessage fam:
                    {
                        var extMsg = fam.item;
                        return ifDatasetExists<Msg>(forwardArrowsAnalysisAsyncMessage(model, extMsg), model);
                    }
                case var m when m.IsClosed:
                    {
                        // Closing a modal only resets FShowingSimpleMessage to NoModal; the same
                        // reset happens on DismissMessage and LogsSent.
                        return Tuple.Create(new Model(model.ckl, model.ckm, model.ckn, ModalDisplay.NoModal, model.ckp, model.ckq, model.ckr, model.cks, model.ckt, model.cku, model.ckv, model.ckw, model.ckx, model.cky, model.ckz, model.cla, model.clb, model.clc, model.cld, model.cle, model.clf, model.clg, model.clh, model.cli, model.clj), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case var m when m.IsOpenNewDataset:
                    {
                        return ifDatasetExists<Msg>(openNewDataset(model), model);
                    }
                case var m when m.IsExportReport:
                    {
                        return ifDatasetExists<Msg>(exportReport(appCtx, model), model);
                    }
                case Msg.OnReportExportComplete cmd:
                    {
                        var errs = cmd.item;
                        return ifDatasetExists<Msg>(onReportExportComplete(model, errs), model);
                    }
                case var m when m.IsCancelReportExport:
                    {
                        // Cancellation acts on the shared FCancellation object itself, so the
                        // model is returned unchanged. It is not guarded by ifDatasetExists.
                        model.clh.TryCancelCurrentSession();
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case var m when m.IsGantt_BeginEditDates:
                    {
                        return ifDatasetExists<Msg>(ganttBeginEditDates(model), model);
                    }
                case Msg.GanttSelectRow sel:
                    {
                        var opt = sel.item;
                        return ifDatasetExists<Msg>(ganttSelectRow(model, opt), model);
                    }
                case var m when m.IsGanttScrollToAlert:
                    {
                        return ifDatasetExists<Msg>(ganttScrollToAlert(model), model);
                    }
                case var m when m.IsGanttRefresh:
                    {
                        return ifDatasetExists<Msg>(ganttRefresh(model), model);
                    }
                case Msg.GanttChangeSelectedActivitySubView sel:
                    {
                        var subView = sel.item;
                        return ifDatasetExists<Msg>(ganttChangeSelectedActivitySubView(model, subView), model);
                    }
                case Msg.SetGanttLock don:
                    {
                        var b = don.item;
                        return ifDatasetExists<Msg>(setGanttLock(model, b), model);
                    }
                case Msg.SetGanttSortField f:
                    {
                        var sf = f.item;
                        return ifDatasetExists<Msg>(setGanttSortField(appCtx, model, sf), model);
                    }
                case Msg.SetGanttSortFieldIsAscending o:
                    {
                        var b = o.item;
                        return ifDatasetExists<Msg>(setGanttSortFieldIsAscending(appCtx, model, b), model);
                    }
                case Msg.SetGanttIsGroupedByWbs z:
                    {
                        var b = z.item;
                        return ifDatasetExists<Msg>(setGanttIsGroupedByWbs(appCtx, model, b), model);
                    }
                case Msg.SetGanttIsFilteringEnabled x:
                    {
                        var b = x.item;
                        return ifDatasetExists<Msg>(setGanttIsFilteringEnabled(appCtx, model, b), model);
                    }
                case Msg.SetGanttMustAllFiltersMatch a:
                    {
                        var b = a.item;
                        return ifDatasetExists<Msg>(setGanttMustAllFiltersMatch(appCtx, model, b), model);
                    }
                case Msg.SetGanttFilterIsActive t:
                    {
                        var (f, b) = (t.item1, t.item2);
                        return ifDatasetExists<Msg>(setGanttFilterIsActive(appCtx, model, b, f), model);
                    }
                case Msg.SetGanttShowExceptionLines q:
                    {
                        var b = q.item;
                        return ifDatasetExists<Msg>(setGanttShowExceptionLines(appCtx, model, b), model);
                    }
                case var m when m.IsGanttFilter_Total:
                    {
                        return ifDatasetExists<Msg>(ganttFilterTotal(model), model);
                    }
                case var m when m.IsGanttFilter_Critical:
                    {
                        return ifDatasetExists<Msg>(ganttFilterCritical(model), model);
                    }
                case var m when m.IsGanttFilter_NearCritical:
                    {
                        return ifDatasetExists<Msg>(ganttFilterNearCritical(model), model);
                    }
                case var m when m.IsGanttFilter_Complete:
                    {
                        return ifDatasetExists<Msg>(ganttFilterComplete(model), model);
                    }
                case var m when m.IsExportGantt:
                    {
                        return ifDatasetExists<Msg>(exportGantt(appCtx, model), model);
                    }
                case Msg.OnGanttExportComplete cmd:
                    {
                        var errs = cmd.item;
                        return ifDatasetExists<Msg>(onGanttExportComplete(model, errs), model);
                    }
                case var m when m.IsCancelGanttExport:
                    {
                        /// It's intentional that we don't call the Gantt model update function for this. The gantt model is
                        /// responsible for keeping track of its progress bar, and any export cancellation should be passed from
                        /// the window to preferably avoid needing to worry about the state of Cancun Operations per tab.
                        model.clh.TryCancelCurrentSession();
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case var m when m.IsOpenChangeGroup:
                    {
                        return ifDatasetExists<Msg>(openChangeGroup(model), model);
                    }
                case Msg.SetLabelsMode sl:
                    {
                        return ifDatasetExists<Msg>(setLabelsMode(model, sl.item), model);
                    }
                case Msg.SetIsLegendPaneExpanded se:
                    {
                        return ifDatasetExists<Msg>(setIsLegendPaneExpanded(model, se.item), model);
                    }
                case Msg.SetColorsMode cm:
                    {
                        return ifDatasetExists<Msg>(setColorsMode(model, cm.item), model);
                    }
                case Msg.SetPartitionScheme ps:
                    {
                        return ifDatasetExists<Msg>(setPartitionScheme(model, ps.item), model);
                    }
                case Msg.SetShowDelayAnnotations sa:
                    {
                        return ifDatasetExists<Msg>(setShowDelayAnnotations(appCtx, model, sa.item), model);
                    }
                case Msg.SetNodeExpansion nx:
                    {
                        return ifDatasetExists<Msg>(setNodeExpansion(model, nx.item2, nx.item1), model);
                    }
                case Msg.SetIsFindActive af:
                    {
                        return ifDatasetExists<Msg>(setIsFindActive(model, af._openSearchAutomatically, af._isActive), model);
                    }
                case Msg.SetActivityToFind af:
                    {
                        return ifDatasetExists<Msg>(setActivityToFind(model, af.item1, af._focusOnActivity), model);
                    }
                case Msg.SetTargetActivityView sa:
                    {
                        return ifDatasetExists<Msg>(setTargetActivityView(appCtx, services, model, sa.item), model);
                    }
                case var m when m.IsZoomToFit:
                    {
                        return ifDatasetExists<Msg>(zoomToFit(model), model);
                    }
                case Msg.EditNearCritical ec:
                    {
                        return ifDatasetExists<Msg>(editNearCritical(model, ec.item), model);
                    }
                case var m when m.IsCancelEdit:
                    {
                        return ifDatasetExists<Msg>(cancelEdit(model), model);
                    }
                case var m when m.IsApplyNearCriticalEdit:
                    {
                        return ifDatasetExists<Msg>(applyNearCriticalEdit(appCtx, services, model), model);
                    }
                case var m when m.IsOpenAnalysisSettings:
                    {
                        return ifDatasetExists<Msg>(openAnalysisSettings(model), model);
                    }
                case var m when m.IsExportRevisionComparison:
                    {
                        return ifDatasetExists<Msg>(exportRevisionComparison(appCtx, model), model);
                    }
                case var m when m.IsDismissMessage:
                    {
                        return Tuple.Create(new Model(model.ckl, model.ckm, model.ckn, ModalDisplay.NoModal, model.ckp, model.ckq, model.ckr, model.cks, model.ckt, model.cku, model.ckv, model.ckw, model.ckx, model.cky, model.ckz, model.cla, model.clb, model.clc, model.cld, model.cle, model.clf, model.clg, model.clh, model.cli, model.clj), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case var m when m.IsApplyAnalysisSettings:
                    {
                        return ifDatasetExists<Msg>(applyAnalysisSettings(appCtx, services, model), model);
                    }
                case Msg.UpdatePanes up:
                    {
                        var setting = up._setting;
                        var state = up._state;
                        var paneStates = up.item1;
                        // The serialized state of the single changed pane is written under its own
                        // setting key. The model then takes the full paneStates carried in the
                        // message, so both parts must describe the same change.
                        Database.tryWriteGlobalSetting(appCtx.GlobalDatabase, setting, Serialization.ScreenPaneState.serialize(state));
                        return Tuple.Create(new Model(model.ckl, paneStates, model.ckn, model.cko, model.ckp, model.ckq, model.ckr, model.cks, model.ckt, model.cku, model.ckv, model.ckw, model.ckx, model.cky, model.ckz, model.cla, model.clb, model.clc, model.cld, model.cle, model.clf, model.clg, model.clh, model.cli, model.clj), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case Msg.UpdateGanttColumns gc:
                    {
                        var columns = gc.item;
                        // "gantt columns" is the stored setting name. Changing this string writes
                        // the layout under a different key.
                        Database.tryWriteGlobalSetting(appCtx.GlobalDatabase, "gantt columns", Serialization.GanttColumns.serialize(columns));
                        return Tuple.Create(new Model(model.ckl, model.ckm, columns, model.cko, model.ckp, model.ckq, model.ckr, model.cks, model.ckt, model.cku, model.ckv, model.ckw, model.ckx, model.cky, model.ckz, model.cla, model.clb, model.clc, model.cld, model.cle, model.clf, model.clg, model.clh, model.cli, model.clj), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case Msg.ReanalysisCompletedAfterTargetChanged rc:
                    {
                        return ifDatasetExists<Msg>(reanalysisCompletedAfterTargetChanged(appCtx, model, rc.item1, rc.item2), model);
                    }
                case Msg.ReanalysisCompletedAfterNearCriticalEdit rc:
                    {
                        return ifDatasetExists<Msg>(reanalysisCompletedAfterNearCriticalEdit(appCtx, model, rc.item1, rc.item2), model);
                    }
                case Msg.ReanalysisCompletedAfterAnalysisSettingsUpdated rc:
                    {
                        return ifDatasetExists<Msg>(reanalysisCompletedAfterAnalysisSettingsUpdated(appCtx, model, rc.item1, rc.item2), model);
                    }
                case Msg.SelectNetworkNode sn:
                    {
                        var nodeIdx = sn.item2;
                        var clickType = sn.item1;
                        return ifDatasetExists<Msg>(selectNetworkNode(model, nodeIdx, clickType), model);
                    }
                case Msg.SetAnnotationPages ap:
                    {
                        return ifDatasetExists<Msg>(setAnnotationPages(model, ap.item), model);
                    }
                case var m when m.IsGoBack:
                    {
                        return ifDatasetExists<Msg>(goBack(model), model);
                    }
                case var m when m.IsGoForward:
                    {
                        return ifDatasetExists<Msg>(goForward(model), model);
                    }
                case Msg.GoToNetworkActivity gn:
                    {
                        return ifDatasetExists<Msg>(goToNetworkActivity(model, gn.item), model);
                    }
                case Msg.GoToGanttActivity gg:
                    {
                        return ifDatasetExists<Msg>(goToGanttActivity(model, gg._focusBehvaior, gg.item1), model);
                    }
                case Msg.ChangeRevisionSortKey sk:
                    {
                        return ifDatasetExists<Msg>(changeRevisionSortKey(model, sk.item1, sk._keyNumber, sk.item3), model);
                    }
                case Msg.ChangeRevisionSortKeyDirection sd:
                    {
                        return ifDatasetExists<Msg>(changeRevisionSortKeyDirection(model, sd.item1, sd._keyNumber, sd.item3), model);
                    }
                case var m when m.IsSendLogs:
                    {
                        // A "Sending Logs" modal stays up while sendLogs runs. The int result is
                        // discarded, and LogsSent clears the modal.
                        return Tuple.Create(new Model(model.ckl, model.ckm, model.ckn, ModalDisplay.NewSimpleMessage("Sending Logs"), model.ckp, model.ckq, model.ckr, model.cks, model.ckt, model.cku, model.ckv, model.ckw, model.ckx, model.cky, model.ckz, model.cla, model.clb, model.clc, model.cld, model.cle, model.clf, model.clg, model.clh, model.cli, model.clj), Cmd.OfAsync.perform<Unit, int, Msg>(sendLogs(appCtx), null, FuncConvert.FromFunc<int, Msg>(_ => Msg.LogsSent)));
                    }
                case var m when m.IsLogsSent:
                    {
                        return Tuple.Create(new Model(model.ckl, model.ckm, model.ckn, ModalDisplay.NoModal, model.ckp, model.ckq, model.ckr, model.cks, model.ckt, model.cku, model.ckv, model.ckw, model.ckx, model.cky, model.ckz, model.cla, model.clb, model.clc, model.cld, model.cle, model.clf, model.clg, model.clh, model.cli, model.clj), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                // Exit sets FIsClosing (the 22nd constructor argument) to true and shows "Saving".
                // ShutDown is dispatched only after saveBeforeExit completes. From here on, the
                // guard at the top of update ignores every other message.
                case var m when m.IsExit:
                    {
                        return Tuple.Create(new Model(model.ckl, model.ckm, model.ckn, ModalDisplay.NewSimpleMessage("Saving"), model.ckp, model.ckq, model.ckr, model.cks, model.ckt, model.cku, model.ckv, model.ckw, model.ckx, model.cky, model.ckz, model.cla, model.clb, model.clc, model.cld, model.cle, model.clf, true, model.clh, model.cli, model.clj), Cmd.OfAsync.perform<Unit, Unit, Msg>(saveBeforeExit(appCtx), null, FuncConvert.FromFunc<Unit, Msg>(_ => Msg.ShutDown)));
                    }
                case var m when m.IsShutDown:
                    {
                        // Shutdown is called directly on the application from within update. The
                        // model returned afterwards is unchanged.
                        Application.Current.Shutdown();
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                case Msg.ErrorOccurred ex:
                    {
                        var e = ex.item;
                        // MessageBox.Show blocks this update until the user dismisses it. When
                        // checkCancunTimeout(e) is true, a fixed hang message replaces the full
                        // exception text, which includes the stack trace.
                        MessageBoxResult mbr = checkCancunTimeout(e) ? MessageBox.Show("The simulation is hung in one or more periods. Please contact Belrovel.") : MessageBox.Show(e.ToString());
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
                // The model is left unchanged. Each inner message is dispatched as its own
                // command, so each one passes through update separately, including the closing
                // filter.
                case Msg.CompoundMsg gs:
                    {
                        var cmds = gs.item;
                        return Tuple.Create(model, Cmd.batch<IEnumerable<FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>, Msg>(cmds.Select(cmd => Cmd.ofMsg(cmd))));
                    }
                // Any message without a case here is ignored and returns no commands.
                default:
                    {
                        return Tuple.Create(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
                    }
            }
        }
    }
}
