using Annotations;
using Elmish;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using static Da.Report.Export.Main;
using static Da.Report.Core;

namespace Da{
    public static partial class Program{
        /// <summary>
        /// Processes the notice synchronously and leaves the model unchanged, unlike the async
        /// variant below.
        /// </summary>
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> handleExternalNoticeMessage(Model model, Arrows.View.ExternalMessage msg) => Gantt.View.Execution.executeCommandWithSelectedDataset(model, FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>{
            Arrows.View.processExternalMessage(dataset.ArrowsAnalysis, msg);
            return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }));

        /// <summary>
        /// The modal shows "Updating Analysis" until CompleteArrowsAnalysisAsyncMessage or
        /// ErrorOccurred arrives; closing it is left to the handler of those messages.
        /// </summary>
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> updateArrowsAnalysisAsync(Model model, Arrows.View.ExternalMessage msg) => Gantt.View.Execution.executeCommandWithSelectedDataset(model, FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>
            Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.Datasets, model.SelectedDatasetIndex, model.Settings, ModalDisplay.NewSimpleMessage("Updating Analysis"), model.Status, model.RecentFiles, model.Layouts, model.Fonts, model.DateFormats, model.Tracking, model.UserStatus, model.DrarotroConfig, model.EpsSearch, model.ActivitySearch, model.Overview, model.ComponentTypes, model.Lag, model.DurationUnit, model.CellPropagation, model.RelatedRows, model.Description, model.Totals, model.UnitIdAllocation, model.ReportLayouts, model.ZoomLevel), Cmd.OfAsync.either<Unit, Unit, Msg>(FuncConvert.FromFunc((Unit x) => awaitUnitTask(Arrows.View.processExternalMessageAsync(dataset.ArrowsAnalysis, msg))), null, FuncConvert.FromFunc((Unit _) => Msg.CompleteArrowsAnalysisAsyncMessage), FuncConvert.FromFunc((Exception ex) => Msg.NewErrorOccurred(ex))))));

        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> setReportExportModalOpen(Model model) => Gantt.View.Execution.executeCommandWithSelectedDataset(model, FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>
            Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.Datasets, model.SelectedDatasetIndex, model.Settings, ModalDisplay.ReportExport, model.Status, model.RecentFiles, model.Layouts, model.Fonts, model.DateFormats, model.Tracking, model.UserStatus, model.DrarotroConfig, model.EpsSearch, model.ActivitySearch, model.Overview, model.ComponentTypes, model.Lag, model.DurationUnit, model.CellPropagation, model.RelatedRows, model.Description, model.Totals, model.UnitIdAllocation, model.ReportLayouts, model.ZoomLevel), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty)));

        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> startReportExportAsync(Types.ApplicationContext appCtx, Model model) => Gantt.View.Execution.executeCommandWithSelectedDataset(model, FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>{
            FSharpValueOption<string> exportPrefix;
            if (dataset.Report.Export.UseExportPrefix){
                exportPrefix = FSharpValueOption<string>.NewValueSome(dataset.Report.Export.ExportPrefix);
            }
            else{
                exportPrefix = FSharpValueOption<string>.ValueNone;
            }

            bool proceed;
            if (dataset.Report.Export.IsInConsolidatedMode) {
                // Consolidated mode writes a single file, so the check is only whether that one
                // path exists.
                var numberOfFilesToOverwriteInConsolidatedMode = File.Exists(dataset.Report.Export.ConsolidatedPath);
                if (numberOfFilesToOverwriteInConsolidatedMode) {
                    proceed = MessageBox.Show("That output path already exists. Overwrite?", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK;
                }
                else {
                    proceed = true;
                }
            }
            else{
                // Only a count of at least one prompts; zero proceeds silently, and a None count
                // means the folder could not be scanned.
                var numberOfFilesToOverwriteInSeparatedModeOpt = getNumberOfFilesToOverwriteInSeparatedMode(dataset.Report, exportPrefix, dataset.Report.Export.SeparatedDirectory);
                if (numberOfFilesToOverwriteInSeparatedModeOpt.IsNone) {
                    // A failed scan of the folder is recorded as a completed export carrying
                    // DirectoryOverwriteScanFailed, so the error shows in the export state without
                    // an export having started.
                    dataset.Report.Export.SetResult(Types.Cancellable<FSharpValueOption<ExportError>>.NewComplete(FSharpValueOption<ExportError>.NewValueSome(ExportError.DirectoryOverwriteScanFailed)));
                    proceed = false;
                }
                else {
                    var numberOfFilesToOverwriteInSeparatedMode = numberOfFilesToOverwriteInSeparatedModeOpt.Value;
                    if (numberOfFilesToOverwriteInSeparatedMode > 0) {
                        proceed = MessageBox.Show($"That directory contains {numberOfFilesToOverwriteInSeparatedMode} file(s) that will be overwritten by this export. Proceed?", "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK;
                    }
                    else {
                        proceed = true;
                    }
                }
            }

            // Declining the prompt leaves the model and export state as they were, with no command
            // issued.
            if (!proceed) {
                return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
            }

            // StartExport is only reached after every overwrite check has passed, so a cancelled
            // prompt never marks an export as running.
            dataset.Report.Export.StartExport();

            // Progress<T> captures the current synchronization context here on the UI thread, so
            // PercentComplete is set on the UI thread even though the export reports from a pool
            // thread.
            IProgress<int> progress = new Progress<int>((int percent) => {
                dataset.Report.Export.PercentComplete = percent;
            });
            
            // The dispatcher and DPI are read before Task.Run because CurrentDispatcher and the
            // main window must be accessed from the UI thread; read inside the task they would
            // give a new dispatcher or throw.
            Dispatcher uiDispatcher = Dispatcher.CurrentDispatcher;
            DpiScale dpiScale = VisualTreeHelper.GetDpi(System.Windows.Application.Current.MainWindow);
            
            var task = Task.Run(() => exportTableDriver(appCtx, model, dataset, exportPrefix, progress, uiDispatcher, dpiScale));
            // The export runs on a pool thread while the model is returned unchanged; completion
            // or cancellation comes back as OnReportExportComplete, and a thrown exception as
            // ErrorOccurred.
            return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, Cmd.OfAsync.either<Unit, Types.Cancellable<FSharpValueOption<ExportError>>, Msg>(FuncConvert.FromFunc((Unit x) => awaitTask(task)), null, FuncConvert.FromFunc((Types.Cancellable<FSharpValueOption<ExportError>> item) => Msg.NewOnReportExportComplete(item)), FuncConvert.FromFunc((Exception ex) => Msg.NewErrorOccurred(ex))));
        }));

        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> handleReportExportComplete(Model model, Types.Cancellable<FSharpValueOption<ExportError>> result) => Gantt.View.Execution.executeCommandWithSelectedDataset(model, FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>{
            dataset.Report.Export.StopExport(result);

            // Only a Complete result is cast below; a cancelled export skips auto-open entirely.
            if (!(result is Types.Cancellable<FSharpValueOption<ExportError>>._Canceled)) {
                var completedResult = (Types.Cancellable<FSharpValueOption<ExportError>>.Complete)result;
                var exportErrorOption = completedResult.item;

                // Auto-open happens only when the export finished with no error and the user
                // enabled it.
                if (exportErrorOption.IsNone && dataset.Report.Export.AutoOpen) {
                    // If we're in the consolidated export model, just open the resulting file when done
                    if (dataset.Report.Export.IsInConsolidatedMode) {
                        shellOpen(dataset.Report.Export.ConsolidatedPath);
                    }
                    else {
                        // Otherwise, open the resulting project overview file
                        try {
                            // The prefix is rebuilt from the current settings the same way as at
                            // export start, so the overview file name matches the one written.
                            var exportPrefix = dataset.Report.Export.UseExportPrefix ? FSharpValueOption<string>.NewValueSome(dataset.Report.Export.ExportPrefix) : FSharpValueOption<string>.ValueNone;
                            var projectOverviewPath = Path.Combine(dataset.Report.Export.SeparatedDirectory, projectOverviewFileName(exportPrefix, dataset.Report.Export.EnableMacros));
                            shellOpen(projectOverviewPath);
                        }
                        catch (Exception) { /* Something like no application defined to open with */ }
                    }
                }
            }

            return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }));

        /// <summary>
        /// ClearResult and closing the modal happen together, so reopening the export dialog starts
        /// without the last run's outcome.
        /// </summary>
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> handleClearCommandBeingExecuted(Model model) => Gantt.View.Execution.executeCommandWithSelectedDataset(model, FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>{
            dataset.Report.Export.ClearResult();
            return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(new Model(model.Datasets, model.SelectedDatasetIndex, model.Settings, ModalDisplay.NoModal, model.Status, model.RecentFiles, model.Layouts, model.Fonts, model.DateFormats, model.Tracking, model.UserStatus, model.DrarotroConfig, model.EpsSearch, model.ActivitySearch, model.Overview, model.ComponentTypes, model.Lag, model.DurationUnit, model.CellPropagation, model.RelatedRows, model.Description, model.Totals, model.UnitIdAllocation, model.ReportLayouts, model.ZoomLevel), FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
        }));

        /// <summary>
        /// With no selected timeline node there is no starting point, so the search does nothing
        /// and returns the model unchanged.
        /// </summary>
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> searchRowIdForwardsCore(Model model, FSharpValueOption<int> rowId) => Gantt.View.Execution.executeCommandWithSelectedDataset(model, FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>{
            var timelineNodePtrOption = dataset.Timeline.SelectedNode;
            if (timelineNodePtrOption.IsNone) {
                return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
            }

            return searchRowIdCore(model, rowId, dataset, timelineNodePtrOption, null);
        }));

        /// <summary>
        /// Same guard as the forward search: the backward search also needs a selected node to
        /// start from.
        /// </summary>
        public static Tuple<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>> searchRowIdBackwardsCore(Model model) => Gantt.View.Execution.executeCommandWithSelectedDataset(model, FuncConvert.FromFunc((DatasetModel<Gantt.GanttViewState> dataset) =>{
            var timelineNodePtrOption = dataset.Timeline.SelectedNode;
            if (timelineNodePtrOption.IsNone) {
                return Tuple.Create<Model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>>(model, FSharpList<FSharpFunc<FSharpFunc<Msg, Unit>, Unit>>.Empty);
            }

            return searchFromNodeBackwards(model, dataset, timelineNodePtrOption, null);
        }));
    }
}
