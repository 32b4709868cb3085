/*
 * Elmish update handlers for the Arrows analysis and the report export dialog, each passed through
 * ifDatasetExists with the current dataset and returning the next model paired with a list of
 * commands. Model changes are made by rebuilding Model with every field copied except the modal
 * display, while export state lives on the dataset's mutable exportVM, which these handlers share.
 * A report export runs in order: setReportExportModalOpen shows the dialog, and
 * startReportExportAsync confirms overwrites and starts exportTableDriver on a worker thread. The
 * result comes back as OnReportExportComplete to handleReportExportComplete, and
 * handleClearCommandBeingExecuted clears the result and closes the modal.
 */
using static Da.Annotations;
using Elmish;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using static Da.Report.Export.Main;
using static Da.Report.Core;

namespace Da{
    public static partial class Program{
        /// <summary>
        /// Runs the external message against the dataset's Arrows analysis synchronously on the
        /// calling thread and leaves the model as it was, with no follow-up command.
        /// </summary>
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> handleExternalNoticeMessage(Model model, Arrows.View.ExternalMessage msg) => ifDatasetExists<Msg>(FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>{
            Arrows.View.processExternalMessage(dataset.arrowsAnalysis, msg);
            return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }), model);

        /// <summary>
        /// Shows the 'Updating Analysis' message modal right away and hands the async processing to
        /// an Elmish command. Success dispatches CompleteArrowsAnalysisAsyncMessage and any
        /// exception becomes ErrorOccurred; this handler itself never clears the modal.
        /// </summary>
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> updateArrowsAnalysisAsync(Model model, Arrows.View.ExternalMessage msg) => ifDatasetExists<Msg>(FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>
            Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.windowTitle, model.paneStates, model.ganttColumns, ModalDisplay.NewSimpleMessage("Updating Analysis"), model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), Cmd.OfAsync.either<Unit, Unit, Msg>(FuncConvert.FromFunc((Unit x) => FSharpAsync.AwaitTask(Arrows.View.processExternalMessageAsync(dataset.arrowsAnalysis, msg))), null, FuncConvert.FromFunc((Unit _) => Msg.CompleteArrowsAnalysisAsyncMessage), FuncConvert.FromFunc((Exception ex) => Msg.NewErrorOccurred(ex))))), model);

        /// <summary>
        /// Only the modal changes, to the report export dialog; the export settings are read later
        /// from the dataset's exportVM.
        /// </summary>
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> setReportExportModalOpen(Model model) => ifDatasetExists<Msg>(FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>
            Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.windowTitle, model.paneStates, model.ganttColumns, ModalDisplay.ReportExport, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty)), model);

        /// <summary>
        /// Must run on the UI thread: it shows message boxes and captures the dispatcher, the
        /// Progress synchronization context and the main window's DPI before handing work to the
        /// thread pool.
        /// </summary>
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> startReportExportAsync(Types.ApplicationContext appCtx, Model model) => ifDatasetExists<Msg>(FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>{
            FSharpValueOption<string> exportPrefix;
            // The prefix is passed on only when the dialog's option is on;
            // handleReportExportComplete applies the same rule again to find the overview file.
            if (dataset.reportData.exportVM.UseExportPrefix){
                exportPrefix = FSharpValueOption<string>.NewValueSome(dataset.reportData.exportVM.ExportPrefix);
            }
            else{
                exportPrefix = FSharpValueOption<string>.ValueNone;
            }

            bool proceed;
            // Consolidated mode writes a single file, so only that path is checked, and the user
            // is asked once if it exists.
            if (dataset.reportData.exportVM.IsInConsolidatedMode) {
                var numberOfFilesToOverwriteInConsolidatedMode = File.Exists(dataset.reportData.exportVM.ConsolidatedPath);
                if (numberOfFilesToOverwriteInConsolidatedMode) {
                    proceed = MessageBox.Show("That output path already exists. Overwrite?", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK;
                }
                else {
                    proceed = true;
                }
            }
            else{
                // Separated mode counts clashes across every file the export would write, in the
                // chosen directory.
                var numberOfFilesToOverwriteInSeparatedModeOpt = getNumberOfFilesToOverwriteInSeparatedMode(dataset.reportData, exportPrefix, dataset.reportData.exportVM.SeparatedDirectory);
                if (numberOfFilesToOverwriteInSeparatedModeOpt.IsNone) {
                    // A failed scan records DirectoryOverwriteScanFailed as a completed result on
                    // the view model, and the export is not started.
                    dataset.reportData.exportVM.SetResult(Types.Cancellable<FSharpValueOption<ExportError>>.NewComplete(FSharpValueOption<ExportError>.NewValueSome(ExportError.DirectoryOverwriteScanFailed)));
                    proceed = false;
                }
                else {
                    var numberOfFilesToOverwriteInSeparatedMode = numberOfFilesToOverwriteInSeparatedModeOpt.Item;
                    // Example: with 12 periods, if 2 period files and the overview already exist
                    // the count is 3 and the prompt names 3 file(s); a count of 0 goes ahead
                    // without asking.
                    if (numberOfFilesToOverwriteInSeparatedMode > 0) {
                        proceed = MessageBox.Show($"That directory contains {numberOfFilesToOverwriteInSeparatedMode} file(s) that will be overwritten by this export. Proceed?", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK;
                    }
                    else {
                        proceed = true;
                    }
                }
            }

            // Declining a prompt, or a failed scan, returns the model untouched with no command,
            // so StartExport is never called.
            if (!proceed) {
                return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
            }

            // Marks the export as running on the view model before the work starts;
            // handleReportExportComplete later calls StopExport with the result.
            dataset.reportData.exportVM.StartExport();

            // Progress<T> captures the current synchronization context when constructed, so
            // reports from the worker thread set PercentComplete back on the UI thread.
            IProgress<int> progress = new Progress<int>((int percent) => {
                dataset.reportData.exportVM.PercentComplete = percent;
            });
            
            // Read here rather than inside the task: Dispatcher.CurrentDispatcher on a pool thread
            // would give that thread's own dispatcher, and the DPI is taken from the main window,
            // a UI object.
            Dispatcher uiDispatcher = Dispatcher.CurrentDispatcher;
            DpiScale dpiScale = VisualTreeHelper.GetDpi(System.Windows.Application.Current.MainWindow);
            
            // Task.Run starts the export immediately, not when Elmish executes the command; the
            // command only awaits the task that is already running.
            var task = Task.Run(() => exportTableDriver(appCtx, model, dataset, exportPrefix, progress, uiDispatcher, dpiScale));
            // The task's Cancellable result is delivered as OnReportExportComplete, while an
            // exception thrown by the export becomes ErrorOccurred and does not reach
            // handleReportExportComplete.
            return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, Cmd.OfAsync.either<Unit, Types.Cancellable<FSharpValueOption<ExportError>>, Msg>(FuncConvert.FromFunc((Unit x) => FSharpAsync.AwaitTask(task)), null, FuncConvert.FromFunc((Types.Cancellable<FSharpValueOption<ExportError>> item) => Msg.NewOnReportExportComplete(item)), FuncConvert.FromFunc((Exception ex) => Msg.NewErrorOccurred(ex))));
        }), model);

        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> handleReportExportComplete(Model model, Types.Cancellable<FSharpValueOption<ExportError>> result) => ifDatasetExists<Msg>(FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>{
            // StopExport receives every result, canceled or not, before any file is opened.
            dataset.reportData.exportVM.StopExport(result);

            // Any result that isn't Canceled is cast to Complete; its item is ValueNone when the
            // export finished without an export error.
            if (!(result is Types.Cancellable<FSharpValueOption<ExportError>>._Canceled)) {
                var completedResult = (Types.Cancellable<FSharpValueOption<ExportError>>.Complete)result;
                var exportErrorOption = completedResult.item;

                // Auto-open happens only for an error-free export with the option on, and a
                // failure to launch a viewer is swallowed so it never becomes an error message.
                if (exportErrorOption.IsNone && dataset.reportData.exportVM.AutoOpen) {
                    // If we're in the consolidated export model, just open the resulting file when done
                    if (dataset.reportData.exportVM.IsInConsolidatedMode) {
                        try {
                            shellOpen(dataset.reportData.exportVM.ConsolidatedPath);
                        }
                        catch (Exception) { /* Something like no application defined to open with */ }
                    }
                    else {
                        // Otherwise, open the resulting project overview file
                        try {
                            // Rebuilt from the current dialog settings with the same rule
                            // startReportExportAsync used, so the path matches the written file
                            // only while those settings are unchanged.
                            var exportPrefix = dataset.reportData.exportVM.UseExportPrefix ? FSharpValueOption<string>.NewValueSome(dataset.reportData.exportVM.ExportPrefix) : FSharpValueOption<string>.ValueNone;
                            var projectOverviewPath = Path.Combine(dataset.reportData.exportVM.SeparatedDirectory, projectOverviewFileName(exportPrefix, dataset.reportData.exportVM.EnableMacros));
                            shellOpen(projectOverviewPath);
                        }
                        catch (Exception) { /* Something like no application defined to open with */ }
                    }
                }
            }

            // The model is returned unchanged, so the export dialog stays open after completion
            // until it is cleared.
            return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }), model);

        /// <summary>
        /// Clears the stored export result on the view model and sets the modal to NoModal,
        /// whichever modal is showing.
        /// </summary>
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> handleClearCommandBeingExecuted(Model model) => ifDatasetExists<Msg>(FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>{
            dataset.reportData.exportVM.ClearResult();
            return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.windowTitle, model.paneStates, model.ganttColumns, ModalDisplay.NoModal, model.dataset, model.arrowsDetailsController, model.ganttController, model.ganttSelectedActivityDetailsController, model.reportCumAccelDetailTableController, model.ganttSelectedWbsNodeDetailsController, model.ganttPredecessorsController, model.ganttSlimController, model.ganttSuccessorsController, model.timelineController, model.ganttScheduleDetailsController, model.reportSimpleAnalysisGanttController, model.reportActivityHistogramsTableController, model.reportTableOfContentsController, model.screen, model.nearCriticalEdit, model.datasetManagement, model.isClosing, model.cancellation, model.calculationProgress, model.latestVersion), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }), model);

        /// <summary>
        /// The report's export as the dialog set it up: one workbook or a folder of them, the parts it includes, with or
        /// without macros, in the window's cancellation session; the near-critical activities shown
        /// where the dataset has a threshold.
        /// </summary>
        static Types.Cancellable<FSharpValueOption<ExportError>> exportTableDriver(Types.ApplicationContext appCtx, Model model, DatasetModel<Gantt.GanttViewState> dataset,
            FSharpValueOption<string> exportPrefix, IProgress<int> progress, Dispatcher uiDispatcher, DpiScale dpiScale){
            // Runs on a thread pool thread through Task.Run, so these view model settings are read
            // off the UI thread.
            var vm = dataset.reportData.exportVM;
            // Each export opens a new session on the model's cancellation object, and the token
            // from that session is handed to export.
            var token = model.cancellation.StartSession();
            // The near-critical flag is true only for a threshold above 0 hours; the mode is a
            // single workbook path when consolidated and a directory otherwise, and
            // progress.Report is wrapped as an F# function.
            return export(uiDispatcher, token, FuncConvert.FromAction<int>(progress.Report), appCtx.database, dataset.datasetId, dataset.partitioned,
                dataset.simulationSettings.nearCriticalHours > 0, dataset.cache, dpiScale, dataset.reportData, 3, vm.EnableMacros, vm.IncludeProjectOverviewRevisions, vm.IncludeProjectOverviewLPs, vm.IncludeIntermediateLPs, exportPrefix,
                vm.IsInConsolidatedMode ? ExportMode.NewConsolidated(vm.ConsolidatedPath) : ExportMode.NewSeparated(vm.SeparatedDirectory));
        }

        /// <summary>
        /// How many of the files a separated export writes (the project overview and a workbook a
        /// period) stand in the folder already; none where the folder can't be read.
        /// </summary>
        static FSharpValueOption<int> getNumberOfFilesToOverwriteInSeparatedMode(ReportData reportData, FSharpValueOption<string> exportPrefix, string directory){
            try{
                var enableMacros = reportData.exportVM.EnableMacros;
                // One name per period plus the project overview, built with the same prefix and
                // macro setting the export uses, so the count reflects what the export will write.
                var names = reportData.periods.rawArrayUnsafe.Select(period => getPeriodFileName(exportPrefix, enableMacros, period)).Append(projectOverviewFileName(exportPrefix, enableMacros));
                // A missing directory counts as 0 clashes rather than a failure; otherwise each
                // name already present as a file in the directory adds 1.
                return FSharpValueOption<int>.NewValueSome(Directory.Exists(directory) ? names.Count(name => File.Exists(Path.Combine(directory, name))) : 0);
            }
            catch (Exception){
                // Any exception during the scan, such as an invalid path or an unreadable
                // directory, yields ValueNone, which startReportExportAsync reports as
                // DirectoryOverwriteScanFailed.
                return FSharpValueOption<int>.ValueNone;
            }
        }

        /// <summary>Opens the file with the program the system gives its kind.</summary>
        static void shellOpen(string path) => System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = true })?.Dispose();
    }
}
